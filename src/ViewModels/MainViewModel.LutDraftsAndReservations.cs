/*
 * Manages the main view model's LUT color style as a draft and a committed state, which are kept
 * apart. Every LUT command follows the same sequence: it waits for any pending strength update,
 * begins an operation intent, and enters the output transition gate. It then rechecks the intent,
 * applies the recipe to the native renderer, and only then updates the draft or committed fields.
 * The rest of the file covers recent LUT ids, membership feature flags, and server creation
 * reservations. It also restores a cached offline entitlement lease and handles fallback
 * bookkeeping for planned capture launches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Entitlement;
using SelvoNor.Lut;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Views;
using Sentry;
using SelvoNor.Studio;
using System.Text.Json;
using Windows.Graphics.Imaging;
using Windows.Media.FaceAnalysis;
using System.IO.Compression;
using System.Text.Encodings.Web;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    // Domain state is owned by explicit coordinators; the view model keeps thin
    // bindings, command entry points, and UI window composition.
    private readonly CaptureService _captureService;
    private readonly InstantReplayService _instantReplay;
    private readonly SessionAccessTokenProvider _accessTokenProvider;
    /// <summary>
    /// Each LUT command enters this gate with a using scope around its native change, so only one
    /// renderer transition runs at a time.
    /// </summary>
    private readonly LutOutputTransitionGate _lutOutputTransitionGate = new();
    
    // LUT color-style UI state.
    private CanonicalLutPayload? _lutDraft;
    /// <summary>
    /// The committed fields hold what was last applied by ApplyLutDraftAsync. Cancel restores them,
    /// and the dirty flag compares the draft against them.
    /// </summary>
    private CanonicalLutPayload? _lutCommitted;
    private string? _lutSelectedBuiltinId;
    private string? _lutCommittedBuiltinId;
    /// <summary>
    /// Draft strength is compared to the committed strength with a 0.0001 tolerance, so float noise
    /// alone does not mark the draft dirty.
    /// </summary>
    private float _lutStrength;
    private float _lutCommittedStrength;
    private bool _isLutEnabled;
    private string _lutStatus = L10n.L("lut/status_choose");
    private AccountLoginEpoch? _lutLoginOwner;
    private AccountRegion _lutOwnerRegion = AccountRegion.Global;
    private WindowsMembershipFeature? _lutRequiredFeature;
    private string? _lutRequiredLookId;
    /// <summary>
    /// With no draft selected, the neutral name is shown.
    /// </summary>
    public string LutDisplayName => _lutDraft?.Title ?? L10n.L("lut/neutral_name");

    /// <summary>LUT intent is allowed while preview runs, but native renderer mutation needs its gate.</summary>
    private bool IsLutMutationLocked => IsDirectorMode || IsRecording;

    /// <summary>A selected LUT freezes its recipe snapshot at a frame boundary when transport age is fail-closed.</summary>

    #region Filter Properties
    #endregion

    #region LUT Color Style

    /// <summary>Freeze a curated account-temporary look before it enters the filter-only LUT path.</summary>
    public async Task SelectRemoteLutAsync(string id)
    {
        // Only v2 membership gates online looks. It denies when the membership snapshot can't be
        // read or lacks "image.online_luts" at that time. v1 skips this check.
        if (_entitlementStore.UsesMembershipV2 &&
            (!_entitlementStore.TryGetMembershipV2(out var membershipForRecipe, out var recipeNow) ||
             !membershipForRecipe.Allows("image.online_luts", recipeNow)))
        {
            ReportLutAccessDenied(id);
            return;
        }

        // Preserve serialization with any continuous-strength dispatch.
        await _lutStrengthUpdateTask;
        // The intent value is threaded through every Continue/Complete/End call below, so those
        // calls can tell whether this operation is still current after each await.
        if (!TryBeginLutOperation(out var intent, requireCapturing: false, lookId: id)) return;
            try
            {
                // Loading the catalog and freezing the look run on the thread pool. Any exception
                // from them goes to the catch below, which reports the look as invalid.
                var recipe = await Task.Run(() => OnlineLutCatalog.LoadConfigured().Freeze(id));
                var payload = new CanonicalLutPayload(recipe.CanonicalBytes,
                    recipe.Asset.Title(OnlineLutLocale()), recipe.Asset.Dimension,
                    recipe.CanonicalBytes.Length, 0f);
                // The gate is entered only after the slow freeze finishes, so loading doesn't
                // block other transitions. The intent is checked again right after entry.
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                if (!ContinueLutOperation(intent)) return;
                // Without capture nothing is sent to the renderer. The draft is still recorded
                // below, so ReapplyLutAfterCaptureStart can apply it once output begins.
                if (_captureService.IsCapturing)
                {
                    var result = await ApplyColorRecipeAsync(payload.Bytes,
                        (float)recipe.Asset.DefaultStrength, payload.SkinSmoothingAmount);
                    if (!CompleteLutNativeOperation(intent) || !PublishLutResult(result, showFailureToast: true)) return;
                }
                else
                {
                    _lutStatus = L10n.L("lut/status_start_preview");
                }
                // These fields change only after the native apply was accepted, or when no capture
                // was running. An early return above leaves the previous draft in place.
                _lutDraft = payload;
                _lutSelectedBuiltinId = recipe.Asset.AssetId;
                _lutStrength = (float)recipe.Asset.DefaultStrength;
                _isLutEnabled = true;
                // For example, with nothing committed and a freshly frozen payload, the draft
                // differs from the committed one, so it becomes dirty.
                _lutDraftDirty = _lutDraft != _lutCommitted ||
                    Math.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
            }
            catch
            {
                _lutStatus = L10n.L("lut/status_invalid");
                ShowToast(_lutStatus);
            }
            finally
            {
                EndLutOperation(intent);
            }
    }

    /// <summary>Locale mapping for OnlineLut label selection, matched by prefix.</summary>
    internal static string OnlineLutLocale()
    {
        string? wpo = null;
        // If reading the override throws, the value stays null and the resolver falls back to the
        // saved setting and the UI culture.
        try { wpo = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride; } catch { }
        string resolved = LanguageResolver.Resolve(wpo,
            AppSettings.Instance.Get("AppLanguage", String.Empty), System.Globalization.CultureInfo.CurrentUICulture.Name);
        // Traditional Chinese prefixes are tested before the generic "zh" prefix. So "zh-HK" gives
        // "zh-Hant", while "zh-CN" falls through to "zh". "fr-FR" ends at "en".
        if (resolved.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase)
            || resolved.StartsWith("zh-HK", StringComparison.OrdinalIgnoreCase)
            || resolved.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase)) return "zh-Hant";
        if (resolved.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) return "zh";
        if (resolved.StartsWith("ja", StringComparison.OrdinalIgnoreCase)) return "ja";
        return "en";
    }

    /// <summary>
    /// Commits the draft to the running output and also hands the bytes to the capture service as
    /// its committed software output.
    /// </summary>
    [RelayCommand]
    private async Task ApplyLutDraftAsync()
    {
        await _lutStrengthUpdateTask;
        // If the draft matches the committed state there is nothing to apply.
        if (!_lutDraftDirty) return;
        // Access is rechecked at commit time, since membership may have changed after the look was
        // drafted.
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
        // Committing needs a running capture, unlike selecting or cancelling, which may run while
        // idle.
        if (!TryBeginLutOperation(out var intent, requireCapturing: true,
                lookId: _lutSelectedBuiltinId, recipe: _lutDraft)) return;
            try
            {
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                if (!ContinueLutOperation(intent, requireCapturing: true)) return;
                // The draft and strength are read after entering the gate, so the applied values
                // and the committed ones are always the same snapshot.
                var target = _lutDraft;
                var targetStrength = _lutStrength;
                // A null draft means neutral, so the recipe is cleared instead of applied.
                var result = target is null ? ClearColorRecipe()
                    : await ApplyColorRecipeAsync(target.Bytes, targetStrength, target.SkinSmoothingAmount);
                if (!CompleteLutNativeOperation(intent) || !PublishLutResult(result, showFailureToast: true)) return;
                _lutCommitted = target;
                _lutCommittedBuiltinId = _lutSelectedBuiltinId;
                _lutCommittedStrength = targetStrength;
                // With no draft, null bytes and a zero skin-smoothing amount are committed.
                _captureService.CommitSoftwareOutput(target?.Bytes, targetStrength,
                    target?.SkinSmoothingAmount ?? 0.0f);
                _isLutEnabled = target is not null;
                _lutDraftDirty = false;
                _lutStatus = target is null ? L10n.L("lut/status_neutral") : L10n.L("lut/status_applied");
            }
            finally
            {
                EndLutOperation(intent);
            }
    }

    [RelayCommand]
    private async Task CancelLutDraftAsync()
    {
        // Waiting here keeps a continuous strength change from landing between the restore and the
        // dirty reset.
        await _lutStrengthUpdateTask;
        if (!_lutDraftDirty) return;
        // If the committed look is no longer allowed, cancelling goes to neutral instead of
        // reapplying it.
        if (!LutRecipeAllowed(_lutCommitted, _lutCommittedBuiltinId))
        {
            await SelectNeutralLut();
            return;
        }
        if (!TryBeginLutOperation(out var intent, requireCapturing: false,
                lookId: _lutCommittedBuiltinId, recipe: _lutCommitted)) return;
            try
            {
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                if (!ContinueLutOperation(intent)) return;
                var target = _lutCommitted;
                var targetStrength = _lutCommittedStrength;
                if (_captureService.IsCapturing)
                {
                    var result = target is null ? ClearColorRecipe()
                        : await ApplyColorRecipeAsync(target.Bytes, targetStrength, target.SkinSmoothingAmount);
                    if (!CompleteLutNativeOperation(intent) || !PublishLutResult(result, showFailureToast: true)) return;
                }
                else
                {
                    _lutStatus = L10n.L("lut/status_start_preview");
                }
                // Cancel discards the draft and restores the last committed state.
                _lutDraft = target;
                _lutSelectedBuiltinId = _lutCommittedBuiltinId;
                _lutStrength = targetStrength;
                _isLutEnabled = target is not null;
                _lutDraftDirty = false;
            }
            finally
            {
                EndLutOperation(intent);
            }
    }

    [RelayCommand]
    private async Task SelectNeutralLut()
    {
        await _lutStrengthUpdateTask;
        // This command is the only one here that asks for a toast when the operation is locked.
        if (!TryBeginLutOperation(out var intent, showLockedToast: true, requireCapturing: false)) return;
            try
            {
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                if (!ContinueLutOperation(intent)) return;
                if (_captureService.IsCapturing)
                {
                    var result = ClearColorRecipe();
                    if (!CompleteLutNativeOperation(intent) || !PublishLutResult(result, showFailureToast: true)) return;
                }
                else
                {
                    _lutStatus = L10n.L("lut/status_neutral");
                }
                _lutDraft = null; _lutSelectedBuiltinId = null; _isLutEnabled = false;
                // Neutral is dirty only when something is committed. If nothing was committed,
                // choosing neutral matches it and stays clean.
                _lutDraftDirty = _lutCommitted is not null;
            }
            finally
            {
                EndLutOperation(intent);
            }
    }

    /// <summary>Reapply the enabled LUT once capture output has started.</summary>
    private async void ReapplyLutAfterCaptureStart()
    {
        if (!_isLutEnabled || _lutDraft is null) return;
        var payload = _lutDraft;
        var lookId = _lutSelectedBuiltinId;
        // The payload and look id are captured first, so the checks and the apply below all refer
        // to the same draft.
        if (!TryBeginLutOperation(out var intent, showLockedToast: false,
                lookId: lookId, recipe: payload)) return;
        try
        {
            using var transition = await _lutOutputTransitionGate.EnterAsync();
            if (!ContinueLutOperation(intent, requireCapturing: true) || !LutRecipeAllowed(payload, lookId))
            {
                // If the operation lapsed or the look is no longer allowed, the preview is paused
                // only when no frozen output exists and access is actually denied.
                if (!HasFrozenLutOutput && !LutRecipeAllowed(payload, lookId)) PauseLutPreviewUnderGate();
                return;
            }
            var strength = _lutStrength;
            var result = await ApplyColorRecipeAsync(payload.Bytes, strength,
                payload.SkinSmoothingAmount);
            // Three things discard the result: a lapsed intent, a look that lost access, or a LUT
            // disabled or replaced by another draft during the apply. The draft is compared by
            // reference.
            if (!CompleteLutNativeOperation(intent, LutRecipeAllowed(payload, lookId)) || !_isLutEnabled || !ReferenceEquals(payload, _lutDraft)) return;
            // A failed reapply shows no toast; it just leaves the LUT disabled.
            if (!PublishLutResult(result, showFailureToast: false)) _isLutEnabled = false;
            NotifyLutStateChanged();
        }
        catch (Exception ex)
        {
            Logger.Error("LUT", ex, "reapply after capture start failed");
            _isLutEnabled = false;
            _lutStatus = L10n.L("lut/status_failed");
        }
        finally
        {
            EndLutOperation(intent);
        }
    }

    /// <summary>
    /// Returns true only when the intent is still current and the extra condition holds. Otherwise
    /// it may pause the preview if mutation isn't locked and no frozen output exists, then
    /// refreshes bound state.
    /// </summary>
    private bool CompleteLutNativeOperation(long intent, bool extraAllowed = true)
    {
        if (ContinueLutOperation(intent) && extraAllowed) return true;
        if (!IsLutMutationLocked && !HasFrozenLutOutput) PauseLutPreviewUnderGate();
        NotifyLutStateChanged();
        return false;
    }

    /// <summary>
    /// Reads at most 16 MiB plus one byte. Getting that extra byte shows the source is too large
    /// without reading the rest of the stream.
    /// </summary>
    private static async Task<(byte[] Bytes, int Length)> ReadBoundedLutSourceAsync(Stream stream)
    {
        var buffer = new byte[16 * 1024 * 1024 + 1];
        int total = 0;
        while (total < buffer.Length)
        {
            // The read continues until the buffer is full or the stream returns 0 at end of
            // stream.
            var read = await stream.ReadAsync(buffer.AsMemory(total, buffer.Length - total));
            if (read == 0) break;
            total += read;
        }
        // For example, a source of 16777217 bytes fills the buffer and throws. A source of exactly
        // 16 MiB passes.
        if (total > 16 * 1024 * 1024) throw new LutCubeValidationException("file_too_large");
        // The whole oversized buffer is returned, so callers must use only the first Length bytes.
        return (buffer, total);
    }
    #endregion
    #region Recent / Favorites (5.0.0-27, UI-layer only)
    /// <summary>最近使用（新→舊，已去重、上限8）。</summary>
    internal IReadOnlyList<string> RecentLutIds =>
        LutQuickPickPolicy.ParseIds(AppSettings.Instance.Get("LutRecentIds.v1", "") ?? "");

    /// <summary>我的最愛。已登入時是當前帳號的快照（每位使用者自己的，跟著人走）；
    /// 登出/未登入時留訪客容器。</summary>
    internal IReadOnlyCollection<string> FavoriteLutIds => UserDataState.AccountScoped
        ? UserDataState.Favorites.ToArray()
        : LutQuickPickPolicy.ParseIds(AppSettings.Instance.Get("LutFavoriteIds", "") ?? "");

    /// <summary>
    /// The id is pushed to the front of the recent list, capped at 8 entries. A failed save is
    /// logged with only the exception type name.
    /// </summary>
    private void RecordRecentLut(string id)
    {
        try
        {
            var next = LutQuickPickPolicy.PushRecent(RecentLutIds, id, 8);
            AppSettings.Instance.Set("LutRecentIds.v1", LutQuickPickPolicy.SerializeIds(next));
        }
        catch (Exception ex) { Logger.Log("ColorStyle", "recent store failed: " + ex.GetType().Name); }
    }

    #endregion
    #region Monitor Assist Profiles (5.2.0-33, UI-layer only)
    #endregion

    /// <summary>
    /// v1 clients always allow concurrent output. v2 requires the simultaneous-outputs feature.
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
        // Returns null when no slot is needed, and callers treat a null reservation as admitted.
        if (!RequiresCommercialCreationAllowance(feature))
            return null;

        // The admission check and the endpoint are captured before any await. This way a later
        // account or tier change can be detected against this snapshot.
        var admissionIsCurrent = CaptureMembershipAdmission(feature);
        var endpoint = AccountEndpoint;
        if (!admissionIsCurrent())
            throw new CreationReservationException("QUOTA_UNAVAILABLE");

        // Fetching the token may refresh it, so admission and the session identity are rechecked
        // afterwards. A change there cancels instead of reserving for a different account.
        await _accessTokenProvider.GetAccessTokenAsync(cancellationToken);
        if (!admissionIsCurrent() || !_accessTokenProvider.TryCaptureAuthenticatedSession(out var session))
            throw new OperationCanceledException("Creation identity changed");

        // Link-sender reservations get a fresh random id on every call. Other kinds reuse the
        // stable install id.
        var occurrenceId = kind == CreationReservationKind.LinkSender
            ? Guid.NewGuid().ToString("N")
            : AppSettings.Instance.GetOrCreateInstallId();
        // The reservation keeps checking that admission is still current and that cancellation
        // hasn't been requested.
        return await CreationReservation.AcquireAsync(
            endpoint,
            session,
            occurrenceId,
            kind,
            () => admissionIsCurrent() && !cancellationToken.IsCancellationRequested,
            cancellationToken,
            tokenProvider: _accessTokenProvider);
    }


    /// <summary>
    /// Runs the creation callback only after the caller's currency check and, where required, a
    /// live reservation. The reservation is released when the callback finishes.
    /// </summary>
    private async Task<T> ExecuteReservedCreationAsync<T>(
        WindowsMembershipFeature feature,
        Func<bool> current,
        Func<Task<T>> create)
    {
        // The caller's ownership is checked before any reservation is attempted.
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

        await using var reservation = await ReserveCreationAsync(
            feature,
            CreationReservationKind.Workstation);
        // A null reservation, meaning none was required, passes. A reservation that can no longer
        // admit, or a stale owner, cancels before creation starts.
        if (!current() || reservation?.CanAdmit == false)
            throw new OperationCanceledException("Creation admission changed");
        return await create();
    }


    /// <summary>
    /// Limit-reached and busy codes share the busy message. Every other code shows the unavailable
    /// message.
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


    // Image adjustment follows the subscription tier.
    public bool IsImageAdjustmentUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Adjustment);


    // GIF export follows the subscription tier.
    public bool IsGifExportUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Gif);


    // Highlight and replay follow the subscription tier.
    public bool IsHighlightUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Highlight);

    public bool IsReplayUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.Replay);

    public bool IsSilentReplayUnlocked => CanUseMembershipFeature(WindowsMembershipFeature.SilentReplay);

    /// <summary>
    /// A developer unlock grants any capability, whatever the entitlement store reports.
    /// </summary>
    private bool IsCapabilityUnlocked(string key)
        => _entitlementStore.IsFeatureUnlocked(
               key,
               IsPririliaDevice, runtimeReady: true) || IsDevUnlocked;


    /// <summary>
    /// The cache file is created lazily on first use under the local data root and then reused.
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
        // After a successful refresh, the proof is cached only if it belongs to the stored
        // account. The method returns true whether or not the proof is cached.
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

        // Only offline-type failures may fall back to the cache. Other failures return false and
        // leave the cache untouched.
        if (!OfflineLeasePolicy.IsOfflineFailure(_entitlementSync.LastRefreshStatus))
            return false;

        var cached = OfflineLeaseCache.Load();
        var endpoint = AccountEndpoint;
        // The trailing slash is trimmed, so a base address written with or without it compares the
        // same against the cached lease.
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
        // The artifact binding is checked only after the policy found no other reason to reject.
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
            // A missing cache and an active online session are expected, so they are not logged.
            if (reject != "no_cache" && reject != "online_session")
                Logger.Log("Membership", "Offline lease not restored: " + reject);
            return false;
        }

        // The cached proof goes through the same verification as an online
        // lease instead of a second, more permissive validator.
        var proofForGate = cached!.Proof;
        // Granting is done only by the entitlement store, bound to the cached region and account,
        // with a file watermark store.
        var apply = _entitlementStore.ApplyVerifiedLease(
            proofForGate.LeaseJson,
            proofForGate.Signature,
            proofForGate.Kid,
            now,
            new FileWatermarkStore(),
            expectedRegion: proofForGate.Region,
            expectedAccountId: proofForGate.AccountId);
        Logger.Log("Membership", "Offline lease restore: " + apply.Status);
        if (!apply.Granted)
        {
            // A lease the store rejects is cleared from the cache, so it isn't retried on every
            // offline refresh.
            OfflineLeaseCache.Clear();
            return false;
        }

        // After a successful restore, the trusted floor moves forward to now, as it does after an
        // online refresh.
        OfflineLeaseCache.Save(cached with
        {
            TrustedFloor = OfflineLeasePolicy.NextFloor(cached.TrustedFloor, now)
        });
        return true;
    }


    /// <summary>
    /// True only for a capture-card device with a non-blank path whose extracted VID/PID equals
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


    private void SchedulePlannedStartupExpiryFallback(PlannedCaptureLaunchRequest request)
    {
        // No fallback is armed once disposal has begun.
        if (Volatile.Read(ref _disposeStarted) != 0)
            return;

        // If the same request is already armed, its existing timer is kept instead of restarting
        // it.
        if (_plannedStartupExpiryCts != null &&
            string.Equals(_plannedStartupExpiryRequestId, request.RequestId, StringComparison.Ordinal))
        {
            return;
        }
        // Any fallback for a different request is cancelled before the new owner takes the field.
        CancelPlannedStartupExpiryFallback("request-replaced");
        var owner = new CancellationTokenSource();
        _plannedStartupExpiryRequestId = request.RequestId;
        _plannedStartupExpiryCts = owner;
        Logger.Log("PlannedLaunch",
            $"armed exact-device expiry fallback request={request.RequestId} " +
            $"ttlMs={(int)PlannedCaptureLaunchStore.ClaimTtl.TotalMilliseconds}");
        // The recheck runs fire-and-forget. It receives its own token source, which it later
        // releases through ReleasePlannedStartupExpiryOwner.
        _ = RecheckPlannedStartupAfterExpiryAsync(request, owner);
    }


    private void ReleasePlannedStartupExpiryOwner(CancellationTokenSource owner)
    {
        // The field is cleared only if this source still owns it, so a newer request's fallback is
        // never cleared by an older one. The source is disposed either way.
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
        // The active launch is failed only when both the device reference and the request id match
        // the claim that failed.
        if (active != null && ReferenceEquals(active.Device, device) &&
            string.Equals(active.Claim.RequestId, claim.RequestId, StringComparison.Ordinal))
        {
            // Only that launch's claim may release it.
            await FailClaimedPlannedCaptureLaunchAsync(active, "start_exception:" + exception.GetType().Name)
                .ConfigureAwait(true);
        }
        // The failed validation is recorded with the previous generation. A null device path is
        // stored as an empty string.
        _plannedOuterValidationResult = new PlannedOuterValidationResult(
            device.DevicePath ?? string.Empty, previousGeneration, false);
    }

}
