// Stand-in for the UnityThreadHelper plug-in: a dispatcher that runs queued actions on the
// main thread (the thread that runs the frames), once each frame.
using System;
using System.Collections.Concurrent;
using System.Threading;

public static class UnityThreadHelper
{
    static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

    public static UnityThreadDispatcher Dispatcher { get; } = new UnityThreadDispatcher();

    public static bool IsMainThread() => Thread.CurrentThread.ManagedThreadId == mainThreadId;

    /// <summary>
    /// Makes the calling thread the main thread (the host calls it on the thread that runs frames).
    /// </summary>
    public static void SetMainThread() => mainThreadId = Thread.CurrentThread.ManagedThreadId;
}

public class UnityThreadDispatcher
{
    readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    public void Dispatch(Action action) => queue.Enqueue(action);

    internal void Clear() => queue.Clear();

    /// <summary>
    /// Runs the actions queued so far; the host calls it once a frame on the main thread.
    /// </summary>
    public void ProcessTasks()
    {
        for (int n = queue.Count; n > 0 && queue.TryDequeue(out var action); n--)
        {
            action();
        }
    }
}
