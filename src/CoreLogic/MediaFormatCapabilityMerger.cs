/*
 * Combines two format lists in order and drops duplicate capabilities.
 */
using System;
using System.Collections.Generic;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

public static class MediaFormatCapabilityMerger
{
    public static List<MediaFormat> Merge(IReadOnlyList<MediaFormat> primary, IReadOnlyList<MediaFormat> secondary)
    {
        ArgumentNullException.ThrowIfNull(primary);
        ArgumentNullException.ThrowIfNull(secondary);
        // Sized for the case where nothing is dropped.
        var merged = new List<MediaFormat>(primary.Count + secondary.Count);
        var capabilities = new HashSet<CapabilityKey>();
        AddUnique(primary, merged, capabilities);
        AddUnique(secondary, merged, capabilities);
        return merged;
    }

    private static void AddUnique(
        IReadOnlyList<MediaFormat> source,
        List<MediaFormat> destination,
        HashSet<CapabilityKey> capabilities)
    {
        foreach (var format in source)
        {
            // Pixel formats compare trimmed and case-insensitively, and null counts as empty, so
            // "nv12 " matches "NV12".
            var pixelFormat = (format.PixelFormat ?? string.Empty).Trim().ToUpperInvariant();
            var key = new CapabilityKey(
                format.Width,
                format.Height,
                format.MinFrameRate,
                format.MaxFrameRate,
                pixelFormat);
            // Primary entries are added first and win; duplicates inside a single list are dropped
            // as well.
            if (!capabilities.Add(key))
                continue;
            destination.Add(format);
        }
    }

    /// <summary>
    /// Only width, height, the frame-rate range and the normalized pixel format decide identity;
    /// any other MediaFormat fields are ignored.
    /// </summary>
    private readonly record struct CapabilityKey(
        int Width,
        int Height,
        double MinFrameRate,
        double MaxFrameRate,
        string PixelFormat);
}
