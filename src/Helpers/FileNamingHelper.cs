/*
 * Builds names for recording, screenshot and GIF files from an optional prefix, a sanitized device
 * name and a local timestamp joined by hyphens. Each public method picks an extension from the
 * format and calls one shared builder.
 */
using System;
using System.IO;
using SelvoNor.Models;

namespace SelvoNor.Helpers
{
    public static class FileNamingHelper
    {
        public static string GenerateRecordingFileName(string deviceName, RecordingSettings settings)
        {
            var prefix = settings.FilePrefix;
            // Any container other than MP4 gets the mov extension.
            var extension = settings.Container == ContainerFormat.MP4 ? "mp4" : "mov";
            return GenerateFileName(deviceName, prefix, extension);
        }

        public static string GenerateScreenshotFileName(string deviceName, string prefix = "", ScreenshotFileFormat format = ScreenshotFileFormat.PNG)
        {
            return GenerateFileName(deviceName, prefix, format == ScreenshotFileFormat.JPEG ? "jpg" : "png");
        }

        public static string GenerateGifFileName(string deviceName, string prefix = "")
        {
            return GenerateFileName(deviceName, prefix, "gif");
        }

        private static string GenerateFileName(string deviceName, string prefix, string extension)
        {
            // Sanitize device name
            var sanitized = SanitizeFileName(deviceName);
            // The timestamp goes down to the second, so two files made in the same second with the
            // same prefix and device get the same name.
            var timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            // A null, empty or whitespace prefix is left out, along with its hyphen.
            var name = string.IsNullOrWhiteSpace(prefix)
                ? $"{sanitized}-{timestamp}"
                : $"{prefix}-{sanitized}-{timestamp}";

            return $"{name}.{extension}";
        }

        private static string SanitizeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Each run of invalid characters becomes one underscore, and leading or trailing
            // invalid characters are dropped, so "/a//b/" becomes "a_b".
            return string.Join("_", name.Split(invalid, StringSplitOptions.RemoveEmptyEntries)).Trim();
        }
    }
}
