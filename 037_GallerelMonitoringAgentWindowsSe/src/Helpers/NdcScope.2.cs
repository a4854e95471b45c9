using log4net;

using System;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

/// <summary>
/// Provides utility methods for managing log4net NDC (Nested Diagnostic Context) scopes,
/// especially in asynchronous and task-based scenarios where the NDC stack does not
/// automatically flow to other threads.
/// </summary>
internal static class NdcScope
{
    /// <summary>
    /// Captures the current top-of-stack NDC value. Returns <c>null</c> if the NDC stack is empty
    /// or if NDC is not configured.
    /// </summary>
    public static string? Capture()
    {
        try
        {
            // log4net NDC has no peek, so the top is popped and pushed back to read it without
            // changing the stack.
            var value = NDC.Pop();
            if (!string.IsNullOrEmpty(value))
            {
                NDC.Push(value);
                return value;
            }
        }
        catch
        {
            // NDC may not be initialized; treat as empty.
        }

        return null;
    }

    /// <summary>
    /// Pushes <paramref name="ndcContext"/> onto the NDC, runs <paramref name="action"/>,
    /// then pops the value back off.
    /// </summary>
    public static void Run(string? ndcContext, Action action)
    {
        if (string.IsNullOrEmpty(ndcContext))
        {
            action();
            return;
        }

        // The disposable returned by Push removes the value again, even when the action throws.
        using (NDC.Push(ndcContext))
        {
            action();
        }
    }

    /// <summary>
    /// Runs <paramref name="function"/> on a task-pool thread, pushing <paramref name="ndcContext"/>
    /// onto the NDC while the task is started. Without a context the function is invoked directly.
    /// </summary>
    public static Task RunAsync(string? ndcContext, Func<Task> function)
    {
        if (string.IsNullOrEmpty(ndcContext))
        {
            // Without a context the function runs synchronously on the caller's thread, not on the
            // task pool.
            return function();
        }

        return Task.Run(() =>
        {
            // The context is only on the stack until the function hands back its task. Code after
            // its first await runs without it.
            using (NDC.Push(ndcContext))
            {
                return function();
            }
        });
    }

    /// <summary>
    /// Runs <paramref name="function"/> on a task-pool thread, pushing <paramref name="ndcContext"/>
    /// onto the NDC for the duration of the operation.
    /// </summary>
    public static Task<T> RunAsync<T>(string? ndcContext, Func<T> function)
    {
        if (string.IsNullOrEmpty(ndcContext))
        {
            // This overload always uses the task pool, even without a context.
            return Task.Run(function);
        }

        return Task.Run(() =>
        {
            using (NDC.Push(ndcContext))
            {
                return function();
            }
        });
    }

    /// <summary>
    /// Wraps <paramref name="action"/> in a delegate that pushes <paramref name="ndcContext"/> onto
    /// the NDC before invoking the underlying action and removes it afterwards.
    /// If the captured context is null or empty, returns <paramref name="action"/> unchanged.
    /// </summary>
    public static Action WrapAction(string? ndcContext, Action action)
    {
        if (string.IsNullOrEmpty(ndcContext))
        {
            return action;
        }

        // The context is captured in the closure and pushed on whichever thread later invokes the
        // delegate, each time it runs.
        return () =>
        {
            using (NDC.Push(ndcContext))
            {
                action();
            }
        };
    }
}
