/*
 * Records the capture feed to a video file through one of three backends chosen at start: the
 * native capture core, a SinkWriter path driven through CaptureService, or a low-lag MediaCapture
 * recording. StartAsync, the stop core and pause/resume take turns on one lifecycle semaphore. A
 * separate lock guards a generation counter, so a stop requested while a start is still waiting
 * supersedes that start. Each recording writes to a pending path and counts as started only if its
 * capture publication token still accepts it; a rejected recorder is finalized in the background
 * and its material kept. Stop finalizes off the caller with a five-second wait, publishes the
 * pending file to its final path and raises StateChanged; disposal reuses that stop.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;

namespace SelvoNor.Services;

/// <summary>
/// Video recording through the native core, the SinkWriter path or MediaCapture + MediaEncodingProfile.
/// Supports MP4 container with H.264 or HEVC codec.
/// </summary>
public sealed class RecordingService : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Supplies the capture size, frame rate, MediaCapture instance and SinkWriter operations that
    /// every backend reads at start.
    /// </summary>
    private readonly CaptureService _captureService;
    /// <summary>
    /// Set only on the MediaCapture backend; StopCoreAsync takes it into a local and clears the
    /// field before stopping, so a second stop cannot finish the same recorder twice.
    /// </summary>
    private LowLagMediaRecording? _lowLagRecording;
    /// <summary>
    /// Pause bookkeeping for RecordingDuration, which subtracts the accumulated paused time and any
    /// pause still running.
    /// </summary>
    private bool _isPaused;
    private DateTime _recordingStartTime;
    /// <summary>
    /// Grows by each completed pause: pause at 10 s, resume at 14 s adds 4 s, so at 20 s the
    /// duration reads 16 s.
    /// </summary>
    private TimeSpan _pausedDuration;
    private DateTime _pauseStartTime;
    /// <summary>
    /// Pending path the recorder writes to; cleared only after a successful publication, so after a
    /// failed stop CurrentFilePath still points at the retained material.
    /// </summary>
    private string? _currentFilePath;
    /// <summary>
    /// Pairs the pending path with the final path; PublishCompletedFile moves the finished file
    /// from one to the other.
    /// </summary>
    private RecordingFileAdmission? _filePublication;
    /// <summary>
    /// Backend flags are snapshotted at start and read by stop and pause, so the recorder that
    /// started is the one that gets stopped.
    /// </summary>
    private bool _usesNativeCore;
    private bool _usesSinkWriter;
    /// <summary>
    /// Owner id returned by the native start; stop passes exactly this id to
    /// cc_stop_recording_checked.
    /// </summary>
    private ulong _nativeRecordingOwnerId;
    /// <summary>
    /// SinkWriter owner id, exchanged at stop for a one-shot finalizer from CaptureService.
    /// </summary>
    private ulong _managedRecordingOwnerId;

    // ★★ Reference to audio service for active PCM format tracking
    private AudioService? _audioService;
    /// <summary>
    /// Latest finalization, including finalizations of rejected admissions; while it is incomplete,
    /// every new start throws.
    /// </summary>
    private Task? _mediaFinalizationTask;
    /// <summary>
    /// Stop task shared by concurrent StopAsync callers and by disposal; cleared by the next
    /// StartAsync.
    /// </summary>
    private Task<string?>? _stopTask;
    /// <summary>
    /// Held by the start core, the stop core and pause/resume, so these never overlap.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    /// <summary>
    /// Guards _stopTask and _recordingIntentGeneration.
    /// </summary>
    private readonly object _stopGate = new();
    /// <summary>
    /// Bumped by every start and every stop; a start that sees a different value after getting the
    /// semaphore knows a stop came in between.
    /// </summary>
    private long _recordingIntentGeneration;
    /// <summary>
    /// 1 from the moment a stop task is created until it settles; StartCoreAsync refuses to run
    /// meanwhile.
    /// </summary>
    private int _stopInFlight;
    private readonly object _disposeGate = new();
    private Task? _disposeTask;
    /// <summary>
    /// Set once inside _disposeGate and read with Volatile by start and pause to refuse work after
    /// disposal begins.
    /// </summary>
    private int _disposeStarted;
    /// <summary>
    /// How long a stop waits for a start to release the lifecycle semaphore.
    /// </summary>
    private static readonly TimeSpan StopAdmissionDeadline = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Set true only inside a publication's TryPublish callback, and set false by the stop core
    /// whatever the finalization result.
    /// </summary>
    public bool IsRecording { get; private set; }

    private void ReportRecordStarted()
    {
        // Resolution text such as "1920x1080" only when both dimensions are positive, otherwise
        // null; the telemetry call is fire-and-forget.
        string? resolution = _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0
            ? $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}"
            : null;
        _ = TelemetryService.ReportRecordEventAsync("record_started", 0, null, resolution);
    }

    private void ReportRecordCompleted()
    {
        // Wall time since start, including paused time; 0 if no start time was ever recorded, and
        // clamped so a clock step backwards cannot give a negative value.
        int elapsedMs = _recordingStartTime == default
            ? 0
            : Math.Max(0, (int)(DateTime.UtcNow - _recordingStartTime).TotalMilliseconds);
        string? resolution = _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0
            ? $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}"
            : null;
        _ = TelemetryService.ReportRecordEventAsync("record_completed", elapsedMs, null, resolution);
    }

    private void ReportRecordFailed(string errorCode)
    {
        int elapsedMs = _recordingStartTime == default
            ? 0
            : Math.Max(0, (int)(DateTime.UtcNow - _recordingStartTime).TotalMilliseconds);
        string? resolution = _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0
            ? $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}"
            : null;
        _ = TelemetryService.ReportRecordEventAsync("record_failed", elapsedMs, errorCode, resolution);
    }
    public bool IsPaused => _isPaused;
    public string? CurrentFilePath => _currentFilePath;
    public string? TargetFilePath => _filePublication?.FinalPath;
    /// <summary>
    /// Example: started 60 s ago, 10 s of finished pauses and a pause running for 5 s gives 45 s;
    /// zero whenever not recording.
    /// </summary>
    public TimeSpan RecordingDuration => IsRecording
        ? DateTime.UtcNow - _recordingStartTime - _pausedDuration - (_isPaused ? (DateTime.UtcNow - _pauseStartTime) : TimeSpan.Zero)
        : TimeSpan.Zero;

    public event EventHandler<RecordingStateChangedEventArgs>? StateChanged;
    /// <summary>
    /// True only while a finalization task exists and has not finished, including one still running
    /// after the stop gave up waiting.
    /// </summary>
    public bool HasPendingMediaFinalization => _mediaFinalizationTask is { IsCompleted: false };

    /// <summary>
    /// Lets callers await the last finalization; completes at once when none was ever started.
    /// </summary>
    internal Task MediaFinalizationCompletion => _mediaFinalizationTask ?? Task.CompletedTask;
    /// <summary>
    /// Reset to false when a start or a stop core begins; set true when a stop cannot publish the
    /// file or the stop itself fails.
    /// </summary>
    public bool LastStopFailed { get; private set; }

    /// <summary>
    /// Must be set before StartAsync for its active PCM format to decide the recording's audio
    /// format.
    /// </summary>
    public AudioService? AudioService
    {
        get => _audioService;
        set => _audioService = value;
    }

    public RecordingService(CaptureService captureService)
    {
        _captureService = captureService;
    }

    /// <summary>
    /// Start recording. Async: ensures MediaCapture is initialized.
    /// </summary>
    public async Task StartAsync(RecordingSettings settings, CapturePublicationToken publication)
    {
        // Cheap rejection of a stale token before taking any lock.
        ArgumentNullException.ThrowIfNull(publication);
        if (!publication.IsCurrent)
        {
            throw new OperationCanceledException("Capture publication changed before recording admission.");
        }
        long generation;
        lock (_stopGate)
        {
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                throw new ObjectDisposedException(nameof(RecordingService));
            }
            // A start may not begin while an earlier stop or finalization still owns the recorder
            // and the file publication.
            if (_stopTask is { IsCompleted: false } || HasPendingMediaFinalization)
            {
                throw new InvalidOperationException("Recording finalization is still pending");
            }

            // Dropping the finished stop task makes the next StopAsync create a new stop instead
            // of returning the previous recording's result.
            _stopTask = null;
            // Claims this start's generation; a StopAsync before the semaphore is acquired will
            // bump it.
            generation = ++_recordingIntentGeneration;
        }

        // May wait behind a running stop core or pause toggle.
        await _lifecycle.WaitAsync();
        try
        {
            lock (_stopGate)
            {
                if (Volatile.Read(ref _disposeStarted) != 0)
                {
                    throw new ObjectDisposedException(nameof(RecordingService));
                }
                // A stop arrived while this start waited, so it gives up before touching any
                // backend.
                if (generation != _recordingIntentGeneration)
                {
                    throw new OperationCanceledException("Recording start was superseded by stop.");
                }
            }
            // The token is checked again because the wait for the semaphore can be long.
            if (!publication.IsCurrent)
            {
                throw new OperationCanceledException("Capture publication changed while recording waited for lifecycle ownership.");
            }
            await StartCoreAsync(settings, publication);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    private async Task StartCoreAsync(RecordingSettings settings, CapturePublicationToken publication)
    {
        // Checked inside the semaphore as well, so a start never runs alongside a stop or an
        // unfinished finalization.
        if (Volatile.Read(ref _stopInFlight) != 0
            || HasPendingMediaFinalization)
        {
            throw new InvalidOperationException("Recording finalization is still pending");
        }
        // Already recording: returns without error and without changing anything.
        if (IsRecording) return;
        if (!publication.IsCurrent)
        {
            throw new OperationCanceledException("Capture publication changed before recording setup.");
        }

        LastStopFailed = false;
        // Backend precedence: native core first, SinkWriter only when the native core is not
        // active, otherwise MediaCapture.
        _usesNativeCore = _captureService.IsNativeCoreActive;
        // ★★ 必须与 native canDoDxgiCaptureEncode 判定一致: separate-mode 下 RGB32 也走 NativeCore.
        _usesSinkWriter = !_usesNativeCore && _captureService.SupportsSinkWriterRecording;

        // Ensure output directory exists. Ordinary single files use the root; album mode
        // uses one local-date ownership operation shared by video and oriented photos.
        string outputDir = MediaFolderStorage.OutputDirectory(
            settings.OutputDirectory,
            settings.OrganizeMediaByDate);
        // No-op when the directory already exists.
        Directory.CreateDirectory(outputDir);

        // Generate filename
        string fileName = FileNamingHelper.GenerateRecordingFileName("Capture", settings);
        // Recorders always write to the pending path; the final path is used only after a
        // successful stop.
        _filePublication = RecordingFilePublication.Create(Path.Combine(outputDir, fileName));
        _currentFilePath = _filePublication.PendingPath;

        // Fail fast for NativeCore — DirectShow SinkWriter was removed because
        // it caused preview flickering (Scheme G).
        if (_usesNativeCore && _captureService.IsNativeCoreUnavailable)
        {
            throw new InvalidOperationException(
                "Cannot start recording: capture_core.dll is unavailable. " +
                "See the diagnostic dialog shown at app startup. " +
                "Per 'Windows C++ Pipeline Only' policy, C# SinkWriter fallback is not used " +
                "because preview would flicker.");
        }

        // Backend label used only for the log line below.
        string path = _usesNativeCore ? "NativeCore (C++)"
            : _usesSinkWriter ? "MFSourceReader→SinkWriter"
            : "MediaCapture";
        Logger.Log("Recording", $"StartAsync: backend={path}, width={_captureService.CurrentWidth}, fps={_captureService.CurrentFps}");

        // Native C++ backend.
        // Unified source truth: the same value writes both native and MediaCapture
        // consumers, including the MediaCapture path used before the native backend arms.
        if (_usesNativeCore)
        {
            Helpers.RecordingSourceSync.Apply(false);
            // Stored setting read with a default of 2 and parsed by RecordingSourcePolicy.
            var recordingSource = CoreLogic.RecordingSourcePolicy.Parse(
                AppSettings.Instance.Get<int>(
                    "recording.source.v1",
                    2));
            // Starts from the capture format; in MatchPreview mode the native preview output
            // format may replace it.
            int encodeSourceWidth = _captureService.CurrentWidth;
            int encodeSourceHeight = _captureService.CurrentHeight;
            double encodeSourceFps = _captureService.CurrentFps;
            if (recordingSource == CoreLogic.RecordingSourceChoice.MatchPreview)
            {
                // Read the immutable output generation that owns this publication;
                // the portable C++ selector input can drift after redraw failure.
                try
                {
                    int formatRc = CaptureCore.cc_get_effective_preview_output_format(
                        out int previewWidth,
                        out int previewHeight,
                        out double previewHz);
                    // The preview format is used only with return code 0 and positive dimensions,
                    // and its rate only above 0.5 Hz, so a missing rate keeps the capture rate.
                    if (formatRc == 0 && previewWidth > 0 && previewHeight > 0)
                    {
                        encodeSourceWidth = previewWidth;
                        encodeSourceHeight = previewHeight;
                        if (previewHz > 0.5) encodeSourceFps = previewHz;
                    }
                }
                catch
                {
                    // Most conservative fallback: the source format has already been
                    // snapshotted at Start, so it still produces a stable MP4.
                }
            }
            (int videoWidth, int videoHeight) = recordingSource != default
                ? (encodeSourceWidth & ~1, encodeSourceHeight & ~1)
                : ResolutionLimiter.Apply(
                    encodeSourceWidth,
                    encodeSourceHeight,
                    settings.ResolutionLimit);
            // MaxFps applies only when it lowers the source rate: MaxFps 30 on a 60 fps source
            // gives 30, while 0 or 120 gives 60.
            double videoMaxFps = settings.MaxFps > 0.5 && settings.MaxFps < encodeSourceFps
                ? settings.MaxFps
                : encodeSourceFps;
            // Bitrate is derived from the encode size and rate, not the raw capture size.
            long bitrate = BitrateCalculator.Calculate(
                videoWidth,
                videoHeight,
                videoMaxFps,
                settings.Codec,
                settings.Bitrate);
            // Audio format sources in order: the AudioService's active PCM format, then the native
            // core's format if all three values are positive, then CaptureService's MF format; a
            // zero sample rate is logged as video-only.
            int audioSampleRate = 0, audioBits = 0, audioChannels = 0;
            string audioSource = "(0,0,0)";
            if (_audioService?.ActivePcmFormat is var srcRaw && srcRaw.HasValue)
            {
                (audioSampleRate, audioBits, audioChannels) = srcRaw.Value;
                audioSource = "AudioService";
            }
            else if (_usesNativeCore
                     && CaptureCore.cc_get_audio_format(out int ncRate, out int ncChan, out int ncBits) == 0
                     && ncRate > 0 && ncChan > 0 && ncBits > 0)
            {
                audioSampleRate = ncRate;
                audioBits = ncChan;
                audioChannels = ncBits;
                audioSource = "NativeCore";
            }
            else
            {
                var mf = _captureService.MFAudioFormat;
                audioSampleRate = mf.Item1;
                audioBits = mf.Item2;
                audioChannels = mf.Item3;
                audioSource = "MFAudioFormat";
            }
            Logger.Log("Recording", $"NativeCore audio format ({audioSource}): {audioSampleRate}Hz/{audioBits}bit/{audioChannels}ch");
            // The native recorder is tied to the token's presentation generation; 0 is rejected
            // before anything is started.
            ulong nativeOwner = publication.NativePresentationGeneration;
            if (nativeOwner == 0)
                throw new OperationCanceledException(
                    "Native recording requires an exact native presentation owner.");
            // Audio record delay read from settings and clamped to 0–500 ms.
            int audioRecordDelayMs = Math.Clamp(
                AppSettings.Instance.Get<int>("v21_pro_audio_record_delay_ms", 0),
                0,
                500);
            // Audio bitrate in kbps clamped to 96–320 then scaled to bps: 128 gives 128000 and 64
            // gives 96000.
            uint audioBitrate = (uint)(Math.Clamp(settings.AudioBitrateKbps, 96, 320) * 1000);

            int rc;
            // The extended entry point carries codec, rate control, size, rate, delay and audio
            // bitrate; if the loaded library lacks it, the checked entry point starts with only
            // path, bitrate, audio format and owner.
            try
            {
                rc = CaptureCore.cc_start_recording_for_presentation_ex(
                    _currentFilePath,
                    (uint)bitrate,
                    (int)settings.Codec,
                    (int)settings.RateControl,
                    videoWidth,
                    videoHeight,
                    videoMaxFps,
                    audioSampleRate,
                    audioBits,
                    audioChannels,
                    audioBitrate,
                    audioRecordDelayMs,
                    nativeOwner,
                    out ulong nativeRecordingOwner);
                _nativeRecordingOwnerId = nativeRecordingOwner;
            }
            catch (EntryPointNotFoundException)
            {
                rc = CaptureCore.cc_start_recording_for_presentation_checked(
                    _currentFilePath,
                    (uint)bitrate,
                    audioSampleRate,
                    audioBits,
                    audioChannels,
                    nativeOwner,
                    out ulong fallbackOwner);
                _nativeRecordingOwnerId = fallbackOwner;
            }
            // Copied into a local so the rejected-admission finalizer below closes over this exact
            // owner.
            ulong admittedOwnerId = _nativeRecordingOwnerId;
            // Any nonzero return is a failure, reported in hex such as 0x80004005.
            if (rc != 0)
            {
                Logger.Log("Recording", $"cc_start_recording failed: 0x{rc:X8}");
                ReportRecordFailed($"native_start_0x{rc:X8}");
                throw new InvalidOperationException($"Native recording failed: 0x{rc:X8}");
            }
            // Timing is reset before publishing so RecordingDuration is valid the moment
            // IsRecording turns true.
            _recordingStartTime = DateTime.UtcNow;
            _pausedDuration = TimeSpan.Zero;
            _isPaused = false;
            // A zero owner or a false TryPublish means this recording was not admitted and
            // IsRecording stays false.
            bool nativeAdmitted = _nativeRecordingOwnerId != 0
                                 && publication.TryPublish(() => { IsRecording = true; });
            if (!nativeAdmitted)
            {
                // This branch is only reachable after we successfully started
                // a native recorder for the pre-admission publication. Keep
                // finalization ownership until MP4 fsync/close completes.
                _mediaFinalizationTask = Task.Run(() =>
                {
                    int finalize = CaptureCore.cc_stop_recording_checked(admittedOwnerId);
                    if (finalize != 0)
                    {
                        throw new IOException($"Rejected admission Finalize failed: 0x{finalize:X8}");
                    }
                });
                // The continuation observes and logs a failed finalization so the exception is not
                // left unobserved.
                _ = _mediaFinalizationTask.ContinueWith(task =>
                {
                    if (task.IsFaulted) Logger.Log("Recording", "Rejected admission material retained: " + task.Exception?.GetBaseException().Message);
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                ReportRecordFailed("native_start_owner_changed");
                throw new InvalidOperationException(
                    "Capture source changed during recording admission; original material retained");
            }
            ReportRecordStarted();
            Logger.Log("Recording", $"✓ Recording started (NativeCore): {_currentFilePath}");
            Logger.Log("Recording", $"  video: capture={_captureService.CurrentWidth}x{_captureService.CurrentHeight} encode={videoWidth}x{videoHeight} ({ResolutionLimiter.LabelForIndex(settings.ResolutionLimit)}) @ {videoMaxFps:F1}fps source={recordingSource} codec={settings.Codec} rc={settings.RateControl} bitrate={bitrate / 1_000_000.0:F1}Mbps");
            Logger.Log("Recording", $"  audio: {(audioSampleRate > 0 ? $"{audioSampleRate}Hz/{audioBits}bit/{audioChannels}ch AAC" : "DISABLED — video-only")}");
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, _currentFilePath));
            return;
        }
        if (_usesSinkWriter)
        {
            // ★★ 录制启动前**立刻**把 AudioService.ActivePcmFormat 喂给 CaptureService,
            // 否则 SinkWriter 在 StartCapture 当下读到的 (0,0,0) → AAC 编码器不加载 → finalizeMp4 跳过 fsync.
            // 必须在 FeedExternalAudio 的 samples buffer 也立即调一次, 触发内部 ApplyUpstreamAudioFormat.
            if (_audioService?.ActivePcmFormat is var pcm && pcm.HasValue)
            {
                _captureService.FeedExternalAudio(Array.Empty<byte>(), 0, pcm.Value.Item1, pcm.Value.Item2, pcm.Value.Item3, 0L, _audioService!.ActivePcmIsIeeeFloat);
            }
            (int videoWidth, int videoHeight) = ResolutionLimiter.Apply(
                _captureService.CurrentWidth,
                _captureService.CurrentHeight,
                settings.ResolutionLimit);
            long bitrate = BitrateCalculator.Calculate(
                videoWidth,
                videoHeight,
                _captureService.CurrentFps,
                settings.Codec,
                settings.Bitrate);
            // ★★ codec / rateControl 入参传给 native cc_sinkwriter_start, 让 async fallback 路径走同样的
            // AV1 / VBR 选择 (旧 async fallback 总是硬编码 H.264 / CBR 9000kbps).
            if (!publication.IsCurrent)
            {
                throw new OperationCanceledException(
                    "Capture publication changed before managed recording admission.");
            }
            // On success CaptureService returns the owner id used later to take the exact
            // finalizer.
            if (!_captureService.StartDirectShowRecording(
                _currentFilePath,
                (uint)bitrate,
                out ulong managedOwnerId,
                settings.Codec,
                videoWidth,
                videoHeight))
            {
                Logger.Log("Recording", "SinkWriter recording failed to start");
                ReportRecordFailed("sinkwriter_start_failed");
                throw new InvalidOperationException("Failed to start SinkWriter recording");
            }
            _managedRecordingOwnerId = managedOwnerId;
            _recordingStartTime = DateTime.UtcNow;
            _pausedDuration = TimeSpan.Zero;
            _isPaused = false;
            // As on the native path, a zero owner or a failed TryPublish counts as rejection.
            bool managedAdmitted = managedOwnerId != 0
                                  && publication.TryPublish(() => { IsRecording = true; });
            if (!managedAdmitted)
            {
                // The one-shot finalizer is taken here, before the background task, so it belongs
                // to this rejected recording; a null finalizer or a null result both count as
                // failure.
                Func<string?>? finalizeRejected =
                    _captureService.TakeDirectShowRecordingFinalization(managedOwnerId);
                _mediaFinalizationTask = Task.Run(() =>
                {
                    if (finalizeRejected?.Invoke() == null)
                    {
                        throw new IOException(
                            "Rejected managed admission Finalize did not succeed");
                    }
                });
                _ = _mediaFinalizationTask.ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Logger.Log(
                            "Recording",
                            "Rejected managed admission material retained: "
                                + task.Exception?.GetBaseException().Message);
                    }
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
                ReportRecordFailed("managed_start_owner_changed");
                throw new InvalidOperationException(
                    "Capture source changed during recording admission; " +
                    "original material retained");
            }
            ReportRecordStarted();
            Logger.Log("Recording", $"✓ Recording started (SinkWriter): {_currentFilePath}");
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, _currentFilePath));
            return;
        }

        // ★★ Use CaptureService's MediaCapture so recording and preview
        // share the same video encoding chain. Previously created a separate MediaCapture which
        // caused dual-pipeline conflict → recording stopped after 20s.
        MediaCapture? mediaCapture = await _captureService.GetOrCreateMediaCaptureForRecordingAsync();
        if (mediaCapture == null)
        {
            Logger.Log("Recording", "Cannot start — no MediaCapture available");
            throw new InvalidOperationException("Recording requires MediaCapture — please verify device support");
        }

        try
        {
            // Create output file
            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(outputDir);
            // FailIfExists turns a name collision into an exception, handled by the catch below.
            StorageFile file = await folder.CreateFileAsync(
                Path.GetFileName(_currentFilePath),
                CreationCollisionOption.FailIfExists);

            // The storage file's path replaces the pending path; the file publication object keeps
            // its own paths.
            _currentFilePath = file.Path;

            // Configure encoding profile
            MediaEncodingProfile encodingProfile = CreateEncodingProfile(settings);

            // ★★ Prepare low-lag recording (from the same MediaCapture as preview)
            _lowLagRecording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(
                encodingProfile, file);

            // Start recording
            await _lowLagRecording.StartAsync();
            _recordingStartTime = DateTime.UtcNow;
            _pausedDuration = TimeSpan.Zero;
            _isPaused = false;
            // If the token rejects this start, the recorder is stopped and finished, and cleanup
            // errors are only logged; the thrown cancellation then passes through the catch below,
            // which reports media_capture_start_failed.
            if (!publication.TryPublish(() => { IsRecording = true; }))
            {
                LowLagMediaRecording? rejected = _lowLagRecording;
                _lowLagRecording = null;
                if (rejected != null)
                {
                    try
                    {
                        await rejected.StopAsync();
                        await rejected.FinishAsync();
                    }
                    catch (Exception cleanupEx)
                    {
                        Logger.Error(
                            "Recording",
                            cleanupEx,
                            "Rejected MediaCapture recording cleanup failed; pending material retained");
                    }
                }
                throw new OperationCanceledException(
                    "Capture publication changed during MediaCapture recording admission.");
            }

            ReportRecordStarted();
            Logger.Log("Recording", $"✓ Recording started: {_currentFilePath}");
            Logger.Log("Recording", $"  Codec: {settings.Codec}, Bitrate: {settings.Bitrate}, Container: {settings.Container}");
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, _currentFilePath));
        }
        catch (Exception ex)
        {
            Logger.Error("Recording", ex, "Failed to start recording");
            ReportRecordFailed("media_capture_start_failed");
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            throw;
        }
    }

    /// <summary>Stop recording and finalize file.</summary>
    public Task<string?> StopAsync()
    {
        return GetOrStartStopTask();
    }

    private Task<string?> GetOrStartStopTask()
    {
        TaskCompletionSource<string?> completion;
        lock (_stopGate)
        {
            // Bumped even when an existing task is returned, so any start still waiting for the
            // semaphore gives up.
            _recordingIntentGeneration++;
            // Concurrent stops share one task and one result; a faulted stop is replaced by a fresh attempt.
            if (_stopTask is not null && !_stopTask.IsFaulted)
            {
                return _stopTask;
            }
            completion = new TaskCompletionSource<string?>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            _stopTask = completion.Task;
            // Set inside the lock together with the new task, so StartCoreAsync sees it before the
            // stop runs.
            Volatile.Write(ref _stopInFlight, 1);
        }

        // Not awaited here: CompleteStopAsync settles the completion source on every outcome.
        _ = CompleteStopAsync(completion);
        return completion.Task;
    }

    private async Task CompleteStopAsync(TaskCompletionSource<string?> completion)
    {
        bool lifecycleHeld = false;
        try
        {
            // Waits at most five seconds for a start or pause to release the semaphore; on timeout
            // the stop task faults, and a later StopAsync replaces it.
            if (!await _lifecycle.WaitAsync(StopAdmissionDeadline))
            {
                throw new TimeoutException(
                    "Recording start did not release lifecycle ownership before the shutdown deadline; pending material was retained.");
            }
            lifecycleHeld = true;
            string? finalPath = await StopCoreAsync();
            // Success completes with the published final path, or null when nothing was recording
            // or publication failed.
            completion.TrySetResult(finalPath);
        }
        catch (OperationCanceledException cancelled)
        {
            // Cancellation is passed on as a cancelled task without setting LastStopFailed.
            completion.TrySetCanceled(cancelled.CancellationToken);
        }
        catch (Exception ex)
        {
            LastStopFailed = true;
            Logger.Error(
                "Recording",
                ex,
                "Recording stop could not acquire lifecycle ownership; pending material retained");
            completion.TrySetException(ex);
        }
        finally
        {
            // Cleared before the semaphore is released, so a start that gets the semaphore next is
            // not refused.
            Volatile.Write(ref _stopInFlight, 0);
            if (lifecycleHeld)
            {
                _lifecycle.Release();
            }
        }
    }

    private async Task<string?> StopCoreAsync()
    {
        // Not recording: returns null without touching LastStopFailed, as when the stop superseded
        // a start still waiting.
        if (!IsRecording) return null;
        LastStopFailed = false;

        MediaFinalizationResult finalization;
        string? finalPath;

        if (_usesNativeCore || _usesSinkWriter)
        {
            // ★★ Unified async stop path. Finalization runs off the UI thread
            // so that Monitor switch, panel toggle, and hotkeys are not frozen while the file is closed.
            bool native = _usesNativeCore;
            // Owner and finalizer are captured on the calling side before finalization moves to
            // the thread pool.
            ulong ownerId = _nativeRecordingOwnerId;
            // SinkWriter exposes a one-shot exact-owner finalizer. The publication
            // launcher must take it after the recording reference is known; the
            // shutdown path must never broadcast a generation-zero stop.
            Func<string?>? finalizeManaged = native
                ? null
                : _captureService.TakeDirectShowRecordingFinalization(_managedRecordingOwnerId);
            _mediaFinalizationTask = Task.Run(() =>
            {
                if (native)
                {
                    int finalize = CaptureCore.cc_stop_recording_checked(ownerId);
                    if (finalize != 0)
                    {
                        throw new IOException($"Native Finalize failed: 0x{finalize:X8}");
                    }
                    return;
                }

                if (finalizeManaged?.Invoke() == null)
                {
                    throw new IOException("SinkWriter Finalize did not succeed");
                }
            });
            // Waits at most five seconds; if that expires the task keeps running and stays in
            // _mediaFinalizationTask, so new starts are refused until it ends.
            finalization = await MediaFinalization.WaitAsync(
                _mediaFinalizationTask,
                TimeSpan.FromSeconds(5));
            // Recording state is cleared whatever the finalization outcome.
            IsRecording = false;
            _isPaused = false;
            // The pending file is published only on a Succeeded status; any other status yields
            // null and retains the material.
            finalPath = PublishCompletedFile(
                finalization.Status == MediaFinalizationStatus.Succeeded);
            LastStopFailed = finalPath is null;
            if (!LastStopFailed) _currentFilePath = null;
            if (LastStopFailed)
            {
                Logger.Log("Recording",
                    $"Finalization incomplete status={finalization.Status}; original material retained; {finalization.Error?.Message}");
                // Failure codes: TimedOut gives stop_timeout, the default status gives
                // output_publication_failed, any other gives sink_writer_finalize_failed, for both
                // native and SinkWriter.
                ReportRecordFailed(finalization.Status == MediaFinalizationStatus.TimedOut
                    ? "stop_timeout"
                    : finalization.Status == default
                        ? "output_publication_failed"
                        : "sink_writer_finalize_failed");
            }
            else
            {
                Logger.Log("Recording", $"Recording saved: {finalPath}");
                ReportRecordCompleted();
            }
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Stopped, finalPath));
            return finalPath;
        }

        // MediaCapture 路径也改 async — 之前的 .AsTask().GetAwaiter().GetResult() 同样冻住 UI.
        LowLagMediaRecording? local = _lowLagRecording;
        _lowLagRecording = null;

        // No recorder to finish counts as a failed finalization, so nothing is published.
        if (local is null)
        {
            finalization = new MediaFinalizationResult(MediaFinalizationStatus.Failed, null);
        }
        else
        {
            // StopAsync must complete before FinishAsync; both run on the thread pool under the
            // same five-second wait.
            _mediaFinalizationTask = Task.Run(async () =>
            {
                await local.StopAsync();
                await local.FinishAsync();
            });
            finalization = await MediaFinalization.WaitAsync(
                _mediaFinalizationTask,
                TimeSpan.FromSeconds(5));
        }
        IsRecording = false;
        _isPaused = false;

        finalPath = PublishCompletedFile(finalization.Status == MediaFinalizationStatus.Succeeded);
        LastStopFailed = finalPath is null;
        if (!LastStopFailed) _currentFilePath = null;
        if (LastStopFailed)
        {
            Logger.Log("Recording",
                $"Finalization incomplete status={finalization.Status}; original material retained");
            ReportRecordFailed(finalization.Status == MediaFinalizationStatus.TimedOut
                ? "stop_timeout"
                : finalization.Status == default
                    ? "output_publication_failed"
                    : "media_capture_stop_failed");
        }
        else
        {
            Logger.Log("Recording", $"Recording saved: {finalPath}");
            ReportRecordCompleted();
        }
        StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Stopped, finalPath));
        return finalPath;
    }

    /// <summary>
    /// Returns null when there is no publication or finalization did not succeed; a publication
    /// exception is logged and turned into null, so the stop reports failure instead of throwing.
    /// </summary>
    private string? PublishCompletedFile(bool completed)
    {
        if (_filePublication is null || !completed) return null;
        try
        {
            return RecordingFilePublication.PublishIfCompleted(_filePublication, true);
        }
        catch (Exception ex)
        {
            Logger.Error("Recording", ex, "Recording publication failed; pending material retained");
            return null;
        }
    }

    /// <summary>Toggle pause/resume.</summary>
    public async Task TogglePauseAsync()
    {
        // Quick exit before waiting on the semaphore.
        if (!IsRecording || Volatile.Read(ref _disposeStarted) != 0) return;

        await _lifecycle.WaitAsync();
        try
        {
            // Rechecked under the semaphore: disposal, a running stop or a finished recording
            // turns the toggle into a no-op.
            lock (_stopGate)
            {
                Task<string?>? stopping = _stopTask;
                if (Volatile.Read(ref _disposeStarted) != 0
                    || (stopping != null && !stopping.IsCompleted)
                    || !IsRecording)
                {
                    return;
                }
            }
            // Native and SinkWriter toggles update the pause timing right after the backend call;
            // the backend's result is not checked.
            if (_usesNativeCore)
            {
                if (_isPaused)
                {
                    CaptureCore.cc_resume_recording();
                    // Adds the just-ended pause: paused at 30 s, resumed at 42 s adds 12 s.
                    _pausedDuration += DateTime.UtcNow - _pauseStartTime;
                    _isPaused = false;
                    Logger.Log("Recording", "Resumed (NativeCore)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording));
                }
                else
                {
                    CaptureCore.cc_pause_recording();
                    _pauseStartTime = DateTime.UtcNow;
                    _isPaused = true;
                    Logger.Log("Recording", "Paused (NativeCore)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Paused));
                }
                return;
            }
            if (_usesSinkWriter)
            {
                if (_isPaused)
                {
                    _captureService.ResumeDirectShowRecording();
                    _pausedDuration += DateTime.UtcNow - _pauseStartTime;
                    _isPaused = false;
                    Logger.Log("Recording", "Resumed (SinkWriter)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording));
                }
                else
                {
                    _captureService.PauseDirectShowRecording();
                    _pauseStartTime = DateTime.UtcNow;
                    _isPaused = true;
                    Logger.Log("Recording", "Paused (SinkWriter)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Paused));
                }
                return;
            }
            // MediaCapture backend; with no recorder there is nothing to toggle.
            var local = _lowLagRecording;
            if (local is null) return;
            try
            {
                if (_isPaused)
                {
                    // ★★ Use AsTask().WhenAny pattern so a slow ResumeAsync is logged
                    // after 3s while the lifecycle stays fenced until the operation settles.
                    var resumeTask = local.ResumeAsync().AsTask();
                    // The three-second race only logs; the operation is still awaited and the
                    // state changes only after it completes.
                    if (await Task.WhenAny(resumeTask, Task.Delay(3000)) != resumeTask)
                    {
                        Logger.Log("Recording", "★ ResumeAsync exceeded 3s — lifecycle remains fenced until the owner settles");
                    }
                    await resumeTask;

                    _pausedDuration += DateTime.UtcNow - _pauseStartTime;
                    _isPaused = false;
                    Logger.Log("Recording", "Resumed");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording));
                }
                else
                {
                    // ★★ 同上 — Pause 也要 AsTask-based 超时 race.
                    var pauseTask = local.PauseAsync(MediaCapturePauseBehavior.RetainHardwareResources).AsTask();
                    if (await Task.WhenAny(pauseTask, Task.Delay(3000)) != pauseTask)
                    {
                        Logger.Log("Recording", "★ PauseAsync exceeded 3s — lifecycle remains fenced until the owner settles");
                    }
                    await pauseTask;

                    _pauseStartTime = DateTime.UtcNow;
                    _isPaused = true;
                    Logger.Log("Recording", "Paused");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Paused));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Recording", ex, "Pause/Resume error");
            }
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    #region Encoding Profile

    /// <summary>
    /// Builds the MP4 profile for the MediaCapture backend from the current capture format and the
    /// user's settings.
    /// </summary>
    private MediaEncodingProfile CreateEncodingProfile(RecordingSettings settings)
    {
        // MP4 profile with automatic quality; HEVC switches the video subtype.
        MediaEncodingProfile profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto);

        // Codecs other than HEVC keep the video subtype CreateMp4 produces.
        if (settings.Codec == VideoCodec.HEVC)
        {
            profile.Video.Subtype = MediaEncodingSubtypes.Hevc;
        }

        // Compute target bitrate using the width captured by CaptureService. The user's
        // optional resolution cap can only shrink H.264/HEVC output.
        (int videoWidth, int videoHeight) = ResolutionLimiter.Apply(
            _captureService.CurrentWidth,
            _captureService.CurrentHeight,
            settings.ResolutionLimit);
        long bitrate = BitrateCalculator.Calculate(
            videoWidth,
            videoHeight,
            _captureService.CurrentFps,
            settings.Codec,
            settings.Bitrate);
        // Bitrate comes from the limited size, so a lower resolution cap also lowers the bitrate.
        profile.Video.Bitrate = (uint)bitrate;

        // ★★ ALWAYS set Video.Width/Height on the profile so the output
        // matches the actual capture size instead of the profile's defaults.
        profile.Video.Width = (uint)videoWidth;
        profile.Video.Height = (uint)videoHeight;
        Logger.Log("Recording", $"  Profile: {videoWidth}x{videoHeight} ({ResolutionLimiter.LabelForIndex(settings.ResolutionLimit)}, capture={_captureService.CurrentWidth}x{_captureService.CurrentHeight}) @ {bitrate / 1_000_000.0:F1} Mbps ({profile.Video.Subtype})");

        return profile;
    }

    #endregion

    /// <summary>
    /// Starts the shared shutdown and returns without waiting; failures are only logged.
    /// </summary>
    public void Dispose()
    {
        ObserveDisposeTask(GetOrStartDisposeTask());
    }

    /// <summary>
    /// Returns the same shutdown task on every call.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        return new ValueTask(GetOrStartDisposeTask());
    }

    private Task GetOrStartDisposeTask()
    {
        TaskCompletionSource completion;
        lock (_disposeGate)
        {
            // Repeat calls from Dispose and DisposeAsync share one shutdown.
            if (_disposeTask is not null)
            {
                return _disposeTask;
            }
            completion = new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously);
            _disposeTask = completion.Task;
            // Once set, StartAsync throws ObjectDisposedException and TogglePauseAsync does
            // nothing.
            Volatile.Write(ref _disposeStarted, 1);
        }

        _ = CompleteDisposeAsync(completion);
        return completion.Task;
    }

    private async Task CompleteDisposeAsync(TaskCompletionSource completion)
    {
        try
        {
            // Uses the shared stop task, so its generation bump cancels any waiting start; a
            // faulted or cancelled stop is passed on to the dispose task.
            await GetOrStartStopTask().ConfigureAwait(false);
            // Cleared only after the stop settled; if the stop throws, the field is left as it
            // was.
            _lowLagRecording = null;
            completion.TrySetResult();
        }
        catch (OperationCanceledException cancelled)
        {
            completion.TrySetCanceled(cancelled.CancellationToken);
        }
        catch (Exception ex)
        {
            completion.TrySetException(ex);
        }
    }

    /// <summary>
    /// A shutdown that already succeeded needs no observer; any other task is watched in the
    /// background so its exception is logged, not lost.
    /// </summary>
    private static void ObserveDisposeTask(Task task)
    {
        if (task.IsCompletedSuccessfully)
        {
            return;
        }

        _ = ObserveDisposeTaskCoreAsync(task);
    }

    private static async Task ObserveDisposeTaskCoreAsync(Task task)
    {
        try
        {
            // Cancellation is expected during shutdown and is ignored; other exceptions are
            // logged.
            await task.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Logger.Error("Recording", ex, "Asynchronous recording shutdown failed");
        }
    }
}
