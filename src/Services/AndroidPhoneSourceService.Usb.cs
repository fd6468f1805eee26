using System.Buffers.Binary;
using System.Net.Sockets;
using Concentus;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// The USB session's readers: the scrcpy video socket (stream metadata, session packets that
/// resize the video, configuration and frames, and the first decoded frame as evidence) and the
/// audio socket (raw or Opus PCM, started on audible sound, with its cadence and silence checks).
/// The four readers stand as they are in AndroidPhoneSourceService.LinkReader.cs (left out: its Link read
/// path runs on the Link protocol's other generation); the members above them are written from
/// their uses.
/// </summary>
public sealed partial class AndroidPhoneSourceService
{
    // The scrcpy server's packet header flags: a session packet (a new video size, no payload),
    // codec configuration, key frame; the bits below them hold the presentation timestamp.
    private const ulong ScrcpySessionFlag = 1UL << 63;
    private const ulong ScrcpyConfigFlag = 1UL << 62;
    private const ulong ScrcpyKeyFrameFlag = 1UL << 61;
    private const string UsbInitialVideoOwnerOperationName = "USB phone initial owner transition";
    private static readonly TimeSpan UsbAudioCadenceTolerance = TimeSpan.FromMilliseconds(500);

    /// <summary>How long USB audio may stay silent after the sink started before it is suspended.</summary>
    private readonly TimeSpan _usbAudioSilenceTimeout = TimeSpan.FromSeconds(5);
    private readonly AudioLevelMeter _audioLevelMeter = new();
    private long _usbFrameObservationRevision;
    private UsbDecodedFrameEvidence? _decodedUsbFrame;

    /// <summary>A decoded frame seen by the observer of one session at one observation revision.</summary>
    private sealed partial record UsbDecodedFrameEvidence(CancellationTokenSource Session, long ObservationRevision);

    /// <summary>Test hook: awaited after each USB video packet is read, before it is dispatched.</summary>
    internal Func<Task>? UsbVideoPacketDispatchBarrierForTesting { get; init; }

    /// <summary>True once the current session's latest video (re)start decoded a frame.</summary>
    public bool HasDecodedUsbFrame =>
        Volatile.Read(ref _decodedUsbFrame) is { } evidence
        && ReferenceEquals(evidence.Session, Volatile.Read(ref _sessionCts))
        && evidence.ObservationRevision == Volatile.Read(ref _usbFrameObservationRevision);

    /// <summary>Runs the action under the lifecycle lock only while the session is still the current one.</summary>
    private async Task<bool> TryRunForCurrentSessionAsync(CancellationTokenSource session, Action action)
    {
        await _lifecycleLock.WaitAsync().ConfigureAwait(false);
        try
        {
            if (!ReferenceEquals(_sessionCts, session) || session.IsCancellationRequested) return false;
            action();
            return true;
        }
        finally { _lifecycleLock.Release(); }
    }

    /// <summary>
    /// Publishes a state (and detail) for a session still current; a null label keeps the one
    /// shown, and a state shown already keeps its detail unless a new one is given (so a frame's
    /// Streaming does not clear an audio note).
    /// </summary>
    private bool PublishForSession(CancellationTokenSource session, AndroidPhoneSourceState state, string? deviceLabel, string? detail = null) =>
        UpdateStatusForSession(session, s => s with
        {
            State = state,
            DeviceLabel = deviceLabel ?? s.DeviceLabel,
            Detail = s.State == state && detail is null ? s.Detail : detail
        });

    private bool SetAudioStateForSession(CancellationTokenSource session, AndroidPhoneAudioState state, string? detail) =>
        UpdateStatusForSession(session, s => s with { AudioState = state, Detail = detail });

    /// <summary>
    /// Hands the video sink to this session at a (new) size; false once the session is no longer
    /// the current one, so its reader stops without an error.
    /// </summary>
    private async Task<bool> StartUsbVideoOwnerAsync(CancellationTokenSource session, int width, int height, double fps, string operationName)
    {
        if (!ReferenceEquals(Volatile.Read(ref _sessionCts), session) || session.IsCancellationRequested)
        {
            Logger.Log("AndroidPhoneSource", operationName + " skipped: the session was replaced");
            return false;
        }
        _videoSize = (width, height);
        await _videoSink.StartAsync(width, height, fps, session.Token).ConfigureAwait(false);
        return ReferenceEquals(Volatile.Read(ref _sessionCts), session);
    }

    /// <summary>A video packet must be H.264 Annex B: it starts with a 00 00 01 or 00 00 00 01 start code.</summary>
    private static void ValidateAnnexB(ReadOnlySpan<byte> payload)
    {
        if (!payload.StartsWith((ReadOnlySpan<byte>)[0, 0, 1]) && !payload.StartsWith((ReadOnlySpan<byte>)[0, 0, 0, 1]))
            throw new InvalidDataException("The USB video packet is not H.264 Annex B.");
    }

    /// <summary>
    /// A packet keeps its normal spacing when its timestamp moves forward and it arrives within
    /// the tolerance of the media time since the previous packet; the first packet always does.
    /// </summary>
    private static bool IsHealthyUsbAudioCadence(DateTime? previousArrival, DateTime arrival, long? previousPresentationTimestampUs, long presentationTimestampUs)
    {
        if (previousArrival is not { } lastArrival || previousPresentationTimestampUs is not { } lastTimestamp) return true;
        if (presentationTimestampUs < lastTimestamp) return false;
        var mediaGap = TimeSpan.FromMicroseconds(presentationTimestampUs - lastTimestamp);
        return (arrival - lastArrival - mediaGap).Duration() <= UsbAudioCadenceTolerance;
    }

    /// <summary>True when any 16-bit sample rises above -60 dBFS (32 of 32768).</summary>
    private static bool ContainsAudiblePcm(byte[] pcm)
    {
        for (var i = 0; i + 1 < pcm.Length; i += 2)
            if (Math.Abs((int)BinaryPrimitives.ReadInt16LittleEndian(pcm.AsSpan(i, 2))) > 32) return true;
        return false;
    }

    private bool IsAudioSinkStarted()
    {
        lock (_audioStateLock) return _audioSinkStarted;
    }

    private bool CanPushAudio() => _audioSink is not null && _audioEnabled && IsAudioSinkStarted();

    /// <summary>
    /// Logs the phone audio's peak level once per window, so a silent or clipping source shows in
    /// the log without a line per packet.
    /// </summary>
    private sealed class AudioLevelMeter
    {
        private const double WindowSeconds = 10;
        private int _channels = 2;
        private double _windowStartedAt = double.NaN;
        private int _peak;

        internal void Reset(int sampleRate, int channels)
        {
            _channels = channels;
            _windowStartedAt = double.NaN;
            _peak = 0;
        }

        internal IReadOnlyList<string> Observe(byte[] pcm, double nowSeconds)
        {
            if (double.IsNaN(_windowStartedAt)) _windowStartedAt = nowSeconds;
            for (var i = 0; i + 1 < pcm.Length; i += 2)
                _peak = Math.Max(_peak, Math.Abs((int)BinaryPrimitives.ReadInt16LittleEndian(pcm.AsSpan(i, 2))));
            if (nowSeconds - _windowStartedAt < WindowSeconds) return [];
            var peakDbfs = _peak == 0 ? double.NegativeInfinity : 20 * Math.Log10(_peak / 32768.0);
            var message = $"Phone audio level: peak={peakDbfs:0.0}dBFS channels={_channels}";
            _windowStartedAt = nowSeconds;
            _peak = 0;
            return [message];
        }
    }

    async Task ReadScrcpyVideoAsync(NetworkStream stream, string deviceLabel, double targetFps, CancellationTokenSource session)
    {
        var cancellationToken = session.Token;
        var codecMeta = new byte[16];
        await stream.ReadExactlyAsync(codecMeta, cancellationToken);
        var codec = System.Text.Encoding.ASCII.GetString(codecMeta, 0, 4);
        // The metadata holds a 4-byte codec name and big-endian width and height at offsets 8
        // and 12. checked rejects values above int.MaxValue instead of letting them wrap
        // negative.
        var width = checked((int)BinaryPrimitives.ReadUInt32BigEndian(codecMeta.AsSpan(8, 4)));
        var height = checked((int)BinaryPrimitives.ReadUInt32BigEndian(codecMeta.AsSpan(12, 4)));
        if (codec != "h264" || width <= 0 || height <= 0)
        {
            throw new InvalidDataException($"Unsupported scrcpy stream {codec} {width}x{height}.");
        }
        // False means the session lost ownership of video, so the reader stops without an
        // error.
        if (!await StartUsbVideoOwnerAsync(session, width, height, targetFps, UsbInitialVideoOwnerOperationName))
        {
            return;
        }
        cancellationToken.ThrowIfCancellationRequested();
        PublishForSession(session, AndroidPhoneSourceState.WaitingForVideo, deviceLabel);

        var header = new byte[12];
        bool frameObservationStarted = false;
        long frameObservationRevision = Interlocked.Increment(ref _usbFrameObservationRevision);
        Volatile.Write(ref _decodedUsbFrame, null);
        while (true)
        {
            await stream.ReadExactlyAsync(header, cancellationToken);
            var ptsAndFlags = BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(0, 8));
            // A session packet carries a new size in bytes 4 to 11 of the header and has no
            // payload. The video owner is restarted and frame observation is rearmed for the
            // new size.
            if ((ptsAndFlags & ScrcpySessionFlag) != 0)
            {
                width = checked((int)BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(4, 4)));
                height = checked((int)BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(8, 4)));
                if (width <= 0 || height <= 0)
                {
                    throw new InvalidDataException($"Invalid scrcpy session size {width}x{height}.");
                }
                frameObservationRevision = Interlocked.Increment(ref _usbFrameObservationRevision);
                Volatile.Write(ref _decodedUsbFrame, null);
                if (!await StartUsbVideoOwnerAsync(
                        session,
                        width,
                        height,
                        targetFps,
                        "USB phone size-change owner transition"))
                {
                    return;
                }
                cancellationToken.ThrowIfCancellationRequested();
                frameObservationStarted = false;
                PublishForSession(session, AndroidPhoneSourceState.WaitingForVideo, deviceLabel);
                continue;
            }
            var length = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(8, 4));
            // Zero-length and oversized packets are rejected before allocating, which caps
            // each allocation at 16 MiB.
            if (length is 0 or > 16 * 1024 * 1024)
                throw new InvalidDataException("Invalid scrcpy video packet length.");
            var payload = new byte[(int)length];
            await stream.ReadExactlyAsync(payload, cancellationToken);
            var dispatchBarrier = UsbVideoPacketDispatchBarrierForTesting;
            if (dispatchBarrier is not null)
            {
                await dispatchBarrier();
            }
            cancellationToken.ThrowIfCancellationRequested();
            ValidateAnnexB(payload);
            // A config packet only updates the decoder configuration and does not start frame
            // observation.
            if ((ptsAndFlags & ScrcpyConfigFlag) != 0)
            {
                _videoSink.SetConfiguration(payload);
                cancellationToken.ThrowIfCancellationRequested();
                continue;
            }
            if (!frameObservationStarted)
            {
                frameObservationStarted = true;
                ObserveUsbDecodedFrameAsync(session, frameObservationRevision);
            }
            // The flag bits are masked off, leaving the presentation timestamp. The key-frame
            // bit is passed separately.
            _videoSink.PushAccessUnit(payload, checked((long)(ptsAndFlags & ~(ScrcpySessionFlag | ScrcpyConfigFlag | ScrcpyKeyFrameFlag))), (ptsAndFlags & ScrcpyKeyFrameFlag) != 0);
            cancellationToken.ThrowIfCancellationRequested();
            PublishForSession(session, AndroidPhoneSourceState.Streaming, deviceLabel);
        }
    }

    async Task ObserveUsbDecodedFrameAsync(CancellationTokenSource session, long observationRevision)
    {
        try
        {
            if (!await _videoSink.WaitForDecodedFrameAsync(session.Token))
            {
                return;
            }
            await TryRunForCurrentSessionAsync(session, () =>
            {
                if (Volatile.Read(ref _usbFrameObservationRevision) == observationRevision)
                {
                    Volatile.Write(
                        ref _decodedUsbFrame,
                        new UsbDecodedFrameEvidence(session, observationRevision));
                }
            });
            if (ReferenceEquals(Volatile.Read(ref _sessionCts), session)
                && observationRevision == Volatile.Read(ref _usbFrameObservationRevision)
                && HasDecodedUsbFrame)
            {
                UsbFrameEvidenceChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            Logger.Log("AndroidPhoneSource", "USB frame confirmation unavailable (" + exception.GetType().Name + ")");
        }
    }

    async Task ReadScrcpyAudioAsync(NetworkStream stream, string serial, CancellationTokenSource session)
    {
        var cancellationToken = session.Token;
        var codecMeta = new byte[4];
        await stream.ReadExactlyAsync(codecMeta, cancellationToken);
        // A codec id of 0 means no audio stream. This is reported as unavailable and is not an
        // error.
        var codec = BinaryPrimitives.ReadUInt32BigEndian(codecMeta);
        if (codec == 0)
        {
            SetAudioStateForSession(session, AndroidPhoneAudioState.Unavailable, "System audio is unavailable or protected by the source app.");
            return;
        }
        if (codec is not 0x72617700 and not ScrcpyOpusAudioCodecId)
        {
            throw new InvalidDataException($"Unsupported USB audio codec 0x{codec:x8}.");
        }

        Logger.Log(
            "AndroidPhoneSource",
            $"USB audio stream ready: device={serial} codec={(codec == ScrcpyOpusAudioCodecId ? "opus" : "raw")} format=48000Hz/16-bit/2ch");
        bool audibleAudioSeen = false;
        bool firstPacketLogged = false;
        var silenceDeadline = DateTime.UtcNow.Add(_usbAudioSilenceTimeout);
        DateTime? previousArrival = null;
        long? previousPresentationTimestampUs = null;
        var opusDecoder = codec == ScrcpyOpusAudioCodecId
            ? OpusCodecFactory.CreateDecoder(48_000, 2)
            : null;
        // The buffer holds 5,760 samples per channel across 2 channels, which is 120 ms at 48
        // kHz, the largest Opus frame.
        var opusPcm = opusDecoder is null ? null : new short[5_760 * 2];
        await ConfigureAudioAsync((48_000, 16, 2), cancellationToken);
        _audioLevelMeter.Reset(48_000, 2);
        cancellationToken.ThrowIfCancellationRequested();
        var header = new byte[12];
        while (true)
        {
            await stream.ReadExactlyAsync(header, cancellationToken);
            var ptsAndFlags = BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(0, 8));
            var length = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(8, 4));
            var presentationTimestampUs = checked((long)(ptsAndFlags & ~(ScrcpySessionFlag | ScrcpyConfigFlag | ScrcpyKeyFrameFlag)));
            var arrival = DateTime.UtcNow;
            // Cadence is measured before the length checks, so even empty packets advance the
            // previous arrival and timestamp.
            var hasHealthyCadence = IsHealthyUsbAudioCadence(
                previousArrival,
                arrival,
                previousPresentationTimestampUs,
                presentationTimestampUs);
            previousArrival = arrival;
            previousPresentationTimestampUs = presentationTimestampUs;
            if (length > 1_048_576)
            {
                throw new InvalidDataException("Invalid scrcpy audio packet length.");
            }
            // An empty packet still updates the cadence baseline but carries no audio to push.
            if (length == 0)
            {
                continue;
            }
            var payload = new byte[(int)length];
            await stream.ReadExactlyAsync(payload, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            if (!hasHealthyCadence)
            {
                // A packet that arrives out of its normal spacing does not start or
                // refresh phone audio.
                continue;
            }

            var pcm = payload;
            if (opusDecoder is not null && opusPcm is not null)
            {
                var count = opusDecoder.Decode(payload, opusPcm, 5_760, false);
                if (count <= 0)
                {
                    continue;
                }
                // Each sample is 2 bytes over 2 channels. For example, 960 samples gives 3,840
                // bytes.
                var decoded = new byte[count * 2 * 2];
                Buffer.BlockCopy(opusPcm, 0, decoded, 0, decoded.Length);
                pcm = decoded;
            }

            if (!firstPacketLogged)
            {
                firstPacketLogged = true;
                Logger.Log("AndroidPhoneSource", $"USB audio first packet: device={serial} bytes={pcm.Length}");
            }
            foreach (var message in _audioLevelMeter.Observe(pcm, MonotonicSeconds()))
            {
                Logger.Log("AndroidPhoneSource", $"{message} transport=usb device={serial}");
            }
            var audible = ContainsAudiblePcm(pcm);
            if (audible)
            {
                // The sink is started only on audible PCM, so silence alone never opens audio
                // output.
                await EnsureAudioSinkStartedAsync(cancellationToken);
            }
            cancellationToken.ThrowIfCancellationRequested();
            if (CanPushAudio())
            {
                _audioSink.PushPcm(pcm, presentationTimestampUs);
            }
            cancellationToken.ThrowIfCancellationRequested();
            if (audible && IsAudioEnabled)
            {
                if (!audibleAudioSeen)
                {
                    Logger.Log("AndroidPhoneSource", $"USB audio became audible: device={serial}");
                }
                audibleAudioSeen = true;
                SetAudioStateForSession(session, AndroidPhoneAudioState.Receiving, null);
            }
            else if (!audibleAudioSeen && IsAudioSinkStarted() && DateTime.UtcNow >= silenceDeadline)
            {
                await SuspendAudioSinkAsync(cancellationToken);
                Logger.Log("AndroidPhoneSource", $"USB audio stayed silent: device={serial}");
                SetAudioStateForSession(session, AndroidPhoneAudioState.Unavailable, "USB system audio stayed silent; video and controls remain active.");
            }
        }
    }

    /// <summary>
    /// Audio failures are contained here. Cancellation ends quietly, and any other error marks
    /// audio unavailable without stopping the video.
    /// </summary>
    async Task ReadScrcpyAudioSafelyAsync(NetworkStream stream, string serial, CancellationTokenSource session)
    {
        var cancellationToken = session.Token;
        try
        {
            await ReadScrcpyAudioAsync(stream, serial, session);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
        }
        catch when (cancellationToken.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            await SuspendAudioSinkAsync(cancellationToken);
            SetAudioStateForSession(session, AndroidPhoneAudioState.Unavailable, "USB system audio is unavailable; video and controls remain active. " + exception.Message);
        }
    }
}
