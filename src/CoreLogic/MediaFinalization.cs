/*
 * Bounds how long a media finalization task may take, and publishes a render only when its result
 * passes a caller-supplied check.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

public sealed record MediaFinalizationResult(
    MediaFinalizationStatus Status,
    Exception? Error = null);

public static class MediaFinalization
{
    public static async Task<MediaFinalizationResult> WaitAsync(Task operation, TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(operation);
        if (timeout <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(timeout));

        // Race between the operation and a timer; the operation is not cancelled if the timer
        // wins.
        var winner = await Task.WhenAny(operation, Task.Delay(timeout)).ConfigureAwait(false);
        if (winner != operation)
        {
            // This continuation runs only when the operation faults, and reading Exception marks
            // the fault as observed.
            _ = operation.ContinueWith(
                t => _ = t.Exception,
                CancellationToken.None,
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            return new MediaFinalizationResult(MediaFinalizationStatus.TimedOut);
        }

        try
        {
            // Awaiting rethrows a fault or cancellation, which becomes a Failed result that
            // carries the exception.
            await operation.ConfigureAwait(false);
            return new MediaFinalizationResult(MediaFinalizationStatus.Succeeded);
        }
        catch (Exception e)
        {
            return new MediaFinalizationResult(MediaFinalizationStatus.Failed, e);
        }
    }

    public static async Task PublishAsync<T>(
        Func<Task<T>> render,
        Predicate<T> succeeded,
        Func<Task> publish)
    {
        var result = await render().ConfigureAwait(false);
        // A render whose result fails the predicate throws IOException, and publish is never
        // called.
        if (!succeeded(result))
            throw new IOException("Media render did not complete successfully");
        await publish().ConfigureAwait(false);
    }
}
