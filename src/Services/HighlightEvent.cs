/*
 * Describes one detected highlight: when and why it fired, the path of its clip, whether handling
 * was deferred, and a thumbnail snapshot that can be dropped later. FrameCapture is kept only as a
 * property that always reads null and ignores writes.
 */
using System;
using CoreImage = SelvoNor.CoreLogic.HighlightThumbnailSnapshot;
using CaptureSessionSnapshot = SelvoNor.CoreLogic.CaptureSessionSnapshot;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

/// <summary>
/// 하이라이트 이벤트 기록
/// </summary>
public sealed class HighlightEvent
{
    public DateTime Timestamp { get; init; }
    public HighlightType Type { get; init; }
    public string Reason { get; init; } = "";
    /// <summary>
    /// Always null; thumbnail-only snapshots are kept in <see cref="ThumbnailSnapshot"/>.
    /// </summary>
    [Obsolete("Highlight events no longer retain full-resolution SoftwareBitmap frames.")]
    public SoftwareBitmap? FrameCapture { get => null; set { } }
    public string? ClipPath { get; set; }
    public bool DeferredToPostSession { get; init; }
    public bool DeferredToRolling { get; init; }
    internal CaptureSessionSnapshot? CaptureSession { get; init; }

    private CoreImage? _thumbnailSnapshot;

    internal CoreImage? ThumbnailSnapshot
    {
        // This is a Volatile read, so after ReleaseThumbnail atomically swaps the field to null, a
        // reader on another thread gets null rather than a stale snapshot.
        get => System.Threading.Volatile.Read(ref _thumbnailSnapshot);
        init => _thumbnailSnapshot = value;
    }
    internal void ReleaseThumbnail() =>
        System.Threading.Interlocked.Exchange(ref _thumbnailSnapshot, null);
}
