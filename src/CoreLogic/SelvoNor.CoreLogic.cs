/*
 * Builds a versioned JSON diagnostic snapshot of studio output state from a flat input record. The
 * Inactive and Unstable factories fill that record with fixed placeholder values and hand it to
 * Project. Project nests the values into encoder, recording, live, replay, virtual camera and
 * fault sections. Every state string is checked against an allow-list, and counters that are
 * negative or non-finite become null, so the JSON carries only known vocabulary. Lifetime terminal
 * markers come from a separate snapshot and appear only when their generation and sequence are
 * both positive.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Static projector from diagnostic input to JSON; it keeps no mutable state, since each allow-list
/// below is only read.
/// </summary>
public static class StudioOutputDiagnosticContract {
    /// <summary>
    /// Allowed session states; anything else, including "unknown", is emitted as "unknown" by
    /// Fixed.
    /// </summary>
    private static readonly HashSet<string> SessionStates = [
        "absent", "requested", "starting", "running", "finalizing", "faulted"];
    private static readonly HashSet<string> OwnershipStates = [
        "none", "preview", "encoded", "virtual_camera", "encoded_and_virtual_camera", "retiring"];
    private static readonly HashSet<string> EncoderStates = [
        "stopped", "starting", "running", "retiring", "faulted"];
    private static readonly HashSet<string> RecordingStates = [
        "stopped", "reserved", "starting", "running", "finalizing", "saved", "faulted"];
    /// <summary>
    /// States the recording last_terminal_state and lifetime marker may report; an in-flight value
    /// such as "running" becomes "unknown" or no marker.
    /// </summary>
    private static readonly HashSet<string> RecordingTerminalStates = ["stopped", "saved", "faulted"];
    private static readonly HashSet<string> LiveStates = [
        "stopped", "reserved", "transitioning", "connecting", "starting", "running",
        "reconnecting", "finalizing", "faulted"];
    /// <summary>
    /// Live and virtual camera streams can only end stopped or faulted, never saved.
    /// </summary>
    private static readonly HashSet<string> LiveTerminalStates = ["stopped", "faulted"];
    private static readonly HashSet<string> ReplayStates = [
        "stopped", "buffering", "ready", "exporting", "finalizing", "faulted"];
    /// <summary>
    /// Includes "none" so last_terminal_state can say replay never finished; Inactive and Unstable
    /// both pass "none".
    /// </summary>
    private static readonly HashSet<string> ReplayTerminalStates = ["none", "saved", "faulted"];
    /// <summary>
    /// Lacks "stopped", so a Stopped replay lifetime marker is dropped to null by LifetimeTerminal
    /// rather than shown.
    /// </summary>
    private static readonly HashSet<string> ReplayLifetimeTerminalStates = ["saved", "faulted"];
    private static readonly HashSet<string> VirtualCameraStates = [
        "unsupported", "stopped", "reserved", "starting", "running", "finalizing", "faulted"];
    private static readonly HashSet<string> VirtualCameraTerminalStates = ["stopped", "faulted"];
    /// <summary>
    /// Codes accepted for packet_code and audio_code; any other code is reported as null, not
    /// "unknown".
    /// </summary>
    private static readonly HashSet<string> FaultCodes = [
        "audio_offer_failed", "independent_audio_admission_changed",
        "independent_audio_failed", "invalid_audio_alignment",
        "monitor_unavailable", "output_admission_changed",
        "packet_failed", "unsupported_audio_format"
    ];

    /// <summary>
    /// Public entry that uses a default lifetime snapshot, so callers outside the assembly cannot
    /// supply terminal markers.
    /// </summary>
    public static JsonObject Inactive(
        bool recordingLifetimeOwnerHeld = false,
        bool replayLifetimeOwnerHeld = false) =>
        Inactive(recordingLifetimeOwnerHeld, replayLifetimeOwnerHeld, default);

    /// <summary>
    /// Placeholder for no session: generation 0, identity stable, session "absent". If either owner
    /// flag is true, ownership becomes "retiring", and that output's state becomes "finalizing".
    /// For example, recording held and replay not gives ownership "retiring", recording
    /// "finalizing" and replay "stopped".
    /// </summary>
    internal static JsonObject Inactive(
        bool recordingLifetimeOwnerHeld,
        bool replayLifetimeOwnerHeld,
        StudioOutputLifetimeSnapshot lifetime) => Project(new StudioOutputDiagnosticInput(
        0, true, "absent", recordingLifetimeOwnerHeld || replayLifetimeOwnerHeld
            ? "retiring" : "none", false,
        "stopped", false, recordingLifetimeOwnerHeld ? "finalizing" : "stopped", "stopped",
        recordingLifetimeOwnerHeld, null, null, null, null,
        "stopped", "stopped", null, null, null, null, null,
        replayLifetimeOwnerHeld ? "finalizing" : "stopped", "none", null, null, null, replayLifetimeOwnerHeld,
        false, "stopped", "stopped", false, null, null), lifetime);

    /// <summary>
    /// Public entry for an unreadable session; like Inactive it projects with a default lifetime
    /// snapshot.
    /// </summary>
    public static JsonObject Unstable(
        long sessionGeneration,
        bool recordingLifetimeOwnerHeld,
        bool replayLifetimeOwnerHeld) =>
        Unstable(sessionGeneration, recordingLifetimeOwnerHeld, replayLifetimeOwnerHeld, default);

    /// <summary>
    /// Marks identity unstable and sets most states to "unknown". The last-terminal states stay
    /// "stopped" or "none" and the owner flags pass through. A negative sessionGeneration is
    /// projected as null.
    /// </summary>
    internal static JsonObject Unstable(
        long sessionGeneration,
        bool recordingLifetimeOwnerHeld,
        bool replayLifetimeOwnerHeld,
        StudioOutputLifetimeSnapshot lifetime) => Project(new StudioOutputDiagnosticInput(
        sessionGeneration, false, "unknown", "unknown", false,
        "unknown", false, "unknown", "stopped",
        recordingLifetimeOwnerHeld, null, null, null, null, "unknown", "stopped", null, null,
        null, null, null, "unknown", "none", null, null, null, replayLifetimeOwnerHeld,
        false, "unknown", "stopped", false, null, null), lifetime);

    /// <summary>
    /// Public projection without lifetime markers; each lifetime_terminal field is filled from the
    /// default snapshot.
    /// </summary>
    public static JsonObject Project(StudioOutputDiagnosticInput input) =>
        Project(input, default);

    /// <summary>
    /// Emits schema_version "2" and sample_mode as fixed strings. Every other field is routed
    /// through Fixed, FixedOrNull or NonNegative, except plain booleans and needs_keyframe, which
    /// is null when the input has no value.
    /// </summary>
    internal static JsonObject Project(
        StudioOutputDiagnosticInput input,
        StudioOutputLifetimeSnapshot lifetime) => new()
    {
        ["schema_version"] = "2",
        ["sample_mode"] = "nonblocking_best_effort",
        ["session_generation"] = NonNegative(input.SessionGeneration),
        ["session_identity_stable"] = input.SessionIdentityStable,
        ["session_state"] = Fixed(input.SessionState, SessionStates),
        ["ownership_state"] = Fixed(input.OwnershipState, OwnershipStates),
        ["accepting_encoded_packets"] = input.AcceptingEncodedPackets,
        ["encoder"] = new JsonObject
        {
            ["state"] = Fixed(input.EncoderState, EncoderStates),
            ["poisoned"] = input.EncoderPoisoned
        },
        ["recording"] = new JsonObject
        {
            ["state"] = Fixed(input.RecordingState, RecordingStates),
            ["last_terminal_state"] = Fixed(input.RecordingLastTerminalState, RecordingTerminalStates),
            ["lifetime_terminal"] = LifetimeTerminal(lifetime.Recording, RecordingTerminalStates),
            ["lifetime_owner_held"] = input.RecordingLifetimeOwnerHeld,
            ["video_packets"] = NonNegative(input.RecordedVideoPackets),
            ["audio_packets"] = NonNegative(input.RecordedAudioPackets),
            ["queue_packets"] = NonNegative(input.RecordQueuePackets),
            ["queue_bytes"] = NonNegative(input.RecordQueueBytes)
        },
        ["live"] = new JsonObject
        {
            ["state"] = Fixed(input.LiveState, LiveStates),
            ["last_terminal_state"] = Fixed(input.LiveLastTerminalState, LiveTerminalStates),
            ["lifetime_terminal"] = LifetimeTerminal(lifetime.Live, LiveTerminalStates),
            ["packets_sent"] = NonNegative(input.LivePacketsSent),
            ["packets_dropped"] = NonNegative(input.LivePacketsDropped),
            ["queue_packets"] = NonNegative(input.LiveQueuePackets),
            ["queue_bytes"] = NonNegative(input.LiveQueueBytes),
            ["needs_keyframe"] = input.LiveQueueNeedsKeyFrame is { } liveKeyFrame
                ? JsonValue.Create(liveKeyFrame)
                : null
        },
        ["replay"] = new JsonObject
        {
            ["state"] = Fixed(input.ReplayState, ReplayStates),
            ["last_terminal_state"] = Fixed(input.ReplayLastTerminalState, ReplayTerminalStates),
            ["lifetime_terminal"] = LifetimeTerminal(lifetime.Replay, ReplayLifetimeTerminalStates),
            ["packets"] = NonNegative(input.ReplayPackets),
            ["bytes"] = NonNegative(input.ReplayBytes),
            ["seconds"] = NonNegative(input.ReplaySeconds),
            ["lifetime_owner_held"] = input.ReplayLifetimeOwnerHeld,
            ["audio_highlights_enabled"] = input.ProgramHighlightsEnabled,
            ["program_highlights_enabled"] = input.ProgramHighlightsEnabled
        },
        ["virtual_camera"] = new JsonObject
        {
            ["state"] = Fixed(input.VirtualCameraState, VirtualCameraStates),
            ["last_terminal_state"] = Fixed(input.VirtualCameraLastTerminalState,
                VirtualCameraTerminalStates),
            ["lifetime_terminal"] = LifetimeTerminal(lifetime.VirtualCamera,
                VirtualCameraTerminalStates)
        },
        ["faults"] = new JsonObject
        {
            ["monitor_poisoned"] = input.MonitorPoisoned,
            ["packet_code"] = FixedOrNull(input.PacketFaultCode, FaultCodes),
            ["audio_code"] = FixedOrNull(input.AudioFaultCode, FaultCodes)
        }
    };

    /// <summary>
    /// Turns an optional terminal marker into a state, session_generation and sequence object. It
    /// returns null when the marker is missing or its state is not allowed for that output.
    /// </summary>
    private static JsonNode? LifetimeTerminal(
        StudioOutputLifetimeTerminal? terminal,
        HashSet<string> allowed)
    {
        // Both counters must be positive. A marker with generation 3 and sequence 0 is treated as
        // never written and yields null.
        if (terminal is not { SessionGeneration: > 0, Sequence: > 0 } marker) return null;
        // An enum value outside the three known ones maps to "unknown". That value is in no
        // allow-list, so it always results in null.
        var state = marker.State switch
        {
            StudioOutputTerminalState.Stopped => "stopped",
            StudioOutputTerminalState.Saved => "saved",
            StudioOutputTerminalState.Faulted => "faulted",
            _ => "unknown"
        };
        // For example, a Saved marker passed with the live set is rejected and returns null, while
        // a Faulted one passes.
        return allowed.Contains(state)
            ? new JsonObject
            {
                ["state"] = state,
                ["session_generation"] = marker.SessionGeneration,
                ["sequence"] = marker.Sequence
            }
            : null;
    }

    /// <summary>
    /// Normalizes a state string: null or any value outside the set yields "unknown", so the JSON
    /// never carries arbitrary text.
    /// </summary>
    private static string Fixed(string? value, HashSet<string> allowed) =>
        value is not null && allowed.Contains(value) ? value : "unknown";

    /// <summary>
    /// Like Fixed, but absence is reported as null, which lets fault fields distinguish "no fault"
    /// from a state.
    /// </summary>
    private static string? FixedOrNull(string? value, HashSet<string> allowed) =>
        value is not null && allowed.Contains(value) ? value : null;

    /// <summary>
    /// Counters below zero are reported as null rather than clamped; for example, -1 becomes null
    /// and 0 stays 0.
    /// </summary>
    private static JsonNode? NonNegative(long value) =>
        value < 0 ? null : JsonValue.Create(value);
    /// <summary>
    /// Null and negative values both collapse to JSON null.
    /// </summary>
    private static JsonNode? NonNegative(long? value) =>
        value is null or < 0 ? null : JsonValue.Create(value.Value);
    private static JsonNode? NonNegative(int? value) =>
        value is null or < 0 ? null : JsonValue.Create(value.Value);
    /// <summary>
    /// NaN and infinities become null along with negatives; 3.5 stays 3.5 and -0.1 becomes null.
    /// </summary>
    private static JsonNode? NonNegative(double? value) =>
        value is not { } number || !double.IsFinite(number) || number < 0
            ? null : JsonValue.Create(number);
    private static JsonNode? NonNegative(double value) =>
        !double.IsFinite(value) || value < 0 ? null : JsonValue.Create(value);
}

/// <summary>
/// Raw encoder timing inputs. The times are counts in 100-nanosecond units, alongside a generation,
/// a count of active items and the last result code.
/// </summary>
public readonly record struct StudioEncoderHealthEvidence(
    bool StatisticsAvailable,
    bool OutputRequested,
    long Now100ns,
    ulong Generation,
    long Started100ns,
    long LastVideoOutput100ns,
    long LastAudioOutput100ns,
    int Active,
    int LastResult);

/// <summary>
/// Derived encoder health: an overall state, whether video and audio flow were verified, and
/// optional ages in 100-nanosecond units.
/// </summary>
public readonly record struct StudioEncoderHealthSnapshot(
    StudioOutputHealthState State,
    bool VideoFlowVerified,
    bool AudioFlowVerified,
    long? VideoAge100ns,
    long? AudioAge100ns);
