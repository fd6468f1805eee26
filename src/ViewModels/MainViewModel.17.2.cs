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

    private Task<Lut.LutNativeApplyResult> ApplyColorRecipeAsync(
        byte[] bytes, float strength, float smoothing = 0f)
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        // Zero means there is no software style session; without the native core either, there is
        // no renderer to receive the recipe.
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return Task.FromResult(new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0));
        // Runs on the thread pool so that loading the recipe into the renderer does not block the
        // UI thread.
        return Task.Run(() => _lutPreviewController.Apply(bytes, strength, smoothing, softwareSession));
    }

    private Lut.LutNativeApplyResult ClearColorRecipe()
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
        return _lutPreviewController.Clear(softwareSession);
    }

    private Lut.LutNativeApplyResult SetColorRecipeStrength(float strength)
    {
        var softwareSession = _captureService.SoftwareStyleSession;
        if (softwareSession == 0 && !_captureService.IsNativeCoreActive)
            return new Lut.LutNativeApplyResult(
                Lut.LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
        return _lutPreviewController.SetStrength(strength, softwareSession);
    }

    public void SetLutEnabled(bool enabled)
    {
        if (enabled == _isLutEnabled)
            return;
        _ = SetLutEnabledAsync(enabled);
    }

    private async Task SetLutEnabledAsync(bool enabled)
    {
        // Waits for any strength drain in flight, so the toggle is judged against the strength the
        // user last set.
        await _lutStrengthUpdateTask;
        // Checked again after the await because another toggle may already have reached the
        // requested state.
        if (enabled == _isLutEnabled)
            return;
        if (enabled && !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId))
        {
            ReportLutAccessDenied(_lutSelectedBuiltinId);
            return;
        }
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
            if (!ContinueLutOperation(intent, true))
                return;
            result = enabled
                ? await ApplyColorRecipeAsync(_lutDraft!.Bytes, _lutStrength,
                    _lutDraft.SkinSmoothingAmount)
                : SetColorRecipeStrength(0f);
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
                // Waits about one frame before reading the pending value, so a burst of slider
                // moves collapses into a single native call carrying only the latest strength.
                await Task.Delay(16);
                value = _pendingLutStrength ?? value;
                _pendingLutStrength = null;
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                // Any of these checks failing drops the queued value and ends the drain, so a
                // strength change made after a look switch, a lock or a lost entitlement is
                // discarded rather than applied to the wrong look.
                if (IsLutMutationLocked || !current()
                    || !LutRecipeAllowed(_lutDraft, _lutSelectedBuiltinId)
                    || (_entitlementStore.UsesMembershipV2
                        && (!_entitlementStore.TryGetMembershipV2(out var strengthMembership, out var strengthEvaluatedAt)
                            || !strengthMembership.Allows("image.lut_strength", strengthEvaluatedAt))))
                {
                    _pendingLutStrength = null;
                    return;
                }
                if (_captureService.IsCapturing && _isLutEnabled && _lutDraft is not null)
                {
                    var result = SetColorRecipeStrength(value);
                    // A rejected native update leaves _lutStrength at its old value, so the model
                    // never records a strength the renderer did not accept; the loop moves on to
                    // any newer value.
                    if (!PublishLutResult(result, false))
                        continue;
                }
                _lutStrength = value;
                // A draft counts as dirty when its payload reference differs from the committed
                // one or the strength moved by at least 0.0001, for example 0.75 against a
                // committed 0.7501 is still clean.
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
            // Cleared only here, so QueueLutStrength starts a new drain only after this one has
            // fully finished, including its error path.
            _updatingLutStrength = false;
        }
    }

    public async Task SelectBuiltinLutAsync(string? id)
    {
        // Only the newest requested id is kept; a running loop picks it up, so rapid clicks end on
        // the last look chosen.
        _pendingBuiltinLook = id;
        if (_selectingBuiltinLook)
            return;
        _selectingBuiltinLook = true;
        try
        {
            while (_pendingBuiltinLook is { } next)
            {
                _pendingBuiltinLook = null;
                // Polls every 16 ms until any running LUT operation finishes, then rereads the
                // pending id so a selection made during the wait wins.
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
            // A file shorter than 36 bytes cannot hold the header that is read next, which
            // includes the dimension at byte offset 10.
            if (bytes.Length < 36)
                throw new FormatException("builtin LUT is truncated");
            var dimension = BitConverter.ToUInt16(bytes, 10);
            var name = L10n.L(look.DisplayNameKey.Replace('.', '/'));
            var payload = new Lut.CanonicalLutPayload(bytes, name, dimension,
                bytes.Length, SkinSmoothingPolicy.AmountForBuiltin(look.Id));
            using (await _lutOutputTransitionGate.EnterAsync())
            {
            // After reading the file and entering the gate, the operation is dropped if a newer
            // one has taken over in the meantime.
            if (!ContinueLutOperation(intent, false))
                return;
            // When capture is not running, the draft is stored without a renderer call and the
            // status asks the user to start the preview.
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
            Logger.Error("LUT", ex, "builtin LUT failed");
            _lutStatus = L10n.L("lut/status_failed");
            ShowToast(_lutStatus, null);
        }
        finally
        {
            EndLutOperation(intent);
        }
    }

    private bool PublishLutResult(Lut.LutNativeApplyResult result, bool showFailureToast)
    {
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
        // Status text is updated before the success check, so failures also show a specific
        // reason.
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
}
