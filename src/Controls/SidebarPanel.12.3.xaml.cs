using System;
using System.Collections.Generic;
using Microsoft.Windows.ApplicationModel.Resources;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using Windows.UI.Core;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private async Task ConfirmRetainedPririliaLinkSourceRemovalAsync(Views.PririliaLinkHubRow row, XamlRoot ownerRoot, MainViewModel viewModel)
    {
        ContentDialog dialog = new()
        {
            XamlRoot = ownerRoot,
            Title = L10n.L("windows/link_hub/remove_confirm_title"),
            Content = new TextBlock { Text = L10n.L("windows/link_hub/remove_confirm_body", row.Entry.DisplayName), TextWrapping = TextWrapping.Wrap },
            PrimaryButtonText = L10n.L("windows/link_hub/remove"),
            CloseButtonText = L10n.L("common/cancel"),
            DefaultButton = ContentDialogButton.Close
        };
        AutomationProperties.SetAutomationId(dialog, "PririliaLinkRemoveConfirmation");
        if (await DialogHelper.ShowAsync(dialog, this) != ContentDialogResult.Primary)
        {
            return;
        }

        // Disconnecting, clearing saved routes and revoking the retained entry run in that order,
        // and each failure returns before the later steps.
        SelvoNor.Studio.PririliaLinkDirectorTarget? liveDirectorTarget = row.DirectorTarget;
        if (liveDirectorTarget.HasValue)
        {
            // A null result means the live source changed while disconnecting; nothing is cleared
            // and the user is told the source changed.
            liveDirectorTarget = await SelvoNor.Studio.StudioWindow.DisconnectLinkDirectorySourceAsync(viewModel, liveDirectorTarget.Value);
            if (!liveDirectorTarget.HasValue)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"), null);
                return;
            }
        }
        else if (row.IsSingleSession)
        {
            SelvoNor.Services.AndroidPhoneSourceService androidSource = viewModel.CaptureService.PhoneSourceService;
            // The session is checked again after the dialog closes, because the single session may
            // have been replaced while the confirmation was open.
            if (!IsCurrentSingleLinkHubSession(viewModel, row))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"), null);
                return;
            }

            if (androidSource.IsRunning)
            {
                await androidSource.StopAsync();
            }
        }

        AndroidPhonePairingCredentialStore credentialStore = new(SelvoNor.CoreLogic.DistributionChannel.LocalDataRoot);
        AndroidPhonePairingCredentials? credentials = await Task.Run(credentialStore.Load);
        // A null result while a protected record still exists means the saved credentials could
        // not be read, so removal stops instead of treating the store as empty.
        if (credentials is null && credentialStore.ProtectedRecordExists)
        {
            viewModel.ShowToast(L10n.L("windows/link_hub/remove_failed"), null);
            return;
        }

        // Only a single remembered route on this network is cleared; with more than one, the
        // removal fails rather than clearing routes other entries may still use.
        int connectedOnTheSameNetwork = credentials?.RecentEndpoints.Count(endpoint => endpoint.NetworkId == row.Entry.NetworkId) ?? 0;
        if (connectedOnTheSameNetwork > 0)
        {
            // ClearNetworkRoutes runs only when exactly one endpoint matches, so with two or more
            // matches cleared stays false and the removal stops with a failure toast.
            bool cleared = connectedOnTheSameNetwork == 1 && await Task.Run(AndroidPhonePairingCredentialStore.ClearNetworkRoutes);
            if (!cleared)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/remove_failed"), null);
                return;
            }
        }

        bool directorRevocation = true;
        if (liveDirectorTarget is { } revoke)
        {
            directorRevocation = SelvoNor.Studio.StudioWindow.RemoveRetainedLinkDirectorySource(viewModel, revoke);
        }

        if (row.IsSingleSession)
        {
            directorRevocation &= viewModel.CaptureService.PhoneSourceService.ClearRetainedPririliaLinkSession(row.SingleSessionGeneration);
        }

        // Either revocation returning false turns the success toast into the "source changed"
        // message, though any saved routes are already cleared by then.
        viewModel.ShowToast(L10n.L(directorRevocation ? "windows/link_hub/removed" : "windows/link_hub/source_changed"), null);
    }

}
