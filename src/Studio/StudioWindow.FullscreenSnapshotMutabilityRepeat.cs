/*
 * Holds, in one record, the studio window's root padding and spacing, scene rail width, visibility
 * of the rail, controls and dock, edit canvas opacity and hit testing, and dock panel heights.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Record equality compares DockPanelHeights by array reference rather than by element values,
    /// and that array's contents can still change after the record is built.
    /// </summary>
    private sealed record FullscreenPresentationSnapshot(Thickness RootPadding, double RootRowSpacing, double RootColumnSpacing, GridLength SceneRailWidth, Visibility SceneRailVisibility, Visibility DirectorControlsVisibility, Visibility DockVisibility, Visibility DockSplitterVisibility, double EditCanvasOpacity, bool EditCanvasIsHitTestVisible, double[] DockPanelHeights);
}
