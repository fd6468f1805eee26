/*
 * States a phone source entry can show, from idle through connected to error or add-source.
 */
namespace SelvoNor.CoreLogic;

public enum PhoneSourceEntryState
{
    Idle,
    Connecting,
    WaitingForVideo,
    Connected,
    Error,
    AddSource
}
