using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Vortice.Direct3D11;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Resources;
using SelvoNor.Services;
using SelvoNor.Interop;
using SelvoNor.Studio;

namespace SelvoNor.ViewModels;

public partial class MainViewModel
{
    private readonly RecordingService _recordingService;
    private CreationReservation? _singleRecordingReservation;
    private readonly ScreenshotService _screenshotService;
    private readonly AudioService _audioService;
    private readonly GameTimerService _gameTimer;
    private readonly InstantReplayService _instantReplay;
    private readonly WatermarkService _watermarkService;
    private readonly SignalSleepDetectionService _signalSleep;
    private DispatcherTimer? _fullscreenNudgeTimer;
    private CancellationTokenSource? _hlExtendCts;

    private readonly LutOutputTransitionGate _lutOutputTransitionGate = new();

    [ObservableProperty]
    private MediaFormat? _selectedFormat;

    [ObservableProperty]
    private double _selectedFps = 60;

    [ObservableProperty]
    private string _pixelFormat = "";

    [ObservableProperty]
    private bool _isRecordingPaused;
    [ObservableProperty]
    private bool _isAudioMuted;

    /// <summary>
    /// Start capture with an optional device override.
    /// </summary>
    private async Task StartCaptureWithDeviceAsync(
        CaptureDevice? deviceOverride,
        MediaFormat? exactFormatOverride = null,
        CaptureStartPublicationOwner? publicationOwner = null,
        long expectedDeviceSessionGeneration = 0,
        string? expectedDeviceSessionKey = null)
    {
        var device = deviceOverride ?? SelectedVideoDevice;
        if (device == null) return;
        if (!TryReserveStudioRawCamera(device, out var studioCameraOwner)) return;

        try
        {
            var format = exactFormatOverride ?? SelectedFormat;
            int width = format?.Width ?? 1920;
            int height = format?.Height ?? 1080;

            // P1: Reset format update flag for new capture session
            _hasUpdatedFormatFromCapture = false;

            // P1: Reset mismatch notification flag for new capture session
            _hasShownResolutionMismatchToast = false;

            // Pass initial scale mode before capture starts
            _captureService.InitialScaleMode = PreviewScaleMode;

            var effectiveFps = exactFormatOverride?.MaxFrameRate ?? SelectedFps;

            // Clamp the frame rate to the safe band for the requested resolution.
            var clampedFps = FpsClamp.ClampFpsToSafeBand(width, height, effectiveFps);
            if (clampedFps != effectiveFps)
                Logger.Log("VM", $"★ FPS clamped {effectiveFps:F0} → {clampedFps:F0} (1080p safe band; SelectedFormat revert was probably ComboBox auto-select)");
            Logger.Log("VM", $"StartCaptureAsync entry: device='{device.Name}' " +
                $"override={deviceOverride != null} selected='{SelectedVideoDevice?.Name ?? "(null)"}' " +
                $"exactCap={exactFormatOverride != null} {width}x{height}@{clampedFps:F3}fps pixel='{format?.PixelFormat ?? ""}'");

            if (publicationOwner == null)
            {
                await _captureService.StartAsync(device, width, height, clampedFps, format?.PixelFormat);
            }
            else
            {
                await _captureService.StartOwnedAsync(
                    device,
                    width,
                    height,
                    clampedFps,
                    format?.PixelFormat,
                    publicationOwner,
                    expectedDeviceSessionGeneration: expectedDeviceSessionGeneration,
                    expectedDeviceSessionKey);
            }
            if (publicationOwner != null && !publicationOwner.IsCurrent)
                throw new OperationCanceledException("capture selection was superseded after service start");

            // Query USB link details for the device.
            QueryUsbDetailsAsync();

            // Set up the capture card audio pipeline.
            await SetupCaptureCardAudioPipelineAsync(device, "StartCapture", false);

            // P1: Start Instant Replay if toggle is already ON
            if (IsInstantReplayEnabled)
            {
                await StartInstantReplayWithLutTransitionAsync();
                if (_instantReplay.StartFailed)
                {
                    ShowToast(_instantReplay.StartFailReason ?? L10n.L("error/replay_buffer_start_failed"));
                }
            }

            ReconcileHighlightDetectionState();

            // Start Signal Sleep detection service.
            _signalSleep.Start();

            // Start the game timer if it is not already running.
            if (!_gameTimer.IsRunning)
            {
                _gameTimer.Start();
                IsGameTimerRunning = true;
            }

            // Start fullscreen nudge timer
            StartFullscreenNudgeTimer();
        }
        finally
        {
            studioCameraOwner?.Dispose();
        }
    }

    private void StartFullscreenNudgeTimer()
    {
        _fullscreenNudgeTimer?.Stop();
        if (IsGameMode) return;
        _fullscreenNudgeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(120) };
        _fullscreenNudgeTimer.Tick += (_, _) =>
        {
            _fullscreenNudgeTimer?.Stop();
            if (!IsGameMode && IsCapturing)
            {
                ShowFullscreenNudge = true;
                ShowToast(L10n.L("nudge_fullscreen"));
                var resetTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
                resetTimer.Tick += (_, _) => { ShowFullscreenNudge = false; resetTimer.Stop(); };
                resetTimer.Start();
            }
        };
        _fullscreenNudgeTimer.Start();
    }
}
