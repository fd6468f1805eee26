/*
 * Starts and supervises native capture-card audio for CaptureService, and gates native stop and
 * start transitions. Starting audio resolves an endpoint, calls the native core, binds the audio
 * to the current device session, applies stored settings and then schedules a delayed watchdog: a
 * proof watchdog when the device identity requires exact UAC proof, otherwise a silence watchdog.
 * Both watchdogs share _audioWatchdogGeneration, so scheduling a new one makes any pending one
 * abandon itself. Both admit recovery through _audioRecoveryGate, using the session generation and
 * device key captured at bind time. Native stops run through a transition tracker and a stop
 * coordinator, and start paths wait up to eight seconds for both to go idle or throw
 * NativeRestartRequiredException.
 */
using System.Runtime.InteropServices;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using WinRT;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using Windows.Media.Capture.Frames;
using Windows.Storage.Streams;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    /// <summary>
    /// Returns true only when native audio is running after the call. Non-capture-card devices and
    /// an already-active session both return the current flag unchanged, so a second call while
    /// active reports true without restarting anything.
    /// </summary>
    public bool TryStartNativeCaptureCardAudio(CaptureDevice device, string context)
    {
        if (!device.IsCaptureCard || _isNativeCaptureCardAudioActive) return _isNativeCaptureCardAudioActive;

        // The endpoint id and the proof requirement are stored before the usability check, so
        // later watchdog scheduling reads the values for this device even when the start is
        // abandoned.
        var endpoint = AudioEndpointResolver.Resolve(device);
        _currentNativeAudioEndpointId = endpoint.EndpointId;
        var identity = CaptureDeviceIdentityPolicy.Resolve(
            device.DevicePath, device.WinRTDeviceId, device.Id);
        _currentNativeAudioRequiresProof = identity.RequiresExactWindowsUacProof;
        const string tag = "NativeCore";
        Logger.Log(tag, $"[{context}] UAC selection reason={endpoint.Reason} " +
                   $"endpoint='{endpoint.FriendlyName ?? "unresolved"}' " +
                   $"id='{endpoint.EndpointId ?? "none"}'");

        // An unusable endpoint returns false without touching the native core, and the active flag
        // is not set.
        if (!endpoint.IsUsable) return false;
        try
        {
            string audioId = endpoint.EndpointId ?? string.Empty;
            Logger.Log("NativeCore", $"→ P/Invoke cc_start_audio(id='{audioId}', isCaptureCard=1)");
            int hr = CaptureCore.cc_start_audio(audioId, 1);
            Logger.Log("NativeCore", $"← cc_start_audio hr=0x{hr:X8}");
            // Any nonzero HRESULT counts as failure, and nothing is bound or configured in that
            // case.
            if (hr != 0) return false;
            // Binding comes before the watchdog is scheduled, so the watchdog and the recovery
            // gate compare against this session's generation and key, and a previous silence
            // notice is cleared.
            BindNativeAudioToCurrentDeviceSession();

            // Stored gain is clamped to 0.5–4, so a stored 6.0 becomes 4.0. Volume percent is
            // clamped to 0–100 and then divided by 100, so 75 is sent as 0.75.
            float gain = Math.Clamp(
                (float)AppSettings.Instance.Get<double>("PassthroughGain", 1.0), 0.5f, 4f);
            int volume = Math.Clamp(AppSettings.Instance.Get<int>("PassthroughVolumePercent", 100), 0, 100);
            bool muted = AppSettings.Instance.Get<bool>("IsAudioMuted", false);
            CaptureCore.cc_set_audio_gain(gain);
            CaptureCore.cc_set_audio_volume(volume / 100f);
            CaptureCore.cc_set_muted(muted ? 1 : 0);
            ApplyExtendedAudioSettings();
            AudioEndpointResolver.LogDefaultRenderAndProcessSession(context);
            // The flag is set before the watchdog starts because the watchdog's recovery paths run
            // only while capture is active.
            _isNativeCaptureCardAudioActive = true;
            ScheduleAudioSilenceWatchdog(audioId);
            Logger.Log(tag,
                $"✓ [{context}] native UAC audio active gain={gain:F2}x " +
                $"volume={volume}% muted={muted}");
            return true;
        }
        catch (Exception ex)
        {
            // Any exception after the native call clears the flag, so a later call to this method
            // can try the start again.
            _isNativeCaptureCardAudioActive = false;
            Logger.Error("NativeCore", ex, $"[{context}] native UAC audio start failed; C# fallback remains eligible");
            return false;
        }
    }

    /// <summary>
    /// A single try wraps every setter, so an exception partway through leaves the later settings
    /// unapplied, and the exception is swallowed.
    /// </summary>
    private static void ApplyExtendedAudioSettings()
    {
        try
        {
            var settings = AppSettings.Instance;
            string render = settings.Get<string>("v21_pro_audio_render_device_id", "") ?? "";
            // An empty stored render id is sent as null rather than as an empty string.
            CaptureCore.cc_set_audio_render_device(string.IsNullOrEmpty(render) ? null : render);
            // Input gain percent is clamped to 50–200 and scaled to a factor, so a stored 150 is
            // sent as 1.5 and a stored 300 as 2.0.
            CaptureCore.cc_set_audio_input_gain(Math.Clamp(
                settings.Get<int>("v21_pro_audio_input_gain_pct", 100), 50, 200) / 100f);
            CaptureCore.cc_set_audio_limiter_enabled(
                settings.Get<bool>("v21_pro_audio_limiter", true) ? 1 : 0);
            CaptureCore.cc_set_audio_channel_mode(Math.Clamp(
                settings.Get<int>("v21_pro_audio_channel_mode", 0), 0, 2));
            // The gate is clamped to −80…−20 dB. Values of −79 or lower are sent as −120, so a
            // stored −90 becomes −80 after clamping and is then sent as −120, while a stored −10
            // is sent as −20.
            int gate = Math.Clamp(settings.Get<int>("v21_pro_audio_noise_gate_db", -80), -80, -20);
            CaptureCore.cc_set_audio_noise_gate_db(gate <= -79 ? -120f : (float)gate);
            CaptureCore.cc_set_audio_record_delay_ms(Math.Clamp(
                settings.Get<int>("v21_pro_audio_record_delay_ms", 0), 0, 500));
        }
        catch
        {
            // Stored preferences must never prevent live audio from starting.
        }
    }

    /// <summary>
    /// Clears the frame-delivery counters so that a later GetFrameDeliveryEvidence call snapshots
    /// only the frames delivered since this reset.
    /// </summary>
    public void BeginFrameDeliveryEvidenceWindow()
        => _frameDeliveryWindow.Reset();

    public FrameDeliverySnapshot GetFrameDeliveryEvidence()
        => _frameDeliveryWindow.Snapshot();

    /// <summary>
    /// A null device yields the default identity instead of calling the identity policy.
    /// </summary>
    private static CaptureUsbIdentity IdentityOf(CaptureDevice? device)
        => device == null
            ? default
            : CaptureDeviceIdentityPolicy.Resolve(
                device.DevicePath, device.WinRTDeviceId, device.Id);

    /// <summary>
    /// Every stop goes through _nativeStopTransitions, whose Current task and WaitForIdleAsync are
    /// what the start gates in this file consult before a new start.
    /// </summary>
    internal async Task StopNativeCoreForDeviceAsync(
        CaptureDevice device, string reason, NativeStartLease? ownedFailedStart = null)
    {
        await _nativeStopTransitions.TrackAsync(
            () => StopNativeCoreForDeviceCoreAsync(device, reason, ownedFailedStart))
            .ConfigureAwait(false);
    }

    private async Task StopNativeCoreForDeviceCoreAsync(
        CaptureDevice device, string reason, NativeStartLease? ownedFailedStart)
    {
        var startedAt = System.Diagnostics.Stopwatch.GetTimestamp();
        // A null device is tolerated here and logged as "(none)".
        string deviceName = device?.Name ?? "(none)";
        // The transition object is released and disposed in the finally block whether the stop
        // completes or faults.
        var transition = await BeginNativeAudioTransition(
            $"stop_capture:{reason}",
            startedAt,
            ownedFailedStart).ConfigureAwait(false);
        try
        {
            // The work passed to the coordinator stops native capture synchronously and then
            // clears the audio-active flag. The returned lease carries the generation that the log
            // lines and the start gates report.
            var lease = _nativeStopCoordinator.Request(() =>
            {
                StopNativeCaptureSynchronously(reason, deviceName);
                _isNativeCaptureCardAudioActive = false;
            });
            Logger.Log("NativeCore",
                $"[NativeStop] generation={lease.Generation} requested device='{deviceName}' " +
                $"reason={reason} startedNew={lease.StartedNew}");
            try
            {
                await lease.Completion.ConfigureAwait(false);
                double elapsed = System.Diagnostics.Stopwatch.GetElapsedTime(startedAt).TotalMilliseconds;
                Logger.Log("NativeCore",
                    $"[NativeStop] generation={lease.Generation} completed elapsedMs={elapsed:F0}");
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex,
                    $"[NativeStop] generation={lease.Generation} failed reason={reason}");
                // The fault is rethrown after logging, so tracked waiters and
                // StopNativeAfterFailedStartAsync observe the failure.
                throw;
            }
        }
        finally
        {
            transition.Release();
            transition.Dispose();
        }
    }

    /// <summary>
    /// Starts the stop without awaiting it. ObserveBackgroundFault keeps a failure of that stop
    /// from going unobserved.
    /// </summary>
    private void RequestNativeStopWithoutWaiting(CaptureDevice device, string reason)
    {
        ObserveBackgroundFault(StopNativeCoreForDeviceAsync(device, reason));
    }

    private static void ObserveBackgroundFault(Task task)
    {
        // Reading completed.Exception in an OnlyOnFaulted continuation marks the fault as
        // observed. The continuation itself does nothing else.
        task.ContinueWith(static completed => completed.Exception,
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// Never returns false: it returns true once both the tracker and the coordinator report idle
    /// within eight seconds, and otherwise throws NativeRestartRequiredException.
    /// </summary>
    private async Task<bool> AwaitNativeStopBeforeStartAsync(CaptureDevice device)
    {
        // The generation is captured before waiting, so the log and the exception name the stop
        // that was pending when the start asked.
        long generation = _nativeStopCoordinator.CurrentGeneration;
        if (IsNativeStopInProgress)
            Logger.Log("NativeCore",
                $"[NativeStop] start-gate waiting generation={generation} " +
                $"nextDevice='{device.Name}'");
        if (await WaitForNativeStopTransitionsAsync(TimeSpan.FromSeconds(8)).ConfigureAwait(false))
            return true;
        Logger.Log("NativeCore",
            $"[NativeStop] start-gate unavailable generation={generation}; " +
            $"device='{device.Name}' requires process restart (managed fallback suppressed)");
        throw new NativeRestartRequiredException(
            $"native stop generation {generation} did not quiesce before next start");
    }

    /// <summary>
    /// Chooses the watchdog kind for a fresh start. The explicit five-argument call below is needed
    /// because a one-argument call resolves to this overload itself.
    /// </summary>
    private void ScheduleAudioSilenceWatchdog(string audioId)
    {
        if (_currentNativeAudioRequiresProof)
        {
            ScheduleCaptureCardAudioProofWatchdog(audioId);
            return;
        }
        ScheduleAudioSilenceWatchdog(audioId, false, null, null, null);
    }

    /// <summary>
    /// Raised when raw Windows UAC audio samples are present but all-zero.
    /// The UI must surface it explicitly; silently rendering a muted contract
    /// would look like working passthrough.
    /// </summary>
    public event EventHandler? NativeAudioSourceSilenceDetected;

    private void NotifyNativeSourceSilenceOnce()
    {
        // Only the first caller since the last reset raises the event. The flag is reset when
        // audio is bound to a new session and when the proof watchdog sees signal energy.
        if (Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 1) != 0) return;
        Logger.Log("NativeCore", "source remained all-zero after recovery; notifying UI");
        // Exceptions from UI handlers are logged here so they cannot reach the background watchdog
        // task.
        try { NativeAudioSourceSilenceDetected?.Invoke(this, EventArgs.Empty); }
        catch (Exception ex) { Logger.Error("NativeCore", ex, "source silence notice failed"); }
    }

    /// <summary>
    /// Snapshots the device session generation and key at start time. Later gate calls compare
    /// against this snapshot to tell whether a recovery still belongs to the session that started
    /// it.
    /// </summary>
    private void BindNativeAudioToCurrentDeviceSession()
    {
        Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 0);
        _currentNativeAudioSessionGeneration =
            Interlocked.Read(ref _deviceSessionGeneration);
        _currentNativeAudioDeviceKey = Volatile.Read(ref _deviceSessionKey);
    }

    /// <summary>
    /// Asks the recovery gate for admission using the snapshot taken at bind time and the current
    /// UTC time. The returned lease is logged with its reason, attempt count and next allowed time
    /// whether or not it was accepted.
    /// </summary>
    private AudioRecoveryLease TryBeginAudioRecovery(string source)
    {
        long generation = Interlocked.Read(ref _currentNativeAudioSessionGeneration);
        string? key = Volatile.Read(ref _currentNativeAudioDeviceKey);
        var lease = _audioRecoveryGate.TryBegin(
            generation, key, DateTimeOffset.UtcNow);
        Logger.Log("NativeCore",
            $"[CaptureAudio] recovery gate source={source} " +
            $"generation={generation} key='{key ?? "unresolved"}' " +
            $"accepted={lease.IsAccepted} reason={lease.Reason} " +
            $"attempt={lease.Attempt}/3 " +
            $"next={lease.NextAllowedAt:O}");
        return lease;
    }

    /// <summary>
    /// A lease stays current only while the gate matches the bound generation, the device key and
    /// the lease's operation id.
    /// </summary>
    private bool IsAudioRecoveryCurrent(AudioRecoveryLease lease)
        => _audioRecoveryGate.IsCurrent(
            Interlocked.Read(ref _currentNativeAudioSessionGeneration),
            Volatile.Read(ref _currentNativeAudioDeviceKey),
            lease.OperationId);

    /// <summary>
    /// Reports completion with the same generation, key and operation id, so the gate can match it
    /// to the lease that was admitted.
    /// </summary>
    private void CompleteAudioRecovery(AudioRecoveryLease lease)
        => _audioRecoveryGate.Complete(
            Interlocked.Read(ref _currentNativeAudioSessionGeneration),
            Volatile.Read(ref _currentNativeAudioDeviceKey),
            lease.OperationId);

    /// <summary>
    /// Throws NativeRestartRequiredException when the native core reports a blocked capture.
    /// </summary>
    private void ThrowIfNativeCaptureBlocked()
    {
        try
        {
            if (CaptureCore.cc_is_capture_blocked() != 0)
                throw new NativeRestartRequiredException(
                    "native cleanup is outstanding or quarantined");
        }
        catch (DllNotFoundException) when (!_nativeCoreInitialized)
        {
            // No native graph exists to block in this process yet.
        }
        catch (EntryPointNotFoundException)
        {
            // A missing entry point means the loaded DLL lacks the lifecycle export, which is
            // reported as requiring a restart.
            throw new NativeRestartRequiredException(
                "native lifecycle ABI is outdated; matching application and DLL required");
        }
    }

    /// <summary>
    /// Gate before a managed capture graph starts. It passes only when both native stop sources are
    /// settled without failure and the native core reports nothing blocked.
    /// </summary>
    private async Task EnsureNativeStopSettledBeforeManagedStartAsync(CaptureDevice device)
    {
        long generation = _nativeStopCoordinator.CurrentGeneration;
        // WhenAll over both current tasks faults or cancels if either one does, so one check
        // covers both sources.
        var stopTask = Task.WhenAll(
            _nativeStopTransitions.Current,
            _nativeStopCoordinator.Current);
        // When both are already done, the fast path skips logging and waiting but still checks the
        // native block state.
        if (stopTask.IsCompleted)
        {
            if (stopTask.IsFaulted || stopTask.IsCanceled)
            {
                Logger.Log("NativeCore",
                    $"[NativeStop] managed-start gate saw failed generation={generation}; " +
                    "process restart required (managed graph suppressed)");
                throw new NativeRestartRequiredException(
                    $"native stop generation {generation} completed with failure");
            }
            ThrowIfNativeCaptureBlocked();
            return;
        }

        Logger.Log("NativeCore",
            $"[NativeStop] managed-start gate waiting generation={generation} " +
            $"device='{device.Name}'");
        // ConfigureAwait(true) resumes on the captured context after the wait of up to eight
        // seconds, unlike the stop path, which uses false.
        if (await WaitForNativeStopTransitionsAsync(TimeSpan.FromSeconds(8)).ConfigureAwait(true))
        {
            ThrowIfNativeCaptureBlocked();
            return;
        }
        Logger.Log("NativeCore",
            $"[NativeStop] managed-start gate failed generation={generation}; " +
            "process restart required (managed graph suppressed)");
        throw new NativeRestartRequiredException(
            $"native stop generation {generation} did not quiesce before managed start");
    }

    private async Task<bool> WaitForNativeStopTransitionsAsync(TimeSpan timeout)
    {
        bool[] transitionedIdle = await Task.WhenAll(
            _nativeStopTransitions.WaitForIdleAsync(timeout),
            _nativeStopCoordinator.WaitForIdleAsync(timeout)).ConfigureAwait(false);
        // Succeeds only if both waits report idle. One timed-out source is enough to fail the
        // gate.
        return transitionedIdle[0] && transitionedIdle[1];
    }

    /// <summary>
    /// Throws OperationCanceledException when the lifecycle generation, the current device or the
    /// start fence no longer matches this start attempt. Because &amp;&amp; binds tighter than ||,
    /// the fence is checked only when an owner lease is supplied.
    /// </summary>
    private void EnsureFailedNativeStartCurrent(
        NativeStartLease? owner,
        CaptureSessionSnapshot captureSession,
        CaptureDevice device,
        long lifecycleGeneration,
        string stage)
    {
        EnsureCaptureSessionCurrent(captureSession, stage);
        if (lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration) ||
            !ReferenceEquals(device, _currentDevice) ||
            owner.HasValue && !_nativeStartFence.IsCurrent(owner.Value))
            throw new OperationCanceledException(
                $"native_start_generation_{owner?.Generation ?? 0}_superseded");
    }

    private async Task StopNativeAfterFailedStartAsync(
        CaptureDevice device,
        string reason,
        NativeStartLease? ownedFailedStart)
    {
        var stopTask = StopNativeCoreForDeviceAsync(
            device, reason, ownedFailedStart);
        // Whichever finishes first decides. If the eight-second delay wins, the stop keeps running
        // in the background with its fault observed, and the caller gets
        // NativeRestartRequiredException immediately.
        if (await Task.WhenAny(stopTask, Task.Delay(TimeSpan.FromSeconds(8))).ConfigureAwait(true) != stopTask)
        {
            ObserveBackgroundFault(stopTask);
            throw new NativeRestartRequiredException(
                "native cleanup after failed start did not quiesce (" + reason + ")");
        }
        try
        {
            // Awaiting the already-finished task surfaces its exception, which is logged and then
            // converted into a restart-required exception.
            await stopTask.ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Logger.Error("NativeCore", ex,
                "native cleanup after failed start faulted (" + reason + ")");
            throw new NativeRestartRequiredException(
                "native cleanup after failed start faulted (" + reason + ")");
        }
    }

    /// <summary>
    /// Silence watchdog for the startup and post-recovery cases. Callers that pass admission
    /// context supply both the recovery generation and the session generation; if either is
    /// missing, the admission checks are skipped.
    /// </summary>
    private void ScheduleAudioSilenceWatchdog(
        string audioId,
        bool allowPersistentSilence = false,
        int? expectedRecoveryGeneration = null,
        long? expectedAudioSessionGeneration = null,
        CaptureDevice? expectedDevice = null)
    {
        if (expectedRecoveryGeneration is { } expectedGeneration &&
            expectedAudioSessionGeneration is { } expectedSession &&
            !IsAudioRecoveryCurrent(
                expectedGeneration, expectedSession, expectedDevice))
        {
            Logger.Log("NativeCore",
                $"{(allowPersistentSilence ? "post-recovery" : "startup")} " +
                $"silence verifier not scheduled: stale admission generation={expectedGeneration}");
            return;
        }

        // Devices that require proof switch to the proof watchdog after a recovery, with
        // source-silence notification turned on.
        if (_currentNativeAudioRequiresProof && allowPersistentSilence)
        {
            ScheduleCaptureCardAudioProofWatchdog(
                audioId, notifySourceSilenceAfterRecovery: true);
            return;
        }

        // Incrementing the shared generation makes any earlier pending watchdog of either kind
        // fail its generation check when its delay ends.
        int myGeneration = Interlocked.Increment(ref _audioWatchdogGeneration);
        long myAudio = CurrentAudioSessionGeneration;
        var watchdogDevice = _currentDevice;
        string watchdogKind = allowPersistentSilence ? "post-recovery" : "startup";
        // An admitted caller expects this call to be the next increment. For example, accepted
        // generation 5 must yield 6; if another scheduler incremented first, this call gets 7 and
        // stops here.
        if (expectedRecoveryGeneration is { } acceptedRecovery &&
            expectedAudioSessionGeneration is { } acceptedAudio &&
            (myGeneration != acceptedRecovery + 1 ||
             !IsAudioRecoveryCurrent(
                myGeneration, acceptedAudio, expectedDevice)))
        {
            Logger.Log("NativeCore",
                $"{watchdogKind} silence verifier not scheduled: session changed " +
                $"during admission generation={acceptedRecovery}");
            return;
        }
        _ = Task.Run(async () =>
        {
            try
            {
                // After 1.7 seconds, the checks below abandon the watchdog if a newer watchdog,
                // another audio session, another device, a stale gate or stopped capture has
                // appeared.
                await Task.Delay(1700).ConfigureAwait(false);
                if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
                    myAudio != CurrentAudioSessionGeneration ||
                    !ReferenceEquals(watchdogDevice, _currentDevice) ||
                    !IsAudioRecoveryCurrent(
                        myGeneration, myAudio, watchdogDevice) ||
                    !IsCapturing)
                {
                    Logger.Log("NativeCore",
                        $"{watchdogKind} silence verifier aborted: " +
                        "device/lifecycle changed before admission");
                    return;
                }
                // Admission through the gate is what limits how often recovery can run for one
                // session.
                var recoveryLease = TryBeginAudioRecovery(watchdogKind);
                if (!recoveryLease.IsAccepted)
                {
                    Logger.Log("NativeCore",
                        $"{watchdogKind} silence recovery not admitted: " +
                        $"reason={recoveryLease.Reason}");
                    return;
                }
                // The generation and lease are checked again because a newer watchdog may have
                // been scheduled while admission was pending.
                if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) ||
                    !IsAudioRecoveryCurrent(recoveryLease))
                {
                    Logger.Log("NativeCore",
                        $"{watchdogKind} silence invocation stale before native recovery");
                    return;
                }

                int recoveryHr = await AttemptAudioSilenceRecovery(myGeneration, audioId,
                        allowPersistentSilence, recoveryLease)
                    .ConfigureAwait(false);
                Logger.Log("NativeCore",
                    $"[CaptureAudio] audio recovery hr=0x{recoveryHr:X8} backend=wasapi allowPersistentSilence={allowPersistentSilence}");
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the discarded task never faults.
                Logger.Error("NativeCore", ex, "ScheduleAudioSilenceWatchdog (non-fatal)");
            }
        });
    }

    /// <summary>
    /// Proof watchdog: after 3.2 seconds it reads native metrics and classifies the stream. Samples
    /// without energy count as source silence and only notify; samples with a render write, or
    /// muted, count as verified and may adjust gain; any other result leads to one audio-only
    /// restart.
    /// </summary>
    private void ScheduleCaptureCardAudioProofWatchdog(
        string audioId,
        bool notifySourceSilenceAfterRecovery = false)
    {
        int myGeneration = Interlocked.Increment(ref _audioWatchdogGeneration);
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(3200).ConfigureAwait(false);
                if (myGeneration != Volatile.Read(ref _audioWatchdogGeneration) || !IsCapturing) return;
                int hr = CaptureCore.cc_get_audio_metrics(out var m);
                // Samples count only when the call succeeded and both the callback count and the
                // captured frames are positive.
                bool sampleSeen = hr == 0 && m.CallbackCount > 0 && m.CapturedFrames > 0;
                // Energy needs a peak RMS of at least 0.0001 and at least one non-silent frame.
                bool energySeen = m.MaxRms >= 0.0001f && m.NonSilentFrames > 0;
                bool renderSeen = m.RenderWriteCount > 0 && m.RenderedFrames > 0;
                bool muted = AppSettings.Instance.Get<bool>("IsAudioMuted", false);

                if (energySeen)
                {
                    // Energy re-arms the one-time silence notice and tells the gate that this
                    // session produced signal.
                    Interlocked.Exchange(ref _nativeAudioSourceSilenceNotified, 0);
                    _audioRecoveryGate.ObserveEnergy(
                        Interlocked.Read(
                            ref _currentNativeAudioSessionGeneration),
                        Volatile.Read(ref _currentNativeAudioDeviceKey));
                }
                AudioEndpointResolver.LogDefaultRenderAndProcessSession("proof");
                Logger.Log("NativeCore",
                    $"[CaptureAudio] audio proof hr=0x{hr:X8} sample_seen={sampleSeen} " +
                    $"callbacks={m.CallbackCount} capturedFrames={m.CapturedFrames} " +
                    $"energy_seen={energySeen} maxRms={m.MaxRms:F6} " +
                    $"passthrough_write={renderSeen} writes={m.RenderWriteCount} " +
                    $"renderedFrames={m.RenderedFrames} " +
                    $"format={m.SampleRate}Hz/{m.BitsPerSample}bit/{m.Channels}ch");
                Logger.Log("NativeCore",
                    "[CaptureAudio] " + ReadNativeChannelRmsEvidence());

                if (sampleSeen && !energySeen)
                {
                    // The UI is notified only on the post-recovery path, and only when the source
                    // is not muted and passthrough is enabled. Otherwise silence is just logged.
                    if (notifySourceSilenceAfterRecovery && !muted &&
                        AppSettings.Instance.Get<bool>("IsAudioPassthroughEnabled", true))
                    {
                        NotifyNativeSourceSilenceOnce();
                    }
                    Logger.Log("NativeCore", "[CaptureAudio] audio status=source_silence_observed; samples flow, no recovery");
                    return;
                }

                // Reached only with energy present, because sample-only silence returned above.
                // Muted output counts as verified even without a render write.
                if (sampleSeen && (renderSeen || muted))
                {
                    var identity = CaptureDeviceIdentityPolicy.Resolve(
                        _currentDevice?.DevicePath,
                        _currentDevice?.WinRTDeviceId,
                        _currentDevice?.Id);
                    bool userGainConfigured =
                        AppSettings.Instance.ContainsKey("PassthroughGain");
                    float configuredGain = (float)AppSettings.Instance.Get<double>(
                        "PassthroughGain", 1.0);
                    float adaptiveGain = AudioGainPolicy.ResolvePassthroughGain(
                        identity,
                        userGainConfigured,
                        configuredGain,
                        m.MaxRms);
                    // The adaptive gain is pushed only when it differs from the stored gain by at
                    // least 0.001. For example, a stored 1.0 with a policy result of 2.4 sends
                    // 2.4.
                    if (Math.Abs(adaptiveGain - configuredGain) >= 0.001f)
                    {
                        CaptureCore.cc_set_audio_gain(adaptiveGain);
                        Logger.Log("NativeCore",
                            "[CaptureAudio] quiet-source passthrough compensation " +
                            $"sourceMaxRms={m.MaxRms:F6} " +
                            $"configured={configuredGain:F2} " +
                            $"effective={adaptiveGain:F2} " +
                            $"targetMonitorRms={0.18f:F2} " +
                            $"autoGainCap={3f:F2} " +
                            $"softClip=tanh " +
                            $"explicitUserGain={userGainConfigured} " +
                            "recordingGain=raw");
                    }
                    Logger.Log("NativeCore", muted
                        ? "[CaptureAudio] audio status=sample_energy_verified; passthrough muted"
                        : "[CaptureAudio] audio status=verified; sample energy and render write observed");
                    return;
                }

                // Audio-only recovery; the video graph is left running.
                var sampleRecovery = TryBeginAudioRecovery("capture_audio_proof");
                // A rejected admission ends the watchdog without stopping audio.
                if (!sampleRecovery.IsAccepted) return;
                try
                {
                    // At this point either no samples arrived, or samples with energy arrived
                    // while nothing was written to the render side and passthrough was not muted.
                    string sampleReason = !sampleSeen ? "no_capture_samples" : "energy_without_render_write";
                    Logger.Log("NativeCore", $"[CaptureAudio] audio proof recovery reason={sampleReason} endpoint='{audioId}'");
                    CaptureCore.cc_stop_audio();
                    // The 500 ms pause separates stop and restart. The checks after it abandon the
                    // restart if a newer watchdog, a stale lease or stopped capture appeared
                    // meanwhile, which leaves audio stopped.
                    await Task.Delay(500).ConfigureAwait(false);
                    if (myGeneration !=
                            Volatile.Read(ref _audioWatchdogGeneration) ||
                        !IsAudioRecoveryCurrent(sampleRecovery) || !IsCapturing) return;

                    // The restart reuses the same endpoint id and the capture-card flag. A nonzero
                    // result returns with audio stopped, and the finally block still completes the
                    // lease.
                    int startHr = CaptureCore.cc_start_audio(audioId, 1);
                    Logger.Log("NativeCore", $"[CaptureAudio] cc_start_audio recovery hr=0x{startHr:X8}");
                    if (startHr != 0) return;

                    // Only gain, volume and mute are reapplied on this path;
                    // ApplyExtendedAudioSettings is not called.
                    float gain = Math.Clamp((float)AppSettings.Instance.Get<double>("PassthroughGain", 1.0), 0.5f, 4f);
                    int volume = Math.Clamp(AppSettings.Instance.Get<int>("PassthroughVolumePercent", 100), 0, 100);
                    CaptureCore.cc_set_audio_gain(gain);
                    CaptureCore.cc_set_audio_volume(volume / 100f);
                    CaptureCore.cc_set_muted(muted ? 1 : 0);

                    // After 1.8 seconds the metrics are only logged. No further watchdog is
                    // scheduled from here.
                    await Task.Delay(1800).ConfigureAwait(false);
                    if (!IsAudioRecoveryCurrent(sampleRecovery)) return;
                    int recheckHr = CaptureCore.cc_get_audio_metrics(out var m2);
                    Logger.Log("NativeCore",
                        $"[CaptureAudio] audio proof recovery result hr=0x{recheckHr:X8} " +
                        $"callbacks={m2.CallbackCount} capturedFrames={m2.CapturedFrames} " +
                        $"maxRms={m2.MaxRms:F6} writes={m2.RenderWriteCount} " +
                        $"renderedFrames={m2.RenderedFrames}");
                    return;
                }
                finally
                {
                    // Runs on every exit after admission, including the early returns, so the gate
                    // always receives completion for an accepted lease.
                    CompleteAudioRecovery(sampleRecovery);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex, "ScheduleCaptureCardAudioProofWatchdog (non-fatal)");
            }
        });
    }

    /// <summary>
    /// Reads native per-channel RMS to show which source channel carries
    /// the UAC microphone.
    /// </summary>
    public (IReadOnlyList<double> ChannelRms, int ActiveChannelPair)
        ReadNativeAudioChannelEvidence()
    {
        // At most eight channel values are requested. A larger reported count is cut to eight, so
        // 10 yields eight entries.
        const int capacity = 8;
        var values = new float[capacity];
        try
        {
            int count = CaptureCore.cc_get_audio_channel_rms(
                values, capacity, out int pair);
            // A non-positive count or any exception returns an empty list with pair −1.
            if (count <= 0) return (Array.Empty<double>(), -1);
            int actual = Math.Min(count, capacity);
            var result = new double[actual];
            for (int i = 0; i < actual; i++) result[i] = values[i];
            return (result, pair);
        }
        catch
        {
            return (Array.Empty<double>(), -1);
        }
    }

    /// <summary>
    /// Native UAC source format reported by the capture core.
    /// </summary>
    public (int SampleRate, int Channels, int BitsPerSample)?
        ReadNativeAudioFormatEvidence()
    {
        try
        {
            int result = CaptureCore.cc_get_audio_format(
                out int sampleRate, out int bitsPerSample, out int channels);
            // A nonzero result or a non-positive rate or bit depth gives null rather than a
            // partial tuple.
            if (result != 0 || sampleRate <= 0 || bitsPerSample <= 0)
                return null;
            return (sampleRate, channels, bitsPerSample);
        }
        catch
        {
            return null;
        }
    }

    private string ReadNativeChannelRmsEvidence()
    {
        var evidence = ReadNativeAudioChannelEvidence();
        // An empty channel list reports both fields as unavailable.
        if (evidence.ChannelRms.Count == 0) return "channelRms=unavailable activeStereoPair=unavailable";
        var values = evidence.ChannelRms.Select((rms, index) => $"ch{index + 1}={rms:F6}");
        return $"channelRms=[{string.Join(",", values)}] " +
               $"activeStereoPair={evidence.ActiveChannelPair + 1}/{evidence.ActiveChannelPair + 2}";
    }
}
