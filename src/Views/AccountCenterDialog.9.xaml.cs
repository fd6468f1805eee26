using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// 重新初始化内嵌 WebView2，并重新加载已保存的授权地址；失败时显示恢复操作。
    /// </summary>
    private async void OnRetryQrClick(object sender, RoutedEventArgs e)
    {
        // Retry needs a saved authorize address and a live attempt; the last test is true when
        // there is no attempt source or it is already cancelled.
        if (_isClosed
            || _qrInitializationInFlight
            || _qrAuthorizeUri is null
            || _signInAttemptCts?.IsCancellationRequested != false)
        {
            return;
        }

        // Blocks overlapping WebView initialization from repeated clicks; it is cleared in finally
        // on every path.
        _qrInitializationInFlight = true;
        RetryQrButton.IsEnabled = false;
        QrLoadingRing.IsActive = true;
        try
        {
            await EnsureQrWebViewAsync();
            ConfigureQrWebView();
            WeChatQrWebView.Visibility = Visibility.Visible;
            RetryQrButton.Visibility = Visibility.Collapsed;
            OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
            QrScanHintText.Text = L10n.L("account/wechat/scan_hint");
            // The address is assigned last, after the WebView exists and is configured, so
            // navigation starts on a prepared control.
            WeChatQrWebView.Source = _qrAuthorizeUri;
        }
        catch (Exception ex)
        {
            Logger.Log("Account", "Inline QR retry unavailable type=" + ex.GetType().Name);
            ShowQrRecoveryActions();
        }
        finally
        {
            _qrInitializationInFlight = false;
            // The button is touched only while the dialog is open; the flag above is reset either
            // way.
            if (!_isClosed)
            {
                RetryQrButton.IsEnabled = true;
            }
        }
    }

    private void ClearQrSurface()
    {
        WeChatQrPanel.Visibility = Visibility.Collapsed;
        AccountCredentialsPanel.Visibility = Visibility.Visible;
        QrLoadingRing.IsActive = false;
        RetryQrButton.Visibility = Visibility.Collapsed;
        OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
        RetryQrButton.IsEnabled = true;
        // The WebView is made visible again so the next QR session starts with it shown, even
        // though its panel is collapsed.
        WeChatQrWebView.Visibility = Visibility.Visible;
        // Clearing the saved address makes a later retry return at its guard.
        _qrAuthorizeUri = _qrAccountOrigin = _qrCallback = null;
        // Stopping and navigating to a blank page ends the authorize page; any failure while
        // clearing is ignored so this method never throws.
        try
        {
            var coreWebView = WeChatQrWebView.CoreWebView2;
            if (coreWebView is not null) { coreWebView.Stop(); coreWebView.Navigate("about:blank"); }
        }
        catch { }
    }

    private void OnCancelQrClick(object sender, RoutedEventArgs e)
    {
        // The flag is set before cancelling, so code resuming from the cancelled attempt already
        // sees it.
        _authenticationCancelled = true;
        AuthenticationCompleted = false;
        _signInAttemptCts?.Cancel();
        ClearQrSurface();
    }

    private void OnAuthenticationPhaseChanged(object? sender, EventArgs e)
    {
        // The phase event may be raised off the UI thread, so the work is queued to the
        // dispatcher. If queuing fails, nothing runs.
        _ = _dispatcher.TryEnqueue(() =>
        {
            if (_isClosed) { return; }
            // 仅在 OpeningBrowser 阶段保留二维码页面。
            if (_viewModel.TrialFlow.CurrentPhase != TrialFlow.Phase.OpeningBrowser)
            {
                ClearQrSurface();
            }
            var phase = _viewModel.TrialFlow.CurrentPhase;
            if (phase is TrialFlow.Phase.Failed or TrialFlow.Phase.Cancelled or TrialFlow.Phase.RestartRequired)
            {
                // Read before the flag is reset below.
                var wasSigningIn = _signInInFlight;
                // The message key comes from the terminal phase together with the failure code.
                _accountStatusMessage = L10n.L(AccountFailureCodePolicy.TerminalLoginMessageKey(_viewModel.TrialFlow.CurrentPhase, _viewModel.TrialFlow.FailureCode));
                _signInInFlight = false;
                ClearQrSurface();
                RenderProfile();
                if (_authenticationOnly && wasSigningIn && !_authenticationCancelled && !_dialogCts.IsCancellationRequested)
                {
                    if (_signInAttemptCts?.IsCancellationRequested != true && _viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done && _viewModel.CurrentAccountId is not null)
                    {
                        AuthenticationCompleted = true;
                        Hide();
                    }
                }
            }
        });
    }

    private void LayoutProviderButtons(bool weChat, bool google)
    {
        // With both providers, each button takes one column; with one provider, it spans both
        // columns.
        var dual = weChat && google;
        Grid.SetColumn(GoogleSignInButton, dual ? 1 : 0);
        Grid.SetColumnSpan(WeChatSignInButton, dual ? 1 : 2);
        Grid.SetColumnSpan(GoogleSignInButton, dual ? 1 : 2);
        ProviderButtonsRow.Visibility = weChat || google ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void OnWeChatSignInClick(object sender, RoutedEventArgs e)
        => await SignInForPurchaseAsync(AccountRegion.Cn, "wechat");

    private async void OnGoogleSignInClick(object sender, RoutedEventArgs e)
        => await SignInForPurchaseAsync(AccountRegion.Global, "google");

    /// <summary>
    /// 需要身份时调用：在本弹窗内登录，成功后继续待处理的购买。
    /// </summary>
    private async Task SignInForPurchaseAsync(AccountRegion? targetRegion = null, string? provider = null, bool useWebLogin = false)
    {
        // Consent, region switch and the provider check all run before any attempt state changes,
        // so an early return leaves the previous attempt untouched.
        if (_signInInFlight || _isClosed) { return; }
        if (!EnsureLoginConsent()) { return; }
        var region = targetRegion ?? AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, useWebLogin ? "web" : provider);
        if (!PrepareLoginEntry(region))
        {
            ShowMembershipStatus(L10n.L("account/region_switch_failed"));
            return;
        }
        if (!AccountLoginProviderPolicy.Allows(_viewModel.AccountEndpoint.Region, useWebLogin ? "web" : (provider ?? "web"))) { return; }
        _signInInFlight = true;
        // Each attempt gets its own number. Later checks compare it with the field to tell a stale
        // attempt from the current one. unchecked lets the counter wrap instead of throwing.
        var attempt = unchecked(++_signInAttempt);
        _authenticationCancelled = false;
        AuthenticationCompleted = false;
        // Any previous attempt is cancelled. The new source is linked to the dialog token, so
        // closing the dialog cancels it, and it cancels itself after 3 minutes.
        _signInAttemptCts?.Cancel();
        _signInAttemptCts?.Dispose();
        _signInAttemptCts = CancellationTokenSource.CreateLinkedTokenSource(_dialogCts.Token);
        _signInAttemptCts.CancelAfter(TimeSpan.FromMinutes(3));
        WeChatSignInButton.IsEnabled = false;
        GoogleSignInButton.IsEnabled = false;
        ShowMembershipStatus(L10n.L("account/signing_in"));
        try
        {
            // 仅微信扫码（非网页登录）时在弹窗内呈现授权页。
            var browser = new LoopbackHttpBrowser
            {
                ShowInApp = provider == "wechat" && !useWebLogin
                    ? uri => ShowWeChatQrAsync(uri, attempt, _signInAttemptCts!.Token)
                    : null,
            };
            // An early return here still runs finally, which re-enables the buttons.
            if (!_viewModel.TrialFlow.TrySetBrowser(browser))
            {
                return;
            }
            await _viewModel.TrialFlow.RunAsync(_signInAttemptCts.Token, false, provider, useWebLogin);
            // A stale, cancelled or closed attempt exits without changing dialog state.
            if (_isClosed || attempt != _signInAttempt || _authenticationCancelled || _signInAttemptCts.IsCancellationRequested) { return; }
            _signInInFlight = false;
            ClearQrSurface();
            RenderProfile();
            if (_isClosed)
            {
                return;
            }
            // The dialog can close during each await, so it is checked again after each one.
            await _viewModel.RefreshAccountProfileAsync();
            if (_isClosed)
            {
                return;
            }
            await RefreshMembershipSummaryAsync();
            if (_isClosed)
            {
                return;
            }
            // In authentication-only mode, a finished sign-in closes the dialog instead of
            // resuming a purchase.
            if (_authenticationOnly && !_authenticationCancelled && !_signInAttemptCts.IsCancellationRequested && _viewModel.CurrentAccountId is not null && _viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
            {
                AuthenticationCompleted = true;
                Hide();
                return;
            }
            // Recorded before the resume step, so the message below depends on what was pending
            // when sign-in finished.
            var hadPendingAction = _pendingAction != PendingDialogAction.None || _reconcilePurchaseOnLoad || _viewModel.HasPendingPurchase;
            await ResumePendingPurchaseAfterAuthenticationAsync();
            if (_isClosed)
            {
                return;
            }
            if (!hadPendingAction)
            {
                ShowMembershipStatus(
                    _viewModel.CurrentAccountId is not null
                        ? L10n.L("account/signed_in")
                        : L10n.L("account/error/generic") + " (" + AccountFailureCodePolicy.Safe(_viewModel.TrialFlow.FailureCode) + ")");
            }
        }
        catch (OperationCanceledException)
        {
            // This also catches the 3-minute timeout. Only the current attempt reports it.
            if (!_isClosed && attempt == _signInAttempt)
            {
                ShowMembershipStatus(L10n.L("account/error/network"));
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Account", "Sign-in failed: " + ex.GetType().Name);
            if (!_isClosed)
            {
                ShowMembershipStatus(L10n.L("account/error/generic"));
            }
        }
        finally
        {
            // Attempt state is reset for the current attempt even after the dialog closes.
            // Controls are updated only while it is open.
            if (attempt == _signInAttempt)
            {
                ClearQrSurface();
                _signInInFlight = false;
                // Replaces a leftover "signing in" message so the status never stays stuck on it.
                if (_accountStatusMessage == L10n.L("account/signing_in"))
                {
                    _accountStatusMessage = _viewModel.CurrentAccountId is not null
                        ? L10n.L("account/signed_in")
                        : L10n.L("account/error/network");
                }
            }
            if (!_isClosed && attempt == _signInAttempt)
            {
                WeChatSignInButton.IsEnabled = true;
                GoogleSignInButton.IsEnabled = true;
                RenderProfile();
            }
        }
    }


    private async void OnSendPhoneCodeClick(object sender, RoutedEventArgs e)
    {
        // A disabled send button also blocks clicks, so the guard holds while the button is off.
        if (_isClosed || _signInInFlight || _codeRequestInFlight || !SendPhoneCodeButton.IsEnabled) { return; }
        if (!EnsureLoginConsent()) { return; }
        var phone = AccountLoginPresentationPolicy.NormalizeMainlandPhone(PhoneTextBox.Text);
        if (phone is null)
        {
            ShowPhoneStatus(L10n.L("account/error/invalid_phone"), true);
            return;
        }
        var region = AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, "phone");
        if (!PrepareLoginEntry(region))
        {
            ShowPhoneStatus(L10n.L("account/region_switch_failed"), true);
            return;
        }
        _codeRequestInFlight = true;
        SendPhoneCodeButton.IsEnabled = false;
        SetCredentialModeAvailability(false);
        SetPhoneCodeRequestVisual(true);
        ShowPhoneStatus(L10n.L("account/email/sending_code"));
        var sent = false;
        try
        {
            await _viewModel.TrialFlow.RequestPhoneCodeAsync(phone, _dialogCts.Token);
            if (_isClosed) { return; }
            // The normalized number is written back and the box is locked, so verification uses
            // the number the code was sent to.
            PhoneTextBox.Text = phone;
            PhoneTextBox.IsEnabled = false;
            PhoneCodePanel.Visibility = Visibility.Visible;
            ShowPhoneStatus(L10n.L("account/phone_code_sent"));
            sent = true;
            // On success the button is not re-enabled in finally. That happens here only when
            // sending failed.
            EnableCodeResendAsync(SendPhoneCodeButton);
        }
        catch (OperationCanceledException) when (_isClosed) { return; }
        catch (Exception ex)
        {
            Logger.Log("Account", "Request phone code failed: " + ex.GetType().Name);
            if (_isClosed) { return; }
            ShowPhoneStatus(L10n.L(AccountFailureCodePolicy.PhoneCodeRequestMessageKey(ex)), true);
        }
        finally
        {
            _codeRequestInFlight = false;
            if (!_isClosed)
            {
                SetPhoneCodeRequestVisual(false);
                // Credential modes stay locked if a sign-in started while the request ran.
                SetCredentialModeAvailability(!_signInInFlight);
                if (!sent) { SendPhoneCodeButton.IsEnabled = true; }
            }
        }
    }

    private async void OnVerifyPhoneCodeClick(object sender, RoutedEventArgs e)
    {
        if (_signInInFlight || _isClosed) { return; }
        if (!EnsureLoginConsent()) { return; }
        var region = AccountLoginPresentationPolicy.EntryRegion(_viewModel.LoginMarketRegion, "phone");
        if (!PrepareLoginEntry(region))
        {
            ShowPhoneStatus(L10n.L("account/region_switch_failed"), true);
            return;
        }
        // Keeps the first six digits and drops everything else: "12 34 56" gives "123456". Fewer
        // than six digits is rejected.
        var code = new string(PhoneCodeTextBox.Text.Where(char.IsDigit).Take(6).ToArray());
        if (code.Length != 6)
        {
            ShowPhoneStatus(L10n.L("account/email/code_placeholder"), true);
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
        // The counter is bumped so an older attempt's cleanup can tell it is no longer current.
        _signInAttempt = unchecked(_signInAttempt + 1);
        ShowPhoneStatus(L10n.L("account/signing_in"));
        try
        {
            await _viewModel.TrialFlow.RunWithPhoneCodeAsync(PhoneTextBox.Text, code, _signInAttemptCts.Token, false);
            RememberPhoneLabelAfterVerifiedLogin();
            if (_isClosed) { return; }
            if (_viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
            {
                await _viewModel.RefreshAccountProfileAsync();
                if (!_isClosed) { await RefreshMembershipSummaryAsync(); }
                if (!_isClosed) { await ResumePendingPurchaseAfterAuthenticationAsync(); }
            }
            else
            {
                ShowPhoneStatus(L10n.L(AccountFailureCodePolicy.LoginMessageKey(_viewModel.TrialFlow.FailureCode)), true);
            }
        }
        catch (OperationCanceledException) when (_isClosed) { return; }
        catch (Exception ex)
        {
            Logger.Log("Account", "Phone verification failed: " + ex.GetType().Name);
            if (!_isClosed) { ShowPhoneStatus(L10n.L("account/error/generic"), true); }
        }
        finally
        {
            _signInInFlight = false;
            if (!_isClosed)
            {
                PhoneCodeTextBox.IsEnabled = true;
                VerifyPhoneCodeButton.IsEnabled = true;
                SetPhoneSignInVisual(false);
                // Modes stay locked while a code request is still running.
                SetCredentialModeAvailability(!_codeRequestInFlight);
                RenderProfile();
            }
        }
    }

    private void ShowPhoneStatus(string message, bool isError = false)
    {
        PhoneStatusText.Text = message;
        JDStyles.WithStyle(PhoneStatusText, isError ? "JDErrorTextStyle" : "JDHelperTextStyle");
        PhoneStatusText.Visibility = Visibility.Visible;
    }

    private void OnEmailTextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Only typing refreshes suggestions, capped at 6. Programmatic text changes, such as
        // choosing a suggestion, do not.
        if (args.Reason is not AutoSuggestionBoxTextChangeReason.UserInput || _signInInFlight || _codeRequestInFlight) { return; }
        sender.ItemsSource = AccountLoginPresentationPolicy.EmailCompletions(sender.Text, 6);
    }

    private void OnEmailSuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
    {
        if (args.SelectedItem is string value) { sender.Text = value; }
    }

    private async void OnVerifyEmailCodeClick(object sender, RoutedEventArgs e)
    {
        if (_signInInFlight || _isClosed) { return; }
        if (!EnsureLoginConsent()) { return; }
        // The code must have been requested for the same endpoint and the same trimmed,
        // lower-cased address. Otherwise the user is asked to continue first.
        if (_emailCodeEndpoint != _viewModel.AccountEndpoint || _emailCodeAddress != EmailTextBox.Text.Trim().ToLowerInvariant())
        {
            ShowEmailStatus(L10n.L("account/email/continue"), true);
            return;
        }
        var code = new string(EmailCodeTextBox.Text.Where(char.IsDigit).Take(6).ToArray());
        if (code.Length != 6)
        {
            ShowEmailStatus(L10n.L("account/email/code_placeholder"), true);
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
        _signInAttempt = unchecked(_signInAttempt + 1);
        ShowEmailStatus(L10n.L("account/signing_in"));
        try
        {
            await _viewModel.TrialFlow.RunWithEmailCodeAsync(EmailTextBox.Text, code, _signInAttemptCts.Token, false);
            if (_isClosed) { return; }
            if (_viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done)
            {
                await _viewModel.RefreshAccountProfileAsync();
                if (!_isClosed) { await RefreshMembershipSummaryAsync(); }
                if (!_isClosed) { await ResumePendingPurchaseAfterAuthenticationAsync(); }
            }
            else
            {
                // The sanitized failure code is shown next to the message.
                var failureCode = AccountFailureCodePolicy.Safe(_viewModel.TrialFlow.FailureCode);
                ShowEmailStatus(L10n.L(AccountFailureCodePolicy.LoginMessageKey(_viewModel.TrialFlow.FailureCode)) + " (" + failureCode + ")", true);
            }
        }
        catch (OperationCanceledException) when (_isClosed) { return; }
        catch (Exception ex)
        {
            Logger.Log("Account", "Email verification failed: " + ex.GetType().Name);
            if (!_isClosed) { ShowEmailStatus(L10n.L("account/error/generic"), true); }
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

    private void RenderEmailPasswordMode()
    {
        // The note from the markup is saved on the first render, so it can be restored when
        // switching back to code mode.
        _emailAutoCreateNote ??= EmailAutoCreateNoteText.Text;
        EmailPasswordPanel.Visibility = _emailPasswordMode ? Visibility.Visible : Visibility.Collapsed;
        SendEmailCodeButton.Visibility = _emailPasswordMode ? Visibility.Collapsed : Visibility.Visible;
        // Entering password mode hides the code panel. Leaving it does not show the panel again.
        if (_emailPasswordMode) { EmailCodePanel.Visibility = Visibility.Collapsed; }
        EmailPasswordModeButton.Content = L10n.L(_emailPasswordMode ? "account/password/code_mode" : "account/password/mode");
        EmailAutoCreateNoteText.Text = _emailPasswordMode
            ? L10n.L("account/password/hint")
            : _emailAutoCreateNote;
    }

    private void OnEmailPasswordModeClick(object sender, RoutedEventArgs e)
    {
        if (_signInInFlight || _codeRequestInFlight || _isClosed) { return; }
        _emailPasswordMode = !_emailPasswordMode;
        // The password is cleared on every mode switch.
        EmailPasswordBox.Password = "";
        EmailStatusText.Visibility = Visibility.Collapsed;
        RenderEmailPasswordMode();
        if (_emailPasswordMode) { EmailPasswordBox.Focus(FocusState.Programmatic); }
    }

    private void OnEmailPasswordKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key is not Windows.System.VirtualKey.Enter) { return; }
        // Marking Enter handled stops it from routing further, so it only triggers password
        // sign-in.
        e.Handled = true;
        OnPasswordSignInClick(sender, new RoutedEventArgs());
    }
}
