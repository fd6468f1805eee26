using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.Studio;

/// <summary>
/// One picture that wants face analysis: its slot, the runtime owner of that slot, how often it
/// is re-analysed, and the ticket of the schedule entry it was taken from.
/// </summary>
internal readonly record struct StudioBeautySourceSchedule(int Source, Guid Owner, int IntervalMs, long Ticket = 0);

/// <summary>
/// Round-robin face-analysis schedule of the studio's beauty pictures. On-air and selected
/// pictures are analysed every 250 ms, other draft pictures every second; the most overdue source
/// goes first. A source whose owner changes gets a new ticket, so work taken for the old owner is
/// no longer current.
/// </summary>
internal sealed class StudioBeautyScheduler
{
    private const int FastIntervalMs = 250;
    private const int SlowIntervalMs = 1000;

    private sealed class Entry
    {
        internal StudioBeautySourceSchedule Schedule;
        internal long DueAt;
    }

    private readonly Dictionary<int, Entry> _entries = new();
    private long _tickets;

    internal bool HasPending => _entries.Count != 0;

    /// <summary>
    /// The pictures that need analysis: visible beauty layers of the program (while it runs) and
    /// of the draft (while it is shown). A slot in both takes the program's owner.
    /// </summary>
    internal static StudioBeautySourceSchedule[] Build(StudioScene draft, StudioScene program, int selectedSource,
        bool draftVisible = true, bool programActive = true)
    {
        static bool Wants(StudioSceneLayer layer) =>
            layer.Visible && layer.Layout.Opacity > 0 && layer.EffectiveBeautyRecipe.Enabled;
        var schedules = new Dictionary<int, StudioBeautySourceSchedule>();
        if (programActive)
            foreach (var layer in program.Layers.Where(Wants))
                schedules[layer.Source] = new(layer.Source, layer.RuntimeId, FastIntervalMs);
        if (draftVisible)
            foreach (var layer in draft.Layers.Where(Wants))
                schedules.TryAdd(layer.Source, new(layer.Source, layer.RuntimeId,
                    layer.Source == selectedSource ? FastIntervalMs : SlowIntervalMs));
        return schedules.Values.OrderBy(schedule => schedule.Source).ToArray();
    }

    /// <summary>Makes every scheduled source due now.</summary>
    internal void Reset()
    {
        foreach (var entry in _entries.Values) entry.DueAt = 0;
    }

    /// <summary>
    /// Replaces the schedule and returns the sources that left it (no longer wanted, or owned by
    /// another input now). New sources are due at once; kept sources keep their timing.
    /// </summary>
    internal IEnumerable<int> Update(IEnumerable<StudioBeautySourceSchedule> sources)
    {
        var wanted = sources.Where(schedule => schedule.Source is >= 0 and < 8)
            .GroupBy(schedule => schedule.Source).ToDictionary(group => group.Key, group => group.First());
        var left = new List<int>();
        foreach (var (source, entry) in _entries.ToArray())
        {
            if (wanted.TryGetValue(source, out var schedule) && schedule.Owner == entry.Schedule.Owner) continue;
            _entries.Remove(source);
            left.Add(source);
        }
        foreach (var (source, schedule) in wanted)
        {
            if (_entries.TryGetValue(source, out var entry))
                entry.Schedule = entry.Schedule with { IntervalMs = schedule.IntervalMs };
            else
                _entries[source] = new Entry { Schedule = schedule with { Ticket = ++_tickets }, DueAt = 0 };
        }
        return left;
    }

    internal bool HasDue(long now) => _entries.Values.Any(entry => entry.DueAt <= now);

    /// <summary>
    /// Takes the most overdue source. It stays scheduled: unless completed it is due again after
    /// its interval, so a busy or cancelled analysis is retried.
    /// </summary>
    internal bool TryTake(long now, out StudioBeautySourceSchedule scheduled, out long queueAgeMs)
    {
        var entry = _entries.Values.Where(value => value.DueAt <= now)
            .OrderBy(value => value.DueAt).ThenBy(value => value.Schedule.Source).FirstOrDefault();
        if (entry is null)
        {
            scheduled = default;
            queueAgeMs = 0;
            return false;
        }
        queueAgeMs = entry.DueAt == 0 ? 0 : now - entry.DueAt;
        entry.DueAt = now + entry.Schedule.IntervalMs;
        scheduled = entry.Schedule;
        return true;
    }

    internal bool IsCurrent(StudioBeautySourceSchedule scheduled) =>
        _entries.TryGetValue(scheduled.Source, out var entry) && entry.Schedule.Ticket == scheduled.Ticket;

    /// <summary>A finished analysis: the source is next due one interval from now.</summary>
    internal void Complete(StudioBeautySourceSchedule scheduled)
    {
        if (IsCurrent(scheduled))
            _entries[scheduled.Source].DueAt = Environment.TickCount64 + scheduled.IntervalMs;
    }
}
