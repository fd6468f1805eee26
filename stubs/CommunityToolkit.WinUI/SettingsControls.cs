// Stand-in for CommunityToolkit.WinUI.Controls.SettingsCard / SettingsExpander (package
// CommunityToolkit.WinUI.Controls.SettingsControls), which is not served here. Written from this project's
// callers (SidebarPanel.xaml): only the members they use.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace CommunityToolkit.WinUI.Controls;

/// <summary>How a SettingsCard places its content beside (or under) its header.</summary>
public enum ContentAlignment
{
    Right,
    Left,
    Vertical,
}

/// <summary>A settings row: a header (with an icon) and the control that sets it as content.</summary>
public partial class SettingsCard : ContentControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), typeof(object), typeof(SettingsCard), new PropertyMetadata(null));

    public static readonly DependencyProperty HeaderIconProperty = DependencyProperty.Register(
        nameof(HeaderIcon), typeof(IconElement), typeof(SettingsCard), new PropertyMetadata(null));

    public static readonly DependencyProperty ContentAlignmentProperty = DependencyProperty.Register(
        nameof(ContentAlignment), typeof(ContentAlignment), typeof(SettingsCard), new PropertyMetadata(ContentAlignment.Right));

    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public IconElement HeaderIcon
    {
        get => (IconElement)GetValue(HeaderIconProperty);
        set => SetValue(HeaderIconProperty, value);
    }

    public ContentAlignment ContentAlignment
    {
        get => (ContentAlignment)GetValue(ContentAlignmentProperty);
        set => SetValue(ContentAlignmentProperty, value);
    }
}

/// <summary>An expandable group of settings cards under one header; the cards are its Items.</summary>
public partial class SettingsExpander : Expander
{
    public static readonly DependencyProperty HeaderIconProperty = DependencyProperty.Register(
        nameof(HeaderIcon), typeof(IconElement), typeof(SettingsExpander), new PropertyMetadata(null));

    private readonly StackPanel _itemsHost = new() { Spacing = 2 };

    public SettingsExpander()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        Content = _itemsHost;
        Items.CollectionChanged += OnItemsChanged;
    }

    public IconElement HeaderIcon
    {
        get => (IconElement)GetValue(HeaderIconProperty);
        set => SetValue(HeaderIconProperty, value);
    }

    public ObservableCollection<object> Items { get; } = new();

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        _itemsHost.Children.Clear();
        foreach (var item in Items)
            _itemsHost.Children.Add(item as UIElement ?? new ContentPresenter { Content = item });
    }
}
