/*
 * Builds a JSON runtime diagnostic snapshot from the capture service, the audio service and the
 * lifecycle flags, and pushes it to the shared diagnostic context and the log. Pushes are
 * throttled to one per ten seconds unless forced. The rest of the partial class holds the
 * hardware-gift prompt, the LUT state bound by the UI, and the entitlement checks for looks. Those
 * checks decide whether the draft or committed look may be previewed, captured into a single-view
 * appearance, or admitted to output. The checks read shared fields (_isLutEnabled, _lutDraft,
 * _lutSelectedBuiltinId, _lutCommitted and its builtin id and strength), so their results follow
 * whatever those fields hold when called.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Native;
using SelvoNor.Studio;
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using SelvoNor.Entitlement;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Each call passes the current tick and a counter to the two progress monitors' Observe,
        /// and reports the state, delta, window and sample age they return. When capture is closed
        /// the counters are passed as null, so no progress can be reported.
        /// </summary>
        public JsonObject GetRuntimeDiagnosticSnapshot()
        {
            long now = Environment.TickCount64;
            var capture = _captureService;
            // Capture counts as open only while capturing and the device is not marked
            // disconnected. Most later fields fall back to null or "unknown" when it is not open.
            bool captureOpen = capture.IsCapturing && !IsDeviceDisconnected;
            long captureGeneration =
                capture.DiagnosticCaptureGeneration;
            // Native audio owns the input only when the native core runs, the phone source is
            // inactive and the managed audio service is disabled.
            bool nativeAudioOwned = capture.IsNativeCoreActive &&
                !capture.IsPhoneSourceActive && !_audioService.IsEnabled;
            long audioIdentity =
                nativeAudioOwned ? capture.DiagnosticNativeAudioGeneration
                : _audioService.DiagnosticGeneration;
            // The generation is doubled and the ownership bit added, so native and managed
            // generations with equal numbers stay distinct. For example, generation 3 becomes 7
            // when native-owned and 6 when managed.
            audioIdentity = audioIdentity * 2 +
                (nativeAudioOwned ? 1 : 0);
            // The delivered frame sequence is passed only for an open capture with a positive
            // generation; otherwise null is passed.
            DiagnosticProgress video = _diagnosticVideoProgress.Observe(
                captureGeneration,
                captureOpen && captureGeneration > 0
                    ? capture.DeliveredFrameSequence
                    : null,
                now);
            // The callback counter comes from the native core if it owns audio, else from the
            // managed service if enabled, else null (no known source).
            long? audioCallbacks = nativeAudioOwned
                ? capture.NativeDiagnosticAudioCallbacks
                : _audioService.IsEnabled
                    ? _audioService.DiagnosticCallbackCount
                    : null;
            DiagnosticProgress audio = _diagnosticInputProgress.Observe(
                audioIdentity,
                captureOpen ? audioCallbacks : null,
                now);
            // No render counter is read. Render output is always reported with null delta, window
            // and age and the state "unknown".
            var renderOutput = new DiagnosticProgress(
                null, null, "unknown", null);
            // A level is reported only for an open capture whose audio source has a callback
            // counter, taken from the same source as that counter.
            double? level = captureOpen && audioCallbacks.HasValue
                ? nativeAudioOwned
                    ? capture.NativeDiagnosticAudioLevel
                    : _audioService.AudioLevel
                : null;
            // NaN or infinite levels are dropped, because System.Text.Json does not write those
            // values by default and ToJsonString would throw.
            if (level.HasValue && !double.IsFinite(level.Value)) {
                level = null;
            }
            var audioFormat = _audioService.IsEnabled
                ? _audioService.ActivePcmFormat
                : null;
            var lastVideoFrame = capture.LastVideoFrameTime;
            // DateTime.MinValue means no frame has arrived. The age is clamped at zero so a clock
            // change cannot yield a negative age.
            double? frameAge = captureOpen &&
                lastVideoFrame != DateTime.MinValue
                    ? Math.Max(0,
                        (DateTime.UtcNow - lastVideoFrame).TotalMilliseconds)
                    : null;
            var assemblyVersion = System.Reflection.Assembly
                .GetExecutingAssembly()
                .GetCustomAttribute<
                    System.Reflection.AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion ?? "unknown";
            // The build hash is the text after ".sha.": "1.2.0+x.sha.abc1234" yields "abc1234".
            // Without the marker it becomes an empty string.
            int shaMarker = assemblyVersion.LastIndexOf(
                ".sha.", StringComparison.Ordinal);
            string buildSha = shaMarker < 0 ? ""
                : assemblyVersion[(shaMarker + 5)..];
            var lifecycle = StudioSession.CaptureOutputDiagnostics(this);
            var commandedFormat = capture.ReadCaptureFormatEvidence();
            var managedTiming =
                capture.ReadManagedCaptureTimingEvidence();
            var snapshot = new JsonObject();
            snapshot["schema_version"] = "1";
            snapshot["snapshot_at"] =
                DateTimeOffset.UtcNow.ToString("O");
            snapshot["platform"] = "windows";
            // Only 7 to 40 hex characters pass. An empty or malformed hash is reported as
            // "unknown", while the full informational version is still kept in build_identity.
            snapshot["build_sha"] =
                Regex.IsMatch(buildSha, @"\A[0-9a-fA-F]{7,40}\z")
                    ? buildSha : "unknown";
            snapshot["build_identity"] = assemblyVersion;
            snapshot["full_source_sha"] = DiagnosticSourceCommit;
            snapshot["process_id"] = Environment.ProcessId;
            snapshot["app_session_id"] = DiagnosticAppSession;
            snapshot["capture_state"] =
                captureOpen ? "open" : "not_capturing";
            snapshot["capture_generation"] = captureGeneration;
            snapshot["capture_generation_scope"] =
                "delivered_frame_session";
            snapshot["backend"] = capture.DiagnosticBackend;
            // observed_fps is computed only when both values exist and the window is positive. For
            // example, a delta of 90 frames over 3000 ms gives 90 * 1000 / 3000 = 30.
            snapshot["video"] = new JsonObject {
                ["progress"] = video.State,
                ["frames_delta"] = video.Delta,
                ["window_ms"] = video.WindowMs,
                ["sample_age_ms"] = video.SampleAgeMs,
                ["last_frame_age_ms"] = frameAge,
                ["observed_fps"] = video.Delta is { } delta &&
                    video.WindowMs is > 0 and { } window
                    ? delta * 1000.0 / window : null,
                ["callback_fps"] = managedTiming.CallbackFramesPerSecond,
                ["source_fps"] = managedTiming.SourceFramesPerSecond,
                ["callback_interval_ms"] =
                    managedTiming.CallbackIntervalMilliseconds,
                ["source_frame_interval_ms"] =
                    managedTiming.SourceFrameIntervalMilliseconds,
                ["latest_acquire_bitmap_ms"] =
                    managedTiming.AcquireBitmapMilliseconds,
                ["latest_process_total_ms"] =
                    managedTiming.ProcessTotalMilliseconds,
                ["latest_ui_handoff_ms"] =
                    managedTiming.UiHandoffMilliseconds,
                ["managed_timing_capture_generation"] =
                    managedTiming.IsAvailable
                        ? (JsonNode)managedTiming
                            .CaptureSessionGeneration
                        : null,
                ["managed_timing_reader_generation"] =
                    managedTiming.IsAvailable
                        ? (JsonNode)managedTiming.ReaderGeneration
                        : null,
                ["source_fps_scope"] =
                    managedTiming.SourceFramesPerSecond.HasValue
                        ? "media_frame_reference_system_relative_time_delta"
                        : "unavailable_no_current_managed_source_timestamp_delta",
                ["callback_fps_scope"] =
                    managedTiming.CallbackFramesPerSecond.HasValue
                        ? "media_frame_reader_callback_entry_delta"
                        : "unavailable_no_current_managed_callback_delta",
                ["managed_timing_scope"] =
                    "latest_samples_not_window_average; "
                    + "source_fps_is_acquired_frame_pts_delta_not_nominal_device_rate; "
                    + "process_total_includes_ui_handoff; "
                    + "ui_handoff_excludes_async_texture_upload",
                ["delivered_width"] = commandedFormat.Actual.Width,
                ["delivered_height"] = commandedFormat.Actual.Height,
                ["pipeline_pixel_format"] = captureOpen &&
                    capture.HasReceivedFrame
                        && !string.IsNullOrEmpty(capture.PixelFormat)
                        ? capture.PixelFormat : "unknown",
                ["native_input_pixel_format"] =
                    "unknown_consult_native_mode_log",
                ["stride_bytes"] = null,
                ["orientation"] = "unknown",
                ["color_space"] = captureOpen
                    && !string.IsNullOrEmpty(capture.ColorSpace)
                    ? capture.ColorSpace : "unknown",
                ["requested_fps"] = commandedFormat.Requested.Fps,
                ["requested_width"] = commandedFormat.Requested.Width,
                ["requested_height"] = commandedFormat.Requested.Height,
                ["requested_input_subtype"] =
                    commandedFormat.Requested.InputSubtype ?? "unknown",
                ["requested_output_subtype"] =
                    commandedFormat.Requested.OutputSubtype ?? "unknown",
                ["negotiated_fps"] = commandedFormat.Negotiated.Fps,
                ["negotiated_width"] = commandedFormat.Negotiated.Width,
                ["negotiated_height"] = commandedFormat.Negotiated.Height,
                ["negotiated_input_subtype"] =
                    commandedFormat.Negotiated.InputSubtype ?? "unknown",
                ["negotiated_output_subtype"] =
                    commandedFormat.Negotiated.OutputSubtype ?? "unknown",
                ["format_evidence"] =
                    commandedFormat.ToLogString(),
                ["evidence_scope"] = captureGeneration <= 0 ? "unknown_no_active_delivered_frame_session"
                    : capture.IsNativeCoreActive
                    ? "native_presented_callbacks"
                    : "managed_delivered_callbacks"
            };
            // input_state merges the progress state with the level through DescribeAudio. Render
            // fields carry the fixed unknown render progress built above.
            snapshot["audio"] = new JsonObject {
                ["generation"] = audioIdentity,
                ["input_source"] = nativeAudioOwned ? "native_level_callbacks"
                    : _audioService.IsEnabled ? "managed_accepted_pcm_callbacks"
                    : "unknown",
                ["input_evidence_scope"] =
                    "accepted_callback_boundary_not_physical_endpoint_proof",
                ["input_state"] = DiagnosticProgressMonitor.DescribeAudio(audio.State, level),
                ["input_callbacks_delta"] = audio.Delta,
                ["input_window_ms"] = audio.WindowMs,
                ["level"] = level,
                ["input_sample_age_ms"] = audio.SampleAgeMs,
                ["render_write_delta"] = renderOutput.Delta,
                ["render_window_ms"] = renderOutput.WindowMs,
                ["render_sample_age_ms"] = renderOutput.SampleAgeMs,
                ["render_progress"] = renderOutput.State,
                ["render_evidence_scope"] =
                    nativeAudioOwned
                        ? "unknown_no_nonblocking_native_snapshot"
                        : "unknown_managed_output_not_instrumented",
                ["sample_rate"] = audioFormat?.SampleRate,
                ["bits_per_sample"] = audioFormat?.BitsPerSample,
                ["channels"] = audioFormat?.Channels,
                ["format_status"] = audioFormat.HasValue
                    ? "observed" : "unknown",
                ["app_muted"] = IsAudioMuted,
                ["passthrough_enabled"] = IsAudioPassthroughEnabled,
                ["system_output_volume"] = "unknown_not_measured",
                ["render_warning"] = nativeAudioOwned ? "unknown"
                    : _audioService.RenderDeviceWarning.ToString()
            };
            // Program output state comes from the studio session, which is given this view model.
            snapshot["program_outputs"] = lifecycle;
            // failure_coverage records that only the backend failures kept by the capture service
            // are listed here.
            snapshot["lifecycle"] = new JsonObject {
                ["recording"] = IsRecording,
                ["device_switching"] = _isDeviceSwitching,
                ["recovery_in_progress"] = _recoveryInProgress,
                ["restart_blocked"] =
                    ApplicationRestartCoordinator.IsRestartBlocked,
                ["native_stop_pending"] =
                    capture.IsNativeStopInProgress,
                ["recent_backend_failures"] =
                    capture.GetDiagnosticBackendFailures(),
                ["failure_coverage"] = "bounded_last_8_exceptional_starts; false_returns_require_capture_log"
            };
            // Lifecycle latency distributions are taken from their own static snapshot at the
            // moment the JSON is built.
            snapshot["lifecycle_latency_distributions"] =
                LifecycleLatencyDiagnostics.Snapshot();
            return snapshot;
        }

        /// <summary>
        /// Publishes at most once per 10,000 ms of TickCount64 unless force is set. The subtraction
        /// is unchecked, so it stays a plain difference even if the counter wraps.
        /// </summary>
        private void RefreshRuntimeDiagnosticEvidence(bool force = false)
        {
            long now = Environment.TickCount64;
            if (!force && unchecked(now - _lastDiagnosticSnapshotAt) < 10_000)
                return;
            // The timestamp is stored before building, so a snapshot that throws is also throttled
            // for the next ten seconds.
            _lastDiagnosticSnapshotAt = now;
            try
            {
                var snapshot = GetRuntimeDiagnosticSnapshot();
                // The second argument allows sharing only when telemetry is enabled and the
                // CrashReportingEnabled setting, which defaults to true, is on.
                ApprovedDiagnosticContext.Shared.Update(snapshot,
                    TelemetryService.IsEnabled && AppSettings.Instance
                        .Get("CrashReportingEnabled", true), now);
                Logger.Log("RuntimeEvidence",
                    snapshot.ToJsonString());
            }
            catch (Exception ex) {
                // Only the exception type name is logged, so no exception message text enters the
                // log.
                Logger.Log("RuntimeEvidence",
                    "snapshot unavailable type=" + ex.GetType().Name);
            }
        }

        /// <summary>
        /// A hardware gift counts only if the membership V2 record can be read and at least one of
        /// its sources is a hardware-order gift. HardwareGiftPromptPolicy makes the final decision
        /// from the device, the gift and the stored flag.
        /// </summary>
        internal void EvaluateHardwareGiftPrompt()
        {
            bool hardwareGift = _entitlementStore.TryGetMembershipV2(
                    out var membership, out _)
                && membership.Sources.Any(source =>
                    HardwareGiftPromptPolicy.IsHardwareOrderGift(
                        source.Source, source.SourceId));
            bool shown = AppSettings.Instance.Get(
                "hardware_gift_prompt_shown_v3", false);
            if (!HardwareGiftPromptPolicy.ShouldShow(IsPririliaDevice, hardwareGift, shown))
                return;
            // The shown flag is persisted before the prompt becomes visible, so the prompt appears
            // once per settings store even if it is never dismissed.
            AppSettings.Instance.Set("hardware_gift_prompt_shown_v3", true);
            IsHardwareGiftPromptVisible = true;
        }

        /// <summary>
        /// Dismissing only hides the prompt. The persisted shown flag stays set, so the prompt is
        /// not offered again.
        /// </summary>
        internal void DismissHardwareGiftPrompt()
        {
            IsHardwareGiftPromptVisible = false;
        }

        /// <summary>
        /// Null when no portal links exist for the account region and staging choice.
        /// </summary>
        internal Uri HardwareGiftClaimUri =>
            MembershipPortalLinks.TryForRegion(
                AccountEndpoint.Region, UsesStagingWebsite)?.Activate;

        /// <summary>
        /// Requires both the native capture core and FXAA support in the preview helper.
        /// </summary>
        public bool IsNativeSpatialPreviewAvailable =>
            _captureService.IsNativeCoreActive &&
            Helpers.PreviewFXAA.Supported;

        /// <summary>
        /// Without a draft, or with an untitled draft, the localized neutral name is shown.
        /// </summary>
        public string LutDisplayName => _lutDraft?.Title
            ?? L10n.L("lut/neutral");

        /// <summary>
        /// A non-empty stored status wins; otherwise the localized neutral status is returned.
        /// </summary>
        public string LutStatus
        {
            get
            {
                if (!string.IsNullOrEmpty(_lutStatus))
                    return _lutStatus;
                return L10n.L("lut/status_neutral");
            }
        }

        public bool HasLutDraft => _lutDraft != null;
        public string SelectedBuiltinLutId => _lutSelectedBuiltinId;

        /// <summary>
        /// The look's own name replaces the generic entry title only when a draft exists and the
        /// LUT is enabled.
        /// </summary>
        public string LightStudioEntryLabel =>
            HasLutDraft && IsLutEnabled
                ? LutDisplayName
                : L10n.L("lut/entry_title");

        public bool IsLutDraftDirty => _lutDraftDirty;

        /// <summary>
        /// Editing is blocked in director mode and while a LUT operation counter is non-zero. The
        /// counter is read with Volatile.Read because other threads change it.
        /// </summary>
        public bool CanEditLut => !IsDirectorMode &&
            Volatile.Read(ref _lutOperationInFlight) == 0 &&
            !IsLutMutationLocked;

        /// <summary>
        /// Applying additionally needs unsaved draft changes and a running capture.
        /// </summary>
        public bool CanApplyLutDraft => _lutDraftDirty &&
            CanEditLut && _captureService.IsCapturing;

        public bool CanCancelLutDraft => _lutDraftDirty && CanEditLut;
        public bool IsLutEnabled => _isLutEnabled;

        /// <summary>
        /// A look is captured only if the LUT is enabled and the committed recipe passes
        /// LutRecipeAllowed. Builtin looks are referenced by id. Any other recipe has its bytes
        /// copied and addressed through StudioLookStore. The display name drops control characters
        /// and keeps at most 128 characters. If the director cannot use the resulting id, the look
        /// and bytes are both dropped and omittedLookCapture is set. Smoothing is always passed,
        /// and the full beauty recipe only when it is enabled.
        /// </summary>
        internal StudioSingleViewAppearance
            CaptureSingleViewAppearance()
        {
            StudioPictureLook committedLook = null;
            byte[] capturedLut = null;
            bool omittedLookCapture = false;
            if (_isLutEnabled)
            {
                var committed = _lutCommitted;
                if (committed != null
                    && LutRecipeAllowed(committed, _lutCommittedBuiltinId))
                {
                    string lookId = _lutCommittedBuiltinId;
                    // A null id or an id outside the builtin list is treated as custom content,
                    // and its bytes travel with the appearance.
                    if (lookId == null ||
                        !LutContractGenerated.BuiltinLooks.Any(look => look.Id == lookId))
                    {
                        capturedLut = committed.Bytes.ToArray();
                        lookId = StudioLookStore.Address(capturedLut,
                            lookId != null, MonitorColorChecks.Looks
                                .Any(item => item.Id == lookId));
                    }
                    committedLook = new StudioPictureLook(lookId,
                            _lutCommittedStrength)
                    {
                        DisplayName = new string((committed.Title ?? "")
                            .Where(c => !char.IsControl(c))
                            .Take(128).ToArray())
                    };
                    if (!CanUseDirectorLook(lookId))
                    {
                        committedLook = null;
                        capturedLut = null;
                        omittedLookCapture = true;
                    }
                }
            }
            return new StudioSingleViewAppearance(
                new StudioPrimaryAdjustments(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation),
                committedLook, ActiveBeautyRecipe.Smoothing,
                IsMirrored, capturedLut,
                omittedLookCapture,
                ActiveBeautyRecipe.Enabled ? ActiveBeautyRecipe : null);
        }

        /// <summary>
        /// The feature counts as new until the LightStudioFeatureSeenV2 setting is true; the badge
        /// opacity follows it as 1 or 0.
        /// </summary>
        public bool IsLightStudioNew =>
            !AppSettings.Instance.Get("LightStudioFeatureSeenV2", false);
        public double LightStudioNewOpacity => IsLightStudioNew ? 1 : 0;

        /// <summary>
        /// Change notifications are raised only on the first transition to seen; later calls return
        /// early.
        /// </summary>
        public void MarkLightStudioSeen()
        {
            if (!IsLightStudioNew)
                return;
            AppSettings.Instance.Set("LightStudioFeatureSeenV2", true);
            OnPropertyChanged(nameof(IsLightStudioNew));
            OnPropertyChanged(nameof(LightStudioNewOpacity));
        }
        /// <summary>
        /// The UI works in percent while the field holds 0 to 1. For example, 150 is clamped to 1.0
        /// and 35 becomes 0.35. Changes under 0.0001 are ignored, and accepted values are queued
        /// rather than applied here. Director mode rejects every change.
        /// </summary>
        public double LutStrength
        {
            get => _lutStrength * 100.0;
            set
            {
                if (IsLutMutationLocked)
                    return;
                var next = Math.Clamp((float)value / 100f, 0f, 1f);
                if (Math.Abs(next - _lutStrength) < 0.0001f)
                    return;
                QueueLutStrength(next);
            }
        }

        private bool IsLutMutationLocked =>
            IsDirectorMode;
        private bool RequiresNeutralLutPreview => false;
        /// <summary>
        /// Output counts as frozen while recording, while the recorder or instant replay is
        /// finalizing media, while the studio session owns output, or when a recording lifetime
        /// cannot start.
        /// </summary>
        private bool HasFrozenLutOutput =>
            _recordingService.IsRecording ||
            _recordingService.HasPendingMediaFinalization ||
            _instantReplay.HasPendingMediaFinalization ||
            StudioSession.HasOutputOwnership ||
            !StudioRecordingLifetime.CanStart;

        /// <summary>
        /// A cleared recipe, or an unavailable renderer, is treated as reaching neutral, so the LUT
        /// is marked disabled with neutral status. Any other failure is published and the enabled
        /// flag is kept. Listeners are notified in every case.
        /// </summary>
        private void PauseLutPreviewUnderGate()
        {
            var r = ClearColorRecipe();
            if (r.IsSuccess ||
                r.Status == LutNativeApplyStatus.RendererUnavailable)
            {
                _isLutEnabled = false;
                _lutStatus = L10n.L("lut/status_neutral");
            }
            else
            {
                PublishLutResult(r, false);
            }
            NotifyLutStateChanged();
        }

        /// <summary>
        /// Returns true when the LUT is off or the draft is permitted. Otherwise the result comes
        /// from reporting the denial for the selected id.
        /// </summary>
        private bool PrepareLutPreviewForRawOutputUnderGate()
        {
            if (!_isLutEnabled || LutRecipeAllowed(
                    _lutDraft, _lutSelectedBuiltinId))
                return true;
            return ReportLutAccessDenied(_lutSelectedBuiltinId, null);
        }

        /// <summary>
        /// The enabled flag, draft and id are captured now, and the returned check tests them again
        /// together with the live fields. Output is admitted only if both the captured look and the
        /// current look are still permitted when the check runs.
        /// </summary>
        internal Func<bool> CaptureLutOutputAdmission()
        {
            bool enabled = _isLutEnabled;
            var recipe = _lutDraft;
            string lookId = _lutSelectedBuiltinId;
            return () => (!enabled || LutRecipeAllowed(recipe, lookId))
                && (!_isLutEnabled || LutRecipeAllowed(
                    _lutDraft, _lutSelectedBuiltinId));
        }

        /// <summary>
        /// A null payload is always allowed. A null id means custom content, gated by the custom
        /// unlock. Builtin ids and monitor-check ids use their own unlocks. Any other id is allowed
        /// when membership V2 is not in use; otherwise the V2 gate must allow "image.online_luts"
        /// for the returned generation.
        /// </summary>
        private bool LutRecipeAllowed(
            CanonicalLutPayload payload, string id)
        {
            if (payload == null)
                return true;
            if (id == null)
                return IsCustomLutUnlocked;
            if (LutContractGenerated.BuiltinLooks.Any(
                    look => look.Id == id))
                return CanUseBuiltinLook(id);
            if (MonitorColorChecks.Looks.Any(
                    look => look.Id == id))
                return IsExposureMonitorUnlocked;
            return !_entitlementStore.UsesMembershipV2
                || _entitlementStore.TryGetMembershipV2(
                    out var gate, out var generation)
                && gate.Allows("image.online_luts", generation);
        }

        /// <summary>
        /// Monitor-check ids are gated by the exposure-monitor unlock and every other id by the
        /// builtin check. On denial, the result comes from ReportLutAccessDenied, which receives
        /// the optional presenter.
        /// </summary>
        public bool RequireBuiltinLook(string id,
            Action<MembershipGateNotice> present = null)
        {
            if ((MonitorColorChecks.Looks.Any(
                    look => look.Id == id)
                    ? IsExposureMonitorUnlocked
                    : CanUseBuiltinLook(id)))
                return true;
            return ReportLutAccessDenied(id, present);
        }
    }
}
