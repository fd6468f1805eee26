/*
 * Handles the account dialog's password sign-in, the membership action that waits for sign-in,
 * trial qualification, manual membership restore and plan checkout. RequestSignIn stores a pending
 * action (trial claim, trial eligibility check, plan purchase or web store) with its region, trial
 * policy and plan id. After a successful sign-in or trial status load,
 * ResumePendingPurchaseAfterAuthenticationAsync takes and clears that action and runs it. Shared
 * busy flags (_signInInFlight, _membershipSyncInFlight, _checkoutInFlight, _trialStatusBusy) block
 * overlapping operations. Results of awaited calls are compared against a login epoch captured
 * before the await and are dropped when the account changed meanwhile.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Entitlement;
using SelvoNor.Studio;
using SelvoNor.Helpers;
using SelvoNor.Authentication;
using System.Threading.Tasks;
using Windows.System;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Linq;
using System.Net.Http;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml.Automation;
using AutomationProperties = Microsoft.UI.Xaml.Automation.AutomationProperties;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.UI;
using SelvoNor.CoreLogic;
using Sentry;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable, Microsoft.UI.Xaml.Markup.IComponentConnector
{
        private async void OnPasswordSignInClick(object sender, RoutedEventArgs e)
        {
            // Ignores re-entry while an attempt runs, after close, or when the button is disabled,
            // so a queued second click cannot start a parallel sign-in.
            if (_signInInFlight || _isClosed || !PasswordSignInButton.IsEnabled) return;
            if (!EnsureLoginConsent()) return;
            // The region used for email entry comes from the login market region; if the dialog
            // cannot switch to it, sign-in stops with a region error.
            var passwordRegion = AccountLoginPresentationPolicy.EntryRegion(
                _viewModel.LoginMarketRegion, "email");

            if (!PrepareLoginEntry(passwordRegion))
            {
                ShowEmailStatus(L10n.L("account/region_switch_failed"), true);
                return;
            }


            string email = EmailTextBox.Text.Trim().ToLowerInvariant();
            if (!email.Contains('@') || !email[(email.IndexOf('@') + 1)..].Contains('.'))
            {
                ShowEmailStatus(L10n.L("account/error/invalid/email"), true); return;
            }
            string password = EmailPasswordBox.Password;
            // An empty password shows the password placeholder text as the error message.
            if (string.IsNullOrEmpty(password))
            {
                ShowEmailStatus(L10n.L("account/password/placeholder"), true); return;
            }

            // Controls are locked before the first await so a double submit cannot race; the
            // finally block unlocks them on every exit path.
            EmailPasswordBox.IsEnabled = false; PasswordSignInButton.IsEnabled = false; _signInInFlight = true;
            SetCredentialModeAvailability(false);
            SetPasswordSignInVisual(true);
            _authenticationCancelled = false;
            AuthenticationCompleted = false;
            // The previous attempt's token is cancelled and disposed. The new one is linked to the
            // dialog token, so closing the dialog cancels the attempt, and it also expires after
            // one minute.
            _signInAttemptCts?.Cancel();
            _signInAttemptCts?.Dispose();
            _signInAttemptCts =
                CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
            _signInAttemptCts.CancelAfter(TimeSpan.FromMinutes(1));
            _signInAttempt++;
            ShowEmailStatus(L10n.L("account/signing_in"), false);
            try
            {
                // Once this await returns, the dialog may already be closed, so each following UI
                // step checks _isClosed.
                await _viewModel.TrialFlow.RunWithPasswordAsync(email, password, _signInAttemptCts.Token);
                if (_isClosed) return;
                // Success is judged by the flow reaching Done, not by the absence of an exception;
                // any other phase falls through to the failure message mapping.
                if (_viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
                {
                    // The password is cleared before the profile refresh. The profile, the
                    // membership summary and then the pending action run in that order, so a
                    // resumed purchase sees the refreshed account.
                    EmailPasswordBox.Password = "";
                    await _viewModel.RefreshAccountProfileAsync();
                    if (!_isClosed) await RefreshMembershipSummaryAsync();
                    if (!_isClosed) await ResumePendingPurchaseAfterAuthenticationAsync();
                    return;
                }
                // A null failure code becomes "" and is passed to the general mapping.
                var externalFailureCode = _viewModel.TrialFlow.FailureCode ?? "";
                // Bad-credential codes map to the failed message and rate or lockout codes to the
                // locked message; every other code is left to
                // AccountFailureCodePolicy.LoginMessageKey.
                var messageKey = externalFailureCode switch
                {
                    "pririlia_auth_login_failed" or "pririlia_auth_bad_credentials" =>
                        "account/password/failed",
                    "rate_limited" or
                    "pririlia_auth_brute_force_locked" or
                    "pririlia_auth_rate_limited" =>
                        "account/password/locked",
                    _ => AccountFailureCodePolicy.LoginMessageKey(externalFailureCode)
                };
                // Only the code passed through AccountFailureCodePolicy.Safe is logged, never the
                // email or password.
                Logger.Log(
                    "Account",
                    "Password sign-in failed: " +
                        AccountFailureCodePolicy.Safe(externalFailureCode));
                ShowEmailStatus(L10n.L(messageKey), true); return;
            }
            catch (OperationCanceledException) when (_isClosed) { return; }
            catch (Exception exception)
            {
                Logger.Log("Account", "Password sign-in failed: " +
                    exception.GetType().Name);
                if (!_isClosed)
                    ShowEmailStatus(L10n.L("account/error/generic"), true);
                return;
            }
            finally
            {
                // Runs after every return inside the try as well, so the in-flight flag is always
                // released.
                _signInInFlight = false;
                if (!_isClosed)
                {
                    EmailPasswordBox.IsEnabled = true; PasswordSignInButton.IsEnabled = true;
                    SetPasswordSignInVisual(false);
                    // Mode buttons come back only if no code request is still running, so they
                    // stay disabled for that request.
                    SetCredentialModeAvailability(!_codeRequestInFlight);
                    RenderProfile();
                }
            }
        }

        /// <summary>
        /// Switches the password button between its busy spinner with "signing in" label and its
        /// idle submit label.
        /// </summary>
        private void SetPasswordSignInVisual(bool busy)
        {
            PasswordSignInRing.IsActive = busy;
            PasswordSignInRing.Visibility = busy ?
                Visibility.Visible : Visibility.Collapsed;
            PasswordSignInLabelText.Text = busy ? L10n.L("account/signing_in") :
                L10n.L("account/password/submit");
        }

        /// <summary>
        /// The style follows isError, and the text is always made visible, even for progress
        /// messages.
        /// </summary>
        private void ShowEmailStatus(string message, bool isError = false)
        {
            EmailStatusText.Text = message; JDStyles.WithStyle(EmailStatusText, isError ? "JDErrorTextStyle" : "JDHelperTextStyle"); EmailStatusText.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The phone mode button also needs phone login to be offered, so enabling can still leave
        /// it disabled.
        /// </summary>
        private void SetCredentialModeAvailability(bool enabled)
        {
            EmailModeButton.IsEnabled = enabled;
            PhoneModeButton.IsEnabled = enabled && _loginMethods.Phone;
        }
        /// <summary>
        /// The automation name is updated together with the label so screen readers announce the
        /// busy state.
        /// </summary>
        private void SetPhoneCodeRequestVisual(bool busy)
        {
            PhoneCodeRequestRing.IsActive = busy;
            PhoneCodeRequestRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            SendPhoneCodeLabelText.Text = busy ?
                L10n.L("account/email/sending_code") :
                L10n.L("account/login/continue");
            AutomationProperties.SetName(SendPhoneCodeButton, SendPhoneCodeLabelText.Text);
        }

        /// <summary>
        /// Same busy/idle switch as the phone code button, including the automation name.
        /// </summary>
        private void SetEmailCodeRequestVisual(bool busy)
        {
            EmailCodeRequestRing.IsActive = busy;
            EmailCodeRequestRing.Visibility =
                busy ? Visibility.Visible : Visibility.Collapsed;
            SendEmailCodeLabelText.Text = busy ?
                L10n.L("account/email/sending_code") :
                L10n.L("account/login/continue");
            AutomationProperties.SetName(
                SendEmailCodeButton, SendEmailCodeLabelText.Text);
        }

        /// <summary>
        /// Toggles the phone verify spinner and label; unlike the code request buttons, it leaves
        /// the automation name unchanged.
        /// </summary>
        private void SetPhoneSignInVisual(bool busy)
        {
            PhoneSignInRing.IsActive = busy;
            PhoneSignInRing.Visibility =
                busy ? Visibility.Visible : Visibility.Collapsed;
            VerifyPhoneCodeLabelText.Text = busy ?
                L10n.L("account/signing_in") :
                L10n.L("account/email/verify");
        }

        private void SetEmailSignInVisual(bool busy)
        {
            EmailSignInRing.IsActive = busy;
            EmailSignInRing.Visibility =
                busy ? Visibility.Visible : Visibility.Collapsed;
            VerifyEmailCodeLabelText.Text = busy ?
                L10n.L("account/signing_in") :
                L10n.L("account/email/verify");
        }
        /// <summary>
        /// Returns without consuming the pending action when the dialog is closed, a sync or
        /// another resume is running, or no account is signed in, so a later call can still pick
        /// the action up.
        /// </summary>
        private async Task ResumePendingPurchaseAfterAuthenticationAsync() {
            if (_isClosed || _membershipSyncInFlight ||
                _resumingMembershipAction || _viewModel.CurrentAccountId == null)
                return;
            // A trial claim waits while trial status or the catalog is loading;
            // RefreshTrialStatusAsync calls back here when it finishes with a Trial action
            // pending.
            if (_pendingAction == PendingMembershipAction.Trial &&
                (_trialStatusBusy || _catalogLoading))
                return;
            // If a continuation epoch was recorded and the login has since changed, the pending
            // action belongs to another sign-in and is discarded. A null epoch skips this check.
            if (_continuationEpoch != null && CaptureLoginEpoch() != _continuationEpoch) {
                _pendingAction = PendingMembershipAction.None;
                _pendingRegion = null;
                _pendingGiftPolicy = null; _pendingPlanId = null; return;
            }
            _resumingMembershipAction = true;
            try {
                // The pending fields are copied and cleared before any await, so each stored
                // action runs at most once, even if it fails or another call arrives mid-run.
                var action = _pendingAction; var planId = _pendingPlanId;
                var trialPolicy = _pendingGiftPolicy;
                var expectedRegion = _pendingRegion;
                _pendingRegion = null;
                _pendingGiftPolicy = null;
                _pendingAction = PendingMembershipAction.None; _pendingPlanId = null;
                // An action requested under another region is dropped. None skips this test, so
                // purchase reconciliation below still runs.
                if (action != PendingMembershipAction.None &&
                    expectedRegion != _viewModel.AccountEndpoint.Region) return;
                if (action == PendingMembershipAction.Trial) {
                    // If the trial policy changed since the request, no claim is made and only a
                    // sync pending notice is shown.
                    if (trialPolicy != _trialPolicy) {
                        ShowMembershipStatus(L10n.L("account/membership/sync_pending"));
                        return;
                    }
                    await ClaimRegistrationTrialAsync(); return;
                }
                if (action == PendingMembershipAction.TrialEligibility) {
                    await RefreshTrialStatusAsync(); return;
                }
                if (action == PendingMembershipAction.Purchase) {
                    // The plan is looked up again by id in the current plan list; if it is no
                    // longer listed, the product unavailable message is shown instead of a
                    // checkout.
                    _selectedPlan = _plans.FirstOrDefault(plan => plan.Id == planId);
                    if (_selectedPlan == null) {
                        ShowMembershipStatus(L10n.L("account/store/product_unavailable"));
                        return;
                    }
                    await OpenPlanCheckoutAsync();
                } else if (action == PendingMembershipAction.WebStore) {
                    await OpenWebStoreAsync();
                }
                else if (_reconcilePurchaseOnLoad ||
                         _viewModel.CurrentPurchaseFlight != null)
                {
                    await ReconcileCompletedWebPurchaseAsync(
                        _purchaseCompletionCallback);
                }
            }
            finally {
                _resumingMembershipAction = false;
                if (!_isClosed) RenderProfile();
            }
        }
        /// <summary>
        /// Records what the user wanted before signing in: the region always, the trial policy only
        /// for Trial and the plan id only for Purchase.
        /// </summary>
        private void RequestSignIn(PendingMembershipAction action)
        {
            _pendingAction = action;
            _pendingRegion = _viewModel.AccountEndpoint.Region;
            _pendingGiftPolicy = action == PendingMembershipAction.Trial ?
                _trialPolicy : null;
            _pendingPlanId = action == PendingMembershipAction.Purchase ?
                _selectedPlan?.Id : null;
            // In purchase-only mode, the request is packaged into AuthenticationRequest and the
            // dialog hides. Otherwise the sign-in form is shown with a prompt and the email field
            // gets focus.
            if (_purchaseOnly) {
                // The flags mean, in order: trial claim, web store and trial eligibility check.
                AuthenticationRequest = new ProAuthenticationRequest(
                    action == PendingMembershipAction.Trial, _pendingPlanId,
                    _pendingRegion!.Value, _pendingGiftPolicy,
                    null,
                    action == PendingMembershipAction.WebStore,
                    action == PendingMembershipAction.TrialEligibility);
                Hide();
                return;
            }
            RenderProfile();
            ShowMembershipStatus(L10n.L("account/store/sign_in_required"));
            _viewModel.ShowToast(L10n.L("account/store/sign_in_required"));
            EmailTextBox.Focus(FocusState.Programmatic);
        }
        /// <summary>
        /// Ignored while a sign-in is running. Otherwise it clears every pending field so nothing
        /// resumes after a later sign-in.
        /// </summary>
        private void OnSignInBackClick(object sender, RoutedEventArgs e) {
            if (_signInInFlight) return;
            _pendingAction = PendingMembershipAction.None; _pendingPlanId = null;
            _pendingRegion = null;
            _pendingGiftPolicy = null;
            RenderProfile();
        }
        /// <summary>
        /// Each call takes a new generation number, and only the newest call may store results or
        /// clear the busy flag. If call A (generation 1) finishes after call B (generation 2)
        /// started, A's status is discarded and its finally leaves the busy state to B.
        /// </summary>
        private async Task RefreshTrialStatusAsync()
        {
            var epoch = CaptureLoginEpoch();
            var generation = Interlocked.Increment(ref _trialStatusGeneration);
            // Cached status is cleared at the start so a stale result is never rendered during the
            // reload.
            _accountTrialStatus = null;
            _trialStatusEpoch = null;
            // Without a login epoch or account, the call only clears the busy flag and does not
            // re-render.
            if (_isClosed || epoch == null || _viewModel.CurrentAccountId == null)
            {
                _trialStatusBusy = false;
                return;
            }
            _trialStatusBusy = true;
            RenderTrialQualification();
            try
            {
                // The policy is fetched only while none is known. A failure is logged and the
                // status fetch still runs with a null policy.
                if (_trialPolicy == null)
                {
                    try
                    {
                        var policy = await _viewModel.GetTrialPolicyAsync(
                            _dialogCts.Token);
                        // The fetched policy is kept only if this call is still the newest, the
                        // login is unchanged and no other call stored a policy first.
                        if (!_isClosed &&
                            generation == _trialStatusGeneration &&
                            epoch == CaptureLoginEpoch() &&
                            _trialPolicy == null)
                        {
                            _trialPolicy = policy;
                        }
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception exception)
                    {
                        Logger.Log(
                            "Account",
                            "Trial policy unavailable type=" +
                                exception.GetType().Name);
                    }
                }
                var status = await _viewModel.GetTrialStatusAsync(
                    _dialogCts.Token);
                if (_isClosed ||
                    generation != _trialStatusGeneration ||
                    epoch != CaptureLoginEpoch()) return;
                _accountTrialStatus = status;
                // The status is tagged with its epoch; RenderTrialQualification ignores status
                // from another login.
                _trialStatusEpoch = epoch;
            }
            catch (OperationCanceledException) { return; }
            catch (Exception exception)
            {
                Logger.Log(
                    "Account",
                    "Trial qualification unavailable: " + exception.GetType().Name);
            }
            finally
            {
                // Only the newest generation ends the busy state, re-renders and retries a pending
                // Trial action that was deferred while busy.
                if (!_isClosed && generation == _trialStatusGeneration)
                {
                    _trialStatusBusy = false;
                    RenderTrialQualification();
                    if (_pendingAction == PendingMembershipAction.Trial)
                        _ = ResumePendingPurchaseAfterAuthenticationAsync();
                }
            }
        }
        /// <summary>
        /// Hides the trial panel when the site owns membership actions, the account already has
        /// Pro, the dialog is for authentication only, or no one is signed in outside purchase-only
        /// mode.
        /// </summary>
        private void RenderTrialQualification()
        {
            if (SiteOwnsMembershipActions || _viewModel.HasProMembership ||
                _authenticationOnly ||
                (!_purchaseOnly && _viewModel.CurrentAccountId == null))
            {
                TrialOfferPanel.Visibility = Visibility.Collapsed;
                return;
            }
            TrialOfferPanel.Visibility = Visibility.Visible;
            // Status loaded under a different login epoch is treated as unknown.
            var status = _trialStatusEpoch == CaptureLoginEpoch() ?
                _accountTrialStatus : null;
            var signedIn = _viewModel.CurrentAccountId != null;
            var canClaim = signedIn && HasVerifiedTrialEligibility &&
                AccountTrialStatus.CanClaim(status, _trialPolicy);
            ProTrialTitleText.Text = canClaim
                ? L10n.L("membership/trial/claim_cta")
                : L10n.L("account/membership/gift_check");
            // The terms text is chosen in this order: signed out, loading, expired or active trial
            // (with its day count), already used, claimable, otherwise a fallback.
            ProTrialTermsText.Text = !signedIn
                ? StudioText.Key("s_dcf7fee72d")
                : _trialStatusBusy
                ? StudioText.Key("s_de5d31cee5")
                : status?.Status is "expired" or "active"
                ? L10n.L(
                    status.Status == "expired"
                        ? "windows/studio/trial_original_ended"
                        : "windows/studio/trial_original_active",
                    status.Days)
                : status?.Status == "used"
                ? StudioText.Key("s_1aaf68cfe1")
                : canClaim
                ? L10n.L("membership/trial/explicit_explanation")
                : StudioText.Key("s_6eabe2ff2a");
            // The button shows when signed out, when a claim is possible, or when status is
            // unknown so it can trigger a check. It hides once a known status rules out a claim.
            StartCardTrialButton.Visibility = !signedIn ||
                canClaim || status == null
                ? Visibility.Visible
                : Visibility.Collapsed;
            StartCardTrialButton.Content = canClaim
                ? ProTrialTitleText.Text
                : L10n.L("account/membership/trial_check_cta");
            // Disabled while any trial, catalog, checkout, sign-in or sync operation is running.
            StartCardTrialButton.IsEnabled = !_trialStatusBusy && !_catalogLoading &&
                !_checkoutInFlight && !_signInInFlight && !_membershipSyncInFlight;
            // When a registration gift note applies, the note replaces the title and both the
            // terms and the button are hidden.
            if (RegistrationGiftPresentation.NoteDays(
                _trialPolicy, signedIn, status != null) is int noteDays)
            {
                ProTrialTitleText.Text = string.Format(
                    L10n.L("membership/registration_trial_note"), noteDays);
                ProTrialTermsText.Visibility = Visibility.Collapsed;
                StartCardTrialButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                ProTrialTermsText.Visibility = Visibility.Visible;
            }
            // Applied last, so the benefits section in purchase-only mode hides the panel whatever
            // was set above.
            if (_purchaseOnly && _proSection == "benefits")
                TrialOfferPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Claims only after reloading the trial status, using eligibility, login epoch and policy
        /// captured at click time. All must still hold after the reload, and the policy must be
        /// unchanged.
        /// </summary>
        private async Task ClaimRegistrationTrialAsync() {
            if (_isClosed || _viewModel.CurrentAccountId == null ||
                _viewModel.HasProMembership || _membershipSyncInFlight ||
                _trialStatusBusy)
                return;
            var eligibleAtClick = HasVerifiedTrialEligibility;
            var clickedEpoch = CaptureLoginEpoch();
            var clickedPolicy = _trialPolicy;
            await RefreshTrialStatusAsync();
            if (_isClosed || _viewModel.HasProMembership ||
                clickedEpoch != CaptureLoginEpoch() || !eligibleAtClick ||
                !HasVerifiedTrialEligibility) return;
            var policy = _trialPolicy;
            // A changed policy or a failed claim check after the reload shows the trial disabled
            // terms message instead of claiming.
            if (policy != clickedPolicy ||
                !AccountTrialStatus.CanClaim(_accountTrialStatus, policy)) {
                ShowMembershipStatus(L10n.L("pro/trial_disabled_terms"));
                return;
            }
            var epoch = clickedEpoch;
            _membershipSyncInFlight = true; RenderProfile();
            ShowMembershipStatus(L10n.L("account/membership/syncing"));
            try {
                var claimed = await _viewModel.TrialFlow.ClaimCurrentAccountGiftAsync(
                    policy, _dialogCts.Token);
                if (_isClosed || epoch != CaptureLoginEpoch()) return;
                // A SYNC_PENDING failure is not reported; it goes on to polling because the grant
                // may still arrive.
                if (!claimed && _viewModel.TrialFlow.FailureCode != "SYNC_PENDING") {
                    ShowMembershipStatus(L10n.L("account/membership/sync_failed") +
                        " (" + AccountFailureCodePolicy.Safe(
                            _viewModel.TrialFlow.FailureCode) + ")");
                    return;
                }
                // Polling is capped at 35 seconds and also stops when the dialog closes; the
                // source is disposed when the try block exits.
                using var syncCts = CancellationTokenSource.CreateLinkedTokenSource(
                    _dialogCts.Token);
                syncCts.CancelAfter(TimeSpan.FromSeconds(35));
                // The poller gets a validity test (dialog open, same login), the two refresh steps
                // to run, and Pro membership as the success test.
                var result = await MembershipReconciliationPoller.RunAsync(
                    () => !_isClosed && epoch == CaptureLoginEpoch(),
                    new Func<Task>[]
                    {
                        () => _viewModel.SyncEntitlementsAsync(syncCts.Token),
                        () => RefreshMembershipSummaryAsync(syncCts.Token)
                    },
                    () => _viewModel.HasProMembership, syncCts.Token);
                if (_isClosed || epoch != CaptureLoginEpoch()) return;
                ShowMembershipStatus(
                    result == MembershipReconciliationResult.Synchronized
                        ? L10n.L("account/membership/synced")
                        : L10n.L("account/membership/sync_retry_needed"));
                PresentTrialCelebrationIfNeeded();
            } catch (OperationCanceledException) { return; }
            catch (Exception exception) {
                Logger.Log("Account", "Explicit trial failed type=" +
                    exception.GetType().Name);
                if (!_isClosed && epoch == CaptureLoginEpoch())
                    ShowMembershipStatus(L10n.L("account/membership/sync_failed"));
            }
            finally {
                _membershipSyncInFlight = false;
                // Sync ends, the view re-renders, and a new trial status load starts without being
                // awaited.
                if (!_isClosed) { RenderProfile(); _ = RefreshTrialStatusAsync(); }
            }
        }
        /// <summary>
        /// Refreshes the membership policy, profile, membership summary and account trial in
        /// sequence, each awaited before the next.
        /// </summary>
        private async void OnRefreshClick(object sender, RoutedEventArgs e) {
            await _viewModel.RefreshMembershipPolicyAsync(_dialogCts.Token);
            await _viewModel.RefreshAccountProfileAsync();
            await RefreshMembershipSummaryAsync();
            await RefreshAccountTrialAsync();
        }
        private async void OnRestoreMembershipClick(object sender, RoutedEventArgs e)
        {
            if (_membershipSyncInFlight || _isClosed) return;
            var tokenProvider = _viewModel.AccessTokenProvider;
            // Restore needs a token provider that can capture a login epoch; otherwise the click
            // does nothing.
            if (tokenProvider is not IAccountLoginEpochGuard guard ||
                !guard.TryCaptureLoginEpoch(out var epoch)) return;
            _membershipSyncInFlight = true;
            RestoreMembershipButton.IsEnabled = false;
            ShowMembershipStatus(L10n.L("account/membership/syncing"));
            try
            {
                // CancellationToken.None lets the sync finish after close. AcceptsProgress is
                // checked after each step, and any result other than true, including null, stops
                // further UI updates.
                var entitlementSynced = await _viewModel.SyncEntitlementsAsync(
                    CancellationToken.None);
                if (EntitlementLateResultPolicy.AcceptsProgress(this, guard, epoch) != true) return;
                var profileSynced = await _viewModel.RefreshAccountProfileAsync();
                if (EntitlementLateResultPolicy.AcceptsProgress(this, guard, epoch) != true) return;
                await RefreshMembershipSummaryAsync();
                if (EntitlementLateResultPolicy.AcceptsProgress(this, guard, epoch) != true) return;
                // A successful entitlement sync shows synced; a profile-only success shows
                // partial; if neither succeeded, service unavailable.
                ShowMembershipStatus(entitlementSynced
                    ? L10n.L("account/membership/synced")
                    : profileSynced ? L10n.L("account/membership/sync_partial")
                    : L10n.L("account/membership/service_unavailable"));
            }
            catch (Exception exception)
            {
                Logger.Log("Account", "Manual membership sync failed: " +
                    exception.GetType().Name);
                if (EntitlementLateResultPolicy.AcceptsProgress(this, guard, epoch) == true)
                    ShowMembershipStatus(L10n.L("account/membership/sync_failed"));
            }
            finally
            {
                // Restore is re-enabled only while an access token is present.
                _membershipSyncInFlight = false;
                if (!_isClosed)
                    RestoreMembershipButton.IsEnabled =
                        !string.IsNullOrWhiteSpace(_viewModel.AccessTokenProvider.AccessToken);
            }
        }
        private async void OnBuyProClick(object sender, RoutedEventArgs e) => await OpenPlanCheckoutAsync();
        private async void OnWebStoreFallbackClick(object sender, RoutedEventArgs e) => await OpenWebStoreAsync();
        /// <summary>
        /// Switches to the website section without any I/O and returns a completed task so callers
        /// can await it like the checkout path.
        /// </summary>
        private Task OpenWebStoreAsync() {
            if (!_isClosed && !_checkoutInFlight) {
                _proSection = "website"; WebsiteSectionTab.IsChecked = true;
                RenderProSections();
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Signed out starts sign-in for an eligibility check; a verified claimable account claims;
        /// any other state reloads trial status.
        /// </summary>
        private async void OnStartCardTrialClick(object sender, RoutedEventArgs e)
        {
            if (_isClosed || _checkoutInFlight || _signInInFlight ||
                _membershipSyncInFlight || _trialStatusBusy || _catalogLoading)
                return;
            if (_viewModel.CurrentAccountId == null)
                RequestSignIn(PendingMembershipAction.TrialEligibility);
            else if (HasVerifiedTrialEligibility &&
                     AccountTrialStatus.CanClaim(_accountTrialStatus, _trialPolicy))
                await ClaimRegistrationTrialAsync();
            else
                await RefreshTrialStatusAsync();
        }

        /// <summary>
        /// The selected plan is captured first so a later selection change can be detected.
        /// Checkout needs a Pro link and a plan whose checkout is available. A signed-out user is
        /// sent to sign-in with the purchase kept pending.
        /// </summary>
        private async Task OpenPlanCheckoutAsync()
        {
            var plan = _selectedPlan;
            if (_checkoutInFlight || _isClosed || _membershipLinks?.Pro == null || plan?.CheckoutAvailable != true) return;
            if (_viewModel.CurrentAccountId == null) { RequestSignIn(PendingMembershipAction.Purchase); return; }
            var tokenProvider = _viewModel.AccessTokenProvider;
            if (tokenProvider is not IAccountLoginEpochGuard guard ||
                !guard.TryCaptureLoginEpoch(out var epoch)) return;
            // Both membership buttons are disabled before any await; the finally block re-renders
            // once the flag is cleared.
            _checkoutInFlight = true; BuyProButton.IsEnabled = StartCardTrialButton.IsEnabled = false;
            ShowMembershipStatus(L10n.L("account/membership/checkout_starting"));
            try {
                // An unfinished purchase is shown again instead of requesting a new quote.
                if (_viewModel.HasPendingPurchase) {
                    RenderPendingPurchase(); return;
                }
                var quote = await _viewModel.GetMembershipPurchaseQuoteAsync(plan, _dialogCts.Token);
                // The quote is dropped if the login epoch no longer accepts progress or the user
                // picked another plan during the await.
                if (EntitlementLateResultPolicy.AcceptsProgress(this, guard, epoch) != true ||
                    _selectedPlan != plan) return;
                _purchaseQuote = quote;
                // The quote is stored with its epoch, tying it to this login.
                _purchaseQuoteEpoch = epoch;
                RenderPurchaseQuote();
            } catch (OperationCanceledException) { }
            catch (Exception exception) {
                Logger.Log("Account", "Create purchase intent failed: " + exception.GetType().Name);
                if (EntitlementLateResultPolicy.AcceptsProgress(this, guard, epoch) == true)
                {
                    // An AccountException's code is mapped to a membership message, falling back
                    // to the generic checkout failure when no mapping exists.
                    var codeKey = exception is AccountException accountException
                        ? AccountFailureCodePolicy.MembershipMessageKey(accountException.ErrorCode) ?? "account/membership/checkout_failed"
                        : "account/membership/checkout_failed";
                    ShowMembershipStatus(L10n.L(codeKey));
                }
            } finally { _checkoutInFlight = false; if (!_isClosed) RenderProfile(); }
        }
}
