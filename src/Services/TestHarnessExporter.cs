/*
 * Publishes the app's capture state as files that an external agent polls, and does so only when
 * the harness environment variable equals "1". Start hooks capture and view-model events into
 * events.jsonl and starts two thread-pool timers. One timer rebuilds a state dictionary every
 * second, derives a red, yellow or green verdict from it and replaces state.json. The other grabs
 * the latest frame every two seconds, measures its brightness and replaces latest.png; that
 * brightness and snapshot time feed the next state build. Once a device arrival opens an evidence
 * session folder, each state tick and each manual observation also rewrites evidence.json there.
 * Appends, truncation and file swaps are serialized under one lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace SelvoNor.Services;

/// <summary>
/// 自動テスト/コーディングエージェントに、**実機動作の真の姿**をファイル越しに渡すブリッジ。
///
/// ## state.json ＋ latest.png（＋ events.jsonl）を **atomic rewrite** する
/// アプリは一時ファイルへ書いてから置き換えて `state.json`
/// （verdict・session・device・stream・health・manual・errors・snapshot）を 1 秒ごとに、
/// `latest.png`（最新フレームのスナップショット）を 2 秒ごとに上書きする。
/// イベントは `events.jsonl` に 1 行ずつ追記する。
/// エージェントは `test-harness` 配下を **ポーリング**して読み、verdict の level
/// （red／yellow／green）で判定する。
///
/// キャプチャ到着ごとに `evidence-sessions` 配下へ arrival.json と evidence.json を書く。
/// 起動は `PRIRILIA_TEST_HARNESS=1` により env 経由。
/// </summary>
public sealed class TestHarnessExporter
{
    /// <summary>
    /// Single shared instance; the private constructor fixes the output directory, so every caller
    /// writes into the same test-harness folder.
    /// </summary>
    public static TestHarnessExporter Instance { get; } = new();
    /// <summary>
    /// Read from the environment on each access, and only the exact value "1" enables the harness;
    /// each public entry point checks it and returns without touching the disk otherwise.
    /// </summary>
    public static bool IsEnabled =>
        Environment.GetEnvironmentVariable("PRIRILIA_TEST_HARNESS") == "1";

    /// <summary>
    /// Indented output for state.json, arrival.json and evidence.json; events use the default
    /// compact form so each one stays on a single line.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = true };

    private MainViewModel? _vm;
    private CaptureService? _capture;
    private Timer? _stateTimer;
    private Timer? _pngTimer;
    private bool _started;
    private readonly string _baseDir;
    private readonly object _ioLock = new();
    private int _pngBusy;                         // 0/1 — Interlocked で「前回の PNG 書き込み中」ガード
    /// <summary>
    /// Stays 0 until the first PNG swap succeeds, which state.json reports as stale_ms -1.
    /// </summary>
    private long _snapshotCapturedTsMs;           // Interlocked — snapshot.captured_ts_ms（stale_ms 算出用）
    private bool _lastRecording;                  // 「録画開始/停止」イベント発火用の状態
    /// <summary>
    /// Set by BeginArrivalEvidenceSession; while null, evidence writing and sidecar loading do
    /// nothing.
    /// </summary>
    private string? _arrivalSessionDir;
    /// <summary>
    /// -1 means no frame has been measured yet; the black_frame check ignores negative values, so
    /// brightness cannot turn the verdict red before the first snapshot.
    /// </summary>
    private double _lastBrightness = -1;
    /// <summary>
    /// Holds confirmed_true, confirmed_false or unknown; reset on each arrival and overwritten by
    /// RecordManualObservation or the sidecar file.
    /// </summary>
    private string _manualScreenOff = "unknown";
    private string _manualNoSignal = "unknown";

    /// <summary>
    /// Frame-age thresholds in seconds: a frame younger than LiveFrameSeconds counts as live, one
    /// older than SourceSleepSeconds marks the source sleeping, and for InitWindowSeconds after
    /// capture starts, missing frames count as initialization. Ages between 2 and 30 seconds are
    /// neither live nor sleeping.
    /// </summary>
    private const double SourceSleepSeconds = 30;
    private const double LiveFrameSeconds = 2;
    private const double InitWindowSeconds = 5;
    private string StateFile => Path.Combine(_baseDir, "state.json");
    private string PngFile => Path.Combine(_baseDir, "latest.png");
    private string EventsFile => Path.Combine(_baseDir, "events.jsonl");

    private TestHarnessExporter()
    {
        // Placed under the app's local data root; the relative snapshot path reported in
        // state.json assumes this layout.
        _baseDir = Path.Combine(SelvoNor.CoreLogic.DistributionChannel.LocalDataRoot,
            "test-harness");
    }

    // MARK: - Lifecycle

    public void Start(MainViewModel viewModel)
    {
        // When disabled, nothing is subscribed or scheduled.
        if (!IsEnabled)
        {
            Helpers.Logger.Log("TestHarness", "disabled (env PRIRILIA_TEST_HARNESS != 1)");
            return;
        }
        // A second call after a successful start is ignored, which keeps event handlers from being
        // attached twice.
        if (_started) return;
        _started = true;
        _vm = viewModel;
        _capture = viewModel.CaptureService;
        // If the directory cannot be created, the method logs the error and returns before any
        // timer starts.
        try { Directory.CreateDirectory(_baseDir); }
        catch (Exception ex) { Helpers.Logger.Error("TestHarness", ex, "mkdir"); return; }

        // Truncating events.jsonl first means the file holds only this run's events, with
        // harness_start as its first line.
        ResetEvents();
        RecordEvent("harness_start", new Dictionary<string, object?> { ["platform"] = "windows" });
        SubscribeEvents();

        // state は 1s ごと、PNG は 2s ごと
        _stateTimer = new Timer(_ => WriteState(), null, dueTime: 500, period: 1000);
        // Both timers fire on thread-pool threads and can overlap earlier ticks. The PNG callback
        // discards its task and relies on the _pngBusy guard. State ticks have no such guard and
        // meet only at the I/O lock. The 500 ms and 1000 ms first delays stagger the two jobs.
        _pngTimer = new Timer(_ => _ = WriteSnapshotSafeAsync(), null,
            dueTime: 1000, period: 2000);

        Helpers.Logger.Log("TestHarness", $"started — {_baseDir}");
    }

    /// <summary>
    /// Opens a new evidence session for a device arrival: it creates a per-arrival folder, resets
    /// the manual confirmations and writes arrival.json with the device identity and every
    /// supported format. From then on WriteArrivalEvidence keeps evidence.json current in the same
    /// folder.
    /// </summary>
    public void BeginArrivalEvidenceSession(CaptureDevice device,
        CaptureUsbIdentity identity, long generation, bool deviceChanged)
    {
        if (!IsEnabled) return;
        string safeTime = DateTimeOffset.UtcNow.ToString("yyyyMMdd-HHmmss-fff");
        // Example: vendor 0x1234 and product 0xABCD give "1234-ABCD", so generation 3 yields a
        // folder ending in "-1234-ABCD-g3". The millisecond UTC timestamp prefix keeps repeated
        // arrivals of the same device apart.
        string vidPid = identity.IsResolved
            ? $"{identity.VendorId:X4}-{identity.ProductId:X4}" : "unresolved";
        string dir = Path.Combine(_baseDir, "evidence-sessions",
            $"{safeTime}-{vidPid}-g{generation}");
        // Directory creation is outside any try block, so a failure here propagates to the caller
        // and no session is recorded.
        Directory.CreateDirectory(dir);
        _arrivalSessionDir = dir;
        // A new arrival invalidates earlier manual checks, so both return to unknown and the
        // verdict again asks for confirmation.
        _manualScreenOff = "unknown";
        _manualNoSignal = "unknown";
        // Null, empty or whitespace pixel-format and colour-space strings become "unavailable", so
        // those fields are never blank.
        var capabilities = device.SupportedFormats.Select(format =>
            new Dictionary<string, object?>
            {
                ["width"] = format.Width,
                ["height"] = format.Height,
                ["min_fps"] = format.MinFrameRate,
                ["max_fps"] = format.MaxFrameRate,
                ["subtype"] = EmptyUnavailable(format.PixelFormat),
                ["color_space"] = EmptyUnavailable(format.ColorSpace)
            }).ToArray();
        var payload = new Dictionary<string, object?>
        {
            ["schema_version"] = 1,
            ["event"] = "arrival",
            ["ts_unix_ms"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            ["generation"] = generation,
            ["device_changed"] = deviceChanged,
            ["reported_name"] = device.Name,
            ["vid_pid"] = identity.VidPid,
            ["mi"] = EmptyUnavailable(identity.InterfaceNumber),
            ["instance"] = EmptyUnavailable(identity.InstanceId),
            ["container"] = EmptyUnavailable(identity.ContainerId),
            ["parent"] = EmptyUnavailable(identity.ParentInstanceId),
            ["topology"] = EmptyUnavailable(identity.TopologyPath),
            ["cap"] = capabilities,
            ["manual"] = new Dictionary<string, object?>
            {
                // Capture arrival cannot verify display content. Keep these
                // physical steps unknown until they are observed.
                ["switch_screen_off"] = "unknown",
                ["card_no_signal"] = "unknown"
            }
        };
        // Goes through AtomicWrite, so a failed write is logged rather than thrown.
        AtomicWrite(Path.Combine(dir, "arrival.json"), Encoding.UTF8.GetBytes(
            JsonSerializer.Serialize(payload, JsonOpts)));
        RecordEvent("arrival_evidence_session", new Dictionary<string, object?>
        {
            ["path"] = dir,
            ["vid_pid"] = identity.VidPid,
            ["generation"] = generation
        });
    }

    /// <summary>
    /// Maps each nullable answer to confirmed_true, confirmed_false or unknown, logs it as an event
    /// and immediately rewrites evidence.json. That write passes no state, so its state field stays
    /// null until the next timer tick.
    /// </summary>
    public void RecordManualObservation(bool? switchScreenOff, bool? cardNoSignal)
    {
        if (!IsEnabled) return;
        // If manual-observation.json exists in the session folder, the next state tick re-reads it
        // and replaces these values.
        _manualScreenOff = Confirmation(switchScreenOff);
        _manualNoSignal = Confirmation(cardNoSignal);
        RecordEvent("manual_observation", new Dictionary<string, object?>
        {
            ["switch_screen_off"] = _manualScreenOff,
            ["card_no_signal"] = _manualNoSignal
        });
        WriteArrivalEvidence();
    }

    /// <summary>
    /// Disposes both timers and detaches the handlers; a callback already running may still finish
    /// its write. Clearing _started lets Start run again.
    /// </summary>
    public void Stop()
    {
        _stateTimer?.Dispose(); _stateTimer = null;
        _pngTimer?.Dispose(); _pngTimer = null;
        UnsubscribeEvents();
        _started = false;
    }

    private void SubscribeEvents()
    {
        // Handlers are attached only for the objects stored in Start; UnsubscribeEvents detaches
        // the same set.
        if (_capture != null) _capture.StateChanged += OnCaptureStateChanged;
        if (_vm != null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
            _vm.InstantReplay.StateChanged += OnReplayStateChanged;
            _vm.SignalSleep.SleepStateChanged += OnSleepStateChanged;
        }
    }

    private void UnsubscribeEvents()
    {
        if (_capture != null) _capture.StateChanged -= OnCaptureStateChanged;
        if (_vm != null)
        {
            _vm.PropertyChanged -= OnVmPropertyChanged;
            _vm.InstantReplay.StateChanged -= OnReplayStateChanged;
            _vm.SignalSleep.SleepStateChanged -= OnSleepStateChanged;
        }
    }

    private void OnCaptureStateChanged(object? sender, CaptureStateChangedEventArgs e)
        => RecordEvent(e.IsCapturing ? "capture_start" : "capture_stop");

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // All other property changes are ignored.
        if (e.PropertyName == nameof(MainViewModel.IsRecording) && _vm != null)
        {
            var now = _vm.IsRecording;
            // _lastRecording starts false, so repeated notifications with an unchanged value emit
            // nothing and only real transitions produce recording_start or recording_stop.
            if (now != _lastRecording)
            {
                _lastRecording = now;
                RecordEvent(now ? "recording_start" : "recording_stop");
            }
        }
    }

    private void OnReplayStateChanged(object? sender, ReplayStateChangedEventArgs e)
        => RecordEvent(e.IsRunning ? "replay_start" : "replay_stop");

    private void OnSleepStateChanged(object? sender, SleepStateChangedEventArgs e)
    {
        // Only entering sleep is logged, with its reason; waking produces no event.
        if (e.IsSleeping) RecordEvent("source_sleeping",
            new Dictionary<string, object?> { ["reason"] = e.Reason.ToString() });
    }

    // MARK: - State JSON

    private void WriteState()
    {
        // Exceptions are logged so the timer keeps running; after a failure the previous
        // state.json stays in place.
        try
        {
            var dict = BuildStateDict();
            var json = JsonSerializer.Serialize(dict, JsonOpts);
            AtomicWrite(StateFile, Encoding.UTF8.GetBytes(json));
            // The same dictionary is embedded as the state field of evidence.json, so both files
            // describe the same tick.
            WriteArrivalEvidence(dict);
        }
        catch (Exception ex)
        {
            Helpers.Logger.Error("TestHarness", ex, "writeState");
        }
    }

    // Capture arrival creates arrival.json. Once a session exists,
    // atomically replace the sibling evidence.json in the same directory.
    private void WriteArrivalEvidence(Dictionary<string, object?>? state = null)
    {
        // Fields are copied to locals first. If any is still unset, no session has started or
        // Start has not run, and nothing is written.
        string? dir = _arrivalSessionDir;
        var capture = _capture;
        var vm = _vm;
        if (dir == null || capture == null || vm == null) return;
        // Prefers the device that is currently capturing and falls back to the selected one. With
        // neither, the identity stays default and the capability list is empty.
        CaptureDevice? device = capture.CurrentDevice ?? vm.SelectedVideoDevice;
        CaptureUsbIdentity identity = device != null
            ? CaptureDeviceIdentityResolver.Resolve(device) : default;
        // For audio, the endpoint's sample rate, bit depth and channel count (Item1 to Item3) are
        // used when available, otherwise MFAudioFormat. The stereo pair index becomes 1-based
        // channel numbers: 0 gives "1/2", 1 gives "3/4", and a negative index gives "unavailable".
        var native = capture.ReadNativeAudioChannelEvidence();
        var endpoint = capture.ReadNativeAudioFormatEvidence();
        var formatEvidence = capture.ReadCaptureFormatEvidence();
        var supportedCapabilities = device == null
            ? Array.Empty<Dictionary<string, object?>>()
                : device.SupportedFormats.Select(format =>
                    new Dictionary<string, object?>
                    {
                        ["width"] = format.Width,
                        ["height"] = format.Height,
                        ["min_fps"] = format.MinFrameRate,
                        ["max_fps"] = format.MaxFrameRate,
                        ["subtype"] = EmptyUnavailable(format.PixelFormat)
                    }).ToArray();
        // Groups format data into requested (req), negotiated (neg) and actual (act) sections,
        // each with an authority label. The combined subtype prefers the input subtype and falls
        // back to the output subtype. frame_content always asks for manual confirmation, and rec
        // reports only whether recording is in progress.
        var payload = new Dictionary<string, object?>
        {
            ["schema_version"] = 1,
            ["ts_unix_ms"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            ["vid_pid"] = identity.VidPid,
            ["mi"] = EmptyUnavailable(identity.InterfaceNumber),
            ["instance"] = EmptyUnavailable(identity.InstanceId),
            ["container"] = EmptyUnavailable(identity.ContainerId),
            ["parent"] = EmptyUnavailable(identity.ParentInstanceId),
            ["topology"] = EmptyUnavailable(identity.TopologyPath),
            ["cap"] = supportedCapabilities,
            ["req"] = new Dictionary<string, object?>
            {
                ["width"] = formatEvidence.Requested.Width,
                ["height"] = formatEvidence.Requested.Height,
                ["fps"] = formatEvidence.Requested.Fps,
                ["subtype"] = EmptyUnavailable(
                    formatEvidence.Requested.InputSubtype ?? formatEvidence.Requested.OutputSubtype),
                ["input_subtype"] = EmptyUnavailable(
                    formatEvidence.Requested.InputSubtype),
                ["output_subtype"] = EmptyUnavailable(
                    formatEvidence.Requested.OutputSubtype),
                ["fps_ratio"] = EmptyUnavailable(capture.RequestedFpsRatio),
                ["authority"] = CaptureFormatEvidencePolicy.AuthorityLabel(
                    formatEvidence.Requested.Authority)
            },
            ["neg"] = new Dictionary<string, object?>
            {
                ["width"] = formatEvidence.Negotiated.Width,
                ["height"] = formatEvidence.Negotiated.Height,
                ["fps"] = formatEvidence.Negotiated.Fps,
                ["subtype"] = EmptyUnavailable(
                    formatEvidence.Negotiated.InputSubtype ?? formatEvidence.Negotiated.OutputSubtype),
                ["input_subtype"] = EmptyUnavailable(
                    formatEvidence.Negotiated.InputSubtype),
                ["output_subtype"] = EmptyUnavailable(
                    formatEvidence.Negotiated.OutputSubtype),
                ["backend"] = capture.ActiveBackendName,
                ["native_video_backend"] = capture.NativeVideoBackendName,
                ["authority"] = CaptureFormatEvidencePolicy.AuthorityLabel(
                    formatEvidence.Negotiated.Authority)
            },
            ["act"] = new Dictionary<string, object?>
            {
                ["width"] = formatEvidence.Actual.Width,
                ["height"] = formatEvidence.Actual.Height,
                ["fps_measured"] = formatEvidence.Actual.Fps,
                ["first_frame"] = formatEvidence.Actual.IsAvailable,
                ["input_subtype"] = EmptyUnavailable(formatEvidence.Actual.InputSubtype),
                ["output_subtype"] = EmptyUnavailable(formatEvidence.Actual.OutputSubtype),
                ["authority"] = CaptureFormatEvidencePolicy.AuthorityLabel(
                    formatEvidence.Actual.Authority),
                ["frame_content"] = "unavailable_until_manual_confirmation"
            },
            ["rec"] = vm.IsRecording ? "recording_in_progress_unverified" : "pending_not_run",
            ["fallback"] = vm.FourKFallbackReason,
            ["audio"] = new Dictionary<string, object?>
            {
                ["endpoint_id"] = EmptyUnavailable(capture.CurrentNativeAudioEndpointId),
                ["sample_rate"] = endpoint.HasValue ? endpoint.Value.Item1 : capture.MFAudioFormat.Item1,
                ["bits_per_sample"] = endpoint.HasValue ? endpoint.Value.Item2 : capture.MFAudioFormat.Item2,
                ["channels"] = endpoint.HasValue ? endpoint.Value.Item3 : capture.MFAudioFormat.Item3,
                ["channel_rms"] = native.Item1,
                ["active_stereo_pair"] = native.Item2 >= 0
                    ? $"{native.Item2 * 2 + 1}/{native.Item2 * 2 + 2}" : "unavailable"
            },
            ["manual"] = new Dictionary<string, object?>
            {
                ["switch_screen_off"] = _manualScreenOff,
                ["card_no_signal"] = _manualNoSignal
            },
            ["state"] = state
        };
        // Replaces the previous evidence.json as a whole, so a reader gets either the old or the
        // new file.
        AtomicWrite(Path.Combine(dir, "evidence.json"), Encoding.UTF8.GetBytes(
            System.Text.Json.JsonSerializer.Serialize(payload, JsonOpts)));
    }

    /// <summary>
    /// Reads manual-observation.json from the current session folder on every state tick, before
    /// the verdict is built. It returns quietly when there is no session or no such file.
    /// </summary>
    private void LoadManualObservationSidecar()
    {
        string? dir = _arrivalSessionDir;
        if (dir == null) return;
        string path = Path.Combine(dir, "manual-observation.json");
        if (!File.Exists(path)) return;
        try
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            var root = doc.RootElement;
            // Only the two recognized strings are kept; any other string, or a JSON null, becomes
            // unknown. A missing property leaves the current value unchanged.
            if (root.TryGetProperty("switch_screen_off", out var screenOff))
                _manualScreenOff = NormalizeConfirmation(screenOff.GetString());
            if (root.TryGetProperty("card_no_signal", out var noSignal))
                _manualNoSignal = NormalizeConfirmation(noSignal.GetString());
        }
        catch (Exception ex)
        {
            // Malformed JSON, or a non-string value, throws and is only logged; a value already
            // assigned earlier in the same pass stays.
            Helpers.Logger.Log("TestHarness", $"manual observation sidecar ignored: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the full state.json tree. It is called only from the state timer, which starts after
    /// Start has set _capture and _vm.
    /// </summary>
    private Dictionary<string, object?> BuildStateDict()
    {
        LoadManualObservationSidecar();
        long ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var capture = _capture!;
        var vm = _vm!;

        // ── session ──
        var last = capture.LastVideoFrameTime;
        // No recorded frame time gives an infinite age, which is never live; sleeping also
        // requires HasReceivedFrame.
        double age = last == DateTime.MinValue
            ? double.PositiveInfinity
            : (DateTime.UtcNow - last).TotalSeconds;
        bool hasFrameRecord = capture.HasReceivedFrame;
        // Example: a last frame 1.5 s ago is live, one 10 s ago is neither live nor sleeping, and
        // one 31 s ago marks the source sleeping.
        bool hasLive = hasFrameRecord && age < LiveFrameSeconds;
        bool sleeping = hasFrameRecord && age > SourceSleepSeconds;
        // True only within the first 5 seconds after a recorded capture start.
        bool initializing = capture.IsCapturing
            && capture.CaptureStartedAt != DateTime.MinValue
            && (DateTime.UtcNow - capture.CaptureStartedAt).TotalSeconds < InitWindowSeconds;

        var session = new Dictionary<string, object?>
        {
            ["is_running"] = capture.IsCapturing,
            ["is_recording"] = vm.IsRecording,
            ["is_paused"] = vm.IsRecordingPaused,
            ["is_initializing"] = initializing,
            ["is_source_sleeping"] = sleeping,
            ["has_live_frame"] = hasLive
        };

        // ── device ──
        var device = new Dictionary<string, object?>
        {
            ["video_name"] = Truncate(capture.CurrentDeviceName ?? "-"),
            ["audio_name"] = "-",
            ["is_pririlia"] = vm.IsPririliaDevice,
            ["is_capture_card"] = capture.CurrentDevice?.IsCaptureCard ?? false,
            ["disconnected"] = vm.IsDeviceDisconnected,
            ["disconnected_name"] = Truncate(vm.DisconnectedDeviceName)
        };

        // ── stream ──
        string resolution = capture.CurrentWidth > 0 && capture.CurrentHeight > 0
            ? $"{capture.CurrentWidth}x{capture.CurrentHeight}" : "-";
        // If either dimension is zero the resolution is "-", which the verdict reads as unknown.
        var stream = new Dictionary<string, object?>
        {
            ["resolution"] = resolution,
            ["fps_measured"] = Sanitize(capture.MeasuredFps),
            ["pixel_format"] = string.IsNullOrEmpty(capture.PixelFormat) ? "-" : capture.PixelFormat,
            ["capture_latency_ms"] = Sanitize(capture.LatencyMs),
            ["audio_embedded"] = capture.HasMFAudioStream,
            ["audio_passthrough"] = vm.IsAudioPassthroughEnabled
        };

        // ── health ──
        // brightness は latest.png 用に取得したフレーム（下の pngTimer）から算出。
        var health = new Dictionary<string, object?>
        {
            ["brightness"] = Sanitize(_lastBrightness),
            ["audio_level"] = Sanitize(vm.AudioLevel),
            ["last_error"] = ""
        };

        // This Interlocked read pairs with the write after a PNG swap. A value of 0 means no
        // snapshot yet and gives stale_ms -1. Otherwise stale_ms is now minus capture time,
        // floored at 0; for example 1200 for a snapshot written 1.2 s before this tick.
        long snapTs = Interlocked.Read(ref _snapshotCapturedTsMs);
        long staleMs = snapTs > 0 ? Math.Max(0, ts - snapTs) : -1;
        var snapshot = new Dictionary<string, object?>
        {
            ["path"] = "test-harness/latest.png",
            ["captured_ts_ms"] = snapTs,
            ["stale_ms"] = staleMs,
            ["exists"] = File.Exists(PngFile)
        };

        // Holds the same values evidence.json uses, and is passed to the verdict so the
        // confirmations affect the level.
        var manual = new Dictionary<string, object?>
        {
            ["switch_screen_off"] = _manualScreenOff,
            ["card_no_signal"] = _manualNoSignal
        };
        // The verdict reads back from these dictionaries, so its keys must match the ones written
        // above.
        var verdict = ComputeVerdict(session, device, stream, health, manual);
        // app_version and build carry the same major.minor.build string; errors is always an empty
        // list here.
        return new Dictionary<string, object?>
        {
            ["schema_version"] = 1,
            ["min_compatible_version"] = 1,
            ["ts_unix_ms"] = ts,
            ["platform"] = "windows",
            ["app_version"] = AppVersion(),
            ["build"] = AppVersion(),
            ["bundle_id"] = "com.pririlia.studio.windows",
            ["platform_capabilities"] = new List<string> { "app_local_appdata", "snapshot_png" },
            ["verdict"] = verdict,
            ["session"] = session,
            ["device"] = device,
            ["stream"] = stream,
            ["health"] = health,
            ["manual"] = manual,
            ["errors"] = new List<object>(),
            ["snapshot"] = snapshot
        };
    }

    // MARK: - verdict

    /// <summary>
    /// red   = blocking — 切断／source_sleeping／no_live_frame／capture_not_running／black_frame／NO SIGNAL 確認済み／画面オフでない
    /// green = 正常
    /// yellow= 初期化中／録画中のオーディオ無音／低 FPS／解像度不明／フレーム内容未確認
    /// 文字列リテラルはエージェント互換のため固定。
    /// </summary>
    private static Dictionary<string, object?> ComputeVerdict(
        Dictionary<string, object?> session, Dictionary<string, object?> device,
        Dictionary<string, object?> stream, Dictionary<string, object?> health,
        Dictionary<string, object?> manual)
    {
        // reasons and next_actions grow in parallel, one entry each per finding, in the fixed
        // order of the checks below; the first reason becomes the summary.
        var reasons = new List<string>();
        var next = new List<string>();
        bool blocking = false;
        // Values come back boxed and are unboxed through nullable casts, falling back when a key
        // holds null. Each key must hold exactly a bool or a double as read here, or the cast
        // throws.
        bool isRunning = (bool?)session["is_running"] ?? false;
        bool isInit = (bool?)session["is_initializing"] ?? false;
        bool recording = (bool?)session["is_recording"] ?? false;
        bool isSleeping = (bool?)session["is_source_sleeping"] ?? false;
        bool hasLive = (bool?)session["has_live_frame"] ?? false;
        bool disconnected = (bool?)device["disconnected"] ?? false;
        bool isCaptureCard = (bool?)device["is_capture_card"] ?? false;
        double brightness = (double?)health["brightness"] ?? -1;
        double audioLevel = (double?)health["audio_level"] ?? -1;
        double fps = (double?)stream["fps_measured"] ?? -1;
        string resolution = (string?)stream["resolution"] ?? "-";

        // A running, live stream with no known width and height is flagged as a format mismatch
        // warning.
        bool noResolution = isRunning && hasLive && resolution == "-";

        string screenOff = (string?)manual["switch_screen_off"] ?? "unknown";
        string noSignal = (string?)manual["card_no_signal"] ?? "unknown";
        // Turns red when the card reports no signal or the switch screen was confirmed not off.
        // The reason names whichever applies, with card_no_signal checked first.
        bool noSignalConfirmed = noSignal == "confirmed_true"
            || screenOff == "confirmed_false";
        // Warns only for capture cards that are running with live frames while at least one of the
        // two manual answers is still unknown.
        bool contentUnverified = isCaptureCard && isRunning && hasLive
            && (screenOff == "unknown" || noSignal == "unknown");

        if (disconnected) { reasons.Add("device_disconnected"); next.Add("reconnect_capture_card"); blocking = true; }
        if (isSleeping) { reasons.Add("source_sleeping"); next.Add("check_hdmi_signal"); blocking = true; }
        // During the initialization window, missing frames and a stopped capture are not blocking;
        // after it, both turn red.
        if (isRunning && !hasLive && !isInit) { reasons.Add("no_live_frame"); next.Add("check_hdmi_signal"); blocking = true; }
        if (isCaptureCard && !isRunning && !isInit) { reasons.Add("capture_not_running"); next.Add("inspect_capture_start_failure"); blocking = true; }
        // Brightness below 2% counts as a black frame; the -1 of an unmeasured frame is skipped.
        if (brightness >= 0 && brightness < 0.02) { reasons.Add("black_frame"); next.Add("check_signal_source"); blocking = true; }
        if (noSignalConfirmed) { reasons.Add(noSignal == "confirmed_true"
            ? "card_no_signal_confirmed" : "source_screen_not_off"); next.Add("try_next_capture_backend"); blocking = true; }

        string level;
        // Red overrides every warning. The yellow branch re-tests each condition, so all
        // applicable warnings are listed, not only the first. Example: a running capture card with
        // live frames at 20 fps and unknown confirmations yields low_fps then
        // frame_content_unverified, with summary low_fps.
        if (blocking) level = "red";
        else if (isInit
            || (recording && audioLevel is >= 0 and < 0.001)
            || (fps > 0 && fps < 25)
            || noResolution
            || contentUnverified)
        {
            if (isInit) { reasons.Add("initializing"); next.Add("wait_5s"); }
            // An audioLevel of -1 (unavailable) is excluded; only measured values below 0.001
            // count as silence.
            if (recording && audioLevel is >= 0 and < 0.001) { reasons.Add("audio_silent_during_recording"); next.Add("check_audio_passthrough"); }
            // An fps of 0 or -1 means unmeasured and does not count as low.
            if (fps > 0 && fps < 25) { reasons.Add("low_fps"); next.Add("check_usb_speed"); }
            if (noResolution) { reasons.Add("format_mismatch"); next.Add("check_format_negotiation"); }
            if (contentUnverified) { reasons.Add("frame_content_unverified");
                next.Add("confirm_switch_screen_and_card_content"); }
            level = "yellow";
        }
        else { level = "green"; next.Add("ok_continue"); }
        if (level == "red" && reasons.Count == 0)
        {
            // 理由なしの赤へのフォールバック。
            reasons.Add("unknown_red"); next.Add("inspect_state_json");
        }
        // The summary is the first reason for red or yellow, and "ok" for green.
        string summary;
        switch (level)
        {
        case "red":
            summary = reasons.Count > 0 ? reasons[0] : "blocking_issue";
            break;
        case "yellow":
            summary = reasons.Count > 0 ? reasons[0] : "warning";
            break;
        default:
            summary = "ok";
            break;
        }
        return new Dictionary<string, object?>
        {
            ["level"] = level,
            ["summary"] = summary,
            ["reasons"] = reasons,
            ["next_actions"] = next,
            ["blocking"] = blocking
        };
    }

    // MARK: - latest.png

    private async Task WriteSnapshotSafeAsync()
    {
        // Exchange returns the previous flag, so a tick that arrives while the last snapshot is
        // still encoding returns at once. The finally block clears the flag even after a failure.
        if (Interlocked.Exchange(ref _pngBusy, 1) == 1) return;
        try { await WriteSnapshotAsync(); }
        catch (Exception ex) { Helpers.Logger.Error("TestHarness", ex, "writeSnapshot"); }
        finally { Interlocked.Exchange(ref _pngBusy, 0); }
    }

    /// <summary>
    /// Grabs the latest frame, measures its brightness and replaces latest.png. It returns without
    /// writing when capture is unset or no frame is available.
    /// </summary>
    private async Task WriteSnapshotAsync()
    {
        var capture = _capture;
        if (capture == null) return;
        using SoftwareBitmap? frame = await capture.GetLatestBitmapAsync();
        if (frame == null) return;

        // BGRA8 へ正規化し、エンコード前にピクセルを一度取って明るさを算出する。
        SoftwareBitmap? bgra = null;
        try
        {
            // Non-BGRA frames are converted into a new bitmap, while a BGRA8 frame is used as is.
            // That is why the finally block disposes only a converted copy.
            bgra = frame.BitmapPixelFormat != BitmapPixelFormat.Bgra8
                ? SoftwareBitmap.Convert(frame, BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied)
                : frame;
            // BGRA8 uses four bytes per pixel; for example, 1920x1080 needs 8294400 bytes.
            byte[] pixels = new byte[bgra.PixelWidth * bgra.PixelHeight * 4];
            bgra.CopyToBuffer(pixels.AsBuffer());
            _lastBrightness = CalculateFrameBrightness(pixels, bgra.PixelWidth, bgra.PixelHeight);

            // Encoding writes a .tmp file outside the lock, and only the swap into latest.png
            // takes _ioLock. _pngBusy keeps two encodes from sharing the temporary file.
            string tmpPath = PngFile + ".tmp";
            using (var fs = new FileStream(tmpPath, FileMode.Create, FileAccess.Write))
            using (var stream = fs.AsRandomAccessStream())
            {
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
                encoder.SetSoftwareBitmap(bgra);
                await encoder.FlushAsync();
            }
            // 一時ファイルから latest.png へ置き換える
            lock (_ioLock)
            {
                if (File.Exists(PngFile)) File.Replace(tmpPath, PngFile, null);
                else File.Move(tmpPath, PngFile);
            }
            // The timestamp is set only after the swap succeeds, so stale_ms measures the age of
            // the file actually on disk.
            Interlocked.Exchange(ref _snapshotCapturedTsMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }
        finally
        {
            if (!ReferenceEquals(bgra, frame)) bgra?.Dispose();
        }
    }

    /// <summary>
    /// フレーム内の 3×3 格子点をサンプリングした平均輝度（0–1）。
    /// </summary>
    private static float CalculateFrameBrightness(byte[] frameData, int width, int height)
    {
        // Empty input or zero dimensions yield 0 instead of dividing by zero.
        if (frameData.Length == 0 || width == 0 || height == 0) return 0;
        float sum = 0; int samples = 0;
        // Bytes per pixel is inferred from the buffer length, giving 4 for the BGRA8 buffer built
        // above. Fewer than 3 cannot hold three colour bytes, so the result is 0.
        int bytesPerPixel = frameData.Length / (width * height);
        if (bytesPerPixel < 3) return 0;
        for (int y = 0; y < 3; y++)
        for (int x = 0; x < 3; x++)
        {
            // Samples the interior grid at quarters of the width and height; for 1920x1080 that is
            // columns 480, 960 and 1440 and rows 270, 540 and 810.
            int px = (x + 1) * width / 4;
            int py = (y + 1) * height / 4;
            int off = (py * width + px) * bytesPerPixel;
            // Offsets past the buffer end are skipped rather than read.
            if (off + 2 < frameData.Length)
            {
                // Weights the first, second and third bytes of each sample by 0.299, 0.587 and
                // 0.114, and the nine results are averaged to a value from 0 to 1.
                float r = frameData[off] / 255f;
                float g = frameData[off + 1] / 255f;
                float b = frameData[off + 2] / 255f;
                sum += 0.299f * r + 0.587f * g + 0.114f * b;
                samples++;
            }
        }
        return samples > 0 ? sum / samples : 0;
    }

    // MARK: - events.jsonl

    public void RecordEvent(string type, Dictionary<string, object?>? detail = null)
    {
        if (!IsEnabled) return;
        long ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var ev = new Dictionary<string, object?> { ["ts_unix_ms"] = ts, ["type"] = type };
        // detail is left out entirely when null or empty, so the line then holds only ts_unix_ms
        // and type.
        if (detail != null && detail.Count > 0) ev["detail"] = detail;
        try
        {
            // Default options give compact output, so each event fills exactly one line of
            // events.jsonl.
            string line = JsonSerializer.Serialize(ev) + "\n";
            // Appends share _ioLock with the atomic swaps and the reset; a failed append is logged
            // and that event is lost.
            lock (_ioLock) { File.AppendAllText(EventsFile, line); }
        }
        catch (Exception ex)
        {
            Helpers.Logger.Log("TestHarness", $"event write failed — {ex.Message}");
        }
    }

    private void ResetEvents()
    {
        lock (_ioLock)
        {
            // Failures are swallowed, and a file that cannot be cleared keeps its older events.
            try { File.WriteAllText(EventsFile, string.Empty); } catch { /* best-effort */ }
        }
    }

    // MARK: - Helpers

    // NaN／±∞ → -1。state.json に NaN を出さない
    private static double Sanitize(double d)
        => double.IsFinite(d) ? d : -1;

    /// <summary>
    /// Null, empty and whitespace-only strings become "unavailable", so readers see an explicit
    /// marker instead of a blank.
    /// </summary>
    private static string EmptyUnavailable(string? value)
        => string.IsNullOrWhiteSpace(value) ? "unavailable" : value;
    /// <summary>
    /// null maps to unknown, which the verdict treats as not yet confirmed.
    /// </summary>
    private static string Confirmation(bool? value) => value == true ? "confirmed_true"
        : value == false ? "confirmed_false" : "unknown";
    /// <summary>
    /// Accepts only the two exact, case-sensitive literals; anything else from the sidecar becomes
    /// unknown.
    /// </summary>
    private static string NormalizeConfirmation(string? value)
        => value is "confirmed_true" or "confirmed_false" ? value : "unknown";

    /// <summary>
    /// Limits text to maxLen characters including the ellipsis, so a 70-character name becomes its
    /// first 63 characters plus "…". Null and empty strings pass through unchanged.
    /// </summary>
    private static string? Truncate(string? s, int maxLen = 64)
        => string.IsNullOrEmpty(s) || s.Length <= maxLen ? s : s[..(maxLen - 1)] + "…";

    // アセンブリバージョンの major.minor.build
    private static string AppVersion()
    {
        var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        return v != null ? $"{v.Major}.{v.Minor}.{v.Build}" : "?";
    }

    /// <summary>
    /// Writes path.tmp and then swaps it in, using File.Replace when the target exists and
    /// File.Move otherwise, so polling readers see the old or the new content rather than a partial
    /// write. Holding _ioLock keeps concurrent callers from sharing the same .tmp name.
    /// </summary>
    private void AtomicWrite(string path, byte[] data)
    {
        lock (_ioLock)
        {
            string tmp = path + ".tmp";
            try
            {
                File.WriteAllBytes(tmp, data);
                if (File.Exists(path)) File.Replace(tmp, path, null);
                else File.Move(tmp, path);
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown. A leftover temporary file is removed so the
                // next attempt starts fresh, and the previous target file remains.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { /* ignore */ }
                Helpers.Logger.Log("TestHarness",
                    $"write failed: {Path.GetFileName(path)} — {ex.Message}");
            }
        }
    }
}
