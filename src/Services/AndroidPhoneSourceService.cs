/*
 * Decides when a phone connection has really shown video, and builds the small status,
 * acknowledgement and heartbeat packets it sends. BeginDecodedObservation swaps in a new
 * observation under decodedObservationGate, asks the video sink to wait for a decoded frame,
 * cancels the previous observation and starts AwaitDecodedObservationAsync without awaiting it.
 * That task waits for decode evidence and for the configured-frame acceptance, then calls
 * PublishDecodedObservation, which publishes at most once under the same lock. The small context
 * classes carry packet, sequence-gap and hello state, and under SecureV2 each encoder takes the
 * next outgoing sequence number.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
{
    /// <summary>
    /// Each Begin call creates one of these. Its token source is linked to the connection token, so
    /// cancelling the connection also ends the wait.
    /// </summary>
    private sealed class PririliaLinkDecodedFrameObservation(string deviceLabel, CancellationToken connectionCancellation)
    {
        public string DeviceLabel { get; } = deviceLabel;

        /// <summary>
        /// Continuations run asynchronously, so completing this source does not run the awaiting
        /// publish path on the thread that completes it.
        /// </summary>
        public TaskCompletionSource<bool> ConfiguredFrameAccepted { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// This starts as an already-completed false. If sink registration fails, the awaiting task
        /// therefore returns without publishing.
        /// </summary>
        public Task<bool> Evidence { get; set; } = Task.FromResult(false);
        public CancellationTokenSource Cancellation { get; } =
            CancellationTokenSource.CreateLinkedTokenSource(connectionCancellation);
        /// <summary>
        /// In this code this is read and set only while decodedObservationGate is held, which keeps
        /// a second publish from happening.
        /// </summary>
        public bool Published { get; set; }
    }

    private sealed partial class atv
    {
        /// <summary>
        /// Publishes only when all of these hold: decoded is true, the observation is still the
        /// current one, it is not yet published, and acceptance completed successfully with true.
        /// An observation replaced by Begin or cleared by Cancel fails the ReferenceEquals check.
        /// </summary>
        internal void PublishDecodedObservation(PririliaLinkDecodedFrameObservation observation, bool decoded)
        {
            if (!decoded)
            {
                return;
            }

            lock (decodedObservationGate)
            {
                if (!ReferenceEquals(decodedObservation, observation)
                    || observation.Published
                    || !observation.ConfiguredFrameAccepted.Task.IsCompletedSuccessfully
                    || !observation.ConfiguredFrameAccepted.Task.Result)
                {
                    return;
                }

                // The connection check runs before Published is set, so if it throws the
                // observation stays unpublished. Cancel and dispose exceptions are swallowed only
                // once the connection token is cancelled; anything else reaches the caller.
                try
                {
                    qnh.RequireCurrentPririliaLinkConnection(stream, connectionGeneration, cancellationToken);
                    observation.Published = true;
                    onFirstVideoFrame?.Invoke();
                    qnh.PublishPririliaLinkDecodedFrame(stream, connectionGeneration);
                    qnh.PublishForSession(session, AndroidPhoneSourceState.Streaming, observation.DeviceLabel, null, null);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                }
                catch (ObjectDisposedException) when (cancellationToken.IsCancellationRequested)
                {
                }
            }
        }

        /// <summary>
        /// Publishes nothing if the evidence is false. If acceptance completes with false,
        /// PublishDecodedObservation returns on its own checks. Other failures are logged by
        /// exception type name only.
        /// </summary>
        internal async Task AwaitDecodedObservationAsync(PririliaLinkDecodedFrameObservation observation)
        {
            try
            {
                if (!await observation.Evidence.WaitAsync(observation.Cancellation.Token).ConfigureAwait(false))
                {
                    return;
                }

                await observation.ConfiguredFrameAccepted.Task.WaitAsync(observation.Cancellation.Token).ConfigureAwait(false);
                PublishDecodedObservation(observation, true);
            }
            catch (OperationCanceledException) when (observation.Cancellation.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Logger.Log("AndroidPhoneSource", "Decoded-frame evidence unavailable (" + ex.GetType().Name + ")");
            }
            finally
            {
                // After this, cancelling the source throws ObjectDisposedException, which is why
                // Begin and Cancel catch it.
                observation.Cancellation.Dispose();
            }
        }

        /// <summary>
        /// The swap and the sink registration happen under the lock so that a publish cannot see a
        /// half-built observation. The previous observation is cancelled outside the lock.
        /// </summary>
        internal void BeginDecodedObservation(string deviceLabel)
        {
            PririliaLinkDecodedFrameObservation previous;
            PririliaLinkDecodedFrameObservation current;
            lock (decodedObservationGate)
            {
                previous = decodedObservation;
                current = new PririliaLinkDecodedFrameObservation(deviceLabel, cancellationToken);
                decodedObservation = current;
                try
                {
                    current.Evidence = qnh._videoSink.WaitForDecodedFrameAsync(current.Cancellation.Token);
                }
                catch (Exception ex)
                {
                    Logger.Log("AndroidPhoneSource", "Decoded-frame evidence registration failed (" + ex.GetType().Name + ")");
                }
            }

            try
            {
                previous?.Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            // The task is deliberately not awaited. AwaitDecodedObservationAsync catches its own
            // exceptions, so nothing is left unobserved.
            _ = AwaitDecodedObservationAsync(current);
        }

        /// <summary>
        /// Setting the field to null makes any pending publish for the old observation fail its
        /// ReferenceEquals check, even before its cancellation takes effect.
        /// </summary>
        internal void CancelDecodedObservation()
        {
            PririliaLinkDecodedFrameObservation previous;
            lock (decodedObservationGate)
            {
                previous = decodedObservation;
                decodedObservation = null;
            }

            try
            {
                previous?.Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Reports at most once, and only after a first frame time has been recorded.
        /// IsStablePririliaLinkStream judges stability from the frame count and the time elapsed
        /// since that first frame.
        /// </summary>
        internal void ReportStableStreamingIfReady()
        {
            if (stableStreamingReported || firstVideoFrameAt is not DateTime firstAt)
            {
                return;
            }

            if (!IsStablePririliaLinkStream(videoFrameCount, DateTime.UtcNow - firstAt))
            {
                return;
            }

            stableStreamingReported = true;
            onStableStreaming?.Invoke();
        }

        /// <summary>
        /// Sends timestamp 0. The sequence is 0 unless the protocol is SecureV2, which takes the
        /// next outgoing number.
        /// </summary>
        internal byte[] EncodeFirstFrameDisplayedStatus() =>
            PririliaLinkProtocol.Encode(
                PririliaLinkPacketKind.Status,
                PririliaLinkPacketFlags.None,
                0L,
                protocolVersion == PririliaLinkProtocolVersion.SecureV2 ? outgoingSequence.Next() : 0u,
                PririliaLinkProtocol.FirstFrameDisplayedStatus(),
                protocolVersion);
    }

    /// <summary>
    /// An acknowledgement echoes the packet's timestamp. Under SecureV2 it uses the reader's own
    /// outgoing counter; otherwise it echoes the incoming sequence.
    /// </summary>
    private sealed class PririliaLinkPacketContext
    {
        public PririliaLinkPacket packet;
        public atv reader;

        internal byte[] EncodeAcknowledgement() =>
            PririliaLinkProtocol.Encode(
                PririliaLinkPacketKind.Ack,
                PririliaLinkPacketFlags.None,
                packet.PresentationTimestampUs,
                reader.protocolVersion == PririliaLinkProtocolVersion.SecureV2 ? reader.outgoingSequence.Next() : packet.Sequence,
                ReadOnlySpan<byte>.Empty,
                reader.protocolVersion);
    }

    private sealed class PririliaLinkSequenceGapContext
    {
        public uint previous;
        public PririliaLinkPacketContext packetContext;

        /// <summary>
        /// For example, with previous 41 and an incoming sequence of 45, the detail reads "sequence
        /// gap 41-&gt;45".
        /// </summary>
        internal AndroidPhoneSourceStatus WithSequenceGapDetail(AndroidPhoneSourceStatus status) =>
            status with { Detail = $"sequence gap {previous}->{packetContext.packet.Sequence}" };
    }

    private sealed class PririliaLinkHelloContext
    {
        public bool resolvedControlEligibility;
        public string resolvedPeerPlatform;
        public PririliaLinkSequenceGapContext gapContext;

        /// <summary>
        /// Eligibility is published with Volatile.Write. The retained session is read with
        /// Volatile.Read and updated only when one exists.
        /// </summary>
        internal void ApplyControlEligibility()
        {
            AndroidPhoneSourceService service = gapContext.packetContext.reader.qnh;
            Volatile.Write(ref service._pririliaLinkControlEligible, resolvedControlEligibility);
            PririliaLinkRetainedSession retained = Volatile.Read(ref service._retainedPririliaLinkSession);
            if (retained is not null)
            {
                TryUpdateRetainedPririliaLinkControl(ref service._retainedPririliaLinkSession, retained, resolvedPeerPlatform, resolvedControlEligibility);
            }
        }

        /// <summary>
        /// The label is resolved from the protocol version, the secure identity and the hello's
        /// device name.
        /// </summary>
        internal AndroidPhoneSourceStatus WithResolvedDevice(AndroidPhoneSourceStatus status)
        {
            atv reader = gapContext.packetContext.reader;
            return status with
            {
                DeviceLabel = ResolvePririliaLinkDeviceLabel(reader.protocolVersion, reader.secureIdentity, reader.hello.DeviceName),
                PeerPlatform = resolvedPeerPlatform
            };
        }
    }

    private sealed class PririliaLinkHeartbeatEncoder
    {
        public PririliaLinkProtocolVersion protocolVersion;
        public PririliaLinkOutgoingSequence outgoingSequence;

        /// <summary>
        /// Like the status packet, a heartbeat carries timestamp 0 and an empty payload.
        /// </summary>
        internal byte[] EncodeHeartbeat() =>
            PririliaLinkProtocol.Encode(
                PririliaLinkPacketKind.Heartbeat,
                PririliaLinkPacketFlags.None,
                0L,
                protocolVersion == PririliaLinkProtocolVersion.SecureV2 ? outgoingSequence.Next() : 0u,
                ReadOnlySpan<byte>.Empty,
                protocolVersion);
    }
}
