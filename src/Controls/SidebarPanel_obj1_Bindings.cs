/*
 * Pushes values from a MainViewModel into the controls of a SidebarPanel. Update_ViewModel first
 * hands the view model to bindingsTracking. When the view model is not null, it then reads each
 * bound property and passes it, with the same phase value, to that property's own
 * Update_ViewModel_ method. Every update step here is gated on bits of phase. Value properties
 * react to bit 0, bit 30 (1073741824) or bit 31 (-2147483648), while commands and the AudioDevices
 * collection react only to bits 0 and 31. The hourly-limit methods write a string or a brush
 * straight onto an element through the shared XamlBindingSetters helpers.
 */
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
            /// Refreshes each binding that reads from the view model. obj is the current
            /// MainViewModel and phase is a bit set chosen by the caller, forwarded unchanged to
            /// every child update.
            /// </summary>
            private void Update_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj, int phase)
            {
                // Runs before the null check, so the tracking helper is handed the new view model
                // even when it is null.
                this.bindingsTracking.UpdateChildListeners_ViewModel(obj);
                // With a null view model, all the property reads below are skipped, and the
                // controls keep whatever values they last received.
                if (obj is not null)
                {
                    // The mask covers bits 0, 30 and 31. For example, phase 1073741824 ANDed with
                    // it gives 1073741824, which is non-zero, so OrganizeMediaByDate is pushed.
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_OrganizeMediaByDate(obj.OrganizeMediaByDate, phase);
                    }
                    // Commands use the narrower mask of bits 0 and 31 only. With phase 1073741824
                    // the AND gives 0, so the command binding is left untouched while the value
                    // bindings around it still update.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_PickRootDirectoryCommand(obj.PickRootDirectoryCommand, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_SelectedLanguageIndex(obj.SelectedLanguageIndex, phase);
                        Update_ViewModel_IsAutomaticUpdateCheckEnabled(obj.IsAutomaticUpdateCheckEnabled, phase);
                    }
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_ShowAboutCommand(obj.ShowAboutCommand, phase);
                    }
                    // The largest value block shares the three-bit mask, so one non-zero test
                    // decides whether all ten highlight-related properties are read and forwarded
                    // together.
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
                    // AudioDevices follows the command mask, so a phase with only bit 30 set
                    // refreshes SelectedAudioDevice below but not the device list itself.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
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
                        Update_ViewModel_BeautyPresetOptions(obj.BeautyPresetOptions, phase);
                        Update_ViewModel_SelectedBeautyPresetId(obj.SelectedBeautyPresetId, phase);
                        Update_ViewModel_BeautyStrength(obj.BeautyStrength, phase);
                        Update_ViewModel_BeautyLift(obj.BeautyLift, phase);
                        Update_ViewModel_BeautyWarmth(obj.BeautyWarmth, phase);
                        Update_ViewModel_BeautyContrast(obj.BeautyContrast, phase);
                        Update_ViewModel_BeautyRosiness(obj.BeautyRosiness, phase);
                        Update_ViewModel_BeautyAccessBadge(obj.BeautyAccessBadge, phase);
                        Update_ViewModel_RecordingResolutionIndex(obj.RecordingResolutionIndex, phase);
                        Update_ViewModel_Settings(obj.Settings, phase);
                        Update_ViewModel_BitrateDisplay(obj.BitrateDisplay, phase);
                    }
                    // SaveReplayCommand sits between two value blocks yet keeps the two-bit mask.
                    // Moving it into a neighbouring block would make it react to bit 30 as well.
                    if ((phase & (1 | -2147483648)) != 0)
                    {
                        Update_ViewModel_SaveReplayCommand(obj.SaveReplayCommand, phase);
                    }
                    if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                    {
                        Update_ViewModel_IsInstantReplayEnabled(obj.IsInstantReplayEnabled, phase);
                        Update_ViewModel_ReplayAccessBadge(obj.ReplayAccessBadge, phase);
                        Update_ViewModel_AvailableFormats(obj.AvailableFormats, phase);
                        Update_ViewModel_SelectedFormat(obj.SelectedFormat, phase);
                        Update_ViewModel_AvailableFpsOptions(obj.AvailableFpsOptions, phase);
                        Update_ViewModel_SelectedFpsOption(obj.SelectedFpsOption, phase);
                        Update_ViewModel_PreviewScaleMode(obj.PreviewScaleMode, phase);
                        Update_ViewModel_FrameContentWarningText(obj.FrameContentWarningText, phase);
                        Update_ViewModel_IsFrameContentWarningVisible(obj.IsFrameContentWarningVisible, phase);
                    }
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
            /// Writes the hourly usage string into the Text of the TextBlock held in obj92. The
            /// string goes to the setter as received, including null.
            /// </summary>
            private void Update_HourlyUsedText(string obj, int phase)
            {
                // Uses the same three-bit mask as the view model values, so a phase with only bit
                // 30 set still refreshes this text.
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj92, obj, null);
                }
            }
            /// <summary>
            /// The hourly-limit chips come in pairs keyed by the suffix 5, 10, 20, 30 and 50. Each
            /// element receives a brush through the Control setters rather than the TextBlock one.
            /// </summary>
            private void Update_HourlyLimitChipBackground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    // Sends the brush to Control.Background, so obj93 must be a Control. The brush
                    // object itself is handed over, not a copy of its colour.
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj93, obj, null);
                }
            }
            /// <summary>
            /// Pairs with the Background update above on the same element, obj93. Each update is
            /// gated on its own, so both change only when the caller's phase reaches both.
            /// </summary>
            private void Update_HourlyLimitChipForeground5(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj93, obj, null);
                }
            }
            /// <summary>
            /// Same pattern moved to obj94: the suffix-10 background brush goes to
            /// Control.Background.
            /// </summary>
            private void Update_HourlyLimitChipBackground10(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj94, obj, null);
                }
            }
            /// <summary>
            /// The suffix-10 foreground brush goes to Control.Foreground on obj94, under the same
            /// mask as its background.
            /// </summary>
            private void Update_HourlyLimitChipForeground10(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj94, obj, null);
                }
            }
            /// <summary>
            /// The suffix-20 chip is obj95, which receives its background brush here.
            /// </summary>
            private void Update_HourlyLimitChipBackground20(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj95, obj, null);
                }
            }
            /// <summary>
            /// Foreground for obj95, completing the suffix-20 pair.
            /// </summary>
            private void Update_HourlyLimitChipForeground20(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj95, obj, null);
                }
            }
            /// <summary>
            /// The suffix-30 chip is obj96; its background brush is set here under the three-bit
            /// mask.
            /// </summary>
            private void Update_HourlyLimitChipBackground30(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Background(this.obj96, obj, null);
                }
            }
            /// <summary>
            /// Foreground for obj96, completing the suffix-30 pair.
            /// </summary>
            private void Update_HourlyLimitChipForeground30(global::Microsoft.UI.Xaml.Media.SolidColorBrush obj, int phase)
            {
                if ((phase & (1 | -2147483648 | 1073741824)) != 0)
                {
                    global::SelvoNor.Controls.SidebarPanel.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_Foreground(this.obj96, obj, null);
                }
            }
            /// <summary>
            /// The suffix-50 background brush goes to obj97 under the same three-bit mask as the
            /// other chip updates.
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
