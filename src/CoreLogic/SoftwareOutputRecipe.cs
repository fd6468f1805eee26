/*
 * Helpers for software-rendered output frames. One checks frame ownership by generation and owner,
 * one does bilinear BGRA resampling, and an immutable recipe record carries the sanitized
 * adjustment values.
 */
using System;
using System.Linq;

namespace SelvoNor.CoreLogic;

internal static class SoftwareOutputFramePolicy
{
    /// <summary>
    /// Owner 0 never owns a frame, even when the current owner is also 0.
    /// </summary>
    internal static bool Owns(long generation, long currentGeneration, ulong owner, ulong currentOwner)
        => generation == currentGeneration && owner != 0 && owner == currentOwner;

    internal static byte[] Resize(byte[] source, int sourceWidth, int sourceHeight, int width, int height, byte[]? destination = null)
    {
        // The checked products throw OverflowException for sizes too large to address.
        if (sourceWidth < 1 || sourceHeight < 1 || width < 1 || height < 1 ||
            source.Length < checked(sourceWidth * sourceHeight * 4))
            throw new ArgumentException("Invalid BGRA layout");
        // Equal sizes return the source array itself, and any destination is left untouched.
        if (sourceWidth == width && sourceHeight == height) return source;
        // A caller-supplied destination is reused when long enough, avoiding an allocation per
        // frame.
        var result = destination ?? new byte[checked(width * height * 4)];
        if (result.Length < checked(width * height * 4)) throw new ArgumentException("Short output buffer");
        for (var y = 0; y < height; y++)
        {
            // Pixel centres are aligned, then clamped at the edges. Example: source height 4 and
            // height 2 give sy 0.5 for y 0, so rows 0 and 1 are blended equally.
            var sy = Math.Clamp((y + .5) * sourceHeight / height - .5, 0, sourceHeight - 1);
            var y0 = (int)sy; var y1 = Math.Min(y0 + 1, sourceHeight - 1); var ty = sy - y0;
            for (var x = 0; x < width; x++)
            {
                var sx = Math.Clamp((x + .5) * sourceWidth / width - .5, 0, sourceWidth - 1);
                var x0 = (int)sx; var x1 = Math.Min(x0 + 1, sourceWidth - 1); var tx = sx - x0;
                var destinationOffset = (y * width + x) * 4;
                for (var channel = 0; channel < 4; channel++)
                {
                    var top = source[(y0 * sourceWidth + x0) * 4 + channel] * (1 - tx) + source[(y0 * sourceWidth + x1) * 4 + channel] * tx;
                    var bottom = source[(y1 * sourceWidth + x0) * 4 + channel] * (1 - tx) + source[(y1 * sourceWidth + x1) * 4 + channel] * tx;
                    // Each of the four channels is blended, rounded and clamped to a byte.
                    result[destinationOffset + channel] = (byte)Math.Clamp((int)Math.Round(top * (1 - ty) + bottom * ty), 0, 255);
                }
            }
        }
        return result;
    }
}

internal sealed record SoftwareOutputRecipe(byte[]? Bytes, float Strength, float Smoothing, long Revision)
{
    /// <summary>
    /// No bytes and zero strength and smoothing.
    /// </summary>
    internal static SoftwareOutputRecipe Neutral { get; } = new(null, 0, 0, 0);
    /// <summary>
    /// Bytes are copied, strength is clamped to 0–1 and smoothing to 0–0.6. Non-finite values
    /// become 0.
    /// </summary>
    internal static SoftwareOutputRecipe Create(byte[]? bytes, float strength, float smoothing, long revision)
        => new(
            bytes?.ToArray(),
            float.IsFinite(strength) ? Math.Clamp(strength, 0, 1) : 0,
            float.IsFinite(smoothing) ? Math.Clamp(smoothing, 0, .6f) : 0,
            revision);
}
