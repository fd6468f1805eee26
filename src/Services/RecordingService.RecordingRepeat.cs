/*
 * Runs one recording session at a time through one of three backends picked when it starts: the
 * native capture core (cc_* calls), a SinkWriter pipeline owned by CaptureService, or a WinRT
 * MediaCapture low-lag recording. Start, stop and pause all take the single-slot _lifecycle
 * semaphore, while a generation counter under _stopGate lets a stop cancel a start that is still
 * waiting for that semaphore. Stop and dispose each build one shared task that later callers get
 * back. Finalization runs on a background task that is awaited for at most five seconds, and the
 * pending file is published under its final name only if finalization succeeded. A
 * CapturePublicationToken must still be current when IsRecording is published; if not, the new
 * recording is finalized and start throws.
 */
using Concentus.Enums;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Vortice.MediaFoundation;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using static SelvoNor.Interop.CaptureCore;


namespace SelvoNor.Services;

/// <summary>
/// Dispose does not block: both Dispose and DisposeAsync start the same shutdown task, which runs
/// the shared stop.
/// </summary>
public sealed class RecordingService : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Source of the capture width, height and fps, the backend capability flags, and the
    /// SinkWriter and MediaCapture operations used here.
    /// </summary>
    private readonly CaptureService _captureService;
    /// <summary>
    /// Set only on the MediaCapture path. Stop and a rejected admission read it into a local and
    /// null it before finalizing, so a later stop sees null and reports Failed.
    /// </summary>
    private LowLagMediaRecording? _lowLagRecording;
    private bool _isPaused;
    /// <summary>
    /// Wall-clock start of the session. RecordingDuration and the telemetry durations are computed
    /// from it; the default value means no session has started yet.
    /// </summary>
    private DateTime _recordingStartTime;
    /// <summary>
    /// Total of all completed pauses. Each resume adds now minus _pauseStartTime to it.
    /// </summary>
    private TimeSpan _pausedDuration;
    private DateTime _pauseStartTime;
    private string? _currentFilePath;
    /// <summary>
    /// Pending-file admission created at start. _currentFilePath begins as its PendingPath, and
    /// PublishCompletedFile turns it into the final file.
    /// </summary>
    private RecordingFileAdmission? _filePublication;

    // Native recording via cc_* (active when true)
    private bool _usesNativeCore;
    /// <summary>
    /// True only when the native core is inactive and CaptureService supports SinkWriter recording.
    /// When both flags are false, the MediaCapture path is used.
    /// </summary>
    private bool _usesSinkWriter;
    /// <summary>
    /// Owner id returned by the native start. It is passed back to cc_stop_recording_checked so
    /// finalization targets the recording that was admitted.
    /// </summary>
    private ulong _nativeRecordingOwnerId;
    /// <summary>
    /// Owner id returned by StartDirectShowRecording. It is exchanged for a finalizer via
    /// TakeDirectShowRecordingFinalization at stop.
    /// </summary>
    private ulong _managedRecordingOwnerId;
    /// <summary>
    /// Background finalization, from a stop or from a rejected admission. It can still be running
    /// after a stop has given up waiting, and StartAsync refuses to start while it is incomplete.
    /// </summary>
    private Task? _mediaFinalizationTask;
    /// <summary>
    /// Shared stop task. Set under _stopGate when a stop begins, and cleared only by a StartAsync
    /// that finds it complete.
    /// </summary>
    private Task<string?>? _stopTask;
    /// <summary>
    /// Bumped by every StartAsync and every stop request. A start remembers its value and aborts if
    /// a stop changed it while the start waited for _lifecycle.
    /// </summary>
    private long _recordingIntentGeneration;
    /// <summary>
    /// Set to 1 when a stop task is created and reset in CompleteStopAsync's finally.
    /// StartCoreAsync refuses to run while it is set.
    /// </summary>
    private int _stopInFlight;
    /// <summary>
    /// Serializes StartCoreAsync, StopCoreAsync and the body of TogglePauseAsync, so backend calls
    /// never overlap.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    /// <summary>
    /// Guards _stopTask and _recordingIntentGeneration, so that creating a stop and admitting a
    /// start are atomic with respect to each other.
    /// </summary>
    private readonly object _stopGate = new();
    private readonly object _disposeGate = new();
    private Task? _disposeTask;
    /// <summary>
    /// An int rather than a bool so it can be used with Volatile.Read and Volatile.Write. It
    /// changes from 0 to 1 once, when disposal begins.
    /// </summary>
    private int _disposeStarted;
    /// <summary>
    /// How long a stop waits for a start to release _lifecycle before it gives up and faults.
    /// </summary>
    private static readonly TimeSpan StopAdmissionDeadline = TimeSpan.FromSeconds(5);

    // Reporting
    // Triggered from StopAsync's success/failure paths and StartAsync. Only the
    // event NAME + a few safe metadata fields are sent — never file paths,
    // device enumeration data, or HWND / native error code strings.
    private void ReportRecordStarted()
    {
        // Null when either dimension is zero; otherwise a string such as "1920x1080".
        string? resolution = _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0
            ? $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}" : null;
        // The telemetry task is discarded, so a reporting failure never affects recording.
        _ = TelemetryService.ReportRecordEventAsync("record_started", 0, null, resolution);
    }

    private void ReportRecordCompleted()
    {
        // Zero when no session has started. Otherwise it is the wall-clock milliseconds since
        // start, paused time included, clamped to be non-negative.
        int durationMs = _recordingStartTime == default
            ? 0 : Math.Max(0, (int)(DateTime.UtcNow - _recordingStartTime).TotalMilliseconds);
        string? resolution = _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0
            ? $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}" : null;
        _ = TelemetryService.ReportRecordEventAsync("record_completed", durationMs, null, resolution);
    }

    private void ReportRecordFailed(string? errorCode)
    {
        int durationMs = _recordingStartTime == default
            ? 0 : Math.Max(0, (int)(DateTime.UtcNow - _recordingStartTime).TotalMilliseconds);
        string? resolution = _captureService.CurrentWidth > 0 && _captureService.CurrentHeight > 0
            ? $"{_captureService.CurrentWidth}x{_captureService.CurrentHeight}" : null;
        _ = TelemetryService.ReportRecordEventAsync("record_failed", durationMs, errorCode, resolution);
    }

    /// <summary>
    /// Set to true only through publication.TryPublish on a start path, and cleared by
    /// StopCoreAsync whatever the finalization outcome.
    /// </summary>
    public bool IsRecording { get; private set; }
    public bool IsPaused => _isPaused;
    public string? CurrentFilePath => _currentFilePath;
    /// <summary>
    /// True from the moment a finalization task is created until it completes, including after a
    /// stop stopped waiting for it.
    /// </summary>
    public bool HasPendingMediaFinalization => _mediaFinalizationTask is { IsCompleted: false };
    /// <summary>
    /// Returns an already completed task when no finalization has ever been started.
    /// </summary>
    internal Task MediaFinalizationCompletion => _mediaFinalizationTask ?? Task.CompletedTask;
    /// <summary>
    /// Set when a stop times out, faults or fails to publish the file. Cleared at the start of the
    /// next StartCoreAsync or StopCoreAsync.
    /// </summary>
    public bool LastStopFailed { get; private set; }
    /// <summary>
    /// Active time only. For example, 60 s since start with 10 s of earlier pauses and a pause now
    /// 5 s old gives 45 s; it is zero when not recording.
    /// </summary>
    public TimeSpan RecordingDuration => IsRecording
        ? DateTime.UtcNow - _recordingStartTime - _pausedDuration - (_isPaused ? DateTime.UtcNow - _pauseStartTime : TimeSpan.Zero)
        : TimeSpan.Zero;

    public event EventHandler<RecordingStateChangedEventArgs>? StateChanged;

    /// <summary>Injected AudioService for the native WASAPI loopback PCM path.</summary>
    public AudioService? AudioService { get; set; }

    public RecordingService(CaptureService captureService)
    {
        _captureService = captureService;
    }

    /// <summary>
    /// Admission has two phases. First, under _stopGate, it rejects a disposed service or
    /// unfinished finalization and claims a new generation. Then, after taking _lifecycle, it
    /// checks that neither dispose nor a stop happened while it waited.
    /// </summary>
    public async Task StartAsync(RecordingSettings settings, CapturePublicationToken publication)
    {
        // The publication is checked first so a stale request fails before it touches any shared
        // state.
        ArgumentNullException.ThrowIfNull(publication);
        if (!publication.IsCurrent)
            throw new OperationCanceledException("Capture publication changed before recording admission.");

        long generation;
        lock (_stopGate)
        {
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                throw new ObjectDisposedException(nameof(RecordingService));
            }
            // A running stop or a background finalization from a timed-out or rejected session
            // blocks new starts until it settles.
            if (_stopTask is { IsCompleted: false } || HasPendingMediaFinalization)
            {
                throw new InvalidOperationException("Recording finalization is still pending");
            }
            // Only a completed stop task reaches this line, so clearing it makes the next
            // StopAsync build a fresh task.
            _stopTask = null;
            generation = ++_recordingIntentGeneration;
        }

        // A StopAsync called during this wait increments the generation, which the check below
        // detects.
        await _lifecycle.WaitAsync();
        try
        {
            lock (_stopGate)
            {
                if (Volatile.Read(ref _disposeStarted) != 0)
                    throw new ObjectDisposedException(nameof(RecordingService));
                // The start stops here without touching any backend, because a stop was requested
                // after it claimed its generation.
                if (generation != _recordingIntentGeneration)
                    throw new OperationCanceledException("Recording start was superseded by stop.");
            }

            // Start is the physical-source admission owner. Only an unchanged
            // publication may let it change or reuse CaptureService state.
            if (!publication.IsCurrent)
                throw new OperationCanceledException("Capture publication changed while recording waited for lifecycle ownership.");

            // Any exception from the backend start reaches the caller, and _lifecycle is still
            // released.
            await StartCoreAsync(settings, publication);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>
    /// Chooses the backend, creates the pending output path and starts recording. IsRecording
    /// becomes true only after the backend reports success and the publication accepts it.
    /// </summary>
    private async Task StartCoreAsync(RecordingSettings settings, CapturePublicationToken publication)
    {
        // The stop-in-flight flag also catches a stop that has been created but has not yet taken
        // _lifecycle.
        if (Volatile.Read(ref _stopInFlight) != 0 || HasPendingMediaFinalization)
            throw new InvalidOperationException("Recording finalization is still pending");

        // If a recording is already active, return immediately. IsRecording is set only
        // after the recording has genuinely started — see the three start paths below.
        if (IsRecording) return;
        // Checked again because settings and backend calls follow; a stale token must not change
        // CaptureService state.
        if (!publication.IsCurrent)
            throw new OperationCanceledException("Capture publication changed before recording setup.");
        LastStopFailed = false; // Clear sticky latch — a fresh recording session can retry stop even if a prior attempt died on timeout.

        // The backend choice is fixed for the session. Pause and stop read these flags rather than
        // querying CaptureService again.
        _usesNativeCore = _captureService.IsNativeCoreActive;
        _usesSinkWriter = !_usesNativeCore && _captureService.SupportsSinkWriterRecording;

        string outputDir = MediaFolderStorage.OutputDirectory(
            settings.OutputDirectory, settings.OrganizeMediaByDate);
        // Has no effect when the directory already exists; it is needed before the pending file is
        // created inside it.
        Directory.CreateDirectory(outputDir);

        string fileName = FileNamingHelper.GenerateRecordingFileName("Capture", settings);
        // Every backend writes to the pending path first. It becomes the published file only after
        // a successful stop.
        _filePublication = RecordingFilePublication.Create(Path.Combine(outputDir, fileName));
        _currentFilePath = _filePublication.PendingPath;

        // ★ Per "Windows C++ Pipeline Only" design policy: C# MF + SinkWriter is not
        // an accepted alternative codepath (only dev-triage debugging tool).
        // Missing cc_start_recording means the policy cannot be
        // honored.
        if (_usesNativeCore && _captureService.IsNativeCoreUnavailable)
        {
            // The selected path is the native core, but its library is missing, so start fails
            // instead of switching to another backend.
            throw new System.InvalidOperationException(
                "Cannot start recording: capture_core.dll is unavailable. " +
                "See the diagnostic dialog shown at app startup. " +
                "Per 'Windows C++ Pipeline Only' policy, C# SinkWriter fallback is not used because preview would flicker.");
        }

        // Used only as a label in the log line below.
        string path = _usesNativeCore ? "NativeCore (C++)"
                    : _usesSinkWriter ? "MFSourceReader→SinkWriter"
                    : "MediaCapture";
        Logger.Log("Recording", $"StartAsync: backend={path}, " +
                   $"width={_captureService.CurrentWidth}, fps={_captureService.CurrentFps}");

        // ========== Native path (cc_start_recording) ==========
        if (_usesNativeCore)
        {
            // Compute output resolution (Resolution Limit affects bitrate auto-adapt)
            var (outW, outH) = ResolutionLimiter.Apply(
                _captureService.CurrentWidth,
                _captureService.CurrentHeight,
                settings.ResolutionLimit);
            // The bitrate is sized for the limited output resolution, while the native recording
            // is still fed the full capture dimensions.
            long bps = BitrateCalculator.Calculate(outW, outH, _captureService.CurrentFps,
                                     settings.Codec, settings.Bitrate);

            // Resolve the audio format that native cc_push_audio will expect.
            //
            // Source-of-truth precedence:
            //   1. AudioService.ActivePcmFormat     — truth: live WASAPI device format (non-null while LoopbackRunning)
            //   2. cc_get_audio_format()            — NativeCore's re-probe result (only after first push_audio)
            //   3. Cached MF format                 — last-resort (only valid for matching WASAPI device)
            int audioSR = 0, audioBits = 0, audioCh = 0;
            // The label remains "(0,0,0)" only if no branch below assigns it; every branch
            // overwrites it.
            string audioFmtSource = "(0,0,0)";

            (int Sample, int Bits, int Ch)? live = AudioService?.ActivePcmFormat;
            // A live loopback format wins. Its three fields are copied as they are, with no
            // validation.
            if (live.HasValue)
            {
                audioSR   = live.Value.Sample;
                audioBits = live.Value.Bits;
                audioCh   = live.Value.Ch;
                audioFmtSource = "AudioService";
            }
            else if (_usesNativeCore && cc_get_audio_format(out int ccSR, out int ccBits, out int ccCh) == 0
                     && ccSR > 0 && ccBits > 0 && ccCh > 0)
            {
                audioSR   = ccSR;
                audioBits = ccBits;
                audioCh   = ccCh;
                audioFmtSource = "NativeCore";
            }
            else
            {
                (int Sample, int Bits, int Ch) mf = _captureService.MFAudioFormat;
                // Last resort. This format may be all zeros, and the log below then reports the
                // recording as video-only.
                audioSR   = mf.Sample;
                audioBits = mf.Bits;
                audioCh   = mf.Ch;
                audioFmtSource = "MFAudioFormat";
            }
            Logger.Log("Recording",
                $"NativeCore audio format ({audioFmtSource}): {audioSR}Hz/{audioBits}bit/{audioCh}ch");
            // The native presentation generation taken from the token. Zero means there is no
            // exact owner, so native recording is refused.
            ulong owner = publication.NativePresentationGeneration;
            if (owner == 0)
                throw new OperationCanceledException(
                    "Native recording requires an exact native presentation owner.");
            // The recording is admitted only for the given presentation owner. The owner it
            // actually admitted comes back through admittedOwnerId.
            int hr = cc_start_recording_for_presentation_checked(
                _currentFilePath!, (uint)bps, audioSR, audioBits, audioCh,
                owner, out ulong admittedOwnerId);

            // Any nonzero HRESULT is reported as, for example, native_start_0x80004005 and thrown.
            // IsRecording stays false.
            if (hr != 0)
            {
                Logger.Log("Recording", $"cc_start_recording failed: 0x{hr:X8}");
                ReportRecordFailed($"native_start_0x{hr:X8}");
                throw new InvalidOperationException($"Native recording failed: 0x{hr:X8}");
            }

            // Stored before publishing, so the rejection branch and a later stop both use the same
            // id.
            _nativeRecordingOwnerId = admittedOwnerId;
            _recordingStartTime = DateTime.UtcNow;
            _pausedDuration = TimeSpan.Zero;
            _isPaused = false;
            // Only now, with the recording actually running inside NativeCore, does
            // IsRecording become true.
            if (_nativeRecordingOwnerId == 0
                || !publication.TryPublish(() => IsRecording = true))
            {
                // The native recording has started but cannot be published, so it is finalized on
                // a background task. Storing the task blocks new starts until the finalization
                // ends.
                _mediaFinalizationTask = Task.Run(() =>
                {
                    int finalize = Interop.CaptureCore.cc_stop_recording_checked(admittedOwnerId);
                    if (finalize != 0)
                        throw new IOException($"Rejected admission Finalize failed: 0x{finalize:X8}");
                });
                // Runs synchronously when the task finishes and only logs a fault, so the
                // exception is observed and the pending file stays in place.
                _ = _mediaFinalizationTask.ContinueWith(static task =>
                {
                    if (task.IsFaulted)
                        Logger.Log("Recording", "Rejected admission material retained: " + task.Exception?.GetBaseException().Message);
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                // Reported as a failed start even though the native recording ran briefly and is
                // now being finalized.
                ReportRecordFailed("native_start_owner_changed");
                throw new InvalidOperationException("Capture source changed during recording admission; original material retained");
            }
            ReportRecordStarted();
            Logger.Log("Recording", $"✓ Recording started (NativeCore): {_currentFilePath}");
            Logger.Log("Recording", $"  video: capture={_captureService.CurrentWidth}x{_captureService.CurrentHeight} "
                                  + $"(bitrate sized for {outW}x{outH} / {ResolutionLimiter.LabelForIndex(settings.ResolutionLimit)}) "
                                  + $"@ {_captureService.CurrentFps:F1}fps codec=H.264 bitrate={bps / 1_000_000.0:F1}Mbps");
            // An audio sample rate of zero or less is logged as video-only.
            Logger.Log("Recording", $"  audio: {(audioSR > 0 ? $"{audioSR}Hz/{audioBits}bit/{audioCh}ch AAC" : "DISABLED — video-only")}");
            // Listeners get the pending path, not the final published name.
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, _currentFilePath));
            return;
        }

        // ========== SinkWriter path ==========
        if (_usesSinkWriter)
        {
            (int Sample, int Bits, int Ch)? seed = AudioService?.ActivePcmFormat;
            // When a live loopback format is known, an empty buffer at position zero is fed to
            // CaptureService with that format and its float flag, before the SinkWriter starts.
            if (seed is { } f)
            {
                _captureService.FeedExternalAudio([], 0,
                    f.Sample, f.Bits, f.Ch, position100ns: 0,
                    isIeeeFloat: AudioService!.ActivePcmIsIeeeFloat);
            }

            // Resolution Limit must also shape the SinkWriter output.
            var (scW, scH) = ResolutionLimiter.Apply(
                _captureService.CurrentWidth,
                _captureService.CurrentHeight,
                settings.ResolutionLimit);
            // Uses the same limit-then-bitrate calculation as the native path. Here the limited
            // width and height are also passed to the writer.
            long sinkBps = BitrateCalculator.Calculate(scW, scH, _captureService.CurrentFps,
                                           settings.Codec, settings.Bitrate);

            // Recording file name is already set. Create it in C++ from SinkWriter path (C# does not hold a StorageFile).
            if (!publication.IsCurrent)
                throw new OperationCanceledException(
                    "Capture publication changed before managed recording admission.");
            // Returns false on failure; on success it returns the owner id, which is needed to
            // finalize this writer.
            if (!_captureService.StartDirectShowRecording(_currentFilePath!, (uint)sinkBps,
                                          out ulong admittedOwner, settings.Codec, scW, scH))
            {
                Logger.Log("Recording", "SinkWriter recording failed to start");
                ReportRecordFailed("sinkwriter_start_failed");
                throw new InvalidOperationException("Failed to start SinkWriter recording");
            }

            _managedRecordingOwnerId = admittedOwner;
            _recordingStartTime = DateTime.UtcNow;
            _pausedDuration = TimeSpan.Zero;
            _isPaused = false;
            // An owner id of zero is treated like a rejected publication: the writer is finalized
            // in the background and start throws.
            if (admittedOwner == 0 || !publication.TryPublish(() => IsRecording = true))
            {
                // Takes this owner's finalizer. A missing finalizer, or one that returns null,
                // counts as a failed finalization.
                Func<string?> finalizeRejected = _captureService.TakeDirectShowRecordingFinalization(admittedOwner);
                _mediaFinalizationTask = Task.Run(() =>
                {
                    if (finalizeRejected?.Invoke() == null)
                        throw new IOException("Rejected managed admission Finalize did not succeed");
                });
                _ = _mediaFinalizationTask.ContinueWith(static task =>
                {
                    if (task.IsFaulted)
                        Logger.Log("Recording", "Rejected managed admission material retained: " + task.Exception?.GetBaseException().Message);
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
                ReportRecordFailed("managed_start_owner_changed");
                throw new InvalidOperationException("Capture source changed during recording admission; original material retained");
            }
            ReportRecordStarted();
            Logger.Log("Recording", $"✓ Recording started (SinkWriter): {_currentFilePath}");
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, _currentFilePath));
            return;
        }

        // ========== MediaCapture path ==========
        var mediaCapture = await _captureService.GetOrCreateMediaCaptureForRecordingAsync();

        // No MediaCapture means no fallback remains, so start fails before any file is created.
        if (mediaCapture == null)
        {
            Logger.Log("Recording", "Cannot start — no MediaCapture available");
            throw new InvalidOperationException("Recording requires MediaCapture — please verify device support");
        }

        try
        {
            // Create StorageFile
            var folder = await StorageFolder.GetFolderFromPathAsync(outputDir);
            // FailIfExists stops an existing file from being overwritten. file.Path replaces the
            // pending path for this session.
            var file = await folder.CreateFileAsync(Path.GetFileName(_currentFilePath!), CreationCollisionOption.FailIfExists);
            _currentFilePath = file.Path;

            // Create encoding profile
            var encodingProfile = CreateEncodingProfile(settings);

            // Uses two-step prepare+start.
            _lowLagRecording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(encodingProfile, file);
            // Prepare and start are separate steps. The prepared object is kept in
            // _lowLagRecording so that pause and stop can reach it.
            await _lowLagRecording.StartAsync();

            _recordingStartTime = DateTime.UtcNow;
            _pausedDuration = TimeSpan.Zero;
            _isPaused = false;

            // Unlike the other two paths, a rejected MediaCapture recording is stopped and
            // finished inline before start throws.
            if (!publication.TryPublish(() => IsRecording = true))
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
                    catch (Exception cleanupFailure)
                    {
                        // Cleanup failures are logged and swallowed so that the cancellation below
                        // is still thrown.
                        Logger.Error("Recording", cleanupFailure, "Rejected MediaCapture recording cleanup failed; pending material retained");
                    }
                }
                // The catch block below also catches this cancellation, so it is logged, reported
                // as media_capture_start_failed and sent to Sentry before being rethrown.
                throw new OperationCanceledException("Capture publication changed during MediaCapture recording admission.");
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
            // A failure inside Sentry reporting must not replace the original exception.
            try { Sentry.SentrySdk.CaptureException(ex); } catch { }
            throw;
        }
    }

    /// <summary>
    /// Every caller receives the shared stop task. Its result is the published path, or null when
    /// nothing was published.
    /// </summary>
    public Task<string?> StopAsync() => GetOrStartStopTask();

    /// <summary>
    /// Creates a stop task, or reuses the existing one. A canceled task is not faulted, so it is
    /// also handed back until a later StartAsync clears it.
    /// </summary>
    private Task<string?> GetOrStartStopTask()
    {
        TaskCompletionSource<string?> completion;
        lock (_stopGate)
        {
            // The generation is bumped even when the existing task is reused, so any start waiting
            // on _lifecycle aborts.
            ++_recordingIntentGeneration;
            // All callers share one stop task; repeated StopAsync and Dispose calls never run a
            // second finalization. _stopTask is only cleared by the next StartAsync, and only once
            // this task has completed; a faulted stop task is replaced by a fresh attempt.
            if (_stopTask != null && !_stopTask.IsFaulted)
                return _stopTask;
            // Continuations run asynchronously, so awaiting callers do not resume inside
            // CompleteStopAsync before its finally block releases _lifecycle.
            completion = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _stopTask = completion.Task;
            // Set inside the lock, together with _stopTask, so a start that checks after this sees
            // the stop.
            Volatile.Write(ref _stopInFlight, 1);
        }
        // The discarded task never throws: every outcome is routed into completion.
        _ = CompleteStopAsync(completion);
        return completion.Task;
    }

    private async Task CompleteStopAsync(TaskCompletionSource<string?> completion)
    {
        bool lifecycleHeld = false;
        try
        {
            // If a start holds _lifecycle for more than five seconds, the stop faults. A later
            // StopAsync then builds a fresh attempt, because faulted tasks are replaced.
            if (!await _lifecycle.WaitAsync(StopAdmissionDeadline))
                throw new TimeoutException(
                    "Recording start did not release lifecycle ownership before the shutdown deadline; pending material was retained.");
            lifecycleHeld = true;

            completion.TrySetResult(await StopCoreAsync());
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is passed on as a canceled task rather than a fault, so LastStopFailed
            // is not set on this path.
            completion.TrySetCanceled(ex.CancellationToken);
        }
        catch (Exception ex)
        {
            // Covers both a lifecycle timeout and any exception thrown from StopCoreAsync.
            LastStopFailed = true;
            Logger.Error("Recording", ex, "Recording stop could not acquire lifecycle ownership; pending material retained");
            completion.TrySetException(ex);
        }
        finally
        {
            // Cleared before the release, so a start waiting on _lifecycle does not see a stale
            // in-flight flag.
            Volatile.Write(ref _stopInFlight, 0);
            if (lifecycleHeld)
                _lifecycle.Release();
        }
    }

    private async Task<string?> StopCoreAsync()
    {
        // With no active session, for example after a failed start, the stop succeeds with a null
        // path and raises no event.
        if (!IsRecording) return null;
        LastStopFailed = false; // Clear the previous attempt — if this attempt also runs past the timeout, the latch is set again.

        MediaFinalizationResult finalization;
        if (_usesNativeCore || _usesSinkWriter)
        {
            // One media finalizer owns the native handle now. The outcome is
            // categorical: either it succeeded or the admitted file is incomplete.
            bool native = _usesNativeCore;
            // Values are copied into locals so the background finalizer does not depend on fields
            // that a later session may overwrite.
            ulong ownerId = _nativeRecordingOwnerId;
            Func<string?>? finalizeManaged = native
                ? null
                : _captureService.TakeDirectShowRecordingFinalization(_managedRecordingOwnerId);
            _mediaFinalizationTask = Task.Run(() =>
            {
                if (native)
                {
                    int hr = Interop.CaptureCore.cc_stop_recording_checked(ownerId);
                    if (hr != 0)
                        throw new IOException($"Native Finalize failed: 0x{hr:X8}");
                }
                else if (finalizeManaged?.Invoke() == null)
                {
                    throw new IOException("SinkWriter Finalize did not succeed");
                }
            });
            // Waits at most five seconds. Nothing here cancels the background task, so after a
            // TimedOut result _mediaFinalizationTask stays incomplete and blocks new starts.
            finalization = await MediaFinalization.WaitAsync(
                _mediaFinalizationTask, TimeSpan.FromSeconds(5));
            // The session ends whatever the outcome, so a failed stop is never retried on the same
            // recording.
            IsRecording = false;
            _isPaused = false;
            // Publishing is attempted only when finalization succeeded. Any other status returns
            // null at once.
            string? readyPath = PublishCompletedFile(
                finalization.Status == MediaFinalizationStatus.Succeeded);
            LastStopFailed = readyPath == null;
            // On failure the pending path is kept, so CurrentFilePath still points at the material
            // that was retained.
            if (!LastStopFailed) _currentFilePath = null;
            if (LastStopFailed)
            {
                Logger.Log("Recording", $"Finalization incomplete status={finalization.Status}; " +
                                        $"original material retained; {finalization.Error?.Message}");
                // A timeout maps to stop_timeout and OutputPublicationFailed maps to
                // output_publication_failed. Every other status is reported as
                // sink_writer_finalize_failed.
                ReportRecordFailed(finalization.Status == MediaFinalizationStatus.TimedOut ? "stop_timeout"
                    : finalization.Status == MediaFinalizationStatus.OutputPublicationFailed
                        ? "output_publication_failed"
                        : "sink_writer_finalize_failed");
            }
            else
            {
                Logger.Log("Recording", $"Recording saved: {readyPath}");
                ReportRecordCompleted();
            }
            // On failure the Stopped event carries a null path.
            StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Stopped, readyPath));
            return readyPath;
        }

        // MediaCapture path
        var local = _lowLagRecording;
        // Nulled before finalizing, so a pause issued later cannot reach a recording that is being
        // finished.
        _lowLagRecording = null;
        if (local == null)
        {
            // A missing recording object is treated as a failed finalization, so no file is
            // published.
            finalization = new MediaFinalizationResult(
                MediaFinalizationStatus.Failed, null);
        }
        else
        {
            // Stop and finish run in order on the background task; the whole sequence is covered
            // by the five-second wait.
            _mediaFinalizationTask = Task.Run(async () =>
            {
                await local.StopAsync();
                await local.FinishAsync();
            });
            finalization = await MediaFinalization.WaitAsync(
                _mediaFinalizationTask, TimeSpan.FromSeconds(5));
        }
        IsRecording = false;
        _isPaused = false;

        // Uses the same publish-or-retain rule as the native and SinkWriter branch above.
        string? path = PublishCompletedFile(
            finalization.Status == MediaFinalizationStatus.Succeeded);
        LastStopFailed = path == null;
        if (!LastStopFailed) _currentFilePath = null;
        if (LastStopFailed)
        {
            Logger.Log("Recording", $"Finalization incomplete status={finalization.Status}; original material retained");
            ReportRecordFailed(finalization.Status == MediaFinalizationStatus.TimedOut ? "stop_timeout"
                : finalization.Status == MediaFinalizationStatus.OutputPublicationFailed
                    ? "output_publication_failed" : "media_capture_stop_failed");
        }
        else
        {
            Logger.Log("Recording", $"Recording saved: {path}");
            ReportRecordCompleted();
        }
        StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Stopped, path));
        return path;
    }

    /// <summary>
    /// Returns the published path. It returns null when there is no admission, when finalization
    /// did not complete, or when publishing throws; the exception is logged, not rethrown.
    /// </summary>
    private string? PublishCompletedFile(bool completed)
    {
        if (_filePublication == null || !completed) return null;
        try
        {
            return RecordingFilePublication.PublishIfCompleted(_filePublication, completed: true);
        }
        catch (Exception ex)
        {
            Logger.Error("Recording", ex, "Recording publication failed; pending material retained");
            return null;
        }
    }

    /// <summary>
    /// Toggles between paused and recording on the active backend and updates the pause accounting.
    /// It returns quietly when not recording, when disposing, or while a stop is running.
    /// </summary>
    public async Task TogglePauseAsync()
    {
        // A quick check before waiting on _lifecycle. The same conditions are checked again under
        // the lock once the semaphore is held.
        if (!IsRecording || Volatile.Read(ref _disposeStarted) != 0) return;
        await _lifecycle.WaitAsync();
        try
        {
            lock (_stopGate)
            {
                // Returning here still releases _lifecycle through the outer finally.
                if (Volatile.Read(ref _disposeStarted) != 0 || _stopTask is { IsCompleted: false } || !IsRecording)
                    return;
            }

            // cc_pause / cc_resume — pause/resume NativeCore pipeline.
            if (_usesNativeCore)
            {
                // The call results are not checked. State changes right after each native pause or
                // resume call.
                if (_isPaused)
                {
                    Interop.CaptureCore.cc_resume_recording();
                    // For example, a pause started at 10 s and resumed at 14 s adds 4 s to
                    // _pausedDuration.
                    _pausedDuration += DateTime.UtcNow - _pauseStartTime;
                    _isPaused = false;
                    Logger.Log("Recording", "Resumed (NativeCore)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, null));
                }
                else
                {
                    Interop.CaptureCore.cc_pause_recording();
                    _pauseStartTime = DateTime.UtcNow;
                    _isPaused = true;
                    Logger.Log("Recording", "Paused (NativeCore)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Paused, null));
                }
                return;
            }
            if (_usesSinkWriter)
            {
                // SinkWriter: C++ pause / resume.
                if (_isPaused)
                {
                    // The same accounting as the native branch, but through CaptureService's
                    // SinkWriter controls.
                    _captureService.ResumeDirectShowRecording();
                    _pausedDuration += DateTime.UtcNow - _pauseStartTime;
                    _isPaused = false;
                    Logger.Log("Recording", "Resumed (SinkWriter)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, null));
                }
                else
                {
                    _captureService.PauseDirectShowRecording();
                    _pauseStartTime = DateTime.UtcNow;
                    _isPaused = true;
                    Logger.Log("Recording", "Paused (SinkWriter)");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Paused, null));
                }
                return;
            }

            // MediaCapture
            var recording = _lowLagRecording;
            // Nothing to toggle when the recording object is missing, for example after a stop has
            // taken it.
            if (recording == null) return;
            try
            {
                if (_isPaused)
                {
                    var task = recording.ResumeAsync().AsTask();
                    // The three-second delay only adds a log line. The await below still waits for
                    // ResumeAsync while holding _lifecycle.
                    if (await Task.WhenAny(task, Task.Delay(3000)) != task)
                    {
                        Logger.Log("Recording", "★ ResumeAsync exceeded 3s — lifecycle remains fenced until the owner settles");
                    }
                    await task;
                    // Pause accounting changes only after the awaited call succeeds. An exception
                    // skips these lines and leaves the state as it was.
                    _pausedDuration += DateTime.UtcNow - _pauseStartTime;
                    _isPaused = false;
                    Logger.Log("Recording", "Resumed");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Recording, null));
                }
                else
                {
                    // Pauses but keeps the hardware resources, the same three-second logging
                    // applies.
                    var t0 = recording.PauseAsync(Windows.Media.Devices.MediaCapturePauseBehavior.RetainHardwareResources).AsTask();
                    if (await Task.WhenAny(t0, Task.Delay(3000)) != t0)
                    {
                        Logger.Log("Recording", "★ PauseAsync exceeded 3s — lifecycle remains fenced until the owner settles");
                    }
                    await t0;
                    _pauseStartTime = DateTime.UtcNow;
                    _isPaused = true;
                    Logger.Log("Recording", "Paused");
                    StateChanged?.Invoke(this, new RecordingStateChangedEventArgs(RecordingState.Paused, null));
                }
            }
            catch (Exception ex)
            {
                // Pause and resume errors are logged and swallowed, so callers never see them.
                Logger.Error("Recording", ex, "Pause/Resume error");
            }
        }
        finally { _lifecycle.Release(); }
    }

    /// <summary>
    /// Starts from an MP4 profile at Auto quality. It switches the video subtype to HEVC when that
    /// codec is selected, then overwrites size and bitrate with the limited values.
    /// </summary>
    private Windows.Media.MediaProperties.MediaEncodingProfile CreateEncodingProfile(RecordingSettings settings)
    {
        var profile = Windows.Media.MediaProperties.MediaEncodingProfile.CreateMp4(
            Windows.Media.MediaProperties.VideoEncodingQuality.Auto);

        // Set codec
        if (settings.Codec == VideoCodec.HEVC)
        {
            profile.Video!.Subtype = Windows.Media.MediaProperties.MediaEncodingSubtypes.Hevc;
        }

        // Process resolution limit then compute bitrate
        var (outWidth, outHeight) = ResolutionLimiter.Apply(
            _captureService.CurrentWidth,
            _captureService.CurrentHeight,
            settings.ResolutionLimit);
        long bitrate = BitrateCalculator.Calculate(outWidth, outHeight, _captureService.CurrentFps, settings.Codec, settings.Bitrate);

        // The bitrate from BitrateCalculator is narrowed to uint here.
        profile.Video!.Bitrate = (uint)bitrate;
        profile.Video.Width = (uint)outWidth;
        profile.Video.Height = (uint)outHeight;

        Logger.Log("Recording", $"  Profile: {outWidth}x{outHeight} ({ResolutionLimiter.LabelForIndex(settings.ResolutionLimit)}, "
                              + $"capture={_captureService.CurrentWidth}x{_captureService.CurrentHeight}) @ {bitrate / 1_000_000.0:F1} Mbps ({profile.Video!.Subtype})");

        return profile;
    }

    /// <summary>
    /// Starts or joins shutdown without blocking. Failures are logged by the observer instead of
    /// being thrown.
    /// </summary>
    public void Dispose() => ObserveDisposeTask(GetOrStartDisposeTask());

    public ValueTask DisposeAsync() => new(GetOrStartDisposeTask());

    /// <summary>
    /// Creates the dispose task only once. Later calls to Dispose or DisposeAsync return the same
    /// task.
    /// </summary>
    private Task GetOrStartDisposeTask()
    {
        TaskCompletionSource completion;
        lock (_disposeGate)
        {
            if (_disposeTask != null)
                return _disposeTask;
            completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            _disposeTask = completion.Task;
            // Set inside the lock before shutdown begins, so StartAsync and TogglePauseAsync see
            // disposal at once.
            Volatile.Write(ref _disposeStarted, 1);
        }
        _ = CompleteDisposeAsync(completion);
        return completion.Task;
    }

    private async Task CompleteDisposeAsync(TaskCompletionSource completion)
    {
        try
        {
            // Joins the shared stop task, or starts a fresh attempt if the previous stop faulted.
            // Its result path is discarded here.
            await GetOrStartStopTask().ConfigureAwait(false);
            _lowLagRecording = null;
            // Dispose succeeds even when the stop published nothing, as long as the stop task
            // itself did not fault.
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
    /// Skips the observer when shutdown has already finished successfully.
    /// </summary>
    private static void ObserveDisposeTask(Task task)
    {
        if (task.IsCompletedSuccessfully) return;
        _ = ObserveDisposeTaskCoreAsync(task);
    }

    /// <summary>
    /// Cancellation is ignored; any other failure is logged, so the exception is always observed.
    /// </summary>
    private static async Task ObserveDisposeTaskCoreAsync(Task task)
    {
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception ex) { Logger.Error("Recording", ex, "Asynchronous recording shutdown failed"); }
    }
}
