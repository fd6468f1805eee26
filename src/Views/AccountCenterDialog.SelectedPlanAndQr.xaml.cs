/*
 * Builds the membership plan picker from a plan catalog and shows WeChat QR sign-in inside the
 * dialog's WebView2. ApplyPlanCatalog filters the catalog by the offer mode derived from the
 * current membership tier, then chooses a tier and a plan, sets the period prices and toggles, and
 * hands off to RenderSelectedPlan, which restyles the cards and sets the checkout text and buy
 * button. ShowWeChatQrAsync runs its UI work on the dispatcher and reports through a
 * TaskCompletionSource. The QR work checks _signInAttempt both before and after it awaits the
 * WebView, so an older attempt stops without touching the panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using QRCoder;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Networking.PushNotifications;
using Windows.Security.Cryptography;
using Windows.System;
using Windows.UI;
using UI = Microsoft.UI;

namespace SelvoNor.Views;

public partial class AccountCenterDialog
{
    private void ApplyPlanCatalog(IReadOnlyList<ProPlanOption> plans)
    {
        var offerMode = MembershipEntryPolicy.OfferFor(_viewModel.MembershipTier);
        // Read before filtering, so the trial policy comes from the first plan of the whole
        // catalog; it is null for an empty catalog.
        _trialPolicy = plans.FirstOrDefault()?.RegistrationTrialPolicy;
        _plans = plans.Where(item => MembershipEntryPolicy.CanOfferPlan(offerMode, item.Tier)).ToArray();
        var remembered = _plans.FirstOrDefault(item => item.Id == _pendingPlanId);
        // A plan matching _pendingPlanId decides the tier; otherwise UpgradeToUltra starts on
        // "ultra" and every other mode starts on "pro".
        _selectedPlanTier = remembered?.Tier ?? (offerMode == MembershipOfferMode.UpgradeToUltra ? "ultra" : "pro");
        // If no offered plan has the chosen tier, this falls back to "pro" even when no pro plan
        // exists, which leaves _selectedPlan null below.
        if (!_plans.Any(item => item.Tier == _selectedPlanTier)) _selectedPlanTier = "pro";
        // Tabs appear only when the user may choose and both tiers are actually offered.
        PlanTierTabs.Visibility = offerMode == MembershipOfferMode.ChoosePlan
            && _plans.Any(item => item.Tier == "pro")
            && _plans.Any(item => item.Tier == "ultra")
            ? Visibility.Visible : Visibility.Collapsed;
        PlanTierSelector.SelectedItem = PlanTierSelector.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (string)item.Tag == _selectedPlanTier);
        // Preference order: remembered plan, then the recommended plan of the tier, then any plan
        // of the tier.
        _selectedPlan = remembered
            ?? _plans.FirstOrDefault(item => item.Tier == _selectedPlanTier && item.Recommended)
            ?? _plans.FirstOrDefault(item => item.Tier == _selectedPlanTier);
        // Managing an existing membership shows no catalog, retry or buy controls, only the
        // rendered current plan.
        if (offerMode == MembershipOfferMode.ManageCurrent)
        {
            PlanCatalogPanel.Visibility = RetryPlanCatalogButton.Visibility = BuyProButton.Visibility = Visibility.Collapsed;
            RenderSelectedPlan();
            return;
        }
        // Fewer than three offered plans counts as an unavailable catalog (the month, quarter and
        // year cards); e.g. two plans show the retry button and the status message.
        if (_plans.Count < 3)
        {
            PlanCatalogPanel.Visibility = Visibility.Collapsed;
            RetryPlanCatalogButton.Visibility = Visibility.Visible;
            ShowMembershipStatus(L10n.L("account/store/product_unavailable"));
            return;
        }
        RetryPlanCatalogButton.Visibility = Visibility.Collapsed;
        // A missing period shows a dash instead of a price.
        MonthlyPlanPriceText.Text = PlanForPeriod("month")?.DisplayPrice ?? "—";
        QuarterlyPlanPriceText.Text = PlanForPeriod("quarter")?.DisplayPrice ?? "—";
        AnnualPlanPriceText.Text = PlanForPeriod("year")?.DisplayPrice ?? "—";
        MonthlyPlanButton.IsChecked = _selectedPlan?.Period == "month";
        QuarterlyPlanButton.IsChecked = _selectedPlan?.Period == "quarter";
        AnnualPlanButton.IsChecked = _selectedPlan?.Period == "year";
        BuyProButton.IsEnabled = true;
        RenderSelectedPlan();
    }

    private void OnTierTabClick(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton button && button.Tag is string tier)
            PlanTierSelector.SelectedItem = PlanTierSelector.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (string)item.Tag == tier);
        // Both tabs are re-synced from _selectedPlanTier, so a click that leaves the tier
        // unchanged does not leave its toggle flipped.
        ProTierTab.IsChecked = _selectedPlanTier == "pro";
        UltraTierTab.IsChecked = _selectedPlanTier == "ultra";
    }

    private void RenderSelectedPlan()
    {
        var selected = _selectedPlan;
        var offerMode = MembershipEntryPolicy.OfferFor(_viewModel.MembershipTier);
        ProTierTab.IsChecked = _selectedPlanTier == "pro";
        UltraTierTab.IsChecked = _selectedPlanTier == "ultra";
        JDStyles.WithStyle(MonthlyPlanCard, selected?.Period == "month" ? "JDSelectedCardStyle" : "JDCardStyle");
        JDStyles.WithStyle(QuarterlyPlanCard, selected?.Period == "quarter" ? "JDSelectedCardStyle" : "JDCardStyle");
        JDStyles.WithStyle(AnnualPlanCard, selected?.Period == "year" ? "JDSelectedCardStyle" : "JDCardStyle");
        // A known failure code from the plan wins; otherwise a Cn region, then schema 2, then the
        // generic message decides the key.
        var unavailableKey = AccountFailureCodePolicy.MembershipMessageKey(selected?.CheckoutUnavailableReason)
            ?? (_viewModel.AccountEndpoint.Region == AccountRegion.Cn ? "account/store/region_purchase_unavailable"
                : selected?.MembershipSchema == 2 ? "windows/tiers/v2_checkout_unavailable" : "account/store/checkout_unavailable");
        CheckoutUnavailableText.Text = L10n.L(unavailableKey);
        CheckoutUnavailableText.Visibility = selected?.CheckoutAvailable == false ? Visibility.Visible : Visibility.Collapsed;
        // Purchase stays disabled while a checkout or sign-in is already running.
        BuyProButton.IsEnabled = MembershipEntryPolicy.CanPurchase(selected is not null, selected?.CheckoutAvailable == true, _checkoutInFlight || _signInInFlight);
        // Quote and pending purchase are rendered before the early return, so they refresh in
        // manage mode and with no plan as well.
        RenderPurchaseQuote();
        RenderPendingPurchase();
        if (offerMode == MembershipOfferMode.ManageCurrent || selected is null)
        {
            BuyProButton.Visibility = Visibility.Collapsed;
            CheckoutUnavailableText.Visibility = Visibility.Collapsed;
            PlanDiscountText.Text = string.Empty;
            return;
        }
        // An existing quote or pending purchase replaces the buy button.
        BuyProButton.Visibility = _purchaseQuote is not null || _viewModel.HasPendingPurchase ? Visibility.Collapsed : Visibility.Visible;
        RenderTrialQualification();
        // Retry is offered only for unavailable checkout on a non-v2 plan when the user has no pro
        // membership.
        RetryPlanCatalogButton.Visibility = !selected.CheckoutAvailable && selected.MembershipSchema != 2 && !_viewModel.HasProMembership ? Visibility.Visible : Visibility.Collapsed;
        PlanDiscountText.Text = string.Format(L10n.L("account/membership/plan_offer"), selected.LimitedDiscountPercent, selected.RegularPrice);
        // The promotion end is added only while it lies in the future, shown in local time with
        // the short "g" format.
        if (selected.PromotionEndsAt is { } ends && ends > DateTimeOffset.UtcNow)
            PlanDiscountText.Text += "\n" + string.Format(L10n.L("pro/promotion_until"), ends.ToLocalTime().ToString("g"));
        BuyProButton.Content = selected.CheckoutAvailable
            ? string.Format(L10n.L("account/membership/continue_purchase"), selected.DisplayPrice)
            : L10n.L("account/store/checkout_unavailable");
    }

    /// <summary>
    /// Renders the WeChat authorize URI directly inside the dialog's WebView2.
    /// </summary>
    private Task<bool> ShowWeChatQrAsync(Uri authorizeUri, long attempt, CancellationToken token)
    {
        // Continuations run asynchronously, so a caller awaiting this task does not resume inline
        // inside TrySetResult on the UI thread.
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var queued = _dispatcher.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal, async () =>
        {
            try
            {
                // A closed dialog, a cancelled token or a newer sign-in attempt makes this attempt
                // cancel without changing the panel.
                if (_isClosed || token.IsCancellationRequested || attempt != _signInAttempt)
                {
                    completion.TrySetCanceled(token);
                    return;
                }
                _qrAuthorizeUri = authorizeUri;
                WeChatQrPanel.Visibility = Visibility.Visible;
                // QR mode is a distinct pairing state; the credentials panel is
                // hidden so two sign-in flows don't compete for attention.
                AccountCredentialsPanel.Visibility = Visibility.Collapsed;
                QrScanHintText.Text = L10n.L("account/wechat/scan_hint");
                QrLoadingRing.IsActive = true;
                RetryQrButton.Visibility = Visibility.Collapsed;
                OpenQrInBrowserButton.Visibility = Visibility.Collapsed;
                WeChatQrWebView.Visibility = Visibility.Visible;
                // The account API origin is recorded alongside the callback for the QR flow.
                _qrAccountOrigin = _viewModel.AccountEndpoint.ApiBaseUri;
                var callbackValue = WeChatNavigationPolicy.QueryValue(authorizeUri, "redirect_uri");
                // The authorize URI must carry an absolute redirect_uri; TryCreate writes it
                // straight into _qrCallback.
                if (callbackValue is null || !Uri.TryCreate(callbackValue, UriKind.Absolute, out _qrCallback))
                {
                    Logger.Log("Account", "Inline QR rejected invalid callback metadata");
                    ShowQrRecoveryActions();
                    // Result is true even here because the recovery actions are already visible to
                    // the user.
                    completion.TrySetResult(true);
                    return;
                }
                await EnsureQrWebViewAsync();
                // Checked again after the await, since the dialog may have closed or a new attempt
                // started while the WebView initialised.
                if (_isClosed || token.IsCancellationRequested || attempt != _signInAttempt)
                {
                    completion.TrySetCanceled(token);
                    return;
                }
                // The WebView is configured before Source is set so the settings apply to the
                // first navigation.
                ConfigureQrWebView();
                WeChatQrWebView.Source = authorizeUri;
                completion.TrySetResult(true);
            }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Inline QR unavailable type={ex.GetType().Name}");
                ShowQrRecoveryActions();
                // Consider the QR action handled so the caller doesn't escalate
                // to the external browser (user already saw the error panel).
                completion.TrySetResult(true);
            }
        });
        // False means the dispatcher refused the work, so nothing was shown.
        if (!queued) completion.TrySetResult(false);
        // WaitAsync lets the caller stop waiting with a cancellation exception as soon as the
        // token fires, even if the queued work has not finished.
        return completion.Task.WaitAsync(token);
    }

    /// <summary>
    /// Stops the spinner, hides the WebView and offers retry and open-in-browser with the
    /// load-failed hint.
    /// </summary>
    private void ShowQrRecoveryActions()
    {
        QrLoadingRing.IsActive = false;
        WeChatQrWebView.Visibility = Visibility.Collapsed;
        RetryQrButton.Visibility = Visibility.Visible;
        OpenQrInBrowserButton.Visibility = Visibility.Visible;
        QrScanHintText.Text = L10n.L("account/wechat/load_failed");
    }
}
