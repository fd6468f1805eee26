using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// Play-time timer of the game mode: the running session and the play time summed over past
/// sessions (kept in the settings). Ticks once a second on the thread that created it.
/// </summary>
public sealed partial class GameTimerService : ObservableObject, IDisposable
{
    private const string CumulativeSecondsKey = "game_timer.cumulative_seconds";
    private readonly DispatcherQueue? _dispatcher = DispatcherQueue.GetForCurrentThread();
    private readonly System.Threading.Timer _timer;
    private DateTime _startedUtc;

    public GameTimerService()
    {
        _timer = new System.Threading.Timer(_ => OnTick(), null, Timeout.Infinite, Timeout.Infinite);
        CumulativePlayTime = TimeSpan.FromSeconds(AppSettings.Instance.Get(CumulativeSecondsKey, 0L));
    }

    public bool IsRunning { get; private set; }

    public TimeSpan SessionDuration { get; private set; }

    public TimeSpan CumulativePlayTime { get; private set; }

    public string SessionDisplay => SessionDuration.TotalHours >= 1
        ? SessionDuration.ToString(@"h\:mm\:ss")
        : SessionDuration.ToString(@"mm\:ss");

    public void Start()
    {
        if (IsRunning) return;
        IsRunning = true;
        _startedUtc = DateTime.UtcNow - SessionDuration;
        _timer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        OnPropertyChanged(nameof(IsRunning));
    }

    /// <summary>Stops the session and adds it to the cumulative play time.</summary>
    public void Stop()
    {
        if (!IsRunning) return;
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
        IsRunning = false;
        CumulativePlayTime += DateTime.UtcNow - _startedUtc;
        AppSettings.Instance.Set(CumulativeSecondsKey, (long)CumulativePlayTime.TotalSeconds);
        SessionDuration = TimeSpan.Zero;
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(CumulativePlayTime));
        RaiseSession();
    }

    /// <summary>Clears the cumulative play time; a running session keeps counting.</summary>
    public void Reset()
    {
        CumulativePlayTime = TimeSpan.Zero;
        AppSettings.Instance.Set(CumulativeSecondsKey, 0L);
        OnPropertyChanged(nameof(CumulativePlayTime));
    }

    private void OnTick()
    {
        if (_dispatcher is null || _dispatcher.HasThreadAccess) Update();
        else _dispatcher.TryEnqueue(Update);

        void Update()
        {
            if (!IsRunning) return;
            SessionDuration = DateTime.UtcNow - _startedUtc;
            RaiseSession();
        }
    }

    private void RaiseSession()
    {
        OnPropertyChanged(nameof(SessionDuration));
        OnPropertyChanged(nameof(SessionDisplay));
    }

    public void Dispose()
    {
        Stop();
        _timer.Dispose();
    }
}
