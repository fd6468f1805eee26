/*
 * Rebuilds the sidebar once into a tabbed layout. Apply takes the picture, settings and highlight
 * panels, hands their existing elements to new section and card containers for the picture and
 * device tabs, and detaches the elements those cards replace. The builders do not bind their
 * texts. Each one instead registers a closure in a shared static refresher list that rereads the
 * view model, settings or guide state and rewrites titles, summaries, badges and visibility. A
 * one-second DispatcherTimer and every language change run all refreshers in order. The
 * composition section keeps its controls on a private state object that also rebuilds when
 * CompositionGuides raises StateChanged.
 */
using CommunityToolkit.WinUI.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Controls;

/// <summary>Native Windows 11 sidebar — desktop menu/submenu IA with Fluent cards.</summary>
internal static class SidebarIaLayout
{
    /// <summary>
    /// Refresh closures added by the builders, run in registration order by RefreshAll: the
    /// color-row closure, the composition rebuild, the rest of the picture tab, then the device
    /// tab. Entries are only added during Apply, which runs once, so the list stops growing after
    /// startup.
    /// </summary>
    private static readonly List<Action> s_refreshers = [];
    /// <summary>
    /// Holds the signal, software and account sections once BuildDeviceTab reaches its AddRange. It
    /// stays empty if that builder throws earlier.
    /// </summary>
    private static readonly List<JDSidebarSection> s_deviceSections = [];
    /// <summary>
    /// Cards keyed by their Key with ordinal comparison. A later assignment with the same key
    /// replaces the earlier entry, which is how the extra "picture.card.adjust" key comes to point
    /// at the color card.
    /// </summary>
    private static readonly Dictionary<string, JDModuleCard> s_cards = new(StringComparer.Ordinal);
    /// <summary>
    /// Set before any building starts, so a builder that throws still leaves the layout marked as
    /// applied, and a second call cannot build a duplicate layout on top of a half-built one.
    /// </summary>
    private static bool s_applied;
    /// <summary>
    /// Kept in a field so the running timer stays referenced. Nothing here stops it once it has
    /// started.
    /// </summary>
    private static DispatcherTimer? s_timer;

    public static bool Applied => s_applied;

    public static void Apply(Controls.V21PictureSidebarPanel picture, SidebarPanel settings,
        V21HighlightGuideSidebarPanel highlight)
    {
        // Returns without setting the flag when the lab hub is inactive, so a call made after
        // activation can still apply. Once applied, every further call returns here.
        if (s_applied || !Controls.V21HubCoordinator.IsV21LabHubActive) return;
        s_applied = true;
        var vec = picture.EnhancementControls;
        // Set before the builders adopt and insert cards. ReapplyLayout runs after all three
        // builders, once every adopt and detach below has finished.
        vec.FlatSections = true;
        // These roots are registered with SidebarReparent before any Detach call in this class
        // runs.
        SidebarReparent.Roots.Add(settings);
        SidebarReparent.Roots.Add(vec);
        SidebarReparent.Roots.Add(settings.QuickCardsElement);
        SidebarReparent.Detach(settings.LegacyEnhancementElement);

        // Each section is independent: one element that is merely absent must
        // never abort the rest of the relayout (it would strand settings in an
        // unattached tree). Failures are recorded so they are diagnosable
        // instead of surfacing as a blank sidebar later.
        foreach (var (name, action) in new ValueTuple<string, Action>[]
        {
            ("picture", () => BuildPictureTab(picture, settings, vec, highlight)),
            ("device", () => BuildDeviceTab(picture, settings, vec)),
            ("sliders", settings.AttachIaSliderAssists)
        })
        {
            // Each builder runs in its own try, so an exception in the picture tab still lets the
            // device tab and the slider assists run. The layout is reapplied and the timer is
            // started either way.
            try { action(); }
            catch (Exception ex)
            {
                // Flattens the stack trace onto one log line: carriage returns are dropped and
                // line feeds become " | ". The text is then cut to at most 900 characters, so a
                // 2,000-character trace logs only its first 900, and a null trace logs an empty
                // location.
                var stack = (ex.StackTrace ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " | ");
                Helpers.Logger.Log("SidebarIa",
                    $"{name} failed: {ex.GetType().Name} 0x{ex.HResult:X8} at {stack[..Math.Min(stack.Length, 900)]}");
            }
        }
        // Runs after all builders so the final arrangement reflects every card that was inserted
        // and every element that was detached.
        vec.ReapplyLayout();
        // The one-second tick is the only periodic update for these texts. Without it, values such
        // as the recording duration or the capture fps would keep whatever the first refresh
        // wrote.
        s_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        s_timer.Tick += (_, _) => RefreshAll();
        s_timer.Start();
        // A language change queues RefreshAll on the picture panel's dispatcher queue instead of
        // running it inside the event. The handler is added once and never removed.
        L10n.LanguageChanged += () => picture.DispatcherQueue.TryEnqueue(RefreshAll);
        // The first refresh runs immediately, so titles and summaries are filled before the first
        // tick a second later.
        RefreshAll();
    }

    /// <summary>
    /// Runs every registered refresher in order. A refresher that throws is logged with its
    /// exception type and message, and the loop moves on to the next one, so one bad card cannot
    /// blank the others.
    /// </summary>
    private static void RefreshAll()
    {
        foreach (var r in s_refreshers)
        {
            // An uncaught exception in a DispatcherTimer tick marks the
            // application unhandled (0x80004005 from ProjectedApplication.Start)
            // and kills the process on the first frame. A refresher touching a
            // momentarily absent element must degrade, never terminate.
            try { r(); }
            catch (Exception ex) { Helpers.Logger.Log("SidebarIa", "refresh failed: " + ex.GetType().Name + ": " + ex.Message); }
        }
    }

    // ------------------------------------------------------------------
    // Picture tab — capture source, color, composition, output and audio
    // ------------------------------------------------------------------

    private static void BuildPictureTab(Controls.V21PictureSidebarPanel picture, SidebarPanel settings,
        VideoEnhancementControls vec, V21HighlightGuideSidebarPanel highlight)
    {
        // Capture source -------------------------------------------------
        var quick = settings.QuickCardsElement;
        // Created empty here. Only the picture-tab refresher fills it, showing the negotiated
        // format while capture is running.
        var hwFormatStatus = new TextBlock { TextWrapping = TextWrapping.Wrap }.WithStyle("JDHelperTextStyle");
        // The format content taken from the quick cards becomes the capture source card's body,
        // and the status line is appended after it.
        picture.CaptureSourceCard.Adopt(quick.TakeFormatContent());
        picture.CaptureSourceCard.Body.Children.Add(hwFormatStatus);
        // The beauty settings must be in the enhancement controls before InsertAfterBeauty places
        // the color card after them.
        vec.AdoptBeautySettings(settings.PortraitBeautyElement);

        // Color card --------------------------------------------------------
        var proColorCard = new JDModuleCard("picture.card.pro_color", "\uE790", "SidebarProColorStudioCard")
            .Adopt(settings.ClassicAdjustmentElement);
        // The divider separates the adopted classic adjustment element from the pro color studio
        // control added next.
        proColorCard.Body.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"));
        proColorCard.Adopt(new ProColorStudioControl());
        // The color card sits directly under the beauty settings.
        vec.InsertAfterBeauty(proColorCard);
        // For each row in ClassicBcsRows, the slider value is compared with the row's reference
        // value, and a difference above 0.005 shows the row's label. For example, 0.503 against
        // 0.5 differs by 0.003 and stays hidden, while 0.51 shows. The lock host is visible only
        // when at least one row changed.
        s_refreshers.Add(() =>
        {
            // Show each off-default control only when it actually differs;
            // anything still at its default is tucked away.
            var anyPro = false;
            foreach (var (row, label, val) in settings.ClassicBcsRows)
            {
                var changed = Math.Abs(row.Value - val) > 0.005;
                label.Visibility = changed ? Visibility.Visible : Visibility.Collapsed;
                anyPro |= changed;
            }
            settings.ClassicBcsLockHost.Visibility = anyPro ? Visibility.Visible : Visibility.Collapsed;
        });

        // Composition + output ---------------------------------------------
        BuildCompositionSection(picture);
        // Record mode, snapshot and the Vcam card all end up in this section's body, in that
        // order.
        var output = picture.OutputSection;

        var recordMode = new JDModuleCard("picture.card.record_mode", "\uE7C8", "SidebarRecordModeCard");
        var recordAction = new Button { Padding = new Thickness(10, 3, 10, 3), MinWidth = 0 }.WithStyle("JDSecondaryButtonStyle");
        recordAction.MinHeight = 0;
        AutomationProperties.SetAutomationId(recordAction, "SidebarRecordModeAction");
        // Does nothing until the panel's DataContext is a MainViewModel. In SilentReplay mode, a
        // running replay is saved and a stopped one is started. Any other mode toggles normal
        // recording. The label shown on the button is computed separately in the refresher from
        // the highlight panel's state.
        recordAction.Click += (_, _) =>
        {
            if (picture.DataContext is not MainViewModel vm) return;
            if (vm.RecordingMode == RecordingMode.SilentReplay)
            {
                if (vm.IsInstantReplayRunning) vm.SaveReplayCommand.Execute(null);
                else vm.ToggleReplayCommand.Execute(null);
            }
            else vm.ToggleRecordingCommand.Execute(null);
        };
        recordMode.SetTrailing(recordAction);
        // The highlight panel hands over its record-mode elements and receives a callback. The
        // callback switches to tab 0, reveals the output section and expands this card.
        foreach (var modeElement in highlight.TakeRecordModeContent(
            () => { V21HubCoordinator.SelectTab(0, true); output.Reveal(); recordMode.SetExpanded(true, true); }))
            recordMode.Body.Children.Add(modeElement);
        recordMode.Body.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"));
        // Order inside the card: highlight mode elements, divider, recording source panel,
        // divider, recording settings.
        recordMode.Adopt(vec.TakeRecordingSourcePanel());
        recordMode.Body.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"));
        recordMode.Adopt(settings.RecordingSettingsElement);
        SidebarReparent.Detach(vec.RecordingCardElement); // duplicate of the RadioButton group above

        var snapshot = new JDModuleCard("picture.card.snapshot", "\uE722", "SidebarSnapshotCard");
        var takeShot = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(takeShot, "SidebarTakeSnapshot");
        // Does nothing when the DataContext is not a MainViewModel.
        takeShot.Click += (_, _) => (picture.DataContext as MainViewModel)?.TakeScreenshotCommand.Execute(null);
        var openShots = new HyperlinkButton().WithStyle("JDLinkButtonStyle");
        openShots.Click += (_, _) => settings.OpenScreenshotDirectory();
        snapshot.Body.Children.Add(takeShot);
        snapshot.Adopt(vec.TakeScreenshotSizePanel());
        snapshot.Body.Children.Add(openShots);
        // The record mode and snapshot cards are added before the Vcam card, which Take first
        // detaches from its current parent.
        output.Body.Children.Add(recordMode);
        output.Body.Children.Add(snapshot);
        output.Body.Children.Add(Take(vec.VcamCardElement));

        // Audio --------------------------------------------------------
        var audio = picture.AudioSection;
        var input = new JDModuleCard("picture.card.audio_input", "\uE720", "SidebarAudioInputCard")
            .Adopt(settings.AudioSettingsElement);
        // The monitor toggle is pulled out of the taken audio content so it can be passed into the
        // monitor card's constructor. The rest of the content is adopted as the card body.
        var audioContent = quick.TakeAudioContent();
        var monitorToggle = quick.AudioMonitorToggle;
        audioContent.Children.Remove(monitorToggle);
        quick.AudioInputCombo.Visibility = Visibility.Collapsed; // second copy of settings.SelectedAudioDevice
        // Header and on/off texts are cleared so the toggle is a bare switch. The refresher
        // restores an accessible name for it from the monitor card title.
        monitorToggle.Header = null;
        monitorToggle.OnContent = string.Empty;
        monitorToggle.OffContent = string.Empty;
        var monitor = new JDModuleCard("picture.card.monitor", "\uE7F6", "SidebarAudioMonitorCard", monitorToggle).Adopt(audioContent);
        monitor.Body.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"));
        var audioSyncPanel = new AudioSyncPanel();
        // The panel is pointed at the current view model's audio service now, and again whenever
        // the DataContext changes. A change to something other than a MainViewModel keeps the
        // previous source.
        if (picture.DataContext is MainViewModel mainViewModel)
            audioSyncPanel.AudioServiceSource = mainViewModel.StudioAudioService;
        picture.DataContextChanged += (_, args) =>
        {
            if (args.NewValue is MainViewModel syncViewModel)
                audioSyncPanel.AudioServiceSource = syncViewModel.StudioAudioService;
        };
        monitor.Body.Children.Add(audioSyncPanel);
        audio.Body.Children.Add(input);
        audio.Body.Children.Add(monitor);

        // Registers the picture-tab cards by key. Composition cards are not added here.
        foreach (var card in new[] { proColorCard, input, monitor, recordMode, snapshot })
            s_cards[card.Key] = card;
        // The old "adjust" card key points at the color card.
        s_cards["picture.card.adjust"] = proColorCard;
        // Boost passes 100 and delay passes 0 through the value delegate. The delay text comes
        // from a formatter that rounds to whole milliseconds, so 37.6 shows as "38 ms".
        JDSliderAssist.AttachPercent(quick.MonitorBoostSlider, quick.MonitorBoostValue, () => 100, 1, 1, null, null, monitor);
        JDSliderAssist.AttachPercent(quick.MonitorDelaySlider, quick.MonitorDelayValue, () => 0, 0, 1, null,
            v => $"{Math.Round(v)} ms", monitor);
        // These settings elements are detached only after their replacement cards above have been
        // built.
        SidebarReparent.Detach(settings.RecordingModeElement);
        SidebarReparent.Detach(settings.AudioExpanderElement);
        SidebarReparent.Detach(settings.AdjustmentElement);
        // RefreshDetached(true) runs now and again after each language change. The per-second
        // refresher calls RefreshDetached(false), and only while the highlight panel is not
        // loaded.
        highlight.RefreshDetached(true);
        L10n.LanguageChanged += () => highlight.DispatcherQueue.TryEnqueue(() => highlight.RefreshDetached(true));
        // Per-second refresher for the picture tab. It covers the capture status line, the enhance
        // section badge, the color, output, record mode and snapshot cards, and the audio texts.
        s_refreshers.Add(() =>
        {
            if (!highlight.IsLoaded) highlight.RefreshDetached(false);
            var vm = picture.DataContext as MainViewModel;
            // Shows the negotiated format only while capturing with a nonzero frame width. Blank
            // fps or pixel-format parts are left out along with their " · " separator. A missing
            // format, or not capturing, falls back to the no-signal text.
            if (vm != null && vm.IsCapturing && vm.ActualFrameWidth > 0)
                hwFormatStatus.Text = vm.SelectedFormat is { } negotiatedFormat
                    ? $"{L10n.L("sidebar/ia/hw_negotiated")} {negotiatedFormat.DisplayResolution}"
                      + $"{(string.IsNullOrWhiteSpace(vm.SelectedFpsOption) ? string.Empty : $" · {vm.SelectedFpsOption}")}"
                      + $"{(string.IsNullOrWhiteSpace(vm.SelectedPixelFormat) ? string.Empty : $" · {vm.SelectedPixelFormat}")}"
                    : L10n.L("win/sidebar/summary/signal_none");
            else hwFormatStatus.Text = L10n.L("win/sidebar/summary/signal_none");

            picture.EnhanceSection.Title = L10n.L("sidebar/ia/menu/enhance");
            // Badge: software enhancement (warning colors) when unlocked, PRO otherwise.
            var enhanceUnlocked = vm?.IsV21EnhancementUnlocked ?? true;
            if (enhanceUnlocked)
                picture.EnhanceSection.SetBadge(L10n.L("sidebar/ia/badge/software_enhance"),
                    JDThemeBrushes.WarningSubtle, JDThemeBrushes.Warning);
            else
                picture.EnhanceSection.SetBadge("PRO", JDThemeBrushes.AccentSubtle, JDThemeBrushes.Accent);
            // The false argument is passed with every summary in this closure.
            picture.EnhanceSection.SetSummary(enhanceUnlocked
                ? vec.SectionSummary()
                : L10n.L("win/pro/enhancement_needs_pro") + (vm?.SignUpGiftSuffix ?? string.Empty), false);
            proColorCard.Title = L10n.L("win/sidebar/card/color");
            // Uses the same 0.005 test as the row refresher. The filter summary appears only while
            // at least one row is off its reference value, and the summary is empty otherwise.
            proColorCard.SetSummary(settings.ClassicBcsRows.Any(r => Math.Abs(r.Item1.Value - r.Item3) > 0.005)
                ? settings.FilterSummary : string.Empty, false);

            output.Title = L10n.L("sidebar/ia/menu/record_capture");
            output.SetSummary(L10n.L("win/sidebar/summary/output", vec.RecordingSummaryElement.Text, vec.SnapshotSummary()), false);
            var (hl, highlightSummary) = highlight.RecordModeState();
            recordMode.Title = L10n.L("recording/section/title");
            // The running state uses the first case that holds: recording with its duration, then
            // instant replay buffering, else idle.
            var recordingRunning = vm?.IsRecording == true
                ? L10n.L("win/sidebar/info/recording_active", vm.RecordingDuration!)
                : vm?.IsInstantReplayRunning == true
                    ? L10n.L("win/sidebar/record/buffering")
                    : L10n.L("sidebar/ia/rec/idle");
            recordMode.SetSummary($"{highlightSummary} · {vec.RecordingSummaryElement.Text} · {recordingRunning}", false);
            // The label follows the highlight panel's state rather than the view model's
            // RecordingMode. In highlight mode, a running replay offers save with ReplaySeconds,
            // and a stopped one offers start replay. Outside it, the button shows stop while
            // recording and start otherwise.
            recordAction.Content = hl
                ? (vm?.IsInstantReplayRunning == true
                    ? L10n.L("win/sidebar/record/save_replay", ReplaySeconds(vm))
                    : L10n.L("sidebar/ia/rec/replay_start"))
                : (vm?.IsRecording == true ? L10n.L("win/sidebar/record/stop") : L10n.L("sidebar/ia/rec/start"));
            // The automation name mirrors the content. Content that is not a string gives an empty
            // name.
            AutomationProperties.SetName(recordAction, recordAction.Content as string ?? string.Empty);
            snapshot.Title = L10n.L("sidebar/ia/card/screenshot");
            snapshot.SetSummary(vec.SnapshotSummary(), false);
            takeShot.Content = L10n.L("sidebar/ia/action/take_screenshot");
            openShots.Content = L10n.L("win/sidebar/snapshot/open_folder");

            audio.Title = L10n.L("sidebar/ia/menu/audio");
            // A blank device name gives the no-audio text. Otherwise the audio summary combines
            // the name with the localized on or off text for audio passthrough.
            var aName = vm?.SelectedAudioDevice?.Name;
            var toggle = L10n.L(vm?.IsAudioPassthroughEnabled == true ? "sidebar/ia/on" : "sidebar/ia/off");
            audio.SetSummary(string.IsNullOrWhiteSpace(aName)
                ? L10n.L("win/sidebar/summary/no_audio")
                : L10n.L("win/sidebar/summary/audio", aName, toggle), false);
            input.Title = L10n.L("sidebar/ia/card/audio_input");
            input.SetSummary(string.IsNullOrWhiteSpace(aName) ? L10n.L("win/sidebar/summary/no_audio") : aName, false);
            monitor.Title = L10n.L("sidebar/ia/card/monitor");
            // Reads, for example, as the on text, "120%" and "40 ms" joined by " · ". It stays
            // empty without a view model.
            monitor.SetSummary(vm == null ? string.Empty : $"{toggle} · {vm.MonitorBoostPercent}% · {vm.AudioMonitorDelayMs} ms", false);
            AutomationProperties.SetName(monitorToggle, monitor.Title);
        });
    }

    // ------------------------------------------------------------------
    // Composition section — guides, retro monitor, analysis and presets.
    // ------------------------------------------------------------------
    private static void BuildCompositionSection(V21PictureSidebarPanel picture)
    {
        // Every composition control lives on one state object so the handlers and
        // RebuildSectionState can reach them. syncing starts false so the first user changes apply
        // normally.
        var state = new CompositionSectionState { picture = picture, section = picture.CompositionSection, syncing = false };

        // ── Pro banner ──
        state.proBanner = new Border
        {
            Padding = new Thickness(9, 7, 9, 7), CornerRadius = new CornerRadius(7),
            Background = JDThemeBrushes.AccentSubtle, Visibility = Visibility.Collapsed
        };
        // Three columns: the glyph, the wrapping text taking the remaining width, and the unlock
        // button. The banner starts collapsed, and RebuildSectionState decides its visibility.
        var proRow = new Grid { ColumnSpacing = 8 };
        proRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        proRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        proRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var proGlyph = new FontIcon { Glyph = "\uE72E", FontFamily = Icons.IconFontFamily, FontSize = 13, Foreground = JDThemeBrushes.Accent, VerticalAlignment = VerticalAlignment.Center };
        state.proText = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center }.WithStyle("JDHelperTextStyle");
        state.proUnlockBtn = new Button { Padding = new Thickness(10, 3, 10, 3), MinHeight = 0 }.WithStyle("JDPrimaryButtonStyle");
        AutomationProperties.SetAutomationId(state.proUnlockBtn, "SidebarCompUnlockPro");
        state.proUnlockBtn.Click += state.OnProUnlockClick;
        Grid.SetColumn(state.proText, 1); Grid.SetColumn(state.proUnlockBtn, 2);
        proRow.Children.Add(proGlyph);
        proRow.Children.Add(state.proText);
        proRow.Children.Add(state.proUnlockBtn);
        state.proBanner.Child = proRow;

        // ── Guides card ──
        state.guidesCard = new JDFlatInfoCard("SidebarCompGuidesCard", "\uE80A", topLevel: false);
        state.gridLabel = new TextBlock().WithStyle("JDFieldLabelTextStyle");
        var gridPanel = new WrapPanel { HorizontalSpacing = 4, VerticalSpacing = 4 };
        // Grid chips are created for values 0 to 3. Each click copies CurrentConfig with only Grid
        // changed and asks CompositionGuides to apply it. Labels and selection come from
        // RebuildSectionState, which indexes its label array by the same value.
        foreach (var v in new[] { 0, 1, 2, 3 })
        {
            var b = new Button { Padding = new Thickness(9, 4, 9, 4), MinHeight = 28, FontSize = JDTypography.Caption };
            AutomationProperties.SetAutomationId(b, $"SidebarCompGrid_{v}");
            b.Click += (_, _) => CompositionGuides.TryApplyConfig(CompositionGuides.CurrentConfig with { Grid = v }, state.CurrentVM());
            state.gridChips.Add((v, b));
            gridPanel.Children.Add(b);
        }
        state.centerToggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.centerToggle, "SidebarCompCenterToggle");
        state.centerToggle.Toggled += state.OnCenterToggled;
        state.safe90Toggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.safe90Toggle, "SidebarCompSafe90Toggle");
        state.safe90Toggle.Toggled += state.OnSafe90Toggled;
        state.safe80Toggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.safe80Toggle, "SidebarCompSafe80Toggle");
        state.safe80Toggle.Toggled += state.OnSafe80Toggled;
        state.matteLabel = new TextBlock().WithStyle("JDFieldLabelTextStyle");
        var mattePanel = new WrapPanel { HorizontalSpacing = 4, VerticalSpacing = 4 };
        // Matte chips are added in the order 0, 3, 2, 4, 1, so the panel shows off, 9:16, 4:5,
        // 2.39:1, 1:1. The value, not the position, is sent on click and used to look up the
        // label.
        foreach (var v in new[] { 0, 3, 2, 4, 1 })
        {
            var b = new Button { Padding = new Thickness(9, 4, 9, 4), MinHeight = 28, FontSize = JDTypography.Caption };
            AutomationProperties.SetAutomationId(b, $"SidebarCompMatte_{v}");
            b.Click += (_, _) => CompositionGuides.TryApplyConfig(CompositionGuides.CurrentConfig with { Matte = v }, state.CurrentVM());
            state.matteChips.Add((v, b));
            mattePanel.Children.Add(b);
        }
        state.styleLabel = new TextBlock().WithStyle("JDFieldLabelTextStyle");
        var swatchRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        // Five swatches. Each iteration copies the index, so every click handler sends its own
        // index. The inner circle shows the line color, and the outer ring starts transparent.
        for (var idx = 0; idx < 5; idx++)
        {
            var index = idx;
            var swatch = CompositionGuides.LineColorForIndex(index);
            var circle = new Border
            {
                Width = 14, Height = 14, CornerRadius = new CornerRadius(7),
                Background = new SolidColorBrush(swatch), BorderBrush = JDThemeBrushes.Stroke, BorderThickness = new Thickness(1)
            };
            var wrap = new Border
            {
                Padding = new Thickness(2), CornerRadius = new CornerRadius(11), BorderThickness = new Thickness(1.5),
                BorderBrush = new SolidColorBrush(Colors.Transparent), Child = circle
            };
            var btn = new Button { Content = wrap, Padding = new Thickness(2), MinWidth = 0, MinHeight = 0,
                Background = new SolidColorBrush(Colors.Transparent), BorderThickness = new Thickness(0) };
            AutomationProperties.SetAutomationId(btn, $"SidebarCompColor_{index}");
            btn.Click += (_, _) => CompositionGuides.TrySetLineColor(index, state.CurrentVM());
            // The third tuple item is the outer ring, not the inner circle. RebuildSectionState
            // gives that ring the accent brush for the selected index.
            state.colorSwatches.Add((index, btn, wrap));
            swatchRow.Children.Add(btn);
        }
        var opacityRow = new Grid();
        opacityRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        opacityRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        state.opacityLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center }.WithStyle("JDFieldLabelTextStyle");
        state.opacityValueText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center }.WithStyle("JDHelperTextStyle");
        Grid.SetColumn(state.opacityValueText, 1);
        opacityRow.Children.Add(state.opacityLabel);
        opacityRow.Children.Add(state.opacityValueText);
        // The 20–100 range matches the clamp in OnOpacityChanged. 90 is only the starting value
        // until the first rebuild writes the stored opacity.
        state.opacitySlider = new Slider { Minimum = 20, Maximum = 100, StepFrequency = 5, Value = 90 };
        AutomationProperties.SetAutomationId(state.opacitySlider, "SidebarCompOpacitySlider");
        state.opacitySlider.ValueChanged += state.OnOpacityChanged;
        state.guidesCard.Body.Children.Add(state.gridLabel);
        state.guidesCard.Body.Children.Add(gridPanel);
        state.guidesCard.Body.Children.Add(state.centerToggle);
        state.guidesCard.Body.Children.Add(state.safe90Toggle);
        state.guidesCard.Body.Children.Add(state.safe80Toggle);
        state.guidesCard.Body.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"));
        state.guidesCard.Body.Children.Add(state.matteLabel);
        state.guidesCard.Body.Children.Add(mattePanel);
        state.guidesCard.Body.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"));
        state.guidesCard.Body.Children.Add(state.styleLabel);
        state.guidesCard.Body.Children.Add(swatchRow);
        state.guidesCard.Body.Children.Add(opacityRow);
        state.guidesCard.Body.Children.Add(state.opacitySlider);
        JDSliderAssist.AttachPercent(state.opacitySlider, state.opacityValueText, () => 90, 1, 1, null, null, state.guidesCard);

        // ── Retro monitor ──
        state.retroCard = new JDFlatInfoCard("SidebarCompRetroCard", "\uE7F4", topLevel: false);
        state.scanlinesToggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.scanlinesToggle, "SidebarCompScanlinesToggle");
        state.scanlinesToggle.Toggled += state.OnScanlinesToggled;
        state.lcdToggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.lcdToggle, "SidebarCompLcdToggle");
        state.lcdToggle.Toggled += state.OnLcdToggled;
        state.retroCard.Body.Children.Add(state.scanlinesToggle);
        state.retroCard.Body.Children.Add(state.lcdToggle);

        // ── Monitoring: scope / zebra / peaking ──
        state.monitorCard = new JDFlatInfoCard("SidebarCompMonitorCard", "\uE9D9", topLevel: false);
        state.scopeLabel = new TextBlock().WithStyle("JDFieldLabelTextStyle");
        var scopePanel = new WrapPanel { HorizontalSpacing = 4, VerticalSpacing = 4 };
        // Scope chips are added in the order 0, 2, 3, 1, 4. With the rebuild's name array, the
        // panel shows off, waveform, parade, histogram, vector.
        foreach (var s in new[] { 0, 2, 3, 1, 4 })
        {
            var b = new Button { Padding = new Thickness(9, 4, 9, 4), MinHeight = 28, FontSize = JDTypography.Caption };
            AutomationProperties.SetAutomationId(b, $"SidebarCompScope_{s}");
            b.Click += (_, _) => CompositionGuides.TrySetMonitorScope(s, state.CurrentVM());
            state.scopeChips.Add((s, b));
            scopePanel.Children.Add(b);
        }
        state.zebraToggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.zebraToggle, "SidebarCompZebraToggle");
        state.zebraToggle.Toggled += state.OnZebraToggled;
        state.thresholdLabel = new TextBlock().WithStyle("JDFieldLabelTextStyle");
        state.thresholdPanel = new WrapPanel { HorizontalSpacing = 4, VerticalSpacing = 4 };
        // Thresholds are levels out of 255 with percent labels: 179/255 ≈ 70%, 204/255 = 80%,
        // 230/255 ≈ 90%, 242/255 ≈ 95%. The label text also forms the automation id, for example
        // "SidebarCompThreshold_90%".
        foreach (var (value, text) in new[] { (179, "70%"), (204, "80%"), (230, "90%"), (242, "95%") })
        {
            var threshold = value;
            var b = new Button { Content = text, Padding = new Thickness(9, 4, 9, 4), MinHeight = 28, FontSize = JDTypography.Caption };
            AutomationProperties.SetAutomationId(b, "SidebarCompThreshold_" + text);
            b.Click += (_, _) => CompositionGuides.TrySetZebraThreshold(threshold, state.CurrentVM());
            state.thresholdChips.Add((threshold, b));
            state.thresholdPanel.Children.Add(b);
        }
        state.peakingToggle = new ToggleSwitch { MinWidth = 0 };
        AutomationProperties.SetAutomationId(state.peakingToggle, "SidebarCompPeakingToggle");
        state.peakingToggle.Toggled += state.OnPeakingToggled;
        state.monitorCard.Body.Children.Add(state.scopeLabel);
        state.monitorCard.Body.Children.Add(scopePanel);
        state.monitorCard.Body.Children.Add(state.zebraToggle);
        state.monitorCard.Body.Children.Add(state.thresholdLabel);
        state.monitorCard.Body.Children.Add(state.thresholdPanel);
        state.monitorCard.Body.Children.Add(state.peakingToggle);

        // ── Presets ──
        state.presetCard = new JDFlatInfoCard("SidebarCompPresetsCard", "\uE8F1", topLevel: false);
        var actionRow = new Grid { ColumnSpacing = 6 };
        actionRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        actionRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        state.exportBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(state.exportBtn, "SidebarCompExportCode");
        state.exportBtn.Click += state.OnPresetExport;
        state.importBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(state.importBtn, "SidebarCompImportCode");
        state.importBtn.Click += state.OnPresetImport;
        Grid.SetColumn(state.importBtn, 1);
        actionRow.Children.Add(state.exportBtn);
        actionRow.Children.Add(state.importBtn);
        state.resetBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(state.resetBtn, "SidebarCompReset");
        state.resetBtn.Click += state.OnPresetReset;
        state.presetCard.Body.Children.Add(actionRow);
        state.presetCard.Body.Children.Add(state.resetBtn);

        // Section order: pro banner, guides, retro monitor, monitoring, presets.
        state.section.Body.Children.Add(state.proBanner);
        state.section.Body.Children.Add(state.guidesCard);
        state.section.Body.Children.Add(state.retroCard);
        state.section.Body.Children.Add(state.monitorCard);
        state.section.Body.Children.Add(state.presetCard);

        // A guide state change raised outside this section queues a rebuild, and the per-second
        // refresh also rebuilds, so the controls follow the stored values either way.
        CompositionGuides.StateChanged += state.OnStateChanged;
        s_refreshers.Add(state.RebuildSectionState);
    }

    /// <summary>
    /// Holds the composition controls and their handlers. syncing guards against feedback: while
    /// RebuildSectionState or a revert writes IsOn or Value, the Toggled and ValueChanged handlers
    /// return at once instead of applying the value again.
    /// </summary>
    private sealed class CompositionSectionState
    {
        public V21PictureSidebarPanel? picture;
        public bool syncing;
        public ToggleSwitch? centerToggle, safe90Toggle, safe80Toggle;
        public TextBlock? opacityValueText;
        public Slider? opacitySlider;
        public ToggleSwitch? scanlinesToggle, lcdToggle, zebraToggle, peakingToggle;
        public Border? proBanner;
        public TextBlock? proText;
        public Button? proUnlockBtn;
        public JDSidebarSection? section;
        public JDFlatInfoCard? guidesCard;
        public TextBlock? gridLabel;
        public List<(int v, Button b)> gridChips = new();
        public TextBlock? matteLabel;
        public List<(int v, Button b)> matteChips = new();
        public TextBlock? styleLabel;
        public List<(int idx, Button btn, Border circle)> colorSwatches = new();
        public TextBlock? opacityLabel;
        public JDFlatInfoCard? retroCard;
        public JDFlatInfoCard? monitorCard;
        public TextBlock? scopeLabel;
        public List<(int s, Button b)> scopeChips = new();
        public TextBlock? thresholdLabel;
        public WrapPanel? thresholdPanel;
        public List<(int, Button)> thresholdChips = new();
        public JDFlatInfoCard? presetCard;
        public Button? exportBtn, importBtn, resetBtn;

        /// <summary>
        /// Null when the panel's DataContext is not a MainViewModel. The handlers pass the result
        /// to CompositionGuides either way.
        /// </summary>
        public MainViewModel? CurrentVM() => picture?.DataContext as MainViewModel;

        /// <summary>
        /// Asks the view model to require the Composition feature, using the locked-message key.
        /// Nothing happens without a view model.
        /// </summary>
        public void OnProUnlockClick(object a, RoutedEventArgs _)
            => CurrentVM()?.RequireMembershipFeature(WindowsMembershipFeature.Composition, "pro/composition_locked");

        /// <summary>
        /// Applies a copy of the current config with the new Center value. If the apply is refused,
        /// the toggle goes back to the value read before the attempt, with syncing on so the revert
        /// does not re-enter this handler.
        /// </summary>
        public void OnCenterToggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            var c = CompositionGuides.CurrentConfig;
            if (!CompositionGuides.TryApplyConfig(c with { Center = centerToggle!.IsOn }, CurrentVM()))
            {
                syncing = true;
                centerToggle!.IsOn = c.Center;
                syncing = false;
            }
        }

        public void OnSafe90Toggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            var c = CompositionGuides.CurrentConfig;
            // Safe is a bit mask, and bit 1 is the 90% frame. With Safe = 3, turning this off
            // gives 3 & ~1 = 2. With Safe = 2, turning it on gives 3. A refused apply restores the
            // toggle from the old mask.
            var s = safe90Toggle!.IsOn ? c.Safe | 1 : c.Safe & ~1;
            if (!CompositionGuides.TryApplyConfig(c with { Safe = s }, CurrentVM()))
            {
                syncing = true;
                safe90Toggle!.IsOn = (c.Safe & 1) != 0;
                syncing = false;
            }
        }

        public void OnSafe80Toggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            var c = CompositionGuides.CurrentConfig;
            // Bit 2 is the 80% frame. With Safe = 1, turning this on gives 1 | 2 = 3, and turning
            // it off from 3 gives 1.
            var s = safe80Toggle!.IsOn ? c.Safe | 2 : c.Safe & ~2;
            if (!CompositionGuides.TryApplyConfig(c with { Safe = s }, CurrentVM()))
            {
                syncing = true;
                safe80Toggle!.IsOn = (c.Safe & 2) != 0;
                syncing = false;
            }
        }

        public void OnOpacityChanged(object a, RangeBaseValueChangedEventArgs e)
        {
            if (syncing) return;
            // Clamps the value to 20–100 and sends it as a fraction. For example, slider 85 shows
            // "85%" and sends 0.85. If the change is refused, the slider returns to the stored
            // opacity rounded to a whole percent.
            var pct = Math.Clamp(e.NewValue, 20, 100);
            opacityValueText!.Text = $"{Math.Round(pct)}%";
            if (!CompositionGuides.TrySetLineOpacity(pct / 100.0, CurrentVM()))
            {
                syncing = true;
                opacitySlider!.Value = Math.Round(CompositionGuides.LineOpacity * 100);
                syncing = false;
            }
        }

        public void OnScanlinesToggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            // On refusal the toggle reverts to CompositionGuides' current scanline state.
            if (!CompositionGuides.TrySetScanlines(scanlinesToggle!.IsOn, CurrentVM()))
            {
                syncing = true;
                scanlinesToggle!.IsOn = CompositionGuides.ScanlinesEnabled;
                syncing = false;
            }
        }

        public void OnLcdToggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            // On refusal the toggle reverts to CompositionGuides' current LCD grid state.
            if (!CompositionGuides.TrySetLcdGrid(lcdToggle!.IsOn, CurrentVM()))
            {
                syncing = true;
                lcdToggle!.IsOn = CompositionGuides.LcdGridEnabled;
                syncing = false;
            }
        }

        public void OnZebraToggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            // On refusal the toggle reverts to the stored zebra setting. RebuildSectionState reads
            // the same key with the same false default.
            if (!CompositionGuides.TrySetZebra(zebraToggle!.IsOn, CurrentVM()))
            {
                syncing = true;
                zebraToggle!.IsOn = AppSettings.Instance.Get("monitor.analysis.zebra.v1", false);
                syncing = false;
            }
        }

        public void OnPeakingToggled(object a, RoutedEventArgs _)
        {
            if (syncing) return;
            // The peaking revert follows the same pattern as zebra, using its own setting key.
            if (!CompositionGuides.TrySetFocusPeaking(peakingToggle!.IsOn, CurrentVM()))
            {
                syncing = true;
                peakingToggle!.IsOn = AppSettings.Instance.Get("monitor.analysis.peaking.v1", false);
                syncing = false;
            }
        }

        /// <summary>
        /// Export passes false and import passes true, each with the panel's XamlRoot. These
        /// handlers rely on picture being set, which BuildCompositionSection does first.
        /// </summary>
        public async void OnPresetExport(object a, RoutedEventArgs _)
            => await CompositionGuides.OpenTransferAsync(false, picture!.XamlRoot, CurrentVM());

        public async void OnPresetImport(object a, RoutedEventArgs _)
            => await CompositionGuides.OpenTransferAsync(true, picture!.XamlRoot, CurrentVM());

        /// <summary>
        /// Reset runs through CompositionGuides. The controls catch up through StateChanged or the
        /// next tick.
        /// </summary>
        public void OnPresetReset(object a, RoutedEventArgs _) => CompositionGuides.ResetAll(CurrentVM());

        // Sidebar rebuild on first build and on locale/state change.
        public void RebuildSectionState()
        {
            // syncing covers the whole rebuild and is cleared in finally, so an exception partway
            // through does not leave every handler muted.
            syncing = true;
            try
            {
                var vm = CurrentVM();
                // A null view model counts as locked for both features.
                var pro = vm?.CanUseMembershipFeature(WindowsMembershipFeature.Composition) == true;
                var monitorPro = vm?.CanUseMembershipFeature(WindowsMembershipFeature.ExposureMonitor) == true;
                // The banner is hidden only when both Composition and ExposureMonitor can be used.
                proBanner!.Visibility = (pro && monitorPro) ? Visibility.Collapsed : Visibility.Visible;
                proText!.Text = L10n.L("pro/composition_locked");
                proUnlockBtn!.Content = L10n.L("account/buy/pro");
                var config = CompositionGuides.CurrentConfig;
                var scanlines = CompositionGuides.ScanlinesEnabled;
                var lcd = CompositionGuides.LcdGridEnabled;
                var swatchIndex = CompositionGuides.LineColorIndex;
                var opacityPct = Math.Round(CompositionGuides.LineOpacity * 100);
                // Scope is clamped to 0–4 and the threshold to 0–255 so the name-array index and
                // chip comparison stay in range. A stored scope of 7 reads as 4.
                var mx = Math.Clamp(AppSettings.Instance.Get("monitor.analysis.scope.v1", 0), 0, 4);
                var zebraOn = AppSettings.Instance.Get("monitor.analysis.zebra.v1", false);
                var peakingOn = AppSettings.Instance.Get("monitor.analysis.peaking.v1", false);
                var thr = Math.Clamp(AppSettings.Instance.Get("monitor.analysis.threshold.v1", 230), 0, 255);

                // Closed card: title + state badge + one-line summary (no value stacks).
                section!.Title = L10n.L("guides/title");
                // A null badge text is passed when composition is usable.
                section.SetBadge(pro ? null : "PRO", JDThemeBrushes.AccentSubtle, JDThemeBrushes.Accent);
                // Collects each active setting for the one-line summary. For example, Grid 1,
                // Center on and zebra on give the localized thirds, center and zebra texts joined
                // by " · ".
                var on = new List<string>();
                if (config.Grid != 0) on.Add(L10n.L(new[] { "guides/off", "guides/thirds", "guides/golden", "guides/diagonal" }[config.Grid]));
                // Index 0 is never read here because Matte 0 is skipped by the condition.
                if (config.Matte != 0) on.Add(new[] { "", "1:1", "4:5", "9:16", "2.39:1" }[config.Matte]);
                if (config.Center) on.Add(L10n.L("guides/center"));
                if (config.Safe != 0) on.Add("Safe");
                if (scanlines || lcd) on.Add(L10n.L("sidebar/ia/comp/retro_short"));
                if (mx != 0) on.Add(L10n.L(new[] { "analysis/off", "analysis/histogram", "analysis/waveform", "analysis/parade", "analysis/vector" }[mx]));
                if (zebraOn) on.Add(L10n.L("analysis/zebra"));
                if (peakingOn) on.Add(L10n.L("analysis/peaking"));
                // Without the composition feature, the lock text plus any sign-up gift suffix
                // replaces the list. With nothing active, the summary reads off.
                section.SetSummary(!pro
                    ? L10n.L("win/pro/composition_needs_pro") + (vm?.SignUpGiftSuffix ?? string.Empty)
                    : on.Count == 0 ? L10n.L("sidebar/ia/off") : string.Join(" · ", on), false);

                // Guides card.
                guidesCard!.Title = L10n.L("guides/tab_composition");
                gridLabel!.Text = L10n.L("guides/grid");
                var gridLabels = new[] { L10n.L("guides/off"), L10n.L("guides/thirds"), L10n.L("guides/golden"), L10n.L("guides/diagonal") };
                foreach (var (v, b) in gridChips)
                {
                    b.Content = gridLabels[v];
                    // The selected chip is the one whose value equals the stored grid.
                    SidebarIaLayout.SelectChip(b, config.Grid == v);
                }
                centerToggle!.Header = L10n.L("guides/center");
                centerToggle.IsOn = config.Center;
                safe90Toggle!.Header = L10n.L("guides/safe90");
                safe90Toggle.IsOn = (config.Safe & 1) != 0;
                safe80Toggle!.Header = L10n.L("guides/safe80");
                safe80Toggle.IsOn = (config.Safe & 2) != 0;
                matteLabel!.Text = L10n.L("guides/matte");
                var matteLabels = new Dictionary<int, string>
                {
                    [0] = L10n.L("guides/off"), [3] = L10n.L("sidebar/ia/comp/matte_9_16"), [2] = "4:5", [4] = "2.39:1", [1] = "1:1",
                };
                foreach (var (v, b) in matteChips)
                {
                    b.Content = matteLabels[v];
                    SidebarIaLayout.SelectChip(b, config.Matte == v);
                }
                styleLabel!.Text = L10n.L("sidebar/ia/comp/line_color");
                foreach (var (idx, _, circle) in colorSwatches)
                    circle.BorderBrush = idx == swatchIndex
                        ? JDThemeBrushes.Accent : new SolidColorBrush(Colors.Transparent);
                opacityLabel!.Text = L10n.L("sidebar/ia/comp/line_opacity");
                // The slider is written only when it is more than 0.5 away from the stored
                // percent, so a rebuild that agrees with the slider leaves it untouched.
                if (Math.Abs(opacitySlider!.Value - opacityPct) > 0.5) opacitySlider.Value = opacityPct;
                opacityValueText!.Text = $"{opacityPct}%";

                // Retro card.
                retroCard!.Title = L10n.L("sidebar/ia/comp/retro_title");
                scanlinesToggle!.Header = L10n.L("monitor/scanlines");
                scanlinesToggle.IsOn = scanlines;
                lcdToggle!.Header = L10n.L("monitor/lcd");
                lcdToggle.IsOn = lcd;

                // Scope card.
                monitorCard!.Title = L10n.L("analysis/title");
                // Both states show PRO. The lock is appended when the exposure monitor feature is
                // not usable.
                monitorCard.SetBadge(monitorPro ? "PRO" : "PRO · 🔒",
                    JDThemeBrushes.AccentSubtle, JDThemeBrushes.Accent);
                scopeLabel!.Text = L10n.L("sidebar/ia/comp/scope_label");
                var names = new[] { L10n.L("analysis/off"), L10n.L("analysis/histogram"), L10n.L("analysis/waveform"), L10n.L("analysis/parade"), L10n.L("analysis/vector") };
                foreach (var (s, b) in scopeChips)
                {
                    b.Content = names[s];
                    SidebarIaLayout.SelectChip(b, mx == s);
                }
                zebraToggle!.Header = L10n.L("analysis/zebra");
                zebraToggle.IsOn = zebraOn;
                thresholdLabel!.Text = L10n.L("analysis/threshold");
                // The threshold label and chips are shown only while zebra is on.
                thresholdLabel.Visibility = zebraOn ? Visibility.Visible : Visibility.Collapsed;
                thresholdPanel!.Visibility = zebraOn ? Visibility.Visible : Visibility.Collapsed;
                foreach (var (value, b) in thresholdChips)
                    SidebarIaLayout.SelectChip(b, Math.Abs(thr - value) <= 4);
                peakingToggle!.Header = L10n.L("analysis/peaking");
                peakingToggle.IsOn = peakingOn;

                // Presets card.
                presetCard!.Title = L10n.L("guides/tab_setup");
                exportBtn!.Content = L10n.L("guides/export");
                importBtn!.Content = L10n.L("guides/import");
                resetBtn!.Content = L10n.L("guides/reset");
            }
            finally { syncing = false; }
        }

        /// <summary>
        /// Queued onto the panel's dispatcher queue rather than run inside the event, so the
        /// rebuild runs on the queue that owns these controls.
        /// </summary>
        public void OnStateChanged()
            => picture!.DispatcherQueue.TryEnqueue(RebuildSectionState);
    }

    /// <summary>
    /// Builds the signal, shortcut, software and account entries and splices them into the settings
    /// panel's IaRoot after the status overview card. One refresher keeps their texts current.
    /// Commands here read settings.DataContext, not the picture panel's.
    /// </summary>
    private static void BuildDeviceTab(Controls.V21PictureSidebarPanel picture, SidebarPanel settings,
        VideoEnhancementControls vec)
    {
        var device = settings.IaRoot;
        // The device tab is not a compact column, so the desktop reading gap applies.
        device.Spacing = 8;

        // Signal — signal source / format · troubleshooting
        var signal = new JDSidebarSection("device.signal", "\uE9D9", "SidebarSectionSignal");
        var hardwareStatusCard = new JDFlatInfoCard("SidebarSignalHardwareCard", "\uE714", topLevel: false);
        var hardwareReadoutText = new TextBlock { TextWrapping = TextWrapping.Wrap }.WithStyle("JDHelperTextStyle");
        var jumpToFormatBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(jumpToFormatBtn, "SidebarJumpToCaptureFormat");
        // Switches to tab 0 and reveals the capture source card, where the format picker was
        // placed by BuildPictureTab.
        jumpToFormatBtn.Click += (_, _) =>
        {
            V21HubCoordinator.SelectTab(0, true);
            picture.CaptureSourceCard.Reveal();
        };
        hardwareStatusCard.Body.Children.Add(hardwareReadoutText);
        // The 4K / UVC controls are folded into the hardware status card.
        hardwareStatusCard.Adopt(settings.FourKElement);
        hardwareStatusCard.Body.Children.Add(jumpToFormatBtn);
        var diagActionsCard = new JDFlatInfoCard("SidebarDiagnosticsToolsCard", "\uE9F9", topLevel: false);
        // A 2×2 grid of equal columns. Troubleshoot and export diagnostics fill the top row, and
        // copy diagnostics and open logs fill the bottom row.
        var diagGrid = new Grid { ColumnSpacing = 6, RowSpacing = 6 };
        diagGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        diagGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        diagGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        diagGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var troubleshootBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(troubleshootBtn, "SidebarTroubleshootButton");
        troubleshootBtn.Click += (_, _) => (settings.DataContext as MainViewModel)?.ShowTroubleshootCommand.Execute(null);
        var exportDiagBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(exportDiagBtn, "SidebarExportDiagnostics");
        exportDiagBtn.Click += async (_, _) => await settings.ShowFeedbackAsync();
        var copyDiagBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(copyDiagBtn, "SidebarCopyDiagnostics");
        copyDiagBtn.Click += (_, _) => settings.CopyDiagnostics();
        var openLogsBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(openLogsBtn, "SidebarOpenLogs");
        openLogsBtn.Click += (_, _) => settings.OpenLogDirectory();
        Grid.SetRow(troubleshootBtn, 0); Grid.SetColumn(troubleshootBtn, 0);
        Grid.SetRow(exportDiagBtn, 0); Grid.SetColumn(exportDiagBtn, 1);
        Grid.SetRow(copyDiagBtn, 1); Grid.SetColumn(copyDiagBtn, 0);
        Grid.SetRow(openLogsBtn, 1); Grid.SetColumn(openLogsBtn, 1);
        diagGrid.Children.Add(troubleshootBtn); diagGrid.Children.Add(exportDiagBtn);
        diagGrid.Children.Add(copyDiagBtn); diagGrid.Children.Add(openLogsBtn);
        diagActionsCard.Body.Children.Add(diagGrid);
        signal.Body.Children.Add(hardwareStatusCard);
        signal.Body.Children.Add(diagActionsCard);
        SidebarReparent.Detach(settings.MonitoringToolsElement);
        // Other code can reveal this section through the settings panel's RevealDiagnosticsSection
        // callback.
        settings.RevealDiagnosticsSection = () => signal.Reveal();
        // Shortcut sheet is a tool, not a setting — directly under the signal section.
        SidebarReparent.Detach(settings.ShortcutsRowElement);
        // The tile is built here but inserted into the device column later, between signal and
        // software.
        var shortcutsTile = new JDActionTileRow("\uE765", "SidebarShortcutsCard", true);
        shortcutsTile.Click += (_, _) => (settings.DataContext as MainViewModel)?.ShowShortcutsHelpCommand.Execute(null);

        // Software — app version / preferences / data / help
        var software = new JDSidebarSection("device.software", "\uE950", "SidebarSectionSoftware");
        var updateCard = new JDFlatInfoCard("SidebarUpdateCard", "\uE895", topLevel: false);
        // There are two update dots: this one sits beside the check button, and the section's dot
        // sits on its trailing edge. The refresher drives both from HasUpdate.
        var updateInlineDot = new Ellipse { Width = 8, Height = 8, Fill = JDThemeBrushes.Record, VerticalAlignment = VerticalAlignment.Center };
        var checkUpdateBtn = new Button { Padding = new Thickness(10, 3, 10, 3), MinHeight = 0 }.WithStyle("JDSecondaryButtonStyle");
        AutomationProperties.SetAutomationId(checkUpdateBtn, "SidebarCheckUpdateButton");
        // Checking for updates opens the about view through ShowAboutCommand.
        checkUpdateBtn.Click += (_, _) => (settings.DataContext as MainViewModel)?.ShowAboutCommand.Execute(null);
        var updateAction = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        updateAction.Children.Add(updateInlineDot);
        updateAction.Children.Add(checkUpdateBtn);
        updateCard.SetTrailing(updateAction);
        updateCard.Adopt(settings.UpdateHelpElement);
        var prefs = new JDModuleCard("device.card.preferences", "\uE771", "SidebarPreferencesCard")
            .Adopt(settings.PreferencesElement);
        var storage = new JDModuleCard("device.card.storage", "\uE8B7", "SidebarStorageCard")
            .Adopt(settings.StorageElement);
        // Game stats and manufacturer settings share one hardware card.
        var hardwareCard = new JDFlatInfoCard("SidebarHardwareCard", "\uE7F8", topLevel: false)
            .Adopt(settings.GameStatsElement)
            .Adopt(settings.ManufacturerElement);
        var legalCard = new JDFlatInfoCard("SidebarLegalCard", "\uE72E", topLevel: false)
            .Adopt(settings.LegalLinksElement);
        software.Body.Children.Add(updateCard);
        software.Body.Children.Add(prefs);
        software.Body.Children.Add(storage);
        software.Body.Children.Add(hardwareCard);
        software.Body.Children.Add(legalCard);
        var updateDot = new Ellipse { Width = 8, Height = 8, Fill = JDThemeBrushes.Record, VerticalAlignment = VerticalAlignment.Center };
        software.SetTrailing(updateDot);
        // Revealing the software section also expands the preferences card.
        settings.RevealSoftwareSection = () => { software.Reveal(); prefs.SetExpanded(true, true); };

        // Account — license / device binding / membership
        var account = new JDSidebarSection("device.account", "\uE77B", "SidebarSectionAccount");
        var accountCard = new JDFlatInfoCard("SidebarAccountCard", "\uE77B", topLevel: false);
        var accountDetail = new TextBlock { TextWrapping = TextWrapping.Wrap }.WithStyle("JDHelperTextStyle");
        var giftText = new TextBlock { TextWrapping = TextWrapping.Wrap }.WithStyle("JDHelperTextStyle");
        var giftActions = new Grid { ColumnSpacing = 6 };
        giftActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        giftActions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var openAccount = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
        // Both account buttons navigate to the account destination. Only their texts and styles
        // differ.
        openAccount.Click += (_, _) => App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Account);
        AutomationProperties.SetAutomationId(openAccount, "SidebarOpenAccountCenter");
        var claim = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDPrimaryButtonStyle");
        claim.Click += (_, _) => App.MainWindow?.RequestDesktopNavigation(DesktopNavigationDestination.Account);
        AutomationProperties.SetAutomationId(claim, "SidebarHardwareGiftClaim");
        Grid.SetColumn(claim, 1);
        giftActions.Children.Add(openAccount);
        giftActions.Children.Add(claim);
        accountCard.Body.Children.Add(accountDetail);
        accountCard.Body.Children.Add(giftText);
        accountCard.Body.Children.Add(giftActions);
        account.Body.Children.Add(accountCard);

        // Capture settings are detached only when the settings panel exposes that element.
        if (settings.CaptureSettingsElement is { } captureSettings)
            SidebarReparent.Detach(captureSettings);
        SidebarReparent.Detach(settings.DeviceSystemElement);
        // Splice just after the status card: signal, shortcut tile, software, account.
        var insertAt = device.Children.Count;
        // Finds the first Border named StatusOverviewCard. Without one, insertAt stays at Count
        // and the entries are appended. Inserting account, software, tile and signal at the same
        // index pushes each earlier insert down, giving the order signal, tile, software, account.
        for (var i = 0; i < device.Children.Count; i++)
            if (device.Children[i] is Border { Name: "StatusOverviewCard" }) { insertAt = i + 1; break; }
        device.Children.Insert(insertAt, account);
        device.Children.Insert(insertAt, software);
        device.Children.Insert(insertAt, shortcutsTile);
        device.Children.Insert(insertAt, signal);

        // Sections are recorded only after they are in the device column.
        s_deviceSections.AddRange(new[] { signal, software, account });
        foreach (var card in new[] { prefs, storage })
            s_cards[card.Key] = card;

        s_refreshers.Add(() =>
        {
            var vm = settings.DataContext as MainViewModel;
            // The signal section is hidden in director mode. A missing view model leaves it
            // visible.
            signal.Visibility = vm?.IsDirectorMode != true ? Visibility.Visible : Visibility.Collapsed;
            signal.Title = L10n.L("sidebar/ia/menu/signal");
            var signalStatusText = vm?.CaptureSignalStatusText;
            if (vm != null && vm.IsCapturing && vm.ActualFrameWidth > 0)
            {
                // The fps suffix appears only above 0.5 and uses invariant digits. For example,
                // 59.94 becomes "@60", and 0.3 adds nothing.
                var fpsNow = vm.CaptureService.CurrentFps;
                var extent = SourceOutputSummary.Extent(vm.ActualFrameWidth, vm.ActualFrameHeight)
                    + (fpsNow > 0.5 ? "@" + Math.Round(fpsNow).ToString(CultureInfo.InvariantCulture) : string.Empty);
                // The frame-content warning flag is passed with the summary only while capturing.
                // The idle branch always passes false.
                signal.SetSummary(string.IsNullOrWhiteSpace(signalStatusText) ? extent : signalStatusText + " · " + extent,
                    vm.IsFrameContentWarningVisible);
            }
            else
                signal.SetSummary(string.IsNullOrWhiteSpace(signalStatusText)
                    ? L10n.L("win/sidebar/summary/signal_none") : signalStatusText, false);
            hardwareStatusCard.Title = L10n.L("win/sidebar/card/capture_format");
            // Resolution, fps option and pixel format are joined with " · ", skipping blank parts.
            // Without a selected format, the no-signal text is used.
            var captureFormat = vm?.SelectedFormat is { } selectedFormat
                ? string.Join(" · ", new[] { selectedFormat.DisplayResolution, vm.SelectedFpsOption, vm.SelectedPixelFormat }.Where(x => !string.IsNullOrWhiteSpace(x)))
                : L10n.L("win/sidebar/summary/signal_none");
            hardwareStatusCard.Subtitle = captureFormat;
            // "-" stands in for the source name when no video device is selected.
            var source = vm?.SelectedVideoDevice?.Name ?? "-";
            hardwareReadoutText.Text = $"{source} · {captureFormat}";
            jumpToFormatBtn.Content = L10n.L("sidebar/ia/action/adjust_capture_format");
            diagActionsCard.Title = L10n.L("sidebar/ia/card/export_diagnostics");
            diagActionsCard.Subtitle = L10n.L("sidebar/ia/summary/export_diagnostics");
            troubleshootBtn.Content = L10n.L("sidebar/ia/action/troubleshoot");
            exportDiagBtn.Content = L10n.L("sidebar/ia/action/export_diag");
            copyDiagBtn.Content = L10n.L("win/sidebar/card/copy_diag");
            openLogsBtn.Content = L10n.L("win/sidebar/card/open_logs");
            shortcutsTile.Title = L10n.L("sidebar/ia/menu/shortcuts");
            shortcutsTile.Subtitle = L10n.L("sidebar/ia/action/view_all_shortcuts") + " · "
                + L10n.L("win/sidebar/summary/shortcuts");

            software.Title = L10n.L("sidebar/ia/menu/software");
            var hasUpdate = settings.HasUpdate;
            // HasUpdate picks the summary text and is also passed as the flag. The version number
            // fills the text in both cases.
            software.SetSummary(L10n.L(hasUpdate ? "win/sidebar/summary/software_update" : "win/sidebar/summary/software", AppVersion.Current), hasUpdate);
            updateDot.Visibility = hasUpdate ? Visibility.Visible : Visibility.Collapsed;
            updateInlineDot.Visibility = hasUpdate ? Visibility.Visible : Visibility.Collapsed;
            updateCard.Title = L10n.L("sidebar/ia/card/version");
            updateCard.Subtitle = $"v{AppVersion.Current}";
            updateCard.SetBadge(hasUpdate ? L10n.L("update/new_badge") : null,
                JDThemeBrushes.DangerSubtle, JDThemeBrushes.Danger);
            checkUpdateBtn.Content = L10n.L("sidebar/ia/action/check_update");
            prefs.Title = L10n.L("sidebar/ia/card/preferences");
            storage.Title = L10n.L("win/sidebar/card/storage");
            hardwareCard.Title = L10n.L("sidebar/ia/card/hardware");
            legalCard.Title = L10n.L("win/sidebar/card/legal");

            account.Title = L10n.L("sidebar/ia/menu/account");
            // Missing view model values become empty strings, so the summary and badge logic below
            // never sees null.
            var (accentState, accountDetailText) = (vm?.BrandBadgeText ?? string.Empty, vm?.MembershipStatusDetail ?? string.Empty);
            // Blank parts are dropped and equal parts collapse. A badge "PRO" with detail "PRO"
            // gives "PRO" once, and both blank gives an empty summary.
            account.SetSummary(string.Join(" · ", new[] { accentState, accountDetailText }.Where(text => !string.IsNullOrWhiteSpace(text)).Distinct(StringComparer.Ordinal)), false);
            accountCard.Title = L10n.L("sidebar/ia/card/account");
            accountCard.SetBadge(string.IsNullOrWhiteSpace(accentState) ? null : accentState,
                JDThemeBrushes.AccentSubtle, JDThemeBrushes.Accent);
            accountDetail.Text = accountDetailText;
            // The detail line is hidden when blank or identical to the badge, so the same text
            // does not show twice on the card.
            accountDetail.Visibility = string.IsNullOrWhiteSpace(accountDetailText) || string.Equals(accountDetailText, accentState, StringComparison.Ordinal)
                ? Visibility.Collapsed : Visibility.Visible;
            giftText.Text = L10n.L("hardware_gift/prompt/body");
            openAccount.Content = L10n.L("sidebar/ia/action/manage_account");
            claim.Content = L10n.L("hardware_gift/prompt/claim");
        });
    }

    /// <summary>
    /// Styles a chip as selected with the accent background, foreground, border and semibold
    /// weight, or as unselected with neutral surface, text and stroke.
    /// </summary>
    internal static void SelectChip(Button btn, bool selected)
    {
        btn.Background = selected ? Helpers.JDThemeBrushes.AccentSubtle : Helpers.JDThemeBrushes.SurfaceSubtle;
        btn.Foreground = selected ? Helpers.JDThemeBrushes.Accent : Helpers.JDThemeBrushes.TextPrimary;
        btn.BorderBrush = selected ? Helpers.JDThemeBrushes.Accent : Helpers.JDThemeBrushes.Stroke;
        // The border thickness is 1 in both states, so selecting a chip does not change its size.
        btn.BorderThickness = new Thickness(1);
        btn.FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal;
    }

    /// <summary>
    /// Maps the replay duration index to seconds for the save label: 0 gives 15, 2 gives 60, and
    /// any other index, such as 1 or 5, gives 30.
    /// </summary>
    private static int ReplaySeconds(MainViewModel vm) => vm.ReplayDurationIndex switch { 0 => 15, 2 => 60, _ => 30 };

    /// <summary>
    /// Detaches the element and returns the same instance, so it can be added to a new parent in
    /// one expression.
    /// </summary>
    private static T Take<T>(T element) where T : UIElement
    {
        SidebarReparent.Detach(element);
        return element;
    }
}
