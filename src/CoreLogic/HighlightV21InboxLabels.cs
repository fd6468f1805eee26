using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// The recorder's own closed sets. An unknown category is treated as
/// "other".
public static class HighlightV21InboxLabels
{
    /// Category order for the filter chips.
    public static readonly IReadOnlyList<string> Categories = new[]
    {
        "combat", "victory", "achievement", "clutch", "manual", "other",
    };

    /// Reason priority: the most specific observation wins the chip, at
    /// most two per event.
    public static readonly IReadOnlyList<string> ReasonOrder = new[]
    {
        "manual", "audio_visual_sync", "sustained_action",
        "audio_spike", "motion_spike", "text_evidence",
    };

    public static string KnownCategory(string category) =>
        Categories.Contains(category) ? category : "other";

    /// The reason codes a moment is filtered under: its own codes first
    /// in priority order, de-duplicated, at most two.
    public static IReadOnlyList<string> ReasonCodes(IEnumerable<string> reasons)
    {
        // A null sequence yields no codes; unknown codes never appear because only ReasonOrder
        // entries are kept.
        var set = new HashSet<string>(reasons ?? System.Array.Empty<string>());
        // The input order is ignored; e.g. ["text_evidence", "manual", "audio_spike"] gives
        // ["manual", "audio_spike"].
        return ReasonOrder.Where(set.Contains).Take(2).ToArray();
    }

    /// <summary>
    /// Unknown categories share the "other" key, so the key set stays closed.
    /// </summary>
    public static string CategoryKey(string category) => "highlight/inbox/category/" + KnownCategory(category);

    /// `highlight/inbox/reason/{code}`.
    public static string ReasonKey(string code) => "highlight/inbox/reason/" + code;
}
