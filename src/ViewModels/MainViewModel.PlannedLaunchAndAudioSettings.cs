/*
 * Verifies a capture launch that was planned before a restart and reacts to the outcome. The
 * claimed context must match the device and request; for a positive tier, 4K delivery is checked
 * by a first-frame watchdog and a timed FPS sample. The device is then validated afresh and the
 * durable intent is completed. The outcome is left in a field, keyed by device path and
 * generation, which TryConsumePlannedOuterValidationResult takes exactly once. On failure, a
 * first-hop 4K attempt stages a 1080 rollback intent and asks for a restart; otherwise the code
 * falls to manual recovery. The rest of the file loads pro audio settings into the native core and
 * lists output devices and pixel subtypes. It also reports account restore failures, suggests a
 * source switch, and builds Director admission closures.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.CoreLogic;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Windows.Input;
using SelvoNor.Services;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Studio;
using System.Threading.Channels;
namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Proceeds only when the active planned-launch context holds this exact device instance and
    /// the same request id. Every failure path goes through FailClaimedPlannedCaptureLaunchAsync.
    /// The finally block always publishes a result for the outer waiter, including after an
    /// exception.
    /// </summary>
    private async Task VerifyPlannedCaptureLaunchAsync(
        CaptureDevice device,
        PlannedCaptureLaunchClaim claim,
        Guid watchdogAttemptId,
        long previousGeneration)
    {
        // The field is read once, so every later check in this method uses the same context even
        // if the field is reassigned during an await.
        PlannedCaptureLaunchContext? context = _activePlannedCaptureLaunch;
        // With no matching context, there is nothing to fail or roll back. The request is
        // completed in the store so it does not stay claimed, and a failed result is published for
        // the waiting caller.
        if (context == null || !ReferenceEquals(context.Device, device) ||
            !string.Equals(context.Claim.RequestId, claim.RequestId, StringComparison.Ordinal))
        {
            Logger.Log("PlannedLaunch", $"claimed context missing request={claim.RequestId}; refusing capture start");
            CancelPlannedStartupExpiryFallback("claimed-context-missing");
            _plannedCaptureLaunchStore.Complete(claim.RequestId);
            // The early return skips the try/finally below, so the result has to be published
            // here. TryConsumePlannedOuterValidationResult matches it on device path and previous
            // generation.
            _plannedOuterValidationResult = new PlannedOuterValidationResult(device.DevicePath ?? string.Empty, previousGeneration, false);
            return;
        }
        // Read in the finally block; it turns true only after the intent is completed and the
        // verified state is marked.
        bool succeeded = false;
        try
        {
            // A positive tier asks for 4K delivery checks. Tier 0 skips straight to device
            // validation and ends in MarkPlanned1080Restored.
            if (claim.TargetTier > 0)
            {
                CaptureService.FirstFrameWatchdogOutcome watchdog = await _captureService
                    .Watch4kFirstFrameAsync(watchdogAttemptId)
                    .ConfigureAwait(true);
                if (watchdog.Result != CaptureService.FirstFrameWatchdogResult.Success)
                {
                    // An ActualNot4k result gives a reason built from the last delivered frame
                    // size. Any other non-success result becomes "first_frame_" plus the
                    // lower-cased enum name.
                    string reason = watchdog.Result == CaptureService.FirstFrameWatchdogResult.ActualNot4k
                        ? FourKDeliveredFrameClassifier.ActualNotFourKReason(watchdog.LastFrameWidth, watchdog.LastFrameHeight)
                        : "first_frame_" + watchdog.Result.ToString().ToLowerInvariant();
                    await FailClaimedPlannedCaptureLaunchAsync(context, reason).ConfigureAwait(true);
                    return;
                }

                // The FPS sampling below is only meaningful on the native backend, so a non-native
                // session fails before any waiting.
                if (!_captureService.IsNativeCoreActive)
                {
                    await FailClaimedPlannedCaptureLaunchAsync(context, "backend_not_native").ConfigureAwait(true);
                    return;
                }

                // A 2 s settle, then 8 samples taken 500 ms apart, so delivery is judged over
                // about 6 s after the first frame.
                await Task.Delay(2000).ConfigureAwait(true);
                var samples = new List<double>(8);
                for (int sampleIndex = 0; sampleIndex < 8; sampleIndex++)
                {
                    // Before each sample, the selected device, the capturing state and the
                    // service's device identity must all still match. Otherwise the reason records
                    // which sample index found the change, e.g. session_changed_at_sample_3.
                    if (!IsSameSelectedVideoDevice(device) ||
                        !_captureService.IsCapturing ||
                        !string.Equals(_captureService.CurrentDeviceIdentity, device.DevicePath, StringComparison.OrdinalIgnoreCase))
                    {
                        await FailClaimedPlannedCaptureLaunchAsync(context, $"session_changed_at_sample_{sampleIndex}").ConfigureAwait(true);
                        return;
                    }
                    samples.Add(_captureService.MeasuredFps);
                    await Task.Delay(500).ConfigureAwait(true);
                }

                // Every sample is judged against the width and height read at this point, not at
                // sampling time.
                int passCount = samples.Count(sample =>
                    FourKDeliveryPolicy.IsHealthy(
                        _captureService.CurrentWidth,
                        _captureService.CurrentHeight,
                        sample,
                        claim.TargetTier));
                // Zero readings are left out of the average. For example, samples
                // 60,60,0,60,60,60,60,60 average 60, not 52.5; with all zeros the average is 0.
                double averageFps = samples.Where(sample => sample > 0.0).DefaultIfEmpty(0.0).Average();
                // Healthy needs at least 6 of the 8 samples passing, plus the average passing,
                // plus the native backend still active. So two bad samples are tolerated but three
                // are not.
                bool health = passCount >= 6 &&
                    FourKDeliveryPolicy.IsHealthy(
                        _captureService.CurrentWidth,
                        _captureService.CurrentHeight,
                        averageFps,
                        claim.TargetTier) &&
                    _captureService.IsNativeCoreActive;
                Logger.Log(
                    "PlannedLaunch",
                    $"verify delivery request={claim.RequestId} tier={claim.TargetTier} " +
                    $"ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight} " +
                    $"avg={averageFps:F1} pass={passCount}/8 native={_captureService.IsNativeCoreActive} " +
                    $"healthy={health}");
                if (!health)
                {
                    // The 52 or 27 appears only in the reason text; the real threshold lives in
                    // FourKDeliveryPolicy. A tier of 60 with an average of 48.3 gives
                    // "delivery_below_52fps:48.3".
                    await FailClaimedPlannedCaptureLaunchAsync(
                        context,
                        $"delivery_below_{(claim.TargetTier >= 60 ? 52 : 27)}fps:{averageFps:F1}")
                        .ConfigureAwait(true);
                    return;
                }
            }

            // For example, tier 0 gives "planned-cold-start-0".
            string acquireReason = $"planned-cold-start-{claim.TargetTier}";
            // This runs for every tier, including after a passing 4K check.
            if (!await ValidateAndPublishPlannedCaptureDeviceAsync(device, acquireReason, previousGeneration)
                .ConfigureAwait(true))
            {
                await FailClaimedPlannedCaptureLaunchAsync(
                    context, "fresh_av_validation_failed").ConfigureAwait(true);
                return;
            }

            if (!IsPlannedTierZeroDeliveryHealthy(device, claim, out string reject))
            {
                await FailClaimedPlannedCaptureLaunchAsync(context, reject).ConfigureAwait(true);
                return;
            }

            // Completing the durable intent comes before marking anything as verified. If the
            // store cannot complete it, the launch counts as failed rather than half-succeeded.
            if (!_plannedCaptureLaunchStore.Complete(claim.RequestId))
            {
                await FailClaimedPlannedCaptureLaunchAsync(context, "intent_complete_failed").ConfigureAwait(true);
                return;
            }
            if (claim.TargetTier > 0)
            {
                // Records the FPS measured at this moment as the verified rate for the claimed
                // format and tier.
                MarkVerifiedFourK(device, claim.Format, claim.TargetTier, _captureService.MeasuredFps, 0, 0, false);
            }
            else
            {
                MarkPlanned1080Restored(claim.Format);
            }
            succeeded = true;
            Logger.Log("PlannedLaunch", $"verify complete request={claim.RequestId} tier={claim.TargetTier} " +
                                        $"generation={_captureService.CaptureSessionGeneration}");
        }
        catch (Exception ex)
        {
            // Any exception, including one from a nested failure path, is logged and turned into a
            // failure whose reason is the exception type name.
            Logger.Error("PlannedLaunch", ex, $"claimed start failed request={claim.RequestId} tier={claim.TargetTier}");
            await FailClaimedPlannedCaptureLaunchAsync(context, "exception:" + ex.GetType().Name).ConfigureAwait(true);
        }
        finally
        {
            // Publish before tearing down the launch context (the outer await reads it after its capture-gate
            // wait). Success cancels the timeout fallback and clears the context; failure leaves both untouched
            // for FailClaimedPlannedCaptureLaunchAsync, which has already run and reverted the flags.
            _plannedOuterValidationResult = new PlannedOuterValidationResult(
                device.DevicePath ?? string.Empty, previousGeneration, succeeded);
            if (succeeded)
            {
                CancelPlannedStartupExpiryFallback("verified");
                _activePlannedCaptureLaunch = null;
                _plannedStartupRequest = null;
                SetSwitchingTo4k(false);
            }
        }
    }

    /// <summary>
    /// Records the reason and completes the failed intent. Only a 4K attempt on hop 0 stages a
    /// rollback intent (tier 0, hop 1) and asks the restart coordinator to relaunch. Once that
    /// handoff succeeds it returns at once, leaving the launch context and flags for the relaunch.
    /// Otherwise it clears the planned-launch state, marks the device disconnected and shows a
    /// manual-recovery toast.
    /// </summary>
    private async Task FailClaimedPlannedCaptureLaunchAsync(PlannedCaptureLaunchContext context, string reason)
    {
        Logger.Log(
            "PlannedLaunch",
            $"verify failed request={context.Claim.RequestId} tier={context.Claim.TargetTier} " +
            $"hop={context.Request.HopCount} reason='{reason}'");
        FourKFallbackReason = reason;
        // The return value is only logged; failure goes on regardless of whether the completion
        // was durable.
        bool oldCompleted = _plannedCaptureLaunchStore.Complete(context.Claim.RequestId);
        Logger.Log(
            "PlannedLaunch",
            $"failed intent complete request={context.Claim.RequestId} durable={oldCompleted}");
        // A rollback launch carries hop 1, so if it fails too it comes here and skips straight to
        // manual recovery instead of staging another restart.
        if (context.Claim.TargetTier > 0 && context.Request.HopCount == 0)
        {
            IReadOnlyList<MediaFormat> formats = FourKDeliveryFormats(context.Device);
            // The rollback format is chosen from the same delivery formats staged with the intent.
            MediaFormat rollback = PickLegacyFallback(formats, 0, 0);
            string rollbackRequestId = Guid.NewGuid().ToString("N");
            // Stages a new request for the same device at tier 0 and hop count 1, tagged with the
            // current process id. It carries the full format list and the chosen rollback format.
            if (_plannedCaptureLaunchStore.Stage(
                rollbackRequestId,
                ToCaptureDeviceIdentity(context.Device),
                Ms2130sVidPid,
                0,
                Environment.ProcessId,
                1,
                formats,
                ChipFamily.MS2130S,
                rollback))
            {
                FourKVerificationSummary = L10n.L("res4k/status/probing");
                Logger.Log(
                    "PlannedLaunch",
                    $"rollback staged failedRequest={context.Claim.RequestId} " +
                    $"rollbackRequest={rollbackRequestId} reason='{reason}'");
                // This restart-recovery path relaunches the app with HopCount == 1
                // (carried by `rollbackRequestId`). Routed through the restart coordinator so it
                // shares the single restart admission.
                ApplicationRestartCoordinator.Request("planned-uhd-failed-rollback-1080", out ApplicationRestartRequestResult restartResult);
                // An AlreadyScheduled result counts as handed off, because a restart is already
                // pending and will pick up the staged intent.
                if (restartResult is ApplicationRestartRequestResult.Scheduled or ApplicationRestartRequestResult.AlreadyScheduled)
                {
                    // The pending restart owns recovery from here, so the disconnected state and
                    // the manual-recovery toast are not applied.
                    return;
                }
                // No restart will pick up the staged rollback, so it is completed to stop it
                // lingering, and the method falls through to manual recovery.
                _plannedCaptureLaunchStore.Complete(rollbackRequestId);
                Logger.Log("PlannedLaunch", $"rollback restart handoff failed request={rollbackRequestId}");
            }
        }

        _plannedCaptureLaunchStore.Complete(context.Claim.RequestId);
        CancelPlannedStartupExpiryFallback("planned-launch-failed");
        _activePlannedCaptureLaunch = null;
        _plannedStartupRequest = null;
        // The verified tier goes back to 0, and the device is shown disconnected under its name,
        // so the user is asked to unplug it.
        VerifiedFourKFpsTier = 0;
        FourKVerificationSummary = L10n.L("res4k/status/failed_needunplug");
        SetSwitchingTo4k(false);
        DisconnectedDeviceName = context.Device.Name;
        IsDeviceDisconnected = true;
        // A toast failure is logged only; the state above is already set.
        try
        {
            ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"));
        }
        catch (Exception ex)
        {
            Logger.Error("PlannedLaunch", ex, "show manual recovery toast");
        }
        await Task.CompletedTask;
    }

    /// <summary>
    /// Called after a tier-0 launch has been verified. It clears the verified 4K tier and the
    /// fallback reason, pins the restored format, and shows the rolled-back status as a toast.
    /// </summary>
    private void MarkPlanned1080Restored(MediaFormat format)
    {
        VerifiedFourKFpsTier = 0;
        FourKFallbackReason = "—";
        FourKVerificationSummary = L10n.L("res4k/status/rolledback");
        PinVerifiedFormatSelection(format);
        try
        {
            ShowToast(FourKVerificationSummary);
        }
        catch (Exception ex)
        {
            Logger.Error("PlannedLaunch", ex, "show 1080 restore toast");
        }
    }

    /// <summary>
    /// Takes the result published by VerifyPlannedCaptureLaunchAsync only once. It must match the
    /// previous generation and the device path, compared case-insensitively. A device with a blank
    /// path never matches, and the field is cleared on a match, so a second call returns false.
    /// </summary>
    private bool TryConsumePlannedOuterValidationResult(CaptureDevice device, long previousGeneration, out bool succeeded)
    {
        succeeded = false;
        PlannedOuterValidationResult? result = _plannedOuterValidationResult;
        if (result == null ||
            result.PreviousGeneration != previousGeneration ||
            string.IsNullOrWhiteSpace(device.DevicePath) ||
            !string.Equals(result.DevicePath, device.DevicePath, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        _plannedOuterValidationResult = null;
        succeeded = result.Succeeded;
        Logger.Log("PlannedLaunch", $"outer validation reused generation>{previousGeneration} succeeded={succeeded}");
        return true;
    }

    /// <summary>
    /// The boost runs 0–200 percent, so this is true only above the 100 percent base.
    /// </summary>
    public bool IsMonitorBoostHighGain => MonitorBoostPercent > 100;

    /// <summary>
    /// A draft save just changed an effective setting a derived video property is computed from
    /// (bitrate cap/multiplier, recording resolution).
    /// </summary>
    internal void NotifySettingsDerivedPropertiesChanged()
    {
        OnPropertyChanged(nameof(BitrateDisplay));
        OnPropertyChanged(nameof(EstimatedFileSize));
        OnPropertyChanged(nameof(RecordingResolutionIndex));
        OnPropertyChanged(nameof(RecordingResolutionDisplay));
    }

    /// <summary>Display text for the monitor output device: the chosen device name, defaulting to system default.</summary>
    public string MonitorRenderDeviceDisplayName =>
        !string.IsNullOrWhiteSpace(_audioService.RenderDeviceName)
            ? _audioService.RenderDeviceName
            : L10n.L("v21_pro/audio_output_default");

    /// <summary>
    /// Fills the pixel-subtype list for the selected resolution, narrowed to the chosen frame rate
    /// when any format matches it. "Auto" always comes first, and the guard flag is held while the
    /// list and selection change. For example, 1920x1080 formats NV12@60, MJPG@60 and YUY2@30 with
    /// option "60" list Auto plus NV12 and MJPG, ordered by preferred rank.
    /// </summary>
    private void RefreshAvailablePixelFormats(MediaFormat? format, string? fpsOption)
    {
        CaptureDevice? dev = SelectedVideoDevice;
        // With no device, no format or the device-default format, the list is replaced with an
        // empty one and the selection is cleared.
        if (dev == null || format == null || format.IsDeviceDefault)
        {
            _isUpdatingPixelFormats = true;
            try
            {
                AvailablePixelFormats = new ObservableCollection<string>();
                SelectedPixelFormat = null;
            }
            finally
            {
                _isUpdatingPixelFormats = false;
            }
            return;
        }

        List<MediaFormat> sameResolution = dev.SupportedFormats
            .Where(f => f.Width == format.Width && f.Height == format.Height)
            .ToList();
        List<MediaFormat> candidatesForFps = sameResolution;
        // If no format at this resolution shows the requested frame rate, every same-resolution
        // format is kept rather than showing only "Auto".
        if (!string.IsNullOrWhiteSpace(fpsOption))
        {
            List<MediaFormat> filtered = sameResolution
                .Where(f => string.Equals(f.DisplayFrameRate, fpsOption, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (filtered.Count > 0)
            {
                candidatesForFps = filtered;
            }
        }

        // Subtypes are de-duplicated case-insensitively, so "nv12" and "NV12" give one entry, and
        // blank subtypes are dropped.
        List<string> subs = candidatesForFps
            .Select(f => f.PixelFormat)
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(GenericUvcBaselinePolicy.PreferredSubtypeRank)
            .ToList();

        var items = new ObservableCollection<string> { "Auto" };
        foreach (var s in subs)
            items.Add(s);

        // The format's own subtype is suggested only when it is in the list; otherwise the
        // suggestion is "Auto".
        string wishSub = (!string.IsNullOrWhiteSpace(format.PixelFormat)
                             && subs.Any(p => string.Equals(p, format.PixelFormat, StringComparison.OrdinalIgnoreCase)))
            ? format.PixelFormat!
            : "Auto";

        _isUpdatingPixelFormats = true;
        try
        {
            AvailablePixelFormats = items;
            // An empty selection takes the suggestion. An existing selection is kept if it is
            // still listed (case-insensitive), and otherwise falls back to "Auto".
            if (string.IsNullOrWhiteSpace(SelectedPixelFormat))
                SelectedPixelFormat = wishSub;
            else
                SelectedPixelFormat = !items.Contains(SelectedPixelFormat, StringComparer.OrdinalIgnoreCase)
                    ? "Auto"
                    : SelectedPixelFormat;
        }
        finally
        {
            _isUpdatingPixelFormats = false;
        }
    }

    /// <summary>Legacy setter/restart path only: pro uses MonitorBoostPercent 0–200 from now on.</summary>
    private void SyncMonitorBoostFromLegacyVolume(int volPercent)
    {
        // The flag stops re-entry while the boost is being set, for example through property
        // change handlers.
        if (_isSyncingMonitorBoost)
            return;
        _isSyncingMonitorBoost = true;
        try
        {
            // The legacy gain is reset to unity in both the settings and the native core, so that
            // only the boost percent sets the level. Native errors are ignored.
            AppSettings.Instance.Set("PassthroughGain", 1.0);
            try { CaptureCore.cc_set_audio_gain(1.0f); } catch { }
            // The legacy volume maps only onto 0–100; for example 130 becomes 100, which is not a
            // high-gain boost.
            MonitorBoostPercent = Math.Clamp(volPercent, 0, 100);
        }
        finally
        {
            _isSyncingMonitorBoost = false;
        }
    }

    private void InitializeAudioProFromSettings(AppSettings s)
    {
        float savedGain = (float)s.Get("PassthroughGain", 1.0);
        // For example, a stored 6.0 becomes 4.0 and a stored 0.2 becomes 0.5 before it is folded
        // in.
        savedGain = Math.Clamp(savedGain, 0.5f, 4.0f);
        // retired legacy gain must not become maximum boost; fold it into base up to 200%
        int combined = V21WindowsProPolicy.BuildMonitorBoostPercent(PassthroughVolumePercent, savedGain);
        // The same guard that SyncMonitorBoostFromLegacyVolume checks is held while the combined
        // boost is assigned and pushed to the native core.
        _isSyncingMonitorBoost = true;
        try
        {
            MonitorBoostPercent = combined;
            try
            {
                // The policy splits the boost into a volume cap in percent, sent to the core as a
                // fraction, and a separate gain value.
                var (cap, apiG) = V21WindowsProPolicy.MapMonitorBoostPercent(combined);
                CaptureCore.cc_set_audio_volume(cap / 100f);
                CaptureCore.cc_set_audio_gain(apiG);
            }
            catch { }
        }
        finally
        {
            _isSyncingMonitorBoost = false;
        }

        // Each stored value is clamped before use: monitor delay 0–250 ms, input gain 50–200 %,
        // channel mode 0–2, noise gate -80 to -20 dB, record delay 0–500 ms.
        AudioMonitorDelayMs = Math.Clamp(s.Get<int>("v21_pro_audio_monitor_delay_ms", 0), 0, 250);
        int inGain = Math.Clamp(s.Get<int>("v21_pro_audio_input_gain_pct", 100), 50, 200);
        AudioInputGainPercent = inGain;
        bool limOn = s.Get("v21_pro_audio_limiter", true);
        AudioLimiterEnabled = limOn;
        int ch = Math.Clamp(s.Get<int>("v21_pro_audio_channel_mode", 0), 0, 2);
        AudioChannelModeIndex = ch;
        int gate = Math.Clamp(s.Get<int>("v21_pro_audio_noise_gate_db", -80), -80, -20);
        AudioNoiseGateDb = gate;
        int rec = Math.Clamp(s.Get<int>("v21_pro_audio_record_delay_ms", 0), 0, 500);
        AudioRecordDelayMs = rec;
        RefreshAudioRenderDevices();
        try
        {
            CaptureCore.cc_set_audio_input_gain(inGain / 100f);
            CaptureCore.cc_set_audio_limiter_enabled(limOn ? 1 : 0);
            CaptureCore.cc_set_audio_channel_mode(ch);
            // The gate is already at least -80, so -80 and -79 are both sent as -120 dB; any other
            // value is passed unchanged.
            CaptureCore.cc_set_audio_noise_gate_db(gate <= -79 ? -120f : gate);
            CaptureCore.cc_set_audio_record_delay_ms(rec);
        }
        catch { }
        // Raised after the render device list and selection have been rebuilt.
        OnPropertyChanged(nameof(MonitorRenderDeviceDisplayName));
    }

    /// <summary>
    /// Rebuilds the output device list. A system-default entry with an empty id always comes first,
    /// so the list is never empty. The saved id is then selected, compared case-insensitively, and
    /// the default entry is used when the saved device is absent. Enumeration errors leave only the
    /// default entry.
    /// </summary>
    public void RefreshAudioRenderDevices()
    {
        var items = new ObservableCollection<AudioRenderDeviceItem>
        {
            new(string.Empty, L10n.L("audio/output_system_default"))
        };
        try
        {
            // The native enumeration fills a fixed buffer of 16 entries.
            var arr = new CaptureCore.CC_AudioRenderDevice[16];
            int n = CaptureCore.cc_enumerate_audio_render_devices(arr, arr.Length);
            // The count is capped at the buffer length, and a negative count gives no iterations.
            for (int i = 0; i < Math.Min(n, arr.Length); i++)
            {
                if (string.IsNullOrWhiteSpace(arr[i].Id) || string.IsNullOrWhiteSpace(arr[i].Name))
                    continue;
                items.Add(new AudioRenderDeviceItem(arr[i].Id, arr[i].Name));
            }
        }
        catch { }

        string savedId = AppSettings.Instance.Get("v21_pro_audio_render_device_id", "") ?? string.Empty;
        _isSyncingRenderDevices = true;
        try
        {
            AudioRenderDevices = items;
            SelectedAudioRenderDevice = items.FirstOrDefault(x =>
                string.Equals(x.Id, savedId, StringComparison.OrdinalIgnoreCase)) ?? items[0];
        }
        finally
        {
            _isSyncingRenderDevices = false;
        }
    }

    /// <summary>
    /// Runs the cold-start account restore, treating a thrown exception as a failed restore. It
    /// stays silent when the restore worked, when no failure code is set, or when an account is
    /// already present. A rejected session goes through the throttled expiry notice; any other code
    /// shows a network or service toast.
    /// </summary>
    private async Task RestoreAccountSessionAsync()
    {
        bool restored;
        try
        {
            restored = await TrialFlow.RestoreAsync();
        }
        catch (Exception ex)
        {
            Logger.Log("Account", "Cold-start restore threw: " + ex.GetType().Name);
            restored = false;
        }

        string? failureCode = TrialFlow.FailureCode;
        if (restored || failureCode is null || CurrentAccountId is not null)
            return;
        Logger.Log("Account", "Cold-start restore failed code=" + failureCode);
        if (AccountSessionNoticePolicy.IsSessionRejected(failureCode))
        {
            OnAccountCredentialRejected(failureCode);
        }
        else
        {
            // Only the exact code "NETWORK" picks the network message; every other code that is
            // not a rejection gets the service message.
            PostAccountNotice(L10n.L(failureCode == "NETWORK" ? "account/error/network" : "account/error/service"));
        }
    }

    // ---- Session-expiry reaction -------------------------------
    private void OnAccountCredentialRejected(string code)
    {
        // The timestamp is swapped in atomically on every call, including suppressed ones, so
        // notices stay at least 30 s apart. With calls at 0 s, 20 s and 45 s, only the first
        // shows: the third is 25 s after the second. The first call always shows, because the
        // stored value starts at 0.
        long now = Environment.TickCount64;
        long prev = Interlocked.Exchange(ref _lastSessionExpiredNoticeTicks, now);
        if (prev != 0 && now - prev < 30_000)
            return;
        PostAccountNotice(L10n.L("account/session_expired"));
    }

    // Control-bar toast: the established, low-profile surface. Never a modal.
    private void PostAccountNotice(string message)
    {
        // With no dispatcher queue, the notice is dropped. On the UI thread it shows at once; from
        // other threads it is enqueued.
        DispatcherQueue? queue = _dispatcherQueue;
        if (queue is null)
            return;
        if (queue.HasThreadAccess)
        {
            ShowToast(message);
            return;
        }
        queue.TryEnqueue(() => ShowToast(message));
    }

    // ---- Plugged-in-mid-meeting source switch suggestion --------

    internal void EvaluateSourceSwitchSuggestion()
    {
        // The lost flag is set when the phone source goes from active to inactive, and cleared
        // whenever the phone source is active again.
        bool isPhone = IsPhoneSourceActive;
        if (_sourceSwitchWasPhone && !isPhone)
            _sourceSwitchLost = true;
        if (isPhone)
            _sourceSwitchLost = false;
        _sourceSwitchWasPhone = isPhone;

        // The device-list handler is attached only on the first evaluation, so repeated calls do
        // not stack handlers.
        if (!_sourceSwitchWatchingDevices)
        {
            _sourceSwitchWatchingDevices = true;
            VideoDevices.CollectionChanged += OnSourceSwitchDevicesChanged;
        }

        RefreshSourceSwitchSuggestion();
    }

    private void OnSourceSwitchDevicesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RefreshSourceSwitchSuggestion();
    }

    private void RefreshSourceSwitchSuggestion()
    {
        // A snapshot is taken so that the index from the policy points into the same list it was
        // computed from.
        var enumerated = VideoDevices.ToList();
        // The policy receives the lost flag, whether capture or the phone source is active, each
        // device's id and built-in flag, and the current device id. A negative index means no
        // suggestion.
        int candidateIndex = SourceSwitchSuggestionPolicy.CandidateIndex(
            _sourceSwitchLost,
            _captureService.IsCapturing || IsPhoneSourceActive,
            enumerated.Select(device => (device.Id, device.IsBuiltInCamera)).ToList(),
            _captureService.CurrentDevice?.Id);
        SourceSwitchSuggestion = candidateIndex >= 0 ? enumerated[candidateIndex] : null;
    }

    internal void AcceptSourceSwitchSuggestion()
    {
        // The candidate is read before dismissing, because dismissing clears the suggestion.
        CaptureDevice? candidate = SourceSwitchSuggestion;
        DismissSourceSwitchSuggestion();
        if (candidate == null)
            return;
        // Same sticky-preference disarm as the sidebar.
        if (IsSameSelectedVideoDevice(candidate))
            SelectedVideoDevice = null;
        SelectedVideoDevice = candidate;
    }

    internal void DismissSourceSwitchSuggestion()
    {
        _sourceSwitchLost = false;
        SourceSwitchSuggestion = null;
    }

    /// <summary>
    /// Captures the current login epoch (or its absence) and the account region now. The returned
    /// check is true only while dispose has not started, the region is unchanged, and the same
    /// login is still current. For example, if nobody was signed in at capture time and a user
    /// signs in later, the check turns false.
    /// </summary>
    internal Func<bool> CaptureDirectorOwnerAdmission()
    {
        AccountLoginEpoch? owner = _accessTokenProvider.TryCaptureLoginEpoch(out AccountLoginEpoch loginEpoch)
            ? loginEpoch
            : null;
        AccountRegion region = AccountEndpoint.Region;
        return () => Volatile.Read(in _disposeStarted) == 0 &&
            AccountEndpoint.Region == region &&
            (owner is null
                ? !_accessTokenProvider.TryCaptureLoginEpoch(out _)
                : _accessTokenProvider.IsCurrentLoginEpoch(owner));
    }

    internal Func<bool> CaptureDirectorColorAdmission(StudioScene scene)
    {
        Func<bool> ownerAdmission = CaptureDirectorOwnerAdmission();
        // The scene is copied, so later edits to the caller's scene do not change the recipe being
        // checked. The unlock state, by contrast, is read on every call.
        StudioScene recipe = scene.Copy();
        return () => ownerAdmission() &&
            StudioPictureColorPolicy.Allows(
                recipe,
                IsImageAdjustmentUnlocked,
                CanUseDirectorLook,
                IsBeautyUnlocked);
    }

    /// <summary>
    /// A look id found in the look store counts as custom and follows the custom LUT entitlement;
    /// any other id goes through the built-in look check.
    /// </summary>
    internal bool CanUseDirectorLook(string id)
    {
        if (!StudioLookStore.IsStored(id))
            return CanUseBuiltinLook(id);
        // Never consult stored bytes in entitlement. Custom LUT capability follows
        // exactly the same current policy as importing a CUBE: edition/subscription only.
        return IsCustomLutUnlocked;
    }

    /// <summary>Capture Director undo/redo buttons.</summary>
    public bool DirectorCommandsReady => _directorCommandsReady;
    public bool DirectorCanUndo => _directorCanUndo;
    public bool DirectorCanRedo => _directorCanRedo;

    /// <summary>
    /// SetProperty raises a change only for the values that actually differ.
    /// </summary>
    internal void SetDirectorCommandState(bool ready, bool undo, bool redo)
    {
        SetProperty(ref _directorCommandsReady, ready, nameof(DirectorCommandsReady));
        SetProperty(ref _directorCanUndo, undo, nameof(DirectorCanUndo));
        SetProperty(ref _directorCanRedo, redo, nameof(DirectorCanRedo));
    }

    /// <summary>The picture controls apply only to the captured device.</summary>
    public bool CanEditCapturePicture => !IsDirectorMode || _directorSelectedSource == 0;

    /// <summary>The picture controls' scope note: empty unless Director mode is on.</summary>
    public string PictureControlScope
    {
        get
        {
            // Outside Director mode the note is empty. In Director mode it is one fixed text when
            // source 0 (the captured device) is selected, and otherwise a text naming the selected
            // source.
            if (!IsDirectorMode)
                return "";
            return CanEditCapturePicture
                ? StudioText.Key("s_8576d0ea9a")
                : L10n.L("windows/studio/picture_scope_other_source", _directorSelectedName);
        }
    }

    /// <summary>
    /// Unchanged input is a no-op. A change raises both properties derived from the selection.
    /// </summary>
    internal void SetDirectorSelection(int source, string name)
    {
        if (_directorSelectedSource == source && _directorSelectedName == name)
            return;
        _directorSelectedSource = source;
        _directorSelectedName = name;
        OnPropertyChanged(nameof(CanEditCapturePicture));
        OnPropertyChanged(nameof(PictureControlScope));
    }
}
