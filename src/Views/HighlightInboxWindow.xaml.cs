/*
 * Shows a window listing highlight sessions read from local storage, with a detail pane holding a
 * score timeline, ranked highlight cards, auto-slice progress, and actions to keep, delete,
 * preview, export, share, or build GIFs and reels. ShowShared opens one shared instance.
 * ReloadAsync loads sessions on a worker thread, then calls RenderSessionList, RenderDetail and
 * UpdateLiveSessionLabels. Detection-service and auto-slicer events, plus a one-second timer, are
 * marshalled through the DispatcherQueue to trigger reloads or label refreshes. Generation
 * counters let a newer reload or preview supersede one still awaiting, and post-await steps check
 * _closed because OnClosed detaches handlers and disposes the player.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Windows.Storage.Pickers;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using WinRT.Interop;

namespace SelvoNor.Views;

public sealed partial class HighlightInboxWindow : Window
{
    /// <summary>
    /// Base window size in device-independent pixels. ResizeForDisplay scales it by the window DPI
    /// and clamps it to the display's work area.
    /// </summary>
    private const Double DefaultWidth = 880.0;
    private const Double DefaultHeight = 600.0;

    /// <summary>
    /// The one open instance. It is set by ShowShared and cleared by that instance's Closed
    /// handler.
    /// </summary>
    private static HighlightInboxWindow? s_shared;

    /// <summary>
    /// Shared by every preview. AutoPlay is off, so nothing plays until PlayFileAsync calls Play
    /// after setting a source.
    /// </summary>
    private readonly Windows.Media.Playback.MediaPlayer _player = new() {AutoPlay = false};
    /// <summary>
    /// The three service callbacks are kept in fields so OnClosed can unsubscribe the exact
    /// delegate instances that the constructor subscribed.
    /// </summary>
    private readonly Action<HighlightShadowSessionSummary> _onSessionFinished;
    private readonly Action<String> _onLiveSessionUpdated;
    private readonly Action _onClipsUpdated;
    /// <summary>
    /// Maps session id to the subtitle TextBlock of its list row. UpdateLiveSessionLabels and
    /// UpdateFeedback can then change row text in place without rebuilding the list.
    /// RenderSessionList rebuilds this map.
    /// </summary>
    private readonly Dictionary<String, TextBlock> _rowSubtitles = new(StringComparer.Ordinal);
    /// <summary>
    /// Directories that already have a background stale-session recovery started. Nothing in this
    /// class removes entries, so TriggerStaleRecovery starts at most one recovery per directory for
    /// the life of the window.
    /// </summary>
    private readonly HashSet<String> _recoveringDirectories = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Directories whose recovery finished without producing a result. UpdateLiveSessionLabels uses
    /// this set to show the "none" text instead of "recovering" or "pending".
    /// </summary>
    private readonly HashSet<String> _recoveredWithoutResult = new(StringComparer.OrdinalIgnoreCase);
    private Microsoft.UI.Dispatching.DispatcherQueueTimer? _liveStatusTimer;
    /// <summary>
    /// True while a finalize-now request is running. It blocks a second click and is reset either
    /// when that request completes or when the recorder raises SessionFinished.
    /// </summary>
    private Boolean _finalizingNow;
    private List<HighlightV21InboxSession> _sessions = [];
    /// <summary>
    /// Ranking preference profile, decoded from app settings when the window is created.
    /// RecordPreference updates it and writes it back; the reset link in BuildPersonalizedBanner
    /// clears it.
    /// </summary>
    private HighlightPreferenceProfile _preference = HighlightPreferenceStore.Decode(AppSettings.Instance.Get<String>(PreferenceSettingsKey));
    /// <summary>
    /// Looked up on every access, so it goes back to null as soon as a reload drops the selected id
    /// from _sessions.
    /// </summary>
    private HighlightV21InboxSession? Selected => _sessions.FirstOrDefault(session => session.Id == _selectedId);
    private String? _selectedId;
    private String? _exportingId;
    private String? _message;
    private String? _previewingId;
    private String? _renderingReelId;
    /// <summary>
    /// Incremented by StopPreview and PlayFileAsync. An awaiting PlayFileAsync whose captured value
    /// no longer matches knows a newer preview or a stop happened and must not set the player
    /// source.
    /// </summary>
    private Int32 _previewGeneration;
    /// <summary>
    /// Incremented at the start of each ReloadAsync. Only the most recent call applies its loaded
    /// list, so an older, slower load cannot overwrite newer data.
    /// </summary>
    private Int32 _reloadGeneration;
    /// <summary>
    /// Set while RenderSessionList repopulates the list, so the SelectionChanged events raised by
    /// clearing items and assigning SelectedItem do not reset preview or detail state.
    /// </summary>
    private Boolean _suppressSelection;
    private Boolean _closed;
    private Boolean _sortByTime;
    private const String PreferenceSettingsKey = "HighlightInboxPreferenceV1";
    private Boolean _moreExpanded;
    private readonly Dictionary<String, ImageSource> _thumbnails = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<String> _thumbnailLoading = new(StringComparer.OrdinalIgnoreCase);
    public HighlightFeedbackLedger FeedbackLedger => _feedbackLedger;
    /// <summary>
    /// The ledger starts with telemetry off. SetTelemetryEnabled toggles it, and every telemetry
    /// call in this class first checks IsTelemetryEnabled.
    /// </summary>
    private readonly HighlightFeedbackLedger _feedbackLedger = new(false, null, null);
    private String? _cachedTelemetryInstallId;
    /// <summary>
    /// Path handed from ShareClip to OnShareDataRequested, which runs later when the share UI asks
    /// for data.
    /// </summary>
    private String? _sharePath;
    /// <summary>
    /// Preview id used for reel playback, so PreviewHost visibility can follow reel playback as
    /// well as per-event clips.
    /// </summary>
    private const String ReelPreviewId = "reel";

    public void SetTelemetryEnabled(Boolean enabled) => _feedbackLedger.IsTelemetryEnabled = enabled;

    /// <summary>
    /// Returns a per-install id for telemetry. It uses the in-memory cache first, then a stored
    /// value that passes the UUID check (trimmed and lowercased), and otherwise creates a new GUID,
    /// stores it in settings and caches it. Later calls return the same value without reading
    /// settings again.
    /// </summary>
    private String TelemetryInstallId()
    {
        if (_cachedTelemetryInstallId is not null)
        {
            return _cachedTelemetryInstallId;
        }
        var existing = AppSettings.Instance.Get<String>("HlTelemetryInstallUuid");
        if (!String.IsNullOrWhiteSpace(existing) && HighlightFeedbackLedger.IsValidUuid(existing.Trim()))
        {
            _cachedTelemetryInstallId = existing.Trim().ToLowerInvariant();
            return _cachedTelemetryInstallId;
        }
        var fresh = Guid.NewGuid().ToString("D").ToLowerInvariant();
        AppSettings.Instance.Set("HlTelemetryInstallUuid", fresh);
        _cachedTelemetryInstallId = fresh;
        return fresh;
    }

    /// <summary>
    /// Win32 call that returns the DPI of the window. ResizeForDisplay treats a zero result as 96
    /// DPI, a scale of 1.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern UInt32 GetDpiForWindow(IntPtr hwnd);

    /// <summary>
    /// Creates the window on first use and activates it on every call, so repeated calls bring the
    /// existing window forward instead of opening another one.
    /// </summary>
    public static void ShowShared(ElementTheme theme)
    {
        if (s_shared is null)
        {
            var created = new HighlightInboxWindow(theme);
            created.Closed += (_, _) =>
            {
                // Clears the static reference only if it still points at the window being closed,
                // so a closing window cannot wipe out a different instance stored later.
                if (ReferenceEquals(s_shared, created))
                {
                    s_shared = null;
                }
            };
            s_shared = created;
        }
        s_shared.Activate();
    }

    public static void CloseShared()
    {
        s_shared?.Close();
    }

    /// <summary>
    /// GIF creation callback supplied from outside this class. When it is null, MakeGifAsync
    /// returns without doing anything.
    /// </summary>
    public static Func<XamlRoot, String, HighlightGifPlan, System.Threading.Tasks.Task>? GifMaker { get; set; }

    private HighlightInboxWindow(ElementTheme theme)
    {
        InitializeComponent();
        WindowIconHelper.Apply(this);
        ((FrameworkElement)Root).RequestedTheme = theme;
        Title = L10n.L("highlight/inbox/title");
        SessionsHeading.Text = L10n.L("highlight/inbox/sessions");
        TimelineHeading.Text = L10n.L("highlight/inbox/timeline");
        PresetLabel.Text = L10n.L("v21_hub/highlight/preset_label");
        PresetFewButton.Content = L10n.L("v21_hub/highlight/preset_few");
        PresetBalancedButton.Content = L10n.L("v21_hub/highlight/preset_balanced");
        PresetManyButton.Content = L10n.L("v21_hub/highlight/preset_many");
        ReanalyzeManyButton.Content = L10n.L("v21_hub/highlight/reanalyze_many_cta");
        // Uses the application's accent button style for the reanalyze button only if that
        // resource exists and is a Style. Otherwise the button keeps its default style.
        if (Microsoft.UI.Xaml.Application.Current?.Resources is { } appResources && appResources.TryGetValue("AccentButtonStyle", out var accentStyleObj) && accentStyleObj is Style accentStyle)
        {
            ReanalyzeManyButton.Style = accentStyle;
        }
        EmptyTitle.Text = L10n.L("highlight/inbox/empty/title");
        EmptyDescription.Text = L10n.L("highlight/inbox/empty/desc");
        PendingText.Text = L10n.L("highlight/inbox/session/pending");
        // The finalize-now label is shown both in the pending panel and in the live banner, and
        // each falls back to built-in text if the localization key is missing.
        FinalizeNowButton.Content = LOrFallback("highlight/inbox/action/finalize_now", "立即结算本局");
        LiveFinalizeNowButton.Content = LOrFallback("highlight/inbox/action/finalize_now", "立即结算本局");
        NoneText.Text = L10n.L("highlight/inbox/session/none");
        SortScoreButton.Content = L10n.L("highlight/inbox/sort/score");
        SortTimeButton.Content = L10n.L("highlight/inbox/sort/time");
        PreviewPlayer.SetMediaPlayer(_player);
        ResizeForDisplay();
        // The preview takes 38% of the detail area's height, rounded and clamped to 140–250. For
        // example, a 500-pixel area gives 190, 300 gives 114 which is raised to 140, and 800 gives
        // 304 which is capped at 250.
        DetailArea.SizeChanged += (_, args) => PreviewHost.Height = Math.Clamp(Math.Round(args.NewSize.Height * 0.38), 140, 250);
        // The recorder may raise these events from another thread, so each handler queues its work
        // on the window's dispatcher and checks _closed there. By the time the work runs, the
        // window may already be closed.
        _onSessionFinished = summary =>
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // A finished session also releases the finalize-now lock. This covers a finalize
                // that ends through the recorder's event rather than through the awaited call in
                // OnFinalizeNowClick.
                _finalizingNow = false;
                FinalizeNowButton.IsEnabled = true;
                LiveFinalizeNowButton.IsEnabled = true;
                if (!_closed)
                {
                    ReloadAsync();
                }
            });
        };
        HighlightDetectionService.Shadow.SessionFinished += _onSessionFinished;
        _onLiveSessionUpdated = _ =>
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (!_closed)
                {
                    ReloadAsync();
                }
            });
        };
        HighlightDetectionService.Shadow.LiveSessionUpdated += _onLiveSessionUpdated;
        _onClipsUpdated = () =>
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (!_closed)
                {
                    ReloadAsync();
                }
            });
        };
        HighlightAutoSlicer.Shared.ClipsUpdated += _onClipsUpdated;
        // Starts the shared auto-slicer when the window opens; ClipsUpdated from it triggers
        // reloads.
        HighlightAutoSlicer.Shared.Start();
        // A repeating one-second timer refreshes the live-session counters. OnClosed stops it.
        _liveStatusTimer = DispatcherQueue.CreateTimer();
        _liveStatusTimer.Interval = TimeSpan.FromSeconds(1);
        _liveStatusTimer.IsRepeating = true;
        _liveStatusTimer.Tick += (_, _) => UpdateLiveSessionLabels();
        _liveStatusTimer.Start();
        Closed += OnClosed;
        ReloadAsync();
    }

    /// <summary>
    /// Returns the localized text, or the given fallback when the lookup comes back empty or
    /// returns the key itself unchanged. Any arguments are formatted into the fallback with the
    /// current culture, the same way they are passed to the localized lookup.
    /// </summary>
    private static String LOrFallback(String key, String fallback, params Object[] args)
    {
        var value = args.Length == 0 ? L10n.L(key) : L10n.L(key, args);
        if (String.IsNullOrEmpty(value) || value == key)
        {
            return args.Length == 0 ? fallback : String.Format(CultureInfo.CurrentCulture, fallback, args);
        }
        return value;
    }

    /// <summary>
    /// A session is live when its directory matches the recorder's active directory. Both paths are
    /// made absolute, trailing separators are trimmed, and they are compared case-insensitively, so
    /// "C:\x\s1\" matches "c:\X\s1". Any path error counts as not live.
    /// </summary>
    private static Boolean IsLiveSession(HighlightV21InboxSession session)
    {
        var activeDir = HighlightDetectionService.Shadow.ActiveSessionDirectory;
        if (String.IsNullOrEmpty(activeDir))
        {
            return false;
        }
        try
        {
            var sessionFull = System.IO.Path.GetFullPath(session.Directory).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var activeFull = System.IO.Path.GetFullPath(activeDir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            return String.Equals(sessionFull, activeFull, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Starts background recovery for a session that has no result and is not the live one. It runs
    /// at most once per directory, then either reloads the list or marks the directory as recovered
    /// without data.
    /// </summary>
    private void TriggerStaleRecovery(HighlightV21InboxSession session)
    {
        if (_closed || session.Result is not null || IsLiveSession(session))
        {
            return;
        }
        // HashSet.Add returns false for a directory that is already being recovered, which
        // prevents a duplicate recovery task when reloads and detail renders call this repeatedly.
        if (!_recoveringDirectories.Add(session.Directory))
        {
            return;
        }
        var directory = session.Directory;
        // The preset the session was analyzed with takes priority; the current global preset is
        // used only when none was recorded.
        var preset = session.AnalyzedPreset ?? HighlightDetectionService.CurrentAnalysisPreset;
        System.Threading.Tasks.Task
            .Run(() => HighlightShadowRecorder.RecoverStaleSession(directory, preset, msg => Logger.Log("HighlightInbox", msg)))
            .ContinueWith(task =>
            {
                // The continuation runs on the thread pool, so UI changes are queued back onto the
                // dispatcher.
                DispatcherQueue.TryEnqueue(() =>
                {
                    if (_closed)
                    {
                        return;
                    }
                    // A non-null result means recovery produced data, so the list is reloaded;
                    // otherwise the directory is marked as finished without data and the pending
                    // text of the still-selected session is changed to the "none" message.
                    if (task.IsCompletedSuccessfully && task.Result is not null)
                    {
                        ReloadAsync();
                        return;
                    }
                    _recoveredWithoutResult.Add(directory);
                    if (Selected?.Directory is { } selectedDir && String.Equals(selectedDir, directory, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Selected?.Result is null)
                        {
                            PendingText.Text = L10n.L("highlight/inbox/session/none");
                        }
                    }
                });
            }, System.Threading.Tasks.TaskScheduler.Default);
    }

    /// <summary>
    /// Runs every second and after each render. It refreshes every row subtitle, then shows the
    /// selected session's live status. A live session without a result shows the status in the
    /// pending text with the finalize button; a live session with a result shows the status in the
    /// banner.
    /// </summary>
    private void UpdateLiveSessionLabels()
    {
        if (_closed)
        {
            return;
        }
        var recorder = HighlightDetectionService.Shadow;
        var liveSeconds = recorder.ActiveSessionSeconds;
        var liveClipCount = recorder.ActiveReplayClipCount;
        foreach (var session in _sessions)
        {
            if (_rowSubtitles.TryGetValue(session.Id, out var label))
            {
                label.Text = SessionSubtitle(session);
            }
        }
        var selected = Selected;
        if (selected is null)
        {
            LiveSessionBanner.Visibility = Visibility.Collapsed;
            FinalizeNowButton.Visibility = Visibility.Collapsed;
            return;
        }
        if (IsLiveSession(selected))
        {
            // The counter never drops below the recorder's own clip count. For example, 3 visible
            // events and 5 recorder clips give 5.
            var displayCount = Math.Max(selected.VisibleEvents.Count, liveClipCount);
            // A session with a source video, or a recorder in recording mode, uses the
            // seconds-only status. Otherwise the status also shows the captured clip count.
            var status = (selected.HasSourcePath || recorder.IsActiveRecordingSession)
                ? LOrFallback("highlight/inbox/session/live_recording_status", "本局录制中 · 已监测 {0} 秒", liveSeconds)
                : LOrFallback("highlight/inbox/session/live_status", "本局静默回溯进行中 · 已监测 {0} 秒 · 已捕获 {1} 段高光", liveSeconds, displayCount);
            if (selected.Result is null)
            {
                PendingText.Text = status;
                FinalizeNowButton.Visibility = Visibility.Visible;
                LiveSessionBanner.Visibility = Visibility.Collapsed;
            }
            else
            {
                LiveSessionBannerText.Text = status;
                LiveSessionBanner.Visibility = Visibility.Visible;
                FinalizeNowButton.Visibility = Visibility.Collapsed;
            }
            return;
        }
        LiveSessionBanner.Visibility = Visibility.Collapsed;
        FinalizeNowButton.Visibility = Visibility.Collapsed;
        if (selected.Result is null)
        {
            // For a non-live pending session, a finished recovery with no data takes priority,
            // then a recovery in progress, then the plain pending text.
            PendingText.Text = _recoveredWithoutResult.Contains(selected.Directory)
                ? L10n.L("highlight/inbox/session/none")
                : _recoveringDirectories.Contains(selected.Directory)
                ? LOrFallback("highlight/inbox/session/recovering", "正在恢复并分析这一局的高光记录...")
                : L10n.L("highlight/inbox/session/pending");
        }
    }

    /// <summary>
    /// For the live session, this forces the recorder to finalize. For a stale session with no
    /// result, it runs recovery directly. Failures are only logged, and the lock is then released
    /// and the list reloaded.
    /// </summary>
    private async void OnFinalizeNowClick(Object sender, RoutedEventArgs e)
    {
        if (_closed || _finalizingNow)
        {
            return;
        }
        // The selection is read before the await, so the action applies to the session that was
        // selected when the button was clicked.
        var selected = Selected;
        _finalizingNow = true;
        FinalizeNowButton.IsEnabled = false;
        LiveFinalizeNowButton.IsEnabled = false;
        try
        {
            if (selected is not null && IsLiveSession(selected))
            {
                await HighlightDetectionService.Shadow.ForceFinalizeCurrentSessionAsync();
            }
            else if (selected is not null && selected.Result is null)
            {
                var preset = selected.AnalyzedPreset ?? HighlightDetectionService.CurrentAnalysisPreset;
                var directory = selected.Directory;
                await System.Threading.Tasks.Task.Run(() => HighlightShadowRecorder.RecoverStaleSession(directory, preset, msg => Logger.Log("HighlightInbox", msg)));
            }
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Finalize now failed: {ex.Message}");
        }
        if (!_closed)
        {
            _finalizingNow = false;
            FinalizeNowButton.IsEnabled = true;
            LiveFinalizeNowButton.IsEnabled = true;
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Marks the window closed first, so queued callbacks and code resuming after an await see
    /// _closed and stop. It then detaches the service and slicer handlers, stops the preview and
    /// disposes the player.
    /// </summary>
    private void OnClosed(Object sender, WindowEventArgs args)
    {
        _closed = true;
        _liveStatusTimer?.Stop();
        HighlightDetectionService.Shadow.SessionFinished -= _onSessionFinished;
        HighlightDetectionService.Shadow.LiveSessionUpdated -= _onLiveSessionUpdated;
        HighlightAutoSlicer.Shared.ClipsUpdated -= _onClipsUpdated;
        StopPreview();
        try
        {
            _player.Dispose();
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Player dispose failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Sizes the window for its monitor. For example, 144 DPI gives a scale of 1.5 and a size of
    /// 1320×900, then the size is capped at 95% of the work-area width and 90% of its height. A
    /// 1280×720 work area gives 1216×648. Any failure is logged and the default size is kept.
    /// </summary>
    private void ResizeForDisplay()
    {
        try
        {
            var dpi = GetDpiForWindow(WindowNative.GetWindowHandle(this));
            var scale = dpi > 0 ? dpi / 96.0 : 1;
            var width = (Int32)Math.Round(DefaultWidth * scale);
            var height = (Int32)Math.Round(DefaultHeight * scale);
            var workArea = Microsoft.UI.Windowing.DisplayArea.GetFromWindowId(AppWindow.Id, Microsoft.UI.Windowing.DisplayAreaFallback.Nearest)?.WorkArea;
            if (workArea is { Width: > 0, Height: > 0 } wa)
            {
                width = Math.Min(width, (Int32)(wa.Width * 0.95));
                height = Math.Min(height, (Int32)(wa.Height * 0.9));
            }
            AppWindow.Resize(new Windows.Graphics.SizeInt32(width, height));
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Resize failed: {ex.Message}");
        }
    }

    private async System.Threading.Tasks.Task ReloadAsync()
    {
        List<HighlightV21InboxSession> loaded;
        var generation = ++_reloadGeneration;
        try
        {
            // Sessions are loaded off the UI thread. A load failure is logged and treated as an
            // empty list, so the empty state is shown.
            var root = HighlightV21InboxStore.SessionsRoot(DistributionChannel.LocalDataRoot);
            loaded = (await System.Threading.Tasks.Task.Run(() => HighlightV21InboxStore.LoadSessions(root))).ToList();
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Load failed: {ex.GetType().Name}: {ex.Message}");
            loaded = [];
        }
        // A newer reload or a window close during the await makes this result stale, so it is
        // dropped.
        if (_closed || generation != _reloadGeneration)
        {
            return;
        }
        // Dismissed sessions are hidden. If the selected session is gone, the preview stops and
        // selection moves to the first session, or to none when the list is empty.
        _sessions = loaded.Where(session => !session.Feedback.Dismissed).ToList();
        if (_selectedId is null || _sessions.All(session => session.Id != _selectedId))
        {
            StopPreview();
            _selectedId = _sessions.FirstOrDefault()?.Id;
        }
        RenderSessionList();
        RenderDetail();
        UpdateLiveSessionLabels();
        // Every non-live session still without a result gets a recovery attempt. Directories
        // already attempted are skipped inside TriggerStaleRecovery.
        foreach (var session in _sessions.Where(s => s.Result is null && !IsLiveSession(s)))
        {
            TriggerStaleRecovery(session);
        }
    }

    /// <summary>
    /// Applies a feedback change to the in-memory session (a copy made with "with") and persists
    /// it. A failed write is only logged, so the in-memory feedback stays changed, and the row
    /// subtitle is refreshed in place.
    /// </summary>
    private void UpdateFeedback(String sessionId, Func<HighlightV21InboxFeedback, HighlightV21InboxFeedback> change)
    {
        var index = _sessions.FindIndex(session => session.Id == sessionId);
        if (index < 0)
        {
            return;
        }
        var session = _sessions[index];
        var feedback = change(session.Feedback);
        _sessions[index] = session with {Feedback = feedback};
        if (!HighlightV21InboxStore.WriteFeedback(session.Directory, feedback))
        {
            Logger.Log("HighlightInbox", $"Cannot write feedback for {sessionId}");
        }
        if (_rowSubtitles.TryGetValue(sessionId, out var label))
        {
            label.Text = SessionSubtitle(_sessions[index]);
        }
    }

    /// <summary>
    /// Rebuilds every list row from _sessions. Each row stores its session id in Tag, and the row
    /// of the current selection is selected again. The empty-state panel swaps with the main area
    /// when there are no sessions.
    /// </summary>
    private void RenderSessionList()
    {
        _suppressSelection = true;
        try
        {
            _rowSubtitles.Clear();
            SessionList.Items.Clear();
            foreach (var session in _sessions)
            {
                var subtitle = new TextBlock {Text = SessionSubtitle(session), Style = LocalStyle("InboxSecondaryTextStyle")};
                _rowSubtitles[session.Id] = subtitle;
                var content = new StackPanel {Spacing = 2, Padding = new Thickness(0, 6, 0, 6)};
                content.Children.Add(new TextBlock {Text = SessionTitle(session), FontSize = 14, TextWrapping = TextWrapping.Wrap});
                var meta = new StackPanel {Orientation = Orientation.Horizontal, Spacing = 6};
                // The badge reads "recording" when the session has a source video path, and
                // "replay" otherwise.
                meta.Children.Add(new Border {Style = LocalStyle("InboxChipStyle"), Child = new TextBlock {Text = L10n.L(session.HasSourcePath ? "highlight/inbox/badge/recording" : "highlight/inbox/badge/replay"), FontSize = 11}});
                meta.Children.Add(subtitle);
                content.Children.Add(meta);
                var item = new ListViewItem {Content = content, Tag = session.Id};
                SessionList.Items.Add(item);
                if (session.Id == _selectedId)
                {
                    SessionList.SelectedItem = item;
                }
            }
        }
        finally
        {
            _suppressSelection = false;
        }
        var empty = _sessions.Count == 0;
        EmptyState.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        MainArea.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Uses the start time converted to local time in the culture's short date-and-time format, or
    /// the session id when no start time exists.
    /// </summary>
    private static String SessionTitle(HighlightV21InboxSession session) =>
        session.StartedAt is { } started ? started.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) : session.Id;

    /// <summary>
    /// A live session shows elapsed seconds and the larger of its visible-event count and the
    /// recorder's clip count. Other sessions show a recovering label while pending, or their
    /// visible-event count.
    /// </summary>
    private static String SessionSubtitle(HighlightV21InboxSession session)
    {
        if (IsLiveSession(session))
        {
            var liveSeconds = HighlightDetectionService.Shadow.ActiveSessionSeconds;
            var displayCount = Math.Max(session.VisibleEvents.Count, HighlightDetectionService.Shadow.ActiveReplayClipCount);
            return LOrFallback("highlight/inbox/session/live_badge", "进行中 · {0}秒 · {1}段", liveSeconds, displayCount);
        }

        return session.IsPending
            ? LOrFallback("highlight/inbox/session/recovering", "正在恢复...")
            : L10n.L("highlight/inbox/session/count", session.VisibleEvents.Count);
    }

    /// <summary>
    /// Ignores programmatic selection changes and re-selecting the current row. A real change stops
    /// the preview, clears the message and collapses the "more" tier before rendering the new
    /// session.
    /// </summary>
    private void OnSessionSelectionChanged(Object sender, SelectionChangedEventArgs e)
    {
        if (_suppressSelection)
        {
            return;
        }
        var id = (SessionList.SelectedItem as ListViewItem)?.Tag as String;
        if (id is null || id == _selectedId)
        {
            return;
        }
        StopPreview();
        _message = null;
        _selectedId = id;
        _moreExpanded = false;
        RenderDetail();
    }

    /// <summary>
    /// Rebuilds the detail pane for the selected session. A pending session shows only the pending
    /// panel and gets a recovery attempt. A session with a result shows presets, the timeline, the
    /// slice bar, notices, and cards either in time order or split into featured and "more" tiers
    /// by the ranking.
    /// </summary>
    private void RenderDetail()
    {
        if (_closed)
        {
            return;
        }
        var session = Selected;
        DetailArea.Visibility = session is null ? Visibility.Collapsed : Visibility.Visible;
        if (session is null)
        {
            UpdateLiveSessionLabels();
            return;
        }
        PreviewHost.Visibility = _previewingId == null ? Visibility.Collapsed : Visibility.Visible;
        if (session.Result is null)
        {
            PendingPanel.Visibility = Visibility.Visible;
            TimelinePanel.Visibility = Visibility.Collapsed;
            SlicePanel.Visibility = Visibility.Collapsed;
            NoticePanel.Visibility = Visibility.Collapsed;
            CardsScroller.Visibility = Visibility.Collapsed;
            NonePanel.Visibility = Visibility.Collapsed;
            UpdateLiveSessionLabels();
            TriggerStaleRecovery(session);
            return;
        }
        PendingPanel.Visibility = Visibility.Collapsed;
        TimelinePanel.Visibility = Visibility.Visible;
        UpdateLiveSessionLabels();
        var isLiveClip = HighlightLiveClipLedger.IsLiveClipSession(session);
        // Preset buttons are hidden for live-clip sessions, because ReanalyzeSelectedAsync does
        // not reanalyze those.
        var presetVisibility = isLiveClip ? Visibility.Collapsed : Visibility.Visible;
        PresetLabel.Visibility = presetVisibility;
        PresetFewButton.Visibility = presetVisibility;
        PresetBalancedButton.Visibility = presetVisibility;
        PresetManyButton.Visibility = presetVisibility;
        var activePreset = session.AnalyzedPreset ?? HighlightDetectionService.CurrentAnalysisPreset;
        UpdatePresetSelectionButtons(activePreset);
        DrawTimeline();
        var sourceAvailable = session.HasSourcePath && File.Exists(session.SourcePath);
        RenderSliceBar(session, sourceAvailable);
        NoticePanel.Children.Clear();
        if (!session.HasSourcePath && !isLiveClip)
        {
            AddNotice(L10n.L("highlight/inbox/error/no_source"));
        }
        else if (!sourceAvailable && session.Manifest?.State != "waiting_source")
        {
            AddNotice(L10n.L("highlight/inbox/error/source_missing"));
        }
        if (_message is { } message)
        {
            AddNotice(message);
        }
        AddLibraryHints(session);
        NoticePanel.Visibility = NoticePanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        var events = SortedEvents(session.VisibleEvents);
        SortPanel.Visibility = events.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        SortScoreButton.IsChecked = !_sortByTime;
        SortTimeButton.IsChecked = _sortByTime;
        NonePanel.Visibility = events.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // The "reanalyze with many" shortcut appears only when the session has no events, was not
        // already analyzed with Many, and is not a live-clip session.
        ReanalyzeManyButton.Visibility = (!isLiveClip && session.AnalyzedPreset != HighlightPreset.Many && events.Count == 0) ? Visibility.Visible : Visibility.Collapsed;
        CardsScroller.Visibility = events.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        CardsPanel.Children.Clear();
        if (_sortByTime)
        {
            foreach (var item in events)
            {
                CardsPanel.Children.Add(BuildCard(item, session, sourceAvailable));
            }
            return;
        }
        // The ranking returns ids with a tier. Each id is mapped back to its event, and ranked ids
        // that have no matching event are skipped.
        var ranked = HighlightInboxRanking.Rank(events, SessionDurationSec(session.Result), _preference);
        // ToDictionary throws on a repeated event id, so visible event ids must be unique within a
        // session.
        var eventsById = events.ToDictionary(e => e.Id, StringComparer.Ordinal);
        var featured = new List<HighlightMoment>();
        var more = new List<HighlightMoment>();
        foreach (var row in ranked.Items)
        {
            if (eventsById.TryGetValue(row.Id, out var item))
            {
                (row.Tier == HighlightInboxTier.Featured ? featured : more).Add(item);
            }
        }
        if (ranked.Personalized) {
            CardsPanel.Children.Add(BuildPersonalizedBanner());
        }
        // The "featured" heading only appears when a "more" tier follows it. Otherwise the cards
        // are listed without headings.
        if (more.Count > 0)
        {
            CardsPanel.Children.Add(BuildTierHeading(L10n.L("highlight/inbox/tier/featured")));
        }
        foreach (var item in featured)
        {
            CardsPanel.Children.Add(BuildCard(item, session, sourceAvailable));
        }
        if (more.Count == 0)
        {
            return;
        }
        var toggle = new Button();
        toggle.Margin = new Thickness(0, 8, 0, 0);
        var toggleRow = new StackPanel {Orientation = Orientation.Horizontal, Spacing = 6};
        toggleRow.Children.Add(new FontIcon {Glyph = _moreExpanded ? "\uE70E" : "\uE70D", FontSize = 12});
        toggleRow.Children.Add(new TextBlock {Text = L10n.L("highlight/inbox/tier/more", more.Count)});
        toggle.Content = toggleRow;
        AutomationProperties.SetAutomationId(toggle, "HighlightInboxMoreToggle");
        // Clicking flips the expansion state and rebuilds the whole pane, which rebuilds this
        // toggle with the new icon and shows or hides the extra cards.
        toggle.Click += (_, _) =>
        {
            _moreExpanded = !_moreExpanded;
            RenderDetail();
        };
        CardsPanel.Children.Add(toggle);
        if (!_moreExpanded)
        {
            return;
        }
        foreach (var item in more)
        {
            CardsPanel.Children.Add(BuildCard(item, session, sourceAvailable));
        }
    }

    /// <summary>
    /// Session length in seconds is the larger of the last timeline sample time and the latest
    /// event end. For example, a last sample at 120 and an event ending at 125 give 125. A null
    /// result gives 0.
    /// </summary>
    private static Double SessionDurationSec(HighlightSessionResult? result)
    {
        if (result is null)
        {
            return 0;
        }
        return Math.Max(result.Timeline.Count > 0 ? result.Timeline[^1].T : 0.0, result.Events.Count > 0 ? result.Events.Max(e => e.End) : 0.0);
    }

    private TextBlock BuildTierHeading(String text) => new()
    {
        Text = text,
        Style = LocalStyle("InboxSecondaryTextStyle"),
        FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        Margin = new Thickness(0, 4, 0, 0)
    };

    private UIElement BuildPersonalizedBanner()
    {
        var text = new StackPanel {Spacing = 2, VerticalAlignment = VerticalAlignment.Center};
        text.Children.Add(new TextBlock {Text = L10n.L("highlight/inbox/personalized_label"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold});
        text.Children.Add(new TextBlock {Text = L10n.L("highlight/inbox/personalized/hint"), Style = LocalStyle("InboxSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap});
        var reset = new HyperlinkButton {Content = L10n.L("highlight/inbox/personalized/reset"), VerticalAlignment = VerticalAlignment.Center};
        AutomationProperties.SetAutomationId(reset, "HighlightInboxPreferenceReset");
        // Reset clears the stored profile and the in-memory one, so the next render ranks without
        // personalization.
        reset.Click += (_, _) =>
        {
            AppSettings.Instance.Set(PreferenceSettingsKey, HighlightPreferenceStore.Reset());
            _preference = HighlightPreferenceProfile.Empty;
            RenderDetail();
        };
        var row = new Grid {ColumnSpacing = 12};
        row.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
        row.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
        row.Children.Add(text);
        Grid.SetColumn(reset, 1);
        row.Children.Add(reset);
        return new Border {Style = LocalStyle("InboxCardStyle"), Child = row};
    }

    /// <summary>
    /// Only the first decision on an event trains the preference. If the feedback already holds a
    /// decision for the event id, nothing is recorded, which is why callers run this before
    /// UpdateFeedback writes the decision.
    /// </summary>
    private void RecordPreference(HighlightV21InboxSession? session, HighlightMoment item, Boolean kept)
    {
        if (session is null || session.Feedback.Decisions.ContainsKey(item.Id))
        {
            return;
        }
        _preference = _preference.Recording(HighlightInboxRanking.PrimaryReason(item), kept);
        AppSettings.Instance.Set(PreferenceSettingsKey, HighlightPreferenceStore.Encode(_preference));
    }

    /// <summary>
    /// Time order sorts by start, then id. Score order puts manual events first, then higher score,
    /// earlier start, and id, so equal items always come out in the same order.
    /// </summary>
    private IReadOnlyList<HighlightMoment> SortedEvents(IReadOnlyList<HighlightMoment> events) => _sortByTime
        ? events.OrderBy(e => e.Start).ThenBy(e => e.Id, StringComparer.Ordinal).ToList()
        : events.OrderBy(e => e.Kind == "manual" ? 0 : 1).ThenByDescending(e => e.Score).ThenBy(e => e.Start).ThenBy(e => e.Id, StringComparer.Ordinal).ToList();

    private void OnSortScoreClick(Object sender, RoutedEventArgs e)
    {
        _sortByTime = false;
        RenderDetail();
    }

    private void OnSortTimeClick(Object sender, RoutedEventArgs e)
    {
        _sortByTime = true;
        RenderDetail();
    }

    private void UpdatePresetSelectionButtons(HighlightPreset activePreset)
    {
        StylePresetButton(PresetFewButton, activePreset == HighlightPreset.Few);
        StylePresetButton(PresetBalancedButton, activePreset == HighlightPreset.Balanced);
        StylePresetButton(PresetManyButton, activePreset == HighlightPreset.Many);
    }

    /// <summary>
    /// A selected preset gets the app accent brush as its border and semibold text. It falls back
    /// to the default border and normal weight when the button is not selected or the brush
    /// resource is missing.
    /// </summary>
    private void StylePresetButton(Microsoft.UI.Xaml.Controls.Button btn, Boolean selected)
    {
        btn.BorderThickness = new Thickness(1);
        if (selected && Root.Resources is not null)
        {
            if (Microsoft.UI.Xaml.Application.Current?.Resources is { } appResources && appResources.TryGetValue("AccentFillColorDefaultBrush", out var accentObj) && accentObj is Brush accentBrush)
            {
                btn.BorderBrush = accentBrush;
                btn.FontWeight = Microsoft.UI.Text.FontWeights.SemiBold;
                return;
            }
        }
        btn.ClearValue(Microsoft.UI.Xaml.Controls.Button.BorderBrushProperty);
        btn.FontWeight = Microsoft.UI.Text.FontWeights.Normal;
    }

    private void OnPresetFewClick(Object sender, RoutedEventArgs e) => _ = ReanalyzeSelectedAsync(HighlightPreset.Few);
    private void OnPresetBalancedClick(Object sender, RoutedEventArgs e) => _ = ReanalyzeSelectedAsync(HighlightPreset.Balanced);
    private void OnPresetManyClick(Object sender, RoutedEventArgs e) => _ = ReanalyzeSelectedAsync(HighlightPreset.Many);
    private void OnReanalyzeManyClick(Object sender, RoutedEventArgs e) => _ = ReanalyzeSelectedAsync(HighlightPreset.Many);

    /// <summary>
    /// Sets the global preset before any check, so it changes even when nothing is reanalyzed. The
    /// selected session is then reanalyzed on a worker thread while the preset buttons are
    /// disabled. Afterwards the list is reloaded and pending slicing is processed.
    /// </summary>
    private async System.Threading.Tasks.Task ReanalyzeSelectedAsync(HighlightPreset preset)
    {
        HighlightDetectionService.CurrentAnalysisPreset = preset;
        var session = Selected;
        if (session is null || HighlightLiveClipLedger.IsLiveClipSession(session))
        {
            return;
        }
        // The earlier preset is captured before the reanalysis, because the telemetry needs both
        // the old and the new preset.
        var previousPreset = session.AnalyzedPreset;
        PresetFewButton.IsEnabled = false;
        PresetBalancedButton.IsEnabled = false;
        PresetManyButton.IsEnabled = false;
        ReanalyzeManyButton.IsEnabled = false;
        HighlightSessionResult? reanalyzed = null;
        try
        {
            var dir = session.Directory;
            reanalyzed = await System.Threading.Tasks.Task.Run(() => HighlightDetectionService.Shadow.ReanalyzeSession(dir, preset));
        }
        finally
        {
            if (!_closed)
            {
                if (reanalyzed is not null && _feedbackLedger.IsTelemetryEnabled)
                {
                    HighlightV21InboxTelemetry.RecordPresetChanged(_feedbackLedger, session, preset, previousPreset, TelemetryInstallId(), AppVersion.Current, reanalyzed.Events.Count);
                }
                PresetFewButton.IsEnabled = true;
                PresetBalancedButton.IsEnabled = true;
                PresetManyButton.IsEnabled = true;
                ReanalyzeManyButton.IsEnabled = true;
                await ReloadAsync();
                HighlightAutoSlicer.Shared.ProcessPending();
            }
        }
    }

    /// <summary>
    /// Builds the slice bar from the session manifest: progress status, then reel play and edit
    /// actions, a best-GIF action, keep-all and open-library actions when clips exist, and the
    /// always-present dismiss action. Without a manifest the bar is hidden.
    /// </summary>
    private void RenderSliceBar(HighlightV21InboxSession session, Boolean sourceAvailable)
    {
        SliceStatusPanel.Children.Clear();
        SliceActionsPanel.Children.Clear();
        var manifest = session.Manifest;
        if (manifest is null)
        {
            SlicePanel.Visibility = Visibility.Collapsed;
            return;
        }
        SlicePanel.Visibility = Visibility.Visible;
        // Progress checks clip files with File.Exists and returns the state name with sliced and
        // total counts. For example, "slicing" with 2 of 5 shows a spinner and both numbers.
        var (state, sliced, total) = HighlightAutoSlicePolicy.Progress(manifest, File.Exists);
        switch (state)
        {
            case "waiting_source":
                AddSliceStatus(SliceStatusPanel, true, L10n.L("highlight/inbox/state/waiting_source"));
                break;
            case "slicing":
                AddSliceStatus(SliceStatusPanel, true, L10n.L("highlight/inbox/state/slicing", sliced, total));
                break;
            default:
                if (sliced > 0)
                {
                    AddSliceStatus(SliceStatusPanel, false, L10n.L("highlight/inbox/state/sliced", sliced));
                }
                break;
        }
        var sessionId = session.Id;

        var isLiveClip = HighlightLiveClipLedger.IsLiveClipSession(session);
        if (_renderingReelId == sessionId)
        {
            AddSliceStatus(SliceActionsPanel, true, L10n.L("highlight/inbox/state/rendering_reel"));
        }
        else if (state == "ready" && (sourceAvailable || isLiveClip) && HighlightReelSources.Events(session, File.Exists).Count > 0)
        {
            if (HighlightReelDraftCodec.Load(session.Directory) is not null)
            {
                AddSliceStatus(SliceStatusPanel, false, L10n.L("highlight/reel/draft_ready"));
            }
            if (manifest.ReelPath is { } reel && File.Exists(reel))
            {
                var play = new Button {Content = L10n.L("highlight/inbox/action/play_reel")};
                play.Click += (_, _) => PlayFileAsync(reel, null, ReelPreviewId);
                SliceActionsPanel.Children.Add(play);
            }
            var edit = new Button {Content = L10n.L("highlight/inbox/action/edit_reel"), IsEnabled = _renderingReelId == null};
            edit.Click += (_, _) => EditReelAsync(sessionId);
            SliceActionsPanel.Children.Add(edit);
        }

        if (BestGifTarget(session) is not null)
        {
            var gif = new Button {Content = L10n.L("highlight/inbox/action/best_gif")};
            gif.Click += (_, _) =>
            {
                // The best GIF target is worked out again when the button is clicked, because
                // files may have changed since the bar was built.
                if (BestGifTarget(session) is { } event_)
                {
                    MakeGifAsync(event_, session);
                }
            };
            SliceActionsPanel.Children.Add(gif);
        }

        if (sliced > 0)
        {
            var keep = new Button {Content = L10n.L("highlight/inbox/action/keep_all")};
            keep.Click += (_, _) => KeepAll(sessionId);
            SliceActionsPanel.Children.Add(keep);
            if (manifest.LibraryPath is { } library && Directory.Exists(library))
            {
                var open = new Button {Content = L10n.L("highlight/inbox/action/open_library")};
                open.Click += (_, _) => OpenFolder(library);
                SliceActionsPanel.Children.Add(open);
            }
        }
        var dismiss = new Button {Content = L10n.L("highlight/inbox/action/dismiss_session")};
        dismiss.Click += (_, _) => DismissSession(sessionId);
        SliceActionsPanel.Children.Add(dismiss);
    }

    private void AddSliceStatus(Panel panel, Boolean busy, String text)
    {
        if (busy)
        {
            panel.Children.Add(new ProgressRing {IsActive = true, Width = 14, Height = 14, VerticalAlignment = VerticalAlignment.Center});
        }
        else
        {
            panel.Children.Add(new FontIcon {Glyph = "\uE8C6", FontSize = 12, VerticalAlignment = VerticalAlignment.Center});
        }
        panel.Children.Add(new TextBlock {Text = text, Style = LocalStyle("InboxSecondaryTextStyle"), VerticalAlignment = VerticalAlignment.Center});
    }

    /// <summary>
    /// Marks every manifest clip as kept through the slice policy, records telemetry when enabled,
    /// and re-renders. Sessions without a manifest are ignored.
    /// </summary>
    private void KeepAll(String sessionId)
    {
        var session = _sessions.FirstOrDefault(candidate => candidate.Id == sessionId);
        var manifest = session?.Manifest;
        if (manifest is null)
        {
            return;
        }
        UpdateFeedback(sessionId, feedback => HighlightAutoSlicePolicy.KeepAll(feedback, manifest));
        if (_feedbackLedger.IsTelemetryEnabled)
        {
            HighlightV21InboxTelemetry.RecordKeepAll(_feedbackLedger, session!, manifest, TelemetryInstallId(), AppVersion.Current, session!.AnalyzedPreset);
        }
        RenderDetail();
    }

    private void DismissSession(String sessionId)
    {
        var session = _sessions.FirstOrDefault(candidate => candidate.Id == sessionId);
        if (session is null)
        {
            return;
        }
        StopPreview();
        // Kept event ids are collected before the dismissal is written, so clip cleanup only
        // removes clips the user had not kept.
        var keptEventIds = session.Feedback.Decisions
            .Where(pair => pair.Value == "kept")
            .Select(pair => pair.Key)
            .ToHashSet(StringComparer.Ordinal);
        var installId = _feedbackLedger.IsTelemetryEnabled ? TelemetryInstallId() : null;
        UpdateFeedback(sessionId, feedback => feedback.WithDismissed(_feedbackLedger, session, installId, AppVersion.Current, session.AnalyzedPreset));
        // Live-clip sessions keep their clip files on dismissal; other sessions have unkept clips
        // removed by the slicer.
        if (!HighlightLiveClipLedger.IsLiveClipSession(session))
        {
            HighlightAutoSlicer.Shared.RemoveUnkeptClips(session.Directory, keptEventIds);
        }
        ReloadAsync();
    }

    /// <summary>
    /// Renders one reel at a time; a call while another render runs is ignored. The rendering id is
    /// set and shown before the await and cleared afterwards even if rendering fails. The output
    /// then plays as a reel preview.
    /// </summary>
    private async System.Threading.Tasks.Task MakeReelAsync(String sessionId, HighlightReelPlan plan)
    {
        if (_renderingReelId != null)
        {
            return;
        }
        if (_sessions.FirstOrDefault(candidate => candidate.Id == sessionId) is not { } session)
        {
            return;
        }
        StopPreview();
        _renderingReelId = sessionId;
        _message = null;
        RenderDetail();
        String? output = null;
        try
        {
            output = await HighlightAutoSlicer.Shared.RenderReelAsync(session.Directory, plan);
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Reel failed: {ex.GetType().Name}: {ex.Message}");
        }
        // This is cleared before the _closed check, so the render lock is released even when the
        // window closed during rendering.
        _renderingReelId = null;
        if (_closed)
        {
            return;
        }
        if (output is null)
        {
            _message = L10n.L("highlight/inbox/error/reel_failed");
        }
        else if (_feedbackLedger.IsTelemetryEnabled)
        {
            HighlightV21InboxTelemetry.RecordReelExported(_feedbackLedger, session, plan, TelemetryInstallId(), AppVersion.Current, session.AnalyzedPreset);
        }
        await ReloadAsync();
        if (output is not null && !_closed)
        {
            await PlayFileAsync(output, null, ReelPreviewId);
        }
    }

    /// <summary>
    /// Opens a reel editor dialog for a session. The plan comes from a saved draft or a fresh draft
    /// built from the session's records. The local functions below share the plan and violations
    /// variables, so each edit replaces them and redraws the dialog content. Choosing export
    /// renders the current plan.
    /// </summary>
    private async System.Threading.Tasks.Task EditReelAsync(String sessionId)
    {
        var session = _sessions.FirstOrDefault(candidate => candidate.Id == sessionId);
        if (session is null || Root.XamlRoot is null)
        {
            return;
        }
        StopPreview();

        var directory = session.Directory;
        IReadOnlyList<HighlightMoment> events = HighlightReelSources.Events(session, File.Exists);
        // Per-second session records are read off the UI thread. They are needed both to draft a
        // plan and to apply edits.
        IReadOnlyList<HighlightSecondRecord> records = await System.Threading.Tasks.Task.Run(() => HighlightAutoSlicer.SessionRecords(directory));
        if (_closed)
        {
            return;
        }
        HighlightReelPlan? plan = HighlightReelDraftCodec.Load(directory) ?? HighlightReelSources.Draft(session, records, File.Exists);
        if (plan is null)
        {
            return;
        }
        IReadOnlyList<String> violations = HighlightReelValidator.Violations(plan, events);
        // Grouping first keeps the first event for a repeated id, so building the label lookup
        // cannot throw on duplicates.
        var byId = events.GroupBy(e => e.Id, StringComparer.Ordinal).ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
        var content = new StackPanel {Spacing = 8, MinWidth = 460};
        var dialog = new ContentDialog
        {
            XamlRoot = Root.XamlRoot,
            RequestedTheme = Root.ActualTheme,
            Title = L10n.L("highlight/reel/edit/title"),
            PrimaryButtonText = L10n.L("highlight/reel/edit/export"),
            CloseButtonText = L10n.L("common/close"),
            DefaultButton = ContentDialogButton.Primary,
            Content = new ScrollViewer {Content = content, MaxHeight = 460, VerticalScrollBarVisibility = ScrollBarVisibility.Auto}
        };
        Render();
        if (await dialog.ShowAsync() == ContentDialogResult.Primary && !_closed)
        {
            await MakeReelAsync(sessionId, plan);
        }

        String Label(String eventId)
        {
            if (!byId.TryGetValue(eventId, out var item))
            {
                return eventId;
            }
            return L10n.L(HighlightV21InboxLabels.CategoryKey(item.Category));
        }

        // Applies one edit through the editor. A result whose only violation is "bad_edit" is
        // thrown away, leaving the plan unchanged. Any other result replaces the plan, is saved as
        // a draft, and is redrawn, even when it still has violations.
        void Apply(HighlightReelEdit edit)
        {
            var result = HighlightReelEditor.Apply(edit, plan, events, records);
            if (result.Violations is ["bad_edit"])
            {
                return;
            }
            plan = result.Plan;
            violations = result.Violations;
            if (!HighlightAutoSlicer.SaveDraft(directory, plan))
            {
                Logger.Log("HighlightInbox", "Cannot save reel draft");
            }
            Render();
        }

        // Rebuilds the whole dialog body from the current plan, so every button closure captures
        // up-to-date indices. The last step decides whether export is enabled.
        void Render()
        {
            content.Children.Clear();
            content.Children.Add(new TextBlock {Text = L10n.L("highlight/reel/edit/total", plan.Clips.Count, (Int32)Math.Round(plan.TotalDurationSec)), Style = LocalStyle("InboxSecondaryTextStyle")});
            if (violations.Count > 0)
            {
                content.Children.Add(new TextBlock
                {
                    Text = violations.Contains("too_long_total") ? L10n.L("highlight/reel/error/too_long", (Int32)HighlightReelPolicy.Default.ReelMaxSec) : L10n.L("highlight/reel/error/invalid"),
                    Foreground = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["SystemFillColorCriticalBrush"],
                    TextWrapping = TextWrapping.Wrap
                });
            }

            var format = new StackPanel {Orientation = Orientation.Horizontal, Spacing = 8};
            foreach (var aspect in new[] {"16:9", "9:16"})
            {
                var radio = new RadioButton {Content = aspect, IsChecked = plan.Aspect == aspect, GroupName = "reel-aspect"};
                // The handler applies an edit only when the picked aspect differs from the plan,
                // so reselecting the current aspect does nothing.
                radio.Checked += (_, _) => { if (plan.Aspect != aspect) { Apply(new HighlightReelEdit("aspect", null, null, null, null, aspect)); } };
                format.Children.Add(radio);
            }
            content.Children.Add(format);
            var outro = new ToggleSwitch {Header = L10n.L("highlight/reel/edit/outro"), IsOn = plan.Outro == "brand"};
            outro.Toggled += (_, _) => { if ((plan.Outro == "brand") != outro.IsOn) { Apply(new HighlightReelEdit("outro", null, null, null, null, outro.IsOn ? "brand" : "none")); } };
            content.Children.Add(outro);

            var used = plan.Clips.Select(c => c.EventId).ToHashSet(StringComparer.Ordinal);
            // Events not yet in the plan become add and replace candidates, but only if they last
            // at least one second. They are ordered by start, then id.
            var unused = events
                .Where(e => !used.Contains(e.Id) && e.End - e.Start >= 1)
                .OrderBy(e => e.Start)
                .ThenBy(e => e.Id, StringComparer.Ordinal)
                .ToList();
            for (var index = 0; index < plan.Clips.Count; index += 1)
            {
                // Each clip row gets its own copy of the loop index, because the button lambdas
                // run later, after the loop variable has moved on.
                var at = index;
                var clip = plan.Clips[index];
                var row = new Grid {ColumnSpacing = 8};
                row.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
                row.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
                row.Children.Add(new TextBlock
                {
                    Text = $"{index + 1}. {Label(clip.EventId)}  {HighlightV21InboxTime.Clock(clip.InSec)} – {HighlightV21InboxTime.Clock(clip.OutSec)}  ({(clip.OutSec - clip.InSec).ToString("0.#", CultureInfo.CurrentCulture)}s)",
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                });
                var buttons = new StackPanel {Orientation = Orientation.Horizontal, Spacing = 4};
                buttons.Children.Add(SmallButton(L10n.L("highlight/reel/edit/move_up"), at > 0, () => Apply(new HighlightReelEdit("move", at, at - 1, null, null, null))));
                buttons.Children.Add(SmallButton(L10n.L("highlight/reel/edit/move_down"), at < plan.Clips.Count - 1, () => Apply(new HighlightReelEdit("move", at, at + 1, null, null, null))));
                // Removal is disabled when only one clip is left, so the plan never becomes empty
                // through this dialog.
                buttons.Children.Add(SmallButton(L10n.L("highlight/reel/edit/remove"), plan.Clips.Count > 1, () => Apply(new HighlightReelEdit("remove", null, null, at, null, null))));
                var flyout = new MenuFlyout();
                foreach (var item in unused)
                {
                    var id = item.Id;
                    var menu = new MenuFlyoutItem {Text = $"{Label(id)}  {HighlightV21InboxTime.Clock(item.Start)} – {HighlightV21InboxTime.Clock(item.End)}"};
                    menu.Click += (_, _) => Apply(new HighlightReelEdit("replace", null, null, at, id, null));
                    flyout.Items.Add(menu);
                }
                buttons.Children.Add(new DropDownButton {Content = L10n.L("highlight/reel/edit/replace"), Flyout = flyout, IsEnabled = unused.Count > 0, Padding = new Thickness(8, 2, 8, 2), FontSize = 12});
                Grid.SetColumn(buttons, 1);
                row.Children.Add(buttons);
                content.Children.Add(new Border {Style = LocalStyle("InboxCardStyle"), Child = row});
            }
            if (unused.Count > 0)
            {
                content.Children.Add(new TextBlock {Text = L10n.L("highlight/reel/edit/unused"), Style = LocalStyle("InboxSecondaryTextStyle"), Margin = new Thickness(0, 6, 0, 0)});
                foreach (var item in unused)
                {
                    var id = item.Id;
                    var row = new Grid {ColumnSpacing = 8};
                    row.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
                    row.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Auto});
                    row.Children.Add(new TextBlock {Text = $"{Label(id)}  {HighlightV21InboxTime.Clock(item.Start)} – {HighlightV21InboxTime.Clock(item.End)}", VerticalAlignment = VerticalAlignment.Center});
                    var add = SmallButton(L10n.L("highlight/reel/edit/add"), true, () => Apply(new HighlightReelEdit("add", null, null, null, id, null)));
                    Grid.SetColumn(add, 1);
                    row.Children.Add(add);
                    content.Children.Add(row);
                }
            }
            // Export requires a plan with no violations, the 16:9 aspect, and no reel currently
            // rendering. A 9:16 plan can be edited and saved as a draft but not exported here.
            dialog.IsPrimaryButtonEnabled = violations.Count == 0 && plan.Aspect == "16:9" && _renderingReelId == null;
        }

        static Button SmallButton(String text, Boolean enabled, Action click)
        {
            var button = new Button {Content = text, Padding = new Thickness(8, 2, 8, 2), FontSize = 12, IsEnabled = enabled};
            button.Click += (_, _) => click();
            return button;
        }
    }

    /// <summary>
    /// Opens the folder in Explorer, with the path quoted so spaces survive. Failures are only
    /// logged.
    /// </summary>
    private static void OpenFolder(String path)
    {
        try { System.Diagnostics.Process.Start("explorer.exe", $"\"{path}\""); }
        catch (Exception ex) { Logger.Log("HighlightInbox", $"Open library failed: {ex.Message}"); }
    }

    private void AddLibraryHints(HighlightV21InboxSession session)
    {
        if (session.Manifest is not { } manifest)
        {
            return;
        }
        // The retention hint appears when any clip file on disk has no "kept" decision, because
        // such clips fall under the age limit for unkept clips.
        if (manifest.Clips.Any(clip => File.Exists(clip.Path) && (!session.Feedback.Decisions.TryGetValue(clip.EventId, out var verdict) || verdict != "kept")))
        {
            AddHint(L10n.L("highlight/inbox/library/retention_hint", (Int32)HighlightLibraryPolicy.Default.UnkeptMaxAgeDays));
        }
        if (manifest.Pruned is > 0)
        {
            AddHint(L10n.L("highlight/inbox/library/pruned", manifest.Pruned.Value));
        }
    }

    private void AddHint(String text)
    {
        NoticePanel.Children.Add(new TextBlock {Text = text, Style = LocalStyle("InboxSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap});
    }

    private void AddNotice(String text)
    {
        var panel = new StackPanel {Orientation = Orientation.Horizontal, Spacing = 6};
        panel.Children.Add(new FontIcon {Glyph = "\uE7BA", FontSize = 12, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 2, 0, 0)});
        panel.Children.Add(new TextBlock {Text = text, Style = LocalStyle("InboxSecondaryTextStyle")});
        NoticePanel.Children.Add(panel);
    }

    private Style LocalStyle(String key) => (Style)Root.Resources[key];

    /// <summary>
    /// Sets a cached thumbnail right away. Otherwise it starts a single load per path. The loading
    /// set is never cleared, so a failed path is not retried during this window's life.
    /// </summary>
    private void LoadThumbnail(String path, Microsoft.UI.Xaml.Controls.Image target)
    {
        if (_thumbnails.TryGetValue(path, out var cached))
        {
            target.Source = cached;
            return;
        }
        if (!_thumbnailLoading.Add(path))
        {
            return;
        }
        LoadThumbnailAsync(path);
    }

    /// <summary>
    /// Loads a 160-pixel video thumbnail into the cache, then re-renders the detail pane so cards
    /// pick up the cached image.
    /// </summary>
    private async System.Threading.Tasks.Task LoadThumbnailAsync(String path)
    {
        try
        {
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
            using var thumbnail = await file.GetThumbnailAsync(Windows.Storage.FileProperties.ThumbnailMode.VideosView, 160);
            if (thumbnail is null || _closed)
            {
                return;
            }
            var image = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
            await image.SetSourceAsync(thumbnail);
            _thumbnails[path] = image;
            if (!_closed)
            {
                RenderDetail();
            }
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Thumbnail failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the file to use for an event: a sliced clip on disk first, then a previously
    /// exported copy that still exists, or null when neither is available.
    /// </summary>
    private static String? ClipFileFor(HighlightMoment item, HighlightV21InboxSession session)
    {
        if (session.Manifest?.ClipFor(item.Id, File.Exists) is { } clip)
        {
            return clip.Path;
        }
        if (session.Feedback.Exports.TryGetValue(item.Id, out var exported) && File.Exists(exported))
        {
            return exported;
        }
        return null;
    }

    /// <summary>
    /// Returns the GIF source file, time range and offset. A sliced clip uses its own session range
    /// with offset 0. The full source video uses the event times and the source range start as the
    /// offset. Returns null when neither file is available.
    /// </summary>
    private static (String Source, Double Start, Double End, Double Offset)? GifTarget(HighlightMoment item, HighlightV21InboxSession session)
    {
        if (session.Manifest?.ClipFor(item.Id, File.Exists) is { } clip)
        {
            var (startSec, endSec) = HighlightReelSources.ClipSessionRange(session, clip);
            return (clip.Path, startSec, endSec, 0);
        }
        if (session.HasSourcePath && File.Exists(session.SourcePath) && session.SourceRange(item) is { } range2)
        {
            return (session.SourcePath, item.Start, item.End, range2.StartSec);
        }
        return null;
    }

    private static HighlightMoment? BestGifTarget(HighlightV21InboxSession session)
    {
        return HighlightGifPlanner.BestEvent(session.VisibleEvents.Where(e => GifTarget(e, session) is not null));
    }

    private async System.Threading.Tasks.Task MakeGifAsync(HighlightMoment item, HighlightV21InboxSession session)
    {
        if (GifTarget(item, session) is not { } target || GifMaker is not { } maker || Root.XamlRoot is not { } root)
        {
            return;
        }
        // The offset moves the plan start into the source file's time. For example, a plan start
        // of 3.25 with offset 100 becomes 103.25, rounded to six decimals.
        var (source, start, end, offset) = target;
        var plan = HighlightGifPlanner.Plan(item, start, end);
        if (plan is null)
        {
            _message = L10n.L("highlight/inbox/error/gif_failed");
            RenderDetail();
            return;
        }
        StopPreview();
        try
        {
            await maker(root, source, plan with { StartSec = HighlightSessionAnalyzer.Round6(plan.StartSec + offset) });
            if (_feedbackLedger.IsTelemetryEnabled)
            {
                HighlightV21InboxTelemetry.RecordGifExported(_feedbackLedger, session, item, plan, TelemetryInstallId(), AppVersion.Current, session.AnalyzedPreset);
            }
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"GIF failed: {ex.GetType().Name}: {ex.Message}");
            _message = L10n.L("highlight/inbox/error/gif_failed");
            if (!_closed)
            {
                RenderDetail();
            }
        }
    }

    /// <summary>
    /// Asks for a save location with a single file type taken from the file extension (".mp4"
    /// becomes "MP4") and copies the file there. Cancelling does nothing. A successful copy records
    /// a kept decision when telemetry is on.
    /// </summary>
    private async System.Threading.Tasks.Task ExportClipAsync(String path, HighlightMoment? item = null, HighlightV21InboxSession? session = null)
    {
        try
        {
            var picker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.VideosLibrary,
                SuggestedFileName = Path.GetFileNameWithoutExtension(path)
            };
            var ext = Path.GetExtension(path);
            picker.FileTypeChoices.Add(ext.TrimStart('.').ToUpperInvariant(), new List<String> {ext});
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
            var target = await picker.PickSaveFileAsync();
            if (target is null)
            {
                return;
            }
            var source = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
            await source.CopyAndReplaceAsync(target);
            if (_feedbackLedger.IsTelemetryEnabled && session is not null)
            {
                HighlightV21InboxTelemetry.RecordClipDecision(_feedbackLedger, HighlightFeedbackAction.Kept, session, item, TelemetryInstallId(), AppVersion.Current, session.AnalyzedPreset);
            }
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Export failed: {ex.GetType().Name}: {ex.Message}");
            _message = L10n.L("highlight/inbox/error/export_failed");
            if (!_closed)
            {
                RenderDetail();
            }
        }
    }

    /// <summary>
    /// Stores the path, subscribes the data-request handler, and opens the system share UI.
    /// Removing the handler before adding it keeps repeated shares from attaching the handler more
    /// than once.
    /// </summary>
    private void ShareClip(String path)
    {
        try
        {
            var hwnd = WindowNative.GetWindowHandle(this);
            var transferManager = Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.GetForWindow(hwnd);
            _sharePath = path;
            transferManager.DataRequested -= OnShareDataRequested;
            transferManager.DataRequested += OnShareDataRequested;
            Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.ShowShareUIForWindow(hwnd);
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Share failed: {ex.GetType().Name}: {ex.Message}");
            _message = L10n.L("highlight/inbox/error/share_failed");
            RenderDetail();
        }
    }

    /// <summary>
    /// The deferral keeps the share request open across the awaited file lookup. It is completed in
    /// finally, whether the file was attached or the request failed.
    /// </summary>
    private async void OnShareDataRequested(Windows.ApplicationModel.DataTransfer.DataTransferManager sender, Windows.ApplicationModel.DataTransfer.DataRequestedEventArgs args)
    {
        var path = _sharePath;
        if (path is null)
        {
            return;
        }
        var deferral = args.Request.GetDeferral();
        try
        {
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
            args.Request.Data.Properties.Title = Path.GetFileName(path);
            args.Request.Data.SetStorageItems(new[] {file});
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Share data failed: {ex.Message}");
            args.Request.FailWithDisplayText(L10n.L("highlight/inbox/error/share_failed"));
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnTimelineSizeChanged(Object sender, SizeChangedEventArgs e)
    {
        DrawTimeline();
    }

    /// <summary>
    /// Draws event bands and a peak curve on the canvas, clipped to the canvas bounds. Peaks are
    /// computed per physical pixel: a 400-unit width at scale 1.5 gives 600 columns, and each
    /// column is placed at index/1.5 so the curve fits the layout width. Without a session,
    /// timeline or size, the drawing is cleared.
    /// </summary>
    private void DrawTimeline()
    {
        var width = TimelineCanvas.ActualWidth;
        var height = TimelineCanvas.ActualHeight;
        TimelineCanvas.Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry
        {
            Rect = new Windows.Foundation.Rect(0, 0, Math.Max(0, width), Math.Max(0, height))
        };
        var session = Selected;
        var timeline = session?.Result?.Timeline;
        var scale = TimelineCanvas.XamlRoot?.RasterizationScale ?? 1.0;
        if (scale <= 0) scale = 1.0;
        var peaks = timeline is null || width <= 0 || height <= 0
            ? null
            : HighlightV21InboxTimeline.ColumnPeaks(timeline, Math.Max(1, (Int32)(width * scale)));
        if (session is null || timeline is null || peaks is null)
        {
            TimelineBands.Data = null;
            TimelineCurve.Points = new PointCollection();
            return;
        }
        var bands = new GeometryGroup();
        foreach (var item in session.VisibleEvents)
        {
            if (HighlightV21InboxTimeline.Fraction(timeline, item.Start) is not { } from || HighlightV21InboxTimeline.Fraction(timeline, item.End) is not { } to)
            {
                continue;
            }
            var left = from * width;
            // Bands are at least 2 units wide, so very short events stay visible.
            bands.Children.Add(new RectangleGeometry {Rect = new Windows.Foundation.Rect(left, 0, Math.Max(2, to * width - left), height)});
        }
        TimelineBands.Data = bands;
        // The curve starts and ends on the bottom edge, so it forms a closed area under the peaks.
        var points = new PointCollection {new Windows.Foundation.Point(0, height)};
        for (var index = 0; index < peaks.Length; index += 1)
        {
            points.Add(new Windows.Foundation.Point(index / scale, height * (1 - peaks[index])));
        }
        points.Add(new Windows.Foundation.Point(width, height));
        TimelineCurve.Points = points;
    }

    /// <summary>
    /// Converts the tap to a fraction of the canvas width and previews the event whose band is
    /// closest to it. A tap inside a band has distance 0. On ties the event found first wins.
    /// </summary>
    private void OnTimelineTapped(Object sender, TappedRoutedEventArgs e)
    {
        var session = Selected;
        var timeline = session?.Result?.Timeline;
        var width = TimelineCanvas.ActualWidth;
        if (session is null || timeline is null || timeline.Count == 0 || width <= 0)
        {
            return;
        }
        var fraction = e.GetPosition(TimelineCanvas).X / width;
        HighlightMoment? nearest = null;
        var nearestDistance = Double.MaxValue;
        foreach (var item in session.VisibleEvents)
        {
            if (HighlightV21InboxTimeline.Fraction(timeline, item.Start) is not { } from || HighlightV21InboxTimeline.Fraction(timeline, item.End) is not { } to)
            {
                continue;
            }
            var distance = fraction < from ? from - fraction : fraction > to ? fraction - to : 0.0;
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = item;
            }
        }
        if (nearest is not null)
        {
            PreviewAsync(nearest, session.Id);
        }
    }

    /// <summary>
    /// Plays a sliced clip for the event when one exists on disk. Otherwise it plays the event's
    /// range from the source video. When neither applies, nothing plays.
    /// </summary>
    private async System.Threading.Tasks.Task PreviewAsync(HighlightMoment item, String sessionId)
    {
        if (_sessions.FirstOrDefault(candidate => candidate.Id == sessionId) is not { } session)
        {
            return;
        }
        if (session.Manifest?.ClipFor(item.Id, File.Exists) is { } clip)
        {
            await PlayFileAsync(clip.Path, null, item.Id);
            return;
        }
        if (!session.HasSourcePath || session.SourceRange(item) is not { } range)
        {
            return;
        }
        await PlayFileAsync(session.SourcePath, range, item.Id);
    }

    /// <summary>
    /// Stops any current preview and takes a new generation number. If a stop or another preview
    /// happened while the file was being fetched, it leaves the player alone. A range limits
    /// playback to that start time and duration.
    /// </summary>
    private async System.Threading.Tasks.Task PlayFileAsync(String path, HighlightV21InboxSourceRange? range, String previewId)
    {
        StopPreview();
        var generation = ++_previewGeneration;
        try
        {
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
            if (_closed || generation != _previewGeneration)
            {
                return;
            }
            _player.Source = range is { } clipRange
                ? new Windows.Media.Playback.MediaPlaybackItem(Windows.Media.Core.MediaSource.CreateFromStorageFile(file), TimeSpan.FromSeconds(clipRange.StartSec), TimeSpan.FromSeconds(clipRange.DurationSec))
                : new Windows.Media.Playback.MediaPlaybackItem(Windows.Media.Core.MediaSource.CreateFromStorageFile(file));
            _previewingId = previewId;
            _player.Play();
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Preview failed: {ex.GetType().Name}: {ex.Message}");
            // A failed preview clears the preview id only if no newer preview has taken over.
            if (generation == _previewGeneration)
            {
                _previewingId = null;
            }
        }
        RenderDetail();
    }

    /// <summary>
    /// Bumping the generation cancels any preview that is still awaiting its file, and hides the
    /// preview host. Player errors are only logged.
    /// </summary>
    private void StopPreview()
    {
        _previewGeneration += 1;
        _previewingId = null;
        try
        {
            _player.Pause();
            _player.Source = null;
        }
        catch (Exception ex)
        {
            Logger.Log("HighlightInbox", $"Stop preview failed: {ex.Message}");
        }
        PreviewHost.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Keeps an event, one export at a time. An existing sliced clip is recorded as kept straight
    /// away. Otherwise the event's source range is exported to the planned output, and only a
    /// successful export records the preference and the kept feedback.
    /// </summary>
    private async System.Threading.Tasks.Task KeepAsync(HighlightMoment item, String sessionId)
    {
        if (_exportingId != null)
        {
            return;
        }
        var session = _sessions.FirstOrDefault(candidate => candidate.Id == sessionId);
        if (session is null)
        {
            return;
        }
        var installId = _feedbackLedger.IsTelemetryEnabled ? TelemetryInstallId() : null;
        if (session.Manifest?.ClipFor(item.Id, File.Exists) is { } sliced)
        {
            RecordPreference(session, item, true);
            UpdateFeedback(sessionId, feedback => feedback.WithKeptExport(item.Id, sliced.Path, _feedbackLedger, session, item, installId, AppVersion.Current, session.AnalyzedPreset));
            RenderDetail();
            return;
        }
        var plan = HighlightV21InboxClipPlanner.Plan(session, item, File.Exists);
        if (plan.Status != HighlightV21InboxClipStatus.Ready || plan.OutputPath is not { } output)
        {
            // Any status other than Ready shows the no-source message for NoSource, and the
            // source-missing message otherwise.
            _message = L10n.L(plan.Status == HighlightV21InboxClipStatus.NoSource ? "highlight/inbox/error/no_source" : "highlight/inbox/error/source_missing");
            RenderDetail();
            return;
        }
        _exportingId = item.Id;
        _message = null;
        RenderDetail();
        var ok = await HighlightV21InboxClipExporter.ExportAsync(session.SourcePath, plan.Range, output);
        _exportingId = null;
        if (ok)
        {
            // The session is looked up again after the export, because a reload during the await
            // may have replaced the list. A missing session then skips the preference update.
            RecordPreference(_sessions.FirstOrDefault(candidate => candidate.Id == sessionId), item, true);
            var keptInstallId = _feedbackLedger.IsTelemetryEnabled ? TelemetryInstallId() : null;
            UpdateFeedback(sessionId, feedback => feedback.WithKeptExport(item.Id, output, _feedbackLedger, session, item, keptInstallId, AppVersion.Current, session.AnalyzedPreset));
        }
        else
        {
            _message = L10n.L("highlight/inbox/error/export_failed");
        }
        if (!_closed)
        {
            RenderDetail();
        }
    }

    /// <summary>
    /// Stops the preview if it is playing this event. It records a negative preference before
    /// writing the "deleted" decision, because RecordPreference skips events that already have a
    /// decision. The sliced clip file is then removed.
    /// </summary>
    private void Delete(HighlightMoment item, String sessionId)
    {
        if (_previewingId == item.Id)
        {
            StopPreview();
        }
        var session = _sessions.FirstOrDefault(candidate => candidate.Id == sessionId);
        var installId = _feedbackLedger.IsTelemetryEnabled ? TelemetryInstallId() : null;
        RecordPreference(session, item, false);
        UpdateFeedback(sessionId, feedback => feedback.WithDecision(item.Id, "deleted", _feedbackLedger, session, item, installId, AppVersion.Current, session?.AnalyzedPreset));
        if (session is not null)
        {
            HighlightAutoSlicer.Shared.RemoveClip(item.Id, session.Directory);
        }
        RenderDetail();
    }

    /// <summary>
    /// Opens Explorer with the file selected, with the path quoted. Failures are only logged.
    /// </summary>
    private static void Reveal(String path)
    {
        try { System.Diagnostics.Process.Start("explorer.exe", $"/select,\"{path}\""); }
        catch (Exception ex) { Logger.Log("HighlightInbox", $"Reveal failed: {ex.Message}"); }
    }
}
