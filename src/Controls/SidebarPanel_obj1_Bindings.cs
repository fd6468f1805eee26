#pragma warning disable CS0108 // hides inherited member
#pragma warning disable CS0436 // conflicts with imported type
#pragma warning disable CS8019 // unnecessary using directive
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable CS1573 // Parameter has no matching param tag in the XML comment

#pragma warning disable 1591, 8669

namespace SelvoNor.Controls
{
    /// <summary>
    /// SidebarPanel
    /// </summary>
    public sealed partial class SidebarPanel : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.ComponentModel.INotifyPropertyChanged, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        /// <summary>
        /// SidebarPanel_obj1_Bindings
        /// </summary>
        private partial class SidebarPanel_obj1_Bindings: global::Microsoft.UI.Xaml.Markup.IComponentConnector, ISidebarPanel_Bindings
        {
            /// <summary>
            /// Pushes every view-model value into its sidebar control for the requested phase.
            /// Controls are fed in the order listed, one group after another, so a control set by
            /// two calls ends up with the value from the later call.
            /// </summary>
            private void Update_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj, int phase)
            {
                // This runs before the null check, so the property-change listeners are re-pointed
                // at the new view model even when it is null. This keeps a replaced or cleared
                // view model from still driving the sidebar.
                this.bindingsTracking.UpdateChildListeners_ViewModel(obj);
                // With a null view model no setter runs. The controls keep whatever values they
                // last showed rather than being reset.
                if (obj is not null)
                {
                    // The value mask is 1 | int.MinValue | 0x40000000, which is 0xC0000001. A
                    // phase with any of bit 0, bit 31 or bit 30 set refreshes these values. For
                    // example, phase 0x40000000 passes this test.
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_OrganizeMediaByDate(obj.OrganizeMediaByDate, phase);
                    }
                    // Commands use the narrower mask 1 | int.MinValue, without bit 30. A phase of
                    // exactly 0x40000000 refreshes values but leaves command bindings untouched.
                    // Keep this mask in step with the one inside
                    // Update_ViewModel_PickRootDirectoryCommand, or the outer test and the inner
                    // test will disagree.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_PickRootDirectoryCommand(obj.PickRootDirectoryCommand, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_SelectedLanguageIndex(obj.SelectedLanguageIndex, phase);
                        Update_ViewModel_IsAutomaticUpdateCheckEnabled(obj.IsAutomaticUpdateCheckEnabled, phase);
                    }
                    // This uses the same narrower command mask as the folder picker command. The
                    // outer and inner masks must match for the About command to be rebound.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_ShowAboutCommand(obj.ShowAboutCommand, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_GameTimerDisplay(obj.GameTimerDisplay, phase);
                        Update_ViewModel_IsHlHourlyLimitEnabled(obj.IsHlHourlyLimitEnabled, phase);
                        Update_ViewModel_ReplayDurationIndex(obj.ReplayDurationIndex, phase);
                        Update_ViewModel_HighlightCount(obj.HighlightCount, phase);
                        Update_ViewModel_HlAutoSave(obj.HlAutoSave, phase);
                        Update_ViewModel_HlOcrEnabled(obj.HlOcrEnabled, phase);
                        Update_ViewModel_HlAudioEnabled(obj.HlAudioEnabled, phase);
                        Update_ViewModel_HlVisualEnabled(obj.HlVisualEnabled, phase);
                        Update_ViewModel_IsHighlightDetectionEnabled(obj.IsHighlightDetectionEnabled, phase);
                        Update_ViewModel_HighlightAccessBadge(obj.HighlightAccessBadge, phase);
                    }
                    // The device list shares the narrower mask with the commands. Under a phase of
                    // only 0x40000000, the list is not re-supplied, but SelectedAudioDevice below
                    // still is.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        // The device list is applied before the selected device in the next group.
                        // A selection then has a list to match against when both change in the
                        // same pass.
                        Update_ViewModel_AudioDevices(obj.AudioDevices, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_SelectedAudioDevice(obj.SelectedAudioDevice, phase);
                        Update_ViewModel_IsAudioMuted(obj.IsAudioMuted, phase);
                        Update_ViewModel_AdjustmentAccessBadge(obj.AdjustmentAccessBadge, phase);
                        Update_ViewModel_IsImageAdjustmentUnlocked(obj.IsImageAdjustmentUnlocked, phase);
                        Update_ViewModel_FilterAccessBadge(obj.FilterAccessBadge, phase);
                        Update_ViewModel_BeautyStatusText(obj.BeautyStatusText, phase);
                        Update_ViewModel_IsBeautyEnabled(obj.IsBeautyEnabled, phase);
                        // The preset options come just before the selected preset id, so the
                        // selection is applied against the current options.
                        Update_ViewModel_BeautyPresetOptions(obj.BeautyPresetOptions, phase);
                        Update_ViewModel_SelectedBeautyPresetId(obj.SelectedBeautyPresetId, phase);
                        Update_ViewModel_BeautyStrength(obj.BeautyStrength, phase);
                        Update_ViewModel_BeautyLift(obj.BeautyLift, phase);
                        Update_ViewModel_BeautyWarmth(obj.BeautyWarmth, phase);
                        Update_ViewModel_BeautyContrast(obj.BeautyContrast, phase);
                        Update_ViewModel_BeautyRosiness(obj.BeautyRosiness, phase);
                        Update_ViewModel_BeautyAccessBadge(obj.BeautyAccessBadge, phase);
                        Update_ViewModel_RecordingResolutionIndex(obj.RecordingResolutionIndex, phase);
                        // Settings is passed through as an object; what it feeds is decided inside
                        // its own update method.
                        Update_ViewModel_Settings(obj.Settings, phase);
                        Update_ViewModel_BitrateDisplay(obj.BitrateDisplay, phase);
                    }
                    // This uses the narrower command mask, like the other commands. It must match
                    // the mask inside the command's own update method.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_SaveReplayCommand(obj.SaveReplayCommand, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_IsInstantReplayEnabled(obj.IsInstantReplayEnabled, phase);
                        Update_ViewModel_ReplayAccessBadge(obj.ReplayAccessBadge, phase);
                        // Available formats and FPS options each come before their selected item.
                        // Reordering these pairs could leave a selection set against an old list.
                        Update_ViewModel_AvailableFormats(obj.AvailableFormats, phase);
                        Update_ViewModel_SelectedFormat(obj.SelectedFormat, phase);
                        Update_ViewModel_AvailableFpsOptions(obj.AvailableFpsOptions, phase);
                        Update_ViewModel_SelectedFpsOption(obj.SelectedFpsOption, phase);
                        Update_ViewModel_PreviewScaleMode(obj.PreviewScaleMode, phase);
                        Update_ViewModel_FrameContentWarningText(obj.FrameContentWarningText, phase);
                        Update_ViewModel_IsFrameContentWarningVisible(obj.IsFrameContentWarningVisible, phase);
                    }
                    // This uses the narrower command mask, like the other command bindings.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_ShowShortcutsHelpCommand(obj.ShowShortcutsHelpCommand, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_IsRecording(obj.IsRecording, phase);
                        Update_ViewModel_CaptureSignalStatusText(obj.CaptureSignalStatusText, phase);
                    }
                }
            }
            /// <summary>
            /// Each leaf update repeats the phase test of its caller. It can then be called on its
            /// own, for example from a change listener, and still honour the phase.
            /// </summary>
            private void Update_ViewModel_OrganizeMediaByDate(bool obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj17, obj);
                }
            }
            private void Update_MediaDateFoldersHint(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj18, obj, null);
                }
            }
            /// <summary>
            /// Command setters check only bit 0 and bit 31. Bit 30 alone never rebinds a button's
            /// command.
            /// </summary>
            private void Update_ViewModel_PickRootDirectoryCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
            {
                if ((phase & (1 | -2147483648)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj19, obj, null);
                }
            }
            private void Update_AppearanceLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj20, obj, null);
                }
            }
            private void Update_SelectedAppearanceIndex(int obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj20, obj);
                }
            }
            /// <summary>
            /// One flag enables or disables five controls at once: obj20 to obj24. Adding a control
            /// to this group needs another line here, or it will stay enabled when the others lock.
            /// </summary>
            private void Update_CanChooseLanguage(bool obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    // obj20 also takes its header and selected index from other updates. This call
                    // touches only its enabled state.
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj20, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj21, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj22, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj23, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(this.obj24, obj);
                }
            }
            private void Update_HudDensityLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj21, obj, null);
                }
            }
            private void Update_SelectedHudDensityIndex(int obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj21, obj);
                }
            }
            private void Update_TimeFormatLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj22, obj, null);
                }
            }
            private void Update_SelectedTimeFormatIndex(int obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj22, obj);
                }
            }
            private void Update_ReduceMotionLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj23, obj, null);
                }
            }
            private void Update_DisplayedReduceMotion(bool obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj23, obj);
                }
            }
            private void Update_ViewModel_SelectedLanguageIndex(int obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj24, obj);
                }
            }
            private void Update_AutomaticUpdateCheckLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj25, obj, null);
                }
            }
            private void Update_ViewModel_IsAutomaticUpdateCheckEnabled(bool obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj25, obj);
                }
            }
            /// <summary>
            /// This uses the same narrower mask as the other command bindings, so bit 30 alone does
            /// not rebind the About button.
            /// </summary>
            private void Update_ViewModel_ShowAboutCommand(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand obj, int phase)
            {
                if ((phase & (1 | -2147483648)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ButtonBase_Command(this.obj26, obj, null);
                }
            }
            /// <summary>
            /// obj26 takes a command, a tooltip and an automation name from three separate updates.
            /// Each one sets only its own property.
            /// </summary>
            private void Update_AboutUpdateTooltip(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj26, obj, null);
                }
            }
            private void Update_AboutAutomationName(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Automation_AutomationProperties_Name(this.obj26, obj, null);
                }
            }
            private void Update_ClearCompatibilityMemoryLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj29, obj, null);
                }
            }
            private void Update_PrivacyLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj30, obj, null);
                }
            }
            private void Update_TermsLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj31, obj, null);
                }
            }
            private void Update_HelpCenterLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj32, obj, null);
                }
            }
            private void Update_TourLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj33, obj, null);
                }
            }
            private void Update_UpdateCenterLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj34, obj, null);
                }
            }
            private void Update_UpdateBadgeText(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj36, obj, null);
                }
            }
            /// <summary>
            /// One label feeds two content controls, obj37 and obj40, so both always show the same
            /// text.
            /// </summary>
            private void Update_FollowSystemLanguageLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj37, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj40, obj, null);
                }
            }
            private void Update_TimeFormat12Label(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj38, obj, null);
                }
            }
            private void Update_TimeFormat24Label(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj39, obj, null);
                }
            }
            private void Update_HudDensityCompactLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj41, obj, null);
                }
            }
            private void Update_HudDensityComfortableLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj42, obj, null);
                }
            }
            private void Update_AppearanceSystemLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj43, obj, null);
                }
            }
            private void Update_AppearanceLightLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj44, obj, null);
                }
            }
            private void Update_AppearanceDarkLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj45, obj, null);
                }
            }
            private void Update_ChangeRootDir(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj46, obj, null);
                }
            }
            private void Update_RecordingDirLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj47, obj, null);
                }
            }
            private void Update_ScreenshotDirLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj49, obj, null);
                }
            }
            private void Update_ReplayDirLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj51, obj, null);
                }
            }
            private void Update_LogDirLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj54, obj, null);
                }
            }
            private void Update_ManufacturerLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj56, obj, null);
                }
            }
            private void Update_ManufacturerText(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj57, obj, null);
                }
            }
            /// <summary>
            /// This takes a ready Visibility value, so the view model decides between Visible and
            /// Collapsed; no conversion happens here.
            /// </summary>
            private void Update_HasSessionTime(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj58, obj);
                }
            }
            private void Update_ResetCumulativeTooltip(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(this.obj59, obj, null);
                }
            }
            private void Update_CumulativeTimeLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj60, obj, null);
                }
            }
            private void Update_CumulativeTimeText(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj61, obj, null);
                }
            }
            private void Update_SessionTimeLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj62, obj, null);
                }
            }
            private void Update_ViewModel_GameTimerDisplay(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj63, obj, null);
                }
            }
            private void Update_SystemTimeText(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj64, obj, null);
                }
            }
            private void Update_HighlightHeaderIcon(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_FontIcon_Glyph(this.obj65, obj, null);
                }
            }
            /// <summary>
            /// The brush is passed by reference to the icon's Foreground. A null brush goes through
            /// as null, with the default passed as the last argument.
            /// </summary>
            private void Update_HighlightHeaderColor(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_IconElement_Foreground(this.obj65, obj, null);
                }
            }
            private void Update_HighlightSectionHeader(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj66, obj, null);
                }
            }
            private void Update_BetaLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj67, obj, null);
                }
            }
            private void Update_HighlightSubSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj68, obj);
                }
            }
            private void Update_CooldownLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj69, obj, null);
                }
            }
            private void Update_ExtendCaptureLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj70, obj, null);
                }
            }
            private void Update_HourlyLimitLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_Header(this.obj71, obj, null);
                }
            }
            /// <summary>
            /// One bool drives two controls. It sets the toggle's IsOn on obj71 and, converted to a
            /// Visibility, shows or hides obj72.
            /// </summary>
            private void Update_ViewModel_IsHlHourlyLimitEnabled(bool obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    // True maps to Visible and false to Collapsed, never Hidden. When the limit is
                    // off, obj72 takes no layout space.
                    Update_ViewModel_IsHlHourlyLimitEnabled_Cast_IsHlHourlyLimitEnabled_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj71, obj);
                }
            }
            /// <summary>
            /// This receives the already converted Visibility. Callers must convert the bool first,
            /// because this method does not.
            /// </summary>
            private void Update_ViewModel_IsHlHourlyLimitEnabled_Cast_IsHlHourlyLimitEnabled_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj72, obj);
                }
            }
            /// <summary>
            /// The same header goes to two combo boxes, obj73 and obj246, so the two replay-length
            /// pickers always share one title.
            /// </summary>
            private void Update_ReplayDurationHeader(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj73, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ComboBox_Header(this.obj246, obj, null);
                }
            }
            /// <summary>
            /// Both replay-length pickers receive the same index. Their item lists must stay the
            /// same length and order, or one picker will show a different duration for the same
            /// index.
            /// </summary>
            private void Update_ViewModel_ReplayDurationIndex(int obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj73, obj);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj246, obj);
                }
            }
            private void Update_PresetSectionLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj74, obj, null);
                }
            }
            /// <summary>
            /// The list is handed to the ItemsRepeater as is. Items added to this List later raise
            /// no change notice, so the repeater only picks them up when a new list is bound.
            /// </summary>
            private void Update_PresetList(global::System.Collections.Generic.List<string> obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsRepeater_ItemsSource(this.obj75, obj, null);
                }
            }
            /// <summary>
            /// obj76 gets its Visibility here and its Text from Update_NoPresetText. The two
            /// updates are independent, so the view model must keep both the visibility and the
            /// text in step.
            /// </summary>
            private void Update_HasNoPresets(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj76, obj);
                }
            }
            private void Update_NoPresetText(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj76, obj, null);
                }
            }
            private void Update_AvCombinedDesc(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj77, obj, null);
                }
            }
            private void Update_AvCombinedTitle(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj78, obj, null);
                }
            }
            private void Update_PresetNamePlaceholder(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_PlaceholderText(this.obj82, obj, null);
                }
            }
            private void Update_SavePresetLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj83, obj, null);
                }
            }
            private void Update_CustomKeywordsLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj86, obj, null);
                }
            }
            private void Update_ViewDetailLabel(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj87, obj, null);
                }
            }
            /// <summary>
            /// The count is turned into text with int.ToString(), so 12 shows as "12". This uses
            /// the current culture's number format.
            /// </summary>
            private void Update_ViewModel_HighlightCount(int obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Documents_Run_Text(this.obj88, obj.ToString(), null);
                }
            }
            /// <summary>
            /// Each duration label feeds two controls, obj89 and obj249, one in each of the paired
            /// replay-length lists. The 30- and 60-second labels below follow the same pairing.
            /// </summary>
            private void Update_Seconds15(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj89, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj249, obj, null);
                }
            }
            private void Update_Seconds30(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj90, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj250, obj, null);
                }
            }
            private void Update_Seconds60(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj91, obj, null);
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj251, obj, null);
                }
            }
            private void Update_HourlyUsedText(string obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj92, obj, null);
                }
            }
            /// <summary>
            /// Each hourly-limit chip takes a background and a foreground brush from separate
            /// properties. The view model must update both to switch a chip's highlighted look in
            /// one pass.
            /// </summary>
            private void Update_HourlyLimitChipBackground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj93, obj, null);
                }
            }
            private void Update_HourlyLimitChipForeground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj93, obj, null);
                }
            }
            private void Update_HourlyLimitChipBackground10(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj94, obj, null);
                }
            }
            private void Update_HourlyLimitChipForeground10(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj94, obj, null);
                }
            }
            private void Update_HourlyLimitChipBackground20(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj95, obj, null);
                }
            }
            private void Update_HourlyLimitChipForeground20(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj95, obj, null);
                }
            }
            private void Update_HourlyLimitChipBackground30(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj96, obj, null);
                }
            }
            private void Update_HourlyLimitChipForeground30(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj96, obj, null);
                }
            }
            /// <summary>
            /// The 50 chip has its background set here. No foreground update for obj97 appears in
            /// this class.
            /// </summary>
            private void Update_HourlyLimitChipBackground50(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj97, obj, null);
                }
            }
        }
    }
}
