/*
 * Loads the membership plan catalog and trial policy for the account dialog, lets the user pick a
 * plan tier and billing period, and hosts the WeChat QR sign-in page in an embedded WebView. Both
 * loaders bump a shared generation counter and note the account region before awaiting, then drop
 * their results if the dialog closed, a newer load started, or the region changed meanwhile. The
 * QR WebView handlers are attached once and limit navigation to what the navigation policy allows
 * for the current account origin and callback; ClearQrSurface resets that state and blanks the
 * page.
 */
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

public partial class AccountCenterDialog
{
    private async Task RefreshPlanCatalogAsync()
    {
        // Incrementing the shared counter supersedes any earlier catalog or trial load still in
        // flight, so only the newest request may apply results or clear the loading flag.
        var generation = Interlocked.Increment(ref _catalogRenderGeneration);
        _catalogLoading = true;
        var baselineRegion = _viewModel.AccountEndpoint.Region;
        var started = Stopwatch.StartNew();
        try
        {
            var plans = await _viewModel.GetMembershipPlansAsync(_dialogCts.Token);
            // Drops stale results: if this call got generation 3 and a retry started generation 4
            // before the plans arrived, the comparison fails and the older plans are never
            // applied.
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region) return;
            ApplyPlanCatalog(plans);
            RenderProfile();
        }
        catch (OperationCanceledException) when (_isClosed) { }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Membership catalog failed region={baselineRegion} kind={AccountFailureCodePolicy.CatalogMessageKey(ex)} http={(int?)(ex as HttpRequestException)?.StatusCode} elapsed_ms={started.ElapsedMilliseconds}");
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region)
                return;
            // On failure the catalog is configured without the fetched plans and retry is offered,
            // then the trial policy is still requested so the trial path can work without a
            // catalog.
            ConfigurePlanCatalog();
            RetryPlanCatalogButton.Visibility = Visibility.Visible;
            RenderProfile();
            ShowMembershipStatus(L10n.L(AccountFailureCodePolicy.CatalogMessageKey(ex)));
            RegistrationTrialPolicy? trialPolicy = null;
            // A trial-policy failure is swallowed, so trialPolicy stays null and clears any
            // earlier _trialPolicy once the checks below pass.
            try { trialPolicy = await _viewModel.GetTrialPolicyAsync(_dialogCts.Token); } catch (Exception) { }
            // The await above can outlive the dialog or be superseded, so the same three checks
            // repeat before any state is written.
            if (_isClosed || generation != _catalogRenderGeneration || baselineRegion != _viewModel.AccountEndpoint.Region)
                return;
            _trialPolicy = trialPolicy;
            RetryPlanCatalogButton.Visibility = Visibility.Visible;
            RenderProfile();
            ShowMembershipStatus(L10n.L(AccountFailureCodePolicy.CatalogMessageKey(ex)));
        }
        finally
        {
            // Region is not checked here: the loading flag is cleared after a region change too,
            // as long as no newer load started. A pending trial action resumes only after the
            // catalog load settles.
            if (!_isClosed && generation == _catalogRenderGeneration)
            {
                _catalogLoading = false;
                RenderProfile();
                if (_pendingAction == PendingMembershipAction.Trial)
                    _ = ResumePendingPurchaseAfterAuthenticationAsync();
            }
        }
    }

    private async Task RefreshTrialPolicyAsync()
    {
        // Shares the counter with RefreshPlanCatalogAsync, so starting either one discards the
        // other's pending result.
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
            // On error the policy is cleared only when this load is still the latest for the same
            // region.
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
        // Disabling the button blocks overlapping retries; it is re-enabled unless the dialog has
        // closed.
        RetryPlanCatalogButton.IsEnabled = false;
        try { await RefreshPlanCatalogAsync(); }
        finally { if (!_isClosed) RetryPlanCatalogButton.IsEnabled = true; }
    }

    private void OnPlanChecked(object sender, RoutedEventArgs e)
    {
        // The period comes from the button's Tag; if no plan in the current tier has that exact
        // period, _selectedPlan becomes null.
        if (sender is not RadioButton { Tag: string period }) return;
        _selectedPlan = PlanForPeriod(period);
        RenderSelectedPlan();
    }

    private ProPlanOption? PlanForPeriod(string period)
        => _plans.FirstOrDefault(plan => plan.Tier == _selectedPlanTier && string.Equals(plan.Period, period, StringComparison.Ordinal));

    private void OnPlanTierChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignored until plans are loaded and the view model exists, which also skips selection
        // events raised before the dialog is ready.
        if (_plans.Count == 0 || _viewModel is null || PlanTierSelector.SelectedItem is not ComboBoxItem { Tag: string tier }) return;
        _selectedPlanTier = tier;
        // A tier with no recommended plan leaves nothing selected and every period button
        // unchecked; a period missing from the tier shows "—" as its price.
        _selectedPlan = _plans.FirstOrDefault(item => item.Tier == tier && item.Recommended);
        MonthlyPlanPriceText.Text = PlanForPeriod("month")?.DisplayPrice ?? "—";
        QuarterlyPlanPriceText.Text = PlanForPeriod("quarter")?.DisplayPrice ?? "—";
        AnnualPlanPriceText.Text = PlanForPeriod("year")?.DisplayPrice ?? "—";
        MonthlyPlanButton.IsChecked = _selectedPlan?.Period == "month";
        QuarterlyPlanButton.IsChecked = _selectedPlan?.Period == "quarter";
        AnnualPlanButton.IsChecked = _selectedPlan?.Period == "year";
        RenderSelectedPlan();
    }

    private void ConfigureQrWebView()
    {
        // Handlers are added only once; without this flag, each later call would subscribe again
        // and every event would run its handler repeatedly.
        if (_qrHandlersAttached)
            return;
        var core = WeChatQrWebView.CoreWebView2;
        core.NavigationCompleted += (_, navigation) =>
        {
            // Ignores completions while the QR panel is hidden, such as the blank-page navigation
            // issued by ClearQrSurface.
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
            // The blank page is always allowed so ClearQrSurface can empty the view.
            if (navigation.Uri == "about:blank")
                return;
            // The `!= false` test treats a missing sign-in attempt the same as a cancelled one, so
            // both block navigation.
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
            // Popups never open a separate window; allowed targets load in this view instead.
            request.Handled = true;
            if (_qrAccountOrigin is not null &&
                _qrCallback is not null &&
                Uri.TryCreate(request.Uri, UriKind.Absolute, out var next) &&
                WeChatNavigationPolicy.Allows(next, _qrAccountOrigin, _qrCallback))
                core.Navigate(next.AbsoluteUri);
        };
        // All permission requests are denied, and dev tools and the default context menu are
        // turned off.
        core.PermissionRequested += (_, request) => request.State = Microsoft.Web.WebView2.Core.CoreWebView2PermissionState.Deny;
        core.Settings.AreDevToolsEnabled = false;
        core.Settings.AreDefaultContextMenusEnabled = false;
        _qrHandlersAttached = true;
    }

    private async void OnOpenQrInBrowserClick(object sender, RoutedEventArgs e)
    {
        // Does nothing until an authorize URI has been set.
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
        // With origin and callback cleared, NavigationStarting cancels every later non-blank
        // navigation until new values are set.
        _qrAccountOrigin = _qrCallback = null;
        try
        {
            // CoreWebView2 is null if the view was never initialized; errors from stopping or
            // blanking are ignored.
            if (WeChatQrWebView.CoreWebView2 is { } core)
            {
                core.Stop();
                core.Navigate("about:blank");
            }
        }
        catch { }
    }

    /// <summary>
    /// Each provider is tied to a region: WeChat signs in against Cn, Google against Global.
    /// </summary>
    private async void OnWeChatSignInClick(object sender, RoutedEventArgs e)
        => await SignInForPurchaseAsync(AccountRegion.Cn, "wechat", false);
    private async void OnGoogleSignInClick(object sender, RoutedEventArgs e)
        => await SignInForPurchaseAsync(AccountRegion.Global, "google", false);
}
