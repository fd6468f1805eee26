/*
 * Uses the enhancement control's private built-in look catalog, read by reflection, and a view
 * model built without its constructor. It checks that chips built from an empty recent list give
 * one recommendation per category, and that after two looks are recorded the chips list them most
 * recent first.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Color;

// The look (LUT) card of the enhancement panel: its chips come from the view model's recent list
// (written when a built-in look is selected) over the panel's catalog of built-in looks.
[Collection("RecentLooks")] // both write the recent-looks setting
public sealed class LutCardQuickPickTests
{
    /// <summary>
    /// Reads the control's private static catalog, so the test uses the same entries the panel
    /// uses.
    /// </summary>
    private static IReadOnlyList<LutCatalogEntry> PanelCatalog() =>
        (IReadOnlyList<LutCatalogEntry>)typeof(VideoEnhancementControls)
            .GetProperty("LutCatalog", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    [Fact]
    public void Chips_ShowTheRecentLooksFirstElseOneRecommendationPerCategory()
    {
        // Saves the global setting and restores it in finally, because AppSettings.Instance is
        // shared with the other RecentLooks tests.
        var before = AppSettings.Instance.Get(LutQuickPickPolicy.RecentSettingKey, "");
        try
        {
            // No constructor runs, so RecentLutIds here must come from the setting cleared below.
            var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            var catalog = PanelCatalog();
            AppSettings.Instance.Set(LutQuickPickPolicy.RecentSettingKey, "");

            var recommended = LutQuickPickPolicy.BuildChips(vm.RecentLutIds, Array.Empty<string>(), catalog);
            Assert.All(recommended, chip => Assert.Equal(LutQuickPickKind.Recommended, chip.Kind));
            // With no recent looks there is exactly one recommended chip per ordered category.
            Assert.Equal(LutQuickPickPolicy.OrderedCategories(catalog).Count, recommended.Count);

            var record = typeof(MainViewModel).GetMethod("RecordRecentLut", BindingFlags.NonPublic | BindingFlags.Instance)!;
            // Two recordings; the later one must come first in the chips.
            record.Invoke(vm, new object[] { "game.color-pop" });
            record.Invoke(vm, new object[] { "live.skin-natural" });

            var chips = LutQuickPickPolicy.BuildChips(vm.RecentLutIds, Array.Empty<string>(), catalog);
            Assert.Equal(new[] { "live.skin-natural", "game.color-pop" }, chips.Select(c => c.Id));
            Assert.All(chips, chip => Assert.Equal(LutQuickPickKind.Recent, chip.Kind));
            // The first chip's colour comes from the catalog entry for live.skin-natural.
            Assert.Equal("#E28C64", chips[0].Hex);
        }
        finally
        {
            AppSettings.Instance.Set(LutQuickPickPolicy.RecentSettingKey, before ?? "");
        }
    }
}
