using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

/// <summary>
/// Shared builders for info tips: a Header = title label + a circle-i icon
/// whose tooltip gives the full description, so card content stays short
/// while the detail stays one hover away.
/// </summary>
internal static class JDInfoTip
{
    /// <summary>Title + info icon for a ToggleSwitch/ComboBox Header.</summary>
    public static FrameworkElement Header(string title, string tip)
    {
        // Returns the title alone when tip is blank or whitespace, with no icon.
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        panel.Children.Add(new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center });
        if (!string.IsNullOrWhiteSpace(tip))
            panel.Children.Add(Icon(tip));
        return panel;
    }

    /// <summary>A borderless circle-i icon button carrying the full tooltip.</summary>
    public static Button Icon(string tip)
    {
        // Hover shows the tooltip and a click or keyboard activation opens the flyout, so the tip
        // is reachable without a mouse.
        var icon = new Button
        {
            Content = new FontIcon
            {
                Glyph = "\uE946",
                FontFamily = Icons.IconFontFamily,
                FontSize = JDTypography.Caption,
                Foreground = JDThemeBrushes.TextSecondary
            },
            Padding = new Thickness(2),
            MinWidth = 0,
            MinHeight = 0,
            Background = new SolidColorBrush(Colors.Transparent),
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
            IsTabStop = true
        };
        // The tooltip and the flyout each get their own TextBlock, because one element cannot have
        // two parents.
        ToolTipService.SetToolTip(icon, new ToolTip
        {
            Content = new TextBlock { Text = tip, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 }
        });
        icon.Flyout = new Flyout
        {
            Content = new TextBlock
            {
                Text = tip,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 300,
                FontSize = JDTypography.Caption
            }
        };
        // The icon is an unlabeled icon button; give accessibility the tip text.
        AutomationProperties.SetName(icon, tip);
        return icon;
    }

    /// <summary>Replace the content (and the matching tooltip/flyout text) of an
    /// existing info-tip icon, e.g. when a selection changes the tip text.</summary>
    public static void SetTip(Button icon, string tip)
    {
        // A fresh ToolTip replaces the old one rather than editing it.
        ToolTipService.SetToolTip(icon, new ToolTip
        {
            Content = new TextBlock { Text = tip, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 }
        });
        // Keep the click-flyout in sync too — building a new ToolTip object
        // doesn't touch the Flyout, so without this the flyout shows stale tip.
        if (icon.Flyout is Flyout flyout && flyout.Content is TextBlock flyoutText)
            flyoutText.Text = tip;
        // Keeps the accessible name in step with the new tip.
        AutomationProperties.SetName(icon, tip);
    }

    /// <summary>Hoverable ComboBoxItem: tooltip + text.</summary>
    public static ComboBoxItem Item(string text, string? tip = null, bool enabled = true)
    {
        var item = new ComboBoxItem { Content = text, IsEnabled = enabled };
        if (!string.IsNullOrWhiteSpace(tip))
            ToolTipService.SetToolTip(item, tip);
        return item;
    }

    /// <summary>
    /// Swap the item set, preserving the current selection while its index
    /// remains valid.
    /// </summary>
    public static void SetItems(ComboBox combo, params ComboBoxItem[] items)
    {
        // Read the selection before Clear, which resets it to -1.
        int prev = combo.SelectedIndex;
        combo.Items.Clear();
        foreach (var i in items) combo.Items.Add(i);
        // When the old index no longer exists, the selection stays empty rather than being
        // clamped.
        if (prev >= 0 && prev < items.Length)
            combo.SelectedIndex = prev;
    }

    /// <summary>Rebuild a switch/combo Header with a new icon instance, for
    /// calling again after content changes. A WinUI UIElement can have only one
    /// visual parent, so the old icon is not reused; the icon carries the tip
    /// itself.</summary>
    public static void SetHeader(ToggleSwitch toggle, string title, string tip)
        => toggle.Header = Header(title, tip);

    /// <summary>
    /// Same rebuild as the ToggleSwitch overload.
    /// </summary>
    public static void SetHeader(ComboBox combo, string title, string tip)
        => combo.Header = Header(title, tip);
}
