/*
 * Builds a clickable row control whose title, subtitle, badge and trailing slot can be changed
 * after construction, and supplies static helpers that pull an element out of whichever container
 * holds it. JDActionTileRow nests an icon, a text stack, a trailing presenter and a chevron in a
 * four-column grid, inside a styled Button inside a styled Border, and re-raises the button's
 * Click through its own event. SidebarReparent keeps one shared static list of roots. Detach adds
 * each element it is given to that list, so later Detach or ParentPanelOf calls can search those
 * trees depth-first when the element's direct parent is unknown or cannot release it.
 */
using System;
using System.Collections.Generic;
using SelvoNor.Helpers;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

/// <summary>A tile row: leading icon + single-line title, optional single-line subtitle, optional badge, optional trailing accessory and a chevron.</summary>
public sealed class JDActionTileRow : UserControl
{
    /// <summary>
    /// The row keeps the controls its setters change later; the icon and chevron are fixed at
    /// construction and are not kept.
    /// </summary>
    private readonly Button _button;
    private readonly TextBlock _title;
    private readonly TextBlock _subtitle;
    private readonly Border _badge;
    private readonly TextBlock _badgeText;
    private readonly ContentPresenter _trailing;
    /// <param name="glyph">Icon-font glyph; resolves via IconFontFamily.</param>
    /// <param name="automationId">Automation id set on the row's button.</param>
    /// <param name="topLevel">true = sidebar row styles; false = content-area row styles.</param>
    public JDActionTileRow(string glyph, string automationId, bool topLevel = false)
    {
        var icon = new FontIcon { Glyph = glyph, FontFamily = Icons.IconFontFamily, FontSize = topLevel ? 18 : 16, Foreground = topLevel ? JDThemeBrushes.Accent : JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };

        // Trimming only takes effect because the text sits in the star-width column, which limits
        // its width to the space left after the auto columns.
        _title = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis }, topLevel ? "JDTitleTextStyle" : "JDBodyStrongTextStyle");
        _badgeText = new TextBlock { FontSize = JDTypography.Caption, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        // A radius far larger than half the badge height gives the border fully rounded ends. The
        // badge starts collapsed until SetBadge gets non-blank text.
        _badge = new Border { CornerRadius = new CornerRadius(999), Padding = new Thickness(7, 1, 7, 1), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed, Child = _badgeText };
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        titleRow.Children.Add(_title);
        titleRow.Children.Add(_badge);
        _subtitle = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Visibility = Visibility.Collapsed }, "JDCaptionSecondaryTextStyle");
        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(titleRow);
        text.Children.Add(_subtitle);
        _trailing = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
        var chevron = new FontIcon { Glyph = "\uE76C", FontFamily = Icons.IconFontFamily, FontSize = topLevel ? 12 : 10, Foreground = JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };

        // Column 0 (icon, left at the default column) and columns 2 and 3 (trailing, chevron) size
        // to their content. Column 1 takes the remaining width, so long titles trim rather than
        // push the chevron out.
        var stack = new Grid { ColumnSpacing = 10 };
        stack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        stack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        stack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        stack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(text, 1);
        Grid.SetColumn(_trailing, 2);
        Grid.SetColumn(chevron, 3);
        stack.Children.Add(icon);
        stack.Children.Add(text);
        stack.Children.Add(_trailing);
        stack.Children.Add(chevron);

        _button = JDStyles.WithStyle(new Button { Content = stack }, topLevel ? "JDSidebarRowButtonStyle" : "JDModuleHeaderButtonStyle");
        AutomationProperties.SetAutomationId(_button, automationId);
        // The handler passes the inner Button as the sender, not this row, so subscribers
        // comparing the sender to the tile will not match.
        _button.Click += (s, e) => Click?.Invoke(s, e);

        var card = JDStyles.WithStyle(new Border { Child = _button }, topLevel ? "JDSidebarSectionCardStyle" : "JDModuleCardStyle");
        Content = card;
    }

    public event RoutedEventHandler? Click;
    /// <summary>
    /// Equal text returns early, so the automation name is only rewritten when the title actually
    /// changes, and it always matches the visible title.
    /// </summary>
    public string Title { get => _title.Text; set { if (_title.Text == value) { return; } _title.Text = value; AutomationProperties.SetName(_button, value); } }
    /// <summary>
    /// Visibility and help text are updated on every set, even when the text is unchanged.
    /// Whitespace such as " " is stored but keeps the subtitle collapsed.
    /// </summary>
    public string Subtitle { get => _subtitle.Text; set { if (_subtitle.Text != value) { _subtitle.Text = value; } _subtitle.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible; AutomationProperties.SetHelpText(_button, value); } }
    /// <summary>Hides the badge when <paramref name="text"/> is null/empty; colors update only when passed.</summary>
    public void SetBadge(string? text, Brush? background = null, Brush? foreground = null)
    {
        // Blank text only collapses the badge. The previous text and brushes are kept, so a later
        // call with text alone reuses the old colors.
        if (string.IsNullOrWhiteSpace(text)) { _badge.Visibility = Visibility.Collapsed; return; }
        _badgeText.Text = text;
        if (background is not null) { _badge.Background = background; }
        if (foreground is not null) { _badgeText.Foreground = foreground; }
        _badge.Visibility = Visibility.Visible;
    }
    /// <summary>Sets the trailing accessory. Pass null to clear.</summary>
    public void SetTrailing(UIElement? element) => _trailing.Content = element;
}

/// <summary>Static reparent helpers.
/// - <see cref="Detach"/> removes an element from its parent (panel Children, Border.Child,
///   ContentControl.Content, ContentPresenter.Content, UserControl.Content) and records it in <see cref="Roots"/>.</summary>
internal static class SidebarReparent
{
    public static List<DependencyObject> Roots { get; } = new();

    public static void Detach(UIElement element)
    {
        // Duplicates are skipped, so repeated Detach calls on one element add only one entry to
        // the shared list.
        if (!Roots.Contains(element)) { Roots.Add(element); }
        // The logical Parent is tried first. The visual parent is used only when the element is
        // not a FrameworkElement or has no logical parent.
        DependencyObject? parent = (element as FrameworkElement)?.Parent ?? VisualTreeHelper.GetParent(element);
        // Returns as soon as the direct parent gives the element up. Otherwise every recorded root
        // is searched, and the first container that releases it ends the loop.
        if (parent is not null && RemoveFrom(parent, element)) { return; }
        foreach (DependencyObject root in Roots)
        {
            DependencyObject? container = FindContainer(root, element, 0);
            if (container is not null && RemoveFrom(container, element)) { return; }
        }
    }

    /// <summary>
    /// Lookup order: the logical parent if it is a Panel, then a search of the given root, then
    /// each recorded root. It returns null when none of them yields a Panel.
    /// </summary>
    public static Panel? ParentPanelOf(UIElement element, DependencyObject? root)
    {
        Panel? parentPanel = (element as FrameworkElement)?.Parent as Panel;
        if (parentPanel is not null) { return parentPanel; }
        if (root is not null && FindContainer(root, element, 0) is Panel searchedPanel) { return searchedPanel; }
        foreach (DependencyObject knownRoot in Roots)
        {
            if (FindContainer(knownRoot, element, 0) is Panel knownPanel) { return knownPanel; }
        }
        return null;
    }

    /// <summary>
    /// Returns the node whose direct child is the target, not the target itself. Example: Border →
    /// StackPanel → target; depth 0 checks the Border's child, recursion at depth 1 finds the
    /// target among the StackPanel's Children and returns the StackPanel.
    /// </summary>
    internal static DependencyObject? FindContainer(DependencyObject node, UIElement target, int depth)
    {
        // Recursion stops below 64 levels and reports not-found for deeper branches.
        if (depth > 64) { return null; }
        System.Collections.IEnumerable children = node switch
        {
            Panel panel => panel.Children,
            Border border => new object?[] { border.Child },
            Button button when button.Flyout is Microsoft.UI.Xaml.Controls.Flyout flyout => new object?[] { button.Content, flyout.Content },
            ContentControl content => new object?[] { content.Content },
            UserControl user => new object?[] { user.Content },
            _ => Array.Empty<object?>(),
        };
        foreach (object? child in children)
        {
            if (child == target) { return node; }
            if (child is DependencyObject childObject && FindContainer(childObject, target, depth + 1) is { } found) { return found; }
        }
        return null;
    }

    private static bool RemoveFrom(DependencyObject parent, UIElement element)
    {
        switch (parent)
        {
            // Each case also checks that the element really is held there. A container holding
            // something else returns false, so Detach keeps searching.
            case Panel panel when panel.Children.Contains(element): panel.Children.Remove(element); return true;
            case Border border when border.Child == element: border.Child = null; return true;
            case ContentControl content when content.Content == element: content.Content = null; return true;
            case ContentPresenter pres when pres.Content == element: pres.Content = null; return true;
            case UserControl user when user.Content == element: user.Content = null; return true;
            default: return false;
        }
    }
}
