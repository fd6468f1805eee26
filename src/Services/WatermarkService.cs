/*
 * Burns a shared brand artwork into a recorded video or a screenshot, and replaces the file at the
 * given path only once a complete result exists. Both methods size the overlay with
 * StudioWatermarkLayout.Measure from the media's pixel size. Each renders to a uniquely named file
 * in the same directory and then moves it over the original. The artwork bytes are loaded once and
 * shared by both methods. On any exception the error is logged and reported, leftover files are
 * removed, and the same input path is returned either way.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using SelvoNor.CoreLogic;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;

namespace SelvoNor.Services;

public sealed class WatermarkService
{
    /// <summary>
    /// The artwork is read from the app's Assets folder on first access and then reused; the video
    /// path copies these bytes to disk, while the image path decodes them from memory.
    /// </summary>
    static readonly System.Lazy<byte[]> Artwork = new(() => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Assets", "elrerio-watermark-v2.png")));

    public async Task<string> ApplyWatermarkAsync(string videoFilePath)
    {
        // These are declared outside the try so the finally block can delete whichever file still
        // exists; each is set to null once it no longer needs cleanup.
        string? temporary = null;
        string? staged = null;
        try
        {
            var sourceFile = await StorageFile.GetFileFromPathAsync(videoFilePath);
            var sourceClip = await MediaClip.CreateFromFileAsync(sourceFile);
            var properties = sourceClip.GetVideoEncodingProperties();
            var layout = StudioWatermarkLayout.Measure((int)properties.Width, (int)properties.Height, 1948, 288);
            // The image clip API takes a StorageFile, so the in-memory artwork is first written to
            // a uniquely named temp file.
            temporary = Path.Combine(Path.GetTempPath(), $"pririlia_wm_{Guid.NewGuid():N}.png");
            await File.WriteAllBytesAsync(temporary, Artwork.Value);
            var sourceWatermark = await StorageFile.GetFileFromPathAsync(temporary);
            // Giving the still image the source's original duration keeps the overlay visible for
            // the whole video.
            var clip = await MediaClip.CreateFromImageFileAsync(sourceWatermark, sourceClip.OriginalDuration);
            var composition = new MediaComposition();
            composition.Clips.Add(sourceClip);
            var layer = new MediaOverlayLayer();
            layer.Overlays.Add(new MediaOverlay(clip)
            {
                Position = new Rect(layout.X, layout.Y, layout.Width, layout.Height),
                Opacity = 0.52
            });
            composition.OverlayLayers.Add(layer);
            var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(videoFilePath)!);
            // Staging in the destination directory keeps the later move on the same volume; the
            // GUID name plus FailIfExists means no existing file is touched.
            var output = await folder.CreateFileAsync($"_wm_{Guid.NewGuid():N}.mp4", CreationCollisionOption.FailIfExists);
            staged = output.Path;
            var result = await composition.RenderToFileAsync(output, MediaTrimmingPreference.Fast);
            // A render can report no failure reason yet leave an empty file, so both conditions
            // are checked before the original is replaced.
            if (result != TranscodeFailureReason.None || new FileInfo(staged).Length == 0)
            {
                throw new IOException("Watermark video export failed");
            }
            // The original is overwritten only here, after a verified render; clearing staged
            // stops the finally block from deleting the file that was just moved.
            File.Move(staged, videoFilePath, true);
            staged = null;
            Helpers.Logger.Log("Watermark", "Shared brand watermark applied to recording export");
        }
        catch (Exception exception)
        {
            Helpers.Logger.Error("Watermark", exception, "Export failed; original preserved");
            // Reporting is wrapped so that a failure in the error reporter cannot escape the catch
            // block.
            try { Sentry.SentrySdk.CaptureException(exception); } catch { }
        }
        finally
        {
            TryDeleteFile(temporary);
            TryDeleteFile(staged);
        }
        return videoFilePath;
    }

    public async Task<string> ApplyImageWatermarkAsync(string imagePath)
    {
        string? staged = null;
        try
        {
            using var source = File.OpenRead(imagePath);
            using var sourceStream = source.AsRandomAccessStream();
            var sourceDecoder = await BitmapDecoder.CreateAsync(sourceStream);
            var watermarkedWidth = (int)sourceDecoder.PixelWidth;
            var watermarkedHeight = (int)sourceDecoder.PixelHeight;
            // EXIF orientation is ignored so the buffer matches the stored PixelWidth and
            // PixelHeight that the encoder reuses later; it holds width × height × 4 bytes, e.g.
            // 1920×1080 gives 8,294,400 bytes.
            var sourcePixels = (await sourceDecoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, new BitmapTransform(), ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage)).DetachPixelData();

            var layout = StudioWatermarkLayout.Measure(watermarkedWidth, watermarkedHeight, 1948, 288);
            using var watermark = new MemoryStream(Artwork.Value, writable: false);
            using var watermarkStream = watermark.AsRandomAccessStream();
            var watermarkDecoder = await BitmapDecoder.CreateAsync(watermarkStream);
            var transform = new BitmapTransform
            {
                ScaledWidth = (uint)layout.Width,
                ScaledHeight = (uint)layout.Height,
                InterpolationMode = BitmapInterpolationMode.Fant
            };
            // Scaling during decode yields a BGRA buffer of exactly layout.Width × layout.Height
            // pixels; sourcePixels is then encoded directly, so whatever Composite changes in it
            // is what gets written.
            var watermarkPixels = (await watermarkDecoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage)).DetachPixelData();

            layout.Composite(sourcePixels, watermarkedWidth, watermarkedHeight, watermarkPixels);
            var directory = Path.GetDirectoryName(imagePath)!;
            staged = Path.Combine(directory, $".pririlia_wm_{Guid.NewGuid():N}.png");
            using (var output = new FileStream(staged, FileMode.CreateNew, FileAccess.Write))
            using (var outputStream = output.AsRandomAccessStream())
            {
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, outputStream);
                // The result is always encoded as PNG at 96 DPI, whatever the input format was,
                // and is then moved back under the original file name.
                encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, (uint)watermarkedWidth, (uint)watermarkedHeight, 96, 96, sourcePixels);
                await encoder.FlushAsync();
            }
            // The source file is still open through these streams; closing them now lets File.Move
            // overwrite imagePath.
            sourceStream.Dispose();
            source.Dispose();
            File.Move(staged, imagePath, true);
            staged = null;
            Helpers.Logger.Log("Watermark", "Shared brand watermark applied to screenshot export");
        }
        catch (Exception exception)
        {
            Helpers.Logger.Error("Watermark", exception, "Screenshot export failed; original preserved");
            try { Sentry.SentrySdk.CaptureException(exception); } catch { }
        }
        finally
        {
            TryDeleteFile(staged);
        }
        return imagePath;
    }

    /// <summary>
    /// Cleanup errors are swallowed so they never replace the caller's exception or result.
    /// </summary>
    static void TryDeleteFile(string? path)
    {
        try { if (path is not null && File.Exists(path)) File.Delete(path); } catch { }
    }
}
