/*
 * Exposes the toast's action text and file path as dependency-property wrappers, and shows or
 * hides the open button according to the path value.
 */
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

    public string? ActionText
    {
        get => (string?)GetValue(ActionTextProperty);
        set => SetValue(ActionTextProperty, value);
    }

    public string? FilePath
    {
        get => (string?)GetValue(FilePathProperty);
        set => SetValue(FilePathProperty, value);
    }

    static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Objects other than a ToastNotification are ignored; a null, empty or non-string new
        // value collapses OpenButton, and any other text shows it.
        if (d is ToastNotification t)
            t.OpenButton.Visibility = string.IsNullOrEmpty(e.NewValue as string)
                ? Visibility.Collapsed : Visibility.Visible;
    }
}
