/*
 * Classifies a raw GPU budget snapshot, together with the read's result code, into a reading.
 * Checks run in a fixed order: result code, header fields, coverage flags and adapter counts,
 * sample age, budget, and then the usage fraction. The first check that fails decides the state.
 * Only incomplete-coverage and stale readings keep the raw usage, budget and adapter counts; the
 * other failures return an unknown reading.
 */
namespace SelvoNor.CoreLogic {
    static class GpuBudgetSnapshotPolicy {
        internal const uint Version = 1;
        internal const uint NativeSize = 88;
        internal const long MaximumSampleAgeMilliseconds = 10000;
        internal const uint AvailableFlag = 1u;
        internal const uint CoverageCompleteFlag = 2u, LocalSegmentFlag = 4u;
        internal const int PendingHResult = unchecked((int)0x8000000Au);
        internal static GpuBudgetReading Evaluate(int readResult, GpuBudgetRawSnapshot snapshot, long nowMilliseconds) {
            // The pending code is negative as an int, so it must be tested before the general
            // negative check.
            if (readResult == PendingHResult) return GpuBudgetReading.Unknown(GpuBudgetSampleState.Pending);
            if (readResult < 0) return GpuBudgetReading.Unknown(GpuBudgetSampleState.QueryFailed);
            // Any positive result code is reported as having no fresh sample.
            if (readResult != 0) return GpuBudgetReading.Unknown(GpuBudgetSampleState.NoFreshSample);
            if (snapshot.Size != NativeSize || snapshot.Version != Version || snapshot.ConfigurationGeneration == 0
                || snapshot.SampleSequence == 0 || nowMilliseconds < 0)
                return GpuBudgetReading.Unknown(GpuBudgetSampleState.Invalid);
            // All three flags must be set and every active adapter must be covered; an incomplete
            // reading reports age -1 and no fraction.
            if ((snapshot.Flags & (AvailableFlag | CoverageCompleteFlag | LocalSegmentFlag)) != (AvailableFlag | CoverageCompleteFlag | LocalSegmentFlag)
                || snapshot.ActiveAdapterCount == 0 || snapshot.CoveredAdapterCount != snapshot.ActiveAdapterCount)
                return new GpuBudgetReading(GpuBudgetSampleState.IncompleteCoverage, null, -1,
                    snapshot.CurrentUsageBytes, snapshot.BudgetBytes, snapshot.ActiveAdapterCount, snapshot.CoveredAdapterCount);
            // nowMilliseconds is known to be non-negative here, so the cast keeps its value.
            var now = (ulong)nowMilliseconds;
            if (snapshot.SampleTimeMilliseconds > now) return GpuBudgetReading.Unknown(GpuBudgetSampleState.Invalid);
            ulong ageMilliseconds = now - snapshot.SampleTimeMilliseconds;
            // For example, now 25000 and sample time 12000 give an age of 13000, which is over
            // 10000, so the reading is Stale; the reported age is capped at long.MaxValue.
            if (ageMilliseconds > unchecked((ulong)MaximumSampleAgeMilliseconds))
                return new GpuBudgetReading(GpuBudgetSampleState.Stale, null,
                    ageMilliseconds > long.MaxValue ? long.MaxValue : (long)ageMilliseconds,
                    snapshot.CurrentUsageBytes, snapshot.BudgetBytes, snapshot.ActiveAdapterCount, snapshot.CoveredAdapterCount);
            if (snapshot.BudgetBytes == 0 || snapshot.LastResult < 0)
                return GpuBudgetReading.Unknown(GpuBudgetSampleState.QueryFailed);
            // For example, 3 GiB used of a 4 GiB budget gives 0.75; usage above the budget gives a
            // value over 1, which still counts as Available.
            double fraction = (double)snapshot.CurrentUsageBytes / snapshot.BudgetBytes;
            if (!double.IsFinite(fraction) || fraction < 0) return GpuBudgetReading.Unknown(GpuBudgetSampleState.Invalid);
            return new GpuBudgetReading(GpuBudgetSampleState.Available, fraction, (long)ageMilliseconds,
                snapshot.CurrentUsageBytes, snapshot.BudgetBytes, snapshot.ActiveAdapterCount, snapshot.CoveredAdapterCount);
        }
    }
}
