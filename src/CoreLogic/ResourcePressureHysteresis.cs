/*
 * Sends each numbered sample through Classify, which reduces CPU, system memory, private bytes,
 * handles, finalizer backlog, Gen2 collections and GPU budget to one worst stage. Observe then
 * keeps counters that demand runs of consecutive samples before anything changes. PromoteLatched
 * keeps the reported stage sticky on the way up, and Decision stamps every result with that
 * latched stage and reason. Each action fires once and stays disarmed until a run of Normal
 * samples rearms everything, or until the caller returns a declined action through CompleteAction.
 * State is held in plain fields and no lock is taken.
 */
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Converts sampled high-severity pressure into safe actions. Constrained pressure
/// pauses automatic highlights; critical pressure can stop replay after the
/// current save. Generic memory percentage is never claimed as process-owned
/// fault severity.
/// </summary>
internal sealed class ResourcePressureHysteresis
{
    /// <summary>
    /// Any non-Normal sample extends this run, and three in a row pause highlights.
    /// </summary>
    internal const int ConstrainedSamplesRequired = 3;
    /// <summary>
    /// Only consecutive Critical samples count here; a single Constrained sample resets the count
    /// to zero.
    /// </summary>
    internal const int CriticalSamplesRequired = 5;
    /// <summary>
    /// Normal samples in a row that clear the latch and rearm both actions.
    /// </summary>
    internal const int LowSamplesRequiredToRearm = 10;
    private const double ConstrainedCpuPercent = 50;
    private const double CriticalCpuPercent = 70;
    private const double ConstrainedSystemMemoryPercent = 85;
    private const double CriticalSystemMemoryPercent = 92;
    private const long ConstrainedPrivateBytes = 1610612736L;
    private const long CriticalPrivateBytes = 2684354560L;
    private const int ConstrainedHandleCount = 8000;
    private const int CriticalHandleCount = 12000;
    private const int ConstrainedGen2Delta = 20;
    private const int CriticalGen2Delta = 40;
    /// <summary>
    /// Gen2 delta is graded only when private bytes also reach these floors.
    /// </summary>
    private const long ConstrainedGen2PrivateBytes = 536870912L;
    private const long CriticalGen2PrivateBytes = 1073741824L;
    private const long ConstrainedFinalizerBacklog = 1024L;
    private const long CriticalFinalizerBacklog = 4096L;
    private const double ConstrainedGpuBudgetRatio = 0.85d;
    private const double CriticalGpuBudgetRatio = 0.95d;

    /// <summary>
    /// A sample whose sequence is not strictly larger than every accepted one gets accepted false
    /// and changes nothing.
    /// </summary>
    private long _lastSequence = long.MinValue;
    private int _constrainedSamples;
    private int _criticalSamples;
    private int _lowSamples;
    private bool _highlightActionArmed = true;
    private bool _replayActionArmed = true;
    /// <summary>
    /// The finalizer backlog is read only when this index changes, so one GC snapshot repeated
    /// across samples is graded once; a negative index leaves the stored value as it is.
    /// </summary>
    private long _lastGcInfoIndex = long.MinValue;
    /// <summary>
    /// The reported stage and reason rise at once, but fall back to Normal only after the rearm
    /// run.
    /// </summary>
    private ResourcePressureStage _latchedStage;
    private ResourcePressureReason _latchedReason;

    internal ResourcePressureDecision Observe(ResourcePressureSample sample)
    {
        if (sample.Sequence <= _lastSequence)
        {
            return Decision(false);
        }

        _lastSequence = sample.Sequence;
        var gcInfoChanged = sample.GcInfoIndex >= 0 && sample.GcInfoIndex != _lastGcInfoIndex;
        if (sample.GcInfoIndex >= 0)
        {
            _lastGcInfoIndex = sample.GcInfoIndex;
        }

        var classification = Classify(sample, gcInfoChanged);
        // With no metric known the sample is accepted, but every counter keeps its value, so it
        // neither interrupts nor extends a run.
        if (!classification.HasKnownMetric)
        {
            return Decision(true);
        }

        if (classification.Stage == ResourcePressureStage.Normal)
        {
            _constrainedSamples = 0;
            _criticalSamples = 0;
            // Capped at the threshold, so a long healthy stretch cannot keep growing the counter.
            _lowSamples = Math.Min(LowSamplesRequiredToRearm, _lowSamples + 1);
            // Example: the ninth Normal sample in a row returns here, and the tenth falls through
            // and resets the actions and the latch.
            if (_lowSamples < LowSamplesRequiredToRearm)
            {
                return Decision(true);
            }

            // True only when this rearm changes something, so repeated Normal samples after
            // recovery report rearmed false.
            var rearmed = !_highlightActionArmed || !_replayActionArmed || _latchedStage != ResourcePressureStage.Normal;
            _highlightActionArmed = true;
            _replayActionArmed = true;
            _latchedStage = ResourcePressureStage.Normal;
            _latchedReason = ResourcePressureReason.None;
            _lowSamples = LowSamplesRequiredToRearm;
            return Decision(true, rearmed: rearmed);
        }

        // Any non-Normal sample ends a recovery run, and recovery has to count up from zero again.
        _lowSamples = 0;
        _constrainedSamples++;
        // A Constrained sample extends the highlight run but restarts the critical run.
        _criticalSamples = classification.Stage == ResourcePressureStage.Critical
            ? _criticalSamples + 1
            : 0;
        PromoteLatched(classification);

        // Checked before replay, so when one sample meets both thresholds only the pause is
        // returned; replay stays armed and fires on the next Critical sample.
        if (_highlightActionArmed && _constrainedSamples >= ConstrainedSamplesRequired)
        {
            _highlightActionArmed = false;
            return Decision(true, StudioResourcePressureAction.PauseAutomaticHighlights);
        }

        if (_replayActionArmed && _criticalSamples >= CriticalSamplesRequired)
        {
            _replayActionArmed = false;
            return Decision(true, StudioResourcePressureAction.StopReplayAfterCurrentSave);
        }

        return Decision(true);
    }

    /// <summary>
    /// An accepted action stays disarmed until the Normal run rearms it, while a declined one is
    /// rearmed at once with its run cleared.
    /// </summary>
    internal void CompleteAction(StudioResourcePressureAction action, bool accepted)
    {
        if (accepted)
        {
            return;
        }

        RearmAction(action);
    }

    /// <summary>
    /// Clears only the counter that gates this action, so a declined pause needs three more
    /// non-Normal samples before it is offered again; other values do nothing.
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

    /// <summary>
    /// The latched stage and reason are reported here, and they can be higher than the stage of the
    /// sample just classified.
    /// </summary>
    private ResourcePressureDecision Decision(
        bool accepted,
        StudioResourcePressureAction action = StudioResourcePressureAction.None,
        bool rearmed = false)
    {
        return new ResourcePressureDecision(accepted, _latchedStage, action, _latchedReason, rearmed);
    }

    /// <summary>
    /// The stage only rises through Promote, so when several metrics reach the same stage the
    /// reason stays with the first one checked in this order; for example, CPU at 80 and a GPU
    /// ratio of 0.96 both grade Critical and the reason is Cpu.
    /// </summary>
    private static PressureClassification Classify(ResourcePressureSample sample, bool hasFreshGcInfo)
    {
        var best = new PressureClassification(false, ResourcePressureStage.Normal, ResourcePressureReason.None);
        ConsiderPercent(ref best, sample.CpuPercent, ConstrainedCpuPercent, CriticalCpuPercent, ResourcePressureReason.Cpu);
        ConsiderPercent(
            ref best,
            sample.SystemMemoryPercent,
            ConstrainedSystemMemoryPercent,
            CriticalSystemMemoryPercent,
            ResourcePressureReason.SystemMemory);
        ConsiderLong(
            ref best,
            sample.ProcessPrivateBytes,
            ConstrainedPrivateBytes,
            CriticalPrivateBytes,
            ResourcePressureReason.ProcessPrivateMemory);
        ConsiderInt(
            ref best,
            sample.ProcessHandleCount,
            ConstrainedHandleCount,
            CriticalHandleCount,
            ResourcePressureReason.ProcessHandles);
        // Unlike the other metrics, this one is skipped entirely when the GC index is stale, so it
        // does not mark the sample known either.
        if (hasFreshGcInfo)
        {
            ConsiderLong(
                ref best,
                sample.FinalizationPendingCount,
                ConstrainedFinalizerBacklog,
                CriticalFinalizerBacklog,
                ResourcePressureReason.FinalizerBacklog);
        }

        // Example: 600,000,000 private bytes with a delta of 45 misses the critical byte floor but
        // meets both constrained floors, so it grades Constrained.
        if (sample.Gen2CollectionDelta >= 0)
        {
            best = best with { HasKnownMetric = true };
            if (sample.ProcessPrivateBytes >= CriticalGen2PrivateBytes &&
                sample.Gen2CollectionDelta >= CriticalGen2Delta)
            {
                Promote(ref best, ResourcePressureStage.Critical, ResourcePressureReason.Gen2Collections);
            }
            else if (sample.ProcessPrivateBytes >= ConstrainedGen2PrivateBytes &&
                     sample.Gen2CollectionDelta >= ConstrainedGen2Delta)
            {
                Promote(ref best, ResourcePressureStage.Constrained, ResourcePressureReason.Gen2Collections);
            }
        }

        // A missing, NaN, infinite or negative ratio is treated as unavailable.
        if (sample.GpuBudgetRatio is { } ratio &&
            double.IsFinite(ratio) &&
            ratio >= 0)
        {
            best = best with { HasKnownMetric = true };
            if (ratio >= CriticalGpuBudgetRatio)
            {
                Promote(ref best, ResourcePressureStage.Critical, ResourcePressureReason.GpuBudget);
            }
            else if (ratio >= ConstrainedGpuBudgetRatio)
            {
                Promote(ref best, ResourcePressureStage.Constrained, ResourcePressureReason.GpuBudget);
            }
        }

        return best;
    }

    /// <summary>
    /// NaN, infinities and negatives mean unavailable; any other value marks the metric known and
    /// is tested against the critical bound first.
    /// </summary>
    private static void ConsiderPercent(
        ref PressureClassification best,
        double value,
        double constrained,
        double critical,
        ResourcePressureReason reason)
    {
        if (!double.IsFinite(value) || value < 0)
        {
            return;
        }

        best = best with { HasKnownMetric = true };
        if (value >= critical)
        {
            Promote(ref best, ResourcePressureStage.Critical, reason);
        }
        else if (value >= constrained)
        {
            Promote(ref best, ResourcePressureStage.Constrained, reason);
        }
    }

    /// <summary>
    /// A negative value means unavailable, while zero is a known Normal reading.
    /// </summary>
    private static void ConsiderLong(
        ref PressureClassification best,
        long value,
        long constrained,
        long critical,
        ResourcePressureReason reason)
    {
        if (value < 0)
        {
            return;
        }

        best = best with { HasKnownMetric = true };
        if (value >= critical)
        {
            Promote(ref best, ResourcePressureStage.Critical, reason);
        }
        else if (value >= constrained)
        {
            Promote(ref best, ResourcePressureStage.Constrained, reason);
        }
    }

    private static void ConsiderInt(
        ref PressureClassification best,
        int value,
        int constrained,
        int critical,
        ResourcePressureReason reason)
        => ConsiderLong(ref best, value, constrained, critical, reason);

    /// <summary>
    /// The check is strictly greater, so an equal stage never replaces an earlier reason.
    /// </summary>
    private static void Promote(
        ref PressureClassification best,
        ResourcePressureStage stage,
        ResourcePressureReason reason)
    {
        if (stage <= best.Stage)
        {
            return;
        }

        best = best with { Stage = stage, Reason = reason };
    }

    /// <summary>
    /// A higher stage replaces the latch, the same stage refreshes its reason, and a lower stage
    /// leaves the latch alone, so a fall from Critical to Constrained still reports Critical until
    /// the Normal run clears it.
    /// </summary>
    private void PromoteLatched(PressureClassification classification)
    {
        if (classification.Stage > _latchedStage)
        {
            _latchedStage = classification.Stage;
            _latchedReason = classification.Reason;
            return;
        }

        if (_latchedStage == ResourcePressureStage.Normal || classification.Stage == _latchedStage)
        {
            _latchedStage = classification.Stage;
            _latchedReason = classification.Reason;
        }
    }

    private readonly record struct PressureClassification(
        bool HasKnownMetric,
        ResourcePressureStage Stage,
        ResourcePressureReason Reason);
}
