using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Diagnostics;
using System.IO;

namespace SelvoNor.Controls;

public sealed partial class ToastNotification : UserControl
{
    bool _isHovered;
    bool _hasFocus;

    public event Action<bool>? InteractionChanged;

    /// <summary>
    /// Listeners get one combined flag: true while the pointer is over the control or it holds
    /// focus, false only when neither holds.
    /// </summary>
    void NotifyInteraction() => InteractionChanged?.Invoke(_isHovered || _hasFocus);

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(ToastNotification),
            new PropertyMetadata(string.Empty, OnMessageChanged));

    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ToastNotification),
            new PropertyMetadata(false, OnIsOpenChanged));

    public static readonly DependencyProperty FilePathProperty =
        DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(ToastNotification),
            new PropertyMetadata(null, OnFilePathChanged));

    public static readonly DependencyProperty ActionTextProperty =
        DependencyProperty.Register(nameof(ActionText), typeof(string), typeof(ToastNotification),
            new PropertyMetadata(null, OnActionTextChanged));

    public event Action? ActionInvoked;

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public string? ActionText
    {
        get => (string?)GetValue(ActionTextProperty);
        set => SetValue(ActionTextProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public string? FilePath
    {
        get => (string?)GetValue(FilePathProperty);
        set => SetValue(FilePathProperty, value);
    }

    public string OpenActionText => L10n.L("toast/open_action");

    public ToastNotification()
    {
        InitializeComponent();
        PointerEntered += (_, _) => { _isHovered = true; NotifyInteraction(); };
        PointerExited += (_, _) => { _isHovered = false; NotifyInteraction(); };
        GotFocus += (_, _) => { _hasFocus = true; NotifyInteraction(); };
        LostFocus += (_, _) => { _hasFocus = false; NotifyInteraction(); };
        // Unloading clears both flags and reports false, so a listener never stays stuck thinking
        // the user is still interacting with a toast that left the tree.
        Unloaded += (_, _) => { _isHovered = _hasFocus = false; NotifyInteraction(); };
    }

    static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ToastNotification t)
        {
            // A null message shows as empty text, and the same string feeds the tooltip and the
            // control's accessible name.
            t.MessageText.Text = e.NewValue as string ?? "";
            ToolTipService.SetToolTip(t.MessageText, t.MessageText.Text);
            AutomationProperties.SetName(t, t.MessageText.Text);
        }
    }

    static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ToastNotification t) return;
        var open = (bool)e.NewValue;
        t.ToastBorder.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        // Closing resets hover and focus and reports false, since a collapsed border raises no
        // PointerExited or LostFocus to clear them.
        if (!open) { t._isHovered = t._hasFocus = false; t.NotifyInteraction(); }
    }

    static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The open link shows only for a non-empty path; null and "" both hide it.
        if (d is ToastNotification t)
            t.OpenButton.Visibility = string.IsNullOrEmpty(e.NewValue as string)
                ? Visibility.Collapsed : Visibility.Visible;
    }

    static void OnActionTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ToastNotification t) return;
        var value = e.NewValue as string;
        t.ActionButton.Content = value ?? "";
        // A null or empty ActionText hides the button and clears its accessible name.
        t.ActionButton.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        AutomationProperties.SetName(t.ActionButton, value ?? "");
    }

    void OnActionClick(object sender, RoutedEventArgs e) => ActionInvoked?.Invoke();

    void OnOpenClick(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(FilePath)) return;
        try
        {
            var dir = Path.GetDirectoryName(FilePath);
            // GetDirectoryName returns null for a root path, and then no Explorer window is
            // started.
            if (dir != null)
                Process.Start("explorer.exe", $"/select,\"{FilePath}\"");
        }
        catch (Exception ex) { Logger.Error("Toast", ex, "Open saved file location failed"); }
    }
}
