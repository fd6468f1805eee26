using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.Studio {
  sealed partial class StudioWindow : UserControl {
    void BuildLayerRows() {
      _layers.Children.Clear();
      foreach (var layer in _scene.Draft.Layers.Reverse()) {
        var source = layer.Source;
        var unavailable = SourceUnavailable(layer);
        var label = DisplayLayerName(layer);
        var row = new Grid { ColumnSpacing = 4, RowSpacing = 4 };
        row.AllowDrop = true;
        row.CanDrag = true;
        row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (var column = 0; column < 5; column++) row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var copy = new StackPanel { Spacing = 2 };
        copy.Children.Add(new TextBlock { Text = label, TextTrimming = TextTrimming.CharacterEllipsis, FontSize = 13, FontWeight = FontWeights.SemiBold });
        var subtitle = layer.Source == 0 ? T("row_main_sub") :
          (layer.Kind == StudioSourceKind.Camera ? T("s_7a63040587") : layer.Kind == StudioSourceKind.Image ? T("row_image_sub") : layer.Kind == StudioSourceKind.VideoFile ? T("row_video_sub") : layer.Kind == StudioSourceKind.Desktop ? T("row_desktop_sub") : layer.Kind == StudioSourceKind.Window ? T("s_cfac517f57") : L10n.L("pririlia_link/title"));
        if (layer.Source == _scene.LayoutPrimarySource) subtitle = T("primary_source_layout_label") + " · " + subtitle;
        copy.Children.Add(new TextBlock { Text = subtitle + (unavailable ? T("source_unavailable_in_capture_suffix") : ""), FontSize = 11, Opacity = 0.7, TextTrimming = TextTrimming.CharacterEllipsis, });
        var content = new Grid { ColumnSpacing = 8 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.Children.Add(new FontIcon {
          Glyph = layer.Kind == StudioSourceKind.Image ? "\uEB9F" : layer.Kind == StudioSourceKind.VideoFile ? "\uE714" : layer.Kind == StudioSourceKind.Link ? "\uE701" : layer.Kind == StudioSourceKind.Desktop || layer.Kind == StudioSourceKind.Window ? "\uE7F4"
            : "\uE722",
          FontSize = 15, VerticalAlignment = VerticalAlignment.Center
        });
        Grid.SetColumn(copy, 1); content.Children.Add(copy);
        var select = new Button {
          Content = content,
          MinHeight = 42,
          Padding = new Thickness(4),
          BorderThickness = new Thickness(0),
          Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
          HorizontalAlignment = HorizontalAlignment.Stretch,
          HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetAutomationId(select, "StudioSelectSource" + source);
        AutomationProperties.SetItemStatus(select, T("source_flip_horizontal")
          + ": " + (layer.Mirrored ? T("s_337c901167") : T("source_not_mirrored"))
          + "; " + T("s_7dfba6ec06")
          + ": " + (layer.VerticallyMirrored ? T("s_337c901167") : T("source_not_mirrored"))
          + "; " + T("source_rotation") + ": " + (layer.QuarterTurns * 90) + "°; "
          + (layer.Locked ? T("source_locked") : T("source_unlocked")));
        ToolTipService.SetToolTip(select, label is "iPhone" or "Android" ? label + " · " + T("s_d265790207") : label);
        select.Click += (_, _) => SelectSourceForEditing(source);
        Grid.SetColumnSpan(select, 6); row.Children.Add(select);
        MiniButton(1, layer.Visible ? "\uE7B3" : "\uED1A", layer.Visible ? T("hide") : T("show_short"),
          () => EditLayer(source, item => item with { Visible = !item.Visible }));
        if (layer.Source != 0 && (layer.Kind == StudioSourceKind.Image || layer.Kind == StudioSourceKind.VideoFile
            || layer.Kind == StudioSourceKind.Window || layer.Kind == StudioSourceKind.Desktop || layer.Kind == StudioSourceKind.Link))
          MiniButton(2, "\uE895", T("mirror_short"), null).Click += async (_, _) => {
            if (_busy || _dragging || _closed) return;
            ShowDraft(); UpdateLayer(source, item => item with { VerticallyMirrored = !item.VerticallyMirrored }); await RefreshDraftAsync();
          };
        MiniButton(3, layer.Locked ? "\uE72E" : "\uE785", layer.Locked ? T("unlock_short") : T("s_e369f53613"),
          () => EditLayer(source, item => item with { Locked = !item.Locked }));
        if (layer.Source != 0) MiniButton(4, "\uE74D", T("delete"), () => DeleteLayerAsync(source));
        var actions = new MenuFlyout();
        var menuSceneId = _sceneLibrary?.SelectedId;
        var sourceIndex = Array.FindIndex(_scene.Draft.Layers, item => item.Source == source);
        var setMain = new MenuFlyoutItem {
          Text = T("set_primary"),
          IsEnabled = layer.Source != _scene.LayoutPrimarySource || !layer.Visible
        };
        AutomationProperties.SetAutomationId(setMain, "StudioSourceSetMain" + layer.Source);
        setMain.Click += (_, _) => EditLayer(source, item => item with { Visible = true });
        actions.Items.Add(setMain);
        actions.Items.Add(new MenuFlyoutSeparator());
        sourceMenuItem("StudioSourceBringFront", T("bring_front"), () => EditLayer(source, l => _scene.BringForward(l, _scene.Draft.Layers.Length - 1)), sourceIndex < _scene.Draft.Layers.Length - 1);
        sourceMenuItem("StudioSourceSendBack", T("send_back"), () => EditLayer(source, l => _scene.SendBackward(l)), sourceIndex > 0);
        var lockPosition = new ToggleMenuFlyoutItem { Text = layer.Locked ? T("unlock_position") : T("s_e369f53613"), IsChecked = layer.Locked };
        AutomationProperties.SetAutomationId(lockPosition, "StudioSourceLock" + layer.Source);
        lockPosition.Click += (_, _) => EditLayer(source, item => item with { Locked = lockPosition.IsChecked });
        actions.Items.Add(lockPosition);
        if (layer.Source != 0) {
          actions.Items.Add(new MenuFlyoutSeparator());
          var remove = new MenuFlyoutItem { Text = T("s_9847db460a") };
          AutomationProperties.SetAutomationId(remove, "StudioSourceDelete" + layer.Source);
          remove.Click += (_, _) => DeleteLayerAsync(source); actions.Items.Add(remove);
        }
        var more = MiniButton(5, "\uE712", T("more_options"), null);
        more.Flyout = actions; AutomationProperties.SetAutomationId(more, "StudioSourceMore" + layer.Source);
        row.DragStarting += (_, args) => { _dragging = true; if (_sceneLibrary != null) _sceneLibrary.Error = null; args.Data.RequestedOperation = DataPackageOperation.Move; args.Data.Properties[_sourceDragFormat] = source; void restore() { _dragging = false; ShowDraft(); DrawHandles(); BuildLayerRows(); RefreshPreviewDisplay(); } row.DropCompleted += (_, _) => restore(); };
        row.DragOver += (_, args) => { if (!_busy && !_dragging && args.DataView.Contains(_sourceDragFormat)) args.AcceptedOperation = DataPackageOperation.Move; };
        row.Drop += (_, args) => { _ = MoveSourceAsync(args.DataView, source); };
        var card = (Border)Microsoft.UI.Xaml.Markup.XamlReader.Load("<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Padding='6' CornerRadius='8' BorderThickness='1' Background='{ThemeResource ControlFillColorSecondaryBrush}' BorderBrush='{ThemeResource ControlStrokeColorDefaultBrush}'/>");
        if (layer.Source == _selectedSource) card.BorderBrush = new SolidColorBrush(Microsoft.UI.Colors.DarkOrange);
        card.Child = row; AutomationProperties.SetAutomationId(card, "StudioPictureCard" + layer.Source);
        _layers.Children.Add(card);
        V2FeatureGuideDialog.AttachWorkspaceHelp(row, V2GuideFeature.mediaSources);
      }
    }
    bool SelectSourceForEditing(int source) {
      if (_dragging || _closed || !_scene.Draft.Layers.Any(layer => layer.Source == source)) return false;
      ShowDraft(); _canvasHasFocus = false; _selectedSource = source;
      RefreshPictureBeautySchedule(false);
      DrawHandles(); BuildLayerRows();
      return true;
    }
    string DisplayLayerName(StudioSceneLayer layer) {
      if (layer.Kind == StudioSourceKind.Link) {
        var link = layer.Name is "Pririlia Link" or "PRIRILIA Link" ? T("pririlia_link") : layer.Name;
        return L10n.L("windows/link_hub/connected_source", link);
      }
      if (layer.Source != 0 || layer.Name != "Primary") return layer.Name;
      var current = _vm.CurrentStudioPrimaryDescriptor();
      return string.IsNullOrWhiteSpace(current.label) ? T("s_a86f42322c") : current.label;
    }
    /// The Link hub can learn a friendlier iPhone/Android device name
    /// after the source row already exists. Update resting labels only;
    /// never re-render the live stage or fight with gesture editing.
    void RefreshRuntimeDisplayNames() {
      if (_dragging || _closed) return;
      var changed = false;
      foreach (var layer in _scene.Draft.Layers.Where(layer => layer.Kind == StudioSourceKind.Link).ToArray()) {
        if (RuntimeEpoch(layer) == 0 || !_linkStatus.TryGetValue(layer.Source, out var status)) continue;
        var name = status.DeviceLabel;
        if (name is { Length: > 0 }) changed |= _scene.ResolveGenericLinkName(layer.RuntimeId, name);
      }
      if (!changed) return;
      DrawHandles();
      BuildLayerRows();
      RebuildLinkMixerRows();
    }
    void UpdateLayer(int source, Func<StudioSceneLayer, StudioSceneLayer> change) {
      var layer = _scene.Draft.Layers.FirstOrDefault(item => item.Source == source);
      if (layer != null) _scene.Update(change(layer));
    }
    void EditLayer(int source, Func<StudioSceneLayer, StudioSceneLayer> change) {
      if (_busy || _dragging || _closed) return;
      ShowDraft(); UpdateLayer(source, change); RefreshDraft(true);
    }
    async Task InspectLayerAsync(int source) {
      var layer = _scene.Draft.Layers.FirstOrDefault(item => item.Source == source);
      if (layer == null || _closed) return;
      var status = SourceUnavailable(layer) ? T("source_unavailable_ready") : T("source_available_ready");
      var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = layer.Name,
        Content = new TextBlock { Text = status + "\n" + (layer.Kind is StudioSourceKind.Desktop or StudioSourceKind.Window
          ? _desktopNames.GetValueOrDefault(source, "") : layer.Kind.ToString()), TextWrapping = TextWrapping.Wrap },
        CloseButtonText = T("s_bde5f56078") };
      _pickerOpen = true;
      try { await DialogHelper.ShowAsync(dialog); } finally { _pickerOpen = false; }
    }
  }
}
