/*
 * Builds and caches the sidebar's LUT card lists, and exposes display-ready properties for the
 * sensitivity labels, slice-preset chips, video-format summary and user-data section.
 * BuildLutCards builds the full "all" list once from BuiltinLooks and stores it in _lutCardGroups.
 * It derives the "recommended" and per-category lists from that list and caches each under its
 * key, so later calls reuse the same LutCardItem instances. Most properties read ViewModel with
 * null fallbacks and localize text through L10n. A slice-preset click writes HlAnalysisPreset and
 * then calls Bindings.Update so the chip brushes are read again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using FilterPreset = SelvoNor.Models.FilterPreset;

namespace SelvoNor.Controls;

/// <summary>
/// 侧边栏控件：Controls 区域，包含设备选择、设备控制、功能按钮、信息区。
/// </summary>
public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// 按分类生成 LUT 卡片，复用已构建的 LutCardItem。
    /// </summary>
    private IReadOnlyList<LutCardItem> BuildLutCards(string? category)
    {
        // A null category maps to the key "all", so a request for everything and the full list
        // share one cache entry.
        var key = category ?? "all";
        if (_lutCardGroups.TryGetValue(key, out var cached))
            return cached;

        // The full list is built only when "all" is not yet cached, so its order, badges and
        // selection reflect view-model state at the time of that first build.
        bool hasAll = _lutCardGroups.TryGetValue("all", out var all);
        if (!hasAll)
        {
            // Ranks are 0 for the pinned workshop look, 1 for usable looks and 2 for the rest;
            // OrderBy is stable, so looks keep their original order within a rank. A non-empty
            // access badge is shown as is, otherwise an available or member-required label. Dots
            // in localization keys become slashes, e.g. "a.b" becomes "a/b".
            all = LutContractGenerated.BuiltinLooks
                .OrderBy(look => look.Id == _workshopPinnedId
                    ? 0
                    : ViewModel?.CanUseBuiltinLook(look.Id) == true
                        ? 1
                        : 2)
                .Select(look => new LutCardItem(
                    look.Id,
                    L10n.L(look.DisplayNameKey.Replace('.', '/')),
                    L10n.L(look.GoalKey.Replace('.', '/')),
                    string.IsNullOrEmpty(ViewModel?.BuiltinLookAccessBadge(look.Id))
                        ? ViewModel?.CanUseBuiltinLook(look.Id) == true
                            ? L10n.L("windows/tiers/available")
                            : L10n.L("windows/tiers/member_required")
                        : ViewModel!.BuiltinLookAccessBadge(look.Id)!,
                    ViewModel?.CanUseBuiltinLook(look.Id) == true
                        ? JDThemeBrushes.Success
                        : _accentBrush,
                    look.PreviewFileName,
                    LutCardItem.PreviewBrushFor(look.PreviewHexes),
                    _transparentBrush,
                    new Thickness(0)))
                .ToArray();
            _lutCardGroups["all"] = all;
            // Selection is set once at build time, marking the card whose Id equals
            // SelectedBuiltinLutId.
            foreach (var card in all)
                card.SetSelected(card.Id == ViewModel?.SelectedBuiltinLutId, _accentBrush, _transparentBrush);
        }

        if (category is null)
            return all!; // 所有（传入 null = 全部）

        IReadOnlyList<LutCardItem> result;
        // Because "all" is already ranked, the first 8 cards favour the pinned and usable looks;
        // with fewer than 8 looks, every card is returned.
        if (category == "recommended")
        {
            // 推荐 = 完整列表的前 8 张。
            result = all!.Take(8).ToArray();
        }
        else
        {
            // 分类 = 构建缓存列表中 Category 匹配的卡片。
            result = all!.Where(card => LutContractGenerated.BuiltinLooks.Any(look =>
                look.Id == card.Id && look.Category == category)).ToArray();
        }

        // Category lists hold the same card objects as "all", so a selection change on a card
        // shows in every list that contains it. An unknown category caches an empty array.
        _lutCardGroups[key] = result;
        return result;
    }
    /// <summary>
    /// With no view model this shows 100%; F0 prints no decimal places.
    /// </summary>
    public string LutStrengthText => $"{(ViewModel?.LutStrength ?? 100):F0}%";

    public string AudioSensitivityLabel
    {
        get
        {
            var v = AudioSensitivityValue;
            // Bands are below 0.33 for low, below 0.67 for mid, and high otherwise; e.g. 0.33
            // gives mid and 0.67 gives high.
            return v switch
            {
                < 0.33 => L10n.L("settings/sensitivity_low"),
                < 0.67 => L10n.L("settings/sensitivity_mid"),
                _ => L10n.L("settings/sensitivity_high")
            };
        }
    }

    public string VisualSensitivityLabel
    {
        get
        {
            var v = VisualSensitivityValue;
            // Uses the same bands as the audio label.
            return v switch
            {
                < 0.33 => L10n.L("settings/sensitivity_low"),
                < 0.67 => L10n.L("settings/sensitivity_mid"),
                _ => L10n.L("settings/sensitivity_high")
            };
        }
    }

    /// <summary>
    /// Collapsed when there is no view model or when the flag is false.
    /// </summary>
    public Visibility V21HighlightSettingsVisibility =>
        (ViewModel?.IsV21HighlightPipelineEnabled ?? false) ? Visibility.Visible : Visibility.Collapsed;

    // ===== 自动切片段（本地化标签）=====
    public string AutoSliceLabel => L10n.L("highlight/settings/auto_slice");
    public string AutoSliceDescLabel => L10n.L("highlight/settings/auto_slice_desc");
    public string SlicePresetLabel => L10n.L("highlight/settings/preset_label");
    public string SlicePresetFewLabel => L10n.L("highlight/settings/preset/few");
    public string SlicePresetBalancedLabel => L10n.L("highlight/settings/preset/balanced");
    public string SlicePresetManyLabel => L10n.L("highlight/settings/preset/many");

    /// <summary>
    /// A null preset counts as "balanced", so the balanced chip is highlighted by default.
    /// </summary>
    private SolidColorBrush SlicePresetChipBg(string preset) =>
        (ViewModel?.HlAnalysisPreset ?? "balanced") == preset ? _accentBrush : _subtleBgBrush;
    private SolidColorBrush SlicePresetChipFg(string preset) =>
        (ViewModel?.HlAnalysisPreset ?? "balanced") == preset ? _whiteFgBrush : _defaultFgBrush;

    public SolidColorBrush SlicePresetChipBackgroundFew => SlicePresetChipBg("few");
    public SolidColorBrush SlicePresetChipBackgroundBalanced => SlicePresetChipBg("balanced");
    public SolidColorBrush SlicePresetChipBackgroundMany => SlicePresetChipBg("many");
    public SolidColorBrush SlicePresetChipForegroundFew => SlicePresetChipFg("few");
    public SolidColorBrush SlicePresetChipForegroundBalanced => SlicePresetChipFg("balanced");
    public SolidColorBrush SlicePresetChipForegroundMany => SlicePresetChipFg("many");

    private void OnSlicePresetButtonClick(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the preset string. Bindings.Update re-reads the compiled
        // bindings so the computed chip brushes follow the new preset.
        if (sender is Button btn && btn.Tag is string preset && ViewModel != null)
        {
            ViewModel.HlAnalysisPreset = preset;
            Bindings.Update();
        }
    }

    public string FormatSummaryText
    {
        get
        {
            var formats = ViewModel?.SelectedVideoDevice?.SupportedFormats;
            if (formats == null || formats.Count == 0)
                return L10n.L("sidebar/no_format_info");

            // Resolutions are deduplicated and sorted by pixel area, largest first; e.g. 1920x1080
            // and 1280x720 produce text that starts "1280x720 ~ 1920x1080".
            var resolutions = formats.Select(f => (f.Width, f.Height)).Distinct()
                .OrderByDescending(r => r.Width * r.Height).ToList();
            var maxRes = resolutions.Last();
            var minRes = resolutions.First();

            // Minimum and maximum rates are pooled and zeros are dropped; e.g. ranges 15-30 and
            // 30-60 give "15-60". With no rates left, the text is an em dash.
            var fps = formats.SelectMany(f => new[] { f.MinFrameRate, f.MaxFrameRate })
                .Where(f => f > 0).Distinct().OrderBy(f => f).ToList();
            var fpsRange = fps.Count > 0 ? $"{fps.First():F0}-{fps.Last():F0}" : "—";

            // Formats are joined with slashes, e.g. "NV12/MJPG", and appended in parentheses only
            // when at least one exists.
            var pixFormats = formats.Select(f => f.PixelFormat).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
            var pixText = pixFormats.Count > 0 ? string.Join("/", pixFormats) : "";

            var text = $"{maxRes.Width}x{maxRes.Height} ~ {minRes.Width}x{minRes.Height}  {fpsRange}fps";
            if (!string.IsNullOrEmpty(pixText)) text += $"  ({pixText})";
            return text;
        }
    }

    private void OnImportLutClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ImportLutCommand.Execute(null);
    }

    /// <summary>
    /// Account-scoped data builds a new ordinal set from the account favourites on every read;
    /// otherwise the device favourites are used.
    /// </summary>
    private HashSet<string> FavoriteLutIds =>
        ViewModel?.UserDataState.AccountScoped == true
            ? new HashSet<string>(ViewModel.UserDataState.Favorites, StringComparer.Ordinal)
            : DeviceFavoriteLutIds;

    public Visibility UserDataVisibility =>
        ViewModel?.UserDataState.AccountScoped == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// With no view model, the comparison against null is false and the result is Collapsed.
    /// </summary>
    public Visibility UserDataConflictVisibility =>
        ViewModel?.UserDataState.Conflicts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    public string UserDataRetryLabel => L10n.L("user_data/retry");
    public string UserDataImportLabel => L10n.L("user_data/import");
    public string UserDataReviewLabel => L10n.L("user_data/review");
}
