using System;

namespace SelvoNor.Studio;

/// <summary>The shown share of a picture's source (its crop) and whether its frame may change shape freely.</summary>
internal readonly record struct StudioPictureDimensions(float Width, float Height, bool Stretched);

/// <summary>The outcome of one geometry gesture: the new layout, or the text key of why it was refused.</summary>
internal readonly record struct StudioPictureGeometryResult(bool Ok, StudioLayout Geometry, string Reason);

/// <summary>
/// Picture placement and crop rules of the studio's Edit draft: moves stay inside the frame, resizes keep the
/// opposite edge fixed (corners keep the picture's shape unless it is stretched), and crop insets per edge
/// (left, right, top, bottom) always leave at least 1% of the source visible.
/// </summary>
internal static class StudioPictureGeometry
{
    internal const string InvalidReason = "s_025d1e2b8a";

    internal static StudioPictureGeometryResult Move(StudioLayout start, float dx, float dy)
    {
        if (!start.IsValid || !float.IsFinite(dx) || !float.IsFinite(dy)) return new(false, start, InvalidReason);
        return new(true, start with
        {
            X = Math.Clamp(start.X + dx, 0f, Math.Max(0f, 1f - start.Width)),
            Y = Math.Clamp(start.Y + dy, 0f, Math.Max(0f, 1f - start.Height))
        }, "");
    }

    internal static StudioPictureGeometryResult Resize(StudioLayout start, StudioPictureDimensions picture,
        int horizontal, int vertical, float dx, float dy)
    {
        if (picture.Width <= 0 || picture.Height <= 0) return new(false, start, InvalidReason);
        try
        {
            return new(true, start.Resize(dx, dy, horizontal, vertical, !picture.Stretched), "");
        }
        catch (ArgumentException)
        {
            return new(false, start, InvalidReason);
        }
    }

    /// <summary>Replaces one of X, Y, Width, Height (field 0-3) with <paramref name="value"/> (a fraction of the frame).</summary>
    internal static bool TryReplace(StudioLayout layout, int field, float value, out StudioLayout geometry, out string reason)
    {
        geometry = layout;
        reason = "";
        try
        {
            geometry = layout.SetPercent(field, value * 100d);
            return true;
        }
        catch (ArgumentException)
        {
            reason = InvalidReason;
            return false;
        }
    }

    /// <summary>Sets the inset of one edge (0 left, 1 right, 2 top, 3 bottom) to <paramref name="inset"/>, a fraction of the source.</summary>
    internal static StudioSceneLayer Crop(StudioSceneLayer layer, int edge, double inset)
    {
        if (!double.IsFinite(inset) || edge is < 0 or > 3) return layer;
        var value = (float)Math.Clamp(inset, 0d, .99d);
        float left = layer.CropX, right = 1f - layer.CropX - layer.CropWidth;
        float top = layer.CropY, bottom = 1f - layer.CropY - layer.CropHeight;
        switch (edge)
        {
            case 0: left = Math.Min(value, Math.Max(0f, .99f - right)); break;
            case 1: right = Math.Min(value, Math.Max(0f, .99f - left)); break;
            case 2: top = Math.Min(value, Math.Max(0f, .99f - bottom)); break;
            default: bottom = Math.Min(value, Math.Max(0f, .99f - top)); break;
        }
        return layer with { CropX = left, CropWidth = 1f - left - right, CropY = top, CropHeight = 1f - top - bottom };
    }
}
