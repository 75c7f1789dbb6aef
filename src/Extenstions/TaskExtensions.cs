/*
 * Runs a task unawaited while still observing any failure.
 */
using System;
using System.Threading.Tasks;

namespace LantaVia.Extenstions;

public static class TaskExtensions
{
    public static void FireAndForgetSafeAsync(this Task task, Action<Exception> onException = null)
    {
        task.ContinueWith(t =>
        {
            if (t.Exception != null)
            {
                // Receives the AggregateException that wraps the failures; without a callback, the
                // exception is observed and dropped.
                onException?.Invoke(t.Exception);
            }
        }, TaskContinuationOptions.OnlyOnFaulted);
    }
}
