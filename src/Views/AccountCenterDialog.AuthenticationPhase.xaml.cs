/*
 * Drives the authentication phase of the account dialog: retrying the inline WeChat QR WebView,
 * cancelling a QR sign-in, reacting to trial-flow phase changes, laying out the provider buttons
 * and submitting the password form with Enter. These handlers share the flags _isClosed,
 * _qrInitializationInFlight, _signInInFlight and _authenticationCancelled, along with the sign-in
 * attempt's cancellation source, which together decide whether a handler may touch the UI or
 * finish authentication.
 */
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
        if (_isClosed
            || _qrInitializationInFlight
            || _qrAuthorizeUri is null
            || _signInAttemptCts?.IsCancellationRequested != false)
        {
            return;
        }

        // Setting this flag before the await blocks a second click from starting another
        // initialization while the first one is still pending.
        _qrInitializationInFlight = true;
        RetryQrButton.IsEnabled = false;
        QrLoadingRing.IsActive = true;
        try
        {
            await EnsureQrWebViewAsync();
            // Configuration runs only after EnsureQrWebViewAsync completes, and the Source is
            // assigned last, once the view is visible.
            ConfigureQrWebView();
            WeChatQrWebView.Visibility = Visibility.Visible;
            RetryQrButton.Visibility = Visibility.Collapsed;
            OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
            QrScanHintText.Text = L10n.L("account/wechat/scan_hint");
            WeChatQrWebView.Source = _qrAuthorizeUri;
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged.
            Logger.Log("Account", "Inline QR retry unavailable type=" + ex.GetType().Name);
            ShowQrRecoveryActions();
        }
        finally
        {
            _qrInitializationInFlight = false;
            // The button is re-enabled only while the dialog is still open.
            if (!_isClosed)
            {
                RetryQrButton.IsEnabled = true;
            }
        }
    }

    private void OnCancelQrClick(object sender, RoutedEventArgs e)
    {
        // Setting this flag before cancelling lets the phase-change handler see a user
        // cancellation and skip completing authentication.
        _authenticationCancelled = true;
        AuthenticationCompleted = false;
        _signInAttemptCts?.Cancel();
        ClearQrSurface();
    }

    private void OnAuthenticationPhaseChanged(object? sender, EventArgs e)
    {
        // The handler body runs on the dialog's dispatcher queue, and the bool result of
        // TryEnqueue is discarded.
        _ = _dispatcher.TryEnqueue(() =>
        {
            if (_isClosed) { return; }
            // 仅在 OpeningBrowser 阶段保留二维码页面。
            if (_viewModel.TrialFlow.CurrentPhase != TrialFlow.Phase.OpeningBrowser)
            {
                ClearQrSurface();
            }
            var phase = _viewModel.TrialFlow.CurrentPhase;
            if (phase is TrialFlow.Phase.Failed or TrialFlow.Phase.Cancelled)
            {
                // Captured before _signInInFlight is cleared two lines below.
                var wasSigningIn = _signInInFlight;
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
        // With both providers, WeChat spans column 0 and Google sits in column 1. With one
        // provider, both buttons span two columns from column 0. With neither, the row collapses.
        var dual = weChat && google;
        Grid.SetColumn(GoogleSignInButton, dual ? 1 : 0);
        Grid.SetColumnSpan(WeChatSignInButton, dual ? 1 : 2);
        Grid.SetColumnSpan(GoogleSignInButton, dual ? 1 : 2);
        ProviderButtonsRow.Visibility = weChat || google ? Visibility.Visible : Visibility.Collapsed;
    }

    private void OnEmailPasswordKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key is not Windows.System.VirtualKey.Enter) { return; }
        // Marked handled before delegating to the password sign-in click handler.
        e.Handled = true;
        OnPasswordSignInClick(sender, new RoutedEventArgs());
    }
}
