/*
 * Turns a raw diagnostic snapshot into a fixed, allow-listed projection and keeps the latest
 * projection for error events, only while consent is given. Update projects and serializes the
 * snapshot, then publishes it to one shared slot. ForEvent reads that slot and returns the stored
 * JSON while it is fresh. Both methods take the caller's millisecond clock, so they must use the
 * same time base. Project reads each field through a small helper that keeps only a valid scalar
 * or a listed state, and uses null or "unknown" otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Keeps the latest approved diagnostic snapshot so it can accompany an
/// error event once the user has consented.  A sample older than 30 seconds
/// is not handed out.
/// </summary>
public sealed class ApprovedDiagnosticContext
{
    /// <summary>
    /// One process-wide instance, so producers calling Update and consumers calling ForEvent share
    /// the same single slot.
    /// </summary>
    public static ApprovedDiagnosticContext Shared { get; } = new();

    /// <summary>
    /// Replaced as a whole and only through Volatile reads and writes. Sample is immutable, so a
    /// reader sees either the previous sample or the new one, never a partly written one.
    /// </summary>
    private Sample? _latest;

    /// <summary>
    /// nowMs becomes the sample's timestamp and is later compared against the nowMs passed to
    /// ForEvent. The JSON is serialized here, so later changes to the snapshot object cannot alter
    /// what is stored.
    /// </summary>
    public void Update(JsonObject snapshot, bool consent, long nowMs)
    {
        // The projection is built before the volatile publish. Disabling
        // consent clears any retained sample without sending anything, and
        // only the approved projection below is stored.
        var sample = consent
            ? new Sample(Project(snapshot).ToJsonString(), nowMs)
            : null;
        Volatile.Write(ref _latest, sample);
    }

    /// <summary>
    /// Returns the serialized projection, not a live object. A call without consent also wipes the
    /// slot, so a stale approved sample cannot be reused if consent returns.
    /// </summary>
    public string? ForEvent(bool consent, long nowMs)
    {
        if (!consent)
        {
            Volatile.Write(ref _latest, null);
            return null;
        }

        var sample = Volatile.Read(ref _latest);
        // Freshness is inclusive. With AtMs 1000, a call at 31000 (difference 30000) returns the
        // JSON, but a call at 31001 returns null. If the clock reads earlier than AtMs, the sample
        // is also refused.
        if (sample == null || nowMs < sample.AtMs || nowMs - sample.AtMs > 30_000)
            return null;
        return sample.Json;
    }

    /// <summary>
    /// Every output key is always present. A missing or wrongly typed input leaves its key as JSON
    /// null, or as "unknown" for text fields, so consumers see a stable shape.
    /// </summary>
    public static JsonObject Project(JsonObject snapshot)
    {
        // The "as JsonObject" casts turn an absent section, or a section that is not an object,
        // into null. The null-conditional lookups that follow then yield null instead of throwing.
        var video = snapshot["video"] as JsonObject;
        var audio = snapshot["audio"] as JsonObject;
        var lifecycle = snapshot["lifecycle"] as JsonObject;
        var outputs = snapshot["program_outputs"] as JsonObject;
        var encoder = outputs?["encoder"] as JsonObject;
        var recording = outputs?["recording"] as JsonObject;
        var recordingLifetimeTerminal =
            recording?["lifetime_terminal"] as JsonObject;
        var live = outputs?["live"] as JsonObject;
        var liveLifetimeTerminal = live?["lifetime_terminal"] as JsonObject;
        var replay = outputs?["replay"] as JsonObject;
        var replayLifetimeTerminal =
            replay?["lifetime_terminal"] as JsonObject;
        var camera = outputs?["virtual_camera"] as JsonObject;
        var cameraLifetimeTerminal =
            camera?["lifetime_terminal"] as JsonObject;
        var faults = outputs?["faults"] as JsonObject;
        // Each output uses its own allow-list here. Replay's lifetime list omits "none", so a
        // replay terminal state of "none" drops the whole lifetime record.
        var recordingTerminal = LifetimeTerminal(
            recordingLifetimeTerminal,
            ProgramRecordingTerminalStates);
        var liveTerminal = LifetimeTerminal(
            liveLifetimeTerminal,
            ProgramRunningTerminalStates);
        var replayTerminal = LifetimeTerminal(
            replayLifetimeTerminal,
            ProgramReplayLifetimeTerminalStates);
        var cameraTerminal = LifetimeTerminal(
            cameraLifetimeTerminal,
            ProgramRunningTerminalStates);

        // Text gives null for anything that is not a JSON string, which feeds the fallbacks below.
        // For example, a numeric build_sha becomes "unknown".
        var buildSha = Text(snapshot["build_sha"]);
        var backend = Text(snapshot["backend"]);
        var snapshotAt = Text(snapshot["snapshot_at"]);

        return new JsonObject
        {
            // Only always-safe scalar fields are copied. New snapshot fields
            // added elsewhere never become diagnostics by adjacency.
            ["schema_version"] = "1",
            ["build_sha"] = buildSha != null && Regex.IsMatch(
                buildSha, "\\A[0-9a-fA-F]{7,40}\\z") ? buildSha : "unknown",
            ["snapshot_at"] = DateTimeOffset.TryParse(
                snapshotAt, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var at)
                ? at.ToUniversalTime().ToString("O")
                : null,
            ["backend"] = backend is "None" or "MFSourceReader"
                       or "MediaCapture" or "NativeCore" or "PhoneSource"
                ? backend : "unknown",
            ["capture_generation"] = Number(snapshot["capture_generation"]),
            ["video_frames_delta"] = Number(video?["frames_delta"]),
            ["video_window_ms"] = Number(video?["window_ms"]),
            ["video_last_frame_age_ms"] = Number(video?["last_frame_age_ms"]),
            ["audio_generation"] = Number(audio?["generation"]),
            ["audio_input_callbacks_delta"] = Number(audio?["input_callbacks_delta"]),
            ["audio_input_window_ms"] = Number(audio?["input_window_ms"]),
            ["app_muted"] = Boolean(audio?["app_muted"]),
            ["recording"] = Boolean(lifecycle?["recording"]),
            // Output states are copied only when they are one of the fixed
            // allowed values, so these fields cannot carry paths, URLs or keys.
            ["program_session_generation"] =
                Number(outputs?["session_generation"]),
            ["program_session_identity_stable"] =
                Boolean(outputs?["session_identity_stable"]),
            ["program_session_state"] = FixedText(
                outputs?["session_state"], ProgramSessionStates),
            ["program_ownership_state"] = FixedText(
                outputs?["ownership_state"], ProgramOwnershipStates),
            ["program_accepting_encoded_packets"] =
                Boolean(outputs?["accepting_encoded_packets"]),
            ["program_encoder_state"] =
                FixedText(encoder?["state"], ProgramEncoderStates),
            ["program_encoder_poisoned"] =
                Boolean(encoder?["poisoned"]),
            ["program_recording_state"] = FixedText(
                recording?["state"], ProgramRecordingStates),
            ["program_recording_last_terminal_state"] = FixedText(
                recording?["last_terminal_state"],
                ProgramRecordingTerminalStates),
            ["program_recording_lifetime_terminal_state"] =
                recordingTerminal.State,
            ["program_recording_lifetime_terminal_generation"] =
                recordingTerminal.Generation,
            ["program_recording_lifetime_terminal_sequence"] =
                recordingTerminal.Sequence,
            ["program_recording_lifetime_owner_held"] =
                Boolean(recording?["lifetime_owner_held"]),
            ["program_live_state"] = FixedText(
                live?["state"], ProgramLiveStates),
            ["program_live_last_terminal_state"] = FixedText(
                live?["last_terminal_state"], ProgramRunningTerminalStates),
            ["program_live_lifetime_terminal_state"] =
                liveTerminal.State,
            ["program_live_lifetime_terminal_generation"] =
                liveTerminal.Generation,
            ["program_live_lifetime_terminal_sequence"] =
                liveTerminal.Sequence,
            ["program_live_packets_dropped"] =
                Number(live?["packets_dropped"]),
            ["program_replay_state"] = FixedText(
                replay?["state"], ProgramReplayStates),
            ["program_replay_last_terminal_state"] = FixedText(
                replay?["last_terminal_state"],
                ProgramReplayTerminalStates),
            ["program_replay_lifetime_terminal_state"] =
                replayTerminal.State,
            ["program_replay_lifetime_terminal_generation"] =
                replayTerminal.Generation,
            ["program_replay_lifetime_terminal_sequence"] =
                replayTerminal.Sequence,
            ["program_replay_lifetime_owner_held"] =
                Boolean(replay?["lifetime_owner_held"]),
            ["program_virtual_camera_state"] = FixedText(
                camera?["state"], ProgramCameraStates),
            ["program_virtual_camera_last_terminal_state"] = FixedText(
                camera?["last_terminal_state"],
                ProgramRunningTerminalStates),
            ["program_virtual_camera_lifetime_terminal_state"] =
                cameraTerminal.State,
            ["program_virtual_camera_lifetime_terminal_generation"] =
                cameraTerminal.Generation,
            ["program_virtual_camera_lifetime_terminal_sequence"] =
                cameraTerminal.Sequence,
            ["program_monitor_poisoned"] =
                Boolean(faults?["monitor_poisoned"]),
        };
    }

    /// <summary>
    /// Accepts only JSON string values. Numbers, booleans, objects and arrays all give null rather
    /// than being converted to text.
    /// </summary>
    private static string? Text(JsonNode? node) =>
        node is JsonValue value &&
        value.TryGetValue<string>(out var text)
            ? text : null;

    /// <summary>
    /// Gives null when the value is absent or is not a JSON boolean, so a string such as "true" is
    /// not accepted.
    /// </summary>
    private static bool? Boolean(JsonNode? node) =>
        node is JsonValue value &&
        value.TryGetValue<bool>(out var flag)
            ? flag : null;

    /// <summary>
    /// The default string comparer is ordinal and case-sensitive, so "Running" is not accepted
    /// where "running" is listed.
    /// </summary>
    private static HashSet<string> ProgramSessionStates { get; } = new()
    {
        "absent", "requested", "starting", "running", "finalizing", "faulted"
    };

    private static HashSet<string> ProgramOwnershipStates { get; } = new()
    {
        "none", "preview", "encoded", "virtual_camera",
        "encoded_and_virtual_camera", "retiring"
    };

    private static HashSet<string> ProgramEncoderStates { get; } = new()
    {
        "stopped", "starting", "running", "retiring", "faulted"
    };

    private static HashSet<string> ProgramRecordingStates { get; } = new()
    {
        "stopped", "reserved", "starting", "running", "finalizing",
        "saved", "faulted"
    };

    private static HashSet<string> ProgramLiveStates { get; } = new()
    {
        "stopped", "reserved", "transitioning", "connecting", "starting",
        "running", "reconnecting", "finalizing", "faulted"
    };

    private static HashSet<string> ProgramReplayStates { get; } = new()
    {
        "stopped", "buffering", "ready", "exporting", "finalizing", "faulted"
    };

    private static HashSet<string> ProgramReplayTerminalStates { get; } = new()
    {
        "none", "saved", "faulted"
    };

    private static HashSet<string> ProgramReplayLifetimeTerminalStates { get; } =
        new() { "saved", "faulted" };

    private static HashSet<string> ProgramCameraStates { get; } = new()
    {
        "unsupported", "stopped", "reserved", "starting", "running",
        "finalizing", "faulted"
    };

    private static HashSet<string> ProgramRecordingTerminalStates { get; } = new()
    {
        "stopped", "saved", "faulted"
    };

    private static HashSet<string> ProgramRunningTerminalStates { get; } = new()
    {
        "stopped", "faulted"
    };

    /// <summary>
    /// Used for current-state fields, where a missing or unlisted value becomes "unknown" rather
    /// than null.
    /// </summary>
    private static string FixedText(
        JsonNode? node, HashSet<string> allowed)
        => Text(node) is { } text && allowed.Contains(text)
            ? text : "unknown";

    /// <summary>
    /// Returns null instead of "unknown", so LifetimeTerminal can tell that no valid state was
    /// present and drop the whole record.
    /// </summary>
    private static string? FixedTextOrNull(
        JsonNode? node, HashSet<string> allowed)
        => Text(node) is { } text && allowed.Contains(text) ? text : null;

    /// <summary>
    /// The default value has all three members null, which is how a rejected terminal record
    /// appears in the output.
    /// </summary>
    private readonly record struct ApprovedLifetimeTerminal(
        string? State, double? Generation, double? Sequence);

    /// <summary>
    /// Emits a terminal record only when all three parts are valid, so a state is never reported
    /// without its generation and sequence.
    /// </summary>
    private static ApprovedLifetimeTerminal LifetimeTerminal(
        JsonObject? terminal, HashSet<string> allowed)
    {
        var state = FixedTextOrNull(terminal?["state"], allowed);
        var generation = Number(terminal?["session_generation"]);
        var sequence = Number(terminal?["sequence"]);
        // "is not > 0" also matches null. For example, state "saved" with generation 3 and
        // sequence 0 gives default, so all three output fields are null.
        return state == null || generation is not > 0 || sequence is not > 0
            ? default
            : new ApprovedLifetimeTerminal(state, generation, sequence);
    }

    /// <summary>
    /// Accepts only finite, non-negative numbers. For example, -1, a number stored as a string, and
    /// non-finite values all give null.
    /// </summary>
    private static double? Number(JsonNode? node)
    {
        if (node is not JsonValue value) return null;
        if (value.TryGetValue<double>(out var number))
            return double.IsFinite(number) && number >= 0 ? number : null;
        // This is a fallback for a value that is a JSON number but cannot be read directly as a
        // double. Its JSON text is parsed with the invariant culture, and the same range check is
        // applied.
        if (value.GetValueKind() == JsonValueKind.Number &&
            double.TryParse(value.ToJsonString(), NumberStyles.Float,
                CultureInfo.InvariantCulture, out number))
            return double.IsFinite(number) && number >= 0
                ? number : null;
        return null;
    }

    /// <summary>
    /// Pairs the serialized projection with the caller's timestamp. ForEvent uses AtMs for the
    /// 30-second freshness check.
    /// </summary>
    private sealed record Sample(string Json, long AtMs);
}
