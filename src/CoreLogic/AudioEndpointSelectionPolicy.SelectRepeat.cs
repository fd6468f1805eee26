/*
 * Picks one active audio capture endpoint to pair with a video capture device, or reports why none
 * can be picked. If the video identity is unresolved, a legacy device name is used. If it is
 * resolved, endpoints marked "Not To Use" are dropped first. Container ID matching is then tried,
 * with extra narrowing for two VID/PID pairs. Otherwise VID and PID tokens are matched in endpoint
 * property values, narrowed by USB instance stem when several match. Each outcome carries a reason
 * string naming the rule that decided it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Selects the exact active WASAPI capture endpoint for a resolved video device.
/// The reason distinguishes "no exact match" from "ambiguous exact match";
/// callers must reject unusable selections.
/// </summary>
public readonly record struct AudioEndpointSelection(
    string? EndpointId,
    string? FriendlyName,
    string Reason)
{
    /// <summary>
    /// Only the endpoint ID decides usability, so a selection with a friendly name but a blank ID
    /// is unusable. The legacy path given a blank name is one such case.
    /// </summary>
    public bool IsUsable => !string.IsNullOrWhiteSpace(EndpointId);
}

public static class AudioEndpointSelectionPolicy
{
    public static AudioEndpointSelection Select(
        CaptureUsbIdentity videoIdentity,
        IReadOnlyList<AudioEndpointCandidate> activeCaptureEndpoints,
        string? legacyDeviceName)
    {
        // Without a resolved identity, the legacy name serves as both ID and friendly name, so a
        // null or blank name yields an unusable selection.
        if (!videoIdentity.IsResolved)
        {
            return new AudioEndpointSelection(
                legacyDeviceName,
                legacyDeviceName,
                "legacy_v1_device_name");
        }

        // Forbidden endpoints are removed before every later match, and they are not counted in
        // the active total shown in the final no-match reason.
        var activeEndpoints = activeCaptureEndpoints
            .Where(endpoint => !IsExplicitlyForbidden(endpoint))
            .ToArray();

        // When the video side has no container ID, container matching is skipped entirely and only
        // VID/PID matching runs.
        if (!string.IsNullOrWhiteSpace(videoIdentity.ContainerId))
        {
            // Braces and outer whitespace are stripped and case is ignored, so "{ab-12}" and
            // "AB-12" match. Endpoints with a blank container ID normalize to null and never match
            // here.
            var containerMatches = activeEndpoints
                .Where(endpoint => string.Equals(
                    NormalizeContainerId(endpoint.ContainerId),
                    NormalizeContainerId(videoIdentity.ContainerId),
                    StringComparison.OrdinalIgnoreCase))
                .ToArray();

            // For this VID/PID pair the container path is final. The result is either the single
            // MI_02 HDMI endpoint among the container matches or an unusable selection, and
            // VID/PID matching is never reached, even with zero container matches.
            if (videoIdentity.VendorId == 0x07CA && videoIdentity.ProductId == 0x1553)
            {
                var staticHdmiEndpoint = containerMatches
                    .Where(IsAverMediaGc553ProHdmiAudio)
                    .ToArray();
                if (staticHdmiEndpoint.Length == 1)
                {
                    return new AudioEndpointSelection(
                        staticHdmiEndpoint[0].Id,
                        staticHdmiEndpoint[0].FriendlyName,
                        "exact_07ca1553_container_mi02_hdmi");
                }

                return new AudioEndpointSelection(
                    null,
                    null,
                    staticHdmiEndpoint.Length > 1
                        ? $"ambiguous_07ca1553_hdmi_mi02:{staticHdmiEndpoint.Length}"
                        : $"no_07ca1553_hdmi_mi02_evidence:container={containerMatches.Length}");
            }

            if (containerMatches.Length == 1)
            {
                return new AudioEndpointSelection(
                    containerMatches[0].Id,
                    containerMatches[0].FriendlyName,
                    "exact_container_id");
            }

            // Several container matches end here as ambiguous unless the 048D:9339 narrowing finds
            // exactly one program-audio endpoint. Zero container matches instead fall through to
            // VID/PID matching.
            if (containerMatches.Length > 1)
            {
                if (videoIdentity.VendorId == 0x048D && videoIdentity.ProductId == 0x9339)
                {
                    var programAudio = containerMatches
                        .Where(IsIteUsb9339ProgramAudio)
                        .ToArray();
                    if (programAudio.Length == 1)
                    {
                        return new AudioEndpointSelection(
                            programAudio[0].Id,
                            programAudio[0].FriendlyName,
                            "exact_048d9339_program_audio_mi02");
                    }
                }

                return new AudioEndpointSelection(
                    null,
                    null,
                    $"ambiguous_exact_container:{containerMatches.Length}");
            }
        }

        // X4 pads to four uppercase hex digits, so vendor 0x48D becomes "VID_048D". Both tokens
        // must appear in the same property value for an endpoint to match.
        var vidToken = $"VID_{videoIdentity.VendorId:X4}";
        var pidToken = $"PID_{videoIdentity.ProductId:X4}";
        var vidPidMatches = activeEndpoints
            .Where(endpoint => endpoint.PropertyValues.Any(value =>
                value.Contains(vidToken, StringComparison.OrdinalIgnoreCase)
                && value.Contains(pidToken, StringComparison.OrdinalIgnoreCase)))
            .ToArray();

        // The instance stem only narrows when several endpoints share the VID/PID. If it leaves
        // zero or several, the result is the ambiguous VID/PID reason below.
        if (vidPidMatches.Length > 1 && !string.IsNullOrWhiteSpace(videoIdentity.UsbInstanceStem))
        {
            var instanceMatches = vidPidMatches
                .Where(endpoint => string.Equals(
                    endpoint.UsbInstanceStem,
                    videoIdentity.UsbInstanceStem,
                    StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (instanceMatches.Length == 1)
            {
                return new AudioEndpointSelection(
                    instanceMatches[0].Id,
                    instanceMatches[0].FriendlyName,
                    "exact_vid_pid_usb_instance");
            }
        }

        if (vidPidMatches.Length == 1)
        {
            return new AudioEndpointSelection(
                vidPidMatches[0].Id,
                vidPidMatches[0].FriendlyName,
                "exact_vid_pid_property");
        }

        return vidPidMatches.Length > 1
            ? new AudioEndpointSelection(null, null, $"ambiguous_exact_vid_pid:{vidPidMatches.Length}")
            : new AudioEndpointSelection(null, null, $"no_exact_uac_match:active={activeEndpoints.Length}");
    }

    /// <summary>
    /// Blank input maps to null. Otherwise outer whitespace and any leading or trailing braces are
    /// removed, and inner characters and case are left as they are.
    /// </summary>
    private static string? NormalizeContainerId(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? null
            : value.Trim().Trim('{', '}');
    }

    /// <summary>
    /// Requires a property value naming interface MI_02 of 048D:9339 and a friendly name containing
    /// none of "line in", "microphone" or "mic". A null name counts as empty and passes the name
    /// check.
    /// </summary>
    private static bool IsIteUsb9339ProgramAudio(AudioEndpointCandidate endpoint)
    {
        var hardwareMatch = endpoint.PropertyValues.Any(value =>
            value.Contains("VID_048D&PID_9339&MI_02", StringComparison.OrdinalIgnoreCase));
        if (!hardwareMatch)
        {
            return false;
        }

        var friendlyName = endpoint.FriendlyName ?? string.Empty;
        return !friendlyName.Contains("line in", StringComparison.OrdinalIgnoreCase)
            && !friendlyName.Contains("microphone", StringComparison.OrdinalIgnoreCase)
            && !friendlyName.Contains("mic", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True only when a property value names interface MI_02 of 07CA:1553 and the friendly name
    /// contains "HDMI", ignoring case.
    /// </summary>
    private static bool IsAverMediaGc553ProHdmiAudio(AudioEndpointCandidate endpoint)
    {
        var hardwareMatch = endpoint.PropertyValues.Any(value =>
            value.Contains("VID_07CA&PID_1553&MI_02", StringComparison.OrdinalIgnoreCase));
        var isHdmiSemanticCapability = endpoint.FriendlyName.Contains(
            "HDMI",
            StringComparison.OrdinalIgnoreCase);

        return hardwareMatch && isHdmiSemanticCapability;
    }

    /// <summary>
    /// An endpoint is dropped when "Not To Use" appears, in any case, in its friendly name or in
    /// any of its property values.
    /// </summary>
    private static bool IsExplicitlyForbidden(AudioEndpointCandidate endpoint)
    {
        return endpoint.FriendlyName.Contains("Not To Use", StringComparison.OrdinalIgnoreCase)
            || endpoint.PropertyValues.Any(value => value.Contains("Not To Use", StringComparison.OrdinalIgnoreCase));
    }
}
