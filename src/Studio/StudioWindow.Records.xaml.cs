/*
 * Declares private immutable record types nested in StudioWindow, pairing a named beauty recipe,
 * describing one link source bound to a scene layer, and capturing layout and visibility values of
 * the window.
 */
using SelvoNor.CoreLogic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        /// <summary>
        /// Ties an identifier and display name to a recipe, and compares all three members for
        /// equality.
        /// </summary>
        private sealed record BeautyChoice(
            string Id,
            string Name,
            PortraitBeautyRecipeV2 Recipe);

        /// <summary>
        /// Two leases are equal only when every member matches, including epoch, instance revision
        /// and generation.
        /// </summary>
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

        private sealed partial record FullscreenPresentationSnapshot(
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
}
