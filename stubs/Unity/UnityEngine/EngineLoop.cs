// Stand-in for Unity's player loop (Unity engine): frame stepping, main-thread SynchronizationContext, scene roots. Stand-in-only API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
        static readonly List<Behaviour> s_PendingStarts = new List<Behaviour>();
        static readonly List<Object> s_PendingDestroys = new List<Object>();
        static readonly List<(Object obj, float time)> s_DelayedDestroys = new List<(Object, float)>();
        static readonly ConcurrentQueue<(Action action, int minFrame)> s_Posted = new ConcurrentQueue<(Action, int)>();
        static readonly List<(Func<bool> ready, Action action, int minFrame)> s_Waiters = new List<(Func<bool>, Action, int)>();
        static int s_MainThreadId = -1;
        static MainThreadContext s_Context;
        internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrameReal = -1;
        internal static bool s_InFrame;

        /// Fixed frame time for tests (null: real elapsed time, clamped to MaxDeltaTime).
        public static float? FixedDeltaTime { get; set; }
        public static float MaxDeltaTime { get; set; } = 0.1f;

        public static bool IsMainThread => s_MainThreadId == -1 || Thread.CurrentThread.ManagedThreadId == s_MainThreadId;

        public static void Install()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_Context ??= new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        public static IEnumerable<GameObject> Roots => s_Roots.Where(t => t.IsAlive).Select(t => t.gameObject).ToArray();

        public static void Post(Action a)
        {
            if (a == null) return;
            s_Posted.Enqueue((a, 0));
        }

        /// Runs a on the main thread in a later frame than the current one.
        internal static void PostNextFrame(Action a) => s_Posted.Enqueue((a, Time.frameCount + 1));

        /// Runs a on the main thread once ready() is true, checked each frame from the next one.
        internal static void When(Func<bool> ready, Action a)
        {
            lock (s_Waiters) s_Waiters.Add((ready, a, Time.frameCount + 1));
        }

        public static void RunFrame()
        {
            if (s_MainThreadId == -1 || SynchronizationContext.Current != s_Context) Install();
            if (s_InFrame) throw new InvalidOperationException("RunFrame is not reentrant");
            s_InFrame = true;
            try
            {
                double now = s_Clock.Elapsed.TotalSeconds;
                float real = s_LastFrameReal < 0 ? 0f : (float)(now - s_LastFrameReal);
                s_LastFrameReal = now;
                float dt = FixedDeltaTime ?? Math.Min(Math.Max(real, 0f), MaxDeltaTime);
                Time.Advance(dt, Math.Min(real, MaxDeltaTime));

                // 1. Start for components enabled since the last frame.
                for (int guard = 0; s_PendingStarts.Count > 0 && guard < 100; guard++)
                {
                    var starts = s_PendingStarts.ToArray();
                    s_PendingStarts.Clear();
                    foreach (var b in starts) b.RunStart();
                }
                // 2. Update, hierarchy order.
                var behaviours = AllBehaviours().ToArray();
                // RunFrame has no fixed-timestep phase, so FixedUpdate is never called. Unity's
                // player loop runs FixedUpdate zero or more times per frame before Update.
                foreach (var b in behaviours) if (b.CanUpdate) b.Call(LifecycleCache.Update);
                // 3. Invoke()d methods and coroutines.
                RunInvokes();
                foreach (var co in s_Coroutines.ToArray()) co.Tick(false);
                foreach (var b in behaviours) if (b.CanUpdate) b.Call(LifecycleCache.LateUpdate);
                // 4. posted actions, continuations, awaiters.
                RunPosted();
                // 5. WaitForEndOfFrame.
                foreach (var co in s_Coroutines.ToArray()) co.Tick(true);
                // 6. destroys.
                for (int i = s_DelayedDestroys.Count - 1; i >= 0; i--)
                    if (s_DelayedDestroys[i].time <= Time.time) { ScheduleDestroy(s_DelayedDestroys[i].obj); s_DelayedDestroys.RemoveAt(i); }
                FlushDestroys();
            }
            finally { s_InFrame = false; }
        }

        static void RunPosted()
        {
            int n = s_Posted.Count;
            var later = new List<(Action, int)>();
            for (int i = 0; i < n && s_Posted.TryDequeue(out var item); i++)
            {
                if (item.minFrame > Time.frameCount) { later.Add(item); continue; }
                try { item.action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var l in later) s_Posted.Enqueue(l);
            List<(Func<bool>, Action, int)> ready = new List<(Func<bool>, Action, int)>();
            lock (s_Waiters)
            {
                for (int i = 0; i < s_Waiters.Count; i++)
                {
                    var w = s_Waiters[i];
                    if (w.minFrame > Time.frameCount) continue;
                    bool ok;
                    try { ok = w.ready(); }
                    catch (Exception e) { Debug.LogException(e); s_Waiters.RemoveAt(i--); continue; }
                    if (ok) { ready.Add(w); s_Waiters.RemoveAt(i--); }
                }
            }
            foreach (var w in ready)
            {
                try { w.Item2(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void RunInvokes()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (!inv.Target || inv.Time > Time.time) continue;
                if (!inv.Target.isActiveAndEnabled && inv.Repeat < 0) { } // Unity still runs Invoke on disabled behaviours
                if (inv.Repeat > 0) inv.Time += inv.Repeat; else s_Invokes.Remove(inv);
                var m = LifecycleCache.FindMethod(inv.Target.GetType(), inv.Method);
                try { m?.Invoke(inv.Target, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException, inv.Target); }
            }
            s_Invokes.RemoveAll(i => !i.Target);
        }

        internal sealed class Invocation
        {
            public readonly MonoBehaviour Target; public readonly string Method; public float Time; public readonly float Repeat;
            public Invocation(MonoBehaviour t, string m, float time, float repeat) { Target = t; Method = m; Time = time; Repeat = repeat; }
        }

        internal static void QueueStart(Behaviour b)
        {
            if (b.m_StartQueued) return;
            b.m_StartQueued = true;
            s_PendingStarts.Add(b);
        }

        internal static void ScheduleDestroy(Object o)
        {
            if (o.m_DestroyPending) return;
            o.m_DestroyPending = true;
            s_PendingDestroys.Add(o);
        }
        internal static void AddDelayedDestroy(Object o, float time) => s_DelayedDestroys.Add((o, time));

        static void FlushDestroys()
        {
            while (s_PendingDestroys.Count > 0)
            {
                var list = s_PendingDestroys.ToArray();
                s_PendingDestroys.Clear();
                foreach (var o in list) if (!o.m_Destroyed) o.DestroyNow();
            }
        }

        internal static void AddRoot(Transform t) => s_Roots.Add(t);

        internal static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
        {
            var result = new List<GameObject>();
            foreach (var r in s_Roots.ToArray()) Collect(r, includeInactive, result);
            return result;
        }
        static void Collect(Transform t, bool includeInactive, List<GameObject> result)
        {
            if (!t.IsAlive || (!includeInactive && !t.gameObject.activeSelf)) return;
            result.Add(t.gameObject);
            foreach (var c in t.m_Children.ToArray()) Collect(c, includeInactive, result);
        }
        static IEnumerable<Behaviour> AllBehaviours()
        {
            foreach (var g in AllGameObjects(false))
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b) yield return b;
        }

        /// Tests: destroys every scene object at once and clears all queues.
        public static void Reset()
        {
            foreach (var r in s_Roots.ToArray()) if (r.IsAlive) r.gameObject.DestroyNow();
            s_Roots.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingStarts.Clear();
            s_PendingDestroys.Clear();
            s_DelayedDestroys.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            lock (s_Waiters) s_Waiters.Clear();
            foreach (var so in ScriptableObject.s_Live.ToArray()) so.m_Destroyed = true;
            ScriptableObject.s_Live.Clear();
            s_LastFrameReal = -1;
            s_Context = null;
            Application.ResetForTests();
        }

        internal static void Quit()
        {
            foreach (var b in AllBehaviours().ToArray()) b.Call(LifecycleCache.OnApplicationQuit);
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            // A continuation of a session that Reset ended is dropped, as nothing runs after the player stops.
            public override void Post(SendOrPostCallback d, object state) { if (this == s_Context) EngineLoop.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    EngineLoop.Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity smooths this value over recent frames; this stub simply returns the current
        /// deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity resets this when a scene is loaded; this stub returns time, which keeps counting
        /// from the first frame.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Advance never reads this value: the step is clamped by EngineLoop.MaxDeltaTime (0.1 by
        /// default) instead. In Unity, this value caps Time.deltaTime.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)EngineLoop.s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => EngineLoop.s_Clock.Elapsed.TotalSeconds;
        public static double timeAsDouble => time;

        internal static void Advance(float dt, float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = EngineLoop.FixedDeltaTime ?? unscaled;
            unscaledTime += unscaledDeltaTime;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
