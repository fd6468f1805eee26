/*
 * Turns the window size and a desired dock height into an inspector width and a dock height. Sizes
 * that are not finite or not positive fall back to 1024×560.
 */
namespace SelvoNor.Studio;

internal static class StudioWorkspaceSizing
{
    internal const double MinimumDockHeight=128;
    internal const double DefaultDockHeight=284;
    internal const double MaximumDockHeight=360;
    internal const double KeyboardDockStep=16;

    internal static double ClampDesiredDockHeight(double desiredDock)=>
        Math.Clamp(double.IsFinite(desiredDock)?desiredDock:DefaultDockHeight,MinimumDockHeight,MaximumDockHeight);

    internal static double StepDesiredDockHeight(double current,int direction)=>
        ClampDesiredDockHeight(ClampDesiredDockHeight(current)+Math.Sign(direction)*KeyboardDockStep);

    internal static (double InspectorWidth,double DockHeight) Calculate(double width,double height,double desiredDock)
    {
        double safeWidth=double.IsFinite(width)&&width>0
            ?width
            :1024;
        double safeHeight=double.IsFinite(height)&&height>0
            ?height
            :560;
        bool compact=safeWidth<1440||safeHeight<720;
        double baseline=Math.Clamp(safeHeight*0.36,MinimumDockHeight,220);
        double maximum=compact?baseline:MaximumDockHeight;
        double available=Math.Clamp(safeHeight-232,0,maximum);
        double clampedDesired=ClampDesiredDockHeight(desiredDock);
        return (safeWidth<900?200:compact?220:244,
            Math.Clamp(clampedDesired,Math.Min(MinimumDockHeight,available),available));
    }
}
