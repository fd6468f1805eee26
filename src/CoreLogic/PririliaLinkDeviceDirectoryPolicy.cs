/*
 * Builds a sorted device directory by merging saved devices, beacons and sessions, keyed by a
 * trimmed, case-sensitive stable id. Project indexes each source, takes the union of their ids,
 * and for each id works out a state, a display name and an endpoint-mismatch flag before sorting
 * the entries. The sort orders entries by state rank, then by a natural, case-insensitive name
 * comparison, then by ordinal id, so entries with equal names still get a fixed order.
 */
namespace SelvoNor.CoreLogic;

public static class PririliaLinkDeviceDirectoryPolicy
{
    /// <summary>
    /// Ordinal and case-sensitive, so "abc" and "ABC" are separate devices. Every index, the id
    /// union and the final tie-break use it.
    /// </summary>
    private static readonly StringComparer StableIdComparer = StringComparer.Ordinal;

    /// <summary>
    /// Null becomes empty, and an empty id means "no id": the indexers skip such items.
    /// </summary>
    public static string NormalizeStableDeviceId(string? value) => value?.Trim() ?? "";

    /// <summary>
    /// Ports must be equal. Hosts are trimmed and compared ignoring case, with null treated as
    /// empty, so " Hub.local " matches "hub.local".
    /// </summary>
    public static bool EndpointMatches(string? leftHost, int leftPort, string? rightHost, int rightPort) =>
        leftPort == rightPort && string.Equals(leftHost?.Trim() ?? "", rightHost?.Trim() ?? "", StringComparison.OrdinalIgnoreCase);

    public static IReadOnlyList<PririliaLinkDeviceDirectoryEntry> Project(
        IEnumerable<PririliaLinkDeviceDirectorySavedDevice> savedDevices,
        IEnumerable<PririliaLinkDeviceDirectoryBeacon> beacons,
        IEnumerable<PririliaLinkDeviceDirectorySession> sessions)
    {
        ArgumentNullException.ThrowIfNull(savedDevices);
        ArgumentNullException.ThrowIfNull(beacons);
        ArgumentNullException.ThrowIfNull(sessions);
        // Saved devices and beacons keep the first item seen for each id. Sessions are chosen by
        // state priority instead.
        var savedById = IndexByStableId(savedDevices, item => item.StableDeviceId);
        var beaconById = IndexByStableId(beacons, item => item.StableDeviceId);
        var sessionById = IndexSessionsByStableId(sessions);
        // Every id seen in any source gets exactly one entry, even an id known only from a
        // session.
        var ids = new HashSet<string>(savedById.Keys, StableIdComparer);
        ids.UnionWith(beaconById.Keys);
        ids.UnionWith(sessionById.Keys);
        var entries = new List<PririliaLinkDeviceDirectoryEntry>(ids.Count);
        foreach (var id in ids)
        {
            savedById.TryGetValue(id, out var saved);
            beaconById.TryGetValue(id, out var beacon);
            sessionById.TryGetValue(id, out var session);
            // Set only when both a saved record and a beacon exist, since one alone has nothing to
            // compare against.
            var endpointMismatch = saved is not null && beacon is not null && !EndpointMatches(saved.Host, saved.Port, beacon.Host, beacon.Port);
            // A mapped session state takes precedence over presence. A null session or an unmapped
            // session state falls through to the saved and beacon checks. An id with no beacon
            // ends as PairedOffline, including one known only from a session.
            var state = session?.State switch
            {
                PririliaLinkDeviceDirectorySessionState.Connected => PririliaLinkDeviceDirectoryState.Active,
                PririliaLinkDeviceDirectorySessionState.Connecting => PririliaLinkDeviceDirectoryState.Connecting,
                PririliaLinkDeviceDirectorySessionState.Interrupted => PririliaLinkDeviceDirectoryState.Interrupted,
                _ when saved is not null && beacon is not null => PririliaLinkDeviceDirectoryState.AvailablePaired,
                _ when beacon is not null => PririliaLinkDeviceDirectoryState.AvailableUnpaired,
                _ => PririliaLinkDeviceDirectoryState.PairedOffline
            };
            entries.Add(new PririliaLinkDeviceDirectoryEntry(
                id,
                FirstVisibleText(session?.DisplayName, saved?.DisplayName, beacon?.DisplayName, saved?.Host, id),
                saved,
                beacon,
                session,
                state,
                endpointMismatch,
                session?.OccupiesIngressSlot == true));
        }
        entries.Sort(CompareEntries);
        return entries;
    }

    private static Dictionary<string, T> IndexByStableId<T>(IEnumerable<T> items, Func<T, string?> idSelector) where T : class
    {
        var result = new Dictionary<string, T>(StableIdComparer);
        foreach (var item in items)
        {
            if (item is null) continue;
            var id = NormalizeStableDeviceId(idSelector(item));
            if (id.Length > 0) result.TryAdd(id, item);
        }
        return result;
    }

    private static Dictionary<string, PririliaLinkDeviceDirectorySession> IndexSessionsByStableId(IEnumerable<PririliaLinkDeviceDirectorySession> sessions)
    {
        var result = new Dictionary<string, PririliaLinkDeviceDirectorySession>(StableIdComparer);
        foreach (var session in sessions)
        {
            if (session is null) continue;
            var id = NormalizeStableDeviceId(session.StableDeviceId);
            if (id.Length == 0)
                continue;
            // Replaces an entry only on strictly higher priority, so among sessions with equal
            // state the first one seen stays. Connected beats Connecting, which beats Interrupted
            // or any other state.
            if (!result.TryGetValue(id, out var existing) || SessionPriority(session.State) > SessionPriority(existing.State))
                result[id] = session;
        }
        return result;
    }

    private static int SessionPriority(PririliaLinkDeviceDirectorySessionState state) => state switch
    {
        PririliaLinkDeviceDirectorySessionState.Connected => 3,
        PririliaLinkDeviceDirectorySessionState.Connecting => 2,
        _ => 1
    };

    /// <summary>
    /// Returns the first candidate that is non-empty after trimming, already trimmed. Returns empty
    /// only when all candidates are null or blank.
    /// </summary>
    private static string FirstVisibleText(params string?[] candidates)
    {
        foreach (var candidate in candidates)
            if (candidate?.Trim() is { Length: > 0 } value)
                return value;
        return "";
    }

    private static int CompareEntries(PririliaLinkDeviceDirectoryEntry left, PririliaLinkDeviceDirectoryEntry right)
    {
        // A lower rank sorts first, so Active entries lead and PairedOffline entries trail. Any
        // unlisted state gets int.MaxValue and sorts last.
        var rank = StateRank(left.State).CompareTo(StateRank(right.State));
        if (rank != 0) return rank;
        var name = CompareNaturalOrdinalIgnoreCase(left.DisplayName, right.DisplayName);
        if (name != 0) return name;
        return StableIdComparer.Compare(left.StableDeviceId, right.StableDeviceId);
    }

    private static int StateRank(PririliaLinkDeviceDirectoryState state) => state switch
    {
        PririliaLinkDeviceDirectoryState.Active => 0,
        PririliaLinkDeviceDirectoryState.Connecting => 1,
        PririliaLinkDeviceDirectoryState.Interrupted => 2,
        PririliaLinkDeviceDirectoryState.AvailablePaired => 3,
        PririliaLinkDeviceDirectoryState.AvailableUnpaired => 4,
        PririliaLinkDeviceDirectoryState.PairedOffline => 5,
        _ => int.MaxValue
    };

    /// <summary>
    /// Compares runs of ASCII digits by numeric value and other characters by their upper-invariant
    /// code unit, so "Hub 9" sorts before "Hub 10".
    /// </summary>
    private static int CompareNaturalOrdinalIgnoreCase(string left, string right)
    {
        var leftIndex = 0;
        var rightIndex = 0;
        while (leftIndex < left.Length && rightIndex < right.Length)
        {
            if (IsAsciiDigit(left[leftIndex]) && IsAsciiDigit(right[rightIndex]))
            {
                var leftStart = leftIndex;
                var rightStart = rightIndex;
                while (leftIndex < left.Length && IsAsciiDigit(left[leftIndex])) leftIndex++;
                while (rightIndex < right.Length && IsAsciiDigit(right[rightIndex])) rightIndex++;
                var leftNumberStart = leftStart;
                var rightNumberStart = rightStart;
                while (leftNumberStart < leftIndex && left[leftNumberStart] == '0') leftNumberStart++;
                while (rightNumberStart < rightIndex && right[rightNumberStart] == '0') rightNumberStart++;
                var leftLength = leftIndex - leftNumberStart;
                var rightLength = rightIndex - rightNumberStart;
                // More significant digits means a larger number. For "10" against "9" the lengths
                // are 2 and 1, so 9 sorts first without parsing, and long runs cannot overflow.
                if (leftLength != rightLength)
                    return leftLength.CompareTo(rightLength);
                for (var offset = 0; offset < leftLength; offset++)
                {
                    var comparison = left[leftNumberStart + offset].CompareTo(right[rightNumberStart + offset]);
                    if (comparison != 0) return comparison;
                }
                // Reached when the values are equal but the leading zeros differ. The longer run
                // sorts later, so "a7" comes before "a07".
                var spanComparison = (leftIndex - leftStart).CompareTo(rightIndex - rightStart);
                if (spanComparison != 0) return spanComparison;
                continue;
            }

            var leftChar = char.ToUpperInvariant(left[leftIndex]);
            var rightChar = char.ToUpperInvariant(right[rightIndex]);
            var characterComparison = leftChar.CompareTo(rightChar);
            if (characterComparison != 0) return characterComparison;
            leftIndex++;
            rightIndex++;
        }
        // One string has run out. The one with fewer characters left sorts first, so "Hub" comes
        // before "Hub 2".
        return (left.Length - leftIndex).CompareTo(right.Length - rightIndex);
    }

    private static bool IsAsciiDigit(char value) => value is >= '0' and <= '9';
}
