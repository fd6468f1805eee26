/*
 * Builds and tears down the account and membership dialog. The constructor moves XAML panels into
 * one of two layouts: a plan-comparison layout for purchase-only use, or the signed-in account
 * layout. It then localizes text, records any pending sign-in continuation, subscribes to
 * view-model and app events, and defers network refreshes to the first Loaded event. Dispose runs
 * from Closed; it sets _isClosed, cancels tokens, detaches the same handlers, and bumps the render
 * generations so detached async work can drop its results. Layout follows the owner XamlRoot size
 * and the scroll viewer width, and view-model events are marshalled through the dispatcher
 * captured at construction.
 */
namespace SelvoNor.Views;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.System;
using WinRT.Interop;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{

    /// <summary>
    /// The flags shape both layout and load behavior. purchaseOnly picks the comparison layout and
    /// its own load sequence. authenticationOnly skips the membership refresh on load. A non-null
    /// continuation restores the purchase or trial step that was interrupted for sign-in.
    /// </summary>
    public AccountCenterDialog(
        XamlRoot xamlRoot,
        MainViewModel viewModel,
        bool reconcilePurchaseOnLoad = false,
        PurchaseCompletionCallback? purchaseCompletionCallback = null,
        bool purchaseOnly = false,
        string? featureMessage = null,
        bool authenticationOnly = false,
        ProAuthenticationRequest? continuation = null,
        WindowsMembershipTier? planFocus = null)
    {
        InitializeComponent();
        _planFocus = planFocus;
        XamlRoot = xamlRoot;
        _ownerRoot = xamlRoot;
        _purchaseOnly = purchaseOnly;
        _authenticationOnly = authenticationOnly;
        // A XAML element can have only one parent, so the celebration panel is detached here
        // before either branch reinserts it elsewhere.
        SignedInPanel.Children.Remove(TrialCelebrationPanel);
        if (purchaseOnly)
        {
            SignedInPanel.Children.Remove(CurrentMembershipCard);
            AccountSurfaceRoot.Children.Remove(AccountSignInCard);
            AccountSurfaceRoot.Children.Remove(SignedInPanel);
            // Insert order matters here. The intro is inserted at index 0 last, so the final order
            // is intro, membership card, celebration panel, then the existing content.
            ProSurfaceContent.Children.Insert(0, CurrentMembershipCard);
            ProSurfaceContent.Children.Insert(1, TrialCelebrationPanel);
            var intro = new TextBlock
            {
                Text = L10n.L("membership/compare/intro")
            }.WithStyle("JDSecondaryParagraphTextStyle");
            AutomationProperties.SetAutomationId(intro, "MembershipCompareIntro");
            ProSurfaceContent.Children.Insert(0, intro);
        }
        else
        {
            // The membership card is moved to index 1, and the celebration panel is then inserted
            // at index 1, which pushes the card to index 2.
            SignedInPanel.Children.Remove(CurrentMembershipCard);
            SignedInPanel.Children.Insert(1, CurrentMembershipCard);
            SignedInPanel.Children.Remove(AccountUpgradePanel);
            CurrentMembershipStack.Children.Add(AccountUpgradePanel);
            SignedInPanel.Children.Insert(1, TrialCelebrationPanel);
            AccountSurfaceRoot.Children.Remove(MembershipPanel);
            AccountSurfaceRoot.Children.Remove(TrialCelebrationPanel);
        }
        if (continuation is not null)
        {
            _continuationEpoch = continuation.LoginEpoch;
            // The flags are checked in a fixed order. For example, a continuation with both Trial
            // and WebStore set becomes Trial, and one with CheckTrialEligibility set wins over all
            // the others. When none are set, it falls back to Purchase.
            _pendingAction = continuation.CheckTrialEligibility
                ? PendingMembershipAction.TrialEligibility
                : continuation.Trial
                    ? PendingMembershipAction.Trial
                    : continuation.WebStore
                        ? PendingMembershipAction.WebStore
                        : PendingMembershipAction.Purchase;
            _pendingRegion = continuation.Region;
            _pendingGiftPolicy = continuation.TrialPolicy;
            _pendingPlanId = continuation.PlanId;
        }
        CancelQrButton.Content = L10n.L("common/cancel");
        RetryQrButton.Content = L10n.L("trial/retry");
        OpenQrInBrowserButton.Content = L10n.L("account/sign_in/web");
        Title = purchaseOnly
            ? L10n.L("membership/compare/title")
            : L10n.L("account/dialog_title");
        CloseButtonText = L10n.L("common/close");
        SignInBackButton.Content = L10n.L("account/buy/pro");
        ContinueTitleText.Text = L10n.L("account/continue_title");
        ContinueSubtitleText.Text = L10n.L("account/continue_subtitle");
        PhoneLabelText.Text = L10n.L("account/phone_hint");
        AutomationProperties.SetName(PhoneTextBox, PhoneLabelText.Text);
        PhoneModeButton.Content = L10n.L("account/profile/phone");
        EmailModeButton.Content = L10n.L("account/email/label");
        SendPhoneCodeLabelText.Text = L10n.L("account/login/continue");
        VerifyPhoneCodeLabelText.Text = L10n.L("account/email/verify");
        PhoneCodeTextBox.PlaceholderText = L10n.L("account/email/code_placeholder");
        ApplySignInStandardText();
        EmailLabelText.Text = L10n.L("account/email/label");
        // The accessible names set for EmailTextBox and PhoneTextBox here are set again by the
        // SetName calls further down, and the later values are the ones that stay.
        AutomationProperties.SetName(EmailTextBox, EmailLabelText.Text);
        CurrentMembershipLabelText.Text = L10n.L("account/membership/current_plan");
        AccountUpgradeButton.Content = L10n.L("pro_dialog/compare_plans");
        BuyProButton.Content = L10n.L("account/buy/pro");
        WebStoreFallbackButton.Content = L10n.L("pro/web_store_open");
        WebStoreFallbackHintText.Text = L10n.L("pro/web_store_hint");
        ProExperienceTitleText.Text = L10n.L("pro/experience_title");
        ProVisualBenefitsText.Text = L10n.L("membership/page/scope");
        ProCreationBenefitsText.Text = L10n.L("windows/tiers/legacy");
        ProTrialTitleText.Text = L10n.L("account/membership/gift_check");
        ProTrialTermsText.Text = L10n.L("account/membership/gift_unknown_terms");
        ProPurchaseTermsText.Text = L10n.L("pro/purchase_terms");
        SendEmailCodeLabelText.Text = L10n.L("account/login/continue");
        EmailTextBox.PlaceholderText = L10n.L("account/email/placeholder");
        EmailAutoCreateNoteText.Text = L10n.L("account/auto_create_note");
        PhoneTextBox.PlaceholderText = L10n.L("windows/account/phone_placeholder");
        PhoneAutoCreateNoteText.Text = L10n.L("account/phone_auto_create_note");
        AutomationProperties.SetName(EmailModeButton, L10n.L("account/email/label"));
        AutomationProperties.SetName(PhoneModeButton, L10n.L("account/profile/phone"));
        AutomationProperties.SetName(EmailTextBox, L10n.L("account/email/placeholder"));
        AutomationProperties.SetName(PhoneTextBox, L10n.L("account/phone_hint"));
        EmailCodeTextBox.PlaceholderText = L10n.L("account/email/code_placeholder");
        VerifyEmailCodeLabelText.Text = L10n.L("account/email/verify");
        EmailPasswordBox.PlaceholderText = L10n.L("account/password/placeholder");
        PasswordSignInLabelText.Text = L10n.L("account/password/submit");
        RenderEmailPasswordMode();
        SignInOrText.Text = L10n.L("account/sign_in/or");
        WeChatSignInButton.Content = L10n.L("account/continue_wechat");
        GoogleSignInButton.Content = L10n.L("account/sign_in/google");
        WebSignInButton.Content = L10n.L("account/sign_in/web");
        WebSignInHintText.Text = L10n.L("account/sign_in/web_hint");
        ToolTipService.SetToolTip(WebSignInButton, WebSignInHintText.Text);
        AutomationProperties.SetHelpText(WebSignInButton, WebSignInHintText.Text);
        QrScanHintText.Text = L10n.L("account/wechat/scan_hint");
        ToolTipService.SetToolTip(AvatarButton, L10n.L("account/avatar/edit_hint"));
        AutomationProperties.SetName(AvatarButton, L10n.L("account/avatar/edit_hint"));
        SignedInStatusText.Text = L10n.L("account/signed_in");
        PririliaIdLabelText.Text = L10n.L("account/profile/pririlia_id");
        ProfileEmailLabelText.Text = L10n.L("account/profile/email");
        AccountIdentityDetailsHeaderText.Text = string.Join(" · ",
            L10n.L("account/profile/pririlia_id"), L10n.L("account/profile/email"),
            L10n.L("account/profile/phone"));
        ProfileRegionLabelText.Text = L10n.L("account/profile/region");
        RefreshProfileLabelText.Text = L10n.L("account/refresh");
        AutomationProperties.SetName(RefreshProfileButton,
            L10n.L("account/refresh"));
        IdentityCopyIdLabelText.Text = L10n.L("account/profile/copy_id");
        HeaderCopyIdFeedbackText.Text = L10n.L("account/profile/id_copied");
        AutomationProperties.SetName(HeaderCopyIdButton,
            L10n.L("account/profile/copy_id"));
        AutomationProperties.SetName(IdentityCopyIdButton,
            L10n.L("account/profile/copy_id"));
        AccountAccessSummaryHeaderText.Text = L10n.L("windows/tiers/sources");
        // The chained assignment gives both the sign-out button and the confirm button the same
        // label.
        LogoutButton.Content =
            ConfirmLogoutButton.Content = L10n.L("account/sign_out");
        CancelLogoutButton.Content = L10n.L("common/cancel");
        LogoutConfirmTitleText.Text = L10n.L("account/sign_out_confirm/title");
        LogoutConfirmMessageText.Text = L10n.L("account/sign_out_confirm/message");
        MembershipTitleText.Text = L10n.L("account/membership/devices");
        // A caller-supplied feature message replaces the default web note, unless it is null,
        // empty or whitespace.
        MembershipWebNoteText.Text = string.IsNullOrWhiteSpace(featureMessage)
            ? L10n.L("account/membership/web_note")
            : featureMessage;
        RestoreMembershipButton.Content = L10n.L("pro_dialog/restore_cta");
        MembershipButton.Content = L10n.L("account/membership/manage_cta");
        RetryPlanCatalogButton.Content = L10n.L("trial/retry");
        StartCardTrialButton.Content = L10n.L("account/membership/trial_check_cta");
        CheckoutUnavailableText.Text = L10n.L("account/store/product_unavailable");
        MembershipStatusLabelText.Text = L10n.L("account/membership/status_label");
        MembershipSourceLabelText.Text =
            L10n.L("account/membership/source");
        LinkAccessLabelText.Text = L10n.L("account/link_access/title");
        LinkAccessTimingLabelText.Text = L10n.L("account/link_access/valid_until");
        LinkAccessNoteText.Text = L10n.L("account/link_access/registration_trial_note");
        ChoosePlanLabelText.Text = L10n.L("account/membership/upgrade_cta");
        MonthlyPlanLabelText.Text = L10n.L("account/store/monthly");
        QuarterlyPlanLabelText.Text = L10n.L("account/store/quarterly");
        AnnualPlanLabelText.Text = L10n.L("account/store/annual");
        AnnualRecommendedText.Text = L10n.L("pro_dialog/recommended");
        TrialCelebrationTitleText.Text = L10n.L("trial_celebration/title");
        TrialCelebrationSubtitleText.Text = L10n.L("trial_celebration/subtitle");
        TrialCelebrationFeaturesText.Text = L10n.L("trial_celebration/features");
        TrialCelebrationNoCardText.Text = L10n.L("trial_celebration/no_card");
        TrialCelebrationStartButton.Content = L10n.L("trial_celebration/start");
        _viewModel = viewModel;
        _loginMethods = AccountLoginPresentationPolicy.ForMarket(viewModel.LoginMarketRegion);
        // Email entry is shown first only when the market's default credential method is Email;
        // otherwise phone entry starts active.
        _useEmailLogin = AccountLoginPresentationPolicy.DefaultCredential(_loginMethods)
            == AccountCredentialMethod.Email;
        _purchaseCompletionCallback = purchaseCompletionCallback;
        _membershipProfileEpoch = CaptureLoginEpoch();
        // A reconcile on load is also forced when the app still holds an unreconciled purchase for
        // this account, or when a purchase flight is in progress. This covers reopening the dialog
        // after leaving it mid-purchase.
        _reconcilePurchaseOnLoad = reconcilePurchaseOnLoad ||
            App.HasPendingPurchaseReconciliation(viewModel.CurrentAccountId) ||
            viewModel.CurrentPurchaseFlight is not null;
        // The result can be null for a region with no portal links. In that case the manage and
        // buy buttons are disabled a few lines below.
        _membershipLinks = MembershipPortalLinks.TryForRegion(
            viewModel.AccountEndpoint.Region,
            UseStagingPortal);
        // The dispatcher is captured on the constructing (UI) thread. The view-model handlers
        // below use it because their events may be raised on other threads.
        _dispatcher = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
        // The XAML-defined transitions are kept so that turning reduce-motion off later can
        // restore them after they were swapped out.
        _celebrationMotionTransitions = TrialCelebrationPanel.Transitions;
        ApplyCelebrationMotion();
        _viewModel.PropertyChanged += OnMotionChanged;
        // Closing always disposes, which detaches every handler subscribed in this constructor and
        // in Loaded.
        Closed += (_, _) => Dispose();
        MembershipButton.IsEnabled = _membershipLinks is not null;
        BuyProButton.IsEnabled = _membershipLinks is not null;
        _viewModel.PropertyChanged += OnEntitlementChanged;
        _viewModel.TrialFlow.StateChanged += OnAuthenticationPhaseChanged;
        ConfigureProWebsite();
        ConfigureTierPreview();
        ConfigurePlanCatalog();
        RenderProfile();
        // Each resize of the scroll viewer re-flows the credential and plan cards for the new
        // width.
        AccountContentScrollViewer.SizeChanged += (_, args) =>
        {
            if (!_isClosed) UpdateContentColumns(args.NewSize.Width);
        };
        UpdatePresentationBounds();
        // A theme switch re-renders the membership visuals and tier overview so that
        // theme-dependent content is redrawn.
        ActualThemeChanged += (_, _) => { if (!_isClosed) { RenderAccountMembershipVisuals(null); ConfigureTierOverview(); } };
        // Loaded can fire again when the dialog re-enters the visual tree. _hasLoaded makes this
        // body run once, and _isClosed stops it after disposal.
        Loaded += async (_, _) =>
        {
            if (_isClosed || _hasLoaded) return;
            _hasLoaded = true;
            _ownerRoot.Changed += OnOwnerRootChanged;
            UpdatePresentationBounds();
            // Unsubscribing before subscribing keeps each handler attached only once, even if this
            // code is reached again.
            _viewModel.AccountProfile.PropertyChanged -= OnProfileChanged;
            _viewModel.AccountProfile.PropertyChanged += OnProfileChanged;
            App.PurchaseCompleted -= OnPurchaseCompleted;
            App.PurchaseCompleted += OnPurchaseCompleted;
            // These refreshes are started without awaiting, so the dialog does not wait for them.
            _ = RefreshSignInGiftNoteAsync();
            _ = RefreshReferralAvailabilityAsync();
            var hasAccessToken = _viewModel.AccessTokenProvider.AccessToken is { Length: > 0 };
            // When a token exists but the profile is still signed out, the profile is fetched so
            // the signed-in view can appear.
            if (hasAccessToken && !_viewModel.AccountProfile.IsSignedIn)
                _ = _viewModel.RefreshAccountProfileAsync();
            if (_purchaseOnly)
            {
                // The trial-status task is started first and runs alongside the policy and summary
                // refreshes. It is awaited only after both of them finish.
                var qualification = RefreshTrialStatusAsync();
                await RefreshTrialPolicyAsync();
                // The dialog may have closed during the await, so the remaining steps are skipped
                // in that case.
                if (_isClosed) return;
                await RefreshMembershipSummaryAsync(default);
                await qualification;
                // A pending continuation takes priority over reconciling a completed web purchase;
                // only one of the two runs.
                if (_pendingAction != PendingMembershipAction.None)
                    await ResumePendingPurchaseAfterAuthenticationAsync();
                else if (_reconcilePurchaseOnLoad)
                    await ReconcileCompletedWebPurchaseAsync(null);
            }
            else if (!_authenticationOnly &&
                _viewModel.CurrentAccountId is not null)
            {
                // Membership data is loaded only for a signed-in account outside
                // authentication-only mode. The dialog token lets Dispose cancel it.
                await RefreshMembershipSummaryAsync(_dialogCts.Token);
                await RefreshAccountTrialAsync();
            }
        };
    }

    /// <summary>
    /// Dispose is idempotent. _isClosed is set first, so callbacks that are already queued see the
    /// dialog as closed and return early. The hardware claim code is also wiped from its password
    /// box.
    /// </summary>
    public void Dispose()
    {
        if (_isClosed) return;
        _isClosed = true;
        ClearHardwareClaimConsent();
        HardwareClaimCode.Password = "";
        _ownerRoot.Changed -= OnOwnerRootChanged;
        _dialogCts.Cancel();
        // A sign-in attempt token exists only while an attempt is in progress, hence the
        // null-conditional cancel.
        _signInAttemptCts?.Cancel();
        ClearQrSurface();
        // A failure while closing the inline QR WebView is only logged, so the rest of the
        // teardown still runs.
        try { WeChatQrWebView.Close(); }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Inline QR cleanup deferred type={ex.GetType().Name}");
        }
        _viewModel.PropertyChanged -= OnMotionChanged;
        _viewModel.PropertyChanged -= OnEntitlementChanged;
        _viewModel.TrialFlow.StateChanged -= OnAuthenticationPhaseChanged;
        _viewModel.AccountProfile.PropertyChanged -= OnProfileChanged;
        App.PurchaseCompleted -= OnPurchaseCompleted;
        // Invalidate detached membership-summary continuations only after all
        // loaded-state predicates above have observed _isClosed=true.
        Interlocked.Increment(ref _membershipRenderGeneration);
        Interlocked.Increment(ref _catalogRenderGeneration);
    }

    /// <summary>
    /// The owner root changes when the window is resized, so the dialog bounds are recomputed then.
    /// </summary>
    private void OnOwnerRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
    {
        if (!_isClosed) UpdatePresentationBounds();
    }

    private void UpdatePresentationBounds()
    {
        // The purchase-only layout allows 840 for the wider three-card comparison, while the
        // account layout is capped at 540. Both ask for at least 640 of height, which the layout
        // helper reconciles with the viewport.
        var minimumContentHeight = 640d;
        var maximumContentWidth = _purchaseOnly ? 840d : 540d;
        var layout = DesktopDialogLayout.ForViewport(
            _ownerRoot.Size.Width,
            _ownerRoot.Size.Height,
            maximumContentWidth,
            minimumContentHeight);
        // A NaN width means automatic sizing, so the scroll viewer and surface stretch up to their
        // MaxWidth instead of keeping a fixed size.
        AccountContentScrollViewer.Width = double.NaN;
        AccountContentScrollViewer.HorizontalContentAlignment =
            HorizontalAlignment.Stretch;
        AccountContentScrollViewer.MaxHeight = layout.ContentHeight;
        AccountContentScrollViewer.MaxWidth = layout.ContentWidth;
        AccountSurfaceRoot.MaxWidth = layout.ContentWidth;
        AccountSurfaceRoot.Width = double.NaN;
        DialogSizer.Apply(this, layout);
        // Before the first layout pass, ActualWidth is 0, so the computed content width is used.
        // After that, the narrower of the two is used. For example, layout width 540 with actual
        // width 500 gives 500.
        UpdateContentColumns(
            AccountContentScrollViewer.ActualWidth > 0
                ? Math.Min(layout.ContentWidth, AccountContentScrollViewer.ActualWidth)
                : layout.ContentWidth);
    }

    /// <summary>
    /// The credential and provider columns always stack in rows 0 and 1, each spanning two columns.
    /// At 540 or more, the three plan cards sit side by side in row 0; below that, for example at
    /// 539, they stack in rows 0 to 2, each spanning three columns. The tier overview switches to
    /// its wide layout at 680.
    /// </summary>
    private void UpdateContentColumns(double availableWidth)
    {
        Grid.SetRow(CredentialEntryColumn, 0);
        Grid.SetColumn(CredentialEntryColumn, 0);
        Grid.SetColumnSpan(CredentialEntryColumn, 2);
        Grid.SetRow(ProviderEntryColumn, 1);
        Grid.SetColumn(ProviderEntryColumn, 0);
        Grid.SetColumnSpan(ProviderEntryColumn, 2);
        var horizontal = availableWidth >= 540;
        var cards = new[] { MonthlyPlanCard, QuarterlyPlanCard, AnnualPlanCard };
        for (var index = 0; index < cards.Length; index++)
        {
            Grid.SetColumn(cards[index], horizontal ? index : 0);
            Grid.SetRow(cards[index], horizontal ? 0 : index);
            Grid.SetColumnSpan(cards[index], horizontal ? 1 : 3);
        }
        UpdateTierOverviewColumns(availableWidth >= 680);
    }

    private void ApplyCelebrationMotion()
    {
        if (_isClosed) return;
        // With reduce-motion on, the celebration panel gets the motion-free collection. Otherwise
        // it gets back the transitions saved in the constructor.
        TrialCelebrationPanel.Transitions = _viewModel.EffectiveReduceMotion
            ? _noCelebrationMotionTransitions
            : _celebrationMotionTransitions;
    }

    private void OnMotionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the reduce-motion property matters to this handler. The update runs inline on the
        // UI thread and is queued from any other thread.
        if (e.PropertyName != nameof(MainViewModel.EffectiveReduceMotion)) return;
        if (_dispatcher.HasThreadAccess)
            ApplyCelebrationMotion();
        else
            _dispatcher.TryEnqueue(ApplyCelebrationMotion);
    }

    private void OnEntitlementChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only entitlement and membership properties trigger a re-render; any other property
        // change is ignored.
        if (e.PropertyName is not
            (nameof(MainViewModel.HasProMembership) or
             nameof(MainViewModel.UsesMembershipV2) or
             nameof(MainViewModel.ProMembershipStatus) or
             nameof(MainViewModel.MembershipTier) or
             nameof(MainViewModel.MembershipStatusDetail) or
             nameof(MainViewModel.HasVerifiedPririliaDevice) or
             nameof(MainViewModel.MembershipSources) or
             nameof(MainViewModel.MembershipSourceDetails) or
             nameof(MainViewModel.VerifiedMembershipQuotaDetail) or
             nameof(MainViewModel.PublishedMembershipFeatures) or
             nameof(MainViewModel.HardwareMembershipDetail)))
        {
            return;
        }
        // The work is always queued, even when already on the UI thread, so several property
        // changes in a row each lead to their own render later. _isClosed is checked again inside
        // because the dialog can close before the queued work runs.
        _dispatcher.TryEnqueue(() =>
        {
            if (_isClosed) return;
            ConfigureTierPreview();
            RenderProfile();
        });
    }
}
