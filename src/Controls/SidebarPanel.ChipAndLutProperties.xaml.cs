/*
 * Exposes computed, read-only values for the sidebar's bindings, covering capture stats, recording
 * mode, output folders, filter and LUT cards, highlight-detection chips, device info and localized
 * labels. Each getter reads the view model on demand and falls back to a fixed default when it or
 * a nested value is null. Chip brushes compare a stored selection with the fixed value each chip
 * stands for, so exactly the matching chip gets the accent. Clicking a filter preset runs the view
 * model's command and then calls Bindings.Update(), which makes the bindings read these getters
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl
{
    // Capture stats
    public Visibility HasGameStats => (ViewModel?.GameTimer.SessionDuration.TotalSeconds > 0 || ViewModel?.GameTimer.CumulativePlayTime.TotalSeconds > 0)
        ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// With no view model the lifted comparison null &gt; 0 is false, so this and HasGameStats
    /// above collapse; HasGameStats is visible when either session or cumulative time is positive.
    /// </summary>
    public Visibility HasSessionTime => ViewModel?.GameTimer.SessionDuration.TotalSeconds > 0
            ? Visibility.Visible : Visibility.Collapsed;

    // Recording mode
    public int RecordingModeIndex
    {
        // SilentReplay maps to index 1, and any other mode or a missing view model maps to 0.
        get => ViewModel?.RecordingMode == RecordingMode.SilentReplay ? 1 : 0;
        // The empty setter lets a two-way binding compile but drops what the control writes, so
        // only the view model changes the shown value.
        set { /* read-only display */ }
    }
    public Visibility IsSilentReplayMode =>
        ViewModel?.RecordingMode == RecordingMode.SilentReplay
            ? Visibility.Visible : Visibility.Collapsed;

    // Output directories
    public string OutputRootDisplay => ViewModel?.Settings.RootDirectory ?? RecordingSettings.DefaultRoot;
    /// <summary>
    /// The folder paths show an em dash when unset, while the root path falls back to
    /// RecordingSettings.DefaultRoot instead.
    /// </summary>
    public string OutputDirDisplay => ViewModel?.Settings.OutputDirectory ?? "—";
    public string ScreenshotDirDisplay => ViewModel?.Settings.ScreenshotDirectory ?? "—";

    // Filters
    // Sync slider values from ActiveFilter
    public double BrightnessValue
    {
        // Reads 0 when there is no view model or no active filter.
        get => ViewModel?.ActiveFilter?.Brightness ?? 0;
        set { /* read-only display */ }
    }

    /// <summary>
    /// The three-section format signs the value: 0.3 gives "+0.30", -0.3 gives "-0.30", and 0 gives
    /// "0.00".
    /// </summary>
    public string BrightnessDisplayText => $"{BrightnessValue:+0.00;-0.00;0.00}";
    /// <summary>
    /// F2 fixes two decimals, so 1.5 shows as "1.50".
    /// </summary>
    public string ContrastDisplayText => $"{ContrastValue:F2}";
    public string SaturationDisplayText => $"{SaturationValue:F2}";

    /// <summary>
    /// Each read calls BuildLutCards again and returns a freshly built list; LutAllCards passes
    /// null in place of a category key.
    /// </summary>
    public IReadOnlyList<LutCardItem> LutGameCards => BuildLutCards("game");
    public IReadOnlyList<LutCardItem> LutLiveCards => BuildLutCards("live_commerce");
    public IReadOnlyList<LutCardItem> LutEcommerceCards => BuildLutCards("ecommerce");
    public IReadOnlyList<LutCardItem> LutCreativeCards => BuildLutCards("creative");
    public IReadOnlyList<LutCardItem> LutAllCards => BuildLutCards(null);
    public IReadOnlyList<LutCardItem> LutFavoriteCards
    {
        get
        {
            // Reads the favorite ids once, rather than once per card inside the filter.
            var favorites = FavoriteLutIds;
            // Favorites keep the order of the all-cards list, not the order of the ids, and the
            // collection expression copies them into a new list.
            return [.. LutAllCards.Where(card => favorites.Contains(card.Id))];
        }
    }
    public IReadOnlyList<LutCardItem> LutRecommendedCards => BuildLutCards("recommended");
    /// <summary>
    /// Labels are looked up through L10n.L on every read, so a later binding update picks up a
    /// changed language.
    /// </summary>
    public string LutBuiltinSectionLabel => L10n.L("lut/builtin_section");
    public string LutGameClearLabel => L10n.L("lut/look/game_clear");
    public string LutLowLightLabel => L10n.L("lut/look/low_light");
    public string LutLiveClearLabel => L10n.L("lut/look/live_clear");
    public string LutImportLabel => L10n.L("lut/import");
    public string LutNeutralLabel => L10n.L("lut/neutral");
    public string LutCompareLabel => L10n.L("lut/compare");
    public string LutApplyLabel => L10n.L("lut/apply");
    public string LutCancelLabel => L10n.L("lut/cancel");
    public string LutStrengthLabel => L10n.L("lut/strength");
    public string LutStrengthSoftLabel => L10n.L("lut/strength_soft");
    public string LutStrengthBalancedLabel => L10n.L("lut/strength_balanced");
    public string LutStrengthBoldLabel => L10n.L("lut/strength_bold");

    /// <summary>
    /// Without a view model, the name and status fall back to the localized custom and neutral
    /// texts.
    /// </summary>
    public string LutDisplayName => ViewModel?.LutDisplayName ?? L10n.L("lut/custom");
    public string LutStatus => ViewModel?.LutStatus ?? L10n.L("lut/status_neutral");
    public double LutStrengthValue
    {
        get => ViewModel?.LutStrength ?? 100;
        // Unlike the display-only setters, this one writes through to the view model, and it does
        // nothing when there is none.
        set { if (ViewModel is not null) ViewModel.LutStrength = value; }
    }
    /// <summary>
    /// These flags are false with no view model, which keeps the LUT actions unavailable.
    /// </summary>
    public bool CanApplyLutDraft => ViewModel?.CanApplyLutDraft ?? false;
    public bool CanCancelLutDraft => ViewModel?.CanCancelLutDraft ?? false;
    public bool CanEditLut => ViewModel?.CanEditLut ?? false;

    /// <summary>
    /// Only the chip whose index equals ActiveFilterIndex gets the accent; for example, index 2
    /// lights chip 2 and the rest stay subtle. With no view model, chip 0 counts as selected.
    /// </summary>
    private SolidColorBrush FilterChipBg(int index) =>
        (ViewModel?.ActiveFilterIndex ?? 0) == index ? _accentBrush : _subtleBgBrush;

    private SolidColorBrush FilterChipFg(int index) =>
        (ViewModel?.ActiveFilterIndex ?? 0) == index ? _whiteFgBrush : _defaultFgBrush;

    // Filter preset labels
    public string FilterChipLabel0 => FilterPreset.Presets[0].DisplayName;
    /// <summary>
    /// Presets must hold at least six entries, because each label indexes it directly.
    /// </summary>
    public string FilterChipLabel1 => FilterPreset.Presets[1].DisplayName;
    public string FilterChipLabel2 => FilterPreset.Presets[2].DisplayName;
    public string FilterChipLabel3 => FilterPreset.Presets[3].DisplayName;
    public string FilterChipLabel4 => FilterPreset.Presets[4].DisplayName;
    public string FilterChipLabel5 => FilterPreset.Presets[5].DisplayName;

    public SolidColorBrush FilterChipBackground0 => FilterChipBg(0);
    public SolidColorBrush FilterChipBackground1 => FilterChipBg(1);
    public SolidColorBrush FilterChipBackground2 => FilterChipBg(2);
    public SolidColorBrush FilterChipBackground3 => FilterChipBg(3);
    public SolidColorBrush FilterChipBackground4 => FilterChipBg(4);
    public SolidColorBrush FilterChipBackground5 => FilterChipBg(5);

    public SolidColorBrush FilterChipForeground0 => FilterChipFg(0);
    public SolidColorBrush FilterChipForeground1 => FilterChipFg(1);
    public SolidColorBrush FilterChipForeground2 => FilterChipFg(2);
    public SolidColorBrush FilterChipForeground3 => FilterChipFg(3);
    public SolidColorBrush FilterChipForeground4 => FilterChipFg(4);
    public SolidColorBrush FilterChipForeground5 => FilterChipFg(5);

    // Highlight detection
    public double AudioSensitivityValue
    {
        // Defaults to 0.5 when there is no view model; the float widens to double.
        get => ViewModel?.HighlightDetection.AudioSensitivity ?? 0.5f;
        set { /* read-only display */ }
    }
    public double VisualSensitivityValue
    {
        get => ViewModel?.HighlightDetection.VisualSensitivity ?? 0.5f;
        set { /* read-only display */ }
    }

    /// <summary>
    /// Defaults to 60 with no view model, so the 60 chip shows as selected. A stored value outside
    /// 30, 60, 120 and 300 leaves every chip unhighlighted.
    /// </summary>
    private SolidColorBrush CooldownChipBg(int seconds) =>
        (ViewModel?.HlCooldownSeconds ?? 60) == seconds ? _accentBrush : _subtleBgBrush;
    private SolidColorBrush CooldownChipFg(int seconds) =>
        (ViewModel?.HlCooldownSeconds ?? 60) == seconds ? _whiteFgBrush : _defaultFgBrush;

    public SolidColorBrush CooldownChipBackground30 => CooldownChipBg(30);
    public SolidColorBrush CooldownChipBackground60 => CooldownChipBg(60);
    public SolidColorBrush CooldownChipBackground120 => CooldownChipBg(120);
    public SolidColorBrush CooldownChipBackground300 => CooldownChipBg(300);
    public SolidColorBrush CooldownChipForeground30 => CooldownChipFg(30);
    public SolidColorBrush CooldownChipForeground60 => CooldownChipFg(60);
    public SolidColorBrush CooldownChipForeground120 => CooldownChipFg(120);
    public SolidColorBrush CooldownChipForeground300 => CooldownChipFg(300);

    /// <summary>
    /// Defaults to 0 with no view model, which highlights the 0 chip.
    /// </summary>
    private SolidColorBrush ExtendChipBg(int seconds) =>
        (ViewModel?.HlExtendSeconds ?? 0) == seconds ? _accentBrush : _subtleBgBrush;
    private SolidColorBrush ExtendChipFg(int seconds) =>
        (ViewModel?.HlExtendSeconds ?? 0) == seconds ? _whiteFgBrush : _defaultFgBrush;

    public SolidColorBrush ExtendChipBackground0 => ExtendChipBg(0);
    public SolidColorBrush ExtendChipBackground3 => ExtendChipBg(3);
    public SolidColorBrush ExtendChipBackground5 => ExtendChipBg(5);
    public SolidColorBrush ExtendChipBackground8 => ExtendChipBg(8);
    public SolidColorBrush ExtendChipBackground10 => ExtendChipBg(10);
    public SolidColorBrush ExtendChipForeground0 => ExtendChipFg(0);
    public SolidColorBrush ExtendChipForeground3 => ExtendChipFg(3);
    public SolidColorBrush ExtendChipForeground5 => ExtendChipFg(5);
    public SolidColorBrush ExtendChipForeground8 => ExtendChipFg(8);
    public SolidColorBrush ExtendChipForeground10 => ExtendChipFg(10);

    /// <summary>
    /// Defaults to 20 with no view model; for example, a stored 30 lights only the 30 chip.
    /// </summary>
    private SolidColorBrush HourlyLimitChipBg(int count) =>
        (ViewModel?.HlHourlyLimitCount ?? 20) == count ? _accentBrush : _subtleBgBrush;
    private SolidColorBrush HourlyLimitChipFg(int count) =>
        (ViewModel?.HlHourlyLimitCount ?? 20) == count ? _whiteFgBrush : _defaultFgBrush;

    public SolidColorBrush HourlyLimitChipBackground5 => HourlyLimitChipBg(5);
    public SolidColorBrush HourlyLimitChipBackground10 => HourlyLimitChipBg(10);
    public SolidColorBrush HourlyLimitChipBackground20 => HourlyLimitChipBg(20);
    public SolidColorBrush HourlyLimitChipBackground30 => HourlyLimitChipBg(30);
    public SolidColorBrush HourlyLimitChipBackground50 => HourlyLimitChipBg(50);
    public SolidColorBrush HourlyLimitChipForeground5 => HourlyLimitChipFg(5);
    public SolidColorBrush HourlyLimitChipForeground10 => HourlyLimitChipFg(10);
    public SolidColorBrush HourlyLimitChipForeground20 => HourlyLimitChipFg(20);
    public SolidColorBrush HourlyLimitChipForeground30 => HourlyLimitChipFg(30);
    public SolidColorBrush HourlyLimitChipForeground50 => HourlyLimitChipFg(50);

    // Device info
    public string ManufacturerText => ViewModel?.UsbDeviceDetails?.VendorName ?? "";
    /// <summary>
    /// A null vendor name or null device details becomes "", so the row collapses.
    /// </summary>
    public Visibility HasManufacturer => string.IsNullOrEmpty(ManufacturerText)
            ? Visibility.Collapsed : Visibility.Visible;

    public string SupportedFormatsHeader
    {
        get
        {
            // Any null link in the chain gives a count of 0, which is still passed into the
            // localized text.
            var count = ViewModel?.SelectedVideoDevice?.SupportedFormats?.Count ?? 0;
            return L10n.L("sidebar/supported_formats_count", count);
        }
    }

    // Filter preset handler
    private void OnFilterPresetClick(object sender, RoutedEventArgs e)
    {
        // Only a Button whose Tag is a numeric string acts, so Tag "3" selects preset 3; other
        // senders or tags do nothing.
        if (sender is Button btn && btn.Tag is string tag && int.TryParse(tag, out int idx))
        {
            ViewModel?.SelectFilterCommand.Execute(idx);
            // The getters here compute on demand, so re-running the compiled bindings is what
            // repaints the chips and sliders for the new filter.
            Bindings.Update();
        }
    }
}
