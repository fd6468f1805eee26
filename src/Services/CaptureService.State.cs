/*
 * Only fields, properties and events are declared here; the behavior that reads and writes them is
 * in the other parts of this partial class. The public properties have private setters, so only
 * CaptureService changes them while the UI and other services read them. _activeBackend decides
 * IsNativeCoreActive and SupportsSinkWriterRecording, and the checks on the start context and the
 * phone binding run under _deviceSessionPublicationSync so that they cannot interleave.
 */
using System.Collections.Concurrent;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

// The state of CaptureService that its pieces read and write: the public capture properties and
// events, and the locks, gates and counters that the start, stop, frame and audio paths share.
public sealed partial class CaptureService
{
    // -------- Capture state read by the UI and other services --------
    public int CurrentWidth { get; private set; }
    public int CurrentHeight { get; private set; }
    public double CurrentFps { get; private set; }
    public string PixelFormat { get; private set; } = string.Empty;
    public string ColorSpace { get; private set; } = string.Empty;
    public double MeasuredFps { get; private set; }
    public double LatencyMs { get; private set; }
    /// <summary>
    /// AttemptAudioSilenceRecovery reads this after its 500 ms pause and returns E_ABORT, without
    /// restarting audio, once capture has stopped.
    /// </summary>
    public bool IsCapturing { get; private set; }
    public bool IsPreviewing { get; private set; }
    public bool IsStreamAlive { get; private set; }
    /// <summary>
    /// Stays DateTime.MinValue until a start is committed; CommitMediaCaptureStart sets it to the
    /// UTC time of the commit.
    /// </summary>
    public DateTime CaptureStartedAt { get; private set; } = DateTime.MinValue;
    public CaptureDevice? CurrentDevice { get; private set; }
    public string? CurrentDeviceName => CurrentDevice?.Name;
    /// <summary>
    /// Empty string when no device is set, while CurrentDeviceName is null in that case.
    /// </summary>
    private string DeviceName => CurrentDevice?.Name ?? string.Empty;
    public bool HasReceivedFrame => _hasReceivedFrame;
    /// <summary>
    /// True only for the NativeCore backend; MFSourceReader and MediaCapture both report false
    /// here.
    /// </summary>
    public bool IsNativeCoreActive => _activeBackend == CaptureBackend.NativeCore;
    public double FilterContrast { get; set; } = 1.0;

    /// <summary>Whether this capture is shown mirrored (set by the view model, read for the studio's primary).</summary>
    public bool IsMirrored { get; set; }

    /// <summary>The link ingress admissions shared by the phone source and the studio's link sources.</summary>
    internal PririliaLinkIngressAdmissionRegistry LinkIngressRegistry { get; } = new();
    /// <summary>
    /// The signed backing field is read with Volatile.Read, so a reader on another thread sees the
    /// latest value, and is then reinterpreted as unsigned.
    /// </summary>
    public ulong SoftwareStyleSession => (ulong)Volatile.Read(ref _softwareStyleSession);

    /// <summary>The managed backends feed the SinkWriter recorder; the native core records itself.</summary>
    public bool SupportsSinkWriterRecording =>
        _activeBackend is CaptureBackend.MFSourceReader or CaptureBackend.MediaCapture;
    public double FilterSaturation { get; set; } = 1.0;

    // -------- Events --------
    internal event EventHandler<CaptureBackend>? ActiveBackendChanged;
    internal event EventHandler<CapturePresentationEventArgs<CaptureBackend>>? ActiveBackendPresentationRequested;
    internal event EventHandler<CapturePresentationEventArgs<bool>>? FirstNativeFramePresentationRequested;
    public event EventHandler? FirstNativeFrameArrived;
    public event EventHandler? NativePresentationInvalidated;
    public event EventHandler? NativeAudioSilenceDetected;
    public event EventHandler<bool>? PreviewPipelineChanged;
    public event EventHandler<CaptureStateChangedEventArgs>? StateChanged;
    public event EventHandler<CaptureDeviceErrorEventArgs>? DeviceError;
    public event EventHandler<FrameArrivedEventArgs>? FrameArrived;
    public event EventHandler<CaptureFrameReadyEventArgs>? FrameReady;
    /// <summary>
    /// Each offered bitmap comes with its capture session snapshot, which a handler can check with
    /// IsCaptureSessionCurrent before it uses the frame.
    /// </summary>
    internal event Action<SoftwareBitmap, CaptureSessionSnapshot, long>? HighlightOcrFrameOffered;

    // -------- Locks --------
    private readonly object _previewLock = new();
    private readonly object _frameLock = new();
    private readonly object _recorderLock = new();
    private readonly object _writerAdmissionLock = new();
    private readonly object _mfLifecycleLock = new();
    private readonly object _nativeLifecycleLock = new();
    private readonly object _nativeStartOperationGate = new();
    private readonly object _phoneSourceTransitionLock = new();
    /// <summary>
    /// Held by IsCurrentDeviceSession, RetireCaptureStartPublicationContext and
    /// TryPublishCapturedPhonePresentation, and by every caller of
    /// TryPublishCaptureStartPublication. A check of the installed context or phone binding and the
    /// publish that follows it therefore run as one step against a retire.
    /// </summary>
    private readonly object _deviceSessionPublicationSync = new();
    private readonly object _sinkAudioFormatLock = new();
    private readonly object _watchdogAttemptLock = new();
    private readonly object _diagnosticFailureLock = new();
    private readonly object _gpuBudgetRegistrationGate = new();
    /// <summary>
    /// These gates are SemaphoreSlim(1, 1) rather than plain objects, so an async path can await
    /// them; each admits one holder at a time.
    /// </summary>
    private readonly SemaphoreSlim _captureStartTransitionGate = new(1, 1);
    private readonly SemaphoreSlim _nativeAudioTransitionGate = new(1, 1);
    private readonly SemaphoreSlim _mediaFrameReaderLifecycleGate = new(1, 1);

    // -------- Gates and coordinators --------
    private readonly NativeStartGenerationFence _nativeStartFence = new();
    private readonly NativeStopCoordinator _nativeStopCoordinator = new();
    private readonly NativeStopTransitionTracker _nativeStopTransitions = new();
    /// <summary>
    /// InstallCaptureSession calls BeginSession on this gate with the generation and device
    /// identity of each newly admitted session.
    /// </summary>
    private readonly AudioRecoveryGate _audioRecoveryGate = new();
    private readonly BoundedRecoveryGate _nativeAudioRecoveryBudget = new();
    private readonly FrameSnapshotDemandGate _frameSnapshotDemandGate = new();
    private readonly FrameDeliveryWindow _frameDeliveryWindow = new();
    private readonly ManagedMediaCaptureOwnerDomain _mediaCaptureOwnerDomain = new();
    /// <summary>
    /// RunContinuationsAsynchronously keeps awaiting code from running inline on the thread that
    /// completes this source.
    /// </summary>
    private readonly TaskCompletionSource<bool> _nativeSwapChainReady =
        new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly HashSet<Task> _nativeStartOperations = new();
    private readonly Queue<System.Text.Json.Nodes.JsonObject> _diagnosticBackendFailures = new();

    // -------- Published snapshots --------
    private CaptureFormatEvidenceState _captureFormatEvidence = CaptureFormatEvidencePolicy.EmptyState;
    private SoftwareOutputRecipe? _committedSoftwareOutput;
    private SinkAudioFormat? _sinkAudioFormat;
    private ManagedCaptureTimingState? _managedCaptureTimingState;
    private HighlightFrameDemandSnapshot _highlightFrameDemand = HighlightFrameDemandSnapshot.Inactive;
    private IDisposable? _restartMarking;

    // -------- Requested and negotiated format --------
    private bool _useNativeCore = true;
    private string _nativeVideoBackend = string.Empty;
    private string _requestedSubtype = string.Empty;
    private string _requestedOutputSubtype = string.Empty;
    private string _requestedFpsRatio = string.Empty;
    private string _negotiatedOutputSubtype = string.Empty;
    private string _negotiatedCapturePixelFormat = string.Empty;
    private double _negotiatedCaptureFrameRate;
    /// <summary>
    /// Starts as the text "unavailable" rather than an empty string.
    /// </summary>
    private string _mediaCaptureInputFormat = "unavailable";
    /// <summary>
    /// ResizeNativePreview passes these scales, with the pending panel size, to
    /// cc_resize_swapchain. It skips the call while that size is zero or negative, so the default
    /// 1f scales only matter after a size has been recorded.
    /// </summary>
    private float _pendingScaleX = 1f;
    private float _pendingScaleY = 1f;
    private string _telemetryDeviceClass = string.Empty;

    // -------- Frame and audio counters --------
    private long _avgFrameTimeTicks;
    private long _lastFrameInvokeTicks;
    private DateTime _fpsTimer;
    private DateTime _lastReconnectTime = DateTime.MinValue;
    private bool _startingPreview;
    private int _nativePreviewConfirmed;
    private long _deliveredCaptureSessionGeneration;

}
