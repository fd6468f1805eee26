/*
 * Handles capture-format restarts, recovery to another capture card, and restarting or enabling
 * managed audio. It also turns signed entitlements into gated properties and tracks whether the
 * connected device is a companion, plus signal health and resolution or bitrate read-outs. Format
 * restarts are coalesced through _pendingRestartFormat, so only one restart loop runs while later
 * requests replace the queued target. Entitlement changes are marshalled to the dispatcher thread,
 * which raises the gated properties and then downgrades features that are no longer unlocked.
 * Companion classification is bound to _connectionGeneration, so results for a device that has
 * since changed are discarded.
 */
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.UI.Dispatching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Sentry;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using WindowsMembershipTier = SelvoNor.CoreLogic.WindowsMembershipTier;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Records the failure for the failed device's identity, waits 500 ms, then switches to the
    /// first other capture card in VideoDevices that the recovery cycle still allows. If none
    /// qualifies, it only logs, which ends the automatic chain.
    /// </summary>
    private async Task TryRecoverToRealCaptureCardAsync(CaptureDevice failedDevice)
    {
        string failedIdentity = GetManagedAudioRecoveryDeviceIdentity(failedDevice);
        _captureAutoRecoveryCycle.RecordFailure(failedIdentity);
        await Task.Delay(500);

        // Pick the first other capture card that the recovery cycle still allows.
        var realCard = VideoDevices.FirstOrDefault(d =>
            d.IsCaptureCard &&
            !IsSameCaptureDevice(d, failedDevice) &&
            _captureAutoRecoveryCycle.CanAttempt(GetManagedAudioRecoveryDeviceIdentity(d)));

        if (realCard != null)
        {
            Helpers.Logger.Log("VM", $"★ Recovery: found real capture card '{realCard.Name}' after '{failedDevice.Name}' failed — auto-switching");
            // The chosen card's name and path are stored before selection, with a null DevicePath
            // kept as an empty string.
            _lastCaptureCardName = realCard.Name;
            _lastCaptureCardDevicePath = realCard.DevicePath ?? "";
            SetAutomaticallySelectedVideoDevice(realCard);
        }
        else
        {
            Helpers.Logger.Log("VM", $"Recovery: no untried alternative capture card found after '{failedDevice.Name}' failed; automatic recovery chain stopped (manual selection can retry)");
        }
    }

    /// <summary>
    /// Callers that arrive during a restart only overwrite _pendingRestartFormat and return, and
    /// the running loop picks up the newest value. For example, if 1080p is requested while a 720p
    /// pass runs, the loop finishes 720p and then runs a second pass for 1080p. Two requests during
    /// one pass collapse to the later one.
    /// </summary>
    private async Task RestartCaptureWithFormatAsync(MediaFormat format)
    {
        // This is set before the _isRestarting check, so a queued request is never lost even when
        // this call returns at once.
        _pendingRestartFormat = format;

        if (_isRestarting)
        {
            Helpers.Logger.Log("VM", $"RestartCapture queued: {format.DisplayResolution} (restart in progress)");
            return;
        }

        _isRestarting = true;
        // Raised after each change of _isRestarting, here and in finally, so bindings re-read it.
        OnPropertyChanged(nameof(IsCaptureSourceDisconnected));
        ShowToast(L10n.L("toast/format_switching", format.DisplayResolution));

        try
        {
            while (_pendingRestartFormat != null)
            {
                // The target is taken and the field cleared before any await, so a request that
                // arrives during this pass sets the field again and causes one more loop
                // iteration.
                var target = _pendingRestartFormat;
                _pendingRestartFormat = null;

                var device = SelectedVideoDevice;
                // With no selected device or a failed reservation the method returns, and finally
                // still clears _isRestarting. A format queued during an earlier pass stays in the
                // field but is not applied by this call.
                if (device == null ||
                    !TryReserveStudioRawCamera(device, out var transition))
                {
                    return;
                }

                // The reservation is disposed at the end of each pass, even when a step throws.
                using (transition)
                {
                await TeardownAudioPipelineAsync();
                StopHighlightDetectionWork();
                _signalSleep.Stop();
                // Order: stop dependents first, then the primary capture.
                await _instantReplay.StopAsync();
                await StopCaptureWithTimeoutAsync(3000); // Wait up to 3s for cleanup
                await Task.Delay(300);

                Helpers.Logger.Log("VM", $"RestartCapture: {target.Width}x{target.Height} @ {SelectedFps}fps");
                // The new format supplies width, height and pixel format, while the frame rate
                // stays at the current SelectedFps.
                await _captureService.StartAsync(
                    device,
                    target.Width, target.Height,
                    SelectedFps, target.PixelFormat);

                // The audio pipeline and the signal-sleep timer are set up
                // even if IsCapturing is not yet true.
                await SetupCaptureCardAudioPipelineAsync(device, "RestartCapture", false);

                // Restart Instant Replay with LUT-only transition
                if (IsInstantReplayEnabled)
                    await StartInstantReplayWithLutTransitionAsync();

                // Highlight detection was stopped during teardown, so it is re-evaluated against
                // the restarted capture and replay state.
                ReconcileHighlightDetectionState();

                _signalSleep.Start();
                }
            }
        }
        catch (NativeRestartRequiredException restart)
        {
            // A native transition that needs a process restart drops any queued format and hands
            // off to the process-restart request with the selected device name.
            Helpers.Logger.Error("VM", restart, "Format switch requires process restart");
            PnpTrace.Event("VM", "format-switch.restart", $"operation='{restart.Operation}'");
            _pendingRestartFormat = null;
            RequestNativeProcessRestart("format-switch-native-transition", SelectedVideoDevice?.Name);
        }
        catch (Exception ex)
        {
            // Any other failure is logged and reported to Sentry, a failure while reporting is
            // ignored, and the user gets a toast. Queued formats are discarded, so a failed switch
            // is not retried automatically.
            Helpers.Logger.Error("VM", ex, "Format switch failed");
            try
            {
                SentrySdk.CaptureException(ex);
            }
            catch
            {
            }
            ShowToast(L10n.L("toast/format_switch_failed", ex.Message));
            _pendingRestartFormat = null;
        }
        finally
        {
            // Always runs, so a failed or aborted restart never leaves later requests queued
            // forever behind _isRestarting.
            _isRestarting = false;
            OnPropertyChanged(nameof(IsCaptureSourceDisconnected));
        }
    }

    /// <summary>
    /// Does nothing unless the passed audio device is still the selected instance, capture is
    /// running, audio is enabled and no phone source is active. A capture-card video device
    /// resolves its own audio endpoint. Otherwise the audio device is started by name unless its
    /// name contains "Not To Use", in which case audio is stopped.
    /// </summary>
    private async Task RestartSelectedManagedAudioAsync(
        CaptureDevice selectedAudio,
        CaptureDevice? selectedVideo)
    {
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !IsCapturing || !IsAudioEnabled || IsPhoneSourceActive)
        {
            return;
        }

        bool selectedVideoIsCaptureCard = selectedVideo?.IsCaptureCard == true;
        // The capture-card path ignores selectedAudio and uses the endpoint resolved from the
        // video device, stopping audio when no usable endpoint is found.
        if (selectedVideoIsCaptureCard && selectedVideo != null)
        {
            var selection = AudioEndpointResolver.Resolve(selectedVideo);
            if (selection.IsUsable)
                await _audioService.StartAsync(
                    selection.EndpointId,
                    selectedVideo.WinRTDeviceId ?? selectedVideo.DevicePath,
                    true,
                    true);
            else
                await _audioService.StopAsync("audio-selection-unresolved");
        }
        else if (!selectedAudio.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase))
        {
            await _audioService.StartAsync(selectedAudio.Name, null, false);
        }
        else
        {
            await _audioService.StopAsync("audio-selection-disabled-endpoint");
        }
        // The awaits above can overlap a selection change, so passthrough, fallback and mute are
        // applied only if both selections and the audio flags are unchanged.
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !ReferenceEquals(SelectedVideoDevice, selectedVideo) ||
            !IsAudioEnabled || IsPhoneSourceActive)
        {
            return;
        }

        _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        RearmManagedAudioFallback(selectedVideoIsCaptureCard);
        // ToggleMute flips the state, so it is called only when the service differs from the
        // desired IsAudioMuted.
        if (IsAudioMuted != _audioService.IsMuted) _audioService.ToggleMute();
    }

    /// <summary>
    /// Disabling stops audio regardless of capture state. Enabling needs capture running, an audio
    /// device, no phone source and unchanged selections, and then follows the same endpoint choice
    /// as the restart path, without the "Not To Use" check.
    /// </summary>
    private async Task ApplyManagedAudioEnabledAsync(
        bool enabled,
        CaptureDevice? selectedAudio,
        CaptureDevice? selectedVideo)
    {
        if (!enabled)
        {
            await _audioService.StopAsync("audio-disabled");
            return;
        }

        if (!IsCapturing || selectedAudio == null || IsPhoneSourceActive)
            return;
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !ReferenceEquals(SelectedVideoDevice, selectedVideo) ||
            !IsAudioEnabled)
            return;

        // Despite its name, this flag is true when the selected video device is a capture card.
        bool selectedAudioIsCaptureCard = selectedVideo?.IsCaptureCard == true;
        if (selectedAudioIsCaptureCard && selectedVideo != null)
        {
            var selection = AudioEndpointResolver.Resolve(selectedVideo);
            if (selection.IsUsable)
                await _audioService.StartAsync(
                    selection.EndpointId,
                    selectedVideo.WinRTDeviceId ?? selectedVideo.DevicePath,
                    true,
                    true);
            else
                await _audioService.StopAsync("audio-enable-unresolved");
            // After the exact endpoint attempt, audio that is still disabled is only logged, and
            // no name-based start is tried here.
            if (!_audioService.IsEnabled)
                Helpers.Logger.Log("VM", "Exact capture-card endpoint failed; substring/user-selected fallback blocked");
        }
        else
        {
            await _audioService.StartAsync(selectedAudio.Name, null, false);
        }
        // Re-checked after the awaits, as in the restart path, before passthrough and fallback are
        // applied.
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !ReferenceEquals(SelectedVideoDevice, selectedVideo) ||
            !IsAudioEnabled || IsPhoneSourceActive)
        {
            return;
        }

        _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        RearmManagedAudioFallback(selectedAudioIsCaptureCard);
    }

    /// <summary>Actual captured resolution (e.g. "1280x720"). Empty when not capturing.</summary>
    public string CurrentResolution
    {
        get
        {
            // Either dimension at zero or below yields an empty string rather than a partial value
            // such as "0x720".
            if (_captureService.CurrentWidth <= 0 || _captureService.CurrentHeight <= 0) return "";
            return $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}";
        }
    }

    /// <summary>Actual frame dimensions (e.g. "1280x720"). A dash when unknown.</summary>
    public string ActualResolutionText
    {
        get
        {
            if (ActualFrameWidth <= 0 || ActualFrameHeight <= 0)
                return "—";
            return $"{ActualFrameWidth}x{ActualFrameHeight}";
        }
    }

    /// <summary>
    /// Compact one-line diagnostic of the capture format evidence reported
    /// by the capture service.
    /// </summary>
    public string StreamResolutionDiagnosticText
    {
        get
        {
            return _captureService.ReadCaptureFormatEvidence().ToCompactString();
        }
    }

    /// <summary>
    /// Dimensions of the first entry in the available format list.
    /// </summary>
    public string MaxCapabilityText
    {
        get
        {
            // Only the first entry is read, so the result relies on the list order put in place by
            // whoever fills AvailableFormats.
            if (AvailableFormats.Count == 0) return "";
            var max = AvailableFormats[0];
            return $"{max.Width}x{max.Height}";
        }
    }

    /// <summary>
    /// True when the delivered frames are narrower or shorter than the first
    /// available format.
    /// </summary>
    public bool IsResolutionMismatch
    {
        get
        {
            // Unknown frame size or an empty format list reports no mismatch.
            if (ActualFrameWidth <= 0 || ActualFrameHeight <= 0 || AvailableFormats.Count == 0)
                return false;
            var max = AvailableFormats[0];
            // For example, 1280x720 frames against a first format of 1920x1080 give true, and
            // 1920x720 also gives true because the height alone is short.
            return ActualFrameWidth < max.Width || ActualFrameHeight < max.Height;
        }
    }

    public GameTimerService GameTimer => _gameTimer;

    public string GameTimerDisplay => _gameTimer.SessionDisplay;

    /// <summary>
    /// Despite the name, this checks the instant replay feature key, evaluated with the current
    /// companion-device flag.
    /// </summary>
    public bool IsProUnlocked => _entitlementStore.IsFeatureUnlocked(
        "capture.instant_replay",
        IsPririliaDevice) || IsDevUnlocked;

    /// <summary>
    /// Pro membership entitlement, or the lab override.
    /// </summary>
    public bool HasProMembership => _entitlementStore.IsFeatureUnlocked(
        "membership.pro",
        IsPririliaDevice) || IsDevUnlocked;

    /// <summary>
    /// Whether the basic Link membership feature may be used.
    /// </summary>
    public bool HasPririliaLinkAccess => CanUseMembershipFeature(WindowsMembershipFeature.LinkBasic);

    public DateTimeOffset? PririliaLinkRegistrationValidUntil => null;

    public bool HasVerifiedPririliaDevice => IsPririliaDevice;

    /// <summary>
    /// Latest verified subscription period end, retained as commercial state.
    /// It is never principal offline authorization truth.
    /// </summary>
    public DateTimeOffset? ProMembershipValidUntil => _entitlementStore.CommercialValidUntil("membership.pro");

    public EntitlementStatus? ProMembershipStatus =>
        _entitlementStore.CommercialStatus("membership.pro");

    private bool IsWatermarkRemovalUnlocked => _entitlementStore.IsFeatureUnlocked(
        "capture.watermark_removal",
        IsPririliaDevice) || IsDevUnlocked;

    private bool IsDevUnlocked => false;

    /// <summary>
    /// Maps the message key to a membership feature and requires it. Unknown
    /// keys are refused with a toast and no purchase suggestion.
    /// </summary>
    public bool RequirePro(string featureMessageKey,
        Action<MembershipGateNotice>? present = null)
    {
        // The message key is mapped to a membership feature, and only a recognised key reaches the
        // membership check that may present a notice through present.
        var feature = WindowsMembershipAccess.Requested(featureMessageKey);
        if (feature == null)
        {
            Helpers.Logger.Log("Membership", "Unknown operation refused; no purchase suggested");
            ShowToast(L10n.L("windows/tiers/unavailable"));
            return false;
        }
        return RequireMembershipFeature(feature.Value, featureMessageKey, present);
    }

    /// <summary>
    /// The gate allows one refresh at a time. WaitAsync sits before the try, so a cancelled wait
    /// throws without releasing a slot it never took. Returns whether the lease was refreshed, and
    /// the properties are re-raised only in that case.
    /// </summary>
    public async Task<bool> SyncEntitlementsAsync(CancellationToken cancellationToken = default)
    {
        await _entitlementSyncGate.WaitAsync(cancellationToken);
        try
        {
            var result = await _entitlementSync.RefreshAsync("windows", cancellationToken);
            var refreshed = OfflineLeaseAfterRefresh(result);
            Logger.Log("Account", "Signed entitlement sync: " + _entitlementSync.LastRefreshStatus);
            if (refreshed)
                RefreshEntitlementPresentation();
            return refreshed;
        }
        finally
        {
            _entitlementSyncGate.Release();
        }
    }

    // ── Brand layer ───────────────────────────────────────────────────────────
    // These fields are presentation only. Entitlement remains a local signed
    // lease and does not depend on brand recognition.

    /// <summary>
    /// Uppercase membership tier name for the badge.
    /// </summary>
    public string BrandBadgeText => MembershipTier.ToString().ToUpperInvariant();

    /// <summary>Brand upgrade banner copy.</summary>
    public string UpgradeBannerText => L10n.L("brand/upgrade_banner");

    /// <summary>Brand "Learn more" CTA copy.</summary>
    public string LearnMoreText => L10n.L("brand/learn_more");

    /// <summary>
    /// Drops the previous device classification. Call this whenever the
    /// device changes or disappears, so stale "companion" flags cannot be
    /// applied to the wrong device. Returns the new generation number.
    /// </summary>
    private int BumpConnectionGeneration()
    {
        // Resetting the applied generation to -1 and clearing IsPririliaDevice means features see
        // a non-companion device until a fresh evaluation for the new generation is applied.
        _connectionGeneration = CompanionEvaluator.NextGeneration(_connectionGeneration);
        _appliedCompanionGeneration = -1;
        IsPririliaDevice = false;
        return _connectionGeneration;
    }

    /// <summary>
    /// Classify the device, then flip <see cref="IsPririliaDevice"/>. A moved
    /// generation counter afterwards discards the result.
    /// </summary>
    private async Task EvaluateCompanionAsync(CaptureDevice device, int generation)
    {
        try
        {
            var input = new CompanionEvaluationInput
            {
                Generation = generation,
                Detections = BuildCompanionDetections(device),
            };
            // Evaluation runs on the thread pool and receives the last applied generation so the
            // evaluator can flag its own stale results.
            var result = await Task.Run(
                () => CompanionEvaluator.Evaluate(input, _appliedCompanionGeneration));
            // A result is dropped if the evaluator marks it stale or if BumpConnectionGeneration
            // ran while it was computing, for example when the evaluation started at gen 4 and the
            // counter now reads 5.
            if (result.Stale || generation != _connectionGeneration)
            {
                Logger.Log("Brand", $"Companion eval ignored (stale): gen={generation} current={_connectionGeneration} isCompanion={result.IsCompanion}");
                return;
            }
            _appliedCompanionGeneration = result.Generation;
            if (result.IsCompanion)
            {
                // The key is remembered so that a later non-companion result can report which
                // device was lost.
                _companionDeviceKey = CompanionDeviceKey(device);
            }
            else
            {
                // Companion-lost reconciliation is given the previous key, which may be null if no
                // companion was recorded, before the key is cleared.
                _entitlementReconciliation.RunCompanionLost(
                    _companionDeviceKey, DateTimeOffset.UtcNow);
                _companionDeviceKey = null;
            }
            IsPririliaDevice = result.IsCompanion;
            Logger.Log("Brand", $"Companion eval applied: gen={result.Generation} isCompanion={result.IsCompanion} reasons=[{string.Join(", ", result.Reasons)}]");
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "Companion brand evaluation");
            // Leave any existing decision intact.
        }
    }

    /// <summary>
    /// The device path is preferred, and the Id is used only when the path is null or empty.
    /// </summary>
    private static string? CompanionDeviceKey(CaptureDevice device)
        => string.IsNullOrEmpty(device?.DevicePath) ? device?.Id : device!.DevicePath;

    /// <summary>
    /// Builds at most two detections: the device name as a brand string if it is not blank, and one
    /// VID/PID pair taken from the first of the WinRT id, device path or Id that yields one.
    /// </summary>
    private static List<CompanionDetection> BuildCompanionDetections(CaptureDevice device)
    {
        var detections = new List<CompanionDetection>();
        if (!string.IsNullOrWhiteSpace(device.Name))
        {
            detections.Add(new CompanionDetection
            {
                Source = CompanionSource.BrandString,
                Value = device.Name,
            });
        }
        var vidPid = ExtractCompanionVidPid(device.WinRTDeviceId)
            ?? ExtractCompanionVidPid(device.DevicePath)
            ?? ExtractCompanionVidPid(device.Id);
        if (vidPid != null)
        {
            detections.Add(new CompanionDetection
            {
                Source = CompanionSource.VidPid,
                Value = vidPid,
            });
        }
        return detections;
    }

    /// <summary>
    /// Returns "vvvv:pppp" in lower case, or null. For "USB\VID_12AB&amp;PID_34CD&amp;MI_00", vid
    /// is 4, pid is 13 and end is 21 at the next '&amp;'. The snippet "VID_12AB&amp;PID_34CD" then
    /// gives "12AB" and "34CD", so the result is "12ab:34cd".
    /// </summary>
    private static string? ExtractCompanionVidPid(string? path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        var vid = path.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
        if (vid < 0) return null;
        var pid = path.IndexOf("PID_", vid, StringComparison.OrdinalIgnoreCase);
        if (pid < 0) return null;
        // With no '&' after the PID, the end is capped at four characters past "PID_" or at the
        // end of the string. A shorter PID then yields a short pidHex, which IsHex rejects.
        var end = path.IndexOf('&', pid + 4);
        if (end < 0) end = Math.Min(path.Length, pid + 8);
        var snippet = path.Substring(vid, end - vid);
        var vidHex = snippet.Substring(4, 4);
        var pidHex = snippet.Substring(pid - vid + 4, Math.Min(4, end - pid - 4));
        if (!IsHex(vidHex) || !IsHex(pidHex)) return null;
        return (vidHex + ":" + pidHex).ToLowerInvariant();
    }

    private static bool IsHex(string s)
    {
        // Exactly four hex digits are required, so partial or padded ids are refused.
        if (s.Length != 4) return false;
        foreach (var c in s) if (!Uri.IsHexDigit(c)) return false;
        return true;
    }

    private void OnEntitlementStoreChanged(object? sender, PropertyChangedEventArgs e)
    {
        RefreshEntitlementPresentation();
    }

    private void RefreshEntitlementPresentation()
    {
        // After user data is disposed nothing is raised. Off the UI thread, the method re-enqueues
        // itself on the dispatcher. With no dispatcher queue, it does nothing.
        if (_userDataDisposed)
            return;
        if (_dispatcherQueue?.HasThreadAccess != true)
        {
            _dispatcherQueue?.TryEnqueue(RefreshEntitlementPresentation);
            return;
        }

        OnPropertyChanged(nameof(IsProUnlocked));
        OnPropertyChanged(nameof(HasProMembership));
        OnPropertyChanged(nameof(HasPririliaLinkAccess));
        OnPropertyChanged(nameof(HasVerifiedPririliaDevice));
        NotifyMembershipPresentation();
        ReconcilePortraitBeautyEntitlement();
        // Both reconcilers are started without being awaited, so presentation updates do not wait
        // on feature downgrades.
        _ = ReconcileLutEntitlementAtBoundaryAsync();
        _ = ReconcileActiveFeaturesWithEntitlementsAsync();
    }

    /// <summary>
    /// Each feature is checked separately, and a feature is switched off only if it is currently on
    /// and no longer unlocked. An exception stops the remaining checks and is only logged.
    /// </summary>
    private async Task ReconcileActiveFeaturesWithEntitlementsAsync()
    {
        try
        {
            if (!_entitlementStore.IsFeatureUnlocked("capture.highlight_detection", IsPririliaDevice)
                && !IsDevUnlocked && IsHighlightDetectionEnabled)
            {
                IsHighlightDetectionEnabled = false;
                StopHighlightDetectionWork();
            }

            if (!_entitlementStore.IsFeatureUnlocked("capture.instant_replay", IsPririliaDevice)
                && !IsDevUnlocked && IsInstantReplayEnabled)
            {
                IsInstantReplayEnabled = false;
                await _instantReplay.StopAsync();
            }

            if (!_entitlementStore.IsFeatureUnlocked("capture.silent_replay_mode", IsPririliaDevice)
                && !IsDevUnlocked && RecordingMode == RecordingMode.SilentReplay)
            {
                RecordingMode = RecordingMode.FullRecording;
            }

            // Filters fall back to preset 0 when either filter presets or image adjustment is
            // locked. ActiveFilter is raised by hand before the change is pushed to the capture
            // service.
            if ((!_entitlementStore.IsFeatureUnlocked("capture.filter_presets", IsPririliaDevice)
                || !_entitlementStore.IsFeatureUnlocked("capture.image_adjustment", IsPririliaDevice))
                && !IsDevUnlocked && ActiveFilterIndex != 0)
            {
                ActiveFilterIndex = 0;
                ActiveFilter = FilterPreset.Presets[0];
                OnPropertyChanged(nameof(ActiveFilter));
                ApplyFilterToCaptureService();
            }
        }
        catch (Exception exception)
        {
            Logger.Error("Entitlement", exception, "Failed to downgrade active PRO features");
        }
    }

    /// <summary>Highlight Detection service (exposed for HighlightDetectionView).</summary>
    public HighlightDetectionService HighlightDetection => _highlightDetection;

    /// <summary>Instant Replay service (exposed for InstantReplayView + MainWindow InlineMonitorPanel).</summary>
    public InstantReplayService InstantReplay => _instantReplay;

    /// <summary>System Monitor service (exposed for SystemMonitorView).</summary>
    public SystemMonitorService SystemMonitor => _systemMonitor;

    /// <summary>Signal-sleep idle detector (exposed for SoundCardView).</summary>
    public SignalSleepDetectionService SignalSleep => _signalSleep;

    /// <summary>
    /// Index of the highlight extend-seconds choice (0, 3, 5, 8 or 10 seconds).
    /// </summary>
    public int HlExtendSecondsIndex
    {
        // Only 0, 3, 5, 8 and 10 seconds map to an index, so any other stored value such as 4
        // shows as index 0. An out-of-range index stores 0 seconds, and index 3 stores 8 seconds.
        get => HlExtendSeconds switch { 3 => 1, 5 => 2, 8 => 3, 10 => 4, _ => 0 };
        set
        {
            HlExtendSeconds = value switch { 1 => 3, 2 => 5, 3 => 8, 4 => 10, _ => 0 };
            OnPropertyChanged(nameof(HlExtendSecondsIndex));
        }
    }

    private void UpdateHighlightFrameDemand()
    {
        // Frames are requested only while detection is enabled in both the service and the
        // setting, capture runs, and either recording or replay is active. Visual and OCR demand
        // are then gated separately by their own flags.
        bool demand = _highlightDetection.IsEnabled &&
            IsHighlightDetectionEnabled &&
            IsCapturing &&
            (IsRecording || _instantReplay.IsRunning);
        // The detection run generation is passed with the demand.
        _captureService.UpdateHighlightFrameDemand(
            _highlightDetection.CurrentDetectionRunGeneration,
            demand && HlVisualEnabled,
            demand && HlOcrEnabled);
    }

    private void StopHighlightDetectionWork()
    {
        _highlightDetection.Stop();
        UpdateHighlightFrameDemand();
    }

    private void ReconcileHighlightDetectionState()
    {
        // Skipped while _isLoading, leaving detection as it is until a later call.
        if (_isLoading)
            return;
        if (IsHighlightDetectionEnabled && IsCapturing &&
            (IsRecording || _instantReplay.IsRunning))
            _highlightDetection.Start();
        else
            _highlightDetection.Stop();
        UpdateHighlightFrameDemand();
    }

    /// <summary>Hourly highlight save count from the detection service.</summary>
    public int HlHourlySaveCount => _highlightDetection.HlHourlySaveCount;

    public RecordingSettings Settings { get; private set; }

    /// <summary>
    /// Any state not listed, including disconnected or unknown states, shows the waiting-for-device
    /// text.
    /// </summary>
    public string StatusText => SignalHealthState switch
    {
        CaptureSignalHealthState.Healthy => L10n.L("status/video_frame_flow_ok"),
        CaptureSignalHealthState.Stalled => L10n.L("status/signal_stalled"),
        CaptureSignalHealthState.DegradedFps => L10n.L("status/signal_degraded_fps"),
        CaptureSignalHealthState.FlowingUnverified => L10n.L("status/signal_flowing_unverified"),
        _ => L10n.L("status/waiting_device"),
    };

    public string CaptureSignalStatusText
        => IsDirectorMode ? L10n.L("windows/director/capture_input") + ": " + StatusText : StatusText;

    public bool IsFrameContentWarningVisible
        => FrameContentState == CaptureFrameContentState.NearBlack;

    public string FrameContentWarningText
        => IsFrameContentWarningVisible
            ? L10n.L("status/frame_content_near_black")
            : string.Empty;

    /// <summary>
    /// Called repeatedly, it carries the generation, frame sequence and sample counters between
    /// calls to classify signal health and near-black content.
    /// </summary>
    private void RefreshSignalHealth()
    {
        // A requested rate of zero or below falls back to the rate currently reported by the
        // capture service.
        double requested = _captureService.RequestedFps > 0
            ? _captureService.RequestedFps
            : _captureService.CurrentFps;
        var deliveredEvidence = _captureService.CurrentDeliveredFrameEvidence;
        long generation = deliveredEvidence.ActiveGeneration;
        long currentFrameSequence = deliveredEvidence.CurrentFrameSequence;
        // Generation 0 means no active generation, so its age is infinite rather than measured.
        double generationAge = generation > 0
            ? CaptureSignalHealthPolicy.MeasureGenerationAgeSeconds(
                deliveredEvidence.ActivatedAtTimestamp,
                Stopwatch.GetTimestamp(),
                Stopwatch.Frequency)
            : double.PositiveInfinity;
        var lastFrame = _captureService.LastVideoFrameTime;
        // No frame yet gives infinite silence, and a frame time ahead of the clock is clamped to
        // zero seconds.
        double silence = lastFrame == DateTime.MinValue
            ? double.PositiveInfinity
            : Math.Max(0, (DateTime.UtcNow - lastFrame).TotalSeconds);
        bool hasCurrent = deliveredEvidence.HasCurrentFrame;
        bool generationChanged = generation != _signalHealthGeneration;
        // A sample counts as advanced only within the same generation. For example, gen 3 at
        // sequence 100 followed by gen 3 at 130 advances, while a switch to gen 4 does not and is
        // passed on as generationChanged instead.
        bool advanced = !generationChanged && hasCurrent && currentFrameSequence > _signalHealthSequence;
        _consecutiveHealthySignalSamples = CaptureSignalHealthPolicy.NextHealthySampleCount(
            _consecutiveHealthySignalSamples, generationChanged, advanced,
            IsCapturing, hasCurrent, silence, MeasuredFps, requested);
        // The stored generation and sequence are updated only after the healthy count has been
        // computed from the previous values.
        _signalHealthGeneration = generation;
        _signalHealthSequence = currentFrameSequence;
        SignalHealthState = CaptureSignalHealthPolicy.Classify(new CaptureSignalHealthEvidence(
            IsCapturing, generation, generationAge, hasCurrent, silence,
            MeasuredFps, requested, _consecutiveHealthySignalSamples));

        var contentEvidence = _captureService.CurrentFrameContentEvidence;
        bool contentGenerationChanged = generation != _frameContentGeneration;
        // On a generation change, the accepted sequence and the near-black count start from 0, so
        // a dark run from the old stream does not carry over.
        var contentAssessment = CaptureFrameContentPolicy.Evaluate(
            generation,
            contentEvidence,
            contentGenerationChanged ? 0 : _frameContentSequence,
            contentGenerationChanged ? 0 : _consecutiveNearBlackContentSamples);
        _frameContentGeneration = generation;
        _frameContentSequence = contentAssessment.AcceptedSampleSequence;
        _consecutiveNearBlackContentSamples = contentAssessment.ConsecutiveNearBlackSamples;
        FrameContentState = contentAssessment.State;
    }

    /// <summary>Estimated bitrate for the current capture dimensions after the resolution limit.</summary>
    public string BitrateDisplay
    {
        get
        {
            // The resolution limit is applied first, so the estimate matches the output size
            // rather than the raw capture size.
            var (outW, outH) = ResolutionLimiter.Apply(
                _captureService.CurrentWidth,
                _captureService.CurrentHeight,
                Settings.ResolutionLimit);
            long bps = BitrateCalculator.Calculate(outW, outH, _captureService.CurrentFps, Settings.Codec, Settings.Bitrate);
            return BitrateCalculator.FormatBitrate(bps);
        }
    }

    /// <summary>Uses the actual recording duration rather than extrapolating from a potentially delayed bitrate value.</summary>
    public string EstimatedFileSize
    {
        get
        {
            if (!IsRecording) return "";
            var (outW, outH) = ResolutionLimiter.Apply(
                _captureService.CurrentWidth,
                _captureService.CurrentHeight,
                Settings.ResolutionLimit);
            long bps = BitrateCalculator.Calculate(outW, outH, _captureService.CurrentFps, Settings.Codec, Settings.Bitrate);
            double seconds = _recordingService.RecordingDuration.TotalSeconds;
            // Bits are converted to bytes over the elapsed duration. For example, 8,000,000 bps
            // for 60 s gives 60,000,000 bytes, shown as 57.2 MB with 1024-based units.
            long bytes = (long)(bps * seconds / 8);
            string size = bytes < 1024 ? $"{bytes} B" :
                          bytes < 1024 * 1024 ? $"{bytes / 1024.0:F0} KB" :
                          bytes < 1024L * 1024 * 1024 ? $"{bytes / (1024.0 * 1024):F1} MB" :
                          $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
            return size;
        }
    }

    /// <summary>
    /// The toolkit generator exposes this as StartCaptureCommand, with the Async suffix dropped,
    /// and it starts capture on the current device selection.
    /// </summary>
    [RelayCommand]
    private Task StartCaptureAsync() => StartCaptureWithDeviceAsync();
}
