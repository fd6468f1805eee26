/*
 * Starts and stops video capture, single-file recording, screenshots, game mode and mute for the
 * main view model. StartCaptureWithDeviceAsync starts the capture service, then brings up audio,
 * instant replay, highlight detection, signal-sleep detection, the game timer and the fullscreen
 * nudge in that order. Both stop paths raise the shared _captureOutputAdmissionClosed counter
 * while they run, so StartRecordingAsync refuses to start during teardown. StartRecordingAsync
 * re-checks its admission conditions after every await while holding _lutOutputTransitionGate,
 * which it shares with StopRecordingAsync and screenshots. StopCaptureWithTimeoutAsync stops
 * replay and recording before the native stop, and turns a timeout or failure into a
 * process-restart request.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Vortice.Direct3D11;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Resources;
using SelvoNor.Services;
using SelvoNor.Interop;
using SelvoNor.Studio;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    private readonly CaptureService _captureService;
    private readonly RecordingService _recordingService;
    /// <summary>
    /// Reservation owned by the active single recording. While it is non-null, StartRecordingAsync
    /// returns early. StopRecordingAsync releases it once the recording service reports it has
    /// stopped.
    /// </summary>
    private CreationReservation? _singleRecordingReservation;
    /// <summary>
    /// A nesting counter rather than a flag: admission is closed whenever it is non-zero.
    /// StopCaptureAsync and the StopCaptureWithTimeoutAsync it calls each add and remove one, so
    /// admission reopens only after both have exited.
    /// </summary>
    private int _captureOutputAdmissionClosed;
    private readonly ScreenshotService _screenshotService;
    private readonly AudioService _audioService;
    private readonly GameTimerService _gameTimer;
    private readonly InstantReplayService _instantReplay;
    private readonly WatermarkService _watermarkService;
    private readonly SignalSleepDetectionService _signalSleep;
    private bool _isDeviceSwitching; // Prevent recording during device switch
    /// <summary>
    /// Evaluated on every read, so an entitlement change affects the next saved file without any
    /// refresh.
    /// </summary>
    private bool IsWatermarkRemovalUnlocked => _entitlement.HasMembershipFeature(WindowsMembershipFeature.WatermarkRemoval);
    private bool _hasUpdatedFormatFromCapture;
    private bool _hasShownResolutionMismatchToast;
    private DispatcherTimer? _fullscreenNudgeTimer;
    private CancellationTokenSource? _hlExtendCts;

    internal bool StudioProgramHasRecording { get; set; }

    /// <summary>
    /// Serializes LUT output transitions with recording start, recording stop and screenshot
    /// capture. Each entry is a disposable that releases the gate.
    /// </summary>
    private readonly LutOutputTransitionGate _lutOutputTransitionGate = new();

    [ObservableProperty]
    private CaptureDevice? _selectedVideoDevice;

    [ObservableProperty]
    private MediaFormat? _selectedFormat;

    [ObservableProperty]
    private double _selectedFps = 60;

    [ObservableProperty]
    private bool _isCapturing;

    [ObservableProperty]
    private string _pixelFormat = "";

    [ObservableProperty]
    private bool _isRecording;

    [ObservableProperty]
    private bool _isRecordingPaused;
    [ObservableProperty]
    private bool _isAudioMuted;
    [ObservableProperty]
    private bool _isGameMode;
    [ObservableProperty]
    private bool _isGameTimerRunning;
    [ObservableProperty]
    private bool _isInstantReplayEnabled;
    [ObservableProperty]
    private bool _showFullscreenNudge;

    [ObservableProperty]
    private int _previewScaleMode = 0;

    /// <summary>File Storage "Organize media by date" toggle. When true, new screenshots
    /// are written to a dated output directory.</summary>
    [ObservableProperty]
    private bool _organizeMediaByDate;

    /// <summary>
    /// Start capture with an optional device override.
    /// </summary>
    private async Task StartCaptureWithDeviceAsync(
        CaptureDevice? deviceOverride,
        MediaFormat? exactFormatOverride = null,
        CaptureStartPublicationOwner? publicationOwner = null,
        long expectedDeviceSessionGeneration = 0,
        string? expectedDeviceSessionKey = null)
    {
        // An explicit device takes precedence over the current selection. With neither, capture
        // silently does not start.
        var device = deviceOverride ?? SelectedVideoDevice;
        if (device == null) return;
        // The studio camera owner is disposed in the finally block whether start succeeds or
        // throws. It therefore covers only the start sequence, not the capture's lifetime.
        if (!TryReserveStudioRawCamera(device, out var studioCameraOwner)) return;

        try
        {
            var format = exactFormatOverride ?? SelectedFormat;
            // With no format at all, capture is requested at 1920x1080.
            int width = format?.Width ?? 1920;
            int height = format?.Height ?? 1080;

            // Reset format update flag for new capture session
            _hasUpdatedFormatFromCapture = false;

            // Reset mismatch notification flag for new capture session
            _hasShownResolutionMismatchToast = false;

            // Pass initial scale mode before capture starts
            _captureService.InitialScaleMode = PreviewScaleMode;

            // An exact format override supplies its own maximum frame rate and ignores
            // SelectedFps. For example, an override with MaxFrameRate 30 starts at 30 even when
            // SelectedFps is 60.
            var effectiveFps = exactFormatOverride?.MaxFrameRate ?? SelectedFps;

            // Clamp the frame rate to the safe band for the requested resolution.
            var clampedFps = FpsClamp.ClampFpsToSafeBand(width, height, effectiveFps);
            // Only the clamped rate reaches the capture service; the log records any difference
            // from the requested rate.
            if (clampedFps != effectiveFps)
                Logger.Log("VM", $"★ FPS clamped {effectiveFps:F0} → {clampedFps:F0} (1080p safe band; SelectedFormat revert was probably ComboBox auto-select)");
            Logger.Log("VM", $"StartCaptureAsync entry: device='{device.Name}' " +
                $"override={deviceOverride != null} selected='{SelectedVideoDevice?.Name ?? "(null)"}' " +
                $"exactCap={exactFormatOverride != null} {width}x{height}@{clampedFps:F3}fps pixel='{format?.PixelFormat ?? ""}'");

            // Without a publication owner the plain start is used. With one, the owned start also
            // receives the expected device-session generation and key.
            if (publicationOwner == null)
            {
                await _captureService.StartAsync(device, width, height, clampedFps, format?.PixelFormat);
            }
            else
            {
                await _captureService.StartOwnedAsync(
                    device,
                    width,
                    height,
                    clampedFps,
                    format?.PixelFormat,
                    publicationOwner,
                    expectedDeviceSessionGeneration: expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey);
            }
            // The owner can be superseded while the start is awaited. Throwing here skips the
            // audio, replay, detection and timer setup for a selection that is no longer current.
            if (publicationOwner != null && !publicationOwner.IsCurrent)
                throw new OperationCanceledException("capture selection was superseded after service start");

            // Query USB link details for the device.
            QueryUsbDetailsAsync();

            // Set up the capture card audio pipeline.
            await SetupCaptureCardAudioPipelineAsync(device, "StartCapture", false);

            // Start Instant Replay if toggle is already ON
            if (IsInstantReplayEnabled)
            {
                await StartInstantReplayWithLutTransitionAsync();
                // A replay start failure only produces a toast. Capture stays running, and the
                // localized fallback is used when no reason is given.
                if (_instantReplay.StartFailed)
                {
                    ShowToast(_instantReplay.StartFailReason ?? L10n.L("error/replay_buffer_start_failed"));
                }
            }

            ReconcileHighlightDetectionState();

            // Start Signal Sleep detection service.
            _signalSleep.Start();

            // Start the game timer if it is not already running.
            if (!_gameTimer.IsRunning)
            {
                // A timer that is already running is left alone, so restarting capture does not
                // restart it.
                _gameTimer.Start();
                IsGameTimerRunning = true;
            }

            // Start fullscreen nudge timer
            StartFullscreenNudgeTimer();
        }
        finally
        {
            studioCameraOwner?.Dispose();
        }
    }

    [RelayCommand]
    private async Task StopCaptureAsync()
    {
        // Raised before anything else, so a recording start that races with this stop sees
        // admission closed and returns.
        Interlocked.Increment(ref _captureOutputAdmissionClosed);
        try
        {
            // Cancel any in-flight HighlightDetection extend task.
            _hlExtendCts?.Cancel();

            // If recording, stop it first then stop capture.
            if (IsRecording || _recordingService.IsRecording)
                await StopRecordingAsync();

            // Stop Signal Sleep detection service.
            _signalSleep.Stop();

            // Teardown order: recording, sleep detection, highlight work, replay, audio, and
            // native capture last. Replay and recording must be down before the native stop.
            StopHighlightDetectionWork();

            await _instantReplay.StopAsync();
            await TeardownAudioPipelineAsync();

            // Stop capture with a bounded timeout.
            await StopCaptureWithTimeoutAsync(3000);

            // The nudge timer is stopped and its flag cleared only after capture teardown has
            // finished.
            _fullscreenNudgeTimer?.Stop();
            ShowFullscreenNudge = false;
        }
        finally
        {
            // Decremented in finally, so a NativeRestartRequiredException or any other failure
            // cannot leave recording admission closed.
            Interlocked.Decrement(ref _captureOutputAdmissionClosed);
        }
    }
    /// <summary>
    /// Returns true only when the native stop completes within the deadline. Every other outcome
    /// throws after the latency record is written.
    /// </summary>
    private async Task<bool> StopCaptureWithTimeoutAsync(int timeoutMs = 3000)
    {
        Interlocked.Increment(ref _captureOutputAdmissionClosed);
        var latencyStartedAt = System.Diagnostics.Stopwatch.GetTimestamp();
        // Both generations are clamped to zero or more and feed the latency fence recorded in the
        // finally block.
        var stopSessionGeneration = Math.Max(0L, _captureService.DiagnosticCaptureGeneration);
        var stopOperationGeneration = Math.Max(0L, _captureService.NativeStopGeneration);
        var latencyFlags = LifecycleLatencyFlags.None;
        try
        {
        await _instantReplay.StopAsync();
        // A replay that is still running after its stop is treated as a failure. The generic catch
        // below tags it Failed.
        if (_instantReplay.IsRunning)
            throw new InvalidOperationException("Replay did not stop before capture teardown.");
        // The full StopRecordingAsync runs when either the view model or the service thinks it is
        // recording. Otherwise the service stop runs directly as a precaution.
        if (IsRecording || _recordingService.IsRecording)
            await StopRecordingAsync();
        else
            await _recordingService.StopAsync();
        if (_recordingService.IsRecording)
            throw new InvalidOperationException("Recording did not stop before capture teardown.");
        // The deadline starts before StopAsync is called, so the synchronous part of the stop also
        // counts against timeoutMs.
        var timeoutTask = Task.Delay(timeoutMs);
        // Time the synchronous dispatch prefix of StopAsync.
        var dispatchStartedAt = System.Diagnostics.Stopwatch.GetTimestamp();
        Task stopTask;
        try
        {
            Logger.Log("MainVM", $"[NativeStop] caller-boundary armed timeoutMs={timeoutMs} " +
                $"uiThread={Environment.CurrentManagedThreadId}");
            // StopAsync may advance NativeStopGeneration, so the generation is read again after
            // dispatch for the fence.
            stopTask = _captureService.StopAsync();
            stopOperationGeneration = Math.Max(
                0L,
                _captureService.NativeStopGeneration);
            Logger.Log("MainVM", $"[NativeStop] ui-heartbeat after-dispatch syncPrefixMs={System.Diagnostics.Stopwatch.GetElapsedTime(dispatchStartedAt).TotalMilliseconds:F1} " + $"generation={_captureService.NativeStopGeneration}");
        }
        catch (Exception ex)
        {
            // A synchronous throw means native teardown could not be observed. The process is
            // marked for restart and the outer catch adds Poisoned again.
            latencyFlags |= LifecycleLatencyFlags.Failed |
                LifecycleLatencyFlags.Poisoned;
            Logger.Error("MainVM", ex, "StopAsync threw synchronously before first await");
            PnpTrace.Event("VM", "stop.sync-throw", $"msg='{ex.Message}'");
            RequestNativeProcessRestart("capture-stop-synchronous-failure");
            throw new NativeRestartRequiredException(
                "capture stop threw before its native teardown could be observed");
        }

        // WhenAny does not cancel the loser, so on timeout the stop task keeps running in the
        // background. The delay is never cancelled either.
        if (await Task.WhenAny(stopTask, timeoutTask) != stopTask)
        {
            // On timeout, request a process restart.
            latencyFlags = LifecycleLatencyFlags.TimedOut |
                LifecycleLatencyFlags.Poisoned;
            PnpTrace.Event("VM", "stop.timeout", $"after={timeoutMs}ms device='{_captureService.CurrentDeviceName ?? "(none)"}'");
            // Distinguishes a native worker that is still busy from a stop that simply never
            // completed. Both request a restart, with different reasons.
            if (_captureService.IsNativeStopInProgress)
            {
                Logger.Log(
                    "MainVM",
                    $"[NativeStop] timeout generation={_captureService.NativeStopGeneration}; " +
                    "UI released, scheduling process restart");
                RequestNativeProcessRestart("capture-stop-timeout-native-busy");
                throw new NativeRestartRequiredException(
                    "capture stop native worker exceeded the UI safety deadline");
            }
            Logger.Log("MainVM", $"★ StopCapture timeout after {timeoutMs}ms — scheduling process restart");
            RequestNativeProcessRestart("capture-stop-timeout");
            PnpTrace.Event("VM", "process.restart", "reason='stop-timeout'");
            throw new NativeRestartRequiredException(
                "capture stop exceeded the UI safety deadline");
        }

        try
        {
            // The task has already completed here; awaiting it only rethrows any fault from the
            // asynchronous part of StopAsync.
            await stopTask;
        }
        catch (Exception ex)
        {
            latencyFlags |= LifecycleLatencyFlags.Failed |
                LifecycleLatencyFlags.Poisoned;
            Logger.Error("MainVM", ex, "StopAsync threw in async tail");
            RequestNativeProcessRestart("capture-stop-async-failure");
            throw new NativeRestartRequiredException(
                "capture stop failed before teardown could be confirmed");
        }

        Logger.Log(
            "MainVM",
            $"[NativeStop] ui-heartbeat completed " +
            $"generation={_captureService.NativeStopGeneration}");
        return true;
        }
        catch (OperationCanceledException)
        {
            // Cancellations, restart requests and other failures each add their own flag and then
            // rethrow unchanged.
            latencyFlags |= LifecycleLatencyFlags.Cancelled;
            throw;
        }
        catch (NativeRestartRequiredException)
        {
            latencyFlags |= LifecycleLatencyFlags.Poisoned;
            throw;
        }
        catch
        {
            latencyFlags |= LifecycleLatencyFlags.Failed;
            throw;
        }
        finally
        {
            // The nested finally restores the admission counter even if recording the latency
            // diagnostics throws.
            try
            {
                LifecycleLatencyDiagnostics.Record(
                    LifecycleLatencyOperation.ManagedCaptureStop,
                    new LifecycleLatencyFence(
                        stopSessionGeneration,
                        stopOperationGeneration,
                        LifecycleLatencyOwnerKind.CapturePipeline),
                    latencyStartedAt,
                    latencyFlags);
            }
            finally
            {
                Interlocked.Decrement(ref _captureOutputAdmissionClosed);
            }
        }
    }

    private void StartFullscreenNudgeTimer()
    {
        // Any pending nudge is stopped before a new timer replaces it, so at most one countdown is
        // active.
        _fullscreenNudgeTimer?.Stop();
        if (IsGameMode) return;
        _fullscreenNudgeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(120) };
        // One-shot: the first tick stops the timer. For example, capture starting at t=0 outside
        // game mode shows the nudge at 120 s and hides it at 123 s.
        _fullscreenNudgeTimer.Tick += (_, _) =>
        {
            _fullscreenNudgeTimer?.Stop();
            // Rechecked at tick time because game mode or capture may have changed during the two
            // minutes.
            if (!IsGameMode && IsCapturing)
            {
                ShowFullscreenNudge = true;
                ShowToast(L10n.L("nudge_fullscreen"));
                var resetTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                resetTimer.Tick += (_, _) => { ShowFullscreenNudge = false; resetTimer.Stop(); };
                resetTimer.Start();
            }
        };
        _fullscreenNudgeTimer.Start();
    }

    [RelayCommand]
    private async Task ToggleRecordingAsync()
    {
        // Stops when either the view model or the service reports recording. Otherwise Studio
        // program recording gets the first chance, and single recording starts only if Studio did
        // not take it.
        if (IsRecording || _recordingService.IsRecording)
        {
            await StopRecordingAsync();
        }
        else if (!await RouteStudioProgramRecordingAsync())
        {
            await StartRecordingAsync();
        }
    }

    private async Task StartRecordingAsync()
    {
        // While Studio owns the output, single recording is refused with a busy toast.
        if (StudioSession.HasOutputOwnership)
        {
            ShowToast(StudioText.Busy);
            return;
        }
        // Inexpensive checks made before waiting on the gate, so a start that cannot succeed
        // doesn't queue behind other transitions.
        if (!IsCapturing || _isDeviceSwitching ||
            Volatile.Read(ref _captureOutputAdmissionClosed) != 0 ||
            Volatile.Read(ref _singleRecordingReservation) != null)
            return;
        // A snapshot of the current capture session. Recording is tied to it, and a null snapshot
        // means there is nothing to record.
        var capturePublication = _captureService.CaptureCurrentPublication();
        if (capturePublication == null)
            return;
        CreationReservation? reservation = null;

        try
        {
            // The transition is held until the try block ends, and it is released before the catch
            // block runs.
            using var transition = await _lutOutputTransitionGate.EnterAsync();
        // Repeated after acquiring the gate because ownership, capture state or the publication
        // may have changed while waiting.
        if (StudioSession.HasOutputOwnership)
        {
            ShowToast(StudioText.Busy);
            return;
        }
        if (!IsCapturing || IsRecording || _isDeviceSwitching ||
            Volatile.Read(ref _captureOutputAdmissionClosed) != 0 ||
            !capturePublication.IsCurrent)
            return;
        if (!PrepareLutPreviewForRawOutputUnderGate())
            return;
        if (!RequireMembershipFeature(
            WindowsMembershipFeature.RecordingSingle,
            "pro/access_required"))
        {
            return;
        }
        // These closures capture the current admission state. Calling them later reports whether
        // membership or LUT output changed during the awaits that follow.
        var membershipStillCurrent = CaptureMembershipAdmission(
            WindowsMembershipFeature.RecordingSingle);
        var lutOutputStillCurrent = CaptureLutOutputAdmission();
            reservation = await ReserveCreationAsync(
                WindowsMembershipFeature.RecordingSingle,
                CreationReservationKind.Workstation);
        // Re-checked after the reservation await. A null reservation passes the CanAdmit test,
        // while an explicit false cancels the start.
        if (!membershipStillCurrent() || !lutOutputStillCurrent() ||
            reservation?.CanAdmit == false ||
            _isDeviceSwitching ||
            Volatile.Read(ref _captureOutputAdmissionClosed) != 0 ||
            !capturePublication.IsCurrent)
        {
            throw new OperationCanceledException("Recording admission changed");
        }
        // Stored before the service starts, so a concurrent start sees a held reservation and
        // returns early.
        _singleRecordingReservation = reservation;
            await _recordingService.StartAsync(
                Settings,
                capturePublication);
        // Conditions can change during the service start as well; the recording is stopped before
        // the cancellation is thrown.
        if (!membershipStillCurrent() || !lutOutputStillCurrent() ||
            reservation?.CanAdmit == false ||
            _isDeviceSwitching ||
            Volatile.Read(ref _captureOutputAdmissionClosed) != 0 ||
            !capturePublication.IsCurrent)
        {
            await _recordingService.StopAsync();
            throw new OperationCanceledException("Recording admission changed");
        }
        // Ownership of the reservation has moved to _singleRecordingReservation. Clearing the
        // local keeps the finally block from releasing it, and StopRecordingAsync releases it
        // instead.
        reservation = null;

        // The UI state is published only if the capture session is still current; otherwise the
        // started recording is stopped.
        if (!capturePublication.TryPublish(() =>
        {
            IsRecording = true;
            OnPropertyChanged(nameof(IsRecording));
        }))
        {
            await _recordingService.StopAsync();
            throw new OperationCanceledException(
                "Capture publication changed before recording UI publication.");
        }
        ShowToast(L10n.L("toast/recording_started"));
        }
        catch (Exception ex)
        {
            // Every failed start resets the UI flag. The entitlement reconcile is not awaited, and
            // it receives the media finalization completion.
            IsRecording = false;
            ReconcileLutEntitlementAtBoundaryAsync(_recordingService.MediaFinalizationCompletion);
            // The gate is entered again because the transition taken in the try block was already
            // disposed when the exception left it.
            using (await _lutOutputTransitionGate.EnterAsync())
                await ReconcileLutPreviewAfterOutputUnderGateAsync();
            if (ex is CreationReservationException quotaFailure)
            {
                Logger.Log("VM", $"Recording admission refused: {quotaFailure.Code}");
                // CREATION_LIMIT_REACHED and QUOTA_BUSY map to the busy message. Any other code
                // maps to the unavailable message, and no error is logged or reported.
                ShowToast(L10n.L(quotaFailure.Code is
                    "CREATION_LIMIT_REACHED" or "QUOTA_BUSY"
                        ? "windows/tiers/quota_busy"
                        : "windows/tiers/quota_unavailable"));
                return;
            }
            // Cancellations come from the admission checks above and end silently, with no toast
            // or report.
            if (ex is not OperationCanceledException)
            {
                Logger.Error("VM", ex, "StartRecording failed");
                // A failure inside the error reporter is swallowed so the user still gets the
                // failure toast.
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                ShowToast(L10n.L("error/recording_start_failed", ex.Message));
            }
        }
        finally
        {
            // Releases only a reservation still owned locally, that is, one taken but never handed
            // over.
            if (reservation != null)
                ReleaseSingleRecordingReservationAsync(
                    reservation,
                    _recordingService.MediaFinalizationCompletion);
        }
    }

    // The watermark is applied before the saved-file toast is shown.
    private async Task StopRecordingAsync()
    {
        string? filePath = null;
        try
        {
            { using var transition = await _lutOutputTransitionGate.EnterAsync();
            filePath = await _recordingService.StopAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "StopRecording failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            ShowToast(ex.Message);
        }
        finally
        {
            using (await _lutOutputTransitionGate.EnterAsync())
            {
                // State is read back from the service rather than assumed false, because a failed
                // stop may leave recording active.
                IsRecording = _recordingService.IsRecording;
                IsRecordingPaused = IsRecording && _recordingService.IsPaused;
                // Read once, so the preview reconcile, entitlement reconcile and reservation
                // release all use the same completion.
                var mediaCompletion = _recordingService.MediaFinalizationCompletion;
                await ReconcileLutPreviewAfterOutputUnderGateAsync();
                ReconcileLutEntitlementAtBoundaryAsync(mediaCompletion);
                // The reservation is released only when the service confirms it has stopped. If
                // recording continues, it stays held.
                if (!_recordingService.IsRecording)
                {
                    var reservation = Volatile.Read(ref _singleRecordingReservation);
                    if (reservation != null)
                        ReleaseSingleRecordingReservationAsync(
                            reservation,
                            mediaCompletion);
                }
            }
        }

        // An exception or an empty result leaves no path. The toast then depends on
        // LastStopFailed.
        if (!string.IsNullOrEmpty(filePath))
        {
            // The watermark service returns the path that is shown, which replaces the original.
            if (!IsWatermarkRemovalUnlocked)
                filePath = await _watermarkService.ApplyWatermarkAsync(filePath);

            ShowToast(L10n.L("toast/recording_saved_file", System.IO.Path.GetFileName(filePath)), filePath);
        }
        else
        {
            ShowToast(L10n.L(
                _recordingService.LastStopFailed
                    ? "toast/recording_unfinalized"
                    : "toast/recording_stopped"));
        }
    }

    [RelayCommand]
    private async Task TogglePauseAsync()
    {
        // Pause is available only for plain single recording, not in director mode or while the
        // Studio program is recording.
        if (IsDirectorMode || StudioProgramHasRecording)
        {
            ShowToast(L10n.L("windows/director/single_view_only"));
            return;
        }
        await _recordingService.TogglePauseAsync();
        // The paused state is taken from the service after the toggle rather than inverted
        // locally.
        IsRecordingPaused = _recordingService.IsPaused;
        ShowToast(IsRecordingPaused ? L10n.L("toast/paused") : L10n.L("toast/resumed"));
    }

    [RelayCommand]
    private async Task TakeScreenshotAsync()
    {
        if (IsDirectorMode)
        {
            ShowToast(L10n.L("windows/director/screenshot_unavailable"));
            return;
        }
        // Screenshots require an active capture; without one the command does nothing.
        if (!IsCapturing) return;

        // Telemetry calls are not awaited, so reporting never delays or fails the screenshot.
        _ = TelemetryService.ReportFeatureActionAsync("screenshot", "triggered");
        var deviceName = SelectedVideoDevice?.Name ?? "Capture";
        // The directory is derived from the configured screenshot folder and the date-organization
        // toggle at the moment of the shot.
        var outputDirectory = MediaFolderStorage.OutputDirectory(
            Settings.ScreenshotDirectory,
            OrganizeMediaByDate);
        string? path;
        // The gate covers only the frame capture. Watermarking runs after the gate is released.
        using (await _lutOutputTransitionGate.EnterAsync())
            path = await _screenshotService.TakeScreenshotAsync(
                outputDirectory,
                deviceName);
        // A null path means the capture failed; it is reported to telemetry without any toast.
        if (path != null)
        {
            if (!IsWatermarkRemovalUnlocked)
                path = await _watermarkService.ApplyImageWatermarkAsync(path);
            ShowToast(L10n.L("toast/screenshot_saved") + ": " + System.IO.Path.GetFileName(path), path);
            _ = TelemetryService.ReportFeatureActionAsync("screenshot", "completed", resultCode: "success");
        }
        else
        {
            _ = TelemetryService.ReportFeatureActionAsync("screenshot", "failed", resultCode: "error");
        }
    }

    [RelayCommand]
    private void ToggleGameMode()
    {
        // Any pending nudge is cancelled in both directions. Neither entering nor leaving game
        // mode starts a new nudge countdown.
        _fullscreenNudgeTimer?.Stop();
        ShowFullscreenNudge = false;
        IsGameMode = !IsGameMode;
        if (IsGameMode)
        {
            // Enter fullscreen
            App.MainWindow?.EnterFullScreen();
            // Resume timer when re-entering game mode
            _gameTimer.Start();
            IsGameTimerRunning = true;
        }
        else
        {
            // Exit fullscreen
            App.MainWindow?.ExitFullScreen();
            // Leaving game mode stops the game timer and clears its running flag.
            _gameTimer.Stop();
            IsGameTimerRunning = false;
        }
    }


    [RelayCommand]
    private void ToggleMute()
    {
        _audioService.ToggleMute();
        // The UI flag is read back from the audio service after the toggle instead of being
        // flipped locally.
        IsAudioMuted = _audioService.IsMuted;
        // Live update the Studio Preview Speaker button.
        StudioWindow.UpdateLocalMonitor(this);

        // Also update the native mute state.
        try { CaptureCore.cc_set_muted(IsAudioMuted ? 1 : 0); Logger.Log("VM", $"cc_set_muted({(IsAudioMuted ? 1 : 0)}) [UI mute={IsAudioMuted}]"); }
        catch (Exception ex) { Logger.Error("VM", ex, "cc_set_muted failed"); }
    }
}
