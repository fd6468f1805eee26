namespace SelvoNor.Controls;

/// <summary>
/// What the main page asks of the preview panel once it changed what covers the video.
/// </summary>
public sealed partial class PreviewPanel
{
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
