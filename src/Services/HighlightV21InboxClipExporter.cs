/*
 * Exports trimmed video ranges with WinRT MediaComposition, either as a single clip or as a reel
 * stitched from several ranges, and also probes a source's duration. Each render creates the
 * output file first and then renders into it. A failed render, an exception or a zero-length
 * result all count as failure. The `pending` variable tracks the unfinished output, and the
 * finally block deletes it unless success has cleared it. Rendering first tries the first source's
 * encoding profile with Fast trimming, then retries once with Precise trimming. Portrait reels
 * build the timeline from black color clips and place each source as a scaled, shifted overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Media.Editing;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage;
using WinRT.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services
{
    // WinRT video clip export. A clip is a time range trimmed out of a recorded
    // source video. A reel stitches several such ranges into one video.
    internal static class HighlightV21InboxClipExporter
    {
        /// <summary>
        /// Returns true only when the output file exists and is non-empty; every failure path logs
        /// and returns false instead of throwing.
        /// </summary>
        public static async Task<bool> ExportAsync(
            string sourcePath, HighlightV21InboxSourceRange range, string outputPath)
        {
            // Holds the output file while it is unfinished; whatever it still refers to when the
            // method exits is deleted by the finally block.
            StorageFile? pending = null;
            try
            {
                var source = await StorageFile.GetFileFromPathAsync(sourcePath);
                var clip = await MediaClip.CreateFromFileAsync(source);
                var trim = HighlightV21InboxClipPlanner.TrimAmounts(
                    range, clip.OriginalDuration);
                // A null trim means the range does not fit the source's duration; no output file
                // exists yet, so there is nothing to clean up.
                if (trim is null)
                {
                    Logger.Log("HighlightInbox", "Clip range falls outside the source video");
                    return false;
                }

                // Both values are amounts cut off each end of the source, not positions on its
                // timeline.
                clip.TrimTimeFromStart = trim.Value.TrimStart;
                clip.TrimTimeFromEnd = trim.Value.TrimEnd;
                var composition = new MediaComposition();
                composition.Clips.Add(clip);

                // A failed profile probe is not fatal: a null profile selects the branch that
                // renders with the composition's default settings.
                MediaEncodingProfile? sourceProfile = null;
                try
                {
                    sourceProfile = await MediaEncodingProfile.CreateFromFileAsync(source);
                }
                catch (Exception ex)
                {
                    Logger.Log("HighlightInbox", $"Source profile unavailable, using composition default: {ex.Message}");
                }

                var folderPath = Path.GetDirectoryName(outputPath);
                // A bare file name has no directory part, so this returns false before any file is
                // created.
                if (string.IsNullOrEmpty(folderPath)) return false;
                var folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
                // ReplaceExisting overwrites any file already at outputPath, so a failed render
                // followed by cleanup leaves nothing at that path.
                pending = await folder.CreateFileAsync(
                    Path.GetFileName(outputPath), CreationCollisionOption.ReplaceExisting);

                TranscodeFailureReason failure;
                if (sourceProfile is not null)
                {
                    failure = await composition.RenderToFileAsync(
                        pending, MediaTrimmingPreference.Fast, sourceProfile);
                    if (failure != TranscodeFailureReason.None)
                    {
                        Logger.Log("HighlightInbox",
                            $"Clip render with source profile failed ({failure}), retrying with default profile");
                        // The failed partial output is removed and recreated so the retry writes
                        // into an empty file.
                        await DeletePendingAsync(pending);
                        pending = await folder.CreateFileAsync(
                            Path.GetFileName(outputPath), CreationCollisionOption.ReplaceExisting);
                        // The retry drops the source profile and uses Precise trimming.
                        failure = await composition.RenderToFileAsync(pending, MediaTrimmingPreference.Precise);
                    }
                }
                else
                {
                    failure = await composition.RenderToFileAsync(pending, MediaTrimmingPreference.Fast);
                }

                if (failure != TranscodeFailureReason.None)
                {
                    Logger.Log("HighlightInbox", $"Clip render failed: {failure}");
                    return false;
                }
                // A render can report success and still leave an empty file; returning false here
                // lets the finally block delete it.
                if (new FileInfo(pending.Path).Length == 0)
                {
                    Logger.Log("HighlightInbox", "Clip render produced an empty file");
                    return false;
                }

                Logger.Log("HighlightInbox", $"Clip saved: {Path.GetFileName(outputPath)}");
                pending = null; // saved; the finally block must not delete it
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("HighlightInbox",
                    $"Clip export failed: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns after pending was created and
                // the catch path.
                if (pending is not null) await DeletePendingAsync(pending);
            }
        }

        /// <summary>
        /// Returns the duration in seconds only when it is finite and positive; zero, NaN, infinity
        /// or any exception while opening the file gives null.
        /// </summary>
        public static async Task<double?> ProbeDurationAsync(string sourcePath)
        {
            try
            {
                var source = await StorageFile.GetFileFromPathAsync(sourcePath);
                var clip = await MediaClip.CreateFromFileAsync(source);
                var seconds = clip.OriginalDuration.TotalSeconds;
                return double.IsFinite(seconds) && seconds > 0 ? seconds : null;
            }
            catch (Exception ex)
            {
                Logger.Log("HighlightInbox", $"Duration probe failed: {ex.GetType().Name}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Highlight Reel from a single source: every range is cut from
        /// <paramref name="sourcePath"/> and stitched in landscape, without an outro.
        /// </summary>
        public static Task<bool> RenderSegmentsAsync(
            string sourcePath, IReadOnlyList<HighlightV21InboxSourceRange> ranges, string outputPath)
        {
            // Every range shares the same source and has no crop window.
            var segments = ranges
                .Select(range => new HighlightReelSegment(sourcePath, range, null))
                .ToList();
            // Delegates with no outro (null path, 0 seconds) and the landscape default.
            return RenderSegmentsAsync(segments, outputPath, null, 0);
        }

        /// <summary>
        /// Highlight Reel: stitches trimmed ranges (path + time range) into a
        /// single MP4 via WinRT MediaComposition. <paramref name="outroImagePath"/> +
        /// <paramref name="outroSec"/> append a static end card (empty /
        /// 0 ⇒ skipped). <paramref name="portrait"/> renders the reel 9:16 by
        /// cropping each segment to its crop window and fitting it to 1080×1920.
        /// </summary>
        public static async Task<bool> RenderSegmentsAsync(
            IReadOnlyList<HighlightReelSegment> segments, string outputPath,
            string? outroImagePath, double outroSec, bool portrait = false)
        {
            StorageFile? pending = null;
            try
            {
                var composition = new MediaComposition();
                // The layer exists only for portrait reels, and its presence selects the portrait
                // path for every segment below.
                MediaOverlayLayer? overlays = portrait ? new MediaOverlayLayer() : null;
                // Running timeline position where the next portrait overlay starts; the landscape
                // path never advances it.
                var start = TimeSpan.Zero;
                // Caches one StorageFile per path, case-insensitively, so "A.mp4" and "a.mp4" open
                // once; each segment still gets its own MediaClip because each carries its own
                // trims.
                var sources = new Dictionary<string, StorageFile>(StringComparer.OrdinalIgnoreCase);
                StorageFile? firstSource = null;

                foreach (var segment in segments)
                {
                    if (!sources.TryGetValue(segment.Path, out var sourceFile))
                    {
                        var file = await StorageFile.GetFileFromPathAsync(segment.Path);
                        sourceFile = file;
                        sources[segment.Path] = sourceFile;
                    }
                    var clip = await MediaClip.CreateFromFileAsync(sourceFile);
                    var trim = HighlightV21InboxClipPlanner.TrimAmounts(
                        segment.Range, clip.OriginalDuration);
                    // A segment whose range does not fit its source is skipped rather than failing
                    // the reel; the reel fails only if every segment is skipped.
                    if (trim is not null)
                    {
                        clip.TrimTimeFromStart = trim.Value.TrimStart;
                        clip.TrimTimeFromEnd = trim.Value.TrimEnd;
                        if (overlays is not null)
                        {
                            var used = AddPortraitSegment(
                                composition, overlays, clip, segment.CropCx, start);
                            // Unlike an out-of-range segment, a missing frame size or crop window
                            // aborts the whole portrait reel.
                            if (used is null)
                            {
                                Logger.Log("HighlightInbox", "Portrait reel: source frame size unavailable");
                                return false;
                            }
                            // Two portrait segments of 4 s and 6 s get overlay delays of 0 s and 4
                            // s, giving a 10 s timeline.
                            start = used.Value;
                        }
                        else
                        {
                            composition.Clips.Add(clip);
                        }
                        // The first usable segment's source later supplies the encoding profile
                        // for the whole reel.
                        firstSource ??= sourceFile;
                    }
                }

                // The layer is attached only after the loop has filled it, and only when at least
                // one overlay was added.
                if (overlays is not null && overlays.Overlays.Count > 0)
                    composition.OverlayLayers.Add(overlays);

                // In portrait mode Clips holds the black backing clips, so this count works for
                // both modes.
                if (composition.Clips.Count == 0 || firstSource is null)
                {
                    Logger.Log("HighlightInbox", "Reel has no usable segments");
                    return false;
                }

                // Append the static end card as the final clip.
                // Best-effort: a missing/undecodable image must not cost the reel.
                if (!string.IsNullOrEmpty(outroImagePath) && outroSec > 0)
                {
                    try
                    {
                        var outroFile = await StorageFile.GetFileFromPathAsync(outroImagePath);
                        // Appending after all segments makes the end card play last.
                        var outroClips = composition.Clips;
                        var outroClip = await MediaClip.CreateFromImageFileAsync(
                            outroFile, TimeSpan.FromSeconds(outroSec));
                        outroClips.Add(outroClip);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("HighlightInbox", $"Brand outro skipped: {ex.Message}");
                    }
                }

                MediaEncodingProfile? sourceProfile = null;
                try
                {
                    // The profile comes only from the first usable source, so segments from other
                    // sources are rendered to its format.
                    sourceProfile = await MediaEncodingProfile.CreateFromFileAsync(firstSource);
                }
                catch (Exception ex)
                {
                    Logger.Log("HighlightInbox", $"Source profile unavailable, using composition default: {ex.Message}");
                }
                if (portrait)
                {
                    // Portrait falls back to an HD1080p MP4 profile, so sourceProfile is never
                    // null past this point in portrait mode.
                    sourceProfile ??= MediaEncodingProfile.CreateMp4(VideoEncodingQuality.HD1080p);
                    if (sourceProfile.Video is null)
                    {
                        Logger.Log("HighlightInbox", "Portrait reel: profile has no video stream");
                        return false;
                    }
                    // A 1080x1920 frame with square pixels matches the 1080-wide canvas that
                    // AddPortraitSegment scales each crop window to.
                    sourceProfile.Video.Width = 1080;
                    sourceProfile.Video.Height = 1920;
                    sourceProfile.Video.PixelAspectRatio.Numerator = 1;
                    sourceProfile.Video.PixelAspectRatio.Denominator = 1;
                }

                var folderPath = Path.GetDirectoryName(outputPath);
                if (string.IsNullOrEmpty(folderPath)) return false;
                var folder = await StorageFolder.GetFolderFromPathAsync(folderPath);
                pending = await folder.CreateFileAsync(
                    Path.GetFileName(outputPath), CreationCollisionOption.ReplaceExisting);

                TranscodeFailureReason failure;
                if (sourceProfile is not null)
                {
                    // Render with the source's profile first; a Precise render
                    // with the default profile is the fallback (portrait keeps its 1080x1920 profile).
                    failure = await composition.RenderToFileAsync(
                        pending,
                        MediaTrimmingPreference.Fast,
                        sourceProfile);
                    if (failure != TranscodeFailureReason.None)
                    {
                        Logger.Log("HighlightInbox",
                            $"Clip render with source profile failed ({failure}), retrying with default profile");
                        await DeletePendingAsync(pending);
                        pending = await folder.CreateFileAsync(
                            Path.GetFileName(outputPath), CreationCollisionOption.ReplaceExisting);
                        // The portrait retry keeps the modified profile, because the default
                        // profile would lose the 1080x1920 frame size.
                        failure = portrait
                            ? await composition.RenderToFileAsync(pending, MediaTrimmingPreference.Precise, sourceProfile)
                            : await composition.RenderToFileAsync(pending, MediaTrimmingPreference.Precise);
                    }
                }
                else
                {
                    failure = await composition.RenderToFileAsync(pending, MediaTrimmingPreference.Fast);
                }

                if (failure != TranscodeFailureReason.None)
                {
                    Logger.Log("HighlightInbox", $"Reel render failed: {failure}");
                    return false;
                }
                if (new FileInfo(pending.Path).Length == 0)
                {
                    Logger.Log("HighlightInbox", "Reel render produced an empty file");
                    return false;
                }

                // The count includes the end card when one was appended.
                Logger.Log("HighlightInbox", $"Reel saved: {composition.Clips.Count} segments");
                pending = null;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("HighlightInbox",
                    $"Reel render failed: {ex.GetType().Name}: {ex.Message}");
                return false;
            }
            finally
            {
                if (pending is not null) await DeletePendingAsync(pending);
            }
        }

        // Portrait: a black color clip of the segment's length carries the
        // timeline, while the source clip is added as an overlay starting at the
        // segment's start (Delay), scaled so the crop window's width fills the
        // 1080-wide canvas and shifted so the window sits at the origin.
        // Returns the next segment's start, or null when the source frame size
        // or crop window isn't available.
        private static TimeSpan? AddPortraitSegment(
            MediaComposition composition, MediaOverlayLayer layer,
            MediaClip clip, double? cropCx, TimeSpan start)
        {
            // The frame size comes from the clip's video encoding properties; null aborts the
            // segment.
            var encoding = clip.GetVideoEncodingProperties();
            if (encoding is null) return null;
            var width = (int)encoding.Width;
            var height = (int)encoding.Height;
            // A null result from the crop helper aborts the segment, so the caller fails the reel.
            if (HighlightReelPortraitCrop.Rect(width, height, cropCx) is not HighlightCropRect crop)
                return null;
            // With a 1920x1080 source and a 608-wide window, scale is about 1.776, giving an
            // overlay of about 3410x1918 shifted left by crop.X*scale so the window starts at x=0.
            var scale = 1080d / crop.Width;
            // TrimmedDuration already reflects the trims the caller set, so the backing clip
            // matches the segment's trimmed length.
            var length = clip.TrimmedDuration;
            // An opaque black clip advances the main timeline by the segment length and shows
            // black wherever the overlay does not cover the canvas.
            composition.Clips.Add(MediaClip.CreateFromColor(Windows.UI.Color.FromArgb(255, 0, 0, 0), length));
            layer.Overlays.Add(new MediaOverlay(
                clip,
                new Windows.Foundation.Rect(
                    -crop.X * scale, -crop.Y * scale, width * scale, height * scale),
                opacity: 1.0)
            { Delay = start, AudioEnabled = true });
            Logger.Log("HighlightInbox",
                $"Portrait segment {width}x{height} window {crop.Width}x{crop.Height}" +
                $"@{crop.X},{crop.Y} (cx={cropCx?.ToString("0.###") ?? "center"})");
            // The returned value becomes the next segment's Delay.
            return start + length;
        }

        /// <summary>
        /// Best-effort cleanup: it tries the storage API first and falls back to File.Delete; IO
        /// and access errors from the fallback are logged and swallowed.
        /// </summary>
        private static async Task DeletePendingAsync(StorageFile pending)
        {
            try
            {
                // PermanentDelete removes the file outright rather than moving it to the recycle
                // bin.
                await pending.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            catch (Exception ex)
            {
                // DeleteAsync can throw COMException as well as IOException.
                Logger.Log("HighlightInbox", $"Cannot delete pending clip via storage API: {ex.Message}");
                // The fallback deletes by filesystem path after the storage API has failed.
                try { File.Delete(pending.Path); }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    Logger.Log("HighlightInbox", $"Cannot delete pending clip: {e.Message}");
                }
            }
        }
    }
}
