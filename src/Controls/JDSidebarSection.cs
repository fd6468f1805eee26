/*
 * Builds one level-1 sidebar section from a header button and a padded body. The button lays out
 * an icon, a title with a pill badge over a one-line summary, a trailing slot and a chevron, and
 * the body shows only while the section is expanded. The constructor restores expansion from
 * SidebarExpansionStore under Key without writing back, while header clicks and Reveal change it
 * and persist the result. SetExpanded is the single place that updates the body, chevron,
 * automation status and store, and it raises ExpandedChanged only when the state actually flips.
 * Unlike the module card, the trailing element sits inside the header button.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

/// <summary>
/// One level-1 sidebar section: a header row (icon + title + badge + trailing + chevron) with
/// a hideable body.
/// Expansion is persisted under its <see cref="Key"/> in <see cref="SidebarExpansionStore"/>.
/// </summary>
public sealed class JDSidebarSection : UserControl
{
    readonly Button _header;
    readonly TextBlock _title;
    readonly Border _badge;
    readonly TextBlock _badgeText;
    readonly TextBlock _summary;
    readonly FontIcon _chevron;
    readonly StackPanel _body;
    readonly ContentPresenter _trailing;
    /// <summary>
    /// This starts false, so the constructor's restore counts as a change only when the stored
    /// state is expanded; no handler can be attached yet, so that event reaches no one.
    /// </summary>
    bool _expanded;

    public JDSidebarSection(string key, string glyph, string automationId)
    {
        Key = key;

        var icon = new FontIcon { Glyph = glyph, FontFamily = SelvoNor.Helpers.Icons.IconFontFamily, FontSize = 18, Foreground = JDThemeBrushes.Accent, VerticalAlignment = VerticalAlignment.Center };
        _title = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis }, "JDTitleTextStyle");
        _badgeText = new TextBlock { FontSize = JDTypography.Caption, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        // The 999 radius makes the badge a pill; it stays collapsed until SetBadge receives
        // non-blank text.
        _badge = new Border { CornerRadius = new CornerRadius(999), Padding = new Thickness(7, 1, 7, 1), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed, Child = _badgeText };

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        titleRow.Children.Add(_title);
        titleRow.Children.Add(_badge);
        _summary = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis }, "JDCaptionSecondaryTextStyle");

        var textCol = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        textCol.Children.Add(titleRow);
        textCol.Children.Add(_summary);

        _chevron = new FontIcon { Glyph = "\uE76C" /* ChevronRight */, FontFamily = SelvoNor.Helpers.Icons.IconFontFamily, FontSize = 12, Foreground = JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };
        _trailing = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(textCol, 1);
        // The columns run icon 0 (by default), text 1 (star), trailing 2 and chevron 3; the star
        // column takes the spare width, so the trailing element and chevron stay at the right
        // edge.
        Grid.SetColumn(_trailing, 2);
        Grid.SetColumn(_chevron, 3);
        grid.Children.Add(icon);
        grid.Children.Add(textCol);
        grid.Children.Add(_trailing);
        grid.Children.Add(_chevron);

        _header = JDStyles.WithStyle(new Button { Content = grid }, "JDSidebarRowButtonStyle");

        AutomationProperties.SetAutomationId(_header, automationId + "Header");
        // A click toggles the state and persists it, so the choice survives the next restore.
        _header.Click += (_, _) => SetExpanded(!_expanded, persist: true);
        // The body has no top padding, so its content starts directly under the header.
        _body = new StackPanel { Spacing = 6, Padding = new Thickness(12, 0, 12, 12), Visibility = Visibility.Collapsed };
        var content = new StackPanel();
        content.Children.Add(_header);
        content.Children.Add(_body);

        var card = JDStyles.WithStyle(new Border { Child = content }, "JDSidebarSectionCardStyle");
        AutomationProperties.SetAutomationId(card, automationId);
        Content = card;

        // This runs last because SetExpanded touches _body and _chevron; persist false keeps the
        // value just read from being written back.
        SetExpanded(SidebarExpansionStore.IsExpanded(key), persist: false);
    }

    /// <summary>Persistence key — one per section.</summary>
    public string Key { get; }

    /// <summary>Put the relocated controls in here.</summary>
    public StackPanel Body => _body;

    public bool IsExpanded => _expanded;

    /// <summary>
    /// The handler receives the new state and fires only when the value changes, not on repeated
    /// calls with the same value.
    /// </summary>
    public event Action<bool>? ExpandedChanged;

    public string Title
    {
        get => _title.Text;
        set
        {
            if (_title.Text == value) return;
            _title.Text = value;
            AutomationProperties.SetName(_header, value);
        }
    }

    /// <summary>Small persistent one-line summary. Token-driven colours only.</summary>
    public void SetSummary(string? text, bool warn = false)
    {
        if (_summary.Text != text) _summary.Text = text;
        _summary.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        _summary.Foreground = warn ? JDThemeBrushes.Warning : JDThemeBrushes.TextSecondary;
        // The summary doubles as the header's help text for assistive tools.
        AutomationProperties.SetHelpText(_header, text);
    }

    /// <summary>Optional status element (badge, pill) shown at the right of the title.</summary>
    public void SetTrailing(UIElement? element) => _trailing.Content = element;

    /// <summary>Shows the badge text as given; hides the badge when the text is blank.</summary>
    public void SetBadge(string? text, Brush? background = null, Brush? foreground = null)
    {
        // Blank text only hides the badge; the old text and brushes remain, and null brushes keep
        // the current ones.
        if (string.IsNullOrWhiteSpace(text)) { _badge.Visibility = Visibility.Collapsed; return; }
        _badgeText.Text = text;
        if (background is not null) _badge.Background = background;
        if (foreground is not null) _badgeText.Foreground = foreground;
        _badge.Visibility = Visibility.Visible;
    }

    public void SetExpanded(bool expanded, bool persist)
    {
        // The comparison happens before assignment, so a call with the current state still
        // refreshes the visuals and may persist, but raises no event.
        var changed = _expanded != expanded;
        _expanded = expanded;
        _body.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
        _chevron.Glyph = expanded ? "\uE70D" /* ChevronDown */ : "\uE76C";
        AutomationProperties.SetItemStatus(_header, expanded ? "expanded" : "collapsed");
        if (persist) SidebarExpansionStore.Set(Key, expanded);
        // The event is raised last, so handlers see the body, chevron and store already updated.
        if (changed) ExpandedChanged?.Invoke(expanded);
    }

    /// <summary>Expand and bring into view.</summary>
    public void Reveal()
    {
        // Persisting here means a section opened programmatically is restored as expanded next
        // time.
        SetExpanded(true, persist: true);
        // The body is made visible first so the scroll target includes it; a ratio of 0 puts the
        // section's top at the viewport top, without animation.
        StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false, VerticalAlignmentRatio = 0 });
    }
}
