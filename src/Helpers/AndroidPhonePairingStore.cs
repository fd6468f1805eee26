/*
 * Data types for remembering Android phone pairing. An endpoint record holds the host, port and
 * pairing code, plus optional device details and a last-used time. A credentials record pairs the
 * last code with a list of recent endpoints, and the event args carry a revision number.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace SelvoNor.Helpers;

public sealed record AndroidPhonePairingEndpoint(
    string Host,
    int Port,
    string PairingCode,
    string? DeviceId = null,
    string? DeviceName = null,
    string? Platform = null,
    DateTimeOffset? LastUsed = null);

public sealed record AndroidPhonePairingCredentials(
    string LastPairingCode,
    IReadOnlyList<AndroidPhonePairingEndpoint> RecentEndpoints)
{
    /// <summary>
    /// Shared instance with an empty code and no endpoints, for use when nothing has been
    /// remembered.
    /// </summary>
    public static AndroidPhonePairingCredentials Empty { get; } = new(
        LastPairingCode: "",
        RecentEndpoints: Array.Empty<AndroidPhonePairingEndpoint>());
}

internal sealed class AndroidPhonePairingEndpointRememberedEventArgs : EventArgs
{
    public AndroidPhonePairingEndpointRememberedEventArgs(long revision)
    {
        Revision = revision;
    }

    internal long Revision { get; }
}
