/*
 * Disconnects one link hub row by what it points at: a director target goes through the studio
 * window, an ADB target through the phone service's expected-ADB stop, and any other row stops the
 * running single session. Each path ends in a toast saying either that the row was disconnected or
 * that its source had changed. The same part holds the HUD density setting key, appearance mode
 * values, an Android phone source click handler and localized HUD density labels.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI;
using Microsoft.UI.Input;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views;

// The members of SidebarPanel.LinkHubTrustedRemoval.xaml.cs but its RemoveLinkHubRowAsync (see ElreRio.csproj), as they stand there.
namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {
        private const string HudDensitySettingKey = "PreferredHudDensity";
        private const int AppearanceModeLight = 1;
        internal const int AppearanceModeDark = 2;

        /// <summary>
        /// A row matches only with no ADB target, a positive generation equal to the retained
        /// session's, and the policy allowing the retained primary for the service's running state
        /// and transport name. For example, row generation 3 against retained 3 matches; generation
        /// 0 never does.
        /// </summary>
        private static bool IsCurrentSingleLinkHubSession(
            MainViewModel viewModel, PririliaLinkHubRow row) =>
            row.AdbTarget is null && row.IsSingleSession &&
            PririliaLinkPrimaryHubPolicy.MayUseRetainedPrimary(
                viewModel.CaptureService.PhoneSourceService.IsRunning,
                viewModel.CaptureService.PhoneSourceService.CurrentStatus.Transport.ToString()) &&
            row.SingleSessionGeneration > 0 &&
            viewModel.CaptureService.PhoneSourceService.RetainedPririliaLinkSession?.Generation ==
                row.SingleSessionGeneration;

        private async Task DisconnectLinkHubRowAsync(MainViewModel viewModel, PririliaLinkHubRow row)
        {
            if (row.DirectorTarget is { } directorTarget)
            {
                var removedNames = await StudioWindow.DisconnectLinkDirectorySourceAsync(
                    viewModel,
                    directorTarget);
                // Null is reported as a changed source; any other result, even an empty list,
                // counts as disconnected.
                if (removedNames is null)
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                else
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/disconnected"));
                }
                return;
            }
            var phoneService = viewModel.CaptureService.PhoneSourceService;
            if (row.AdbTarget is { } adbTarget)
            {
                // The stop is keyed by target; false is shown as a changed source.
                var stopped = await phoneService.StopExpectedAdbAsync(adbTarget);
                viewModel.ShowToast(L10n.L(stopped
                    ? "windows/link_hub/disconnected"
                    : "windows/link_hub/source_changed"));
                return;
            }
            // Stops nothing unless the row still names the running retained session, so a newer
            // session that replaced it is left alone.
            if (!IsCurrentSingleLinkHubSession(viewModel, row) || !phoneService.IsRunning)
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
            else
            {
                await phoneService.StopAsync();
                viewModel.ShowToast(L10n.L("windows/link_hub/disconnected"));
            }
        }


        private async void OnAndroidPhoneSourceClick(object sender, RoutedEventArgs e) => await ShowAndroidPhoneSourceAsync();

        /// <summary>
        /// Each getter reads the localized string anew on every access.
        /// </summary>
        public string HudDensityLabel => L10n.L("settings/hud_density");
        public string HudDensityCompactLabel => L10n.L("settings/hud_density_compact");
        public string HudDensityComfortableLabel => L10n.L("settings/hud_density_comfortable");
    }
}
