/*
 * Builds two bordered cards: a video format picker with resolution, frame rate and pixel format
 * combos, and an audio card with device choice, a passthrough toggle, stereo level meters and
 * processing sliders. The constructor creates every control, and each change handler writes into
 * the MainViewModel taken from DataContext. SyncFromViewModel copies view-model values back while
 * the _syncing flag is set, so those programmatic writes are not echoed back to the view model.
 * Rebind keeps at most one view model's PropertyChanged subscribed and queues a resync on the
 * dispatcher when a relevant property changes. TakeFormatContent and TakeAudioContent hand a
 * card's inner stack to another host and collapse this panel. A 100 ms dispatcher timer polls
 * native stereo levels while the panel is loaded.
 */
using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Text;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

/// <summary>画质 / 音频卡片：分辨率下拉、音源切换、移植到 ExpanderContainer 后直接托管入口区。</summary>
public sealed class V21CaptureQuickCardsPanel : UserControl
{
    /// <summary>
    /// Width threshold for the format grid. At 420 or wider, the three combos share one row; below
    /// it, resolution takes the first row and the other two share a second row.
    /// </summary>
    private const double QuickFormatThreeColumnMinWidth = 420;

    private readonly TextBlock _quickCapHeader;
    private readonly ComboBox _quickResCombo;
    private readonly ComboBox _quickFpsCombo;
    private readonly ComboBox _quickPixCombo;
    private readonly TextBlock _audioProHeader;
    private readonly ComboBox _audioInputCombo;
    private readonly ToggleSwitch _audioMonitorToggle;
    private readonly TextBlock _audioOutputDeviceText;
    private readonly ComboBox _audioOutputCombo;
    private readonly ProgressBar _stereoLeftBar;
    private readonly ProgressBar _stereoRightBar;
    private readonly TextBlock _stereoPeakText;
    private readonly TextBlock _audioBoostLabel;
    private readonly TextBlock _audioBoostValText;
    private readonly Slider _audioBoostSlider;
    private readonly TextBlock _audioSoftClipTip;
    private readonly TextBlock _audioDelayLabel;
    private readonly TextBlock _audioDelayValText;
    private readonly Slider _audioDelaySlider;
    private readonly TextBlock _inputGainLabel;
    private readonly TextBlock _inputGainValText;
    private readonly Slider _inputGainSlider;
    private readonly ToggleSwitch _limiterToggle;
    private readonly ComboBox _channelModeCombo;
    private readonly TextBlock _noiseGateLabel;
    private readonly TextBlock _noiseGateValText;
    private readonly Slider _noiseGateSlider;
    private readonly TextBlock _recordDelayLabel;
    private readonly TextBlock _recordDelayValText;
    private readonly Slider _recordDelaySlider;
    /// <summary>
    /// Created lazily by the first StartStereoMeterTimer call and reused afterwards.
    /// StopStereoMeterTimer only stops it and never releases it.
    /// </summary>
    private DispatcherQueueTimer? _stereoMeterTimer;

    private readonly Border _quickCapCard;
    private readonly Border _audioCard;
    private readonly StackPanel _quickCapStack;
    private readonly StackPanel _audioStack;
    /// <summary>
    /// Set by TakeAudioContent. RefreshLabels checks it to swap in the detached wording and to
    /// re-localize the tip buttons.
    /// </summary>
    private bool _audioDetached;
    private readonly TextBlock _stereoLabel;
    private readonly TextBlock _recordTrackHeader;
    /// <summary>
    /// Each tip button is paired with its localization key so RefreshLabels can reset the tip text
    /// after a language change.
    /// </summary>
    private readonly List<(Button B, string Key)> _audioTips;
    /// <summary>
    /// These header rows are kept so TakeAudioContent can hide, locate or decorate them after
    /// construction. They are assigned in the constructor and are not null afterwards.
    /// </summary>
    private Grid? _boostHdrRow;
    private Grid? _delayHdrRow;
    private Grid? _inGainHdrRow;
    private Grid? _gateHdrRow;
    private Grid? _recDelayHdrRow;
    private MainViewModel? _observedVm;
    /// <summary>
    /// True only while SyncFromViewModel is writing control values. Every change handler returns
    /// early when it is set, so the view model is not written back to during a sync.
    /// </summary>
    private bool _syncing;

    /// <summary>把「画质」组件内容交给调用方（ExpanderContainer 分离后在卡片内托管）。</summary>
    internal StackPanel TakeFormatContent()
    {
        // The stack must be removed from the Border first, because a XAML element can have only
        // one parent and the caller could not insert it elsewhere otherwise.
        _quickCapCard.Child = null;
        _quickCapCard.Visibility = Visibility.Collapsed;
        _quickCapHeader.Visibility = Visibility.Collapsed;
        // The whole panel is collapsed because the card content now lives in another host.
        Visibility = Visibility.Collapsed;
        return _quickCapStack;
    }

    /// <summary>把「音频」组件内容交给调用方（监听模块分离后在卡片内托管）。</summary>
    internal StackPanel TakeAudioContent()
    {
        // Detaching works like TakeFormatContent. In addition, the detached stack gets its own
        // lifecycle handlers, and the monitor-card layout changes are applied.
        _audioCard.Child = null;
        _audioCard.Visibility = Visibility.Collapsed;
        _audioProHeader.Visibility = Visibility.Collapsed;
        Visibility = Visibility.Collapsed;
        _audioDetached = true;
        // The detached stack drives its own rebind, label refresh, resync and meter start when it
        // loads. It uses this panel's DataContext as the view model.
        _audioStack.Loaded += (_, _) => { Rebind(DataContext as MainViewModel); RefreshLabels(); SyncFromViewModel(); StartStereoMeterTimer(); };
        _audioStack.Unloaded += (_, _) => StopStereoMeterTimer();
        // Refreshes are queued onto this control's dispatcher queue. Unlike OnLanguageChanged,
        // this path does not check IsLoaded.
        L10n.LanguageChanged += () => DispatcherQueue.TryEnqueue(() => { RefreshLabels(); SyncFromViewModel(); });
        // 监听卡片中隐藏监听延迟与录制偏移调节
        foreach (FrameworkElement f in new FrameworkElement[] { _audioDelaySlider, _delayHdrRow!, _recordDelaySlider, _recDelayHdrRow! })
            if (f != null!) f.Visibility = Visibility.Collapsed;
        // Places the record-track header directly above the input gain row, so it heads the gain,
        // limiter, channel, gate and record-offset controls. If the row is not found, IndexOf
        // gives -1 and nothing is inserted.
        int at = _inGainHdrRow == null ? -1 : _audioStack.Children.IndexOf(_inGainHdrRow);
        if (at >= 0) _audioStack.Children.Insert(at, _recordTrackHeader);
        // 给监听卡片各参数加说明提示
        AddTip(_boostHdrRow, _audioBoostLabel, "win/tip/audio_boost");
        AddTip(_inGainHdrRow, _inputGainLabel, "win/tip/audio_gain");
        AddTip(_gateHdrRow, _noiseGateLabel, "win/tip/audio_gate");
        // RefreshLabels runs after _audioDetached is set so the detached texts and tips take
        // effect.
        RefreshLabels(); SyncFromViewModel();
        return _audioStack;
    }

    // 给监听卡片参数标头加说明提示按钮
    private void AddTip(Grid? grid, TextBlock label, string key)
    {
        // Returns early if the row is missing or the label was already moved, which keeps repeated
        // calls harmless.
        if (grid == null || !grid.Children.Contains(label)) return;
        // The label must leave the grid before it can be added to the new StackPanel, since it
        // cannot have two parents.
        grid.Children.Remove(label);
        var b = JDInfoTip.Icon(L10n.L(key));
        var sp = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Children = { label, b } };
        // The pair takes the label's place in column 0, and the value text stays in column 1.
        Grid.SetColumn(sp, 0);
        grid.Children.Add(sp);
        _audioTips.Add((b, key));
    }

    /// <summary>
    /// These accessors expose inner controls to hosting code. AudioMonitorHeaderLabel returns the
    /// boost label, whose text RefreshLabels sets.
    /// </summary>
    internal ToggleSwitch AudioMonitorToggle => _audioMonitorToggle;
    internal ComboBox AudioInputCombo => _audioInputCombo;
    internal TextBlock AudioMonitorHeaderLabel => _audioBoostLabel;
    internal Slider MonitorBoostSlider => _audioBoostSlider;
    internal TextBlock MonitorBoostValue => _audioBoostValText;
    internal Slider MonitorDelaySlider => _audioDelaySlider;
    internal TextBlock MonitorDelayValue => _audioDelayValText;

    public V21CaptureQuickCardsPanel()
    {
        _quickCapHeader = new TextBlock { FontSize = JDTypography.Caption, FontWeight = FontWeights.SemiBold };
        // Resolution items display their DisplayResolution property. The input and output device
        // combos display Name.
        _quickResCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, DisplayMemberPath = "DisplayResolution" };
        _quickFpsCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _quickPixCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };

        _audioProHeader = new TextBlock { FontSize = JDTypography.Caption, FontWeight = FontWeights.SemiBold };
        _audioInputCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, DisplayMemberPath = "Name" };
        _audioMonitorToggle = new ToggleSwitch { MinWidth = 0 };
        _audioOutputDeviceText = new TextBlock
        {
            FontSize = JDTypography.Caption,
            Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed,
        };
        _audioOutputCombo = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            DisplayMemberPath = "Name",
        };
        _stereoLeftBar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 5, CornerRadius = new CornerRadius(2) };
        _stereoRightBar = new ProgressBar { Minimum = 0, Maximum = 100, Height = 5, CornerRadius = new CornerRadius(2) };
        _stereoPeakText = new TextBlock { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), HorizontalAlignment = HorizontalAlignment.Right };
        _audioBoostLabel = new TextBlock { FontSize = JDTypography.Caption };
        _audioBoostValText = new TextBlock { FontSize = JDTypography.Caption, HorizontalAlignment = HorizontalAlignment.Right };
        // Boost runs from 0 to 300 percent in steps of 5. The ValueChanged handler clamps to the
        // same range.
        _audioBoostSlider = new Slider { Minimum = 0, Maximum = 300, StepFrequency = 5 };
        _audioSoftClipTip = new TextBlock
        {
            FontSize = JDTypography.Caption,
            Foreground = JDThemeBrushes.Warning,
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed,
        };
        _audioDelayLabel = new TextBlock { FontSize = JDTypography.Caption };
        _audioDelayValText = new TextBlock { FontSize = JDTypography.Caption, HorizontalAlignment = HorizontalAlignment.Right };
        // The monitor delay runs from 0 to 250 ms, and the input gain slider below runs from 50 to
        // 200 percent.
        _audioDelaySlider = new Slider { Minimum = 0, Maximum = 250, StepFrequency = 5 };
        _inputGainLabel = new TextBlock { FontSize = JDTypography.Caption };
        _inputGainValText = new TextBlock { FontSize = JDTypography.Caption, HorizontalAlignment = HorizontalAlignment.Right };
        _inputGainSlider = new Slider { Minimum = 50, Maximum = 200, StepFrequency = 5 };
        _limiterToggle = new ToggleSwitch { MinWidth = 0 };
        _channelModeCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        _noiseGateLabel = new TextBlock { FontSize = JDTypography.Caption };
        _noiseGateValText = new TextBlock { FontSize = JDTypography.Caption, HorizontalAlignment = HorizontalAlignment.Right };
        // The noise gate runs from -80 to -20 dB in steps of 2. Values at or below -79 are shown
        // with the "off" text instead of a dB number.
        _noiseGateSlider = new Slider { Minimum = -80, Maximum = -20, StepFrequency = 2 };
        _recordDelayLabel = new TextBlock { FontSize = JDTypography.Caption };
        _recordDelayValText = new TextBlock { FontSize = JDTypography.Caption, HorizontalAlignment = HorizontalAlignment.Right };
        // The record offset runs from 0 to 500 ms in steps of 5.
        _recordDelaySlider = new Slider { Minimum = 0, Maximum = 500, StepFrequency = 5 };
        _stereoLabel = new TextBlock { Text = "L / R", FontSize = JDTypography.Caption };
        _recordTrackHeader = new TextBlock().WithStyle("JDCaptionStrongTextStyle");
        _audioTips = new List<(Button B, string Key)>();

        Loaded += (_, _) => JDTypography.RelaxParagraphs(this);

        AutomationProperties.SetAutomationId(_quickResCombo, "V21QuickResolutionCombo");
        AutomationProperties.SetAutomationId(_quickFpsCombo, "V21QuickFpsCombo");
        AutomationProperties.SetAutomationId(_quickPixCombo, "V21QuickPixelFormatCombo");
        // Each selection handler writes to the view model only when the chosen item differs from
        // the current value, and ignores changes made during a sync.
        _quickResCombo.SelectionChanged += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            if (_quickResCombo.SelectedItem is MediaFormat mf && mf != vm.SelectedFormat)
                vm.SelectedFormat = mf;
        };
        _quickFpsCombo.SelectionChanged += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            // Frame-rate strings are compared exactly (ordinal). Pixel format strings below are
            // compared ignoring case, so a case-only difference does not trigger a write.
            if (_quickFpsCombo.SelectedItem is string fs && !string.Equals(fs, vm.SelectedFpsOption, StringComparison.Ordinal))
                vm.SelectedFpsOption = fs;
        };
        _quickPixCombo.SelectionChanged += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            if (_quickPixCombo.SelectedItem is string fmt && !string.Equals(fmt, vm.SelectedPixelFormat, StringComparison.OrdinalIgnoreCase))
                vm.SelectedPixelFormat = fmt;
        };

        // Star widths split the space 1.25 : 0.95 : 0.95. At 420 px wide, 12 px goes to spacing
        // and the remaining 408 px splits into about 161.9, 123.0 and 123.0 px.
        var quickGrid = new Grid { ColumnSpacing = 6, RowSpacing = 6 };
        quickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.25, GridUnitType.Star) });
        quickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.95, GridUnitType.Star) });
        quickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.95, GridUnitType.Star) });
        quickGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        quickGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        foreach (var combo in new[] { _quickResCombo, _quickFpsCombo, _quickPixCombo })
        {
            combo.HorizontalAlignment = HorizontalAlignment.Stretch;
            quickGrid.Children.Add(combo);
        }
        // The grid starts in the wide layout. SizeChanged then re-applies the layout on every
        // resize; for example, 380 px selects the two-row layout.
        ApplyQuickFormatLayout(quickGrid, wide: true);
        quickGrid.SizeChanged += (_, e) =>
            ApplyQuickFormatLayout(quickGrid, e.NewSize.Width >= QuickFormatThreeColumnMinWidth);

        var quickCapStack = new StackPanel { Spacing = 8, Children = { _quickCapHeader, quickGrid } };
        _quickCapStack = quickCapStack;
        _quickCapCard = new Border
        {
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(8),
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = V21HubCoordinator.CardStrokeBrush(),
            BorderThickness = new Thickness(1),
            Child = quickCapStack,
        };

        AutomationProperties.SetAutomationId(_audioInputCombo, "V21AudioInputCombo");
        AutomationProperties.SetAutomationId(_audioOutputCombo, "V21AudioOutputDeviceCombo");
        AutomationProperties.SetAutomationId(_audioMonitorToggle, "V21AudioMonitorToggle");
        AutomationProperties.SetAutomationId(_audioBoostSlider, "V21MonitorBoostSlider");
        AutomationProperties.SetAutomationId(_audioDelaySlider, "V21AudioDelaySlider");
        AutomationProperties.SetAutomationId(_inputGainSlider, "V21AudioInputGainSlider");
        AutomationProperties.SetAutomationId(_limiterToggle, "V21AudioLimiterToggle");
        AutomationProperties.SetAutomationId(_channelModeCombo, "V21AudioChannelModeCombo");
        AutomationProperties.SetAutomationId(_noiseGateSlider, "V21AudioNoiseGateSlider");
        AutomationProperties.SetAutomationId(_recordDelaySlider, "V21AudioRecordDelaySlider");
        // Item order defines AudioChannelModeIndex: 0 is Stereo, 1 is Mono, 2 is Swap. These item
        // texts are not localized.
        _channelModeCombo.Items.Add("Stereo");
        _channelModeCombo.Items.Add("Mono (L+R)");
        _channelModeCombo.Items.Add("Swap L/R");

        _audioInputCombo.SelectionChanged += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            if (_audioInputCombo.SelectedItem is CaptureDevice d && d != vm.SelectedAudioDevice)
                vm.SelectedAudioDevice = d;
        };
        _audioOutputCombo.SelectionChanged += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            if (_audioOutputCombo.SelectedItem is AudioRenderDeviceItem item && item != vm.SelectedAudioRenderDevice)
                vm.SelectedAudioRenderDevice = item;
        };
        _audioMonitorToggle.Toggled += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            if (vm.IsAudioPassthroughEnabled != _audioMonitorToggle.IsOn)
                vm.IsAudioPassthroughEnabled = _audioMonitorToggle.IsOn;
        };
        _audioBoostSlider.ValueChanged += (_, e) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            // The value is rounded and clamped before use. For example, 150 shows "150%" and
            // reveals the soft-clip tip, because anything above 100 shows it.
            int pct = Math.Clamp((int)Math.Round(e.NewValue), 0, 300);
            _audioBoostValText.Text = pct + "%";
            _audioSoftClipTip.Visibility = pct > 100 ? Visibility.Visible : Visibility.Collapsed;
            if (vm.MonitorBoostPercent != pct) vm.MonitorBoostPercent = pct;
        };
        _audioDelaySlider.ValueChanged += (_, e) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            int ms = Math.Clamp((int)Math.Round(e.NewValue), 0, 250);
            _audioDelayValText.Text = ms + " ms";
            if (vm.AudioMonitorDelayMs != ms) vm.AudioMonitorDelayMs = ms;
        };
        _inputGainSlider.ValueChanged += (_, e) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            int pct = Math.Clamp((int)Math.Round(e.NewValue), 50, 200);
            _inputGainValText.Text = pct + "%";
            if (vm.AudioInputGainPercent != pct) vm.AudioInputGainPercent = pct;
        };
        _limiterToggle.Toggled += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            if (vm.AudioLimiterEnabled != _limiterToggle.IsOn) vm.AudioLimiterEnabled = _limiterToggle.IsOn;
        };
        _channelModeCombo.SelectionChanged += (_, _) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            // A SelectedIndex of -1 (no selection) clamps to 0, so the view model receives Stereo.
            int idx = Math.Clamp(_channelModeCombo.SelectedIndex, 0, 2);
            if (vm.AudioChannelModeIndex != idx) vm.AudioChannelModeIndex = idx;
        };
        _noiseGateSlider.ValueChanged += (_, e) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            int db = Math.Clamp((int)Math.Round(e.NewValue), -80, -20);
            // A value of -80 shows the "off" text, while -78 shows "-78 dB". The view model
            // receives the clamped integer in both cases.
            _noiseGateValText.Text = db <= -79 ? L10n.L("sidebar/ia/off") : db + " dB";
            if (vm.AudioNoiseGateDb != db) vm.AudioNoiseGateDb = db;
        };
        _recordDelaySlider.ValueChanged += (_, e) =>
        {
            if (_syncing || DataContext is not MainViewModel vm) return;
            int ms = Math.Clamp((int)Math.Round(e.NewValue), 0, 500);
            _recordDelayValText.Text = ms + " ms";
            if (vm.AudioRecordDelayMs != ms) vm.AudioRecordDelayMs = ms;
        };

        // The header rows are stored in fields as well as local variables so TakeAudioContent can
        // reach them later.
        var boostHdr = _boostHdrRow = HeaderValueRow(_audioBoostLabel, _audioBoostValText);
        var delayHdr = _delayHdrRow = HeaderValueRow(_audioDelayLabel, _audioDelayValText);
        var inGainHdr = _inGainHdrRow = HeaderValueRow(_inputGainLabel, _inputGainValText);
        var gateHdr = _gateHdrRow = HeaderValueRow(_noiseGateLabel, _noiseGateValText);
        var recDelayHdr = _recDelayHdrRow = HeaderValueRow(_recordDelayLabel, _recordDelayValText);
        // 監聽卡片「L / R」通道電平表
        var meterPanel = new StackPanel
        {
            Spacing = 3,
            Children = { HeaderValueRow(_stereoLabel, _stereoPeakText), _stereoLeftBar, _stereoRightBar },
        };
        // The order of children sets the on-screen order. TakeAudioContent inserts the track
        // header by index relative to the input gain row.
        var audioStack = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                _audioProHeader,
                _audioInputCombo,
                meterPanel,
                _audioMonitorToggle,
                _audioOutputCombo,
                _audioOutputDeviceText,
                boostHdr,
                _audioBoostSlider,
                _audioSoftClipTip,
                delayHdr,
                _audioDelaySlider,
                new Microsoft.UI.Xaml.Shapes.Rectangle().WithStyle("JDDividerStyle"),
                inGainHdr,
                _inputGainSlider,
                _limiterToggle,
                _channelModeCombo,
                gateHdr,
                _noiseGateSlider,
                recDelayHdr,
                _recordDelaySlider,
            },
        };
        _audioStack = audioStack;

        _audioCard = new Border
        {
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(8),
            Background = V21HubCoordinator.CardBrush(),
            BorderBrush = V21HubCoordinator.CardStrokeBrush(),
            BorderThickness = new Thickness(1),
            Child = audioStack,
        };

        // Both cards start inside this root. The Take methods empty and collapse the card borders
        // but leave them in the root.
        var root = new StackPanel { Spacing = 10 };
        root.Children.Add(_quickCapCard);
        root.Children.Add(_audioCard);
        Content = root;

        // A new DataContext moves the PropertyChanged subscription to the new view model and pulls
        // its values immediately.
        DataContextChanged += (_, _) => { Rebind(DataContext as MainViewModel); SyncFromViewModel(); };
        // Loading can happen more than once. Rebind's reference check prevents double
        // subscription, and Unloaded undoes the timer, view-model and language hookups.
        Loaded += (_, _) =>
        {
            Rebind(DataContext as MainViewModel);
            L10n.LanguageChanged += OnLanguageChanged;
            RefreshLabels();
            SyncFromViewModel();
            StartStereoMeterTimer();
        };
        Unloaded += (_, _) =>
        {
            StopStereoMeterTimer();
            Rebind(null);
            L10n.LanguageChanged -= OnLanguageChanged;
        };
    }

    /// <summary>
    /// The left element fills the star column and the right element sizes to its content in the
    /// auto column, so values sit flush right.
    /// </summary>
    private static Grid HeaderValueRow(FrameworkElement left, FrameworkElement right)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(left, 0);
        Grid.SetColumn(right, 1);
        g.Children.Add(left);
        g.Children.Add(right);
        return g;
    }

    /// <summary>监听卡片 L/R 电平表定时刷新（C ABI 轮询）。</summary>
    private void StartStereoMeterTimer()
    {
        // The timer is created on first use and reused afterwards.
        _stereoMeterTimer ??= DispatcherQueue.CreateTimer();
        _stereoMeterTimer.Interval = TimeSpan.FromMilliseconds(100);
        // Removing the handler before adding it keeps repeated starts from attaching the tick
        // handler twice. Removing a handler that was never attached does nothing.
        _stereoMeterTimer.Tick -= OnStereoMeterTick;
        _stereoMeterTimer.Tick += OnStereoMeterTick;
        _stereoMeterTimer.Start();
    }

    private void StopStereoMeterTimer() => _stereoMeterTimer?.Stop();

    private void OnStereoMeterTick(DispatcherQueueTimer sender, object args)
    {
        try
        {
            // The native call returns left and right levels plus two peak values. Levels are
            // scaled onto the 0 to 100 bar range; for example, 0.42 becomes 42.
            CaptureCore.cc_get_audio_stereo_levels(out var l, out var r, out var pl, out var pr);
            _stereoLeftBar.Value = Math.Clamp(l * 100.0, 0, 100);
            _stereoRightBar.Value = Math.Clamp(r * 100.0, 0, 100);
            float peak = Math.Max(pl, pr);
            // A peak of 0.5 gives 20 × log10(0.5) ≈ -6.02, shown as "-6.0 dB". Peaks at or below
            // 0.0001 (-80 dB) are shown as "-∞ dB".
            double db = peak > 0.0001f ? Math.Round(20 * Math.Log10(peak), 1) : -60.0;
            _stereoPeakText.Text = peak > 0.0001f ? $"{db:F1} dB" : "-∞ dB";
        }
        catch
        {
            // level reading is best-effort
        }
    }

    /// <summary>
    /// Swaps the PropertyChanged subscription from the old view model to the new one. Passing the
    /// same instance is a no-op; passing null only unsubscribes.
    /// </summary>
    private void Rebind(MainViewModel? next)
    {
        if (ReferenceEquals(_observedVm, next)) return;
        if (_observedVm != null) _observedVm.PropertyChanged -= OnViewModelPropertyChanged;
        _observedVm = next;
        if (_observedVm != null) _observedVm.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these property names trigger a resync, and any one of them resyncs every control.
        // The work is queued on the dispatcher and skipped if the control is no longer loaded when
        // it runs.
        if (e.PropertyName is nameof(MainViewModel.AvailableFormats)
            or nameof(MainViewModel.SelectedFormat)
            or nameof(MainViewModel.AvailableFpsOptions)
            or nameof(MainViewModel.SelectedFpsOption)
            or nameof(MainViewModel.AvailablePixelFormats)
            or nameof(MainViewModel.SelectedPixelFormat)
            or nameof(MainViewModel.AudioDevices)
            or nameof(MainViewModel.SelectedAudioDevice)
            or nameof(MainViewModel.AudioRenderDevices)
            or nameof(MainViewModel.SelectedAudioRenderDevice)
            or nameof(MainViewModel.IsAudioPassthroughEnabled)
            or nameof(MainViewModel.MonitorBoostPercent)
            or nameof(MainViewModel.AudioMonitorDelayMs)
            or nameof(MainViewModel.AudioInputGainPercent)
            or nameof(MainViewModel.AudioLimiterEnabled)
            or nameof(MainViewModel.AudioChannelModeIndex)
            or nameof(MainViewModel.AudioNoiseGateDb)
            or nameof(MainViewModel.AudioRecordDelayMs)
            or nameof(MainViewModel.MonitorRenderDeviceDisplayName)
            or nameof(MainViewModel.IsRecording))
            DispatcherQueue.TryEnqueue(() => { if (IsLoaded) SyncFromViewModel(); });
    }

    private void OnLanguageChanged() => DispatcherQueue.TryEnqueue(() =>
    {
        // The language event can fire while unloaded, so the queued refresh is skipped in that
        // case.
        if (!IsLoaded) return;
        RefreshLabels();
        SyncFromViewModel();
    });

    /// <summary>
    /// Sets every localized text. It must run after _audioDetached changes, because the detached
    /// branch overwrites some texts set earlier in this method.
    /// </summary>
    private void RefreshLabels()
    {
        _quickCapHeader.Text = L10n.L("v21_pro/quick_capture_header");
        _quickResCombo.Header = L10n.L("v21_pro/quick_res_label");
        _quickFpsCombo.Header = L10n.L("v21_pro/quick_fps_label");
        // 格式標頭加說明提示
        _quickPixCombo.Header = JDInfoTip.Header(L10n.L("v21_pro/quick_pix_label"), L10n.L("win/tip/capture_pixel_format"));
        _audioProHeader.Text = L10n.L("v21_pro/audio_pro_header");
        _audioInputCombo.Header = L10n.L("v21_pro/audio_input_label");
        _audioOutputCombo.Header = L10n.L("audio/output_device");
        _audioMonitorToggle.Header = L10n.L("v21_pro/audio_monitor_toggle");
        _audioBoostLabel.Text = L10n.L("v21_pro/audio_boost_label");
        _audioSoftClipTip.Text = L10n.L("v21_pro/audio_boost_softclip_tip");
        _audioDelayLabel.Text = L10n.L("v21_pro/audio_delay_label");
        _inputGainLabel.Text = L10n.L("audio/input_gain");
        _limiterToggle.Header = L10n.L("audio/limiter");
        _channelModeCombo.Header = L10n.L("audio/channel_mode");
        _noiseGateLabel.Text = L10n.L("audio/noise_gate");
        _recordDelayLabel.Text = L10n.L("audio/sync_offset_record");
        if (_audioDetached)
        {
            _stereoLabel.Text = L10n.L("win/audio/meter_label");
            _audioBoostLabel.Text = L10n.L("win/audio/monitor_volume");
            _recordTrackHeader.Text = L10n.L("win/audio/record_track_header");
            foreach (var (btn, key) in _audioTips) JDInfoTip.SetTip(btn, L10n.L(key));
            JDInfoTip.SetHeader(_limiterToggle, L10n.L("audio/limiter"), L10n.L("win/tip/audio_limiter"));
            JDInfoTip.SetHeader(_channelModeCombo, L10n.L("audio/channel_mode"), L10n.L("win/tip/audio_channel"));
        }
    }

    private void SyncFromViewModel()
    {
        // Without a MainViewModel DataContext, the controls keep their current values.
        if (DataContext is not MainViewModel vm) return;
        // The flag is cleared in finally so that an exception while assigning cannot leave every
        // change handler disabled.
        _syncing = true;
        try
        {
            // ItemsSource is assigned before SelectedItem so the selected object is already in the
            // list being selected from.
            _quickResCombo.ItemsSource = vm.AvailableFormats;
            _quickResCombo.SelectedItem = vm.SelectedFormat;
            _quickResCombo.IsEnabled = !vm.IsRecording;
            _quickFpsCombo.ItemsSource = vm.AvailableFpsOptions;
            _quickFpsCombo.SelectedItem = vm.SelectedFpsOption;
            _quickFpsCombo.IsEnabled = !vm.IsRecording;
            _quickPixCombo.ItemsSource = vm.AvailablePixelFormats;
            _quickPixCombo.SelectedItem = vm.SelectedPixelFormat;
            // Format choices are locked while recording. Pixel format is also disabled when the
            // view model offers no pixel formats.
            _quickPixCombo.IsEnabled = !vm.IsRecording && vm.AvailablePixelFormats.Count > 0;

            _audioInputCombo.ItemsSource = vm.AudioDevices;
            _audioInputCombo.SelectedItem = vm.SelectedAudioDevice;
            _audioOutputCombo.ItemsSource = vm.AudioRenderDevices;
            _audioOutputCombo.SelectedItem = vm.SelectedAudioRenderDevice;
            _audioMonitorToggle.IsOn = vm.IsAudioPassthroughEnabled;
            // Builds the output device line from a localized label and the view model's display
            // name. This text block starts collapsed.
            _audioOutputDeviceText.Text = L10n.L("v21_pro/audio_output_label") + ": " + vm.MonitorRenderDeviceDisplayName;
            _audioBoostSlider.Value = vm.MonitorBoostPercent;
            _audioBoostValText.Text = vm.MonitorBoostPercent + "%";
            _audioSoftClipTip.Visibility = vm.MonitorBoostPercent > 100 ? Visibility.Visible : Visibility.Collapsed;
            _audioDelaySlider.Value = vm.AudioMonitorDelayMs;
            _audioDelayValText.Text = vm.AudioMonitorDelayMs + " ms";
            _inputGainSlider.Value = vm.AudioInputGainPercent;
            _inputGainValText.Text = vm.AudioInputGainPercent + "%";
            _limiterToggle.IsOn = vm.AudioLimiterEnabled;
            // The index is clamped to the three channel mode items, so an out-of-range view-model
            // value selects the nearest end.
            _channelModeCombo.SelectedIndex = Math.Clamp(vm.AudioChannelModeIndex, 0, 2);
            _noiseGateSlider.Value = vm.AudioNoiseGateDb;
            _noiseGateValText.Text = vm.AudioNoiseGateDb <= -79 ? L10n.L("sidebar/ia/off") : vm.AudioNoiseGateDb + " dB";
            _recordDelaySlider.Value = vm.AudioRecordDelayMs;
            _recordDelayValText.Text = vm.AudioRecordDelayMs + " ms";
        }
        finally
        {
            _syncing = false;
        }
    }

    /// <summary>
    /// Wide places the three combos side by side on row 0. Narrow gives resolution all three
    /// columns on row 0, with frame rate spanning columns 0 and 1 and pixel format in column 2 on
    /// row 1.
    /// </summary>
    private void ApplyQuickFormatLayout(Grid grid, bool wide)
    {
        if (wide)
        {
            Grid.SetRow(_quickResCombo, 0); Grid.SetColumn(_quickResCombo, 0); Grid.SetColumnSpan(_quickResCombo, 1);
            Grid.SetRow(_quickFpsCombo, 0); Grid.SetColumn(_quickFpsCombo, 1); Grid.SetColumnSpan(_quickFpsCombo, 1);
            Grid.SetRow(_quickPixCombo, 0); Grid.SetColumn(_quickPixCombo, 2); Grid.SetColumnSpan(_quickPixCombo, 1);
        }
        else
        {
            Grid.SetRow(_quickResCombo, 0); Grid.SetColumn(_quickResCombo, 0); Grid.SetColumnSpan(_quickResCombo, 3);
            Grid.SetRow(_quickFpsCombo, 1); Grid.SetColumn(_quickFpsCombo, 0); Grid.SetColumnSpan(_quickFpsCombo, 2);
            Grid.SetRow(_quickPixCombo, 1); Grid.SetColumn(_quickPixCombo, 2); Grid.SetColumnSpan(_quickPixCombo, 1);
        }
        // In wide mode, the empty second row gets zero height and zero row spacing so it adds no
        // gap below the combos.
        grid.RowDefinitions[1].Height = wide ? new GridLength(0) : GridLength.Auto;
        grid.RowSpacing = wide ? 0 : 6;
    }
}
