/*
 * Chooses the audio capture endpoint that belongs to a given video capture device. The result is
 * either an endpoint id with its name, or a null id with a reason tag. Select works through a
 * fixed cascade. An unresolved video identity falls back to the legacy device name. Otherwise
 * endpoints marked "Not To Use" are dropped, then matched by container id with device-specific
 * filters, then by VID/PID text in property values with a USB instance tie-break. Every return
 * carries a reason string describing which rule produced it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Outcome of one selection; a null or blank EndpointId means nothing was chosen, and Reason names
/// the rule that stopped the match.
/// </summary>
public readonly record struct AudioEndpointSelection(
    string? EndpointId,
    string? FriendlyName,
    string Reason)
{
    /// <summary>
    /// Blank ids count as unusable too, so the legacy path with an empty or whitespace name yields
    /// an unusable result.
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
        if (!videoIdentity.IsResolved)
        {
            // With no resolved identity, the legacy name is returned as both id and name, and the
            // candidate list is never consulted.
            return new AudioEndpointSelection(
                legacyDeviceName,
                legacyDeviceName,
                "legacy_v1_device_name");
        }

        // Forbidden endpoints are removed before any rule runs, so no later rule can pick them,
        // and the counts in reason tags exclude them.
        var candidates = activeCaptureEndpoints
            .Where(endpoint => !IsExplicitlyForbidden(endpoint))
            .ToArray();

        if (!string.IsNullOrWhiteSpace(videoIdentity.ContainerId))
        {
            // Both sides are trimmed and stripped of braces, so " {abc} " matches "ABC". An
            // endpoint without a container id normalizes to null and never matches, because the
            // video container id is non-blank here.
            var containerMatches = candidates
                .Where(endpoint => string.Equals(
                    NormalizeContainerId(endpoint.ContainerId),
                    NormalizeContainerId(videoIdentity.ContainerId),
                    StringComparison.OrdinalIgnoreCase))
                .ToArray();
            // For 07CA/1553 the container step is final. It picks exactly one HDMI interface-02
            // match, or otherwise returns no endpoint without ever falling through to VID/PID
            // matching, even when no endpoint shares the container.
            if (videoIdentity.VendorId == 0x07CA && videoIdentity.ProductId == 0x1553)
            {
                var hdmiAudioMatches = containerMatches
                    .Where(IsAverMediaGc553ProHdmiAudio)
                    .ToArray();
                if (hdmiAudioMatches.Length == 1)
                    return new AudioEndpointSelection(
                        hdmiAudioMatches[0].Id,
                        hdmiAudioMatches[0].FriendlyName,
                        "exact_07ca1553_container_mi02_hdmi");

                return new AudioEndpointSelection(
                    null,
                    null,
                    hdmiAudioMatches.Length > 1
                        ? $"ambiguous_07ca1553_hdmi_mi02:{hdmiAudioMatches.Length}"
                        : $"no_07ca1553_hdmi_mi02_evidence:container={containerMatches.Length}");
            }

            // For other devices, zero container matches falls through to the VID/PID rule below,
            // while two or more stop the cascade.
            if (containerMatches.Length == 1)
                return new AudioEndpointSelection(
                    containerMatches[0].Id,
                    containerMatches[0].FriendlyName,
                    "exact_container_id");
            if (containerMatches.Length > 1)
            {
                // Only 048D/9339 gets a tie-break among several container matches; if it does not
                // isolate exactly one program-audio endpoint, the result stays ambiguous.
                if (videoIdentity.VendorId == 0x048D && videoIdentity.ProductId == 0x9339)
                {
                    var iteProgramMatches = containerMatches
                        .Where(IsIteUsb9339ProgramAudio)
                        .ToArray();
                    if (iteProgramMatches.Length == 1)
                        return new AudioEndpointSelection(
                            iteProgramMatches[0].Id,
                            iteProgramMatches[0].FriendlyName,
                            "exact_048d9339_program_audio_mi02");
                }
                return new AudioEndpointSelection(
                    null,
                    null,
                    $"ambiguous_exact_container:{containerMatches.Length}");
            }
        }

        // X4 pads to four uppercase hex digits, e.g. VendorId 0x48D gives "VID_048D". Both tokens
        // must appear in the same property value, compared case-insensitively.
        var vidToken = $"VID_{videoIdentity.VendorId:X4}";
        var pidToken = $"PID_{videoIdentity.ProductId:X4}";
        var exactIdentityMatches = candidates
            .Where(endpoint => endpoint.PropertyValues.Any(value =>
                value.Contains(vidToken, StringComparison.OrdinalIgnoreCase) &&
                value.Contains(pidToken, StringComparison.OrdinalIgnoreCase)))
            .ToArray();
        // The instance-stem tie-break runs only when several endpoints match; if it does not leave
        // exactly one, the ambiguous result below is returned.
        if (exactIdentityMatches.Length > 1 &&
            !string.IsNullOrWhiteSpace(videoIdentity.UsbInstanceStem))
        {
            var usbInstanceMatches = exactIdentityMatches
                .Where(endpoint => string.Equals(
                    endpoint.UsbInstanceStem,
                    videoIdentity.UsbInstanceStem,
                    StringComparison.OrdinalIgnoreCase))
                .ToArray();
            if (usbInstanceMatches.Length == 1)
                return new AudioEndpointSelection(
                    usbInstanceMatches[0].Id,
                    usbInstanceMatches[0].FriendlyName,
                    "exact_vid_pid_usb_instance");
        }

        if (exactIdentityMatches.Length == 1)
            return new AudioEndpointSelection(
                exactIdentityMatches[0].Id,
                exactIdentityMatches[0].FriendlyName,
                "exact_vid_pid_property");
        if (exactIdentityMatches.Length > 1)
            return new AudioEndpointSelection(
                null,
                null,
                $"ambiguous_exact_vid_pid:{exactIdentityMatches.Length}");

        // Reached when neither container nor VID/PID evidence matched; the count is of endpoints
        // left after forbidden filtering.
        return new AudioEndpointSelection(
            null,
            null,
            $"no_exact_uac_match:active={candidates.Length}");
    }

    private static string? NormalizeContainerId(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? null
            : value.Trim().Trim('{', '}');
    }

    /// <summary>
    /// Requires interface 02 of 048D/9339 in some property value and rejects names containing "line
    /// in" or "mic"; a null name is treated as empty and passes the name checks.
    /// </summary>
    private static bool IsIteUsb9339ProgramAudio(AudioEndpointCandidate endpoint)
    {
        var hasExactIte = endpoint.PropertyValues.Any(value =>
            value.Contains("VID_048D&PID_9339&MI_02", StringComparison.OrdinalIgnoreCase));
        if (!hasExactIte)
            return false;

        var name = endpoint.FriendlyName ?? string.Empty;
        return !name.Contains("line in", StringComparison.OrdinalIgnoreCase) &&
               !name.Contains("microphone", StringComparison.OrdinalIgnoreCase) &&
               !name.Contains("mic", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Both conditions must hold: a property value naming interface 02 of 07CA/1553, and "HDMI"
    /// anywhere in the friendly name.
    /// </summary>
    private static bool IsAverMediaGc553ProHdmiAudio(AudioEndpointCandidate endpoint)
    {
        var hasGc553Pro = endpoint.PropertyValues.Any(value =>
            value.Contains("VID_07CA&PID_1553&MI_02", StringComparison.OrdinalIgnoreCase));
        var isHdmiAudio = endpoint.FriendlyName
            .Contains("HDMI", StringComparison.OrdinalIgnoreCase);
        return hasGc553Pro && isHdmiAudio;
    }

    /// <summary>
    /// The marker may appear in the friendly name or in any property value, in any letter case.
    /// </summary>
    private static bool IsExplicitlyForbidden(AudioEndpointCandidate endpoint)
    {
        return endpoint.FriendlyName.Contains(
                   "Not To Use",
                   StringComparison.OrdinalIgnoreCase) ||
               endpoint.PropertyValues.Any(value => value.Contains(
                   "Not To Use",
                   StringComparison.OrdinalIgnoreCase));
    }
}
