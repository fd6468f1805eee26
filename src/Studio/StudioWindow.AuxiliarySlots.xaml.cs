/*
 * Helpers for the studio window's auxiliary source slots: removing an auxiliary layer from the
 * draft scene, labelling preview health, starting workspace preparation from a button, and
 * building a card whose leading items stay pinned above a scrolling list. Slot checks read the
 * shared draft and applied scenes plus the link, reservation and runtime collections, so they
 * reflect whatever state those hold at call time. Small records describe canvas handles, image
 * snapshots and microphone choices.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Windows.ApplicationModel.Resources;
using Windows.Graphics.Imaging;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private static readonly TimeSpan AuxiliaryCleanupDeadline = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The label joins the requested preview content (draft, applied or any other value) and the
    /// output health state with " · ", so both parts are always shown.
    /// </summary>
    private string PreviewHealthLabel() =>
        (_previewHealth.RequestedContent switch
        {
            StudioPreviewContent.Draft => T("t_680f214a9c"), StudioPreviewContent.Applied => T("s_ff544b403f"), _ => T("s_3556cd0744") })
        + " · " + OutputHealthLabel(_previewHealth.State);

    private void RemoveAuxiliary(int source)
    {
        // Base source 0 is never removable. The call is also ignored while busy or dragging, or
        // when the draft has no layer for this source.
        if (source == 0 || _busy || _dragging || !_scene.Draft.Layers.Any(layer => layer.Source == source)) return;
        _linkOwners.TryRemove(source, out _);
        // The preview switches to the draft before the layer is removed, and is then refreshed
        // from the edited draft.
        ShowDraft();
        _scene.Remove(source);
        RefreshDraft(true);
    }

    private static readonly string[] BitrateChoices =
        ["1000", "2000", "3000", "4000", "6000", "8000", "9000", "10000", "12000", "16000", "20000"];

    /// <summary>
    /// Source buttons are updated only after the preparation task completes, so they reflect its
    /// outcome.
    /// </summary>
    private async void OnPrepareWorkspaceClick(object sender, RoutedEventArgs args) { await StartOrJoinWorkspacePreparationAsync(); UpdateSourceButtons(); }

    // Primary and our own virtual camera can never be composited inputs.
    private bool IsCompositableCamera(Windows.Devices.Enumeration.DeviceInformation device) =>
        !IsPrimaryCamera(device) && !StudioVirtualCamera.IsOwnDevice(device.Name);

    private bool IsSelectedScene(StudioNamedScene entry) => entry.Id == _sceneLibrary.SelectedId;

    /// <summary>
    /// An External source may use a slot that is not reserved, has no retained
    /// link session, and has no applied layer with a live runtime.
    /// </summary>
    private bool CanAssignExternalSlot(int source) =>
        !_reservedLinkSlots.Contains(source) && !IsRetainedLinkSession(source) &&
        !_scene.Applied.Layers.Any(layer => layer.Source == source && RuntimeEpoch(layer) != 0);

    /// <summary>
    /// Only visible layers without a runtime yet prepare immediately, and base 0
    /// is never treated as a runtime.
    /// </summary>
    private bool PreparesImmediately(StudioSceneLayer layer) => layer.Source != 0 && layer.Visible && RuntimeEpoch(layer) == 0;

    /// <summary>1…7, never 0, and never a slot with runtime, link, reserved,
    /// draft, or applied state.</summary>
    private int NextAuxiliarySlot() =>
        Enumerable.Range(1, 7).FirstOrDefault(source =>
            !_occupied.Contains(source) && !_reservedLinkSlots.Contains(source) &&
            !_links.ContainsKey(source) && !_runtimes.ContainsKey(source) &&
            !_scene.Draft.Layers.Any(layer => layer.Source == source) &&
            !_scene.Applied.Layers.Any(layer => layer.Source == source));

    /// <summary>
    /// Moves the first fixedItems children of content into a pinned panel and hosts the rest of
    /// content in a vertical scroller. content must hold at least fixedItems children and is
    /// changed in place. For example, five children with fixedItems 2 leaves two pinned and three
    /// scrolling.
    /// </summary>
    internal static Border BuildScrollingCard(StackPanel content, string id, int fixedItems)
    {
        // Loading the border from markup lets the brushes be set as ThemeResource references
        // rather than fixed brush values.
        var frame = (Border)Microsoft.UI.Xaml.Markup.XamlReader.Load(
            "<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Padding='12' CornerRadius='12' Background='{ThemeResource ControlFillColorSecondaryBrush}' BorderBrush='{ThemeResource ControlStrokeColorDefaultBrush}' BorderThickness='1'/>");
        var grid = new Grid { RowSpacing = 8 };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The star row takes the space left under the auto-sized pinned row, so the scroller
        // scrolls only when the card's height is limited.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        var pinned = new StackPanel { Spacing = content.Spacing };
        for (int i = 0; i < fixedItems; i++)
        {
            // Index 0 is read each time because each removal shifts the next item to the front,
            // which keeps the original order.
            UIElement item = content.Children[0]; content.Children.RemoveAt(0); pinned.Children.Add(item);
        }
        grid.Children.Add(pinned);
        var scroll = new ScrollViewer
        {
            Content = content, VerticalScrollMode = ScrollMode.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
        };
        AutomationProperties.SetAutomationId(scroll, id + "List"); Grid.SetRow(scroll, 1); grid.Children.Add(scroll);
        frame.Child = grid;
        AutomationProperties.SetAutomationId(frame, id);
        AutomationProperties.SetAccessibilityView(frame, Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Content);
        return frame;
    }
}

internal sealed partial class StudioWindow
{
    /// <summary>
    /// Resize is true when either offset is nonzero; a handle with both offsets at zero does not
    /// resize.
    /// </summary>
    private sealed record CanvasHandle(int Source, int Horizontal, int Vertical)
    {
        internal bool Resize => Horizontal != 0 || Vertical != 0;
    }

    private sealed record ImageSnapshot(SoftwareBitmap Bitmap, StudioSourceRuntime Owner);

    private sealed record MicrophoneChoice(string Id, string Name, bool IsDefault = false);
}
