/*
 * Refreshes the page's compiled bindings and the main window's bindings, and turns system
 * text-scale changes into an appearance refresh queued on the page's dispatcher.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.UI.Dispatching;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Graphics.Display;
using Windows.UI.ViewManagement;
using WinRT.Interop;

namespace SelvoNor.Views;

public sealed partial class MainPage
{

    private void UpdateBindings()
    {
        Bindings.Update();
        // The window-level refresh is skipped when App.MainWindow is null.
        App.MainWindow?.RefreshBindings();
    }

    private void OnSystemTextScaleChanged(AccessibilitySettings? sender, object? args) => RequestStudioAppearanceRefresh();

    /// <summary>
    /// TryEnqueue runs ApplyStudioAppearance later on this page's dispatcher queue; its boolean
    /// result is not checked.
    /// </summary>
    private void RequestStudioAppearanceRefresh() =>
        DispatcherQueue.TryEnqueue(ApplyStudioAppearance);
}
