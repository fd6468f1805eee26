using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
using System.Net.Http;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;

namespace SelvoNor.ViewModels;

/// <summary>
/// Main application ViewModel — manages devices, capture, recording, and playback state.
/// </summary>

public partial class MainViewModel
{

    public async Task TriggerInAppUpdateAsync(bool force = false)
    {
        // Store builds never run the direct installer; they only open the Store page.
        if (CoreLogic.DistributionChannel.IsStore)
        {
            Helpers.Logger.Log("InAppUpdater", "Store channel requested update — opening Microsoft Store instead of direct EXE updater");
            var opened = await CoreLogic.DistributionChannel.OpenStorePageAsync();
            ShowToast(opened ? Helpers.L10n.L("toast/store_update_opened") : Helpers.L10n.L("update/store_check"));
            return;
        }

        try
        {
            using var http = new HttpClient();
            // Bounds the version check to 10 seconds; a timeout goes to the catch block and its
            // browser fallback.
            http.Timeout = TimeSpan.FromSeconds(10);
            http.DefaultRequestHeaders.UserAgent.ParseAdd("SelvoNor/InAppUpdater");
            string json = await http.GetStringAsync(
                "https://updates.example/api/version?platform=windows");

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // A missing or null version becomes "0.0.0", so an incomplete response never looks
            // newer than the running build.
            string latest = root.TryGetProperty("latest", out var l) ? l.GetString() ?? "0.0.0" : "0.0.0";
            string minimum = root.TryGetProperty("minimum", out var m) ? m.GetString() ?? "0.0.0" : "0.0.0";
            string updateUrl = root.TryGetProperty("url", out var url) ? url.GetString() ?? "" : "";
            // Falls back to the "url" field, which may itself be empty; empty is replaced by the
            // default page further down.
            string downloadPageUrl = root.TryGetProperty("download_page_url", out var dpage) ? dpage.GetString() ?? updateUrl : updateUrl;
            var artifact = GetWindowsUpdateArtifact(root, updateUrl);
            string installerUrl = artifact.InstallerUrl;
            string installerSha256 = artifact.Sha256;
            long installerSize = artifact.Size;

            UpdateReleaseNotes = GetLocalizedReleaseNotes(root);
            UpdateSha256 = installerSha256;
            UpdateSize = installerSize;

            string current = Helpers.AppVersion.Current;

            // If either version cannot be parsed, the user is told there is no update rather than
            // being shown an error.
            if (!Version.TryParse(current, out var currentVer)
                || !Version.TryParse(latest, out var latestVer))
            {
                ShowToast(Helpers.L10n.L("toast/check_update_no_update"));
                Helpers.Logger.Log("InAppUpdater", $"Already up-to-date: current={current} latest={latest}");
                return;
            }


            bool minOk = Version.TryParse(minimum, out var minVer);
            // Checked before the up-to-date test so a forced-update dialog stays up even if the
            // recheck reports the build as current.
            if (UpdatePackageValidator.MustKeepForcedUpdateBlocked(force, currentVer, minOk ? minVer : null))
            {
                Helpers.Logger.Log("InAppUpdater", $"Force-update state changed on recheck; preserving fail-closed dialog. current={current} minimum={minimum} latest={latest}");
                var forceXamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
                if (forceXamlRoot != null)
                {
                    // Uses the stored UpdateUrl and UpdateMessage from the earlier check, not
                    // values from this response.
                    await SelvoNor.Views.ForceUpdateDialog.ShowForceUpdate(
                        forceXamlRoot,
                        string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl,
                        UpdateMessage,
                        UpdateReleaseNotes);
                }
                return;
            }

            if (currentVer >= latestVer)
            {
                ShowToast(Helpers.L10n.L("toast/check_update_no_update"));
                Helpers.Logger.Log("InAppUpdater", $"Already up-to-date: current={current} latest={latest}");
                return;
            }

            // The installer is used only when its URL, SHA-256 and size are all present; otherwise
            // the download page is used.
            if (!UpdatePackageValidator.IsComplete(installerUrl, installerSha256, installerSize))
            {
                Helpers.Logger.Log("InAppUpdater", "Update package metadata incomplete, fallback to browser");
                string fallbackUrl = string.IsNullOrWhiteSpace(downloadPageUrl) ? "https://updates.example/download" : downloadPageUrl;
                var fallbackXamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
                // For a forced update the blocking dialog is shown instead of just opening the
                // browser.
                if (force && fallbackXamlRoot != null)
                {
                    await SelvoNor.Views.ForceUpdateDialog.ShowForceUpdate(
                        fallbackXamlRoot, fallbackUrl, GetLocalizedMessage(root), UpdateReleaseNotes);
                }
                else if (Uri.TryCreate(fallbackUrl, UriKind.Absolute, out _) && await TryOpenUpdatePageAsync(new Uri(fallbackUrl)))
                {
                    ShowToast(Helpers.L10n.L("toast/update_fallback_browser"));
                }
                else if (!Uri.TryCreate(fallbackUrl, UriKind.Absolute, out _))
                {
                    ShowToast(Helpers.L10n.L("update/open_page_failed"));
                }
                return;
            }

            var xamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
            // No window means no dialog can be hosted, so the update is silently skipped.
            if (xamlRoot is null) return;

            string downloadUrl = string.IsNullOrWhiteSpace(downloadPageUrl) ? "https://updates.example/download" : downloadPageUrl;

            var dialog = new SelvoNor.Views.UpdateProgressDialog(
                installerUrl,
                installerSha256,
                installerSize,
                latest,
                downloadUrl,
                force,
                UpdateReleaseNotes)
            {
                XamlRoot = xamlRoot
            };

            await Helpers.DialogHelper.ShowAsync(dialog);
        }
        catch (Exception ex)
        {
            Helpers.Logger.Log("InAppUpdater", $"TriggerInAppUpdateAsync failed: {ex.Message}");
            // Uses the UpdateUrl stored before this call; values parsed in the try block may be
            // unset when the failure happened.
            string fallback = string.IsNullOrWhiteSpace(UpdateUrl) ? "https://updates.example/download" : UpdateUrl;
            var xamlRoot = SelvoNor.App.MainWindow?.Content.XamlRoot;
            if (force && xamlRoot is not null)
            {
                await SelvoNor.Views.ForceUpdateDialog.ShowForceUpdate(
                    xamlRoot, fallback, UpdateMessage, UpdateReleaseNotes);
            }
            else if (Uri.TryCreate(fallback, UriKind.Absolute, out _) && await TryOpenUpdatePageAsync(new Uri(fallback)))
            {
                ShowToast(Helpers.L10n.L("toast/update_fallback_browser"));
            }
            else if (!Uri.TryCreate(fallback, UriKind.Absolute, out _))
            {
                ShowToast(Helpers.L10n.L("update/open_page_failed"));
            }
        }
    }
}


public partial class MainViewModel
{

    private async Task ReleaseSingleRecordingReservationForShutdownAsync(
        CreationReservation owner)
    {
        var release = ReleaseSingleRecordingReservationAsync(
            owner,
            _recordingService.MediaFinalizationCompletion);
        try
        {
            // Shutdown waits at most 3 seconds for finalization. On timeout the release keeps
            // running in the background and still disposes the owner when finalization ends.
            await release.WaitAsync(TimeSpan.FromSeconds(3));
        }
        catch (TimeoutException)
        {
            Helpers.Logger.Log("VM",
                "Recording finalization still owns its reservation after shutdown deadline");
        }
    }

    private async Task CompleteDisposeAsync(TaskCompletionSource completion)
    {
        try
        {
            await DisposeCoreAsync().ConfigureAwait(false);
            completion.TrySetResult();
        }
        catch (OperationCanceledException cancelled)
        {
            completion.TrySetCanceled(cancelled.CancellationToken);
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
        }
    }

    private async Task DisposeCoreAsync()
    {
        // Each step catches and records its own failure so one broken owner never stops later
        // steps; all failures are thrown together at the end.
        var failures = new List<Exception>();
        void Try(Action step, string name)
        {
            try { step(); }
            catch (Exception ex) { failures.Add(ex); Helpers.Logger.Error("VM", ex, $"{name} shutdown failed"); }
        }
        async ValueTask<bool> Await(Func<Task> step, string name)
        {
            try
            {
                await step().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                failures.Add(ex);
                Helpers.Logger.Error("VM", ex, $"{name} shutdown failed");
                return false;
            }
        }

        Try(CancelWebStoreReturn, "web store return");
        // Set before the user-data events are unhooked below.
        _userDataDisposed = true;
        Try(() => { EntitlementService.Instance.MotionRenderWarning -= OnMotionRenderWarningChanged; }, "motion settings event");
        Try(() => { EntitlementService.Instance.EffectiveProfileChanged -= OnEffectiveProfileChanged; }, "profile event");
        Try(() => { EntitlementService.Instance.UserDataChanged -= OnUserDataChanged; }, "user data event");
        Try(() => { EntitlementService.Instance.EntitlementChanged -= OnEntitlementChanged; }, "entitlement event");
        Try(() => _deviceWatcher.DevicesChanged -= OnDevicesChanged, "device watcher event");
        Try(() => _captureService.CaptureStateChanged -= OnCaptureStateChanged, "capture state event");
        Try(() => _captureService.NewFrameReceived -= OnNewFrame, "capture frame event");
        Try(() => _captureService.FrameCaptured -= OnFrameForHighlight, "highlight frame event");
        Try(() => _captureService.CaptureError -= OnCaptureError, "capture error event");
        Try(() => _captureService.AudioSilenceDetected -= OnAudioSilenceDetected, "native silence event");
        Try(() => _captureService.AudioReboot -= OnAudioReboot, "audio reboot event");
        Try(() => _captureService.SourceSilenceDetected -= OnSourceSilenceDetected, "source silence event");
        Try(() => _captureService.MfAudioStateChanged -= OnMfAudioStateChanged, "MF audio event");
        Try(() => _captureService.PhoneSourceChanged -= OnPhoneSourceChanged, "phone source event");
        Try(() => _recordingService.RecordingChanged -= OnRecordingChanged, "recording event");
        Try(() => _recordingService.ReplaySaved -= OnReplaySavedAsync, "replay event");
        Try(() => _captureService.AudioLevelChanged -= OnAudioLevelChanged, "audio level event");
        Try(() => _captureService.CaptureAudioStalled -= OnCaptureAudioStalled, "managed audio stall event");
        Try(() => _captureService.RenderingWarningChanged -= OnRenderingWarningChanged, "render warning event");
        Try(() => _captureService.ZeroAudioContinuityLost -= OnZeroAudioContinuityLost, "zero audio event");
        Try(() => _captureService.CapturedAudioFrame -= OnCapturedAudioFrame, "captured audio event");
        Try(() => _highlightDetection.HighlightTriggered -= OnHighlightTriggeredAsync, "highlight event");
        Try(() => _gameTimer.TimerChanged -= OnTimerChanged, "game timer event");
        Try(() => _systemMonitor.AccessTokenChanged -= OnAccessTokenChanged, "access token event");
        Try(() => _signalSleep.HwndReceived -= OnHwndReceived, "sleep event");
        Try(() => _signalSleep.DegradeReceived -= OnDegradeReceived, "degrade event");
        Try(() => _signalSleep.FrameWatchdogReceived -= OnFrameWatchdog, "frame watchdog event");
        Try(() => _statusTimer.Tick -= OnStatusTick, "status timer event");
        Try(() => _bugReportAsyncRunner.Client.AccessToken = null, "desktop link access provider");
        Try(DisposePortraitBeauty, "portrait beauty");
        Try(_statusTimer.Stop, "status timer");
        Try(() => { if (_fullscreenNudgeTimer is not null) { _fullscreenNudgeTimer.Tick -= OnFullscreenNudgeTick; _fullscreenNudgeTimer.Stop(); } }, "fullscreen nudge timer");
        Try(() => { if (_toastTimer is not null) { _toastTimer.Tick -= OnToastTimerTick; _toastTimer.Stop(); } }, "toast timer");
        Try(CancelCapturePromptDialog, "capture-card prompt");
        Try(CancelPlannedStartup, "planned startup fallback");
        Try(() => _highlightExtensionCts?.Cancel(), "highlight extension");
        Try(() => _profileRequest?.Cancel(), "profile request");
        Try(InvalidateMembershipRequests, "membership requests");
        Task userDataDispose = Task.CompletedTask;
        // Only started here; it is observed later and the transport is disposed after it, so user
        // data can wind down while the output owners stop.
        Try(() => userDataDispose = EntitlementService.Instance.ShutdownUserDataAsync(), "user data shutdown start");

        // Resume owns a recorder and decoder whose completion callbacks post to this
        // DispatcherQueue. Stop and join it before tearing the queue/native objects.
        bool recordingStopped = await Await(() => _recordingService.DisposeAsync().AsTask(), "recording service");
        // Recording and replay are awaited before capture/audio, which feed them, are touched.
        bool replayStopped = await Await(() => _replayService.DisposeAsync().AsTask(), "instant replay");
        bool outputOwnersStopped = recordingStopped && replayStopped;
        // The reservation is released only after both output owners stopped; otherwise
        // finalization may still be using it.
        if (outputOwnersStopped && Volatile.Read(ref _singleRecordingReservation) is { } recordingOwner)
            await Await(() => ReleaseSingleRecordingReservationForShutdownAsync(recordingOwner), "recording reservation");

        Try(_deviceWatcher.Dispose, "device watcher");
        // Capture, phone and audio owners are kept alive unless output shutdown settled, since a
        // still-running recorder may depend on them.
        if (outputOwnersStopped)
        {
            // The capture service and audio service are disposed only after the phone source
            // settled.
            if (await Await(_captureService.DisposePhoneSourceAsync, "phone source"))
            {
                Try(_captureService.Dispose, "capture service");
                await Await(() => AudioCaptureService.Instance.DisposeAsync().AsTask(), "audio service");
            }
            else Helpers.Logger.Log("VM", "Capture/audio owners retained because phone source shutdown did not settle");
        }
        else Helpers.Logger.Log("VM", "Capture/audio/phone owners retained because output shutdown did not settle");
        Try(_highlightDetection.Dispose, "highlight detection");
        Try(_gameTimer.Dispose, "game timer");
        Try(_systemMonitor.Dispose, "system monitor");
        Try(_signalSleep.Dispose, "signal sleep");
        ObserveDisposeTask(userDataDispose);
        // A user-data timeout covers only the caller's wait. Reservation/replay
        // finalization may still be observing its start operations, so their
        // single owned transport must survive until that deterministic join.
        if (_userDataTransport.IsValueCreated)
        {
            // The transport is disposed after the user-data shutdown finishes, even if that
            // shutdown fails or is cancelled.
            ObserveDisposeTask(DisposeUserDataTransportAfterCoordinatorAsync(
                userDataDispose, _userDataTransport.Value));
        }
        // Thrown only after every step was tried; CompleteDisposeAsync turns it into the dispose
        // task's fault.
        if (failures.Count > 0) throw new AggregateException("One or more shutdown components failed.", failures);
    }

    private static void ObserveDisposeTask(Task task)
    {
        // Tasks already completed successfully need no observer; any other task gets one so its
        // fault is logged, not left unobserved.
        if (task.IsCompletedSuccessfully) return;
        _ = ObserveDisposeTaskCoreAsync(task);
    }

    private static async Task DisposeUserDataTransportAfterCoordinatorAsync(
        Task coordinatorDispose,
        UserDataHttpTransport transport)
    {
        try
        {
            await coordinatorDispose.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "User data coordinator background shutdown failed");
        }
        finally
        {
            try { transport.Dispose(); }
            catch (Exception ex) { Helpers.Logger.Error("VM", ex, "User data transport shutdown failed"); }
        }
    }

    private static async Task ObserveDisposeTaskCoreAsync(Task task)
    {
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Helpers.Logger.Error("VM", ex, "Asynchronous shutdown failed"); }
    }
}


public partial class MainViewModel
{
    /// <summary>
    /// Decide which exact resolution to hand to cc_start_capture. Priority order:
    ///   1. Previous USB path in the 7-day safe-mode loop breaker → temporarily
    ///      shelve Loose-frame liveness and use the legacy baseline (prevents an
    ///      infinite probe→crash emergency loop).
    ///   2. Device-default opt-in disabled, or no formats enumerated →
    ///      generic USB-UVC baseline. Device-specific probing is disabled.
    ///   3. Device-default opt-in ON → 0×0 Preferred + mark probe + arming the
    ///      first-frame watchdog (which falls back to legacy if TryGetNextFrame
    ///      stays null for FirstFrameWatchdogMs).
    /// </summary>
    public static Models.MediaFormat ResolveStartupFormat
        (IReadOnlyList<Models.MediaFormat> available,
         string? devicePath,
         string? deviceName)
    {
        bool deviceDefaultOn = Helpers.AppSettings.Instance.Get<bool>(
            DeviceDefaultModeFlag, false);
        bool safeModeActive = CaptureService.IsSafeModeActive(devicePath, deviceName);

        // Any of the three conditions selects the generic baseline; the log reason reports the
        // first match in this order.
        if (!deviceDefaultOn || safeModeActive || available.Count == 0)
        {
            // Generic UVC default must go through the same immutable device identity
            // snapshot as startup/retry. Do not put the policy choice inline: WHOLE
            // catalog identity remains explicit in every startup/watchdog path.
            var generic = CoreLogic.CaptureDeviceIdentityPolicy.Resolve(devicePath);
            Models.MediaFormat pick = PickLegacyFallback(available, generic);
            // The reason is only logged; the chosen format is the same for all three cases.
            string reason = !deviceDefaultOn ? "device_default_opt_in_off"
                          : safeModeActive   ? "safe_mode_active"
                                             : "no_formats_enumerated";
            Helpers.Logger.Log("VM",
                $"★ Startup format = GENERIC_UVC_BASELINE {pick.DisplayResolution} " +
                $"@ {pick.MaxFrameRate:F2}fps subtype={pick.PixelFormat} " +
                $"realCap={available.Contains(pick)} (reason={reason}, device='{deviceName}')");
            return pick;
        }

        // Recorded before returning the device default so a crash during this probe can switch the
        // device to safe mode on the next start.
        CaptureService.MarkProbeAttempt(devicePath, deviceName);
        Helpers.Logger.Log("VM",
            $"★ Startup format = DEVICE-DEFAULT (OBS Preferred equivalent, OPT-IN) for device='{deviceName}' " +
            $"path='{devicePath}' — passing 0x0@0 to cc_start_capture; first-frame watchdog armed for {FirstFrameWatchdogMs}ms");
        // A 0x0 format asks the driver for its own default.
        return Models.MediaFormat.UseDeviceDefault();
    }

    /// <summary>
    /// Pick a real native format for the Safe Mode fallback (post-watchdog).
    /// Uses the generic UVC baseline policy, else 1920×1080@60fps.
    /// </summary>
    private static Models.MediaFormat PickLegacyFallback(
        IReadOnlyList<Models.MediaFormat> available,
        CaptureUsbIdentity identity)
    {
        // With nothing enumerated, 1920x1080 at a fixed 60 fps is used and no policy lookup is
        // made.
        if (available.Count == 0)
            return new Models.MediaFormat { Width = 1920, Height = 1080, MaxFrameRate = 60.0, MinFrameRate = 60.0 };

        var baseline = GenericUvcBaselinePolicy.SelectForDevice(available, identity);
        // The policy may find no match in the list; the same 1920x1080@60 default is used then.
        return baseline ?? new Models.MediaFormat
        {
            Width = 1920,
            Height = 1080,
            MaxFrameRate = 60.0,
            MinFrameRate = 60.0,
        };
    }

    /// <summary>
    /// Vendor and product id default to 0 when the caller has no USB identity.
    /// </summary>
    private static Models.MediaFormat PickLegacyFallback(
        IReadOnlyList<Models.MediaFormat> available,
        int vendorId = 0,
        int productId = 0)
    {
        if (available.Count == 0)
            return new Models.MediaFormat { Width = 1920, Height = 1080, MaxFrameRate = 60.0, MinFrameRate = 60.0 };

        var baseline = GenericUvcBaselinePolicy.SelectForDevice(available, vendorId, productId);
        return baseline ?? new Models.MediaFormat
        {
            Width = 1920,
            Height = 1080,
            MaxFrameRate = 60.0,
            MinFrameRate = 60.0,
        };
    }

    private void WarnIfObsConflict()
    {
        try
        {
            var obsLabel = Helpers.ObsConflictDetector.GetRunningObsProcessLabel();
            if (obsLabel is null)
            {
                // The warning is cleared only when it is showing, so no UI work is queued while no
                // OBS process runs.
                if (IsObsConflictWarningVisible)
                {
                    try
                    {
                        // Property changes go through the window's DispatcherQueue because this
                        // may run off the UI thread; no window means nothing is queued.
                        App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                        {
                            IsObsConflictWarningVisible = false;
                        });
                    }
                    catch (Exception ex2)
                    {
                        Helpers.Logger.Error("VM", ex2, "Clear ObsConflict InfoBar (non-fatal)");
                    }
                }
                return;
            }

            Helpers.Logger.Log("VM", $"★ OBS detected at device selection — {obsLabel}; surfacing persistent InfoBar");

            try
            {
                App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                {
                    // obsLabel is captured, so the message shows the process found at this check.
                    ObsConflictWarningMessage = Helpers.L10n.L("infobar/obs_conflict/body", obsLabel);
                    IsObsConflictWarningVisible = true;
                });
            }
            catch (Exception ex1)
            {
                Helpers.Logger.Error("VM", ex1, "Show ObsConflict InfoBar (non-fatal)");
            }
        }
        catch (Exception ex)
        {
            // Detection faults are logged only; device selection goes on regardless.
            Helpers.Logger.Error("VM", ex, "WarnIfObsConflict (non-fatal)");
        }
    }

    private void ApplyRecordingResolutionSmartDefault()
    {
        try
        {
            int captureWidth = _captureService.CurrentWidth;
            int captureHeight = _captureService.CurrentHeight;

            var rec = Helpers.RecommendRecordingResolution.Recommend(captureWidth, captureHeight);
            if (rec is null) return;
            int recommendIndex = rec.Value;

            // A choice the user made is never overridden; the recommendation is only logged.
            if (Helpers.RecommendRecordingResolution.UserHasChosen())
            {
                Helpers.Logger.Log("VM", $"Recording-resolution recommendation skipped (user already chose " +
                                         $"index={Settings.ResolutionLimit}); recommendation would have been " +
                                         $"{Helpers.ResolutionLimiter.LabelForIndex(recommendIndex)} for {captureWidth}x{captureHeight}");
                return;
            }

            if (recommendIndex == Settings.ResolutionLimit) return;

            // Only index 0 is applied automatically; any other recommendation leaves the setting
            // unchanged.
            if (recommendIndex != 0) return;

            Helpers.Logger.Log("VM", $"★ Auto-recommending recording resolution Native (capture is {captureWidth}x{captureHeight} > 1080p)");
            // Goes through the command so the change follows the same path as a user pick.
            UpdateRecordingResolutionCommand.Execute(recommendIndex);

            // The toast may be suppressed even though the setting was changed.
            if (Helpers.RecommendRecordingResolution.ShouldShowAutoNativeToast())
            {
                try
                {
                    App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                    {
                        ShowToast(Helpers.L10n.L("toast/recording_auto_native"));
                    });
                }
                catch (Exception ex1)
                {
                    Helpers.Logger.Error("VM", ex1, "ShowToast recording_auto_native");
                }
            }
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "ApplyRecordingResolutionSmartDefault (non-fatal)");
        }
    }

    internal string DiagnosticAppSessionId => DiagnosticAppSession;
}
