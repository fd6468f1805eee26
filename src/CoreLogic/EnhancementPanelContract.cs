using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The shared <c>panel-modules-1</c> cross-owner contract. A single instance
/// describes the fixed module order, the primary modules, the two reason
/// vocabularies, the reason priority and the active notes.
/// Immutable and hand-readable; no algorithm logic lives here.
/// </summary>
public sealed record EnhancementPanelContract(
    string Version,
    IReadOnlyList<string> ModuleOrder,
    IReadOnlyList<string> PrimaryModules,
    IReadOnlyList<string> BlockingReasons,
    IReadOnlyList<string> StandbyReasons,
    IReadOnlyList<string> ReasonPriority,
    IReadOnlyList<string> ActiveNotes)
{
    /// <summary>
    /// Structural validity the write-side consumer asserts once at startup
    /// and the test suite pins by its external effect. Every condition
    /// listed in the spec's executable-contract table is evaluated as one
    /// conjunction.
    /// </summary>
    public bool IsWellFormed()
    {
        // Sets collapse duplicates. Comparing their counts with the list counts below is how
        // duplicate entries are detected.
        var blocking = new HashSet<string>(BlockingReasons, StringComparer.Ordinal);
        var standby = new HashSet<string>(StandbyReasons, StringComparer.Ordinal);
        var priority = new HashSet<string>(ReasonPriority, StringComparer.Ordinal);
        var notes = new HashSet<string>(ActiveNotes, StringComparer.Ordinal);
        // The union of both vocabularies is the full set of status reasons. Priority must cover it
        // exactly, and notes must avoid it.
        var union = new HashSet<string>(blocking, StringComparer.Ordinal);
        union.UnionWith(standby);

        // With Default: 4 blocking plus 6 standby reasons give 10 distinct names, which equal the
        // 10 priority entries. The 4 primary modules are the first 4 of the 7 in ModuleOrder.
        // "degraded" and "measuring" appear in neither vocabulary. Reordering ModuleOrder so the
        // primaries are no longer a prefix makes the check fail.
        return ModuleOrder.Count > 0
               && ModuleOrder.Distinct(StringComparer.Ordinal).Count() == ModuleOrder.Count
               && !blocking.Overlaps(standby)
               && priority.Count == ReasonPriority.Count
               && priority.SetEquals(union)
               && PrimaryModules.Distinct(StringComparer.Ordinal).Count() == PrimaryModules.Count
               && PrimaryModules.Count <= ModuleOrder.Count
               && ModuleOrder.Take(PrimaryModules.Count).SequenceEqual(PrimaryModules, StringComparer.Ordinal)
               && notes.Count == ActiveNotes.Count
               && !notes.Overlaps(union);
    }

    /// <summary>
    /// The shipped v1 values, verbatim from the frozen 2026-06-29 spec. The
    /// reason vocabularies are the exact <c>reason/&lt;name&gt;</c> keys
    /// <see cref="EnhancementPanelModules.ReasonOrder"/> and the two
    /// degraded notes use.
    /// </summary>
    public static EnhancementPanelContract Default { get; } = new EnhancementPanelContract(
        Version: "panel-modules-1",
        ModuleOrder: ["frameGen", "superResolution", "clean", "detail", "hdr", "picture", "exclusion"],
        PrimaryModules: ["frameGen", "superResolution", "clean", "detail"],
        BlockingReasons: ["tier_required", "device_unsupported", "source_unsupported", "filter_conflict"],
        StandbyReasons:
        [
            "global_off", "hdr_passthrough", "requires_other_module", "over_budget_paused",
            "paused_for_compare", "not_needed"
        ],
        // Every declared reason is also a priority-1 precedence candidate so a
        // pathological simultaneous blocker set always has a deterministic
        // minimum to choose from; matches EnhancementPanelModules.ReasonOrder.
        ReasonPriority:
        [
            "tier_required", "device_unsupported", "source_unsupported", "filter_conflict",
            "global_off", "hdr_passthrough", "requires_other_module", "over_budget_paused",
            "paused_for_compare", "not_needed"
        ],
        ActiveNotes: ["degraded", "measuring"]);
}
