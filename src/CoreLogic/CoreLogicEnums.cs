/*
 * Declares shared enumerations with no behaviour of their own, so each value means only what the
 * code that switches on it makes of it. The single using directive brings in System for the
 * [Flags] attribute on two of these enums. Members without an explicit value are numbered from
 * zero in the order listed. The first member of each such enum is therefore its default value, and
 * inserting or reordering members changes the integer behind every later member.
 */
using System;

namespace SelvoNor.CoreLogic;

public enum AccountCredentialMethod
{
    Email,
    Phone
}

public enum AccountRegionSwitchStaleResult
{
    Clean,
    Purged,
    Blocked
}

public enum AdbDeviceTransport
{
    Cable,
    Wireless,
    Unknown
}

/// <summary>
/// Values run from 0 upward in this order, so adding a command anywhere but the end shifts the
/// numeric value of each command listed after it.
/// </summary>
public enum AppCommandId
{
    ToggleRecording,
    TakeScreenshot,
    ToggleFullscreen,
    TogglePause,
    ToggleMute,
    MarkHighlight,
    SaveReplay,
    ToggleSidebar,
    ToggleHud,
    OpenAdjustment,
    RefreshDevices,
    OpenSettings,
    OpenLogs,
    ToggleCompactPreview,
    ToggleAlwaysOnTop,
    OpenOutputFolder,
    CopyDiagnostics,
    SelectDevice,
    Restore1080,
    Try4K30,
    Try4K60,
    ShowDiagnostics,
    ShowShortcuts,
    CheckUpdates,
    ShowAbout,
    Exit,
    OpenAndroidPhoneSource,
    ShowTroubleshooting,
    ShowFeedback,
    ShowAccount,
    ShowPro,
    ShowSingleView,
    ShowDirector,
    OpenLightStudio,
    ShowV2Guide,
    ReviewOnboarding,
    OpenComposition,
    DirectorUndo,
    DirectorRedo,
    DirectorAddScene,
    DirectorRenameScene,
    DirectorAddSources,
    DirectorOutput,
    DirectorPromote,
    DirectorInspect,
    TogglePreviewFit,
    OpenFeatureSearch,
    ToggleSimpleLayout,
    OpenBeauty,
    ShowQuickStart
}

public enum ApplicationRestartRequestResult
{
    Scheduled,
    AlreadyScheduled,
    Failed
}

internal enum AudioCallbackHealth
{
    Waiting,
    Progressing,
    Stalled
}

public enum CaptureCardPromptSelectionKind
{
    None,
    Selected,
    Ambiguous,
    Usb2OnlyDeferred
}

public enum CaptureFormatEvidenceAuthority
{
    Unavailable,
    Request,
    BackendReadback,
    DeliveredFrame
}

public enum CaptureFormatEvidenceOwnerKind
{
    None,
    CaptureSession,
    PhoneSource
}

public enum CaptureFrameContentState
{
    Unavailable,
    Normal,
    NearBlack
}

internal enum CaptureSelectionPublicationKind
{
    Automatic,
    Explicit
}

public enum CaptureSignalHealthState
{
    Waiting,
    FlowingUnverified,
    DegradedFps,
    Stalled,
    Healthy
}

/// <summary>
/// ManualReview is listed first, so it, not None, is the zero default that an uninitialised field
/// of this type holds.
/// </summary>
public enum ClaimRecovery
{
    ManualReview,
    None
}

public enum CompanionSource
{
    BrandString,
    VidPid
}

internal enum DeliveredFrameAttemptClassification
{
    NotForAttempt,
    FreshNot4k,
    Fresh4k
}

public enum DesktopNavigationDestination
{
    Settings,
    Adjustment,
    Account,
    Pro,
    Link,
    LightStudio,
    Guide,
    Onboarding,
    Composition
}

public enum DowngradeReason
{
    LeaseExpired,
    CompanionLost,
    Logout,
    IdentitySwitch,
    GraceExhausted
}

public enum EntitlementAxis
{
    Commercial,
    Hardware
}

public enum EntitlementStatus
{
    Granted,
    Grace,
    Revoked
}

public enum FirstRunAudience
{
    New,
    Upgrade,
    Replay
}

/// <summary>
/// Members are lowercase, so ToString yields and a case-sensitive Enum.Parse accepts exactly these
/// lowercase spellings.
/// </summary>
public enum FirstRunStep
{
    welcome,
    connect,
    device,
    entries,
    membership,
    finish
}

/// <summary>
/// Available is member 0, so a default-initialised state reads as Available, not as one of the
/// failure states.
/// </summary>
internal enum GpuBudgetSampleState
{
    Available,
    NoFreshSample,
    Pending,
    IncompleteCoverage,
    Stale,
    Invalid,
    QueryFailed
}

public enum IosWdaPreflightCode
{
    NotRun,
    AccessDenied,
    MediaUnavailable,
    TransportMismatch,
    PeerPlatformMismatch,
    HostRejected,
    PortRejected,
    StatusUnavailable,
    StatusInvalid,
    WdaNotReady,
    DeviceInfoUnavailable,
    DeviceInfoInvalid,
    DeviceIdentityMissing,
    MediaBindingChanged,
    ReadyForDeviceConfirmation
}

/// <summary>
/// The only member is TcpLan, so every value of this type, including the default, is TcpLan.
/// </summary>
public enum PririliaLinkConnectionTransport
{
    TcpLan
}

public enum PririliaLinkDeviceDirectorySessionState
{
    Connected,
    Connecting,
    Interrupted
}

public enum PririliaLinkDeviceDirectoryState
{
    Active,
    Connecting,
    Interrupted,
    AvailablePaired,
    AvailableUnpaired,
    PairedOffline
}

public enum PririliaLinkHubAudioSignal
{
    Unknown,
    Waiting,
    Receiving,
    Unavailable
}

public enum PririliaLinkHubPictureState
{
    Hidden,
    Connecting,
    Securing,
    Authenticating,
    WaitingForFirstFrame,
    Streaming,
    Interrupted,
    LivePririliaLinkAdb,
    LocalPreview
}

public enum PririliaLinkHubSecurityState
{
    Hidden,
    Securing,
    Encrypted,
    Compatibility
}

internal enum PririliaLinkProfilePersistenceDrainOutcome
{
    Succeeded,
    TimedOut,
    Failed
}

/// <summary>
/// Backed by a byte with explicit values 1 and 2, so each version fits in one byte. Zero has no
/// name, so default(PririliaLinkProtocolVersion) matches neither version.
/// </summary>
public enum PririliaLinkProtocolVersion : byte
{
    LegacyV1 = 1,
    SecureV2 = 2
}

/// <summary>
/// PairingOnly is value 0 and therefore the default; Tls13Pinned must be set explicitly.
/// </summary>
public enum PririliaLinkSecurityMode
{
    PairingOnly,
    Tls13Pinned
}

public enum PririliaLinkSessionStage
{
    Idle,
    Connecting,
    Securing,
    Authenticating,
    AwaitingMedia,
    Streaming,
    Closed,
    Failed
}

/// <summary>
/// Count is last with value 3, which equals the number of members before it. A new operation must
/// go before Count to keep that equality.
/// </summary>
public enum LifecycleLatencyOperation
{
    ManagedCaptureStop,
    DeviceEnumeration,
    OwnerSwitchAdmission,
    Count
}

/// <summary>
/// As with the operation enum, Count (3) equals the number of owner kinds listed before it.
/// </summary>
public enum LifecycleLatencyOwnerKind
{
    CapturePipeline,
    DeviceWatcher,
    DeviceSwitch,
    Count
}

internal enum ManagedFrameReaderOutputMode
{
    Bgra8,
    Native
}

internal enum ManagedFrameReaderStartFailure
{
    None,
    OutputFormatNotSupported,
    Other
}

public enum ManagedMediaCaptureOwnerLeaseKind
{
    PrimaryInitialize,
    TemporaryEnumeration
}

public enum MediaFinalizationStatus
{
    Succeeded,
    Failed,
    TimedOut
}

public enum MembershipBadgeKind
{
    Free,
    Pro,
    Trial,
    Grace
}

public enum MembershipOfferMode
{
    ChoosePlan,
    UpgradeToUltra,
    ManageCurrent
}

public enum MembershipReconciliationResult
{
    Verified,
    Pending,
    Interrupted
}

/// <summary>
/// SoftwareFallback is listed first, so an unset value of this type means SoftwareFallback.
/// </summary>
public enum NativeStartPath
{
    SoftwareFallback,
    NativeCore
}

public enum PhoneControlOwner
{
    None,
    Manual,
    AI
}

public enum PhoneSourceEntryState
{
    Idle,
    Connecting,
    WaitingForVideo,
    Connected,
    Error,
    AddSource
}

public enum PhoneSourceStopDisposition
{
    StaleOwner,
    RetireOwnerOnly,
    StopPublishedPhoneSource
}

public enum PlannedCaptureLaunchClaimStatus
{
    None,
    Claimed,
    WrongDevice,
    SameSourceProcess,
    LoopPrevented,
    Expired,
    MissingCapabilities,
    Corrupt,
    PersistenceFailure
}

/// <summary>
/// Values start at 1, so the zero default names neither owner.
/// </summary>
internal enum PortraitBeautyAnalysisOwner
{
    SingleView = 1,
    Director = 2
}

public enum PortraitBeautyState
{
    Disabled,
    NoSource,
    Unsupported,
    WaitingForFace,
    Active,
    Error
}

/// <summary>
/// FaceBounds and SparseFivePoint use separate bits, so a provider with both has FaceBounds |
/// SparseFivePoint, value 3. HasFlag tests each bit on its own, and None (0) means neither bit is
/// set.
/// </summary>
[Flags]
internal enum PortraitLandmarkCapabilities
{
    None = 0,
    FaceBounds = 1,
    SparseFivePoint = 2
}

/// <summary>
/// Numbered 1 to 5, so the zero default names no point.
/// </summary>
internal enum PortraitLandmarkPointKind
{
    LeftEye = 1,
    RightEye = 2,
    NoseTip = 3,
    MouthLeft = 4,
    MouthRight = 5
}

internal enum PortraitLandmarkRunStatus
{
    Success,
    Busy,
    Unavailable,
    InvalidRequest,
    InvalidResult,
    Cancelled,
    Failed
}

public enum PreviewFlowState
{
    Idle,
    WarmingUp,
    Flowing,
    Stalled,
    Occluded
}

public enum ReconciliationTriggerType
{
    LeaseExpired,
    CompanionLost,
    Logout,
    AccountSwitch
}

internal enum RecoveryStartResult
{
    Started,
    InFlight,
    Exhausted
}

public enum RegistrationTrialEntry
{
    SignIn,
    Claim
}

internal enum ResourcePressureReason
{
    None,
    Cpu,
    SystemMemory,
    ProcessPrivateMemory,
    ProcessHandles,
    Gen2Collections,
    FinalizerBacklog,
    GpuBudget
}

/// <summary>
/// Values 0, 1 and 2 follow the listed order, so numeric comparisons between stages follow this
/// order too.
/// </summary>
internal enum ResourcePressureStage
{
    Normal,
    Constrained,
    Critical
}

public enum RestartAdmission
{
    Allow,
    SuppressLoop
}

/// <summary>
/// Each modifier is its own power of two, so modifiers combine without clashing: Control | Shift is
/// 3 and Control | Shift | Alt is 7.
/// </summary>
[Flags]
public enum ShortcutModifiers
{
    None = 0,
    Control = 1,
    Shift = 2,
    Alt = 4
}

public enum StartupExperience
{
    FullOnboarding,
    FeatureGuide,
    Workspace
}

public enum StudioOutputHealthState
{
    Idle,
    Unverified,
    Warming,
    Flowing,
    Degraded,
    Stalled,
    Hidden,
    Unavailable,
    Faulted
}

internal enum StudioOutputLifetimeSlot
{
    Recording,
    Live,
    Replay,
    VirtualCamera
}

internal enum StudioOutputTerminalState
{
    Stopped,
    Saved,
    Faulted,
    Detached,
    BudgetExceeded
}

public enum StudioPreviewContent
{
    Unknown,
    Draft,
    Applied
}

internal enum StudioPrimarySelectionDecision
{
    ReuseLiveOwner,
    RejectOutputOwner,
    RequestSwitch
}

internal enum StudioResourcePressureAction
{
    None,
    PauseAutomaticHighlights,
    StopReplayAfterCurrentSave
}

public enum ToolbarLayoutMode
{
    Wide,
    Compact,
    Narrow
}

public enum UsbDiscoveryState
{
    Idle,
    Refreshing,
    Available,
    Failed,
    ResourcesMissing,
    Preparing,
    Launching
}

public enum UsbGuideStage
{
    Cable,
    Detecting,
    Authorize,
    Offline,
    Choose,
    Waiting,
    Visible,
    Failed,
    Resources,
    Unknown,
    ConnectionFailed
}

/// <summary>
/// Lowercase members, like the first-run steps, so their ToString text is lowercase and Enum.Parse
/// with default case sensitivity needs that exact text.
/// </summary>
public enum V2GuideFeature
{
    director,
    pictureEditing,
    mediaSources,
    audioMix,
    output,
    link,
    lightStudio,
    membership,
    previewWindows,
    deviceSetup,
    scenes,
    draftPublish,
    cropResize,
    videoPlayback,
    microphone,
    systemAudio,
    localMonitor,
    outputQuality,
    globalRecording,
    liveStreaming,
    webPurchase,
    concurrentOutputs,
    independentAudio,
    virtualCamera
}

/// <summary>
/// Also lowercase: ToString gives "opened" or "learned".
/// </summary>
public enum V2GuideMilestone
{
    opened,
    learned
}

internal enum VirtualCameraPresentationState
{
    Off,
    Transitioning,
    Ready,
    Failed
}

internal enum WindowsDesktopSenderQuality
{
    Smooth,
    Clear,
    Ultra
}

public enum WindowsMembershipDeniedAction
{
    Upgrade,
    RefreshAuthorization
}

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

/// <summary>
/// Free 0, Pro 1 and Ultra 2, so numeric comparison follows this listed order.
/// </summary>
public enum WindowsMembershipTier
{
    Free,
    Pro,
    Ultra
}
