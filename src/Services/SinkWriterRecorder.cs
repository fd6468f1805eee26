/*
 * Records video and optional audio into one file through a Media Foundation sink writer driven by
 * raw COM calls. Start creates the writer, adds an encoded output stream and a raw input type for
 * video, does the same for audio when a sample rate and channel count are given, and then begins
 * writing. Callers then push raw frames and PCM blocks, each stamped in 100-nanosecond units
 * measured from Start with paused time removed. Stop finalizes the file. Start, the write methods,
 * Stop and Dispose all serialize on one lock. Any write error marks the output as failed, so Stop
 * withholds the path.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SelvoNor.Services;

/// <summary>
/// Media Foundation sink writer. Writes both video and audio into one output file.
/// </summary>
internal sealed partial class SinkWriterRecorder : IDisposable
{
    /// <summary>
    /// Native sink writer pointer. Zero means no session is open, and Start refuses to open a
    /// second session while it is nonzero.
    /// </summary>
    private nint _sinkWriter = IntPtr.Zero;
    /// <summary>
    /// Stream indices come from AddStream. A value of -1 means the stream was not added, and the
    /// matching write method then returns without writing.
    /// </summary>
    private int _videoStreamIndex = -1;
    private int _audioStreamIndex = -1;
    /// <summary>
    /// Guards the sink writer and all recording state. Monitor locks are reentrant, so
    /// WriteBgraFrame can call WriteVideoFrame while already holding this lock.
    /// </summary>
    private readonly object _writeLock = new();
    private readonly Stopwatch _stopwatch = new();
    /// <summary>
    /// Last written video timestamp in 100-ns units. Each new video frame must be later than it,
    /// and the initial -1 lets the first frame through even at zero.
    /// </summary>
    private long _lastVideoTimestamp = -1;
    private string _pixelFormat = "YUY2";
    private bool _disposed;
    private string? _outputPath;
    /// <summary>
    /// Shared by all instances, so every successful Start gets a distinct OwnerId.
    /// </summary>
    private static long _nextOwnerId;
    /// <summary>
    /// Sticky failure flag. It is set by any write exception or by MarkOutputFailure, and it is
    /// cleared only by a successful Start.
    /// </summary>
    private bool _writeFailed;

    private SelvoNor.Models.VideoCodec _codec = SelvoNor.Models.VideoCodec.H264;
    /// <summary>
    /// Stopwatch.GetTimestamp value taken at Start. It is the zero point for caller-supplied
    /// capture timestamps.
    /// </summary>
    private long _startTimestamp;
    /// <summary>
    /// Capture timestamps earlier than this are dropped. It starts equal to the start time and
    /// moves forward on each Resume.
    /// </summary>
    private long _minimumCaptureTimestamp;
    /// <summary>
    /// Counts video samples written while no failure was flagged. Stop needs at least one of them
    /// to return the output path.
    /// </summary>
    private long _writtenVideoFrames;
    /// <summary>
    /// Allocated once, at the recording size, for frames that arrive at a different size, and then
    /// reused.
    /// </summary>
    private byte[]? _resizeBuffer;

    // Pause/Resume: suppress sample writes and accumulate paused duration
    private volatile bool _isPaused;
    /// <summary>
    /// Both values are in Stopwatch ticks taken from _stopwatch, the same unit as
    /// Stopwatch.GetTimestamp, so they can be subtracted from either clock.
    /// </summary>
    private long _pauseStartTicks;
    private long _totalPausedTicks;

    // Video framebuffer dimensions (for resize)
    private int _videoWidth;
    private int _videoHeight;
    private double _fps;
    private int _audioSampleRate;
    private int _audioBitsPerSample;
    private int _audioChannels;
    private bool _audioIeeeFloat;

    /// <summary>
    /// Set from the shared counter on each successful Start, so callers can tell recording sessions
    /// apart.
    /// </summary>
    public ulong OwnerId { get; private set; }
    internal long SourceGeneration { get; set; }
    /// <summary>
    /// Volatile read, so threads outside the lock see a failure that was flagged under it.
    /// </summary>
    internal bool OutputFailed => Volatile.Read(ref _writeFailed);

    /// <summary>
    /// True only between a successful Start and the next Stop or Cleanup, because Stop stops the
    /// stopwatch and Cleanup resets it.
    /// </summary>
    public bool IsRecording => _sinkWriter != IntPtr.Zero && _stopwatch.IsRunning;
    public bool IsPaused => _isPaused;

    // ─── MF COM GUID definitions ───
    private static readonly Guid MFMediaType_Video = new(0x73646976, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFMediaType_Audio = new(0x73647561, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFVideoFormat_H264 = new(0x34363248, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFVideoFormat_HEVC = new(0x43564548, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MF_MT_DEFAULT_STRIDE = new("644b4e48-1e02-4516-b0eb-c01ca9d49ac6");
    private static readonly Guid MFVideoFormat_YUY2 = new(0x32595559, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFVideoFormat_NV12 = new(0x3231564E, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFVideoFormat_RGB32 = new(0x00000016, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFAudioFormat_AAC = new(0x00001610, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFAudioFormat_Float = new(0x00000003, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MFAudioFormat_PCM = new(0x00000001, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    private static readonly Guid MF_MT_MAJOR_TYPE = new("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
    private static readonly Guid MF_MT_SUBTYPE = new("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
    private static readonly Guid MF_MT_AVG_BITRATE = new("20332624-fb0d-4d9e-bd0d-cbf6786c102e");
    private static readonly Guid MF_MT_INTERLACE_MODE = new("e2724bb8-e676-4806-b4b2-a8d6efb44ccd");
    private static readonly Guid MF_MT_FRAME_SIZE = new("1652c33d-d6b2-4012-b834-72030849a37d");
    private static readonly Guid MF_MT_FRAME_RATE = new("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
    private static readonly Guid MF_MT_PIXEL_ASPECT_RATIO = new("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
    private static readonly Guid MF_MT_AUDIO_NUM_CHANNELS = new("37e48bf5-645e-4c5b-89de-ada9e29b696a");
    private static readonly Guid MF_MT_AUDIO_SAMPLES_PER_SECOND = new("5faeeae7-0290-4c31-9e8a-c534f68d9dba");
    private static readonly Guid MF_MT_AUDIO_BITS_PER_SAMPLE = new("f2deb57f-40fa-4764-aa33-ed4f2d1ff669");
    private static readonly Guid MF_MT_AUDIO_BLOCK_ALIGNMENT = new("322de230-9eeb-43bd-ab7a-ff412251541d");
    private static readonly Guid MF_MT_AUDIO_AVG_BYTES_PER_SECOND = new("1aab75c8-cfef-451c-ab95-ac034b8e1731");
    private static readonly Guid MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS = new("a634a91c-822b-41b9-a494-4de4643612b0");
    private static readonly Guid MF_SINK_WRITER_DISABLE_THROTTLING = new("08b845d8-2b74-4afe-9d53-be16d2d5ae4f");

    // ─── Constants ───
    private const int SW_AddStream = 3;
    private const int SW_SetInputMediaType = 4;
    private const int SW_BeginWriting = 5;
    private const int SW_WriteSample = 6;
    private const int SW_Finalize = 11;

    // IMFMediaBuffer vtable
    private const int MB_Lock = 3;
    private const int MB_Unlock = 4;
    private const int MB_SetCurrentLength = 6;

    // IMFSample vtable
    private const int MS_SetSampleTime = 36;
    private const int MS_SetSampleDuration = 38;
    private const int MS_AddBuffer = 42;

    // IMFAttributes vtable
    private const int MT_SetUINT32 = 21;
    private const int MT_SetUINT64 = 22;
    private const int MT_SetGUID = 24;

    [DllImport("mfreadwrite.dll")]
    private static extern int MFCreateSinkWriterFromURL(
        [MarshalAs(UnmanagedType.LPWStr)] string url,
        nint byteStream, nint attributes, out nint sinkWriter);

    [DllImport("mfplat.dll")]
    private static extern int MFCreateMediaType(out nint mediaType);

    [DllImport("mfplat.dll")]
    private static extern int MFCreateMemoryBuffer(int cbMaxLength, out nint buffer);

    [DllImport("mfplat.dll")]
    private static extern int MFCreateSample(out nint sample);

    [DllImport("mfplat.dll")]
    private static extern int MFCreateAttributes(out nint attributes, int initialSize);

    [DllImport("mfplat.dll")]
    private static extern int MFStartup(int version, int flags);

    [DllImport("mfplat.dll")]
    private static extern int MFShutdown();

    [DllImport("ole32.dll")]
    private static extern int CoInitializeEx(nint pvReserved, int dwCoInit);

    /// <summary>
    /// Start recording (video + audio)
    /// </summary>
    public bool Start(
        string outputPath,
        int videoWidth, int videoHeight, double fps, string pixelFormat,
        uint videoBitrate,
        int audioSampleRate, int audioBitsPerSample, int audioChannels,
        SelvoNor.Models.VideoCodec codec = SelvoNor.Models.VideoCodec.H264,
        bool audioIeeeFloat = false)
    {
        // Holding the lock means no frame can be written while the writer and its streams are only
        // half built.
        lock (_writeLock)
        {
            // Returns false instead of replacing an open writer.
            if (_sinkWriter != IntPtr.Zero) return false;

            _videoWidth = videoWidth;
            _videoHeight = videoHeight;
            // A non-positive frame rate falls back to 30 for sample durations, but the media types
            // below still receive the raw fps argument.
            _fps = fps > 0 ? fps : 30;
            _pixelFormat = pixelFormat;
            _codec = codec;
            _audioSampleRate = audioSampleRate;
            _audioBitsPerSample = audioBitsPerSample;
            _audioChannels = audioChannels;
            _audioIeeeFloat = audioIeeeFloat;

            try
            {
                // Media Foundation is started on every call, and the HRESULT of this call is
                // ignored.
                MFStartup(0x00020070, 0);
                int hr;

                // ─── Create SinkWriter ───
                hr = MFCreateAttributes(out var attrs, 2);
                if (hr < 0) { Logger.Log("SinkWriter", $"MFCreateAttributes failed: 0x{hr:X8}"); return false; }
                try
                {
                    // Both writer options are stored in the attribute store passed to
                    // MFCreateSinkWriterFromURL, so they must be set before the writer is created.
                    SetAttributeUINT32(attrs, MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS, 1);
                    SetAttributeUINT32(attrs, MF_SINK_WRITER_DISABLE_THROTTLING, 1);

                    // With no byte stream given, the writer opens the file at outputPath itself.
                    // _sinkWriter is zeroed on failure so that no later call treats the failed
                    // result as a live writer.
                    hr = MFCreateSinkWriterFromURL(outputPath, IntPtr.Zero, attrs, out _sinkWriter);
                    if (hr < 0) { Logger.Log("SinkWriter", $"MFCreateSinkWriterFromURL failed: 0x{hr:X8}"); _sinkWriter = IntPtr.Zero; return false; }
                }
                finally { Marshal.Release(attrs); }

                // ─── Video: OutputType → AddStream → SetInputMediaType ───
                var videoOutputType = CreateVideoOutputType(videoWidth, videoHeight, fps, videoBitrate);
                // From here on, every failure goes through Cleanup, which releases the writer
                // created above and resets the stream indices.
                if (videoOutputType == IntPtr.Zero)
                {
                    Cleanup();
                    return false;
                }
                // The encoded output type is added first. The input type set next tells the writer
                // which raw format it converts from.
                hr = AddStream(_sinkWriter, videoOutputType, out _videoStreamIndex);
                // Each media type is released right after its call, whether the call succeeded or
                // failed.
                Marshal.Release(videoOutputType);
                if (hr < 0) { Logger.Log("SinkWriter", $"AddStream(video) failed: 0x{hr:X8}"); Cleanup(); return false; }

                var videoInputType = CreateVideoInputType(videoWidth, videoHeight, fps, pixelFormat);
                if (videoInputType == IntPtr.Zero) { Cleanup(); return false; }
                hr = SetInputMediaType(_sinkWriter, _videoStreamIndex, videoInputType);
                Marshal.Release(videoInputType);
                if (hr < 0) { Logger.Log("SinkWriter", $"SetInputMediaType(video) failed: 0x{hr:X8}"); Cleanup(); return false; }

                // ─── Audio（AddStream must be before BeginWriting）───
                if (audioSampleRate > 0 && audioChannels > 0)
                {
                    // When audio was requested, a failure to create or attach either audio type
                    // fails the whole Start rather than recording video alone.
                    var audioOutputType = CreateAudioOutputType(audioSampleRate, audioChannels);
                    if (audioOutputType != IntPtr.Zero)
                    {
                        hr = AddStream(_sinkWriter, audioOutputType, out _audioStreamIndex);
                        Marshal.Release(audioOutputType);
                        if (hr < 0)
                        {
                            Logger.Log("SinkWriter", $"AddStream(audio) failed: 0x{hr:X8}; requested audio cannot be silently omitted");
                            Cleanup(); return false;
                        }

                        var audioInputType = CreateAudioInputType(audioSampleRate, audioBitsPerSample, audioChannels);
                        if (audioInputType != IntPtr.Zero)
                        {
                            hr = SetInputMediaType(_sinkWriter, _audioStreamIndex, audioInputType);
                            Marshal.Release(audioInputType);
                            if (hr < 0)
                            {
                                Logger.Log("SinkWriter", $"SetInputMediaType(audio) failed: 0x{hr:X8}; requested audio cannot be silently omitted");
                                Cleanup(); return false;
                            }
                        }
                        else
                        {
                            Cleanup(); return false;
                        }
                    }
                    else
                    {
                        Cleanup(); return false;
                    }
                }

                // Any nonzero HRESULT counts as failure here, which is stricter than the hr < 0
                // checks above.
                hr = BeginWriting(_sinkWriter);
                if (hr != 0) { Logger.Log("SinkWriter", $"BeginWriting failed: 0x{hr:X8}"); Cleanup(); return false; }

                // Session state is reset only after BeginWriting succeeds, so a failed Start
                // leaves the previous OwnerId and failure flag untouched.
                _isPaused = false;
                _totalPausedTicks = 0;
                OwnerId = (ulong)Interlocked.Increment(ref _nextOwnerId);
                _writeFailed = false;
                _outputPath = outputPath;
                _stopwatch.Restart();
                // The same instant becomes both the origin for capture timestamps and the earliest
                // accepted one, so frames stamped before Start are dropped.
                _startTimestamp = _minimumCaptureTimestamp = Stopwatch.GetTimestamp();
                _lastVideoTimestamp = -1;
                _writtenVideoFrames = 0;

                Logger.Log("SinkWriter", "★ Recording started: " + outputPath);
                Logger.Log("SinkWriter", $"  Video: {videoWidth}x{videoHeight} {pixelFormat}→{codec} @ {videoBitrate / 1_000_000.0:F1} Mbps");
                if (_audioStreamIndex >= 0)
                    Logger.Log("SinkWriter", $"  Audio: {audioSampleRate}Hz/{audioBitsPerSample}bit/{audioChannels}ch PCM→AAC");

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("SinkWriter", ex, "Start failed");
                Cleanup();
                return false;
            }
        }
    }

    /// <summary>Write video frame（protected by _writeLock）</summary>
    public void WriteVideoFrame(byte[] data, int length = -1, long captureTimestamp = 0)
    {
        lock (_writeLock)
        {
            // Returns silently when no session is open, when recording has stopped, or while
            // paused. Frames arriving during a pause are discarded, not queued.
            if (_sinkWriter == IntPtr.Zero || !_stopwatch.IsRunning || _isPaused) return;
            if (_videoStreamIndex < 0) return;

            try
            {
                // A negative length means the whole array is used.
                int actualLength = length >= 0 ? length : data.Length;
                // A captureTimestamp of zero means none was given, so the stopwatch is used
                // instead. A nonzero timestamp from before Start or the last Resume is dropped.
                if (captureTimestamp > 0 && captureTimestamp < _minimumCaptureTimestamp)
                    return;
                long ts = captureTimestamp > 0 ? CaptureTimestampHns(captureTimestamp) : GetCurrentTimestampHns();
                // Duplicate or out-of-order timestamps are dropped: a frame that maps to the same
                // 100-ns value as the previous one is skipped.
                if (ts < 0 || ts <= _lastVideoTimestamp)
                    return;
                // Each frame lasts one nominal frame period. At 30 fps, 10,000,000 / 30 gives
                // 333,333 hns.
                long duration = (long)(10_000_000.0 / (CurrentFpsEstimate > 0 ? CurrentFpsEstimate : 30.0));
                WriteSampleToStream(_videoStreamIndex, data, actualLength, ts, duration);
                _lastVideoTimestamp = ts;
                // Frames count only while no failure is flagged, so a frame written after a
                // failure cannot make Stop return the path.
                if (!_writeFailed)
                    _writtenVideoFrames++;
            }
            catch (Exception ex)
            {
                // The error is swallowed after the output is flagged as failed. The caller keeps
                // running, and Stop will withhold the path.
                _writeFailed = true;
                Logger.Log("SinkWriter", "WriteVideoFrame error: " + ex.Message);
            }
        }
    }

    /// <summary>Write Audio data（protected by _writeLock）</summary>
    public void WriteAudioData(byte[] pcmData, int length = -1, long captureTimestamp = 0)
    {
        lock (_writeLock)
        {
            if (_sinkWriter == IntPtr.Zero || !_stopwatch.IsRunning || _isPaused) return;
            if (_audioStreamIndex < 0) return;

            try
            {
                int actualLength = length >= 0 ? length : pcmData.Length;
                if (captureTimestamp > 0 && captureTimestamp < _minimumCaptureTimestamp)
                    return;
                long ts = captureTimestamp > 0 ? CaptureTimestampHns(captureTimestamp) : GetCurrentTimestampHns();
                // Unlike video, audio timestamps do not have to increase; only negative ones are
                // dropped.
                if (ts < 0) return;
                int bytesPerSampleAll = _audioBitsPerSample / 8;
                int totalBlockAlign = _audioChannels * bytesPerSampleAll;
                // Duration comes from the byte count. At 48,000 Hz, 16-bit, 2 channels the block
                // is 4 bytes, so 19,200 bytes are 4,800 frames, which is 0.1 s or 1,000,000 hns. A
                // zero block size gives a duration of zero.
                long duration = totalBlockAlign > 0
                    ? (long)((double)actualLength / (double)totalBlockAlign / _audioSampleRate * 10_000_000.0)
                    : 0;

                WriteSampleToStream(_audioStreamIndex, pcmData, actualLength, ts, duration);
            }
            catch (Exception ex)
            {
                _writeFailed = true;
                Logger.Log("SinkWriter", "WriteAudioData error: " + ex.Message);
            }
        }
    }

    public void Pause()
    {
        // Pause and Resume run without the write lock. _isPaused is volatile, so the write methods
        // see the change on their next call.
        if (!IsRecording || _isPaused) return;
        // Records when the pause began on the recording stopwatch, which keeps running during the
        // pause.
        _pauseStartTicks = _stopwatch.ElapsedTicks;
        _isPaused = true;
        Logger.Log("SinkWriter", "Paused");
    }

    public void Resume()
    {
        if (!IsRecording || !_isPaused) return;
        // Adds this pause's length to the total subtracted from every later timestamp. If paused
        // at 10 s and resumed at 15 s, the next stopwatch-stamped frame lands near 10 s.
        _totalPausedTicks += _stopwatch.ElapsedTicks - _pauseStartTicks;
        // Capture timestamps from before this instant belong to the pause, and the write methods
        // drop them.
        _minimumCaptureTimestamp = Stopwatch.GetTimestamp();
        _isPaused = false;
        Logger.Log("SinkWriter", "Resumed");
    }

    /// <summary>Stop recording and perform Finalize. This is the only success-return path.</summary>
    public string? Stop()
    {
        lock (_writeLock)
        {
            // Returns null when nothing is open, including after a failed Start.
            if (_sinkWriter == IntPtr.Zero) return null;

            // Stopping the stopwatch first keeps Elapsed fixed for the log line below, before
            // Cleanup resets it.
            _stopwatch.Stop();
            string? path = null;

            try
            {
                // Any nonzero finalize result is treated as failure, and the path is withheld.
                int hr = FinalizeSinkWriter(_sinkWriter);
                if (hr != 0)
                {
                    Logger.Log("SinkWriter", $"Finalize failed: 0x{hr:X8}; original material retained");
                }
                else
                {
                    // The path is returned only when finalizing succeeded, no write failed, and at
                    // least one video frame was counted. Otherwise the result is null.
                    path = (_writeFailed || _writtenVideoFrames == 0) ? null : _outputPath;
                    Logger.Log("SinkWriter", !_writeFailed && _writtenVideoFrames > 0
                        ? $"★ Recording finalized ({_stopwatch.Elapsed.TotalSeconds:F1}s)"
                        : "Finalize returned S_OK without valid video samples or after a write failure; original material retained");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SinkWriter", ex, "Finalize error");
            }

            // Cleanup runs on every path, including when finalize throws, so the writer pointer is
            // always released.
            Cleanup();
            _outputPath = null;
            return path;
        }
    }

    /// <summary>Create video output type</summary>
    private nint CreateVideoOutputType(int width, int height, double fps, uint bitrate)
    {
        if (MFCreateMediaType(out var mt) < 0) return IntPtr.Zero;

        SetGuid(mt, MF_MT_MAJOR_TYPE, MFMediaType_Video);
        // Any codec other than HEVC is encoded as H.264.
        Guid codecGuid = _codec == SelvoNor.Models.VideoCodec.HEVC ? MFVideoFormat_HEVC : MFVideoFormat_H264;
        SetGuid(mt, MF_MT_SUBTYPE, codecGuid);
        SetUINT32(mt, MF_MT_AVG_BITRATE, bitrate);
        SetUINT32(mt, MF_MT_INTERLACE_MODE, 2); // Progressive
        SetUINT64(mt, MF_MT_FRAME_SIZE, Pack2x32((uint)width, (uint)height));
        // The frame rate is stored as a rounded numerator over 1, so 29.97 becomes 30/1.
        SetUINT64(mt, MF_MT_FRAME_RATE, Pack2x32((uint)Math.Round(fps), 1));
        SetUINT64(mt, MF_MT_PIXEL_ASPECT_RATIO, Pack2x32(1, 1));

        return mt;
    }

    /// <summary>Create Video input type（NV12 / YUY2 / RGB32）</summary>
    private nint CreateVideoInputType(int width, int height, double fps, string pixelFormat)
    {
        if (MFCreateMediaType(out var mt) < 0) return IntPtr.Zero;

        // Names are matched case-insensitively. YUYV is treated as YUY2, and unknown names fall
        // back to YUY2.
        var subtype = pixelFormat.ToUpperInvariant() switch
        {
            "YUY2" or "YUYV" => MFVideoFormat_YUY2,
            "NV12" => MFVideoFormat_NV12,
            "RGB32" => MFVideoFormat_RGB32,
            _ => MFVideoFormat_YUY2,
        };

        SetGuid(mt, MF_MT_MAJOR_TYPE, MFMediaType_Video);
        SetGuid(mt, MF_MT_SUBTYPE, subtype);
        // Only RGB32 gets an explicit stride of four bytes per pixel; for example, a width of 1920
        // gives 7,680. Checked arithmetic throws on overflow instead of wrapping.
        if (pixelFormat.Equals("RGB32", StringComparison.OrdinalIgnoreCase))
            SetUINT32(mt, MF_MT_DEFAULT_STRIDE, checked((uint)width * 4u));
        SetUINT32(mt, MF_MT_INTERLACE_MODE, 2);
        SetUINT64(mt, MF_MT_FRAME_SIZE, Pack2x32((uint)width, (uint)height));
        SetUINT64(mt, MF_MT_FRAME_RATE, Pack2x32((uint)Math.Round(fps), 1));
        SetUINT64(mt, MF_MT_PIXEL_ASPECT_RATIO, Pack2x32(1, 1));

        return mt;
    }

    /// <summary>Create Audio output type（AAC）</summary>
    private nint CreateAudioOutputType(int sampleRate, int channels)
    {
        if (MFCreateMediaType(out var mt) < 0) return IntPtr.Zero;

        SetGuid(mt, MF_MT_MAJOR_TYPE, MFMediaType_Audio);
        SetGuid(mt, MF_MT_SUBTYPE, MFAudioFormat_AAC);
        SetUINT32(mt, MF_MT_AUDIO_SAMPLES_PER_SECOND, (uint)sampleRate);
        SetUINT32(mt, MF_MT_AUDIO_NUM_CHANNELS, (uint)channels);
        // The AAC output declares 16 bits per sample regardless of the input bit depth.
        SetUINT32(mt, MF_MT_AUDIO_BITS_PER_SAMPLE, 16);
        SetUINT32(mt, MF_MT_AUDIO_AVG_BYTES_PER_SECOND, 20000); // AAC 160kbps

        return mt;
    }

    /// <summary>Create Audio input type（PCM）</summary>
    private nint CreateAudioInputType(int sampleRate, int bitsPerSample, int channels)
    {
        if (MFCreateMediaType(out var mt) < 0) return IntPtr.Zero;

        // Block alignment is the number of bytes per frame across all channels. For example, 2
        // channels of 32-bit float give 8, which at 48,000 Hz is 384,000 bytes per second.
        int blockAlign = channels * (bitsPerSample / 8);
        int avgBytesPerSec = sampleRate * blockAlign;

        SetGuid(mt, MF_MT_MAJOR_TYPE, MFMediaType_Audio);
        SetGuid(mt, MF_MT_SUBTYPE, _audioIeeeFloat ? MFAudioFormat_Float : MFAudioFormat_PCM);
        SetUINT32(mt, MF_MT_AUDIO_SAMPLES_PER_SECOND, (uint)sampleRate);
        SetUINT32(mt, MF_MT_AUDIO_NUM_CHANNELS, (uint)channels);
        SetUINT32(mt, MF_MT_AUDIO_BITS_PER_SAMPLE, (uint)bitsPerSample);
        SetUINT32(mt, MF_MT_AUDIO_BLOCK_ALIGNMENT, (uint)blockAlign);
        SetUINT32(mt, MF_MT_AUDIO_AVG_BYTES_PER_SECOND, (uint)avgBytesPerSec);

        return mt;
    }

    /// <summary>Set UINT32 attribute（wrapper）</summary>
    private static void SetAttributeUINT32(nint attrs, Guid key, uint value)
    {
        SetUINT32(attrs, key, value);
    }

    private long GetCurrentTimestampHns()
    {
        // Stopwatch time minus paused time, converted to 100-ns units. With a frequency of
        // 1,000,000 and 2,500,000 net ticks, the result is 25,000,000 (2.5 s).
        long elapsed = _stopwatch.ElapsedTicks - _totalPausedTicks;
        return elapsed * 10_000_000L / Stopwatch.Frequency;
    }
    /// <summary>
    /// Maps a raw Stopwatch.GetTimestamp value onto the same timeline: ticks since Start, minus
    /// paused ticks, scaled in double precision. A timestamp from before Start gives a negative
    /// value, which the callers drop.
    /// </summary>
    private long CaptureTimestampHns(long timestamp) => (long)((timestamp - _startTimestamp - _totalPausedTicks) * (10_000_000.0 / Stopwatch.Frequency));

    /// <summary>
    /// Lets other components flag the output as failed under the lock, so Stop will not return the
    /// path.
    /// </summary>
    internal void MarkOutputFailure() { lock (_writeLock) _writeFailed = true; }
    internal void WriteBgraFrame(byte[] pixels, int length, int width, int height, long timestamp)
    {
        lock (_writeLock)
        {
            // This check leaves out the stopwatch test, but WriteVideoFrame, called below, still
            // applies it.
            if (_sinkWriter == IntPtr.Zero || _isPaused) return;
            try
            {
                // A 1280x720 frame must be exactly 3,686,400 bytes. Checked multiplication turns
                // an overflowing size into an exception instead of a wrapped value.
                if (length != checked(width * height * 4)) throw new ArgumentException("Invalid output frame length");
                if (width != _videoWidth || height != _videoHeight)
                {
                    // Created only when the incoming size differs from the recording size, then
                    // kept for later frames. It stays null while the sizes match.
                    _resizeBuffer ??= new byte[checked(_videoWidth * _videoHeight * 4)];
                }
                var buffer = SoftwareOutputFramePolicy.Resize(pixels, width, height, _videoWidth, _videoHeight, _resizeBuffer);
                // The lock is already held, and this reentrant call applies the usual pause,
                // start-time and ordering checks. WriteVideoFrame swallows its own errors, so only
                // validation and resize exceptions reach the catch below, which flags the failure
                // and rethrows.
                WriteVideoFrame(buffer, checked(_videoWidth * _videoHeight * 4), timestamp);
            }
            catch { _writeFailed = true; throw; }
        }
    }

    /// <summary>
    /// Falls back to 30 when no positive rate is stored.
    /// </summary>
    private double CurrentFpsEstimate => _fps > 0 ? _fps : 30;

    /// <summary>
    /// Packs two 32-bit values into one 64-bit attribute with the first value high. For example,
    /// 1920 and 1080 give (1920 &lt;&lt; 32) | 1080.
    /// </summary>
    private static ulong Pack2x32(uint hi, uint lo) => ((ulong)hi << 32) | lo;

    private void Cleanup()
    {
        // Release exceptions are swallowed, so cleanup always reaches the field resets.
        if (_sinkWriter != IntPtr.Zero)
        {
            try { Marshal.Release(_sinkWriter); } catch { }
            _sinkWriter = IntPtr.Zero;
        }
        // Resetting the indices and the stopwatch makes every write method, and IsRecording, treat
        // the instance as idle.
        _videoStreamIndex = -1;
        _audioStreamIndex = -1;
        _stopwatch.Reset();
    }

    public void Dispose()
    {
        // The disposed flag is set outside the lock, so a second call returns at once.
        if (_disposed) return;
        _disposed = true;
        lock (_writeLock)
        {
            if (_sinkWriter != IntPtr.Zero)
            {
                // An open session is finalized with its result ignored, so disposing during a
                // recording still closes the file, but no path is reported.
                try { FinalizeSinkWriter(_sinkWriter); } catch { }
                Cleanup();
            }
        }
    }
}
