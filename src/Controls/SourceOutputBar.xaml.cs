/*
 * Shows a bottom-of-preview information bar that, while capture runs outside director and game
 * modes, polls capture, enhancement and GPU telemetry on a 500 ms timer. It renders the data
 * either as a collapsed status line with pills or as an expanded three-section detail grid with
 * sparkline charts. Refresh is the single path: CollectFacts builds a snapshot from the view model
 * and static services, each rolling series gets one sample, InfoPanelBuilder turns the facts into
 * rows and badges, and the pills, rows and charts are rebuilt from them. Clicking a chart opens a
 * larger, hoverable version in a dialog, which Refresh keeps redrawing while it is open.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelvoNor.Controls;

/// <summary>
/// Preview-bottom Information panel shell. It owns only presentation state and
/// preview-local chart history; it persists its expanded state through
/// <see cref="SidebarExpansionStore"/> and the main window passes the main view model in.
/// </summary>
public sealed partial class SourceOutputBar : UserControl
{
    /// <summary>
    /// Compared against ActualWidth in ApplyResponsiveLayout; a width of 0 (not yet measured) never
    /// counts as narrow, so e.g. 700 stacks while 760 and 0 both use three columns.
    /// </summary>
    public const double CompactBelowWidth = 760;

    /// <summary>
    /// Read once when the field initializer on _expanded runs and written on every toggle, so the
    /// panel reopens in its last state.
    /// </summary>
    private const string ExpandedKey = "info.expanded";
    /// <summary>
    /// Used as the fixed reference line for the GPU load chart; with warnAbove set, a latest sample
    /// of 86 turns the line to the warning colour while 85 does not.
    /// </summary>
    private const double GpuLoadWarnThreshold = 85;

    /// <summary>
    /// Created on the first load and reused on later loads; it is stopped on unload but never
    /// recreated.
    /// </summary>
    private DispatcherTimer? _timer;
    private MainViewModel? _vm;
    /// <summary>
    /// Each series keeps 120 samples. At one sample per 500 ms tick that is about 60 seconds, but
    /// expand clicks, language changes and a new view model also call Refresh and add a sample
    /// each.
    /// </summary>
    private readonly RollingSeries _gpuSeries = new(120);
    private readonly RollingSeries _fpsSeries = new(120);
    private readonly RollingSeries _gpuLoadSeries = new(120);
    private bool _expanded = SidebarExpansionStore.IsExpanded(ExpandedKey);
    /// <summary>
    /// The budget and nominal fps from the latest refresh are cached so size-change redraws and the
    /// dialog can draw reference lines without collecting new facts.
    /// </summary>
    private double _lastBudget;
    private double _lastNominalFps;
    /// <summary>
    /// Kept only for the dialog's GPU sub-info line (name, VRAM, temperature, encoder).
    /// </summary>
    private InfoPanelFacts _lastFacts = new();
    /// <summary>
    /// Fallback width for DrawChart when a canvas has not been measured yet; ApplyResponsiveLayout
    /// replaces it with the computed chart width.
    /// </summary>
    private double _lastChartWidth = 220;
    /// <summary>
    /// Null until the first layout pass, so the first ApplyResponsiveLayout call always builds the
    /// grid definitions.
    /// </summary>
    private bool? _isNarrowLayout;
    // Height freeze: while expanded, the detail area may grow when a later
    // refresh produces more content, but it never shrinks below the tallest
    // height rendered so far, so the preview above the bottom-anchored panel
    // does not move. Collapsing the panel releases the freeze.
    private double _sessionMaxDetailHeight = 0;
    /// <summary>
    /// Non-null only while the enlarged-chart dialog is open; Refresh invokes it so the dialog
    /// follows live data, and OpenEnlargedChartAsync refuses to open a second dialog while it is
    /// set.
    /// </summary>
    private Action? _activeModalRefresh;

    public SourceOutputBar()
    {
        InitializeComponent();

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        SizeChanged += OnSizeChanged;
        DetailGrid.SizeChanged += OnDetailGridSizeChanged;
        // Each chart canvas redraws only its own series when resized, using the cached reference
        // values instead of collecting new facts.
        GpuChart.SizeChanged += (_, _) => RedrawSingleSparkline(ChartKind.GpuTimeMs);
        FpsChart.SizeChanged += (_, _) => RedrawSingleSparkline(ChartKind.Fps);
        GpuLoadChart.SizeChanged += (_, _) => RedrawSingleSparkline(ChartKind.GpuLoadPercent);

        // Advisor changes re-render the chip straight away rather than waiting for the next timer
        // tick.
        PerformanceAdvisor.Changed += RenderPerfAdviceChip;
    }

    /// <summary>
    /// Renders the collapsed-bar advice chip. Null or empty text hides the chip;
    /// it only reacts to clicks while there is advice to act on.
    /// </summary>
    private void RenderPerfAdviceChip()
    {
        string? text = PerformanceAdvisor.ChipText(PerformanceAdvisor.Current);
        PerfAdviceChipText.Text = text ?? string.Empty;
        PerfAdviceChip.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        AutomationProperties.SetName(PerfAdviceChip, text ?? string.Empty);
        // Visibility follows the chip text, but clicks follow the advice kind, so text shown with
        // kind None is visible yet not clickable.
        PerfAdviceChip.IsHitTestVisible = PerformanceAdvisor.Current.Kind != PerfAdviceKind.None;
    }

    private void OnPerfAdviceChipClick(object sender, RoutedEventArgs e)
    {
        // Chip advice expands into the banner; the four listed kinds call Restore; None and any
        // kind not listed do nothing.
        switch (PerformanceAdvisor.Current.Kind)
        {
            case PerfAdviceKind.Chip:
                PerformanceAdvisor.ExpandBanner();
                break;
            case PerfAdviceKind.Banner:
            case PerfAdviceKind.AutoLowered:
            case PerfAdviceKind.RestoreOffer:
            case PerfAdviceKind.GpuError:
                PerformanceAdvisor.Restore();
                break;
        }
    }

    /// <summary>
    /// Setting this before the control is loaded only stores it, because OnLoaded refreshes anyway;
    /// setting null makes CollectFacts report not visible, which collapses the bar and clears the
    /// chart history.
    /// </summary>
    public MainViewModel? ViewModel
    {
        get => _vm;
        set
        {
            _vm = value;
            if (IsLoaded) Refresh();
        }
    }

    // Chart copy is intentionally bar-local so the existing zh-CN/en-US translation
    // file stays untouched; fall back to Chinese in languages without those keys.
    private static string Lt(string key, string fallback)
    {
        // A lookup that returns its own key unchanged is treated as missing, so the fallback is
        // shown instead of the raw key path.
        string value = L10n.L(key);
        return string.Equals(value, key, StringComparison.Ordinal) ? fallback : value;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Subscribed on every load and removed in OnUnloaded, so a control that is loaded,
        // unloaded and loaded again holds one subscription at a time.
        L10n.LanguageChanged += OnLanguageChanged;
        ApplyLabels();
        _timer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        // Removing the handler before adding it keeps exactly one OnTick attached to the reused
        // timer across repeated loads.
        _timer.Tick -= OnTick;
        _timer.Tick += OnTick;
        _timer.Start();
        // An immediate refresh fills the bar before the first tick, 500 ms later.
        Refresh();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        // Only the timer is stopped; the series keep their samples, so charts continue from the
        // old history after a reload.
        _timer?.Stop();
    }

    private void OnTick(object? sender, object e) => Refresh();

    private void OnLanguageChanged()
    {
        // The update is posted to the control's dispatcher queue so the labels are changed on the
        // UI thread; the IsLoaded check drops a post that arrives after unload.
        _ = DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
        {
            if (!IsLoaded) return;
            ApplyLabels();
            Refresh();
        });
    }

    private void ApplyLabels()
    {
        SourceHeader.Text = L10n.L("sidebar/ia/info/source");
        ProcessingHeader.Text = L10n.L("sidebar/ia/info/processing");
        OutputHeader.Text = L10n.L("sidebar/ia/info/output_system");
        GpuChartTitle.Text = L10n.L("sidebar/ia/info/chart_gpu");
        FpsChartTitle.Text = L10n.L("sidebar/ia/info/chart_fps");
        // Only the GPU-load title and the enlarge hint go through Lt with a built-in fallback; the
        // other headers use plain L10n lookups.
        GpuLoadChartTitle.Text = Lt("sidebar/ia/info/chart_gpu_load", "GPU 占用（%）");
        string enlargeHint = Lt("sidebar/ia/info/chart_enlarge", "点击放大");
        GpuChartEnlargeHint.Text = enlargeHint;
        FpsChartEnlargeHint.Text = enlargeHint;
        GpuLoadChartEnlargeHint.Text = enlargeHint;
        AutomationProperties.SetName(this, L10n.L("win/sidebar/info/name"));
    }

    private void OnExpandClick(object sender, RoutedEventArgs e)
    {
        // Toggling only flips the flag; the Refresh below applies the new detail visibility,
        // chevron and caption, and also adds a sample to each series.
        _expanded = !_expanded;
        // Collapsing releases the height freeze (see _sessionMaxDetailHeight)
        // so the next expand can settle at its own content height.
        if (!_expanded)
            ResetDetailMinHeight();
        SidebarExpansionStore.Set(ExpandedKey, _expanded);
        Refresh();
    }

    /// <summary>
    /// The returned task is discarded; the dialog runs on its own and a second click while it is
    /// open returns early.
    /// </summary>
    private void OnGpuChartClick(object sender, RoutedEventArgs e)
        => _ = OpenEnlargedChartAsync(ChartKind.GpuTimeMs);

    private void OnFpsChartClick(object sender, RoutedEventArgs e)
        => _ = OpenEnlargedChartAsync(ChartKind.Fps);

    private void OnGpuLoadChartClick(object sender, RoutedEventArgs e)
        => _ = OpenEnlargedChartAsync(ChartKind.GpuLoadPercent);

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        => ApplyResponsiveLayout();

    /// <summary>
    /// Grows the frozen minimum only, for example heights 180, then 150, then 200 give MinHeight
    /// 180, 180, 200. Size changes while collapsed or hidden are ignored so they cannot set the
    /// freeze.
    /// </summary>
    private void OnDetailGridSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!_expanded || Visibility != Visibility.Visible) return;
        if (e.NewSize.Height > _sessionMaxDetailHeight)
        {
            _sessionMaxDetailHeight = e.NewSize.Height;
            DetailGrid.MinHeight = _sessionMaxDetailHeight;
        }
    }

    /// <summary>
    /// Releases the height freeze (see <see cref="_sessionMaxDetailHeight"/>).
    /// </summary>
    private void ResetDetailMinHeight()
    {
        _sessionMaxDetailHeight = 0;
        DetailGrid.MinHeight = 0;
    }

    /// <summary>
    /// Below <see cref="CompactBelowWidth"/> the Source / Processing / Output
    /// sections and the charts are stacked vertically; otherwise they sit side
    /// by side in three columns. Charts are redrawn when their width changes.
    /// </summary>
    private void ApplyResponsiveLayout()
    {
        // Example: 700 wide is narrow, 760 or more is wide, and an unmeasured 0 counts as wide.
        bool narrow = ActualWidth > 0 && ActualWidth < CompactBelowWidth;
        // Grid definitions and cell assignments are rebuilt only when the narrow flag flips; the
        // height freeze is released first because the other arrangement has a different natural
        // height.
        if (_isNarrowLayout != narrow)
        {
            _isNarrowLayout = narrow;
            ResetDetailMinHeight();
            DetailGrid.ColumnDefinitions.Clear();
            DetailGrid.RowDefinitions.Clear();
            ChartsPanel.ColumnDefinitions.Clear();
            ChartsPanel.RowDefinitions.Clear();

            if (narrow)
            {
                DetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Four auto rows hold the Source, Processing and Output sections and then the
                // charts panel.
                for (int i = 0; i < 4; i++)
                    DetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetRow(SourceSection, 0);
                Grid.SetColumn(SourceSection, 0);
                Grid.SetRow(ProcessingSection, 1);
                Grid.SetColumn(ProcessingSection, 0);
                Grid.SetRow(OutputSection, 2);
                Grid.SetColumn(OutputSection, 0);

                Grid.SetRow(ChartsPanel, 3);
                Grid.SetColumn(ChartsPanel, 0);
                Grid.SetColumnSpan(ChartsPanel, 1);

                ChartsPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                for (int i = 0; i < 3; i++)
                    ChartsPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetRow(GpuChartButton, 0);
                Grid.SetColumn(GpuChartButton, 0);
                Grid.SetRow(FpsChartButton, 1);
                Grid.SetColumn(FpsChartButton, 0);
                Grid.SetRow(GpuLoadChartButton, 2);
                Grid.SetColumn(GpuLoadChartButton, 0);
            }
            else
            {
                // Three equal star columns carry the sections in row 0, and row 1 holds the charts
                // panel spanning all three columns.
                for (int i = 0; i < 3; i++)
                    DetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                for (int i = 0; i < 2; i++)
                    DetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetRow(SourceSection, 0);
                Grid.SetColumn(SourceSection, 0);
                Grid.SetRow(ProcessingSection, 0);
                Grid.SetColumn(ProcessingSection, 1);
                Grid.SetRow(OutputSection, 0);
                Grid.SetColumn(OutputSection, 2);

                Grid.SetRow(ChartsPanel, 1);
                Grid.SetColumn(ChartsPanel, 0);
                Grid.SetColumnSpan(ChartsPanel, 3);

                for (int i = 0; i < 3; i++)
                    ChartsPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                ChartsPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Grid.SetRow(GpuChartButton, 0);
                Grid.SetColumn(GpuChartButton, 0);
                Grid.SetRow(FpsChartButton, 0);
                Grid.SetColumn(FpsChartButton, 1);
                Grid.SetRow(GpuLoadChartButton, 0);
                Grid.SetColumn(GpuLoadChartButton, 2);
            }
        }

        // Estimated chart width: narrow uses the width minus 48 (at least 120); wide splits the
        // width minus 72 in three (at least 140). For example 600 gives 552 and 1000 gives about
        // 309.3.
        double chartWidth = narrow ? Math.Max(120, ActualWidth - 48) : Math.Max(140, (ActualWidth - 72) / 3.0);
        // Changes of half a pixel or less are ignored; the width is still recorded while
        // collapsed, but charts are redrawn only when they are on screen.
        if (ActualWidth > 0 && Math.Abs(chartWidth - _lastChartWidth) > 0.5)
        {
            _lastChartWidth = chartWidth;
            if (_expanded && IsLoaded && Visibility == Visibility.Visible)
                RedrawAllSparklines();
        }
    }

    /// <summary>
    /// The translator handed to InfoPanelBuilder. Without arguments, the listed keys go through Lt
    /// with an empty fallback, so an untranslated key yields empty text instead of its path, and
    /// all other keys use plain L10n.L. With arguments it always formats through L10n.L and has no
    /// fallback.
    /// </summary>
    private static string T(string key, params object?[] args)
    {
        if (args.Length == 0)
        {
            string copy = key switch
            {
                "sidebar/ia/info/gpu_device" => Lt(key, ""),
                "sidebar/ia/info/gpu_load" => Lt(key, ""),
                "sidebar/ia/info/gpu_vram" => Lt(key, ""),
                "sidebar/ia/info/gpu_temp" => Lt(key, ""),
                "sidebar/ia/info/gpu_encoder" => Lt(key, ""),
                "sidebar/ia/info/drop_ratio" => Lt(key, ""),
                "sidebar/ia/info/audio_sync" => Lt(key, ""),
                "sidebar/ia/info/pill_source" => Lt(key, ""),
                "sidebar/ia/info/pill_enhanced" => Lt(key, ""),
                "sidebar/ia/info/pill_passthrough" => Lt(key, ""),
                _ => L10n.L(key)
            };
            return copy;
        }
        return L10n.L(key, args);
    }

    private void Refresh()
    {
        InfoPanelFacts facts = CollectFacts(out bool visible);
        // While hidden the bar collapses, drops the height freeze and clears all three series, so
        // charts restart empty when capture becomes visible again.
        if (!visible)
        {
            Visibility = Visibility.Collapsed;
            ResetDetailMinHeight();
            _gpuSeries.Clear();
            _fpsSeries.Clear();
            _gpuLoadSeries.Clear();
            return;
        }
        Visibility = Visibility.Visible;
        _lastFacts = facts;
        var core = facts.Core;
        // A GPU-time sample counts only while the summary state is Running and the p95 exceeds
        // 0.01 ms; otherwise a NaN sample is pushed instead of skipping the tick, so idle time
        // still advances the window.
        bool active = SourceOutputSummary.ResolveState(core) == SourceOutputState.Running;
        _gpuSeries.Add(active && core.GpuP95Ms > 0.01 ? core.GpuP95Ms : double.NaN);
        // Source-fps is meaningful only while a capture is actually producing
        // frames. Leaving the old measurement in the rolling series makes an
        // idle/buffering panel show a fake "healthy" realtime line.
        _fpsSeries.Add(core.HasSignal && core.MeasuredFps > 0.5 ? core.MeasuredFps : double.NaN);
        // GPU load is pushed only when telemetry gives a finite number; a missing reading also
        // becomes NaN.
        _gpuLoadSeries.Add(facts.GpuUsagePercent is double gpu && double.IsFinite(gpu) ? gpu : double.NaN);
        // Cached for the size-change and dialog redraws, which run without fresh facts.
        _lastBudget = core.BudgetMs;
        _lastNominalFps = core.NominalFps;

        InfoPanelModel model = InfoPanelBuilder.Build(facts, T);
        CollapsedTelemetryBadges badges = InfoPanelBuilder.BuildCollapsedBadges(facts, T);
        CompactText.Text = model.CollapsedLine;
        // Dot colour: no signal gives the secondary text colour, otherwise the builder's collapsed
        // warning flag picks warning over success.
        StatusDot.Fill = !core.HasSignal ? JDThemeBrushes.TextSecondary :
            model.CollapsedWarn ? JDThemeBrushes.Warning : JDThemeBrushes.Success;
        ExpandText.Text = L10n.L(_expanded ? "sidebar/ia/info/collapse" : "sidebar/ia/info/expand");
        ExpandChevron.Glyph = _expanded ? "\uE70D" : "\uE70E";
        RenderCollapsedBadges(badges);

        DetailGrid.Visibility = _expanded ? Visibility.Visible : Visibility.Collapsed;
        if (_expanded)
        {
            // Runs on every expanded refresh so a width change that happened while collapsed is
            // applied now; it only rebuilds definitions when the narrow flag actually changes.
            ApplyResponsiveLayout();
            FillRows(SourceRows, model.Source);
            FillRows(ProcessingRows, model.Processing);
            FillRows(OutputRows, model.Output);
            UpdateHealthPills(facts, model);
            RedrawAllSparklines();
            // ActualHeight still reflects the previous layout pass, not the rows just filled; the
            // new height is picked up by OnDetailGridSizeChanged after layout.
            if (DetailGrid.ActualHeight > _sessionMaxDetailHeight)
            {
                _sessionMaxDetailHeight = DetailGrid.ActualHeight;
                DetailGrid.MinHeight = _sessionMaxDetailHeight;
            }
        }
        else
        {
            ResetDetailMinHeight();
        }
        AutomationProperties.SetHelpText(this, model.CollapsedLine);
        // The dialog is refreshed last so it already shows the samples just added.
        _activeModalRefresh?.Invoke();
    }

    /// <summary>
    /// Rebuilt from scratch each refresh. Without signal only a muted source pill is shown;
    /// otherwise the order is source pill, arrow icon, output pill (accent colours when enhanced),
    /// one pill per module, then the GPU stat, P95 and recording chips, each skipped when its text
    /// is empty.
    /// </summary>
    private void RenderCollapsedBadges(CollapsedTelemetryBadges badges)
    {
        CollapsedPillsPanel.Children.Clear();
        if (!badges.HasSignal)
        {
            CollapsedPillsPanel.Children.Add(CreatePill(
                badges.SourceSpec, null,
                JDThemeBrushes.SurfaceSubtle, JDThemeBrushes.Stroke, JDThemeBrushes.TextSecondary));
            return;
        }
        CollapsedPillsPanel.Children.Add(CreatePill(
            badges.SourceSpec, badges.SourceTag,
            JDThemeBrushes.SurfaceSubtle, JDThemeBrushes.Stroke,
            JDThemeBrushes.TextPrimary, JDThemeBrushes.Divider, JDThemeBrushes.TextSecondary));
        var arrow = new FontIcon { Glyph = "\uE72A", FontSize = 10, Foreground = JDThemeBrushes.TextSecondary, VerticalAlignment = VerticalAlignment.Center };
        CollapsedPillsPanel.Children.Add(arrow);
        var outBg = badges.IsEnhanced ? JDThemeBrushes.AccentSubtle : JDThemeBrushes.SurfaceSubtle;
        var outBorder = badges.IsEnhanced ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        var outFg = badges.IsEnhanced ? JDThemeBrushes.TextPrimary : JDThemeBrushes.TextSecondary;
        var outTagBg = badges.IsEnhanced ? JDThemeBrushes.Accent : JDThemeBrushes.Divider;
        var outTagFg = badges.IsEnhanced ? JDThemeBrushes.OnAccent : JDThemeBrushes.TextSecondary;
        CollapsedPillsPanel.Children.Add(CreatePill(
            badges.OutputSpec, badges.OutputTag, outBg, outBorder, outFg, outTagBg, outTagFg));
        foreach (string module in badges.Modules)
        {
            CollapsedPillsPanel.Children.Add(CreatePill(
                module, null,
                JDThemeBrushes.SurfaceSubtle, JDThemeBrushes.Divider, JDThemeBrushes.TextSecondary));
        }
        if (!string.IsNullOrEmpty(badges.GpuStatChip))
        {
            CollapsedPillsPanel.Children.Add(CreatePill(
                badges.GpuStatChip, null,
                badges.GpuStatWarn ? JDThemeBrushes.WarningSubtle : JDThemeBrushes.SurfaceSubtle,
                badges.GpuStatWarn ? JDThemeBrushes.Warning : JDThemeBrushes.Divider,
                badges.GpuStatWarn ? JDThemeBrushes.Warning : JDThemeBrushes.TextPrimary));
        }
        if (!string.IsNullOrEmpty(badges.P95Chip))
        {
            CollapsedPillsPanel.Children.Add(CreatePill(
                badges.P95Chip, null,
                badges.P95Warn ? JDThemeBrushes.WarningSubtle : JDThemeBrushes.SuccessSubtle,
                badges.P95Warn ? JDThemeBrushes.Warning : JDThemeBrushes.Divider,
                badges.P95Warn ? JDThemeBrushes.Warning : JDThemeBrushes.Success));
        }
        if (!string.IsNullOrEmpty(badges.RecordingChip))
        {
            CollapsedPillsPanel.Children.Add(CreatePill(
                badges.RecordingChip, null,
                badges.IsRecordingActive ? JDThemeBrushes.DangerSubtle : JDThemeBrushes.SurfaceSubtle,
                badges.IsRecordingActive ? JDThemeBrushes.Record : JDThemeBrushes.Divider,
                badges.IsRecordingActive ? JDThemeBrushes.Danger : JDThemeBrushes.TextSecondary,
                leadingDot: badges.IsRecordingActive ? JDThemeBrushes.Record : null));
        }
    }

    /// <summary>
    /// Builds a capsule: optional dot, optional tag, then the text, in that order. A corner radius
    /// of 999 exceeds any pill height, which fully rounds both ends. Missing tag brushes fall back
    /// to the divider background and primary text colour, and empty text adds no text block.
    /// </summary>
    private static Border CreatePill(string text, string? tag, Brush bg, Brush border, Brush fg,
        Brush? tagBg = null, Brush? tagFg = null, Brush? leadingDot = null)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5, VerticalAlignment = VerticalAlignment.Center };
        if (leadingDot is not null)
        {
            row.Children.Add(new Microsoft.UI.Xaml.Shapes.Ellipse
            {
                Width = 6,
                Height = 6,
                Fill = leadingDot,
                VerticalAlignment = VerticalAlignment.Center
            });
        }
        if (!string.IsNullOrEmpty(tag))
        {
            var tagBorder = new Border
            {
                Background = tagBg ?? JDThemeBrushes.Divider,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = JDStyles.WithStyle(new TextBlock
                {
                    Text = tag,
                    Foreground = tagFg ?? JDThemeBrushes.TextPrimary
                }, "JDMicroTextStyle")
            };
            row.Children.Add(tagBorder);
        }
        if (!string.IsNullOrEmpty(text))
        {
            var specBlock = JDStyles.WithStyle(new TextBlock
            {
                Text = text,
                Foreground = fg,
                VerticalAlignment = VerticalAlignment.Center
            }, "JDCaptionTextStyle");
            // Tabular numerals keep each digit the same width, so the pill does not jitter as
            // values change every tick.
            Microsoft.UI.Xaml.Documents.Typography.SetNumeralAlignment(specBlock, Microsoft.UI.Xaml.FontNumeralAlignment.Tabular);
            row.Children.Add(specBlock);
        }
        return new Border
        {
            Background = bg,
            BorderBrush = border,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(999),
            Padding = new Thickness(7, 2, 7, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Child = row
        };
    }

    private void UpdateHealthPills(InfoPanelFacts facts, InfoPanelModel model)
    {
        // Source warns when the signal itself is flagged or any source row is flagged.
        bool sourceWarn = facts.SignalWarn || model.Source.Any(r => r.Warn);
        SetHealthPill(SourceHealthPill, SourceHealthText,
            facts.Core.HasSignal,
            sourceWarn,
            sourceWarn ? Lt("sidebar/ia/info/health_warn", "注意") : Lt("sidebar/ia/info/health_ok", "健康"));
        bool processingActive = SourceOutputSummary.ResolveState(facts.Core) == SourceOutputState.Running;
        bool processingWarn = model.Processing.Any(r => r.Warn);
        // When processing is not Running the pill reads as passthrough, but its colour still
        // follows the processing rows' warning flags.
        SetHealthPill(ProcessingHealthPill, ProcessingHealthText,
            facts.Core.HasSignal,
            processingWarn,
            !processingActive
                ? Lt("sidebar/ia/info/pill_passthrough", "原画直通")
                : (processingWarn ? Lt("sidebar/ia/info/health_warn", "注意") : Lt("sidebar/ia/info/health_ok", "健康")));
        // While recording, row warnings are ignored and the pill shows the recording label in
        // danger colours; all three pills are hidden without a signal.
        bool outputWarn = model.Output.Any(r => r.Warn && !facts.Recording);
        string outputPillText = facts.Recording
            ? Lt("sidebar/ia/info/recording", "录制")
            : (outputWarn ? Lt("sidebar/ia/info/health_warn", "注意") : Lt("sidebar/ia/info/health_ok", "健康"));
        SetHealthPill(OutputHealthPill, OutputHealthText,
            facts.Core.HasSignal,
            outputWarn, outputPillText, danger: facts.Recording);
    }

    /// <summary>
    /// danger = true (recording in progress) renders danger colors
    /// instead of warning — same shape/position so layout never
    /// shifts when recording flips state.
    /// </summary>
    private static void SetHealthPill(Border pill, TextBlock label, bool visible, bool warn, string text, bool danger = false)
    {
        // Whitespace-only text hides the pill just like a missing signal does.
        if (!visible || string.IsNullOrWhiteSpace(text))
        {
            pill.Visibility = Visibility.Collapsed;
            return;
        }
        pill.Visibility = Visibility.Visible;
        label.Text = text;
        if (danger)
        {
            pill.Background = JDThemeBrushes.DangerSubtle;
            label.Foreground = JDThemeBrushes.Danger;
            return;
        }
        pill.Background = warn ? JDThemeBrushes.WarningSubtle : JDThemeBrushes.SuccessSubtle;
        label.Foreground = warn ? JDThemeBrushes.Warning : JDThemeBrushes.Success;
    }

    private static void FillRows(Grid grid, IReadOnlyList<InfoPanelRow> rows)
    {
        // The two columns (auto-sized labels, star-sized values) are created once; row definitions
        // are then grown or trimmed to match the row count, and all cells are rebuilt on every
        // call.
        if (grid.ColumnDefinitions.Count == 0)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        while (grid.RowDefinitions.Count < rows.Count)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        while (grid.RowDefinitions.Count > rows.Count)
            grid.RowDefinitions.RemoveAt(grid.RowDefinitions.Count - 1);
        grid.Children.Clear();
        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            TextBlock label = JDStyles.WithStyle(new TextBlock
            {
                Text = row.Label,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            }, "JDCaptionSecondaryTextStyle");
            Grid.SetRow(label, i);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);

            TextBlock value = JDStyles.WithStyle(new TextBlock
            {
                Text = row.Value,
                TextTrimming = TextTrimming.CharacterEllipsis,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = row.Warn ? JDThemeBrushes.Warning : JDThemeBrushes.TextPrimary
            }, "JDCaptionTextStyle");
            Microsoft.UI.Xaml.Documents.Typography.SetNumeralAlignment(value, Microsoft.UI.Xaml.FontNumeralAlignment.Tabular);
            // The tooltip repeats the full value because long values are cut with an ellipsis.
            ToolTipService.SetToolTip(value, row.Value);
            // Rows that carry an audio level place the value and a level meter side by side in the
            // value column.
            if (row.AudioLevel is double audioLevel)
            {
                var stack = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center
                };
                stack.Children.Add(value);
                stack.Children.Add(CreateVectorAudioMeter(audioLevel, row.AudioMuted));
                Grid.SetRow(stack, i);
                Grid.SetColumn(stack, 1);
                grid.Children.Add(stack);
            }
            else
            {
                Grid.SetRow(value, i);
                Grid.SetColumn(value, 1);
                grid.Children.Add(value);
            }
        }
    }

    private static StackPanel CreateVectorAudioMeter(double level, bool muted)
    {
        var stack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Eight bars, where bar i lights when the clamped level is at least (i+1)/8 minus 0.08.
        // For example 0.5 lights four bars and 0.55 lights five; 1.2 clamps to 1 and lights all
        // eight. Muted lights none.
        double ratio = Math.Clamp(level, 0, 1);
        for (int i = 0; i < 8; i++)
        {
            double threshold = (i + 1) / 8.0;
            bool active = !muted && ratio >= threshold - 0.08;
            // Lit bars one to five use success, six and seven warning, and the eighth danger.
            Brush brush = active
                ? (i < 5 ? JDThemeBrushes.Success : (i < 7 ? JDThemeBrushes.Warning : JDThemeBrushes.Danger))
                : JDThemeBrushes.Divider;
            stack.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle
            {
                Width = 4,
                Height = 10,
                Fill = brush,
                RadiusX = 1,
                RadiusY = 1
            });
        }
        return stack;
    }

    private void RedrawAllSparklines()
    {
        RedrawSingleSparkline(ChartKind.GpuTimeMs);
        RedrawSingleSparkline(ChartKind.Fps);
        RedrawSingleSparkline(ChartKind.GpuLoadPercent);
    }

    /// <summary>
    /// Per chart: GPU time uses the frame budget as reference with floor 4 and warns above it; FPS
    /// uses the nominal fps with floor 30 and warns below it; GPU load uses 85 with floor 100 and
    /// warns above. The dialog's tuple must keep the same values.
    /// </summary>
    private void RedrawSingleSparkline(ChartKind kind)
    {
        switch (kind)
        {
            case ChartKind.GpuTimeMs:
                UpdateSparklineCard(GpuChart, GpuChartStats, _gpuSeries, _lastBudget, 4, true, "ms");
                break;
            case ChartKind.Fps:
                UpdateSparklineCard(FpsChart, FpsChartStats, _fpsSeries, _lastNominalFps, 30, false, "fps");
                break;
            case ChartKind.GpuLoadPercent:
                UpdateSparklineCard(GpuLoadChart, GpuLoadChartStats, _gpuLoadSeries, GpuLoadWarnThreshold, 100, true, "%");
                break;
        }
    }

    private void UpdateSparklineCard(
        Canvas canvas,
        TextBlock statsText,
        RollingSeries series,
        double reference,
        double floor,
        bool warnAbove,
        string unit)
    {
        SparklineStats stats = SparklineMath.ComputeStats(series.Values);
        if (stats.HasData)
        {
            // Percent values show as whole numbers and the rest with one decimal, always in
            // invariant culture so the decimal separator is a point in every language; the unit
            // follows only the current value.
            string format = unit == "%" ? "0" : "0.0";
            statsText.Text = $"{Lt("sidebar/ia/info/chart_cur", "当前")} {stats.Current.ToString(format, CultureInfo.InvariantCulture)}{unit} · {Lt("sidebar/ia/info/chart_avg", "均值")} {stats.Average.ToString(format, CultureInfo.InvariantCulture)} · {Lt("sidebar/ia/info/chart_p95", "P95")} {stats.P95.ToString(format, CultureInfo.InvariantCulture)} · {Lt("sidebar/ia/info/chart_min", "最小")} {stats.Min.ToString(format, CultureInfo.InvariantCulture)}";
        }
        else
        {
            statsText.Text = "—";
        }
        // The chart is drawn even without data, so an empty card still shows its background and
        // gridlines.
        DrawChart(canvas, series, reference, floor, warnAbove, showGridlines: true, strokeThickness: 1.75, drawAreaFill: true);
    }

    /// <summary>
    /// Clears and rebuilds the canvas: background, optional dashed gridlines, reference line, one
    /// filled polyline per segment, then a dot for the latest value. The vertical scale comes from
    /// SparklineMath.Ceiling over the values, reference and floor.
    /// </summary>
    private void DrawChart(
        Canvas canvas,
        RollingSeries series,
        double reference,
        double floor,
        bool warnAbove,
        bool showGridlines = false,
        double strokeThickness = 1.75,
        bool drawAreaFill = false)
    {
        canvas.Children.Clear();
        // Size falls back from the measured size to an explicit Width/Height and then to
        // _lastChartWidth or a 44 px height, so the dialog's fixed 620×220 canvas draws correctly
        // before its first layout.
        double width = canvas.ActualWidth > 10 ? canvas.ActualWidth : (canvas.Width > 10 ? canvas.Width : _lastChartWidth);
        double height = canvas.ActualHeight > 10 ? canvas.ActualHeight : (canvas.Height > 10 ? canvas.Height : 44);
        if (width <= 4 || height <= 4) return;

        canvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Rectangle
        {
            Width = width,
            Height = height,
            Fill = JDThemeBrushes.SurfaceCard,
            RadiusX = 5,
            RadiusY = 5
        });

        if (showGridlines)
        {
            // Dotted guides sit at a quarter, half and three quarters of the height.
            double[] gridlineFractions = { 0.25, 0.5, 0.75 };
            foreach (double fraction in gridlineFractions)
            {
                double y = height * fraction;
                canvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
                {
                    X1 = 0,
                    X2 = width,
                    Y1 = y,
                    Y2 = y,
                    Stroke = JDThemeBrushes.Divider,
                    StrokeThickness = 0.75,
                    StrokeDashArray = new DoubleCollection { 2, 3 }
                });
            }
        }

        IReadOnlyList<double> values = series.Values;
        double ceiling = SparklineMath.Ceiling(values, reference, floor);
        // A reference of 0.05 or less draws no line; this covers the zero budget set when
        // enhancement is off and a zero nominal fps.
        if (reference > 0.05)
        {
            double referenceY = SparklineMath.ReferenceY(reference, height, ceiling);
            canvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
            {
                X1 = 0,
                X2 = width,
                Y1 = referenceY,
                Y2 = referenceY,
                Stroke = JDThemeBrushes.TextSecondary,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 3 }
            });
        }

        // Only the newest sample decides the colour; a NaN newest sample gives no dot and no
        // breach even if earlier samples crossed the line.
        double lastValue = values.Count > 0 && double.IsFinite(values[^1]) ? values[^1] : double.NaN;
        // Above-mode breaches when the last value exceeds the reference; below-mode breaches under
        // 90 % of it, e.g. with nominal 60 fps a reading of 53.9 warns and 55 does not.
        bool breached = double.IsFinite(lastValue) && reference > 0.05 &&
                        (warnAbove ? lastValue > reference : lastValue < reference * 0.90);
        var stroke = breached ? JDThemeBrushes.Warning : JDThemeBrushes.Accent;

        // The area under each segment fades the line's own color from
        // mostly opaque at the top to almost transparent at the bottom.
        var fillTop = stroke.Color;
        // Each segment from SparklineMath.Segments is stroked as its own polyline, so separate
        // runs are never joined by a line.
        foreach (var segment in SparklineMath.Segments(values, series.Capacity, width, height, ceiling))
        {
            if (drawAreaFill && segment.Count >= 2)
            {
                var fillBrush = new LinearGradientBrush
                {
                    StartPoint = new Windows.Foundation.Point(0, 0),
                    EndPoint = new Windows.Foundation.Point(0, 1)
                };
                fillBrush.GradientStops.Add(new GradientStop { Color = new Windows.UI.Color { A = 72, R = fillTop.R, G = fillTop.G, B = fillTop.B }, Offset = 0 });
                fillBrush.GradientStops.Add(new GradientStop { Color = new Windows.UI.Color { A = 4, R = fillTop.R, G = fillTop.G, B = fillTop.B }, Offset = 1 });

                var fillPolygon = new Microsoft.UI.Xaml.Shapes.Polygon { Fill = fillBrush };
                // The fill polygon drops to the bottom edge at the segment's first and last X,
                // closing the area under the line.
                fillPolygon.Points.Add(new Windows.Foundation.Point(segment[0].X, height));
                foreach (var point in segment)
                    fillPolygon.Points.Add(new Windows.Foundation.Point(point.X, point.Y));
                fillPolygon.Points.Add(new Windows.Foundation.Point(segment[^1].X, height));
                canvas.Children.Add(fillPolygon);
            }

            var polyline = new Microsoft.UI.Xaml.Shapes.Polyline
            {
                Stroke = stroke,
                StrokeThickness = strokeThickness,
                StrokeLineJoin = PenLineJoin.Round
            };
            foreach (var point in segment)
                polyline.Points.Add(new Windows.Foundation.Point(point.X, point.Y));
            // A lone point gets a second point 1 px to the right so it renders as a visible stub.
            if (segment.Count == 1)
                polyline.Points.Add(new Windows.Foundation.Point(segment[0].X + 1, segment[0].Y));
            canvas.Children.Add(polyline);
        }

        if (double.IsFinite(lastValue))
        {
            // The latest value is mapped through Segments as a one-sample series to reuse the same
            // vertical scaling; only its Y is used, and the bottom edge is used if no point comes
            // back.
            var last = SparklineMath.Segments(new[] { lastValue }, 1, width, height, ceiling);
            double y = last.Count > 0 ? last[0][0].Y : height;
            var dot = new Microsoft.UI.Xaml.Shapes.Ellipse
            {
                Width = 6,
                Height = 6,
                Fill = breached ? JDThemeBrushes.Warning : JDThemeBrushes.Accent
            };
            // The dot sits at the right edge and is clamped so its 6 px circle stays inside the
            // canvas.
            Canvas.SetLeft(dot, Math.Max(0, width - 6));
            Canvas.SetTop(dot, Math.Clamp(y - 3, 0, height - 6));
            canvas.Children.Add(dot);
        }
    }

    /// <summary>
    /// Selects the series and chart parameters, both for the inline cards and for the dialog tabs.
    /// </summary>
    private enum ChartKind
    {
        GpuTimeMs,
        Fps,
        GpuLoadPercent
    }

    private async System.Threading.Tasks.Task OpenEnlargedChartAsync(ChartKind initialKind)
    {
        // Returns without a XamlRoot to host the dialog, or while a dialog is already open.
        if (XamlRoot is null || _activeModalRefresh is not null) return;
        // selectedKind and hoverRatio are locals captured by refreshModal, the tab handlers and
        // the pointer handlers, so every redraw reads the current tab and pointer position.
        var selectedKind = initialKind;
        double? hoverRatio = null;

        var body = new StackPanel { Spacing = 12, MinWidth = 680 };
        var tabStrip = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var tabButtons = new Dictionary<ChartKind, Button>();
        var chartDefs = new[]
        {
            (ChartKind.GpuTimeMs, L10n.L("sidebar/ia/info/chart_gpu")),
            (ChartKind.Fps, L10n.L("sidebar/ia/info/chart_fps")),
            (ChartKind.GpuLoadPercent, Lt("sidebar/ia/info/chart_gpu_load", "GPU 占用（%）"))
        };

        var statsStrip = JDStyles.WithStyle(new TextBlock { TextWrapping = TextWrapping.Wrap }, "JDCaptionStrongTextStyle");
        Microsoft.UI.Xaml.Documents.Typography.SetNumeralAlignment(statsStrip, Microsoft.UI.Xaml.FontNumeralAlignment.Tabular);
        var subInfoStrip = JDStyles.WithStyle(new TextBlock { Foreground = JDThemeBrushes.TextSecondary }, "JDCaptionTextStyle");
        Microsoft.UI.Xaml.Documents.Typography.SetNumeralAlignment(subInfoStrip, Microsoft.UI.Xaml.FontNumeralAlignment.Tabular);
        var hoverReadout = JDStyles.WithStyle(new TextBlock { Foreground = JDThemeBrushes.Accent }, "JDCaptionStrongTextStyle");
        Microsoft.UI.Xaml.Documents.Typography.SetNumeralAlignment(hoverReadout, Microsoft.UI.Xaml.FontNumeralAlignment.Tabular);
        var chartHost = new Border
        {
            Background = JDThemeBrushes.SurfaceSubtle,
            BorderBrush = JDThemeBrushes.Stroke,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12)
        };
        var chartGrid = new Grid { ColumnSpacing = 8, RowSpacing = 6 };
        // A 52 px column for the y labels sits beside the star column that holds the canvas; the
        // second row carries the x labels.
        chartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });
        chartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        chartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        chartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        // The axis column is given the canvas height of 220 so its top and bottom labels line up
        // with the canvas edges.
        var yAxisGrid = new Grid
        {
            Height = 220
        };
        yAxisGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        yAxisGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        yAxisGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var yTopLabel = JDStyles.WithStyle(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Foreground = JDThemeBrushes.TextSecondary
        }, "JDMicroTextStyle");
        var yMidLabel = JDStyles.WithStyle(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = JDThemeBrushes.TextSecondary
        }, "JDMicroTextStyle");
        var yBottomLabel = JDStyles.WithStyle(new TextBlock
        {
            Text = "0",
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Foreground = JDThemeBrushes.TextSecondary
        }, "JDMicroTextStyle");
        Grid.SetRow(yTopLabel, 0);
        Grid.SetRow(yMidLabel, 1);
        Grid.SetRow(yBottomLabel, 2);
        yAxisGrid.Children.Add(yTopLabel);
        yAxisGrid.Children.Add(yMidLabel);
        yAxisGrid.Children.Add(yBottomLabel);
        Grid.SetRow(yAxisGrid, 0);
        Grid.SetColumn(yAxisGrid, 0);
        chartGrid.Children.Add(yAxisGrid);

        // The fixed size lets DrawChart and the hover maths use Width and Height directly instead
        // of measured values.
        var modalCanvas = new Canvas
        {
            Width = 620,
            Height = 220,
            Background = JDThemeBrushes.SurfaceCard
        };
        Grid.SetRow(modalCanvas, 0);
        Grid.SetColumn(modalCanvas, 1);
        chartGrid.Children.Add(modalCanvas);

        var xAxisGrid = new Grid();
        for (int i = 0; i < 5; i++)
            xAxisGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Fixed labels; they are not derived from the series capacity or from the actual timing of
        // refreshes.
        string[] xLabels = { "-60s", "-45s", "-30s", "-15s", "0s" };
        for (int i = 0; i < 5; i++)
        {
            var tick = new TextBlock
            {
                Text = xLabels[i],
                HorizontalAlignment = i == 0 ? HorizontalAlignment.Left : (i == 4 ? HorizontalAlignment.Right : HorizontalAlignment.Center),
                Foreground = JDThemeBrushes.TextSecondary
            };
            var styledTick = JDStyles.WithStyle(tick, "JDMicroTextStyle");
            Microsoft.UI.Xaml.Documents.Typography.SetNumeralAlignment(styledTick, Microsoft.UI.Xaml.FontNumeralAlignment.Tabular);
            Grid.SetColumn(styledTick, i);
            xAxisGrid.Children.Add(styledTick);
        }
        Grid.SetRow(xAxisGrid, 1);
        Grid.SetColumn(xAxisGrid, 1);
        chartGrid.Children.Add(xAxisGrid);

        chartHost.Child = chartGrid;

        // Re-renders the whole dialog: tab colours, axis labels, stats strip, GPU sub-info, chart
        // and hover overlay. It runs on tab clicks, pointer moves and exits, and on every bar
        // refresh.
        Action refreshModal = () =>
        {
            foreach (var (kind, button) in tabButtons)
            {
                bool active = kind == selectedKind;
                button.Background = active ? JDThemeBrushes.AccentSubtle : JDThemeBrushes.SurfaceSubtle;
                button.BorderBrush = active ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
                button.Foreground = active ? JDThemeBrushes.Accent : JDThemeBrushes.TextPrimary;
            }

            // The default arm covers GpuLoadPercent; these values must stay in step with
            // RedrawSingleSparkline.
            var (series, reference, floor, warnAbove, unit, yTickFormat) = selectedKind switch
            {
                ChartKind.GpuTimeMs => (_gpuSeries, _lastBudget, 4d, true, "ms", "0.0"),
                ChartKind.Fps => (_fpsSeries, _lastNominalFps, 30d, false, "fps", "0.0"),
                _ => (_gpuLoadSeries, GpuLoadWarnThreshold, 100d, true, "%", "0")
            };
            IReadOnlyList<double> values = series.Values;
            SparklineStats liveStats = SparklineMath.ComputeStats(values);
            double ceiling = SparklineMath.Ceiling(values, reference, floor);
            // Top and middle labels show the ceiling and half of it, e.g. a ceiling of 100 gives
            // "100 %" and "50 %"; the bottom label stays at 0 because values are scaled from 0
            // upward.
            yTopLabel.Text = $"{ceiling.ToString(yTickFormat, CultureInfo.InvariantCulture)} {unit}";
            yMidLabel.Text = $"{(ceiling / 2).ToString(yTickFormat, CultureInfo.InvariantCulture)} {unit}";
            if (liveStats.HasData)
            {
                var parts = new System.Collections.Generic.List<string>();
                // The threshold is listed only under the same 0.05 rule that draws the reference
                // line.
                if (reference > 0.05)
                    parts.Add($" · {Lt("sidebar/ia/info/chart_threshold", "阈值")} {reference.ToString(yTickFormat, CultureInfo.InvariantCulture)}{unit}");
                statsStrip.Text = $"{Lt("sidebar/ia/info/chart_cur", "当前")}: {liveStats.Current.ToString(yTickFormat, CultureInfo.InvariantCulture)}{unit}   {Lt("sidebar/ia/info/chart_avg", "均值")}: {liveStats.Average.ToString(yTickFormat, CultureInfo.InvariantCulture)}{unit}   {Lt("sidebar/ia/info/chart_min", "最小")}: {liveStats.Min.ToString(yTickFormat, CultureInfo.InvariantCulture)}{unit}   {Lt("sidebar/ia/info/chart_max", "最大")}: {liveStats.Max.ToString(yTickFormat, CultureInfo.InvariantCulture)}{unit}   {Lt("sidebar/ia/info/chart_p95", "P95")}: {liveStats.P95.ToString(yTickFormat, CultureInfo.InvariantCulture)}{unit}{string.Concat(parts)}";
            }
            else
            {
                statsStrip.Text = Lt("sidebar/ia/info/chart_hover_hint", "悬停图表查看实时读数");
            }
            // GPU sub-info appears only on the GPU load tab with a known GPU name; VRAM needs both
            // figures and a positive total, while temperature and encoder appear only when
            // positive.
            if (selectedKind == ChartKind.GpuLoadPercent && !string.IsNullOrWhiteSpace(_lastFacts.GpuName))
            {
                var subParts = new System.Collections.Generic.List<string> { _lastFacts.GpuName };
                if (_lastFacts.VramUsedMB is { } usedMB && _lastFacts.VramTotalMB is { } totalMB && totalMB > 0)
                    subParts.Add($"{Lt("sidebar/ia/info/gpu_vram", "显存")}: {usedMB}/{totalMB} MB");
                if (_lastFacts.GpuTempC is { } temp && temp > 0)
                    subParts.Add($"{Lt("sidebar/ia/info/gpu_temp", "GPU 温度")}: {temp:F0}°C");
                if (_lastFacts.GpuEncoderPercent is { } encoder && encoder > 0)
                    subParts.Add($"{Lt("sidebar/ia/info/gpu_encoder", "编码器")}: {encoder:F0}%");
                subInfoStrip.Text = string.Join(" · ", subParts);
                subInfoStrip.Visibility = Visibility.Visible;
            }
            else
            {
                subInfoStrip.Visibility = Visibility.Collapsed;
            }

            // DrawChart clears the canvas, so the hover line and dot must be added again after
            // every redraw.
            DrawChart(modalCanvas, series, reference, floor, warnAbove, showGridlines: true, strokeThickness: 2.2, drawAreaFill: true);
            if (hoverRatio is double overlayRatio)
            {
                double width = modalCanvas.Width;
                double height = modalCanvas.Height;
                double x = Math.Clamp(overlayRatio, 0, 1) * width;

                var hoverLine = new Microsoft.UI.Xaml.Shapes.Line
                {
                    X1 = x,
                    X2 = x,
                    Y1 = 0,
                    Y2 = height,
                    Stroke = JDThemeBrushes.TextPrimary,
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 3, 2 }
                };
                modalCanvas.Children.Add(hoverLine);

                // The result is checked twice: a valid reading draws a dot and value, a non-null
                // invalid one shows a dash, and a null result leaves the previous readout text in
                // place.
                SparklineInspection? inspection = SparklineMath.InspectAtRatio(values, series.Capacity, overlayRatio, 0.5);
                if (inspection is { IsValid: true } ok)
                {
                    // Values above the ceiling pin to the top; for example ceiling 100 and value
                    // 40 give y = 220 − 0.4 × 220 = 132.
                    double normalized = Math.Clamp(ok.Value / ceiling, 0, 1);
                    double yPoint = height - normalized * height;
                    var dot = new Microsoft.UI.Xaml.Shapes.Ellipse
                    {
                        Width = 8,
                        Height = 8,
                        Fill = JDThemeBrushes.Accent,
                        Stroke = JDThemeBrushes.SurfaceCard,
                        StrokeThickness = 1.5
                    };
                    Canvas.SetLeft(dot, Math.Clamp(x - 4, 0, width - 8));
                    Canvas.SetTop(dot, Math.Clamp(yPoint - 4, 0, height - 8));
                    modalCanvas.Children.Add(dot);
                    hoverReadout.Text = $"{ok.OffsetSeconds:0.0}s : {ok.Value.ToString(yTickFormat, CultureInfo.InvariantCulture)} {unit}";
                }
                else if (inspection is { } noValue)
                {
                    hoverReadout.Text = $"{noValue.OffsetSeconds:0.0}s : —";
                }
            }
            else
            {
                hoverReadout.Text = Lt("sidebar/ia/info/chart_hover_hint", "悬停图表查看实时读数");
            }

        };

        foreach (var (kind, title) in chartDefs)
        {
            var captured = kind;
            var tabButton = new Button
            {
                Content = title,
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(999),
                BorderThickness = new Thickness(1)
            };
            tabButton.Click += (_, _) =>
            {
                selectedKind = captured;
                refreshModal();
            };
            tabButtons[kind] = tabButton;
            tabStrip.Children.Add(tabButton);
        }

        void OnModalPointerMoved(object sender, PointerRoutedEventArgs args)
        {
            var point = args.GetCurrentPoint(modalCanvas).Position;
            // The X position is turned into a 0..1 fraction of the canvas width; Math.Max guards
            // against dividing by zero.
            double ratio = point.X / Math.Max(1, modalCanvas.Width);
            hoverRatio = Math.Clamp(ratio, 0, 1);
            // Each pointer move redraws the full chart with the overlay.
            refreshModal();
        }

        void OnModalPointerExited(object sender, PointerRoutedEventArgs _)
        {
            hoverRatio = null;
            refreshModal();
        }

        modalCanvas.PointerMoved += OnModalPointerMoved;
        modalCanvas.PointerExited += OnModalPointerExited;

        body.Children.Add(tabStrip);
        body.Children.Add(statsStrip);
        body.Children.Add(subInfoStrip);
        body.Children.Add(chartHost);
        body.Children.Add(hoverReadout);

        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = Lt("sidebar/ia/info/chart_modal_title", "实时性能曲线"),
            Content = body,
            CloseButtonText = Lt("sidebar/ia/info/close", "关闭"),
            DefaultButton = ContentDialogButton.Close
        };

        // Exposed to Refresh just before the dialog is shown; the finally block clears it on close
        // or on a failed show, which stops the live updates and allows a new dialog.
        _activeModalRefresh = () =>
        {
            refreshModal();
        };

        refreshModal();
        try
        {
            await DialogHelper.ShowAsync(dialog, this);
        }
        finally
        {
            _activeModalRefresh = null;
        }
    }

    private InfoPanelFacts CollectFacts(out bool visible)
    {
        MainViewModel? vm = _vm;
        // Not visible without a view model, when not capturing, or in director or game mode; the
        // empty facts returned then are never displayed.
        visible = vm is not null && vm.IsCapturing && !vm.IsDirectorMode && !vm.IsGameMode;
        if (!visible || vm is null) return new InfoPanelFacts();

        CaptureService capture = vm.CaptureService;
        (int sourceWidth, int sourceHeight) = VideoEnhancementControls.TryReadNativeSourceExtent();
        // The native source extent is preferred whenever positive; otherwise the capture service's
        // current size is used.
        int captureWidth = sourceWidth > 0 ? sourceWidth : capture.CurrentWidth;
        int captureHeight = sourceHeight > 0 ? sourceHeight : capture.CurrentHeight;

        EnhancementUserState cfg = PreviewVideoEnhancement.CurrentUserState;
        var mapped = PreviewVideoEnhancement.CurrentConfig;
        // Enhancement counts as on only when the user's global switch and the mapped config both
        // enable it.
        bool enhanceOn = cfg.GlobalEnabled && mapped.Enabled != 0;
        Interop.CaptureCore.VideoEnhancementDiagnosticsV21 native = default;
        // Native diagnostics are read only while enhancement is on and the renderer is not
        // pending; otherwise native stays default and every field drawn from it checks nativeFresh
        // and falls back.
        bool nativeFresh = enhanceOn
            && !PreviewVideoEnhancement.IsWaitingForRenderer
            && PreviewVideoEnhancement.TryGetDiagnostics(out native);
        // Pro diagnostics count as fresh only together with fresh native diagnostics; when not
        // fresh the struct is reset to default so none of its values are used.
        bool proFresh = nativeFresh
            && PreviewVideoEnhancement.TryGetProDiagnostics(out _);
        PreviewVideoEnhancement.TryGetProDiagnostics(out Interop.CaptureCore.WindowsProEnhancementDiagnosticsV1 proNative);
        if (!proFresh)
            proNative = default;
        // The source's unique fps from pro diagnostics is used when above 0.5; otherwise the
        // capture's measured fps is used.
        double sourceFps = proFresh && proNative.SourceUniqueFps > 0.5
            ? proNative.SourceUniqueFps
            : capture.MeasuredFps;

        EnhancementEngineBase engineBase = PreviewVideoEnhancement.ToEngineBase(mapped);
        // The budget is 0 while enhancement is off, which hides the GPU-time reference line.
        double frameBudgetMs = enhanceOn ? EnhancementModuleStatusPolicy.NativeFrameBudgetMs(engineBase) : 0.0;
        // As the code maps ActiveMode: 1 means armed and Running, 3 means YieldToStyle, and 7 or 8
        // count as BudgetPaused.
        bool drArmed = nativeFresh && native.ActiveMode == 1;
        bool drHold = PreviewVideoEnhancement.HoldOriginalActive;

        SourceOutputFrameGen frameGen = SourceOutputFrameGen.Off;
        double frameGenOutput = 0;
        // Frame-generation state is worked out only when it is enabled and armed, and stays Off
        // otherwise. A compare pause takes precedence, then the advisor's "not useful" verdict;
        // only the remaining case is Active with the advisor's output fps.
        if (cfg.FrameGen && drArmed)
        {
            bool frameGenPausedForCompare = (drHold || cfg.CompareMode != (int)PreviewVideoEnhancement.CompareKind.Off) && cfg.PauseFrameGenDuringCompare;
            FrameGenAdvice genAdvice = FrameGenAdvisor.Evaluate(sourceFps, DisplayRefreshRate.CurrentHz,
                cfg.IsOpticalFlow, cfg.FrameGenMultiplier, cfg.OutputFpsCap);
            if (frameGenPausedForCompare)
                frameGen = SourceOutputFrameGen.PausedForCompare;
            else if (!genAdvice.Useful)
                frameGen = SourceOutputFrameGen.NotNeeded;
            else
            {
                frameGen = SourceOutputFrameGen.Active;
                frameGenOutput = genAdvice.OutputFps;
            }
        }

        // Modules are listed only while armed, in a fixed order; hdr also requires a source HDR
        // signal.
        var modules = new List<string>(5);
        if (drArmed)
        {
            if (cfg.Clean) modules.Add("clean");
            if (cfg.Detail) modules.Add("detail");
            if (cfg.Hdr && PreviewVideoEnhancement.SourceHdrSignalAvailable) modules.Add("hdr");
            if (cfg.Picture) modules.Add("picture");
            if (cfg.Exclusion) modules.Add("exclusion");
        }

        bool saveIncludesStyle = HasHostStyle(vm);
        // The mode passed is -1 when diagnostics are not fresh; the second argument is true when
        // FXAA is on or CAS has a positive amount.
        var yieldCause = EnhancementYieldPolicy.Resolve(
            nativeFresh ? native.ActiveMode : -1,
            PreviewFXAA.Enabled || PreviewCAS.Amount > 0f,
            saveIncludesStyle);

        // Output size prefers the pro effective size, then the native working size, and is 0 when
        // neither is available.
        int outputWidth = proFresh && proNative.EffectiveOutputWidth > 0
            ? proNative.EffectiveOutputWidth
            : (nativeFresh ? native.WorkingWidth : 0);
        int outputHeight = proFresh && proNative.EffectiveOutputHeight > 0
            ? proNative.EffectiveOutputHeight
            : (nativeFresh ? native.WorkingHeight : 0);

        var core = new SourceOutputFacts
        {
            HasSignal = captureWidth > 0 && captureHeight > 0,
            SourceWidth = captureWidth,
            SourceHeight = captureHeight,
            NominalFps = capture.CurrentFps,
            MeasuredFps = sourceFps,
            PixelFormat = capture.PixelFormat,
            SourceHdr = PreviewVideoEnhancement.SourceHdrSignalAvailable
                ? mapped.ColorEncoding == 1
                : null,
            EnhancementOn = enhanceOn,
            HoldOriginal = drHold,
            YieldToStyle = nativeFresh && native.ActiveMode == 3,
            YieldCause = yieldCause,
            BudgetPaused = nativeFresh && (native.BudgetSuspended != 0 ||
                           native.ActiveMode is 7 or 8),
            Running = drArmed,
            OutputWidth = outputWidth,
            OutputHeight = outputHeight,
            SrPassCount = nativeFresh ? native.SrPassCount : 0,
            SrEngine = proFresh ? proNative.ActiveSrEngine : 1,
            FrameGen = frameGen,
            FrameGenOpticalFlow = cfg.IsOpticalFlow,
            FrameGenMultiplier = cfg.FrameGenMultiplier,
            FrameGenOutputFps = frameGenOutput,
            ActiveModules = modules,
            GpuP95Ms = nativeFresh ? (native.GpuP95Ms > 0.01 ? native.GpuP95Ms : native.GpuMeanMs) : 0,
            BudgetMs = frameBudgetMs,
            SaveIncludesStyle = saveIncludesStyle,
            SaveWidth = captureWidth,
            SaveHeight = captureHeight
        };

        RecordingSourceChoice activeChoice = RecordingSourcePolicy.Parse(
            AppSettings.Instance.Get("recording.source.v1", 2));
        // The effective recording source depends on the stored choice, native match-preview
        // support and whether recording is running.
        RecordingSourceDecision activeSource = RecordingSourcePolicy.Decide(
            activeChoice,
            RecordingSourceSync.NativeMatchPreviewSupported,
            vm.IsRecording);
        string recordingSummary = InfoPanelBuilder.FormatRecordingSummary(
            activeSource.Effective,
            drArmed,
            captureWidth,
            captureHeight,
            outputWidth,
            outputHeight,
            capture.CurrentFps,
            sourceFps,
            frameGen,
            frameGenOutput,
            (key, args) => T(key switch
            {
                "sidebar/ia/picture/raw" => "enh_panel/win/source2/original",
                "sidebar/ia/picture/match" or "sidebar/ia/picture/enhanced" => "enh_panel/win/source2/toolbar_enhanced",
                _ => key
            }, args));
        var snapshotDecision = ScreenshotSizePolicy.Decide(
            RecordingSourcePolicy.ScreenshotSizeFor(activeChoice),
            captureWidth,
            captureHeight,
            drArmed,
            outputWidth,
            outputHeight,
            EnhancedScreenshotNative.Available);
        string sourceLabel = L10n.L(activeChoice == RecordingSourceChoice.Original
            ? "enh_panel/win/source2/original"
            : "enh_panel/win/source2/toolbar_enhanced");
        // Without a positive screenshot width only the source label is shown; otherwise the label
        // is followed by the extent.
        string snapshotSummary = snapshotDecision.Width <= 0
            ? sourceLabel
            : $"{sourceLabel} {SourceOutputSummary.Extent(snapshotDecision.Width, snapshotDecision.Height)}";

        var monitor = vm.SystemMonitor;
        // Telemetry is refreshed before any GPU property below is read.
        monitor.RefreshGpuTelemetryIfDue();
        string sessionTime = vm.GameTimerDisplay;
        bool audioActive = vm.SelectedAudioDevice != null;
        // Sync delay and audio level are reported only while an audio device is selected.
        double? syncMs = audioActive ? vm.AudioMonitorDelayMs : null;
        return new InfoPanelFacts
        {
            Core = core,
            DeviceName = vm.SelectedVideoDevice?.Name,
            SignalStatus = vm.CaptureSignalStatusText,
            SignalWarn = vm.IsFrameContentWarningVisible,
            AudioDevice = vm.SelectedAudioDevice?.Name,
            AudioLevel = audioActive ? vm.AudioLevel : null,
            AudioMuted = vm.IsAudioMuted,
            AudioSyncOffsetMs = syncMs,
            DegradeLevel = proFresh ? proNative.BudgetDegradeLevel : 0,
            DroppedFrames = nativeFresh ? (long)native.BusySkips : 0,
            PresentedFrames = nativeFresh ? (long)native.EnhancedPresents : 0,
            GpuName = monitor.HasGpuTelemetry && !string.IsNullOrWhiteSpace(monitor.GpuName)
                ? monitor.GpuName
                : null,
            GpuUsagePercent = monitor.HasGpuTelemetry ? monitor.GpuUsage : null,
            GpuMemControllerPercent = monitor.HasGpuTelemetry && monitor.GpuMemControllerUsage > 0
                ? monitor.GpuMemControllerUsage
                : null,
            VramUsedMB = monitor.HasGpuTelemetry && monitor.VramTotalMB > 0 ? monitor.VramUsedMB : null,
            VramTotalMB = monitor.HasGpuTelemetry && monitor.VramTotalMB > 0 ? monitor.VramTotalMB : null,
            GpuTempC = monitor.HasGpuTelemetry && monitor.GpuTempC > 0
                ? monitor.GpuTempC
                : null,
            GpuEncoderPercent = monitor.HasGpuTelemetry && monitor.GpuEncoderUsage > 0
                ? monitor.GpuEncoderUsage
                : null,
            DisplayHz = DisplayRefreshRate.CurrentHz,
            RecordingSummary = recordingSummary,
            Recording = vm.IsRecording,
            RecordingElapsed = vm.RecordingDuration,
            SnapshotSummary = snapshotSummary,
            VirtualCameraOn = SinglePreviewVirtualCameraController.IsActive,
            CpuPercent = monitor.CpuUsage > 0 ? monitor.CpuUsage : null,
            MemoryPercent = monitor.MemoryUsage > 0 ? monitor.MemoryUsage : null,
            ThermalLevel = (int)monitor.ThermalState,
            ThermalText = monitor.ThermalState switch
            {
                ThermalState.Normal => L10n.L("thermal/normal"),
                ThermalState.Fair => L10n.L("thermal/warm"),
                ThermalState.Serious => L10n.L("thermal/hot"),
                _ => L10n.L("thermal/critical")
            },
            SessionTime = string.IsNullOrWhiteSpace(sessionTime) ? null : sessionTime
        };
    }

    /// <summary>
    /// True for an enabled LUT with a draft, for beauty, or for a picture adjustment; it feeds
    /// SaveIncludesStyle and the yield decision.
    /// </summary>
    internal static bool HasHostStyle(MainViewModel vm)
        => (vm.IsLutEnabled && vm.HasLutDraft) || vm.IsBeautyEnabled || HasPictureAdjustment(vm);

    /// <summary>
    /// Counts as adjusted when brightness is off 0, or contrast or saturation off 1, by more than
    /// 0.001; for example a contrast of 1.0005 does not count, and no active filter gives false.
    /// </summary>
    private static bool HasPictureAdjustment(MainViewModel vm)
    {
        var f = vm.ActiveFilter;
        return f is not null &&
               (Math.Abs(f.Brightness) > 0.001 ||
                Math.Abs(f.Contrast - 1.0) > 0.001 ||
                Math.Abs(f.Saturation - 1.0) > 0.001);
    }
}
