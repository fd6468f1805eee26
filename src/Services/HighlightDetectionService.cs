/*
 * Detects highlight moments during capture from audio levels, raw frame statistics, OCR matches
 * and native capture-core callbacks, and publishes them as HighlightEvent entries. Start and Stop
 * each bump a run generation counter. Callbacks, pumps and queued items carry the generation and
 * capture-session snapshot they were created under, and are dropped once either is no longer
 * current. Every detector funnels into AddHighlight, which applies the live-save route and the
 * hourly limit, then writes to a single-reader channel. A background worker drains that channel,
 * optionally grabs a thumbnail, appends to the retention-pruned log and raises HighlightDetected.
 * A shadow recorder receives parallel audio, frame and OCR feeds while its flag is on.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using System.Buffers;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading.Channels;
using Windows.Graphics.Imaging;
using CaptureSessionSnapshot = SelvoNor.CoreLogic.CaptureSessionSnapshot;

namespace SelvoNor.Services;

public sealed class HighlightDetectionService : IDisposable
{
    /// <summary>
    /// Seeded from the environment once at type load. It is volatile so that callback and pump
    /// threads see a later toggle without taking a lock. Each shadow feed below checks it before
    /// calling Shadow.
    /// </summary>
    internal static volatile bool ShadowV21Enabled = IsV21DefaultEnabled;
    /// <summary>
    /// Process-wide recorder shared by every instance. Its delegates read the flag, the data root
    /// and the analysis preset each time they are invoked, so later changes to any of them take
    /// effect without rebuilding the recorder.
    /// </summary>
    internal static readonly HighlightShadowRecorder Shadow = new(
        () => ShadowV21Enabled,
        () => DistributionChannel.LocalDataRoot,
        new HighlightShadowRecorderOptions { Log = m => Logger.Log("HighlightShadow", m), PresetProvider = () => CurrentAnalysisPreset });
    private readonly CaptureService _captureService;
    private readonly AudioService _audioService;
    /// <summary>
    /// Lock order used throughout: the lifecycle gate, then the state gate, then the native,
    /// OCR-pump or log locks. The lifecycle gate serializes whole Start/Stop sequences. The state
    /// gate guards detector fields and generation transitions.
    /// </summary>
    private readonly object _detectionLifecycleGate = new();
    private readonly object _detectionStateGate = new();
    /// <summary>
    /// Read without a lock on hot paths as a fast rejection. It is written only inside the state
    /// gate by Start and Stop, and the locked paths re-check it through IsCurrentDetectionRun.
    /// </summary>
    private volatile bool _isEnabled;
    /// <summary>
    /// While set, the audio handlers and the OCR handler feed the shadow recorder and then return
    /// before any scoring or AddHighlight call.
    /// </summary>
    private volatile bool _shadowOnlyMode;
    private CancellationTokenSource? _detectionCts;
    /// <summary>
    /// Incremented once by Start and once by Stop, so a value captured during a run stops matching
    /// as soon as that run ends. Zero never counts as a live run.
    /// </summary>
    private long _detectionRunGeneration;
    public const string AnalysisPresetSettingKey = "hlV21AnalysisPreset";
    /// <summary>
    /// Sliding window of the last 250 audio levels. The running sum _baselineSum keeps the average
    /// cheap to update: add the new sample, subtract each evicted one. Scoring waits until 50
    /// samples are present.
    /// </summary>
    private readonly Queue<float> _audioBaseline = new();
    private const int BaselineWindowSize = 250;
    private const int BaselineWarmupSize = 50;
    private float _baselineAverage;
    private float _baselineSum;
    /// <summary>
    /// A sample must be at least 0.015 to count as an audio spike. The visual scorer reuses this
    /// value as the minimum standard deviation.
    /// </summary>
    private const float AudioAbsoluteFloor = 0.015f;
    /// <summary>
    /// A baseline average at or below 0.01 is treated as silence and zeroes audio excitement. The
    /// visual scorer reuses this value as the minimum divisor.
    /// </summary>
    private const float AudioBaselineFloor = 0.01f;
    /// <summary>
    /// Leaky counter: it rises by one per excited sample, falls by one per calm sample and never
    /// goes below zero.
    /// </summary>
    private int _audioExciteCount;
    private float _previousBrightness;
    private float _previousLocalMax;
    private int _consecutiveVisualExceedCount;
    /// <summary>
    /// Eight bins per byte channel for the first three bytes of a pixel, normalized so each
    /// channel's eight bins sum to 1. All zeros before the first frame of a run.
    /// </summary>
    private float[] _previousHistogram = new float[24];
    /// <summary>
    /// Last 20 visual change scores, used for a rolling mean and standard deviation. Scoring waits
    /// until 6 are present.
    /// </summary>
    private readonly Queue<float> _visualChangeWindow = new();
    private const int VisualWindowSize = 20;
    private const int VisualWarmupSize = 6;
    /// <summary>
    /// Both excitement values are shared with CheckFusion. Audio excitement stays in 0..1. Visual
    /// excitement can exceed 1 when the OCR handler injects confidence × 1.5; for example, 0.8
    /// gives 1.2.
    /// </summary>
    private float _audioExcitement;
    private float _visualExcitement;
    private const float FusionThresholdBase = 1.1f;
    /// <summary>
    /// Doubles as the minimum per-dimension excitement fusion requires (above 0.3) and as the
    /// weight for the brightness and local-max terms of the visual score.
    /// </summary>
    private const float FusionMinDimension = 0.3f;
    /// <summary>
    /// Upper bound on one thumbnail capture in the publication worker, so a slow readback delays
    /// later highlights by at most this long.
    /// </summary>
    private static readonly TimeSpan HighlightSnapshotWaitTimeout =
        TimeSpan.FromMilliseconds(250);
    private readonly Task _highlightPublicationWorker;
    /// <summary>
    /// Counts highlights queued or in flight in the worker. AddHighlight requests a thumbnail only
    /// while this is 8 or below.
    /// </summary>
    private int _highlightPublicationBacklog;
    private int _disposeStarted;
    private DateTime _lastDiagLog = DateTime.MinValue;
    /// <summary>
    /// UTC time of the last accepted highlight. Every cooldown check compares against it, and a
    /// single value is shared by all detectors.
    /// </summary>
    private DateTime _lastHighlightTime = DateTime.MinValue;
    /// <summary>
    /// Starts at MinValue and is not reset by Start, so the first qualifying frame after enabling
    /// random saves fires immediately.
    /// </summary>
    private DateTime _lastRandomSaveTime = DateTime.MinValue;
    // Start/Stop transitions and the NativeCore OCR pump toggle are serialized by _ocrPumpGate:
    // a new pump is created only while _ocrPumpCts == null.
    private readonly object _nativeAudioPollGate = new();
    private readonly object _ocrPumpGate = new();
    private int _audioCallbackCount;
    private int _visualCallbackCount;
    /// <summary>
    /// Failed managed region copies. The count is logged on the first failure and then on every
    /// 120th, to keep logs quiet.
    /// </summary>
    private long _ocrManagedRegionCopyFailureCount;
    /// <summary>
    /// Int flag so Interlocked.Exchange can set it once. While it is 1, offered OCR frames are
    /// ignored. Nothing in this class resets it.
    /// </summary>
    private int _ocrManagedSuspendedForSession;
    /// <summary>
    /// Stopwatch timestamp of the last native audio callback. Zero means none yet. The fallback
    /// pump polls the level itself when this is zero or older than 350 ms.
    /// </summary>
    private long _lastNativeAudioCallbackTicks;
    private CancellationTokenSource? _nativeAudioPollCts;
    private Task? _nativeAudioPollTask;
    private CancellationTokenSource? _ocrPumpCts;
    private Task? _ocrPumpTask;
    /// <summary>
    /// The pump sleeps 750 ms between iterations but attempts OCR only when 1450 ms have passed
    /// since the last attempt. In between, it feeds the shadow recorder instead.
    /// </summary>
    private static readonly TimeSpan OcrPumpInterval = TimeSpan.FromMilliseconds(750);
    private static readonly TimeSpan OcrOomBackoff = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Three OOM failures in a row trigger a forced GC and a 60 s pause. Ten in total suspend OCR
    /// for the session.
    /// </summary>
    private const int OcrOomBackoffThreshold = 3;
    private const int OcrOomSuspendThreshold = 10;
    /// <summary>
    /// Start does not reset these counters, so OOM totals accumulate across runs of the same
    /// instance.
    /// </summary>
    private int _ocrOomConsecutive;
    private int _ocrOomTotal;
    private bool _ocrSuspendedForSession;

    // Native lane (NativeCore) detection → this service via RouteNativeHighlightFired.
    // Static because callback is process-wide and a single detection service instance owns it.
    private static readonly object s_nativeHighlightGate = new();
    /// <summary>
    /// The delegate is stored in a static field so it stays reachable for as long as native code
    /// holds a pointer to it.
    /// </summary>
    private static readonly CaptureCore.HighlightCallback s_nativeHighlightCallback = RouteNativeHighlightFired;
    private static HighlightDetectionService? s_nativeHighlightOwner;

    /// <summary>
    /// True unless the variable equals "0" or "false", ignoring case. An unset variable compares
    /// unequal to both, so shadow recording defaults to on.
    /// </summary>
    public static bool IsV21DefaultEnabled =>
        !string.Equals(Environment.GetEnvironmentVariable("PRIRILIA_V21_HIGHLIGHT_SHADOW"), "0", StringComparison.OrdinalIgnoreCase)
        && !string.Equals(Environment.GetEnvironmentVariable("PRIRILIA_V21_HIGHLIGHT_SHADOW"), "false", StringComparison.OrdinalIgnoreCase);

    public static HighlightPreset CurrentAnalysisPreset
    {
        // Read from settings on every access. A missing or unparseable value falls back to
        // Balanced.
        get => HighlightPresetNames.TryParse(
            AppSettings.Instance.Get<string>(AnalysisPresetSettingKey, "balanced"),
            out var preset) ? preset : HighlightPreset.Balanced;
        set => AppSettings.Instance.Set<string>(AnalysisPresetSettingKey, HighlightPresetNames.RawValue(value));
    }
    public HighlightSensitivity Sensitivity { get; set; } = HighlightSensitivity.Medium;
    public TimeSpan CooldownPeriod { get; set; } = TimeSpan.FromSeconds(60);
    public TimeSpan RetentionPeriod { get; set; } = TimeSpan.FromHours(24);
    public bool AudioDetectionEnabled { get; set; } = true;
    public bool VisualDetectionEnabled { get; set; } = true;
    public bool RandomSaveEnabled { get; set; }
    public int RandomSaveMinutes { get; set; } = 5;
    public float AudioSensitivity
    {
        get => _audioSensitivity;
        // The value is clamped before storing; for example, 1.3 is stored as 1.0. The new pair is
        // then forwarded to the native detector if it is live.
        set { _audioSensitivity = Math.Clamp(value, 0f, 1f); PushSensitivityToNative(); }
    }
    public float VisualSensitivity
    {
        get => _visualSensitivity;
        set { _visualSensitivity = Math.Clamp(value, 0f, 1f); PushSensitivityToNative(); }
    }

    /// <summary>Push current sensitivity to NativeCore so native detection honors UI sliders.</summary>
    private void PushSensitivityToNative()
    {
        // While stopped or without the native core this does nothing; Start pushes the current
        // values when it enables native detection. Native errors are ignored so the UI setter
        // never throws.
        if (!_isEnabled || !_captureService.IsNativeCoreActive) return;
        try { CaptureCore.cc_highlight_set_sensitivity(_audioSensitivity, _visualSensitivity); }
        catch { }
    }
    private float _audioSensitivity = 0.5f;
    private float _visualSensitivity = 0.5f;
    /// <summary>
    /// Aliases of the detection toggles, so both names read and write the same value.
    /// </summary>
    public bool HlAudioEnabled { get => AudioDetectionEnabled; set => AudioDetectionEnabled = value; }
    public bool HlVisualEnabled { get => VisualDetectionEnabled; set => VisualDetectionEnabled = value; }
    public bool HlAutoSave { get; set; } = true;
    public bool HlOcrEnabled { get; set; } = true;
    /// <summary>
    /// Truncates toward zero, so a 90.7 s cooldown reads back as 90.
    /// </summary>
    public int CooldownSeconds { get => (int)CooldownPeriod.TotalSeconds; set => CooldownPeriod = TimeSpan.FromSeconds(value); }
    public bool HlHourlyLimitEnabled { get; set; } = true;
    public int HlHourlyLimitCount { get; set; } = 20;
    /// <summary>
    /// Local-time timestamps of live saves that counted toward the hourly limit. Guarded by
    /// _logLock.
    /// </summary>
    private readonly List<DateTime> _hlHourlySaveTimestamps = [];
    public int HlHourlySaveCount
    {
        get
        {
            lock (_logLock)
            {
                // Counts entries from the last hour without removing older ones. AddHighlight does
                // the pruning.
                return _hlHourlySaveTimestamps.Count(t => (DateTime.Now - t).TotalHours < 1);
            }
        }
    }
    public bool IsEnabled => _isEnabled;
    internal long CurrentDetectionRunGeneration => Volatile.Read(ref _detectionRunGeneration);
    /// <summary>
    /// A captured generation is current only if it is positive, detection is on, and no Start or
    /// Stop has happened since it was captured.
    /// </summary>
    internal bool IsCurrentDetectionRun(long detectionRunGeneration) =>
        detectionRunGeneration > 0 && _isEnabled &&
        Volatile.Read(ref _detectionRunGeneration) == detectionRunGeneration;
    /// <summary>
    /// Not synchronized. Preset methods are expected to run from one thread.
    /// </summary>
    public List<SensitivityPreset> SavedPresets { get; } = [];
    public int HighlightCount
    {
        get
        {
            lock (_logLock)
            {
                // Reading the count also prunes expired events and releases their thumbnails.
                PruneExpiredEventsLocked(DateTime.UtcNow);
                return _highlightLog.Count;
            }
        }
    }
    private readonly List<HighlightEvent> _highlightLog = [];
    private readonly object _logLock = new();
    /// <summary>
    /// Unbounded, so TryWrite fails only after the writer has been completed in Dispose. Many
    /// detector threads write; only the publication worker reads.
    /// </summary>
    private readonly Channel<PendingHighlight> _highlightPublicationQueue =
        Channel.CreateUnbounded<PendingHighlight>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = false,
            AllowSynchronousContinuations = false
        });
    private readonly CancellationTokenSource _highlightPublicationCts = new();
    public List<HighlightEvent> HighlightLog
    {
        get
        {
            lock (_logLock)
            {
                PruneExpiredEventsLocked(DateTime.UtcNow);
                // Returns a copy of the list. The HighlightEvent objects themselves are shared
                // with the log.
                return _highlightLog.ToList();
            }
        }
    }

    public List<HighlightEvent> GetRecentEvents()
    {
        lock (_logLock)
        {
            PruneExpiredEventsLocked(DateTime.UtcNow);
            // The 50 newest events by timestamp, after expired ones are pruned.
            return _highlightLog.OrderByDescending(e => e.Timestamp).Take(50).ToList();
        }
    }

    private void PruneExpiredEventsLocked(DateTime nowUtc)
    {
        // Iterates backwards so RemoveAt does not shift indices that have not been visited yet.
        for (var i = _highlightLog.Count - 1; i >= 0; i--)
        {
            var evt = _highlightLog[i];
            if (HighlightThumbnailPolicy.IsExpired(evt.Timestamp, nowUtc, RetentionPeriod))
            {
                evt.ReleaseThumbnail();
                _highlightLog.RemoveAt(i);
            }
        }
    }

    private void EnforceThumbnailBudgetLocked()
    {
        // Collects timestamp and index for events that still hold a thumbnail. Events whose
        // indexes the policy returns lose only their thumbnail and stay in the log.
        var withThumbnails = new List<(DateTime, int)>(51);
        for (var i = 0; i < _highlightLog.Count; i++)
        {
            var evt = _highlightLog[i];
            if (evt.ThumbnailSnapshot != null)
                withThumbnails.Add((evt.Timestamp, i));
        }
        foreach (var index in HighlightThumbnailPolicy.SelectThumbnailIndexesToRelease(withThumbnails))
        {
            _highlightLog[index].ReleaseThumbnail();
        }
    }

    private void ClearHighlightLog()
    {
        lock (_logLock)
        {
            // Thumbnails are released before clearing so their resources are not left behind. The
            // hourly counter is reset along with the log.
            foreach (var evt in _highlightLog) evt.ReleaseThumbnail();
            _highlightLog.Clear();
            _hlHourlySaveTimestamps.Clear();
        }
    }

    /// <summary>
    /// Raised on the publication worker thread after the log lock is released.
    /// </summary>
    public event EventHandler<HighlightEvent>? HighlightDetected;

    /// <summary>
    /// The live-save route for highlight detections. The OGS auto-recording setting
    /// decides here, in detection order, whether a live-save detection saves and
    /// enters the clip archive/queue now, merges into an already-running save, or
    /// defers to the rolling capture.
    ///
    /// <para>
    /// Defaults to <see cref="HighlightLiveSaveRoute.SaveNow"/> when no provider is
    /// wired or the provider throws.
    /// </para>
    /// </summary>
    internal Func<HighlightLiveSaveRoute>? LiveSaveRouteProvider { get; set; }

    private HighlightLiveSaveRoute CurrentLiveSaveRoute()
    {
        // Falls back to SaveNow when no provider is set or when it throws, so a faulty provider
        // never blocks saves.
        try { return LiveSaveRouteProvider?.Invoke() ?? HighlightLiveSaveRoute.SaveNow; }
        catch { return HighlightLiveSaveRoute.SaveNow; }
    }

    public OcrHighlightService OcrService => _ocrService;
    private readonly OcrHighlightService _ocrService = new();

    public HighlightDetectionService(CaptureService captureService, AudioService audioService)
    {
        _captureService = captureService;
        _audioService = audioService;
        // The worker starts before any subscription, so the queue is drained for the whole
        // lifetime of the instance.
        _highlightPublicationWorker = Task.Run(ProcessHighlightPublicationsAsync);
        _ocrService.HighlightDetected += OnOcrHighlightDetected;
        _captureService.HighlightOcrFrameOffered += OnHighlightOcrFrameOffered;
        LoadPresets();
        // OCR initialization runs in the background.
        // Never couple it to user-start latency or recording shutdown.
        _ = Task.Run(() =>
        {
            // Until initialization finishes, IsInitialized is false. ProcessFrameBitmap disposes
            // frames and the pump skips OCR attempts during that time.
            try { _ocrService.Initialize(); }
            catch (Exception ex) { Logger.Error("OCR", ex, "OCR initialization failed"); }
        });
    }

    /// <summary>
    /// Enables highlight detection. <paramref name="shadowOnly"/>:
    /// run detection for diagnostics while the caller keeps the live save route in
    /// Plan only / None.
    /// </summary>
    public void Start(bool shadowOnly)
    {
        // If detection is already running in the same mode, this returns early. A different mode
        // triggers a full Stop and restart, so the new mode gets a fresh generation and clean
        // detector state.
        lock (_detectionLifecycleGate)
        {
            var needsReset = false;
            lock (_detectionStateGate)
            {
                if (_isEnabled && _shadowOnlyMode == shadowOnly) return;
                if (_isEnabled) needsReset = true; // mode 전환 — 전 구현체 정지 후 재시작
            }

            if (needsReset) Stop();

            long runGeneration;
            lock (_detectionStateGate)
            {
                if (_isEnabled) return;
                // Every score, counter and window is reset here, so the baselines of a previous
                // run do not carry over.
                runGeneration = Interlocked.Increment(ref _detectionRunGeneration);
                _detectionCts = new CancellationTokenSource();
                _consecutiveVisualExceedCount = 0;
                _audioExciteCount = 0;
                _audioBaseline.Clear();
                _baselineAverage = 0f;
                _baselineSum = 0f;
                _audioExcitement = 0f;
                _visualExcitement = 0f;
                _previousBrightness = 0f;
                _previousLocalMax = 0f;
                _previousHistogram = new float[24];
                _visualChangeWindow.Clear();
                _shadowOnlyMode = shadowOnly;
                _isEnabled = true;
            }

            // Subscribe to NativeCore highlight events FIRST so detection runs in
            // parallel with audio forwarding. SHADOW 전용이면 Native highlight 콜백을
            // 등록/수신하지 않는다(고아 trigger 차단).
            if (!shadowOnly && _captureService.IsNativeCoreActive)
            {
                // The generation is re-checked under the native gate before ownership is taken, so
                // a run that is no longer current never claims the callback. The owner is set
                // before enabling, so callbacks routed after enable find it. On failure the
                // ownership is rolled back.
                lock (s_nativeHighlightGate)
                {
                    // 한 번 confirm된 run이 다른 in-flight Start()보다 늦게 Native 소유권을
                    // 가져가지 않도록 상태 락으로 재검증한다. 실제 Native 소유권은 이후 Stop이
                    // 이 run의 현재성이 살아 있는 동안에만 해제할 수 있다.
                    if (!IsCurrentDetectionRun(runGeneration)) return;
                    try
                    {
                        s_nativeHighlightOwner = this;
                        CaptureCore.cc_set_highlight_callback(s_nativeHighlightCallback);
                        CaptureCore.cc_highlight_set_sensitivity(AudioSensitivity, VisualSensitivity);
                        CaptureCore.cc_highlight_set_cooldown(Math.Max(0, CooldownSeconds));
                        CaptureCore.cc_highlight_enable(1);
                        Logger.Log("Highlight", $"NativeCore detection enabled (audio={AudioSensitivity:F2} visual={VisualSensitivity:F2} cooldown={CooldownSeconds}s)");
                    }
                    catch (Exception ex)
                    {
                        if (ReferenceEquals(s_nativeHighlightOwner, this))
                            s_nativeHighlightOwner = null;
                        Logger.Error("Highlight", ex, "cc_highlight_enable failed");
                    }
                }
            }

            // AudioService + NativeCore 오디오 레벨 구독.
            // NativeCore는 cc_highlight_feed_audio_rms로도 전달(NativeCore 측 detection 활성).
            // SHADOW 전용은 구독한다 — 오디오 SHADOW 용.
            if ((AudioDetectionEnabled || shadowOnly) && IsCurrentDetectionRun(runGeneration))
            {
                // Handlers are attached only after the run is confirmed. The follow-up check
                // detaches them again if the run stopped meanwhile, so no handler outlives its
                // run.
                _audioService.AudioLevelChanged += OnAudioLevelChanged;
                _captureService.NativeAudioLevelObserved += OnNativeAudioLevelObserved;
                if (!IsCurrentDetectionRun(runGeneration))
                {
                    _audioService.AudioLevelChanged -= OnAudioLevelChanged;
                    _captureService.NativeAudioLevelObserved -= OnNativeAudioLevelObserved;
                }
            }

            // Both pumps are tied to this run's generation and exit on their own once it changes.
            // The audio fallback is started only when audio levels are actually wanted.
            if (_captureService.IsNativeCoreActive && IsCurrentDetectionRun(runGeneration))
            {
                StartNativeOcrPump(runGeneration);
                if (AudioDetectionEnabled || shadowOnly)
                    StartNativeAudioFallbackPump(runGeneration);
            }
        }
    }

    /// <summary>Enable live detection (not shadow-only).</summary>
    public void Start() => Start(false);

    public void Stop()
    {
        // The generation is bumped first under the state gate, so every in-flight callback fails
        // its run check before resources are torn down. Cancellation, unsubscription and pump
        // shutdown come next. Pump tasks are not awaited.
        lock (_detectionLifecycleGate)
        {
            CancellationTokenSource? detectionCts;
            lock (_detectionStateGate)
            {
                if (!_isEnabled) return;
                _isEnabled = false;
                _shadowOnlyMode = false;
                Interlocked.Increment(ref _detectionRunGeneration);
                detectionCts = _detectionCts;
                _detectionCts = null;
            }
            _ocrService.InvalidateCurrentScan();
            detectionCts?.Cancel();
            detectionCts?.Dispose();

            _audioService.AudioLevelChanged -= OnAudioLevelChanged;
            _captureService.NativeAudioLevelObserved -= OnNativeAudioLevelObserved;

            StopNativeOcrPump();
            StopNativeAudioFallbackPump();
            if (ShadowV21Enabled) Shadow.NoteReplayStopped();

            // Always release the owning NativeCore service only if this
            // instance still owns it. Static ownership is the single route truth.
            lock (s_nativeHighlightGate)
            {
                // Native detection is disabled only when this instance is still the registered
                // owner. An instance that never took ownership leaves another owner's native
                // detection running.
                if (ReferenceEquals(s_nativeHighlightOwner, this))
                {
                    s_nativeHighlightOwner = null;
                    try
                    {
                        CaptureCore.cc_highlight_enable(0);
                        Logger.Log("Highlight", "NativeCore detection disabled");
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// NativeCore-driven highlight trigger (advanced lane). Callback thread enters;
    /// route ownership is validated under the same gate that publishes Native callbacks.
    /// </summary>
    private static void RouteNativeHighlightFired(int type, long ts100ns)
    {
        // The owner is read under the gate but invoked outside it, so a slow handler never holds
        // up Stop. The handler re-checks the run itself, because the owner may stop between the
        // read and the call.
        HighlightDetectionService? owner;
        lock (s_nativeHighlightGate)
        {
            owner = s_nativeHighlightOwner;
        }

        owner?.OnNativeHighlightFired(type, ts100ns);
    }

    private void OnNativeHighlightFired(int type, long ts100ns)
    {
        // Native callbacks carry no generation, so the current one is adopted. This check is the
        // only run guard for type 0, because AddHighlight ignores the generation of Manual
        // highlights. Unknown types are recorded as Manual with a labelled reason.
        var detectionRunGeneration = CurrentDetectionRunGeneration;
        if (!IsCurrentDetectionRun(detectionRunGeneration)) return;
        try
        {
            var typeLabel = type switch
            {
                0 => "Manual",
                1 => "Audio peak (NativeCore)",
                2 => "Visual peak (NativeCore)",
                3 => "Audio+Visual fusion (NativeCore)",
                _ => $"NativeCore type={type}",
            };
            Logger.Log("Highlight", $"★ NativeCore trigger: {typeLabel} @ ts={ts100ns}");
            var recordedType = type switch
            {
                0 => HighlightType.Manual,
                1 => HighlightType.AudioSpike,
                2 => HighlightType.SceneChange,
                3 => HighlightType.AudioVisualFusion,
                _ => HighlightType.Manual,
            };
            AddHighlight(recordedType, typeLabel, sourceDetectionRunGeneration: detectionRunGeneration);
        }
        catch (Exception ex) { Logger.Error("Highlight", ex, "OnNativeHighlightFired failed"); }
    }

    /// <summary>
    /// Manual marks skip the run check and the hourly limit. When replaySave is true they also
    /// bypass the live-save route and always count as SaveNow.
    /// </summary>
    public void MarkHighlight(string reason = "Manual", bool replaySave = false) =>
        AddHighlight(HighlightType.Manual, reason, liveRouteExempt: replaySave);

    private void OnNativeAudioLevelObserved(float level)
    {
        // The callback time is stamped before forwarding so the fallback pump sees native audio as
        // fresh and does not poll on top of it.
        Volatile.Write(ref _lastNativeAudioCallbackTicks, Stopwatch.GetTimestamp());
        ForwardNativeAudioSample(level);
    }

    private void ForwardNativeAudioSample(float level)
    {
        // Non-finite or negative samples are dropped. The shadow recorder is fed whenever audio or
        // shadow analysis is active. The native detector is fed only in live mode with audio
        // enabled, and scoring happens inside the native core.
        if (!float.IsFinite(level) || level < 0f) return;

        var detectionRunGeneration = CurrentDetectionRunGeneration;
        if (!IsCurrentDetectionRun(detectionRunGeneration)) return;
        // 사이드카(NAudio)와 무관하게 OGS가 분석 중이면 항상 피드한다.
        // 핸들러에서 AudioDetectionEnabled를 한 번 더 확인한다.
        if (!AudioDetectionEnabled && !_shadowOnlyMode) return;

        if (ShadowV21Enabled) Shadow.FeedAudioLevel(level);

        if (_shadowOnlyMode) return;
        if (!AudioDetectionEnabled) return;

        // NativeCore trigger-detection은 cc_highlight_feed_audio_rms로 native에서 수행한다.
        if (_captureService.IsNativeCoreActive)
        {
            try { CaptureCore.cc_highlight_feed_audio_rms(level); } catch { }
        }
    }

    private void StartNativeAudioFallbackPump(long detectionRunGeneration)
    {
        CancellationToken token;
        lock (_nativeAudioPollGate)
        {
            // Only one fallback pump runs at a time. Passing the token to Task.Run means a cancel
            // issued before the task starts skips it entirely.
            if (_nativeAudioPollCts != null) return;
            _nativeAudioPollCts = new CancellationTokenSource();
            token = _nativeAudioPollCts.Token;
            _nativeAudioPollTask = Task.Run(
                () => RunNativeAudioFallbackPumpAsync(detectionRunGeneration, token),
                token);
        }
    }

    private void StopNativeAudioFallbackPump()
    {
        CancellationTokenSource cts;
        Task? task;
        lock (_nativeAudioPollGate)
        {
            if (_nativeAudioPollCts == null) return;
            // The source and task are swapped out under the lock and cancelled outside it.
            // Disposal waits for the task to finish, so the loop never touches a disposed token.
            cts = _nativeAudioPollCts;
            task = _nativeAudioPollTask;
            _nativeAudioPollCts = null;
            _nativeAudioPollTask = null;
        }

        try { cts.Cancel(); } catch {}
        if (task == null)
        {
            cts.Dispose();
            return;
        }
        _ = task.ContinueWith(
            (_, state) => ((CancellationTokenSource)state!).Dispose(), cts,
            CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    private async Task RunNativeAudioFallbackPumpAsync(
        long detectionRunGeneration,
        CancellationToken token)
    {
        var interval = TimeSpan.FromMilliseconds(100);
        // Every 100 ms, if no native callback has arrived within 350 ms, the level is polled
        // directly. For example, a last callback 400 ms ago triggers a poll; one 200 ms ago does
        // not.
        while (!token.IsCancellationRequested && IsCurrentDetectionRun(detectionRunGeneration))
        {
            try
            {
                var lastCallback = Volatile.Read(ref _lastNativeAudioCallbackTicks);
                if ((lastCallback == 0 ||
                     Stopwatch.GetElapsedTime(lastCallback).TotalMilliseconds > 350)
                    && _captureService.IsNativeCoreActive
                    && (AudioDetectionEnabled || _shadowOnlyMode))
                {
                    var level = 0f;
                    try { level = CaptureCore.cc_get_audio_level(); }
                    catch { level = _captureService.NativeDiagnosticAudioLevel; }
                    // The negated comparison is true for zero, negatives and NaN, so all three
                    // fall back to the diagnostic level.
                    if (!(level > 0f)) level = _captureService.NativeDiagnosticAudioLevel;
                    ForwardNativeAudioSample(level);
                }
            }
            catch { }

            try
            {
                await Task.Delay(interval, token).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                break;
            }
        }
    }

    private void OnAudioLevelChanged(object? sender, AudioLevelChangedEventArgs e)
    {
        // These flag checks run without a lock as a fast exit. The locked block below re-checks
        // the run and the audio toggle.
        if (!AudioDetectionEnabled && !_shadowOnlyMode) return;

        if (ShadowV21Enabled) Shadow.FeedAudioLevel(e.Level);
        if (_shadowOnlyMode) return;

        var detectionRunGeneration = CurrentDetectionRunGeneration;
        // NativeCore가 활성이면 cc_highlight_feed_audio_rms로 위임
        // (NativeCore 측 trigger callback이 본 service의 OnAudioLevelChanged 외부에서 발동됨).
        if (_captureService.IsNativeCoreActive && IsCurrentDetectionRun(detectionRunGeneration))
        {
            try { CaptureCore.cc_highlight_feed_audio_rms(e.Level); }
            catch { }
            return;
        }

        lock (_detectionStateGate)
        {
            if (!IsCurrentDetectionRun(detectionRunGeneration) || !AudioDetectionEnabled) return;
            _audioCallbackCount++;
            var now = DateTime.UtcNow;
            // A diagnostics line at most every 10 s. HighlightCount takes the log lock, which is
            // the allowed order after the state gate.
            if ((now - _lastDiagLog).TotalSeconds >= 10)
            {
                _lastDiagLog = now;
                Logger.Log("Highlight", $"[diag] audio={_audioCallbackCount} visual={_visualCallbackCount} " +
                    $"level={e.Level:F4} baseline={_baselineAverage:F4} exciteCount={_audioExciteCount} " +
                    $"audioSens={AudioSensitivity:F2} visualSens={VisualSensitivity:F2} " +
                    $"consVis={_consecutiveVisualExceedCount} highlights={HighlightCount}");
            }

            _baselineSum += e.Level;
            _audioBaseline.Enqueue(e.Level);
            while (_audioBaseline.Count > BaselineWindowSize) _baselineSum -= _audioBaseline.Dequeue();
            _baselineAverage = _audioBaseline.Count > 0 ? _baselineSum / _audioBaseline.Count : 0f;

            // No scoring until 50 samples exist; that is half a second at the fallback pump's 100
            // ms rate.
            if (_audioBaseline.Count < BaselineWarmupSize) return;

            // A near-silent baseline would make any small sound look like a huge ratio, so
            // excitement is zeroed instead.
            var baselineFloor = Math.Max(_baselineAverage, AudioBaselineFloor);
            if (baselineFloor <= AudioBaselineFloor)
            {
                _audioExcitement = 0;
                return;
            }

            // NativeCore 정합 공식: (ratio - 1) / 2, clamp [0,1]
            var ratio = e.Level / baselineFloor;
            _audioExcitement = MathF.Min(1f, MathF.Max(0f, (ratio - 1f) / 2f));

            // The threshold falls as sensitivity rises: 0.8 at 0, 0.55 at 0.5 and 0.3 at 1. At
            // 0.5, the example excitement of 0.5 does not count.
            var threshold = 0.8f - AudioSensitivity * 0.5f;
            if (e.Level >= AudioAbsoluteFloor && _audioExcitement > threshold)
            {
                _audioExciteCount++;
                // More than 20 net excited samples are needed; starting from zero that is 21 in a
                // row. The counter is cleared only when a spike is added, so while the cooldown
                // blocks it the counter keeps growing.
                if (_audioExciteCount > VisualWindowSize && now - _lastHighlightTime > CooldownPeriod)
                {
                    AddHighlight(HighlightType.AudioSpike, $"Audio: level={e.Level:F3} baseline={_baselineAverage:F3} excite={_audioExcitement:F2} count={_audioExciteCount}");
                    _audioExciteCount = 0;
                }
            }
            else
            {
                _audioExciteCount = Math.Max(0, _audioExciteCount - 1);
            }

            // Runs on every scored sample. When a spike was just accepted, _lastHighlightTime is
            // now, so the cooldown stops fusion from firing on the same sample.
            CheckFusion(sourceDetectionRunGeneration: detectionRunGeneration);
        }
    }

    private void OnOcrHighlightDetected(object? s, OcrHighlightEventArgs e)
    {
        lock (_detectionStateGate)
        {
            if (!_isEnabled) return;
            if (!HlOcrEnabled && !_shadowOnlyMode) return;
            // Generation and session are checked only when positive, so events without them are
            // still accepted.
            if (e.DetectionRunGeneration > 0 &&
                !IsCurrentDetectionRun(e.DetectionRunGeneration)) return;
            if (e.CaptureSession.Generation > 0 &&
                !_captureService.IsCaptureSessionCurrent(e.CaptureSession)) return;

            if (ShadowV21Enabled) Shadow.FeedSemanticHint(e.EventType.ToString(), e.Confidence);
            if (_shadowOnlyMode) return;

            // OCR events arriving during the cooldown are ignored entirely; nothing is injected.
            if (DateTime.UtcNow - _lastHighlightTime <= CooldownPeriod) return;

            var reason = $"OCR: {e.EventType.Label()} \"{e.MatchedTerm}\" (conf={e.Confidence:F2})";
            // At 0.9 confidence or above, OCR adds a highlight directly. From 0.65 up to 0.9 it
            // raises visual excitement to confidence × 1.5 (for example, 0.7 gives 1.05), which
            // the next fusion check can use. Lower confidences only reach the shadow recorder.
            if (e.Confidence >= 0.9)
            {
                AddHighlight(HighlightType.SceneChange, reason,
                    e.CaptureSession, e.DetectionRunGeneration);
                Logger.Log("OCR", $"★ Direct trigger: {reason}");
            }
            else if (e.Confidence >= 0.65)
            {
                _visualExcitement = Math.Max(_visualExcitement, (float)(e.Confidence * 1.5));
                Logger.Log("OCR", $"→ Injected excitement: {reason}");
            }
        }
    }

    private void OnHighlightOcrFrameOffered(
        SoftwareBitmap borrowedBitmap,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        // The offered bitmap is only borrowed for this call. Admission hands back a lease
        // describing the region to scan; without a lease, nothing is copied.
        if (!IsCurrentDetectionRun(detectionRunGeneration) ||
            (!HlOcrEnabled && !_shadowOnlyMode) ||
            Volatile.Read(ref _ocrManagedSuspendedForSession) != 0 ||
            !_captureService.IsCaptureSessionCurrent(captureSession) ||
            !_ocrService.TryAdmitFrame(
                borrowedBitmap.PixelWidth,
                borrowedBitmap.PixelHeight,
                captureSession,
                detectionRunGeneration,
                out var lease) ||
            lease is null)
        {
            return;
        }

        SoftwareBitmap? ownedBitmap = null;
        try
        {
            // Only the leased region is copied into an owned bitmap, so OCR can run after the
            // borrowed frame is gone.
            if (!OcrSoftwareBitmapRegionCopy.TryCreateOwnedBitmap(
                    borrowedBitmap, lease.Geometry, out ownedBitmap) ||
                ownedBitmap is null)
            {
                var failures = Interlocked.Increment(ref _ocrManagedRegionCopyFailureCount);
                if (failures == 1 || failures % 120 == 0)
                {
                    Logger.Log("OCR",
                        $"Managed ROI copy unavailable count={failures} " +
                        $"source={borrowedBitmap.PixelWidth}x{borrowedBitmap.PixelHeight} " +
                        $"region={lease.Geometry.RegionIndex}");
                }
                return;
            }
            // The copy takes time, so the lease, run and session are checked again before the
            // async work starts.
            if (!lease.IsActive ||
                !IsCurrentDetectionRun(detectionRunGeneration) ||
                !_captureService.IsCaptureSessionCurrent(captureSession))
            {
                return;
            }

            _ = ObserveManagedOcrAsync(
                ownedBitmap, lease, captureSession, detectionRunGeneration);
            // Ownership of the bitmap and lease passes to the async task. Nulling the locals keeps
            // the finally block from disposing them.
            ownedBitmap = null;
            lease = null;
        }
        catch (Exception ex) when (IsOomHResult(ex))
        {
            // An out-of-memory failure during the copy turns managed OCR off for the session
            // instead of retrying on every frame.
            SuspendManagedOcrForMemoryPressure(ex);
        }
        finally
        {
            ownedBitmap?.Dispose();
            lease?.Dispose();
        }
    }

    private async Task ObserveManagedOcrAsync(
        SoftwareBitmap croppedBitmap,
        OcrScanLease lease,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        // Launched without awaiting, so every exception is caught here and the discarded task
        // never faults unobserved. This method does not dispose the bitmap or lease itself.
        try
        {
            await _ocrService
                .ProcessAdmittedFrameAsync(
                    croppedBitmap,
                    lease,
                    captureSession,
                    detectionRunGeneration)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (IsOomHResult(ex))
        {
            SuspendManagedOcrForMemoryPressure(ex);
        }
        catch (Exception ex)
        {
            Logger.Error("OCR", ex, "Managed OCR task failed");
        }
    }

    private void SuspendManagedOcrForMemoryPressure(Exception error)
    {
        // The exchange makes only the first failure log, even when several tasks hit memory
        // pressure at once.
        if (Interlocked.Exchange(ref _ocrManagedSuspendedForSession, 1) == 0)
        {
            Logger.Error("OCR", error,
                "Managed OCR suspended for session after memory pressure");
        }
    }

    public void ProcessFrameBitmap(SoftwareBitmap bitmap)
    {
        // Public overloads capture the current session and generation at call time. Frames passed
        // here belong to this service.
        ProcessFrameBitmap(
            bitmap,
            _captureService.CurrentCaptureSessionSnapshot,
            CurrentDetectionRunGeneration);
    }

    internal void ProcessFrameBitmap(
        SoftwareBitmap bitmap,
        CaptureSessionSnapshot captureSession)
    {
        ProcessFrameBitmap(
            bitmap,
            captureSession,
            CurrentDetectionRunGeneration);
    }

    internal void ProcessFrameBitmap(
        SoftwareBitmap bitmap,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        // A rejected frame is disposed here because the caller has handed over ownership.
        if (!IsCurrentDetectionRun(detectionRunGeneration) || !HlOcrEnabled ||
            !_ocrService.IsInitialized ||
            !_captureService.IsCaptureSessionCurrent(captureSession))
        {
            bitmap.Dispose();
            return;
        }

        _ = ObserveOwnedOcrSourceAsync(
            bitmap,
            captureSession,
            detectionRunGeneration);
    }

    private async Task ObserveOwnedOcrSourceAsync(
        SoftwareBitmap bitmap,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        try
        {
            await _ocrService
                .ProcessFrameAsync(bitmap, captureSession, detectionRunGeneration)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (IsOomHResult(ex))
        {
            SuspendManagedOcrForMemoryPressure(ex);
        }
        catch (Exception ex)
        {
            Logger.Error("OCR", ex, "Owned OCR source task failed");
        }
    }

    public void ProcessFrame(byte[] frameData, int width, int height)
    {
        ProcessFrame(
            frameData,
            width,
            height,
            _captureService.CurrentCaptureSessionSnapshot,
            CurrentDetectionRunGeneration);
    }

    internal void ProcessFrame(
        byte[] frameData,
        int width,
        int height,
        CaptureSessionSnapshot captureSession)
    {
        ProcessFrame(
            frameData,
            width,
            height,
            captureSession,
            CurrentDetectionRunGeneration);
    }

    internal void ProcessFrame(
        byte[] frameData,
        int width,
        int height,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        // Zero sizes are rejected first. The helpers divide by width × height to derive bytes per
        // pixel, so a zero would fault there.
        if (frameData.Length == 0 || width == 0 || height == 0) return;

        // The shadow feed happens outside the lock and assumes tightly packed 4-byte BGRA rows.
        if (ShadowV21Enabled && VisualDetectionEnabled && IsCurrentDetectionRun(detectionRunGeneration) &&
            _captureService.IsCaptureSessionCurrent(captureSession))
        {
            Shadow.FeedFrame(frameData, width, height, width * 4, HighlightPixelFormat.Bgra32);
        }

        lock (_detectionStateGate)
        {
            if (!IsCurrentDetectionRun(detectionRunGeneration) || !VisualDetectionEnabled ||
                !_captureService.IsCaptureSessionCurrent(captureSession)) return;

            _visualCallbackCount++;
            var brightness = CalculateBrightness(frameData, width, height);
            var brightnessChange = MathF.Abs(brightness - _previousBrightness);
            var localMax = CalculateLocalMaxDiff(frameData, width, height);
            var histogram = CalculateHistogram(frameData, width, height);
            var histDist = ChiSquareDistance(histogram, _previousHistogram);

            // Example: a brightness change of 0.1, a local-max change of 0.05 and a histogram
            // distance of 0.2 give 0.03 + 0.015 + 0.08 = 0.125.
            var dimension = brightnessChange * FusionMinDimension + MathF.Abs(localMax - _previousLocalMax) * FusionMinDimension + histDist * 0.4f;
            _previousBrightness = brightness;
            _previousLocalMax = localMax;
            _previousHistogram = histogram;

            _visualChangeWindow.Enqueue(dimension);
            while (_visualChangeWindow.Count > VisualWindowSize) _visualChangeWindow.Dequeue();

            if (_visualChangeWindow.Count < VisualWarmupSize) return;

            // The threshold is the mean plus stdMult standard deviations, never below 0.06.
            // stdMult is 4 at sensitivity 0, 2.75 at 0.5 and 1.5 at 1. Example: mean 0.02 and std
            // 0.01 (floored to 0.015) at 0.5 give 0.06125. A score of 0.05 then gives excitement
            // 0.03 / 0.04125 ≈ 0.73.
            var changes = _visualChangeWindow.ToArray();
            var mean = changes.Average();
            var std = MathF.Sqrt(changes.Select(x => (x - mean) * (x - mean)).Average());
            var stdMult = 4f - VisualSensitivity * 2.5f;
            var threshold = MathF.Max(mean + stdMult * MathF.Max(std, AudioAbsoluteFloor), 0.06f);
            _visualExcitement = threshold > mean
                ? MathF.Min(1f, MathF.Max(0f, (dimension - mean) / MathF.Max(threshold - mean, AudioBaselineFloor)))
                : 0f;

            // Two consecutive frames above the threshold are needed. Firing clears the window, so
            // the six-frame warm-up starts again and the burst does not inflate the new mean.
            if (dimension > threshold)
            {
                _consecutiveVisualExceedCount++;
                if (_consecutiveVisualExceedCount >= 2 && DateTime.UtcNow - _lastHighlightTime > CooldownPeriod)
                {
                    AddHighlight(HighlightType.SceneChange, $"Visual: score={dimension:F3} threshold={threshold:F3} mean={mean:F3}",
                        captureSession, detectionRunGeneration);
                    _consecutiveVisualExceedCount = 0;
                    _visualChangeWindow.Clear();
                }
            }
            else
            {
                _consecutiveVisualExceedCount = 0;
            }

            // Random saves are checked only from this visual path, once per frame.
            CheckFusion(captureSession, detectionRunGeneration);
            CheckRandomSave(captureSession, detectionRunGeneration);
        }
    }

    /// <summary>
    /// Both callers hold the state gate, so the shared excitement fields are read and reset
    /// consistently. Fusion needs both dimensions enabled, the cooldown elapsed and each excitement
    /// above 0.3.
    /// </summary>
    private void CheckFusion(
        CaptureSessionSnapshot? captureSession = null,
        long sourceDetectionRunGeneration = 0)
    {
        if (!AudioDetectionEnabled || !VisualDetectionEnabled) return;
        if (DateTime.UtcNow - _lastHighlightTime <= CooldownPeriod) return;

        if (_audioExcitement > FusionMinDimension && _visualExcitement > FusionMinDimension)
        {
            var fusionExcitement = _audioExcitement * 0.5f + _visualExcitement * 0.5f;
            // The threshold is 1.1 minus 0.4 × the average sensitivity: 0.9 at 0.5 and 0.7 at 1.
            // Example: audio 0.8 and visual 1.0 average to 0.9, which passes at 1 but not at 0.5.
            // At sensitivity 0 the threshold is 1.1, which only OCR-injected visual excitement can
            // reach.
            var fusionThreshold = FusionThresholdBase - (AudioSensitivity + VisualSensitivity) / 2f * 0.4f;
            if (fusionExcitement > fusionThreshold)
            {
                AddHighlight(HighlightType.AudioVisualFusion, $"Fusion: audio={_audioExcitement:F2} visual={_visualExcitement:F2} score={fusionExcitement:F2}",
                    captureSession, sourceDetectionRunGeneration);
                _audioExcitement = 0;
                _visualExcitement = 0;
                _audioExciteCount = 0;
                _consecutiveVisualExceedCount = 0;
            }
        }
    }

    private void CheckRandomSave(
        CaptureSessionSnapshot? captureSession = null,
        long sourceDetectionRunGeneration = 0)
    {
        if (!RandomSaveEnabled || RandomSaveMinutes <= 0) return;
        // The cooldown is ignored here. The time is recorded before AddHighlight, so a save
        // rejected by the hourly limit still uses up the interval.
        if (DateTime.UtcNow - _lastRandomSaveTime > TimeSpan.FromMinutes(RandomSaveMinutes))
        {
            _lastRandomSaveTime = DateTime.UtcNow;
            AddHighlight(HighlightType.Random, "Periodic random save", captureSession, sourceDetectionRunGeneration);
        }
    }

    private static float[] CalculateHistogram(byte[] data, int width, int height)
    {
        var hist = new float[24];
        // Bytes per pixel come from integer division of the buffer length. Fewer than three yields
        // an all-zero histogram.
        var bpp = data.Length / (width * height);
        if (bpp < 3) return hist;
        var total = 0;
        // About 1000 pixels are sampled. For 1920×1080 the step is 2073 pixels.
        var sampleRate = Math.Max(1, (width * height) / 1000);
        for (var i = 0; i < data.Length - 2; i += bpp * sampleRate)
        {
            if (i + 2 >= data.Length) break;
            // The top three bits choose the bin: for example, byte 200 shifts to bin 6. Each of
            // the first three bytes has its own eight-bin block.
            hist[data[i] >> 5]++;
            hist[8 + (data[i + 1] >> 5)]++;
            hist[16 + (data[i + 2] >> 5)]++;
            total++;
        }
        // Each block is normalized by the sample count, so every channel's bins sum to 1.
        if (total > 0) for (var j = 0; j < 24; j++) hist[j] /= total;
        return hist;
    }

    private static float ChiSquareDistance(float[] a, float[] b)
    {
        var chi = 0f;
        for (var i = 0; i < Math.Min(a.Length, b.Length); i++)
        {
            var sum = a[i] + b[i];
            // Bins that are nearly empty in both histograms are skipped to avoid dividing by
            // almost zero. Against the all-zero starting histogram, a normalized frame scores 3,
            // one per channel.
            if (sum > 0.0001f)
                chi += (a[i] - b[i]) * (a[i] - b[i]) / sum;
        }
        return chi;
    }

    private static float CalculateBrightness(byte[] data, int width, int height)
    {
        var bpp = data.Length / (width * height);
        if (bpp < 3) return 0f;
        var sum = 0f;
        var pixels = 0;
        // Samples about 100 pixels, weighting the first three bytes of each by 0.299, 0.587 and
        // 0.114. The result is a mean in 0..1.
        var sampleStep = Math.Max(1, data.Length / (bpp * 100));
        for (var i = 0; i < data.Length - 2; i += bpp * sampleStep)
        {
            sum += (0.299f * data[i] + 0.587f * data[i + 1] + 0.114f * data[i + 2]) / 255f;
            pixels++;
        }
        return pixels > 0 ? sum / pixels : 0f;
    }

    private static float CalculateLocalMaxDiff(byte[] data, int width, int height)
    {
        var bpp = data.Length / (width * height);
        if (bpp < 3) return 0f;
        var maxVal = 0f;
        // About 50 pixels are sampled with the same weights. The result is the largest weighted
        // value seen, in 0..1.
        var sampleStep = Math.Max(1, data.Length / (bpp * 50));
        for (var i = 0; i < data.Length - 2; i += bpp * sampleStep)
        {
            var gray = (0.299f * data[i] + 0.587f * data[i + 1] + 0.114f * data[i + 2]) / 255f;
            if (gray > maxVal) maxVal = gray;
        }
        return maxVal;
    }

    private void AddHighlight(
        HighlightType type,
        string reason,
        CaptureSessionSnapshot? sourceSession = null,
        long sourceDetectionRunGeneration = 0,
        bool liveRouteExempt = false)
    {
        // The caller's lock on the same gate may already be held; Monitor is reentrant, so this
        // does not block. Manual marks use generation 0, which skips the run check. Other
        // highlights use their source generation, or the current one when none was given.
        lock (_detectionStateGate)
        {
            // Manual marks are explicit user actions, not detector output. Preserve
            // the operator's ability to mark while a stale callback cannot attach to
            // a newer start/stop run.
            var effectiveRunGeneration = type == HighlightType.Manual
                ? 0
                : sourceDetectionRunGeneration > 0
                    ? sourceDetectionRunGeneration
                    : Volatile.Read(ref _detectionRunGeneration);
            if (effectiveRunGeneration > 0 &&
                !IsCurrentDetectionRun(effectiveRunGeneration)) return;

            // Without a source session, the current capture session is used. Its generation is
            // checked only when positive.
            var captureSession = sourceSession ?? _captureService.CurrentCaptureSessionSnapshot;
            if (captureSession.Generation > 0 &&
                !_captureService.IsCaptureSessionCurrent(captureSession))
            {
                return;
            }

            // Evaluate the OGS auto-recording route in
            // detection order. Fired replay saves are exempt — they are explicit
            // operator actions, not live-save detections.
            var liveRoute = liveRouteExempt
                ? HighlightLiveSaveRoute.SaveNow
                : CurrentLiveSaveRoute();
            // Two flags are derived from the route and copied into the pending record. They let
            // subscribers tell whether the save is deferred.
            var deferred = HighlightPipelineMergePolicy.IsDeferred(liveRoute);
            var deferToRolling = liveRoute == HighlightLiveSaveRoute.DeferToRolling;

            // The hourly limit applies only to non-manual highlights on routes where the policy
            // enforces live-save limits. Example: with a limit of 20 and 20 saves in the past
            // hour, the highlight is dropped and no cooldown starts.
            if (HlHourlyLimitEnabled && type != HighlightType.Manual &&
                HighlightPipelineMergePolicy.AppliesLiveSaveLimits(liveRoute))
            {
                lock (_logLock)
                {
                    var now = DateTime.Now;
                    _hlHourlySaveTimestamps.RemoveAll(t => (now - t).TotalHours >= 1.0);
                    if (_hlHourlySaveTimestamps.Count >= HlHourlyLimitCount)
                    {
                        return;
                    }
                    _hlHourlySaveTimestamps.Add(now);
                }
            }

            // The cooldown starts here, before publication. A highlight that later fails
            // CanPublish still suppresses detections for the cooldown period.
            var timestamp = DateTime.UtcNow;
            _lastHighlightTime = timestamp;
            // The backlog includes this item. Only the first 8 in flight get thumbnails; a ninth
            // queued while the worker is busy is published without one.
            var backlog = Interlocked.Increment(ref _highlightPublicationBacklog);
            var pending = new PendingHighlight(
                timestamp,
                type,
                reason,
                captureSession,
                effectiveRunGeneration,
                backlog <= 8,
                DeferredToPostSession: deferred,
                DeferredToRolling: deferToRolling);
            // Fails only after Dispose completed the writer, in which case the backlog increment
            // is undone.
            if (!_highlightPublicationQueue.Writer.TryWrite(pending))
            {
                Interlocked.Decrement(ref _highlightPublicationBacklog);
            }
        }
    }

    private async Task ProcessHighlightPublicationsAsync()
    {
        try
        {
            // Items are handled one at a time in detection order. The finally block decrements the
            // backlog exactly once for each item read.
            await foreach (var pending in _highlightPublicationQueue.Reader
                .ReadAllAsync(_highlightPublicationCts.Token)
                .ConfigureAwait(false))
            {
                try
                {
                    if (Volatile.Read(ref _disposeStarted) != 0) break;

                    HighlightThumbnailSnapshot? thumbnail = null;
                    // Stale items are dropped before the costly thumbnail capture is attempted.
                    if (!CanPublish(pending)) continue;
                    // Durable highlight publication never waits on render-thread readback.
                    // This async lane is intentionally the only place allowed to touch
                    // hardware video memory for highlight thumbnails.
                    if (pending.CaptureThumbnail)
                    {
                        try
                        {
                            // The linked source lets both Dispose and the 250 ms timeout end the
                            // capture. On any failure the highlight is still published, just
                            // without a thumbnail.
                            using var thumbnailCts =
                                CancellationTokenSource.CreateLinkedTokenSource(
                                    _highlightPublicationCts.Token);
                            thumbnailCts.CancelAfter(HighlightSnapshotWaitTimeout);
                            thumbnail = await _captureService
                                .TryCaptureHighlightThumbnailAsync(
                                    pending.CaptureSession,
                                    thumbnailCts.Token)
                                .ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("Highlight",
                                $"Thumbnail worker skipped: {ex.GetType().Name}");
                        }
                    }
                    PublishHighlight(pending, thumbnail);
                    thumbnail = null;
                }
                finally
                {
                    Interlocked.Decrement(ref _highlightPublicationBacklog);
                }
            }
        }
        catch (OperationCanceledException)
            when (_highlightPublicationCts.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            Logger.Error("Highlight", ex, "Thumbnail publication worker failed");
        }
    }

    private void PublishHighlight(
        PendingHighlight pending,
        HighlightThumbnailSnapshot? thumbnail)
    {
        // Checked again because the run or session may have ended during the thumbnail wait.
        if (!CanPublish(pending)) return;

        var evt = new HighlightEvent
        {
            Timestamp = pending.TimestampUtc,
            Type = pending.Type,
            Reason = pending.Reason,
            CaptureSession = pending.CaptureSession,
            ThumbnailSnapshot = thumbnail,
            DeferredToPostSession = pending.DeferredToPostSession,
            DeferredToRolling = pending.DeferredToRolling
        };
        lock (_logLock)
        {
            if (Volatile.Read(ref _disposeStarted) != 0) return;
            // Pruning uses the event's own timestamp. The budget runs after the add, so the new
            // thumbnail takes part in it.
            PruneExpiredEventsLocked(pending.TimestampUtc);
            _highlightLog.Add(evt);
            EnforceThumbnailBudgetLocked();
        }

        // Raised outside the log lock so handlers do not run while holding it. A throwing
        // subscriber is logged and does not stop the worker.
        try { HighlightDetected?.Invoke(this, evt); }
        catch (Exception ex) { Logger.Error("Highlight", ex, "HighlightDetected subscriber failed"); }
    }

    /// <summary>
    /// Items with a non-positive generation pass the run test, and those with a non-positive
    /// session generation pass the session test. Only items with a positive value must still match.
    /// </summary>
    private bool CanPublish(PendingHighlight pending) =>
        Volatile.Read(ref _disposeStarted) == 0 &&
        (pending.DetectionRunGeneration <= 0 ||
         (_isEnabled &&
          Volatile.Read(ref _detectionRunGeneration) == pending.DetectionRunGeneration)) &&
        (pending.CaptureSession.Generation <= 0 ||
         _captureService.IsCaptureSessionCurrent(pending.CaptureSession));

    public void SavePreset(string name)
    {
        // Names are not checked for duplicates. The whole list is written back to settings each
        // time.
        SavedPresets.Add(new SensitivityPreset
        {
            Name = name,
            Sensitivity = Sensitivity,
            CooldownSeconds = (int)CooldownPeriod.TotalSeconds,
            AudioEnabled = AudioDetectionEnabled,
            VisualEnabled = VisualDetectionEnabled,
            AudioSensitivity = AudioSensitivity,
            VisualSensitivity = VisualSensitivity,
            AutoSave = HlAutoSave,
            OcrEnabled = HlOcrEnabled,
            HourlyLimitEnabled = HlHourlyLimitEnabled,
            HourlyLimitCount = HlHourlyLimitCount,
            RandomEnabled = RandomSaveEnabled,
            RandomMinutes = RandomSaveMinutes
        });
        PersistPresets();
        Logger.Log("Highlight", $"Preset saved '{name}' (audio={AudioSensitivity:F2} visual={VisualSensitivity:F2} cooldown={(int)CooldownPeriod.TotalSeconds}s)");
    }

    /// <summary>Apply a saved preset (audio/visual sensitivity + cooldown + toggles + automation).</summary>
    public void LoadPreset(SensitivityPreset preset)
    {
        // The sensitivity setters below clamp the values and push them to the native detector.
        Sensitivity = preset.Sensitivity;
        CooldownPeriod = TimeSpan.FromSeconds(preset.CooldownSeconds);
        AudioDetectionEnabled = preset.AudioEnabled;
        VisualDetectionEnabled = preset.VisualEnabled;
        RandomSaveEnabled = preset.RandomEnabled;
        RandomSaveMinutes = preset.RandomMinutes;

        // A stored sensitivity of 0 or less falls back to the enum value. For example, Low with 0
        // stored loads as 0.25.
        var targetAudio = preset.AudioSensitivity > 0 ? preset.AudioSensitivity : EnumToSensitivity(preset.Sensitivity);
        var targetVisual = preset.VisualSensitivity > 0 ? preset.VisualSensitivity : EnumToSensitivity(preset.Sensitivity);
        AudioSensitivity = targetAudio;
        VisualSensitivity = targetVisual;
        HlAutoSave = preset.AutoSave;
        HlOcrEnabled = preset.OcrEnabled;
        HlHourlyLimitEnabled = preset.HourlyLimitEnabled;
        // A non-positive stored count keeps the current limit.
        if (preset.HourlyLimitCount > 0) HlHourlyLimitCount = preset.HourlyLimitCount;

        // PushSensitivityToNative already covers sensitivity, but cooldown is a separate scalar.
        if (_isEnabled && _captureService.IsNativeCoreActive)
        {
            try { CaptureCore.cc_highlight_set_cooldown(Math.Max(0, (int)CooldownPeriod.TotalSeconds)); }
            catch (Exception ex) { Logger.Error("Highlight", ex, "cc_highlight_set_cooldown (LoadPreset)"); }
        }
        Logger.Log("Highlight", $"Preset loaded '{preset.Name}' (audio={targetAudio:F2} visual={targetVisual:F2} cooldown={preset.CooldownSeconds}s auto={preset.AutoSave} ocr={preset.OcrEnabled})");
    }

    private static float EnumToSensitivity(HighlightSensitivity s) => s switch
    {
        HighlightSensitivity.Low => 0.25f,
        HighlightSensitivity.High => 0.75f,
        _ => 0.5f,
    };

    public void DeletePreset(string name)
    {
        // Removes every preset with the given name, then persists the list.
        SavedPresets.RemoveAll(p => p.Name == name);
        PersistPresets();
    }

    // Persist presets to app settings (JSON).
    private void PersistPresets()
    {
        var json = JsonSerializer.Serialize(SavedPresets);
        AppSettings.Instance.Set("SensitivityPresets", json);
    }

    private void LoadPresets()
    {
        // Malformed JSON is ignored and leaves the list unchanged. Loaded presets are appended to
        // whatever the list already holds.
        var json = AppSettings.Instance.Get<string>("SensitivityPresets", null);
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                var loaded = JsonSerializer.Deserialize<List<SensitivityPreset>>(json);
                if (loaded != null) SavedPresets.AddRange(loaded);
            }
            catch { }
        }
    }

    private void StartNativeOcrPump(long detectionRunGeneration)
    {
        CancellationToken token;
        // Nested locks follow the state-then-pump order. A session suspended after an OOM storm
        // never starts another pump.
        lock (_detectionStateGate)
        {
            if (!IsCurrentDetectionRun(detectionRunGeneration)) return;
            lock (_ocrPumpGate)
            {
                if (_ocrPumpCts != null) return;
                if (_ocrSuspendedForSession)
                {
                    Logger.Log("Highlight", "OCR pump suspended for session (prior OOM storm) — skipping start");
                    return;
                }
                _ocrPumpCts = new CancellationTokenSource();
                token = _ocrPumpCts.Token;
                _ocrPumpTask = Task.Run(
                    () => RunOcrPumpAsync(detectionRunGeneration, token),
                    token);
            }
        }
        Logger.Log("Highlight", $"NativeCore OCR pump started generation={detectionRunGeneration}");
    }

    private void StopNativeOcrPump()
    {
        CancellationTokenSource cts;
        Task? task;
        // Same hand-off as the audio pump: swap out under the lock, cancel outside it, and dispose
        // once the task ends.
        lock (_ocrPumpGate)
        {
            if (_ocrPumpCts == null) return;
            cts = _ocrPumpCts;
            task = _ocrPumpTask;
            _ocrPumpCts = null;
            _ocrPumpTask = null;
        }

        try { cts.Cancel(); } catch {}
        if (task == null)
        {
            cts.Dispose();
            return;
        }
        _ = task.ContinueWith(
            (_, state) => ((CancellationTokenSource)state!).Dispose(), cts,
            CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    private async Task RunOcrPumpAsync(long detectionRunGeneration, CancellationToken token)
    {
        long lastOcrAttemptTicks = 0;
        try
        {
            // With a 750 ms sleep and a 1450 ms gap, OCR is attempted on about every second
            // iteration. For example, an attempt at 0 ms, a shadow feed at about 750 ms, and the
            // next attempt at about 1500 ms.
            while (!token.IsCancellationRequested && IsCurrentDetectionRun(detectionRunGeneration))
            {
                var oomThisIteration = false;
                var oomConsecutive = 0;
                var oomTotal = 0;
                try
                {
                    var nowTicks = Stopwatch.GetTimestamp();
                    var ocrDue = lastOcrAttemptTicks == 0 ||
                        Stopwatch.GetElapsedTime(lastOcrAttemptTicks).TotalMilliseconds >= 1450;
                    if (ocrDue && (HlOcrEnabled || _shadowOnlyMode) &&
                        _ocrService.IsInitialized && IsCurrentDetectionRun(detectionRunGeneration))
                    {
                        lastOcrAttemptTicks = nowTicks;
                        await PumpOneOcrFrameAsync(detectionRunGeneration, token).ConfigureAwait(false);
                        if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;
                        // A successful iteration clears the consecutive OOM count and reads the
                        // total. The total is needed by the suspension check below.
                        if (!TryResetOcrOomConsecutive(detectionRunGeneration, out oomTotal)) return;
                    }
                    else
                    {
                        if (ShadowV21Enabled && (VisualDetectionEnabled || _shadowOnlyMode) &&
                            IsCurrentDetectionRun(detectionRunGeneration))
                        {
                            TryFeedShadowNativeFrame(detectionRunGeneration, token);
                        }
                        if (!TryResetOcrOomConsecutive(detectionRunGeneration, out oomTotal)) return;
                    }
                }
                catch (OutOfMemoryException ex)
                {
                    if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;
                    oomThisIteration = true;
                    // Both the managed exception and a wrapped E_OUTOFMEMORY count toward the
                    // back-off and suspension thresholds.
                    if (!TryRecordOcrOom(detectionRunGeneration, out oomConsecutive, out oomTotal)) return;
                    Logger.Error("Highlight", ex, $"OCR pump OOM (consecutive={oomConsecutive}, total={oomTotal})");
                }
                catch (Exception ex) when (IsOomHResult(ex))
                {
                    if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;
                    oomThisIteration = true;
                    if (!TryRecordOcrOom(detectionRunGeneration, out oomConsecutive, out oomTotal)) return;
                    Logger.Error("Highlight", ex, $"OCR pump E_OUTOFMEMORY (consecutive={oomConsecutive}, total={oomTotal})");
                }
                catch (Exception ex)
                {
                    if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;
                    Logger.Error("Highlight", ex, "OCR pump iteration failed");
                }

                if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) break;

                // The total is also read on successful iterations, so once 10 OOMs have
                // accumulated the pump suspends on its next pass.
                if (oomTotal >= OcrOomSuspendThreshold)
                {
                    if (!TrySuspendOcrForCurrentRun(detectionRunGeneration)) break;
                    Logger.Log("Highlight",
                        $"★ OCR pump SUSPENDED for session (OOM total={oomTotal} ≥ {OcrOomSuspendThreshold}). " +
                        "System memory pressure is too high; OCR will not restart automatically.");
                    return;
                }

                // Three consecutive OOMs force a full blocking GC, then a 60 s pause. The continue
                // skips the normal 750 ms delay.
                if (oomThisIteration && oomConsecutive >= OcrOomBackoffThreshold)
                {
                    Logger.Log("Highlight",
                        $"★ OCR pump OOM back-off {OcrOomBackoff.TotalSeconds:0}s " +
                        $"(consecutive={oomConsecutive} ≥ {OcrOomBackoffThreshold}). " +
                        "Requesting GC and sleeping to let the OS reclaim memory.");
                    try { GC.Collect(2, GCCollectionMode.Aggressive, true, true); } catch { }
                    try
                    {
                        await Task.Delay(OcrOomBackoff, token).ConfigureAwait(false);
                        continue;
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                }

                try
                {
                    await Task.Delay(OcrPumpInterval, token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
        finally
        {
            Logger.Log("Highlight", $"NativeCore OCR pump stopped generation={detectionRunGeneration}");
        }
    }

    private bool TryResetOcrOomConsecutive(long detectionRunGeneration, out int total)
    {
        // The out value is set before the generation check, so the caller always gets a value. The
        // counter is changed only for the current run.
        lock (_detectionStateGate)
        {
            total = _ocrOomTotal;
            if (!IsCurrentDetectionRun(detectionRunGeneration)) return false;
            _ocrOomConsecutive = 0;
            return true;
        }
    }

    private bool TryRecordOcrOom(long detectionRunGeneration, out int consecutive, out int total)
    {
        lock (_detectionStateGate)
        {
            // The current values are returned even when the run is stale. They are incremented
            // only for the current run.
            consecutive = _ocrOomConsecutive;
            total = _ocrOomTotal;
            if (!IsCurrentDetectionRun(detectionRunGeneration)) return false;
            consecutive = ++_ocrOomConsecutive;
            total = ++_ocrOomTotal;
            return true;
        }
    }

    private bool TrySuspendOcrForCurrentRun(long detectionRunGeneration)
    {
        lock (_detectionStateGate)
        {
            // Suspension is recorded only for the current run. A stale pump just exits.
            if (!IsCurrentDetectionRun(detectionRunGeneration)) return false;
            _ocrSuspendedForSession = true;
            return true;
        }
    }

    private static bool IsOomHResult(Exception? ex)
    {
        // E_OUTOFMEMORY anywhere in the inner-exception chain.
        while (ex != null)
        {
            if (ex.HResult == unchecked((int)0x8007000E)) return true;
            ex = ex.InnerException;
        }
        return false;
    }

    private static unsafe int PeekLatestBgra(byte[]? rented, int rentedLength, out int width, out int height, out int length)
    {
        var w = 0;
        var h = 0;
        var len = 0;
        int status;
        // Called with a null buffer to learn the size, then with a rented buffer. The fixed block
        // pins the array while native code writes into it. Callers treat status 0 as success.
        if (rented == null)
        {
            status = CaptureCore.cc_peek_latest_bgra(null, 0, &w, &h, &len);
        }
        else
        {
            fixed (byte* buffer = rented)
            {
                status = CaptureCore.cc_peek_latest_bgra(buffer, rentedLength, &w, &h, &len);
            }
        }
        width = w;
        height = h;
        length = len;
        return status;
    }

    private static unsafe int PeekLatestLuma(byte[]? rented, int rentedLength, out int width, out int height, out int length)
    {
        var w = 0;
        var h = 0;
        var len = 0;
        int status;
        try
        {
            if (rented == null)
            {
                status = CaptureCore.cc_peek_latest_luma(null, 0, &w, &h, &len);
            }
            else
            {
                fixed (byte* buffer = rented)
                {
                    status = CaptureCore.cc_peek_latest_luma(buffer, rentedLength, &w, &h, &len);
                }
            }
        }
        catch (EntryPointNotFoundException)
        {
            // HRESULT_FROM_WIN32(ERROR_INVALID_STATE): the NativeCore build has no luma export.
            status = unchecked((int)0x8007139F);
        }
        width = w;
        height = h;
        length = len;
        return status;
    }

    private void TryFeedShadowNativeFrame(long detectionRunGeneration, CancellationToken token)
    {
        if (!ShadowV21Enabled || (!VisualDetectionEnabled && !_shadowOnlyMode) ||
            token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;

        var captureSession = _captureService.CurrentCaptureSessionSnapshot;
        if (captureSession.Generation <= 0 || !_captureService.IsCaptureSessionCurrent(captureSession)) return;

        // Prefer the luma plane for the shadow recorder; fall back to BGRA.
        var useLuma = true;
        // Luma is tried first here, the opposite of the OCR path's order.
        if (PeekLatestLuma(null, 0, out var width, out var height, out var length) != 0 ||
            length <= 0 || width <= 0 || height <= 0)
        {
            if (PeekLatestBgra(null, 0, out width, out height, out length) != 0 ||
                length <= 0 || width <= 0 || height <= 0) return;
            useLuma = false;
        }

        byte[]? rented = null;
        try
        {
            // A rented array can be longer than requested, so the feeds below slice exactly width
            // × height bytes, times 4 for BGRA.
            rented = ArrayPool<byte>.Shared.Rent(length);
            var status = useLuma
                ? PeekLatestLuma(rented, rented.Length, out width, out height, out length)
                : PeekLatestBgra(rented, rented.Length, out width, out height, out length);
            if (status != 0 || width <= 0 || height <= 0 ||
                token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration) ||
                !_captureService.IsCaptureSessionCurrent(captureSession)) return;

            if (useLuma)
            {
                // Checked multiplication means absurd dimensions throw OverflowException. That is
                // caught below and the frame is skipped.
                var lumaLength = checked(width * height);
                if (length >= lumaLength)
                    Shadow.FeedFrame(rented.AsSpan(0, lumaLength), width, height, width, HighlightPixelFormat.Gray8);
            }
            else
            {
                var bgraLength = checked(width * height * 4);
                if (length >= bgraLength)
                    Shadow.FeedFrame(rented.AsSpan(0, bgraLength), width, height, width * 4, HighlightPixelFormat.Bgra32);
            }
        }
        catch (OverflowException)
        {
        }
        finally
        {
            if (rented != null) ArrayPool<byte>.Shared.Return(rented);
        }
    }

    private async Task PumpOneOcrFrameAsync(long detectionRunGeneration, CancellationToken token)
    {
        if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;

        var captureSession = _captureService.CurrentCaptureSessionSnapshot;
        if (captureSession.Generation <= 0 || !_captureService.IsCaptureSessionCurrent(captureSession)) return;

        // Prefer BGRA for OCR; fall back to the luma plane.
        var useLuma = false;
        // BGRA is preferred for OCR. Only sizes are queried here, so admission can decline a frame
        // before any buffer is rented.
        if (PeekLatestBgra(null, 0, out var width, out var height, out var length) != 0 ||
            length <= 0 || width <= 0 || height <= 0)
        {
            if (PeekLatestLuma(null, 0, out width, out height, out length) != 0 ||
                length <= 0 || width <= 0 || height <= 0) return;
            useLuma = true;
        }

        if (token.IsCancellationRequested || !IsCurrentDetectionRun(detectionRunGeneration)) return;

        if (!_ocrService.TryAdmitFrame(width, height, captureSession, detectionRunGeneration, out var lease) ||
            lease is null)
        {
            // A declined frame still feeds the shadow recorder through a separate peek.
            if (ShadowV21Enabled && (VisualDetectionEnabled || _shadowOnlyMode))
                TryFeedShadowNativeFrame(detectionRunGeneration, token);
            return;
        }

        byte[]? rented = null;
        SoftwareBitmap? sourceBitmap = null;
        SoftwareBitmap? croppedBitmap = null;
        try
        {
            rented = ArrayPool<byte>.Shared.Rent(length);
            var status = useLuma
                ? PeekLatestLuma(rented, rented.Length, out width, out height, out length)
                : PeekLatestBgra(rented, rented.Length, out width, out height, out length);
            // The second peek may return a newer frame. If its size differs from the size the
            // lease was granted for, the frame is dropped rather than cropped with stale geometry.
            if (status != 0 ||
                width != lease.Geometry.SourceWidth ||
                height != lease.Geometry.SourceHeight ||
                token.IsCancellationRequested ||
                !IsCurrentDetectionRun(detectionRunGeneration) ||
                !_captureService.IsCaptureSessionCurrent(captureSession)) return;

            if (useLuma)
            {
                if (!TryPrepareLumaOcrBitmap(
                        rented, length, width, height, lease.Geometry,
                        ShadowV21Enabled && (VisualDetectionEnabled || _shadowOnlyMode),
                        out croppedBitmap) ||
                    croppedBitmap is null) return;
            }
            else
            {
                var bgraLength = checked(width * height * 4);
                if (length < bgraLength) return;
                if (ShadowV21Enabled && (VisualDetectionEnabled || _shadowOnlyMode))
                    Shadow.FeedFrame(rented.AsSpan(0, bgraLength), width, height, width * 4, HighlightPixelFormat.Bgra32);

                // The full frame is wrapped in a bitmap only long enough to copy the leased
                // region. It is disposed right after.
                sourceBitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8, width, height, BitmapAlphaMode.Premultiplied);
                sourceBitmap.CopyFromBuffer(rented.AsBuffer(0, bgraLength));
                if (!OcrSoftwareBitmapRegionCopy.TryCreateOwnedBitmap(sourceBitmap, lease.Geometry, out croppedBitmap) ||
                    croppedBitmap is null) return;
                sourceBitmap.Dispose();
                sourceBitmap = null;
            }

            if (!lease.IsActive || token.IsCancellationRequested ||
                !IsCurrentDetectionRun(detectionRunGeneration) ||
                !_captureService.IsCaptureSessionCurrent(captureSession)) return;

            // After the call the task owns the cropped bitmap and lease, so the locals are
            // cleared. The rented array is returned only after the OCR task finishes.
            var ocrTask = _ocrService.ProcessAdmittedFrameAsync(croppedBitmap, lease, captureSession, detectionRunGeneration);
            croppedBitmap = null;
            lease = null;
            await ocrTask.ConfigureAwait(false);
        }
        finally
        {
            sourceBitmap?.Dispose();
            croppedBitmap?.Dispose();
            lease?.Dispose();
            if (rented != null) ArrayPool<byte>.Shared.Return(rented);
        }
    }

    private bool TryPrepareLumaOcrBitmap(
        byte[] rented,
        int length,
        int width,
        int height,
        OcrScanGeometry geometry,
        bool feedShadow,
        out SoftwareBitmap? croppedBitmap)
    {
        croppedBitmap = null;
        // Luma is one byte per pixel, so the plane is width × height bytes. A short buffer is
        // rejected.
        var lumaLength = checked(width * height);
        if (length < lumaLength) return false;
        var luma = rented.AsSpan(0, lumaLength);
        if (feedShadow)
            Shadow.FeedFrame(luma, width, height, width, HighlightPixelFormat.Gray8);
        return OcrSoftwareBitmapRegionCopy.TryCreateOwnedBitmapFromLuma(luma, geometry, out croppedBitmap);
    }

    public void Dispose()
    {
        // The exchange makes Dispose run once, and the flag makes the worker and the publish path
        // stop adding events.
        if (Interlocked.Exchange(ref _disposeStarted, 1) != 0) return;

        Stop();
        // Completing the writer before cancelling means AddHighlight's TryWrite fails from here
        // on. The wait is capped at 500 ms, and a cancellation-only failure is expected.
        _highlightPublicationQueue.Writer.TryComplete();
        _highlightPublicationCts.Cancel();
        try
        {
            if (!_highlightPublicationWorker.Wait(TimeSpan.FromMilliseconds(500)))
                Logger.Log("Highlight", "Thumbnail publication worker did not stop within 500ms");
        }
        catch (AggregateException ex) when (ex.InnerExceptions.All(item => item is OperationCanceledException))
        {
        }
        _highlightPublicationCts.Dispose();
        _detectionCts?.Dispose();
        // Unsubscribing and clearing the log come after the worker has stopped or timed out.
        // Thumbnails are released before the OCR service is disposed.
        _captureService.HighlightOcrFrameOffered -= OnHighlightOcrFrameOffered;
        _ocrService.HighlightDetected -= OnOcrHighlightDetected;
        ClearHighlightLog();
        _ocrService.Dispose();
    }

    /// <summary>
    /// A queued detection. CaptureThumbnail is fixed when the item is queued, from the backlog at
    /// that moment. Generation 0 marks a manual highlight that is not tied to a run.
    /// </summary>
    private sealed record PendingHighlight(
        DateTime TimestampUtc,
        HighlightType Type,
        string Reason,
        CaptureSessionSnapshot CaptureSession,
        long DetectionRunGeneration,
        bool CaptureThumbnail,
        bool DeferredToPostSession = false,
        bool DeferredToRolling = false);
}
