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
using SelvoNor.Localization;
using SelvoNor.Lut;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Services.MobilePreview;
using SelvoNor.Services.Update;
using SelvoNor.Views;
using Sentry;
using SelvoNor.Studio;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    // Domain state is owned by explicit coordinators; the view model keeps thin
    // bindings, command entry points, and UI window composition.
    private readonly CaptureService _captureService;

    /// <summary>Latches release-time admission poisoning before cleanup awaits.</summary>
    private int _captureOutputAdmissionClosed;
    private readonly InstantReplayService _instantReplay;
    private readonly EntitlementStore _entitlementStore;
    private readonly SessionAccessTokenProvider _accessTokenProvider;
    private int _disposeStarted;
    private readonly LutOutputTransitionGate _lutOutputTransitionGate = new();
    
    // LUT color-style UI state.
    private CanonicalLutPayload? _lutDraft;
    private CanonicalLutPayload? _lutCommitted;
    private string? _lutSelectedBuiltinId;
    private string? _lutCommittedBuiltinId;
    private float _lutStrength;
    private float _lutCommittedStrength;
    private bool _isLutEnabled;
    private bool _lutDraftDirty;
    private string _lutStatus = L10n.L("lut/status_choose");
    private int _lutOperationInFlight;
    private long _lutIntentGeneration;
    private AccountLoginEpoch? _lutLoginOwner;
    private AccountRegion _lutOwnerRegion = AccountRegion.TW;
    private WindowsMembershipFeature? _lutRequiredFeature;
    private string? _lutRequiredLookId;
    private Task? _lutStrengthUpdateTask;
    public UserDataUiState UserDataState { get; }
    public string LutDisplayName => _lutDraft?.DisplayName ?? L10n.L("lut/neutral_name");
    public string LutStatus => _lutStatus;
    public bool HasLutDraft => _lutDraft is not null;
    public string? SelectedBuiltinLutId => _lutSelectedBuiltinId; public string LightStudioEntryLabel => _isLutEnabled ? LutDisplayName : L10n.L("lut/open_menu"); public bool IsLutDraftDirty => _lutDraftDirty;
    // LUT configuration follows capture, not renderer probe success.
    public bool CanEditLut => !IsLutMutationLocked && _captureService.IsCapturing;
    public bool CanApplyLutDraft => _lutDraftDirty && CanEditLut;
    public bool CanCancelLutDraft => _lutDraftDirty && CanEditLut;
    public bool IsLutEnabled => _isLutEnabled;
    public double LutStrength
    {
        get => _lutStrength;
        set => _ = SetLutStrengthAsync((float)value);
    }

    /// <summary>LUT intent is allowed while preview runs, but native renderer mutation needs its gate.</summary>
    private bool IsLutMutationLocked => IsDirectorMode || IsRecording;

    /// <summary>A selected LUT freezes its recipe snapshot at a frame boundary when transport age is fail-closed.</summary>
    private bool HasFrozenLutOutput => _lutSelectedBuiltinId is not null || _lutDraft is not null;

    public bool UsesMembershipV2 => _entitlementStore.UsesMembershipV2;
    public bool IsExposureMonitorUnlocked => AccessCatalog.IsMonitorAssistAvailable(BuildMembershipUiState());

    #region Filter Properties
    public bool IsCapturing { get; set; }

    public FilterPreset ActiveFilter { get; set; } = new() { Name = L10n.L("filter/normal") };
    #endregion

    #region LUT Color Style

    /// <summary>Freeze a curated account-temporary look before it enters the filter-only LUT path.</summary>
    public async Task SelectRemoteLutAsync(string id)
    {
        // Online looks are refused before any download when membership v2 is active and does not
        // allow online LUTs, or when the membership cannot be read.
        if (_entitlementStore.UsesMembershipV2 &&
            (!_entitlementStore.TryGetMembershipV2(out var membershipForRecipe, out var recipeNow) ||
             !membershipForRecipe.Allows("image.online_luts", recipeNow)))
        {
            ReportLutAccessDenied(id);
            return;
        }

        // Preserve serialization with any continuous-strength dispatch.
        await _lutStrengthUpdateTask;
        if (!TryBeginLutOperation(out var intent, requireCapturing: false, lookId: id)) return;
            try
            {
                // Catalog loading and freezing run off the UI thread; any failure lands in the
                // catch and shows the invalid status.
                var recipe = await Task.Run(() => OnlineLutCatalog.LoadConfigured().Freeze(id));
                var payload = new CanonicalLutPayload(recipe.CanonicalBytes,
                    recipe.Asset.Title(OnlineLutLocale()), recipe.Asset.Dimension,
                    recipe.CanonicalBytes.Length, 0f);
                // The transition gate serialises native renderer changes with instant-replay
                // start, so a replay never starts mid-swap.
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                if (!ContinueLutOperation(intent)) return;
                // Without capture the look is only staged as a draft; ReapplyLutAfterCaptureStart
                // pushes it once output starts.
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
                _lutDraft = payload;
                _lutSelectedBuiltinId = recipe.Asset.AssetId;
                _lutStrength = (float)recipe.Asset.DefaultStrength;
                _isLutEnabled = true;
                // The draft counts as dirty when the payload differs or the strength moved by at
                // least 0.0001, so float noise alone does not mark it dirty.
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
        try { wpo = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride; } catch { }
        string resolved = LanguageResolver.Resolve(wpo,
            AppSettings.Instance.Get("AppLanguage", String.Empty), System.Globalization.CultureInfo.CurrentUICulture.Name);
        // Traditional Chinese tags are tested before the bare "zh" prefix, otherwise "zh-TW" would
        // fall into Simplified.
        if (resolved.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase)
            || resolved.StartsWith("zh-HK", StringComparison.OrdinalIgnoreCase)
            || resolved.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase)) return "zh-Hant";
        if (resolved.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) return "zh";
        if (resolved.StartsWith("ja", StringComparison.OrdinalIgnoreCase)) return "ja";
        return "en";
    }

    [RelayCommand]
    private async Task ApplyLutDraftAsync()
    {
        await _lutStrengthUpdateTask;
        // Nothing to apply means no gate entry and no native call.
        if (!_lutDraftDirty) return;
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
        if (!TryBeginLutOperation(out var intent, requireCapturing: true,
                lookId: _lutSelectedBuiltinId, recipe: _lutDraft)) return;
            try
            {
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                if (!ContinueLutOperation(intent, requireCapturing: true)) return;
                var target = _lutDraft;
                var targetStrength = _lutStrength;
                // A null draft means neutral, so applying clears the renderer instead of uploading
                // bytes.
                var result = target is null ? ClearColorRecipe()
                    : await ApplyColorRecipeAsync(target.Bytes, targetStrength, target.SkinSmoothingAmount);
                if (!CompleteLutNativeOperation(intent) || !PublishLutResult(result, showFailureToast: true)) return;
                // Committed state changes only after the renderer accepted the result and the
                // intent is still current.
                _lutCommitted = target;
                _lutCommittedBuiltinId = _lutSelectedBuiltinId;
                _lutCommittedStrength = targetStrength;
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
        await _lutStrengthUpdateTask;
        if (!_lutDraftDirty) return;
        // If the committed look is no longer permitted, for example after a logout, cancel falls
        // back to neutral rather than restoring it.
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
                // Choosing neutral is a pending change only when something non-neutral is
                // committed.
                _lutDraftDirty = _lutCommitted is not null;
            }
            finally
            {
                EndLutOperation(intent);
            }
    }

    private bool PublishLutResult(LutNativeApplyResult result, bool showFailureToast)
    {
        _lutStatus = result.Status switch
        {
            LutNativeApplyStatus.Applied => L10n.L("lut/status_preview"),
            LutNativeApplyStatus.Cleared => L10n.L("lut/status_neutral"),
            LutNativeApplyStatus.HardwareUnsupported => L10n.L("lut/status_hardware_unavailable"),
            LutNativeApplyStatus.RendererUnavailable => L10n.L("lut/status_start_preview"),
            LutNativeApplyStatus.Superseded => L10n.L("lut/status_retry"),
            LutNativeApplyStatus.NativeUnavailable => L10n.L("lut/status_update_required"),
            _ => L10n.L("lut/status_failed")
        };
        // Success is logged without a toast; failures always log the HRESULT and toast only when
        // asked.
        if (result.IsSuccess)
        {
            Logger.Log("LUT", $"renderer accepted status={result.Status} session_or_epoch={result.RendererEpoch} generation={result.Generation}");
            return true;
        }
        Logger.Log("LUT", $"native mutation rejected status={result.Status} hr=0x{result.HResult:X8} " +
            $"epoch={result.RendererEpoch} generation={result.Generation}");
        if (showFailureToast) ShowToast(_lutStatus);
        return false;
    }

    /// <summary>Reapply the enabled LUT once capture output has started.</summary>
    private async void ReapplyLutAfterCaptureStart()
    {
        // Nothing to reapply when the LUT is off or no draft exists.
        if (!_isLutEnabled || _lutDraft is null) return;
        var payload = _lutDraft;
        var lookId = _lutSelectedBuiltinId;
        if (!TryBeginLutOperation(out var intent, showLockedToast: false,
                lookId: lookId, recipe: payload)) return;
        try
        {
            using var transition = await _lutOutputTransitionGate.EnterAsync();
            if (!ContinueLutOperation(intent, requireCapturing: true) || !LutRecipeAllowed(payload, lookId))
            {
                // A refused reapply pauses the preview only when no LUT is frozen and the recipe
                // itself is disallowed, not for ordinary supersession.
                if (!HasFrozenLutOutput && !LutRecipeAllowed(payload, lookId)) PauseLutPreviewUnderGate();
                return;
            }
            var strength = _lutStrength;
            var result = await ApplyColorRecipeAsync(payload.Bytes, strength,
                payload.SkinSmoothingAmount);
            // The result is dropped if the draft was swapped or disabled while the native call
            // ran; reference equality detects a replaced payload.
            if (!CompleteLutNativeOperation(intent, LutRecipeAllowed(payload, lookId)) || !_isLutEnabled || !ReferenceEquals(payload, _lutDraft)) return;
            // A failed reapply turns the LUT off quietly, because this runs automatically without
            // a user action.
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
    /// Serialise LUT mutations across capture restarts and render-profile
    /// reconfiguration. A unique intent generation lets an old suspended
    /// operation discover that an epoch/capture shutdown superseded it.
    /// </summary>
    private bool TryBeginLutOperation(out long intent, bool showLockedToast = true,
        bool requireCapturing = true,
        WindowsMembershipFeature? feature = null, string? lookId = null,
        CanonicalLutPayload? recipe = null)
    {
        intent = 0;
        if (requireCapturing && !_captureService.IsCapturing)
        {
            _lutStatus = L10n.L("lut/status_start_preview");
            if (showLockedToast) ShowToast(_lutStatus);
            NotifyLutStateChanged();
            return false;
        }

        if (IsDirectorMode || IsLutMutationLocked)
        {
            if (showLockedToast) ShowToast(IsDirectorMode ? StudioText.Key("s_ce765d2156") : L10n.L("lut/stop_output_first"));
            return false;
        }
        // Only one LUT operation may hold the in-flight flag; a second caller returns false at
        // once rather than queueing, so a busy tap is simply dropped.
        if (Interlocked.CompareExchange(ref _lutOperationInFlight, 1, 0) != 0) return false;
        // Each admitted operation gets a fresh generation; any await that later sees a different
        // value knows it was superseded and must not publish.
        intent = Interlocked.Increment(ref _lutIntentGeneration);
        // The login epoch and region are captured at admission so ContinueLutOperation can reject
        // a result that finishes after a sign-out, account swap or region change.
        _lutLoginOwner = _accessTokenProvider.TryCaptureLoginEpoch(out var owner) ? owner : null;
        _lutOwnerRegion = AccountEndpoint.Region;
        // A recipe without a look id is treated as a custom LUT and gated on the CustomLut
        // feature; an explicit feature argument overrides this.
        _lutRequiredFeature = feature ?? (recipe is not null && lookId is null ? WindowsMembershipFeature.CustomLut : null);
        _lutRequiredLookId = lookId;
        NotifyLutStateChanged();
        return true;
    }
    private bool ContinueLutOperation(long intent, bool requireCapturing = false)
    => Volatile.Read(in _disposeStarted) == 0 &&
       Volatile.Read(in _lutOperationInFlight) == 1 &&
       Interlocked.Read(in _lutIntentGeneration) == intent &&
       _lutOwnerRegion == AccountEndpoint.Region &&
       (_lutLoginOwner is null
            ? !_accessTokenProvider.TryCaptureLoginEpoch(out _)
            : _accessTokenProvider.IsCurrentLoginEpoch(_lutLoginOwner)) &&
       (!_lutRequiredFeature.HasValue || CanUseMembershipFeature(_lutRequiredFeature.Value)) &&
       (_lutRequiredLookId is null ||
        (MonitorColorChecks.Looks.Any(look => look.Id == _lutRequiredLookId)
            ? IsExposureMonitorUnlocked
            : LutContractGenerated.BuiltinLooks.Any(look => look.Id == _lutRequiredLookId)
                ? CanUseBuiltinLook(_lutRequiredLookId)
                : !_entitlementStore.UsesMembershipV2 ||
                  (_entitlementStore.TryGetMembershipV2(out var customMembership, out var customNow) &&
                   customMembership.Allows("image.online_luts", customNow)))) &&
       !IsDirectorMode &&
       !IsLutMutationLocked &&
       (!requireCapturing || _captureService.IsCapturing);

    private Func<bool> CaptureLutIdentity()
    {
        var owner = _accessTokenProvider.TryCaptureLoginEpoch(out var captured) ? captured : null;
        var region = AccountEndpoint.Region;
        return () => region == AccountEndpoint.Region &&
            (owner is null
                 ? !_accessTokenProvider.TryCaptureLoginEpoch(out _)
                 : _accessTokenProvider.IsCurrentLoginEpoch(owner));
    }

    private bool CompleteLutNativeOperation(long intent, bool extraAllowed = true)
    {
        // On rejection the preview is paused only when output is not locked and no LUT is frozen,
        // so a selected look is not dropped by a stale operation.
        if (ContinueLutOperation(intent) && extraAllowed) return true;
        if (!IsLutMutationLocked && !HasFrozenLutOutput) PauseLutPreviewUnderGate();
        NotifyLutStateChanged();
        return false;
    }
    /// <summary>Release LUT intent only if no user dispose or login swap superseded it.</summary>
    private void EndLutOperation(long intent)
    {
        // Only the operation that still owns the current generation clears the flag; a superseded
        // operation leaves it set for whoever replaced it.
        if (Interlocked.Read(in _lutIntentGeneration) == intent)
            Interlocked.Exchange(ref _lutOperationInFlight, 0);
        NotifyLutStateChanged();
    }
    private async Task StartInstantReplayWithLutTransitionAsync()
    {
        // The admission latch is checked before and after the gate because release can close it
        // while this call waits.
        if (Volatile.Read(in _captureOutputAdmissionClosed) != 0) return;
        var capturePublication = _captureService.CaptureCurrentPublication();
        if (capturePublication is null) return;
        using var transition = await _lutOutputTransitionGate.EnterAsync();
        // Replay is not started when the studio session owns output or the capture publication has
        // been replaced.
        if (StudioSession.HasOutputOwnership || Volatile.Read(in _captureOutputAdmissionClosed) != 0 ||
            !capturePublication.IsCurrent) return;
        await _instantReplay.StartAsync(capturePublication);
        // Stop a replay that was started for a capture superseded in the meantime.
        if (!capturePublication.IsCurrent && _instantReplay.IsRunning)
            await _instantReplay.StopAsync();
        NotifyLutStateChanged();
    }

    private static async Task<(byte[] Bytes, int Length)> ReadBoundedLutSourceAsync(Stream stream)
    {
        // One extra byte beyond 16 MiB lets an oversized stream be detected without reading all of
        // it; exactly 16 MiB is accepted.
        var buffer = new byte[16 * 1024 * 1024 + 1];
        int total = 0;
        while (total < buffer.Length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(total, buffer.Length - total));
            if (read == 0) break;
            total += read;
        }
        // Callers must use the returned length, not the buffer length, since the buffer is always
        // 16 MiB + 1 bytes.
        if (total > 16 * 1024 * 1024) throw new LutCubeValidationException("file_too_large");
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

    private void RecordRecentLut(string id)
    {
        try
        {
            // The recent list keeps at most 8 ids, newest first.
            var next = LutQuickPickPolicy.PushRecent(RecentLutIds, id, 8);
            AppSettings.Instance.Set("LutRecentIds.v1", LutQuickPickPolicy.SerializeIds(next));
        }
        catch (Exception ex) { Logger.Log("ColorStyle", "recent store failed: " + ex.GetType().Name); }
    }

    private void NotifyLutStateChanged()
    {
        OnPropertyChanged(nameof(LutDisplayName));
        OnPropertyChanged(nameof(SelectedBuiltinLutId));
        OnPropertyChanged(nameof(LightStudioEntryLabel));
        OnPropertyChanged(nameof(LutStatus));
        OnPropertyChanged(nameof(HasLutDraft));
        OnPropertyChanged(nameof(IsLutDraftDirty));
        OnPropertyChanged(nameof(CanApplyLutDraft));
        OnPropertyChanged(nameof(CanCancelLutDraft));
        OnPropertyChanged(nameof(CanEditLut));
        OnPropertyChanged(nameof(IsLutEnabled));
        OnPropertyChanged(nameof(LutStrength));
    }
    #endregion

    #region Monitor Assist Profiles (5.2.0-33, UI-layer only)

    /// <summary>把當下 AppSettings 已收齊的剪裁/輔助/LUT 鍵整包摺成一份可攜預設，純記憶體；
    /// 輸出使用中一律拒絕。</summary>
    internal StudioPreset SnapshotStudioPreset(string name)
    {
        // A snapshot is refused while LUT editing is locked or capture is not running.
        if (!CanEditLut) throw new InvalidOperationException("output active");
        var s = AppSettings.Instance;
        var transfer = GuideConfiguration.Decode(s.Get("compositionGuides.current.v1", "")) ?? GuideConfiguration.Off;
        // The stored threshold is mapped to its index in Thresholds; an unknown value falls back
        // to index 1.
        var legacyThreshold = Array.IndexOf(GuideAnalysisSetup.Thresholds, s.Get("monitor.analysis.threshold.v1", 230));
        return new StudioPreset
        {
            Name = name,
            LookId = _isLutEnabled ? (_lutSelectedBuiltinId ?? "") : "",
            LookName = LutDisplayName,
            Canonical = _isLutEnabled ? _lutDraft?.Bytes.ToArray() ?? Array.Empty<byte>() : Array.Empty<byte>(),
            Strength = _lutStrength,
            GuideCode = new GuideTransfer(transfer,
                s.Get("preview.scanlines.v1", false),
                s.Get("preview.lcdGrid.v1", false),
                new GuideAnalysisSetup(
                    s.Get("monitor.analysis.scope.v1", 0),
                    s.Get("monitor.analysis.zebra.v1", false),
                    s.Get("monitor.analysis.peaking.v1", false),
                    legacyThreshold < 0 ? 1 : legacyThreshold,
                    PreviewFXAA.Enabled)).Code,
            Cas = PreviewCAS.Amount,
            Bcs = new[] { ActiveFilter.Brightness, ActiveFilter.Contrast, ActiveFilter.Saturation },
            Accent = StudioAppearance.Accent,
            Skin = StudioAppearance.Skin
        };
    }
    #endregion
}
