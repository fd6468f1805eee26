/*
 * Decides which committed Link receiving sources to keep when a signed, verified entitlement
 * lowers the source limit, and which to retire or defer. Plan first merges and ranks the sources
 * through Canonicalize. It then exits with an all-Keep plan if admission is poisoned, if the
 * signal is untrusted, or if no reduction is needed. Otherwise it keeps the top CurrentLimit
 * sources in ranked order. The rest are retired, or deferred when any runtime activity makes
 * removal unsafe.
 */
namespace SelvoNor.CoreLogic;

internal enum PririliaLinkIngressEntitlementChangeKind
{
    Initial,
    Downgraded,
    Unchanged,
    Upgraded
}

internal enum PririliaLinkIngressDowngradePlanState
{
    NotRequired,
    IgnoredUntrustedSignal,
    BlockedPoisoned,
    Planned,
    DeferredUnsafe
}

internal enum PririliaLinkIngressDowngradeAction
{
    Keep,
    Retire,
    Defer
}

internal readonly record struct PririliaLinkIngressRuntimeSafety(
    bool IsRecording = false,
    bool IsLive = false,
    bool IsReplayActive = false,
    bool IsVirtualCameraActive = false,
    bool IsTransitioning = false,
    bool IsBusy = false)
{
    /// <summary>
    /// True when any of the six activity flags is set. In that case Plan marks excess sources Defer
    /// instead of Retire and returns DeferredUnsafe.
    /// </summary>
    internal bool BlocksRetirement =>
        IsRecording ||
        IsLive ||
        IsReplayActive ||
        IsVirtualCameraActive ||
        IsTransitioning ||
        IsBusy;
}

internal readonly record struct PririliaLinkCommittedIngressSource(
    string StableSourceId,
    int SourceIndex,
    long AdmissionOrder,
    bool IsPrimary = false,
    bool IsAppliedProgram = false,
    bool IsDraftSelected = false,
    bool IsSceneReferenced = false);

internal readonly record struct PririliaLinkIngressDowngradeDecision(
    string StableSourceId,
    PririliaLinkIngressDowngradeAction Action);

internal sealed record PririliaLinkIngressDowngradePlan(
    PririliaLinkIngressDowngradePlanState State,
    IReadOnlyList<PririliaLinkIngressDowngradeDecision> Decisions);

internal static class PririliaLinkIngressDowngradePolicy
{
    /// <summary>
    /// Takes the entitlement change, committed sources, runtime flags and a poison flag, and
    /// returns one decision per distinct source id, in canonical rank order.
    /// </summary>
    internal static PririliaLinkIngressDowngradePlan Plan(
        PririliaLinkIngressEntitlementChange entitlement,
        IEnumerable<PririliaLinkCommittedIngressSource> committedSources,
        PririliaLinkIngressRuntimeSafety safety,
        bool isAdmissionPoisoned)
    {
        ArgumentNullException.ThrowIfNull(committedSources);

        // Canonicalization runs before any early return, so bad source data throws even when the
        // plan would keep everything.
        var sources = Canonicalize(committedSources);
        // Poisoning is checked before trust, so it wins even over a valid signed downgrade.
        if (isAdmissionPoisoned)
            return KeepAll(PririliaLinkIngressDowngradePlanState.BlockedPoisoned, sources);

        // Both Downgraded and Unchanged kinds count as trusted; Initial and Upgraded never lead to
        // a plan.
        var trusted = entitlement.IsVerified &&
                      entitlement.IsSigned &&
                      entitlement.Kind is
                          PririliaLinkIngressEntitlementChangeKind.Downgraded or
                          PririliaLinkIngressEntitlementChangeKind.Unchanged;
        if (!trusted)
            return KeepAll(PririliaLinkIngressDowngradePlanState.IgnoredUntrustedSignal, sources);

        // Limits are validated only for trusted signals, so an untrusted signal with out-of-range
        // limits returns IgnoredUntrustedSignal rather than throwing.
        ValidateLimit(entitlement.PreviousLimit, "PreviousLimit");
        ValidateLimit(entitlement.CurrentLimit, "CurrentLimit");

        // Nothing to remove when the limit did not shrink or the sources already fit. An empty
        // source list always lands here.
        if (entitlement.CurrentLimit >= entitlement.PreviousLimit ||
            sources.Count <= entitlement.CurrentLimit)
        {
            return KeepAll(PririliaLinkIngressDowngradePlanState.NotRequired, sources);
        }

        // One action applies to every excess source: all are retired or all are deferred.
        var excessAction = safety.BlocksRetirement
            ? PririliaLinkIngressDowngradeAction.Defer
            : PririliaLinkIngressDowngradeAction.Retire;
        // Index follows canonical rank. For example, with 5 sources and limits 8→3 and no activity
        // flags, ranks 0–2 get Keep and ranks 3–4 get Retire, giving a Planned state. With IsLive
        // set, ranks 3–4 get Defer, giving DeferredUnsafe.
        var decisions = sources
            .Select((source, index) => new PririliaLinkIngressDowngradeDecision(
                source.StableSourceId,
                index < entitlement.CurrentLimit
                    ? PririliaLinkIngressDowngradeAction.Keep
                    : excessAction))
            .ToArray();

        return new PririliaLinkIngressDowngradePlan(
            safety.BlocksRetirement
                ? PririliaLinkIngressDowngradePlanState.DeferredUnsafe
                : PririliaLinkIngressDowngradePlanState.Planned,
            decisions);
    }

    /// <summary>
    /// Validates each entry, merges duplicates by trimmed id using ordinal comparison, and returns
    /// the sources sorted by keep priority.
    /// </summary>
    private static List<PririliaLinkCommittedIngressSource> Canonicalize(
        IEnumerable<PririliaLinkCommittedIngressSource> committedSources)
    {
        var byIdentity = new Dictionary<string, PririliaLinkCommittedIngressSource>(StringComparer.Ordinal);
        foreach (var source in committedSources)
        {
            // A null or whitespace-only id becomes empty and is rejected. Trimming makes " cam"
            // and "cam" the same source.
            var stableId = source.StableSourceId?.Trim() ?? "";
            if (stableId.Length == 0)
                throw new ArgumentException("A stable Link source identity is required.", nameof(committedSources));
            if (source.SourceIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(committedSources), "A Link source index cannot be negative.");
            if (source.AdmissionOrder < 0)
                throw new ArgumentOutOfRangeException(nameof(committedSources), "A Link admission order cannot be negative.");

            var canonical = source with { StableSourceId = stableId };
            if (!byIdentity.TryGetValue(stableId, out var existing))
            {
                byIdentity.Add(stableId, canonical);
                continue;
            }

            // Duplicates merge by taking the lower index and admission order and OR-ing the flags.
            // For example, entries (index 2, order 7) and (index 0, order 3) become (index 0,
            // order 3).
            byIdentity[stableId] = existing with
            {
                SourceIndex = Math.Min(existing.SourceIndex, canonical.SourceIndex),
                AdmissionOrder = Math.Min(existing.AdmissionOrder, canonical.AdmissionOrder),
                IsPrimary = existing.IsPrimary || canonical.IsPrimary,
                IsAppliedProgram = existing.IsAppliedProgram || canonical.IsAppliedProgram,
                IsDraftSelected = existing.IsDraftSelected || canonical.IsDraftSelected,
                IsSceneReferenced = existing.IsSceneReferenced || canonical.IsSceneReferenced
            };
        }

        // Index 0 ranks like IsPrimary. Remaining ties fall to earliest admission, then ordinal
        // id, so equal inputs always give the same order.
        return byIdentity.Values
            .OrderByDescending(source => source.IsPrimary || source.SourceIndex == 0)
            .ThenByDescending(source => source.IsAppliedProgram)
            .ThenByDescending(source => source.IsDraftSelected)
            .ThenByDescending(source => source.IsSceneReferenced)
            .ThenBy(source => source.AdmissionOrder)
            .ThenBy(source => source.StableSourceId, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>
    /// Builds a plan in the given state with every source set to Keep, in canonical order.
    /// </summary>
    private static PririliaLinkIngressDowngradePlan KeepAll(
        PririliaLinkIngressDowngradePlanState state,
        IReadOnlyList<PririliaLinkCommittedIngressSource> sources)
    {
        return new PririliaLinkIngressDowngradePlan(
            state,
            sources
                .Select(source => new PririliaLinkIngressDowngradeDecision(
                    source.StableSourceId,
                    PririliaLinkIngressDowngradeAction.Keep))
                .ToArray());
    }

    private static void ValidateLimit(int limit, string parameterName)
    {
        // Accepts only 1 through 8; a zero limit is rejected rather than retiring everything.
        if (limit is < 1 or > 8)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "The signed Link receiving-source limit must be between 1 and 8.");
        }
    }
}
