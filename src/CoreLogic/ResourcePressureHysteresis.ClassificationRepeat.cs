/*
 * Turns a stream of numbered resource samples into at most one pressure action per call, with
 * hysteresis so that short spikes and short recoveries do not flip behaviour. Observe refuses
 * stale samples and asks Classify for the worst stage among the metrics that are available. It
 * then updates the run counters, the latched stage and the two armed flags. Decision reports the
 * latched stage and reason, not the current sample's. A fired action stays disarmed until ten
 * consecutive Normal samples rearm both actions, or until the caller hands a declined action back
 * through CompleteAction or RearmAction. All state lives in plain fields and no lock is taken.
 */
namespace SelvoNor.CoreLogic;

internal sealed class ResourcePressureHysteresis
{
    /// <summary>
    /// Consecutive non-Normal samples needed before automatic highlights are paused; Constrained
    /// and Critical samples both count.
    /// </summary>
    internal const int ConstrainedSamplesRequired = 3;
    /// <summary>
    /// Consecutive Critical samples needed before replay is stopped; a Constrained sample in
    /// between restarts this run.
    /// </summary>
    internal const int CriticalSamplesRequired = 5;
    /// <summary>
    /// Consecutive Normal samples needed to clear the latched stage and rearm both actions.
    /// </summary>
    internal const int LowSamplesRequiredToRearm = 10;

    private const double ConstrainedCpuPercent = 50;
    private const double CriticalCpuPercent = 70;
    private const double ConstrainedSystemMemoryPercent = 85;
    private const double CriticalSystemMemoryPercent = 92;
    private const long ConstrainedPrivateBytes = 1_610_612_736L;
    private const long CriticalPrivateBytes = 2_684_354_560L;
    private const int ConstrainedHandleCount = 8_000;
    private const int CriticalHandleCount = 12_000;
    private const int ConstrainedGen2Delta = 20;
    private const int CriticalGen2Delta = 40;
    /// <summary>
    /// Gen2 delta is only graded when private bytes also reach these floors, so frequent Gen2
    /// collections in a small process stay Normal.
    /// </summary>
    private const long ConstrainedGen2PrivateBytes = 536_870_912L;
    private const long CriticalGen2PrivateBytes = 1_073_741_824L;
    private const long ConstrainedFinalizerBacklog = 1_024;
    private const long CriticalFinalizerBacklog = 4_096;
    private const double ConstrainedGpuBudgetRatio = 0.85;
    private const double CriticalGpuBudgetRatio = 0.95;

    /// <summary>
    /// A sample must carry a strictly greater sequence than any accepted one; replayed or
    /// out-of-order samples are refused without touching any counter.
    /// </summary>
    private long _lastSequence = long.MinValue;
    private int _constrainedSamples;
    private int _criticalSamples;
    private int _lowSamples;
    private bool _highlightActionArmed = true;
    private bool _replayActionArmed = true;
    /// <summary>
    /// Raised at once by a higher stage, but lowered to Normal only by the rearm run, so a drop
    /// from Critical to Constrained keeps reporting Critical.
    /// </summary>
    private ResourcePressureStage _latchedStage;
    private ResourcePressureReason _latchedReason;
    /// <summary>
    /// Lets each distinct GC info index feed the finalizer backlog into classification once.
    /// </summary>
    private long _lastGcInfoIndex = long.MinValue;

    internal ResourcePressureDecision Observe(ResourcePressureSample sample)
    {
        if (sample.Sequence <= _lastSequence) return Decision(accepted: false);
        _lastSequence = sample.Sequence;
        // A negative GcInfoIndex means no GC info: it is never fresh and does not replace the
        // remembered index.
        var hasFreshGcInfo = sample.GcInfoIndex >= 0 && sample.GcInfoIndex != _lastGcInfoIndex;
        if (sample.GcInfoIndex >= 0) _lastGcInfoIndex = sample.GcInfoIndex;
        var classification = Classify(sample, hasFreshGcInfo);
        // A sample with no usable metric changes no counter, so it neither breaks nor extends a
        // run of low or high samples.
        if (!classification.HasKnownMetric) return Decision(accepted: true);
        if (classification.Stage == ResourcePressureStage.Normal)
        {
            _constrainedSamples = 0;
            _criticalSamples = 0;
            _lowSamples++;
            // Example: the ninth Normal in a row returns here with no rearm, and the tenth falls
            // through and rearms.
            if (_lowSamples < LowSamplesRequiredToRearm) return Decision(accepted: true);
            // Rearmed is reported only when something actually changes, so once recovery has
            // settled, later Normal samples return rearmed false.
            var rearmed = !_highlightActionArmed || !_replayActionArmed || _latchedStage != ResourcePressureStage.Normal;
            _highlightActionArmed = true;
            _replayActionArmed = true;
            _latchedStage = ResourcePressureStage.Normal;
            _latchedReason = ResourcePressureReason.None;
            // Pins the counter at the threshold, so each further Normal sample re-enters the rearm
            // branch without the count growing.
            _lowSamples = LowSamplesRequiredToRearm;
            return Decision(accepted: true, rearmed: rearmed);
        }
        _lowSamples = 0;
        _constrainedSamples++;
        // A Constrained sample still extends the highlight run but restarts the critical run from
        // zero.
        _criticalSamples = classification.Stage == ResourcePressureStage.Critical ? _criticalSamples + 1 : 0;
        // Stages compare by enum order: a higher stage replaces the latch, an equal one refreshes
        // its reason, and a lower one leaves the latch alone.
        if (classification.Stage > _latchedStage)
        {
            _latchedStage = classification.Stage;
            _latchedReason = classification.Reason;
        }
        else if (_latchedStage == ResourcePressureStage.Normal || classification.Stage == _latchedStage)
        {
            _latchedStage = classification.Stage;
            _latchedReason = classification.Reason;
        }
        // Highlights are checked first, so a sample that meets both thresholds returns only the
        // pause; replay stays armed and fires on the next Critical sample.
        if (_highlightActionArmed && _constrainedSamples >= ConstrainedSamplesRequired)
        {
            _highlightActionArmed = false;
            return Decision(accepted: true, action: StudioResourcePressureAction.PauseAutomaticHighlights);
        }
        if (_replayActionArmed && _criticalSamples >= CriticalSamplesRequired)
        {
            _replayActionArmed = false;
            return Decision(accepted: true, action: StudioResourcePressureAction.StopReplayAfterCurrentSave);
        }
        return Decision(accepted: true);
    }

    /// <summary>
    /// A declined action is rearmed with its run cleared, so it needs a fresh full run before it is
    /// offered again.
    /// </summary>
    internal void CompleteAction(StudioResourcePressureAction action, bool accepted)
    {
        if (!accepted) RearmAction(action);
    }

    /// <summary>
    /// Clears only the counter that gates the given action; the latch and the other action are
    /// untouched, and any other value does nothing.
    /// </summary>
    internal void RearmAction(StudioResourcePressureAction action)
    {
        switch (action)
        {
            case StudioResourcePressureAction.PauseAutomaticHighlights:
                _highlightActionArmed = true;
                _constrainedSamples = 0;
                break;
            case StudioResourcePressureAction.StopReplayAfterCurrentSave:
                _replayActionArmed = true;
                _criticalSamples = 0;
                break;
        }
    }

    private ResourcePressureDecision Decision(
        bool accepted,
        StudioResourcePressureAction action = StudioResourcePressureAction.None,
        bool rearmed = false) => new(accepted, _latchedStage, action, _latchedReason, rearmed);

    /// <summary>
    /// Promote only raises the stage, so on a tie the metric checked earlier in this order keeps
    /// the reason; for example, CPU at 75 and a GPU ratio of 0.97 both grade Critical, and the
    /// reason stays Cpu.
    /// </summary>
    private static PressureClassification Classify(ResourcePressureSample sample, bool hasFreshGcInfo)
    {
        var best = new PressureClassification(false, ResourcePressureStage.Normal, ResourcePressureReason.None);
        ConsiderPercent(ref best, sample.CpuPercent, ConstrainedCpuPercent, CriticalCpuPercent, ResourcePressureReason.Cpu);
        ConsiderPercent(ref best, sample.SystemMemoryPercent, ConstrainedSystemMemoryPercent, CriticalSystemMemoryPercent, ResourcePressureReason.SystemMemory);
        ConsiderLong(ref best, sample.ProcessPrivateBytes, ConstrainedPrivateBytes, CriticalPrivateBytes, ResourcePressureReason.ProcessPrivateMemory);
        ConsiderInt(ref best, sample.ProcessHandleCount, ConstrainedHandleCount, CriticalHandleCount, ResourcePressureReason.ProcessHandles);
        if (hasFreshGcInfo)
        {
            // Any non-negative pending count makes the sample usable, even when private bytes are
            // below the floor that gates grading.
            if (sample.FinalizationPendingCount >= 0) best = best with { HasKnownMetric = true };
            if (sample.ProcessPrivateBytes >= ConstrainedPrivateBytes)
            {
                if (sample.FinalizationPendingCount >= CriticalFinalizerBacklog) Promote(ref best, ResourcePressureStage.Critical, ResourcePressureReason.FinalizerBacklog);
                else if (sample.FinalizationPendingCount >= ConstrainedFinalizerBacklog) Promote(ref best, ResourcePressureStage.Constrained, ResourcePressureReason.FinalizerBacklog);
            }
        }
        // A negative delta means unavailable. Example: 600,000,000 private bytes with a delta of
        // 45 misses the critical floor of 1,073,741,824 but meets both constrained floors, so it
        // grades Constrained.
        if (sample.Gen2CollectionDelta >= 0)
        {
            best = best with { HasKnownMetric = true };
            if (sample.ProcessPrivateBytes >= CriticalGen2PrivateBytes && sample.Gen2CollectionDelta >= CriticalGen2Delta)
                Promote(ref best, ResourcePressureStage.Critical, ResourcePressureReason.Gen2Collections);
            else if (sample.ProcessPrivateBytes >= ConstrainedGen2PrivateBytes && sample.Gen2CollectionDelta >= ConstrainedGen2Delta)
                Promote(ref best, ResourcePressureStage.Constrained, ResourcePressureReason.Gen2Collections);
        }
        // A missing, NaN, infinite or negative ratio is treated as unavailable.
        if (sample.GpuBudgetRatio is { } gpuRatio && double.IsFinite(gpuRatio) && gpuRatio >= 0)
        {
            best = best with { HasKnownMetric = true };
            if (gpuRatio >= CriticalGpuBudgetRatio) Promote(ref best, ResourcePressureStage.Critical, ResourcePressureReason.GpuBudget);
            else if (gpuRatio >= ConstrainedGpuBudgetRatio) Promote(ref best, ResourcePressureStage.Constrained, ResourcePressureReason.GpuBudget);
        }
        return best;
    }

    /// <summary>
    /// A NaN, infinite or negative value means unavailable; otherwise the metric counts as known
    /// and is tested against the critical bound first.
    /// </summary>
    private static void ConsiderPercent(ref PressureClassification best, double value, double constrained, double critical, ResourcePressureReason reason)
    {
        if (!double.IsFinite(value) || value < 0) return;
        best = best with { HasKnownMetric = true };
        if (value >= critical) Promote(ref best, ResourcePressureStage.Critical, reason);
        else if (value >= constrained) Promote(ref best, ResourcePressureStage.Constrained, reason);
    }

    /// <summary>
    /// A negative value means unavailable, while zero is a known reading that grades Normal.
    /// </summary>
    private static void ConsiderLong(ref PressureClassification best, long value, long constrained, long critical, ResourcePressureReason reason)
    {
        if (value < 0) return;
        best = best with { HasKnownMetric = true };
        if (value >= critical) Promote(ref best, ResourcePressureStage.Critical, reason);
        else if (value >= constrained) Promote(ref best, ResourcePressureStage.Constrained, reason);
    }

    private static void ConsiderInt(ref PressureClassification best, int value, int constrained, int critical, ResourcePressureReason reason)
        => ConsiderLong(ref best, value, constrained, critical, reason);

    /// <summary>
    /// The check is strictly greater, so an equal stage keeps the reason found first.
    /// </summary>
    private static void Promote(
        ref PressureClassification best,
        ResourcePressureStage stage,
        ResourcePressureReason reason)
    {
        if (stage <= best.Stage) return;
        best = best with { Stage = stage, Reason = reason };
    }

    private readonly record struct PressureClassification(
        bool HasKnownMetric,
        ResourcePressureStage Stage,
        ResourcePressureReason Reason);
}
