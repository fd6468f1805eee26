/*
 * Backs the sidebar's display settings and action buttons: it supplies localized labels and the
 * time-format, reduce-motion and language-availability values for binding, and handles the panel's
 * click events. Time format moves between combo index and a "12h"/"24h"/"system" string in both
 * directions, and UserDataTimeFormatPreference adjusts the value through _languageState on the way
 * in and out. Folder buttons pass a path to explorer.exe through ExternalLaunchOutcome and show a
 * toast when the path is blank or the launch fails. Handlers that change preset or timer state
 * call Bindings.Update afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{

    public string TimeFormatLabel => L10n.L("settings/time_format");

    public string TimeFormat12Label => L10n.L("settings/time_format_12h");

    public string TimeFormat24Label => L10n.L("settings/time_format_24h");

    /// <summary>Ordered 12h/24h/system.</summary>
    public int SelectedTimeFormatIndex => UserDataTimeFormatPreference.Displayed(_languageState,
                                              AppSettings.Instance.Get<string>(
                                                  "PreferredTimeFormat", "24h")) switch
    {
        "12h" => 0,
        "24h" => 1,
        _ => 2,
    };

    private void OnTimeFormatSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Changes raised while _isUpdatingBindings is set are ignored, so a programmatic refresh
        // of SelectedIndex does not write a preference back. An index outside 0 to 2, such as -1
        // when the selection is cleared, is also dropped.
        if (_isUpdatingBindings || sender is not ComboBox combo || combo.SelectedIndex is < 0 or > 2)
        {
            return;
        }

        // The returned task is discarded, so the save is neither awaited nor observed here. Index
        // 2, for example, becomes "system" and goes through Intent before reaching the view model.
        _ = ViewModel?.ChooseUserDataTimeFormatAsync(
            UserDataTimeFormatPreference.Intent(_languageState, TimeFormatForIndex(combo.SelectedIndex)));
    }

    /// <summary>
    /// Inverse of SelectedTimeFormatIndex: any index other than 0 or 1 maps to "system".
    /// </summary>
    internal static string TimeFormatForIndex(int index) => index switch
    {
        0 => "12h",
        1 => "24h",
        _ => "system",
    };

    public string ReduceMotionLabel => L10n.L("settings/reduce_motion");

    /// <summary>
    /// Stored PreferredReduceMotion, defaulting to false, as adjusted by _languageState.
    /// </summary>
    public bool DisplayedReduceMotion => UserDataReduceMotionPreference.Displayed(
        _languageState, AppSettings.Instance.Get<bool>("PreferredReduceMotion", false));

    /// <summary>
    /// Always true when the language state is not account-scoped; otherwise it needs both a context
    /// and a completed initial pull.
    /// </summary>
    public bool CanChooseLanguage =>
        !_languageState.AccountScoped ||
        (_languageState.Context is not null && _languageState.InitialPullComplete);

    /// <summary>"Follow system language" row of the language ComboBox.
    /// Changes route only to MainViewModel.ChooseUserDataLanguageAsync.</summary>
    public string FollowSystemLanguageLabel => L10n.L("language/follow_system");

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

    private async void OpenDirectory(string? path)
    {
        // A blank or whitespace path shows the same toast as a failed launch and starts no
        // process.
        if (string.IsNullOrWhiteSpace(path))
        {
            ViewModel?.ShowToast(L10n.L("toast/cannot_open_dir"));
            return;
        }

        // Explorer is a shell hand-off: the shared runner reports the outcome;
        // presentation keeps the toast/log copy here.
        var outcome = await ExternalLaunchOutcome.RunAsync(() =>
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"\"{path}\"",
                UseShellExecute = true
            });
            // The result of Start is not checked, so a launch counts as successful once Start
            // returns.
            return Task.FromResult(true);
        });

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
        var name = PresetNameInput.Text?.Trim();
        // A name that is empty after trimming saves nothing.
        if (string.IsNullOrEmpty(name) || ViewModel is null) return;

        // At most five presets can be saved; at five, the save is refused and the typed name is
        // kept.
        if (ViewModel.HighlightDetection.SavedPresets.Count >= 5)
        {
            ViewModel.ShowToast(L10n.L("toast/preset_limit"));
            return;
        }

        ViewModel.HighlightDetection.SavePreset(name);
        PresetNameInput.Text = "";
        ViewModel.ShowToast(L10n.L("toast/preset_saved", name));
        // Re-evaluates the compiled bindings after the preset list has changed.
        Bindings.Update();
    }

    private async void OnShowUserKeywords(object sender, RoutedEventArgs e)
    {
        if (ViewModel is null) return;
        // The dialog takes this control's XamlRoot so it appears in the same window.
        var dialog = new Views.UserKeywordDialog(ViewModel.HighlightDetection.OcrService)
        { XamlRoot = XamlRoot };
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
        ViewModel?.ShowToast(L10n.L("toast/cumulative_time_cleared"));
        // Refreshes the bindings so the cleared cumulative time is shown.
        Bindings.Update();
    }

    private async void OnPrivacyLinkClicked(object sender, RoutedEventArgs e)
    {
        if (ViewModel is null) return;
        // Passes the button's NavigateUri, or null when the sender is not a HyperlinkButton.
        await LegalLinkLocalizer.HandleClickedAsync(
            sender is HyperlinkButton b ? b.NavigateUri : null);
    }

    private async void OnTermsLinkClicked(object sender, RoutedEventArgs e)
    {
        if (ViewModel is null) return;
        await LegalLinkLocalizer.HandleClickedAsync(
            sender is HyperlinkButton b ? b.NavigateUri : null);
    }
}
