/*
 * Handles capture-side events for the main view model. Native-audio silence, capture-device errors
 * and frame-watchdog stalls are moved onto the UI dispatcher, checked against the current session
 * generation and device identity, and turned into guarded recovery or disconnect flows. Detected
 * highlights go from OnHighlightDetected through HandleHighlightOnUIThread into an optional
 * countdown, then to SaveHighlightClipAsync, which saves the instant-replay buffer under a
 * membership reservation. Resource-pressure decisions are accepted on the UI thread by
 * OnSmartDegrade and applied asynchronously, either turning off highlight detection or stopping
 * instant replay. Interlocked in-flight flags, semaphores and generation snapshots shared by these
 * handlers stop duplicate or stale events from acting twice or on a replaced session.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Entitlement;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI.Dispatching;
using Sentry;
using static SelvoNor.Helpers.L10n;
using SelvoNor.Interop;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Logger = SelvoNor.Helpers.Logger;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Can run on any thread that raises the event, so it claims _nativeAudioFallbackInFlight with
    /// a compare-exchange before queuing work. A second silence report while the first is queued or
    /// running is logged and dropped. The flag is cleared in the queued work's finally block, or
    /// right away if queuing fails.
    /// </summary>
    private void OnNativeAudioSilenceDetected(object? s, EventArgs e)
    {
        if (Interlocked.CompareExchange(ref _nativeAudioFallbackInFlight, 1, 0) != 0)
        {
            Logger.Log("VM", "★ Native audio silence fallback skipped — already in flight");
            return;
        }
        // These are read at event time so the queued work can compare them with the values current
        // when it runs. A silence report from a session that has since been replaced or re-plugged
        // then does nothing.
        var eventAudioSessionGeneration = _captureService.AudioSessionGeneration;
        var eventDeviceIdentity = _captureService.CurrentDeviceIdentity;
        // With no dispatcher, or when TryEnqueue returns false, the body of this if runs and
        // releases the in-flight flag, so later silence events are not locked out.
        if (_dispatcherQueue == null || !_dispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                // The identity comparison ignores case. string.Equals treats two null identities
                // as equal, so a null-to-null case passes when the generation also matches.
                if (eventAudioSessionGeneration != _captureService.AudioSessionGeneration
                    || !string.Equals(eventDeviceIdentity, _captureService.CurrentDeviceIdentity,
                        StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log("VM", "★ Native audio reconnect skipped — stale event session="
                        + $"{eventAudioSessionGeneration}/{_captureService.AudioSessionGeneration} "
                        + $"identity='{eventDeviceIdentity ?? "(none)"}' "
                        + $"current='{_captureService.CurrentDeviceIdentity ?? "(none)"}'");
                    return;
                }
                // The checks run in this order: stale session, pending system restart, device no
                // longer a native-core capture card, then a recording or recovery that must not be
                // disturbed. Each of them returns before the reconnect gate is taken, so none of
                // them uses up the bounded retry.
                var device = SelectedVideoDevice;
                if (_captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ Native audio fallback skipped — Windows audio requires a system restart");
                    return;
                }
                if (device == null || !device.IsCaptureCard || !_captureService.IsNativeCoreActive)
                {
                    Logger.Log("VM", "★ Native audio reconnect skipped — capture session changed");
                    return;
                }
                if (IsRecording || _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM", "★ Native audio reconnect deferred — recording/device recovery is in progress");
                    // Toasts here and below sit in empty catch blocks, so a toast failure cannot
                    // escape the queued async lambda and abort the flag reset in its finally.
                    try
                    {
                        ShowToast(L10n.L("windows/audio/recovery_deferred"), null);
                    }
                    catch
                    {
                    }
                    return;
                }
                // The gate reports InFlight while another reconnect holds it and Exhausted once
                // the bounded retry for this device generation is spent. Only an admitted start
                // reaches the try below, whose finally hands the lease back.
                var reconnect = _nativeAudioReconnectGate.TryBegin();
                if (reconnect.Result == RecoveryStartResult.InFlight)
                {
                    Logger.Log("VM", "★ Native audio reconnect skipped — recovery already in flight");
                    return;
                }
                if (reconnect.Result == RecoveryStartResult.Exhausted)
                {
                    Logger.Log("VM", "★ Native audio reconnect suppressed — bounded retry already used for this device generation");
                    try
                    {
                        ShowToast(L10n.L("windows/audio/capture_not_recovered"), null);
                    }
                    catch
                    {
                    }
                    return;
                }
                Logger.Log("VM", "★ Native audio remained silent after recovery for '" + device.Name
                    + "' — switching to managed audio chain (video is not rebuilt)");
                try
                {
                    // In Director mode the guarded reconnect replaces the audio-owner swap
                    // entirely. The finally block still completes the lease after it returns.
                    if (IsDirectorMode)
                    {
                        // Director topology does not service MFAudioManager.OpenSourceAsync().
                        // Never hot-swap the shared recording owner across audio architectures.
                        Logger.Log(
                            "VM",
                            "★ Director mode: running the guarded reconnect instead of swapping the audio owner");
                        await ForceReconnectForRecovery();
                        return;
                    }
                    // Normal mode owns one source-reader at a time: stop the
                    // inert native probe before opening managed HAL capture.
                    if (!await _captureService.TryStopNativeAudioForManagedFallbackAsync(
                            TimeSpan.FromMilliseconds(1500)).ConfigureAwait(true))
                    {
                        // The native stop did not finish within 1500 ms. The managed endpoint is
                        // therefore not opened, keeping to one source reader at a time; video
                        // keeps running and the user is told the endpoint is occupied.
                        Logger.Log(
                            "VM",
                            "★ Managed audio fallback: native audio stop hit its deadline; "
                            + "video stays active and managed endpoint open is deferred");
                        try
                        {
                            ShowToast(L10n.L("toast/audio_endpoint_occupied"), null);
                        }
                        catch
                        {
                        }
                        return;
                    }
                    // forceManagedAudio is true here. SetupCaptureCardAudioPipelineAsync therefore
                    // skips both native-audio shortcuts and goes straight to the exact WASAPI
                    // endpoint and the MF stream fallback.
                    await SetupCaptureCardAudioPipelineAsync(
                        device,
                        "native-audio-unrecoverable",
                        true).ConfigureAwait(true);
                    // Success is judged by _audioService.IsEnabled after setup, because the setup
                    // method returns normally whether or not a managed chain actually started.
                    if (_audioService.IsEnabled)
                    {
                        Logger.Log("VM", "★ Managed audio chain active for '" + device.Name
                            + "' after native audio stall");
                        try
                        {
                            ShowToast(L10n.L("toast/audio_managed_fallback"), null);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        Logger.Log("VM", "★ Managed audio chain could not start; video remains active and audio stays silent");
                        try
                        {
                            ShowToast(L10n.L("toast/audio_endpoint_occupied"), null);
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // The lease is completed whether the fallback succeeded, returned early
                    // through the Director or deadline paths, or threw, so the gate does not stay
                    // in flight.
                    _nativeAudioReconnectGate.Complete(reconnect.Lease);
                }
            }
            catch (Exception ex)
            {
                // Every exception from the queued work ends here, so the async lambda never faults
                // on the dispatcher. The outer finally then frees the silence-fallback flag.
                Logger.Error("VM", ex, "Native audio silence fallback (non-fatal; video remains active)");
            }
            finally
            {
                Interlocked.Exchange(ref _nativeAudioFallbackInFlight, 0);
            }
        }))
        {
            Interlocked.Exchange(ref _nativeAudioFallbackInFlight, 0);
            Logger.Log("VM", "★ Native audio silence fallback could not enqueue on UI dispatcher");
        }
    }

    /// <summary>
    /// Device-error handling is serialised with other capture transitions through
    /// _captureTransitionGate. The disconnect flow runs only for an error that matches the current
    /// MF video session generation and device identity. A generation of zero or less, or a blank
    /// identity, counts as stale.
    /// </summary>
    private void OnCaptureDeviceError(object? s, CaptureDeviceErrorEventArgs e)
    {
        _dispatcherQueue?.TryEnqueue(async () =>
        {
            // This is set only after the staleness and already-disconnected checks pass. The
            // selection reset after the gate is released therefore applies only to an error that
            // really tore down the current session.
            var handledCurrentSession = false;
            await _captureTransitionGate.WaitAsync();
            try
            {
                // Only act on an error that still belongs to the MF session we
                // currently own: a late error must not mutate a session already
                // taken over by replug/restart.
                if (e.SessionGeneration <= 0
                    || e.SessionGeneration != _captureService.MFVideoSessionGeneration
                    || string.IsNullOrWhiteSpace(e.DeviceIdentity)
                    || !string.Equals(
                        e.DeviceIdentity,
                        _captureService.CurrentDeviceIdentity,
                        StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log(
                        "VM",
                        $"CaptureService DeviceError ignored as stale: "
                        + $"event={e.SessionGeneration}/'{e.DeviceIdentity ?? "(none)"}' "
                        + $"current={_captureService.MFVideoSessionGeneration}/"
                        + $"'{_captureService.CurrentDeviceIdentity ?? "(none)"}'");
                    PnpTrace.Event(
                        "VM",
                        "device-error.stale",
                        $"eventGeneration={e.SessionGeneration} "
                        + $"currentGeneration={_captureService.MFVideoSessionGeneration}");
                    return;
                }
                // If the disconnected state is already set, the error is ignored, so the toast and
                // teardown below are not repeated.
                if (IsDeviceDisconnected)
                {
                    return;
                }
                handledCurrentSession = true;
                BeginManagedAudioSessionInvalidation(SelectedVideoDevice, "capture-device-error");
                // Force the disconnect path so the overlay activates immediately.
                var deviceName = SelectedVideoDevice?.Name ?? "";
                Logger.Log("VM", "CaptureService DeviceError — forcing disconnect flow: " + deviceName);
                DisconnectedDeviceName = deviceName;
                _lastCaptureCardName   = deviceName;
                IsDeviceDisconnected   = true;
                BumpConnectionGeneration();
                try { ShowToast(L10n.L("toast/device_disconnected", deviceName), null); }
                catch (Exception ex) { Logger.Error("VM", ex, "ShowToast device_disconnected (DeviceError)"); }
                // Teardown order is: highlight work and signal sleep first; then an active
                // recording is stopped and IsRecording cleared; then instant replay and audio; and
                // last capture, with a 3000 ms limit.
                StopHighlightDetectionWork();
                _signalSleep.Stop();
                if (IsRecording)
                {
                    await _recordingService.StopAsync();
                    IsRecording = false;
                }
                await _instantReplay.StopAsync();
                await _audioService.StopAsync("capture-device-error");
                await StopCaptureWithTimeoutAsync(3000);
            }
            catch (Exception ex)
            {
                // Cleanup failures are logged and reported but not rethrown. The finally below
                // still releases the transition gate.
                Logger.Error("VM", ex, "DeviceError cleanup");
                try { SentrySdk.CaptureException(ex); } catch { }
            }
            finally { _captureTransitionGate.Release(); }

            // This runs after the gate is released. The selection is cleared only if capture
            // really stopped, so a failed stop leaves the selected device in place.
            if (handledCurrentSession && !_captureService.IsCapturing)
            {
                SetAutomaticallySelectedVideoDevice(null);
            }
        });
    }

    /// <summary>
    /// Counts down HlExtendSeconds one second at a time before saving, publishing the remaining
    /// seconds in HlExtendCountdown and a toast on each tick. With HlExtendSeconds = 3, the toasts
    /// show 3, 2 and 1 over about three seconds; the countdown then resets to 0 and the clip is
    /// saved. _hlExtendCts also acts as the already-extending marker that HandleHighlightOnUIThread
    /// checks. Cancelling its token ends the wait through OperationCanceledException.
    /// </summary>
    private async Task ExtendCaptureAndSaveAsync(HighlightEvent e, Func<bool> current)
    {
        var cts = new CancellationTokenSource();
        _hlExtendCts = cts;
        var delay = HlExtendSeconds;
        Logger.Log("Highlight", $"Extend-capture started: {delay}s delay before save");
        try
        {
            for (var remaining = delay; remaining > 0; remaining--)
            {
                cts.Token.ThrowIfCancellationRequested();
                // The session is checked on every tick, so a capture restart during the countdown
                // ends it without saving. The countdown value is left at its last tick on this
                // path.
                if (!IsHighlightSessionCurrent(e))
                {
                    Logger.Log("Highlight", "Extend-capture cancelled because capture session changed");
                    return;
                }
                HlExtendCountdown = remaining;
                ShowToast(string.Format(L10n.L("status/highlight_extending"), remaining), null);
                await Task.Delay(1000, cts.Token);
            }
            HlExtendCountdown = 0;
            // A last check is needed because the session can change during the final one-second
            // delay.
            if (!IsHighlightSessionCurrent(e))
            {
                return;
            }
            await SaveHighlightClipAsync(e, current);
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
            try { SentrySdk.CaptureException(ex); } catch { }
        }
        finally
        {
            // The field is cleared before the token source is disposed, on every exit path
            // including early returns, so the next highlight can start a new extension.
            _hlExtendCts = null;
            cts.Dispose();
        }
    }

    /// <summary>
    /// Saves the instant-replay buffer as the highlight clip through ExecuteReservedCreationAsync
    /// under the Highlight feature. The admission predicate combines the caller's captured
    /// admission, the session check and Replay membership. A non-empty path is stored on the event
    /// and announced in a toast; an empty or null path is silent.
    /// </summary>
    private async Task SaveHighlightClipAsync(HighlightEvent e, Func<bool> current)
    {
        try
        {
            if (!IsHighlightSessionCurrent(e))
            {
                return;
            }
            // The clip goes to the replay directory, organised by date when OrganizeMediaByDate is
            // set.
            var path = await ExecuteReservedCreationAsync(
                WindowsMembershipFeature.Highlight,
                () => current() && IsHighlightSessionCurrent(e)
                    // A highlight is a replay save, even though the creation
                    // hard gate remains the separate live-highlight feature.
                    && CanUseMembershipFeature(WindowsMembershipFeature.Replay),
                () => _instantReplay.SaveReplayAsync(
                    MediaFolderStorage.OutputDirectory(Settings.ReplayDirectory, OrganizeMediaByDate)));
            if (!string.IsNullOrEmpty(path))
            {
                e.ClipPath = path;
                Logger.Log("Highlight", "Auto-saved highlight clip: " + path);
                ShowToast(L10n.L("toast/highlight_clip_saved"), path);
            }
        }
        catch (CreationReservationException ex)
        {
            // A failed reservation is shown to the user through the shared admission-failure path
            // rather than logged as an error.
            ShowCreationAdmissionFailure(ex);
        }
        catch (OperationCanceledException)
        {
            // The captured capture-session membership changed; the operation is
            // identity-specific, not a transient reservation conflict.
        }
        catch (Exception ex)
        {
            Logger.Error("Highlight", ex, "Auto-save highlight clip failed");
            try { SentrySdk.CaptureException(ex); } catch { }
        }
    }

    /// <summary>
    /// Applies a decision accepted by OnSmartDegrade, but only while the studio mode epoch and
    /// capture generation snapshotted there still hold and Director mode is off.
    /// PauseAutomaticHighlights turns detection off and saves settings. StopReplayAfterCurrentSave
    /// turns replay off under _singleViewReplayTransition and stops it with at most two attempts.
    /// Any other action does nothing.
    /// </summary>
    private async Task ApplySingleViewResourcePressureAsync(
        ResourcePressureDecision decision,
        long modeEpoch,
        long captureGeneration,
        long userIntent)
    {
        // This is re-evaluated at each use: once before any work, again after the semaphore wait,
        // and again before each toast. A mode switch or capture restart in between therefore stops
        // the step.
        bool IsCurrentPrimaryPressureTarget() =>
            StudioModeEpoch == modeEpoch &&
            !IsDirectorMode &&
            _captureService.DiagnosticCaptureGeneration == captureGeneration;

        // Original replay/output admission remains authoritative; monitoring is
        // an observer and must not originate recording or replay features.
        if (!IsCurrentPrimaryPressureTarget()) return;

        if (decision.Action == StudioResourcePressureAction.PauseAutomaticHighlights &&
            IsHighlightDetectionEnabled)
        {
            // _smartDegradePropertyUpdate is raised around the property set and lowered in
            // finally, so the counter returns to its earlier value even if a change handler
            // throws.
            Interlocked.Increment(ref _smartDegradePropertyUpdate);
            try
            {
                IsHighlightDetectionEnabled = false;
            }
            finally
            {
                Interlocked.Decrement(ref _smartDegradePropertyUpdate);
            }
            // Settings are saved so the disabled detection state persists. The handler returns
            // here and does not also stop replay.
            SaveSettings();
            Logger.Log("SmartDegrade", $"Disabled Single View highlight detection due to sustained resource pressure reason={decision.Reason}");
            ShowToast(L10n.L("toast/smart_degrade_highlight"));
            return;
        }

        if (decision.Action != StudioResourcePressureAction.StopReplayAfterCurrentSave)
        {
            return;
        }

        // Waiting on this semaphore serialises the pressure stop with other Single View replay
        // transitions that take it.
        await _singleViewReplayTransition.WaitAsync();
        try
        {
            // These checks repeat after the wait. If _singleViewReplayUserIntent differs from the
            // value snapshotted in OnSmartDegrade, or replay is already off or not running,
            // nothing is changed.
            if (!IsCurrentPrimaryPressureTarget() ||
                userIntent != Volatile.Read(ref _singleViewReplayUserIntent) ||
                !IsInstantReplayEnabled ||
                !_instantReplay.IsRunning)
            {
                return;
            }

            Interlocked.Increment(ref _smartDegradePropertyUpdate);
            try
            {
                IsInstantReplayEnabled = false;
            }
            finally
            {
                Interlocked.Decrement(ref _smartDegradePropertyUpdate);
            }

            // If the first StopAsync throws and the second succeeds, lastFailure is reset to null
            // and the loop breaks. If both throw, the second exception is kept as the inner
            // exception.
            Exception? lastFailure = null;
            // The UI has already published the stopped intent. A bounded second
            // attempt handles a transient stop race.
            for (var attempt = 1; attempt <= 2; attempt++)
            {
                try
                {
                    await _instantReplay.StopAsync();
                    lastFailure = null;
                    break;
                }
                catch (Exception ex)
                {
                    lastFailure = ex;
                    Logger.Error("SmartDegrade", ex, $"Single View instant replay pressure stop attempt {attempt} failed");
                }
            }
            // Recording, if active, continues independently of replay residency.
            if (lastFailure != null || _instantReplay.IsRunning)
            {
                throw new InvalidOperationException(
                    "Instant replay did not reach a confirmed stopped state after pressure retry.",
                    lastFailure);
            }
            Logger.Log("SmartDegrade", $"Stopped Single View instant replay due to sustained critical resource pressure reason={decision.Reason}; recording was not stopped");
            // The success toast appears only if the mode, capture generation and user intent are
            // still the ones this decision was made for.
            if (IsCurrentPrimaryPressureTarget() &&
                userIntent == Volatile.Read(ref _singleViewReplayUserIntent))
            {
                ShowToast(L10n.L("toast/smart_degrade_replay"));
            }
        }
        catch (Exception ex)
        {
            Logger.Error("SmartDegrade", ex, "Single View instant replay pressure stop was not confirmed; restart required before re-enable");
            if (IsCurrentPrimaryPressureTarget() &&
                userIntent == Volatile.Read(ref _singleViewReplayUserIntent))
            {
                ShowToast(L10n.L("toast/smart_degrade_replay_failed"));
            }
        }
        finally
        {
            // The semaphore is released on every path, including the not-confirmed failure.
            _singleViewReplayTransition.Release();
        }
    }
    private void OnFrameWatchdogStalled()
    {
        // No physical reconnect is attempted when the phone-source owner check handles the stall.
        if (TrySkipPhysicalReconnectForPhoneSourceOwner(
                "OnFrameWatchdogStalled",
                clearSleepIndicator: false))
        {
            return;
        }
        // The compare-exchange admits one soft reconnect at a time. The flag is cleared in the
        // queued work's finally, or right away if dispatch fails.
        if (Interlocked.CompareExchange(ref _frameWatchdogRecoveryInFlight, 1, 0) != 0)
        {
            Logger.Log("VM", "Frame watchdog recovery already in flight; duplicate ignored");
            return;
        }
        Logger.Log("VM", "Frame watchdog detected sustained video stall; scheduling guarded reconnect");
        var d = _dispatcherQueue;
        // The comparison with true covers both a null dispatcher, where the result is null, and a
        // refused enqueue, where it is false.
        if (d?.TryEnqueue(async () =>
        {
            try
            {
                ShowToast(L10n.L("toast/reconnecting"));
                await TrySoftReconnectAsync();
            }
            catch (Exception ex) { Logger.Error("VM", ex, "Frame watchdog recovery"); }
            finally { Interlocked.Exchange(ref _frameWatchdogRecoveryInFlight, 0); }
        }) != true)
        {
            Interlocked.Exchange(ref _frameWatchdogRecoveryInFlight, 0);
            Logger.Log("VM", "Frame watchdog recovery dispatch failed");
        }
    }

    // Forward GameTimer session updates to a single dashboard string.
    // The XAML binds to GameTimerDisplay instead of GameTimer.* to keep
    // the template simple and avoid double PropertyChanged wiring.
    private void OnGameTimerPropertyChanged(object? s, PropertyChangedEventArgs e)
    {
        // Only SessionDisplay changes are forwarded; other GameTimer property changes do not touch
        // GameTimerDisplay.
        if (e.PropertyName == "SessionDisplay")
        {
            OnPropertyChanged(nameof(GameTimerDisplay));
        }
    }

    private void OnCaptureFrameReady(object? s, CaptureFrameReadyEventArgs frame)
    {
        // Every frame is counted, including frames that are dropped for lack of a subscriber.
        Interlocked.Increment(ref _frameReadySequence);
        // The delegate is read into a local, so the null check and the invoke use the same
        // subscriber list. With no subscriber the bitmap is disposed here; otherwise handling it
        // is left to the subscribers.
        var frameReady = FrameReady;
        if (frameReady is null)
        {
            // Do not queue UI dispatcher work solely to discover that no consumer exists.
            frame.Bitmap.Dispose();
            return;
        }

        frameReady(this, frame);
    }

    // ── Computed / 衍生屬性 ──────────────────────────────────────
    public bool HasVideoDevices => _deviceWatcher.VideoDevices.Count > 0;
    public ObservableCollection<CaptureDevice> VideoDevices => _deviceWatcher.VideoDevices;
    public ObservableCollection<CaptureDevice> AudioDevices => _deviceWatcher.AudioDevices;

    /// <summary>
    /// Returns an operation the studio can await for switching to target, reusing one already
    /// pending for the same device. Setting SelectedVideoDevice may itself queue an operation. The
    /// epoch read before the set tells a newly queued operation, with a higher SwitchEpoch, from an
    /// older one. If nothing was queued, a switch is queued explicitly only when not recording,
    /// without studio output ownership, and when the selection actually took target. Otherwise null
    /// means no switch was started.
    /// </summary>
    private DeviceSwitchOperation? RequestStudioDeviceSwitchOperation(CaptureDevice target)
    {
        var current = Volatile.Read(ref _currentDeviceSwitchOperation);
        if (current is not null &&
            !current.Completion.IsCompleted &&
            IsSameCaptureDevice(current.Target, target))
        {
            return current;
        }

        var observedEpoch = Volatile.Read(ref _deviceSwitchEpoch);
        SelectedVideoDevice = target;
        current = Volatile.Read(ref _currentDeviceSwitchOperation);
        if (current is not null && current.SwitchEpoch > observedEpoch &&
            IsSameCaptureDevice(current.Target, target))
        {
            return current;
        }

        if (!IsRecording && !StudioSession.HasOutputOwnership &&
            IsSameCaptureDevice(SelectedVideoDevice, target))
        {
            return QueueDeviceSwitchOperation(target, isExplicitUserSelection: true);
        }
        return null;
    }


    /// <summary>
    /// Membership admission is captured on the raising thread before marshalling. The session is
    /// checked before queuing and again on the UI thread, so a highlight from a replaced session is
    /// dropped at either point. With no dispatcher, or when the caller already has UI access, the
    /// highlight is handled inline.
    /// </summary>
    private void OnHighlightDetected(object? s, HighlightEvent e)
    {
        if (!IsHighlightSessionCurrent(e))
            return;
        var admittedOnCaller = CaptureMembershipAdmission(
            WindowsMembershipFeature.Highlight);
        if (_dispatcherQueue != null && !_dispatcherQueue.HasThreadAccess)
        {
            _dispatcherQueue.TryEnqueue(
                () =>
                {
                    if (IsHighlightSessionCurrent(e))
                        HandleHighlightOnUIThread(e, admittedOnCaller);
                });
            return;
        }
        HandleHighlightOnUIThread(e, admittedOnCaller);
    }


    /// <summary>
    /// This is async void, so every exception is caught here. Deferred highlights only show a
    /// toast: with rolling, the message carries RollingFinalizeSec from the default policy;
    /// otherwise it carries the deferred text. Auto-save needs HlAutoSave, running replay,
    /// SilentReplay mode and a non-Manual type. An HlExtendSeconds value above zero routes the save
    /// through the countdown, and a second trigger during an active countdown is dropped.
    /// </summary>
    private async void HandleHighlightOnUIThread(HighlightEvent e,
        Func<bool> admittedOnCaller)
    {
        try
        {
            if (!admittedOnCaller() || !IsHighlightSessionCurrent(e))
                return;
            // Update count for UI
            HighlightCount = _highlightDetection.HighlightCount;
            OnPropertyChanged(nameof(HlHourlySaveCount));

            if (e.DeferredToPostSession)
            {
                ShowToast(e.DeferredToRolling
                    ? L10n.L("highlight/live/confirming",
                        SelvoNor.CoreLogic.HighlightPolicy.Default.RollingFinalizeSec)
                    : L10n.L("toast/highlight_marked") + ": " + HighlightDeferredText());
                return;
            }

            ShowToast($"{L10n.L("toast/highlight_marked")}: {e.Type}");

            if (HlAutoSave && IsInstantReplayRunning
                && RecordingMode == RecordingMode.SilentReplay
                && e.Type != HighlightType.Manual)
            {
                if (HlExtendSeconds > 0)
                {
                    // Already extending — ignore repeated trigger
                    if (_hlExtendCts != null)
                    {
                        Logger.Log("Highlight", "Extend-capture already running, ignoring new trigger");
                        return;
                    }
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
    /// Chooses how a live highlight save merges with the replay-buffer rolling pipeline.
    /// </summary>
    private HighlightLiveSaveRoute CurrentHighlightLiveSaveRoute()
    {
        // The field is read once so both policy arguments see the same value. With recordingBound
        // false and replay running, the third argument is true; with recordingBound true, it is
        // false whatever the replay state.
        var recordingBound = _hlShadowRecordingBound;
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
        return HighlightDetectionService.ShadowV21Enabled && IsV21HighlightUnlocked
            && (recordingBound || HighlightAutoSlicer.IsEnabled);
    }


    /// <summary>
    /// The replay buffer length for a rolling highlight that is not recording-bound;
    /// null otherwise.
    /// </summary>
    private double? HighlightRollingBufferSeconds()
    {
        // The buffer length is returned only when the pipeline is not recording-bound, rolling is
        // enabled for that case (which requires the auto slicer), and replay is running.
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
        return HighlightPipelineMergePolicy.RegistersInInbox(
            HighlightDetectionService.ShadowV21Enabled,
            recordingBound,
            !recordingBound && _instantReplay.IsRunning);
    }


    internal static string HighlightDeferredText()
    {
        var localized = L10n.L("highlight/inbox/deferred_to_inbox");
        // A localisation lookup counts as missing when it is empty or returns the key itself; in
        // that case the hard-coded fallback text is used.
        return !string.IsNullOrEmpty(localized)
            && localized != "highlight/inbox/deferred_to_inbox"
            ? localized
            : "已记录，录制结束后自动切片";
    }


    private Task RegisterLiveHighlightClipAsync(
        HighlightEvent e, string path, double triggeredAt)
    {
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
                // SceneChange is split by its reason: a reason starting with the ordinal prefix
                // "OCR:" becomes Text, and anything else becomes Visual. Types not listed map to
                // Timed.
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
        // Only Text triggers pass the reason on as the semantic label; every other trigger passes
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
            var probed = await HighlightV21InboxClipExporter.ProbeDurationAsync(path);
            // The probed duration is used when it is positive and finite. Otherwise the configured
            // replay length is used: 30 or 60 seconds, or 15 for any other setting. For example, a
            // null or NaN probe with Seconds60 registers 60.0, since NaN fails both tests.
            var duration = probed is > 0d && double.IsFinite(probed.Value)
                ? probed.Value
                : _instantReplay.Duration switch
                {
                    ReplayDuration.Seconds30 => 30.0,
                    ReplayDuration.Seconds60 => 60.0,
                    _ => 15.0
                };
            HighlightDetectionService.Shadow.RegisterLiveClip(
                path, duration, trigger, semantic, triggeredAt);
        }
        catch (Exception ex)
        {
            // Failures are logged and not rethrown, so the returned task completes normally even
            // when probing or registration fails.
            Logger.Error("Highlight", ex, "Register live highlight clip failed");
        }
    }


    private bool IsHighlightSessionCurrent(HighlightEvent highlight)
    {
        // A highlight with no capture session, or with a session whose Generation is zero or
        // below, is treated as current. Only a positive generation is checked against the capture
        // service.
        return highlight.CaptureSession is not { Generation: > 0 } session
            || _captureService.IsCaptureSessionCurrent(session);
    }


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
    /// Returns whether the decision was accepted. Signals off the UI thread are dropped with false,
    /// and Director mode hands the decision to the studio window. In Single View, capture must be
    /// active and the action must have something to act on. The async apply is then started without
    /// awaiting, using generation snapshots, and the method returns true.
    /// </summary>
    private bool OnSmartDegrade(ResourcePressureDecision decision)
    {
        if (_dispatcherQueue?.HasThreadAccess != true)
        {
            Logger.Log("SmartDegrade",
                $"Dropped non-UI pressure signal action={decision.Action} " +
                $"reason={decision.Reason} stage={decision.Stage}");
            return false;
        }

        // The mode epoch is read before the Director check, and the capture generation and user
        // intent below are read just before dispatch. These values become the snapshots the async
        // apply compares against.
        var modeEpoch = StudioModeEpoch;
        if (IsDirectorMode)
            return Studio.StudioWindow.ApplyResourcePressure(this, decision.Action);

        // Pressure signals are ignored while nothing is capturing.
        if (!IsCapturing)
            return false;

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

        var captureGeneration =
            _captureService.DiagnosticCaptureGeneration;
        var userIntent =
            Volatile.Read(ref _singleViewReplayUserIntent);
        // The task is discarded; ApplySingleViewResourcePressureAsync catches its own exceptions
        // apart from the early-return paths.
        _ = ApplySingleViewResourcePressureAsync(
            decision, modeEpoch, captureGeneration, userIntent);
        return true;
    }


    internal void NotifyResourcePressureConsumerEnabled(
        StudioResourcePressureAction action)
    {
        _systemMonitor.NotifyOptionalConsumerEnabled(action);
    }

    private void OnCaptureFrameArrivedForHighlight(object? s, FrameArrivedEventArgs e)
    {
        // Drop frames from a stale capture session or detection run, or when
        // detection has no recording or replay to feed.
        if (!_captureService.IsCaptureSessionCurrent(e.CaptureSession)
            || !_highlightDetection.IsCurrentDetectionRun(e.DetectionRunGeneration)
            || !IsHighlightDetectionEnabled
            || (!IsRecording && !_instantReplay.IsRunning))
        {
            e.Bitmap?.Dispose();
            return;
        }

        if (e.FrameData.Length == 0)
            return;

        // The capture session and detection run generation travel with the frame into
        // ProcessFrame.
        _highlightDetection.ProcessFrame(
            e.FrameData, e.Width, e.Height,
            e.CaptureSession, e.DetectionRunGeneration);
    }


    private async void OnStatusTick(object? s, object e)
    {
        UpdateStatus();
        ObserveUserDataActivity();
        // Status and user-data activity are refreshed on every tick. The entitlement sync runs
        // only with an account and at most once every ten minutes.
        if (CurrentAccountId is null
            || DateTimeOffset.UtcNow < _nextLinkEntitlementRefresh)
            return;
        // The next refresh time is set before the await. A slow or failing sync is therefore not
        // restarted on the following ticks, and overlapping ticks do not start a second sync.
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


    /// <summary>
    /// Release the active Pririlia Link program source and the current video
    /// source, and return the studio to idle.
    /// </summary>
    public async Task<bool> StopSingleSourceAndReturnToIdleAsync()
    {
        // Refuses with a toast while recording or while Single View holds output ownership, and
        // returns false if detaching the Link program fails. Only after these checks does it stop
        // the phone source, remember the capture card as declined, clear selection state and stop
        // capture.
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
        if (!await Studio.StudioWindow.DetachSingleLinkProgramAsync(this))
            return false;

        if (_captureService.IsPhoneSourceActive
            || _captureService.PhoneSourceService.IsRunning)
        {
            try
            {
                // A phone-source stop failure is only logged, so the capture teardown below still
                // runs.
                await _captureService.PhoneSourceService.StopAsync();
            }
            catch (Exception ex)
            {
                Logger.Log("Studio",
                    "StopSingleSource phone stop error: " + ex.Message);
            }
        }

        // The declined name and path are recorded only for a capture card; for other devices any
        // earlier declined values are left unchanged.
        var declinedDevice = SelectedVideoDevice ?? _captureService.CurrentDevice;
        if (declinedDevice != null && declinedDevice.IsCaptureCard)
        {
            _declinedDeviceName = declinedDevice.Name;
            _declinedDevicePath = declinedDevice.DevicePath;
        }
        _startupVideoSelectionPending = false;
        _singleViewVideoIdentity = null;
        _singleViewVideoName = null;
        SelectedVideoDevice = null;
        await StopCaptureAsync();
        // The disconnected flag is cleared after capture stops, so a deliberate stop does not
        // leave the disconnected state set.
        IsDeviceDisconnected = false;
        return true;
    }



    /// <summary>
    /// Picks one audio path in priority order. Nothing runs when the phone source owns audio or
    /// audio is disabled. A capture card uses NativeCore audio unless managed audio is forced, or
    /// native UAC audio next to a non-native video backend. A camera starts its selected audio
    /// device. Otherwise a capture card tries its exact WASAPI endpoint, then the MF audio stream.
    /// </summary>
    private async Task SetupCaptureCardAudioPipelineAsync(
        CaptureDevice device,
        string context,
        bool forceManagedAudio = false)
    {
        // Phone Source owns audio — never let the generic capture card path
        // restart the audio pipeline while the phone is active.
        if (IsPhoneSourceActive || _audioService.IsPhoneSourceOwner)
        {
            Logger.Log("VM", $"{context}: standard audio setup skipped — Phone Source owns audio");
            return;
        }
        if (!IsAudioEnabled)
            return;

        // The NativeCore path returns without starting any managed audio; only the selected audio
        // device is updated.
        if (_captureService.IsNativeCoreActive && device.IsCaptureCard && !forceManagedAudio)
        {
            Logger.Log("VM", $"★ {context}: NativeCore audio active — skipping C# WASAPI/MF/DShow chain (capture_core.dll owns audio)");
            // Still set SelectedAudioDevice so mute button works
            UpdateSelectedAudioDeviceAsync(device);
            return;
        }

        // A successful native UAC start also returns early. A false result falls through to the
        // managed chain below.
        if (!forceManagedAudio && device.IsCaptureCard &&
            _captureService.TryStartNativeCaptureCardAudio(device, context))
        {
            Logger.Log("VM", $"★ {context}: native UAC audio active with non-native video backend — skipping C# fallback chain");
            UpdateSelectedAudioDeviceAsync(device);
            return;
        }

        if (forceManagedAudio && device.IsCaptureCard)
            Logger.Log("VM", $"★ {context}: forcing managed audio compatibility chain while NativeCore video remains active");

        // A camera starts audio only when an audio device is already selected, and uses its name.
        // It skips the capture-card fallbacks and the selected-device update at the end.
        if (!device.IsCaptureCard) // General camera
        {
            if (SelectedAudioDevice != null)
            {
                await _audioService.StartAsync(
                    SelectedAudioDevice.Name,
                    null,
                    false,
                    false);
                _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
            }
            return;
        }

        Logger.Log("VM", $"{context}: capture card audio (MF backend) — starting audio fallback chain");
        // The WinRT device id is preferred, and the device path is used when it is null. This
        // identity is passed alongside the WASAPI endpoint.
        var captureCardStartId = device.WinRTDeviceId ?? device.DevicePath;

        // Exact WASAPI endpoint paired with the capture card
        var endpointSelection = AudioEndpointResolver.Resolve(device);
        // WASAPI starts only when the resolver found a usable paired endpoint. An unresolved
        // endpoint is logged with its reason and leads to the MF stream check.
        if (endpointSelection.IsUsable)
        {
            await _audioService.StartAsync(
                endpointSelection.EndpointId,
                captureCardStartId,
                true,
                true);
            _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        }
        else
        {
            Logger.Log("VM", $"{context}: exact capture-card audio unresolved " +
                             $"({endpointSelection.Reason}); WASAPI fallback skipped");
        }

        // MF native audio stream when the WASAPI endpoint did not start
        if (!_audioService.IsEnabled && _captureService.HasMFAudioStream)
        {
            // This branch is reached whenever WASAPI did not enable audio, including when the
            // endpoint was unresolved. The MF stream's reported format is used as-is, and MF audio
            // data is then fed to OnMFAudioData.
            var (sampleRate, bitsPerSample, channels) = _captureService.MFAudioFormat;
            Logger.Log("VM", $"★ {context}: WASAPI failed, MF audio fallback ({sampleRate}Hz/{bitsPerSample}bit/{channels}ch)");
            await _audioService.StartFromMFStreamAsync(
                sampleRate,
                bitsPerSample,
                channels,
                false);
            _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);

            _captureService.MFAudioDataAvailable += OnMFAudioData;
        }
        else
        {
            // This is reached both when WASAPI already enabled audio and when there is no MF audio
            // stream to fall back to.
            RearmManagedAudioFallback(true);
        }

        UpdateSelectedAudioDeviceAsync(device);
    }


    /// <summary>
    /// Snapshots the native render write count, managed callback count, managed session generation,
    /// MF audio sequence and audio session generation, so later readings can be compared with it. A
    /// missing native export or library, or any other throw, records the native count as 0 with
    /// telemetry marked unavailable, instead of failing the whole snapshot.
    /// </summary>
    private AudioReadinessBaseline CaptureAudioReadinessBaseline()
    {
        var nativeWrites = 0L;
        var nativeTelemetryAvailable = true;
        try
        {
            nativeWrites = CaptureCore.cc_get_audio_render_write_count();
        }
        catch (EntryPointNotFoundException)
        {
            nativeTelemetryAvailable = false;
        }
        catch (DllNotFoundException)
        {
            nativeTelemetryAvailable = false;
        }
        catch (Exception ex)
        {
            nativeTelemetryAvailable = false;
            Logger.Log("VM", "Audio readiness native counter unavailable: " + ex.Message);
        }

        return new AudioReadinessBaseline(
            nativeWrites,
            _audioService.DataCallbackTotalCount,
            _audioService.ManagedAudioSessionGeneration,
            Interlocked.Read(ref _mfAudioSequence),
            _captureService.AudioSessionGeneration,
            nativeTelemetryAvailable);
    }

}
