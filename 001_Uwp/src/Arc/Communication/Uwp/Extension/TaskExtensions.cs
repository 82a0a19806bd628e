using System;
using System.Threading;
using System.Threading.Tasks;

namespace Arc.Communication.Uwp.Extension;

public static class TaskExtensions
{
    /// <summary>
    /// The task's result, or null when it has not finished within the time-out or the token was cancelled.
    /// </summary>
    public static async Task<T?> WithTimeout<T>(this Task<T> task, long timeoutMs, CancellationToken cancellationToken) where T : struct
    {
        var delay = Task.Delay(TimeSpan.FromMilliseconds(timeoutMs), cancellationToken);
        if (await Task.WhenAny(task, delay) == task)
        {
            return await task;
        }
        return null;
    }
}
