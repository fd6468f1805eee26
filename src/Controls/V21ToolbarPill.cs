/*
 * Builds a compact toolbar button whose flyout holds quick video-enhancement controls: a master
 * switch, a preset picker, one toggle per quick module, a hold-to-show-original button, a
 * compare-mode picker and a button that opens the sidebar tab. Each user action calls into
 * VideoEnhancementControls and then RefreshState, which re-reads PreviewVideoEnhancement's current
 * config and user state and writes it back into every control. While it writes, the _syncing flag
 * stops the control handlers from treating those programmatic changes as user input. Language,
 * enhancement-state and highlight-session subscriptions and a one-second timer are attached on
 * Loaded and released on Unloaded. Their callbacks run on the dispatcher queue and skip work once
 * the control is unloaded, and an unread-inbox count fetched asynchronously drives two badges.
 */
using SelvoNor.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

/// <summary>
/// The control builds its whole visual tree in the constructor, with no XAML, and keeps references
/// to every element it later relabels or restyles.
/// </summary>
public sealed class V21ToolbarPill : UserControl
{
    private readonly Button _pillButton;
    private readonly FontIcon _pillIcon;
    private readonly TextBlock _pillLabel;
    private readonly Border _activeDot;
    private readonly Border _pillInboxBadge;
    private readonly TextBlock _pillInboxText;
    private readonly Flyout _flyout;
    private readonly TextBlock _popoverTitle;
    private readonly ToggleSwitch _masterSwitch;
    private readonly TextBlock _statusText;
    private readonly TextBlock _telemetryText;
    private readonly Button _compareBtn;
    private readonly Button _smooth60Btn;
    private readonly Button _minimapBtn;
    private readonly Button _inboxBtn;
    private readonly TextBlock _inboxBtnLabel;
    private readonly Border _flyoutInboxBadge;
    private readonly TextBlock _flyoutInboxText;
    private readonly Button _guideBtn;
    private readonly TextBlock _guideBtnLabel;
    private readonly Button _openSidebarBtn;
    private readonly TextBlock _openSidebarLabel;
    /// <summary>
    /// The handler is stored in a field so OnUnloaded can remove the same delegate instance it
    /// added in OnLoaded. A lambda written inline at each site would not match, and it would stay
    /// subscribed.
    /// </summary>
    private readonly Action<HighlightShadowSessionSummary> _onSessionFinished;
    /// <summary>
    /// Created in OnLoaded and set back to null in OnUnloaded, so each load cycle gets a fresh
    /// timer.
    /// </summary>
    private DispatcherTimer? _telemetryTimer;
    /// <summary>
    /// True only while RefreshState assigns IsOn or SelectedIndex. The Toggled and SelectionChanged
    /// handlers return early while it is set, so syncing the UI never calls back into
    /// VideoEnhancementControls.
    /// </summary>
    private bool _syncing;

    // --- Multi-module sub-panel ---
    private readonly ComboBox _presetQuick;
    private readonly StackPanel _moduleRows;
    private readonly Button _holdBtn;
    private readonly ComboBox _splitQuick;
    /// <summary>
    /// Kept parallel to _presetQuick's items, so a combo index maps to the same index here. It
    /// starts empty, so the bounds check in SelectionChanged rejects any selection made before the
    /// first RefreshState.
    /// </summary>
    private IReadOnlyList<VideoEnhancementControls.PresetChoice> _presetChoices = Array.Empty<VideoEnhancementControls.PresetChoice>();
    /// <summary>
    /// One entry per quick module, in QuickModules order. The module key is how RefreshLabels and
    /// RefreshState find each row's text and on/off value again.
    /// </summary>
    private readonly List<(string Module, TextBlock Label, ToggleSwitch Toggle)> _moduleToggles = new();

    public V21ToolbarPill()
    {
        _pillIcon = new FontIcon
        {
            Glyph = "\uE7F4",
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // MaxWidth of 88 makes a long localized title end in an ellipsis instead of widening the
        // toolbar.
        _pillLabel = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 88,
        };
        // Collapsed until RefreshState finds the master setting enabled.
        _activeDot = new Border
        {
            Width = 6,
            Height = 6,
            CornerRadius = new CornerRadius(3),
            Background = JDThemeBrushes.Success,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
        };
        _pillInboxText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Foreground = JDThemeBrushes.OnAccent,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Hidden until RefreshInboxBadgeAsync reports at least one unread item.
        _pillInboxBadge = new Border
        {
            Background = JDThemeBrushes.Accent,
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(4, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
            Child = _pillInboxText,
        };
        var pillContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
        };
        pillContent.Children.Add(_pillIcon);
        pillContent.Children.Add(_pillLabel);
        pillContent.Children.Add(_activeDot);
        pillContent.Children.Add(_pillInboxBadge);
        // A fixed, smaller, dimmed glyph always ends the pill's content row.
        pillContent.Children.Add(new FontIcon
        {
            Glyph = "\uE70D",
            FontSize = 9,
            Opacity = 0.6,
            VerticalAlignment = VerticalAlignment.Center,
        });

        _popoverTitle = new TextBlock
        {
            FontSize = JDTypography.Body,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };
        // Empty On/Off content and a MinWidth of 0 shrink the switch so it fits the title row's
        // auto-sized column.
        _masterSwitch = new ToggleSwitch
        {
            OnContent = string.Empty,
            OffContent = string.Empty,
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _masterSwitch.Toggled += (_, _) =>
        {
            // RefreshState assigns IsOn with _syncing set, and that raises Toggled. Returning here
            // stops the current value from being written back as if the user had changed it.
            if (_syncing)
            {
                return;
            }

            // The new master value is applied first. The full refresh then updates the dot, the
            // pill border and the button highlights, which all depend on it.
            VideoEnhancementControls.SetMasterEnabled(_masterSwitch.IsOn);
            RefreshState();
        };

        // The star column gives the title all leftover width so it can wrap, and the auto column
        // keeps the switch at its natural size on the right.
        var titleRow = new Grid { ColumnSpacing = 8 };
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_popoverTitle, 0);
        Grid.SetColumn(_masterSwitch, 1);
        titleRow.Children.Add(_popoverTitle);
        titleRow.Children.Add(_masterSwitch);

        _statusText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Starts collapsed, and RefreshTelemetry sets it collapsed again on every tick.
        _telemetryText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Visibility = Visibility.Collapsed,
        };
        var statusRow = new Grid { ColumnSpacing = 8 };
        statusRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        statusRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_statusText, 0);
        Grid.SetColumn(_telemetryText, 1);
        statusRow.Children.Add(_statusText);
        statusRow.Children.Add(_telemetryText);

        // Each of these buttons gets its caption later from RefreshLabels, which finds the caption
        // TextBlock through the button's Tag.
        _compareBtn = CreatePopoverButton("\uE89F", () =>
        {
            VideoEnhancementControls.ToggleSplitCompare();
            RefreshState();
        });
        _smooth60Btn = CreatePopoverButton("\uEC4A", () =>
        {
            VideoEnhancementControls.ToggleSmooth60();
            RefreshState();
        });
        _minimapBtn = CreatePopoverButton("\uE7B3", () =>
        {
            VideoEnhancementControls.ToggleMinimapGuard();
            RefreshState();
        });
        _inboxBtnLabel = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _flyoutInboxText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            Foreground = JDThemeBrushes.OnAccent,
            VerticalAlignment = VerticalAlignment.Center,
        };
        _flyoutInboxBadge = new Border
        {
            Background = JDThemeBrushes.Accent,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(5, 1, 5, 1),
            Visibility = Visibility.Collapsed,
            Child = _flyoutInboxText,
        };
        var inboxContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        inboxContent.Children.Add(new FontIcon { Glyph = "\uE8B7", FontSize = 12 });
        inboxContent.Children.Add(_inboxBtnLabel);
        inboxContent.Children.Add(_flyoutInboxBadge);
        _inboxBtn = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(6),
            Content = inboxContent,
        };
        // The flyout is hidden before anything opens, then hub tab 1 is selected. The inbox opens
        // through the view model when DataContext is a MainViewModel, and through the shared inbox
        // window otherwise.
        _inboxBtn.Click += (_, _) =>
        {
            _flyout?.Hide();
            V21HubCoordinator.SelectTab(1, true);
            if (DataContext is MainViewModel vm)
            {
                vm.TryOpenV21HighlightInbox(ActualTheme);
            }
            else
            {
                HighlightInboxWindow.ShowShared(ActualTheme);
            }
        };

        _guideBtnLabel = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var guideContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        guideContent.Children.Add(new FontIcon { Glyph = "\uE736", FontSize = 12 });
        guideContent.Children.Add(_guideBtnLabel);
        _guideBtn = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(6),
            Content = guideContent,
        };
        _guideBtn.Click += (_, _) =>
        {
            _flyout?.Hide();
            // The `as` cast passes null when DataContext is not a MainViewModel.
            V21GuideWindow.ShowShared(ActualTheme, DataContext as MainViewModel);
        };

        _openSidebarLabel = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var openSidebarContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        openSidebarContent.Children.Add(new FontIcon { Glyph = "\uE713", FontSize = 12 });
        openSidebarContent.Children.Add(_openSidebarLabel);
        _openSidebarBtn = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(6),
            Content = openSidebarContent,
        };
        // The accent style is applied only when it can be resolved. Otherwise the button keeps the
        // default Button style.
        var accentStyle = V21HubCoordinator.TryResolveButtonStyle("AccentButtonStyle");
        if (accentStyle != null)
        {
            _openSidebarBtn.Style = accentStyle;
        }

        _openSidebarBtn.Click += (_, _) =>
        {
            _flyout?.Hide();
            // Tab 0 is the target here, while the inbox button selects tab 1.
            V21HubCoordinator.SelectTab(0, true);
        };

        var presetQuick = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = JDTypography.Caption,
        };
        _presetQuick = presetQuick;
        AutomationProperties.SetAutomationId(_presetQuick, "ToolbarV21PresetQuick");
        _presetQuick.SelectionChanged += (_, _) =>
        {
            // SelectedIndex is -1 when FindIndex in RefreshState found no match. The upper bound
            // guards against the combo and _presetChoices disagreeing in length.
            if (_syncing || _presetQuick.SelectedIndex < 0 || _presetQuick.SelectedIndex >= _presetChoices.Count)
            {
                return;
            }

            VideoEnhancementControls.ApplyPresetChoice(_presetChoices[_presetQuick.SelectedIndex]);
            RefreshState();
        };

        // Quick-access module toggles, each with its glyph.
        _moduleRows = new StackPanel { Spacing = 2 };
        // QuickModules yields (module, glyph, label) tuples. The label is ignored here because
        // RefreshLabels fills it from a fresh call, so it follows language changes.
        foreach (var (module, glyph, _) in VideoEnhancementControls.QuickModules())
        {
            var glyphIcon = new FontIcon
            {
                Glyph = glyph,
                FontFamily = Icons.IconFontFamily,
                FontSize = 16,
                Foreground = JDThemeBrushes.TextSecondary,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var label = JDStyles.WithStyle(new TextBlock { VerticalAlignment = VerticalAlignment.Center }, "JDBodyTextStyle");
            var toggle = new ToggleSwitch
            {
                OnContent = string.Empty,
                OffContent = string.Empty,
                MinWidth = 0,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The id is built from the module key; a module key "Sharpen" would give
            // "ToolbarV21Module_Sharpen".
            AutomationProperties.SetAutomationId(toggle, "ToolbarV21Module_" + module);
            // Each foreach iteration gets its own module and toggle variables, so every closure
            // writes the module of its own row.
            toggle.Toggled += (_, _) =>
            {
                if (_syncing)
                {
                    return;
                }

                VideoEnhancementControls.SetQuickModule(module, toggle.IsOn);
                RefreshState();
            };
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // glyphIcon sets no column, so it stays in column 0 by default, the auto-sized column
            // on the left.
            Grid.SetColumn(label, 1);
            Grid.SetColumn(toggle, 2);
            row.Children.Add(glyphIcon);
            row.Children.Add(label);
            row.Children.Add(toggle);
            _moduleToggles.Add((module, label, toggle));
            _moduleRows.Children.Add(row);
        }

        _holdBtn = JDStyles.WithStyle(new Button { HorizontalAlignment = HorizontalAlignment.Stretch },
            "JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(_holdBtn, "ToolbarV21HoldOriginal");
        // The handler is added with handledEventsToo set to true, because Button marks pointer
        // presses as handled while it processes clicks, and a plain subscription would not fire.
        // Capturing the pointer makes sure the release still reaches this button after the pointer
        // leaves it.
        _holdBtn.AddHandler(UIElement.PointerPressedEvent, new Microsoft.UI.Xaml.Input.PointerEventHandler((_, e) =>
        {
            _holdBtn.CapturePointer(e.Pointer);
            PreviewVideoEnhancement.SetHoldOriginal(true);
        }), true);
        // Any of release, cancel or capture loss ends the hold, so the original view cannot stay
        // switched on after an interrupted press.
        foreach (var releaseEvent in new[]
        {
            UIElement.PointerReleasedEvent,
            UIElement.PointerCanceledEvent,
            UIElement.PointerCaptureLostEvent,
        })
        {
            _holdBtn.AddHandler(releaseEvent, new Microsoft.UI.Xaml.Input.PointerEventHandler((_, _) => PreviewVideoEnhancement.SetHoldOriginal(false)), true);
        }

        var splitQuick = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FontSize = JDTypography.Caption,
        };
        _splitQuick = splitQuick;
        AutomationProperties.SetAutomationId(_splitQuick, "ToolbarV21SplitQuick");
        _splitQuick.SelectionChanged += (_, _) =>
        {
            // A negative index means no selection, for example when RefreshState found no choice
            // matching the current compare mode.
            if (_syncing || _splitQuick.SelectedIndex < 0)
            {
                return;
            }

            // The choices are fetched again and the index is checked against their count before
            // the matching Kind is applied.
            var choices = VideoEnhancementControls.CompareChoices();
            if (_splitQuick.SelectedIndex < choices.Count)
            {
                VideoEnhancementControls.SetCompareMode(choices[_splitQuick.SelectedIndex].Kind);
            }
        };

        // Two equal star columns split the row in half, with the hold button in the default column
        // 0 and the split picker in column 1.
        var comparePair = new Grid { ColumnSpacing = 6 };
        comparePair.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        comparePair.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_splitQuick, 1);
        comparePair.Children.Add(_holdBtn);
        comparePair.Children.Add(_splitQuick);

        // A fixed width of 300 keeps the flyout the same size whatever the label lengths.
        var panel = new StackPanel { Spacing = 8, Width = 300 };
        panel.Children.Add(titleRow);
        panel.Children.Add(statusRow);
        panel.Children.Add(_presetQuick);
        panel.Children.Add(JDStyles.WithStyle(new Microsoft.UI.Xaml.Shapes.Rectangle(), "JDDividerStyle"));
        panel.Children.Add(_moduleRows);
        panel.Children.Add(JDStyles.WithStyle(new Microsoft.UI.Xaml.Shapes.Rectangle(), "JDDividerStyle"));
        panel.Children.Add(comparePair);
        panel.Children.Add(_openSidebarBtn);

        _flyout = new Flyout
        {
            Placement = FlyoutPlacementMode.Bottom,
            Content = panel,
        };
        // The control is refreshed on every open, so values changed elsewhere while the flyout was
        // closed show up at once. The badge refresh is started without awaiting it.
        _flyout.Opening += (_, _) =>
        {
            RefreshState();
            _ = RefreshInboxBadgeAsync();
        };

        // Starts transparent. RefreshState later sets the border and background according to the
        // master setting.
        _pillButton = new Button
        {
            MinWidth = 0,
            Height = 28,
            Padding = new Thickness(7, 3, 7, 3),
            CornerRadius = new CornerRadius(5),
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            Content = pillContent,
            Flyout = _flyout,
        };
        AutomationProperties.SetAutomationId(_pillButton, "ToolbarV21PillButton");
        Content = _pillButton;

        // The session argument is unused. The badge refresh is queued on this control's
        // dispatcher, where the badge elements are updated.
        _onSessionFinished = session => DispatcherQueue.TryEnqueue(() => _ = RefreshInboxBadgeAsync());

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>Show or hide the pill's text label (compact mode).</summary>
    public void SetCompactTextVisible(bool visible)
    {
        // Collapsing only the label keeps the icon, active dot, badge and trailing glyph visible.
        _pillLabel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The caption TextBlock is stored in Tag so RefreshLabels can set its text later without a
    /// separate field. onClick runs once per Click.
    /// </summary>
    private static Button CreatePopoverButton(string glyph, Action onClick)
    {
        var label = new TextBlock
        {
            FontSize = JDTypography.Caption,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        content.Children.Add(new FontIcon { Glyph = glyph, FontSize = 12 });
        content.Children.Add(label);
        var btn = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(6),
            Content = content,
            Tag = label,
        };
        btn.Click += (_, _) => onClick();
        return btn;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // These three subscriptions are matched one-for-one by the removals in OnUnloaded.
        L10n.LanguageChanged += OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged += OnEnhancementChanged;
        HighlightDetectionService.Shadow.SessionFinished += _onSessionFinished;
        // The null check stops a second Loaded without an Unloaded between them from starting a
        // second timer.
        if (_telemetryTimer == null)
        {
            _telemetryTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            _telemetryTimer.Tick += (_, _) => RefreshTelemetry();
            _telemetryTimer.Start();
        }

        // Labels are set before state, so the popover text exists before its values are synced;
        // the inbox count then loads in the background.
        RefreshLabels();
        RefreshState();
        _ = RefreshInboxBadgeAsync();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged -= OnEnhancementChanged;
        HighlightDetectionService.Shadow.SessionFinished -= _onSessionFinished;
        // After this the timer is stopped and dropped, so a later Loaded creates a new one.
        _telemetryTimer?.Stop();
        _telemetryTimer = null;
    }

    private void OnLanguageChanged()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            // The control may have unloaded between the event being raised and this callback
            // running; if so, nothing is updated.
            if (!IsLoaded)
            {
                return;
            }

            RefreshLabels();
            // State is refreshed as well, because RefreshState rebuilds the preset and compare
            // item texts and the status line, which are all localized.
            RefreshState();
        });
    }

    private void OnEnhancementChanged()
    {
        // Queued onto the dispatcher and skipped once the control is unloaded, the same pattern as
        // OnLanguageChanged.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (IsLoaded)
            {
                RefreshState();
            }
        });
    }

    private async System.Threading.Tasks.Task RefreshInboxBadgeAsync()
    {
        var (_, unread) = await V21HubCoordinator.CountInboxAsync();
        // The await can finish after Unloaded, so loaded-ness is checked again before any element
        // is touched.
        if (!IsLoaded)
        {
            return;
        }

        // Invariant culture gives plain digits, so 12 unread shows "12". Both badges share the
        // text and collapse when the count is 0.
        var text = unread.ToString(System.Globalization.CultureInfo.InvariantCulture);
        _pillInboxText.Text = text;
        _flyoutInboxText.Text = text;
        var vis = unread > 0 ? Visibility.Visible : Visibility.Collapsed;
        _pillInboxBadge.Visibility = vis;
        _flyoutInboxBadge.Visibility = vis;
    }

    private void RefreshLabels()
    {
        // The same title feeds the pill label and its automation name, while the tooltip uses a
        // separate popover-title key.
        var title = L10n.L("v21_hub/toolbar/pill_title");
        _pillLabel.Text = title;
        AutomationProperties.SetName(_pillButton, title);
        ToolTipService.SetToolTip(_pillButton, L10n.L("v21_hub/toolbar/popover_title"));

        _popoverTitle.Text = L10n.L("sidebar/ia/quick/title");
        AutomationProperties.SetName(_masterSwitch, L10n.L("video_enhancement/title"));

        // Each caption is chosen by comparing button references; any button that is neither
        // compare nor smooth60 gets the minimap-guard text.
        foreach (Button b in new[] { _compareBtn, _smooth60Btn, _minimapBtn })
        {
            if (b.Tag is TextBlock label)
            {
                label.Text = b == _compareBtn ? L10n.L("v21_hub/top_compare_ab")
                    : b == _smooth60Btn ? L10n.L("v21_hub/top_smooth60")
                    : L10n.L("v21_hub/top_minimap_guard");
            }
        }

        _inboxBtnLabel.Text = L10n.L("highlight/inbox/title");
        _guideBtnLabel.Text = L10n.L("v21_hub/top_guide_btn");
        _openSidebarLabel.Text = L10n.L("sidebar/ia/quick/open_full");

        _holdBtn.Content = L10n.L("enh_panel/hold_compare");
        foreach (var (module, label, toggle) in _moduleToggles)
        {
            // Module labels are read again from QuickModules on every call, and the toggle's
            // automation name is set to the same text.
            label.Text = VideoEnhancementControls.QuickModules().First(q => q.Module == module).Label;
            AutomationProperties.SetName(toggle, label.Text);
        }
        AutomationProperties.SetName(_presetQuick, L10n.L("video_enhancement/preset_label"));
        AutomationProperties.SetName(_splitQuick, L10n.L("sidebar/ia/compare/split"));
    }

    private void RefreshState()
    {
        // The finally block clears _syncing even if a step throws, so the handlers are never left
        // disabled.
        _syncing = true;
        try
        {
            var cfg = PreviewVideoEnhancement.CurrentConfig;
            // Any nonzero Enabled value counts as on.
            var on = cfg.Enabled != 0;
            _masterSwitch.IsOn = on;
            _activeDot.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            // The border thickness stays at 1 in both states and only its brush changes, so the
            // pill's size does not jump when the master setting flips.
            _pillButton.BorderThickness = new Thickness(1);
            _pillButton.BorderBrush = on
                ? V21HubCoordinator.AccentBrush()
                : new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            _pillButton.Background = on
                ? JDThemeBrushes.AccentSubtle
                : new SolidColorBrush(Microsoft.UI.Colors.Transparent);

            var state = PreviewVideoEnhancement.CurrentUserState;

            // Preset names (custom slots + builtins, unified).
            _presetChoices = VideoEnhancementControls.PresetChoices();
            var (_, _, activeCustom) = VideoEnhancementControls.CurrentPresetStatus();
            // Custom presets show only their name, and built-ins add a description; a built-in
            // named "Vivid" with description "bright" shows "Vivid · bright".
            _presetQuick.ItemsSource = _presetChoices
                .Select(c => c.Custom != null ? c.Name : c.Name + " · " + VideoEnhancementControls.BuiltinDescription(c.Builtin!.Value))
                .ToList();
            // When a custom preset is active it is matched by name, ignoring case; otherwise the
            // built-in whose int value equals state.Preset is chosen. No match gives -1, which
            // leaves nothing selected.
            _presetQuick.SelectedIndex = activeCustom != null
                ? _presetChoices.ToList().FindIndex(c => c.Custom != null && string.Equals(c.Custom.Name, activeCustom.Name, StringComparison.OrdinalIgnoreCase))
                : _presetChoices.ToList().FindIndex(c => c.Builtin != null && (int)c.Builtin == state.Preset);

            // Quick module toggles.
            foreach (var (module, _, toggle) in _moduleToggles)
            {
                toggle.IsOn = VideoEnhancementControls.QuickModuleOn(module);
            }

            // The compare picker is rebuilt the same way and selected where the choice Kind's int
            // value equals state.CompareMode.
            var choices = VideoEnhancementControls.CompareChoices();
            _splitQuick.ItemsSource = choices.Select(c => c.Label).ToList();
            _splitQuick.SelectedIndex = choices.ToList().FindIndex(c => (int)c.Kind == state.CompareMode);

            // A button shows as active only when the master setting is on and its own field is
            // set: CompareMode nonzero, FrameGenMode exactly 1, ExclusionZonePreset nonzero.
            StylePopoverToggle(_compareBtn, on && cfg.CompareMode != 0);
            StylePopoverToggle(_smooth60Btn, on && cfg.FrameGenMode == 1);
            StylePopoverToggle(_minimapBtn, on && cfg.ExclusionZonePreset != 0);
            RefreshTelemetry();
        }
        finally
        {
            _syncing = false;
        }
    }

    /// <summary>
    /// Active buttons get the accent stroke and a subtle accent fill. Inactive ones get the card
    /// stroke and the subtle background.
    /// </summary>
    private static void StylePopoverToggle(Button btn, bool active)
    {
        btn.BorderThickness = new Thickness(1);
        btn.BorderBrush = active ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
        btn.Background = active ? JDThemeBrushes.AccentSubtle : V21HubCoordinator.SubtleBrush();
    }

    /// <summary>
    /// Runs once a second from the timer and on every RefreshState. It looks up the current status
    /// resource key and localizes it.
    /// </summary>
    private void RefreshTelemetry()
    {
        _statusText.Text = L10n.L(PreviewVideoEnhancement.CurrentStatusResourceKey());
        _telemetryText.Visibility = Visibility.Collapsed;
    }
}
