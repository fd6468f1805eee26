using System;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

public sealed class SleepStateChangedEventArgs : EventArgs
{
    public SleepStateChangedEventArgs(bool isSleeping, SleepReason reason)
    {
        IsSleeping = isSleeping;
        Reason = reason;
    }
    public bool IsSleeping { get; }
    public SleepReason Reason { get; }
}

/// <summary>
/// Re-checks the delivered-frame clocks once a second on the dispatcher thread
/// and reports a sleep state while the live source produces no frames.
/// </summary>
public partial class SignalSleepDetectionService : ObservableObject, IDisposable
{
    private readonly CaptureService _captureService;
    private DispatcherTimer? _checkTimer;
    /// <summary>
    /// Until this UTC time, missing frames are treated as reconnect grace and not reported as
    /// sleep.
    /// </summary>
    private DateTime _noFrameGraceUntil = DateTime.UtcNow;

    [ObservablePropertyAttribute]
    private bool _isEnabled = true;

    [ObservablePropertyAttribute]
    private bool _isSleeping;

    [ObservablePropertyAttribute]
    private SleepReason _sleepReason;

    /// <summary>No processed frame for this long counts as a stalled source.</summary>
    private const int NoFrameTimeoutSeconds = 5;

    public event EventHandler<SleepStateChangedEventArgs>? SleepStateChanged;

    public SignalSleepDetectionService(CaptureService captureService)
    {
        _captureService = captureService;
    }

    /// <summary>
    /// Starts the UI monitor. Call when capture starts. A Start() while the
    /// monitor is already running is treated as a reconnect: pending sleep is
    /// cleared and a new no-frame grace window is opened.
    /// </summary>
    public void Start()
    {
        // A disabled service never starts a timer, so no sleep state is ever raised.
        if (!IsEnabled) return;

        // A second Start while the timer is running only refreshes the grace window, so only one
        // timer ever exists.
        if (_checkTimer is not null)
        {
            ForceReconnect();
            return;
        }

        // Opens a 5-second grace window so the first frames after capture starts are not reported
        // as missing.
        _noFrameGraceUntil = DateTime.UtcNow.AddSeconds(NoFrameTimeoutSeconds);
        IsSleeping = false;
        SleepReason = SleepReason.None;

        _checkTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // The tick runs on the dispatcher thread, so property changes and events reach the UI
        // thread.
        _checkTimer.Tick += (_, _) => CheckSignalState();
        _checkTimer.Start();
    }

    /// <summary>Stops the UI monitor. Call when capture stops.</summary>
    public void Stop()
    {
        _checkTimer?.Stop();
        _checkTimer = null;

        // Raises a wake event only if the service was sleeping, so listeners do not stay in the
        // sleep state after stopping.
        if (IsSleeping)
        {
            IsSleeping = false;
            SleepReason = SleepReason.None;
            SleepStateChanged?.Invoke(this, new SleepStateChangedEventArgs(false, SleepReason.None));
        }
    }

    /// <summary>
    /// Instant reconnect to a freshly restarted source: drops sleep and opens a
    /// new no-frame grace window.
    /// </summary>
    public void ForceReconnect()
    {
        _noFrameGraceUntil = DateTime.UtcNow.AddSeconds(NoFrameTimeoutSeconds);

        if (IsSleeping)
        {
            IsSleeping = false;
            SleepReason = SleepReason.None;
            SleepStateChanged?.Invoke(this, new SleepStateChangedEventArgs(false, SleepReason.None));
        }
    }

    private void CheckSignalState()
    {
        var now = DateTime.UtcNow;
        var evidence = _captureService.CurrentDeliveredFrameEvidence;
        // Without an active generation its age is infinite, which reads as no frames ever
        // delivered.
        double generationAgeSeconds = evidence.ActiveGeneration > 0
            ? CoreLogic.CaptureSignalHealthPolicy.MeasureGenerationAgeSeconds(
                evidence.ActivatedAtTimestamp,
                System.Diagnostics.Stopwatch.GetTimestamp(),
                System.Diagnostics.Stopwatch.Frequency)
            : double.PositiveInfinity;
        var lastVideo = _captureService.LastVideoFrameTime;
        // MinValue means no video frame yet, so its age is infinite; the Max clamps a negative age
        // after a clock step back to zero.
        double lastVideoAgeSeconds = lastVideo == DateTime.MinValue
            ? double.PositiveInfinity
            : Math.Max(0d, (now - lastVideo).TotalSeconds);
        if (CoreLogic.SignalSleepNoFramePolicy.ShouldReportNoFrame(
                new CoreLogic.SignalSleepNoFrameEvidence(
                    IsCapturing: _captureService.IsCapturing,
                    ActiveGeneration: evidence.ActiveGeneration,
                    GenerationAgeSeconds: generationAgeSeconds,
                    HasCurrentFrame: evidence.HasCurrentFrame,
                    LastFrameAgeSeconds: lastVideoAgeSeconds,
                    ReconnectGraceActive: now < _noFrameGraceUntil),
                NoFrameTimeoutSeconds))
        {
            // The event fires only on entering NoFrame sleep, not on every tick while it lasts.
            if (!IsSleeping || SleepReason != SleepReason.NoFrame)
            {
                IsSleeping = true;
                SleepReason = SleepReason.NoFrame;
                SleepStateChanged?.Invoke(this, new SleepStateChangedEventArgs(true, SleepReason.NoFrame));
            }
        }
        else if (IsSleeping)
        {
            IsSleeping = false;
            SleepReason = SleepReason.None;
            SleepStateChanged?.Invoke(this, new SleepStateChangedEventArgs(false, SleepReason.None));
        }
    }

    public void Dispose()
    {
        Stop();
    }
}
