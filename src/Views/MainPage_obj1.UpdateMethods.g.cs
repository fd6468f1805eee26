#pragma warning disable 1591

// The rest of MainPage's x:Bind code (the part MainPage_obj1.g.cs, MainPage.PreviewBindingUpdates.g.cs, MainPage.BindingUpdates and MainPage.BindingTracking
// do not hold): an Update_ method for each binding path that Update_()/Update_ViewModel() call, the Picture menu's
// elements (connection ids 225-235 in MainPage.xaml) and the highlight tier badge's function binding.
namespace SelvoNor.Views
{
    public sealed partial class MainPage
    {
        private partial class MainPage_obj1_Bindings
        {
            private global::Microsoft.UI.Xaml.Controls.DropDownButton obj225;
            private global::Microsoft.UI.Xaml.Controls.PathIcon obj226;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj227;
            private global::Microsoft.UI.Xaml.Shapes.Ellipse obj228;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem obj229;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj230;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj231;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem obj232;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj233;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem obj234;
            private global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem obj235;

            private void Invoke_M_TierBadgeVisibility_1408645500(global::System.Int32 phase)
            {
                global::System.String _string0;
                if (!TryGet_ViewModel_HighlightAccessBadge(out _string0))
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Visibility _visibility0 = dataRoot.TierBadgeVisibility(_string0);
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj141, _visibility0);
                }
            }
            private void Update_ReplayButtonText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj125, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj147, obj, null);
                }
            }
            private void Update_ReplayTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj125, obj, null);
                }
            }
            private void Update_ModeSwitchText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj126, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj144, obj, null);
                }
            }
            private void Update_DirectorViewVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj127, obj);
                }
            }
            private void Update_DirectorProgramToolsLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj127, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj143, obj, null);
                }
            }
            private void Update_DirectorProgramToolsTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj127, obj, null);
                }
            }
            private void Update_HighlightTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj128, obj, null);
                }
            }
            private void Update_AudioToolbarVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj129, obj);
                }
            }
            private void Update_VolumeTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj129, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj129, obj, null);
                }
            }
            private void Update_RefreshTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj130, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj130, obj, null);
                }
            }
            private void Update_RefreshLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj131, obj, null);
                }
            }
            private void Update_AudioToolbarIcon(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj132, obj, null);
                }
            }
            private void Update_AudioToolbarLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj133, obj, null);
                }
            }
            private void Update_VolumeFlyoutHint(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj135, obj, null);
                }
            }
            private void Update_VolumeFlyoutTitle(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj136, obj, null);
                }
            }
            private void Update_MuteTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj137, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj137, obj, null);
                }
            }
            private void Update_MuteToggleLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj138, obj, null);
                }
            }
            private void Update_HighlightIcon(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj139, obj, null);
                }
            }
            private void Update_HighlightIconColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj139, obj, null);
                }
            }
            private void Update_HighlightToggleLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj128, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj140, obj, null);
                }
            }
            private void Update_PauseIcon(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj150, obj, null);
                }
            }
            private void Update_SignalDotColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Shapes_Shape_Fill(obj152, obj, null);
                }
            }
            private void Update_BrandBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj155, obj);
                }
            }
            private void Update_IsFullRecordingMode(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj156, obj);
                }
            }
            private void Update_RecordButtonText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj156, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj181, obj, null);
                }
            }
            private void Update_RecordTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj156, obj, null);
                }
            }
            private void Update_ScreenshotTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj157, obj, null);
                }
            }
            private void Update_ToolbarGifVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj158, obj);
                }
            }
            private void Update_GifTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj158, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj158, obj, null);
                }
            }
            private void Update_LightStudioFeatureGuideName(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj225, obj, null);
                }
            }
            private void Update_ToolbarPririliaLinkVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj159, obj);
                }
            }
            private void Update_LinkFeatureGuideName(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_HelpText(obj159, obj, null);
                }
            }
            private void Update_PhoneSourceStatusBadgeText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj172, obj, null);
                }
            }
            private void Update_LinkStatisticsButtonVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj160, obj);
                }
            }
            private void Update_LinkStatisticsAutomationName(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj160, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj160, obj, null);
                }
            }
            private void Update_LinkStatisticsSummary(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj164, obj, null);
                }
            }
            private void Update_AndroidPhoneSourceButtonGlyph(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj165, obj, null);
                }
            }
            private void Update_AndroidPhoneSourceButtonBrush(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(obj165, obj, null);
                }
            }
            private void Update_PhoneSourceStatusBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj167, obj);
                }
            }
            private void Update_PictureMenuLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj227, obj, null);
                }
            }
            private void Update_LightStudioIconGeometry(global::Microsoft.UI.Xaml.Media.Geometry obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_PathIcon_Data(obj226, obj, null);
                }
            }
            private void Update_PictureSectionColorLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutSubItem_Text(obj229, obj, null);
                }
            }
            private void Update_PictureMenuStyleLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj230, obj, null);
                }
            }
            private void Update_PictureMenuAdjustLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj231, obj, null);
                }
            }
            private void Update_PictureSectionFramingLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutSubItem_Text(obj232, obj, null);
                }
            }
            private void Update_PictureMenuGuidesLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj233, obj, null);
                }
            }
            private void Update_PictureSectionPortraitLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutSubItem_Text(obj234, obj, null);
                }
            }
            private void Update_PictureMenuBeautyLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj235, obj, null);
                }
            }
            private void Update_GifButtonIcon(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj169, obj, null);
                }
            }
            private void Update_ScreenshotLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj157, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj173, obj, null);
                }
            }
            private void Update_RecordIcon(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj180, obj, null);
                }
            }
            private void Update_SingleViewModeLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj191, obj, null);
                }
            }
            private void Update_IsSingleViewMode(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj191, obj, null);
                }
            }
            private void Update_DirectorModeLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj193, obj, null);
                }
            }
            private void Update_DirectorFeatureGuideName(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj192, obj, null);
                }
            }
            private void Update_CanSelectSingleViewDevice(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj195, obj);
                }
            }
            private void Update_DevicePlaceholder(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_PlaceholderText(obj195, obj, null);
                }
            }
            private void Update_StandardDeviceSelectorVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj195, obj);
                }
            }
            private void Update_PhoneSourceIdentityVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj196, obj);
                }
            }
            private void Update_PhoneSourceIdentityText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj198, obj, null);
                }
            }
            private void Update_PhoneSourceIdentityTooltip(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj196, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj196, obj, null);
                }
            }
            private void Update_PhoneSourceControlHealthVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj199, obj);
                }
            }
            private void Update_PhoneSourceControlOwnerText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj199, obj, null);
                }
            }
            private void Update_ObsConflictBannerVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj201, obj);
                }
            }
            private void Update_FourKUsb3GuidanceVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj202, obj);
                }
            }
            private void Update_Recommend4kBannerVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj203, obj);
                }
            }
            private void Update_HardwareGiftPromptVisibility(global::Microsoft.UI.Xaml.Visibility obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj205, obj);
                }
            }
            private void Update_ViewModel_SwitchRecordingModeCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj126, obj, null);
                }
            }
            private void Update_ViewModel_ToggleHighlightCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj128, obj, null);
                }
            }
            private void Update_ViewModel_ForceReconnectCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj130, obj, null);
                }
            }
            private void Update_ViewModel_PassthroughVolumePercent(global::System.Int32 obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj134, obj);
                }
            }
            private void Update_ViewModel_IsAudioMuted(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj137, obj, null);
                }
            }
            private void Update_ViewModel_ToggleMuteCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj137, obj, null);
                }
            }
            private void Update_ViewModel_HighlightAccessBadge(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj142, obj, null);
                    Update_M_TierBadgeVisibility_1408645500(phase);
                }
            }
            private void Update_ViewModel_SilentReplayAccessBadge(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj146, obj, null);
                    Update_M_TierBadgeVisibility_2546698620(phase);
                }
            }
            private void Update_ViewModel_ReplayAccessBadge(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj149, obj, null);
                    Update_M_TierBadgeVisibility_2070236803(phase);
                }
            }
            private void Update_ViewModel_CaptureSignalStatusText(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj152, obj, null);
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj152, obj, null);
                }
            }
            private void Update_ViewModel_LiveStudioEntryLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj154, obj, null);
                }
            }
            private void Update_ViewModel_ToggleRecordingCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_SplitButton_Command(obj156, obj, null);
                }
            }
            private void Update_ViewModel_TakeScreenshotCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_SplitButton_Command(obj157, obj, null);
                }
            }
            private void Update_ViewModel_ShowGifMakerCommand(global::System.Windows.Input.ICommand obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj158, obj, null);
                }
            }
            private void Update_ViewModel_LightStudioEntryLabel(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj225, obj, null);
                }
            }
            private void Update_ViewModel_LightStudioNewOpacity(global::System.Double obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(obj228, obj);
                }
            }
            private void Update_ViewModel_GifAccessBadge(global::System.String obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj168, obj, null);
                    Update_M_TierBadgeVisibility_573650826(phase);
                }
            }
            private void Update_ViewModel_IsDirectorMode(global::System.Boolean obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj192, obj, null);
                }
            }
            private void Update_ViewModel_DirectorNewOpacity(global::System.Double obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(obj194, obj);
                }
            }
            private void Update_ViewModel_VideoDevices(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.CaptureDevice> obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj195, obj, null);
                }
            }
            private void Update_ViewModel_SelectedVideoDevice(global::SelvoNor.Models.CaptureDevice obj, global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(obj195, obj, null);
                }
            }
            private void Update_M_TierBadgeVisibility_1408645500(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["M_TierBadgeVisibility_1408645500"] = new InvokeFunctionDelegate(Invoke_M_TierBadgeVisibility_1408645500);
                }
            }
            private void Update_M_TierBadgeVisibility_2546698620(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["M_TierBadgeVisibility_2546698620"] = new InvokeFunctionDelegate(Invoke_M_TierBadgeVisibility_2546698620);
                }
            }
            private void Update_M_TierBadgeVisibility_2070236803(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["M_TierBadgeVisibility_2070236803"] = new InvokeFunctionDelegate(Invoke_M_TierBadgeVisibility_2070236803);
                }
            }
            private void Update_M_TierBadgeVisibility_573650826(global::System.Int32 phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    PendingFunctionBindings["M_TierBadgeVisibility_573650826"] = new InvokeFunctionDelegate(Invoke_M_TierBadgeVisibility_573650826);
                }
            }
        }
    }
}

#pragma warning restore 1591
