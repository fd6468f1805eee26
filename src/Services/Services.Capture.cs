/*
 * Wraps captured audio packets and input-level updates as event arguments. It also builds a
 * capture device's USB identity by starting from a policy-derived identity and adding data read
 * from the local machine's device Enum registry tree: the container id, the composite parent
 * instance and a location-based topology path. Registry reads only add to the identity. If the
 * instance id is blank or any read throws, the policy identity is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using SelvoNor.CoreLogic;
using SelvoNor.Models;

namespace SelvoNor.Services;

public sealed class AudioLevelChangedEventArgs(float level) : EventArgs
{
    public float Level { get; } = level;
}

public sealed class AudioCapturedEventArgs : EventArgs
{
    /// <summary>
    /// Example: 3840 bytes at 48000 Hz, 16-bit stereo is 3840 / (2 * 2) = 960 frames, which is 0.02
    /// s, so 0.02 * Stopwatch.Frequency ticks are subtracted. Below 8 bits per sample, the integer
    /// division would give a zero frame size, so the guard skips the subtraction.
    /// </summary>
    public AudioCapturedEventArgs(
        byte[] buffer,
        int bytesRecorded,
        int sampleRate,
        int bitsPerSample,
        int channels,
        long callbackTimestamp = 0,
        bool ieeeFloat = false)
    {
        Buffer = buffer;
        BytesRecorded = bytesRecorded;
        SampleRate = sampleRate;
        BitsPerSample = bitsPerSample;
        Channels = channels;
        IsIeeeFloat = ieeeFloat;

        // Capture boundary: the moment this packet's first sample occurred,
        // in Stopwatch ticks. The packet's duration is subtracted from the
        // callback timestamp. A 0 callbackTimestamp leaves the timing unknown.
        CaptureTimestamp = callbackTimestamp <= 0
            ? 0
            : callbackTimestamp
              - (sampleRate > 0 && bitsPerSample >= 8 && channels > 0
                  ? (long)((double)bytesRecorded / (double)(bitsPerSample / 8 * channels)
                           / sampleRate
                           * System.Diagnostics.Stopwatch.Frequency)
                  : 0);
    }

    public byte[] Buffer { get; }
    public int BytesRecorded { get; }
    public int SampleRate { get; }
    public int BitsPerSample { get; }
    public int Channels { get; }
    public bool IsIeeeFloat { get; }
    public long CaptureTimestamp { get; }
}

internal static class CaptureDeviceIdentityResolver
{
    /// <summary>
    /// The path is relative to HKEY_LOCAL_MACHINE, and the trailing backslash lets an instance id
    /// be appended directly.
    /// </summary>
    private const string EnumRoot = @"SYSTEM\CurrentControlSet\Enum\";

    internal static CaptureUsbIdentity Resolve(CaptureDevice device)
    {
        // Any non-blank instance id leads to registry lookups. Without an instance id there is
        // nothing to look up, so the identity is returned early.
        ArgumentNullException.ThrowIfNull(device);

        CaptureUsbIdentity identity = CaptureDeviceIdentityPolicy.Resolve(
            device.DevicePath, device.WinRTDeviceId, device.Id);
        if (string.IsNullOrWhiteSpace(identity.InstanceId))
            return identity;

        try
        {
            using RegistryKey? endpoint = Registry.LocalMachine.OpenSubKey(
                EnumRoot + identity.InstanceId);
            // A missing endpoint key leaves both values null rather than throwing, and the parent
            // lookup still runs.
            string? containerId = endpoint?.GetValue("ContainerID")?.ToString();
            string? location = endpoint?.GetValue("LocationInformation")?.ToString();
            (string? parentInstanceId, string? parentLocation) =
                ResolveCompositeParent(identity.InstanceId);
            string? topologyPath = BuildTopology(location, parentLocation);
            return identity with
            {
                ContainerId = containerId,
                ParentInstanceId = parentInstanceId,
                TopologyPath = topologyPath,
            };
        }
        catch
        {
            // Live topology strengthens continuity. It is not a prerequisite
            // for capture and must never reject an otherwise valid endpoint.
            return identity;
        }
    }

    /// <summary>
    /// Builds a single-line diagnostic string in which every missing field prints as "unavailable"
    /// instead of an empty value.
    /// </summary>
    internal static string Describe(CaptureUsbIdentity identity)
    {
        return $"vidpid={identity.VidPid} " +
               $"mi={identity.InterfaceNumber ?? "unavailable"} " +
               $"instance='{identity.InstanceId ?? "unavailable"}' " +
               $"container='{identity.ContainerId ?? "unavailable"}' " +
               $"parent='{identity.ParentInstanceId ?? "unavailable"}' " +
               $"topology='{identity.TopologyPath ?? "unavailable"}'";
    }

    /// <summary>
    /// Example: "USB\VID_1234&amp;PID_5678&amp;MI_00\7&amp;abc&amp;0&amp;0000" gives enumerator
    /// "VID_1234&amp;PID_5678" and suffix "7&amp;abc&amp;0&amp;0000". The suffix is cut at its last
    /// '&amp;', giving parent prefix "7&amp;abc&amp;0".
    /// </summary>
    private static (string? ParentInstanceId, string? ParentLocation) ResolveCompositeParent(
        string interfaceInstanceId)
    {
        Match match = Regex.Match(
            interfaceInstanceId,
            @"^USB\\(VID_[0-9A-F]{4}&PID_[0-9A-F]{4})(?:&MI_[0-9A-F]{2})?\\(.+)$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (!match.Success)
            return (null, null);

        string enumerator = match.Groups[1].Value.ToUpperInvariant();
        string suffix = match.Groups[2].Value;
        int separator = suffix.LastIndexOf('&');
        // With no '&', or only a leading one, no parent prefix can be taken.
        if (separator <= 0)
            return (null, null);

        string parentPrefix = suffix[..separator];
        using RegistryKey? usbKey = Registry.LocalMachine.OpenSubKey(
            $@"{EnumRoot}USB\{enumerator}");
        if (usbKey is null)
            return (null, null);

        List<(string Instance, string? Location)> candidates = [];
        // Each sibling device under the same VID/PID key whose ParentIdPrefix matches, ignoring
        // case, is a candidate for the composite parent.
        foreach (string serial in usbKey.GetSubKeyNames())
        {
            using RegistryKey? deviceKey = usbKey.OpenSubKey(serial);
            if (!string.Equals(
                    deviceKey?.GetValue("ParentIdPrefix")?.ToString(),
                    parentPrefix,
                    StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            candidates.Add((
                $@"USB\{enumerator}\{serial}",
                deviceKey?.GetValue("LocationInformation")?.ToString()));
        }

        // A parent is reported only when exactly one device matches. Zero or several matches are
        // treated as unknown.
        return candidates.Count == 1
            ? candidates[0]
            : (null, null);
    }

    private static string? BuildTopology(string? interfaceLocation, string? parentLocation)
    {
        // Blank locations are dropped, so the result is "interface=…", "parent=…", both joined by
        // ';', or null when neither location is known.
        string[] parts = new[]
            {
                string.IsNullOrWhiteSpace(interfaceLocation)
                    ? null
                    : $"interface={interfaceLocation.Trim()}",
                string.IsNullOrWhiteSpace(parentLocation)
                    ? null
                    : $"parent={parentLocation.Trim()}"
            }
            .Where(part => part is not null)
            .ToArray()!;

        return parts.Length == 0
            ? null
            : string.Join(";", parts);
    }
}
