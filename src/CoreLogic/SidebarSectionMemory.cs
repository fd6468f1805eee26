/*
 * Stores which sidebar sections are expanded as one comma-separated string of keys. Parse reads
 * that string, IsExpanded queries it, and Set returns the rewritten string for the caller to
 * store.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// 侧栏分区折叠记忆的纯逻辑。
///
/// 不变量：首次启动（无记忆）时"画面增强"预展开，其余折叠；
/// 一旦用户有操作记忆，只按记忆来，不再覆盖。
/// </summary>
public static class SidebarSectionMemory
{
    public const string SettingKey = "sidebar_ia_expanded_v1";

    /// <summary>首次启动（无记忆）默认预展开的分区。</summary>
    public const string FirstRunExpandedKey = "picture.enhance";

    /// <summary>解析存储串；无记忆时返回首次启动默认（只含画面增强）。</summary>
    public static IReadOnlyCollection<string> Parse(string? stored)
    {
        // Only null counts as no memory. An empty string parses to no expanded sections, so once
        // the user collapses everything, it stays collapsed.
        if (stored is null)
        {
            return new[] { FirstRunExpandedKey };
        }

        return stored
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
    }

    public static bool IsExpanded(string? stored, string key) =>
        Parse(stored).Contains(key, StringComparer.Ordinal);

    /// <summary>返回切换后要写回的存储串。</summary>
    public static string Set(string? stored, string key, bool expanded)
    {
        var set = new List<string>(Parse(stored));
        set.RemoveAll(k => string.Equals(k, key, StringComparison.Ordinal));
        if (expanded)
        {
            set.Add(key);
        }

        // Sorting makes the output independent of toggle order. For example, Set(null, "x", true)
        // gives "picture.enhance,x".
        set.Sort(StringComparer.Ordinal);
        return string.Join(",", set);
    }
}
