using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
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

public sealed partial class SidebarPanel
{
    // The LUT workshop's status line (the look loaded, the LUT status); created with the workshop's
    // chrome and read by its layout.
    private TextBlock LutDialogHint => _lutDialogHint ??= new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11, Opacity = .74 };

    // The workshop's first cell: the look's name over its before/after comparison and the status
    // line. UpdateLutDialogComparison fills the name and the images for the chosen look and scene.
    private void ApplyLutDialogChrome(Grid root, string lookId)
    {
        var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(candidate => candidate.Id == lookId);
        if (look is null) return;
        _lutDialogName = new TextBlock { FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        var chrome = new StackPanel { Spacing = 10, Padding = new Thickness(14) };
        chrome.Children.Add(_lutDialogName);
        if (CreateLutComparison(look) is { } comparison) chrome.Children.Add(comparison);
        chrome.Children.Add(LutDialogHint);
        // The workshop's look cards (RefreshWorkshopCards fills and marks them): the favourites
        // when the workshop was opened from "browse favourites", all looks otherwise.
        _lutDialogCategory = _openFavoriteLuts ? "favorites" : "all";
        _lutDialogGrid = new GridView
        {
            DisplayMemberPath = nameof(LutCardItem.Name),
            IsItemClickEnabled = true,
            SelectionMode = ListViewSelectionMode.None,
        };
        _lutDialogGrid.ItemClick += (_, e) =>
        {
            if (e.ClickedItem is LutCardItem card) OnBuiltinLutClick(new Button { Tag = card.Id }, e);
        };
        RefreshWorkshopCards(resetItems: true);
        chrome.Children.Add(_lutDialogGrid);
        root.Children.Add(chrome);
    }
}

/// <summary>The scenes the LUT workshop previews a look in.</summary>
internal static class LutApplicationScene
{
    // The sidebar's default scene (_lutDialogSceneId) and the scene every built-in look's preview
    // is named for (LutContractGenerated: "..__streamer.jpg"); no file names another scene.
    public static IReadOnlyList<string> All { get; } = ["openworld", "streamer"];
}

public sealed partial class SidebarPanel
{
    // While the Link hub is open, the phone source's state changes are shown in it.
    private static void PublishLiveState(Views.PririliaLinkHubDialog hub, Services.AndroidPhoneSourceService phoneService)
    {
        var status = phoneService.CurrentStatus;
        var state = L10n.L(status.State == Services.AndroidPhoneSourceState.Streaming
            ? "windows/link_hub/state/active"
            : "windows/link_hub/state/connecting");
        hub.PublishLiveState(string.IsNullOrEmpty(status.DeviceLabel) ? state : $"{status.DeviceLabel} · {state}");
    }
}

internal static class PririliaLinkHubRowStatus
{
    /// <summary>
    /// An ADB row still describes the phone source while the source runs over USB/ADB and streams
    /// exactly when the row is active.
    /// </summary>
    internal static bool MatchesAdbStatus(this Views.PririliaLinkHubRow row, Services.AndroidPhoneSourceStatus status) =>
        row.AdbTarget is not null &&
        status.Transport is Services.AndroidPhoneSourceTransport.Usb or Services.AndroidPhoneSourceTransport.Adb &&
        (status.State == Services.AndroidPhoneSourceState.Streaming) == (row.Entry.State == PririliaLinkDeviceDirectoryState.Active);
}
