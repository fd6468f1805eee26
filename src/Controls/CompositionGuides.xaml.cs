/*
 * Draws composition guides (grids, safe areas, a center mark and aspect mattes) plus scanline and
 * LCD-grid line overlays on a canvas laid over the video preview, and builds the flyout menu of
 * monitoring, preview-quality, external-output and setup tools. Every setting lives in AppSettings
 * under versioned keys. Instance menu handlers and the static Try* and reset methods write those
 * keys, then raise CurrentChanged so every loaded instance redraws, and StateChanged for other
 * listeners. Each instance subscribes to the static events in OnLoaded and unsubscribes in
 * OnUnloaded. Edits are gated by MainViewModel.RequireMembershipFeature, either on a passed view
 * model or on the DataContext.
 */
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI;
using Windows.UI.ViewManagement;
using Windows.Foundation;
using Colors = Microsoft.UI.Colors;

namespace SelvoNor.Controls;

public sealed partial class CompositionGuides : UserControl
{
    /// <summary>
    /// Holds the encoded active configuration. SavedKey holds one user-saved snapshot, which the
    /// setup submenu's save, restore and delete actions overwrite, apply or remove.
    /// </summary>
    private const string CurrentKey = "compositionGuides.current.v1";
    private const string SavedKey = "compositionGuides.saved.v1";
    /// <summary>
    /// These keys are internal so other types in the assembly can read or write the same settings
    /// this control draws from.
    /// </summary>
    internal const string ScanlinesKey = "preview.scanlines.v1";
    internal const string LcdGridKey = "preview.lcdGrid.v1";
    internal const string LineColorKey = "compositionGuides.lineColor.v1";
    internal const string LineOpacityKey = "compositionGuides.lineOpacity.v1";
    /// <summary>
    /// Raised with the new configuration after any change to guides or filters. Each loaded
    /// instance handles it in OnCurrentChanged, so a change made by one instance or by a static
    /// method redraws all of them. Because the event is static, its handler keeps an instance
    /// referenced until OnUnloaded removes it.
    /// </summary>
    private static event Action<GuideConfiguration>? CurrentChanged;
    /// <summary>
    /// Carries no payload and is raised after every setting change in this class, including
    /// exposure-monitor settings that Draw never renders.
    /// </summary>
    internal static event Action? StateChanged;

    internal static void NotifyStateChanged() => StateChanged?.Invoke();

    /// <summary>
    /// Decodes the stored string on every read. A missing or undecodable value, where Decode yields
    /// null, falls back to GuideConfiguration.Off.
    /// </summary>
    internal static GuideConfiguration CurrentConfig =>
        GuideConfiguration.Decode(AppSettings.Instance.Get<string>(CurrentKey, "")) ?? GuideConfiguration.Off;

    internal static bool ScanlinesEnabled => AppSettings.Instance.Get(ScanlinesKey, false);
    internal static bool LcdGridEnabled => AppSettings.Instance.Get(LcdGridKey, false);
    /// <summary>
    /// The clamp keeps the index within the cases of LineColorForIndex. For example, a stored 7
    /// reads as 4 and a stored -1 reads as 0.
    /// </summary>
    internal static int LineColorIndex => Math.Clamp(AppSettings.Instance.Get(LineColorKey, 0), 0, 4);
    /// <summary>
    /// Defaults to 0.9 and is clamped to 0.2..1, so a stored 0.05 reads as 0.2 and the guide lines
    /// never become fully invisible.
    /// </summary>
    internal static double LineOpacity => Math.Clamp(AppSettings.Instance.Get(LineOpacityKey, 0.9), 0.2, 1);

    /// <summary>
    /// Picks the stroke color of the thin top guide line. Index 0, and any value outside 1..4,
    /// gives white.
    /// </summary>
    internal static Windows.UI.Color LineColorForIndex(int index) => index switch
    {
        1 => Windows.UI.Color.FromArgb(255, 255, 185, 0),
        2 => Windows.UI.Color.FromArgb(255, 0, 188, 212),
        3 => Windows.UI.Color.FromArgb(255, 76, 175, 80),
        4 => Windows.UI.Color.FromArgb(255, 255, 82, 82),
        _ => Colors.White
    };

    /// <summary>
    /// Every dependency property of this control uses Changed as its callback, so setting any of
    /// them redraws the canvas and refreshes the compiled bindings.
    /// </summary>
    public static readonly DependencyProperty SourceWidthProperty =
        DependencyProperty.Register(nameof(SourceWidth), typeof(int), typeof(CompositionGuides),
            new PropertyMetadata(0, Changed));
    public static readonly DependencyProperty SourceHeightProperty =
        DependencyProperty.Register(nameof(SourceHeight), typeof(int), typeof(CompositionGuides),
            new PropertyMetadata(0, Changed));
    public static readonly DependencyProperty PreviewStretchProperty =
        DependencyProperty.Register(nameof(PreviewStretch), typeof(Stretch), typeof(CompositionGuides),
            new PropertyMetadata(Stretch.Uniform, Changed));
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(CompositionGuides),
            new PropertyMetadata(false, Changed));
    public static readonly DependencyProperty IsProUnlockedProperty =
        DependencyProperty.Register(nameof(IsProUnlocked), typeof(bool), typeof(CompositionGuides),
            new PropertyMetadata(false, Changed));

    public CompositionGuides()
    {
        InitializeComponent();
        // The static event subscriptions happen in OnLoaded rather than here, so they can be
        // removed symmetrically in OnUnloaded.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        SizeChanged += OnSizeChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The configuration is re-read on every load because CurrentChanged events raised while
        // the control was unloaded never reached it.
        _config = GuideConfiguration.Decode(AppSettings.Instance.Get<string>(CurrentKey, null)) ?? GuideConfiguration.Off;
        L10n.LanguageChanged += Localize;
        CurrentChanged += OnCurrentChanged;
        // ShowMenu is only read here, so changing it later has no effect on the button until the
        // control loads again.
        GuideButton.Visibility = ShowMenu ? Visibility.Visible : Visibility.Collapsed;
        Localize();
        Draw();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= Localize;
        CurrentChanged -= OnCurrentChanged;
    }

    /// <summary>
    /// Also runs on the instance that raised the change, since ApplyViaSource invokes
    /// CurrentChanged after setting its own _config. This handler is what triggers that instance's
    /// redraw.
    /// </summary>
    private void OnCurrentChanged(GuideConfiguration value)
    {
        _config = value;
        Draw();
    }

    public bool ShowMenu { get; set; }
    /// <summary>
    /// A plain property, not a dependency property, so setting it does not redraw. When it is
    /// false, Draw still recolors the button but adds no shapes.
    /// </summary>
    public bool DrawGuides { get; set; }
    /// <summary>
    /// Raised with true when the tools flyout opens and with false when it closes.
    /// </summary>
    public event Action<bool>? ToolsVisibilityChanged;

    /// <summary>
    /// Lets outside code open the same menu anchored to any element. OpenMenu uses that element as
    /// the anchor.
    /// </summary>
    public void ShowTools(FrameworkElement anchor) => OpenMenu(anchor, new RoutedEventArgs());

    private void Localize()
    {
        // The handler also runs from LanguageChanged. Enqueuing on the control's DispatcherQueue
        // sets the tooltip and automation name on that queue's thread, whichever thread raised the
        // event.
        DispatcherQueue.TryEnqueue(() =>
        {
            ToolTipService.SetToolTip(GuideButton, L10n.L("guides/title"));
            AutomationProperties.SetName(GuideButton, L10n.L("guides/title"));
        });
    }

    /// <summary>
    /// Not a dependency property. x:Bind bindings that read it are refreshed by Bindings.Update in
    /// Changed when IsProUnlocked changes.
    /// </summary>
    public Visibility LockVisibility => IsProUnlocked ? Visibility.Collapsed : Visibility.Visible;

    public int SourceWidth
    {
        get => (int)GetValue(SourceWidthProperty);
        set => SetValue(SourceWidthProperty, value);
    }
    public int SourceHeight
    {
        get => (int)GetValue(SourceHeightProperty);
        set => SetValue(SourceHeightProperty, value);
    }
    public Stretch PreviewStretch
    {
        get => (Stretch)GetValue(PreviewStretchProperty);
        set => SetValue(PreviewStretchProperty, value);
    }
    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }
    public bool IsProUnlocked
    {
        get => (bool)GetValue(IsProUnlockedProperty);
        set => SetValue(IsProUnlockedProperty, value);
    }

    private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // This is a static callback, so the instance comes from d. It redraws first, then updates
        // the compiled bindings so derived values such as LockVisibility follow the new property
        // values.
        CompositionGuides control = (CompositionGuides)d;
        control.Draw();
        control.Bindings.Update();
    }

    /// <summary>
    /// Used by the instance menu. When the DataContext gate fails, nothing is stored or raised.
    /// Otherwise the local copy is set first, then persisted, then broadcast, so listeners reading
    /// CurrentConfig see the new value.
    /// </summary>
    private void ApplyViaSource(GuideConfiguration config)
    {
        if (!CanEditGuides()) return;
        _config = config;
        AppSettings.Instance.Set(CurrentKey, config.Encode());
        CurrentChanged?.Invoke(config);
        StateChanged?.Invoke();
    }

    /// <summary>
    /// Entry point for code outside the control. A null view model skips the membership check
    /// entirely, so the method returns false only when a supplied view model refuses the
    /// Composition feature. Instances pick up the new config through CurrentChanged.
    /// </summary>
    internal static bool TryApplyConfig(GuideConfiguration config, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return false;
        AppSettings.Instance.Set(CurrentKey, config.Encode());
        CurrentChanged?.Invoke(config);
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// The scanline flag lives under its own key. CurrentChanged is still raised, with the re-read
    /// configuration, so every instance redraws, and Draw reads the flag again.
    /// </summary>
    internal static bool TrySetScanlines(bool enabled, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return false;
        AppSettings.Instance.Set(ScanlinesKey, enabled);
        CurrentChanged?.Invoke(CurrentConfig);
        StateChanged?.Invoke();
        return true;
    }

    internal static bool TrySetLcdGrid(bool enabled, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return false;
        AppSettings.Instance.Set(LcdGridKey, enabled);
        CurrentChanged?.Invoke(CurrentConfig);
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// The index is clamped before storing, so -3 is stored as 0 and 9 as 4, matching the range
    /// LineColorIndex reads back.
    /// </summary>
    internal static bool TrySetLineColor(int index, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return false;
        AppSettings.Instance.Set(LineColorKey, Math.Clamp(index, 0, 4));
        CurrentChanged?.Invoke(CurrentConfig);
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Opacity is clamped to 0.2..1 before storing, the same range LineOpacity applies on read.
    /// </summary>
    internal static bool TrySetLineOpacity(double opacity, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return false;
        AppSettings.Instance.Set(LineOpacityKey, Math.Clamp(opacity, 0.2, 1));
        CurrentChanged?.Invoke(CurrentConfig);
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// This method and the three after it are gated by the ExposureMonitor feature instead of
    /// Composition. They notify MonitorAnalysisOverlay rather than raising CurrentChanged, because
    /// Draw renders none of these settings. Scope is clamped to 0..4, matching the five scope
    /// entries in the analysis submenu.
    /// </summary>
    internal static bool TrySetMonitorScope(int scope, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.ExposureMonitor,
                "pro/exposure_locked")) return false;
        AppSettings.Instance.Set("monitor.analysis.scope.v1", Math.Clamp(scope, 0, 4));
        MonitorAnalysisOverlay.NotifySettingsChanged();
        StateChanged?.Invoke();
        return true;
    }

    internal static bool TrySetZebra(bool enabled, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.ExposureMonitor,
                "pro/exposure_locked")) return false;
        AppSettings.Instance.Set("monitor.analysis.zebra.v1", enabled);
        MonitorAnalysisOverlay.NotifySettingsChanged();
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Any value from 0 to 255 is stored, but the menu only offers 179, 230, 242 and 255. Any other
    /// stored value checks no threshold entry, and export turns it into index 1 through
    /// ThresholdIndex.
    /// </summary>
    internal static bool TrySetZebraThreshold(int threshold, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.ExposureMonitor,
                "pro/exposure_locked")) return false;
        AppSettings.Instance.Set("monitor.analysis.threshold.v1", Math.Clamp(threshold, 0, 255));
        MonitorAnalysisOverlay.NotifySettingsChanged();
        StateChanged?.Invoke();
        return true;
    }

    internal static bool TrySetFocusPeaking(bool enabled, MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.ExposureMonitor,
                "pro/exposure_locked")) return false;
        AppSettings.Instance.Set("monitor.analysis.peaking.v1", enabled);
        MonitorAnalysisOverlay.NotifySettingsChanged();
        StateChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Gated by the Composition feature only, even though it also clears the scope, zebra and
    /// peaking settings. The zebra threshold is left as it is. The overlay is notified before the
    /// guide configuration is reset and broadcast.
    /// </summary>
    internal static void ResetAll(MainViewModel? vm)
    {
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return;
        AppSettings.Instance.Set(ScanlinesKey, false);
        AppSettings.Instance.Set(LcdGridKey, false);
        AppSettings.Instance.Set(LineColorKey, 0);
        AppSettings.Instance.Set(LineOpacityKey, 0.9);
        AppSettings.Instance.Set("monitor.analysis.scope.v1", 0);
        AppSettings.Instance.Set("monitor.analysis.zebra.v1", false);
        AppSettings.Instance.Set("monitor.analysis.peaking.v1", false);
        MonitorAnalysisOverlay.NotifySettingsChanged();
        AppSettings.Instance.Set(CurrentKey, GuideConfiguration.Off.Encode());
        CurrentChanged?.Invoke(GuideConfiguration.Off);
        StateChanged?.Invoke();
    }

    internal static async Task OpenTransferAsync(bool importing, Microsoft.UI.Xaml.XamlRoot? xamlRoot,
        MainViewModel? vm)
    {
        // Without a XamlRoot no dialog can be shown, so the method returns silently.
        if (xamlRoot is null) return;
        if (vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.Composition,
                "pro/composition_locked")) return;
        var current = CurrentConfig;
        // When exporting, the box is read-only and prefilled with the code for the current guides,
        // the two filter flags and the analysis setup, including the FXAA state. When importing,
        // it starts empty and editable.
        var input = new TextBox
        {
            Text = importing ? "" : new GuideTransfer(current, ScanlinesEnabled, LcdGridEnabled,
                new GuideAnalysisSetup(
                    Math.Clamp(AppSettings.Instance.Get("monitor.analysis.scope.v1", 0), 0, 4),
                    AppSettings.Instance.Get("monitor.analysis.zebra.v1", false),
                    AppSettings.Instance.Get("monitor.analysis.peaking.v1", false),
                    ThresholdIndex(AppSettings.Instance.Get("monitor.analysis.threshold.v1", 230)),
                    PreviewFXAA.Enabled)).Code,
            IsReadOnly = !importing,
            Header = L10n.L("guides/code"),
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 160,
        };
        // Stays hidden until validation fails. The TextChanged handler hides it again as soon as
        // the user edits the code.
        var error = new TextBlock
        {
            Text = L10n.L("guides/invalid_code"),
            TextWrapping = TextWrapping.Wrap,
            Visibility = Visibility.Collapsed,
        };
        input.TextChanged += (_, _) => error.Visibility = Visibility.Collapsed;
        var content = new StackPanel { Spacing = 12 };
        content.Children.Add(new TextBlock
        {
            Text = L10n.L("guides/transfer_hint"),
            TextWrapping = TextWrapping.Wrap,
        });
        content.Children.Add(input);
        content.Children.Add(error);
        var dialog = new ContentDialog
        {
            XamlRoot = xamlRoot,
            Title = L10n.L(importing ? "guides/import" : "guides/export"),
            Content = content,
            PrimaryButtonText = L10n.L(importing ? "guides/apply_code" : "guides/copy_code"),
            CloseButtonText = L10n.L("guides/cancel"),
            DefaultButton = ContentDialogButton.Primary,
        };
        // Setting args.Cancel keeps the dialog open, so the user can correct the input or read the
        // error.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            if (importing)
            {
                // An unreadable code shows the error, and no setting is changed.
                var decoded = GuideTransfer.Decode(input.Text);
                if (decoded is null)
                {
                    error.Text = L10n.L("guides/invalid_code");
                    error.Visibility = Visibility.Visible;
                    args.Cancel = true;
                    return;
                }
                var analysis = decoded.Analysis;
                // A decoded code may carry no analysis section. In that case the exposure settings
                // are left untouched and only the guides and filters are applied.
                if (analysis is not null)
                {
                    // The exposure membership check runs only when the code turns on a scope,
                    // zebra or peaking. A code with all of them off applies without the check. A
                    // refusal keeps the dialog open without setting any error text.
                    if ((analysis.Scope != 0 || analysis.Zebra || analysis.Peaking) &&
                        vm is not null && !vm.RequireMembershipFeature(WindowsMembershipFeature.ExposureMonitor,
                            "pro/exposure_locked"))
                    {
                        args.Cancel = true;
                        return;
                    }
                    // The check fails when the code asks for FXAA but no view model reports the
                    // native spatial preview, or when the preview is available but PreviewFXAA.Set
                    // fails. For example, Fxaa true with a null vm gives presentation false and
                    // shows the error. All checks run before this handler writes any setting.
                    var presentation = vm is not null && vm.IsNativeSpatialPreviewAvailable;
                    if (analysis.Fxaa && !presentation ||
                        presentation && !PreviewFXAA.Set(analysis.Fxaa))
                    {
                        error.Text = L10n.L("guides/fxaa_unavailable");
                        error.Visibility = Visibility.Visible;
                        args.Cancel = true;
                        return;
                    }
                    // Without the native preview, the stored FXAA flag is forced off, even for
                    // codes that already carry Fxaa false.
                    if (!presentation) AppSettings.Instance.Set("preview.fxaa.v1", false);
                    AppSettings.Instance.Set("monitor.analysis.scope.v1", analysis.Scope);
                    AppSettings.Instance.Set("monitor.analysis.zebra.v1", analysis.Zebra);
                    AppSettings.Instance.Set("monitor.analysis.peaking.v1", analysis.Peaking);
                    // Turns the transferred index back into a threshold value, the inverse of
                    // ThresholdIndex on export.
                    AppSettings.Instance.Set("monitor.analysis.threshold.v1",
                        GuideAnalysisSetup.Thresholds[analysis.ThresholdIndex]);
                    MonitorAnalysisOverlay.NotifySettingsChanged();
                }
                // The filters and the guide configuration are written only after the analysis
                // checks, so a cancelled import leaves them unchanged. Unlike ApplyViaSource, this
                // path does not check the Composition feature again.
                AppSettings.Instance.Set(ScanlinesKey, decoded.Scanlines);
                AppSettings.Instance.Set(LcdGridKey, decoded.Lcd);
                AppSettings.Instance.Set(CurrentKey, decoded.Config.Encode());
                CurrentChanged?.Invoke(decoded.Config);
                StateChanged?.Invoke();
            }
            else
            {
                // Any exception from the clipboard write shows the copy_failed message and keeps
                // the dialog open.
                try
                {
                    var package = new DataPackage();
                    package.SetText(input.Text);
                    Clipboard.SetContent(package);
                }
                catch (Exception)
                {
                    error.Text = L10n.L("guides/copy_failed");
                    error.Visibility = Visibility.Visible;
                    args.Cancel = true;
                }
            }
        };
        await DialogHelper.ShowAsync(dialog);
    }

    /// <summary>
    /// Rebuilds the whole overlay on every call: it clears the canvas and clips it to the control's
    /// size so shapes never spill outside. Shapes stack in the order they are added: scanlines,
    /// then the LCD grid, then the masks, then the guide lines on top.
    /// </summary>
    private void Draw()
    {
        // Skips drawing while the named canvas field is not yet set.
        if (GuideCanvas is null) return;
        GuideCanvas.Children.Clear();
        GuideCanvas.Clip = new RectangleGeometry { Rect = new Rect(0, 0, ActualWidth, ActualHeight) };
        // The button turns orange whenever guides or filters are switched on, even when nothing is
        // drawn because the control is inactive or not unlocked.
        if (_config.IsActive || AppSettings.Instance.Get(ScanlinesKey, false) || AppSettings.Instance.Get(LcdGridKey, false))
            GuideButton.Foreground = new SolidColorBrush(Colors.Orange);
        else
            GuideButton.ClearValue(Control.ForegroundProperty);
        bool retroFilters = AppSettings.Instance.Get(ScanlinesKey, false);
        bool lcdFilter = AppSettings.Instance.Get(LcdGridKey, false);
        // Shapes are drawn only when all of these hold: drawing is enabled, the preview is active,
        // Pro is unlocked, and at least one guide or filter is on.
        if (!DrawGuides || !IsActive || !IsProUnlocked || (!_config.IsActive && !retroFilters && !lcdFilter)) return;
        // Maps the preview's Stretch to the layout's sizing mode: UniformToFill gives "fill", Fill
        // gives "stretch", and Uniform or None gives "fit".
        string sizing = PreviewStretch == Stretch.UniformToFill ? "fill" : PreviewStretch == Stretch.Fill ? "stretch" : "fit";
        // The layout gives the source rectangle inside the control plus the mask rectangles and
        // guide lines. A null result leaves the canvas empty.
        var layout = GuideGeometry.Layout(ActualWidth, ActualHeight, SourceWidth, SourceHeight, sizing, _config);
        if (layout is null) return;
        if (retroFilters)
        {
            // Scanlines are 1px black lines at 30% opacity, with positions computed from the
            // source rectangle and the control size.
            foreach (var line in ScanlineGeometry.Lines(layout.Source, ActualWidth, ActualHeight))
            {
                GuideCanvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
                {
                    X1 = line.From.X,
                    Y1 = line.From.Y,
                    X2 = line.To.X,
                    Y2 = line.To.Y,
                    Stroke = new SolidColorBrush(Colors.Black) { Opacity = 0.30 },
                    StrokeThickness = 1,
                });
            }
        }

        if (lcdFilter)
        {
            // LCD grid lines use the same 1px black stroke as the scanlines, but lighter at 20%
            // opacity.
            foreach (var line in LCDGridGeometry.Lines(layout.Source, ActualWidth, ActualHeight))
            {
                GuideCanvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
                {
                    X1 = line.From.X,
                    Y1 = line.From.Y,
                    X2 = line.To.X,
                    Y2 = line.To.Y,
                    Stroke = new SolidColorBrush(Colors.Black) { Opacity = 0.20 },
                    StrokeThickness = 1,
                });
            }
        }

        // Matte masks are positioned through the Canvas attached properties and share the one
        // _mask brush.
        foreach (var mask in layout.Masks)
        {
            var rectangle = new Microsoft.UI.Xaml.Shapes.Rectangle
            {
                Width = mask.Width,
                Height = mask.Height,
                Fill = _mask,
            };
            Canvas.SetLeft(rectangle, mask.X);
            Canvas.SetTop(rectangle, mask.Y);
            GuideCanvas.Children.Add(rectangle);
        }
        // Guide lines are drawn twice: first a 3px dark pass, then a 1px colored pass on top, so
        // each line keeps an outline over any picture. The dark opacity is 0.85 times the line
        // opacity, capped at 0.8. For example, 0.9 gives 0.765, while 1.0 gives 0.85, which is
        // capped to 0.8.
        double opacity = LineOpacity;
        var color = LineColorForIndex(LineColorIndex);
        _white.Color = color;
        _white.Opacity = opacity;
        _black.Opacity = Math.Min(0.8, opacity * 0.85);
        foreach (var layer in new[] { (_black, 3.0), (_white, 1.0) })
        {
            var brush = layer.Item1;
            double thickness = layer.Item2;
            foreach (var line in layout.Lines)
            {
                GuideCanvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
                {
                    X1 = line.From.X,
                    Y1 = line.From.Y,
                    X2 = line.To.X,
                    Y2 = line.To.Y,
                    Stroke = brush,
                    StrokeThickness = thickness,
                });
            }
        }
    }

    /// <summary>
    /// Looks the threshold up in GuideAnalysisSetup.Thresholds. A value not in the array falls back
    /// to index 1.
    /// </summary>
    private static int ThresholdIndex(int threshold)
    {
        int index = Array.IndexOf(GuideAnalysisSetup.Thresholds, threshold);
        return index >= 0 ? index : 1;
    }

    /// <summary>
    /// Handles the button click and ShowTools. When the sender is not a FrameworkElement,
    /// GuideButton becomes the anchor. If building the menu throws, the error is logged and a
    /// flyout with one disabled failure item is shown instead.
    /// </summary>
    private void OpenMenu(object sender, RoutedEventArgs e)
    {
        try
        {
            BuildMenu(sender as FrameworkElement ?? GuideButton);
        }
        catch (Exception ex)
        {
            Logger.Error("CompositionGuides", ex, "Unable to open monitoring tools");
            new MenuFlyout
            {
                Items = { new MenuFlyoutItem { Text = L10n.L("guides/open_failed"), IsEnabled = false } }
            }.ShowAt(sender as FrameworkElement ?? GuideButton);
        }
    }

    /// <summary>
    /// Builds a new flyout on every open, so checked states reflect the settings at that moment.
    /// Later changes reach the items only through the click handlers that update their siblings.
    /// </summary>
    private void BuildMenu(FrameworkElement anchor)
    {
        var menu = new MenuFlyout();
        // The presenter follows the anchor's theme. In high contrast it takes the system
        // background and foreground colors; otherwise it uses fixed dark or light colors chosen by
        // that theme.
        var menuPresenterStyle = new Style(typeof(MenuFlyoutPresenter));
        menuPresenterStyle.Setters.Add(new Setter(FrameworkElement.RequestedThemeProperty, anchor.ActualTheme));
        var accessibility = new AccessibilitySettings();
        var uiSettings = new UISettings();
        bool darkTheme = anchor.ActualTheme == ElementTheme.Dark;
        var background = accessibility.HighContrast
            ? uiSettings.GetColorValue(UIColorType.Background)
            : darkTheme
                ? Color.FromArgb(255, 32, 35, 39)
                : Color.FromArgb(255, 250, 250, 250);
        var foreground = accessibility.HighContrast
            ? uiSettings.GetColorValue(UIColorType.Foreground)
            : darkTheme
                ? Colors.White
                : Color.FromArgb(255, 25, 25, 25);
        menuPresenterStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(background)));
        menuPresenterStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(foreground)));
        menuPresenterStyle.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 268d));
        menuPresenterStyle.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, 360d));
        // The maximum height is the window height minus 72, clamped to 160..620. For example, 500
        // gives 428. With no XamlRoot, 720 is used, which gives 648 and is capped to 620.
        var viewportHeight = anchor.XamlRoot?.Size.Height ?? 720d;
        menuPresenterStyle.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty,
            Math.Clamp(viewportHeight - 72, 160d, 620d)));
        menu.MenuFlyoutPresenterStyle = menuPresenterStyle;
        // A disabled status line: the locked message when Pro is not unlocked, else preview_only
        // when active, else waiting_for_source.
        menu.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L(!IsProUnlocked ? "pro/composition_locked" : IsActive ? "guides/preview_only" : "guides/waiting_for_source"),
            IsEnabled = false,
        });
        if (!IsProUnlocked)
        {
            var unlock = new MenuFlyoutItem { Text = L10n.L("account/buy/pro") };
            AutomationProperties.SetAutomationId(unlock, "MonitoringToolsProEntry");
            // The result is discarded. The click only triggers the membership request made inside
            // CanEditGuides.
            unlock.Click += (_, _) => CanEditGuides();
            menu.Items.Add(unlock);
        }
        var studioMenu = new MenuFlyoutSubItem { Text = L10n.L("studio/title") };
        var accentMenu = new MenuFlyoutSubItem { Text = L10n.L("studio/accent") };
        for (int i = 0; i < StudioAppearance.AccentNames.Length; i++)
        {
            // The loop index is copied so each lambda captures its own value instead of the final
            // i.
            int value = i;
            AddToggle(accentMenu.Items, L10n.L("studio/" + StudioAppearance.AccentNames[i]),
                StudioAppearance.Accent == i, () => StudioAppearance.Select("studio.appearance.accent.v1", value),
                feature: null);
        }
        studioMenu.Items.Add(accentMenu);
        var skinMenu = new MenuFlyoutSubItem { Text = L10n.L("studio/skin") };
        for (int i = 0; i < StudioAppearance.SkinNames.Length; i++)
        {
            int value = i;
            AddToggle(skinMenu.Items, L10n.L("studio/" + StudioAppearance.SkinNames[i]),
                StudioAppearance.Skin == i, () => StudioAppearance.Select("studio.appearance.skin.v1", value),
                feature: null);
        }
        studioMenu.Items.Add(skinMenu);
        studioMenu.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("studio/reset"),
            Command = new RelayCommand(StudioAppearance.Reset),
        });
        var quality = new MenuFlyoutSubItem { Text = L10n.L("guides/tab_quality") };
        // FXAA is enabled, and shown as checked, only when the DataContext is a MainViewModel with
        // the native spatial preview available.
        var fxaa = new ToggleMenuFlyoutItem
        {
            Text = L10n.L("spatial/fxaa"),
            IsChecked = DataContext is MainViewModel { IsNativeSpatialPreviewAvailable: true } && PreviewFXAA.Enabled,
            IsEnabled = DataContext is MainViewModel { IsNativeSpatialPreviewAvailable: true },
        };
        quality.Items.Add(fxaa);
        // The CAS submenu is enabled or disabled together with the FXAA toggle.
        var cas = new MenuFlyoutSubItem { Text = L10n.L("spatial/cas"), IsEnabled = fxaa.IsEnabled };
        fxaa.Click += (_, _) =>
        {
            // If PreviewFXAA.Set refuses the change, the toggle is unchecked again so it does not
            // claim a state that was not applied.
            if (!PreviewFXAA.Set(fxaa.IsChecked))
            {
                fxaa.IsChecked = false;
            }
        };
        // Five CAS strengths. 0 is labelled with the localized "off" text, and the others as whole
        // percentages, so 0.25 shows "25%".
        foreach (float strength in new[] { 0f, 0.25f, 0.5f, 0.75f, 1f })
        {
            float level = strength;
            var item = new ToggleMenuFlyoutItem
            {
                Text = level == 0 ? L10n.L("spatial/off") : $"{(int)(level * 100)}%",
                IsChecked = PreviewCAS.Amount == level,
            };
            item.Click += async (_, _) =>
            {
                // On success, exactly the clicked level is checked, and any strength above zero
                // clears the FXAA check. On failure, the item's check is reset to match the actual
                // amount and an explanation dialog is shown.
                if (PreviewCAS.Set(level))
                {
                    foreach (var sibling in cas.Items.OfType<ToggleMenuFlyoutItem>())
                        sibling.IsChecked = sibling == item;
                    if (level > 0) fxaa.IsChecked = false;
                }
                else
                {
                    item.IsChecked = PreviewCAS.Amount == level;
                    await DialogHelper.ShowAsync(new ContentDialog
                    {
                        XamlRoot = XamlRoot,
                        Title = L10n.L("spatial/cas_unavailable"),
                        CloseButtonText = L10n.L("guides/cancel"),
                    }, this);
                }
            };
            cas.Items.Add(item);
        }
        // A second FXAA click handler: once FXAA is enabled, the CAS checks move to the entry
        // whose text matches the localized "off" label.
        fxaa.Click += (_, _) =>
        {
            if (PreviewFXAA.Enabled)
            {
                foreach (var item in cas.Items.OfType<ToggleMenuFlyoutItem>())
                    item.IsChecked = item.Text == L10n.L("spatial/off");
            }
        };
        quality.Items.Add(cas);
        // The video enhancement submenu exists only when the experimental flag is set, and it is
        // enabled together with the FXAA toggle.
        if (PreviewVideoEnhancement.IsExperimentalEnabled)
        {
            var v21Menu = new MenuFlyoutSubItem { Text = L10n.L("video_enhancement/title"),
                IsEnabled = fxaa.IsEnabled };
            // A snapshot taken when the menu is built. It sets the initial checks and the state a
            // preset item reverts to when applying fails.
            var currentCfg = PreviewVideoEnhancement.CurrentConfig;
            var presets = new[]
            {
                (PreviewVideoEnhancement.PresetKind.Off, L10n.L("spatial/off")),
                (PreviewVideoEnhancement.PresetKind.ConsoleCrisp,
                    L10n.L("enh_panel/win/preset/name/console_crisp")),
                (PreviewVideoEnhancement.PresetKind.StreamClean,
                    L10n.L("enh_panel/win/preset/name/stream_clean")),
                (PreviewVideoEnhancement.PresetKind.SupersampleAa,
                    L10n.L("enh_panel/win/preset/name/supersample_aa")),
                (PreviewVideoEnhancement.PresetKind.LowLatency,
                    L10n.L("enh_panel/win/preset/name/low_latency")),
                (PreviewVideoEnhancement.PresetKind.Custom,
                    L10n.L("video_enhancement/preset/custom")),
            };
            foreach (var (kind, label) in presets)
            {
                var selectedKind = kind;
                // Off is checked when enhancement is disabled. Any other preset is checked only
                // when enhancement is enabled and its Preset equals the kind's integer value.
                bool isChecked = kind == PreviewVideoEnhancement.PresetKind.Off
                    ? currentCfg.Enabled == 0
                    : currentCfg.Enabled != 0 && currentCfg.Preset == (int)kind;
                var presetItem = new ToggleMenuFlyoutItem { Text = label, IsChecked = isChecked };
                presetItem.Click += (_, _) =>
                {
                    var cfg = PreviewVideoEnhancement.CreatePresetConfig(selectedKind);
                    // When switching to another preset while enhancement was on at build time, the
                    // live resolution and compare modes are kept instead of the preset's defaults.
                    if (selectedKind != PreviewVideoEnhancement.PresetKind.Off
                        && currentCfg.Enabled != 0)
                    {
                        cfg.ResolutionMode = PreviewVideoEnhancement.CurrentConfig.ResolutionMode;
                        cfg.CompareMode = PreviewVideoEnhancement.CurrentConfig.CompareMode;
                    }
                    if (PreviewVideoEnhancement.Apply(in cfg))
                    {
                        foreach (var sibling in v21Menu.Items.OfType<ToggleMenuFlyoutItem>())
                            sibling.IsChecked = sibling == presetItem;
                    }
                    else
                    {
                        presetItem.IsChecked = isChecked;
                    }
                };
                v21Menu.Items.Add(presetItem);
            }
            v21Menu.Items.Add(new MenuFlyoutSeparator());
            var resSub = new MenuFlyoutSubItem { Text = L10n.L("video_enhancement/resolution_label") };
            var resolutionModes = new[]
            {
                (PreviewVideoEnhancement.ResolutionKind.AutoViewport,
                    L10n.L("video_enhancement/resolution/auto")),
                (PreviewVideoEnhancement.ResolutionKind.Target1440P,
                    L10n.L("video_enhancement/resolution/1440p")),
                (PreviewVideoEnhancement.ResolutionKind.Target4K,
                    L10n.L("video_enhancement/resolution/4k")),
                (PreviewVideoEnhancement.ResolutionKind.Supersample2X,
                    L10n.L("video_enhancement/resolution/ssaa2x")),
                (PreviewVideoEnhancement.ResolutionKind.NativeClean,
                    L10n.L("video_enhancement/resolution/native_clean")),
            };
            foreach (var (targetRes, labelRes) in resolutionModes)
            {
                var resItem = new ToggleMenuFlyoutItem { Text = labelRes,
                    IsChecked = currentCfg.ResolutionMode == (int)targetRes };
                resItem.Click += (_, _) =>
                {
                    // Reads the live configuration and changes only the resolution mode. When
                    // enhancement is disabled, Apply is not called and only the menu checks move.
                    var cfg2 = PreviewVideoEnhancement.CurrentConfig;
                    cfg2.ResolutionMode = (int)targetRes;
                    if (cfg2.Enabled == 0 || PreviewVideoEnhancement.Apply(in cfg2))
                    {
                        foreach (var sibling in resSub.Items.OfType<ToggleMenuFlyoutItem>())
                            sibling.IsChecked = sibling == resItem;
                    }
                };
                resSub.Items.Add(resItem);
            }
            v21Menu.Items.Add(resSub);
            var cmpSub = new MenuFlyoutSubItem { Text = L10n.L("video_enhancement/compare/mode") };
            var compareModes = new[]
            {
                (PreviewVideoEnhancement.CompareKind.Off,
                    L10n.L("video_enhancement/compare/enhanced")),
                (PreviewVideoEnhancement.CompareKind.Original,
                    L10n.L("video_enhancement/compare/original")),
                (PreviewVideoEnhancement.CompareKind.SplitVertical,
                    L10n.L("video_enhancement/compare/split")),
                (PreviewVideoEnhancement.CompareKind.SplitHorizontal,
                    L10n.L("video_enhancement/compare/split_horizontal")),
                (PreviewVideoEnhancement.CompareKind.ResidualHeat,
                    L10n.L("video_enhancement/compare/residual")),
            };
            foreach (var (targetCmp, labelCmp) in compareModes)
            {
                var cmpItem = new ToggleMenuFlyoutItem { Text = labelCmp,
                    IsChecked = currentCfg.CompareMode == (int)targetCmp };
                cmpItem.Click += (_, _) =>
                {
                    // Same pattern as the resolution items, but for the compare mode. Apply is
                    // skipped while enhancement is disabled.
                    var cfg3 = PreviewVideoEnhancement.CurrentConfig;
                    cfg3.CompareMode = (int)targetCmp;
                    if (cfg3.Enabled == 0 || PreviewVideoEnhancement.Apply(in cfg3))
                    {
                        foreach (var sibling in cmpSub.Items.OfType<ToggleMenuFlyoutItem>())
                            sibling.IsChecked = sibling == cmpItem;
                    }
                };
                cmpSub.Items.Add(cmpItem);
            }
            v21Menu.Items.Add(cmpSub);
            // Signals a session boundary with the PauseResume reason through
            // NotifySessionBoundary.
            var resetItem = new MenuFlyoutItem
            {
                Text = L10n.L("video_enhancement/reset_budget"),
                Command = new RelayCommand(() =>
                    PreviewVideoEnhancement.NotifySessionBoundary(
                        PreviewVideoEnhancement.ResetReasonKind.PauseResume)),
            };
            v21Menu.Items.Add(resetItem);
            quality.Items.Add(v21Menu);
        }
        quality.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("spatial/cas_hint"),
            IsEnabled = false,
        });
        quality.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("spatial/windows_hint"),
            IsEnabled = false,
        });
        // The first entry closes the external output. One entry follows for every display other
        // than the one showing the main window, labelled with that display's numeric id.
        var external = new MenuFlyoutSubItem { Text = L10n.L("external/clean") };
        external.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("external/close"),
            Command = new RelayCommand(ExternalOutputWindow.CloseOutput),
        });
        // Display enumeration failures are logged and the submenu is still added with whatever
        // entries it has.
        try
        {
            if (DataContext is MainViewModel externalVM && App.MainWindow is { } window)
            {
                var currentDisplay = DisplayArea.GetFromWindowId(window.AppWindow.Id,
                    DisplayAreaFallback.Primary);
                foreach (var target in DesktopDisplayEnumerator.GetDisplayAreas())
                {
                    if (!target.DisplayId.Equals(currentDisplay.DisplayId))
                    {
                        external.Items.Add(new MenuFlyoutItem
                        {
                            Text = $"{L10n.L("external/clean")} {target.DisplayId.Value}",
                            Command = new RelayCommand(() => ExternalOutputWindow.Open(externalVM, target)),
                        });
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Logger.Error("CompositionGuides", exception, "External display enumeration unavailable");
        }
        // A count of one means only the close entry exists, so a disabled waiting hint is added.
        if (external.Items.Count == 1)
        {
            external.Items.Add(new MenuFlyoutItem
            {
                Text = L10n.L("external/waiting"),
                IsEnabled = false,
            });
        }
        menu.Items.Add(external);
        var grid = new MenuFlyoutSubItem { Text = L10n.L("guides/grid") };
        // A grid's index is its position here, so Grid 0 is off, 1 thirds, 2 golden and 3
        // diagonal. The key also forms each toggle's automation id.
        string[] keys = { "off", "thirds", "golden", "diagonal" };
        for (int i = 0; i < keys.Length; i++)
        {
            int choice = i;
            AddToggle(grid.Items, L10n.L("guides/" + keys[i]), _config.Grid == i,
                () => ApplyViaSource(_config with { Grid = choice }), $"CompositionGrid{keys[i]}");
        }
        menu.Items.Add(grid);
        // Safe is a bit set: 1 is the 90% area and 2 is the 80% area, and XOR flips one bit. For
        // example, Safe 3 with the 90% toggle clicked becomes 2.
        AddToggle(menu.Items, L10n.L("guides/safe90"), (_config.Safe & 1) != 0,
            () => ApplyViaSource(_config with { Safe = _config.Safe ^ 1 }), "CompositionSafe90");
        AddToggle(menu.Items, L10n.L("guides/safe80"), (_config.Safe & 2) != 0,
            () => ApplyViaSource(_config with { Safe = _config.Safe ^ 2 }), "CompositionSafe80");
        AddToggle(menu.Items, L10n.L("guides/center"), _config.Center,
            () => ApplyViaSource(_config with { Center = !_config.Center }), "CompositionCenter");
        var matte = new MenuFlyoutSubItem { Text = L10n.L("guides/matte") };
        // A matte index follows this array's order, with 0 meaning no matte.
        string[] labels = { L10n.L("guides/off"), "1:1", "4:5", "9:16", "2.39:1" };
        for (int i = 0; i < labels.Length; i++)
        {
            int choice = i;
            AddToggle(matte.Items, labels[i], _config.Matte == i,
                () => ApplyViaSource(_config with { Matte = choice }));
        }
        menu.Items.Add(matte);
        // The filter toggles sit in the quality submenu and flip their keys directly, not through
        // ApplyViaSource. They then raise CurrentChanged with the unchanged config so every
        // instance redraws.
        AddToggle(quality.Items, L10n.L("monitor/scanlines"),
            AppSettings.Instance.Get(ScanlinesKey, false),
            () => { AppSettings.Instance.Set(ScanlinesKey, !AppSettings.Instance.Get(ScanlinesKey, false));
                CurrentChanged?.Invoke(_config); StateChanged?.Invoke(); });
        AddToggle(quality.Items, L10n.L("monitor/lcd"),
            AppSettings.Instance.Get(LcdGridKey, false),
            () => { AppSettings.Instance.Set(LcdGridKey, !AppSettings.Instance.Get(LcdGridKey, false));
                CurrentChanged?.Invoke(_config); StateChanged?.Invoke(); });

        var analysis = new MenuFlyoutSubItem { Text = L10n.L("analysis/title") };
        analysis.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("analysis/source"),
            IsEnabled = false,
        });
        // Scope indices 0..4 follow this array's order, matching the clamp in TrySetMonitorScope.
        string[] scopeKeys = { "off", "histogram", "waveform", "parade", "vector" };
        for (int i = 0; i < scopeKeys.Length; i++)
        {
            int value = i;
            AddToggle(analysis.Items, L10n.L("analysis/" + scopeKeys[i]),
                AppSettings.Instance.Get("monitor.analysis.scope.v1", 0) == i,
                () =>
                {
                    AppSettings.Instance.Set("monitor.analysis.scope.v1", value);
                    MonitorAnalysisOverlay.NotifySettingsChanged();
                    StateChanged?.Invoke();
                },
                feature: WindowsMembershipFeature.ExposureMonitor);
        }
        foreach (var item in new[]
        {
            ("analysis/zebra", "monitor.analysis.zebra.v1"),
            ("analysis/peaking", "monitor.analysis.peaking.v1"),
        })
        {
            // The settings key is copied into a local so each toggle's lambda flips its own key.
            string key = item.Item2;
            AddToggle(analysis.Items, L10n.L(item.Item1),
                AppSettings.Instance.Get(key, false),
                () =>
                {
                    AppSettings.Instance.Set(key, !AppSettings.Instance.Get(key, false));
                    MonitorAnalysisOverlay.NotifySettingsChanged();
                    StateChanged?.Invoke();
                },
                feature: WindowsMembershipFeature.ExposureMonitor);
        }
        var threshold = new MenuFlyoutSubItem { Text = L10n.L("analysis/threshold") };
        // Labels show each threshold as a share of 255, rounded: 179 gives 70%, 230 gives 90%, 242
        // gives 95% and 255 gives 100%.
        foreach (int value in new[] { 179, 230, 242, 255 })
        {
            AddToggle(threshold.Items, $"{(int)Math.Round(value * 100.0 / 255)}%",
                AppSettings.Instance.Get("monitor.analysis.threshold.v1", 230) == value,
                () =>
                {
                    AppSettings.Instance.Set("monitor.analysis.threshold.v1", value);
                    MonitorAnalysisOverlay.NotifySettingsChanged();
                    StateChanged?.Invoke();
                },
                feature: WindowsMembershipFeature.ExposureMonitor);
        }
        analysis.Items.Add(threshold);
        // Clears the scope, zebra and peaking settings but keeps the threshold.
        analysis.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("analysis/reset"),
            Command = new RelayCommand(() =>
            {
                AppSettings.Instance.Set("monitor.analysis.scope.v1", 0);
                AppSettings.Instance.Set("monitor.analysis.zebra.v1", false);
                AppSettings.Instance.Set("monitor.analysis.peaking.v1", false);
                MonitorAnalysisOverlay.NotifySettingsChanged();
                StateChanged?.Invoke();
            }),
        });
        // Submenus show in the order they are added. Items can still be appended to quality after
        // it is added, and external is removed and re-added so it moves below quality.
        menu.Items.Add(analysis);
        menu.Items.Add(quality);
        quality.Items.Add(new MenuFlyoutSeparator());
        quality.Items.Add(studioMenu);
        menu.Items.Remove(external);
        menu.Items.Add(external);

        var monitor = new MenuFlyoutSubItem { Text = L10n.L("monitor/channels") };
        monitor.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("monitor/hint"),
            IsEnabled = false,
        });
        monitor.Items.Add(new MenuFlyoutItem
        {
            Text = L10n.L("monitor/falsecolor_legend"),
            IsEnabled = false,
        });
        if (DataContext is MainViewModel vm)
        {
            // Built-in looks are listed only when the DataContext is a MainViewModel. Dots in the
            // display-name key become slashes to form the localization key.
            foreach (var look in MonitorColorChecks.Looks)
            {
                var item = new ToggleMenuFlyoutItem
                {
                    Text = L10n.L(look.DisplayNameKey.Replace('.', '/')),
                    IsChecked = vm.SelectedBuiltinLutId == look.Id,
                    IsEnabled = vm.CanEditLut,
                };
                item.Click += async (_, _) => await vm.SelectBuiltinLutAsync(look.Id);
                monitor.Items.Add(item);
            }
            var returnDefault = new MenuFlyoutItem
            {
                Text = L10n.L("monitor/return"),
                IsEnabled = vm.CanCancelLutDraft,
            };
            returnDefault.Click += (_, _) => vm.CancelLutDraftCommand.Execute(null);
            monitor.Items.Add(returnDefault);
        }

        menu.Items.Add(monitor);

        menu.Items.Add(new MenuFlyoutSeparator());
        var setup = new MenuFlyoutSubItem { Text = L10n.L("guides/tab_setup") };
        var exportCode = new MenuFlyoutItem { Text = L10n.L("guides/export") };
        exportCode.Click += async (_, _) => await ShowTransferAsync(false);
        setup.Items.Add(exportCode);
        var importCode = new MenuFlyoutItem { Text = L10n.L("guides/import") };
        importCode.Click += async (_, _) => await ShowTransferAsync(true);
        setup.Items.Add(importCode);
        setup.Items.Add(new MenuFlyoutSeparator());
        // Saves only the guide configuration, not the filters or analysis settings, into the
        // single saved slot, overwriting any earlier save.
        AddAction(setup.Items, "save", () => AppSettings.Instance.Set(SavedKey, _config.Encode()));
        // Decoded once at build time. Restore applies this snapshot and is enabled only when it
        // decoded, while delete is enabled whenever the key exists.
        var saved = GuideConfiguration.Decode(AppSettings.Instance.Get<string>(SavedKey));
        AddAction(setup.Items, "restore", () => { if (saved is not null) ApplyViaSource(saved); }, saved is not null);
        AddAction(setup.Items, "delete", () => AppSettings.Instance.Remove(SavedKey), AppSettings.Instance.ContainsKey(SavedKey));
        menu.Items.Add(setup);
        // Resets the same settings as ResetAll, except the guide configuration goes through
        // ApplyViaSource, which stores it, broadcasts it and raises StateChanged.
        AddAction(menu.Items, "reset", () =>
        {
            AppSettings.Instance.Set(ScanlinesKey, false);
            AppSettings.Instance.Set(LcdGridKey, false);
            AppSettings.Instance.Set(LineColorKey, 0);
            AppSettings.Instance.Set(LineOpacityKey, 0.9);
            AppSettings.Instance.Set("monitor.analysis.scope.v1", 0);
            AppSettings.Instance.Set("monitor.analysis.zebra.v1", false);
            AppSettings.Instance.Set("monitor.analysis.peaking.v1", false);
            MonitorAnalysisOverlay.NotifySettingsChanged();
            ApplyViaSource(GuideConfiguration.Off);
        });
        // Walks the menu tree recursively and gives every item and nested submenu the anchor's
        // theme. The cast expects every item to be a FrameworkElement.
        void RefreshThemes(IEnumerable<MenuFlyoutItemBase> items)
        {
            foreach (var item in items)
            {
                var element = (FrameworkElement)item;
                element.RequestedTheme = anchor.ActualTheme;
                if (element is MenuFlyoutSubItem submenu) RefreshThemes(submenu.Items);
            }
        }
        RefreshThemes(menu.Items);
        menu.Opened += (_, _) => ToolsVisibilityChanged?.Invoke(true);
        menu.Closed += (_, _) => ToolsVisibilityChanged?.Invoke(false);
        menu.ShowAt(anchor);
    }

    /// <summary>
    /// Unlike the static methods, where a null view model skips the check, these instance gates
    /// return false when the DataContext is not a MainViewModel.
    /// </summary>
    private bool CanEditGuides()
    {
        return CanEditFeature(WindowsMembershipFeature.Composition);
    }

    private bool CanEditFeature(WindowsMembershipFeature feature)
    {
        // The message key passed with the request follows the feature: the exposure message for
        // ExposureMonitor, the composition message for anything else.
        return DataContext is MainViewModel vm &&
            vm.RequireMembershipFeature(feature, feature == WindowsMembershipFeature.ExposureMonitor
                ? "pro/exposure_locked" : "pro/composition_locked");
    }

    /// <summary>
    /// The enabled flag is fixed when the menu is built. A click runs the action only if the
    /// Composition gate passes at that moment.
    /// </summary>
    private void AddAction(IList<MenuFlyoutItemBase> items, string key, Action action, bool enabled = true)
    {
        var item = new MenuFlyoutItem { Text = L10n.L("guides/" + key), IsEnabled = enabled };
        item.Click += (_, _) => { if (CanEditGuides()) action(); };
        items.Add(item);
    }

    /// <summary>
    /// The clip and the layout both depend on ActualWidth and ActualHeight, so every resize
    /// redraws.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e) => Draw();
}
