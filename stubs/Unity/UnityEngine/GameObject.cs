// Stand-in for UnityEngine.GameObject (Unity engine): components, activation (Awake/OnEnable/OnDisable), hierarchy queries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var t = components != null && components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            EngineLoop.AddRoot(t);
            if (components != null)
                foreach (var c in components) if (c != typeof(RectTransform) && c != typeof(Transform)) AddComponent(c);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This stub accepts any string as a tag and compares it as plain text. Unity only accepts
        /// tags defined in the project and throws when an undefined one is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshActivation();
        }

        internal void SetActiveSelfSilently(bool value) => m_ActiveSelf = value;

        /// Re-evaluates lifecycle state of every component in this hierarchy (after activeSelf/parent changes).
        internal void RefreshActivation()
        {
            bool active = activeInHierarchy;
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && b.IsAlive && c.gameObject == this) b.RefreshState(!active);
            foreach (var child in transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && child.IsAlive) child.gameObject.RefreshActivation();
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType.IsAbstract || componentType.IsInterface) { Debug.LogError($"Cannot add component of abstract type {componentType.Name}"); return null; }
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform)) return MakeRectTransform();
            var c = AddComponentInternal(componentType, true);
            if (c is Behaviour b && activeInHierarchy) b.RefreshState(false);
            return c;
        }

        internal Component AddComponentInternal(Type type, bool requirements)
        {
            if (requirements) AddRequired(type);
            if (type.GetCustomAttributes<DisallowMultipleComponent>(true).Any() && m_Components.Any(x => x.GetType() == type))
            { Debug.LogError($"Can't add component '{type.Name}' to {name} because such a component is already added."); return null; }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Cloner.FillNullSerializedFields(c);
            return c;
        }

        internal void AddRequired(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null)
                    {
                        if (rt == typeof(RectTransform)) MakeRectTransform();
                        else if (!rt.IsAbstract && !rt.IsInterface) AddComponent(rt);
                    }
        }

        internal RectTransform MakeRectTransform()
        {
            if (m_Components[0] is RectTransform r) return r;
            var old = (Transform)m_Components[0];
            var rt = new RectTransform { m_GameObject = this };
            rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            rt.m_LocalZ = old.localPosition.z;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            var siblings = old.m_Parent != null ? old.m_Parent.m_Children : EngineLoop.s_Roots;
            int i = siblings.IndexOf(old);
            if (i >= 0) siblings[i] = rt;
            m_Components[0] = rt;
            rt.localPosition = old.localPosition;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (c.IsAlive && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c.IsAlive && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_Components.Where(c => c.IsAlive && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => ComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> result) => GetComponentsInChildren(false, result);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => ComponentsInChildren(type, includeInactive).ToArray();

        internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (var c in m_Components.ToArray()) if (c.IsAlive && type.IsInstanceOfType(c)) yield return c;
            foreach (var child in transform.m_Children.ToArray())
            {
                if (!child.IsAlive || (!includeInactive && !child.gameObject.m_ActiveSelf)) continue;
                foreach (var c in child.gameObject.ComponentsInChildren(type, includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentsInParent(typeof(T), includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => GetComponentsInParent(type, false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        internal IEnumerable<Component> GetComponentsInParent(Type type, bool includeInactive)
        {
            for (var t = transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_Components.ToArray()) if (c.IsAlive && type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var r in EngineLoop.s_Roots.ToArray())
                    if (r.gameObject.activeInHierarchy && r.name == parts[0])
                    {
                        var t = parts.Length == 1 ? r : r.Find(string.Join("/", parts.Skip(1)));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return EngineLoop.AllGameObjects(false).FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindWithTag(string tag) => EngineLoop.AllGameObjects(false).FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.AllGameObjects(false).Where(g => g.tag == tag).ToArray();

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in m_Components.ToArray())
            {
                if (!c.IsAlive) continue;
                var m = LifecycleCache.FindMethod(c.GetType(), methodName);
                // Components without the method are skipped silently here. Unity's default
                // SendMessage options require a receiver and log an error when no component has
                // the method.
                if (m == null) continue;
                try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            // OnDisable for the whole hierarchy first, then OnDestroy, children included (as Unity).
            var all = new List<GameObject>();
            Collect(this, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.IsAlive) b.Deactivate(true);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c.IsAlive) c.DestroyComponentNow(false);
            foreach (var g in all) g.m_Destroyed = true;
            var t = transform;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
            else EngineLoop.s_Roots.Remove(t);
            foreach (var g in all) g.transform.m_Destroyed = true;
        }

        static void Collect(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var ch in g.transform.m_Children.ToArray()) if (!ch.gameObject.m_Destroyed) Collect(ch.gameObject, list);
        }
    }

    public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }
    public class MissingComponentException : Exception { public MissingComponentException(string m) : base(m) { } }
    public class UnityException : Exception { public UnityException() { } public UnityException(string m) : base(m) { } }
}
