/*
 * Enumerates whether stopping an Android phone source happens now or waits until recording ends.
 */
namespace SelvoNor.Services;

public enum AndroidPhoneSourceStopDecision
{
    StopNow, DeferUntilRecordingEnds
}
