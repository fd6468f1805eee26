using System;
using Microsoft.UI.Xaml.Controls.Primitives;
using SelvoNor.CoreLogic;
using SelvoNor.Models;

namespace SelvoNor.Controls;

// Members of SidebarPanel that its pieces call and no piece holds.
public sealed partial class SidebarPanel
{
    // EnsureHwEncodersProbed probes once per process: -1 until then, afterwards bit 1 HEVC, bit 2 AV1.
    private static int s_probedHwEncoders = -1;
    private static string? s_probedGpuVendor;

    // The LUT strength slider of the sidebar writes the strength through LutStrengthValue.
    private void OnLutStrengthChanged(object sender, RangeBaseValueChangedEventArgs e)
        => LutStrengthValue = e.NewValue;

    // Called when a view model is set: the LUT cards carry the membership locks, so they are
    // rebuilt as on a membership change.
    private void InitProOverlays()
    {
        _lutCardGroups.Clear();
        RefreshWorkshopCards(resetItems: true);
    }

    // A user-data choice dialog opened for an earlier context is closed once the context changes.
    private void RefreshUserDataDialog()
    {
        if (!ReferenceEquals(_userDataDialogContext, ViewModel?.UserDataState.Context))
            _userDataDialog?.Hide();
    }

    // The reset values of the slider assists: the selected beauty preset's recipe on the
    // view model's scales, and the standard filter's brightness, contrast and saturation.
    private PortraitBeautyRecipeV2? SelectedBeautyPresetRecipe =>
        PortraitBeautyPresetsV2.Find(ViewModel?.SelectedBeautyPresetId)?.Recipe;

    private double GetBeautyStrengthDefault() => (SelectedBeautyPresetRecipe?.Smoothing ?? 0f) / 0.006;
    private double GetBeautyLiftDefault() => (SelectedBeautyPresetRecipe?.Lift ?? 0f) * 100;
    private double GetBeautyWarmthDefault() => (SelectedBeautyPresetRecipe?.Warmth ?? 0f) * 100;
    private double GetBeautyContrastDefault() => (SelectedBeautyPresetRecipe?.Contrast ?? 0f) * 100;
    private double GetBeautyRosinessDefault() => (SelectedBeautyPresetRecipe?.Rosiness ?? 0f) * 100;
    private double GetBrightnessDefault() => FilterPreset.Presets[0].Brightness;
    private double GetContrastDefault() => FilterPreset.Presets[0].Contrast;
    private double GetSaturationDefault() => FilterPreset.Presets[0].Saturation;
}

/// <summary>Opens a legal link (privacy, terms) that the sidebar's buttons carry.</summary>
internal static class LegalLinkLocalizer
{
    public static async System.Threading.Tasks.Task HandleClickedAsync(Uri? uri)
    {
        if (uri is null)
            return;
        await Windows.System.Launcher.LaunchUriAsync(uri);
    }
}
