/*
 * Desktop sender states: idle, preparing, sharing or failed.
 */
namespace SelvoNor.Services;

internal enum WindowsDesktopSenderState
{
    Idle,
    Preparing,
    Sharing,
    Failed
}
