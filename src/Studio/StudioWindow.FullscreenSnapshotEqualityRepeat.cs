/*
 * Declares a private immutable record inside the studio window that holds one set of presentation
 * values: root padding and spacing, scene rail width and visibility, director controls, dock and
 * splitter visibility, edit canvas opacity and hit testing, and dock panel heights.
 */
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Record equality compares all eleven members one by one, and DockPanelHeights is compared as
    /// an array reference.
    /// </summary>
    private sealed record FullscreenPresentationSnapshot(
        Thickness RootPadding,
        double RootRowSpacing,
        double RootColumnSpacing,
        GridLength SceneRailWidth,
        Visibility SceneRailVisibility,
        Visibility DirectorControlsVisibility,
        Visibility DockVisibility,
        Visibility DockSplitterVisibility,
        double EditCanvasOpacity,
        bool EditCanvasIsHitTestVisible,
        double[] DockPanelHeights);
}
