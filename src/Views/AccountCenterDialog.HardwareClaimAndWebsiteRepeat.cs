/*
 * Runs the dialog's two-step hardware membership claim, lists membership sources, and drives the
 * Pro sheet's website section. The first click records a consent bound to the captured login epoch
 * and account region, and a separate confirm click sends the passphrase. The confirm step is
 * refused unless that consent still matches the current login. Claim results are shown only while
 * the dialog is open and the same login is active. Website buttons share the _checkoutInFlight,
 * _signInInFlight and _membershipSyncInFlight flags, so only one navigation runs at a time and the
 * buttons are disabled while it does.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.Views
{
    public partial class AccountCenterDialog : ContentDialog, IDisposable
    {
        /// <summary>
        /// Step one of the claim. It does nothing if the dialog is closed, a claim is running, a
        /// consent is already pending, or the code box is blank.
        /// </summary>
        private void OnHardwareClaimClick(object sender, RoutedEventArgs e)
        {
            if (_isClosed || _hardwareClaimBusy || _hardwareClaimConsent is not null ||
                string.IsNullOrWhiteSpace(HardwareClaimCode.Password))
            {
                return;
            }
            var login = CaptureLoginEpoch();
            var profile = _viewModel.AccountProfile.Profile;
            // The shown profile must belong to both the captured login and the view model's
            // current account, so the confirmation can never name a different account than the one
            // the claim will use.
            if (login is null || profile is null || profile.AccountId != login.AccountId ||
                profile.AccountId != _viewModel.CurrentAccountId)
            {
                return;
            }

            _hardwareClaimConsent = new WindowsHardwareClaimConsent(login, _viewModel.AccountEndpoint.Region);
            // Falls back to the account id when there is no member code, for example "Ana · 12345"
            // when MemberCode is null.
            var accountLabel = profile.DisplayName + " · " + (profile.MemberCode ?? profile.AccountId);
            HardwareClaimConfirmText.Text = L10n.L("windows/membership/hardware/confirm_account", accountLabel);
            // Finds the latest end date among active Pro sources. Max over nullable values yields
            // null for an empty sequence, so the extra line is added only when such a date exists.
            var existingPro = _viewModel.MembershipSourceDetails
                .Where(source => source.IsActive && source.Tier is WindowsMembershipTier.Pro)
                .Select(source => source.ValidUntil)
                .Where(end => end.HasValue)
                .Max();
            if (existingPro.HasValue)
            {
                HardwareClaimConfirmText.Text +=
                    "\n" + L10n.L("membership/hardware/existing", existingPro.Value.ToLocalTime().ToString("g"));
            }
            HardwareClaimConfirmPanel.Visibility = Visibility.Visible;
            HardwareClaimStatus.Text = "";
            UpdateHardwareClaimButton();
            HardwareClaimConfirmButton.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Ignored while a claim is running, because the confirm step has already cleared the
        /// consent by then.
        /// </summary>
        private void OnHardwareClaimCancelClick(object sender, RoutedEventArgs e)
        {
            if (_hardwareClaimBusy)
            {
                return;
            }
            ClearHardwareClaimConsent();
            UpdateHardwareClaimButton();
        }

        private async void OnHardwareClaimConfirmClick(object sender, RoutedEventArgs e)
        {
            // Step two re-checks everything. The consent must still match the current login epoch
            // and region, and the profile must still be the consent's account. On a mismatch it
            // returns silently and leaves the consent pending.
            if (_isClosed || _hardwareClaimBusy || _hardwareClaimConsent is not { } consent ||
                !consent.IsCurrent(CaptureLoginEpoch(), _viewModel.AccountEndpoint.Region) ||
                _viewModel.AccountProfile.Profile?.AccountId != consent.Login.AccountId ||
                string.IsNullOrWhiteSpace(HardwareClaimCode.Password))
            {
                return;
            }

            // The owning login is kept so that each result after the await can be dropped if the
            // user has since signed out or switched accounts.
            var owner = consent.Login;
            _hardwareClaimBusy = true;
            // The busy flag is set and the consent cleared before the request, so a second confirm
            // cannot reuse this consent.
            ClearHardwareClaimConsent();
            UpdateHardwareClaimButton();
            HardwareClaimStatus.Text = L10n.L("windows/tiers/claim/checking");
            var passphrase = HardwareClaimCode.Password;
            // The passphrase is copied to a local and the box emptied before the network call.
            HardwareClaimCode.Password = "";
            try
            {
                var result = await _viewModel.ClaimHardwareMembershipAsync(passphrase, consent, _dialogCts.Token);
                // The outcome is discarded if the dialog has closed or the login has changed
                // during the await.
                if (_isClosed || owner != CaptureLoginEpoch()) return;
                // Any result other than verified or already recorded shows the "confirming" text
                // rather than a failure.
                HardwareClaimStatus.Text = L10n.L(result switch
                {
                    HardwareClaimDisplayResult.VerifiedActiveSource =>
                        "windows/tiers/claim/confirmed",
                    HardwareClaimDisplayResult.AlreadyRecorded =>
                        "windows/membership/hardware/already_recorded",
                    _ => "membership/status/confirming"
                });
                // The Pro end date and the stacking note are appended only for a verified result
                // when the view model reports an end date.
                if (result == HardwareClaimDisplayResult.VerifiedActiveSource && _viewModel.LastHardwareClaimProUntil is { } proUntil)
                {
                    HardwareClaimStatus.Text +=
                        "\n" + L10n.L("membership/hardware_gift/pro_until",
                            proUntil.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture)) +
                        "\n" + L10n.L("membership/hardware_gift/success_stacking_note");
                }
                // The source lists are redrawn first, then the summary is refreshed with the
                // dialog's cancellation token.
                RenderMembershipSources();
                await RefreshMembershipSummaryAsync(_dialogCts.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancellation shows a pending status instead of a failure, and only while the
                // same login is still active.
                if (!_isClosed && owner == CaptureLoginEpoch())
                {
                    HardwareClaimStatus.Text = L10n.L("windows/tiers/claim/pending");
                }
            }
            catch (AccountException ex)
            {
                if (!_isClosed && owner == CaptureLoginEpoch())
                {
                    // The account error code is mapped to a message key, and a null key falls back
                    // to the generic failure text.
                    HardwareClaimStatus.Text = L10n.L(
                        AccountFailureCodePolicy.MembershipMessageKey(ex.ErrorCode) ??
                        "windows/tiers/claim/failed");
                }
            }
            catch
            {
                if (!_isClosed && owner == CaptureLoginEpoch())
                {
                    HardwareClaimStatus.Text = L10n.L("windows/tiers/claim/failed");
                }
            }
            finally
            {
                // The busy flag is cleared on every path, but the button is updated only while the
                // dialog is open.
                _hardwareClaimBusy = false;
                if (!_isClosed)
                {
                    UpdateHardwareClaimButton();
                }
            }
        }

        /// <summary>
        /// Any kind not listed here gets the generic "verified" label.
        /// </summary>
        private static string SourceKindLabel(WindowsMembershipSourceKind kind) => kind switch
        {
            WindowsMembershipSourceKind.Trial => L10n.L("membership/source/trial"),
            WindowsMembershipSourceKind.Hardware => L10n.L("membership/source/hardware"),
            WindowsMembershipSourceKind.Paid => L10n.L("membership/source/paid"),
            WindowsMembershipSourceKind.Original => L10n.L("membership/source/original"),
            _ => L10n.L("windows/tiers/source/verified")
        };

        private string SignedSourceLabel()
        {
            var primary = WindowsMembershipSourceDetail.Primary(_viewModel.MembershipSourceDetails);
            // Shows a dash when there is no primary source.
            return primary is null ? "—" : SourceKindLabel(primary.Kind);
        }

        private void RenderMembershipSources()
        {
            var details = _viewModel.MembershipSourceDetails;
            // When signed out, any pending consent, entered code and status are wiped so none of
            // them carries over to the next account.
            if (!_viewModel.AccountProfile.IsSignedIn)
            {
                ClearHardwareClaimConsent();
                HardwareClaimCode.Password = "";
                HardwareClaimStatus.Text = "";
            }
            UpdateHardwareClaimButton();
            var hardwareContext = _viewModel.HardwareMembershipDetail;
            AccountHardwareContextText.Text = hardwareContext;
            ProHardwareContextText.Text = hardwareContext;
            // The Pro copy of the hardware context is visible only in purchase-only mode.
            ProHardwareContextText.Visibility = _purchaseOnly ? Visibility.Visible : Visibility.Collapsed;

            // Both panels get identical content.
            foreach (var panel in new[] { AccountMembershipSources, ProMembershipSources })
            {
                panel.Children.Clear();
                // With no sources the panel is collapsed and left empty. Otherwise a header line
                // comes first.
                panel.Visibility = details.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
                if (details.Count == 0) continue;
                if (details.Count > 0)
                {
                    panel.Children.Add(TierText(L10n.L("windows/tiers/sources"), emphasized: true));
                }
                foreach (var source in details)
                {
                    // The tier name is shown in upper case, for example "PRO".
                    var tier = source.Tier.ToString().ToUpperInvariant();
                    var kind = SourceKindLabel(source.Kind);
                    var state = source.State switch
                    {
                        WindowsMembershipSourceState.Scheduled =>
                            L10n.L("windows/membership/source/scheduled"),
                        WindowsMembershipSourceState.Expired =>
                            L10n.L("membership/status/expired", tier),
                        _ => L10n.L("membership/status/active", tier)
                    };
                    panel.Children.Add(TierText(kind + " · " + state, emphasized: true));
                    // One date line per source. If both dates are known it shows a from–to period.
                    // If only an end date is known it shows "valid until". If neither is known, a
                    // legacy full Pro source shows "no expiry".
                    if (source.ValidFrom is { } from && source.ValidUntil is { } to)
                    {
                        panel.Children.Add(TierText(
                            L10n.L("windows/membership/source/period",
                                from.ToLocalTime().ToString("g"), to.ToLocalTime().ToString("g"))));
                    }
                    else if (source.ValidUntil is { } until)
                    {
                        panel.Children.Add(TierText(
                            L10n.L("membership/status/valid_until", until.ToLocalTime().ToString("g"))));
                    }
                    else if (source.IsLegacyFullPro)
                    {
                        panel.Children.Add(TierText(L10n.L("windows/membership/source/no_expiry")));
                    }
                    // Legacy full Pro sources also get a separate legacy note, whatever dates they
                    // have.
                    if (source.IsLegacyFullPro)
                    {
                        panel.Children.Add(TierText(L10n.L("membership/status/legacy_pro")));
                    }
                }
            }
        }

        /// <summary>
        /// RenderProSections forces the website section in purchase-only mode anyway, so this
        /// mostly triggers a re-render.
        /// </summary>
        protected void ShowWebsiteSection()
        {
            _proSection = "website";
            RenderProSections();
        }

        private void ConfigureProWebsite()
        {
            // The website labels are localized only for the purchase-only sheet.
            if (!_purchaseOnly) return;
            PlansSectionTab.Content = L10n.L("pro/section/plans");
            BenefitsSectionTab.Content = L10n.L("pro/section/benefits");
            WebsiteSectionTab.Content = L10n.L("pro/section/website");
            WebStoreFallbackButton.Content = L10n.L("pro/website/fallback");
            WebsiteTitleText.Text = L10n.L("pro/website/title");
            WebsiteCheckoutButton.Content = L10n.L("pro/website/buy");
            WebsiteCompareButton.Content = L10n.L("membership/site/cta");
            WebsiteAccountButton.Content = L10n.L("account/dialog_title");
            WebsiteMembershipButton.Content = L10n.L("account/membership/manage_cta");
            WebsiteOrdersButton.Content = L10n.L("pro/website/orders");
            WebsiteSyncButton.Content = L10n.L("pro/website/sync");
            WebsiteIdentityHintText.Text = L10n.L("pro/website/identity");
        }

        private void ConfigureWebsitePlans(MembershipOfferMode offerMode)
        {
            // Nothing is rebuilt when the offer mode is unchanged, so the user's current selection
            // is kept.
            if (_websiteOfferMode == offerMode) return;
            _websiteOfferMode = offerMode;
            // Builds one entry per tier and period. The tag becomes the plan id, for example tier
            // "pro" with "annual" gives "pro.annual.global.v2".
            var items = MembershipEntryPolicy.WebsitePlanTiers(offerMode)
                .SelectMany(tier => new[] { "monthly", "quarterly", "annual" }.Select(period =>
                    new ComboBoxItem
                    {
                        Content = tier.ToUpperInvariant() + " · " + L10n.L("account/store/" + period),
                        Tag = tier + "." + period + ".global.v2"
                    }))
                .ToArray();
            WebsitePeriodComboBox.ItemsSource = items;
            // Index 2 selects the third entry, which is the first tier's annual plan: with one
            // tier, three items give index 2, and with none the index is -1.
            WebsitePeriodComboBox.SelectedIndex = items.Length == 0 ? -1 : Math.Min(2, items.Length - 1);
        }

        /// Switches the Pro sheet to the section named by the toggle's tag
        /// and re-renders the profile.
        private void OnProSectionClick(object sender, RoutedEventArgs args)
        {
            // Only the three known section tags are accepted. An unknown tag still causes a
            // re-render unless the view model is missing or the dialog is closed.
            if (sender is ToggleButton { Tag: string section } &&
                section is "plans" or "benefits" or "website")
            {
                _proSection = section;
            }
            if (_viewModel is null || _isClosed) return;
            RenderProfile();
        }

        private void RenderProSections()
        {
            // Applies only to the purchase-only sheet. It always shows the website section, hiding
            // the tabs, the native plans and the benefits expanders.
            if (!_purchaseOnly || _isClosed) return;
            _proSection = "website";
            ProSectionTabs.Visibility = Visibility.Collapsed;
            ProNativePlansPanel.Visibility = Visibility.Collapsed;
            MembershipActionsRow.Visibility = Visibility.Collapsed;
            TierOverviewContent.Visibility = Visibility.Visible;
            MembershipAccountBenefitsExpander.Visibility = Visibility.Collapsed;
            MembershipAccountBenefitsExpander.IsExpanded = false;
            ProBenefitsExpander.Visibility = Visibility.Collapsed;
            ProBenefitsExpander.IsExpanded = false;
            ProWebsitePanel.Visibility = Visibility.Visible;
            WebsiteTitleText.Visibility = Visibility.Collapsed;
            WebsiteStepsText.Text = L10n.L("membership/site/note");
            WebsiteDetailText.Visibility = Visibility.Collapsed;
            WebsiteIdentityHintText.Visibility = Visibility.Collapsed;
            WebsiteAccountButton.Visibility = WebsiteMembershipButton.Visibility = WebsiteOrdersButton.Visibility = Visibility.Collapsed;
            // All website actions are disabled while a checkout, sign-in or membership sync is in
            // flight.
            var actionsEnabled = !_checkoutInFlight && !_signInInFlight && !_membershipSyncInFlight;
            var routes = MembershipPortalLinks.TryForRegion(_viewModel.AccountEndpoint.Region, UseStagingPortal);
            WebsiteCheckoutRow.Visibility = Visibility.Collapsed;
            WebsiteCheckoutButton.IsEnabled = false;
            // The navigation buttons also need portal links for the current region, and the sync
            // button needs a signed-in account id.
            WebsiteCompareButton.IsEnabled = WebsiteAccountButton.IsEnabled = WebsiteMembershipButton.IsEnabled = WebsiteOrdersButton.IsEnabled = routes is not null && actionsEnabled;
            WebsiteSyncButton.IsEnabled = _viewModel.CurrentAccountId is not null && actionsEnabled;
        }

        /// Opens a membership website destination, optionally for a selected plan.
        private async Task OpenWebsiteAsync(
            MembershipWebsiteDestination destination,
            string? planId = null)
        {
            // Runs only when open and nothing else is in flight. It sets the checkout flag and
            // re-renders so the flag shows in the UI before the navigation starts.
            if (_isClosed || _checkoutInFlight || _signInInFlight || _membershipSyncInFlight) return;
            _checkoutInFlight = true;
            RenderProfile();
            try
            {
                var opened = await _viewModel.OpenMembershipWebsiteAsync(
                    destination, planId);
                if (!_isClosed)
                {
                    // A successful open shows the mainland China detail text for that region and
                    // the general detail text otherwise. A failed open shows the failure text.
                    ShowMembershipStatus(L10n.L(opened
                        ? (_viewModel.AccountEndpoint.Region == AccountCloudRegion.MainlandChina
                            ? "pro/website/cn_detail"
                            : "pro/website/detail")
                        : "pro/website/failed"));
                }
            }
            catch (Exception ex)
            {
                // Only the exception's type name is logged.
                Logger.Log("Account", "Website navigation failed: " + ex.GetType().Name);
                if (!_isClosed) ShowMembershipStatus(L10n.L("pro/website/failed"));
            }
            finally
            {
                // The flag is released on every path so the website buttons can be enabled again.
                _checkoutInFlight = false;
                if (!_isClosed) RenderProfile();
            }
        }

        private async void OnWebsiteCheckoutClick(
            object sender, RoutedEventArgs args)
        {
            // The plan id is the selected item's tag, or null when nothing is selected.
            await OpenWebsiteAsync(
                MembershipWebsiteDestination.Checkout,
                (WebsitePeriodComboBox.SelectedItem as ComboBoxItem)?.Tag as string);
        }

        private async void OnWebsiteCompareClick(
            object sender, RoutedEventArgs args)
        {
            await OpenWebsiteAsync(
                MembershipWebsiteDestination.ComparePlans, null);
        }

        private async void OnWebsiteAccountClick(
            object sender, RoutedEventArgs args)
        {
            await OpenWebsiteAsync(
                MembershipWebsiteDestination.Account, null);
        }

        private async void OnWebsiteMembershipClick(
            object sender, RoutedEventArgs args)
        {
            await OpenWebsiteAsync(
                MembershipWebsiteDestination.Membership, null);
        }

        private async void OnWebsiteOrdersClick(
            object sender, RoutedEventArgs args)
        {
            await OpenWebsiteAsync(
                MembershipWebsiteDestination.Orders, null);
        }
        /// <summary>
        /// The summary counts only when the plan name may be applied, a summary exists, and the
        /// view model confirms it is still the current one.
        /// </summary>
        private bool CurrentSummaryTrusted =>
            _canApplySummaryPlanDisplayName
            && _membershipSummary is not null
            && _viewModel.IsCurrentMembershipSummary(_membershipSummary);

        public ProAuthenticationRequest AuthenticationRequest { get; private set; }

        public bool AuthenticationCompleted { get; private set; }

        public bool MembershipComparisonRequested { get; private set; }

        /// <summary>
        /// Joins three localized labels with " · " to form one accessible name.
        /// </summary>
        public string MembershipMetadataDetailsName =>
            string.Join(" · ", new[]
            {
                L10n.L("account/membership/status_label"),
                L10n.L("account/membership/valid_until"),
                L10n.L("account/link_access/title")
            });

        /// <summary>
        /// Trial eligibility counts only if it was fetched under the current login epoch and no
        /// trial status request is running.
        /// </summary>
        private bool HasVerifiedTrialEligibility =>
            _accountTrialStatus?.Eligible == true
            && _trialStatusEpoch is not null
            && _trialStatusEpoch == CaptureLoginEpoch()
            && !_trialStatusBusy;
    }
}
