using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Windows.Graphics.Capture;
using Windows.Media.Capture;
using Windows.Media.Devices;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable
{

    /// <summary>
    /// v1.3: post-verification finalization for the staged 4K path. Marks the
    /// verified tier (60/30), records the probe success, reflects the proven
    /// format in the UI header, optionally persists the device-level
    /// preference, and shows the confirmation toast. NEVER triggers a
    /// rollback or sets HasFailed4k60AndRecovered30.
    /// </summary>
private void MarkVerifiedFourK(CaptureDevice device, MediaFormat format, int tier, double measuredFps, double maxPtsGapMs = 0, long frameCount = 0, bool persistDevicePreference = false)
    {
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // The method returns before touching any state if the device changed since verification.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, $"mark-4k{tier}-verified")) return;

        VerifiedFourKFpsTier = tier;
        // A 60 tier clears the fallback reason. A 30 tier keeps whatever reason is already set.
        FourKFallbackReason = tier >= 60
            ? "—"
            : FourKFallbackReason;
        FourKVerificationSummary = $"{L10n.L("toast/4k_switch_succeeded", _captureService.CurrentWidth, _captureService.CurrentHeight)} · {tier} FPS";

        CaptureService.MarkProbeSuccess(device.DevicePath, device.Name);
        Logger.Log("Switch4k",
            $"delivery evidence DEV/CAP={_captureService.CurrentWidth}x{_captureService.CurrentHeight}@{tier} " +
            $"ACT=verified PTS={measuredFps:F2} maxGap={maxPtsGapMs:F1}ms " +
            $"frames={frameCount} releaseCertified=false");

        // v1.3: reflect the negotiated format in the UI header so it reads as
        // 3840×2160 at the verified tier. The assignment is deferred to the
        // UI queue and runs with _suppressFormatRestart set, so the live
        // capture is not restarted by it.
        if (format != null)
        {
            // The 1.0 fps tolerance lets 59.94 match a 60 entry, and width and height must match
            // exactly.
            var displayedFormat = AvailableFormats.FirstOrDefault(candidate =>
                candidate.Width == format.Width &&
                candidate.Height == format.Height &&
                Math.Abs(candidate.MaxFrameRate - format.MaxFrameRate) < 1.0);
            if (displayedFormat != null)
            {
                // This runs later on the UI queue, so the session is re-checked inside the
                // closure. With no main window, the header is left unchanged.
                App.MainWindow?.DispatcherQueue.TryEnqueue(() =>
                {
                    if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "deferred-verified-format")) return;
                    // The flag keeps the SelectedFormat setter from restarting the live capture.
                    // The finally block resets it even if the assignment throws.
                    _suppressFormatRestart = true;
                    try
                    {
                        SelectedFormat = displayedFormat;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Switch4k", ex, "Deferred SelectedFormat update after verified 4K");
                    }
                    finally
                    {
                        _suppressFormatRestart = false;
                    }
                });
            }
        }

        Logger.Log("Switch4k", $"★ 4K VERIFIED tier={tier} ACT={_captureService.CurrentWidth}x{_captureService.CurrentHeight}@{measuredFps:F1}");
        // Only the explicit 4K path persists the device-level preference.
        if (persistDevicePreference)
        {
            RememberVerifiedFourKPreference(device, tier, true);
        }
        // A toast failure is logged and does not undo the verified state set above.
        try { ShowToast(FourKVerificationSummary, null); }
        catch (Exception ex) { Logger.Error("Switch4k", ex, "ShowToast verified 4K"); }
    }

    /// <summary>
    /// v1.0.2-beta31 (I-165 follow-up): shared rollback used after a failed
    /// staged 4K switch:
    ///   • forgets the device's remembered 4K preference
    ///   • restarts the session on the safe legacy 1080p baseline
    ///   • optionally persists safe_mode (so subsequent app launches also default to 1080p)
    ///   • shows a human-friendly toast explaining the rollback
    ///
    /// Every step is guarded by try/catch + Logger.Error. The
    /// HasFailed4k60AndRecovered30 UI marker is cleared in this path.
    /// </summary>
    private async Task Rollback1080pFromFailedSwitchAsync(CaptureDevice device, string reason, bool persistSafeMode = true)
    {
        // v1.3.1 P0-A (Round-8 Codex E): capture session generation BEFORE
        // any await; sub-operations inside the rollback check it in case the
        // device is unplugged mid-rollback, so the rollback's own
        // await-resumes are not vulnerable to stale-write races.
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // If the session already changed, the rollback touches neither UI state nor the stored
        // preference.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-entry")) return;

        Logger.Log("Switch4k", $"★ Rollback1080pFromFailedSwitchAsync: device='{device.Name}' reason='{reason}'");
        // UI state and the forgotten preference are written before any await, so they apply even
        // if a later step returns early.
        FourKFallbackReason = reason;
        FourKVerificationSummary = L10n.L("res4k/status/rolledback");
        VerifiedFourKFpsTier = 0;
        HasFailed4k60AndRecovered30 = false;
        // v1.3 run19 (U-032.8 family-axis fix): tier-blind forget.
        // This rollback path may be invoked after a 4K60 attempt fails OR a
        // 4K30 attempt fails -- either way the device is NOT guaranteed
        // 4K-capable.
        ForgetDeviceFourKPreference(device, "rollback:" + reason);

        try
        {
            if (_captureService.IsCapturing)
            {
                // A stop failure is non-fatal here, but restart-required still escapes to the
                // caller.
                try { await StopCaptureWithTimeoutAsync(3000).ConfigureAwait(true); }
                catch (NativeRestartRequiredException) { throw; }
                catch (Exception stopEx) { Logger.Error("Switch4k", stopEx, "StopAsync during rollback (non-fatal)"); }
            }

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-stop")) return;

            // Pick the best legacy 1080p format.
            var safe = PickLegacyFallback(FourKDeliveryFormats(device), 0, 0);

            _suppressFormatRestart = true;
            try
            {
                SelectedFormat = safe;
                SelectedFpsOption = safe.DisplayFrameRate;
            }
            finally
            {
                _suppressFormatRestart = false;
            }

            Logger.Log("Switch4k", "→ StartCaptureWithDeviceAsync (legacy 1080p60 rollback)");
            // When the baseline policy finds a format it overwrites the selection made just above.
            // When it returns null, the PickLegacyFallback selection stays.
            ApplySafe1080pSelection(device);
            await StartCaptureWithDeviceAsync(device, null, null).ConfigureAwait(true);

            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-start")) return;

            // Safe mode is recorded only after the 1080p restart succeeded and the device is
            // unchanged.
            if (persistSafeMode)
            {
                // Persist safe_mode across app launches; the reason marker
                // explains why the 4K probe is skipped next time.
                CaptureService.RecordFailure(device.DevicePath, device.Name, reason);
            }
            else
            {
                Logger.Log("SafeMode", $"explicit 4K rollback did not persist safe_mode reason='{reason}'");
            }

            try
            {
                ShowToast(L10n.L("toast/4k_rollback_to_1080p", reason), null);
            }
            catch (Exception toastEx) { Logger.Error("Switch4k", toastEx, "ShowToast 4k_rollback_to_1080p"); }
        }
        catch (NativeRestartRequiredException)
        {
            // Restart-required is rethrown rather than reported as a manual-refresh failure.
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure leaves capture in an unknown state, so the user is asked to act.
            Logger.Error("Switch4k", ex, "Rollback1080pFromFailedSwitchAsync FATAL — user may need to refresh manually");
            try
            {
                ShowToast(L10n.L("toast/4k_rollback_failed_manual_required"), null);
            }
            catch { }
        }
    }

    /// Device that the banner is prompting the user about. Null when banner hidden.
    public CaptureDevice? Recommend4kTargetDevice { get; private set; }

    /// <summary>
    /// Schedule a one-time Recommend4kSwitch banner check. Fires only when:
    ///   • device self-reports max_width/max_height > 1920 x 1080
    ///   • user has NOT toggled "don't show again" for this device
    /// Spawned as a background Task so it never blocks the 1080p start.
    /// </summary>
    public void ScheduleRecommend4kBanner(CaptureDevice device, int probedW, int probedH, int delayMs = 5000, bool allowKnownDeviceWithoutFeatureFlag = false)
    {
        // v1.3.1 P0-A: capture session generation BEFORE the async dispatch;
        // the in-task body re-checks at every await boundary so a banner
        // triggered for one device can never light up for a different
        // device after the user has unplugged and replugged.
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // The check runs before any state is written, so a stale call sets no target device.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-schedule")) return;
        // v1.0.2: passive advisory banners remain feature-gated unless the
        // caller explicitly allows a known device without the flag.
        if (!IsProgressive4kEnabled && !allowKnownDeviceWithoutFeatureFlag)
        {
            Logger.Log("Switch4k", "ScheduleRecommend4kBanner skipped — v1_1_progressive_4k=false");
            return;
        }

        // If user previously dismissed forever for this device, never show again.
        if (CaptureService.HasUserDismissed4kFor(device.DevicePath, device.Name))
        {
            Logger.Log("Switch4k", $"ScheduleRecommend4kBanner skipped — user previously dismissed for device='{device.Name}'");
            return;
        }

        // Target and signal size are set at once, but the banner turns visible only after the
        // delay and the capability check below.
        Recommend4kTargetDevice = device;
        Recommend4kSignalWidth = probedW;
        Recommend4kSignalHeight = probedH;
        // The task is fire-and-forget, so every failure must be caught inside it. Nothing awaits
        // the returned task.
        _ = Task.Run(async () =>
        {
            try
            {
                // v1.3.1 P0-A: re-check session BEFORE the long sleep so we
                // bail out quickly if the device has changed during that
                // window, then re-check again AFTER the sleep before
                // writing UI state.
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-pre-sleep")) return;
                await Task.Delay(delayMs);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-post-sleep")) return;
                var caps = await device.GetCapabilityDetailsAsync(
                    CaptureService.KsCapJackBufferTimeout);
                if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-post-caps")) return;
                // Both sides must exceed 1080p. 2560x1440 shows the banner, while 1920x1200 does
                // not because its width is not above 1920.
                if (caps.MaxSignalWidth > 1920 && caps.MaxSignalHeight > 1080)
                {
                    Logger.Log("Switch4k", $"★ Recommend4kSwitch banner ON for device='{device.Name}' (self-report={caps.MaxSignalWidth}x{caps.MaxSignalHeight}, probed={probedW}x{probedH})");
                    if (App.MainWindow?.DispatcherQueue is { } dq)
                    {
                        // The body runs on a pool thread, so the bound property is set through the
                        // UI dispatcher.
                        dq.TryEnqueue(() => IsRecommend4kBannerVisible = true);
                    }
                }
                else
                {
                    Logger.Log("Switch4k", $"Recommend4kSwitch banner suppressed — device self-report {caps.MaxSignalWidth}x{caps.MaxSignalHeight} not > 1920x1080");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Switch4k", ex, "ScheduleRecommend4kBanner");
            }
        });
    }

    // v1.0.2-beta19 (I-152 Plan A): hide the USB 3.0 guidance InfoBar.
    public void DismissFourKUsb3Guidance()
    {
        Logger.Log("Switch4k", "User dismissed USB 3.x guidance for this device session");
        // Nothing is persisted here, so the guidance can appear again in a later session.
        IsFourKUsb3GuidanceVisible = false;
    }
}
