/*
 * Checks that SidebarExpansionStore keeps each group's expanded flag on its own within the single
 * shared setting, whose text is split on commas to find the stored groups.
 */
using SelvoNor.Controls;
using SelvoNor.Helpers;

namespace ElreRio.Tests.Controls;

public sealed class SidebarExpansionStoreTests
{
    private const string SettingKey = "sidebar_ia_expanded_v1";

    [Fact]
    public void Set_RemembersEachGroupAndKeepsTheOthers()
    {
        var original = AppSettings.Instance.Get<string>(SettingKey);
        // GUID-suffixed keys keep this test from touching or colliding with real sidebar groups.
        var a = $"test.a.{Guid.NewGuid():N}";
        var b = $"test.b.{Guid.NewGuid():N}";
        try
        {
            SidebarExpansionStore.Set(a, true);
            SidebarExpansionStore.Set(b, true);
            SidebarExpansionStore.Set(a, false);

            Assert.False(SidebarExpansionStore.IsExpanded(a));
            Assert.True(SidebarExpansionStore.IsExpanded(b));

            SidebarExpansionStore.Set(a, true);
            // Expanding an already expanded group must not add its key a second time.
            SidebarExpansionStore.Set(a, true);
            var stored = AppSettings.Instance.Get<string>(SettingKey)!;
            Assert.Single(stored.Split(','), k => k == a);
        }
        finally
        {
            AppSettings.Instance.Set(SettingKey, original);
        }
    }
}
