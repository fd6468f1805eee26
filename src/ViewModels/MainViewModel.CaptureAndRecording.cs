/*
 * Tracks the capture and single-recording lifecycle for the main view model. Each signal-health
 * refresh compares the capture service's frame evidence with the generation and sequence kept from
 * the previous refresh to classify link health and near-black content, while the bitrate and
 * file-size texts are estimated from the effective output format. Capture start brings up video,
 * then audio, replay, highlight state and timers. Stopping runs replay, recording and then the
 * native stream under a deadline that escalates to a process restart. Recording start and stop run
 * under the LUT output transition gate, and admission is re-checked after each await against
 * membership, LUT state, a creation reservation, the capture publication token and the shared
 * _captureOutputAdmissionClosed counter that the stop paths raise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using Sentry;
using WinRT;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using SelvoNor.Views;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        /// <summary>Decides which highlight detection run the current state calls for.</summary>
        private HighlightDetectionRun DecideHighlightDetectionRun()
        {
            // A recording that is being finalized counts as not recording here, so a stop in
            // progress stops asking for recording-driven detection.
            return HighlightDetectionRunPolicy.Decide(
                IsHighlightDetectionEnabled,
                IsCapturing,
                IsRecording && !IsFinalizingRecording,
                _instantReplay.IsRunning,
                HighlightDetectionService.ShadowV21Enabled,
                IsV21HighlightUnlocked,
                HighlightAutoSlicer.IsEnabled);
        }

        /// <summary>In director mode the status is prefixed with the capture input label.</summary>
        public string CaptureSignalStatusText =>
            IsDirectorMode
                ? L10n.L("windows/director/capture_input") + ": " + StatusText
                : StatusText;

        /// <summary>Visible while the assessed frame content is near-black.</summary>
        public bool IsFrameContentWarningVisible =>
            FrameContentState == CaptureFrameContentState.NearBlack;

        /// <summary>
        /// Works from the generation, sequence and sample counters stored by the previous call, so
        /// each call builds on the last one. A new capture generation restarts both the
        /// healthy-sample run and the near-black run instead of carrying them across sessions.
        /// </summary>
        private void RefreshSignalHealth()
        {
            // A requested rate of zero or less means none was requested, and the delivered rate is
            // used as the target instead.
            double requestedFps = _captureService.RequestedFps > 0
                ? _captureService.RequestedFps
                : _captureService.CurrentFps;
            DeliveredFrameSessionEvidence evidence = _captureService.CurrentDeliveredFrameEvidence;
            long generation = evidence.ActiveGeneration;
            long footedSequence = evidence.CurrentFrameSequence;
            // With no active generation (zero or less), the age is infinite, so the classifier
            // cannot treat a missing session as freshly started.
            double generationAgeSeconds = generation > 0
                ? CaptureSignalHealthPolicy.MeasureGenerationAgeSeconds(
                    evidence.ActivatedAtTimestamp,
                    Stopwatch.GetTimestamp(),
                    Stopwatch.Frequency)
                : double.PositiveInfinity;
            var lastVideoFrame = _captureService.LastVideoFrameTime;
            // DateTime.MinValue means no video frame has arrived yet and becomes infinity; a
            // timestamp slightly ahead of the clock is clamped to zero seconds.
            double sinceLastVideoFrame = lastVideoFrame == DateTime.MinValue
                ? double.PositiveInfinity
                : System.Math.Max(0, (DateTime.UtcNow - lastVideoFrame).TotalSeconds);
            bool hasCurrentFrame = evidence.HasCurrentFrame;
            bool generationChanged = generation != _signalHealthGeneration;
            // A frame counts as newly accepted only within the same generation and with a strictly
            // larger sequence. With a stored 41 and a current 42 it is accepted; on the next call
            // 42 is not larger than the stored 42, so the same frame is never counted twice.
            bool acceptedNewCurrentFrame = !generationChanged
                && hasCurrentFrame
                && footedSequence > _signalHealthSequence;

            // The previous count goes in and the policy returns the next one, so the run grows
            // across calls or is reset by the policy.
            _consecutiveHealthySignalSamples = CaptureSignalHealthPolicy.NextHealthySampleCount(
                _consecutiveHealthySignalSamples,
                generationChanged,
                acceptedNewCurrentFrame,
                IsCapturing,
                hasCurrentFrame,
                sinceLastVideoFrame,
                MeasuredFps,
                requestedFps);
            // Stored only after the count is computed, so the next call compares against this
            // sample rather than against itself.
            _signalHealthGeneration = generation;
            _signalHealthSequence = footedSequence;

            // The classifier gets the count just updated above, so a frame accepted on this call
            // already affects this state.
            SignalHealthState = CaptureSignalHealthPolicy.Classify(new CaptureSignalHealthEvidence(
                IsCapturing,
                generation,
                generationAgeSeconds,
                hasCurrentFrame,
                sinceLastVideoFrame,
                MeasuredFps,
                requestedFps,
                _consecutiveHealthySignalSamples));

            CaptureFrameContentEvidence contentEvidence = _captureService.CurrentFrameContentEvidence;
            // Frame-content tracking keeps its own generation. When it differs, zeros are passed
            // as the accepted sequence and near-black run, so samples from the old session cannot
            // lengthen a new run.
            bool contentGenerationChanged = generation != _frameContentGeneration;
            CaptureFrameContentAssessment contentAssessment = CaptureFrameContentPolicy.Evaluate(
                generation,
                contentEvidence,
                contentGenerationChanged ? 0 : _frameContentSequence,
                contentGenerationChanged ? 0 : _consecutiveNearBlackContentSamples);
            // The policy's accepted sequence and run length are written back for the next call;
            // the generation is stored even when nothing new was accepted.
            _frameContentGeneration = generation;
            _frameContentSequence = contentAssessment.AcceptedSampleSequence;
            _consecutiveNearBlackContentSamples = contentAssessment.ConsecutiveNearBlackSamples;
            FrameContentState = contentAssessment.State;
        }

        /// <summary>
        /// Builds the bitrate text for the encoder from the output the recording would use: capture
        /// or effective preview dimensions, then the resolution rule for the chosen source, then
        /// the frame-rate cap, then the bitrate calculator.
        /// </summary>
        public string BitrateDisplay
        {
            get
            {
                // When matching the preview, use its effective output dims; fall back to the
                // capture dims if the native query fails.
                int outW = _captureService.CurrentWidth;
                int outH = _captureService.CurrentHeight;
                double outFps = _captureService.CurrentFps;
                RecordingSourceChoice src = RecordingSourcePolicy.Parse(
                    Helpers.AppSettings.Instance.Get<int>("recording.source.v1", 2));
                if (src == RecordingSourceChoice.MatchPreview)
                {
                    try
                    {
                        // A native result of zero with positive dimensions replaces the
                        // dimensions. The rate is taken only above 0.5, so a zero rate keeps the
                        // capture rate even when the dimensions change.
                        if (Interop.CaptureCore.cc_get_effective_preview_output_format(out int pw, out int ph, out double pf) == 0
                            && pw > 0 && ph > 0) { outW = pw; outH = ph; if (pf > 0.5) outFps = pf; }
                    }
                    catch { }
                }
                int encW, encH;
                // Only the default choice is bounded by the resolution limit; all others keep the
                // output dims, cropped to even values for the encoders.
                if (src != default(RecordingSourceChoice))
                {
                    // Clearing the lowest bit rounds odd sizes down by one: 1081 becomes 1080
                    // while 1920 stays.
                    encW = outW & ~1;
                    encH = outH & ~1;
                }
                else
                {
                    (encW, encH) = ResolutionLimiter.Apply(outW, outH, Settings.ResolutionLimit);
                }
                // The max-fps setting caps the rate only when it is above 0.5 and below the output
                // rate. With output 59.94, a setting of 30 gives 30, a setting of 0 gives 59.94,
                // and a setting of 60 also gives 59.94.
                double recFps = Settings.MaxFps > 0.5 && Settings.MaxFps < outFps ? Settings.MaxFps : outFps;
                // The codec and bitrate setting are passed with the derived dimensions and rate;
                // the result is bits per second, later formatted as text.
                long bps = BitrateCalculator.Calculate(encW, encH, recFps, Settings.Codec, Settings.Bitrate);
                return BitrateCalculator.FormatBitrate(bps);
            }
        }

        /// <summary>
        /// Estimates the size written so far as the derived bitrate times elapsed recording time;
        /// it stays empty whenever no recording is active or a stop is finalizing.
        /// </summary>
        public string EstimatedFileSize
        {
            get
            {
                if (!IsRecording || IsFinalizingRecording) return "";
                // Same effective-dims estimate as BitrateDisplay.
                int outW = _captureService.CurrentWidth;
                int outH = _captureService.CurrentHeight;
                double outFps = _captureService.CurrentFps;
                RecordingSourceChoice src = RecordingSourcePolicy.Parse(
                    Helpers.AppSettings.Instance.Get<int>("recording.source.v1", 2));
                if (src == RecordingSourceChoice.MatchPreview)
                {
                    try
                    {
                        if (Interop.CaptureCore.cc_get_effective_preview_output_format(out int pw, out int ph, out double pf) == 0
                            && pw > 0 && ph > 0) { outW = pw; outH = ph; if (pf > 0.5) outFps = pf; }
                    }
                    catch { }
                }
                int encW, encH;
                // Mirrors the even-crop branch in BitrateDisplay.
                if (src != default(RecordingSourceChoice))
                {
                    encW = outW & ~1;
                    encH = outH & ~1;
                }
                else
                {
                    (encW, encH) = ResolutionLimiter.Apply(outW, outH, Settings.ResolutionLimit);
                }
                double recFps = Settings.MaxFps > 0.5 && Settings.MaxFps < outFps ? Settings.MaxFps : outFps;
                long bps = BitrateCalculator.Calculate(encW, encH, recFps, Settings.Codec, Settings.Bitrate);
                var duration = _recordingService.RecordingDuration;
                var seconds = duration.TotalSeconds;
                // Under half a second of recording shows nothing instead of a near-zero size.
                if (seconds < 0.5) return "";
                // Bits become bytes by dividing by 8. At 8,000,000 bps for 10 s this gives
                // 10,000,000 bytes, shown below as 9.5 MB.
                long bytes = (long)(bps * seconds / 8.0);
                // Anything under 1 KiB is shown as empty.
                if (bytes < 1024) return "";
                // Binary units: 1 GiB and up shows GB with one decimal, 1 MiB and up MB with one
                // decimal, else whole KB. For example, 1,500,000 bytes shows 1.4 MB.
                return bytes >= 1024L * 1024 * 1024
                    ? $"{bytes / (1024.0 * 1024.0 * 1024.0):F1} GB"
                    : bytes >= 1024L * 1024
                        ? $"{bytes / (1024.0 * 1024.0):F1} MB"
                        : $"{bytes / 1024.0:F0} KB";
            }
        }


        /// <summary>
        /// Command entry starts on the selected device with the selected format, with no
        /// publication owner or expected device session.
        /// </summary>
        [RelayCommand]
        private Task StartCaptureAsync() => StartCaptureWithDeviceAsync(null);

        /// <summary>
        /// Starts capture on the override device, or on the selected one when no override is given.
        /// </summary>
        /// <param name="exactFormatOverride">Exact format to request instead of the selected one;
        /// its maximum frame rate replaces the selected fps.</param>
        /// <param name="publicationOwner">When set, the start is owned by this generation; a
        /// superseded owner cancels the rest of the start.</param>
        private async Task StartCaptureWithDeviceAsync(
            CaptureDevice? deviceOverride,
            MediaFormat? exactFormatOverride = null,
            CaptureStartPublicationOwner? publicationOwner = null,
            long expectedDeviceSessionGeneration = 0,
            string? expectedDeviceSessionKey = null)
        {
            // Without a device the call does nothing. The studio raw-camera reservation is held by
            // the using declaration until the method exits, across every await and also when the
            // start throws.
            var device = deviceOverride ?? SelectedVideoDevice;
            if (device == null) return;
            if (!TryReserveStudioRawCamera(device, out IDisposable? reservedCamera))
            {
                return;
            }
            using IDisposable? studioCameraOwner = reservedCamera;

            var format = exactFormatOverride ?? SelectedFormat;
            // Without a format, 1920x1080 is used both for the request and for the fps clamp.
            int w = format?.Width ?? 1920;
            int h = format?.Height ?? 1080;
            // Both flags are cleared so the new capture session starts without the format-update
            // and mismatch-toast state left by the previous one.
            _hasUpdatedFormatFromCapture = false;
            _hasShownResolutionMismatchToast = false;
            _captureService.InitialScaleMode = PreviewScaleMode;
            // The frame rate comes from the exact format when given, else from the selected fps.
            double requestedFps = exactFormatOverride?.MaxFrameRate ?? SelectedFps;
            // Clamp to the safe band for this resolution before asking the device.
            double clampedFps = FpsClamp.ClampFpsToSafeBand(w, h, requestedFps);
            // Logged only when the clamp changed the rate, so the clamped rate, not the requested
            // one, is what reaches the device.
            if (clampedFps != requestedFps)
            {
                Logger.Log("VM", $"★ FPS clamped {requestedFps:F0} → {clampedFps:F0} (1080p safe band; SelectedFormat revert was probably ComboBox auto-select)");
            }
            Logger.Log("VM", $"StartCaptureAsync entry: device='{device.Name}' " +
                $"override={deviceOverride != null} selected='{SelectedVideoDevice?.Name ?? "(null)"}' " +
                $"exactCap={exactFormatOverride != null} {w}x{h}@{clampedFps:F3}fps pixel='{format?.PixelFormat ?? ""}'");
            // An unowned start uses the plain service start; an owned start also passes the
            // expected device session generation and key to the service.
            if (publicationOwner == null)
            {
                await _captureService.StartAsync(device, w, h, clampedFps, format?.PixelFormat);
            }
            else
            {
                await _captureService.StartOwnedAsync(
                    device,
                    w,
                    h,
                    clampedFps,
                    format?.PixelFormat,
                    publicationOwner,
                    expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey);
            }
            // Checked again after the await because another selection can supersede the owner
            // while the service starts; the cancellation skips audio, replay, highlight and timer
            // setup for the stale start.
            if (publicationOwner != null && !publicationOwner.IsCurrent)
            {
                throw new OperationCanceledException("capture selection was superseded after service start");
            }
            QueryUsbDetailsAsync();
            // Audio is set up only after the video start has returned, and for the same device.
            await SetupCaptureCardAudioPipelineAsync(device, "StartCapture", false);

            // Video is established first; the replay buffer starts afterwards.
            if (IsInstantReplayEnabled)
            {
                await StartInstantReplayWithLutTransitionAsync();
                // A failed replay start only shows a toast; capture keeps running without the
                // replay buffer.
                if (_instantReplay.StartFailed)
                {
                    ShowToast(_instantReplay.StartFailReason ?? SelvoNor.Helpers.L10n.L("error/replay_buffer_start_failed"));
                }
            }

            // Reconciled only after video, audio and replay are set up.
            ReconcileHighlightDetectionState();

            _signalSleep.Start();
            // A game timer that is already running, for example one started by ToggleGameTimer, is
            // left running.
            if (!_gameTimer.IsRunning)
            {
                _gameTimer.Start();
                IsGameTimerRunning = true;
            }
            StartFullscreenNudgeTimer();
        }

        /// <summary>
        /// Stops every capture consumer in order before the native stream, keeping recording
        /// admission closed for the whole stop.
        /// </summary>
        [RelayCommand]
        private async Task StopCaptureAsync()
        {
            // Admission is a counter, not a flag, so this close and the one inside
            // StopCaptureWithTimeoutAsync stack, and StartRecordingAsync refuses while it is above
            // zero. The finally reopens it even when a step throws.
            Interlocked.Increment(ref _captureOutputAdmissionClosed);
            try
            {
                // Cancels a pending replay extend countdown, so no delayed replay save starts
                // after capture is gone.
                _hlExtendCts?.Cancel();
                // Either the published flag or the service flag counts, so a recording the UI has
                // not published yet is still stopped.
                if (IsRecording || _recordingService.IsRecording)
                    await StopRecordingAsync();
                _signalSleep.Stop();
                StopHighlightDetectionWork();
                await _instantReplay.StopAsync();
                await TeardownAudioPipelineAsync();
                // When this throws a restart-required exception, the later steps (highlight
                // notice, nudge timer) are skipped, but the finally still reopens admission.
                await StopCaptureWithTimeoutAsync();
                NotifyHighlightWave2CaptureStopped();
                _fullscreenNudgeTimer?.Stop();
                ShowFullscreenNudge = false;
            }
            finally
            {
                Interlocked.Decrement(ref _captureOutputAdmissionClosed);
            }
        }

        /// <summary>Stops capture with a UI safety deadline. Past the deadline, or when the stop
        /// fails, a process restart is requested and NativeRestartRequiredException is thrown.
        /// Returns true otherwise.</summary>
        private async Task<bool> StopCaptureWithTimeoutAsync(int timeoutMs = 3000)
        {
            // Closes admission for this method's own duration; the finally of the outer
            // try-finally reopens it after the latency record.
            Interlocked.Increment(ref _captureOutputAdmissionClosed);
            long latencyStartedAt = Stopwatch.GetTimestamp();
            // Generations are clamped to zero or more and captured at entry, so the latency record
            // names the session that was being stopped.
            long stopSessionGeneration = Math.Max(0, _captureService.DiagnosticCaptureGeneration);
            long stopOperationGeneration = Math.Max(0, _captureService.NativeStopGeneration);
            LifecycleLatencyFlags latencyFlags = LifecycleLatencyFlags.None;
            try
            {
                // Replay and recording stop before the native stream, so no writer
                // races the teardown.
                await _instantReplay.StopAsync();
                // Checked after the stop so the native teardown never starts while replay still
                // writes; the exception is recorded as Failed by the catch-all below.
                if (_instantReplay.IsRunning)
                {
                    throw new InvalidOperationException("Replay did not stop before capture teardown.");
                }
                // The recording service is stopped even when no recording has been
                // published yet.
                if (IsRecording || _recordingService.IsRecording)
                {
                    await StopRecordingAsync();
                }
                else
                {
                    await _recordingService.StopAsync();
                }
                // Same guard for recording: a service still recording after its stop aborts the
                // teardown.
                if (_recordingService.IsRecording)
                {
                    throw new InvalidOperationException("Recording did not stop before capture teardown.");
                }

                // The deadline starts before the stop is dispatched, so the synchronous part of
                // StopAsync counts toward the timeout, 3000 ms by default.
                var deadlineTask = Task.Delay(timeoutMs);
                long syncStopStart = Stopwatch.GetTimestamp();
                Task stopTask;
                try
                {
                    Logger.Log("MainVM", $"[NativeStop] caller-boundary armed timeoutMs={timeoutMs} " +
                        $"uiThread={Environment.CurrentManagedThreadId}");
                    stopTask = _captureService.StopAsync();
                    // Re-read after dispatch because the stop call can advance the native stop
                    // generation.
                    stopOperationGeneration = Math.Max(0, _captureService.NativeStopGeneration);
                    Logger.Log("MainVM", $"[NativeStop] ui-heartbeat after-dispatch syncPrefixMs=" +
                        $"{Stopwatch.GetElapsedTime(syncStopStart).TotalMilliseconds:F1} " +
                        $"generation={_captureService.NativeStopGeneration}");
                }
                catch (Exception ex)
                {
                    latencyFlags |= LifecycleLatencyFlags.Failed
                        | LifecycleLatencyFlags.Poisoned;
                    Logger.Error("MainVM", ex, "StopAsync threw synchronously before first await");
                    PnpTrace.Event("VM", "stop.sync-throw", $"msg='{ex.Message}'");
                    RequestNativeProcessRestart("capture-stop-synchronous-failure", null);
                    throw new NativeRestartRequiredException(
                        "capture stop threw before its native teardown could be observed");
                }
#pragma warning disable CA2012
                // If the deadline wins, the stop task is left running. The flags are assigned
                // rather than combined, so TimedOut and Poisoned replace anything set earlier.
                if (await Task.WhenAny(stopTask, deadlineTask) != stopTask)
                {
                    latencyFlags = LifecycleLatencyFlags.TimedOut
                        | LifecycleLatencyFlags.Poisoned;
                    PnpTrace.Event("VM", "stop.timeout", $"after={timeoutMs}ms " +
                        $"device='{_captureService.CurrentDeviceName ?? "(none)"}'");
                    // A native stop still in progress gets its own restart reason; either way the
                    // method throws instead of returning.
                    if (_captureService.IsNativeStopInProgress)
                    {
                        Logger.Log("MainVM", "[NativeStop] timeout generation=" +
                            $"{_captureService.NativeStopGeneration}; " +
                            "UI released, scheduling process restart");
                        RequestNativeProcessRestart(
                            "capture-stop-timeout-native-busy",
                            null);
                        throw new NativeRestartRequiredException(
                            "capture stop native worker exceeded the UI safety deadline");
                    }
                    Logger.Log("MainVM", $"★ StopCapture timeout after {timeoutMs}ms — scheduling process restart");
                    RequestNativeProcessRestart("capture-stop-timeout", null);
                    PnpTrace.Event("VM", "process.restart", "reason='stop-timeout'");
                    throw new NativeRestartRequiredException(
                        "capture stop exceeded the UI safety deadline");
                }
                // The stop finished before the deadline; awaiting it again surfaces any fault it
                // ended with.
                try { await stopTask; }
                catch (Exception asyncEx)
                {
                    latencyFlags |= LifecycleLatencyFlags.Failed
                        | LifecycleLatencyFlags.Poisoned;
                    Logger.Error("MainVM", asyncEx, "StopAsync threw in async tail");
                    RequestNativeProcessRestart("capture-stop-async-failure", null);
                    throw new NativeRestartRequiredException(
                        "capture stop failed before teardown could be confirmed");
                }
#pragma warning restore CA2012
                Logger.Log("MainVM", $"[NativeStop] ui-heartbeat completed generation={_captureService.NativeStopGeneration}");
                return true;
            }
            catch (OperationCanceledException)
            {
                latencyFlags |= LifecycleLatencyFlags.Cancelled;
                throw;
            }
            catch (NativeRestartRequiredException)
            {
                latencyFlags |= LifecycleLatencyFlags.Poisoned;
                throw;
            }
            catch
            {
                latencyFlags |= LifecycleLatencyFlags.Failed;
                throw;
            }
            finally
            {
                // The record sits in its own try so the admission counter is decremented even if
                // recording the latency throws; otherwise recording starts would stay refused.
                try
                {
                    LifecycleLatencyDiagnostics.Record(
                        LifecycleLatencyOperation.ManagedCaptureStop,
                        new LifecycleLatencyFence(
                            stopSessionGeneration,
                            stopOperationGeneration,
                            LifecycleLatencyOwnerKind.CapturePipeline),
                        latencyStartedAt,
                        latencyFlags);
                }
                finally
                {
                    Interlocked.Decrement(ref _captureOutputAdmissionClosed);
                }
            }
        }

        /// <summary>
        /// Any earlier nudge timer is stopped before a new one is made, so only one two-minute
        /// nudge is pending per capture start.
        /// </summary>
        private void StartFullscreenNudgeTimer()
        {
            _fullscreenNudgeTimer?.Stop();
            if (IsGameMode) return; // 遊戲模式已在全螢幕，不需要提醒

            _fullscreenNudgeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(120) };
            _fullscreenNudgeTimer.Tick += (s, e) =>
            {
                // The timer stops on its first tick, so the nudge fires at most once per timer.
                _fullscreenNudgeTimer?.Stop();
                // Checked at tick time because game mode or capture may have changed during the
                // two minutes.
                if (!IsGameMode && IsCapturing)
                {
                    ShowFullscreenNudge = true;
                    ShowToast(L10n.L(""));
                    // 3 秒後自動縮回
                    var resetTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                    // The reset timer stops itself after its first tick.
                    resetTimer.Tick += (_, _) => { ShowFullscreenNudge = false; resetTimer.Stop(); };
                    resetTimer.Start();
                }
            };
            _fullscreenNudgeTimer.Start();
        }

        // ── Recording Control ──

        [RelayCommand]
        private async Task ToggleRecordingAsync()
        {
            // Presses during finalization are ignored, so a second press cannot start a new
            // recording while the stop is still running.
            if (IsFinalizingRecording) return;

            if (IsRecording || _recordingService.IsRecording)
            {
                // Capture the published path before stopping; the shadow evaluator is told about it afterwards.
                var publishedPath = _recordingService.TargetFilePath;

                // Set before the await, so EstimatedFileSize goes empty and highlight detection
                // treats the recording as stopped during finalization.
                IsFinalizingRecording = true;
                RecordingFileSize = "";
                try
                {
                    await StopRecordingAsync();
                }
                finally
                {
                    // Runs in the finally, so the shadow evaluator hears about the stop even if
                    // stopping threw; the path read before the stop may be null.
                    if (SelvoNor.Services.HighlightDetectionService.ShadowV21Enabled)
                    {
                        SelvoNor.Services.HighlightDetectionService.Shadow.NoteRecordingStopped(publishedPath);
                    }
                    IsFinalizingRecording = false;
                    // The duration and size texts are cleared only if the recording really
                    // stopped.
                    if (!IsRecording)
                    {
                        RecordingDuration = "00:00:00";
                        RecordingFileSize = "";
                    }
                }
            }
            else
            {
                // Studio program recording gets the first chance; when it handles the press, no
                // single recording starts.
                if (await RouteStudioProgramRecordingAsync()) return;
                await StartRecordingAsync();
            }
        }

        /// <summary>
        /// Admission is checked before the gate, again under the gate, after the reservation await,
        /// and after the service start. The capture publication token taken first ties the
        /// recording to the capture session that was current at the press.
        /// </summary>
        private async Task StartRecordingAsync()
        {
            if (StudioSession.HasOutputOwnership)
            {
                ShowToast(StudioText.Busy);
                return;
            }
            // A non-null single-recording reservation means another start or recording already
            // holds it, so this start quietly does nothing.
            if (!IsCapturing || _isDeviceSwitching || Volatile.Read(in _captureOutputAdmissionClosed) != 0
                || Volatile.Read(in _singleRecordingReservation) != null)
            {
                return;
            }
            // No current publication means there is no capture session to record from.
            CapturePublicationToken? capturePublication = _captureService.CaptureCurrentPublication();
            if (capturePublication == null)
            {
                return;
            }
            CreationReservation? reservation = null;
            try
            {
                var startClock = Stopwatch.StartNew();
                // The gate is held for the whole start, so StopRecordingAsync and other LUT output
                // transitions that enter it wait. gateMs is the time spent waiting for it.
                using var transition = await _lutOutputTransitionGate.EnterAsync();
                long gateMs = startClock.ElapsedMilliseconds;
                // Re-checked because studio ownership, capture state or the publication may have
                // changed while waiting for the gate; IsRecording is checked here too, so two
                // queued starts cannot both continue.
                if (StudioSession.HasOutputOwnership)
                {
                    ShowToast(StudioText.Busy);
                    return;
                }
                if (!IsCapturing || IsRecording || _isDeviceSwitching
                    || Volatile.Read(in _captureOutputAdmissionClosed) != 0
                    || !capturePublication.IsCurrent)
                {
                    return;
                }
                // A false result aborts the start without a toast from this method.
                if (!PrepareLutPreviewForRawOutputUnderGate())
                {
                    return;
                }
                // Single recording needs the membership feature.
                if (!RequireMembershipFeature(
                        WindowsMembershipFeature.RecordingSingle,
                        "pro/access_required"))
                {
                    return;
                }
                // These admission callbacks are captured now and re-evaluated after each await, so
                // a membership or LUT change during the start is noticed.
                Func<bool> current = CaptureMembershipAdmission(
                    WindowsMembershipFeature.RecordingSingle);
                Func<bool> lutCurrent = CaptureLutOutputAdmission();
                // A workstation creation is reserved before the recording starts.
                reservation = await ReserveCreationAsync(
                    WindowsMembershipFeature.RecordingSingle,
                    Entitlement.CreationReservationKind.Workstation);
                // CanAdmit == false rejects only a reservation that exists and refuses; a null
                // reservation passes. The cancellation leads to the silent catch path, and the
                // finally releases the reservation.
                if (!current() || !lutCurrent() || reservation?.CanAdmit == false || _isDeviceSwitching
                    || Volatile.Read(in _captureOutputAdmissionClosed) != 0
                    || !capturePublication.IsCurrent)
                {
                    throw new OperationCanceledException("Recording admission changed");
                }
                // Published before the service start so a concurrent start sees it and stops at
                // the first check.
                _singleRecordingReservation = reservation;
                long admitMs = startClock.ElapsedMilliseconds;
                await _recordingService.StartAsync(Settings, capturePublication);
                Logger.Log("Recording", $"start timing: gateMs={gateMs} admitMs={admitMs} startedMs={startClock.ElapsedMilliseconds}");
                // If admission was lost while the service was starting, the started recording is
                // stopped before the cancellation is thrown.
                if (!current() || !lutCurrent() || reservation?.CanAdmit == false || _isDeviceSwitching
                    || Volatile.Read(in _captureOutputAdmissionClosed) != 0
                    || !capturePublication.IsCurrent)
                {
                    await _recordingService.StopAsync();
                    throw new OperationCanceledException("Recording admission changed");
                }
                // The started recording now owns the reservation.
                reservation = null;
                // IsRecording is published only while the capture publication is still current.
                if (!capturePublication.TryPublish(() =>
                {
                    // Runs only inside TryPublish; when it returns false the started recording is
                    // stopped and the start is cancelled.
                    IsRecording = true;
                    OnPropertyChanged(nameof(IsRecording));
                }))
                {
                    await _recordingService.StopAsync();
                    throw new OperationCanceledException("Capture publication changed before recording UI publication.");
                }
                ShowToast(L10n.L("toast/recording_started"));
            }
            catch (Exception ex)
            {
                // The using transition in the try has already been released when the catch runs,
                // so the LUT preview is reconciled under a fresh gate entry. Entitlement
                // reconciliation is started without awaiting it, tied to the service's
                // finalization task.
                IsRecording = false;
                ReconcileLutEntitlementAtBoundaryAsync(
                    _recordingService.MediaFinalizationCompletion);
                using (var transition = await _lutOutputTransitionGate.EnterAsync())
                {
                    await ReconcileLutPreviewAfterOutputUnderGateAsync();
                }
                // The codes CREATION_LIMIT_REACHED and QUOTA_BUSY show the busy text; any other
                // reservation code shows the unavailable text. Cancellations show nothing, and all
                // other exceptions are logged, reported and shown.
                if (ex is Entitlement.CreationReservationException reservationException)
                {
                    Logger.Log("VM", "Recording admission refused: " + reservationException.Code);
                    ShowToast(L10n.L(
                        reservationException.Code == "CREATION_LIMIT_REACHED"
                            || reservationException.Code == "QUOTA_BUSY"
                                ? "windows/tiers/quota_busy"
                                : "windows/tiers/quota_unavailable"));
                }
                else if (ex is not OperationCanceledException)
                {
                    Logger.Error("VM", ex, "StartRecording failed");
                    // A failing error report is swallowed so it cannot replace the start-failed
                    // toast.
                    try { SentrySdk.CaptureException(ex); } catch { }
                    ShowToast(L10n.L("error/recording_start_failed", ex.Message));
                }
            }
            finally
            {
                // A reservation not handed to a started recording is released here.
                if (reservation != null)
                {
                    // The release is tied to the service's finalization task and is not awaited
                    // here.
                    ReleaseSingleRecordingReservationAsync(
                        reservation,
                        _recordingService.MediaFinalizationCompletion);
                }
            }
        }

        /// <summary>
        /// Stops the service under the gate, then re-enters the gate to publish the real state,
        /// reconcile the LUT preview, and start entitlement reconciliation and reservation release.
        /// It then watermarks the file or reports why there is none.
        /// </summary>
        private async Task StopRecordingAsync()
        {
            string? filePath = null;
            try
            {
                // The recording stops under the LUT output transition gate.
                using (var transition = await _lutOutputTransitionGate.EnterAsync())
                {
                    // On failure filePath stays null, which later selects the unfinalized or
                    // stopped toast.
                    filePath = await _recordingService.StopAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "StopRecording failed");
                try { SentrySdk.CaptureException(ex); } catch { }
                ShowToast(ex.Message);
            }
            finally
            {
                using (var transition = await _lutOutputTransitionGate.EnterAsync())
                {
                    // State is read back from the service, so if the stop failed and the service
                    // still records, the UI stays recording and the reservation is kept.
                    IsRecording = _recordingService.IsRecording;
                    IsRecordingPaused = IsRecording && _recordingService.IsPaused;
                    // The finalization task is read under the gate, before reconciliation, so the
                    // background steps wait on this stop's finalization.
                    Task mediaCompletion = _recordingService.MediaFinalizationCompletion;
                    await ReconcileLutPreviewAfterOutputUnderGateAsync();

                    // Entitlement reconciliation waits for media finalization in the background.
                    ReconcileLutEntitlementAtBoundaryAsync(mediaCompletion);

                    // Once stopped, the single-recording reservation is released after finalization.
                    if (!_recordingService.IsRecording)
                    {
                        CreationReservation? finalizationReservation =
                            Volatile.Read(in _singleRecordingReservation);
                        if (finalizationReservation != null)
                        {
                            ReleaseSingleRecordingReservationAsync(
                                finalizationReservation,
                                mediaCompletion);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(filePath))
            {
                // Apply the watermark unless its removal is unlocked
                bool watermarked = !IsWatermarkRemovalUnlocked;
                if (watermarked)
                    filePath = await _watermarkService.ApplyWatermarkAsync(filePath);

                string saveMsg = L10n.L("toast/recording_saved_file", Path.GetFileName(filePath));
                // The promo suffix is added only when the watermark was applied.
                string suffix = watermarked ? WatermarkPromoSuffix() : string.Empty;
                ShowToast(saveMsg + suffix, filePath);
            }
            else
            {
                // LastStopFailed selects the unfinalized text; otherwise the plain stopped text is
                // shown.
                ShowToast(L10n.L(_recordingService.LastStopFailed
                    ? "toast/recording_unfinalized"
                    : "toast/recording_stopped"));
            }
        }

        [RelayCommand]
        private async Task TogglePauseAsync()
        {
            // Pause is offered only for a single-view recording.
            if (IsDirectorMode || StudioProgramHasRecording)
            {
                ShowToast(L10n.L("windows/director/single_view_only"));
                return;
            }
            // The paused state is read back from the service after the toggle instead of being
            // inverted locally.
            await _recordingService.TogglePauseAsync();
            IsRecordingPaused = _recordingService.IsPaused;
            ShowToast(IsRecordingPaused ? L10n.L("toast/paused") : L10n.L("toast/resumed"));
        }


    /// <summary>
    /// Apply the active filter to capture service and render pipeline
    /// </summary>
    public void ApplyFilterToCaptureService()
    {
        // While studio calibration is being synchronized, nothing is applied, so neither the
        // studio nor the capture service receives these values.
        if (_synchronizingStudioCalibration) return;
        // In director mode, values go only to the studio. If the studio is busy, the capture
        // service keeps its previous values.
        if (IsDirectorMode)
        {
            if (!StudioWindow.TrySetPrimaryAdjustments(this,
                new StudioPrimaryAdjustments(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation)))
                ShowToast(StudioText.Busy);
            return;
        }
        // The managed filter values are set before the native call, so they hold the new values
        // even if the native call throws.
        _captureService.FilterBrightness = ActiveFilter.Brightness;
        _captureService.FilterContrast = ActiveFilter.Contrast;
        _captureService.FilterSaturation = ActiveFilter.Saturation;
        // Both the managed properties and the native core receive the same three values, each
        // narrowed to float for the native call.
        if (_captureService.UseNativeCore)
        {
            // Only a missing native library is caught; any other exception from the native call
            // reaches the caller after the managed values are set.
            try
            {
                Interop.CaptureCore.cc_set_bcs(
                    (float)ActiveFilter.Brightness,
                    (float)ActiveFilter.Contrast,
                    (float)ActiveFilter.Saturation);
            }
            catch (DllNotFoundException)
            {
                // Native bridge not loaded; _captureService.* updates above
                // are still used by any legacy consumers.
            }
        }
    }


    /// <summary>Set mirror mode (local display only, no redistribution)</summary>
    public void SetMirror(bool mirrored)
    {
        if (IsDirectorMode)
        {
            // A busy studio leaves mirroring unchanged. The notification below is raised anyway so
            // a bound toggle re-reads the actual value.
            if (!StudioWindow.TrySetPrimaryMirror(this, mirrored))
                ShowToast(StudioText.Busy);
            OnPropertyChanged(nameof(IsMirrored));
            return;
        }
        // Outside director mode, only the capture service's flag changes.
        _captureService.IsMirrored = mirrored;
        // The notification lets bindings re-read the mirrored value from its source.
        OnPropertyChanged(nameof(IsMirrored));
    }


    /// <summary>
    /// Manually mark a highlight point
    /// </summary>
    [RelayCommand]
    private void MarkHighlight()
    {
        if (IsDirectorMode)
        {
            // In director mode the save is started without awaiting it, and the Pro check below
            // does not apply.
            _ = StudioWindow.SaveProgramClipFromMainAsync(this, true);
            return;
        }
        // Without Pro the method returns before telemetry, so a locked press reports nothing.
        if (!RequirePro("pro/highlight_locked")) return;
        // The telemetry call is not awaited.
        TelemetryService.ReportFeatureActionAsync("highlight", "triggered");
        _highlightDetection.MarkHighlight("Manual mark");
        ShowToast(L10n.L("toast/highlight_marked"));
    }


    /// <summary>
    /// Save the last N seconds of replay
    /// </summary>
    [RelayCommand]
    private async Task SaveReplayAsync()
    {
        if (IsDirectorMode)
        {
            // The director-mode clip save is awaited here, unlike the one in MarkHighlight.
            await StudioWindow.SaveProgramClipFromMainAsync(this, false);
            return;
        }
        if (!RequirePro("pro/replay_locked")) return;
        // Admission is taken before the optional delay. The same authority is then used for the
        // reserved creation below.
        var reservationAuthority = CaptureMembershipAdmission(WindowsMembershipFeature.Replay);

        TelemetryService.ReportFeatureActionAsync("replay", "triggered");
        // A positive value delays the save by that many seconds, counting down once per second.
        // For example, 3 shows 3, 2, 1 over about 3 s. Storing the source in _hlExtendCts lets it
        // be cancelled from elsewhere, which aborts without saving.
        var extendDelay = HlExtendSeconds;
        if (extendDelay > 0)
        {
            var cts = new CancellationTokenSource();
            _hlExtendCts = cts;
            Logger.Log("Replay", $"Manual save: post-capture delay {extendDelay}s");
            try
            {
                for (var i = extendDelay; i > 0; i--)
                {
                    // The token is checked before each tick as well as during the delay, so a
                    // cancel between ticks stops the countdown before the next toast.
                    cts.Token.ThrowIfCancellationRequested();
                    HlExtendCountdown = i;
                    ShowToast(string.Format(L10n.L("status/highlight_extending"), i));
                    await Task.Delay(1000, cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns without saving and without a saving toast.
                Logger.Log("Replay", "Manual save: post-capture delay cancelled");
                HlExtendCountdown = 0;
                _hlExtendCts = null;
                cts.Dispose();
                return;
            }
            finally
            {
                HlExtendCountdown = 0;
                _hlExtendCts = null;
                cts.Dispose();
            }
        }

        ShowToast(L10n.L("toast/replay_saving"));
        string? path;
        try
        {
            // The reservation occupies the focus engine's replay lane until the file-specific
            // work validates the complete output BEFORE the owning job activates it. Highlight
            // maintenance, watermark lists, and success analytics all wait for that owner-bound
            // completion instead of briefly raising the engine's new-highlight ceiling first.
            path = await ExecuteReservedCreationAsync<string?>(
                WindowsMembershipFeature.Replay,
                reservationAuthority,
                () => _instantReplay.SaveReplayAsync(MediaFolderStorage.OutputDirectory(
                    Settings.ReplayDirectory, OrganizeMediaByDate)));
        }
        catch (SelvoNor.Entitlement.CreationReservationException ex)
        {
            ShowCreationAdmissionFailure(ex);
            return;
        }
        catch (OperationCanceledException)
        {
            return;
        }
        // A null path means the replay save produced no file.
        if (path != null)
        {
            // The watermark step may return a different path, and the toast, highlight label and
            // file link all use that returned path.
            if (!IsWatermarkRemovalUnlocked)
                path = await _watermarkService.ApplyWatermarkAsync(path);

            // The save is also marked as a highlight only while detection is on; the count and the
            // hourly save count are refreshed so the UI reads the new values.
            if (IsHighlightDetectionEnabled)
            {
                _highlightDetection.MarkHighlight("Manual replay save: " + System.IO.Path.GetFileName(path));
                HighlightCount = _highlightDetection.HighlightCount;
                OnPropertyChanged(nameof(HlHourlySaveCount));
            }

            ShowToast(L10n.L("toast/replay_saved_short") + " — " + System.IO.Path.GetFileName(path), path);
            // Telemetry is reported in milliseconds. Any duration other than 30 or 60 seconds is
            // reported as 15, so Seconds60 sends 60000.
            var replaySeconds = _instantReplay.Duration switch
            {
                ReplayDuration.Seconds30 => 30,
                ReplayDuration.Seconds60 => 60,
                _ => 15
            };
            TelemetryService.ReportFeatureActionAsync("replay", "completed", replaySeconds * 1000, "success");
        }
        else
        {
            // Failure telemetry is reported before the reason toast.
            TelemetryService.ReportFeatureActionAsync("replay", "failed", null, "error");
            // Surface the real reason instead of a generic "too little footage" (which is
            // misleading when the buffer failed to start or was cleared by a format switch).
            var reason = _instantReplay.StartFailed && !string.IsNullOrEmpty(_instantReplay.StartFailReason)
                ? _instantReplay.StartFailReason
                : L10n.L("toast/replay_save_failed_insufficient");
            ShowToast(reason);
        }
    }


    /// <summary>Advance the highlight guide by one step</summary>
    [RelayCommand]
    private void AdvanceHighlightGuide()
    {
        // Guide steps run 0 to 2, and further advances stay at 2.
        if (HighlightGuideStep < 2) HighlightGuideStep++;
    }


    /// <summary>Complete guide and enable highlight detection</summary>
    [RelayCommand]
    private void CompleteHighlightGuide()
    {
        // Writing the setting before ToggleHighlight matters; see the note below.
        AppSettings.Instance.Set("HighlightGuideCompleted", true);
        ShowHighlightGuide = false;
        HighlightGuideStep = 0;
        // The guide-completed setting is written first. Otherwise ToggleHighlight would see the
        // guide as pending and reopen it instead of enabling detection. In director mode this only
        // shows the single-view toast.
        ToggleHighlight();
    }


    /// <summary>Dismiss the guide without enabling highlight detection</summary>
    [RelayCommand]
    private void DismissHighlightGuide()
    {
        // The same completed flag is set as in CompleteHighlightGuide, so the guide does not
        // reopen, but highlight detection is left as it was.
        AppSettings.Instance.Set("HighlightGuideCompleted", true);
        ShowHighlightGuide = false;
        HighlightGuideStep = 0;
    }


    /// <summary>Toggle manual game timer</summary>
    [RelayCommand]
    private void ToggleGameTimer()
    {
        // The decision follows the timer's own state, not the bound flag, so the flag is resynced
        // on every toggle.
        if (_gameTimer.IsRunning)
        {
            _gameTimer.Stop();
            IsGameTimerRunning = false;
        }
        else
        {
            _gameTimer.Start();
            IsGameTimerRunning = true;
        }
    }


    /// <summary>
    /// The help dialogs all return quietly when no main window or XamlRoot exists yet.
    /// </summary>
    [RelayCommand]
    private async Task ShowAboutAsync()
    {
        // Without a main window the chain yields null and the dialog is not shown.
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new AboutDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }


    /// <summary>
    /// Uses the same XamlRoot guard as ShowAboutAsync.
    /// </summary>
    [RelayCommand]
    private async Task ShowShortcutsHelpAsync()
    {
        var root = App.MainWindow?.Content.XamlRoot;
        if (root is null) return;
        var dialog = new ShortcutsHelpDialog { XamlRoot = root };
        await DialogHelper.ShowAsync(dialog, null);
    }

    }
}
