/*
 * Tracks per-device Safe Mode, probe-in-flight and dismissed-4K markers in application settings,
 * and holds the field state for the capture service along with helpers for native-core startup and
 * UI-thread publication. A launch-time scan turns any probe marker left uncleared by a success or
 * failure call into a Safe Mode record. Native init is gated by the lifecycle generation and an
 * optional start lease, both captured before dispatch and checked again when the work runs on the
 * UI thread. Event publication passes through nested gates: a selection owner, a device-session
 * generation and key check under a lock, the installed start-publication context and, for frames,
 * the capture-session gate. Each gate reports success through a flag that the outer caller
 * combines with its own result.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using System;
using System.Buffers;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Capture.Frames;
using Vortice.Direct3D11;
using Vortice.MediaFoundation;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Interop = SelvoNor.Interop;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    // ═══════════════════════════════════════════════════════════════════════
    // Per-device Safe Mode state.
    //
    // Storage layout (AppSettings keys):
    //     "safe_mode_{DeviceKey}"        → JSON SafeModeRecord (fail count,
    //                                      last failure time, reason)
    //     "probe_attempt_pending_{Key}"  → ISO-8601 UTC (probe in-flight checkpoint
    //                                      for crash recovery; cleared on success)
    //     "user_dismiss_4k_{Key}"        → true (user dismissed 4K upgrade prompt)
    //
    // DeviceKey = first 8 bytes of SHA256(devicePath || deviceName) as 16 hex chars.
    // ═══════════════════════════════════════════════════════════════════════
    private const string SafeModeKeyPrefix       = "safe_mode_";
    /// <summary>
    /// The probe and dismiss prefixes are followed by the same 16-character device hash as the Safe
    /// Mode prefix, so a key's suffix can be moved from one prefix to another.
    /// </summary>
    private const string ProbeAttemptKeyPrefix   = "probe_attempt_pending_";
    private const string UserDismiss4kKeyPrefix  = "user_dismiss_4k_";

    /// <summary>
    /// Nonzero once disposal has begun; read through Volatile in IsDisposed so any thread sees the
    /// change.
    /// </summary>
    private int _disposeStarted;
    /// <summary>
    /// Captured before native work is queued and compared again when the work runs, so work from an
    /// earlier lifecycle is dropped.
    /// </summary>
    private long _lifecycleGeneration;
    /// <summary>
    /// Written under the device-session lock and read through Volatile in CaptureStartContext; it
    /// only applies to the capture session whose generation it carries.
    /// </summary>
    private CaptureStartPublicationContext? _captureStartPublicationContext;
    private CaptureBackend _activeBackend = CaptureBackend.None;
    /// <summary>
    /// Zero means no panel is attached, and native init then returns the abort code without calling
    /// into the core.
    /// </summary>
    private nint _swapChainPanelPtr;

    private bool _nativeCoreInitialized;
    // UI dispatcher captured during AttachNativeSwapChain (must run on UI thread).
    private Microsoft.UI.Dispatching.DispatcherQueue? _uiDispatcher;
    private bool _nativeCoreUnavailable;
    private int _pendingResizeW, _pendingResizeH;

    private IMFMediaSource? _mfSource;
    private IMFSourceReader? _mfReader;
    private Thread? _mfReadThread;
    private volatile bool _mfStopRequested;
    private long _mfVideoSessionGeneration;
    private long _activeMFVideoSessionGeneration;
    private Thread? _mfAudioThread;
    private volatile bool _mfAudioStopRequested;
    private long _mfAudioSessionGeneration;
    private MFAudioOnlySession? _mfAudioOnlySession;
    private long _mfAudioOnlyOperationToken;
    private ID3D11Device? _d3dDevice;
    private ID3D11DeviceContext? _d3dContext;
    private nint _dxgiManagerPtr;
    private nint _gpuBudgetRegistration;
    private int _gpuBudgetRegistrationUncovered;
    private uint _dxgiResetToken;
    private bool _d3dGpuPipelineActive;
    private byte[]? _frameArrivedBuffer;
    private const int MA_SetUnknown = 27;
    private const int DM_ResetDevice = 7;
    private DateTime _lastFormatWarnTime;
    private SinkWriterRecorder? _sinkRecorder;
    private SinkWriterRecorder? _replayRecorder;
    private string? _sinkRecordingPath;
    private string? _replayTempPath;
    private long _softwareOutputRevision;
    private BlockingCollection<WriteItem>? _writeQueue;
    private Thread? _writerThread;
    private int _managedMediaCaptureStartInFlight;
    private MediaCapture? _mediaCapture;
    private MediaFrameReader? _frameReader;
    private readonly CaptureFramePublicationGate<MediaFrameReader> _mediaFramePublicationGate = new();
    private Windows.Foundation.TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs>? _mediaFrameArrivedHandler;
    private Windows.Foundation.TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs>? _mediaCaptureFrameArrivedHandler;
    private readonly LatestFramePump<CapturedSoftwareFrame> _mediaCaptureFramePump;
    private long _mediaCaptureLastAcquiredArrivalTicks;
    private long _mediaCaptureLastAcquiredArrivalGapTicks;
    private long _mediaCaptureLastPumpLogTicks;
    private bool _previewStarted;
    private string? _preferredExplicitFourKPixelFormat;
    private CancellationTokenSource? _captureCts;
    private volatile bool _hasReceivedFrame;
    private volatile bool _firstFrameTelemetrySent;
    private string? _connectAttemptId;
    private DateTime _connectAttemptStartedUtc;
    private bool _connectTerminalReported;
    private CancellationTokenSource? _connectAttemptTimeoutCts;
    private const int ConnectAttemptTimeoutMs = 30000;
    private bool _audioReadyTelemetrySent;
    private bool _sessionEndedTelemetrySent;
    private volatile bool _hasLoggedFirstMFFrame;
    private Models.CaptureDevice? _currentDevice;
    private int _audioWatchdogGeneration;
    private int _audioRebootRequired;
    private long _audioRebootRequiredGeneration;
    private long _audioSessionGeneration;
    /// <summary>
    /// Checked together with _deviceSessionKey in DeviceSessionIsCurrentCore, so a stop and restart
    /// on the same device still ends the old session because the generation changes.
    /// </summary>
    private long _deviceSessionGeneration;
    private string? _deviceSessionKey;
    private long _currentNativeAudioSessionGeneration;
    private string? _currentNativeAudioDeviceKey;
    private string? _currentNativeAudioEndpointId;
    private bool _currentNativeAudioRequiresProof;
    private bool _isNativeCaptureCardAudioActive;
    private int _requestedWidth;
    private int _requestedHeight;
    private double _requestedFps;
    private int _lastLoggedWidth;
    private int _lastLoggedHeight;
    private double _lastLoggedFps;
    internal const string CameraEnhancementPathSettingKey = "capture.camera_enhancement_path.v1";
    private long _lastVideoFrameTicks;
    private SoftwareBitmap? _latestBitmap;
    private CaptureSessionSnapshot? _latestBitmapSession;
    private byte[]? _flipBuffer;
    private byte[]? _yuy2Buffer;
    private byte[]? _nv12Buffer;
    private int _mfStride;
    private int _frameCount;
    private long _lastTimestamp;
    private long _totalFrameCount;
    private long _perfLastFrameTicks;
    private int _droppedFrameCount;
    private long _highlightOcrOfferFailureCount;
    private bool _firstNativeFrameArmed;
    private long _softwareStyleSession;
    private long _nativeDiagnosticAudioCallbacks;
    private float _nativeDiagnosticAudioLevel;
    private int _nativeAudioSourceSilenceNotified;
    private MediaCapture? _recordingMediaCapture;
    private int _managedRecordingFinalizationPending;
    private int _mfAudioFormatInitialized;
    private int _managedReplayFinalizationPending;
    private Interop.CaptureCore.FrameCallback? _nativeFrameCallbackDelegate;
    private Interop.CaptureCore.FrameHeartbeatCallback? _nativeFrameHeartbeatCallbackDelegate;
    private NativePreviewHeartbeat? _nativePreviewHeartbeat;
    private long _nativeFrameHeartbeatSequence;
    private NativeFrameSessionBinding? _nativeFrameSessionBinding;
    private Interop.CaptureCore.StateCallback? _nativeStateCallbackDelegate;
    private Interop.CaptureCore.ErrorCallback? _nativeErrorCallbackDelegate;
    private Interop.CaptureCore.AudioLevelCallback? _nativeAudioLevelCallbackDelegate;
    private long _nativeFrameCount;
    private int _expectedNativeFrameWidth;
    private int _expectedNativeFrameHeight;
    private int _allowNativeCodecPadding;
    private int _lastRejectedNativeFrameWidth;
    private int _lastRejectedNativeFrameHeight;
    private byte[]? _brightnessLUT;
    private double _lastB;
    private double _lastC;
    private const int kFirstFrameWatchdogPollIntervalMs = 200;
    private const int kFirstFrameWatchdogDefaultTimeoutMs = 8000;
    private WatchdogAttemptState? _activeWatchdogAttempt;
    private long _deliveredFrameSequence;
    private long _deliveredFrameGeneration;
    private DeliveredFrameSessionEpoch? _deliveredFrameSessionEpoch;
    private long _lastDeliveredFrameGeneration;
    private long _lastDeliveredFrameTimestamp;
    private int _lastDeliveredFrameWidth;
    private int _lastDeliveredFrameHeight;
    private const int FrameContentSampleWidth = 16;
    private const int FrameContentSampleHeight = 9;
    private long _nextManagedFrameContentSampleTimestamp;
    private long _managedFrameContentSequence;
    private long _frameContentLinearReadbackFallbackCount;
    private ManagedFrameContentObservation? _managedFrameContentObservation;
    private long _highlightLinearReadbackFallbackCount;
    private const string NativeCoreFailedVersionKey = "native_core_failed_version";
    private const string NativeCoreFailedReasonKey = "native_core_failed_reason";
    private const string NativeCoreFailedAtKey = "native_core_failed_at";
    private AndroidPhoneSourceService? _phoneSourceService;
    private AndroidPhonePairingCredentialStore? _phoneSourcePairingCredentialStore;
    private PhoneAIControlService? _phoneAIControlService;
    private Task? _phoneSourceDisposeTask;
    private CaptureCorePhoneAudioSink? _phoneSourceAudioSink;
    private CaptureCorePhoneVideoSink? _linkMirrorVideoSink;
    private Func<bool>? _phoneSourceRecordingActive;
    private long _deferredPhoneSourceStopOwnerGeneration;
    /// <summary>
    /// Static, so it is shared by every CaptureService instance rather than kept per instance.
    /// </summary>
    private static long _nextPhoneStartRequest;
    private long _phoneSourceTransitionGeneration;
    private int _probeInFlight;
    private const int kDefaultProbeTimeoutMs = 8000;
    private const int kProbePollIntervalMs = 200;
    /// <summary>
    /// Together with the height threshold this marks 3840x2160 as the 4K boundary.
    /// </summary>
    private const int k4kWidthThreshold = 3840;
    private const int k4kHeightThreshold = 2160;

    /// <summary>
    /// Media Foundation export that creates a DXGI device manager and returns its reset token; it
    /// returns an HRESULT rather than throwing.
    /// </summary>
    [DllImport("mfplat.dll", EntryPoint = "MFCreateDXGIDeviceManager")]
    private static extern int MFCreateDXGIDeviceManager(out uint resetToken, out nint ppDeviceManager);

    /// <summary>
    /// Picks the path when it is non-empty, then the name, then a fixed fallback, so the key
    /// follows the path whenever one exists. All devices with neither value share one key.
    /// </summary>
    private static string DeviceKey(string? devicePath, string deviceName)
    {
        var id = !string.IsNullOrEmpty(devicePath) ? devicePath! :
                 !string.IsNullOrEmpty(deviceName) ? deviceName : "unknown_device";
        // Hashing gives a fixed-length key built only from hex characters, whatever the path
        // contains.
        var hashBytes = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(id));
        var sb = new StringBuilder(16);
        // Only the first 8 of the 32 hash bytes are used, each written as two lowercase hex
        // digits, so bytes 0xAB, 0x01, … produce "ab01…" and the key is always 16 characters.
        for (int i = 0; i < 8; i++) sb.Append(hashBytes[i].ToString("x2"));
        return sb.ToString();
    }

    private static string SafeModeKey(string? devicePath, string deviceName) =>
        SafeModeKeyPrefix + DeviceKey(devicePath, deviceName);

    private static string ProbeAttemptKey(string? devicePath, string deviceName) =>
        ProbeAttemptKeyPrefix + DeviceKey(devicePath, deviceName);

    /// <summary>
    /// Reports whether the user is currently in Safe Mode for this device.
    /// Thread-safe, never throws (returns false on any error).
    /// </summary>
    public static bool IsSafeModeActive(string? devicePath, string deviceName)
    {
        try
        {
            // DeviceKey can throw only in unusual cases, but it sits inside the try so that any
            // error still yields false.
            var key = SafeModeKey(devicePath, deviceName);
            // Presence-only: any recorded entry means Safe Mode.
            return AppSettings.Instance.ContainsKey(key);
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "IsSafeModeActive read failed (treat as inactive)");
            return false;
        }
    }

    /// <summary>
    /// Mark a probe as in-flight before testing a device's native 4K60 capability.
    /// On the next app launch, any pending probe entry that wasn't cleared
    /// by <see cref="MarkProbeSuccess"/> is treated as a crash during the probe
    /// and converted into a `safe_mode_X` entry by <see cref="RecoverCrashedProbes"/>.
    ///
    /// Best-effort — never throws.
    /// </summary>
    public static void MarkProbeAttempt(string? devicePath, string deviceName)
    {
        // The round-trip "o" format is stored, but RecoverCrashedProbes uses only the key's
        // presence and never parses the value.
        try
        {
            AppSettings.Instance.Set(
                ProbeAttemptKey(devicePath, deviceName),
                DateTime.UtcNow.ToString("o"));
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "MarkProbeAttempt write failed (non-fatal)");
        }
    }

    /// <summary>
    /// Clear the in-flight probe marker after a successful probe.
    /// </summary>
    public static void MarkProbeSuccess(string? devicePath, string deviceName)
    {
        try
        {
            // Removing a missing key is harmless here, so calling this without an earlier
            // MarkProbeAttempt does no damage.
            AppSettings.Instance.Remove(ProbeAttemptKey(devicePath, deviceName));
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "MarkProbeSuccess clear failed (non-fatal)");
        }
    }

    /// <summary>
    /// Record an actual failure that triggers or escalates Safe Mode for the device.
    /// Each call increments the stored fail count and clears the pending probe marker.
    /// </summary>
    public static void RecordFailure(string? devicePath, string deviceName, string reason)
    {
        try
        {
            var key = SafeModeKey(devicePath, deviceName);
            // A missing key yields the empty default, which leaves the count at 1 for a first
            // failure.
            var current = AppSettings.Instance.Get<string>(key, "") ?? "";
            int failCount = 1;
            if (!string.IsNullOrEmpty(current))
            {
                try
                {
                    var existing = JsonSerializer.Deserialize<SafeModeRecord>(current);
                    // Escalates from the stored count, so a record holding FailCount 2 is
                    // rewritten with FailCount 3 and a fresh timestamp and reason.
                    if (existing != null) failCount = existing.FailCount + 1;
                }
                catch { /* corrupt entry → overwrite with fresh fail count */ }
            }
            var rec = new SafeModeRecord(
                FailCount: failCount,
                LastFailureAt: DateTime.UtcNow.ToString("o"),
                Reason: reason
            );
            // The Safe Mode record is written before the probe marker is removed. If the process
            // dies in between, the leftover marker only produces a Safe Mode record that already
            // exists.
            AppSettings.Instance.Set(key, JsonSerializer.Serialize(rec));
            // Failure → probe attempt is no longer pending (we know the answer).
            AppSettings.Instance.Remove(ProbeAttemptKey(devicePath, deviceName));
            Logger.Log("SafeMode", $"★ Recorded failure for device='{deviceName}' path='{devicePath}' " +
                       $"reason={reason} failCount={failCount} → next session uses legacy 1080p60");
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "RecordFailure write failed (non-fatal)");
        }
    }

    /// <summary>
    /// Launch-time scanner: any `probe_attempt_pending_X` entries from a
    /// prior crashed session are converted into `safe_mode_X` entries
    /// (one-shot crash → safe mode escalation).
    /// Returns count of crash-recoveries.
    /// </summary>
    public static int RecoverCrashedProbes()
    {
        int recovered = 0;
        try
        {
            // The key list is copied with ToList before the loop because the loop removes keys
            // from the same store.
            var pending = AppSettings.Instance.Keys()
                .Where(k => k.StartsWith(ProbeAttemptKeyPrefix, StringComparison.Ordinal))
                .ToList();  // snapshot before mutation
            foreach (var k in pending)
            {
                // The suffix is the device hash, so a marker such as
                // "probe_attempt_pending_<hash>" maps to "safe_mode_<hash>" without the original
                // path or name.
                var hash = k.Substring(ProbeAttemptKeyPrefix.Length);
                var safeModeK = SafeModeKeyPrefix + hash;
                // An existing Safe Mode record is left untouched, so its fail count is not raised
                // and this device does not add to the returned count.
                if (!AppSettings.Instance.ContainsKey(safeModeK))
                {
                    var rec = new SafeModeRecord(
                        FailCount: 1,
                        LastFailureAt: DateTime.UtcNow.ToString("o"),
                        Reason: "crash_during_probe"
                    );
                    AppSettings.Instance.Set(safeModeK, JsonSerializer.Serialize(rec));
                    recovered++;
                    Logger.Log("SafeMode", $"★ Crash-recovery: device hash={hash} crashed during device-default probe → safe_mode written");
                }
                // The marker is removed whether or not a record was written, so each leftover
                // marker is handled once.
                AppSettings.Instance.Remove(k);
            }
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "RecoverCrashedProbes scan failed (non-fatal)");
        }
        // On an exception partway through, the count of records already written is still returned.
        return recovered;
    }

    /// <summary>
    /// Wipe ALL Safe Mode + probe markers, including user-dismissed-4k markers,
    /// so the user gets the upgrade prompt again.
    /// Never throws. Returns the number of removed entries.
    /// </summary>
    public static int ClearAllSafeMode()
    {
        int removed = 0;
        try
        {
            // The keys are snapshotted because matching entries are removed during the loop.
            foreach (var k in AppSettings.Instance.Keys().ToList())
            {
                if (k.StartsWith(SafeModeKeyPrefix, StringComparison.Ordinal) ||
                    k.StartsWith(ProbeAttemptKeyPrefix, StringComparison.Ordinal) ||
                    k.StartsWith(UserDismiss4kKeyPrefix, StringComparison.Ordinal))
                {
                    // Only removals the store reports as successful are counted, so a key that
                    // vanished concurrently is not counted.
                    if (AppSettings.Instance.Remove(k)) removed++;
                }
            }
            Logger.Log("SafeMode", $"★ ClearAllSafeMode removed {removed} entries");
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "ClearAllSafeMode failed");
        }
        return removed;
    }

    /// <summary>
    /// Count of active Safe Mode entries.
    /// </summary>
    public static int ActiveSafeModeCount()
    {
        try
        {
            // Counts keys by prefix alone, so every stored Safe Mode record counts once whatever
            // its fail count.
            return AppSettings.Instance.Keys().Count(k => k.StartsWith(SafeModeKeyPrefix, StringComparison.Ordinal));
        }
        catch { return 0; }
    }

    /// <summary>
    /// Builds the per-device key for the dismissed 4K-upgrade banner.
    /// </summary>
    private static string UserDismiss4kKey(string? devicePath, string deviceName) =>
        UserDismiss4kKeyPrefix + DeviceKey(devicePath, deviceName);

    /// <summary>
    /// Has the user previously dismissed the 4K-upgrade banner for this device?
    /// Thread-safe, never throws.
    /// </summary>
    public static bool HasUserDismissed4kFor(string? devicePath, string deviceName)
    {
        try
        {
            // Without a stored value the default false means the banner has not been dismissed.
            return AppSettings.Instance.Get<bool>(UserDismiss4kKey(devicePath, deviceName), false);
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "HasUserDismissed4kFor (treat as not-dismissed)");
            return false;
        }
    }

    /// <summary>
    /// Mark the 4K-upgrade banner as dismissed for THIS device.
    /// Best-effort — failures are logged and not propagated.
    /// </summary>
    public static void MarkUserDismissed4k(string? devicePath, string deviceName)
    {
        try
        {
            var key = UserDismiss4kKey(devicePath, deviceName);
            // Stores a boolean under the per-device key; ClearAllSafeMode removes it again along
            // with the Safe Mode entries.
            AppSettings.Instance.Set(key, true);
            Logger.Log("SafeMode", $"★ MarkUserDismissed4k: key={key} device='{deviceName}' (banner won't fire next time)");
        }
        catch (Exception ex)
        {
            Logger.Error("SafeMode", ex, "MarkUserDismissed4k failed (banner will re-fire)");
        }
    }

    /// <summary>
    /// Reads the <c>color_pipeline_v2</c> setting (default <c>true</c>) and
    /// passes the matching color pipeline version to the native core:
    ///
    ///   1 = OFF → v1 pipeline.
    ///   2 = ON  → v2 pipeline.
    ///
    /// Fail-soft: a missing DLL export (older DLL, EntryPointNotFoundException)
    /// or a DllNotFoundException leaves the core's built-in default in place and
    /// never throws out of the native-init path.
    /// </summary>
    private static void ConfigureColorPipelineFromSettings()
    {
        try
        {
            // The setting defaults to true, so with no saved value the core is told to use version
            // 2.
            var v2 = AppSettings.Instance.Get<bool>("color_pipeline_v2", true);
            int version = v2 ? 2 : 1;
            Interop.CaptureCore.cc_set_color_pipeline_version(version);
            Logger.Log("NativeCore",
                $"→ P/Invoke cc_set_color_pipeline_version({version}) [v2={v2} from settings.color_pipeline_v2]");
        }
        catch (DllNotFoundException)
        {
            // Native DLL not present: ignored silently.
        }
        catch (EntryPointNotFoundException)
        {
            // Older DLL without the export — core already uses built-in default v2.
            Logger.Log("NativeCore",
                "cc_set_color_pipeline_version not exported (older DLL) — relying on " +
                "built-in default v2");
        }
        catch (Exception ex)
        {
            Logger.Error("NativeCore", ex,
                "ConfigureColorPipelineFromSettings (non-fatal, continuing)");
        }
    }

    /// <summary>
    /// Turns true as soon as disposal starts, not when it finishes, so checks stop new work during
    /// teardown.
    /// </summary>
    private bool IsDisposed => Volatile.Read(ref _disposeStarted) != 0;

    // Unmanaged callbacks stay strongly rooted so the native core never calls
    // into a collected delegate.
    private static void RootNativeCallback(Delegate? callback)
    {
        if (callback is null) return;
        // The lock keeps concurrent registrations from racing on the shared list, and the Contains
        // check stops the same delegate from being added twice.
        lock (s_nativeCallbackRoots)
        {
            if (!s_nativeCallbackRoots.Contains(callback))
                s_nativeCallbackRoots.Add(callback);
        }
    }

    private bool TryPublishNativeCoreInitialized(long lifecycleGeneration)
    {
        lock (_nativeLifecycleLock)
        {
            // The generation check rejects callers whose init began before a later restart. For
            // example, a caller that captured generation 5 after the field moved to 6 gets false
            // and the flag stays unset.
            if (IsDisposed || lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration))
                return false;

            // The flag is set under the same lock as the checks, so disposal or a generation
            // change cannot slip in between the check and the write.
            _nativeCoreInitialized = true;
            return true;
        }
    }

    private static bool ResolveNativeCoreToggle()
    {
        // Env override first: "0" forces the C# MF path, "1" forces the
        // native core. Otherwise honour the persisted setting
        // "UseNativeCore" (default true); if AppSettings is
        // unavailable the default is still on.
        var env = System.Environment.GetEnvironmentVariable("PRIRILIA_USE_NATIVE_CORE");
        // Only the exact strings "0" and "1" override; any other value, or none, falls through to
        // the stored setting.
        if (env == "0") return false;
        if (env == "1") return true;
        // If the settings read throws, the native core stays enabled.
        try { return AppSettings.Instance.Get<bool>("UseNativeCore", true); }
        catch { return true; }
    }

    /// <summary>
    /// Must be called on the UI thread, because GetForCurrentThread returns the calling thread's
    /// dispatcher, or null when the thread has none. A null dispatcher makes cc_init run on
    /// whatever thread later asks for it.
    /// </summary>
    public void AttachNativeSwapChain(nint swapChainPanelPtr)
    {
        if (IsDisposed) return;
        // Capture UI dispatcher for the native core's UI-thread requirement
        // (cc_init runs on it).
        _uiDispatcher = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
        _swapChainPanelPtr = swapChainPanelPtr;
        // A zero pointer does not complete the readiness signal, and TrySetResult makes later
        // attaches with a panel harmless once it has been set.
        if (swapChainPanelPtr != 0) _nativeSwapChainReady.TrySetResult(true);
        const string catAtt = "Capture";
        Logger.Log(catAtt, $"AttachNativeSwapChain: ptr=0x{swapChainPanelPtr:X} useNative={_useNativeCore} dispatcher={(_uiDispatcher != null ? "OK" : "NULL")}");
    }

    /// <summary>
    /// Run cc_init on the UI thread (via the captured dispatcher) when called
    /// from another thread, otherwise inline.
    /// Returns E_ABORT if disposed, no panel is attached, or the start was superseded.
    /// </summary>
    private Task<int> InvokeCcInitOnUiThreadAsync(
        NativeStartLease? startLease = null,
        Action? markNativeWorkStarted = null)
    {
        // A start lease requires the started callback, so callers that pass a lease are always
        // told when native work begins.
        if (startLease.HasValue)
        {
            ArgumentNullException.ThrowIfNull(markNativeWorkStarted);
        }

        // The generation and panel pointer are read once here, so the queued work initializes the
        // panel seen now and can detect a lifecycle change while it waited.
        long lifecycleGeneration = Volatile.Read(ref _lifecycleGeneration);
        nint panel = _swapChainPanelPtr;
        if (IsDisposed ||
            panel == 0 ||
            (startLease is {} initialLease && !_nativeStartFence.IsCurrent(initialLease)))
        {
            Logger.Log("NativeCore", "InvokeCcInitOnUiThreadAsync: disposed, panel unavailable, or start superseded → returning E_ABORT");
            return Task.FromResult(unchecked((int)0x80004004)); // E_ABORT
        }
        var dq = _uiDispatcher;
        // Dispatch is used only when a dispatcher exists and this is not its thread; otherwise the
        // call runs inline below.
        if (dq != null && !dq.HasThreadAccess)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline on the UI
            // thread when the result is set.
            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool enq = dq.TryEnqueue(() =>
            {
                try
                {
                    // Checked again on the UI thread because disposal, a restart or a newer start
                    // lease may have happened while the work waited in the queue.
                    if (IsDisposed ||
                        lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration) ||
                        (startLease is {} lease && !_nativeStartFence.IsCurrent(lease)))
                    {
                        // Same abort code as the early return above, for work that became stale
                        // while queued.
                        tcs.TrySetResult(unchecked((int)0x80004004));
                        return;
                    }
                    // Runs immediately before cc_init and only after every staleness check has
                    // passed, so the caller learns that native work began only when it really did.
                    markNativeWorkStarted?.Invoke();
                    var hr = Interop.CaptureCore.cc_init(panel);
                    tcs.TrySetResult(hr);
                }
                catch (Exception ex)
                {
                    Logger.Error("NativeCore", ex, "cc_init threw on UI thread");
                    // Exceptions become a failure HRESULT, so the returned task always completes
                    // with a code and never faults.
                    tcs.TrySetResult(unchecked((int)0x80004005)); // E_FAIL
                }
            });
            // If the dispatcher refuses the work, the task is completed here, since the queued
            // callback will never run to complete it.
            if (!enq)
            {
                Logger.Log("NativeCore", "InvokeCcInitOnUiThreadAsync: TryEnqueue returned false → RPC_E_DISCONNECTED");
                tcs.TrySetResult(unchecked((int)0x80010108)); // RPC_E_DISCONNECTED
            }
            return tcs.Task;
        }
        try
        {
            // The inline path repeats the same staleness checks so both paths behave the same way.
            if (IsDisposed ||
                lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration) ||
                (startLease is {} lease && !_nativeStartFence.IsCurrent(lease)))
            {
                // Same abort code as the early return above.
                return Task.FromResult(unchecked((int)0x80004004));
            }
            markNativeWorkStarted?.Invoke();
            return Task.FromResult(Interop.CaptureCore.cc_init(panel));
        }
        catch (Exception ex)
        {
            Logger.Error("NativeCore", ex, "cc_init threw on current thread");
            return Task.FromResult(unchecked((int)0x80004005));
        }
    }

    /// <summary>
    /// Run a publication on the UI thread: inline when already on it or when no
    /// dispatcher is known, otherwise enqueued. Failures are logged, never thrown.
    /// </summary>
    private void PublishOnUiThread(Action publish, string label)
    {
        var dispatcher = _uiDispatcher;
        // With no dispatcher known, publication runs on the calling thread rather than being
        // dropped.
        if (dispatcher == null || dispatcher.HasThreadAccess)
        {
            try { publish(); }
            catch (Exception ex)
            {
                Logger.Error("Capture", ex, $"{label} callback failed");
            }
            return;
        }

        // Exceptions inside the queued callback are caught there, because they surface on the UI
        // thread and not in this caller.
        if (!dispatcher.TryEnqueue(() =>
        {
            try { publish(); }
            catch (Exception ex)
            {
                Logger.Error("Capture", ex, $"{label} callback failed");
            }
        }))
        {
            // A refused enqueue is logged and the publication is dropped without retry.
            Logger.Log("Capture", $"{label} callback skipped — UI dispatcher unavailable");
        }
    }

    private bool DeviceSessionIsCurrentCore(
        long expectedGeneration,
        string expectedDeviceKey)
    {
        // A captured session cannot outlive a same-device stop/start transition.
        return expectedGeneration == _deviceSessionGeneration &&
               string.Equals(expectedDeviceKey, _deviceSessionKey, StringComparison.Ordinal);
    }

    private bool TryPublishOwnedDeviceSession(
        CaptureStartPublicationOwner publicationOwner,
        long expectedDeviceSessionGeneration,
        string expectedDeviceSessionKey,
        Action publish)
    {
        // Publication ownership and device ownership are separate gates; both
        // must hold for the publication to count.
        var devicePublished = false;
        // The owner gate and the device check inside it report separately, so a callback the owner
        // accepted can still count as unpublished when the device session has moved on.
        var transactionPublished = publicationOwner.TryPublish(() =>
        {
            // The check and publish run under one lock, so the device session cannot change
            // between them.
            lock (_deviceSessionPublicationSync)
            {
                if (!DeviceSessionIsCurrentCore(
                        expectedDeviceSessionGeneration,
                        expectedDeviceSessionKey))
                {
                    return;
                }

                publish();
                devicePublished = true;
            }
        });

        // True only when the owner accepted the publication and publish actually ran.
        return transactionPublished && devicePublished;
    }

    private bool TryPublishCaptureContext(
        CaptureStartPublicationContext publicationContext,
        Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        // With an owner, the gates nest as owner, then device session, then start-publication
        // context, and all three must pass.
        if (publicationContext.PublicationOwner is { } publicationOwner)
        {
            var exactContextPublished = false;
            var transactionPublished = TryPublishOwnedDeviceSession(
                publicationOwner,
                publicationContext.ExpectedDeviceSessionGeneration,
                publicationContext.ExpectedDeviceSessionKey,
                () => exactContextPublished = TryPublishCaptureStartPublication(
                    publicationContext,
                    publish));
            return transactionPublished && exactContextPublished;
        }

        // Without an owner, only the device-session check under the lock guards the context
        // publication.
        lock (_deviceSessionPublicationSync)
        {
            if (!DeviceSessionIsCurrentCore(
                    publicationContext.ExpectedDeviceSessionGeneration,
                    publicationContext.ExpectedDeviceSessionKey))
            {
                return false;
            }

            return TryPublishCaptureStartPublication(publicationContext, publish);
        }
    }

    private void PublishBackendChanged(
        CaptureBackend backend,
        CaptureStartPublicationContext? publicationContext = null)
    {
        // The whole decision runs on the UI thread, so the gates are checked when the event is
        // raised rather than when it was requested.
        PublishOnUiThread(
            () =>
            {
                // Without a context the plain ActiveBackendChanged event is raised with no gating.
                if (publicationContext is null)
                {
                    ActiveBackendChanged?.Invoke(this, backend);
                    return;
                }

                // Subscribers get a publish delegate that goes back through the frame gate, so
                // their later UI updates are dropped once the session is stale or uncommitted.
                var presentation = new CapturePresentationEventArgs<CaptureBackend>(
                    backend,
                    publish => TryPublishCaptureFrame(
                        publicationContext.CaptureSession,
                        publicationContext,
                        publish));
                // The presentation event itself is raised only when the frame gate passes, which
                // also requires a committed context.
                TryPublishCaptureFrame(
                    publicationContext.CaptureSession,
                    publicationContext,
                    () => ActiveBackendPresentationRequested?.Invoke(this, presentation));
            },
            $"ActiveBackendChanged({backend})");
    }

    private void PublishStateChanged(
        bool isCapturing,
        CaptureStartPublicationContext? publicationContext = null)
    {
        PublishOnUiThread(
            () =>
            {
                if (publicationContext is null)
                {
                    StateChanged?.Invoke(this, new CaptureStateChangedEventArgs(isCapturing));
                    return;
                }
                // Unlike backend presentation, state changes need only the context gate and not
                // commitment or the capture-session gate.
                TryPublishCaptureContext(
                    publicationContext,
                    () => StateChanged?.Invoke(this, new CaptureStateChangedEventArgs(isCapturing)));
            },
            $"StateChanged({isCapturing})");
    }

    private CaptureStartPublicationContext? CaptureStartContext(CaptureSessionSnapshot captureSession)
    {
        var context = System.Threading.Volatile.Read(ref _captureStartPublicationContext);
        // The installed context applies only to the snapshot of the same generation. For example,
        // a context for generation 4 yields null for a generation-3 snapshot, so that stale
        // session publishes nothing.
        return context?.CaptureSessionGeneration == captureSession.Generation
            ? context
            : null;
    }

    private bool TryPublishCaptureStart(
        CaptureSessionSnapshot captureSession,
        Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        var context = CaptureStartContext(captureSession);
        // No matching context means publication is refused without running publish.
        return context is not null && TryPublishCaptureStart(captureSession, context, publish);
    }

    private bool TryPublishCaptureStart(
        CaptureSessionSnapshot captureSession,
        CaptureStartPublicationContext publicationContext,
        Action publish)
    {
        var capturePublished = false;
        // The capture-session gate runs inside the context gate, so publish runs only if the
        // device transaction and the capture session are both still current.
        var transactionPublished = TryPublishCaptureContext(
            publicationContext,
            () => capturePublished = _captureSessionGate.TryPublish(
                captureSession,
                publish));
        return transactionPublished && capturePublished;
    }

    private bool TryPublishCaptureFrame(
        CaptureSessionSnapshot captureSession,
        Action publish)
    {
        var context = CaptureStartContext(captureSession);
        // Same context lookup as the start path; a stale or missing context refuses the frame.
        return context is not null && TryPublishCaptureFrame(captureSession, context, publish);
    }

    /// <summary>
    /// Publish a capture-frame update only after the selected device transaction
    /// has committed this capture session. A bare capture-lease check is
    /// insufficient because the selected-device generation can advance between
    /// that check and enqueue.
    /// </summary>
    private bool TryPublishCaptureFrame(
        CaptureSessionSnapshot captureSession,
        CaptureStartPublicationContext publicationContext,
        Action publish)
    {
        var framePublished = false;
        var transactionPublished = TryPublishCaptureContext(
            publicationContext,
            () =>
            {
                // An uncommitted context returns without publishing, so framePublished stays false
                // and the method returns false even when the outer gates passed.
                if (!publicationContext.IsCommitted) return;
                framePublished = _captureSessionGate.TryPublish(captureSession, publish);
            });
        return transactionPublished && framePublished;
    }

    private void InstallCaptureStartPublicationContext(
        CaptureStartPublicationContext publicationContext)
    {
        // Publish the context under the same lock that serializes device
        // ownership; retire it when the selection owner invalidates.
        lock (_deviceSessionPublicationSync)
        {
            // The write happens under the lock that publications hold while checking, so a
            // publication in flight sees either the old context or the new one as a whole.
            System.Threading.Volatile.Write(
                ref _captureStartPublicationContext,
                publicationContext);
        }

        // When the selection owner is invalidated, this context is retired; without an owner
        // nothing is registered and the context stays until replaced.
        publicationContext.PublicationOwner?.RegisterInvalidation(() =>
        {
            RetireCaptureStartPublicationContext(
                publicationContext,
                "selection-owner-invalidated");
        });
    }
}
