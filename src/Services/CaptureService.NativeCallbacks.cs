using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;

namespace SelvoNor.Services;

// The callbacks that the native capture core calls, in the native argument order, handed on to
// the managed handlers.
public sealed partial class CaptureService
{
    /// <summary>The last audio level the native core reported.</summary>
    public float NativeDiagnosticAudioLevel => Volatile.Read(ref _nativeDiagnosticAudioLevel);

    /// <summary>How many audio level callbacks the native core has made: the native audio's progress.</summary>
    public long NativeDiagnosticAudioCallbacks => Interlocked.Read(ref _nativeDiagnosticAudioCallbacks);

    private void OnNativeFrame(int width, int height, long timestamp, ulong sourceGeneration)
        => OnNativeFrameArrivedFromNative(sourceGeneration, width, height, timestamp);

    private void OnNativeFrameHeartbeat(int width, int height, long timestamp, ulong sourceGeneration, int presentResult)
        => OnNativeFrameHeartbeatFromNative(sourceGeneration, width, height, timestamp, presentResult);

    private void OnNativeError(int code, string? message)
    {
        // Errors raised while disposal tears the core down are not logged.
        if (Volatile.Read(ref _disposeStarted) != 0) return;
        Logger.Log("NativeCore", $"[error#0x{code:X8}] {message}");
    }

    private void ObserveNativeAudioLevel(float level)
    {
        Volatile.Write(ref _nativeDiagnosticAudioLevel, level);
        Interlocked.Increment(ref _nativeDiagnosticAudioCallbacks);
        NotifyHighlightNativeAudioLevel(level);
    }

    /// <summary>
    /// Gives the next start attempt new frame callbacks, so that a late frame of a failed attempt
    /// is not taken for a frame of the next one.
    /// </summary>
    private void RecreateFrameCallbacksForStartAttempt()
    {
        _nativeFrameCallbackDelegate = OnNativeFrame;
        _nativeFrameHeartbeatCallbackDelegate = OnNativeFrameHeartbeat;
        RootNativeCallback(_nativeFrameCallbackDelegate);
        RootNativeCallback(_nativeFrameHeartbeatCallbackDelegate);
        if (IsDisposed) return;
        CaptureCore.cc_set_frame_callback(_nativeFrameCallbackDelegate);
        CaptureCore.cc_set_frame_heartbeat_callback(_nativeFrameHeartbeatCallbackDelegate);
    }

    /// <summary>
    /// The phone preview takes over the native swap chain: the last panel size is applied to it
    /// again.
    /// </summary>
    private void ResizeNativePreview(int width, int height)
    {
        if (_pendingResizeW <= 0 || _pendingResizeH <= 0) return;
        int hr = CaptureCore.cc_resize_swapchain(_pendingResizeW, _pendingResizeH, _pendingScaleX, _pendingScaleY);
        if (hr != 0)
        {
            Logger.Log("Capture", $"Phone preview {width}x{height}: cc_resize_swapchain hr=0x{hr:X8}");
        }
    }
}

public sealed partial class CaptureService
{
    /// <summary>
    /// Restarts native capture-card audio after the silence watchdog found it silent: stop and
    /// start under the audio transition gate, with the admission checked again after the pause.
    /// A first recovery that succeeds arms the post-recovery verifier. Returns the start HRESULT,
    /// or E_ABORT when the recovery went stale.
    /// </summary>
    private async Task<int> AttemptAudioSilenceRecovery(
        int recoveryGeneration,
        string audioId,
        bool allowPersistentSilence,
        AudioRecoveryLease recoveryLease)
    {
        const int EAbort = unchecked((int)0x80004004);
        var recoveryDevice = _currentDevice;
        long audioSessionGeneration = CurrentAudioSessionGeneration;
        try
        {
            using var transition = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
            if (!IsAudioRecoveryCurrent(recoveryLease)) return EAbort;
            await StopNativeAudioBoundedCoreAsync("silence recovery audio stop", transition).ConfigureAwait(false);
            await Task.Delay(500).ConfigureAwait(false);
            if (!IsAudioRecoveryCurrent(recoveryLease) || !IsCapturing) return EAbort;
            int hr = await StartNativeAudioBoundedCoreAsync(
                    audioId,
                    "cc_start_audio (silence recovery)",
                    transition)
                .ConfigureAwait(false);
            if (hr == 0 && !allowPersistentSilence && recoveryDevice is not null)
            {
                ArmPostRecoveryAudioSilenceVerifier(
                    audioId,
                    recoveryGeneration,
                    audioSessionGeneration,
                    recoveryDevice);
            }
            return hr;
        }
        finally
        {
            CompleteAudioRecovery(recoveryLease);
        }
    }
}
