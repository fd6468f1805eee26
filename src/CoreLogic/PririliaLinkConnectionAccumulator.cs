/*
 * Tracks one link connection's state and turns raw transport events into immutable snapshots.
 * Connect starts the clocks and counters and copies the peer's hello metadata. RecordMediaPacket
 * adds bytes and frames into the current window. Sample turns that window into per-second rates
 * and starts a new window, while Current repeats the last rates without resetting anything. Pings
 * and pongs go through a round-trip helper that allows one outstanding ping at a time.
 * Activity-expiry checks only apply once a heartbeat interval is known. All times are
 * caller-supplied seconds from one clock.
 */
using System;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Canonical native connection metrics. Platform shells provide only the transport
    /// delta, stable codec/resolution metadata, and a monotonic clock.
    /// </summary>
    public sealed record PririliaLinkConnectionSnapshot
    {
        public bool Connected { get; init; }
        public double DurationSeconds { get; init; }
        public double? ReceiveBytesPerSecond { get; init; }
        public double? IngressFps { get; init; }
        public double? DecodedFps { get; init; }
        public double? VideoFrameAgeSeconds { get; init; }
        public double? RoundTripMilliseconds { get; init; }
        public double? EndToEndLatencyMilliseconds { get; init; }
        public double? PacketLossPercent { get; init; }

        public PririliaLinkConnectionTransport Transport { get; init; }
        public string PeerEndpoint { get; init; } = "";
        public string PeerPlatform { get; init; } = "unknown";
        public string VideoCodec { get; init; } = "";
        public int VideoWidth { get; init; }
        public int VideoHeight { get; init; }
        public double VideoFps { get; init; }
        public bool AudioAvailable { get; init; }
        public string AudioCodec { get; init; } = "";
        public int? AudioSampleRate { get; init; }
        public int? AudioBitsPerSample { get; init; }
        public int? AudioChannels { get; init; }
        public long ConnectionGeneration { get; init; }
        public PririliaLinkProtocolVersion ProtocolVersion { get; init; } = PririliaLinkProtocolVersion.LegacyV1;
        public PririliaLinkSecurityMode SecurityMode { get; init; }
        public PririliaLinkSessionStage Stage { get; init; }
    }

    /// <summary>
    /// Holds at most one outstanding ping, and keeps its last round-trip result only while that
    /// result is recent.
    /// </summary>
    internal sealed class PririliaLinkRoundTripMeasurement
    {
        private double? _pendingAt;
        private double? _measuredAt;
        private double? _milliseconds;

        internal bool Begin(double nowSeconds)
        {
            // A ping still awaiting its pong blocks a new one, so TryBeginPing then fails and
            // keeps its schedule unchanged.
            if (_pendingAt != null) return false;
            _pendingAt = nowSeconds;
            return true;
        }

        internal void ReceivePong(double nowSeconds)
        {
            // A pong with no pending ping, or one stamped before the send time, is ignored and
            // leaves any pending ping open.
            if (_pendingAt is not { } sentAt || nowSeconds < sentAt) return;
            _milliseconds = (nowSeconds - sentAt) * 1000.0;
            _measuredAt = nowSeconds;
            _pendingAt = null;
        }

        /// <summary>
        /// The result is reported for six seconds after it was measured. For example, a result
        /// measured at 10.0 is returned at 16.0 but is null at 16.1 or at any earlier clock
        /// reading.
        /// </summary>
        internal double? Value(double nowSeconds) =>
            _measuredAt is { } measuredAt && nowSeconds >= measuredAt && nowSeconds - measuredAt <= 6.0
                ? _milliseconds
                : null;
    }

    internal sealed class PririliaLinkConnectionAccumulator
    {
        private long _generation;
        private string _peerEndpoint;
        private PririliaLinkProtocolVersion _protocolVersion;
        private PririliaLinkSecurityMode _securityMode;
        private readonly PririliaLinkRoundTripMeasurement _roundTrip = new();
        private bool _connected;
        private double _startedAt;
        /// <summary>
        /// Start of the current rate window; Sample divides the counters by the time since this
        /// point.
        /// </summary>
        private double _windowAt;
        private double _nextPingAt;
        private long _mediaBytes;
        private int _videoFrames;
        /// <summary>
        /// Rates from the last Sample, reused by Current between samples.
        /// </summary>
        private double? _lastReceiveBytesPerSecond;
        private double? _lastIngressFps;
        private double? _lastVideoAt;
        private string _peerPlatform = "unknown";
        private string _videoCodec = "";
        private int _videoWidth;
        private int _videoHeight;
        private double _videoFps;
        private bool _audioAvailable;
        private string _audioCodec = "";
        private int? _audioSampleRate;
        private int? _audioBitsPerSample;
        private int? _audioChannels;
        /// <summary>
        /// While null, no pings are sent and validated activity is neither recorded nor expired.
        /// </summary>
        private int? _heartbeatIntervalSeconds;
        private double? _lastValidatedActivityAt;
        private PririliaLinkSessionStage _stage = PririliaLinkSessionStage.AwaitingMedia;

        public PririliaLinkConnectionAccumulator(
            long generation,
            string peerEndpoint,
            PririliaLinkProtocolVersion protocolVersion = PririliaLinkProtocolVersion.LegacyV1,
            PririliaLinkSecurityMode securityMode = PririliaLinkSecurityMode.PairingOnly)
        {
            _generation = generation;
            _peerEndpoint = peerEndpoint;
            _protocolVersion = protocolVersion;
            _securityMode = securityMode;
        }

        internal PririliaLinkConnectionSnapshot InitialSnapshot => BuildSnapshot();

        internal PririliaLinkConnectionSnapshot Connect(PririliaLinkServerHello hello, double nowSeconds)
        {
            // Counters and clocks reset only on the first hello. A repeated hello while connected
            // just refreshes the metadata and keeps the duration and the current window.
            if (!_connected)
            {
                _connected = true;
                // Setting the next ping time to now makes the first ping due at once.
                _startedAt = _windowAt = _nextPingAt = nowSeconds;
                _mediaBytes = 0;
                _videoFrames = 0;
                _lastReceiveBytesPerSecond = _lastIngressFps = _lastVideoAt = null;
            }
            _peerPlatform = hello.Platform;
            _videoCodec = hello.Codec;
            _videoWidth = hello.Width;
            _videoHeight = hello.Height;
            _videoFps = hello.Fps;
            _audioAvailable = hello.AudioAvailable;
            // A hello without an interval keeps any interval set earlier.
            if (hello.HeartbeatIntervalSeconds is { } heartbeatIntervalSeconds)
            {
                _heartbeatIntervalSeconds = heartbeatIntervalSeconds;
            }
            // This runs after the interval is stored, so a hello that brings the first interval
            // also records the first activity time.
            RecordValidatedActivity(nowSeconds);
            return Current(nowSeconds);
        }

        internal void RecordMediaPacket(int payloadLength, bool videoFrame, double nowSeconds)
        {
            if (!_connected) return;
            // Each packet counts as its payload plus 24 bytes, so a 1000-byte payload adds 1024.
            // The checked sum throws OverflowException instead of wrapping.
            _mediaBytes = checked(_mediaBytes + 24L + payloadLength);
            RecordValidatedActivity(nowSeconds);
            // Packets that are not video frames still add bytes and count as activity.
            if (!videoFrame) return;
            _videoFrames++;
            _lastVideoAt = nowSeconds;
        }

        internal PririliaLinkConnectionSnapshot MarkDecodedFrame(double nowSeconds)
        {
            // Outside a connection the stage is left alone, so a closed session stays Closed.
            if (_connected) _stage = PririliaLinkSessionStage.Streaming;
            return Current(nowSeconds);
        }

        /// <summary>
        /// Audio settings are stored whether or not the link is connected, and Disconnected does
        /// not clear them.
        /// </summary>
        internal void SetAudioConfiguration(PririliaLinkAudioConfiguration configuration)
        {
            _audioCodec = configuration.Codec;
            _audioSampleRate = configuration.SampleRate;
            _audioBitsPerSample = configuration.BitsPerSample;
            _audioChannels = configuration.Channels;
        }

        internal bool TryBeginPing(double nowSeconds)
        {
            // The round-trip Begin check comes last, so a ping is marked pending only when every
            // other condition passes.
            if (!_connected ||
                _heartbeatIntervalSeconds is not { } interval ||
                nowSeconds < _nextPingAt ||
                !_roundTrip.Begin(nowSeconds)) return false;
            // With an interval of 5 and a ping at 10, the next ping is allowed from 15.
            _nextPingAt = nowSeconds + interval;
            return true;
        }

        internal void ReceivePong(double nowSeconds)
        {
            if (!_connected) return;
            // Any pong counts as activity, even one that does not match a pending ping.
            RecordValidatedActivity(nowSeconds);
            _roundTrip.ReceivePong(nowSeconds);
        }

        internal void RecordValidatedActivity(double nowSeconds)
        {
            if (_connected && _heartbeatIntervalSeconds != null)
                _lastValidatedActivityAt = nowSeconds;
        }

        /// <summary>
        /// With the last activity at 20 and a timeout of 15, this is true from 35 on. A clock
        /// reading earlier than the last activity gives false.
        /// </summary>
        internal bool HasValidatedActivityExpired(double nowSeconds, double timeoutSeconds) =>
            _connected &&
            _heartbeatIntervalSeconds != null &&
            _lastValidatedActivityAt is { } at &&
            nowSeconds >= at &&
            nowSeconds - at >= timeoutSeconds;

        internal PririliaLinkConnectionSnapshot Sample(double nowSeconds)
        {
            if (!_connected) return Disconnected(nowSeconds);
            // The 1 ms floor prevents division by zero when two samples share a timestamp.
            var elapsed = Math.Max(0.001, nowSeconds - _windowAt);
            // For example, 50,000 bytes counted over 0.5 s gives 100,000 bytes per second.
            _lastReceiveBytesPerSecond = _mediaBytes / elapsed;
            _lastIngressFps = _videoFrames / elapsed;
            var snapshot = BuildSnapshot(
                _lastReceiveBytesPerSecond,
                _lastIngressFps,
                _lastVideoAt is { } videoAt ? Math.Max(0, nowSeconds - videoAt) : null,
                _roundTrip.Value(nowSeconds),
                connected: true,
                durationSeconds: Math.Max(0, nowSeconds - _startedAt));
            // The window resets only after the snapshot is built, so the next Sample covers only
            // traffic from this point on.
            _windowAt = nowSeconds;
            _mediaBytes = 0;
            _videoFrames = 0;
            return snapshot;
        }

        /// <summary>
        /// This reads state without changing it, so calling it between samples leaves the rate
        /// window intact.
        /// </summary>
        internal PririliaLinkConnectionSnapshot Current(double nowSeconds) => BuildSnapshot(
            _lastReceiveBytesPerSecond,
            _lastIngressFps,
            _lastVideoAt is { } videoAt ? Math.Max(0, nowSeconds - videoAt) : null,
            _roundTrip.Value(nowSeconds),
            connected: _connected,
            durationSeconds: _connected ? Math.Max(0, nowSeconds - _startedAt) : 0);

        internal PririliaLinkConnectionSnapshot Disconnected(double nowSeconds)
        {
            // The duration is taken before the connected flag is cleared. A call while already
            // disconnected reports zero.
            var duration = _connected ? Math.Max(0, nowSeconds - _startedAt) : 0;
            _connected = false;
            _stage = PririliaLinkSessionStage.Closed;
            _mediaBytes = 0;
            _videoFrames = 0;
            _lastReceiveBytesPerSecond = _lastIngressFps = _lastVideoAt = null;
            return BuildSnapshot(durationSeconds: duration);
        }

        /// <summary>
        /// Decoded fps, end-to-end latency and packet loss are always null here. With all defaults,
        /// the result is a disconnected snapshot with zero duration, which is what InitialSnapshot
        /// returns.
        /// </summary>
        private PririliaLinkConnectionSnapshot BuildSnapshot(double? receiveBytesPerSecond = null,
            double? ingressFps = null,
            double? videoFrameAgeSeconds = null,
            double? roundTripMilliseconds = null,
            bool connected = false,
            double durationSeconds = 0)
        {
            return new PririliaLinkConnectionSnapshot
            {
                Connected = connected,
                DurationSeconds = durationSeconds,
                ReceiveBytesPerSecond = receiveBytesPerSecond,
                IngressFps = ingressFps,
                DecodedFps = null,
                VideoFrameAgeSeconds = videoFrameAgeSeconds,
                RoundTripMilliseconds = roundTripMilliseconds,
                EndToEndLatencyMilliseconds = null,
                PacketLossPercent = null,
                PeerEndpoint = _peerEndpoint,
                PeerPlatform = _peerPlatform,
                VideoCodec = _videoCodec,
                VideoWidth = _videoWidth,
                VideoHeight = _videoHeight,
                VideoFps = _videoFps,
                AudioAvailable = _audioAvailable,
                AudioCodec = _audioCodec,
                AudioSampleRate = _audioSampleRate,
                AudioBitsPerSample = _audioBitsPerSample,
                AudioChannels = _audioChannels,
                ConnectionGeneration = _generation,
                ProtocolVersion = _protocolVersion,
                SecurityMode = _securityMode,
                Stage = _stage
            };
        }
    }
}
