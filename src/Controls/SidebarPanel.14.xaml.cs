using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Media.Capture;
using SelvoNor.Localization;
using SelvoNor.Services;
using SelvoNor.Services.AutoMode;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private partial class SidebarPanel_obj1_Bindings :
        global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        ISidebarPanel_Bindings
    {
        /// <summary>
        /// This is the only strength-label update that writes to the ComboBox. The soft and bold
        /// labels each reach a single content control.
        /// </summary>
        private void Update_LutStrengthBalancedLabel(string obj, int phase)
        {
            // Each setter in this class runs only when the phase has bit 0, bit 30 or bit 31 set.
            // With any other phase value the target keeps its current value. For example, phase 1
            // or phase 1 << 31 pushes the new value, while phase 2 does nothing.
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // One balanced-strength label feeds two controls: the ComboBox placeholder and the
                // content of obj173. Changing the text here changes both at once.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_PlaceholderText(this.obj171, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj173, obj, null);
            }
        }

        private void Update_LutStrengthSoftLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj172, obj, null);
            }
        }

        private void Update_LutStrengthBoldLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj174, obj, null);
            }
        }

        /// <summary>
        /// The recommended cards list is passed through as an IReadOnlyList and set as the
        /// ItemsSource of obj175.
        /// </summary>
        private void Update_LutRecommendedCards(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.Controls.LutCardItem> obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj175, obj, null);
            }
        }

        private void Update_LutFavoritesLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj178, obj, null);
            }
        }

        private void Update_LutBuiltinSectionLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj179, obj, null);
            }
        }

        private void Update_LutInfoTitle(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj180, obj, null);
            }
        }
        private void Update_LutInfoBody(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj181, obj, null);
            }
        }
        private void Update_LutInfoTip(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj182, obj, null);
            }
        }
        private void Update_LutInfoLimit(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj183, obj, null);
            }
        }
        /// <summary>
        /// obj184 takes its header and its accessible name from the same string. Screen readers
        /// therefore announce exactly what the toggle shows. Its on/off state arrives separately
        /// through Update_IsLutEnabled.
        /// </summary>
        private void Update_LutCompareLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj184, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj184, obj, null);
            }
        }
        /// <summary>
        /// This writes the toggle state to the same obj184 that Update_LutCompareLabel labels.
        /// Label text and IsOn come from separate sources and can refresh in separate calls.
        /// </summary>
        private void Update_IsLutEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj184, obj);
            }
        }

        private void Update_LutStudioTitle(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj185, obj, null);
            }
        }

        private void Update_LutStudioSubtitle(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj186, obj, null);
            }
        }

        private void Update_LutOutputScope(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj187, obj, null);
            }
        }

        private void Update_UserDataStatus(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj188, obj, null);
            }
        }

        /// <summary>
        /// obj189 gets its content here and its enabled state in Update_UserDataRetryEnabled. The
        /// two updates share one button, so either can run without the other.
        /// </summary>
        private void Update_UserDataRetryLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj189, obj, null);
            }
        }

        private void Update_UserDataRetryEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj189, obj);
            }
        }

        /// <summary>
        /// obj190 is shared in the same way with Update_UserDataImportEnabled: content comes from
        /// here and IsEnabled from there.
        /// </summary>
        private void Update_UserDataImportLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj190, obj, null);
            }
        }

        private void Update_UserDataImportEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj190, obj);
            }
        }

        /// <summary>
        /// obj191 gets its content here, and Update_UserDataConflictVisibility shows or hides it. A
        /// non-empty label does not by itself make the button visible.
        /// </summary>
        private void Update_UserDataReviewLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj191, obj, null);
            }
        }

        private void Update_UserDataConflictVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj191, obj);
            }
        }

        private void Update_FilterTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj192, obj);
            }
        }

        /// <summary>
        /// One unlock flag enables four controls together: obj197, obj202, obj206 and obj210. Three
        /// of these (obj202, obj206, obj210) are also the sliders whose values and opacity are set
        /// below. Dropping one of these lines would leave that control enabled or disabled on its
        /// own.
        /// </summary>
        private void Update_ViewModel_IsImageAdjustmentUnlocked(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj197, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj202, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj206, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj210, obj);
            }
        }

        private void Update_ResetLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj198, obj, null);
            }
        }

        /// <summary>
        /// A single visibility value drives obj199, obj203, obj207 and obj211 together, so all four
        /// badges appear or hide as a group.
        /// </summary>
        private void Update_AdjustmentProBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj199, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj203, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj207, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj211, obj);
            }
        }

        /// <summary>
        /// The locked-hint text becomes the visible text of obj201 and also the accessible name of
        /// obj203, obj207 and obj211. The badges made visible by
        /// Update_AdjustmentProBadgeVisibility therefore announce this same hint.
        /// </summary>
        private void Update_ProAdjustmentLockedHint(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj201, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj203, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj207, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj211, obj, null);
            }
        }

        /// <summary>
        /// obj202 receives three bindings from three updates: its value here, its enabled state
        /// from Update_ViewModel_IsImageAdjustmentUnlocked, and its opacity from
        /// Update_BcsSliderOpacity.
        /// </summary>
        private void Update_SaturationValue(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj202, obj);
            }
        }

        /// <summary>
        /// One opacity value covers the saturation, contrast and brightness sliders (obj202,
        /// obj206, obj210), so all three dim or brighten together.
        /// </summary>
        private void Update_BcsSliderOpacity(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(this.obj202, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(this.obj206, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(this.obj210, obj);
            }
        }

        private void Update_SaturationLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj204, obj, null);
            }
        }

        private void Update_SaturationDisplayText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj205, obj, null);
            }
        }

        /// <summary>
        /// obj206 shares its enabled state and opacity with the other two sliders. Only its value
        /// comes from the contrast setting.
        /// </summary>
        private void Update_ContrastValue(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj206, obj);
            }
        }

        private void Update_ContrastLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj208, obj, null);
            }
        }

        private void Update_ContrastDisplayText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj209, obj, null);
            }
        }

        /// <summary>
        /// obj210 is the brightness slider. Its enabled state and opacity come from the shared
        /// updates above; only the value is set here.
        /// </summary>
        private void Update_BrightnessValue(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj210, obj);
            }
        }

        private void Update_BrightnessLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj212, obj, null);
            }
        }

        private void Update_BrightnessDisplayText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj213, obj, null);
            }
        }

        /// <summary>
        /// Chip 0 is obj214. Its label, background and foreground arrive through three separate
        /// updates, so the chip's text and colours can change on their own. The same pattern
        /// repeats for chips 1 to 5 on obj215 to obj219.
        /// </summary>
        private void Update_FilterChipLabel0(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj214, obj, null);
            }
        }

        /// <summary>
        /// The brush is passed through as given. The fallback argument is null, as for every brush
        /// setter in this class.
        /// </summary>
        private void Update_FilterChipBackground0(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj214, obj, null);
            }
        }

        private void Update_FilterChipForeground0(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj214, obj, null);
            }
        }

        private void Update_FilterChipLabel1(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj215, obj, null);
            }
        }

        private void Update_FilterChipBackground1(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj215, obj, null);
            }
        }

        private void Update_FilterChipForeground1(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj215, obj, null);
            }
        }

        private void Update_FilterChipLabel2(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj216, obj, null);
            }
        }

        private void Update_FilterChipBackground2(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj216, obj, null);
            }
        }

        private void Update_FilterChipForeground2(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj216, obj, null);
            }
        }

        private void Update_FilterChipLabel3(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj217, obj, null);
            }
        }

        private void Update_FilterChipBackground3(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj217, obj, null);
            }
        }

        private void Update_FilterChipForeground3(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj217, obj, null);
            }
        }

        private void Update_FilterChipLabel4(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj218, obj, null);
            }
        }

        private void Update_FilterChipBackground4(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj218, obj, null);
            }
        }

        private void Update_FilterChipForeground4(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj218, obj, null);
            }
        }

        private void Update_FilterChipLabel5(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj219, obj, null);
            }
        }

        private void Update_FilterChipBackground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj219, obj, null);
            }
        }

        private void Update_FilterChipForeground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj219, obj, null);
            }
        }
        private void Update_ViewModel_FilterAccessBadge(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj220, obj, null);
            }
        }
        private void Update_BasicCorrectionTitle(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj221, obj, null);
            }
        }
        private void Update_BasicCorrectionSubtitle(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj222, obj, null);
            }
        }

        /// <summary>
        /// One hint string becomes the text of obj223 and also the tooltip of obj226. obj226 is the
        /// button whose enabled state comes from Update_FourK1080ButtonEnabled.
        /// </summary>
        private void Update_FourKControlsHint(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj223, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj226, obj, null);
            }
        }

        /// <summary>
        /// The 30 button (obj224) takes its enabled state here and its tooltip from
        /// Update_FourK30TooltipText.
        /// </summary>
        private void Update_FourK30ButtonEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj224, obj);
            }
        }

        private void Update_FourK30TooltipText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj224, obj, null);
            }
        }

        /// <summary>
        /// The 60 button (obj225) takes its enabled state here and its tooltip from
        /// Update_FourK60TooltipText.
        /// </summary>
        private void Update_FourK60ButtonEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj225, obj);
            }
        }

        private void Update_FourK60TooltipText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj225, obj, null);
            }
        }

        /// <summary>
        /// obj226 gets IsEnabled here, but its tooltip comes from Update_FourKControlsHint rather
        /// than from a tooltip of its own.
        /// </summary>
        private void Update_FourK1080ButtonEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj226, obj);
            }
        }

        private void Update_FourKCapabilityDisplayText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj227, obj, null);
            }
        }

        private void Update_BeautyScope(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj228, obj, null);
            }
        }

        private void Update_ViewModel_BeautyStatusText(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj230, obj, null);
            }
        }

        /// <summary>
        /// The beauty title is written to three places: the header of the obj231 toggle, the header
        /// of the obj233 ComboBox, and the text of obj246. Renaming it changes all three.
        /// </summary>
        private void Update_BeautyTitle(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj231, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj233, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj246, obj, null);
            }
        }

        private void Update_ViewModel_IsBeautyEnabled(bool obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj231, obj);
            }
        }

        /// <summary>
        /// The strength label becomes the accessible name and tooltip of obj232, the text of
        /// obj234, and the accessible name of the obj235 slider. The slider is announced with the
        /// same words that are shown.
        /// </summary>
        private void Update_BeautyStrengthLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj232, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj232, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj234, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj235, obj, null);
            }
        }

        /// <summary>
        /// obj233 takes its items from here and its selected value from
        /// Update_ViewModel_SelectedBeautyPresetId. The two refresh in separate calls.
        /// </summary>
        private void Update_ViewModel_BeautyPresetOptions(global::System.Collections.Generic.IReadOnlyList<global::SelvoNor.ViewModels.MainViewModel.BeautyPresetOption> obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj233, obj, null);
            }
        }

        /// <summary>
        /// The selection is set by value rather than by index, as a string preset id.
        /// </summary>
        private void Update_ViewModel_SelectedBeautyPresetId(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedValue(this.obj233, obj, null);
            }
        }

        /// <summary>
        /// The strength value goes to obj235, whose accessible name comes from
        /// Update_BeautyStrengthLabel.
        /// </summary>
        private void Update_ViewModel_BeautyStrength(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj235, obj);
            }
        }

        /// <summary>
        /// Each beauty label is both the visible caption (obj236) and the accessible name of its
        /// slider (obj237). Lift, warmth, contrast and rosiness all follow this pattern.
        /// </summary>
        private void Update_BeautyLiftLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj236, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj237, obj, null);
            }
        }

        private void Update_ViewModel_BeautyLift(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj237, obj);
            }
        }

        /// <summary>
        /// Warmth caption obj238; its slider obj239 is named by the same text.
        /// </summary>
        private void Update_BeautyWarmthLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj238, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj239, obj, null);
            }
        }

        private void Update_ViewModel_BeautyWarmth(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj239, obj);
            }
        }

        /// <summary>
        /// Contrast caption obj240; its slider obj241 is named by the same text.
        /// </summary>
        private void Update_BeautyContrastLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj240, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj241, obj, null);
            }
        }

        private void Update_ViewModel_BeautyContrast(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj241, obj);
            }
        }

        /// <summary>
        /// Rosiness caption obj242; its slider obj243 is named by the same text.
        /// </summary>
        private void Update_BeautyRosinessLabel(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj242, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj243, obj, null);
            }
        }

        private void Update_ViewModel_BeautyRosiness(double obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj243, obj);
            }
        }

        private void Update_BeautyTierBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj244, obj);
            }
        }

        private void Update_ViewModel_BeautyAccessBadge(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj245, obj, null);
            }
        }

        /// <summary>
        /// This mask leaves out bit 30, unlike every other update in this class. A phase of 1
        /// &lt;&lt; 30 alone refreshes the other bindings but leaves the icon geometry unchanged.
        /// Only bit 0 or bit 31 sets the path data here.
        /// </summary>
        private void Update_BeautyIconGeometry(global::Microsoft.UI.Xaml.Media.Geometry obj, int phase)
        {
            // The mask is (1 << 0) | (1 << 31). It lacks the 1 << 30 term that the other checks
            // include.
            if ((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PathIcon_Data(this.obj247, obj, null);
            }
        }


        private void Update_DirectorPictureToolsScope(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj248, obj, null);
            }
        }

        private void Update_DirectorPictureToolsAction(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj249, obj, null);
            }
        }

        private void Update_RecordingModeHeader(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj250, obj, null);
            }
        }

        private void Update_EncoderHeader(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj254, obj, null);
            }
        }

        /// <summary>
        /// The codec choice is bound by index into obj254. The index has to match the order of the
        /// items the ComboBox holds.
        /// </summary>
        private void Update_CodecIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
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
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj256, obj, null);
            }
        }

        /// <summary>
        /// The container choice is also bound by position in obj256, so its item order and this
        /// index must agree.
        /// </summary>
        private void Update_ContainerIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj256, obj);
            }
        }

        private void Update_RecordingResolutionHeader(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj257, obj, null);
            }
        }

        /// <summary>
        /// The resolution choice is bound by index into obj257, with the same ordering rule as the
        /// codec and container.
        /// </summary>
        private void Update_ViewModel_RecordingResolutionIndex(int obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj257, obj);
            }
        }

        private void Update_RecordingResolutionDesc(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj258, obj, null);
            }
        }

        private void Update_FpsLimitHeader(string obj, int phase)
        {
            if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj259, obj, null);
            }
        }
    }
}
