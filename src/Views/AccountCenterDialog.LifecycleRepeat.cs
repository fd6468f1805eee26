/*
 * Builds, wires and tears down the account dialog, which runs in one of two layouts. The
 * constructor rearranges the XAML panels, and the choice depends on whether it runs in
 * purchase-only mode. It then fills in localized text, reads the login and membership settings,
 * and subscribes to view-model and app events. The Loaded handler runs once and refreshes
 * membership and trial state in a fixed order. In purchase-only mode it can then resume a purchase
 * that was pending or reconcile a web purchase. Property-change handlers send their work through
 * the captured dispatcher and re-render. Dispose is idempotent: it unhooks every subscription,
 * cancels tokens and bumps the render generation counters.
 */
using System.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;

namespace SelvoNor.Views;

#pragma warning disable CA1416

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    private Border[] _tierOverviewCards = Array.Empty<Border>();
    private string _proSection = "website";
    /// <summary>
    /// Empty transition set that ApplyCelebrationMotion swaps in when reduced motion is on, so the
    /// celebration panel animates nothing.
    /// </summary>
    private readonly TransitionCollection _noCelebrationMotionTransitions = new();
    private Entitlement.ProPlanOption[] _plans = Array.Empty<Entitlement.ProPlanOption>();
    private string _selectedPlanTier = "pro";
    /// <summary>
    /// Cancelled by Dispose; its token is passed to the membership summary refresh on the signed-in
    /// Loaded path.
    /// </summary>
    private readonly CancellationTokenSource _dialogCts = new();

    public AccountCenterDialog(
        XamlRoot xamlRoot,
        ViewModels.MainViewModel viewModel,
        bool reconcilePurchaseOnLoad = false,
        CoreLogic.PurchaseCompletionCallback? purchaseCompletionCallback = null,
        bool purchaseOnly = false,
        string? featureMessage = null,
        bool authenticationOnly = false,
        ProAuthenticationRequest? continuation = null,
        CoreLogic.WindowsMembershipTier? planFocus = null)
    {
        // Must run first, because every named element used below is created here.
        InitializeComponent();
        _planFocus = planFocus;
        XamlRoot = xamlRoot;
        _ownerRoot = xamlRoot;
        _purchaseOnly = purchaseOnly;
        _authenticationOnly = authenticationOnly;
        // The celebration panel is detached first so that each branch can insert it into its new
        // parent; a XAML element cannot have two parents at once.
        SignedInPanel.Children.Remove(TrialCelebrationPanel);
        // Purchase-only mode drops both sign-in panels and moves the membership card and
        // celebration panel into the Pro surface. Inserting the intro at index 0 last gives the
        // final order: intro, card, celebration.
        if (purchaseOnly)
        {
            SignedInPanel.Children.Remove(CurrentMembershipCard);
            AccountSurfaceRoot.Children.Remove(SignedOutPanel);
            AccountSurfaceRoot.Children.Remove(SignedInPanel);
            ProSurfaceContent.Children.Insert(0, CurrentMembershipCard);
            ProSurfaceContent.Children.Insert(1, TrialCelebrationPanel);
            TextBlock compareIntro = new()
            {
                Text = Helpers.L10n.L("membership/compare/intro"),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap
            };
            AutomationProperties.SetAutomationId(compareIntro, "MembershipCompareIntro");
            ProSurfaceContent.Children.Insert(0, compareIntro);
        }
        else
        {
            // Remove-then-insert puts the card at index 1. Inserting the celebration panel at
            // index 1 afterwards pushes the card to index 2, so the celebration panel sits
            // directly above the card.
            SignedInPanel.Children.Remove(CurrentMembershipCard);
            SignedInPanel.Children.Insert(1, CurrentMembershipCard);
            SignedInPanel.Children.Remove(AccountUpgradePanel);
            CurrentMembershipStack.Children.Add(AccountUpgradePanel);
            SignedInPanel.Children.Insert(1, TrialCelebrationPanel);
            AccountSurfaceRoot.Children.Remove(MembershipPanel);
            AccountSurfaceRoot.Children.Remove(TrialCelebrationPanel);
        }
        // A continuation carries an earlier sign-in's intent into this dialog. The flags are
        // checked in priority order: trial eligibility check, then trial, then web store, with
        // BuyPro as the fallback.
        if (continuation is not null)
        {
            _continuationEpoch = continuation.LoginEpoch;
            _pendingAction = continuation.CheckTrialEligibility ? PendingMembershipAction.TrialCheck :
                                 continuation.Trial ? PendingMembershipAction.BeginTrial :
                                 continuation.WebStore ? PendingMembershipAction.WebStore : PendingMembershipAction.BuyPro;
            _pendingRegion = continuation.Region;
            _pendingGiftPolicy = continuation.TrialPolicy;
            _pendingPlanId = continuation.PlanId;
        }
        CancelQrButton.Content = Helpers.L10n.L("common/cancel");
        RetryQrButton.Content = Helpers.L10n.L("trial/retry");
        OpenQrInBrowserButton.Content = Helpers.L10n.L("account/sign_in/web");
        Title = purchaseOnly ? Helpers.L10n.L("membership/compare/title") : Helpers.L10n.L("account/dialog_title");
        CloseButtonText = Helpers.L10n.L("common/close");
        SignInBackButton.Content = Helpers.L10n.L("account/buy/pro");
        ContinueTitleText.Text = Helpers.L10n.L("account/continue_title");
        ContinueSubtitleText.Text = Helpers.L10n.L("account/continue_subtitle");
        PhoneLabelText.Text = Helpers.L10n.L("account/phone_hint");
        PhoneModeButton.Content = Helpers.L10n.L("account/profile/phone");
        EmailModeButton.Content = Helpers.L10n.L("account/email/label");
        SendPhoneCodeLabelText.Text = Helpers.L10n.L("account/login/continue");
        VerifyPhoneCodeLabelText.Text = Helpers.L10n.L("account/email/verify");
        PhoneCodeTextBox.PlaceholderText = Helpers.L10n.L("account/email/code_placeholder");
        ApplySignInStandardText();
        EmailLabelText.Text = Helpers.L10n.L("account/email/label");
        CurrentMembershipLabelText.Text = Helpers.L10n.L("account/membership/current_plan");
        AccountUpgradeButton.Content = Helpers.L10n.L("pro_dialog/compare_plans");
        BuyProButton.Content = Helpers.L10n.L("account/buy/pro");
        WebStoreFallbackButton.Content = Helpers.L10n.L("pro/web_store_open");
        WebStoreFallbackHintText.Text = Helpers.L10n.L("pro/web_store_hint");
        ProExperienceTitleText.Text = Helpers.L10n.L("pro/experience_title");
        ProVisualBenefitsText.Text = Helpers.L10n.L("membership/page/scope");
        ProCreationBenefitsText.Text = Helpers.L10n.L("windows/tiers/legacy");
        ProTrialTitleText.Text = Helpers.L10n.L("account/membership/gift_check");
        ProTrialTermsText.Text = Helpers.L10n.L("account/membership/gift_unknown_terms");
        ProPurchaseTermsText.Text = Helpers.L10n.L("pro/purchase_terms");
        SendEmailCodeLabelText.Text = Helpers.L10n.L("account/login/continue");
        EmailTextBox.PlaceholderText = Helpers.L10n.L("account/email/placeholder");
        EmailAutoCreateNoteText.Text = Helpers.L10n.L("account/auto_create_note");
        PhoneTextBox.PlaceholderText = Helpers.L10n.L("windows/account/phone_placeholder");
        PhoneAutoCreateNoteText.Text = Helpers.L10n.L("account/phone_auto_create_note");
        AutomationProperties.SetName(EmailModeButton, Helpers.L10n.L("account/email/label"));
        AutomationProperties.SetName(PhoneModeButton, Helpers.L10n.L("account/profile/phone"));
        AutomationProperties.SetName(EmailTextBox, Helpers.L10n.L("account/email/placeholder"));
        AutomationProperties.SetName(PhoneTextBox, Helpers.L10n.L("account/phone_hint"));
        EmailCodeTextBox.PlaceholderText = Helpers.L10n.L("account/email/code_placeholder");
        VerifyEmailCodeLabelText.Text = Helpers.L10n.L("account/email/verify");
        EmailPasswordBox.PlaceholderText = Helpers.L10n.L("account/password/placeholder");
        PasswordSignInLabelText.Text = Helpers.L10n.L("account/password/submit");
        RenderEmailPasswordMode();
        SignInOrText.Text = Helpers.L10n.L("account/sign_in/or");
        WeChatSignInButton.Content = Helpers.L10n.L("account/continue_wechat");
        GoogleSignInButton.Content = Helpers.L10n.L("account/sign_in/google");
        WebSignInButton.Content = Helpers.L10n.L("account/sign_in/web");
        WebSignInHintText.Text = Helpers.L10n.L("account/sign_in/web_hint");
        QrScanHintText.Text = Helpers.L10n.L("account/wechat/scan_hint");
        ToolTipService.SetToolTip(AvatarButton, Helpers.L10n.L("account/avatar/edit_hint"));
        AutomationProperties.SetName(AvatarButton, Helpers.L10n.L("account/avatar/edit_hint"));
        SignedInStatusText.Text = Helpers.L10n.L("account/signed_in");
        PririliaIdLabelText.Text = Helpers.L10n.L("account/profile/pririlia_id");
        ProfileEmailLabelText.Text = Helpers.L10n.L("account/profile/email");
        // A single header line that lists the three identity labels, separated by " · ".
        AccountIdentityDetailsHeaderText.Text = string.Join(" · ",
            Helpers.L10n.L("account/profile/pririlia_id"),
            Helpers.L10n.L("account/profile/email"),
            Helpers.L10n.L("account/profile/phone"));
        ProfileRegionLabelText.Text = Helpers.L10n.L("account/profile/region");
        RefreshProfileButton.Content = Helpers.L10n.L("account/refresh");
        AccountAccessSummaryHeaderText.Text = Helpers.L10n.L("windows/tiers/sources");
        LogoutButton.Content = ConfirmLogoutButton.Content = Helpers.L10n.L("account/sign_out");
        CancelLogoutButton.Content = Helpers.L10n.L("common/cancel");
        LogoutConfirmTitleText.Text = Helpers.L10n.L("account/sign_out_confirm/title");
        LogoutConfirmMessageText.Text = Helpers.L10n.L("account/sign_out_confirm/message");
        MembershipTitleText.Text = Helpers.L10n.L("account/membership/devices");
        // A non-blank caller-supplied feature message replaces the default web note.
        MembershipWebNoteText.Text = string.IsNullOrWhiteSpace(featureMessage) ? Helpers.L10n.L("account/membership/web_note") : featureMessage;
        RestoreMembershipButton.Content = Helpers.L10n.L("pro_dialog/restore_cta");
        MembershipButton.Content = Helpers.L10n.L("account/membership/manage_cta");
        RetryPlanCatalogButton.Content = Helpers.L10n.L("trial/retry");
        StartCardTrialButton.Content = Helpers.L10n.L("account/membership/trial_check_cta");
        CheckoutUnavailableText.Text = Helpers.L10n.L("account/store/product_unavailable");
        MembershipStatusLabelText.Text = Helpers.L10n.L("account/membership/status_label");
        MembershipSourceLabelText.Text = Helpers.L10n.L("account/membership/source");
        LinkAccessLabelText.Text = Helpers.L10n.L("account/link_access/title");
        LinkAccessTimingLabelText.Text = Helpers.L10n.L("account/link_access/valid_until");
        LinkAccessNoteText.Text = Helpers.L10n.L("account/link_access/registration_trial_note");
        ChoosePlanLabelText.Text = Helpers.L10n.L("account/membership/upgrade_cta");
        MonthlyPlanLabelText.Text = Helpers.L10n.L("account/store/monthly");
        QuarterlyPlanLabelText.Text = Helpers.L10n.L("account/store/quarterly");
        AnnualPlanLabelText.Text = Helpers.L10n.L("account/store/annual") + " · " + Helpers.L10n.L("pro_dialog/recommended");
        TrialCelebrationTitleText.Text = Helpers.L10n.L("trial_celebration/title");
        TrialCelebrationSubtitleText.Text = Helpers.L10n.L("trial_celebration/subtitle");
        TrialCelebrationFeaturesText.Text = Helpers.L10n.L("trial_celebration/features");
        TrialCelebrationNoCardText.Text = Helpers.L10n.L("trial_celebration/no_card");
        TrialCelebrationStartButton.Content = Helpers.L10n.L("trial_celebration/start");
        _viewModel = viewModel;
        // The login methods depend on the market region. Email entry is shown first only when that
        // policy's default credential is Email.
        _loginMethods = CoreLogic.AccountLoginPresentationPolicy.ForMarket(viewModel.LoginMarketRegion);
        _useEmailLogin = CoreLogic.AccountLoginPresentationPolicy.DefaultCredential(_loginMethods) ==
                         CoreLogic.AccountCredentialMethod.Email;
        _purchaseCompletionCallback = purchaseCompletionCallback;
        // Baseline login epoch. OnProfileChanged compares against it to detect an account switch.
        // It is null when the token provider cannot capture an epoch.
        _membershipProfileEpoch = CaptureLoginEpoch();
        // Reconciliation runs on load if any of three things holds: the caller asked for it, the
        // app has a pending reconciliation for this account, or a purchase flight is in progress.
        _reconcilePurchaseOnLoad = reconcilePurchaseOnLoad || App.HasPendingPurchaseReconciliation(viewModel.CurrentAccountId) || viewModel.CurrentPurchaseFlight is not null;
        // Links can be null for the region. In that case the Manage and Buy Pro buttons are
        // disabled below.
        _membershipLinks = Entitlement.MembershipPortalLinks.TryForRegion(viewModel.AccountEndpoint.Region, UseStagingPortal);
        // Dispatcher of the constructing UI thread. The event handlers use it to get back onto
        // that thread.
        _dispatcher = DispatcherQueue.GetForCurrentThread();
        // Keeps the XAML-defined transitions so that ApplyCelebrationMotion can restore them when
        // reduced motion is turned off.
        _celebrationMotionTransitions = TrialCelebrationPanel.Transitions;
        ApplyCelebrationMotion();
        _viewModel.PropertyChanged += OnMotionChanged;
        // Closing the dialog disposes it. Dispose guards on _isClosed, so a repeated Close or an
        // explicit Dispose does nothing the second time.
        Closed += (_, _) => Dispose();
        MembershipButton.IsEnabled = _membershipLinks is not null;
        BuyProButton.IsEnabled = _membershipLinks is not null;
        _viewModel.PropertyChanged += OnEntitlementChanged;
        _viewModel.TrialFlow.StateChanged += OnAuthenticationPhaseChanged;
        ConfigureProWebsite();
        ConfigureTierPreview();
        ConfigurePlanCatalog();
        RenderProfile();
        // The columns are recomputed from the scroll viewer's new width. After close this is
        // skipped, because the controls may already be torn down.
        AccountContentScrollViewer.SizeChanged += (_, args) =>
        {
            if (!_isClosed)
                UpdateContentColumns(args.NewSize.Width);
        };
        UpdatePresentationBounds();
        // _hasLoaded makes this body run only on the first Loaded. The profile and purchase
        // handlers are removed before being added, so they can never be attached twice. The
        // owner-root subscription made here is undone in Dispose.
        Loaded += async (_, _) =>
        {
            if (_isClosed || _hasLoaded)
                return;
            _hasLoaded = true;
            _ownerRoot.Changed += OnOwnerRootChanged;
            UpdatePresentationBounds();
            _viewModel.AccountProfile.PropertyChanged -= OnProfileChanged;
            _viewModel.AccountProfile.PropertyChanged += OnProfileChanged;
            App.PurchaseCompleted -= OnPurchaseCompleted;
            App.PurchaseCompleted += OnPurchaseCompleted;
            _ = RefreshSignInGiftNoteAsync();
            // A stored token without a signed-in profile means the profile has not been fetched
            // yet. The refresh is started without awaiting it.
            string token = _viewModel.AccessTokenProvider.AccessToken;
            if (!string.IsNullOrEmpty(token) && !_viewModel.AccountProfile.IsSignedIn)
                _ = _viewModel.RefreshAccountProfileAsync();
            // In the normal account mode, the summary and trial refreshes run only for a signed-in
            // account, and never in authentication-only mode. Nothing else runs on load.
            if (!_purchaseOnly)
            {
                if (!_authenticationOnly && _viewModel.CurrentAccountId is not null)
                {
                    await RefreshMembershipSummaryAsync(_dialogCts.Token);
                    await RefreshAccountTrialAsync();
                }
                return;
            }

            // Trial status starts first and runs while the policy is awaited. It is awaited only
            // after the summary, so all three are done before any purchase step. A pending action
            // takes priority over reconciling a web purchase.
            Task qualificationRefresh = RefreshTrialStatusAsync();
            await RefreshTrialPolicyAsync();
            // The dialog may have closed during the policy fetch. In that case the remaining
            // refreshes and purchase steps are skipped.
            if (_isClosed)
                return;
            await RefreshMembershipSummaryAsync();
            await qualificationRefresh;
            if (_pendingAction != PendingMembershipAction.None)
                await ResumePendingPurchaseAfterAuthenticationAsync();
            else if (_reconcilePurchaseOnLoad)
                await ReconcileCompletedWebPurchaseAsync();
        };
    }

    /// <summary>
    /// Idempotent teardown. It wipes the hardware claim consent and code, cancels the dialog and
    /// sign-in tokens, and clears the QR surface. It then detaches every handler attached in the
    /// constructor or in Loaded.
    /// </summary>
    public void Dispose()
    {
        if (_isClosed)
            return;
        _isClosed = true;
        ClearHardwareClaimConsent();
        HardwareClaimCode.Password = "";
        _ownerRoot.Changed -= OnOwnerRootChanged;
        _dialogCts.Cancel();
        _signInAttemptCts?.Cancel();
        ClearQrSurface();
        // A failure while closing the QR web view is logged by exception type only, so the rest of
        // the teardown still runs.
        try
        {
            WeChatQrWebView.Close();
        }
        catch (Exception ex)
        {
            Helpers.Logger.Log("Account", "Inline QR cleanup deferred type=" + ex.GetType().Name);
        }
        _viewModel.PropertyChanged -= OnMotionChanged;
        _viewModel.PropertyChanged -= OnEntitlementChanged;
        _viewModel.TrialFlow.StateChanged -= OnAuthenticationPhaseChanged;
        _viewModel.AccountProfile.PropertyChanged -= OnProfileChanged;
        App.PurchaseCompleted -= OnPurchaseCompleted;
        // Bumping both generation counters atomically sets them to new values after close.
        Interlocked.Increment(ref _membershipRenderGeneration);
        Interlocked.Increment(ref _catalogRenderGeneration);
    }

    private void OnOwnerRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
    {
        if (!_isClosed)
            UpdatePresentationBounds();
    }

    /// <summary>
    /// Sizes the dialog for the owner window. The preferred width is 840 in purchase-only mode and
    /// 540 otherwise, with a preferred height of 640. Once the viewer has been measured, the
    /// narrower of its actual width and the layout width drives the columns. For example, a layout
    /// width of 700 with an actual width of 620 gives 620: the plan cards go side by side (620 ≥
    /// 540), but the tier overview stays narrow (620 &lt; 680).
    /// </summary>
    private void UpdatePresentationBounds()
    {
        CoreLogic.DesktopDialogLayout layout = CoreLogic.DesktopDialogLayout.ForViewport(
            _ownerRoot.Size.Width, _ownerRoot.Size.Height, _purchaseOnly ? 840 : 540, 640);
        AccountContentScrollViewer.Width = double.NaN;
        AccountContentScrollViewer.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        AccountContentScrollViewer.MaxHeight = layout.ContentHeight;
        AccountContentScrollViewer.MaxWidth = layout.ContentWidth;
        AccountSurfaceRoot.MaxWidth = layout.ContentWidth;
        AccountSurfaceRoot.Width = double.NaN;
        Helpers.DialogSizer.Apply(this, layout);
        UpdateContentColumns(AccountContentScrollViewer.ActualWidth > 0
            ? Math.Min(layout.ContentWidth, AccountContentScrollViewer.ActualWidth)
            : layout.ContentWidth);
    }

    private void UpdateContentColumns(double availableWidth)
    {
        // The credential and provider columns are always stacked in rows 0 and 1, each spanning
        // both columns, whatever the width.
        Grid.SetRow(CredentialEntryColumn, 0);
        Grid.SetColumn(CredentialEntryColumn, 0);
        Grid.SetColumnSpan(CredentialEntryColumn, 2);
        Grid.SetRow(ProviderEntryColumn, 1);
        Grid.SetColumn(ProviderEntryColumn, 0);
        Grid.SetColumnSpan(ProviderEntryColumn, 2);
        // At 540 or more, the three plan cards share row 0 in columns 0–2. Below that, each card
        // takes its own row (0–2) in column 0 and spans 3 columns.
        bool wide = availableWidth >= 540;
        Border[] planCards = { MonthlyPlanCard, QuarterlyPlanCard, AnnualPlanCard };
        for (int index = 0; index < planCards.Length; index++)
        {
            Grid.SetColumn(planCards[index], wide ? index : 0);
            Grid.SetRow(planCards[index], wide ? 0 : index);
            Grid.SetColumnSpan(planCards[index], wide ? 1 : 3);
        }
        UpdateTierOverviewColumns(availableWidth >= 680);
    }

    /// <summary>
    /// Picks the empty or the saved transition set from the view model's effective reduce-motion
    /// flag. It does nothing after close.
    /// </summary>
    private void ApplyCelebrationMotion()
    {
        if (_isClosed)
            return;
        TrialCelebrationPanel.Transitions = _viewModel.EffectiveReduceMotion
            ? _noCelebrationMotionTransitions
            : _celebrationMotionTransitions;
    }

    /// <summary>
    /// Ignores every other property. On the UI thread it applies the change at once; from any other
    /// thread it queues the change on the captured dispatcher.
    /// </summary>
    private void OnMotionChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != "EffectiveReduceMotion")
            return;
        if (_dispatcher.HasThreadAccess)
        {
            ApplyCelebrationMotion();
            return;
        }
        _dispatcher.TryEnqueue(ApplyCelebrationMotion);
    }

    /// <summary>
    /// Only these membership-related properties trigger a re-render. The work is always queued,
    /// even on the UI thread, and it re-checks _isClosed when it runs.
    /// </summary>
    private void OnEntitlementChanged(object? sender, PropertyChangedEventArgs e)
    {
        bool relevant = e.PropertyName is "HasProMembership"
            or "UsesMembershipV2"
            or "ProMembershipStatus"
            or "MembershipTier"
            or "MembershipStatusDetail"
            or "HasVerifiedPririliaDevice"
            or "MembershipSources"
            or "MembershipSourceDetails"
            or "VerifiedMembershipQuotaDetail"
            or "PublishedMembershipFeatures"
            or "HardwareMembershipDetail";
        if (!relevant)
            return;
        _dispatcher.TryEnqueue(() =>
        {
            if (!_isClosed)
            {
                ConfigureTierPreview();
                RenderProfile();
            }
        });
    }

    /// <summary>
    /// Any profile property change re-renders the profile. If the login epoch differs from the
    /// stored one, the cached summary and trial state are reset first and both generation counters
    /// are bumped. A refresh is started only when the new epoch is non-null, so signing out clears
    /// the state without fetching anything.
    /// </summary>
    private void OnProfileChanged(object? sender, PropertyChangedEventArgs e)
    {
        _dispatcher.TryEnqueue(() =>
        {
            if (_isClosed)
                return;
            Entitlement.AccountLoginEpoch? epoch = CaptureLoginEpoch();
            bool accountChanged = epoch != _membershipProfileEpoch;
            if (accountChanged)
            {
                _membershipProfileEpoch = epoch;
                _membershipSummary = null;
                _canApplySummaryPlanDisplayName = false;
                Interlocked.Increment(ref _membershipRenderGeneration);
                MembershipStatusText.Visibility = Visibility.Collapsed;
                TrialCelebrationPanel.Visibility = Visibility.Collapsed;
                _accountTrialStatus = null;
                _trialStatusEpoch = null;
                Interlocked.Increment(ref _trialStatusGeneration);
                _trialStatusBusy = false;
            }
            RenderProfile();
            if (accountChanged && epoch is not null)
            {
                _ = RefreshMembershipSummaryAsync();
                _ = RefreshTrialStatusAsync();
            }
        });
    }

    /// <summary>
    /// Returns null when the token provider does not implement the epoch guard, or when it declines
    /// to capture an epoch. Callers treat null as having no current login.
    /// </summary>
    private Entitlement.AccountLoginEpoch? CaptureLoginEpoch()
    {
        if (_viewModel.AccessTokenProvider is not Entitlement.IAccountLoginEpochGuard guard ||
            !guard.TryCaptureLoginEpoch(out Entitlement.AccountLoginEpoch epoch))
            return null;
        return epoch;
    }

    /// <summary>
    /// Hide closes the dialog, which raises Closed and so runs Dispose through the handler
    /// registered in the constructor.
    /// </summary>
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Hide();
    }
}
