/*
 * Pushes bound values into particular sidebar controls. Each Update_ method receives a new value
 * and a phase bit mask. It writes the value through XamlBindingSetters to one or two stored
 * control references, but only when the phase shares a bit with that method's filter. Most filters
 * accept bits 0, 30 and 31; the geometry filter accepts only bits 0 and 31. The objNNN fields are
 * shared state, so each setter acts on whatever control was stored in that slot before the update
 * runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Media.Capture;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private partial class SidebarPanel_obj1_Bindings :
        global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        ISidebarPanel_Bindings
    {
        private void Update_LutStrengthBalancedLabel(string obj, int phase)
        {
            // Example: a phase of 1 << 30 ANDed with this mask is nonzero, so both setters run. A
            // phase of 2 (bit 1 alone) gives zero, and both controls keep their old values.
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The same label string feeds both the combo's placeholder text and obj173's
                // content, so the two show one value after each update that passes the filter.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_PlaceholderText(this.obj171, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj173, obj, null);
            }
        }

        private void Update_BeautyIconGeometry(global::Microsoft.UI.Xaml.Media.Geometry obj, int phase)
        {
            // Bit 30 is absent from this mask, unlike every other method here. A phase carrying
            // only bit 30 therefore leaves the icon's path data unchanged.
            if ((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PathIcon_Data(this.obj247, obj, null);
            }
        }

        private void Update_CodecIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // Unlike the string setters, the SelectedIndex setters take just the control and
                // the int, with no third argument.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj254, obj);
            }
        }

        private void Update_HwEncoderStatusDisplay(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj255, obj, null);
            }
        }

        private void Update_ContainerHeader(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj256 is the same ComboBox that Update_ContainerIndex writes. Its header and
                // its selection arrive through separate calls, each filtered on its own.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj256, obj, null);
            }
        }

        private void Update_ContainerIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj256, obj);
            }
        }

        private void Update_FpsLimitHeader(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj259, obj, null);
            }
        }

        // The SelectedIndex x:Binds of SidebarPanel.xaml's frame-rate cap, rate-control, bitrate
        // and audio-bitrate combos, which no generated piece held: slots 356-359.
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj356;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj357;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj358;
        private global::Microsoft.UI.Xaml.Controls.ComboBox obj359;

        private void Update_MaxFpsIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The four index updates below differ only in which of the obj356–obj359 slots
                // they write to.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj356, obj);
            }
        }

        private void Update_RateControlIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj357, obj);
            }
        }

        private void Update_BitrateIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj358, obj);
            }
        }

        private void Update_AudioBitrateIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj359, obj);
            }
        }
    }
}
