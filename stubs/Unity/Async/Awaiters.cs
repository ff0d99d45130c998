// Stand-in for the Unity async/await helpers the project uses (Awaiters): awaits that resume on Unity's main thread.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Awaiters
{
    /// Resumes in the next frame, on the main thread.
    public static FrameAwaiter NextFrame => new FrameAwaiter(a => EngineLoop.PostNextFrame(a));

    /// Resumes after the given game-time seconds (Time.time), on the main thread.
    public static FrameAwaiter Seconds(float seconds)
    {
        float due = Time.time + seconds;
        return new FrameAwaiter(a => EngineLoop.When(() => Time.time >= due, a));
    }

    /// Resumes once the predicate is false (checked each frame on the main thread).
    public static FrameAwaiter While(Func<bool> predicate) => new FrameAwaiter(a => EngineLoop.When(() => !predicate(), a));

    /// Resumes once the predicate is true (checked each frame on the main thread).
    public static FrameAwaiter Until(Func<bool> predicate) => new FrameAwaiter(a => EngineLoop.When(predicate, a));
}

/// An awaitable whose continuation the frame loop runs on the main thread.
public sealed class FrameAwaiter : INotifyCompletion
{
    readonly Action<Action> schedule;
    internal FrameAwaiter(Action<Action> schedule) { this.schedule = schedule; }
    public FrameAwaiter GetAwaiter() => this;
    public bool IsCompleted => false;
    public void GetResult() { }
    public void OnCompleted(Action continuation) => schedule(continuation);
}
