namespace SelvoNor.CoreLogic;

using System;

// Pure rules: zone -> view rectangle and when the overlay badge shows, kept free of UI so they
// can be checked on their own. Zones share the preview's normalised coordinates; axes
// top-to-bottom and left-to-right.
public static class ExclusionOverlayPolicy
{
    // Requested dotted outline, as the native Magnification API value. Zero today.
    public static int NativeOutlineFlag(int requested) => 0;

    // True when zones should be drawn: engine on, outline requested, something to draw,
    // a signal present and exclusion is the active protection.
    public static bool ShouldShowOverlay(bool engineEnabled, bool outlineRequested, int zoneCount, bool hasSignal, int activeMode) =>
        engineEnabled && outlineRequested && zoneCount > 0 && hasSignal && activeMode == 1;

    // A zone rectangle mirrored about the vertical midline, the same mirror the preview applies.
    public static NormalizedRect Mirror(NormalizedRect r, bool mirrored) =>
        mirrored ? r with { X = 1f - r.X - r.W } : r;

    // One horizontal pan direction in view space -> protected-content space.
    public static float ContentDeltaX(float screenDeltaX, bool mirrored) =>
        mirrored ? -screenDeltaX : screenDeltaX;

    // A zone rectangle in the drawing view: the preview's content mirroring plus its map into
    // the view. Zones share the preview's normalised coordinates, so here
    // they are drawn exactly where they sit in the preview. Returns (left, top, width, height).
    public static (double X, double Y, double W, double H) ToView(NormalizedRect content,
        bool mirrored, double contentLeft, double contentTop, double contentWidth, double contentHeight)
    {
        // Mirroring comes before scaling, because the flip is defined on the 0..1 content width.
        // For example, X 0.1 and W 0.2 mirror to X 0.7.
        var r = Mirror(content, mirrored);
        // Each axis maps independently into the content rectangle. With content at left 40 and
        // width 800, an X of 0.7 lands at 600.
        return (contentLeft + r.X * contentWidth, contentTop + r.Y * contentHeight,
                r.W * contentWidth, r.H * contentHeight);
    }

    // Where the source frame lands inside a view of the given size: mode 0 fits whole (letterbox),
    // mode 1 fills and crops, mode 2 stretches to the view. Returns (left, top, width, height).
    public static (double X, double Y, double W, double H) ContentRect(double viewWidth, double viewHeight,
        int sourceWidth, int sourceHeight, int stretchMode)
    {
        // A view of one unit or less gets no fitting. Its size is clamped at zero so a collapsed
        // or negative layout never yields a negative rectangle.
        if (viewWidth <= 1 || viewHeight <= 1)
            return (0, 0, Math.Max(viewWidth, 0), Math.Max(viewHeight, 0));
        // An unknown source size can't give an aspect ratio, so it falls back to filling the view,
        // the same as mode 2.
        if (sourceWidth <= 0 || sourceHeight <= 0 || stretchMode == 2)
            return (0, 0, viewWidth, viewHeight);
        var src = (double)sourceWidth / sourceHeight;
        var view = viewWidth / viewHeight;
        // Letterboxing keeps the full width when the source is wider than the view, and cropping
        // keeps it when the source is narrower. Both cases then centre the other axis.
        if (stretchMode == 0 ? src > view : src < view)
        {
            // For a 16:9 source in an 800x800 view with mode 0, h = 450 and the top is 175.
            var h = viewWidth / src;
            return (0, (viewHeight - h) * 0.5, viewWidth, h);
        }
        else
        {
            // For the same source in an 800x800 view with mode 1, w is about 1422 and the left is
            // about -311. A negative left means the overflow is cropped.
            var w = viewHeight * src;
            return ((viewWidth - w) * 0.5, 0, w, viewHeight);
        }
    }
}
