using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;

namespace SelvoNor.Views;

/// <summary>The Capture Studio main page.</summary>
public sealed partial class MainPage : Page
{
    private void OnCurrentCaptureBackendChanged(CaptureService.CaptureBackend backend)
    {
        // Each capture backend selects which preview surface is shown; a backend value not listed
        // here changes nothing, so the previously active surface stays visible.
        switch (backend)
        {
            case CaptureService.CaptureBackend.NativeCore:
            // PhoneSource shares the native path, so its frames are expected on the SwapChainPanel
            // and not on the Image control.
            case CaptureService.CaptureBackend.PhoneSource:
                // Native frames → SwapChainPanel.
                PreviewPanel.ActivateNativeRender();
                Logger.Log(nameof(MainPage), $"Backend={backend} → SwapChainPanel visible, Image hidden");
                break;

            case CaptureService.CaptureBackend.MFSourceReader:
            case CaptureService.CaptureBackend.MediaCapture:
                // Managed backends use Image control.
                PreviewPanel.DeactivateNativeRender();
                Logger.Log(nameof(MainPage), $"Backend={backend} → Image visible, SwapChainPanel hidden");
                break;

            // With no backend, only the native surface is hidden, and the Image control's
            // visibility is left as it was.
            case CaptureService.CaptureBackend.None:
                PreviewPanel.HideNativeSurface();
                break;
        }
    }

    // ─────────────────────────────────────────────────────────────────────
    //  Feature-search helpers
    // ─────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Build a feature-search <see cref="FeatureSearchDialog.Entry"/> for a capture-studio action.
    /// The Ctrl-Shift accelerator shown in the row is resolved LIVE from
    /// <see cref="SelvoNor.CoreLogic.ShortcutCatalog"/>.
    /// A command without a meaningful accelerator passes
    /// <paramref name="id"/> = <see cref="SelvoNor.CoreLogic.AppCommandId.None"/>.
    /// </summary>
    internal static FeatureSearchDialog.Entry CaptureStudioEntry(
        string label,
        SelvoNor.CoreLogic.AppCommandId id,
        string keywords = "")
    {
        // The shortcut is looked up on every call, so a rebound shortcut shows its current keys
        // the next time an entry is built.
        var chords = SelvoNor.CoreLogic.ShortcutCatalog.ShortcutFor(id);
        return new(label, chords.DisplayText, id, keywords);
    }
}
