/*
 * Immutable live clip record: trigger time, duration, path, kind, category and reasons.
 */
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

public sealed record HighlightLiveClip(
    double TriggerSec,
    double DurationSec,
    string Path,
    string Kind,
    string Category,
    IReadOnlyList<string> Reasons)
{
    /// <summary>
    /// Exact, case-sensitive match, so "Manual" does not count.
    /// </summary>
    public bool IsManual => Kind == "manual";
}
