/*
 * Keeps per-device safe-mode bookkeeping in the app settings store, decides whether and how the
 * native capture core starts, and routes capture events to the UI thread. Each device gets
 * settings entries named by a fixed prefix plus a 16-hex-character hash of its path or name: a
 * probe marker written before a probe and removed on success, a JSON failure record that puts the
 * device in safe mode, and a 4K-dismissal flag; the recovery scan turns any marker still present
 * into a safe-mode record. Native initialization runs cc_init on the UI dispatcher captured when
 * the swap chain panel was attached, and drops the call if the service was disposed, the lifecycle
 * generation moved on or the start lease was superseded. Event publication passes through layered
 * checks: the installed start context must match the capture session generation, frames also need
 * a committed context, and device-session publishes need the current device generation and key
 * under a shared lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Devices.Enumeration;
using Windows.Media.Capture.Frames;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using WinRT;
using Vortice.MediaFoundation;
using Vortice.Direct3D11;
using Vortice.DXGI;
using SelvoNor.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Helpers;
namespace SelvoNor.Services
{
    /// <summary>
    /// Capture backend selector.
    /// </summary>
    public sealed partial class CaptureService : IDisposable
    {
        /// <summary>
        /// Settings key prefix that puts a device into safe mode. The full key is
        /// "safe_mode_" followed by <see cref="DeviceKey"/> of the device.
        /// </summary>
        private const string SafeModeKeyPrefix = "safe_mode_";

        /// <summary>
        /// Settings key prefix written when a probe begins and removed when it
        /// succeeds. One still present at startup means the probe was interrupted;
        /// the device is then put into safe mode.
        /// </summary>
        private const string ProbeAttemptKeyPrefix = "probe_attempt_pending_";

        /// <summary>
        /// Settings key prefix recording that the user dismissed the 4K
        /// recommendation for a device. Cleared together with safe mode.
        /// </summary>
        private const string UserDismiss4kKeyPrefix = "user_dismiss_4k_";

        // -------- Native core lifecycle --------
        private int _disposeStarted;
        /// <summary>
        /// Snapshotted with Volatile.Read when native work begins and compared again before its
        /// result is applied; any difference marks the work as stale, so
        /// TryPublishNativeCoreInitialized refuses and a queued cc_init returns E_ABORT instead of
        /// running.
        /// </summary>
        private long _lifecycleGeneration;
        /// <summary>
        /// Start context for the capture session being started. Written under
        /// _deviceSessionPublicationSync with Volatile.Write and read without the lock through
        /// Volatile.Read; CaptureStartContext hands it out only while its session generation
        /// matches the caller's snapshot.
        /// </summary>
        private CaptureStartPublicationContext? _captureStartPublicationContext;
        private CaptureBackend _activeBackend = CaptureBackend.Unavailable;
        /// <summary>
        /// Panel handle passed to cc_init. Zero means no panel is attached, and
        /// InvokeCcInitOnUiThreadAsync then returns E_ABORT without calling native code.
        /// </summary>
        private nint _swapChainPanelPtr;
        /// <summary>
        /// Set to true only through TryPublishNativeCoreInitialized, under _nativeLifecycleLock and
        /// only for the current lifecycle generation.
        /// </summary>
        private bool _nativeCoreInitialized;
        /// <summary>
        /// Dispatcher of the thread that last called AttachNativeSwapChain. Null when that thread
        /// had none, in which case cc_init and UI publications run inline on whatever thread calls
        /// them.
        /// </summary>
        private DispatcherQueue? _uiDispatcher;
        private bool _nativeCoreUnavailable;
        private int _pendingResizeW;
        private int _pendingResizeH;

        // MF capture state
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

        // D3D11 / DXGI interop
        private ID3D11Device? _d3dDevice;
        private ID3D11DeviceContext? _d3dContext;
        private nint _dxgiManagerPtr = 0;
        private nint _gpuBudgetRegistration;
        private int _gpuBudgetRegistrationUncovered;
        private uint _dxgiResetToken = 0;
        private bool _d3dGpuPipelineActive = false;
        private byte[]? _filterPixelBuffer;
        private byte[]? _frameArrivedBuffer;

        // P/Invoke: MFCreateDXGIDeviceManager
        [DllImport("mfplat.dll")]
        private static extern int MFCreateDXGIDeviceManager(out uint resetToken, out nint ppDeviceManager);

        private const int MA_SetUnknown = 27;
        private const int DM_ResetDevice = 7;

        // Recording / replay
        private DateTime _lastFormatWarnTime;
        private SinkWriterRecorder? _sinkRecorder;
        private SinkWriterRecorder? _replayRecorder;
        private string? _sinkRecordingPath;
        private string? _replayTempPath;
        private long _softwareOutputRevision;
        private BlockingCollection<WriteItem>? _writeQueue;
        private Thread? _writerThread;

        // MediaCapture / MediaFrameReader state
        private int _managedMediaCaptureStartInFlight;
        private MediaCapture? _mediaCapture;
        private MediaFrameReader? _frameReader;
        private readonly CaptureFramePublicationGate<MediaFrameReader> _mediaFramePublicationGate;
        private TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs>? _mediaFrameArrivedHandler;
        private TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs>? _mediaCaptureFrameArrivedHandler;
        private readonly LatestFramePump<CapturedSoftwareFrame> _mediaCaptureFramePump;
        private long _mediaCaptureLastAcquiredArrivalTicks;
        private long _mediaCaptureLastAcquiredArrivalGapTicks;
        private long _mediaCaptureLastPumpLogTicks;
        private bool _previewStarted;
        private string? _preferredExplicitFourKPixelFormat;
        private CancellationTokenSource? _captureCts;
        private volatile bool _hasReceivedFrame;
        private volatile bool _firstFrameTelemetrySent;

        // Connect attempt telemetry
        private string? _connectAttemptId;
        private DateTime _connectAttemptStartedUtc;
        private bool _connectTerminalReported;
        private CancellationTokenSource? _connectAttemptTimeoutCts;
        /// <summary>
        /// Thirty seconds, expressed in milliseconds.
        /// </summary>
        private const int ConnectAttemptTimeoutMs = 30000;
        private bool _audioReadyTelemetrySent;
        private bool _sessionEndedTelemetrySent;
        private volatile bool _hasLoggedFirstMFFrame;

        // Device / audio session state
        private Models.CaptureDevice? _currentDevice;
        private int _audioWatchdogGeneration;
        private int _audioRebootRequired;
        private long _audioRebootRequiredGeneration;
        private long _audioSessionGeneration;
        /// <summary>
        /// Device session identity. Publishes made through TryPublishOwnedDeviceSession go through
        /// only when both this generation and _deviceSessionKey still equal the values the caller
        /// captured.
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

        // Frame buffers and counters
        private long _lastVideoFrameTicks;
        private SoftwareBitmap? _latestBitmap;
        private CaptureSessionSnapshot _latestBitmapSession;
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

        // Native callbacks
        private CaptureCore.FrameCallback? _nativeFrameCallbackDelegate;
        private CaptureCore.FrameHeartbeatCallback? _nativeFrameHeartbeatCallbackDelegate;
        private NativePreviewHeartbeat _nativePreviewHeartbeat;
        private long _nativeFrameHeartbeatSequence;
        private NativeFrameSessionBinding _nativeFrameSessionBinding;
        private CaptureCore.StateCallback? _nativeStateCallbackDelegate;
        private CaptureCore.ErrorCallback? _nativeErrorCallbackDelegate;
        private CaptureCore.AudioLevelCallback? _nativeAudioLevelCallbackDelegate;

        // First-frame watchdog
        private const int kFirstFrameWatchdogPollIntervalMs = 200;
        private const int kFirstFrameWatchdogDefaultTimeoutMs = 8000;
        private WatchdogAttemptState? _activeWatchdogAttempt = null;
        private long _deliveredFrameSequence;
        private long _deliveredFrameGeneration;
        private DeliveredFrameSessionEpoch _deliveredFrameSessionEpoch;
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

        private long _nativeFrameCount;
        private int _expectedNativeFrameWidth;
        private int _expectedNativeFrameHeight;
        private int _allowNativeCodecPadding;
        private int _lastRejectedNativeFrameWidth;
        private int _lastRejectedNativeFrameHeight;
        private byte[]? _brightnessLUT = null;
        private double _lastB = 0, _lastC = 0;

        private const string NativeCoreFailedVersionKey = "native_core_failed_version";
        private const string NativeCoreFailedReasonKey = "native_core_failed_reason";
        private const string NativeCoreFailedAtKey = "native_core_failed_at";

        // Phone source
        private AndroidPhoneSourceService? _phoneSourceService;
        private AndroidPhonePairingCredentialStore? _phoneSourcePairingCredentialStore;
        private PhoneAIControlService? _phoneAIControlService;
        private Task? _phoneSourceDisposeTask;
        private CaptureCorePhoneAudioSink? _phoneSourceAudioSink;
        private Func<bool>? _phoneSourceRecordingActive;
        private long _deferredPhoneSourceStopOwnerGeneration;
        /// <summary>
        /// Static, so one sequence is shared by every CaptureService instance in the process.
        /// </summary>
        private static long _nextPhoneStartRequest;
        private long _phoneSourceTransitionGeneration;
        private CaptureCorePhoneVideoSink? _linkMirrorVideoSink;

        // -------- Recommendation probe --------
        private int _probeInFlight = 0;
        /// <summary>
        /// Same arithmetic as the watchdog: 8000 / 200 gives 40 polls within the default probe
        /// timeout.
        /// </summary>
        private const int kDefaultProbeTimeoutMs = 8000;
        private const int kProbePollIntervalMs = 200;
        // A candidate format counts as 4K when it is at least 3840 wide and 2160 high.
        private const int k4kWidthThreshold = 3840;
        private const int k4kHeightThreshold = 2160;

        // -------- Safe mode --------

        private static string DeviceKey(string devicePath, string deviceName)
        {
            // Identity falls back from path to name to a fixed placeholder. Devices without a path
            // therefore share a key when their names match, and every device with neither path nor
            // name shares one key.
            string identity = !string.IsNullOrEmpty(devicePath)
                ? devicePath
                : !string.IsNullOrEmpty(deviceName) ? deviceName : "unknown_device";
            // SHA-256 over the UTF-8 identity. Only the first 8 of its 32 bytes are kept, each
            // formatted as two lowercase hex digits with the invariant culture, so every suffix is
            // exactly 16 characters and the same identity always gives the same suffix across
            // runs.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(identity));
            var builder = new StringBuilder(16);
            for (int i = 0; i < 8; i++)
            {
                builder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Safe-mode, probe-marker and dismissal keys all use the same hash suffix. That shared
        /// suffix is what lets RecoverCrashedProbes map one key to another by swapping prefixes.
        /// </summary>
        private static string SafeModeKey(string devicePath, string deviceName)
        {
            return SafeModeKeyPrefix + DeviceKey(devicePath, deviceName);
        }

        private static string ProbeAttemptKey(string devicePath, string deviceName)
        {
            return ProbeAttemptKeyPrefix + DeviceKey(devicePath, deviceName);
        }

        public static bool IsSafeModeActive(string devicePath, string deviceName)
        {
            try
            {
                // Only the presence of the key matters, not the stored record, so even an
                // unreadable record still counts as safe mode. A failing settings read counts as
                // inactive.
                string key = SafeModeKey(devicePath, deviceName);
                return AppSettings.Instance.ContainsKey(key);
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "IsSafeModeActive read failed (treat as inactive)");
                return false;
            }
        }

        public static void MarkProbeAttempt(string devicePath, string deviceName)
        {
            try
            {
                // Stores the UTC start time in round-trip "o" format. The value is informational
                // only, because RecoverCrashedProbes looks at key presence alone.
                AppSettings.Instance.Set<string>(ProbeAttemptKey(devicePath, deviceName),
                    DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "MarkProbeAttempt write failed (non-fatal)");
            }
        }

        public static void MarkProbeSuccess(string devicePath, string deviceName)
        {
            try
            {
                // Removing the marker is what tells the next RecoverCrashedProbes scan that this
                // probe finished. Any existing safe-mode record is left untouched.
                AppSettings.Instance.Remove(ProbeAttemptKey(devicePath, deviceName));
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "MarkProbeSuccess clear failed (non-fatal)");
            }
        }

        public static void RecordFailure(string devicePath, string deviceName, string reason)
        {
            try
            {
                string key = SafeModeKey(devicePath, deviceName);
                // A missing key reads as empty; the ?? also turns a null return from the store
                // into an empty string.
                string existing = AppSettings.Instance.Get<string>(key, "") ?? "";
                // The count is 1 for a first failure. If a previous record held FailCount 2, the
                // new record holds 3.
                int failCount = 1;
                if (!string.IsNullOrEmpty(existing))
                {
                    try
                    {
                        SafeModeRecord? previous = JsonSerializer.Deserialize<SafeModeRecord>(existing);
                        if (previous != null)
                        {
                            failCount = previous.FailCount + 1;
                        }
                    }
                    catch
                    {
                        // Unreadable record: the count starts over.
                    }
                }
                // Each failure rewrites the whole record with the new count, the current UTC time
                // and the latest reason, so the earlier time and reason are replaced.
                var record = new SafeModeRecord(failCount, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), reason);
                AppSettings.Instance.Set<string>(key, JsonSerializer.Serialize(record));
                // The outcome is now recorded, so the pending probe marker is dropped here rather
                // than being left for the next recovery scan to find and remove.
                AppSettings.Instance.Remove(ProbeAttemptKey(devicePath, deviceName));
                Logger.Log("SafeMode", $"★ Recorded failure for device='{deviceName}' path='{devicePath}' " +
                    $"reason={reason} failCount={failCount} → next session uses legacy 1080p60");
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "RecordFailure write failed (non-fatal)");
            }
        }

        public static int RecoverCrashedProbes()
        {
            // Counts only the safe-mode records this scan writes, not the markers it removes.
            int recovered = 0;
            try
            {
                // Materialized with ToList before the loop, so removals inside the loop act on a
                // fixed snapshot of keys.
                List<string> pendingKeys = AppSettings.Instance.Keys()
                    .Where(k => k.StartsWith(ProbeAttemptKeyPrefix, StringComparison.Ordinal))
                    .ToList();
                foreach (string pendingKey in pendingKeys)
                {
                    // The text after the prefix is the device hash. It is reused with the
                    // safe-mode prefix to find that same device's record.
                    string deviceHash = pendingKey.Substring(ProbeAttemptKeyPrefix.Length);
                    string safeModeKey = SafeModeKeyPrefix + deviceHash;
                    // An existing safe-mode record wins and keeps its count. Only devices without
                    // one get a fresh record with count 1 and reason crash_during_probe.
                    if (!AppSettings.Instance.ContainsKey(safeModeKey))
                    {
                        var record = new SafeModeRecord(1, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), "crash_during_probe");
                        AppSettings.Instance.Set<string>(safeModeKey, JsonSerializer.Serialize(record));
                        recovered++;
                        Logger.Log("SafeMode", "★ Crash-recovery: device hash=" + deviceHash + " crashed during device-default probe → safe_mode written");
                    }
                    // Every marker is removed whether or not a record was written, so each
                    // interrupted probe is handled once.
                    AppSettings.Instance.Remove(pendingKey);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "RecoverCrashedProbes scan failed (non-fatal)");
            }
            // If the store throws partway, the returned count covers only the records written
            // before the failure.
            return recovered;
        }

        public static int ClearAllSafeMode()
        {
            int removed = 0;
            try
            {
                // Matches all three per-device prefixes, so safe mode, pending probe markers and
                // 4K dismissals are reset together.
                List<string> keys = AppSettings.Instance.Keys()
                    .Where(k => k.StartsWith(SafeModeKeyPrefix, StringComparison.Ordinal)
                             || k.StartsWith(ProbeAttemptKeyPrefix, StringComparison.Ordinal)
                             || k.StartsWith(UserDismiss4kKeyPrefix, StringComparison.Ordinal))
                    .ToList();
                foreach (string key in keys)
                {
                    // Counted only when Remove reports that the key was actually present.
                    if (AppSettings.Instance.Remove(key))
                    {
                        removed++;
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

        public static int ActiveSafeModeCount()
        {
            try
            {
                // Counts devices currently in safe mode by key prefix; any store failure gives 0.
                return AppSettings.Instance.Keys().Count(k => k.StartsWith(SafeModeKeyPrefix, StringComparison.Ordinal));
            }
            catch
            {
                return 0;
            }
        }

        private static string UserDismiss4kKey(string devicePath, string deviceName)
        {
            return UserDismiss4kKeyPrefix + DeviceKey(devicePath, deviceName);
        }

        public static bool HasUserDismissed4kFor(string devicePath, string deviceName)
        {
            try
            {
                // A missing key and a failing read both mean not dismissed.
                return AppSettings.Instance.Get<bool>(UserDismiss4kKey(devicePath, deviceName), false);
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "HasUserDismissed4kFor (treat as not-dismissed)");
                return false;
            }
        }

        public static void MarkUserDismissed4k(string devicePath, string deviceName)
        {
            try
            {
                string key = UserDismiss4kKey(devicePath, deviceName);
                // Stored as a bool; it stays in place until ClearAllSafeMode removes it.
                AppSettings.Instance.Set<bool>(key, true);
                Logger.Log("SafeMode", $"★ MarkUserDismissed4k: key={key} device='{deviceName}' (banner won't fire next time)");
            }
            catch (Exception ex)
            {
                Logger.Error("SafeMode", ex, "MarkUserDismissed4k failed (banner will re-fire)");
            }
        }

        // -------- Native core --------

        private static void ConfigureColorPipelineFromSettings()
        {
            try
            {
                // The setting defaults to true, so version 2 is chosen unless color_pipeline_v2 is
                // explicitly false.
                bool useV2 = AppSettings.Instance.Get<bool>("color_pipeline_v2", true);
                int version = useV2 ? 2 : 1;
                CaptureCore.cc_set_color_pipeline_version(version);
                Logger.Log("NativeCore", $"→ P/Invoke cc_set_color_pipeline_version({version}) [v2={useV2} from settings.color_pipeline_v2]");
            }
            catch (DllNotFoundException)
            {
                // Native core not present: nothing to configure.
            }
            catch (EntryPointNotFoundException)
            {
                // Only the missing export is logged; the service carries on without setting a
                // version.
                Logger.Log("NativeCore", "cc_set_color_pipeline_version not exported (older DLL) — relying on built-in default v2");
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex, "ConfigureColorPipelineFromSettings (non-fatal, continuing)");
            }
        }

        /// <summary>
        /// Disposal is treated as started once the flag is non-zero. It is read with Volatile.Read
        /// so checks on other threads see the change.
        /// </summary>
        private bool IsDisposed => Volatile.Read(ref _disposeStarted) != 0;

        private static void RootNativeCallback(Delegate callback)
        {
            // Null is ignored, and each delegate is stored only once. Holding it in the shared
            // list, under the list's own lock, keeps it reachable for the garbage collector for as
            // long as it stays there.
            if (callback == null)
            {
                return;
            }
            lock (s_nativeCallbackRoots)
            {
                if (!s_nativeCallbackRoots.Contains(callback))
                {
                    s_nativeCallbackRoots.Add(callback);
                }
            }
        }

        private bool TryPublishNativeCoreInitialized(long lifecycleGeneration)
        {
            lock (_nativeLifecycleLock)
            {
                // Disposal must not have begun, and the caller's generation snapshot must still be
                // current. Both are checked and the flag is set under _nativeLifecycleLock, so
                // work from an older lifecycle cannot mark a newer one as initialized.
                if (IsDisposed || lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration))
                {
                    return false;
                }
                _nativeCoreInitialized = true;
                return true;
            }
        }

        private static bool ResolveNativeCoreToggle()
        {
            // The environment variable overrides the setting: exactly "0" disables and exactly "1"
            // enables. Any other value, including an unset variable, falls through to
            // UseNativeCore.
            string? env = Environment.GetEnvironmentVariable("PRIRILIA_USE_NATIVE_CORE");
            if (env == "0")
            {
                return false;
            }
            if (env == "1")
            {
                return true;
            }
            try
            {
                // The default is true, and a failing settings read also yields true, so the native
                // core is on unless it is switched off explicitly.
                return AppSettings.Instance.Get<bool>("UseNativeCore", true);
            }
            catch
            {
                return true;
            }
        }

        public void AttachNativeSwapChain(nint swapChainPanelPtr)
        {
            if (IsDisposed)
            {
                return;
            }
            // Captures the calling thread's dispatcher, so this must be called on the UI thread
            // for later cc_init calls and publications to be marshalled there.
            _uiDispatcher = DispatcherQueue.GetForCurrentThread();
            _swapChainPanelPtr = swapChainPanelPtr;
            // TrySetResult makes repeated attaches harmless. A zero pointer is stored but neither
            // completes nor resets the readiness signal.
            if (swapChainPanelPtr != 0)
            {
                _nativeSwapChainReady.TrySetResult(true);
            }
            Logger.Log("Capture", $"AttachNativeSwapChain: ptr=0x{swapChainPanelPtr:X} useNative={_useNativeCore} dispatcher={(_uiDispatcher != null ? "OK" : "NULL")}");
        }

        private Task<int> InvokeCcInitOnUiThreadAsync(NativeStartLease? startLease = null, Action? markNativeWorkStarted = null)
        {
            // HRESULTs are returned instead of thrown: E_ABORT for disposed or superseded starts,
            // E_FAIL when cc_init throws, and RPC_E_DISCONNECTED when the dispatcher refuses the
            // work item.
            const int E_ABORT = unchecked((int)0x80004004);
            const int E_FAIL = unchecked((int)0x80004005);
            const int RPC_E_DISCONNECTED = unchecked((int)0x80010108);

            // With a lease, the caller must be told when native work actually starts, so the
            // callback is mandatory in that case.
            if (startLease.HasValue)
            {
                ArgumentNullException.ThrowIfNull(markNativeWorkStarted);
            }
            // Generation and panel are captured now. The queued work compares against these
            // values, so a lifecycle change while it waits is detected rather than silently picked
            // up.
            long lifecycleGeneration = Volatile.Read(ref _lifecycleGeneration);
            nint swapChainPanelPtr = _swapChainPanelPtr;

            // Without a lease there is nothing to supersede, so the check always passes.
            bool StartStillCurrent() => !startLease.HasValue || _nativeStartFence.IsCurrent(startLease.Value);

            if (IsDisposed || swapChainPanelPtr == 0 || !StartStillCurrent())
            {
                Logger.Log("NativeCore", "InvokeCcInitOnUiThreadAsync: disposed, panel unavailable, or start superseded → returning E_ABORT");
                return Task.FromResult(E_ABORT);
            }

            DispatcherQueue? dispatcher = _uiDispatcher;
            // Marshals only when a dispatcher exists and this is not its thread; otherwise cc_init
            // runs inline further down.
            if (dispatcher != null && !dispatcher.HasThreadAccess)
            {
                // RunContinuationsAsynchronously keeps awaiters from resuming inline on the UI
                // thread inside the work item.
                var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (!dispatcher.TryEnqueue(() =>
                {
                    try
                    {
                        // The checks are repeated on the UI thread because disposal, the
                        // generation or the lease may have changed while the item waited in the
                        // queue.
                        if (IsDisposed || lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration) || !StartStillCurrent())
                        {
                            tcs.TrySetResult(E_ABORT);
                            return;
                        }
                        // Signalled just before the native call, and only after every check has
                        // passed.
                        markNativeWorkStarted?.Invoke();
                        int hr = CaptureCore.cc_init(swapChainPanelPtr);
                        tcs.TrySetResult(hr);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("NativeCore", ex, "cc_init threw on UI thread");
                        tcs.TrySetResult(E_FAIL);
                    }
                }))
                {
                    Logger.Log("NativeCore", "InvokeCcInitOnUiThreadAsync: TryEnqueue returned false → RPC_E_DISCONNECTED");
                    tcs.TrySetResult(RPC_E_DISCONNECTED);
                }
                return tcs.Task;
            }

            try
            {
                // Same checks as the queued path, applied to the inline case.
                if (IsDisposed || lifecycleGeneration != Volatile.Read(ref _lifecycleGeneration) || !StartStillCurrent())
                {
                    return Task.FromResult(E_ABORT);
                }
                markNativeWorkStarted?.Invoke();
                return Task.FromResult(CaptureCore.cc_init(swapChainPanelPtr));
            }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex, "cc_init threw on current thread");
                return Task.FromResult(E_FAIL);
            }
        }

        // -------- Publication to the UI --------

        private void PublishOnUiThread(Action publish, string label)
        {
            // Runs inline when no dispatcher was captured or the caller is already on its thread.
            // In both paths, exceptions from publish are logged and never reach the caller.
            DispatcherQueue? dispatcher = _uiDispatcher;
            if (dispatcher == null || dispatcher.HasThreadAccess)
            {
                try
                {
                    publish();
                }
                catch (Exception ex)
                {
                    Logger.Error("Capture", ex, label + " callback failed");
                }
                return;
            }
            if (!dispatcher.TryEnqueue(() =>
            {
                try
                {
                    publish();
                }
                catch (Exception ex)
                {
                    Logger.Error("Capture", ex, label + " callback failed");
                }
            }))
            {
                // When the dispatcher rejects the item, the event is dropped and only logged.
                Logger.Log("Capture", label + " callback skipped — UI dispatcher unavailable");
            }
        }

        private bool DeviceSessionIsCurrentCore(long expectedGeneration, string expectedDeviceKey)
        {
            // Both values must match, and the key is compared ordinally; the same key with a stale
            // generation still fails.
            return expectedGeneration == _deviceSessionGeneration
                && string.Equals(expectedDeviceKey, _deviceSessionKey, StringComparison.Ordinal);
        }

        private bool TryPublishOwnedDeviceSession(CaptureStartPublicationOwner publicationOwner, long expectedDeviceSessionGeneration, string expectedDeviceSessionKey, Action publish)
        {
            bool deviceSessionPublished = false;
            // The non-short-circuit & reads the flag after TryPublish returns. The result is true
            // only when the owner reports success and the inner publish actually ran before that;
            // a session that turned stale inside the lock yields false.
            return publicationOwner.TryPublish(() =>
            {
                // The currency check and the publish happen under one lock, so no other holder of
                // _deviceSessionPublicationSync can run between them.
                lock (_deviceSessionPublicationSync)
                {
                    if (!DeviceSessionIsCurrentCore(expectedDeviceSessionGeneration, expectedDeviceSessionKey))
                    {
                        return;
                    }
                    publish();
                    deviceSessionPublished = true;
                }
            }) & deviceSessionPublished;
        }

        private void PublishBackendChanged(CaptureBackend backend, CaptureStartPublicationContext? publicationContext = null)
        {
            PublishOnUiThread(() =>
            {
                // Without a context the event is raised directly, with no session or commit
                // checks.
                if (publicationContext == null)
                {
                    ActiveBackendChanged?.Invoke(this, backend);
                    return;
                }
                // The args carry a callback that sends later presentation work through the same
                // frame gate. Handlers that act after this session is no longer current are
                // therefore dropped as well.
                var presentation = new CapturePresentationEventArgs<CaptureBackend>(backend,
                    publish => TryPublishCaptureFrame(publicationContext.CaptureSession, publicationContext, publish));
                // The presentation request itself is raised only if the start context is committed
                // and the capture session gate accepts it.
                TryPublishCaptureFrame(publicationContext.CaptureSession, publicationContext, () =>
                {
                    ActiveBackendPresentationRequested?.Invoke(this, presentation);
                });
            }, $"ActiveBackendChanged({backend})");
        }

        private void PublishStateChanged(bool isCapturing, CaptureStartPublicationContext? publicationContext = null)
        {
            PublishOnUiThread(() =>
            {
                if (publicationContext == null)
                {
                    StateChanged?.Invoke(this, new CaptureStateChangedEventArgs(isCapturing));
                    return;
                }
                // State changes go through the context check only; unlike frames, they do not wait
                // for the context to be committed.
                TryPublishCaptureContext(publicationContext, () =>
                {
                    StateChanged?.Invoke(this, new CaptureStateChangedEventArgs(isCapturing));
                });
            }, $"StateChanged({isCapturing})");
        }

        private CaptureStartPublicationContext? CaptureStartContext(CaptureSessionSnapshot captureSession)
        {
            CaptureStartPublicationContext? context = Volatile.Read(ref _captureStartPublicationContext);
            // A null context also returns null, since null?.CaptureSessionGeneration never equals
            // the session's generation.
            if (context?.CaptureSessionGeneration != captureSession.Generation)
            {
                return null;
            }
            return context;
        }

        private bool TryPublishCaptureStart(CaptureSessionSnapshot captureSession, Action publish)
        {
            ArgumentNullException.ThrowIfNull(publish);
            CaptureStartPublicationContext? context = CaptureStartContext(captureSession);
            // Start publications need a matching context and acceptance by the capture session
            // gate. Unlike TryPublishCaptureFrame, they do not require commit.
            return context != null && TryPublishCaptureStart(captureSession, context, publish);
        }

        private bool TryPublishCaptureStart(CaptureSessionSnapshot captureSession, CaptureStartPublicationContext publicationContext, Action publish)
        {
            bool capturePublished = false;
            // The & is evaluated after TryPublishCaptureContext has run the lambda, so true means
            // both the context and the session gate accepted the publish.
            return TryPublishCaptureContext(publicationContext, () =>
            {
                capturePublished = _captureSessionGate.TryPublish(captureSession, publish);
            }) & capturePublished;
        }

        private bool TryPublishCaptureFrame(CaptureSessionSnapshot captureSession, Action publish)
        {
            CaptureStartPublicationContext? context = CaptureStartContext(captureSession);
            return context != null && TryPublishCaptureFrame(captureSession, context, publish);
        }

        private bool TryPublishCaptureFrame(CaptureSessionSnapshot captureSession, CaptureStartPublicationContext publicationContext, Action publish)
        {
            bool framePublished = false;
            return TryPublishCaptureContext(publicationContext, () =>
            {
                // Frames are held back until the start context is committed, so nothing reaches
                // the UI before commit.
                if (!publicationContext.IsCommitted)
                {
                    return;
                }
                framePublished = _captureSessionGate.TryPublish(captureSession, publish);
            }) & framePublished;
        }

        private void InstallCaptureStartPublicationContext(CaptureStartPublicationContext publicationContext)
        {
            lock (_deviceSessionPublicationSync)
            {
                // Written under the same lock that device-session publishes hold, so none of them
                // runs while the context is being replaced.
                Volatile.Write(ref _captureStartPublicationContext, publicationContext);
            }
            // The callback captures this context object, so a later invalidation retires the
            // context installed here, with the reason selection-owner-invalidated. A null owner
            // registers nothing.
            publicationContext.PublicationOwner?.RegisterInvalidation(() =>
            {
                RetireCaptureStartPublicationContext(publicationContext, "selection-owner-invalidated");
            });
        }
    }
}
