/*
 * Enumerates recording states and the three replay durations of 15, 30 and 60 seconds.
 */
namespace SelvoNor.Services;

public enum RecordingState
{
    Stopped,
    Recording,
    Paused
}

public enum ReplayDuration
{
    Seconds15,
    Seconds30,
    Seconds60
}
