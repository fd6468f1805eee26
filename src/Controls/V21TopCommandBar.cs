/*
 * Builds a one-row command bar in code. On the left is a horizontally scrolling strip with a
 * clickable status pill, a master switch, three quick toggle buttons and a telemetry readout. On
 * the right are inbox and guide buttons. Clicks go to VideoEnhancementControls and
 * V21HubCoordinator, and the shown state is always read back from PreviewVideoEnhancement rather
 * than kept in the control. Loaded subscribes to language, enhancement-state and highlight-session
 * events and starts a 750 ms telemetry timer, and Unloaded undoes each of these; event callbacks
 * are queued on the control's DispatcherQueue and skipped once the control is no longer loaded.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;

namespace SelvoNor.Controls;

/// <summary>V2.1 production command bar: video-system status + high-frequency quick actions.</summary>
public sealed class V21TopCommandBar : UserControl
{
    readonly ToggleSwitch _masterSwitch;
    readonly TextBlock _shortTitleText;
    readonly TextBlock _statusText;
    readonly Border _statusPill;
    readonly Button _compareBtn;
    readonly Button _smooth60Btn;
    readonly Button _minimapBtn;
    readonly TextBlock _telemetryText;
    readonly TextBlock _inboxBtnLabel;
    readonly Border _inboxCountBadge;
    readonly TextBlock _inboxCountText;
    readonly TextBlock _guideBtnLabel;
    /// <summary>
    /// Kept as a field so the same delegate instance is added in OnLoaded and removed in
    /// OnUnloaded; a new lambda at each site would not match, and the unsubscribe would do nothing.
    /// </summary>
    readonly Action<HighlightShadowSessionSummary> _onSessionFinished;
    /// <summary>
    /// Null while unloaded; OnLoaded creates and starts it, and OnUnloaded stops and clears it.
    /// </summary>
    DispatcherTimer? _telemetryTimer;
    /// <summary>
    /// True only while RefreshState writes control values, so the switch's Toggled handler can tell
    /// programmatic changes from user changes.
    /// </summary>
    bool _syncing;

    public V21TopCommandBar()
    {
        _shortTitleText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _statusText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var statusContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                new FontIcon { Glyph = "\uE7F4", FontSize = 12, VerticalAlignment = VerticalAlignment.Center },
                _shortTitleText,
                _statusText,
            },
        };
        // Starts without a background; RefreshState picks accent or subtle depending on whether
        // the master switch is on.
        _statusPill = new Border
        {
            CornerRadius = new CornerRadius(13),
            Padding = new Thickness(10, 4, 10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Child = statusContent,
        };
        // The wrapper has a transparent background and no padding or border, so the pill's rounded
        // shape is all that shows while the whole pill stays clickable.
        var pillButton = new Button
        {
            Padding = new Thickness(0),
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0),
            Content = _statusPill,
        };
        pillButton.Click += (_, _) => V21HubCoordinator.SelectTab(0, true);

        _masterSwitch = new ToggleSwitch
        {
            OnContent = string.Empty,
            OffContent = string.Empty,
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, -4, 0, -4),
        };
        _masterSwitch.Toggled += (_, _) =>
        {
            // RefreshState sets IsOn, and ToggleSwitch raises Toggled for programmatic changes
            // too; without this return, every state sync would call SetMasterEnabled and SelectTab
            // again.
            if (_syncing) return;
            VideoEnhancementControls.SetMasterEnabled(_masterSwitch.IsOn);
            V21HubCoordinator.SelectTab(0, true);
        };

        // Each quick button changes one feature and then selects tab 0, the same as the pill and
        // the switch; its highlighted look comes later from RefreshState, not from the click
        // itself.
        _compareBtn = CreateQuickButton("\uE89F", () =>
        {
            VideoEnhancementControls.ToggleSplitCompare();
            V21HubCoordinator.SelectTab(0, true);
        });
        _smooth60Btn = CreateQuickButton("\uEC4A", () =>
        {
            VideoEnhancementControls.ToggleSmooth60();
            V21HubCoordinator.SelectTab(0, true);
        });
        _minimapBtn = CreateQuickButton("\uE7B3", () =>
        {
            VideoEnhancementControls.ToggleMinimapGuard();
            V21HubCoordinator.SelectTab(0, true);
        });
        // Stays collapsed until RefreshTelemetry finds usable diagnostics.
        _telemetryText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
        };

        var status = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                pillButton,
                _masterSwitch,
                _compareBtn,
                _smooth60Btn,
                _minimapBtn,
                _telemetryText,
            },
        };

        _inboxBtnLabel = new TextBlock
        {
            FontSize = JDTypography.Caption,
            FontWeight = Microsoft.UI.Text.FontWeights.Medium,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _inboxCountText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Foreground = JDThemeBrushes.OnAccent,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Hidden until RefreshInboxBadgeAsync reads a count above zero.
        _inboxCountBadge = new Border
        {
            Background = JDThemeBrushes.Accent,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(5, 1, 5, 1),
            Visibility = Visibility.Collapsed,
            Child = _inboxCountText,
        };
        var inboxContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Children =
            {
                new FontIcon { Glyph = "\uE8B7", FontSize = 12 },
                _inboxBtnLabel,
                _inboxCountBadge,
            },
        };
        var inboxButton = new Button
        {
            Padding = new Thickness(9, 4, 9, 4),
            CornerRadius = new CornerRadius(6),
            Content = inboxContent,
        };
        inboxButton.Click += (_, _) =>
        {
            V21HubCoordinator.SelectTab(1, true);
            // With a MainViewModel as DataContext, the view model opens the inbox; otherwise the
            // shared inbox window is shown directly with the current theme.
            if (DataContext is MainViewModel vm)
                vm.TryOpenV21HighlightInbox(ActualTheme);
            else
                HighlightInboxWindow.ShowShared(ActualTheme);
        };

        _guideBtnLabel = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var guideContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Children =
            {
                new FontIcon { Glyph = "\uE736", FontSize = 12 },
                _guideBtnLabel,
            },
        };
        var guideButton = new Button
        {
            Padding = new Thickness(10, 4, 10, 4),
            CornerRadius = new CornerRadius(6),
            Content = guideContent,
        };
        // The style is applied only when it resolves; otherwise the guide button keeps the default
        // button style.
        var accentStyle = V21HubCoordinator.TryResolveButtonStyle("AccentButtonStyle");
        if (accentStyle is not null)
            guideButton.Style = accentStyle;
        guideButton.Click += (_, _) => V21GuideWindow.ShowShared(ActualTheme, DataContext as MainViewModel);

        var actionsColumn = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { inboxButton, guideButton },
        };

        // The star column takes the remaining width and the Auto column sizes to the action
        // buttons, so on a narrow window the status strip shrinks and scrolls while inbox and
        // guide stay fully visible.
        var topRow = new Grid { Padding = new Thickness(12, 4, 12, 4) };
        topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var statusScroll = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = status,
        };
        Grid.SetColumn(statusScroll, 0);
        Grid.SetColumn(actionsColumn, 1);
        topRow.Children.Add(statusScroll);
        topRow.Children.Add(actionsColumn);

        Content = new Border
        {
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = V21HubCoordinator.CardStrokeBrush(),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = topRow,
        };

        // The session event's argument is ignored; the handler only queues a fresh inbox count on
        // this control's dispatcher.
        _onSessionFinished = session => DispatcherQueue.TryEnqueue(() => _ = RefreshInboxBadgeAsync());

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Because the method is static, it cannot keep the label in a field, so it stores the label
    /// TextBlock in Tag; RefreshLabels reads it back from there, and the label stays empty until
    /// then.
    /// </summary>
    static Button CreateQuickButton(string glyph, Action onClick)
    {
        var label = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Children =
            {
                new FontIcon { Glyph = glyph, FontSize = 12 },
                label,
            },
        };
        var btn = new Button
        {
            Padding = new Thickness(8, 4, 8, 4),
            CornerRadius = new CornerRadius(6),
            Content = content,
            Tag = label,
        };
        btn.Click += (_, _) => onClick();
        return btn;
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged += OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged += OnEnhancementChanged;
        HighlightDetectionService.Shadow.SessionFinished += _onSessionFinished;
        // Loaded can fire more than once; this check stops a second timer from stacking, and
        // because OnUnloaded clears the field, the next load creates a new timer.
        if (_telemetryTimer is null)
        {
            _telemetryTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(750) };
            _telemetryTimer.Tick += (_, _) => RefreshTelemetry();
            _telemetryTimer.Start();
        }
        // Labels are set first, then state, which also runs RefreshTelemetry; the badge count is
        // started without being awaited.
        RefreshLabels();
        RefreshState();
        _ = RefreshInboxBadgeAsync();
    }

    void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged -= OnEnhancementChanged;
        HighlightDetectionService.Shadow.SessionFinished -= _onSessionFinished;
        _telemetryTimer?.Stop();
        _telemetryTimer = null;
    }

    void OnLanguageChanged()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            // The control may have unloaded between the event firing and this queued work running.
            if (!IsLoaded) return;
            RefreshLabels();
            RefreshState();
        });
    }

    void OnEnhancementChanged()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded)
                RefreshState();
        });
    }

    async System.Threading.Tasks.Task RefreshInboxBadgeAsync()
    {
        // Only the count from the returned pair is used.
        var (_, count) = await V21HubCoordinator.CountInboxAsync();
        // The control may have unloaded during the await; if so, the badge is left as it was.
        if (!IsLoaded)
            return;
        // Invariant culture keeps the digits the same across cultures; a count of zero or less
        // hides the badge.
        _inboxCountText.Text = count.ToString(System.Globalization.CultureInfo.InvariantCulture);
        _inboxCountBadge.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    void RefreshLabels()
    {
        _shortTitleText.Text = L10n.L("v21_hub/top_short");
        AutomationProperties.SetName(_masterSwitch, L10n.L("video_enhancement/title"));
        if (_compareBtn.Tag is TextBlock compare) compare.Text = L10n.L("v21_hub/top_compare_ab");
        if (_smooth60Btn.Tag is TextBlock smooth) smooth.Text = L10n.L("v21_hub/top_smooth60");
        if (_minimapBtn.Tag is TextBlock minimap) minimap.Text = L10n.L("v21_hub/top_minimap_guard");
        _inboxBtnLabel.Text = L10n.L("highlight/inbox/title");
        _guideBtnLabel.Text = L10n.L("v21_hub/top_guide_btn");
    }

    void RefreshState()
    {
        // Set before IsOn is written; the finally block clears it even if a later step throws, so
        // the switch never stays deaf to user toggles.
        _syncing = true;
        try
        {
            var cfg = PreviewVideoEnhancement.CurrentConfig;
            var on = cfg.Enabled != 0;
            _masterSwitch.IsOn = on;
            _statusText.Text = L10n.L(PreviewVideoEnhancement.CurrentStatusResourceKey());
            // When the bar is on, the pill uses the accent brush and both texts switch to OnAccent
            // so they stay readable on it.
            _statusPill.Background = on ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.SubtleBrush();
            var fg = on ? (Brush)JDThemeBrushes.OnAccent : JDThemeBrushes.TextPrimary;
            _shortTitleText.Foreground = fg;
            _statusText.Foreground = fg;
            // Quick buttons look active only while the master switch is on; for example,
            // CompareMode 1 with Enabled 0 still shows as inactive. Smooth60 is active only when
            // FrameGenMode is exactly 1.
            StyleActivePill(_compareBtn, on && cfg.CompareMode != 0);
            StyleActivePill(_smooth60Btn, on && cfg.FrameGenMode == 1);
            StyleActivePill(_minimapBtn, on && cfg.ExclusionZonePreset != 0);
            RefreshTelemetry();
        }
        finally
        {
            _syncing = false;
        }
    }

    static void StyleActivePill(Button btn, bool active)
    {
        // The border is always 1 thick, so switching between states changes only colours, not the
        // button's size.
        btn.BorderThickness = new Thickness(1);
        btn.BorderBrush = active ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
        btn.Background = active ? (Brush)JDThemeBrushes.AccentSubtle : V21HubCoordinator.SubtleBrush();
    }

    /// <summary>
    /// Runs every 750 ms from the timer and also from RefreshState. It rewrites the status text
    /// each time, so a change of status key shows up even without a StateChanged event.
    /// </summary>
    void RefreshTelemetry()
    {
        _statusText.Text = L10n.L(PreviewVideoEnhancement.CurrentStatusResourceKey());
        var cfg = PreviewVideoEnhancement.CurrentConfig;
        // The readout appears only when enhancement is enabled, diagnostics are available and the
        // working width is positive; otherwise it is hidden.
        if (cfg.Enabled != 0 && PreviewVideoEnhancement.TryGetDiagnostics(out var diag) && diag.WorkingWidth > 0)
        {
            // A native dimension of zero or less falls back to the working size.
            var (native, nativeHeight) = VideoEnhancementControls.TryReadNativeSourceExtent();
            var nativeW = native > 0 ? native : diag.WorkingWidth;
            var nativeH = nativeHeight > 0 ? nativeHeight : diag.WorkingHeight;

            var hasPro = PreviewVideoEnhancement.TryGetProDiagnostics(out var pro);
            // The pro output size is used only when it is positive; otherwise the working size is
            // used.
            var outW = hasPro && pro.EffectiveOutputWidth > 0 ? pro.EffectiveOutputWidth : diag.WorkingWidth;
            var outH = hasPro && pro.EffectiveOutputHeight > 0 ? pro.EffectiveOutputHeight : diag.WorkingHeight;
            // For example, native width 1920 and output width 3840 give 3840 / 1920 = 2.00.
            var scale = nativeW > 0 && outW > 0 ? (double)outW / nativeW : 1.0;
            // An active pro multiplier above 1 takes precedence; otherwise any nonzero
            // FrameGenMode counts as 2× and zero counts as 1×.
            var mult = hasPro && pro.ActiveFrameGenMultiplier > 1
                ? pro.ActiveFrameGenMultiplier
                : cfg.FrameGenMode != 0 ? 2 : 1;
            var srText = nativeW > 0
                ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"SR {nativeW}×{nativeH}➔{outW}×{outH} ({scale:F2}×)")
                : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"SR {outW}×{outH}");
            // A full readout looks like "SR 1920×1080➔3840×2160 (2.00×) · FG 2× · GPU 3.4ms"; the
            // FG part is dropped at 1×, and the GPU part is dropped at 0.01 ms or less.
            var fgText = mult > 1 ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $" · FG {mult}×") : string.Empty;
            var gpuText = diag.GpuMeanMs > 0.01
                ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $" · GPU {diag.GpuMeanMs:F1}ms")
                : string.Empty;
            _telemetryText.Text = srText + fgText + gpuText;
            _telemetryText.Visibility = Visibility.Visible;
        }
        else
        {
            _telemetryText.Visibility = Visibility.Collapsed;
        }
    }

    void OnMasterToggled(object? _, RoutedEventArgs __)
    {
        if (_syncing) return;
        VideoEnhancementControls.SetMasterEnabled(_masterSwitch.IsOn);
        V21HubCoordinator.SelectTab(0, true);
    }

    void OnInboxClick(object? _, RoutedEventArgs __)
    {
        V21HubCoordinator.SelectTab(1, true);
        if (DataContext is MainViewModel vm)
            vm.TryOpenV21HighlightInbox(ActualTheme);
        else
            HighlightInboxWindow.ShowShared(ActualTheme);
    }

    void OnGuideClick(object? _, RoutedEventArgs __) =>
        V21GuideWindow.ShowShared(ActualTheme, DataContext as MainViewModel);

    void OnSessionFinished(HighlightShadowSessionSummary summary)
    {
        DispatcherQueue.TryEnqueue(() => _ = RefreshInboxBadgeAsync());
    }
}
