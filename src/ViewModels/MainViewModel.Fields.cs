using System;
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

using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Lut;
using SelvoNor.Services;
using SelvoNor.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Win32;
using Windows.Media.Capture.Frames;
using Windows.UI.ViewManagement;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Channels;
using Sentry = global::Sentry.SentrySdk;

/// <summary>
/// ViewModel กลาง — รับรู้ถึง backend services และ keyboard shortcuts
/// </summary>
public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    // ===== Beauty (v2 portrait) =====
    private bool _beautyEnabled;
    private PortraitBeautyRecipeV2 _beautyRecipe;
    private string _beautyPresetId;
    private PortraitBeautyStatus _beautyStatus;
    private bool _beautyInitialized;
    private bool _beautyConfiguredPro;

    private bool _isLoading = false;
    private readonly DispatcherQueue? _dispatcherQueue;

    // Services
    private readonly DeviceWatcherService _deviceWatcher;
    private readonly RecordingService _recordingService;
    private CreationReservation? _singleRecordingReservation;
    /// <summary>
    /// An int rather than a bool, so it can be used as a 0/1 flag with atomic compare-and-set. Any
    /// value other than 0 should be read as closed.
    /// </summary>
    private int _captureOutputAdmissionClosed;
    private readonly ScreenshotService _screenshotService;
    private readonly AudioService _audioService;
    private readonly GifMakerService _gifMakerService;
    private readonly GameTimerService _gameTimer;
    private readonly HighlightDetectionService _highlightDetection;
    private readonly SystemMonitorService _systemMonitor;
    private readonly WatermarkService _watermarkService;
    private readonly SignalSleepDetectionService _signalSleep;

    // ===== Entitlement (portable license — iron rule, docs/_product/decisions/windows-downloadable-app.md) =====
    private readonly EntitlementStore _entitlementStore;
    private readonly EntitlementReconciliationService _entitlementReconciliation;
    private readonly EntitlementSync _entitlementSync;
    /// <summary>
    /// FIFO gate for entitlement/membership sync. Creation can race with the background startup
    /// sync (both call SyncAsync → CAS store update) — one gate serializes them; a second sync
    /// returns the already-current state instead of racing.
    /// </summary>
    private readonly SemaphoreSlim _entitlementSyncGate = new(1, 1);
    private readonly AccountProfileClient? _accountProfileClient;
    private readonly IPurchaseFlightStore _purchaseFlightStore;
    private readonly SemaphoreSlim _purchaseRecoveryGate = new(1, 1);
    private readonly DpapiTokenStore? _accountTokenStore;
    private readonly AccountEndpointResolver? _accountEndpointResolver;
    private CancellationTokenSource? _profileRequestCts;
    /// <summary>
    /// Same rule as _profileRefreshGeneration. Change it together with _membershipRequestCts while
    /// holding _membershipRequestGate.
    /// </summary>
    private int _membershipRefreshGeneration;
    private CancellationTokenSource? _membershipRequestCts;
    /// <summary>
    /// Guards the generation bump and the CTS swap as one step, so two membership refreshes can't
    /// each keep a live token.
    /// </summary>
    private readonly object _membershipRequestGate = new();
    /// <summary>
    /// Bumped on each sign-in change. A user-data result that carries an older epoch belongs to an
    /// earlier session and must not be applied.
    /// </summary>
    private long _userDataEpoch;
    private readonly UserDataCoordinator? _userDataCoordinator;
    private readonly UserDataPreviewFrameHealth _userDataFrameHealth = new();
    private bool _userDataWindowActive;
    private bool _userDataActivityFinishing;
    /// <summary>
    /// Created lazily on first use. A null value means no transport is available, and callers must
    /// handle that case.
    /// </summary>
    private readonly Lazy<UserDataHttpTransport?> _userDataTransport;
    private UserDataUiState _userDataState;
    private bool _systemReduceMotion;

    // Track last capture card name for disconnect detection
    private string? _lastCaptureCardName = null;
    /// <summary>
    /// This is kept apart from the list, so an empty list that is known to be empty can be told
    /// from a list that hasn't been read yet. Writers should set the list before setting this flag.
    /// </summary>
    private volatile bool _presentCaptureDevicesSnapshotKnown;
    /// <summary>
    /// At most one automatic rescan is allowed in any 3-second window, so a burst of device events
    /// causes only one rescan.
    /// </summary>
    private readonly MinimumIntervalGate _automaticRescanGate = new(TimeSpan.FromSeconds(3));

    // Track last capture card path for robust reconnect detection
    private string? _lastCaptureCardDevicePath = null;
    private bool _isDeviceSwitching = false;
    private bool _isShowingDeviceDialog = false;
    /// <summary>
    /// A depth counter rather than a bool, so nested automatic selections only count as finished
    /// when the outermost one unwinds.
    /// </summary>
    private int _automaticVideoSelectionDepth;
    private bool _suppressDeviceSelectionStart;
    // Identity flow: once user chooses another device, do not re-prompt for this same device session.
    private string? _declinedDeviceName = null;
    private string? _declinedDevicePath = null;
    private bool _switchPromptDismissedThisSession = false;

    // Device switch dialog state
    private CaptureDevice? _pendingDeviceSwitch = null;
    private bool _pendingDeviceSwitchIsExplicit = false;
    private bool _isUpdatingAudioUI = false;

    // Debounce window for transient hot-unplug / unstable enumeration
    private CancellationTokenSource? _disconnectDebounceCts = null;
    private CancellationTokenSource? _newCaptureCardPromptCts;

    // Anti-reentry guard for streaming loss event.
    private bool _streamingLostInProgress = false;
    /// <summary>
    /// A 0/1 in-flight flag that lets only one native audio fallback run at a time. It must be
    /// reset on both the success and the failure path, or the fallback can never run again.
    /// </summary>
    private int _nativeAudioFallbackInFlight;
    private readonly CaptureSessionRecoveryEpochGate _captureSessionRecoveryEpochGate = new();
    /// <summary>
    /// A SemaphoreSlim created with an initial and maximum count of 1, so at most one capture
    /// transition holds it at a time. A caller that doesn't release it in a finally block leaves
    /// every later transition waiting forever.
    /// </summary>
    private readonly SemaphoreSlim _captureTransitionGate = new(1, 1);
    private readonly CaptureSelectionIntentGate _captureSelectionIntentGate = new();
    /// <summary>
    /// Records a duplicate capture failure in telemetry at most once every 5 minutes.
    /// </summary>
    private readonly DuplicateEventThrottle _captureFailureTelemetryThrottle = new(TimeSpan.FromMinutes(5));
    /// <summary>
    /// Bumped for each managed audio recovery. Only a recovery whose generation and device identity
    /// both still match may finish.
    /// </summary>
    private long _managedAudioRecoveryGeneration;

    /// <summary>
    /// true ขณะ RefreshDeviceList กำลัง enumerate — binding ใช้ ProgressRing วงหมุน
    /// บอกความคืบหน้าระหว่างรอ (bug "Scanning ยิก หน้าขาว"). default false.
    /// </summary>
    [ObservableProperty]
    private bool _isRefreshingDevices;

    // ===== Diagnostic snapshot probes (monotonic counters) =====
    private long _frameReadySequence = 0;
    private long _mfAudioSequence = 0;
    /// <summary>
    /// It starts at -1 so that the first session generation seen (0 or higher) always counts as
    /// new.
    /// </summary>
    private long _mfAudioObservedSessionGeneration = -1;
    /// <summary>
    /// A 0/1 flag for starting disposal once. The first caller to change it owns the dispose path,
    /// and later Dispose or DisposeAsync calls should wait on _disposeTask instead.
    /// </summary>
    private int _disposeStarted;
    /// <summary>
    /// Set under _disposeGate, so the synchronous and asynchronous dispose paths share one teardown
    /// task instead of running it twice.
    /// </summary>
    private Task? _disposeTask;

    // ===== Diagnostics capacity cooldown =====
    private readonly Func<bool> _desktopLinkAccessProvider;
    /// <summary>
    /// A 0/1 flag that makes a second manual refresh during an active one a no-op. It must be
    /// cleared when the refresh ends, including when it ends with an exception.
    /// </summary>
    private int _manualRefreshInProgress;
    /// <summary>
    /// This caps the enumeration retries for one manual rescan, so a device list that keeps
    /// changing can't keep the scan looping without end.
    /// </summary>
    private const int ManualRescanEnumerationMaxAttempts = 32;

    // ===== Auto-recovery toast throttle (30s window) =====
    private DateTime _lastAutoRecoveredToastUtc = DateTime.MinValue;
    private DateTime _lastDisconnectedToastUtc = DateTime.MinValue;
    private string? _lastDisconnectedToastDeviceKey = null;

    // ===== Defer WASAPI passthrough until after fixups after startup video auto-select =====
    private bool _startupVideoSelectionPending = false;

    // ===== Initial selection finished — guard restart cascades =====
    private bool _initialVideoSelectionFinished = false;

    // Timer
    private readonly DispatcherTimer _statusTimer;
    /// <summary>
    /// Allows only one replay transition at a time. _singleViewReplayUserIntent is bumped so that a
    /// transition can find out it was overtaken by a newer user request.
    /// </summary>
    private readonly SemaphoreSlim _singleViewReplayTransition = new(1, 1);
    private long _singleViewReplayUserIntent;
    /// <summary>
    /// The same 0/1 single-flight rule as the other in-flight flags: at most one frame-watchdog
    /// recovery at a time.
    /// </summary>
    private int _frameWatchdogRecoveryInFlight;
    /// <summary>
    /// Starts at MinValue, so the first check always finds a refresh is due.
    /// </summary>
    private DateTimeOffset _nextLinkEntitlementRefresh = DateTimeOffset.MinValue;

    // ===== Properties for XAML bindings =====
    [ObservableProperty] private CaptureDevice? _selectedVideoDevice;
    [ObservableProperty] private CaptureDevice? _selectedAudioDevice;
    [ObservableProperty] private MediaFormat? _selectedFormat;
    [ObservableProperty] private double _selectedFps = 60;
    [ObservableProperty] private bool _isDeviceDisconnected = false;
    [ObservableProperty] private string? _disconnectedDeviceName = null;

    // ===== Available options =====
    [ObservableProperty] private ObservableCollection<MediaFormat> _availableFormats = new();
    [ObservableProperty] private ObservableCollection<string> _availableFpsOptions = new();

    // Cancellation token source for current capture session's frame loop
    // Fixes race condition where old frame loops work with new device
    private CancellationTokenSource? _deviceSwitchCts;
    /// <summary>
    /// An int counter that wraps on overflow. Compare epochs only for equality; never treat a
    /// larger value as newer.
    /// </summary>
    private int _deviceSwitchEpoch;
    private DeviceSwitchOperation? _currentDeviceSwitchOperation;
    /// <summary>
    /// When set, the next format change must not restart capture. Clear it right after the change,
    /// or later user format picks will do nothing.
    /// </summary>
    private bool _suppressFormatRestart = false;   // Guard to prevent infinite restart loop
    /// <summary>
    /// Without this guard, a restart that changes format could fire another restart and loop.
    /// </summary>
    private bool _isRestarting = false;            // Guard to prevent recursive restarts

    // Format pending from a capture-reported actual format (populated by PopulateFormatOptions).
    // Applied after CaptureEngine is open — ApplyAutoResolutionIfNeeded updates SelectedFormat
    // before open, but the auto-decision path never calls UpdateCaptureCardFormat, so the
    // pending format was lost and the engine opened with a stale format's frame-rate target.
    // Held here and drained by the first DeviceInfoUpdated handler (which runs AFTER OpenAsync).
    private MediaFormat? _pendingRestartFormat;

    // Set once the capture engine has applied a format (EnsureMediaTypeAsync). Before this,
    // DeviceInfoUpdated's freshly-OPENED report describes the stale REQUESTED format (below
    // the actual one) and must not override the SelectedFormat the device resolver just
    // forced — pending must keep winning. Only post-mode-switch reads reflect reality.
    private bool _hasUpdatedFormatFromCapture;

    // ===== Capture state =====
    [ObservableProperty] private bool _isCapturing;
    [ObservableProperty] private double _measuredFps;
    /// <summary>
    /// Bumped when a new capture session starts. Health samples tagged with an older generation are
    /// ignored.
    /// </summary>
    private long _signalHealthGeneration;
    private long _signalHealthSequence;
    /// <summary>
    /// Counts healthy samples in a row, so one good frame isn't enough to report that the signal
    /// has recovered.
    /// </summary>
    private int _consecutiveHealthySignalSamples;
    /// <summary>
    /// Tracked separately from the signal-health counters, because content state is meant to stay
    /// independent of signal health.
    /// </summary>
    private long _frameContentGeneration;
    private long _frameContentSequence;
    /// <summary>
    /// Counts near-black samples in a row, so one dark frame doesn't raise the warning.
    /// </summary>
    private int _consecutiveNearBlackContentSamples;
    [ObservableProperty] private double _latencyMs;
    [ObservableProperty] private string? _pixelFormat;
    [ObservableProperty] private string? _colorSpace;

    // ===== Resolution sync from actual frame =====
    [ObservableProperty] private int _actualFrameWidth = 0;
    [ObservableProperty] private int _actualFrameHeight = 0;
    /// <summary>
    /// Reset whenever a capture session starts, so the mismatch toast can show once per session.
    /// </summary>
    private bool _hasShownResolutionMismatchToast = false;  // Only show once per capture session

    // ===== Game mode state =====
    [ObservableProperty] private bool _isGameMode;
    [ObservableProperty] private int _activeFilterIndex = 0;
    private MembershipGateNotice? _toastGateNotice;


    // ===== Game Mode Timer state =====
    [ObservableProperty] private bool _isGameTimerRunning = false;
    [ObservableProperty] private int _highlightCount = 0;

    // ===== Companion-driven dynamic status chip =====
    // เมื่อ connection share-code ของ device เปิด (Pririlia firmware V2+ advertise) chip เปลี่ยน
    // สี blue + icon access tower เปลี่ยนเป็น phone → user รู้ทันทีว่าเชื่อมมือถือแล้ว
    [ObservableProperty] private bool _isPririliaDevice;
    // Removed _jdCompanionName / _jdCompanionIp — releases
    // assigned but were never bound to any UI.

    // จำ connection code ที่เราเห็น เพื่อตรวจ change → trigger auto-start (first connect)
    // และ grace period 3s เพื่อกัน Wi-Fi reconnect จะ yank capture ขาด
    private int _connectionGeneration;
    /// <summary>
    /// The companion state is applied only when this differs from _connectionGeneration, so one
    /// connection change takes effect once.
    /// </summary>
    private int _appliedCompanionGeneration;
    private string? _companionDeviceKey;

    // ===== Highlight Detection (Goal Detection) =====
    [ObservableProperty] private bool _isHighlightDetectionEnabled = false;

    // ===== Instant Replay State =====
    [ObservableProperty] private bool _isInstantReplayEnabled = false;
    [ObservableProperty] private bool _isInstantReplayRunning = false;
    [ObservableProperty] private bool _isHlHourlyLimitEnabled = false;
    [ObservableProperty] private RecordingMode _recordingMode;

    // ===== Direct Signal Sleep — backed by SignalSleepDetectionService =====
    [ObservableProperty] private bool _isSignalSleeping;

    // ===== HL First-Run Tooltip Tour =====
    [ObservableProperty] private bool _showHighlightGuide = false;
    [ObservableProperty] private int _highlightGuideStep = 0;

    // ===== Fullscreen recovery nudge =====
    // Auto-shows the FullScreenRecoveryNudge if user enters fullscreen and stays there
    // for >30s without recording (likely unaware of the F11 exit path).
    [ObservableProperty] private bool _showFullscreenNudge = false;
    private DispatcherTimer? _fullscreenNudgeTimer;

    // ===== Language =====
    // ===== Language change tracking =====
    // (HasLanguageChanged removed — never bound in XAML, caused perpetual dead code)
    [ObservableProperty] private int _selectedLanguageIndex = 0;

    // ===== HL detail settings =====
    [ObservableProperty] private bool _hlAudioEnabled = true;
    [ObservableProperty] private bool _hlAutoSave = false;
    // OCR backend removed end-to-end (xml + SettingsPage DataContext).
    // Field still bindable for legacy XAML attached properties but no-op.
    [ObservableProperty] private bool _hlOcrEnabled;
    [ObservableProperty] private int _hlCooldownSeconds = 30;  // 0=off, 10/15/30/60/120
    [ObservableProperty] private int _hlExtendSeconds = 0;  // 0=OFF, 30/60/120, apply to next HL only
    [ObservableProperty] private int _hlExtendCountdown = 0;
    private CancellationTokenSource? _hlExtendCts;

    // ===== Feature Attribute System =====
    // Preview scale mode — 0=Fit, 1=WhenNeeded, 2=Native(1:1)
    [ObservableProperty] private int _previewScaleMode = 0;  // 0=Fit, 1=WhenNeeded, 2=Native (1:1) — default Fit so 720p preview fills the view (removes the black bars the "WhenNeeded" default left visible)
    /// <summary>
    /// A persisted key that records whether the user picked a scale mode. Without it, the default
    /// could overwrite a user's choice.
    /// </summary>
    private const string PreviewScaleModeUserOverrideKey = "PreviewScaleModeUserOverride";
    [ObservableProperty] private bool _isAlwaysOnTop = false;

    // ===== PUP Partial Inspection Settings =====
    // HUD already in Settings — `_hudPinMode` and `_skipModeSwitchConfirm`
    // (default OFF).
    // 0=Auto, 1=Off, 2=On. Default Auto (changed from On — less bloat).
    [ObservableProperty] private int _hudPinMode = 0;
    // true = skip confirmation dialog, switch ใหม่ทันที
    [ObservableProperty] private bool _skipModeSwitchConfirm = false;

    // ===== Save/Export Options =====
    [ObservableProperty] private bool _organizeMediaByDate = false;

    /// <summary>Single timer that owns the UI toast lifetime.</summary>
    private DispatcherTimer? _toastDismissTimer;
    /// <summary>
    /// Update checker result — set by StartupService local version marker.
    /// StartupService parses the marker once at app startup.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _hasUpdate = false;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _forceUpdate = false;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdateBadge))]
    [NotifyPropertyChangedFor(nameof(UpdateBadgeVersion))]
    private bool _isDeprecated = false;
    [ObservableProperty] private bool _isUpdatePreviewMode = false;
    /// <summary>
    /// Persisted setting keys. Renaming either one resets the stored value for existing installs.
    /// </summary>
    private const string AutomaticUpdateCheckEnabledSetting = "update.autoCheck";
    private const string LastAutomaticUpdateCheckUtcSetting = "update.lastCheckedUtc";
    [ObservableProperty] private bool _isAutomaticUpdateCheckEnabled = true;
    [ObservableProperty] private long _updateSize = 0;

    // Device Default Resolution dialog flag — now App-scoped (app-level metadata, NOT user settings).
    // Dismissal persists across sign-out and reinstall via the installation's App-scoped store —
    // parents/coaches want a clean app state per user but shouldn't see this dialog repeatedly.
    public const string DeviceDefaultModeFlag = "device_default_resolution_mode";

    // ===== First-frame watchdog =====
    // Background: AverMedia BR313 11. ss04 repro (forcereassign 4K30 USB2 → 503
    // "First captured frame did not arrive within 3000 ms") เผย: device cap ทำให้ format ใหม่ fail
    // แต่ Media Foundation **ไม่ trigger exception** — silently occupy host port รอ CloseAsync.
    // ระบบ restart ตัว retry ไป "Signal recovered" spawn watchdog ใหม่ ทุก 3-5s →
    // port ไม่เคย free → Studio freeze + need restart app.
    //
    // Watchdog นี้ timeboxes การ retry: ถ้า 5s แรกของ BeginCapture ไม่ deliver
    // FrameArrived → abort + CloseAsync + UpdateDiagnostics ตีว่า Failed → user เห็น
    // actionable message + chip x1CAB detector forceReassign path หมุน UX loop ได้
    // ไม่มี banner retry ดังมาหลายครั้ง (ลด confusion + เพิ่ม transparency)。
    private const int FirstFrameWatchdogMs = 5000;

    // portable license migration -
    /// <summary>
    /// True while first instance is running so the capture Output Diagnostic card can explain the
    /// one-PC one-session rule before the user tries to switch apps.
    /// </summary>
    [ObservableProperty] private bool _isObsConflictWarningVisible = false;
    private long _lastDiagnosticSnapshotAt;

    /// <summary>True when download PKG with hardware code and is_active=false (eligible for gift 14-day trial card).</summary>
    [ObservableProperty] private bool _isHardwareGiftPromptVisible = false;

    // ===== Basic LUT design =====
    private readonly LutPreviewController _lutPreviewController;
    /// <summary>
    /// True when the draft differs from the committed payload. A cancel should restore
    /// _lutCommitted, _lutCommittedBuiltinId and _lutCommittedStrength as one set.
    /// </summary>
    private bool _lutDraftDirty;
    /// <summary>
    /// A 0/1 flag that keeps LUT operations from overlapping, so the draft and committed payloads
    /// aren't changed by two operations at once.
    /// </summary>
    private int _lutOperationInFlight;
    /// <summary>
    /// Bumped on each LUT intent. A result whose generation no longer matches came from an older
    /// intent and should be dropped.
    /// </summary>
    private long _lutIntentGeneration;
    /// <summary>
    /// Holds the most recent strength requested while an update is running. Only the latest value
    /// is kept, so quick slider moves collapse into one follow-up update.
    /// </summary>
    private float? _pendingLutStrength;
    /// <summary>
    /// The same latest-wins rule as _pendingLutStrength, applied to built-in look selection.
    /// </summary>
    private string? _pendingBuiltinLook;
    /// <summary>
    /// Bumped for each policy request. A result is published only if its generation still matches,
    /// so an older request that finishes late can't overwrite a newer one.
    /// </summary>
    private int _policyRequestGeneration;
    private AccountRegion _badgeRegion;
    /// <summary>
    /// Bumped on each badge update. A status and summary are shown together only if they come from
    /// the same revision, login epoch and region.
    /// </summary>
    private int _badgeSnapshotRevision;
    private WindowsMembershipPresentationStatus? _badgePresentation;
    private MembershipSummary? _badgeSummary;

    /// <summary>Last fail-closed membership/version diagnostic code. Never maps to user guidance.</summary>
    private string? _lastControlAdmissionDiagnostic;

    // Default store opens lazily so a null path falls back to the packaged
    // store without touching LocalAppData at construction time. Tests inject an isolated store.
    private IOfflineLeaseCache? _offlineLeaseCache;
    /// <summary>
    /// These VID/PID strings are matched against device paths, so they must keep this exact form.
    /// </summary>
    private const string Ms2130VidPid = "VID_345F&PID_2130";
    private const string Ms2130sVidPid = "VID_345F&PID_2132";

    // Kiosk/playlist launch plans are validated in the PUP hook and handed to
    // Studio through an explicit file link. A stale PlanId is an incomplete handoff, not a fresh
    // plan, so the loaded viewmodel instantly re-reads and removes nothing until it consumes it.
    private readonly PlannedCaptureLaunchStore _plannedCaptureLaunchStore = new();
    /// <summary>
    /// Holds one planned launch request. _plannedStartupExpiryRequestId ties the expiry timer to
    /// that request, so an old timer can't expire a newer one.
    /// </summary>
    private PlannedCaptureLaunchRequest? _plannedStartupRequest;
    private PlannedCaptureLaunchContext? _activePlannedCaptureLaunch;
    private CancellationTokenSource? _plannedStartupExpiryCts;
    private string? _plannedStartupExpiryRequestId;
    /// <summary>
    /// Nullable so that "no earlier generation" can be told apart from generation 0.
    /// </summary>
    private long? _plannedOuterPreviousGeneration;
    private PlannedOuterValidationResult _plannedOuterValidationResult;
    /// <summary>
    /// Sources here are numbered from 1, which is the default selection.
    /// </summary>
    private int _directorSelectedSource = 1;
    private string? _directorSelectedName;
    /// <summary>v2-only commands/history are bound only after current DeviceWatcher member identity is active.</summary>
    private bool _directorCommandsReady;
    private bool _directorCanUndo;
    private bool _directorCanRedo;
    // Remembers the PHYSICAL camera while a Studio demo source owns the video
    // list, so a real camera appearing later is never lost.
    private CaptureDevice? _studioPreviousVideoDevice;
    private string _singleViewVideoIdentity = "";
    private string _singleViewVideoName = "";
    private string _studioPrimaryLinkIdentity = "";
    /// <summary>
    /// A prefix on identity strings, used to tell link sessions apart from device identities.
    /// Changing it breaks identities that were saved earlier.
    /// </summary>
    private const string StudioLinkIdentityPrefix = "pririlia-link-session:";
    /// <summary>
    /// A persisted settings key. The ".v1" suffix means renaming it would lose the primary identity
    /// users have already stored.
    /// </summary>
    private const string DirectorPrimaryIdentityKey = "Studio.Director.PrimaryIdentity.v1";
    private const string DirectorPrimaryNameKey = "Studio.Director.PrimaryName.v1";

    // Single-PC Studio mode & expandable output panel -
    private bool _isDirectorMode;
    private long _studioModeEpoch;
    private int _singleViewFilterIndex;
    private bool _synchronizingStudioCalibration;
    private bool _studioProgramHasLive;
    // Stop Live is active only while this view owns live output without a separate recording.
    private bool _canStopStudioLive;
    private int _studioProgramFps;
    private int _studioProgramHealthLevel;
    private bool _isWatchingStudioProgram;
    private bool _studioProgramHasRecording;
    // Giving Studio.App its own triggered cleanup is unnecessary reference churn:
    // the owner releases every child reference, so a second reverse walker could
    // only duplicate shutdown ordering and switch staleness that already has one
    // centralized generation authority.
    // Owns both validation and the single concurrent-request rejection domain for
    // BeginDeviceSwitch, TestRestart and coordinated device-loss cleanup.
    private readonly DeviceSessionStateCoordinator _deviceSessionCoordinator = new();
    // Watchdog callbacks capture this before awaiting cancellation cleanup. Unlike
    // array length, it never recycles after overflow, so every device switch gets
    // a distinct deterministic path.
    private long _deviceSwitchOwnerGeneration;

    /// <summary>
    /// True ONLY when UAC verification succeeded AND device supports 4K — used by panel to show
    /// red Verify-Enable disabled state per health-check.md.
    /// </summary>
    [ObservableProperty]
    private bool _isFourKControlAvailable = false;

    [ObservableProperty]
    private bool _hasFourKThirtyCapability = false;

    [ObservableProperty]
    private bool _hasFourKSixtyCapability = false;

    /// <summary>
    /// True ONLY when 4K device is enumerated on non-USB3
    /// (USB1/2) host AND the user enabled a 4K profile. Drives the third-guardrail banner
    /// in Device Health / capture surfaces. Never derived from UI layout state.
    /// </summary>
    [ObservableProperty]
    private bool _isFourKUsb3GuidanceVisible = false;
    /// <summary>
    /// Remembers which session generation has already shown the USB3 guidance, so it is shown once
    /// per generation.
    /// </summary>
    private long _fourKUsb3GuidanceShownGeneration;

    [ObservableProperty]
    private bool _hasFailed4k60AndRecovered30 = false;

    /// <summary>
    /// True only while preview/recording runs on the
    /// verified 30Hz path after a confirmed 4K 60Hz mismatch. The banner affirms 30fps is
    /// USB please use the advertised 4K 60Hz too. never claims USB can carry the probed
    /// 4K 60Hz UVC path. Flag only — every IsRecommend4kBannerVisible read site is
    /// binding- or test-bound, so this property needs no raise; the banner visibility raises
    /// at its mutation sites.
    /// </summary>
    [ObservableProperty]
    private bool _isRecommend4kBannerVisible = false;
    [ObservableProperty]
    private int _recommend4kSignalWidth = 0;

    [ObservableProperty]
    private int _recommend4kSignalHeight = 0;
    private readonly WebStoreReturnGate<WebStoreOwner> _webStoreReturn = new();
    // Let in-flight account and Microsoft Store control work return a typed stopped
    // result without preserving references that would keep disposed services alive.
    private readonly CancellationTokenSource _webStoreLifetime = new();

    private readonly FirstFrameActivationReporter _firstFrameActivation;

    /// <summary>
    /// Each new request bumps its generation. A response whose generation is no longer current is
    /// stale and is discarded, and the token source cancels the request it replaces.
    /// </summary>
    private int _profileRefreshGeneration;

    private UserDataSessionProjection? _userDataSession;

    /// <summary>
    /// Volatile because background user-data callbacks read it after disposal may have started on
    /// another thread.
    /// </summary>
    private volatile bool _userDataDisposed;

    private readonly Windows.UI.ViewManagement.UISettings _motionSettings = new();

    private readonly Dictionary<bool, (string Timezone, Windows.Globalization.DateTimeFormatting.DateTimeFormatter Formatter)> _userDataClockFormatters = new();

    /// <summary>
    /// Written and read across threads, hence volatile. The separate flag below tells an empty
    /// device list apart from a snapshot that has not been taken yet.
    /// </summary>
    private volatile IReadOnlyList<CaptureDeviceIdentity>? _presentCaptureDevices;

    /// <summary>
    /// Covers both the device-lost path and the streaming-disconnect path, so one physical unplug
    /// does not start two overlapping recoveries.
    /// </summary>
    private bool _recoveryInProgress;                           // 防止设备丢失 + 流式断开双通道重入

    /// <summary>
    /// Each recovery gate allows only BoundedRecoveryGate.DefaultMaxAttempts attempts, so a device
    /// that keeps failing cannot retry without end.
    /// </summary>
    private readonly BoundedRecoveryGate _managedAudioRecoveryGate =
        new();

    private readonly BoundedRecoveryGate _nativeAudioReconnectGate =
        new();

    private readonly CaptureAutoRecoveryCycle _captureAutoRecoveryCycle = new();

    private string _managedAudioRecoveryDeviceIdentity = string.Empty;

    /// <summary>
    /// Guards creation of _disposeTask, so Dispose and DisposeAsync share a single teardown task.
    /// </summary>
    private readonly object _disposeGate = new();

    /// <summary>
    /// Also Interlocked, so only one RecoveryReassignToNextDevice runs at a time.
    /// </summary>
    private int _recoveryReassignInProgress;    // Interlocked 防止并发 RecoveryReassignToNextDevice

    /// <summary>
    /// Lock for the last-disconnected time and device key, so two disconnect reports for the same
    /// device show only one toast.
    /// </summary>
    private readonly object _disconnectedToastGate = new();

    /// <summary>
    /// Volatile because the shadow-capture binding is checked off the UI thread while a recording
    /// is bound to its file.
    /// </summary>
    private volatile bool _hlShadowRecordingBound;       // HL shadow capture 已绑定到当前录制文件

    /// <summary>
    /// Nonzero while code itself changes a property during smart degrade, so the property-changed
    /// handler does not treat the change as user intent and clear it.
    /// </summary>
    private int _smartDegradePropertyUpdate;             // 降级由代码触发，避免 UI 用户意图再次清零

    [ObservableProperty] private UsbDeviceDetails? _usbDeviceDetails;   // USB 设备详情(芯片型号/供电等)

    /// <summary>
    /// Holds either "auto" or a frame-rate string such as "60" or "59.94".
    /// </summary>
    [ObservableProperty] private string? _selectedFpsOption;           // "auto" 或 "60"/"59.94"/…/"30"


    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(CaptureSignalStatusText))]
    private CaptureSignalHealthState _signalHealthState;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFrameContentWarningVisible))]
    [NotifyPropertyChangedFor(nameof(FrameContentWarningText))]
    private CaptureFrameContentState _frameContentState;

    [ObservableProperty] private FilterPreset? _activeFilter;

    [ObservableProperty] private ConsolePreset? _activeConsolePreset;

    /// <summary>
    /// True while the toast is hovered or its flyout is open. The dismiss timer waits until it is
    /// false again.
    /// </summary>
    private bool _toastInteractionActive;           // Hover 或 Flyout open 期间置 true, 暂停 dismiss timer

    /// <summary>
    /// Run again when the theme changes, for example to reset the toast icon.
    /// </summary>
    private Action<ElementTheme>? _toastAction;     // 主题切换时需要执行的操作 (如重设图标)

    private readonly HighlightSliceNoticeGate _sliceNoticeGate = new(DateTime.UtcNow);

    private int _sliceNoticeSubscribed;


    // 诊断快照: 采集健康 + 输入通道。
    private readonly DiagnosticProgressMonitor _diagnosticVideoProgress = new();

    private readonly DiagnosticProgressMonitor _diagnosticInputProgress = new();

    /// <summary>
    /// _pendingLutStrength holds the newest value requested while an update is running.
    /// </summary>
    private bool _updatingLutStrength;

    /// <summary>
    /// Starts as a completed task, so the first strength update has something to await. A value
    /// that arrives during an update waits in _pendingLutStrength.
    /// </summary>
    private Task _lutStrengthUpdateTask = Task.CompletedTask;

    /// <summary>
    /// Same pattern for built-in looks: a look picked during a selection waits in
    /// _pendingBuiltinLook.
    /// </summary>
    private bool _selectingBuiltinLook;


    // Windows 发行策略、自动登录与赠送试用重试
    private WindowsPublishedMembershipPolicy? _publishedMembershipPolicy;

    private AccountLoginEpoch? _badgeLoginEpoch;

    private RegistrationTrialPolicy? _registrationGiftPolicy;

    private int _registrationGiftFetch;


    private const string WatermarkPromoShownKey = "promo.watermark_hint_last_shown_utc";


    private readonly CaptureReferralAvailability _captureReferralAvailability = new();

    private bool _isUpdatingPixelFormats;

    /// <summary>
    /// Same pattern for the boost slider: syncing MonitorBoostPercent must not start the
    /// settings-event chain.
    /// </summary>
    private bool _isSyncingMonitorBoost;   // 同步 MonitorBoostPercent 时防止触发设置事件链

    /// <summary>
    /// While the output device list is rebuilt, selection changes come from the rebuild and must
    /// not be saved as settings.
    /// </summary>
    private bool _isSyncingRenderDevices;  // 刷新输出设备列表期间抑制无意写设置

    [ObservableProperty] private string? _selectedPixelFormat;


    // Advanced audio
    [ObservableProperty] private int _audioInputGainPercent;


    private long _lastSessionExpiredNoticeTicks;


    private bool _sourceSwitchLost;          // 当前是否在遥控器源丢失的损失窗下

    private bool _sourceSwitchWasPhone;      // 损失前是否为遥控器源(切回判断用)

    private bool _sourceSwitchWatchingDevices; // 是否正在监听设备恢复


    // 导播模式下"真链路 identity"的版本号与占位符文本。版本号单调递增。
    private long _studioPrimaryLinkRevision;


    // 单独观看镜头
    private FilterPreset? _singleViewFilter;


    // 观看链路输出状态
    private string? _studioOutputStatus;


    // 实播状态色点 & 摄像头状态色点
    private string? _studioLiveIndicator;

    private string? _studioCameraIndicator;


    // 本设备当前是否持有单视图节目音频链路。
    private bool _singleLinkProgramAudioOwned;


    // 节目画面状态文本
    private string? _studioProgramPictureStatus;


    // 节目画面分辨率
    private string? _studioProgramResolutionText;


    // 节目回放状态
    private string? _studioProgramReplayStatus;


    // 节目健康状态文本 + 级别
    private string? _studioProgramHealthStatus;


    private sealed partial record UserDataSessionProjection
    {
        /// <summary>
        /// Allows positional deconstruction, as in var (binding, login, epoch) = projection.
        /// </summary>
        public void Deconstruct(out UserDataBinding Binding, out AccountLoginEpoch Login, out long Epoch)
        {
            Binding = this.Binding;
            Login = this.Login;
            Epoch = this.Epoch;
        }
    }

    private sealed class DeviceSwitchOperation
    {
        internal DeviceSwitchOperation(
            CaptureDevice target,
            int switchEpoch,
            long sessionGeneration,
            string sessionDeviceKey,
            CancellationTokenSource cancellation,
            CaptureSelectionIntentGate.CaptureSelectionIntentLease? selectionLease,
            CaptureStartPublicationOwner publicationOwner)
        {
            Target = target;
            SwitchEpoch = switchEpoch;
            SessionGeneration = sessionGeneration;
            SessionDeviceKey = sessionDeviceKey;
            Cancellation = cancellation;
            SelectionLease = selectionLease;
            PublicationOwner = publicationOwner;
        }

        internal CaptureDevice Target { get; }
        internal int SwitchEpoch { get; }
        internal long SessionGeneration { get; }
        internal string SessionDeviceKey { get; }
        internal CancellationTokenSource Cancellation { get; }
        internal CaptureSelectionIntentGate.CaptureSelectionIntentLease? SelectionLease { get; }
        internal CaptureStartPublicationOwner PublicationOwner { get; }
        /// <summary>
        /// Continuations run asynchronously, so completing this source never runs an awaiting
        /// caller inline on the thread that finishes the switch.
        /// </summary>
        internal TaskCompletionSource<bool> CompletionSource { get; } = new(
            TaskCreationOptions.RunContinuationsAsynchronously);
        internal Task<bool> Completion => CompletionSource.Task;

        /// <summary>
        /// Order matters: publication is invalidated and the selection lease released before
        /// cancellation fires, so code reacting to the cancel already sees this operation as stale.
        /// Safe to call more than once.
        /// </summary>
        internal void InvalidateAndCancel()
        {
            PublicationOwner.TryInvalidate();
            SelectionLease?.Dispose();
            try
            {
                Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>
    /// Derives from OperationCanceledException so existing cancellation handlers also treat a
    /// mid-transaction device change as a cancel rather than a failure.
    /// </summary>
    private sealed class FourKDeviceChangedException : OperationCanceledException
    {
        public FourKDeviceChangedException()
            : base("The selected capture device changed during the 4K transaction.")
        {
        }
    }

    /// <summary>
    /// When omitted, PersistSafeMode is true.
    /// </summary>
    private sealed record FourKStageResult(
        bool Healthy,
        double MeasuredFps,
        double MaxPtsGapMs,
        long FrameCount,
        string Reason,
        bool PersistSafeMode = true);

}
