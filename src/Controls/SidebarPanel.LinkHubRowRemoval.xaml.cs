/*
 * Removes a saved phone-link entry from the link hub after the user confirms it. The connection
 * tied to the row is detached first: either its director source or the running single phone
 * session. Next the saved pairing credentials for that device are forgotten, and last any source
 * the studio still holds is cleared. When the live source turns out to have changed, or the
 * credentials cannot be read or updated, the method shows a toast and stops.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Windows.Storage;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private async Task RemoveLinkHubRowAsync(PririliaLinkHubRow row, XamlRoot ownerRoot, MainViewModel viewModel)
    {
        var confirmation = new ContentDialog
        {
            XamlRoot = ownerRoot,
            Title = L10n.L("windows/link_hub/remove_confirm_title"),
            Content = new TextBlock
            {
                Text = L10n.L("windows/link_hub/remove_confirm_body", row.Entry.DisplayName),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = L10n.L("windows/link_hub/remove"),
            CloseButtonText = L10n.L("common/cancel"),
            DefaultButton = ContentDialogButton.Close,
        };
        AutomationProperties.SetAutomationId(confirmation, "PririliaLinkRemoveConfirmation");
        var confirmed = await DialogHelper.ShowAsync(confirmation, this);
        if (confirmed != ContentDialogResult.Primary) return;

        PririliaLinkDirectorTarget? previousDirectorTarget = row.DirectorTarget;
        if (previousDirectorTarget is { } director)
        {
            // The variable is set to what the disconnect returns, and null here means the director
            // source no longer matches the row.
            previousDirectorTarget = await StudioWindow.DisconnectLinkDirectorySourceAsync(viewModel, director);
            if (previousDirectorTarget is null)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
        }
        else if (row.IsSingleSession)
        {
            // The phone service is stopped only when it is still serving this row's session, so a
            // newer session is left running.
            if (!IsCurrentSingleLinkHubSession(viewModel, row))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            var service = viewModel.CaptureService.PhoneSourceService;
            if (service.IsRunning)
                await service.StopAsync();
        }

        var credentialStore = new AndroidPhonePairingCredentialStore(
            SelvoNor.CoreLogic.DistributionChannel.LocalDataRoot);
        // Loading runs off the UI thread; a null result while a protected record exists is treated
        // as unreadable data, not as an empty store.
        var credentials = await Task.Run(credentialStore.Load);
        if (credentials is null && credentialStore.ProtectedRecordExists)
        {
            viewModel.ShowToast(L10n.L("windows/link_hub/remove_failed"));
            return;
        }
        var sharedEndpointCount = credentials?.RecentEndpoints.Count(endpoint =>
            string.Equals(AndroidPhonePairingCredentialStore.DirectoryIdentity(endpoint), row.Entry.StableDeviceId, StringComparison.Ordinal)) ?? 0;
        if (sharedEndpointCount > 0)
        {
            // Forgetting is attempted only when exactly one saved endpoint maps to this device,
            // and two or more matches count as a failure.
            var savedRemoved = sharedEndpointCount == 1
                && await Task.Run(() => credentialStore.ForgetEndpoint(row.Entry.StableDeviceId, clearPrimaryCode: false));
            if (!savedRemoved)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/remove_failed"));
                return;
            }
        }

        // The result starts out true and each cleanup step can turn it false, so the final toast
        // reports a source change whenever any retained state had already moved on.
        var runningInvalidated = true;
        if (previousDirectorTarget is { } removedDirector)
            runningInvalidated = StudioWindow.RemoveRetainedLinkDirectorySource(
                viewModel, removedDirector);
        if (row.IsSingleSession)
            runningInvalidated &= viewModel.CaptureService.PhoneSourceService
                .ClearRetainedPririliaLinkSession(row.SingleSessionGeneration);
        viewModel.ShowToast(L10n.L(runningInvalidated
            ? "windows/link_hub/removed"
            : "windows/link_hub/source_changed"));
    }
}
