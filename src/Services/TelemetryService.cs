/*
 * Sends anonymous, opt-in telemetry events from a Windows capture app as JSON posts to one fixed
 * endpoint. Each public Report method checks IsEnabled first. It then builds an anonymous object
 * with the shared envelope fields (install id, event id, UTC timestamp, schema, coverage, consent)
 * plus its own fields, and hands it to PostJsonAsync. Every failure is caught and logged and never
 * reaches the caller. Once-per-day and once-per-install gates keep their state in AppSettings, and
 * connect events for one attempt id are chained so they post in call order. The install heartbeat
 * also reports an update recorded earlier by MarkUpdatePending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// All state here is static, so the gates, caches and per-attempt queues are shared by every caller
/// in the process.
/// </summary>
public static class TelemetryService
{
    /// <summary>
    /// Every event goes to this one address through PostJsonAsync.
    /// </summary>
    private const string Endpoint = "https://capture.example/api/telemetry";
    /// <summary>
    /// One client is shared by all posts. The five-second timeout makes a stalled upload fail with
    /// an exception, which the calling Report method catches and logs.
    /// </summary>
    private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };
    private const string PrefKey = "TelemetryEnabled";
    private const int SchemaVersion = 1;
    private const int DefinitionVersion = 1;
    /// <summary>
    /// This coverage tag is copied into the envelope of every payload.
    /// </summary>
    private const string Coverage = "core_v1";

    public static bool IsEnabled
    {
        // The default is false, so nothing is sent until this setting has been written as true.
        // Every public Report method reads it before doing any work.
        get => AppSettings.Instance.Get<bool>(PrefKey, false);
        set => AppSettings.Instance.Set(PrefKey, value);
    }

    /// <summary>
    /// In-memory mirror of the per-device dedup dates, keyed "vid:pid". It only saves a settings
    /// read, because AppSettings holds the authoritative date that survives restarts.
    /// </summary>
    private static readonly Dictionary<string, string> _dedupCache = new();

    /// <summary>
    /// Per-(VID:PID) deduplication: upload only the first time a device is seen on a
    /// given calendar day. Persisted in app settings so it survives app restarts and
    /// consumes zero network quota when the same device is plugged in / unplugged
    /// repeatedly on the same day.
    /// </summary>
    private static bool ShouldReport(string vid, string pid)
    {
        // For example, vid "1234" and pid "ABCD" give key "1234:ABCD". Callers pass "" for a
        // missing id, so every device with neither id shares the key ":" and a single daily slot.
        var key = vid + ":" + pid;
        // This is the local calendar day, so dedup resets at local midnight, not at UTC midnight.
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        // A cache entry from an earlier day doesn't match, so the call falls through to the
        // settings check.
        if (_dedupCache.TryGetValue(key, out var cached) && cached == today) return false;

        const string DedupPrefPrefix = "TelemetryDedup_";
        // The colon is replaced by an underscore in the setting name, so "1234:ABCD" is stored
        // under "TelemetryDedup_1234_ABCD".
        var prefKey = DedupPrefPrefix + key.Replace(":", "_");
        var stored = AppSettings.Instance.Get<string>(prefKey, "");
        // A date persisted earlier today, possibly by a previous run, is copied into the cache so
        // later calls in this run skip the settings read.
        if (stored == today) { _dedupCache[key] = today; return false; }

        // The day is recorded before the upload happens. If the post then fails, this device is
        // not reported again until the next local day.
        AppSettings.Instance.Set(prefKey, today);
        _dedupCache[key] = today;
        return true;
    }

    /// <summary>
    /// Once-per-day anti-flap gate for install heartbeats. Returns true at most ONCE
    /// per calendar day. Used to prevent scenarios like "user installed, opened the
    /// app 5 times while evaluating" from appearing as 5 separate Captures.
    /// </summary>
    private static bool ShouldHeartbeat()
    {
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        var stored = AppSettings.Instance.Get<string>("TelemetryDailyHeartbeat", "");
        // A stored date equal to today means a heartbeat already passed this gate today.
        if (stored == today) return false;
        // The date is written before the heartbeat is posted, so a failed post is not retried the
        // same day.
        AppSettings.Instance.Set("TelemetryDailyHeartbeat", today);
        return true;
    }

    /// <summary>
    /// Gives a fresh random id for each event. Every payload builder calls this once.
    /// </summary>
    private static string NewEventId() => Guid.NewGuid().ToString();

    /// <summary>
    /// Seconds precision with the invariant culture, so digits and separators don't follow the
    /// user's locale. T and Z are copied as literal characters, and the Z is accurate because the
    /// source is UtcNow.
    /// </summary>
    private static string NowUtcIso() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// A new object is built for each payload, so Enabled reflects the setting at the moment of
    /// sending. It is serialized as a nested object inside the envelope.
    /// </summary>
    private static object BuildConsent() => new
    {
        Version = "v1",
        Enabled = IsEnabled,
        Anonymous = true,
    };

    /// <summary>
    /// Folds update event names into two metric buckets. "update_available" becomes "update_check",
    /// and the four install-stage names become "update_install". Anything else, such as
    /// "update_prompt_shown", also falls to "update_check".
    /// </summary>
    private static string MapEventType(string legacyEventType) => legacyEventType switch
    {
        "update_available" => "update_check",
        "update_downloaded" or "update_accepted" or "update_failed" or "update_succeeded" => "update_install",
        _ => "update_check",
    };

    public static async Task ReportInstallHeartbeatAsync()
    {
        // The opt-in check comes before the pending-update flush, so a recorded update stays
        // pending until a launch with telemetry on.
        if (!IsEnabled) return;
        // This runs before the daily gate, so a completed update is reported on the first enabled
        // launch even if a heartbeat was already sent that day.
        await ReportPendingUpdateIfCompletedAsync();
        if (!ShouldHeartbeat())
        {
            Logger.Log("Telemetry", "heartbeat dedup skip (already today)");
            return;
        }
        try
        {
            // Metric is "launch". Because of ShouldHeartbeat, at most one of these is attempted
            // per local day.
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "heartbeat",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "launch",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", "heartbeat sent (anonymized install_id)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "heartbeat error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Settings key holding the lifetime flag for the first_open event.
    /// </summary>
    private const string FirstOpenReportedKey = "telemetry_first_open_reported";

    /// <summary>
    /// Reports the lifetime "first ever launch" event. Guarded by settings so a given
    /// device sends `app_first_open` at most once per install (privacy data remains anonymous).
    /// </summary>
    public static async Task ReportFirstOpenIfNeededAsync()
    {
        if (!IsEnabled) return;
        // Once this flag is true, the method never posts again for this settings store.
        if (AppSettings.Instance.Get<bool>(FirstOpenReportedKey, false)) return;
        // The flag is set before the post, so a first_open that fails or times out is lost rather
        // than sent on a later launch.
        AppSettings.Instance.Set(FirstOpenReportedKey, true);
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "app_first_open",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "app_first_open",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", "first_open sent (lifetime once)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "first_open error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Lifecycle event reporting how long it took until the first video frame
    /// was shown. Not a continuous counter.
    /// </summary>
    public static async Task ReportCaptureFirstFrameAsync(
        int durationMs,
        string? resolution = null,
        string? deviceClass = null)
    {
        // durationMs is sent exactly as given, with no range check. A null resolution or
        // deviceClass is left out of the JSON by PostJsonAsync.
        if (!IsEnabled) return;
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "capture_first_frame",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                DurationMs = durationMs,
                Resolution = resolution,
                DeviceClass = deviceClass,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "capture_first_frame",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", $"capture_first_frame sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "capture_first_frame error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Recording action event, reported once per recording action. NOT continuous.
    /// </summary>
    public static async Task ReportRecordEventAsync(
        string eventType,
        int durationMs,
        string? errorCode = null,
        string? resolution = null)
    {
        // eventType is not checked against any list here. The same string is used for both
        // EventType and Metric, and it appears in the log lines.
        if (!IsEnabled) return;
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = eventType,
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                DurationMs = durationMs,
                ErrorCode = errorCode,
                Resolution = resolution,
                Captures = 1,
                EventId = NewEventId(),
                Metric = eventType,
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", $"{eventType} sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", eventType + " error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Sends a bounded, content-free analytical event. Values are whitelisted
    /// before transport so a future call site cannot leak arbitrary payloads.
    /// </summary>
    public static async Task ReportFeatureActionAsync(
        string featureKey,
        string action,
        int? durationMs = null,
        string? result = null,
        string? linkRole = null,
        string? peerPlatform = null,
        string? connectionMode = null,
        string? videoBucket = null,
        string? fpsBucket = null,
        bool? audioAvailable = null,
        string? receiverCountBucket = null,
        string? errorCode = null)
    {
        // When telemetry is off, the method returns before any validation.
        if (!IsEnabled) return;
        // featureKey and action must match these lists exactly, including case. An unknown value
        // drops the whole event instead of sending it with the field cleared.
        var featureKeys = new[] { "screenshot", "highlight", "replay", "gif", "pririlia_link", "enhancement", "scene_preset" };
        var featureActions = new[] { "triggered", "started", "completed", "failed", "toggled_on", "toggled_off" };
        if (!featureKeys.Contains(featureKey) || !featureActions.Contains(action)) return;

        // A pririlia_link event needs a valid role, so a null or unknown role drops the event.
        // Other features send with the role nulled.
        if (featureKey == "pririlia_link")
        {
            var roles = new[] { "sender", "receiver" };
            if (!roles.Contains(linkRole)) return;
        }
        // A negative duration becomes null, while 0 and above pass through unchanged: -1 gives
        // null and 250 stays 250. A null input stays null, because the relational pattern doesn't
        // match null.
        durationMs = durationMs is < 0 ? null : durationMs;
        // The optional fields below are handled differently from featureKey and action. An
        // unlisted value is cleared to null and the event is still sent. A null input also stays
        // null, because Contains(null) on these arrays is false.
        if (result is not ("success" or "error" or "cancelled")) result = null;
        // For pririlia_link the role was already checked above, so this only clears an unlisted
        // role on other features.
        if (linkRole is not ("sender" or "receiver")) linkRole = null;
        if (!new[] { "android", "ios", "ipados", "macos", "windows", "unknown" }
            .Contains(peerPlatform)) peerPlatform = null;
        if (!new[] { "discovered", "manual", "broadcast" }.Contains(connectionMode)) connectionMode = null;
        if (!new[] { "sd", "720p", "1080p", "1440p", "2160p", "other", "unknown" }
            .Contains(videoBucket)) videoBucket = null;
        // Only the exact bucket strings pass, so a raw rate such as "60" is cleared to null rather
        // than bucketed.
        if (!new[] { "lte30", "31_60", "gt60", "unknown" }.Contains(fpsBucket)) fpsBucket = null;
        // Only exact bucket names pass, so "3_4" is kept but "3" becomes null.
        if (!new[] { "0", "1", "2", "3_4" }.Contains(receiverCountBucket)) receiverCountBucket = null;
        // This error list differs from the one in ReportPririliaLinkEventAsync. For example,
        // "connect_timeout" is accepted there but cleared to null here.
        if (!new[] { "network", "pairing", "receiver_limit_reached", "protocol", "decoder", "encoder", "permission", "cancelled", "unknown" }
            .Contains(errorCode)) errorCode = null;

        try
        {
            // audioAvailable is sent unvalidated because a nullable bool has no out-of-range
            // values. No success line is logged for this event.
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "feature_action",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                FeatureKey = featureKey,
                FeatureAction = action,
                DurationMs = durationMs,
                FeatureResult = result,
                LinkRole = linkRole,
                PeerPlatform = peerPlatform,
                ConnectionMode = connectionMode,
                VideoBucket = videoBucket,
                FpsBucket = fpsBucket,
                AudioAvailable = audioAvailable,
                ReceiverCountBucket = receiverCountBucket,
                ErrorCode = errorCode,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "feature_action",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "feature_action error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Aggregated, privacy-conservative PririliaLink operational event. It is always
    /// logged locally and sent only when telemetry is enabled and the
    /// PririliaLink-specific remote telemetry switch remains opted in.
    /// </summary>
    public static async Task ReportPririliaLinkEventAsync(
        string action, string role, string? route = null,
        string? result = null, string? errorCode = null,
        int? durationMs = null, int? receiverCount = null)
    {
        // Validation runs before the enable check, so the local log line below is written even
        // when telemetry is off.
        var actions = new[] {
            "opened", "role_selected", "route_selected", "pairing_started",
            "pairing_finished", "share_started", "share_stopped",
            "receiver_connected", "receiver_disconnected", "first_frame",
            "recovery_started", "recovery_finished"
        };
        var roles = new[] { "sender", "receiver" };
        var routes = new[] { "qr", "manual", "discovery" };
        var results = new[] { "success", "error", "cancelled" };
        var errors = new[] {
            "camera_permission", "screen_permission", "local_network_permission",
            "invalid_qr", "pairing_mismatch", "receiver_limit_reached",
            "connect_timeout", "first_frame_timeout", "protocol_version",
            "transport_closed", "encoder", "decoder", "audio", "backpressure",
            "background_ended", "user_cancelled", "unknown"
        };
        // action and role are required. Any other value drops the event entirely, including the
        // local log line.
        if (!actions.Contains(action) || !roles.Contains(role)) return;

        // For the optional strings, an unlisted or null value becomes null. The log line below
        // prints a null as "none".
        var safeRoute = route is not null && routes.Contains(route) ? route : null;
        var safeResult = result is not null && results.Contains(result) ? result : null;
        var safeErrorCode = errorCode is not null && errors.Contains(errorCode) ? errorCode : null;
        // A negative duration is clamped to 0 rather than dropped: -5 gives 0, and null stays
        // null. This differs from ReportFeatureActionAsync, which nulls negatives.
        int? safeDurationMs = durationMs.HasValue ? Math.Max(0, durationMs.Value) : null;
        // receiverCount is clamped to the range 0 to 4: 7 gives 4 and -2 gives 0.
        int? safeReceiverCount = receiverCount.HasValue ? Math.Clamp(receiverCount.Value, 0, 4) : null;
        // Only list-checked values reach this log line. Duration and receiver count are not
        // logged.
        Logger.Log("PririliaLink", $"event={action} role={role} route={safeRoute ?? "none"} result={safeResult ?? "none"} error={safeErrorCode ?? "none"}");

        // Sending needs both the general switch and a separate PririliaLink setting that defaults
        // to false.
        if (!IsEnabled ||
            !AppSettings.Instance.Get<bool>("PririliaLinkRemoteTelemetryEnabled", false)) return;
        try
        {
            // The pairing count and event count are a constant 1 per post, and the metric is
            // always "pririlia_link" whatever the action.
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "pririlia_link_event",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                PririliaLinkAction = action,
                PririliaLinkRole = role,
                PririliaLinkRoute = safeRoute,
                PririliaLinkResult = safeResult,
                PririliaLinkErrorCode = safeErrorCode,
                PririliaLinkDurationMs = safeDurationMs,
                PririliaLinkReceiverCount = safeReceiverCount,
                PririliaLinkPairingCount = 1,
                PririliaLinkEvents = 1,
                EventId = NewEventId(),
                Metric = "pririlia_link",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "pririlia_link event error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Start of the open foreground session in UTC, or null when none is open. It is read and
    /// written only under _foregroundLock.
    /// </summary>
    private static DateTime? _foregroundStartedAtUtc;
    private static readonly object _foregroundLock = new();

    public static void BeginForegroundSession()
    {
        lock (_foregroundLock)
        {
            // The ??= operator keeps the earliest start, so repeated Begin calls without an End
            // don't restart the timer.
            _foregroundStartedAtUtc ??= DateTime.UtcNow;
        }
    }

    public static async Task EndForegroundSessionAsync()
    {
        DateTime? started;
        // Reading and clearing happen in one lock, so two concurrent End calls can't both report
        // the same session; the second one sees null.
        lock (_foregroundLock)
        {
            started = _foregroundStartedAtUtc;
            _foregroundStartedAtUtc = null;
        }
        // The slot is cleared even when telemetry is off, so the next Begin starts a fresh
        // session.
        if (!IsEnabled || started is null) return;
        // The duration is clamped to between 1 ms and 24 h (86,400,000 ms) before the int cast.
        // For example, 90 minutes gives 5,400,000. A negative span, from a clock set back, gives
        // 1.
        var durationMs = (int)Math.Clamp((DateTime.UtcNow - started.Value).TotalMilliseconds, 1, TimeSpan.FromHours(24).TotalMilliseconds);
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "app_session_ended",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                DurationMs = durationMs,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "app_session_ended",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "app_session_ended error (silent): " + ex.Message);
        }
    }

    public static Task ReportConnectAttemptAsync(string attemptId, string? deviceClass = null)
    {
        // The enable check happens only when the send is queued; the queued send doesn't check it
        // again.
        if (!IsEnabled) return Task.CompletedTask;
        // The send is queued behind any earlier send for the same attemptId. The returned task
        // completes once this post has been attempted.
        return EnqueueConnectTelemetryAsync(attemptId, () => ReportConnectAttemptCoreAsync(attemptId, deviceClass));
    }

    private static async Task ReportConnectAttemptCoreAsync(string attemptId, string? deviceClass)
    {
        // Errors are caught here, so the chained task completes normally and the next queued send
        // for this attempt still runs.
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "capture_connect_attempted",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                AttemptId = attemptId,
                DeviceClass = deviceClass,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "capture_connect_attempted",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", "capture_connect_attempted sent (attempt=" + attemptId + ")");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "capture_connect_attempted error (silent): " + ex.Message);
        }
    }

    public static Task ReportConnectFinishedAsync(string attemptId, int durationMs, bool success,
        string? errorCode = null, string? resolution = null, string? deviceClass = null)
    {
        // As with the attempt event, IsEnabled is read only when the send is queued.
        if (!IsEnabled) return Task.CompletedTask;
        return EnqueueConnectTelemetryAsync(attemptId, () =>
            ReportConnectFinishedCoreAsync(attemptId, durationMs, success, errorCode, resolution, deviceClass));
    }

    private static async Task ReportConnectFinishedCoreAsync(string attemptId, int durationMs, bool success,
        string? errorCode, string? resolution, string? deviceClass)
    {
        try
        {
            // ResultBucket is derived from success: true gives "success" and false gives "error".
            // errorCode is sent without validation.
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "capture_connect_finished",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                AttemptId = attemptId,
                DurationMs = durationMs,
                Success = success,
                ResultBucket = success ? "success" : "error",
                ErrorCode = errorCode,
                Resolution = resolution,
                DeviceClass = deviceClass,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "capture_connect_finished",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", $"capture_connect_finished sent (attempt={attemptId} success={success} duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "capture_connect_finished error (silent): " + ex.Message);
        }
    }

    // Serialize per-attempt so attempted can never arrive after finished.
    private static readonly object _connectTelemetryLock = new();
    /// <summary>
    /// Holds the last queued task for each attemptId. An entry is removed when its task finishes,
    /// unless a newer send has already replaced it.
    /// </summary>
    private static readonly Dictionary<string, Task> _connectTelemetryTails = new();

    private static Task EnqueueConnectTelemetryAsync(string attemptId, Func<Task> sendAsync)
    {
        lock (_connectTelemetryLock)
        {
            // previous is null when no send for this id is in flight.
            _connectTelemetryTails.TryGetValue(attemptId, out var previous);
            // Sends for different attempt ids are not chained to each other and may overlap.
            var current = ChainConnectTelemetryAsync(previous, sendAsync);
            // The new task becomes the tail, so the next call for this id will wait on it.
            _connectTelemetryTails[attemptId] = current;
            // The cleanup continuation runs on the thread pool after current completes, whether it
            // succeeded or faulted.
            _ = current.ContinueWith(_ =>
            {
                lock (_connectTelemetryLock)
                {
                    // The entry is removed only if it still points at current. For example, if
                    // attempted and finished are queued back to back, the tail is finished's task
                    // by the time attempted completes, so the entry stays and finished still has
                    // its place in the chain.
                    if (_connectTelemetryTails.TryGetValue(attemptId, out var tail) &&
                        ReferenceEquals(tail, current)) _connectTelemetryTails.Remove(attemptId);
                }
            }, TaskScheduler.Default);
            return current;
        }
    }

    /// <summary>
    /// Starting sendAsync only after awaiting previous is what keeps each post from beginning
    /// before the earlier one for the same id has finished.
    /// </summary>
    private static async Task ChainConnectTelemetryAsync(Task? previous, Func<Task> sendAsync)
    {
        if (previous is not null)
        {
            // A faulted earlier send must not stop this one from running.
            try { await previous.ConfigureAwait(false); } catch { /* previous failure already logged */ }
        }
        await sendAsync().ConfigureAwait(false);
    }

    public static async Task ReportAudioReadyAsync(int durationMs, string? deviceClass = null)
    {
        // durationMs and deviceClass are sent as given, without validation.
        if (!IsEnabled) return;
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "capture_audio_ready",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                DurationMs = durationMs,
                DeviceClass = deviceClass,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "capture_audio_ready",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", $"capture_audio_ready sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "capture_audio_ready error (silent): " + ex.Message);
        }
    }

    public static async Task ReportUpdateCheckedAsync(
        string updateCheckResult,
        string? targetVersion = null,
        string updateChannel = "direct")
    {
        if (!IsEnabled) return;
        // Only results listed in TelemetryWireContract.UpdateCheckResults are sent. Any other
        // value is dropped silently, with no log line.
        if (!SelvoNor.CoreLogic.TelemetryWireContract.UpdateCheckResults.Contains(updateCheckResult)) return;
        try
        {
            // FromVersion is always the running version here. updateChannel defaults to "direct".
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "update_checked",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                UpdateCheckResult = updateCheckResult,
                FromVersion = AppVersion.Current,
                TargetVersion = targetVersion,
                UpdateChannel = updateChannel,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "update_checked",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", "update_checked sent (result=" + updateCheckResult + ")");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "update_checked error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Audio state transition event. Never include device names, process names,
    /// file paths, or audio payloads.
    /// </summary>
    public static async Task ReportAudioStateAsync(string audioState, int durationMs, string? deviceClass = null)
    {
        // audioState is not validated. It is sent as given and also written to the local log on
        // success.
        if (!IsEnabled) return;
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "capture_audio_state",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                AudioState = audioState,
                DurationMs = durationMs,
                DeviceClass = deviceClass,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "capture_audio_state",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", "capture_audio_state sent (state=" + audioState + ")");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "capture_audio_state error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Capture session lifecycle event.
    /// </summary>
    public static async Task ReportSessionEndedAsync(int durationMs)
    {
        // Unlike EndForegroundSessionAsync, the duration here is neither clamped nor validated.
        if (!IsEnabled) return;
        try
        {
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "capture_session_ended",
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                DurationMs = durationMs,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "capture_session_ended",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
            Logger.Log("Telemetry", $"capture_session_ended sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "capture_session_ended error (silent): " + ex.Message);
        }
    }


    public static async Task ReportUpdateEventAsync(string eventType,
                                                    string? fromVersion = null,
                                                    string? targetVersion = null,
                                                    string updateChannel = "direct",
                                                    string? errorCode = null)
    {
        // eventType is not validated. It is sent as EventType and mapped through MapEventType to
        // produce Metric.
        if (!IsEnabled) return;
        try
        {
            // Product is "auto_update" here, where every other event uses "app". A null
            // fromVersion is replaced by the running version.
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = eventType,
                Platform = "windows",
                AppVersion = AppVersion.Current,
                FromVersion = fromVersion ?? AppVersion.Current,
                TargetVersion = targetVersion,
                UpdateChannel = updateChannel,
                ErrorCode = errorCode,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                Captures = 1,
                EventId = NewEventId(),
                Metric = MapEventType(eventType),
                OccurredAtUtc = NowUtcIso(),
                Product = "auto_update",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent()
            });
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "update event error (silent): " + ex.Message);
        }
    }

    /// <summary>
    /// Target versions already reported in this process run. The set lives only in memory, so after
    /// a restart the same version's prompt can be reported again.
    /// </summary>
    private static readonly HashSet<string> _promptShownVersions =
        new(StringComparer.Ordinal);

    public static void ReportUpdatePromptShown(string targetVersion)
    {
        // A null or blank target version is ignored.
        if (string.IsNullOrWhiteSpace(targetVersion)) return;
        // Add returns false for a version already seen, which ends the call inside the lock. The
        // set itself serves as the lock object.
        lock (_promptShownVersions) if (!_promptShownVersions.Add(targetVersion)) return;
        // This is fire-and-forget: the task is discarded, so the caller doesn't wait, and
        // ReportUpdateEventAsync catches its own errors.
        _ = ReportUpdateEventAsync("update_prompt_shown", AppVersion.Current, targetVersion);
    }

    /// <summary>
    /// These three settings together record an update started through MarkUpdatePending. They are
    /// cleared after update_succeeded has been reported.
    /// </summary>
    private const string PendingFromKey = "UpdatePendingFromVersion";
    private const string PendingTargetKey = "UpdatePendingTargetVersion";
    private const string PendingChannelKey = "UpdatePendingChannel";

    /// <summary>
    /// Values are stored without validation. They are examined by
    /// ReportPendingUpdateIfCompletedAsync, which runs only from the install heartbeat.
    /// </summary>
    public static void MarkUpdatePending(string fromVersion, string targetVersion, string channel)
    {
        AppSettings.Instance.Set(PendingFromKey, fromVersion);
        AppSettings.Instance.Set(PendingTargetKey, targetVersion);
        AppSettings.Instance.Set(PendingChannelKey, channel);
    }

    private static async Task ReportPendingUpdateIfCompletedAsync()
    {
        var pendingFrom = AppSettings.Instance.Get<string>(PendingFromKey, "");
        var pendingTarget = AppSettings.Instance.Get<string>(PendingTargetKey, "");
        // A missing or null channel is treated as "direct".
        var pendingChannel = AppSettings.Instance.Get<string>(PendingChannelKey, "direct") ?? "direct";
        // An empty from or target value means no update is pending.
        if (string.IsNullOrWhiteSpace(pendingFrom) || string.IsNullOrWhiteSpace(pendingTarget)) return;
        // Reports only when both versions parse, the running version is at least the target, and
        // it differs from the from version. Example with from "1.2.0" and target "1.3.0": running
        // "1.3.0" reports. Running "1.2.0" returns and keeps the markers, so later launches check
        // again. A string Version.TryParse rejects, such as one with a "-beta" suffix, also keeps
        // the markers.
        if (!Version.TryParse(AppVersion.Current, out var current) || !Version.TryParse(pendingTarget, out var target) || current < target || string.Equals(pendingFrom, AppVersion.Current, StringComparison.OrdinalIgnoreCase)) return;
        // ReportUpdateEventAsync catches post failures, so the markers below are cleared even when
        // the upload itself failed.
        await ReportUpdateEventAsync("update_succeeded", pendingFrom, pendingTarget, pendingChannel);
        AppSettings.Instance.Set(PendingFromKey, "");
        AppSettings.Instance.Set(PendingTargetKey, "");
        AppSettings.Instance.Set(PendingChannelKey, "");
    }

    private static async Task PostJsonAsync(object payload)
    {
        // Null properties are dropped, so unset optional fields don't appear. With no naming
        // policy, envelope names are written exactly as declared, in PascalCase.
        var json = JsonSerializer.Serialize(payload, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
        var content = new StringContent(json, Encoding.UTF8, "application/json");
        // The request, and with it the content, is disposed when this method returns.
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint) { Content = content };
        request.Headers.Add("X-API-Key", "YOUR_TELEMETRY_API_KEY");

        // Network errors and the five-second timeout throw out of here into the caller's catch
        // block.
        var resp = await _http.SendAsync(request);
        // A non-success HTTP status is only logged here, not thrown, so the caller still goes on
        // to log the event as sent.
        if (!resp.IsSuccessStatusCode)
        {
            Logger.Log("Telemetry", $"upload failed: HTTP {(int)resp.StatusCode}");
        }
    }

    public static async Task ReportDeviceConnectedAsync(string? vid = null, string? pid = null,
        string? chip = null, string? brand = null, string? deviceName = null,
        string? resolution = null, int? fps = null, string? codec = null,
        string? usbSpeed = null, CaptureSnapshot? capture = null)
    {
        // When telemetry is off, the method returns before the dedup check, so no dedup date is
        // recorded.
        if (!IsEnabled) return;

        // Per-device daily dedup. Hardware identity fields (chip / brand /
        // deviceName / VID / PID) are USB facts, not capture digests — they are
        // reported once per device per day regardless of the per-connection
        // capture state.
        if (!ShouldReport(vid ?? "", pid ?? ""))
        {
            // vid and pid may be null, in which case this logs "dedup skip: :".
            Logger.Log("Telemetry", "dedup skip: " + vid + ":" + pid);
            return;
        }

        try
        {
            // Chip and brand pass through UsbDeviceInfoService.EncodeForLog, with defaults
            // "unknown" and "generic", while deviceName is sent as given with default "unknown". A
            // non-null capture snapshot is serialized as a nested object.
            await PostJsonAsync(new
            {
                InstallId = AppSettings.Instance.GetOrCreateInstallId(),
                EventType = "device_connected",
                Vid = vid,
                Pid = pid,
                Chip = UsbDeviceInfoService.EncodeForLog(chip ?? "unknown"),
                Brand = UsbDeviceInfoService.EncodeForLog(brand ?? "generic"),
                DeviceName = deviceName ?? "unknown",
                Resolution = resolution,
                Fps = fps,
                Codec = codec,
                UsbSpeed = usbSpeed,
                Platform = "windows",
                AppVersion = AppVersion.Current,
                OsVersion = $"Windows {Environment.OSVersion.Version}",
                Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
                Captures = 1,
                EventId = NewEventId(),
                Metric = "device_connect",
                OccurredAtUtc = NowUtcIso(),
                Product = "app",
                Coverage = Coverage,
                SchemaVersion = SchemaVersion,
                DefinitionVersion = "v1",
                Consent = BuildConsent(),
                Capture = capture
            });
            // This logs the raw deviceName and chip. A null prints as empty.
            Logger.Log("Telemetry", "uploaded: " + deviceName + " " + chip);
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", "upload error (silent): " + ex.Message);
        }
    }
    /// <summary>
    /// Capture state nested in device_connected payloads. Its properties are written under the
    /// camelCase names given here, unlike the PascalCase envelope fields, and a null FrameFresh is
    /// left out.
    /// </summary>
    public sealed record CaptureSnapshot(
        [property: JsonPropertyName("state")] string State,
        [property: JsonPropertyName("signalStatus")] string SignalStatus,
        [property: JsonPropertyName("captureOpen")] bool CaptureOpen,
        [property: JsonPropertyName("frameFresh")] bool? FrameFresh);
}
