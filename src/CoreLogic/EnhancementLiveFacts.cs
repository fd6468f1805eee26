namespace SelvoNor.CoreLogic;

/// <summary>
/// Live observations about the enhancement chain.
/// </summary>
public sealed record EnhancementLiveFacts
{
    /// <summary>
    /// Defaults are all false or 0 except the two -1 sentinels below, so an unset record reads as
    /// not entitled and unmeasured.
    /// </summary>
    public bool Entitled { get; init; }

    public bool Running { get; init; }

    /// <summary>Enhancement on a device the chain cannot run on.</summary>
    public bool DeviceUnsupported { get; init; }

    /// <summary>A graphics filter owns the capture chain.</summary>
    public bool FilterConflict { get; init; }

    /// <summary>Frame-time budget pause.</summary>
    public bool BudgetPaused { get; init; }

    /// <summary>Frame-time degrade ladder level, 0 = full budget.</summary>
    public int BudgetDegradeLevel { get; init; }

    /// <summary>HDR source available on the chosen monitor.</summary>
    public bool HdrSourceAvailable { get; init; }

    /// <summary>Adapter and driver support true HDR processing.</summary>
    public bool TrueHdrDriverSupported { get; init; }

    /// <summary>SDR-to-HDR output is usable.</summary>
    public bool SdrToHdrOutputAvailable { get; init; }

    /// <summary>
    /// Driver super-resolution engine usable on this GPU, -1 when not yet established.
    /// </summary>
    public int ActiveSrEngine { get; init; } = -1;

    /// <summary>Measured source frame rate.</summary>
    public double SourceFps { get; init; }

    /// <summary>
    /// Refresh rate of the chosen monitor; 0.0 when unmeasured.
    /// </summary>
    public double RefreshHz { get; init; }

    /// <summary>Source frame width; 0 when unmeasured.</summary>
    public int SourceWidth { get; init; }

    /// <summary>Source frame height; 0 when unmeasured.</summary>
    public int SourceHeight { get; init; }

    /// <summary>Working frame width; 0 when unmeasured.</summary>
    public int WorkingWidth { get; init; }

    /// <summary>Working frame height; 0 when unmeasured.</summary>
    public int WorkingHeight { get; init; }

    /// <summary>
    /// Resolution passes configured on this run, -1 when unknown.
    /// </summary>
    public int SrPassCount { get; init; } = -1;

    /// <summary>
    /// Whether the targeted window is confirmed to fit on the monitor.
    /// </summary>
    public bool WindowNotLarger { get; init; }

    /// <summary>Explicit pass-through: both sides of the comparison hold the original frame.</summary>
    public bool HoldOriginal { get; init; }
}
