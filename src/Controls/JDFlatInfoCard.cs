/*
 * Builds a flat card whose layout is fixed once in the constructor. A grid row holds an optional
 * icon, a title with a pill badge, and a trailing slot; a subtitle and a body panel stack beneath
 * it, and a styled border carrying the automation id wraps everything. After construction, callers
 * change only the text, the badge, the trailing content and the body children through the members
 * below, and nothing is rebuilt. Adopt moves an existing element into the body, and Reveal scrolls
 * the card to the top of its viewport.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

/// <summary>
/// Flat, medium-weight info card: an optional icon, title with badge and trailing element,
/// an optional subtitle and an inline body. <c>topLevel: true</c> uses the larger section styling.
/// </summary>
public sealed class JDFlatInfoCard : UserControl
{
    readonly TextBlock _title;
    readonly TextBlock _subtitle;
    readonly Border _badge;
    readonly TextBlock _badgeText;
    readonly ContentPresenter _trailing;
    readonly StackPanel _body;

    public JDFlatInfoCard(string automationId, string? glyph = null, bool topLevel = false)
    {
        // The topLevel flag picks the title style, icon size and colour, inner padding and card
        // style together, so this one flag switches the whole card between section and module
        // weight.
        _title = JDStyles.WithStyle(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis },
            topLevel ? "JDTitleTextStyle" : "JDBodyStrongTextStyle");
        _badgeText = new TextBlock { FontSize = JDTypography.Caption, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        // A corner radius of 999 exceeds half the badge height, so the border draws as a pill; it
        // starts collapsed until SetBadge receives non-blank text.
        _badge = new Border { CornerRadius = new CornerRadius(999), Padding = new Thickness(7, 1, 7, 1), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed, Child = _badgeText };

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        titleRow.Children.Add(_title);
        titleRow.Children.Add(_badge);

        _subtitle = JDStyles.WithStyle(new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed }, "JDCaptionSecondaryTextStyle");
        _trailing = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };

        var grid = new Grid { ColumnSpacing = 8 };
        int addAt = 0;
        if (!string.IsNullOrEmpty(glyph))
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var icon = new FontIcon { Glyph = glyph, FontFamily = SelvoNor.Helpers.Icons.IconFontFamily, FontSize = topLevel ? 18 : 16, Foreground = topLevel ? JDThemeBrushes.Info : JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };
            grid.Children.Add(icon);
        }
        // addAt is the first column after the optional icon column; for example, with a glyph the
        // columns are Auto, Star, Auto, the title row lands in column 1 and the trailing slot in
        // 2, and without a glyph they shift to 0 and 1.
        addAt = grid.ColumnDefinitions.Count;
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(titleRow, addAt);
        Grid.SetColumn(_trailing, addAt + 1);
        grid.Children.Add(titleRow);
        grid.Children.Add(_trailing);

        _body = new StackPanel { Spacing = 6 };
        var inner = new StackPanel { Spacing = 6, Padding = new Thickness(topLevel ? 12 : 10) };
        inner.Children.Add(grid);
        inner.Children.Add(_subtitle);
        inner.Children.Add(_body);

        var card = JDStyles.WithStyle(new Border { Child = inner }, topLevel ? "JDSidebarSectionCardStyle" : "JDModuleCardStyle");
        AutomationProperties.SetAutomationId(card, automationId);
        Content = card;
    }

    /// <summary>Host for adopted legacy controls.</summary>
    public StackPanel Body => _body;

    public string Title
    {
        get => _title.Text;
        // Equal assignments are skipped, so setting the same title leaves the TextBlock untouched.
        set { if (_title.Text != value) _title.Text = value; }
    }

    public string? Subtitle
    {
        get => _subtitle.Text;
        set
        {
            if (_subtitle.Text != value) _subtitle.Text = value;
            // Visibility is recomputed on every set, so whitespace-only text hides the subtitle
            // even though that text is still stored.
            _subtitle.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public void SetBadge(string? text, Brush? background = null, Brush? foreground = null)
    {
        // Blank text only hides the badge; the previous text and brushes stay, and null brushes on
        // a later call keep the current ones.
        if (string.IsNullOrWhiteSpace(text)) { _badge.Visibility = Visibility.Collapsed; return; }
        _badgeText.Text = text;
        if (background is not null) _badge.Background = background;
        if (foreground is not null) _badgeText.Foreground = foreground;
        _badge.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Passing null empties the trailing slot.
    /// </summary>
    public void SetTrailing(UIElement? element) => _trailing.Content = element;

    /// <summary>Adopt a legacy root control; returns the card for chaining.</summary>
    public JDFlatInfoCard Adopt(UIElement element)
    {
        if (element is null) return this;
        // Detach is called before adding, since a XAML element can have only one parent at a time.
        SidebarReparent.Detach(element);
        _body.Children.Add(element);
        return this;
    }

    /// <summary>
    /// A ratio of 0 aligns the card's top with the top of the viewport, and with animation off the
    /// jump is immediate.
    /// </summary>
    public void Reveal() =>
        StartBringIntoView(new BringIntoViewOptions { AnimationDesired = false, VerticalAlignmentRatio = 0 });
}
