/*
 * Partial MainPage members that keep the page's UI state current. They refresh compiled bindings,
 * reapply the studio appearance and move work onto the UI thread through the page's
 * DispatcherQueue. They also pick which preview surface is shown for each capture backend, and
 * build feature-search entries. The *OnUi variants wrap the direct methods, so callbacks from
 * other threads reach the UI only through the dispatcher.
 */
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;

namespace SelvoNor.Views;

/// <summary>
/// Preview & Capture mode: toolbar, HUD, preview and bottom dock.
/// </summary>
public sealed partial class MainPage : Page
{
    // Tour stops: each stop is a target id and the names of the elements it highlights.
    internal static readonly (string Target, string[] Lines)[] TourStops = new[]
    {
        ("source",      new[] { "TourDeviceComboBox" }),
        ("mode",        new[] { "PreviewModeTabs" }),
        ("record",      new[] { "RecordToolbarButton", "ReplayToolbarButton", "ToolbarScreenshotButton" }),
        ("atelier",     new[] { "V21EnhancementLutCard", "ToolbarMoreButton" }),
        ("link",        new[] { "TitlePririliaLinkButton" }),
        ("more",        new[] { "ToolbarMoreButton", "TitleAccountButton" }),
    };


    /// <summary>
    /// Refreshes this page's compiled bindings first, then the main window's, on the calling
    /// thread; BindOnUi does the same through the dispatcher.
    /// </summary>
    private void Bind()
    {
        Bindings.Update();
        App.MainWindow?.RefreshBindings();
    }

    // Applies the theme-driven appearance to the toolbar and sidebar; re-applied
    // when accessibility settings change.
    private void ApplyStudioAppearance() => StudioAppearance.Apply(this, ToolbarBorder, SidebarGrid);

    /// <summary>
    /// TryEnqueue's result is ignored, so if queuing fails, the appearance is simply not reapplied
    /// for this call.
    /// </summary>
    private void ApplyStudioAppearanceOnUi() =>
        DispatcherQueue.TryEnqueue(ApplyStudioAppearance);

    private void OnAccessibilityChanged(Windows.UI.ViewManagement.AccessibilitySettings sender, object args) =>
        ApplyStudioAppearanceOnUi();

    /// <summary>
    /// The value argument is unused; any change just triggers a full Bindings.Update on the UI
    /// thread.
    /// </summary>
    private void OnValueChangedUpdateBindings(int value) =>
        DispatcherQueue.TryEnqueue(() => Bindings.Update());

    private void EnsureSidebarVisibleOnUi() =>
        DispatcherQueue.TryEnqueue(EnsureSidebarVisible);

    private void BindOnUi() =>
        DispatcherQueue.TryEnqueue(() =>
        {
            Bindings.Update();
            App.MainWindow?.RefreshBindings();
        });

    private void ApplyBackendRender(CaptureService.CaptureBackend backend)
    {
        // NativeCore and PhoneSource draw into the swap chain, while MFSourceReader and
        // MediaCapture draw into the Image. A value with no case leaves the panel as it was.
        switch (backend)
        {
            case CaptureService.CaptureBackend.NativeCore:
            case CaptureService.CaptureBackend.PhoneSource:
                PreviewPanel.ActivateNativeRender();
                Logger.Log("MainPage", $"Backend={backend} → SwapChainPanel visible, Image hidden");
                break;
            case CaptureService.CaptureBackend.MFSourceReader:
            case CaptureService.CaptureBackend.MediaCapture:
                PreviewPanel.DeactivateNativeRender();
                Logger.Log("MainPage", $"Backend={backend} → Image visible, SwapChainPanel hidden");
                break;
            // None hides the native surface and writes no log entry.
            case CaptureService.CaptureBackend.None:
                PreviewPanel.HideNativeSurface();
                break;
        }
    }

    /// <summary>
    /// Builds a search entry whose shortcut text comes from ShortcutCatalog for the same command
    /// id, so the dialog's shortcut text follows the catalog. Keywords default to empty.
    /// </summary>
    internal static FeatureSearchDialog.Entry T(string label, AppCommandId id,
        string keywords = "") => new(label, ShortcutCatalog.ShortcutFor(id).DisplayText, id, keywords);

}
