/*
 * Drives the membership and avatar parts of the account dialog: opening the membership portal,
 * reconciling a finished web purchase, rendering membership metadata, building an avatar preset
 * picker, and confirming logout. A purchase-completed event is moved onto the dialog's dispatcher
 * and runs ReconcileCompletedWebPurchaseAsync. That method runs a fixed list of settle, reconcile,
 * sync and poll steps through the reconciliation poller, then picks one status message.
 * _membershipSyncInFlight stops overlapping reconciliations, _membershipRenderGeneration drops
 * stale summary results, and _membershipSummary feeds RenderMembershipMetadata. Every status
 * message goes through ShowMembershipStatus, which writes to the account footer or to the
 * membership status line depending on _purchaseOnly.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using WinRT.Interop;

namespace SelvoNor.Views
{
    public partial class AccountCenterDialog : ContentDialog, IDisposable
    {
        /// <summary>
        /// When _membershipLinks or its Membership link is null, the page is opened with a null
        /// URI. Otherwise the management URI is resolved from the summary's ManagementUrl, the
        /// endpoint region, that fallback link and the staging flag.
        /// </summary>
        private async void OnMembershipClick(object sender, RoutedEventArgs e)
        {
            await OpenMembershipPageAsync(
                _membershipLinks?.Membership is { } membershipFallback
                    ? Entitlement.MembershipPortalLinks.ResolveManagementUri(
                        _membershipSummary?.ManagementUrl,
                        _viewModel.AccountEndpoint.Region,
                        membershipFallback,
                        UseStagingPortal)
                    : null,
                L10n.L("account/membership/devices"));
        }

        /// <summary>
        /// Mirrors the view model's staging-website flag so portal links and the view model target
        /// the same site.
        /// </summary>
        private bool UseStagingPortal => _viewModel.UsesStagingWebsite;

        /// <summary>
        /// Does nothing after the dialog has closed, so late async callbacks cannot touch its
        /// controls.
        /// </summary>
        private void ShowMembershipStatus(string message)
        {
            if (_isClosed) return;
            if (!_purchaseOnly)
            {
                // Outside purchase-only mode the message is merged with the signed-in and
                // sign-in-in-flight state, and MembershipStatusText is left untouched.
                _accountStatusMessage = SelvoNor.CoreLogic.AccountFailureCodePolicy.AccountFooterMessage(
                    _viewModel.CurrentAccountId is not null,
                    _signInInFlight,
                    message,
                    L10n.L("account/signed_in"),
                    L10n.L("account/signing_in"));
                ErrorText.Text = _accountStatusMessage ?? string.Empty;
                // The footer collapses whenever the merged result is null or empty, so a blank
                // message hides it.
                ErrorText.Visibility = string.IsNullOrEmpty(ErrorText.Text) ? Visibility.Collapsed : Visibility.Visible;
                return;
            }

            // In purchase-only mode the raw message is shown as given, and nothing here hides this
            // line again.
            MembershipStatusText.Text = message;
            MembershipStatusText.Visibility = Visibility.Visible;
        }

        private void OnPurchaseCompleted(object? sender, PurchaseCompletedEventArgs e)
        {
            // Moves reconciliation onto the dialog's dispatcher, because the handler may not be
            // called on the UI thread. If TryEnqueue returns false the reconciliation does not
            // run, and the returned task is discarded.
            _ = _dispatcher.TryEnqueue(() => _ = ReconcileCompletedWebPurchaseAsync(e.Callback));
        }

        private async Task ReconcileCompletedWebPurchaseAsync(SelvoNor.CoreLogic.PurchaseCompletionCallback? callback = null)
        {
            // Only one reconciliation runs at a time; a completion that arrives while one is in
            // flight is dropped, not queued.
            if (_membershipSyncInFlight || _isClosed) return;
            // Continues only if the token provider implements the login-epoch guard and can
            // capture an epoch. epoch.AccountId later names whose pending reconciliation is
            // cleared.
            if (_viewModel.AccessTokenProvider is not Entitlement.IAccountLoginEpochGuard loginGuard
                || !loginGuard.TryCaptureLoginEpoch(out var epoch))
            {
                ShowMembershipStatus(SelvoNor.Helpers.L10n.L("account/store/sign_in_required"));
                return;
            }
            // The flag and the disabled restore button are both undone in the finally block, on
            // every exit path after this point.
            _membershipSyncInFlight = true;
            RestoreMembershipButton.IsEnabled = false;
            ShowMembershipStatus(L10n.L("account/membership/purchase_verifying"));
            try
            {
                // latestStatus is set only by the polling step below, so it stays null if the
                // poller never reaches that step.
                var latestStatus = (Entitlement.PurchaseIntentStatus?)null;
                // Nothing in this method assigns this, so each `??` below falls back to
                // latestStatus.Status.
                Entitlement.PurchaseIntentStatus.State? statusBeforeLatestCheck = null;
                var signedEntitlementRefreshSucceeded = false;
                // The steps are listed in this order: settle the callback (skipped when it is
                // null), reconcile committed purchases, sync entitlements, poll the intent until
                // it is terminal, then sync again. The result is later checked against Interrupted
                // and Converged.
                var reconciled = await SelvoNor.CoreLogic.MembershipReconciliationPoller.RunAsync(
                    () => IsActive(),
                    new Func<Task>[]
                    {
                        // Browser success and return-to-app are user experience events; settlement remains the sole income fact.
                        () => callback is null ? Task.CompletedTask : _viewModel.SettlePurchaseCompletionAsync(callback, _dialogCts.Token),
                        () => _viewModel.ReconcileCommittedPurchaseAsync(_dialogCts.Token),
                        () => _viewModel.SyncEntitlementsAsync(_dialogCts.Token),
                        async () =>
                        {
                            // An intent still Pending or Processing after polling is registered,
                            // so it can be reconciled later outside this dialog.
                            var status = await _viewModel.PollPurchaseStatusUntilTerminalAsync(_dialogCts.Token);
                            if (status.State == Entitlement.PurchaseIntentStatus.State.Pending
                                || status.State == Entitlement.PurchaseIntentStatus.State.Processing)
                            {
                                _viewModel.RegisterPendingPurchaseReconciliation(status.IntentId);
                            }
                            latestStatus = status;
                        },
                        () => _viewModel.SyncEntitlementsAsync(_dialogCts.Token)
                    },
                    () => IsActive(),
                    _dialogCts.Token);
                // Leaves without any message if the dialog is no longer active or the poller
                // reports an interruption.
                if (!IsActive() || reconciled == SelvoNor.CoreLogic.MembershipReconciliationResult.Interrupted) return;
                // A reversal takes precedence over the Converged and pending handling below.
                if (latestStatus is not null
                    && Entitlement.PurchaseIntentStatus.HasObservedReversal(
                        statusBeforeLatestCheck ?? latestStatus.Status,
                        latestStatus.Status))
                {
                    // The second refresh uses CancellationToken.None so that closing the dialog
                    // cannot cancel it. The profile and summary are refreshed only when it
                    // succeeds.
                    if (Entitlement.PurchaseIntentStatus.RequiresSecondEntitlementRefresh(
                        statusBeforeLatestCheck ?? latestStatus.Status,
                        latestStatus.Status))
                    {
                        signedEntitlementRefreshSucceeded =
                            await _viewModel.SyncEntitlementsAsync(CancellationToken.None);
                        if (signedEntitlementRefreshSucceeded)
                        {
                            await _viewModel.RefreshAccountProfileAsync(_dialogCts.Token);
                            await RefreshMembershipSummaryAsync(_dialogCts.Token);
                        }
                    }

                    // A purchase flight for a different intent means this result is stale, so
                    // nothing is shown.
                    if (!IsActive()) return;
                    var currentFlight = _viewModel.CurrentPurchaseFlight;
                    if (currentFlight is not null && currentFlight.IntentId != latestStatus.IntentId) return;
                    // IAP reversal deliberately leaves an audit-only entitlement row. Recover from a proven
                    // signed/local projection rather than trusting the transient terminal callback forever.
                    var recovered = signedEntitlementRefreshSucceeded
                        && (currentFlight is null
                        || _viewModel.ClearPurchaseFlight(latestStatus.IntentId));
                    // recovered needs a successful signed refresh plus either no current flight or
                    // a successful ClearPurchaseFlight. Example: a reversal that did not require
                    // the second refresh leaves signedEntitlementRefreshSucceeded false, so the
                    // unconfirmed message is shown.
                    if (recovered)
                    {
                        // Pending reconciliation is cleared only for the account captured at the
                        // start, not for whoever is signed in now.
                        App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                        ShowMembershipStatus(latestStatus.Status == Entitlement.PurchaseIntentStatus.State.Refunded
                            ? L10n.L("account/membership/status/refunded")
                            : L10n.L("account/membership/status/revoked"));
                    }
                    else
                    {
                        ShowMembershipStatus(L10n.L("account/membership/purchase_unconfirmed"));
                    }
                    return;
                }
                if (reconciled == SelvoNor.CoreLogic.MembershipReconciliationResult.Converged)
                {
                    var outcome = _viewModel.ConfirmedPurchaseOutcome(latestStatus);
                    // NoCurrentResult keeps the pending record and flight, so a later
                    // reconciliation can still finish this purchase.
                    if (outcome == Entitlement.PurchaseCompletionOutcome.NoCurrentResult)
                    {
                        ShowMembershipStatus(L10n.L("account/membership/purchase_pending"));
                        return;
                    }

                    App.ClearPendingPurchaseReconciliation(epoch.AccountId);
                    if (latestStatus is not null) _viewModel.ClearPurchaseFlight(latestStatus.IntentId);
                    // The Scheduled branch dereferences latestStatus and its EntitlementReceipt,
                    // so it relies on Scheduled being returned only when both are present.
                    ShowMembershipStatus(outcome == Entitlement.PurchaseCompletionOutcome.Scheduled
                        ? L10n.L("windows/purchase/scheduled", DisplayQuoteDate(latestStatus!.EntitlementReceipt!.ValidFrom))
                        : L10n.L("account/membership/purchase_verified"));
                }
                else
                {
                    // Without convergence, only terminal intents that need no entitlement refresh
                    // lose their flight; the user sees the pending message either way.
                    if (latestStatus?.IsTerminalWithoutEntitlementRefresh == true)
                        _viewModel.ClearPurchaseFlight(latestStatus.IntentId);
                    ShowMembershipStatus(L10n.L("account/membership/purchase_pending"));
                }
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged, not its message.
                Logger.Log("Account", $"Purchase completion reconciliation failed: {ex.GetType().Name}");
                // The status is shown only while the dialog is still active.
                if (IsActive()) ShowMembershipStatus(L10n.L("account/membership/purchase_unconfirmed"));
            }
            finally
            {
                _membershipSyncInFlight = false;
                // The button's state after the run depends only on whether an access token is
                // present, not on how reconciliation ended.
                if (!_isClosed) RestoreMembershipButton.IsEnabled = !string.IsNullOrWhiteSpace(_viewModel.AccessTokenProvider.AccessToken);
            }
        }

        /// <summary>
        /// Rendering is generation-guarded.
        /// </summary>
        private async Task RefreshMembershipSummaryAsync(CancellationToken cancellationToken = default)
        {
            if (_isClosed) return;
            // Each call takes a new generation before awaiting. Example: call A gets 5 and call B
            // gets 6; if A returns after B, then 5 != 6 and A's result is dropped. Results that
            // are not IsCurrent are dropped too.
            var generation = Interlocked.Increment(ref _membershipRenderGeneration);
            var result = await _viewModel.GetMembershipSummaryAsync(cancellationToken);
            if (_isClosed || generation != _membershipRenderGeneration || !result.IsCurrent) return;
            _membershipSummary = result.Summary;
            _canApplySummaryPlanDisplayName = result.CanApplyPlanDisplayName;
            RenderProfile();
            PresentTrialCelebrationIfNeeded();
            // The sync-pending line is hidden only while it still shows that exact text, so any
            // other status message stays visible.
            var messageShown = L10n.L("account/membership/sync_pending");
            if (result.EntitlementSyncPending)
                ShowMembershipStatus(messageShown);
            else if (MembershipStatusText.Text == messageShown)
                MembershipStatusText.Visibility = Visibility.Collapsed;
        }

        private void RenderMembershipMetadata()
        {
            // The summary's status and renewal flag reach the policy only when the summary is
            // trusted; otherwise the policy gets nulls and relies on the view model's membership
            // state.
            var summary = _membershipSummary;
            var presentation = SelvoNor.CoreLogic.WindowsMembershipPresentationPolicy.Resolve(
                CurrentSummaryTrusted ? summary?.Status : null,
                CurrentSummaryTrusted ? summary?.WillRenew : null,
                _viewModel.HasProMembership,
                _viewModel.ProMembershipStatus == CoreLogic.EntitlementStatus.Grace);
            // Prepayment rows remain transaction history, not device-link policy.
            LinkAccessValueText.Text = L10n.L("account/link_access/local_free");
            LinkAccessNoteText.Text = L10n.L("account/link_access/local_free_note");
            LinkAccessTimingRow.Visibility = Visibility.Collapsed;
            LinkAccessTimingValueText.Text = "—";
            // With no summary, the source and validity come only from the view model's signed
            // membership fields.
            if (summary is null)
            {
                MembershipStatusValueText.Text = LocalizeMembershipStatus(presentation);
                MembershipSourceValueText.Text = _viewModel.HasProMembership
                    ? L10n.L("account/membership/source_signed")
                    : L10n.L("account/membership/status/free");
                MembershipTimingLabelText.Text = L10n.L("account/membership/valid_until");
                MembershipTimingValueText.Text = _viewModel.ProMembershipValidUntil?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—";
                return;
            }

            MembershipStatusValueText.Text = LocalizeMembershipStatus(presentation);
            // A display name is used only when it comes from a trusted summary and is not blank;
            // otherwise the signed-source label is used.
            MembershipSourceValueText.Text = CurrentSummaryTrusted && !string.IsNullOrWhiteSpace(summary.Source?.DisplayName)
                ? summary.Source!.DisplayName
                : SignedSourceLabel();
            // ResolveTiming chooses both the label and the date; a null date shows as "—".
            var timing = SelvoNor.CoreLogic.WindowsMembershipPresentationPolicy.ResolveTiming(
                CurrentSummaryTrusted,
                summary.WillRenew,
                summary.RenewsAt,
                summary.ValidUntil,
                _viewModel.ProMembershipValidUntil);
            MembershipTimingLabelText.Text = timing.WillRenew
                ? L10n.L("account/membership/renews_at")
                : L10n.L("account/membership/valid_until");
            MembershipTimingValueText.Text = timing.DisplayDate?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—";
        }

        /// <summary>
        /// Returns false and "—" when the value is null or cannot be parsed; otherwise the local
        /// time is formatted to the minute.
        /// </summary>
        private static bool TryFormatDate(string? value, out string formatted)
        {
            if (DateTimeOffset.TryParse(value, out var parsed))
            {
                formatted = parsed.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
                return true;
            }

            formatted = "—";
            return false;
        }

        /// <summary>
        /// Any status without an arm here, including new enum values, is shown as free.
        /// </summary>
        private static string LocalizeMembershipStatus(SelvoNor.CoreLogic.WindowsMembershipPresentationStatus status) =>
            status switch
            {
                CoreLogic.WindowsMembershipPresentationStatus.Active => L10n.L("account/membership/status/active"),
                CoreLogic.WindowsMembershipPresentationStatus.Trial => L10n.L("account/membership/status/trial"),
                CoreLogic.WindowsMembershipPresentationStatus.Grace => L10n.L("account/membership/status/grace"),
                CoreLogic.WindowsMembershipPresentationStatus.PastDue => L10n.L("account/membership/status/past_due"),
                CoreLogic.WindowsMembershipPresentationStatus.Cancelled => L10n.L("account/membership/status/cancelled"),
                CoreLogic.WindowsMembershipPresentationStatus.Expired => L10n.L("account/membership/status/expired"),
                CoreLogic.WindowsMembershipPresentationStatus.Refunded => L10n.L("account/membership/status/refunded"),
                CoreLogic.WindowsMembershipPresentationStatus.Revoked => L10n.L("account/membership/status/revoked"),
                _ => L10n.L("account/membership/status/free")
            };

        private async void OnResetAvatarClick(object? _, RoutedEventArgs __)
        {
            // Failures are not caught here, unlike the avatar library handler.
            await _viewModel.ResetAccountAvatarAsync();
        }

        private async void OnAvatarLibraryClick(object sender, RoutedEventArgs e)
        {
            if (sender is not Button avatarButton) return;
            try
            {
                // The presets are materialised once so they can be counted and indexed while the
                // grid is laid out.
                var presets = (await _viewModel.GetAccountAvatarPresetsAsync()).ToList();
                var grid = new Grid { RowSpacing = 10, ColumnSpacing = 10 };
                // The grid always has seven auto-width columns; preset i goes to row i / 7 and
                // column i % 7. Example: index 15 goes to row 2, column 1.
                for (var column = 0; column < 7; column++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                for (var index = 0; index < presets.Count; index++)
                {
                    var row = index / 7;
                    // A row is added only when the first preset of that row arrives, so there are
                    // no empty trailing rows.
                    if (grid.RowDefinitions.Count <= row)
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var preset = presets[index];
                    // When the preset URL is not a valid avatar URI, the image has no source and
                    // the button stays blank but clickable.
                    var image = new Image
                    {
                        Width = 52,
                        Height = 52,
                        Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
                        Source = Entitlement.AccountProfile.TryAvatarUri(preset.Url) is { } avatarUri
                            ? new BitmapImage(avatarUri)
                            : null
                    };
                    var button = new Button
                    {
                        Content = image,
                        Padding = new Thickness(3),
                        CornerRadius = new CornerRadius(30)
                    };
                    AutomationProperties.SetName(button, L10n.L("account/avatar/accessibility", preset.Id));
                    Grid.SetRow(button, row);
                    Grid.SetColumn(button, index % 7);
                    grid.Children.Add(button);
                    // preset is declared inside the loop, so each handler selects its own preset.
                    // The flyout is hidden before the selection is awaited.
                    button.Click += async (_, _) =>
                    {
                        if (avatarButton.Flyout is Flyout current) current.Hide();
                        await _viewModel.SelectAccountAvatarPresetAsync(preset.Id);
                    };
                }

                var changeButton = new Button { Content = L10n.L("account/avatar/upload") };
                changeButton.Click += OnChangeAvatarClick;
                var resetButton = new Button { Content = L10n.L("account/avatar/restore_provider") };
                resetButton.Click += OnResetAvatarClick;
                var actions = new StackPanel
                {
                    Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Right
                };
                actions.Children.Add(changeButton);
                actions.Children.Add(resetButton);
                var panel = new StackPanel { Spacing = 10 };
                panel.Children.Add(new ScrollViewer
                {
                    MaxHeight = 430,
                    MaxWidth = 500,
                    Content = grid,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                });
                panel.Children.Add(actions);
                // A new flyout is built on every click and replaces any earlier one on the avatar
                // button.
                var flyout = new Flyout { Content = panel };
                avatarButton.Flyout = flyout;
                flyout.ShowAt(avatarButton);
            }
            catch (Exception exception)
            {
                Logger.Log("Account", $"Load avatar library failed: {exception.GetType().Name}");
                // A load failure appears through the profile's error message, not through the
                // membership status.
                _viewModel.AccountProfile.ErrorMessage = L10n.L("account/avatar/load_failed");
            }
        }

        private async void OnConfirmLogoutClick(object sender, RoutedEventArgs e)
        {
            // The confirmation panel is hidden before logout starts, so a second confirm cannot be
            // clicked while it runs.
            LogoutConfirmPanel.Visibility = Visibility.Collapsed;
            Logger.Log("Account", "Logout confirmed");
            try
            {
                await _viewModel.LogoutAccountAsync();
                // The region switches only after logout completes without throwing.
                SwitchRegion(_viewModel.LoginMarketRegion);
            }
            catch (Exception ex)
            {
                Logger.Log("Account", $"Fail-closed logout persistence failed: {ex.GetType().Name}");
                // The persistence error is shown only if the account id is already cleared after
                // the failure.
                if (_viewModel.CurrentAccountId is null)
                    _viewModel.AccountProfile.ErrorMessage = L10n.L("account/logout_persistence_failed");
            }
            // The profile is re-rendered on both the success and the failure path.
            RenderProfile();
        }
    }
}
