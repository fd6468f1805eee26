/*
 * Defines the raw GPU budget sample, holding version, sequence counters, byte totals, adapter LUID
 * and adapter counts. It also defines the interpreted reading, with a state, an optional ratio and
 * the sample age.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct GpuBudgetRawSnapshot(
    uint Size,
    uint Version,
    ulong ConfigurationGeneration,
    ulong SampleSequence,
    ulong SampleTimeMilliseconds,
    ulong BudgetBytes,
    ulong CurrentUsageBytes,
    ulong AvailableForReservationBytes,
    ulong CurrentReservationBytes,
    uint AdapterLuidLow,
    int AdapterLuidHigh,
    uint ActiveAdapterCount,
    uint CoveredAdapterCount,
    int LastResult,
    uint Flags);

internal readonly record struct GpuBudgetReading(
    GpuBudgetSampleState State,
    double? Ratio,
    long AgeMilliseconds,
    ulong UsageBytes,
    ulong BudgetBytes,
    uint ActiveAdapterCount,
    uint CoveredAdapterCount)
{
    /// <summary>
    /// Carries only the state; the ratio is null, the age is -1, and the byte and adapter counts
    /// are zero.
    /// </summary>
    internal static GpuBudgetReading Unknown(GpuBudgetSampleState state)
        => new(state, null, -1, 0, 0, 0, 0);
}
