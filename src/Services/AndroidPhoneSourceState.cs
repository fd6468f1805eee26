/*
 * Enumerates Android phone source states, from Stopped through Streaming to Error.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Interop;

namespace SelvoNor.Services;

public enum AndroidPhoneSourceState
{
    Stopped, Connecting, Bootstrapping, WaitingForVideo, Streaming, Error
}
