/*
 * Watches native audio passthrough after a start and tries to recover it. After a short settle it
 * polls the input level and, where the native core exposes it, a render-write counter. Persistent
 * silence is reported as a silent source. Audible input that never produces render writes triggers
 * one bounded stop/start of native audio, guarded by a recovery budget and a transition lease,
 * followed by a verification pass that ends in success, a silence notice, a managed audio fallback
 * request, or a reboot-required mark. The remaining helpers admit capture sessions and record
 * requested formats, check device-session currency, score candidate formats, bound thread joins,
 * and activate a Media Foundation source by friendly-name match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Models;
using SelvoNor.Interop;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using Vortice.MediaFoundation;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Watches the native passthrough after an audio start. When the source stays silent, or
        /// delivers input that never reaches the render endpoint, the native audio path is stopped
        /// and started again; if that does not help, managed audio fallback is requested.
        /// </summary>
        private async Task RunAudioSilenceWatchdogAsync(
            int myGeneration,
            long myAudioSessionGeneration,
            CaptureDevice? watchdogDevice,
            bool allowPersistentSilence,
            string watchdogKind,
            string audioId)
        {
            // 25 samples at 100 ms each give about 2.5 s of observation after the 800 ms settle. A
            // stall needs at least 15 audible samples with no new render writes. Verification
            // after a restart polls 15 times, about 1.5 s.
            const int silenceSamples = 25;
            const int renderStallSamples = 15;
            const int recoveryPolls = 15;
            const float silenceLevelThreshold = 0.001f;

            // Read on every check, so turning passthrough off or muting during the watchdog makes
            // it quit instead of restarting audio nobody would hear.
            static bool PassthroughAudible()
                => AppSettings.Instance.Get<bool>("IsAudioPassthroughEnabled", true)
                   && !AppSettings.Instance.Get<bool>("IsAudioMuted", false);

            // A local function captures the variable, not its value, so after
            // myAudioSessionGeneration is reassigned during recovery, later checks compare against
            // the new generation.
            bool RecoveryCurrent()
                => IsAudioRecoveryCurrent(myGeneration, myAudioSessionGeneration, watchdogDevice);

            try
            {
                await Task.Delay(800).ConfigureAwait(false);
                if (!RecoveryCurrent()) return;
                if (!PassthroughAudible()) return;

                int silentCount = 0;
                int noRenderWrites = 0;
                bool sawInput = false;
                // The baseline lets later reads detect new render writes. A missing entry point
                // switches the watchdog to judging by level alone; any other failure keeps support
                // on with a baseline of 0.
                long renderWritesBaseline = 0;
                bool renderWritesSupported = true;
                try
                {
                    renderWritesBaseline = CaptureCore.cc_get_audio_render_write_count();
                }
                catch (EntryPointNotFoundException)
                {
                    renderWritesSupported = false;
                }
                catch { }

                // An audible sample reports audio ready. Without counter support the watchdog ends
                // at the first audible sample. With support it ends as soon as writes exceed the
                // baseline; otherwise the sample counts toward noRenderWrites. Silent samples
                // count only toward silentCount.
                for (int sample = 0; sample < silenceSamples; sample++)
                {
                    if (!RecoveryCurrent()) return;
                    if (!PassthroughAudible()) return;

                    float level = 0f;
                    // If the level cannot be read, the watchdog ends without acting.
                    try { level = CaptureCore.cc_get_audio_level(); }
                    catch { return; }

                    if (level >= silenceLevelThreshold)
                    {
                        sawInput = true;
                        ReportAudioReadyIfNeeded();
                        if (!renderWritesSupported) return;
                        try
                        {
                            if (CaptureCore.cc_get_audio_render_write_count() > renderWritesBaseline) return;
                            noRenderWrites++;
                        }
                        catch (EntryPointNotFoundException)
                        {
                            renderWritesSupported = false;
                        }
                        catch { }
                    }
                    else
                    {
                        silentCount++;
                    }

                    await Task.Delay(100).ConfigureAwait(false);
                }

                // Every one of the 25 samples must be silent; 24 silent plus 1 audible does not
                // qualify. A silent source is reported rather than restarted.
                bool persistentSilence = allowPersistentSilence && silentCount == silenceSamples;
                if (!PassthroughAudible()) return;
                if (persistentSilence)
                {
                    NotifyNativeSourceSilenceOnce();
                    return;
                }

                // Example: 15 audible samples with no counter advance and 10 silent ones qualify;
                // 14 audible samples do not, and the watchdog ends without acting.
                bool inputWithoutRender = renderWritesSupported && sawInput && noRenderWrites >= renderStallSamples;
                if (!inputWithoutRender) return;
                if (!RecoveryCurrent() || !PassthroughAudible()) return;

                // InFlight means another recovery holds the budget, so this one backs off.
                // Exhausted means the retries are used up, so fallback is requested directly. Any
                // other result proceeds holding the lease.
                RecoveryStart recovery = _nativeAudioRecoveryBudget.TryBegin();
                if (recovery.Result == RecoveryStartResult.InFlight)
                {
                    Logger.Log("NativeCore", "★ silence watchdog: skipped — reactive recovery already in flight");
                    return;
                }
                if (recovery.Result == RecoveryStartResult.Exhausted)
                {
                    RequestManagedAudioFallbackOnce("silence_watchdog_retry_exhausted", recovery.Lease);
                    return;
                }

                // The lease serializes this stop/start with other native audio transitions. State
                // is rechecked after acquiring it because the wait can be long.
                using var transitionLease = await AcquireNativeAudioTransitionAsync().ConfigureAwait(false);
                try
                {
                    if (!RecoveryCurrent() || !PassthroughAudible()) return;

                    Logger.Log("NativeCore",
                        $"★ {watchdogKind} silence watchdog FIRE — silent={silentCount}/{silenceSamples}, " +
                        $"inputWithoutRender={inputWithoutRender}, noRenderWrites={noRenderWrites}; " +
                        $"forcing cc_stop_audio + cc_start_audio (audioId='{audioId}')");

                    // Stop, pause 500 ms, then start; the checks in between abandon the restart if
                    // the session moved on or audio became inaudible meanwhile.
                    await StopNativeAudioBoundedCoreAsync("cc_stop_audio (silence-watchdog recovery)", transitionLease).ConfigureAwait(false);
                    await Task.Delay(500).ConfigureAwait(false);

                    if (!RecoveryCurrent()) return;
                    if (!PassthroughAudible()) return;

                    // Claims a new audio session generation for the restarted path; the
                    // reboot-required mark below is tied to it as well.
                    myAudioSessionGeneration = Interlocked.Increment(ref _audioSessionGeneration);
                    if (watchdogDevice != null)
                    {
                        // With no device, the caller's audioId is reused unchanged.
                        audioId = await BuildNativeAudioIdentityAsync(watchdogDevice).ConfigureAwait(false);
                    }

                    int hr = await StartNativeAudioBoundedCoreAsync(
                        audioId,
                        "cc_start_audio (silence-watchdog recovery)",
                        transitionLease).ConfigureAwait(false);
                    Logger.Log("NativeCore", $"← cc_start_audio hr=0x{hr:X8} [silence-watchdog recovery]");

                    // The restarted native path gets the current settings. Gain is clamped to
                    // [0.5, 4], so a stored 5.0 becomes 4. Volume percent is clamped to 0..100 and
                    // scaled, so 80 becomes 0.8. Mute is set when muted or when passthrough is
                    // disabled. Failures here are ignored.
                    if (hr == 0)
                    {
                        try
                        {
                            float gain = (float)AppSettings.Instance.Get<double>("PassthroughGain", 1.8);
                            if (gain < 0.5f) gain = 0.5f;
                            if (gain > 4f) gain = 4f;
                            int volumePercent = Math.Clamp(AppSettings.Instance.Get<int>("PassthroughVolumePercent", 100), 0, 100);
                            bool muted = AppSettings.Instance.Get<bool>("IsAudioMuted", false)
                                         || !AppSettings.Instance.Get<bool>("IsAudioPassthroughEnabled", true);
                            CaptureCore.cc_set_audio_gain(gain);
                            CaptureCore.cc_set_audio_volume(volumePercent / 100f);
                            CaptureCore.cc_set_muted(muted ? 1 : 0);
                            ApplyExtendedAudioSettings();
                        }
                        catch { }

                        // Verification uses a fresh write baseline and stops when capture ends
                        // rather than when passthrough turns inaudible. unverifiedSamples counts
                        // every poll that did not return, including audible ones without new
                        // writes.
                        int unverifiedSamples = 0;
                        bool recoveredInput = false;
                        long recoveryWritesBaseline = 0;
                        bool recoveryWritesSupported = renderWritesSupported;
                        if (recoveryWritesSupported)
                        {
                            try
                            {
                                recoveryWritesBaseline = CaptureCore.cc_get_audio_render_write_count();
                            }
                            catch (EntryPointNotFoundException)
                            {
                                recoveryWritesSupported = false;
                            }
                            catch { }
                        }

                        for (int poll = 0; poll < recoveryPolls; poll++)
                        {
                            if (!RecoveryCurrent()) return;
                            if (!IsCapturing) return;

                            float level = 0f;
                            try { level = CaptureCore.cc_get_audio_level(); }
                            catch { return; }

                            if (level >= silenceLevelThreshold)
                            {
                                recoveredInput = true;
                                if (!recoveryWritesSupported)
                                {
                                    Logger.Log("NativeCore",
                                        $"★ silence watchdog recovery verified — audio level={level:F4} " +
                                        $"after {poll + 1}/{recoveryPolls} polls");
                                    return;
                                }
                                try
                                {
                                    if (CaptureCore.cc_get_audio_render_write_count() > recoveryWritesBaseline)
                                    {
                                        Logger.Log("NativeCore",
                                            $"★ silence watchdog recovery verified — audio level={level:F4}, " +
                                            $"render writes observed after {poll + 1}/{recoveryPolls} polls");
                                        return;
                                    }
                                }
                                catch (EntryPointNotFoundException)
                                {
                                    // The counter disappearing mid-verification ends the watchdog
                                    // without a fallback request.
                                    recoveryWritesSupported = false;
                                    return;
                                }
                                catch { }
                            }

                            unverifiedSamples++;
                            await Task.Delay(100).ConfigureAwait(false);
                        }

                        // No audible poll at all means the source itself is silent. Input that
                        // still never produced verified render writes leads to managed fallback
                        // under the held lease.
                        if (!RecoveryCurrent() || !PassthroughAudible()) return;
                        if (!recoveredInput)
                        {
                            NotifyNativeSourceSilenceOnce();
                            return;
                        }

                        Logger.Log("NativeCore",
                            $"★ {watchdogKind} silence watchdog persistent — {unverifiedSamples}/{recoveryPolls} " +
                            $"post-recovery samples below {silenceLevelThreshold:F3}; requesting managed audio fallback");
                        RequestManagedAudioFallbackOnce("silence_watchdog_persistent_after_restart", recovery.Lease);
                    }
                    else
                    {
                        // The classifier decides from the HRESULT whether only a Windows restart
                        // can help. The mark carries the new session generation. Fallback is
                        // suppressed whenever AudioRebootRequired is set.
                        if (CaptureFailureClassifier.IsAudioRebootRequired(hr))
                        {
                            MarkAudioRebootRequired(
                                "silence watchdog native restart",
                                new COMException("Native audio restart requires a Windows restart", hr),
                                myAudioSessionGeneration);
                        }

                        if (!RecoveryCurrent() || !PassthroughAudible()) return;

                        Logger.Log("NativeCore",
                            $"★ silence watchdog recovery failed hr=0x{hr:X8}; " +
                            (AudioRebootRequired ? "suppressing managed audio fallback" : "requesting managed audio fallback"));
                        if (!AudioRebootRequired)
                        {
                            RequestManagedAudioFallbackOnce("silence_watchdog_restart_failed", recovery.Lease);
                        }
                    }
                }
                finally
                {
                    // Runs on every exit after the lease was acquired, including early returns, so
                    // the transition lease is released and the budget lease completed.
                    transitionLease.Release();
                    _nativeAudioRecoveryBudget.Complete(recovery.Lease);
                }
            }
            catch (NativeRestartRequiredException ex)
            {
                // A native start past its deadline escalates to an application restart. All other
                // errors are logged and swallowed, so the watchdog task never faults.
                Logger.Error("NativeCore", ex, "ScheduleAudioSilenceWatchdog native start exceeded deadline");
                ApplicationRestartCoordinator.Request("audio-watchdog-native-start-timeout");
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex, "ScheduleAudioSilenceWatchdog (non-fatal)");
            }
        }

        private void BindStudioPrimary(CaptureSessionSnapshot captureSession)
        {
            // Binds with the session's generation, whereas AdmitCaptureSession binds with 0.
            StudioSession.BindManagedPrimary(this, captureSession.Generation);
        }

        private CaptureSessionSnapshot AdmitCaptureSession(
            CaptureDevice device,
            int width,
            int height,
            double fps,
            string preferredPixelFormat)
        {
            // The current device is set first, then a gate session is begun for the device
            // identity. Format evidence starts for that generation, and the studio binding uses
            // generation 0.
            _currentDevice = device;
            var captureSession = _captureSessionGate.Begin(GetCaptureSessionIdentity(device));
            BeginCaptureFormatEvidence(captureSession.Generation, width, height, fps, preferredPixelFormat, null);
            StudioSession.BindManagedPrimary(this, 0L);
            return captureSession;
        }

        private void ApplyRequestedFormat(
            CaptureSessionSnapshot captureSession,
            int width,
            int height,
            double fps,
            string subtype)
        {
            // Stored fields are updated before the request is recorded against the session
            // generation.
            _requestedWidth = width;
            _requestedHeight = height;
            _requestedFps = fps;
            _requestedSubtype = subtype;
            RecordRequestedFormat(captureSession.Generation, width, height, fps, _requestedSubtype, null);
        }

        private bool IsDeviceSessionCurrent(long expectedSessionGeneration, string expectedDeviceKey)
        {
            // Both the 64-bit generation and the device key must match. Interlocked.Read keeps the
            // 64-bit read atomic, and the key is compared ordinally.
            return expectedSessionGeneration == Interlocked.Read(ref _deviceSessionGeneration)
                   && string.Equals(expectedDeviceKey, Volatile.Read(ref _deviceSessionKey), StringComparison.Ordinal);
        }

        private int ShutdownNativeCore()
        {
            // ThrowIfNativeCaptureBlocked may throw after shutdown, so 0 is returned only when it
            // does not.
            CaptureCore.cc_shutdown();
            ThrowIfNativeCaptureBlocked();
            return 0;
        }

        private static bool MatchesRequestedSize(
            (int Index, int Width, int Height, double Fps, string Subtype) format,
            int requestedWidth,
            int requestedHeight)
        {
            // Only the dimensions are compared; fps and subtype are ignored here.
            return format.Width == requestedWidth && format.Height == requestedHeight;
        }

        private static bool MatchesPreferredPixelFormat(
            (int Index, int Width, int Height, double Fps, string Subtype) format,
            string preferredPixelFormat)
        {
            return PixelFormatsEquivalent(format.Subtype, preferredPixelFormat);
        }

        private static int ScoreRequestedFps(
            (int Index, int Width, int Height, double Fps, string Subtype) format,
            double requestedFps)
        {
            // Within 1 fps scores 1000, otherwise 0. For example, 59.94 against 60 scores 1000,
            // and 30 against 60 scores 0.
            return Math.Abs(format.Fps - requestedFps) < 1d ? 1000 : 0;
        }

        /// <summary>
        /// Joins are bounded at 2 s for capture and 1 s for audio; false means the thread was still
        /// running at the timeout.
        /// </summary>
        private static bool JoinCaptureThread(Thread thread) => thread.Join(2000);

        private static bool JoinAudioThread(Thread audioThread) => audioThread.Join(1000);

        private (IMFMediaSource? Source, IMFSourceReader? Reader) ActivateAudioOnlySource(
            CaptureDevice device,
            long requestedAudioSessionGeneration)
        {
            try
            {
                using IMFActivateCollection activates = MediaFactory.MFEnumVideoDeviceSources();
                // A match is a case-insensitive substring in either direction. Device "USB
                // Capture" matches "USB Capture HDMI", and the reverse also holds. Empty friendly
                // names are skipped because "" is contained in every name.
                List<IMFActivate> all = activates.ToList();
                IMFActivate? selected = null;
                var matches = new List<IMFActivate>();
                foreach (IMFActivate activate in all)
                {
                    string friendlyName = activate.FriendlyName ?? "";
                    if (friendlyName.Length == 0) continue;
                    if (friendlyName.Contains(device.Name, StringComparison.OrdinalIgnoreCase)
                        || device.Name.Contains(friendlyName, StringComparison.OrdinalIgnoreCase))
                    {
                        matches.Add(activate);
                    }
                }

                // Exactly one match is required; several matches are refused as ambiguous and
                // treated like no match.
                if (matches.Count == 1)
                {
                    selected = matches[0];
                }
                else if (matches.Count > 1)
                {
                    Logger.Log("Capture", $"MF-Audio-Only: refusing {matches.Count} ambiguous friendly-name matches");
                }

                if (selected is null)
                {
                    Logger.Log("Capture", "MF-Audio-Only: Device not found in MF enumeration");
                    return (null, null);
                }

                // The reader is created from the activated source with no attributes, and both are
                // returned for the caller to use.
                IMFMediaSource source = selected.ActivateObject<IMFMediaSource>();
                IMFSourceReader reader = MediaFactory.MFCreateSourceReaderFromMediaSource(source, null);
                return (source, reader);
            }
            catch (Exception ex)
            {
                // Failures that need a reboot are marked against the requested audio session
                // generation; every failure yields a pair of nulls.
                if (IsAudioRebootRequired(ex))
                {
                    MarkAudioRebootRequired("device activation", ex, requestedAudioSessionGeneration);
                }
                Logger.Error("Capture", ex, "MF-Audio-Only: Device activation failed");
                return (null, null);
            }
        }
    }
}
