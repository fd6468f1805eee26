/*
 * Immutable records hold Android phone pairing data: one endpoint's host, port, code and optional
 * device details, plus the last code and recent endpoints; event args carry a revision number.
 */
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
    /// A single shared instance, with an empty code and a zero-length endpoint list, so callers
    /// never get a null list.
    /// </summary>
    public static AndroidPhonePairingCredentials Empty { get; } = new(string.Empty, Array.Empty<AndroidPhonePairingEndpoint>());
}

internal sealed class AndroidPhonePairingEndpointRememberedEventArgs(long revision) : EventArgs
{
    internal long Revision { get; } = revision;
}
