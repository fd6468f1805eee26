/*
 * Holds which exact capture device is active, together with a generation number that grows on
 * every begin or disconnect. Asynchronous work can tag itself with a (generation, key) pair and
 * later ask IsCurrent whether its session is still the live one. BeginSession and Disconnect swap
 * the key and bump the generation under one lock, run the caller's reset callback after releasing
 * it, and return a DeviceSessionTransition. BuildExactDeviceKey turns a resolved USB identity into
 * a stable string, or null when a required part is missing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Result of starting or ending a device session.
/// </summary>
public readonly record struct DeviceSessionTransition(
    long Generation,
    string? PreviousDeviceKey,
    string? DeviceKey,
    bool DeviceChanged);

/// <summary>
/// Tracks the current capture device and a generation counter that advances on every session change.
/// </summary>
public sealed class DeviceSessionStateCoordinator
{
    /// <summary>
    /// Starts at 0 and is only incremented, so work tagged with an older value fails IsCurrent.
    /// </summary>
    private long _generation;
    /// <summary>
    /// Null before the first session, after Disconnect, and after a begin with an identity that
    /// yields no key.
    /// </summary>
    private string? _currentDeviceKey;
    private readonly object _gate = new();

    public long CurrentGeneration
    {
        get
        {
            lock (_gate)
            {
                return _generation;
            }
        }
    }

    public string? CurrentDeviceKey
    {
        get
        {
            lock (_gate)
            {
                return _currentDeviceKey;
            }
        }
    }

    public DeviceSessionTransition BeginSession(CaptureUsbIdentity identity, Action resetTransientEvidence)
    {
        ArgumentNullException.ThrowIfNull(resetTransientEvidence);
        string? deviceKey = BuildExactDeviceKey(identity);
        DeviceSessionTransition transition;
        lock (_gate)
        {
            string? previousDeviceKey = _currentDeviceKey;
            _currentDeviceKey = deviceKey;
            // Bumped even when the same device begins again, so reconnecting invalidates in-flight
            // work from the prior session.
            _generation++;
            // DeviceChanged is true whenever either key is null. Only two equal non-null keys
            // count as unchanged.
            transition = new DeviceSessionTransition(
                _generation,
                previousDeviceKey,
                deviceKey,
                previousDeviceKey is null || deviceKey is null || !string.Equals(previousDeviceKey, deviceKey, StringComparison.Ordinal));
        }

        // Invoked after the lock is released, so the callback never runs while holding _gate and
        // already sees the new generation.
        resetTransientEvidence();
        return transition;
    }

    public DeviceSessionTransition Disconnect(Action resetTransientEvidence)
    {
        ArgumentNullException.ThrowIfNull(resetTransientEvidence);
        DeviceSessionTransition transition;
        lock (_gate)
        {
            string? previousDeviceKey = _currentDeviceKey;
            _currentDeviceKey = null;
            _generation++;
            // DeviceChanged is reported true even if no device was active.
            transition = new DeviceSessionTransition(_generation, previousDeviceKey, null, true);
        }

        resetTransientEvidence();
        return transition;
    }

    public bool IsCurrent(long generation, string? deviceKey)
    {
        lock (_gate)
        {
            // Both parts must match, so generation 3 against current generation 5 is stale even
            // for the same device.
            return generation == _generation && string.Equals(deviceKey, _currentDeviceKey, StringComparison.Ordinal);
        }
    }

    public static string? BuildExactDeviceKey(CaptureUsbIdentity identity)
    {
        // A blank interface, instance, container, parent or topology field yields null.
        if (!identity.IsResolved ||
            string.IsNullOrWhiteSpace(identity.InterfaceNumber) ||
            string.IsNullOrWhiteSpace(identity.InstanceId) ||
            string.IsNullOrWhiteSpace(identity.ContainerId) ||
            string.IsNullOrWhiteSpace(identity.ParentInstanceId) ||
            string.IsNullOrWhiteSpace(identity.TopologyPath))
        {
            return null;
        }

        string fingerprint = string.Join(
            "|",
            identity.VidPid,
            "MI_" + Normalize(identity.InterfaceNumber),
            Normalize(identity.InstanceId),
            Normalize(identity.ContainerId),
            Normalize(identity.ParentInstanceId),
            Normalize(identity.TopologyPath));
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(fingerprint));
        // Only the first 16 of SHA-256's 32 bytes are kept, giving 32 hex characters after the
        // readable VidPid and MI_ prefix; for example, an interface of " 00 " becomes MI_00.
        return identity.VidPid + ":MI_" + Normalize(identity.InterfaceNumber) + ":" + Convert.ToHexString(hash.AsSpan(0, 16));
    }

    private static string Normalize(string value)
    {
        // Makes "usb/abc" and "USB\ABC" hash the same.
        return value.Trim().Replace('/', '\\').ToUpperInvariant();
    }
}
