// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): lifecycle messages found by reflection, coroutines.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string t) => m_GameObject.CompareTag(t);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public void GetComponentsInChildren<T>(List<T> result) => m_GameObject.GetComponentsInChildren(false, result);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => m_GameObject.SendMessage(methodName, value);

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Behaviour b) b.Deactivate(true);
            DestroyComponentNow(true);
        }

        internal virtual void DestroyComponentNow(bool single)
        {
            if (m_Destroyed) return;
            if (this is Behaviour b && b.m_Awoken) b.Call(LifecycleCache.OnDestroy);
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            m_Destroyed = true;
            if (single) m_GameObject?.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Awoken, m_EnableCalled, m_Started, m_StartQueued;

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (IsAlive && m_GameObject != null) RefreshState(false); }
        }
        public bool isActiveAndEnabled => IsAlive && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal void RefreshState(bool hierarchyInactive)
        {
            if (!IsAlive || m_GameObject == null) return;
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Call(LifecycleCache.Awake);
                if (!IsAlive) return;
                active = m_GameObject.activeInHierarchy;
            }
            bool shouldEnable = active && m_Enabled && m_Awoken;
            if (shouldEnable && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Call(LifecycleCache.OnEnable);
                if (!m_Started && IsAlive) EngineLoop.QueueStart(this);
            }
            else if (!shouldEnable && m_EnableCalled)
            {
                m_EnableCalled = false;
                if (!active && this is MonoBehaviour mb) mb.StopAllCoroutines();
                Call(LifecycleCache.OnDisable);
            }
            else if (!active && this is MonoBehaviour mb2) mb2.StopAllCoroutines();
        }

        internal void Deactivate(bool destroying)
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                if (this is MonoBehaviour mb) mb.StopAllCoroutines();
                Call(LifecycleCache.OnDisable);
            }
        }

        internal void RunStart()
        {
            m_StartQueued = false;
            if (m_Started || !IsAlive || !m_EnableCalled) return;
            m_Started = true;
            var r = Call(LifecycleCache.Start);
            if (r is IEnumerator e && this is MonoBehaviour mb && IsAlive) mb.StartCoroutine(e);
        }

        internal bool CanUpdate => m_Started && m_EnableCalled && IsAlive;

        internal object Call(string message)
        {
            var m = LifecycleCache.Get(GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); return null; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsAlive) return null;
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            EngineLoop.s_Coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            // If no method has this name, m is null and the next line throws a
            // NullReferenceException, whereas Unity logs that the coroutine couldn't be started.
            var m = LifecycleCache.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop();
        }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); }

        // Invoke family: run a method by name after a delay on the main thread.
        public void Invoke(string methodName, float time) => EngineLoop.s_Invokes.Add(new EngineLoop.Invocation(this, methodName, Time.time + time, -1));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.s_Invokes.Add(new EngineLoop.Invocation(this, methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => EngineLoop.s_Invokes.RemoveAll(i => i.Target == this);
        public void CancelInvoke(string methodName) => EngineLoop.s_Invokes.RemoveAll(i => i.Target == this && i.Method == methodName);
        public bool IsInvoking() => EngineLoop.s_Invokes.Any(i => i.Target == this);
        public bool IsInvoking(string methodName) => EngineLoop.s_Invokes.Any(i => i.Target == this && i.Method == methodName);
    }

    /// Finds Unity messages (Awake, Update...) on a type or its base classes, private or not.
    internal static class LifecycleCache
    {
        public const string Awake = "Awake", OnEnable = "OnEnable", Start = "Start", Update = "Update", LateUpdate = "LateUpdate",
            OnDisable = "OnDisable", OnDestroy = "OnDestroy", OnApplicationQuit = "OnApplicationQuit";
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> cache = new ConcurrentDictionary<(Type, string), MethodInfo>();

        public static MethodInfo Get(Type type, string name) => cache.GetOrAdd((type, name), k =>
        {
            for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                var m = t.GetMethod(k.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        });

        public static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) return m;
            }
            return null;
        }
    }
}
