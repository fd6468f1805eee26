namespace SelvoNor.CoreLogic;

using System;
using System.Collections.Generic;

/// <summary>
/// Horizontal crop center for a reel clip, taken from the per-second gaze cx samples.
/// </summary>
public static class HighlightReelCrop
{
    /// <summary>
    /// <c>null</c> → leave cx unset (invalid range or too few samples). Otherwise the
    /// median sample, clamped so the crop window stays inside the frame, rounded to
    /// six places.
    /// </summary>
    public static double? CenterX(
        IReadOnlyList<HighlightSecondRecord> records, int seg,
        double inSec, double outSec,
        HighlightReelPolicy? policy = null)
    {
        policy ??= HighlightReelPolicy.Default;
        // The negated comparison also rejects NaN and an empty or reversed range.
        if (!double.IsFinite(inSec) || !double.IsFinite(outSec) || !(outSec > inSec))
        {
            return null;
        }

        // Records are whole seconds, so the window widens to whole seconds: 2.4–5.2 takes records
        // with T 2, 3, 4 and 5.
        double loT = Math.Floor(inSec);
        double hiT = Math.Ceiling(outSec);
        var vals = new List<double>();
        foreach (var r in records)
        {
            if (r.Seg != seg || r.T < loT || r.T >= hiT)
            {
                continue;
            }

            if (r.Cx is { } cx && double.IsFinite(cx))
            {
                vals.Add(cx);
            }
        }

        // Too few finite gaze samples gives null rather than a centre based on thin data.
        if (vals.Count < policy.CropMinSamples)
        {
            return null;
        }

        // With a crop width of 0.5 the centre is held in 0.25–0.75, so the crop never runs past
        // either edge.
        double half = policy.CropWidthFraction / 2;
        return HighlightReelMath.Round6(
            Math.Min(Math.Max(HighlightSessionAnalyzer.Median(vals), half), 1.0 - half));
    }
}
