/*
 * Declares the state of a view model built on the MVVM Toolkit's ObservableObject. The state
 * covers capture device selection and formats, recording and audio, highlights and replay, update
 * notices, LUT looks, membership badges and a studio or director mode. Fields marked
 * [ObservableProperty] become public properties through the toolkit's source generator, and
 * NotifyPropertyChangedFor adds notifications for dependent properties. Plain fields hold state
 * that no binding sees directly: generation and epoch counters, cancellation sources, lock objects
 * and SemaphoreSlim gates that order or abandon overlapping async work. The class implements both
 * IDisposable and IAsyncDisposable, and a few fields hold dispose state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Entitlement;
using SelvoNor.Lut;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UwpMediaSource = Windows.Media.Core.MediaSource;
using WinRT.Interop;
namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// These beauty fields are plain fields without [ObservableProperty], so assigning one raises
    /// no change notification by itself; like every bool field, the flags start false.
    /// </summary>
    private bool _beautyEnabled;
    private PortraitBeautyRecipeV2 _beautyRecipe;
    private string _beautyPresetId;
    private PortraitBeautyStatus _beautyStatus;
    private bool _beautyInitialized;
    private bool _beautyConfiguredPro;
    private bool _isLoading;
    /// <summary>
    /// Readonly, so the dispatcher queue held by this instance cannot be replaced after
    /// construction; a DispatcherQueue runs queued callbacks on the thread it belongs to.
    /// </summary>
    private readonly DispatcherQueue _dispatcherQueue;

    // Services
    private readonly DeviceWatcherService _deviceWatcher;
    private readonly CaptureService _captureService;
    private readonly RecordingService _recordingService;
    private CreationReservation? _singleRecordingReservation;
    private int _captureOutputAdmissionClosed;
    private readonly ScreenshotService _screenshotService;
    private readonly AudioService _audioService;
    private readonly GifMakerService _gifMakerService;
    private readonly GameTimerService _gameTimer;
    private readonly HighlightDetectionService _highlightDetection;
    private readonly InstantReplayService _instantReplay;
    private readonly SystemMonitorService _systemMonitor;
    private readonly WatermarkService _watermarkService;
    private readonly SignalSleepDetectionService _signalSleep;
    private readonly EntitlementStore _entitlementStore;
    private readonly EntitlementReconciliationService _entitlementReconciliation;
    private readonly SessionAccessTokenProvider _accessTokenProvider;
    private readonly FirstFrameActivationReporter _firstFrameActivation;
    private readonly EntitlementSync _entitlementSync;
    /// <summary>
    /// Both semaphores are readonly and not initialized inline, so they can only be assigned in a
    /// constructor, and their initial and maximum counts are set there.
    /// </summary>
    private readonly SemaphoreSlim _entitlementSyncGate;
    private readonly AccountProfileClient _accountProfileClient;
    private readonly IPurchaseFlightStore _purchaseFlightStore;
    private readonly SemaphoreSlim _purchaseRecoveryGate;
    private readonly DpapiTokenStore _accountTokenStore;
    private readonly AccountEndpointResolver _accountEndpointResolver;
    /// <summary>
    /// Each generation counter sits beside a cancellation source for the same kind of request, one
    /// pair for profile refreshes and one for membership refreshes.
    /// </summary>
    private int _profileRefreshGeneration;
    private CancellationTokenSource? _profileRequestCts;
    private int _membershipRefreshGeneration;
    private CancellationTokenSource? _membershipRequestCts;
    /// <summary>
    /// A dedicated readonly lock object, so every lock statement on it uses the same instance, and
    /// outside code cannot contend for it the way it could when locking on this.
    /// </summary>
    private readonly object _membershipRequestGate = new();
    private UserDataSessionProjection? _userDataSession;
    private long _userDataEpoch;
    /// <summary>
    /// volatile makes each read see the most recent write from any thread and stops the value from
    /// being cached in a register, but a check followed by an action on the flag is still not
    /// atomic.
    /// </summary>
    private volatile bool _userDataDisposed;
    private readonly UserDataCoordinator _userDataCoordinator;
    /// <summary>
    /// Created by its field initializer, so the frame health tracker exists as soon as the object
    /// is constructed.
    /// </summary>
    private readonly UserDataPreviewFrameHealth _userDataFrameHealth = new();
    private bool _userDataWindowActive;
    private bool _userDataActivityFinishing;
    /// <summary>
    /// Lazy defers building the transport until Value is first read, so an instance that never
    /// reads it never builds a transport.
    /// </summary>
    private readonly Lazy<UserDataHttpTransport> _userDataTransport;
    private UserDataUiState _userDataState = UserDataUiState.Hidden;
    /// <summary>
    /// UISettings is the WinRT object that exposes system UI preferences such as AnimationsEnabled;
    /// it is created inline and kept for the object's life.
    /// </summary>
    private readonly Windows.UI.ViewManagement.UISettings _motionSettings = new();
    private bool _systemReduceMotion;
    /// <summary>
    /// Keyed by a bool, so the cache can hold at most two entries; each entry pairs a timezone
    /// string with the formatter built for it.
    /// </summary>
    private readonly Dictionary<bool, (string Timezone, Windows.Globalization.DateTimeFormatting.DateTimeFormatter Formatter)> _userDataClockFormatters = new();

    // State
    private string? _lastCaptureCardName;
    /// <summary>
    /// The list reference is volatile, so a reader sees the most recently published list, but two
    /// reads can return two different lists; one read per use keeps the view consistent.
    /// </summary>
    private volatile IReadOnlyList<CaptureDeviceIdentity>? _presentCaptureDevices;
    /// <summary>
    /// A separate flag, so a snapshot that is not yet known can be told apart from a known snapshot
    /// that happens to be empty.
    /// </summary>
    private volatile bool _presentCaptureDevicesSnapshotKnown;
    /// <summary>
    /// Built with a 250 ms minimum interval and Stopwatch.GetTimestamp as its clock; Stopwatch
    /// timestamps are monotonic ticks, so a change to the system clock does not shift the interval.
    /// </summary>
    private readonly MinimumIntervalGate _automaticRescanGate =
        new(TimeSpan.FromMilliseconds(250), System.Diagnostics.Stopwatch.GetTimestamp);
    private string? _lastCaptureCardDevicePath; // 稳定标识，用于采集卡重枚举后重新匹配
    private bool _isDeviceSwitching;
    private bool _isShowingDeviceDialog;
    private int _automaticVideoSelectionDepth;
    private bool _suppressDeviceSelectionStart;
    private string? _declinedDeviceName;
    private string? _declinedDevicePath;
    private bool _switchPromptDismissedThisSession;
    private CaptureDevice? _pendingDeviceSwitch;
    private bool _pendingDeviceSwitchIsExplicit;
    private bool _isUpdatingAudioUI;
    private CancellationTokenSource? _disconnectDebounceCts;   // 帧空档消抖 CTS
    private CancellationTokenSource? _newCaptureCardPromptCts;
    private long _newCaptureCardPromptGeneration;
    private bool _streamingLostInProgress;                      // 防止流式断开通知重入
    private bool _recoveryInProgress;                           // 防止设备丢失 + 流式断开双通道重入
    private int _nativeAudioFallbackInFlight;
    /// <summary>
    /// Two separate gates with the same default attempt limit, so managed audio recovery and native
    /// audio reconnects each use up their own attempts.
    /// </summary>
    private readonly BoundedRecoveryGate _managedAudioRecoveryGate =
        new(BoundedRecoveryGate.DefaultMaxAttempts);
    private readonly BoundedRecoveryGate _nativeAudioReconnectGate =
        new(BoundedRecoveryGate.DefaultMaxAttempts);
    private readonly CaptureSessionRecoveryEpochGate _captureSessionRecoveryEpochGate = new();
    /// <summary>
    /// An initial and maximum count of 1 makes this semaphore a mutex that can be awaited through
    /// WaitAsync; releasing it more times than it was acquired throws SemaphoreFullException.
    /// </summary>
    private readonly SemaphoreSlim _captureTransitionGate = new(1, 1);
    private readonly CaptureSelectionIntentGate _captureSelectionIntentGate = new();
    /// <summary>
    /// Built with the throttle's default failure interval in milliseconds, and readonly, so one
    /// throttle instance serves the whole life of the object.
    /// </summary>
    private readonly DuplicateEventThrottle _captureFailureTelemetryThrottle =
        new(DuplicateEventThrottle.DefaultFailureIntervalMilliseconds);
    private readonly CaptureAutoRecoveryCycle _captureAutoRecoveryCycle = new();
    private long _managedAudioRecoveryGeneration;
    private string _managedAudioRecoveryDeviceIdentity = string.Empty;
    /// <summary>
    /// The toolkit generates a public IsRefreshingDevices property whose setter skips equal values,
    /// raises the changing and changed notifications and calls the partial
    /// OnIsRefreshingDevicesChanging and OnIsRefreshingDevicesChanged hooks.
    /// </summary>
    [ObservableProperty] private bool _isRefreshingDevices;
    private long _frameReadySequence;                          // 单调递增帧计数器，用于重连本次连接是否收到新帧判定
    private long _mfAudioSequence;                             // 单调递增原生音频计数器
    private long _mfAudioObservedSessionGeneration;
    /// <summary>
    /// The int flag, the lock object and the stored task hold dispose state for both dispose
    /// interfaces; the flag is an int, which Interlocked compare-exchange accepts.
    /// </summary>
    private int _disposeStarted;
    private readonly object _disposeGate = new();
    private Task? _disposeTask;
    /// <summary>
    /// The static lambda captures no instance state and queries desktop access each time it is
    /// invoked, so the answer is never frozen at construction.
    /// </summary>
    private readonly Func<bool> _desktopLinkAccessProvider =
        static () => DesktopAccessManager.HasPaidOrTrialDesktopAccess();
    private int _manualRefreshInProgress;        // Interlocked 防止并发再扫描

    private const int ManualRescanEnumerationMaxAttempts = 32;
    private int _recoveryReassignInProgress;    // Interlocked 防止并发 RecoveryReassignToNextDevice
    /// <summary>
    /// DateTime fields hold DateTime.MinValue until they are assigned, so the time elapsed since
    /// them is very large before the first assignment.
    /// </summary>
    private DateTime _lastAutoRecoveredToastUtc; // 自动恢复后抑制设备丢失浮屏
    private DateTime _lastDisconnectedToastUtc;
    private string? _lastDisconnectedToastDeviceKey;
    private readonly object _disconnectedToastGate = new();
    private bool _startupVideoSelectionPending;
    private bool _initialVideoSelectionFinished;
    /// <summary>
    /// Readonly and not initialized inline, so the status timer can only be assigned in a
    /// constructor; a DispatcherTimer raises Tick on the UI thread that owns it.
    /// </summary>
    private readonly DispatcherTimer _statusTimer;
    private volatile bool _hlShadowRecordingBound;       // HL shadow capture 已绑定到当前录制文件
    private int _smartDegradePropertyUpdate;             // 降级由代码触发，避免 UI 用户意图再次清零
    /// <summary>
    /// A second one-slot semaphore, separate from the capture transition gate; holding one of them
    /// does not by itself block the other.
    /// </summary>
    private readonly SemaphoreSlim _singleViewReplayTransition = new(1, 1);
    private long _singleViewReplayUserIntent;
    private int _frameWatchdogRecoveryInFlight;
    private DateTimeOffset _nextLinkEntitlementRefresh;
    /// <summary>
    /// The generated SelectedVideoDevice setter compares values with
    /// EqualityComparer&lt;CaptureDevice?&gt;.Default, so assigning an equal device raises no
    /// notification and runs no changed hook.
    /// </summary>
    [ObservableProperty] private CaptureDevice? _selectedVideoDevice;
    [ObservableProperty] private CaptureDevice? _selectedAudioDevice;
    [ObservableProperty] private MediaFormat? _selectedFormat;
    [ObservableProperty] private double _selectedFps;
    [ObservableProperty] private UsbDeviceDetails? _usbDeviceDetails;   // USB 设备详情(芯片型号/供电等)
    /// <summary>
    /// 设备已拔出的「可见空状态」标记,让 UI 切换为空状态,提示用户设备已检测到拔出。
    /// </summary>
    [ObservableProperty] private bool _isDeviceDisconnected;
    [ObservableProperty] private string? _disconnectedDeviceName;  // 变为 null 表示无设备

    // Available formats and FPS
    [ObservableProperty] private ObservableCollection<MediaFormat> _availableFormats;
    /// <summary>
    /// Assigning a new collection raises a notification for the property, while items added to or
    /// removed from an existing collection are reported by the ObservableCollection itself through
    /// CollectionChanged.
    /// </summary>
    [ObservableProperty] private ObservableCollection<string> _availableFpsOptions;
    [ObservableProperty] private string? _selectedFpsOption;           // "auto" 或 "60"/"59.94"/…/"30"

    /// <summary>
    /// Annotates one video selection transition until the capture source and
    /// its audio companion reach a terminal success or failure state.
    /// </summary>
    private sealed class DeviceSwitchOperation
    {
        /// <summary>
        /// With required and init, every creation must set Generation, SourceName and
        /// SourceDevicePath in its object initializer, and none of them can change afterward.
        /// </summary>
        public required long Generation { get; init; }

        public required string SourceName { get; init; }

        public required string SourceDevicePath { get; init; }

        public bool AudioSideEffectAccepted { get; private set; }

        public void CaptureFailed() => AudioSideEffectAccepted = false;

        public void CaptureSucceeded() => AudioSideEffectAccepted = true;
    }

    /// <summary>
    /// The cancellation source, the int epoch and the current operation describe the device switch
    /// in progress; Interlocked.Increment on the epoch wraps from int.MaxValue to int.MinValue.
    /// </summary>
    private CancellationTokenSource? _deviceSwitchCts;
    private int _deviceSwitchEpoch;
    private DeviceSwitchOperation? _currentDeviceSwitchOperation;
    private bool _suppressFormatRestart;
    // Restart-loop re-entry guard.
    private bool _isRestarting;
    private MediaFormat? _pendingRestartFormat;
    private bool _hasUpdatedFormatFromCapture;

    // Recording / capture status
    [ObservableProperty] private bool _isCapturing;
    [ObservableProperty] private double _measuredFps;
    /// <summary>
    /// Setting SignalHealthState also raises PropertyChanged for StatusText and
    /// CaptureSignalStatusText, so bindings to those derived properties refresh even though those
    /// properties have no setters of their own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(CaptureSignalStatusText))]
    private CaptureSignalHealthState _signalHealthState;
    private long _signalHealthGeneration;
    private long _signalHealthSequence;
    private int _consecutiveHealthySignalSamples;
    /// <summary>
    /// Setting FrameContentState also re-notifies IsFrameContentWarningVisible and
    /// FrameContentWarningText, so the warning's visibility and text refresh together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFrameContentWarningVisible))]
    [NotifyPropertyChangedFor(nameof(FrameContentWarningText))]
    private CaptureFrameContentState _frameContentState;
    private long _frameContentGeneration;
    private long _frameContentSequence;
    private int _consecutiveNearBlackContentSamples;
    [ObservableProperty] private double _latencyMs;
    [ObservableProperty] private string _pixelFormat;
    [ObservableProperty] private string _colorSpace;
    [ObservableProperty] private int _actualFrameWidth;
    [ObservableProperty] private int _actualFrameHeight;
    private bool _hasShownResolutionMismatchToast;
    [ObservableProperty] private bool _isRecording;
    [ObservableProperty] private bool _isFinalizingRecording;
    [ObservableProperty] private bool _isRecordingPaused;
    [ObservableProperty] private string _recordingDuration;
    [ObservableProperty] private string _recordingFileSize;

    // Audio properties
    [ObservableProperty] private bool _isAudioEnabled;
    [ObservableProperty] private bool _isAudioMuted;
    [ObservableProperty] private bool _isAudioPassthroughEnabled;
    [ObservableProperty] private float _audioLevel;
    [ObservableProperty] private int _passthroughVolumePercent;

    // Game Mode & Filters
    [ObservableProperty] private bool _isGameMode;
    [ObservableProperty] private FilterPreset? _activeFilter;
    [ObservableProperty] private int _activeFilterIndex;
    [ObservableProperty] private ConsolePreset? _activeConsolePreset;

    // Toast (in-app notifications)
    [ObservableProperty] private string? _toastMessage;
    [ObservableProperty] private bool _isToastVisible;
    [ObservableProperty] private string? _toastFilePath;
    [ObservableProperty] private string? _toastActionText;
    /// <summary>
    /// Unlike the toast fields around it, the gate notice is not observable, so changing it alone
    /// refreshes no binding.
    /// </summary>
    private MembershipGateNotice? _toastGateNotice;
    [ObservableProperty] private bool _isGameTimerRunning;
    [ObservableProperty] private int _highlightCount;

    // Pririlia device
    [ObservableProperty] private bool _isPririliaDevice;
    private int _connectionGeneration;
    private int _appliedCompanionGeneration;
    private string? _companionDeviceKey;

    // Highlight detection
    [ObservableProperty] private bool _isHighlightDetectionEnabled;
    [ObservableProperty] private bool _isInstantReplayEnabled;
    [ObservableProperty] private bool _isInstantReplayRunning;

    [ObservableProperty] private bool _isHlHourlyLimitEnabled;
    [ObservableProperty] private int _hlHourlyLimitCount;

    [ObservableProperty] private RecordingMode _recordingMode;

    // Signal sleep detection
    [ObservableProperty] private bool _isSignalSleeping;

    // Highlight onboarding
    [ObservableProperty] private bool _showHighlightGuide;
    [ObservableProperty] private int _highlightGuideStep;

    // Fullscreen nudge (shown once when fullscreen starts)
    [ObservableProperty] private bool _showFullscreenNudge;
    private DispatcherTimer? _fullscreenNudgeTimer;

    // Settings
    [ObservableProperty] private int _selectedLanguageIndex;
    [ObservableProperty] private bool _hlAudioEnabled;
    [ObservableProperty] private bool _hlVisualEnabled;
    [ObservableProperty] private bool _hlAutoSave;
    [ObservableProperty] private bool _hlAutoSliceEnabled;
    [ObservableProperty] private bool _hlOcrEnabled;
    [ObservableProperty] private int _hlCooldownSeconds;
    [ObservableProperty] private int _hlExtendSeconds;
    [ObservableProperty] private int _hlExtendCountdown;
    private CancellationTokenSource? _hlExtendCts;
    [ObservableProperty] private int _previewScaleMode;               // 0=保持画幅, 1=充满窗口
    private const string PreviewScaleModeUserOverrideKey = "PreviewScaleModeUserOverride";
    [ObservableProperty] private bool _isAlwaysOnTop;            // 置顶控制
    [ObservableProperty] private int _hudPinMode;                // 0=常驻, 1=退出全屏后淡出
    [ObservableProperty] private bool _skipModeSwitchConfirm;   // 高光检测 / 画面回看二次确认抑制
    [ObservableProperty] private bool _organizeMediaByDate;     // 日期分类输出

    // Toast dismiss timer reference (for cancellation)
    private DispatcherTimer? _toastDismissTimer;
    private bool _toastInteractionActive;           // Hover 或 Flyout open 期间置 true, 暂停 dismiss timer
    private Action<ElementTheme>? _toastAction;     // 主题切换时需要执行的操作 (如重设图标)
    private readonly HighlightSliceNoticeGate _sliceNoticeGate = new();
    private int _sliceNoticeSubscribed;

    // Update info
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _hasUpdate;

    /// <summary>
    /// LatestVersion re-notifies only UpdateBadgeVersion, while HasUpdate, ForceUpdate and
    /// IsDeprecated re-notify both HasUpdateBadge and UpdateBadgeVersion; a version change by
    /// itself therefore leaves HasUpdateBadge bindings as they are.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private string? _latestVersion;

    [ObservableProperty] private string? _updateUrl;
    [ObservableProperty] private string? _updateArtifactUrl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _forceUpdate;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _isDeprecated;

    [ObservableProperty] private string? _updateMessage;
    [ObservableProperty] private string? _updateReleaseNotes;
    [ObservableProperty] private bool _isUpdatePreviewMode;
    /// <summary>
    /// Settings keys for the automatic update check; if a key string is renamed, values saved under
    /// the old string can no longer be read through it.
    /// </summary>
    private const string AutomaticUpdateCheckEnabledSetting = "update.autoCheck";
    private const string LastAutomaticUpdateCheckUtcSetting = "update.lastCheckedUtc";

    [ObservableProperty] private bool _isAutomaticUpdateCheckEnabled;
    [ObservableProperty] private string? _updateSha256;
    /// <summary>
    /// A long holds artifact sizes above int.MaxValue bytes, about 2 GiB, without overflow.
    /// </summary>
    [ObservableProperty] private long _updateSize;

    public const string DeviceDefaultModeFlag = "device_default_resolution_mode";
    /// <summary>
    /// 5000 ms gives the first-frame watchdog a five-second window.
    /// </summary>
    private const int FirstFrameWatchdogMs = 5000;

    // OBS 冲突检测
    [ObservableProperty] private bool _isObsConflictWarningVisible;
    [ObservableProperty] private string? _obsConflictWarningMessage;

    // 诊断快照: 采集健康 + 输入通道。
    private readonly DiagnosticProgressMonitor _diagnosticVideoProgress = new();
    private readonly DiagnosticProgressMonitor _diagnosticInputProgress = new();
    private long _lastDiagnosticSnapshotAt;

    [ObservableProperty] private bool _isHardwareGiftPromptVisible;

    private readonly LutPreviewController _lutPreviewController;
    private readonly LutOutputTransitionGate _lutOutputTransitionGate = new();
    private CanonicalLutPayload? _lutDraft;
    private CanonicalLutPayload? _lutCommitted;
    private string? _lutSelectedBuiltinId;
    private string? _lutCommittedBuiltinId;
    private float _lutStrength;
    private float _lutCommittedStrength;
    private bool _isLutEnabled;
    private bool _lutDraftDirty;
    private string _lutStatus = string.Empty;
    private int _lutOperationInFlight;
    private long _lutIntentGeneration;
    private AccountLoginEpoch? _lutLoginOwner;
    private AccountRegion _lutOwnerRegion;
    private WindowsMembershipFeature? _lutRequiredFeature;
    private string? _lutRequiredLookId;
    /// <summary>
    /// A nullable float, so having no pending strength and having a pending strength of zero are
    /// distinct values.
    /// </summary>
    private float? _pendingLutStrength;
    private bool _updatingLutStrength;
    /// <summary>
    /// Starts as Task.CompletedTask rather than null, so awaiting it before any strength update has
    /// run completes at once and needs no null check.
    /// </summary>
    private Task _lutStrengthUpdateTask = Task.CompletedTask;
    private string? _pendingBuiltinLook;
    private bool _selectingBuiltinLook;

    // Windows 发行策略、自动登录与赠送试用重试
    private WindowsPublishedMembershipPolicy _publishedMembershipPolicy =
        WindowsPublishedMembershipPolicy.Fallback;
    /// <summary>
    /// The policy starts at Fallback, so a policy value is present before any other is assigned.
    /// </summary>
    private int _policyRequestGeneration;
    private AccountLoginEpoch? _badgeLoginEpoch;
    /// <summary>
    /// The badge region starts at AccountEndpointGeneration.DefaultRegion, and the login epoch
    /// stays null until one is assigned.
    /// </summary>
    private AccountRegion _badgeRegion = AccountEndpointGeneration.DefaultRegion;
    private int _badgeSnapshotRevision;
    private WindowsMembershipPresentationStatus? _badgePresentation;
    private MembershipSummary? _badgeSummary;
    private RegistrationTrialPolicy? _registrationGiftPolicy;
    private int _registrationGiftFetch;

    private const string WatermarkPromoShownKey = "promo.watermark_hint_last_shown_utc";

    /// <summary>
    /// Built once with the watermark promotion page and a URL channel made from the watermark_promo
    /// tag.
    /// </summary>
    private readonly CaptureReferralAvailability _captureReferralAvailability =
        new(PromotionCatalog.WatermarkPage, PromotionCatalog.UrlChannel("watermark_promo"));
    private string? _lastControlAdmissionDiagnostic;

    // 离线持久化缓存
    private IOfflineLeaseCache? _offlineLeaseCache;

    // MS2130 capture card VID/PID
    private const string Ms2130VidPid = "VID_345F&PID_2130";
    private const string Ms2130sVidPid = "VID_345F&PID_2132";

    private readonly PlannedCaptureLaunchStore _plannedCaptureLaunchStore = new();
    private PlannedCaptureLaunchRequest? _plannedStartupRequest;
    private PlannedCaptureLaunchContext? _activePlannedCaptureLaunch;
    private CancellationTokenSource? _plannedStartupExpiryCts;
    private string? _plannedStartupExpiryRequestId;
    private long? _plannedOuterPreviousGeneration;
    /// <summary>
    /// Starts at NotRequired until another validation result is assigned.
    /// </summary>
    private PlannedOuterValidationResult _plannedOuterValidationResult = PlannedOuterValidationResult.NotRequired;
    private bool _isUpdatingPixelFormats;
    private bool _isSyncingMonitorBoost;   // 同步 MonitorBoostPercent 时防止触发设置事件链
    private bool _isSyncingRenderDevices;  // 刷新输出设备列表期间抑制无意写设置

    // Pixel format
    [ObservableProperty] private ObservableCollection<string> _availablePixelFormats;
    [ObservableProperty] private string? _selectedPixelFormat;

    // Monitor boost (0–100), 监听延时；输出设备列表
    [ObservableProperty] private int _monitorBoostPercent;
    [ObservableProperty] private int _audioMonitorDelayMs;
    [ObservableProperty] private ObservableCollection<AudioRenderDeviceItem> _audioRenderDevices;
    [ObservableProperty] private AudioRenderDeviceItem? _selectedAudioRenderDevice;

    // Advanced audio
    [ObservableProperty] private int _audioInputGainPercent;
    [ObservableProperty] private bool _audioLimiterEnabled;
    [ObservableProperty] private int _audioChannelModeIndex;
    [ObservableProperty] private int _audioNoiseGateDb;
    [ObservableProperty] private int _audioRecordDelayMs;

    private long _lastSessionExpiredNoticeTicks;
    [ObservableProperty] private CaptureDevice? _sourceSwitchSuggestion;

    private bool _sourceSwitchLost;          // 当前是否在遥控器源丢失的损失窗下
    private bool _sourceSwitchWasPhone;      // 损失前是否为遥控器源(切回判断用)
    private bool _sourceSwitchWatchingDevices; // 是否正在监听设备恢复
    private int _directorSelectedSource;     // 当前导播模式显示/流入的镜头索引
    private string? _directorSelectedName;
    private bool _directorCommandsReady;
    private bool _directorCanUndo;
    private bool _directorCanRedo;

    private long _studioModeEpoch;

    // 普通模式备份
    private CaptureDevice? _studioPreviousVideoDevice;

    // 观看链路 identity
    private string? _singleViewVideoIdentity;
    private string? _singleViewVideoName;

    // 导播模式下"真链路 identity"的版本号与占位符文本。版本号单调递增。
    private long _studioPrimaryLinkRevision;
    private string? _studioPrimaryLinkIdentity;
    private const string StudioLinkIdentityPrefix = "pririlia-link-session:";
    /// <summary>
    /// The .v1 suffix is part of each settings key, so stored values are found only while these key
    /// strings stay unchanged.
    /// </summary>
    private const string DirectorPrimaryIdentityKey = "Studio.Director.PrimaryIdentity.v1";
    private const string DirectorPrimaryNameKey = "Studio.Director.PrimaryName.v1";

    private bool _isDirectorMode;

    // 单独观看镜头
    private FilterPreset? _singleViewFilter;
    private int _singleViewFilterIndex;
    private bool _synchronizingStudioCalibration;

    // 观看链路输出状态
    private string? _studioOutputStatus;

    private bool _studioProgramHasLive;

    private bool _canStopStudioLive;

    // 实播状态色点 & 摄像头状态色点
    private string? _studioLiveIndicator;
    private string? _studioCameraIndicator;

    // 本设备当前是否持有单视图节目音频链路。
    private bool _singleLinkProgramAudioOwned;

    // 节目画面状态文本
    private string? _studioProgramPictureStatus;

    // 节目画面分辨率
    private string? _studioProgramResolutionText;
    private int _studioProgramFps;

    // 节目回放状态
    private string? _studioProgramReplayStatus;

    // 节目健康状态文本 + 级别
    private string? _studioProgramHealthStatus;
    private int _studioProgramHealthLevel;
    private bool _isWatchingStudioProgram;
    private bool _studioProgramHasRecording;

    private readonly DeviceSessionStateCoordinator _deviceSessionCoordinator;
    private long _deviceSwitchOwnerGeneration;

    // 4K60 集成字段
    [ObservableProperty] private string? _fourKFallbackReason;
    [ObservableProperty] private string? _fourKVerificationSummary;

    // 已实际验证出来过的 4K FPS 档位: 0 = 未知/未验证。
    [ObservableProperty] private int _verifiedFourKFpsTier;

    // 是否允许用户在 UI 上手动选择 4K 档位。
    [ObservableProperty] private bool _isFourKControlAvailable;
    [ObservableProperty] private bool _hasFourKThirtyCapability;
    [ObservableProperty] private bool _hasFourKSixtyCapability;

    [ObservableProperty] private bool _isFourKUsb3GuidanceVisible;
    private long _fourKUsb3GuidanceShownGeneration;

    [ObservableProperty] private bool _hasFailed4k60AndRecovered30;

    // 推荐 USB3 连接的 4K 横幅
    [ObservableProperty] private bool _isRecommend4kBannerVisible;
    [ObservableProperty] private int _recommend4kSignalWidth;
    [ObservableProperty] private int _recommend4kSignalHeight;

    /// <summary>
    /// Generic over WebStoreOwner and readonly, so a single return gate serves the object's whole
    /// life, next to a cancellation source that bounds the browser host's lifetime.
    /// </summary>
    private readonly WebStoreReturnGate<WebStoreOwner> _webStoreReturn;
    // Independent browser host lifetime.
    private readonly CancellationTokenSource _webStoreLifetime = new();
}
