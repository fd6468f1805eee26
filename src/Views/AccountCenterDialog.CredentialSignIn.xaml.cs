/*
 * Handles every credential-based sign-in path of the account dialog: provider or web login through
 * a loopback browser, phone and email one-time codes, and email plus password. The sign-in
 * handlers share one pattern. They refuse to start while another sign-in is in flight or the
 * dialog is closed, confirm login consent and the entry region, and set busy flags and visuals.
 * They then replace the per-attempt cancellation source with one linked to the dialog token and a
 * timeout, and run a TrialFlow call. On the Done phase they refresh the profile and membership
 * summary and resume any pending purchase. Because the dialog can close during any await,
 * `_isClosed` is rechecked after each one, and `finally` blocks restore controls only while the
 * dialog is open.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Windows.Foundation;

namespace SelvoNor.Views
{
    public partial class AccountCenterDialog : ContentDialog, IDisposable
    {
        /// <summary>
        /// Runs a provider or browser-based sign-in, then refreshes account state and either closes
        /// the dialog (authentication-only use) or resumes a pending purchase. The local `attempt`
        /// number lets this call detect that a newer sign-in has superseded it, so the stale call
        /// leaves shared state alone.
        /// </summary>
        private async Task SignInForPurchaseAsync(
            AccountRegion? targetRegion = null,
            string? provider = null,
            bool useWebLogin = false)
        {
            // Exits before touching any state, so no flag or control needs restoring on these
            // early returns.
            if (_signInInFlight || _isClosed) return;
            if (!EnsureLoginConsent()) return;
            // A web login asks for the entry region as provider "web", whatever provider was
            // passed.
            var accountRegion = targetRegion ?? AccountLoginPresentationPolicy.EntryRegion(
                _viewModel.LoginMarketRegion, useWebLogin ? "web" : provider);
            if (!PrepareLoginEntry(accountRegion))
            {
                ShowMembershipStatus(L10n.L("account/region_switch_failed"));
                return;
            }
            // Example: useWebLogin false with provider "wechat" yields "wechat", and a null
            // provider yields "web".
            var requestedProvider = useWebLogin ? "web" : provider ?? "web";
            // A disallowed provider returns silently, before any flags or buttons change.
            if (!AccountLoginProviderPolicy.Allows(
                _viewModel.AccountEndpoint.Region, requestedProvider))
            {
                return;
            }
            _signInInFlight = true;
            // Captured after incrementing. The phone, email and password handlers also increment
            // `_signInAttempt`, which makes this call treat itself as superseded.
            var attempt = ++_signInAttempt;
            _authenticationCancelled = false;
            AuthenticationCompleted = false;
            // The previous attempt's source is cancelled and disposed before being replaced.
            // Linking the new one to `_dialogCts` means closing the dialog also cancels the
            // attempt, and after three minutes it cancels on its own.
            _signInAttemptCts?.Cancel();
            _signInAttemptCts?.Dispose();
            _signInAttemptCts = CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
            _signInAttemptCts.CancelAfter(TimeSpan.FromMinutes(3));
            WeChatSignInButton.IsEnabled = false;
            GoogleSignInButton.IsEnabled = false;
            ShowMembershipStatus(L10n.L("account/signing_in"));
            try
            {
                // Only a WeChat login that is not web-based renders its authorization URI as an
                // in-app QR code. Every other case leaves ShowInApp null.
                var browser = new LoopbackHttpBrowser
                {
                    ShowInApp = provider == "wechat" && !useWebLogin
                        ? uri => ShowWeChatQrAsync(uri, attempt, _signInAttemptCts.Token)
                        : null
                };
                // When the browser cannot be set, the method returns and the `finally` block still
                // clears the in-flight flag and re-enables the buttons.
                if (!_viewModel.TrialFlow.TrySetBrowser(browser)) return;
                await _viewModel.TrialFlow.RunAsync(_signInAttemptCts.Token, provider: provider, useWebLogin: useWebLogin);
                // Stops here without any success UI when the dialog closed, a newer attempt
                // started, or the attempt was cancelled or timed out.
                if (_isClosed || attempt != _signInAttempt ||
                    _authenticationCancelled || _signInAttemptCts.IsCancellationRequested) return;
                // Cleared before the profile refreshes so the profile renders without the busy
                // state or a leftover QR surface.
                _signInInFlight = false;
                ClearQrSurface();
                RenderProfile();
                if (_isClosed) return;
                await _viewModel.RefreshAccountProfileAsync();
                if (_isClosed) return;
                await RefreshMembershipSummaryAsync();
                if (_isClosed) return;
                // In authentication-only mode the dialog closes with AuthenticationCompleted set,
                // but only when an account id exists and TrialFlow finished in the Done phase.
                // Otherwise control falls through to the pending-purchase handling.
                if (_authenticationOnly && !_authenticationCancelled &&
                    !_signInAttemptCts.IsCancellationRequested &&
                    _viewModel.CurrentAccountId != null &&
                    _viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
                {
                    AuthenticationCompleted = true;
                    Hide();
                    return;
                }
                // Sampled before the resume call runs. The plain signed-in or error status below
                // is shown only when nothing was pending.
                var hadPendingAction = _pendingAction != PendingMembershipAction.None ||
                    _reconcilePurchaseOnLoad || _viewModel.HasPendingPurchase;
                await ResumePendingPurchaseAfterAuthenticationAsync();
                if (_isClosed) return;
                if (!hadPendingAction)
                {
                    // The failure code passes through AccountFailureCodePolicy.Safe before it is
                    // appended to the message.
                    ShowMembershipStatus(
                        _viewModel.CurrentAccountId != null
                            ? L10n.L("account/signed_in")
                            : L10n.L("account/error/generic") + " (" +
                                AccountFailureCodePolicy.Safe(_viewModel.TrialFlow.FailureCode) + ")");
                }
            }
            catch (OperationCanceledException)
            {
                // Covers both the three-minute timeout and dialog closing. The network message is
                // shown only if the dialog is still open and this attempt is still the current
                // one.
                if (!_isClosed && attempt == _signInAttempt)
                    ShowMembershipStatus(L10n.L("account/error/network"));
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged.
                Logger.Log("Account", $"Sign-in failed: {ex.GetType().Name}");
                if (!_isClosed) ShowMembershipStatus(L10n.L("account/error/generic"));
            }
            finally
            {
                // Only the current attempt clears the QR surface and the in-flight flag, so a
                // superseded call cannot wipe the state of the newer attempt.
                if (attempt == _signInAttempt)
                {
                    ClearQrSurface();
                    _signInInFlight = false;
                    // If the status still reads the localized "signing in" text, for example after
                    // an early return, it is replaced by a signed-in or network-error message
                    // depending on whether an account id exists.
                    if (_accountStatusMessage == L10n.L("account/signing_in"))
                        _accountStatusMessage = _viewModel.CurrentAccountId != null
                            ? L10n.L("account/signed_in")
                            : L10n.L("account/error/network");
                }
                // Buttons are re-enabled and the profile is re-rendered only for an open dialog
                // and the current attempt.
                if (!_isClosed && attempt == _signInAttempt)
                {
                    WeChatSignInButton.IsEnabled = true;
                    GoogleSignInButton.IsEnabled = true;
                    RenderProfile();
                }
            }
        }

        /// <summary>
        /// Sends an SMS code to a normalized mainland phone number. On success the number field is
        /// locked and the code entry panel is revealed.
        /// </summary>
        private async void OnSendPhoneCodeClick(object sender, RoutedEventArgs e)
        {
            // Checking the button's IsEnabled also ignores clicks while the button is still
            // disabled after a successful send.
            if (_isClosed || _signInInFlight || _codeRequestInFlight ||
                !SendPhoneCodeButton.IsEnabled) return;
            if (!EnsureLoginConsent()) return;
            // A null result means the input was not accepted as a mainland number.
            var phone = AccountLoginPresentationPolicy.NormalizeMainlandPhone(PhoneTextBox.Text);
            if (phone == null)
            {
                ShowPhoneStatus(L10n.L("account/error/invalid_phone"), isError: true);
                return;
            }
            var entryRegion = AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, "phone");
            if (!PrepareLoginEntry(entryRegion))
            {
                ShowPhoneStatus(L10n.L("account/region_switch_failed"), isError: true);
                return;
            }
            // Mode switching is locked so the user cannot leave the phone form while the request
            // is pending.
            _codeRequestInFlight = true;
            SendPhoneCodeButton.IsEnabled = false;
            SetCredentialModeAvailability(false);
            SetPhoneCodeRequestVisual(true);
            ShowPhoneStatus(L10n.L("account/email/sending_code"));
            // Tracks success so the `finally` block re-enables the send button only after a
            // failure. After a success the button stays disabled and EnableCodeResendAsync,
            // started without awaiting, is left to manage it.
            var sent = false;
            try
            {
                // Uses the dialog token rather than a per-attempt source, so only closing the
                // dialog cancels this request.
                await _viewModel.TrialFlow.RequestPhoneCodeAsync(phone, _dialogCts.Token);
                if (_isClosed) return;
                // The normalized number is written back and the field is locked, so the later
                // verify step reads exactly the number the code was sent to.
                PhoneTextBox.Text = phone;
                PhoneTextBox.IsEnabled = false;
                PhoneCodePanel.Visibility = Visibility.Visible;
                ShowPhoneStatus(L10n.L("account/phone_code_sent"));
                sent = true;
                EnableCodeResendAsync(SendPhoneCodeButton);
            }
            catch (OperationCanceledException) when (_isClosed) { }
            catch (Exception ex)
            {
                // An OperationCanceledException reaches this handler too when the dialog is still
                // open. The message key is chosen from the exception.
                Logger.Log("Account", $"Request phone code failed: {ex.GetType().Name}");
                if (_isClosed) return;
                ShowPhoneStatus(
                    L10n.L(AccountFailureCodePolicy.PhoneCodeRequestMessageKey(ex)),
                    isError: true);
            }
            finally
            {
                // Cleared even when the dialog closed. UI restoration happens only while it is
                // open.
                _codeRequestInFlight = false;
                if (!_isClosed)
                {
                    SetPhoneCodeRequestVisual(false);
                    // Mode switching comes back only if no sign-in started in the meantime.
                    SetCredentialModeAvailability(!_signInInFlight);
                    if (!sent)
                        SendPhoneCodeButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Verifies the SMS code for the locked phone number and, on success, runs the same refresh
        /// and resume chain as the other sign-in handlers.
        /// </summary>
        private async void OnVerifyPhoneCodeClick(object sender, RoutedEventArgs e)
        {
            if (_signInInFlight || _isClosed) return;
            if (!EnsureLoginConsent()) return;
            var entryRegion = AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, "phone");
            if (!PrepareLoginEntry(entryRegion))
            {
                ShowPhoneStatus(L10n.L("account/region_switch_failed"), isError: true);
                return;
            }
            // Keeps the digits only and takes at most six. For example "12 34-56" becomes
            // "123456", while "12345" gives length 5 and is rejected.
            var code = new string(PhoneCodeTextBox.Text.Where(char.IsDigit).Take(6).ToArray());
            if (code.Length != 6)
            {
                // The code placeholder text doubles as the error hint.
                ShowPhoneStatus(L10n.L("account/email/code_placeholder"), isError: true);
                return;
            }
            PhoneCodeTextBox.IsEnabled = false;
            VerifyPhoneCodeButton.IsEnabled = false;
            _signInInFlight = true;
            SetCredentialModeAvailability(false);
            SetPhoneSignInVisual(true);
            _authenticationCancelled = false;
            AuthenticationCompleted = false;
            _signInAttemptCts?.Cancel();
            _signInAttemptCts?.Dispose();
            _signInAttemptCts = CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
            _signInAttemptCts.CancelAfter(TimeSpan.FromMinutes(3));
            // Incremented without capturing a value. Its effect is that any running
            // SignInForPurchaseAsync sees itself as superseded and skips its own cleanup.
            _signInAttempt++;
            ShowPhoneStatus(L10n.L("account/signing_in"));
            try
            {
                // Reads the number written back by OnSendPhoneCodeClick. The field has been
                // disabled since then.
                await _viewModel.TrialFlow.RunWithPhoneCodeAsync(
                    PhoneTextBox.Text, code, _signInAttemptCts.Token);
                RememberPhoneLabelAfterVerifiedLogin();
                if (_isClosed) return;
                // Each later step runs only while the dialog stays open. Any phase other than Done
                // is reported as a failure via its code.
                if (_viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
                {
                    await _viewModel.RefreshAccountProfileAsync();
                    if (!_isClosed) await RefreshMembershipSummaryAsync();
                    if (!_isClosed) await ResumePendingPurchaseAfterAuthenticationAsync();
                }
                else
                {
                    ShowPhoneStatus(
                        L10n.L(AccountFailureCodePolicy.LoginMessageKey(_viewModel.TrialFlow.FailureCode)),
                        isError: true);
                }
            }
            catch (OperationCanceledException) when (_isClosed) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Phone verification failed: {ex.GetType().Name}");
                if (!_isClosed) ShowPhoneStatus(L10n.L("account/error/generic"), isError: true);
            }
            finally
            {
                // Cleared without comparing attempt numbers, unlike SignInForPurchaseAsync.
                _signInInFlight = false;
                if (!_isClosed)
                {
                    PhoneCodeTextBox.IsEnabled = true;
                    VerifyPhoneCodeButton.IsEnabled = true;
                    SetPhoneSignInVisual(false);
                    // Mode switching comes back only if no code request is still pending.
                    SetCredentialModeAvailability(!_codeRequestInFlight);
                    RenderProfile();
                }
            }
        }

        /// <summary>
        /// Error messages are shown in red and others in gray. A new brush is created on every
        /// call.
        /// </summary>
        private void ShowPhoneStatus(string message, bool isError = false)
        {
            PhoneStatusText.Text = message;
            PhoneStatusText.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                isError ? Microsoft.UI.Colors.Red : Microsoft.UI.Colors.Gray);
            PhoneStatusText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rebuilds at most six address completions, and only for typing by the user. Programmatic
        /// text changes, such as writing back the normalized address, do not repopulate
        /// suggestions, and neither does typing while a request is in flight.
        /// </summary>
        private void OnEmailTextChanged(
            AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            if (args.Reason != AutoSuggestionBoxTextChangeReason.UserInput ||
                _signInInFlight || _codeRequestInFlight) return;
            sender.ItemsSource = AccountLoginPresentationPolicy.EmailCompletions(sender.Text, 6);
        }

        private void OnEmailSuggestionChosen(
            AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            // Non-string selections are ignored.
            if (args.SelectedItem is string address) sender.Text = address;
        }

        /// <summary>
        /// Requests an email code. Endpoint and generation checks drop results that no longer match
        /// the current request or account endpoint.
        /// </summary>
        private async void OnSendEmailCodeClick(object sender, RoutedEventArgs e)
        {
            if (_isClosed || _signInInFlight || _codeRequestInFlight ||
                !SendEmailCodeButton.IsEnabled) return;
            var entryRegion = AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, "email");
            if (!PrepareLoginEntry(entryRegion))
            {
                ShowEmailStatus(L10n.L("account/region_switch_failed"), isError: true);
                return;
            }
            var email = EmailTextBox.Text.Trim().ToLowerInvariant();
            if (!email.Contains('@') ||
                !email[(email.IndexOf('@') + 1)..].Contains('.'))
            {
                ShowEmailStatus(L10n.L("account/error/invalid/email"), isError: true);
                return;
            }
            _codeRequestInFlight = true;
            SendEmailCodeButton.IsEnabled = false;
            SetCredentialModeAvailability(false);
            SetEmailCodeRequestVisual(true);
            // Each request takes a new generation number. An older request finishing later sees a
            // mismatch and neither updates the UI nor re-enables controls.
            var generation = ++_emailCodeRequestGeneration;
            // Captured so that a change of account endpoint during the request, such as a region
            // switch, discards the outcome.
            var endpoint = _viewModel.AccountEndpoint;
            ShowEmailStatus(L10n.L("account/email/sending_code"));
            var sent = false;
            try
            {
                // The code email's language is resolved from the AppLanguage setting and the
                // current UI culture.
                var language = LanguageResolver.Resolve(
                    null,
                    AppSettings.Instance.Get<string>("AppLanguage", null),
                    System.Globalization.CultureInfo.CurrentUICulture.Name);
                await _viewModel.TrialFlow.RequestEmailCodeAsync(
                    email, language, _dialogCts.Token);
                if (_isClosed || generation != _emailCodeRequestGeneration ||
                    endpoint != _viewModel.AccountEndpoint) return;
                // Records the endpoint and normalized address the code was issued for.
                // OnVerifyEmailCodeClick refuses to verify unless both still match.
                _emailCodeEndpoint = endpoint;
                _emailCodeAddress = email;
                EmailTextBox.Text = email;
                EmailTextBox.IsEnabled = false;
                EmailCodePanel.Visibility = Visibility.Visible;
                ShowEmailStatus(L10n.L("account/code/sent"));
                sent = true;
                EnableCodeResendAsync(SendEmailCodeButton, generation);
            }
            catch (OperationCanceledException) when (_isClosed) { }
            catch (Exception ex)
            {
                // The log line carries the exception type, a sanitized error code (or
                // "ACCOUNT_ERROR" for non-account exceptions) and the message key, but not the
                // exception message.
                var key = AccountFailureCodePolicy.CodeRequestMessageKey(ex);
                var diagnostic = ex is AccountException ae
                    ? AccountFailureCodePolicy.Safe(ae.ErrorCode)
                    : "ACCOUNT_ERROR";
                Logger.Log("Account",
                    $"Request email code failed type={ex.GetType().Name} code={diagnostic} message={key}");
                if (_isClosed || generation != _emailCodeRequestGeneration ||
                    endpoint != _viewModel.AccountEndpoint) return;
                ShowEmailStatus(L10n.L(key), isError: true);
            }
            finally
            {
                // The flag is always cleared, but only the current generation restores the visuals
                // and the send button.
                _codeRequestInFlight = false;
                if (!_isClosed && generation == _emailCodeRequestGeneration)
                {
                    SetEmailCodeRequestVisual(false);
                    SetCredentialModeAvailability(!_signInInFlight);
                    if (!sent) SendEmailCodeButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Verifies an emailed code. This requires that the code was requested against the current
        /// endpoint for the address now in the box.
        /// </summary>
        private async void OnVerifyEmailCodeClick(object sender, RoutedEventArgs e)
        {
            if (_signInInFlight || _isClosed) return;
            if (!EnsureLoginConsent()) return;
            if (_emailCodeEndpoint != _viewModel.AccountEndpoint ||
                _emailCodeAddress != EmailTextBox.Text.Trim().ToLowerInvariant())
            {
                ShowEmailStatus(L10n.L("account/email/continue"), isError: true);
                return;
            }
            // Same extraction as for phone codes: the first six digits, and exactly six are
            // required.
            var code = new string(EmailCodeTextBox.Text.Where(char.IsDigit).Take(6).ToArray());
            if (code.Length != 6)
            {
                ShowEmailStatus(L10n.L("account/email/code_placeholder"), isError: true);
                return;
            }
            EmailCodeTextBox.IsEnabled = false;
            VerifyEmailCodeButton.IsEnabled = false;
            _signInInFlight = true;
            SetCredentialModeAvailability(false);
            SetEmailSignInVisual(true);
            _authenticationCancelled = false;
            AuthenticationCompleted = false;
            _signInAttemptCts?.Cancel();
            _signInAttemptCts?.Dispose();
            _signInAttemptCts = CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
            _signInAttemptCts.CancelAfter(TimeSpan.FromMinutes(3));
            _signInAttempt++;
            ShowEmailStatus(L10n.L("account/signing_in"));
            try
            {
                // The box holds the normalized address written back when the code was sent.
                await _viewModel.TrialFlow.RunWithEmailCodeAsync(
                    EmailTextBox.Text, code, _signInAttemptCts.Token);
                if (_isClosed) return;
                if (_viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
                {
                    await _viewModel.RefreshAccountProfileAsync();
                    if (!_isClosed) await RefreshMembershipSummaryAsync();
                    if (!_isClosed) await ResumePendingPurchaseAfterAuthenticationAsync();
                }
                else
                {
                    // The sanitized failure code is appended in parentheses after the localized
                    // message.
                    var reason = AccountFailureCodePolicy.Safe(_viewModel.TrialFlow.FailureCode);
                    ShowEmailStatus(
                        L10n.L(AccountFailureCodePolicy.LoginMessageKey(_viewModel.TrialFlow.FailureCode)) +
                            " (" + reason + ")",
                        isError: true);
                }
            }
            catch (OperationCanceledException) when (_isClosed) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Email verification failed: {ex.GetType().Name}");
                if (!_isClosed) ShowEmailStatus(L10n.L("account/error/generic"), isError: true);
            }
            finally
            {
                _signInInFlight = false;
                if (!_isClosed)
                {
                    EmailCodeTextBox.IsEnabled = true;
                    VerifyEmailCodeButton.IsEnabled = true;
                    SetEmailSignInVisual(false);
                    SetCredentialModeAvailability(!_codeRequestInFlight);
                    RenderProfile();
                }
            }
        }

        /// <summary>
        /// Switches the email form between code mode and password mode. On its first call it stores
        /// the note's original text so that leaving password mode can restore it.
        /// </summary>
        private void RenderEmailPasswordMode()
        {
            // `??=` keeps the first text seen, before any password hint can overwrite it.
            _emailAutoCreateNote ??= EmailAutoCreateNoteText.Text;
            EmailPasswordPanel.Visibility = _emailPasswordMode ? Visibility.Visible : Visibility.Collapsed;
            SendEmailCodeButton.Visibility = _emailPasswordMode ? Visibility.Collapsed : Visibility.Visible;
            // The code panel is hidden on entering password mode but is not shown again on
            // leaving. It reappears only after a code is sent.
            if (_emailPasswordMode) EmailCodePanel.Visibility = Visibility.Collapsed;
            EmailPasswordModeButton.Content = L10n.L(_emailPasswordMode
                ? "account/password/code_mode"
                : "account/password/mode");
            EmailAutoCreateNoteText.Text = _emailPasswordMode
                ? L10n.L("account/password/hint")
                : _emailAutoCreateNote!;
        }

        /// <summary>
        /// Ignored while any request or sign-in is running. Each toggle clears the typed password
        /// and hides the previous status.
        /// </summary>
        private void OnEmailPasswordModeClick(object sender, RoutedEventArgs e)
        {
            if (_signInInFlight || _codeRequestInFlight || _isClosed) return;
            _emailPasswordMode = !_emailPasswordMode;
            EmailPasswordBox.Password = "";
            EmailStatusText.Visibility = Visibility.Collapsed;
            RenderEmailPasswordMode();
            if (_emailPasswordMode) EmailPasswordBox.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Signs in with email and password. This uses a one-minute timeout, shorter than the three
        /// minutes of the code and provider paths.
        /// </summary>
        private async void OnPasswordSignInClick(object sender, RoutedEventArgs e)
        {
            if (_signInInFlight || _isClosed || !PasswordSignInButton.IsEnabled) return;
            if (!EnsureLoginConsent()) return;
            var entryRegion = AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, "email");
            if (!PrepareLoginEntry(entryRegion))
            {
                ShowEmailStatus(L10n.L("account/region_switch_failed"), isError: true);
                return;
            }
            var email = EmailTextBox.Text.Trim().ToLowerInvariant();
            // Same address check as OnSendEmailCodeClick.
            if (!email.Contains('@') || !email[(email.IndexOf('@') + 1)..].Contains('.'))
            {
                ShowEmailStatus(L10n.L("account/error/invalid/email"), isError: true);
                return;
            }
            var password = EmailPasswordBox.Password;
            // Only an empty password is rejected here. Any other value is left to the server.
            if (string.IsNullOrEmpty(password))
            {
                ShowEmailStatus(L10n.L("account/password/placeholder"), isError: true);
                return;
            }
            EmailPasswordBox.IsEnabled = false;
            PasswordSignInButton.IsEnabled = false;
            _signInInFlight = true;
            SetCredentialModeAvailability(false);
            SetPasswordSignInVisual(true);
            _authenticationCancelled = false;
            AuthenticationCompleted = false;
            _signInAttemptCts?.Cancel();
            _signInAttemptCts?.Dispose();
            _signInAttemptCts = CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
            _signInAttemptCts.CancelAfter(TimeSpan.FromMinutes(1));
            _signInAttempt++;
            ShowEmailStatus(L10n.L("account/signing_in"));
            try
            {
                await _viewModel.TrialFlow.RunWithPasswordAsync(
                    email, password, _signInAttemptCts.Token);
                if (_isClosed) return;
                if (_viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
                {
                    // The password is cleared only on success. On failure it stays for correction.
                    EmailPasswordBox.Password = "";
                    await _viewModel.RefreshAccountProfileAsync();
                    if (!_isClosed) await RefreshMembershipSummaryAsync();
                    if (!_isClosed) await ResumePendingPurchaseAfterAuthenticationAsync();
                }
                else
                {
                    // A null failure code becomes "" so the switch and Safe receive a string.
                    var failureCode = _viewModel.TrialFlow.FailureCode ?? "";
                    // Known bad-credential codes map to the password-failed message and rate-limit
                    // or lockout codes to the locked message. Any other code uses the general
                    // login message key.
                    var messageKey = failureCode switch
                    {
                        "pririlia_auth_login_failed" or "pririlia_auth_bad_credentials" =>
                            "account/password/failed",
                        "rate_limited" or "pririlia_auth_brute_force_locked" or
                        "pririlia_auth_rate_limited" => "account/password/locked",
                        _ => AccountFailureCodePolicy.LoginMessageKey(failureCode)
                    };
                    // Logs only the sanitized failure code.
                    Logger.Log("Account",
                        "Password sign-in failed: " +
                        AccountFailureCodePolicy.Safe(failureCode));
                    ShowEmailStatus(L10n.L(messageKey), isError: true);
                }
            }
            catch (OperationCanceledException) when (_isClosed) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Password sign-in failed: {ex.GetType().Name}");
                if (!_isClosed) ShowEmailStatus(L10n.L("account/error/generic"), isError: true);
            }
            finally
            {
                _signInInFlight = false;
                if (!_isClosed)
                {
                    EmailPasswordBox.IsEnabled = true;
                    PasswordSignInButton.IsEnabled = true;
                    SetPasswordSignInVisual(false);
                    SetCredentialModeAvailability(!_codeRequestInFlight);
                    RenderProfile();
                }
            }
        }

        /// <summary>
        /// Shows the busy ring and "signing in" label while busy, and otherwise the submit label.
        /// </summary>
        private void SetPasswordSignInVisual(bool busy)
        {
            PasswordSignInRing.IsActive = busy;
            PasswordSignInRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            PasswordSignInLabelText.Text = busy
                ? L10n.L("account/signing_in")
                : L10n.L("account/password/submit");
        }

        /// <summary>
        /// Same coloring rules as ShowPhoneStatus, applied to the email status text.
        /// </summary>
        private void ShowEmailStatus(string message, bool isError = false)
        {
            EmailStatusText.Text = message;
            EmailStatusText.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(
                isError ? Microsoft.UI.Colors.Red : Microsoft.UI.Colors.Gray);
            EmailStatusText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The phone mode button needs both this flag and phone login being available in
        /// `_loginMethods`. The email mode button follows the flag alone.
        /// </summary>
        private void SetCredentialModeAvailability(bool enabled)
        {
            EmailModeButton.IsEnabled = enabled;
            PhoneModeButton.IsEnabled = enabled && _loginMethods.Phone;
        }

        /// <summary>
        /// Toggles the busy ring and label on the phone send button.
        /// </summary>
        private void SetPhoneCodeRequestVisual(bool busy)
        {
            PhoneCodeRequestRing.IsActive = busy;
            PhoneCodeRequestRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            SendPhoneCodeLabelText.Text = busy
                ? L10n.L("account/email/sending_code")
                : L10n.L("account/login/continue");
            // The accessible name is updated to match the visible label, so assistive tools
            // announce the current state.
            AutomationProperties.SetName(SendPhoneCodeButton, SendPhoneCodeLabelText.Text);
        }

        /// <summary>
        /// Email counterpart of SetPhoneCodeRequestVisual, with the same label and accessible-name
        /// handling.
        /// </summary>
        private void SetEmailCodeRequestVisual(bool busy)
        {
            EmailCodeRequestRing.IsActive = busy;
            EmailCodeRequestRing.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            SendEmailCodeLabelText.Text = busy
                ? L10n.L("account/email/sending_code")
                : L10n.L("account/login/continue");
            AutomationProperties.SetName(SendEmailCodeButton, SendEmailCodeLabelText.Text);
        }
    }
}
