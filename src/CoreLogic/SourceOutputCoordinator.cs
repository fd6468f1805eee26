/*
 * Declares two immutable records: one is a snapshot of signal, source, enhancement,
 * frame-generation, GPU timing and save facts, set only through init properties, and the other
 * pairs a state with four strings of display text.
 */
using System;
using System.Collections.Generic;


namespace SelvoNor.CoreLogic;

/// <summary>
/// Record equality compares each property by value, but ActiveModules is compared by list
/// reference, so two snapshots with equal module names in different lists are unequal.
/// </summary>
public sealed record SourceOutputFacts
{
    public bool HasSignal { get; init; }
    public int SourceWidth { get; init; }
    public int SourceHeight { get; init; }
    public double NominalFps { get; init; }
    public double MeasuredFps { get; init; }
    public string PixelFormat { get; init; }
    /// <summary>
    /// Nullable, so it has a third value besides true and false.
    /// </summary>
    public bool? SourceHdr { get; init; }
    public bool EnhancementOn { get; init; }
    public bool HoldOriginal { get; init; }
    public bool YieldToStyle { get; init; }
    public EnhancementYieldCause YieldCause { get; init; }
    public bool BudgetPaused { get; init; }
    public bool Running { get; init; }
    public int OutputWidth { get; init; }
    public int OutputHeight { get; init; }
    public int SrPassCount { get; init; }
    public int SrEngine { get; init; }
    public SourceOutputFrameGen FrameGen { get; init; }
    public bool FrameGenOpticalFlow { get; init; }
    public int FrameGenMultiplier { get; init; }
    public double FrameGenOutputFps { get; init; }
    /// <summary>
    /// Defaults to an empty array, so it is null only if a caller sets it to null.
    /// </summary>
    public IReadOnlyList<string> ActiveModules { get; init; } = Array.Empty<string>();
    public double GpuP95Ms { get; init; }
    public double BudgetMs { get; init; }
    public bool SaveIncludesStyle { get; init; }
    public int SaveWidth { get; init; }
    public int SaveHeight { get; init; }
}

public sealed record SourceOutputText(
    SourceOutputState State,
    string Source,
    string OutputPrimary,
    string OutputSecondary,
    string Compact);
