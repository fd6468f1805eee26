/*
 * Handles the website and invite-friends parts of the account dialog: it shows or hides the
 * referral buttons from the view model's capture-referral flag, opens membership web pages, and
 * toggles an inline invite panel. Three in-flight flags (checkout, sign-in, membership sync) block
 * website opens and disable the referral buttons while any is set. A website open sets the
 * checkout flag itself and calls RenderProfile before and after. After each await, _isClosed is
 * checked so nothing on the dialog is updated once it has closed.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.ViewManagement;
using SelvoNor.Controls;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SystemPath = System.IO.Path;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    private void RenderReferralEntries()
    {
        var visibility = _viewModel.IsCaptureReferralEntryVisible
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        // The site and app use one invite-friends entry label.
        WebsiteReferralButton.Content = AccountReferralButton.Content = L10n.L("account/referral/invite");
        AccountReferralHintText.Text = L10n.L("account/referral/invite_hint");
        AccountReferralButton.Visibility = AccountReferralHintText.Visibility =
            WebsiteReferralButton.Visibility = visibility;
        // When referral is hidden, both invite hosts are also collapsed and their panels dropped,
        // so a panel opened earlier does not stay on screen.
        if (visibility == Microsoft.UI.Xaml.Visibility.Collapsed)
        {
            WebsiteInviteHost.Visibility = AccountInviteHost.Visibility =
                Microsoft.UI.Xaml.Visibility.Collapsed;
            AccountInviteHost.Child = WebsiteInviteHost.Child = null;
        }

        // The buttons stay visible but are disabled while a checkout, sign-in or membership sync
        // is running.
        var enabled = !_checkoutInFlight && !_signInInFlight && !_membershipSyncInFlight;
        WebsiteReferralButton.IsEnabled = AccountReferralButton.IsEnabled = enabled;
    }

    private async System.Threading.Tasks.Task RefreshReferralAvailabilityAsync()
    {
        try
        {
            // Cancellation through the dialog token ends the method quietly with no re-render.
            await _viewModel.RefreshCaptureReferralAvailabilityAsync(_dialogCts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        // The dialog may have closed while the refresh was awaited.
        if (!_isClosed)
        {
            RenderReferralEntries();
        }
    }

    private async System.Threading.Tasks.Task OpenWebsiteAsync(
        MembershipWebsiteDestination destination, string? planId = null)
    {
        // A click during another action is ignored, not queued.
        if (_isClosed || _checkoutInFlight || _signInInFlight || _membershipSyncInFlight)
        {
            return;
        }

        // The flag is set before the first RenderProfile call and cleared in finally before the
        // second, so a failed or throwing open still releases the gate.
        _checkoutInFlight = true;
        RenderProfile();
        try
        {
            var opened = await _viewModel.OpenMembershipWebsiteAsync(destination, planId);
            if (!_isClosed)
            {
                // Failure text if the open returned false; otherwise "detail" for the default
                // region and "cn_detail" for any other region.
                ShowMembershipStatus(
                    L10n.L(!opened ? "pro/website/failed" :
                        _viewModel.AccountEndpoint.Region == default(AccountRegion)
                        ? "pro/website/detail"
                        : "pro/website/cn_detail"));
            }
        }
        catch (Exception ex)
        {
            // Only the exception's type name is logged, not its message.
            Helpers.Logger.Log("Account",
                $"Website navigation failed: {ex.GetType().Name}");
            if (!_isClosed)
            {
                ShowMembershipStatus(L10n.L("pro/website/failed"));
            }
        }
        finally
        {
            _checkoutInFlight = false;
            if (!_isClosed)
            {
                RenderProfile();
            }
        }
    }

    private async void OnWebsiteCheckoutClick(object sender, RoutedEventArgs args)
    {
        // The plan id is the selected ComboBoxItem's Tag, or null when nothing is selected or the
        // Tag is not a string.
        await OpenWebsiteAsync(MembershipWebsiteDestination.Checkout,
            (WebsitePeriodComboBox.SelectedItem as ComboBoxItem)?.Tag as string);
    }

    private async void OnWebsiteCompareClick(object sender, RoutedEventArgs args)
    {
        // Comparing plans needs a signed-in account; otherwise sign-in is requested with trial
        // eligibility as the pending action.
        if (_viewModel.CurrentAccountId is null)
        {
            RequestSignIn(PendingMembershipAction.TrialEligibility);
            return;
        }

        await OpenWebsiteAsync(MembershipWebsiteDestination.ComparePlans);
    }

    private async void OnWebsiteAccountClick(object sender, RoutedEventArgs args)
        => await OpenWebsiteAsync(MembershipWebsiteDestination.Account);

    private async void OnWebsiteMembershipClick(object sender, RoutedEventArgs args)
        => await OpenWebsiteAsync(MembershipWebsiteDestination.Membership);

    private async void OnWebsiteOrdersClick(object sender, RoutedEventArgs args)
        => await OpenWebsiteAsync(MembershipWebsiteDestination.Orders);

    private void OnReferralInviteClick(object sender, RoutedEventArgs args)
    {
        if (_isClosed)
        {
            return;
        }
        // Any sender other than the website button uses the account host.
        var host = ReferenceEquals(sender, WebsiteReferralButton)
            ? WebsiteInviteHost
            : AccountInviteHost;
        // Acts as a toggle: closing drops the panel, and opening builds a new one each time.
        if (host.Visibility == Microsoft.UI.Xaml.Visibility.Visible)
        {
            host.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            host.Child = null;
        }
        else
        {
            host.Child = new InviteFriendsPanel(_viewModel);
            host.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        }
    }

    /// <summary>
    /// True only when summary names may be applied, a summary exists, and the view model confirms
    /// it is the current one.
    /// </summary>
    private bool CurrentSummaryTrusted => _canApplySummaryPlanDisplayName &&
        _membershipSummary is not null &&
        _viewModel.IsCurrentMembershipSummary(_membershipSummary);

    public ProAuthenticationRequest? AuthenticationRequest { get; private set; }

    public bool AuthenticationCompleted { get; private set; }

    public bool MembershipComparisonRequested { get; private set; }

    /// <summary>
    /// Joins the three labels with a middle dot, giving "A · B · C".
    /// </summary>
    public string MembershipMetadataDetailsName =>
        string.Join(" · ",
            L10n.L("account/membership/status_label"),
            L10n.L("account/membership/valid_until"),
            L10n.L("account/link_access/title"));

    /// <summary>
    /// A stored eligible result counts only if its epoch matches the current login epoch and no
    /// trial-status check is running, so a result from an earlier login is not used.
    /// </summary>
    private bool HasVerifiedTrialEligibility =>
        _accountTrialStatus?.Eligible == true &&
        _trialStatusEpoch is not null &&
        _trialStatusEpoch == CaptureLoginEpoch() &&
        !_trialStatusBusy;
}
