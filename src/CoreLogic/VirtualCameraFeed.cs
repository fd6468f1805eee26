/*
 * What the virtual camera feeds: nothing, a single view, or the program.
 */
namespace SelvoNor.CoreLogic;

public enum VirtualCameraFeed
{
    None,
    SingleView,
    Program
}
