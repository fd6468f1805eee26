using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Stats snapshot for the GPU / P95 sparkline pills.
/// </summary>
public readonly record struct SparklineStats(
    bool HasData,
    double Current,
    double Average,
    double Min,
    double Max,
    double P95);

/// <summary>
/// Hover-inspection payload for a single sparkline sample.
/// </summary>
public readonly record struct SparklineInspection(
    int Index,
    double OffsetSeconds,
    double Value,
    bool IsValid);
