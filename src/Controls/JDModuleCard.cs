/*
 * Builds a collapsible card whose header is a button showing an icon, a title over a one-line
 * summary, and a chevron; clicking the button toggles the body and persists the new state. The
 * button fills the star column of a head row whose two Auto columns hold an optional divider and a
 * trailing element placed outside the button. Expansion is read from SidebarExpansionStore under
 * Key at the end of the constructor and written back only when asked, so restoring state never
 * rewrites it. Adopt moves elements into the body, which is visible only while expanded.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

/// <summary>
/// Module card (header + collapsible body).
/// Header shows icon + title (+ optional summary, and an optional on/off switch with divider).
/// </summary>
public sealed class JDModuleCard : UserControl
{
    readonly TextBlock _title;
    readonly TextBlock _summary;
    readonly FontIcon _chevron;
    readonly StackPanel _body;
    readonly Button _header;
    readonly Grid _headRow;
    /// <summary>
    /// SetExpanded keeps this flag, the body visibility, the chevron glyph and the automation item
    /// status in step; nothing else writes it.
    /// </summary>
    bool _expanded;

    public JDModuleCard(string key, string glyph, string automationId, FrameworkElement? trailing = null)
    {
        Key = key;

        var icon = new FontIcon { Glyph = glyph, FontFamily = SelvoNor.Helpers.Icons.IconFontFamily, FontSize = 16, Foreground = JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };
        _title = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis }, "JDBodyStrongTextStyle");
        _summary = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis }, "JDCaptionSecondaryTextStyle");
        _chevron = new FontIcon { Glyph = "\uE76C", FontFamily = SelvoNor.Helpers.Icons.IconFontFamily, FontSize = 10, Foreground = JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };

        var textCol = new StackPanel { Spacing = 1 };
        textCol.Children.Add(_title);
        textCol.Children.Add(_summary);

        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The icon gets no explicit column, so it stays in column 0 beside the text in 1 and the
        // chevron in 2.
        Grid.SetColumn(textCol, 1);
        Grid.SetColumn(_chevron, 2);
        grid.Children.Add(icon);
        grid.Children.Add(textCol);
        grid.Children.Add(_chevron);

        _header = JDStyles.WithStyle(new Button { Content = grid }, "JDModuleHeaderButtonStyle");

        AutomationProperties.SetAutomationId(_header, automationId + "Header");
        // A click flips the current state and persists it, unlike the restore at the end of the
        // constructor.
        _header.Click += (_, _) => SetExpanded(!_expanded, persist: true);

        _headRow = new Grid { ColumnSpacing = 6, Padding = new Thickness(6, 4, 10, 4) };
        _headRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _headRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _headRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _headRow.Children.Add(_header);
        // This runs before _body exists, which works because SetTrailing touches only _headRow.
        if (trailing != null) SetTrailing(trailing);

        _body = JDStyles.WithStyle(new StackPanel { Visibility = Visibility.Collapsed }, "JDModuleBodyStyle");

        var content = new StackPanel();
        content.Children.Add(_headRow);
        content.Children.Add(_body);

        var card = JDStyles.WithStyle(new Border { Child = content }, "JDModuleCardStyle");
        AutomationProperties.SetAutomationId(card, automationId);
        Content = card;

        // This must come last because SetExpanded writes to _body and _chevron; persist false
        // avoids writing the value just read back to the store.
        SetExpanded(SidebarExpansionStore.IsExpanded(key), persist: false);
    }

    public string Key { get; }

    /// <summary>Adopted controls go here.</summary>
    public StackPanel Body => _body;

    public bool IsExpanded => _expanded;

    public string Title
    {
        get => _title.Text;
        set
        {
            if (_title.Text == value) return;
            _title.Text = value;
            // The header's accessible name follows the title, so assistive tools announce the same
            // text that is shown.
            AutomationProperties.SetName(_header, value);
        }
    }

    /// <summary>Collapsed-state summary (never the only source of truth).</summary>
    public void SetSummary(string? text, bool warn = false)
    {
        if (_summary.Text != text) _summary.Text = text;
        // Only null or empty text hides the summary; unlike the flat card's subtitle,
        // whitespace-only text stays visible.
        _summary.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        _summary.Foreground = warn ? JDThemeBrushes.Warning : JDThemeBrushes.TextSecondary;
        // The summary also becomes the header's help text, so it is exposed to assistive tools
        // alongside the name.
        AutomationProperties.SetHelpText(_header, text);
    }

    /// <summary>Replace the trailing element (toggle switch / subtab / count). Switches get a divider.</summary>
    public void SetTrailing(FrameworkElement trailing)
    {
        // This removes every child after index 0, keeping the header button, so repeated calls
        // replace the trailing element rather than stack it; for example, with a divider and a
        // switch present, Count is 3 and indices 2 and 1 are removed.
        for (int i = _headRow.Children.Count - 1; i >= 1; i--) _headRow.Children.RemoveAt(i);
        // Only a ToggleSwitch gets the divider in column 1; any other element leaves that column
        // empty and sits in column 2.
        if (trailing is ToggleSwitch)
        {
            var divider = new Rectangle { Width = 1, Height = 24, Fill = JDThemeBrushes.Divider, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(divider, 1);
            _headRow.Children.Add(divider);
        }
        trailing.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(trailing, 2);
        _headRow.Children.Add(trailing);
    }

    public void SetExpanded(bool expanded, bool persist)
    {
        _expanded = expanded;
        _body.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
        _chevron.Glyph = expanded ? "\uE70D" : "\uE76C";
        AutomationProperties.SetItemStatus(_header, expanded ? "expanded" : "collapsed");
        // The store is written only when persist is true, which here comes from the header click.
        if (persist) SidebarExpansionStore.Set(Key, expanded);
    }

    /// <summary>Adopt root controls; returns the card so callers can keep chaining.</summary>
    public JDModuleCard Adopt(UIElement element)
    {
        // Null is ignored but still returns the card, so a chained call continues.
        if (element is null) return this;
        SidebarReparent.Detach(element);
        _body.Children.Add(element);
        return this;
    }
}
