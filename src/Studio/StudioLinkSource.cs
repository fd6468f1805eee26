/*
 * Connects a phone link transport to the studio's native capture pipeline, with a native decoder
 * for video and a native mix track for audio. StudioLinkSource owns an AndroidPhoneSourceService
 * and gives it a video sink and an audio sink. It starts the transport, waits for authentication
 * admission, then runs a watchdog that polls decoder health. Transport statuses are filtered
 * before being republished, and failure and disposal are one-way flags that silence later
 * publishing and bump the route revision. Both sinks map remote microsecond timestamps onto the
 * host monotonic clock through one shared timeline guarded by a lock.
 */
using System.Runtime.InteropServices;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal static partial class StudioLinkNative
{
    private const string Dll = "capture_core";
    /// <summary>
    /// Returns a status code and a decoder handle; the video sink treats a negative code as failure
    /// and uses handle 0 to mean "no decoder running".
    /// </summary>
    [LibraryImport(Dll)] internal static partial int cc_studio_link_start(int source, int width, int height, double fps, ulong epoch, out ulong handle);
    [LibraryImport(Dll)] internal static unsafe partial int cc_studio_link_config(ulong handle, byte* bytes, int length);
    [LibraryImport(Dll)] internal static unsafe partial int cc_studio_link_push(ulong handle, byte* bytes, int length, long ptsUs, long hostTimestamp100ns, int keyFrame);
    /// <summary>
    /// Reports the last decoded frame time in 100 ns host units; the watchdog and
    /// WaitForDecodedFrameAsync both treat a negative code as failure.
    /// </summary>
    [LibraryImport(Dll)] internal static partial int cc_studio_link_status(ulong handle, out long lastFrame100ns);
    [LibraryImport(Dll)] internal static partial int cc_studio_link_stop(ulong handle);
}

/// <summary>
/// _closed, _started and _failed are int flags that only ever go from 0 to 1, set through
/// Interlocked so concurrent callers agree on who flipped them.
/// </summary>
internal sealed class StudioLinkSource : IAsyncDisposable
{
    private readonly LinkVideoSink _video; private readonly LinkAudioSink _audio;
    private readonly AndroidPhonePairingCredentialStore _pairingCredentialStore = new(DistributionChannel.LocalDataRoot);
    private readonly AndroidPhoneSourceService _service; private readonly object _clockGate = new();
    /// <summary>
    /// The timeline is shared by the video and audio sinks and is only touched under _clockGate,
    /// through TryMap and ResetTimeline.
    /// </summary>
    private readonly StudioLinkTimeline _timeline = new(); private CancellationTokenSource? _cancellation; private Task? _transport, _watchdog;
    /// <summary>
    /// Raw last status from the service, stored even after failure so the watchdog always sees the
    /// newest transport state.
    /// </summary>
    private AndroidPhoneSourceStatus _transportStatus = new(AndroidPhoneSourceState.Stopped, null, null, AndroidPhoneSourceTransport.None, AndroidPhoneAudioState.Unknown, false, null);
    /// <summary>
    /// _routeRevision starts at 1 and is incremented by Fail and DisposeAsync, so readers comparing
    /// revisions notice that this route stopped being usable.
    /// </summary>
    private AndroidPhoneSourceStatus? _publishedStatus; private long _routeRevision = 1; private int _closed, _started, _failed;

    internal AndroidPhoneSourceService PhoneSource => _service;
    /// <summary>
    /// Once anything has been published the filtered status wins; the raw transport status shows
    /// only before the first Publish.
    /// </summary>
    internal AndroidPhoneSourceStatus CurrentStatus => Volatile.Read(ref _publishedStatus) ?? Volatile.Read(ref _transportStatus);
    internal PhoneAIControlService PhoneControl { get; }
    internal long RouteRevision => Interlocked.Read(ref _routeRevision);
    /// <summary>
    /// Before a start both _cancellation and _transport are null, so this is false; it becomes true
    /// only while the transport task is still running uncancelled.
    /// </summary>
    internal bool RetainsDestination => Volatile.Read(ref _closed) == 0 && Volatile.Read(ref _failed) == 0 && _cancellation is { IsCancellationRequested: false } && _transport is { IsCompleted: false };
    /// <summary>
    /// Requires a published Streaming state, which appears only after the decoder has produced a
    /// frame, either in TransportStatusChanged or through the watchdog's promotion.
    /// </summary>
    internal bool ControlReady => Volatile.Read(ref _closed) == 0 && Volatile.Read(ref _failed) == 0 &&
        Volatile.Read(ref _publishedStatus)?.State == AndroidPhoneSourceState.Streaming && _service.PririliaLinkControlEligible;
    internal event EventHandler<AndroidPhoneSourceStatus>? StatusChanged;
    internal IReadOnlyList<PririliaLinkDiscoveredDevice> DiscoveredDevices => _service.DiscoveredPririliaLinkDevices;

    internal StudioLinkSource(int source, ulong epoch, Func<bool> access, PririliaLinkIngressAdmissionRegistry ingressRegistry, Func<int> ingressLimit)
    {
        // Sources 1 to 7 are accepted, so the audio track source + 1 falls in 2 to 8; excluding
        // ulong.MaxValue also keeps the epoch + 1 used by LinkAudioSink.Close from wrapping to
        // zero.
        if (source is < 1 or >= 8 || epoch == 0 || epoch == ulong.MaxValue) throw new ArgumentOutOfRangeException();
        ArgumentNullException.ThrowIfNull(access); ArgumentNullException.ThrowIfNull(ingressRegistry); ArgumentNullException.ThrowIfNull(ingressLimit);
        _audio = new LinkAudioSink(this, source + 1, epoch); _video = new LinkVideoSink(this, source, epoch);
        // Endpoints that pair successfully are remembered in the credential store under the local
        // data root.
        _service = new AndroidPhoneSourceService(_video, surfaceHandle: null, mediaElement: null, _audio,
            pairingCredentialStore: endpoint => _pairingCredentialStore.Remember(endpoint))
        { LinkAccessProvider = access, LinkIngressLimitProvider = ingressLimit, LinkIngressRegistry = ingressRegistry };
        // The handler is removed again in DisposeAsync.
        PhoneControl = new PhoneAIControlService(_service, Guid.NewGuid()); _service.StatusChanged += TransportStatusChanged;
    }

    internal async Task StartAsync(string host, int port, string pairingCode, PririliaLinkPendingProfile? profile = null, CancellationToken cancellationToken = default)
    {
        // The shared _started flag makes either start method single-shot; a start that later fails
        // still leaves it at 1, so the instance cannot be restarted.
        if (Volatile.Read(ref _closed) != 0 || Interlocked.CompareExchange(ref _started, 1, 0) != 0) throw new InvalidOperationException("Link source is already started or closed.");
        // The host must parse as an address accepted by the private IPv4 policy, the port must be
        // 1 to 65535, and the service must accept the pairing code.
        if (!System.Net.IPAddress.TryParse(host, out var address) || !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(address) ||
            port is < 1 or > 65535 || !AndroidPhoneSourceService.IsValidPairingCode(pairingCode)) throw new ArgumentException("Link requires a private IPv4 address, port and six-digit pairing code.");
        // The linked source lets the caller's token, Fail and DisposeAsync all stop the transport
        // and the watchdog.
        _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken); var token = _cancellation.Token;
        Publish(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Connecting, null, null, AndroidPhoneSourceTransport.PririliaLink, AndroidPhoneAudioState.Unknown, false));
        // Completed by the transport once it authenticates; asynchronous continuations keep the
        // awaiting start method from resuming inline on the transport's callback.
        var admitted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Not awaited here: the transport keeps running after the start returns and is awaited in
        // DisposeAsync.
        _transport = RunTransportAsync(address.ToString(), port, pairingCode, profile, null, null, token, admitted);
        // If admission faults or is cancelled, the linked source is cancelled so the transport
        // unwinds, and the exception is rethrown without starting the watchdog.
        try { await admitted.Task.WaitAsync(token).ConfigureAwait(false); }
        catch { try { _cancellation.Cancel(); } catch (ObjectDisposedException) { } throw; }
        _watchdog = Task.Run(() => WatchDecoderAsync(token));
    }

    internal async Task StartSecureAsync(PririliaLinkSecureInvitation invitation, PririliaLinkQuickPairResolvedIdentity identity,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(invitation);
        ArgumentNullException.ThrowIfNull(identity);
        // The feature gate and invitation validation run before the _started flag is claimed, so a
        // rejected invitation leaves the source startable.
        PririliaLinkSecurityV2FeatureGate.RequireEnabled();
        invitation.Validate();
        if (Volatile.Read(ref _closed) != 0 || Interlocked.CompareExchange(ref _started, 1, 0) != 0) throw new InvalidOperationException("Link source is already started or closed.");
        _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken); var token = _cancellation.Token;
        Publish(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Connecting, null, null, AndroidPhoneSourceTransport.PririliaLink, AndroidPhoneAudioState.Unknown, false));
        var admitted = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // An empty pairing code and no profile are passed because the invitation and identity
        // carry the credentials.
        _transport = RunTransportAsync(invitation.Host, invitation.Port, "", null, invitation, identity, token, admitted);
        try { await admitted.Task.WaitAsync(token).ConfigureAwait(false); }
        catch { try { _cancellation.Cancel(); } catch (ObjectDisposedException) { } throw; }
        _watchdog = Task.Run(() => WatchDecoderAsync(token));
    }

    private async Task RunTransportAsync(string host, int port, string pairingCode, PririliaLinkPendingProfile? profile,
        PririliaLinkSecureInvitation? secureInvitation, PririliaLinkQuickPairResolvedIdentity? secureIdentity, CancellationToken token, TaskCompletionSource admitted)
    {
        try
        {
            // onAuthenticated resolves the admission; the reason string tells a manual pairing
            // apart from a secure QR one.
            await _service.StartPririliaLinkWithProfileAsync(host, port, pairingCode, profile, token,
                admissionReason: secureInvitation is null ? "manual" : "secure_qr",
                onAuthenticated: () => admitted.TrySetResult(),
                secureInvitation: secureInvitation, secureIdentity: secureIdentity).ConfigureAwait(false);
            // If the service returns normally without ever authenticating, the waiting start fails
            // instead of hanging.
            if (!admitted.Task.IsCompleted) admitted.TrySetException(new InvalidOperationException("PRIRILIA Link ended before receiving-source admission."));
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { admitted.TrySetCanceled(token); }
        catch (Exception exception) { admitted.TrySetException(exception); Fail("pririlia_link.source_unavailable"); }
        finally { _video.Stop(); _audio.Suspend(); }
    }
    /// <summary>
    /// Runs on the service's status callback; the raw status is stored before the closed or failed
    /// check so the watchdog can still read it.
    /// </summary>
    private void TransportStatusChanged(object? sender, AndroidPhoneSourceStatus status) {
        Volatile.Write(ref _transportStatus, status);
        if (Volatile.Read(ref _failed) != 0 || Volatile.Read(ref _closed) != 0) return;
        // Streaming is held back as WaitingForVideo until the decoder reports a frame; the
        // watchdog promotes it later.
        if (status.State == AndroidPhoneSourceState.Streaming && !_video.HasDecodedFrame) {
            status = status with { State = AndroidPhoneSourceState.WaitingForVideo };
        }
        Publish(status with { Detail = null });
    }

    private void Publish(AndroidPhoneSourceStatus status)
    {
        // After close nothing is published, and after failure only Error statuses pass, so a late
        // transport update cannot overwrite the failure.
        if (Volatile.Read(ref _closed) != 0 || (Volatile.Read(ref _failed) != 0 && status.State != AndroidPhoneSourceState.Error)) return;
        // A status equal to the one already published raises no event, and the event runs
        // synchronously on the caller's thread.
        if (Interlocked.Exchange(ref _publishedStatus, status) != status) StatusChanged?.Invoke(this, status);
    }
    private void Fail(string reason)
    {
        // Only the first failure counts, and it is ignored after disposal.
        if (Volatile.Read(ref _closed) != 0 || Interlocked.Exchange(ref _failed, 1) != 0) return; Interlocked.Increment(ref _routeRevision);
        Publish(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Error, null, reason, AndroidPhoneSourceTransport.PririliaLink, AndroidPhoneAudioState.Unknown, false, null));
        // The source may already be disposed by DisposeAsync, so ObjectDisposedException is
        // swallowed.
        try { _cancellation?.Cancel(); } catch (ObjectDisposedException) { }
    }
    private async Task WatchDecoderAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(500, cancellationToken).ConfigureAwait(false);
                var (started, code, startedAt, lastFrame) = _video.Health();
                // Skipped while no decoder handle exists, for example before the service starts
                // video or between decoder restarts.
                if (!started) continue;
                var now = StudioSession.Monotonic100ns();
                // 50_000_000 units of 100 ns is 5 s: a decoder started at time t with no frame
                // fails at the first poll after t + 5 s, and so does any negative status code.
                if (code < 0 || now - Math.Max(startedAt, lastFrame) > 50_000_000) { Fail("pririlia_link.decoder_unavailable"); return; }
                // Promotes Buffering or WaitingForVideo to Streaming once at least one frame has
                // been decoded.
                if (lastFrame > 0 && Volatile.Read(ref _transportStatus) is { State: AndroidPhoneSourceState.Buffering or AndroidPhoneSourceState.WaitingForVideo } streaming)
                    Publish(streaming with { State = AndroidPhoneSourceState.Streaming, Detail = null });
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { }
        catch { Fail("pririlia_link.decoder_unavailable"); }
    }
    /// <summary>
    /// Both sinks call this concurrently, so the mapping is serialised; a false result is turned
    /// into a discontinuity exception by the caller.
    /// </summary>
    private bool TryMap(long remoteUs, out long host100ns) { lock (_clockGate) return _timeline.TryMap(remoteUs, StudioSession.Monotonic100ns(), out host100ns); }
    /// <summary>
    /// Called when a new video decoder starts, so the new stream's timestamps are mapped from
    /// scratch.
    /// </summary>
    private void ResetTimeline() { lock (_clockGate) _timeline.Reset(); }

    public async ValueTask DisposeAsync()
    {
        if (Interlocked.Exchange(ref _closed, 1) != 0) return;
        Interlocked.Increment(ref _routeRevision);
        List<Exception>? failures = null;
        // Each step's exception is collected rather than thrown, so every later teardown step
        // still runs.
        async Task CleanupAsync(Func<Task> cleanup) { try { await cleanup().ConfigureAwait(false); } catch (Exception exception) { (failures ??= []).Add(exception); } }
        void Cleanup(Action cleanup) { try { cleanup(); } catch (Exception exception) { (failures ??= []).Add(exception); } }
        Cleanup(() => PhoneControl.SetWorkspaceScope(null));
        await CleanupAsync(() => PhoneControl.DisposeAsync().AsTask()).ConfigureAwait(false);
        Cleanup(() => _service.StatusChanged -= TransportStatusChanged);
        // Cancelling ends the transport and the watchdog, whose cancellation paths return quietly
        // before they are awaited below.
        Cleanup(() => _cancellation?.Cancel());
        Cleanup(_audio.Close);
        // The video close and service disposal run on the thread pool, off the caller's context.
        await CleanupAsync(() => Task.Run(async () => { _video.Close(); await _service.DisposeAsync().ConfigureAwait(false); })).ConfigureAwait(false);
        var transport = _transport; if (transport is not null) await CleanupAsync(() => transport).ConfigureAwait(false);
        var watchdog = _watchdog; if (watchdog is not null) await CleanupAsync(() => watchdog).ConfigureAwait(false);
        // The token source is disposed last, after both tasks finished; earlier Cancel calls
        // elsewhere tolerate ObjectDisposedException because of this.
        Cleanup(() => _cancellation?.Dispose());
        if (failures is { Count: > 0 }) throw new AggregateException("Studio link source shutdown failed.", failures);
    }

    /// <summary>
    /// _generation invalidates in-flight starts and frame waits whenever Stop or another start
    /// runs; _handle 0 means no decoder.
    /// </summary>
    private sealed class LinkVideoSink(StudioLinkSource owner, int source, ulong epoch) : IAndroidVideoSink
    {
        private readonly object _gate = new(); private ulong _handle; private long _generation, _startedAt; private bool _closed;
        internal bool HasDecodedFrame => Health().LastFrame > 0;
        public async Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                // Any previous decoder is stopped, audio suspended and the timeline reset, so the
                // new stream starts with fresh timestamp mapping.
                cancellationToken.ThrowIfCancellationRequested(); Stop(); owner._audio.Suspend(); owner.ResetTimeline();
                long generation; lock (_gate) { if (_closed) throw new ObjectDisposedException(nameof(LinkVideoSink)); generation = ++_generation; }
                int result = StudioLinkNative.cc_studio_link_start(source, width, height, fps, epoch, out var handle);
                if (result < 0) throw new InvalidDataException("Link decoder did not initialize.");
                // The handle is kept only if no Stop, Close, newer start or cancellation happened
                // during the unlocked native call.
                bool published; lock (_gate) { published = !_closed && generation == _generation && !cancellationToken.IsCancellationRequested; if (published) { _handle = handle; _startedAt = StudioSession.Monotonic100ns(); } }
                // A rejected handle is stopped at once; the caller sees cancellation if it was
                // requested, otherwise ObjectDisposedException.
                if (!published) { if (StudioLinkNative.cc_studio_link_stop(handle) < 0) throw new InvalidOperationException("Link decoder cleanup failed after rejected start."); cancellationToken.ThrowIfCancellationRequested(); throw new ObjectDisposedException(nameof(LinkVideoSink)); }
            }, cancellationToken).ConfigureAwait(false);
        }
        public unsafe void SetConfiguration(ReadOnlySpan<byte> annexB)
        {
            lock (_gate)
            {
                // Configuration arriving before a decoder starts or after it stops is dropped
                // silently.
                if (_closed || _handle == 0) return;
                fixed (byte* pointer = annexB) if (StudioLinkNative.cc_studio_link_config(_handle, pointer, annexB.Length) < 0)
                    throw new InvalidDataException("Link configuration exceeds the decoder resource budget.");
            }
        }
        public unsafe void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame)
        {
            lock (_gate)
            {
                if (_closed || _handle == 0) return;
                // Mapping runs while holding this sink's lock and then the clock lock, always in
                // that order.
                if (!owner.TryMap(presentationTimestampUs, out var hostTimestamp)) throw new InvalidDataException("Link timestamp discontinuity.");
                fixed (byte* pointer = annexB) if (StudioLinkNative.cc_studio_link_push(_handle, pointer, annexB.Length, presentationTimestampUs, hostTimestamp, keyFrame ? 1 : 0) < 0)
                    throw new InvalidDataException("Link video packet is invalid.");
            }
        }
        /// <summary>
        /// Takes a baseline frame time, then polls every 25 ms until it advances; a close, restart
        /// or native error returns false, and cancellation during the delay throws.
        /// </summary>
        public async Task<bool> WaitForDecodedFrameAsync(CancellationToken cancellationToken)
        {
            ulong handle; long generation;
            lock (_gate) { if (_closed || _handle == 0) return false; handle = _handle; generation = _generation; }
            var baselineResult = StudioLinkNative.cc_studio_link_status(handle, out var baselineLastFrame);
            // Rechecked after the unlocked native call, because the handle may have been stopped
            // or replaced meanwhile.
            lock (_gate) { if (_closed || handle != _handle || generation != _generation) return false; }
            if (baselineResult < 0) return false;
            while (!cancellationToken.IsCancellationRequested)
            {
                var result = StudioLinkNative.cc_studio_link_status(handle, out var lastFrame);
                lock (_gate) { if (_closed || handle != _handle || generation != _generation) return false; }
                if (result < 0) return false;
                if (lastFrame > baselineLastFrame) return true;
                await Task.Delay(25, cancellationToken).ConfigureAwait(false);
            }
            return false;
        }
        /// <summary>
        /// Returns default, so Started is false, when there is no decoder or when the handle
        /// changed or closed during the native status call.
        /// </summary>
        internal (bool Started, int Code, long StartedAt, long LastFrame) Health()
        {
            ulong handle; long startedAt; lock (_gate) { handle = _handle; startedAt = _startedAt; }
            if (handle == 0) return default;
            var code = StudioLinkNative.cc_studio_link_status(handle, out var lastFrame);
            lock (_gate) return _closed || _handle != handle ? default : (true, code, startedAt, lastFrame);
        }
        public void Stop()
        {
            // Bumping the generation makes pending starts and waits stale; the native stop runs
            // outside the lock.
            ulong handle; lock (_gate) { _generation++; handle = _handle; _handle = 0; _startedAt = 0; }
            if (handle != 0 && StudioLinkNative.cc_studio_link_stop(handle) < 0) throw new InvalidOperationException("Link decoder stop failed.");
        }
        /// <summary>
        /// _closed is set before stopping, so a concurrent start cannot publish a new handle
        /// afterwards.
        /// </summary>
        internal void Close() { lock (_gate) _closed = true; Stop(); }
    }

    /// <summary>
    /// Places audio by counting frames from an origin host time at 48 kHz, and resynchronises when
    /// real timestamps drift too far.
    /// </summary>
    private sealed class LinkAudioSink(StudioLinkSource owner, int track, ulong epoch) : IAndroidAudioSink
    {
        private readonly object _gate = new(); private readonly StudioLinkPcmConverter _converter = new();
        private bool _active, _closed; private long _origin, _frames;
        public Task StartAsync(int sampleRate, int bitsPerSample, int channels, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only 16-bit input is accepted; counters are reset and the mix track stopped, so
            // playback restarts from the next packet's timestamp.
            lock (_gate) { if (_closed) throw new ObjectDisposedException(nameof(LinkAudioSink)); if (bitsPerSample != 16) throw new InvalidDataException("Link audio requires signed 16-bit PCM."); _converter.Configure(sampleRate, channels); _origin = _frames = 0; _active = true; StudioNative.cc_studio_audio_track_stop(track, epoch); }
            return Task.CompletedTask;
        }
        public unsafe void PushPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs)
        {
            lock (_gate)
            {
                if (_closed || !_active) return;
                // Empty converter output returns before any timestamp mapping, so it never
                // triggers a discontinuity.
                var samples = _converter.Convert(pcmS16Le, presentationTimestampUs); if (samples.Length == 0) return;
                if (!owner.TryMap(presentationTimestampUs, out var hostTimestamp)) throw new InvalidDataException("Link audio timestamp discontinuity.");
                // An origin of 0 marks the first packet after a start, suspend or resync.
                if (_origin == 0) _origin = hostTimestamp;
                // 48_000 frames after the origin gives 48_000 * 10_000_000 / 48_000 = 10_000_000,
                // which is 1 s later.
                var expected = _origin + _frames * 10_000_000 / 48_000;
                // Drift over 2_500_000 units (250 ms) re-anchors the origin at this packet and
                // stops the track before offering it.
                if (Math.Abs((double)expected - hostTimestamp) > 2_500_000) { _origin = hostTimestamp; _frames = 0; expected = hostTimestamp; StudioNative.cc_studio_audio_track_stop(track, epoch); }
                fixed (short* pointer = samples)
                for (var offset = 0; offset < samples.Length; offset += 1920)
                {
                    var count = Math.Min(1920, samples.Length - offset);
                    // Chunks are 1920 interleaved stereo samples, 20 ms at 48 kHz; the offset in
                    // samples is turned into time at 96_000 samples per second, so offset 1920
                    // adds 200_000 (20 ms).
                    if (StudioNative.cc_studio_offer_audio_track(track, (byte*)(pointer + offset), count * sizeof(short), 48000, 2, expected + offset * 10_000_000L / 96_000, epoch) < 0)
                        throw new InvalidDataException("Link mix input is unavailable.");
                }
                // Samples are interleaved stereo, so two shorts make one frame.
                _frames += samples.Length / 2;
            }
        }
        /// <summary>
        /// Keeps the sink inactive until the next StartAsync, which drops pushed PCM until then.
        /// </summary>
        public void Suspend() { lock (_gate) { _active = false; _origin = _frames = 0; StudioNative.cc_studio_audio_track_stop(track, epoch); } }
        public void Stop() => Suspend();
        /// <summary>
        /// Permanent: afterwards StartAsync throws and PushPcm drops all data.
        /// </summary>
        internal void Close() { lock (_gate) { _closed = true; _active = false; StudioNative.cc_studio_audio_track_stop(track, epoch + 1); } }
    }
}
