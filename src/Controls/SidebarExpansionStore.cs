using System;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

/// <summary>
/// Persistence for the accordion sidebar: which of its groups is expanded.
/// Backed by AppSettings via the pure SidebarSectionMemory contract.
/// </summary>
internal static class SidebarExpansionStore
{
    /// <summary>
    /// Glyph for a collapsed group; ChevronDown marks an expanded one.
    /// </summary>
    public const string ChevronRight = "\uE76C";
    public const string ChevronDown = "\uE70D";

    /// <summary>True when the group is expanded.</summary>
    public static bool IsExpanded(string key)
        => SidebarSectionMemory.IsExpanded(
            AppSettings.Instance.Get<string>("sidebar_ia_expanded_v1"), key);

    /// <summary>
    /// All groups share one stored string. SidebarSectionMemory merges the change, and the setting
    /// is written only when the result differs by ordinal comparison, so an unchanged state never
    /// writes.
    /// </summary>
    public static void Set(string key, bool expanded)
    {
        var current = AppSettings.Instance.Get<string>("sidebar_ia_expanded_v1");
        var next = SidebarSectionMemory.Set(current, key, expanded);
        if (!string.Equals(current, next, StringComparison.Ordinal))
            AppSettings.Instance.Set("sidebar_ia_expanded_v1", next);
    }
}
