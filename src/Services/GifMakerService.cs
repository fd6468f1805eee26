/*
 * Turns a time range of a video file into an animated GIF. Frames are sampled as thumbnails from a
 * one-clip MediaComposition, decoded into BGRA SoftwareBitmaps and fed to a GIF BitmapEncoder that
 * writes a uniquely named sibling file. Only after the encoder flushes is that file moved over the
 * requested output path; on every other exit the outer finally deletes it. Callers follow the run
 * through the three events rather than a return value: ProgressChanged carries percentages and
 * localized text, GifCreated carries the output path on success, and GifFailed carries the message
 * on failure.
 */
using System.Runtime.InteropServices;
using SelvoNor.Helpers;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;

namespace SelvoNor.Services;

/// <summary>
/// Converts MP4 video to GIF using MediaComposition thumbnails + BitmapEncoder GIF.
/// </summary>
public sealed class GifMakerService
{
    /// <summary>
    /// Raised with a percentage and a localized message: 0 at start, 5 once the parameters are
    /// fixed, between 5 and 95 during frame extraction, 100 after saving, and 0 again with the
    /// error text whenever ReportFailure runs.
    /// </summary>
    public event EventHandler<GifProgressEventArgs>? ProgressChanged;
    /// <summary>
    /// Raised only after File.Move has placed the finished GIF at its final path, with that path as
    /// the argument.
    /// </summary>
    public event EventHandler<string>? GifCreated;
    /// <summary>
    /// Raised through ReportFailure with the same localized message that ProgressChanged has just
    /// received.
    /// </summary>
    public event EventHandler<string>? GifFailed;

    /// <summary>
    /// Create a GIF from an MP4 video file.
    /// </summary>
    /// <param name="videoPath">Source MP4 path</param>
    /// <param name="outputPath">Destination GIF path</param>
    /// <param name="startTime">Start time in seconds</param>
    /// <param name="duration">Duration in seconds</param>
    /// <param name="fps">GIF frames per second (clamped to 1–20)</param>
    /// <param name="maxWidth">GIF width in pixels (clamped to 64–1024)</param>
    public async Task CreateGifAsync(
        string videoPath,
        string outputPath,
        double startTime = 0,
        double duration = 5,
        int fps = 10,
        int maxWidth = 480)
    {
        // Write to a unique sibling temp file and promote with File.Move only
        // after all frames are encoded and flushed. A failed save must never
        // create the final .gif or overwrite the previous public file.
        var temporaryOutputPath = outputPath + ".partial-" + Guid.NewGuid().ToString("N");
        // Set only after the move succeeds. The outer finally reads it to decide whether the
        // staging file must be deleted, which covers the early returns as well as thrown
        // exceptions.
        var finalized = false;

        try
        {
            try
            {
                ProgressChanged?.Invoke(this, new GifProgressEventArgs(0, L10n.L("gif/loading_video")));

                // Verify file exists first
                if (!File.Exists(videoPath))
                {
                    Logger.Log("GIF", $"Input file not found: {videoPath}");
                    ReportFailure(L10n.L("gif/create_failed", "File not found"));
                    return;
                }
                // The size is logged in whole kilobytes by integer division, so 1,500,000 bytes is
                // logged as 1464KB.
                var fileInfo = new FileInfo(videoPath);
                Logger.Log("GIF", $"Loading video: {videoPath} ({fileInfo.Length / 1024}KB)");

                // Load video via StorageFile
                StorageFile mediaFile;
                try
                {
                    mediaFile = await StorageFile.GetFileFromPathAsync(videoPath);
                    Logger.Log("GIF", "Video file opened via StorageFile OK");
                }
                catch (Exception ex)
                {
                    Logger.Error("GIF", ex, $"Failed to open video StorageFile: HRESULT=0x{ex.HResult:X8}");
                    ReportFailure(L10n.L("gif/create_failed", ex.Message));
                    return;
                }

                MediaClip mediaClip;
                try
                {
                    mediaClip = await MediaClip.CreateFromFileAsync(mediaFile);
                    Logger.Log("GIF", $"MediaClip created, duration={mediaClip.OriginalDuration.TotalSeconds:F1}s");
                }
                catch (Exception ex)
                {
                    Logger.Error("GIF", ex, $"Failed to create MediaClip: HRESULT=0x{ex.HResult:X8}");
                    ReportFailure(L10n.L("gif/create_failed", ex.Message));
                    return;
                }

                // MediaClip.OriginalDuration is the media range used by
                // GetThumbnailAsync.
                var mediaDurationSeconds = mediaClip.OriginalDuration.TotalSeconds;

                // Guard against zero/invalid video duration
                if (!double.IsFinite(mediaDurationSeconds) || mediaDurationSeconds <= 0.05)
                {
                    Logger.Log("GIF", $"Video has no usable duration ({mediaDurationSeconds:F3}s)");
                    ReportFailure(L10n.L("gif/create_failed", "Video has no usable duration"));
                    return;
                }

                // Keep the start slightly short of the container end so
                // GetThumbnailAsync cannot fail at the boundary.
                var maximumStart = Math.Max(0, mediaDurationSeconds - 0.1);
                // Non-finite inputs fall back to 0 and 5 seconds before clamping. For example,
                // with a 3.0 s video and startTime 10, start becomes 2.9. Duration is then bounded
                // by the 0.1 s that remain, so even a request of 5 s yields 0.1 s.
                startTime = Math.Clamp(double.IsFinite(startTime) ? startTime : 0, 0, maximumStart);
                duration = Math.Clamp(double.IsFinite(duration) ? duration : 5,
                    0.1, Math.Max(0.1, mediaDurationSeconds - startTime));
                fps = Math.Clamp(fps, 1, 20);
                maxWidth = Math.Clamp(maxWidth, 64, 1024);

                // Create MediaComposition (required for GetThumbnailAsync)
                var composition = new MediaComposition();
                composition.Clips.Add(mediaClip);
                Logger.Log("GIF", "MediaComposition ready");

                // How many GIF frames we need (never below one frame)
                var frameCount = Math.Max(1, (int)Math.Ceiling(duration * fps));
                var frameIntervalSeconds = 1.0 / fps;

                // Get video dimensions
                var width = mediaClip.GetVideoEncodingProperties().Width;
                var height = mediaClip.GetVideoEncodingProperties().Height;
                if (width == 0 || height == 0)
                {
                    Logger.Log("GIF", $"Invalid video dimensions: {width}x{height}");
                    ReportFailure(L10n.L("gif/create_failed", "Invalid video dimensions"));
                    return;
                }

                // Calculate scaled dimensions
                var scale = (double)maxWidth / width;
                var scaledWidth = maxWidth;
                var scaledHeight = (int)(height * scale);

                // Ensure even dimensions
                scaledWidth = (scaledWidth / 2) * 2;
                scaledHeight = Math.Max(2, (scaledHeight / 2) * 2);

                Logger.Log("GIF", $"GIF params: {frameCount} frames, {scaledWidth}x{scaledHeight}, "
                    + $"fps={fps}, start={startTime:F1}s, dur={duration:F1}s");

                ProgressChanged?.Invoke(this, new GifProgressEventArgs(5,
                    L10n.L("gif/extracting_frames", frameCount, scaledWidth, scaledHeight)));

                // Ensure output directory exists
                var dir = Path.GetDirectoryName(outputPath);
                // GetDirectoryName returns null for a root path, in which case no directory is
                // created.
                if (dir != null) Directory.CreateDirectory(dir);

                // Create the temp output in the same directory so the
                // final File.Move stays on the same volume.
                StorageFile outputFile;
                try
                {
                    // GetFileFromPathAsync opens an existing file, so an empty staging file is
                    // created first. Its handle is released at once so that the later OpenAsync
                    // can open it read-write.
                    File.Create(temporaryOutputPath).Dispose();
                    outputFile = await StorageFile.GetFileFromPathAsync(temporaryOutputPath);
                    Logger.Log("GIF", $"Staging output created: {temporaryOutputPath}");
                }
                catch (Exception ex)
                {
                    Logger.Error("GIF", ex, $"Failed to create output file: HRESULT=0x{ex.HResult:X8}, path={outputPath}");
                    ReportFailure(L10n.L("gif/create_failed", ex.Message));
                    return;
                }

                var encodedFrameCount = 0;
                // GIF frame delay is expressed in hundredths of a second
                var gifDelaySeconds = (ushort)Math.Max(1, 1000 / fps / 10);
                // Owns the bitmap most recently handed to the encoder. It is kept alive until
                // after the flush and reused to fill a frame that was opened but never written.
                SoftwareBitmap? lastBitmap = null;
                // True after GoToNextFrameAsync has started a frame that has not yet received a
                // bitmap.
                var frameOpen = false;

                // Open stream for writing
                using (var stream = await outputFile.OpenAsync(FileAccessMode.ReadWrite))
                {
                    // Create GIF encoder
                    var encoder = await BitmapEncoder.CreateAsync(
                        BitmapEncoder.GifEncoderId, stream);

                    Logger.Log("GIF", $"Encoder created, delay={gifDelaySeconds}cs ({1000.0/fps:F0}ms/frame)");

                    // Per-frame GIF delay, written into each frame's properties.
                    var propertySet = new BitmapPropertySet();
                    // The GIF delay metadata value is a 16-bit unsigned integer.
                    propertySet.Add("/grctlext/Delay", new BitmapTypedValue(gifDelaySeconds, PropertyType.UInt16));

                    // A failure to extract or decode a sample skips it without consuming an
                    // encoder frame, so an open frame waits for the next good bitmap. Sample times
                    // are capped just inside the media. For example, with a 3.0 s video, a 2.9 s
                    // start and 20 fps, sample 2 falls at 3.0 s and is taken at 2.999 s.
                    for (int i = 0; i < frameCount; i++)
                    {
                        // Keep samples strictly inside the media range.
                        var time = TimeSpan.FromSeconds(Math.Min(
                            Math.Max(0, mediaDurationSeconds - 0.001),
                            startTime + i * frameIntervalSeconds));

                        // Step 1: extract one frame from the MediaComposition.
                        ImageStream? frameStream = null;
                        try
                        {
                            frameStream = await composition.GetThumbnailAsync(
                                time, scaledWidth, scaledHeight,
                                VideoFramePrecision.NearestFrame);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("GIF", $"Frame {i}: GetThumbnailAsync failed at {time.TotalSeconds:F1}s — {ex.Message}");
                            continue;
                        }

                        SoftwareBitmap? decoded = null;
                        try
                        {
                            // Step 2: decode the thumbnail into a SoftwareBitmap
                            var decoder = await BitmapDecoder.CreateAsync(frameStream);
                            // Each frame is decoded as premultiplied Bgra8, so every bitmap handed
                            // to the encoder shares one pixel format and alpha mode.
                            decoded = await decoder.GetSoftwareBitmapAsync(
                                BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

                            // Only the first three successfully encoded frames log their decoded
                            // size and format, which keeps the log short for long clips.
                            if (encodedFrameCount < 3)
                            {
                                Logger.Log("GIF", $"Frame {i}: decoded {decoded.PixelWidth}x{decoded.PixelHeight} "
                                    + $"{decoded.BitmapPixelFormat}/{decoded.BitmapAlphaMode}");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("GIF", $"Frame {i}: BitmapDecoder failed — {ex.Message}");
                            frameStream.Dispose();
                            continue;
                        }
                        finally
                        {
                            frameStream.Dispose();
                        }

                        try
                        {
                            // Step 3: Write frame to GIF encoder
                            encoder.SetSoftwareBitmap(decoded);
                            // The delay property is applied to each frame individually, right
                            // after its pixels are set.
                            await encoder.BitmapProperties.SetPropertiesAsync(propertySet);
                            // The frame that was opened has now been filled, so it no longer needs
                            // the fallback bitmap at flush time.
                            frameOpen = false;
                            encodedFrameCount++;

                            // Only start another frame when a further source
                            // sample remains inside the media range.
                            var isLastFrame = i >= frameCount - 1;
                            if (!isLastFrame)
                            {
                                // The next frame is opened only when the next nominal sample lies
                                // inside the clip. For example, with a 3.0 s clip, a 2.9 s start
                                // and 0.05 s intervals, the sample at 3.0 s passes the check, but
                                // the following one at 3.05 s marks the current frame as the last.
                                if (TimeSpan.FromSeconds(startTime + (i + 1) * frameIntervalSeconds)
                                    <= mediaClip.OriginalDuration)
                                {
                                    await encoder.GoToNextFrameAsync();
                                    frameOpen = true;
                                }
                                else
                                {
                                    isLastFrame = true;
                                }
                            }

                            if (isLastFrame)
                            {
                                // Keep the final bitmap alive until the encoder is flushed.
                                lastBitmap?.Dispose();
                                // Ownership moves to lastBitmap. Setting decoded to null stops the
                                // finally below from disposing a bitmap that the flush still
                                // needs.
                                lastBitmap = decoded;
                                decoded = null;
                                break;
                            }

                            // The previous bitmap is released once a newer one takes its place, so
                            // at most one decoded bitmap is held between iterations.
                            lastBitmap?.Dispose();
                            lastBitmap = decoded;
                            decoded = null;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log("GIF", $"Frame {i}: Encode FAILED (HRESULT=0x{ex.HResult:X8}): {ex.Message}");
                            // A failure on the first frame aborts with nothing written. A later
                            // failure keeps the frames already encoded and goes on to flush them.
                            if (encodedFrameCount == 0)
                            {
                                Logger.Log("GIF", "First frame encoding failed, aborting");
                                ReportFailure(L10n.L("gif/create_failed", ex.Message));
                                decoded?.Dispose();
                                return;
                            }
                            Logger.Log("GIF", $"Stopping after {encodedFrameCount} successful frames");
                            decoded?.Dispose();
                            decoded = null;
                            break;
                        }
                        finally
                        {
                            decoded?.Dispose();
                        }

                        // Progress spans 5 to below 95 across the loop. For example, i = 25 of 50
                        // frames gives 5 + 45 = 50.
                        var progress = 5 + (int)(90.0 * i / frameCount);
                        ProgressChanged?.Invoke(this, new GifProgressEventArgs(progress,
                            L10n.L("gif/frame_progress", i + 1, frameCount)));
                    }

                    // Reached when every sample failed in extraction or decoding, so no GIF is
                    // produced and the staging file is removed by the outer finally.
                    if (encodedFrameCount == 0)
                    {
                        Logger.Log("GIF", "No frames extracted, aborting");
                        ReportFailure(L10n.L("gif/no_frames"));
                        lastBitmap?.Dispose();
                        return;
                    }

                    Logger.Log("GIF", $"Flushing encoder ({encodedFrameCount} frames, "
                        + $"lastBitmap alive: {lastBitmap != null})...");

                    // A frame opened by GoToNextFrameAsync whose later samples all failed is
                    // filled with a repeat of the last good bitmap before the flush.
                    if (frameOpen && lastBitmap != null)
                    {
                        encoder.SetSoftwareBitmap(lastBitmap);
                        await encoder.BitmapProperties.SetPropertiesAsync(propertySet);
                    }
                    await encoder.FlushAsync();
                    Logger.Log("GIF", "Encoder flushed OK");
                }

                // Disposed only after the using block has flushed the encoder and closed the
                // stream.
                lastBitmap?.Dispose();

                // Promote the fully written file only after the encoder flush
                // completed and before notifying consumers.
                File.Move(temporaryOutputPath, outputPath, overwrite: true);
                // This is set before any event fires. If a handler then throws, the catch reports
                // a failure, but the moved GIF stays in place and is not deleted.
                finalized = true;

                Logger.Log("GIF", $"✓ GIF saved: {outputPath} ({encodedFrameCount} frames, {scaledWidth}×{scaledHeight})");
                ProgressChanged?.Invoke(this, new GifProgressEventArgs(100,
                    L10n.L("gif/saved_frames", encodedFrameCount)));
                GifCreated?.Invoke(this, outputPath);
            }
            catch (COMException ex)
            {
                // COM failures are reported to listeners by their HRESULT alone, while the full
                // exception goes to the log.
                Logger.Error("GIF", ex, $"GIF creation failed (COM): HRESULT=0x{ex.HResult:X8}");
                ReportFailure(L10n.L("gif/create_failed", $"HRESULT=0x{ex.HResult:X8}"));
            }
            catch (Exception ex)
            {
                Logger.Error("GIF", ex, $"GIF creation failed: HRESULT=0x{ex.HResult:X8}");
                ReportFailure(L10n.L("gif/create_failed", ex.Message));
            }
        }
        finally
        {
            if (!finalized)
            {
                try
                {
                    // Runs on every exit before finalization, including the early returns inside
                    // the try, so no partial file is left beside the output.
                    if (File.Exists(temporaryOutputPath))
                        File.Delete(temporaryOutputPath);
                }
                catch
                {
                    // Best effort cleanup; never mask the original failure.
                }
            }
        }
    }

    /// <summary>
    /// Every failure path reports through here, resetting progress to 0 with the message before
    /// raising GifFailed with the same text.
    /// </summary>
    private void ReportFailure(string message)
    {
        ProgressChanged?.Invoke(this, new GifProgressEventArgs(0, message));
        GifFailed?.Invoke(this, message);
    }
}
