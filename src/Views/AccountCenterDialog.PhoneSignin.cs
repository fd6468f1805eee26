/*
 * Renders the signed-in side of the account dialog: the membership line with its upgrade offer,
 * the welcome and hardware gift rows, the masked phone identity, purchase quotes, pending orders,
 * and the sign-in helpers (region switch, gift note, code-resend countdown). All of it reads from
 * the shared `_viewModel` and writes directly into named controls. Every async handler captures
 * the login epoch (and sometimes the endpoint) before awaiting. It applies its result only if
 * `_isClosed` is still false and that epoch is unchanged, so a late reply cannot paint data from
 * an earlier session. `_checkoutInFlight` and `_signInInFlight` gate the buttons, and checkout
 * handlers call `RenderProfile` in `finally` to restore them.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Entitlement;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using WinRT.Interop;
using Windows.System;

namespace SelvoNor.Views
{
    /// <summary>
    /// 号端账户中心。证件与短信只进入一次性请求,不写入本机;邮箱仅作历史登录识别。
    /// </summary>
    public partial class AccountCenterDialog
    {
        private static bool SiteOwnsMembershipActions => true;

        /// <summary>
        /// Reads the timing text already written into `MembershipTimingValueText` instead of
        /// recomputing it, so this must run after that label is filled. It then renders the upgrade
        /// offer, the hardware gift row and any pending welcome gift, and expands the identity
        /// details at most once per dialog.
        /// </summary>
        private void RenderAccountMembershipLine()
        {
            // 采购入口只显示购买/换档所需状态，不重复呈现真实 offer 之前的推断权益。
            if (_purchaseOnly) return;
            CurrentMembershipLabelText.Text = L10n.L("account/membership/summary");
            MembershipMetadataExpander.Visibility = Visibility.Collapsed;
            var tier = _viewModel.MembershipTier;
            var period = MembershipTimingValueText.Text;
            // A schedule needs a non-Free tier and a real period. For a paid tier with period "—",
            // `hasSchedule` is false and the tier is not Free, so the benefit text becomes empty
            // and is collapsed below. A Free tier always shows the free-benefit string.
            var hasSchedule = tier != WindowsMembershipTier.Free &&
                              !string.IsNullOrWhiteSpace(period) && period != "—";
            CurrentPlanBenefitText.Text = hasSchedule
                ? MembershipTimingLabelText.Text + "  " + period
                : tier == WindowsMembershipTier.Free ? L10n.L("account/membership/free_benefit")
                : string.Empty;
            CurrentPlanBenefitText.Visibility = string.IsNullOrEmpty(CurrentPlanBenefitText.Text)
                ? Visibility.Collapsed : Visibility.Visible;
            RenderAccountUpgradeOffer(MembershipEntryPolicy.OfferFor(tier));
            RenderHardwareGiftRow();
            PresentWelcomeGiftIfNeeded();
            // `_identityDetailsExpanded` is set after the first expansion, so later re-renders do
            // not reopen an expander the user has collapsed.
            if (_identityDetailsExpanded) return;
            // 有效套餐需要周期依据；不把它伪装成价格，用系统展开交互解释用户可核对的依据。
            _identityDetailsExpanded = true;
            AccountIdentityDetailsExpander.IsExpanded = true;
        }

        private void RenderAccountUpgradeOffer(MembershipOfferMode mode)
        {
            // `ChoosePlan` and `UpgradeToUltra` both keep the Pro buy label and differ only in
            // title and summary. Any other mode falls to the default arm, which hides title and
            // summary and turns the button into a manage action.
            var (title, summary, label) = mode switch
            {
                MembershipOfferMode.ChoosePlan => (
                    L10n.L("account/membership/upgrade_cta"),
                    L10n.L("pro/experience_creation") + "\n" + L10n.L("pro/experience_visual"),
                    L10n.L("account/buy/pro")),
                MembershipOfferMode.UpgradeToUltra => (
                    L10n.L("account/membership/upgrade_ultra_cta"),
                    L10n.L("account/membership/pro_benefit"),
                    L10n.L("account/buy/pro")),
                _ => ((string?)null, (string?)null, L10n.L("account/membership/manage_cta")),
            };
            AccountUpgradeTitleText.Text = title ?? string.Empty;
            AccountUpgradeTitleText.Visibility = title == null ? Visibility.Collapsed : Visibility.Visible;
            AccountUpgradeSummaryText.Text = summary ?? string.Empty;
            AccountUpgradeSummaryText.Visibility = summary == null ? Visibility.Collapsed : Visibility.Visible;
            AccountUpgradeButton.Content = label;
        }

        /// <summary>把新会话里尚未确认的赠送投影成只读入场反馈。</summary>
        private void PresentWelcomeGiftIfNeeded()
        {
            // `Pending` receives a settings reader so it can look up per-grant shown flags; a null
            // account id is passed as an empty string.
            var gift = WelcomeGiftPolicy.Pending(
                _viewModel.MembershipSourceDetails, _viewModel.CurrentAccountId ?? "",
                key => AppSettings.Instance.Get<bool>(key, false));
            if (gift is null) return;
            // The shown flag, keyed by account id and grant id, is written before the panel is
            // filled, so the next render reads it through the same reader passed to `Pending`.
            AppSettings.Instance.Set(WelcomeGiftPolicy.ShownKey(
                _viewModel.CurrentAccountId, gift.GrantId), true);
            // A gift with zero or negative days falls back to the generic trial title instead of a
            // day count.
            TrialCelebrationTitleText.Text = gift.Days > 0
                ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    L10n.L("welcome_gift/title_days"), gift.Days)
                : L10n.L("trial_celebration/title");
            TrialCelebrationSubtitleText.Text = L10n.L("welcome_gift/subtitle");
            // The "%@" placeholder is replaced by the local expiry date, formatted yyyy-MM-dd with
            // the invariant culture so the pattern does not vary with the user's locale.
            TrialCelebrationUntilText.Text = L10n.L("trial_celebration/until")
                .Replace("%@", gift.ValidUntil.ToLocalTime()
                    .ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                    StringComparison.Ordinal);
            TrialCelebrationUntilText.Visibility = Visibility.Visible;
            WelcomeGiftHardwareButton.Content = L10n.L("welcome_gift/hardware_cta");
            // Uses the same claimed check as `RenderHardwareGiftRow`, so the celebration's
            // hardware button and the account row hide together once the gift is claimed.
            WelcomeGiftHardwareButton.Visibility =
                WelcomeGiftPolicy.HasClaimedHardwareGift(_viewModel.MembershipSourceDetails)
                    ? Visibility.Collapsed : Visibility.Visible;
            TrialCelebrationPanel.Visibility = Visibility.Visible;
        }

        private void RenderHardwareGiftRow()
        {
            var claimed = WelcomeGiftPolicy.HasClaimedHardwareGift(_viewModel.MembershipSourceDetails);
            HardwareGiftRowText.Text = L10n.L(claimed
                ? "account/hardware_gift/claimed" : "account/hardware_gift/unclaimed");
            HardwareGiftRowButton.Content = L10n.L("account/hardware_gift/claim");
            HardwareGiftRowButton.Visibility = claimed ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Returns null for a non-canonical account id. The live profile's masked phone is used
        /// only when `MatchesSession` ties that profile to this account and region; otherwise the
        /// cached value is used. Both sources pass through `VisibleMaskedPhone`, so the result can
        /// still be null.
        /// </summary>
        private string? CurrentPhoneLabel
        {
            get
            {
                var accountId = _viewModel.CurrentAccountId;
                if (!Entitlement.CanonicalAccountId.IsValid(accountId)) return null;
                var current = _viewModel.AccountProfile.Profile;
                var masked = AccountPresentationPolicy.MatchesSession(
                    current, accountId!, _viewModel.AccountEndpoint.Region)
                    ? AccountPresentationPolicy.VisibleMaskedPhone(current!.PhoneMasked) : null;
                // 资料不匹配当前会话时，回退到该区域下当前账户缓存的掩码号码。
                masked ??= AccountPresentationPolicy.VisibleMaskedPhone(
                    AppSettings.Instance.Get<string>("ccdp.account.phone.masked." +
                        _viewModel.AccountEndpoint.ExpectedLeaseRegion + "." + accountId, null));
                return masked;
            }
        }

        /// <summary>
        /// Writes the cache that `CurrentPhoneLabel` falls back to. The region segment is the
        /// literal "cn", so `CurrentPhoneLabel` finds the value only when `ExpectedLeaseRegion`
        /// yields that same segment.
        /// </summary>
        private void RememberPhoneLabelAfterVerifiedLogin()
        {
            // 只有试用流程完成且当前账户有效时才记住掩码号码。
            var phoneStepCompleted = _viewModel.TrialFlow.CurrentPhase == TrialFlow.Phase.Done &&
                _viewModel.AccountEndpoint.Region == AccountRegion.Cn &&
                Entitlement.CanonicalAccountId.IsValid(_viewModel.CurrentAccountId);
            if (!phoneStepCompleted) return;
            // Only the output of `MaskPhone` is stored, never the raw text box value; if masking
            // yields null nothing is written, but the code box is still cleared.
            var masked = AccountPresentationPolicy.MaskPhone(PhoneTextBox.Text);
            if (masked is not null)
                AppSettings.Instance.Set("ccdp.account.phone.masked.cn." + _viewModel.CurrentAccountId, masked);
            PhoneCodeTextBox.Text = "";
        }

        private void RenderIdentity(AccountProfile? profile, bool hasToken)
        {
            ProfilePhoneLabelText.Text = L10n.L("account/profile/phone");
            var phoneLabel = CurrentPhoneLabel;
            // With no masked label, an email ending in "@phone.local" (compared
            // case-insensitively) shows the phone-login text, and anything else, including a null
            // profile, shows the unbound text.
            PhoneValueText.Text = phoneLabel ??
                (profile?.Email?.EndsWith("@phone.local", StringComparison.OrdinalIgnoreCase) == true
                    ? L10n.L("account/profile/phone_login")
                    : L10n.L("account/profile/phone_unbound"));
            // The loading/retry line appears only when a token exists but no profile has arrived;
            // its wording follows `AccountProfile.IsLoading`.
            ProfileStateText.Visibility = hasToken && profile is null
                ? Visibility.Visible : Visibility.Collapsed;
            ProfileStateText.Text = L10n.L(_viewModel.AccountProfile.IsLoading
                ? "account/profile/loading" : "account/profile/retry_hint");
            // With no profile, placeholders are filled from the phone label, the account id and
            // the region, and the method returns before the profile-based overrides.
            if (profile is null)
            {
                DisplayNameText.Text = phoneLabel ?? L10n.L("account/dialog_title");
                MemberCodeText.Text = _viewModel.CurrentAccountId ?? "—";
                EmailText.Text = L10n.L("account/profile/loading");
                RegionText.Text = L10n.L(_viewModel.AccountEndpoint.Region == AccountRegion.Cn
                    ? "account/region_cn" : "account/region_global");
                SignedInStatusText.Text = L10n.L("account/profile/session_ready");
                return;
            }
            // A loaded profile changes only two fields here. The display name becomes the phone
            // label only when the profile name is generic, and a blank member code falls back to
            // the account id.
            if (phoneLabel != null && AccountPresentationPolicy.IsGenericName(profile.Name))
                DisplayNameText.Text = phoneLabel;
            if (string.IsNullOrWhiteSpace(profile.MemberCode))
                MemberCodeText.Text = profile.AccountId;
            SignedInStatusText.Text = L10n.L("account/signed_in");
        }

        private async void OnWebSignInClick(object sender, RoutedEventArgs e)
        {
            await SignInForPurchaseAsync(null, null, true);
        }

        private void OnRegionSwitchClick(object sender, RoutedEventArgs e)
        {
            // Switching region is refused during sign-in or while an account is signed in.
            // Otherwise it flips Cn/Global and resets both the phone and email code UI, so no
            // half-entered code carries into the other region.
            if (_signInInFlight || _viewModel.CurrentAccountId is not null) return;
            SwitchRegion(_viewModel.AccountEndpoint.Region == AccountRegion.Cn
                ? AccountRegion.Global : AccountRegion.Cn);
            PhoneCodeTextBox.Text = EmailCodeTextBox.Text = "";
            PhoneCodePanel.Visibility = EmailCodePanel.Visibility = Visibility.Collapsed;
            PhoneTextBox.IsEnabled = EmailTextBox.IsEnabled = true;
            PhoneStatusText.Visibility = EmailStatusText.Visibility = Visibility.Collapsed;
            // Fire-and-forget; `RefreshSignInGiftNoteAsync` hides the note first and then fetches
            // the new region's policy.
            _ = RefreshSignInGiftNoteAsync();
        }

        /// <summary>登录前 policy 语义上不绑定会话;请求取消由窗口级令牌承担。</summary>
        private async Task RefreshAccountTrialAsync()
        {
            // Epoch and endpoint are captured so a policy fetched for an earlier login or region
            // is not stored. On failure or cancellation the previous `_trialPolicy` is kept, and
            // `RefreshTrialStatusAsync` still runs under the same checks.
            var epoch = CaptureLoginEpoch();
            var endpoint = _viewModel.AccountEndpoint;
            try
            {
                var policy = await _viewModel.GetRegistrationTrialPolicyAsync(_dialogCts.Token);
                if (_isClosed || epoch != CaptureLoginEpoch() || endpoint != _viewModel.AccountEndpoint) return;
                _trialPolicy = policy;
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { Logger.Log("Account", $"Trial policy unavailable type={ex.GetType().Name}"); }
            if (!_isClosed && epoch == CaptureLoginEpoch() && endpoint == _viewModel.AccountEndpoint)
                await RefreshTrialStatusAsync();
        }

        private void OnLogoutClick(object sender, RoutedEventArgs e)
        {
            Logger.Log("Account", "Logout requested");
            // 再次点击收起确认区；展开时聚焦确认按钮。
            var willShow = LogoutConfirmPanel.Visibility != Visibility.Visible;
            LogoutConfirmPanel.Visibility = willShow ? Visibility.Visible : Visibility.Collapsed;
            if (willShow) ConfirmLogoutButton.Focus(FocusState.Programmatic);
        }

        private void OnCancelLogoutClick(object sender, RoutedEventArgs e)
        {
            LogoutConfirmPanel.Visibility = Visibility.Collapsed;
        }

        private void ClearPurchaseQuote()
        {
            // Quote and epoch are cleared together, so `RenderPurchaseQuote` never sees a quote
            // without the epoch it was fetched under.
            _purchaseQuote = null;
            _purchaseQuoteEpoch = null;
            PurchaseQuotePanel.Visibility = Visibility.Collapsed;
        }

        private void RenderPurchaseQuote()
        {
            // The quote is revalidated on every render. A changed login epoch, a different
            // selected plan, or a failed `IsValid` check clears the panel instead of showing a
            // stale amount.
            var quote = _purchaseQuote;
            if (quote is null ||
                _purchaseQuoteEpoch != CaptureLoginEpoch() ||
                !QuoteMatchesCurrentPlan(quote))
            {
                ClearPurchaseQuote();
                return;
            }
            PurchaseQuoteSummary.Text = L10n.L("windows/purchase/quote_summary",
                quote.Amount(quote.TargetMinor), quote.Amount(quote.CreditMinor),
                quote.Amount(quote.PayableMinor));
            PurchaseQuoteDates.Text = L10n.L("windows/purchase/quote_dates",
                DisplayQuoteDate(quote.TargetValidFrom), DisplayQuoteDate(quote.TargetValidUntil));
            // Each preserved source contributes its expiry date, joined with ", " on an extra line
            // under the target dates.
            if (quote.Sources.Count > 0)
            {
                PurchaseQuoteDates.Text += "\n" + L10n.L("windows/purchase/pro_preserved",
                    string.Join(", ", quote.Sources.Select(source =>
                        DisplayQuoteDate(source.ValidUntil))));
            }
            PurchaseQuoteHint.Text = L10n.L("windows/purchase/quote_hint");
            PurchaseQuoteConfirm.Content = L10n.L("windows/purchase/quote_confirm");
            PurchaseQuoteCancel.Content = L10n.L("windows/purchase/quote_cancel");
            // Confirmation stays disabled while a checkout is in flight, even when the quote is
            // still valid.
            PurchaseQuoteConfirm.IsEnabled = !_checkoutInFlight && QuoteMatchesCurrentPlan(quote);
            PurchaseQuotePanel.Visibility = Visibility.Visible;
        }

        private bool QuoteMatchesCurrentPlan(MembershipPurchaseQuote quote)
        {
            // Requires a selected plan, a signed-in account and a matching plan id. It then defers
            // to `IsValid` with the lease region, commerce environment and the current UTC time,
            // so a quote that expires while shown fails here on the next render.
            return _selectedPlan is not null && _viewModel.CurrentAccountId is string accountId &&
                _selectedPlan.Id == quote.PlanId &&
                quote.IsValid(accountId, _selectedPlan,
                    _viewModel.AccountEndpoint.ExpectedLeaseRegion,
                    _viewModel.CommerceEnvironment, DateTimeOffset.UtcNow);
        }

        private static string DisplayQuoteDate(string raw)
        {
            // Unparseable text shows "—"; parsed values are shown in local time with the current
            // culture's short date-time ("g") pattern.
            return DateTimeOffset.TryParse(raw, out var value)
                ? value.ToLocalTime().ToString("g") : "—";
        }

        private void OnCancelPurchaseQuoteClick(object sender, RoutedEventArgs e)
        {
            // Cancelling is ignored during checkout so the quote being paid stays in place.
            if (_checkoutInFlight) return;
            ClearPurchaseQuote();
            RenderSelectedPlan();
        }

        private async void OnConfirmPurchaseQuoteClick(object sender, RoutedEventArgs e)
        {
            // Every precondition is rechecked at click time, because the quote or plan may have
            // changed since the panel was rendered.
            if (_checkoutInFlight || _isClosed || _purchaseQuote is not { } quote ||
                _purchaseQuoteEpoch != CaptureLoginEpoch() ||
                _selectedPlan is not { } plan || !QuoteMatchesCurrentPlan(quote)) return;
            var epoch = _purchaseQuoteEpoch;
            // The flag is set and `RenderSelectedPlan` runs before the await so the plan controls
            // reflect the in-flight state. `finally` clears the flag and re-renders through
            // `RenderProfile`.
            _checkoutInFlight = true;
            RenderSelectedPlan();
            try
            {
                var checkout = await _viewModel.CreatePurchaseCheckoutAsync(
                    plan, _dialogCts.Token, quote);
                // The quote is cleared only after a checkout is created for the same login epoch;
                // a checkout from an earlier session is dropped without opening a page.
                if (_isClosed || epoch != CaptureLoginEpoch()) return;
                ClearPurchaseQuote();
                // 报价确认后仍先开收银台；真正开通只能在完成通知之后发生。
                await OpenMembershipPageAsync(checkout.Url,
                    L10n.L("account/membership/checkout_page"));
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Quoted purchase failed: {ex.GetType().Name}");
                if (!_isClosed && epoch == CaptureLoginEpoch())
                {
                    ClearPurchaseQuote(); // 过期金额不得保留确认按钮。
                    ShowMembershipStatus(L10n.L("windows/purchase/quote_failed"));
                }
            }
            finally
            {
                _checkoutInFlight = false;
                if (!_isClosed) RenderProfile();
            }
        }

        private void RenderPendingPurchase()
        {
            var planId = _viewModel.PendingPurchasePlanId;
            // Panel visibility follows `HasPendingPurchase`, while the text needs
            // `PendingPurchasePlanId`; with no plan id the labels are left as they were.
            PendingPurchasePanel.Visibility = _viewModel.HasPendingPurchase
                ? Visibility.Visible : Visibility.Collapsed;
            if (planId is null) return;
            var parts = planId.Split('.');
            // A plan id "abc.def" renders as "ABC · " plus the localized "account/store/def". An
            // id with fewer than two dot-separated parts shows "—".
            var summary = parts.Length >= 2
                ? parts[0].ToUpperInvariant() + " · " + L10n.L("account/store/" + parts[1]) : "—";
            PendingPurchaseText.Text = L10n.L("windows/purchase/pending_order", summary);
            PendingPurchaseContinue.Content = L10n.L("windows/purchase/pending_continue");
            PendingPurchaseManage.Content = L10n.L("windows/purchase/pending_manage");
            // Both pending-order buttons are disabled while a checkout or membership sync runs.
            PendingPurchaseContinue.IsEnabled = PendingPurchaseManage.IsEnabled =
                !_checkoutInFlight && !_membershipSyncInFlight;
        }

        private async void OnContinuePendingPurchaseClick(object sender, RoutedEventArgs e)
        {
            if (_checkoutInFlight || _isClosed) return;
            var epoch = CaptureLoginEpoch();
            // A null epoch means there is no login to resume an order for, so nothing is started.
            if (epoch is null) return;
            // 续付也是付款流程：完成通知回来前，不允许会话透明切号。
            _checkoutInFlight = true;
            RenderSelectedPlan();
            RenderPendingPurchase();
            try
            {
                // The resumed checkout page opens only if the dialog is open and the login epoch
                // is unchanged after the await.
                var checkout = await _viewModel.ResumeCurrentPurchaseCheckoutAsync(_dialogCts.Token);
                if (!_isClosed && epoch == CaptureLoginEpoch())
                    await OpenMembershipPageAsync(checkout.Url,
                        L10n.L("account/membership/checkout_page"));
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Pending order resume failed: {ex.GetType().Name}");
                if (!_isClosed && epoch == CaptureLoginEpoch())
                {
                    // 恢复失败时只提示订单仍待支付，不暴露底层错误。
                    ShowMembershipStatus(L10n.L("account/membership/purchase_pending"));
                }
            }
            finally
            {
                _checkoutInFlight = false;
                if (!_isClosed) RenderProfile();
            }
        }

        private async void OnManagePendingPurchaseClick(object sender, RoutedEventArgs e)
        {
            await OpenWebsiteAsync(MembershipWebsiteDestination.Orders, null);
        }

        private async Task RefreshSignInGiftNoteAsync()
        {
            // Each call increments the generation, so when calls overlap only the most recent one
            // may show the note.
            var generation = ++_signInGiftGeneration;
            SignInGiftNoteText.Visibility = Visibility.Collapsed;
            if (_isClosed || _viewModel.CurrentAccountId is not null) return;
            RegistrationTrialPolicy? policy = null;
            // A failed fetch leaves `policy` null and still reaches `NoteDays`; cancellation
            // returns with the note hidden.
            try { policy = await _viewModel.GetRegistrationTrialPolicyAsync(_dialogCts.Token); }
            catch (OperationCanceledException) { return; }
            catch (Exception ex)
            { Logger.Log("Account", $"Sign-in gift policy unavailable type={ex.GetType().Name}"); }
            // 请求期间若窗口已关闭或有更新的请求，丢弃本次结果。
            if (_isClosed || generation != _signInGiftGeneration) return;
            // The note is shown only when `NoteDays` yields a day count.
            if (RegistrationGiftPresentation.NoteDays(policy) is int days)
            {
                SignInGiftNoteText.Text = string.Format(L10n.L("membership/registration_trial_note"), days);
                SignInGiftNoteText.Visibility = Visibility.Visible;
            }
        }

        private void ApplySignInStandardText()
        {
            SignInTermsLink.Content = L10n.L("account/login/terms");
            // The terms link target comes from `LocalizedUrls.Terms`; both change-identity buttons
            // share one label.
            SignInTermsLink.NavigateUri = new Uri(LocalizedUrls.Terms);
            var changeIdentity = L10n.L("account/login/change_identity");
            PhoneChangeIdentityButton.Content = EmailChangeIdentityButton.Content = changeIdentity;
        }

        private async Task EnableCodeResendAsync(Button button, int? emailGeneration = null)
        {
            // The channel is chosen by comparing the button to `SendPhoneCodeButton`; any other
            // button is treated as the email channel.
            var phone = button == SendPhoneCodeButton;
            var label = phone ? SendPhoneCodeLabelText : SendEmailCodeLabelText;
            // Yielding first lets the caller continue before the countdown's first label update.
            await Task.Yield();
            // Counts down from `CodeResendSeconds` to 1, one label update per second. An email
            // countdown stops once a newer email request changes `_emailCodeRequestGeneration`,
            // and phone countdowns pass no generation. An early return leaves the button disabled.
            for (var remaining = CodeResendSeconds; remaining > 0; remaining--)
            {
                if (_isClosed || (emailGeneration.HasValue && emailGeneration != _emailCodeRequestGeneration)) return;
                label.Text = string.Format(L10n.L("account/login/resend_wait"), remaining);
                try { await Task.Delay(TimeSpan.FromSeconds(1), _dialogCts.Token); }
                catch (OperationCanceledException) { return; }
            }
            if (_isClosed || (emailGeneration.HasValue && emailGeneration != _emailCodeRequestGeneration)) return;
            var panel = phone ? PhoneCodePanel : EmailCodePanel;
            // The final label says "resend" if that channel's code panel is open, and "continue"
            // otherwise.
            label.Text = L10n.L(panel.Visibility == Visibility.Visible ? "account/login/resend" : "account/login/continue");
            button.IsEnabled = true;
        }

        private void OnChangeIdentityClick(object sender, RoutedEventArgs e)
        {
            // Resetting identity is refused while a sign-in or code request is running; only the
            // channel of the clicked button is reset.
            if (_isClosed || _signInInFlight || _codeRequestInFlight) return;
            var isPhone = sender == PhoneChangeIdentityButton;
            (isPhone ? PhoneCodeTextBox : EmailCodeTextBox).Text = "";
            (isPhone ? PhoneCodePanel : EmailCodePanel).Visibility = Visibility.Collapsed;
            (isPhone ? PhoneStatusText : EmailStatusText).Visibility = Visibility.Collapsed;
            if (isPhone) PhoneTextBox.IsEnabled = true; else EmailTextBox.IsEnabled = true;
            // The label goes back to "continue" only when the send button is enabled, so a running
            // resend countdown keeps its label.
            if ((isPhone ? SendPhoneCodeButton : SendEmailCodeButton).IsEnabled)
                (isPhone ? SendPhoneCodeLabelText : SendEmailCodeLabelText).Text = L10n.L("account/login/continue");
            (isPhone ? PhoneTextBox : (Control)EmailTextBox).Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Builds a wrapping text block: headings at 14 SemiBold, other text at 12 Normal.
        /// </summary>
        private static TextBlock TierText(string text, bool heading = false) => new()
        {
            Text = text,
            TextWrapping = TextWrapping.WrapWholeWords,
            FontSize = heading ? 14 : 12,
            FontWeight = heading ? FontWeights.SemiBold : FontWeights.Normal,
        };
    }
}
