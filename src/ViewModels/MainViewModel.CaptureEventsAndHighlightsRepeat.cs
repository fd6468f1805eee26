/*
 * Reacts to capture-service, highlight, frame-watchdog, signal-sleep, resource-pressure and
 * status-timer signals, and moves most of the work onto the UI dispatcher before it touches
 * view-model state. Most handlers capture a session generation, device identity or mode epoch when
 * the event is raised, then check it again after each hop or await, so work from an older session
 * is dropped. Overlapping runs are limited by Interlocked in-flight flags, the native audio
 * reconnect gate and the semaphores _captureTransitionGate and _singleViewReplayTransition. A
 * highlight goes from detection through admission and session checks to an optional delayed replay
 * save and Inbox registration. The final method releases the single source and returns to idle.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.ViewModels;


public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    /// <summary>
    /// May be raised off the UI thread. The flag goes from 0 to 1 here, and the finally of the
    /// queued work or the failed-enqueue branch sets it back to 0, so only one fallback is pending
    /// or running at a time.
    /// </summary>
    private void OnNativeAudioSilenceDetected(object? s, EventArgs e)
    {
        // A nonzero result means another fallback already holds the flag, so this duplicate event
        // is dropped rather than queued.
        if (Interlocked.CompareExchange(ref _nativeAudioFallbackInFlight, 1, 0) != 0)
        {
            Logger.Log("VM",
                "★ Native audio silence fallback skipped — already in flight");
            return;
        }
        // This event belongs to the audio session generation that was alive
        // when it was raised; the UI hop below must not prove a later card is
        // the card that went silent.
        var eventAudioSessionGeneration = _captureService.AudioSessionGeneration;
        // The device identity is captured together with the generation. Both must still match
        // after the dispatcher hop.
        var eventDeviceIdentity = _captureService.CurrentDeviceIdentity;

        // Marshal back to the UI thread. Reconnect only when the same card is
        // still capturing.
        if (_dispatcherQueue == null || !_dispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                // Identity is compared without regard to case. If both identities are null they
                // count as equal, so the generation check decides the result in that case.
                if (eventAudioSessionGeneration != _captureService.AudioSessionGeneration
                    || !string.Equals(eventDeviceIdentity,
                        _captureService.CurrentDeviceIdentity,
                        StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log("VM",
                        "★ Native audio reconnect skipped — stale event session="
                        + $"{eventAudioSessionGeneration}/{_captureService.AudioSessionGeneration} "
                        + $"identity='{eventDeviceIdentity ?? "(none)"}' "
                        + $"current='{_captureService.CurrentDeviceIdentity ?? "(none)"}'");
                    return;
                }
                // The selected device is read on the UI thread, after the stale check has passed.
                var device = SelectedVideoDevice;
                // This is checked before the device checks, so a required restart always
                // suppresses the fallback. The in-flight flag is still cleared in the outer
                // finally.
                if (_captureService.AudioRebootRequired)
                {
                    Logger.Log("VM",
                        "★ Native audio fallback skipped — Windows audio requires a system restart");
                    return;
                }
                // Only a capture card whose native core is still active can be moved to the
                // managed chain. Any other state means the session has changed since the event was
                // raised.
                if (device == null
                    || !device.IsCaptureCard
                    || !_captureService.IsNativeCoreActive)
                {
                    Logger.Log("VM",
                        "★ Native audio reconnect skipped — capture session changed");
                    return;
                }
                // Nothing retries here. The outer finally clears the flag, so only a later silence
                // event can try again once recording or recovery has finished.
                if (IsRecording || _isDeviceSwitching
                    || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM",
                        "★ Native audio reconnect deferred — recording/device recovery is in progress");
                    try { ShowToast(L10n.L("windows/audio/recovery_deferred")); }
                    catch { }
                    return;
                }
                // TryBegin returns a result and a lease. Every branch past these checks ends in
                // the finally that hands the same lease to Complete.
                var reconnect = _nativeAudioReconnectGate.TryBegin();
                if (reconnect.Result == RecoveryStartResult.InFlight)
                {
                    Logger.Log("VM",
                        "★ Native audio reconnect skipped — recovery already in flight");
                    return;
                }
                // Exhausted means the bounded retry for this device generation has already been
                // used. The user sees a not-recovered toast and no new attempt is made.
                if (reconnect.Result == RecoveryStartResult.Exhausted)
                {
                    Logger.Log("VM",
                        "★ Native audio reconnect suppressed — bounded retry already used for this device generation");
                    try { ShowToast(L10n.L("windows/audio/capture_not_recovered")); }
                    catch { }
                    return;
                }
                Logger.Log("VM",
                    "★ Native audio remained silent after recovery for '"
                    + device.Name + "' — switching to managed audio chain"
                    + " (video is not rebuilt)");
                try
                {
                    if (IsDirectorMode)
                    {
                        // Director mode runs the guarded reconnect instead of swapping the audio owner.
                        Logger.Log("VM",
                            "★ Director mode: running the guarded reconnect instead of swapping the audio owner");
                        // This awaits the full guarded reconnect on the UI thread, and the gate
                        // lease is held until it returns.
                        await ForceReconnectForRecovery();
                    }
                    else if (!await _captureService
                        .TryStopNativeAudioForManagedFallbackAsync(
                            TimeSpan.FromMilliseconds(1500)))
                    {
                        // The native stop did not confirm within 1500 ms. The managed endpoint is
                        // not opened, which leaves video running and audio silent.
                        Logger.Log("VM",
                            "★ Managed audio fallback: native audio stop hit its deadline; video stays active and managed endpoint open is deferred");
                        try { ShowToast(L10n.L("toast/audio_endpoint_occupied")); }
                        catch { }
                    }
                    else
                    {
                        // This runs only after the native audio owner has stopped, so the managed
                        // chain can take the endpoint. Video is not rebuilt.
                        await SetupCaptureCardAudioPipelineAsync(
                            device,
                            "native-audio-unrecoverable",
                            switchToManagedStartup: true);
                        // Success is judged by whether the audio service reports itself enabled
                        // after setup, not by any return value.
                        if (_audioService.IsEnabled)
                        {
                            Logger.Log("VM",
                                "★ Managed audio chain active for '"
                                + device.Name + "' after native audio stall");
                            try { ShowToast(L10n.L("toast/audio_managed_fallback")); }
                            catch { }
                        }
                        else
                        {
                            Logger.Log("VM",
                                "★ Managed audio chain could not start; video remains active and audio stays silent");
                            try { ShowToast(L10n.L("toast/audio_endpoint_occupied")); }
                            catch { }
                        }
                    }
                }
                finally
                {
                    // Runs even when the reconnect or setup throws, so the gate never keeps a
                    // stale in-flight lease.
                    _nativeAudioReconnectGate.Complete(reconnect.Lease);
                }
            }
            catch (Exception ex)
            {
                // The queued handler returns void, so an escaping exception would reach no
                // awaiting caller. It is logged and swallowed here.
                Logger.Error("VM", ex,
                    "Native audio silence fallback (non-fatal; video remains active)");
            }
            finally
            {
                // This reset runs after every path, including early returns, so the next silence
                // event can be accepted.
                Interlocked.Exchange(ref _nativeAudioFallbackInFlight, 0);
            }

        }))
        {
            // The lambda never ran, either because no dispatcher exists or because the enqueue was
            // refused. Its finally cannot clear the flag, so it is cleared here.
            Interlocked.Exchange(ref _nativeAudioFallbackInFlight, 0);
            Logger.Log("VM",
                "★ Native audio silence fallback could not enqueue on UI dispatcher");
        }
    }

    /// <summary>
    /// The queued cleanup holds _captureTransitionGate, so it is serialized with every other holder
    /// of that gate.
    /// </summary>
    private void OnCaptureDeviceError(object? s, CaptureDeviceErrorEventArgs e)
    {
        _dispatcherQueue?.TryEnqueue(async () =>
        {
            // Stays false on the stale and already-disconnected paths. The device selection is
            // then left as it is.
            var handledCurrentSession = false;
            // The wait sits outside the try, so Release in the finally only runs once the gate has
            // actually been acquired.
            await _captureTransitionGate.WaitAsync();
            try
            {
                // Only an error from the current video session and the current
                // device drives the disconnect flow; anything else is stale.
                if (e.SessionGeneration <= 0
                    || e.SessionGeneration != _captureService.MFVideoSessionGeneration
                    || string.IsNullOrWhiteSpace(e.DeviceIdentity)
                    || !string.Equals(e.DeviceIdentity,
                        _captureService.CurrentDeviceIdentity,
                        StringComparison.OrdinalIgnoreCase))
                {
                    // A generation of zero or less, a blank identity, or a mismatch with the
                    // current session marks the error as stale.
                    Logger.Log("VM",
                        $"CaptureService DeviceError ignored as stale: "
                        + $"event={e.SessionGeneration}/'{e.DeviceIdentity ?? "(none)"}' "
                        + $"current={_captureService.MFVideoSessionGeneration}/"
                        + $"'{_captureService.CurrentDeviceIdentity ?? "(none)"}'");
                    PnpTrace.Event("VM",
                        "device-error.stale",
                        $"eventGeneration={e.SessionGeneration} "
                        + $"currentGeneration={_captureService.MFVideoSessionGeneration}");
                    return;
                }
                // A disconnect that is already shown is not processed twice, and
                // handledCurrentSession stays false.
                if (IsDeviceDisconnected)
                    return;
                handledCurrentSession = true;
                // Managed audio is invalidated before anything is stopped, so audio work for this
                // device is marked as belonging to an ended session.
                BeginManagedAudioSessionInvalidation(
                    SelectedVideoDevice, "capture-device-error");
                // When no device is selected, the name is an empty string and is used as that in
                // the banner and the toast.
                var name = SelectedVideoDevice?.Name ?? "";
                Logger.Log("VM", "CaptureService DeviceError — forcing disconnect flow: " + name);
                DisconnectedDeviceName = name;
                _lastCaptureCardName = name;
                IsDeviceDisconnected = true;
                // Bumping the connection generation makes work tied to the previous connection
                // compare as stale.
                BumpConnectionGeneration();
                try { ShowToast(L10n.L("toast/device_disconnected", name)); }
                catch (Exception toastEx) { Logger.Error("VM", toastEx, "ShowToast device_disconnected (DeviceError)"); }

                // Teardown goes from consumers to source: detection and signal sleep first, then
                // recording, replay and audio, and capture last.
                StopHighlightDetectionWork();
                _signalSleep.Stop();
                if (IsRecording)
                {
                    // The recording stop is awaited before IsRecording is cleared, so the flag
                    // does not report stopped while the file is still open.
                    await _recordingService.StopAsync();
                    IsRecording = false;
                }
                await _instantReplay.StopAsync();
                await _audioService.StopAsync("capture-device-error");
                // The capture stop is bounded at 3000 ms. The IsCapturing check below decides
                // whether the device selection is released.
                await StopCaptureWithTimeoutAsync(timeoutMs: 3000);
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "DeviceError cleanup");
                // A failure in cleanup is reported to Sentry, and the gate is still released.
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
            finally
            {
                // The gate is released before the device selection changes, so that change runs
                // outside the gate.
                _captureTransitionGate.Release();
            }

            // Only an error that was handled for the current session releases
            // the selected device, and only once capture has actually stopped.
            if (handledCurrentSession && !_captureService.IsCapturing)
                SetAutomaticallySelectedVideoDevice(null);

        });
    }

    /// <summary>
    /// The session check and the admission capture both happen on the raising thread. The session
    /// is checked again after the UI hop.
    /// </summary>
    private void OnHighlightDetected(object? s, HighlightEvent e)
    {
        if (!IsHighlightSessionCurrent(e))
            return;
        // The returned predicate is evaluated later: on the UI thread, and again inside the
        // reservation predicate of the clip save.
        var admittedOnCaller = CaptureMembershipAdmission(
            WindowsMembershipFeature.Highlight);
        // Without a dispatcher, or when already on the UI thread, the event is handled inline.
        if (_dispatcherQueue != null && !_dispatcherQueue.HasThreadAccess)
        {
            _dispatcherQueue.TryEnqueue(
                () =>
                {
                    // The session may have ended while the work was queued, so it is checked again
                    // before handling.
                    if (IsHighlightSessionCurrent(e))
                        HandleHighlightOnUIThread(e, admittedOnCaller);
                });
            return;
        }
        HandleHighlightOnUIThread(e, admittedOnCaller);
    }

    /// <summary>
    /// Async void. Every exception is caught below, because nothing awaits this method.
    /// </summary>
    private async void HandleHighlightOnUIThread(HighlightEvent e,
        Func<bool> admittedOnCaller)
    {
        try
        {
            // Admission and session are checked again here because this may run long after
            // detection.
            if (!admittedOnCaller() || !IsHighlightSessionCurrent(e))
                return;
            // Update count for UI
            HighlightCount = _highlightDetection.HighlightCount;
            OnPropertyChanged(nameof(HlHourlySaveCount));

            // A deferred highlight only shows a toast. No replay clip is saved now.
            if (e.DeferredToPostSession)
            {
                // A rolling deferral shows the confirm delay from the default policy. Otherwise
                // the marked text is joined to the deferred text.
                ShowToast(e.DeferredToRolling
                    ? L10n.L("highlight/live/confirming",
                        SelvoNor.CoreLogic.HighlightPolicy.Default.RollingFinalizeSec)
                    : L10n.L("toast/highlight_marked") + ": " + HighlightDeferredText());
                return;
            }

            ShowToast($"{L10n.L("toast/highlight_marked")}: {e.Type}");

            // Auto-save needs all of these: auto-save on, instant replay running, silent-replay
            // mode and a highlight that is not manual.
            if (HlAutoSave && IsInstantReplayRunning
                && RecordingMode == RecordingMode.SilentReplay
                && e.Type != HighlightType.Manual)
            {
                if (HlExtendSeconds > 0)
                {
                    // Already extending — ignore repeated trigger
                    if (_hlExtendCts != null)
                    {
                        // Only one extend countdown runs at a time. Highlights that arrive during
                        // it are shown as toasts but are not saved separately.
                        Logger.Log("Highlight", "Extend-capture already running, ignoring new trigger");
                        return;
                    }
                    // When the extend time is zero, the buffer is saved at once through the else
                    // branch.
                    await ExtendCaptureAndSaveAsync(e, admittedOnCaller);
                }
                else
                {
                    await SaveHighlightClipAsync(e, admittedOnCaller);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "OnHighlightDetected failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Extend-capture: wait HlExtendSeconds, then save replay buffer.
    /// </summary>
    private async Task ExtendCaptureAndSaveAsync(HighlightEvent e, Func<bool> admittedOnCaller)
    {
        // The token source is published in _hlExtendCts, which marks that an extend is running. It
        // is cleared and disposed in the finally.
        var cts = new CancellationTokenSource();
        _hlExtendCts = cts;
        // The delay is captured once, so changing the setting during the countdown has no effect
        // on this run.
        int seconds = HlExtendSeconds;
        Logger.Log("Highlight", $"Extend-capture started: {seconds}s delay before save");
        try
        {
            // Example: with 3 seconds, the countdown shows 3, 2 and 1, one second apart, and the
            // save starts about 3 s after the trigger.
            for (int i = seconds; i > 0; i--)
            {
                cts.Token.ThrowIfCancellationRequested();
                // The session is checked every second, so a session that ends mid-countdown stops
                // the save.
                if (!IsHighlightSessionCurrent(e))
                {
                    Logger.Log("Highlight",
                        "Extend-capture cancelled because capture session changed");
                    return;
                }
                HlExtendCountdown = i;
                ShowToast(string.Format(L10n.L("status/highlight_extending"), i));
                await Task.Delay(1000, cts.Token);
            }
            // The countdown is reset before saving, so the UI no longer shows a countdown while
            // the save is running.
            HlExtendCountdown = 0;

            // This final check covers a session change during the last one-second delay.
            if (!IsHighlightSessionCurrent(e))
                return;
            await SaveHighlightClipAsync(e, admittedOnCaller);
        }
        catch (OperationCanceledException)
        {
            Logger.Log("Highlight", "Extend-capture cancelled");
            HlExtendCountdown = 0;
        }
        catch (Exception ex)
        {
            Logger.Error("Highlight", ex, "Extend-capture failed");
            HlExtendCountdown = 0;
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
        finally
        {
            // Clearing this lets the next non-manual highlight start a new extend.
            _hlExtendCts = null;
            cts.Dispose();
        }
    }

    /// <summary>
    /// Every failure is handled here, so callers never see an exception from the save.
    /// </summary>
    private async Task SaveHighlightClipAsync(HighlightEvent e, Func<bool> admittedOnCaller)
    {
        try
        {
            if (!IsHighlightSessionCurrent(e))
                return;
            // Only the SaveAndRegister route saves a live clip. Any other route leaves the clip to
            // the rolling or recording pipeline.
            var route = CurrentHighlightLiveSaveRoute();
            if (route != HighlightLiveSaveRoute.SaveAndRegister)
            {
                Logger.Log("Highlight",
                    $"Live save skipped by pipeline merge route={route}");
                return;
            }
            // The Inbox decision and the trigger time are taken before the save is awaited, so
            // they reflect the state at trigger time.
            var registerInInbox = HighlightLiveClipRegistersInInbox();
            var triggeredAt = HighlightDetectionService.Shadow.MonotonicNow();
            // The reservation runs the save only if the predicate holds: caller admission, a
            // current session and the Replay feature still available.
            var path = await ExecuteReservedCreationAsync(
                WindowsMembershipFeature.Highlight,
                () => admittedOnCaller()
                    && IsHighlightSessionCurrent(e)
                    && CanUseMembershipFeature(WindowsMembershipFeature.Replay),
                () => _instantReplay.SaveReplayAsync(MediaFolderStorage.OutputDirectory(
                    Settings.ReplayDirectory, OrganizeMediaByDate)));
            // A null or empty path means nothing was saved. No toast is shown and nothing is
            // registered.
            if (!string.IsNullOrEmpty(path))
            {
                e.ClipPath = path;
                Logger.Log("Highlight", $"Auto-saved highlight clip: {path}");
                ShowToast(L10n.L("toast/highlight_clip_saved"), path);
                if (registerInInbox)
                    await RegisterLiveHighlightClipAsync(e, path, triggeredAt);
            }
        }
        catch (Entitlement.CreationReservationException ex)
        {
            // A refused creation reservation is shown to the user instead of being logged as a
            // failure.
            ShowCreationAdmissionFailure(ex);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error("Highlight", ex, "Auto-save highlight clip failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Chooses how a live highlight save merges with the replay-buffer rolling pipeline.
    /// </summary>
    private HighlightLiveSaveRoute CurrentHighlightLiveSaveRoute()
    {
        // The flag is read once, so every argument is computed from the same value.
        var recordingBound = _hlShadowRecordingBound;
        // Replay running only counts when the pipeline is not recording-bound, so at most one of
        // the last two arguments can be true.
        return HighlightPipelineMergePolicy.Route(
            HighlightReplayRollingEnabled(recordingBound),
            recordingBound,
            !recordingBound && _instantReplay.IsRunning);
    }

    /// <summary>
    /// True when the shadow highlight flag is on, the V2.1 highlight is unlocked and either the
    /// pipeline is recording-bound or the auto slicer is enabled.
    /// </summary>
    private bool HighlightReplayRollingEnabled(bool recordingBound)
    {
        // Both the shadow flag and the unlock are required. After that, being recording-bound or
        // having the slicer enabled is enough.
        return HighlightDetectionService.ShadowV21Enabled && IsV21HighlightUnlocked
            && (recordingBound || HighlightAutoSlicer.IsEnabled);
    }

    /// <summary>
    /// The replay buffer length for a rolling highlight that is not recording-bound;
    /// null otherwise.
    /// </summary>
    private double? HighlightRollingBufferSeconds()
    {
        // Returns the buffer length only for a rolling, replay-driven pipeline that is currently
        // running.
        if (_hlShadowRecordingBound || !HighlightReplayRollingEnabled(false)
            || !_instantReplay.IsRunning)
            return null;
        return _instantReplay.BufferSeconds;
    }

    /// <summary>
    /// Whether a live replay save must also register a clip in the highlight Inbox.
    /// </summary>
    private bool HighlightLiveClipRegistersInInbox()
    {
        var recordingBound = _hlShadowRecordingBound;
        // This uses the same recording-bound and replay-running inputs as the route, but only the
        // shadow flag rather than the full rolling condition.
        return HighlightPipelineMergePolicy.RegistersInInbox(
            HighlightDetectionService.ShadowV21Enabled,
            recordingBound,
            !recordingBound && _instantReplay.IsRunning);
    }

    /// <summary>
    /// A localization result that is empty or equal to its own key is treated as missing, and a
    /// fixed built-in text is used instead.
    /// </summary>
    internal static string HighlightDeferredText()
    {
        var localized = L10n.L("highlight/inbox/deferred_to_inbox");
        return !string.IsNullOrEmpty(localized)
            && localized != "highlight/inbox/deferred_to_inbox"
            ? localized
            : "已记录，录制结束后自动切片";
    }

    private Task RegisterLiveHighlightClipAsync(
        HighlightEvent e, string path, double triggeredAt)
    {
        // Maps detector types to live trigger kinds. Any type not listed falls to Timed.
        HighlightLiveTrigger type;
        HighlightLiveTrigger trigger;
        switch (e.Type)
        {
            case HighlightType.Manual:
                type = HighlightLiveTrigger.Manual;
                break;
            case HighlightType.AudioSpike:
                type = HighlightLiveTrigger.Audio;
                break;
            case HighlightType.SceneChange:
                // A scene change whose reason starts with "OCR:" (ordinal, case-sensitive) is a
                // text trigger. Every other scene change is visual.
                type = e.Reason.StartsWith("OCR:", StringComparison.Ordinal)
                    ? HighlightLiveTrigger.Text
                    : HighlightLiveTrigger.Visual;
                break;
            case HighlightType.AudioVisualFusion:
                type = HighlightLiveTrigger.Fusion;
                break;
            default:
                type = HighlightLiveTrigger.Timed;
                break;
        }
        trigger = type;
        // The reason is passed as semantic text only for text triggers. Every other kind passes
        // null.
        return RegisterLiveClipFileAsync(
            path,
            triggeredAt,
            trigger,
            trigger == HighlightLiveTrigger.Text ? e.Reason : null);
    }

    private async Task RegisterLiveClipFileAsync(
        string path,
        double triggeredAt,
        HighlightLiveTrigger trigger,
        string? semantic)
    {
        try
        {
            // The real clip length is preferred. The configured buffer length is only a fallback.
            var probed = await HighlightV21InboxClipExporter.ProbeDurationAsync(path);
            // Example: a probe that returns null, 0 or NaN with the replay set to Seconds60 gives
            // 60.0. Any duration not listed gives 15.0.
            var duration = probed is > 0d && double.IsFinite(probed.Value)
                ? probed.Value
                : _instantReplay.Duration switch
                {
                    ReplayDuration.Seconds30 => 30.0,
                    ReplayDuration.Seconds60 => 60.0,
                    _ => 15.0
                };
            // The trigger time is the monotonic stamp taken before the save, not the time of
            // registration.
            HighlightDetectionService.Shadow.RegisterLiveClip(
                path, duration, trigger, semantic, triggeredAt);
        }
        catch (Exception ex)
        {
            // Failure is logged only. The clip stays saved on disk but is not listed in the Inbox.
            Logger.Error("Highlight", ex, "Register live highlight clip failed");
        }
    }

    private bool IsHighlightSessionCurrent(HighlightEvent highlight)
    {
        // A generation of zero or less has no capture session attached, and is always treated as
        // current.
        return highlight.CaptureSession.Generation <= 0
            || _captureService.IsCaptureSessionCurrent(highlight.CaptureSession);
    }

    /// <summary>
    /// The overlay flag follows the event in both directions. User-data activity is cleared only
    /// when entering sleep.
    /// </summary>
    private void OnSleepStateChanged(object? s, SleepStateChangedEventArgs e)
    {
        IsSignalSleeping = e.IsSleeping;
        // Sleep only clears the user-data overlay; the output intent is unchanged.
        if (e.IsSleeping)
            ObserveUserDataActivity(false);
        Logger.Log("SignalSleep",
            $"Overlay state sleeping={e.IsSleeping} " +
            $"reason={e.Reason}; output intent unchanged");
    }

    /// <summary>
    /// The return value tells the monitor whether the signal was accepted. True in single view only
    /// means that work was scheduled.
    /// </summary>
    private bool OnSmartDegrade(ResourcePressureDecision decision)
    {
        // Signals from other threads are dropped, not marshalled, and return false so the caller
        // can tell they were not consumed.
        if (_dispatcherQueue?.HasThreadAccess != true)
        {
            Logger.Log("SmartDegrade",
                $"Dropped non-UI pressure signal action={decision.Action} " +
                $"reason={decision.Reason} stage={decision.Stage}");
            return false;
        }

        // The epoch is captured before any await so the async step can detect a mode switch.
        var modeEpoch = StudioModeEpoch;
        // Director mode hands the whole decision to the studio window and returns its result.
        if (IsDirectorMode)
            return Studio.StudioWindow.ApplyResourcePressure(this, decision.Action);

        // Pressure signals are ignored while nothing is capturing.
        if (!IsCapturing)
            return false;

        // An action that would change nothing returns false here, so it does not count as
        // consumed.
        if (decision.Action == StudioResourcePressureAction.PauseAutomaticHighlights)
        {
            // Nothing to pause when detection is off or has no recording or replay to feed.
            if (!IsHighlightDetectionEnabled
                || (!IsRecording && !_instantReplay.IsRunning))
                return false;
        }
        if (decision.Action == StudioResourcePressureAction.StopReplayAfterCurrentSave)
        {
            // Nothing to stop when the replay is already off.
            if (!IsInstantReplayEnabled || !_instantReplay.IsRunning)
                return false;
        }

        // The capture generation and the replay intent are captured now. The async work compares
        // them later to detect a new session or a user toggle.
        var captureGeneration =
            _captureService.DiagnosticCaptureGeneration;
        var userIntent =
            Volatile.Read(ref _singleViewReplayUserIntent);
        // Fire-and-forget. The method checks the session again before acting.
        _ = ApplySingleViewResourcePressureAsync(
            decision, modeEpoch, captureGeneration, userIntent);
        return true;
    }

    internal void NotifyResourcePressureConsumerEnabled(
        StudioResourcePressureAction action)
    {
        // Forwards to the system monitor that produced the pressure decisions.
        _systemMonitor.NotifyOptionalConsumerEnabled(action);
    }

    private async Task ApplySingleViewResourcePressureAsync(
        ResourcePressureDecision decision, long modeEpoch,
        long captureGeneration, long userIntent)
    {
        // Current means the same mode epoch, still single view, still capturing and the same
        // capture generation as when the signal was accepted.
        bool SessionIsCurrent() =>
            !IsDirectorMode && modeEpoch == StudioModeEpoch
            && IsCapturing
            && _captureService.DiagnosticCaptureGeneration == captureGeneration;

        if (!SessionIsCurrent())
            return;
        if (decision.Action == StudioResourcePressureAction.PauseAutomaticHighlights
            && IsHighlightDetectionEnabled)
        {
            // The counter is raised around the property set so its change handling can tell the
            // change came from pressure and not from the user. Decrement is in a finally.
            Interlocked.Increment(ref _smartDegradePropertyUpdate);
            try { IsHighlightDetectionEnabled = false; }
            finally { Interlocked.Decrement(ref _smartDegradePropertyUpdate); }
            // Disabling detection is persisted, so it stays off until the user turns it on again.
            SaveSettings();
            Logger.Log("SmartDegrade",
                $"Disabled Single View highlight detection due to sustained " +
                $"resource pressure reason={decision.Reason}");
            ShowToast(L10n.L("toast/smart_degrade_highlight"));
            return;
        }

        if (decision.Action
            != StudioResourcePressureAction.StopReplayAfterCurrentSave)
        {
            return;
        }

        // Re-read the intent after waiting; a user toggle wins and we stop
        // only the replay, never the independent recording.
        await _singleViewReplayTransition.WaitAsync();
        try
        {
            // Checked again after the semaphore wait. A user toggle since the signal, a new
            // session or a replay that is already stopped cancels the stop.
            if (!SessionIsCurrent()
                || userIntent != Volatile.Read(
                    ref _singleViewReplayUserIntent)
                || !IsInstantReplayEnabled
                || !_instantReplay.IsRunning)
            {
                return;
            }
            // The setting is cleared before the stop is awaited, under the same counter used for
            // the highlight flag.
            Interlocked.Increment(ref _smartDegradePropertyUpdate);
            try { IsInstantReplayEnabled = false; }
            finally { Interlocked.Decrement(ref _smartDegradePropertyUpdate); }

            Exception? lastError = null;
            // Up to two stop attempts. A success clears lastError so an earlier failure is not
            // reported.
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                try
                {
                    await _instantReplay.StopAsync();
                    lastError = null;
                    break;
                }
                catch (Exception ex)
                {
                    lastError = ex;
                    Logger.Error("SmartDegrade", ex,
                        $"Single View instant replay pressure stop attempt {attempt} failed");
                }
            }

            // A stop that is not confirmed is thrown into the catch below, which logs it and may
            // show the failure toast.
            if (lastError != null || _instantReplay.IsRunning)
                throw new InvalidOperationException(
                    "Instant replay did not reach a confirmed stopped state after pressure retry.",
                    lastError);

            Logger.Log("SmartDegrade",
                $"Stopped Single View instant replay due to sustained critical " +
                $"resource pressure reason={decision.Reason}; recording was not stopped");
            // The toast is shown only if the session and the user intent are still unchanged after
            // the stop.
            if (SessionIsCurrent()
                && userIntent
                    == Volatile.Read(ref _singleViewReplayUserIntent))
            {
                ShowToast(L10n.L("toast/smart_degrade_replay"));
            }
        }
        catch (Exception ex)
        {
            // The replay setting was already cleared above, so a stop that is not confirmed leaves
            // it off.
            Logger.Error("SmartDegrade", ex,
                "Single View instant replay pressure stop was not confirmed; restart required before re-enable");
            if (SessionIsCurrent()
                && userIntent
                    == Volatile.Read(ref _singleViewReplayUserIntent))
            {
                ShowToast(L10n.L(
                    "toast/smart_degrade_replay_failed"));
            }
        }
        finally
        {
            // Released on every path that entered the try.
            _singleViewReplayTransition.Release();
        }
    }

    /// <summary>
    /// Phone-source owners skip the physical reconnect. Otherwise the flag allows one soft
    /// reconnect at a time.
    /// </summary>
    private void OnFrameWatchdogStalled()
    {
        if (TrySkipPhysicalReconnectForPhoneSourceOwner(
                nameof(OnFrameWatchdogStalled), reloadMode: false))
        {
            return;
        }

        // A stall reported while a reconnect is pending or running is dropped.
        if (Interlocked.CompareExchange(ref _frameWatchdogRecoveryInFlight, 1, 0) != 0)
        {
            Logger.Log("VM", "Frame watchdog recovery already in flight; duplicate ignored");
            return;
        }
        Logger.Log("VM", "Frame watchdog detected sustained video stall; scheduling guarded reconnect");
        // With a null dispatcher the result is null, which is not true, so the flag is reset just
        // as it is when the enqueue is refused.
        if (_dispatcherQueue?.TryEnqueue(async () =>
        {
            try
            {
                ShowToast(L10n.L("toast/reconnecting"));
                await TrySoftReconnectAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Frame watchdog recovery");
            }
            finally
            {
                // Cleared after the reconnect finishes or fails, so a later stall can schedule
                // another.
                Interlocked.Exchange(ref _frameWatchdogRecoveryInFlight, 0);
            }
        }) != true)
        {
            // The queued work will never run, so its finally cannot reset the flag.
            Interlocked.Exchange(ref _frameWatchdogRecoveryInFlight, 0);
            Logger.Log("VM", "Frame watchdog recovery dispatch failed");
        }
    }

    private void OnGameTimerPropertyChanged(object? s, PropertyChangedEventArgs e)
    {
        // Only the session display feeds GameTimerDisplay.
        if (e.PropertyName == nameof(GameTimerService.SessionDisplay))
            OnPropertyChanged(nameof(GameTimerDisplay));
    }

    /// <summary>
    /// Every frame bumps the sequence counter. With no subscribers the bitmap is disposed here;
    /// otherwise it is passed to them undisposed.
    /// </summary>
    private void OnCaptureFrameReady(object? s, CaptureFrameReadyEventArgs frame)
    {
        Interlocked.Increment(ref _frameReadySequence);
        // The delegate is copied to a local so the null check and the call see the same subscriber
        // list.
        var listeners = FrameReady;
        if (listeners == null)
            frame.Bitmap.Dispose();
        else
            listeners(this, frame);
    }
    /// <summary>
    /// The frame is checked against both the capture session and the detection run, since either
    /// may change while frames are in flight.
    /// </summary>
    private void OnCaptureFrameArrivedForHighlight(object? s, FrameArrivedEventArgs e)
    {
        // Drop frames from a stale capture session or detection run, or when
        // detection has no recording or replay to feed.
        if (!_captureService.IsCaptureSessionCurrent(e.CaptureSession)
            || !_highlightDetection.IsCurrentDetectionRun(e.DetectionRunGeneration)
            || !IsHighlightDetectionEnabled
            || (!IsRecording && !_instantReplay.IsRunning))
        {
            // Dropped frames have their bitmap disposed here.
            e.Bitmap?.Dispose();
            return;
        }

        if (e.FrameData.Length == 0)
            return;

        // Only the raw frame data and its size are passed on, with the session and run identifiers
        // so the service can check them itself.
        _highlightDetection.ProcessFrame(
            e.FrameData, e.Width, e.Height,
            e.CaptureSession, e.DetectionRunGeneration);
    }

    /// <summary>
    /// Async void timer handler. Status and activity are updated on every tick. The entitlement
    /// refresh needs an account and runs at most once per 10 minutes.
    /// </summary>
    private async void OnStatusTick(object? s, object e)
    {
        UpdateStatus();
        ObserveUserDataActivity();
        if (CurrentAccountId is null
            || DateTimeOffset.UtcNow < _nextLinkEntitlementRefresh)
            return;
        // The next deadline is set before awaiting, so ticks during a slow sync skip it, and a
        // failed sync waits the full 10 minutes before another try.
        _nextLinkEntitlementRefresh =
            DateTimeOffset.UtcNow.AddMinutes(10);
        try { await SyncEntitlementsAsync(CancellationToken.None); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.Error("Entitlement", ex,
                "Periodic Link entitlement refresh failed");
        }
    }

    // === Computed ===
    public bool HasVideoDevices => _deviceWatcher.VideoDevices.Count > 0;
    /// <summary>
    /// Both collections are the watcher's own instances, so bindings see its changes directly.
    /// </summary>
    public ObservableCollection<CaptureDevice> VideoDevices => _deviceWatcher.VideoDevices;
    public ObservableCollection<CaptureDevice> AudioDevices => _deviceWatcher.AudioDevices;

    /// <summary>
    /// Release the active Pririlia Link program source and the current video
    /// source, and return the studio to idle.
    /// </summary>
    public async Task<bool> StopSingleSourceAndReturnToIdleAsync()
    {
        // Refused while recording, and in single view while the studio session owns output.
        // Nothing has changed when these return false.
        if (IsRecording)
        {
            ShowToast(L10n.L("error/cannot_switch_recording"));
            return false;
        }
        if (!IsDirectorMode && StudioSession.HasOutputOwnership)
        {
            ShowToast(Studio.StudioText.Key("s_a6f360264d"));
            return false;
        }
        // If the detach step refuses, the method returns false before any source is touched.
        if (!await Studio.StudioWindow.DetachSingleLinkProgramAsync(this))
            return false;

        // The phone source is stopped if either the capture service or the phone service reports
        // it active. A stop error is logged and teardown continues.
        if (_captureService.IsPhoneSourceActive
            || _captureService.PhoneSourceService.IsRunning)
        {
            try
            {
                await _captureService.PhoneSourceService.StopAsync();
            }
            catch (Exception ex)
            {
                Logger.Log("Studio",
                    "StopSingleSource phone stop error: " + ex.Message);
            }
        }

        // The current capture card's name and path are kept in the declined fields. Non-card
        // sources are not recorded.
        var declinedDevice = SelectedVideoDevice ?? _captureService.CurrentDevice;
        if (declinedDevice != null && declinedDevice.IsCaptureCard)
        {
            _declinedDeviceName = declinedDevice.Name;
            _declinedDevicePath = declinedDevice.DevicePath;
        }
        // Startup selection and single-view identity are cleared before the selection is set to
        // null and capture stops.
        _startupVideoSelectionPending = false;
        _singleViewVideoIdentity = null;
        _singleViewVideoName = null;
        SelectedVideoDevice = null;
        await StopCaptureAsync();
        // Cleared after stopping, so the idle state does not show a disconnect banner.
        IsDeviceDisconnected = false;
        return true;
    }
}
