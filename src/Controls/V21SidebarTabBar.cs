/*
 * Builds a three-tab bar pinned at the top of a sidebar. Each tab is a button holding an icon and
 * a localized label. Clicking a tab only passes its index to V21HubCoordinator.SelectTab. The
 * highlight is repainted only when the coordinator raises TabSelectionChanged, which the control
 * listens to while loaded, along with language changes. A size handler shows or hides all icons
 * together, depending on how wide each tab is.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

public sealed class V21SidebarTabBar : UserControl
{
    /// <summary>
    /// Parallel arrays indexed by tab position 0–2, which is also the grid column and the index
    /// passed to SelectTab.
    /// </summary>
    private readonly Button[] _buttons;
    private readonly TextBlock[] _labels;
    private readonly FontIcon[] _icons;

    /// <summary>Min width per tab before icons are hidden.</summary>
    private const double IconMinTabWidth = 112;

    public V21SidebarTabBar()
    {
        _buttons = new Button[3];
        _labels = new TextBlock[3];
        _icons = new FontIcon[3];

        var grid = new Grid { ColumnSpacing = 4 };
        string[] iconGlyphs =
        {
            "\uE7F4", // Picture & Output
            "\uE8B7", // Highlight
            "\uE713", // Device & System — settings
        };

        for (var i = 0; i < 3; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // A for-loop variable is shared across iterations, so idx gives each Click lambda its
            // own tab index; capturing i would make every tab pass 3.
            var idx = i;

            var label = new TextBlock
            {
                FontSize = JDTypography.Body,
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            };
            _labels[i] = label;

            var icon = new FontIcon
            {
                Glyph = iconGlyphs[i],
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = Icons.IconFontFamily,
            };
            _icons[i] = icon;

            var content = new Grid
            {
                ColumnSpacing = 4,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The icon stays in the Auto column 0 by default, and the label moves to column 1
            // beside it.
            Grid.SetColumn(label, 1);
            content.Children.Add(icon);
            content.Children.Add(label);

            var btn = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(6, 5, 6, 5),
                CornerRadius = new CornerRadius(7),
                Content = content,
            };
            // No visuals change here; the new highlight arrives later through OnTabChanged.
            btn.Click += (_, _) => V21HubCoordinator.SelectTab(idx, false);
            Grid.SetColumn(btn, i);
            grid.Children.Add(btn);
            _buttons[i] = btn;
        }

        // Hide icons when tabs are too narrow to fit labels comfortably
        grid.SizeChanged += (_, e) =>
        {
            // The three equal star columns split the width left after two gaps. For example, 360
            // wide gives (360 − 8) / 3 ≈ 117.3, which is at least 112, so the icons show; 340
            // gives about 110.7, so they collapse.
            var tabWidth = (e.NewSize.Width - grid.ColumnSpacing * 2) / 3;
            var showIcons = tabWidth >= IconMinTabWidth;
            foreach (var ic in _icons)
                ic.Visibility = showIcons ? Visibility.Visible : Visibility.Collapsed;
        };

        var wrapper = new Border
        {
            Margin = new Thickness(10, 8, 10, 4),
            Padding = new Thickness(4),
            CornerRadius = new CornerRadius(10),
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = V21HubCoordinator.CardStrokeBrush(),
            BorderThickness = new Thickness(1),
            Child = grid,
        };

        // Pin at top of sidebar, no scroll
        Content = wrapper;

        // The static events are subscribed in Loaded and removed in Unloaded. Loaded also
        // refreshes the labels and the selection, because changes made while the control was
        // unloaded were never delivered.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged += OnLanguageChanged;
        V21HubCoordinator.TabSelectionChanged += OnTabChanged;
        RefreshLabels();
        UpdateSelection(V21HubCoordinator.SelectedTabIndex);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        V21HubCoordinator.TabSelectionChanged -= OnTabChanged;
    }

    private void OnLanguageChanged()
    {
        // The handler posts the work to this control's dispatcher queue. IsLoaded is checked again
        // when the work runs, because the control may have unloaded in the meantime.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded) RefreshLabels();
        });
    }

    private void OnTabChanged(int idx)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded) UpdateSelection(idx);
        });
    }

    private void RefreshLabels()
    {
        _labels[0].Text = L10n.L("sidebar/ia/tab/picture_output");   // Picture & Output
        _labels[1].Text = L10n.L("sidebar/ia/tab/highlight");        // Highlight
        _labels[2].Text = L10n.L("sidebar/ia/tab/device_system");    // Device & System

        for (var i = 0; i < 3; i++)
        {
            // The tooltip and the automation name reuse the label text, so the full name stays
            // available when the label is trimmed, and it follows language changes.
            ToolTipService.SetToolTip(_buttons[i], _labels[i].Text);
            AutomationProperties.SetName(_buttons[i], _labels[i].Text);
        }
    }

    private void UpdateSelection(int selected)
    {
        for (var i = 0; i < 3; i++)
        {
            // An index outside 0–2 leaves every tab unselected.
            var isSel = i == selected;
            _buttons[i].Background = isSel
                ? V21HubCoordinator.AccentBrush()
                : V21HubCoordinator.CardBrush();
            var txt = isSel
                ? JDThemeBrushes.OnAccent
                : JDThemeBrushes.TextSecondary;
            _buttons[i].Foreground = txt;
            _labels[i].Foreground = txt;
            _icons[i].Foreground = txt;
        }
    }
}
