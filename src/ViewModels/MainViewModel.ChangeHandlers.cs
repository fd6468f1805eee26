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
    [ObservableProperty] private CaptureDevice? _sourceSwitchSuggestion;

    // 4K failure UI projection from the channel-neutral service (primitives
    // only — never a raw CaptureResult; WinRT-safe). Drives the fallback
    // reason banner, the verified activity-evidence disclosure, the 4K
    // capability badge, and the USB 3.0/Thunderbolt guidance row.
    [ObservableProperty] private string _fourKFallbackReason = "";
    [ObservableProperty] private string _fourKVerificationSummary = "";
    [ObservableProperty] private int _verifiedFourKFpsTier;
    // Only the live 4K tier is surfaced (3840-wide exactly): at 2160p there is
    // no "current format", and the generic 4K label must never render over the
    // unchanged 1080p path after a plausibility rejection.
    [ObservableProperty] private bool _isFourKControlAvailable;
    // Device 4K capability badge: verified 4K pipeline only — entitlement and
    // hardware ceiling do NOT light it up (they are independently tracked).
    [ObservableProperty] private bool _hasFourKThirtyCapability;
    [ObservableProperty] private bool _hasFourKSixtyCapability;
    [ObservableProperty] private bool _isFourKUsb3GuidanceVisible;
    // Persisted once by claim_recover_recommend_4k_setting (also suppresses
    // every future in-app 4K failure surface for this physical device).
    [ObservableProperty] private bool _hasFailed4k60AndRecovered30;

    // One-time prompt card when a resolution drop escapes the per-device
    // 2160p throttle (Mac/iPad/API Limit only — localized client-side).
    [ObservableProperty] private bool _isRecommend4kBannerVisible;
    [ObservableProperty] private int _recommend4kSignalWidth;
    [ObservableProperty] private int _recommend4kSignalHeight;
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

    partial void OnSelectedFormatChanged(MediaFormat? value)
    {
        if (value == null || SelectedVideoDevice == null) return;

        // 録画中なら切り替えない
        if (IsRecording)
        {
            ShowToast(L10n.L("error/cannot_switch_format_recording"));
            return;
        }

        // Update FPS options for the selected resolution
        var fpsOptions = SelectedVideoDevice.SupportedFormats
            .Where(f => f.Width == value.Width && f.Height == value.Height)
            .Select(f => f.DisplayFrameRate)
            .Distinct()
            .OrderByDescending(f =>
            {
                // "60 fps" または "24-30 fps" 形式から数値を抽出
                var clean = f.Replace("fps", "").Trim();
                // FPS labels come as "60 fps" or as a range "24-30 fps"; a range sorts by its
                // upper bound, so "24-30 fps" ranks as 30, below "60 fps". Unparseable labels rank
                // as 0 and sort last.
                if (clean.Contains('-'))
                {
                    // 範囲形式 "24-30" → 上限値 30 で降順ソート（高FPSを優先）
                    var parts = clean.Split('-');
                    return parts.Length == 2 && double.TryParse(parts[1].Trim(), out var max) ? max : 0;
                }
                return double.TryParse(clean, out var num) ? num : 0;
            })
            .ToList();

        AvailableFpsOptions = new ObservableCollection<string>(fpsOptions);
        // The highest rate is preselected; an empty list leaves SelectedFpsOption unchanged.
        if (fpsOptions.Count > 0)
            SelectedFpsOption = fpsOptions[0];

        // キャプチャ中、プログラマティックでない変更ならパイプラインを再起動
        if (IsCapturing && !_suppressFormatRestart)
        {
            Logger.Log("VM", $"Format changed to {value.DisplayResolution}, restarting capture...");
            // Fire-and-forget: this handler is synchronous and the restart is not awaited.
            RestartCaptureWithFormatAsync(value);
        }
    }

    [ObservableProperty] private bool _isDeviceDisconnected;
    partial void OnIsDeviceDisconnectedChanged(bool value) => OnPropertyChanged(nameof(IsCaptureSourceDisconnected));

    partial void OnSelectedFpsOptionChanged(string? value)
    {
        if (string.IsNullOrEmpty(value)) return;

        // "60 fps" → 60, "24-30 fps" → 30 (上限値)
        var clean = value.Replace("fps", "").Trim();
        double parsed = 0;
        if (clean.Contains('-'))
        {
            var parts = clean.Split('-');
            if (parts.Length == 2 && double.TryParse(parts[1].Trim(), out var max))
                parsed = max;
        }
        else if (double.TryParse(clean, out var num))
        {
            parsed = num;
        }
        // A change smaller than half a frame per second (e.g. 29.97 vs 30) updates SelectedFps
        // without restarting capture; an unparsed or zero label changes nothing.
        if (parsed > 0 && Math.Abs(parsed - SelectedFps) > 0.5)
        {
            SelectedFps = parsed;
            // キャプチャ中なら再起動
            if (IsCapturing && SelectedFormat != null && !_suppressFormatRestart)
            {
                Logger.Log("VM", $"FPS changed to {parsed}, restarting capture...");
                RestartCaptureWithFormatAsync(SelectedFormat);
            }
        }
        else if (parsed > 0)
        {
            SelectedFps = parsed;
        }
    }

    partial void OnIsCapturingChanged(bool value)
    {
        // A fresh capture start clears the lost-source flag before the switch suggestion is
        // recomputed.
        if (value) _sourceSwitchLost = false;
        RefreshSourceSwitchSuggestion();
    }

    // Push the recording state to the phone source and reconcile
    // highlight detection whenever we enter/leave REC.
    partial void OnIsRecordingChanged(bool value)
    {
        _captureService.NotifyPhoneSourceRecordingStateChanged();
        ReconcileHighlightDetectionState();
    }

    partial void OnIsAudioEnabledChanged(bool value)
    {
        if (IsPhoneSourceActive)
        {
            // Phone Source owns audio: only its toggle is applied, and a failure is logged and not
            // rethrown, so the standard microphone pipeline is never touched here.
            _ = _captureService.SetPhoneSourceAudioEnabledAsync(value).ContinueWith(task =>
            {
                if (task.Exception != null)
                    Logger.Error("VM", task.Exception.GetBaseException(), "Phone Source audio toggle failed");
            }, TaskContinuationOptions.OnlyOnFaulted);
            Logger.Log("VM", $"Phone Source audio toggle={value}; standard microphone route remains isolated");
            SaveSettings();
            return;
        }

        ObserveManagedAudioTask(ApplyManagedAudioEnabledAsync(value, SelectedAudioDevice, SelectedVideoDevice), "audio-enabled-change");
        SaveSettings();
    }

    partial void OnIsAudioPassthroughEnabledChanged(bool value)
    {
        _audioService.SetPassthroughEnabled(value);
        // The Program local monitor follows the passthrough state.
        StudioWindow.UpdateLocalMonitor(this);
        // The native core is muted when passthrough is off or the user mute is on; 1 means muted.
        try { CaptureCore.cc_set_muted(!value || IsAudioMuted ? 1 : 0); }
        catch (Exception ex) { Logger.Error("VM", ex, "cc_set_muted (passthrough toggle) failed"); }
        SaveSettings();
    }

    partial void OnPassthroughVolumePercentChanged(int value)
    {
        var clamped = Math.Clamp(value, 0, 100);
        // Out-of-range values are written back clamped; that assignment re-enters this handler
        // with a valid value, which applies and saves it, so this pass returns early. For example
        // 130 becomes 100, applied as volume 1.00.
        if (clamped != value) { PassthroughVolumePercent = clamped; return; }
        var v = clamped / 100f;
        _audioService.SetPassthroughVolume(v);
        // Refresh the local monitor for the new volume.
        StudioWindow.UpdateLocalMonitor(this);
        // Logging only on multiples of 10 keeps slider drags from flooding the log.
        try { CaptureCore.cc_set_audio_volume(v); if (clamped % 10 == 0) Logger.Log("VM", $"cc_set_audio_volume({v:F2}) [UI slider={clamped}%]"); }
        catch (Exception ex) { Logger.Error("VM", ex, "cc_set_audio_volume failed"); }
        SaveSettings();
    }

    partial void OnIsPririliaDeviceChanged(bool value)
    {
        // IsPririliaDevice is the hardware swimlane; apply the hardware grant
        // for the active device key.
        _entitlementStore.ApplyHardwareGrant(value, _companionDeviceKey);
        OnPropertyChanged(nameof(IsProUnlocked));
        OnPropertyChanged(nameof(HasProMembership));
        OnPropertyChanged(nameof(HasPririliaLinkAccess));
        OnPropertyChanged(nameof(HasVerifiedPririliaDevice));
        OnPropertyChanged(nameof(BrandBadgeText));
        OnPropertyChanged(nameof(UpgradeBannerText));
        OnPropertyChanged(nameof(LearnMoreText));
        NotifyMembershipPresentation();
        EvaluateHardwareGiftPrompt();
        Logger.Log("Brand", $"IsPririliaDevice={value}, IsProUnlocked={IsProUnlocked}");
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

    partial void OnHlAutoSaveChanged(bool value)
    {
        _highlightDetection.HlAutoSave = value;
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

    partial void OnHlExtendSecondsChanged(int value)
    {
        // Only persisted here; no detector property is updated from this handler.
        if (!_isLoading) SaveSettings();
    }
}
