/*
 * Turns a source frame size and a view size into drawable overlay geometry. GuideGeometry.Layout
 * places the source rectangle by fit, fill or stretch, then adds composition lines, safe-area
 * boxes, a centre cross and matte bars. The scanline and LCD helpers take such a rectangle and
 * clip evenly spaced lines to the view. HardwareGiftPromptPolicy is an unrelated pure predicate.
 * Every member is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>A straight guide segment in view logical coordinates.</summary>
public readonly record struct GuideSegment(GuidePoint From, GuidePoint To);
/// <summary>Drawing coordinates for one source rectangle, with its guide lines and matte masks.</summary>
public sealed record GuideLayout(GuideRect Source, List<GuideSegment> Lines, List<GuideRect> Masks);
/// <summary>UI-free source-to-view guide geometry.</summary>
public static class GuideGeometry {
    /// <summary>Returns drawable logical geometry for the supplied view, or null when the input is invalid.</summary>
    public static GuideLayout? Layout(double width, double height, double sourceWidth, double sourceHeight, string mode, GuideConfiguration config) {
        // The result is null when the configuration is invalid, when any dimension is non-finite,
        // zero or negative, or when the mode is not one of the three strings.
        if (!config.IsValid || new[] { width, height, sourceWidth, sourceHeight }.Any(v => !double.IsFinite(v) || v <= 0) || mode is not ("fit" or "fill" or "stretch")) return null;
        // Fill takes the larger scale so the source covers the view and may be cropped. Fit takes
        // the smaller so it stays whole. Example: a 1920x1080 view with a 1000x1000 source gives
        // fit 1.08, which is 1080x1080, and fill 1.92, which is 1920x1920.
        double factor = mode == "fill" ? Math.Max(width / sourceWidth, height / sourceHeight) : Math.Min(width / sourceWidth, height / sourceHeight);
        double layoutWidth = mode == "stretch" ? width : sourceWidth * factor, layoutHeight = mode == "stretch" ? height : sourceHeight * factor;
        // Extreme ratios can overflow to infinity, so the result is rejected instead of producing
        // unusable geometry.
        if (!double.IsFinite(layoutWidth) || !double.IsFinite(layoutHeight)) return null;
        // The rectangle is centred, so in fill mode its offset goes negative. In the example
        // above, Y = (1080 - 1920) / 2 = -420.
        GuideRect rectangle = new((width - layoutWidth) / 2, (height - layoutHeight) / 2, layoutWidth, layoutHeight);
        GuideLayout result = new(rectangle, new(), new());
        // Both helpers append to result.Lines, and Box adds the four edges in clockwise order.
        void Line(double x1, double y1, double x2, double y2) => result.Lines.Add(new(new(x1, y1), new(x2, y2)));
        void Box(GuideRect b) { Line(b.X,b.Y,b.Right,b.Y); Line(b.Right,b.Y,b.Right,b.Bottom); Line(b.Right,b.Bottom,b.X,b.Bottom); Line(b.X,b.Bottom,b.X,b.Y); }
        if (config.Grid is 1 or 2) {
            // Grid 1 gives thirds. Grid 2 gives the golden-ratio split, about 0.382, so its lines
            // fall at 0.382 and 0.618 of each side.
            double f = config.Grid == 1 ? 1/3.0 : (3-Math.Sqrt(5))/2;
            foreach (var p in new[] { f, 1 - f }) { Line(rectangle.X + layoutWidth * p, rectangle.Y, rectangle.X + layoutWidth * p, rectangle.Bottom); Line(rectangle.X, rectangle.Y + layoutHeight * p, rectangle.Right, rectangle.Y + layoutHeight * p); }
        } else if (config.Grid == 3) { Line(rectangle.X, rectangle.Y, rectangle.Right, rectangle.Bottom); Line(rectangle.Right, rectangle.Y, rectangle.X, rectangle.Bottom); }
        // Safe is a bit mask: bit 1 adds a 90% box and bit 2 adds an 80% box, and both can be
        // drawn together. For a layout width of 1000, the 90% box is inset 50 on each side.
        foreach (var safe in new[] { (1, .9d), (2, .8d) }) if ((config.Safe & safe.Item1) != 0) Box(new(rectangle.X + layoutWidth * (1 - safe.Item2) / 2, rectangle.Y + layoutHeight * (1 - safe.Item2) / 2, layoutWidth * safe.Item2, layoutHeight * safe.Item2));
        // Each arm of the cross is 2.5% of the shorter side, so a 1080-high layout gets 27-unit
        // arms.
        if (config.Center) { double size = Math.Min(layoutWidth, layoutHeight) * .025; Line(rectangle.MidX - size, rectangle.MidY, rectangle.MidX + size, rectangle.MidY); Line(rectangle.MidX, rectangle.MidY - size, rectangle.MidX, rectangle.MidY + size); }
        if (config.Matte != 0) {
            // The table entries are width-to-height ratios for matte indexes 1 to 4. Index 0 never
            // reaches this line.
            double ratio = new[] { 0, 1, .8, .5625, 2.39 }[config.Matte];
            // This fits the largest rectangle of that ratio inside the layout. With 1920x1080 and
            // 2.39, width2 is 1920 and height2 is about 803.3, which leaves bars about 138.3 high.
            double width2 = Math.Min(layoutWidth, layoutHeight * ratio), height2 = Math.Min(layoutHeight, layoutWidth / ratio);
            GuideRect center = new(rectangle.MidX - width2 / 2, rectangle.MidY - height2 / 2, width2, height2);
            // Top, bottom, left and right bars are built, and empty ones are dropped, so only
            // letterbox or pillarbox bars remain.
            result.Masks.AddRange(new[] { new GuideRect(rectangle.X, rectangle.Y, layoutWidth, center.Y - rectangle.Y), new GuideRect(rectangle.X, center.Bottom, layoutWidth, rectangle.Bottom - center.Bottom), new GuideRect(rectangle.X, center.Y, center.X - rectangle.X, height2), new GuideRect(center.Right, center.Y, rectangle.Right - center.Right, height2) }.Where(b => b.Width > 0 && b.Height > 0));
            Box(center);
        }
        return result;
    }
}

/// <summary>Scanline guides for a source rectangle in view logical coordinates.</summary>
public static class ScanlineGeometry {
    /// <summary>Returns horizontal scanlines clipped to the view, at most 360 of them.</summary>
    public static IReadOnlyList<GuideSegment> Lines(GuideRect source, double width, double height) {
        if (new[] { source.X, source.Y, source.Width, source.Height, width, height }.Any(v=>!double.IsFinite(v)) || width <= 0 || height <= 0) return Array.Empty<GuideSegment>();
        double left = Math.Max(0.0, source.X), right = Math.Min(width, source.Right), top = Math.Max(0.0, source.Y), bottom = Math.Min(height, source.Bottom);
        if (right <= left || bottom <= top) return Array.Empty<GuideSegment>();
        // The pitch is at least 4, or a span divided by 360, which caps the count at 360. A
        // 1000-unit span gives pitch 4 and 250 lines.
        double pitch = Math.Max(4, (bottom - top) / 360), count = Math.Min(360, Math.Ceiling((bottom - top) / pitch));
        return Enumerable.Range(0, (int)count).Select(i => new GuideSegment(new(left, top + i * pitch), new(right, top + i * pitch))).ToArray();
    }
}
/// <summary>LCD grid guides for a source rectangle in view logical coordinates.</summary>
public static class LCDGridGeometry {
    /// <summary>Returns horizontal and vertical LCD grid lines clipped to the view, at most 360 in each direction.</summary>
    public static IReadOnlyList<GuideSegment> Lines(GuideRect source, double width, double height) {
        if (new[] { source.X, source.Y, source.Width, source.Height, width, height }.Any(v => !double.IsFinite(v)) || width <= 0 || height <= 0) return Array.Empty<GuideSegment>();
        double left = Math.Max(0.0, source.X), right = Math.Min(width, source.Right), top = Math.Max(0.0, source.Y), bottom = Math.Min(height, source.Bottom);
        if (right <= left || bottom <= top) return Array.Empty<GuideSegment>();
        // One pitch serves both axes, taken from the larger span, so the cells are square. A
        // 1920x1080 clip gives pitch 6, with 180 rows and 320 columns.
        double pitch = Math.Max(6.0, Math.Max(right - left, bottom - top) / 360.0);
        int rows = (int)Math.Min(360, Math.Ceiling((bottom - top) / pitch)), cols = (int)Math.Min(360, Math.Ceiling((right - left) / pitch));
        // All horizontal rows come first, followed by the vertical columns.
        return Enumerable.Range(0, rows).Select(i => new GuideSegment(new(left, top + i * pitch), new(right, top + i * pitch))).Concat(Enumerable.Range(0, cols).Select(i => new GuideSegment(new(left + i * pitch, top), new(left + i * pitch, bottom)))).ToArray();
    }
}

/// <summary>Decides whether to show the hardware gift prompt: own device, no hardware gift on the account, not shown before.</summary>
public static class HardwareGiftPromptPolicy {
    public const string ShownSettingKey = "hardware_gift_prompt_shown_v3";
    public static bool ShouldShow(bool isPririliaDevice, bool accountHasHardwareGift, bool alreadyShown) => isPririliaDevice && !accountHasHardwareGift && !alreadyShown;
    /// <summary>
    /// A null sourceId returns false. Otherwise source must equal "hardware" exactly and sourceId
    /// must start with one of the two prefixes, compared ordinally.
    /// </summary>
    public static bool IsHardwareOrderGift(string? source, string? sourceId) => source == "hardware" && sourceId is not null && (sourceId.StartsWith("store-order:", StringComparison.Ordinal) || sourceId.StartsWith("syrofen:", StringComparison.Ordinal));
}
