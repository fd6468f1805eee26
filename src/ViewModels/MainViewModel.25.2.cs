using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using System.Runtime.InteropServices;
using SelvoNor.Interop;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private bool _highlightConfigInitialized;
    private IDisposable? _displayRequest;

    /// <summary>
    /// Captures the outgoing device before the changed callback runs, so an automatic selection
    /// rejected under Studio output ownership can restore it when the capture service reports no
    /// current device.
    /// </summary>
    partial void OnSelectedVideoDeviceChanging(CaptureDevice? oldValue, CaptureDevice? newValue)
    {
        _studioPreviousVideoDevice = oldValue;
    }

    /// <summary>A synchronous source-setting callback owns generation advancement
    /// only after it has installed the exact object being published. Terminal
    /// rejections and superseded callbacks must leave the managed permit intact.</summary>
    partial void OnSelectedVideoDeviceChanged(CaptureDevice? value)
    {
        if (_suppressDeviceSelectionStart) return;
        if (value != null && RejectStudioAuxiliaryCameraSelection(value)) return;
        PnpTrace.Event("VM", "OnSelectedVideoDeviceChanged", $"new='{value?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing} " +
            $"current='{_captureService.CurrentDeviceName ?? "(none)"}' overlay={IsDeviceDisconnected}");

        // Hot-swap to "No video device" must always route through the
        // device-selection pipeline: value==null disconnects the session
        // immediately after cancelling any in-flight switch.
        if (value == null)
        {
            // Supersede an in-flight explicit switch too: None is newer intent
            // and must not wait behind a long preflight for the old device.
            Volatile.Read(ref _currentDeviceSwitchOperation)?.InvalidateAndCancel();
            // Cancel before disconnecting so a queued switch worker sees cancellation after its
            // next await and does not reopen the old device over the "None" selection.
            _deviceSwitchCts?.Cancel();
            DisconnectDeviceSession();
            return;
        }

        // The exclusive source lifecycle owns one monotonic managed token.
        // Explicit setters consume it synchronously; PnP monitor and timer
        // callers do not carry one and therefore retain depth zero.
        bool isAutoSelection = _automaticVideoSelectionDepth == 0;
        if (isAutoSelection && !IsDirectorMode
            && SelvoNor.Studio.StudioSession.HasOutputOwnership)
        {
            // An automatic (PnP or timer) selection while Studio owns output is reverted: fall
            // back to the device actually capturing, else the value seen just before this change,
            // then tell the user.
            var previous = _captureService.CurrentDevice ?? _studioPreviousVideoDevice;
            var wasSuppressed = _suppressDeviceSelectionStart;
            // Re-entry guard: assigning SelectedVideoDevice here re-raises this handler, which
            // returns at the suppression check instead of looping; the prior flag is restored so
            // an outer suppression stays in force.
            _suppressDeviceSelectionStart = true;
            try { SelectedVideoDevice = previous; }
            finally { _suppressDeviceSelectionStart = wasSuppressed; }
            ShowToast(SelvoNor.Studio.StudioText.Key("s_a6f360264d"), null);
            return;
        }

        if (isAutoSelection)
        {
            _startupVideoSelectionPending = false;
            _captureAutoRecoveryCycle.Reset();
        }

        // An explicit switch already holds the selection gate; a second explicit request is
        // dropped here rather than queued behind it, and it runs before the generation is
        // advanced.
        if (!isAutoSelection && _captureSelectionIntentGate.IsExplicitSelectionInProgress)
        {
            PnpTrace.Event("VM", "capture-selection.superseded",
                "name='" + value.Name + "' reason=explicit-selection-active");
            return;
        }

        // A reboot marker is one-shot, not permanent: reset the in-memory
        // session flag so this launch proceeds with a fresh audio session.
        if (isAutoSelection && _captureService.AudioRebootRequired)
        {
            Logger.Log("VM", "User-selected '" + value.Name + "' after audio reboot marker; starting a fresh audio session");
            _captureService.ClearAudioRebootRequiredForNewSession();
        }

        // Advanced before the same-device skip below, so even a no-op reselection invalidates
        // older managed audio recovery work for this source.
        AdvanceManagedAudioRecoveryGeneration(value, "video-selection", isExplicitAudio: false);

        // 同デバイス再選択は通さない（例: アプリ起動直後に前回保存の最後に
        // 選んだデバイスが再びキャプチャを開始しようとしたとき、すでに
        // その同じデバイスで動いていればスキップして構わない）。
        // ただし切断オーバーレイ表示中はスキップしない — 再接続なのでパイプラインを再実行する。
        if (_captureService.IsCapturing && IsSameCaptureDevice(_captureService.CurrentDevice, value))
        {
            // Same device object is not enough to skip: the 4K preference key must also match
            // exactly (ordinal), otherwise the session is rebuilt under the new key.
            var currentDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
            var newDeviceKey = GetDeviceFourKPreferenceKey(value);
            if (currentDeviceKey != null
                && string.Equals(currentDeviceKey, newDeviceKey, StringComparison.Ordinal)
                && !IsDeviceDisconnected)
            {
                Logger.Log("VM", $"Same device '{value.Name}' already capturing (current={_captureService.CurrentDeviceName}), skip");
                return;
            }
        }

        // Overlay active means the previous session dropped; do not short-
        // circuit on matching identity — we are re-opening the same physical
        // device and need a full video+audio pipeline rebuild.
        if (IsDeviceDisconnected)
        {
            Logger.Log("VM", "Overlay active: forcing full reconnect for '" + value.Name + "' (video + audio pipelines)");
        }

        // Manual selection of a declined device releases the declined flag.
        if (MatchesDeclinedCaptureCard(value))
        {
            Logger.Log("VM", "Clearing declined flag — user manually re-selected '" + value.Name + "'");
            PnpTrace.Event("VM", "declined.cleared-by-manual-select", "name='" + value.Name + "'");
            _declinedDeviceName = null;
            _declinedDevicePath = null;
        }

        // キャプチャボードパスを動的に更新
        if (value.IsCaptureCard)
        {
            _lastCaptureCardName = value.Name;
            _lastCaptureCardDevicePath = value.DevicePath ?? "";
        }

        // The generation is bumped even when recording blocks the switch below, so companion
        // evaluation and any older in-flight work are tied to the newest selection.
        var connectionGeneration = BumpConnectionGeneration();
        EvaluateCompanionAsync(value, connectionGeneration);

        Logger.Log("VM",
            $"OnSelectedVideoDeviceChanged fired: {value.Name} (connectionGeneration={connectionGeneration})");

        // 録画中なら切り替えない
        if (IsRecording)
        {
            ShowToast(L10n.L("error/cannot_switch_recording"));
            return;
        }

        // OnSelectedVideoDeviceChanged is sync but performs async preflight,
        // pipeline-lock acquisition, and teardown/setup. Queue under the source
        // generation; the worker re-checks after every await and only then
        // publishes metadata and calls StartCaptureAsync.
        QueueDeviceSwitchOperation(value, isAutoSelection);
    }

    partial void OnSelectedAudioDeviceChanged(CaptureDevice? value)
    {
        if (value == null) return;
        Logger.Log("VM", "Audio device changed: " + value.Name);
        if (IsPhoneSourceActive)
        {
            Logger.Log("VM", "Phone Source owns audio — ignoring standard microphone route change");
            return;
        }

        // Skip if UI sync is updating audio selection (audio pipeline already running)
        if (_isUpdatingAudioUI)
        {
            Logger.Log("VM", "Audio UI sync — skip restart (audio already running)");
            return;
        }

        // Only capture card sources advance the audio generation here; for other sources the
        // restart below runs without superseding video recovery work.
        if (SelectedVideoDevice?.IsCaptureCard == true)
        {
            // Audio-only changes intentionally preserve video ownership and
            // must not strand a newer managed video publication. The audio
            // operation below owns its own generation transaction.
            AdvanceManagedAudioRecoveryGeneration(SelectedVideoDevice, "audio-selection", isExplicitAudio: true);
        }

        // NOTE: We no longer auto-link audio when a capture card is selected.
        // Both SelectedVideoDevice and SelectedAudioDevice are visible and independently
        // selectable in the UI. Auto-overriding audio selection when a capture card is
        // plugged in creates silent state inconsistency (audio stops with no user-facing
        // indication why). Users manage audio selection explicitly via the audio ComboBox.
        if (IsCapturing && IsAudioEnabled)
        {
            ObserveManagedAudioTask(
                RestartSelectedManagedAudioAsync(value, SelectedVideoDevice),
                "audio-device-change");
        }
    }

    partial void OnIsHighlightDetectionEnabledChanged(bool value)
    {
        // During settings load the stored value is applied elsewhere; no work, toast or save
        // happens here.
        if (_isLoading) return;

        // SmartDegrade synchronization is not a user request.
        if (Volatile.Read(ref _smartDegradePropertyUpdate) != 0)
        {
            StopHighlightDetectionWork();
            return;
        }

        if (value)
        {
            _systemMonitor.NotifyOptionalConsumerEnabled(
                SelvoNor.CoreLogic.StudioResourcePressureAction.PauseAutomaticHighlights);
            ReconcileHighlightDetectionState();
            // The toast reflects whether detection is active now (recording or replay running) or
            // waits for the mode that will start it.
            if (IsRecording || IsInstantReplayRunning)
                ShowToast(L10n.L("toast/highlight_on"));
            else if (RecordingMode == RecordingMode.Recording)
                ShowToast(L10n.L("toast/highlight_standby_recording"));
            else
                ShowToast(L10n.L("toast/highlight_standby_replay"));
        }
        else
        {
            StopHighlightDetectionWork();
            ShowToast(L10n.L("toast/highlight_off"));
        }

        UpdateHighlightFrameDemand();
        SaveSettings();
    }

    partial void OnIsInstantReplayEnabledChanged(bool value)
    {
        // The clip service honors the setting even while idle.
        _instantReplay.IsEnabled = value;
        if (value && Volatile.Read(ref _smartDegradePropertyUpdate) == 0)
        {
            _systemMonitor.NotifyOptionalConsumerEnabled(
                SelvoNor.CoreLogic.StudioResourcePressureAction.StopReplayAfterCurrentSave);
        }
        ReconcileHighlightDetectionState();
    }

    partial void OnIsHlHourlyLimitEnabledChanged(bool value)
    {
        _highlightDetection.HlHourlyLimitEnabled = value;
        StudioWindow.UpdateProgramHighlightConfiguration(this);
        // Highlight settings are pushed to the detector and program view even during load; only
        // saving is skipped so loading does not write back what it just read.
        if (!_isLoading) SaveSettings();
    }

    partial void OnHlHourlyLimitCountChanged(int value)
    {
        _highlightDetection.HlHourlyLimitCount = value;
        StudioWindow.UpdateProgramHighlightConfiguration(this);
        if (!_isLoading) SaveSettings();
    }

    partial void OnHlAudioEnabledChanged(bool value)
    {
        _highlightDetection.HlAudioEnabled = value;
        StudioWindow.UpdateProgramHighlightConfiguration(this);
        if (!_isLoading) SaveSettings();
    }

    partial void OnHlVisualEnabledChanged(bool value)
    {
        _highlightDetection.HlVisualEnabled = value;
        StudioWindow.UpdateProgramHighlightConfiguration(this);
        UpdateHighlightFrameDemand();
        if (!_isLoading) SaveSettings();
    }

    partial void OnHlOcrEnabledChanged(bool value)
    {
        _highlightDetection.HlOcrEnabled = value;
        UpdateHighlightFrameDemand();
        if (!_isLoading) SaveSettings();
    }

    partial void OnHlCooldownSecondsChanged(int value)
    {
        _highlightDetection.CooldownSeconds = value;
        StudioWindow.UpdateProgramHighlightConfiguration(this);
        if (!_isLoading) SaveSettings();
    }
}
