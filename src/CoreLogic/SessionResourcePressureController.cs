/*
 * Holds two immutable value records: one resource measurement sample and one pressure decision
 * pairing a stage, action and reason.
 */
namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// GpuBudgetRatio is nullable, so a sample may carry no GPU reading.
    /// </summary>
    internal readonly record struct ResourcePressureSample(
        long Sequence,
        double CpuPercent,
        double SystemMemoryPercent,
        long ProcessPrivateBytes,
        int ProcessHandleCount,
        int Gen2CollectionDelta,
        long GcInfoIndex,
        long FinalizationPendingCount,
        double? GpuBudgetRatio);

    /// <summary>
    /// Record equality compares all five members, so decisions match only when every field agrees.
    /// </summary>
    internal readonly record struct ResourcePressureDecision(
        bool Accepted,
        ResourcePressureStage Stage,
        StudioResourcePressureAction Action,
        ResourcePressureReason Reason,
        bool Rearmed);

}
