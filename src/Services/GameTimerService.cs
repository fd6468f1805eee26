using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// Game-mode play timer. Start and Stop run and pause the current session; the play time of earlier
/// sessions is kept as the cumulative play time across runs, and Reset clears it.
/// </summary>
public sealed class GameTimerService : ObservableObject, IDisposable
{
    private const string CumulativeSecondsKey = "game_timer.cumulative_seconds";

    private readonly Stopwatch _session = new();
    private readonly DispatcherQueueTimer? _ticker;
    private TimeSpan _cumulative;
    private bool _disposed;

    /// <summary>Raised once a second while the session runs.</summary>
    public event EventHandler? Tick;
    /// <summary>Raised when the timer starts, stops or is reset.</summary>
    public event EventHandler? TimerChanged;

    public GameTimerService()
    {
        _cumulative = TimeSpan.FromSeconds(Math.Max(0, AppSettings.Instance.Get(CumulativeSecondsKey, 0.0)));
        // The tick only refreshes the display, so without a dispatcher (no UI thread) the timer
        // still counts, it just raises no ticks.
        _ticker = DispatcherQueue.GetForCurrentThread()?.CreateTimer();
        if (_ticker is not null)
        {
            _ticker.Interval = TimeSpan.FromSeconds(1);
            _ticker.Tick += (_, _) => OnTick();
        }
    }

    public bool IsRunning => _session.IsRunning;
    public TimeSpan SessionDuration => _session.Elapsed;
    public TimeSpan CumulativePlayTime => _cumulative;
    public string SessionDisplay => Format(SessionDuration);

    public void Start()
    {
        if (_disposed || _session.IsRunning) return;
        _session.Start();
        _ticker?.Start();
        OnTimerChanged();
    }

    public void Stop()
    {
        if (!_session.IsRunning) return;
        _session.Stop();
        _ticker?.Stop();
        OnTimerChanged();
    }

    /// <summary>Clears the stored cumulative play time; the current session keeps counting.</summary>
    public void Reset()
    {
        _cumulative = TimeSpan.Zero;
        AppSettings.Instance.Set(CumulativeSecondsKey, 0.0);
        OnPropertyChanged(nameof(CumulativePlayTime));
        OnTimerChanged();
    }

    /// <summary>The session ends here: its time is added to the stored cumulative play time.</summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _ticker?.Stop();
        _session.Stop();
        if (_session.Elapsed > TimeSpan.Zero)
        {
            _cumulative += _session.Elapsed;
            AppSettings.Instance.Set(CumulativeSecondsKey, _cumulative.TotalSeconds);
        }
        _session.Reset();
    }

    private void OnTick()
    {
        OnPropertyChanged(nameof(SessionDuration));
        OnPropertyChanged(nameof(SessionDisplay));
        Tick?.Invoke(this, EventArgs.Empty);
    }

    private void OnTimerChanged()
    {
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(SessionDuration));
        OnPropertyChanged(nameof(SessionDisplay));
        TimerChanged?.Invoke(this, EventArgs.Empty);
    }

    private static string Format(TimeSpan value) =>
        value.TotalHours >= 1 ? $"{(long)value.TotalHours}:{value.Minutes:D2}:{value.Seconds:D2}" : value.ToString(@"mm\:ss");
}
