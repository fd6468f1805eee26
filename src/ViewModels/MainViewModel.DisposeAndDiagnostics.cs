/*
 * Shuts down the view model and also reports on its capture state. Shutdown removes its event
 * handlers and stops its timers and pending requests. It then stops recording and replay before it
 * releases the capture, phone, audio and other service owners. Two local wrappers log each failing
 * step and keep it in one shared list, so the later steps still run, and all the failures are
 * thrown together at the end. A static policy picks the capture format to request at startup. A
 * snapshot method reads counters and evidence from the capture and audio services and passes them,
 * with generation numbers, through progress monitors. It returns the result as a JSON object that
 * also covers outputs and lifecycle flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Data;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.UI.Dispatching;
using Windows.Graphics.Imaging;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel
    {
        /// <summary>
        /// Runs every shutdown step in a fixed order, even after earlier steps throw. Some steps
        /// are skipped on purpose when an owner they depend on did not stop. The AggregateException
        /// comes only after the user-data observers at the end have been started.
        /// </summary>
        private async Task DisposeCoreAsync()
        {
            // The list is created only when the first failure occurs, so a clean shutdown
            // allocates nothing. Both local wrappers capture the same variable.
            List<Exception>? failures = null;
            // Synchronous wrapper: runs the action and, if it throws, records and logs the
            // exception under the component label instead of ending the sequence.
            void CleanUp(Action cleanup, string component)
            {
                try { cleanup(); }
                catch (Exception ex)
                {
                    (failures ??= new List<Exception>()).Add(ex);
                    Logger.Error("VM", ex, $"Dispose {component} failed");
                }
            }
            // Async wrapper that also returns whether the step succeeded, so the caller can skip
            // steps that depend on it. A synchronous throw and a faulted task are both caught
            // here, because the call and the await sit inside the same try.
            async Task<bool> CleanUpAsync(Func<Task> cleanup, string component)
            {
                try
                {
                    await cleanup();
                    return true;
                }
                catch (Exception ex)
                {
                    (failures ??= new List<Exception>()).Add(ex);
                    Logger.Error("VM", ex, $"Dispose {component} failed");
                    return false;
                }
            }

            // The web store return is cancelled, and _userDataDisposed is set, before the first
            // event handler below is detached.
            CleanUp(CancelWebStoreReturn, "web store return");
            _userDataDisposed = true;
            // Each unsubscribe is its own step, so one failing removal does not leave the
            // remaining handlers attached. All of these run before any service is stopped or
            // disposed further down.
            CleanUp(() => _motionSettings.AnimationsEnabledChanged -= OnAnimationsEnabledChanged, "motion settings event");
            CleanUp(() => AccountProfile.PropertyChanged -= OnUserDataProfileChanged, "profile event");
            CleanUp(() => _userDataCoordinator.StateChanged -= OnUserDataStateChanged, "user data event");
            CleanUp(() => _entitlementStore.PropertyChanged -= OnEntitlementStoreChanged, "entitlement event");
            CleanUp(() => _deviceWatcher.DevicesChanged -= OnDevicesChanged, "device watcher event");
            CleanUp(() => _captureService.StateChanged -= OnCaptureStateChanged, "capture state event");
            CleanUp(() => _captureService.FrameReady -= OnCaptureFrameReady, "capture frame event");
            CleanUp(() => _captureService.FrameArrived -= OnCaptureFrameArrivedForHighlight, "highlight frame event");
            CleanUp(() => _captureService.DeviceError -= OnCaptureDeviceError, "capture error event");
            CleanUp(() => _captureService.NativeAudioSilenceDetected -= OnNativeAudioSilenceDetected, "native silence event");
            CleanUp(() => _captureService.AudioRebootRequiredDetected -= OnAudioRebootRequiredDetected, "audio reboot event");
            CleanUp(() => _captureService.NativeAudioSourceSilenceDetected -= OnNativeAudioSourceSilenceDetected, "source silence event");
            CleanUp(() => _captureService.MFAudioDataAvailable -= OnMFAudioData, "MF audio event");
            CleanUp(() => _captureService.PhoneSourceService.StatusChanged -= OnPhoneSourceStatusChanged, "phone source event");
            CleanUp(() => _recordingService.StateChanged -= OnRecordingStateChanged, "recording event");
            CleanUp(() => _instantReplay.StateChanged -= OnReplayStateChanged, "replay event");
            CleanUp(() => _audioService.AudioLevelChanged -= OnAudioLevelChanged, "audio level event");
            CleanUp(() => _audioService.ManagedAudioStalled -= OnManagedAudioStalled, "managed audio stall event");
            CleanUp(() => _audioService.RenderWarningDetected -= OnRenderWarningDetected, "render warning event");
            CleanUp(() => _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected, "zero audio event");
            CleanUp(() => _audioService.AudioCaptured -= OnAudioCaptured, "captured audio event");
            CleanUp(() => _highlightDetection.HighlightDetected -= OnHighlightDetected, "highlight event");
            CleanUp(() => _gameTimer.PropertyChanged -= OnGameTimerPropertyChanged, "game timer event");
            CleanUp(() => _accessTokenProvider.AccessTokenChanged -= OnAccessTokenChanged, "access token event");
            CleanUp(() => _signalSleep.SleepStateChanged -= OnSleepStateChanged, "sleep event");
            CleanUp(() => _systemMonitor.SmartDegradeTriggered -= OnSmartDegrade, "degrade event");
            CleanUp(() => _systemMonitor.FrameStalled -= OnFrameWatchdogStalled, "frame watchdog event");
            CleanUp(() => _statusTimer.Tick -= OnStatusTick, "status timer event");
            // The shared sender's provider is cleared only while it is still this instance's
            // provider, so a provider set by another owner stays in place.
            CleanUp(() => { if (ReferenceEquals(WindowsDesktopSenderService.Instance.LinkAccessProvider, _desktopLinkAccessProvider)) WindowsDesktopSenderService.Instance.LinkAccessProvider = null; }, "desktop link access provider");
            CleanUp(DisposePortraitBeauty, "portrait beauty");
            // The status timer is stopped after its Tick handler was removed above. The
            // null-conditional stops and cancels below also accept timers or token sources that
            // were never created.
            CleanUp(_statusTimer.Stop, "status timer");
            CleanUp(() => _fullscreenNudgeTimer?.Stop(), "fullscreen nudge timer");
            CleanUp(() => _toastDismissTimer?.Stop(), "toast timer");
            CleanUp(() => CancelStableCaptureCardPrompt("dispose"), "capture-card prompt");
            CleanUp(() => CancelPlannedStartupExpiryFallback("dispose"), "planned startup fallback");
            CleanUp(() => _hlExtendCts?.Cancel(), "highlight extension");
            CleanUp(() => _profileRequestCts?.Cancel(), "profile request");
            CleanUp(InvalidateMembershipRequests, "membership requests");
            // Starts as a completed task, so the observation at the end still works if starting
            // the coordinator shutdown throws.
            Task userDataDispose = Task.CompletedTask;
            // The coordinator shutdown is started here but not awaited, so it can settle and flush
            // while the recording, replay and capture owners are stopped.
            CleanUp(() =>
            {
                Logger.Log("VM", "User data coordinator shutdown started; awaiting active settlement and flush");
                userDataDispose = _userDataCoordinator.DisposeForShutdownAsync();
            }, "user data shutdown start");
            // Recording and instant replay are each attempted even if the other fails. Their two
            // results decide whether the capture, phone and audio owners may be released later.
            var recordingStopped = await CleanUpAsync(
                () => _recordingService.StopAsync(), "recording service");
            var replayStopped = await CleanUpAsync(
                () => _instantReplay.StopAsync(), "instant replay");
            // Both stops must succeed. For example, if recording stops but replay throws, this is
            // false, the reservation is not released, and the capture, phone and audio owners are
            // kept.
            var outputOwnersStopped = recordingStopped && replayStopped;
            if (outputOwnersStopped)
            {
                // The reservation field is read once with Volatile.Read, so the null check and the
                // release use the same value.
                var recordingOwner = Volatile.Read(ref _singleRecordingReservation);
                if (recordingOwner is not null)
                    await CleanUpAsync(() => ReleaseSingleRecordingReservationForShutdownAsync(recordingOwner), "recording reservation");
            }
            // The device watcher is disposed whether or not the output owners stopped.
            CleanUp(_deviceWatcher.Dispose, "device watcher");
            if (outputOwnersStopped)
            {
                // The phone source must settle before the capture service is disposed, and audio
                // is disposed only after capture. If the phone source step fails, capture and
                // audio are both kept.
                if (await CleanUpAsync(
                    _captureService.DisposePhoneSourceAsync, "phone source"))
                {
                    CleanUp(_captureService.Dispose, "capture service");
                    // DisposeAsync yields a ValueTask, which is converted with AsTask so it fits
                    // the Func<Task> wrapper.
                    await CleanUpAsync(() => _audioService.DisposeAsync().AsTask(), "audio service");
                }
                else
                {
                    Logger.Log("VM", "Capture/audio owners retained because phone source shutdown did not settle");
                }
            }
            else
            {
                Logger.Log("VM", "Capture/audio/phone owners retained because output shutdown did not settle");
            }
            // These components are disposed whatever happened to the capture and audio owners
            // above.
            CleanUp(_highlightDetection.Dispose, "highlight detection");
            CleanUp(_gameTimer.Dispose, "game timer");
            CleanUp(_systemMonitor.Dispose, "system monitor");
            CleanUp(_signalSleep.Dispose, "signal sleep");
            // The coordinator task is handed off to be observed, not awaited, so this method does
            // not wait for its flush to finish.
            ObserveDisposeTask(userDataDispose);
            // The transport is touched only if its lazy value was already created, so shutdown
            // never creates it just to dispose it. Its disposal is chained after the coordinator
            // task and is also observed without being awaited.
            if (_userDataTransport.IsValueCreated)
                ObserveDisposeTask(DisposeUserDataTransportAfterCoordinatorAsync(
                    userDataDispose, _userDataTransport.Value));
            // Only failures from the steps above are collected here. Faults of the observed
            // background tasks finish later and are not part of this exception.
            if (failures is { Count: > 0 })
                throw new AggregateException("One or more shutdown components failed.", failures);
        }

        /// <summary>
        /// A task that has already completed successfully needs nothing more. Any other task goes
        /// to ObserveDisposeTaskCoreAsync, whose returned task is discarded so the caller never
        /// waits on it.
        /// </summary>
        private static void ObserveDisposeTask(Task task)
        {
            if (task.IsCompletedSuccessfully) return;
            _ = ObserveDisposeTaskCoreAsync(task);
        }

        /// <summary>
        /// Resolves the format used when capture starts.
        ///   1. Device-default mode is on, safe mode is off and formats were enumerated
        ///      → device default (MediaFormat.UseDeviceDefault()).
        ///   2. Otherwise → generic UVC baseline picked from the available formats,
        ///      falling back to 1920x1080@60.
        ///
        /// Public-static so the policy can be tested without instantiating MainViewModel.
        /// </summary>
        public static MediaFormat ResolveStartupFormat(
            IReadOnlyList<MediaFormat> available,
            string? devicePath, string? deviceName)
        {
            // Device-default mode is opt-in: a missing setting reads as false, which sends startup
            // down the baseline path.
            bool autoSelectOn = AppSettings.Instance.Get<bool>(DeviceDefaultModeFlag, false);

            // While safe mode is active the device-default path is not used; the
            // baseline format is picked instead.
            bool safeModeActive = CaptureService.IsSafeModeActive(devicePath, deviceName);

            // Any one of these three conditions selects the baseline. For example, with the
            // setting on and safe mode off but an empty list, the baseline is chosen and the
            // logged reason is "no_formats_enumerated".
            if (!autoSelectOn || safeModeActive || available.Count == 0)
            {
                // Only the device path is given to the identity policy; the other two arguments
                // are null.
                var usb = CaptureDeviceIdentityPolicy.Resolve(devicePath, null, null);
                var pickedFallback = PickLegacyFallback(available, usb);
                // The reason is picked in a fixed priority: setting off, then safe mode, then an
                // empty list. When several apply, only the first is logged.
                string reason = !autoSelectOn
                    ? "device_default_opt_in_off"
                    : (safeModeActive ? "safe_mode_active" : "no_formats_enumerated");
                Logger.Log("VM",
                    $"★ Startup format = GENERIC_UVC_BASELINE " +
                    $"{pickedFallback.DisplayResolution} " +
                    $"@ {pickedFallback.MaxFrameRate:F2}fps subtype={pickedFallback.PixelFormat} " +
                    $"realCap={available.Contains(pickedFallback)} " +
                    $"(reason={reason}, device='{deviceName}')");
                return pickedFallback;
            }

            // Device-default path — passes the 0x0@0 sentinel so the device picks its
            // own format.
            CaptureService.MarkProbeAttempt(devicePath, deviceName);
            Logger.Log("VM",
                $"★ Startup format = DEVICE-DEFAULT (OBS Preferred equivalent, OPT-IN) " +
                $"for device='{deviceName}' path='{devicePath}' " +
                $"— passing 0x0@0 to cc_start_capture; first-frame watchdog armed for {FirstFrameWatchdogMs}ms");
            return MediaFormat.UseDeviceDefault();
        }

        /// <summary>Returns the app-local current-delivered-frame and current
        /// audio-boundary snapshot consumed by the command-only diagnostic window.
        /// Native callbacks remain authoritative for native capture; managed audio
        /// activity remains authoritative only for open managed lanes. When neither
        /// boundary owns the active pipeline, its progress is unknown rather than idle.
        /// Frame progress is bound to the delivered-frame session generation.
        /// Render progress remains explicitly unknown.</summary>
        public System.Text.Json.Nodes.JsonObject GetRuntimeDiagnosticSnapshot()
        {
            // TickCount64 is a monotonic millisecond count. The same sample time is passed to both
            // progress monitors.
            long now = Environment.TickCount64;
            var capture = _captureService;
            // Capture counts as open only while capturing and not disconnected. When it is not
            // open, both monitors receive null activity and the level and frame age are null.
            bool captureOpen = capture.IsCapturing && !IsDeviceDisconnected;
            long frameGeneration = capture.DiagnosticCaptureGeneration;
            // The native core owns audio only while it is active, the phone source is not active,
            // and the managed audio service is disabled. Otherwise the managed service's
            // generation and counters are used.
            bool nativeAudioOwner = capture.IsNativeCoreActive
                && !capture.IsPhoneSourceActive
                && !_audioService.IsEnabled;
            long audioGeneration = nativeAudioOwner
                ? capture.DiagnosticNativeAudioGeneration
                : _audioService.DiagnosticGeneration;
            // Doubles the generation and puts the owner in the low bit, so native and managed
            // counters never share a number. For example, generation 3 becomes 7 for native and 6
            // for managed, so a change of owner reads as a new generation.
            audioGeneration = (audioGeneration * 2) + (nativeAudioOwner ? 1 : 0);
            // Frame activity is passed only while capture is open and a delivered-frame session
            // exists, that is, a generation above zero. Otherwise the monitor receives null.
            var frameProgress = _diagnosticVideoProgress.Observe(frameGeneration,
                captureOpen && frameGeneration > 0
                    ? capture.DeliveredFrameSequence : null, now);
            // Activity is null when managed audio is disabled and the native core does not own
            // audio.
            long? audioActivity = nativeAudioOwner
                ? capture.NativeDiagnosticAudioCallbacks
                : _audioService.IsEnabled
                    ? (long?)_audioService.DiagnosticCallbackCount : null;
            var audioProgress = _diagnosticInputProgress.Observe(audioGeneration,
                captureOpen ? audioActivity : null, now);
            // Render progress is built directly, with all values null and the state "unknown", and
            // does not go through a monitor.
            var renderProgress = new CoreLogic.DiagnosticProgress(null, null, "unknown", null);
            // The level is read only while capture is open and some owner supplied an activity
            // count. NaN or infinite levels are then replaced with null before they reach the
            // JSON.
            double? audioLevel = captureOpen && audioActivity.HasValue
                ? (double)(nativeAudioOwner
                    ? capture.NativeDiagnosticAudioLevel
                    : _audioService.AudioLevel)
                : null;
            if (audioLevel is double encapsulatedLevel && !double.IsFinite(encapsulatedLevel))
                audioLevel = null;
            (int SampleRate, int BitsPerSample, int Channels)? audioFormat =
                _audioService.IsEnabled ? _audioService.ActivePcmFormat : null;
            var lastVideoFrame = capture.LastVideoFrameTime;
            // Frame age needs a recorded frame time, meaning one that is not DateTime.MinValue. It
            // is clamped at zero in case the stored time is ahead of the current UTC clock.
            double? frameAgeMilliseconds = captureOpen && lastVideoFrame != DateTime.MinValue
                ? Math.Max(0.0, (DateTime.UtcNow - lastVideoFrame).TotalMilliseconds) : null;
            // Takes the text after the last ".sha." marker in the informational version. For
            // example, "1.2.0.sha.abc1234" yields "abc1234"; without the marker nothing is
            // extracted.
            string fullCommit = Assembly.GetExecutingAssembly()
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion ?? "unknown";
            int shaMarker = fullCommit.LastIndexOf(".sha.", StringComparison.Ordinal);
            string buildSha = shaMarker >= 0 ? fullCommit[(shaMarker + 5)..] : String.Empty;
            var outputDiagnostics = Studio.StudioSession.CaptureOutputDiagnostics(this);
            var formatEvidence = capture.ReadCaptureFormatEvidence();
            var timingEvidence = capture.ReadManagedCaptureTimingEvidence();

            // Numeric fields that may be unavailable are written as JSON null, and text fields
            // that cannot be determined are written as explicit unknown strings.
            var root = new System.Text.Json.Nodes.JsonObject
            {
                ["schema_version"] = "1",
                ["snapshot_at"] = DateTimeOffset.UtcNow.ToString("O"),
                ["platform"] = "windows",
                ["build_sha"] = System.Text.RegularExpressions.Regex.IsMatch(
                    buildSha, @"\A[0-9a-fA-F]{7,40}\z") ? buildSha : "unknown",
                ["build_identity"] = fullCommit,
                ["full_source_sha"] = DiagnosticSourceCommit,
                ["process_id"] = Environment.ProcessId,
                ["app_session_id"] = DiagnosticAppSession,
                ["capture_state"] = captureOpen ? "open" : "not_capturing",
                ["capture_generation"] = frameGeneration,
                // Windows currently exposes only a delivered-frame-session sequence;
                // it must not be equated with other platforms' native session IDs.
                ["capture_generation_scope"] = "delivered_frame_session",
                ["backend"] = capture.DiagnosticBackend,
                ["video"] = new System.Text.Json.Nodes.JsonObject
                {
                    ["progress"] = frameProgress.State,
                    ["frames_delta"] = frameProgress.Delta,
                    ["window_ms"] = frameProgress.WindowMs,
                    ["sample_age_ms"] = frameProgress.SampleAgeMs,
                    ["last_frame_age_ms"] = frameAgeMilliseconds,
                    ["observed_fps"] = frameProgress.Delta is long frameDelta
                        && frameProgress.WindowMs is long frameWindow && frameWindow > 0
                        ? frameDelta * 1000.0 / frameWindow : null,
                    ["callback_fps"] = timingEvidence.CallbackFramesPerSecond,
                        ["source_fps"] = timingEvidence.SourceFramesPerSecond,
                        ["callback_interval_ms"] = timingEvidence.CallbackIntervalMilliseconds,
                        ["source_frame_interval_ms"] = timingEvidence.SourceFrameIntervalMilliseconds,
                        ["latest_acquire_bitmap_ms"] = timingEvidence.AcquireBitmapMilliseconds,
                        ["latest_process_total_ms"] = timingEvidence.ProcessTotalMilliseconds,
                        ["latest_ui_handoff_ms"] = timingEvidence.UiHandoffMilliseconds,
                        ["managed_timing_capture_generation"] = timingEvidence.IsAvailable
                            ? timingEvidence.CaptureSessionGeneration : null,
                        ["managed_timing_reader_generation"] = timingEvidence.IsAvailable
                            ? timingEvidence.ReaderGeneration : null,
                        ["source_fps_scope"] = timingEvidence.SourceFramesPerSecond.HasValue
                            ? "media_frame_reference_system_relative_time_delta"
                            : "unavailable_no_current_managed_source_timestamp_delta",
                        ["callback_fps_scope"] = timingEvidence.CallbackFramesPerSecond.HasValue
                            ? "media_frame_reader_callback_entry_delta"
                            : "unavailable_no_current_managed_callback_delta",
                        ["managed_timing_scope"] = "latest_samples_not_window_average; source_fps_is_acquired_frame_pts_delta_not_nominal_device_rate; process_total_includes_ui_handoff; ui_handoff_excludes_async_texture_upload",
                        ["delivered_width"] = formatEvidence.Actual.Width,
                        ["delivered_height"] = formatEvidence.Actual.Height,
                        ["pipeline_pixel_format"] = captureOpen && capture.HasReceivedFrame
                            && !String.IsNullOrEmpty(capture.PixelFormat)
                                ? capture.PixelFormat : "unknown",
                        // Native input FOURCC, stride and orientation are not retained in
                        // diagnostic state; they are reported as explicit unknowns.
                        ["native_input_pixel_format"] = "unknown_consult_native_mode_log",
                        ["stride_bytes"] = null,
                        ["orientation"] = "unknown",
                        ["color_space"] = captureOpen
                            && !String.IsNullOrEmpty(capture.ColorSpace)
                                ? capture.ColorSpace : "unknown",
                        ["requested_fps"] = formatEvidence.Requested.Fps,
                        ["requested_width"] = formatEvidence.Requested.Width,
                        ["requested_height"] = formatEvidence.Requested.Height,
                        ["requested_input_subtype"] = formatEvidence.Requested.InputSubtype ?? "unknown",
                        ["requested_output_subtype"] = formatEvidence.Requested.OutputSubtype ?? "unknown",
                        ["negotiated_fps"] = formatEvidence.Negotiated.Fps,
                        ["negotiated_width"] = formatEvidence.Negotiated.Width,
                        ["negotiated_height"] = formatEvidence.Negotiated.Height,
                        ["negotiated_input_subtype"] = formatEvidence.Negotiated.InputSubtype ?? "unknown",
                        ["negotiated_output_subtype"] = formatEvidence.Negotiated.OutputSubtype ?? "unknown",
                        ["format_evidence"] = formatEvidence.ToLogString(),
                        ["evidence_scope"] = frameGeneration <= 0L
                            ? "unknown_no_active_delivered_frame_session"
                            : capture.IsNativeCoreActive
                                ? "native_presented_callbacks"
                                : "managed_delivered_callbacks",
                },
                ["audio"] = new System.Text.Json.Nodes.JsonObject
                {
                    ["generation"] = audioGeneration,
                    ["input_source"] = nativeAudioOwner ? "native_level_callbacks"
                        : _audioService.IsEnabled
                            ? "managed_accepted_pcm_callbacks" : "unknown",
                    ["input_evidence_scope"] = "accepted_callback_boundary_not_physical_endpoint_proof",
                    ["input_state"] = CoreLogic.DiagnosticProgressMonitor.DescribeAudio(
                        audioProgress.State, audioLevel),
                    ["input_callbacks_delta"] = audioProgress.Delta,
                    ["input_window_ms"] = audioProgress.WindowMs,
                    ["level"] = audioLevel,
                    ["input_sample_age_ms"] = audioProgress.SampleAgeMs,
                    ["render_write_delta"] = renderProgress.Delta,
                    ["render_window_ms"] = renderProgress.WindowMs,
                    ["render_sample_age_ms"] = renderProgress.SampleAgeMs,
                    ["render_progress"] = renderProgress.State,
                    ["render_evidence_scope"] = nativeAudioOwner
                        ? "unknown_no_nonblocking_native_snapshot"
                        : "unknown_managed_output_not_instrumented",
                    ["sample_rate"] = audioFormat?.SampleRate,
                    ["bits_per_sample"] = audioFormat?.BitsPerSample,
                    ["channels"] = audioFormat?.Channels,
                    ["format_status"] = audioFormat.HasValue ? "observed" : "unknown",
                    ["app_muted"] = IsAudioMuted,
                    ["passthrough_enabled"] = IsAudioPassthroughEnabled,
                    ["system_output_volume"] = "unknown_not_measured",
                    ["render_warning"] = nativeAudioOwner
                        ? "unknown"
                        : _audioService.RenderDeviceWarning.ToString(),
                },
                ["program_outputs"] = outputDiagnostics,
                ["lifecycle"] = new System.Text.Json.Nodes.JsonObject
                {
                    ["recording"] = IsRecording,
                    ["device_switching"] = _isDeviceSwitching,
                    ["recovery_in_progress"] = _recoveryInProgress,
                    ["restart_blocked"] = ApplicationRestartCoordinator.IsRestartBlocked,
                    ["native_stop_pending"] = capture.IsNativeStopInProgress,
                    ["recent_backend_failures"] = capture.GetDiagnosticBackendFailures(),
                    ["failure_coverage"] =
                        "bounded_last_8_exceptional_starts; false_returns_require_capture_log",
                },
                ["lifecycle_latency_distributions"] = Services.LifecycleLatencyDiagnostics.Snapshot(),
            };
            // A new JsonObject is built on every call, so callers can change or serialize it
            // without affecting later snapshots.
            return root;
        }
    }
}
