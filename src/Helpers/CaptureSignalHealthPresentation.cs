using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

/// <summary>
/// The colour of the capture signal dot (HUD, sidebar, main page) for a signal health state.
/// </summary>
internal static class CaptureSignalHealthPresentation
{
    public static SolidColorBrush Brush(CaptureSignalHealthState state) => state switch
    {
        CaptureSignalHealthState.Healthy => JDThemeBrushes.Success,
        CaptureSignalHealthState.FlowingUnverified => JDThemeBrushes.Info,
        CaptureSignalHealthState.DegradedFps => JDThemeBrushes.Warning,
        CaptureSignalHealthState.Stalled => JDThemeBrushes.Danger,
        _ => JDThemeBrushes.Neutral,
    };
}
