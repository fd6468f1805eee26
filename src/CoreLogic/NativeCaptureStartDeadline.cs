using System;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Deadline boundary for synchronous native DirectShow/Media Foundation setup. The native
/// calls cannot be cancelled in place; this policy keeps the UI reachable and reports that a
/// timed-out selection has quarantined the current process without affecting reader disposal.
/// </summary>
public static class NativeCaptureStartDeadline
{
    public static async Task<T> RunAsync<T>(
        Func<T> operation,
        TimeSpan timeout,
        string operationName,
        Action<Task>? onOperationStarted = null)
    {
        ArgumentNullException.ThrowIfNull(operation);
        if (timeout <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout));
        }
        if (string.IsNullOrWhiteSpace(operationName))
        {
            throw new ArgumentException("An operation name is required.", nameof(operationName));
        }

        // Task.Run moves the uncancellable native call off the caller's thread so the deadline can
        // still fire.
        var nativeTask = Task.Run(operation);
        // The owner needs to block a sibling disposal from racing the same native open.
        onOperationStarted?.Invoke(nativeTask);
        // The delay is not cancelled when the native task wins; it simply elapses unobserved.
        var timeoutTask = Task.Delay(timeout);
        var completed = await Task.WhenAny(nativeTask, timeoutTask).ConfigureAwait(false);
        if (completed == nativeTask)
        {
            // Awaiting the finished task rethrows its own exception rather than an
            // AggregateException.
            return await nativeTask.ConfigureAwait(false);
        }

        // The caller is redirected to the restart path; observe a late native fault so it
        // cannot become an unobserved task while the stream remains quarantined.
        _ = nativeTask.ContinueWith(
            static task => task.Exception,
            System.Threading.CancellationToken.None,
            TaskContinuationOptions.NotOnRanToCompletion |
                TaskContinuationOptions.NotOnCanceled |
                TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        // The native work may still be running; callers must treat the process as needing a
        // restart before another selection.
        throw new NativeRestartRequiredException(operationName, timeout);
    }
}

/// <summary>
/// Raised when native code did not return within the owner's bounded startup/recovery window.
/// The process may retain worker access to the device or AppX manifest and must be restarted
/// before Desktop attempts another native capture selection.
/// </summary>
public class NativeRestartRequiredException : Exception
{
    public NativeRestartRequiredException(string operation, TimeSpan timeout) : base(
        $"Native operation '{operation}' exceeded the {timeout.TotalSeconds:F1}s safety deadline; " +
        "application restart required.")
    {
        Operation = operation;
        Timeout = timeout;
    }

    /// <summary>
    /// Message-only constructors leave Timeout at zero.
    /// </summary>
    public NativeRestartRequiredException(string message) : base(message)
    {
        Operation = "native capture transition";
    }

    public NativeRestartRequiredException(string message, Exception innerException)
        : base(message, innerException)
    {
        Operation = "native capture transition";
    }

    public string Operation { get; }

    public TimeSpan Timeout { get; }
}
