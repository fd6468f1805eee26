using System;
using System.Runtime.InteropServices;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Classifies MediaFrameReader startup failures that are safe to retry with a less demanding
/// immutable output selection. Failures caused by shutdown or device access are not classified.
/// </summary>
internal static class MediaFrameReaderRecoveryPolicy
{
    // These MF_E_* values identify unsupported media-type negotiation. E_INVALIDARG is
    // intentionally excluded because it can also describe stale device or process state.
    private const int MfInvalidMediaType = unchecked((int)0xC00D36B4);
    private const int MfInvalidType = unchecked((int)0xC00D36BD);

    /// <summary>
    /// Walks the whole InnerException chain, so a wrapped MF negotiation error is still classified;
    /// anything else, including a null-free chain without those HRESULTs, is Other.
    /// </summary>
    internal static ManagedFrameReaderStartFailure ClassifyCreationFailure(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            if (current is COMException com &&
                (com.HResult == MfInvalidMediaType ||
                 com.HResult == MfInvalidType))
            {
                return ManagedFrameReaderStartFailure.OutputFormatNotSupported;
            }
        }

        return ManagedFrameReaderStartFailure.Other;
    }

    /// <summary>
    /// Returns null when no retry should happen: any failure other than OutputFormatNotSupported,
    /// or an attempt that was already non-default.
    /// </summary>
    internal static ManagedFrameReaderOutputMode? SelectRetryOutput(
        ManagedFrameReaderOutputMode attemptedOutput,
        ManagedFrameReaderStartFailure failure)
    {
        if (failure != ManagedFrameReaderStartFailure.OutputFormatNotSupported)
        {
            return null;
        }

        // Only the default output selection falls back to Native.
        return attemptedOutput == default(ManagedFrameReaderOutputMode)
            ? ManagedFrameReaderOutputMode.Native
            : null;
    }

    /// <summary>
    /// Only frames larger than 1080p in both dimensions get 80 polls; 3840x2160 gets 80, while
    /// 1920x1080 or 2560x1080 gets 10.
    /// </summary>
    internal static int FirstFramePollCount(int width, int height)
    {
        return width > 1920 && height > 1080 ? 80 : 10;
    }
}
