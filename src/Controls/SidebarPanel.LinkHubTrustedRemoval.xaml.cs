/*
 * Carries out the disconnect and remove actions for rows of the link hub list, choosing one path
 * per row by target kind: a director target, then an ADB target, then the retained single session
 * held by the phone source service. Each path calls into the studio window or the phone service
 * and reports exactly one localized toast per outcome. Removing a single-session row runs three
 * dependent steps, deleting the phone-side directory entry, stopping the retained session and then
 * dropping the local signal source, and it stops at the first failure.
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

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {
        private const string HudDensitySettingKey = "PreferredHudDensity";
        private const int AppearanceModeLight = 1;
        internal const int AppearanceModeDark = 2;

        /// <summary>
        /// True only for a non-ADB single-session row whose positive generation equals the retained
        /// session's generation, and only while the policy accepts the service's running state and
        /// transport; for example, row generation 3 against retained generation 3 matches, while
        /// generation 0 never does.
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
            // Director targets are handled first and return early, so the ADB and session checks
            // below never apply to them.
            if (row.DirectorTarget is { } directorTarget)
            {
                var removedNames = await StudioWindow.DisconnectLinkDirectorySourceAsync(
                    viewModel,
                    directorTarget);
                // A null result is treated as the source having changed before the disconnect took
                // effect.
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
                // A false result from the ADB stop is reported as a changed source, not as a
                // failure.
                var stopped = await phoneService.StopExpectedAdbAsync(adbTarget);
                viewModel.ShowToast(L10n.L(stopped
                    ? "windows/link_hub/disconnected"
                    : "windows/link_hub/source_changed"));
                return;
            }
            // A stale row or an already stopped service gets only a toast; the service is stopped
            // solely when the row still matches the live session.
            if (!IsCurrentSingleLinkHubSession(viewModel, row) || !phoneService.IsRunning)
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
            else
            {
                await phoneService.StopAsync();
                viewModel.ShowToast(L10n.L("windows/link_hub/disconnected"));
            }
        }

        private async Task RemoveLinkHubRowAsync(MainViewModel viewModel, XamlRoot ownerRoot, PririliaLinkHubRow row)
        {
            // The ADB branch returns, so every later step sees rows without an ADB target.
            if (row.AdbTarget is { } adbTarget)
            {
                if (!await StudioWindow.DeactivateConfirmedAdbDirectoryEntryAsync(
                        viewModel,
                        adbTarget))
                    viewModel.ShowToast(L10n.L("windows/link_hub/delete_timeout"));
                else viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            if (row.DirectorTarget is { } directorTarget)
            {
                var removed = await StudioWindow.RemoveLinkDirectorySourceAsync(
                    viewModel,
                    directorTarget);
                if (removed is null)
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                else
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/forgotten"));
                }
                return;
            }
            var phoneService = viewModel.CaptureService.PhoneSourceService;
            // A row that no longer matches the current retained session cannot be forgotten,
            // because the steps below act on whatever session is retained now.
            if ((row.AdbTarget is not null &&
                 !phoneService.IsCurrentAdbHubTarget(
                     row.AdbTarget)) ||
                !IsCurrentSingleLinkHubSession(viewModel, row))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            var retainedPririliaLinkSession = phoneService.RetainedPririliaLinkSession;
            string? directorySessionId = retainedPririliaLinkSession?.AttachmentSessionId;
            // The phone-side delete needs the attachment session id, so a blank id ends the
            // removal before anything changes.
            if (string.IsNullOrWhiteSpace(directorySessionId))
            {
                viewModel.ShowToast(L10n.L(
                    "windows/link_hub/delete_identity_unavailable"));
                return;
            }
            // The phone entry is deleted before the session is stopped; a failure here leaves the
            // session running and the local source intact.
            if (await phoneService.DeleteTrustedDirectoryEntryAsync(
                    retainedPririliaLinkSession!) is not AndroidPhoneCommandResult.Succeeded)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/delete_request_failed"));
                return;
            }
            if (await phoneService.StopRetainedPririliaLinkSessionAcceptedAsync(
                    retainedPririliaLinkSession!) !=
                AndroidPhoneRetainedStopResult.Accepted)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/delete_stop_failed"));
                return;
            }
            // This check runs after the phone-side delete and stop, so a blank id here leaves
            // those steps done but the local source kept.
            if (string.IsNullOrWhiteSpace(row.Entry.SignalSourceId))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/delete_identity_unavailable"));
                return;
            }
            try
            {
                // The store removal runs on a worker thread, keeping the file work off the UI
                // thread.
                await Task.Run(() => new PririliaLinkDirectorySignalSourceStore()
                    .Remove(row.Entry.SignalSourceId));
                viewModel.ShowToast(L10n.L("windows/link_hub/forgotten"));
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged, not its message.
                Logger.Warning(
                    "PririliaLink",
                    ex.GetType().Name,
                    "OPCTRL-119 confirmed single source enforcement failed; Windows removal remains secure");
                viewModel.ShowToast(L10n.L(
                    "windows/link_hub/delete_enforcement_failed"));
            }
        }

        /// <summary>
        /// As an async void handler, any exception from showing the phone source goes unobserved by
        /// the caller.
        /// </summary>
        private async void OnAndroidPhoneSourceClick(object sender, RoutedEventArgs e) => await ShowAndroidPhoneSourceAsync();

        /// <summary>
        /// Each getter re-reads the localized string on every access.
        /// </summary>
        public string HudDensityLabel => L10n.L("settings/hud_density");
        public string HudDensityCompactLabel => L10n.L("settings/hud_density_compact");
        public string HudDensityComfortableLabel => L10n.L("settings/hud_density_comfortable");
    }
}
