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

    private void QueueLutStrength(float next)
    {
        _pendingLutStrength = next;
        if (_updatingLutStrength)
            return;
        _updatingLutStrength = true;
        _lutStrengthUpdateTask = DrainLutStrengthAsync();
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

    [RelayCommand]
    private async Task ApplyLutDraftAsync()
    {
        await _lutStrengthUpdateTask;
        if (!_lutDraftDirty)
            return;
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
            result = payload is null
                ? ClearColorRecipe()
                : await ApplyColorRecipeAsync(payload.Bytes, strength,
                    payload.SkinSmoothingAmount);
            if (!CompleteLutNativeOperation(intent, requireIdle: true)
                || !PublishLutResult(result, true))
                return;
            // The committed state changes only after the renderer accepts the result, so a failed
            // apply leaves the previous commit unchanged.
            _lutCommitted = payload;
            _lutCommittedBuiltinId = _lutSelectedBuiltinId;
            _lutCommittedStrength = strength;
            // Software output receives the same committed bytes and strength; a null payload
            // commits neutral output with zero smoothing.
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
