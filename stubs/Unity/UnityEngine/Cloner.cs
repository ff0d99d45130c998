// Stand-in for Unity's serializer as used by Object.Instantiate (Unity engine): fresh components, serialized fields copied,
// references inside the cloned hierarchy remapped, plain [Serializable] values deep-copied; null serialized fields filled.
// Unity's rules for every type, stand-ins included: public or [SerializeField], not readonly/[NonSerialized]/delegate.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Assembly StandIn = typeof(Object).Assembly;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose = false, Vector3 pos = default, Quaternion rot = default)
        {
            if (original is null || !original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var c = ScriptableObject.CreateInstance(so.GetType(), s => CopyFields(so, s, so.GetType(), map, 0));
                c.name = so.name + "(Clone)";
                return c;
            }
            GameObject src = original is GameObject g ? g : ((Component)original).gameObject;
            var root = CloneHierarchy(src, map, null);
            root.name = src.name + "(Clone)";
            var rt = root.transform;
            var st = src.transform;
            if (parent != null && parent) rt.SetParent(parent, false);
            if (hasPose) { rt.position = pos; rt.rotation = rot; }
            else if (parent != null ? worldPositionStays : st.m_Parent != null) { rt.position = st.position; rt.rotation = st.rotation; }
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc && !(sc is Transform))
                    CopyFields(sc, kv.Value, sc.GetType(), map, 0);
            root.SetActive(src.activeSelf);
            return map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, Transform parentClone)
        {
            var st = src.transform;
            var go = st is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.SetActiveSelfSilently(parentClone != null && src.activeSelf);
            go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags;
            var t = go.transform;
            if (parentClone != null)
            {
                EngineLoop.s_Roots.Remove(t);
                t.m_Parent = parentClone;
                parentClone.m_Children.Add(t);
            }
            CopyTransform(st, t);
            map[src] = go; map[st] = t;
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || !c.IsAlive) continue;
                var cc = go.AddComponentInternal(c.GetType(), false);
                if (cc == null) continue;
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                cc.hideFlags = c.hideFlags;
                map[c] = cc;
            }
            foreach (var child in st.m_Children.ToArray())
                if (child.IsAlive) CloneHierarchy(child.gameObject, map, t);
            return go;
        }

        static void CopyTransform(Transform s, Transform d)
        {
            d.m_LocalRotation = s.m_LocalRotation; d.m_LocalScale = s.m_LocalScale;
            if (s is RectTransform sr && d is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot;
                dr.sizeDelta = sr.sizeDelta; dr.anchoredPosition = sr.anchoredPosition; dr.m_LocalZ = sr.m_LocalZ;
            }
            else d.m_LocalPosition = s.m_LocalPosition;
        }

        // ---- serialized fields ----

        static bool IsStandIn(Type t) => t.Assembly == StandIn;

        static FieldInfo[] SerializedFields(Type type) => s_Fields.GetOrAdd(type, ty =>
        {
            var list = new List<FieldInfo>();
            for (var t = ty; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))) continue;
                    if (!IsSerializableType(f.FieldType, 0)) continue;
                    list.Add(f);
                }
            }
            return list.ToArray();
        });

        static bool IsSerializableType(Type t, int nesting)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return nesting == 0 && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return nesting == 0 && IsSerializableType(t.GetGenericArguments()[0], 1);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsAbstract) return false;
            if (IsStandIn(t)) return true;
            return t.IsSerializable;
        }

        internal static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(type))
            {
                var v = f.GetValue(src);
                // A [SerializeReference] field is copied like any other field here, so a derived
                // instance becomes the declared type when that type is concrete, a null can be
                // filled with a new object, and two fields that share one object get separate
                // copies, whereas Unity keeps the runtime type, the null and the sharing.
                f.SetValue(dst, CloneValue(v, f.FieldType, map, depth, !IsStandIn(f.DeclaringType)));
            }
        }

        static object CloneValue(object v, Type declared, Dictionary<Object, Object> map, int depth, bool fillNulls)
        {
            if (v == null) return fillNulls ? NewDefault(declared, depth) : null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsValueType)
            {
                if (!HasReferenceFields(t)) return v;
                object copy = RuntimeHelpers.GetObjectValue(v);
                CopyFields(v, copy, t, map, depth + 1);
                return copy;
            }
            if (depth >= MaxDepth) return null;
            if (v is Array a)
            {
                var et = t.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), et, map, depth + 1, fillNulls), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t, list.Count);
                foreach (var item in list) nl.Add(CloneValue(item, et, map, depth + 1, fillNulls));
                return nl;
            }
            var ct = !declared.IsAbstract && !declared.IsInterface && declared.IsAssignableFrom(t) && !IsStandIn(declared) ? declared : t;
            var n = Create(ct);
            if (n == null) return v;
            CopyFields(v, n, ct, map, depth + 1);
            return n;
        }

        static readonly ConcurrentDictionary<Type, bool> s_RefFields = new ConcurrentDictionary<Type, bool>();
        static bool HasReferenceFields(Type t) => s_RefFields.GetOrAdd(t, ty =>
            ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferenceFields(f.FieldType))));

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        /// The value Unity's serializer gives a null serialized field ("never null, as after a scene load").
        static object NewDefault(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsValueType || depth >= MaxDepth) return null;
            if (typeof(UnityEventBase).IsAssignableFrom(t) || (t.IsSerializable && !(t.Namespace ?? "").StartsWith("System")))
            {
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                var o = Create(t);
                if (o != null) FillNulls(o, t, depth + 1);
                return o;
            }
            return null;
        }

        static void FillNulls(object obj, Type type, int depth)
        {
            foreach (var f in SerializedFields(type))
            {
                if (IsStandIn(f.DeclaringType) || f.FieldType.IsValueType) continue;
                var v = f.GetValue(obj);
                if (v == null) { var d = NewDefault(f.FieldType, depth); if (d != null) f.SetValue(obj, d); }
                else if (!(v is Object) && !(v is string) && !(v is IList) && depth < MaxDepth && IsSerializableType(v.GetType(), 0) && !v.GetType().IsValueType && !IsStandIn(v.GetType()))
                    FillNulls(v, v.GetType(), depth + 1);
            }
        }

        /// On AddComponent: null serialized UnityEvents, lists, arrays, strings and [Serializable] classes get values.
        internal static void FillNullSerializedFields(object o) => FillNulls(o, o.GetType(), 0);
    }
}
