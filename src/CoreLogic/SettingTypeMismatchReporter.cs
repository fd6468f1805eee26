/*
 * Reports each mismatched setting key to the sink at most once. A lock-guarded ordinal set of keys
 * decides, and the sink itself is called outside the lock.
 */
namespace SelvoNor.CoreLogic;

internal sealed class SettingTypeMismatchReporter
{
    private readonly Action<string> _sink;
    private readonly HashSet<string> _reported = new(StringComparer.Ordinal);
    private readonly object _gate = new();

    public SettingTypeMismatchReporter(Action<string> sink)
    {
        ArgumentNullException.ThrowIfNull(sink);
        _sink = sink;
    }

    public int ReportedCount
    {
        get
        {
            lock (_gate) return _reported.Count;
        }
    }

    public bool Report(string key, string expectedType, string storedKind, string? errorType)
    {
        if (string.IsNullOrEmpty(key)) return false;
        lock (_gate)
        {
            // The key is recorded before the sink runs, so a throwing sink still counts as
            // reported and that key is never retried.
            if (!_reported.Add(key)) return false;
        }
        try
        {
            _sink($"Type mismatch key={key} expected={expectedType} stored={storedKind} error={errorType ?? "none"}; using default");
        }
        catch
        {
            // Diagnostics are strictly best-effort.
        }
        return true;
    }
}
