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
            // The _isUpdatingBindings guard keeps selection changes raised while bindings refresh
            // from being sent back as user choices. Only indexes 0 and 1 are valid, and they map
            // in order to "compact" and "comfortable".
            if (_isUpdatingBindings || sender is not ComboBox combo || combo.SelectedIndex is < 0 or > 1)
            {
                return;
            }
            var density = combo.SelectedIndex == 0
                ? "compact"
                : "comfortable";
            var intent = UserDataHudDensityPreference.Intent(_languageState, density);
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                // The returned task is discarded, so this handler neither waits for the view model
                // nor sees its errors.
                _ = viewModel.ChooseUserDataHudDensityAsync(intent);
            }
        }

        public string TimeFormatLabel => L10n.L("settings/time_format");
        public string TimeFormat12Label => L10n.L("settings/time_format_12h");
        public string TimeFormat24Label => L10n.L("settings/time_format_24h");

        /// <summary>
        /// Any displayed value other than "12h" or "24h" selects index 2, which
        /// OnTimeFormatSelectionChanged writes back as "system". A missing setting falls back to
        /// "24h".
        /// </summary>
        public int SelectedTimeFormatIndex =>
            UserDataTimeFormatPreference.Displayed(_languageState,
                AppSettings.Instance.Get("PreferredTimeFormat", "24h")) switch
            {
                "12h" => 0,
                "24h" => 1,
                _ => 2,
            };

        private void OnTimeFormatSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings || sender is not ComboBox combo ||
                combo.SelectedIndex < 0 || combo.SelectedIndex > 2)
            {
                return;
            }
            var format = combo.SelectedIndex switch { 0 => "12h", 1 => "24h", _ => "system" };
            var intent = UserDataTimeFormatPreference.Intent(_languageState, format);
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                _ = viewModel.ChooseUserDataTimeFormatAsync(intent);
            }
        }

        public string ReduceMotionLabel => L10n.L("settings/reduce_motion");

        public bool DisplayedReduceMotion =>
            UserDataReduceMotionPreference.Displayed(_languageState, AppSettings.Instance.Get("PreferredReduceMotion", false));

        private void OnReduceMotionToggled(object sender, RoutedEventArgs e)
        {
            // Returning when IsOn already equals the displayed value stops a binding-driven toggle
            // from sending a redundant intent.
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

        /// <summary>
        /// Outside account scope the language is always selectable. Inside it, a context must exist
        /// and the initial pull must have finished.
        /// </summary>
        public bool CanChooseLanguage =>
            !_languageState.AccountScoped
            || (_languageState.Context != null && _languageState.InitialPullComplete);

        public string FollowSystemLanguageLabel => L10n.L("language/follow_system");

        private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings
                || sender is not ComboBox combo
                || combo.SelectedIndex < 0
                || combo.SelectedIndex >= UserDataLanguagePreference.Codes.Count)
            {
                return;
            }
            // SelectedIndex indexes Codes directly, so the combo items must stay in the same order
            // as UserDataLanguagePreference.Codes.
            var code = UserDataLanguagePreference.Codes[combo.SelectedIndex];
            var intent = UserDataLanguagePreference.Intent(_languageState, code);
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                _ = viewModel.ChooseUserDataLanguageAsync(intent);
            }
        }

        private void OnHubFirmwareClick(object sender, RoutedEventArgs e)
        {
            App.MainWindow?.ShowHubFirmware();
        }

        private void OnOpenReplayDir(object sender, RoutedEventArgs e)
        {
            OpenDirectory(ViewModel?.Settings.ReplayDirectory);
        }

        private void OnOpenGifDir(object sender, RoutedEventArgs e)
        {
            OpenDirectory(ViewModel?.Settings.GifDirectory);
        }

        private void OnOpenLogDir(object sender, RoutedEventArgs e)
        {
            // The log folder is the directory of the log file. If it has no directory part, the
            // path is null and the cannot-open toast is shown.
            OpenDirectory(System.IO.Path.GetDirectoryName(Logger.FilePath));
        }

        /// <summary>
        /// If the path is null or blank, the toast is shown and no shell call is made. On a launch
        /// failure, only the failure kind is logged.
        /// </summary>
        private async void OpenDirectory(string? path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                ViewModel?.ShowToast(L10n.L("toast/cannot_open_dir"));
                return;
            }

            var outcome = await ExternalLaunchOutcome.RunAsync(() => Win32.ShellOpenFolder(path));
            if (!outcome.Succeeded)
            {
                Logger.Log("Sidebar", $"Open folder failed: {outcome.FailureKind}");
                ViewModel?.ShowToast(L10n.L("toast/cannot_open_dir"));
            }
        }

        private void OnShowHighlightDetail(object sender, RoutedEventArgs e)
        {
            ViewModel?.ShowHighlightDetailCommand.Execute(null);
        }

        private void OnSavePresetClick(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are trimmed, and names that are empty or only whitespace are
            // ignored without a toast.
            var name = PresetNameInput.Text?.Trim();
            if (string.IsNullOrEmpty(name) || ViewModel == null) return;

            // The limit of five is checked before saving, so a sixth preset is never added.
            if (ViewModel.HighlightDetection.SavedPresets.Count >= 5)
            {
                ViewModel.ShowToast(L10n.L("toast/preset_limit"));
                return;
            }

            ViewModel.HighlightDetection.SavePreset(name);
            PresetNameInput.Text = "";
            ViewModel.ShowToast(L10n.L("toast/preset_saved", name));
            Bindings.Update();
        }

        private void OnLoadPresetClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string name && ViewModel != null)
            {
                // If several presets share a name, the first one is applied. If none matches,
                // nothing happens and no toast is shown.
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
                // The deleted toast is shown even if no preset had this name.
                ViewModel.HighlightDetection.DeletePreset(name);
                ViewModel.ShowToast(L10n.L("toast/preset_deleted", name));
                Bindings.Update();
            }
        }

        private async void OnShowUserKeywords(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null) return;
            var dialog = new UserKeywordDialog(ViewModel.HighlightDetection.OcrService)
            {
                XamlRoot = this.XamlRoot
            };
            await DialogHelper.ShowAsync(dialog);
        }

        private void OnShowTour(object sender, RoutedEventArgs e)
        {
            App.MainWindow?.RootPageAccess.ExecuteAppCommand(AppCommandId.ShowQuickStart);
        }

        private void OnShowTroubleshoot(object sender, RoutedEventArgs e)
        {
            ViewModel?.ShowTroubleshootCommand.Execute(null);
        }

        private void OnResetCumulativeTime(object sender, RoutedEventArgs e)
        {
            ViewModel?.GameTimer.Reset();
            // The toast needs a view model, but Bindings.Update runs either way.
            ViewModel?.ShowToast(L10n.L("toast/cumulative_time_cleared"));
            Bindings.Update();
        }

        private void OnReplayToggled(object sender, RoutedEventArgs e)
        {
            if (_isUpdatingBindings) return;

            // This skips the command when the switch already matches the view model, so a binding
            // refresh cannot flip instant replay a second time.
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

        private async void OnPrivacyLinkClicked(object sender, RoutedEventArgs e)
        {
            await ExternalLaunchOutcome.RunAsync(() =>
                Win32.ShellOpen("https://capture-studio.example/privacy.html"));
        }

        private async void OnTermsLinkClicked(object sender, RoutedEventArgs e)
        {
            await ExternalLaunchOutcome.RunAsync(() =>
                Win32.ShellOpen("https://capture-studio.example/terms.html"));
        }
    }
}
