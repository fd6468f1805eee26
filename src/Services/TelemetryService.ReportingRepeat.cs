using SelvoNor.Helpers;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.Services;

/// <summary>
/// Opt-in anonymous USB device telemetry for ADB detection-issue reports.
/// Privacy-safe: only VID/PID + chip + brand + product name + media profile are sent.
/// NEVER include serials or other PII.
/// </summary>
public static class TelemetryService
{
    private const string Endpoint = "https://capture.telemetry-host.example/api/telemetry";
    private const string PrefKey = "TelemetryEnabled";

    // VID:PID -> last reported local calendar day (yyyy-MM-dd). In-memory.
    private static readonly Dictionary<string, string> _dedupCache = new();
    private const string DedupPrefPrefix = "TelemetryDedup_";

    // Pending-update detection across relaunch
    private const string PendingFromKey = "UpdatePendingFromVersion";
    private const string PendingTargetKey = "UpdatePendingTargetVersion";
    private const string PendingChannelKey = "UpdatePendingChannel";

    /// <summary>
    /// One shared client is used for all posts; the 5 s timeout bounds how long any report can
    /// take.
    /// </summary>
    private static readonly HttpClient _http = new()
    {
        Timeout = TimeSpan.FromSeconds(5)
    };

    private static readonly object _foregroundLock = new();
    private static DateTime? _foregroundStartedAtUtc;

    private const int SchemaVersion = 1;
    private const int DefinitionVersion = 1;
    private const string Coverage = "core_v1";
    private const string FirstOpenReportedKey = "telemetry_first_open_reported";

    /// <summary>Current user opt-in. Telemetry is disabled by default.</summary>
    public static bool IsEnabled
    {
        // Telemetry is off unless the setting was explicitly stored as true.
        get => AppSettings.Instance.Get(PrefKey, false);
        set => AppSettings.Instance.Set(PrefKey, value);
    }

    private static bool ShouldReport(string vid, string pid)
    {
        // VID and PID form the dedup key; null values arrive as empty strings, so every device
        // without them shares the single key ":".
        string key = vid + ":" + pid;
        // The local calendar day is used, so the dedup resets at local midnight rather than UTC
        // midnight.
        string today = DateTime.Now.ToString("yyyy-MM-dd");

        // The in-memory cache is checked first, so repeated connects on the same day skip reading
        // settings.
        if (_dedupCache.TryGetValue(key, out string? cached) && cached == today)
            return false;

        // Colons are replaced with underscores in the settings key, so "1234:ABCD" is stored under
        // "TelemetryDedup_1234_ABCD".
        string prefKey = DedupPrefPrefix + key.Replace(":", "_");
        string persisted = AppSettings.Instance.Get(prefKey, "");
        if (persisted == today)
        {
            // Seeding the cache from the persisted day lets later calls in this process return
            // early without reading settings again.
            _dedupCache[key] = today;
            return false;
        }

        // The day is stored before anything is sent, so a failed upload still counts as today's
        // report for that device.
        AppSettings.Instance.Set(prefKey, today);
        _dedupCache[key] = today;
        return true;
    }

    /// <summary>True if no heartbeat was reported today (lifetime DAU meta telemetry).</summary>
    private static bool ShouldHeartbeat()
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        // The day is marked before the heartbeat is posted, so a failed or timed-out post is not
        // retried until the next local day.
        string lastDay = AppSettings.Instance.Get("TelemetryDailyHeartbeat", "");
        if (lastDay == today) return false;
        AppSettings.Instance.Set("TelemetryDailyHeartbeat", today);
        return true;
    }

    // ================================================================
    // New cross-platform telemetry v1 payload fields.
    // ================================================================

    private static string NewEventId() => Guid.NewGuid().ToString();

    /// <summary>
    /// The Z is a literal appended to the UTC time, so the timestamp always has whole-second
    /// precision.
    /// </summary>
    private static string NowUtcIso() =>
        DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

    /// <summary>Consent snapshot that mirrors the user's current opt-in selection.</summary>
    private static object BuildConsent() => new
    {
        policyVersion = "v1",
        livet = IsEnabled,
        backgroundHealth = true
    };

    /// <summary>
    /// Translate Windows update-event vocabulary (update_accepted, update_succeeded,
    /// update_failed, update_available, update_downloaded) to canonical update v1
    /// event_type values (update_check | update_install).
    /// </summary>
    private static string MapEventType(string legacyEventType) => legacyEventType switch
    {
        "update_available" => "update_check",
        "update_downloaded" => "update_install",
        "update_accepted" => "update_install",
        "update_failed" => "update_install",
        "update_succeeded" => "update_install",
        _ => "update_check"
    };

    /// <summary>Once-per-day app session heartbeat (v1, link-only; no screen content).</summary>
    public static async Task ReportInstallHeartbeatAsync()
    {
        if (!IsEnabled) return;
        // The pending-update check runs before the daily dedup, so a completed update is reported
        // on the first launch after relaunch even if a heartbeat was already sent that day.
        await ReportPendingUpdateIfCompletedAsync();
        if (!ShouldHeartbeat())
        {
            Logger.Log("Telemetry", "heartbeat dedup skip (already today)");
            return;
        }
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "heartbeat",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "launch",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", "heartbeat sent (anonymized install_id)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"heartbeat error (silent): {ex.Message}");
        }
    }

    /// <summary>One-time install identity marker (v1, lifetime once).</summary>
    public static async Task ReportFirstOpenIfNeededAsync()
    {
        if (!IsEnabled) return;
        if (AppSettings.Instance.Get(FirstOpenReportedKey, false)) return;
        // The flag is set before posting, so first open is attempted at most once per install. A
        // network failure here is never retried.
        AppSettings.Instance.Set(FirstOpenReportedKey, true);
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "app_first_open",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "app_first_open",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", "first_open sent (lifetime once)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"first_open error (silent): {ex.Message}");
        }
    }

    /// <summary>
    /// Per-connect first-frame latency. Only allowlisted operational fields.
    /// Never includes screen content, URLs, serials, raw errors, kiosk ids, audio bytes.
    /// Resolution must already be an allowlisted bucket string from the caller.
    /// </summary>
    public static async Task ReportCaptureFirstFrameAsync(int durationMs, string? resolution = null)
    {
        if (!IsEnabled) return;
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "capture_first_frame",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                durationMs,
                resolution,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "capture_first_frame",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"capture_first_frame sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"capture_first_frame error (silent): {ex.Message}");
        }
    }

    /// <summary>
    /// Generic duration telemetry event for the record/save steps.
    /// Caller MUST already have passed the 10k ms cap check.
    /// </summary>
    public static async Task ReportRecordEventAsync(string eventType, int durationMs, string? errorCode = null, string? resolution = null)
    {
        if (!IsEnabled) return;
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType,
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                durationMs,
                errorCode,
                resolution,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = eventType,
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"{eventType} sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"{eventType} error (silent): {ex.Message}");
        }
    }

    /// <summary>
    /// Per-feature action telemetry. Only allowlisted operational union values
    /// (feature_action + optional pririlia_link role) plus bounded optional dimensions
    /// from the policy allowlists. Callers MUST stay behind the IsEnabled opt-in gate and
    /// MUST NOT route screen content, URLs, QR/pairing, IP/host/port, SSIDs, MAC
    /// addresses, raw/full serials, android.id values, ew_kiosk_id/ew_mode,
    /// launch-key values, audio bytes, scrcpy/ffmpeg stderr, filenames/paths,
    /// crash bodies, raw SocketException/ADB/shell/protocol/decoder/encoder
    /// strings or device/brand/product/model identifiers into this method.
    /// Every optional dimension outside its allowlist is dropped so a bad
    /// caller fails silent instead of leaking.
    /// </summary>
    public static async Task ReportFeatureActionAsync(string featureKey, string action, int? durationMs = null, string? result = null,
        string? linkRole = null, string? peerPlatform = null, string? connectionMode = null, string? videoBucket = null,
        string? fpsBucket = null, bool? audioAvailable = null, string? receiverCountBucket = null, string? errorCode = null)
    {
        if (!IsEnabled) return;
        string[] validFeatures = ["screenshot", "highlight", "replay", "gif", "pririlia_link"];
        string[] validActions = ["triggered", "started", "completed", "failed", "toggled_on", "toggled_off"];
        // An unknown feature or action drops the whole event rather than sending a partial one.
        if (!validFeatures.Contains(featureKey) || !validActions.Contains(action)) return;
        string[] validLinkRoles = ["sender", "receiver"];
        // pririlia_link events are dropped entirely without a valid role, while other features
        // simply lose an invalid role below.
        if (featureKey == "pririlia_link" && !validLinkRoles.Contains(linkRole)) return;
        // A negative duration is omitted instead of sent. Zero and positive values pass through
        // unchanged.
        if (durationMs is < 0) durationMs = null;
        if (result is not ("success" or "error" or "cancelled")) result = null;
        // Contains returns false for null, so each optional dimension that was never given stays
        // null and is left out of the JSON.
        if (!validLinkRoles.Contains(linkRole)) linkRole = null;
        if (!new[] { "android", "ios", "ipados", "macos", "windows", "unknown" }.Contains(peerPlatform)) peerPlatform = null;
        if (!new[] { "discovered", "manual", "broadcast" }.Contains(connectionMode)) connectionMode = null;
        if (!new[] { "sd", "720p", "1080p", "1440p", "2160p", "other", "unknown" }.Contains(videoBucket)) videoBucket = null;
        if (!new[] { "lte30", "31_60", "gt60", "unknown" }.Contains(fpsBucket)) fpsBucket = null;
        if (!new[] { "0", "1", "2", "3_4" }.Contains(receiverCountBucket)) receiverCountBucket = null;
        if (!new[] { "network", "pairing", "receiver_limit_reached", "protocol", "decoder", "encoder",
                     "permission", "cancelled", "unknown" }.Contains(errorCode)) errorCode = null;
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "feature_action",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                featureKey,
                action,
                durationMs,
                result,
                linkRole,                  // role is a top-level field, never smuggled into errorCode
                peerPlatform,              // allowlisted bounded field only; default null
                connectionMode,            // allowlisted bounded field only; default null
                videoBucket,               // allowlisted bounded field only; default null
                fpsBucket,                 // allowlisted bounded field only; default null
                audioAvailable,            // bounded field only; default null
                receiverCountBucket,       // allowlisted bounded field only; default null
                errorCode,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "feature_action",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"feature_action error (silent): {ex.Message}");
        }
    }

    /// <summary>
    /// PririliaLink reliability contract. Local diagnostics remain available before
    /// opt-in; remote upload is respected only after Windows telemetry consent.
    /// The payload intentionally carries only the canonical allowlist and never
    /// sends QR, tokens, IP/host/port, SSID, device identifiers, or media frames.
    /// </summary>
    public static async Task ReportPririliaLinkEventAsync(
        string action,
        string role,
        string? route = null,
        string? result = null,
        string? errorCode = null,
        int? durationMs = null,
        int? receiverCount = null)
    {
        string[] validActions =
        [
            "opened", "role_selected", "route_selected", "pairing_started", "pairing_finished",
            "share_started", "share_stopped", "receiver_connected", "receiver_disconnected",
            "first_frame", "recovery_started", "recovery_finished"
        ];
        string[] validRoles = ["sender", "receiver"];
        string[] validRoutes = ["qr", "manual", "discovery"];
        string[] validResults = ["success", "error", "cancelled"];
        string[] validErrors =
        [
            "camera_permission", "screen_permission", "local_network_permission",
            "invalid_qr", "pairing_mismatch", "receiver_limit_reached",
            "connect_timeout", "first_frame_timeout", "protocol_version",
            "transport_closed", "encoder", "decoder", "audio", "backpressure",
            "background_ended", "user_cancelled", "unknown"
        ];
        // An invalid action or role drops the event before even the local log line is written.
        if (!validActions.Contains(action) || !validRoles.Contains(role))
            return;

        string? normalizedRoute = route is not null && validRoutes.Contains(route) ? route : null;
        string? normalizedResult = result is not null && validResults.Contains(result) ? result : null;
        string? normalizedError = errorCode is not null && validErrors.Contains(errorCode) ? errorCode : null;
        // Durations are floored at 0, for example -5 becomes 0, and receiver counts are clamped to
        // 0 through 4, for example 7 becomes 4.
        int? normalizedDuration = durationMs.HasValue ? Math.Max(0, durationMs.Value) : null;
        int? normalizedReceiverCount = receiverCount.HasValue ? Math.Clamp(receiverCount.Value, 0, 4) : null;

        // The local log line is written regardless of consent; only the remote post below is
        // gated.
        Logger.Log("PririliaLink", $"event={action} role={role} route={normalizedRoute ?? "none"} result={normalizedResult ?? "none"} error={normalizedError ?? "none"}");

        // Remote upload needs both the general opt-in and a separate PririliaLink setting, and
        // both default to false.
        if (!IsEnabled || !AppSettings.Instance.Get("PririliaLinkRemoteTelemetryEnabled", false))
            return;
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            await PostJsonAsync(new
            {
                installId,
                eventType = "pririlia_link_event",
                platform = "windows",
                appVersion = AppVersion.Current,
                os = $"Windows {Environment.OSVersion.Version}",
                locale = CultureInfo.CurrentUICulture.Name,
                action,
                role,
                route = normalizedRoute,
                result = normalizedResult,
                errorCode = normalizedError,
                durationMs = normalizedDuration,
                receiverCount = normalizedReceiverCount,
                contractVersion = 1,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "pririlia_link",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            });
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"pririlia_link event error (silent): {ex.Message}");
        }
    }

    // ================================================================
    // app_session_duration. Foreground-only duration from first
    // foreground surface to last foreground surface on app exit. Background
    // lifecycles are never counted.
    // ================================================================

    /// <summary>
    /// Mark the start of a foreground session. Idempotent: first call wins so
    /// re-opening the main window does not reset a running foreground session.
    /// </summary>
    public static void BeginForegroundSession()
    {
        lock (_foregroundLock)
        {
            // Only the first call sets the start; later calls leave a running session untouched
            // until EndForegroundSessionAsync clears it.
            _foregroundStartedAtUtc ??= DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Emit one app_session_ended with the measured foreground
    /// duration. After a consumed end, returns without posting.
    /// </summary>
    public static async Task EndForegroundSessionAsync()
    {
        DateTime? start;
        lock (_foregroundLock)
        {
            // The start is read and cleared under the lock, so only one of two concurrent end
            // calls ever sees a non-null start and posts.
            start = _foregroundStartedAtUtc;
            _foregroundStartedAtUtc = null;
        }
        // The start is cleared even when telemetry is off, so turning consent on later cannot
        // report a session that began while it was off.
        if (!IsEnabled || start is null) return;
        // The duration is clamped to 1 ms through 24 h, which also keeps it inside int range. For
        // example, a 30 h session is sent as 86,400,000 ms, and a clock step that gives a negative
        // span is sent as 1.
        int durationMs = (int)Math.Clamp((DateTime.UtcNow - start.Value).TotalMilliseconds, 1.0, TimeSpan.FromHours(24).TotalMilliseconds);
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "app_session_ended",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                durationMs,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "app_session_ended",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"app_session_ended error (silent): {ex.Message}");
        }
    }

    // ================================================================
    // Capture connect-attempt + connect-finished. Windows TCP
    // connect path.
    // ================================================================

    /// <summary>
    /// Emit capture_connect_attempted right after a fresh attempt_id
    /// is generated. Fire-and-forget; caller MUST NOT await to keep connect
    /// latency bounded by the existing TCP path.
    /// </summary>
    public static Task ReportConnectAttemptAsync(string attemptId)
    {
        // When telemetry is off, a completed task is returned so callers can discard or await it
        // without checking.
        if (!IsEnabled) return Task.CompletedTask;
        return EnqueueConnectTelemetryAsync(attemptId, () => ReportConnectAttemptCoreAsync(attemptId));
    }

    private static async Task ReportConnectAttemptCoreAsync(string attemptId)
    {
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "capture_connect_attempted",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                attemptId,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "capture_connect_attempted",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"capture_connect_attempted sent (attempt={attemptId})");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"capture_connect_attempted error (silent): {ex.Message}");
        }
    }

    /// <summary>
    /// Emit capture_connect_finished with duration_ms and success/
    /// error classification. Fire-and-forget; caller MUST NOT await.
    /// </summary>
    public static Task ReportConnectFinishedAsync(string attemptId, int durationMs, bool success,
        string? errorCode = null, string? resolution = null)
    {
        if (!IsEnabled) return Task.CompletedTask;
        return EnqueueConnectTelemetryAsync(attemptId, () =>
            ReportConnectFinishedCoreAsync(attemptId, durationMs, success, errorCode, resolution));
    }

    private static async Task ReportConnectFinishedCoreAsync(string attemptId, int durationMs, bool success,
        string? errorCode, string? resolution)
    {
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "capture_connect_finished",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                attemptId,
                durationMs,
                success,
                result = success ? "success" : "error",
                errorCode,
                resolution,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "capture_connect_finished",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"capture_connect_finished sent (attempt={attemptId} success={success} duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"capture_connect_finished error (silent): {ex.Message}");
        }
    }

    private static readonly object _connectTelemetryLock = new();
    private static readonly Dictionary<string, Task> _connectTelemetryTails = new();

    /// <summary>
    /// Keep connect-attempt → connect-finished network POSTs in FIFO order per
    /// attempt_id while returning immediately to the caller. A null
    /// SynchronizationContext at attempt time must not let the finished event
    /// overtake the attempted event on the first connect after restart.
    /// </summary>
    private static Task EnqueueConnectTelemetryAsync(string attemptId, Func<Task> sendAsync)
    {
        // Calls that share an attemptId run one after another: each new send waits for the
        // previous tail, so an attempted event queued first is posted before the finished event
        // even though both callers return at once.
        lock (_connectTelemetryLock)
        {
            _connectTelemetryTails.TryGetValue(attemptId, out var previous);
            var tail = ChainConnectTelemetryAsync(previous, sendAsync);
            _connectTelemetryTails[attemptId] = tail;
            // The entry is removed only if it still points at this tail. A later send for the same
            // attemptId may already have replaced it, and removing that newer tail would let the
            // next event skip the queue.
            _ = tail.ContinueWith(_ =>
            {
                lock (_connectTelemetryLock)
                {
                    if (_connectTelemetryTails.TryGetValue(attemptId, out var current) && ReferenceEquals(current, tail))
                        _connectTelemetryTails.Remove(attemptId);
                }
            }, TaskScheduler.Default);
            // The chained task is returned so a caller may await it. It completes only after every
            // earlier send for this attemptId has finished.
            return tail;
        }
    }

    private static async Task ChainConnectTelemetryAsync(Task? previous, Func<Task> sendAsync)
    {
        if (previous is not null)
        {
            // A failed or faulted earlier send is swallowed so it never blocks or cancels the
            // events queued behind it.
            try { await previous.ConfigureAwait(false); } catch { }
        }
        // ConfigureAwait(false) keeps the chain off any captured context, so ordering depends only
        // on this chain and not on the caller's SynchronizationContext.
        await sendAsync().ConfigureAwait(false);
    }

    /// <summary>Report audio_ready duration for Check audio-path measurement.</summary>
    public static async Task ReportAudioReadyAsync(int durationMs)
    {
        if (!IsEnabled) return;
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "capture_audio_ready",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                durationMs,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "capture_audio_ready",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"capture_audio_ready sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"capture_audio_ready error (silent): {ex.Message}");
        }
    }

    /// <summary>Report session_ended duration (Check -> stop/END).</summary>
    public static async Task ReportSessionEndedAsync(int durationMs)
    {
        if (!IsEnabled) return;
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "capture_session_ended",
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                durationMs,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "capture_session_ended",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"capture_session_ended sent (duration={durationMs}ms)");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"capture_session_ended error (silent): {ex.Message}");
        }
    }

    // ================================================================
    // Update v1 telemetry.
    // allowlist: update_available, update_downloaded, update_accepted,
    //            update_failed, update_succeeded
    // ================================================================

    /// <summary>
    /// Report an update lifecycle event. eventType must be one of the
    /// approved 5-value allowlist. errorCode is a coarse bucket — never sends
    /// exception.Message, URL or packageFamilyName.
    /// </summary>
    public static async Task ReportUpdateEventAsync(string eventType, string? fromVersion = null, string? targetVersion = null, string updateChannel = "direct", string? errorCode = null)
    {
        if (!IsEnabled) return;
        try
        {
            var payload = new
            {
                installId = AppSettings.Instance.GetOrCreateInstallId(),
                eventType,
                platform = "windows",
                appVersion = AppVersion.Current,
                fromVersion = fromVersion ?? AppVersion.Current,
                targetVersion,
                updateChannel,
                errorCode,
                os = $"Windows {Environment.OSVersion.Version}",
                locale = CultureInfo.CurrentUICulture.Name,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = MapEventType(eventType),
                occurredAt = NowUtcIso(),
                scope = "auto_update",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent()
            };
            await PostJsonAsync(payload);
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"update event error (silent): {ex.Message}");
        }
    }

    /// <summary>
    /// Store the pending-update snapshot in AppSettings before ApplyAndRelaunch.
    /// The next launch consumes it via ReportPendingUpdateIfCompletedAsync.
    /// </summary>
    public static void MarkUpdatePending(string fromVersion, string targetVersion, string channel)
    {
        // All three keys are written together, and ReportPendingUpdateIfCompletedAsync needs both
        // from and target to be non-blank before it acts.
        AppSettings.Instance.Set(PendingFromKey, fromVersion);
        AppSettings.Instance.Set(PendingTargetKey, targetVersion);
        AppSettings.Instance.Set(PendingChannelKey, channel);
    }

    /// <summary>
    /// Called from the install heartbeat after an updater-triggered relaunch.
    /// Fires update_succeeded when the version advanced and then clears the
    /// pending state; otherwise leaves it untouched.
    /// </summary>
    private static async Task ReportPendingUpdateIfCompletedAsync()
    {
        string fromVer = AppSettings.Instance.Get(PendingFromKey, "") ?? "";
        string targetVer = AppSettings.Instance.Get(PendingTargetKey, "") ?? "";
        string channel = AppSettings.Instance.Get(PendingChannelKey, "direct") ?? "direct";

        // Blank from or target values mean nothing is pending, which is also the state left after
        // the keys are cleared below.
        if (string.IsNullOrWhiteSpace(fromVer) || string.IsNullOrWhiteSpace(targetVer))
            return; // no pending update

        // If current version has advanced past pending then this is a successful relaunch.
        if (!Version.TryParse(AppVersion.Current, out var currentV) ||
            !Version.TryParse(targetVer, out var targetV) ||
            currentV < targetV ||
            string.Equals(fromVer, AppVersion.Current, StringComparison.OrdinalIgnoreCase))
        {
            // Not advanced — could be relaunched for another reason.
            return;
        }

        // An update is reported only when both versions parse, the current version is at least the
        // target, and it differs from the from-version. For example, from 1.2.0 with target 1.3.0
        // reports at 1.3.0 or 1.4.0, but stays pending at 1.2.0.
        await ReportUpdateEventAsync("update_succeeded", fromVer, targetVer, channel, null);

        // The keys are cleared after the report call returns. ReportUpdateEventAsync swallows
        // network errors, so the pending state is cleared even when the post failed.
        AppSettings.Instance.Set(PendingFromKey, "");
        AppSettings.Instance.Set(PendingTargetKey, "");
        AppSettings.Instance.Set(PendingChannelKey, "");
    }

    /// <summary>POST a payload as JSON with the telemetry X-API-Key header.</summary>
    private static async Task PostJsonAsync(object payload)
    {
        // Null fields are omitted from the JSON, so optional dimensions that were dropped or never
        // given do not appear in the payload.
        var json = JsonSerializer.Serialize(payload, new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
        });
        using var content = new StringContent(json, Encoding.UTF8, "application/json");
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint) { Content = content };
        request.Headers.Add("X-API-Key", "<TELEMETRY_API_KEY>");
        // A timeout after 5 s or a network failure throws here; every public caller catches it, so
        // errors never reach app code.
        using var response = await _http.SendAsync(request);
        // Non-success status codes are only logged, never thrown, so callers treat them as a
        // completed send.
        if (!response.IsSuccessStatusCode)
        {
            Logger.Log("Telemetry", $"upload failed: HTTP {(int)response.StatusCode}");
        }
    }

    /// <summary>Anonymous device payload upload. Net never throws to caller.</summary>
    public static async Task ReportDeviceConnectedAsync(string? vid = null, string? pid = null, string? chip = null,
        string? brand = null, string? deviceName = null, string? resolution = null, int? fps = null,
        string? codec = null, string? usbSpeed = null, CaptureSnapshot? capture = null)
    {
        if (!IsEnabled) return;
        // Dedup runs before the try block and before the payload is built, so a skipped device
        // never touches the network.
        if (!ShouldReport(vid ?? "", pid ?? ""))
        {
            Logger.Log("Telemetry", $"dedup skip: {vid}:{pid}");
            return;
        }

        // A missing device name is sent as "unknown", while missing chip and brand default to
        // "unknown" and "generic" before encoding.
        string deviceName2 = deviceName ?? "unknown";
        // Net never throws to caller. payload never contains serial/IMEI/SSID/IP/MAC/scrcpy stderr.
        try
        {
            string installId = AppSettings.Instance.GetOrCreateInstallId();
            string os = $"Windows {Environment.OSVersion.Version}";
            string locale = CultureInfo.CurrentUICulture.Name;
            var payload = new
            {
                installId,
                eventType = "device_connected",
                vid,
                pid,
                chip = UsbDeviceInfoService.EncodeForLog(chip ?? "unknown"),
                brand = UsbDeviceInfoService.EncodeForLog(brand ?? "generic"),
                deviceName = deviceName2,
                resolution,
                fps,
                codec,
                usbSpeed,
                platform = "windows",
                appVersion = AppVersion.Current,
                os,
                locale,
                definitionVersion = DefinitionVersion,
                eventId = NewEventId(),
                eventName = "device_connect",
                occurredAt = NowUtcIso(),
                scope = "app",
                coverage = Coverage,
                schemaVersion = SchemaVersion,
                policyVersion = "v1",
                consent = BuildConsent(),
                capture // Windows-only capture state/signal/open/fresh snapshot
            };
            await PostJsonAsync(payload);
            Logger.Log("Telemetry", $"uploaded: {deviceName} {chip}");
        }
        catch (Exception ex)
        {
            Logger.Log("Telemetry", $"upload error (silent): {ex.Message}");
        }
    }

    /// <summary>Allowlisted capture-connect state snapshot. Never serial/IP/mDNS.</summary>
    public sealed record CaptureSnapshot(
        [property: JsonPropertyName("state")] string State,
        [property: JsonPropertyName("signalStatus")] string SignalStatus,
        [property: JsonPropertyName("captureOpen")] bool CaptureOpen,
        [property: JsonPropertyName("frameFresh")] bool? FrameFresh);
}
