/*
 * Gates Protocol 2 on the operating system and models its secure invitation as a canonical URI.
 * ToUriString validates the record and then formats it. TryParse splits the query, builds a record
 * and validates it. It accepts the input only if re-serializing reproduces it character for
 * character, so any other spelling of the same values is rejected. Validate checks the host, port,
 * the decoded lengths of the secret and digest, and the expiry.
 */
using System.Security.Cryptography;

namespace SelvoNor.CoreLogic;

public static class PririliaLinkSecurityV2FeatureGate
{
    /// <summary>
    /// True on Windows 10.0.22000 or later, the Windows 11 floor named in the exception below.
    /// </summary>
    public static bool IsOperatingSystemSupported =>
        OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000);

    public static bool IsEnabled => true;

    /// <summary>
    /// The operating system is checked before the build flag, so an unsupported OS reports
    /// PlatformNotSupportedException first.
    /// </summary>
    public static void RequireEnabled()
    {
        if (!IsOperatingSystemSupported)
        {
            throw new PlatformNotSupportedException("PRIRILIA Link Protocol 2 requires Windows 11 TLS 1.3 support.");
        }
        if (!IsEnabled)
        {
            throw new NotSupportedException("PRIRILIA Link Protocol 2 is not enabled in this build.");
        }
    }
}

/// Canonical invitation bound to the exact TLS server's SHA-256 SPKI digest.
public sealed record PririliaLinkSecureInvitation(
    string Host,
    int Port,
    string PairingSecretHex,
    string ServerSpkiSha256Hex,
    DateTimeOffset ExpiresAtUtc)
{
    public const string Scheme = "pririlia";
    public const string HostName = "link";

    /// <summary>
    /// Validate runs against the current time before formatting, so an invalid or expired record
    /// cannot produce a URI. Only the host is escaped, and the field order v, h, p, s, k, e is what
    /// TryParse's round-trip comparison expects.
    /// </summary>
    public string ToUriString(bool allowLoopbackForTesting = false)
    {
        Validate(allowLoopbackForTesting: allowLoopbackForTesting);
        return $"{Scheme}://{HostName}?v=2" +
               $"&h={Uri.EscapeDataString(Host)}" +
               $"&p={Port}&s={PairingSecretHex}&k={ServerSpkiSha256Hex}" +
               $"&e={ExpiresAtUtc.ToUnixTimeSeconds()}";
    }

    public void Validate(DateTimeOffset? nowUtc = null, bool allowLoopbackForTesting = false)
    {
        // The host must parse as IPv4 and print back as the same text, so shorthand forms that
        // parse but format differently fail. It must also be a usable private address, or loopback
        // when the testing flag is set.
        if (!System.Net.IPAddress.TryParse(Host, out var address) ||
            address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork ||
            !string.Equals(Host, address.ToString(), StringComparison.Ordinal) ||
            (!PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(address) &&
             !(allowLoopbackForTesting && System.Net.IPAddress.IsLoopback(address))))
        {
            throw new InvalidDataException("Protocol 2 invitation requires a private IPv4 address.");
        }
        if (Port is < 1 or > 65535)
        {
            throw new InvalidDataException("Protocol 2 invitation port is invalid.");
        }

        // The secret and digest are decoded only to check them at 16 and 32 bytes. The decoded
        // bytes are zeroed straight away.
        var secret = PririliaLinkSecurityV2.DecodeFixedHex(PairingSecretHex, 16);
        try
        {
            CryptographicOperations.ZeroMemory(PririliaLinkSecurityV2.DecodeFixedHex(ServerSpkiSha256Hex, 32));
        }
        finally
        {
            CryptographicOperations.ZeroMemory(secret);
        }
        // An expiry equal to the reference time already counts as expired.
        if (ExpiresAtUtc <= (nowUtc ?? DateTimeOffset.UtcNow))
        {
            throw new InvalidDataException("Protocol 2 invitation has expired.");
        }
    }

    public static bool TryParse(string value, out PririliaLinkSecureInvitation? invitation)
    {
        invitation = null;
        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) ||
            !string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(uri.Host, HostName, StringComparison.OrdinalIgnoreCase) ||
            uri.UserInfo.Length != 0 ||
            uri.Port != -1 ||
            uri.AbsolutePath != "/")
        {
            return false;
        }

        try
        {
            var query = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var part in uri.Query.TrimStart('?')
                         .Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = part.IndexOf('=');
                // A part with no '=' or an empty name rejects the whole invitation, and so does a
                // repeated name.
                if (equals <= 0) return false;
                var name = Uri.UnescapeDataString(part[..equals]);
                var item = Uri.UnescapeDataString(part[(equals + 1)..]);
                if (!query.TryAdd(name, item)) return false;
            }
            // Exactly six distinct keys are required: v must be "2", and p and e must be integers.
            // The h, s and k values are checked by Validate below.
            if (query.Count != 6 ||
                query.GetValueOrDefault("v") != "2" ||
                !int.TryParse(query.GetValueOrDefault("p"), out var port) ||
                !long.TryParse(query.GetValueOrDefault("e"), out var expiry))
            {
                return false;
            }
            var parsed = new PririliaLinkSecureInvitation(
                query.GetValueOrDefault("h") ?? "",
                port,
                query.GetValueOrDefault("s") ?? "",
                query.GetValueOrDefault("k") ?? "",
                DateTimeOffset.FromUnixTimeSeconds(expiry));
            // Loopback is never accepted from a parsed invitation. Validation failures throw and
            // are turned into false by the catch below.
            parsed.Validate(allowLoopbackForTesting: false);
            // Rejects non-canonical input. For example, "&p=0443" parses to 443 but re-serializes
            // as "p=443", so the strings differ and the invitation is refused.
            if (!string.Equals(value, parsed.ToUriString(), StringComparison.Ordinal))
            {
                return false;
            }
            invitation = parsed;
            return true;
        }
        catch (Exception exception) when (
            exception is FormatException or ArgumentException or InvalidDataException)
        {
            return false;
        }
    }
}
