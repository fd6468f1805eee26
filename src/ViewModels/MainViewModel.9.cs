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

    private void OnHighlightDetected(object? s, HighlightEvent e)
    {
        // Highlights from an earlier capture session are dropped before admission is checked or
        // any UI work is queued.
        if (!IsHighlightSessionCurrent(e))
            return;
        // Admission is taken on the raising thread and the returned delegate is checked again
        // before each save, so a revoked admission stops a queued highlight.
        var admittedOnCaller = CaptureMembershipAdmission(
            WindowsMembershipFeature.Highlight);
        if (_dispatcherQueue != null && !_dispatcherQueue.HasThreadAccess)
        {
            _dispatcherQueue.TryEnqueue(
                () =>
                {
                    // The session is checked again after the hop because it may have changed while
                    // the work waited in the queue.
                    if (IsHighlightSessionCurrent(e))
                        HandleHighlightOnUIThread(e, admittedOnCaller);
                });
            return;
        }
        HandleHighlightOnUIThread(e, admittedOnCaller);
    }

    /// <summary>
    /// Async void is used as an event continuation; every exception is caught here because none can
    /// reach a caller.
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

            // A deferred highlight only shows a toast; slicing happens later on the rolling or
            // post-session path, not here.
            if (e.DeferredToPostSession)
            {
                ShowToast(e.DeferredToRolling
                    ? L10n.L("highlight/live/confirming",
                        SelvoNor.CoreLogic.HighlightPolicy.Default.RollingFinalizeSec)
                    : L10n.L("toast/highlight_marked") + ": " + HighlightDeferredText());
                return;
            }

            ShowToast($"{L10n.L("toast/highlight_marked")}: {e.Type}");

            // Auto-save runs only in silent-replay mode with the replay running, and never for
            // manual markers.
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
        // The flag is read once so the route and the replay-running argument are derived from the
        // same value.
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
        // Any of these conditions means the buffer length does not define the rolling clip, so
        // null is returned.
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
        // The lookup appears to hand back its key when there is no translation; both an empty
        // result and the key itself fall back to the built-in text.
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
                // A scene change whose reason starts with "OCR:" is a text trigger, and only text
                // triggers pass the reason on as semantic text.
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
            // A probed duration is used only when it is finite and above zero; otherwise the
            // configured replay length stands in, for example 60.0 for Seconds60, and 15.0 for any
            // other setting.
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
            Logger.Error("Highlight", ex, "Register live highlight clip failed");
        }
    }

    private bool IsHighlightSessionCurrent(HighlightEvent highlight)
    {
        // A generation of zero or less marks a highlight without a capture session; it is always
        // treated as current.
        return highlight.CaptureSession.Generation <= 0
            || _captureService.IsCaptureSessionCurrent(highlight.CaptureSession);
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

    private bool OnSmartDegrade(ResourcePressureDecision decision)
    {
        // Signals that arrive off the UI thread are dropped with false, because the checks below
        // read UI-bound state.
        if (_dispatcherQueue?.HasThreadAccess != true)
        {
            Logger.Log("SmartDegrade",
                $"Dropped non-UI pressure signal action={decision.Action} " +
                $"reason={decision.Reason} stage={decision.Stage}");
            return false;
        }

        // The mode epoch is captured before any work starts so a mode switch during the async
        // apply can be detected.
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

        // The generation and the user's replay intent are captured now; the async apply drops its
        // action if either has changed.
        var captureGeneration =
            _captureService.DiagnosticCaptureGeneration;
        var userIntent =
            Volatile.Read(ref _singleViewReplayUserIntent);
        // True means the action was accepted, not that it completed; the apply runs in the
        // background.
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
            // Rejected frames dispose their bitmap here; an empty frame below returns without
            // disposing it.
            e.Bitmap?.Dispose();
            return;
        }

        if (e.FrameData.Length == 0)
            return;

        _highlightDetection.ProcessFrame(
            e.FrameData, e.Width, e.Height,
            e.CaptureSession, e.DetectionRunGeneration);
    }

    private async void OnStatusTick(object? s, object e)
    {
        UpdateStatus();
        ObserveUserDataActivity();
        // Refresh is throttled to once every 10 minutes per account; the next time is set before
        // the await so ticks during the sync do not start another one.
        if (CurrentAccountId is null
            || DateTimeOffset.UtcNow < _nextLinkEntitlementRefresh)
            return;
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
        // Idle cannot be entered while recording, or while single view holds output ownership
        // outside director mode.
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
        // The Link program is detached first; if that fails the method stops before any source is
        // touched.
        if (!await Studio.StudioWindow.DetachSingleLinkProgramAsync(this))
            return false;

        if (_captureService.IsPhoneSourceActive
            || _captureService.PhoneSourceService.IsRunning)
        {
            try
            {
                // A failed phone stop is logged and the return to idle continues.
                await _captureService.PhoneSourceService.StopAsync();
            }
            catch (Exception ex)
            {
                Logger.Log("Studio",
                    "StopSingleSource phone stop error: " + ex.Message);
            }
        }

        // A capture card that is released here is remembered as declined, presumably so it is not
        // chosen again automatically.
        var declinedDevice = SelectedVideoDevice ?? _captureService.CurrentDevice;
        if (declinedDevice != null && declinedDevice.IsCaptureCard)
        {
            _declinedDeviceName = declinedDevice.Name;
            _declinedDevicePath = declinedDevice.DevicePath;
        }
        // Pending startup selection and the stored single view identity are cleared before
        // stopping, so nothing reselects a device after the stop.
        _startupVideoSelectionPending = false;
        _singleViewVideoIdentity = null;
        _singleViewVideoName = null;
        SelectedVideoDevice = null;
        await StopCaptureAsync();
        // Disconnected is cleared only after capture has stopped, so the idle studio does not show
        // a disconnect banner.
        IsDeviceDisconnected = false;
        return true;
    }
}
