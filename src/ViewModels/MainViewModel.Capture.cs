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
    // ===== Dynamic 4K rollback =====
    // When a 4K start fails, drop back to the legacy 1080p fallback
    // and surface why, so the user always ends up with picture.

    /// <summary>
    /// Rollback after a failed 4K+ switch: stops the running capture,
    /// reselects the legacy 1080p fallback format and restarts capture.
    /// Optionally records the failure so the device starts in safe mode.
    /// </summary>
    private async Task Rollback1080pFromFailedSwitchAsync(CaptureDevice device, string reason, bool persistSafeMode = true)
    {
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        // The session generation and device key are captured before the first await. Each later
        // checkpoint compares against them, so a rollback that outlives a device switch stops
        // without touching the new session.
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-entry")) return;
        Logger.Log("Switch4k", $"★ Rollback1080pFromFailedSwitchAsync: device='{device.Name}' reason='{reason}'");
        FourKFallbackReason = reason;
        FourKVerificationSummary = L10n.L("res4k/status/rolledback");
        VerifiedFourKFpsTier = 0;
        HasFailed4k60AndRecovered30 = false;
        ForgetDeviceFourKPreference(device, "rollback:" + reason);

        try
        {
            if (_captureService.IsCapturing)
            {
                try
                {
                    await StopCaptureWithTimeoutAsync(3000);
                }
                catch (NativeRestartRequiredException)
                {
                    // A native restart request is rethrown here and again by the outer handler, so
                    // the caller sees it. Any other stop failure is logged, and the rollback still
                    // tries to restart at 1080p.
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error("Switch4k", ex, "StopAsync during rollback (non-fatal)");
                }
            }
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-stop")) return;

            var target1080 = PickLegacyFallback(FourKDeliveryFormats(device), 0, 0);
            // The flag is set around the selection changes so that setting SelectedFormat does not
            // start its own capture restart. The only restart is the explicit
            // StartCaptureWithDeviceAsync call below. The finally block clears the flag even if a
            // setter throws.
            _suppressFormatRestart = true;
            try
            {
                SelectedFormat = target1080;
                SelectedFpsOption = target1080.DisplayFrameRate;
            }
            finally
            {
                _suppressFormatRestart = false;
            }

            Logger.Log("Switch4k", $"→ StartCaptureWithDeviceAsync (legacy 1080p60 rollback)");
            // This runs after the legacy fallback has been assigned and may overwrite it with the
            // baseline-policy format. When that policy finds nothing, the legacy pick stays in
            // place.
            ApplySafe1080pSelection(device);
            await StartCaptureWithDeviceAsync(device, null, null, 0, null);
            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "rollback-1080-after-start")) return;

            // The failure is recorded only after the restart returns and the session is still
            // current. A rollback abandoned by a device switch therefore leaves no safe-mode
            // record.
            if (persistSafeMode)
                CaptureService.RecordFailure(device.DevicePath, device.Name, reason);
            else
                Logger.Log("SafeMode", $"explicit 4K rollback did not persist safe_mode reason='{reason}'");
            try { ShowToast(L10n.L("toast/4k_rollback_to_1080p", reason)); }
            catch (Exception ex) { Logger.Error("Switch4k", ex, "ShowToast 4k_rollback_to_1080p"); }
        }
        catch (NativeRestartRequiredException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.Error("Switch4k", ex, "Rollback1080pFromFailedSwitchAsync FATAL — user may need to refresh manually");
            // The toast is best-effort here, and any exception from it is swallowed so this
            // handler cannot throw a second time.
            try { ShowToast(L10n.L("toast/4k_rollback_failed_manual_required")); } catch { }
        }
    }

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

    public CaptureDevice? Recommend4kTargetDevice { get; private set; }

    /// <summary>
    /// Schedule the 4K-availability banner for the current device session.
    ///
    /// Flow:
    ///   1. Bail if the device session changed, the feature is off (unless the
    ///      caller allows known devices), or the user dismissed the banner
    ///   2. Record the target device and the caller-probed signal size
    ///   3. After <paramref name="delayMs"/>, run a side-effect-free 1080p30
    ///      baseline probe for diagnostics
    /// </summary>
    public void ScheduleRecommend4kBanner(CaptureDevice device, int probedW, int probedH, int delayMs = 5000,
        bool allowKnownDeviceWithoutFeatureFlag = false)

    {
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-schedule")) return;
        if (!IsProgressive4kEnabled && !allowKnownDeviceWithoutFeatureFlag)
        {
            Logger.Log("Switch4k", $"ScheduleRecommend4kBanner skipped — v1_1_progressive_4k=false");
            return;
        }
        // Respect the user's "don't show this again" choice. The flag is keyed
        // by device path and name so re-plugging the same hardware keeps the
        // suppression.
        if (CaptureService.HasUserDismissed4kFor(device.DevicePath, device.Name))
        {
            Logger.Log("Switch4k", $"ScheduleRecommend4kBanner skipped — user previously dismissed for device='{device.Name}'");
            return;
        }
        Recommend4kTargetDevice = device;
        // Store the caller's probed signal dims; the caller-side probe is
        // ground truth for the banner.
        Recommend4kSignalWidth = probedW;
        Recommend4kSignalHeight = probedH;
        // The probe is fire-and-forget on the thread pool. It re-checks the captured session after
        // the delay and again after the probe, because the device may change while it waits.
        _ = Task.Run(async () =>
                    {
                        await Task.Delay(delayMs);
                        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-probe")) return;
                        try
                        {
                            // Diagnostics only: keep this probe side-effect free.
                            // The user must explicitly opt into high-frame rates
                            // because prior full-4K60 experiments proved unstable
                            // on common HDMI-to-USB capture chains.
                            var probe = await Services.NativeMediaFoundationEngine.TryProbeAsync(
                                device.DevicePath, 1920, 1080, 30.0, 12000, "recommend-banner");
                            if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "recommend-banner-after-probe")) return;
                            if (probe.Ok)
                            {
                                Logger.Log("Switch4k",
                                    $"★ 1080p30 baseline worked ({probe.Width}x{probe.Height}@{probe.ActualFps:F1}); candidate={CaptureUiPipelineDetector.PreferredResolutionLabel(device)}");
                            }
                            else
                            {
                                Logger.Log("Switch4k",
                                    $"1080p30 baseline probe status={probe.Status} msg='{probe.Message}'; candidate remains diagnostic-only");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Switch4k", $"diagnostic baseline probe crashed: {ex.Message}");
                        }
                    });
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

    public void DismissFourKUsb3Guidance()
    {
        Logger.Log("Switch4k", "User dismissed USB 3.x guidance for this device session");
        IsFourKUsb3GuidanceVisible = false;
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

    /// <summary>Opens a membership website destination. The lifetime CTS lets
    /// navigation cancel both verification and toast handling.</summary>
    public async Task<bool> OpenMembershipWebsiteAsync(
        Entitlement.MembershipWebsiteDestination destination,
        string? planId = null)
    {
        EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
            $"web-store/open-entry destination={destination} window={Services.MembershipWindow.ActiveWindowKind} ctsDisposed={_webStoreLifetime.IsCancellationRequested}");
        // Any earlier return or reconcile timer is cancelled before anything else, so each open
        // starts a fresh expiry window.
        CancelWebStoreReturn();
        if (System.Threading.Volatile.Read(ref _disposeStarted) != 0)
        {
            EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
                "web-store/open-blocked reason=dispose");
            return false;
        }
        // The launch epoch is stamped with the current account epoch and Pro state. Reconciliation
        // compares against these later to tell whether the purchase changed anything.
        var returnEpoch = _webStoreReturn.MarkLaunching(_accountEpoch, _hasProMembership);
        // From here on the purchase coordinator is entered, so every failing path below must call
        // ExitAsync to release it.
        await PurchaseMembershipCoordinator.EnterAsync(_licenseService.LicenseDir);
        var route = new Services.MembershipWindow.PurchaseRoute(destination, planId, returnEpoch);
        // An already-open membership window is re-routed in place instead of launching a second
        // bridge.
        if (Services.MembershipWindow.IsActive)
        {
            await Services.MembershipWindow.ApplyRouteAsync(
                route, Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
            return true;
        }
        var url = Localization.ActiveWebStoreUrl();
        if (destination == Entitlement.MembershipWebsiteDestination.ManageAccount)
            url = Localization.ActiveMembershipAccountUrl();

        // A URL that does not match the catalogue allow-list is never opened.
        if (!AccountEndpointResolver.IsAllowedCatalogueUri(url))
        {
            EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
                "web-store/open-blocked reason=catalogue-guardrail");
            await PurchaseMembershipCoordinator.ExitAsync(_licenseService.LicenseDir, _licenseService, this);
            return false;
        }

        var purchaseStarted = DateTime.UtcNow;
        // Open the bridge window first, perform the launch, and only after it
        // succeeds navigate the bridge to the destination. Failures release
        // ownership instead.
        if (!await Services.MembershipWindow.BridgeNavigateAsync(
                AccountRuntime, _accountRuntimeWaitObject,
                async (quotedOrigin, cancellationToken) =>
                {
                    // Seed the desktop session first.
                    if (_hasCloudAccount &&
                        !await EstablishDesktopLaunchSessionAsync(cancellationToken))
                    {
                        Services.MembershipWindow.CompleteBridgeAttempt(false);
                        EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
                            "web-store/bridge-launch-auth-failed");
                        await PurchaseMembershipCoordinator.ExitAsync(
                            _licenseService.LicenseDir, _licenseService, this);
                        return false;
                    }
                    var (uri, webReturn) = BuildMembershipLaunch(
                        destination, UsesStagingWebsite, planId, returnEpoch);
                    (bool ok, uint status) = await Services.MembershipWindow.NavigateBridgeToAsync(
                        new Uri(uri), quotedOrigin,
                        purchase: destination == Entitlement.MembershipWebsiteDestination.Purchase,
                        webReturn: webReturn);
                    // The attempt is completed whether or not navigation succeeded, so the window
                    // never waits on an attempt that has already ended.
                    Services.MembershipWindow.CompleteBridgeAttempt(ok);
                    if (ok)
                    {
                        EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
                            $"web-store/bridge-navigated status={status}");
                        return true;
                    }
                    bool replacing = await Services.MembershipWindow.ReplacementPendingAsync();
                    EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
                        $"web-store/bridge-failed status={status:X} replacing={replacing}");
                    if (!ok)
                        await PurchaseMembershipCoordinator.ExitAsync(
                            _licenseService.LicenseDir, _licenseService, this);
                    return ok;
                }))
        {
            // A false result from the bridge still counts as success while a membership window
            // stays active. This covers a replacement window taking over the route.
            return Services.MembershipWindow.IsActive;
        }
        Logger.Log("Account", "Membership destination opened in the bounded runtime window");
        if (destination == Entitlement.MembershipWebsiteDestination.Purchase)
            EntitlementAudit.Diagnostic(_licenseService.LicenseDir,
                $"web-store/purchase-open-started epoch={returnEpoch} proState={(_hasProMembership ? "pro" : "free")}");

        // Presentation is marked only after navigation succeeds, so activation and deactivation
        // notices refer to a shown page.
        _webStoreReturn.MarkPresented();
        try
        {
            // The callback runs on the captured synchronization context, so the expiry toast and
            // the reconcile start go through the UI context rather than a thread-pool thread.
            using var timeout = _webStoreLifetime.Token.Register(() =>
            {
                _webStoreReturn.ExpireOnce();
                ShowToast(L10n.L("pro/web_store_pending"));
                _ = ReconcileWebStoreReturnAsync();
            }, useSynchronizationContext: true);
            // Bounded wall-clock expiry also stops immediately if the user logs
            // out/replaces the account or switches to another launch URL.
            await Task.Delay(_featureFlags.WebStore.ReconcileTimeout, _webStoreLifetime.Token);
            return true;
        }
        catch (OperationCanceledException)
        {
            // After a cancellation, a purchase with no return still pending since the current
            // account epoch is cleared and reported as pending.
            if (!_webStoreReturn.HasPendingSince(_accountEpoch) &&
                destination == Entitlement.MembershipWebsiteDestination.Purchase)
            {
                _webStoreReturn.Clear();
                ShowToast(L10n.L("pro/web_store_pending"));
            }
            return true;
        }
    }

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
