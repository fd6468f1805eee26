using System;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Normalizes capture subtype names to their canonical upper-case spelling.
    /// </summary>
    public static class MediaCaptureSubtypePolicy
    {
        public static string Canonicalize(string? subtype)
        {
            // Null becomes empty; for example " yuyv " maps to "YUY2" and "mjpeg" to "MJPG", and
            // anything else is just trimmed and upper-cased.
            var canonical = (subtype ?? string.Empty).Trim().ToUpperInvariant();
            return canonical switch
            {
                "YUYV" => "YUY2",
                "MJPEG" => "MJPG",
                _ => canonical
            };
        }
    }
}
