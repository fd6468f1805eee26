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
        new(BoundedRecoveryGate.DefaultMaxAttempts);
    private readonly BoundedRecoveryGate _nativeAudioReconnectGate =
        new(BoundedRecoveryGate.DefaultMaxAttempts);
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

    /// <summary>
    /// Annotates one video selection transition until the capture source and
    /// its audio companion reach a terminal success or failure state.
    /// </summary>
    private sealed class DeviceSwitchOperation
    {
        /// <summary>
        /// Ties this operation to the switch epoch it started under.
        /// </summary>
        public required long Generation { get; init; }

        public required string SourceName { get; init; }

        public required string SourceDevicePath { get; init; }

        /// <summary>
        /// False until capture reports success, so audio follow-up for a failed switch is not
        /// applied.
        /// </summary>
        public bool AudioSideEffectAccepted { get; private set; }

        /// <summary>
        /// A failure after an earlier success clears the flag again. The last result wins.
        /// </summary>
        public void CaptureFailed() => AudioSideEffectAccepted = false;

        public void CaptureSucceeded() => AudioSideEffectAccepted = true;
    }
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
    private readonly HighlightSliceNoticeGate _sliceNoticeGate = new();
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
    private WindowsPublishedMembershipPolicy _publishedMembershipPolicy =
        WindowsPublishedMembershipPolicy.Fallback;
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
}
