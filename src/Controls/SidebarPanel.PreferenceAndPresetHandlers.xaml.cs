/*
 * Event handlers for the sidebar's preference controls, preset buttons and replay and highlight
 * toggles. Every preference and toggle handler returns early while _isUpdatingBindings is set, so
 * a programmatic binding refresh does not trigger a change. The preference handlers wrap the new
 * value with _languageState into an intent and start the view model's async call without awaiting
 * it. The preset handlers find the preset by the button's Tag, then show a toast and refresh
 * bindings.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl
    {
        private void OnHudDensitySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only indexes 0 and 1 are accepted, so a cleared selection (-1) is ignored.
            if (_isUpdatingBindings || sender is not ComboBox combo || combo.SelectedIndex is < 0 or > 1)
            {
                return;
            }
            var intent = UserDataHudDensityPreference.Intent(_languageState, HudDensityForIndex(combo.SelectedIndex));
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                _ = viewModel.ChooseUserDataHudDensityAsync(intent);
            }
        }

        /// <summary>
        /// Index 0 gives "compact" and any other index gives "comfortable", so correct results
        /// depend on the caller passing only 0 or 1.
        /// </summary>
        internal static string HudDensityForIndex(int index) => index == 0 ? "compact" : "comfortable";

        private void OnReduceMotionToggled(object sender, RoutedEventArgs e)
        {
            // A toggle already matching DisplayedReduceMotion is an echo of the displayed state,
            // not a user change.
            if (_isUpdatingBindings || sender is not ToggleSwitch toggle || toggle.IsOn == DisplayedReduceMotion)
            {
                return;
            }
            var intent = UserDataReduceMotionPreference.Intent(_languageState, toggle.IsOn);
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                _ = viewModel.ChooseUserDataReduceMotionAsync(intent);
            }
        }

        private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings
                || sender is not ComboBox combo
                || combo.SelectedIndex < 0
                || combo.SelectedIndex >= UserDataLanguagePreference.Codes.Count)
            {
                return;
            }
            var code = UserDataLanguagePreference.Codes[combo.SelectedIndex];
            var intent = UserDataLanguagePreference.Intent(_languageState, code);
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                _ = viewModel.ChooseUserDataLanguageAsync(intent);
            }
        }

        private void OnOpenLogDir(object sender, RoutedEventArgs e)
        {
            OpenDirectory(System.IO.Path.GetDirectoryName(Logger.FilePath));
        }

        private void OnLoadPresetClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string name && ViewModel != null)
            {
                // When several presets share a name, the first one is loaded; when none matches,
                // nothing happens.
                var preset = System.Linq.Enumerable.FirstOrDefault(ViewModel.HighlightDetection.SavedPresets, p => p.Name == name);
                if (preset != null)
                {
                    ViewModel.HighlightDetection.LoadPreset(preset);
                    ViewModel.ShowToast(L10n.L("toast/preset_applied", name));
                    Bindings.Update();
                }
            }
        }

        private void OnDeletePresetClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string name && ViewModel != null)
            {
                // The toast appears even when no preset has this name.
                ViewModel.HighlightDetection.DeletePreset(name);
                ViewModel.ShowToast(L10n.L("toast/preset_deleted", name));
                Bindings.Update();
            }
        }

        private void OnReplayToggled(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingBindings) return;

            // If the switch already matches the view model, there is nothing to toggle. If
            // ViewModel is null, the command call does nothing but bindings are still refreshed.
            if (sender is ToggleSwitch toggle && ViewModel != null && toggle.IsOn == ViewModel.IsInstantReplayEnabled) return;
            ViewModel?.ToggleReplayCommand.Execute(null);
            SafeUpdateBindings();
        }

        private void OnHighlightToggled(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingBindings) return;

            if (sender is ToggleSwitch toggle && ViewModel != null && toggle.IsOn == ViewModel.IsHighlightDetectionEnabled) return;
            ViewModel?.ToggleHighlightCommand.Execute(null);
            SafeUpdateBindings();
        }
    }
}
