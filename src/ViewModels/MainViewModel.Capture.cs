using System.Threading;
using System.Threading.Tasks;

using SelvoNor.Services;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using System.Linq;
using System;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{

    /// <summary>
    /// Set safe ComboBox state without triggering a 4K recommend banner.
    ///
    /// It prefers the enumerated device format chosen by the generic UVC
    /// baseline policy; if there is none, it leaves the current selection
    /// untouched rather than inventing an unsupported CAP.
    /// </summary>
    private void ApplySafe1080pSelection(CaptureDevice device)
    {
        var id = CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id);
        var safe = GenericUvcBaselinePolicy.SelectForDevice(device.SupportedFormats, id);
        if (safe is null)
        {
            Logger.Log("Switch4k", $"No real safe baseline CAP for device='{device.Name}'; preserving current selection");
            return;
        }

        _suppressFormatRestart = true;
        try
        {
            // MVVM 一本道：set SelectedFormat 后由 OnSelectedFormatChanged 派生 AvailableFpsOptions。
            SelectedFormat = safe;

            // The frame rate is clamped to the safe band for the chosen size, so the fps shown can
            // be lower than the format's MaxFrameRate.
            var fpsForTarget = FpsClamp.ClampFpsToSafeBand(safe.Width, safe.Height, (double)safe.MaxFrameRate);
            SelectedFps = fpsForTarget;
            SelectedFpsOption = $"{fpsForTarget:0.#} fps";
        }
        finally
        {
            _suppressFormatRestart = false;
        }
    }

    /// <summary>
    /// User clicked the × on the 4K-upgrade banner. The dismissal is persisted
    /// for this device (keyed by device path and name) so a re-plug of the same
    /// hardware keeps the suppression, while a different capture card may
    /// still surface the banner.
    /// </summary>
    public void DismissRecommend4kForever(CaptureDevice device)
    {
        Logger.Log("Switch4k", $"★ DismissRecommend4kForever: device='{device.Name}' (persisting dismissal)");
        CaptureService.MarkUserDismissed4k(device.DevicePath, device.Name);
        IsRecommend4kBannerVisible = false;
    }

    /// <summary>
    /// Pure UI advisory for 4K HDMI capture cards. This deliberately does NOT
    /// call SetFormat/native start/probe; it only derives the 4K controls from
    /// the enumerated CAPs and schedules the recommendation banner.
    /// </summary>
    public async Task MaybeRunProgressive4kProbeAsync(CaptureDevice device,
        CancellationToken ct = default, int deviceSwitchEpoch = 0)
    {
        ArgumentNullException.ThrowIfNull(device);
        ct.ThrowIfCancellationRequested();
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "progressive-probe-entry")) return;

        var formats = device.SupportedFormats.Count > 0 ? device.SupportedFormats : AvailableFormats;
        // Never invent 3840×2160 without an enumerated UHD CAP.
        var fourKDecision = CaptureDeviceIdentityPolicy.DecideFourK(device.DevicePath, device.WinRTDeviceId, device.Id, formats);
        var fourKControls = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(formats);
        IsFourKControlAvailable = fourKControls.ShowControls;
        HasFourKThirtyCapability = fourKControls.HasThirtyFpsCapability;
        HasFourKSixtyCapability = fourKControls.HasSixtyFpsCapability;
        if (fourKDecision.SkipProbe)
        {
            // The epoch check applies only to this descriptor-only path. The later paths rely on
            // the session generation check alone.
            if (IsDeviceSwitchEpochStale(device, deviceSwitchEpoch, "progressive-probe-descriptor-result"))
            {
                Logger.Log("Switch4k", $"descriptor-only result ignored for stale probe epoch={deviceSwitchEpoch}");
                return;
            }
            if (fourKDecision.HasFourKUvcDescriptor)
            {
                IsFourKUsb3GuidanceVisible = false;
                // Candidates are UHD-or-larger formats. The largest pixel area wins (for example
                // 4096×2160 beats 3840×2160), and ties go to the highest MaxFrameRate. The area is
                // computed as long so the multiplication cannot overflow int.
                var recommended = AvailableFormats
                    .Where(format => format.Width >= 3840 && format.Height >= 2160)
                    .OrderByDescending(format => (long)format.Width * format.Height)
                    .ThenByDescending(format => format.MaxFrameRate)
                    .FirstOrDefault();
                if (recommended is not null)
                    ScheduleRecommend4kBanner(device, recommended.Width, recommended.Height, FirstFrameWatchdogMs, fourKDecision.HasFourKUvcDescriptor);
            }
            else
            {
                IsRecommend4kBannerVisible = false;

                // The comparison is ordinal and exact. A change to the policy's reason string
                // would silently turn off this prompt.
                if (string.Equals(fourKDecision.Reason, "ms2130s_missing_4k_cap_check_usb3", StringComparison.Ordinal))
                {
                    FourKFallbackReason = fourKDecision.UsbMaximumText ?? "No 4K CAP on the current USB link";
                    Logger.Log("Switch4k", $"Known MS2130S has no UHD CAP on the current link; prompting USB 3.x reconnection without exposing a false 4K action");
                    // Latch at most one USB 3.x reconnection prompt per device
                    // generation so a host that keeps the slower link stays silent.
                    if (_fourKUsb3GuidanceShownGeneration != sessionGeneration)
                    {
                        _fourKUsb3GuidanceShownGeneration = sessionGeneration;
                        IsFourKUsb3GuidanceVisible = true;
                    }
                }
                else
                {
                    IsFourKUsb3GuidanceVisible = false;
                }
            }
            Logger.Log("Switch4k", $"CAP identity={fourKDecision.Identity.VidPid} " +
                $"4kUvc={fourKDecision.HasFourKUvcDescriptor} " +
                $"decision={fourKDecision.Reason} usbMax={fourKDecision.UsbMaximumText}; " +
                $"active probe skipped, highest real stable 1080p mode preserved");
            return;
        }

        if (!IsProgressive4kEnabled)
        {
            if (fourKDecision.HasFourKUvcDescriptor)
            {
                // This mirrors the selection above, but it reads `formats` (device formats when
                // enumerated) rather than AvailableFormats.
                var recommended = formats
                    .Where(format => format.Width >= 3840 && format.Height >= 2160)
                    .OrderByDescending(format => (long)format.Width * format.Height)
                    .ThenByDescending(format => format.MaxFrameRate)
                    .FirstOrDefault();
                if (recommended is not null)
                    ScheduleRecommend4kBanner(device, recommended.Width, recommended.Height, FirstFrameWatchdogMs, allowKnownDeviceWithoutFeatureFlag: true);
            }
            return;
        }

        // User can suppress for this device via × button.
        if (CaptureService.HasUserDismissed4kFor(device.DevicePath, device.Name))
        {
            Logger.Log("Switch4k", $"MaybeRunProgressive4kProbeAsync skipped — user dismissed (device='{device.Name}')");
            return;
        }

        // The caller may cancel the recommendation before it is shown.
        if (ct.IsCancellationRequested)
        {
            Logger.Log("Switch4k", $"4K capability recommendation cancelled (device='{device.Name}')");
            return;
        }

        // Reset the on-screen fallback string before a new recommendation.
        FourKFallbackReason = "—";

        // This reads device.SupportedFormats directly, even when `formats` fell back to
        // AvailableFormats, so an empty device list yields no candidate.
        var cap4KTarget = FourKDeliveryPolicy.SelectThirtyFpsBaseline(device.SupportedFormats);
        if (cap4KTarget is null)
        {
            Logger.Log("Switch4k", $"4K recommendation skipped — no safe enumerated UHD@30 CAP (device='{device.Name}')");
            return;
        }

        Logger.Log("Switch4k", $"★ 4K capability candidate (CAP-only, no native probe): device='{device.Name}' " +
                $"cap={cap4KTarget.Width}x{cap4KTarget.Height}@{cap4KTarget.MaxFrameRate:F1}");

        // Use the CAP from the device-advertised list rather than re-driving
        // a native probe.
        ScheduleRecommend4kBanner(device, cap4KTarget.Width, cap4KTarget.Height, FirstFrameWatchdogMs);
        // This only satisfies the async signature. Nothing in this method actually awaits.
        await Task.CompletedTask;
    }

    // ==================================================================
    // Pro membership — membership website
    // ==================================================================

    /// <summary>True when the sandbox commerce environment or a staging
    /// lease is active.</summary>
    public bool UsesStagingWebsite => CommerceEnvironment == "sandbox"
        || _accountEndpointResolver.ArtifactBoundLeaseStaging;

    /// <summary>Opens the plan comparison page of the membership website.</summary>
    public Task<bool> OpenProWebStoreAsync()
        => OpenMembershipWebsiteAsync(Entitlement.MembershipWebsiteDestination.ComparePlans);

    public void NotifyProWebStoreWindowActive(bool active)
    {
        if (active)
        {
            _webStoreReturn.MarkWindowActivated();
            return;
        }
        _webStoreReturn.MarkWindowDeactivated();
    }

    /// <summary>
    /// Bounded reconciliation for the website return. Syncs entitlements,
    /// refreshes the account profile and membership summary, then decides
    /// whether the return stays pending. Every network wait uses the lifetime
    /// CTS linked to a 15-second deadline; each step re-checks that the
    /// attempt still owns the return. Attempts are drained until none remain.
    /// </summary>
    public async Task ReconcileWebStoreReturnAsync()
    {
        if (Volatile.Read(ref _disposeStarted) != 0) return;

        // Attempts are drained in a loop, so a return marked pending while one attempt runs gets
        // its own pass.
        while (_webStoreReturn.TryBegin(out var attempt))
        {
            bool keepPending = false;
            // The 15-second deadline is linked to the lifetime token. Cancelling the web store
            // lifetime also aborts every network wait in this attempt.
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(_webStoreLifetime.Token);
            deadline.CancelAfter(TimeSpan.FromSeconds(15));
            try
            {
                // Ownership is re-checked after every await. A `continue` still runs the finally
                // block, so a superseded attempt is completed with keepPending false.
                if (!AcceptReconcileAttemptOwnership(attempt, out var tokenKey))
                    continue;

                bool synced = await SyncEntitlementsAsync(deadline.Token);
                if (!AcceptReconcileAttemptOwnership(attempt, out tokenKey))
                    continue;
                await RefreshAccountProfileAsync(deadline.Token);
                if (!AcceptReconcileAttemptOwnership(attempt, out tokenKey))
                    continue;
                await GetMembershipSummaryAsync(deadline.Token);
                if (!AcceptReconcileAttemptOwnership(attempt, out tokenKey))
                    continue;

                // Whether the return stays pending is decided from the sync result and the Pro
                // state and expiry captured at launch, compared with the state after the refresh.
                keepPending = WebStoreReturnPolicy.ShouldKeepPending(
                    synced, attempt.Owner.HadPro, attempt.Owner.ValidUntil, HasProMembership, ProMembershipValidUntil);
                ShowToast(L10n.L(synced ? "account/membership/synced" : "pro/web_store_pending"));
            }
            catch (Exception ex)
            {
                // Only an attempt that still owns the return keeps it pending.
                keepPending = AcceptReconcileAttemptOwnership(attempt, out _);
                Logger.Log("Account", "Website return verification deferred: " + ex.GetType().Name);
                if (AcceptReconcileAttemptOwnership(attempt, out _))
                    ShowToast(L10n.L("pro/web_store_pending"));
            }
            finally
            {
                // Every attempt that started is completed exactly once, including skipped, failed
                // and cancelled ones, so TryBegin can hand out the next one.
                _webStoreReturn.Complete(attempt, keepPending);
            }
        }
    }

    // Cancels the pending return and the reconcile timer.
    private void CancelWebStoreReturn()
    {
        _webStoreReturn.CancelAll();
        _webStoreLifetime.Cancel();
    }
}
