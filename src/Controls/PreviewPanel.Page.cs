using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Controls;

/// <summary>
/// What the main page reaches in the preview panel: the surface that takes the pointer for the
/// monitor analysis zoom and pan, and a re-composition after the page changed what covers the video.
/// </summary>
public sealed partial class PreviewPanel
{
    /// <summary>
    /// The panel's root grid: it lies under every overlay of the preview and is hit-testable (black
    /// background), so Ctrl+wheel and drags over the video reach the analysis handlers.
    /// </summary>
    public Panel? MonitorAnalysisCanvas => OuterGrid;

    /// <summary>
    /// Asks the native renderer for the current surface size and lays the exclusion and compare
    /// overlays out again over the video rectangle.
    /// </summary>
    public void InvalidateComposition()
    {
        RequestNativeResize();
        UpdateExclusionOverlay();
        UpdateCompareOverlay();
    }
}
