using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Models;
using SelvoNor.Services;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using System.Linq;
using System;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{

    /// <summary>
    /// Stage-1 (swap) just completed for a known DevicePath, but the capture
    /// hasn't actually started pushing frames yet. Wait briefly and check:
    ///   - If capture is running and frames flow → done, log healthy recovery.
    ///   - If capture stays down past timeout, or frames stall → escalate to TrySoftReconnectAsync.
    /// </summary>
    private async Task VerifyRecoveryAndEscalateAsync(CaptureDevice target)
    {
        // Checked before the coalescing flag is taken, so a skipped call during a 4K tier switch
        // never blocks a later recovery attempt.
        if (IsSwitchingTo4k)
        {
            Helpers.Logger.Log("VM", $"VerifyRecoveryAndEscalateAsync: 4K tier switch in flight → skip recovery for '{target.Name}'");
            Helpers.PnpTrace.Event("VM", "recovery.verify.skipped", "reason='4k-switch-in-flight'");
            return;
        }

        // Coalesce concurrent recovery calls — multiple hot-plug events often arrive within
        // milliseconds but the actual recovery only needs to run ONCE.
        if (_recoveryInProgress)
        {
            Helpers.Logger.Log("VM", $"VerifyRecoveryAndEscalateAsync: already running, skip (target='{target.Name}')");
            return;
        }
        _recoveryInProgress = true;
        try
        {
        // Polls every 200 ms, so at most 75 checks (15000 / 200) before giving up; waited counts
        // the planned delays, not measured time.
        const int timeoutMs = 15000;
        int waited = 0;
        while (!_captureService.IsCapturing && waited < timeoutMs)
        {
            await Task.Delay(200).ConfigureAwait(false);
            waited += 200;
        }
        if (!_captureService.IsCapturing)
        {
            // The 4K check is repeated after each await because a tier switch can begin while this
            // method is suspended, and recovery must not fight it.
            if (IsSwitchingTo4k)
            {
                Helpers.Logger.Log("VM", "VerifyRecoveryAndEscalateAsync: 4K tier switch began while waiting → abandon recovery");
                Helpers.PnpTrace.Event("VM", "recovery.verify.skipped", "reason='4k-switch-started-during-wait'");
                return;
            }
            Helpers.Logger.Log("VM", $"★ VerifyRecoveryAndEscalateAsync: IsCapturing still false after {timeoutMs}ms → escalating to TrySoftReconnectAsync");
            Helpers.PnpTrace.Event("VM", "recovery.verify.timeout-escalate", $"name='{target.Name}' waited={waited}ms");
            try { ShowToast(Helpers.L10n.L("toast/hard_reset_triggered")); } catch (Exception ex) { Helpers.Logger.Error("VM", ex, "ShowToast hard_reset_triggered (verify timeout)"); }
            await TrySoftReconnectAsync();
            return;
        }
        // Capture has restarted — confirm frames are actually flowing, not just a reopened/idle
        // session. IsCapturing alone can't distinguish that from real flow; this can, and when
        // frames stall it escalates instead of accepting a false-healthy recovery.
        Helpers.Logger.Log("VM", $"VerifyRecoveryAndEscalateAsync: IsCapturing=true after {waited}ms, checking frame flow...");
        // Requires 3 frames within 1 second; IsCapturing alone stays true for a reopened session
        // that delivers nothing.
        bool flowing = await DidVideoFramesFlowAsync(TimeSpan.FromSeconds(1), minAdvances: 3);
        if (IsSwitchingTo4k)
        {
            Helpers.Logger.Log("VM", "VerifyRecoveryAndEscalateAsync: 4K tier switch began during frame check → abandon recovery");
            Helpers.PnpTrace.Event("VM", "recovery.verify.skipped", "reason='4k-switch-started-during-check'");
            return;
        }
        if (flowing)
        {
            Helpers.Logger.Log("VM", $"VerifyRecoveryAndEscalateAsync: frames flowing for '{target.Name}' — recovery healthy (waited {waited}ms)");
            Helpers.PnpTrace.Event("VM", "recovery.verify.ok", $"name='{target.Name}' waited={waited}ms");
        }
        else if (_captureService.IsNativePreviewOccluded)
        {
            Helpers.Logger.Log("VM", "Preview occluded; reassign visual verification deferred without reconnect");
            return;
        }
        else
        {
            // Capture reopened but no frames flow. The switch is NOT healthy — escalate to a
            // soft reconnect instead of presenting a connected-but-frozen preview.
            Helpers.Logger.Log("VM", $"★ VerifyRecoveryAndEscalateAsync: frames stalled after reassign to '{target.Name}' → TrySoftReconnectAsync");
            Helpers.PnpTrace.Event("VM", "recovery.stage2-escalate", $"name='{target.Name}' waited={waited}ms");
            try { ShowToast(Helpers.L10n.L("toast/hard_reset_triggered")); } catch (Exception ex) { Helpers.Logger.Error("VM", ex, "ShowToast hard_reset_triggered (verify)"); }
            await TrySoftReconnectAsync();
        }
        }
        catch (CoreLogic.NativeRestartRequiredException restart)
        {
            Helpers.Logger.Error("VM", restart, "VerifyRecoveryAndEscalateAsync requires process restart");
            Helpers.PnpTrace.Event("VM", "recovery.verify.restart", $"operation='{restart.Operation}' device='{target.Name}'");
            RequestNativeProcessRestart("verify-recovery-native-transition", target.Name);
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "VerifyRecoveryAndEscalateAsync");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
        }
        finally
        {
            _recoveryInProgress = false;
        }
    }

    private async Task TryRecoverToRealCaptureCardAsync(CaptureDevice failedDevice)
    {
        // The failed device is recorded before the search, so the CanAttempt filter below excludes
        // any identity whose attempts are used up, and repeated failures cannot cycle between the
        // same cards forever.
        var failedKey = GetManagedAudioRecoveryDeviceIdentity(failedDevice);
        _captureAutoRecoveryCycle.RecordFailure(failedKey);
        // Wait 500ms for capture card's analog signal to stabilize
        await Task.Delay(500);

        // Find real capture card (not the one that just failed)
        var alternative = VideoDevices.FirstOrDefault(d =>
            d.IsCaptureCard && !IsSameCaptureDevice(d, failedDevice) &&
            _captureAutoRecoveryCycle.CanAttempt(GetManagedAudioRecoveryDeviceIdentity(d)));

        if (alternative != null)
        {
            Helpers.Logger.Log("VM", $"★ Recovery: found real capture card '{alternative.Name}' after '{failedDevice.Name}' failed — auto-switching");
            // The last-card name and path are stored before the selection change, so handlers
            // reacting to the new selection already see the remembered card.
            _lastCaptureCardName = alternative.Name;
            _lastCaptureCardDevicePath = alternative.DevicePath ?? "";
            SetAutomaticallySelectedVideoDevice(alternative);
        }
        else
        {
            // No fallback device is forced here; the user can retry manual selection later.
            Helpers.Logger.Log("VM", $"Recovery: no untried alternative capture card found after '{failedDevice.Name}' failed; automatic recovery chain stopped (manual selection can retry)");
        }
    }

    /// <summary>
    /// Latest-wins restart queue: the requested format is stored first, so a call arriving during a
    /// restart only replaces the pending format and the running loop picks it up on its next pass.
    /// </summary>
    private async Task RestartCaptureWithFormatAsync(MediaFormat format)
    {
        _pendingRestartFormat = format;
        if (_isRestarting)
        {
            Helpers.Logger.Log("VM", $"RestartCapture queued: {format.DisplayResolution} (restart in progress)");
            return;
        }
        _isRestarting = true;
        OnPropertyChanged(nameof(IsCaptureSourceDisconnected));

        ShowToast(Helpers.L10n.L("toast/format_switching", format.DisplayResolution));
        try
        {
            // Each pass consumes the pending format before awaiting, so a format queued
            // mid-restart triggers exactly one more pass; two queued formats collapse into the
            // newer one.
            while (_pendingRestartFormat != null)
            {
                var target = _pendingRestartFormat;
                _pendingRestartFormat = null;

                var device = SelectedVideoDevice;
                if (device == null)
                {
                    return;
                }
                if (!TryReserveStudioRawCamera(device, out var rawReservation))
                {
                    return;
                }
                // The raw-camera reservation is disposed at the end of each loop pass, so it is
                // held across the whole stop-and-start of one format.
                using var _ = rawReservation;

                // Reset audio pipeline FIRST (prevents clip when video restarts)
                await TeardownAudioPipelineAsync();
                StopHighlightDetectionWork();
                _signalSleep.Stop();
                await _instantReplay.StopAsync();

                await StopCaptureWithTimeoutAsync();
                // Gives the device 300 ms between stop and start in the new format.
                await Task.Delay(300);

                Helpers.Logger.Log("VM", $"RestartCapture: {target.Width}x{target.Height} @ {SelectedFps}fps");
                await _captureService.StartAsync(
                    device, target.Width, target.Height, SelectedFps, target.PixelFormat);

                // Reconfigure audio
                await SetupCaptureCardAudioPipelineAsync(device, "RestartCapture", false);
                if (IsInstantReplayEnabled)
                    await StartInstantReplayWithLutTransitionAsync();
                ReconcileHighlightDetectionState();
                _signalSleep.Start();
            }
        }
        catch (CoreLogic.NativeRestartRequiredException restart)
        {
            Helpers.Logger.Error("VM", restart, "Format switch requires process restart");
            Helpers.PnpTrace.Event("VM", "format-switch.restart", $"operation='{restart.Operation}'");
            // The pending format is cleared on failure so the next call starts fresh instead of
            // retrying a format that just failed.
            _pendingRestartFormat = null;
            RequestNativeProcessRestart("format-switch-native-transition", SelectedVideoDevice?.Name);
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "Format switch failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            ShowToast(Helpers.L10n.L("toast/format_switch_failed", ex.Message));
            _pendingRestartFormat = null;
        }
        finally
        {
            // IsCaptureSourceDisconnected is raised on entry and in finally because it depends on
            // _isRestarting.
            _isRestarting = false;
            OnPropertyChanged(nameof(IsCaptureSourceDisconnected));
        }
    }

    private async Task RestartSelectedManagedAudioAsync(
        CaptureDevice selectedAudio,
        CaptureDevice? selectedVideo)
    {
        // Restarts only if the caller's snapshot is still the current selection and managed audio
        // is actually wanted; a phone source owns audio itself.
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !IsCapturing ||
            !IsAudioEnabled ||
            IsPhoneSourceActive)
        {
            return;
        }

        var selectedVideoIsCaptureCard = selectedVideo?.IsCaptureCard ?? false;
        if (selectedVideoIsCaptureCard && selectedVideo != null)
        {
            // A capture card uses only its exactly resolved endpoint via loopback; when it cannot
            // be resolved, audio is stopped instead of falling back to a name match.
            var selection = Services.AudioEndpointResolver.Resolve(selectedVideo);
            if (!selection.IsUsable)
            {
                await _audioService.StopAsync("audio-selection-unresolved");
            }
            else
            {
                await _audioService.StartAsync(
                    selection.EndpointId!,
                    selectedVideo.WinRTDeviceId ?? selectedVideo.DevicePath,
                    isCaptureCard: true,
                    requireExactEndpoint: true);
            }
        }
        else if (!selectedAudio.Name.Contains("Not To Use", StringComparison.OrdinalIgnoreCase))
        {
            await _audioService.StartAsync(selectedAudio.Name);
        }
        else
        {
            await _audioService.StopAsync("audio-selection-disabled-endpoint");
        }

        // Selection is checked again after the await because the user may have changed devices
        // while audio restarted; settings are then not applied to a stale pipeline.
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !ReferenceEquals(SelectedVideoDevice, selectedVideo) ||
            !IsAudioEnabled ||
            IsPhoneSourceActive)
        {
            return;
        }

        _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        RearmManagedAudioFallback(selectedVideoIsCaptureCard);

        // Mute is exposed only as a toggle, so it is flipped just when the service state differs
        // from the view model's.
        if (IsAudioMuted != _audioService.IsMuted)
        {
            _audioService.ToggleMute();
        }
    }

    private async Task ApplyManagedAudioEnabledAsync(
        bool enabled,
        CaptureDevice? selectedAudio,
        CaptureDevice? selectedVideo)
    {
        // Disabling always stops audio, whatever the capture or selection state.
        if (!enabled)
        {
            await _audioService.StopAsync("audio-disabled");
            return;
        }

        if (!IsCapturing || selectedAudio == null || IsPhoneSourceActive)
        {
            return;
        }

        // Bails out if the selection moved between the caller taking its snapshot and this call
        // running.
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !ReferenceEquals(SelectedVideoDevice, selectedVideo) ||
            !IsAudioEnabled)
        {
            return;
        }

        var selectedVideoIsCaptureCard = selectedVideo?.IsCaptureCard ?? false;
        if (selectedVideoIsCaptureCard && selectedVideo != null)
        {
            var selection = Services.AudioEndpointResolver.Resolve(selectedVideo);
            if (!selection.IsUsable)
            {
                await _audioService.StopAsync("audio-enable-unresolved");
            }
            else
            {
                await _audioService.StartAsync(
                    selection.EndpointId!,
                    selectedVideo.WinRTDeviceId ?? selectedVideo.DevicePath,
                    isCaptureCard: true,
                    requireExactEndpoint: true);
            }
            // Logged only; for a capture card no substring or user-selected endpoint is tried
            // after the exact endpoint fails.
            if (!_audioService.IsEnabled)
            {
                Helpers.Logger.Log(
                    "VM",
                    "Exact capture-card endpoint failed; substring/user-selected fallback blocked");
            }
        }
        else
        {
            await _audioService.StartAsync(selectedAudio.Name);
        }

        // Same post-await recheck as in the restart path, so passthrough and fallback are armed
        // only for the selection that was started.
        if (!ReferenceEquals(SelectedAudioDevice, selectedAudio) ||
            !ReferenceEquals(SelectedVideoDevice, selectedVideo) ||
            !IsAudioEnabled ||
            IsPhoneSourceActive)
        {
            return;
        }

        _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        RearmManagedAudioFallback(selectedVideoIsCaptureCard);
    }

    /// <summary>
    /// True once a real frame has been observed AND it's smaller than the card's advertised
    /// maximum — the silent-negotiation signal the status help popover warns about.
    /// False before any frame arrives, so the popover doesn't flash a warning during the
    /// normal (brief) window between selecting a device and its first frame.
    /// </summary>
    public bool IsResolutionMismatch
    {
        get
        {
            // Example: advertised max 3840x2160 and a delivered 1920x1080 frame gives true; either
            // dimension being smaller is enough, and no frame yet or no formats gives false.
            if (ActualFrameWidth <= 0 || ActualFrameHeight <= 0 || AvailableFormats.Count == 0)
                return false;
            // Relies on AvailableFormats[0] being the largest format.
            var max = AvailableFormats[0];
            return ActualFrameWidth < max.Width || ActualFrameHeight < max.Height;
        }
    }

    // === PRO Status ===

    public GameTimerService GameTimer => _gameTimer;

    /// <summary>
    /// Check if Instant Replay feature is unlocked.
    /// Only PRO entitlements are accepted; IsDevUnlocked is always false.
    /// </summary>
    public bool IsProUnlocked => _entitlementStore.IsFeatureUnlocked("capture.instant_replay", IsPririliaDevice, runtimeReady: true) || IsDevUnlocked;

    // Companion link membership is independent of PRO.
    public bool HasPririliaLinkAccess => CanUseMembershipFeature(CoreLogic.WindowsMembershipFeature.LinkBasic);

    /// <summary>
    /// Always null here; no registration expiry is reported.
    /// </summary>
    public DateTimeOffset? PririliaLinkRegistrationValidUntil => null;

    // Capture-card companion access is promised without a separate product PRO purchase.
    public bool HasVerifiedPririliaDevice => IsPririliaDevice;
    public CoreLogic.EntitlementStatus? ProMembershipStatus => _entitlementStore.CommercialStatus("membership.pro");

    /// <summary>Watermark removal — PRO membership does not include watermark removal.</summary>
    private bool IsWatermarkRemovalUnlocked =>
        _entitlementStore.IsFeatureUnlocked("capture.watermark_removal", IsPririliaDevice, runtimeReady: true) || IsDevUnlocked;

    /// <summary>
    /// Constant false, so every "|| IsDevUnlocked" term leaves its expression decided by the
    /// entitlement checks alone.
    /// </summary>
    private bool IsDevUnlocked => false;

    public bool RequirePro(string featureMessageKey, Action<CoreLogic.MembershipGateNotice>? present = null)
    {
        // A key not mapped to a membership feature is refused with a generic unavailable toast and
        // no purchase prompt.
        var requested = CoreLogic.WindowsMembershipAccess.Requested(featureMessageKey);
        if (requested is { } feature)
            return RequireMembershipFeature(feature, featureMessageKey, present);
        Helpers.Logger.Log("Membership", "Unknown operation refused; no purchase suggested");
        ShowToast(Helpers.L10n.L("windows/tiers/unavailable"));
        return false;
    }
    public string UpgradeBannerText => Helpers.L10n.L("brand/upgrade_banner");
    public string LearnMoreText => Helpers.L10n.L("brand/learn_more");

    /// <summary>
    /// Reset evaluation state when the device selection changes. Invalidates any
    /// in-flight evaluation (gets superseded by the new generation) and reverts to
    /// the fallback brand until the new evaluation completes.
    /// </summary>
    private int BumpConnectionGeneration()
    {
        // The new generation makes every evaluation started for an earlier selection stale when it
        // completes.
        _connectionGeneration = CoreLogic.CompanionEvaluator.NextGeneration(_connectionGeneration);
        // -1 marks that no evaluation has been applied for the new generation yet.
        _appliedCompanionGeneration = -1;
        // The device is treated as non-companion until the new evaluation lands, so companion
        // unlocks do not carry over to a newly selected card.
        IsPririliaDevice = false; // fallback until the new evaluation lands
        return _connectionGeneration;
    }

    /// <summary>
    /// Run the pure companion decision on the gathered data (off-thread), then
    /// apply it. A result whose generation no longer matches the connection generation
    /// belongs to a selection that has since changed and is silently dropped.
    /// <see cref="_appliedCompanionGeneration"/> advances only for the generation that
    /// actually applied, so a stale result can never progress ordering state.
    /// </summary>
    private async Task EvaluateCompanionAsync(CaptureDevice device, int generation)
    {
        try
        {
            var input = new CoreLogic.CompanionEvaluationInput
            {
                Generation = generation,
                // Card-bound evidence only: the selected card's own brand string and its VID/PID.
                Detections = BuildCompanionDetections(device),
            };
            // The evaluation runs on the thread pool; staleness is then judged both by the
            // evaluator and against the current generation, since the selection may have changed
            // during the await.
            var result = await Task.Run(() =>
                CoreLogic.CompanionEvaluator.Evaluate(input, _appliedCompanionGeneration));
            if (result.Stale || generation != _connectionGeneration)
            {
                Helpers.Logger.Log("Brand", $"Companion eval ignored (stale): gen={generation} current={_connectionGeneration} isCompanion={result.IsCompanion}");
                return;
            }
            // Only an applied result advances the applied generation; stale results return above
            // without touching it.
            _appliedCompanionGeneration = result.Generation;
            if (result.IsCompanion)
                _companionDeviceKey = CompanionDeviceKey(device);
            else
            {
                var now = DateTimeOffset.UtcNow;
                // Losing companion status is reported with the previously remembered key before
                // that key is cleared.
                _entitlementReconciliation.RunCompanionLost(_companionDeviceKey, now);
                _companionDeviceKey = null;
            }
            IsPririliaDevice = result.IsCompanion;
            Helpers.Logger.Log("Brand", $"Companion eval applied: gen={result.Generation} isCompanion={result.IsCompanion} reasons=[{string.Join(", ", result.Reasons)}]");
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("VM", ex, "Companion brand evaluation");
        }
    }

    /// <summary>
    /// Gather the device identity for the pure evaluator: the device name (brand string)
    /// plus a VID:PID pair extracted from the PnP paths.
    /// </summary>
    private static List<CoreLogic.CompanionDetection> BuildCompanionDetections(CaptureDevice device)
    {
        var detections = new List<CoreLogic.CompanionDetection>();
        if (!string.IsNullOrWhiteSpace(device.Name))
            detections.Add(new CoreLogic.CompanionDetection
            {
                Source = CoreLogic.CompanionSource.BrandString,
                Value = device.Name,
            });
        // The first identifier that yields a valid pair wins, tried in order WinRT id, DevicePath,
        // then Id.
        var vidPid = ExtractCompanionVidPid(device.WinRTDeviceId)
            ?? ExtractCompanionVidPid(device.DevicePath)
            ?? ExtractCompanionVidPid(device.Id);
        if (vidPid != null)
            detections.Add(new CoreLogic.CompanionDetection
            {
                Source = CoreLogic.CompanionSource.VidPid,
                Value = vidPid,
            });
        return detections;
    }

    /// <summary>
    /// Extract a lower-case "vvvv:pppp" identifier from a PnP device path containing
    /// VID_ and PID_ segments. Paths without a valid four-digit hex pair produce nothing.
    /// </summary>
    private static string? ExtractCompanionVidPid(string? path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        // Worked example: "USB\VID_1234&PID_ABCD&MI_00" gives vidIdx 4, pidIdx 13 and end 21 (the
        // '&' after PID), so vid "1234", pid "ABCD" and the result "1234:abcd".
        var vidIdx = path.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
        if (vidIdx < 0) return null;
        // PID_ is searched only after VID_, so a PID_ appearing earlier in the path is ignored.
        var pidIdx = path.IndexOf("PID_", vidIdx, StringComparison.OrdinalIgnoreCase);
        if (pidIdx < 0) return null;
        var end = path.IndexOf('&', pidIdx + 4);
        // With no '&' after PID_, at most 4 characters are taken after PID_, clipped at the end of
        // the string.
        if (end < 0) end = Math.Min(path.Length, pidIdx + 8);
        var combined = path.Substring(vidIdx, end - vidIdx);
        var vid = combined.Substring(4, 4);
        // The PID offset is relative to combined, which starts at vidIdx; fewer than 4 PID
        // characters fail the length check in IsHex.
        var pid = combined.Substring(pidIdx - vidIdx + 4, Math.Min(4, end - pidIdx - 4));
        if (!IsHex(vid) || !IsHex(pid)) return null;
        return $"{vid}:{pid}".ToLowerInvariant();
    }

    private static bool IsHex(string s)
    {
        // Exactly 4 hex digits, in either case, are accepted.
        if (s.Length != 4) return false;
        foreach (var c in s) if (!Uri.IsHexDigit(c)) return false;
        return true;
    }

    // === Unified Video Enhancements ===

    /// <summary>
    /// True when the renderer-owned LUT/Beauty/Highlight enhancement pass is available:
    /// Beauty or Highlight unlocked, or PRO membership.
    /// </summary>
    public bool IsV21EnhancementUnlocked => IsBeautyUnlocked || IsHighlightUnlocked || HasProMembership || IsDevUnlocked;

    /// <summary>
    /// Eligibility for the V21 independent highlight pipeline
    /// (<see cref="HighlightDetectionService.ShadowV21Enabled"/>). Highlight-only scope:
    /// there is no Beauty or enhancement gate.
    /// </summary>
    public bool IsV21HighlightUnlocked => IsHighlightUnlocked || IsDevUnlocked;

    /// <summary>
    /// Push the current entitlement truth into the native v2.1 effect runtimes.
    /// </summary>
    private void SyncV21EnhancementEntitlement()
    {
        // The reporter is assigned only if none is set, so repeated syncs keep the first reporter.
        Helpers.PreviewVideoEnhancement.UsageEventReporter ??= (featureKey, action, durationMs) =>
            Services.TelemetryService.ReportFeatureActionAsync(featureKey, action, durationMs);
        // The lock callback routes a locked enhancement through the Beauty membership gate with
        // its own message key.
        Helpers.PreviewVideoEnhancement.ConfigureEntitlement(
            IsV21EnhancementUnlocked,
            () => RequireMembershipFeature(CoreLogic.WindowsMembershipFeature.Beauty, "win/pro/enhancement_locked"));
    }

    /// <summary>
    /// Toolbar Highlight button handler. Gates on the canonical entitlement, returns false
    /// (after the appropriate locked toast) when access is unavailable, and otherwise opens
    /// the shared Highlight Studio window. Wires the GIF maker for the Studio window.
    /// </summary>
    public bool TryOpenV21HighlightInbox(ElementTheme theme)
    {
        // With the V21 pipeline off, this returns false without showing any toast.
        if (!HighlightDetectionService.ShadowV21Enabled)
            return false;
        // RequirePro runs only when the highlight unlock is missing; it shows the locked notice
        // and reports whether access was granted.
        if (!IsV21HighlightUnlocked && !RequirePro("pro/highlight_locked"))
            return false;
        // The GIF maker is wired before the window is shown, so the Studio's GIF button has a sink
        // on first open.
        Views.HighlightInboxWindow.GifMaker = ShowGifMakerForHighlightAsync;
        Views.HighlightInboxWindow.ShowShared(theme);
        return true;
    }

    /// <summary>
    /// GIF-maker sink for the Highlight Studio's "아웃트로 따로 만들기" button. The dialog is
    /// prefilled from <paramref name="plan"/> for the clip at <paramref name="path"/>.
    /// </summary>
    private async Task ShowGifMakerForHighlightAsync(
        Microsoft.UI.Xaml.XamlRoot root, string path, CoreLogic.HighlightGifPlan plan)
    {
        // Defensive: a caller must not reach a member-unlocked GIF surface without this gate.
        if (!RequirePro("pro/gif_locked"))
            return;
        var gifOutput = Settings.GifDirectory;
        // Creates the GIF folder if it is missing; an existing folder is left as is.
        Directory.CreateDirectory(gifOutput);
        await Helpers.DialogHelper.ShowAsync(new Views.GifMakerDialog(
            Settings.OutputDirectory,
            gifOutput,
            Settings.ReplayDirectory,
            OrganizeMediaByDate,
            CaptureMembershipAdmission(CoreLogic.WindowsMembershipFeature.Gif),
            async () =>
            {
                // The creation reservation is taken only once Generate is pressed.
                if (RequiresCommercialCreationAllowance(
                    CoreLogic.WindowsMembershipFeature.Gif)
                    && (IsRecording || Studio.StudioSession.HasOutputOwnership))
                    throw new Entitlement.CreationReservationException(
                        "CREATION_LIMIT_REACHED");
                return await ReserveCreationAsync(
                    CoreLogic.WindowsMembershipFeature.Gif,
                    Entitlement.CreationReservationKind.Workstation,
                    default);
            },
            new Views.GifMakerDialog.Prefill(path, plan.StartSec, plan.DurationSec,
                                             plan.Fps, plan.Width))
        { XamlRoot = root });
    }

    private void RefreshEntitlementPresentation()
    {
        // After user data is disposed, no more notifications or reconciliation run.
        if (_userDataDisposed) return;
        // Property notifications must be raised on the UI thread, so off-thread callers re-enqueue
        // this method; with no dispatcher, nothing happens.
        if (_dispatcherQueue?.HasThreadAccess != true)
        {
            _dispatcherQueue?.TryEnqueue(RefreshEntitlementPresentation);
            return;
        }
        OnPropertyChanged(nameof(IsProUnlocked));
        OnPropertyChanged(nameof(HasProMembership));
        OnPropertyChanged(nameof(HasPririliaLinkAccess));
        OnPropertyChanged(nameof(HasVerifiedPririliaDevice));
        OnPropertyChanged(nameof(IsV21EnhancementUnlocked));
        OnPropertyChanged(nameof(IsV21HighlightUnlocked));
        NotifyMembershipPresentation();
        ReconcilePortraitBeautyEntitlement();
        SyncV21EnhancementEntitlement();
        // Both reconciliations are fire-and-forget; the feature downgrade catches its own errors.
        _ = ReconcileLutEntitlementAtBoundaryAsync(null);
        _ = ReconcileActiveFeaturesWithEntitlementsAsync();
    }

    /// <summary>
    /// Turns off paid features that are still running after their entitlement is gone.
    /// </summary>
    private async Task ReconcileActiveFeaturesWithEntitlementsAsync()
    {
        try
        {
            SyncV21EnhancementEntitlement();
            // Each paid feature is switched off only if it is active and its entitlement is gone.
            if (!Helpers.SinglePreviewVirtualCameraController.IsEntitledOrLab(this) &&
                Helpers.SinglePreviewVirtualCameraController.IsActive)
                await Helpers.SinglePreviewVirtualCameraController.StopAsync();

            if (!_entitlementStore.IsFeatureUnlocked("capture.highlight_detection", IsPririliaDevice, runtimeReady: true) &&
                !IsDevUnlocked && !IsHighlightUnlocked)
            {
                // Both the setting and a detector that is still running are stopped, since either
                // can outlive the other.
                if (IsHighlightDetectionEnabled) IsHighlightDetectionEnabled = false;
                if (_highlightDetection.IsEnabled) StopHighlightDetectionWork();
            }
            if (!_entitlementStore.IsFeatureUnlocked("capture.instant_replay", IsPririliaDevice, runtimeReady: true) &&
                !IsDevUnlocked && IsInstantReplayEnabled)
            {
                IsInstantReplayEnabled = false;
                await _instantReplay.StopAsync();
            }
            // Reset the recording mode choice too, not just the engine.
            if (!_entitlementStore.IsFeatureUnlocked("capture.silent_replay_mode", IsPririliaDevice, runtimeReady: true) &&
                !IsDevUnlocked && RecordingMode == RecordingMode.SilentReplay)
                RecordingMode = RecordingMode.FullRecording;
            // Revert to the default filter preset when filters are no longer allowed.
            if (!CanUseMembershipFeature(CoreLogic.WindowsMembershipFeature.Filter) &&
                !IsDevUnlocked && ActiveFilterIndex != 0)
            {
                // The index and preset are reset together and the filter reapplied, so the capture
                // output matches the shown preset.
                ActiveFilterIndex = 0;
                ActiveFilter = Models.FilterPreset.Presets[0];
                OnPropertyChanged(nameof(ActiveFilter));
                ApplyFilterToCaptureService();
            }
        }
        catch (Exception ex) { Helpers.Logger.Error("Entitlement", ex, "Failed to downgrade active PRO features"); }
    }
    public string HlAnalysisPreset
    {
        // Bridge the preset enum to the stable XAML RawValue strings.
        get => CoreLogic.HighlightPresetNames.RawValue(HighlightDetectionService.CurrentAnalysisPreset);
        set
        {
            // Unknown strings and unchanged values are ignored, so no change notification is
            // raised for them.
            if (!CoreLogic.HighlightPresetNames.TryParse(value, out var parsed)
                || parsed == HighlightDetectionService.CurrentAnalysisPreset) return;
            HighlightDetectionService.CurrentAnalysisPreset = parsed;
            OnPropertyChanged(nameof(HlAnalysisPreset));
        }
    }
    public bool IsV21HighlightPipelineEnabled => HighlightDetectionService.ShadowV21Enabled;


    /// <summary>
    /// Set safe ComboBox state without triggering a 4K recommend banner.
    ///
    /// It prefers the enumerated device format chosen by the generic UVC
    /// baseline policy; if there is none, it leaves the current selection
    /// untouched rather than inventing an unsupported CAP.
    /// </summary>
    private void ApplySafe1080pSelection(CaptureDevice device)
    {
        var id = CaptureDeviceIdentityPolicy.Resolve(device.DevicePath, device.WinRTDeviceId, device.Id);
        var safe = GenericUvcBaselinePolicy.SelectForDevice(device.SupportedFormats, id);
        if (safe is null)
        {
            Logger.Log("Switch4k", $"No real safe baseline CAP for device='{device.Name}'; preserving current selection");
            return;
        }

        _suppressFormatRestart = true;
        try
        {
            // MVVM 一本道：set SelectedFormat 后由 OnSelectedFormatChanged 派生 AvailableFpsOptions。
            SelectedFormat = safe;

            // The frame rate is clamped to the safe band for the chosen size, so the fps shown can
            // be lower than the format's MaxFrameRate.
            var fpsForTarget = FpsClamp.ClampFpsToSafeBand(safe.Width, safe.Height, (double)safe.MaxFrameRate);
            SelectedFps = fpsForTarget;
            SelectedFpsOption = $"{fpsForTarget:0.#} fps";
        }
        finally
        {
            _suppressFormatRestart = false;
        }
    }


    /// <summary>
    /// User clicked the × on the 4K-upgrade banner. The dismissal is persisted
    /// for this device (keyed by device path and name) so a re-plug of the same
    /// hardware keeps the suppression, while a different capture card may
    /// still surface the banner.
    /// </summary>
    public void DismissRecommend4kForever(CaptureDevice device)
    {
        Logger.Log("Switch4k", $"★ DismissRecommend4kForever: device='{device.Name}' (persisting dismissal)");
        CaptureService.MarkUserDismissed4k(device.DevicePath, device.Name);
        IsRecommend4kBannerVisible = false;
    }


    /// <summary>
    /// Pure UI advisory for 4K HDMI capture cards. This deliberately does NOT
    /// call SetFormat/native start/probe; it only derives the 4K controls from
    /// the enumerated CAPs and schedules the recommendation banner.
    /// </summary>
    public async Task MaybeRunProgressive4kProbeAsync(CaptureDevice device,
        CancellationToken ct = default, int deviceSwitchEpoch = 0)
    {
        ArgumentNullException.ThrowIfNull(device);
        ct.ThrowIfCancellationRequested();
        var sessionGeneration = _deviceSessionCoordinator.CurrentGeneration;
        var sessionDeviceKey = _deviceSessionCoordinator.CurrentDeviceKey;
        if (!ContinueCurrentDeviceOperation(device, sessionGeneration, sessionDeviceKey, "progressive-probe-entry")) return;

        IReadOnlyList<MediaFormat> formats = device.SupportedFormats.Count > 0 ? device.SupportedFormats : AvailableFormats;
        // Never invent 3840×2160 without an enumerated UHD CAP.
        var fourKDecision = CaptureDeviceIdentityPolicy.DecideFourK(device.DevicePath, device.WinRTDeviceId, device.Id, formats);
        var fourKControls = CaptureDeviceIdentityPolicy.GetFourKControlAvailability(formats);
        IsFourKControlAvailable = fourKControls.ShowControls;
        HasFourKThirtyCapability = fourKControls.HasThirtyFpsCapability;
        HasFourKSixtyCapability = fourKControls.HasSixtyFpsCapability;
        if (fourKDecision.SkipProbe)
        {
            // The epoch check applies only to this descriptor-only path. The later paths rely on
            // the session generation check alone.
            if (deviceSwitchEpoch != 0 && deviceSwitchEpoch != Volatile.Read(ref _deviceSwitchEpoch))
            {
                Logger.Log("Switch4k", $"descriptor-only result ignored for stale probe epoch={deviceSwitchEpoch}");
                return;
            }
            if (fourKDecision.HasFourKUvcDescriptor)
            {
                IsFourKUsb3GuidanceVisible = false;
                // Candidates are UHD-or-larger formats. The largest pixel area wins (for example
                // 4096×2160 beats 3840×2160), and ties go to the highest MaxFrameRate. The area is
                // computed as long so the multiplication cannot overflow int.
                var recommended = AvailableFormats
                    .Where(format => format.Width >= 3840 && format.Height >= 2160)
                    .OrderByDescending(format => (long)format.Width * format.Height)
                    .ThenByDescending(format => format.MaxFrameRate)
                    .FirstOrDefault();
                if (recommended is not null)
                    ScheduleRecommend4kBanner(device, recommended.Width, recommended.Height, FirstFrameWatchdogMs, fourKDecision.HasFourKUvcDescriptor);
            }
            else
            {
                IsRecommend4kBannerVisible = false;

                // The comparison is ordinal and exact. A change to the policy's reason string
                // would silently turn off this prompt.
                if (string.Equals(fourKDecision.Reason, "ms2130s_missing_4k_cap_check_usb3", StringComparison.Ordinal))
                {
                    FourKFallbackReason = fourKDecision.UsbMaximumText ?? "No 4K CAP on the current USB link";
                    Logger.Log("Switch4k", $"Known MS2130S has no UHD CAP on the current link; prompting USB 3.x reconnection without exposing a false 4K action");
                    // Latch at most one USB 3.x reconnection prompt per device
                    // generation so a host that keeps the slower link stays silent.
                    if (_fourKUsb3GuidanceShownGeneration != sessionGeneration)
                    {
                        _fourKUsb3GuidanceShownGeneration = sessionGeneration;
                        IsFourKUsb3GuidanceVisible = true;
                    }
                }
                else
                {
                    IsFourKUsb3GuidanceVisible = false;
                }
            }
            Logger.Log("Switch4k", $"CAP identity={fourKDecision.Identity.VidPid} " +
                $"4kUvc={fourKDecision.HasFourKUvcDescriptor} " +
                $"decision={fourKDecision.Reason} usbMax={fourKDecision.UsbMaximumText}; " +
                $"active probe skipped, highest real stable 1080p mode preserved");
            return;
        }

        if (!IsProgressive4kEnabled)
        {
            if (fourKDecision.HasFourKUvcDescriptor)
            {
                // This mirrors the selection above, but it reads `formats` (device formats when
                // enumerated) rather than AvailableFormats.
                var recommended = formats
                    .Where(format => format.Width >= 3840 && format.Height >= 2160)
                    .OrderByDescending(format => (long)format.Width * format.Height)
                    .ThenByDescending(format => format.MaxFrameRate)
                    .FirstOrDefault();
                if (recommended is not null)
                    ScheduleRecommend4kBanner(device, recommended.Width, recommended.Height, FirstFrameWatchdogMs, allowKnownDeviceWithoutFeatureFlag: true);
            }
            return;
        }

        // User can suppress for this device via × button.
        if (CaptureService.HasUserDismissed4kFor(device.DevicePath, device.Name))
        {
            Logger.Log("Switch4k", $"MaybeRunProgressive4kProbeAsync skipped — user dismissed (device='{device.Name}')");
            return;
        }

        // The caller may cancel the recommendation before it is shown.
        if (ct.IsCancellationRequested)
        {
            Logger.Log("Switch4k", $"4K capability recommendation cancelled (device='{device.Name}')");
            return;
        }

        // Reset the on-screen fallback string before a new recommendation.
        FourKFallbackReason = "—";

        // This reads device.SupportedFormats directly, even when `formats` fell back to
        // AvailableFormats, so an empty device list yields no candidate.
        var cap4KTarget = FourKDeliveryPolicy.SelectThirtyFpsBaseline(device.SupportedFormats);
        if (cap4KTarget is null)
        {
            Logger.Log("Switch4k", $"4K recommendation skipped — no safe enumerated UHD@30 CAP (device='{device.Name}')");
            return;
        }

        Logger.Log("Switch4k", $"★ 4K capability candidate (CAP-only, no native probe): device='{device.Name}' " +
                $"cap={cap4KTarget.Width}x{cap4KTarget.Height}@{cap4KTarget.MaxFrameRate:F1}");

        // Use the CAP from the device-advertised list rather than re-driving
        // a native probe.
        ScheduleRecommend4kBanner(device, cap4KTarget.Width, cap4KTarget.Height, FirstFrameWatchdogMs);
        // This only satisfies the async signature. Nothing in this method actually awaits.
        await Task.CompletedTask;
    }


    // ==================================================================
    // Pro membership — membership website
    // ==================================================================

    /// <summary>True when the sandbox commerce environment or a staging
    /// lease is active.</summary>
    public bool UsesStagingWebsite => CommerceEnvironment == "sandbox"
        || _accountEndpointResolver.ArtifactBoundLeaseStaging;


    /// <summary>Opens the plan comparison page of the membership website.</summary>
    public Task<bool> OpenProWebStoreAsync()
        => OpenMembershipWebsiteAsync(Entitlement.MembershipWebsiteDestination.ComparePlans);


    public void NotifyProWebStoreWindowActive(bool active)
    {
        if (active)
        {
            _webStoreReturn.MarkWindowActivated();
            return;
        }
        _webStoreReturn.MarkWindowDeactivated();
    }


    /// <summary>
    /// Bounded reconciliation for the website return. Syncs entitlements,
    /// refreshes the account profile and membership summary, then decides
    /// whether the return stays pending. Every network wait uses the lifetime
    /// CTS linked to a 15-second deadline; each step re-checks that the
    /// attempt still owns the return. Attempts are drained until none remain.
    /// </summary>
    public async Task ReconcileWebStoreReturnAsync()
    {
        if (Volatile.Read(ref _disposeStarted) != 0) return;

        // Attempts are drained in a loop, so a return marked pending while one attempt runs gets
        // its own pass.
        while (_webStoreReturn.TryBegin(out var attempt))
        {
            bool keepPending = false;
            // The 15-second deadline is linked to the lifetime token. Cancelling the web store
            // lifetime also aborts every network wait in this attempt.
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(_webStoreLifetime.Token);
            deadline.CancelAfter(TimeSpan.FromSeconds(15));
            try
            {
                // Ownership is re-checked after every await. A `continue` still runs the finally
                // block, so a superseded attempt is completed with keepPending false.
                if (!IsCurrentWebStoreReturn(attempt, attempt.Owner))
                    continue;

                bool synced = await SyncEntitlementsAsync(deadline.Token);
                if (!IsCurrentWebStoreReturn(attempt, attempt.Owner))
                    continue;
                await RefreshAccountProfileAsync(deadline.Token);
                if (!IsCurrentWebStoreReturn(attempt, attempt.Owner))
                    continue;
                await GetMembershipSummaryAsync(deadline.Token);
                if (!IsCurrentWebStoreReturn(attempt, attempt.Owner))
                    continue;

                // Whether the return stays pending is decided from the sync result and the Pro
                // state and expiry captured at launch, compared with the state after the refresh.
                keepPending = WebStoreReturnPolicy.ShouldKeepPending(
                    synced, attempt.Owner.HadPro, attempt.Owner.ValidUntil, HasProMembership, ProMembershipValidUntil);
                ShowToast(L10n.L(synced ? "account/membership/synced" : "pro/web_store_pending"));
            }
            catch (Exception ex)
            {
                // Only an attempt that still owns the return keeps it pending.
                keepPending = IsCurrentWebStoreReturn(attempt, attempt.Owner);
                Logger.Log("Account", "Website return verification deferred: " + ex.GetType().Name);
                if (IsCurrentWebStoreReturn(attempt, attempt.Owner))
                    ShowToast(L10n.L("pro/web_store_pending"));
            }
            finally
            {
                // Every attempt that started is completed exactly once, including skipped, failed
                // and cancelled ones, so TryBegin can hand out the next one.
                _webStoreReturn.Complete(attempt, keepPending);
            }
        }
    }


    // Cancels the pending return and the reconcile timer.
    private void CancelWebStoreReturn()
    {
        _webStoreReturn.CancelAll();
        _webStoreLifetime.Cancel();
    }

}
