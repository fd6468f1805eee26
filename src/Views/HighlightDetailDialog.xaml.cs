/*
 * Shows a dialog listing recent highlight events with localized type labels, condensed reason text
 * and thumbnails, plus counters copied from the main view model when the dialog is built. The
 * constructor fills Events once from HighlightDetection.GetRecentEvents, passes each reason
 * through FormatReason and its score and OCR parsers, then starts thumbnail loads that set each
 * entry's Thumbnail later. Holding the pointer on the title for three seconds flips the static
 * ShadowV21Enabled flag, saves it to settings and shows or hides the inbox button. Clicking an
 * event or its folder button opens Explorer at the clip, or else at the replay or output
 * directory.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Media.Editing;
using Windows.Storage;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Views;

public sealed partial class HighlightDetailDialog : ContentDialog
{
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// How long the title must be held without interruption before the shadow flag flips.
    /// </summary>
    private static readonly TimeSpan ShadowToggleHold = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Created on the first press on the title and reused for later presses.
    /// </summary>
    private Microsoft.UI.Dispatching.DispatcherQueueTimer? _shadowHoldTimer;
    public string TotalCount { get; }
    public string SavedCount { get; }
    public string HourlyUsage { get; }
    public string DetailTotalLabel => L10n.L("highlight/detail_total");
    public string DetailSavedLabel => L10n.L("highlight/detail_saved");
    public string DetailThisHourLabel => L10n.L("highlight/detail_this_hour");
    public string NoEventsText => L10n.L("highlight/no_events");
    public string NoEventsDescText => L10n.L("highlight/no_events_desc");
    public ObservableCollection<HighlightEventDisplay> Events { get; } = new();

    public HighlightDetailDialog(MainViewModel viewModel)
    {
        _viewModel = viewModel;
        // The counters are copied as strings once here, so they do not change while the dialog
        // stays open.
        TotalCount = viewModel.HighlightCount.ToString();
        SavedCount = viewModel.HlHourlySaveCount.ToString();
        HourlyUsage = $"{viewModel.HlHourlySaveCount}/{viewModel.HlHourlyLimitCount}";
        InitializeComponent();
        Title = CreateTitleWithShadowGesture(L10n.L("dialog/highlight_detail_title"));
        CloseButtonText = L10n.L("common/close");
        InboxEntryText.Text = L10n.L("highlight/inbox/title");
        // Runs before the empty-list early return, so the inbox button's visibility is set even
        // when there are no events.
        UpdateInboxEntry();

        var events = viewModel.HighlightDetection.GetRecentEvents();
        if (events.Count == 0)
        {
            EmptyState.Visibility = Visibility.Visible;
            EventList.Visibility = Visibility.Collapsed;
            return;
        }

        foreach (var e in events)
        {
            // Matches on the enum's name; a name with no case here is shown as the raw enum name.
            var label = e.Type.ToString() switch
            {
                "Manual" => L10n.L("highlight/manual"),
                "AudioSpike" => L10n.L("highlight/audio_spike"),
                "VisualChange" => L10n.L("highlight/visual_change"),
                "Combined" => L10n.L("highlight/combined"),
                "SceneChange" => L10n.L("highlight/scene_change"),
                "TimedRandom" => L10n.L("highlight/reason_timed"),
                _ => e.Type.ToString()
            };
            // 解析 Reason 为结构化信息
            var detail = new HighlightEventDisplay
            {
                Type = label,
                TimeDisplay = e.Timestamp.ToLocalTime().ToString("HH:mm:ss"),
                ConfidenceDisplay = FormatReason(e),
                FilePath = e.ClipPath,
                ShowInExplorerTooltip = L10n.L("highlight/show_in_explorer"),
            };
            // The entry is added before its thumbnail exists; the load tasks below are not awaited
            // and set Thumbnail whenever they finish.
            Events.Add(detail);
            // An in-memory snapshot is used first; the clip file is decoded only when there is no
            // snapshot and the file exists.
            if (e.ThumbnailSnapshot is { } snapshot)
                _ = LoadSnapshotThumbnailAsync(detail, snapshot);
            else if (!string.IsNullOrEmpty(e.ClipPath) && File.Exists(e.ClipPath))
                _ = LoadThumbnailAsync(detail, e.ClipPath);
        }
    }

    private TextBlock CreateTitleWithShadowGesture(string text)
    {
        var title = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        title.PointerPressed += (_, _) => StartShadowHold();
        title.PointerReleased += (_, _) => CancelShadowHold();
        title.PointerExited += (_, _) => CancelShadowHold();
        title.PointerCanceled += (_, _) => CancelShadowHold();
        title.PointerCaptureLost += (_, _) => CancelShadowHold();
        // Stops a running hold when the dialog closes, so the toggle cannot fire after the dialog
        // is gone.
        Closed += (_, _) => CancelShadowHold();
        return title;
    }

    private void StartShadowHold()
    {
        if (_shadowHoldTimer == null)
        {
            _shadowHoldTimer = DispatcherQueue.CreateTimer();
            _shadowHoldTimer.Interval = ShadowToggleHold;
            _shadowHoldTimer.IsRepeating = false;
            // The timer does not repeat, so one uninterrupted hold toggles the flag once.
            _shadowHoldTimer.Tick += (_, _) => ToggleShadowV21();
        }
        // Stopping before starting restarts the full three-second countdown on each new press.
        _shadowHoldTimer.Stop();
        _shadowHoldTimer.Start();
    }

    private void CancelShadowHold() => _shadowHoldTimer?.Stop();

    private void ToggleShadowV21()
    {
        // The flag is static on the service, so the new value reaches every user of
        // HighlightDetectionService, not just this dialog.
        var enabled = !HighlightDetectionService.ShadowV21Enabled;
        HighlightDetectionService.ShadowV21Enabled = enabled;
        // Saved under this key so the choice outlives the dialog.
        AppSettings.Instance.Set("HlV21ShadowEnabled", enabled);
        Logger.Log("HighlightDetail", $"V2.1 shadow recorder toggled by hidden gesture: {enabled}");
        UpdateInboxEntry();
    }

    private void UpdateInboxEntry()
        => InboxEntryButton.Visibility = HighlightDetectionService.ShadowV21Enabled
            ? Visibility.Visible
            : Visibility.Collapsed;

    private void OnInboxEntryClick(object sender, RoutedEventArgs e)
    {
        // Guards against a click arriving after the flag has been turned off.
        if (!HighlightDetectionService.ShadowV21Enabled) return;
        // The theme is read before Hide so the inbox opens with the host window's theme, falling
        // back to the dialog's own theme.
        var theme = (XamlRoot?.Content as FrameworkElement)?.ActualTheme ?? ActualTheme;
        Hide();
        _viewModel.TryOpenV21HighlightInbox(theme);
    }

    /// <summary>
    /// 将 Reason 字段解析为精简展示文本。
    /// 原始格式: "BurstStart score=0.400 max=1.801 syscpu=0.10 gpu=0.20 ..."
    /// 或: "Visual: score=8.042"  或: "Audio: peak (confidence 0.7)"
    /// </summary>
    private static string FormatReason(HighlightEvent e)
    {
        try
        {
            // Deferred flags are checked before the type, so a deferred event shows its pending
            // text whatever its type.
            if (e.DeferredToRolling)
                return L10n.L("highlight/live/confirming", HighlightPolicy.Default.RollingFinalizeSec);
            if (e.DeferredToPostSession)
                return MainViewModel.HighlightDeferredText();
            switch (e.Type)
            {
                // Shows the clip's file name, or the localized manual label when there is no path.
                case HighlightType.Manual:
                    // ClipPath 保留原始命名字符串
                    return string.IsNullOrEmpty(e.ClipPath)
                        ? L10n.L("highlight/manual")
                        : Path.GetFileName(e.ClipPath);
                case HighlightType.AudioSpike:
                    return ExtractScore(e.Reason, "Audio:");
                case HighlightType.SceneChange:
                    // OCR reasons are quoted text rather than scores, so they get their own
                    // parser.
                    if (e.Reason.StartsWith("OCR:"))
                        return ExtractOcrInfo(e.Reason);
                    return ExtractScore(e.Reason, "Visual:");
                case HighlightType.AudioVisualFusion:
                    return "★ Fusion";
                case HighlightType.Random:
                    return L10n.L("highlight/reason_timed");
                default:
                    return ExtractScore(e.Reason, null);
            }
        }
        catch { return ""; }
    }

    /// <summary>从 "key=0.400" 或 "Audio: 0.7" 中提取分数数值</summary>
    private static string ExtractScore(string reason, string? prefix)
    {
        // 优先匹配 "score=0.xxx"
        var idx = reason.IndexOf("score=", StringComparison.Ordinal);
        // For "BurstStart score=0.400 max=1.801", start skips the six characters of "score=", the
        // loop reads "0.400", and the result is "★ 0.40".
        if (idx >= 0)
        {
            var start = idx + 6;
            var end = start;
            while (end < reason.Length && (char.IsDigit(reason[end]) || reason[end] == '.')) end++;
            // Invariant culture keeps '.' as the decimal separator whatever the user's locale.
            if (end > start && float.TryParse(reason[start..end], System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out var s))
                return $"★ {s:F2}";
        }
        // 再匹配 "Audio: 0.7"
        if (prefix != null)
        {
            // Reached when no score= value parsed; for "Audio: 0.7" it skips the prefix and
            // spaces, reads "0.7", and returns "★ 0.700".
            idx = reason.IndexOf(prefix, StringComparison.Ordinal);
            if (idx >= 0)
            {
                var start = idx + prefix.Length;
                while (start < reason.Length && reason[start] == ' ') start++;
                var end = start;
                while (end < reason.Length && (char.IsDigit(reason[end]) || reason[end] == '.')) end++;
                // For "Audio: peak (confidence 0.7)" the character after the spaces is 'p', so end
                // equals start and the bare star below is returned.
                if (end > start && float.TryParse(reason[start..end], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out var s))
                    return $"★ {s:F3}";
            }
        }
        // A bare star when no number could be found.
        return "★";
    }

    /// <summary>解析 OCR Reason 文本: OCR: "new_text" → 提取引号内文本</summary>
    private static string ExtractOcrInfo(string reason)
    {
        var qStart = reason.IndexOf('"');
        var qEnd = reason.LastIndexOf('"');
        // Needs two distinct quote marks; with only one, qEnd equals qStart and the "OCR ★"
        // fallback is used.
        if (qStart >= 0 && qEnd > qStart)
        {
            // The slice keeps both quotes, so OCR: "abc" becomes OCR: "abc" with the text between
            // the first and last quote.
            return "OCR: " + reason[qStart..(qEnd + 1)];
        }
        return "OCR ★";
    }

    private async Task LoadSnapshotThumbnailAsync(HighlightEventDisplay display, HighlightThumbnailSnapshot thumbnail)
    {
        try
        {
            // The snapshot bytes are read as premultiplied BGRA8 with the given width and height;
            // any exception is logged and the entry keeps no thumbnail.
            using var bitmap = SoftwareBitmap.CreateCopyFromBuffer(
                thumbnail.Bgra.AsBuffer(),
                BitmapPixelFormat.Bgra8,
                thumbnail.Width,
                thumbnail.Height,
                BitmapAlphaMode.Premultiplied);
            var source = new SoftwareBitmapSource();
            await source.SetBitmapAsync(bitmap);
            display.Thumbnail = source;
        }
        catch (Exception ex) { Logger.Log("HighlightDetail", "Snapshot thumbnail failed: " + ex.Message); }
    }

    // ---- 异步缩略图加载 ----
    private async Task LoadThumbnailAsync(HighlightEventDisplay display, string filePath)
    {
        try
        {
            var file = await StorageFile.GetFileFromPathAsync(filePath);
            var clip = await MediaClip.CreateFromFileAsync(file);
            var comp = new MediaComposition();
            comp.Clips.Add(clip);
            // Takes the frame at the start of the clip at 128 by 72 pixels.
            var stream = await comp.GetThumbnailAsync(TimeSpan.Zero, 128, 72, VideoFramePrecision.NearestFrame);
            var bmp = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
            await bmp.SetSourceAsync(stream);
            display.Thumbnail = bmp;
        }
        catch (Exception ex) { Logger.Log("HighlightDetail", $"Thumbnail load failed for {filePath}: {ex.Message}"); }
    }

    private void OnEventItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not HighlightEventDisplay detail) return;
        if (!string.IsNullOrEmpty(detail.FilePath) && File.Exists(detail.FilePath))
        {
            // The /select switch opens the folder with the file highlighted; the path is quoted so
            // spaces survive.
            try { Process.Start("explorer.exe", $"/select,\"{detail.FilePath}\""); }
            catch (Exception ex) { Logger.Log("HighlightDetail", "Open file failed: " + ex.Message); }
        }
        else OpenFallbackDirectory();
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        // The button's Tag carries the clip path.
        var path = (sender as Button)?.Tag as string;
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            try { Process.Start("explorer.exe", $"/select,\"{path}\""); }
            catch (Exception ex) { Logger.Log("HighlightDetail", "Open folder failed: " + ex.Message); }
        }
        else OpenFallbackDirectory();
    }

    private void OpenFallbackDirectory()
    {
        // Uses the replay directory when it exists, otherwise the output directory; if neither
        // exists nothing opens, and launch errors are ignored.
        var dir = _viewModel.Settings.ReplayDirectory;
        if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            dir = _viewModel.Settings.OutputDirectory;
        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            try { Process.Start("explorer.exe", dir); }
            catch { }
    }
}
