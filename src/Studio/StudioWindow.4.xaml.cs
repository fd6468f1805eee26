using System.IO;
using System.Threading.Channels;
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Networking;
using SelvoNor.Properties;
using SelvoNor.Rendering;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Web.WebView2.Core;
using Vortice.DirectX;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics;
using Windows.Storage.Pickers;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Groups the controls of one audio channel card with the scene layer it drives. Segments holds
    /// the meter cells as one array.
    /// </summary>
    private sealed record AudioChannelView(
        Border Card, TextBlock Heading, Border[] Segments, TextBlock Level, TextBlock State,
        Slider Gain, ToggleSwitch Include, ToggleSwitch Listen, StudioSceneLayer Source,
        Button MoveEarlier, Button MoveLater);

    /// <summary>
    /// Pairs a beauty recipe with the Id and Name it is offered under.
    /// </summary>
    private sealed record BeautyChoice(string Id, string Name, PortraitBeautyRecipeV2 Recipe);
    // A Single Link program request must keep the exact revision it
    // captured and, if we created a holding layer, the exact object that
    // owns it. The global Program switcher/autosend may change before the
    // background requests finish; this precise identity lets those
    // requests hand Program back only when their content is still current.
    private sealed record SingleLinkProgramLease(
        int Source,
        ulong Epoch,
        StudioLinkSource Instance,
        long InstanceRevision,
        long Generation,
        StudioSceneLayer Layer,
        StudioScene Scene,
        string DisplayName,
        bool RestoreShowingCurrent);
    // A quality request may be forced to wait for its video source to
    // become known. Capture everything needed to undo the temporary
    // force before waiting; otherwise an operator could cancel the wait
    // and be left in software mode with no UI control to undo it.
    private sealed record VideoQualitySnapshot(
        int Source,
        string Path,
        StudioSourceRuntime Owner,
        StudioVideoStatus Status,
        bool Loop,
        StudioVideoFileSource Video)
    {
        /// <summary>
        /// Stopped and Restored are settable, unlike the positional members. A record's generated
        /// equality and hash code include them, so setting either changes how the snapshot compares
        /// and hashes after capture.
        /// </summary>
        internal bool Stopped { get; set; }
        /// <summary>
        /// Kept separate from Stopped so the snapshot can record being stopped and being put back
        /// as two distinct states.
        /// </summary>
        internal bool Restored { get; set; }
    }
    // The immersive fullscreen operator surface changes layout and makes
    // the edit canvas read-only, but it must not disturb ordinary shell
    // state. Capture the XAML-only properties we touch so exit can
    // restore the previous scene-rail width, director controls, dock
    // panels, and hit testing exactly.
    private sealed record FullscreenPresentationSnapshot(
        Thickness RootPadding,
        double RootRowSpacing,
        double RootColumnSpacing,
        Microsoft.UI.Xaml.GridLength SceneRailWidth,
        Visibility SceneRailVisibility,
        Visibility DirectorControlsVisibility,
        Visibility DockVisibility,
        Visibility DockSplitterVisibility,
        double EditCanvasOpacity,
        bool EditCanvasIsHitTestVisible,
        double[] DockPanelHeights);
}
