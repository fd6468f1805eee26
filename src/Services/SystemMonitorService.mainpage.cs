using SelvoNor.Helpers;

namespace SelvoNor.Services;

public sealed partial class SystemMonitorService
{
    /// <summary>
    /// The periodic samples feed MainPage's status bar: the page turns them on, under a new session id, when it
    /// loads and off when it unloads.
    /// </summary>
    internal void SetPeriodicSnapshotsActive(bool active, Guid session = default)
    {
        var period = active ? SampleInterval : Timeout.InfiniteTimeSpan;
        _timer.Change(period, period);
        Logger.Log("SystemMonitor", active ? $"periodic snapshots on (session {session})" : "periodic snapshots off");
    }
}
