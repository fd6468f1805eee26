/*
 * Keeps the account center's profile view in step with the signed-in account and the chosen
 * region. OnProfileChanged queues its work onto the dialog's dispatcher and compares the current
 * login epoch with the stored one. When they differ, it clears the cached membership and trial
 * state and bumps their generation counters before calling RenderProfile and starting fresh async
 * refreshes. RenderProfile rebuilds panel visibility, button states and text from the view model
 * and the dialog's own flags, then hands off to the other render helpers and the avatar loader.
 * SwitchRegion resets the email-code and pending-purchase state and clears the catalog and
 * membership summary before rendering again, and every UI path checks _isClosed first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Visibility = Microsoft.UI.Xaml.Visibility;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    // 平台账户状态变化后主动失效会员读模型。清空成功的时序、计划信任标记与会员摘要，
    // 防止上一账户的 Source/计划/账户 ID 被误当作新账户已信任状态。失效版本
    // 先入队，排队的异步状态刷新会以更高版本继续串行渲染。
    private void OnProfileChanged(object sender, PropertyChangedEventArgs e)
    {
        // PropertyChanged may be raised off the UI thread, so all control access is queued onto
        // the dialog's dispatcher rather than done in the handler itself.
        _ = _dispatcher.TryEnqueue(() =>
        {
            // The dialog can close between the event firing and the queued callback running; after
            // that its controls must not be touched.
            if (_isClosed) return;
            var epoch = CaptureLoginEpoch();
            // A null epoch counts as a distinct state: going from epoch A to null (sign-out) sets
            // accountChanged to true and clears state, while null to null leaves it false.
            var accountChanged = epoch != _membershipProfileEpoch;
            if (accountChanged)
            {
                _membershipProfileEpoch = epoch;
                _membershipSummary = null;
                _canApplySummaryPlanDisplayName = false;
                // The render generation is bumped before the refreshes below start, so they
                // capture the higher value and any render tied to the previous account's
                // generation is superseded.
                Interlocked.Increment(ref _membershipRenderGeneration);
                MembershipStatusText.Visibility = Visibility.Collapsed;
                TrialCelebrationPanel.Visibility = Visibility.Collapsed;
                _accountTrialStatus = null;
                _trialStatusEpoch = null;
                Interlocked.Increment(ref _trialStatusGeneration);
                // The busy flag is cleared together with the trial generation so trial state
                // restarts from idle for the new account.
                _trialStatusBusy = false;
            }
            // Rendering runs even when the account is unchanged, so edits to the same account's
            // profile still reach the screen.
            RenderProfile();
            // Refreshes start only for a real new epoch; after a sign-out (epoch null) the cleared
            // state is rendered and nothing is fetched.
            if (accountChanged && epoch is not null)
            {
                // 个人中心资料变化时，套餐信息是独立状态，必须跟随同一次
                // Profile 变更重新读取，否则打开会员页前看到的是空状态。
                _ = RefreshMembershipSummaryAsync();
                _ = RefreshTrialStatusAsync();
            }
        });
    }

    // 读取登录纪元必须先于异步发现/刷新，使旧账户的迟到结果不能被新 profile
    // 世代接受为当前账户快照。
    private AccountLoginEpoch? CaptureLoginEpoch()
        => _viewModel.AccessTokenProvider is IAccountLoginEpochGuard guard &&
            guard.TryCaptureLoginEpoch(out var epoch)
                ? epoch
                : null;

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Hide();
    }

    /// <summary>
    /// Re-renders the whole profile surface from fields and view-model state, so it can be called
    /// again after any flag change without extra bookkeeping.
    /// </summary>
    private void RenderProfile()
    {
        if (_isClosed)
        {
            return;
        }
        var accountId = _viewModel.CurrentAccountId;
        var displayProfile = _viewModel.AccountProfile.Profile;
        // 只显示归属当前登录会话的 Profile。
        var visibleProfile = AccountPresentationPolicy.MatchesSession(
            displayProfile,
            accountId,
            _viewModel.AccountEndpoint.Region) ? displayProfile : null;
        // Signed-in status comes from the account ID, not the profile, because the profile can
        // still be loading or belong to another session.
        var signedIn = accountId is not null;
        // In purchase-only mode the sign-in panel appears only when a purchase action is pending;
        // with no pending action it stays collapsed and the membership comparison shows instead.
        SignedOutPanel.Visibility = visibleProfile is null && !signedIn &&
            (!_purchaseOnly || _pendingAction != PendingMembershipAction.None)
            ? Visibility.Visible
            : Visibility.Collapsed;
        AccountSignInCard.Visibility = SignedOutPanel.Visibility;
        // A signed-in session without a matching profile still shows the signed-in panel, filled
        // with the placeholders set near the end of this method.
        SignedInPanel.Visibility = visibleProfile is not null || signedIn ? Visibility.Visible : Visibility.Collapsed;
        // Logout is also offered when a credential is stored even though no account ID is current,
        // so that credential can be cleared.
        LogoutButton.Visibility = !_purchaseOnly && (signedIn || _viewModel.TrialFlow.HasStoredCredential)
            ? Visibility.Visible : Visibility.Collapsed;
        FooterDivider.Visibility = LogoutButton.Visibility;
        var purchaseSignIn = !signedIn && (!_purchaseOnly ||
            _pendingAction != PendingMembershipAction.None);
        MembershipPanel.Visibility = _purchaseOnly ? Visibility.Visible : Visibility.Collapsed;
        SignInBackButton.Visibility = purchaseSignIn && _purchaseOnly ? Visibility.Visible : Visibility.Collapsed;
        SignInBackButton.IsEnabled = !_signInInFlight;
        // A null title leaves the dialog untitled while sign-in is shown or outside purchase-only
        // mode.
        Title = purchaseSignIn || !_purchaseOnly ? null : L10n.L("membership/compare/title");
        BusyRing.IsActive = _viewModel.AccountProfile.IsLoading;
        // The previous footer message is passed back in, so the policy can keep or replace it
        // depending on the sign-in progress.
        _accountStatusMessage = AccountFailureCodePolicy.AccountFooterMessage(
            signedIn,
            _signInInFlight,
            _accountStatusMessage,
            L10n.L("account/signed_in"),
            L10n.L("account/signing_in"));
        // A profile load error takes precedence over the footer message and is shown only as a
        // generic retry hint.
        ErrorText.Text = _viewModel.AccountProfile.ErrorMessage is null
            ? (_accountStatusMessage ?? string.Empty)
            : L10n.L("account/profile/retry_hint");
        // Empty text collapses the error line so it takes no layout space.
        ErrorText.Visibility = string.IsNullOrEmpty(ErrorText.Text) ? Visibility.Collapsed : Visibility.Visible;
        WeChatSignInButton.IsEnabled = !signedIn && !_signInInFlight;
        GoogleSignInButton.IsEnabled = !signedIn && !_signInInFlight;
        // The phone panel shows only when phone login is offered and _useEmailLogin is false;
        // otherwise the global email panel is shown.
        var showEmailLogin = _loginMethods.Phone && !_useEmailLogin;
        WeChatSignInButton.Visibility = _loginMethods.WeChat ? Visibility.Visible : Visibility.Collapsed;
        GoogleSignInButton.Visibility = _loginMethods.Google ? Visibility.Visible : Visibility.Collapsed;
        LayoutProviderButtons(_loginMethods.WeChat, _loginMethods.Google);
        // One chained assignment keeps the web sign-in button and its separator in the same
        // visibility.
        WebSignInButton.Visibility = WebSignInSeparator.Visibility = _loginMethods.Web
            ? Visibility.Visible : Visibility.Collapsed;
        WebSignInButton.IsEnabled = !signedIn && !_signInInFlight;
        RegionSwitchButton.Visibility = Visibility.Collapsed;
        CredentialModeSelector.Visibility = _loginMethods.Phone ? Visibility.Visible : Visibility.Collapsed;
        PhonePanel.Visibility = showEmailLogin ? Visibility.Visible : Visibility.Collapsed;
        GlobalEmailPanel.Visibility = showEmailLogin ? Visibility.Collapsed : Visibility.Visible;
        PhoneModeButton.IsChecked = showEmailLogin;
        PhoneModeButton.Visibility = _loginMethods.Phone ? Visibility.Visible : Visibility.Collapsed;
        EmailModeButton.IsChecked = !showEmailLogin;
        // Visibility is written only when it actually differs from the wanted value.
        if (HardwareBenefitsText.Visibility != (_viewModel.HasVerifiedPririliaDevice
            ? Visibility.Visible
            : Visibility.Collapsed))
        {
            HardwareBenefitsText.Visibility = _viewModel.HasVerifiedPririliaDevice
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        HardwareBenefitsText.Text = L10n.L("account/membership/hardware_source_connected");
        // The access summary is hidden in authentication-only and purchase-only modes and whenever
        // the site owns membership actions.
        var showAccessSummary = !_authenticationOnly && !_purchaseOnly && !SiteOwnsMembershipActions;
        AccountAccessSummaryExpander.Visibility = showAccessSummary ? Visibility.Visible : Visibility.Collapsed;
        AccountAccessSummaryCard.Visibility = showAccessSummary ? Visibility.Visible : Visibility.Collapsed;
        AccountAccessSummaryText.Text = _viewModel.MembershipStatusDetail;
        AccountHardwareBenefitsText.Visibility = _viewModel.HasProMembership && _viewModel.HasVerifiedPririliaDevice
            ? Visibility.Visible
            : Visibility.Collapsed;
        AccountHardwareBenefitsText.Text = L10n.L("account/membership/hardware_source_connected");
        RenderMembershipSources();
        MembershipSummaryText.Text = "Windows";
        // Any tier other than Pro or Ultra, including new enum values, is labelled FREE.
        var membership = _viewModel.MembershipTier switch
        {
            WindowsMembershipTier.Pro => "PRO",
            WindowsMembershipTier.Ultra => "ULTRA",
            _ => "FREE"
        };
        CurrentPlanText.Text = _viewModel.BrandBadgeText;
        CurrentPlanDetailText.Text = membership;
        // Product price is deliberately rendered in the embedded purchase page.
        // The account surface shows only non-commercial membership state.
        CurrentPlanBenefitText.Text = string.Empty;
        CurrentPlanBenefitText.Visibility = Visibility.Collapsed;
        AccountUpgradePanel.Visibility = !_purchaseOnly && !_authenticationOnly && signedIn
            ? Visibility.Visible : Visibility.Collapsed;
        // The offer mode picks both the section title and the upgrade label, so the two stay
        // consistent for one tier.
        var offerMode = MembershipEntryPolicy.OfferFor(_viewModel.MembershipTier);
        MembershipTitleText.Text = offerMode == MembershipOfferMode.ManageCurrent
            ? L10n.L("account/membership/current_plan")
            : L10n.L("account/membership/devices");
        ChoosePlanLabelText.Text = offerMode == MembershipOfferMode.UpgradeToUltra
            ? L10n.L("account/membership/upgrade_ultra_cta")
            : L10n.L("account/membership/upgrade_cta");
        RestoreMembershipButton.IsEnabled = signedIn && !_membershipSyncInFlight;
        PlanCatalogPanel.Visibility = Visibility.Collapsed;
        BuyProButton.Visibility = Visibility.Collapsed;
        BuyProButton.IsEnabled = false;
        WebStoreFallbackPanel.Visibility = Visibility.Collapsed;
        WebStoreFallbackButton.IsEnabled = _membershipLinks is not null && !_checkoutInFlight && !_signInInFlight;
        var trialEntry = MembershipEntryPolicy.TrialEntry(
            _viewModel.HasProMembership,
            signedIn);
        TrialOfferPanel.Visibility = trialEntry is not null ? Visibility.Visible : Visibility.Collapsed;
        // A null trial policy or a disabled one falls back to the gift-check text; only an enabled
        // explicit_claim policy gets the claim wording.
        var trialActionText = _trialPolicy is { Enabled: true, StartEvent: "explicit_claim" }
            ? L10n.L("membership/trial/claim_cta")
            : L10n.L("account/membership/gift_check");
        StartCardTrialButton.Content = trialActionText;
        ProTrialTitleText.Text = trialActionText;
        // For example, an enabled policy with StartEvent "first_activation" and Days 7 formats the
        // activation terms with 7, and an unrecognised StartEvent uses the duration terms instead.
        ProTrialTermsText.Text = _trialPolicy is { } trial
            ? (!trial.Enabled
                ? L10n.L("pro/trial_disabled_terms")
                : trial.StartEvent switch
                {
                    "explicit_claim" => L10n.L("membership/trial/explicit_explanation"),
                    "first_activation" => string.Format(
                        L10n.L("pro/trial_activation_terms"), trial.Days),
                    _ => string.Format(L10n.L("pro/trial_duration_terms"), trial.Days),
                })
            : L10n.L("account/membership/gift_unknown_terms");
        // The helper renders run after the fields above are set, because some of them read
        // controls assigned earlier in this method.
        RenderTrialQualification();
        MembershipButton.IsEnabled = signedIn && _membershipLinks is not null;
        RenderSelectedPlan();
        RenderMembershipMetadata();
        RenderAccountMembershipLine();
        UpdateCurrentPlanDetailVisibility();
        if (_purchaseOnly) RenderAccountMembershipVisuals(null);
        RenderProSections();
        RenderReferralEntries();
        // Without a profile that matches the session, identity fields show placeholders and the
        // avatar is reset so no other account's data stays visible.
        if (visibleProfile is null)
        {
            DisplayNameText.Text = signedIn ? L10n.L("account/dialog_title") : L10n.L("account/signing_in");
            RegionText.Text = MemberCodeText.Text = EmailText.Text = "-";
            RenderIdentity(null, signedIn);
            // A profile from another account (or stale memory) must not leak.
            UpdateAvatar(null);
            return;
        }
        DisplayNameText.Text = visibleProfile.DisplayName;
        // A blank or whitespace member code shows the pending label instead.
        MemberCodeText.Text = string.IsNullOrWhiteSpace(visibleProfile.MemberCode) ? L10n.L("account/profile/member_code_pending") : visibleProfile.MemberCode;
        EmailText.Text = visibleProfile.UserFacingEmail ?? L10n.L("account/profile/email_unbound");
        // Only "cn" (any case) maps to the China region label; every other HomeRegion value is
        // shown as global.
        RegionText.Text = visibleProfile.HomeRegion.Equals("cn", StringComparison.OrdinalIgnoreCase) ? L10n.L("account/region_cn") : L10n.L("account/region_global");
        RenderIdentity(visibleProfile, signedIn);
        UpdateAvatar(visibleProfile);
    }

    /// <summary>
    /// Hides the plan detail when it is blank or repeats the title ignoring case and surrounding
    /// spaces, e.g. title "PRO" and detail " pro " leaves it collapsed.
    /// </summary>
    private void UpdateCurrentPlanDetailVisibility()
    {
        var title = CurrentPlanText.Text?.Trim();
        var detail = CurrentPlanDetailText.Text?.Trim();
        CurrentPlanDetailText.Visibility = string.IsNullOrWhiteSpace(detail) ||
            string.Equals(title, detail, StringComparison.OrdinalIgnoreCase)
            ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnAccountUpgradeClick(object sender, RoutedEventArgs e)
    {
        // The upgrade entry exists only in the full account view, so purchase-only and
        // authentication-only dialogs ignore the click.
        if (_isClosed || _purchaseOnly || _authenticationOnly) return;
        // The flag is set before Hide so it is already in place when the dialog finishes closing.
        MembershipComparisonRequested = true;
        Hide();
    }
    // Avatar loading is part of Profile rendering, not a status-bar side effect.
    // A failed/absent image falls back to initials.
    private void UpdateAvatar(AccountProfile? profile)
    {
        var avatarUri = profile?.AvatarUri;
        // The identity joins account ID and absolute URI, so the same image URL under a different
        // account still reloads; with no avatar the identity is null.
        var sourceIdentity = avatarUri is null ? null : profile!.AccountId + "|" + avatarUri.AbsoluteUri;
        // An unchanged identity, including null followed by null, skips the reload and the flicker
        // it would cause.
        if (sourceIdentity == _avatarIdentity) return;
        _avatarIdentity = sourceIdentity;
        _avatarSource = null;
        AvatarImage.Source = null;
        // The initials fallback stays visible until the new image confirms it opened.
        AvatarFallback.Visibility = Visibility.Visible;
        if (avatarUri is null) return;
        // Keep the exact source on this window so stale image events are ignored.
        var image = new BitmapImage();
        _avatarSource = image;
        // Both handlers compare against _avatarSource, so a late event from an image that has
        // since been replaced cannot toggle the fallback.
        image.ImageOpened += (_, _) =>
        {
            if (!_isClosed && ReferenceEquals(_avatarSource, image))
                AvatarFallback.Visibility = Visibility.Collapsed;
        };
        image.ImageFailed += (_, _) =>
        {
            if (!_isClosed && ReferenceEquals(_avatarSource, image))
                AvatarFallback.Visibility = Visibility.Visible;
        };
        AvatarImage.Source = image;
        // UriSource is set last, after the handlers are attached and the image is placed in the
        // control, so opening or failing during the load is observed.
        image.UriSource = avatarUri;
    }

    private void SwitchRegion(AccountRegion region)
    {
        // Region changes are refused while a sign-in or checkout is running, and leave the current
        // state untouched.
        if (_isClosed || _signInInFlight || _checkoutInFlight) return;
        // When the view model rejects the switch, only an error is shown and no local state is
        // reset.
        if (!_viewModel.SwitchAccountRegion(region))
        {
            ErrorText.Text = L10n.L("account/region_switch_failed");
            ErrorText.Visibility = Visibility.Visible;
            return;
        }
        // Bumping the email-code generation sets apart code requests made before the switch from
        // later ones; the endpoint and address bound to the old region are cleared.
        _emailCodeRequestGeneration++;
        _emailCodeEndpoint = null;
        _emailCodeAddress = null;
        EmailTextBox.IsEnabled = true;
        EmailCodeTextBox.Text = "";
        EmailCodePanel.Visibility = Visibility.Collapsed;
        EmailStatusText.Visibility = Visibility.Collapsed;
        SendEmailCodeButton.IsEnabled = true;
        SetEmailCodeRequestVisual(false);
        // A pending action bound to another region is discarded.
        if (_pendingRegion is { } pendingRegion && pendingRegion != region)
        {
            _pendingAction = PendingMembershipAction.None;
            _pendingPlanId = null;
            _pendingGiftPolicy = null;
            _pendingRegion = null;
        }
        // Links can be null for a region, which disables both the membership and buy buttons.
        _membershipLinks = MembershipPortalLinks.TryForRegion(
            _viewModel.AccountEndpoint.Region, UseStagingPortal);
        MembershipButton.IsEnabled = _membershipLinks is not null;
        BuyProButton.IsEnabled = _membershipLinks is not null;
        // The catalog reset clears _trialPolicy first, and the policy refresh that follows then
        // loads it again for the new region.
        ConfigurePlanCatalog();
        _ = RefreshTrialPolicyAsync();
        // Region switching configures the cache but the UI renders from its
        // backing fields. Expire immediately; the async refresh may arrive later.
        _membershipSummary = null;
        // Bumping the generation together with clearing the summary marks any membership render
        // already in flight as belonging to the old region.
        Interlocked.Increment(ref _membershipRenderGeneration);
        ErrorText.Visibility = Visibility.Collapsed;
        RenderProfile();
    }

    private bool PrepareLoginEntry(AccountRegion region)
    {
        // Returns false when the switch was refused, for example while sign-in or checkout is
        // running or the view model rejected it.
        if (_viewModel.AccountEndpoint.Region != region) SwitchRegion(region);
        return _viewModel.AccountEndpoint.Region == region;
    }

    private void PresentTrialCelebrationIfNeeded()
    {
        var summary = _membershipSummary;
        var accountId = _viewModel.CurrentAccountId;
        // Product copy is local and immutable. Never place server-controlled
        // or free-form membership text in this celebration surface.
        if (!CurrentSummaryTrusted
            || !_viewModel.HasProMembership
            || summary is null
            || string.IsNullOrWhiteSpace(accountId)
            || !string.Equals(summary.EffectiveTier, "pro", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        // Any of source kind, plan ID or status containing "trial" in any case marks the
        // membership as a trial, e.g. a PlanId of "pro_trial" qualifies.
        var isTrial = new[] { summary.Source?.Kind, summary.Plan?.PlanId, summary.Status }
            .Any(value => value?.Contains("trial", StringComparison.OrdinalIgnoreCase) == true);
        if (!isTrial) return;
        // The key is per account and per trial, built from the start date, else the end date, else
        // the literal "active".
        var trialIdentity = summary.StartedAt ?? summary.ValidUntil ?? "active";
        var key = $"TrialCelebration.v1.{accountId}.{trialIdentity}";
        // The flag is saved before the panel is shown, so each key shows the celebration at most
        // once, even across restarts.
        if (AppSettings.Instance.Get(key, false)) return;
        AppSettings.Instance.Set(key, true);
        // When the end date cannot be formatted, the until line is hidden rather than showing raw
        // text.
        if (TryFormatDate(summary.ValidUntil, out var until))
        {
            TrialCelebrationUntilText.Text = L10n.L("trial_celebration/until")
                .Replace("%@", until, StringComparison.Ordinal);
            TrialCelebrationUntilText.Visibility = Visibility.Visible;
        }
        else TrialCelebrationUntilText.Visibility = Visibility.Collapsed;
        TrialCelebrationPanel.Visibility = Visibility.Visible;
    }

    private void OnTrialCelebrationStartClick(object sender, RoutedEventArgs e)
    {
        TrialCelebrationPanel.Visibility = Visibility.Collapsed;
    }

    private void OnPhoneModeClick(object sender, RoutedEventArgs e)
    {
        // Phone mode is also refused when phone login isn't offered, and both mode switches are
        // blocked while a sign-in or code request is in flight.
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
    /// Clears plans, trial policy and selection and hides the purchase controls; the trial offer
    /// panel is shown only to accounts without Pro membership.
    /// </summary>
    private void ConfigurePlanCatalog()
    {
        // The account center no longer renders plan, coupon, or price comparison.
        // Commercial presentation remains server-owned and is opened explicitly
        // through the embedded or system purchase surface.
        _plans = [];
        _trialPolicy = null;
        _selectedPlan = null;
        PlanCatalogPanel.Visibility = Visibility.Collapsed;
        BuyProButton.IsEnabled = false;
        TrialOfferPanel.Visibility = _viewModel.HasProMembership
            ? Visibility.Collapsed : Visibility.Visible;
    }
}
