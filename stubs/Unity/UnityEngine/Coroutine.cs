// Stand-in for UnityEngine.Coroutine and the yield instructions (Unity engine): WaitForSeconds, WaitUntil, WaitWhile, WaitForEndOfFrame, AsyncOperation...
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// This stub gives WaitForFixedUpdate no handling of its own, so Tick treats it like yielding
    /// null: the coroutine resumes at the next frame's tick after Update. Unity resumes it after
    /// the fixed-timestep physics step instead.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// An asynchronous engine operation; completion is raised on the main thread.
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        volatile bool m_IsDone;
        float m_Progress;

        public bool isDone => m_IsDone;
        public virtual float progress { get => m_IsDone ? 1f : m_Progress; internal set => m_Progress = value; }
        /// <summary>
        /// Here priority is only stored and nothing reads it, while Unity uses it to order queued
        /// async operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        /// Added after completion, the handler is called in the next frame (as Unity does).
        public event Action<AsyncOperation> completed
        {
            add
            {
                lock (this) { if (!m_IsDone) { m_Completed += value; return; } }
                var h = value; EngineLoop.Post(() => h(this));
            }
            remove { lock (this) m_Completed -= value; }
        }

        /// Marks the operation done and raises completed; call on the main thread (or it is posted there).
        internal void SetDone()
        {
            if (!EngineLoop.IsMainThread) { EngineLoop.Post(SetDone); return; }
            if (m_IsDone) return;
            Action<AsyncOperation> h;
            lock (this) { m_Progress = 1f; m_IsDone = true; h = m_Completed; m_Completed = null; }
            try { h?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;          // what the top enumerator yielded
        int m_YieldFrame;
        float m_WaitUntilTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner; m_Root = routine;
            m_MethodName = routine.GetType().Name is var n && n.StartsWith("<") ? n.Substring(1, Math.Max(0, n.IndexOf('>') - 1)) : null;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            EngineLoop.s_Coroutines.Remove(this);
        }

        /// Called by the frame loop; endOfFrame: the WaitForEndOfFrame point.
        internal void Tick(bool endOfFrame)
        {
            if (m_Done) return;
            if (!m_Owner) { Stop(); return; }
            if (m_Wait is WaitForEndOfFrame) { if (endOfFrame && m_YieldFrame <= Time.frameCount) Step(); return; }
            if (endOfFrame || Time.frameCount <= m_YieldFrame) return;
            switch (m_Wait)
            {
                case WaitForSeconds _: if (Time.time < m_WaitUntilTime) return; break;
                case Coroutine c: if (!c.m_Done) return; break;
                case AsyncOperation op: if (!op.isDone) return; break;
            }
            Step();
        }

        /// Runs the routine until its next yield.
        internal void Step()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    return;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                var y = top.Current;
                m_YieldFrame = Time.frameCount;
                if (y is IEnumerator nested && !(y is Coroutine))
                {
                    if (nested is CustomYieldInstruction cy && !cy.keepWaiting) continue;
                    m_Stack.Push(nested);
                    if (nested is CustomYieldInstruction) { m_Wait = null; return; }
                    continue;
                }
                m_Wait = y;
                if (y is WaitForSeconds ws) m_WaitUntilTime = Time.time + ws.m_Seconds;
                // The frame loop wakes the routine up; AsyncOperation also wakes it as soon as it completes (next frame's tick).
                return;
            }
        }
    }
}
