/*
 * A code-built sidebar panel that lays out three collapsible JDSidebarSection accordions
 * (recording mode, highlight detection and inbox) and keeps their controls in step with a
 * MainViewModel found in DataContext. Button, toggle and checkbox handlers push changes into the
 * view model's commands and properties, and SyncFromViewModel pulls its state back into the
 * controls. A _syncing flag stops those writes from re-firing the handlers. Loaded attaches the
 * language, shadow-session, view-model and 250 ms pulse-timer subscriptions, and Unloaded detaches
 * them. A host can lift the recording content out with TakeRecordModeContent, which puts a compact
 * mode selector into the detection section in its place.
 */
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.Controls
{
    /// <summary>
    /// Full Recording highlight guide — now delegates to JDSidebarSection accordion.
    /// </summary>
    public sealed class V21HighlightGuideSidebarPanel : UserControl
    {
        /// <summary>
        /// Title for the mode card; it is kept collapsed, but RefreshLabels still fills its text.
        /// </summary>
        private readonly TextBlock _modeTitle;
        /// <summary>
        /// The two record-section mode buttons share SelectRecordingMode with the inline pair;
        /// their Content strings are also read back as the mode label in RecordModeState and the
        /// section summary.
        /// </summary>
        private readonly Button _modeFullRecBtn;
        private readonly Button _modeReplayBtn;
        private readonly TextBlock _modeSummary;
        /// <summary>
        /// Shown only in full-recording mode; holds the pulse card, the record/stop button and the
        /// mark button.
        /// </summary>
        private readonly StackPanel _fullRecConsole;
        private readonly Button _recActionBtn;
        private readonly TextBlock _pulseStatusText;
        private readonly TextBlock _audioPulseLabel;
        private readonly ProgressBar _audioPulseBar;
        private readonly TextBlock _motionPulseLabel;
        private readonly ProgressBar _motionPulseBar;
        /// <summary>
        /// Live-pulse card, visible only while the view model reports recording and not finalizing;
        /// RefreshLivePulse rewrites its text and bars on each timer tick.
        /// </summary>
        private Border _pulseBox;
        /// <summary>
        /// Shown only in silent-replay mode; holds the replay toggle, duration picker and save
        /// button.
        /// </summary>
        private readonly StackPanel _replayConsole;
        private readonly ToggleSwitch _replayToggle;
        /// <summary>
        /// Holds exactly three items after RefreshLabels, and their indices 0..2 are passed to the
        /// view model as the replay duration index.
        /// </summary>
        private readonly ComboBox _replayDurationBox;
        private readonly Button _saveReplayBtn;
        /// <summary>
        /// Badge whose background switches between success and warning tones depending on whether
        /// any inbox sessions exist.
        /// </summary>
        private readonly Border _sessionStatusBorder;
        private readonly TextBlock _sessionStatusText;
        private readonly TextBlock _presetLabel;
        private readonly Button _presetFewBtn;
        private readonly Button _presetBalancedBtn;
        private readonly Button _presetManyBtn;
        private readonly TextBlock _presetHintText;
        private readonly Button _openInboxBtn;
        private readonly Button _markHighlightBtn;
        private readonly TextBlock _rulesHeader;
        private readonly ToggleSwitch _autoHighlightToggle;
        private readonly TextBlock _autoHighlightHint;
        private readonly CheckBox _audioRuleCheck;
        private readonly CheckBox _visualRuleCheck;
        private readonly CheckBox _ocrRuleCheck;
        private readonly Button _openGuideWindowBtn;
        private readonly TextBlock _inboxTitle;
        /// <summary>
        /// The three accordion sections; RefreshSectionSummaries rewrites their titles and one-line
        /// summaries.
        /// </summary>
        private readonly JDSidebarSection _recordSection;
        private readonly JDSidebarSection _detectSection;
        private readonly JDSidebarSection _inboxSection;

        // ── Browser-record status note inside detection section ──────
        private readonly TextBlock _recordingInheritNote;

        // ── Inline mode selector (independent of record section) ──────
        private readonly TextBlock _hlModeTitle;
        /// <summary>
        /// The inline mode-selector controls are created in the constructor but only placed and
        /// wired by TakeRecordModeContent.
        /// </summary>
        private readonly TextBlock _hlModeNote;
        private readonly Button _hlModeFullBtn;
        private readonly Button _hlModeReplayBtn;

        /// <summary>
        /// Builds a new array on each call, in display order: record, detection, inbox.
        /// </summary>
        internal System.Collections.Generic.IReadOnlyList<JDSidebarSection> Sections => new[] { _recordSection, _detectSection, _inboxSection };

        /// <summary>
        /// Detaches the record section's content and returns it so the caller can host it
        /// elsewhere. In its place, a mode title, a two-button mode grid, a note, a link that calls
        /// openRecordMode and the source-inherit note go at the top of the detection section. Each
        /// call attaches click handlers and inserts the same element instances again, so call it
        /// once per panel.
        /// </summary>
        internal System.Collections.Generic.IReadOnlyList<UIElement> TakeRecordModeContent(Action openRecordMode)
        {
            // The children are copied to a list before Clear so the returned elements survive; in
            // the shown code this is the single modeStack built in the constructor.
            var siblings = _recordSection.Body.Children.ToList();
            // Clearing the body removes each element from its parent, which XAML requires before
            // the caller can add it to a different panel.
            _recordSection.Body.Children.Clear();

            // 1:1 sidebar IA keeps record-mode selection/status in the global Record section.
            _recordSection.Visibility = Visibility.Collapsed;
            // The record action button lives inside the returned content, so hiding it here hides
            // it wherever the caller places that content; SyncFromViewModel changes its text and
            // enabled state but never its visibility.
            _recActionBtn.Visibility = Visibility.Collapsed;
            var recordLink = new HyperlinkButton { Content = L10n.L("sidebar/ia/highlight/recording_link") }
                .WithStyle("JDLinkButtonStyle");
            AutomationProperties.SetAutomationId(recordLink, "V21HighlightRecordModeLink");
            recordLink.Click += (_, _) => openRecordMode();

            // Index 0 is full recording and 1 is silent replay, the same mapping as the
            // record-section buttons, so the membership check in SelectRecordingMode applies here
            // too.
            _hlModeFullBtn.Click += (_, _) => SelectRecordingMode(0);
            _hlModeReplayBtn.Click += (_, _) => SelectRecordingMode(1);
            AutomationProperties.SetAutomationId(_hlModeFullBtn, "V21HighlightModeFull");
            AutomationProperties.SetAutomationId(_hlModeReplayBtn, "V21HighlightModeReplay");
            // Two equal star columns give each mode button half the width, with the replay button
            // moved to column 1.
            var hlModeGrid = new Grid { ColumnSpacing = 6 };
            hlModeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hlModeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(_hlModeReplayBtn, 1);
            hlModeGrid.Children.Add(_hlModeFullBtn);
            hlModeGrid.Children.Add(_hlModeReplayBtn);

            // Wrap the labels so they fit the narrow sidebar width.
            _hlModeTitle.TextWrapping = TextWrapping.Wrap;
            _hlModeNote.TextWrapping  = TextWrapping.Wrap;

            // Insert mode UI at top of detection section body so it's always visible.
            _detectSection.Body.Children.Insert(0, _hlModeTitle);
            _detectSection.Body.Children.Insert(1, hlModeGrid);
            _detectSection.Body.Children.Insert(2, _hlModeNote);
            _detectSection.Body.Children.Insert(3, recordLink);

            // Add browser-inherit note to detection section body.
            _recordingInheritNote.TextWrapping = TextWrapping.Wrap;
            _recordingInheritNote.FontSize     = JDTypography.Caption;
            _recordingInheritNote.Foreground   = JDThemeBrushes.TextSecondary;
            // Index 4 follows the four elements just inserted, so the note sits between the link
            // and the auto-highlight toggle.
            _detectSection.Body.Children.Insert(4, _recordingInheritNote);
            // Fills the note and the inline selector right away instead of waiting for the next
            // refresh.
            UpdateRecordingInheritNote();

            // Both handlers post their work through the panel's DispatcherQueue, so the label
            // updates run on the panel's thread whichever thread raises the event.
            L10n.LanguageChanged += () => DispatcherQueue.TryEnqueue(() =>
            {
                recordLink.Content = L10n.L("sidebar/ia/highlight/recording_link");
                UpdateRecordingInheritNote();
            });
            RecordingSourceSync.ChoiceChanged += () => DispatcherQueue.TryEnqueue(UpdateRecordingInheritNote);

            return siblings;
        }

        /// <summary>
        /// Refreshes both the inline mode selector and the note about which recording source
        /// highlights use. With no MainViewModel, isReplay is false, so full mode is highlighted.
        /// Both mode buttons are disabled while a recording runs or is being finalized, so the mode
        /// cannot change mid-session.
        /// </summary>
        private void UpdateRecordingInheritNote()
        {
            var vm = DataContext as MainViewModel;
            var isReplay = vm?.RecordingMode == RecordingMode.SilentReplay;

            // Sync inline mode selector
            _hlModeTitle.Text = L10n.L("win/highlight/mode_title");
            _hlModeFullBtn.Content = L10n.L("win/highlight/mode_full");
            _hlModeReplayBtn.Content = L10n.L("win/highlight/mode_replay");
            _hlModeFullBtn.BorderBrush = isReplay ? JDThemeBrushes.Stroke : JDThemeBrushes.Accent;
            _hlModeReplayBtn.BorderBrush = isReplay ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
            // The comparisons with true and the ?? false turn a missing view model into "not
            // busy".
            var isBusy = vm?.IsRecording == true || (vm?.IsFinalizingRecording ?? false);
            _hlModeFullBtn.IsEnabled = !isBusy;
            _hlModeReplayBtn.IsEnabled = !isBusy;
            _hlModeNote.Text = L10n.L(isReplay ? "win/highlight/mode_replay_note" : "win/highlight/mode_full_note");

            // Browser-record inherit hint
            var source = RecordingSourcePolicy.Parse(AppSettings.Instance.Get<int>("recording.source.v1", 2));
            var sourceKey = source == RecordingSourceChoice.Original
                ? "enh_panel/win/source2/original"
                : "enh_panel/win/source2/enhanced";
            _recordingInheritNote.Text = L10n.L("win/highlight/inherits_format", L10n.L(sourceKey));
        }

        /// <summary>
        /// Lets a host that shows the detached content refresh it. Labels come first because
        /// SyncFromViewModel reads the mode buttons' Content for summaries and only selects a
        /// replay duration once the three items exist.
        /// </summary>
        internal void RefreshDetached(bool labels)
        {
            if (labels) RefreshLabels();
            SyncFromViewModel();
        }

        /// <summary>
        /// Returns the current mode and the visible label of the matching record-section button.
        /// The label is empty before RefreshLabels has set the buttons' Content, because the null
        /// Content falls through "as string" to string.Empty.
        /// </summary>
        internal (bool isReplay, string modeLabel) RecordModeState()
        {
            var vm = DataContext as MainViewModel;
            var isReplay = vm?.RecordingMode == RecordingMode.SilentReplay;
            // The label follows the button text, so it is already localized and matches what the
            // user sees.
            var label = (isReplay ? _modeReplayBtn.Content : _modeFullRecBtn.Content) as string ?? string.Empty;
            return (isReplay, label);
        }

        /// <summary>
        /// Rewrites section titles and summaries. The record summary reuses the active mode
        /// button's text, the detection summary shows on or off from IsHighlightDetectionEnabled
        /// (off when there is no view model), and the inbox summary formats the cached session and
        /// candidate counts, which are 0 and 0 until ReloadSessionsAsync finishes.
        /// </summary>
        private void RefreshSectionSummaries()
        {
            _recordSection.Title = L10n.L("sidebar/ia/menu/capture_mode");
            _detectSection.Title = L10n.L("sidebar/ia/menu/detection");
            _inboxSection.Title = L10n.L("sidebar/ia/menu/inbox");

            var vm = DataContext as MainViewModel;
            var isReplay = vm?.RecordingMode == RecordingMode.SilentReplay;
            _recordSection.SetSummary((isReplay ? _modeReplayBtn.Content : _modeFullRecBtn.Content) as string ?? string.Empty, warn: false);
            _detectSection.SetSummary(L10n.L(vm?.IsHighlightDetectionEnabled == true ? "sidebar/ia/on" : "sidebar/ia/off"), warn: false);
            _inboxSection.SetSummary(L10n.L("win/sidebar/summary/inbox", _sessionsCount, _candidatesCount), warn: false);
            // Ending here means every path that refreshes summaries (section expand, full sync,
            // badge update) also refreshes the inline selector and inherit note.
            UpdateRecordingInheritNote();
        }

        /// <summary>
        /// Kept as a field so OnUnloaded can remove the same delegate instance that OnLoaded added;
        /// it ignores the finished session and only reloads the inbox counts.
        /// </summary>
        private readonly Action<HighlightShadowSessionSummary> _onSessionFinished;
        /// <summary>
        /// The view model whose PropertyChanged is currently hooked; it is swapped in
        /// OnDataContextChanged and kept across unload so the next Loaded can re-hook it.
        /// </summary>
        private MainViewModel? _observedVm;
        /// <summary>
        /// Created on the first Loaded and reused on later loads.
        /// </summary>
        private DispatcherTimer? _pulseTimer;
        /// <summary>
        /// True while code writes control state; the Toggled, SelectionChanged and Click handlers
        /// check it and return, so programmatic updates do not echo back into the view model.
        /// </summary>
        private bool _syncing;
        /// <summary>
        /// Cached inbox totals from the last CountInboxAsync, used by both the badge and the inbox
        /// summary.
        /// </summary>
        private int _sessionsCount;
        private int _candidatesCount;

        /// <summary>
        /// Builds every control and section in code and wires the handlers. It does not read the
        /// view model; the first sync happens in OnLoaded, or in OnDataContextChanged if the panel
        /// is already loaded.
        /// </summary>
        public V21HighlightGuideSidebarPanel()
        {
            _modeTitle = new TextBlock { FontSize = JDTypography.Body, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
            _modeFullRecBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(8, 6, 8, 6), FontSize = JDTypography.Caption };
            _modeReplayBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(8, 6, 8, 6), FontSize = JDTypography.Caption };
            _modeSummary = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap };
            _fullRecConsole = new StackPanel { Spacing = 10 };
            _recActionBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(10, 7, 10, 7), FontSize = JDTypography.Caption };
            _pulseStatusText = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap };
            _audioPulseLabel = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle") };
            _audioPulseBar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 5 };
            _motionPulseLabel = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle") };
            _motionPulseBar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 5 };
            _replayConsole = new StackPanel { Spacing = 10, Visibility = Visibility.Collapsed };
            _replayToggle = new ToggleSwitch { MinWidth = 0 };
            _replayDurationBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            _saveReplayBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(10, 7, 10, 7), FontSize = JDTypography.Caption };
            _sessionStatusText = new TextBlock { FontSize = JDTypography.Caption, FontWeight = FontWeights.Medium, TextWrapping = TextWrapping.Wrap };
            _presetLabel = new TextBlock { FontSize = JDTypography.Caption, VerticalAlignment = VerticalAlignment.Center };
            _presetFewBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(6, 4, 6, 4), FontSize = JDTypography.Caption };
            _presetBalancedBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(6, 4, 6, 4), FontSize = JDTypography.Caption };
            _presetManyBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(6, 4, 6, 4), FontSize = JDTypography.Caption };
            _presetHintText = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap };
            _openInboxBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(10, 7, 10, 7) };
            _markHighlightBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, Padding = new Thickness(10, 5, 10, 5) };
            _rulesHeader = new TextBlock { FontSize = JDTypography.Caption, FontWeight = FontWeights.SemiBold };
            _autoHighlightToggle = new ToggleSwitch { MinWidth = 0 };
            _autoHighlightHint = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap };
            _audioRuleCheck = new CheckBox();
            _visualRuleCheck = new CheckBox();
            _ocrRuleCheck = new CheckBox();
            _openGuideWindowBtn = new Button { Padding = new Thickness(8, 3, 8, 3), FontSize = JDTypography.Caption, VerticalAlignment = VerticalAlignment.Center };
            _inboxTitle = new TextBlock { FontSize = JDTypography.Body, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };

            _recordSection = new JDSidebarSection("highlight.record", "\uE7C8", "V21HighlightRecordSection") { Title = L10n.L("sidebar/ia/menu/capture_mode") };
            _detectSection = new JDSidebarSection("highlight.detect", "\uE734", "V21HighlightDetectSection") { Title = L10n.L("sidebar/ia/menu/detection") };
            _inboxSection = new JDSidebarSection("highlight.inbox", "\uE715", "V21HighlightInboxSection") { Title = L10n.L("sidebar/ia/menu/inbox") };
            // Expanding or collapsing any section posts a summary refresh through the dispatcher
            // instead of running it inside the event.
            foreach (var section in new[] { _recordSection, _detectSection, _inboxSection })
                section.ExpandedChanged += _ => DispatcherQueue.TryEnqueue(RefreshSectionSummaries);

            // ── Browser-record inherit note (placed in detection section) ──
            _recordingInheritNote = new TextBlock();
            // ── Inline mode selector controls (placed at top of detection section) ──
            _hlModeTitle = new TextBlock().WithStyle("JDCaptionStrongTextStyle");
            _hlModeNote = new TextBlock().WithStyle("JDHelperTextStyle");
            _hlModeFullBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");
            _hlModeReplayBtn = new Button { HorizontalAlignment = HorizontalAlignment.Stretch }.WithStyle("JDSecondaryButtonStyle");

            Loaded += (_, _) => JDTypography.RelaxParagraphs(this);

            // ── Record mode section body ──────────────────────────────────

            // 1. Mode selector
            var modeStack = new StackPanel { Spacing = 10 };
            var modePickGrid = new Grid { ColumnSpacing = 6 };
            modePickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            modePickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            AutomationProperties.SetAutomationId(_modeFullRecBtn, "V21HighlightModeFullRecBtn");
            AutomationProperties.SetAutomationId(_modeReplayBtn, "V21HighlightModeReplayBtn");
            // The click reads DataContext when it fires, so a later view-model swap is respected.
            _modeFullRecBtn.Click += (_, _) => SelectRecordingMode(0);
            _modeReplayBtn.Click += (_, _) => SelectRecordingMode(1);
            Grid.SetColumn(_modeFullRecBtn, 0);
            Grid.SetColumn(_modeReplayBtn, 1);
            modePickGrid.Children.Add(_modeFullRecBtn);
            modePickGrid.Children.Add(_modeReplayBtn);

            // The accent style is applied to the three primary actions only when it resolves;
            // otherwise they keep the default button style.
            if (V21HubCoordinator.TryResolveButtonStyle("AccentButtonStyle") is { } accentBtnStyle1)
            {
                _openInboxBtn.Style = accentBtnStyle1;
                _recActionBtn.Style = accentBtnStyle1;
                _saveReplayBtn.Style = accentBtnStyle1;
            }

            // 2. Full rec controls
            AutomationProperties.SetAutomationId(_recActionBtn, "V21HighlightRecordActionBtn");
            // ToggleRecordingCommand is used for both start and stop; the button text changes with
            // IsRecording in SyncFromViewModel. Nothing happens when DataContext is not a
            // MainViewModel.
            _recActionBtn.Click += (_, _) => (DataContext as MainViewModel)?.ToggleRecordingCommand.Execute(null);
            // Starts collapsed; SyncFromViewModel shows it only during an active recording.
            _pulseBox = new Border
            {
                Visibility = Visibility.Collapsed,
                Padding = new Thickness(9, 7, 9, 7),
                CornerRadius = new CornerRadius(8),
                Background = V21HubCoordinator.SubtleBrush(),
                BorderBrush = V21HubCoordinator.CardStrokeBrush(),
                BorderThickness = new Thickness(1),
                Child = new StackPanel
                {
                    Spacing = 6,
                    Children =
                    {
                        _pulseStatusText,
                        _audioPulseLabel, _audioPulseBar,
                        _motionPulseLabel, _motionPulseBar
                    }
                }
            };
            _fullRecConsole.Children.Add(_pulseBox);
            _fullRecConsole.Children.Add(_recActionBtn);
            // Hidden until SyncFromViewModel sees an active, non-finalizing recording.
            _markHighlightBtn.Visibility = Visibility.Collapsed;
            _fullRecConsole.Children.Add(_markHighlightBtn);

            // 3. Replay controls
            _replayToggle.Toggled += (_, _) =>
            {
                if (_syncing) return;
                (DataContext as MainViewModel)?.ToggleReplayCommand.Execute(null);
                SyncFromViewModel();
            };
            // Besides the _syncing guard, index -1 (no selection, as after Items.Clear) is
            // skipped, so only 0, 1 or 2 reach the command.
            _replayDurationBox.SelectionChanged += (_, _) =>
            {
                if (_syncing) return;
                if (_replayDurationBox.SelectedIndex >= 0) (DataContext as MainViewModel)?.UpdateReplayDurationCommand.Execute(_replayDurationBox.SelectedIndex);
            };
            _saveReplayBtn.Click += (_, _) => (DataContext as MainViewModel)?.SaveReplayCommand.Execute(null);
            _replayConsole.Children.Add(_replayToggle);
            _replayConsole.Children.Add(_replayDurationBox);
            _replayConsole.Children.Add(_saveReplayBtn);

            modeStack.Children.Add(modePickGrid);
            modeStack.Children.Add(_modeSummary);
            modeStack.Children.Add(_fullRecConsole);
            modeStack.Children.Add(_replayConsole);
            // modeStack is the only child of the record body, and it is what TakeRecordModeContent
            // hands back.
            _recordSection.Body.Children.Add(modeStack);

            // ── Detection section body ────────────────────────────────────

            // Session badge
            _sessionStatusBorder = new Border
            {
                Padding = new Thickness(10, 8, 10, 8),
                CornerRadius = new CornerRadius(8),
                Child = _sessionStatusText
            };

            // Preset selector
            _presetFewBtn.Click += (_, _) => SelectInboxPreset(HighlightPreset.Few);
            _presetBalancedBtn.Click += (_, _) => SelectInboxPreset(HighlightPreset.Balanced);
            _presetManyBtn.Click += (_, _) => SelectInboxPreset(HighlightPreset.Many);
            var presetGrid = new Grid { ColumnSpacing = 4 };
            presetGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            presetGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            presetGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(_presetFewBtn, 0);
            Grid.SetColumn(_presetBalancedBtn, 1);
            Grid.SetColumn(_presetManyBtn, 2);
            presetGrid.Children.Add(_presetFewBtn);
            presetGrid.Children.Add(_presetBalancedBtn);
            presetGrid.Children.Add(_presetManyBtn);

            // Actions
            _openInboxBtn.Click += (_, _) =>
            {
                if (DataContext is MainViewModel vm)
                    vm.TryOpenV21HighlightInbox(ActualTheme);
                else
                    HighlightInboxWindow.ShowShared(ActualTheme);
            };
            _markHighlightBtn.Click += (_, _) => (DataContext as MainViewModel)?.MarkHighlightCommand.Execute(null);

            // Power-user rules header
            _openGuideWindowBtn.Visibility = Visibility.Collapsed;
            var rulesRow = new Grid { ColumnSpacing = 8 };
            rulesRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _modeTitle.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(_modeTitle, 0);
            rulesRow.Children.Add(_modeTitle);
            // _modeTitle and _inboxTitle stay collapsed, but RefreshLabels still keeps their text
            // current.
            _modeTitle.Visibility = Visibility.Collapsed;
            _inboxTitle.Visibility = Visibility.Collapsed;

            // Toggle + rules
            _autoHighlightToggle.Toggled += (_, _) =>
            {
                if (_syncing) return;
                if (DataContext is MainViewModel vm && _autoHighlightToggle.IsOn != vm.IsHighlightDetectionEnabled)
                    vm.ToggleHighlightCommand.Execute(null);
                SyncFromViewModel();
            };
            // Click fires only for user interaction, not for the IsChecked writes in
            // SyncFromViewModel; the _syncing check still guards against re-entry. A null
            // IsChecked is stored as false.
            _audioRuleCheck.Click += (_, _) =>
            {
                if (_syncing) return;
                if (DataContext is MainViewModel vm) vm.HlAudioEnabled = _audioRuleCheck.IsChecked == true;
            };
            _visualRuleCheck.Click += (_, _) =>
            {
                if (_syncing) return;
                if (DataContext is MainViewModel vm) vm.HlVisualEnabled = _visualRuleCheck.IsChecked == true;
            };
            _ocrRuleCheck.Click += (_, _) =>
            {
                if (_syncing) return;
                if (DataContext is MainViewModel vm) vm.HlOcrEnabled = _ocrRuleCheck.IsChecked == true;
            };
            _rulesHeader.Style = JDTypography.Style("JDFieldLabelTextStyle");

            // This order is what TakeRecordModeContent later pushes down by inserting five
            // elements above it.
            _detectSection.Body.Children.Add(_autoHighlightToggle);
            _detectSection.Body.Children.Add(_autoHighlightHint);
            _detectSection.Body.Children.Add(_rulesHeader);
            _detectSection.Body.Children.Add(_audioRuleCheck);
            _detectSection.Body.Children.Add(_visualRuleCheck);
            _detectSection.Body.Children.Add(_ocrRuleCheck);

            // ── Inbox section body ────────────────────────────────────────
            _inboxSection.Body.Children.Add(_presetLabel);
            _inboxSection.Body.Children.Add(presetGrid);
            _inboxSection.Body.Children.Add(_presetHintText);
            _inboxSection.Body.Children.Add(_sessionStatusBorder);
            _inboxSection.Body.Children.Add(_openInboxBtn);

            // ── Assemble root ─────────────────────────────────────────────
            var root = new StackPanel { Spacing = 8 };
            root.Children.Add(_recordSection);
            root.Children.Add(_detectSection);
            root.Children.Add(_inboxSection);
            Content = root;

            // The event is not assumed to arrive on the UI thread: the reload is posted to the
            // dispatcher, and the returned task is discarded.
            _onSessionFinished = session => DispatcherQueue.TryEnqueue(() => _ = ReloadSessionsAsync());
            // Only the view-model hook is attached here; other subscriptions are attached and
            // detached per Loaded/Unloaded cycle.
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Wraps a child in a bordered card with 12 px padding, a 10 px corner radius and the hub's
        /// card background and stroke brushes.
        /// </summary>
        private static Border HighlightCard(UIElement child) => new()
        {
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(10),
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = V21HubCoordinator.CardStrokeBrush(),
            BorderThickness = new Thickness(1),
            Child = child
        };

        // ── Mode selection ────────────────────────────────────────────────

        private void SelectRecordingMode(int modeIndex)
        {
            // Does nothing without a MainViewModel. Silent replay (index 1) requires
            // IsSilentReplayUnlocked; when it is locked, the view model is asked to prompt for the
            // membership feature and the mode is left unchanged. The resync restores the button
            // highlight to the real mode.
            if (DataContext is not MainViewModel vm) return;
            if (modeIndex == 1 && !vm.IsSilentReplayUnlocked)
            {
                vm.RequireMembershipFeature(
                    WindowsMembershipFeature.SilentReplay,
                    "pro/mode_locked");
                SyncFromViewModel();
                return;
            }

            // The index is passed straight to the view model's command; every path ends with a
            // resync so borders, consoles and summaries follow the resulting mode.
            vm.UpdateRecordingModeCommand.Execute(modeIndex);
            SyncFromViewModel();
        }

        // ── Data change wiring ────────────────────────────────────────────

        private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            // Moves the PropertyChanged hook from the old view model to the new one so no stale
            // view model keeps driving this panel. The sync only runs when loaded, because
            // OnLoaded does a full sync anyway.
            if (_observedVm != null) _observedVm.PropertyChanged -= OnViewModelPropertyChanged;
            _observedVm = args.NewValue as MainViewModel;
            if (_observedVm != null) _observedVm.PropertyChanged += OnViewModelPropertyChanged;
            if (IsLoaded) SyncFromViewModel();
        }

        /// <summary>
        /// Reacts only to the properties SyncFromViewModel reads. The update is posted to the
        /// dispatcher and re-checks IsLoaded when it runs, since the panel may unload before it
        /// executes.
        /// </summary>
        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(MainViewModel.RecordingMode) or nameof(MainViewModel.IsRecording) or
                nameof(MainViewModel.IsFinalizingRecording) or nameof(MainViewModel.IsInstantReplayEnabled) or
                nameof(MainViewModel.IsInstantReplayRunning) or nameof(MainViewModel.ReplayDurationIndex) or
                nameof(MainViewModel.IsHighlightDetectionEnabled) or nameof(MainViewModel.HlAudioEnabled) or
                nameof(MainViewModel.HlVisualEnabled) or nameof(MainViewModel.HlOcrEnabled))
            {
                DispatcherQueue.TryEnqueue(() => { if (IsLoaded) SyncFromViewModel(); });
            }
        }

        /// <summary>
        /// The detach before re-attaching keeps the hook from being added twice, because
        /// OnDataContextChanged may already have attached it. RefreshLabels runs before
        /// SyncFromViewModel so button texts and the three duration items exist before they are
        /// read or selected; the inbox counts then load in the background.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            L10n.LanguageChanged += OnLanguageChanged;
            HighlightDetectionService.Shadow.SessionFinished += _onSessionFinished;
            if (_observedVm != null)
            {
                _observedVm.PropertyChanged -= OnViewModelPropertyChanged;
                _observedVm.PropertyChanged += OnViewModelPropertyChanged;
            }
            // A 250 ms interval means the pulse bars and status refresh four times per second
            // while the panel is loaded.
            _pulseTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
            _pulseTimer.Tick += OnPulseTick;
            _pulseTimer.Start();
            RefreshLabels();
            SyncFromViewModel();
            _ = ReloadSessionsAsync();
        }

        /// <summary>
        /// Mirrors OnLoaded: it removes the language, session and timer subscriptions and stops the
        /// timer. _observedVm is kept, so a later Loaded can re-hook the same view model.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            L10n.LanguageChanged -= OnLanguageChanged;
            HighlightDetectionService.Shadow.SessionFinished -= _onSessionFinished;
            if (_pulseTimer != null)
            {
                _pulseTimer.Tick -= OnPulseTick;
                _pulseTimer.Stop();
            }
            if (_observedVm != null) _observedVm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Timer ticks that arrive after unload are skipped.
        /// </summary>
        private void OnPulseTick(object? sender, object e)
        {
            if (IsLoaded) RefreshLivePulse();
        }

        /// <summary>
        /// Language changes are posted to the dispatcher and applied only while loaded, reapplying
        /// every label and then the state-dependent texts.
        /// </summary>
        private void OnLanguageChanged()
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (IsLoaded)
                {
                    RefreshLabels();
                    SyncFromViewModel();
                }
            });
        }

        // ── Data loading ──────────────────────────────────────────────────

        private async Task ReloadSessionsAsync()
        {
            // The IsLoaded check after the await throws away counts that arrive after the panel
            // was unloaded, leaving the cached values and badge untouched.
            var (sessionCount, totalCandidates) = await V21HubCoordinator.CountInboxAsync();

            if (!IsLoaded) return;
            _sessionsCount = sessionCount;
            _candidatesCount = totalCandidates;
            RefreshSessionBadge();
        }

        // ── Live pulse ────────────────────────────────────────────────────

        private void RefreshLivePulse()
        {
            // Reads live levels from the shadow detection service on each timer tick and chooses
            // one status line. Finalizing takes priority over recording, which takes priority over
            // standby. With no view model, the standby text is shown.
            var vm = DataContext as MainViewModel;
            var shadow = HighlightDetectionService.Shadow;
            var lang = L10n.GetCurrentLanguage();

            // Levels are scaled by 100 and clamped to the bars' 0..100 range: 0.42 shows 42%, 1.3
            // is capped at 100 and a negative value shows 0. F0 rounds to a whole percent.
            var audioPercent = Math.Clamp(shadow.LatestAudioRms * 100, 0, 100);
            var motionPercent = Math.Clamp(shadow.LatestMotionLevel * 100, 0, 100);
            _audioPulseBar.Value = audioPercent;
            _motionPulseBar.Value = motionPercent;
            // These texts are chosen inline by language code: zh-Hans, zh-Hant and ja get their
            // own strings, and any other code falls back to English.
            _audioPulseLabel.Text = lang switch
            {
                "zh-Hans" => $"音频爆发能量：{audioPercent:F0}%",
                "zh-Hant" => $"音訊爆發能量：{audioPercent:F0}%",
                "ja" => $"音声エネルギー：{audioPercent:F0}%",
                _ => $"Audio Energy: {audioPercent:F0}%"
            };
            _motionPulseLabel.Text = lang switch
            {
                "zh-Hans" => $"画面动作能量：{motionPercent:F0}%",
                "zh-Hant" => $"畫面動作能量：{motionPercent:F0}%",
                "ja" => $"画面モーション：{motionPercent:F0}%",
                _ => $"Motion Energy: {motionPercent:F0}%"
            };

            if (vm?.IsFinalizingRecording == true)
            {
                _pulseStatusText.Text = lang switch
                {
                    "zh-Hans" => "⏳ 正在封装保存 MP4 并计算高光时间线，请稍候…",
                    "zh-Hant" => "⏳ 正在封裝儲存 MP4 並計算高光時間軸，請稍候…",
                    "ja" => "⏳ MP4保存とハイライト解析を完了しています…",
                    _ => "⏳ Finalizing MP4 & computing highlight timeline…"
                };
                return;
            }

            if (vm?.IsRecording == true)
            {
                // Shows the active session's seconds, OCR hint count and manual mark count as the
                // shadow service currently reports them.
                _pulseStatusText.Text = lang switch
                {
                    "zh-Hans" => $"● 后台高光分析中 · 已采 {shadow.ActiveSessionSeconds}s · OCR 命中 {shadow.ActiveHintCount} · 手动打点 {shadow.ActiveMarkCount}",
                    "zh-Hant" => $"● 背景高光分析中 · 已採 {shadow.ActiveSessionSeconds}s · OCR 命中 {shadow.ActiveHintCount} · 手動標記 {shadow.ActiveMarkCount}",
                    "ja" => $"● 解析中 · {shadow.ActiveSessionSeconds}s · OCR {shadow.ActiveHintCount} · 手動 {shadow.ActiveMarkCount}",
                    _ => $"● Analyzing · {shadow.ActiveSessionSeconds}s · OCR {shadow.ActiveHintCount} · Marks {shadow.ActiveMarkCount}"
                };
                return;
            }

            _pulseStatusText.Text = lang switch
            {
                "zh-Hans" => "待机：点击上方「开始录制」自动开启声音 + 动作 + OCR 多模态高光记录。",
                "zh-Hant" => "待機：點擊上方「開始錄製」自動啟動聲音 + 動作 + OCR 多模態高光記錄。",
                "ja" => "待機中：上の録画開始で音声・動き・OCRハイライト解析を自動起動します。",
                _ => "Standby: start recording above to automatically capture audio + motion + OCR highlights."
            };
        }

        // ── ViewModel sync ────────────────────────────────────────────────

        private void SyncFromViewModel()
        {
            // Copies view-model state into every control. _syncing is set first so none of the
            // writes trigger handlers, and finally clears it even if an update throws. Without a
            // view model, only the mode borders, consoles and summary text (full-recording layout)
            // and the closing refreshes are applied.
            _syncing = true;
            try
            {
                var vm = DataContext as MainViewModel;
                var isReplay = vm?.RecordingMode == RecordingMode.SilentReplay;
                var lang = L10n.GetCurrentLanguage();

                _modeFullRecBtn.BorderBrush = !isReplay ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
                _modeReplayBtn.BorderBrush = isReplay ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
                _fullRecConsole.Visibility = !isReplay ? Visibility.Visible : Visibility.Collapsed;
                _replayConsole.Visibility = isReplay ? Visibility.Visible : Visibility.Collapsed;

                // The mode description is chosen inline by language, with English for unlisted
                // codes.
                _modeSummary.Text = isReplay ? lang switch
                {
                    "zh-Hans" => "不想录整局大文件时使用：后台循环缓冲最近 15/30/60 秒，随时按 Ctrl+Shift+H 或高光自动回存刚才片段。",
                    "zh-Hant" => "不想錄整局大檔案時使用：背景循環緩衝最近 15/30/60 秒，隨時按 Ctrl+Shift+H 回存剛才片段。",
                    "ja" => "大容量録画を避けたい場合に最適：直近15/30/60秒を循環バッファし、いつでも即時保存できます。",
                    _ => "Lightweight mode without large full recordings: ring-buffers the last 15/30/60s for instant clip saving."
                } : lang switch
                {
                    "zh-Hans" => "录制整局 100% 纯净原片，后台自动分析声音爆发 + 画面动作 + OCR 关键词，停录后在收件箱挑选无损导出。",
                    "zh-Hant" => "錄製整局 100% 純淨原片，背景自動分析聲音爆發 + 畫面動作 + OCR 關鍵字，停錄後在收件匣無損匯出。",
                    "ja" => "ゲーム全編を100%原画録画し、音声・動き・OCRを自動解析してインボックスから無劣化書き出しできます。",
                    _ => "Records 100% pristine full gameplay while analyzing audio, motion & OCR for lossless Inbox export."
                };

                if (vm is not null)
                {
                    // While finalizing, the record button is disabled and shows a saving message.
                    // Otherwise it shows stop during recording and the full-recording label when
                    // idle.
                    _recActionBtn.IsEnabled = !vm.IsFinalizingRecording;
                    _recActionBtn.Content = vm.IsFinalizingRecording
                        ? lang switch { "zh-Hans" => "正在封装保存视频…", "zh-Hant" => "正在封裝儲存影片…", "ja" => "動画を保存中…", _ => "Finalizing video…" }
                        : vm.IsRecording ? L10n.L("toolbar/stop") : L10n.L("toolbar/full_recording");

                    // Active means recording and not yet finalizing; only then are the pulse card
                    // and the mark-highlight button shown.
                    var isActive = vm.IsRecording && !vm.IsFinalizingRecording;
                    if (_pulseBox is not null) _pulseBox.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;
                    _markHighlightBtn.Visibility = isActive ? Visibility.Visible : Visibility.Collapsed;

                    _replayToggle.IsOn = vm.IsInstantReplayEnabled;
                    // A selection is made only when the three items exist (after RefreshLabels)
                    // and the index is 0 to 2; any other index leaves the current selection as it
                    // is.
                    if (_replayDurationBox.Items.Count == 3 && vm.ReplayDurationIndex is >= 0 and < 3)
                    {
                        _replayDurationBox.SelectedIndex = vm.ReplayDurationIndex;
                    }
                    // Saving a replay is possible only while the replay buffer is running, not
                    // merely enabled.
                    _saveReplayBtn.IsEnabled = vm.IsInstantReplayRunning;

                    _autoHighlightToggle.IsOn = vm.IsHighlightDetectionEnabled;
                    _audioRuleCheck.IsChecked = vm.HlAudioEnabled;
                    _visualRuleCheck.IsChecked = vm.HlVisualEnabled;
                    _ocrRuleCheck.IsChecked = vm.HlOcrEnabled;
                }

                // The preset highlight and pulse texts do not depend on the view model, and
                // RefreshSectionSummaries also refreshes the inline selector.
                UpdatePresetButtons();
                RefreshLivePulse();
                RefreshSectionSummaries();
            }
            finally
            {
                _syncing = false;
            }
        }

        // ── Preset ────────────────────────────────────────────────────────

        private void SelectInboxPreset(HighlightPreset preset)
        {
            // The preset is stored globally on the detection service, then the button borders are
            // redrawn to match.
            HighlightDetectionService.CurrentAnalysisPreset = preset;
            UpdatePresetButtons();
        }

        /// <summary>
        /// Gives the accent border to the button matching the current preset and the card stroke to
        /// the others.
        /// </summary>
        private void UpdatePresetButtons()
        {
            var current = HighlightDetectionService.CurrentAnalysisPreset;
            _presetFewBtn.BorderBrush = current == HighlightPreset.Few ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
            _presetBalancedBtn.BorderBrush = current == HighlightPreset.Balanced ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
            _presetManyBtn.BorderBrush = current == HighlightPreset.Many ? V21HubCoordinator.AccentBrush() : V21HubCoordinator.CardStrokeBrush();
        }

        // ── Session badge ─────────────────────────────────────────────────

        private void RefreshSessionBadge()
        {
            // Any session count above zero shows the ready text with both counts on a success
            // background; zero shows the empty text on a warning background.
            if (_sessionsCount > 0)
            {
                _sessionStatusText.Text = L10n.L("v21_hub/highlight/sessions_ready", _sessionsCount, _candidatesCount);
                _sessionStatusBorder.Background = JDThemeBrushes.SuccessSubtle;
            }
            else
            {
                _sessionStatusText.Text = L10n.L("v21_hub/highlight/sessions_empty");
                _sessionStatusBorder.Background = JDThemeBrushes.WarningSubtle;
            }
            // Keeps the inbox summary in step with the badge.
            RefreshSectionSummaries();
        }

        // ── Labels ────────────────────────────────────────────────────────

        private void RefreshLabels()
        {
            // Sets every static label. Some come from L10n keys and some from inline per-language
            // switches like those in RefreshLivePulse. It is run on Loaded, on language change and
            // from RefreshDetached.
            var lang = L10n.GetCurrentLanguage();

            _modeTitle.Text = L10n.L("v21_hub/highlight/card_title");
            _modeFullRecBtn.Content = lang switch { "zh-Hans" => "全程录制 · 收件箱", "zh-Hant" => "全程錄製 · 收件匣", "ja" => "全編録画・受信箱", _ => "Full Rec · Inbox" };
            _modeReplayBtn.Content = lang switch { "zh-Hans" => "静默回溯 · 存段", "zh-Hant" => "靜默回溯 · 存段", "ja" => "サイレント回溯", _ => "Silent Replay" };

            _replayToggle.Header = L10n.L("sidebar/enable_replay_buffer");
            _replayDurationBox.Header = L10n.L("sidebar/replay_duration");
            // Clearing and refilling the items changes the selection and raises SelectionChanged;
            // the _syncing guard keeps those events from reaching the view model, and
            // SyncFromViewModel restores the selected index afterwards.
            _syncing = true;
            try
            {
                _replayDurationBox.Items.Clear();
                _replayDurationBox.Items.Add(L10n.L("sidebar/seconds_15"));
                _replayDurationBox.Items.Add(L10n.L("sidebar/seconds_30"));
                _replayDurationBox.Items.Add(L10n.L("sidebar/seconds_60"));
            }
            finally { _syncing = false; }
            _saveReplayBtn.Content = L10n.L("sidebar/save_replay");

            _presetLabel.Text = L10n.L("v21_hub/highlight/preset_label");
            _presetFewBtn.Content = L10n.L("v21_hub/highlight/preset_few");
            _presetBalancedBtn.Content = L10n.L("v21_hub/highlight/preset_balanced");
            _presetManyBtn.Content = L10n.L("v21_hub/highlight/preset_many");
            _presetHintText.Text = L10n.L("v21_hub/highlight/preset_hint");

            // The shortcut hints are appended untranslated to the localized captions.
            _openInboxBtn.Content = L10n.L("v21_hub/highlight/open_inbox_cta") + " (Ctrl+Alt+H)";
            _markHighlightBtn.Content = L10n.L("toolbar/highlight_mark") + " (Ctrl+Shift+H)";

            _rulesHeader.Text = lang switch
            {
                "zh-Hans" => "自动切片与 OCR 规则（可选）",
                "zh-Hant" => "自動切片與 OCR 規則（可選）",
                "ja" => "自動クリップ・OCRルール（任意）",
                _ => "Auto-Clip & OCR Rules (Optional)"
            };
            _autoHighlightToggle.Header = L10n.L("sidebar/enable_highlight");
            _autoHighlightHint.Text = lang switch
            {
                "zh-Hans" => "开启后在静默回溯或全局录制期启用实时自动切段；全程录制收件箱默认已启用后台轻量分析。",
                "zh-Hant" => "開啟後在靜默回溯或全局錄製期啟用即時自動切段；全程錄製收件匣預設已啟用背景輕量分析。",
                "ja" => "ONでリアルタイム自動クリップを有効化。全編録画インボックス解析は自動で動作します。",
                _ => "Enables real-time auto-clipping; Full-Recording Inbox shadow analysis already runs automatically."
            };
            _audioRuleCheck.Content = L10n.L("sidebar/audio_spike");
            _visualRuleCheck.Content = L10n.L("sidebar/visual_change");
            _ocrRuleCheck.Content = L10n.L("sidebar/ocr_detection");
            _openGuideWindowBtn.Content = L10n.L("v21_hub/top_guide_btn");

            _inboxTitle.Text = L10n.L("v21_hub/highlight/recent_title");

            // Rebuilds the badge and inbox summary in the new language from the cached counts,
            // without reloading them.
            RefreshSessionBadge();
        }
    }
}
