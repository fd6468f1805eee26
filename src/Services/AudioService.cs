/*
 * Builds, runs and tears down one managed audio graph at a time and forwards each PCM packet to
 * listeners, the studio session and the native CaptureCore feed. The graph is either WASAPI
 * capture, a WaveIn fallback, or a format fed from MediaFoundation, each with an optional WASAPI
 * render passthrough. StartAsync, StartFromMFStreamAsync and TryStartWithWaveInAsync each bump a
 * request generation, stop the old graph, and build the new one on the graph host's owner thread.
 * The new graph is published only if no newer request, stop or dispose arrived meanwhile. Every
 * packet path checks that published generation before each hand-off, plus Phone Source ownership,
 * temporary mute and Director monitor ownership. A timer watchdog reports stalled callbacks
 * through events rather than restarting anything itself.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Studio;

namespace SelvoNor.Services
{
    // ============================================================
    // Managed audio service
    // ============================================================
    // Owns the Windows microphone graph: WaveIn/WASAPI capture,
    // level metering, optional passthrough, per-packet studio
    // snapshots, and the final CaptureCore seam
    //
    // Architecture role:
    // NAudio capture/playback objects are native COM graphs. They are
    // created/stopped/disposed exclusively on the managed service's
    // owned MTA thread.
    // ============================================================
    public sealed partial class AudioService : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Runs every creation, stop and disposal of the NAudio objects on its owner thread,
        /// through InvokeAsync and StopAsync. Once it reports IsPoisoned, no build can be
        /// published.
        /// </summary>
        private readonly ManagedAudioGraphHost _graphHost;
        /// <summary>
        /// Bumped by every start, stop and dispose request. A build that captured an older value
        /// abandons itself at its next check, so the newest request always wins.
        /// </summary>
        private long _graphRequestGeneration;
        /// <summary>
        /// Generation of the graph that finished building and was accepted. Zero means nothing is
        /// published, and IsPublishedGraphCurrent treats zero as never current.
        /// </summary>
        private long _publishedGraphGeneration;
        /// <summary>
        /// Created once under _disposeGate, so repeated Dispose or DisposeAsync calls share one
        /// teardown.
        /// </summary>
        private Task? _disposeTask;
        /// <summary>
        /// Set to 1 inside _disposeGate before teardown begins. The start entry points read it and
        /// refuse to build a new graph from then on.
        /// </summary>
        private int _disposeStarted;
        private readonly object _disposeGate = new();

        // ---- Capture objects ----
        private volatile WasapiCapture? _capture;
        /// <summary>
        /// Set only by the WaveIn fallback. OnDataAvailable accepts callbacks only when the sender
        /// is the current _capture or _waveIn instance.
        /// </summary>
        private volatile WaveInEvent? _waveIn;
        private WasapiOut? _playback;
        /// <summary>
        /// Text form of the last known playback state, kept for the periodic diagnostic log. It is
        /// written with Volatile on every Play/Stop and reset to "null" on teardown.
        /// </summary>
        private string _playbackState = "null";
        // When true, the Director's DirectorMonitor has taken over audible
        // monitoring. The managed/MediaFoundation passthrough path must stay
        // silent so Program playback cannot be doubled.
        private volatile bool _directorMonitorOwned;
        /// <summary>
        /// Holds about 120 ms of audio. Packet paths take a local copy of this reference before
        /// writing, so a concurrent teardown that nulls the field cannot break a write in progress.
        /// </summary>
        private volatile BufferedWaveProvider? _playbackBuffer;
        /// <summary>
        /// Format of the running capture source; null when no graph exists. The studio validity
        /// check compares this reference by identity to tell whether the graph has been rebuilt
        /// since a packet was offered.
        /// </summary>
        private volatile WaveFormat? _activeFormat;
        /// <summary>
        /// MMDevice ID that WASAPI capture actually bound to. It is left null by the MF and WaveIn
        /// paths and cleared on every invalidation.
        /// </summary>
        private string? _actualCaptureEndpoint;
        /// <summary>
        /// Per-session count of OnDataAvailable callbacks, reset by each capture start. The
        /// watchdog samples it; MF feeds do not increment it.
        /// </summary>
        private int _dataCallbackCount;
        private long _dataCallbackTotalCount;   // monotonic; never resets
        private long _managedAudioSessionGeneration; // increments per Start attempt; diagnostics only
        private long _lastDataCallbackSessionGeneration; // session generation of the last MF feed
        private long _diagnosticCallbackCount;
        private long _diagnosticGeneration;
        /// <summary>
        /// Consecutive callbacks whose RMS level stayed below the silence threshold. Any louder
        /// callback resets it to zero.
        /// </summary>
        private int _allZeroCount;
        /// <summary>
        /// Guards the one-time silent-source log. The watchdog also reads it, and a true value
        /// suppresses the WASAPI startup-stall fallback event.
        /// </summary>
        private bool _allZeroEventFired;
        /// <summary>
        /// Replaced only under _callbackWatchdogLock. _callbackWatchdogGeneration lets a tick from
        /// a replaced timer recognise that it is stale and return.
        /// </summary>
        private Timer? _stallTimer;
        private readonly object _callbackWatchdogLock = new();
        private int _callbackWatchdogGeneration;
        /// <summary>
        /// 0 or 1, exchanged atomically, so ManagedAudioStalled fires at most once per watchdog
        /// arm.
        /// </summary>
        private int _managedStallEventFired;
        private bool _firstSampleLogged;
        /// <summary>
        /// MinValue means no start time has been recorded yet. The first-sample log and the
        /// 30-second startup telemetry window are both measured from this value.
        /// </summary>
        private DateTime _captureStartUtc = DateTime.MinValue;
        /// <summary>
        /// Rolling 5-second telemetry window: callback count, largest wall-clock gap between
        /// callbacks, and number of gaps over 40 ms. UpdateAudioTelemetry clears these when each
        /// window closes.
        /// </summary>
        private int _telemetryCallbacks;
        private int _telemetryMaxWallGapMs;
        private int _telemetryLargeGapCount;
        private DateTime _telemetryWindowStart = DateTime.MinValue;
        private DateTime _telemetryLastCallback = DateTime.MinValue;
        /// <summary>
        /// Stored as an int so the IsEnabled property can use Volatile.Read and Volatile.Write
        /// across the owner thread, callback threads and the timer.
        /// </summary>
        private int _isEnabled;
        /// <summary>
        /// True only while an MF graph is built. FeedMFAudioData drops every packet while it is
        /// false.
        /// </summary>
        private volatile bool _isMFAudioMode = false;
        private volatile WaveFormat? _mfWaveFormat;
        /// <summary>
        /// User mute. It silences only the passthrough playback; metering, AudioCaptured, the
        /// studio offer and the CaptureCore feed continue.
        /// </summary>
        public bool IsMuted { get; private set; }
        public bool IsPassthroughEnabled { get; private set; }
        public float AudioLevel { get; private set; }

        // ---- Render device diagnostics + warning event ----
        // RenderDeviceName = friendly name of the default render endpoint we init WasapiOut against.
        //   RenderDeviceWarning encodes the most likely cause when WasapiOut buffer never drains:
        //     None            - render volume healthy
        //     LowVolume       - render endpoint volume < 10% (likely silent output, not bug)
        //     Muted           - render endpoint muted
        //     BluetoothOffline- Bluetooth-looking speaker (friendly-name heuristic) at volume < 10%
        //     NotPresent      - render device not active
        public bool EndpointVolumeFixed { get; private set; }
        /// <summary>
        /// Set only by the WASAPI start path from the default render endpoint. The MF and WaveIn
        /// paths leave the previous value in place.
        /// </summary>
        public string? RenderDeviceName { get; private set; }
        public RenderWarning RenderDeviceWarning { get; private set; } = RenderWarning.None;
        /// <summary>
        /// Raised from DetectRenderWarning whenever the warning is not None. Any exception thrown
        /// by a handler is swallowed.
        /// </summary>
        public event EventHandler<RenderWarning>? RenderWarningDetected;
        private int _phoneSourceOwnership; // 0 = standard capture owns graph; 1 = Phone Source owns it
        /// <summary>
        /// Last ownership value requested. A repeated request for the same value returns the
        /// pending or finished transition instead of queueing another.
        /// </summary>
        private bool _phoneOwnershipTarget;
        private readonly object _phoneOwnershipGate = new();
        /// <summary>
        /// Tail of the chain of ownership transitions. Each new transition awaits this task first,
        /// so acquire and release steps never overlap.
        /// </summary>
        private Task _phoneOwnershipTransition = Task.CompletedTask;
        public bool IsPhoneSourceOwner =>
            Volatile.Read(ref _phoneSourceOwnership) != 0;

        /// <summary>
        /// Stores an absolute UTC tick deadline, and IsTempMuted compares it with the current time.
        /// A later call replaces the deadline even when the new one is earlier. For example,
        /// Mute(350 ms) called at tick T sets the deadline to T + 3,500,000 ticks. Zero or negative
        /// durations return early and leave any earlier deadline in force.
        /// </summary>
        public void Mute(TimeSpan duration)
        {
            // Temporary mute: while active, FeedMFAudioData and OnDataAvailable
            // drop incoming PCM before it reaches Core or the playback buffer.
            if (duration <= TimeSpan.Zero)
            {
                return;
            }
            var muteUntilTicks = (DateTime.UtcNow + duration).Ticks;
            Interlocked.Exchange(ref _muteUntilTicks, muteUntilTicks);
            Logger.Log("Audio", $"Temp mute for {duration.TotalMilliseconds:F0}ms (until {new DateTime(muteUntilTicks, DateTimeKind.Utc):HH:mm:ss.fff})");
        }

        // NAudio WaveFormatExtensible uses this subtype for float PCM, including
        // WASAPI mix formats.
        private static readonly Guid IeeeFloatSubFormat =
            new(0x00000003, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xaa, 0x00, 0x38, 0x9b, 0x71);

        /// <summary>
        /// Treats a format as float PCM when it uses the plain IeeeFloat encoding, or when it is an
        /// extensible format whose subtype equals the float subtype. A null format yields false.
        /// </summary>
        private static bool IsIeeeFloat(WaveFormat? format) =>
            format?.Encoding == WaveFormatEncoding.IeeeFloat ||
            (format is WaveFormatExtensible extensible && extensible.SubFormat == IeeeFloatSubFormat);

        /// <summary>
        /// Name heuristic used when the caller marks the source as a capture card. The deny
        /// keywords are checked first, so a deny hit wins even if an allow keyword is also present:
        /// "Microphone Array (USB Audio)" is rejected. A null or blank name returns false. ASCII
        /// keywords are matched against a lower-cased copy; localized keywords are matched
        /// ordinally against the original name.
        /// </summary>
        private static bool LooksLikeCaptureCardAudioEndpoint(MMDevice? endpoint)
        {
            var name = endpoint?.FriendlyName;
            if (string.IsNullOrWhiteSpace(name))
                return false;

            var value = name.ToLowerInvariant();

            // A Pririlia/PCIe card must never silently bind to a PC microphone.
            // Native Windows names commonly expose the carrier as "Digital
            // Audio" rather than the card product name.
            if (value.Contains("realtek") ||
                value.Contains("microphone array") ||
                value.Contains("internal microphone") ||
                value.Contains("internal mic") ||
                value.Contains("built-in microphone") ||
                name.Contains("麦克风阵列", StringComparison.Ordinal) ||
                name.Contains("内置麦克风", StringComparison.Ordinal))
            {
                return false;
            }

            // A name passes only if it contains at least one of these allow keywords. An endpoint
            // whose name matches neither list is also rejected.
            return value.Contains("digital audio") ||
                   value.Contains("usb audio") ||
                   value.Contains("hdmi") ||
                   value.Contains("capture") ||
                   value.Contains("pririlia") ||
                   name.Contains("数字音频", StringComparison.Ordinal) ||
                   name.Contains("數位音訊", StringComparison.Ordinal) ||
                   value.Contains("デジタル");
        }
        public event EventHandler<AudioLevelChangedEventArgs>? AudioLevelChanged;
        /// <summary>
        /// Raised only by the watchdog, when WASAPI stalls during startup. Detecting a silent
        /// source logs a message and does not raise this event.
        /// </summary>
        public event EventHandler? AudioAllZeroDetected;
        /// <summary>
        /// Raised at most once per watchdog arm, from the timer thread. The owner is expected to
        /// request recovery.
        /// </summary>
        public event EventHandler? ManagedAudioStalled;

        /// <summary>
        /// Throttles the periodic [diag] line in OnDataAvailable to at most one every 5 seconds.
        /// </summary>
        private DateTime _lastDiagLog = DateTime.MinValue;
        private float _passthroughVolume = 1.0f;
        /// <summary>
        /// Default software gain applied to passthrough bytes only. SetPlaybackGain later keeps it
        /// within 0.5 to 3.0.
        /// </summary>
        private float _playbackGain = 1.8f;
        /// <summary>
        /// UTC tick deadline for the temporary mute. Zero, or any past value, means no temporary
        /// mute is active.
        /// </summary>
        private long _muteUntilTicks;

        /// <summary>
        /// Raised only from OnDataAvailable, so only WASAPI and WaveIn capture reach it; MF feeds
        /// do not. The arguments carry the callback's own buffer together with the format and entry
        /// timestamp.
        /// </summary>
        public event EventHandler<AudioCapturedEventArgs>? AudioCaptured;
        public AudioService()
        {
            // The second argument runs when the host gives up on a stop. The service logs the
            // reason and asks the application restart coordinator for a restart, because the
            // native graph can no longer be released.
            _graphHost = new ManagedAudioGraphHost(
                "Pririlia Managed Audio MTA",
                reason =>
                {
                    Logger.Log("Audio", reason);
                    ApplicationRestartCoordinator.Request("managed-audio-stop-timeout");
                });
        }

        // ============================================================
        // Dual-renderer handoff. When owned by CaptureCore, the managed
        // passthrough stops producing audio so DirectorMonitor is the
        // sole monitor source.
        // ============================================================
        internal void SetDirectorMonitorOwned(bool owned)
        {
            // Set before the queued flush so that packet paths stop writing to the playback buffer
            // right away, without waiting for the owner thread.
            _directorMonitorOwned = owned;

            // Toggling the owner is a hard handoff, not a quiet state change:
            // mute first so no frame already queued by WASAPI/MediaFoundation can
            // reach Preview after the new owner starts; then clear any buffered
            // PCM and restart playback only when the managed path owns it again.
            Mute(TimeSpan.FromMilliseconds(350));

            // Stop and clear run on the graph owner thread, because the NAudio objects may be
            // touched only there. A failed flush is logged and the restart step still runs.
            QueueGraphControl(() =>
            {
                try
                {
                    _playback?.Stop();
                    _playbackBuffer?.ClearBuffer();
                }
                catch (Exception ex)
                {
                    Logger.Error("Audio", ex, "Monitor ownership flush failed");
                }

                // Playback restarts only when the managed path owns monitoring again.
                // StartPassthroughPlaybackCore then re-checks the enable, mute and ownership flags
                // itself.
                if (!owned)
                {
                    StartPassthroughPlaybackCore();
                }
            }, "monitor-owner");

            Logger.Log("Audio", "Monitor ownership handed to " +
                (owned ? "Program" : "Raw preview") + "; queued PCM cleared");
        }

        /// <summary>
        /// Returns null while the service is disabled, even if the field still holds an ID. The
        /// field is cleared on every invalidation and set only by WASAPI capture.
        /// </summary>
        internal string? ActualCaptureEndpoint => IsEnabled ? Volatile.Read(ref _actualCaptureEndpoint) : null;
        public (int SampleRate, int BitsPerSample, int Channels)? ActivePcmFormat
        {
            get
            {
                // Reads the volatile field once, so a teardown that nulls it midway cannot produce
                // a mixed tuple.
                var format = _activeFormat;
                return format is null
                    ? null
                    : (format.SampleRate, format.BitsPerSample, format.Channels);
            }
        }
        public bool ActivePcmIsIeeeFloat => IsIeeeFloat(_activeFormat);

        // Managed-thread diagnostic counters.
        public long DiagnosticCallbackCount => Interlocked.Read(ref _diagnosticCallbackCount);
        public long DiagnosticGeneration => Interlocked.Read(ref _diagnosticGeneration);
        public bool IsEnabled
        {
            get => Volatile.Read(ref _isEnabled) != 0;
            private set => Volatile.Write(ref _isEnabled, value ? 1 : 0);
        }
        public long DataCallbackTotalCount => Interlocked.Read(ref _dataCallbackTotalCount);
        public long ManagedAudioSessionGeneration => Volatile.Read(ref _managedAudioSessionGeneration);
        public long LastDataCallbackSessionGeneration => Volatile.Read(ref _lastDataCallbackSessionGeneration);

        public float PassthroughVolume => _passthroughVolume;
        public float PlaybackGain => _playbackGain;

        /// <summary>
        /// Derived from the deadline on every read, so the temporary mute ends by itself without
        /// any timer.
        /// </summary>
        public bool IsTempMuted => Interlocked.Read(ref _muteUntilTicks) > DateTime.UtcNow.Ticks;

        public bool IsManagedGraphPoisoned => _graphHost.IsPoisoned;

        /// <summary>
        /// Runs synchronously before any stop is queued. Once it runs, IsEnabled is false and the
        /// published generation is zero, so every packet path drops data at once, before the owner
        /// thread has torn anything down. Bumping the watchdog generation under its lock makes any
        /// timer tick already in flight return without acting.
        /// </summary>
        private void InvalidateManagedAudioSession()
        {
            Interlocked.Increment(ref _diagnosticGeneration);
            IsEnabled = false;
            Volatile.Write(ref _publishedGraphGeneration, 0);
            _isMFAudioMode = false;
            _mfWaveFormat = null;
            Volatile.Write(ref _actualCaptureEndpoint, null);
            lock (_callbackWatchdogLock)
            {
                Interlocked.Increment(ref _callbackWatchdogGeneration);
                try { _stallTimer?.Dispose(); } catch { }
                _stallTimer = null;
                Interlocked.Exchange(ref _managedStallEventFired, 0);
            }
        }

        private Task RequestGraphStopAsync(string reason)
            => _graphHost.StopAsync(reason, StopGraphCore);

        /// <summary>
        /// Shared start sequence. It invalidates and stops the old graph, builds the new one on the
        /// owner thread, and publishes it only if the request generation is unchanged and the host
        /// is not poisoned. The tuple returns (built successfully, may clean up). "May clean up" is
        /// false only when the build never ran because a newer request took over, because that
        /// newer request owns the teardown. For example, Start takes generation 5; Stop arrives
        /// while the old graph is stopping and bumps the generation to 6; the check after the stop
        /// then returns without building.
        /// </summary>
        private async Task ReplaceGraphAsync(
            long generation,
            string operation,
            Func<bool> start)
        {
            InvalidateManagedAudioSession();
            await RequestGraphStopAsync(operation + "-replace").ConfigureAwait(false);
            // A newer start, stop or dispose arrived while the old graph was stopping, so nothing
            // is built for this request.
            if (generation != Volatile.Read(ref _graphRequestGeneration))
            {
                return;
            }

            var (builderSucceeded, canCleanup) =
                await _graphHost.InvokeAsync(() =>
                {
                    // Checked again on the owner thread, because more requests can arrive between
                    // the stop and this queued delegate.
                    if (generation != Volatile.Read(ref _graphRequestGeneration))
                    {
                        return (false, false);
                    }

                    var started = start();
                    // Any partially built objects, such as a capture created before a failure,
                    // stay in the fields. The true cleanup flag lets the caller stop them below.
                    if (!started ||
                        generation != Volatile.Read(ref _graphRequestGeneration) ||
                        _graphHost.IsPoisoned ||
                        !HasGraphCore())
                    {
                        return (false, true);
                    }

                    // Playback starts only after capture is up, so the render buffer is fed from
                    // the first packet onward.
                    StartPassthroughPlaybackCore();
                    return (
                        generation == Volatile.Read(ref _graphRequestGeneration) &&
                        !_graphHost.IsPoisoned &&
                        HasGraphCore(),
                        true);
                }, operation, ManagedAudioGraphHost.DefaultInvokeDeadline).ConfigureAwait(false);

            // The final publish check runs after the await, because a request can arrive while the
            // host hands the result back.
            if (builderSucceeded &&
                generation == Volatile.Read(ref _graphRequestGeneration) &&
                !_graphHost.IsPoisoned)
            {
                // Writes the generation before enabling. A packet that sees IsEnabled true then
                // also sees the matching published generation.
                Volatile.Write(ref _publishedGraphGeneration, generation);
                IsEnabled = true;
                return;
            }

            // The graph was built but is stale or unusable, so it is invalidated and stopped
            // rather than left running unpublished.
            if (canCleanup)
            {
                InvalidateManagedAudioSession();
                await RequestGraphStopAsync(operation + "-cleanup").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// An MF graph has no capture object, so its playback buffer together with the MF flag
        /// counts as proof that a graph exists.
        /// </summary>
        private bool HasGraphCore()
        {
            return _capture is not null ||
                   _waveIn is not null ||
                   (_isMFAudioMode && _playbackBuffer is not null);
        }

        /// <summary>
        /// A generation is current only if it is nonzero, the service is enabled, and the
        /// generation equals both the published and the requested generation. For example, with
        /// published = 7 and requested = 7 the result is true. A Stop bumps the requested
        /// generation to 8, and the result becomes false before the owner thread has torn anything
        /// down.
        /// </summary>
        private bool IsPublishedGraphCurrent(long generation)
        {
            return generation != 0 &&
                   IsEnabled &&
                   generation == Volatile.Read(ref _publishedGraphGeneration) &&
                   generation == Volatile.Read(ref _graphRequestGeneration);
        }

        /// <summary>
        /// Fire-and-forget control step on the owner thread. Its failures are only logged.
        /// </summary>
        private void QueueGraphControl(Action action, string operation)
        {
            ObserveGraphTask(_graphHost.InvokeAsync(action), operation);
        }

        /// <summary>
        /// A task that already completed successfully needs no follow-up. Any other task is awaited
        /// in the background, and a fault is logged rather than returned to the caller.
        /// </summary>
        private static void ObserveGraphTask(Task task, string operation)
        {
            if (task.IsCompletedSuccessfully)
            {
                return;
            }

            _ = ObserveGraphTaskCoreAsync(task, operation);
        }

        private static async Task ObserveGraphTaskCoreAsync(Task task, string operation)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Explicit disposal/stop cancellation is not a fault.
            }
            catch (Exception ex)
            {
                Logger.Error("Audio", ex, $"Managed audio operation failed: {operation}");
            }
        }

        // ---- Start Capture via NAudio WASAPI ----
        public void Start(string deviceId, string? devicePath = null, bool isCaptureCard = false, bool requireExactEndpoint = false)
        {
            // Synchronous wrapper; the caller does not observe failures, which are only logged
            // through ObserveGraphTask.
            ObserveGraphTask(
                StartAsync(deviceId, devicePath, isCaptureCard, requireExactEndpoint),
                "start");
        }

        public Task StartAsync(
            string deviceId,
            string? devicePath = null,
            bool isCaptureCard = false,
            bool requireExactEndpoint = false)
        {
            // The request is refused before the generation is bumped, so a running Phone Source
            // graph is not superseded by this call.
            if (IsPhoneSourceOwner)
            {
                Logger.Log("Audio", $"Ignored standard audio start while Phone Source owns route: '{deviceId}'");
                return Task.CompletedTask;
            }
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                return Task.FromException(new ObjectDisposedException(nameof(AudioService)));
            }

            // The generation is reserved before any await, so the newest caller supersedes earlier
            // starts immediately.
            var generation = Interlocked.Increment(ref _graphRequestGeneration);
            return ReplaceGraphAsync(
                generation,
                "wasapi-start",
                () => StartCore(deviceId, devicePath, isCaptureCard, requireExactEndpoint));
        }

        /// <summary>
        /// Selects a capture endpoint, creates WASAPI capture and optional render passthrough,
        /// starts recording and arms the watchdog. False means no usable graph. ReplaceGraphAsync
        /// then stops whatever this method managed to assign before it failed.
        /// </summary>
        private bool StartCore(
            string deviceId,
            string? devicePath,
            bool isCaptureCard,
            bool requireExactEndpoint)
        {
            if (!_graphHost.IsOwnerThread)
            {
                throw new InvalidOperationException("Managed audio graph creation must run on its MTA owner thread.");
            }
            Interlocked.Increment(ref _managedAudioSessionGeneration);
            try
            {
                // A single enumeration serves every strategy below. The enumerator is disposed
                // when the method returns.
                using var enumerator = new MMDeviceEnumerator();
                var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
                Logger.Log("Audio", $"Available capture devices ({devices.Count}), searching for: '{deviceId}'");
                foreach (var d in devices) Logger.Log("Audio", $"  [{d.ID}] {d.FriendlyName}");

                // ---- Capture-device selection ----
                //
                // Strategy ladder (each tagged for diag logging):
                //   Exact ID match -> name substring -> keyword (words of deviceId, length >= 4)
                //                   -> VID/PID extractor (4a direct + 4b WinRT fallback)
                //                   -> isCaptureCard single-device fallback (5a)
                //                   -> Digital Audio keyword                (5b)
                //                   -> isCaptureCard fail-closed
                //                   -> PC default endpoint
                MMDevice? device;

                // 1. Exact match by ID when the capture backend supplied a concrete
                // logical endpoint. Never substitute another endpoint when exact is required.
                device = devices.FirstOrDefault(d => d.ID == deviceId);
                if (device is not null)
                    Logger.Log("Audio", $"Matched by exact ID: {device.FriendlyName}");

                // The endpoint the caller resolved is gone. Falling through to the name strategies
                // could bind a different device, so the start fails instead.
                if (device is null && requireExactEndpoint)
                {
                    Logger.Log("Audio", $"Exact resolved endpoint disappeared: '{deviceId}' — fail closed without substring fallback");
                    return false;
                }

                // 2. Unique name substring match
                if (device is null)
                {
                    // Either direction of containment counts. For example, the requested name
                    // "Pririlia 4K" matches the endpoint "Digital Audio (Pririlia 4K)", and the
                    // reverse also works. More than one hit is rejected rather than picking the
                    // first.
                    var exactNameMatches = devices.Where(d =>
                        (d.FriendlyName.Contains(deviceId, StringComparison.OrdinalIgnoreCase) ||
                         deviceId.Contains(d.FriendlyName, StringComparison.OrdinalIgnoreCase)) &&
                        (!isCaptureCard || LooksLikeCaptureCardAudioEndpoint(d))).ToList();
                    // Exactly one hit is required. Two or more hits are logged and leave the
                    // device null, so the next strategy runs.
                    if (exactNameMatches.Count == 1)
                        device = exactNameMatches[0];
                    else if (exactNameMatches.Count > 1)
                        Logger.Log("Audio", $"Capture-card name match is ambiguous ({exactNameMatches.Count} endpoints) — refusing arbitrary selection");
                    if (device is not null)
                        Logger.Log("Audio", $"Matched by unique name substring: {device.FriendlyName}");
                }

                // 3.  keyword fallback — require a UNIQUE match.
                //     Keywords are filtered by length >= 4 to exclude short adjectives like "4K" matching
                //     unrelated Microphone Array entries.
                if (device is null)
                {
                    // Only words of four or more characters are kept. For example, "USB 4K Capture
                    // (Front)" yields "capture" and "front"; "usb" and "4k" are dropped. The first
                    // keyword with any hits decides the outcome: one hit selects that endpoint,
                    // several hits stop the keyword search entirely, and no hits move on to the
                    // next keyword.
                    var words = deviceId.ToLowerInvariant().Split(new[] { ' ', '-', '_', '(', ')' },
                        StringSplitOptions.RemoveEmptyEntries)
                        .Where(w => w.Length >= 4);
                    foreach (var kw in words)
                    {
                        var results = devices.Where(d =>
                            d.FriendlyName.Contains(kw, StringComparison.OrdinalIgnoreCase) &&
                            (!isCaptureCard || LooksLikeCaptureCardAudioEndpoint(d))).ToList();
                        if (results.Count == 1)
                        {
                            device = results[0];
                            Logger.Log("Audio", $"Matched by unique keyword '{kw}': {device.FriendlyName}");
                            break;
                        }
                        if (results.Count > 1)
                        {
                            Logger.Log("Audio", $"Capture-card keyword '{kw}' is ambiguous ({results.Count} endpoints) — refusing arbitrary selection");
                            break;
                        }
                    }
                }

                // 4. USB VID+PID match from the device path.
                //    Two sub-paths:
                //      4a - direct substring match against existing MMDevice.ID values
                //      4b - resolve the WinRT audio capture device by VID/PID to its name,
                //           then match MMDevice on that name.
                if (device is null && !string.IsNullOrEmpty(devicePath))
                {
                    // Strategy 4 runs only when a device path was supplied and contains both a
                    // vid_ and a pid_ token.
                    var vidPid = ExtractVidPid(devicePath);
                    if (vidPid is not null)
                    {
                        // The direct ID match does not apply the capture-card name guard, because
                        // the USB identity itself ties the endpoint to the hardware.
                        var directMatches = devices.Where(d => d.ID.Contains(vidPid, StringComparison.OrdinalIgnoreCase)).ToList();
                        if (directMatches.Count == 1)
                            device = directMatches[0];
                        else if (directMatches.Count > 1)
                            Logger.Log("Audio", $"Capture-card direct VID/PID match is ambiguous ({directMatches.Count} endpoints)");
                        if (device is not null)
                            Logger.Log("Audio", $"Matched by VID/PID (4a direct): {device.FriendlyName}");

                        if (device is null)
                        {
                            try
                            {
                                // Blocks the owner thread on the WinRT enumeration. The first
                                // WinRT capture device whose ID contains the VID/PID supplies a
                                // friendly name, which is then matched against the MMDevice names
                                // in either direction.
                                var audioDevices = Windows.Devices.Enumeration.DeviceInformation
                                    .FindAllAsync(Windows.Media.Devices.MediaDevice.GetAudioCaptureSelector())
                                    .AsTask().GetAwaiter().GetResult();
                                string? resolvedName = null;
                                foreach (var ad in audioDevices)
                                {
                                    if (!ad.Id.Contains(vidPid, StringComparison.OrdinalIgnoreCase)) continue;
                                    Logger.Log("Audio", $"  4b: WinRT audio '{ad.Name}' matches {vidPid}");
                                    resolvedName = ad.Name;
                                    break;
                                }
                                if (resolvedName is not null)
                                {
                                    var mmMatches = devices.Where(d =>
                                        (d.FriendlyName.Contains(resolvedName, StringComparison.OrdinalIgnoreCase) ||
                                         resolvedName.Contains(d.FriendlyName, StringComparison.OrdinalIgnoreCase)) &&
                                        (!isCaptureCard || LooksLikeCaptureCardAudioEndpoint(d))).ToList();
                                    if (mmMatches.Count == 1)
                                        device = mmMatches[0];
                                    else if (mmMatches.Count > 1)
                                        Logger.Log("Audio", $"Capture-card WinRT VID/PID name match is ambiguous ({mmMatches.Count} endpoints)");
                                    if (device is not null)
                                        Logger.Log("Audio", $"Matched by WinRT VID/PID (4b): {device.FriendlyName}");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A WinRT failure is logged and the search continues with strategy
                                // 5 instead of failing the start.
                                Logger.Log("Audio", $"Strategy 4b WinRT VID/PID failed: {ex.Message}");
                            }
                        }
                    }
                }

                // 5. isCaptureCard fallback: only a Digital Audio carrier
                //    endpoint. A Realtek/PC microphone is never valid for
                //    vendor capture hardware and would meter arbitrary room audio.
                if (device is null && isCaptureCard)
                {
                    // Strategy 5a: when only one capture endpoint exists and it passes the name
                    // guard, it is taken.
                    if (devices.Count == 1 && LooksLikeCaptureCardAudioEndpoint(devices[0]))
                    {
                        device = devices[0];
                        Logger.Log("Audio", $"★ Strategy 5a (single-device fallback): {device.FriendlyName}");
                    }
                    if (device is null)
                    {
                        // Strategy 5b: exactly one endpoint named "Digital Audio" that is not
                        // caught by the deny list.
                        var digitalAudioMatches = devices.Where(d =>
                            d.FriendlyName.Contains("Digital Audio", StringComparison.OrdinalIgnoreCase) &&
                            LooksLikeCaptureCardAudioEndpoint(d)).ToList();
                        if (digitalAudioMatches.Count == 1)
                            device = digitalAudioMatches[0];
                        else if (digitalAudioMatches.Count > 1)
                            Logger.Log("Audio", $"Capture-card Digital Audio match is ambiguous ({digitalAudioMatches.Count} endpoints)");
                        if (device is not null)
                            Logger.Log("Audio", $"★ Strategy 5b (Digital Audio keyword): {device.FriendlyName}");
                    }
                }

                // 6a. isCaptureCard: fail closed after the Digital Audio carrier
                // identity guard. NEVER attach vendor capture hardware to a PC
                // microphone/default endpoint.
                if (device is null)
                {
                    // A capture card never falls back to the PC default microphone; the start
                    // fails and audio stays disabled.
                    if (isCaptureCard)
                    {
                        Logger.Log("Audio", $"⚠ No matching audio device for capture card '{deviceId}' " +
                                            "— audio disabled");
                        return false;
                    }
                    // 6b. Non-capture-card path: use PC default mic
                    try
                    {
                        // For an ordinary source, the Console-role default capture endpoint is
                        // used. If none exists, the start fails.
                        device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
                        Logger.Log("Audio", $"Using default capture device: {device.FriendlyName}");
                    }
                    catch (Exception ex2)
                    {
                        Logger.Log("Audio", $"No default capture device: {ex2.Message}");
                        return false;
                    }
                }

                Logger.Log("Audio", $"Starting capture: {device.FriendlyName}");

                // Read and log the capture endpoint's volume and mute state for
                // diagnostics; the user's system setting is never written.
                try
                {
                    // Volume and mute are only read and logged here; the endpoint's settings are
                    // never changed.
                    var ep = device.AudioEndpointVolume;
                    var current = ep.MasterVolumeLevelScalar;
                    var muted = ep.Mute;
                    Logger.Log("Audio", $"Endpoint volume: {current:P0}, muted={muted}");
                    if (current < 0.01f || muted)
                    {
                      Logger.Log("Audio", "⚠ Capture endpoint volume low/muted — preserving the user's system setting");
                    }
                }
                catch (Exception epEx)
                {
                    Logger.Log("Audio", $"Endpoint volume check failed (non-fatal): {epEx.Message}");
                }

                // The handler is attached before StartRecording, so the first buffer is not
                // missed.
                _capture = new WasapiCapture(device);
                Volatile.Write(ref _actualCaptureEndpoint, device.ID);
                _capture.DataAvailable += OnDataAvailable;

                // In WASAPI shared mode this is the endpoint's mix format, often 32-bit float.
                // Every later branch on bit depth and float uses this value.
                _activeFormat = _capture.WaveFormat;
                Logger.Log("Audio", $"Capture format: {_capture.WaveFormat.SampleRate}Hz, {_capture.WaveFormat.BitsPerSample}bit, {_capture.WaveFormat.Channels}ch encoding={_capture.WaveFormat.Encoding} float={IsIeeeFloat(_capture.WaveFormat)}");

                // Enumerate WaveIn devices for diagnostics; the WaveIn fallback path
                // (TryStartWithWaveInAsync) selects from the same list.
                try
                {
                    // Logging only; the WaveIn fallback enumerates the devices again itself.
                    var waveInCount = WaveInEvent.DeviceCount;
                    Logger.Log("Audio", $"WaveIn devices available: {waveInCount}");
                    for (int i = 0; i < waveInCount; i++)
                    {
                        var cap = WaveInEvent.GetCapabilities(i);
                        Logger.Log("Audio", $"  WaveIn[{i}]: '{cap.ProductName}' ({cap.Channels}ch)");
                    }
                }
                catch (Exception wie)
                {
                    Logger.Log("Audio", $"WaveIn enumeration failed (non-fatal): {wie.Message}");
                }

                // ---- Init RENDER playback for passthrough ----
                try
                {
                    // Passthrough always targets the Console-role default render endpoint. Any
                    // failure in this block leaves playback null and capture running.
                    var renderDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                    RenderDeviceName = renderDevice.FriendlyName;
                    Logger.Log("Audio", $"Render device: {renderDevice.FriendlyName}");
                    DetectRenderWarning(renderDevice);
                    // The buffer holds 120 ms. At 48 kHz, 32-bit float stereo that is 48000 × 8 ×
                    // 0.12 = 46,080 bytes. DiscardOnBufferOverflow drops excess incoming bytes
                    // instead of throwing when render falls behind.
                    _playbackBuffer = new BufferedWaveProvider(_capture.WaveFormat)
                    {
                        DiscardOnBufferOverflow = true,
                        BufferDuration = TimeSpan.FromMilliseconds(120)
                    };
                    // Shared mode, no event-driven sync, 50 ms latency. The cached passthrough
                    // volume is applied right after Init, and a failure to set it is ignored.
                    _playback = new WasapiOut(renderDevice, AudioClientShareMode.Shared, false, 50);
                    _playback.Init(_playbackBuffer);
                    try { _playback.Volume = _passthroughVolume; } catch { }
                    Logger.Log("Audio", $"Playback initialized (volume={_passthroughVolume:P0} gain={_playbackGain:F2}x)");
                }
                catch (Exception pex)
                {
                    Logger.Error("Audio", pex, "Playback init failed (non-fatal — capture continues without passthrough)");
                    _playback = null;
                    _playbackBuffer = null;
                }

                // CRITICAL: set BEFORE StartRecording so a callback racing on the capture thread
                // never observes a stale generation value.
                Interlocked.Increment(ref _diagnosticGeneration);
                _dataCallbackCount = 0;
                // Recording starts after every field the callback reads has been set, including
                // the playback buffer and the reset callback count.
                _capture.StartRecording();

                _captureStartUtc = DateTime.UtcNow;
                _firstSampleLogged = false;
                Logger.Log("Audio", $"✓ Audio capture started at {_captureStartUtc:HH:mm:ss.fff}");
                // The watchdog is armed only once recording has started successfully.
                ArmCallbackLivenessWatchdog("WASAPI");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Audio", ex, "Audio start failed");
                return false;
            }
        }

        // ---- Start passthrough from MediaFoundation-synthesized audio format ----
        public void StartFromMFStream(int sampleRate, int bitsPerSample, int channels, bool phoneSource = false)
        {
            // Synchronous wrapper; failures reach only the log.
            ObserveGraphTask(
                StartFromMFStreamAsync(sampleRate, bitsPerSample, channels, phoneSource),
                "mf-start");
        }

        public Task StartFromMFStreamAsync(
            int sampleRate,
            int bitsPerSample,
            int channels,
            bool phoneSource = false)
        {
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                return Task.FromException(new ObjectDisposedException(nameof(AudioService)));
            }
            // Standard MF audio is refused while Phone Source owns the route, and Phone Source
            // audio must already hold ownership. Together these keep the two producers from
            // publishing a graph at the same time.
            if (!phoneSource && IsPhoneSourceOwner)
            {
                Logger.Log("Audio", "Ignored standard MF audio start while Phone Source owns route");
                return Task.CompletedTask;
            }
            if (phoneSource && !IsPhoneSourceOwner)
            {
                return Task.FromException(new InvalidOperationException(
                    "Phone Source audio must acquire exclusive ownership before starting."));
            }

            var generation = Interlocked.Increment(ref _graphRequestGeneration);
            return ReplaceGraphAsync(
                generation,
                "mf-start",
                () => StartFromMFStreamCore(sampleRate, bitsPerSample, channels));
        }

        /// <summary>
        /// Builds only a render passthrough in the announced format; no capture device is opened.
        /// Audio then arrives through FeedMFAudioData, so no liveness watchdog is armed here. For
        /// example, 48000 Hz, 16-bit stereo gives 4-byte frames, and 120 ms of buffer is 23,040
        /// bytes.
        /// </summary>
        private bool StartFromMFStreamCore(
            int sampleRate,
            int bitsPerSample,
            int channels)
        {
            if (!_graphHost.IsOwnerThread)
            {
                throw new InvalidOperationException("Managed audio graph creation must run on its MTA owner thread.");
            }
            Interlocked.Increment(ref _managedAudioSessionGeneration);
            try
            {
                _mfWaveFormat = new WaveFormat(sampleRate, bitsPerSample, channels);
                Logger.Log("Audio", $"Starting MF audio passthrough: {sampleRate}Hz, {bitsPerSample}bit, {channels}ch");

                using var enumerator = new MMDeviceEnumerator();
                var renderDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                Logger.Log("Audio", $"MF audio render device: {renderDevice.FriendlyName}");

                _playbackBuffer = new BufferedWaveProvider(_mfWaveFormat)
                {
                    DiscardOnBufferOverflow = true,
                    BufferDuration = TimeSpan.FromMilliseconds(120)
                };
                _playback = new WasapiOut(renderDevice, AudioClientShareMode.Shared, false, 50);
                _playback.Init(_playbackBuffer);
                try { _playback.Volume = _passthroughVolume; } catch { }

                Interlocked.Increment(ref _diagnosticGeneration);
                // Set after the buffer exists, because HasGraphCore treats an MF graph as present
                // only when both the flag and the buffer are set.
                _isMFAudioMode = true;
                _dataCallbackCount = 0;
                // Keeps an earlier capture start time, so the first-sample and telemetry timings
                // stay measured from the first start.
                if (_captureStartUtc == DateTime.MinValue)
                {
                    _captureStartUtc = DateTime.UtcNow;
                }
                _firstSampleLogged = false;
                Logger.Log("Audio", "✓ MF audio passthrough started");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Audio", ex, "MF audio start failed");
                return false;
            }
        }

        // ---- Feed external MF audio data ----
        // Audio from MediaFoundation is fed here for local passthrough playback,
        // the studio session, and CaptureCore via cc_feed_audio_sample.
        public unsafe void FeedMFAudioData(byte[] data, int offset, int count, bool phoneSource = false)
        {
            // Read once and re-checked before each hand-off. A stop in the middle of a packet
            // therefore halts the remaining steps for that packet.
            long graphGeneration = Volatile.Read(ref _publishedGraphGeneration);
            if (!IsPublishedGraphCurrent(graphGeneration))
            {
                return;
            }
            // Phone Source packets are accepted only while Phone Source owns the route, and
            // standard packets only while it does not.
            if (phoneSource != IsPhoneSourceOwner)
            {
                return;
            }
            if (IsTempMuted)
            {
                // Temp mute active → produce no PCM to Core and discard the playback bytes.
                return;
            }
            if (!_isMFAudioMode) return;

            // These local snapshots fix the format and buffer for the whole packet. The studio
            // validity delegate later compares the format snapshot by reference with the current
            // field to detect a rebuilt MF graph.
            var studioFormat = _mfWaveFormat;
            var studioPlaybackBuffer = _playbackBuffer;
            var feedGeneration = DiagnosticGeneration;
            // The total count rises even for empty packets. The diagnostic callback count rises
            // only when bytes are present. The watchdog's per-session count is not touched on this
            // path.
            Interlocked.Increment(ref _dataCallbackTotalCount);
            Volatile.Write(ref _lastDataCallbackSessionGeneration, ManagedAudioSessionGeneration);
            if (count > 0) Interlocked.Increment(ref _diagnosticCallbackCount);
            LogFirstSampleIfNeeded("MF");
            UpdateAudioTelemetry();

            // MF path plays audio through the local playback buffer; Core also
            // receives the same PCM below.
            if (IsPublishedGraphCurrent(graphGeneration) &&
                IsPassthroughEnabled && !IsMuted && !IsTempMuted &&
                !_directorMonitorOwned &&
                studioPlaybackBuffer is not null)
            {
                // The gain works on a fresh copy, so the caller's buffer still reaches the studio
                // session and CaptureCore unchanged.
                var playbackBytes = ApplyPlaybackGain(data, offset, count, studioFormat?.BitsPerSample ?? 16, IsIeeeFloat(studioFormat));
                studioPlaybackBuffer.AddSamples(playbackBytes, 0, playbackBytes.Length);
            }
        
            // ── Hand raw PCM to CaptureCore ──
        
                        if (IsPublishedGraphCurrent(graphGeneration) && StudioSession.IsActive)
                StudioSession.OfferManagedAudio(
                    this,
                    data,
                    offset,
                    count,
                    studioFormat,
                    feedGeneration,
                    () => IsPublishedGraphCurrent(graphGeneration) &&
                        _isMFAudioMode &&
                        phoneSource == IsPhoneSourceOwner &&
                        ReferenceEquals(studioFormat, _mfWaveFormat));

            // Core receives the raw, ungained bytes. A missing native DLL is tolerated, as is any
            // other exception from the feed.
            try
            {
                if (!IsPublishedGraphCurrent(graphGeneration))
                {
                    return;
                }

                // UTC ticks, in 100-nanosecond units, taken at the moment of feeding rather than
                // at capture.
                var feedTimestampHundredNanoseconds = DateTime.UtcNow.Ticks;
                // Pins the managed array so the native call can read it, and applies the offset to
                // the pinned pointer.
                fixed (byte* audioPointer = data)
                {
                    CaptureCore.cc_feed_audio_sample(
                        audioPointer + offset,
                        count,
                        feedTimestampHundredNanoseconds);
                }
            }
            catch (DllNotFoundException) { /* DLL optional */ }
            catch { /* ABSORB-PHASE-2-LOOP-FEED-AUDIO-SAMPLE-001 path */ }

        
            // ── PCM Level Meter ──
            float sum = 0; int levelSamples = 0;
            // RMS level over the packet. For example, two 16-bit samples of 16384 and -16384 each
            // scale to ±0.5; their squares average 0.25, giving a level of 0.5. Formats other than
            // 16 or 32 bits leave AudioLevel unchanged.
            int bitsPerSample = studioFormat?.BitsPerSample ?? 16;
            if (bitsPerSample == 16)
            {
                // The loop bound guarantees both bytes of each sample exist; an odd trailing byte
                // is ignored.
                for (int i = offset; i < offset + count - 1; i += 2)
                {
                    float v = BitConverter.ToInt16(data, i) / 32768f;
                    sum += v * v; levelSamples++;
                }
            }
            else if (bitsPerSample == 32)
            {
                // 32-bit MF data is read as float samples here.
                for (int i = offset; i < offset + count - 3; i += 4)
                {
                    float v = BitConverter.ToSingle(data, i);
                    sum += v * v; levelSamples++;
                }
            }
            if (levelSamples > 0)
            {
                AudioLevel = MathF.Sqrt(sum / levelSamples);
                AudioLevelChanged?.Invoke(this, new AudioLevelChangedEventArgs(AudioLevel));
            }
        }
    

        // ---- Stop Capture ----
        public void Stop()
        {
            // Synchronous wrapper; the stop runs on the owner thread later, and its failures are
            // only logged.
            ObserveGraphTask(StopAsync("requested"), "stop");
        }

        /// <summary>
        /// Bumps the generation and invalidates synchronously, so in-flight builds abandon
        /// themselves and packets stop right away, before the teardown is queued.
        /// </summary>
        public Task StopAsync(string reason = "requested")
        {
            Interlocked.Increment(ref _graphRequestGeneration);
            InvalidateManagedAudioSession();
            return RequestGraphStopAsync(reason);
        }

        /// <summary>
        /// Owner-thread teardown. All fields are cleared first, so packets arriving late fail the
        /// generation and sender checks. Handlers are detached, then capture, WaveIn and playback
        /// are stopped before any is disposed. Every step runs even if an earlier one throws, and
        /// all collected failures are raised together at the end.
        /// </summary>
        private void StopGraphCore()
        {

            if (!_graphHost.IsOwnerThread)
            {
                throw new InvalidOperationException(
                    "Managed audio graph teardown must run on its MTA owner thread.");
            }

            // Local copies keep the objects reachable for stop and dispose after the fields are
            // nulled.
            var capture = _capture;
            var waveIn = _waveIn;
            var playback = _playback;

            _capture = null;
            _waveIn = null;
            _playback = null;
            Volatile.Write(ref _playbackState, "null");
            _playbackBuffer = null;
            _activeFormat = null;
            IsEnabled = false;
            Volatile.Write(ref _publishedGraphGeneration, 0);
            _isMFAudioMode = false;
            _mfWaveFormat = null;
            Volatile.Write(ref _actualCaptureEndpoint, null);

            if (capture is not null)
            {
                capture.DataAvailable -= OnDataAvailable;
            }
            if (waveIn is not null)
            {
                waveIn.DataAvailable -= OnDataAvailable;
            }

            List<Exception>? failures = null;
            Try(() => capture?.StopRecording(), "WASAPI capture stop");
            Try(() => waveIn?.StopRecording(), "WaveIn stop");
            Try(() => playback?.Stop(), "passthrough stop");
            Try(() => capture?.Dispose(), "WASAPI capture dispose");
            Try(() => waveIn?.Dispose(), "WaveIn dispose");
            Try(() => playback?.Dispose(), "passthrough dispose");

            Logger.Log("Audio", "Audio stopped");

            // Resets the level, silence and telemetry state, so the next session starts its
            // windows fresh.
            AudioLevel = 0;
            _allZeroCount = 0;
            _allZeroEventFired = false;
            _telemetryWindowStart = DateTime.MinValue;
            _telemetryLastCallback = DateTime.MinValue;
            _telemetryCallbacks = 0;
            _telemetryMaxWallGapMs = 0;
            _telemetryLargeGapCount = 0;
            _lastDiagLog = DateTime.MinValue;

            // Thrown only after every release step has run. Any caller awaiting the stop sees the
            // AggregateException.
            if (failures is not null && failures.Count > 0)
            {
                throw new AggregateException("Managed audio graph teardown failed.", failures);
            }

            // Runs one release step, logs any exception, and adds it to the shared failure list
            // instead of aborting the teardown.
            void Try(System.Action action, string step)
            {
                try { action(); }
                catch (Exception ex)
                {
                    // Continue releasing the graph's remaining handles, then fail
                    // once teardown has finished.
                    Logger.Error("Audio", ex, step);
                    (failures ??= new List<Exception>()).Add(ex);
                }
            }
        }

        public void AcquirePhoneSourceOwnership()
        {
            ObserveGraphTask(AcquirePhoneSourceOwnershipAsync(), "phone-source-acquire");
        }

        public Task AcquirePhoneSourceOwnershipAsync()
        {
            return SetPhoneSourceOwnershipAsync(true);
        }

        public void ReleasePhoneSourceOwnership()
        {
            ObserveGraphTask(ReleasePhoneSourceOwnershipAsync(), "phone-source-release");
        }

        public Task ReleasePhoneSourceOwnershipAsync()
        {
            return SetPhoneSourceOwnershipAsync(false);
        }

        /// <summary>
        /// Serialises ownership changes into a chain, with each transition awaiting the previous
        /// one. For example, acquire creates T1; a quick release creates T2, which waits for T1; a
        /// second acquire requested while the target is already true returns the current tail
        /// rather than queueing again. A faulted earlier transition makes the next one fault as
        /// well, because awaiting it rethrows.
        /// </summary>
        private Task SetPhoneSourceOwnershipAsync(bool owned)
        {
            Task previous;
            TaskCompletionSource completion;
            lock (_phoneOwnershipGate)
            {
                if (_phoneOwnershipTarget == owned)
                {
                    return _phoneOwnershipTransition;
                }
                _phoneOwnershipTarget = owned;
                previous = _phoneOwnershipTransition;
                // Continuations run asynchronously, so callers awaiting this task do not resume
                // inline inside the transition.
                completion = new TaskCompletionSource(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                _phoneOwnershipTransition = completion.Task;
            }

            _ = CompletePhoneSourceOwnershipTransitionAsync(previous, owned, completion);
            return completion.Task;
        }

        private async Task CompletePhoneSourceOwnershipTransitionAsync(
            Task previous,
            bool owned,
            TaskCompletionSource completion)
        {
            try
            {
                await previous.ConfigureAwait(false);
                // On acquire, the flag is set before the stop, so standard packet paths are
                // rejected at once. The temporary mute covers frames already queued, and the stop
                // then removes the standard graph.
                if (owned)
                {
                    Interlocked.Exchange(ref _phoneSourceOwnership, 1);
                    Mute(TimeSpan.FromMilliseconds(350));
                    await StopAsync("phone-source-acquire").ConfigureAwait(false);
                    Logger.Log("Audio", "Phone Source acquired exclusive managed audio ownership");
                }
                else if (IsPhoneSourceOwner)
                {
                    Mute(TimeSpan.FromMilliseconds(350));
                    await StopAsync("phone-source-release").ConfigureAwait(false);
                    Interlocked.Exchange(ref _phoneSourceOwnership, 0);
                    Logger.Log("Audio", "Phone Source released managed audio ownership after mute/flush/stop");
                }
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
        /// Same build-and-publish sequence as ReplaceGraphAsync, but it reports whether a WaveIn
        /// graph was published, and it skips the HasGraphCore check. Because the method is async,
        /// the disposed exception reaches the caller through the returned task.
        /// </summary>
        public async Task<bool> TryStartWithWaveInAsync(string deviceName)
        {
            if (IsPhoneSourceOwner)
            {
                Logger.Log("Audio", $"Ignored WaveIn fallback while Phone Source owns route: '{deviceName}'");
                return false;
            }
            if (Volatile.Read(ref _disposeStarted) != 0)
            {
                throw new ObjectDisposedException(nameof(AudioService));
            }

            // Reserve before any await. This does not wait for WASAPI's old
            // session to stop, so the user's newest request supersedes stale work.
            var generation = Interlocked.Increment(ref _graphRequestGeneration);
            InvalidateManagedAudioSession();
            await RequestGraphStopAsync("wavein-start-replace").ConfigureAwait(false);
            if (generation != Volatile.Read(ref _graphRequestGeneration))
            {
                return false;
            }

            // The tuple means (built successfully, may clean up). Cleanup is skipped only when a
            // newer request made this build never run.
            var (builderSucceeded, canCleanup) = await _graphHost.InvokeAsync(() =>
            {
                if (generation != Volatile.Read(ref _graphRequestGeneration))
                {
                    // Stop already absorbed the only session; no stale build starts.
                    return (false, false);
                }
                if (!TryStartWithWaveInCore(deviceName) ||
                    generation != Volatile.Read(ref _graphRequestGeneration) ||
                    _graphHost.IsPoisoned)
                {
                    return (false, true);
                }

                StartPassthroughPlaybackCore();
                return (
                    generation == Volatile.Read(ref _graphRequestGeneration) &&
                    !_graphHost.IsPoisoned,
                    true);
            }, "wavein-start", ManagedAudioGraphHost.DefaultInvokeDeadline).ConfigureAwait(false);
            var published = builderSucceeded &&
                generation == Volatile.Read(ref _graphRequestGeneration) &&
                !_graphHost.IsPoisoned;

            if (published)
            {
                Volatile.Write(ref _publishedGraphGeneration, generation);
                IsEnabled = true;
            }

            // A graph that was built but not published is invalidated and stopped, so no
            // unpublished WaveIn device keeps recording.
            if (!published && canCleanup)
            {
                InvalidateManagedAudioSession();
                await RequestGraphStopAsync("wavein-start-cleanup").ConfigureAwait(false);
            }
            return published;
        }

        /// <summary>
        /// Chooses a WaveIn device through the selection policy and records at a fixed 48 kHz,
        /// 16-bit stereo in 50 ms buffers. That is 48000 × 4 × 0.05 = 9,600 bytes per callback. Any
        /// exception here, including from the render setup, fails the whole start, and the caller
        /// stops whatever was assigned.
        /// </summary>
        private bool TryStartWithWaveInCore(string deviceName)
        {
            if (!_graphHost.IsOwnerThread)
            {
                throw new InvalidOperationException("Managed audio graph creation must run on its MTA owner thread.");
            }
            try
            {
                // Enumerate via WaveInEvent.DeviceCount/GetCapabilities and let the
                // selection policy pick a device; no match fails closed.
                var waveInCount = WaveInEvent.DeviceCount;
                Logger.Log("Audio", $"WaveIn: Enumerating {waveInCount} devices, searching for '{deviceName}'");

                var waveInCandidates = new List<(int Number, string ProductName)>();
                for (int i = 0; i < waveInCount; i++)
                {
                    var cap = WaveInEvent.GetCapabilities(i);
                    Logger.Log("Audio", $"  WaveIn[{i}]: '{cap.ProductName}' ({cap.Channels}ch)");
                    waveInCandidates.Add((i, cap.ProductName));
                }

                // The policy receives the device numbers and product names. A negative device
                // number means nothing acceptable was found.
                var selection = WaveInEndpointSelectionPolicy.Select(deviceName, waveInCandidates);
                var index = selection.DeviceNumber;
                if (index < 0)
                {
                    Logger.Log("Audio", $"WaveIn: fail closed; reason={selection.Reason}");
                    return false;
                }

                Logger.Log("Audio", $"WaveIn: selected device {index}; " +
                    $"reason={selection.Reason}");

                _waveIn = new WaveInEvent
                {
                    DeviceNumber = index,
                    WaveFormat = new WaveFormat(48000, 16, 2),
                    BufferMilliseconds = 50
                };
                // As on the WASAPI path, the handler and active format are set before recording
                // starts.
                _waveIn.DataAvailable += OnDataAvailable;
                _activeFormat = _waveIn.WaveFormat;

                // ---- Init RENDER playback for passthrough ----
                // The enumerator is released explicitly in the finally block below.
                var enumerator = new MMDeviceEnumerator();
                try
                {
                    var renderDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Console);
                    _playbackBuffer = new BufferedWaveProvider(_waveIn.WaveFormat)
                    {
                        DiscardOnBufferOverflow = true,
                        BufferDuration = TimeSpan.FromMilliseconds(120)
                    };
                    _playback = new WasapiOut(renderDevice, AudioClientShareMode.Shared, false, 50);
                    _playback.Init(_playbackBuffer);
                    try { _playback.Volume = _passthroughVolume; } catch { }

                    // CRITICAL: generation increment BEFORE StartRecording. Callback racing
                    // on capture thread must never observe a stale generation value.
                    Interlocked.Increment(ref _diagnosticGeneration);
                    _dataCallbackCount = 0;
                    _allZeroCount = 0;
                    // Starts true, so the one-time silent-source log stays quiet until a
                    // non-silent callback clears the flag.
                    _allZeroEventFired = true;
                    if (_captureStartUtc == DateTime.MinValue)
                    {
                        _captureStartUtc = DateTime.UtcNow;
                    }
                    _firstSampleLogged = false;
                    // Recording starts only after the buffer, playback and counters are ready.
                    _waveIn.StartRecording();

                    ArmCallbackLivenessWatchdog("WaveIn");
                    Logger.Log("Audio", "✓ WaveIn audio capture started: 48000Hz, 16bit, 2ch");
                    return true;
                }
                finally
                {
                    // Guarantees release even on a throw from StartRecording.
                    enumerator?.Dispose();
                }
            }
            catch (Exception ex)
            {
                    Logger.Error("Audio", ex, "WaveIn start failed");
                return false;
            }
        }


        /// <summary>
        /// Replaces any earlier timer and starts a new one that first fires after 1.5 s and then
        /// every second. Each tick feeds the current callback count to the liveness policy. A tick
        /// from a replaced timer, or a tick while the service is disabled, returns at once. On the
        /// first Stalled result the timer is disposed and one event is raised. The handlers run on
        /// the timer thread while _callbackWatchdogLock is held.
        /// </summary>
        private void ArmCallbackLivenessWatchdog(string source)
        {
            int diagnosticGeneration;
            AudioCallbackLivenessPolicy policy;
            lock (_callbackWatchdogLock)
            {
                try { _stallTimer?.Dispose(); } catch { }
                policy = new AudioCallbackLivenessPolicy(3);
                diagnosticGeneration = Interlocked.Increment(ref _callbackWatchdogGeneration);
                Interlocked.Exchange(ref _managedStallEventFired, 0);
                _stallTimer = new Timer(_ =>
                {
                    lock (_callbackWatchdogLock)
                    {
                        if (diagnosticGeneration != Volatile.Read(ref _callbackWatchdogGeneration) ||
                            !IsEnabled)
                        {
                            return;
                        }
                        var callbackSnapshot = Volatile.Read(ref _dataCallbackCount);
                        if (policy.Observe(callbackSnapshot) !=
                            AudioCallbackHealth.Stalled)
                        {
                            return;
                        }
                        // Bumping the generation makes any queued ticks from this timer return, so
                        // a stall is reported only once per arm.
                        Interlocked.Increment(ref _callbackWatchdogGeneration);
                        try { _stallTimer?.Dispose(); } catch { }
                        _stallTimer = null;

                        // A WASAPI stall during startup triggers the fallback chain.
                        if (source == "WASAPI" && callbackSnapshot < 3 && !_allZeroEventFired)
                        {
                            _allZeroEventFired = true;
                            Logger.Log("Audio",
                                $"★ WASAPI startup stall detected: {callbackSnapshot} callback(s), " +
                                "no sustained growth for 3s — triggering fallback chain");
                            AudioAllZeroDetected?.Invoke(this, EventArgs.Empty);
                            return;
                        }

                        // Do not restart the graph from a timer thread; report the stall
                        // once and let the owner request recovery.
                        if (Interlocked.Exchange(ref _managedStallEventFired, 1) != 0)
                        {
                            return;
                        }
                        Logger.Log("Audio", $"★ {source} runtime stall detected: callbacks={callbackSnapshot}, " +
                                            "no growth for 3s — requesting bounded capture recovery");
                        ManagedAudioStalled?.Invoke(this, EventArgs.Empty);
                    }
                }, null, 1500, 1000);
            }
        }
        /// <summary>
        /// The property flips immediately on the caller's thread, and the packet paths read it on
        /// their next packet. Stopping or starting the render runs queued on the owner thread.
        /// </summary>
        public void ToggleMute()
        {
            IsMuted = !IsMuted;
            var newMuted = IsMuted;
            Logger.Log("Audio", $"Mute: {newMuted}");
            QueueGraphControl(() =>
            {
                if (newMuted)
                {
                    try { _playback?.Stop(); Volatile.Write(ref _playbackState, nameof(PlaybackState.Stopped)); } catch { }
                }
                else
                {
                    StartPassthroughPlaybackCore();
                }
            }, "mute-toggle");
        }

        /// <summary>
        /// Read fresh for every packet by ApplyPlaybackGain. For example, 5.0 becomes 3.0 and 0.2
        /// becomes 0.5. The gain affects passthrough only.
        /// </summary>
        public void SetPlaybackGain(float gain)
        {
            _playbackGain = Math.Clamp(gain, 0.5f, 3.0f);
            Logger.Log("Audio", $"Playback gain set to {_playbackGain:F2}x");
        }

        /// <summary>
        /// Always returns a new array of count bytes and leaves the source untouched. A gain within
        /// 0.001 of 1 is a plain copy. Samples are scaled with saturation. Bit depths other than 16
        /// or 32 are copied unchanged, and a trailing partial sample is left as zero bytes.
        /// </summary>
        private byte[] ApplyPlaybackGain(byte[] source, int offset, int count, int bitsPerSample, bool isFloat32 = false)
        {
            float gain = _playbackGain;
            if (Math.Abs(gain - 1.0f) < 0.001f)
            {
                byte[] copy = new byte[count];
                Buffer.BlockCopy(source, offset, copy, 0, count);
                return copy;
            }

            byte[] bufferToProcess = new byte[count];
            if (bitsPerSample == 16)
            {
                for (int i = 0; i < count - 1; i += 2)
                {
                    // Rebuilds a little-endian signed 16-bit sample. For example, 20000 × 1.8 =
                    // 36000 clamps to 32767, while -10000 × 1.8 = -18000 fits as is.
                    int short_val = (short)(source[offset + i] | (source[offset + i + 1] << 8));
                    int gained = (int)(short_val * gain);
                    if (gained > 32767) gained = 32767;
                    else if (gained < -32768) gained = -32768;
                    bufferToProcess[i] = (byte)(gained & 0xFF);
                    bufferToProcess[i + 1] = (byte)((gained >> 8) & 0xFF);
                }
            }
            else if (bitsPerSample == 32 && isFloat32)
            {
                // Float samples are clamped to the range -1.0 to 1.0 after scaling.
                for (int i = 0; i < count - 3; i += 4)
                {
                    float val = BitConverter.ToSingle(source, offset + i);
                    float gained = val * gain;
                    if (gained > 1.0f) gained = 1.0f;
                    else if (gained < -1.0f) gained = -1.0f;
                    byte[] bytes = BitConverter.GetBytes(gained);
                    bufferToProcess[i] = bytes[0];
                    bufferToProcess[i + 1] = bytes[1];
                    bufferToProcess[i + 2] = bytes[2];
                    bufferToProcess[i + 3] = bytes[3];
                }
            }
            else if (bitsPerSample == 32)
            {
                for (int i = 0; i < count - 3; i += 4)
                {
                    int int_val = BitConverter.ToInt32(source, offset + i);
                    // Multiplies in double and holds the result in a long, so a value such as
                    // int.MaxValue × 1.8 can be clamped before it narrows back to int.
                    long gained = (long)((double)int_val * gain);
                    if (gained > 2147483647) gained = 2147483647;
                    else if (gained < -2147483648) gained = -2147483648;
                    byte[] bytes = BitConverter.GetBytes((int)gained);
                    bufferToProcess[i] = bytes[0];
                    bufferToProcess[i + 1] = bytes[1];
                    bufferToProcess[i + 2] = bytes[2];
                    bufferToProcess[i + 3] = bytes[3];
                }
            }
            else
            {
                Buffer.BlockCopy(source, offset, bufferToProcess, 0, count);
            }
            return bufferToProcess;
        }

        /// <summary>
        /// Clamps to the range 0 to 1 and caches the value, which the next graph build applies
        /// after Init. The live render volume updates on the owner thread.
        /// </summary>
        public void SetPassthroughVolume(float volume)
        {
            volume = Math.Clamp(volume, 0f, 1f);
            _passthroughVolume = volume;
            QueueGraphControl(() =>
            {
                try
                {
                    if (_playback is not null)
                    {
                        _playback.Volume = volume;
                        Logger.Log("Audio", $"Passthrough volume set to {volume:P0}");
                    }
                    else
                    {
                        Logger.Log("Audio", $"Passthrough volume cached to {volume:P0} (will apply on next Start)");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Audio", ex, "SetPassthroughVolume failed");
                }
            }, "passthrough-volume");
        }

        /// <summary>
        /// The flag changes immediately. Starting or stopping the render device is queued on the
        /// owner thread.
        /// </summary>
        public void SetPassthroughEnabled(bool enabled)
        {
            IsPassthroughEnabled = enabled;
            Logger.Log("Audio", $"Passthrough: {enabled}");
            QueueGraphControl(() =>
            {
                if (enabled)
                {
                    StartPassthroughPlaybackCore();
                }
                else
                {
                    try { _playback?.Stop(); Volatile.Write(ref _playbackState, nameof(PlaybackState.Stopped)); } catch { }
                }
            }, "passthrough-enabled");
        }

        /// <summary>
        /// Must run on the owner thread; every caller reaches it through the graph host. Play
        /// starts only when passthrough is enabled, the user has not muted it, the Director monitor
        /// does not own monitoring, and a render device exists. The resulting state is stored for
        /// diagnostics.
        /// </summary>
        private void StartPassthroughPlaybackCore()
        {
            if (IsPassthroughEnabled && !IsMuted &&
                !_directorMonitorOwned &&
                _playback is not null)
            {
                try
                {
                    _playback.Play();
                    var state = _playback.PlaybackState.ToString();
                    Volatile.Write(ref _playbackState, state);
                    Logger.Log("Audio", $"✓ Audio passthrough started (state={state})");
                }
                catch (Exception ex)
                {
                    Logger.Error("Audio", ex, "Passthrough play failed");
                }
            }
        }

        // ---- Capture-time diagnostics ----

        /// <summary>
        /// Log "first sample at Xms" once per session, measured from capture start.
        /// </summary>
        void LogFirstSampleIfNeeded(string path)
        {
            // The flag is reset by each start, so the log appears once per session. It is skipped
            // while no start time is recorded.
            if (_firstSampleLogged) return;
            if (_captureStartUtc == DateTime.MinValue) return;
            _firstSampleLogged = true;
            var deltaMs = (DateTime.UtcNow - _captureStartUtc).TotalMilliseconds;
            Logger.Log("Audio", $"[Audio] First sample at {deltaMs:F0} ms since capture start (path={path})");
        }

        /// <summary>
        /// Per-window timing telemetry — logs aggregate gap statistics every 5 seconds
        /// during startup or when large gaps occur. Useful for spotting non-stationary
        /// capture cadence (jitter, late callbacks, dropouts) without flooding the log.
        /// </summary>
        void UpdateAudioTelemetry()
        {
            var now = DateTime.UtcNow;
            if (_telemetryWindowStart == DateTime.MinValue) _telemetryWindowStart = now;
            _telemetryCallbacks++;
            if (_telemetryLastCallback != DateTime.MinValue)
            {
                var gapMs = (int)(now - _telemetryLastCallback).TotalMilliseconds;
                if (gapMs > _telemetryMaxWallGapMs) _telemetryMaxWallGapMs = gapMs;
                if (gapMs > 40) _telemetryLargeGapCount++;
            }
            _telemetryLastCallback = now;

            var windowElapsedMs = (now - _telemetryWindowStart).TotalMilliseconds;
            if (windowElapsedMs < 5000) return;

            // A window is flagged when any gap exceeded 40 ms or the largest gap reached 80 ms.
            var largeGap = _telemetryLargeGapCount > 0 || !(_telemetryMaxWallGapMs < 80);
            var startupWindow = _captureStartUtc != DateTime.MinValue &&
                (now - _captureStartUtc).TotalSeconds < 30;
            if (startupWindow || largeGap)
            {
                var label = startupWindow ? "[Audio Telemetry]" : "[Audio Anomaly]";
                Logger.Log("Audio", $"{label} window={windowElapsedMs:F0}ms callbacks={_telemetryCallbacks} gap>40ms={_telemetryLargeGapCount} maxWallGap={_telemetryMaxWallGapMs}ms");
                // Steady-state telemetry is intentionally suppressed from the normal user log.
            }
            _telemetryWindowStart = now;
            _telemetryCallbacks = 0;
            _telemetryMaxWallGapMs = 0;
            _telemetryLargeGapCount = 0;
        }

        // ---- Capture Data Handler ----
        private unsafe void OnDataAvailable(object? sender, WaveInEventArgs e)
        {
            // Taken first, so AudioCaptured carries the time the callback was entered rather than
            // the time the event was raised.
            long callbackEntryTimestamp = Stopwatch.GetTimestamp();
            long graphGeneration = Volatile.Read(ref _publishedGraphGeneration);
            if (!IsPublishedGraphCurrent(graphGeneration))
            {
                return;
            }

            // Rejects callbacks from a device that has been replaced or nulled, even if NAudio
            // still delivers a buffer from it.
            if (sender != _capture && sender != _waveIn) return;
            if (e.BytesRecorded == 0) return;
            if (IsPhoneSourceOwner) return;
            if (IsTempMuted)
            {
                // Temp mute active → produce no PCM to Core for this batch.
                return;
            }

            // Snapshots fix the format and buffer for this packet while teardown may be nulling
            // the fields.
            var studioFormat = _activeFormat;
            var studioPlaybackBuffer = _playbackBuffer;
            var feedGeneration = DiagnosticGeneration;

            Interlocked.Increment(ref _diagnosticCallbackCount);
            // Incremented without Interlocked, because each capture device delivers callbacks on a
            // single thread; the watchdog reads the count with Volatile.
            _dataCallbackCount++;
            LogFirstSampleIfNeeded(_waveIn is not null ? "WaveIn" : "WASAPI");
            UpdateAudioTelemetry();

            if (IsPublishedGraphCurrent(graphGeneration) && AudioCaptured is not null && studioFormat is not null)
            {
                AudioCaptured?.Invoke(this, new AudioCapturedEventArgs(
                    e.Buffer,
                    e.BytesRecorded,
                    studioFormat.SampleRate,
                    studioFormat.BitsPerSample,
                    studioFormat.Channels,
                    callbackEntryTimestamp,
                    IsIeeeFloat(studioFormat)));
            }

            // The studio session receives a delegate to re-check validity later. It requires the
            // same generation, the same sender, and the same format instance, so a rebuilt graph
            // invalidates packets offered earlier.
            if (IsPublishedGraphCurrent(graphGeneration) && StudioSession.IsActive)
                StudioSession.OfferManagedAudio(
                    this,
                    e.Buffer,
                    0,
                    e.BytesRecorded,
                    studioFormat,
                    feedGeneration,
                    () => IsPublishedGraphCurrent(graphGeneration) &&
                        (sender == _capture || sender == _waveIn) &&
                        ReferenceEquals(studioFormat, _activeFormat));
            // ── Hand raw bytes to CaptureCore. A missing DLL is skipped cleanly. ──
            try
            {
                // Checked again just before the native call, because the event handlers and studio
                // offer above may have let a stop land.
                if (!IsPublishedGraphCurrent(graphGeneration))
                {
                    return;
                }

                var feedTimestampHundredNanoseconds = DateTime.UtcNow.Ticks;
                fixed (byte* audioPointer = e.Buffer)
                {
                    CaptureCore.cc_feed_audio_sample(
                        audioPointer,
                        e.BytesRecorded,
                        feedTimestampHundredNanoseconds);
                }
            }
            catch (DllNotFoundException)
            {
                // DLL not present — skip cleanly
            }
            catch (Exception ex)
            {
                Logger.Log("Audio", "cc_feed_audio_sample failed: " + ex.Message);
            }
            
            // ── Raw sample diagnostics: all-zero / max sample observation ──
            var _activeFormart = _activeFormat;
            // Without a format, the diagnostics assume 32-bit integer data. Only the first 512
            // bytes are inspected, which is 256 samples at 16-bit.
            int _bps = _activeFormart?.BitsPerSample ?? 32;
            bool _isFloat = IsIeeeFloat(_activeFormart);
            // Logs callbacks 1–5 and then 10, 20, … up to 100: fifteen sample reports per session.
            if (_dataCallbackCount <= 5 || (_dataCallbackCount <= 100 && _dataCallbackCount % 10 == 0))
            {
                // First 5 callbacks, then every 10th up to 100, to avoid flooding the diag log.
                bool _allZero = true;
                float _maxSample = 0f;
                if (_bps == 32 && _isFloat)
                {
                    for (int _i = 0; _i < Math.Min(e.BytesRecorded, 512) - 3; _i += 4)
                    {
                        float _s = BitConverter.ToSingle(e.Buffer, _i);
                        if (_s != 0f) { _allZero = false; _maxSample = Math.Max(_maxSample, Math.Abs(_s)); }
                    }
                }
                else if (_bps == 32)
                {
                    for (int _i = 0; _i < Math.Min(e.BytesRecorded, 512) - 3; _i += 4)
                    {
                        int _s = BitConverter.ToInt32(e.Buffer, _i);
                        if (_s != 0) { _allZero = false; _maxSample = Math.Max(_maxSample, Math.Abs(_s / 2147483648f)); }
                    }
                }
                else if (_bps == 16)
                {
                    for (int _i = 0; _i < Math.Min(e.BytesRecorded, 512) - 1; _i += 2)
                    {
                        short _s = BitConverter.ToInt16(e.Buffer, _i);
                        if (_s != 0) { _allZero = false; _maxSample = Math.Max(_maxSample, Math.Abs(_s) / 32768f); }
                    }
                }
                var _diagTag = "Audio";
                Logger.Log(_diagTag, $"[raw #{_dataCallbackCount}] bytes={e.BytesRecorded}, allZero={_allZero}, maxSample={_maxSample:F6}, bufWriteOk={(IsPassthroughEnabled && !IsMuted && _playbackBuffer != null)}");
            }
            var _now = DateTime.UtcNow;
            // At most one status line every 5 seconds, including the playback state string and the
            // current buffered byte count.
            if ((_now - _lastDiagLog).TotalSeconds >= 5)
            {
                _lastDiagLog = _now;
                var _localState = Volatile.Read(ref _playbackState);
                var _localBufBytes = _playbackBuffer?.BufferedBytes ?? 0;
                var _callbackDiagTag = "Audio";
                Logger.Log(_callbackDiagTag, $"[diag] callbacks={_dataCallbackCount}, level={AudioLevel:F3}, passthrough={IsPassthroughEnabled}, muted={IsMuted}, playback={_localState}, bufBytes={_localBufBytes}, bytesRecorded={e.BytesRecorded}");
            }
// Calculate level (always — needed for signal detection and level meter, even when muted)
            float sum = 0; int levelSamples = 0;
            // Reuses the bit depth and float flag from the diagnostics, so metering and the
            // diagnostics interpret the bytes the same way.
            int bitsPerSample = _bps;
            bool isFloat = _isFloat;
            if (bitsPerSample == 32 && isFloat)
            {
                for (int i = 0; i < e.BytesRecorded - 3; i += 4)
                {
                    float v = BitConverter.ToSingle(e.Buffer, i);
                    sum += v * v; levelSamples++;
                }
            }
            else if (bitsPerSample == 32)
            {
                for (int i = 0; i < e.BytesRecorded - 3; i += 4)
                {
                    float v = BitConverter.ToInt32(e.Buffer, i) / 2147483648f;
                    sum += v * v; levelSamples++;
                }
            }
            else if (bitsPerSample == 16)
            {
                for (int i = 0; i < e.BytesRecorded - 1; i += 2)
                {
                    float v = BitConverter.ToInt16(e.Buffer, i) / 32768f;
                    sum += v * v; levelSamples++;
                }
            }
            if (levelSamples > 0)
            {
                // The level is updated and the event raised even when the user has muted
                // passthrough.
                AudioLevel = MathF.Sqrt(sum / levelSamples);
                AudioLevelChanged?.Invoke(this, new AudioLevelChangedEventArgs(AudioLevel));
            }
            
            // Detect silent source audio: after 10 consecutive silent callbacks log it once;
            // no recovery is requested.
            if (AudioLevel < 0.0001f)
            {
                _allZeroCount++;
            }
            else
            {
                _allZeroCount = 0;
                _allZeroEventFired = false;
            }
            // A level below 0.0001 counts as silence. With 10 ms WASAPI buffers, ten silent
            // callbacks are about 100 ms; with 50 ms WaveIn buffers, about 500 ms. The message is
            // logged once and is re-armed only after a louder callback.
            if (_allZeroCount >= 10 && !_allZeroEventFired)
            {
                _allZeroEventFired = true;
                Logger.Log("Audio", "Source audio silent; capture packets continue; recovery not requested");
            }

            // ---- Playback via WASAPI render buffer ----
            // Runs when passthrough is enabled, not muted and not owned by the Director monitor.
            if (IsPublishedGraphCurrent(graphGeneration) &&
                IsPassthroughEnabled && !IsMuted && !IsTempMuted &&
                !_directorMonitorOwned &&
                studioPlaybackBuffer is not null)
            {
                // Gain is applied to a copy sized to BytesRecorded, so the capture buffer that
                // NAudio reuses is never modified.
                var playbackBytes = ApplyPlaybackGain(e.Buffer, 0, e.BytesRecorded, bitsPerSample, isFloat);
                studioPlaybackBuffer.AddSamples(playbackBytes, 0, playbackBytes.Length);
            }
        }

        // ---- USB VID and PID extractor ----
        private static string? ExtractVidPid(string devicePath)
        {
            var lower = devicePath.ToLowerInvariant();
            var vidIdx = lower.IndexOf("vid_");
            var pidIdx = lower.IndexOf("pid_");
            if (vidIdx < 0 || pidIdx < 0) return null;
            var vid = new string(lower.Skip(vidIdx).TakeWhile(c => c != '#' && c != '\\' && c != '&' && c != ' ').ToArray());
            var pid = new string(lower.Skip(pidIdx).TakeWhile(c => c != '#' && c != '\\' && c != '&' && c != ' ').ToArray());
            if (vid.Length < 8 || pid.Length < 8) return null;
            return $"{vid}&{pid}";
        }

        public void Dispose()
        {
            // Returns without waiting; teardown finishes in the background and its failures are
            // only logged.
            ObserveGraphTask(GetOrStartDisposeTask(), "dispose");
        }

        public ValueTask DisposeAsync()
        {
            return new ValueTask(GetOrStartDisposeTask());
        }

        /// <summary>
        /// Only the first call creates the teardown task, and it sets _disposeStarted inside the
        /// lock so start calls see it before teardown begins. Later calls get the same task.
        /// </summary>
        private Task GetOrStartDisposeTask()
        {
            TaskCompletionSource completion;
            lock (_disposeGate)
            {
                if (_disposeTask is not null)
                {
                    return _disposeTask;
                }
                completion = new TaskCompletionSource(
                    TaskCreationOptions.RunContinuationsAsynchronously);
                _disposeTask = completion.Task;
                Volatile.Write(ref _disposeStarted, 1);
            }

            _ = CompleteDisposeAsync(completion);
            return completion.Task;
        }

        /// <summary>
        /// Copies the teardown's outcome into the shared task: success, cancellation with its
        /// token, or the exception.
        /// </summary>
        private async Task CompleteDisposeAsync(TaskCompletionSource completion)
        {
            try
            {
                await DisposeCoreAsync().ConfigureAwait(false);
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
        /// Bumps the generation and invalidates first, so packets and pending builds stop. The
        /// graph is stopped on the owner thread before the host itself is disposed, because that
        /// thread is needed to release the NAudio objects.
        /// </summary>
        private async Task DisposeCoreAsync()
        {
            Interlocked.Increment(ref _graphRequestGeneration);
            InvalidateManagedAudioSession();
            await RequestGraphStopAsync("dispose").ConfigureAwait(false);
            await _graphHost.DisposeAsync().ConfigureAwait(false);
        }
        // ---- Render device diagnostics ----
        private void DetectRenderWarning(MMDevice device)
        {
            var warn = RenderWarning.None;
            try
            {
                // Endpoint state: not-present means WasapiOut would also stall silently.
                if (device.State != DeviceState.Active)
                {
                    warn = RenderWarning.NotPresent;
                    Logger.Log("Audio", $"⚠ Render endpoint state={device.State} (not active)");
                }
                else
                {
                    // Endpoint volume / mute
                    try
                    {
                        var ep = device.AudioEndpointVolume;
                        var vol = ep.MasterVolumeLevelScalar;
                        var muted = ep.Mute;
                        Logger.Log("Audio", $"Render volume: {vol:P0}, muted={muted}");
                        if (muted) warn = RenderWarning.Muted;
                        else if (IsLikelyBluetooth(device.FriendlyName) && vol < 0.10f) warn = RenderWarning.BluetoothOffline;
                        else if (vol < 0.10f) warn = RenderWarning.LowVolume;
                    }
                    catch (Exception epEx)
                    {
                        Logger.Log("Audio", $"Render volume query failed (non-fatal): {epEx.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Audio", $"DetectRenderWarning failed (non-fatal): {ex.Message}");
            }

            RenderDeviceWarning = warn;
            if (warn != RenderWarning.None)
            {
                Logger.Log("Audio", $"⚠ Render device warning: {warn} ({RenderDeviceName})");
                try { RenderWarningDetected?.Invoke(this, warn); } catch { }
            }
        }

        /// <summary>
        /// Friendly-name substring heuristic with no device-class check. "bt " needs a trailing
        /// space, so a name that merely ends in "BT" does not match.
        /// </summary>
        private static bool IsLikelyBluetooth(string? name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            var lower = name.ToLowerInvariant();
            return lower.Contains("bluetooth")
                || lower.Contains("bt ")
                || name.Contains("蓝牙") || name.Contains("藍牙")
                || name.Contains("小爱") || name.Contains("小愛")
                || lower.Contains("airpods") || lower.Contains("buds")
                || lower.Contains("xiaoai") || lower.Contains("xiaomi speaker")
                || lower.Contains("sonos");
        }
    }
}
