/*
 * Reads and writes the PRIRILIA Link packet stream and the two scrcpy sockets (video and audio)
 * for an Android phone source, and keeps connection metrics for whichever link connection is
 * current. A link connection is named by the pair of its stream object and a generation number
 * assigned in BeginPririliaLinkConnection. Each per-connection metrics update, write, abort and
 * disconnect first checks that pair under _connectionMetricsLock, and quietly does nothing once a
 * newer connection or an invalidation has replaced it. Changed snapshots get a sequence number
 * inside that lock and are handed to PublishConnectionMetrics outside it, which delivers them to
 * subscribers in sequence order from one drain loop at a time. The read loops push media into
 * _audioSink and _videoSink, publish session state through PublishForSession, and start a
 * background wait for a decoded frame that is tied to _usbFrameObservationRevision.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using SelvoNor.CoreLogic;
using SelvoNor.Controls;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Concentus;

namespace SelvoNor.Services
{
    public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
    {
        /// <summary>
        /// Installs the APK at path on the admitted control's device through adb, with the -r flag
        /// so an already installed copy is replaced; success is enforced by RequireAdbSuccessAsync.
        /// </summary>
        public async Task InstallApkAsync(string path, CancellationToken cancellationToken = default)
        {
            // The control snapshot is taken once and checked before use, so the serial passed to
            // adb is the one that passed RequireCurrentControl.
            var control = CaptureControlAdmission();
            RequireCurrentControl(control);
            await RequireAdbSuccessAsync(["-s", control.Serial, "install", "-r", path], cancellationToken);
        }

        /// <summary>
        /// Reads packets from one link stream until the peer sends Bye (RemoteEnd) or the token is
        /// cancelled (LocalStop); any other failure, including a protocol violation, propagates to
        /// the caller. Media packets are forwarded to the sinks in arrival order while metrics are
        /// recorded for the connection named by stream and connectionGeneration. Audio and video
        /// packets feed one stability tracker, and every video packet is also reported to the
        /// streaming handoff, whose answer decides whether the link is published as the active
        /// source.
        /// </summary>
        async Task<PririliaLinkReadResult> ReadPririliaLinkAsync(
            Stream stream,
            long connectionGeneration,
            CancellationTokenSource session,
            CancellationToken cancellationToken,
            PririliaLinkProtocolVersion protocolVersion,
            PririliaLinkQuickPairResolvedIdentity? secureIdentity = null,
            Action<PririliaLinkServerHello>? onServerHello = null,
            Action? onFirstVideoFrame = null,
            Action? onStableStreaming = null)
        {
            // This buffer doubles as the packet buffer: it starts at HeaderLength, is grown to
            // whatever length the prefix demands, and is replaced outright by a reassembled
            // packet.
            var header = new byte[PririliaLinkProtocol.HeaderLength];
            bool frameObservationStarted = false;
            // Taking a new revision makes any decoded-frame wait started by an earlier loop stale,
            // and clearing _decodedUsbFrame drops evidence that belonged to it.
            long frameObservationRevision = Interlocked.Increment(ref _usbFrameObservationRevision);
            Volatile.Write(ref _decodedUsbFrame, null);
            // Created only when the first VideoFragment arrives.
            PririliaLinkFragmentAssembler? fragments = null;
            PririliaLinkAudibilityTracker stabilityTracker = new();
            // Stability and handoff times are measured in seconds from this point.
            double processStartedAt = MonotonicSeconds();
            bool stabilityCandidate = false;
            bool processedFirstVideoFrame = false;
            // Non-zero only right after a fragment set completes; it tells the next pass to decode
            // the rebuilt packet already in header instead of reading from the stream.
            int reassembledLength = 0;
            try
            {
                while (true)
                {
                    var length = reassembledLength;
                    reassembledLength = 0;
                    if (length == 0)
                    {
                        // Only the fixed prefix is read first, because it carries what
                        // RequiredPacketLength needs to size the whole packet.
                        await stream.ReadExactlyAsync(header.AsMemory(0, PririliaLinkProtocol.PrefixLength), cancellationToken);
                        ReadOnlySpan<byte> headerBytes = header;
                        length = PririliaLinkProtocol.RequiredPacketLength(headerBytes);
                        if (length > header.Length)
                        {
                            // The grown array is kept for later packets; smaller packets reuse it
                            // and decode only their own length.
                            Array.Resize(ref header, length);
                        }
                        // Reads the remainder after the prefix; ReadExactlyAsync throws if the
                        // stream ends before that many bytes arrive.
                        await stream.ReadExactlyAsync(
                            header.AsMemory(PririliaLinkProtocol.PrefixLength, length - PririliaLinkProtocol.PrefixLength),
                            cancellationToken);
                    }
                    var packet = PririliaLinkProtocol.DecodePacket(header.AsSpan(0, length));
                    // Any other packet kind between the fragments of one frame is a protocol
                    // error; with no frame in flight the assembler is just reset.
                    if (packet.PayloadKind != PririliaLinkPayloadKind.VideoFragment)
                    {
                        if (fragments is { HasInFlightFrame: true })
                        {
                            throw new InvalidDataException("PRIRILIA Link video fragment stream was interrupted.");
                        }
                        fragments?.Reset();
                    }
                    switch (packet.PayloadKind)
                    {
                        case PririliaLinkPayloadKind.AudioFormat:
                            var configuration = PririliaLinkProtocol.ParseAudioConfiguration(packet.Payload);
                            // The level meter is reset to the new rate and channel count before
                            // any later PCM is measured, so levels are computed in this format.
                            _audioLevelMeter.Reset(configuration.SampleRateHertz, configuration.Channels);
                            PublishPririliaLinkAudioConfiguration(
                                stream,
                                connectionGeneration,
                                configuration,
                                packet.Payload.Length);
                            // The format payload itself goes to the sink as the StartAudio event,
                            // with the packet's timestamp.
                            await _audioSink.WriteAsync(AndroidPhoneAudioEventKind.StartAudio, packet.Payload, packet.PresentationTimestampUs, cancellationToken);
                            break;
                        case PririliaLinkPayloadKind.AudioPcm:
                        {
                            var now = MonotonicSeconds();
                            // Once the initial cadence deadline has passed and the tracker still
                            // reports Invalid, its initial cadence is rebuilt from ordinary PCM
                            // packets.
                            if (now >= stabilityTracker.RequiredCadenceDeadline
                                && stabilityTracker.Current(now) == PririliaLinkActivationState.Invalid)
                            {
                                stabilityTracker.ReplaceInitialCadenceFromOrdinaryPcm(now);
                            }
                            var activation = stabilityTracker.ObservePacket(now);
                            RecordPririliaLinkMediaPacket(stream, connectionGeneration, packet.Payload.Length, false);
                            // Only the first packet that reaches StableCandidate or higher reports
                            // to the handoff; the flag is shared with the video path, so whichever
                            // media type gets there first reports.
                            if (!stabilityCandidate && activation >= PririliaLinkActivationState.StableCandidate)
                            {
                                stabilityCandidate = true;
                                PririliaLinkStreamingHandoff.Current.ObserveAudioCandidate(now - processStartedAt);
                            }
                            // The meter may return log messages for this packet; each is logged
                            // with the transport and generation appended.
                            foreach (var message in _audioLevelMeter.Observe(packet.Payload, now))
                            {
                                Logger.Log(
                                    "AndroidPhoneSource",
                                    $"{message} transport=pririlia generation={connectionGeneration}");
                            }
                            await _audioSink.WriteAsync(AndroidPhoneAudioEventKind.SendData, packet.Payload, packet.PresentationTimestampUs, cancellationToken);
                            break;
                        }
                        case PririliaLinkPayloadKind.VideoFormat:
                            // Parsing depends on the negotiated protocolVersion.
                            var hello = PririliaLinkProtocol.ParseVideoFormat(packet.Payload, protocolVersion);
                            // Only sessions with a resolved secure identity check the hello
                            // against the peer identity from the pairing grant, and that happens
                            // before the hello is published or forwarded.
                            if (secureIdentity is not null)
                            {
                                PririliaLinkProtocol.ValidateHello(
                                    hello,
                                    protocolVersion,
                                    secureIdentity.Grant.PeerIdentity);
                            }
                            PublishPririliaLinkServerHello(
                                stream,
                                connectionGeneration,
                                hello);
                            await _videoSink.WriteAsync(AndroidPhoneVideoEventKind.StartVideo, packet.Payload, packet.PresentationTimestampUs, cancellationToken);
                            break;
                        case PririliaLinkPayloadKind.VideoKeyFrame:
                        case PririliaLinkPayloadKind.VideoDelta:
                            var videoNow = MonotonicSeconds();
                            // The stability deadline is checked only at the first video frame:
                            // video that starts after RequiredCadenceDeadline ends the session
                            // with a fatal StreamingStabilityTimeout, while later frames are not
                            // checked.
                            if (!processedFirstVideoFrame)
                            {
                                processedFirstVideoFrame = true;
                                if (videoNow >= stabilityTracker.RequiredCadenceDeadline)
                                {
                                    throw new PririliaLinkFatalProtocolException(
                                        PririliaLinkSessionErrorCode.StreamingStabilityTimeout,
                                        "The PRIRILIA Link video did not become stable before the bounded timeout.",
                                        null,
                                        true);
                                }
                            }
                            // Video packets count toward the same cadence as audio packets.
                            var videoActivation = stabilityTracker.ObservePacket(videoNow);
                            RecordPririliaLinkMediaPacket(stream, connectionGeneration, packet.Payload.Length, true);
                            PublishPririliaLinkDecodedFrame(
                                stream,
                                connectionGeneration);
                            if (!stabilityCandidate && videoActivation >= PririliaLinkActivationState.StableCandidate)
                            {
                                stabilityCandidate = true;
                                PririliaLinkStreamingHandoff.Current.ObserveAudioCandidate(videoNow - processStartedAt);
                            }
                            // On the first video frame of this loop the caller's callback runs
                            // once and a decoded-frame wait starts without being awaited, tied to
                            // the revision taken when the loop began.
                            if (!frameObservationStarted)
                            {
                                frameObservationStarted = true;
                                onFirstVideoFrame?.Invoke();
                                ObserveUsbDecodedFrameAsync(session, frameObservationRevision);
                            }
                            // The payload kind picks the key-frame or delta-frame sink event.
                            await _videoSink.WriteAsync(packet.PayloadKind is PririliaLinkPayloadKind.VideoKeyFrame
                                    ? AndroidPhoneVideoEventKind.SendKeyFrame
                                    : AndroidPhoneVideoEventKind.SendDeltaFrame, packet.Payload, packet.PresentationTimestampUs, cancellationToken);
                            var videoTime = videoNow - processStartedAt;
                            // Every video packet is reported, flagged when it is a key frame, with
                            // its time since the loop began.
                            var handoff = PririliaLinkStreamingHandoff.Current
                                .ObserveVideoKeyFrame(packet.PayloadKind is PririliaLinkPayloadKind.VideoKeyFrame, videoTime);
                            // This branch runs on every video packet for which the handoff names
                            // the link: the tracker is marked streaming, state is published with
                            // the link as active source, and onStableStreaming is invoked again.
                            // Otherwise Streaming is published without naming an active source.
                            if (handoff.StreamingSource == PririliaLinkActiveSource.Pririlia)
                            {
                                var streamingNow = MonotonicSeconds();
                                stabilityTracker.MarkStreaming(streamingNow);
                                PublishForSession(session, AndroidPhoneSourceState.Streaming, null, null, null, PririliaLinkActiveSource.Pririlia);
                                onStableStreaming?.Invoke();
                            }
                            else
                            {
                                PublishForSession(session, AndroidPhoneSourceState.Streaming, null);
                            }
                            break;
                        case PririliaLinkPayloadKind.VideoFragment:
                            // The assembler yields a payload only when a frame's fragment set is
                            // complete; until then nothing reaches the sink.
                            var fragment = (fragments ??= new PririliaLinkFragmentAssembler()).Receive(packet);
                            if (fragment.Payload.HasValue)
                            {
                                // A completed fragment set is re-encoded into the header buffer.
                                // The next loop pass then decodes the rebuilt packet from that new
                                // array before reading again; the array grows again if needed.
                                header = PririliaLinkProtocol.EncodePacket(new PririliaLinkPacket(
                                    fragment.PayloadKind,
                                    fragment.Flags,
                                    fragment.Sequence,
                                    fragment.PresentationTimestampUs,
                                    fragment.Payload.Value));
                                // The flag is cleared at the top of the next pass, so the rebuilt
                                // packet is decoded exactly once.
                                reassembledLength = header.Length;
                            }
                            break;
                        case PririliaLinkPayloadKind.Ping:
                            // A ping must have an empty payload and no flags; anything else ends
                            // the read with InvalidDataException.
                            if (!IsValidPririliaLinkPingPacket(packet))
                            {
                                throw new InvalidDataException("PRIRILIA Link ping has an invalid payload.");
                            }
                            RecordPririliaLinkValidatedActivity(stream, connectionGeneration);
                            break;
                        case PririliaLinkPayloadKind.Pong:
                            // Pongs have two accepted shapes: a 16-byte payload goes to the
                            // accumulator's ReceivePong, and an empty payload with no flags and a
                            // zero timestamp only marks validated activity. Any other pong is a
                            // protocol error.
                            if (packet.Payload.Length == 16)
                            {
                                ReceivePririliaLinkPong(
                                    stream,
                                    connectionGeneration);
                            }
                            else if (IsValidPririliaLinkRoundTripPong(packet))
                            {
                                RecordPririliaLinkValidatedActivity(stream, connectionGeneration);
                            }
                            else
                            {
                                throw new InvalidDataException("PRIRILIA Link pong has an invalid payload.");
                            }
                            break;
                        case PririliaLinkPayloadKind.Bye:
                            return PririliaLinkReadResult.RemoteEnd;
                    }
                }
            }
            catch when (cancellationToken.IsCancellationRequested)
            {
                // Reached for any exception once the token is cancelled, not only
                // OperationCanceledException, so an I/O error raised while stopping also counts as
                // a local stop; failures with the token still live propagate.
                return PririliaLinkReadResult.LocalStop;
            }
        }

        /// <summary>
        /// Starts metrics tracking for a new link connection and returns its generation, which
        /// callers pass with the stream to every later call for this connection. Returns 0 and
        /// changes nothing when session is no longer the current _sessionCts or is already
        /// cancelled.
        /// </summary>
        long BeginPririliaLinkConnection(Stream stream, string peerEndpoint, CancellationTokenSource session, PririliaLinkProtocolVersion protocolVersion, PririliaLinkSecurityMode securityMode)
        {
            long generation;
            PririliaLinkConnectionAccumulator accumulator;
            PririliaLinkConnectionSnapshot snapshot;
            ConnectionMetricsChange? change;
            lock (_connectionMetricsLock)
            {
                if (!ReferenceEquals(_sessionCts, session) || session.IsCancellationRequested)
                {
                    return 0;
                }
                // The pre-increment inside the lock gives each accepted connection a new
                // generation, so checks made with any older generation fail from here on.
                generation = ++_pririliaLinkConnectionGeneration;
                accumulator = new PririliaLinkConnectionAccumulator(
                    generation,
                    peerEndpoint,
                    protocolVersion,
                    securityMode);
                snapshot = accumulator.InitialSnapshot;
                _pririliaLinkStream = stream;
                _pririliaLinkConnectionMetrics = accumulator;
                // _lastSequence is cleared so nothing from the previous connection carries over.
                _lastSequence = null;
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            // Publishing happens after the lock is released, so subscriber callbacks never run
            // while _connectionMetricsLock is held.
            PublishConnectionMetrics(change);
            return generation;
        }

        /// <summary>
        /// Records the server hello on the current accumulator at the current monotonic time and
        /// publishes the resulting snapshot; a stale stream or generation is ignored.
        /// </summary>
        void PublishPririliaLinkServerHello(
            Stream stream,
            long generation,
            PririliaLinkServerHello hello)
        {
            ConnectionMetricsChange? change = null;
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                // The check above requires a live accumulator, so the null-forgiving access holds
                // here.
                var snapshot = _pririliaLinkConnectionMetrics!.Connect(hello, MonotonicSeconds());
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            PublishConnectionMetrics(change);
        }

        /// <summary>
        /// Marks a video packet's arrival on the accumulator and publishes the new snapshot, unless
        /// the connection has been replaced.
        /// </summary>
        void PublishPririliaLinkDecodedFrame(Stream stream, long generation)
        {
            ConnectionMetricsChange? change = null;
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                var snapshot = _pririliaLinkConnectionMetrics!.MarkDecodedFrame(MonotonicSeconds());
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            PublishConnectionMetrics(change);
        }

        /// <summary>
        /// Stores the audio configuration and counts the format packet itself as non-video media,
        /// both at one timestamp, then publishes a snapshot taken at that same time.
        /// </summary>
        void PublishPririliaLinkAudioConfiguration(
            Stream stream,
            long generation,
            PririliaLinkAudioConfiguration configuration,
            int payloadLength)
        {
            ConnectionMetricsChange? change = null;
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                var monotonicSeconds = MonotonicSeconds();
                _pririliaLinkConnectionMetrics!.SetAudioConfiguration(configuration);
                _pririliaLinkConnectionMetrics.RecordMediaPacket(payloadLength, false, monotonicSeconds);
                var snapshot = _pririliaLinkConnectionMetrics.Current(monotonicSeconds);
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            PublishConnectionMetrics(change);
        }

        /// <summary>
        /// Unlike the Publish methods, this only updates the accumulator and publishes nothing; the
        /// counts appear in the next published snapshot.
        /// </summary>
        void RecordPririliaLinkMediaPacket(Stream stream, long generation, int payloadLength, bool videoFrame)
        {
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                _pririliaLinkConnectionMetrics!.RecordMediaPacket(
                    payloadLength,
                    videoFrame,
                    MonotonicSeconds());
            }
        }

        /// <summary>
        /// Records the pong time on the accumulator without publishing a snapshot.
        /// </summary>
        void ReceivePririliaLinkPong(Stream stream, long generation)
        {
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                _pririliaLinkConnectionMetrics!.ReceivePong(MonotonicSeconds());
            }
        }

        /// <summary>
        /// Marks that a validated control packet arrived, without publishing a snapshot.
        /// </summary>
        void RecordPririliaLinkValidatedActivity(Stream stream, long generation)
        {
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                _pririliaLinkConnectionMetrics!.RecordValidatedActivity(MonotonicSeconds());
            }
        }

        /// <summary>
        /// Sends a ping every StatisticsInterval until the connection stops being current, then
        /// returns quietly; cancellation during the delay or write also ends it silently, while
        /// other errors propagate.
        /// </summary>
        async Task RunPririliaLinkStatisticsAsync(
            Stream stream,
            long generation,
            PririliaLinkProtocolVersion protocolVersion,
            PririliaLinkOutgoingSequence outgoingSequence,
            CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(PririliaLinkProtocol.StatisticsInterval, cancellationToken);
                    if (!await WritePririliaLinkPacketAsync(
                            stream,
                            generation,
                            () =>
                            {
                                // The send time is read inside the factory, which
                                // WritePririliaLinkPacketAsync runs only after it holds the write
                                // lock, so time spent waiting behind other writers is not part of
                                // the ping's timestamp.
                                var pingSentAt = MonotonicSeconds();
                                return PririliaLinkProtocol.EncodePing(
                                    protocolVersion,
                                    outgoingSequence.NextPingSequence(),
                                    pingSentAt,
                                    outgoingSequence.PresentationTimestampUs(pingSentAt),
                                    PririliaLinkPacketFlags.None);
                            },
                            cancellationToken))
                    {
                        return;
                    }
                }
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
            }
        }

        /// <summary>
        /// Serializes all link writes through _pririliaLinkWriteLock and returns false without
        /// writing when stream and generation no longer name the current connection. The packet
        /// factory runs after that check and while the write lock is held, so a sequence number it
        /// takes is not spent on a skipped write, and packets reach the stream in the order their
        /// numbers were taken.
        /// </summary>
        async Task<bool> WritePririliaLinkPacketAsync(
            Stream stream,
            long generation,
            Func<byte[]> createPacket,
            CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(createPacket);
            await _pririliaLinkWriteLock.WaitAsync(cancellationToken);
            try
            {
                // The metrics lock is held only for the check, never across the await on the
                // stream.
                lock (_connectionMetricsLock)
                {
                    if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                    {
                        return false;
                    }
                }
                var packet = createPacket();
                await stream.WriteAsync(packet, cancellationToken);
                return true;
            }
            finally
            {
                // Released in finally so a failed or cancelled write does not block later writers.
                _pririliaLinkWriteLock.Release();
            }
        }

        // Only tears down this session's connection. Once that session has been superseded
        // or cancelled, any Abort refers to a connection that session no longer owns and
        // must not be able to close the replacement transport.
        void AbortPririliaLinkConnection(Stream stream, long generation)
        {
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
            }
            // Dispose runs outside the metrics lock, and any exception from it is swallowed so an
            // abort never throws.
            try
            {
                stream.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the current connection's metrics with a disconnected snapshot and drops the
        /// stream and accumulator, so every later check with this stream and generation fails; a
        /// stale caller changes nothing. The stream itself is not disposed here.
        /// </summary>
        void DisconnectPririliaLinkConnection(Stream stream, long generation)
        {
            ConnectionMetricsChange? change = null;
            lock (_connectionMetricsLock)
            {
                if (!IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
                var snapshot = _pririliaLinkConnectionMetrics!.Disconnected(MonotonicSeconds());
                _pririliaLinkStream = null;
                _pririliaLinkConnectionMetrics = null;
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            PublishConnectionMetrics(change);
        }

        // Invalidates whichever PRIRILIA Link connection is current regardless of its
        // generation, so a transport that outlived its owner cannot keep reporting itself
        // as the current connection.
        void InvalidatePririliaLinkConnection(bool dispatchOffStack = false)
        {
            ConnectionMetricsChange? change = null;
            lock (_connectionMetricsLock)
            {
                // Bumping the generation makes every outstanding stream and generation pair stale
                // at once, whether or not an accumulator exists.
                _pririliaLinkConnectionGeneration++;
                if (_pririliaLinkConnectionMetrics is not null)
                {
                    var disconnected = _pririliaLinkConnectionMetrics.Disconnected(MonotonicSeconds());
                    change = ReplaceConnectionMetricsLocked(disconnected);
                }
                else
                {
                    // No accumulator, but the previously published metrics must still be cleared.
                    var snapshot = _currentConnectionMetrics with
                    {
                        Connected = false,
                        ReceiveBytesPerSecond = null,
                        IngressFps = null,
                        DecodedFps = null,
                        VideoFrameAgeSeconds = null,
                        RoundTripMilliseconds = null,
                        EndToEndLatencyMilliseconds = null,
                        PacketLossPercent = null
                    };
                    change = ReplaceConnectionMetricsLocked(snapshot);
                }
                _pririliaLinkStream = null;
                _pririliaLinkConnectionMetrics = null;
            }
            // dispatchOffStack lets the caller move subscriber callbacks onto the thread pool
            // instead of running them on its own stack.
            PublishConnectionMetrics(change, dispatchOffStack);
        }

        /// <summary>
        /// Publishes a default snapshot regardless of any current connection; stream, accumulator
        /// and generation are left as they are.
        /// </summary>
        void ClearPririliaLinkConnectionMetrics()
        {
            ConnectionMetricsChange? change = null;
            lock (_connectionMetricsLock)
            {
                var snapshot = new PririliaLinkConnectionSnapshot();
                change = ReplaceConnectionMetricsLocked(snapshot);
            }
            PublishConnectionMetrics(change);
        }

        /// <summary>
        /// Callers must hold _connectionMetricsLock. A connection is current only while all three
        /// hold: the generation matches, the very same stream object is stored, and an accumulator
        /// exists, which Disconnect and Invalidate clear.
        /// </summary>
        bool IsCurrentPririliaLinkConnectionLocked(Stream stream, long generation)
        {
            return Volatile.Read(ref _pririliaLinkConnectionGeneration) == generation
                && ReferenceEquals(_pririliaLinkStream, stream)
                && _pririliaLinkConnectionMetrics is not null;
        }

        /// <summary>
        /// Throws unless the connection is still current. Cancellation is checked before and after
        /// the lock, so with a cancelled token the caller sees OperationCanceledException rather
        /// than the IOException for a superseded connection.
        /// </summary>
        void RequireCurrentPririliaLinkConnection(
            Stream stream,
            long generation,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            lock (_connectionMetricsLock)
            {
                if (IsCurrentPririliaLinkConnectionLocked(stream, generation))
                {
                    return;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            throw new IOException("PRIRILIA Link connection was superseded before packet dispatch.");
        }

        /// <summary>
        /// Callers must hold _connectionMetricsLock. A snapshot equal to the current one (compared
        /// with ==) yields no change, so repeated identical updates publish nothing; otherwise it
        /// becomes current and gets the next sequence number, so sequence order matches the order
        /// of replacement.
        /// </summary>
        ConnectionMetricsChange? ReplaceConnectionMetricsLocked(
            PririliaLinkConnectionSnapshot snapshot)
        {
            if (_currentConnectionMetrics == snapshot)
            {
                return null;
            }
            _currentConnectionMetrics = snapshot;
            return new ConnectionMetricsChange(++_connectionMetricsChangeSequence, snapshot);
        }

        /// <summary>
        /// Queues the change and lets one drainer at a time deliver queued changes. A change whose
        /// sequence is not above the last published one is dropped because a newer snapshot already
        /// went out. Example: changes 7 and 8 are made under the metrics lock in that order but
        /// enqueued as 8 then 7; once 8 is published, 7 is discarded instead of overwriting it.
        /// </summary>
        void PublishConnectionMetrics(
            ConnectionMetricsChange? change,
            bool dispatchOffStack = false)
        {
            if (change is not { } value)
            {
                return;
            }
            lock (_connectionMetricsPublishLock)
            {
                if (value.Sequence <= _publishedConnectionMetricsChangeSequence)
                {
                    return;
                }
                _pendingConnectionMetricsChanges.Enqueue(value);
                if (_publishingConnectionMetricsChanges)
                {
                    return;
                }
                // Set under the publish lock, so only the caller that found no drain running goes
                // on to drain; others return after enqueueing.
                _publishingConnectionMetricsChanges = true;
            }

            if (dispatchOffStack)
            {
                // Off the stack, the drain runs on the thread pool and the caller returns at once.
                _ = Task.Run(DrainConnectionMetricsPublications);
            }
            else
            {
                DrainConnectionMetricsPublications();
            }
        }

        /// <summary>
        /// Loops until the queue is empty, dequeuing under the publish lock and calling subscribers
        /// outside it. Finding the queue empty and clearing _publishingConnectionMetricsChanges
        /// happen in one locked step, so a change enqueued concurrently is either taken by this
        /// loop or starts a new drainer.
        /// </summary>
        void DrainConnectionMetricsPublications()
        {
            while (true)
            {
                ConnectionMetricsChange next;
                lock (_connectionMetricsPublishLock)
                {
                    while (_pendingConnectionMetricsChanges.Count > 0
                        && _pendingConnectionMetricsChanges.Peek().Sequence
                            <= _publishedConnectionMetricsChangeSequence)
                    {
                        _pendingConnectionMetricsChanges.Dequeue();
                    }
                    if (_pendingConnectionMetricsChanges.Count == 0)
                    {
                        _publishingConnectionMetricsChanges = false;
                        return;
                    }
                    next = _pendingConnectionMetricsChanges.Dequeue();
                    // The published sequence advances before subscribers run, so a stale change
                    // enqueued meanwhile is discarded.
                    _publishedConnectionMetricsChangeSequence = next.Sequence;
                }

                // With no subscribers the change still counts as published.
                var subscribers = ConnectionMetricsChanged;
                if (subscribers is null)
                {
                    continue;
                }
                // Handlers are called one by one so a failing subscriber is logged and the rest
                // still receive the snapshot.
                foreach (var subscriber in subscribers.GetInvocationList())
                {
                    try
                    {
                        ((EventHandler<PririliaLinkConnectionSnapshot>)subscriber)(
                            this,
                            next.Snapshot);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error("AndroidPhoneSource", exception, "Pririlia Link metrics subscriber failed");
                    }
                }
            }
        }

        /// <summary>
        /// A ping is valid only with an empty payload and no flags.
        /// </summary>
        static bool IsValidPririliaLinkPingPacket(PririliaLinkPacket packet)
            => packet.Payload.Length == 0
               && packet.Flags == PririliaLinkPacketFlags.None;

        static bool IsValidPririliaLinkRoundTripPong(PririliaLinkPacket packet)
            => packet.Payload.Length == 0
               && packet.Flags == PririliaLinkPacketFlags.None
               && packet.PresentationTimestampUs == 0;

        /// <summary>
        /// Formats a remote endpoint for display. IP endpoints become address:port, with
        /// IPv4-mapped IPv6 addresses shown in plain IPv4 form and true IPv6 addresses bracketed as
        /// [address]:port; other endpoints use ToString, and a null endpoint yields fallback.
        /// </summary>
        static string FormatPririliaLinkEndpoint(EndPoint? endpoint, string fallback)
        {
            if (endpoint is not IPEndPoint ip)
            {
                return endpoint?.ToString() ?? fallback;
            }
            var address = ip.Address.IsIPv4MappedToIPv6 ? ip.Address.MapToIPv4() : ip.Address;
            return address.AddressFamily == AddressFamily.InterNetworkV6
                ? $"[{address}]:{ip.Port}"
                : $"{address}:{ip.Port}";
        }

        /// <summary>
        /// Stopwatch ticks divided by ticks per second give seconds from an arbitrary origin that
        /// does not follow wall-clock changes; only differences are meaningful. Example: 30,000,000
        /// ticks at 10,000,000 per second is 3.0.
        /// </summary>
        static double MonotonicSeconds()
            => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;

        /// <summary>
        /// Buckets a video size by its longer side, so orientation does not matter. Example:
        /// 1080x2400 has longest side 2400, above 1920 and at most 2560, so it maps to "1440p";
        /// 720x1280 maps to "720p".
        /// </summary>
        static string PririliaLinkVideoBucket(int width, int height)
        {
            var longestSurface = Math.Max(width, height);
            return longestSurface switch
            {
                <= 720 => "sd",
                <= 1280 => "720p",
                <= 1920 => "1080p",
                <= 2560 => "1440p",
                <= 3840 => "2160p",
                _ => "other"
            };
        }

        /// <summary>
        /// Maps an exception to a short category; arms are tried in order, the first type match
        /// wins, and anything unmatched is "unknown". Example: a SocketException maps to "network",
        /// an InvalidDataException to "protocol".
        /// </summary>
        static string PririliaLinkErrorCode(Exception error)
            => error switch
            {
                System.Security.Authentication.AuthenticationException => "pairing",
                InvalidDataException => "protocol",
                UnauthorizedAccessException => "permission",
                SocketException or TimeoutException or IOException => "network",
                OperationCanceledException => "cancelled",
                _ => "unknown"
            };

        /// <summary>
        /// Reads the scrcpy video socket until cancellation or failure: a 16-byte codec header,
        /// then 12-byte packet headers each followed by a payload. Session packets restart the USB
        /// video owner at the new size, config packets update the sink configuration, and media
        /// packets are pushed as access units. Returns quietly whenever StartUsbVideoOwnerAsync
        /// reports false.
        /// </summary>
        async Task ReadScrcpyVideoAsync(NetworkStream stream, string deviceLabel, double targetFps, CancellationTokenSource session)
        {
            var cancellationToken = session.Token;
            var codecMeta = new byte[16];
            await stream.ReadExactlyAsync(codecMeta, cancellationToken);
            // The first four bytes name the codec; width and height come from bytes 8 to 15 as
            // big-endian unsigned ints, and the checked casts throw on values above int.MaxValue.
            var codec = System.Text.Encoding.ASCII.GetString(codecMeta, 0, 4);
            var width = checked((int)BinaryPrimitives.ReadUInt32BigEndian(codecMeta.AsSpan(8, 4)));
            var height = checked((int)BinaryPrimitives.ReadUInt32BigEndian(codecMeta.AsSpan(12, 4)));
            if (codec != "h264" || width <= 0 || height <= 0)
            {
                throw new InvalidDataException($"Unsupported scrcpy stream {codec} {width}x{height}.");
            }
            if (!await StartUsbVideoOwnerAsync(session, width, height, targetFps, UsbInitialVideoOwnerOperationName))
            {
                return;
            }
            cancellationToken.ThrowIfCancellationRequested();
            PublishForSession(session, AndroidPhoneSourceState.WaitingForVideo, deviceLabel);

            // Each header is 12 bytes: a big-endian 64-bit word holding flag bits and the
            // timestamp, then a 32-bit payload length.
            var header = new byte[12];
            bool frameObservationStarted = false;
            long frameObservationRevision = Interlocked.Increment(ref _usbFrameObservationRevision);
            Volatile.Write(ref _decodedUsbFrame, null);
            while (true)
            {
                await stream.ReadExactlyAsync(header, cancellationToken);
                var ptsAndFlags = BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(0, 8));
                // A session packet carries the new width and height in bytes 4 to 11 instead of a
                // timestamp and length, and has no payload, so the loop reads the next header
                // directly.
                if ((ptsAndFlags & ScrcpySessionFlag) != 0)
                {
                    width = checked((int)BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(4, 4)));
                    height = checked((int)BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(8, 4)));
                    if (width <= 0 || height <= 0)
                    {
                        throw new InvalidDataException($"Invalid scrcpy session size {width}x{height}.");
                    }
                    // A new revision and cleared evidence make any decoded-frame wait from the old
                    // size stale before the owner restarts.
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
                    // Reset so the first frame after the size change starts a decoded-frame wait
                    // for the new revision.
                    frameObservationStarted = false;
                    PublishForSession(session, AndroidPhoneSourceState.WaitingForVideo, deviceLabel);
                    continue;
                }
                var length = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(8, 4));
                // A zero length or one above 16 MiB (16,777,216 bytes) is rejected before the
                // buffer is allocated.
                if (length is 0 or > 16 * 1024 * 1024)
                    throw new InvalidDataException("Invalid scrcpy video packet length.");
                var payload = new byte[(int)length];
                await stream.ReadExactlyAsync(payload, cancellationToken);
                // When set, this hook is awaited after the payload is read and before cancellation
                // is checked and the packet dispatched.
                var dispatchBarrier = UsbVideoPacketDispatchBarrierForTesting;
                if (dispatchBarrier is not null)
                {
                    await dispatchBarrier();
                }
                cancellationToken.ThrowIfCancellationRequested();
                // Every payload is checked as Annex B before either the configuration or the frame
                // path uses it.
                ValidateAnnexB(payload);
                // Config packets only change the sink configuration; they never count as the first
                // frame and never publish Streaming.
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
                // The flag bits are masked off to leave the presentation timestamp, and the
                // key-frame bit is passed separately. Streaming is published after every pushed
                // access unit.
                _videoSink.PushAccessUnit(payload, checked((long)(ptsAndFlags & ~(ScrcpySessionFlag | ScrcpyConfigFlag | ScrcpyKeyFrameFlag))), (ptsAndFlags & ScrcpyKeyFrameFlag) != 0);
                cancellationToken.ThrowIfCancellationRequested();
                PublishForSession(session, AndroidPhoneSourceState.Streaming, deviceLabel);
            }
        }

        /// <summary>
        /// Waits for the video sink's first decoded frame and records evidence for session, unless
        /// the revision moved on while waiting, in which case the result is dropped. Cancellation
        /// ends it silently and other errors are logged rather than thrown, since its callers here
        /// start it without awaiting.
        /// </summary>
        async Task ObserveUsbDecodedFrameAsync(CancellationTokenSource session, long observationRevision)
        {
            try
            {
                if (!await _videoSink.WaitForDecodedFrameAsync(session.Token))
                {
                    return;
                }
                // The revision is compared again inside the session-guarded action, so evidence
                // from a superseded wait is not stored.
                await TryRunForCurrentSessionAsync(session, () =>
                {
                    if (Volatile.Read(ref _usbFrameObservationRevision) == observationRevision)
                    {
                        Volatile.Write(
                            ref _decodedUsbFrame,
                            new UsbDecodedFrameEvidence(session, observationRevision));
                    }
                });
                // The event fires only if the session, the revision and the stored evidence all
                // still agree after the write.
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

        /// <summary>
        /// Reads the scrcpy audio socket: a 4-byte codec id, then 12-byte headers and payloads. Id
        /// 0 sets audio Unavailable and returns; Opus payloads are decoded to 16-bit stereo PCM at
        /// 48 kHz, and the other accepted id is passed through as PCM. The sink starts only once
        /// audible PCM arrives, and is suspended if nothing audible shows up before the silence
        /// timeout.
        /// </summary>
        async Task ReadScrcpyAudioAsync(NetworkStream stream, string serial, CancellationTokenSource session)
        {
            var cancellationToken = session.Token;
            var codecMeta = new byte[4];
            await stream.ReadExactlyAsync(codecMeta, cancellationToken);
            var codec = BinaryPrimitives.ReadUInt32BigEndian(codecMeta);
            if (codec == 0)
            {
                SetAudioStateForSession(session, AndroidPhoneAudioState.Unavailable, "System audio is unavailable or protected by the source app.");
                return;
            }
            // Any id other than the two accepted ones ends the read with InvalidDataException.
            if (codec is not 0x72617700 and not ScrcpyOpusAudioCodecId)
            {
                throw new InvalidDataException($"Unsupported USB audio codec 0x{codec:x8}.");
            }

            Logger.Log(
                "AndroidPhoneSource",
                $"USB audio stream ready: device={serial} codec={(codec == ScrcpyOpusAudioCodecId ? "opus" : "raw")} format=48000Hz/16-bit/2ch");
            bool audibleAudioSeen = false;
            bool firstPacketLogged = false;
            // The silence deadline is fixed once per stream, starting just after the codec is
            // accepted.
            var silenceDeadline = DateTime.UtcNow.Add(_usbAudioSilenceTimeout);
            DateTime? previousArrival = null;
            long? previousPresentationTimestampUs = null;
            var opusDecoder = codec == ScrcpyOpusAudioCodecId
                ? OpusCodecFactory.CreateDecoder(48_000, 2)
                : null;
            // 5,760 samples per channel is 120 ms at 48,000 Hz; the buffer holds that many
            // interleaved stereo samples, 11,520 shorts.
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
                // Same flag masking as the video path.
                var presentationTimestampUs = checked((long)(ptsAndFlags & ~(ScrcpySessionFlag | ScrcpyConfigFlag | ScrcpyKeyFrameFlag)));
                var arrival = DateTime.UtcNow;
                // Cadence is judged on every header, including zero-length ones, and arrival and
                // timestamp are stored before the length is checked, so each packet is compared
                // with the one just before it.
                var hasHealthyCadence = IsHealthyUsbAudioCadence(
                    previousArrival,
                    arrival,
                    previousPresentationTimestampUs,
                    presentationTimestampUs);
                previousArrival = arrival;
                previousPresentationTimestampUs = presentationTimestampUs;
                // Payloads above 1 MiB (1,048,576 bytes) end the read.
                if (length > 1_048_576)
                {
                    throw new InvalidDataException("Invalid scrcpy audio packet length.");
                }
                if (length == 0)
                {
                    continue;
                }
                var payload = new byte[(int)length];
                await stream.ReadExactlyAsync(payload, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // The payload has already been consumed, so skipping keeps the stream aligned on
                // the next header.
                if (!hasHealthyCadence)
                {
                    // A packet that arrives out of its normal spacing does not start or
                    // refresh phone audio.
                    continue;
                }

                var pcm = payload;
                if (opusDecoder is not null && opusPcm is not null)
                {
                    // The decoder returns samples per channel; zero or less drops the packet. Each
                    // stereo 16-bit sample frame is 4 bytes, so 960 samples become 3,840 bytes.
                    var count = opusDecoder.Decode(payload, opusPcm, 5_760, false);
                    if (count <= 0)
                    {
                        continue;
                    }
                    var decoded = new byte[count * 2 * 2];
                    // BlockCopy copies the first count times 4 bytes of the short buffer as raw
                    // bytes.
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
                    // Only audible PCM starts the sink; silent packets are still offered to
                    // PushPcm whenever CanPushAudio allows.
                    await EnsureAudioSinkStartedAsync(cancellationToken);
                }
                cancellationToken.ThrowIfCancellationRequested();
                if (CanPushAudio())
                {
                    _audioSink.PushPcm(pcm, presentationTimestampUs);
                }
                cancellationToken.ThrowIfCancellationRequested();
                // Receiving is reported only for audible PCM while audio is enabled;
                // audibleAudioSeen stays true for the rest of the stream, which turns off the
                // silence suspension below.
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
                    // Silence suspends only a sink that was started and only before any audible
                    // packet; this check repeats on each non-audible packet after the deadline.
                    await SuspendAudioSinkAsync(cancellationToken);
                    Logger.Log("AndroidPhoneSource", $"USB audio stayed silent: device={serial}");
                    SetAudioStateForSession(session, AndroidPhoneAudioState.Unavailable, "USB system audio stayed silent; video and controls remain active.");
                }
            }
        }

        /// <summary>
        /// Runs the audio reader so audio failures stay local: session cancellation ends quietly,
        /// and any other error suspends the sink and marks audio Unavailable with the exception
        /// message, leaving video and controls running.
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
}
