using System.Text.Json;

namespace SelvoNor.Entitlement;

/// <summary>
/// Appends downgrade events as JSON lines and remembers which event ids were already applied, so an
/// event is recorded once even when it is delivered again or after a restart.
/// </summary>
public sealed partial class FileDowngradeEventLog
{
    public void Append(IReadOnlyList<CoreLogic.DowngradeEvent> events)
    {
        if (events is null || events.Count == 0) return;
        lock (_gate)
        {
            var lines = new List<string>();
            foreach (var ev in events)
            {
                if (string.IsNullOrEmpty(ev.EventId) || _ids.Contains(ev.EventId)) continue;
                lines.Add(JsonSerializer.Serialize(ToStored(ev), JsonOptions));
            }
            if (lines.Count == 0) return;
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.AppendAllLines(_path, lines);
            // Ids are taken only once the lines are on disk, so a failed write is retried later.
            foreach (var ev in events)
                if (!string.IsNullOrEmpty(ev.EventId)) _ids.Add(ev.EventId);
        }
    }

    /// <summary>
    /// A missing file means no events yet; unreadable lines are skipped.
    /// </summary>
    private void LoadExisting()
    {
        try
        {
            if (!File.Exists(_path)) return;
            foreach (var line in File.ReadLines(_path))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                try
                {
                    if (JsonSerializer.Deserialize<StoredEvent>(line, JsonOptions) is { EventId.Length: > 0 } stored)
                        _ids.Add(stored.EventId);
                }
                catch (JsonException) { }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
