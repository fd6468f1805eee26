/*
 * Maps a point in a viewport that shows the program output back to normalized 0–1 coordinates in
 * the source image. It undoes, in order, the viewport-to-program scaling, the layer placement, the
 * stretch, fill or fit scaling, mirroring, quarter-turn rotation and cropping. The check runs on a
 * validated snapshot, and the mapping fails whenever the point falls outside the layer or outside
 * the letterboxed picture. Any such failure returns false.
 */
using System;

namespace SelvoNor.CoreLogic;

internal static class SingleLinkProgramCoordinateMapper
{
    internal static bool TryMapNormalized(
        SingleLinkProgramTransformSnapshot transform,
        double viewportWidth,
        double viewportHeight,
        double pointX,
        double pointY,
        out double normalizedX,
        out double normalizedY)
    {
        // Outputs are zeroed first, so each early false return leaves (0, 0).
        normalizedX = normalizedY = 0;
        if (!IsValid(transform) ||
            !IsPositiveFinite(viewportWidth) || !IsPositiveFinite(viewportHeight) ||
            !double.IsFinite(pointX) || !double.IsFinite(pointY) ||
            pointX < 0 || pointX > viewportWidth || pointY < 0 || pointY > viewportHeight)
        {
            return false;
        }

        // Example: a viewport 800 wide, a program 1920 wide and pointX 400 give programX 960.
        var programX = pointX / viewportWidth * transform.ProgramWidth;
        var programY = pointY / viewportHeight * transform.ProgramHeight;
        // Layer fields are fractions of the program size and are turned into program pixels here;
        // crop fields stay normalized to the source.
        var layerX = transform.LayerX * transform.ProgramWidth;
        var layerY = transform.LayerY * transform.ProgramHeight;
        var layerWidth = transform.LayerWidth * transform.ProgramWidth;
        var layerHeight = transform.LayerHeight * transform.ProgramHeight;
        if (programX < layerX || programX > layerX + layerWidth ||
            programY < layerY || programY > layerY + layerHeight)
        {
            return false;
        }

        var cropX = transform.CropX;
        var cropY = transform.CropY;
        var cropWidth = transform.CropWidth;
        var cropHeight = transform.CropHeight;
        // Odd quarter turns swap axes; a 1920x1080 source with full crop and QuarterTurns 1
        // displays as 1080x1920.
        var rotated = (transform.QuarterTurns & 1) != 0;
        var displayWidth = rotated ? transform.SourceHeight * cropHeight : transform.SourceWidth * cropWidth;
        var displayHeight = rotated ? transform.SourceWidth * cropWidth : transform.SourceHeight * cropHeight;
        var renderX = layerX;
        var renderY = layerY;
        double renderWidth, renderHeight;

        // Stretched ignores aspect ratio, so the rendered picture is exactly the layer.
        if (transform.Stretched)
        {
            renderWidth = layerWidth;
            renderHeight = layerHeight;
        }
        else if (transform.Fill)
        {
            // Fill scales to cover the layer, then shrinks the crop symmetrically to the visible
            // part. Example: a 1000x1000 source, full crop and a 2000x1000 layer give scale 2,
            // visible width 1 and visible height 0.5, so cropY becomes 0.25.
            var scale = Math.Max(layerWidth / displayWidth, layerHeight / displayHeight);
            // When rotated, the layer's height spans the source width, hence the swapped layer
            // dimensions.
            var visibleWidth = (rotated ? layerHeight : layerWidth) / (transform.SourceWidth * scale);
            var visibleHeight = (rotated ? layerWidth : layerHeight) / (transform.SourceHeight * scale);
            cropX += (cropWidth - visibleWidth) / 2;
            cropY += (cropHeight - visibleHeight) / 2;
            cropWidth = visibleWidth;
            cropHeight = visibleHeight;
            renderWidth = layerWidth;
            renderHeight = layerHeight;
        }
        else
        {
            // Fit uses the largest scale that shows the whole picture, centred. Example: a
            // 2000x1000 layer and a 1000x1000 display give scale 1, with renderX = layerX + 500.
            // Points in the side bars then return false.
            var scale = Math.Min(layerWidth / displayWidth, layerHeight / displayHeight);
            renderWidth = displayWidth * scale;
            renderHeight = displayHeight * scale;
            renderX += (layerWidth - renderWidth) / 2;
            renderY += (layerHeight - renderHeight) / 2;
            if (programX < renderX || programX > renderX + renderWidth ||
                programY < renderY || programY > renderY + renderHeight)
            {
                return false;
            }
        }

        // Position relative to the rendered picture, in 0–1 when the point is on it.
        var displayX = (programX - renderX) / renderWidth;
        var displayY = (programY - renderY) / renderHeight;
        if (!double.IsFinite(displayX) || !double.IsFinite(displayY) ||
            displayX < 0 || displayX > 1 || displayY < 0 || displayY > 1)
        {
            return false;
        }
        // Mirroring is undone in display space before the quarter-turn switch maps back to source
        // orientation. For example, QuarterTurns 1 maps display (0, 0) to (0, 1).
        if (transform.Mirrored) displayX = 1 - displayX;
        if (transform.VerticallyMirrored) displayY = 1 - displayY;
        (displayX, displayY) = transform.QuarterTurns switch
        {
            1 => (displayY, 1 - displayX),
            2 => (1 - displayX, 1 - displayY),
            3 => (1 - displayY, displayX),
            _ => (displayX, displayY)
        };

        // Example: cropX 0.25, cropWidth 0.5 and displayX 0.5 give normalizedX 0.5.
        normalizedX = cropX + displayX * cropWidth;
        normalizedY = cropY + displayY * cropHeight;
        // On this false path the outputs keep their computed values rather than zeros.
        return double.IsFinite(normalizedX) && double.IsFinite(normalizedY) &&
               normalizedX is >= 0 and <= 1 && normalizedY is >= 0 and <= 1;
    }

    /// <summary>
    /// Requires positive finite sizes, positions in 0–1 and QuarterTurns 0–3. Layer and crop
    /// rectangles may pass 1 by at most 0.001.
    /// </summary>
    private static bool IsValid(SingleLinkProgramTransformSnapshot value)
    {
        return IsPositiveFinite(value.ProgramWidth) && IsPositiveFinite(value.ProgramHeight) &&
               IsPositiveFinite(value.SourceWidth) && IsPositiveFinite(value.SourceHeight) &&
               IsUnitFinite(value.LayerX) && IsUnitFinite(value.LayerY) &&
               IsPositiveFinite(value.LayerWidth) && IsPositiveFinite(value.LayerHeight) &&
               value.LayerX + value.LayerWidth <= 1.001 && value.LayerY + value.LayerHeight <= 1.001 &&
               value.QuarterTurns is >= 0 and <= 3 &&
               IsUnitFinite(value.CropX) && IsUnitFinite(value.CropY) &&
               IsPositiveFinite(value.CropWidth) && IsPositiveFinite(value.CropHeight) &&
               value.CropX + value.CropWidth <= 1.001 && value.CropY + value.CropHeight <= 1.001;
    }
    private static bool IsPositiveFinite(double value) => value > 0 && double.IsFinite(value);
    private static bool IsUnitFinite(double value) => value >= 0 && value <= 1 && double.IsFinite(value);
}
