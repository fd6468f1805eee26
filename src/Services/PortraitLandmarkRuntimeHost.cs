/*
 * Builds one shared landmark runtime for the app and a Windows face-detection provider for it. The
 * runtime gets the provider factory as a delegate along with the current tick count. The factory
 * returns null when the OS cannot detect faces on Gray8 bitmaps. The provider turns a Gray8
 * request into a bitmap, detects faces, normalizes each box and keeps at most four of the largest.
 * TryLogDiagnostics drains the runtime's windowed counters and logs them as one line.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.FaceAnalysis;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// One runtime for the whole application. The face detector provider is created
/// through a factory handed to the runtime.
/// </summary>
internal static class PortraitLandmarkRuntimeHost
{
    /// <summary>
    /// Built on first use of this class; the factory is passed uncalled, so creating a detector is
    /// left to the runtime.
    /// </summary>
    internal static PortraitLandmarkRuntime Shared { get; } =
        new(CreateProviderAsync, Environment.TickCount64);

    private static async ValueTask<IPortraitLandmarkProvider?> CreateProviderAsync(
        CancellationToken cancellationToken)
    {
        // Unsupported hardware or pixel format gives a null provider instead of an exception.
        if (!FaceDetector.IsSupported ||
            !FaceDetector.IsBitmapPixelFormatSupported(BitmapPixelFormat.Gray8))
            return null;
        // Checked before the WinRT call so a cancelled request never starts creating a detector.
        cancellationToken.ThrowIfCancellationRequested();
        var detector = await FaceDetector.CreateAsync()
            .AsTask(cancellationToken)
            .ConfigureAwait(false);
        return detector is null ? null : new WindowsFaceBoxLandmarkProvider(detector);
    }

    /// <summary>
    /// Emits one redacted aggregate landmark line when the bounded window has
    /// signal. Deliberately UI-thread callable wherever the normal runtime
    /// pulse runs; it does no photo I/O and holds no capture lock.
    /// </summary>
    internal static void TryLogDiagnostics(string component)
    {
        // Nothing is logged when no snapshot was drained or the window saw no activity.
        if (!Shared.TryDrainDiagnostics(Environment.TickCount64, out var snapshot) ||
            !snapshot.HasActivity)
        {
            return;
        }
        // Only counts and maxima are written, with no pixel data or face coordinates.
        Logger.Log(component,
            $"landmark_runtime window_ms={snapshot.WindowMs} runs={snapshot.Runs} success={snapshot.Successes} " +
            $"busy={snapshot.Busy} unavailable={snapshot.Unavailable} invalid={snapshot.Invalid} " +
            $"cancelled={snapshot.Cancelled} failed={snapshot.Failed} input_pixels_max={snapshot.InputPixelsMax} " +
            $"elapsed_max_ms={snapshot.ElapsedMaxMs}");
    }
}

internal sealed class WindowsFaceBoxLandmarkProvider : IPortraitLandmarkProvider
{
    /// <summary>
    /// The same id goes into the descriptor and into every result this provider returns.
    /// </summary>
    internal const string Id = "windows-faceanalysis-box";
    private readonly FaceDetector _detector;

    public WindowsFaceBoxLandmarkProvider(FaceDetector detector)
    {
        _detector = detector;
        // Reports face bounds only: results carry boxes but no landmark points.
        Descriptor = new PortraitLandmarkProviderDescriptor(
            1, Id,
            "windows.media.faceanalysis/os",
            PortraitLandmarkCapabilities.FaceBounds, 320);
    }

    public PortraitLandmarkProviderDescriptor Descriptor { get; }

    public async ValueTask<PortraitLandmarkResult> AnalyzeAsync(
        PortraitLandmarkRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var bytes = request.Gray8;
        // An array-backed buffer is reused in place at its offset, and anything else is copied.
        // For example, a 320x240 slice starting at index 100 of a larger array becomes
        // AsBuffer(array, 100, 76800).
        var owned = System.Runtime.InteropServices.MemoryMarshal.TryGetArray(bytes, out var segment) && segment.Array is not null;
        byte[] array;
        int offset;
        if (owned)
        {
            array = segment.Array!;
            offset = segment.Offset;
        }
        else
        {
            array = bytes.ToArray();
            offset = 0;
        }
        // Disposed by the using declaration when the method returns, after detection has finished.
        using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(
            System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(array, offset, bytes.Length),
            BitmapPixelFormat.Gray8, request.Width, request.Height,
            BitmapAlphaMode.Ignore);
        // AsTask attaches the token so the await can be cancelled.
        var faces = await _detector.DetectFacesAsync(bitmap)
            .AsTask(cancellationToken).ConfigureAwait(false);
        // Boxes that Normalize rejects are dropped. Each face that remains gets confidence 1 and
        // no points. Faces are ordered by normalized area, so areas 0.01, 0.25 and 0.04 come out
        // as 0.25, 0.04, 0.01 before the first four are kept.
        var landmarks = faces
            .Select(face => SelvoNor.CoreLogic.PortraitBeautyPolicy.Normalize(
                (float)face.FaceBox.X,
                (float)face.FaceBox.Y,
                (float)face.FaceBox.Width,
                (float)face.FaceBox.Height,
                request.Width, request.Height))
            .Where(face => face is not null)
            .Select(face => new PortraitLandmarkFace(
                face!.Value, 1f, Array.Empty<PortraitLandmarkPoint>()))
            // No classifier score is exposed by this API, so faces are
            // ranked by area rather than by a fabricated score.
            .OrderByDescending(face => face.Bounds.Width * face.Bounds.Height)
            .Take(4)
            .ToArray();
        // Echoes the request identity so the caller can match the result to its request.
        return new PortraitLandmarkResult(
            1, request.Identity, Id,
            PortraitLandmarkCapabilities.FaceBounds, landmarks);
    }
}
