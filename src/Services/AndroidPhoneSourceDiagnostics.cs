/*
 * Vocabulary for an Android phone source: probe results, stream and audio states, transports, and
 * whether a stop waits for recording to end, gathered into two immutable records.
 */
namespace SelvoNor.Services;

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
    Error,
    Idle,
    Offline,
    Configured,
    Pausing,
    Paused,
    Stopping
}

public enum AndroidPhoneSourceTransport
{
    None,
    Usb,
    PririliaLink,
    Adb,
    Wifi
}

public enum AndroidPhoneAudioState
{
    Unknown,
    Waiting,
    Receiving,
    Unavailable
}

public enum AndroidPhoneSourceStopDecision
{
    StopNow,
    DeferUntilRecordingEnds
}

/// <summary>
/// Only Kind is required; the label and detail default to null.
/// </summary>
public sealed record AndroidPhoneSourceProbeResult(AndroidPhoneSourceProbeKind Kind,string? DeviceLabel=null,string? Detail=null);
/// <summary>
/// Every field after State has a default, so new
/// AndroidPhoneSourceStatus(AndroidPhoneSourceState.Idle) has no transport, unknown audio and no
/// control; records compare by value.
/// </summary>
public sealed record AndroidPhoneSourceStatus(AndroidPhoneSourceState State,string? DeviceLabel=null,string? Detail=null,AndroidPhoneSourceTransport Transport=AndroidPhoneSourceTransport.None,AndroidPhoneAudioState AudioState=AndroidPhoneAudioState.Unknown,bool ControlAvailable=false,string? PeerPlatform=null,string? NetworkDiagnosis=null);
