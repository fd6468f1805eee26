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

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private void OnNativeAudioSilenceDetected(object? s, EventArgs e)
    {
        // Only one silence fallback may run at a time; the flag is cleared in the queued work's
        // finally, or straight away below if enqueueing fails.
        if (Interlocked.CompareExchange(ref _nativeAudioFallbackInFlight, 1, 0) != 0)
        {
            Logger.Log("VM", "★ Native audio silence fallback skipped — already in flight");
            return;
        }
        // Session generation and device identity are captured on the raising thread so the queued
        // work can tell whether the event still belongs to the current audio session.
        var eventAudioSessionGeneration = _captureService.AudioSessionGeneration;
        var eventDeviceIdentity = _captureService.CurrentDeviceIdentity;
        if (_dispatcherQueue == null || !_dispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                // A silence event from an earlier session or another device must not reconfigure
                // audio that a later session now owns; the identity compare ignores case.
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
                var device = SelectedVideoDevice;
                // When a system restart is required, reopening any audio chain cannot help, so
                // nothing is attempted.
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
                // Swapping the audio chain in the middle of a recording, device switch or recovery
                // would disturb that transition, so the user is told and the event is dropped
                // rather than retried.
                if (IsRecording || _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM", "★ Native audio reconnect deferred — recording/device recovery is in progress");
                    try
                    {
                        ShowToast(L10n.L("windows/audio/recovery_deferred"), null);
                    }
                    catch
                    {
                    }
                    return;
                }
                // The gate bounds the reconnect attempts; InFlight means another recovery holds
                // it, and Exhausted means the allowed attempt for this device generation is
                // already spent.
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
                // Every path after a successful TryBegin must reach Complete in the finally, or
                // the gate stays held.
                try
                {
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
                    await SetupCaptureCardAudioPipelineAsync(
                        device,
                        "native-audio-unrecoverable",
                        true).ConfigureAwait(true);
                    // SetupCaptureCardAudioPipelineAsync does not report success itself; whether
                    // the managed chain actually started is read back from the audio service.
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
                    _nativeAudioReconnectGate.Complete(reconnect.Lease);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Native audio silence fallback (non-fatal; video remains active)");
            }
            finally
            {
                // The flag is cleared on every path out of the queued work, including the early
                // returns and exceptions.
                Interlocked.Exchange(ref _nativeAudioFallbackInFlight, 0);
            }
        }))
        {
            // TryEnqueue returned false (or there is no dispatcher), so the queued finally will
            // never run; the flag has to be cleared here or every later silence event would be
            // skipped.
            Interlocked.Exchange(ref _nativeAudioFallbackInFlight, 0);
            Logger.Log("VM", "★ Native audio silence fallback could not enqueue on UI dispatcher");
        }
    }

    private void OnCaptureDeviceError(object? s, CaptureDeviceErrorEventArgs e)
    {
        _dispatcherQueue?.TryEnqueue(async () =>
        {
            var handledCurrentSession = false;
            // The transition gate serialises the disconnect teardown with other capture
            // transitions, so a replug or restart cannot interleave with it.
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
                // The disconnect flow has already run for this device, and repeating it would bump
                // the connection generation and stop services a second time.
                if (IsDeviceDisconnected)
                {
                    return;
                }
                // This is set only once the error is known to belong to the current session, and
                // it decides whether the selection is cleared after the gate is released.
                handledCurrentSession = true;
                BeginManagedAudioSessionInvalidation(SelectedVideoDevice, "capture-device-error");
                // Force the disconnect path so the overlay activates immediately.
                var deviceName = SelectedVideoDevice?.Name ?? "";
                Logger.Log("VM", "CaptureService DeviceError — forcing disconnect flow: " + deviceName);
                DisconnectedDeviceName = deviceName;
                _lastCaptureCardName   = deviceName;
                IsDeviceDisconnected   = true;
                // Bumping the generation makes work begun under the old connection recognisably
                // stale.
                BumpConnectionGeneration();
                try { ShowToast(L10n.L("toast/device_disconnected", deviceName), null); }
                catch (Exception ex) { Logger.Error("VM", ex, "ShowToast device_disconnected (DeviceError)"); }
                // Teardown goes from consumers to source: highlight work and sleep detection
                // first, then recording, replay and audio, and capture last with a 3000 ms bound.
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
                Logger.Error("VM", ex, "DeviceError cleanup");
                try { SentrySdk.CaptureException(ex); } catch { }
            }
            finally { _captureTransitionGate.Release(); }

            // This runs outside the gate. The selection is cleared only when this handler tore the
            // session down and capture did not come back, so a session restarted in the meantime
            // keeps its device.
            if (handledCurrentSession && !_captureService.IsCapturing)
            {
                SetAutomaticallySelectedVideoDevice(null);
            }
        });
    }

    private async Task ExtendCaptureAndSaveAsync(HighlightEvent e, Func<bool> current)
    {
        var cts = new CancellationTokenSource();
        // The CTS is published so other code can cancel the countdown; the finally clears the
        // field and disposes it.
        _hlExtendCts = cts;
        var delay = HlExtendSeconds;
        Logger.Log("Highlight", $"Extend-capture started: {delay}s delay before save");
        try
        {
            // With a delay of 3, the countdown shows 3, 2 and 1, one second apart, then saves
            // after about 3 s; the session is rechecked before each tick.
            for (var remaining = delay; remaining > 0; remaining--)
            {
                cts.Token.ThrowIfCancellationRequested();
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
            // The session is checked once more because the last one-second delay may have spanned
            // a session change.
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
            _hlExtendCts = null;
            cts.Dispose();
        }
    }

    private async Task SaveHighlightClipAsync(HighlightEvent e, Func<bool> current)
    {
        try
        {
            if (!IsHighlightSessionCurrent(e))
            {
                return;
            }
            // The creation predicate rechecks membership, session and replay permission at
            // reservation time, because all of them may have changed since detection.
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

    private async Task ApplySingleViewResourcePressureAsync(
        ResourcePressureDecision decision,
        long modeEpoch,
        long captureGeneration,
        long userIntent)
    {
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
            // While this counter is non-zero, the property change is marked as coming from
            // pressure and not from the user.
            Interlocked.Increment(ref _smartDegradePropertyUpdate);
            try
            {
                IsHighlightDetectionEnabled = false;
            }
            finally
            {
                Interlocked.Decrement(ref _smartDegradePropertyUpdate);
            }
            SaveSettings();
            Logger.Log("SmartDegrade", $"Disabled Single View highlight detection due to sustained resource pressure reason={decision.Reason}");
            ShowToast(L10n.L("toast/smart_degrade_highlight"));
            return;
        }

        if (decision.Action != StudioResourcePressureAction.StopReplayAfterCurrentSave)
        {
            return;
        }

        // Replay start/stop transitions are serialised, and every condition is rechecked after
        // waiting because state may have changed in the meantime.
        await _singleViewReplayTransition.WaitAsync();
        try
        {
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
                // The enabled flag is cleared before the stop, so the UI already shows replay as
                // stopped even if the stop then fails.
                IsInstantReplayEnabled = false;
            }
            finally
            {
                Interlocked.Decrement(ref _smartDegradePropertyUpdate);
            }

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
            // The result toast is shown only if the target and the user's intent are unchanged, so
            // it never reports on a session the user has since changed.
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
            _singleViewReplayTransition.Release();
        }
    }
    private void OnFrameWatchdogStalled()
    {
        // A phone source owner has no physical device to reconnect, so the watchdog leaves that
        // source alone.
        if (TrySkipPhysicalReconnectForPhoneSourceOwner(
                "OnFrameWatchdogStalled",
                invalidateSurfaces: false))
        {
            return;
        }
        // Only one watchdog recovery runs at a time; the flag is cleared in the queued finally, or
        // at once if the dispatch fails.
        if (Interlocked.CompareExchange(ref _frameWatchdogRecoveryInFlight, 1, 0) != 0)
        {
            Logger.Log("VM", "Frame watchdog recovery already in flight; duplicate ignored");
            return;
        }
        Logger.Log("VM", "Frame watchdog detected sustained video stall; scheduling guarded reconnect");
        var d = _dispatcherQueue;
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
        if (e.PropertyName == "SessionDisplay")
        {
            OnPropertyChanged(nameof(GameTimerDisplay));
        }
    }

    /// <summary>
    /// Every frame is counted, whether or not anyone consumes it.
    /// </summary>
    private void OnCaptureFrameReady(object? s, CaptureFrameReadyEventArgs frame)
    {
        Interlocked.Increment(ref _frameReadySequence);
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

    private DeviceSwitchOperation? RequestStudioDeviceSwitchOperation(CaptureDevice target)
    {
        var current = Volatile.Read(ref _currentDeviceSwitchOperation);
        // A pending switch to the same device is reused rather than starting a duplicate.
        if (current is not null &&
            !current.Completion.IsCompleted &&
            IsSameCaptureDevice(current.Target, target))
        {
            return current;
        }

        // Setting SelectedVideoDevice may itself queue a switch; an operation with an epoch newer
        // than the one observed before the set is that switch and is returned.
        var observedEpoch = Volatile.Read(ref _deviceSwitchEpoch);
        SelectedVideoDevice = target;
        current = Volatile.Read(ref _currentDeviceSwitchOperation);
        if (current is not null && current.SwitchEpoch > observedEpoch &&
            IsSameCaptureDevice(current.Target, target))
        {
            return current;
        }

        // A switch is queued directly only when nothing owns output and the selection was not
        // redirected; otherwise null means no switch was started.
        if (!IsRecording && !StudioSession.HasOutputOwnership &&
            IsSameCaptureDevice(SelectedVideoDevice, target))
        {
            return QueueDeviceSwitchOperation(target, isExplicitUserSelection: true);
        }
        return null;
    }
}
