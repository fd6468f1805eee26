/*
 * Holds the state of a dialog that derives from ContentDialog and implements IDisposable. All of
 * it is field declarations: service references and delegates that are fixed during construction,
 * mutable flags, counters and timestamps, and references to the dialog's visual elements. The
 * section names cover desktop sharing, Wi-Fi and USB receive routes, QR panels, connection
 * statistics and a membership notice. Fields without an initializer start at the language default:
 * false, zero or null.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    private bool _segmentSyncing;

    /// <summary>
    /// Nullable and readonly: it may hold null, and whatever value it gets during construction
    /// stays the same for the dialog's whole lifetime.
    /// </summary>
    private readonly XamlRoot? _ownerRoot;
    /// <summary>
    /// Readonly and non-nullable, so it keeps one DispatcherQueue reference from construction
    /// onward.
    /// </summary>
    private readonly DispatcherQueue _dialogDispatcher;
    private bool _hasLoaded;

    private bool _presentationReady;

    /// <summary>
    /// These three collaborators are readonly, so every use within one dialog instance goes through
    /// the same service objects and the same recording predicate.
    /// </summary>
    private readonly AndroidPhoneSourceService _service;
    private readonly CaptureService _captureService;
    /// <summary>
    /// A delegate rather than a stored bool, so each call reads the value as it is at that moment
    /// instead of a copy taken at construction.
    /// </summary>
    private readonly Func<bool> _isRecording;

    /// <summary>
    /// Readonly delegate that takes a string, an int, a string, a pending profile, a long and a
    /// cancellation token, and asynchronously returns a route lease. Being readonly, it cannot be
    /// replaced after construction.
    /// </summary>
    private readonly Func<string, int, string, PririliaLinkPendingProfile, long, CancellationToken, Task<PririliaLinkQuickPairRouteLease>> _productionReceiver;
    /// <summary>
    /// Same return type as the delegate above, but its inputs are a secure invitation, a resolved
    /// identity, a long and a cancellation token.
    /// </summary>
    private readonly Func<PririliaLinkSecureInvitation, PririliaLinkQuickPairResolvedIdentity, long, CancellationToken, Task<PririliaLinkQuickPairRouteLease>> _productionSecureReceiver;
    /// <summary>
    /// These parameterless delegates are evaluated when invoked, so each call returns current
    /// status, ownership and metrics rather than values captured when the dialog was built.
    /// </summary>
    private readonly Func<AndroidPhoneSourceStatus> _productionStatus;
    private readonly Func<bool> _productionOwnerCurrent;
    /// <summary>
    /// Plain readonly flag, fixed at construction.
    /// </summary>
    private readonly bool _allowPrimaryUsbSetup;
    private readonly Func<PririliaLinkConnectionSnapshot> _productionMetrics;
    /// <summary>
    /// Unlike the delegates above it is neither readonly nor non-nullable, so it can be set or
    /// cleared after construction.
    /// </summary>
    private AndroidPhonePairingEndpoint? _trustedReconnectEndpoint;

    /// <summary>
    /// The task and its cancellation source are both nullable and reassignable, so they can be null
    /// at any point and must be checked before use.
    /// </summary>
    private Task? _sessionTask;
    private CancellationTokenSource? _sessionTaskCts;
    private long _quickPairRefreshGeneration;
    /// <summary>
    /// Marked volatile, unlike every other flag here. Every read sees the most recent write from
    /// any thread, and the runtime may not cache or reorder the access past other volatile
    /// operations.
    /// </summary>
    private volatile bool _isClosed;
    private bool _focusedCaptureCard;
    private bool _refreshInFlight;
    private bool _usbRefreshInFlight;
    private bool _usbCardLaunchInFlight;
    /// <summary>
    /// Explicitly initialised to Idle, so a new dialog starts in that state before any other code
    /// runs.
    /// </summary>
    private UsbDiscoveryState _usbDiscoveryState = UsbDiscoveryState.Idle;
    private string? _requestedUsbCardSerial;
    private string? _usbConnectionFailureSerial;
    private bool _sessionBusy;
    /// <summary>
    /// These in-flight markers are declared as int, while the flags just above are bool. All four
    /// start at zero.
    /// </summary>
    private int _sessionLaunchInFlight;
    private int _sessionRetryInFlight;
    private int _sessionSwitchInFlight;
    private int _wirelessPairInFlight;
    /// <summary>
    /// These long counters and revisions all start at zero. The long type gives them a range far
    /// larger than int.
    /// </summary>
    private long _nextQuickPairDestinationGeneration;
    private long _activeQuickPairDestinationGeneration;
    private long _credentialLoadGeneration;
    private long _credentialRouteRevision;
    private long _credentialSnapshotRevision;
    private long _wirelessSettingsRevision;
    private bool _selectedUsbDeviceIsReady;
    /// <summary>
    /// Nullable state snapshots that default to null.
    /// </summary>
    private WindowsDesktopSenderState? _lastDesktopSenderState;
    private AndroidPhoneSourceState? _lastPririliaLinkState;
    /// <summary>
    /// Nullable timestamps that default to null. DateTime does not enforce UTC by itself: the Kind
    /// carried by each stored value decides how it compares.
    /// </summary>
    private DateTime? _desktopShareStartedAtUtc;
    private DateTime? _pririliaAttemptStartedAtUtc;
    private string? _pririliaAttemptRoute;
    private bool _pririliaWasStreaming;
    private bool _quickPairConnected;
    private long _desktopSecureQrGeneration;

    private RecentEndpoint? _selectedRecentCredential;

    /// <summary>
    /// Nullable completion source whose awaitable task finishes with a bool once some other code
    /// sets a result. It is null by default.
    /// </summary>
    private TaskCompletionSource<bool>? _sessionSwitchConfirmation;

    private MembershipGateNotice? _membershipGateNotice;
    /// <summary>
    /// Nullable notice and timer pair that default to null.
    /// </summary>
    private DispatcherTimer? _membershipGateTimer;

    private string? _presenceDiscoveryId;

    /// <summary>
    /// These visual element references are neither readonly nor initialised here, so each holds
    /// null until something assigns it, and they can be reassigned later.
    /// </summary>
    private ScrollViewer LinkContentScrollViewer;
    private StackPanel LinkSurfaceRoot;
    private InfoBar MembershipGateInfoBar;
    private Border SessionSwitchConfirmationPanel;
    private TextBlock RoleTitleText;
    private SelectorBar RoleSelectorBar;
    private TextBlock FocusedRoleText;
    private TabView RoleTabView;
    private Border LinkStatusCard;
    private Button StopButton;
    private Border SourceVerificationCard;
    private Expander CompatibilityGuideExpander;
    private Expander CaptureCardPanel;
    private TextBlock NewFeatureGuideText;
    private TextBlock StepsText;
    private TextBlock CompatibilityGuideSubtitleText;
    private TextBlock CompatibilityWirelessTitleText;
    private TextBlock CompatibilityWirelessText;
    private TextBlock CompatibilityDesktopTitleText;
    private TextBlock CompatibilityDesktopText;
    private TextBlock CompatibilityAndroidTitleText;
    private TextBlock CompatibilityAndroidText;
    private TextBlock CompatibilityAppleTitleText;
    private TextBlock CompatibilityAppleText;
    private TextBlock CompatibilityControlTitleText;
    private TextBlock CompatibilityControlText;
    private TextBlock CompatibilityMatrixNoteText;
    private TextBlock CaptureCardIntroText;
    private TextBlock CaptureCardStoreHintText;
    private Button CaptureCardMainPreviewButton;
    private Button CaptureCardStoreButton;
    private TextBlock CaptureCardStepOneText;
    private TextBlock CaptureCardStepTwoText;
    private TextBlock CaptureCardStepThreeText;
    private TextBlock SourceVerificationTitleText;
    private TextBlock SourceVerificationSubtitleText;
    private TextBlock VerificationDeviceLabelText;
    private TextBlock VerificationDeviceText;
    private TextBlock VerificationVideoLabelText;
    private TextBlock VerificationVideoText;
    private TextBlock VerificationAudioLabelText;
    private TextBlock VerificationAudioText;
    private TextBlock VerificationLinkLabelText;
    private TextBlock VerificationLinkText;
    private Expander ConnectionStatisticsExpander;
    private TextBlock ConnectionStatisticsHeaderText;
    private PririliaLinkConnectionStatistics DialogPririliaLinkStatistics;
    private ProgressRing StatusProgress;
    private TextBlock StatusText;
    private TextBlock ResourcePathText;
    private TextBlock StatusGlyph;
    private TabViewItem ShareDesktopTab;
    private TabViewItem WifiTab;
    private TabViewItem UsbTab;
    private Expander UsbSetupExpander;
    private Expander WirelessDebugExpander;
    private StackPanel UsbControlsPanel;
    private TextBlock UsbControlsTitleText;
    private Border ControlLockedPanel;
    private StackPanel ControlActionsPanel;
    private TextBlock ControlPreviewHintText;
    private TextBlock TransferStatusText;
    private Button PasteClipboardButton;
    private Button SendFilesButton;
    private Button InstallApkButton;
    private TextBox ControlTextBox;
    private Button SendTextButton;
    private Button BackButton;
    private Button HomeButton;
    private Button RecentButton;
    private TextBlock ControlLockedText;
    private Border ControlTierBadge;
    private TextBlock ControlTierBadgeText;
    private TextBlock WirelessDebugStepsText;
    private TextBox WirelessConnectAddressTextBox;
    private Button WirelessPairButton;
    private TextBlock WirelessPairStatusText;
    private TextBox WirelessPairAddressTextBox;
    private PasswordBox WirelessPairCodePasswordBox;
    private TextBlock UsbStepCableText;
    private TextBlock UsbStepDebugText;
    private TextBlock UsbStepAuthorizeText;
    private TextBlock UsbStepConnectText;
    private TextBlock UsbAudioStatusText;
    private TextBlock UsbAudioNoteText;
    private Button UsbConnectButton;
    private Button RefreshButton;
    /// <summary>
    /// Custom panel types from the application's own controls namespace, written with full
    /// qualification, sit among the standard WinUI elements.
    /// </summary>
    private SelvoNor.Controls.PririliaLinkUsbDevicesPanel UsbDevicesPanel;
    private ComboBox UsbDeviceComboBox;
    private ComboBox UsbQualityComboBox;
    private ComboBoxItem ClearQualityItem;
    private ComboBoxItem SmoothQualityItem;
    private ComboBoxItem UltraQualityItem;
    private SelectorBar ReceiveRouteSelectorBar;
    private TabView ReceiveRouteTabView;
    private TabViewItem QuickPairTab;
    private TabViewItem ManualTab;
    private SelvoNor.Controls.PririliaLinkConnectionGuide ManualFlowGuide;
    private TextBlock ManualFallbackText;
    private ComboBox RecentEndpointsComboBox;
    private Button LinkConnectButton;
    private TextBlock ManualSecurityText;
    private TextBlock WifiControlNoteText;
    private TextBox HostTextBox;
    private NumberBox PortNumberBox;
    private PasswordBox PairingCodeTextBox;
    private TextBlock DiscoveryTitleText;
    private StackPanel DiscoveredDevicesPanel;
    private TextBlock DiscoveryHintText;
    private TextBlock LinkGuideText;
    private Grid QuickPairLayout;
    private TextBlock QuickPairHintText;
    private Button QuickPairRefreshButton;
    private Border QuickPairConnectedPanel;
    private TextBlock QuickPairConnectedTitleText;
    private TextBlock QuickPairConnectedSecurityText;
    private TextBlock QuickPairConnectedDeviceLabelText;
    private TextBlock QuickPairConnectedDeviceText;
    private TextBlock QuickPairConnectedVideoLabelText;
    private TextBlock QuickPairConnectedVideoText;
    private StackPanel QuickPairQrColumn;
    private StackPanel QuickPairCopyColumn;
    private SelvoNor.Controls.PririliaLinkConnectionGuide ReceiveFlowGuide;
    private TextBlock QuickPairNetworkHintText;
    private TextBlock QuickPairErrorText;
    private ProgressRing QuickPairProgress;
    private Border QuickPairQrPanel;
    private Image QuickPairQRCode;
    private TextBlock QuickPairTitleText;
    private SelectorBarItem QuickPairSegment;
    private SelectorBarItem ManualSegment;
    private SelvoNor.Controls.PririliaLinkConnectionGuide ShareFlowGuide;
    private Border ShareDesktopProPanel;
    private TextBlock ShareDesktopBetaNoteText;
    private TextBlock ShareDesktopProText;
    private Button ShareDesktopProButton;
    private Grid ShareDesktopSettingsGrid;
    private Grid ShareDesktopConnectionPanel;
    private TextBlock ShareDesktopReceiverCountText;
    private TextBlock ShareDesktopNearbyReceiversText;
    private TextBlock ShareDesktopLimitText;
    private TextBlock ShareDesktopSecurityText;
    private Border ShareDesktopSecureQrPanel;
    private TextBlock ShareDesktopErrorText;
    private Button ShareDesktopStartButton;
    private Button ShareDesktopStopButton;
    private ProgressRing ShareDesktopProgress;
    private TextBlock ShareDesktopSecureQrTitleText;
    private Image ShareDesktopSecureQRCode;
    private TextBlock ShareDesktopSecureQrHintText;
    private TextBlock ShareDesktopCodeLabelText;
    private TextBlock ShareDesktopCodeText;
    private TextBlock ShareDesktopAddressLabelText;
    private TextBlock ShareDesktopAddressText;
    private ComboBox ShareDesktopDisplayComboBox;
    private ComboBox ShareDesktopQualityComboBox;
    private ComboBoxItem ShareDesktopSmoothQualityItem;
    private ComboBoxItem ShareDesktopClearQualityItem;
    private ComboBoxItem ShareDesktopUltraQualityItem;
    private Button ShareDesktopHelpButton;
    private TextBlock ShareDesktopStepsTitleText;
    private TextBlock ShareDesktopStepOneText;
    private TextBlock ShareDesktopStepTwoText;
    private TextBlock ShareDesktopStepThreeText;
    private TextBlock ShareDesktopTitleText;
    private TextBlock ShareDesktopIntroText;
    private SelectorBarItem ShareRoleSegment;
    private SelectorBarItem WifiRoleSegment;
    private SelectorBarItem UsbRoleSegment;
    private TextBlock SessionSwitchConfirmationText;
    private Button ConfirmSessionSwitchButton;
    private Button CancelSessionSwitchButton;
    private TextBlock SubtitleText;
    private Button PhoneAIButton;
    private TextBlock PhoneAIEntryTitleText;
    private FontIcon PhoneAIEntryIcon;
    private TextBlock PhoneAIEntryModeTitleText;
    private TextBlock PhoneAIEntryStatusText;
    private FontIcon PhoneManualEntryIcon;
    private TextBlock PhoneManualEntryTitleText;
    private TextBlock PhoneManualEntryStatusText;
    private TextBlock LinkTitleText;
    private TextBlock PreviewBadgeText;
    /// <summary>
    /// Last element reference. It is a Button, so it can raise Click, which a TextBlock cannot.
    /// </summary>
    private Button MembershipGateInfoBarAction;
}
