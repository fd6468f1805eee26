/*
 * Dialog that turns part of a video into a GIF. The user picks a source from a thumbnail gallery
 * of recent recordings and replays, a combo box or a file picker. Loading the video builds a
 * MediaComposition and sets the slider ranges, the thumbnail strip, the preview frame and the size
 * estimate. Slider, drag and combo handlers keep the estimate, the selection box and the preview
 * in step. The preview decodes up to 20 frames and plays them once on a DispatcherTimer.
 * Generation stops the preview, checks the optional admission callback and reservation, then hands
 * the segment, frame rate and width to GifMakerService, whose events drive the result panels.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Media.Editing;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Entitlement;

namespace SelvoNor.Views;

public sealed partial class GifMakerDialog : ContentDialog
{
    /// <summary>
    /// Its ProgressChanged, GifCreated and GifFailed events are wired in the constructor, and every
    /// handler routes its UI changes through DispatcherQueue.TryEnqueue, so they work whichever
    /// thread raises them.
    /// </summary>
    private readonly GifMakerService _gifService = new();
    private readonly string _gifOutputDir;
    private readonly bool _organizeMediaByDate;

    /// <summary>
    /// Optional check, called twice in OnGenerate (before and after reserving); a false result
    /// aborts generation through OperationCanceledException, and null means no check.
    /// </summary>
    private readonly Func<bool>? _creationAdmission;
    /// <summary>
    /// Optional reservation factory; when null, generation runs without a reservation, otherwise
    /// the reservation is disposed once the attempt ends.
    /// </summary>
    private readonly Func<Task<CreationReservation>>? _reserveCreation;
    /// <summary>
    /// Re-entry guard for OnGenerate, set before the first await and cleared in its finally block.
    /// </summary>
    private bool _generationInFlight;
    /// <summary>
    /// Set by the Closed handler; OnGenerate reads it to skip work and UI updates once the dialog
    /// has closed.
    /// </summary>
    private bool _closed;
    private string? _selectedFilePath;
    private string? _lastSavedPath;
    /// <summary>
    /// Length of the loaded clip in seconds; zero means no usable video and disables generation,
    /// the preview and the selection box.
    /// </summary>
    private double _videoDuration;
    /// <summary>
    /// Width, fps and speed default to 480, 10 and 1.0 until the combos or slider change them;
    /// speed always divides fps, in the estimate, the preview and the final GIF.
    /// </summary>
    private int _selectedWidth = 480;
    private int _selectedFps = 10;
    private double _selectedSpeed = 1.0;
    private MediaComposition? _composition;
    private DispatcherTimer? _previewTimer;
    /// <summary>
    /// Decoded preview frames owned by this dialog; they are disposed when replaced or when the
    /// preview stops, and the list's identity tells an extraction run whether it has been
    /// superseded.
    /// </summary>
    private List<Windows.Graphics.Imaging.SoftwareBitmap>? _previewFrames;
    /// <summary>
    /// Reused across timer ticks and dropped on stop, so each new preview run creates a fresh
    /// source.
    /// </summary>
    private Microsoft.UI.Xaml.Media.Imaging.SoftwareBitmapSource? _previewSource;
    private int _previewFrameIndex;
    private bool _isAnimating;

    /// <summary>
    /// Also used after generation to decide whether the Generate button comes back on.
    /// </summary>
    public bool CanGenerate => !string.IsNullOrEmpty(_selectedFilePath) && _videoDuration > 0;
    /// <summary>
    /// Refreshed through Bindings.Update once LoadVideoAsync has set the duration.
    /// </summary>
    public Visibility HasVideo => _videoDuration > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Filled before InitializeComponent so the gallery and combo have their items when the
    /// controls are built.
    /// </summary>
    public List<FileInfo> RecentFiles { get; } = new();

    public GifMakerDialog(
        string recordingDirectory,
        string? gifOutputDir = null,
        string? replayDirectory = null,
        bool organizeMediaByDate = false,
        Func<bool>? creationAdmission = null,
        Func<Task<CreationReservation>>? reserveCreation = null)
    {
        // The callbacks and the Closed flag are set first so that every later path, including a
        // generation started right away, sees them.
        _creationAdmission = creationAdmission;
        _reserveCreation = reserveCreation;
        Closed += (_, _) => _closed = true;
        _organizeMediaByDate = organizeMediaByDate;
        // With no output directory given, GIFs go to a GIF folder under the default recording
        // root.
        _gifOutputDir = gifOutputDir ?? RecordingSettings.DefaultRoot + "\\GIF";

        // Populate recent recordings — from both recordings (RECORD 时光机) and replays (WATCH 时光机)
        try
        {
            // Each existing directory adds its 10 newest .mp4 or .mov files; a null, empty or
            // missing directory is skipped, so two full folders give 20 candidates.
            var dirs = new[] { recordingDirectory, replayDirectory };
            foreach (var dir in dirs)
            {
                if (string.IsNullOrEmpty(dir)) continue;
                var di = new DirectoryInfo(dir);
                if (!di.Exists) continue;
                RecentFiles.AddRange(MediaFolderStorage.Files(dir)
                    .Where(path =>
                        Path.GetExtension(path).Equals(".mp4", StringComparison.OrdinalIgnoreCase) ||
                        Path.GetExtension(path).Equals(".mov", StringComparison.OrdinalIgnoreCase))
                    .Select(path => new FileInfo(path))
                    .OrderByDescending(f => f.LastWriteTime)
                    .Take(10));
            }
            // Merge and sort all, dedupe by path, keep top 20
            var combined = RecentFiles
                .GroupBy(f => f.FullName)
                .Select(g => g.First())
                .OrderByDescending(f => f.LastWriteTime)
                .Take(20)
                .ToList();
            // combined is already a materialized list, so clearing RecentFiles does not affect it;
            // if the same folder was passed twice, the GroupBy on FullName has already removed the
            // duplicates.
            RecentFiles.Clear();
            RecentFiles.AddRange(combined);
            Logger.Log("GIF", $"Found {RecentFiles.Count} video files (rec={recordingDirectory}, replay={replayDirectory})");
        }
        catch (Exception ex)
        {
            // A listing failure keeps whatever was added so far; the dialog still opens with a
            // shorter or empty list.
            Logger.Error("GIF", ex, "Failed to list recent recordings");
        }

        // Must run before the control assignments below, which touch elements created here.
        InitializeComponent();
        Title = L10n.L("gif/title");
        PrimaryButtonText = L10n.L("gif/generate");
        SecondaryButtonText = L10n.L("gif/close");
        DescriptionText.Text = L10n.L("gif/desc");
        SelectVideoText.Text = L10n.L("gif/select_video");
        BrowseButton.Content = L10n.L("gif/browse_file");
        PreviewButton.Content = L10n.L("gif/preview_effect");
        StartTimeText.Text = L10n.L("gif/start_time");
        DurationText.Text = L10n.L("gif/duration");
        SpeedText.Text = L10n.L("gif/speed");
        WidthCombo.Header = L10n.L("gif/width");
        FpsCombo.Header = L10n.L("gif/fps");
        SavedStatusText.Text = L10n.L("gif/saved");
        OpenInExplorerButton.Content = L10n.L("gif/show_in_finder");

        // Provisional ranges for a 60 s video; LoadVideoAsync replaces them from the real clip
        // length.
        StartTimeSlider.Maximum = 60;
        StartTimeSlider.Value = 0;
        DurationSlider.Maximum = 15;
        DurationSlider.Minimum = 1;
        DurationSlider.Value = 5;
        SpeedSlider.Maximum = 3.0;
        SpeedSlider.Minimum = 0.5;
        SpeedSlider.Value = 1.0;

        _gifService.ProgressChanged += (_, e) =>
        {
            // The percentage drives both the bar and the localized text.
            DispatcherQueue.TryEnqueue(() =>
            {
                ProgressBar.Value = e.Percentage;
                ProgressText.Text = L10n.L("gif/generating", e.Percentage);
            });
        };

        _gifService.GifCreated += (_, path) =>
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // The duration sent to telemetry is read from the slider when the event is
                // handled, in milliseconds, so 5 s is reported as 5000.
                var exportForecast = DurationSlider?.Value ?? 0;
                _ = TelemetryService.ReportFeatureActionAsync(
                    "gif", "completed", (int)(exportForecast * 1000), "success");
                FailurePanel.Visibility = Visibility.Collapsed;
                // Remembered for OnOpenInExplorer, which does nothing until a path is stored here.
                _lastSavedPath = path;
                ProgressPanel.Visibility = Visibility.Collapsed;
                SuccessPanel.Visibility = Visibility.Visible;
                SavedFileName.Text = Path.GetFileName(path);
            });
        };

        _gifService.GifFailed += (_, message) =>
        {
            // Telemetry is sent before the UI work is queued; the service's message becomes the
            // failure text.
            _ = TelemetryService.ReportFeatureActionAsync("gif", "failed", null, "error");
            DispatcherQueue.TryEnqueue(() =>
            {
                ProgressPanel.Visibility = Visibility.Collapsed;
                SuccessPanel.Visibility = Visibility.Collapsed;
                GifFailureText.Text = message;
                FailurePanel.Visibility = Visibility.Visible;
            });
        };

        SourceCombo.SelectionChanged += async (_, _) =>
        {
            // A null selection, which OnBrowse sets on purpose, is ignored here.
            if (SourceCombo.SelectedItem is FileInfo fi)
            {
                _selectedFilePath = fi.FullName;
                SourcePathText.Text = fi.FullName;
                SuccessPanel.Visibility = Visibility.Collapsed;
                FailurePanel.Visibility = Visibility.Collapsed;
                await LoadVideoAsync(fi.FullName);
            }
        };

        // Not awaited: cards appear one by one while the constructor returns and the dialog shows.
        _ = PopulateVideoGalleryAsync();

        WidthCombo.SelectionChanged += (_, _) =>
        {
            // A Tag that does not parse makes TryParse write 0 into the field, and the estimate is
            // recomputed either way.
            if (WidthCombo.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                int.TryParse(tag, out _selectedWidth);
            UpdateEstimate();
        };
        FpsCombo.SelectionChanged += (_, _) =>
        {
            if (FpsCombo.SelectedItem is ComboBoxItem item && item.Tag is string tag)
                int.TryParse(tag, out _selectedFps);
            UpdateEstimate();
        };
    }

    /// <summary>
    /// Builds the gallery one file at a time; a file that fails to open or thumbnail is logged and
    /// skipped, so the other cards still appear.
    /// </summary>
    private async Task PopulateVideoGalleryAsync()
    {
        if (RecentFiles.Count == 0) return;

        foreach (var file in RecentFiles)
        {
            try
            {
                var storageFile = await StorageFile.GetFileFromPathAsync(file.FullName);
                var clip = await MediaClip.CreateFromFileAsync(storageFile);

                // Get first-second thumbnail
                var composition = new MediaComposition { Clips = { clip } };
                // Thumbnail time is the smaller of 1 s and a quarter of the clip: a 2 s clip uses
                // 0.5 s and a 60 s clip uses 1 s.
                var thumbnailStream = await composition.GetThumbnailAsync(
                    TimeSpan.FromSeconds(Math.Min(1.0, clip.OriginalDuration.TotalSeconds / 4.0)),
                    120, 68, VideoFramePrecision.NearestFrame);

                // Track stream for disposal
                try
                {
                    // The stream is disposed in the finally block, after the bitmap has read it.
                    var bitmap = new BitmapImage();
                    await bitmap.SetSourceAsync(thumbnailStream);

                    // Format duration
                    var dur = clip.OriginalDuration;
                    // A 75 s clip shows "1:15" and a 42 s clip shows "0:42".
                    var durStr = dur.TotalMinutes >= 1
                        ? $"{(int)dur.TotalMinutes}:{dur.Seconds:D2}"
                        : $"0:{(int)dur.TotalSeconds:D2}";

                    // Build card
                    var card = new Border
                    {
                        Width = 120, Height = 88,
                        CornerRadius = new CornerRadius(6),
                        Background = new SolidColorBrush(Colors.Black),
                        Tag = file,
                        BorderThickness = new Thickness(2),
                        BorderBrush = new SolidColorBrush(Colors.Transparent)
                    };

                    var cardGrid = new Grid();
                    // The image spans both rows, so the overlay in the Auto row sits on top of the
                    // image's lower edge.
                    cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var thumbImage = new Image
                    {
                        Source = bitmap,
                        Stretch = Stretch.UniformToFill
                    };
                    Grid.SetRow(thumbImage, 0);
                    Grid.SetRowSpan(thumbImage, 2);
                    cardGrid.Children.Add(thumbImage);

                    // Name + duration overlay at bottom
                    var overlay = new Border
                    {
                        Background = new SolidColorBrush(Windows.UI.Color.FromArgb(204, 0, 0, 0)),
                        Padding = new Thickness(4, 2, 4, 2),
                        VerticalAlignment = VerticalAlignment.Bottom
                    };
                    var overlayText = new StackPanel();
                    overlayText.Children.Add(new TextBlock
                    {
                        Text = file.Name,
                        FontSize = 9,
                        Foreground = new SolidColorBrush(Colors.White),
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        MaxLines = 1
                    });
                    overlayText.Children.Add(new TextBlock
                    {
                        Text = durStr,
                        FontSize = 9,
                        Opacity = 0.6,
                        Foreground = new SolidColorBrush(Colors.White)
                    });
                    overlay.Child = overlayText;
                    Grid.SetRow(overlay, 1);
                    cardGrid.Children.Add(overlay);

                    card.Child = cardGrid;
                    // The FileInfo in the card's Tag is what OnVideoCardClicked loads.
                    card.PointerPressed += OnVideoCardClicked;

                    VideoGallery.Children.Add(card);
                }
                finally
                {
                    thumbnailStream?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Logged as a plain message, not an error, since one missing thumbnail only drops
                // one card.
                Logger.Log("GIF", $"Gallery thumbnail failed for {file.Name}: {ex.Message}");
            }
        }
    }

    private async void OnVideoCardClicked(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        // Clicks that arrive before the dialog has loaded are ignored.
        if (!IsLoaded) return;
        if (sender is Border border && border.Tag is FileInfo info)
        {
            _selectedFilePath = info.FullName;
            SourcePathText.Text = info.FullName;
            SuccessPanel.Visibility = Visibility.Collapsed;
            FailurePanel.Visibility = Visibility.Collapsed;

            // Highlight selected card
            foreach (var child in VideoGallery.Children)
            {
                if (child is Border b)
                {
                    // Only the clicked card gets the blue border and every other card is reset;
                    // the combo selection is left as it is.
                    b.BorderBrush = new SolidColorBrush(
                        b == border ? Microsoft.UI.Colors.DodgerBlue : Microsoft.UI.Colors.Transparent);
                }
            }

            await LoadVideoAsync(info.FullName);
        }
    }

    private async void OnBrowse(object sender, RoutedEventArgs e)
    {
        // The picker also allows .avi, which the recent-file listing does not include.
        var picker = new FileOpenPicker();
        picker.FileTypeFilter.Add(".mp4");
        picker.FileTypeFilter.Add(".mov");
        picker.FileTypeFilter.Add(".avi");
        // A WinUI desktop picker needs its owner window handle set through InitializeWithWindow
        // before it can open.
        var hwnd = WindowNative.GetWindowHandle(App.MainWindow);
        InitializeWithWindow.Initialize(picker, hwnd);
        var file = await picker.PickSingleFileAsync();
        if (file != null)
        {
            _selectedFilePath = file.Path;
            SourcePathText.Text = file.Path;
            // Clearing the combo means it no longer shows an older file; its handler ignores the
            // null.
            SourceCombo.SelectedItem = null;
            SuccessPanel.Visibility = Visibility.Collapsed;
            FailurePanel.Visibility = Visibility.Collapsed;
            await LoadVideoAsync(file.Path);
        }
    }

    private async Task LoadVideoAsync(string filePath)
    {
        try
        {
            // State is reset first, so any early return or exception leaves the dialog in the
            // no-video state with Generate off.
            _composition = null;
            _videoDuration = 0;
            IsPrimaryButtonEnabled = false;
            FailurePanel.Visibility = Visibility.Collapsed;

            if (!File.Exists(filePath))
            {
                // A missing file is reported in ProgressText only, and the failure panel stays
                // hidden.
                ProgressText.Text = L10n.L("gif/load_failed", "File not found");
                Logger.Log("GIF", $"File not found: {filePath}");
                return;
            }

            var fileSize = new FileInfo(filePath).Length;
            Logger.Log("GIF", $"Loading video for GIF: {filePath} ({fileSize/1024}KB)");

            var storageFile = await StorageFile.GetFileFromPathAsync(filePath);
            var clip = await MediaClip.CreateFromFileAsync(storageFile);
            _videoDuration = clip.OriginalDuration.TotalSeconds;
            Logger.Log("GIF", $"Video loaded: {_videoDuration:F1}s, {clip.GetVideoEncodingProperties().Width}x{clip.GetVideoEncodingProperties().Height}");

            _composition = new MediaComposition();
            _composition.Clips.Add(clip);

            // Start time range: 0 to (video_duration - min_segment)
            var minSeg = Math.Min(1.0, Math.Max(0.1, _videoDuration));
            StartTimeSlider.Maximum = Math.Max(0, _videoDuration - minSeg);
            StartTimeSlider.Value = 0;

            // Duration range: from the minimum segment up to min(15s, video length)
            DurationSlider.Minimum = minSeg;
            DurationSlider.Maximum = Math.Max(minSeg, Math.Min(15, _videoDuration));
            DurationSlider.Value = Math.Min(5, DurationSlider.Maximum);

            // Refreshes the bindings that read _videoDuration, such as CanGenerate and HasVideo.
            Bindings.Update();
            IsPrimaryButtonEnabled = true;

            // Extract thumbnails and show preview
            await ExtractThumbnailsAsync();
            await UpdatePreviewFrameAsync(0);
            UpdateEstimate();
            UpdateSelectionBox();
        }
        catch (Exception ex)
        {
            Logger.Error("GIF", ex, $"Failed to load video: {filePath}");
            ProgressText.Text = L10n.L("gif/load_failed", ex.Message);
            _composition = null;
            _videoDuration = 0;
            IsPrimaryButtonEnabled = false;
        }
    }

    /// <summary>
    /// Takes 12 frames evenly spaced at i/12 of the clip, so a 60 s video gives frames at 0, 5, ...
    /// 55 s; a frame that fails is logged and left out of the strip.
    /// </summary>
    private async Task ExtractThumbnailsAsync()
    {
        if (_composition == null || _videoDuration <= 0) return;
        ThumbnailStrip.Children.Clear();
        ThumbnailStripContainer.Visibility = Visibility.Visible;

        const int thumbnailCount = 12;
        const int thumbWidth = 80;
        const int thumbHeight = 48;

        for (int i = 0; i < thumbnailCount; i++)
        {
            var time = TimeSpan.FromSeconds(_videoDuration * i / thumbnailCount);
            try
            {
                var stream = await _composition.GetThumbnailAsync(time, thumbWidth, thumbHeight, VideoFramePrecision.NearestFrame);
                var bitmap = new BitmapImage();
                await bitmap.SetSourceAsync(stream);
                var image = new Image
                {
                    Source = bitmap,
                    Stretch = Stretch.UniformToFill,
                    Width = (ThumbnailStripContainer.ActualWidth > 0 ? (ThumbnailStripContainer.ActualWidth - 11) / thumbnailCount : 35),
                    Height = 48
                };
                ThumbnailStrip.Children.Add(image);
            }
            catch (Exception ex)
            {
                Logger.Error("GIF", ex, $"Failed to extract thumbnail at {time.TotalSeconds:F1}s");
            }
        }
    }

    /// <summary>
    /// Shows one still frame, clamped to the clip end, at least 320 px wide and 16:9: width 480
    /// gives 480x270, and width 240 still gives 320x180.
    /// </summary>
    private async Task UpdatePreviewFrameAsync(double timeSeconds)
    {
        if (_composition == null) return;
        try
        {
            var time = TimeSpan.FromSeconds(Math.Min(timeSeconds, _videoDuration));
            var previewWidth = Math.Max(320, _selectedWidth);
            var previewHeight = (int)(previewWidth * 9.0 / 16.0);
            var stream = await _composition.GetThumbnailAsync(time, previewWidth, previewHeight, VideoFramePrecision.NearestFrame);
            var bitmap = new BitmapImage();
            await bitmap.SetSourceAsync(stream);
            PreviewImage.Source = bitmap;
            FrameCounterText.Text = $"{time.TotalSeconds:F1}s";
        }
        catch (Exception ex)
        {
            Logger.Error("GIF", ex, $"Preview frame failed at {timeSeconds:F1}s");
        }
    }

    /// <summary>
    /// Maps the segment to pixels on the strip, using 480 px until layout gives a width; a 60 s
    /// video with start 15 and duration 5 on a 480 px strip gives left 120 and width 40, and the
    /// box is never narrower than 8 px.
    /// </summary>
    private void UpdateSelectionBox()
    {
        if (_videoDuration <= 0) return;
        var stripWidth = ThumbnailStripContainer.ActualWidth;
        if (stripWidth <= 0) stripWidth = 480;
        var startFraction = StartTimeSlider.Value / _videoDuration;
        var durationFraction = DurationSlider.Value / _videoDuration;
        var boxWidth = Math.Max(8, stripWidth * durationFraction);
        var boxLeft = stripWidth * startFraction;
        SelectionBox.Width = boxWidth;
        SelectionBox.Margin = new Thickness(boxLeft, 0, 0, 0);
    }

    /// <summary>
    /// Moves the box by the drag delta, keeps its left edge inside the strip, then turns the
    /// position back into seconds: left 240 on a 480 px strip of a 60 s video sets the start to 30
    /// s.
    /// </summary>
    private void OnSelectionDrag(object sender, Microsoft.UI.Xaml.Input.ManipulationDeltaRoutedEventArgs e)
    {
        var stripWidth = ThumbnailStripContainer.ActualWidth;
        if (stripWidth <= 0 || _videoDuration <= 0) return;
        var delta = e.Delta.Translation.X;
        var currentLeft = SelectionBox.Margin.Left;
        var newLeft = currentLeft + delta;
        newLeft = Math.Clamp(newLeft, 0, stripWidth - SelectionBox.Width);
        SelectionBox.Margin = new Thickness(newLeft, 0, 0, 0);
        var newStart = (newLeft / stripWidth) * _videoDuration;
        // Setting the slider raises OnStartTimeChanged, which recomputes the box margin and
        // updates the preview frame.
        StartTimeSlider.Value = newStart;
    }

    private void OnStartTimeChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        StartTimeLabel.Text = $"{e.NewValue:F1}s";
        UpdateEstimate();
        UpdateSelectionBox();
        // Not awaited, so a fast drag starts several thumbnail requests in a row.
        _ = UpdatePreviewFrameAsync(e.NewValue);
    }

    private void OnDurationChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        DurationLabel.Text = $"{e.NewValue:F1}s";
        UpdateEstimate();
        UpdateSelectionBox();
    }

    /// <summary>
    /// Speed changes only the estimate; the still preview frame is not redrawn.
    /// </summary>
    private void OnSpeedChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        _selectedSpeed = e.NewValue;
        SpeedLabel.Text = $"{e.NewValue:F2}x";
        UpdateEstimate();
    }

    /// <summary>
    /// Frame count is duration × fps ÷ speed, truncated: 5 s at 10 fps gives 50 frames at 1.0x, 25
    /// at 2.0x and 100 at 0.5x; the fallback of 5 covers a slider that does not exist yet.
    /// </summary>
    private void UpdateEstimate()
    {
        var dur = DurationSlider?.Value ?? 5;
        var frames = (int)(dur * _selectedFps / _selectedSpeed);
        EstimateText.Text = L10n.L("gif/estimate_format", frames, _selectedWidth, _selectedFps);
    }

    /// <summary>
    /// Works as a toggle: a click while animating stops the preview and returns.
    /// </summary>
    private async void OnPreviewClick(object sender, RoutedEventArgs e)
    {
        if (!IsLoaded) return;
        try
        {
            if (_isAnimating)
            {
                StopPreviewAnimation();
                return;
            }

            if (_composition == null || _videoDuration <= 0) return;
            var duration = DurationSlider?.Value ?? 5;
            var startTime = StartTimeSlider?.Value ?? 0;
            if (duration <= 0) return;

            // Update button text
            PreviewButton.Content = L10n.L("gif/stop_preview");
            _isAnimating = true;

            // Estimate frame count
            var estimatedFrames = Math.Min(20, Math.Max(1, (int)(duration * _selectedFps / _selectedSpeed)));
            var previewInterval = duration / estimatedFrames;

            // Clear old frames
            if (_previewFrames != null)
            {
                foreach (var f in _previewFrames)
                {
                    try { f.Dispose(); } catch { }
                }
            }
            var frames = new List<Windows.Graphics.Imaging.SoftwareBitmap>();
            // The new list is published before the first await; StopPreviewAnimation nulls the
            // field, which this loop and the check after it detect by reference.
            _previewFrames = frames;

            for (int i = 0; i < estimatedFrames; i++)
            {
                if (!_isAnimating || _previewFrames != frames) break;
                var time = TimeSpan.FromSeconds(startTime + i * previewInterval);
                // Sampling stops at the clip end, so a segment near the end can yield fewer
                // frames.
                if (time.TotalSeconds > _videoDuration) break;
                try
                {
                    // Preview frames use the exact output width, unlike the still preview, which
                    // is at least 320 px wide.
                    var previewWidth = _selectedWidth;
                    var previewHeight = (int)(previewWidth * 9.0 / 16.0);
                    var stream = await _composition.GetThumbnailAsync(time, previewWidth, previewHeight,
                        VideoFramePrecision.NearestFrame);

                    // Decode to SoftwareBitmap (Bgra8 Premultiplied)
                    var decoder = await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(stream);
                    var bitmap = await decoder.GetSoftwareBitmapAsync(
                        Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
                        Windows.Graphics.Imaging.BitmapAlphaMode.Premultiplied);
                    frames.Add(bitmap);
                }
                catch (Exception ex)
                {
                    Logger.Error("GIF", ex, $"Failed to extract preview frame at {time.TotalSeconds:F1}s");
                }
            }

            // If the preview was stopped while frames were decoding, this run still owns its
            // frames and disposes them here.
            if (_previewFrames != frames)
            {
                foreach (var f in frames)
                {
                    try { f.Dispose(); } catch { }
                }
                return;
            }

            Logger.Log("GIF", $"Preview: extracted {_previewFrames.Count}/{estimatedFrames} frames");
            if (_previewFrames.Count == 0)
            {
                // With no frames decoded, stopping restores the button text.
                StopPreviewAnimation();
                return;
            }

            _previewFrameIndex = 0;

            // Play back at actual GIF fps and speed
            var playbackFps = _selectedFps / _selectedSpeed;
            // Plays at fps ÷ speed with at least 33 ms between frames: 10 fps at 1x gives 100 ms,
            // at 0.5x gives 50 ms, and 15 fps at 0.5x hits the 33 ms floor.
            var intervalMs = Math.Max(33, (int)(1000.0 / Math.Max(1, playbackFps)));

            _previewTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(intervalMs)
            };
            _previewTimer.Tick += OnPreviewTimerTick;
            _previewTimer.Start();
        }
        catch (Exception ex)
        {
            Logger.Error("GIF", ex, "OnPreviewClick failed");
            StopPreviewAnimation();
        }
    }

    /// <summary>
    /// Shows each decoded frame once and stops after the last; there is no looping. The index
    /// advances even when a tick fails, so one bad frame is skipped, not retried.
    /// </summary>
    private async void OnPreviewTimerTick(object sender, object e)
    {
        var frames = _previewFrames;
        if (!_isAnimating || frames == null || _previewFrameIndex >= frames.Count)
        {
            StopPreviewAnimation();
            return;
        }

        try
        {
            // Cache source — avoids per-tick allocation
            _previewSource ??= new Microsoft.UI.Xaml.Media.Imaging.SoftwareBitmapSource();

            var frame = frames[_previewFrameIndex];
            // Read-only bitmaps are skipped, leaving the previous image on screen for that tick.
            if (frame != null && !frame.IsReadOnly)
            {
                await _previewSource.SetBitmapAsync(frame);
            }
            PreviewImage.Source = _previewSource;

            var dur = DurationSlider?.Value ?? 5;
            var frameCount = Math.Max(1, (int)(dur * _selectedFps / _selectedSpeed));
            // Shows the frame's position, the count decoded and the frame count the real GIF would
            // have.
            FrameCounterText.Text = L10n.L("gif/preview_frame_actual", _previewFrameIndex + 1, frames.Count, frameCount);
        }
        catch (Exception ex)
        {
            Logger.Error("GIF", ex, $"Preview tick failed at frame {_previewFrameIndex}");
        }
        _previewFrameIndex++;
    }

    /// <summary>
    /// Can run repeatedly, since each step allows for state that is already cleared; it also resets
    /// the button text and frees every held frame.
    /// </summary>
    private void StopPreviewAnimation()
    {
        _previewTimer?.Stop();
        _previewTimer = null;
        _isAnimating = false;
        _previewSource = null;
        // Restore button text
        try { PreviewButton.Content = L10n.L("gif/preview_effect"); } catch { }
        if (_previewFrames != null)
        {
            foreach (var f in _previewFrames)
            {
                try { f.Dispose(); } catch { }
            }
            _previewFrames = null;
        }
    }

    private async void OnGenerate(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Keep the dialog open until production is genuinely complete; the owner
        // later decides the terminal action after a deterministic close.
        args.Cancel = true;
        // Stops double clicks while a run is in flight, and runs after the dialog has closed.
        if (_generationInFlight || _closed) return;
        if (string.IsNullOrEmpty(_selectedFilePath) || _composition == null || _videoDuration <= 0) return;
        _generationInFlight = true;
        _ = TelemetryService.ReportFeatureActionAsync("gif", "started");
        StopPreviewAnimation();
        IsPrimaryButtonEnabled = false;
        SuccessPanel.Visibility = Visibility.Collapsed;
        FailurePanel.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Visible;
        ProgressBar.Value = 0;
        ProgressText.Text = L10n.L("gif/generating", 0);

        try
        {
            // First admission check, before a reservation is requested; a false result lands in
            // the OperationCanceledException handler.
            if (_creationAdmission?.Invoke() == false) throw new OperationCanceledException("GIF owner changed");
            // A null reservation means no reservation factory was supplied.
            var reservation = _reserveCreation is null ? null : await _reserveCreation();
            try
            {
                // Authority admits only on contact and a closing owner cannot expose contact;
                // this final unit/admission test prevents the local operation after that order closes.
                if (_closed || _creationAdmission?.Invoke() == false || reservation?.CanAdmit == false)
                    throw new OperationCanceledException("GIF admission changed");
                // Create output directory
                var gifDir = MediaFolderStorage.OutputDirectory(_gifOutputDir, _organizeMediaByDate);
                Directory.CreateDirectory(gifDir);

                // Build filename
                var baseName = Path.GetFileNameWithoutExtension(_selectedFilePath);
                var fileName = FileNamingHelper.GenerateGifFileName(baseName, "");
                var outputPath = Path.Combine(gifDir, fileName);

                var offsetTime = StartTimeSlider?.Value ?? 0;
                var duration = DurationSlider?.Value ?? 5;
                // The speed reaches the GIF through its frame rate, as the estimate and the preview
                // count it (fps / speed).
                await _gifService.CreateGifAsync(_selectedFilePath, outputPath, offsetTime, duration, (int)Math.Round(_selectedFps / _selectedSpeed), _selectedWidth);
            }
            finally { if (reservation != null) await reservation.DisposeAsync(); }
        }
        catch (CreationReservationException reservationError)
        {
            ProgressPanel.Visibility = Visibility.Collapsed;
            // Limit-reached and busy codes share the busy message, and every other reservation
            // code shows the unavailable one.
            GifFailureText.Text = L10n.L(
                reservationError.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY"
                    ? "windows/tiers/quota_busy"
                    : "windows/tiers/quota_unavailable");
            FailurePanel.Visibility = Visibility.Visible;
        }
        catch (OperationCanceledException)
        {
            // After the dialog closes, a cancellation changes no UI.
            if (!_closed)
            {
                ProgressPanel.Visibility = Visibility.Collapsed;
                GifFailureText.Text = L10n.L("windows/tiers/quota_unavailable");
                FailurePanel.Visibility = Visibility.Visible;
            }
        }
        catch (Exception ex)
        {
            Logger.Error("GIF", ex, "GIF generation failed");
            ProgressPanel.Visibility = Visibility.Collapsed;
            // The same localized message fills both the progress text and the failure panel.
            ProgressText.Text = L10n.L("gif/load_failed", ex.Message);
            GifFailureText.Text = ProgressText.Text;
            FailurePanel.Visibility = Visibility.Visible;
        }
        finally
        {
            _generationInFlight = false;
            // The button comes back only if the dialog is still open and a video is loaded.
            if (!_closed) IsPrimaryButtonEnabled = CanGenerate;
        }
    }

    private void OnOpenInExplorer(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(_lastSavedPath))
        {
            // Explorer's /select switch opens the folder with the saved GIF highlighted, and any
            // launch failure is ignored.
            try { Process.Start("explorer.exe", $"/select,\"{_lastSavedPath}\""); }
            catch { }
        }
    }
}
