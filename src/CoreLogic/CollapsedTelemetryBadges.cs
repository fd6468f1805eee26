using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Immutable view model for the Top-Bar's collapsed telemetry badges.
/// </summary>
public sealed record CollapsedTelemetryBadges(
    bool HasSignal,
    string SourceTag,
    string SourceSpec,
    string OutputTag,
    string OutputSpec,
    bool IsEnhanced,
    bool IsPassthrough,
    IReadOnlyList<string> Modules,
    string GpuStatChip,
    bool GpuStatWarn,
    string P95Chip,
    bool P95Warn,
    string RecordingChip,
    bool IsRecordingActive,
    bool HasWarning);
