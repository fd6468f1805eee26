/*
 * Joins what is known about one device (saved endpoint, discovered beacon, live session) into an
 * entry whose action flags for connect, show, disconnect, reconnect and remove follow from its
 * state, which sources are present, and the confirmation and quota flags.
 */
namespace SelvoNor.CoreLogic;

public sealed record PririliaLinkDeviceDirectorySavedDevice(
    string StableDeviceId,
    string DisplayName,
    string Host,
    int Port);

public sealed record PririliaLinkDeviceDirectoryBeacon(
    string StableDeviceId,
    string DisplayName,
    string Host,
    int Port);

/// <summary>
/// The defaults mean a session given only id, name and state takes an ingress slot and does not
/// itself force a scan.
/// </summary>
public sealed record PririliaLinkDeviceDirectorySession(
    string StableDeviceId,
    string DisplayName,
    PririliaLinkDeviceDirectorySessionState State,
    bool OccupiesIngressSlot = true,
    bool ReconnectRequiresScan = false);

public sealed record PririliaLinkDeviceDirectoryEntry(
    string StableDeviceId,
    string DisplayName,
    PririliaLinkDeviceDirectorySavedDevice? SavedDevice,
    PririliaLinkDeviceDirectoryBeacon? Beacon,
    PririliaLinkDeviceDirectorySession? Session,
    PririliaLinkDeviceDirectoryState State,
    bool EndpointChangeRequiresConfirmation,
    bool CountsAgainstIngressQuota)
{
    /// <summary>
    /// &amp;&amp; binds before ||, so paired devices connect only with no pending endpoint
    /// confirmation, while unpaired ones always can.
    /// </summary>
    public bool CanConnect =>
        State == PririliaLinkDeviceDirectoryState.AvailablePaired && !EndpointChangeRequiresConfirmation ||
        State == PririliaLinkDeviceDirectoryState.AvailableUnpaired;

    public bool CanShow => Session is not null && State is PririliaLinkDeviceDirectoryState.Active or PririliaLinkDeviceDirectoryState.Connecting;

    public bool CanDisconnect => Session is not null && CountsAgainstIngressQuota && State is PririliaLinkDeviceDirectoryState.Active or PririliaLinkDeviceDirectoryState.Connecting;

    public bool CanReconnectWithoutScan =>
        SavedDevice is not null &&
        Session?.ReconnectRequiresScan != true &&
        !EndpointChangeRequiresConfirmation &&
        State is PririliaLinkDeviceDirectoryState.Connecting or PririliaLinkDeviceDirectoryState.Interrupted or PririliaLinkDeviceDirectoryState.PairedOffline;

    /// <summary>
    /// A fallback: false whenever the entry can be shown or reconnected directly, even if a scan
    /// cause is present.
    /// </summary>
    public bool ReconnectRequiresScan =>
        !CanShow && !CanReconnectWithoutScan && (
            EndpointChangeRequiresConfirmation ||
            Session?.ReconnectRequiresScan == true ||
            State == PririliaLinkDeviceDirectoryState.AvailableUnpaired);

    public bool CanRemove => SavedDevice is not null || Session is not null;
}
