/*
 * USB discovery states and the stages of the USB setup guide, ending in visible, failed or
 * unknown.
 */
namespace SelvoNor.CoreLogic;

public enum UsbDiscoveryState
{
    Idle,
    Refreshing,
    Available,
    Failed,
    ResourcesMissing
}

public enum UsbGuideStage
{
    Cable,
    Detecting,
    Authorize,
    Offline,
    Choose,
    Waiting,
    Visible,
    Failed,
    Resources,
    Unknown,
    ConnectionFailed
}
