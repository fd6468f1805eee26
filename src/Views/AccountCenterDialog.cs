/*
 * Renders the account dialog's identity header and the copyable member ID, the membership quote
 * and pending-order panels, the sign-in gift note, the login consent and the resend countdown for
 * sign-in codes. After every await the code checks the shared state again: _isClosed, the login
 * epoch from CaptureLoginEpoch, and for some methods the endpoint. This drops results that arrive
 * after the dialog closed or the session changed. Generation counters (_copyFeedbackGeneration,
 * _signInGiftGeneration, _emailCodeRequestGeneration) make sure only the newest run of an
 * overlapping async operation touches the UI. _checkoutInFlight blocks a second checkout and is
 * always cleared in a finally block, which then re-renders the profile.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;

namespace SelvoNor.Views
{
    public partial class AccountCenterDialog
    {
        /// <summary>
        /// Fills the identity rows from the profile. A null profile gets placeholder values and
        /// returns early. Otherwise only the display name, the member code and the signed-in status
        /// are overridden, and only where the rules below apply.
        /// </summary>
        void RenderIdentity(AccountProfile profile, bool hasToken)
        {
            ProfilePhoneLabelText.Text = L10n.L("account/profile/phone");
            string? phoneLabel = CurrentPhoneLabel;
            // Requires that no phone label exists and that the email ends with "@phone.local",
            // ignoring case. A null profile or null email yields false through the == true
            // comparison.
            bool genericEmailLogin = phoneLabel is null && profile?.Email?.EndsWith("@phone.local", StringComparison.OrdinalIgnoreCase) == true;
            bool phoneUnbound = phoneLabel is null && !genericEmailLogin;
            PhoneValueText.Text = phoneLabel ??
                (genericEmailLogin ? L10n.L("account/profile/phone_login") : L10n.L("account/profile/phone_unbound"));
            PhoneValueText.Foreground = phoneUnbound
                ? JDThemeBrushes.TextSecondary
                : (Brush)JDThemeBrushes.TextPrimary;
            // Shown only when a token exists but no profile has arrived. Its wording depends on
            // whether the profile load is still running.
            ProfileStateText.Visibility = hasToken && profile is null ? Visibility.Visible : Visibility.Collapsed;
            ProfileStateText.Text = L10n.L(_viewModel.AccountProfile.IsLoading ? "account/profile/loading" : "account/profile/retry_hint");
            if (profile is null)
            {
                // Falls back to the phone label, then to the dialog title. The member code falls
                // back to the current account id, then to an em dash.
                DisplayNameText.Text = phoneLabel ?? L10n.L("account/dialog_title");
                MemberCodeText.Text = _viewModel.CurrentAccountId ?? "—";
                EmailText.Text = L10n.L("account/profile/loading");
                RegionText.Text = L10n.L(_viewModel.AccountEndpoint.Region == AccountRegion.Cn
                    ? "account/region_cn" : "account/region_global");
                SignedInStatusText.Text = L10n.L("account/profile/session_ready");
                // Runs after MemberCodeText is set because the header falls back to that text when
                // no copyable code exists.
                UpdateCopyableIdHeader();
                return;
            }
            // The phone label replaces the profile name only when the policy treats the name as
            // generic. Otherwise this method leaves DisplayNameText as it was.
            if (phoneLabel is not null && AccountPresentationPolicy.IsGenericName(profile.Name))
                DisplayNameText.Text = phoneLabel;
            // A blank member code is replaced by the account id. A non-blank one is left untouched
            // here.
            if (string.IsNullOrWhiteSpace(profile.MemberCode))
                MemberCodeText.Text = profile.AccountId;
            SignedInStatusText.Text = L10n.L("account/signed_in");
            UpdateCopyableIdHeader();
        }

        void UpdateCopyableIdHeader()
        {
            string? memberCode = CopyableMemberCode;
            bool canCopy = !string.IsNullOrWhiteSpace(memberCode);
            // Example: a 20-character code shows as "ID " plus its first 8 characters and "…".
            // With nothing to copy, the header mirrors MemberCodeText, the tooltip is removed and
            // both copy buttons are disabled.
            HeaderMemberCodeText.Text = canCopy ? $"ID {ShortId(memberCode!)}" : MemberCodeText.Text ?? "—";
            ToolTipService.SetToolTip(HeaderCopyIdButton, canCopy ? memberCode : null);
            HeaderCopyIdButton.IsEnabled = canCopy;
            IdentityCopyIdButton.IsEnabled = canCopy;
        }

        /// <summary>
        /// Ids of 12 characters or fewer are kept whole. A 13-character id already shrinks to 8
        /// characters plus an ellipsis.
        /// </summary>
        static string ShortId(string id) => id.Length > 12 ? id[..8] + "…" : id;

        /// <summary>
        /// Uses the profile's member code, then its account id, but only when the policy says the
        /// loaded profile belongs to the current account and region. Otherwise, or when both are
        /// blank, it returns CurrentAccountId, which may be null.
        /// </summary>
        string? CopyableMemberCode
        {
            get
            {
                AccountProfile? profile = _viewModel.AccountProfile.Profile;
                if (profile is not null &&
                    AccountPresentationPolicy.MatchesSession(profile, _viewModel.CurrentAccountId,
                        _viewModel.AccountEndpoint.Region))
                {
                    if (!string.IsNullOrWhiteSpace(profile.MemberCode))
                        return profile.MemberCode;
                    if (!string.IsNullOrWhiteSpace(profile.AccountId))
                        return profile.AccountId;
                }
                return _viewModel.CurrentAccountId;
            }
        }

        /// <summary>
        /// Reads the value at click time and does nothing if it is blank. A clipboard failure is
        /// logged with only the exception type, and no copied feedback is shown.
        /// </summary>
        async void OnCopyMemberIdClick(object sender, RoutedEventArgs e)
        {
            string? value = CopyableMemberCode;
            if (string.IsNullOrWhiteSpace(value)) return;
            try
            {
                var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(value!);
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Copy Pririlia ID failed type={ex.GetType().Name}");
                return;
            }
            // Each click bumps the counter. If a second click comes within 1.8 seconds, the first
            // click's revert is skipped, so the icons revert only 1.8 seconds after the last
            // click.
            int generation = ++_copyFeedbackGeneration;
            HeaderCopyIdIcon.Glyph = "\uE73E";
            HeaderCopyIdIcon.Foreground = JDThemeBrushes.Success;
            HeaderCopyIdFeedbackText.Text = L10n.L("account/profile/id_copied");
            HeaderCopyIdFeedbackText.Visibility = Visibility.Visible;
            IdentityCopyIdIcon.Glyph = "\uE73E";
            IdentityCopyIdIcon.Foreground = JDThemeBrushes.Success;
            IdentityCopyIdLabelText.Text = L10n.L("account/profile/id_copied");
            IdentityCopyIdLabelText.Foreground = JDThemeBrushes.Success;
            try
            {
                // The delay uses the dialog token, so closing the dialog cancels it and the method
                // returns without touching controls.
                await Task.Delay(TimeSpan.FromSeconds(1.8), _dialogCts.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            if (_isClosed || generation != _copyFeedbackGeneration) return;
            HeaderCopyIdIcon.Glyph = "\uE8C8";
            HeaderCopyIdIcon.Foreground = JDThemeBrushes.TextSecondary;
            HeaderCopyIdFeedbackText.Visibility = Visibility.Collapsed;
            IdentityCopyIdIcon.Glyph = "\uE8C8";
            IdentityCopyIdIcon.Foreground = JDThemeBrushes.TextPrimary;
            IdentityCopyIdLabelText.Text = L10n.L("account/profile/copy_id");
            IdentityCopyIdLabelText.Foreground = JDThemeBrushes.TextPrimary;
        }

        async void OnWebSignInClick(object sender, RoutedEventArgs e) =>
            await SignInForPurchaseAsync(null, useWebLogin: true);

        void OnRegionSwitchClick(object sender, RoutedEventArgs e)
        {
            // Switching is refused while a sign-in is running or an account is signed in. Both the
            // phone and email code forms are reset, so no half-entered code carries over to the
            // other region.
            if (_signInInFlight || _viewModel.CurrentAccountId is not null) return;
            SwitchRegion(_viewModel.AccountEndpoint.Region == AccountRegion.Cn
                ? AccountRegion.Global : AccountRegion.Cn);
            PhoneCodeTextBox.Text = EmailCodeTextBox.Text = "";
            PhoneCodePanel.Visibility = EmailCodePanel.Visibility = Visibility.Collapsed;
            PhoneTextBox.IsEnabled = EmailTextBox.IsEnabled = true;
            PhoneStatusText.Visibility = EmailStatusText.Visibility = Visibility.Collapsed;
            // The task is discarded. RefreshSignInGiftNoteAsync catches its own request failures
            // and guards itself with a generation counter.
            _ = RefreshSignInGiftNoteAsync();
        }

        async Task RefreshAccountTrialAsync()
        {
            // The epoch and endpoint are captured before the request. The fetched policy is stored
            // only if the dialog is still open and neither value changed.
            AccountLoginEpoch epoch = CaptureLoginEpoch();
            AccountEndpoint endpoint = _viewModel.AccountEndpoint;
            try
            {
                RegistrationTrialPolicy policy = await _viewModel.GetRegistrationTrialPolicyAsync(_dialogCts.Token);
                if (_isClosed || epoch != CaptureLoginEpoch() || endpoint != _viewModel.AccountEndpoint) return;
                _trialPolicy = policy;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Trial policy unavailable type={ex.GetType().Name}");
            }
            // Runs after success, failure or cancellation alike. On failure the previous
            // _trialPolicy stays in place, and the status refresh still happens for the same
            // session.
            if (!_isClosed && epoch == CaptureLoginEpoch() && endpoint == _viewModel.AccountEndpoint)
                await RefreshTrialStatusAsync();
        }

        /// <summary>
        /// Does not log out. It toggles the confirmation panel and focuses the confirm button when
        /// the panel appears.
        /// </summary>
        void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("Account", "Logout requested");
            LogoutConfirmPanel.Visibility = LogoutConfirmPanel.Visibility == Visibility.Visible
                ? Visibility.Collapsed : Visibility.Visible;
            if (LogoutConfirmPanel.Visibility == Visibility.Visible) ConfirmLogoutButton.Focus(FocusState.Programmatic);
        }

        void OnCancelLogoutClick(object sender, RoutedEventArgs e) =>
            LogoutConfirmPanel.Visibility = Visibility.Collapsed;

        /// <summary>
        /// The quote and its epoch are cleared together, so no stored quote can outlive the login
        /// it was issued under.
        /// </summary>
        void ClearPurchaseQuote()
        {
            _purchaseQuote = null;
            _purchaseQuoteEpoch = null;
            PurchaseQuotePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the panel only for a quote from the current login epoch that still matches the
        /// selected plan. Any mismatch discards the stored quote instead of just hiding it.
        /// </summary>
        void RenderPurchaseQuote()
        {
            MembershipPurchaseQuote? quote = _purchaseQuote;
            if (quote is null || _purchaseQuoteEpoch != CaptureLoginEpoch() || !QuoteMatchesCurrentPlan(quote))
            {
                ClearPurchaseQuote();
                return;
            }
            PurchaseQuoteSummary.Text = L10n.L("windows/purchase/quote_summary",
                quote.Amount(quote.TargetMinor), quote.Amount(quote.CreditMinor), quote.Amount(quote.PayableMinor));
            PurchaseQuoteDates.Text = L10n.L("windows/purchase/quote_dates",
                DisplayQuoteDate(quote.TargetValidFrom), DisplayQuoteDate(quote.TargetValidUntil));
            // The preserved-Pro line is appended only when sources exist. Each source's ValidUntil
            // is formatted, and unparseable dates show an em dash.
            if (quote.Sources.Count > 0)
            {
                PurchaseQuoteDates.Text += "\n" + L10n.L("windows/purchase/pro_preserved",
                    string.Join(", ", quote.Sources.Select(s => DisplayQuoteDate(s.ValidUntil!))));
            }
            PurchaseQuoteHint.Text = L10n.L("windows/purchase/quote_hint");
            PurchaseQuoteConfirm.Content = L10n.L("windows/purchase/quote_confirm");
            PurchaseQuoteCancel.Content = L10n.L("windows/purchase/quote_cancel");
            PurchaseQuoteConfirm.IsEnabled = !_checkoutInFlight && QuoteMatchesCurrentPlan(quote);
            PurchaseQuotePanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Requires a selected plan, a signed-in account and the same plan id. It also requires
        /// quote.IsValid for that account, plan, expected lease region and commerce environment,
        /// given the current UTC time, so validity is judged anew at each call.
        /// </summary>
        bool QuoteMatchesCurrentPlan(MembershipPurchaseQuote quote)
        {
            ProPlanOption? plan = _selectedPlan;
            return plan is not null && _viewModel.CurrentAccountId is string accountId &&
                plan.Id == quote.PlanId && quote.IsValid(accountId, plan,
                _viewModel.AccountEndpoint.ExpectedLeaseRegion, _viewModel.CommerceEnvironment, DateTimeOffset.UtcNow);
        }

        /// <summary>
        /// Parses with the current culture and shows the local general short date and time. Text
        /// that does not parse becomes an em dash.
        /// </summary>
        static string DisplayQuoteDate(string raw) =>
            DateTimeOffset.TryParse(raw, out DateTimeOffset parsed)
                ? parsed.ToLocalTime().ToString("g")
                : "—";

        void OnCancelPurchaseQuoteClick(object sender, RoutedEventArgs args)
        {
            // Cancelling is ignored while a checkout is running, so the quote stays until that
            // request settles.
            if (_checkoutInFlight) return;
            ClearPurchaseQuote();
            RenderSelectedPlan();
        }

        async void OnConfirmPurchaseQuoteClick(object sender, RoutedEventArgs args)
        {
            // Every condition is checked again at click time. The quote's own epoch is then kept,
            // so later checks compare against the login the quote was issued under.
            if (_checkoutInFlight || _isClosed || _purchaseQuote is not { } quote ||
                _purchaseQuoteEpoch != CaptureLoginEpoch() || _selectedPlan is not { } plan ||
                !QuoteMatchesCurrentPlan(quote)) return;
            AccountLoginEpoch epoch = _purchaseQuoteEpoch!;
            // Set before the first await, then the plan is re-rendered so the busy state shows.
            // The finally block clears the flag even on failure or cancellation.
            _checkoutInFlight = true;
            RenderSelectedPlan();
            try
            {
                PurchaseCheckout checkout = await _viewModel.CreatePurchaseCheckoutAsync(
                    plan, _dialogCts.Token, quote);
                // If the login changed during the request, the checkout is dropped without opening
                // the page.
                if (_isClosed || epoch != CaptureLoginEpoch()) return;
                ClearPurchaseQuote();
                await OpenMembershipPageAsync(checkout.Url, L10n.L("account/membership/checkout_page"));
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Quoted purchase failed: {ex.GetType().Name}");
                // On failure, the quote is cleared and the failure message shown only if the
                // dialog is still open for the same login.
                if (!_isClosed && epoch == CaptureLoginEpoch())
                {
                    ClearPurchaseQuote();
                    ShowMembershipStatus(L10n.L("windows/purchase/quote_failed"));
                }
            }
            finally
            {
                _checkoutInFlight = false;
                if (!_isClosed) RenderProfile();
            }
        }

        /// <summary>
        /// Panel visibility follows HasPendingPurchase, but the text is rebuilt only when a plan id
        /// exists.
        /// </summary>
        void RenderPendingPurchase()
        {
            string? selector = _viewModel.PendingPurchasePlanId;
            PendingPurchasePanel.Visibility = _viewModel.HasPendingPurchase
                ? Visibility.Visible : Visibility.Collapsed;
            if (selector is null) return;
            string[] values = selector.Split('.');
            // Splits the plan id on dots. For example, "pro.monthly" becomes "PRO · " plus the
            // localized "account/store/monthly". An id without a dot shows "—".
            string planName = values.Length >= 2
                ? values[0].ToUpperInvariant() + " · " + L10n.L($"account/store/{values[1]}")
                : "—";
            PendingPurchaseText.Text = L10n.L("windows/purchase/pending_order", planName);
            PendingPurchaseContinue.Content = L10n.L("windows/purchase/pending_continue");
            PendingPurchaseManage.Content = L10n.L("windows/purchase/pending_manage");
            // Both buttons are disabled while a checkout or a membership sync is in flight.
            PendingPurchaseContinue.IsEnabled = PendingPurchaseManage.IsEnabled =
                !_checkoutInFlight && !_membershipSyncInFlight;
        }

        async void OnContinuePendingPurchaseClick(object sender, RoutedEventArgs args)
        {
            if (_checkoutInFlight || _isClosed) return;
            AccountLoginEpoch epoch = CaptureLoginEpoch();
            // A null epoch means there is no session to resume an order for, so nothing starts.
            if (epoch is null) return;
            _checkoutInFlight = true;
            RenderSelectedPlan();
            RenderPendingPurchase();
            try
            {
                PurchaseCheckout checkout = await _viewModel.ResumeCurrentPurchaseCheckoutAsync(_dialogCts.Token);
                // The checkout page opens only if the same login is still active when the resumed
                // checkout returns.
                if (!_isClosed && epoch == CaptureLoginEpoch())
                    await OpenMembershipPageAsync(checkout.Url, L10n.L("account/membership/checkout_page"));
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Pending order resume failed: {ex.GetType().Name}");
                if (!_isClosed && epoch == CaptureLoginEpoch())
                    ShowMembershipStatus(L10n.L("account/membership/purchase_pending"));
            }
            finally
            {
                _checkoutInFlight = false;
                if (!_isClosed) RenderProfile();
            }
        }

        async void OnManagePendingPurchaseClick(object sender, RoutedEventArgs args) =>
            await OpenWebsiteAsync(MembershipWebsiteDestination.Orders);

        async Task RefreshSignInGiftNoteAsync()
        {
            // Each call hides the note and takes a new generation number, so when calls overlap,
            // for example after quick region switches, only the newest can show the note.
            int generation = ++_signInGiftGeneration;
            SignInGiftNoteText.Visibility = Visibility.Collapsed;
            // The note is only for signed-out users.
            if (_isClosed || _viewModel.CurrentAccountId is not null) return;
            RegistrationTrialPolicy? policy = null;
            try
            {
                policy = await _viewModel.GetRegistrationTrialPolicyAsync(_dialogCts.Token);
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex)
            {
                // A failed policy request leaves the policy null. NoteDays then decides whether
                // any note appears.
                Logger.Log("Account", $"Sign-in gift policy unavailable type={ex.GetType().Name}");
            }
            if (_isClosed || generation != _signInGiftGeneration) return;
            int? days = RegistrationGiftPresentation.NoteDays(policy);
            // The note is shown only when NoteDays returns a day count, which is formatted into
            // the localized text.
            if (days is int durationDays)
            {
                SignInGiftNoteText.Text = string.Format(
                    L10n.L("membership/registration_trial_note"), durationDays);
                SignInGiftNoteText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the terms and privacy links and gives the phone and email forms the same consent
        /// and change-identity wording.
        /// </summary>
        void ApplySignInStandardText()
        {
            SignInTermsLink.Content = L10n.L("account/login/terms_link");
            SignInTermsLink.NavigateUri = new Uri(LocalizedUrls.Terms);
            SignInPrivacyLink.Content = L10n.L("account/login/privacy");
            SignInPrivacyLink.NavigateUri = new Uri(LocalizedUrls.Privacy);
            PhoneConsentText.Text = EmailConsentText.Text = L10n.L("account/login/consent");
            PhoneChangeIdentityButton.Content = EmailChangeIdentityButton.Content =
                L10n.L("account/login/change_identity");
        }

        void OnLoginConsentChanged(object sender, RoutedEventArgs e)
        {
            // Consent is shared by both forms. Checking one box mirrors the state to the other,
            // and an unchecked box or a sender that is not a CheckBox yields false.
            _loginConsent = sender is CheckBox { IsChecked: true };
            PhoneConsentCheckBox.IsChecked = EmailConsentCheckBox.IsChecked = _loginConsent;
        }

        bool EnsureLoginConsent()
        {
            // Without consent, the message goes to the phone form if it is visible, otherwise to
            // the email form, and focus moves to that form's checkbox.
            if (_loginConsent) return true;
            string message = L10n.L("onboarding/terms_confirm_message");
            if (PhonePanel.Visibility == Visibility.Visible)
            {
                ShowPhoneStatus(message, isError: true);
                PhoneConsentCheckBox.Focus(FocusState.Programmatic);
            }
            else
            {
                ShowEmailStatus(message, isError: true);
                EmailConsentCheckBox.Focus(FocusState.Programmatic);
            }
            Logger.Log("Account", "Sign-in blocked: consent not given");
            return false;
        }

        /// <summary>
        /// The button passed in decides between phone and email. Only the email flow passes a
        /// generation, so a newer email code request stops an older countdown; the phone countdown
        /// has no such guard.
        /// </summary>
        async Task EnableCodeResendAsync(Button button, int? emailGeneration = null)
        {
            bool phone = button == SendPhoneCodeButton;
            TextBlock label = phone ? SendPhoneCodeLabelText : SendEmailCodeLabelText;
            // Yields first, so the caller resumes before the first label update.
            await Task.Yield();
            // Counts down from CodeResendSeconds to 1, one second per step. A value of zero or
            // less skips the loop and re-enables the button at once.
            for (int remaining = CodeResendSeconds; remaining > 0; remaining--)
            {
                if (_isClosed || (emailGeneration is not null &&
                    emailGeneration != _emailCodeRequestGeneration))
                    return;
                label.Text = string.Format(L10n.L("account/login/resend_wait"), remaining);
                try { await Task.Delay(TimeSpan.FromSeconds(1), _dialogCts.Token); }
                catch (OperationCanceledException) { return; }
            }
            if (_isClosed || (emailGeneration is not null &&
                emailGeneration != _emailCodeRequestGeneration))
                return;
            // Says "resend" when the code panel is visible and "continue" otherwise.
            label.Text = L10n.L((phone ? PhoneCodePanel : EmailCodePanel).Visibility == Visibility.Visible
                ? "account/login/resend" : "account/login/continue");
            button.IsEnabled = true;
        }

        void OnChangeIdentityClick(object sender, RoutedEventArgs e)
        {
            // Blocked while a sign-in or code request is running. It clears the code and status
            // for the clicked form and re-enables its identity box.
            if (_isClosed || _signInInFlight || _codeRequestInFlight) return;
            bool phone = sender == PhoneChangeIdentityButton;
            (phone ? PhoneCodeTextBox : EmailCodeTextBox).Text = "";
            (phone ? PhoneCodePanel : EmailCodePanel).Visibility = Visibility.Collapsed;
            (phone ? PhoneStatusText : EmailStatusText).Visibility = Visibility.Collapsed;
            if (phone) PhoneTextBox.IsEnabled = true; else EmailTextBox.IsEnabled = true;
            // The label is reset only when the send button is enabled, so a running countdown
            // keeps its own text.
            if ((phone ? SendPhoneCodeButton : SendEmailCodeButton).IsEnabled)
                (phone ? SendPhoneCodeLabelText : SendEmailCodeLabelText).Text =
                    L10n.L("account/login/continue");
            (phone ? (UIElement)PhoneTextBox : EmailTextBox).Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Builds a wrapping TextBlock styled as a heading or as helper text.
        /// </summary>
        static TextBlock TierText(string text, bool heading = false) => new TextBlock
        {
            Text = text, TextWrapping = TextWrapping.Wrap
        }.WithStyle(heading ? "JDBodyStrongTextStyle" : "JDHelperTextStyle");
    }
}
