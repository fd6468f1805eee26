/*
 * Handles four membership and capture flows: claiming a hardware membership code, tracking
 * capture-referral campaign availability and share links, and pushing membership-dependent
 * properties to the UI. It also plans a restart-based cold handoff from a fixed source capture
 * chip to an exact MS2130S target and settles planned startups whose claim has expired.
 * Account-bound flows capture the login epoch and region up front and recheck them after every
 * await. The handoff flow stages a request in the planned-launch store before asking for a
 * restart, and withdraws it if the restart is refused. Tier-0 planned launches are later verified
 * against what the claim promised.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Data;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Every recheck throws OperationCanceledException on drift, so a claim result never lands on
    /// an account other than the one the consent names.
    /// </summary>
    public async Task<HardwareClaimDisplayResult> ClaimHardwareMembershipAsync(string code, WindowsHardwareClaimConsent consent, CancellationToken cancellationToken = default)
    {
        // Local check that is true only while the authenticated session's account, the endpoint
        // region and the login epoch all still match the consent.
        bool BeneficiaryCurrent() => _accessTokenProvider.TryCaptureAuthenticatedSession(out var s)
            && s.AccountId == consent.Login.AccountId
            && AccountEndpoint.Region == consent.Region
            && _accessTokenProvider.IsCurrentLoginEpoch(consent.Login);
        if (!BeneficiaryCurrent()) throw new OperationCanceledException("Claim beneficiary changed");
        var epoch = consent.Login;
        var region = consent.Region;
        // The token refresh awaits, and a sign-out or region switch can happen meanwhile, so the
        // beneficiary is checked again right after it before the session is captured.
        await _accessTokenProvider.GetAccessTokenAsync(cancellationToken);
        if (!BeneficiaryCurrent() || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session) || session.AccountId != epoch.AccountId)
            throw new OperationCanceledException("Account changed");
        // Cleared before the server call, so a failed or cancelled claim does not leave an earlier
        // claim's date showing.
        LastHardwareClaimProUntil = null;
        var receipt = await _accountProfileClient.ClaimHardwareMembershipAsync(code, session.AccessToken, cancellationToken).ConfigureAwait(true);
        // A receipt naming another account is reported as a server error rather than a
        // cancellation, and its pro-until date is never stored.
        if (receipt.AccountId != session.AccountId) throw new AccountException(AccountErrorKind.ServerError, "CLAIM_UNCONFIRMED", "claim beneficiary mismatch");
        // Stored before the following epoch check, so the date stays set even when the method then
        // throws for an account change.
        LastHardwareClaimProUntil = receipt.EffectiveProUntil;
        if (region != AccountEndpoint.Region || !_accessTokenProvider.IsCurrentLoginEpoch(epoch)) throw new OperationCanceledException("Account changed");
        // The sync result is kept only to decide below whether the grant can be reported as
        // verified.
        var synced = await SyncEntitlementsAsync(cancellationToken).ConfigureAwait(true);
        if (region != AccountEndpoint.Region || !_accessTokenProvider.IsCurrentLoginEpoch(epoch)) throw new OperationCanceledException("Account changed");
        // VerifiedActiveSource is reported only when the sync succeeded and the granted id shows
        // up among the synced membership sources; otherwise the receipt alone decides between
        // AlreadyRecorded and Pending.
        if (synced && receipt.GrantId is { } grantId && MembershipSources.Any(grant => grant.GrantId == grantId)) return HardwareClaimDisplayResult.VerifiedActiveSource;
        return receipt.AlreadyClaimed ? HardwareClaimDisplayResult.AlreadyRecorded : HardwareClaimDisplayResult.Pending;
    }
    /// <summary>
    /// Visible only with a signed-in account and an open campaign; anything that changes either
    /// input must raise a change for this name, as the methods below and
    /// NotifyMembershipPresentation do.
    /// </summary>
    public bool IsCaptureReferralEntryVisible => CurrentAccountId is not null && _captureReferralAvailability.IsOpen;

    public async Task RefreshCaptureReferralAvailabilityAsync(CancellationToken cancellationToken = default)
    {
        var now = DateTimeOffset.UtcNow;
        // Returns without a network call while the cached availability still counts as fresh.
        if (!_captureReferralAvailability.NeedsRefresh(now)) return;
        var fetched = await _accountProfileClient.GetCaptureReferralConfigAsync(cancellationToken).ConfigureAwait(true);
        // Stamped with the time the answer arrived, not the time the request started, so network
        // latency is not counted against the cached answer.
        _captureReferralAvailability.Apply(fetched, DateTimeOffset.UtcNow);
        Logger.Log("Referral", $"campaign config {fetched} open={_captureReferralAvailability.IsOpen}");
        OnPropertyChanged(nameof(IsCaptureReferralEntryVisible));
    }

    /// <summary>
    /// Requires an account session; without one nothing is loaded.
    /// </summary>
    public async Task<CaptureReferralSummary?> LoadMyCaptureReferralAsync(CancellationToken cancellationToken = default)
    {
        if (CurrentAccountId is null) return null;
        var summary = await _accountProfileClient.GetMyCaptureReferralAsync(AccessTokenProvider, cancellationToken).ConfigureAwait(true);
        // A null summary leaves availability untouched. A non-null one feeds its campaign flag in
        // at once, so the entry's visibility follows the latest server answer without waiting for
        // a config refresh.
        if (summary is not null)
        {
            _captureReferralAvailability.ObserveCampaign(summary.CampaignEnabled, DateTimeOffset.UtcNow);
            OnPropertyChanged(nameof(IsCaptureReferralEntryVisible));
        }
        return summary;
    }


	    /// <summary>
	    /// Combines the capture host for the current region and staging choice, the invite locale
	    /// for the current UI language, and the summary's path and code. The link can change
	    /// between calls if the region or language changes.
	    /// </summary>
	    public string CaptureReferralShareLink(CaptureReferralSummary summary) =>
	        CoreLogic.CaptureReferralLinks.ShareLink(
	            MembershipPortalLinks.CaptureHost(AccountEndpoint.Region, UsesStagingWebsite),
	            MembershipPortalLinks.InviteWebLocale(L10n.GetCurrentLanguage()),
	            summary.LinkPath,
	            summary.Code);

    /// <summary>
    /// Raises change notifications for every membership-dependent property. Off the UI thread it
    /// re-enqueues itself and returns; with no dispatcher queue it runs on the calling thread.
    /// </summary>
    private void NotifyMembershipPresentation()
    {
        if (_dispatcherQueue?.HasThreadAccess == false)
        {
            _dispatcherQueue.TryEnqueue(NotifyMembershipPresentation);
            return;
        }
        var diagnostic = $"lab={PhoneAIControlLabPolicy.IsActive} verified={_entitlementStore.Verified} tier={MembershipTier} " +
            $"androidUsb={CanUseMembershipFeature(WindowsMembershipFeature.AndroidControl)} " +
            $"androidWireless={CanUseMembershipFeature(WindowsMembershipFeature.AndroidWirelessControl)} " +
            $"apple={CanUseMembershipFeature(WindowsMembershipFeature.IosControl)} receivers={CreationAllowance.LinkReceivers} ingress={CreationAllowance.LinkIngressSources}";
        // Logged only when the admission summary differs from the last one logged, so repeated
        // notifications with unchanged state add no log lines.
        if (_lastControlAdmissionDiagnostic != diagnostic)
        {
            _lastControlAdmissionDiagnostic = diagnostic;
            Logger.Log("ControlAdmission", diagnostic);
        }
        OnPropertyChanged(nameof(BrandBadgeText));
        OnPropertyChanged(nameof(MembershipTier));
        OnPropertyChanged(nameof(UsesMembershipV2));
        OnPropertyChanged(nameof(CreationAllowance));
        OnPropertyChanged(nameof(IsCaptureReferralEntryVisible));
        OnPropertyChanged(nameof(MembershipSources));
        OnPropertyChanged(nameof(MembershipSourceDetails));
        OnPropertyChanged(nameof(VerifiedMembershipQuotaDetail));
        OnPropertyChanged(nameof(PublishedMembershipFeatures));
        OnPropertyChanged(nameof(MembershipPlanComparison));
        OnPropertyChanged(nameof(HasPublishedLinkIngressQuota));
        OnPropertyChanged(nameof(HardwareMembershipDetail));
        OnPropertyChanged(nameof(IsCompositionUnlocked));
        OnPropertyChanged(nameof(IsExposureMonitorUnlocked));
        OnPropertyChanged(nameof(IsCustomLutUnlocked));
        OnPropertyChanged(nameof(IsBuiltinLutUnlocked));
        OnPropertyChanged(nameof(IsAndroidControlUnlocked));
        OnPropertyChanged(nameof(IsCurrentAndroidControlUnlocked));
        OnPropertyChanged(nameof(IsLinkQualityUnlocked));
        OnPropertyChanged(nameof(IsBeautyUnlocked));
        OnPropertyChanged(nameof(MembershipStatusDetail));
        OnPropertyChanged(nameof(IsImageAdjustmentUnlocked));
        OnPropertyChanged(nameof(IsGifExportUnlocked));
        OnPropertyChanged(nameof(IsHighlightUnlocked));
        OnPropertyChanged(nameof(IsReplayUnlocked));
        OnPropertyChanged(nameof(IsSilentReplayUnlocked));
        OnPropertyChanged(nameof(ReplayAccessBadge));
        OnPropertyChanged(nameof(GifAccessBadge));
        OnPropertyChanged(nameof(HighlightAccessBadge));
        OnPropertyChanged(nameof(SilentReplayAccessBadge));
        OnPropertyChanged(nameof(AdjustmentAccessBadge));
        OnPropertyChanged(nameof(BeautyAccessBadge));
        OnPropertyChanged(nameof(StreamingAccessBadge));
        OnPropertyChanged(nameof(FilterAccessBadge));
        OnPropertyChanged(nameof(LinkQualityAccessBadge));
        OnPropertyChanged(nameof(SeparateAudioAccessBadge));
        OnPropertyChanged(nameof(CurrentAndroidControlAccessBadge));
        OnPropertyChanged(nameof(ToolbarUpgradeVisibility));
        OnPropertyChanged(nameof(ToolbarUpgradeText));
        OnPropertyChanged(nameof(SignUpGiftDays));
        OnPropertyChanged(nameof(SignUpGiftSuffix));
        OnPropertyChanged(nameof(TrialDaysLeft));
    }

    /// <summary>
    /// Prefers the VID/PID of the identity the capture service currently holds. If that is blank,
    /// it falls back to the selected device, but only when the selection is not the target itself.
    /// Returns null when neither source applies.
    /// </summary>
    private string? ResolvePhysicalSwitchSourceVidPid(CaptureDevice target)
    {
        var current = CaptureDeviceIdentityPolicy.ExtractVidPid(_captureService.CurrentDeviceIdentity);
        if (!string.IsNullOrWhiteSpace(current)) return current;
        var selected = SelectedVideoDevice;
        return selected is not null && !IsSameCaptureDevice(selected, target)
            ? CaptureDeviceIdentityPolicy.ExtractVidPid(ToCaptureDeviceIdentity(selected))
            : null;
    }

    /// <summary>
    /// Returns NotApplicable unless the source is the fixed id below and the target is an exact
    /// MS2130S. It returns Accepted only once a launch request is staged and a restart is taken,
    /// and Failed for every guard that trips. Guards repeat after each await because the device
    /// list, the selection intent and disposal can all change meanwhile.
    /// </summary>
    private async Task<PhysicalDeviceColdHandoffResult> TryPlanMs2130ToMs2130sColdHandoffAsync(
        CaptureDevice target,
        string? sourceVidPid,
        long selectionIntent,
        string context)
    {
        const string sourcePid = "VID_345F&PID_2130";
        if (!string.Equals(sourceVidPid, sourcePid, StringComparison.OrdinalIgnoreCase) || !IsExactMs2130s(target))
            return PhysicalDeviceColdHandoffResult.NotApplicable;
        // A stale intent means a newer user choice has superseded this one. Disposal in progress
        // also stops the plan before anything is staged.
        if (!_captureSelectionIntentGate.IsExplicitSelectionInProgress ||
            !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent) || Volatile.Read(ref _disposeStarted) != 0)
            return PhysicalDeviceColdHandoffResult.Failed;

        var exactPath = target.DevicePath;
        // Take(2) is enough to tell zero, one or several matches apart; only a single match by
        // path is accepted.
        var exactMatches = VideoDevices
            .Where(candidate => IsExactMs2130s(candidate) &&
                string.Equals(candidate.DevicePath, exactPath, StringComparison.OrdinalIgnoreCase))
            .Take(2)
            .ToArray();
        if (exactMatches.Length != 1)
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='exact-target-not-unique' " +
                $"path='{exactPath}' matches={exactMatches.Length}");
            return PhysicalDeviceColdHandoffResult.Failed;
        }
        var exactTarget = exactMatches[0];

        var capabilities = await Services.CaptureService.EnumerateFormatsAsync(exactTarget).ConfigureAwait(true);
        // An empty format list gets one retry after 250 ms; if it is still empty, the guard below
        // rejects the handoff.
        if (capabilities.Count == 0)
        {
            await Task.Delay(250).ConfigureAwait(true);
            capabilities = await Services.CaptureService.EnumerateFormatsAsync(exactTarget).ConfigureAwait(true);
        }
        // Re-queried after the awaits. The match must be the same object found before, not merely
        // the same path, so a re-enumerated entry also fails.
        var refreshedMatches = VideoDevices
            .Where(candidate => IsExactMs2130s(candidate) &&
                string.Equals(candidate.DevicePath, exactPath, StringComparison.OrdinalIgnoreCase))
            .Take(2)
            .ToArray();
        // A null identity passes; only a capture service that now reports a different source id
        // blocks the handoff.
        var authoritySourceVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(_captureService.CurrentDeviceIdentity);
        if (capabilities.Count == 0 ||
            !_captureSelectionIntentGate.IsExplicitSelectionInProgress ||
            !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent) ||
            Volatile.Read(ref _disposeStarted) != 0 ||
            (authoritySourceVidPid is not null &&
                !string.Equals(authoritySourceVidPid, sourcePid, StringComparison.OrdinalIgnoreCase)) ||
            refreshedMatches.Length != 1 || !ReferenceEquals(refreshedMatches[0], exactTarget))
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='authority-changed-or-no-cap' " +
                $"path='{exactPath}' caps={capabilities.Count} " +
                $"matches={refreshedMatches.Length}");
            return PhysicalDeviceColdHandoffResult.Failed;
        }
        // Only one planned launch may exist at a time, whether already active in this process or
        // staged for the next start.
        if (_activePlannedCaptureLaunch is not null || _plannedCaptureLaunchStore.PeekRequested() is not null)
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                "context='" + context + "' reason='planned-intent-already-active'");
            return PhysicalDeviceColdHandoffResult.Failed;
        }

        var profile = DeviceProfile.From(exactTarget.DevicePath, exactTarget.Name);
        var fallback = PickLegacyFallback(capabilities, profile.VendorId, profile.ProductId);
        // "N" gives 32 hex digits with no hyphens.
        var requestId = Guid.NewGuid().ToString("N");
        if (!_plannedCaptureLaunchStore.Stage(
            requestId, ToCaptureDeviceIdentity(exactTarget),
            "VID_345F&PID_2132", 0, Environment.ProcessId, 0,
            capabilities, ChipFamily.MS2130S, fallback))
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='stage-failed' path='{exactPath}'");
            return PhysicalDeviceColdHandoffResult.Failed;
        }

        Logger.Log("PlannedLaunch", $"MS2130->MS2130S cold handoff staged request={requestId} " +
            $"context='{context}' path='{exactPath}' caps={capabilities.Count}");
        // The restart outcome is compared by enum order below.
        ApplicationRestartCoordinator.Request("planned-ms2130-to-ms2130s-tier0", out var restart);
        // Results up to AlreadyScheduled count as accepted. Any worse result completes the staged
        // request at once, so it does not linger for the next start.
        if (restart <= ApplicationRestartRequestResult.AlreadyScheduled)
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-accepted",
                $"context='{context}' request={requestId} restart={restart}");
            return PhysicalDeviceColdHandoffResult.Accepted;
        }
        _plannedCaptureLaunchStore.Complete(requestId);
        PnpTrace.Event("VM", "physical-switch.cold-handoff-failed",
            $"context='{context}' request={requestId} restart={restart}");
        return PhysicalDeviceColdHandoffResult.Failed;
    }

    /// <summary>
    /// Detaches the pending expiry token source atomically, so concurrent callers cannot both
    /// cancel it. The request id is cleared even when nothing was pending, and an already disposed
    /// source is ignored.
    /// </summary>
    private void CancelPlannedStartupExpiryFallback(string reason)
    {
        var active = Interlocked.Exchange(ref _plannedStartupExpiryCts, null);
        _plannedStartupExpiryRequestId = null;
        if (active is null) return;
        try { active.Cancel(); }
        catch (ObjectDisposedException) { }
        // Logged only when a token source was actually taken and cancelled.
        Logger.Log("PlannedLaunch", $"cancelled exact-device expiry fallback reason='{reason}'");
    }

    /// <summary>
    /// Waits one claim TTL plus 500 ms, then settles the expired startup on the UI thread. With a
    /// 10 s TTL, that is a 10.5 s wait. On cancellation, a missing dispatcher or a failed enqueue,
    /// it only releases the owner.
    /// </summary>
    private async Task RecheckPlannedStartupAfterExpiryAsync(
        PlannedCaptureLaunchRequest request,
        CancellationTokenSource owner)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run on a pool thread, which is why the
            // dispatcher access is checked afterwards.
            await Task.Delay(PlannedCaptureLaunchStore.ClaimTtl + TimeSpan.FromMilliseconds(500), owner.Token)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException) { ReleasePlannedStartupExpiryOwner(owner); return; }
        if (_dispatcherQueue?.HasThreadAccess == true)
            SettleExpiredPlannedStartupOnUiThread();
        else if (_dispatcherQueue is null ||
                 !_dispatcherQueue.TryEnqueue(SettleExpiredPlannedStartupOnUiThread))
            ReleasePlannedStartupExpiryOwner(owner);

        // Settling is the expiry callback's work: it releases the owner, restores a normal
        // selection or re-arms for a newer request.
        void SettleExpiredPlannedStartupOnUiThread() => OnPlannedStartupExpiryElapsed(owner, request);
    }

    /// <summary>
    /// Only tier-0 claims are checked; other tiers pass as healthy with an empty reason. The device
    /// must be selected and capturing from the same path, at exactly the claimed resolution within
    /// 1920x1080. The claimed rate must be in (0, 62], and the measured rate positive and no higher
    /// than the ceiling.
    /// </summary>
    private bool IsPlannedTierZeroDeliveryHealthy(
        CaptureDevice device,
        PlannedCaptureLaunchClaim claim,
        out string failureReason)
    {
        failureReason = string.Empty;
        if (claim.TargetTier != 0) return true;

        var actualWidth = _captureService.CurrentWidth;
        var actualHeight = _captureService.CurrentHeight;
        var measuredFps = _captureService.MeasuredFps;
        var claimedFps = claim.Format.MaxFrameRate;
        // For a claimed 60 fps, the tolerance is max(2, 3) = 3 and the ceiling is min(62.5, 63) =
        // 62.5. For 30 fps, the tolerance is 2 and the ceiling is 32, so a measured 33 fails.
        var tolerance = Math.Max(2.0, claimedFps * 0.05);
        var operationalCeiling = Math.Min(62.5, claimedFps + tolerance);
        var healthy = IsSameSelectedVideoDevice(device) &&
                      _captureService.IsCapturing &&
                      string.Equals(_captureService.CurrentDeviceIdentity, device.DevicePath,
                          StringComparison.OrdinalIgnoreCase) &&
                      actualWidth > 0 && actualHeight > 0 &&
                      actualWidth <= 1920 && actualHeight <= 1080 &&
                      actualWidth == claim.Format.Width &&
                      actualHeight == claim.Format.Height &&
                      claimedFps > 0 && claimedFps <= 62 &&
                      measuredFps > 0 && measuredFps <= operationalCeiling;
        // Logged on every tier-0 check, healthy or not, with the claimed and actual figures side
        // by side.
        Logger.Log("PlannedLaunch", $"verify tier0 delivery request={claim.RequestId} " +
            $"claim={claim.Format.Width}x{claim.Format.Height}@{claimedFps:F3} " +
            $"ACT={actualWidth}x{actualHeight}@{measuredFps:F1} " +
            $"ceiling={operationalCeiling:F1} healthy={healthy}");
        // The reason carries the actual resolution and measured rate that failed; it stays empty
        // when healthy.
        if (!healthy)
            failureReason = $"tier0_actual_not_safe:{actualWidth}x{actualHeight}@{measuredFps:F1}";
        return healthy;
    }
}
