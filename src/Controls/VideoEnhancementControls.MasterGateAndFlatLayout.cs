using System;
using System.Collections.Generic;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls
{
    /// <summary>
    /// Order matters: ScrollViewer derives from ContentControl, and ContentControl and UserControl
    /// derive from Control, so the narrower cases must come first or the general case would catch
    /// them. Panels and Borders are only walked and are not disabled themselves. A null root
    /// matches no case and ends the walk.
    /// </summary>
    private static void SetDescendantsEnabled(DependencyObject root, bool enabled)
    {
        switch (root)
        {
            case Panel panel:
                foreach (UIElement child in panel.Children) { SetDescendantsEnabled(child, enabled); }
                break;
            case Border border:
                SetDescendantsEnabled(border.Child, enabled);
                break;
            case ScrollViewer scroll:
                scroll.IsEnabled = enabled;
                SetDescendantsEnabled(scroll.Content as DependencyObject, enabled);
                break;
            case ContentControl content:
                content.IsEnabled = enabled;
                SetDescendantsEnabled(content.Content as DependencyObject, enabled);
                break;
            case UserControl user:
                user.IsEnabled = enabled;
                SetDescendantsEnabled(user.Content, enabled);
                break;
            case Control control:
                control.IsEnabled = enabled;
                break;
        }
    }

    // ─── Layout application ───
    private void ApplyMasterGate(EnhancementUserState s, bool restoreControls = false)
    {
        // Outside flat mode the sections have no master gate, so cards keep their look and input.
        if (!FlatSections) { return; }
        var unlocked = s.GlobalEnabled;
        // The caption row (title + chevron + on/off toggle) stays the configuration surface for a
        // module; only the body beneath it is sealed while the master gate is off.
        foreach (var p in _cards.Values)
        {
            // Blocking hit testing and dimming to 0.6 is what seals the body. Disabling the
            // controls on top of that keeps keyboard focus out as well.
            p.Body.IsHitTestVisible = unlocked;
            p.Card.Opacity = unlocked ? 1 : 0.6;
            // Controls are disabled whenever the gate is off, but re-enabled only when
            // restoreControls is set. A routine refresh with the gate on leaves each control's
            // enabled state as it already is.
            if (!unlocked || restoreControls) { SetDescendantsEnabled(p.Body, unlocked); }
        }
        StrengthBody.IsHitTestVisible = unlocked;
        StrengthCard.Opacity = unlocked ? 1 : 0.6;
        if (!unlocked || restoreControls) { SetDescendantsEnabled(StrengthBody, unlocked); }
        MasterHintText.Text = L10n.L("sidebar/ia/master_off_notice");
    }

    /// <summary>
    /// Moves the compare combo and its split position slider into a compact dropdown placed
    /// beside the hold-to-compare button, and hides the compare card.
    /// </summary>
    private void BuildSplitPicker()
    {
        // If the compare button is not in a Grid, nothing moves and the combo stays in the compare
        // card.
        if (HoldCompareButton.Parent is not Microsoft.UI.Xaml.Controls.Grid parent) { return; }
        _splitPickerText = new Microsoft.UI.Xaml.Controls.TextBlock().WithStyle("JDCaptionTextStyle");
        _splitPicker = new Microsoft.UI.Xaml.Controls.DropDownButton
        {
            Content = _splitPickerText,
            Padding = new Thickness(8, 4, 8, 4),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(_splitPicker, "V21EnhancementSplitPicker");
        // The combo AND its position slider move as one.
        CompareBody.Children.Remove(CompareCombo);
        CompareBody.Children.Remove(SplitPositionPanel);
        var flyoutBody = new Microsoft.UI.Xaml.Controls.StackPanel { Spacing = 8, Width = 240 };
        flyoutBody.Children.Add(CompareCombo);
        flyoutBody.Children.Add(SplitPositionPanel);
        _splitPicker.Flyout = new Microsoft.UI.Xaml.Controls.Flyout
        {
            Content = flyoutBody,
            Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedRight,
        };
        // The picker gets a new Auto column at the end. Count - 1 is that column's index, e.g. 2
        // existing columns put the picker in column 2.
        parent.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = GridLength.Auto });
        Microsoft.UI.Xaml.Controls.Grid.SetColumn(_splitPicker, parent.ColumnDefinitions.Count - 1);
        parent.Children.Add(_splitPicker);
        // The card is hidden only after its contents have moved, so nothing the user needs is
        // hidden with it.
        CompareCard.Visibility = Visibility.Collapsed;
    }

    private void RefreshSplitPicker(EnhancementUserState s)
    {
        // Returns early until BuildSplitPicker has run, which only happens in flat mode.
        if (_splitPickerText is null) { return; }
        var active = (PreviewVideoEnhancement.CompareKind)s.CompareMode;
        // `none` is still addressable from the menu, so the label cannot blank out.
        _splitPickerText.Text = active == PreviewVideoEnhancement.CompareKind.Off ? L10n.L("sidebar/ia/compare/split") : CompareLabel(active);
        if (_splitPicker is not null)
        {
            // The accessible name combines the fixed caption with the current choice, e.g. "Split,
            // <mode>", because the visible text alone shows only the mode.
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(_splitPicker,
                L10n.L("sidebar/ia/compare/split") + ", " + _splitPickerText.Text);
        }
    }

    internal static void SetCompareMode(PreviewVideoEnhancement.CompareKind mode)
        => PreviewVideoEnhancement.MutateUserState(x => x with { CompareMode = (int)mode });

    /// <summary>
    /// The picker's member set.
    /// </summary>
    internal static IReadOnlyList<(PreviewVideoEnhancement.CompareKind Kind, string Label)> CompareChoices()
        => SelectableCompares.Select(k => (k, CompareLabel(k))).ToList();

    /// <summary>
    /// Ownership hand-off to the screenshot card's size/scale row; the divider above it is hidden.
    /// </summary>
    internal StackPanel TakeScreenshotSizePanel()
    {
        RecordingDivider.Visibility = Visibility.Collapsed;
        SidebarReparent.Detach(ScreenshotSizePanel);
        return ScreenshotSizePanel;
    }

    internal StackPanel TakeRecordingSourcePanel()
    {
        SidebarReparent.Detach(RecordingSourcePanel);
        return RecordingSourcePanel;
    }

    private void ApplyRecordingSourceLabels()
    {
        if (!FlatSections) { return; }
        RecordingTitleText.Text = L10n.L("sidebar/ia/card/recording_picture");
        RecordingSourceLabel.Visibility = Visibility.Visible;
        RecordingSourceLabel.Text = L10n.L("enh_panel/win/source2/label");
        RecordingSourceOriginalRadio.Content = L10n.L("enh_panel/win/source2/original");
        // Only Original / Enhanced are offered, so the styled radio is hidden.
        RecordingSourceStyledRadio.Visibility = Visibility.Collapsed;
        RecordingSourcePreviewRadio.Content = L10n.L("enh_panel/win/source2/enhanced");
    }

    /// <summary>
    /// Output dimensions and consequences for whichever radio is checked. The note names the
    /// size and frame rate the recording will be saved at, when both are known.
    /// </summary>
    private void RefreshRecordingSourceNotes()
    {
        if (!FlatSections) { return; }
        // Any state other than Original checked, including unchecked or indeterminate, counts as
        // the enhanced path.
        bool original = RecordingSourceOriginalRadio.IsChecked == true;
        bool styled = !original;

        RecordingSummaryText.Text = L10n.L(original ? "enh_panel/win/source2/original" : "enh_panel/win/source2/enhanced");

        // The enhanced path reports its own effective output format when the native query has one.
        var main = DataContext as SelvoNor.ViewModels.MainViewModel;
        // Without a view model, width, height and fps stay 0, and the size note is left out.
        int w = main?.ActualFrameWidth ?? 0, h = main?.ActualFrameHeight ?? 0;
        double fps = main?.CaptureService.CurrentFps ?? 0;
        if (styled)
        {
            try
            {
                // The native values replace the capture size only when the call returns 0 and both
                // dimensions are positive. The frame rate is replaced only when it is above 0.5,
                // otherwise the capture rate is kept.
                if (SelvoNor.Interop.CaptureCore.cc_get_effective_preview_output_format(
                        out var ew, out var eh, out var efps) == 0 && ew > 0 && eh > 0)
                {
                    w = ew;
                    h = eh;
                    if (efps > 0.5) { fps = efps; }
                }
            }
            catch { }
        }

        var notes = new List<string>
        {
            L10n.L(original ? "enh_panel/win/source2/note_original" : "enh_panel/win/source2/note_enhanced"),
            L10n.L(original ? "sidebar/ia/picture/preview_can_differ" : "enh_panel/win/source2/cost"),
        };
        // The size note appears only when width, height and frame rate are all known. A rate of
        // 0.5 or less counts as unknown.
        if (w > 0 && h > 0 && fps > 0.5)
        {
            // The frame rate is rounded and formatted with the invariant culture, so 59.94 shows
            // as "60" in every locale.
            notes.Add(L10n.L("win/sidebar/source/will_save",
                                    SelvoNor.CoreLogic.SourceOutputSummary.Extent(w, h),
                                    Math.Round(fps).ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
        // One note per line: the consequence line, the caveat or cost line, then the optional size
        // line.
        RecordingSourceNoteText.Text = string.Join("\n", notes);
    }

    // ─── The Pillar 4 strip ───
    /// <summary>FGS / AI Super Resolution / LUT / Clean / Detail — every module a data row.</summary>
    internal static IReadOnlyList<(string Module, string Glyph, string Label)> QuickModules()
        => new(string Module, string Glyph, string Label)[]
        {
            ("frameGen", "\uE768", L10n.L(ModuleTitleKey("frameGen"))),
            ("superResolution", "\uE740", L10n.L(ModuleTitleKey("superResolution"))),
            ("lut", "\uE771", L10n.L("enh_panel/style/title")),
            ("clean", "\uE790", L10n.L(ModuleTitleKey("clean"))),
            ("detail", "\uE71E", L10n.L(ModuleTitleKey("detail"))),
        };

    internal static bool QuickModuleOn(string module)
    {
        // The LUT toggle's checked state is its source of truth, not the saved flag.
        if (module == "lut")
        {
            // With no live host, LUT reports off. The weak reference means a closed panel is not
            // kept alive just for this check.
            return s_lastLoaded is not null
                && s_lastLoaded.TryGetTarget(out var host)
                && host.LutToggle.IsOn;
        }
        return PreviewVideoEnhancement.CurrentUserState.IsModuleOn(module);
    }

    internal static void SetQuickModule(string module, bool on)
    {
        if (module == "lut")
        {
            // The toggle is written only when its state differs, so setting the same value does
            // not fire its change handling again. With no live host, the request is dropped.
            if (s_lastLoaded is not null
                && s_lastLoaded.TryGetTarget(out var host)
                && host.LutToggle.IsOn != on)
            {
                host.LutToggle.IsOn = on;
            }
            return;
        }
        // Every module other than LUT goes through the shared user state.
        PreviewVideoEnhancement.SetModuleEnabled(module, on);
    }

    private void ApplyFlatLayout()
    {
        // The flag is set before building, so the pickers are built and PresetListChanged is
        // subscribed only once per instance, however often RefreshFlatLayout runs.
        if (_flatLayoutApplied || !FlatSections) { return; }
        _flatLayoutApplied = true;
        BuildPresetPicker();
        BuildMyPresetsManager();
        BuildSplitPicker();
        // A preset saved/deleted/renamed in ANOTHER host must reach the picker and "My
        // presets" list here too.
        PresetListChanged += OnPresetListChanged;
    }

    private void RefreshFlatLayout(EnhancementUserState s)
    {
        if (!FlatSections) { return; }
        // Layout must exist before the refreshes below touch the split picker and preset controls.
        ApplyFlatLayout();
        PresetModifiedRow.Visibility = Visibility.Collapsed;

        StatusNumberText.Visibility = Visibility.Collapsed;
        RefreshPresetPicker();
        RefreshSplitPicker(s);
        // Called without restoreControls, so this refresh can lock the cards but never re-enables
        // their controls.
        ApplyMasterGate(s);
        ApplyRecordingSourceLabels();
        RefreshRecordingSourceNotes();
    }

    private void SetStatusLine(string text, SelvoNor.Helpers.JDThemeBrushes.Tone tone, string number)
    {
        // The text is assigned only when it changes, to avoid needless layout and accessibility
        // updates.
        if (StatusText.Text != text) { StatusText.Text = text; }
        StatusDot.Fill = SelvoNor.Helpers.JDThemeBrushes.Fg(tone);
        // In flat mode the status text spans the whole row, so the number lead-in stays hidden.
        StatusNumberText.Text = number;
        // Outside flat mode the number is shown only when it is non-empty.
        StatusNumberText.Visibility = FlatSections || string.IsNullOrEmpty(number) ? Visibility.Collapsed : Visibility.Visible;
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(StatusText,
            string.IsNullOrEmpty(number) ? text : $"{text}, {number}");
    }

    /// <summary>Section expansion: a click on a header toggles its own section.</summary>
    private void OnSectionHeaderClick(object sender, RoutedEventArgs e)
    {
        // Headers are identified by a string Tag. Unknown tags change nothing but still resync the
        // sections.
        if (sender is not FrameworkElement { Tag: string tag }) { return; }
        switch (tag)
        {
            case "moreEffects": s_moreEffectsExpanded = !s_moreEffectsExpanded; break;
            case "performance": s_performanceExpanded = !s_performanceExpanded; break;
            case "tools": s_toolsExpanded = !s_toolsExpanded; break;
            case "strength":
                s_strengthExpanded = !s_strengthExpanded;
                // Remembered across restarts.
                SidebarExpansionStore.Set("enh.strength", s_strengthExpanded);
                break;
            case "orientation": s_orientationExpanded = !s_orientationExpanded; break;
            case "recipes": s_recipesExpanded = !s_recipesExpanded; break;
        }

        SyncSectionExpansion();
    }

    /// <summary>Only re-reads the sections' own expansion state, so it is safe to run on every
    /// <c>SetEnhancementState</c> the way the rest of the refresh fan-out is.</summary>
    private void SyncSectionExpansion()
    {
        if (FlatSections)
        {
            // The sidebar draws its own caption rows, so the old header buttons are hidden.
            foreach (FrameworkElement c in new FrameworkElement[]
            { MoreEffectsHeaderButton, ToolsHeaderButton, OrientationHeaderButton,
              PerformanceHeaderButton, RecipesHeaderButton })
            { c.Visibility = Visibility.Collapsed; }
            MoreEffectsHost.Visibility = Visibility.Visible;
            OrientationHost.Visibility = Visibility.Visible;
            RecipesHost.Visibility = Visibility.Visible;
            // In flat mode, Tools and Performance are always hidden and the other hosts are always
            // shown. Only the strength body still follows its saved flag.
            ToolsHost.Visibility = Visibility.Collapsed;
            PerformanceHost.Visibility = Visibility.Collapsed;
            StrengthBody.Visibility = s_strengthExpanded ? Visibility.Visible : Visibility.Collapsed;
            StrengthChevron.Glyph = s_strengthExpanded ? "\uE70D" : "\uE76C";
            return;
        }
        MoreEffectsHost.Visibility = s_moreEffectsExpanded ? Visibility.Visible : Visibility.Collapsed;
        MoreEffectsChevron.Glyph = s_moreEffectsExpanded ? "\uE70D" : "\uE76C";
        PerformanceHost.Visibility = s_performanceExpanded ? Visibility.Visible : Visibility.Collapsed;
        PerformanceChevron.Glyph = s_performanceExpanded ? "\uE70D" : "\uE76C";
        ToolsHost.Visibility = s_toolsExpanded ? Visibility.Visible : Visibility.Collapsed;
        ToolsChevron.Glyph = s_toolsExpanded ? "\uE70D" : "\uE76C";
        StrengthBody.Visibility = s_strengthExpanded ? Visibility.Visible : Visibility.Collapsed;
        StrengthChevron.Glyph = s_strengthExpanded ? "\uE70D" : "\uE76C";
        OrientationHost.Visibility = s_orientationExpanded ? Visibility.Visible : Visibility.Collapsed;
        OrientationChevron.Glyph = s_orientationExpanded ? "\uE70D" : "\uE76C";
        RecipesHost.Visibility = s_recipesExpanded ? Visibility.Visible : Visibility.Collapsed;
        RecipesChevron.Glyph = s_recipesExpanded ? "\uE70D" : "\uE76C";
    }

    /// <summary>More effects header count: how many of the "more effects" modules are on;
    /// empty when none is.</summary>
    private void RefreshMoreEffectsSummary(EnhancementUserState s)
    {
        int n = 0;
        foreach (var m in MoreEffectModules) { if (s.IsModuleOn(m)) { n++; } }
        // An empty string, rather than "0", is shown when no module is on.
        string text = n > 0 ? L10n.L("enh_panel/more_effects/count_win", n) : string.Empty;
        // The text is assigned only on change, since this runs on every state refresh.
        if (MoreEffectsCountText.Text != text) { MoreEffectsCountText.Text = text; }
    }
}
