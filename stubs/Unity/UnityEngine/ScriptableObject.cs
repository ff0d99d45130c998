// Stand-in for UnityEngine.ScriptableObject (Unity engine): CreateInstance runs Awake and OnEnable; Destroy runs OnDisable and OnDestroy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => CreateInstance(type, null);
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in a.GetTypes()) if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }

        internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> beforeAwake)
        {
            if (type.IsAbstract) { Debug.LogError($"Instance of {type.Name} couldn't be created because it is abstract."); return null; }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillNullSerializedFields(so);
            beforeAwake?.Invoke(so);
            s_Live.Add(so);
            so.Message("Awake");
            so.Message("OnEnable");
            return so;
        }

        void Message(string name)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException, this); }
                return;
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Message("OnDisable");
            Message("OnDestroy");
            m_Destroyed = true;
            s_Live.Remove(this);
        }

        /// <summary>
        /// Empty in this stub, so nothing is marked dirty; in the Unity editor this call marks the
        /// object dirty so that its changes get saved.
        /// </summary>
        public void SetDirty() { }
    }
}
