/*
 * Holds the per-operation state that the Android phone source service's connection paths share,
 * and writes the results back onto the owning service. One path connects to the phone over
 * PRIRILIA Link. It publishes a Connecting status, reacts to the server hello and to the stream
 * becoming established, and then receives packets, building acks, keepalives and sequence-gap and
 * peer updates for them. Another path launches the phone-side server through adb and stores its
 * process and sockets on the service. A decoded-frame observation, guarded by one lock, waits for
 * the video sink to decode a frame before Streaming is published.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using Concentus;
using SelvoNor.Audio;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Licensing;
using SelvoNor.Native;

namespace SelvoNor.Services;

public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
{
    private sealed partial record UsbDecodedFrameEvidence;

    private readonly record struct ConnectionMetricsChange(long Sequence, PririliaLinkConnectionSnapshot Snapshot);

    private readonly record struct StatusChange(long Sequence, AndroidPhoneSourceStatus Status);

    /// <summary>
    /// Tracks one attempt to confirm that a video frame was decoded. It has its own cancellation
    /// source linked to the caller's token, so replacing an observation stops only its own waits.
    /// The acceptance source runs continuations asynchronously, so completing it does not run the
    /// waiter inline. Evidence starts as an already completed false, so a failed sink registration
    /// makes AwaitDecodedFrameAsync return without publishing.
    /// </summary>
    private sealed class PririliaLinkDecodedFrameObservation
    {
        public PririliaLinkDecodedFrameObservation(string deviceLabel, CancellationToken cancellationToken)
        {
            DeviceLabel = deviceLabel;
            // This source is cancelled by the outer token or by an explicit Cancel, and
            // AwaitDecodedFrameAsync disposes it when its wait ends.
            Cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            ConfiguredFrameAccepted = new TaskCompletionSource<bool>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            Evidence = Task.FromResult(false);
        }

        internal string DeviceLabel { get; }
        internal CancellationTokenSource Cancellation { get; }
        internal TaskCompletionSource<bool> ConfiguredFrameAccepted { get; }
        internal Task<bool> Evidence { get; set; }
        /// <summary>
        /// It is set only under the receive state's gate, so each observation publishes Streaming
        /// at most once.
        /// </summary>
        internal bool Published { get; set; }
    }

    private sealed record ControlOwner(
        string Serial, Stream Stream, Func<bool> Current);

    [Serializable]
    private sealed class CachedLambdas
    {
        public static Func<char, bool> CharFilter1;
        public static Func<char, bool> CharFilter2;
        public static Func<char, bool> CharFilter3;
        public static Func<char, bool> CharFilter4;
        public static Func<char, bool> CharFilter5;
        public static Func<char, bool> CharFilter6;
        public static Action<string> LogLine;
        public static Func<PririliaLinkPacket, bool> PacketFilter;
        public static Func<AndroidPhoneSourceStatus, AndroidPhoneSourceStatus> StatusProjection;
        public static Func<string, bool> StringFilter1;
        public static Func<string, bool> StringFilter2;
        public static Func<string, bool> StringFilter3;
        public static Func<string, string> StringProjection;
        public static Func<string, bool> StringFilter4;
        public static readonly CachedLambdas Instance = new CachedLambdas();

        /// <summary>
        /// The with expression copies the status and changes only ControlAvailable.
        /// </summary>
        internal AndroidPhoneSourceStatus WithControlAvailable(AndroidPhoneSourceStatus status) => status with
        {
            ControlAvailable = true
        };
    }

    private sealed class PririliaLinkConnectState
    {
        public AndroidPhoneSourceService service;
        public string host;
        public int port;
        public bool initialControlEligibility;
        public PririliaLinkQuickPairResolvedIdentity secureIdentity;
        public PririliaLinkPendingProfile profile;
        public PririliaLinkSecureInvitation secureInvitation;
        public string initialPeerPlatform;
        public string telemetryPeerPlatform;
        public PririliaLinkProtocolVersion protocolVersion;
        public string telemetryVideoBucket;
        public bool telemetryCompleted;
        public DateTime? telemetryStreamingAt;
        public DateTime telemetryStartedAt;
        public string connectionMode;

        /// <summary>
        /// Publishes the start of a connection in a fixed order: the endpoint first, then control
        /// eligibility, then a new retained session, and finally the Connecting status.
        /// </summary>
        internal void PublishConnecting()
        {
            service._pririliaLinkHost = host;
            service._pririliaLinkPort = port;
            Volatile.Write(ref service._pririliaLinkControlEligible, initialControlEligibility);
            ref var retainedSession = ref service._retainedPririliaLinkSession;
            // Interlocked.Increment gives each retained session a distinct, increasing generation,
            // even when callers run at the same time.
            var retainedGeneration = Interlocked.Increment(ref service._nextRetainedPririliaLinkGeneration);
            var retainedDeviceId = secureIdentity?.DeviceId ?? profile?.DeviceId;
            // The secure identity's name comes first, then the trimmed profile name, then a fixed
            // default. For example, a profile name of "  Tablet " becomes "Tablet", and a blank or
            // null name falls back to the default.
            var retainedDeviceName = secureIdentity?.DeviceName
                                     ?? (string.IsNullOrWhiteSpace(profile?.DeviceName) ? "PRIRILIA Link" : profile.DeviceName.Trim());
            // Volatile.Write makes the fully constructed session visible to readers on other
            // threads. The boolean argument records whether a secure invitation was present.
            Volatile.Write(
                ref retainedSession,
                new PririliaLinkRetainedSession(
                    retainedGeneration, retainedDeviceId, retainedDeviceName,
                    host, port, secureInvitation is not null, initialPeerPlatform,
                    initialControlEligibility));
            // The status label is only the secure identity's name, so it can be null here even
            // though the retained session always has a name.
            service.ReplaceStatus(new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Connecting, secureIdentity?.DeviceName,
                $"{host}:{port}", AndroidPhoneSourceTransport.PririliaLink,
                service.IsAudioEnabled ? AndroidPhoneAudioState.Requested : AndroidPhoneAudioState.Disabled,
                false, initialPeerPlatform));
        }
    }

    private sealed class PririliaLinkProfileState
    {
        public PririliaLinkProfileCommitOwner profileOwner;
        public bool hasEstablishedStream;
        public PririliaLinkConnectState connect;

        /// <summary>
        /// Hands this attempt's profile owner to the service's commit policy to retire it.
        /// </summary>
        internal void RetireProfile() => connect.service._pririliaLinkProfileCommitPolicy.Retire(profileOwner);
    }

    private sealed class PririliaLinkAttemptState
    {
        public bool attemptReceivedServerHello;
        public CancellationTokenSource connectionTimeout;
        public PririliaLinkProfileState profile;

        /// <summary>
        /// Marks that the hello arrived and fills the peer platform and video bucket used by the
        /// completion telemetry. CancelAfter replaces any earlier schedule, so the attempt now has
        /// 8 seconds counted from this hello.
        /// </summary>
        internal void OnServerHello(PririliaLinkServerHello hello)
        {
            attemptReceivedServerHello = true;
            profile.connect.telemetryPeerPlatform = ResolvePririliaLinkPeerPlatform(
                profile.connect.protocolVersion, profile.connect.secureIdentity, hello.Platform);
            profile.connect.telemetryVideoBucket = PririliaLinkVideoBucket(hello.Width, hello.Height);
            connectionTimeout.CancelAfter(TimeSpan.FromSeconds(8));
        }

        /// <summary>
        /// Commits the pending profile each time this runs, but the telemetryCompleted flag means
        /// the completion telemetry is sent once per connect state.
        /// </summary>
        internal void OnStreamEstablished()
        {
            profile.hasEstablishedStream = true;
            profile.connect.service.CommitPririliaLinkProfile(profile.profileOwner);
            if (!profile.connect.telemetryCompleted)
            {
                profile.connect.telemetryCompleted = true;
                profile.connect.telemetryStreamingAt = DateTime.UtcNow;
                // The elapsed time is clamped before the int cast, so it cannot overflow. For
                // example, 0.4 ms is reported as 1, and a very long duration is capped at
                // int.MaxValue. The returned task is not awaited.
                TelemetryService.ReportFeatureActionAsync(
                    "pririlia_link", "completed",
                    (int)Math.Clamp((DateTime.UtcNow - profile.connect.telemetryStartedAt).TotalMilliseconds,
                        1, int.MaxValue),
                    outcome: "success", endpointRole: "receiver",
                    devicePlatform: profile.connect.telemetryPeerPlatform,
                    connectionKind: profile.connect.connectionMode,
                    videoBucket: profile.connect.telemetryVideoBucket,
                    audioAvailable: profile.connect.service.IsAudioEnabled);
            }
            // An infinite delay turns off the pending connection timeout, so an established stream
            // is not cancelled by the connect deadline.
            connectionTimeout.CancelAfter(Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Holds the values for one adb launch of the phone-side server. Each Store or Record method
    /// copies its values onto the service's own fields, so the service keeps the selected device,
    /// the process and the sockets.
    /// </summary>
    private sealed class UsbLaunchState
    {
        public string selectedSerial;
        public string deviceLabel;
        public int port;
        public System.Diagnostics.Process serverProcess;
        public string[] adbPrefix;
        public string shellCommand;
        public TcpClient videoClient;
        public TcpClient audioClient;
        public TcpClient controlClient;
        public NetworkStream controlStream;
        public AndroidPhoneSourceService service;

        /// <summary>
        /// Serials are compared ordinally, which makes the match case-sensitive and exact.
        /// </summary>
        internal bool IsSelectedDevice(AdbDeviceInfo device) => string.Equals(
            device.Serial, selectedSerial, StringComparison.Ordinal);

        internal AndroidPhoneSourceStatus WithDeviceLabel(AndroidPhoneSourceStatus status) => status with
        {
            DeviceLabel = deviceLabel
        };

        internal void RecordForward()
        {
            service._forwardedSerial = selectedSerial;
            service._forwardedPort = port;
        }

        /// <summary>
        /// The collection expression spreads the adb prefix ahead of the shell arguments. For
        /// example, a prefix [a, b] produces the arguments [a, b, "shell", shellCommand]. The
        /// process is also stored on the service.
        /// </summary>
        internal void StartServer()
        {
            serverProcess = service._processRunner.Start(
                service.AdbPath,
                [..adbPrefix, "shell", shellCommand]);
            service._serverProcess = serverProcess;
        }

        internal void StoreVideoClient() => service._client = videoClient;

        internal void StoreAudioClient() => service._audioClient = audioClient;

        internal void StoreControlClient()
        {
            service._controlClient = controlClient;
            service._controlStream = controlStream;
        }
    }

    private sealed class LifecyclePoisonState
    {
        public AndroidPhoneSourceService service;
        public string timeoutReason;

        /// <summary>
        /// Poisons the service's lifecycle, passing the timeout reason held in this state.
        /// </summary>
        internal void Poison() => service.PoisonLifecycle(timeoutReason);
    }

    /// <summary>
    /// Receive-loop state for one PRIRILIA Link connection. decodedObservationGate guards
    /// decodedObservation and every observation's Published flag.
    /// </summary>
    private sealed class PririliaLinkReceiveState
    {
        public object decodedObservationGate;
        public AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation decodedObservation;
        public AndroidPhoneSourceService service;
        public Stream stream;
        public long connectionGeneration;
        public CancellationToken cancellationToken;
        public Action onFirstVideoFrame;
        public CancellationTokenSource session;
        public bool stableStreamingReported;
        public DateTime? firstVideoFrameAt;
        public int videoFrameCount;
        public Action onStableStreaming;
        public PririliaLinkProtocolVersion protocolVersion;
        public PririliaLinkQuickPairResolvedIdentity secureIdentity;
        public PririliaLinkServerHello hello;
        public PririliaLinkOutgoingSequence outgoingSequence;

        /// <summary>
        /// Publishes only the current observation, only once, and only after the configured frame
        /// was accepted with a true result. RequireCurrentPririliaLinkConnection runs before
        /// Published is set, so if it throws, the observation stays unpublished. Cancellation and
        /// disposal exceptions are ignored only when the receive token is cancelled; any other
        /// exception propagates.
        /// </summary>
        internal void TryPublishDecodedFrame(AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation observation, bool decoded)
        {
            if (!decoded) return;
            lock (decodedObservationGate)
            {
                if (!ReferenceEquals(decodedObservation, observation)
                    || observation.Published
                    || !observation.ConfiguredFrameAccepted.Task.IsCompletedSuccessfully
                    || !observation.ConfiguredFrameAccepted.Task.Result)
                    return;
                try
                {
                    service.RequireCurrentPririliaLinkConnection(stream, connectionGeneration, cancellationToken);
                    observation.Published = true;
                    onFirstVideoFrame?.Invoke();
                    service.PublishPririliaLinkDecodedFrame(stream, connectionGeneration);
                    service.PublishForSession(session, AndroidPhoneSourceState.Streaming, observation.DeviceLabel, null);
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
        /// Waits first for the sink's decoded-frame evidence and stops if it is false. It then
        /// waits for the configured frame to be accepted; TryPublishDecodedFrame checks that task's
        /// result. An expected cancellation is ignored, and other errors are logged by type name
        /// only.
        /// </summary>
        internal async Task AwaitDecodedFrameAsync(AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation observation)
        {
            try
            {
                if (!await observation.Evidence.WaitAsync(observation.Cancellation.Token).ConfigureAwait(false))
                    return;
                await observation.ConfiguredFrameAccepted.Task.WaitAsync(
                    observation.Cancellation.Token).ConfigureAwait(false);
                TryPublishDecodedFrame(observation, true);
            }
            catch (OperationCanceledException) when (observation.Cancellation.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Logger.Log(
                    "AndroidPhoneSource",
                    "Decoded-frame evidence unavailable (" + ex.GetType().Name + ")");
            }
            finally
            {
                // Disposing here is why the Cancel calls on observations catch
                // ObjectDisposedException.
                observation.Cancellation.Dispose();
            }
        }

        /// <summary>
        /// Swaps in a new observation and registers its sink wait while holding the lock. A
        /// concurrent TryPublishDecodedFrame therefore sees either the old observation or the new
        /// one with its Evidence already set.
        /// </summary>
        internal void BeginDecodedFrameObservation(string deviceLabel)
        {
            AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation replacedObservation;
            AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation nextObservation;
            lock (decodedObservationGate)
            {
                replacedObservation = decodedObservation;
                nextObservation = new AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation(
                    deviceLabel, cancellationToken);
                decodedObservation = nextObservation;
                try
                {
                    nextObservation.Evidence = service._videoSink.WaitForDecodedFrameAsync(
                        nextObservation.Cancellation.Token);
                }
                catch (Exception ex)
                {
                    Logger.Log(
                        "AndroidPhoneSource",
                        "Decoded-frame evidence registration failed (" + ex.GetType().Name + ")");
                }
            }
            try
            {
                // The replaced observation is cancelled outside the lock. Its wait may already
                // have finished and disposed the source.
                replacedObservation?.Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            // The wait is started without being awaited, and AwaitDecodedFrameAsync handles its
            // own exceptions.
            _ = AwaitDecodedFrameAsync(nextObservation);
        }

        /// <summary>
        /// Clearing the field first makes any late TryPublishDecodedFrame fail its reference check,
        /// even before the cancellation lands.
        /// </summary>
        internal void CancelDecodedFrameObservation()
        {
            AndroidPhoneSourceService.PririliaLinkDecodedFrameObservation observation;
            lock (decodedObservationGate)
            {
                observation = decodedObservation;
                decodedObservation = null;
            }
            try
            {
                observation?.Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal void ReportStableStreamingIfReady()
        {
            // Reports at most once, and only after a first frame time exists and
            // IsStablePririliaLinkStream accepts the frame count and elapsed time.
            if (stableStreamingReported
                || firstVideoFrameAt is not { } firstFrameAt
                || !IsStablePririliaLinkStream(videoFrameCount, DateTime.UtcNow - firstFrameAt))
            {
                return;
            }

            // The flag is set before the callback, so a re-entrant call cannot report twice.
            stableStreamingReported = true;
            onStableStreaming?.Invoke();
        }
    }

    private sealed class PririliaLinkPacketState
    {
        public PririliaLinkPacket packet;
        public AndroidPhoneSourceService.PririliaLinkReceiveState receive;

        /// <summary>
        /// Acks echo the packet's timestamp and carry an empty payload. Under SecureV2 they take
        /// the next value of this connection's own outgoing counter; otherwise they echo the
        /// received sequence, so packet 42 is acknowledged as 42.
        /// </summary>
        internal byte[] EncodeAck() => PririliaLinkProtocol.Encode(
            PririliaLinkPacketKind.Ack,
            PririliaLinkPacketFlags.None,
            packet.PresentationTimestampUs,
            receive.protocolVersion == PririliaLinkProtocolVersion.SecureV2
                ? receive.outgoingSequence.Next()
                : packet.Sequence,
            [],
            receive.protocolVersion);
    }

    private sealed class PririliaLinkSequenceGapState
    {
        public uint previous;
        public AndroidPhoneSourceService.PririliaLinkPacketState packetState;

        /// <summary>
        /// For example, a previous sequence of 7 and an incoming 10 gives the detail "sequence gap
        /// 7-&gt;10".
        /// </summary>
        internal AndroidPhoneSourceStatus WithSequenceGap(AndroidPhoneSourceStatus status) => status with
        {
            Detail = $"sequence gap {previous}->{packetState.packet.Sequence}"
        };
    }

    private sealed class PririliaLinkControlState
    {
        public bool resolvedControlEligibility;
        public string resolvedPeerPlatform;
        public AndroidPhoneSourceService.PririliaLinkSequenceGapState gap;

        internal void ApplyControlEligibility()
        {
            // The service-wide eligibility flag is written before the retained session, so readers
            // of the flag see the new value first.
            Volatile.Write(
                ref gap.packetState.receive.service._pririliaLinkControlEligible,
                resolvedControlEligibility);
            // The retained session is updated only if one exists;
            // TryUpdateRetainedPririliaLinkControl receives the instance read here, so a session
            // replaced in the meantime is not touched.
            var retainedSession = Volatile.Read(in gap.packetState.receive.service._retainedPririliaLinkSession);
            if (retainedSession is not null)
            {
                AndroidPhoneSourceService.TryUpdateRetainedPririliaLinkControl(
                    ref gap.packetState.receive.service._retainedPririliaLinkSession, retainedSession,
                    resolvedPeerPlatform, resolvedControlEligibility);
            }
        }

        /// <summary>
        /// The label is resolved from the protocol version, the secure identity and the hello's
        /// device name. The peer platform is the value resolved for control.
        /// </summary>
        internal AndroidPhoneSourceStatus WithResolvedPeer(AndroidPhoneSourceStatus status) => status with
        {
            DeviceLabel = AndroidPhoneSourceService.ResolvePririliaLinkDeviceLabel(
                gap.packetState.receive.protocolVersion, gap.packetState.receive.secureIdentity, gap.packetState.receive.hello.DeviceName),
            PeerPlatform = resolvedPeerPlatform
        };
    }

    private sealed class PririliaLinkKeepAliveState
    {
        public PririliaLinkProtocolVersion protocolVersion;
        public PririliaLinkOutgoingSequence outgoingSequence;
        public Func<byte[]> encodePacket;

        /// <summary>
        /// Keepalives carry timestamp 0 and an empty payload. Under SecureV2 they take the next
        /// outgoing sequence, shared with acks when the same counter is passed in; otherwise the
        /// sequence is 0.
        /// </summary>
        internal byte[] EncodeKeepAlive() => PririliaLinkProtocol.Encode(
            PririliaLinkPacketKind.KeepAlive,
            PririliaLinkPacketFlags.None,
            0,
            protocolVersion == PririliaLinkProtocolVersion.SecureV2
                ? outgoingSequence.Next() : 0,
            [],
            protocolVersion);
    }
}
