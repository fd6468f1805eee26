/*
 * Pushes values from the sidebar's view model and label properties into specific controls of the
 * panel, with one private update method per bound value. Each method takes the new value and a
 * phase bitmask, tests the mask, and only then passes the value to a matching static setter on
 * SidebarPanel.XamlBindingSetters, together with a control field cast to its concrete type
 * (Button, ToggleSwitch, ComboBox, ComboBoxItem, TextBlock, Run, StackPanel and others). Many
 * control fields are written by more than one method, and some values are written to two or more
 * controls, so the fields act as state shared across these methods. One method turns a boolean
 * into a Visibility and forwards it to a second update method before setting its own target.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Runtime.CompilerServices;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using WinRT;

namespace SelvoNor.Controls
{
	public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
	{
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
		private partial class SidebarPanel_obj1_Bindings:
			global::Microsoft.UI.Xaml.Markup.IComponentConnector,
			ISidebarPanel_Bindings
		{
			/// <summary>
			/// Command updates test only bits 0 and 31 of the phase, while most other updates here
			/// also accept bit 30. A phase of 1 &lt;&lt; 30 on its own therefore leaves this
			/// Button's command unchanged. A phase of 1 or 1 &lt;&lt; 31 assigns the command.
			/// </summary>
			private void Update_ViewModel_ShowShortcutsHelpCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
			{
				// Worked mask check: phase = 1 gives 1 & (1 | int.MinValue) = 1, which is nonzero,
				// so the setter runs. phase = 2 gives 0, so the call does nothing. 1 << 31 is
				// int.MinValue, but the bitwise test works the same way for that sign bit.
				if ((phase & ((1 << 0) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command((global::Microsoft.UI.Xaml.Controls.Button)this.obj13, obj, null);
				}
			}
			/// <summary>
			/// One Visibility value is applied to three elements at once: a StackPanel and two
			/// TextBlocks. obj34 also gets its text from Update_UpdateBadgeText, so that
			/// TextBlock's visibility and its content come from two separate values and can change
			/// independently.
			/// </summary>
			private void Update_UpdateBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				// This wider mask accepts bits 0, 30 and 31. For example, phase = 1 << 30 passes
				// here even though it would fail the command mask used in
				// Update_ViewModel_ShowShortcutsHelpCommand.
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj16, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj33, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj34, obj);
				}
			}
			/// <summary>
			/// Shows or hides StackPanel obj17 using a Visibility that is already computed. The
			/// value arrives as Visibility, so no boolean conversion happens here.
			/// </summary>
			private void Update_HasGameStats(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj17, obj);
				}
			}
			/// <summary>
			/// Same pattern as Update_HasGameStats, but the target is StackPanel obj18.
			/// </summary>
			private void Update_HasManufacturer(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj18, obj);
				}
			}
			/// <summary>
			/// The string becomes the Content of HyperlinkButton obj23. Every three-argument setter
			/// call in this class passes null as its last argument.
			/// </summary>
			private void Update_ClearCompatibilityMemoryLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)this.obj23, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of a second HyperlinkButton, obj24, following the same path as the
			/// label above.
			/// </summary>
			private void Update_PrivacyLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)this.obj24, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of HyperlinkButton obj25. A null string is passed to the setter as
			/// is, because no check happens here.
			/// </summary>
			private void Update_TermsLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.HyperlinkButton)this.obj25, obj, null);
				}
			}
			/// <summary>
			/// ToggleSwitch obj26 gets its Header from this method and its IsOn state from
			/// Update_ViewModel_IsAutomaticUpdateCheckEnabled. Either update can run without the
			/// other.
			/// </summary>
			private void Update_AutomaticUpdateCheckLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj26, obj, null);
				}
			}
			/// <summary>
			/// The boolean goes straight into IsOn on obj26 with no conversion. True turns the
			/// switch on and false turns it off.
			/// </summary>
			private void Update_ViewModel_IsAutomaticUpdateCheckEnabled(global::System.Boolean obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj26, obj);
				}
			}
			/// <summary>
			/// Button obj27 is written by three methods: this one sets Command, and the next two
			/// set the tooltip and the automation name. Only this one ignores bit 30, so a
			/// bit-30-only phase refreshes the text properties but keeps the current command.
			/// </summary>
			private void Update_ViewModel_ShowAboutCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command((global::Microsoft.UI.Xaml.Controls.Button)this.obj27, obj, null);
				}
			}
			/// <summary>
			/// Sets the tooltip through the ToolTipService attached property on Button obj27, the
			/// same button that gets its Command above.
			/// </summary>
			private void Update_AboutUpdateTooltip(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip((global::Microsoft.UI.Xaml.Controls.Button)this.obj27, obj, null);
				}
			}
			/// <summary>
			/// Sets the AutomationProperties.Name attached property on obj27, the third value
			/// applied to that button.
			/// </summary>
			private void Update_AboutAutomationName(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name((global::Microsoft.UI.Xaml.Controls.Button)this.obj27, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj30's Text.
			/// </summary>
			private void Update_HelpCenterLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj30, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj31.
			/// </summary>
			private void Update_TourLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj31, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj32.
			/// </summary>
			private void Update_UpdateCenterLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj32, obj, null);
				}
			}
			/// <summary>
			/// Sets the text of obj34, whose visibility is controlled separately by
			/// Update_UpdateBadgeVisibility.
			/// </summary>
			private void Update_UpdateBadgeText(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj34, obj, null);
				}
			}
			/// <summary>
			/// Sets the Header of ComboBox obj35. That combo box's SelectedIndex and IsEnabled come
			/// from two other methods.
			/// </summary>
			private void Update_AppearanceLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj35, obj, null);
				}
			}
			/// <summary>
			/// The int goes into SelectedIndex unchanged. This method does no range check, so a
			/// value such as -1, or one past the item count, reaches the setter as given.
			/// </summary>
			private void Update_SelectedAppearanceIndex(global::System.Int32 obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj35, obj);
				}
			}
			/// <summary>
			/// One boolean enables or disables five controls together: ComboBoxes obj35, obj36,
			/// obj37 and obj39, and ToggleSwitch obj38. These are the same controls that the
			/// appearance, HUD density, time format, language and reduce-motion updates target. A
			/// value of false disables all five in this single call.
			/// </summary>
			private void Update_CanChooseLanguage(global::System.Boolean obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj35, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj36, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj37, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj38, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj39, obj);
				}
			}
			/// <summary>
			/// Sets the Header of ComboBox obj36, which is also enabled or disabled by
			/// Update_CanChooseLanguage.
			/// </summary>
			private void Update_HudDensityLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj36, obj, null);
				}
			}
			/// <summary>
			/// Sets obj36's SelectedIndex directly from the int, with no range check here.
			/// </summary>
			private void Update_SelectedHudDensityIndex(global::System.Int32 obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj36, obj);
				}
			}
			/// <summary>
			/// Sets the Header of ComboBox obj37.
			/// </summary>
			private void Update_TimeFormatLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj37, obj, null);
				}
			}
			/// <summary>
			/// Sets obj37's SelectedIndex directly from the int. For example, a value of 1 selects
			/// the second item.
			/// </summary>
			private void Update_SelectedTimeFormatIndex(global::System.Int32 obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj37, obj);
				}
			}
			/// <summary>
			/// Sets the Header of ToggleSwitch obj38. Its IsOn comes from
			/// Update_DisplayedReduceMotion and its IsEnabled from Update_CanChooseLanguage.
			/// </summary>
			private void Update_ReduceMotionLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj38, obj, null);
				}
			}
			/// <summary>
			/// The boolean goes straight into obj38's IsOn.
			/// </summary>
			private void Update_DisplayedReduceMotion(global::System.Boolean obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj38, obj);
				}
			}
			/// <summary>
			/// Selects the item in ComboBox obj39 by index. The index arrives through a ViewModel
			/// path, while most other values here come from properties named without that prefix.
			/// </summary>
			private void Update_ViewModel_SelectedLanguageIndex(global::System.Int32 obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj39, obj);
				}
			}
			/// <summary>
			/// The same label is written into two ComboBoxItems, obj40 and obj43, so both items
			/// always show identical text after this call.
			/// </summary>
			private void Update_FollowSystemLanguageLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj40, obj, null);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj43, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj41.
			/// </summary>
			private void Update_TimeFormat12Label(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj41, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj42.
			/// </summary>
			private void Update_TimeFormat24Label(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj42, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj44.
			/// </summary>
			private void Update_HudDensityCompactLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj44, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj45.
			/// </summary>
			private void Update_HudDensityComfortableLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj45, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj46.
			/// </summary>
			private void Update_AppearanceSystemLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj46, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj47.
			/// </summary>
			private void Update_AppearanceLightLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj47, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of ComboBoxItem obj48.
			/// </summary>
			private void Update_AppearanceDarkLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj48, obj, null);
				}
			}
			/// <summary>
			/// Sets IsOn on ToggleSwitch obj51 from the view model boolean. This method does not
			/// set a header on that switch.
			/// </summary>
			private void Update_ViewModel_OrganizeMediaByDate(global::System.Boolean obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj51, obj);
				}
			}
			/// <summary>
			/// Writes the hint string into TextBlock obj52.
			/// </summary>
			private void Update_MediaDateFoldersHint(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj52, obj, null);
				}
			}
			/// <summary>
			/// Uses the narrower command mask (bits 0 and 31), so a phase with only bit 30 does not
			/// reassign the command on Button obj53.
			/// </summary>
			private void Update_ViewModel_PickRootDirectoryCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command((global::Microsoft.UI.Xaml.Controls.Button)this.obj53, obj, null);
				}
			}
			/// <summary>
			/// Writes the string into TextBlock obj54.
			/// </summary>
			private void Update_ChangeRootDir(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj54, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj55.
			/// </summary>
			private void Update_RecordingDirLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj55, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj57.
			/// </summary>
			private void Update_ScreenshotDirLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj57, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj59.
			/// </summary>
			private void Update_ReplayDirLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj59, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj62.
			/// </summary>
			private void Update_LogDirLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj62, obj, null);
				}
			}
			/// <summary>
			/// Writes into a Run, an inline text element rather than a TextBlock. The label goes
			/// into Run obj64, and the matching value text goes into Run obj65 in the next method.
			/// </summary>
			private void Update_ManufacturerLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj64, obj, null);
				}
			}
			/// <summary>
			/// Sets the value text in Run obj65. The StackPanel shown or hidden by
			/// Update_HasManufacturer is a separate field, obj18.
			/// </summary>
			private void Update_ManufacturerText(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj65, obj, null);
				}
			}
			/// <summary>
			/// Shows or hides StackPanel obj66 from a precomputed Visibility.
			/// </summary>
			private void Update_HasSessionTime(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj66, obj);
				}
			}
			/// <summary>
			/// Sets the tooltip on Button obj67 through ToolTipService. This method does not set a
			/// command on that button.
			/// </summary>
			private void Update_ResetCumulativeTooltip(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip((global::Microsoft.UI.Xaml.Controls.Button)this.obj67, obj, null);
				}
			}
			/// <summary>
			/// Writes the cumulative-time label into Run obj68. The value goes into Run obj69 in
			/// the next method.
			/// </summary>
			private void Update_CumulativeTimeLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj68, obj, null);
				}
			}
			/// <summary>
			/// Writes the cumulative time value into Run obj69.
			/// </summary>
			private void Update_CumulativeTimeText(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj69, obj, null);
				}
			}
			/// <summary>
			/// Writes the session label into Run obj70. The session value comes from
			/// Update_ViewModel_GameTimerDisplay into obj71.
			/// </summary>
			private void Update_SessionTimeLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj70, obj, null);
				}
			}
			/// <summary>
			/// Passes the timer string unchanged into Run obj71. Any formatting is already in the
			/// string when it arrives.
			/// </summary>
			private void Update_ViewModel_GameTimerDisplay(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj71, obj, null);
				}
			}
			/// <summary>
			/// Writes the time string into TextBlock obj72.
			/// </summary>
			private void Update_SystemTimeText(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj72, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj73.
			/// </summary>
			private void Update_ShortcutsLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj73, obj, null);
				}
			}
			/// <summary>
			/// FontIcon obj74 gets its Glyph string here and its Foreground brush from
			/// Update_HighlightHeaderColor, so icon shape and color update independently.
			/// </summary>
			private void Update_HighlightHeaderIcon(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph((global::Microsoft.UI.Xaml.Controls.FontIcon)this.obj74, obj, null);
				}
			}
			/// <summary>
			/// The brush is passed to the IconElement Foreground setter of obj74 as is. The
			/// SolidColorBrush instance is not created in this method.
			/// </summary>
			private void Update_HighlightHeaderColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground((global::Microsoft.UI.Xaml.Controls.FontIcon)this.obj74, obj, null);
				}
			}
			/// <summary>
			/// Writes the header text into TextBlock obj75.
			/// </summary>
			private void Update_HighlightSectionHeader(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj75, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj76.
			/// </summary>
			private void Update_BetaLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj76, obj, null);
				}
			}
			/// <summary>
			/// Shows or hides StackPanel obj77.
			/// </summary>
			private void Update_HighlightSubSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj77, obj);
				}
			}
			/// <summary>
			/// Shows or hides StackPanel obj78, a separate panel from obj77, using its own
			/// Visibility value.
			/// </summary>
			private void Update_V21HighlightSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj78, obj);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj79.
			/// </summary>
			private void Update_CooldownLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj79, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj80.
			/// </summary>
			private void Update_ExtendCaptureLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj80, obj, null);
				}
			}
			/// <summary>
			/// Sets the Header of ToggleSwitch obj81. Its IsOn state comes from
			/// Update_ViewModel_IsHlHourlyLimitEnabled.
			/// </summary>
			private void Update_HourlyLimitLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj81, obj, null);
				}
			}
			/// <summary>
			/// This boolean is used twice. First it becomes a Visibility for StackPanel obj82
			/// through the helper below, then it sets IsOn on ToggleSwitch obj81. For example,
			/// false gives obj82 Collapsed and obj81 off, and true gives Visible and on. The panel
			/// is updated before the switch.
			/// </summary>
			private void Update_ViewModel_IsHlHourlyLimitEnabled(global::System.Boolean obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					// The conditional maps true to Visible and false to Collapsed. The phase is
					// passed through unchanged, and the helper applies the same mask again, so it
					// runs exactly when this block does.
					Update_ViewModel_IsHlHourlyLimitEnabled_Cast_IsHlHourlyLimitEnabled_To_Visibility((obj == true ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed), phase);
				}
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn((global::Microsoft.UI.Xaml.Controls.ToggleSwitch)this.obj81, obj);
				}
			}
			/// <summary>
			/// Within this class, this helper is called only from
			/// Update_ViewModel_IsHlHourlyLimitEnabled. It applies the derived Visibility to
			/// StackPanel obj82.
			/// </summary>
			private void Update_ViewModel_IsHlHourlyLimitEnabled_Cast_IsHlHourlyLimitEnabled_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.StackPanel)this.obj82, obj);
				}
			}
			/// <summary>
			/// One header string is applied to two ComboBoxes, obj83 and obj277, so both always
			/// carry the same header after this call.
			/// </summary>
			private void Update_ReplayDurationHeader(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj83, obj, null);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj277, obj, null);
				}
			}
			/// <summary>
			/// Both ComboBoxes, obj83 and obj277, get the same SelectedIndex. For example, a value
			/// of 2 selects the third item in each. There is no range check for either control.
			/// </summary>
			private void Update_ViewModel_ReplayDurationIndex(global::System.Int32 obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj83, obj);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex((global::Microsoft.UI.Xaml.Controls.ComboBox)this.obj277, obj);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj84.
			/// </summary>
			private void Update_PresetSectionLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj84, obj, null);
				}
			}
			/// <summary>
			/// The List&lt;string&gt; reference becomes ItemsRepeater obj85's ItemsSource.
			/// List&lt;T&gt; raises no collection-change notifications, so adding or removing
			/// strings in the same list afterward is not signalled through this method; only a new
			/// call here with a value hands the repeater a fresh source.
			/// </summary>
			private void Update_PresetList(global::System.Collections.Generic.List<global::System.String> obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)this.obj85, obj, null);
				}
			}
			/// <summary>
			/// TextBlock obj86 gets its Visibility here and its Text from Update_NoPresetText, so
			/// the empty-list message and its wording come from two separate values.
			/// </summary>
			private void Update_HasNoPresets(global::Microsoft.UI.Xaml.Visibility obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj86, obj);
				}
			}
			/// <summary>
			/// Sets the Text of obj86, whose visibility is controlled by Update_HasNoPresets.
			/// </summary>
			private void Update_NoPresetText(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj86, obj, null);
				}
			}
			/// <summary>
			/// Writes the description into TextBlock obj87.
			/// </summary>
			private void Update_AvCombinedDesc(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj87, obj, null);
				}
			}
			/// <summary>
			/// Writes the title into TextBlock obj88.
			/// </summary>
			private void Update_AvCombinedTitle(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj88, obj, null);
				}
			}
			/// <summary>
			/// Sets PlaceholderText on TextBox obj92. This method does not write the text box's
			/// actual Text.
			/// </summary>
			private void Update_PresetNamePlaceholder(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_PlaceholderText((global::Microsoft.UI.Xaml.Controls.TextBox)this.obj92, obj, null);
				}
			}
			/// <summary>
			/// Sets the Content of Button obj93 to the label string. This method does not assign a
			/// command to that button.
			/// </summary>
			private void Update_SavePresetLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.Button)this.obj93, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj96.
			/// </summary>
			private void Update_CustomKeywordsLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj96, obj, null);
				}
			}
			/// <summary>
			/// Writes the label into TextBlock obj97.
			/// </summary>
			private void Update_ViewDetailLabel(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text((global::Microsoft.UI.Xaml.Controls.TextBlock)this.obj97, obj, null);
				}
			}
			/// <summary>
			/// This is the only update here that turns a number into text. Convert.ToString changes
			/// the int before it reaches Run obj98; for example, 7 becomes "7".
			/// </summary>
			private void Update_ViewModel_HighlightCount(global::System.Int32 obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text((global::Microsoft.UI.Xaml.Documents.Run)this.obj98, global::System.Convert.ToString(obj), null);
				}
			}
			/// <summary>
			/// The label is written into two ComboBoxItems, obj99 and obj280. The next two methods
			/// follow the same pattern with the pairs obj100/obj281 and obj101/obj282.
			/// </summary>
			private void Update_Seconds15(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj99, obj, null);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj280, obj, null);
				}
			}
			/// <summary>
			/// Writes the same string into ComboBoxItems obj100 and obj281, keeping that pair
			/// identical.
			/// </summary>
			private void Update_Seconds30(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj100, obj, null);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj281, obj, null);
				}
			}
			/// <summary>
			/// Writes the same string into ComboBoxItems obj101 and obj282, keeping that pair
			/// identical.
			/// </summary>
			private void Update_Seconds60(global::System.String obj, int phase)
			{
				if ((phase & ((1 << 0) | (1 << 30) | (1 << 31))) != 0)
				{
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj101, obj, null);
					SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content((global::Microsoft.UI.Xaml.Controls.ComboBoxItem)this.obj282, obj, null);
				}
			}
		}
	}
}
