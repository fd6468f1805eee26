/*
 * Switches the main view model between single-view and director (Production) workspaces and keeps
 * the UI-bound studio state in step. On entering director mode, PrepareDirectorPrimaryAsync
 * records the current single-view source in _singleViewVideoIdentity/_singleViewVideoName. It then
 * picks the director primary from the DirectorPrimaryIdentityKey/NameKey settings.
 * RestoreSingleViewPrimaryAsync does the reverse: it saves the director source into those settings
 * and restores the recorded single-view source. Both methods end in
 * SelectStudioWorkspaceDeviceAsync, which either reuses the live device or waits on a guarded
 * device-switch operation. The rest of the file holds change-notifying status properties and
 * handlers that push highlight, replay and audio settings to their services.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Interop;
using SelvoNor.Studio;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.ApplicationModel.Resources;
using Rect = System.Drawing.Rectangle;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Passes the recorded primary link revision with the scope, tying the phone control scope to
    /// that link; outside director mode nothing happens.
    /// </summary>
    internal void SetDirectorPhoneControlScope(string scope)
    {
        if (IsDirectorMode) _captureService.PhoneAIControl.SetWorkspaceScope(scope, _studioPrimaryLinkRevision);
    }

    /// <summary>
    /// Mirror of the director setter: it only acts in single view, so only the setter matching the
    /// current mode takes effect.
    /// </summary>
    internal void SetSingleViewPhoneControlScope(string scope)
    {
        if (!IsDirectorMode) _captureService.PhoneAIControl.SetWorkspaceScope(scope);
    }

    /// <summary>
    /// A value of 1 shows the "new" badge; once the persisted seen flag is true, the value is 0 on
    /// every later read.
    /// </summary>
    public double DirectorNewOpacity => AppSettings.Instance.Get<bool>("DirectorFeatureSeenV2", false) ? 0 : 1;
    public double PririliaLinkNewOpacity => AppSettings.Instance.Get<bool>("PririliaLinkFeatureSeenV2", false) ? 0 : 1;

    public void MarkDirectorSeen()
    {
        // Returning early when already seen avoids rewriting the setting and raising a redundant
        // change notification.
        if (DirectorNewOpacity == 0) return;
        AppSettings.Instance.Set("DirectorFeatureSeenV2", true);
        OnPropertyChanged(nameof(DirectorNewOpacity));
    }

    public void MarkPririliaLinkSeen()
    {
        if (PririliaLinkNewOpacity == 0) return;
        AppSettings.Instance.Set("PririliaLinkFeatureSeenV2", true);
        OnPropertyChanged(nameof(PririliaLinkNewOpacity));
    }

    internal bool StudioPrimaryMirror => _captureService.IsMirrored;
    /// <summary>
    /// The owner is healthy when a phone link is streaming, or when a non-phone source is capturing
    /// with a current device and is not flagged as disconnected.
    /// </summary>
    internal bool StudioPrimaryOwnerHealthy =>
        StudioHasConnectedPrimaryLink ||
        (!_captureService.IsPhoneSourceActive && _captureService.IsCapturing &&
         _captureService.CurrentDevice != null && !IsCaptureSourceDisconnected);
    internal bool StudioRetainsPrimaryLinkTransport => _captureService.IsPhoneSourceActive &&
        _captureService.PhoneSourceService.IsRunning;
    /// <summary>
    /// A phone service that is running but not yet in the Streaming state does not count as
    /// connected.
    /// </summary>
    internal bool StudioHasConnectedPrimaryLink => StudioRetainsPrimaryLinkTransport &&
        _captureService.PhoneSourceService.CurrentStatus.State == AndroidPhoneSourceState.Streaming;
    /// <summary>
    /// The descriptor is retained only while the transport runs and the recorded revision equals
    /// the service's current AI control revision, so a reconnect that changes the revision drops
    /// it. The identity must also carry the link prefix and match ordinally; identity must not be
    /// null, since StartsWith is called on it.
    /// </summary>
    internal bool RetainsStudioPrimaryLinkDescriptor(string identity) =>
        StudioRetainsPrimaryLinkTransport &&
        _studioPrimaryLinkRevision == _captureService.PhoneSourceService.AIControlRevision &&
        identity.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal) &&
        string.Equals(identity, _studioPrimaryLinkIdentity, StringComparison.Ordinal);

    /// <summary>
    /// The order is significant: StudioDeviceIdentity takes the first non-blank value, so with a
    /// blank WinRT id and a non-blank path, the path becomes the stored identity. If all three are
    /// blank, it falls back to Id.
    /// </summary>
    private static string[] StudioCameraIdentities(CaptureDevice device) =>
        [device.WinRTDeviceId, device.DevicePath, device.Id];

    private static string StudioDeviceIdentity(CaptureDevice device) =>
        StudioCameraIdentities(device).FirstOrDefault(value => !string.IsNullOrWhiteSpace(value)) ?? device.Id;

    /// <summary>
    /// A case-insensitive identity match against any of the three ids wins over a name match. The
    /// name fallback returns the first listed device with that name, so two same-named cameras
    /// resolve to the first. A blank identity and a blank name yield null.
    /// </summary>
    private CaptureDevice? FindStudioDevice(string identity, string? name = null)
    {
        return VideoDevices.FirstOrDefault(device =>
                   !string.IsNullOrWhiteSpace(identity) &&
                   StudioCameraIdentities(device).Any(value => string.Equals(value, identity, StringComparison.OrdinalIgnoreCase)))
            ?? VideoDevices.FirstOrDefault(device =>
                   !string.IsNullOrWhiteSpace(name) &&
                   string.Equals(device.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns whether the requested primary ended up in place. Link-prefixed identities are never
    /// switched to here: they succeed only if the running phone source already has that descriptor.
    /// Any camera request made while a phone source is active returns false.
    /// </summary>
    private async Task<bool> SelectStudioWorkspaceDeviceAsync(string? identity, string? name, string reason)
    {
        if (identity?.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal) == true)
            return _captureService.IsPhoneSourceActive && _captureService.PhoneSourceService.IsRunning &&
                   CurrentStudioPrimaryDescriptor().Identity == identity;
        if (_captureService.IsPhoneSourceActive) return false;
        var target = FindStudioDevice(identity ?? "", name);
        if (target == null)
        {
            Logger.Log("Studio", $"Primary restore skipped code=source_unavailable reason={reason} hasIdentity={!string.IsNullOrWhiteSpace(identity)} hasName={!string.IsNullOrWhiteSpace(name)}");
            // A missing target counts as success only when nothing was requested, so an empty
            // saved selection is satisfied while a saved but absent camera fails.
            return string.IsNullOrWhiteSpace(identity) && string.IsNullOrWhiteSpace(name);
        }
        // The expression `Completion.IsCompleted != false` is true both when no switch exists and
        // when the last one finished, meaning no switch is pending.
        var current = Volatile.Read(ref _currentDeviceSwitchOperation);
        var decision = StudioPrimarySelectionPolicy.Decide(
            current?.Completion.IsCompleted != false, _captureService.IsCapturing,
            IsSameCaptureDevice(_captureService.CurrentDevice, target),
            StudioSession.HasOutputOwnership);
        // The target is already live, so only the selector is realigned. Setting
        // _suppressDeviceSelectionStart stops the property change from starting another capture,
        // and the previous flag is restored in finally so an outer caller keeps its value.
        if (decision == StudioPrimarySelectionDecision.ReuseLiveOwner)
        {
            if (!IsSameCaptureDevice(SelectedVideoDevice, target))
            {
                var suppress = _suppressDeviceSelectionStart;
                _suppressDeviceSelectionStart = true;
                try { SelectedVideoDevice = target; }
                finally { _suppressDeviceSelectionStart = suppress; }
                Logger.Log("Studio", "Primary selector realigned to live owner reason=" + reason);
            }
            return true;
        }
        if (decision == StudioPrimarySelectionDecision.RejectOutputOwner)
        {
            Logger.Log("Studio", "Primary restore blocked code=output_owner reason=" + reason);
            return false;
        }
        // Audio is muted for 450 ms before the switch is requested.
        _audioService.Mute(TimeSpan.FromMilliseconds(450));
        var operation = RequestStudioDeviceSwitchOperation(target);
        // A null operation means the switch admission was refused, and no wait is attempted.
        if (operation == null) { Logger.Log("Studio", "Primary restore rejected code=admission_rejected reason=" + reason); return false; }
        try
        {
            // Success needs four things: completion with true within 12 seconds, the operation's
            // publication owner still current, capture running, and the current device equal to
            // the target. A switch superseded by a newer one therefore reports false even if it
            // completed.
            return await operation.Completion.WaitAsync(TimeSpan.FromSeconds(12)) &&
                operation.PublicationOwner.IsCurrent && _captureService.IsCapturing &&
                IsSameCaptureDevice(_captureService.CurrentDevice, target);
        }
        catch (TimeoutException)
        {
            // Invalidating the timed-out operation keeps its later completion from counting; the
            // reason suffix distinguishes timeouts in the log.
            InvalidateStudioDeviceSwitchOperation(operation, reason + "-timeout");
            Logger.Log("Studio", $"Primary restore timed out reason={reason} epoch={operation.SwitchEpoch}");
            return false;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is handled like a timeout, but without a separate log line.
            InvalidateStudioDeviceSwitchOperation(operation, reason + "-cancelled");
            return false;
        }
    }

    internal async Task<bool> PrepareDirectorPrimaryAsync()
    {
        // With a running phone link, that link is recorded as the single-view source and kept as
        // the director primary without any switch.
        if (_captureService.IsPhoneSourceActive && _captureService.PhoneSourceService.IsRunning)
        {
            var current = CurrentStudioPrimaryDescriptor();
            _singleViewVideoIdentity = current.Identity;
            _singleViewVideoName = current.Name;
            return true;
        }
        // The live capture device is preferred over the selector when recording the single-view
        // source; if both are null, the previous recorded values stay unchanged.
        var singleViewDevice = _captureService.CurrentDevice ?? SelectedVideoDevice;
        if (singleViewDevice != null)
        {
            _singleViewVideoIdentity = StudioDeviceIdentity(singleViewDevice);
            _singleViewVideoName = singleViewDevice.Name;
        }

        var settings = AppSettings.Instance;
        var identity = settings.Get<string>(DirectorPrimaryIdentityKey, null);
        var name = settings.Get<string>(DirectorPrimaryNameKey, null);
        var target = FindStudioDevice(identity, name);
        // hasOwner requires a recorded single-view device that is capturing and not disconnected.
        // The policy uses it, together with whether the saved primary was found and output
        // ownership, to decide whether to adopt the current source.
        var hasOwner = singleViewDevice != null && _captureService.IsCapturing && !IsCaptureSourceDisconnected;
        if (DirectorPrimaryPolicy.ShouldAdoptCurrent(target != null, hasOwner,
            StudioSession.HasOutputOwnership))
        {
            // On adoption, the director keys are overwritten with the current source, so later
            // entries find a device that exists, and no switch happens.
            var owner = singleViewDevice!;
            settings.Set(DirectorPrimaryIdentityKey, StudioDeviceIdentity(owner));
            settings.Set(DirectorPrimaryNameKey, owner.Name);
            Logger.Log("Studio", "Saved Production primary unavailable; adopted current single-view source");
            return true;
        }
        // If no director primary was ever saved and none is found, the select call returns true
        // because nothing was requested.
        return await SelectStudioWorkspaceDeviceAsync(identity, name, "enter-director");
    }

    internal async Task<bool> RestoreSingleViewPrimaryAsync()
    {
        // A single view that was using a phone link, or any active phone source, needs no camera
        // restore, so the method reports success immediately.
        if (_singleViewVideoIdentity?.StartsWith(StudioLinkIdentityPrefix, StringComparison.Ordinal) == true) return true;
        if (_captureService.IsPhoneSourceActive) return true;
        // The current director source is saved before switching away, so the next director entry
        // brings it back.
        var directorPrimary = _captureService.CurrentDevice ?? SelectedVideoDevice;
        if (directorPrimary != null)
        {
            AppSettings.Instance.Set(DirectorPrimaryIdentityKey, StudioDeviceIdentity(directorPrimary));
            AppSettings.Instance.Set(DirectorPrimaryNameKey, directorPrimary.Name);
        }
        return await SelectStudioWorkspaceDeviceAsync(_singleViewVideoIdentity, _singleViewVideoName, "return-single-view");
    }

    /// <summary>
    /// Resets the selector after a camera conflict. It picks the live device, else the first listed
    /// device that is not the rejected instance (compared by reference), else null.
    /// Selection-driven capture start is suppressed while doing so.
    /// </summary>
    private void RestoreSelectionAfterStudioCameraConflict(CaptureDevice rejected)
    {
        void restore()
        {
            var suppress = _suppressDeviceSelectionStart;
            _suppressDeviceSelectionStart = true;
            try { SelectedVideoDevice = _captureService.CurrentDevice ?? VideoDevices.FirstOrDefault(device => !ReferenceEquals(device, rejected)); }
            finally { _suppressDeviceSelectionStart = suppress; }
            ShowToast(StudioText.Key("s_d59bd83093"));
        }
        // When _dispatcherQueue is null, restore runs inline; the enqueue branch is reached only
        // with a non-null queue, and the TryEnqueue result is ignored.
        if (_dispatcherQueue?.HasThreadAccess ?? true) restore();
        else _dispatcherQueue.TryEnqueue(restore);
    }

    /// <summary>
    /// Like the status properties below, the setter compares before notifying, so bindings refresh
    /// only on a real change.
    /// </summary>
    public bool CanStopStudioLive
    {
        get => _canStopStudioLive;
        internal set
        {
            if (_canStopStudioLive == value) return;
            _canStopStudioLive = value;
            OnPropertyChanged(nameof(CanStopStudioLive));
        }
    }

    /// <summary>
    /// Also notifies ShowStudioLiveIndicator, whose value follows this string.
    /// </summary>
    public string StudioLiveIndicator
    {
        get => _studioLiveIndicator;
        internal set
        {
            if (_studioLiveIndicator == value) return;
            _studioLiveIndicator = value;
            OnPropertyChanged(nameof(StudioLiveIndicator));
            OnPropertyChanged(nameof(ShowStudioLiveIndicator));
        }
    }

    public string StudioCameraIndicator
    {
        get => _studioCameraIndicator;
        internal set
        {
            if (_studioCameraIndicator == value) return;
            _studioCameraIndicator = value;
            OnPropertyChanged(nameof(StudioCameraIndicator));
            OnPropertyChanged(nameof(ShowStudioCameraIndicator));
        }
    }

    /// <summary>
    /// Order matters here: single-view state is stashed before the mode flips, and notifications
    /// follow the scope and audio updates.
    /// </summary>
    public bool IsDirectorMode
    {
        get => _isDirectorMode;
        internal set
        {
            if (_isDirectorMode == value) return;
            if (value)
            {
                // The virtual camera stop is started but not awaited.
                SinglePreviewVirtualCameraController.StopAsync();
                _singleViewFilter = ActiveFilter;
                _singleViewFilterIndex = ActiveFilterIndex;
                // Advancing the LUT intent generation and clearing the in-flight flag lets LUT
                // work tagged with the old generation be recognized as outdated.
                Interlocked.Increment(ref _lutIntentGeneration);
                Interlocked.Exchange(ref _lutOperationInFlight, 0);
            }
            _isDirectorMode = value;
            // The mode epoch advances on every change in either direction.
            Interlocked.Increment(ref _studioModeEpoch);
            ReconcilePortraitBeautyWorkspace();
            // Director mode clears the phone control scope with null, while single view sets it to
            // "single-view".
            _captureService.PhoneAIControl.SetWorkspaceScope(value ? null : "single-view");
            OnPropertyChanged(nameof(IsDirectorMode));
            OnPropertyChanged(nameof(PreviewModeLabel));
            OnPropertyChanged(nameof(LiveStudioEntryLabel));
            OnPropertyChanged(nameof(CaptureSignalStatusText));
            ApplyStudioProgramAudioOwnership();
            // Leaving director mode reapplies the stashed single-view filter once and then clears
            // the stash. Entering director mode instead pushes the primary controls into the
            // studio window.
            if (!value && _singleViewFilter != null)
            {
                ActiveFilter = _singleViewFilter;
                ActiveFilterIndex = _singleViewFilterIndex;
                _singleViewFilter = null;
            }
            else if (value)
                StudioWindow.SynchronizePrimaryControls(this);
            OnPropertyChanged(nameof(IsStudioProgramRecording));
            OnPropertyChanged(nameof(IsMirrored));
            OnPropertyChanged(nameof(CanEditLut));
            OnPropertyChanged(nameof(CanEditCapturePicture));
            OnPropertyChanged(nameof(PictureControlScope));
        }
    }

    /// <summary>
    /// Program audio is owned either in director mode or when the single-link program audio flag is
    /// set. The value is pushed to the audio service, the native core as 1 or 0, and the local
    /// monitor. A native failure is logged and swallowed, so the monitor update still runs.
    /// </summary>
    private void ApplyStudioProgramAudioOwnership()
    {
        var available = IsDirectorMode || _singleLinkProgramAudioOwned;
        _audioService.SetDirectorMonitorOwned(available);
        try { CaptureCore.cc_set_director_audio_owned(available ? 1 : 0); } catch { Logger.Log("Studio", "Local audio ownership could not update"); }
        StudioWindow.UpdateLocalMonitor(this);
    }

    public string StudioOutputStatus
    {
        get => _studioOutputStatus;
        internal set
        {
            if (_studioOutputStatus == value) return;
            _studioOutputStatus = value;
            OnPropertyChanged(nameof(StudioOutputStatus));
        }
    }

    public string StudioProgramPictureStatus
    {
        get => _studioProgramPictureStatus;
        internal set
        {
            if (_studioProgramPictureStatus == value) return;
            _studioProgramPictureStatus = value;
            OnPropertyChanged(nameof(StudioProgramPictureStatus));
        }
    }

    public string StudioProgramResolutionText
    {
        get => _studioProgramResolutionText;
        internal set
        {
            if (_studioProgramResolutionText == value) return;
            _studioProgramResolutionText = value;
            OnPropertyChanged(nameof(StudioProgramResolutionText));
        }
    }

    public int StudioProgramFps
    {
        get => _studioProgramFps;
        internal set
        {
            if (_studioProgramFps == value) return;
            _studioProgramFps = value;
            OnPropertyChanged(nameof(StudioProgramFps));
        }
    }

    public string StudioProgramReplayStatus
    {
        get => _studioProgramReplayStatus;
        internal set
        {
            if (_studioProgramReplayStatus == value) return;
            _studioProgramReplayStatus = value;
            OnPropertyChanged(nameof(StudioProgramReplayStatus));
        }
    }

    public string StudioProgramHealthStatus
    {
        get => _studioProgramHealthStatus;
        internal set
        {
            if (_studioProgramHealthStatus == value) return;
            _studioProgramHealthStatus = value;
            OnPropertyChanged(nameof(StudioProgramHealthStatus));
        }
    }

    public int StudioProgramHealthLevel
    {
        get => _studioProgramHealthLevel;
        internal set
        {
            if (_studioProgramHealthLevel == value) return;
            _studioProgramHealthLevel = value;
            OnPropertyChanged(nameof(StudioProgramHealthLevel));
        }
    }

    internal bool StudioProgramHasLive
    {
        get => _studioProgramHasLive;
        set
        {
            if (_studioProgramHasLive == value) return;
            _studioProgramHasLive = value;
            OnPropertyChanged(nameof(StudioProgramHasLive));
        }
    }

    /// <summary>
    /// Also notifies IsStudioProgramRecording, which depends on this flag as well as on
    /// StudioProgramHasRecording.
    /// </summary>
    internal bool IsWatchingStudioProgram
    {
        get => _isWatchingStudioProgram;
        set
        {
            if (_isWatchingStudioProgram == value) return;
            _isWatchingStudioProgram = value;
            OnPropertyChanged(nameof(IsWatchingStudioProgram));
            OnPropertyChanged(nameof(IsStudioProgramRecording));
        }
    }

    internal bool StudioProgramHasRecording
    {
        get => _studioProgramHasRecording;
        set
        {
            if (_studioProgramHasRecording == value) return;
            _studioProgramHasRecording = value;
            OnPropertyChanged(nameof(StudioProgramHasRecording));
            OnPropertyChanged(nameof(IsStudioProgramRecording));
        }
    }
    /// <summary>
    /// Entering the studio requires that preview is possible and that no recording or instant
    /// replay is running or still finalizing, checked on both the view model flag and the services.
    /// </summary>
    internal bool StudioCanEnter => StudioCanPreview && !IsRecording && !_recordingService.IsRecording &&
        !_recordingService.HasPendingMediaFinalization && !_instantReplay.IsRunning &&
        !_instantReplay.HasPendingMediaFinalization;

    private bool _highlightConfigInitialized;

    private IDisposable? _displayRequest;


    /// <summary>
    /// Keeps the outgoing selection in _studioPreviousVideoDevice before the change lands.
    /// </summary>
    partial void OnSelectedVideoDeviceChanging(CaptureDevice? oldValue, CaptureDevice? newValue)
    {
        _studioPreviousVideoDevice = oldValue;
    }


    partial void OnSelectedAudioDeviceChanged(CaptureDevice? value)
    {
        // A null selection is ignored; the phone source and the UI-sync flag also stop any restart
        // below.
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

        // With a capture card selected, only the managed audio recovery generation is forced
        // forward; video ownership is left as is.
        if (SelectedVideoDevice?.IsCaptureCard == true)
        {
            // Audio-only changes intentionally preserve video ownership and
            // must not strand a newer managed video publication. The audio
            // operation below owns its own generation transaction.
            AdvanceManagedAudioRecoveryGeneration(SelectedVideoDevice, "audio-selection", force: true);
        }

        // NOTE: We no longer auto-link audio when a capture card is selected.
        // Both SelectedVideoDevice and SelectedAudioDevice are visible and independently
        // selectable in the UI. Auto-overriding audio selection when a capture card is
        // plugged in creates silent state inconsistency (audio stops with no user-facing
        // indication why). Users manage audio selection explicitly via the audio ComboBox.
        if (IsCapturing && IsAudioEnabled)
        {
            // A restart happens only while capturing with audio enabled, and the task is passed to
            // the observer so its outcome is handled.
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
        // The shadow start mark is recorded only when entering REC with the shadow flag on;
        // leaving REC still reconciles detection.
        if (value && SelvoNor.Services.HighlightDetectionService.ShadowV21Enabled)
            SelvoNor.Services.HighlightDetectionService.Shadow.NoteRecordingStarted();
        ReconcileHighlightDetectionState();
    }


    partial void OnIsHighlightDetectionEnabledChanged(bool value)
    {
        // Loading restores the value silently, with no toast, no save and no work started.
        if (_isLoading) return;

        // SmartDegrade synchronization is not a user request.
        if (Volatile.Read(ref _smartDegradePropertyUpdate) != 0)
        {
            StopHighlightDetectionWork();
            return;
        }

        if (value)
        {
            // Enabling tells the system monitor that this optional consumer is back; the toast
            // then reflects whether detection is active now or on standby for recording or replay.
            _systemMonitor.NotifyOptionalConsumerEnabled(
                SelvoNor.CoreLogic.StudioResourcePressureAction.PauseAutomaticHighlights);
            ReconcileHighlightDetectionState();
            if (IsRecording || IsInstantReplayRunning)
                ShowToast(L10n.L("toast/highlight_on"));
            else if (RecordingMode == RecordingMode.FullRecording)
                ShowToast(L10n.L("toast/highlight_standby_recording"));
            else
                ShowToast(L10n.L("toast/highlight_standby_replay"));
        }
        else
        {
            StopHighlightDetectionWork();
            ShowToast(L10n.L("toast/highlight_off"));
        }

        // Both branches finish by updating frame demand and saving.
        UpdateHighlightFrameDemand();
        SaveSettings();
    }


    partial void OnIsInstantReplayEnabledChanged(bool value)
    {
        // The clip service honors the setting even while idle.
        _instantReplay.IsEnabled = value;
        // Enabling notifies the system monitor only for user changes; updates driven by smart
        // degrade skip the notification.
        if (value && Volatile.Read(ref _smartDegradePropertyUpdate) == 0)
        {
            _systemMonitor.NotifyOptionalConsumerEnabled(
                SelvoNor.CoreLogic.StudioResourcePressureAction.StopReplayAfterCurrentSave);
        }
        ReconcileHighlightDetectionState();
    }


    /// <summary>
    /// Each highlight setting handler pushes its value to the detection service and saves unless
    /// loading. The hourly, audio, visual and cooldown handlers also refresh the studio program
    /// configuration, and the visual and OCR handlers update frame demand.
    /// </summary>
    partial void OnIsHlHourlyLimitEnabledChanged(bool value)
    {
        _highlightDetection.HlHourlyLimitEnabled = value;
        StudioWindow.UpdateProgramHighlightConfiguration(this);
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
        // Unlike most siblings, auto-save does not refresh the studio program configuration.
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
        // The extend value is only persisted here; it is not pushed to the detection service.
        if (!_isLoading) SaveSettings();
    }

}
