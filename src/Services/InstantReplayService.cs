/*
 * Keeps a rolling buffer of recent capture on one of three backends and, on request, stitches the
 * buffered segment files into one MP4 trimmed to the last N seconds. The three backends are
 * native-core segments driven through CC calls, a SinkWriter replay buffer owned by
 * CaptureService, and a MediaCapture low-lag recording into temp files. Start, stop, save and
 * timer-driven rotation each enter the lifecycle gate, store its epoch in an async-local, drain
 * background finalization, then run their core work through the operation fence with a timeout
 * that invalidates the lifecycle. CheckOperation runs after almost every await and throws once the
 * epoch, capture publication, backend or owner id no longer match. Stop requests are coalesced by
 * the stop-flight gate, which also stamps each start with a command generation that a later stop
 * supersedes. At most two completed segment files are kept beside the current one; older ones are
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using CC = SelvoNor.Interop.CaptureCore;

namespace SelvoNor.Services
{
    /// <summary>
    /// 即時回放管理 — UWP LowLagMediaRecording 快閃模式。
    /// 錄製環形 buffer，輸出隨時間自動刪除。儲存時修剪最近 N 秒為 MP4。
    /// </summary>
    public sealed class InstantReplayService : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Source of the capture generation, backend flags and SinkWriter owner ids that every
        /// start, rotation and save is checked against.
        /// </summary>
        private readonly CaptureService _captureService;
        private LowLagMediaRecording? _lowLagRecording;
        /// <summary>
        /// Set once the low-lag recording's StartAsync returns; together with _lowLagStopped it
        /// ensures StopAsync is called at most once before FinishAsync on stop, save and rotation
        /// paths.
        /// </summary>
        private bool _lowLagStarted;
        private bool _lowLagStopped;
        /// <summary>
        /// Temp file the MediaCapture backend is recording into; it becomes a completed segment on
        /// save or rotation and is deleted by CleanupTempFiles.
        /// </summary>
        private StorageFile? _currentTempFile;
        private System.Timers.Timer? _rotationTimer;
        private bool _isRunning;
        /// <summary>
        /// Backend chosen in StartCoreAsync; the SinkWriter flag is only set when the native core
        /// is not active, so at most one of the two is true.
        /// </summary>
        private bool _usesNativeCore;
        private bool _usesSinkWriter;
        /// <summary>
        /// Capture generation snapshotted at start; CheckOperation and the SinkWriter stop path
        /// compare it with the live generation to detect a source change.
        /// </summary>
        private long _sourceGeneration;
        /// <summary>
        /// Publication token from StartAsync, read and written with Volatile; cleared only after a
        /// stop's core work completes.
        /// </summary>
        private CapturePublicationToken? _capturePublication;
        /// <summary>
        /// Owner id returned by the native start call; zero means no segment has been admitted,
        /// which CheckOperation treats as matching.
        /// </summary>
        private ulong _nativeOwnerId;
        private ulong _sinkWriterOwnerId;
        /// <summary>
        /// Owner whose finalization delegate this service has already taken; lets CheckOperation
        /// and FinalizeSinkWriterOwnedAsync accept the state where CaptureService no longer reports
        /// that owner.
        /// </summary>
        private ulong _sinkFinalizationOwnerId;
        private string? _currentSinkWriterSegPath;
        /// <summary>
        /// Background finalizations started when admission fails or a finalize is in progress;
        /// DrainFinalizationAsync waits on them before the next operation.
        /// </summary>
        private Task<int>? _nativeFinalizationTask;
        private Task<string>? _sinkFinalizationTask;
        private Task? _disposeTask;
        /// <summary>
        /// Set to 1 under _disposeGate when disposal begins; start and publication paths read it to
        /// refuse new running state.
        /// </summary>
        private int _disposeStarted;
        private DateTime _segmentStartTime;
        private AudioService? _audioService;
        private string? _currentNativeSegPath;

        /// <summary>
        /// Stored in an AsyncLocal so each concurrent flow (timer rotation, save, stop) keeps the
        /// epoch it received from the lifecycle gate without overwriting another flow's epoch.
        /// </summary>
        private long _operationEpoch
        {
            get => _operationEpochContext.Value;
            set => _operationEpochContext.Value = value;
        }

        /// <summary>
        /// A start command is current only while no later stop has superseded its generation and
        /// disposal has not begun.
        /// </summary>
        private bool IsRunCommandCurrent(long generation) =>
            _stopFlights.IsCurrent(generation) && Volatile.Read(ref _disposeStarted) == 0;

        /// <summary>
        /// Sets _isRunning and raises StateChanged only inside the publication token's TryPublish
        /// callback, under the state gate, and only if the command generation is still current and
        /// disposal has not started. Returns false when the token is missing or any check rejects,
        /// and the start paths turn that into an OperationCanceledException.
        /// </summary>
        private bool TryPublishRunningState(long generation)
        {
            var publication = Volatile.Read(ref _capturePublication);
            if (publication == null)
                return false;
            bool capturePublished = false;
            publication.TryPublish(() =>
            {
                lock (_statePublishGate)
                {
                    // The running flag is written inside the stop gate's check so a stop that
                    // arrives concurrently cannot be overtaken by this write.
                    if (!_stopFlights.TryRunIfCurrent(generation, () =>
                        {
                            if (Volatile.Read(ref _disposeStarted) != 0)
                                return false;
                            Volatile.Write(ref _isRunning, true);
                            return true;
                        }))
                    {
                        return;
                    }
                    PublishStateSafelyCore(true);
                    capturePublished = true;
                }
            });
            return capturePublished;
        }

        /// <summary>
        /// Takes the same lock as the running publication, so a running and a stopped notification
        /// cannot interleave and leave _isRunning disagreeing with the last event.
        /// </summary>
        private void PublishStoppedStateSafely()
        {
            lock (_statePublishGate)
            {
                Volatile.Write(ref _isRunning, false);
                PublishStateSafelyCore(false);
            }
        }

        private void PublishStateSafelyCore(bool running)
        {
            // Observer exceptions are logged and swallowed, so a failing subscriber cannot abort a
            // start, stop or timeout path.
            try { StateChanged?.Invoke(this, new ReplayStateChangedEventArgs(running)); }
            catch (Exception ex) { Helpers.Logger.Error("Replay", ex, $"Replay running={running} observer failed"); }
        }

        /// <summary>
        /// Passed to the operation fence as its timeout callback: invalidating the lifecycle makes
        /// every outstanding epoch stale, so in-flight work fails its next CheckOperation; the
        /// timer is stopped and stopped state published.
        /// </summary>
        private void InvalidateTimedOutOperation()
        {
            _lifecycle.Invalidate();
            _rotationTimer?.Stop();
            PublishStoppedStateSafely();
        }

        /// <summary>
        /// Throws through the lifecycle gate when this flow's epoch is stale or when any of three
        /// live conditions fails: publication, backend, owner.
        /// </summary>
        private void CheckOperation()
        {
            // The SinkWriter owner is only queried for the SinkWriter backend; otherwise it is
            // zero and ignored.
            ulong directShowOwner = _usesSinkWriter ? _captureService.GetDirectShowReplayOwnerId() : 0UL;
            // The publication is current only if the capture generation is unchanged since start
            // and the token itself still reports current.
            bool publicationCurrent = _sourceGeneration == _captureService.DiagnosticCaptureGeneration
                && Volatile.Read(ref _capturePublication) is { IsCurrent: true };
            // Backend condition: the native flag must match, and for non-native runs the
            // SinkWriter flag must too. Owner condition: a zero stored owner always passes; for
            // SinkWriter, CaptureService reporting zero is accepted when this service already took
            // finalization for that owner (stored 7, taken 7, reported 0 passes).
            _lifecycle.ThrowIfStale(
                _operationEpoch,
                publicationCurrent,
                _usesNativeCore == _captureService.IsNativeCoreActive &&
                    (_usesNativeCore || _usesSinkWriter == _captureService.SupportsSinkWriterRecording),
                (!_usesNativeCore || _nativeOwnerId == 0UL || _nativeOwnerId == CC.cc_get_replay_owner_id()) &&
                (!_usesSinkWriter || _sinkWriterOwnerId == 0UL || directShowOwner == _sinkWriterOwnerId ||
                    directShowOwner == 0UL && _sinkFinalizationOwnerId == _sinkWriterOwnerId));
        }

        /// <summary>
        /// Owner and path are recorded before checking so that, if the operation is stale, the
        /// catch can stop exactly that owner in the background; DrainFinalizationAsync then waits
        /// for that stop before anything else runs.
        /// </summary>
        private void AdmitNativeSegment(string path, ulong owner)
        {
            _nativeOwnerId = owner;
            _currentNativeSegPath = path;
            try
            {
                CheckOperation();
            }
            catch
            {
                PublishStoppedStateSafely();
                _nativeFinalizationTask = Task.Run(() => CC.cc_replay_stop_checked(owner));
                throw;
            }
        }

        /// <summary>
        /// Starts one native segment file for the current native presentation and returns the
        /// native HRESULT, zero meaning success; the owner id comes back through the out parameter.
        /// </summary>
        private int StartNativeReplaySegment(string path, uint bitrate,
            (int rate, int chans, int bits) audioFormat, out ulong owner)
        {
            owner = 0UL;
            var publication = Volatile.Read(ref _capturePublication);
            // Returns a failing code without calling native code when there is no publication, it
            // is stale, or it has no native presentation generation; callers log the code and
            // admit nothing.
            if (publication == null || !publication.IsCurrent || publication.NativePresentationGeneration == 0UL)
                return unchecked((int)0x80004004);
            Helpers.RecordingSourceSync.Apply(false);
            var (width, height) = ResolveReplayTargetExtent();
            var settings = RecordingSettings;
            int codec = (int)(settings?.Codec ?? Models.VideoCodec.H264);
            int rateControl = (int)(settings?.RateControl ?? Models.VideoRateControl.VBR);
            double maxFps = settings?.MaxFps ?? 0d;
            // Audio bitrate in bits per second from kbps clamped to 96–320: the default 192 gives
            // 192000, a setting of 500 gives 320000, and 64 gives 96000.
            uint audioBitrate = (uint)(Math.Clamp(settings?.AudioBitrateKbps ?? 192, 96, 320) * 1000);
            // Extra audio delay from settings, clamped to 0–500 ms.
            int audioDelayMs = Math.Clamp(
                AppSettings.Instance.Get("v21_pro_audio_record_delay_ms", 0), 0, 500);
            try
            {
                return CC.cc_replay_start_for_presentation_ex(path, bitrate, codec, rateControl,
                    width, height, maxFps, audioFormat.rate, audioFormat.chans, audioFormat.bits,
                    audioBitrate, audioDelayMs, publication.NativePresentationGeneration, out owner);
            }
            catch (EntryPointNotFoundException)
            {
                return CC.cc_replay_start_for_presentation_checked(path, bitrate,
                    audioFormat.rate, audioFormat.chans, audioFormat.bits,
                    publication.NativePresentationGeneration, out owner);
            }
        }

        /// <summary>
        /// Starts a SinkWriter replay buffer in the temp folder and records its owner; returns
        /// false without recording an owner when CaptureService fails to start.
        /// </summary>
        private bool StartSinkWriterSegment()
        {
            CheckOperation();
            // When an audio format is active, a zero-length buffer carrying that format and its
            // float flag is fed to the capture service before the buffer starts.
            if (_audioService?.ActivePcmFormat is var activeAudio && activeAudio.HasValue)
            {
                var (rate, ch, bits) = activeAudio.Value;
                _captureService.FeedExternalAudio(Array.Empty<byte>(), 0,
                    rate, ch, bits, 0, _audioService!.ActivePcmIsIeeeFloat);
            }
            bool started = _captureService.StartDirectShowReplayBuffer(Path.GetTempPath(), out var ownerId);
            if (started)
            {
                _sinkWriterOwnerId = ownerId;
                // A new owner resets the taken-finalization marker and the last finalized path, so
                // neither can be mistaken for this segment's.
                _sinkFinalizationOwnerId = 0UL;
                _currentSinkWriterSegPath = null;
                try
                {
                    CheckOperation();
                }
                catch
                {
                    PublishStoppedStateSafely();
                    var finalize = _captureService.TakeDirectShowReplayFinalization(ownerId);
                    if (finalize != null)
                    {
                        _sinkFinalizationOwnerId = ownerId;
                        _sinkFinalizationTask = Task.Run(finalize);
                    }
                    throw;
                }
            }
            return started;
        }

        /// <summary>
        /// Returns false if the fence or either finalization does not finish within the timeout, so
        /// callers abandon their operation. A failed finalization throws and leaves its task field
        /// set, so the owner stays pending.
        /// </summary>
        private async Task<bool> DrainFinalizationAsync()
        {
            if (!await _operationFence.DrainAsync(FinalizationTimeout))
                return false;
            if (_nativeFinalizationTask != null)
            {
                var nativeResult = await MediaFinalization.WaitAsync(_nativeFinalizationTask, FinalizationTimeout);
                if (nativeResult.Status == MediaFinalizationStatus.TimedOut)
                    return false;
                if (nativeResult.Status == MediaFinalizationStatus.Failed)
                    throw new IOException("Replay native finalization failed; owner and material were retained.", nativeResult.Error);
                _nativeFinalizationTask = null;
            }
            if (_sinkFinalizationTask != null)
            {
                var sinkResult = await MediaFinalization.WaitAsync(_sinkFinalizationTask, FinalizationTimeout);
                if (sinkResult.Status == MediaFinalizationStatus.TimedOut)
                    return false;
                if (sinkResult.Status == MediaFinalizationStatus.Failed)
                    throw new IOException("Replay SinkWriter finalization failed; owner and material were retained.", sinkResult.Error);
                // The finalized SinkWriter path is kept so FinalizeSinkWriterOwnedAsync can still
                // return it once CaptureService no longer holds that owner.
                _currentSinkWriterSegPath = await _sinkFinalizationTask;
                _sinkFinalizationTask = null;
            }
            return true;
        }

        /// <summary>
        /// The rotation timers' drain: a failed background finalization keeps its owner and
        /// material (see DrainFinalizationAsync), so the tick is logged and skipped, not thrown.
        /// </summary>
        private async Task<bool> DrainFinalizationForRotationAsync()
        {
            try
            {
                return await DrainFinalizationAsync();
            }
            catch (IOException ex)
            {
                Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
                return false;
            }
        }

        /// <summary>
        /// Reuses a finalization already started, for instance by a failed admission, so the native
        /// stop is issued at most once per owner. A timeout invalidates the lifecycle; any
        /// non-success throws and keeps the task for a later drain.
        /// </summary>
        private async Task<int> FinalizeNativeOwnedAsync()
        {
            ulong owner = _nativeOwnerId;
            if (_nativeFinalizationTask == null)
                _nativeFinalizationTask = Task.Run(() => CC.cc_replay_stop_checked(owner));
            var completed = await MediaFinalization.WaitAsync(_nativeFinalizationTask, FinalizationTimeout);
            if (completed.Status != MediaFinalizationStatus.Succeeded)
            {
                if (completed.Status == MediaFinalizationStatus.TimedOut)
                    InvalidateTimedOutOperation();
                throw new IOException($"Replay Finalize {completed.Status}; material retained", completed.Error);
            }
            // Returns the native result code; callers treat non-zero as failure.
            int hr = await _nativeFinalizationTask;
            _nativeFinalizationTask = null;
            return hr;
        }

        /// <summary>
        /// Checks before and after finalizing, so a stale operation neither starts a stop nor acts
        /// on its result.
        /// </summary>
        private async Task FinalizeNativeSegmentAsync()
        {
            CheckOperation();
            int hr = await FinalizeNativeOwnedAsync();
            CheckOperation();
            if (hr != 0) throw new IOException($"Replay Finalize failed: 0x{hr:X8}");
        }

        /// <summary>
        /// Takes the finalization delegate for the current SinkWriter owner and runs it with the
        /// timeout, returning the finalized file path.
        /// </summary>
        private async Task<string?> FinalizeSinkWriterOwnedAsync()
        {
            ulong owner = _sinkWriterOwnerId;
            var finalize = _captureService.TakeDirectShowReplayFinalization(owner);
            // A null delegate means CaptureService no longer holds the owner: that is expected if
            // this service already took it (return the path stored by the drain) and an error
            // otherwise.
            if (finalize == null)
            {
                if (_sinkFinalizationOwnerId == owner)
                    return _currentSinkWriterSegPath;
                throw new IOException($"Replay SinkWriter owner {owner} disappeared before this service acquired finalization.");
            }
            _sinkFinalizationOwnerId = owner;
            _sinkFinalizationTask = Task.Run(finalize);
            var completed = await MediaFinalization.WaitAsync(_sinkFinalizationTask, FinalizationTimeout);
            if (completed.Status != MediaFinalizationStatus.Succeeded)
            {
                if (completed.Status == MediaFinalizationStatus.TimedOut)
                    InvalidateTimedOutOperation();
                throw new IOException($"Replay Finalize {completed.Status}; material retained", completed.Error);
            }
            _currentSinkWriterSegPath = await _sinkFinalizationTask;
            _sinkFinalizationTask = null;
            return _currentSinkWriterSegPath;
        }

        /// <summary>Replay clip duration (seconds of output).</summary>
        public ReplayDuration Duration { get; set; }

        /// <summary>Whether instant replay is enabled.</summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Index passed to ResolutionLimiter.Apply and LabelForIndex to cap the replay extent.
        /// </summary>
        public int ResolutionLimit
        {
            get => _resolutionLimit;
            set => _resolutionLimit = value;
        }

        public Models.RecordingSettings? RecordingSettings { get; set; }

        /// <summary>
        /// Returns the replay frame size. With the MatchPreview source policy it uses the native
        /// effective preview format, rounded down to even sizes (1921x1081 becomes 1920x1080).
        /// Otherwise, or when that call fails or returns non-positive sizes, it applies the
        /// resolution limit to the current capture size.
        /// </summary>
        private (int w, int h) ResolveReplayTargetExtent()
        {
            int capW = _captureService.CurrentWidth, capH = _captureService.CurrentHeight;
            if (CoreLogic.RecordingSourcePolicy.Parse(
                    Helpers.AppSettings.Instance.Get("recording.source.v1", 2))
                == CoreLogic.RecordingSourceChoice.MatchPreview)
            {
                try
                {
                    // Consume the effective policy, never the UI control.
                    if (CaptureCore.cc_get_effective_preview_output_format(
                            out int pw, out int ph, out _) == 0 && pw > 0 && ph > 0)
                        return ((pw & ~1), (ph & ~1));
                }
                catch { }
            }
            return ResolutionLimiter.Apply(capW, capH, ResolutionLimit);
        }

        /// <summary>
        /// Native bitrate tiers by target width: 2560 and up gives 12 Mbps, 1920–2559 gives 8 Mbps,
        /// anything narrower gives 4 Mbps; a 1920x1080 target yields 8000000.
        /// </summary>
        private uint ComputeNativeCoreReplayBitrate()
        {
            var (rw, _) = ResolveReplayTargetExtent();
            if (rw >= 2560) return 12_000_000;
            if (rw >= 1920) return 8_000_000;
            return 4_000_000;
        }

        /// <summary>
        /// Audio format priority: the audio service's active PCM format, then the native core
        /// format when native is active and all three values are positive, then the capture
        /// service's MF format. (0,0,0) means no audio and is logged as "N".
        /// </summary>
        private (int rate, int chans, int bits) ResolveAudioFormat()
        {
            if (_audioService?.ActivePcmFormat is var a && a.HasValue) return a.Value;
            if (_usesNativeCore &&
                CaptureCore.cc_get_audio_format(out int r, out int c, out int b) == 0
                && r > 0 && c > 0 && b > 0)
                return (r, c, b);
            var h = _captureService.MFAudioFormat;
            return h.Item1 > 0 ? (h.Item1, h.Item2, h.Item3) : (0, 0, 0);
        }

        public bool IsRunning => Volatile.Read(ref _isRunning);

        /// <summary>
        /// True while the fence has pending work, either finalization task is outstanding, or a
        /// stop has not resolved.
        /// </summary>
        public bool HasPendingMediaFinalization =>
            _operationFence.HasPending ||
            Volatile.Read(ref _nativeFinalizationTask) != null ||
            Volatile.Read(ref _sinkFinalizationTask) != null ||
            _stopFlights.HasUnresolvedStop;

        /// <summary>
        /// While true, rotation and segment restarts return without touching the buffer.
        /// </summary>
        public bool IsPausedForRecording { get; private set; }
        public long BufferSizeBytes { get; private set; }  // approximate

        public event EventHandler<string>? ReplaySaved; // path of saved file
        public event EventHandler<ReplayStateChangedEventArgs>? StateChanged;

        /// <summary>
        /// Completed segment paths, oldest first. After each add in rotation and save, the oldest
        /// are deleted until two remain.
        /// </summary>
        private readonly List<string> _completedSegments = new();
        /// <summary>
        /// Serializes operations through TryEnterAsync, hands out epochs and makes older epochs
        /// stale on Invalidate.
        /// </summary>
        private readonly ReplayLifecycleGate _lifecycle = new();
        private readonly AsyncLocal<long> _operationEpochContext = new();
        /// <summary>
        /// Runs core work under FinalizationTimeout, calling the given callback on timeout, and
        /// reports pending work.
        /// </summary>
        private readonly ReplayOperationFence _operationFence = new();
        /// <summary>
        /// Tracks stop requests and start command generations, so a stop supersedes earlier starts
        /// and concurrent stops share one cleanup.
        /// </summary>
        private readonly ReplayStopFlightGate _stopFlights = new();
        private readonly object _statePublishGate = new();
        private readonly object _disposeGate = new();
        /// <summary>
        /// Last successful save time, used for the 3-second cooldown in SaveReplayAsync.
        /// </summary>
        private DateTime _lastSaveTime = DateTime.MinValue;
        private volatile int _resolutionLimit = 1; // default 1080p

        public InstantReplayService(CaptureService captureService)
        {
            _captureService = captureService;
        }

        public AudioService? AudioService
        {
            get => _audioService;
            set => _audioService = value;
        }

        /// <summary>
        /// Begins a new native segment after a save attempt. Failures other than cancellation are
        /// logged and not thrown, so the caller's save result is unaffected; on failure there is
        /// simply no current segment.
        /// </summary>
        private void StartRestartNativeCoreSegment()
        {
            CheckOperation();
            if (!_isRunning || IsPausedForRecording) return;
            try
            {
                string tmpDir = System.IO.Path.GetTempPath();
                // A fresh GUID in the name keeps segment paths unique across restarts.
                string segPath = System.IO.Path.Combine(tmpDir, $"pririlia-replay-{Guid.NewGuid():N}.mp4");
                uint bitrate = ComputeNativeCoreReplayBitrate();
                var audioFormat = ResolveAudioFormat();
                int hr = StartNativeReplaySegment(segPath, bitrate, audioFormat, out ulong owner);
                if (hr == 0)
                {
                    AdmitNativeSegment(segPath, owner);
                    _segmentStartTime = DateTime.UtcNow;
                }
                else
                {
                    Helpers.Logger.Log("Replay", $"StartRestartNativeCoreSegment hr=0x{hr:X8}");
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Log("Replay", $"StartRestartNativeCoreSegment error: {ex.Message}");
            }
        }

        /// <summary>
        /// Native timer tick. The epoch captured at start makes ticks from an earlier run return at
        /// once. It drains, rechecks the epoch, running and paused state, then runs the core under
        /// the fence. The Elapsed handler is an async void lambda, so cancellation is swallowed and
        /// IOException logged here.
        /// </summary>
        private async Task RotateNativeCoreBufferAsync(long expectedEpoch)
        {
            if (!_lifecycle.IsCurrent(expectedEpoch)) return;
            using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
            if (operation == null) return;
            _operationEpoch = operation.Epoch;
            if (!await DrainFinalizationForRotationAsync()) return;
            if (!_lifecycle.IsCurrent(expectedEpoch) || !_lifecycle.IsCurrent(_operationEpoch) ||
                !_isRunning || IsPausedForRecording)
                return;
            try
            {
                CheckOperation();
                await _operationFence.RunAsync(
                    RotateNativeCoreBufferCoreAsync,
                    FinalizationTimeout,
                    InvalidateTimedOutOperation);
            }
            catch (OperationCanceledException) { }
            catch (IOException ex)
            {
                Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
            }
        }

        /// <summary>
        /// Finalizes the current native segment, moves it to the completed list, trims that list to
        /// two and starts the next segment. For example, completed [A,B] plus finished C becomes
        /// [B,C] and A is deleted, with a new current segment D.
        /// </summary>
        private async Task RotateNativeCoreBufferCoreAsync()
        {
            if (!_isRunning || IsPausedForRecording) return;
            try
            {
                // Finalize current segment, swap in a new one
                string? oldPath = _currentNativeSegPath;
                await FinalizeNativeSegmentAsync();
                CheckOperation();

                // Only an existing file is kept, so an empty path left by a failed start is
                // skipped.
                if (!string.IsNullOrEmpty(oldPath) && System.IO.File.Exists(oldPath))
                {
                    lock (_completedSegments)
                    {
                        _completedSegments.Add(oldPath);
                    }
                    lock (_completedSegments)
                    {
                        while (_completedSegments.Count > 2)
                        {
                            string removedPath = _completedSegments[0];
                            _completedSegments.RemoveAt(0);
                            try { System.IO.File.Delete(removedPath); } catch { }
                        }
                    }
                }

                // Start next segment
                string tmpDir = Path.GetTempPath();
                string segPath = Path.Combine(tmpDir, $"pririlia-replay-{Guid.NewGuid():N}.mp4");
                uint bitrate = ComputeNativeCoreReplayBitrate();
                var audioFormat = ResolveAudioFormat();
                int hr = StartNativeReplaySegment(segPath, bitrate, audioFormat, out ulong owner);
                if (hr == 0)
                {
                    AdmitNativeSegment(segPath, owner);
                    _segmentStartTime = DateTime.UtcNow;
                    Helpers.Logger.Log("Replay", $"NativeCore replay rotated → {segPath}");
                }
                else Helpers.Logger.Log("Replay", $"NativeCore replay rotation failed: 0x{hr:X8}");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "RotateNativeCoreBufferAsync failed");
            }
            await Task.CompletedTask;
        }

        public bool StartFailed { get; private set; }
        public string? StartFailReason { get; private set; }

        /// <summary>
        /// Ignores a stale publication and throws if disposal began. Otherwise it waits for any
        /// in-flight stop, enters the lifecycle gate and drains, then resets ownership and runs
        /// StartCoreAsync under the fence. A failed finalization surfaces as StartFailed.
        /// </summary>
        public async Task StartAsync(CapturePublicationToken publication)
        {
            ArgumentNullException.ThrowIfNull(publication);
            if (!publication.IsCurrent) return;
            if (Volatile.Read(ref _disposeStarted) != 0)
                throw new ObjectDisposedException(nameof(InstantReplayService));

            // CaptureStart returns this command's generation and any stop still in flight; the
            // start resumes only if that stop succeeded and no newer command replaced this one.
            var (commandGeneration, priorStop) = _stopFlights.CaptureStart();
            if (priorStop != null)
            {
                await priorStop.ConfigureAwait(false);
                if (!_stopFlights.TryResumeAfterSuccessfulStop(commandGeneration, priorStop))
                    return;
                if (Volatile.Read(ref _disposeStarted) != 0)
                    throw new ObjectDisposedException(nameof(InstantReplayService));
            }
            if (!IsRunCommandCurrent(commandGeneration) || !publication.IsCurrent) return;

            // The capture generation and backend flags are snapshotted before waiting on the gate;
            // if any change while waiting, the start is dropped at the check below.
            long requestedGeneration = _captureService.DiagnosticCaptureGeneration;
            bool requestedNative = _captureService.IsNativeCoreActive;
            bool requestedSinkWriter = _captureService.SupportsSinkWriterRecording;

            using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
            if (operation == null) return;
            if (!IsRunCommandCurrent(commandGeneration) || !publication.IsCurrent) return;
            _operationEpoch = operation.Epoch;
            if (!await DrainFinalizationAsync()) return;
            if (!IsRunCommandCurrent(commandGeneration) || !_lifecycle.IsCurrent(_operationEpoch) ||
                !publication.IsCurrent)
                return;
            if (IsRunning || !IsEnabled ||
                requestedGeneration != _captureService.DiagnosticCaptureGeneration ||
                requestedNative != _captureService.IsNativeCoreActive ||
                requestedSinkWriter != _captureService.SupportsSinkWriterRecording)
                return;

            // A low-lag recording left over from a failed stop blocks a new start; the state is
            // reported through StartFailed instead of overwriting the recording.
            if (_lowLagRecording != null)
            {
                StartFailed = true;
                StartFailReason = "Replay cleanup is incomplete; retained material requires recovery";
                return;
            }

            // Owner ids, paths and the segment list are reset before the core runs, so
            // CheckOperation starts from "no owner admitted".
            _sourceGeneration = requestedGeneration;
            Volatile.Write(ref _capturePublication, publication);
            _completedSegments.Clear();
            _currentNativeSegPath = null;
            _currentTempFile = null;
            _currentSinkWriterSegPath = null;
            _nativeOwnerId = 0UL;
            _sinkWriterOwnerId = 0UL;
            _sinkFinalizationOwnerId = 0UL;
            try
            {
                await _operationFence.RunAsync(
                    () => StartCoreAsync(commandGeneration),
                    FinalizationTimeout,
                    InvalidateTimedOutOperation);
            }
            catch (OperationCanceledException) { }
            catch (IOException ex)
            {
                StartFailed = true;
                StartFailReason = ex.Message;
                Helpers.Logger.Error("Replay", ex, "Replay Start retained its pending owner");
            }
        }

        /// <summary>
        /// Chooses the backend from the capture service, starts its first segment, publishes
        /// running state and starts a rotation timer bound to this operation's epoch. Failures set
        /// StartFailed and publish stopped; a superseded command throws cancellation.
        /// </summary>
        private async Task StartCoreAsync(long commandGeneration)
        {
            if (IsRunning || !IsEnabled || !IsRunCommandCurrent(commandGeneration)) return;

            StartFailed = false;
            StartFailReason = null;
            IsPausedForRecording = false;

            _usesNativeCore = _captureService.IsNativeCoreActive;
            _usesSinkWriter = !_usesNativeCore && _captureService.SupportsSinkWriterRecording;
            var backend = _usesNativeCore ? "NativeCore (C++)" :
                          _usesSinkWriter ? "MFSourceReader→SinkWriter" : "MediaCapture";
            Helpers.Logger.Log("Replay", $"StartAsync: backend={backend}, enabled={IsEnabled}");

            if (_usesNativeCore)
            {
                try
                {
                    string tmpDir = System.IO.Path.GetTempPath();
                    string segPath = System.IO.Path.Combine(tmpDir,
                        $"pririlia-replay-{Guid.NewGuid():N}.mp4");
                    uint bitrate = ComputeNativeCoreReplayBitrate();
                    var audioFormat = ResolveAudioFormat();
                    int hr = StartNativeReplaySegment(segPath, bitrate, audioFormat, out ulong owner);
                    if (hr != 0)
                    {
                        Helpers.Logger.Log("Replay", $"NativeCore cc_replay_start failed: 0x{hr:X8}");
                        StartFailed = true; StartFailReason = $"NativeCore replay buffer failed: 0x{hr:X8}";
                        PublishStoppedStateSafely();
                        return;
                    }
                    // The segment is admitted, and so checked for staleness, before running state
                    // is published.
                    AdmitNativeSegment(segPath, owner);
                    _completedSegments.Clear();
                    _segmentStartTime = DateTime.UtcNow;
                    if (!TryPublishRunningState(commandGeneration))
                        throw new OperationCanceledException("A newer replay command superseded this start.");
                    // Native segments rotate every 60 s; with two completed segments kept, roughly
                    // two to three minutes of material exist on disk.
                    _rotationTimer = new System.Timers.Timer(60_000); // 60s per segment
                    long rotationEpoch = _operationEpoch;
                    // The handler captures the start's epoch, so once stop or a timeout
                    // invalidates the lifecycle, later ticks return without work.
                    _rotationTimer.Elapsed += async (_, _) => await RotateNativeCoreBufferAsync(rotationEpoch);
                    _rotationTimer.Start();
                    Helpers.Logger.Log("Replay",
                        $"✓ Replay buffer started (NativeCore): {segPath} @ {bitrate / 1_000_000.0:F1}Mbps audio={(audioFormat.rate > 0 ? "Y" : "N")}");
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Helpers.Logger.Error("Replay", ex, "NativeCore replay buffer start failed");
                    StartFailed = true; StartFailReason = $"NativeCore replay error: {ex.Message}";
                    PublishStoppedStateSafely();
                }
                return;
            }

            if (_usesSinkWriter)
            {
                // SinkWriter backend: one owner-backed buffer, rotated every 120 s by finalizing
                // it and starting a new owner.
                if (!StartSinkWriterSegment())
                {
                    Helpers.Logger.Log("Replay", "SinkWriter replay buffer failed to start");
                    StartFailed = true;
                    StartFailReason = "Replay buffer failed to start — SinkWriter error";
                    PublishStoppedStateSafely();
                    return;
                }
                _segmentStartTime = DateTime.UtcNow;
                if (!TryPublishRunningState(commandGeneration))
                    throw new OperationCanceledException("A newer replay command superseded this start.");
                _rotationTimer = new System.Timers.Timer(120_000);
                long rotationEpoch = _operationEpoch;
                _rotationTimer.Elapsed += async (_, _) => await RotateDirectShowBufferAsync(rotationEpoch);
                _rotationTimer.Start();

                Helpers.Logger.Log("Replay", "✓ Replay buffer started (SinkWriter)");
                return;
            }

            // MediaCapture backend: records into a temp file through a low-lag recording.
            var mediaCapture = await _captureService.GetOrCreateMediaCaptureForRecordingAsync();
            CheckOperation();
            if (mediaCapture == null)
            {
                Helpers.Logger.Log("Replay", "Cannot start — no MediaCapture available for recording");
                StartFailed = true;
                StartFailReason = "Replay buffer failed to start — device does not support recording";
                PublishStoppedStateSafely();
                return;
            }

            try
            {
                // Use local temp dir (NOT user output folder) - keep output folder clean
                var tempDir = await StorageFolder.GetFolderFromPathAsync(System.IO.Path.GetTempPath());
                CheckOperation();
                _currentTempFile = await tempDir.CreateFileAsync(
                    $"pririlia-replay-{Guid.NewGuid():N}.mp4", CreationCollisionOption.GenerateUniqueName);
                CheckOperation();

                var profile = CreateReplayProfile();
                _lowLagStarted = false;
                _lowLagStopped = false;
                // The started and stopped flags are reset before preparing, so a failure here
                // leaves StopCoreAsync skipping StopAsync and only calling FinishAsync.
                _lowLagRecording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(profile, _currentTempFile);
                CheckOperation();
                await _lowLagRecording.StartAsync();
                _lowLagStarted = true;
                CheckOperation();

                _segmentStartTime = DateTime.UtcNow;
                if (!TryPublishRunningState(commandGeneration))
                    throw new OperationCanceledException("A newer replay command superseded this start.");
                _rotationTimer = new System.Timers.Timer(120_000);
                long rotationEpoch = _operationEpoch;
                _rotationTimer.Elapsed += async (_, _) => await RotateBufferAsync(rotationEpoch);
                _rotationTimer.Start();

                Helpers.Logger.Log("Replay", $"✓ Replay buffer started: {profile.Video.Width}x{profile.Video.Height} @ {profile.Video.Bitrate / 1e6:F1} Mbps → {_currentTempFile.Path}");
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Failed to start replay buffer");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                PublishStoppedStateSafely();
            }
        }

        public Task StopAsync() => GetOrStartStopTask();

        /// <summary>
        /// Only the request that begins a cleanup invalidates the lifecycle, making in-flight
        /// operations stale. Stopped state is published on every call, and the cleanup runs once,
        /// with later callers sharing its task.
        /// </summary>
        private Task GetOrStartStopTask()
        {
            var request = _stopFlights.RequestStop();
            if (request.StartsCleanup)
                _lifecycle.Invalidate();
            PublishStoppedStateSafely();
            if (request.Completion != null)
                _ = CompleteStopAsync(request.Completion);
            return request.StopTask;
        }

        /// <summary>
        /// Maps the outcome of the stop to the shared completion: success, cancellation with its
        /// token, or the exception.
        /// </summary>
        private async Task CompleteStopAsync(TaskCompletionSource completion)
        {
            try
            {
                await StopLifecycleAsync().ConfigureAwait(false);
                completion.TrySetResult();
            }
            catch (OperationCanceledException ex)
            {
                completion.TrySetCanceled(ex.CancellationToken);
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }

        /// <summary>
        /// Unlike start and save, a timeout on the gate or drain throws, so the stop task faults
        /// and the pending owner stays recorded. The publication is cleared only after
        /// StopCoreAsync completes.
        /// </summary>
        private async Task StopLifecycleAsync()
        {
            using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
            if (operation == null)
                throw new TimeoutException("Replay lifecycle owner did not release before the shutdown deadline; owner and material were retained.");
            _operationEpoch = operation.Epoch;
            if (!await DrainFinalizationAsync())
                throw new TimeoutException("Replay finalization did not drain before the shutdown deadline; owner and material were retained.");
            try
            {
                await _operationFence.RunAsync(
                    StopCoreAsync,
                    FinalizationTimeout,
                    InvalidateTimedOutOperation);
                Volatile.Write(ref _capturePublication, null);
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Replay stop retained recovery material");
                throw;
            }
        }

        private async Task StopCoreAsync()
        {
            // The timer is disposed first, so no rotation can begin while the buffer is being
            // finalized.
            _rotationTimer?.Stop();
            _rotationTimer?.Dispose();
            _rotationTimer = null;

            if (_usesNativeCore)
            {
                try
                {
                    int hr = await FinalizeNativeOwnedAsync();
                    // Passing true for the other three conditions means only the epoch can make
                    // the stop stale, even if the capture source has changed.
                    _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                    if (hr != 0)
                        throw new IOException($"Replay Finalize failed: 0x{hr:X8}; material retained");
                    // Segment files are deleted only after native finalization returned zero;
                    // every throw above leaves them on disk.
                    if (!string.IsNullOrEmpty(_currentNativeSegPath) && System.IO.File.Exists(_currentNativeSegPath))
                    {
                        try { System.IO.File.Delete(_currentNativeSegPath); } catch { }
                    }
                    _currentNativeSegPath = null;
                    lock (_completedSegments)
                    {
                        foreach (var seg in _completedSegments)
                        {
                            try { System.IO.File.Delete(seg); } catch { }
                        }
                        _completedSegments.Clear();
                    }
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Helpers.Logger.Error("Replay", ex, "NativeCore replay stop retained recovery material");
                    throw;
                }
                Helpers.Logger.Log("Replay", "Replay buffer stopped (NativeCore)");
                return;
            }

            if (_usesSinkWriter)
            {
                // The SinkWriter stop refuses to finalize once the capture generation changed or
                // SinkWriter recording is no longer supported, leaving owner and files in place.
                if (_sourceGeneration != _captureService.DiagnosticCaptureGeneration ||
                    !_captureService.SupportsSinkWriterRecording)
                    throw new IOException("Replay source changed before SinkWriter finalization; owner and material were retained.");
                string? finalized = await FinalizeSinkWriterOwnedAsync();
                _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                // A null path means finalization did not hand back its file, so cleanup is skipped
                // and the error raised.
                if (finalized == null)
                    throw new IOException("Replay SinkWriter finalization did not return its owned file; material was retained.");
                try { System.IO.File.Delete(finalized); } catch { }
                CleanupTempFiles();
                Helpers.Logger.Log("Replay", "Replay buffer stopped (SinkWriter)");
                return;
            }

            try
            {
                if (_lowLagRecording != null)
                {
                    // StopAsync only if the recording started and was not yet stopped by a save or
                    // rotation; FinishAsync is always called on a non-null recording.
                    if (_lowLagStarted && !_lowLagStopped)
                    {
                        await _lowLagRecording.StopAsync();
                        _lowLagStopped = true;
                        _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                    }
                    await _lowLagRecording.FinishAsync();
                    _lifecycle.ThrowIfStale(_operationEpoch, true, true, true);
                    // The recording reference is cleared only after FinishAsync succeeds; a
                    // non-null leftover later blocks StartAsync.
                    _lowLagRecording = null;
                }
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Error stopping replay buffer");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                throw;
            }
            CleanupTempFiles();
            Helpers.Logger.Log("Replay", "Replay buffer stopped");
        }

        /// <summary>
        /// Stops rotation and marks the buffer paused without finalizing anything; it has no effect
        /// when not running.
        /// </summary>
        public void PauseForRecording()
        {
            if (!_isRunning) return;
            IsPausedForRecording = true;
            _rotationTimer?.Stop();
        }

        /// <summary>
        /// Clears the pause and restarts the existing timer; it has no effect when not running.
        /// </summary>
        public void ResumeAfterRecording()
        {
            if (!_isRunning) return;
            IsPausedForRecording = false;
            _rotationTimer?.Start();
        }

        /// <summary>
        /// Polls every 50 ms until the file is over 4096 bytes and its length is unchanged between
        /// two polls (10000 then 10000 returns true after about 50 ms). At the deadline it returns
        /// whether the file exists and exceeds 4096 bytes. Read errors are ignored while polling;
        /// callers do not use the result.
        /// </summary>
        private static async Task<bool> WaitForStableMediaFileAsync(string? path, int timeoutMs = 1500)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            long lastLength = -1;

            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        var length = new System.IO.FileInfo(path).Length;
                        if (length > 4096 && length == lastLength)
                            return true;
                        lastLength = length;
                    }
                }
                catch
                {
                    // File may still be held by native muxer/Media Foundation.
                }

                await Task.Delay(50).ConfigureAwait(true);
            }

            return System.IO.File.Exists(path) && new System.IO.FileInfo(path).Length > 4096;
        }

        /// <summary>
        /// Fast trimming when capture is below 3840 wide and below 2160 high, Precise otherwise:
        /// 2560x1440 is Fast, 3840x2160 is Precise.
        /// </summary>
        private MediaTrimmingPreference ReplayTrimmingPreference =>
            (_captureService.CurrentWidth < 3840 && _captureService.CurrentHeight < 2160)
                ? MediaTrimmingPreference.Fast
                : MediaTrimmingPreference.Precise;

        /// <summary>
        /// Maximum clip length for the selected duration; unknown values use 30 s.
        /// </summary>
        public int BufferSeconds => Duration switch
        {
            ReplayDuration.Seconds15 => 15,
            ReplayDuration.Seconds30 => 30,
            ReplayDuration.Seconds60 => 60,
            _ => 30
        };

        /// <summary>
        /// Returns the saved path, or null for every failure, timeout, stale state, not-running
        /// state or cooldown, so callers never get an exception. Cooldown is skipped when
        /// ignoreCooldown is set.
        /// </summary>
        public async Task<string?> SaveReplayAsync(string outputDirectory,
            double? lastSeconds = null,
            bool ignoreCooldown = false)
        {
            using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
            if (operation == null) return null;
            _operationEpoch = operation.Epoch;
            if (!await DrainFinalizationAsync()) return null;
            if (!_lifecycle.IsCurrent(_operationEpoch)) return null;
            try
            {
                CheckOperation();
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            if (!_isRunning)
            {
                Helpers.Logger.Log("Replay", "SaveReplayAsync: not running, returning null");
                StartFailed = true;
                StartFailReason = _usesNativeCore
                    ? Helpers.L10n.L("windows/replay/enable_buffer_first")
                    : "Replay buffer is not running";
                return null;
            }
            // Example: a save 2 s after the previous one returns null; one at 3 s or later
            // proceeds.
            if (!ignoreCooldown && (DateTime.UtcNow - _lastSaveTime).TotalSeconds < 3)
            {
                Helpers.Logger.Log("Replay", "SaveReplayAsync: cooldown active (3s), skip");
                return null;
            }
            try
            {
                return await _operationFence.RunAsync(
                    () => SaveReplayInternalAsync(outputDirectory, lastSeconds),
                    FinalizationTimeout,
                    InvalidateTimedOutOperation);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (IOException ex)
            {
                Helpers.Logger.Error("Replay", ex, "Replay Save retained its pending owner");
                return null;
            }
        }

        /// <summary>
        /// Finalizes the current segment, builds a composition from completed segments plus that
        /// one, trims from the front to the requested length and renders atomically. It then starts
        /// a new segment and raises ReplaySaved.
        /// </summary>
        private async Task<string?> SaveReplayInternalAsync(string outputDirectory,
            double? lastSeconds = null)
        {
            StartFailed = false;
            StartFailReason = null;

            // lastSeconds is rounded up and clamped to 1..BufferSeconds: with a 30 s buffer, 12.3
            // gives 13, 45 gives 30 and 0.2 gives 1. NaN, infinity, zero or negative values keep
            // the full buffer length.
            int requestedSeconds = BufferSeconds;
            if (lastSeconds.HasValue && double.IsFinite(lastSeconds.Value)
                && lastSeconds.Value > 0)
            {
                requestedSeconds = Math.Clamp(
                    (int)Math.Ceiling(lastSeconds.Value),
                    1, requestedSeconds);
            }

            if (_usesNativeCore)
            {
                // Records whether the native segment was finalized, so the catch knows whether a
                // new segment has to be started.
                bool segmentFinalized = false;
                try
                {
                    await FinalizeNativeSegmentAsync();
                    segmentFinalized = true;
                    CheckOperation();
                    await WaitForStableMediaFileAsync(_currentNativeSegPath);
                    CheckOperation();

                    var segments = new List<string>();
                    lock (_completedSegments)
                    {
                        segments.AddRange(_completedSegments);
                    }
                    // Also include current segment file if it finished
                    if (!string.IsNullOrEmpty(_currentNativeSegPath) &&
                        System.IO.File.Exists(_currentNativeSegPath))
                    {
                        segments.Add(_currentNativeSegPath);
                    }

                    // No segment files at all: restart recording and report nothing.
                    if (segments.Count == 0)
                    {
                        Helpers.Logger.Log("Replay", "NativeCore save: no segments yet (just started?)");
                        StartRestartNativeCoreSegment();
                        return null;
                    }

                    Helpers.Logger.Log("Replay",
                        $"NativeCore save: stitching {segments.Count} segments, trim to last {requestedSeconds}s");
                    var composition = new MediaComposition();
                    TimeSpan totalDuration = TimeSpan.Zero;
                    foreach (var seg in segments)
                    {
                        // Files removed meanwhile are skipped, and a segment that fails to load is
                        // logged and skipped, so one corrupt file does not abort the save.
                        if (!System.IO.File.Exists(seg)) continue;
                        try
                        {
                            var segFile = await StorageFile.GetFileFromPathAsync(seg);
                            CheckOperation();
                            var clip = await MediaClip.CreateFromFileAsync(segFile);
                            CheckOperation();
                            composition.Clips.Add(clip);
                            totalDuration += clip.OriginalDuration;
                        }
                        catch (OperationCanceledException) { throw; }
                        catch (Exception ex)
                        {
                            Helpers.Logger.Log("Replay", $"Skip bad segment {Path.GetFileName(seg)}: {ex.Message}");
                        }
                    }

                    // Under one second of material counts as "still filling". The finalized
                    // current segment is kept as completed, so the next save can use it, and a new
                    // segment is started.
                    if (totalDuration.TotalSeconds < 1.0 || composition.Clips.Count == 0)
                    {
                        StartFailed = true;
                        StartFailReason = Helpers.L10n.L("windows/replay/buffer_preparing", totalDuration.TotalSeconds);
                        Helpers.Logger.Log("Replay", $"NativeCore save: total duration only {totalDuration.TotalSeconds:F1}s — buffer still filling, skip");
                        // Move partially-written current segment to completed list so next restart doesn't lose it
                        if (!string.IsNullOrEmpty(_currentNativeSegPath) &&
                            System.IO.File.Exists(_currentNativeSegPath))
                        {
                            lock (_completedSegments)
                            {
                                _completedSegments.Add(_currentNativeSegPath);
                            }
                            _currentNativeSegPath = null;
                        }
                        // 防呆：既然這次 save 失敗，把 native 重開新 segment 繼續錄
                        StartRestartNativeCoreSegment();
                        return null;
                    }

                    // Trims whole clips from the front, then part of the next. For 60 s, 60 s and
                    // 25 s clips (145 s) with 30 s requested, drop is 115: the first clip is
                    // removed (55 left) and 55 s trimmed from the second, leaving 5 s + 25 s = 30
                    // s.
                    var drop = totalDuration - TimeSpan.FromSeconds(requestedSeconds);
                    if (drop > TimeSpan.Zero)
                    {
                        var toTrim = drop;
                        while (toTrim > TimeSpan.Zero && composition.Clips.Count > 0)
                        {
                            var clip = composition.Clips[0];
                            var clipDur = clip.OriginalDuration - clip.TrimTimeFromStart;
                            if (toTrim >= clipDur)
                            {
                                composition.Clips.RemoveAt(0);
                                toTrim -= clipDur;
                            }
                            else
                            {
                                clip.TrimTimeFromStart += toTrim;
                                toTrim = TimeSpan.Zero;
                            }
                        }
                    }

                    Directory.CreateDirectory(outputDirectory);
                    // The final name carries local time and the requested length;
                    // RenderReplayAtomicallyAsync renders under a temporary name first.
                    var outputPath = Path.Combine(outputDirectory,
                        $"Replay-{DateTime.Now:yyyyMMdd-HHmmss}-{requestedSeconds}s.mp4");
                    var folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
                    CheckOperation();
                    var file = await RenderReplayAtomicallyAsync(composition, folder, Path.GetFileName(outputPath));
                    CheckOperation();

                    Helpers.Logger.Log("Replay", $"✓ Replay saved (NativeCore): {file.Path} ({totalDuration.TotalSeconds:F0}s → {requestedSeconds}s)");
                    // After a successful render, the finalized current segment becomes completed
                    // material for later saves, and the list is capped at two again.
                    if (!string.IsNullOrEmpty(_currentNativeSegPath) &&
                        System.IO.File.Exists(_currentNativeSegPath))
                    {
                        lock (_completedSegments)
                        {
                            _completedSegments.Add(_currentNativeSegPath);
                            while (_completedSegments.Count > 2)
                            {
                                string old = _completedSegments[0];
                                _completedSegments.RemoveAt(0);
                                try { System.IO.File.Delete(old); } catch { }
                            }
                        }
                        _currentNativeSegPath = null;
                    }
                    // Reset before restarting, so the catch below does not start a second segment
                    // if the restart path or the following check throws.
                    segmentFinalized = false;
                    StartRestartNativeCoreSegment();
                    CheckOperation();
                    _lastSaveTime = DateTime.UtcNow;
                    ReplaySaved?.Invoke(this, file.Path);
                    return file.Path;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    Helpers.Logger.Error("Replay", ex, "NativeCore save failed");
                    StartFailed = true;
                    StartFailReason = $"Replay save failed: {ex.Message}";
                    // A new segment is started only if the old one was finalized; otherwise the
                    // native owner still holds the current segment.
                    if (segmentFinalized)
                    {
                        if (!string.IsNullOrEmpty(_currentNativeSegPath) &&
                            System.IO.File.Exists(_currentNativeSegPath))
                        {
                            lock (_completedSegments)
                            {
                                _completedSegments.Add(_currentNativeSegPath);
                            }
                            _currentNativeSegPath = null;
                        }
                        StartRestartNativeCoreSegment();
                    }
                    return null;
                }
            }

            if (_usesSinkWriter)
            {
                try
                {
                    CheckOperation();
                    // Finalizing hands over the SinkWriter file for this segment; a null result
                    // means no file was produced.
                    string? completedFile = await FinalizeSinkWriterOwnedAsync();
                    CheckOperation();
                    if (completedFile == null)
                        throw new IOException("Replay Finalize failed; material retained");
                    await WaitForStableMediaFileAsync(completedFile);
                    CheckOperation();

                    var segments = new List<string>(_completedSegments);
                    if (System.IO.File.Exists(completedFile))
                        segments.Add(completedFile);

                    if (segments.Count == 0)
                    {
                        Helpers.Logger.Log("Replay", "No replay segments available");
                        RestartSinkWriterSegment();
                        return null;
                    }

                    Helpers.Logger.Log("Replay", $"Saving replay (SinkWriter): last {requestedSeconds}s from {segments.Count} segments");
                    var composition = new MediaComposition();
                    TimeSpan totalDuration = TimeSpan.Zero;

                    foreach (var seg in segments)
                    {
                        if (!System.IO.File.Exists(seg)) continue;
                        try
                        {
                            var segFile = await StorageFile.GetFileFromPathAsync(seg);
                            CheckOperation();
                            var clip = await MediaClip.CreateFromFileAsync(segFile);
                            CheckOperation();
                            composition.Clips.Add(clip);
                            totalDuration += clip.OriginalDuration;
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Helpers.Logger.Log("Replay", $"Skip bad segment {Path.GetFileName(seg)}: {ex.Message}");
                        }
                    }

                    if (totalDuration.TotalSeconds < 1.0 || composition.Clips.Count == 0)
                    {
                        StartFailed = true;
                        StartFailReason = Helpers.L10n.L("windows/replay/buffer_preparing", totalDuration.TotalSeconds);
                        Helpers.Logger.Log("Replay", $"Buffer insufficient ({totalDuration.TotalSeconds:F2}s < 1.0s), keep segments and retry");
                        // The finalized file is kept as completed material before a new owner is
                        // started, so later saves can still use it.
                        if (!string.IsNullOrEmpty(completedFile) && System.IO.File.Exists(completedFile))
                        {
                            lock (_completedSegments)
                            {
                                _completedSegments.Add(completedFile);
                            }
                        }
                        RestartSinkWriterSegment();
                        return null;
                    }

                    var dropSinkWriter = totalDuration - TimeSpan.FromSeconds(requestedSeconds);
                    if (dropSinkWriter > TimeSpan.Zero)
                    {
                        var toTrim = dropSinkWriter;
                        while (toTrim > TimeSpan.Zero && composition.Clips.Count > 0)
                        {
                            var clip = composition.Clips[0];
                            var clipDur = clip.OriginalDuration - clip.TrimTimeFromStart;
                            if (toTrim >= clipDur)
                            {
                                composition.Clips.RemoveAt(0);
                                toTrim -= clipDur;
                            }
                            else
                            {
                                clip.TrimTimeFromStart += toTrim;
                                toTrim = TimeSpan.Zero;
                            }
                        }
                    }

                    Directory.CreateDirectory(outputDirectory);
                    var outputPath = Path.Combine(outputDirectory,
                        $"Replay-{DateTime.Now:yyyyMMdd-HHmmss}-{requestedSeconds}s.mp4");
                    var folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
                    CheckOperation();
                    var file = await RenderReplayAtomicallyAsync(composition, folder, Path.GetFileName(outputPath));
                    CheckOperation();

                    Helpers.Logger.Log("Replay", $"✓ Replay saved (SinkWriter): {file.Path} ({totalDuration.TotalSeconds:F0}s total → {requestedSeconds}s)");
                    // The just-saved segment stays as completed material, capped at two files.
                    if (!string.IsNullOrEmpty(completedFile) && System.IO.File.Exists(completedFile))
                    {
                        lock (_completedSegments)
                        {
                            _completedSegments.Add(completedFile);
                            while (_completedSegments.Count > 2)
                            {
                                string old = _completedSegments[0];
                                _completedSegments.RemoveAt(0);
                                try { System.IO.File.Delete(old); } catch { }
                            }
                        }
                    }

                    // A new SinkWriter owner is started after every save; if that fails,
                    // RestartSinkWriterSegment stops rotation and publishes stopped.
                    RestartSinkWriterSegment();
                    CheckOperation();
                    _lastSaveTime = DateTime.UtcNow;
                    ReplaySaved?.Invoke(this, file.Path);
                    return file.Path;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Helpers.Logger.Error("Replay", ex, "Failed to save replay (SinkWriter)");
                    try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                    return null;
                }
            }

            try
            {
                // The low-lag recording must be stopped and finished before its file can be read
                // as a clip; the reference is cleared so a restart can prepare a new one.
                if (_lowLagRecording != null)
                {
                    if (_lowLagStarted && !_lowLagStopped)
                    {
                        await _lowLagRecording.StopAsync();
                        _lowLagStopped = true;
                    }
                    CheckOperation();
                    // FinishAsync can wait for MediaCapture preview/video-record task chains.
                    await _lowLagRecording.FinishAsync();
                    CheckOperation();
                    _lowLagRecording = null;
                }

                await WaitForStableMediaFileAsync(_currentTempFile?.Path);
                CheckOperation();

                var segments = new List<string>(_completedSegments);
                if (_currentTempFile != null && System.IO.File.Exists(_currentTempFile.Path))
                    segments.Add(_currentTempFile.Path);

                // No material: start a new recording and return null.
                if (segments.Count == 0)
                {
                    Helpers.Logger.Log("Replay", "No replay segments available (MediaCapture)");
                    await RestartBufferAsync();
                    CheckOperation();
                    return null;
                }

                Helpers.Logger.Log("Replay", $"Saving replay: last {requestedSeconds}s from {segments.Count} segments");

                var composition = new MediaComposition();
                TimeSpan totalDuration = TimeSpan.Zero;

                foreach (var segPath in segments)
                {
                    if (!System.IO.File.Exists(segPath)) continue;
                    try
                    {
                        var segFile = await StorageFile.GetFileFromPathAsync(segPath);
                        CheckOperation();
                        var clip = await MediaClip.CreateFromFileAsync(segFile);
                        CheckOperation();
                        composition.Clips.Add(clip);
                        totalDuration += clip.OriginalDuration;
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Helpers.Logger.Log("Replay", $"Skip bad segment {Path.GetFileName(segPath)}: {ex.Message}");
                    }
                }

                if (totalDuration.TotalSeconds < 1.0 || composition.Clips.Count == 0)
                {
                    StartFailed = true;
                    StartFailReason = Helpers.L10n.L("windows/replay/buffer_preparing", totalDuration.TotalSeconds);
                    Helpers.Logger.Log("Replay", $"Buffer insufficient ({totalDuration.TotalSeconds:F2}s < 1.0s), keep segments and retry");
                    await RestartBufferAsync();
                    CheckOperation();
                    return null;
                }

                var dropMediaCapture = totalDuration - TimeSpan.FromSeconds(requestedSeconds);
                if (dropMediaCapture > TimeSpan.Zero)
                {
                    var toTrim = dropMediaCapture;
                    while (toTrim > TimeSpan.Zero && composition.Clips.Count > 0)
                    {
                        var clip = composition.Clips[0];
                        var clipDur = clip.OriginalDuration - clip.TrimTimeFromStart;
                        if (toTrim >= clipDur)
                        {
                            composition.Clips.RemoveAt(0);
                            toTrim -= clipDur;
                        }
                        else
                        {
                            clip.TrimTimeFromStart += toTrim;
                            toTrim = TimeSpan.Zero;
                        }
                    }
                }

                Directory.CreateDirectory(outputDirectory);
                var outputPath = Path.Combine(outputDirectory,
                    $"Replay-{DateTime.Now:yyyyMMdd-HHmmss}-{requestedSeconds}s.mp4");
                var folder = await StorageFolder.GetFolderFromPathAsync(outputDirectory);
                CheckOperation();
                var file = await RenderReplayAtomicallyAsync(composition, folder, Path.GetFileName(outputPath));
                CheckOperation();

                Helpers.Logger.Log("Replay", $"✓ Replay saved: {file.Path} ({totalDuration.TotalSeconds:F0}s total → {requestedSeconds}s)");

                // The finished temp file joins the completed list, capped at two, and is cleared
                // so RestartBufferAsync creates a new one.
                if (_currentTempFile != null && System.IO.File.Exists(_currentTempFile.Path))
                {
                    lock (_completedSegments)
                    {
                        _completedSegments.Add(_currentTempFile.Path);
                        while (_completedSegments.Count > 2)
                        {
                            string old = _completedSegments[0];
                            _completedSegments.RemoveAt(0);
                            try { System.IO.File.Delete(old); } catch { }
                        }
                    }
                    _currentTempFile = null;
                }

                await RestartBufferAsync();
                CheckOperation();
                _lastSaveTime = DateTime.UtcNow;
                ReplaySaved?.Invoke(this, file.Path);
                return file.Path;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Failed to save replay");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
                return null;
            }
        }

        /// <summary>
        /// Renders into a uniquely named pending file in the output folder (FailIfExists), then
        /// renames it to the final name through MediaFinalization.PublishAsync. A render counts as
        /// successful only with TranscodeFailureReason.None, and the rename adds a unique suffix if
        /// the name is taken. The same StorageFile object is returned after the rename.
        /// </summary>
        private async Task<StorageFile> RenderReplayAtomicallyAsync(
            MediaComposition composition, StorageFolder folder, string fileName)
        {
            StorageFile pending = await folder.CreateFileAsync(
                $"pririlia-pending-{Guid.NewGuid():N}.mp4", CreationCollisionOption.FailIfExists);
            CheckOperation();
            await MediaFinalization.PublishAsync<TranscodeFailureReason>(
                async () => await composition.RenderToFileAsync(pending, ReplayTrimmingPreference),
                reason => reason == TranscodeFailureReason.None,
                async () =>
                {
                    CheckOperation();
                    await pending.RenameAsync(fileName, NameCollisionOption.GenerateUniqueName);
                    CheckOperation();
                });
            CheckOperation();
            return pending;
        }

        /// <summary>
        /// Prepares and starts a new low-lag recording into a fresh temp file. It does nothing when
        /// stopped, paused or without a MediaCapture, and failures other than cancellation are
        /// logged and reported.
        /// </summary>
        private async Task RestartBufferAsync()
        {
            CheckOperation();
            if (!_isRunning || IsPausedForRecording) return;

            var mediaCapture = await _captureService.GetOrCreateMediaCaptureForRecordingAsync();
            CheckOperation();
            if (mediaCapture == null || !_isRunning) return;

            try
            {
                var tempDir = await StorageFolder.GetFolderFromPathAsync(Path.GetTempPath());
                CheckOperation();
                _currentTempFile = await tempDir.CreateFileAsync(
                    $"pririlia-replay-{Guid.NewGuid():N}.mp4", CreationCollisionOption.GenerateUniqueName);
                CheckOperation();

                var profile = CreateReplayProfile();
                // The flags are reset before preparing, so a failure between prepare and start
                // leaves stop paths skipping StopAsync.
                _lowLagStarted = false;
                _lowLagStopped = false;
                _lowLagRecording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(profile, _currentTempFile);
                CheckOperation();
                await _lowLagRecording.StartAsync();
                _lowLagStarted = true;
                CheckOperation();
                _segmentStartTime = DateTime.UtcNow;
                Helpers.Logger.Log("Replay", $"Buffer restarted: {profile.Video.Width}x{profile.Video.Height} → {_currentTempFile.Path}");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Failed to restart buffer");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
        }

        // ─── Helpers ──────────────────────────────────────────

        private MediaEncodingProfile CreateReplayProfile()
        {
            // Apply the user-selected resolution limit. Source can be 4K
            // while replay clip is 1080p (or 720p).
            var (rw, rh) = ResolutionLimiter.Apply(
                _captureService.CurrentWidth, _captureService.CurrentHeight, ResolutionLimit);
            // Bitrate is pixels × fps × 0.064 with a 4 Mbps floor: 1920x1080 at 60 fps gives
            // 7962624 (about 8.0 Mbps), while 1280x720 at 30 fps gives 1769472 and is raised to
            // 4000000.
            double fps = _captureService.CurrentFps;
            uint bitrate = (uint)Math.Max((long)(rw * rh * fps * 0.064), 4_000_000L);
            // Starts from the Auto-quality MP4 profile and overrides only width, height and video
            // bitrate.
            var profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto);
            profile.Video.Width = (uint)rw;
            profile.Video.Height = (uint)rh;
            profile.Video.Bitrate = bitrate;
            Helpers.Logger.Log("Replay", $"Replay profile: {rw}x{rh} ({ResolutionLimiter.LabelForIndex(ResolutionLimit)}, capture={_captureService.CurrentWidth}x{_captureService.CurrentHeight}) @ {bitrate / 1e6:F1} Mbps (H.264 Low)");
            return profile;
        }

        /// <summary>
        /// MediaCapture timer tick, gated like RotateNativeCoreBufferAsync: the epoch is checked,
        /// the gate entered, finalization drained, state rechecked, and the core run under the
        /// fence.
        /// </summary>
        private async Task RotateBufferAsync(long expectedEpoch)
        {
            if (!_lifecycle.IsCurrent(expectedEpoch)) return;
            using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
            if (operation == null) return;
            _operationEpoch = operation.Epoch;
            if (!await DrainFinalizationForRotationAsync()) return;
            if (!_lifecycle.IsCurrent(expectedEpoch) || !_lifecycle.IsCurrent(_operationEpoch) ||
                !_isRunning || IsPausedForRecording)
                return;
            try
            {
                CheckOperation();
                await _operationFence.RunAsync(
                    RotateBufferCoreAsync,
                    FinalizationTimeout,
                    InvalidateTimedOutOperation);
            }
            catch (OperationCanceledException) { }
            catch (IOException ex)
            {
                Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
            }
        }

        /// <summary>
        /// Finishes the current low-lag recording, adds its temp path to the completed list,
        /// deletes the oldest until two remain, then starts a new recording.
        /// </summary>
        private async Task RotateBufferCoreAsync()
        {
            if (IsPausedForRecording || !_isRunning) return;
            try
            {
                if (_lowLagRecording != null)
                {
                    if (_lowLagStarted && !_lowLagStopped)
                    {
                        await _lowLagRecording.StopAsync();
                        _lowLagStopped = true;
                    }
                    CheckOperation();
                    await _lowLagRecording.FinishAsync();
                    CheckOperation();
                    _lowLagRecording = null;
                }
                // The path is added whether or not the file exists; the save paths skip missing
                // files.
                if (_currentTempFile != null)
                    _completedSegments.Add(_currentTempFile.Path);

                while (_completedSegments.Count > 2)
                {
                    try { File.Delete(_completedSegments[0]); } catch { }
                    _completedSegments.RemoveAt(0);
                }

                await RestartBufferAsync();
                CheckOperation();
                Helpers.Logger.Log("Replay", $"Buffer rotated (segments: {_completedSegments.Count})");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Buffer rotation failed");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
        }

        /// <summary>
        /// SinkWriter timer tick, gated the same way as the other rotation handlers.
        /// </summary>
        private async Task RotateDirectShowBufferAsync(long expectedEpoch)
        {
            if (!_lifecycle.IsCurrent(expectedEpoch)) return;
            using var operation = await _lifecycle.TryEnterAsync(FinalizationTimeout);
            if (operation == null) return;
            _operationEpoch = operation.Epoch;
            if (!await DrainFinalizationForRotationAsync()) return;
            if (!_lifecycle.IsCurrent(expectedEpoch) || !_lifecycle.IsCurrent(_operationEpoch) ||
                !_isRunning || IsPausedForRecording)
                return;
            try
            {
                CheckOperation();
                await _operationFence.RunAsync(
                    RotateDirectShowBufferCoreAsync,
                    FinalizationTimeout,
                    InvalidateTimedOutOperation);
            }
            catch (OperationCanceledException) { }
            catch (IOException ex)
            {
                Helpers.Logger.Error("Replay", ex, "Replay rotation retained its pending owner");
            }
        }

        /// <summary>
        /// Finalizes the current SinkWriter owner, keeps its file as a completed segment with the
        /// list capped at two, and starts a new owner.
        /// </summary>
        private async Task RotateDirectShowBufferCoreAsync()
        {
            if (IsPausedForRecording || !_isRunning)
                return;

            try
            {
                CheckOperation();
                string? pendingFile = await FinalizeSinkWriterOwnedAsync();
                CheckOperation();
                // A null path means no file was handed back; throwing skips the restart, and the
                // catch below logs it.
                if (pendingFile == null)
                    throw new IOException("Replay Finalize failed; material retained");
                _completedSegments.Add(pendingFile);

                while (_completedSegments.Count > 2)
                {
                    try { File.Delete(_completedSegments[0]); } catch { }
                    _completedSegments.RemoveAt(0);
                }

                RestartSinkWriterSegment();
                _segmentStartTime = DateTime.UtcNow;
                Helpers.Logger.Log("Replay", $"Buffer rotated - SinkWriter (segments: {_completedSegments.Count})");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "SinkWriter buffer rotation failed");
                try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            }
        }

        /// <summary>
        /// Starting a new SinkWriter owner; on failure the timer is stopped and stopped state
        /// published, since no owner is recording.
        /// </summary>
        private void RestartSinkWriterSegment()
        {
            if (StartSinkWriterSegment()) return;
            Helpers.Logger.Log("Replay", "SinkWriter replay segment failed to restart");
            _rotationTimer?.Stop();
            PublishStoppedStateSafely();
        }

        /// <summary>
        /// Deletes all completed segments and the current temp file, ignoring delete errors, and
        /// clears both references.
        /// </summary>
        private void CleanupTempFiles()
        {
            foreach (var seg in _completedSegments)
            {
                try { File.Delete(seg); } catch { }
            }
            _completedSegments.Clear();
            if (_currentTempFile != null)
            {
                try { File.Delete(_currentTempFile.Path); } catch { }
                _currentTempFile = null;
            }
        }

        /// <summary>
        /// Starts disposal without blocking; a failure of the asynchronous shutdown is logged
        /// rather than thrown.
        /// </summary>
        public void Dispose()
        {
            ObserveDisposeTask(GetOrStartDisposeTask());
        }

        public ValueTask DisposeAsync() => new ValueTask(GetOrStartDisposeTask());

        /// <summary>
        /// The first call creates the completion and sets the dispose flag under the lock, and
        /// later calls return the same task. Continuations run asynchronously, so awaiters do not
        /// run inline on the thread that completes it.
        /// </summary>
        private Task GetOrStartDisposeTask()
        {
            TaskCompletionSource completion;
            lock (_disposeGate)
            {
                if (_disposeTask != null) return _disposeTask;
                completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                _disposeTask = completion.Task;
                Volatile.Write(ref _disposeStarted, 1);
            }
            _ = CompleteDisposeAsync(completion);
            return completion.Task;
        }

        /// <summary>
        /// Disposal is a stop that shares any in-flight stop task; its outcome is copied to the
        /// disposal completion.
        /// </summary>
        private async Task CompleteDisposeAsync(TaskCompletionSource completion)
        {
            try
            {
                await GetOrStartStopTask().ConfigureAwait(false);
                completion.TrySetResult();
            }
            catch (OperationCanceledException ex)
            {
                completion.TrySetCanceled(ex.CancellationToken);
            }
            catch (Exception ex)
            {
                completion.TrySetException(ex);
            }
        }

        /// <summary>
        /// A task that already succeeded needs no observer; otherwise its failure is logged when it
        /// completes, and cancellation is ignored.
        /// </summary>
        private static void ObserveDisposeTask(Task task)
        {
            if (task.IsCompletedSuccessfully) return;
            _ = ObserveDisposeTaskCoreAsync(task);
        }

        private static async Task ObserveDisposeTaskCoreAsync(Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Helpers.Logger.Error("Replay", ex, "Asynchronous replay shutdown failed");
            }
        }

        /// <summary>
        /// Bound on entering the lifecycle gate, draining finalization and each fenced core
        /// operation.
        /// </summary>
        private static readonly TimeSpan FinalizationTimeout = TimeSpan.FromSeconds(15);
    }
}
