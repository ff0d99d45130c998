// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine): the runtime listener list of a UnityEvent.
// Invoke runs over a copy; a listener whose target is a destroyed UnityEngine.Object is skipped, as in Unity.
// Exceptions from listeners reach the caller. Inspector-wired (persistent) listeners run first. Runtime listeners are not serialized (a clone starts without them).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_Calls;

        // Listeners wired in the inspector: serialized, so a clone keeps them, pointing at its own objects.
        [Serializable]
        public class PersistentCall
        {
            public Object target;
            public string methodName;
        }

        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Stand-in for the inspector's wiring of a method to this event.</summary>
        public void AddPersistentListener(Object target, string methodName) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        protected void InvokePersistent(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                var method = call.target.GetType().GetMethod(call.methodName,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                method.Invoke(call.target, args.Take(method.GetParameters().Length).ToArray());
            }
        }

        private List<Delegate> Calls => m_Calls ??= new List<Delegate>();

        protected void AddDelegate(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        // Removes every listener with the same target and method, as Unity does.
        protected void RemoveDelegate(Delegate call)
        {
            if (call != null) Calls.RemoveAll(c => ReferenceEquals(c.Target, call.Target) && c.Method.Equals(call.Method));
        }

        public void RemoveAllListeners() => m_Calls?.Clear();

        protected IEnumerable<T> PrepareInvoke<T>() where T : Delegate
        {
            if (m_Calls == null || m_Calls.Count == 0) yield break;
            foreach (var call in m_Calls.ToArray())
            {
                if (call.Target is Object unityObject && unityObject == null) continue;
                yield return (T)call;
            }
        }
    }
}
