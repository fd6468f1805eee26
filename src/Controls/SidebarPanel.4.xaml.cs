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
        // A null category is cached under "all". Every category list is built once and then
        // reused, so later access or pin changes do not reorder cards until _lutCardGroups is
        // cleared.
        var key = category ?? "all";
        if (_lutCardGroups.TryGetValue(key, out var cached))
            return cached;

        bool hasAll = _lutCardGroups.TryGetValue("all", out var all);
        if (!hasAll)
        {
            // The pinned look ranks 0, usable looks rank 1 and the rest rank 2. OrderBy is stable,
            // so looks with the same rank keep their BuiltinLooks order.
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
            // The full list is cached before selection is marked. Selection is set only here, at
            // build time, and every category list shares these same card instances.
            _lutCardGroups["all"] = all;
            foreach (var card in all)
                card.SetSelected(card.Id == ViewModel?.SelectedBuiltinLutId, _accentBrush, _transparentBrush);
        }

        // A null category returns the full ordered list without caching a second copy.
        if (category is null)
            return all!; // 所有（传入 null = 全部）

        IReadOnlyList<LutCardItem> result;
        // "recommended" takes the first 8 cards after ranking, so the pinned and usable looks come
        // first. With fewer than 8 looks it returns them all.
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

        _lutCardGroups[key] = result;
        return result;
    }

    // ===== LUT XAML 绑定（UI 文案）=====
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

    // LUT 状态（转发 VM 属性）
    public string LutDisplayName => ViewModel?.LutDisplayName ?? L10n.L("lut/custom");
    public string LutStatus => ViewModel?.LutStatus ?? L10n.L("lut/status_neutral");
    /// <summary>
    /// F0 rounds to a whole percent, so 72.6 shows "73%". With no view model it shows "100%".
    /// </summary>
    public string LutStrengthText => $"{(ViewModel?.LutStrength ?? 100):F0}%";
    public double LutStrengthValue { get => ViewModel?.LutStrength ?? 100; set { if (ViewModel != null) ViewModel.LutStrength = value; } }
    public bool IsLutEnabled { get => ViewModel?.IsLutEnabled ?? false; set => ViewModel?.SetLutEnabled(value); }
    public bool CanApplyLutDraft => ViewModel?.CanApplyLutDraft ?? false;
    public bool CanCancelLutDraft => ViewModel?.CanCancelLutDraft ?? false;
    public bool CanEditLut => ViewModel?.CanEditLut ?? false;

    // ===== 滤镜标签 brush =====
    private static SolidColorBrush _accentBrush => JDThemeBrushes.Accent;
    private static SolidColorBrush _subtleBgBrush => JDThemeBrushes.SurfaceSubtle;
    private static SolidColorBrush _whiteFgBrush => JDThemeBrushes.OnAccent;
    private static SolidColorBrush _defaultFgBrush => JDThemeBrushes.TextPrimary;

    // 按钮标签底色
    private SolidColorBrush FilterChipBg(int index) =>
        (ViewModel?.ActiveFilterIndex ?? 0) == index ? _accentBrush : _subtleBgBrush;

    private SolidColorBrush FilterChipFg(int index) =>
        (ViewModel?.ActiveFilterIndex ?? 0) == index ? _whiteFgBrush : _defaultFgBrush;

    // 标签文字（从滤镜列表本地化）
    public string FilterChipLabel0 => FilterPreset.Presets[0].DisplayName;
    public string FilterChipLabel1 => FilterPreset.Presets[1].DisplayName;
    public string FilterChipLabel2 => FilterPreset.Presets[2].DisplayName;
    public string FilterChipLabel3 => FilterPreset.Presets[3].DisplayName;
    public string FilterChipLabel4 => FilterPreset.Presets[4].DisplayName;
    public string FilterChipLabel5 => FilterPreset.Presets[5].DisplayName;

    // 标签底色
    public SolidColorBrush FilterChipBackground0 => FilterChipBg(0);
    public SolidColorBrush FilterChipBackground1 => FilterChipBg(1);
    public SolidColorBrush FilterChipBackground2 => FilterChipBg(2);
    public SolidColorBrush FilterChipBackground3 => FilterChipBg(3);
    public SolidColorBrush FilterChipBackground4 => FilterChipBg(4);
    public SolidColorBrush FilterChipBackground5 => FilterChipBg(5);

    // 标签文字色
    public SolidColorBrush FilterChipForeground0 => FilterChipFg(0);
    public SolidColorBrush FilterChipForeground1 => FilterChipFg(1);
    public SolidColorBrush FilterChipForeground2 => FilterChipFg(2);
    public SolidColorBrush FilterChipForeground3 => FilterChipFg(3);
    public SolidColorBrush FilterChipForeground4 => FilterChipFg(4);
    public SolidColorBrush FilterChipForeground5 => FilterChipFg(5);

    // ===== 灵敏度 =====
    public double AudioSensitivityValue
    {
        // The float default 0.5f widens to the double 0.5.
        get => ViewModel?.HighlightDetection.AudioSensitivity ?? 0.5f;
        set { }
    }

    public double VisualSensitivityValue
    {
        get => ViewModel?.HighlightDetection.VisualSensitivity ?? 0.5f;
        set { }
    }

    public string AudioSensitivityLabel
    {
        get
        {
            var v = AudioSensitivityValue;
            // The lower bounds are inclusive for the next band: 0.33 is "mid" and 0.67 is "high".
            // The 0.5 default reads as "mid".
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
            return v switch
            {
                < 0.33 => L10n.L("settings/sensitivity_low"),
                < 0.67 => L10n.L("settings/sensitivity_mid"),
                _ => L10n.L("settings/sensitivity_high")
            };
        }
    }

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
    /// Each fallback (balanced, 60 s, 0 s, 20 per hour) highlights a chip even when there is no
    /// view model.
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
        if (sender is Button btn && btn.Tag is string preset && ViewModel != null)
        {
            ViewModel.HlAnalysisPreset = preset;
            // The chip brushes are computed properties, so the compiled bindings are refreshed in
            // full to repaint the chips after the preset changes.
            Bindings.Update();
        }
    }

    // ===== 切片冷却芯片 =====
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

    // 片段延长芯片（0=不延长）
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

    // 每小时切片数量芯片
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

    // ===== 设备厂商 =====
    public string ManufacturerText => ViewModel?.UsbDeviceDetails?.VendorName ?? "";
    public Visibility HasManufacturer => string.IsNullOrEmpty(ManufacturerText) ? Visibility.Collapsed : Visibility.Visible;

    // ===== 支持的格式 =====
    public string SupportedFormatsHeader =>
        L10n.L("sidebar/supported_formats_count", ViewModel?.SelectedVideoDevice?.SupportedFormats?.Count ?? 0);

    public string FormatSummaryText
    {
        get
        {
            var formats = ViewModel?.SelectedVideoDevice?.SupportedFormats;
            if (formats == null || formats.Count == 0)
                return L10n.L("sidebar/no_format_info");

            // Distinct size pairs are ordered by pixel count, largest first. For example,
            // 1920x1080 (2,073,600 pixels) comes before 1280x720 (921,600 pixels). The list is
            // non-empty here because empty formats returned earlier.
            var resolutions = formats.Select(f => (f.Width, f.Height)).Distinct()
                .OrderByDescending(r => r.Width * r.Height).ToList();
            var maxRes = resolutions.Last();
            var minRes = resolutions.First();

            // Min and max rates from every format are pooled, and non-positive rates are dropped.
            // If none remain, the range shows "—".
            var fps = formats.SelectMany(f => new[] { f.MinFrameRate, f.MaxFrameRate })
                .Where(f => f > 0).Distinct().OrderBy(f => f).ToList();
            var fpsRange = fps.Count > 0 ? $"{fps.First():F0}-{fps.Last():F0}" : "—";

            // Null or empty pixel format names are skipped. When none remain, the parenthesised
            // part is left off.
            var pixFormats = formats.Select(f => f.PixelFormat).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
            var pixText = pixFormats.Count > 0 ? string.Join("/", pixFormats) : "";

            // The result looks like "1920x1080 ~ 640x480  5-60fps  (NV12/MJPG)", with two spaces
            // between the parts.
            var text = $"{maxRes.Width}x{maxRes.Height} ~ {minRes.Width}x{minRes.Height}  {fpsRange}fps";
            if (!string.IsNullOrEmpty(pixText)) text += $"  ({pixText})";
            return text;
        }
    }

    private void OnFilterPresetClick(object sender, RoutedEventArgs e)
    {
        // Only a button whose Tag is a string that parses as an int triggers selection. Other
        // senders are ignored.
        if (sender is Button { Tag: string tag } && int.TryParse(tag, out var index))
        {
            ViewModel?.SelectFilterCommand.Execute(index);
            // The chip background and foreground getters depend on ActiveFilterIndex, so the
            // bindings are refreshed after selecting.
            Bindings.Update();
        }
    }

    private void OnImportLutClick(object sender, RoutedEventArgs e)
    {
        ViewModel?.ImportLutCommand.Execute(null);
    }

    /// <summary>
    /// The setting is a comma-separated list. Entries are trimmed and empty ones dropped, so "a,
    /// ,b" gives {a, b}. The comparison is ordinal and therefore case-sensitive. A new set is read
    /// from settings on every access.
    /// </summary>
    private HashSet<string> DeviceFavoriteLutIds =>
        new((AppSettings.Instance.Get("LutFavoriteIds", "") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
            StringComparer.Ordinal);

    /// <summary>
    /// Account-scoped state uses the account's favourites. Otherwise the device-local list applies.
    /// </summary>
    private HashSet<string> FavoriteLutIds =>
        ViewModel?.UserDataState.AccountScoped == true
            ? new HashSet<string>(ViewModel.UserDataState.Favorites, StringComparer.Ordinal)
            : DeviceFavoriteLutIds;

    public Visibility UserDataVisibility =>
        ViewModel?.UserDataState.AccountScoped == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// With no view model the comparison is null &gt; 0, which is false, so the panel stays
    /// collapsed.
    /// </summary>
    public Visibility UserDataConflictVisibility =>
        ViewModel?.UserDataState.Conflicts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    public string UserDataRetryLabel => L10n.L("user_data/retry");
    public string UserDataImportLabel => L10n.L("user_data/import");
    public string UserDataReviewLabel => L10n.L("user_data/review");

    /// <summary>
    /// Retry is allowed only when nothing is in progress and there are no open conflicts. A null
    /// view model fails the pattern and returns false.
    /// </summary>
    public bool UserDataRetryEnabled =>
        ViewModel?.UserDataState is { Busy: false, Conflicts.Count: 0 };

    /// <summary>
    /// Import requires a finished first pull, a still-pending import choice, no conflicts, and at
    /// least one device-local favourite to bring across.
    /// </summary>
    public bool UserDataImportEnabled =>
        ViewModel?.UserDataState is { Busy: false, InitialPullComplete: true, ImportChoice: "pending", Conflicts.Count: 0 }
        && DeviceFavoriteLutIds.Count > 0;
}
