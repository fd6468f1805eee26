using Microsoft.UI.Xaml.Controls;
using System.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Studio;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private static int _probedHwEncoders = -1;
    private static string _probedGpuVendor = string.Empty;
    private static readonly Microsoft.UI.Xaml.Media.SolidColorBrush _transparentBrush = new(Microsoft.UI.Colors.Transparent);

    // ── Beauty recipe v2 helpers ───────────────────────────────────────────────
    private SelvoNor.CoreLogic.PortraitBeautyRecipeV2 CurrentRecipeV2()
        => (SelvoNor.CoreLogic.PortraitBeautyPresetsV2.Find(ViewModel?.SelectedBeautyPresetId)
           ?? SelvoNor.CoreLogic.PortraitBeautyPresetsV2.Natural).Recipe;

    /// <summary>
    /// Slider values come from the selected preset, or Natural when the id is null or unknown.
    /// Smoothing is divided by 0.006, so 0.3 shows as 50. The other four are scaled by 100, so
    /// 0.25 shows as 25.
    /// </summary>
    private double V2SkinSmoothingUi() => CurrentRecipeV2().Smoothing / 0.006;
    private double V2EyeOpenUi() => CurrentRecipeV2().Lift * 100f;
    private double V2WarmthUi() => CurrentRecipeV2().Warmth * 100f;
    private double V2ContrastUi() => CurrentRecipeV2().Contrast * 100f;
    private double V2VibranceUi() => CurrentRecipeV2().Rosiness * 100f;

    private void ReloadLutCardGroups()
    {
        // Cleared first so the forced refresh rebuilds every group from empty. Bindings update
        // last so they read the rebuilt cards.
        _lutCardGroups.Clear();
        RefreshWorkshopCards(true);
        SafeUpdateBindings();
    }
}
