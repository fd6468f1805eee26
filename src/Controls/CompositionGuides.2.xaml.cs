using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Lut;
using SelvoNor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.ViewManagement;

namespace SelvoNor.Controls;

public sealed partial class CompositionGuides : UserControl
{
  /// <summary>
  /// Settings key for the active guide configuration. The ".v1" suffix is part of the stored key,
  /// so renaming it orphans existing values.
  /// </summary>
  const string CurrentKey = "compositionGuides.current.v1";
  const string SavedKey = "compositionGuides.saved.v1";
  public static readonly DependencyProperty SourceWidthProperty = DependencyProperty.Register(nameof(SourceWidth), typeof(int), typeof(CompositionGuides), new PropertyMetadata(0, Changed));
  public static readonly DependencyProperty SourceHeightProperty = DependencyProperty.Register(nameof(SourceHeight), typeof(int), typeof(CompositionGuides), new PropertyMetadata(0, Changed));
  public static readonly DependencyProperty PreviewStretchProperty = DependencyProperty.Register(nameof(PreviewStretch), typeof(Stretch), typeof(CompositionGuides), new PropertyMetadata(Stretch.Uniform, Changed));
  public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(CompositionGuides), new PropertyMetadata(false, Changed));
  public static readonly DependencyProperty IsProUnlockedProperty = DependencyProperty.Register(nameof(IsProUnlocked), typeof(bool), typeof(CompositionGuides), new PropertyMetadata(false, Changed));
  private GuideConfiguration _config = GuideConfiguration.Off;
  private readonly SolidColorBrush _white = new(Colors.White), _black = new(Colors.Black), _mask = new(Color.FromArgb(0x78, 0, 0, 0));
  private static event Action<GuideConfiguration>? CurrentChanged;
  /// <summary>
  /// Fans the stored configuration out to every loaded instance through the static event. A missing
  /// or undecodable value falls back to Off.
  /// </summary>
  internal static void ReloadAll() { CurrentChanged?.Invoke(GuideConfiguration.Decode(AppSettings.Instance.Get<string>(CurrentKey, "")) ?? GuideConfiguration.Off); }
  /// <summary>
  /// Subscribes to the static event here and unsubscribes in OnUnloaded. Without that pairing, the
  /// static event would keep unloaded controls alive and keep redrawing them.
  /// </summary>
  private void OnLoaded(object sender, RoutedEventArgs e) { _config = GuideConfiguration.Decode(AppSettings.Instance.Get<string>(CurrentKey, null)) ?? GuideConfiguration.Off; L10n.LanguageChanged += Localize; CurrentChanged += OnCurrentChanged; GuideButton.Visibility = ShowMenu ? Visibility.Visible : Visibility.Collapsed; Localize(); Draw(); }
  private void OnUnloaded(object sender, RoutedEventArgs e) { L10n.LanguageChanged -= Localize; CurrentChanged -= OnCurrentChanged; }
  private void OnCurrentChanged(GuideConfiguration value) { _config = value; Draw(); }
  private void OnSizeChanged(object sender, SizeChangedEventArgs e) => Draw();
  public bool ShowMenu { get; set; }
  public bool DrawGuides { get; set; }
  private void Localize() => DispatcherQueue.TryEnqueue(() => { ToolTipService.SetToolTip(GuideButton, L10n.L("guides/title")); AutomationProperties.SetName(GuideButton, L10n.L("guides/title")); });
  public int SourceWidth { get => (int)GetValue(SourceWidthProperty); set => SetValue(SourceWidthProperty, value); }
  public int SourceHeight { get => (int)GetValue(SourceHeightProperty); set => SetValue(SourceHeightProperty, value); }
  public Stretch PreviewStretch { get => (Stretch)GetValue(PreviewStretchProperty); set => SetValue(PreviewStretchProperty, value); }
  public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
  public bool IsProUnlocked { get => (bool)GetValue(IsProUnlockedProperty); set => SetValue(IsProUnlockedProperty, value); }
  public Visibility LockVisibility => IsProUnlocked ? Visibility.Collapsed : Visibility.Visible;
  /// <summary>
  /// LockVisibility is a plain computed property, not a dependency property. Bindings.Update is
  /// what refreshes the x:Bind on it when IsProUnlocked changes.
  /// </summary>
  private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) { var view = (CompositionGuides)d; view.Draw(); view.Bindings.Update(); }
  public event Action<bool>? ToolsVisibilityChanged;
  public void ShowTools(FrameworkElement anchor) => OpenMenu(anchor, new RoutedEventArgs());
  /// <summary>
  /// Membership is checked first, so a refused edit neither persists nor broadcasts. The broadcast
  /// also reaches this instance, and its OnCurrentChanged handler does the redraw.
  /// </summary>
  private void Apply(GuideConfiguration config) { if (!CanEditGuides()) return; _config = config; AppSettings.Instance.Set(CurrentKey, config.Encode()); CurrentChanged?.Invoke(config); }
  private void Draw()
  {
    // Property-changed callbacks can run before the XAML parts exist, so drawing is skipped until
    // the canvas is there.
    if (GuideCanvas is null) return;
    GuideCanvas.Children.Clear();
    // Clips to the control bounds so guide lines computed outside the picture never paint over
    // neighbouring UI.
    GuideCanvas.Clip = new Microsoft.UI.Xaml.Media.RectangleGeometry { Rect = new Rect(0, 0, ActualWidth, ActualHeight) };
    // The button turns orange whenever any overlay is switched on, even when the gates below stop
    // it from being drawn.
    GuideButton.Foreground = _config.IsActive || AppSettings.Instance.Get("preview.scanlines.v1", false) || AppSettings.Instance.Get("preview.lcdGrid.v1", false) ? new SolidColorBrush(Colors.Orange) : null;
    var scanlines = AppSettings.Instance.Get("preview.scanlines.v1", false); var lcd = AppSettings.Instance.Get("preview.lcdGrid.v1", false);
    // Nothing is drawn unless drawing is requested, the source is active, Pro is unlocked and at
    // least one overlay is on.
    if (!DrawGuides || !IsActive || !IsProUnlocked || !_config.IsActive && !scanlines && !lcd) return;
    // Maps the preview stretch mode to the layout mode name. Any mode other than UniformToFill or
    // Fill is treated as "fit".
    var name = PreviewStretch == Stretch.UniformToFill ? "fill" : PreviewStretch == Stretch.Fill ? "stretch" : "fit";
    var layout = GuideGeometry.Layout(ActualWidth, ActualHeight, SourceWidth, SourceHeight, name, _config);
    // A null layout means nothing can be placed, for example with no usable source size, so the
    // canvas stays empty.
    if (layout is null) return;
    if (scanlines) foreach (var line in ScanlineGeometry.Lines(layout.Source, ActualWidth, ActualHeight)) GuideCanvas.Children.Add(new Line { X1 = line.From.X, Y1 = line.From.Y, X2 = line.To.X, Y2 = line.To.Y, Stroke = new SolidColorBrush(Colors.Black) { Opacity = 0.3 }, StrokeThickness = 1 });
    if (lcd) foreach (var line in LCDGridGeometry.Lines(layout.Source, ActualWidth, ActualHeight)) GuideCanvas.Children.Add(new Line { X1 = line.From.X, Y1 = line.From.Y, X2 = line.To.X, Y2 = line.To.Y, Stroke = new SolidColorBrush(Colors.Black) { Opacity = 0.2 }, StrokeThickness = 1 });
    foreach (var mask in layout.Masks) { var r = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = mask.Width, Height = mask.Height, Fill = _mask }; Canvas.SetLeft(r, mask.X); Canvas.SetTop(r, mask.Y); GuideCanvas.Children.Add(r); }
    // Each guide line is drawn twice: a 3px black stroke, then a 1px white stroke on top. Later
    // children render above earlier ones, so this order gives a white line with a dark outline
    // that reads on any picture.
    foreach (var item in new[] { (_black, 3.0), (_white, 1.0) })
      foreach (var line in layout.Lines) GuideCanvas.Children.Add(new Line { X1 = line.From.X, Y1 = line.From.Y, X2 = line.To.X, Y2 = line.To.Y, Stroke = item.Item1, StrokeThickness = item.Item2 });
  }
  /// <summary>
  /// Maps a stored threshold value to its index in GuideAnalysisSetup.Thresholds. A value not found
  /// in that array falls back to index 1.
  /// </summary>
  static int ThresholdIndex(int threshold)
  {
    var index = Array.IndexOf(GuideAnalysisSetup.Thresholds, threshold);
    return index >= 0 ? index : 1;
  }
  private async Task ShowTransferAsync(bool importing)
  {
    if (!CanEditGuides()) return;
    var text = new TextBox
    {
      Text = importing ? "" : new GuideTransfer(_config, AppSettings.Instance.Get("preview.scanlines.v1", false), AppSettings.Instance.Get("preview.lcdGrid.v1", false), new(Math.Clamp(AppSettings.Instance.Get("monitor.analysis.scope.v1", 0), 0, 4), AppSettings.Instance.Get("monitor.analysis.zebra.v1", false), AppSettings.Instance.Get("monitor.analysis.peaking.v1", false), ThresholdIndex(AppSettings.Instance.Get("monitor.analysis.threshold.v1", 230)), PreviewFXAA.Enabled)).Code,
      IsReadOnly = !importing,
      Header = L10n.L("guides/code"),
      AcceptsReturn = true,
      TextWrapping = TextWrapping.Wrap,
      MaxHeight = 160
    };
    // Hidden until a code fails to decode or apply. Any edit to the text hides it again.
    var error = new TextBlock { Text = L10n.L("guides/invalid_code"), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    text.TextChanged += (_, _) => error.Visibility = Visibility.Collapsed;
    var panel = new StackPanel { Spacing = 12 };
    panel.Children.Add(new TextBlock { Text = L10n.L("guides/transfer_hint"), TextWrapping = TextWrapping.Wrap });
    panel.Children.Add(text);
    panel.Children.Add(error);
    var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = L10n.L(importing ? "guides/import" : "guides/export"), Content = panel, PrimaryButtonText = L10n.L(importing ? "guides/apply_code" : "guides/copy_code"), CloseButtonText = L10n.L("guides/cancel"), DefaultButton = ContentDialogButton.Primary };
    dialog.PrimaryButtonClick += (_, args) =>
    {
      // Membership is checked again at click time because it can change while the dialog is open.
      // Setting Cancel keeps the dialog open.
      if (!CanEditGuides()) { args.Cancel = true; return; }
      if (importing)
      {
        var decoded = GuideTransfer.Decode(text.Text);
        if (decoded is null) { error.Text = L10n.L("guides/invalid_code"); error.Visibility = Visibility.Visible; args.Cancel = true; return; }
        var analysis = decoded.Analysis;
        // Exposure membership is only required when the imported code turns on a scope, zebra or
        // peaking. An all-off analysis section imports without it.
        if (analysis is not null && ((analysis.Scope != 0 || analysis.Zebra || analysis.Peaking) && !CanEditFeature(WindowsMembershipFeature.ExposureMonitor))) { args.Cancel = true; return; }
        var normalHdrReady = (DataContext as MainViewModel)?.IsNativeSpatialPreviewAvailable == true;
        // FXAA is validated, and applied where supported, before any other setting is written. A
        // code that needs FXAA where it is unavailable leaves every setting unchanged.
        if (analysis is not null && ((analysis.Fxaa && !normalHdrReady) || (normalHdrReady && !PreviewFXAA.Set(analysis.Fxaa, true))))
        { error.Text = L10n.L("guides/fxaa_unavailable"); error.Visibility = Visibility.Visible; args.Cancel = true; return; }
        // Without native spatial preview, the imported code always leaves FXAA off.
        if (analysis is not null && !normalHdrReady) AppSettings.Instance.Set("preview.fxaa.v1", false);
        if (analysis is not null)
        {
          AppSettings.Instance.Set("monitor.analysis.scope.v1", analysis.Scope);
          AppSettings.Instance.Set("monitor.analysis.zebra.v1", analysis.Zebra);
          AppSettings.Instance.Set("monitor.analysis.peaking.v1", analysis.Peaking);
          // The threshold travels as an index and is stored as the matching value from Thresholds.
          AppSettings.Instance.Set("monitor.analysis.threshold.v1", GuideAnalysisSetup.Thresholds[analysis.ThresholdIndex]);
          MonitorAnalysisOverlay.NotifySettingsChanged();
        }
        // Scanline and LCD flags are written before Apply, so the redraw triggered by Apply's
        // broadcast already uses them.
        AppSettings.Instance.Set("preview.scanlines.v1", decoded.Scanlines);
        AppSettings.Instance.Set("preview.lcdGrid.v1", decoded.Lcd);
        Apply(decoded.Config);
      }
      else
      {
        // Clipboard access can throw, for example while another process holds the clipboard. On
        // failure the dialog stays open and shows an error.
        try { var data = new DataPackage(); data.SetText(text.Text); Clipboard.SetContent(data); }
        catch (Exception) { error.Text = L10n.L("guides/copy_failed"); error.Visibility = Visibility.Visible; args.Cancel = true; }
      }
    };
    await DialogHelper.ShowAsync(dialog);
  }
  private void OpenMenu(object sender, RoutedEventArgs e)
  {
    // Any failure while building the menu is logged, and a disabled placeholder flyout is shown
    // instead, so the click is never silently lost.
    try { BuildMenu(sender as FrameworkElement ?? GuideButton); }
    catch (Exception ex)
    {
      Logger.Error(nameof(CompositionGuides), ex, "Unable to open monitoring tools");
      new MenuFlyout { Items = { new MenuFlyoutItem { Text = L10n.L("guides/open_failed"), IsEnabled = false } } }.ShowAt(sender as FrameworkElement ?? GuideButton);
    }
  }

  private void BuildMenu(FrameworkElement anchor)
  {
    var menu = new MenuFlyout();
    var menuStyle = new Style(typeof(MenuFlyoutPresenter));
    menuStyle.Setters.Add(new Setter(FrameworkElement.RequestedThemeProperty, anchor.ActualTheme));
    var accessibility = new AccessibilitySettings();
    var uiSettings = new UISettings(); var darkTheme = anchor.ActualTheme == ElementTheme.Dark;
    // With high contrast on, the menu takes the system background and foreground colours instead
    // of the fixed theme colours.
    var bg = accessibility.HighContrast ? uiSettings.GetColorValue(UIColorType.Background) : darkTheme ? Windows.UI.Color.FromArgb(255, 32, 35, 39) : Windows.UI.Color.FromArgb(255, 250, 250, 250);
    var fg = accessibility.HighContrast ? uiSettings.GetColorValue(UIColorType.Foreground) : darkTheme ? Microsoft.UI.Colors.White : Windows.UI.Color.FromArgb(255, 25, 25, 25);
    menuStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(bg)));
    menuStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(fg)));
    menuStyle.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 268d));
    menuStyle.Setters.Add(new Setter(FrameworkElement.MaxWidthProperty, 360d));
    // The menu height follows the window height minus 72, clamped to 160..620. A 720-high root
    // gives 648, clamped to 620. A 200-high root gives 128, raised to 160.
    menuStyle.Setters.Add(new Setter(FrameworkElement.MaxHeightProperty, Math.Clamp((anchor.XamlRoot?.Size.Height ?? 720) - 72, 160d, 620d)));
    menu.MenuFlyoutPresenterStyle = menuStyle;
    menu.Items.Add(new MenuFlyoutItem { Text = L10n.L(!IsProUnlocked ? "pro/composition_locked" : IsActive ? "guides/preview_only" : "guides/waiting_for_source"), IsEnabled = false });
    // The upgrade item only calls CanEditGuides, for its side effect in RequireMembershipFeature.
    // The result is not used.
    if (!IsProUnlocked) { var upgrade = new MenuFlyoutItem { Text = L10n.L("account/buy/pro") }; AutomationProperties.SetAutomationId(upgrade, "MonitoringToolsProEntry"); upgrade.Click += (_, _) => CanEditGuides(); menu.Items.Add(upgrade); }
    // Inserted into the lower advanced-options submenu below. A MenuFlyoutItem may
    // not appear in two flyouts at the same time.
    var monitor = new MenuFlyoutSubItem { Text = L10n.L("studio/title") };
    var accent = new MenuFlyoutSubItem { Text = L10n.L("studio/accent") };
    // Each index is copied into its own local, so every closure selects its own entry.
    for (var index = 0; index < StudioAppearance.AccentNames.Length; index++)
    { var value = index; AddToggle(accent.Items, L10n.L("studio/" + StudioAppearance.AccentNames[index]), StudioAppearance.Accent == index, () => StudioAppearance.Select("studio.appearance.accent.v1", value), feature: null); }
    monitor.Items.Add(accent);
    var skin = new MenuFlyoutSubItem { Text = L10n.L("studio/skin") };
    for (var index = 0; index < StudioAppearance.SkinNames.Length; index++)
    { var value = index; AddToggle(skin.Items, L10n.L("studio/" + StudioAppearance.SkinNames[index]), StudioAppearance.Skin == index, () => StudioAppearance.Select("studio.appearance.skin.v1", value), feature: null); }
    monitor.Items.Add(skin);
    monitor.Items.Add(new MenuFlyoutItem { Text = L10n.L("studio/reset"), Command = new RelayCommand(StudioAppearance.Reset) });
    var advanced = new MenuFlyoutSubItem { Text = L10n.L("guides/tab_quality") };
    var fxaa = new ToggleMenuFlyoutItem { Text = L10n.L("spatial/fxaa"), IsChecked = (DataContext as MainViewModel)?.IsNativeSpatialPreviewAvailable == true && PreviewFXAA.Enabled, IsEnabled = (DataContext as MainViewModel)?.IsNativeSpatialPreviewAvailable == true };
    var cas = new MenuFlyoutSubItem { Text = L10n.L("spatial/cas"), IsEnabled = fxaa.IsEnabled };
    foreach (var level in new[] { 0f, .25f, .5f, .75f, 1f })
    {
      // Exact float comparison holds here because every level is exactly representable: 0, 0.25,
      // 0.5, 0.75 and 1.
      var item = new ToggleMenuFlyoutItem { Text = level == 0 ? L10n.L("spatial/off") : $"{(int)(level * 100)}%", IsChecked = PreviewCAS.Amount == level };
      item.Click += async (_, _) =>
      {
        // On success, the radio-style checks move to this item. Any nonzero sharpening clears the
        // FXAA check, since the two are shown as exclusive.
        if (PreviewCAS.Set(level, true))
        { foreach (var sibling in cas.Items.OfType<ToggleMenuFlyoutItem>()) sibling.IsChecked = sibling == item; if (level > 0) fxaa.IsChecked = false; }
        else
        { item.IsChecked = PreviewCAS.Amount == level; await DialogHelper.ShowAsync(new ContentDialog { XamlRoot = XamlRoot, Title = L10n.L("spatial/cas_unavailable"), CloseButtonText = L10n.L("guides/cancel") }, this); }
      };
      cas.Items.Add(item);
    }
    // A failed FXAA change leaves it unchecked. Once FXAA is on, the CAS check moves to the entry
    // whose text matches the localized "off" label.
    fxaa.Click += (_, _) => { if (!PreviewFXAA.Set(fxaa.IsChecked, true)) fxaa.IsChecked = false; if (PreviewFXAA.Enabled) { foreach (var sibling in cas.Items.OfType<ToggleMenuFlyoutItem>()) sibling.IsChecked = ((MenuFlyoutItem)sibling).Text == L10n.L("spatial/off"); } };
    advanced.Items.Add(fxaa);
    advanced.Items.Add(cas);
    if (PreviewVideoEnhancement.IsExperimentalEnabled)
    {
        var v21Menu = new MenuFlyoutSubItem { Text = L10n.L("video_enhancement/title"), IsEnabled = fxaa.IsEnabled };
        var currentCfg = PreviewVideoEnhancement.CurrentConfig;
        foreach (var (id, label) in new[] {
            (PreviewVideoEnhancement.PresetKind.Off, L10n.L("spatial/off")),
            (PreviewVideoEnhancement.PresetKind.ConsoleCrisp, L10n.L("video_enhancement/preset/console_crisp")),
            (PreviewVideoEnhancement.PresetKind.StreamClean, L10n.L("video_enhancement/preset/stream_clean")),
            (PreviewVideoEnhancement.PresetKind.SupersampleAa, L10n.L("video_enhancement/preset/supersample_aa")),
            (PreviewVideoEnhancement.PresetKind.LowLatency, L10n.L("video_enhancement/preset/low_latency")),
            (PreviewVideoEnhancement.PresetKind.Custom, L10n.L("video_enhancement/preset/custom"))
        })
        {
            var selectedKind = id;
            // Off is checked when enhancement is disabled. A preset is checked only when
            // enhancement is enabled and its id matches the stored preset.
            var isChecked = selectedKind == PreviewVideoEnhancement.PresetKind.Off ? currentCfg.Enabled == 0 : (currentCfg.Enabled != 0 && currentCfg.Preset == (int)selectedKind);
            var presetItem = new ToggleMenuFlyoutItem { Text = label, IsChecked = isChecked };
            presetItem.Click += (_, _) =>
            {
                var cfg = PreviewVideoEnhancement.CreatePresetConfig(selectedKind);
                // Switching between presets while enhancement is on keeps the user's resolution
                // and compare modes. Turning it on from Off takes the preset's own defaults.
                if (selectedKind != PreviewVideoEnhancement.PresetKind.Off && currentCfg.Enabled != 0)
                {
                    cfg.ResolutionMode = PreviewVideoEnhancement.CurrentConfig.ResolutionMode;
                    cfg.CompareMode = PreviewVideoEnhancement.CurrentConfig.CompareMode;
                }
                if (PreviewVideoEnhancement.Apply(in cfg))
                {
                    foreach (var sibling in v21Menu.Items.OfType<ToggleMenuFlyoutItem>()) sibling.IsChecked = (sibling == presetItem);
                }
                else
                {
                    // A rejected apply restores this item's check to its state when the menu was
                    // built.
                    presetItem.IsChecked = isChecked;
                }
            };
            v21Menu.Items.Add(presetItem);
        }
        v21Menu.Items.Add(new MenuFlyoutSeparator());
        var resSub = new MenuFlyoutSubItem { Text = L10n.L("video_enhancement/resolution_label") };
        foreach (var (id, label) in new[] {
            (PreviewVideoEnhancement.ResolutionKind.AutoViewport, L10n.L("video_enhancement/resolution/auto")),
            (PreviewVideoEnhancement.ResolutionKind.Target1440P, L10n.L("video_enhancement/resolution/1440p")),
            (PreviewVideoEnhancement.ResolutionKind.Target4K, L10n.L("video_enhancement/resolution/4k")),
            (PreviewVideoEnhancement.ResolutionKind.Supersample2X, L10n.L("video_enhancement/resolution/ssaa2x")),
            (PreviewVideoEnhancement.ResolutionKind.NativeClean, L10n.L("video_enhancement/resolution/native_clean"))
        })
        {
            var targetRes = id;
            var resItem = new ToggleMenuFlyoutItem { Text = label, IsChecked = currentCfg.ResolutionMode == (int)targetRes };
            resItem.Click += (_, _) =>
            {
                var cfg = PreviewVideoEnhancement.CurrentConfig;
                cfg.ResolutionMode = (int)targetRes;
                if (cfg.Enabled == 0 || PreviewVideoEnhancement.Apply(in cfg))
                    foreach (var sibling in resSub.Items.OfType<ToggleMenuFlyoutItem>()) sibling.IsChecked = (sibling == resItem);
            };
            resSub.Items.Add(resItem);
        }
        v21Menu.Items.Add(resSub);
        var cmpSub = new MenuFlyoutSubItem { Text = L10n.L("video_enhancement/compare/mode") };
        foreach (var (id, label) in new[] {
            (PreviewVideoEnhancement.CompareKind.Off, L10n.L("video_enhancement/compare/enhanced")),
            (PreviewVideoEnhancement.CompareKind.Original, L10n.L("video_enhancement/compare/original")),
            (PreviewVideoEnhancement.CompareKind.SplitVertical, L10n.L("video_enhancement/compare/split")),
            (PreviewVideoEnhancement.CompareKind.SplitHorizontal, L10n.L("video_enhancement/compare/split_horizontal")),
            (PreviewVideoEnhancement.CompareKind.ResidualHeat, L10n.L("video_enhancement/compare/residual"))
        })
        {
            var targetCmp = id;
            var cmpItem = new ToggleMenuFlyoutItem { Text = label, IsChecked = currentCfg.CompareMode == (int)targetCmp };
            cmpItem.Click += (_, _) =>
            {
                var cfg = PreviewVideoEnhancement.CurrentConfig;
                cfg.CompareMode = (int)targetCmp;
                if (cfg.Enabled == 0 || PreviewVideoEnhancement.Apply(in cfg))
                    foreach (var sibling in cmpSub.Items.OfType<ToggleMenuFlyoutItem>()) sibling.IsChecked = (sibling == cmpItem);
            };
            cmpSub.Items.Add(cmpItem);
        }
        v21Menu.Items.Add(cmpSub);
        {
            var resetItem = new MenuFlyoutItem { Text = L10n.L("video_enhancement/reset_budget"), Command = new CommunityToolkit.Mvvm.Input.RelayCommand(() => PreviewVideoEnhancement.NotifySessionBoundary(PreviewVideoEnhancement.ResetReasonKind.PauseResume)) };
            v21Menu.Items.Add(resetItem);
            advanced.Items.Add(v21Menu);
        }
    }
    advanced.Items.Add(new MenuFlyoutItem { Text = L10n.L("spatial/cas_hint"), IsEnabled = false });
    advanced.Items.Add(new MenuFlyoutItem { Text = L10n.L("spatial/windows_hint"), IsEnabled = false });
    var externalSub = new MenuFlyoutSubItem { Text = L10n.L("external/clean") };
    externalSub.Items.Add(new MenuFlyoutItem { Text = L10n.L("external/close"), Command = new RelayCommand(ExternalOutputWindow.CloseOutput) });
    try
    {
      if (DataContext is MainViewModel externalVM)
      {
        var main = App.MainWindow;
        if (main is not null)
        {
          // If the main window's display cannot be resolved, the primary display is used as the
          // current one.
          var current = DisplayArea.GetFromWindowId(main.AppWindow.Id, DisplayAreaFallback.Primary);
          foreach (var area in DesktopDisplayEnumerator.GetDisplayAreas())
            if (!area.DisplayId.Equals(current.DisplayId))
            {
              var target = area;
              externalSub.Items.Add(new MenuFlyoutItem { Text = $"{L10n.L("external/clean")} {area.DisplayId.Value}", Command = new RelayCommand(() => ExternalOutputWindow.Open(externalVM, target)) });
            }
        }
      }
    }
    catch (Exception ex)
    {
      Logger.Error(nameof(CompositionGuides), ex, "External display enumeration unavailable");
    }
    // A count of 1 means only the Close item exists, so no other display was found.
    if (externalSub.Items.Count == 1) externalSub.Items.Add(new MenuFlyoutItem { Text = L10n.L("external/waiting"), IsEnabled = false });
    menu.Items.Add(externalSub);
    var guideGrid = new MenuFlyoutSubItem { Text = L10n.L("guides/grid") };
    // The array index is the stored Grid value, so the order here is part of the saved format.
    string[] guideNames = { "off", "thirds", "golden", "diagonal" };
    for (var index = 0; index < guideNames.Length; index++)
    { var choice = index; AddToggle(guideGrid.Items, L10n.L("guides/" + guideNames[index]), _config.Grid == index, () => Apply(_config with { Grid = choice }), "CompositionGrid" + guideNames[index]); }
    menu.Items.Add(guideGrid);
    // Safe is a bit mask: bit 1 is the 90% area and bit 2 is the 80% area. XOR toggles one area
    // without touching the other.
    AddToggle(menu.Items, L10n.L("guides/safe90"), (_config.Safe & 1) != 0, () => Apply(_config with { Safe = _config.Safe ^ 1 }), "CompositionSafe90");
    AddToggle(menu.Items, L10n.L("guides/safe80"), (_config.Safe & 2) != 0, () => Apply(_config with { Safe = _config.Safe ^ 2 }), "CompositionSafe80");
    AddToggle(menu.Items, L10n.L("guides/center"), _config.Center, () => Apply(_config with { Center = !_config.Center }), "CompositionCenter");
    var matte = new MenuFlyoutSubItem { Text = L10n.L("guides/matte") };
    // The index is the stored Matte value, and index 0 is off. Only the first entry is localized;
    // the ratios are literal labels.
    string[] matteNames = { L10n.L("guides/off"), "1:1", "4:5", "9:16", "2.39:1" };
    for (var index = 0; index < matteNames.Length; index++)
    { var choice = index; AddToggle(matte.Items, matteNames[index], _config.Matte == index, () => Apply(_config with { Matte = choice })); }
    menu.Items.Add(matte);
    // Scanlines and the LCD grid are not part of the configuration, so the unchanged configuration
    // is rebroadcast just to make every instance redraw.
    AddToggle(advanced.Items, L10n.L("monitor/scanlines"), AppSettings.Instance.Get("preview.scanlines.v1", false), () => { AppSettings.Instance.Set("preview.scanlines.v1", !AppSettings.Instance.Get("preview.scanlines.v1", false)); CurrentChanged?.Invoke(_config); });
    AddToggle(advanced.Items, L10n.L("monitor/lcd"), AppSettings.Instance.Get("preview.lcdGrid.v1", false), () => { AppSettings.Instance.Set("preview.lcdGrid.v1", !AppSettings.Instance.Get("preview.lcdGrid.v1", false)); CurrentChanged?.Invoke(_config); });
    // Exposure tools are a separate Pro membership. Tools and Advanced Options
    // stay visible for free accounts so the capability is clear.
    var analysis = new MenuFlyoutSubItem { Text = L10n.L("analysis/title") };
    analysis.Items.Add(new MenuFlyoutItem { Text = L10n.L("analysis/source"), IsEnabled = false });
    // Scope indices 0..4 are the stored values, matching the clamp used when exporting.
    for (var index = 0; index < 5; index++) { var value = index; AddToggle(analysis.Items, L10n.L(new[] { "analysis/off", "analysis/histogram", "analysis/waveform", "analysis/parade", "analysis/vector" }[index]), AppSettings.Instance.Get("monitor.analysis.scope.v1", 0) == index, () => { AppSettings.Instance.Set("monitor.analysis.scope.v1", value); MonitorAnalysisOverlay.NotifySettingsChanged(); }, feature: WindowsMembershipFeature.ExposureMonitor); }
    foreach (var (title, key) in new[] { ("analysis/zebra", "monitor.analysis.zebra.v1"), ("analysis/peaking", "monitor.analysis.peaking.v1") })
    {
      AddToggle(analysis.Items, L10n.L(title), AppSettings.Instance.Get(key, false), () => { AppSettings.Instance.Set(key, !AppSettings.Instance.Get(key, false)); MonitorAnalysisOverlay.NotifySettingsChanged(); }, feature: WindowsMembershipFeature.ExposureMonitor);
    }
    var threshold = new MenuFlyoutSubItem { Text = L10n.L("analysis/threshold") };
    foreach (var value in new[] { 179, 230, 242, 255 })
    {
      // The label is the threshold as a percentage of 255, rounded half away from zero. For
      // example, 179 becomes 70%, 230 becomes 90%, 242 becomes 95% and 255 becomes 100%.
      AddToggle(threshold.Items, $"{(int)Math.Round(value * 100.0 / 255.0, MidpointRounding.AwayFromZero)}%", AppSettings.Instance.Get("monitor.analysis.threshold.v1", 230) == value, () => { AppSettings.Instance.Set("monitor.analysis.threshold.v1", value); MonitorAnalysisOverlay.NotifySettingsChanged(); }, feature: WindowsMembershipFeature.ExposureMonitor);
    }
    analysis.Items.Add(threshold);
    analysis.Items.Add(new MenuFlyoutItem { Text = L10n.L("analysis/reset"), Command = new RelayCommand(() => { AppSettings.Instance.Set("monitor.analysis.scope.v1", 0); AppSettings.Instance.Set("monitor.analysis.zebra.v1", false); AppSettings.Instance.Set("monitor.analysis.peaking.v1", false); MonitorAnalysisOverlay.NotifySettingsChanged(); }) });
    menu.Items.Add(analysis);
    menu.Items.Add(advanced);
    advanced.Items.Add(new MenuFlyoutSeparator());
    advanced.Items.Add(monitor);
    // Removing the display submenu and adding it again moves it below the analysis and advanced
    // entries.
    menu.Items.Remove(externalSub);
    menu.Items.Add(externalSub);
    var channels = new MenuFlyoutSubItem { Text = L10n.L("monitor/channels") };
    channels.Items.Add(new MenuFlyoutItem { Text = L10n.L("monitor/hint"), IsEnabled = false });
    channels.Items.Add(new MenuFlyoutItem { Text = L10n.L("monitor/falsecolor_legend"), IsEnabled = false });
    if (DataContext is MainViewModel vm)
        {
        foreach (var look in MonitorColorChecks.Looks)
        {
            var item = new ToggleMenuFlyoutItem { Text = L10n.L(look.DisplayNameKey.Replace('.', '/')), IsChecked = vm.SelectedBuiltinLutId == look.Id, IsEnabled = vm.CanEditLut };
            item.Click += async (_, _) => await vm.SelectBuiltinLutAsync(look.Id);
            channels.Items.Add(item);
        }
        var cancel = new MenuFlyoutItem { Text = L10n.L("monitor/return"), IsEnabled = vm.CanCancelLutDraft };
        cancel.Click += (_, _) => vm.CancelLutDraftCommand.Execute(null);
        channels.Items.Add(cancel);
        }
    menu.Items.Add(channels);
    menu.Items.Add(new MenuFlyoutSeparator());
    var setup = new MenuFlyoutSubItem { Text = L10n.L("guides/tab_setup") };
    var export = new MenuFlyoutItem { Text = L10n.L("guides/export") };
    export.Click += async (_, _) => await ShowTransferAsync(false);
    setup.Items.Add(export);
    var import = new MenuFlyoutItem { Text = L10n.L("guides/import") };
    import.Click += async (_, _) => await ShowTransferAsync(true);
    setup.Items.Add(import);
    setup.Items.Add(new MenuFlyoutSeparator());
    AddAction(setup.Items, "save", () => AppSettings.Instance.Set(SavedKey, _config.Encode()));
    // The saved configuration is read once, when the menu is built. Restore uses that snapshot.
    var saved = GuideConfiguration.Decode(AppSettings.Instance.Get<string>(SavedKey, null));
    AddAction(setup.Items, "restore", () => { if (saved is not null) Apply(saved); }, saved is not null);
    AddAction(setup.Items, "delete", () => AppSettings.Instance.Remove(SavedKey), AppSettings.Instance.ContainsKey(SavedKey));
    menu.Items.Add(setup);
    AddAction(menu.Items, "reset", () => { AppSettings.Instance.Set("preview.scanlines.v1", false); AppSettings.Instance.Set("preview.lcdGrid.v1", false); AppSettings.Instance.Set("monitor.analysis.scope.v1", 0); AppSettings.Instance.Set("monitor.analysis.zebra.v1", false); AppSettings.Instance.Set("monitor.analysis.peaking.v1", false); MonitorAnalysisOverlay.NotifySettingsChanged(); Apply(GuideConfiguration.Off); }, true);
    // Applies the anchor's theme to every item recursively, so nested submenus match the presenter
    // style.
    StyleTree(menu.Items);
    menu.Opened += (_, _) => ToolsVisibilityChanged?.Invoke(true);
    menu.Closed += (_, _) => ToolsVisibilityChanged?.Invoke(false);
    menu.ShowAt(anchor);

    void StyleTree(System.Collections.Generic.IEnumerable<MenuFlyoutItemBase> items)
    {
      foreach (var entry in items)
      {
        entry.RequestedTheme = anchor.ActualTheme;
        if (entry is MenuFlyoutSubItem sub) StyleTree(sub.Items);
      }
    }
  }
  private bool CanEditGuides() => CanEditFeature(WindowsMembershipFeature.Composition);
  private bool CanEditFeature(WindowsMembershipFeature feature) => DataContext is MainViewModel model && model.RequireMembershipFeature(feature, feature == WindowsMembershipFeature.ExposureMonitor ? "pro/exposure_locked" : "pro/composition_locked");
  private void AddToggle(System.Collections.Generic.IList<MenuFlyoutItemBase> items, string text, bool selected, Action action, string? automationId = null, WindowsMembershipFeature? feature = WindowsMembershipFeature.Composition)
  {
    // A badge is shown only for gated items, and only when a MainViewModel is available.
    var state = feature is { } membershipFeature && DataContext is MainViewModel model ? model.FeatureAccessBadge(membershipFeature) : "";
    var item = new ToggleMenuFlyoutItem { Text = text + (state.Length == 0 ? "" : " · " + state), IsChecked = selected };
    if (automationId is not null) AutomationProperties.SetAutomationId(item, automationId);
    item.Click += (_, _) =>
    {
      // If access is refused, the item reverts to its original check state instead of leaving the
      // toggle flipped.
      if ((feature is null || CanEditFeature(feature.Value))) action(); else item.IsChecked = selected;
    };
    items.Add(item);
  }
  private void AddAction(System.Collections.Generic.IList<MenuFlyoutItemBase> items, string key, Action action, bool enabled = true)
  { var item = new MenuFlyoutItem { Text = L10n.L("guides/" + key), IsEnabled = enabled }; item.Click += (_, _) => { if (CanEditGuides()) action(); }; items.Add(item); }
}
