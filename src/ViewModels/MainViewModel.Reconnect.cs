/*
 * Recovers a capture device after a stall or disconnect, then verifies that video frames, and on
 * capture cards audio, are flowing again before reporting success. TrySoftReconnectCoreAsync runs
 * a set of guards, shows the disconnect surface for capture cards and tears down audio. It then
 * runs stage 1, either a full stop, format enumeration and start, or a soft ReconnectAsync, and
 * escalates to the stage-2 hard reset in ForceHardReconnectAndVerifyAsync when capture or frames
 * do not come back. After each await, the code reads the shared _disposeStarted flag and returns
 * false once disposal has begun. The rest of the file holds resolution and status text,
 * entitlement sync and the highlight-detection demand wiring.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Interop;
using SelvoNor.Helpers;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.UI.Dispatching;
using CommunityToolkit.Mvvm.Input;
using Sentry;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using WindowsMembershipTier = SelvoNor.CoreLogic.WindowsMembershipTier;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Polls for evidence that audio flowed after the baseline through one of three paths: the
        /// native render-write counter, managed data callbacks or MF callbacks. It returns true on
        /// the first sample that shows any of them, and false when the window ends or disposal
        /// starts. The source level is never required, so a silent source that still produces
        /// callbacks counts as ready.
        /// </summary>
        private async Task<bool> DidAudioPipelineBecomeReadyAsync(
            AudioReadinessBaseline baseline,
            string context,
            TimeSpan window)
        {
            // With audio off, passthrough off or either mute flag set, no callbacks are expected,
            // so the gate passes at once instead of failing the recovery.
            if (!IsAudioEnabled || !IsAudioPassthroughEnabled || IsAudioMuted || _audioService.IsMuted)
            {
                PnpTrace.Event("VM", "audio-recovery.verified", $"context='{context}' reason=disabled-or-muted");
                return true;
            }

            const int minimumSamples = 2;
            var sampleInterval = TimeSpan.FromMilliseconds(200);
            // The sample count is the window divided by the 200 ms interval, with a floor of 2. A
            // 2 s window gives 10 samples. A 300 ms window gives 1, which is raised to 2, so at
            // least about 400 ms is always waited.
            int sampleCount = Math.Max(minimumSamples, (int)(window.TotalMilliseconds / sampleInterval.TotalMilliseconds));
            for (int sampleIndex = 0; sampleIndex < sampleCount; sampleIndex++)
            {
                // The delay comes before the first read, so even sample 0 reflects time since the
                // baseline. With ConfigureAwait(false), the code after this may resume on a
                // thread-pool thread instead of the captured context.
                await Task.Delay(sampleInterval).ConfigureAwait(false);
                // Disposal returns false rather than true, so callers stop the recovery instead of
                // treating the audio as verified.
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    return false;
                }

                // This starts at the baseline value, so when native telemetry is unavailable or
                // the poll throws, the logged native delta is 0 and nativeAdvanced stays false.
                long nativeRenderWrites = baseline.NativeRenderWrites;
                bool nativeAdvanced = false;
                if (baseline.NativeTelemetryAvailable)
                {
                    try
                    {
                        nativeRenderWrites = CaptureCore.cc_get_audio_render_write_count();
                        // The count must be positive and different from the baseline, so a change
                        // in either direction counts. For example, baseline 120 and reading 135
                        // counts as advanced, while a reading of 0 never does.
                        nativeAdvanced = nativeRenderWrites > 0 && nativeRenderWrites != baseline.NativeRenderWrites;
                    }
                    catch (EntryPointNotFoundException) { }
                    catch (DllNotFoundException) { }
                    catch (Exception ex)
                    {
                        Logger.Log("VM", "Audio readiness native counter poll failed: " + ex.Message);
                    }
                }

                long managedCallbacks = _audioService.DataCallbackTotalCount - baseline.ManagedCallbacks;
                // Managed callbacks count only if the service's session generation and the
                // generation of its last callback both still equal the baseline's. Callbacks from
                // an earlier session, or a session replaced during the window, therefore cannot
                // verify readiness.
                bool managedCurrentGeneration = _audioService.ManagedAudioSessionGeneration == baseline.ManagedSessionGeneration
                    && _audioService.LastDataCallbackSessionGeneration == baseline.ManagedSessionGeneration;

                long mfCurrentGeneration = _captureService.AudioSessionGeneration;
                long mfCallbacks = Interlocked.Read(ref _mfAudioSequence) - baseline.MfCallbacks;
                // The MF path applies the same rule: the capture service's audio generation must
                // be unchanged, and the generation last observed by the MF callback must match it.
                bool mfCurrentCallback = mfCurrentGeneration == baseline.MfSessionGeneration
                    && Volatile.Read(ref _mfAudioObservedSessionGeneration) == mfCurrentGeneration;

                // Any single path passing is enough. Each sample is judged afresh, with deltas
                // always measured from the baseline rather than from the previous sample.
                if (nativeAdvanced || (managedCallbacks > 0 && managedCurrentGeneration)
                    || (mfCallbacks > 0 && mfCurrentCallback))
                {
                    Logger.Log("VM",
                        $"Audio readiness verified context='{context}' " +
                        $"nativeWritesDelta={nativeRenderWrites - baseline.NativeRenderWrites} " +
                        $"managedCallbacksDelta={managedCallbacks} mfCallbacksDelta={mfCallbacks} " +
                        $"sourceLevel={_audioService.AudioLevel:F4} (source silence allowed)");
                    PnpTrace.Event("VM", "audio-recovery.verified",
                        $"context='{context}' nativeWrites={nativeRenderWrites} " +
                        $"managedCallbacks={managedCallbacks} mfCallbacks={mfCallbacks} " +
                        $"sourceSilenceAllowed={_audioService.AudioLevel <= 0.001f}");
                    return true;
                }
            }

            // The timeout log re-reads the live counters, so its deltas may be a little larger
            // than those seen in the last sample.
            Logger.Log("VM", $"Audio readiness failed context='{context}' " +
                             $"nativeTelemetry={baseline.NativeTelemetryAvailable} " +
                             $"managedCallbacksDelta={_audioService.DataCallbackTotalCount - baseline.ManagedCallbacks} " +
                             $"mfCallbacksDelta={Interlocked.Read(ref _mfAudioSequence) - baseline.MfCallbacks}");
            PnpTrace.Event("VM", "audio-recovery.failed", $"context='{context}' reason=no-render-write-or-callback");
            return false;
        }

        /// <summary>
        /// Stage-2 hard reset. Audio is torn down, the capture service is forced through a hard
        /// reconnect, and frames are checked over 2 s. It returns true only when capture is active
        /// and frames flow. A native process restart is requested when capture is not active,
        /// frames are stalled, NativeRestartRequiredException is thrown or any other exception
        /// escapes. Disposal, cancellation, ObjectDisposedException and an occluded preview return
        /// false without a restart.
        /// </summary>
        private async Task<bool> ForceHardReconnectAndVerifyAsync(CaptureDevice device, string context)
        {
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled", $"context='{context}' reason=disposed");
                return false;
            }
            // Stage 2: hard reset STARTS HERE — after the watchdog's
            // structured diagnosis has already decided that stage 1 failed.
            PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-begin",
                $"context='{context}' name='{device.Name}'");
            try
            {
                // Audio is not rebuilt here. The caller sets it up again only after this method
                // returns true.
                await TeardownAudioPipelineAsync();
                // This passes generation 0 and a null expected key, rather than the device-session
                // values that stage 1 uses.
                await _captureService.ForceHardReconnectAsync(0,
                    expectedDeviceKey: null, device);
                // The hard reset can take long enough for disposal to begin, so the flag is
                // re-read before the result is judged.
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                        $"context='{context}' reason=disposed-after-reset");
                    return false;
                }
                Logger.Log("VM", $"TrySoftReconnectAsync: ForceHardReconnectAsync returned " +
                    $"(capturing={_captureService.IsCapturing}) context='{context}'");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-done",
                    $"context='{context}' isCapturing={_captureService.IsCapturing}");

                if (!_captureService.IsCapturing)
                {
                    Logger.Log("VM", "TrySoftReconnectAsync: hard reset returned without an active " +
                        $"capture context='{context}'");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-failed",
                        $"context='{context}' reason=not-capturing");
                    // Capture that did not start after a hard reset escalates straight to a
                    // process restart, with no further retry.
                    RequestNativeProcessRestart("soft-reconnect-hard-reset-not-capturing",
                        device.Name);
                    return false;
                }
                bool framesVerified = await DidVideoFramesFlowAsync(
                    TimeSpan.FromSeconds(2));
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                        $"context='{context}' reason=disposed-after-frame-gate");
                    return false;
                }
                // A stall cannot be judged while the native preview is occluded, so this returns
                // false without a restart and leaves capture running.
                if (!framesVerified && _captureService.IsNativePreviewOccluded)
                {
                    Logger.Log("VM", "Preview occluded; visual verification deferred without restarting capture");
                    return false;
                }
                if (!framesVerified)
                {
                    Logger.Log("VM", "TrySoftReconnectAsync: frames still stalled after hard reset context='" +
                        context + "' → process restart");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-failed",
                        $"context='{context}' reason=frames-stalled");
                    RequestNativeProcessRestart("soft-reconnect-hard-reset-frames-stalled",
                        device.Name);
                    return false;
                }
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-verified",
                    $"context='{context}' reason=frames-flowing");
                return true;
            }
            catch (OperationCanceledException ex)
            {
                Logger.Log("VM", $"TrySoftReconnectAsync stage-2 cancelled context='{context}': {ex.Message}");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                    $"context='{context}' reason=operation-cancelled");
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Log("VM", $"TrySoftReconnectAsync stage-2 disposed context='{context}': {ex.Message}");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-cancelled",
                    $"context='{context}' reason=object-disposed");
                return false;
            }
            catch (SelvoNor.CoreLogic.NativeRestartRequiredException ex)
            {
                // Once disposal has begun, a restart request is skipped even though the reset
                // asked for one.
                if (Volatile.Read(ref _disposeStarted) != 0) return false;
                Logger.Error("VM", ex, $"TrySoftReconnectAsync stage-2 requires process restart context='{context}'");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-restart",
                    $"context='{context}' operation='{ex.Operation}'");
                RequestNativeProcessRestart("soft-reconnect-hard-reset-native-transition",
                    device.Name);
                return false;
            }
            catch (Exception ex)
            {
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    return false;
                }
                Logger.Error("VM", ex, $"TrySoftReconnectAsync stage-2 hard reset context='{context}'");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-failed",
                    $"context='{context}' ex={ex.GetType().Name}");
                // Reporting is wrapped so that a Sentry failure cannot escape the catch and skip
                // the restart request below.
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                RequestNativeProcessRestart("soft-reconnect-hard-reset-failed", device.Name);
                return false;
            }
        }

        /// <summary>
        /// Polls up to ManualRescanEnumerationMaxAttempts times, one ManualRescanEnumerationPoll
        /// apart, until the watcher's RefreshGeneration passes the given minimum. It then returns a
        /// capture card that matches the identity selected before the refresh, or else the
        /// remembered card. With, say, a 100 ms poll and 30 attempts, it gives up after about 3000
        /// ms and returns null.
        /// </summary>
        private async Task<CaptureDevice?> WaitForRescanCaptureCardAsync(
            CaptureDevice? selectedBeforeRefresh,
            long minimumRefreshGeneration)
        {
            // An identity is taken only when the earlier selection was a capture card. Otherwise
            // only the remembered-card fallback is used.
            CoreLogic.CaptureDeviceIdentity? selectedIdentity = selectedBeforeRefresh?.IsCaptureCard == true
                ? ToCaptureDeviceIdentity(selectedBeforeRefresh)
                : null;
            // Capture-card-only rescan needs no SetFormat and no foreground
            // settlement delay. Wait on the watcher's enumeration generation,
            // not a video-count snapshot: UVC->HID meeting return can first
            // drop the card and later expose the microphone again, leaving
            // the same video count/identity after disconnection.
            for (int attempt = 1; attempt <= ManualRescanEnumerationMaxAttempts; attempt++)
            {
                // ConfigureAwait(true) keeps the continuation on the captured synchronization
                // context before VideoDevices is read below.
                await Task.Delay(ManualRescanEnumerationPoll).ConfigureAwait(true);
                // A generation at or below the minimum means the list still predates the refresh,
                // so it is not searched. The waiting trace is written only on the first attempt,
                // not on every poll.
                if (_deviceWatcher.RefreshGeneration <= minimumRefreshGeneration)
                {
                    if (attempt == 1)
                    {
                        PnpTrace.Event("VM", "RescanDevicesAsync.waiting-for-sync",
                            $"before={minimumRefreshGeneration}");
                    }
                    continue;
                }

                // Snapshots the capture cards into a list so both searches below see the same
                // entries.
                var cards = VideoDevices.Where(device => device.IsCaptureCard).ToList();
                CaptureDevice? selectedReplacement = null;
                if (selectedIdentity.HasValue)
                {
                    selectedReplacement = cards.FirstOrDefault(device =>
                        CoreLogic.CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                            selectedIdentity.Value,
                            ToCaptureDeviceIdentity(device)));
                }
                // The remembered-card match runs only when there was no prior identity or no card
                // matched it.
                selectedReplacement ??= cards.FirstOrDefault(MatchesRememberedCaptureCard);
                if (selectedReplacement is not null)
                {
                    PnpTrace.Event("VM", "RescanDevicesAsync.enumeration-ready",
                        $"attempt={attempt} elapsedMs={attempt * (int)ManualRescanEnumerationPoll.TotalMilliseconds} " +
                        $"name='{selectedReplacement.Name}' directShow={!string.IsNullOrEmpty(selectedReplacement.DevicePath)}");
                    Logger.Log("VM",
                        $"RescanDevices enumeration settled after {attempt} poll(s): " +
                        $"'{selectedReplacement.Name}'");
                    return selectedReplacement;
                }
            }
            PnpTrace.Event("VM", "RescanDevicesAsync.enumeration-timeout",
                $"attempts={ManualRescanEnumerationMaxAttempts} " +
                $"timeoutMs={ManualRescanEnumerationMaxAttempts * (int)ManualRescanEnumerationPoll.TotalMilliseconds} " +
                $"videoCount={VideoDevices.Count}");
            Logger.Log("VM",
                $"RescanDevices enumeration timed out after {ManualRescanEnumerationMaxAttempts * (int)ManualRescanEnumerationPoll.TotalMilliseconds}ms " +
                "without an identity-matched capture card");
            return null;
        }

        /// <summary>
        /// Returns true only when capture is re-established, frames are verified, and (for capture
        /// cards) audio is ready. The active session must still target the device, and when the
        /// overlay was shown and not deferred, publication must succeed.
        /// allowAudioRebootProcessRestart turns both audio failures into restart requests instead
        /// of toasts. deferOverlayClear leaves publication to the caller.
        /// </summary>
        private async Task<bool> TrySoftReconnectCoreAsync(
            CaptureDevice? explicitDevice = null,
            bool forceExplicitStart = false,
            bool allowAudioRebootProcessRestart = false,
            bool deferOverlayClear = false)
        {
            if (TrySkipPhysicalReconnectForPhoneSourceOwner(
                "TrySoftReconnectCoreAsync",
                clearSleepIndicator: false))
            {
                return false;
            }

            // The publication intent is built before any await, so it carries the selection-intent
            // generation that was current at entry, not at publication time.
            var publicationIntent =
                CoreLogic.CaptureSelectionPublicationIntent.Automatic(
                    _captureSelectionIntentGate.CurrentGeneration);
            var device = explicitDevice ?? SelectedVideoDevice;
            // An explicit device or forceExplicitStart sends stage 1 down the full stop, enumerate
            // and start path instead of the soft ReconnectAsync.
            bool reboundFromMissingSelection = explicitDevice is not null || forceExplicitStart;
            if (device is null)
            {
                // With no selection, the remembered card is adopted as the recovery selection and
                // is then always started explicitly.
                var rememberedCard = VideoDevices.FirstOrDefault(MatchesRememberedCaptureCard);
                if (rememberedCard is not null)
                {
                    SetRecoverySelectedVideoDevice(rememberedCard, "soft-reconnect-null-selection");
                    device = rememberedCard;
                    reboundFromMissingSelection = true;
                }
            }
            // This check runs before the null-device check, so it fires even with no device, which
            // is traced as "(none)". Every branch returns false.
            if (_captureService.AudioRebootRequired)
            {
                Logger.Log("VM", "TrySoftReconnectAsync: Windows audio requires a restart " +
                    (allowAudioRebootProcessRestart
                        ? "→ requesting controlled process restart"
                        : "→ waiting for explicit/manual OS restart"));
                PnpTrace.Event("VM", "TrySoftReconnectAsync.audio-reboot-required",
                    $"device='{device?.Name ?? "(none)"}' manual={allowAudioRebootProcessRestart}");
                if (allowAudioRebootProcessRestart)
                {
                    RequestNativeProcessRestart("soft-reconnect-audio-reboot-required", device?.Name);
                }
                else
                {
                    // The toast is guarded so a UI failure cannot escape the recovery path.
                    try
                    {
                        ShowToast("Windows audio requires a system restart before capture audio can recover.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("VM", ex, "show audio reboot guidance");
                    }
                }
                return false;
            }
            if (device is null)
            {
                Logger.Log("VM", "TrySoftReconnectAsync skipped — no capture card is currently enumerated");
                PnpTrace.Event("VM", "TrySoftReconnectAsync.no-device", "reason=no-enumerated-capture-card");
                return false;
            }

            // A failed reservation returns before any session or overlay work. Once reserved, the
            // owner is disposed in the finally block on every exit.
            if (!TryReserveStudioRawCamera(device, out var studioCameraOwner))
            {
                return false;
            }

            try
            {
                // A user-initiated switch keeps its own session: the check comes before a new one is
                // begun, which would invalidate the switch's.
                if (_isDeviceSwitching)
                {
                    Logger.Log("VM", "TrySoftReconnectAsync: _isDeviceSwitching=true → user-initiated switch already running, skip");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.skipped",
                        "reason='device-switch-in-flight' selected='" + (device?.Name ?? "(null)") + "'");
                    return false;
                }

                // The session's generation and device key are passed to both stage-1 branches.
                var deviceSession = BeginDeviceSession(device);
                bool disconnectShown = false;
                PnpTrace.Event("VM", "TrySoftReconnectAsync.enter", $"selected='{device?.Name ?? "(null)"}' isCapturing={_captureService.IsCapturing} " +
                    $"switching={_isDeviceSwitching} switching4k={IsSwitchingTo4k}");

                // A reconnect is not attempted over a 4K switch or a native start already in
                // flight. A process restart is requested instead.
                if (IsSwitchingTo4k || _captureService.IsNativeStartInProgress)
                {
                    Logger.Log("VM", "TrySoftReconnectAsync: native/4K transition in flight → process restart");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.restart",
                        $"switching4k={IsSwitchingTo4k} nativeStart={_captureService.IsNativeStartInProgress}");
                    RequestNativeProcessRestart("soft-reconnect-during-native-transition", device?.Name);
                    return false;
                }

                // Only capture cards invalidate the managed audio session and show the disconnect
                // surface. disconnectShown then gates publication, so other devices never publish
                // at the end.
                if (device is not null && device.IsCaptureCard)
                {
                    BeginManagedAudioSessionInvalidation(device, "soft-reconnect");
                    await PublishDisconnectSurfaceAsync(device.Name, "watchdog");
                    disconnectShown = true;
                }

                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    return false;
                }

                // Audio is torn down before either stage-1 branch and is rebuilt only after
                // verification further down.
                await TeardownAudioPipelineAsync();
                bool stage1Failed = false;
                try
                {
                    // The explicit order is: stop if capturing, re-apply formats under this
                    // session, then start. Each gap is checked for disposal, so a disposing VM
                    // never starts capture.
                    if (reboundFromMissingSelection || !_captureService.IsCapturing)
                    {
                        Logger.Log("VM", $"TrySoftReconnectAsync: explicit start for '{device.Name}' " +
                            $"(rebound={reboundFromMissingSelection}, capturing={_captureService.IsCapturing})");
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-explicit-start",
                            $"name='{device.Name}' rebound={reboundFromMissingSelection}");
                        if (_captureService.IsCapturing)
                        {
                            await StopCaptureAsync();
                        }
                        if (Volatile.Read(ref _disposeStarted) != 0)
                        {
                            return false;
                        }
                        await EnumerateAndApplyDeviceFormatsAsync(
                            device,
                            allowPlannedClaim: false,
                            sessionGeneration: deviceSession.Generation,
                            sessionDeviceKey: deviceSession.DeviceKey);
                        if (Volatile.Read(ref _disposeStarted) != 0)
                        {
                            return false;
                        }
                        await StartCaptureWithDeviceAsync(device);
                    }
                    else
                    {
                        Logger.Log("VM", "TrySoftReconnectAsync: invoking CaptureService.ReconnectAsync (stage 1: soft)");
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-begin", "");
                        // bypassCooldown lets this watchdog-driven soft reconnect run regardless
                        // of the service's cooldown.
                        await _captureService.ReconnectAsync(deviceSession.Generation, deviceSession.DeviceKey, bypassCooldown: true);
                    }
                    Logger.Log("VM", $"TrySoftReconnectAsync: ReconnectAsync returned (capturing={_captureService.IsCapturing})");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-done", $"isCapturing={_captureService.IsCapturing}");
                    // Returning without an exception but also without capture still counts as a
                    // stage-1 failure.
                    if (!_captureService.IsCapturing)
                    {
                        stage1Failed = true;
                        Logger.Log("VM", "TrySoftReconnectAsync: stage-1 returned without an active capture → hard reset required");
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-failed", "reason=not-capturing");
                    }
                }
                catch (CoreLogic.NativeRestartRequiredException ex)
                {
                    Logger.Error("VM", ex, "TrySoftReconnectAsync requires process restart");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.restart", $"operation='{ex.Operation}'");
                    RequestNativeProcessRestart("soft-reconnect-native-transition", device?.Name);
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Error("VM", ex, "TrySoftReconnectAsync");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-failed", $"ex={ex.GetType().Name}");
                    try { Sentry.SentrySdk.CaptureException(ex); } catch { /* reporting must not break recovery */ }
                    stage1Failed = true;
                }

                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.exit", "isCapturing=false cancelled=dispose");
                    return false;
                }

                bool recoveryVerified = false;
                if (stage1Failed || !_captureService.IsCapturing)
                {
                    Logger.Log("VM", "TrySoftReconnectAsync: stage-1 did not establish capture " +
                        "→ escalating to STAGE 2: ForceHardReconnectAsync");
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-escalate",
                        "reason=stage1-failed");
                    recoveryVerified = await ForceHardReconnectAndVerifyAsync(
                        device, "stage1-failed");
                }
                else
                {
                    bool framesFlowing;
                    // An exception from the frame gate is treated as stalled frames, which leads
                    // to the hard reset.
                    try
                    {
                        framesFlowing = await DidVideoFramesFlowAsync(
                            TimeSpan.FromSeconds(2));
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("VM", ex, "TrySoftReconnectAsync stage-1 frame verification failed");
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-failed",
                            $"reason=frame-verification-exception ex={ex.GetType().Name}");
                        framesFlowing = false;
                    }
                    if (Volatile.Read(ref _disposeStarted) != 0)
                    {
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                            "isCapturing=false cancelled=dispose-after-frame-gate");
                        return false;
                    }
                    // With the preview occluded, stalled frames end recovery as unverified,
                    // without escalating to a hard reset.
                    if (!framesFlowing && _captureService.IsNativePreviewOccluded)
                    {
                        Logger.Log("VM", "Preview occluded; soft recovery visual verification deferred");
                        return false;
                    }
                    if (framesFlowing)
                    {
                        Logger.Log("VM", "TrySoftReconnectAsync: frames flowing steadily after soft reconnect");
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.stage1-verified", "frames-flowing");
                        recoveryVerified = true;
                    }
                    else
                    {
                        Logger.Log("VM", "★ TrySoftReconnectAsync: frames stalled after soft reconnect → " +
                            "escalating to STAGE 2: ForceHardReconnectAsync");
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.stage2-escalate", "reason=frames-stalled");
                        // The toast is guarded so a failure to show it cannot stop the escalation.
                        try { ShowToast(L10n.L("toast/hard_reset_triggered")); } catch (Exception ex) { Logger.Error("VM", ex, "ShowToast hard_reset_triggered"); }
                        recoveryVerified = await ForceHardReconnectAndVerifyAsync(
                            device, "stage1-frames-stalled");
                    }
                }

                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                        "isCapturing=false cancelled=dispose-after-stage");
                    return false;
                }

                // Any restart needed by stage 2 has already been requested inside
                // ForceHardReconnectAndVerifyAsync.
                if (!recoveryVerified)
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.exit", "isCapturing=false recovery-verified=false");
                    return false;
                }

                // Re-configure low-latency audio only after any stage-2
                // process restart request has been honored and frames are
                // verified. Do not arm WASAPI with a probing pipeline.
                if (_captureService.IsCapturing && device is not null)
                {
                    // A setup failure is only logged. The audio gate below then decides whether
                    // the recovery counts.
                    try { await SetupCaptureCardAudioPipelineAsync(device, "SoftReconnect", false); } catch (Exception ex) { Logger.Error("VM", ex, "SetupCaptureCardAudioPipeline after soft reconnect"); }
                }
                // The audio gate applies only to capture cards. The baseline is taken after setup,
                // so only callbacks after this point count.
                if (device.IsCaptureCard)
                {
                    var baseline = CaptureAudioReadinessBaseline();
                    bool audioReady = await DidAudioPipelineBecomeReadyAsync(
                        baseline, "soft-reconnect", TimeSpan.FromSeconds(2));
                    if (Volatile.Read(ref _disposeStarted) != 0)
                    {
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                            "isCapturing=false cancelled=dispose-after-audio-gate");
                        return false;
                    }
                    // Returning false here skips publication, so the disconnect overlay stays up
                    // even though video recovered.
                    if (!audioReady)
                    {
                        Logger.Log("VM", "TrySoftReconnectAsync: video recovered but audio readiness " +
                            (allowAudioRebootProcessRestart
                                ? "failed → requesting controlled process restart"
                                : "failed → keeping disconnect overlay"));
                        PnpTrace.Event("VM", "TrySoftReconnectAsync.audio-not-ready",
                            $"manual={allowAudioRebootProcessRestart} device='{device.Name}'");
                        if (allowAudioRebootProcessRestart)
                        {
                            RequestNativeProcessRestart("soft-reconnect-audio-readiness-failed", device.Name);
                        }
                        else
                        {
                            try
                            {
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

                // If the active session no longer targets this device, this recovery is stale and
                // returns false without publishing.
                var verifiedSession = CaptureActiveSessionSnapshot();
                if (!SessionTargetsDevice(verifiedSession, device))
                {
                    PnpTrace.Event("VM", "TrySoftReconnectAsync.exit",
                        "recovery-verified=true session-current=false");
                    return false;
                }

                // Publication runs only when this call showed the overlay and the caller did not
                // defer clearing it. recoveryVerified is always true at this point.
                if (disconnectShown && recoveryVerified && !deferOverlayClear)
                {
                    // A failed publication returns false even though capture is running.
                    if (!await PublishValidatedCaptureSessionAsync(
                        verifiedSession,
                        "watchdog",
                        publicationIntent))
                    {
                        return false;
                    }
                }

                PnpTrace.Event("VM", "TrySoftReconnectAsync.exit", $"isCapturing={_captureService.IsCapturing}");
                return true;
            }
            finally
            {
                // Releases the studio camera reservation on every exit that follows a successful
                // reservation.
                studioCameraOwner?.Dispose();
            }
        }


    /// <summary>Actual captured resolution (e.g. "1280x720"). Empty when not capturing.</summary>
    public string CurrentResolution
    {
        get
        {
            // If either dimension is zero or negative, the text is empty rather than a partial
            // size such as "1280x0".
            if (_captureService.CurrentWidth <= 0 || _captureService.CurrentHeight <= 0) return "";
            return $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}";
        }
    }


    /// <summary>Actual frame dimensions (e.g. "1280x720"). A dash when unknown.</summary>
    public string ActualResolutionText
    {
        get
        {
            // If either dimension is zero or negative, a dash is shown.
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
            // The evidence is read again from the capture service on every get, with nothing
            // cached.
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
            // Only index 0 is read, with no search across the list. An empty list gives an empty
            // string.
            if (AvailableFormats.Count == 0) return "";
            var max = AvailableFormats[0];
            return $"{max.Width}x{max.Height}";
        }
    }


    /// <summary>
    /// Forwards the timer's session text unchanged.
    /// </summary>
    public string GameTimerDisplay => _gameTimer.SessionDisplay;


    /// <summary>
    /// Pro membership entitlement, or the lab override.
    /// </summary>
    public bool HasProMembership => _entitlementStore.IsFeatureUnlocked(
        "membership.pro",
        IsPririliaDevice, runtimeReady: true) || IsDevUnlocked;


    /// <summary>
    /// Latest verified subscription period end, retained as commercial state.
    /// It is never principal offline authorization truth.
    /// </summary>
    public DateTimeOffset? ProMembershipValidUntil => _entitlementStore.CommercialValidUntil("membership.pro");


    /// <summary>
    /// Serializes entitlement refreshes through a gate. Presentation is refreshed only when
    /// OfflineLeaseAfterRefresh reports success, and that same flag is returned.
    /// </summary>
    public async Task<bool> SyncEntitlementsAsync(CancellationToken cancellationToken = default)
    {
        // The wait is outside the try, so a cancelled wait never releases a slot it did not take.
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


    /// <summary>
    /// Prefers DevicePath and falls back to Id when the path is null or empty. A null device yields
    /// null, because both reads use the null-conditional operator.
    /// </summary>
    private static string? CompanionDeviceKey(CaptureDevice device)
        => string.IsNullOrEmpty(device?.DevicePath) ? device?.Id : device!.DevicePath;


    /// <summary>
    /// Refreshes presentation for any property change, whatever the property name.
    /// </summary>
    private void OnEntitlementStoreChanged(object? sender, PropertyChangedEventArgs e)
    {
        RefreshEntitlementPresentation();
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
        // Maps seconds to a picker index: 5 becomes 2, and a value outside the list, such as 4,
        // becomes 0.
        get => HlExtendSeconds switch { 3 => 1, 5 => 2, 8 => 3, 10 => 4, _ => 0 };
        set
        {
            // An index outside 1 to 4 sets 0 seconds. The index change is raised here after the
            // seconds are set.
            HlExtendSeconds = value switch { 1 => 3, 2 => 5, 3 => 8, 4 => 10, _ => 0 };
            OnPropertyChanged(nameof(HlExtendSecondsIndex));
        }
    }


    /// <summary>
    /// Demand needs the service enabled, the setting on, capture active, and either recording or
    /// instant replay running. Visual and OCR demand are each further gated by their own flag, and
    /// they are sent with the current detection-run generation.
    /// </summary>
    private void UpdateHighlightFrameDemand()
    {
        bool demand = _highlightDetection.IsEnabled &&
            IsHighlightDetectionEnabled &&
            IsCapturing &&
            (IsRecording || _instantReplay.IsRunning);
        _captureService.UpdateHighlightFrameDemand(
            _highlightDetection.CurrentDetectionRunGeneration,
            demand && HlVisualEnabled,
            demand && HlOcrEnabled);
    }


    /// <summary>
    /// Demand is recomputed after Stop, so the capture service sees the service's post-stop state.
    /// </summary>
    private void StopHighlightDetectionWork()
    {
        _highlightDetection.Stop();
        UpdateHighlightFrameDemand();
    }


    /// <summary>
    /// Skipped while loading. Start and Stop use the same conditions as frame demand except the
    /// service's own IsEnabled, and demand is recomputed after either call.
    /// </summary>
    private void ReconcileHighlightDetectionState()
    {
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


    /// <summary>
    /// Only this class can replace the settings object.
    /// </summary>
    public RecordingSettings Settings { get; private set; }


    /// <summary>
    /// Any health state not listed, including the default, shows the waiting-for-device text.
    /// </summary>
    public string StatusText => SignalHealthState switch
    {
        CaptureSignalHealthState.Healthy => L10n.L("status/video_frame_flow_ok"),
        CaptureSignalHealthState.Stalled => L10n.L("status/signal_stalled"),
        CaptureSignalHealthState.DegradedFps => L10n.L("status/signal_degraded_fps"),
        CaptureSignalHealthState.FlowingUnverified => L10n.L("status/signal_flowing_unverified"),
        _ => L10n.L("status/waiting_device"),
    };


    /// <summary>
    /// Gives an empty string, not null, while the warning is hidden.
    /// </summary>
    public string FrameContentWarningText
        => IsFrameContentWarningVisible
            ? L10n.L("status/frame_content_near_black")
            : string.Empty;

    }
}
