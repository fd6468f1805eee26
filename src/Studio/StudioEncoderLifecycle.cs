/*
 * Keeps a fault flag for an encoder's stop and recovery, read and written with volatile access.
 * AttemptRetirement runs the caller's stop callback, reports a zero result as a confirmed stop,
 * and sets the flag on a nonzero result or an exception. ConfirmFreshPreview is the only member
 * that clears it, and only for a complete native stop, a started encoder with a preview attached,
 * no output ownership and no finalizing in progress.
 */
namespace SelvoNor.Studio;

internal readonly record struct StudioEncoderRetirementAttempt(
    bool Confirmed, int NativeResult, Exception? Error);

internal sealed class StudioEncoderRecoveryGate
{
    private int _faulted;

    internal bool IsFaulted => Volatile.Read(in _faulted) != 0;

    internal void MarkFailure() => Volatile.Write(ref _faulted, 1);

    internal StudioEncoderRetirementAttempt AttemptRetirement(
        Func<int> stopEncoder)
    {
        ArgumentNullException.ThrowIfNull(stopEncoder);
        try
        {
            int hr = stopEncoder();
            if (hr == 0) return new(true, 0, null);
            MarkFailure();
            return new(false, hr, null);
        }
        catch (Exception ex)
        {
            MarkFailure();
            // The exception's HResult fills NativeResult, so callers read one code either way.
            return new(false, ex.HResult, ex);
        }
    }

    internal bool ConfirmFreshPreview(
        bool completeNativeStop,
        bool nativeStarted,
        bool previewAttached,
        bool outputOwnership,
        bool finalizing)
    {
        if (!completeNativeStop || !nativeStarted || !previewAttached ||
            outputOwnership || finalizing)
        {
            return false;
        }
        Volatile.Write(ref _faulted, 0);
        return true;
    }
}

internal sealed class StudioEncoderRetirementException : InvalidOperationException
{
    internal StudioEncoderRetirementException(
        string message,
        Exception? innerException = null) : base(message, innerException)
    {
    }
}
