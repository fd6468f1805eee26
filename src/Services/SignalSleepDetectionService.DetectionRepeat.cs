/*
 * Tracks whether the capture signal has gone to sleep because no video frames are arriving. Start
 * creates a one-second DispatcherTimer whose ticks run CheckSignalState, which measures frame ages
 * from CaptureService and asks SignalSleepNoFramePolicy whether to report no-frame. IsSleeping and
 * SleepReason hold the shared state, and SleepStateChanged is raised when that state is entered or
 * left. Start and ForceReconnect open a grace window that is passed to the policy, while Stop and
 * Dispose drop the timer and clear any sleep.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace SelvoNor.Services;

/// <summary>
/// Signal-sleep detection — declares sleep when the most recent video frame
/// is older than NoFrameTimeoutSeconds, which covers hangs or disconnects
/// where no frames arrive at all.
/// </summary>
public partial class SignalSleepDetectionService : ObservableObject, IDisposable
{
    private readonly CaptureService _captureService;
    private DispatcherTimer? _checkTimer;

    // Grace period after Start() / ForceReconnect() so that startup or a
    // manual reconnect is not falsely flagged as "no frame".
    private DateTime _noFrameGraceUntil = DateTime.UtcNow;

    /// <summary>
    /// Used both as the no-frame timeout handed to the policy and as the length of the grace
    /// window.
    /// </summary>
    private const int NoFrameTimeoutSeconds = 5;

    public event EventHandler<SleepStateChangedEventArgs>? SleepStateChanged;

    [ObservableProperty]
    private bool _isSleeping;

    [ObservableProperty]
    private SleepReason _sleepReason;

    [ObservableProperty]
    private bool _isEnabled = true;

    public SignalSleepDetectionService(CaptureService captureService)
    {
        _captureService = captureService;
    }

    public void Start()
    {
        if (!IsEnabled)
            return;

        // A second Start while the timer runs only renews the grace window, so no duplicate timer
        // or Tick handler is created.
        if (_checkTimer is not null)
        {
            ForceReconnect();
            return;
        }

        _noFrameGraceUntil = DateTime.UtcNow.AddSeconds(NoFrameTimeoutSeconds);
        IsSleeping = false;
        SleepReason = SleepReason.None;

        _checkTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _checkTimer.Tick += (_, _) => CheckSignalState();
        _checkTimer.Start();
    }

    public void Stop()
    {
        _checkTimer?.Stop();
        // Clearing the field lets a later Start build a fresh timer instead of taking the
        // ForceReconnect branch.
        _checkTimer = null;

        if (IsSleeping)
        {
            IsSleeping = false;
            SleepReason = SleepReason.None;
            SleepStateChanged?.Invoke(this, new SleepStateChangedEventArgs(false, SleepReason.None));
        }
    }

    public void ForceReconnect()
    {
        // Allow 5 s before flagging no-frame again.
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
        var delivered = _captureService.CurrentDeliveredFrameEvidence;
        // With no active generation the age is infinite, so the policy sees the current generation
        // as never having delivered a frame.
        var currentFrameAgeSeconds = delivered.ActiveGeneration > 0
            ? CaptureSignalHealthPolicy.MeasureGenerationAgeSeconds(
                delivered.ActivatedAtTimestamp,
                System.Diagnostics.Stopwatch.GetTimestamp(),
                System.Diagnostics.Stopwatch.Frequency)
            : double.PositiveInfinity;
        var legacyGenerationTime = _captureService.LastVideoFrameTime;
        // DateTime.MinValue means no frame time was recorded; the clamp keeps the age at zero if
        // the recorded time is later than now.
        var legacyLastFrameAge = legacyGenerationTime == DateTime.MinValue
            ? double.PositiveInfinity
            : Math.Max(0, (now - legacyGenerationTime).TotalSeconds);

        // The last evidence flag is true while still inside the grace window, e.g. within 5 s
        // after Start.
        var shouldReportNoFrame = SignalSleepNoFramePolicy.ShouldReportNoFrame(
            new SignalSleepNoFrameEvidence(_captureService.IsCapturing,
                                         delivered.ActiveGeneration,
                                         currentFrameAgeSeconds,
                                         delivered.HasCurrentFrame,
                                         legacyLastFrameAge,
                                         now < _noFrameGraceUntil),
            NoFrameTimeoutSeconds);

        if (shouldReportNoFrame)
        {
            // The event is raised only on entering no-frame, so later ticks that still report
            // no-frame stay silent.
            if (!IsSleeping || SleepReason != SleepReason.NoFrame)
            {
                IsSleeping = true;
                SleepReason = SleepReason.NoFrame;
                SleepStateChanged?.Invoke(this, new SleepStateChangedEventArgs(true, SleepReason.NoFrame));
            }
            return;
        }

        if (IsSleeping)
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
