/*
 * Builds the studio's source list: one card per draft layer, with the front-most layer at the top,
 * each card holding a select button, round tool buttons and a "more" menu. Every card's handlers
 * capture that layer's source number and act on the scene through EditLayer, MoveLayerTo,
 * RemoveAuxiliary, DuplicateSource or PromoteToMainPicture, then refresh the draft or rebuild the
 * list. The shared flags _busy, _dragging and _closed block edits, selection and drops, and
 * _selectedSource decides which card gets the highlighted border. Rows can be dragged onto one
 * another to reorder layers, using a private data format that carries the source number as text.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Pickers;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private void BuildLayerRows()
    {
        // The list is rebuilt from scratch on every call, so old cards and their handlers are
        // thrown away rather than patched; selection, renames and drops all lead back here.
        _layers.Children.Clear();
        // Layers are stored bottom to top, since send-back moves a layer to index 0, so reversing
        // puts the front-most layer first in the list.
        foreach (var l in _scene.Draft.Layers.Reverse())
        {
            // The loop variable is copied into a local that every handler below captures, and the
            // name and unavailability are computed once per card.
            var layer = l; var unavailable = SourceUnavailable(layer); var layerName = DisplayLayerName(layer);
            var row = new Grid { ColumnSpacing = 4, RowSpacing = 4, AllowDrop = true, CanDrag = true };
            row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 stretches for the select button's text, and the five auto-width columns
            // hold the round tool buttons that sit over the select button's span.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); for (var i = 0; i < 5; i++) row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var meta = new StackPanel { Spacing = 2 };
            meta.Children.Add(new TextBlock { Text = layerName, TextTrimming = TextTrimming.CharacterEllipsis, FontSize = 13, FontWeight = FontWeights.SemiBold });
            // Source 0 gets its own label whatever its Kind, and any kind not listed, such as
            // Link, falls back to the link title.
            var kindLabel = layer.Source == 0 ? T("s_2579e35c6f")
                : layer.Kind switch { StudioSourceKind.Camera => T("s_7a63040587"), StudioSourceKind.Image => T("s_c3b4142964"), StudioSourceKind.VideoFile => T("s_cfbe5910f4"), StudioSourceKind.Desktop => T("s_e7e92dfcf0"), StudioSourceKind.Window => T("s_cfac517f57"), _ => L10n.L("pririlia_link/title") };
            var subtitle = kindLabel;
            // The layout's primary source gets an extra label in front, joined with " · ".
            if (layer.Source == _scene.LayoutPrimarySource) subtitle = T("s_c283e13d4a") + " · " + subtitle;
            meta.Children.Add(new TextBlock { Text = subtitle + (unavailable ? T("s_e534f43d09") : ""), FontSize = 11, Opacity = .7, TextTrimming = TextTrimming.CharacterEllipsis });
            var content = new Grid { ColumnSpacing = 8 };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.Children.Add(new FontIcon { Glyph = layer.Kind switch { StudioSourceKind.Image => "\uEB9F", StudioSourceKind.VideoFile => "\uE714", StudioSourceKind.Link => "\uE701", StudioSourceKind.Desktop or StudioSourceKind.Window => "\uE7F4", _ => "\uE722" }, FontSize = 15, VerticalAlignment = VerticalAlignment.Center });
            Grid.SetColumn(meta, 1); content.Children.Add(meta);
            var rowCommand = new Button
            {
                Content = content, MinHeight = 42, Padding = new Thickness(4), BorderThickness = new Thickness(0),
                Background = new SolidColorBrush(global::Microsoft.UI.Colors.Transparent),
                HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            // Automation ids append the source number, for example StudioSelectSource3, so each
            // card can be addressed separately.
            AutomationProperties.SetAutomationId(rowCommand, "StudioSelectSource" + layer.Source);
            // The item status gives screen readers the mirroring, vertical mirroring, rotation in
            // degrees (QuarterTurns 3 gives 270°) and lock state.
            AutomationProperties.SetItemStatus(rowCommand, $"{layerName}: {(layer.Mirrored ? T("s_337c901167") : T("s_aabf4b3b44"))}; {T("s_7dfba6ec06")}: {(layer.VerticallyMirrored ? T("s_337c901167") : T("s_aabf4b3b44"))}; {T("s_07ce992166")}: {layer.QuarterTurns * 90}°; {(layer.Locked ? T("s_48d1d462f3") : T("s_72db2f8542"))}");
            ToolTipService.SetToolTip(rowCommand, layerName is "iPhone" or "Android" ? $"{layerName} · {T("s_d265790207")}" : layerName);
            // A false result, during a drag, after closing or when the source has left the draft,
            // is only logged.
            rowCommand.Click += async (_, _) => { if (!SelectSourceForEditing(layer.Source)) Logger.Log("StudioSource", $"source={layer.Source} area=windows.sources origin=row action=select result=skipped"); };
            Grid.SetColumnSpan(rowCommand, 6); row.Children.Add(rowCommand);
            // Local factory that puts an icon button into a column of this card's row; with an
            // action it wires a logged, exception-catching click, and without one the caller
            // attaches its own Click or Flyout.
            Button roundToolButton(int column, string glyph, string tip, Action? action)
            {
                var button = new Button { Content = new FontIcon { Glyph = glyph, FontSize = 13 }, Padding = new Thickness(4), MinWidth = 28, MinHeight = 28 };
                ToolTipService.SetToolTip(button, tip); AutomationProperties.SetName(button, tip);
                button.HorizontalAlignment = HorizontalAlignment.Center;
                // Without an action the id is picked by comparing the tooltip to known localized
                // strings; with an action the id is the bare source number.
                AutomationProperties.SetAutomationId(button, action is not null ? layer.Source.ToString() : (tip == T("s_769d175d59") ? "StudioSourceToggle" : tip == T("s_57d7b2b3c5") ? "StudioSourceLock" : tip == T("s_e0ee41a86c") ? "StudioSourceDuplicate" : "StudioSourceMore") + layer.Source);
                if (action is not null) button.Click += (_, _) =>
                {
                    // Exceptions from the action are logged here instead of escaping the click
                    // handler.
                    try
                    {
                        action();
                    }
                    catch (Exception e) { Logger.Error("StudioSourceRow", e, $"area=windows.sources source={layer.Source}"); }
                };
                Grid.SetColumn(button, column); row.Children.Add(button);
                return button;
            }
            // The glyph and tooltip show the current visibility, and the edit flips Visible on a
            // record copy of the layer.
            roundToolButton(1, layer.Visible ? "\uE7B3" : "\uED1A", layer.Visible ? T("s_769d175d59") : T("s_cb3f467814"), async () => EditLayer(layer.Source, l => l with { Visible = !l.Visible }));
            // Duplicate is offered only for non-primary layers of these kinds; the task
            // DuplicateSource returns is discarded.
            if (layer.Source != 0 && layer.Kind is StudioSourceKind.Image or StudioSourceKind.VideoFile or StudioSourceKind.Camera or StudioSourceKind.Desktop or StudioSourceKind.Window)
                roundToolButton(2, "\uE895", T("s_e0ee41a86c"), null).Click += async (_, _) => _ = DuplicateSource(layer.Source);
            roundToolButton(3, layer.Locked ? "\uE72E" : "\uE785", layer.Locked ? T("s_48d1d462f3") : T("s_e369f53613"), async () => EditLayer(layer.Source, l => l with { Locked = !l.Locked }));
            // Source 0 never gets a remove button, and it gets no delete menu entry below either.
            if (layer.Source != 0) roundToolButton(4, "\uE74D", T("s_9847db460a"), async () => RemoveAuxiliary(layer.Source));
            var actions = new MenuFlyout(); var capturedSceneId = _sceneLibrary?.SelectedId;
            // This is the layer's position in bottom-to-top order, used to enable the menu
            // entries: the layer at Length - 1 cannot come further forward and the one at 0 cannot
            // go further back.
            var layerIndex = Array.FindIndex(_scene.Draft.Layers, item => item.Source == layer.Source);
            // The entry is disabled only when this layer is already the layout primary and is
            // visible.
            var setMain = new MenuFlyoutItem { Text = T("s_ebf673d9da"), IsEnabled = layer.Source != _scene.LayoutPrimarySource || !layer.Visible };
            AutomationProperties.SetAutomationId(setMain, "StudioSourceSetMain" + layer.Source);
            // After a successful promotion the selection is reset to 0 and the draft refreshed; a
            // false return changes nothing.
            setMain.Click += async (_, _) => { if (!_scene.PromoteToMainPicture(layer.Source)) return; _selectedSource = 0; RefreshDraft(); };
            actions.Items.Add(setMain); actions.Items.Add(new MenuFlyoutSeparator());
            // Local helper that adds an entry to this card's menu with an automation id carrying
            // the source number.
            void BlockAction(string automationId, string text, Action action, bool enabled)
            {
                var item = new MenuFlyoutItem { Text = text, IsEnabled = enabled };
                AutomationProperties.SetAutomationId(item, automationId + layer.Source);
                item.Click += (_, _) => action();
                actions.Items.Add(item);
            }
            BlockAction("StudioSourceBringFront", T("s_24425d79bf"), () => MoveLayerTo(layer.Source, _scene.Draft.Layers.Length - 1), layerIndex < _scene.Draft.Layers.Length - 1);
            BlockAction("StudioSourceSendBack", T("s_9937dbfc3f"), () => MoveLayerTo(layer.Source, 0), layerIndex > 0);
            // The checked state mirrors Locked and applies the same toggle as the round lock
            // button.
            var lockPosition = new ToggleMenuFlyoutItem { Text = layer.Locked ? T("s_48d1d462f3") : T("s_e369f53613"), IsChecked = layer.Locked };
            AutomationProperties.SetAutomationId(lockPosition, "StudioSourceLock" + layer.Source);
            lockPosition.Click += async (_, _) => EditLayer(layer.Source, l => l with { Locked = !l.Locked });
            actions.Items.Add(lockPosition);
            if (layer.Source != 0)
            {
                actions.Items.Add(new MenuFlyoutSeparator());
                var delete = new MenuFlyoutItem { Text = T("s_9847db460a") };
                AutomationProperties.SetAutomationId(delete, "StudioSourceDelete" + layer.Source);
                delete.Click += (_, _) => RemoveAuxiliary(layer.Source);
                actions.Items.Add(delete);
            }
            // The id set here replaces the one the factory picked from the tooltip.
            var more = roundToolButton(5, "\uE712", T("s_ba3860882a"), null); more.Flyout = actions; AutomationProperties.SetAutomationId(more, "StudioSourceMore" + layer.Source);
            // The payload is the source number as text, so only other rows that know this format
            // accept the drop.
            row.DragStarting += (_, e) => { e.Data.RequestedOperation = DataPackageOperation.Move; e.Data.SetData(_sourceDragFormat, layer.Source.ToString()); };
            // No drop operation is offered while busy or while a canvas drag is running.
            row.DragOver += (_, e) => { if (!_busy && !_dragging && e.DataView.Contains(_sourceDragFormat)) e.AcceptedOperation = DataPackageOperation.Move; };
            row.Drop += async (_, e) =>
            {
                if (_busy || _dragging || !e.DataView.Contains(_sourceDragFormat)) return;
                // The deferral keeps the drop open across the awaited read, and the finally block
                // completes it even after an early return.
                var deferral = e.GetDeferral();
                try
                {
                    if (await e.DataView.GetDataAsync(_sourceDragFormat) is not string text || !int.TryParse(text, out var moving)) return;
                    // The target index is looked up at drop time because the draft may have
                    // changed since this card was built; dropping onto the layer at index 2 moves
                    // the dragged layer to index 2, and the view refreshes only if MoveLayerTo
                    // reports a move.
                    var target = Array.FindIndex(_scene.Draft.Layers, item => item.Source == layer.Source); if (target >= 0 && MoveLayerTo(moving, target)) { _selectedSource = 0; RefreshDraft(); }
                }
                finally { deferral.Complete(); }
            };
            // The border is parsed from markup so that its ThemeResource brushes resolve.
            var border = (Border)XamlReader.Load("<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Padding='6' CornerRadius='8' BorderThickness='1' Background='{ThemeResource ControlFillColorSecondaryBrush}' BorderBrush='{ThemeResource ControlStrokeColorDefaultBrush}'/>");
            // Only the selected source's card gets the orange border, which is why selecting
            // rebuilds the list.
            if (layer.Source == _selectedSource) border.BorderBrush = new SolidColorBrush(Colors.DarkOrange);
            border.Child = row; AutomationProperties.SetAutomationId(border, "StudioPictureCard" + layer.Source); _layers.Children.Add(border); V2FeatureGuideDialog.AttachWorkspaceHelp(row, global::SelvoNor.CoreLogic.V2GuideFeature.mediaSources);
        }
    }
    /// <summary>
    /// Refuses during a drag, after closing, or for a source not in the draft; otherwise it
    /// switches to the draft, takes focus off the canvas and stores the selection, then redraws
    /// handles and rows so the highlight moves.
    /// </summary>
    private bool SelectSourceForEditing(int source)
    {
        if (_dragging || _closed || !_scene.Draft.Layers.Any(layer => layer.Source == source)) return false;
        ShowDraft(); _canvasHasFocus = false; _selectedSource = source;
        RefreshPictureBeautySchedule(false); DrawHandles(); BuildLayerRows(); return true;
    }

    /// <summary>
    /// Link layers are wrapped in the localized connected-source text, with the two generic
    /// spellings replaced by a localized label; only source 0 named exactly "Primary" takes the
    /// view model's descriptor name, or a fallback label when that is blank, and every other layer
    /// keeps its stored name.
    /// </summary>
    private string DisplayLayerName(StudioSceneLayer layer)
    {
        if (layer.Kind == StudioSourceKind.Link)
            return L10n.L("windows/link_hub/connected_source",
                layer.Name is "Pririlia Link" or "PRIRILIA Link" ? T("s_d265790207") : layer.Name);
        if (layer.Source != 0 || !string.Equals(layer.Name, "Primary")) return layer.Name;
        var descriptor = _vm.CurrentStudioPrimaryDescriptor();
        return string.IsNullOrWhiteSpace(descriptor.Name) ? T("s_a86f42322c") : descriptor.Name;
    }

    /// <summary>
    /// Renames link layers whose runtime epoch is nonzero and whose status carries a non-empty
    /// device label; the view is redrawn only if ResolveGenericLinkName reported at least one
    /// rename.
    /// </summary>
    private void RefreshRuntimeDisplayNames()
    {
        if (_dragging || _closed) return;
        var renamed = false;
        foreach (var layer in _scene.Draft.Layers.Where(layer => layer.Kind == StudioSourceKind.Link).ToArray())
        {
            if (RuntimeEpoch(layer) == 0 || !_linkStatus.TryGetValue(layer.Source, out var status)) continue;
            var deviceLabel = status.DeviceLabel; if (deviceLabel is not { Length: > 0 }) continue;
            renamed |= _scene.ResolveGenericLinkName(layer.RuntimeId, deviceLabel);
        }
        if (renamed) { DrawHandles(); BuildLayerRows(); RebuildLinkMixerRows(); }
    }
    /// <summary>
    /// The edit is ignored while busy, dragging or closed; otherwise the draft is shown, the change
    /// is applied to the layer with that source and the draft refreshed.
    /// </summary>
    private void EditLayer(int source, Func<StudioSceneLayer, StudioSceneLayer> change)
    {
        if (_busy || _dragging || _closed) return;
        ShowDraft(); UpdateLayer(source, change); RefreshDraft(true);
    }
}
