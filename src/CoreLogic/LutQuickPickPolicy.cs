/*
 * Cleans and stores the comma-separated lists of LUT ids, keeps a most-recent-first history, and
 * builds the quick-pick chips for a catalog. ParseIds and SerializeIds convert the setting
 * strings, and PushRecent updates the recent list before it is serialized again. BuildChips looks
 * up each id in the catalog. It fills chips first from recents, then from favorites in catalog
 * order. It adds one recommended entry per category, in the order OrderedCategories gives, only
 * when neither of those produced a chip.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct LutQuickPick(string Id, LutQuickPickKind Kind, string Hex);

public readonly record struct LutCatalogEntry(
    string Id, string Category, IReadOnlyList<string> PreviewHexes);

public static class LutQuickPickPolicy
{
    public const string RecentSettingKey = "LutRecentIds.v1";
    public const string FavoriteSettingKey = "LutFavoriteIds";
    public const int MaxChips = 6;
    public const int MaxRecent = 8;

    /// <summary>
    /// This is the display order for known categories. Catalog categories not in this list come
    /// after them, in the order they first appear.
    /// </summary>
    public static readonly IReadOnlyList<string> CategoryOrder = new[]
    {
        "game", "live_commerce", "ecommerce", "creative",
    };

    public static IReadOnlyList<string> ParseIds(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return Array.Empty<string>();
        }
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var result = new List<string>();
        foreach (var part in raw.Split(
            ',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // A part longer than 128 characters or containing a control character is skipped on
            // its own, and the rest of the list is still kept.
            if (part.Length is > 128 or 0 || part.Any(char.IsControl))
            {
                continue;
            }
            // Duplicates keep their first position and are compared ordinally, so "a,A,a" parses
            // to ["a","A"].
            if (seen.Add(part))
            {
                result.Add(part);
            }
        }
        return result;
    }

    /// <summary>
    /// This does not apply ParseIds' length and control-character filter, so some serialized ids
    /// can be dropped when parsed back.
    /// </summary>
    public static string SerializeIds(IEnumerable<string> ids) =>
        string.Join(',', ids.Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id.Trim())
            .Distinct(StringComparer.Ordinal));

    public static IReadOnlyList<string> PushRecent(
        IReadOnlyList<string> recent, string id, int max = MaxRecent)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return recent;
        }
        var selected = id.Trim();
        // The selected id goes first and its earlier copy is removed, so pushing "b" onto [a,b,c]
        // gives [b,a,c].
        var result = new List<string>(recent.Count + 1) { selected };
        foreach (var previous in recent)
        {
            if (!string.Equals(previous, selected, StringComparison.Ordinal))
            {
                result.Add(previous);
            }
            // The cap is checked after each add and is at least 1. With max 2, pushing d onto
            // [a,b,c] gives [d,a].
            if (result.Count >= Math.Max(1, max))
            {
                break;
            }
        }
        return result;
    }

    public static IReadOnlyList<LutQuickPick> BuildChips(
        IReadOnlyList<string> recent,
        IReadOnlyCollection<string> favorites,
        IReadOnlyList<LutCatalogEntry> catalog,
        int max = MaxChips)
    {
        var byId = new Dictionary<string, LutCatalogEntry>(StringComparer.Ordinal);
        foreach (var entry in catalog)
        {
            // TryAdd keeps the first catalog entry when an id appears twice.
            byId.TryAdd(entry.Id, entry);
        }

        var result = new List<LutQuickPick>(max);
        var used = new HashSet<string>(StringComparer.Ordinal);
        void Add(string id, LutQuickPickKind kind)
        {
            // This skips ids missing from the catalog, ids already used and anything past max. An
            // id that is both recent and favorite stays a Recent chip.
            if (result.Count >= max || !byId.TryGetValue(id, out var entry) ||
                !used.Add(id))
            {
                return;
            }
            result.Add(new LutQuickPick(
                id, kind, RepresentativeHex(entry.PreviewHexes)));
        }
        foreach (var id in recent)
        {
            Add(id, LutQuickPickKind.Recent);
        }

        var favoriteSet = new HashSet<string>(favorites, StringComparer.Ordinal);
        foreach (var entry in catalog)
        {
            if (favoriteSet.Contains(entry.Id))
            {
                Add(entry.Id, LutQuickPickKind.Favorite);
            }
        }
        // Recommended chips appear only when no recent or favorite id matched the catalog.
        if (result.Count > 0)
        {
            return result;
        }
        foreach (var category in OrderedCategories(catalog))
        {
            // This takes the first catalog entry of each category. A default entry has a null Id,
            // which the next check rejects.
            var entry = catalog.FirstOrDefault(
                candidate => candidate.Category == category);
            if (entry.Id is not null)
            {
                Add(entry.Id, LutQuickPickKind.Recommended);
            }
        }
        return result;
    }

    public static IReadOnlyList<string> OrderedCategories(
        IReadOnlyList<LutCatalogEntry> catalog)
    {
        var present = new List<string>();
        foreach (var entry in catalog)
        {
            if (!string.IsNullOrEmpty(entry.Category) &&
                !present.Contains(entry.Category))
            {
                present.Add(entry.Category);
            }
        }
        // Example: present [creative, sports, game] becomes [game, creative, sports].
        var ordered = CategoryOrder.Where(present.Contains).ToList();
        ordered.AddRange(present.Where(category =>
            !CategoryOrder.Contains(category)));
        return ordered;
    }

    public static IReadOnlyList<string> IdsInCategory(
        IReadOnlyList<LutCatalogEntry> catalog, string category) =>
        catalog.Where(entry => entry.Category == category)
            .Select(entry => entry.Id)
            .ToArray();

    public static string CategoryFor(
        IReadOnlyList<LutCatalogEntry> catalog, string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            foreach (var entry in catalog)
            {
                if (entry.Id == id)
                {
                    return entry.Category;
                }
            }
        }
        // An empty or unknown id falls back to the first ordered category. An empty catalog gives
        // an empty string.
        return OrderedCategories(catalog).FirstOrDefault() ?? string.Empty;
    }

    public static string RepresentativeHex(IReadOnlyList<string> hexes)
    {
        if (hexes is null || hexes.Count == 0)
        {
            return string.Empty;
        }
        // This takes the middle element, index Count/2, so four hexes give the third. An invalid
        // value there yields an empty string rather than another element.
        var selected = hexes[hexes.Count / 2];
        return IsHexColor(selected) ? selected : string.Empty;
    }

    /// <summary>
    /// This accepts only "#" followed by six hex digits in either case. "#abc" and eight-digit
    /// "#RRGGBBAA" are rejected.
    /// </summary>
    public static bool IsHexColor(string? value) =>
        value is { Length: 7 } && value[0] == '#' &&
        value.Skip(1).All(Uri.IsHexDigit);

    public static int StrengthPercent(double strength0To100)
    {
        var bounded = double.IsFinite(strength0To100) ? strength0To100 : 0;
        // NaN and infinities become 0, and other values are clamped to 0..100. The default
        // midpoint rounding is to even, so 42.5 gives 42 and 43.5 gives 44.
        return (int)Math.Round(Math.Clamp(bounded, 0, 100));
    }
}
