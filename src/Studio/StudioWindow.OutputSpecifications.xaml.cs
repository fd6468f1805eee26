/*
 * Supplies the studio window's output-status text and workspace helpers. It maps encoder health
 * states to localized labels and turns encoder health plus encoded-frame statistics into the
 * output specification line. It also routes Backspace/Delete to removing the selected auxiliary
 * source, but only when focus and window state allow it. Small predicates choose cameras, scenes
 * and free link slots, and Section builds a bordered card whose leading children stay pinned above
 * a vertically scrolling list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Capture;
using Windows.Media.Effects;
using Windows.Media.Playback;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : Microsoft.UI.Xaml.Controls.UserControl
{

    /// <summary>
    /// Any state not listed explicitly falls back to the unverified label rather than throwing.
    /// </summary>
    private static string OutputHealthLabel(StudioOutputHealthState state) => state switch
    {
        StudioOutputHealthState.Idle => T("windows/studio/health/idle"),
        StudioOutputHealthState.Unverified => T("windows/studio/health/unverified"),
        StudioOutputHealthState.Warming => T("windows/studio/health/warming"),
        StudioOutputHealthState.Flowing => T("windows/studio/health/flowing"),
        StudioOutputHealthState.Degraded => T("windows/studio/health/degraded"),
        StudioOutputHealthState.Stalled => T("windows/studio/health/stalled"),
        StudioOutputHealthState.Hidden => T("windows/studio/health/hidden"),
        StudioOutputHealthState.Unavailable => T("windows/studio/health/unavailable"),
        StudioOutputHealthState.Faulted => T("windows/studio/health/faulted"),
        _ => T("windows/studio/health/unverified")
    };

    /// <summary>
    /// Text starts at the locked message and gets more specific only when the session has encoded
    /// outputs. Stalled/Faulted gives unavailable, Unverified/Unavailable gives confirming, and
    /// unverified video flow gives degraded or waiting. Only verified flow measures a rate. Every
    /// branch that does not measure resets _encodedRate first, so the rate tracker is only fed
    /// while video flow is verified.
    /// </summary>
    private void UpdateOutputSpecifications(StudioStatisticsV2 stats)
    {
        var text = T("windows/studio/specifications/locked");
        if (_session.HasEncodedOutputs)
        {
            var state = _encoderHealth.State;
            var unavailable = state is StudioOutputHealthState.Stalled or StudioOutputHealthState.Faulted;
            if (unavailable)
            {
                _encodedRate.Reset();
                text = T("windows/studio/specifications/unavailable");
            }
            else
            {
                state = _encoderHealth.State;
                var unknown = state is StudioOutputHealthState.Unverified or StudioOutputHealthState.Unavailable;
                if (unknown)
                {
                    _encodedRate.Reset();
                    text = T("windows/studio/specifications/confirming");
                }
                else if (!_encoderHealth.VideoFlowVerified)
                {
                    _encodedRate.Reset();
                    text = _encoderHealth.State == StudioOutputHealthState.Degraded ? T("windows/studio/specifications/degraded") : T("windows/studio/specifications/waiting");
                }
                else
                {
                    // Observe receives the current tick count and the running encoded-frame total;
                    // when it returns null the confirming text is shown instead of a frame rate.
                    var rate = _encodedRate.Observe(Environment.TickCount64, stats.VideoEncoded);
                    text = rate is not null ? L10n.L("windows/studio/encoded_fps", rate.Value) : T("windows/studio/specifications/confirming");
                }
            }
        }
        else
        {
            _encodedRate.Reset();
        }
        _outputSpecs.Text = text;
    }

    private void OnWorkspaceKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Key deletion is ignored entirely while a fullscreen presentation is active.
        if (_fullscreenPresentation is not null) return;
        var key = args.Key;
        if (key != VirtualKey.Back && key != VirtualKey.Delete) return;
        // WinUI delivers keys to the focused element and then ancestors.
        // Deleting the auxiliary source requires native focus on the preview
        // or workspace container. This keeps
        // text entry, pickers, ComboBoxes, and dialogs inert.
        var focused = Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(XamlRoot) as DependencyObject;
        var textInput = false;
        // Focus on this control itself only counts as workspace focus when the canvas-focus flag
        // is also set; otherwise focus must sit inside _layers or _editCanvas.
        var workspaceFocused = ReferenceEquals(focused, this) && _canvasHasFocus;
        var overlayOpen = _pickerOpen;
        // Walks from the focused element up through every visual ancestor, accumulating three
        // flags: any text-entry control means typing, the layer host or edit canvas means
        // workspace focus, and any ContentDialog means an overlay is open.
        for (var element = focused; element is not null; element = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(element))
        {
            var textControl = element is TextBox or PasswordBox or RichEditBox or ComboBox or NumberBox;
            textInput = textInput || textControl;
            workspaceFocused = workspaceFocused || ReferenceEquals(element, _layers) || ReferenceEquals(element, _editCanvas);
            overlayOpen = overlayOpen || element is ContentDialog;
        }
        // StudioWorkspacePolicy makes the final decision; Handled is set only after a removal, so
        // refused keys keep bubbling to other handlers.
        if (!StudioWorkspacePolicy.CanDeleteAuxiliary(_selectedSource, _busy, _dragging, workspaceFocused, textInput, overlayOpen))
            return;
        RemoveAuxiliary(_selectedSource);
        args.Handled = true;
    }

    private async void OnCameraCapture(object sender, RoutedEventArgs args)
    {
        await StartOrJoinWorkspacePreparationAsync();
        UpdateSourceButtons();
    }

    /// <summary>
    /// The picker offers only non-primary cameras and excludes the studio's own virtual camera,
    /// matched by device name.
    /// </summary>
    private bool IsCameraPickerChoice(DeviceInformation device) => !IsPrimaryCamera(device) && !StudioVirtualCamera.IsOwnDevice(device.Name);

    private bool IsSelectedSceneChoice(StudioNamedScene entry) => entry.Id == _sceneLibrary.SelectedId;
    /// <summary>
    /// A source is readable when it is not reserved, not held by a retained link session, and no
    /// applied layer using it has a nonzero runtime epoch.
    /// </summary>
    private bool IsReadAvailable(int source) => !_reservedLinkSlots.Contains(source) && !IsRetainedLinkSession(source) && _scene.Applied.Layers.All(layer => layer.Source != source || RuntimeEpoch(layer) == 0);
    /// <summary>
    /// Source 0 is never detectable, nor is any hidden layer or layer with a nonzero runtime epoch.
    /// </summary>
    private bool IsDetectableLayer(StudioSceneLayer layer) => layer.Source != 0 && layer.Visible && RuntimeEpoch(layer) == 0;
    /// <summary>
    /// Scans link sources 1 through 7 for the first one unused by occupied, reserved, link,
    /// runtime, draft or applied state. With 1 and 2 taken it returns 3; when all seven are taken
    /// FirstOrDefault yields 0, which callers must read as no free slot.
    /// </summary>
    private int FirstAvailableLinkSource() => Enumerable.Range(1, 7).FirstOrDefault(source =>
        !_occupied.Contains(source) && !_reservedLinkSlots.Contains(source) &&
        !_links.ContainsKey(source) && !_runtimes.ContainsKey(source) &&
        _scene.Draft.Layers.All(layer => layer.Source != source) &&
        _scene.Applied.Layers.All(layer => layer.Source != source));

    /// <summary>
    /// Moves the first fixedItems children of content into a pinned header and wraps the remainder
    /// in a vertical-only ScrollViewer. For children A, B, C with fixedItems 2, the header holds A
    /// and B and the scroller holds C. Content must have at least fixedItems children, otherwise
    /// Children[0] throws.
    /// </summary>
    internal static Border Section(StackPanel content, string id, int fixedItems)
    {
        // Parsed from markup so the ThemeResource brushes resolve against the current theme.
        var wrapper = (Border)XamlReader.Load(
            "<Border xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' Padding='12' " +
            "CornerRadius='12' Background='{ThemeResource ControlFillColorSecondaryBrush}' " +
            "BorderBrush='{ThemeResource ControlStrokeColorDefaultBrush}' BorderThickness='1'/>");
        var outer = new Grid { RowSpacing = 8 };
        outer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Row 0 sizes to the header; the star row gives the scroller all remaining height so only
        // the list scrolls.
        outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        var header = new StackPanel { Spacing = content.Spacing };
        for (var index = 0; index < fixedItems; index++)
        {
            // Always taking index 0 keeps the moved items in their original order.
            var item = content.Children[0];
            content.Children.RemoveAt(0);
            header.Children.Add(item);
        }
        outer.Children.Add(header);
        var scroller = new ScrollViewer
        {
            Content = content,
            VerticalScrollMode = ScrollMode.Enabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        // The scroller's automation id is the section id plus "List", while the card itself
        // carries the bare id.
        AutomationProperties.SetAutomationId(scroller, id + "List");
        Grid.SetRow(scroller, 1);
        outer.Children.Add(scroller);
        wrapper.Child = outer;
        AutomationProperties.SetAutomationId(wrapper, id);
        // Exposes the card in the control view so UI automation can find it by id.
        AutomationProperties.SetAccessibilityView(wrapper, AccessibilityView.Control);
        return wrapper;
    }

    private sealed partial record AudioChannelView(
        Border Card, TextBlock Heading, Border[] Segments, TextBlock Level,
        TextBlock State, Slider Gain, ToggleSwitch Include, ToggleSwitch Listen,
        StudioSceneLayer Source, Button MoveEarlier, Button MoveLater);
}
