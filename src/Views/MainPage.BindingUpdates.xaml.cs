/*
 * Pushes view-model values into named page elements. Each Update_ method takes a new value plus an
 * int phase bit mask, writes only when the phase shares a bit with its filter, and then calls
 * XamlBindingSetters once for each target property. Most filters accept bits 0, 30 and 31. The
 * command setters and the single-view Visibility accept only bits 0 and 31, so a phase carrying
 * only bit 30 refreshes texts and flags but leaves commands and that group untouched. The
 * sleeping, disconnected, game mode and recording flags become a Visibility inline, then pass
 * through a second Cast method that does the actual write. Many methods fan one value out to
 * several elements, and many elements take different properties from different methods.
 */
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Controls;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Dispatching;
using System;
using System.Text;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Resources;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Search;
using Windows.UI.Popups;
using WinRT.Interop;
using DwmWindow = Microsoft.UI.Xaml.Window;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{
    partial class MainPage_obj1_Bindings
    {
        /// <summary>
        /// Writes the capture flag to the overlay's IsActive and to IsActive on both guide
        /// controls. With phase 1 (bit 0) or phase 1 &lt;&lt; 30 all three writes happen. With
        /// phase 2 nothing is written and every target keeps its previous value.
        /// </summary>
        private void Update_ViewModel_IsCapturing(global::System.Boolean obj, int phase)
        {
            // The mask is bits 0, 30 and 31. 1 << 31 is int.MinValue, and the AND still works
            // through the sign bit. Any phase that shares one of these bits passes: 1 | 4 passes
            // because bit 0 is set, while 4 alone fails.
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_SelvoNor_Controls_MonitorAnalysisOverlay_IsActive(obj32, obj);
                // The same IsActive is written to obj33 and obj34. If one guide control is left
                // out here, the two stop matching while capturing.
                XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_IsActive(obj33, obj);
                XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_IsActive(obj34, obj);
            }
        }
        /// <summary>
        /// The unlock flag goes to IsProUnlocked on the same two guide controls that take IsActive
        /// from the capture flag. Each guide therefore gets two independent inputs, arriving in
        /// separate calls.
        /// </summary>
        private void Update_ViewModel_IsCompositionUnlocked(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_IsProUnlocked(obj33, obj);
                XamlBindingSetters.Set_SelvoNor_Controls_CompositionGuides_IsProUnlocked(obj34, obj);
            }
        }
        /// <summary>
        /// Visibility values are passed through unchanged with no bool conversion, so the source
        /// member alone decides between Visible and Collapsed.
        /// </summary>
        private void Update_PhoneControlBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj35, obj);
            }
        }
        /// <summary>
        /// Each of these Visibility updaters targets a single element: obj36 here and obj37 in the
        /// next method.
        /// </summary>
        private void Update_PhoneWifiWarningVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj36, obj);
            }
        }
        private void Update_PhoneControlVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj37, obj);
            }
        }
        /// <summary>
        /// Maps true to Visible and false to Collapsed with a ternary rather than a converter
        /// lookup. It then hands the result, with the same phase, to the Cast method. Example: obj
        /// true gives Visibility.Visible, so obj41 is shown.
        /// </summary>
        private void Update_ViewModel_IsSignalSleeping(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                this.Update_ViewModel_IsSignalSleeping_Cast_IsSignalSleeping_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
        }
        /// <summary>
        /// Rechecks the same mask as its caller. When it is reached from the bool updater this test
        /// always passes, because the caller only calls it after the identical test.
        /// </summary>
        private void Update_ViewModel_IsSignalSleeping_Cast_IsSignalSleeping_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj41, obj);
            }
        }
        /// <summary>
        /// The sleeping and disconnected flags drive different elements, obj41 and obj42. When both
        /// flags are true, both elements are visible at once.
        /// </summary>
        private void Update_ViewModel_IsCaptureSourceDisconnected(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // Same bool-to-Visibility mapping as the sleeping flag: a disconnected source
                // shows obj42, otherwise it is collapsed.
                this.Update_ViewModel_IsCaptureSourceDisconnected_Cast_IsCaptureSourceDisconnected_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
        }
        /// <summary>
        /// Receives a Visibility that the caller has already chosen. To change the mapping, edit
        /// the caller's ternary rather than this method.
        /// </summary>
        private void Update_ViewModel_IsCaptureSourceDisconnected_Cast_IsCaptureSourceDisconnected_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj42, obj);
            }
        }
        /// <summary>
        /// This flag only controls obj43's Visibility. The game mode button obj98 takes its command
        /// and tooltip from other methods, not from this flag.
        /// </summary>
        private void Update_ViewModel_IsGameMode(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // Game mode true shows obj43. False collapses it, so it takes no layout space.
                this.Update_ViewModel_IsGameMode_Cast_IsGameMode_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
        }
        private void Update_ViewModel_IsGameMode_Cast_IsGameMode_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj43, obj);
            }
        }
        /// <summary>
        /// The pause button obj124 takes its Visibility from RecordingButtonVisibility, not from
        /// this flag, so the indicator and that button are driven by separate members.
        /// </summary>
        private void Update_ViewModel_IsRecording(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The recording indicator obj45 is collapsed whenever IsRecording is false,
                // including before the first recording.
                this.Update_ViewModel_IsRecording_Cast_IsRecording_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
        }
        private void Update_ViewModel_IsRecording_Cast_IsRecording_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj45, obj);
            }
        }
        /// <summary>
        /// obj47 is only shown or hidden here. The guide texts, icon and buttons bound below
        /// (obj49, obj50, obj51, obj55, obj56) are written whatever this Visibility is.
        /// </summary>
        private void Update_HighlightGuideVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj47, obj);
            }
        }
        /// <summary>
        /// The message string is forwarded as it is, with no empty or null check in this method.
        /// </summary>
        private void Update_ViewModel_ToastMessage(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // All four toast members target obj48. Message, IsOpen, FilePath and ActionText
                // are set independently, each on its own change.
                XamlBindingSetters.Set_SelvoNor_Controls_ToastNotification_Message(obj48, obj, null);
            }
        }
        /// <summary>
        /// IsOpen takes the bool directly rather than a Visibility, so the toast control itself
        /// decides how it opens and closes.
        /// </summary>
        private void Update_ViewModel_IsToastVisible(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_SelvoNor_Controls_ToastNotification_IsOpen(obj48, obj);
            }
        }
        /// <summary>
        /// The file path is passed unchanged. Nothing here checks that it is set or that the action
        /// text below matches it.
        /// </summary>
        private void Update_ViewModel_ToastFilePath(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_SelvoNor_Controls_ToastNotification_FilePath(obj48, obj, null);
            }
        }
        /// <summary>
        /// The action text is written on its own change only, so clearing it in the view model must
        /// raise this member for obj48 to see the new value.
        /// </summary>
        private void Update_ViewModel_ToastActionText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_SelvoNor_Controls_ToastNotification_ActionText(obj48, obj, null);
            }
        }
        /// <summary>
        /// The label is set as plain Content on obj49, so the button shows the string directly.
        /// </summary>
        private void Update_GuideSkipLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj49, obj, null);
            }
        }
        /// <summary>
        /// Commands use the two-bit mask without bit 30. Example: phase 1 &lt;&lt; 30 passes every
        /// label updater in this class, but returns here without touching obj49's Command.
        /// </summary>
        private void Update_ViewModel_DismissHighlightGuideCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                // obj49 also gets its Content from GuideSkipLabel. The label and the command are
                // bound separately to the same button.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj49, obj, null);
            }
        }
        /// <summary>
        /// The guide body and the guide title go to different text blocks, obj50 and obj56, each
        /// refreshed only by its own member.
        /// </summary>
        private void Update_GuideBody(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj50, obj, null);
            }
        }
        /// <summary>
        /// The action label is Content on obj51. No command for obj51 is bound in these methods.
        /// </summary>
        private void Update_GuideActionLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj51, obj, null);
            }
        }
        /// <summary>
        /// The icon string is written to FontIcon.Glyph as it is, so the glyph shown is whatever
        /// character the view model supplies.
        /// </summary>
        private void Update_GuideStepIcon(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj55, obj, null);
            }
        }
        private void Update_GuideTitle(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj56, obj, null);
            }
        }
        /// <summary>
        /// Duration, file size and the pause indicator go to three separate text blocks (obj57,
        /// obj58, obj59), each refreshed only when its own member changes.
        /// </summary>
        private void Update_ViewModel_RecordingDuration(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj57, obj, null);
            }
        }
        private void Update_ViewModel_RecordingFileSize(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj58, obj, null);
            }
        }
        private void Update_RecordingPauseIndicator(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj59, obj, null);
            }
        }
        /// <summary>
        /// IAsyncRelayCommand is accepted here, while the dismiss command above is an
        /// IRelayCommand. Both go through the same ButtonBase.Command setter.
        /// </summary>
        private void Update_ViewModel_RescanDevicesCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj62, obj, null);
            }
        }
        /// <summary>
        /// This label and the tooltip in the next method both reach obj63 and obj159. Each of those
        /// entries gets its name from one member and its tooltip from another.
        /// </summary>
        private void Update_MenuAndroidPhoneSourceLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // One label string feeds four targets. Two are accessibility names (obj63, obj159)
                // and two are visible texts (obj67, obj166), so spoken and shown text stay
                // identical.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj63, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj67, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj159, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj166, obj, null);
            }
        }
        private void Update_PhoneSourceEntryTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The tooltip is shared by the same two entries, obj63 and obj159, that take the
                // label above.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj63, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj159, obj, null);
            }
        }
        private void Update_MenuTroubleshootingLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The troubleshooting label is both the automation name of obj64 and the text of
                // obj66.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj64, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj66, obj, null);
            }
        }
        /// <summary>
        /// Unlike the other bool flags, the Visibility here comes from a converter looked up by the
        /// key BoolToVisibility on every call. Its result is unboxed to Visibility, so a result
        /// that is not a boxed Visibility would make the cast throw.
        /// </summary>
        private void Update_ViewModel_IsRefreshingDevices(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj68 gets both IsActive and Visibility from the same flag, so the ring stops
                // and hides together.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj68, obj);
                // Convert is called with Visibility as the target type and null for both the
                // parameter and the language. IsActive is set before Visibility.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj68, (global::Microsoft.UI.Xaml.Visibility)LookupConverter("BoolToVisibility").Convert(obj, typeof(global::Microsoft.UI.Xaml.Visibility), null, null));
            }
        }
        /// <summary>
        /// For each compact preview and phone button from here on, one string is both the
        /// automation name and the tooltip. Screen readers therefore announce the same text that a
        /// hover shows.
        /// </summary>
        private void Update_CompactPreviewPinTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj72, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj72, obj, null);
            }
        }
        private void Update_CompactPreviewRestoreTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj73, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj73, obj, null);
            }
        }
        /// <summary>
        /// The phone control toast text goes to obj74, a plain TextBlock that is separate from the
        /// ToastNotification control obj48.
        /// </summary>
        private void Update_PhoneControlToastText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj74, obj, null);
            }
        }
        /// <summary>
        /// Back, home, recent, volume down, volume up and power each have their own string and
        /// their own element (obj76 to obj81), with name and tooltip paired on each element.
        /// </summary>
        private void Update_PhoneBackTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj76, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj76, obj, null);
            }
        }
        private void Update_PhoneHomeTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj77, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj77, obj, null);
            }
        }
        private void Update_PhoneRecentTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj78, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj78, obj, null);
            }
        }
        private void Update_PhoneVolumeDownTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj79, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj79, obj, null);
            }
        }
        private void Update_PhoneVolumeUpTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj80, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj80, obj, null);
            }
        }
        private void Update_PhonePowerTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj81, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj81, obj, null);
            }
        }
        /// <summary>
        /// The warning text goes to obj82, while the warning's Visibility goes to obj36. Text and
        /// visibility are set on different elements.
        /// </summary>
        private void Update_PhoneWifiWarningText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj82, obj, null);
            }
        }
        private void Update_DismissPhoneHintTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj83, obj, null);
                // A single dismiss text labels two buttons, obj83 and obj88. Both get the name and
                // the tooltip.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj83, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj88, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj88, obj, null);
            }
        }
        private void Update_PhoneControlStatusText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The status text is the name and tooltip of obj84 and the visible text of obj85.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj84, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj84, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj85, obj, null);
            }
        }
        private void Update_PhoneControlBadgeDetailsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj85 is hidden together with obj86. While the details are collapsed, the status
                // text in obj85 is not shown even if it is set.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj85, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj86, obj);
            }
        }
        /// <summary>
        /// The minimize hint has its own string and element, obj87, separate from the dismiss text
        /// that labels obj83 and obj88.
        /// </summary>
        private void Update_MinimizePhoneHintTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj87, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj87, obj, null);
            }
        }
        private void Update_ModeStatusText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj93 takes its text here and its brush from ModeStatusColor below. The two
                // update separately.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj93, obj, null);
            }
        }
        /// <summary>
        /// Text and color arrive in separate calls, so a status change that should also recolor the
        /// text must raise both members.
        /// </summary>
        private void Update_ModeStatusColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj93, obj, null);
            }
        }
        private void Update_ViewModel_ShowHighlightDetailCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                // obj94 gets its command here and its Visibility from HasHighlightStatus. Despite
                // the name, that member is already a Visibility.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj94, obj, null);
            }
        }
        /// <summary>
        /// The Visibility is applied on its own change, independent of whether a command has
        /// reached obj94 yet.
        /// </summary>
        private void Update_HasHighlightStatus(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj94, obj);
            }
        }
        /// <summary>
        /// The 4K badge Visibility goes to obj95, while its text goes to obj122 through
        /// FourKBadgeText, so the two land on different elements.
        /// </summary>
        private void Update_FourKBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj95, obj);
            }
        }
        /// <summary>
        /// obj96 takes both its text and its Visibility, from GameTimerToolbarText and from
        /// HasGameTimerToolbar.
        /// </summary>
        private void Update_GameTimerToolbarText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj96, obj, null);
            }
        }
        private void Update_HasGameTimerToolbar(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj96, obj);
            }
        }
        /// <summary>
        /// Uses the two-bit mask: phase 1 &lt;&lt; 30 alone leaves all six elements as they were,
        /// while phase 1 or 1 &lt;&lt; 31 writes all six.
        /// </summary>
        private void Update_SingleViewVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                // Six elements (obj97, obj126, obj128, obj130, obj153, obj157) share one
                // Visibility, so the single-view controls appear and disappear as a group.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj97, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj126, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj128, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj130, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj153, obj);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj157, obj);
            }
        }
        private void Update_FitFillTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj97 is also in the single-view group above. Its tooltip is set even while it
                // is collapsed.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj97, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj97, obj, null);
            }
        }
        /// <summary>
        /// obj98's command and its name and tooltip come from different members, the toggle command
        /// and GameModeTooltip, and they update independently.
        /// </summary>
        private void Update_ViewModel_ToggleGameModeCommand(global::CommunityToolkit.Mvvm.Input.IRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj98, obj, null);
            }
        }
        private void Update_GameModeTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj98, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj98, obj, null);
            }
        }
        private void Update_ViewModel_IsAlwaysOnTop(global::System.Boolean obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The bool is wrapped in a Nullable, so this binding never sets the indeterminate
                // (null) state on obj99.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(obj99, new global::System.Nullable<global::System.Boolean>(obj), null);
            }
        }
        /// <summary>
        /// obj99 also takes the checked state above. Its name and tooltip share one string.
        /// </summary>
        private void Update_AlwaysOnTopTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj99, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj99, obj, null);
            }
        }
        /// <summary>
        /// The sidebar button obj100 takes only its name and tooltip here.
        /// </summary>
        private void Update_SidebarTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj100, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj100, obj, null);
            }
        }
        /// <summary>
        /// The enter tooltip targets obj101, a different element from the pin and restore buttons
        /// obj72 and obj73.
        /// </summary>
        private void Update_CompactPreviewEnterTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj101, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj101, obj, null);
            }
        }
        /// <summary>
        /// One string names obj102, sets its tooltip and fills the text of obj111, so three
        /// properties on two elements follow it.
        /// </summary>
        private void Update_MoreMenuLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj102, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj102, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj111, obj, null);
            }
        }
        /// <summary>
        /// The account entry label is obj104's automation name and obj105's visible text.
        /// </summary>
        private void Update_AccountEntryLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj104, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj105, obj, null);
            }
        }
        private void Update_ViewModel_MembershipStatusDetail(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The membership detail sets ItemStatus on obj104, whose Name comes from
                // AccountEntryLabel. The label and the status stay separate.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_ItemStatus(obj104, obj, null);
                // The same detail is also the tooltip of obj106 and the name and tooltip of obj155.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj106, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj155, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj155, obj, null);
            }
        }
        private void Update_MenuAccountLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj104 takes its tooltip from the menu account label, not from the entry label
                // that sets its Name.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj104, obj, null);
            }
        }
        private void Update_ViewModel_BrandBadgeText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj106 is named by the badge text while its tooltip comes from the membership
                // detail.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj106, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj109, obj, null);
            }
        }
        private void Update_AccountAvatarSource(global::Microsoft.UI.Xaml.Media.Imaging.BitmapImage obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The avatar bitmap goes into an ImageBrush, obj108, not an Image element. A null
                // source leaves the brush without an image.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_ImageBrush_ImageSource(obj108, obj, null);
            }
        }
        private void Update_MenuMuteLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // Each menu label sets MenuFlyoutItem.Text on its own item (obj112 to obj117), one
                // string per item.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj112, obj, null);
            }
        }
        /// <summary>
        /// The menu items written by these label updaters are obj112, obj114, obj115, obj116 and
        /// obj117. obj113 receives no text from them.
        /// </summary>
        private void Update_MenuCompactPreviewLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj114, obj, null);
            }
        }
        private void Update_MenuAlwaysOnTopLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj115, obj, null);
            }
        }
        private void Update_MenuProLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj116, obj, null);
            }
        }
        private void Update_SwitchToClassicLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_MenuFlyoutItem_Text(obj117, obj, null);
            }
        }
        /// <summary>
        /// The game mode label goes to a TextBlock, obj119, not a menu item, so it uses
        /// TextBlock.Text.
        /// </summary>
        private void Update_GameModeLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj119, obj, null);
            }
        }
        private void Update_FitFillIcon(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The fit/fill glyph and label (obj120, obj121) update on separate changes, so
                // they can briefly disagree.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(obj120, obj, null);
            }
        }
        private void Update_FitFillLabel(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj121, obj, null);
            }
        }
        /// <summary>
        /// The badge text is written even while obj95's Visibility keeps the badge hidden.
        /// </summary>
        private void Update_FourKBadgeText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj122, obj, null);
            }
        }
        /// <summary>
        /// Status text and color for obj123 come from separate members, so a change that should
        /// recolor must raise both.
        /// </summary>
        private void Update_HighlightStatusText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj123, obj, null);
            }
        }
        private void Update_HighlightStatusColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // obj123 gets text and foreground from separate members, like the mode status
                // pair.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Foreground(obj123, obj, null);
            }
        }
        private void Update_ViewModel_TogglePauseCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                // obj124 is the pause button. Its command, Visibility, automation name and tooltip
                // come from four different members.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj124, obj, null);
            }
        }
        /// <summary>
        /// RecordingButtonVisibility is already a Visibility and is passed straight through.
        /// Nothing here ties it to IsRecording, which drives obj45 instead.
        /// </summary>
        private void Update_RecordingButtonVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj124, obj);
            }
        }
        private void Update_PauseButtonText(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // The pause text is the name of obj124 and the visible text of obj151. The tooltip
                // is bound separately below.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(obj124, obj, null);
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj151, obj, null);
            }
        }
        /// <summary>
        /// The tooltip comes from PauseTooltip and the name from PauseButtonText, so obj124's
        /// spoken text and hover text can differ.
        /// </summary>
        private void Update_PauseTooltip(global::System.String obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj124, obj, null);
            }
        }
        /// <summary>
        /// The save replay command goes to obj125 under the two-bit mask. A phase with only bit 30
        /// refreshes obj125's Visibility in the next method but not its command.
        /// </summary>
        private void Update_ViewModel_SaveReplayCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 31))) != 0)
            {
                XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(obj125, obj, null);
            }
        }
        private void Update_IsSilentReplayMode(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
            {
                // IsSilentReplayMode is already a Visibility and is written straight to the replay
                // button obj125.
                XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj125, obj);
            }
        }
    }
}
