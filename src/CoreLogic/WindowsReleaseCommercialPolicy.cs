using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Free is zero; tiers rise by value from Free to Ultra.
/// </summary>
public enum WindowsMembershipTier
{
    Free,
    Pro,
    Ultra
}

/// <summary>
/// Free is zero, separate from Active, Trial and the lapsed states.
/// </summary>
public enum WindowsMembershipPresentationStatus
{
    Free,
    Active,
    Trial,
    Cancelled,
    PastDue,
    Grace,
    Refunded,
    Revoked,
    Expired
}

public enum WindowsMembershipSourceState
{
    Active,
    Scheduled,
    Expired
}

public enum WindowsMembershipSourceKind
{
    Paid,
    Hardware,
    Trial,
    Referral,
    Original,
    Other
}

/// <summary>
/// Values follow declaration order; inserting a feature renumbers every later one.
/// </summary>
public enum WindowsMembershipFeature
{
    Replay,
    SilentReplay,
    Highlight,
    Gif,
    Filter,
    Adjustment,
    ConsolePreset,
    BuiltinLut,
    CustomLut,
    Composition,
    ExposureMonitor,
    Beauty,
    LinkBasic,
    LinkSending,
    LinkQuality,
    LinkReceivers,
    LinkExtraReceivers,
    LinkIngressSources,
    AndroidControl,
    AndroidWirelessControl,
    StudioPictures,
    StudioExtraPictures,
    StudioRecording,
    StudioStreaming,
    RecordingSingle,
    IosControl,
    SimultaneousOutputs,
    SeparateAudioTracks,
    VirtualCamera,
    Relay,
    AccountInvitation
}

public enum WindowsMembershipDeniedAction
{
    Upgrade,
    RefreshAuthorization
}
