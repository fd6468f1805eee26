namespace SelvoNor.Services;

/// <summary>
/// ResourcesMissing is zero, so a default probe kind is not Ready.
/// </summary>
public enum AndroidPhoneSourceProbeKind
{
    ResourcesMissing,
    NoDevice,
    Unauthorized,
    Offline,
    Ready,
    Error
}

public enum AndroidPhoneSourceState
{
    Stopped,
    Connecting,
    Bootstrapping,
    WaitingForVideo,
    Streaming,
    Error
}

public enum AndroidPhoneSourceTransport
{
    None,
    Usb,
    PririliaLink
}

public enum AndroidPhoneAudioState
{
    Unknown,
    Waiting,
    Receiving,
    Unavailable
}

/// <summary>
/// StopNow is zero and the default.
/// </summary>
public enum AndroidPhoneSourceStopDecision
{
    StopNow,
    DeferUntilRecordingEnds
}
