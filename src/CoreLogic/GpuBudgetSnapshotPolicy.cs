/*
 * Turns a native read result and raw GPU memory budget snapshot into a GpuBudgetReading with a
 * sample state. Evaluate runs its checks in a fixed order: read result, header fields, flags and
 * adapter coverage, sample age, then budget and ratio. The first check that fails decides the
 * state. Only a snapshot that passes every check yields Available with a usage-to-budget ratio.
 */
using System;

namespace SelvoNor.CoreLogic;

internal static class GpuBudgetSnapshotPolicy
{
    internal const uint Version = 1;
    internal const uint NativeSize = 88;
    internal const long MaximumSampleAgeMilliseconds = 10_000;

    internal const uint AvailableFlag = 1u << 0;
    internal const uint CoverageCompleteFlag = 1u << 1;
    internal const uint LocalSegmentFlag = 1u << 2;
    /// <summary>
    /// Tested before the generic negative check because this value is negative as an int and would
    /// otherwise be reported as QueryFailed.
    /// </summary>
    internal const int PendingHResult = unchecked((int)0x8000000A);

    internal static GpuBudgetReading Evaluate(
        int readResult,
        GpuBudgetRawSnapshot snapshot,
        long nowMilliseconds)
    {
        if (readResult == PendingHResult)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.Pending);
        }

        if (readResult < 0)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.QueryFailed);
        }

        // Any positive non-zero result counts as success without a fresh sample.
        if (readResult != 0)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.NoFreshSample);
        }

        // A size other than 88 or a different version means the layout is not the one expected,
        // and a zero generation or sequence marks an unfilled sample.
        if (snapshot.Size != NativeSize ||
            snapshot.Version != Version ||
            snapshot.ConfigurationGeneration == 0 ||
            snapshot.SampleSequence == 0 ||
            nowMilliseconds < 0)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.Invalid);
        }

        // All three flags must be set; any one missing makes the sample incomplete.
        bool sampleComplete =
            (snapshot.Flags & (AvailableFlag |
                               CoverageCompleteFlag |
                               LocalSegmentFlag)) ==
            (AvailableFlag | CoverageCompleteFlag | LocalSegmentFlag);
        if (!sampleComplete ||
            snapshot.ActiveAdapterCount == 0 ||
            snapshot.CoveredAdapterCount != snapshot.ActiveAdapterCount)
        {
            // Raw bytes and counts are kept for diagnostics, but there is no ratio, and the age is
            // -1 because it was never computed.
            return new GpuBudgetReading(
                GpuBudgetSampleState.IncompleteCoverage,
                null,
                -1,
                snapshot.CurrentUsageBytes,
                snapshot.BudgetBytes,
                snapshot.ActiveAdapterCount,
                snapshot.CoveredAdapterCount);
        }

        // The cast is lossless because negative times were rejected above.
        ulong now = unchecked((ulong)nowMilliseconds);
        // A sample time later than now is Invalid, and this check also keeps the subtraction below
        // from wrapping.
        if (snapshot.SampleTimeMilliseconds > now)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.Invalid);
        }

        ulong ageMilliseconds = now - snapshot.SampleTimeMilliseconds;
        // For example, with now at 25000 and the sample at 14000, the age is 11000, which exceeds
        // 10000, so the reading is Stale.
        if (ageMilliseconds > MaximumSampleAgeMilliseconds)
        {
            return new GpuBudgetReading(
                GpuBudgetSampleState.Stale,
                null,
                ageMilliseconds > long.MaxValue
                    ? long.MaxValue
                    : unchecked((long)ageMilliseconds),
                snapshot.CurrentUsageBytes,
                snapshot.BudgetBytes,
                snapshot.ActiveAdapterCount,
                snapshot.CoveredAdapterCount);
        }

        // A zero budget would make the division meaningless.
        if (snapshot.BudgetBytes == 0 || snapshot.LastResult < 0)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.QueryFailed);
        }

        // For example, 3 GiB used of a 4 GiB budget gives 0.75; usage over budget gives a value
        // above 1.
        double ratio =
            (double)snapshot.CurrentUsageBytes / (double)snapshot.BudgetBytes;
        if (!double.IsFinite(ratio) || ratio < 0)
        {
            return GpuBudgetReading.Unknown(GpuBudgetSampleState.Invalid);
        }

        return new GpuBudgetReading(
            GpuBudgetSampleState.Available,
            ratio,
            unchecked((long)ageMilliseconds),
            snapshot.CurrentUsageBytes,
            snapshot.BudgetBytes,
            snapshot.ActiveAdapterCount,
            snapshot.CoveredAdapterCount);
    }
}
