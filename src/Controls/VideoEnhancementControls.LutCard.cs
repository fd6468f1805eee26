/*
 * Keeps the look (LUT) card in step with MainViewModel. RefreshLutCard first updates the header
 * (toggle, summary, paused note, beauty row), then the expanded body, strength slider and current
 * name. The chip list is rebuilt only on request or while it is still empty. Every write to an
 * input control happens with _lutSyncing raised, so code checking that flag can skip changes made
 * by code. Chip buttons carry the look id in Tag and send clicks to OnLutPickClick.
 */
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Linq;
using Windows.Storage;
using Windows.Storage.Pickers;
using SelvoNor.Lut;
using Windows.UI;

namespace SelvoNor.Controls;

/// <summary>
/// 画面プレビューのみにかかる「見た目」（LUT）カード。
/// - ヘッダ: 名前・on/off トグル・概要。
/// - 本体: クイックピック（最近・お気に入り、無ければおすすめ）・強さスライダー。
/// ロジックは VM 側（SelectedBuiltinLutId / LutStrength 等）が持ち、
/// ここはイベント転送と見た目だけを担う。
/// </summary>
public sealed partial class VideoEnhancementControls
{
    private MainViewModel? _lutVm;
    private bool _lutSyncing;
    /// <summary>
    /// When set to HdrStyle, an active LUT shows the "enhancement paused" note; see
    /// RefreshLutHeader.
    /// </summary>
    private EnhancementYieldCause _yieldCause = EnhancementYieldCause.None;

    // ───────────── ヘッダ ─────────────

    private void RefreshLutHeader()
    {
        var vm = DataContext as MainViewModel;
        // The LUT counts as on only when it is enabled and has a draft. A missing view model
        // counts as off.
        bool on = vm is { IsLutEnabled: true, HasLutDraft: true };
        string summary = on
            ? L10n.L(
                "enh_panel/lut/summary",
                vm!.LutDisplayName,
                LutQuickPickPolicy.StrengthPercent(vm.LutStrength))
            : L10n.L("enh_panel/style/unused");
        _lutSyncing = true;
        try
        {
            // IsOn is assigned only when it differs, and under _lutSyncing, so refreshing the
            // header does not look like a user toggle.
            if (LutToggle.IsOn != on) LutToggle.IsOn = on;
            LutToggle.IsEnabled = vm?.CanEditLut ?? false;
        }
        finally
        {
            _lutSyncing = false;
        }
        if (LutSummaryText.Text != summary) LutSummaryText.Text = summary;
        // Screen readers hear the title and the current summary together, and the name is
        // rewritten on every header refresh.
        AutomationProperties.SetName(LutCard, LutTitleText.Text + ", " + summary);

        bool enhancementOn = PreviewVideoEnhancement.CurrentUserState.GlobalEnabled;
        // The paused note shows only when the LUT is on, global enhancement is on, and the yield
        // cause is HdrStyle.
        bool pausedLut = on && enhancementOn && _yieldCause == EnhancementYieldCause.HdrStyle;
        LutPausedText.Visibility = pausedLut ? Visibility.Visible : Visibility.Collapsed;
        RefreshBeautyRow(vm);
    }

    // ───────────── 本体: クイックピック・強さ ─────────────

    private void RefreshLutCard(bool rebuildLists)
    {
        var vm = DataContext as MainViewModel;
        RefreshLutHeader();
        // The body and chevron follow the card's stored expansion, so a refresh keeps what the
        // user chose; without a view model the body is collapsed.
        bool expanded = vm is not null && s_lutExpanded;
        LutBody.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
        LutChevron.Glyph = expanded ? "\uE70D" : "\uE76C";
        if (vm is null) return;
        bool on = vm.IsLutEnabled && vm.HasLutDraft;
        LutCurrentNameText.Text = on
            ? vm.LutDisplayName
            : L10n.L("enh_panel/lut/none");
        LutTurnOffButton.Visibility = on ? Visibility.Visible : Visibility.Collapsed;

        _lutSyncing = true;
        try
        {
            LutStrengthSlider.IsEnabled = on && vm.CanEditLut;
            // The slider is kept within 0 to 100. Example: a strength of 130 shows the slider at
            // 100.
            LutStrengthSlider.Value = Math.Clamp(vm.LutStrength, 0, 100);
        }
        finally
        {
            _lutSyncing = false;
        }
        // The text uses the unclamped strength through StrengthPercent, and invariant culture
        // keeps the digits the same in every locale.
        LutStrengthValueText.Text = LutQuickPickPolicy.StrengthPercent(vm.LutStrength)
            .ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";

        // Skips the rebuild unless one was asked for, but the first refresh always builds, because
        // the panel starts empty.
        if (!rebuildLists && LutChipsPanel.Children.Count > 0) return;
        RebuildLutChips(vm);
        RebuildLutList(vm);
    }

    private void RebuildLutChips(MainViewModel vm)
    {
        var chips = LutQuickPickPolicy.BuildChips(
            vm.RecentLutIds, vm.FavoriteLutIds, LutCatalog, 6);
        // "Recommended" is used only when there is at least one chip and every chip is a
        // recommendation. An empty list gets the recent/favorites label.
        bool recommended = chips.Count > 0
            && chips.All(c => c.Kind == LutQuickPickKind.Recommended);
        LutChipsLabel.Text = L10n.L(recommended
            ? "enh_panel/style/recommended"
            : "enh_panel/style/recent_favorites");
        LutChipsPanel.Children.Clear();
        foreach (var chip in chips)
        {
            var row = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            // The color dot is added only when the chip's hex value parses; otherwise the chip
            // shows only its name.
            if (TryParseHex(chip.Hex, out var chipColor))
            {
                row.Children.Add(new Ellipse
                {
                    Width = 8,
                    Height = 8,
                    Fill = new SolidColorBrush(chipColor),
                    VerticalAlignment = VerticalAlignment.Center,
                });
            }
            var label = new TextBlock { Text = LutName(chip.Id),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 140,
            };
            JDStyles.WithStyle(label, "JDCaptionTextStyle");
            row.Children.Add(label);
            // A chip is highlighted only when the LUT is enabled and its id is the selected
            // built-in id.
            bool chipOn = vm.IsLutEnabled
                && vm.SelectedBuiltinLutId == chip.Id;
            var button = new Button
            {
                Content = row,
                Tag = chip.Id,
                Padding = new Thickness(10, 3, 10, 3),
                MinHeight = 0,
                CornerRadius = new CornerRadius(12),
            };
            if (chipOn)
            {
                JDStyles.WithStyle(button, "JDPrimaryButtonStyle");
            }
            // Size, padding and corners are set again after the optional primary style, so
            // highlighted and plain chips keep the same compact shape.
            button.MinHeight = 0;
            button.Padding = new Thickness(10, 3, 10, 3);
            button.CornerRadius = new CornerRadius(12);
            AutomationProperties.SetName(button, LutName(chip.Id));
            // The look id in Tag tells OnLutPickClick which chip was clicked.
            button.Click += OnLutPickClick;
            LutChipsPanel.Children.Add(button);
        }
    }
}
