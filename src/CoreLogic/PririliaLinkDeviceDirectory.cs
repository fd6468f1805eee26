/*
 * States for a link session and for a device directory row, where the row also has paired and
 * unpaired availability.
 */
namespace SelvoNor.CoreLogic;

public enum PririliaLinkDeviceDirectorySessionState
{
    Connected,
    Connecting,
    Interrupted
}

public enum PririliaLinkDeviceDirectoryState
{
    Active,
    Connecting,
    Interrupted,
    AvailablePaired,
    AvailableUnpaired,
    PairedOffline
}
