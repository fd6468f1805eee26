/*
 * Builds the body of the update-prompt dialog as a WinUI element tree. Up to three sections appear
 * in order: a version capsule row, the message text, and the release notes parsed by
 * ReleaseNotesParser into a scrollable card. Each section is skipped when its input is blank or
 * yields nothing. Borders, the brush and the bullet dot are created with XamlReader.Load from XAML
 * strings with ThemeResource references. JDTypography styles each text block, and RelaxParagraphs
 * runs once over the finished tree.
 */
using SelvoNor.CoreLogic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Helpers;

/// <summary>
/// 更新提示对话框的正文视图：版本胶囊条、提示文字和更新说明列表。
/// </summary>
public static class UpdatePromptView
{
    /// <summary>
    /// XamlReader.Load needs the default presentation namespace on the root element, so this
    /// declaration is spliced into every XAML string below.
    /// </summary>
    private const string Ns = "xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'";

    /// <param name="newVersion">传 null/空即不显示版本胶囊条。</param>
    public static FrameworkElement Build(string? newVersion, string? currentVersion, string message, string? releaseNotes, bool centered = false)
    {
        // Width is bounded between 360 and 460; wrapped text reflows inside that range.
        var root = new StackPanel { Spacing = 16, MinWidth = 360, MaxWidth = 460 };

        if (!string.IsNullOrWhiteSpace(newVersion))
        {
            var versionRow = BuildVersionRow(newVersion, currentVersion);
            // In centered mode the capsule row is centered, and further down the message text is
            // centered as well; the notes card is not affected.
            if (centered)
                versionRow.HorizontalAlignment = HorizontalAlignment.Center;
            root.Children.Add(versionRow);
        }

        if (!string.IsNullOrWhiteSpace(message))
        {
            var text = JDTypography.Apply(new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
            }, "JDBodyTextStyle");
            if (centered)
                text.TextAlignment = TextAlignment.Center;
            root.Children.Add(text);
        }

        var sections = ReleaseNotesParser.Parse(releaseNotes);
        if (sections.Count > 0)
            root.Children.Add(BuildNotes(sections));

        // Runs last so it sees every text block added above.
        JDTypography.RelaxParagraphs(root);
        return root;
    }

    private static FrameworkElement BuildVersionRow(string newVersion, string? currentVersion)
    {
        // White text on the accent-filled capsule.
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        // In the interpolated string, doubled braces become single ones, so the XAML receives
        // {ThemeResource AccentFillColorDefaultBrush}.
        var pill = (Border)XamlReader.Load($"<Border {Ns} CornerRadius='10' Padding='8,2' VerticalAlignment='Center' Background='{{ThemeResource AccentFillColorDefaultBrush}}'/>");
        pill.Child = JDTypography.Apply(new TextBlock
        {
            Text = "v" + newVersion,
            Foreground = (Brush)XamlReader.Load($"<SolidColorBrush {Ns} Color='White'/>"),
        }, "JDCaptionStrongTextStyle");
        row.Children.Add(pill);
        // The current-version label is added only when a current version is known; the capsule
        // with the new version always appears.
        if (!string.IsNullOrWhiteSpace(currentVersion))
        {
            row.Children.Add(JDTypography.Apply(new TextBlock
            {
                Text = L10n.L("update/current_version_label", currentVersion),
                VerticalAlignment = VerticalAlignment.Center,
            }, "JDCaptionSecondaryTextStyle"));
        }
        return row;
    }

    private static FrameworkElement BuildNotes(System.Collections.Generic.IReadOnlyList<ReleaseNoteItem> items)
    {
        var panel = new StackPanel { Spacing = 8 };
        panel.Children.Add(JDTypography.Apply(new TextBlock { Text = L10n.L("update/release_notes") }, "JDCaptionStrongTextStyle"));

        var list = new StackPanel { Spacing = 14 };
        foreach (var item in items)
            list.Children.Add(BuildItem(item));

        // Only the first segment is interpolated, so the ThemeResource braces in the later plain
        // segments are written single.
        var card = (Border)XamlReader.Load(
            $"<Border {Ns} CornerRadius='8' BorderThickness='1' Padding='16,14'" +
            " Background='{ThemeResource CardBackgroundFillColorDefaultBrush}'" +
            " BorderBrush='{ThemeResource CardStrokeColorDefaultBrush}'/>");
        card.Child = list;

        // Caps the notes at 300 pixels tall with vertical scrolling as needed. Horizontal
        // scrolling is disabled so long lines wrap to the card width instead of widening it.
        panel.Children.Add(new ScrollViewer
        {
            Content = card,
            MaxHeight = 300,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });
        return panel;
    }

    private static FrameworkElement BuildItem(ReleaseNoteItem item)
    {
        // An auto-width column holds the bullet dot; the star column gives the text the remaining
        // width.
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // The dot sits at the top of its cell with an 8-pixel top margin instead of centering on
        // multi-line text.
        var dot = (FrameworkElement)XamlReader.Load(
            $"<Ellipse {Ns} Width='6' Height='6' Margin='0,8,0,0' VerticalAlignment='Top'" +
            " Fill='{ThemeResource AccentFillColorDefaultBrush}'/>");
        grid.Children.Add(dot);

        var text = new StackPanel { Spacing = 2 };
        if (!string.IsNullOrEmpty(item.Title))
            text.Children.Add(JDTypography.Apply(new TextBlock { Text = item.Title, TextWrapping = TextWrapping.Wrap }, "JDBodyStrongTextStyle"));
        // A body with a title is shown in the secondary caption style under it, while a body with
        // no title gets the normal body style. An item with neither shows just the dot.
        if (!string.IsNullOrEmpty(item.Body))
            text.Children.Add(JDTypography.Apply(new TextBlock
            {
                Text = item.Body,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
            }, string.IsNullOrEmpty(item.Title) ? "JDBodyTextStyle" : "JDCaptionSecondaryTextStyle"));

        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        return grid;
    }
}
