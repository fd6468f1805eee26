using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Helpers;
using SelvoNor.Models;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.NativeBridge;
using SelvoNor.Views;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.Core;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {
        private static readonly TimeSpan NewCaptureCardPromptStabilization = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan ManualRescanEnumerationPoll = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan AutoRecoveredToastDedupe = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan DisconnectedToastDedupe = TimeSpan.FromSeconds(5);
        private static readonly string[] WindowsVersionEndpoints =
        {
            "https://capture.example/api/version?platform=windows",
            "https://capture-cn.example/api/version?platform=windows",
        };
        /// <summary>
        /// This is created once per process. The "N" format gives 32 hex digits without hyphens,
        /// and every diagnostic from this run shares the value.
        /// </summary>
        private static readonly string DiagnosticAppSession = Guid.NewGuid().ToString("N");
        /// <summary>
        /// This comes from assembly metadata under the "PririliaSourceCommit" key. When the
        /// attribute is absent the value is the literal "unknown", never null.
        /// </summary>
        internal static readonly string DiagnosticSourceCommit = Assembly.GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(value => value.Key == "PririliaSourceCommit")?.Value ?? "unknown";
        private static readonly TimeSpan ManagedUhdStartDeadline = TimeSpan.FromSeconds(12);

        [RelayCommand]
        private void ToggleGameTimer()
        {
            GameTimerEnabled = !GameTimerEnabled;
        }

        [RelayCommand]
        private async Task ShowAboutAsync()
        {
            await ShowDialog(L("about/title"),
                L("about/tagline"),
                L("common/close"));
        }

        [RelayCommand]
        private async Task ShowShortcutsHelpAsync()
        {
            // Commands return early unless the owner runtime for this lifecycle epoch and mode is
            // still active. The same check is repeated after awaits because the session can change
            // while a picker or dialog is open.
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            await ShowDialog(L("shortcuts/title"), L("shortcuts/body"), L("common/close"));
        }

        // Self-service troubleshooting: wraps the existing RunDiagnosticsAsync
        // (which already produces <root>/diagnostics/latest.json via DumpDiagnosticReport)
        // with a friendly dialog rather than dumping a cryptic error to the user.
        [RelayCommand]
        private async Task ShowTroubleshootAsync()
        {
            // Break-glass diagnostics stay startup-scoped. A stale login, account
            // exchange, or owner-switch ordinal cannot make bundled diagnostics
            // unavailable to the user.
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;

            // The toast appears first because the diagnostics run can take a while before any
            // dialog appears.
            ShowToast(L("troubleshoot/running"));
            _ = await RunDiagnosticsAsync();

            // The result of the run is discarded. The outcome is read from LatestDiagnostics, the
            // same report written to latest.json.
            var outcome = TroubleshootOutcomeFormatter.FromLatestJson(LatestDiagnostics);

            string title = outcome.Title switch
            {
                TroubleshootOutcome.TitleKind.AllPassed => L("troubleshoot/success_title"),
                TroubleshootOutcome.TitleKind.IssuesFound => L("troubleshoot/issues_title"),
                _ => L("troubleshoot/failed_title"),
            };
            // When the report has no timestamp, the current local time is shown instead, e.g.
            // "2024-01-02 13:45:00 +01:00" in this format. The capture-ready line and its
            // blank-line gap appear only when that check failed.
            string body = outcome.Body switch
            {
                TroubleshootOutcome.BodyKind.AllPassed =>
                    L("troubleshoot/success_body", outcome.GeneratedAt ?? DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz")),
                TroubleshootOutcome.BodyKind.IssuesFound =>
                    L("troubleshoot/issues_body", outcome.FailedCount, outcome.TotalCount,
                        outcome.FailedCaptureReady ? L("troubleshoot/failed_capture_ready_line") + "\n\n" : string.Empty,
                        string.Join("\n", outcome.FailedItems.Select(i => $"  • {i}")),
                        outcome.GeneratedAt ?? DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss zzz")),
                _ => L("troubleshoot/failed_body"),
            };

            // Surface the report as in-app text and let the user copy it or
            // open the folder without leaving the app.
            bool hasReport = outcome.Body != TroubleshootOutcome.BodyKind.Failed;
            // Diagnostics can run long, so ownership is checked again before any dialog is shown
            // for a session that is no longer current.
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            // A Failed body means no report was produced, so only a close button is offered, with
            // nothing to copy or reveal.
            if (!hasReport)
            {
                await ShowDialog(title, body, L("common/close"));
                return;
            }

            var buttons = new SelvoNor.Views.DialogButton[]
            {
                SelvoNor.Views.DialogButton.Primary(L("common/copy"), (_, _) =>
                    DataPackageClipboard.SetText(outcome.RawJson)),
                SelvoNor.Views.DialogButton.Secondary(L("common/open_folder"), (_, _) =>
                {
                    // The path is rebuilt from RootDir when the button is clicked, so it follows
                    // the root at that moment rather than at run time.
                    var latestPath = Path.Combine(RootDir.Value, "diagnostics", "latest.json");
                    revealPathWindowsService(latestPath);
                }),
            };
            await ShowDialog(title, body, L("common/close"), null, buttons);
        }

        [RelayCommand]
        private async Task ShowHighlightDetailAsync()
        {
            // There is no highlight coordinator in some configurations, and then the command does
            // nothing.
            if (_highlightCoordinator == null || !_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            // Eligibility is checked from coarse to fine: capture mode first, then the selected
            // input, then an actual frame source. Each failure records its own diagnostic key.
            if (!HighlightCaptureEligibilityPolicy.NativeCaptureSourceEligibleForMode(CaptureEligibilityMode, IsDirectorMode))
            {
                RecordHighlightDiagnostic("blocked_by_plan");
                Logger.Warn($"[HighlightDetail] Current capture mode is not native-eligible: {CaptureEligibilityMode}");
                await ShowHighlightUnsupportedReasonAsync("mode_not_eligible");
                return;
            }

            if (!HighlightCaptureEligibilityPolicy.NativeSelectfulShellMode(SelectedInputMode))
            {
                RecordHighlightDiagnostic("native_source_not_eligible");
                Logger.Warn($"[HighlightDetail] Selected mode is not native-selectful-eligible: {SelectedInputMode}");
                await ShowHighlightUnsupportedReasonAsync("source_not_eligible");
                return;
            }

            // materializeManagedFallback is false, so only a selected physical source qualifies
            // and no managed substitute is created here.
            if (!_captureService.TryCreateSelectedPreviewFrameSource(materializeManagedFallback: false, out var source))
            {
                RecordHighlightDiagnostic("source_missing");
                Logger.Warn("[HighlightDetail] Selected physical video frame source unavailable");
                await ShowHighlightUnsupportedReasonAsync("source_missing");
                return;
            }

            try
            {
                // Pre-roll is HighlightReplayDuration seconds and post-roll is a fixed 4 s. With a
                // 30 s replay the clip spans 30 s before now to 4 s after. Each press gets a
                // distinct snapshot generation from the atomic increment. The checkpoint token
                // uses the invariant culture so its digits never vary by locale.
                var request = SelvoNor.CoreLogic.HighlightMomentPolicy.DefaultRequest(
                    DateTimeOffset.UtcNow,
                    pre: TimeSpan.FromSeconds(HighlightReplayDuration),
                    post: TimeSpan.FromSeconds(4),
                    snapshotGeneration: Interlocked.Increment(ref _highlightSnapshotGeneration),
                    sourceGeneration: PririliaHighlightCaptureIngress.SourceGeneration,
                    checkpointToken: _liveCaptureEvidenceEpoch.ToString(System.Globalization.CultureInfo.InvariantCulture));
                var result = await _highlightCoordinator.RecordCurrentAsync(source, request);
                // Queued capture-thread continuations are drained before the result is counted, so
                // the counters below follow the state the coordinator left behind.
                MainThreadExtensions.CaptureThreadAffineCoordinator.DrainQueuedContinuationsForStateCoherency();
                RecordHighlightDiagnostic(result.TerminalCode);
                if (result.Status == PririliaHighlightCaptureStatus.Success)
                {
                    // The owner runtime is checked again after the await. If the session changed
                    // during recording, the counters and toast are skipped, although the
                    // diagnostic was already recorded.
                    if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                        return;
                    HighlightCommittedCount++;
                    if (result.PhysicalProducerBounded)
                        HighlightBoundedCount++;
                    ShowToast(L("highlight/success"), CreatePreviewImage(result.PreviewFile));
                    return;
                }

                string message = result.Status == PririliaHighlightCaptureStatus.Unsupported
                    ? L("highlight/unsupported", result.TerminalCode)
                    : L("highlight/failed", result.TerminalCode);
                ShowToast(message);
                await ShowHighlightUnsupportedReasonAsync(result.TerminalCode);
            }
            catch (Exception ex)
            {
                RecordHighlightDiagnostic("failed");
                Logger.Warn($"[HighlightDetail] Failed: {ex.Message}");
                ShowToast(L("highlight/failed"));
            }
        }

        private void RecordHighlightDiagnostic(string key)
        {
            // A null key counts as "failed". Keys are lower-cased and hyphens become underscores,
            // so "Source-Missing" and "source_missing" share one counter.
            string normalized = (key ?? "failed").ToLowerInvariant().Replace('-', '_');
            // A key's first occurrence stores 1. Later ones add 1 to the stored value.
            _highlightDiagnosticCounts[normalized] =
                _highlightDiagnosticCounts.TryGetValue(normalized, out var current) ? current + 1 : 1;
        }

        private async Task ShowHighlightUnsupportedReasonAsync(string reason)
        {
            // "mode_not_eligible" and "blocked_by_plan" share one message. Any other code,
            // including terminal codes from the coordinator, falls through to the generic text
            // with the code shown.
            string text = reason switch
            {
                "source_missing" => L("highlight/unsupported_source"),
                "source_not_eligible" => L("highlight/unsupported_source_not_eligible"),
                "mode_not_eligible" or "blocked_by_plan" => L("highlight/unsupported_mode"),
                _ => L("highlight/unsupported_generic", reason)
            };
            await ShowDialog(L("highlight/unsupported_title"), text, L("common/close"));
        }

        [RelayCommand]
        private void OpenToastFile()
        {
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            string filePath = ToastFilePath;
            if (!string.IsNullOrEmpty(filePath))
                openProductArtifactPathForMode(false, filePath);
        }

        [RelayCommand]
        private async Task OpenOutputFolderAsync()
        {
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            try
            {
                var folder = await ObtainArtifactRootFolderAsync(false);
                if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                    return;
                // The folder launch is started without awaiting it, so the command returns before
                // Explorer opens.
                folder.Path.LaunchFolderAsync().FireAndForget();
            }
            catch (Exception ex)
            {
                Logger.Warn($"[OpenOutputFolder] Failed: {ex.Message}");
            }
        }

        [RelayCommand]
        private async Task ShowGifMakerAsync()
        {
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            string filePath;
            try
            {
                filePath = await PickVideoFileAsync();
                if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                    return;
                // An empty path means the picker was cancelled, and the command stops without any
                // toast.
                if (string.IsNullOrEmpty(filePath))
                {
                    // User cancelled the picker — not an error, no dialog needed.
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"[GifMaker] PickVideoFileAsync threw: {ex}");
                ShowToast(L("gif/pick_failed"));
                return;
            }

            GifMakerDialog dialog;
            try
            {
                dialog = new GifMakerDialog(
                    filePath,
                    path => _gifService.RequestFramesAsync(path, CancellationToken.None),
                    path => _gifService.RequestInfoAsync(path, CancellationToken.None),
                    (path, opts) => _gifService.RequestConvertAsync(path, opts));
            }
            catch (Exception ex)
            {
                // This is the "existing version minimal dialog" path — failure here
                // means even the trivial constructor can't run, which only happens
                // on an APPCONTAINER / package-identity misconfiguration. Worth
                // surfacing a marker so support can correlate.
                Logger.Error($"[GifMaker] dialog ctor failed: {ex}");
                ShowToast(L("gif/dialog_failed"));
                return;
            }

            // Host the GIF-maker dialog inside the main window's existing XamlRoot —
            // not via a freshly constructed DialogService whose XamlRoot may be stale
            // by the time the user clicks. If the root vanishes between captures of
            // “_mainWindow.Content?.XamlRoot” and the actual ShowAsyncAttached call,
            // the dialog stays invisible with no exception (the exact observed bug).
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            // The owner check is repeated around reading the root because the owner runtime can
            // change while the picker and constructor run.
            XamlRoot? root = _mainWindow.Content?.XamlRoot;
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            // When the main window has no usable XamlRoot yet, this waits about one frame (16 ms)
            // and queues a fresh run of the whole command on the window's dispatcher, then
            // returns. The rerun starts from the top, so the user sees the file picker again.
            if (root == null || root.Content == null)
            {
                // XamlRoot unavailable is a real signal (the same root that the
                // diagnostics layer flagged when XamlRoot.Content == null). Leaving
                // this silent is what made the symptom invisible.
                Logger.Warn("[GifMaker] main window XamlRoot unavailable at dialog open time; retrying after layout");
                // Why not bail out and rely on the user to retry: the failure path
                // around XamlRoot is timing-dependent (the root appears a few frames
                // after Content is set), so a short retry after layout covers it.
                var delayedRoot = await global::System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(16))
                    .ContinueWith(_ =>
                    {
                        // TryEnqueue queues the rerun on the UI thread, so it starts after this
                        // continuation returns.
                        _mainWindow.DispatcherQueue.TryEnqueue(() => ShowGifMakerAsync().FireAndForget());
                        return _mainWindow.Content?.XamlRoot;
                    }, global::System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                return;
            }
            // A dialog without a root is bound to the main window's root. If it is already bound
            // to a different root, it is never shown, so the dialog never spans two roots.
            if (dialog.XamlRoot == null)
                dialog.XamlRoot = root;
            else if (!ReferenceEquals(dialog.XamlRoot, root))
            {
                Logger.Warn("[GifMaker] Gif dialog already bound to a different XamlRoot; skipping show");
                return;
            }

            ContentDialogResult userResult;
            try
            {
                userResult = await dialog.ShowAsync();
            }
            catch (Exception ex)
            {
                Logger.Error($"[GifMaker] ShowAsync threw: {ex}");
                ShowToast(L("gif/dialog_failed"));
                return;
            }

            // Anything other than Primary is a dismissal. Only a stall narration is logged and no
            // conversion runs.
            if (userResult != ContentDialogResult.Primary)
            {
                DiagnosticsService.NarrateIfStalled("gif_session", TimeSpan.FromSeconds(10),
                    $"hypothesis=[gif_dismissed] file={filePath} — the user reached the dialog but dismissed " +
                    "it without converting; the command was silently doing nothing, which is exactly what a " +
                    "user can misread as \"the button does not work\"");
                return;
            }

            var output = dialog.Output;
            // Primary with no Output yields no conversion request, so the command ends after a
            // warning.
            if (output == null)
            {
                Logger.Warn("[GifMaker] Dialog returned Primary but Output is null");
                return;
            }

            // The view-model flag and the service flag are set together and always cleared
            // together in finally, even when conversion throws.
            IsConverting = true;
            _conversionService.IsConverting = true;
            try
            {
                // Suspend stream polling. GifService doesn't share ownership today,
                // but pausing capture during conversion keeps I/O + GPU contention
                // off the critical path during user-visible conversion.
                _captureService.StopPreview();

                var convResult = await _gifService.RequestConvertAsync(
                    filePath, output, CancellationToken.None);

                // Success is judged by the output file existing on disk, not only by a non-null
                // path.
                if (convResult.OutputPath != null && File.Exists(convResult.OutputPath))
                {
                    var fileInfo = new System.IO.FileInfo(convResult.OutputPath);
                    // Sizes use 1024-based steps. For example, 900 B stays "900 B", 1536 B shows
                    // "1.5 KB", and 3145728 B shows "3.0 MB". The decimal separator follows the
                    // current culture.
                    string sizeStr = fileInfo.Length switch
                    {
                        < 1024 => $"{fileInfo.Length} B",
                        < 1048576 => $"{fileInfo.Length / 1024.0:F1} KB",
                        _ => $"{fileInfo.Length / 1048576.0:F1} MB"
                    };

                    ShowToast(L("gif/success", sizeStr));
                    LastConversionResult = convResult.OutputPath;

                    // Open the folder containing the converted GIF
                    FileLauncherHelper.LaunchFileInFolderAsync(Windows.Storage.StorageFile.GetFileFromPathAsync(convResult.OutputPath).AsTask().Result.Path).FireAndForget();
                }
                else
                {
                    ShowToast(L("toast/gif_failed"));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"[Gif] Conversion failed: {ex.Message}");
                ShowToast(L("toast/gif_failed"));
            }
            finally
            {
                IsConverting = false;
                _conversionService.IsConverting = false;
                // Reopen the active selected source, whether ordinary capture
                // or 4K through TryOpenSelectedPhysicalStream.
                if (_mainWindow != null &&
                    _captureService.IsCapturing &&
                    !_shellServices.IsRefreshingDevices)
                {
                    _shellServices.DelayInvoke(() =>
                    {
                        if (_mainWindow != null && _shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                            _ = RefreshAndAutoSelectAsync(false);
                    }, TimeSpan.FromMilliseconds(1500));
                }
            }
        }

        [RelayCommand]
        private async Task UpdateRecordingModeAsync(int index) => await SelectRecordingMode(index, true);

        [RelayCommand]
        private async Task SwitchRecordingMode()
        {
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode)) return;
            ToggleRecordingModeInternal();
            await AutoConnectOnModeSwitchAsync();
        }

        /// <summary>
        /// Decouple "reconnect" from "refresh device list". Caller wants
        /// to reattach capture to the current capture card — re-running
        /// the full enumeration was silently dropping the user because the
        /// device list can be non-empty-but-not-yet-settled (the Camera/Graph
        /// backend emits the device at slot 0 before Hardware/WGC finishes).
        /// </summary>
        [RelayCommand]
        private async Task ForceReconnect()
        {
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode)) return;
            if (_mainWindow == null) return;
            ShowToast(L("toast/reconnecting"));
            // Director owns its own capture; MS2109 capability switches stay in
            // AutoConnectOnModeSwitchAsync, which returns early for non-HDMI.
            if (IsDirectorMode || !HasCaptureCardSelected || !SelectedInputMode.IsHdmiDevice)
            {
                // If nothing is open or the active source needs no MS2109 switch,
                // take the normal inventory route so PC-screen-only startup can
                // connect a camera/P2P display without demanding a capture card.
                await RefreshAndAutoSelectAsync(true);
                return;
            }

            // HDMI path — bypass the full RefreshDevicesAsync wait. The UVC
            // backend is already running (the user just switched modes within
            // an already-attached capture card), so we just need to tear down the
            // old capture graph and start the new one.
            try
            {
                await StopPreviewOnlyAsync();
                // Reset the auto-mode switch latch so AutoConnectOnModeSwitchAsync
                // will absolutely fire the switch even if a prior attempt's
                // latch state is stuck (which can happen when the user taps
                // "reconnect" before the hardware has responded).
                ResetAutoModeSwitchLatch();
                await AutoConnectOnModeSwitchAsync();
            }
            catch (Exception ex)
            {
                // Any failure in the fast path falls back to the full refresh, so the command
                // always ends with some reconnect attempt.
                Logger.Warn($"[ForceReconnect] Fast reconnect failed, falling back to full refresh: {ex.Message}");
                await RefreshAndAutoSelectAsync(true);
            }
        }

        [RelayCommand]
        private void UpdateCodec(int index)
        {
            // The index is cast straight to the enum, so the list order in the UI must match the
            // CodecType declaration order. The same holds for the other index-based setters below.
            CodecType codec = (CodecType)index;
            SelectedCodec = codec;
            var opts = _captureService.CurrentOptions;
            // Without current options, only the selection changes. It reaches capture when options
            // are next built.
            if (opts != null) opts.Codec = codec;
        }

        [RelayCommand]
        private void UpdateRateControl(int index)
        {
            RateControlMode mode = (RateControlMode)index;
            SelectedRateControl = mode;
            var opts = _captureService.CurrentOptions;
            if (opts != null) opts.RateControl = mode;
        }

        [RelayCommand]
        private void UpdateMaxRecordingFps(double fps)
        {
            ApplyMaxRecordingFps(fps);
        }

        [RelayCommand]
        private void UpdateAudioBitrate(int bitrate)
        {
            ApplyAudioBitrate(bitrate);
        }

        [RelayCommand]
        private void UpdateScreenshotFormat(int index)
        {
            ApplyScreenshotFormat((ImageFormat)index);
        }

        [RelayCommand]
        private void UpdateBitrate(int kbps)
        {
            SelectedBitrate = kbps;
            var opts = _captureService.CurrentOptions;
            // The value arrives in kbps and is stored in bps: 8000 kbps becomes 8,000,000. The
            // product is an int, so inputs above about 2,147,483 kbps do not fit.
            if (opts != null) opts.VideoBitrateBps = kbps * 1_000;
        }

        [RelayCommand]
        private void UpdateContainer(int index)
        {
            ContainerType container = (ContainerType)index;
            SelectedContainer = container;
            var opts = _captureService.CurrentOptions;
            if (opts != null) opts.Container = container;
        }

        [RelayCommand]
        private void UpdateRecordingResolution(int index)
        {
            ApplyRecordingResolution((QualityPreset)index);
        }

        [RelayCommand]
        private void UpdateHighlightSensitivity(int index)
        {
            // Apply writes the backing field by ref, so the generated property's change
            // notification is not raised here.
            HighlightFeatureControlPolicy.Apply(ref _highlightSensitivityIndex, index);
        }

        [RelayCommand]
        private void UpdateReplayDuration(int index)
        {
            HighlightFeatureControlPolicy.Apply(ref _highlightReplayDurationIndex, index);
        }

        [RelayCommand]
        private void UpdateCooldown(int index)
        {
            HighlightFeatureControlPolicy.Apply(ref _highlightCooldownIndex, index);
        }

        [RelayCommand]
        private async Task PickOutputDirectoryAsync()
        {
            await PickArtifactDirectoryAsync(false);
        }

        [RelayCommand]
        private async Task PickRootDirectoryAsync()
        {
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            var path = await PickFolderAsync();
            if (!_shellServices.ActiveOwnerRuntimeCurrent(_lifecycleEpoch, IsDirectorMode))
                return;
            if (!string.IsNullOrEmpty(path))
            {
                // The picked path is classified against the sync root. On acceptance the checked
                // root is stored, not the raw picker path.
                var policy = ArtifactRootAdmissionPolicy.Classify(path, _syncRoot.Value);
                if (policy.DecisionKind != ArtifactRootAdmissionDecision.Accept)
                {
                    RejectArtifactRootSelection(policy.CheckedRoot);
                    return;
                }
                RootDir.Value = policy.CheckedRoot;
                // Storage info and the recordings list are refreshed only after RootDir changes,
                // so both read the new root.
                RefreshStorageInfo();
                _ = RefreshRecordingsAsync();
            }
        }

        [RelayCommand]
        private async Task PickScreenshotDirectoryAsync()
        {
            await PickArtifactDirectoryAsync(true);
        }

        [RelayCommand]
        private async Task ImportLutAsync()
        {
            var picker = new global::Windows.Storage.Pickers.FileOpenPicker();
            InitializeWithWindow(picker, WindowService.Instance.Mediated.HwndProvider());
            picker.FileTypeFilter.Add(".cube");
            picker.SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.Desktop;

            // Multi-select is allowed, but only the first file is imported.
            var files = await PickerDispatcher.DispatchMultipleFilesAsync(picker);
            if (files.Count > 0)
            {
                var file = files[0];
                var path = file.Path;
                LutDraftSource = path;

                var info = _colorService.GetLutCubeInfo(path);
                if (info != null)
                {
                    // The cube TITLE is used when present; otherwise the file's display name.
                    LutDraftName = string.IsNullOrEmpty(info.Title) ? file.DisplayName : info.Title;
                    LutDraftSize = info.LutSize;
                    // A LUT that warps RGB is always Custom. Otherwise its kind comes from the
                    // intensity ratio.
                    LutDraftKind = info.WarpsRgb
                        ? LutKind.Custom
                        : ColorService.ClassifyLutIntensityRatio(info.IntensityRatio);
                }
                else
                {
                    // A standard `.cube` importer has only two script-visible
                    // fields: TITLE and LUT_3D_SIZE. They do not identify the
                    // mathematically continuous gray ray, and ColorService rejects
                    // sources whose proof cannot be bound to the exact table
                    // pixels. Keeping a Custom fallback therefore creates a
                    // deceptive approval path that is guaranteed to fail immediately
                    // after the required last-moment sovereign authorization.
                    LutDraftName = file.DisplayName;
                    // A size of 0 marks a cube whose header info could not be read.
                    LutDraftSize = 0;
                    LutDraftKind = LutKind.Custom;
                }
                // Direct product entry preserves the selected file's exact
                // Custom identity but applies an ordinary mapping directly.
                // Guardian is therefore the only interactively reachable
                // proof origin regardless of LUT_3D_SIZE or TITLE; neither
                // field can create an exact-bypass imported proof.
                LutDraftProofOrigin = SelvoNor.Entitlement.LutProofOrigin.GuardianCertified;

                ShowLutDraftControls = true;
                ShowToast(L("color/import_ready", LutDraftName ?? file.DisplayName));
            }
        }

        [RelayCommand]
        private async Task ApplyLutDraftAsync()
        {
            // Without a selected source there is nothing to apply, so only the error toast is
            // shown.
            if (string.IsNullOrEmpty(LutDraftSource))
            {
                ShowToast(L("error/no_file_selected"));
                return;
            }

            await ApplyMutableLutDraftOnlyAsync(transaction =>
                ConfigureLutDraft(transaction, ColorLutMutationKind.Draft));
            _ = await SyncEntitlementsAsync();

            ShowToast(L("color/import_applied", LutDraftName ?? "LUT"));
        }

        [RelayCommand]
        private async Task CancelLutDraftAsync()
        {
            ApplyMutableLutDraftOnlyAsync(transaction =>
                ConfigureLutDraft(transaction, ColorLutMutationKind.Cancel));
            _ = await SyncEntitlementsAsync();
        }

        /// <summary>
        /// Walks the active directory and selects the neutral LUT it ships, or
        /// clears the selection when the directory has none. The neutral LUT is
        /// what lets a premium sensitivity preset hold its exact unity matrix.
        /// </summary>
        [RelayCommand]
        private async Task SelectNeutralLut()
        {
            // Without an active LUT directory there is no neutral LUT to select, so nothing is
            // changed.
            if (ActiveColorLutDirectory is null)
            {
                ShowToast(L("color/import_failed_procure"));
                return;
            }

            await ApplyMutableLutDraftOnlyAsync(async (transaction, ct) =>
            {
                var colorService = transaction.ColorService;
                colorService.SelectNeutralColorLut();
                var outcome = colorService.SelectedColorLutOutcome;
                // Any outcome other than Applied throws inside the transaction, so the LUT is
                // never applied to the current source in that case.
                if (outcome.ApplicationDecision != ColorLutApplicationDecision.Applied)
                {
                    throw new ColorLutStateInvariantException(
                        ColorLutStateInvariant.SelectedLutAuthorityMismatch,
                        (byte)ColorLutOperationDomain.NeutralSelection,
                        outcome.CustomLutOperation,
                        0,
                        (byte)ApplicationDecision.CurrentlyAbsentCleared,
                        (byte)ColorLutApplicationDecision.AbsentCleared,
                        colorService.SelectedColorLutSource == null ? (byte)0 : (byte)1,
                        colorService.SelectedColorLutSource == null ? (byte)0 : (byte)1);
                }
                // ConfigureAwait(false) means the code after this may resume off the UI thread.
                await colorService.ApplyColorLutToCurrentSourceAsync(
                    transaction.PackagedColorLutRoot,
                    DisconnectPreferredPreviewSelectionAsync,
                    ct).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        public sealed record BeautyPresetOption(string Id, string Name);

        private sealed partial record UserDataSessionProjection(
            SelvoNor.CoreLogic.UserDataBinding Binding,
            SelvoNor.Entitlement.AccountLoginEpoch Login,
            long Epoch);
    }
}
