/*
 * Shows highlight counters taken from the main view model and a list of recent highlight events.
 * Each event row has a localized type, a local time, a short reason summary and an optional
 * thumbnail. The constructor records the counts, then LoadEvents fills Events and starts thumbnail
 * loads without awaiting them, so rows appear first and images are set on the row objects later.
 * Reason text is reduced by string parsing to a star score or to quoted OCR text. Clicking a row
 * or its folder button selects the clip in Explorer, or opens the replay or output directory when
 * there is no file.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Views;

/// <summary>
/// Highlight detail dialog with thumbnail previews.
/// </summary>
public sealed partial class HighlightDetailDialog : ContentDialog
{
    private readonly MainViewModel _viewModel;
    public string TotalCount { get; }
    public string SavedCount { get; }
    public string HourlyUsage { get; }

    // L10n-bound properties
    public string DetailTotalLabel => L10n.L("highlight/detail_total");
    public string DetailSavedLabel => L10n.L("highlight/detail_saved");
    public string DetailThisHourLabel => L10n.L("highlight/detail_this_hour");
    public string NoEventsText => L10n.L("highlight/no_events");
    public string NoEventsDescText => L10n.L("highlight/no_events_desc");

    public ObservableCollection<HighlightEventDisplay> Events { get; } = new();

    public HighlightDetailDialog(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        // The counts are read once and stored in get-only properties, so they do not change while
        // the dialog stays open.
        TotalCount = viewModel.HighlightCount.ToString();
        SavedCount = viewModel.HlHourlySaveCount.ToString();
        // Shows hourly saves against the hourly limit, for example 3 saves and a limit of 10 give
        // "3/10".
        HourlyUsage = $"{viewModel.HlHourlySaveCount}/{viewModel.HlHourlyLimitCount}";

        // This must run before LoadEvents, which reads the named EmptyState and EventList
        // elements.
        InitializeComponent();

        Title = L10n.L("dialog/highlight_detail_title");
        CloseButtonText = L10n.L("common/close");

        LoadEvents();
    }

    private void LoadEvents()
    {
        var events = _viewModel.HighlightDetection.GetRecentEvents();
        // With no events, the empty-state panel replaces the list and Events stays empty.
        if (events.Count == 0)
        {
            EmptyState.Visibility = Visibility.Visible;
            EventList.Visibility = Visibility.Collapsed;
            return;
        }

        foreach (var e in events)
        {
            // The type label matches the enum value's name as a string, and any name not listed
            // falls back to the raw enum name. The time uses 24-hour local format.
            var display = new HighlightEventDisplay
            {
                Type = e.Type.ToString() switch
                {
                    "Manual" => L10n.L("highlight/manual"),
                    "AudioSpike" => L10n.L("highlight/audio_spike"),
                    "VisualChange" => L10n.L("highlight/visual_change"),
                    "Combined" => L10n.L("highlight/combined"),
                    "SceneChange" => L10n.L("highlight/scene_change"),
                    "TimedRandom" => L10n.L("highlight/reason_timed"),
                    _ => e.Type.ToString(),
                },
                TimeDisplay = e.Timestamp.ToLocalTime().ToString("HH:mm:ss"),
                ConfidenceDisplay = FormatReason(e),
                FilePath = e.ClipPath,
                ShowInExplorerTooltip = L10n.L("highlight/show_in_explorer"),
            };
            // The row is added before its thumbnail starts loading. Both loaders catch and log
            // their own exceptions, so discarding their tasks loses no errors.
            Events.Add(display);

            // Generate thumbnail preview from the event snapshot, or else from the saved clip.
            if (e.ThumbnailSnapshot is { } snapshot)
                _ = LoadSnapshotThumbnailAsync(display, snapshot);
            else if (!string.IsNullOrEmpty(e.ClipPath) && File.Exists(e.ClipPath))
                _ = LoadThumbnailAsync(display, e.ClipPath);
        }
    }

    /// <summary>
    /// Any exception thrown while formatting becomes an empty string, so one bad reason cannot stop
    /// the list from loading. Manual events show the clip's file name when a path exists.
    /// </summary>
    private static string FormatReason(HighlightEvent e)
    {
        try
        {
            return e.Type switch
            {
                HighlightType.Manual => string.IsNullOrEmpty(e.ClipPath) ? L10n.L("highlight/manual") : Path.GetFileName(e.ClipPath),
                HighlightType.AudioSpike => ExtractScore(e.Reason, "Audio:"),
                HighlightType.SceneChange => e.Reason.StartsWith("OCR:") ? ExtractOcrInfo(e.Reason) : ExtractScore(e.Reason, "Visual:"),
                HighlightType.AudioVisualFusion => "★ Fusion",
                HighlightType.Random => L10n.L("highlight/reason_timed"),
                _ => ExtractScore(e.Reason),
            };
        }
        catch { return ""; }
    }

    private static string ExtractScore(string reason, string? prefix = null)
    {
        // Looks for an explicit "score=" value first. For example, in "Audio: 0.8734 score=1.5x"
        // the scan reads "1.5", stops at 'x', and returns "★ 1.50".
        var idx = reason.IndexOf("score=", StringComparison.Ordinal);
        if (idx >= 0)
        {
            // The 6 skips the length of "score=". The scan takes the following run of digits and
            // dots.
            int s = idx + 6, end = s;
            while (end < reason.Length && (char.IsDigit(reason[end]) || reason[end] == '.')) end++;
            // Invariant culture makes '.' the decimal separator in every locale. A run such as
            // "1.2.3" fails to parse and falls through to the prefix search.
            if (end > s && float.TryParse(reason[s..end], NumberStyles.Float, CultureInfo.InvariantCulture, out var val))
                return $"★ {val:F2}";
        }
        // Fallback: skip spaces after the prefix and parse the number, shown with three decimals.
        // For example, "Audio: 0.8734 peak" gives "★ 0.873".
        if (prefix != null)
        {
            var idx2 = reason.IndexOf(prefix, StringComparison.Ordinal);
            if (idx2 >= 0)
            {
                int ss = idx2 + prefix.Length;
                while (ss < reason.Length && reason[ss] == ' ') ss++;
                int ee = ss;
                while (ee < reason.Length && (char.IsDigit(reason[ee]) || reason[ee] == '.')) ee++;
                if (ee > ss && float.TryParse(reason[ss..ee], NumberStyles.Float, CultureInfo.InvariantCulture, out var val2))
                    return $"★ {val2:F3}";
            }
        }
        // If no number can be parsed, only a bare star is shown.
        return "★";
    }

    /// <summary>Extract OCR quoted text from "OCR: \"text\"" reason.</summary>
    private static string ExtractOcrInfo(string reason)
    {
        // Takes the span from the first to the last double quote, quotes included. For example,
        // OCR: "GG WP" becomes OCR: "GG WP". With fewer than two quotes the result is "OCR ★".
        var q1 = reason.IndexOf('"');
        var q2 = reason.LastIndexOf('"');
        if (q1 >= 0 && q2 > q1)
            return "OCR: " + reason[q1..(q2 + 1)];
        return "OCR ★";
    }

    private async Task LoadSnapshotThumbnailAsync(HighlightEventDisplay display, HighlightThumbnailSnapshot thumbnail)
    {
        try
        {
            // The raw bytes are read as Width×Height BGRA8 premultiplied pixels. Any failure is
            // logged, and the row keeps no thumbnail.
            using var software = Windows.Graphics.Imaging.SoftwareBitmap.CreateCopyFromBuffer(
                System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.AsBuffer(thumbnail.Bgra),
                Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                thumbnail.Width,
                thumbnail.Height,
                Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied);

            var bitmap = new SoftwareBitmapSource();
            // The software bitmap is disposed only after this await, once the source has taken the
            // pixels.
            await bitmap.SetBitmapAsync(software);
            display.Thumbnail = bitmap;
        }
        catch (Exception ex) { Logger.Log("HighlightDetail", $"Snapshot thumbnail failed: {ex.Message}"); }
    }

    private async Task LoadThumbnailAsync(HighlightEventDisplay display, string filePath)
    {
        try
        {
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);
            var clip = await Windows.Media.Editing.MediaClip.CreateFromFileAsync(file);
            var composition = new Windows.Media.Editing.MediaComposition();
            composition.Clips.Add(clip);

            // Grabs the frame nearest to the clip start at 128×72, a 16:9 size.
            var thumbnail = await composition.GetThumbnailAsync(TimeSpan.Zero, 128, 72, Windows.Media.Editing.VideoFramePrecision.NearestFrame);
            BitmapImage bitmap = new();
            await bitmap.SetSourceAsync(thumbnail);
            display.Thumbnail = bitmap;
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightDetail", $"Thumbnail load failed for {filePath}: {ex.Message}");
        }
    }

    private void OnEventItemClick(object sender, ItemClickEventArgs e)
    {
        // The /select switch with a quoted path opens Explorer with the file highlighted. A
        // missing or empty path falls back to a folder instead.
        if (e.ClickedItem is not HighlightEventDisplay display) return;
        if (!string.IsNullOrEmpty(display.FilePath) && File.Exists(display.FilePath))
        {
            try { Process.Start("explorer.exe", "/select,\"" + display.FilePath + "\""); }
            catch (Exception ex) { Logger.Log("HighlightDetail", $"Open file failed: {ex.Message}"); }
        }
        else OpenFallbackDirectory();
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        // The clip path is read from the button's Tag. A Tag that is not a string, or a file that
        // no longer exists, leads to the fallback folder.
        if ((sender as Button)?.Tag is string path && !string.IsNullOrEmpty(path) && File.Exists(path))
        {
            try { Process.Start("explorer.exe", "/select,\"" + path + "\""); }
            catch (Exception ex) { Logger.Log("HighlightDetail", $"Open folder failed: {ex.Message}"); }
        }
        else OpenFallbackDirectory();
    }

    private void OpenFallbackDirectory()
    {
        // Prefers the replay directory and falls back to the output directory. If neither exists
        // nothing opens, and launch errors are ignored.
        var dir = _viewModel.Settings.ReplayDirectory;
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            dir = _viewModel.Settings.OutputDirectory;
        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
        {
            try { Process.Start("explorer.exe", dir); }
            catch { }
        }
    }
}
