/*
 * Builds, parses and tracks version 3 receiver presence announcements for nearby discovery.
 * ReceiverPresence produces the JSON payload, and BonjourTxtRecord turns that payload into flat
 * TXT strings. TryParseReceiverPresence validates a payload, and TryParseBonjour validates TXT
 * records by rebuilding a payload from them. Receivers that pass are fed to
 * PririliaLinkNearbyReceiverStore, which deduplicates by discovery ID, caps the count and drops
 * entries not refreshed within PresenceExpiry.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The selection policy below always produces an empty pairing code with RequiresExplicitPairing
/// set to true.
/// </summary>
public readonly record struct PririliaLinkDiscoverySelection(string Host, int Port, string PairingCode, bool RequiresExplicitPairing);

public static class PririliaLinkDiscoverySelectionPolicy
{
    public static PririliaLinkDiscoverySelection FromAdvertisedEndpoint(string host, int port)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(host);
        // Ports 0 and above 65535 are rejected before the host is examined.
        if (port is < 1 or > 65535) throw new ArgumentOutOfRangeException(nameof(port));
        if (!System.Net.IPAddress.TryParse(host.Trim(), out var address) || !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(address))
            throw new ArgumentException("Discovery requires a private IPv4 endpoint.", nameof(host));
        return new PririliaLinkDiscoverySelection(address.ToString(), port, "", true);
    }
}

/// <summary>Lets only one publication be scheduled until the scheduled one completes.</summary>
internal sealed class PririliaLinkDiscoveryPublicationGate
{
    /// <summary>
    /// Not reset by TrySchedule itself, so after one success every call returns false until
    /// Complete runs.
    /// </summary>
    private bool _scheduled;
    public bool TrySchedule()
    {
        if (_scheduled) return false;
        _scheduled = true;
        return true;
    }
    public void Complete() => _scheduled = false;
}

public sealed record PririliaLinkNearbyReceiver(
    string DiscoveryId, string Name, string Platform, bool Busy, string Host, DateTime LastSeenUtc);

public static partial class PririliaLinkDiscoveryV3
{
    /// <summary>
    /// Payloads of zero bytes or larger than this are rejected by TryParseReceiverPresence before
    /// any JSON parsing.
    /// </summary>
    public const int MaximumPayloadBytes = 512;
    public static readonly TimeSpan PresenceInterval = TimeSpan.FromSeconds(2);
    /// <summary>
    /// The store drops a receiver whose last presence is older than this.
    /// </summary>
    public static readonly TimeSpan PresenceExpiry = TimeSpan.FromSeconds(6);
    public const string BonjourServiceType = "_pririlia-receiver._tcp";
    /// <summary>
    /// The exact field set a presence must carry; extra, missing or duplicated names fail parsing.
    /// </summary>
    private static readonly string[] Keys = ["version", "role", "state", "discoveryID", "deviceName", "platform"];

    /// <summary>
    /// Exactly 16 lowercase hex digits, the form NewDiscoveryId yields from 8 random bytes.
    /// </summary>
    [GeneratedRegex("^[0-9a-f]{16}$")]
    private static partial Regex DiscoveryIdPattern();

    /// <summary>Opaque random address, never a MAC/Wi-Fi identifier or durable tracking ID.</summary>
    public static string NewDiscoveryId()
        => Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    public static byte[] ReceiverPresence(string discoveryId, string deviceName, string platform, bool busy)
    {
        // The ID is validated rather than sanitized, so a caller's malformed ID throws.
        if (!DiscoveryIdPattern().IsMatch(discoveryId)) throw new ArgumentException("Invalid discovery ID.", nameof(discoveryId));
        // Control characters are removed and the result trimmed, then trailing characters are
        // dropped until the UTF-8 length is at most 80 bytes. A name that ends up empty falls back
        // to a fixed default.
        var cleanedName = Truncate(Sanitize(deviceName), 80);
        var payload = new Dictionary<string, object?> {
            ["version"] = 3,
            ["role"] = "receiver",
            ["state"] = busy ? "busy" : "idle",
            ["discoveryID"] = discoveryId,
            ["deviceName"] = cleanedName.Length == 0 ? "ElreRio" : cleanedName,
            ["platform"] = Truncate(Sanitize(platform), 32)
        };
        // Parsing requires no more than MaximumPayloadBytes, so any new field or longer limits
        // must still fit.
        return JsonSerializer.SerializeToUtf8Bytes(payload);
    }

    /// <summary>Converts the UDP presence schema to literal Bonjour TXT strings.</summary>
    public static IReadOnlyDictionary<string, string> BonjourTxtRecord(string discoveryId, string deviceName, string platform, bool busy)
    {
        // Round-trips through the JSON payload so TXT values use the same validation and
        // sanitizing. Strings are stored as-is and the numeric version as its raw text "3".
        using var document = JsonDocument.Parse(ReceiverPresence(discoveryId, deviceName, platform, busy));
        return document.RootElement.EnumerateObject()
            .ToDictionary(property => property.Name, property => property.Value.ValueKind == JsonValueKind.String
                ? property.Value.GetString() ?? "" : property.Value.GetRawText(), StringComparer.Ordinal);
    }
    /// <summary>
    /// An exact, case-sensitive match on two platform strings.
    /// </summary>
    public static bool IsBonjourOnlyPlatform(string platform) => platform is "iPadOS" or "iOS";

    public static bool TryParseBonjour(string serviceName, IReadOnlyDictionary<string, string> txt, DateTime nowUtc,
        [NotNullWhen(true)] out PririliaLinkNearbyReceiver? receiver)
    {
        receiver = null;
        // The service name must equal the advertised discovery ID, so a record advertised under
        // another name is refused.
        if (!txt.TryGetValue("version", out var version) || version != "3"
            || !txt.TryGetValue("discoveryID", out var discoveryId) || discoveryId != serviceName) return false;
        var fields = new Dictionary<string, object?>(StringComparer.Ordinal);
        // Every TXT key is copied, so any key outside the schema makes the later key-count check
        // fail.
        foreach (var (key, value) in txt) fields[key] = value;
        // TXT values are all strings, but the payload parser demands a JSON number for version, so
        // it is restored here.
        fields["version"] = 3;
        // TXT records carry no sender address, so a fixed host string is supplied to complete the
        // receiver.
        return TryParseReceiverPresence(JsonSerializer.SerializeToUtf8Bytes(fields), "169.254.0.1", nowUtc, out receiver);
    }

    /// <summary>
    /// Parses a version 3 receiver presence (the UDP payload, or a Bonjour TXT record turned into
    /// it): exactly the schema's fields, role "receiver", state idle or busy, a valid discovery ID
    /// and a non-empty name. The sender's host and the receive time complete the receiver.
    /// </summary>
    public static bool TryParseReceiverPresence(byte[] payload, string host, DateTime nowUtc,
        [NotNullWhen(true)] out PririliaLinkNearbyReceiver? receiver)
    {
        receiver = null;
        // A null, empty or oversized payload, or a blank host, fails without throwing.
        if (payload is null || payload.Length is 0 or > MaximumPayloadBytes || string.IsNullOrWhiteSpace(host)) return false;
        try
        {
            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return false;
            var names = root.EnumerateObject().Select(property => property.Name).ToArray();
            // Equal count plus all names present rules out both extra fields and a duplicate that
            // displaced a required one.
            if (names.Length != Keys.Length || !Keys.All(names.Contains)) return false;
            // GetInt32 throws FormatException on a non-integer such as 3.5, and that exception is
            // caught below.
            if (root.GetProperty("version").ValueKind != JsonValueKind.Number || root.GetProperty("version").GetInt32() != 3) return false;
            // GetString throws InvalidOperationException when the value is not a string or null;
            // that case is caught below and reported as false.
            if (root.GetProperty("role").GetString() != "receiver") return false;
            var state = root.GetProperty("state").GetString();
            if (state is not ("idle" or "busy")) return false;
            var discoveryId = root.GetProperty("discoveryID").GetString();
            if (discoveryId is null || !DiscoveryIdPattern().IsMatch(discoveryId)) return false;
            var name = Sanitize(root.GetProperty("deviceName").GetString() ?? "");
            var platform = Sanitize(root.GetProperty("platform").GetString() ?? "");
            // Over-long values are rejected here rather than truncated as when building.
            if (name.Length == 0 || Encoding.UTF8.GetByteCount(name) > 80 || Encoding.UTF8.GetByteCount(platform) > 32) return false;
            receiver = new PririliaLinkNearbyReceiver(discoveryId, name, platform, state == "busy", host, nowUtc);
            return true;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
        {
            return false;
        }
    }

    private static string Sanitize(string value)
        => new string(value.Where(character => !char.IsControl(character)).ToArray()).Trim();
    private static string Truncate(string value, int maximumBytes)
    {
        while (Encoding.UTF8.GetByteCount(value) > maximumBytes) value = value[..^1];
        return value;
    }
}

/// <summary>Keeps a bounded number of receiver presences; new identities beyond the limit are ignored.</summary>
public sealed class PririliaLinkNearbyReceiverStore
{
    /// <summary>
    /// Once 16 identities are held, unseen IDs are ignored until RemoveExpired frees a slot.
    /// </summary>
    private const int MaximumReceivers = 16;
    private readonly Dictionary<string, PririliaLinkNearbyReceiver> _receivers = new(StringComparer.Ordinal);

    /// <summary>Returns true for a new identity or a material change; pure keepalive refreshes return false.</summary>
    public bool Accept(PririliaLinkNearbyReceiver receiver)
    {
        if (_receivers.TryGetValue(receiver.DiscoveryId, out var existing))
        {
            // Always stored so LastSeenUtc advances even when the method reports no change.
            _receivers[receiver.DiscoveryId] = receiver;
            // Record equality with LastSeenUtc blanked on both sides: a receiver whose busy state
            // flips between presences returns true, while a pure keepalive returns false.
            return existing with { LastSeenUtc = default } != receiver with { LastSeenUtc = default };
        }
        // Rejected, not evicting an older entry.
        if (_receivers.Count >= MaximumReceivers) return false;
        _receivers[receiver.DiscoveryId] = receiver;
        return true;
    }

    public bool RemoveExpired(DateTime nowUtc)
    {
        // With a 6 second expiry and now at 10:00:07, the cutoff is 10:00:01, so an entry last
        // seen at 10:00:00 is removed.
        var cutoff = nowUtc - PririliaLinkDiscoveryV3.PresenceExpiry;
        // Keys are copied to an array first because the dictionary cannot be modified while it is
        // enumerated.
        var expired = _receivers.Where(item => item.Value.LastSeenUtc < cutoff).Select(item => item.Key).ToArray();
        foreach (var discoveryId in expired) _receivers.Remove(discoveryId);
        return expired.Length != 0;
    }

    /// <summary>
    /// A new sorted array on every access, ordered by name with current-culture case-insensitive
    /// comparison.
    /// </summary>
    public IReadOnlyList<PririliaLinkNearbyReceiver> Snapshot => _receivers.Values
        .OrderBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();
}
