/*
 * Manages creation reservations, hardware membership claims, membership notifications, offline
 * lease restore and MS2130 to MS2130S planned launches. ReserveCreationAsync takes an admission
 * snapshot, refreshes the token and captures the session, then acquires a server slot.
 * ExecuteReservedCreationAsync wraps a creation callback in that reservation. Claiming a hardware
 * membership sends the code, checks the receipt, then re-syncs entitlements and looks for the
 * granted source. A cold handoff stages a planned launch and asks for a restart.
 * SchedulePlannedStartupExpiryFallback arms a delayed recheck whose CancellationTokenSource is
 * shared through _plannedStartupExpiryCts and _plannedStartupExpiryRequestId. If no capture has
 * started by then, the recheck starts capture on the exact launch device.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Sentry;
using Windows.Graphics.Imaging;
using Windows.Media.FaceAnalysis;
using System.IO.Compression;
using System.Text.Encodings.Web;
using Windows.Storage;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Passes the store's v2 flag and the feature to WindowsMembershipAccess. A false result makes
    /// ReserveCreationAsync return null without contacting the server.
    /// </summary>
    private bool RequiresCommercialCreationAllowance(WindowsMembershipFeature feature)
        => WindowsMembershipAccess.RequiresCommercialReservation(_entitlementStore.UsesMembershipV2, feature);
    /// <summary>
    /// Concurrent outputs are always allowed when the store is not on v2. Under v2 the
    /// SimultaneousOutputs feature alone decides.
    /// </summary>
    internal bool StudioConcurrentOutputAllowed
        => !_entitlementStore.UsesMembershipV2 || CanUseMembershipFeature(WindowsMembershipFeature.SimultaneousOutputs);

    /// <summary>
    /// Reserves a server-owned creation slot from the current account when the
    /// current v2 decision requires one. v1 clients deliberately do not
    /// require a slot.
    /// </summary>
    public async Task<CreationReservation?> ReserveCreationAsync(
        WindowsMembershipFeature feature,
        CreationReservationKind kind = CreationReservationKind.Workstation,
        System.Threading.CancellationToken cancellationToken = default)
    {
        // A null result means no slot is needed. ExecuteReservedCreationAsync treats null as
        // admitted, because `null?.CanAdmit == false` is false.
        if (!RequiresCommercialCreationAllowance(feature))
            return null;

        // The delegate is called again after each await, so an admission change during the awaits
        // is caught. The endpoint is captured now, so the acquire below uses this snapshot even if
        // AccountEndpoint changes later.
        var admissionIsCurrent = CaptureMembershipAdmission(feature);
        var endpoint = AccountEndpoint;
        // This check runs before any await. A stale admission here is reported as a quota failure,
        // while a change after the refresh is reported as cancellation.
        if (!admissionIsCurrent())
            throw new CreationReservationException("QUOTA_UNAVAILABLE");

        // The returned token is discarded. Awaiting it first means the session captured next
        // reflects the refreshed credentials.
        await _accessTokenProvider.GetAccessTokenAsync(cancellationToken);
        // The account or admission may change while the token refreshes. Either change, or no
        // authenticated session, aborts as a cancellation.
        if (!admissionIsCurrent() || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session))
            throw new OperationCanceledException("Creation identity changed");

        // Link-sender reservations get a new 32-hex-digit id ("N" format) on every call.
        // Workstation reservations reuse the persistent install id, so repeated workstation
        // reservations from this installation carry the same id.
        var occurrenceId = kind == CreationReservationKind.LinkSender
            ? Guid.NewGuid().ToString("N")
            : AppSettings.Instance.GetOrCreateInstallId();
        // The predicate combines the admission snapshot with cancellation, so the reservation can
        // consult both after this method returns.
        return await CreationReservation.AcquireAsync(
            endpoint,
            session,
            occurrenceId,
            kind,
            () => admissionIsCurrent() && !cancellationToken.IsCancellationRequested,
            cancellationToken,
            refreshingTokenProvider: _accessTokenProvider);
    }

    /// <summary>
    /// Checks the owner, applies the local output limit and reserves a slot, then runs create. The
    /// reservation is disposed by await using only when create's task finishes or throws, so the
    /// slot is held for that whole await.
    /// </summary>
    private async Task<T> ExecuteReservedCreationAsync<T>(
        WindowsMembershipFeature feature,
        Func<bool> current,
        Func<Task<T>> create)
    {
        // current is the caller's ownership predicate. It is checked both before and after the
        // reservation await.
        if (!current())
            throw new OperationCanceledException("Creation owner changed");

        if (RequiresCommercialCreationAllowance(feature))
        {
            // A fixed outer-client quota intentionally preserves no queue or
            // deferred work. Cheaply reject while this process already owns an
            // output; the live workstation reservation enforces cross-device
            // truth before every new owner starts.
            if (IsRecording || Studio.StudioSession.HasOutputOwnership)
                throw new CreationReservationException("CREATION_LIMIT_REACHED");
        }

        // No cancellation token is passed here, so the acquire runs with the default token.
        await using var reservation = await ReserveCreationAsync(
            feature,
            CreationReservationKind.Workstation);
        // A null reservation passes this check, while a reservation that reports it cannot admit
        // aborts before create runs.
        if (!current() || reservation?.CanAdmit == false)
            throw new OperationCanceledException("Creation admission changed");
        return await create();
    }

    /// <summary>
    /// CREATION_LIMIT_REACHED and QUOTA_BUSY show the busy text. Every other code, including
    /// QUOTA_UNAVAILABLE, shows the unavailable text.
    /// </summary>
    private void ShowCreationAdmissionFailure(CreationReservationException error)
    {
        var code = error.Code;
        ShowToast(code == "CREATION_LIMIT_REACHED" || code == "QUOTA_BUSY"
            ? L10n.L("windows/tiers/quota_busy")
            : L10n.L("windows/tiers/quota_unavailable"));
    }

    // A v2 claim keeps the account on the current tier until it finishes, so
    // these only describe the session-wide signal. The hardware dialog uses
    // the exact receipt right after a claim—the session verification that
    // follows is what actually switches the tier.
    public DateTimeOffset? LastHardwareClaimProUntil { get; private set; }

    /// <summary>
    /// Claims a QR-earned hardware membership into the signed-in account and
    /// re-verifies the session. Returns
    /// <see cref="HardwareClaimDisplayResult.VerifiedActiveSource"/> only when
    /// a live server grant is confirmed as an active membership source; every
    /// other outcome is reported to the caller for honest presentation. Throws
    /// <see cref="AccountException"/> with a stable SCREAMING_SNAKE code.
    /// </summary>
    public async Task<HardwareClaimDisplayResult> ClaimHardwareMembershipAsync(
        string code,
        WindowsHardwareClaimConsent consent,
        CancellationToken cancellationToken = default)
    {
        // The consent is bound to a login epoch and region. Checking before any await rejects a
        // consent from a previous login or region without contacting the server.
        if (!IsBoundDeviceLinkClaimCurrent(consent.Login, consent.Region))
            throw new OperationCanceledException("Claim beneficiary changed");
        var epoch = consent.Login;
        var region = consent.Region;

        // After the refresh, three things must still hold: the consent is current, a session can
        // be captured, and the session's account equals the consent's account.
        await _accessTokenProvider.GetAccessTokenAsync(cancellationToken);
        if (!IsBoundDeviceLinkClaimCurrent(epoch, region)
            || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session)
            || session.AccountId != epoch.AccountId)
        {
            throw new OperationCanceledException("Account changed");
        }

        // This is cleared before the server call, so a failed or mismatched claim leaves null
        // rather than a previous receipt's date.
        LastHardwareClaimProUntil = null;
        var receipt = await _accountProfileClient.ClaimHardwareMembershipAsync(
            code,
            session.AccessToken,
            cancellationToken);
        // A receipt naming a different account is rejected as CLAIM_UNCONFIRMED, and
        // LastHardwareClaimProUntil stays null.
        if (receipt.AccountId != session.AccountId)
        {
            throw new AccountException(
                AccountErrorKind.ServerError,
                "CLAIM_UNCONFIRMED",
                "claim beneficiary mismatch");
        }
        // It is set before the post-claim identity checks, so it stays set even if the method then
        // throws OperationCanceledException.
        LastHardwareClaimProUntil = receipt.EffectiveProUntil;

        // A refresh is not a restartable timer: stale identity must not
        // resume fetching the replacement account.
        if (region != AccountEndpoint.Region || !_accessTokenProvider.IsCurrentLoginEpoch(epoch))
            throw new OperationCanceledException("Account changed");
        // Region and login epoch are checked both before and after the sync. A switch during the
        // await discards the result instead of reporting it.
        var granted = await SyncEntitlementsAsync(cancellationToken);
        if (region != AccountEndpoint.Region || !_accessTokenProvider.IsCurrentLoginEpoch(epoch))
            throw new OperationCanceledException("Account changed");
        // VerifiedActiveSource needs all of these: the sync granted, the receipt has a GrantId,
        // and MembershipSources holds a non-revoked DesktopHardwareClaim with that code and a
        // ProUntil. Otherwise AlreadyClaimed selects SameSessionAlreadyClaimed. For example, a
        // granted sync with a revoked source and AlreadyClaimed false yields TransientOrNotSigned.
        return granted && receipt.GrantId is not null && MembershipSources.Any(source =>
            source.Kind == EntitlementSourceKind.DesktopHardwareClaim &&
            source.SourceCode == receipt.GrantId &&
            !source.Revoked && source.ProUntil is not null)
            ? HardwareClaimDisplayResult.VerifiedActiveSource
            : receipt.AlreadyClaimed
                ? HardwareClaimDisplayResult.SameSessionAlreadyClaimed
                : HardwareClaimDisplayResult.TransientOrNotSigned;
    }

    // Image adjustment follows the subscription tier.
    public bool IsImageAdjustmentUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Adjustment);

    // GIF export follows the subscription tier.
    public bool IsGifExportUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Gif);

    // Highlight and replay follow the subscription tier.
    public bool IsHighlightUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Highlight);
    public bool IsReplayUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Replay);
    public bool IsSilentReplayUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.SilentReplay);
    /// <summary>
    /// Unlike the properties above, this looks up a string key in the store and passes
    /// IsPririliaDevice. IsDevUnlocked forces true whatever the store says.
    /// </summary>
    private bool IsCapabilityUnlocked(string key)
        => _entitlementStore.IsFeatureUnlocked(
               key,
               IsPririliaDevice) || IsDevUnlocked;

    /// <summary>
    /// Off the UI thread, the method re-enqueues itself and returns. With no dispatcher,
    /// `HasThreadAccess == false` is false, so it runs on the calling thread.
    /// </summary>
    private void NotifyMembershipPresentation()
    {
        if (_dispatcherQueue?.HasThreadAccess == false)
        {
            _dispatcherQueue.TryEnqueue(NotifyMembershipPresentation);
            return;
        }

        // Every transition logs who is locally admitted to control features
        // and the remote receiver allowance.
        var controlAdmission =
            $"lab={PhoneAIControlLabPolicy.IsActive} verified={_entitlementStore.Verified} tier={MembershipTier} " +
            $"androidUsb={CanUseMembershipFeature(WindowsMembershipFeature.AndroidControl)} " +
            $"androidWireless={CanUseMembershipFeature(WindowsMembershipFeature.AndroidWirelessControl)} " +
            $"apple={CanUseMembershipFeature(WindowsMembershipFeature.IosControl)} " +
            $"receivers={CreationAllowance.LinkReceivers} " +
            $"ingress={CreationAllowance.LinkIngressSources}";
        // The summary is logged only when it differs from the previous one, so repeated
        // notifications with unchanged admission add no log lines.
        if (_lastControlAdmissionDiagnostic != controlAdmission)
        {
            _lastControlAdmissionDiagnostic = controlAdmission;
            Logger.Log("ControlAdmission", controlAdmission);
        }

        // Each membership-derived property is computed on read, so each must be raised here. A new
        // tier-dependent property left off this list will not refresh its bindings.
        OnPropertyChanged(nameof(BrandBadgeText));
        OnPropertyChanged(nameof(MembershipTier));
        OnPropertyChanged(nameof(UsesMembershipV2));
        OnPropertyChanged(nameof(CreationAllowance));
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
    }

    /// <summary>
    /// The cache is created on first use and reused afterwards. Its file lives under
    /// DistributionChannel.LocalDataRoot.
    /// </summary>
    private IOfflineLeaseCache OfflineLeaseCache
        => _offlineLeaseCache ??= new FileOfflineLeaseCache(
            Path.Combine(DistributionChannel.LocalDataRoot,
                "entitlement-offline-lease.json"));

    /// <summary>
    /// Keeps only locally verified lease evidence and restores it when the
    /// online refresh fails because the client is offline.
    /// </summary>
    private bool OfflineLeaseAfterRefresh(bool refreshed)
    {
        var now = DateTimeOffset.UtcNow;
        var credential = _accountTokenStore.Load();
        // On a successful refresh, the last verified proof is saved only when it belongs to the
        // stored credential's account. The method returns true whether or not it saved.
        if (refreshed)
        {
            if (_entitlementSync.LastVerifiedProof is { } proof
                && credential?.AccountId == proof.AccountId)
            {
                // The trusted floor is advanced from the previously cached floor rather than
                // reset.
                OfflineLeaseCache.Save(new CachedOfflineLease(
                    proof,
                    OfflineLeasePolicy.NextFloor(OfflineLeaseCache.Load()?.TrustedFloor, now)));
            }
            return true;
        }

        // Only refresh statuses that OfflineLeasePolicy classes as offline may fall back to the
        // cache. Any other failure returns false and leaves the cache untouched.
        if (!OfflineLeasePolicy.IsOfflineFailure(_entitlementSync.LastRefreshStatus))
            return false;

        var cached = OfflineLeaseCache.Load();
        var endpoint = AccountEndpoint;
        // Trimming the trailing slash lets base URIs written with and without one compare equal in
        // the policy checks.
        var normalizedApi = endpoint.ApiBaseUri.ToString().TrimEnd('/');
        // RejectReason returns null to accept, or a reason string. Its inputs include a pending
        // logout, whether an access token is held, and whether the store is already verified.
        var reject = OfflineLeasePolicy.RejectReason(
            cached,
            credential,
            credential is not null &&
                _accountTokenStore.IsLogoutPending(credential),
            !string.IsNullOrEmpty(_accessTokenProvider.AccessToken),
            _entitlementStore.Verified,
            endpoint.ExpectedLeaseRegion,
            normalizedApi,
            now);
        // The artifact binding check runs only after the policy accepted. The null-forgiving
        // cached! relies on RejectReason never returning null for a missing cache.
        if (reject is null &&
            !OfflineLeasePolicy.ArtifactShapeAccepted(
                cached!.Proof.LeaseJson,
                normalizedApi,
                ArtifactBoundLeaseEvidence.TryLoadDefault))
        {
            reject = "artifact_binding_mismatch";
        }
        if (reject is not null)
        {
            // no_cache and online_session are routine non-restores and are not logged. Every other
            // reason is logged.
            if (reject != "no_cache" && reject != "online_session")
                Logger.Log("Membership", "Offline lease not restored: " + reject);
            return false;
        }

        // The cached proof goes through the same verification as an online
        // lease instead of a second, more permissive validator.
        var proofForGate = cached!.Proof;
        // Validation is pinned to the proof's own region and account, not the current endpoint's.
        var apply = _entitlementStore.ApplyVerifiedLease(
            proofForGate.LeaseJson,
            proofForGate.Signature,
            proofForGate.Kid,
            now,
            new FileWatermarkStore(),
            validationRegion: proofForGate.Region,
            validationAccountId: proofForGate.AccountId);
        Logger.Log("Membership", "Offline lease restore: " + apply.Status);
        // A proof that fails validation is removed, so later offline refreshes do not retry it.
        if (!apply.Granted)
        {
            OfflineLeaseCache.Clear();
            return false;
        }

        // On success the same proof is kept and only its trusted floor moves forward.
        OfflineLeaseCache.Save(cached with
        {
            TrustedFloor = OfflineLeasePolicy.NextFloor(cached.TrustedFloor, now)
        });
        return true;
    }

    /// <summary>
    /// True only for a capture card with a non-blank path whose extracted VID:PID equals
    /// Ms2130sVidPid, ignoring case.
    /// </summary>
    private static bool IsExactMs2130s(CaptureDevice? device)
    {
        if (device?.IsCaptureCard != true || string.IsNullOrWhiteSpace(device.DevicePath))
            return false;
        var vidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(
            ToCaptureDeviceIdentity(device));
        return string.Equals(vidPid, Ms2130sVidPid, StringComparison.OrdinalIgnoreCase);
    }

    private string? ResolvePhysicalSwitchSourceVidPid(CaptureDevice target)
    {
        // The service's committed stream authority must win over UI state. If
        // it is unavailable, compare independent PnP identities rather than
        // friendly names so duplicate devices cannot alias.
        var committed = CaptureDeviceIdentityPolicy.ExtractVidPid(
            _captureService.CurrentDeviceIdentity);
        // The service's committed identity is used whenever it yields a VID:PID.
        if (!string.IsNullOrWhiteSpace(committed)) return committed;
        // With no committed identity, there is no source when nothing is selected or the selection
        // is the target itself, so null is returned.
        if (SelectedVideoDevice is not { } selected ||
            IsSameCaptureDevice(selected, target)) return null;
        return CaptureDeviceIdentityPolicy.ExtractVidPid(
            ToCaptureDeviceIdentity(selected));
    }

    /// <summary>
    /// Returns NotApplicable unless the source is MS2130 and the target is an exact MS2130S. Every
    /// rejection returns Failed, and Accepted is returned only after the restart request succeeds.
    /// </summary>
    private async Task<PhysicalDeviceColdHandoffResult>
        TryPlanMs2130ToMs2130sColdHandoffAsync(
            CaptureDevice target,
            string? sourceVidPid,
            long selectionIntent,
            string context)
    {
        // Switching from an MS2130 to an MS2130S is staged as a planned launch
        // and completed through an application restart instead of a live switch.
        if (!string.Equals(sourceVidPid, Ms2130VidPid, StringComparison.OrdinalIgnoreCase) ||
            !IsExactMs2130s(target))
        {
            return PhysicalDeviceColdHandoffResult.NotApplicable;
        }
        // The caller's explicit selection must still be the current intent, and disposal must not
        // have begun.
        if (!_captureSelectionIntentGate.IsExplicitSelectionInProgress ||
            !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent) ||
            Volatile.Read(ref _disposeStarted) != 0)
        {
            return PhysicalDeviceColdHandoffResult.Failed;
        }

        var exactDevicePath = target.DevicePath;
        // Take(2) is enough to tell zero, one and several matches apart; only exactly one passes.
        var preflightMatches = VideoDevices
            .Where(candidate => IsExactMs2130s(candidate) &&
                string.Equals(candidate.DevicePath, exactDevicePath, StringComparison.OrdinalIgnoreCase))
            // Detect duplicates without materializing the entire device list.
            .Take(2)
            .ToArray();
        if (preflightMatches.Length != 1)
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='exact-target-not-unique' " +
                $"path='{exactDevicePath}' matches={preflightMatches.Length}");
            return PhysicalDeviceColdHandoffResult.Failed;
        }

        // Formats may not be available right away; retry once after a short
        // delay, then re-resolve the target and the active authority.
        var exactTarget = preflightMatches[0];
        var formats = await CaptureService.EnumerateFormatsAsync(exactTarget);
        if (formats.Count == 0)
        {
            // This is a single fixed 250 ms retry. A second empty list is rejected below.
            await Task.Delay(250);
            formats = await CaptureService.EnumerateFormatsAsync(exactTarget);
        }
        // The list is queried again after the awaits, and the match must be the same object
        // instance as before, so a re-enumerated entry fails.
        var matches = VideoDevices
            .Where(candidate => IsExactMs2130s(candidate) &&
                string.Equals(candidate.DevicePath, exactDevicePath, StringComparison.OrdinalIgnoreCase))
            // Detect duplicates without materializing the entire device list.
            .Take(2)
            .ToArray();
        // A null active identity is allowed. Any committed identity other than MS2130 rejects the
        // handoff.
        var activeVidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(
            _captureService.CurrentDeviceIdentity);
        if (formats.Count == 0 ||
            !_captureSelectionIntentGate.IsExplicitSelectionInProgress ||
            !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionIntent) ||
            Volatile.Read(ref _disposeStarted) != 0 ||
            (activeVidPid != null &&
             !string.Equals(activeVidPid, Ms2130VidPid, StringComparison.OrdinalIgnoreCase)) ||
            matches.Length != 1 || !ReferenceEquals(matches[0], exactTarget))
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='authority-changed-or-no-cap' " +
                $"path='{exactDevicePath}' caps={formats.Count} " +
                $"matches={matches.Length}");
            return PhysicalDeviceColdHandoffResult.Failed;
        }
        // Only one planned launch may exist at a time: an in-process active launch or a stored
        // requested launch both block staging.
        if (_activePlannedCaptureLaunch != null ||
            _plannedCaptureLaunchStore.PeekRequested() != null)
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='planned-intent-already-active'");
            return PhysicalDeviceColdHandoffResult.Failed;
        }

        var profile = DeviceProfile.From(exactTarget.DevicePath, exactTarget.Name);
        // The fallback format is picked from the enumerated formats using the target's vendor and
        // product IDs.
        var fallback = PickLegacyFallback(formats, profile.VendorId, profile.ProductId);
        var requestId = Guid.NewGuid().ToString("N");
        // The request is stored under requestId together with the exact target identity, the
        // current process id, the enumerated formats and the fallback.
        if (!_plannedCaptureLaunchStore.Stage(
                requestId,
                ToCaptureDeviceIdentity(exactTarget),
                Ms2130sVidPid,
                0,
                Environment.ProcessId,
                0,
                formats,
                SelvoNor.Services.ChipFamily.MS2130S,
                fallback))
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-rejected",
                $"context='{context}' reason='stage-failed' path='{exactDevicePath}'");
            return PhysicalDeviceColdHandoffResult.Failed;
        }
        Logger.Log("PlannedLaunch",
            $"MS2130->MS2130S cold handoff staged request={requestId} " +
            $"context='{context}' path='{exactDevicePath}' caps={formats.Count}");
        ApplicationRestartCoordinator.Request(
            "planned-ms2130-to-ms2130s-tier0",
            out var restart);
        // Both Accepted and Duplicate leave the staged request in place for the restarted process.
        if (restart == ApplicationRestartRequestResult.Accepted ||
            restart == ApplicationRestartRequestResult.Duplicate)
        {
            PnpTrace.Event("VM", "physical-switch.cold-handoff-accepted",
                $"context='{context}' request={requestId} restart={restart}");
            return PhysicalDeviceColdHandoffResult.Accepted;
        }
        // Any other restart result completes the staged request rather than leaving it staged.
        _plannedCaptureLaunchStore.Complete(requestId);
        PnpTrace.Event("VM", "physical-switch.cold-handoff-failed",
            $"context='{context}' request={requestId} restart={restart}");
        return PhysicalDeviceColdHandoffResult.Failed;
    }

    /// <summary>
    /// Re-arming for a request id that is already armed does nothing. A different request cancels
    /// the previous timer first.
    /// </summary>
    private void SchedulePlannedStartupExpiryFallback(PlannedCaptureLaunchRequest request)
    {
        if (Volatile.Read(ref _disposeStarted) != 0)
            return;

        if (_plannedStartupExpiryCts != null &&
            string.Equals(_plannedStartupExpiryRequestId, request.RequestId, StringComparison.Ordinal))
        {
            return;
        }
        CancelPlannedStartupExpiryFallback("request-replaced");
        // The worker started below owns this CTS and disposes it through
        // ReleasePlannedStartupExpiryOwner.
        var owner = new CancellationTokenSource();
        _plannedStartupExpiryRequestId = request.RequestId;
        _plannedStartupExpiryCts = owner;
        Logger.Log("PlannedLaunch",
            $"armed exact-device expiry fallback request={request.RequestId} " +
            $"ttlMs={(int)PlannedCaptureLaunchStore.ClaimTtl.TotalMilliseconds}");
        // The task is not awaited; the worker releases its owner on every exit path.
        _ = RecheckPlannedStartupAfterExpiryAsync(request, owner);
    }

    private void CancelPlannedStartupExpiryFallback(string reason)
    {
        // Exchange lets only one caller take and cancel a given CTS. The request id is cleared
        // even when nothing was armed.
        var owner = Interlocked.Exchange(ref _plannedStartupExpiryCts, null);
        _plannedStartupExpiryRequestId = null;
        if (owner == null)
            return;
        try
        {
            owner.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
        // No dispose here: the armed worker owns this CTS and disposes it
        // after observing the cancelled token, avoiding a cancel/dispose race.
        Logger.Log("PlannedLaunch",
            $"cancelled exact-device expiry fallback reason='{reason}'");
    }

    /// <summary>
    /// The shared fields are cleared only if this owner is still installed, so a superseded worker
    /// cannot erase a newer timer's state. The worker always disposes its own CTS.
    /// </summary>
    private void ReleasePlannedStartupExpiryOwner(CancellationTokenSource owner)
    {
        if (ReferenceEquals(
                Interlocked.CompareExchange(ref _plannedStartupExpiryCts, null, owner),
                owner))
        {
            _plannedStartupExpiryRequestId = null;
        }
        owner.Dispose();
    }

    private async Task RecheckPlannedStartupAfterExpiryAsync(
        PlannedCaptureLaunchRequest request,
        CancellationTokenSource owner)
    {
        try
        {
            // Waiting an extra 500 ms past ClaimTtl means the recheck runs after the claim has
            // expired; with a 10 s TTL it runs after 10.5 s.
            await Task.Delay(
                PlannedCaptureLaunchStore.ClaimTtl + TimeSpan.FromMilliseconds(500),
                owner.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            ReleasePlannedStartupExpiryOwner(owner);
            return;
        }

        // Apply is meant for the UI thread. Its finally releases the owner on every return,
        // including the early ones.
        void Apply()
        {
            try
            {
                // This first check only skips and traces. The same conditions are checked again
                // under _captureStartLock, because other threads change these fields.
                if (owner.Token.IsCancellationRequested ||
                    !ReferenceEquals(_plannedStartupExpiryCts, owner) ||
                    !string.Equals(_plannedStartupExpiryRequestId, request.RequestId, StringComparison.Ordinal))
                {
                    PnpTrace.Event("VM", "planned-expiry.fallback-skipped",
                        $"request={request.RequestId} current={IsCurrentPlannedStartupLaunch(request)}");
                    return;
                }

                PnpTrace.Event("VM", "planned-expiry.fallback-check",
                    $"request={request.RequestId} capturing={_captureService.IsCapturing} " +
                    $"generation={_captureOperationGeneration}");
                bool startedByOtherPath;
                lock (_captureStartLock)
                {
                    if (owner.Token.IsCancellationRequested ||
                        !ReferenceEquals(_plannedStartupExpiryCts, owner) ||
                        !string.Equals(_plannedStartupExpiryRequestId, request.RequestId, StringComparison.Ordinal))
                    {
                        PnpTrace.Event("VM", "planned-expiry.fallback-skipped",
                            $"request={request.RequestId} reason='superseded-under-start-lock'");
                        return;
                    }
                    // A capture that is already running or starting makes the fallback
                    // unnecessary.
                    startedByOtherPath = _captureStartInFlight || _captureService.IsCapturing;
                }
                if (startedByOtherPath) return;

                var capturedIdentity = _capturedSourceProfile;
                // Use the exact target launch device rather than the selected
                // combo, which may already contain unsubmitted UI state.
                var device = request.Device.DevicePath.Length == 0
                    ? null
                    : VideoDevices.FirstOrDefault(candidate =>
                        string.Equals(candidate.DevicePath, request.Device.DevicePath, StringComparison.OrdinalIgnoreCase) ||
                        candidate.MatchesCaptureIdentityMetadata(request.Device));
                // The captured profile is used when the device has a hardware key or the captured
                // vendor is non-zero. Otherwise the profile comes from the device, or
                // DeviceProfile.Default when there is no device.
                var outerIdentity = HardwareIdentity.From(device).Key != null ||
                                    capturedIdentity.VendorId != 0
                    ? capturedIdentity
                    : device == null
                        ? DeviceProfile.Default
                        : DeviceProfile.From(device.DevicePath, device.Name);
                // Only when the path or metadata lookup failed: take the first device whose vendor
                // and product equal the chosen identity's.
                device ??= VideoDevices.FirstOrDefault(candidate =>
                {
                    var candidateProfile = DeviceProfile.From(candidate.DevicePath, candidate.Name);
                    return outerIdentity.VendorId == candidateProfile.VendorId &&
                           outerIdentity.ProductId == candidateProfile.ProductId;
                });
                if (device == null || !IsSameSelectedVideoDevice(device)) return;
                // Keep the same generation across the fallback so a fresh user
                // selection still owns/cancels the replacement start.
                var launchGeneration = _captureOperationGeneration;

                // The planned Tier 0 target never ran. Install the safe
                // fallback on the exact device.
                SelvoNor.Services.ChipFamily? expectedFamily =
                    outerIdentity.VendorId == 0x345F && outerIdentity.ProductId == 0x0130
                        ? SelvoNor.Services.ChipFamily.MS2130
                        : SelvoNor.Services.ChipFamily.Unknown;
                // The TryApply result is discarded, and the probe and exposure clamp tasks are
                // started without awaiting.
                _ = ControllerTransportManager.TryApply(_manager, device, outerIdentity, expectedFamily, AccountEntitlementChipAccess, out _);
                _ = ProbeCommandControllerIdentityAsync(device, expectedFamily, launchGeneration, outerIdentity);
                var vidpid = ExtractVidPid(device.DevicePath) ?? $"{outerIdentity.VendorId:X4}:{outerIdentity.ProductId:X4}";
                _ = ClampExposureVsyncForVidPid(vidpid);

                // A generation change since launchGeneration means a newer selection took over.
                // Setting _captureStartInFlight under the lock makes the check at
                // startedByOtherPath see this start from any path.
                lock (_captureStartLock)
                {
                    if (owner.Token.IsCancellationRequested ||
                        !ReferenceEquals(_plannedStartupExpiryCts, owner) ||
                        !string.Equals(_plannedStartupExpiryRequestId, request.RequestId, StringComparison.Ordinal) ||
                        _captureOperationGeneration != launchGeneration)
                        return;
                    _captureStartInFlight = true;
                    _pendingCaptureStartGeneration = launchGeneration;
                }
                // Expiry deliberately leaves the claimed request in place: the
                // fallback binds to its exact token instead of a second UI
                // selection.
                PnpTrace.Event("VM", "planned-expiry.fallback-start",
                    $"request={request.RequestId} generation={launchGeneration}");
                // DispatchCaptureStartAsync runs on the thread pool, not on the UI thread.
                _ = Task.Run(() => DispatchCaptureStartAsync(device));
            }
            finally
            {
                ReleasePlannedStartupExpiryOwner(owner);
            }
        }

        // On the UI thread Apply runs directly, otherwise it is enqueued. With no dispatcher, or a
        // refused enqueue, the owner is released without applying.
        if (_dispatcherQueue?.HasThreadAccess == true)
        {
            Apply();
            return;
        }
        if (_dispatcherQueue == null ||
            !_dispatcherQueue.TryEnqueue(Apply))
        {
            ReleasePlannedStartupExpiryOwner(owner);
        }
    }

    private bool IsPlannedTierZeroDeliveryHealthy(
        CaptureDevice device,
        PlannedCaptureLaunchClaim claim,
        out string failureReason)
    {
        failureReason = string.Empty;
        // A Tier 0 commit is never accepted by format negotiation alone: the
        // delivered size and measured frame rate must also match the claim.
        if (claim.TargetTier != 0) return true;
        // A non-Tier-0 claim returns true above without any of these checks.
        var actualWidth = _captureService.CurrentWidth;
        var actualHeight = _captureService.CurrentHeight;
        var actualFps = _captureService.MeasuredFps;
        var claimFps = claim.Format.MaxFrameRate;
        // The ceiling is the claimed rate plus the larger of 2 fps or 5%, capped at 62.5. A 60 fps
        // claim gives 63, capped to 62.5; a 30 fps claim gives 32.
        var fpsCeiling = Math.Min(62.5, claimFps + Math.Max(2.0, claimFps * 0.05));
        // Healthy means all of these hold: the selection is unchanged, capture is running, and the
        // service's committed identity equals the device path. The size must be at most 1920x1080
        // and equal the claim. The claimed rate must be in (0, 62], and the measured rate in (0,
        // ceiling].
        var healthy =
            IsSameSelectedVideoDevice(device) &&
            _captureService.IsCapturing &&
            // Consume the service-owned device-bound commit rather than the
            // VM's mutable selected target.
            string.Equals(_captureService.CurrentDeviceIdentity, device.DevicePath, StringComparison.OrdinalIgnoreCase) &&
            actualWidth > 0 &&
            actualHeight > 0 &&
            actualWidth <= 1920 &&
            actualHeight <= 1080 &&
            actualWidth == claim.Format.Width &&
            actualHeight == claim.Format.Height &&
            claimFps > 0d &&
            claimFps <= 62d &&
            actualFps > 0d &&
            actualFps <= fpsCeiling;
        Logger.Log("PlannedLaunch",
            $"verify tier0 delivery request={claim.RequestId} " +
            $"claim={claim.Format.Width}x{claim.Format.Height}@{claimFps:F3} " +
            $"ACT={actualWidth}x{actualHeight}@{actualFps:F1} " +
            $"ceiling={fpsCeiling:F1} healthy={healthy}");
        if (!healthy)
        {
            // The reason records the delivered size and the measured rate to one decimal place.
            failureReason =
                $"tier0_actual_not_safe:{actualWidth}x{actualHeight}@{actualFps:F1}";
        }
        return healthy;
    }

    private async Task HandleClaimedCaptureStartFailureAsync(
        CaptureDevice device,
        PlannedCaptureLaunchClaim claim,
        long previousGeneration,
        Exception exception)
    {
        Logger.Error("PlannedLaunch", exception,
            $"claimed generic start failed request={claim.RequestId} " +
            $"tier={claim.TargetTier}");
        var active = _activePlannedCaptureLaunch;
        // The active launch is released only when it matches by the same device object and the
        // same request id.
        if (active != null && ReferenceEquals(active.Device, device) &&
            string.Equals(active.Claim.RequestId, claim.RequestId, StringComparison.Ordinal))
        {
            // Only that launch's claim may release it.
            await FailClaimedPlannedCaptureLaunchAsync(active, "start_exception:" + exception.GetType().Name)
                .ConfigureAwait(true);
        }
        // A failed outer validation is recorded for this device path and the pre-start generation
        // whether or not a claim was released. A null path is stored as an empty string.
        _plannedOuterValidationResult = new PlannedOuterValidationResult(
            device.DevicePath ?? string.Empty, previousGeneration, false);
    }
}
