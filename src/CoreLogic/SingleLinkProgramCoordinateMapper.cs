/*
 * Maps a point in the visible viewport back to normalized 0..1 source-image coordinates, using a
 * snapshot of the program layout. The point is scaled into program units and checked against the
 * layer. It is then placed inside the displayed image rectangle, which depends on stretch, fill or
 * fit mode. Finally mirroring and quarter turns are undone and the result is mapped into the crop
 * window. Any invalid input or out-of-bounds point yields false.
 */
using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// 節目畫面當下的媒體配置快照；圖層與裁切座標以 0 到 1 的比例表示。
/// </summary>
internal readonly record struct SingleLinkProgramTransformSnapshot(
    double ProgramWidth,
    double ProgramHeight,
    double SourceWidth,
    double SourceHeight,
    double LayerX,
    double LayerY,
    double LayerWidth,
    double LayerHeight,
    bool Fill,
    bool Stretched,
    bool Mirrored,
    bool VerticallyMirrored,
    int QuarterTurns,
    double CropX,
    double CropY,
    double CropWidth,
    double CropHeight);

/// <summary>
/// 把可見檢視座標回算到來源影像的歸一化座標（僅媒體座標，未轉系統像素）。
/// </summary>
internal static class SingleLinkProgramCoordinateMapper
{
    /// <summary>
    /// 將可見檢視座標轉成歸一化影像比例；任一不可反演或離開可見圖層時排除。
    /// </summary>
    internal static bool TryMapNormalized(
        SingleLinkProgramTransformSnapshot transform,
        double viewportWidth,
        double viewportHeight,
        double pointX,
        double pointY,
        out double normalizedX,
        out double normalizedY)
    {
        // The outputs are zeroed before any check so every false return leaves them defined.
        normalizedX = 0;
        normalizedY = 0;
        if (!IsValid(transform) ||
            !IsPositiveFinite(viewportWidth) ||
            !IsPositiveFinite(viewportHeight) ||
            !double.IsFinite(pointX) ||
            !double.IsFinite(pointY) ||
            pointX < 0 || pointX > viewportWidth ||
            pointY < 0 || pointY > viewportHeight) return false;

        // Viewport pixels become program units, so the layer's fractional rectangle can be
        // compared directly against the point.
        var x = pointX / viewportWidth * transform.ProgramWidth;
        var y = pointY / viewportHeight * transform.ProgramHeight;
        var layerLeft = transform.LayerX * transform.ProgramWidth;
        var layerTop = transform.LayerY * transform.ProgramHeight;
        var layerWidth = transform.LayerWidth * transform.ProgramWidth;
        var layerHeight = transform.LayerHeight * transform.ProgramHeight;
        // Edges are inclusive; a point exactly on the layer border still maps.
        if (x < layerLeft || x > layerLeft + layerWidth ||
            y < layerTop || y > layerTop + layerHeight) return false;

        var sourceX = transform.CropX;
        var sourceY = transform.CropY;
        var sourceW = transform.CropWidth;
        var sourceH = transform.CropHeight;
        // Odd quarter turns swap the source's on-screen width and height, so the displayed aspect
        // uses height for width and the reverse.
        var normalized = (transform.QuarterTurns & 1) != 0;
        var sourceDisplayWidth = normalized
            ? transform.SourceHeight * sourceH
            : transform.SourceWidth * sourceW;
        var sourceDisplayHeight = normalized
            ? transform.SourceWidth * sourceW
            : transform.SourceHeight * sourceH;
        var displayLeft = layerLeft;
        var displayTop = layerTop;
        double displayWidth;
        double displayHeight;

        // Stretch fills the layer exactly with the crop and ignores the aspect ratio, so no offset
        // or window change is needed.
        if (transform.Stretched)
        {
            displayWidth = layerWidth;
            displayHeight = layerHeight;
        }
        else if (transform.Fill)
        {
            // Fill scales by the larger ratio so the image covers the layer, then narrows the crop
            // to the part left visible and centers it. For example, a full 1920x1080 source in a
            // 1000x1000 layer gives scale 0.926 and a visible width fraction of 0.5625, so sourceX
            // becomes 0.21875 and sourceH stays 1.
            var scale = Math.Max(
                layerWidth / sourceDisplayWidth,
                layerHeight / sourceDisplayHeight);
            var visibleWidth = normalized ? layerHeight : layerWidth;
            var visibleHeight = normalized ? layerWidth : layerHeight;
            var visibleSourceWidth = transform.SourceWidth * scale;
            var visibleSourceHeight = transform.SourceHeight * scale;
            sourceX += (sourceW - visibleWidth / visibleSourceWidth) / 2;
            sourceY += (sourceH - visibleHeight / visibleSourceHeight) / 2;
            sourceW = visibleWidth / visibleSourceWidth;
            sourceH = visibleHeight / visibleSourceHeight;
            displayWidth = layerWidth;
            displayHeight = layerHeight;
        }
        else
        {
            // Fit scales by the smaller ratio and centers the result. A 1920x1080 source in a
            // 1000x1000 layer displays at 1000x562.5, with its top offset by 218.75.
            var scale = Math.Min(
                layerWidth / sourceDisplayWidth,
                layerHeight / sourceDisplayHeight);
            displayWidth = sourceDisplayWidth * scale;
            displayHeight = sourceDisplayHeight * scale;
            displayLeft += (layerWidth - displayWidth) / 2;
            displayTop += (layerHeight - displayHeight) / 2;
            // Points in the letterbox bars are inside the layer but outside the image, so they are
            // rejected.
            if (x < displayLeft || x > displayLeft + displayWidth ||
                y < displayTop || y > displayTop + displayHeight) return false;
        }

        // These give the point's fraction across the displayed image rectangle; with stretch or
        // fill that rectangle is the whole layer.
        var displayX = (x - displayLeft) / displayWidth;
        var displayY = (y - displayTop) / displayHeight;
        if (!double.IsFinite(displayX) || !double.IsFinite(displayY) ||
            displayX is < 0 or > 1 || displayY is < 0 or > 1) return false;

        // Mirroring is undone before rotation, the reverse of the order the display applies them
        // in. The quarter-turn switch then rotates back to source orientation; with one turn,
        // (0.2, 0.7) becomes (0.7, 0.8).
        if (transform.Mirrored) displayX = 1 - displayX;
        if (transform.VerticallyMirrored) displayY = 1 - displayY;
        (displayX, displayY) = transform.QuarterTurns switch
        {
            1 => (displayY, 1 - displayX),
            2 => (1 - displayX, 1 - displayY),
            3 => (1 - displayY, displayX),
            _ => (displayX, displayY)
        };

        // The point is placed inside the crop window, or inside the narrowed window in fill mode,
        // which gives a source-wide fraction.
        normalizedX = sourceX + displayX * sourceW;
        normalizedY = sourceY + displayY * sourceH;
        return double.IsFinite(normalizedX) && double.IsFinite(normalizedY) &&
            normalizedX is >= 0 and <= 1 &&
            normalizedY is >= 0 and <= 1;
    }

    /// <summary>
    /// All proportions must lie in 0..1, and the layer and crop may overrun the right or bottom
    /// edge by at most 0.001 to absorb rounding.
    /// </summary>
    private static bool IsValid(SingleLinkProgramTransformSnapshot value) =>
        IsPositiveFinite(value.ProgramWidth) &&
        IsPositiveFinite(value.ProgramHeight) &&
        IsPositiveFinite(value.SourceWidth) &&
        IsPositiveFinite(value.SourceHeight) &&
        IsUnitFinite(value.LayerX) &&
        IsUnitFinite(value.LayerY) &&
        IsPositiveFinite(value.LayerWidth) &&
        IsPositiveFinite(value.LayerHeight) &&
        value.LayerX + value.LayerWidth <= 1.001 &&
        value.LayerY + value.LayerHeight <= 1.001 &&
        value.QuarterTurns is >= 0 and <= 3 &&
        IsUnitFinite(value.CropX) &&
        IsUnitFinite(value.CropY) &&
        IsPositiveFinite(value.CropWidth) &&
        IsPositiveFinite(value.CropHeight) &&
        value.CropX + value.CropWidth <= 1.001 &&
        value.CropY + value.CropHeight <= 1.001;

    private static bool IsPositiveFinite(double value) =>
        value > 0 && double.IsFinite(value);

    private static bool IsUnitFinite(double value) =>
        value >= 0 && value <= 1 && double.IsFinite(value);
}
