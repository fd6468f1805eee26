/*
 * Turns timing and counter evidence about an encoder output and a preview pipeline into a health
 * state, plus a snapshot of freshness, content kind and present age. Both Classify overloads
 * depend only on their argument: they run an ordered series of checks, and the first check that
 * matches decides the state, so reordering the checks changes the results. All times are 100 ns
 * ticks compared against the caller's Now value, and a start or selection boundary must be
 * positive and not later than Now before any age is trusted. Ages count only events at or after
 * that boundary, so output from an earlier run never looks fresh.
 */
using System;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Input to the preview Classify. A selection of 0 means none, and a nonzero selection's parity
    /// gives its content kind; the int fields count as false only when they are zero.
    /// </summary>
    public readonly record struct StudioPreviewHealthEvidence(
        bool StatisticsAvailable,
        bool PreviewRequested,
        long Now100ns,
        ulong PipelineGeneration,
        long PipelineStarted100ns,
        ulong RequestedSelection,
        long StateChanged100ns,
        ulong PresentedSelection,
        long LastPresent100ns,
        int VisibleRequested,
        int AttachmentCount,
        int LastResult,
        int PipelineActive);

    /// <summary>
    /// PresentAge100ns is null when no present followed the selection boundary, or when a check
    /// decided the state before the age was computed.
    /// </summary>
    public readonly record struct StudioPreviewHealthSnapshot(
        StudioOutputHealthState State,
        StudioPreviewContent RequestedContent,
        StudioPreviewContent PresentedContent,
        bool SelectionConfirmed,
        long? PresentAge100ns);

    public static class StudioOutputHealthPolicy
    {
        /// <summary>
        /// Ages up to 1 s are fresh and ages from 3 s are stalled; anything in between is Degraded,
        /// e.g. a 2 s video age.
        /// </summary>
        public const long Fresh100ns = 10_000_000;
        public const long Stalled100ns = 30_000_000;
        /// <summary>
        /// Warmup windows are measured from the start time for the encoder, and from the later of
        /// start and selection change for the preview.
        /// </summary>
        public const long EncoderWarmup100ns = 30_000_000;
        public const long PreviewWarmup100ns = 20_000_000;

        private const int DxgiStillDrawing = unchecked((int)0x887A000A);
        private const int Pending = unchecked((int)0x8000000A);

        /// <summary>
        /// Audio age only ever separates Degraded from Flowing, so audio alone never makes the
        /// encoder Stalled or Faulted.
        /// </summary>
        public static StudioEncoderHealthSnapshot Classify(StudioEncoderHealthEvidence evidence)
        {
            // Idle only when the output is neither requested nor active. If it is active but
            // not requested, the method falls through to Unverified below.
            if (!evidence.OutputRequested && evidence.Active == 0)
            {
                return new StudioEncoderHealthSnapshot(
                    StudioOutputHealthState.Idle, false, false, null, null);
            }
            if (!evidence.StatisticsAvailable)
            {
                return new StudioEncoderHealthSnapshot(
                    StudioOutputHealthState.Unverified, false, false, null, null);
            }
            if (!evidence.OutputRequested)
            {
                return new StudioEncoderHealthSnapshot(
                    StudioOutputHealthState.Unverified, false, false, null, null);
            }
            // A zero generation, or a start time that is unset or later than Now, means the run
            // cannot be placed in time, so no age is computed.
            if (evidence.Generation == 0 || !ValidBoundary(evidence.Started100ns, evidence.Now100ns))
            {
                return new StudioEncoderHealthSnapshot(
                    StudioOutputHealthState.Unverified, false, false, null, null);
            }
            // Not active yet. A failure result takes priority. Otherwise the output is Warming
            // for the first 3 s after start, then Stalled.
            if (evidence.Active == 0)
            {
                return new StudioEncoderHealthSnapshot(
                    IsFailure(evidence.LastResult) ? StudioOutputHealthState.Faulted
                    : (evidence.Now100ns - evidence.Started100ns < EncoderWarmup100ns
                        ? StudioOutputHealthState.Warming
                        : StudioOutputHealthState.Stalled),
                    false, false, null, null);
            }

            // Age returns null for output stamped before Started, so leftovers from a previous run
            // are ignored.
            var videoAge = Age(evidence.LastVideoOutput100ns, evidence.Started100ns, evidence.Now100ns);
            var audioAge = Age(evidence.LastAudioOutput100ns, evidence.Started100ns, evidence.Now100ns);
            // This is the time since start, used to hold Warming while no video has appeared.
            long failureAge = evidence.Now100ns - evidence.Started100ns;
            bool videoFresh = videoAge.HasValue && videoAge.Value <= Fresh100ns;
            bool audioFresh = audioAge.HasValue && audioAge.Value <= Fresh100ns;
            // No video since start. During warmup this stays Warming even if the last result is a
            // failure.
            if (!videoAge.HasValue)
            {
                return new StudioEncoderHealthSnapshot(
                    failureAge < EncoderWarmup100ns ? StudioOutputHealthState.Warming
                    : (IsFailure(evidence.LastResult) ? StudioOutputHealthState.Faulted : StudioOutputHealthState.Stalled),
                    false, audioFresh, null, audioAge);
            }
            // Example: a video age of 3.5 s gives Faulted or Stalled, and audio freshness is still
            // reported.
            if (videoAge.Value >= Stalled100ns)
            {
                return new StudioEncoderHealthSnapshot(
                    IsFailure(evidence.LastResult) ? StudioOutputHealthState.Faulted : StudioOutputHealthState.Stalled,
                    false, audioFresh, videoAge, audioAge);
            }
            // Example: video at 0.5 s is fresh, but a null audio age makes audioFresh false, so
            // the result is Degraded.
            if (!videoFresh || !audioFresh)
            {
                return new StudioEncoderHealthSnapshot(
                    StudioOutputHealthState.Degraded, videoFresh, audioFresh, videoAge, audioAge);
            }
            return new StudioEncoderHealthSnapshot(
                StudioOutputHealthState.Flowing, true, true, videoAge, audioAge);
        }

        /// <summary>
        /// Classifies preview health. Both contents are always reported, even when the state is
        /// Idle or Unverified.
        /// </summary>
        public static StudioPreviewHealthSnapshot Classify(StudioPreviewHealthEvidence evidence)
        {
            var requested = Content(evidence.RequestedSelection);
            var presented = Content(evidence.PresentedSelection);
            if (!evidence.PreviewRequested)
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Idle, requested, presented, false, null);
            }
            // Missing statistics, a zero generation, or an unusable pipeline start all leave
            // nothing to measure against.
            if (!evidence.StatisticsAvailable || evidence.PipelineGeneration == 0
                || !ValidBoundary(evidence.PipelineStarted100ns, evidence.Now100ns))
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Unverified, requested, presented, false, null);
            }
            // An inactive pipeline is Unavailable unless the last result is a failure.
            if (evidence.PipelineActive == 0)
            {
                return new StudioPreviewHealthSnapshot(
                    IsFailure(evidence.LastResult) ? StudioOutputHealthState.Faulted : StudioOutputHealthState.Unavailable,
                    requested, presented, false, null);
            }
            // Visibility and attachment are checked before the failure result. A hidden or
            // detached preview reports Hidden or Unavailable even when the last result failed.
            if (evidence.VisibleRequested == 0)
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Hidden, requested, presented, false, null);
            }
            if (evidence.AttachmentCount <= 0)
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Unavailable, requested, presented, false, null);
            }
            // With no requested selection, or an invalid selection-change time, a present cannot
            // be matched to a request.
            if (evidence.RequestedSelection == 0
                || !ValidBoundary(evidence.StateChanged100ns, evidence.Now100ns))
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Unverified, requested, presented, false, null);
            }
            if (IsFailure(evidence.LastResult))
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Faulted, requested, presented, false, null);
            }

            // The later of the two boundaries is used, so a present made before either a restart
            // or a selection change cannot confirm the current selection.
            long selectionBoundary = Math.Max(
                evidence.PipelineStarted100ns, evidence.StateChanged100ns);
            // AgeAfter requires the present to be strictly after the boundary, so a present
            // stamped on the boundary tick itself gives null.
            long? age = AgeAfter(
                evidence.LastPresent100ns, selectionBoundary, evidence.Now100ns);
            // The age can be non-null while the selections differ, and that age is still reported
            // on the unconfirmed path.
            bool confirmed = evidence.PresentedSelection == evidence.RequestedSelection
                && age.HasValue;
            if (!confirmed)
            {
                // Example: a boundary 1.5 s ago with no confirmed present gives Warming, and at
                // 2.5 s it gives Stalled.
                return new StudioPreviewHealthSnapshot(
                    evidence.Now100ns - selectionBoundary < PreviewWarmup100ns
                        ? StudioOutputHealthState.Warming
                        : StudioOutputHealthState.Stalled,
                    requested, presented, false, age);
            }
            if (age.Value <= Fresh100ns)
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Flowing, requested, presented, true, age);
            }
            // Exactly 1 s is still Flowing, and exactly 3 s falls through to Stalled.
            if (age.Value < Stalled100ns)
            {
                return new StudioPreviewHealthSnapshot(
                    StudioOutputHealthState.Degraded, requested, presented, true, age);
            }
            return new StudioPreviewHealthSnapshot(
                StudioOutputHealthState.Stalled, requested, presented, true, age);
        }

        /// <summary>
        /// Nonzero odd selections map to Applied and even ones to Draft, e.g. 5 gives Applied and 4
        /// gives Draft.
        /// </summary>
        private static StudioPreviewContent Content(ulong selection)
        {
            if (selection == 0)
            {
                return StudioPreviewContent.Unknown;
            }
            return (selection & 1) != 0
                ? StudioPreviewContent.Applied
                : StudioPreviewContent.Draft;
        }

        private static bool IsFailure(int result)
        {
            // Negative results count as failures, except these two codes, which are treated as
            // transient so that they never turn a state into Faulted.
            return result < 0 && result != Pending && result != DxgiStillDrawing;
        }

        /// <summary>
        /// Zero or negative timestamps count as unset, and a boundary later than Now counts as
        /// invalid.
        /// </summary>
        private static bool ValidBoundary(long timestamp, long now)
        {
            return timestamp > 0 && now >= timestamp;
        }

        /// <summary>
        /// Unlike AgeAfter, this accepts a timestamp equal to the boundary: boundary 100, timestamp
        /// 100, now 150 gives 50.
        /// </summary>
        private static long? Age(long timestamp, long boundary, long now)
        {
            return timestamp > 0 && timestamp >= boundary && now >= timestamp
                ? now - timestamp
                : null;
        }

        /// <summary>
        /// No positivity check is made here; at both call sites the boundary has already passed
        /// ValidBoundary, so a later timestamp is positive.
        /// </summary>
        private static long? AgeAfter(long timestamp, long boundary, long now)
        {
            return timestamp > boundary && now >= timestamp ? now - timestamp : null;
        }
    }

    /// <summary>
    /// Identifies one output lifetime by slot, session generation and sequence; IsValid is true
    /// only when the generation and the sequence are both positive.
    /// </summary>
    readonly record struct StudioOutputLifetimeToken(
        StudioOutputLifetimeSlot Slot,
        long SessionGeneration,
        long Sequence)
    {
        internal bool IsValid => SessionGeneration > 0 && Sequence > 0;
    }
}
