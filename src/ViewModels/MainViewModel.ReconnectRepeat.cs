/*
 * Runs a two-stage reconnect ladder for the active video device. The public entry waits on
 * `_captureTransitionGate` and drops the request if the selection intent or device session changed
 * while it waited. The core then starts a new device session, shows the disconnect surface for
 * capture cards, and runs stage 1: an explicit start or the capture service's soft
 * `ReconnectAsync`. If stage 1 leaves no capture, or frames do not flow, it escalates to stage 2.
 * Stage 2 is a hard reset whose failure paths ask for a controlled process restart. Only after
 * video is verified are audio rebuilt, audio readiness checked and a single ready session
 * published. Helpers wait for a rescanned capture card by identity, find a uniquely matching
 * reattached card, and check recovery after a reassign, escalating into the same ladder.
 */
using SelvoNor.Services;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using SelvoNor.Native;
using SelvoNor.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Audio;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Stage 2 of the reconnect ladder: tear down, full hard reset, then VERIFY
        /// frames flow before declaring success. If still stalled, escalate to a
        /// process restart so a fresh process can recover any cumulative state that
        /// the hard reset couldn't clear.
        /// </summary>
        private async Task<bool> ForceHardReconnectAndVerifyAsync(CaptureDevice device, string context)
        {
            // Volatile.Read gives a current view of the disposal flag, which other code sets.
            // Returning here, before any teardown, keeps a disposing view model from starting
            // pipeline or reset work.
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled", $"context='{context}' reason=disposed");
                return false;
            }

            PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-begin",
                $"context='{context}' name='{device.Name}'");
            try
            {
                // TrySoftReconnectCoreAsync has already published the disconnect boundary.
                // Do not publish it a second time here.
                await TeardownAudioPipelineAsync();
                // Audio teardown is awaited first, so the hard reset never runs while the old
                // audio graph is still in place. The disconnect surface is already visible from
                // stage 1.
                await _captureService.ForceHardReconnectAsync(0L, null, device);

                // The hard reset can take a long time, so disposal is checked again. Without this
                // check, a view model that began disposing during the reset would go on to verify
                // frames and could request a process restart.
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                        $"context='{context}' reason=disposed-after-reset");
                    return false;
                }

                Logger.Log("VM",
                    $"TrySoftReconnectAsync: ForceHardReconnectAsync returned " +
                    $"(capturing={_captureService.IsCapturing}) context='{context}'");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-done",
                    $"context='{context}' isCapturing={_captureService.IsCapturing}");

                // A reset that returns without an active capture has no further in-process step.
                // The ladder goes straight to a process restart and reports failure.
                if (!_captureService.IsCapturing)
                {
                    Logger.Log("VM",
                        $"TrySoftReconnectAsync: hard reset returned without an active capture " +
                        $"context='{context}'");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-failed",
                        $"context='{context}' reason=not-capturing");
                    RequestNativeProcessRestart(
                        "soft-reconnect-hard-reset-not-capturing",
                        device.Name);
                    return false;
                }

                // Hard reset completed and session started — verify frames truly flow
                bool framesFlow = await DidVideoFramesFlowAsync(TimeSpan.FromSeconds(2), requiredMatches: 5);
                // The frame gate just above gets a 2 s window and needs 5 matches, the same
                // thresholds stage 1 uses. Disposal is re-checked after that wait for the same
                // reason as after the reset.
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                        $"context='{context}' reason=disposed-after-frame-gate");
                    return false;
                }
                // When the native preview is occluded, a missing frame count cannot tell a stall
                // from a hidden surface. This path returns false without a restart, and the caller
                // treats it as unverified.
                if (!framesFlow && _captureService.IsNativePreviewOccluded)
                {
                    Logger.Log("VM", "Preview occluded; visual verification deferred without restarting capture");
                    return false;
                }
                // A visible preview with no frames after a hard reset is treated as state the
                // process cannot clear, so the ladder ends in a restart request.
                if (!framesFlow)
                {
                    Logger.Log("VM",
                        $"TrySoftReconnectAsync: frames still stalled after hard reset " +
                        $"context='{context}' → process restart");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-failed",
                        $"context='{context}' reason=frames-stalled");
                    RequestNativeProcessRestart(
                        "soft-reconnect-hard-reset-frames-stalled",
                        device.Name);
                    return false;
                }

                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-verified",
                    $"context='{context}' reason=frames-flowing");
                // This is the only path that returns true. Capture is active after the reset and
                // frame flow passed the gate.
                return true;
            }
            catch (OperationCanceledException ocx)
            {
                // Cancellation and disposal exceptions are treated as a quiet stop. They are
                // logged and traced, but they trigger no restart and no Sentry report.
                Logger.Log("VM",
                    $"TrySoftReconnectAsync stage-2 cancelled context='{context}': {ocx.Message}");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                    $"context='{context}' reason=operation-cancelled");
                return false;
            }
            catch (ObjectDisposedException odx)
            {
                Logger.Log("VM",
                    $"TrySoftReconnectAsync stage-2 disposed context='{context}': {odx.Message}");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                    $"context='{context}' reason=object-disposed");
                return false;
            }
            catch (NativeRestartRequiredException restartEx)
            {
                // An exception raised while disposal is under way is ignored here. This keeps
                // teardown from turning into a process restart request.
                if (Volatile.Read(ref _disposeStarted) != 0) return false;
                Logger.Error("VM", restartEx,
                    $"TrySoftReconnectAsync stage-2 requires process restart context='{context}'");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-restart",
                    $"context='{context}' operation='{restartEx.Operation}'");
                // The exception's Operation is only traced. Any native transition that demands a
                // restart is escalated the same way, whatever the operation.
                RequestNativeProcessRestart(
                    "soft-reconnect-hard-reset-native-transition",
                    device.Name);
                return false;
            }
            catch (Exception ex)
            {
                if (Volatile.Read(ref _disposeStarted) != 0) return false;
                Logger.Error("VM", ex,
                    $"TrySoftReconnectAsync stage-2 hard reset context='{context}'");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-failed",
                    $"context='{context}' ex={ex.GetType().Name}");
                // The Sentry call is wrapped so that a reporting failure cannot stop the restart
                // request that follows.
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                RequestNativeProcessRestart(
                    "soft-reconnect-hard-reset-failed",
                    device.Name);
                return false;
            }
        }

        public async Task<bool> TrySoftReconnectAsync()
        {
            // This parameterless entry reconnects the current selection with no forced explicit
            // start. It does not allow an audio-reboot process restart, so audio problems end in a
            // toast rather than a restart.
            return await TrySoftReconnectAsync(null, forceExplicitStart: false, allowAudioRebootProcessRestart: false);
        }

        /// <summary>
        /// Polls until the device watcher has finished a refresh newer than
        /// minimumRefreshGeneration and a matching capture card is enumerated. It returns null
        /// after ManualRescanEnumerationMaxAttempts polls. For example, with a 100 ms poll, a match
        /// on attempt 3 is traced as elapsedMs=300.
        /// </summary>
        private async Task<CaptureDevice?> WaitForRescanCaptureCardAsync(
            CaptureDevice? selectedBeforeRefresh,
            long minimumRefreshGeneration)
        {
            // An identity is only taken when the prior selection was a capture card. For any other
            // selection, the lookup relies only on the remembered-card match below.
            var selectedIdentity = selectedBeforeRefresh?.IsCaptureCard == true
                ? (CaptureDeviceIdentity?)ToCaptureDeviceIdentity(selectedBeforeRefresh)
                : null;

            for (int attempt = 1; attempt <= ManualRescanEnumerationMaxAttempts; attempt++)
            {
                // The delay comes before the first check, so even an already-updated list costs
                // one poll interval.
                await System.Threading.Tasks.Task.Delay(ManualRescanEnumerationPoll);

                // A generation not greater than the recorded one means VideoDevices may still be
                // the pre-refresh list. That poll is skipped, and the waiting trace is written
                // only on the first attempt to avoid one trace per poll.
                if (_deviceWatcher.RefreshGeneration <= minimumRefreshGeneration)
                {
                    if (attempt == 1)
                    {
                        PnpTrace.Event(
                            "VM",
                            "RescanDevicesAsync.waiting-for-sync",
                            $"before={minimumRefreshGeneration}");
                    }
                    continue;
                }

                var connectedCaptureCards = VideoDevices
                    .Where(device => device.IsCaptureCard)
                    .ToList();
                CaptureDevice? replacement = null;
                // An exact identity match to the card selected before the refresh wins. The
                // remembered capture card is the fallback when no identity exists or none matches.
                if (selectedIdentity is not null)
                {
                    replacement = connectedCaptureCards.FirstOrDefault(device =>
                        CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                            selectedIdentity.Value,
                            ToCaptureDeviceIdentity(device)));
                }
                replacement ??= connectedCaptureCards.FirstOrDefault(MatchesRememberedCaptureCard);

                if (replacement is not null)
                {
                    PnpTrace.Event(
                        "VM",
                        "RescanDevicesAsync.enumeration-ready",
                        $"attempt={attempt} elapsedMs={attempt * (int)ManualRescanEnumerationPoll.TotalMilliseconds} " +
                        $"name='{replacement.Name}' directShow={!string.IsNullOrEmpty(replacement.DevicePath)}");
                    Logger.Log("VM",
                        $"RescanDevices enumeration settled after {attempt} poll(s): '{replacement.Name}'");
                    return replacement;
                }
            }

            // The logged timeout is attempts × poll interval. It does not include the time spent
            // evaluating each poll, so actual elapsed time can be longer.
            PnpTrace.Event(
                "VM",
                "RescanDevicesAsync.enumeration-timeout",
                $"attempts={ManualRescanEnumerationMaxAttempts} " +
                $"timeoutMs={ManualRescanEnumerationMaxAttempts * (int)ManualRescanEnumerationPoll.TotalMilliseconds} " +
                $"videoCount={VideoDevices.Count}");
            Logger.Log("VM",
                $"RescanDevices enumeration timed out after " +
                $"{ManualRescanEnumerationMaxAttempts * (int)ManualRescanEnumerationPoll.TotalMilliseconds}ms " +
                "without an identity-matched capture card");
            return null;
        }

        private CaptureDevice? FindStreamingReattachedCard(string? streamingName)
        {
            var activeIdentity = _captureService.CurrentDeviceIdentity;
            // Without an identity from the capture service there is nothing stable to match, so
            // the frozen streaming name alone is never used.
            if (string.IsNullOrWhiteSpace(activeIdentity))
            {
                return null;
            }

            // A same-process reattach restores the full stable identity. The frozen
            // name is only a cross-process restart fallback; matching by name alone
            // would incorrectly merge two cards from the same manufacturer.
            var expectedIdentity = new CaptureDeviceIdentity(
                streamingName,
                true,
                activeIdentity,
                null,
                activeIdentity);
            // Only capture cards that the identity policy considers the same device as the
            // expected identity are kept.
            var candidates = VideoDevices
                .Where(device => device.IsCaptureCard &&
                    CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                        expectedIdentity,
                        ToCaptureDeviceIdentity(device)))
                .ToList();
            // A match is accepted only when it is unique. Zero or several candidates return null
            // rather than picking one of two similar cards.
            return candidates.Count == 1 ? candidates[0] : null;
        }


        /// <summary>
        /// Force a soft reconnect of the CURRENT device (or the given one). The request
        /// is queued behind the capture transition gate and dropped when the selection
        /// intent or the device session changed while it was waiting.
        /// </summary>
        private async Task<bool> TrySoftReconnectAsync(
            CaptureDevice? explicitDevice,
            bool forceExplicitStart,
            bool allowAudioRebootProcessRestart = false,
            bool deferOverlayClear = false)
        {
            // The device, session generation, device key and selection intent are snapshotted
            // before waiting on the gate. This lets a request queued behind another transition
            // detect that the world moved on.
            var triggerDevice = explicitDevice ?? SelectedVideoDevice;
            var triggerGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var triggerKey = _deviceSessionCoordinator.CurrentDeviceKey;
            var triggerIntent = _captureSelectionIntentGate.CurrentGeneration;
            // The gate serializes capture transitions. The finally block releases it on every
            // return and exception, including the early drops below.
            await _captureTransitionGate.WaitAsync();
            try
            {
                // A newer selection-intent generation means the user's selection changed while
                // this request waited, so the stale reconnect is dropped.
                if (triggerIntent != _captureSelectionIntentGate.CurrentGeneration)
                {
                    return false;
                }
                // This drops the request if the device session coordinator moved to a different
                // generation or key while the request was queued.
                if (!ContinueCurrentDeviceSession(
                    triggerGeneration,
                    triggerKey,
                    "queued-soft-reconnect"))
                {
                    return false;
                }
                // The device passed on is the one captured before the wait, not whatever is
                // selected now.
                return await TrySoftReconnectCoreAsync(
                    triggerDevice,
                    forceExplicitStart,
                    allowAudioRebootProcessRestart,
                    deferOverlayClear);
            }
            finally
            {
                _captureTransitionGate.Release();
            }
        }

        /// <summary>
        /// This is the body of the ladder, run from the queued wrapper while the transition gate is
        /// held. It returns true only when video frames, and audio for capture cards, are verified
        /// and the ready publication succeeded or was deferred.
        /// </summary>
        private async Task<bool> TrySoftReconnectCoreAsync(
            CaptureDevice? explicitDevice = null,
            bool forceExplicitStart = false,
            bool allowAudioRebootProcessRestart = false,
            bool deferOverlayClear = false)
        {
            // When the phone source owns capture, no physical reconnect is attempted.
            if (TrySkipPhysicalReconnectForPhoneSourceOwner("TrySoftReconnectCoreAsync"))
            {
                return false;
            }
            // The publication intent is fixed now with the current selection-intent generation.
            // The final ready publication is then tied to the intent that existed when recovery
            // began.
            var publicationIntent = CaptureSelectionPublicationIntent.Automatic(
                _captureSelectionIntentGate.CurrentGeneration);
            var device = explicitDevice ?? SelectedVideoDevice;
            // A caller-supplied device or a forced start sends stage 1 down the explicit start
            // path instead of the service's soft reconnect.
            var reboundFromMissingSelection = explicitDevice != null || forceExplicitStart;
            if (device == null)
            {
                // With no selection, the remembered capture card is restored as the recovery
                // selection. If none is enumerated, device stays null and the method exits at the
                // no-device check.
                var rememberedCaptureCard = VideoDevices.FirstOrDefault(MatchesRememberedCaptureCard);
                if (rememberedCaptureCard is not null)
                {
                    SetRecoverySelectedVideoDevice(
                        rememberedCaptureCard,
                        "soft-reconnect-null-selection");
                    device = rememberedCaptureCard;
                    // A null/stale UI selection must never resume the previous device's
                    // defunct 4 K profile. Reattach through the normal start path so
                    // every restored card gets its own capability/resolution upgrade.
                    reboundFromMissingSelection = true;
                }
            }

            // When Windows audio needs a reboot, nothing in-process can recover. The method either
            // requests a controlled process restart, when allowed, or shows guidance, and returns
            // false either way. This check runs before the null-device check, so the guidance
            // appears even with no device.
            if (_captureService.AudioRebootRequired)
            {
                Logger.Log("VM",
                    "TrySoftReconnectAsync: Windows audio requires a restart " +
                    (allowAudioRebootProcessRestart
                        ? "→ requesting controlled process restart"
                        : "→ waiting for explicit/manual OS restart"));
                PnpTrace.Event("VM", "TrySoftReconnectAsync.audio-reboot-required",
                    $"device='{device?.Name ?? "(none)"}' manual={allowAudioRebootProcessRestart}");
                if (allowAudioRebootProcessRestart)
                {
                    RequestNativeProcessRestart(
                        "soft-reconnect-audio-reboot-required",
                        device?.Name);
                }
                else
                {
                    try
                    {
                        // Showing the toast is guarded, so a UI failure is logged instead of
                        // escaping the reconnect.
                        ShowToast("Windows audio requires a system restart before capture audio can recover.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("VM", ex, "show audio reboot guidance");
                    }
                }
                return false;
            }

            if (device == null)
            {
                Logger.Log("VM", "TrySoftReconnectAsync skipped — no capture card is currently enumerated");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.no-device", "reason=no-enumerated-capture-card");
                return false;
            }

            // The studio raw camera is reserved before any session work. On failure the method
            // returns before its try block, and on success the returned owner is released in the
            // finally at the end.
            if (!TryReserveStudioRawCamera(
                device,
                out var studioCameraOwner))
            {
                return false;
            }
            try
            {
            // Skip only when the manual switch owns the committed video device; checked before a
            // new session is begun, which would invalidate the switch's.
            if (_isDeviceSwitching)
            {
                Logger.Log("VM", "TrySoftReconnectAsync: _isDeviceSwitching=true → user-initiated switch already running, skip");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.skipped",
                    "reason='device-switch-in-flight' selected='" + (device?.Name ?? "(null)") + "'");
                return false;
            }

            // Starting a new session makes every later ContinueCurrentDeviceSession check fail
            // once another transition supersedes it. disconnectShown records whether a disconnect
            // surface was published, so the ready event is only published to pair with it.
            var session = BeginDeviceSession(device);
            bool disconnectShown = false;
            PnpTrace.Event("VM", "TrySoftReconnectAsync.enter",
                $"selected='{device?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing} " +
                $"switching={_isDeviceSwitching} switching4k={IsSwitchingTo4k}");

            // Never start a conflicting soft reconnect while format negotiation,
            // Native SDK start/stop, or the 4 K user switch owns the same device.
            if (IsSwitchingTo4k || _captureService.IsNativeStartInProgress)
            {
                // Instead of racing a native or 4K transition on the same device, the ladder hands
                // recovery to a process restart.
                Logger.Log("VM", "TrySoftReconnectAsync: native/4K transition in flight → process restart");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.restart",
                    $"switching4k={IsSwitchingTo4k} nativeStart={_captureService.IsNativeStartInProgress}");
                RequestNativeProcessRestart("soft-reconnect-during-native-transition", device?.Name);
                return false;
            }

            // This capture-card gate is deliberately independent of setup choice.
            // startup video-only and audio-enabled both have to reinitialise audio on
            // reconnect; otherwise an accepted video-only start leaves capture
            // playback/AudioGraph uninitialised although video-only was selected.
            if (device != null && device.IsCaptureCard)
            {
                // Audio session invalidation comes before the disconnect surface, so the old audio
                // session is marked invalid by the time the overlay appears.
                BeginManagedAudioSessionInvalidation(device, "soft-reconnect");
                await PublishDisconnectSurfaceAsync(device.Name, "watchdog");
                disconnectShown = true;
            }

            // The surface publication awaited, so the session is re-checked before teardown
            // starts.
            if (!ContinueCurrentDeviceSession(session, "soft-reconnect-entry"))
            {
                return false;
            }

            // Tear down the old audio graph before capture recreates the encoder,
            // otherwise a reconnect can inherit the same muted source.
            await TeardownAudioPipelineAsync();

            // == STAGE 1: soft reconnect ==
            bool stage1Failed = false;
            try
            {
                // Existing sessions must also accept and activate a capture-card selection.
                // Reconnecting the old inactive device silently discarded the click and can
                // leave the visible toggle pointing at a card that never started.
                if (reboundFromMissingSelection || !_captureService.IsCapturing)
                {
                    Logger.Log("VM", $"TrySoftReconnectAsync: explicit start for '{device.Name}' " +
                               $"(rebound={reboundFromMissingSelection}, capturing={_captureService.IsCapturing})");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-explicit-start",
                        $"name='{device.Name}' rebound={reboundFromMissingSelection}");

                    // A capture-card rebind must restart native ownership, but the source
                    // checkbox that requested recovery must survive that internal handoff.
                    if (_captureService.IsCapturing)
                    {
                        // A running capture is stopped so the explicit start re-acquires native
                        // ownership. The session is re-checked after this stop and after format
                        // enumeration, because each await can be superseded.
                        await StopCaptureAsync();
                    }
                    if (!ContinueCurrentDeviceSession(session, "reconnect-explicit-start"))
                    {
                        return false;
                    }

                    // Formats are enumerated with this session's generation and key, so they are
                    // tied to the current session rather than to a later one.
                    await EnumerateAndApplyDeviceFormatsAsync(
                        device,
                        deferSwitchApply: false,
                        session: session.Generation,
                        expectedDeviceKey: session.DeviceKey);
                    if (!ContinueCurrentDeviceSession(session, "reconnect-explicit-start-formats"))
                    {
                        return false;
                    }

                    await StartCaptureWithDeviceAsync(device);
                }
                else
                {
                    Logger.Log("VM", "TrySoftReconnectAsync: invoking CaptureService.ReconnectAsync (stage 1: soft)");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-begin", "");
                    // The soft path keeps the current capture and asks the service to reconnect
                    // within this session's generation and key.
                    await _captureService.ReconnectAsync(
                        session.Generation,
                        session.DeviceKey,
                        true);
                }
                Logger.Log("VM",
                    $"TrySoftReconnectAsync: ReconnectAsync returned (capturing={_captureService.IsCapturing})");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-done",
                    $"isCapturing={_captureService.IsCapturing}");

                // Capture not active after stage 1 is recorded as failure, and the stage 2 branch
                // below picks it up.
                if (!_captureService.IsCapturing)
                {
                    stage1Failed = true;
                    Logger.Log("VM",
                        "TrySoftReconnectAsync: stage-1 returned without an active capture → " +
                        "hard reset required");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-failed",
                        "reason=not-capturing");
                }
            }
            catch (NativeRestartRequiredException restartEx)
            {
                // A native transition that requires a restart ends the ladder here. Stage 2 is not
                // attempted.
                Logger.Error("VM", restartEx,
                    "TrySoftReconnectAsync requires process restart");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.restart",
                    $"operation='{restartEx.Operation}'");
                RequestNativeProcessRestart(
                    "soft-reconnect-native-transition",
                    device?.Name);
                return false;
            }
            catch (Exception ex)
            {
                // Any other stage 1 exception is not final. It is reported, marked as a failure
                // and falls through to the hard reset.
                Logger.Error("VM", ex, "TrySoftReconnectAsync");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-failed",
                    $"ex={ex.GetType().Name}");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                stage1Failed = true;
            }
            // Stage 1 awaited service calls, so the session is checked before escalating; a
            // superseded session must not hard-reset the device.
            if (!ContinueCurrentDeviceSession(session, "soft-reconnect-stage1"))
            {
                return false;
            }

            // == STAGE 2 (escalation): hard reset ==
            // Trigger when EITHER:
            //   a) Stage-1 failed or IsCapturing is still false after the call, OR
            //   b) Stage-1 established capture BUT frames do not flow.
            // Success is only reported after frame flow has been verified.
            bool recoveryVerified = false;
            // Either stage 1 failed outright or capture is still inactive. Both skip frame checks
            // and go straight to the hard reset.
            if (stage1Failed || !_captureService.IsCapturing)
            {
                Logger.Log("VM",
                    "TrySoftReconnectAsync: stage-1 did not establish capture → " +
                    "escalating to STAGE 2: ForceHardReconnectAsync");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-escalate",
                    "reason=stage1-failed");
                recoveryVerified = await ForceHardReconnectAndVerifyAsync(device, "stage1-failed");
            }
            else
            {
                bool framesFlowing;
                try
                {
                    // An exception in frame verification counts as stalled frames, which leads to
                    // escalation rather than aborting recovery.
                    framesFlowing = await DidVideoFramesFlowAsync(TimeSpan.FromSeconds(2), requiredMatches: 5);
                }
                catch (Exception ex)
                {
                    Logger.Error("VM", ex, "TrySoftReconnectAsync stage-1 frame verification failed");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-failed",
                        $"reason=frame-verification-exception ex={ex.GetType().Name}");
                    framesFlowing = false;
                }
                if (!ContinueCurrentDeviceSession(session, "soft-reconnect-verify"))
                {
                    return false;
                }

                // An occluded preview defers verification. The method returns false without a hard
                // reset, because the frame count cannot be trusted.
                if (!framesFlowing && _captureService.IsNativePreviewOccluded)
                {
                    Logger.Log("VM", "Preview occluded; soft recovery visual verification deferred");
                    return false;
                }

                if (framesFlowing)
                {
                    Logger.Log("VM",
                        "TrySoftReconnectAsync: frames flowing steadily after soft reconnect");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-verified",
                        "frames-flowing");
                    recoveryVerified = true;
                }
                else
                {
                    Logger.Log("VM",
                        "★ TrySoftReconnectAsync: frames stalled after soft reconnect → " +
                        "escalating to STAGE 2: ForceHardReconnectAsync");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-escalate",
                        "reason=frames-stalled");
                    // The toast is wrapped so a UI failure cannot stop the hard reset.
                    try { ShowToast(SelvoNor.Helpers.L10n.L("toast/hard_reset_triggered")); } catch (Exception ex) { Logger.Error("VM", ex, "ShowToast hard_reset_triggered"); }
                    recoveryVerified = await ForceHardReconnectAndVerifyAsync(device, "stage1-frames-stalled");
                }
            }
            // Stage 2 can run for a long time, so the session is checked once more before any
            // result is published.
            if (!ContinueCurrentDeviceSession(session, "soft-reconnect-result"))
            {
                return false;
            }

            // Do not publish recovery success unless the restored
            // frames pass the same capability gate used before startup. An
            // unverified 4K card must remain visibly disconnected/failed rather
            // than being reported as a usable healthy substrate.
            if (!recoveryVerified)
            {
                // Unverified recovery leaves the disconnect surface in place. No audio setup or
                // ready publication follows.
                PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                    "isCapturing=false recovery-verified=false");
                return false;
            }

            // An audio setup failure is logged but does not end recovery here. The readiness check
            // below decides the outcome.
            if (_captureService.IsCapturing && device != null)
            {
                try
                {
                    await SetupCaptureCardAudioPipelineAsync(
                        device,
                        source: "SoftReconnect");
                }
                catch (Exception ex)
                {
                    Logger.Error("VM", ex, "SetupCaptureCardAudioPipeline after soft reconnect");
                }
            }

            if (device.IsCaptureCard)
            {
                // The baseline is taken after setup returns and handed to the readiness wait. That
                // wait gets 2 s to show the pipeline became ready relative to it.
                var audioBaseline = CaptureAudioReadinessBaseline();
                var audioReady = await DidAudioPipelineBecomeReadyAsync(
                    audioBaseline,
                    source: "soft-reconnect",
                    timeout: TimeSpan.FromSeconds(2));
                if (!ContinueCurrentDeviceSession(session, "soft-reconnect-audio"))
                {
                    return false;
                }
                // Audio that is not ready fails the whole reconnect even though video recovered.
                // Because no ready event is published, the disconnect overlay stays up unless a
                // process restart is allowed.
                if (!audioReady)
                {
                    Logger.Log("VM",
                        "TrySoftReconnectAsync: video recovered but audio readiness " +
                        (allowAudioRebootProcessRestart
                            ? "failed → requesting controlled process restart"
                            : "failed → keeping disconnect overlay"));
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.audio-not-ready",
                        $"manual={allowAudioRebootProcessRestart} device='{device.Name}'");
                    if (allowAudioRebootProcessRestart)
                    {
                        RequestNativeProcessRestart(
                            "soft-reconnect-audio-readiness-failed",
                            device.Name);
                    }
                    else
                    {
                        try
                        {
                            // This guidance toast is guarded like the earlier one, so a UI failure
                            // is only logged.
                            ShowToast("Capture audio is not ready. Please click Refresh to retry.");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("VM", ex, "show audio readiness guidance");
                        }
                    }
                    return false;
                }
            }

            // The active session snapshot must still target the recovered device. If another path
            // changed the session, success is not claimed.
            var recoverySnapshot = CaptureActiveSessionSnapshot();
            if (!SessionTargetsDevice(recoverySnapshot, device))
            {
                PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                    "recovery-verified=true session-current=false");
                return false;
            }

            // Publish exactly one READY event for the recovered card.
            if (disconnectShown && recoveryVerified && !deferOverlayClear)
            {
                // Ready is published only to pair with a disconnect surface this call showed, and
                // only when the caller has not deferred clearing the overlay. A failed publication
                // turns the whole reconnect into a failure.
                if (!await PublishValidatedCaptureSessionAsync(
                    recoverySnapshot,
                    "watchdog",
                    publicationIntent))
                {
                    return false;
                }
            }

            PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                $"isCapturing={_captureService.IsCapturing}");
            // Success means video is verified, audio readiness passed for capture cards, and the
            // session still targets the device.
            return true;
            }
            finally
            {
                // The camera reservation is released on every path after it was taken. The
                // null-conditional covers a successful reservation that returned no owner.
                studioCameraOwner?.Dispose();
            }
        }

        /// <summary>
        /// After UI reassign / tier switch, give the framework ~15 s to settle.
        /// Verify frames flow; otherwise escalate into the explicit reconnect
        /// ladder.
        ///
        /// Re-entrancy guard: between the polling loop exit and the frame-flow
        /// check, IsCapturing may be transiently false while a teardown is in
        /// flight. The watchdog could otherwise observe that gap and call
        /// TrySoftReconnectAsync in parallel with this routine.
        /// </summary>
        private async Task VerifyRecoveryAndEscalateAsync(CaptureDevice target)
        {
            // User-initiated 4K tier switch is still running. Do not escalate to
            // TrySoftReconnectAsync; the switch finishes and re-verifies on its own.
            if (IsSwitchingTo4k)
            {
                // Escalating while a 4K switch runs would conflict with the switch, which verifies
                // itself.
                Logger.Log("VM",
                    "VerifyRecoveryAndEscalateAsync: 4K tier switch in flight → skip recovery for '" + target.Name + "'");
                PnpTrace.Event("VM", "recovery.verify.skipped",
                    "reason='4k-switch-in-flight'");
                return;
            }

            // Coalesce overlapping escalations. Without this gate two callers
            // could run TrySoftReconnectAsync at nearly the same time.
            if (_recoveryInProgress)
            {
                Logger.Log("VM",
                    "VerifyRecoveryAndEscalateAsync: already running, skip (target='" + target.Name + "')");
                return;
            }
            // The flag is set before the first await and cleared in the finally. Overlapping calls
            // during that span return immediately.
            _recoveryInProgress = true;
            try
            {
                // Capture-card bring-up (graph build, USB audio activate) may take longer
                // than 5s right after a manual reconnect — extend the grace window.
                int waited = 0;
                // Polls every 200 ms for up to 15000 ms, which is at most 75 polls. waited counts
                // the delays and not real time. Because of ConfigureAwait(false), later code may
                // resume on a thread-pool thread.
                while (!_captureService.IsCapturing && waited < 15000)
                {
                    await Task.Delay(200).ConfigureAwait(false);
                    waited += 200;
                }

                if (!_captureService.IsCapturing)
                {
                    // A 4K switch that began during the wait now owns the device, so recovery is
                    // abandoned.
                    if (IsSwitchingTo4k)
                    {
                        Logger.Log("VM",
                            "VerifyRecoveryAndEscalateAsync: 4K tier switch began while waiting → abandon recovery");
                        PnpTrace.Event("VM", "recovery.verify.skipped",
                            "reason='4k-switch-started-during-wait'");
                        return;
                    }
                    Logger.Log("VM",
                        $"★ VerifyRecoveryAndEscalateAsync: IsCapturing still false after " +
                        $"15000ms → escalating to TrySoftReconnectAsync");
                    PnpTrace.Event("VM", "recovery.verify.timeout-escalate",
                        $"name='{target.Name}' waited={waited}ms");
                    // A timeout with no capture goes to the parameterless reconnect, which queues
                    // on the transition gate like any other request.
                    try { ShowToast(SelvoNor.Helpers.L10n.L("toast/hard_reset_triggered")); } catch (Exception ex) { Logger.Error("VM", ex, "ShowToast hard_reset_triggered (verify timeout)"); }
                    await TrySoftReconnectAsync();
                    return;
                }

                Logger.Log("VM",
                    $"VerifyRecoveryAndEscalateAsync: IsCapturing=true after {waited}ms, checking frame flow...");

                // This check is lighter than the ladder's own gate: a 1 s window and 3 matches,
                // against 2 s and 5.
                bool framesFlow = await DidVideoFramesFlowAsync(TimeSpan.FromSeconds(1), requiredMatches: 3);
                // Re-check: a 4K tier switch may have started during the window.
                if (IsSwitchingTo4k)
                {
                    Logger.Log("VM",
                        "VerifyRecoveryAndEscalateAsync: 4K tier switch began during frame check → abandon recovery");
                    PnpTrace.Event("VM", "recovery.verify.skipped",
                        "reason='4k-switch-started-during-check'");
                    return;
                }
                // Frames flowing means the reassign recovered, and no reconnect is started.
                if (framesFlow)
                {
                    Logger.Log("VM",
                        $"VerifyRecoveryAndEscalateAsync: frames flowing for '{target.Name}' — recovery healthy (waited {waited}ms)");
                    PnpTrace.Event("VM", "recovery.verify.ok",
                        $"name='{target.Name}' waited={waited}ms");
                    return;
                }

                // An occluded preview cannot be judged, so no reconnect is started.
                if (_captureService.IsNativePreviewOccluded)
                {
                    Logger.Log("VM", "Preview occluded; reassign visual verification deferred without reconnect");
                    return;
                }

                Logger.Log("VM",
                    "★ VerifyRecoveryAndEscalateAsync: frames stalled after reassign to '" +
                    target.Name + "' → TrySoftReconnectAsync");
                PnpTrace.Event("VM", "recovery.stage2-escalate",
                    $"name='{target.Name}' waited={waited}ms");
                try { ShowToast(SelvoNor.Helpers.L10n.L("toast/hard_reset_triggered")); } catch (Exception ex) { Logger.Error("VM", ex, "ShowToast hard_reset_triggered (verify)"); }
                // Stalled frames with a visible preview go through the full reconnect ladder.
                await TrySoftReconnectAsync();
            }
            catch (NativeRestartRequiredException restartEx)
            {
                // A native transition requiring a restart is escalated directly to a process
                // restart.
                Logger.Error("VM", restartEx,
                    "VerifyRecoveryAndEscalateAsync requires process restart");
                PnpTrace.Event("VM", "recovery.verify.restart",
                    $"operation='{restartEx.Operation}' device='{target.Name}'");
                RequestNativeProcessRestart(
                    "verify-recovery-native-transition",
                    target.Name);
            }
            catch (Exception ex)
            {
                // Other failures are logged and reported only. No further recovery is attempted.
                Logger.Error("VM", ex, "VerifyRecoveryAndEscalateAsync");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
            finally
            {
                // Clearing the flag in finally lets the next escalation run after any return or
                // exception.
                _recoveryInProgress = false;
            }
        }

    }
}
