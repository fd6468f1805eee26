/*
 * Runs the look (LUT) card and the output section of the video enhancement panel. The look card
 * builds a list of look buttons for one category of LutCatalog and passes toggles, strength
 * changes and picks to MainViewModel, rebuilding the list after each pick so the check mark
 * follows the selection. The output section asks ScreenshotSizePolicy for a size decision, then
 * syncs the size radios, the format combo and the explanatory texts. _lutSyncing and
 * _outputSyncing are set while code writes control values, so the change handlers ignore those
 * programmatic changes. The file also holds the beauty status row and a one-off reset of hidden
 * Wave 2 SR fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    private void RebuildLutList(ViewModels.MainViewModel vm)
    {
        // The combo's index is treated as an index into this ordered list, both here and in
        // OnLutCategoryChanged, so both must use the same ordering.
        IReadOnlyList<string> categories = CoreLogic.LutQuickPickPolicy.OrderedCategories(LutCatalog);
        // A category is derived from the selected look only when none is remembered yet, so later
        // rebuilds keep the category the user chose.
        _lutCategory ??= CoreLogic.LutQuickPickPolicy.CategoryFor(LutCatalog, vm.SelectedBuiltinLutId);

        // IndexOf gives -1 for a null or vanished category, and Math.Max turns that into 0. For
        // example, with categories [A, B] and remembered "C", the index becomes 0 and A is used.
        int categoryIndex = Math.Max(0, categories.ToList().IndexOf(_lutCategory));
        // With an empty catalog, _lutCategory is left as it was and the index stays 0.
        if (categories.Count > 0)
            _lutCategory = categories[categoryIndex];
        // While this flag is set, OnLutCategoryChanged returns early, so setting the index here
        // cannot re-enter RebuildLutList.
        _lutSyncing = true;
        try
        {
            if (LutCategoryCombo.SelectedIndex != categoryIndex)
                LutCategoryCombo.SelectedIndex = categoryIndex;
        }
        finally
        {
            // Cleared in finally so a throw while setting the index cannot leave later category
            // changes ignored.
            _lutSyncing = false;
        }

        // Every rebuild recreates all buttons; the old ones are dropped together with their Click
        // handlers.
        LutListPanel.Children.Clear();

        // An ItemStatus announces the selected row to Narrator.
        Style? itemStyle = Resources.TryGetValue("ModuleHeaderButtonStyle", out var s) ? s as Style : null;
        foreach (string id in CoreLogic.LutQuickPickPolicy.IdsInCategory(LutCatalog, _lutCategory))
        {
            // A row counts as selected only when looks are enabled and the id matches, so a
            // remembered id with looks off shows no check.
            bool on = vm.IsLutEnabled && vm.SelectedBuiltinLutId == id;
            var row = new Grid { ColumnSpacing = 8 };
            // The star column holds the trimmed name; the auto column gets content only when the
            // row is selected.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var name = new TextBlock
            {
                Text = LutName(id),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Helpers.JDStyles.WithStyle(name, on ? "JDCaptionStrongTextStyle" : "JDCaptionTextStyle");
            row.Children.Add(name);

            if (on)
            {
                var check = new FontIcon
                {
                    Glyph = "\uE73E",
                    FontSize = 12,
                    Foreground = Helpers.JDThemeBrushes.Accent,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(check, 1);
                row.Children.Add(check);
            }

            // The Tag carries the look id that OnLutPickClick reads back.
            var chip = new Button
            {
                Content = row,
                Tag = id,
                MinHeight = 30,
            };
            // If the resource is missing, the button keeps its default style.
            if (itemStyle is not null)
                chip.Style = itemStyle;
            // Set after the style so this padding overrides any padding the style sets.
            chip.Padding = new Thickness(8, 5, 8, 5);
            // The content is a grid, so the accessible name is set explicitly.
            AutomationProperties.SetName(chip, LutName(id));
            // Unselected rows get an empty status.
            AutomationProperties.SetItemStatus(chip, on ? Helpers.L10n.L("enh_panel/style/title") : string.Empty);
            chip.Click += OnLutPickClick;
            LutListPanel.Children.Add(chip);
        }
    }

    private static bool TryParseHex(string? hex, out Windows.UI.Color color)
    {
        color = default;
        // On false, color stays default. The parse skips the first character. For example,
        // "#FF8000" gives v = 0xFF8000, so R=255, G=128, B=0, and alpha is always 255.
        if (!CoreLogic.LutQuickPickPolicy.IsHexColor(hex))
            return false;
        uint v = uint.Parse(hex.AsSpan(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        color = Windows.UI.Color.FromArgb(255, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        return true;
    }

    private void OnLutHeaderClick(object sender, RoutedEventArgs e) => OpenLightStudioRequested?.Invoke();

    private async void OnLutToggled(object sender, RoutedEventArgs e)
    {
        // Returns on programmatic changes and when no view model is attached.
        if (_lutSyncing || DataContext is not ViewModels.MainViewModel vm)
            return;

        if (!LutToggle.IsOn)
        {
            // Switching off only disables; the chosen look is kept.
            vm.SetLutEnabled(false);
            return;
        }

        // Turning it on with nothing chosen applies the first built-in look, so
        // the control is never left switched on over an identity draft.
        if (vm.HasLutDraft)
        {
            vm.SetLutEnabled(true);
            return;
        }

        // The first chip is taken from BuildChips over recents, favorites and the catalog. With no
        // chip, Id is null and nothing is selected, but the card is still refreshed.
        var first = CoreLogic.LutQuickPickPolicy.BuildChips(vm.RecentLutIds, vm.FavoriteLutIds, LutCatalog).FirstOrDefault();
        if (first.Id is not null)
            await vm.SelectBuiltinLutAsync(first.Id);
        // The lists are rebuilt so the new selection gets its check mark.
        RefreshLutCard(rebuildLists: true);
    }

    /// <summary>
    /// Does nothing when there is no view model.
    /// </summary>
    private void OnLutTurnOffClick(object sender, RoutedEventArgs e) =>
        (DataContext as ViewModels.MainViewModel)?.SetLutEnabled(false);

    private void OnLutStrengthChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
    {
        if (_lutSyncing || DataContext is not ViewModels.MainViewModel vm)
            return;
        // The label is formatted with the invariant culture before the value reaches the view
        // model.
        LutStrengthValueText.Text = $"{CoreLogic.LutQuickPickPolicy.StrengthPercent(e.NewValue).ToString(System.Globalization.CultureInfo.InvariantCulture)}%";
        vm.LutStrength = e.NewValue;
    }

    private async void OnLutPickClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement chip || chip.Tag is not string id || DataContext is not ViewModels.MainViewModel vm)
            return;
        // Picks are ignored in director mode.
        if (vm.IsDirectorMode)
            return;
        if (!vm.CanUseBuiltinLook(id))
        {
            // When the look is not usable, RequireBuiltinLook is called instead and nothing is
            // selected.
            vm.RequireBuiltinLook(id);
            return;
        }

        // The refresh waits for the selection to finish so the rebuilt list shows it.
        await vm.SelectBuiltinLutAsync(id);
        RefreshLutCard(rebuildLists: true);
    }

    private void OnLutCategoryChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_lutSyncing || DataContext is not ViewModels.MainViewModel vm)
            return;

        var categories = CoreLogic.LutQuickPickPolicy.OrderedCategories(LutCatalog);
        int index = LutCategoryCombo.SelectedIndex;
        // Guards against -1 (no selection) and against an index past the list if the catalog
        // shrank.
        if (index < 0 || index >= categories.Count)
            return;
        _lutCategory = categories[index];
        RebuildLutList(vm);
    }

    private void OnLutBrowseAllClick(object sender, RoutedEventArgs e) => OpenLightStudioRequested?.Invoke();

    private static bool NativeEnhancedScreenshotAvailable
        => Services.EnhancedScreenshotNative.Available;

    private void ApplyOutputLocalizedStrings()
    {
        ScreenshotSizeLabel.Text = Helpers.L10n.L("enh_panel/output/screenshot_size");
        ScreenshotSizeSourceRadio.Content = Helpers.L10n.L("enh_panel/output/screenshot_size/source");
        ScreenshotSizeEnhancedRadio.Content = Helpers.L10n.L("enh_panel/output/screenshot_size/enhanced");
        ScreenshotFormatCombo.Header = Helpers.L10n.L("screenshot/format");
        RecordingSizeNoteText.Text = Helpers.L10n.L("sidebar/ia/picture/screenshot_follows");
        BeautyTitleText.Text = Helpers.L10n.L("picture/menu/beauty");
        BeautyOpenButton.Content = Helpers.L10n.L("enh_panel/beauty/open");
        BeautyNoteText.Text = Helpers.L10n.L("enh_panel/beauty/note_windows");
    }

    private void RefreshOutputSection(int sourceWidth, int sourceHeight,
        Interop.CaptureCore.VideoEnhancementDiagnosticsV21? diag)
    {
        // Reads the stored recording source, 2 when unset, and maps it to the stored screenshot
        // size choice.
        var size = CoreLogic.RecordingSourcePolicy.ScreenshotSizeFor(
            CoreLogic.RecordingSourcePolicy.Parse(Helpers.AppSettings.Instance.Get<int>("recording.source.v1", 2)));
        // Both radios are collapsed on every refresh, yet their enabled and checked state is still
        // kept current below.
        ScreenshotSizeSourceRadio.Visibility = Visibility.Collapsed;
        ScreenshotSizeEnhancedRadio.Visibility = Visibility.Collapsed;

        // True only when diagnostics exist and ActiveMode is 1. Without diagnostics, the working
        // size is passed as 0×0.
        bool active = diag.HasValue && diag.GetValueOrDefault().ActiveMode == 1;
        var decision = CoreLogic.ScreenshotSizePolicy.Decide(
            size,
            sourceWidth,
            sourceHeight,
            active,
            diag?.WorkingWidth ?? 0,
            diag?.WorkingHeight ?? 0,
            NativeEnhancedScreenshotAvailable);

        _outputSyncing = true;
        try
        {
            // Enhanced is checked only if it is both selectable and the stored choice; otherwise
            // Source is checked. For example, stored Enhanced that is not selectable shows Source.
            ScreenshotSizeEnhancedRadio.IsEnabled = decision.EnhancedSelectable;
            bool enhancedOn = decision.EnhancedSelectable
                && size == CoreLogic.ScreenshotSizeChoice.Enhanced;
            if (ScreenshotSizeEnhancedRadio.IsChecked != enhancedOn)
                ScreenshotSizeEnhancedRadio.IsChecked = enhancedOn;
            if (ScreenshotSizeSourceRadio.IsChecked != !enhancedOn)
                ScreenshotSizeSourceRadio.IsChecked = !enhancedOn;

            // With no view model, index 0 is selected. The combo lists the formats in the order
            // UpdateScreenshotFormat reads the index (0 JPEG, 1 PNG), not the enum's.
            int screenshotFormat = DataContext is ViewModels.MainViewModel vmScreenshot
                ? ScreenshotFormatIndex(vmScreenshot.Settings.ScreenshotFormat)
                : 0;
            // The index is written only when it differs, while the flag suppresses
            // OnScreenshotFormatChanged.
            if (ScreenshotFormatCombo.SelectedIndex != screenshotFormat)
                ScreenshotFormatCombo.SelectedIndex = screenshotFormat;
        }
        finally
        {
            _outputSyncing = false;
        }

        // A width of zero or less is shown as no signal.
        ScreenshotSizeNowText.Text = decision.Width <= 0
            ? Helpers.L10n.L("enh_panel/screenshot/no_signal")
            : Helpers.L10n.L(
                "enh_panel/screenshot/will_save",
                CoreLogic.SourceOutputSummary.Extent(decision.Width, decision.Height));
        // NativeUnsupported always shows its text. NotUpscaling and None show theirs only when
        // Enhanced is the stored choice, and every other case gives an empty text, which collapses
        // the line below.
        ScreenshotSizeReasonText.Text = decision.Block switch
        {
            CoreLogic.ScreenshotEnhancedBlock.NativeUnsupported =>
                Helpers.L10n.L("enh_panel/screenshot/native_unsupported"),
            CoreLogic.ScreenshotEnhancedBlock.NotUpscaling
                when size == CoreLogic.ScreenshotSizeChoice.Enhanced =>
                Helpers.L10n.L("enh_panel/win/screenshot/not_upscaling"),
            CoreLogic.ScreenshotEnhancedBlock.None
                when size == CoreLogic.ScreenshotSizeChoice.Enhanced =>
                Helpers.L10n.L("enh_panel/win/screenshot/fallback_note"),
            _ => string.Empty,
        };
        ScreenshotSizeReasonText.Visibility = string.IsNullOrEmpty(ScreenshotSizeReasonText.Text)
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void OnScreenshotSizeChecked(object sender, RoutedEventArgs e)
    {
        if (_outputSyncing || _isSyncingUi)
            return;
    }

    /// <summary>
    /// Every format other than PNG maps to index 0.
    /// </summary>
    internal static int ScreenshotFormatIndex(Models.ScreenshotFileFormat format) =>
        format == Models.ScreenshotFileFormat.PNG ? 1 : 0;

    private void OnScreenshotFormatChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_outputSyncing || _isSyncingUi)
            return;
        // An index of -1 is ignored; otherwise the index itself is the command parameter.
        if (ScreenshotFormatCombo.SelectedIndex >= 0 && DataContext is ViewModels.MainViewModel vm)
            vm.UpdateScreenshotFormatCommand.Execute(ScreenshotFormatCombo.SelectedIndex);
    }

    private void RefreshBeautyRow(ViewModels.MainViewModel vm)
    {
        // A null view model gives an empty text; otherwise it is the view model's status when
        // beauty is on, or the localized off text. The label is written only on change.
        string next = vm is null
            ? string.Empty
            : vm.IsBeautyEnabled
                ? vm.BeautyStatusText
                : Helpers.L10n.L("beauty/off");
        if (BeautyStatusText.Text != next)
            BeautyStatusText.Text = next;
    }

    /// <summary>
    /// Nothing happens when there is no main window.
    /// </summary>
    private void OnBeautyOpenClick(object sender, RoutedEventArgs e)
        => App.MainWindow?.RequestDesktopNavigation(CoreLogic.DesktopNavigationDestination.Adjustment);

    /// <summary>Resets hidden Wave 2 SR fields to their defaults, carrying a high target tier over as a 4K user target.</summary>
    private static void MigrateHiddenWave2SrFields()
    {
        var w = Helpers.PreviewVideoEnhancement.CurrentWave2State;
        // When all three fields are already at their defaults, the method returns without updating
        // or logging.
        if (w.SrTargetTier == CoreLogic.PreviewVideoEnhancementPolicy.Wave2SrTargetTier.Auto
            && w.SrDownscaleBackTarget == CoreLogic.PreviewVideoEnhancementPolicy.Wave2DownscaleBackTarget.None
            && w.SrMotionSource == CoreLogic.PreviewVideoEnhancementPolicy.Wave2MotionSource.ZeroMotion)
            return;
        // Read before the reset, which overwrites the tier. Any tier whose numeric value is 2 or
        // more counts.
        bool had4K = (int)w.SrTargetTier >= 2;
        Helpers.PreviewVideoEnhancement.UpdateWave2State(x =>
        {
            x.SrTargetTier = CoreLogic.PreviewVideoEnhancementPolicy.Wave2SrTargetTier.Auto;
            x.SrDownscaleBackTarget = CoreLogic.PreviewVideoEnhancementPolicy.Wave2DownscaleBackTarget.None;
            x.SrMotionSource = CoreLogic.PreviewVideoEnhancementPolicy.Wave2MotionSource.ZeroMotion;
        });
        // The user's SR target is touched only in that case; otherwise user state is left alone.
        if (had4K)
            Helpers.PreviewVideoEnhancement.MutateUserState(
                s => s with { SrTarget = CoreLogic.EnhancementSrTarget.Res4K });
        // Logged only when the reset actually ran.
        Helpers.Logger.Log("Enhancement", $"migrated hidden wave2 SR fields (had4K={had4K})");
    }
}
