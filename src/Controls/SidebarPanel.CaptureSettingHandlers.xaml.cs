/*
 * Event handlers for the sidebar's capture settings: the look comparison dialog, contrast and
 * saturation sliders, highlight detection tuning, encoder and recording combo boxes, the 4K
 * confirmation and the device section. Most handlers read the control's value, write it to the
 * view model or run a view model command, and then refresh the compiled bindings. The shared
 * _isUpdatingBindings flag is checked by the slider policy and by most combo box handlers. This
 * keeps changes made while bindings are refreshing from being sent back to the view model.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Looks up the built-in look by id and returns without touching the dialog if no look
        /// matches. Each dialog element is filled only if it is non-null. The display name key has
        /// its dots turned into slashes to form the L10n key, so "a.b" becomes "a/b".
        /// </summary>
        private void UpdateLutDialogComparison(string id)
        {
            var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(candidate => candidate.Id == id);
            if (look is null) return;
            if (_lutDialogOriginalImage is not null) _lutDialogOriginalImage.Source = LutCardItem.ReferenceImageFor(_lutDialogSceneId);
            if (_lutDialogFilteredImage is not null) _lutDialogFilteredImage.Source = LutCardItem.PreviewImageForScene(look.PreviewFileName, _lutDialogSceneId);
            if (_lutDialogName is not null) _lutDialogName.Text = L10n.L(look.DisplayNameKey.Replace('.', '/'));
        }

        /// <summary>
        /// The result of the membership check is ignored here; the call is made only for what it
        /// does inside the view model.
        /// </summary>
        private void OnUpgradeAdjustmentClick(object sender, RoutedEventArgs args)
        {
            ViewModel?.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked");
        }

        /// <summary>
        /// Guards run in order: no active filter, then the interaction policy (given the binding
        /// flag, the current contrast and the new value), then the membership check. Only after all
        /// three pass is the active filter replaced with a new "custom" preset that keeps
        /// brightness and saturation. The new filter is then pushed to the capture service before
        /// the bindings are refreshed.
        /// </summary>
        private void OnContrastChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel?.ActiveFilter is null) return;
            if (!ImageAdjustmentInteractionPolicy.ShouldApply(_isUpdatingBindings, ViewModel.ActiveFilter.Contrast, e.NewValue)) return;
            if (!ViewModel.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked")) return;
            ViewModel.ActiveFilter = new FilterPreset
            {
                Name = "custom",
                Brightness = ViewModel.ActiveFilter.Brightness,
                Contrast = e.NewValue,
                Saturation = ViewModel.ActiveFilter.Saturation,
            };
            ViewModel.ApplyFilterToCaptureService();
            SafeUpdateBindings();
        }

        /// <summary>
        /// Same flow as OnContrastChanged, but only saturation takes the new value; brightness and
        /// contrast are copied from the current filter.
        /// </summary>
        private void OnSaturationChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel?.ActiveFilter is null) return;
            if (!ImageAdjustmentInteractionPolicy.ShouldApply(_isUpdatingBindings, ViewModel.ActiveFilter.Saturation, e.NewValue)) return;
            if (!ViewModel.RequireMembershipFeature(WindowsMembershipFeature.Adjustment, "pro/adjustment_locked")) return;
            ViewModel.ActiveFilter = new FilterPreset
            {
                Name = "custom",
                Brightness = ViewModel.ActiveFilter.Brightness,
                Contrast = ViewModel.ActiveFilter.Contrast,
                Saturation = e.NewValue,
            };
            ViewModel.ApplyFilterToCaptureService();
            SafeUpdateBindings();
        }

        private void OnResetFilter(object sender, RoutedEventArgs e)
        {
            // Selects filter index 0 through the command; unlike the slider handlers, this
            // refreshes with Bindings.Update rather than SafeUpdateBindings.
            ViewModel?.SelectFilterCommand.Execute(0);
            Bindings.Update();
        }

        private void OnAudioSensitivityChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel is null) return;
            // The slider reports a double; it is narrowed to float for the detection settings, and
            // NotifySensitivityChanged runs only after the value is stored.
            ViewModel.HighlightDetection.AudioSensitivity = (float)e.NewValue;
            ViewModel.NotifySensitivityChanged();
            Bindings.Update();
        }

        private void OnVisualSensitivityChanged(object sender, Microsoft.UI.Xaml.Controls.Primitives.RangeBaseValueChangedEventArgs e)
        {
            if (ViewModel is null) return;
            ViewModel.HighlightDetection.VisualSensitivity = (float)e.NewValue;
            ViewModel.NotifySensitivityChanged();
            Bindings.Update();
        }

        private void OnCooldownButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the value as text, so Tag "30" sets 30 seconds. A Tag that
            // is missing, not a string or not an integer makes the click do nothing.
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out var val) && ViewModel is not null)
            {
                ViewModel.HlCooldownSeconds = val;
                Bindings.Update();
            }
        }

        private void OnHourlyLimitButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out var val) && ViewModel is not null)
            {
                ViewModel.HlHourlyLimitCount = val;
                Bindings.Update();
            }
        }

        private void OnExtendButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string tagStr && int.TryParse(tagStr, out var val) && ViewModel is not null)
            {
                ViewModel.HlExtendSeconds = val;
                Bindings.Update();
            }
        }

        private void OnCodecChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Skipped during a binding refresh so that a selection set by the refresh is not run
            // again as a command. SelectedIndex -1 (no selection) is also ignored, and the raw
            // index is passed on.
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateCodecCommand.Execute(c.SelectedIndex);
        }

        private void OnBitrateChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateBitrateCommand.Execute(c.SelectedIndex);
        }

        private void OnRecordingResolutionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateRecordingResolutionCommand.Execute(c.SelectedIndex);
        }

        private void OnContainerChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateContainerCommand.Execute(c.SelectedIndex);
        }

        private void OnRateControlChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateRateControlCommand.Execute(c.SelectedIndex);
        }

        private void OnMaxFpsChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            // Unlike the index-based handlers, this one maps the index to a frame rate value
            // before running the command.
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateMaxRecordingFpsCommand.Execute(MaxFpsForIndex(c.SelectedIndex));
        }

        /// <summary>
        /// Index 1 gives 60.0 and index 2 gives 30.0. Index 0, -1 and any other index give 0.0.
        /// </summary>
        internal static double MaxFpsForIndex(int index) => index switch
        {
            1 => 60.0,
            2 => 30.0,
            _ => 0.0
        };

        private void OnAudioBitrateChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateAudioBitrateCommand.Execute(AudioBitrateForIndex(c.SelectedIndex));
        }

        /// <summary>
        /// Index 0 gives 128, 2 gives 256 and 3 gives 320. Index 1 and any unlisted index fall back
        /// to 192.
        /// </summary>
        internal static int AudioBitrateForIndex(int index) => index switch { 0 => 128, 2 => 256, 3 => 320, _ => 192 };

        /// <summary>
        /// Has no _isUpdatingBindings check, so it also runs the command for selection changes made
        /// while bindings refresh.
        /// </summary>
        private void OnReplayDurationChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (sender is ComboBox c && c.SelectedIndex >= 0)
                ViewModel?.UpdateReplayDurationCommand.Execute(c.SelectedIndex);
        }

        private async Task ShowProDialogAfterDelay()
        {
            // Waits 150 ms before the Pro check runs.
            await Task.Delay(150);
            ViewModel?.RequirePro("pro/mode_locked");
        }

        private async Task ConfirmFourKSwitchAsync(int tier)
        {
            // The view model and device are captured before the dialog is awaited, so the later
            // staleness check compares against the selection at the time of the request. The
            // method returns at once if either is null or progressive 4K is off.
            var vm = ViewModel;
            var device = vm?.SelectedVideoDevice;
            if (vm is null || device is null || !MainViewModel.IsProgressive4kEnabled) return;
            // A tier of 60 or more uses the 60 texts; any lower tier uses the 30 texts. For
            // example, tier 30 shows confirm_30_title.
            var result = await DialogHelper.ShowAsync(new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = L10n.L(tier >= 60 ? "res4k/confirm_60_title" : "res4k/confirm_30_title"),
                Content = new TextBlock
                {
                    Text = L10n.L(tier >= 60 ? "res4k/confirm_60_message" : "res4k/confirm_30_message"),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 520
                },
                PrimaryButtonText = L10n.L("res4k/confirm_start"),
                CloseButtonText = L10n.L("common/cancel"),
                DefaultButton = ContentDialogButton.Primary
            });
            // Cancel, or any other close of the dialog, leaves everything unchanged.
            if (result != ContentDialogResult.Primary) return;

            // The dialog stays modal, but split-pane/device refresh paths do not
            // route through this control's disabled state.  Execute only the exact
            // selection observed when the user pressed the switch command.
            if (!vm.IsSameSelectedVideoDevice(device))
            {
                // Logs both device names, using "(none)" when no device is selected now, then
                // refreshes bindings so the UI shows the real current state.
                Logger.Log("Sidebar",
                    $"4K confirmation became stale; original='{device.Name}' " +
                    $"current='{vm.SelectedVideoDevice?.Name ?? "(none)"}'");
                SafeUpdateBindings();
                return;
            }

            // Switches the captured device, which the check above has confirmed is still the
            // selected one.
            await vm.SwitchToFourKTierAsync(device, tier);
            SafeUpdateBindings();
        }

        public void OpenDeviceSystem()
        {
            // When a reveal delegate is set, it takes over entirely and the local expander is left
            // as it is.
            if (RevealSoftwareSection is not null)
            {
                RevealSoftwareSection.Invoke();
                return;
            }
            DeviceSystemExpander.IsExpanded = true;
        }
    }
}
