/*
 * Shares one monitor's desktop as H.264 video, plus optional loopback PCM audio, with receivers on
 * the local network over TCP, and announces itself with UDP broadcast beacons once a second.
 * Starting takes an optional sender reservation, then opens the listener, starts native capture,
 * starts audio, and launches the accept and discovery loops. The native encoded-frame callback
 * fans packets out to per-receiver queues. Each accepted socket must pass subnet and pending-slot
 * checks, then either a TLS session or a plaintext hello carrying a six-digit pairing code, before
 * a SenderClient with its own send loop is admitted under _gate. A session generation counter and
 * the _lifecycle semaphore serialize start, stop, access revocation and capture loss, and a stop
 * that cannot finish in time blocks the next start until background retirement ends.
 */
using System.Collections.Concurrent;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Threading.Channels;
using NAudio.Wave;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// Process-wide sender reached through Instance; every public start and stop path runs under
/// _lifecycle, while frame, audio and receiver paths share state under _gate.
/// </summary>
internal sealed class WindowsDesktopSenderService : IAsyncDisposable
{
    /// <summary>
    /// Settings key read by IsFeatureEnabled with a default of true, so the sender is on unless the
    /// stored value is false.
    /// </summary>
    private const string FeatureKey = "PririliaLink.WindowsDesktopSender.Enabled";
    /// <summary>
    /// TCP port bound on every IPv4 interface; the same value goes into discovery beacons and
    /// secure invitations so receivers know where to connect.
    /// </summary>
    private const int Port = 39871;
    /// <summary>
    /// UDP port that directed-broadcast beacons are sent to; nothing listens on it here.
    /// </summary>
    private const int DiscoveryPort = 39872;
    /// <summary>
    /// Upper bound on concurrent in-flight handshakes; with 8 already pending, the next accepted
    /// socket is closed at once instead of waiting.
    /// </summary>
    private const int MaxPendingHandshakes = 8;
    /// <summary>
    /// Minimum gap between expected handshake-rejection log lines; rejections inside the window are
    /// only counted.
    /// </summary>
    private const long HandshakeRejectionLogIntervalMs = 5000;

    public static WindowsDesktopSenderService Instance { get; } = new();

    /// <summary>
    /// Guards _snapshot, _clients, the cached configurations, _maximumReceivers and _fps;
    /// PublishLocked raises Changed while this lock is held.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Single-entry lock that serializes start, stop, capture-loss recovery and revocation cleanup,
    /// so no two of them tear down or build resources at the same time.
    /// </summary>
    private readonly SemaphoreSlim _lifecycle = new(1, 1);
    // A hostile peer is intentionally allowed to spend only a bounded amount of connection state
    // here; accept drains backpressure into rejection instead of growing an unbounded queue.
    private readonly SemaphoreSlim _pendingHandshakeSlots = new(
        MaxPendingHandshakes,
        MaxPendingHandshakes);
    /// <summary>
    /// Tracks handshake tasks started by the accept loop so stop can wait for them before releasing
    /// the reservation.
    /// </summary>
    private readonly PendingHandshakeRegistry _pendingHandshakes = new();
    /// <summary>
    /// Per-address attempt limiter consulted before each handshake; its state is cleared on every
    /// stop.
    /// </summary>
    private readonly PririliaLinkHandshakeRateLimiter _handshakeRateLimiter = new();
    /// <summary>
    /// How long stop waits for the accept and discovery loops before handing their completion to
    /// background retirement.
    /// </summary>
    private static readonly TimeSpan ListenerDrainDeadline = TimeSpan.FromSeconds(2);
    /// <summary>
    /// How long stop waits for pending handshakes after the accept loop has ended.
    /// </summary>
    private static readonly TimeSpan HandshakeDrainDeadline = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Admitted receivers keyed by SenderClient.Id; entries leave through RemoveClient or the bulk
    /// clear in StopResourcesAsync.
    /// </summary>
    private readonly Dictionary<Guid, SenderClient> _clients = [];
    /// <summary>
    /// Holds a background retirement started by an incomplete stop; StopResourcesAsync refuses to
    /// run until it reports completion.
    /// </summary>
    private readonly SenderRetirementCoordinator _retirement = new();
    /// <summary>
    /// Cancels the accept loop, discovery loop, handshakes and every receiver send loop of the
    /// current session; it is swapped out atomically on stop.
    /// </summary>
    private CancellationTokenSource? _sessionCancellation;
    private TcpListener? _listener;
    private UdpClient? _discoverySocket;
    private Task? _acceptTask;
    private Task? _discoveryTask;
    private PririliaLinkSecureServerSession? _secureServerSession;
    /// <summary>
    /// Frame rate reported in SERVER_HELLO; set from the quality settings on start and reset to 30
    /// on stop.
    /// </summary>
    private int _fps = 30;
    private int _maximumReceivers = 1;
    private WasapiLoopbackCapture? _audioCapture;
    /// <summary>
    /// Idle snapshot with empty code and address, zero receivers and no invitation; the same shape
    /// is republished after a clean user stop.
    /// </summary>
    private WindowsDesktopSenderSnapshot _snapshot = new(
        WindowsDesktopSenderState.Idle, "", "", 0, 0, 0, null, null, PririliaLinkProtocolVersion.LegacyV1, false);
    /// <summary>
    /// Held in a field until native stop has completed, so the delegate handed to native capture
    /// stays reachable while native code may still call it.
    /// </summary>
    private CaptureCore.DesktopEncodedFrameCallback? _encodedCallback;
    /// <summary>
    /// Latest SPS/PPS extracted from a keyframe; a receiver stays unactivated until this is
    /// non-null.
    /// </summary>
    private byte[]? _videoConfiguration;
    /// <summary>
    /// JSON audio description, non-null only when loopback capture started with one or two
    /// channels; it also sets hasAudio in SERVER_HELLO.
    /// </summary>
    private byte[]? _audioConfiguration;
    private int _width;
    private int _height;
    /// <summary>
    /// Caller-supplied admission check; null counts as allowed in CanAdmitReceiver.
    /// </summary>
    private Func<bool>? _creationAdmission;
    /// <summary>
    /// Caller-supplied live receiver allowance; when null, CurrentReceiverLimit falls back to
    /// _maximumReceivers.
    /// </summary>
    private Func<int>? _receiverAllowance;
    /// <summary>
    /// Sender-level hold; receiver holds are acquired from it, and it is released last during
    /// retirement.
    /// </summary>
    private CreationReservation? _senderReservation;
    /// <summary>
    /// Native monotonic time taken at start; video and audio timestamps are sent relative to it.
    /// </summary>
    private long _sessionEpochUs;
    /// <summary>
    /// Incremented once by each start and once by each stop; callbacks and background work carrying
    /// an older value do nothing.
    /// </summary>
    private long _sessionGeneration;
    /// <summary>
    /// Tick count of the last emitted rejection log, updated by compare-exchange so concurrent
    /// handshakes emit at most one line per window.
    /// </summary>
    private long _lastHandshakeRejectionLogMs;
    private int _suppressedHandshakeRejectionLogs;

    public event EventHandler<WindowsDesktopSenderSnapshot>? Changed;
    public event Action? ReceiverLimitReached;
    public Func<bool>? LinkAccessProvider { get; set; }
    /// <summary>
    /// Clamps through RuntimeLinkReceiverLimit; the value only matters while no receiver allowance
    /// delegate is set.
    /// </summary>
    public void UpdateMaximumReceivers(int maximumReceivers)
    {
        lock (_gate)
            _maximumReceivers = WindowsCreationAllowance.RuntimeLinkReceiverLimit(maximumReceivers);
    }

    /// <summary>
    /// Returns true unless the stored setting is false; in that case the variable must equal
    /// exactly "1".
    /// </summary>
    public static bool IsFeatureEnabled
    {
        get
        {
            // The primary service is enabled for every public build. The legacy environment switch
            // remains as a safe escape hatch for local/debug hosts only. It is not a product entitlement.
            return AppSettings.Instance.Get(FeatureKey, true)
                || string.Equals(Environment.GetEnvironmentVariable("PRIRILIA_WINDOWS_DESKTOP_SENDER"), "1", StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Persist the user's explicit opt-in. Feature flags never silently enable production paths.
    /// </summary>
    internal static void EnableForUserRequest() => AppSettings.Instance.Set(FeatureKey, true);

    public WindowsDesktopSenderSnapshot Snapshot
    {
        // Read under _gate so a caller never sees a snapshot half-way through a PublishLocked
        // assignment.
        get { lock (_gate) return _snapshot; }
    }

    /// <summary>
    /// Legacy entry point: no TLS, and receivers authenticate with a plaintext six-digit pairing
    /// code.
    /// </summary>
    public Task StartAsync(IntPtr monitorHandle, WindowsDesktopSenderQuality requestedQuality, bool hasProMembership, int maximumReceivers, Func<bool>? creationAdmission = null, Func<int>? receiverAllowance = null, Func<Task<CreationReservation>>? reserveSender = null)
        => StartCoreAsync(monitorHandle, requestedQuality, hasProMembership, maximumReceivers, creationAdmission, receiverAllowance, reserveSender, secureProtocol: false);

    /// <summary>
    /// Temporary trusted-LAN v2 bootstrap. The previous StartAsync is deliberately unchanged for the
    /// current v1 fallback until other senders share this TLS implementation.
    /// </summary>
    internal Task StartSecureAsync(IntPtr monitorHandle, WindowsDesktopSenderQuality requestedQuality, bool hasProMembership, int maximumReceivers, Func<bool>? creationAdmission = null, Func<int>? receiverAllowance = null, Func<Task<CreationReservation>>? reserveSender = null)
    {
        // Throws before any lifecycle work if the secure protocol gate is closed, leaving state
        // untouched.
        PririliaLinkSecurityV2FeatureGate.RequireEnabled();
        return StartCoreAsync(monitorHandle, requestedQuality, hasProMembership, maximumReceivers, creationAdmission, receiverAllowance, reserveSender, secureProtocol: true);
    }

    /// <summary>
    /// Shared start path. Failures before the inner try leave the snapshot as it was; failures
    /// inside it trigger full cleanup and a Failed snapshot.
    /// </summary>
    private async Task StartCoreAsync(IntPtr monitorHandle, WindowsDesktopSenderQuality requestedQuality, bool hasProMembership, int maximumReceivers, Func<bool>? creationAdmission, Func<int>? receiverAllowance, Func<Task<CreationReservation>>? reserveSender, bool secureProtocol)
    {
        // These two checks run before taking _lifecycle, so a disabled or unauthorized caller
        // never waits behind a running stop.
        if (!IsFeatureEnabled)
            throw new InvalidOperationException("Windows desktop sender is disabled by the experimental feature flag.");
        if (LinkAccessProvider?.Invoke() != true)
            throw new UnauthorizedAccessException(L10n.L("pririlia_link/account_access_required"));

        await _lifecycle.WaitAsync();
        try
        {
            // Only 1 through 4 receivers are accepted; this throw happens before any resources
            // exist, so nothing needs cleanup.
            if (maximumReceivers is < 1 or > 4 || creationAdmission?.Invoke() == false)
                throw new CreationReservationException("QUOTA_UNAVAILABLE");

            lock (_gate)
            {
                // A second start while sharing or preparing is a no-op; its quality, limits and
                // delegates are ignored.
                if (_snapshot.State is WindowsDesktopSenderState.Sharing or WindowsDesktopSenderState.Preparing)
                    return;
            }

            // Clears anything left by an earlier failed session. If background retirement is still
            // pending, this throws and start aborts with a Failed snapshot.
            try { await StopResourcesAsync(publishIdle: false); }
            catch (Exception stopError)
            {
                PublishFailure(stopError);
                throw;
            }

            lock (_gate)
            {
                _maximumReceivers = maximumReceivers;
                // Preparing is published before any awaits, so a concurrent start arriving after
                // this returns early at the check above.
                PublishLocked(_snapshot with { State = WindowsDesktopSenderState.Preparing, Error = null });
            }
            _creationAdmission = creationAdmission;
            _receiverAllowance = receiverAllowance;

            // StopResourcesAsync above already incremented the counter, so a start from generation
            // 4 leaves it at 6, and the callbacks capture 6.
            var generation = Interlocked.Increment(ref _sessionGeneration);
            var cancellation = new CancellationTokenSource();
            _sessionCancellation = cancellation;
            // Random value from 0 to 999999, zero-padded, so 4821 becomes "004821"; secure
            // sessions use an empty code and rely on TLS instead.
            var code = secureProtocol ? string.Empty : RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

            try
            {
                // The creation hold is scarce production state. Acquire it before opening listeners:
                // a sender rejected by admission changes must not leave a listener or capture graph behind.
                _senderReservation = reserveSender is null ? null : await reserveSender();
                // The reservation await may take time; losing admission here lands in the catch
                // below, which cleans up and publishes Failed.
                if (!CanAdmitReceiver()) throw new OperationCanceledException("Sharing admission changed");
                Logger.Log("PririliaLinkDesktopSender", "Start phase=listener");
                _listener = new TcpListener(IPAddress.Any, Port);
                // Backlog of 8 queued connections; this is separate from the pending-handshake
                // limit applied after accept.
                _listener.Start(8);
                var secureSession = secureProtocol ? new PririliaLinkSecureServerSession() : null;
                _secureServerSession = secureSession;
                // Captured before native capture starts, so early frame timestamps are small
                // non-negative offsets.
                _sessionEpochUs = CaptureCore.cc_desktop_sender_monotonic_time_us();
                InitializeEncodedCallback(generation);
                var nativeEncodedCallback = _encodedCallback ?? throw new InvalidOperationException("Desktop encoder callback was not initialized.");

                Logger.Log("PririliaLinkDesktopSender", "Start phase=native_capture");
                var effectiveQuality = WindowsDesktopSenderQualityPolicy.Effective(
                    requestedQuality,
                    hasProMembership,
                    WindowsDesktopSenderQualityPolicy.IsUltraExperimentEnabled,
                    WindowsDesktopSenderQualityPolicy.IsDebugQualityOverrideEnabled);
                var settings = WindowsDesktopSenderQualityPolicy.Settings(effectiveQuality);
                // The native start call runs on the thread pool, so the caller's thread is not
                // blocked while capture and the encoder are set up.
                var capturePreparation = await Task.Run(() =>
                {
                    var result = CaptureCore.cc_desktop_sender_start_monitor(
                        monitorHandle,
                        settings.MaximumWidth,
                        settings.MaximumHeight,
                        settings.FramesPerSecond,
                        settings.Bitrate,
                        nativeEncodedCallback,
                        out var nativeWidth,
                        out var nativeHeight);
                    return (HResult: result, Width: nativeWidth, Height: nativeHeight);
                });
                // A failing HRESULT becomes an exception here, sending control to the cleanup
                // catch with the native resources partly started.
                Marshal.ThrowExceptionForHR(capturePreparation.HResult);
                // Admission is checked again because native start may take long enough for access
                // or quota to be withdrawn.
                if (!CanAdmitReceiver()) throw new OperationCanceledException("Sharing admission changed");
                _width = capturePreparation.Width;
                _height = capturePreparation.Height;
                _fps = settings.FramesPerSecond;
                Logger.Log("PririliaLinkDesktopSender", $"Start phase=native_ready size={_width}x{_height} " +
                    $"fps={settings.FramesPerSecond} bitrate={settings.Bitrate}");

                // Audio failure is only logged inside StartAudioCapture; sharing continues with
                // video alone and hasAudio false.
                StartAudioCapture();
                Logger.Log("PririliaLinkDesktopSender", "Start phase=audio_ready");
                // Both loops share the session token; the accept loop keeps the pairing code for
                // its whole lifetime.
                _acceptTask = AcceptLoopAsync(code, secureSession, cancellation.Token);
                _discoveryTask = DiscoveryLoopAsync(generation, secureSession, cancellation.Token);

                var address = FindPrivateIPv4Address();
                // Only after this publish does OnEncodedFrame forward frames; frames encoded
                // earlier are dropped by its Sharing check.
                lock (_gate)
                    PublishLocked(new WindowsDesktopSenderSnapshot(
                        WindowsDesktopSenderState.Sharing,
                        code,
                        address,
                        0,
                        _width,
                        _height,
                        null,
                        secureSession?.CreateInvitation(address, Port).ToUriString(),
                        secureProtocol ? PririliaLinkProtocolVersion.SecureV2 : PririliaLinkProtocolVersion.LegacyV1,
                        TransportEncrypted: secureProtocol));
                Logger.Log("PririliaLinkDesktopSender",
                    $"Started {_width}x{_height}, receivers={_maximumReceivers}");
            }
            catch (Exception error)
            {
                Logger.Error("PririliaLinkDesktopSender", error, "Start failed");
                Exception? cleanupFailure = null;
                // Start failure cleanup also needs a quiescent stop; if that fails too, the
                // cleanup error decides the published message and both errors are thrown together.
                try { await StopResourcesAsync(publishIdle: false); }
                catch (Exception stopError)
                {
                    cleanupFailure = stopError;
                    Logger.Error("PririliaLinkDesktopSender", stopError, "Cleanup after sender start failure did not quiesce");
                }
                PublishFailure(cleanupFailure ?? error);
                if (cleanupFailure is not null)
                    throw new AggregateException("Pririlia Link sender start and cleanup both failed.", error, cleanupFailure);
                throw;
            }
        }
        finally
        {
            // Released on every path, including the early return for an already-running share.
            _lifecycle.Release();
        }
    }

    /// <summary>
    /// Builds a fresh delegate per start; frames from an older native session carry an outdated
    /// generation and are ignored by OnEncodedFrame.
    /// </summary>
    private unsafe void InitializeEncodedCallback(long generation)
    {
        // Capture only the generation so callbacks from a replaced native session are ignored.
        _encodedCallback = (data, length, timestampUs, keyFrame) =>
        {
            OnEncodedFrame(generation, data, length, timestampUs, keyFrame);
        };
    }

    /// <summary>
    /// User stop: on success the snapshot returns to Idle, otherwise it stays Failed and the error
    /// propagates.
    /// </summary>
    public async Task StopAsync()
    {
        await _lifecycle.WaitAsync();
        try
        {
            await StopResourcesAsync(publishIdle: true);
        }
        catch (Exception error)
        {
            // Cleanup is still best-effort, but a screen must not revert to its normal local preview
            // while native cleanup, capture, accept, discovery, or a bounded receiver releases remain
            // outstanding. The service remains Failed until the retained cleanup quiesces.
            PublishFailure(error);
            throw;
        }
        finally { _lifecycle.Release(); }
    }

    /// <summary>
    /// Tears down in a fixed order: invalidate callbacks, cancel loops, close sockets and audio,
    /// stop native capture, retire receivers, then wait for loops and handshakes before releasing
    /// shared sessions and the reservation.
    /// </summary>
    private async Task StopResourcesAsync(bool publishIdle)
    {
        // An earlier background retirement still owns the secure session and reservation;
        // proceeding would release or replace state it has not finished with.
        if (!await _retirement.TryConsumeCompletedAsync())
            throw new SenderLifecycleNotQuiescentException($"retirement=pending pending={_pendingHandshakes.Count}");

        // Invalidation is intentionally synchronous: callbacks for the old native encoder
        // and capture stream are ignored before resources are released.
        Interlocked.Increment(ref _sessionGeneration);
        // The exchange leaves exactly one path owning this token source; a second stop finds null
        // and cancels nothing.
        var cancellation = Interlocked.Exchange(ref _sessionCancellation, null);
        cancellation?.Cancel();

        // Close the listener first. AcceptLoopAsync may still have already-accepted sockets,
        // so sender clients are disposed separately below.
        try { _listener?.Stop(); } catch { }
        _listener = null;
        // Disposing the UDP socket interrupts a beacon send that cancellation alone might not.
        try { _discoverySocket?.Dispose(); } catch { }
        _discoverySocket = null;

        try { _audioCapture?.StopRecording(); } catch { }
        _audioCapture?.Dispose();
        _audioCapture = null;

        Logger.Log("PririliaLinkDesktopSender", "Stop phase=native_capture");
        // Native stop runs on the thread pool; the callback field is cleared only after it
        // returns, so late native calls still reach a live delegate.
        await Task.Run(CaptureCore.cc_desktop_sender_stop);

        Logger.Log("PririliaLinkDesktopSender", "Stop phase=native_complete");
        _encodedCallback = null;

        SenderClient[] activeClients;
        // The client list is copied and cleared under the lock, so RemoveClient calls made during
        // disposal find nothing and publish no count change.
        lock (_gate)
        {
            activeClients = [.. _clients.Values];
            _clients.Clear();
            _videoConfiguration = null;
            _audioConfiguration = null;
            _fps = 30;
            _handshakeRateLimiter.Reset();
        }
        // Receiver disposal starts now and runs while the loops are being awaited, and is awaited
        // after them.
        var clientRetirement = Task.WhenAll(activeClients.Select(client => client.DisposeAsync().AsTask()));

        var acceptStopped = await AwaitLoopShutdownAsync(_acceptTask, ListenerDrainDeadline);
        var discoveryStopped = await AwaitLoopShutdownAsync(_discoveryTask, ListenerDrainDeadline);
        // Handshakes are drained only when accept has stopped; a live accept loop could still add
        // new ones after the drain.
        var handshakesDrained = acceptStopped && await _pendingHandshakes.DrainAsync(HandshakeDrainDeadline);
        await clientRetirement;

        // Incomplete shutdown keeps the secure session and reservation alive in a background task
        // and throws, so callers publish Failed rather than Idle.
        if (!acceptStopped || !discoveryStopped || !handshakesDrained)
        {
            Logger.Log("PririliaLinkDesktopSender", $"Stop retirement continuing in background accept={acceptStopped} " +
                $"discovery={discoveryStopped} handshakes={handshakesDrained} " +
                $"pending={_pendingHandshakes.Count}");
            // The token source is passed along so it is disposed only after the slow loops have
            // observed it.
            _retirement.Begin(CompleteRetirementAsync(cancellation));
            throw new SenderLifecycleNotQuiescentException($"accept={acceptStopped} discovery={discoveryStopped} " +
                $"handshakes={handshakesDrained} pending={_pendingHandshakes.Count}");
        }

        await FinalizeRetiredResourcesAsync(cancellation);
        // Start and capture-loss paths pass false because they publish their own Preparing or
        // Failed state afterwards.
        if (publishIdle)
        {
            lock (_gate)
                PublishLocked(new WindowsDesktopSenderSnapshot(
                    WindowsDesktopSenderState.Idle, "", "", 0, 0, 0, null, null, PririliaLinkProtocolVersion.LegacyV1, false));
        }
    }

    /// <summary>
    /// Waits without a deadline for the loops and every pending handshake, then performs the same
    /// finalization a quick stop would have done.
    /// </summary>
    private async Task CompleteRetirementAsync(CancellationTokenSource? cancellation)
    {
        await ObserveLoopCompletionAsync(_acceptTask);
        await ObserveLoopCompletionAsync(_discoveryTask);
        await _pendingHandshakes.DrainCompletelyAsync();
        await FinalizeRetiredResourcesAsync(cancellation);
        Logger.Log("PririliaLinkDesktopSender", "Background stop retirement completed");
    }

    /// <summary>
    /// Releases the secure session before the reservation; errors from either are logged and do not
    /// stop the remaining steps.
    /// </summary>
    private async Task FinalizeRetiredResourcesAsync(CancellationTokenSource? cancellation)
    {
        _acceptTask = null;
        _discoveryTask = null;
        var retiredSecureSession = Interlocked.Exchange(ref _secureServerSession, null);
        try { retiredSecureSession?.Dispose(); }
        catch (Exception error) { Logger.Error("PririliaLinkDesktopSender", error, "Secure session retirement failed"); }
        try { cancellation?.Dispose(); } catch { }

        // The quota row is released last. The caller serializes generation changes, so a retried
        // quiescence pass cannot accidentally release a newer application session's hold.
        var reservation = Interlocked.Exchange(ref _senderReservation, null);
        if (reservation is not null)
        {
            try { await reservation.DisposeAsync(); }
            catch (Exception error) { Logger.Error("PririliaLinkDesktopSender", error, "Sender reservation retirement failed"); }
        }
        _creationAdmission = null;
        _receiverAllowance = null;
    }

    /// <summary>
    /// Waits for a loop and swallows its fault or cancellation; only completion matters to
    /// retirement.
    /// </summary>
    private static async Task ObserveLoopCompletionAsync(Task? task)
    {
        if (task is null) return;
        try { await task; }
        catch { }
    }

    /// <summary>
    /// Returns true when the task finishes within the timeout, faulted or not, and false only on a
    /// timeout; a null task counts as stopped.
    /// </summary>
    private static async Task<bool> AwaitLoopShutdownAsync(Task? task, TimeSpan timeout)
    {
        if (task is null) return true;
        try
        {
            await task.WaitAsync(timeout);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
        catch
        {
            // Any other exception comes from the task itself, which has then completed, so this
            // reports true.
            return task.IsCompleted;
        }
    }

    /// <summary>
    /// Maps lifecycle and quota errors to localized messages and shows other errors' own text;
    /// code, address and invitation are kept while the receiver count drops to zero.
    /// </summary>
    private void PublishFailure(Exception error)
    {
        var message = error switch
        {
            SenderLifecycleNotQuiescentException => L10n.L("pririlia_link/desktop_cleanup_failed"),
            CreationReservationException quota => L10n.L(quota.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY"
                ? "windows/tiers/quota_busy"
                : "windows/tiers/quota_unavailable"),
            _ => error.Message
        };
        lock (_gate)
            PublishLocked(_snapshot with
            {
                State = WindowsDesktopSenderState.Failed,
                Error = message,
                ReceiverCount = 0
            });
    }

    /// <summary>
    /// Set of handshake tasks, each removed by its own observer when it finishes, so Count reflects
    /// work still running.
    /// </summary>
    private sealed class PendingHandshakeRegistry
    {
        private readonly object _gate = new();
        private readonly HashSet<Task> _operations = [];
        public int Count { get { lock (_gate) return _operations.Count; } }

        public void Track(Task operation, Action<Exception> observeFault)
        {
            ArgumentNullException.ThrowIfNull(operation);
            ArgumentNullException.ThrowIfNull(observeFault);
            // The task is added before its observer starts, so a task that completes instantly is
            // still added first and removed afterwards.
            lock (_gate) _operations.Add(operation);
            _ = ObserveAndRemoveAsync(operation, observeFault);
        }

        private async Task ObserveAndRemoveAsync(Task operation, Action<Exception> observeFault)
        {
            // Awaiting here observes every fault, so a failed handshake never goes unobserved.
            try { await operation.ConfigureAwait(false); }
            catch (Exception error)
            {
                // Receiver-socket disposal during service stop is an expected cancellation path.
                try { observeFault(error); } catch { }
            }
            finally
            {
                lock (_gate) _operations.Remove(operation);
            }
        }

        /// <summary>
        /// Wait until the set is empty or the deadline expires. A pending handshake cannot be
        /// meaningfully canceled while reading the first packet, so a timeout is reported as an
        /// uncertain cleanup result instead of publishing a misleadingly clean Idle state.
        /// </summary>
        public async Task<bool> DrainAsync(TimeSpan timeout)
        {
            // Loops because handshakes can be added while earlier ones finish; with a 10 s timeout
            // and a first batch taking 3 s, the next batch gets the remaining 7 s.
            if (timeout < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(timeout));
            var started = Stopwatch.GetTimestamp();
            while (true)
            {
                Task[] current;
                lock (_gate) current = [.. _operations];
                if (current.Length == 0) return true;

                var all = Task.WhenAll(current);
                if (!all.IsCompleted)
                {
                    var remaining = timeout - Stopwatch.GetElapsedTime(started);
                    // A zero remaining budget, or the delay winning the race, reports an unclean
                    // drain without waiting further.
                    if (remaining <= TimeSpan.Zero ||
                        await Task.WhenAny(all, Task.Delay(remaining)).ConfigureAwait(false) != all)
                    {
                        return false;
                    }
                }
                // Faults were already reported through observeFault, so the drain ignores them.
                try { await all.ConfigureAwait(false); }
                catch { }
                // Completion of WhenAll does not mean the removal continuations have run yet;
                // yielding lets them clear the set before it is copied again.
                await Task.Yield();
            }
        }

        /// <summary>
        /// Background variant with no deadline, used by retirement once accept can no longer add
        /// work.
        /// </summary>
        public async Task DrainCompletelyAsync()
        {
            while (true)
            {
                Task[] current;
                lock (_gate) current = [.. _operations];
                if (current.Length == 0) return;
                try { await Task.WhenAll(current).ConfigureAwait(false); }
                catch { }
                await Task.Yield();
            }
        }
    }

    /// <summary>
    /// Signals that shutdown was deferred; PublishFailure maps it to the cleanup-failed message
    /// rather than its detail text.
    /// </summary>
    private sealed class SenderLifecycleNotQuiescentException : InvalidOperationException
    {
        public SenderLifecycleNotQuiescentException(string detail)
            : base($"Pririlia Link sender lifecycle did not quiesce ({detail}).")
        {
        }
    }

    /// <summary>
    /// Accepts one socket at a time and hands each to a tracked handshake task, so a slow peer
    /// never blocks later accepts.
    /// </summary>
    private async Task AcceptLoopAsync(string pairingCode, PririliaLinkSecureServerSession? secureSession, CancellationToken cancellationToken)
    {
        // The listener is nulled by stop; checking it here ends the loop even if cancellation has
        // not been observed yet.
        while (!cancellationToken.IsCancellationRequested && _listener is not null)
        {
            TcpClient socket;
            try { socket = await _listener.AcceptTcpClientAsync(cancellationToken); }
            catch (OperationCanceledException) { break; }
            catch (ObjectDisposedException) { break; }
            catch (Exception error) { Logger.Error("PririliaLinkDesktopSender", error, "Accept failed"); break; }

            // Rejects peers that are not usable private IPv4 addresses or that sit outside the
            // subnet of the local address they reached.
            if (socket.Client.RemoteEndPoint is not IPEndPoint remote ||
                !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(remote.Address) ||
                !IsAcceptedPeerOnSameActiveLanSubnet(socket.Client))
            {
                // Defense in depth for firewall/profile overrides and bind-any listeners: drain the
                // raw backlog cheaply before TCP/TLS, pairing work, or any session allocation.
                try { socket.Dispose(); } catch { }
                continue;
            }
            // Non-blocking slot grab; with all slots taken the socket is closed at once, so
            // backpressure turns into rejection.
            if (!_pendingHandshakeSlots.Wait(0))
            {
                try { socket.Dispose(); } catch { }
                continue;
            }
            _pendingHandshakes.Track(
                AuthorizeWithPendingSlotAsync(socket, pairingCode, secureSession, cancellationToken),
                error => Logger.Error("PririliaLinkDesktopSender", error, "Pending receiver handshake ended unexpectedly"));
        }
    }

    /// <summary>
    /// The slot is returned in finally, so every completed or failed handshake frees capacity for
    /// the next connection.
    /// </summary>
    private async Task AuthorizeWithPendingSlotAsync(TcpClient socket, string pairingCode, PririliaLinkSecureServerSession? secureSession, CancellationToken sessionCancellation)
    {
        try { await AuthorizeAsync(socket, pairingCode, secureSession, sessionCancellation); }
        finally { _pendingHandshakeSlots.Release(); }
    }

    /// <summary>
    /// Authenticates one receiver and, if quota and limits allow, hands the socket, stream and
    /// receiver hold to a new SenderClient; on any failure everything it acquired is released here.
    /// </summary>
    private async Task AuthorizeAsync(TcpClient socket, string pairingCode, PririliaLinkSecureServerSession? secureSession, CancellationToken sessionCancellation)
    {
        // The address text keys the rate limiter; a socket without an IP endpoint shares the
        // "unknown" key.
        var remoteAddress = (socket.Client.RemoteEndPoint as IPEndPoint)?.Address.ToString() ?? "unknown";
        using var handshakeCancellation = CancellationTokenSource.CreateLinkedTokenSource(sessionCancellation);
        // Five seconds covers normal Wi-Fi jitter without letting one silent peer hold a pending slot
        // indefinitely.
        handshakeCancellation.CancelAfter(TimeSpan.FromSeconds(5));
        // These three locals track what this method still owns; each is nulled once ownership
        // passes to SenderClient, so the finally block releases only what was not handed over.
        CreationReservation? receiverReservation = null;
        SenderClient? client = null;
        Stream? rejectedTransport = null;
        try
        {
            // Over-limit peers are closed before any stream read or TLS work.
            if (!_handshakeRateLimiter.MayAttempt(remoteAddress, DateTimeOffset.UtcNow))
            {
                // Avoid formatting/logging address-keyed state.
                LogHandshakeRejection(new UnauthorizedAccessException("Too many pairing attempts."));
                socket.Dispose();
                return;
            }
            // Disables Nagle batching so small control packets and frame chunks are sent without
            // coalescing delay.
            socket.NoDelay = true;
            var protocolVersion = secureSession is null ? PririliaLinkProtocolVersion.LegacyV1 : PririliaLinkProtocolVersion.SecureV2;
            Stream stream;
            if (secureSession is not null)
            {
                // The authenticated stream replaces the raw network stream for all later reads and
                // writes.
                var authenticated = await secureSession.AuthenticateAsync(socket.GetStream(), handshakeCancellation.Token);
                stream = authenticated.Item1;
            }
            else
            {
                // Only compatibility mode performs plaintext HELLO+CODE; a secured receiver is
                // authenticated by the TLS session instead.
                stream = socket.GetStream();
                var parser = new PririliaLinkPacketParser(PririliaLinkProtocolVersion.LegacyV1);
                var buffer = new byte[4096];
                PririliaLinkPacket? hello = null;
                // Reads 4096-byte chunks until the parser yields a complete packet; only the first
                // packet is examined, and EOF before it ends the handshake.
                while (hello is null)
                {
                    var read = await stream.ReadAsync(buffer.AsMemory(), handshakeCancellation.Token);
                    if (read == 0) throw new EndOfStreamException();
                    hello = parser.Append(buffer.AsSpan(0, read)).FirstOrDefault();
                }
                if (hello.Kind != PririliaLinkPacketKind.ClientHello)
                    throw new InvalidDataException("Expected Pririlia Link CLIENT_HELLO.");
                using var document = JsonDocument.Parse(hello.Payload);
                var root = document.RootElement;
                // Both fields must match exactly with ordinal comparison; a missing field throws
                // KeyNotFoundException, which counts as a failed attempt.
                if (!string.Equals(root.GetProperty("role").GetString(), "receiver", StringComparison.Ordinal) ||
                    !string.Equals(root.GetProperty("pairingCode").GetString(), pairingCode, StringComparison.Ordinal))
                {
                    throw new UnauthorizedAccessException("Invalid pairing code.");
                }
            }

            // From here the authenticated stream is owned locally, so any rejection disposes it in
            // finally.
            rejectedTransport = stream;
            // Success is recorded after authentication but before quota checks, so a quota
            // rejection does not count against the peer.
            _handshakeRateLimiter.RecordSuccess(remoteAddress);
            // Captured so the later check can detect that the sender hold was replaced or released
            // while this handshake awaited.
            var senderReservation = _senderReservation;
            // Validate before acquiring the receiver reservation outside the sender gate.
            // Admission changes immediately below revalidate under that gate before insertion.
            if (!CanAdmitReceiver()) throw new CreationReservationException("QUOTA_UNAVAILABLE");

            if (senderReservation is not null)
            {
                // Uses the handshake token, so a stalled reservation service is bounded by the
                // same five-second budget.
                receiverReservation = await senderReservation
                    .AcquireRelatedReceiverAsync(handshakeCancellation.Token);
            }
            bool limitReached;
            lock (_gate)
            {
                // The sender generation does not change for every receiver, but sharing can be
                // halted while authentication/reservation was in flight. Recheck under the gate
                // immediately before insertion so no receiver exists outside a committed share.
                if (sessionCancellation.IsCancellationRequested ||
                    !CanAdmitReceiver() ||
                    receiverReservation?.CanAdmit == false ||
                    !ReferenceEquals(senderReservation, _senderReservation))
                {
                    throw new OperationCanceledException("Receiver admission changed");
                }
                // A live allowance of 2 with 2 receivers already connected sets limitReached, and
                // no client is created.
                limitReached = _clients.Count >= CurrentReceiverLimit();
                if (!limitReached)
                {
                    client = new SenderClient(socket, stream, protocolVersion, RemoveClient, receiverReservation);
                    // Ownership has moved into the sender. A cancellation between here and RunAsync
                    // must release through SenderClient rather than double-releasing the local token.
                    rejectedTransport = null;
                    receiverReservation = null;
                    _clients.Add(client.Id, client);
                    // A new receiver may change what the secure invitation must carry, so it is
                    // regenerated under the same lock.
                    if (secureSession is not null) RefreshSecureInvitationLocked(secureSession);
                    PublishReceiverCountLocked();
                    // Activation sends hello and configuration only if a keyframe configuration
                    // exists; otherwise the next keyframe activates this receiver.
                    ActivateClientLocked(client);
                }
            }
            // The rejected receiver gets an error packet whose sequence is 1 for secure streams
            // and 0 for legacy ones, then the throw routes it through normal rejection cleanup.
            if (limitReached)
            {
                try { ReceiverLimitReached?.Invoke(); } catch { }
                await stream.WriteAsync(PririliaLinkProtocol.Encode(
                    PririliaLinkPacketKind.Error,
                    PririliaLinkPacketFlags.None,
                    0,
                    protocolVersion == PririliaLinkProtocolVersion.SecureV2 ? 1u : 0u,
                    Encoding.UTF8.GetBytes("Receiver limit reached"),
                    protocolVersion), handshakeCancellation.Token);
                throw new InvalidOperationException("receiver_limit_reached");
            }
            if (client is null) throw new InvalidOperationException("Pririlia Link client admission failed.");
            // The send loop follows the session token, not the handshake token, which is disposed
            // when this method returns.
            _ = client.RunAsync(sessionCancellation);
            // Asks the encoder for a keyframe so the newcomer soon gets configuration and a
            // decodable frame.
            CaptureCore.cc_desktop_sender_request_keyframe();
        }
        catch (Exception error)
        {
            // Only authentication, protocol and parsing errors count as failed attempts;
            // cancellation, I/O and quota errors do not.
            if (error is AuthenticationException or UnauthorizedAccessException or InvalidDataException
                or JsonException or KeyNotFoundException)
            {
                _handshakeRateLimiter.RecordFailure(remoteAddress, DateTimeOffset.UtcNow);
            }
            // The client is non-null only when the failure came after admission; disposing it also
            // releases its receiver hold and removes it from _clients.
            if (client is not null) await client.DisposeAsync();
            // A strict entitlement denial is operator-visible without being mislabeled as a code failure.
            if (error is CreationReservationException quota &&
                quota.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY")
            {
                try { ReceiverLimitReached?.Invoke(); } catch { }
            }
            LogHandshakeRejection(error);
            try { socket.Dispose(); } catch { }
        }
        finally
        {
            // Once admitted, SenderClient owns the transport and the receiver reservation.
            if (rejectedTransport is not null)
            {
                try { await rejectedTransport.DisposeAsync(); }
                catch (Exception error) { Logger.Error("PririliaLinkDesktopSender", error, "Rejected receiver transport cleanup failed"); }
            }
            // Still non-null when the hold was acquired but the receiver was never admitted.
            if (receiverReservation is not null) await receiverReservation.DisposeAsync();
        }
    }

    /// <summary>
    /// The live allowance wins over the stored maximum, and both pass through the same runtime
    /// clamp.
    /// </summary>
    private int CurrentReceiverLimit() => WindowsCreationAllowance.RuntimeLinkReceiverLimit(_receiverAllowance?.Invoke() ?? _maximumReceivers);

    /// <summary>
    /// Every condition is evaluated on each call, so a revoked access, admission, sender hold or
    /// zero limit blocks new receivers immediately.
    /// </summary>
    private bool CanAdmitReceiver() => LinkAccessProvider?.Invoke() == true
        && (_creationAdmission?.Invoke() ?? true)
        && (_senderReservation?.CanAdmit ?? true)
        && CurrentReceiverLimit() > 0;

    /// <summary>
    /// Unexpected errors are always logged in full; expected ones are throttled to one line per
    /// 5000 ms. A rejection at 10000 logs; rejections at 11000 and 12000 are counted; the next
    /// after 15000 logs with suppressed=2.
    /// </summary>
    private void LogHandshakeRejection(Exception error)
    {
        var expected = error is OperationCanceledException
            or CreationReservationException
            or EndOfStreamException
            or InvalidDataException
            or AuthenticationException
            or UnauthorizedAccessException
            or SocketException
            or IOException
            or JsonException
            or KeyNotFoundException
            || (error is InvalidOperationException ex && ex.Message == "receiver_limit_reached");
        if (!expected)
        {
            Logger.Error("PririliaLinkDesktopSender", error, "Handshake rejected");
            return;
        }

        var now = Environment.TickCount64;
        var previous = Interlocked.Read(ref _lastHandshakeRejectionLogMs);
        // A failed compare-exchange means another thread logged in this window, so this rejection
        // is counted instead.
        if (now - previous < HandshakeRejectionLogIntervalMs ||
            Interlocked.CompareExchange(ref _lastHandshakeRejectionLogMs, now, previous) != previous)
        {
            Interlocked.Increment(ref _suppressedHandshakeRejectionLogs);
            return;
        }

        var suppressed = Interlocked.Exchange(ref _suppressedHandshakeRejectionLogs, 0);
        Logger.Log("PririliaLinkDesktopSender", $"Handshake rejected type={error.GetType().Name} suppressed={suppressed}");
    }

    /// <summary>
    /// Sends SERVER_HELLO, then the video configuration, then the audio configuration if present,
    /// exactly once per receiver; all are non-droppable so queue trimming keeps them.
    /// </summary>
    private void ActivateClientLocked(SenderClient client)
    {
        if (_videoConfiguration is null || client.Activated) return;
        client.Activated = true;
        var hello = JsonSerializer.SerializeToUtf8Bytes(new
        {
            senderName = Environment.MachineName,
            platform = "Windows",
            width = _width,
            height = _height,
            maximumFrameRate = _fps,
            videoCodec = "h264",
            rotation = 0,
            hasAudio = _audioConfiguration is not null
        });
        client.Enqueue(PririliaLinkPacketKind.ServerHello, PririliaLinkPacketFlags.None, 0, hello, false);
        client.Enqueue(PririliaLinkPacketKind.VideoConfiguration,
            PririliaLinkPacketFlags.ConfigurationChanged, 0, _videoConfiguration, false);
        if (_audioConfiguration is not null)
        {
            client.Enqueue(PririliaLinkPacketKind.AudioConfiguration,
                PririliaLinkPacketFlags.None, 0, _audioConfiguration, false);
        }
    }

    /// <summary>
    /// Native callback. It validates generation, access and state, copies the frame, refreshes
    /// configuration on keyframes, then queues the frame to every activated receiver under _gate.
    /// </summary>
    private unsafe void OnEncodedFrame(long generation, byte* data, int length,
        long timestampUs, int keyFrame)
    {
        // Drop callbacks from a native session that was replaced or may still be shutting down.
        if (generation != Volatile.Read(ref _sessionGeneration)) return;
        // Admission may have been revoked while the native sender drains.
        if (LinkAccessProvider?.Invoke() != true)
            return;
        // Runs recovery on the thread pool because it awaits _lifecycle and native stop, which
        // must not happen on the native callback thread.
        if (timestampUs < 0)
        {
            // A negative timestamp signals an unrecoverable source/encoder loss. Exit the native session
            // through the normal quiescent path and do not report a user-requested stop;
            // otherwise the service could remain visually "Sharing" with no producer.
            _ = Task.Run(() => HandleNativeCaptureStoppedAsync(generation));
            return;
        }
        // A null pointer or empty length carries no frame and is ignored.
        if ((nint)data == 0 || length <= 0) return;

        // Times are made session-relative and clamped: with epoch 5000000 and a frame at 5033000,
        // the receiver sees 33000.
        timestampUs = Math.Max(0, timestampUs - Volatile.Read(ref _sessionEpochUs));
        // Copied once into a managed array; configuration extraction and every receiver's Enqueue
        // read this copy.
        var encoded = new byte[length];
        Marshal.Copy((nint)data, encoded, 0, length);
        lock (_gate)
        {
            // Frames arriving while Preparing, Failed or Idle are discarded, so nothing reaches
            // receivers outside a committed share.
            if (_snapshot.State != WindowsDesktopSenderState.Sharing)
                return;
            if (keyFrame != 0)
            {
                // Only SPS and PPS units are kept; a keyframe without them leaves the previous
                // configuration in place.
                var configuration = ExtractAnnexBConfiguration(encoded);
                if (configuration.Length > 0)
                {
                    _videoConfiguration = configuration;
                    foreach (var client in _clients.Values)
                    {
                        // Receivers still waiting for configuration are activated here; activated
                        // receivers get the new configuration ahead of this keyframe.
                        ActivateClientLocked(client);
                        if (client.Activated)
                            client.Enqueue(PririliaLinkPacketKind.VideoConfiguration,
                                PririliaLinkPacketFlags.ConfigurationChanged, timestampUs, configuration, false);
                    }
                }
            }

            // Non-keyframes are droppable under queue pressure, while keyframes are kept so the
            // receiver can resume decoding.
            foreach (var client in _clients.Values.Where(item => item.Activated))
            {
                client.Enqueue(PririliaLinkPacketKind.VideoFrame,
                    keyFrame != 0 ? PririliaLinkPacketFlags.KeyFrame : PririliaLinkPacketFlags.None,
                    timestampUs, encoded, droppable: keyFrame == 0);
            }
        }
    }

    /// <summary>
    /// Turns a native capture loss into a full stop followed by a Failed snapshot with a
    /// capture-ended message.
    /// </summary>
    private async Task HandleNativeCaptureStoppedAsync(long generation)
    {
        // Serialize recovery with user stop/start, revocation, and server shutdown. The generation
        // check ignores stale capture-stop work from a replaced native session.
        await _lifecycle.WaitAsync();
        try
        {
            if (generation != Volatile.Read(ref _sessionGeneration)) return;
            Logger.Log("PririliaLinkDesktopSender", "Desktop capture ended unexpectedly.");
            // Publish terminal state only after cleanup quiesces.
            await StopResourcesAsync(publishIdle: false);
            // The stop above adds exactly one to the generation; for generation 6 anything other
            // than 7 means a newer start or stop intervened, and its state is left alone.
            if (Volatile.Read(ref _sessionGeneration) != generation + 1) return;
            lock (_gate)
                PublishLocked(_snapshot with
                {
                    State = WindowsDesktopSenderState.Failed,
                    Error = L10n.L("pririlia_link/desktop_capture_ended"),
                    ReceiverCount = 0
                });
        }
        catch (Exception error)
        {
            Logger.Error("PririliaLinkDesktopSender", error, "Cleanup after native desktop capture ended did not quiesce");
            // Cleanup did not quiesce; keep the retained sender/failure state.
            PublishFailure(error);
        }
        finally
        {
            _lifecycle.Release();
        }
    }

    /// <summary>
    /// Starts WASAPI loopback of the default render device; formats with other than one or two
    /// channels are skipped and no audio configuration is set.
    /// </summary>
    private void StartAudioCapture()
    {
        try
        {
            var capture = new WasapiLoopbackCapture();
            if (capture.WaveFormat.Channels is < 1 or > 2)
            {
                Logger.Log("PririliaLinkDesktopSender", $"System audio skipped: channels={capture.WaveFormat.Channels}");
                capture.Dispose();
                return;
            }
            // Receivers are always told 16-bit little-endian PCM, because ConvertToPcm16 converts
            // float input before sending.
            _audioConfiguration = JsonSerializer.SerializeToUtf8Bytes(new
            {
                codec = "pcm_s16le",
                sampleRate = capture.WaveFormat.SampleRate,
                channels = capture.WaveFormat.Channels,
                bitsPerSample = 16
            });
            capture.DataAvailable += OnAudioDataAvailable;
            capture.RecordingStopped += (_, args) =>
            {
                if (args.Exception is not null)
                    Logger.Error("PririliaLinkDesktopSender", args.Exception, "Loopback audio stopped");
            };
            // The field is assigned only after recording starts, so buffers delivered before then
            // see a null capture and are dropped.
            capture.StartRecording();
            _audioCapture = capture;
        }
        catch (Exception error)
        {
            Logger.Error("PririliaLinkDesktopSender", error, "Loopback audio unavailable");
        }
    }

    /// <summary>
    /// Converts each loopback buffer and queues it, droppable, to every activated receiver; formats
    /// ConvertToPcm16 cannot handle produce no packets.
    /// </summary>
    private void OnAudioDataAvailable(object? sender, WaveInEventArgs args)
    {
        var capture = _audioCapture;
        if (capture is null || args.BytesRecorded <= 0) return;

        var pcm = ConvertToPcm16(args.Buffer.AsSpan(0, args.BytesRecorded), capture.WaveFormat);
        if (pcm.Length == 0) return;

        // Duration comes from whole frames; 48 kHz stereo float has BlockAlign 8, so 3840 bytes is
        // 480 frames, or 10000 µs.
        var durationUs = args.BytesRecorded / capture.WaveFormat.BlockAlign * 1_000_000L / capture.WaveFormat.SampleRate;
        // The buffer's duration is subtracted from the current time so the stamp marks when the
        // buffer began, clamped at zero.
        var timestampUs = Math.Max(0, CaptureCore.cc_desktop_sender_monotonic_time_us() - Volatile.Read(ref _sessionEpochUs) - durationUs);
        lock (_gate)
        {
            foreach (var client in _clients.Values.Where(item => item.Activated))
            {
                client.Enqueue(PririliaLinkPacketKind.AudioFrame, PririliaLinkPacketFlags.None,
                    timestampUs, pcm, droppable: true);
            }
        }
    }

    /// <summary>
    /// Passes 16-bit PCM through, converts 32-bit IEEE float, and returns an empty array for
    /// anything else.
    /// </summary>
    internal static byte[] ConvertToPcm16(ReadOnlySpan<byte> input, WaveFormat format)
    {
        if (format.BitsPerSample == 16 && format.Encoding == WaveFormatEncoding.Pcm)
            return input.ToArray();
        if (format.BitsPerSample != 32 || format.Encoding != WaveFormatEncoding.IeeeFloat)
            return [];
        // Trailing bytes beyond a whole four-byte sample are ignored.
        var sampleCount = input.Length / 4;
        var output = new byte[sampleCount * 2];
        for (var index = 0; index < sampleCount; index++)
        {
            // Scales and clamps each float; 0.25f becomes 8191.75 and rounds to 8192, while 1.5f
            // overshoots and clamps to 32767.
            var sample = (short)Math.Clamp(
                (int)Math.Round(BitConverter.Int32BitsToSingle(
                    BinaryPrimitives.ReadInt32LittleEndian(input.Slice(index * 4, 4))) * 32767f),
                short.MinValue, short.MaxValue);
            BinaryPrimitives.WriteInt16LittleEndian(output.AsSpan(index * 2, 2), sample);
        }
        return output;
    }

    /// <summary>
    /// Collects the H.264 SPS (type 7) and PPS (type 8) units from an Annex B buffer, each
    /// re-prefixed with a four-byte start code. For 00 00 00 01 67…, 00 00 01 68…, 00 00 01 65… the
    /// output holds only the 67 and 68 units.
    /// </summary>
    internal static byte[] ExtractAnnexBConfiguration(ReadOnlySpan<byte> payload)
    {
        using var result = new MemoryStream();
        var offset = 0;
        while (TryReadNal(payload, ref offset, out var nal))
        {
            // Two adjacent start codes produce an empty unit, which has no header byte to read.
            if (nal.Length == 0)
                continue;
            // The NAL unit type is the low five bits of the first byte after the start code.
            var type = nal[0] & 0x1f;
            if (type is 7 or 8)
            {
                result.Write([0, 0, 0, 1]);
                result.Write(nal);
            }
        }
        return result.ToArray();
    }

    /// <summary>
    /// Returns the unit after the next start code, running up to the following start code or the
    /// end of the buffer, and advances offset to that boundary.
    /// </summary>
    private static bool TryReadNal(ReadOnlySpan<byte> payload, ref int offset,
        out ReadOnlySpan<byte> nal)
    {
        nal = default;
        var startCode = FindStartCode(payload, offset, out var prefix);
        if (startCode < 0) return false;

        var nalStart = startCode + prefix;
        // Searching from the unit's first byte means a following four-byte start code is found at
        // its leading zero, so that zero is not counted as payload.
        var nextStart = FindStartCode(payload, nalStart, out _);
        var nalEnd = nextStart >= 0 ? nextStart : payload.Length;
        offset = nalEnd;
        nal = payload[nalStart..nalEnd];
        return true;
    }

    /// <summary>
    /// Scans left to right for 00 00 01 or 00 00 00 01 and returns the index of the first zero; the
    /// three-byte form is tested first at each index.
    /// </summary>
    private static int FindStartCode(ReadOnlySpan<byte> data, int offset, out int prefixLength)
    {
        for (var index = Math.Max(0, offset); index + 3 <= data.Length; index++)
        {
            if (data[index] != 0 || data[index + 1] != 0)
                continue;
            if (data[index + 2] == 1)
            {
                prefixLength = 3;
                return index;
            }
            // At the first of three zeros the three-byte test fails, so a four-byte code is
            // reported whole rather than one byte later as a three-byte code.
            if (index + 4 <= data.Length && data[index + 2] == 0 && data[index + 3] == 1)
            {
                prefixLength = 4;
                return index;
            }
        }
        prefixLength = 0;
        return -1;
    }

    /// <summary>
    /// Builds one beacon payload per session and sends it every second to each directed broadcast
    /// address. It also keeps the secure invitation current and starts shutdown when Link access is
    /// withdrawn.
    /// </summary>
    private async Task DiscoveryLoopAsync(long generation, PririliaLinkSecureServerSession? secureSession, CancellationToken cancellationToken)
    {
        using var socket = new UdpClient(AddressFamily.InterNetwork) { EnableBroadcast = true };
        // Published so StopResourcesAsync can dispose the socket and break out of a send in
        // progress.
        _discoverySocket = socket;
        var deviceId = GetDeviceID();
        var deviceName = Environment.MachineName;
        // Version 1 beacons carry only identity and port; version 2 also advertises TLS as
        // required and the server key fingerprint.
        var payload = secureSession is null
            ? JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
            {
                ["version"] = 1, ["deviceID"] = deviceId, ["deviceName"] = deviceName,
                ["platform"] = "Windows", ["port"] = Port, ["state"] = "streaming"
            })
            : JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
            {
                ["version"] = 2, ["protocolMin"] = 2, ["protocolMax"] = 2,
                ["tlsRequired"] = true, ["spkiSha256"] = secureSession.Identity.SpkiSha256Hex,
                ["deviceID"] = deviceId, ["deviceName"] = deviceName,
                ["platform"] = "Windows", ["port"] = Port, ["state"] = "streaming"
            });
        IReadOnlyList<IPEndPoint> destinations = Array.Empty<IPEndPoint>();
        // MinValue forces the destination list to be computed on the first pass.
        var refreshDestinationsAt = DateTimeOffset.MinValue;

        while (!cancellationToken.IsCancellationRequested)
        {
            if (secureSession is not null)
            {
                // Visible LAN address changes invalidate the exact URI. Do not advertise a stale
                // invitation or silently switch to plaintext compatibility with the original code.
                lock (_gate) RefreshSecureInvitationLocked(secureSession);
            }
            // Access is checked on every one-second pass, so revocation is noticed within about a
            // second while sharing is idle.
            if (LinkAccessProvider?.Invoke() != true)
            {
                // Do not await shutdown from the discovery loop itself; stopping waits for this loop.
                _ = Task.Run(async () =>
                {
                    await _lifecycle.WaitAsync();
                    try
                    {
                        // Skips cleanup if another start or stop has already moved to a new
                        // generation.
                        if (generation != Volatile.Read(ref _sessionGeneration)) return;
                        await StopResourcesAsync(publishIdle: true);
                    }
                    catch (Exception error)
                    {
                        Logger.Error("PririliaLinkDesktopSender", error, "Cleanup after Link access revocation did not quiesce");
                        PublishFailure(error);
                    }
                    finally
                    {
                        _lifecycle.Release();
                    }
                });
                // The loop exits right away; the stop it scheduled waits for this task, which is
                // why it must not await that stop.
                return;
            }
            // Network membership changes infrequently compared with Wi-Fi beacons. Recompute the
            // interface/mask snapshot on a slower, coalescable clock while preserving one-second
            // discovery. The destination value remains a snapshot between refreshes.
            if (DateTimeOffset.UtcNow >= refreshDestinationsAt)
            {
                destinations = FindDiscoveryDestinations();
                // Interface scans happen at most every 30 seconds, while beacons still go out
                // every second.
                refreshDestinationsAt = DateTimeOffset.UtcNow.AddSeconds(30);
            }
            // Continue after a single unreachable subnet. On one adapter, a virtual subnet can
            // otherwise suppress the only eligible LAN beacon until an application restart.
            foreach (var destination in destinations)
            {
                try
                {
                    await socket.SendAsync(payload, destination, cancellationToken);
                }
                catch (OperationCanceledException) { return; }
                catch (Exception error)
                {
                    Logger.Error("PririliaLinkDesktopSender", error, $"Discovery beacon failed destination={destination.Address}");
                }
            }
            // Cancellation during the pause ends the loop without an error.
            try { await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>
    /// Collects the directed broadcast address of every masked unicast address on active LAN
    /// interfaces; the set removes duplicates from interfaces sharing a subnet.
    /// </summary>
    private static IReadOnlyList<IPEndPoint> FindDiscoveryDestinations()
    {
        var destinations = new HashSet<IPAddress>();
        foreach (var network in NetworkInterface.GetAllNetworkInterfaces()
            .Where(IsEligibleLanInterface))
        {
            foreach (var unicast in network.GetIPProperties().UnicastAddresses)
            {
                if (unicast.IPv4Mask is null) continue;
                var broadcast = PririliaLinkNetworkPolicy.DirectedBroadcast(unicast.Address, unicast.IPv4Mask);
                if (broadcast is not null) destinations.Add(broadcast);
            }
        }
        return destinations.Select(address => new IPEndPoint(address, DiscoveryPort)).ToArray();
    }

    /// <summary>
    /// Returns the persisted identifier, or creates a 32-digit hex GUID on first use and stores it,
    /// so receivers see a stable device across sessions.
    /// </summary>
    private static string GetDeviceID()
    {
        var existing = AppSettings.Instance.Get("PririliaLink.WindowsDesktopSender.DeviceID", "");
        if (!string.IsNullOrWhiteSpace(existing)) return existing;
        var generated = Guid.NewGuid().ToString("N");
        AppSettings.Instance.Set("PririliaLink.WindowsDesktopSender.DeviceID", generated);
        return generated;
    }

    /// <summary>
    /// Ranks eligible IPv4 addresses with the network policy; a lower preference wins, and
    /// int.MaxValue marks an address as excluded.
    /// </summary>
    private static string FindPrivateIPv4Address()
    {
        var candidates = new List<(IPAddress Address, int Preference)>();

        // Rank every eligible IPv4 address; whether its interface has a default gateway feeds the preference.
        foreach (var network in NetworkInterface.GetAllNetworkInterfaces().Where(IsEligibleLanInterface))
        {
            var properties = network.GetIPProperties();
            // A gateway counts only if it is IPv4 and not the unspecified address.
            var hasDefaultGateway = properties.GatewayAddresses.Any(gateway =>
                gateway.Address.AddressFamily == AddressFamily.InterNetwork &&
                !gateway.Address.Equals(IPAddress.Any));
            foreach (var unicast in properties.UnicastAddresses)
            {
                var address = unicast.Address;
                if (address.AddressFamily != AddressFamily.InterNetwork) continue;
                var preference = PririliaLinkNetworkPolicy.AddressPreference(address, hasDefaultGateway);
                if (preference != int.MaxValue) candidates.Add((address, preference));
            }
        }

        // OrderBy is stable, so equally ranked addresses keep interface enumeration order.
        return candidates
            .OrderBy(candidate => candidate.Preference)
            .Select(candidate => candidate.Address.ToString())
            .FirstOrDefault() ?? "127.0.0.1";
    }

    /// <summary>
    /// Up interfaces only, excluding loopback, PPP and tunnel adapters.
    /// </summary>
    private static bool IsEligibleLanInterface(NetworkInterface network) =>
        network.OperationalStatus == OperationalStatus.Up &&
        network.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Ppp or NetworkInterfaceType.Tunnel);

    /// <summary>
    /// Accepts a peer only if the local address it reached belongs to an eligible interface and
    /// both sides share that interface's private IPv4 subnet.
    /// </summary>
    private static bool IsAcceptedPeerOnSameActiveLanSubnet(Socket socket)
    {
        if (socket.RemoteEndPoint is not IPEndPoint remote ||
            socket.LocalEndPoint is not IPEndPoint local ||
            remote.Address.AddressFamily != AddressFamily.InterNetwork ||
            local.Address.AddressFamily != AddressFamily.InterNetwork)
        {
            return false;
        }

        try
        {
            foreach (var network in NetworkInterface.GetAllNetworkInterfaces().Where(IsEligibleLanInterface))
            {
                IPInterfaceProperties properties;
                try { properties = network.GetIPProperties(); }
                catch (NetworkInformationException) { continue; }
                foreach (var unicast in properties.UnicastAddresses)
                {
                    // Only the mask of the exact local address the peer connected to is used, so a
                    // peer on another local subnet is not accepted.
                    if (!unicast.Address.Equals(local.Address) || unicast.IPv4Mask is null) continue;
                    if (PririliaLinkNetworkPolicy.IsSamePrivateIPv4Subnet(remote.Address, local.Address, unicast.IPv4Mask))
                        return true;
                }
            }
        }
        catch (NetworkInformationException)
        {
            // Fail closed for this raw handshake; an unknown interface snapshot has no subnet proof.
        }
        return false;
    }

    /// <summary>
    /// Publishes a new count only when an entry was actually removed, so repeated removals of one
    /// client publish once.
    /// </summary>
    private void RemoveClient(Guid id)
    {
        lock (_gate)
        {
            if (!_clients.Remove(id)) return;
            PublishReceiverCountLocked();
        }
    }

    private void PublishReceiverCountLocked()
    {
        PublishLocked(_snapshot with { ReceiverCount = _clients.Count });
    }

    /// <summary>
    /// Regenerates the invitation only while sharing with a known address; an authentication
    /// failure clears any published invitation, and an unchanged URI publishes nothing.
    /// </summary>
    private void RefreshSecureInvitationLocked(PririliaLinkSecureServerSession session)
    {
        if (_snapshot.State != WindowsDesktopSenderState.Sharing || string.IsNullOrWhiteSpace(_snapshot.Address)) return;
        string? invitation;
        try { invitation = session.CreateInvitation(_snapshot.Address, Port).ToUriString(); }
        catch (AuthenticationException) { if (_snapshot.SecureInvitation is not null) PublishLocked(_snapshot with { SecureInvitation = null }); return; }
        if (!string.Equals(invitation, _snapshot.SecureInvitation, StringComparison.Ordinal))
            PublishLocked(_snapshot with { SecureInvitation = invitation });
    }

    /// <summary>
    /// Handlers run synchronously while _gate is held, so they run inside the sender's critical
    /// section.
    /// </summary>
    private void PublishLocked(WindowsDesktopSenderSnapshot snapshot)
    {
        _snapshot = snapshot;
        Changed?.Invoke(this, snapshot);
    }

    /// <summary>
    /// Disposal is a full user stop, so a cleanup failure is thrown from DisposeAsync as well.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await StopAsync();
    }

    /// <summary>
    /// One receiver's outgoing pipeline: Enqueue encodes packets into a byte-bounded queue,
    /// RunAsync writes them in order, and DisposeAsync closes transport and hold once.
    /// </summary>
    private sealed class SenderClient : IAsyncDisposable
    {
        /// <summary>
        /// Per-receiver cap of 4 MiB of encoded packets; beyond it droppable packets are discarded
        /// first, and the receiver is closed if critical packets alone exceed it.
        /// </summary>
        private const int MaximumQueuedBytes = 4 * 1024 * 1024;

        public Guid Id { get; } = Guid.NewGuid();
        private readonly object _gate = new();
        private readonly Queue<(byte[] Payload, bool Droppable)> _queue = new();
        /// <summary>
        /// Released once per enqueued packet; trimming does not lower the count, so the send loop
        /// can wake to an empty queue and just waits again.
        /// </summary>
        private readonly SemaphoreSlim _signal = new(0);
        private readonly TcpClient _socket;
        private readonly Stream _stream;
        private readonly PririliaLinkProtocolVersion _protocolVersion;
        private int _queuedBytes;
        /// <summary>
        /// Pre-incremented before encoding, so the first packet carries sequence 1.
        /// </summary>
        private uint _sequence;
        private bool _closed;
        private readonly Action<Guid> _removed;
        private readonly CreationReservation? _reservation;
        private Task? _disposeTask;

        public SenderClient(TcpClient socket, Stream stream, PririliaLinkProtocolVersion protocolVersion,
            Action<Guid> removed, CreationReservation? reservation)
        {
            _socket = socket;
            _stream = stream;
            _protocolVersion = protocolVersion;
            _removed = removed;
            _reservation = reservation;
        }

        public SenderClient(TcpClient socket, Action<Guid> removed, CreationReservation? reservation)
            : this(socket, socket.GetStream(), PririliaLinkProtocolVersion.LegacyV1, removed, reservation)
        {
        }

        public bool Activated { get; set; }

        public void Enqueue(PririliaLinkPacketKind kind, PririliaLinkPacketFlags flags,
            long timestampUs, ReadOnlySpan<byte> payload, bool droppable)
        {
            var close = false;
            lock (_gate)
            {
                if (_closed) return;
                // Closing at uint.MaxValue ends the receiver before the sequence number could
                // wrap.
                if (_protocolVersion == PririliaLinkProtocolVersion.SecureV2 && _sequence == uint.MaxValue)
                {
                    // V2 packets are encrypted against monotonically increasing sequence numbers.
                    // Never let the value wrap into nonce/replay-window reuse on a very long stream.
                    _closed = true;
                    close = true;
                }
                else
                {
                    var encoded = PririliaLinkProtocol.Encode(kind, flags, Math.Max(0, timestampUs),
                        ++_sequence, payload, _protocolVersion);
                    // With 3.9 MiB queued and a 200 KB packet arriving, droppable packets are
                    // discarded; a droppable packet that still does not fit is skipped, and a
                    // critical one closes the receiver.
                    if (_queuedBytes + encoded.Length > MaximumQueuedBytes)
                    {
                        // Keep critical state. Non-keyframes can be skipped because the receiver waits for the
                        // next decodable keyframe; configuration and terminal lifecycle messages are critical.
                        var retained = _queue.Where(item => !item.Droppable).ToArray();
                        _queue.Clear();
                        _queuedBytes = 0;
                        foreach (var item in retained)
                        {
                            _queue.Enqueue(item);
                            _queuedBytes += item.Payload.Length;
                        }
                        if (droppable && _queuedBytes + encoded.Length > MaximumQueuedBytes) return;
                        if (_queuedBytes + encoded.Length > MaximumQueuedBytes)
                        {
                            _closed = true;
                            close = true;
                        }
                    }
                    if (!close)
                    {
                        _queue.Enqueue((encoded, droppable));
                        _queuedBytes += encoded.Length;
                        _signal.Release();
                    }
                }
            }
            if (!close) return;
            // A disconnected receiver is dropped; it cannot force the native encoder to stall.
            try { _socket.Dispose(); }
            catch { }
            // Removal runs on the thread pool because Enqueue is called while the service
            // enumerates _clients under its reentrant lock; an inline removal would change the
            // dictionary during that loop.
            _ = Task.Run(() => _removed(Id));
        }

        /// <summary>
        /// Writes queued packets one at a time until cancellation or a write error, then always
        /// disposes this receiver.
        /// </summary>
        public async Task RunAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    await _signal.WaitAsync(cancellationToken);
                    byte[]? next = null;
                    lock (_gate)
                    {
                        if (_queue.TryDequeue(out var item))
                        {
                            next = item.Payload;
                            _queuedBytes -= next.Length;
                        }
                    }
                    if (next is null) continue;
                    // Write errors end the loop; the finally then closes the socket and releases
                    // the hold.
                    await _stream.WriteAsync(next, cancellationToken);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception error)
            {
                Logger.Error("PririliaLinkDesktopSender", error, "Receiver send loop ended");
            }
            finally
            {
                await DisposeAsync();
            }
        }

        /// <summary>
        /// Idempotent: the first caller starts disposal and every caller receives the same task.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            TaskCompletionSource? owner = null;
            Task disposeTask;
            lock (_gate)
            {
                if (_disposeTask is null)
                {
                    _closed = true;
                    // Continuations run asynchronously so awaiters do not resume inline inside
                    // DisposeCoreAsync.
                    owner = new(TaskCreationOptions.RunContinuationsAsynchronously);
                    _disposeTask = owner.Task;
                }
                disposeTask = _disposeTask;
            }
            if (owner is not null) _ = DisposeCoreAsync(owner);
            return new(disposeTask);
        }

        private async Task DisposeCoreAsync(TaskCompletionSource completion)
        {
            try
            {
                try { _stream.Dispose(); } catch { }
                try { _socket.Dispose(); } catch { }
                _signal.Dispose();
                try
                {
                    // The quota hold belongs to this receiver. Release it exactly once with the
                    // admitted socket, independent of the global native generation retirement.
                    if (_reservation is not null) await _reservation.DisposeAsync();
                }
                finally
                {
                    // Runs even if releasing the hold throws, so the receiver always leaves the
                    // service's client map.
                    _removed(Id);
                }
                completion.TrySetResult();
            }
            catch (Exception error)
            {
                completion.TrySetException(error);
            }
        }
    }
}
