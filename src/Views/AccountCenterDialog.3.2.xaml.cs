using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Views;

public sealed partial class AccountCenterDialog
{
    private async Task RefreshPlanCatalogAsync()
    {
        // Each call takes a new generation; only the call still holding the latest value may apply
        // results or clear _catalogLoading in finally.
        var generation = Interlocked.Increment(ref _catalogRenderGeneration);
        _catalogLoading = true;
        var baselineRegion = _viewModel.AccountEndpoint.Region;
        var started = Stopwatch.StartNew();
        try
        {
            var plans = await _viewModel.GetMembershipPlansAsync(_dialogCts.Token);
            // The counter is bumped by every catalog or trial refresh, so a newer request, a
            // closed dialog or a region switch makes this result stale; dropping it keeps an older
            // response from overwriting newer state.
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region) return;
            ApplyPlanCatalog(plans);
            RenderProfile();
        }
        catch (OperationCanceledException) when (_isClosed) { }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Membership catalog failed region={baselineRegion} kind={AccountFailureCodePolicy.CatalogMessageKey(ex)} http={(int?)(ex as HttpRequestException)?.StatusCode} elapsed_ms={started.ElapsedMilliseconds}");
            // Same staleness check as the success path, repeated because the failed request may
            // have been overtaken while it was running.
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region)
                return;
            ConfigurePlanCatalog();
            RetryPlanCatalogButton.Visibility = Visibility.Visible;
            RenderProfile();
            ShowMembershipStatus(L10n.L(AccountFailureCodePolicy.CatalogMessageKey(ex)));
            RegistrationTrialPolicy? trialPolicy = null;
            // The trial terms are still fetched after a catalog failure so trial eligibility can
            // render; any error here leaves the policy null rather than replacing the catalog
            // error.
            try { trialPolicy = await _viewModel.GetTrialPolicyAsync(_dialogCts.Token); } catch (Exception) { }
            // The trial fetch awaited again, so staleness is checked a second time before writing
            // _trialPolicy.
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region)
                return;
            _trialPolicy = trialPolicy;
            RetryPlanCatalogButton.Visibility = Visibility.Visible;
            RenderProfile();
            ShowMembershipStatus(L10n.L(AccountFailureCodePolicy.CatalogMessageKey(ex)));
        }
        finally
        {
            // Only the newest request clears the loading flag; an older one finishing late must
            // not hide the spinner of a request still running.
            if (!_isClosed && generation == _catalogRenderGeneration)
            {
                _catalogLoading = false;
                RenderProfile();
                // A trial action queued during sign-in is resumed only once the catalog has
                // settled, since it depends on the plans and trial policy loaded here.
                if (_pendingAction == PendingMembershipAction.Trial)
                    _ = ResumePendingPurchaseAfterAuthenticationAsync();
            }
        }
    }

    private async Task RefreshTrialPolicyAsync()
    {
        // Shares the catalog generation counter, so a trial refresh and a catalog refresh
        // invalidate each other's late results.
        var generation = Interlocked.Increment(ref _catalogRenderGeneration);
        _catalogLoading = true;
        var baselineRegion = _viewModel.AccountEndpoint.Region;
        try
        {
            var policy = await _viewModel.GetTrialPolicyAsync(_dialogCts.Token);
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region) return;
            _trialPolicy = policy;
        }
        catch (OperationCanceledException) when (_isClosed) { }
        catch (Exception ex)
        {
            Logger.Log("Account", "Trial policy unavailable type=" + ex.GetType().Name);
            // A failure clears the policy only if this request is still current, so a newer
            // successful result is never wiped.
            if (!_isClosed && generation == _catalogRenderGeneration && baselineRegion == _viewModel.AccountEndpoint.Region)
                _trialPolicy = null;
        }
        finally
        {
            if (!_isClosed && generation == _catalogRenderGeneration)
            {
                _catalogLoading = false;
                RenderProfile();
            }
        }
    }

    private async void OnRetryPlanCatalogClick(object sender, RoutedEventArgs e)
    {
        RetryPlanCatalogButton.IsEnabled = false;
        try { await RefreshPlanCatalogAsync(); }
        finally { if (!_isClosed) RetryPlanCatalogButton.IsEnabled = true; }
    }

    private void OnPlanChecked(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton { Tag: string period }) return;
        _selectedPlan = PlanForPeriod(period);
        RenderSelectedPlan();
    }

    private ProPlanOption? PlanForPeriod(string period)
        => _plans.FirstOrDefault(plan => plan.Tier == _selectedPlanTier && string.Equals(plan.Period, period, StringComparison.Ordinal));

    private void OnPlanTierChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection events can fire during XAML initialisation, before plans or the view model
        // exist; those are ignored.
        if (_plans.Count == 0 || _viewModel is null || PlanTierSelector.SelectedItem is not ComboBoxItem { Tag: string tier }) return;
        _selectedPlanTier = tier;
        // Switching tier resets the selection to that tier's recommended plan; if none is flagged,
        // no plan is selected and buying is hidden.
        _selectedPlan = _plans.FirstOrDefault(item => item.Tier == tier && item.Recommended);
        // A period the tier does not offer shows a dash instead of a price.
        MonthlyPlanPriceText.Text = PlanForPeriod("month")?.DisplayPrice ?? "—";
        QuarterlyPlanPriceText.Text = PlanForPeriod("quarter")?.DisplayPrice ?? "—";
        AnnualPlanPriceText.Text = PlanForPeriod("year")?.DisplayPrice ?? "—";
        MonthlyPlanButton.IsChecked = _selectedPlan?.Period == "month";
        QuarterlyPlanButton.IsChecked = _selectedPlan?.Period == "quarter";
        AnnualPlanButton.IsChecked = _selectedPlan?.Period == "year";
        RenderSelectedPlan();
    }

    private void OnTierTabClick(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton { Tag: string tier })
            PlanTierSelector.SelectedItem = PlanTierSelector.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (string?)item.Tag == tier);
        ProTierTab.IsChecked = _selectedPlanTier == "pro";
        UltraTierTab.IsChecked = _selectedPlanTier == "ultra";
    }

    private void RenderSelectedPlan()
    {
        var plan = _selectedPlan;
        var offer = MembershipEntryPolicy.OfferFor(_viewModel.MembershipTier);
        ProTierTab.IsChecked = _selectedPlanTier == "pro";
        UltraTierTab.IsChecked = _selectedPlanTier == "ultra";
        // A reason supplied by the server wins; otherwise the CN region, then schema 2 plans, get
        // their own messages.
        var fallbackKey = AccountFailureCodePolicy.MembershipMessageKey(plan?.CheckoutUnavailableReason)
                          ?? (_viewModel.AccountEndpoint.Region == AccountRegion.Cn
                              ? "account/store/region_purchase_unavailable"
                              : plan?.MembershipSchema == 2 ? "windows/tiers/v2_checkout_unavailable" : "account/store/checkout_unavailable");
        CheckoutUnavailableText.Text = L10n.L(fallbackKey);
        CheckoutUnavailableText.Visibility = plan?.CheckoutAvailable == false ? Visibility.Visible : Visibility.Collapsed;
        BuyProButton.IsEnabled = MembershipEntryPolicy.CanPurchase(plan is not null, plan?.CheckoutAvailable == true, _checkoutInFlight || _signInInFlight);
        RenderPurchaseQuote();
        RenderPendingPurchase();
        // Current members managing their plan, or a tier with no selected plan, get no purchase
        // button, discount or unavailable notice.
        if (offer == MembershipOfferMode.ManageCurrent || plan is null)
        {
            BuyProButton.Visibility = Visibility.Collapsed;
            CheckoutUnavailableText.Visibility = Visibility.Collapsed;
            PlanDiscountText.Text = string.Empty;
            return;
        }
        // An open quote or pending purchase takes the place of the buy button so a second checkout
        // cannot start.
        BuyProButton.Visibility = _purchaseQuote is not null || _viewModel.HasPendingPurchase ? Visibility.Collapsed : Visibility.Visible;
        RenderTrialQualification();
        // Retrying the catalog is offered only for schema 1 plans that cannot be checked out and
        // only to users without Pro.
        RetryPlanCatalogButton.Visibility = !plan.CheckoutAvailable && plan.MembershipSchema != 2 && !_viewModel.HasProMembership ? Visibility.Visible : Visibility.Collapsed;
        PlanDiscountText.Text = string.Format(L10n.L("account/membership/plan_offer"), plan.LimitedDiscountPercent, plan.RegularPrice);
        // The promotion end is shown only while it lies in the future, in local time.
        if (plan.PromotionEndsAt is { } endsAt && endsAt > DateTimeOffset.UtcNow)
            PlanDiscountText.Text += "\n" + string.Format(L10n.L("pro/promotion_until"), endsAt.ToLocalTime().ToString("g"));
        BuyProButton.Content = plan.CheckoutAvailable ? string.Format(L10n.L("account/membership/continue_purchase"), plan.DisplayPrice) : L10n.L("account/store/checkout_unavailable");
    }

    private async Task EnsureQrWebViewAsync()
    {
        // The WebView2 core is created once and then reused by later QR attempts.
        if (WeChatQrWebView.CoreWebView2 is not null)
            return;
        WeChatQrWebView.DefaultBackgroundColor = Microsoft.UI.Colors.White;
        // The QR login keeps its browser profile apart from other web content, inside the session
        // store directory when there is one and otherwise in the temp folder.
        var userData = _viewModel.AccountSessionStore is { } store
            ? System.IO.Path.Combine(store.Directory, "wechat-qr")
            : System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ElreRio.WeChat");
        System.IO.Directory.CreateDirectory(userData);
        var environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateWithOptionsAsync(null, userData, new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions { AreBrowserExtensionsEnabled = false });
        await WeChatQrWebView.EnsureCoreWebView2Async(environment);
    }

    private Task<bool> ShowWeChatQrAsync(Uri authorizeUri, long attempt, CancellationToken token)
    {
        // Continuations run asynchronously so whoever awaits the task is not resumed inline on the
        // UI thread inside this lambda.
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_dispatcher.TryEnqueue(async () =>
        {
            try
            {
                // A newer sign-in attempt, a cancellation or closing the dialog makes this
                // enqueued work obsolete.
                if (_isClosed || token.IsCancellationRequested || attempt != _signInAttempt) { completion.TrySetCanceled(token); return; }
                _qrAuthorizeUri = authorizeUri;
                WeChatQrPanel.Visibility = Visibility.Visible;
                AccountCredentialsPanel.Visibility = Visibility.Collapsed;
                QrScanHintText.Text = L10n.L("account/wechat/scan_hint");
                QrLoadingRing.IsActive = true;
                RetryQrButton.Visibility = Visibility.Collapsed;
                OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
                WeChatQrWebView.Visibility = Visibility.Visible;
                _qrAccountOrigin = _viewModel.AccountEndpoint.ApiBaseUri;
                // Without an absolute redirect_uri the navigation filter has nothing to allow, so
                // the inline page is skipped and the browser fallback is offered.
                if (WeChatNavigationPolicy.QueryValue(authorizeUri, "redirect_uri") is not { } callback ||
                    !Uri.TryCreate(callback, UriKind.Absolute, out _qrCallback))
                {
                    Logger.Log("Account", "Inline QR rejected invalid callback metadata");
                    ShowQrRecoveryActions();
                    // Result true means the UI step was handled, including when it fell back to
                    // recovery actions; false is used only when the dispatcher refused the work.
                    completion.TrySetResult(true);
                    return;
                }
                await EnsureQrWebViewAsync();
                // Creating the WebView2 environment can take a while, so the attempt is checked
                // again before navigating.
                if (_isClosed || token.IsCancellationRequested || attempt != _signInAttempt)
                {
                    completion.TrySetCanceled(token);
                    return;
                }
                ConfigureQrWebView();
                WeChatQrWebView.Source = authorizeUri;
                completion.TrySetResult(true);
            }
            catch (Exception ex)
            {
                Logger.Log("Account", "Inline QR unavailable type=" + ex.GetType().Name);
                ShowQrRecoveryActions();
                completion.TrySetResult(true);
            }
        })) completion.TrySetResult(false);
        // The caller's token can end the wait even if the enqueued work never runs.
        return completion.Task.WaitAsync(token);
    }

    private void ConfigureQrWebView()
    {
        // Handlers are attached once per core; a second attachment would fire every handler twice.
        if (_qrHandlersAttached)
            return;
        var core = WeChatQrWebView.CoreWebView2;
        core.NavigationCompleted += (_, navigation) =>
        {
            if (_isClosed || WeChatQrPanel.Visibility != Visibility.Visible)
                return;
            QrLoadingRing.IsActive = false;
            if (navigation.IsSuccess)
            {
                RetryQrButton.Visibility = Visibility.Collapsed;
                OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                QrScanHintText.Text = L10n.L("account/wechat/load_failed");
                ShowQrRecoveryActions();
            }
        };
        core.NavigationStarting += (_, navigation) =>
        {
            // The reset navigation from ClearQrSurface must always get through.
            if (navigation.Uri == "about:blank")
                return;
            // Every other navigation is cancelled unless a sign-in attempt is active and the
            // target passes the policy for the current account origin and callback.
            if (_isClosed ||
                _signInAttemptCts?.IsCancellationRequested != false ||
                _qrAccountOrigin is null ||
                _qrCallback is null ||
                !Uri.TryCreate(navigation.Uri, UriKind.Absolute, out var next) ||
                !WeChatNavigationPolicy.Allows(next, _qrAccountOrigin, _qrCallback))
            {
                navigation.Cancel = true;
            }
        };
        core.NewWindowRequested += (_, request) =>
        {
            // Popups never open a new window; an allowed target loads in the same view, anything
            // else is dropped.
            request.Handled = true;
            if (_qrAccountOrigin is not null &&
                _qrCallback is not null &&
                Uri.TryCreate(request.Uri, UriKind.Absolute, out var next) &&
                WeChatNavigationPolicy.Allows(next, _qrAccountOrigin, _qrCallback))
                core.Navigate(next.AbsoluteUri);
        };
        core.PermissionRequested += (_, request) => request.State = Microsoft.Web.WebView2.Core.CoreWebView2PermissionState.Deny;
        core.Settings.AreDevToolsEnabled = false;
        core.Settings.AreDefaultContextMenusEnabled = false;
        _qrHandlersAttached = true;
    }

    private void ShowQrRecoveryActions()
    {
        QrLoadingRing.IsActive = false;
        WeChatQrWebView.Visibility = Visibility.Collapsed;
        RetryQrButton.Visibility = Visibility.Visible;
        OpenQrInBrowserButton.Visibility = Visibility.Visible;
        QrScanHintText.Text = L10n.L("account/wechat/load_failed");
    }

    private async void OnRetryQrClick(object sender, RoutedEventArgs e)
    {
        // Needs a live, uncancelled attempt and a known authorize URI; the flag blocks overlapping
        // initialisation.
        if (_isClosed || _qrInitializationInFlight || _qrAuthorizeUri is null || _signInAttemptCts?.IsCancellationRequested != false)
            return;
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
            if (!_isClosed)
                RetryQrButton.IsEnabled = true;
        }
    }

    private async void OnOpenQrInBrowserClick(object sender, RoutedEventArgs e)
    {
        if (_qrAuthorizeUri is null) return;
        try { await Windows.System.Launcher.LaunchUriAsync(_qrAuthorizeUri); }
        catch (Exception ex) { Logger.Log("Account", "QR fallback launch unavailable type=" + ex.GetType().Name); }
    }

    private void ClearQrSurface()
    {
        WeChatQrPanel.Visibility = Visibility.Collapsed;
        AccountCredentialsPanel.Visibility = Visibility.Visible;
        QrLoadingRing.IsActive = false;
        RetryQrButton.Visibility = Visibility.Collapsed;
        OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
        RetryQrButton.IsEnabled = true;
        WeChatQrWebView.Visibility = Visibility.Visible;
        _qrAuthorizeUri = null;
        _qrAccountOrigin = _qrCallback = null;
        try
        {
            // The page is blanked so the old QR session stops; failures are ignored because this
            // also runs during teardown.
            if (WeChatQrWebView.CoreWebView2 is { } core)
            {
                core.Stop();
                core.Navigate("about:blank");
            }
        }
        catch { }
    }

    private void OnCancelQrClick(object sender, RoutedEventArgs e)
    {
        _authenticationCancelled = true;
        AuthenticationCompleted = false;
        _signInAttemptCts?.Cancel();
        ClearQrSurface();
    }

    private void OnAuthenticationPhaseChanged(object? sender, EventArgs e)
    {
        _ = _dispatcher.TryEnqueue(() =>
        {
            if (_isClosed) return;
            // Any phase other than OpeningBrowser means the QR page is no longer needed.
            if (_viewModel.TrialFlow.CurrentPhase != TrialFlow.Phase.OpeningBrowser)
                ClearQrSurface();
            if (_viewModel.TrialFlow.CurrentPhase is TrialFlow.Phase.Failed or TrialFlow.Phase.Expired or TrialFlow.Phase.Cancelled)
            {
                var wasSignIn = _signInInFlight;
                _accountStatusMessage = L10n.L(AccountFailureCodePolicy.TerminalLoginMessageKey(
                    _viewModel.TrialFlow.CurrentPhase, _viewModel.TrialFlow.FailureCode));
                _signInInFlight = false;
                ClearQrSurface();
                RenderProfile();
                // Reached only inside the Failed, Expired or Cancelled branch, so the Done check
                // here is never true.
                if (_authenticationOnly && wasSignIn && !_authenticationCancelled && !_dialogCts.IsCancellationRequested &&
                    _signInAttemptCts?.IsCancellationRequested != true &&
                    _viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done &&
                    _viewModel.CurrentAccountId is not null)
                {
                    AuthenticationCompleted = true;
                    Hide();
                }
            }
        });
    }

    private async void OnWeChatSignInClick(object sender, RoutedEventArgs e)
        => await SignInForPurchaseAsync(AccountRegion.Cn, "wechat", false);
    private async void OnGoogleSignInClick(object sender, RoutedEventArgs e)
        => await SignInForPurchaseAsync(AccountRegion.Global, "google", false);
}
