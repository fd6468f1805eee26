/*
 * Action on a virtual camera mode switch: proceed, hand over, stop with notice, or block.
 */
namespace SelvoNor.CoreLogic;

public enum VirtualCameraModeSwitchAction
{
    Proceed,
    Handover,
    StopWithNotice,
    Block
}
