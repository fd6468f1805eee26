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
        // A null result means no slot was needed, not that one failed to be reserved. Callers
        // treat null as admitted.
        if (!RequiresCommercialCreationAllowance(feature))
            return null;

        // The admission snapshot and the endpoint are taken together before any await. The
        // endpoint stays the one read at this point even if the region changes later.
        var admissionIsCurrent = CaptureMembershipAdmission(feature);
        var endpoint = AccountEndpoint;
        if (!admissionIsCurrent())
            throw new CreationReservationException("QUOTA_UNAVAILABLE");

        await _accessTokenProvider.GetAccessTokenAsync(cancellationToken);
        // The token fetch can await across a sign-out or account switch. The admission and the
        // session are checked again afterwards so a slot is never reserved for an identity that
        // replaced the one first admitted.
        if (!admissionIsCurrent() || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session))
            throw new OperationCanceledException("Creation identity changed");

        // Link senders get a fresh id for each reservation. Workstation reservations reuse the
        // stable install id, so repeated creations from this machine share one occurrence.
        var occurrenceId = kind == CreationReservationKind.LinkSender
            ? Guid.NewGuid().ToString("N")
            : AppSettings.Instance.GetOrCreateInstallId();
        return await CreationReservation.AcquireAsync(
            endpoint,
            session,
            occurrenceId,
            kind,
            () => admissionIsCurrent() && !cancellationToken.IsCancellationRequested,
            cancellationToken,
            refreshingTokenProvider: _accessTokenProvider);
    }

    private async Task<T> ExecuteReservedCreationAsync<T>(
        WindowsMembershipFeature feature,
        Func<bool> current,
        Func<Task<T>> create)
    {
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

        // The reservation is disposed once create has finished, so the slot stays held for the
        // whole creation.
        await using var reservation = await ReserveCreationAsync(
            feature,
            CreationReservationKind.Workstation);
        // The admission is checked again after the reservation await. A null reservation (no slot
        // required) passes, and only an explicit CanAdmit of false rejects.
        if (!current() || reservation?.CanAdmit == false)
            throw new OperationCanceledException("Creation admission changed");
        return await create();
    }

    private void ShowCreationAdmissionFailure(CreationReservationException error)
    {
        var code = error.Code;
        // A limit or busy quota gets the "busy" message. Every other code, including unknown ones,
        // falls back to "unavailable".
        ShowToast(code == "CREATION_LIMIT_REACHED" || code == "QUOTA_BUSY"
            ? L10n.L("windows/tiers/quota_busy")
            : L10n.L("windows/tiers/quota_unavailable"));
    }

    // A v2 claim keeps the account on the current tier until it finishes, so
    // these only describe the session-wide signal. The hardware dialog uses
    // the exact receipt right after a claim—the session verification that
    // follows is what actually switches the tier.
    public DateTimeOffset? LastHardwareClaimProUntil { get; private set; }

    // Image adjustment follows the subscription tier.
    public bool IsImageAdjustmentUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Adjustment);

    // GIF export follows the subscription tier.
    public bool IsGifExportUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Gif);

    // Highlight and replay follow the subscription tier.
    public bool IsHighlightUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Highlight);
    public bool IsReplayUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Replay);
    public bool IsSilentReplayUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.SilentReplay);
    private bool IsCapabilityUnlocked(string key)
        => _entitlementStore.IsFeatureUnlocked(
               key,
               IsPririliaDevice) || IsDevUnlocked;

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
        // After a successful refresh, the proof is cached only when it belongs to the stored
        // credential's account. The method reports success either way.
        if (refreshed)
        {
            if (_entitlementSync.LastVerifiedProof is { } proof
                && credential?.AccountId == proof.AccountId)
            {
                OfflineLeaseCache.Save(new CachedOfflineLease(
                    proof,
                    OfflineLeasePolicy.NextFloor(OfflineLeaseCache.Load()?.TrustedFloor, now)));
            }
            return true;
        }

        // Only failures classed as offline may fall back to the cache. Any other refresh failure
        // returns false straight away.
        if (!OfflineLeasePolicy.IsOfflineFailure(_entitlementSync.LastRefreshStatus))
            return false;

        var cached = OfflineLeaseCache.Load();
        var endpoint = AccountEndpoint;
        var normalizedApi = endpoint.ApiBaseUri.ToString().TrimEnd('/');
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
        // The artifact binding is checked only after the policy finds no reject reason. That is
        // what makes the cached! dereference valid here.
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
            // "no_cache" and "online_session" are expected states and are not logged.
            if (reject != "no_cache" && reject != "online_session")
                Logger.Log("Membership", "Offline lease not restored: " + reject);
            return false;
        }

        // The cached proof goes through the same verification as an online
        // lease instead of a second, more permissive validator.
        var proofForGate = cached!.Proof;
        var apply = _entitlementStore.ApplyVerifiedLease(
            proofForGate.LeaseJson,
            proofForGate.Signature,
            proofForGate.Kid,
            now,
            new FileWatermarkStore(),
            validationRegion: proofForGate.Region,
            validationAccountId: proofForGate.AccountId);
        Logger.Log("Membership", "Offline lease restore: " + apply.Status);
        if (!apply.Granted)
        {
            // A cached lease that fails verification is removed, so the next offline start doesn't
            // try it again.
            OfflineLeaseCache.Clear();
            return false;
        }

        // The trusted floor advances on each successful restore.
        OfflineLeaseCache.Save(cached with
        {
            TrustedFloor = OfflineLeasePolicy.NextFloor(cached.TrustedFloor, now)
        });
        return true;
    }

    private static bool IsExactMs2130s(CaptureDevice? device)
    {
        if (device?.IsCaptureCard != true || string.IsNullOrWhiteSpace(device.DevicePath))
            return false;
        var vidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(
            ToCaptureDeviceIdentity(device));
        return string.Equals(vidPid, Ms2130sVidPid, StringComparison.OrdinalIgnoreCase);
    }

    private void SchedulePlannedStartupExpiryFallback(PlannedCaptureLaunchRequest request)
    {
        if (Volatile.Read(ref _disposeStarted) != 0)
            return;

        // Re-arming for the same request keeps the existing timer. A different request cancels and
        // replaces it.
        if (_plannedStartupExpiryCts != null &&
            string.Equals(_plannedStartupExpiryRequestId, request.RequestId, StringComparison.Ordinal))
        {
            return;
        }
        CancelPlannedStartupExpiryFallback("request-replaced");
        // The worker owns this CTS. Cancel and Release clear the field, but only the worker
        // disposes it.
        var owner = new CancellationTokenSource();
        _plannedStartupExpiryRequestId = request.RequestId;
        _plannedStartupExpiryCts = owner;
        Logger.Log("PlannedLaunch",
            $"armed exact-device expiry fallback request={request.RequestId} " +
            $"ttlMs={(int)PlannedCaptureLaunchStore.ClaimTtl.TotalMilliseconds}");
        _ = RecheckPlannedStartupAfterExpiryAsync(request, owner);
    }

    private void ReleasePlannedStartupExpiryOwner(CancellationTokenSource owner)
    {
        // The field is cleared only if it still refers to this owner, so a newer armed fallback is
        // never detached. The owner is always disposed.
        if (ReferenceEquals(
                Interlocked.CompareExchange(ref _plannedStartupExpiryCts, null, owner),
                owner))
        {
            _plannedStartupExpiryRequestId = null;
        }
        owner.Dispose();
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
        // The failure is released only when the active launch is this device object and this
        // request id, so a newer launch's claim is left alone.
        if (active != null && ReferenceEquals(active.Device, device) &&
            string.Equals(active.Claim.RequestId, claim.RequestId, StringComparison.Ordinal))
        {
            // Only that launch's claim may release it.
            await FailClaimedPlannedCaptureLaunchAsync(active, "start_exception:" + exception.GetType().Name)
                .ConfigureAwait(true);
        }
        // A failed validation result is always recorded for the previous generation, even when no
        // matching launch was active.
        _plannedOuterValidationResult = new PlannedOuterValidationResult(
            device.DevicePath ?? string.Empty, previousGeneration, false);
    }
}
