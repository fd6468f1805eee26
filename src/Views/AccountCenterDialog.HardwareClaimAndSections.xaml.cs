/*
 * Styles the membership plan cards, runs a two-step hardware-code claim, lists membership sources
 * and lays out the purchase-only website section of the account dialog. In the claim flow,
 * OnHardwareClaimClick records a consent tied to the current login epoch and region and shows a
 * confirmation panel. OnHardwareClaimConfirmClick then spends that consent, clears the code box
 * and awaits the view model's claim. The shared fields _hardwareClaimConsent and
 * _hardwareClaimBusy decide which claim controls are enabled, so UpdateHardwareClaimButton is
 * called after each change to them. Results that arrive after an await are shown only while the
 * dialog is open and the same login is still current.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Windows.System;
using Windows.UI.ViewManagement;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Local background, border brush and thickness are cleared before the style is set, because
    /// local values win over style setters and a gradient from an earlier selection would otherwise
    /// stay. Tier colours are added only for a selected card whose Tag holds a tier, and only when
    /// high contrast is off.
    /// </summary>
    private void ApplyPlanCardSelection(Border card, bool selected)
    {
        card.ClearValue(Border.BackgroundProperty);
        card.ClearValue(Border.BorderBrushProperty);
        card.ClearValue(Border.BorderThicknessProperty);
        card.WithStyle(selected ? "JDSelectedCardStyle" : "JDCardStyle");
        card.Padding = new Thickness(16);

        // Unselected cards, and cards without a tier tag, keep just the plain or selected style.
        if (!selected || card.Tag is not WindowsMembershipTier tier)
            return;
        // In high contrast mode no custom gradient or border is applied, so the style alone
        // decides the look.
        if (new AccessibilitySettings().HighContrast)
            return;
        bool dark = ActualTheme == ElementTheme.Dark;
        if (tier == WindowsMembershipTier.Ultra)
        {
            // Ultra gets its own gradient and border brush, with separate stops for the dark and
            // light themes, and a 1.5 border that is thicker than the style's.
            card.Background = dark
                ? MakeLinearGradient(MakeColor(255, 28, 23, 16),
                    MakeColor(255, 43, 34, 20), MakeColor(255, 30, 25, 17),
                    1.0, 1.0)
                : MakeLinearGradient(MakeColor(255, 255, 250, 238),
                    MakeColor(255, 248, 236, 206), MakeColor(255, 255, 252, 245),
                    1.0, 1.0);
            card.BorderBrush = new SolidColorBrush(dark
                ? MakeColor(255, 230, 194, 109)
                : MakeColor(255, 200, 155, 60));
            card.BorderThickness = new Thickness(1.5);
        }
        else if (tier == WindowsMembershipTier.Pro)
        {
            // Pro follows the same pattern as Ultra with its own colours; any other tier keeps the
            // selected style unchanged.
            card.Background = dark
                ? MakeLinearGradient(MakeColor(255, 32, 22, 17),
                    MakeColor(255, 48, 30, 18), MakeColor(255, 33, 22, 16),
                    1.0, 1.0)
                : MakeLinearGradient(MakeColor(255, 255, 246, 238),
                    MakeColor(255, 255, 234, 216), MakeColor(255, 255, 250, 246),
                    1.0, 1.0);
            card.BorderBrush = new SolidColorBrush(dark
                ? MakeColor(255, 255, 138, 46)
                : MakeColor(255, 224, 102, 20));
            card.BorderThickness = new Thickness(1.5);
        }
    }

    /// <summary>
    /// A card is selected when its list index equals the tier's numeric value, so the cards must be
    /// listed in enum order. For example, the card at index 1 is highlighted only when (int)tier is
    /// 1.
    /// </summary>
    private void SelectPlanCard(WindowsMembershipTier tier)
    {
        if (_isClosed)
            return;
        _selectedComparisonTier = tier;
        for (int index = 0; index < _tierOverviewCards.Count; index++)
            ApplyPlanCardSelection(_tierOverviewCards[index], index == (int)tier);
    }

    /// <summary>
    /// Wide mode places the cards side by side in row 0. Narrow mode stacks them in column 0, one
    /// row each, spanning three columns. For example, the card at index 2 goes to column 2, row 0
    /// when wide, and to row 2 across columns 0 to 2 when narrow.
    /// </summary>
    private void UpdateTierOverviewColumns(bool wide)
    {
        if (_tierOverviewGrid is null)
            return;
        for (int index = 0; index < _tierOverviewCards.Count; index++)
        {
            Grid.SetColumn(_tierOverviewCards[index], wide ? index : 0);
            Grid.SetRow(_tierOverviewCards[index], wide ? 0 : index);
            Grid.SetColumnSpan(_tierOverviewCards[index], wide ? 1 : 3);
        }
    }

    /// <summary>
    /// Drops the pending consent and hides its confirmation text. The null checks let this run
    /// before the named elements exist. The typed code is left alone; callers clear it where they
    /// need to.
    /// </summary>
    private void ClearHardwareClaimConsent()
    {
        _hardwareClaimConsent = null;
        if (HardwareClaimConfirmPanel is not null)
            HardwareClaimConfirmPanel.Visibility = Visibility.Collapsed;
        if (HardwareClaimConfirmText is not null)
            HardwareClaimConfirmText.Text = "";
    }

    private void UpdateHardwareClaimButton()
    {
        if (HardwareClaimButton is null || _viewModel is null)
            return;
        // A consent goes stale once the login epoch or the account region differs from the one it
        // captured. The consent and the typed code are then both discarded, so a code cannot be
        // confirmed under another login.
        if (_hardwareClaimConsent is { } staleConsent
            && !staleConsent.IsCurrent(CaptureLoginEpoch(), _viewModel.AccountEndpoint.Region))
        {
            ClearHardwareClaimConsent();
            HardwareClaimCode.Password = "";
        }
        var profile = _viewModel.AccountProfile.Profile;
        // The loaded profile must belong to the account the view model currently treats as signed
        // in.
        bool profileCurrent = profile is not null && profile.AccountId == _viewModel.CurrentAccountId;
        // The code box is locked while a consent is pending, so the code that gets confirmed is
        // the one the user was asked about.
        HardwareClaimCode.IsEnabled = !_hardwareClaimBusy && _hardwareClaimConsent is null;
        // Starting a claim needs no busy claim, no pending consent, a matching profile, a live
        // login and a non-blank code.
        HardwareClaimButton.IsEnabled = !_hardwareClaimBusy
            && _hardwareClaimConsent is null
            && profileCurrent
            && CaptureLoginEpoch() is not null
            && !string.IsNullOrWhiteSpace(HardwareClaimCode.Password);
        HardwareClaimConfirmButton.IsEnabled = !_hardwareClaimBusy
            && profileCurrent
            && _hardwareClaimConsent is not null;
        // Cancel stays usable whenever no claim is running, even when nothing is pending.
        HardwareClaimCancelButton.IsEnabled = !_hardwareClaimBusy;
    }

    /// <summary>
    /// Any edit to the code withdraws a pending consent, so a changed code needs a fresh
    /// confirmation. While a claim runs, the consent is left to the confirm handler.
    /// </summary>
    private void OnHardwareClaimCodeChanged(object sender, RoutedEventArgs e)
    {
        if (!_hardwareClaimBusy)
            ClearHardwareClaimConsent();
        UpdateHardwareClaimButton();
    }

    private void OnHardwareClaimClick(object sender, RoutedEventArgs e)
    {
        if (_isClosed || _hardwareClaimBusy || _hardwareClaimConsent is not null
            || string.IsNullOrWhiteSpace(HardwareClaimCode.Password))
            return;
        var login = CaptureLoginEpoch();
        var profile = _viewModel.AccountProfile.Profile;
        // The login's account, the profile's account and the view model's current account must all
        // be the same, or the click does nothing.
        if (login is null || profile is null || profile.AccountId != login.AccountId
            || profile.AccountId != _viewModel.CurrentAccountId)
            return;
        _hardwareClaimConsent = new WindowsHardwareClaimConsent(
            login, _viewModel.AccountEndpoint.Region);
        // The account is shown as the display name followed by the member code, or by the account
        // id when there is no member code.
        string account = $"{profile.DisplayName} · {profile.MemberCode ?? profile.AccountId}";
        HardwareClaimConfirmText.Text = L10n.L(
            "windows/membership/hardware/confirm_account", account);
        // Finds the latest end among active Pro sources that have one. Max over nullable values
        // yields null when no such source exists, and the extra line is then skipped. For two
        // active Pro sources, the one ending later is shown.
        var existingEnd = _viewModel.MembershipSourceDetails
            .Where(source => source.IsActive && source.Tier == WindowsMembershipTier.Pro)
            .Select(source => source.ValidUntil)
            .Where(end => end is not null)
            .Max();
        if (existingEnd is not null)
        {
            var existingText = L10n.L("membership/hardware/existing", existingEnd.Value.ToLocalTime().ToString("g"));
            HardwareClaimConfirmText.Text += "\n" + existingText;
        }
        HardwareClaimConfirmPanel.Visibility = Visibility.Visible;
        HardwareClaimStatus.Text = "";
        UpdateHardwareClaimButton();
        HardwareClaimConfirmButton.Focus(FocusState.Programmatic);
    }

    private void OnHardwareClaimCancelClick(object sender, RoutedEventArgs e)
    {
        if (_hardwareClaimBusy)
            return;
        ClearHardwareClaimConsent();
        UpdateHardwareClaimButton();
    }

    /// <summary>
    /// Repeats every check from the first step, because login, region or profile may have changed
    /// while the confirmation was open. The captured owner login later keeps results from being
    /// shown under a different login. As an async void handler, it catches every exception so none
    /// escapes to the dispatcher.
    /// </summary>
    private async void OnHardwareClaimConfirmClick(object sender, RoutedEventArgs e)
    {
        if (_isClosed || _hardwareClaimBusy || _hardwareClaimConsent is not { } consent
            || !consent.IsCurrent(CaptureLoginEpoch(), _viewModel.AccountEndpoint.Region)
            || _viewModel.AccountProfile.Profile?.AccountId != consent.Login.AccountId
            || string.IsNullOrWhiteSpace(HardwareClaimCode.Password)) return;
        var owner = consent.Login;
        _hardwareClaimBusy = true;
        // The consent is cleared and the busy flag set before the await, so the same consent
        // cannot be confirmed twice and every claim control is disabled meanwhile.
        ClearHardwareClaimConsent();
        UpdateHardwareClaimButton();
        HardwareClaimStatus.Text = L10n.L("windows/tiers/claim/checking");
        // The code is copied for the request and then wiped from the box.
        string code = HardwareClaimCode.Password;
        HardwareClaimCode.Password = "";
        try
        {
            var result = await _viewModel.ClaimHardwareMembershipAsync(
                code, consent, _dialogCts.Token);
            // When the dialog closed or the login changed during the call, the result is dropped;
            // finally still resets the busy flag.
            if (_isClosed || owner != CaptureLoginEpoch()) return;
            // Results other than the two known outcomes show the still-confirming message.
            HardwareClaimStatus.Text = L10n.L(result switch
            {
                HardwareClaimDisplayResult.VerifiedActiveSource => "windows/tiers/claim/confirmed",
                HardwareClaimDisplayResult.AlreadyRecorded => "windows/membership/hardware/already_recorded",
                _ => "membership/status/confirming"
            });
            // The Pro end date and the stacking note are added only when the claim produced a
            // verified active source and the view model reports an end date.
            if (result == HardwareClaimDisplayResult.VerifiedActiveSource
                && _viewModel.LastHardwareClaimProUntil is { } proUntil)
            {
                HardwareClaimStatus.Text += "\n" + L10n.L(
                    "membership/hardware_gift/pro_until",
                    proUntil.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture))
                    + "\n" + L10n.L("membership/hardware_gift/success_stacking_note");
            }
            RenderMembershipSources();
            await RefreshMembershipSummaryAsync(_dialogCts.Token);
        }
        catch (OperationCanceledException)
        {
            // A cancelled call is reported as pending, not as failed.
            if (!_isClosed && owner == CaptureLoginEpoch())
                HardwareClaimStatus.Text = L10n.L("windows/tiers/claim/pending");
        }
        catch (Entitlement.AccountException ex)
        {
            // The account error code is mapped to a message key, with the generic failure text as
            // the fallback.
            if (!_isClosed && owner == CaptureLoginEpoch())
                HardwareClaimStatus.Text = L10n.L(
                    AccountFailureCodePolicy.MembershipMessageKey(ex.ErrorCode)
                    ?? "windows/tiers/claim/failed");
        }
        catch
        {
            if (!_isClosed && owner == CaptureLoginEpoch())
                HardwareClaimStatus.Text = L10n.L("windows/tiers/claim/failed");
        }
        finally
        {
            // The busy flag is always reset, but controls are not touched after the dialog has
            // closed.
            _hardwareClaimBusy = false;
            if (!_isClosed) UpdateHardwareClaimButton();
        }
    }

    /// <summary>
    /// Kinds not listed here get the generic verified label.
    /// </summary>
    private static string SourceKindLabel(WindowsMembershipSourceKind kind) => kind switch
    {
        WindowsMembershipSourceKind.Trial => L10n.L("membership/source/trial"),
        WindowsMembershipSourceKind.Hardware => L10n.L("membership/source/hardware"),
        WindowsMembershipSourceKind.Referral => L10n.L("mac/tiers/source/referral"),
        WindowsMembershipSourceKind.Paid => L10n.L("membership/source/paid"),
        WindowsMembershipSourceKind.Original => L10n.L("membership/source/original"),
        _ => L10n.L("windows/tiers/source/verified")
    };

    /// <summary>
    /// Uses the source that Primary picks from the details and shows a dash when there is none.
    /// </summary>
    private string SignedSourceLabel()
        => WindowsMembershipSourceDetail.Primary(_viewModel.MembershipSourceDetails)
            is { } source ? SourceKindLabel(source.Kind) : "—";

    /// <summary>
    /// Rebuilds the same source list in both the account panel and the Pro panel. Each panel is
    /// hidden when there are no sources. Signing out wipes any claim state first. Per source, the
    /// period line shows start and end when both exist, only the end when there is just an end, and
    /// a no-expiry note for legacy full Pro sources that have no end.
    /// </summary>
    private void RenderMembershipSources()
    {
        var sources = _viewModel.MembershipSourceDetails;
        if (!_viewModel.AccountProfile.IsSignedIn)
        {
            ClearHardwareClaimConsent();
            HardwareClaimCode.Password = "";
            HardwareClaimStatus.Text = "";
        }
        UpdateHardwareClaimButton();
        foreach (var panel in new[] { AccountMembershipSources, ProMembershipSources })
        {
            panel.Children.Clear();
            panel.Visibility = sources.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            if (sources.Count == 0)
                continue;
            if (sources.Count > 0)
                panel.Children.Add(TierText(L10n.L("windows/tiers/sources"), true));
            foreach (var source in sources)
            {
                // The tier's enum name is upper-cased for display, so Pro appears as PRO.
                var tier = source.Tier.ToString().ToUpperInvariant();
                string kind = SourceKindLabel(source.Kind);
                string status = source.State switch
                {
                    WindowsMembershipSourceState.Scheduled => L10n.L("windows/membership/source/scheduled"),
                    WindowsMembershipSourceState.Expired => L10n.L("membership/status/expired", tier),
                    _ => L10n.L("membership/status/active", tier)
                };
                panel.Children.Add(TierText($"{kind} · {status}", true));
                if (source.ValidFrom is { } from && source.ValidUntil is { } until)
                    panel.Children.Add(TierText(L10n.L("windows/membership/source/period", from.ToLocalTime().ToString("g"), until.ToLocalTime().ToString("g")), false));
                else if (source.ValidUntil is { } singleEnd)
                    panel.Children.Add(TierText(L10n.L("membership/status/valid_until", singleEnd.ToLocalTime().ToString("g")), false));
                else if (source.IsLegacyFullPro)
                    panel.Children.Add(TierText(L10n.L("windows/membership/source/no_expiry"), false));
                if (source.IsLegacyFullPro)
                    panel.Children.Add(TierText(L10n.L("membership/status/legacy_pro"), false));
            }
        }
        string hardwareText = _viewModel.HardwareMembershipDetail;
        AccountHardwareContextText.Text = hardwareText;
        ProHardwareContextText.Text = hardwareText;
        // The hardware context line in the Pro panel is shown only in purchase-only mode.
        ProHardwareContextText.Visibility = _purchaseOnly ? Visibility.Visible : Visibility.Collapsed;
    }

    protected void ShowWebsiteSection()
    {
        _proSection = "website";
        RenderProSections();
    }

    /// <summary>
    /// Fills localized labels for the website section; outside purchase-only mode the controls are
    /// left as they are.
    /// </summary>
    private void ConfigureProWebsite()
    {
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
        AccountReferralButton.Content = WebsiteReferralButton.Content = L10n.L(
            "account/referral/invite");
        AccountReferralHintText.Text = L10n.L(
            "account/referral/invite_hint");
        WebsiteIdentityHintText.Text = L10n.L("pro/website/identity");
    }

    /// <summary>
    /// Returns early when the offer mode is unchanged, so the user's current choice is kept. Every
    /// tier from the policy gets three periods, each tagged as tier.period.global.v2. The default
    /// index is 2, which is the first tier's annual item when there are at least three items. With
    /// fewer items the last one is chosen, and with none the index is -1.
    /// </summary>
    private void ConfigureWebsitePlans(MembershipOfferMode offerMode)
    {
        if (_websiteOfferMode == offerMode) return;
        _websiteOfferMode = offerMode;
        var items = MembershipEntryPolicy.WebsitePlanTiers(offerMode)
            .SelectMany(tier => new[] { "monthly", "quarterly", "annual" }.Select(period =>
                new ComboBoxItem
                {
                    Content = $"{tier.ToUpperInvariant()} · {L10n.L($"account/store/{period}")}",
                    Tag = $"{tier}.{period}.global.v2",
                })).ToArray();
        WebsitePeriodComboBox.ItemsSource = items;
        WebsitePeriodComboBox.SelectedIndex = items.Length == 0
            ? -1
            : Math.Min(2, items.Length - 1);
    }

    private void OnProSectionClick(object sender, RoutedEventArgs args)
    {
        // Only the three known section tags are accepted; any other sender leaves the section
        // unchanged.
        if ((sender as ToggleButton)?.Tag is string section &&
            section is "plans" or "benefits" or "website")
            _proSection = section;
        if (_viewModel is null || _isClosed) return;
        RenderProfile();
    }

    private void RenderProSections()
    {
        // In purchase-only mode the website section is always forced, whatever tab was chosen, and
        // the tabs and native plan panel are hidden.
        if (!_purchaseOnly || _isClosed) return;
        _proSection = "website";
        ProSectionTabs.Visibility = Visibility.Collapsed;
        ProNativePlansPanel.Visibility = Visibility.Collapsed;
        MembershipActionsRow.Visibility = Visibility.Collapsed;
        TierOverviewContent.Visibility = Visibility.Visible;
        MembershipAccountBenefitsExpander.Visibility = _viewModel.CurrentAccountId is null
            ? Visibility.Collapsed
            : Visibility.Visible;
        MembershipAccountBenefitsExpander.IsExpanded = false;
        ProBenefitsExpander.Visibility = Visibility.Collapsed;
        ProBenefitsExpander.IsExpanded = false;
        ProWebsitePanel.Visibility = Visibility.Visible;
        WebsiteTitleText.Visibility = Visibility.Collapsed;
        WebsiteStepsText.Text = L10n.L("membership/site/note");
        WebsiteDetailText.Visibility =
            WebsiteIdentityHintText.Visibility = Visibility.Collapsed;
        WebsiteAccountButton.Visibility = WebsiteMembershipButton.Visibility =
            WebsiteOrdersButton.Visibility = Visibility.Collapsed;
        // Any checkout, sign-in or sync in flight disables the web buttons.
        bool webBusy = _checkoutInFlight || _signInInFlight || _membershipSyncInFlight;
        // Routes are null when the region has no portal links, and the link buttons are then
        // disabled.
        var routes = MembershipPortalLinks.TryForRegion(
            _viewModel.AccountEndpoint.Region, UseStagingPortal);
        WebsiteCheckoutRow.Visibility = Visibility.Collapsed;
        WebsiteCheckoutButton.IsEnabled = false;
        WebsiteCompareButton.IsEnabled = WebsiteAccountButton.IsEnabled =
            WebsiteMembershipButton.IsEnabled = WebsiteOrdersButton.IsEnabled =
            routes is not null && !webBusy;
        // A signed-out user sees a login prompt on the compare button, enabled without routes, and
        // no sync button.
        bool needsLogin = _viewModel.CurrentAccountId is null;
        WebsiteCompareButton.Content = L10n.L(
            needsLogin ? "membership/trial/login" : "membership/site/cta");
        if (needsLogin) WebsiteCompareButton.IsEnabled = !webBusy;
        WebsiteMembershipButton.Visibility = Visibility.Collapsed;
        WebsiteSyncButton.IsEnabled = _viewModel.CurrentAccountId is not null && !webBusy;
        WebsiteSyncButton.Visibility = needsLogin
            ? Visibility.Collapsed
            : Visibility.Visible;
        RenderReferralEntries();
    }
}
