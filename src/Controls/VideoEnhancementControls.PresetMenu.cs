/*
 * Builds the enhancement panel's preset UI in code. A flyout menu lists smart presets, built-in
 * scene presets and the user's saved presets, followed by save, save-as and revert actions. A
 * separate inline list shows each saved preset with switch, rename, duplicate and delete buttons.
 * Choosing an entry hides the flyout and passes a smart kind or a PresetChoice to the apply
 * methods. Store edits go through V21CustomPresetStore, then either refresh the picker text
 * directly, raise PresetListChanged, or queue both refreshes through OnPresetListChanged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SelvoNor.CoreLogic;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    // MARK: - Preset menu
    private FrameworkElement BuildPresetMenu(Flyout flyout)
    {
        // Only modified and active are used here; active is either null or an entry whose Name is
        // compared with saved records, and it decides which section gets the check mark.
        var (summary, modified, active) = CurrentPresetStatus();
        var state = SelvoNor.Helpers.PreviewVideoEnhancement.CurrentUserState;
        var menu = new StackPanel { Spacing = 2, Width = 320 };
        // A smart preset can be current only when no custom preset is active; otherwise
        // activeSmart is the default kind, which the scene loop reads as "no smart preset".
        var activeSmart = active is null ? ActiveSmartPreset : default(SmartPresetKind);
        // Falls back to 60 when there is no MainViewModel data context or the capture rate is
        // below 1 (for example 0), so smart plans always receive a positive rate.
        var sourceFps = (((DataContext as ViewModels.MainViewModel)?.CaptureService.CurrentFps) ?? 0);
        if (sourceFps < 1) sourceFps = 60;

        menu.Children.Add(new TextBlock
        {
            Text = L10n.L("enh_panel/win/smart/group"),
            Margin = new Microsoft.UI.Xaml.Thickness(8, 4, 8, 2),
        }.WithStyle("JDFieldLabelTextStyle"));
        // Only these two smart kinds are offered, and a kind whose plan reports unavailable at
        // this rate is left out entirely rather than shown disabled.
        foreach (var kind in new[] { SmartPresetKind.Balanced, SmartPresetKind.MaxQuality })
        {
            var plan = PlanSmartPreset(kind, sourceFps);
            if (!plan.Available) continue;
            var row = PresetMenuRow(SmartPresetLabel(kind), SmartPresetDescription(plan), activeSmart == kind, () =>
            {
                // Every selectable row hides the flyout before applying its choice.
                flyout.Hide();
                ApplySmartPreset(kind, sourceFps);
            });
            // Fixed automation ids let UI automation locate each smart row regardless of the
            // localized label.
            AutomationProperties.SetAutomationId(row, kind == SmartPresetKind.MaxQuality ? "V21EnhancementSmartPresetMax" : "V21EnhancementSmartPresetBalanced");
            menu.Children.Add(row);
        }
        var hardwareText = new TextBlock
        {
            Text = SmartHardwareSummary(),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Microsoft.UI.Xaml.Thickness(8, 0, 8, 4),
        }.WithStyle("JDHelperTextStyle");
        AutomationProperties.SetAutomationId(hardwareText, "V21EnhancementSmartHardwareText");
        menu.Children.Add(hardwareText);
        var faqLink = new HyperlinkButton
        {
            Content = L10n.L("enh_panel/win/smart/hardware_faq"),
            Margin = new Microsoft.UI.Xaml.Thickness(4, 0, 8, 4),
        }.WithStyle("JDLinkButtonStyle");
        AutomationProperties.SetAutomationId(faqLink, "V21EnhancementHardwareFaqLink");
        faqLink.Click += (_, _) =>
        {
            flyout.Hide();
            // UseShellExecute hands the address to the shell to open; any launch failure is
            // swallowed, so the click then only closes the flyout.
            try { Process.Start(new ProcessStartInfo("https://www.vendor.example/help/enhancement-faq") { UseShellExecute = true }); }
            catch { }
        };
        menu.Children.Add(faqLink);

        menu.Children.Add(new TextBlock
        {
            Text = L10n.L("enh_panel/win/preset/group_scene"),
            Margin = new Microsoft.UI.Xaml.Thickness(8, 8, 8, 2),
        }.WithStyle("JDFieldLabelTextStyle"));

        foreach (var kind in BuiltinPresets)
        {
            // A scene preset is marked only when neither a custom nor a smart preset is active and
            // the stored Preset index equals the enum's integer value.
            var isCurrent = active is null && activeSmart == default(SmartPresetKind) && state.Preset == (int)kind;
            menu.Children.Add(PresetMenuRow(PresetLabel(kind), BuiltinDescription(kind), isCurrent, () =>
            {
                flyout.Hide();
                ApplyPresetChoice(new PresetChoice(kind, null));
            }));
        }

        menu.Children.Add(new TextBlock
        {
            Text = L10n.L("sidebar/ia/preset/group_user"),
            Margin = new Microsoft.UI.Xaml.Thickness(8, 8, 8, 2),
        }.WithStyle("JDFieldLabelTextStyle"));
        // With no saved presets a placeholder line is shown, and the loop below adds nothing.
        var mine = V21CustomPresetStore.Load();
        if (mine.Count == 0)
        {
            menu.Children.Add(new TextBlock
            {
                Text = L10n.L("sidebar/ia/preset/user_empty"),
                Margin = new Microsoft.UI.Xaml.Thickness(8, 0, 8, 4),
            }.WithStyle("JDHelperTextStyle"));
        }
        foreach (var record in mine)
        {
            // Names are matched ignoring case, as are the other name comparisons in this file.
            var isCurrent = active is not null && string.Equals(active.Name, record.Name, StringComparison.OrdinalIgnoreCase);
            menu.Children.Add(PresetMenuRow(record.Name, ModifiedText(record), isCurrent, () =>
            {
                flyout.Hide();
                ApplyPresetChoice(new PresetChoice(null, record));
            }));
        }

        menu.Children.Add(new Rectangle { Margin = new Microsoft.UI.Xaml.Thickness(0, 6, 0, 6) }.WithStyle("JDDividerStyle"));

        // Enabled only for an active custom preset with unsaved changes. Because that state is
        // fixed when the menu is built, the handler re-checks ActiveCustomPresetName. The flyout
        // stays open after saving.
        var saveCurrent = ActionRow(L10n.L("sidebar/ia/preset/save_current"), isEnabled: active is not null && modified, () =>
        {
            if (ActiveCustomPresetName is null) return;
            if (!V21CustomPresetStore.Overwrite(ActiveCustomPresetName)) return;
            RefreshPresetPicker();
            PresetListChanged?.Invoke();
        });
        AutomationProperties.SetAutomationId(saveCurrent, "V21EnhancementPresetSaveCurrent");
        menu.Children.Add(saveCurrent);

        // Starts collapsed; the Save As row toggles it into view beneath itself.
        var nameBox = new TextBox
        {
            PlaceholderText = L10n.L("enh_panel/preset/name_placeholder"),
            Visibility = Visibility.Collapsed,
            Margin = new Microsoft.UI.Xaml.Thickness(8, 2, 8, 2),
        }.WithStyle("JDTextBoxStyle");
        AutomationProperties.SetAutomationId(nameBox, "V21EnhancementPresetSaveAsName");
        // Enter commits the name. Empty, whitespace-only or already-found names are ignored
        // silently and the box stays open. On success the new preset becomes active, the box is
        // cleared, the flyout closes and the refresh is queued.
        nameBox.KeyDown += (_, e) =>
        {
            if (e.Key != Windows.System.VirtualKey.Enter) return;
            // Marking Enter handled keeps the key press from reaching other handlers.
            e.Handled = true;
            var name = (nameBox.Text ?? string.Empty).Trim();
            if (name.Length == 0 || V21CustomPresetStore.Find(name) is not null) return;
            V21CustomPresetStore.Add(name);
            ActiveCustomPresetName = name;
            nameBox.Text = string.Empty;
            flyout.Hide();
            OnPresetListChanged();
        };

        var saveAs = ActionRow(L10n.L("sidebar/ia/preset/save_as"), isEnabled: true, () =>
        {
            nameBox.Visibility = nameBox.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            // Focus is set only when the box is shown, so the user can type at once.
            if (nameBox.Visibility == Visibility.Visible) nameBox.Focus(FocusState.Programmatic);
        });
        AutomationProperties.SetAutomationId(saveAs, "V21EnhancementPresetSaveAs");
        menu.Children.Add(saveAs);
        menu.Children.Add(nameBox);

        // Enabled whenever the current state is modified. The handler still does nothing unless a
        // custom preset is active, and after a successful revert only the picker text is
        // refreshed.
        var revert = ActionRow(L10n.L("sidebar/ia/preset/revert"), isEnabled: modified, () =>
        {
            if (ActiveCustomPresetName is null) return;
            if (!V21CustomPresetStore.Revert(ActiveCustomPresetName)) return;
            RefreshPresetPicker();
        });
        AutomationProperties.SetAutomationId(revert, "V21EnhancementPresetRevert");
        menu.Children.Add(revert);

        return menu;
    }

    // MARK: - Build menu rows

    private static string ModifiedText(V21CustomPresetRecord record)
        => record.ModifiedUtc is { } when
            ? L10n.L("win/sidebar/preset/modified_at", when.ToLocalTime().ToString("g", System.Globalization.CultureInfo.CurrentCulture))
            : string.Empty;

    /// <summary>
    /// The check icon always occupies the Auto column and only its opacity changes, so titles in
    /// current and other rows line up. A description line is added only when non-empty, and the
    /// title doubles as the accessible name.
    /// </summary>
    private static Button PresetMenuRow(string title, string? description, bool current, Action onClick)
    {
        var check = new FontIcon
        {
            Glyph = "\uE73E",
            FontFamily = SelvoNor.Helpers.Icons.IconFontFamily,
            FontSize = 12,
            Foreground = JDThemeBrushes.Accent,
            Opacity = current ? 1 : 0,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var text = new StackPanel { Spacing = 1 };
        text.Children.Add(new TextBlock { Text = title, TextTrimming = TextTrimming.CharacterEllipsis }.WithStyle("JDBodyStrongTextStyle"));
        if (!string.IsNullOrEmpty(description))
            text.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap }.WithStyle("JDCaptionSecondaryTextStyle"));
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(text, 1);
        grid.Children.Add(check);
        grid.Children.Add(text);
        var button = new Button { Content = grid, Padding = new Microsoft.UI.Xaml.Thickness(8, 6, 8, 6) }
            .WithStyle("JDModuleHeaderButtonStyle");
        AutomationProperties.SetName(button, title);
        button.Click += (_, _) => onClick();
        return button;
    }

    /// <summary>
    /// A text-only button whose enabled state is set once at build time and not re-evaluated later.
    /// </summary>
    private static Button ActionRow(string text, bool isEnabled, Action onClick)
    {
        var button = new Button
        {
            Content = new TextBlock { Text = text }.WithStyle("JDCaptionTextStyle"),
            IsEnabled = isEnabled,
            Padding = new Microsoft.UI.Xaml.Thickness(8, 6, 8, 6),
        }.WithStyle("JDModuleHeaderButtonStyle");
        button.Click += (_, _) => onClick();
        return button;
    }

    // MARK: - Preset picker refresh

    private void RefreshPresetPicker()
    {
        // Does nothing until the picker text exists; a modified state appends the localized
        // marker, e.g. "Summary · modified", and the picker's accessible name is kept equal to the
        // shown text.
        if (_presetPickerText is null) return;
        var (summary, modified, _) = CurrentPresetStatus();
        _presetPickerText.Text = modified ? summary + " · " + L10n.L("enh_panel/preset/modified") : summary;
        if (_presetPicker is not null) AutomationProperties.SetName(_presetPicker, _presetPickerText.Text);
    }

    // MARK: - My Presets manager

    private void BuildMyPresetsManager()
    {
        // Hides the legacy stack and puts the new list first in ProToolsHost before filling it.
        if (_legacyPresetStack is not null) _legacyPresetStack.Visibility = Visibility.Collapsed;
        _myPresetsList = new StackPanel { Spacing = 4 };
        AutomationProperties.SetAutomationId(_myPresetsList, "V21EnhancementMyPresetsList");
        ProToolsHost.Children.Insert(0, _myPresetsList);
        RefreshMyPresetsList();
    }

    private void RefreshMyPresetsList()
    {
        if (_myPresetsList is null) return;
        // Rebuilds from scratch each time: clears all rows and reloads the store.
        _myPresetsList.Children.Clear();
        var mine = V21CustomPresetStore.Load();
        var active = ActiveCustomPresetName;
        if (mine.Count == 0)
        {
            _myPresetsList.Children.Add(new TextBlock
            {
                Text = L10n.L("sidebar/ia/preset/user_empty"),
            }.WithStyle("JDHelperTextStyle"));
            // With no saved presets the summary falls back to a localized text; otherwise it joins
            // the names, e.g. "Night · Sports".
            MyRecipesSummaryText.Text = L10n.L("enh_panel/win/recipes/summary");
            return;
        }
        MyRecipesSummaryText.Text = string.Join(" · ", mine.Select(r => r.Name));
        foreach (var record in mine)
        {
            var isCurrent = string.Equals(active, record.Name, StringComparison.OrdinalIgnoreCase);
            var text = new StackPanel { Spacing = 1 };
            text.Children.Add(new TextBlock
            {
                Text = record.Name,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = isCurrent ? JDThemeBrushes.Accent : JDThemeBrushes.TextPrimary,
            }.WithStyle("JDCaptionStrongTextStyle"));
            var modified = ModifiedText(record);
            if (modified.Length > 0) text.Children.Add(new TextBlock { Text = modified }.WithStyle("JDCaptionSecondaryTextStyle"));
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
            actions.Children.Add(IconAction("\uE8AB", L10n.L("sidebar/ia/preset/switch"), () => ApplyPresetChoice(new PresetChoice(null, record))));
            // Passing the record makes IconAction attach a rename flyout instead of a click
            // handler, so this empty action is not wired to anything.
            actions.Children.Add(IconAction("\uE8AC", L10n.L("sidebar/ia/preset/rename"), () => { }, record));
            // Duplicate receives a function that builds the localized copy name from the source
            // name; listeners are then notified.
            actions.Children.Add(IconAction("\uE8C8", L10n.L("sidebar/ia/preset/duplicate"), () => { V21CustomPresetStore.Duplicate(record.Name, n => L10n.L("win/sidebar/preset/copy_name", n)); PresetListChanged?.Invoke(); }));
            // Deleting the active preset also clears ActiveCustomPresetName, so nothing refers to
            // a removed name.
            actions.Children.Add(IconAction("\uE74D", L10n.L("enh_panel/preset/delete"), () => { V21CustomPresetStore.Delete(record.Name); if (string.Equals(ActiveCustomPresetName, record.Name, StringComparison.OrdinalIgnoreCase)) ActiveCustomPresetName = null; PresetListChanged?.Invoke(); }));
            var grid = new Grid { ColumnSpacing = 6 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(actions, 1);
            grid.Children.Add(text);
            grid.Children.Add(actions);
            _myPresetsList.Children.Add(grid);
        }
    }

    private Button IconAction(string glyph, string name, Action onClick, V21CustomPresetRecord? flyoutFor = null)
    {
        var button = new Button
        {
            Content = new FontIcon { Glyph = glyph, FontFamily = SelvoNor.Helpers.Icons.IconFontFamily, FontSize = 12 },
            Padding = new Microsoft.UI.Xaml.Thickness(6, 4, 6, 4),
            MinWidth = 0,
            MinHeight = 0,
        }.WithStyle("JDModuleHeaderButtonStyle");
        AutomationProperties.SetName(button, name);
        ToolTipService.SetToolTip(button, name);
        // With a record, the button opens a flyout holding a text box prefilled with the preset's
        // name instead of running onClick.
        if (flyoutFor is not null)
        {
            var record = flyoutFor;
            var box = new TextBox { Text = record.Name, MinWidth = 180 }.WithStyle("JDTextBoxStyle");
            var flyout = new Flyout { Content = box };
            box.KeyDown += (_, e) =>
            {
                if (e.Key != Windows.System.VirtualKey.Enter) return;
                e.Handled = true;
                var newName = (box.Text ?? string.Empty).Trim();
                // The active name follows the rename only if Rename succeeds and the renamed
                // preset was the active one, compared ignoring case.
                if (V21CustomPresetStore.Rename(record.Name, newName) && string.Equals(ActiveCustomPresetName, record.Name, StringComparison.OrdinalIgnoreCase))
                    ActiveCustomPresetName = newName;
                // The flyout closes and listeners are notified whether or not the rename
                // succeeded.
                flyout.Hide();
                PresetListChanged?.Invoke();
            };
            // Focusing and selecting all on open lets typing replace the old name directly.
            flyout.Opened += (_, _) => { box.Focus(FocusState.Programmatic); box.SelectAll(); };
            button.Flyout = flyout;
        }
        else
        {
            button.Click += (_, _) => onClick();
        }
        return button;
    }

    /// <summary>
    /// TryEnqueue runs both refreshes on a later dispatcher turn, after the flyout has closed; the
    /// IsLoaded check skips them if the control has left the tree meanwhile.
    /// </summary>
    private void OnPresetListChanged() => DispatcherQueue.TryEnqueue(() =>
    {
        if (!IsLoaded) return;
        RefreshPresetPicker();
        RefreshMyPresetsList();
    });
}
