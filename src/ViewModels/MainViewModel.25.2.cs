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

    // Push the recording state to the phone source and reconcile
    // highlight detection whenever we enter/leave REC.
    partial void OnIsRecordingChanged(bool value)
    {
        _captureService.NotifyPhoneSourceRecordingStateChanged();
        ReconcileHighlightDetectionState();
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
