using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// The per-column peak math of the inbox's timeline + motion curve:
/// each column carries the peak of every point that lands inside it, so a
/// one-sample spike survives downsampling instead of being averaged away.
public static class HighlightV21InboxTimeline
{
    /// Null when the curve carries no usable span (empty timeline,
    /// single repeated timestamp); one finite, clamped peak per column
    /// otherwise.
    public static double[]? ColumnPeaks(IReadOnlyList<HighlightTimelinePoint> timeline, int columns)
    {
        if (timeline.Count == 0)
        {
            return null;
        }
        var minT = timeline[0].T;
        var span = timeline[^1].T - minT;
        // The negated check also rejects a NaN span as well as a zero or negative one.
        if (!(span > 0))
        {
            return null;
        }
        // Column count below one is raised to one, so every point lands in column 0.
        var count = Math.Max(1, columns);
        var peaks = new double[count];
        foreach (var point in timeline)
        {
            // Times map onto columns 0..count-1; e.g. with T from 0 to 10 and 5 columns, T 5 lands
            // at 2.0, column 2. The last point fills the last column.
            var position = (point.T - minT) / span * (count - 1);
            var index = double.IsFinite(position)
                ? (int)Math.Clamp(position, 0.0, count - 1)
                : 0;
            var clamped = double.IsFinite(point.Score) ? Math.Clamp(point.Score, 0.0, 1.0) : 0.0;
            // Max, not sum or mean, so a single spike keeps its height; columns with no points
            // stay 0.
            if (clamped > peaks[index])
            {
                peaks[index] = clamped;
            }
        }
        return peaks;
    }

    /// The playhead position as a fraction of the displayed span, or null
    /// when there is no span to place it on. The value is not clamped;
    /// the caller hides the thumb outside 0..1.
    public static double? Fraction(IReadOnlyList<HighlightTimelinePoint> timeline, double t)
    {
        if (timeline.Count == 0)
        {
            return null;
        }
        var minT = timeline[0].T;
        var span = timeline[^1].T - minT;
        // A point before the first timestamp gives a negative fraction, which the caller hides.
        return span > 0 ? (t - minT) / span : null;
    }
}
