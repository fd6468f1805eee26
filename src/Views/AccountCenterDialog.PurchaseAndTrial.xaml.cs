/*
 * Runs the account dialog's membership actions that need an account: checking and claiming the
 * trial, getting a checkout quote for a plan, switching to the website store section, and manual
 * membership restore. When an action needs sign-in, RequestSignIn records the action with its
 * region, trial policy and plan id. ResumePendingPurchaseAfterAuthenticationAsync later replays
 * that action, or drops it if the login epoch or region has changed. Async paths capture a login
 * epoch, and sometimes a generation number, before awaiting. They discard results when either has
 * moved. Busy flags such as _checkoutInFlight, _membershipSyncInFlight and _trialStatusBusy block
 * overlapping operations and decide which buttons the render methods enable.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.Views;

public partial class AccountCenterDialog
{
    /// <summary>
    /// The spinner and the verify label switch together, so the label reads as signing in for
    /// exactly as long as the ring is active.
    /// </summary>
    private void SetPhoneSignInVisual(bool busy)
    {
        PhoneSignInRing.IsActive = busy;
        PhoneSignInRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        VerifyPhoneCodeLabelText.Text = busy ? L10n.L("account/signing_in") : L10n.L("account/email/verify");
    }

    private void SetEmailSignInVisual(bool busy)
    {
        EmailSignInRing.IsActive = busy;
        EmailSignInRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        VerifyEmailCodeLabelText.Text = busy ? L10n.L("account/signing_in") : L10n.L("account/email/verify");
    }

    /// <summary>
    /// Replays the action recorded by RequestSignIn once an account is present, then re-renders the
    /// profile.
    /// </summary>
    private async Task ResumePendingPurchaseAfterAuthenticationAsync()
    {
        // These early returns leave the pending action in place, so a later call can still replay
        // it once the blocking flag clears.
        if (_isClosed || _membershipSyncInFlight || _resumingMembershipAction || _viewModel.CurrentAccountId is null) return;
        // A pending trial waits for the status and catalog loads; the finally block of
        // RefreshTrialStatusAsync calls back here when the action is Trial.
        if (_pendingAction == PendingMembershipAction.Trial && (_trialStatusBusy || _catalogLoading)) return;
        // The login changed since the action was recorded, so it belongs to another sign-in and is
        // discarded rather than replayed.
        if (_continuationEpoch is not null && CaptureLoginEpoch() != _continuationEpoch)
        {
            _pendingAction = PendingMembershipAction.None;
            _pendingRegion = null;
            _pendingGiftPolicy = null;
            _pendingPlanId = null;
            return;
        }
        // Blocks re-entry, because a claim or refresh below can call back into this method from
        // its own finally block.
        _resumingMembershipAction = true;
        try
        {
            // The request is copied and the fields are cleared before any await, so a nested or
            // repeated call cannot replay the same action twice.
            var action = _pendingAction;
            var requestedPlanId = _pendingPlanId;
            var requestedGiftPolicy = _pendingGiftPolicy;
            var requestedRegion = _pendingRegion;
            _pendingRegion = null;
            _pendingGiftPolicy = null;
            _pendingAction = PendingMembershipAction.None;
            _pendingPlanId = null;
            // An action recorded under another endpoint region is dropped without a message. With
            // no action (None), execution falls through to purchase reconciliation.
            if (action != PendingMembershipAction.None && requestedRegion != _viewModel.AccountEndpoint.Region) return;
            if (action == PendingMembershipAction.Trial)
            {
                // The trial terms changed after the sign-in request, so the claim is not made on
                // terms the user did not see.
                if (requestedGiftPolicy != _trialPolicy)
                {
                    ShowMembershipStatus(L10n.L("account/membership/sync_pending"));
                    return;
                }
                await ClaimRegistrationTrialAsync();
            }
            else if (action == PendingMembershipAction.TrialEligibility) await RefreshTrialStatusAsync();
            else if (action == PendingMembershipAction.Purchase)
            {
                // The plan is looked up again by id in the current catalog, because a reloaded
                // catalog may no longer offer it.
                _selectedPlan = _plans.FirstOrDefault(plan => plan.Id == requestedPlanId);
                if (_selectedPlan is null) { ShowMembershipStatus(L10n.L("account/store/product_unavailable")); return; }
                await OpenPlanCheckoutAsync();
            }
            else if (action == PendingMembershipAction.WebStore)
                await OpenWebStoreAsync();
            else if (_reconcilePurchaseOnLoad || _viewModel.CurrentPurchaseFlight is not null)
                await ReconcileCompletedWebPurchaseAsync(_purchaseCompletionCallback);
        }
        finally
        {
            _resumingMembershipAction = false;
            if (!_isClosed) RenderProfile();
        }
    }

    /// <summary>
    /// Stores everything needed to resume the action after sign-in. The region lets the resume step
    /// reject the action after an endpoint switch.
    /// </summary>
    private void RequestSignIn(PendingMembershipAction action)
    {
        _pendingAction = action;
        _pendingRegion = _viewModel.AccountEndpoint.Region;
        _pendingGiftPolicy = action == PendingMembershipAction.Trial ? _trialPolicy : null;
        _pendingPlanId = action == PendingMembershipAction.Purchase ? _selectedPlan?.Id : null;
        // In purchase-only mode the dialog does not sign in by itself: it publishes the request
        // through AuthenticationRequest and hides, so the host can take over.
        if (_purchaseOnly)
        {
            AuthenticationRequest = new ProAuthenticationRequest(
                action == PendingMembershipAction.Trial,
                _pendingPlanId,
                _pendingRegion.Value,
                _pendingGiftPolicy,
                null,
                action == PendingMembershipAction.WebStore,
                action == PendingMembershipAction.TrialEligibility);
            Hide();
            return;
        }
        // In the full dialog the user stays here, sees the sign-in prompt as a status line and a
        // toast, and focus moves to the email box.
        RenderProfile();
        ShowMembershipStatus(L10n.L("account/store/sign_in_required"));
        _viewModel.ShowToast(L10n.L("account/store/sign_in_required"));
        EmailTextBox.Focus(FocusState.Programmatic);
    }

    private void OnSignInBackClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Back is ignored during sign-in; otherwise clearing the pending fields makes sure the
        // abandoned action is never replayed.
        if (_signInInFlight) return;
        _pendingAction = PendingMembershipAction.None;
        _pendingPlanId = null;
        _pendingRegion = null;
        _pendingGiftPolicy = null;
        RenderProfile();
    }

    /// <summary>
    /// Fetches the trial policy, if none is cached, and the account's trial status. Results are
    /// stored only if this call is still the newest and the login has not changed.
    /// </summary>
    private async Task RefreshTrialStatusAsync()
    {
        var epoch = CaptureLoginEpoch();
        // Every call takes a new generation number, so only the most recent call may write results
        // or clear the busy flag.
        var generation = Interlocked.Increment(ref _trialStatusGeneration);
        // Old status is cleared up front, so the panel shows the checking state instead of the
        // previous account's result.
        _accountTrialStatus = null;
        _trialStatusEpoch = null;
        // Without an epoch or account there is nothing to query; busy is cleared, but the panel is
        // not re-rendered here.
        if (_isClosed || epoch is null || _viewModel.CurrentAccountId is null) { _trialStatusBusy = false; return; }
        _trialStatusBusy = true;
        RenderTrialQualification();
        try
        {
            // The policy is fetched at most once per dialog. A failure is only logged, and status
            // is still fetched, so CanClaim then receives a null policy.
            if (_trialPolicy is null)
            {
                try
                {
                    var policy = await _viewModel.GetTrialPolicyAsync(_dialogCts.Token);
                    // A policy that arrives late is kept only if no newer refresh, sign-out or
                    // other assignment happened during the await.
                    if (!_isClosed && generation == _trialStatusGeneration && epoch == CaptureLoginEpoch() &&
                        _trialPolicy is null)
                        _trialPolicy = policy;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception exception)
                {
                    Logger.Log("Account", "Trial policy unavailable type=" + exception.GetType().Name);
                }
            }
            var status = await _viewModel.GetTrialStatusAsync(_dialogCts.Token);
            // Stale status from an older generation or another login is dropped without touching
            // the newer state.
            if (_isClosed || generation != _trialStatusGeneration || epoch != CaptureLoginEpoch()) return;
            _accountTrialStatus = status; _trialStatusEpoch = epoch;
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            Logger.Log("Account", "Trial qualification unavailable: " + exception.GetType().Name);
        }
        finally
        {
            // Only the newest generation clears busy; an older call that finishes late leaves the
            // flag to the newer one.
            if (!_isClosed && generation == _trialStatusGeneration)
            {
                _trialStatusBusy = false;
                RenderTrialQualification();
                if (_pendingAction == PendingMembershipAction.Trial) _ = ResumePendingPurchaseAfterAuthenticationAsync();
            }
        }
    }

    /// <summary>
    /// Shows or hides the trial panel and picks its title, terms text and button state from the
    /// sign-in state, busy flags and the current-epoch status.
    /// </summary>
    private void RenderTrialQualification()
    {
        // The panel is hidden when the site owns membership actions, the user already has Pro, the
        // dialog is authentication-only, or the full dialog is signed out. Purchase-only mode
        // shows it even when signed out.
        if (SiteOwnsMembershipActions || _viewModel.HasProMembership ||
            _authenticationOnly || (!_purchaseOnly && _viewModel.CurrentAccountId is null))
        {
            TrialOfferPanel.Visibility = Visibility.Collapsed;
            return;
        }
        TrialOfferPanel.Visibility = Visibility.Visible;
        // A status recorded under another login epoch is treated as unknown.
        var status = _trialStatusEpoch == CaptureLoginEpoch() ? _accountTrialStatus : null;
        var signedIn = _viewModel.CurrentAccountId is not null;
        var eligible = signedIn && HasVerifiedTrialEligibility && AccountTrialStatus.CanClaim(status, _trialPolicy);
        ProTrialTitleText.Text = eligible ? L10n.L("membership/trial/claim_cta") : L10n.L("account/membership/gift_check");
        // The order of precedence is: signed out, then checking, then expired or active with its
        // day count, then used, then eligible, then the generic text.
        ProTrialTermsText.Text = signedIn
            ? (_trialStatusBusy
                ? StudioText.Key("s_de5d31cee5")
                : ((status?.Status is "expired" or "active")
                    ? L10n.L(status.Status == "expired" ? "windows/studio/trial_original_ended" : "windows/studio/trial_original_active", status.Days)
                    : (status?.Status == "used"
                        ? StudioText.Key("s_1aaf68cfe1")
                        : (eligible ? L10n.L("membership/trial/explicit_explanation") : StudioText.Key("s_6eabe2ff2a")))))
            : StudioText.Key("s_dcf7fee72d");
        // The button is hidden only when a known status says the account cannot claim. An unknown
        // status keeps it visible so the user can run the check.
        StartCardTrialButton.Visibility = !signedIn || eligible || status is null ? Visibility.Visible : Visibility.Collapsed;
        StartCardTrialButton.Content = eligible ? ProTrialTitleText.Text : L10n.L("account/membership/trial_check_cta");
        StartCardTrialButton.IsEnabled = !_trialStatusBusy && !_catalogLoading && !_checkoutInFlight &&
            !_signInInFlight && !_membershipSyncInFlight;
        // When NoteDays returns a value, the title becomes the registration note, and the terms
        // and button are hidden.
        var noteDays = RegistrationGiftPresentation.NoteDays(_trialPolicy, signedIn, status is not null);
        if (noteDays is { } days)
        {
            ProTrialTitleText.Text = string.Format(
                L10n.L("membership/registration_trial_note"), days);
            ProTrialTermsText.Visibility = Visibility.Collapsed;
            StartCardTrialButton.Visibility = Visibility.Collapsed;
        }
        else ProTrialTermsText.Visibility = Visibility.Visible;
        // The benefits section in purchase-only mode never shows the trial panel, whatever the
        // checks above decided.
        if (_purchaseOnly && _proSection == "benefits") TrialOfferPanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Claims the trial, then polls entitlement sync until Pro appears or the 35 second limit ends.
    /// </summary>
    private async Task ClaimRegistrationTrialAsync()
    {
        if (_isClosed || _viewModel.CurrentAccountId is null || _viewModel.HasProMembership ||
            _membershipSyncInFlight || _trialStatusBusy) return;
        // Eligibility, epoch and policy are captured at the click and compared after a fresh
        // status refresh. The claim goes ahead only if all of them still hold.
        var eligibleAtClick = HasVerifiedTrialEligibility;
        var clickedEpoch = CaptureLoginEpoch();
        var clickedPolicy = _trialPolicy;
        await RefreshTrialStatusAsync();
        if (_isClosed || _viewModel.HasProMembership || clickedEpoch != CaptureLoginEpoch() ||
            !eligibleAtClick || !HasVerifiedTrialEligibility) return;
        var policyAtClaim = _trialPolicy;
        // For example, if the refresh loaded a policy where the click saw none, the values differ
        // and the user gets the disabled-terms message instead of a claim.
        if (policyAtClaim != clickedPolicy ||
            !AccountTrialStatus.CanClaim(_accountTrialStatus, policyAtClaim))
        {
            ShowMembershipStatus(L10n.L("pro/trial_disabled_terms")); return;
        }
        var epoch = clickedEpoch;
        // The flag is set before rendering so the profile render shows the trial button as
        // disabled while the claim runs.
        _membershipSyncInFlight = true;
        RenderProfile();
        ShowMembershipStatus(L10n.L("account/membership/syncing"));
        try
        {
            var claimed = await _viewModel.TrialFlow.ClaimCurrentAccountGiftAsync(policyAtClaim, _dialogCts.Token);
            if (_isClosed || epoch != CaptureLoginEpoch()) return;
            // SYNC_PENDING counts as a claim still in progress, so it goes on to polling instead
            // of reporting failure.
            if (!claimed && _viewModel.TrialFlow.FailureCode != "SYNC_PENDING")
            {
                ShowMembershipStatus(L10n.L("account/membership/sync_failed") + " (" + AccountFailureCodePolicy.Safe(_viewModel.TrialFlow.FailureCode) + ")"); return;
            }
            using var syncCts = CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
            // The linked source ends polling after 35 seconds, or sooner if the dialog token is
            // cancelled.
            syncCts.CancelAfter(TimeSpan.FromSeconds(35));
            // The poller gets a predicate that keeps the dialog open and the login unchanged, two
            // sync steps, and HasProMembership as the success test. Only Verified yields the
            // synced message.
            var result = await MembershipReconciliationPoller.RunAsync(
                () => !_isClosed && epoch == CaptureLoginEpoch(),
                [() => _viewModel.SyncEntitlementsAsync(syncCts.Token),
                    () => RefreshMembershipSummaryAsync(syncCts.Token)],
                () => _viewModel.HasProMembership, syncCts.Token);
            if (_isClosed || epoch != CaptureLoginEpoch()) return;
            ShowMembershipStatus(result == MembershipReconciliationResult.Verified
                ? L10n.L("account/membership/synced") : L10n.L("account/membership/sync_retry_needed"));
            PresentTrialCelebrationIfNeeded();
        }
        catch (OperationCanceledException) { } catch (Exception exception)
        {
            Logger.Log("Account", "Explicit trial failed type=" + exception.GetType().Name);
            if (!_isClosed && epoch == CaptureLoginEpoch())
                ShowMembershipStatus(L10n.L("account/membership/sync_failed"));
        }
        finally
        {
            // Status is refreshed after every outcome, so the panel shows whether the claim took
            // effect.
            _membershipSyncInFlight = false;
            if (!_isClosed) { RenderProfile(); _ = RefreshTrialStatusAsync(); }
        }
    }

    /// <summary>
    /// Refreshes in dependency order: policy, then profile, then summary, then trial.
    /// </summary>
    private async void OnRefreshClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        await _viewModel.RefreshMembershipPolicyAsync(_dialogCts.Token);
        await _viewModel.RefreshAccountProfileAsync();
        await RefreshMembershipSummaryAsync();
        await RefreshAccountTrialAsync();
    }

    private async void OnRestoreMembershipClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_membershipSyncInFlight || _isClosed) return;
        // Restore needs a token provider that can capture a login epoch; otherwise the click does
        // nothing.
        if (_viewModel.AccessTokenProvider is not IAccountLoginEpochGuard guard ||
            !guard.TryCaptureLoginEpoch(out var epoch)) return;
        _membershipSyncInFlight = true;
        RestoreMembershipButton.IsEnabled = false;
        ShowMembershipStatus(L10n.L("account/membership/syncing"));
        try
        {
            var entitlementSynced = await _viewModel.SyncEntitlementsAsync();
            // After each await a changed login stops the sequence, so results from the old account
            // are never shown.
            if (!IsCurrentEpoch(epoch)) return;
            var profileSynced = await _viewModel.RefreshAccountProfileAsync();
            if (!IsCurrentEpoch(epoch)) return;
            await RefreshMembershipSummaryAsync();
            if (!IsCurrentEpoch(epoch)) return;
            // Entitlement sync alone counts as full success; a profile refresh without it is
            // reported as partial.
            ShowMembershipStatus(entitlementSynced
                ? L10n.L("account/membership/synced")
                : profileSynced ? L10n.L("account/membership/sync_partial")
                : L10n.L("account/membership/service_unavailable"));
        }
        catch (Exception exception)
        {
            Logger.Log("Account", "Manual membership sync failed: " + exception.GetType().Name);
            if (IsCurrentEpoch(epoch)) ShowMembershipStatus(L10n.L("account/membership/sync_failed"));
        }
        finally
        {
            _membershipSyncInFlight = false;
            // If sign-out cleared account credentials while this request was running, the
            // fresh profile render disables the button. Do not resurrect login-only access.
            if (!_isClosed) RestoreMembershipButton.IsEnabled = !string.IsNullOrWhiteSpace(_viewModel.AccessTokenProvider.AccessToken);
        }
    }

    private async void OnBuyProClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => await OpenPlanCheckoutAsync();

    private async void OnWebStoreFallbackClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) => await OpenWebStoreAsync();

    /// <summary>
    /// Switches to the website section and does no work of its own, so it completes synchronously;
    /// it returns a Task so the resume path can await it like the other actions.
    /// </summary>
    private Task OpenWebStoreAsync()
    {
        // The website is the fallback; it does not create a parallel store transaction.
        if (!_isClosed && !_checkoutInFlight)
        {
            _proSection = "website";
            WebsiteSectionTab.IsChecked = true;
            RenderProSections();
        }
        return Task.CompletedTask;
    }
    /// <summary>
    /// Signed-out users are sent to sign in with TrialEligibility, so resuming only checks status
    /// and does not claim at once.
    /// </summary>
    private async void OnStartCardTrialClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        if (_isClosed || _checkoutInFlight || _signInInFlight || _membershipSyncInFlight || _trialStatusBusy || _catalogLoading) return;
        if (_viewModel.CurrentAccountId is null)
        {
            RequestSignIn(PendingMembershipAction.TrialEligibility);
            return;
        }
        // The claim runs only when eligibility is already verified; otherwise this click refreshes
        // status and a second click claims.
        if (HasVerifiedTrialEligibility && AccountTrialStatus.CanClaim(_accountTrialStatus, _trialPolicy))
            await ClaimRegistrationTrialAsync();
        else await RefreshTrialStatusAsync();
    }

    /// <summary>
    /// Requests a price quote for the selected plan and renders it; an existing pending purchase is
    /// shown instead of starting a new one.
    /// </summary>
    private async Task OpenPlanCheckoutAsync()
    {
        // Nothing happens while a checkout is running or when there is no Pro link or
        // checkout-capable selected plan.
        if (_checkoutInFlight || _isClosed || _membershipLinks?.Pro is null || _selectedPlan is not { CheckoutAvailable: true } plan) return;
        if (_viewModel.CurrentAccountId is null)
        {
            RequestSignIn(PendingMembershipAction.Purchase);
            return;
        }
        if (_viewModel.AccessTokenProvider is not IAccountLoginEpochGuard guard ||
            !guard.TryCaptureLoginEpoch(out var epoch)) return;
        _checkoutInFlight = true;
        BuyProButton.IsEnabled = StartCardTrialButton.IsEnabled = false;
        ShowMembershipStatus(L10n.L("account/membership/checkout_starting"));
        try
        {
            if (_viewModel.HasPendingPurchase)
            {
                RenderPendingPurchase();
                return;
            }
            var quote = await _viewModel.GetMembershipPurchaseQuoteAsync(plan, _dialogCts.Token);
            // A quote is discarded if the login changed or the user picked another plan while it
            // loaded.
            if (!IsCurrentEpoch(epoch) || _selectedPlan != plan) return;
            _purchaseQuote = quote;
            // The quote keeps its epoch, so it can be matched to the login it was issued for.
            _purchaseQuoteEpoch = epoch;
            RenderPurchaseQuote();
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            Logger.Log("Account", "Create purchase intent failed: " + exception.GetType().Name);
            // An AccountException error code is mapped to a specific message key, with
            // checkout_failed used when no mapping exists.
            if (IsCurrentEpoch(epoch))
                ShowMembershipStatus(L10n.L(exception is AccountException account
                    ? AccountFailureCodePolicy.MembershipMessageKey(account.ErrorCode) ?? "account/membership/checkout_failed"
                    : "account/membership/checkout_failed"));
        }
        finally
        {
            _checkoutInFlight = false;
            if (!_isClosed) RenderProfile();
        }
    }

    /// <summary>
    /// The management link is resolved from the summary URL, region, portal link and staging flag;
    /// without a membership link a null URI is passed.
    /// </summary>
    private async void OnMembershipClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
        await OpenMembershipPageAsync(
            _membershipLinks?.Membership is { } membershipUri
                ? MembershipPortalLinks.ResolveManagementUri(_membershipSummary?.ManagementUrl, _viewModel.AccountEndpoint.Region, membershipUri, UseStagingPortal)
                : null,
            L10n.L("account/membership/devices"));

    private bool UseStagingPortal => _viewModel.UsesStagingWebsite;

    /// <summary>
    /// The full dialog routes the message through AccountFooterMessage into the footer text,
    /// collapsing it when empty; purchase-only mode shows it in its own status text.
    /// </summary>
    private void ShowMembershipStatus(string message)
    {
        if (_isClosed) return;
        if (!_purchaseOnly)
        {
            _accountStatusMessage = AccountFailureCodePolicy.AccountFooterMessage(
                _viewModel.CurrentAccountId is not null, _signInInFlight, message,
                L10n.L("account/signed_in"), L10n.L("account/signing_in"));
            ErrorText.Text = _accountStatusMessage ?? string.Empty;
            ErrorText.Visibility =
                string.IsNullOrEmpty(ErrorText.Text) ? Visibility.Collapsed : Visibility.Visible;
            return;
        }
        MembershipStatusText.Text = message;
        MembershipStatusText.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Completion can be raised from outside the UI thread, so reconciliation is queued on the
    /// dispatcher and not awaited.
    /// </summary>
    private void OnPurchaseCompleted(object? sender, PurchaseCompletedEventArgs e) => _dispatcher.TryEnqueue(() => { _ = ReconcileCompletedWebPurchaseAsync(e.Callback); });
}
