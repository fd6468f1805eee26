/*
 * Keeps the latest record per device id and caps the set at 32 by evicting the entry with the
 * oldest LastSeenUtc. Accept reports whether the shown list should refresh, RemoveExpired drops
 * entries last seen before a caller-given cutoff, and Snapshot returns a sorted copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.Services;

/// <summary>
/// Mutable, UI-thread ownership state for last-write-wins discovery. Callers own discovery
/// sessions and the clock; this store never constructs infrastructure or touches WinUI controls.
/// </summary>
internal sealed class PririliaLinkDiscoveryStore
{
    private readonly Dictionary<string, PririliaLinkDiscoveredDevice> _devices = new(StringComparer.Ordinal);

    public int Count => _devices.Count;

    /// <summary>Applies the latest record for a device. Returns true when user-visible state changed.</summary>
    public bool Accept(PririliaLinkDiscoveredDevice device)
    {
        var isNew = !_devices.TryGetValue(device.Id, out var existing);
        // The null-forgiving existing is only read when the id was found, because the `||`
        // short-circuits for new ids.
        var visibleChanged = isNew || !SameVisibleEndpoint(existing!, device);

        // Only a new id can evict, so updating a known device never shrinks the set.
        if (isNew && _devices.Count >= 32)
        {
            string? oldestId = null;
            var oldestSeen = default(DateTime);
            foreach (var pair in _devices)
            {
                // Equal timestamps fall back to the ordinal id, so with ids "b" and "a" seen at
                // the same instant, "a" is evicted.
                if (oldestId is null || pair.Value.LastSeenUtc < oldestSeen ||
                    (pair.Value.LastSeenUtc == oldestSeen && StringComparer.Ordinal.Compare(pair.Key, oldestId) < 0))
                {
                    oldestId = pair.Key;
                    oldestSeen = pair.Value.LastSeenUtc;
                }
            }
            if (oldestId is not null) _devices.Remove(oldestId);
            visibleChanged = true;
        }

        _devices[device.Id] = device;
        return visibleChanged;
    }

    public bool RemoveExpired(DateTime cutoffUtc)
    {
        // Keys are copied to an array first because removing entries while enumerating the
        // dictionary would throw.
        var expired = _devices.Where(pair => pair.Value.LastSeenUtc < cutoffUtc).Select(pair => pair.Key).ToArray();
        foreach (var id in expired) _devices.Remove(id);
        return expired.Length != 0;
    }

    /// <summary>
    /// Equal names differing only in case are then ordered by Id, which keeps the order stable.
    /// </summary>
    public IReadOnlyList<PririliaLinkDiscoveredDevice> Snapshot => _devices.Values
        .OrderBy(device => device.Name, StringComparer.CurrentCultureIgnoreCase)
        .ThenBy(device => device.Id, StringComparer.Ordinal)
        .ToArray();

    /// <summary>
    /// LastSeenUtc is not compared, so a record that only refreshes the timestamp makes Accept
    /// return false.
    /// </summary>
    private static bool SameVisibleEndpoint(PririliaLinkDiscoveredDevice left, PririliaLinkDiscoveredDevice right)
        => left.Id == right.Id && left.Name == right.Name && left.Platform == right.Platform && left.Host == right.Host &&
           left.Port == right.Port && left.ProtocolMin == right.ProtocolMin && left.ProtocolMax == right.ProtocolMax &&
           left.TlsRequired == right.TlsRequired && left.AdvertisedSpkiSha256 == right.AdvertisedSpkiSha256;
}
