/*
 * Manages the color-lookup (LUT) preview for the capture session: choosing built-in, monitor-check
 * or online looks, toggling, adjusting strength, and committing or reverting a draft recipe. Most
 * mutations follow the same sequence: check entitlement, claim an intent with
 * TryBeginLutOperation, enter _lutOutputTransitionGate, confirm with ContinueLutOperation, call
 * the renderer through _lutPreviewController, then accept the result with
 * CompleteLutNativeOperation and PublishLutResult before writing any draft fields. EndLutOperation
 * runs in every finally block to release the intent. Draft state (_lutDraft,
 * _lutSelectedBuiltinId, _lutStrength) is kept apart from committed state, and _lutDraftDirty
 * tracks whether they differ. Strength changes and built-in selections are coalesced so that only
 * the latest requested value is applied.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using WinRT;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Chooses the denial reason by the kind of id. A null id means a custom imported LUT. An id
    /// found in the built-in looks uses that look's tier, and an id found in the monitor looks uses
    /// the exposure-monitor tier. Any other id is treated as an online LUT.
    /// </summary>
    private bool ReportLutAccessDenied(string? id, Action<MembershipGateNotice>? present = null) =>
        id is null
            ? ReportMembershipAccessDenied("lut/custom_required", MinimumFeatureTier(WindowsMembershipFeature.CustomLut),
                "image.custom_lut", present)
            : LutContractGenerated.BuiltinLooks.Any(look => look.Id == id)
                ? ReportMembershipAccessDenied("lut/pro_required", MinimumBuiltinLookTier(id), "image.builtin_luts", present)
                : MonitorColorChecks.Looks.Any(look => look.Id == id)
                    ? ReportMembershipAccessDenied("pro/exposure_locked",
                        MinimumFeatureTier(WindowsMembershipFeature.ExposureMonitor), "monitor.exposure_color", present)
                    : ReportMembershipAccessDenied("lut/pro_required",
                        MinimumPublishedTier("image.online_luts", WindowsMembershipTier.Free), "image.online_luts", present);

    /// <summary>
    /// Returns RendererUnavailable at once when there is neither a software style session nor an
    /// active native core, without starting a thread-pool task. Otherwise the apply runs on the
    /// thread pool.
    /// </summary>
    private Task<Lut.LutNativeApplyResult> ApplyColorRecipeAsync(
        byte[] bytes, float strength, float smoothing = 0f)
    {
        // The session is read once, so the check and the Apply call use the same value even if the
        // capture service switches sessions in the meantime.
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return Task.FromResult(new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0));
        return Task.Run(() => _lutPreviewController.Apply(bytes, strength, smoothing, softwareSession));
    }

    /// <summary>
    /// Synchronous counterpart of ApplyColorRecipeAsync. It uses the same renderer-availability
    /// check and runs on the caller's thread.
    /// </summary>
    private Lut.LutNativeApplyResult ClearColorRecipe()
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
        return _lutPreviewController.Clear(softwareSession);
    }

    /// <summary>
    /// Changes only the blend strength of the loaded recipe. SetLutEnabledAsync passes 0 to turn
    /// the LUT off without unloading the recipe.
    /// </summary>
    private Lut.LutNativeApplyResult SetColorRecipeStrength(float strength)
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
        return _lutPreviewController.SetStrength(strength, softwareSession);
    }

    /// <summary>
    /// The caller must already hold _lutOutputTransitionGate. ReconcileLutPreviewAfterOutputAsync
    /// is the wrapper that takes the gate before calling this method.
    /// </summary>
    private async Task ReconcileLutPreviewAfterOutputUnderGateAsync()
    {
        if (Volatile.Read(ref _disposeStarted) != 0)
            return;
        // The neutral requirement is checked before the capture and enabled checks, so the preview
        // is neutralised even when no LUT is enabled.
        if (RequiresNeutralLutPreview)
        {
            PrepareLutPreviewForRawOutputUnderGate();
            return;
        }
        if (!_captureService.IsCapturing || !_isLutEnabled || _lutDraft is null)
            return;
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            if (!HasFrozenLutOutput)
                PauseLutPreviewUnderGate();
            return;
        }
        // Snapshots the identity and the draft fields before awaiting, so the result can be
        // compared against whatever state exists once the apply returns.
        var current = CaptureLutIdentity();
        var payload = _lutDraft;
        var lookId = _lutSelectedBuiltinId;
        var strength = _lutStrength;
        var result = await ApplyColorRecipeAsync(payload.Bytes, strength, payload.SkinSmoothingAmount);
        // The apply ran off-thread. The identity and entitlement are checked again, and a stale or
        // no-longer-permitted result pauses the preview instead of being published.
        if (!current() || !LutRecipeAllowed(payload, lookId))
        {
            if (!HasFrozenLutOutput)
                PauseLutPreviewUnderGate();
            NotifyLutStateChanged();
            return;
        }
        // The result is published only if the same draft object is still selected by reference. A
        // draft replaced during the await is left for its own operation to publish.
        if (_captureService.IsCapturing && !RequiresNeutralLutPreview
            && _isLutEnabled && ReferenceEquals(payload, _lutDraft))
        {
            PublishLutResult(result, false);
            Logger.Log("LUT", $"preview restored after raw output status={result.Status}");
            NotifyLutStateChanged();
        }
    }

    private async Task ReconcileLutPreviewAfterOutputAsync()
    {
        using var transition = await _lutOutputTransitionGate.EnterAsync();
        await ReconcileLutPreviewAfterOutputUnderGateAsync();
    }

    /// <summary>
    /// Returns early when nothing changes and starts the async work without awaiting it, so callers
    /// are not blocked.
    /// </summary>
    public void SetLutEnabled(bool enabled)
    {
        if (enabled == _isLutEnabled)
            return;
        _ = SetLutEnabledAsync(enabled);
    }

    private async Task SetLutEnabledAsync(bool enabled)
    {
        // Waits for any pending strength drain so the toggle cannot interleave with strength
        // writes. The state is then checked again because it may have changed during the wait.
        await _lutStrengthUpdateTask;
        if (enabled == _isLutEnabled)
            return;
        if (enabled && !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
        // graceRendererLoss is set here, unlike the select paths. The look and payload are passed
        // only when enabling, so disabling is not tied to a particular recipe.
        if (!TryBeginLutOperation(out var intent, requireIdle: true, graceRendererLoss: true,
                lookId: enabled ? _lutSelectedBuiltinId : null,
                payload: enabled ? _lutDraft : null))
        {
            NotifyLutStateChanged();
            return;
        }
        try
        {
            if (enabled && _lutDraft is null)
            {
                ShowToast(L10n.L("lut/import_first"), null);
                return;
            }
            Lut.LutNativeApplyResult result;
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            // The intent is confirmed only after entering the gate, because another operation may
            // have superseded it while this one waited.
            if (!ContinueLutOperation(intent, true))
                return;
            // Disabling sets the strength to 0 rather than clearing, so the recipe stays loaded
            // and re-enabling can reapply it.
            result = enabled
                ? await ApplyColorRecipeAsync(_lutDraft!.Bytes, _lutStrength,
                    _lutDraft.SkinSmoothingAmount)
                : SetColorRecipeStrength(0f);
            // _isLutEnabled changes only when the renderer accepted the change and the intent is
            // still current. On failure the previous flag is kept and the failure toast is shown.
            if (CompleteLutNativeOperation(intent, requireIdle: true)
                && PublishLutResult(result, showFailureToast: true))
                _isLutEnabled = enabled;
            }
        }
        finally
        {
            EndLutOperation(intent);
            NotifyLutStateChanged();
        }
    }

    /// <summary>
    /// Latest value wins. Only the first call starts a drain task. Later calls just overwrite
    /// _pendingLutStrength, and the running loop picks up the new value.
    /// </summary>
    private void QueueLutStrength(float next)
    {
        _pendingLutStrength = next;
        if (_updatingLutStrength)
            return;
        _updatingLutStrength = true;
        _lutStrengthUpdateTask = DrainLutStrengthAsync();
    }

    private async Task DrainLutStrengthAsync()
    {
        var current = CaptureLutIdentity();
        try
        {
            while (_pendingLutStrength is { } value)
            {
                // The 16 ms pause coalesces slider bursts. For example, 0.50, 0.55 and 0.60 queued
                // within one pause collapse into a single write of 0.60.
                await Task.Delay(16);
                value = _pendingLutStrength ?? value;
                _pendingLutStrength = null;
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                // Any lock, identity change, lost entitlement or missing image.lut_strength
                // permission drops the pending value and ends the drain without writing strength.
                if (IsLutMutationLocked || !current()
                    || !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId)
                    || (_entitlementStore.UsesMembershipV2
                        && (!_entitlementStore.TryGetMembershipV2(out var strengthMembership, out var strengthEvaluatedAt)
                            || !strengthMembership.Allows("image.lut_strength", strengthEvaluatedAt))))
                {
                    _pendingLutStrength = null;
                    return;
                }
                // When not capturing or not enabled, the strength is still stored for later but no
                // renderer call is made.
                if (_captureService.IsCapturing && _isLutEnabled && _lutDraft is not null)
                {
                    var result = SetColorRecipeStrength(value);
                    // A rejected write skips storing the value. The loop then goes on only if a
                    // newer value has been queued.
                    if (!PublishLutResult(result, false))
                        continue;
                }
                _lutStrength = value;
                // The 0.0001 tolerance absorbs float noise. With a committed strength of 0.8, a
                // value of 0.80005 leaves the draft clean, while 0.801 marks it dirty.
                _lutDraftDirty = _lutDraft != _lutCommitted
                    || MathF.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
                NotifyLutStateChanged();
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ColorStyle", ex, "strength update failed");
        }
        finally
        {
            // Clearing the flag lets the next QueueLutStrength start a fresh drain after an abort
            // or exception.
            _updatingLutStrength = false;
        }
    }

    /// <summary>
    /// Coalesces rapid selections. If A, B and C arrive while A is still running, B is overwritten
    /// by C, and only A and C reach SelectBuiltinLutCoreAsync.
    /// </summary>
    public async Task SelectBuiltinLutAsync(string? id)
    {
        _pendingBuiltinLook = id;
        if (_selectingBuiltinLook)
            return;
        _selectingBuiltinLook = true;
        try
        {
            while (_pendingBuiltinLook is { } next)
            {
                _pendingBuiltinLook = null;
                // Polls every 16 ms until no LUT operation is in flight, then takes any selection
                // that arrived during the wait.
                while (Volatile.Read(ref _lutOperationInFlight) != 0)
                    await Task.Delay(16);
                if (_pendingBuiltinLook is { } latest)
                {
                    next = latest;
                    _pendingBuiltinLook = null;
                }
                await SelectBuiltinLutCoreAsync(next);
            }
        }
        finally
        {
            _selectingBuiltinLook = false;
        }
    }

    private async Task SelectBuiltinLutCoreAsync(string? id)
    {
        await _lutStrengthUpdateTask;
        // Built-in looks are searched before monitor-check looks. An unknown id returns silently
        // with no status or toast.
        var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(candidate => candidate.Id == id)
            ?? MonitorColorChecks.Looks.FirstOrDefault(candidate => candidate.Id == id);
        if (look is null)
            return;
        if (!RequireBuiltinLook(id, null))
            return;
        if (!TryBeginLutOperation(out var intent, requireIdle: true,
                lookId: id))
            return;
        try
        {
            var bytes = await File.ReadAllBytesAsync(Path.Combine(
                AppContext.BaseDirectory, "LUTPreviews", look.CanonicalFileName));
            // Files shorter than 36 bytes are rejected before the dimension field at byte offset
            // 10 is read. The FormatException reaches the catch below and shows the failure toast.
            if (bytes.Length < 36)
                throw new FormatException("builtin LUT is truncated");
            var dimension = BitConverter.ToUInt16(bytes, 10);
            // The display-name key uses dots, but localization lookups use slashes, so the dots
            // are replaced before the lookup.
            var name = L10n.L(look.DisplayNameKey.Replace('.', '/'));
            var payload = new Lut.CanonicalLutPayload(bytes, name, dimension,
                bytes.Length, SkinSmoothingPolicy.AmountForBuiltin(look.Id));
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, false))
                return;
            // While capturing, the recipe must be accepted by the renderer before any draft field
            // changes. When not capturing, the selection is stored and the status asks the user to
            // start the preview.
            if (_captureService.IsCapturing)
            {
                var result = await ApplyColorRecipeAsync(payload.Bytes,
                    look.DefaultStrength, payload.SkinSmoothingAmount);
                if (!CompleteLutNativeOperation(intent, requireIdle: true)
                    || !PublishLutResult(result, true))
                    return;
            }
            else
            {
                _lutStatus = L10n.L("lut/status_start_preview");
            }
            // Selecting a look always enables the LUT and resets the strength to the look's
            // default.
            _lutDraft = payload;
            _lutSelectedBuiltinId = look.Id;
            _lutStrength = look.DefaultStrength;
            _isLutEnabled = true;
            _lutDraftDirty = _lutDraft != _lutCommitted
                || MathF.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
            Logger.Log("ColorStyle", $"builtin selection ready id={look.Id} dimension={dimension}");
            }
        }
        catch (Exception ex)
        {
            // File, format and apply exceptions all end here. The draft keeps its previous values
            // because the assignments above were not reached.
            Logger.Error("LUT", ex, "builtin LUT failed");
            _lutStatus = L10n.L("lut/status_failed");
            ShowToast(_lutStatus, null);
        }
        finally
        {
            EndLutOperation(intent);
        }
    }

    public async Task SelectRemoteLutAsync(string id)
    {
        // The online permission is checked here only when the store uses membership V2.
        if (_entitlementStore.UsesMembershipV2 &&
            (!_entitlementStore.TryGetMembershipV2(out var membership, out var evaluatedAt) ||
             !membership.Allows("image.online_luts", evaluatedAt)))
        {
            ReportLutAccessDenied(id);
            return;
        }

        await _lutStrengthUpdateTask;
        if (!TryBeginLutOperation(out var intent, requireIdle: true, lookId: id))
            return;
        try
        {
            // Loading the catalog and freezing the recipe run on the thread pool. Any exception
            // they throw, including an unknown id, becomes the invalid-status toast below.
            var recipe = await Task.Run(() => OnlineLutCatalog.LoadConfigured().Freeze(id));
            // Online recipes carry no skin smoothing, so the amount is always 0.
            var payload = new Lut.CanonicalLutPayload(recipe.CanonicalBytes,
                recipe.Asset.Title(OnlineLutLocale()), recipe.Asset.Dimension,
                recipe.CanonicalBytes.Length, 0f);
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, false))
                return;
            if (_captureService.IsCapturing)
            {
                var result = await ApplyColorRecipeAsync(payload.Bytes, (float)recipe.Asset.DefaultStrength,
                    payload.SkinSmoothingAmount);
                if (!CompleteLutNativeOperation(intent, requireIdle: true)
                    || !PublishLutResult(result, true))
                    return;
            }
            else
            {
                _lutStatus = L10n.L("lut/status_start_preview");
            }
            _lutDraft = payload;
            // Stores the asset id as the selected id. Because it matches neither built-in nor
            // monitor looks, later denials for it use the online-LUT branch.
            _lutSelectedBuiltinId = recipe.Asset.AssetId;
            _lutStrength = (float)recipe.Asset.DefaultStrength;
            _isLutEnabled = true;
            _lutDraftDirty = _lutDraft != _lutCommitted
                || MathF.Abs(_lutStrength - _lutCommittedStrength) >= 0.0001f;
            }
        }
        catch
        {
            _lutStatus = L10n.L("lut/status_invalid");
            ShowToast(_lutStatus, null);
        }
        finally
        {
            EndLutOperation(intent);
        }
    }

    internal static string OnlineLutLocale()
    {
        string? ui = null;
        // Any exception from reading the override is swallowed, and resolution continues with a
        // null override.
        try { ui = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride; }
        catch { }
        // Resolves among the override, the saved AppLanguage setting and the current UI culture.
        // For example, "zh-HK" maps to "zh-Hant", "zh-CN" to "zh", "ja-JP" to "ja" and "fr-FR" to
        // "en".
        var ordered = LanguageResolver.Resolve(ui,
            AppSettings.Instance.Get<string>("AppLanguage", ""),
            System.Globalization.CultureInfo.CurrentUICulture.Name);
        // The traditional-Chinese prefixes must be tested before the plain "zh" check, which would
        // otherwise catch them.
        if (ordered.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase)
            || ordered.StartsWith("zh-HK", StringComparison.OrdinalIgnoreCase)
            || ordered.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase))
            return "zh-Hant";
        if (ordered.StartsWith("zh", StringComparison.OrdinalIgnoreCase)) return "zh";
        return ordered.StartsWith("ja", StringComparison.OrdinalIgnoreCase) ? "ja" : "en";
    }

    [RelayCommand]
    private async Task ApplyLutDraftAsync()
    {
        await _lutStrengthUpdateTask;
        if (!_lutDraftDirty)
            return;
        // The draft is checked against entitlement again before committing, so a draft chosen
        // under an earlier membership cannot be committed once access is lost.
        if (!LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
        if (!TryBeginLutOperation(out var intent, requireIdle: true,
                graceRendererLoss: true,
                lookId: _lutSelectedBuiltinId,
                payload: _lutDraft))
            return;
        try
        {
            Lut.LutNativeApplyResult result;
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, true))
                return;
            var payload = _lutDraft;
            var strength = _lutStrength;
            // A null draft commits the neutral look by clearing the recipe.
            result = payload is null
                ? ClearColorRecipe()
                : await ApplyColorRecipeAsync(payload.Bytes, strength,
                    payload.SkinSmoothingAmount);
            if (!CompleteLutNativeOperation(intent, requireIdle: true)
                || !PublishLutResult(result, true))
                return;
            // Committed fields and the software output are written only after the renderer
            // accepted the result, so a failed commit leaves the previous commit intact.
            _lutCommitted = payload;
            _lutCommittedBuiltinId = _lutSelectedBuiltinId;
            _lutCommittedStrength = strength;
            _captureService.CommitSoftwareOutput(payload?.Bytes, strength,
                payload?.SkinSmoothingAmount ?? 0f);
            _isLutEnabled = payload is not null;
            _lutDraftDirty = false;
            _lutStatus = payload is null ? L10n.L("lut/status_neutral") : L10n.L("lut/status_applied");
            }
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
        if (!_lutDraftDirty)
            return;
        // If the committed recipe is no longer permitted, the method reverts to neutral instead of
        // restoring it.
        if (!LutRecipeAllowed(_lutCommitted, _lutCommittedBuiltinId))
        {
            await SelectNeutralLut();
            return;
        }
        if (!TryBeginLutOperation(out var intent, requireIdle: true,
                lookId: _lutCommittedBuiltinId,
                payload: _lutCommitted))
            return;
        try
        {
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, false))
                return;
            var target = _lutCommitted;
            var targetStrength = _lutCommittedStrength;
            // Reverting while not capturing only restores the fields. The renderer is updated the
            // next time the preview starts.
            if (_captureService.IsCapturing)
            {
                var result = target is null
                    ? ClearColorRecipe()
                    : await ApplyColorRecipeAsync(target.Bytes, targetStrength,
                        target.SkinSmoothingAmount);
                if (!CompleteLutNativeOperation(intent, requireIdle: true)
                    || !PublishLutResult(result, true))
                    return;
            }
            else
            {
                _lutStatus = L10n.L("lut/status_start_preview");
            }
            _lutDraft = target;
            _lutSelectedBuiltinId = _lutCommittedBuiltinId;
            _lutStrength = targetStrength;
            _isLutEnabled = target is not null;
            _lutDraftDirty = false;
            }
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
        if (!TryBeginLutOperation(out var intent, requireIdle: true))
            return;
        try
        {
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, false))
                return;
            if (_captureService.IsCapturing)
            {
                var result = ClearColorRecipe();
                if (!CompleteLutNativeOperation(intent, requireIdle: true)
                    || !PublishLutResult(result, true))
                    return;
            }
            else
            {
                _lutStatus = L10n.L("lut/status_neutral");
            }
            _lutDraft = null;
            _lutSelectedBuiltinId = null;
            _isLutEnabled = false;
            // Neutral stays dirty while a committed recipe exists, so Apply can still commit the
            // neutral state.
            _lutDraftDirty = _lutCommitted is not null;
            }
        }
        finally
        {
            EndLutOperation(intent);
        }
    }

    private bool PublishLutResult(Lut.LutNativeApplyResult result, bool showFailureToast)
    {
        // The status text is overwritten on every result, including success. Unlisted statuses
        // fall back to the generic failure text.
        _lutStatus = result.Status switch
        {
            Lut.LutNativeApplyStatus.Applied => L10n.L("lut/status_preview"),
            Lut.LutNativeApplyStatus.Cleared => L10n.L("lut/status_neutral"),
            Lut.LutNativeApplyStatus.HardwareUnsupported =>
                L10n.L("lut/status_hardware_unavailable"),
            Lut.LutNativeApplyStatus.RendererUnavailable =>
                L10n.L("lut/status_start_preview"),
            Lut.LutNativeApplyStatus.Superseded => L10n.L("lut/status_retry"),
            Lut.LutNativeApplyStatus.NativeUnavailable => L10n.L("lut/status_update_required"),
            _ => L10n.L("lut/status_failed"),
        };
        // The boolean return is what callers use to decide whether to write draft or enabled
        // state.
        if (result.IsSuccess)
        {
            Logger.Log("LUT", $"renderer accepted status={result.Status} session_or_epoch={result.RendererEpoch} generation={result.Generation}");
            return true;
        }
        Logger.Log("LUT", $"native mutation rejected status={result.Status} hr=0x{result.HResult:X8} " +
            $"epoch={result.RendererEpoch} generation={result.Generation}");
        if (showFailureToast)
            ShowToast(_lutStatus, null);
        return false;
    }

    /// <summary>
    /// Declared async void, so every exception must be caught here. The catch disables the LUT
    /// rather than letting the exception escape.
    /// </summary>
    private async void ReapplyLutAfterCaptureStart()
    {
        if (!_isLutEnabled || _lutDraft is null)
            return;
        var payload = _lutDraft;
        var lookId = _lutSelectedBuiltinId;
        // requireIdle is false so the reapply can proceed alongside other capture-start work. The
        // payload and look id are snapshotted for the later identity checks.
        if (!TryBeginLutOperation(out var intent, requireIdle: false,
                graceRendererLoss: true,
                lookId: lookId, payload: payload))
            return;
        try
        {
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            if (!ContinueLutOperation(intent, true) || !LutRecipeAllowed(payload, lookId))
            {
                // The preview is paused only for an entitlement failure. A superseded intent
                // simply returns and leaves the newer operation in charge.
                if (!HasFrozenLutOutput && !LutRecipeAllowed(payload, lookId))
                    PauseLutPreviewUnderGate();
                return;
            }
            var strength = _lutStrength;
            var result = await ApplyColorRecipeAsync(payload.Bytes, strength,
                payload.SkinSmoothingAmount);
            // The entitlement check done after the await is passed as the completion's second
            // argument. The result is dropped if the LUT was disabled or the draft was replaced
            // meanwhile.
            if (!CompleteLutNativeOperation(intent, LutRecipeAllowed(payload, lookId))
                || !_isLutEnabled || !ReferenceEquals(payload, _lutDraft))
                return;
            // A renderer rejection turns the LUT off, so the enabled flag does not claim a preview
            // that is not shown.
            if (!PublishLutResult(result, false))
                _isLutEnabled = false;
            NotifyLutStateChanged();
            }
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
}
