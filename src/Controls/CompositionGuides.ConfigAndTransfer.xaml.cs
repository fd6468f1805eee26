/*
 * Holds the current composition-guide configuration, persists it and broadcasts changes through
 * the static CurrentChanged event so other listeners can update. A transfer dialog either exports
 * a read-only code or imports one. The code bundles the guides, the scanline and LCD-grid preview
 * flags, and exposure-analysis settings. On import it checks membership and FXAA availability
 * before applying anything, keeping the dialog open on failure. Menu toggles built here run their
 * action only when the bound membership feature may be edited.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Lut;
using SelvoNor.Services;
using Microsoft.UI;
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
  private GuideConfiguration _config = GuideConfiguration.Off;
  private readonly SolidColorBrush _white = new(Colors.White), _black = new(Colors.Black), _mask = new(Color.FromArgb(0x78, 0, 0, 0));
  /// <summary>
  /// Decodes the persisted guide string and falls back to Off when Decode returns null. The event
  /// is raised even if nothing changed.
  /// </summary>
  internal static void ReloadAll() { CurrentChanged?.Invoke(GuideConfiguration.Decode(AppSettings.Instance.Get<string>(CurrentKey, "")) ?? GuideConfiguration.Off); }
  /// <summary>
  /// Returns silently without permission. Otherwise it updates the field, persists the encoded form
  /// and then notifies, in that order.
  /// </summary>
  private void Apply(GuideConfiguration config) { if (!CanEditGuides()) return; _config = config; AppSettings.Instance.Set(CurrentKey, config.Encode()); CurrentChanged?.Invoke(config); }
  private async Task ShowTransferAsync(bool importing)
  {
    if (!CanEditGuides()) return;
    // Export clamps the stored scope to 0..4 and stores the threshold as an index. Import maps
    // that index back through GuideAnalysisSetup.Thresholds.
    var text = new TextBox
    {
      Text = importing ? "" : new GuideTransfer(_config, AppSettings.Instance.Get("preview.scanlines.v1", false), AppSettings.Instance.Get("preview.lcdGrid.v1", false), new(Math.Clamp(AppSettings.Instance.Get("monitor.analysis.scope.v1", 0), 0, 4), AppSettings.Instance.Get("monitor.analysis.zebra.v1", false), AppSettings.Instance.Get("monitor.analysis.peaking.v1", false), ThresholdIndex(AppSettings.Instance.Get("monitor.analysis.threshold.v1", 230)), PreviewFXAA.Enabled)).Code,
      IsReadOnly = !importing,
      Header = L10n.L("guides/code"),
      AcceptsReturn = true,
      TextWrapping = TextWrapping.Wrap,
      MaxHeight = 160
    };
    var error = new TextBlock { Text = L10n.L("guides/invalid_code"), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    // Any edit hides a stale error from the previous attempt.
    text.TextChanged += (_, _) => error.Visibility = Visibility.Collapsed;
    var panel = new StackPanel { Spacing = 12 };
    panel.Children.Add(new TextBlock { Text = L10n.L("guides/transfer_hint"), TextWrapping = TextWrapping.Wrap });
    panel.Children.Add(text);
    panel.Children.Add(error);
    var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = L10n.L(importing ? "guides/import" : "guides/export"), Content = panel, PrimaryButtonText = L10n.L(importing ? "guides/apply_code" : "guides/copy_code"), CloseButtonText = L10n.L("guides/cancel"), DefaultButton = ContentDialogButton.Primary };
    dialog.PrimaryButtonClick += (_, args) =>
    {
      // Permission is checked again at click time. Setting Cancel keeps the dialog open.
      if (!CanEditGuides()) { args.Cancel = true; return; }
      if (importing)
      {
        var decoded = GuideTransfer.Decode(text.Text);
        if (decoded is null) { error.Text = L10n.L("guides/invalid_code"); error.Visibility = Visibility.Visible; args.Cancel = true; return; }
        var analysis = decoded.Analysis;
        // Enabling scope, zebra or peaking needs ExposureMonitor access. This check comes before
        // any setting is written, so a rejected code changes nothing.
        if (analysis is not null && ((analysis.Scope != 0 || analysis.Zebra || analysis.Peaking) && !CanEditFeature(WindowsMembershipFeature.ExposureMonitor))) { args.Cancel = true; return; }
        var normalHdrReady = (DataContext as MainViewModel)?.IsNativeSpatialPreviewAvailable == true;
        // FXAA is refused when the native preview is unavailable and FXAA was requested. When the
        // preview is available, PreviewFXAA.Set must succeed for either value.
        if (analysis is not null && ((analysis.Fxaa && !normalHdrReady) || (normalHdrReady && !PreviewFXAA.Set(analysis.Fxaa, true))))
        { error.Text = L10n.L("guides/fxaa_unavailable"); error.Visibility = Visibility.Visible; args.Cancel = true; return; }
        // Without the native preview, FXAA was necessarily false here, so it is stored directly.
        if (analysis is not null && !normalHdrReady) AppSettings.Instance.Set("preview.fxaa.v1", false);
        if (analysis is not null)
        {
          AppSettings.Instance.Set("monitor.analysis.scope.v1", analysis.Scope);
          AppSettings.Instance.Set("monitor.analysis.zebra.v1", analysis.Zebra);
          AppSettings.Instance.Set("monitor.analysis.peaking.v1", analysis.Peaking);
          AppSettings.Instance.Set("monitor.analysis.threshold.v1", GuideAnalysisSetup.Thresholds[analysis.ThresholdIndex]);
          MonitorAnalysisOverlay.NotifySettingsChanged();
        }
        AppSettings.Instance.Set("preview.scanlines.v1", decoded.Scanlines);
        AppSettings.Instance.Set("preview.lcdGrid.v1", decoded.Lcd);
        // Guides are applied last, after the preview and analysis settings are saved.
        Apply(decoded.Config);
      }
      else
      {
        // If the clipboard throws, the dialog stays open with a message instead of closing.
        try { var data = new DataPackage(); data.SetText(text.Text); Clipboard.SetContent(data); }
        catch (Exception) { error.Text = L10n.L("guides/copy_failed"); error.Visibility = Visibility.Visible; args.Cancel = true; }
      }
    };
    await DialogHelper.ShowAsync(dialog);
  }
  private void AddToggle(System.Collections.Generic.IList<MenuFlyoutItemBase> items, string text, bool selected, Action action, string? automationId = null, WindowsMembershipFeature? feature = WindowsMembershipFeature.Composition)
  {
    // The badge is empty when there is no feature or the DataContext is not a MainViewModel. In
    // that case no " · " suffix is added.
    var state = feature is { } membershipFeature && DataContext is MainViewModel model ? model.FeatureAccessBadge(membershipFeature) : "";
    var item = new ToggleMenuFlyoutItem { Text = text + (state.Length == 0 ? "" : " · " + state), IsChecked = selected };
    if (automationId is not null) AutomationProperties.SetAutomationId(item, automationId);
    item.Click += (_, _) =>
    {
      // A null feature means the toggle is ungated. A refused click restores the checked state
      // from menu-build time, because the item flips its check on click.
      if ((feature is null || CanEditFeature(feature.Value))) action(); else item.IsChecked = selected;
    };
    items.Add(item);
  }
}
