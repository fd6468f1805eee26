using System;

namespace SelvoNor.CoreLogic {
    /// <summary>One calculated highlight sample dimension, in pixels.</summary>
    public readonly record struct HighlightFrameSampleSize(int Width, int Height) {
        /// <summary>Bytes in this sample when each pixel occupies four BGRA bytes.</summary>
        public int ByteLength => checked(Width * Height * 4);
    }

    /// <summary>A BGRA highlight thumbnail with its dimensions.</summary>
    internal sealed record HighlightThumbnailSnapshot(int Width, int Height, byte[] Bgra) {
        internal int ByteCount => Bgra.Length;
    }
}
