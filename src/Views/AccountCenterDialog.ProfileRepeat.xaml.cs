    /*
     * Renders the account dialog's profile, sign-in, membership and trial state from the view
     * model and the dialog's fields, and handles the user actions that change that state.
     * RenderProfile is the central pass: it recomputes each control's visibility, enabled state
     * and text from flags such as _purchaseOnly, _authenticationOnly, _signInInFlight and the
     * current account id. It then calls the other Render helpers and finally fills the identity
     * fields and avatar. Handlers such as SwitchRegion, OnPhoneModeClick and OnEmailModeClick
     * change fields first and then call RenderProfile again. ConfigurePlanCatalog clears the plan
     * state, and ApplyPlanCatalog fills it from a loaded list and picks a tier and plan.
     */
    using System;
    using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Security.Credentials.UI;
using QRCoder;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Re-derives the controls it sets from current state rather than applying changes, so calling
    /// it after any field change is how the view is refreshed. It returns at once after the dialog
    /// is closed, so no control is touched after close.
    /// </summary>
    private void RenderProfile()
    {
        if (_isClosed)
        {
            return;
        }
        var accountId = _viewModel.CurrentAccountId;
        var profile = _viewModel.AccountProfile.Profile;
        // The loaded profile is used only when the policy matches it to the current account id and
        // endpoint region; otherwise current is null and the placeholder branch at the end runs.
        var current = AccountPresentationPolicy.MatchesSession(
            profile,
            accountId,
            _viewModel.AccountEndpoint.Region) ? profile : null;
        var signedIn = accountId is not null;
        // With no matching profile and no account id, the sign-in form shows. In purchase-only
        // mode it also needs a pending membership action, so a purchase-only dialog with nothing
        // pending shows neither this panel nor the signed-in panel.
        SignedOutPanel.Visibility = current is null && !signedIn && (!_purchaseOnly || _pendingAction != PendingMembershipAction.None)
            ? Visibility.Visible
            : Visibility.Collapsed;
        AccountSignInCard.Visibility = SignedOutPanel.Visibility;
        SignedInPanel.Visibility = current is null && !signedIn ? Visibility.Collapsed : Visibility.Visible;
        // When signed out, logout still appears if a stored credential exists. It is never offered
        // in purchase-only mode.
        LogoutButton.Visibility = _purchaseOnly || (!signedIn && !_viewModel.TrialFlow.HasStoredCredential)
            ? Visibility.Collapsed : Visibility.Visible;
        var shouldKeepWorkspaceVisible = !signedIn && (!_purchaseOnly || _pendingAction != PendingMembershipAction.None);
        MembershipPanel.Visibility = _purchaseOnly ? Visibility.Visible : Visibility.Collapsed;
        SignInBackButton.Visibility = shouldKeepWorkspaceVisible && _purchaseOnly
            ? Visibility.Visible : Visibility.Collapsed;
        SignInBackButton.IsEnabled = !_signInInFlight;
        // Both branches give the account title except one case: purchase-only with the sign-in
        // workspace hidden, which shows the comparison title.
        Title = shouldKeepWorkspaceVisible
            ? L10n.L("account/dialog_title")
            : _purchaseOnly ? L10n.L("membership/compare/title") : L10n.L("account/dialog_title");
        BusyRing.IsActive = _viewModel.AccountProfile.IsLoading;
        // The helper receives the previous message, so the result can depend on what the last
        // render stored; it is written back into the field.
        _accountStatusMessage = AccountFailureCodePolicy.AccountFooterMessage(
            signedIn,
            _signInInFlight,
            _accountStatusMessage,
            L10n.L("account/signed_in"),
            L10n.L("account/signing_in"));
        // A profile load error replaces any status message with a retry hint. An empty result
        // collapses the text entirely.
        ErrorText.Text = _viewModel.AccountProfile.ErrorMessage is null
            ? _accountStatusMessage ?? string.Empty
            : L10n.L("account/profile/retry_hint");
        ErrorText.Visibility = string.IsNullOrEmpty(ErrorText.Text)
            ? Visibility.Collapsed : Visibility.Visible;

        WeChatSignInButton.IsEnabled = !signedIn && !_signInInFlight;
        GoogleSignInButton.IsEnabled = !signedIn && !_signInInFlight;
        // The phone form needs phone login to be available and email not chosen. In every other
        // case the email panel is shown, including when phone login is off.
        var visiblePhone = _loginMethods.Phone && !_useEmailLogin;
        WeChatSignInButton.Visibility = _loginMethods.WeChat
            ? Visibility.Visible : Visibility.Collapsed;
        GoogleSignInButton.Visibility = _loginMethods.Google
            ? Visibility.Visible : Visibility.Collapsed;
        WebSignInButton.Visibility = _loginMethods.Web ? Visibility.Visible : Visibility.Collapsed;
        WebSignInButton.IsEnabled = !signedIn && !_signInInFlight;
        RegionSwitchButton.Visibility = Visibility.Collapsed;
        CredentialModeSelector.Visibility = _loginMethods.Phone
            ? Visibility.Visible : Visibility.Collapsed;
        PhonePanel.Visibility = visiblePhone ? Visibility.Visible : Visibility.Collapsed;
        GlobalEmailPanel.Visibility = visiblePhone ? Visibility.Collapsed : Visibility.Visible;
        PhoneModeButton.IsChecked = visiblePhone;
        PhoneModeButton.Visibility = _loginMethods.Phone ? Visibility.Visible : Visibility.Collapsed;
        EmailModeButton.IsChecked = !visiblePhone;

        HardwareBenefitsText.Visibility = _viewModel.HasVerifiedPririliaDevice
            ? Visibility.Visible : Visibility.Collapsed;
        HardwareBenefitsText.Text = L10n.L("account/membership/hardware_source_connected");

        // Access details are hidden in authentication-only and purchase-only modes and whenever
        // SiteOwnsMembershipActions is true.
        var showAccountAccessDetail = !_authenticationOnly && !_purchaseOnly && !SiteOwnsMembershipActions;
        AccountAccessSummaryExpander.Visibility = showAccountAccessDetail ? Visibility.Visible : Visibility.Collapsed;
        AccountAccessSummaryCard.Visibility = showAccountAccessDetail ? Visibility.Visible : Visibility.Collapsed;
        AccountAccessSummaryText.Text = _viewModel.MembershipStatusDetail;

        AccountHardwareBenefitsText.Visibility = _viewModel.HasProMembership && _viewModel.HasVerifiedPririliaDevice
            ? Visibility.Visible : Visibility.Collapsed;
        AccountHardwareBenefitsText.Text = L10n.L("account/membership/hardware_source_connected");

        RenderMembershipSources();
        MembershipSummaryText.Text = "Windows";
        // Any tier other than Pro or Ultra maps to FREE. The badge text goes in CurrentPlanText
        // and this label in the detail; UpdateCurrentPlanDetailVisibility later hides the detail
        // when the two match.
        var planText = _viewModel.MembershipTier switch
        {
            WindowsMembershipTier.Pro => "PRO",
            WindowsMembershipTier.Ultra => "ULTRA",
            _ => "FREE"
        };
        CurrentPlanText.Text = _viewModel.BrandBadgeText;
        CurrentPlanDetailText.Text = planText;
        CurrentPlanBenefitText.Text = string.Empty;
        CurrentPlanBenefitText.Visibility = Visibility.Collapsed;
        AccountUpgradePanel.Visibility = !_purchaseOnly && !_authenticationOnly && signedIn ? Visibility.Visible : Visibility.Collapsed;
        // The offer mode picks both the section title and the call-to-action label. Only
        // UpgradeToUltra gets the Ultra wording.
        var offerMode = MembershipEntryPolicy.OfferFor(_viewModel.MembershipTier);
        MembershipTitleText.Text = offerMode == MembershipOfferMode.ManageCurrent
            ? L10n.L("account/membership/current_plan")
            : L10n.L("account/membership/devices");
        ChoosePlanLabelText.Text = offerMode == MembershipOfferMode.UpgradeToUltra
            ? L10n.L("account/membership/upgrade_ultra_cta")
            : L10n.L("account/membership/upgrade_cta");
        RestoreMembershipButton.IsEnabled = signedIn && !_membershipSyncInFlight;
        // Each render resets the catalog and buy button to hidden and disabled.
        PlanCatalogPanel.Visibility = Visibility.Collapsed;
        BuyProButton.Visibility = Visibility.Collapsed;
        BuyProButton.IsEnabled = false;
        WebStoreFallbackPanel.Visibility = Visibility.Collapsed;
        WebStoreFallbackButton.IsEnabled = _membershipLinks is not null && !_checkoutInFlight && !_signInInFlight;
        var trialEntry = MembershipEntryPolicy.TrialEntry(_viewModel.HasProMembership, signedIn);
        TrialOfferPanel.Visibility = trialEntry is not null ? Visibility.Visible : Visibility.Collapsed;
        // The claim label needs a policy that is enabled and has start event "explicit_claim". Any
        // other case, including no policy yet, uses the gift-check label.
        var trialAction = _trialPolicy is { Enabled: true } policy
            && policy.StartEvent == "explicit_claim"
            ? L10n.L("membership/trial/claim_cta")
            : L10n.L("account/membership/gift_check");
        StartCardTrialButton.Content = trialAction; ProTrialTitleText.Text = trialAction;
        // Terms are chosen in this order: null policy gives unknown terms, disabled gives disabled
        // terms, "explicit_claim" gives the explanation, and "first_activation" gives the
        // activation wording. Any other start event gives the duration wording. The last two pass
        // Days as the format argument, for example 7.
        ProTrialTermsText.Text = _trialPolicy is { } trialTerms
            ? (!trialTerms.Enabled ? L10n.L("pro/trial_disabled_terms")
               : trialTerms.StartEvent == "explicit_claim"
               ? L10n.L("membership/trial/explicit_explanation")
               : trialTerms.StartEvent == "first_activation"
               ? string.Format(L10n.L("pro/trial_activation_terms"), trialTerms.Days)
               : string.Format(L10n.L("pro/trial_duration_terms"), trialTerms.Days))
            : L10n.L("account/membership/gift_unknown_terms");
        // The sub-renders must run here, before the identity block, because that block returns
        // early when there is no matching profile.
        RenderTrialQualification();
        MembershipButton.IsEnabled = signedIn && _membershipLinks is not null;
        RenderSelectedPlan();
        RenderMembershipMetadata();
        RenderAccountMembershipLine();
        UpdateCurrentPlanDetailVisibility();
        RenderProSections();

        // Without a matching profile, the name shows the dialog title if signed in, or the
        // signing-in text if not. The remaining identity fields show a dash.
        if (current is null)
        {
            DisplayNameText.Text = signedIn ? L10n.L("account/dialog_title") : L10n.L("account/signing_in");
            MemberCodeText.Text = EmailText.Text = RegionText.Text = "-";
            RenderIdentity(null, signedIn);
            UpdateAvatar(null);
            return;
        }

        DisplayNameText.Text = current.DisplayName;
        MemberCodeText.Text = string.IsNullOrWhiteSpace(current.MemberCode)
            ? L10n.L("account/profile/member_code_pending") : current.MemberCode;
        EmailText.Text = current.UserFacingEmail ?? L10n.L("account/profile/email_unbound");
        // Only "cn", compared case-insensitively, gives the CN label; every other region value
        // shows the global label.
        RegionText.Text = current.HomeRegion.Equals("cn", StringComparison.OrdinalIgnoreCase)
            ? L10n.L("account/region_cn") : L10n.L("account/region_global");
        RenderIdentity(current, signedIn);
        UpdateAvatar(current);
    }

    /// <summary>
    /// Hides the detail when it is blank or equals the badge text after trimming, ignoring case.
    /// For example, badge " Pro " and detail "PRO" collapse the detail.
    /// </summary>
    private void UpdateCurrentPlanDetailVisibility()
    {
        var tier = CurrentPlanText.Text?.Trim();
        var detail = CurrentPlanDetailText.Text?.Trim();
        CurrentPlanDetailText.Visibility = string.IsNullOrWhiteSpace(detail) ||
                                           string.Equals(tier, detail, StringComparison.OrdinalIgnoreCase)
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void OnAccountUpgradeClick(object sender, RoutedEventArgs e)
    {
        // The flag is set before Hide, so it already holds true when the dialog closes.
        if (_isClosed || _purchaseOnly || _authenticationOnly) return;
        MembershipComparisonRequested = true;
        Hide();
    }

    private void UpdateAvatar(AccountProfile? profile)
    {
        var avatar = profile?.AvatarUri;
        // The key joins account id and absolute URI, so the same URI under a different account
        // still reloads. An equal key returns early, so repeated renders do not reload or flash
        // the fallback.
        var identity = avatar is null ? null : profile!.AccountId + "|" + avatar.AbsoluteUri;
        if (identity == _avatarIdentity)
        {
            return;
        }
        _avatarIdentity = identity;
        // The old image is cleared and the fallback shown first; the fallback stays until this
        // load reports ImageOpened.
        _avatarSource = null;
        AvatarImage.Source = null;
        AvatarFallback.Visibility = Visibility.Visible;
        if (avatar is null)
        {
            return;
        }

        var source = new BitmapImage();
        _avatarSource = source;
        // Both handlers check that this bitmap is still the current one, so a late result from an
        // earlier avatar cannot change the fallback.
        source.ImageOpened += (_, _) =>
        {
            if (!_isClosed && ReferenceEquals(_avatarSource, source))
            {
                AvatarFallback.Visibility = Visibility.Collapsed;
            }
        };
        source.ImageFailed += (_, _) =>
        {
            if (!_isClosed && ReferenceEquals(_avatarSource, source))
            {
                AvatarFallback.Visibility = Visibility.Visible;
            }
        };
        // The handlers are attached before UriSource is set, so they are in place before loading
        // starts.
        AvatarImage.Source = source;
        source.UriSource = avatar;
    }

    private void SwitchRegion(AccountRegion region)
    {
        // The switch is ignored while sign-in or checkout is running. On failure, only the error
        // text changes and all other state is kept.
        if (_isClosed || _signInInFlight || _checkoutInFlight) return;
        if (!_viewModel.SwitchAccountRegion(region))
        {
            ErrorText.Text = L10n.L("account/region_switch_failed");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }
        // Resets the email-code flow for the new region: the generation counter advances, the
        // remembered endpoint and address are cleared and the form returns to its first step.
        _emailCodeRequestGeneration++;
        _emailCodeEndpoint = null;
        _emailCodeAddress = null;
        EmailTextBox.IsEnabled = true;
        EmailCodeTextBox.Text = "";
        EmailCodePanel.Visibility = Visibility.Collapsed;
        EmailStatusText.Visibility = Visibility.Collapsed;
        SendEmailCodeButton.IsEnabled = true;
        SetEmailCodeRequestVisual(false);
        // A pending action recorded for a different region is dropped. One with no region, or the
        // same region, survives the switch.
        if (_pendingRegion is not null && _pendingRegion != region)
        {
            _pendingAction = PendingMembershipAction.None;
            _pendingPlanId = null;
            _pendingGiftPolicy = null;
            _pendingRegion = null;
        }
        // The links are looked up for the region now active. A null result disables the membership
        // and buy buttons.
        _membershipLinks = MembershipPortalLinks.TryForRegion(
            _viewModel.AccountEndpoint.Region,
            UseStagingPortal);
        MembershipButton.IsEnabled = _membershipLinks is not null;
        BuyProButton.IsEnabled = _membershipLinks is not null;
        ConfigurePlanCatalog();
        _ = RefreshTrialPolicyAsync();
        _membershipSummary = null;
        // Clearing the summary and advancing the render generation separates membership work
        // started before the switch from work started after it.
        Interlocked.Increment(ref _membershipRenderGeneration);
        ErrorText.Visibility = Visibility.Collapsed;
        RenderProfile();
    }

    /// <summary>
    /// Returns whether the endpoint is now on the requested region. It is false if SwitchRegion was
    /// blocked by the closed or in-flight checks, or if the switch failed.
    /// </summary>
    private bool PrepareLoginEntry(AccountRegion region)
    {
        if (_viewModel.AccountEndpoint.Region != region)
        {
            SwitchRegion(region);
        }
        return _viewModel.AccountEndpoint.Region == region;
    }

    /// <summary>
    /// Shows the celebration only for a trusted summary, an active Pro membership, a non-blank
    /// account id and an effective tier of "pro", compared case-insensitively.
    /// </summary>
    private void PresentTrialCelebrationIfNeeded()
    {
        var summary = _membershipSummary;
        var accountId = _viewModel.CurrentAccountId;
        if (!CurrentSummaryTrusted || !_viewModel.HasProMembership || summary is null
            || string.IsNullOrWhiteSpace(accountId)
            || !string.Equals(summary.EffectiveTier, "pro", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        // The membership counts as a trial if the source kind, plan id or status contains "trial"
        // in any case. For example, plan id "pro_trial_month" qualifies.
        var isTrial = new[] { summary.Source?.Kind, summary.Plan?.PlanId, summary.Status }
            .Any(value => value?.Contains("trial", StringComparison.OrdinalIgnoreCase) == true);
        if (!isTrial) return;

        // The key falls back from start date to valid-until to the literal "active". A trial with
        // a new start date gets a new key and shows again, while the same trial never shows twice.
        // The flag is stored before the panel is shown.
        var version = summary.StartedAt ?? summary.ValidUntil ?? "active";
        var key = "TrialCelebration.v1." + accountId + "." + version;
        if (AppSettings.Instance.Get(key, false)) return;
        AppSettings.Instance.Set(key, true);
        // The end date is shown only when it parses. The "%@" placeholder is replaced with an
        // ordinal match.
        if (TryFormatDate(summary.ValidUntil, out var until))
        {
            TrialCelebrationUntilText.Text = L10n.L("trial_celebration/until").Replace("%@", until, StringComparison.Ordinal);
            TrialCelebrationUntilText.Visibility = Visibility.Visible;
        }
        else TrialCelebrationUntilText.Visibility = Visibility.Collapsed;
        TrialCelebrationPanel.Visibility = Visibility.Visible;
    }

    private void OnTrialCelebrationStartClick(object sender, RoutedEventArgs e) => TrialCelebrationPanel.Visibility = Visibility.Collapsed;

    private void OnPhoneModeClick(object sender, RoutedEventArgs e)
    {
        // Phone mode is refused while sign-in or a code request is running, or when phone login is
        // unavailable. Email mode has no availability check because email is the fallback form.
        if (_signInInFlight || _codeRequestInFlight || !_loginMethods.Phone) return;
        _useEmailLogin = false;
        RenderProfile();
    }

    private void OnEmailModeClick(object sender, RoutedEventArgs e)
    {
        if (_signInInFlight || _codeRequestInFlight) return;
        _useEmailLogin = true;
        RenderProfile();
    }

    /// <summary>
    /// Empties the plans, trial policy and selection and disables buying. Until a catalog is
    /// applied, the trial offer shows for anyone without Pro.
    /// </summary>
    private void ConfigurePlanCatalog()
    {
        _plans = Array.Empty<ProPlanOption>();
        _trialPolicy = null;
        _selectedPlan = null;
        PlanCatalogPanel.Visibility = Visibility.Collapsed;
        BuyProButton.IsEnabled = false;
        TrialOfferPanel.Visibility = _viewModel.HasProMembership ? Visibility.Collapsed : Visibility.Visible;
    }

    private void ApplyPlanCatalog(IReadOnlyList<ProPlanOption> plans)
    {
        var offerMode = MembershipEntryPolicy.OfferFor(_viewModel.MembershipTier);
        // The trial policy comes from the first plan of the unfiltered list, before plans are
        // filtered by offer mode.
        _trialPolicy = plans.FirstOrDefault()?.RegistrationTrialPolicy;
        _plans = plans.Where(item => MembershipEntryPolicy.CanOfferPlan(offerMode, item.Tier)).ToArray();
        var restored = _plans.FirstOrDefault(item => item.Id == _pendingPlanId);
        // The tier is the restored plan's tier if present, else ultra when upgrading to Ultra,
        // else pro. If no plan has that tier it falls back to pro; if pro is also absent,
        // _selectedPlan below ends up null.
        _selectedPlanTier = restored?.Tier
            ?? (offerMode == MembershipOfferMode.UpgradeToUltra ? "ultra" : "pro");
        if (!_plans.Any(item => item.Tier == _selectedPlanTier)) _selectedPlanTier = "pro";
        // Tier tabs appear only in browse mode when both pro and ultra plans are offered.
        PlanTierTabs.Visibility = offerMode == MembershipOfferMode.Browse &&
                                  _plans.Any(item => item.Tier == "pro") && _plans.Any(item => item.Tier == "ultra")
            ? Visibility.Visible : Visibility.Collapsed;
        PlanTierSelector.SelectedItem = PlanTierSelector.Items.OfType<ComboBoxItem>()
            .FirstOrDefault(item => (string)item.Tag == _selectedPlanTier);
        // Selection priority is the restored pending plan, then the recommended plan of the tier,
        // then the first plan of the tier.
        _selectedPlan = restored
            ?? _plans.FirstOrDefault(item => item.Tier == _selectedPlanTier && item.Recommended)
            ?? _plans.FirstOrDefault(item => item.Tier == _selectedPlanTier);
        if (offerMode == MembershipOfferMode.ManageCurrent)
        {
            PlanCatalogPanel.Visibility = RetryPlanCatalogButton.Visibility = BuyProButton.Visibility = Visibility.Collapsed;
            RenderSelectedPlan();
            return;
        }
        // Fewer than three offerable plans counts as unavailable. For example, only monthly and
        // yearly plans give the retry button and the unavailable message instead of the catalog.
        if (_plans.Count < 3)
        {
            PlanCatalogPanel.Visibility = Visibility.Collapsed;
            RetryPlanCatalogButton.Visibility = Visibility.Visible;
            ShowMembershipStatus(L10n.L("account/store/product_unavailable"));
            return;
        }
        RetryPlanCatalogButton.Visibility = Visibility.Collapsed;
        // Each period looks up its own price and shows "—" when no plan has that period.
        MonthlyPlanPriceText.Text = PlanForPeriod("month")?.DisplayPrice ?? "—";
        QuarterlyPlanPriceText.Text = PlanForPeriod("quarter")?.DisplayPrice ?? "—";
        AnnualPlanPriceText.Text = PlanForPeriod("year")?.DisplayPrice ?? "—";
        MonthlyPlanButton.IsChecked = _selectedPlan?.Period == "month";
        QuarterlyPlanButton.IsChecked = _selectedPlan?.Period == "quarter";
        AnnualPlanButton.IsChecked = _selectedPlan?.Period == "year";
        BuyProButton.IsEnabled = true;
        RenderSelectedPlan();
    }
}
