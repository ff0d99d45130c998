// Stand-in for the Unity async/await helper extensions the project uses: WrapErrors, and awaiting an AsyncOperation or a Process.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class AsyncExtensions
{
    /// Logs the task's exception (if it faults) through Debug.LogException and returns the task.
    public static Task WrapErrors(this Task task)
    {
        // As `await task` in an async void method would: faults and cancellations reach the log.
        task.ContinueWith(t => Debug.LogException(t.IsCanceled ? new TaskCanceledException(t)
                : t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception),
            TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
        return task;
    }

    public static Task<T> WrapErrors<T>(this Task<T> task)
    {
        ((Task)task).WrapErrors();
        return task;
    }

    public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation operation) => new AsyncOperationAwaiter(operation);

    /// Completes with the exit code once the process has exited; resumes on the main thread.
    public static MainThreadTaskAwaiter<int> GetAwaiter(this Process process)
    {
        if (process == null) return new MainThreadTaskAwaiter<int>(Task.FromResult(0));
        return new MainThreadTaskAwaiter<int>(Task.Run(() => { process.WaitForExit(); return process.ExitCode; }));
    }
}

public sealed class AsyncOperationAwaiter : INotifyCompletion
{
    readonly AsyncOperation operation;
    public AsyncOperationAwaiter(AsyncOperation operation) { this.operation = operation; }
    public bool IsCompleted => operation.isDone;
    public void GetResult() { }
    public void OnCompleted(Action continuation) => operation.completed += _ => continuation();
}

public sealed class MainThreadTaskAwaiter<T> : INotifyCompletion
{
    readonly Task<T> task;
    public MainThreadTaskAwaiter(Task<T> task) { this.task = task; }
    public bool IsCompleted => task.IsCompleted;
    public T GetResult() => task.GetAwaiter().GetResult();
    public void OnCompleted(Action continuation) => task.ContinueWith(_ => EngineLoop.Post(continuation));
}
