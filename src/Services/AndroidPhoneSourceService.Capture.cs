using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public sealed partial class AndroidPhoneSourceService
{
    /// <summary>
    /// The capture service's Link ingress admission registry, handed over once at construction;
    /// a Link start reserves its ingress in it. Null leaves Link ingress unlimited.
    /// </summary>
    internal PririliaLinkIngressAdmissionRegistry? LinkIngressRegistry { get; init; }

    /// <summary>
    /// A phone source stop waits while either the app's recording or the SinkWriter recording is
    /// running, so a recording never loses its source; otherwise it stops now.
    /// </summary>
    public static AndroidPhoneSourceStopDecision DecideStop(bool appRecordingActive, bool sinkWriterRecording) =>
        appRecordingActive || sinkWriterRecording
            ? AndroidPhoneSourceStopDecision.DeferUntilRecordingEnds
            : AndroidPhoneSourceStopDecision.StopNow;

    /// <summary>The phone source session may be switched or reconnected only while nothing records.</summary>
    public static bool CanSwitchSession(bool recordingActive) => !recordingActive;
}
