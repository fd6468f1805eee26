using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// The part of the phone source that the capture service builds and drives: construction with its
/// sinks, the current status, audio on/off, stop and dispose. The connection paths (USB, Link) stand
/// in the other pieces of this class; a stop ends the running session and releases what it holds
/// (OnSessionStopped).
/// </summary>
public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
{
    private readonly IAndroidVideoSink _videoSink;
    private readonly IAndroidAudioSink? _audioSink;
    private readonly Func<Task>? _nativeStartPublicationBarrier;
    private readonly Func<Task>? _nativeReconnectBarrier;
    private readonly TimeSpan? _staleVideoTimeout;
    private readonly bool _requireSigningCertificateMatch;
    private readonly Func<AndroidPhonePairingEndpoint, bool>? _pairingCredentialRemember;
    private readonly SemaphoreSlim _lifecycleLock = new(1, 1);
    private CancellationTokenSource? _sessionCts;
    private volatile bool _audioEnabled = true;
    private AndroidPhoneSourceStatus _currentStatus = new(AndroidPhoneSourceState.Stopped);
    private bool _disposed;

    public AndroidPhoneSourceService(
        IAndroidVideoSink videoSink,
        Func<Task>? nativeStartPublicationBarrier,
        Func<Task>? nativeReconnectBarrier,
        IAndroidAudioSink? audioSink,
        TimeSpan? staleVideoTimeout,
        bool requireSigningCertificateMatch,
        Func<AndroidPhonePairingEndpoint, bool>? pairingCredentialRemember)
    {
        ArgumentNullException.ThrowIfNull(videoSink);
        _videoSink = videoSink;
        _nativeStartPublicationBarrier = nativeStartPublicationBarrier;
        _nativeReconnectBarrier = nativeReconnectBarrier;
        _audioSink = audioSink;
        _staleVideoTimeout = staleVideoTimeout;
        _requireSigningCertificateMatch = requireSigningCertificateMatch;
        _pairingCredentialRemember = pairingCredentialRemember;
    }

    /// <summary>
    /// The capture service's Link ingress admission registry, handed over once at construction;
    /// a Link start reserves its ingress in it. Null leaves Link ingress unlimited.
    /// </summary>
    internal PririliaLinkIngressAdmissionRegistry? LinkIngressRegistry { get; init; }

    public AndroidPhoneSourceStatus CurrentStatus => Volatile.Read(ref _currentStatus);

    public event EventHandler<AndroidPhoneSourceStatus>? StatusChanged;

    private void ReplaceStatus(AndroidPhoneSourceStatus status)
    {
        Volatile.Write(ref _currentStatus, status);
        StatusChanged?.Invoke(this, status);
    }

    /// <summary>
    /// Turns the phone's audio on or off for this and later sessions. Turning it off suspends the
    /// audio sink at once, so nothing more reaches the audio graph.
    /// </summary>
    public async Task SetAudioEnabledAsync(bool enabled, CancellationToken cancellationToken = default)
    {
        await _lifecycleLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _audioEnabled = enabled;
            if (!enabled)
            {
                lock (_audioStateLock) _audioSinkStarted = false;
                _audioSink?.Suspend();
            }
        }
        finally { _lifecycleLock.Release(); }
    }

    /// <summary>
    /// Ends the running session, if any: its token is cancelled, both sinks are stopped and the
    /// status returns to Stopped. Stopping a stopped source does nothing.
    /// </summary>
    public async Task StopAsync()
    {
        await _lifecycleLock.WaitAsync().ConfigureAwait(false);
        try { StopLocked(); }
        finally { _lifecycleLock.Release(); }
    }

    /// <summary>Releases what a session held beyond its token and sinks (AndroidPhoneSourceService.Session.cs).</summary>
    partial void OnSessionStopped();

    private void StopLocked()
    {
        var session = Interlocked.Exchange(ref _sessionCts, null);
        if (session is null && CurrentStatus.State == AndroidPhoneSourceState.Stopped) return;
        try { session?.Cancel(); }
        finally
        {
            session?.Dispose();
            _videoSink.Stop();
            _audioSink?.Stop();
            OnSessionStopped();
            ReplaceStatus(new AndroidPhoneSourceStatus(AndroidPhoneSourceState.Stopped));
        }
    }

    public async ValueTask DisposeAsync()
    {
        await _lifecycleLock.WaitAsync().ConfigureAwait(false);
        try
        {
            if (_disposed) return;
            StopLocked();
            _disposed = true;
        }
        finally { _lifecycleLock.Release(); }
    }

    /// <summary>
    /// A phone source stop waits while either the app's recording or the SinkWriter recording is
    /// running, so a recording never loses its source; otherwise it stops now.
    /// </summary>
    public static AndroidPhoneSourceStopDecision DecideStop(bool appRecordingActive, bool sinkWriterRecording) =>
        appRecordingActive || sinkWriterRecording
            ? AndroidPhoneSourceStopDecision.DeferUntilRecordingEnds
            : AndroidPhoneSourceStopDecision.StopNow;

    /// <summary>The phone source session may be switched or reconnected only while nothing records.</summary>
    public static bool CanSwitchSession(bool recordingActive) => !recordingActive;
}
