/*
 * Reconciles a finished web purchase with the server, renders the membership summary and its
 * metadata rows, builds the avatar preset picker, and handles logout confirmation. Reconciliation
 * captures a login epoch, hands a fixed list of refresh steps to a poller, then re-checks the
 * epoch after each await so results from a switched account are dropped. The flag
 * _membershipSyncInFlight keeps reconciliation runs from overlapping and gates the restore button,
 * while _membershipRenderGeneration discards stale summary fetches. User-facing messages go
 * through ShowMembershipStatus, and every path that changes account data ends in RenderProfile or
 * a summary refresh.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Pickers;
using Windows.UI;
using WinRT.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;

namespace SelvoNor.Views;

public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    private async Task ReconcileCompletedWebPurchaseAsync(
        PurchaseCompletionCallback? callback = null)
    {
        // A second call while a run is active, or after the dialog closed, returns without
        // changing any status text.
        if (_membershipSyncInFlight || _isClosed)
            return;
        var provider = _viewModel.AccessTokenProvider;
        // Without an epoch guard or a captured epoch there is no signed-in login to reconcile
        // against, so nothing is polled and the user is asked to sign in.
        if (provider is not IAccountLoginEpochGuard epochGuard ||
            !epochGuard.TryCaptureLoginEpoch(out var epoch))
        {
            ShowMembershipStatus(L10n.L("account/store/sign_in_required"));
            return;
        }
        // The flag is set before the first await so repeat clicks during the run hit the early
        // return above; the finally block clears it.
        _membershipSyncInFlight = true;
        RestoreMembershipButton.IsEnabled = false;
        ShowMembershipStatus(
            L10n.L("account/membership/purchase_verifying"));
        try
        {
            // These locals are captured by the step lambdas and the hasPro predicate, so each poll
            // step sees the values written by the steps before it.
            PurchaseIntentStatus? latestStatus = null;
            PurchaseIntentStatus.State? statusBeforeLatestCheck = null;
            var signedEntitlementRefreshSucceeded = false;
            // Runs as both the first and the last poll step; a terminal state that needs no
            // entitlement refresh clears the purchase flight at once.
            async Task CheckPurchaseIntentAsync()
            {
                latestStatus = await _viewModel
                    .GetPurchaseIntentStatusAsync(
                        callback,
                        _dialogCts.Token)
                    .ConfigureAwait(true);
                if (latestStatus?.IsTerminalWithoutEntitlementRefresh == true)
                {
                    _viewModel.ClearPurchaseFlight(
                        latestStatus.IntentId);
                }
            }
            // Steps run in this order: check the intent, snapshot its status and refresh the
            // summary, sync entitlements, refresh the profile, then check the intent again, so a
            // status change between the two checks shows up as a reversal. ContinueWith turns the
            // sync into a task that completes even when the sync faults or is cancelled.
            var result = await
                MembershipReconciliationPoller.RunAsync(
                    isCurrentLogin: () => IsCurrentEpoch(epoch),
                    refreshSteps:
                    [
                        CheckPurchaseIntentAsync,
                        () =>
                        {
                            // The snapshot is taken after the first check and before the last one
                            // overwrites latestStatus, giving the before/after pair used for
                            // reversal detection.
                            statusBeforeLatestCheck =
                                latestStatus?.Status;
                            return RefreshMembershipSummaryAsync(
                                _dialogCts.Token);
                        },
                        () => _viewModel
                            .SyncEntitlementsAsync(_dialogCts.Token)
                            .ContinueWith(_ => { }),
                        () => _viewModel
                            .RefreshAccountProfileAsync(_dialogCts.Token),
                        CheckPurchaseIntentAsync
                    ],
                    hasPro: () =>
                        latestStatus is not null &&
                        (latestStatus.Status ==
                             PurchaseIntentStatus.State.Fulfilled ||
                         latestStatus.IsTerminalWithoutEntitlementRefresh ||
                         (signedEntitlementRefreshSucceeded &&
                          PurchaseIntentStatus.HasObservedReversal(
                            statusBeforeLatestCheck ??
                                latestStatus.Status,
                            latestStatus.Status))),
                    _dialogCts.Token);
            // A switched account or an interrupted poll ends the run silently; the finally block
            // still re-enables the restore button.
            if (!IsCurrentEpoch(epoch) ||
                result == MembershipReconciliationResult.Interrupted)
            {
                return;
            }
            // If the snapshot step never ran, the latest status is compared with itself.
            if (latestStatus is not null &&
                PurchaseIntentStatus.HasObservedReversal(
                    statusBeforeLatestCheck ?? latestStatus.Status,
                    latestStatus.Status))
            {
                // Only some reversals need a second signed entitlement sync. It gets a default
                // token, so closing the dialog does not cancel it.
                if (PurchaseIntentStatus
                        .RequiresSecondEntitlementRefresh(
                            statusBeforeLatestCheck ??
                                latestStatus.Status,
                            latestStatus.Status))
                {
                    signedEntitlementRefreshSucceeded =
                        await _viewModel.SyncEntitlementsAsync(default);
                    if (signedEntitlementRefreshSucceeded)
                    {
                        await _viewModel
                            .RefreshAccountProfileAsync(
                                _dialogCts.Token);
                        await RefreshMembershipSummaryAsync(
                            _dialogCts.Token);
                    }
                }
                // The awaits above may span a login change, so the epoch is checked again before
                // any state is cleared.
                if (!IsCurrentEpoch(epoch))
                    return;
                var currentFlight = _viewModel.CurrentPurchaseFlight;
                if (currentFlight is not null &&
                    currentFlight.IntentId != latestStatus.IntentId)
                {
                    return; // A newer web purchase owns the popup state now.
                }
                // Pending reconciliation is cleared and the final Refunded or Revoked text shown
                // only when the signed refresh succeeded and either no flight exists or this
                // intent's flight was cleared; otherwise the pending reconciliation stays and the
                // purchase reads as unconfirmed.
                if (signedEntitlementRefreshSucceeded &&
                    (currentFlight is null ||
                     _viewModel.ClearPurchaseFlight(
                        latestStatus.IntentId)))
                {
                    App.ClearPendingPurchaseReconciliation(
                        epoch.AccountId);
                    // Refunded picks the refunded text; any other reversed status picks the
                    // revoked text.
                    ShowMembershipStatus(
                        latestStatus.Status ==
                            PurchaseIntentStatus.State.Refunded
                            ? L10n.L("account/membership/status/refunded")
                            : L10n.L("account/membership/status/revoked"));
                }
                else
                {
                    ShowMembershipStatus(
                        L10n.L("account/membership/purchase_unconfirmed"));
                }
            }
            else if (result ==
                MembershipReconciliationResult.Verified)
            {
                // An Unconfirmed outcome keeps both the pending reconciliation and the purchase
                // flight and shows the pending text.
                var purchaseOutcome = _viewModel
                    .ConfirmedPurchaseOutcome(latestStatus);
                if (purchaseOutcome ==
                    PurchaseCompletionOutcome.Unconfirmed)
                {
                    ShowMembershipStatus(
                        L10n.L("account/membership/purchase_pending"));
                    return;
                }
                App.ClearPendingPurchaseReconciliation(
                    epoch.AccountId);
                if (latestStatus is not null)
                    _viewModel.ClearPurchaseFlight(latestStatus.IntentId);
                // The null-forgiving operators rely on Scheduled only being returned when
                // latestStatus carries an entitlement receipt, whose ValidFrom is shown as the
                // start date.
                ShowMembershipStatus(
                    purchaseOutcome ==
                        PurchaseCompletionOutcome.Scheduled
                        ? L10n.L(
                            "windows/purchase/scheduled",
                            DisplayQuoteDate(
                                latestStatus!.EntitlementReceipt!
                                    .ValidFrom))
                        : L10n.L(
                            "account/membership/purchase_verified"));
            }
            else
            {
                // The poll ended without verification or reversal; a terminal status still clears
                // its flight, and the text says the purchase is pending.
                if (latestStatus?.IsTerminalWithoutEntitlementRefresh == true)
                {
                    _viewModel.ClearPurchaseFlight(
                        latestStatus.IntentId);
                }
                ShowMembershipStatus(
                    L10n.L("account/membership/purchase_pending"));
            }
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, not its message.
            Logger.Log("Account", "Purchase completion reconciliation failed: " + ex.GetType().Name);
            // The error text is shown only if the same login is still current, so a failure never
            // lands on another account's view.
            if (IsCurrentEpoch(epoch))
            {
                ShowMembershipStatus(
                    L10n.L("account/membership/purchase_unconfirmed"));
            }
        }
        finally
        {
            // Runs on every early return after the flag was set; the button is re-enabled only
            // while the dialog is open and an access token is present.
            _membershipSyncInFlight = false;
            if (!_isClosed)
            {
                RestoreMembershipButton.IsEnabled =
                    !string.IsNullOrWhiteSpace(
                        _viewModel.AccessTokenProvider.AccessToken);
            }
        }
    }
    /// <summary>
    /// Each call takes a new generation number. For example, if calls get 5 and 6 and call 5
    /// finishes last, 5 no longer matches 6 and its result is dropped, so only the newest fetch
    /// renders.
    /// </summary>
    private async Task RefreshMembershipSummaryAsync(
        CancellationToken cancellationToken = default)
    {
        if (_isClosed) return;
        var generation = Interlocked.Increment(
            ref _membershipRenderGeneration);
        var result = await _viewModel.GetMembershipSummaryAsync(
            cancellationToken);
        // The view model's IsCurrent flag is a second staleness check alongside the generation
        // number.
        if (_isClosed || generation != _membershipRenderGeneration ||
            !result.IsCurrent)
        {
            return;
        }
        // Both values are stored before RenderProfile and PresentTrialCelebrationIfNeeded run.
        _membershipSummary = result.Summary;
        _canApplySummaryPlanDisplayName = result.CanApplyPlanDisplayName;
        RenderProfile();
        PresentTrialCelebrationIfNeeded();
        var pendingText =
            L10n.L("account/membership/sync_pending");
        // When the sync is no longer pending, the status line is hidden only if it still shows the
        // pending text, so other messages such as purchase results stay visible.
        if (result.EntitlementSyncPending)
            ShowMembershipStatus(pendingText);
        else if (MembershipStatusText.Text == pendingText)
            MembershipStatusText.Visibility = Visibility.Collapsed;
    }
    /// <summary>
    /// Summary fields reach the policy only while CurrentSummaryTrusted holds; otherwise null is
    /// passed and the status comes from the view model's signed entitlement and grace flag.
    /// </summary>
    private void RenderMembershipMetadata()
    {
        var status = WindowsMembershipPresentationPolicy.Resolve(
            CurrentSummaryTrusted ? _membershipSummary?.Status : null,
            CurrentSummaryTrusted ? _membershipSummary?.WillRenew : null,
            _viewModel.HasProMembership,
            _viewModel.ProMembershipStatus.GetValueOrDefault() ==
                EntitlementStatus.Grace);
        // The link-access rows go back to the local free defaults on every render.
        LinkAccessValueText.Text =
            L10n.L("account/link_access/local_free");
        LinkAccessNoteText.Text =
            L10n.L("account/link_access/local_free_note");
        LinkAccessTimingRow.Visibility = Visibility.Collapsed;
        LinkAccessTimingValueText.Text = "—";
        // With no summary, the source reads signed or free from HasProMembership, and the timing
        // row always shows valid-until from the view model, or an em dash when no date is known.
        if (_membershipSummary is null)
        {
            MembershipStatusValueText.Text =
                LocalizeMembershipStatus(status);
            MembershipSourceValueText.Text = _viewModel.HasProMembership
                ? L10n.L("account/membership/source_signed")
                : L10n.L("account/membership/status/free");
            MembershipTimingLabelText.Text =
                L10n.L("account/membership/valid_until");
            MembershipTimingValueText.Text = _viewModel.ProMembershipValidUntil
                ?.ToLocalTime()
                .ToString("yyyy-MM-dd HH:mm") ?? "—";
            return;
        }
        MembershipStatusValueText.Text =
            LocalizeMembershipStatus(status);
        // A source display name from the summary is used only when the summary is trusted and the
        // name is not blank; otherwise the signed-source label is used.
        MembershipSourceValueText.Text =
            CurrentSummaryTrusted && !string.IsNullOrWhiteSpace(
                _membershipSummary.Source?.DisplayName)
                ? _membershipSummary.Source!.DisplayName!
                : SignedSourceLabel();
        // The returned pair holds the date to show (Item1) and whether that date is a renewal
        // rather than an expiry (Item2).
        var timing = WindowsMembershipPresentationPolicy.ResolveTiming(
            CurrentSummaryTrusted,
            _membershipSummary.WillRenew,
            _membershipSummary.RenewsAt,
            _membershipSummary.ValidUntil,
            _viewModel.ProMembershipValidUntil);
        MembershipTimingLabelText.Text = timing.Item2
            ? L10n.L("account/membership/renews_at")
            : L10n.L("account/membership/valid_until");
        MembershipTimingValueText.Text = timing.Item1
            ?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? "—";
    }
    /// <summary>
    /// Parses with the current culture settings and formats in local time; a value that fails to
    /// parse gives an em dash and false.
    /// </summary>
    private static bool TryFormatDate(string value, out string formatted)
    {
        if (DateTimeOffset.TryParse(value, out var date))
        {
            formatted = date.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
            return true;
        }
        formatted = "—";
        return false;
    }
    /// <summary>
    /// Any status not listed below falls through to the free label.
    /// </summary>
    private static string LocalizeMembershipStatus(
        WindowsMembershipPresentationStatus status) =>
        status switch
        {
            WindowsMembershipPresentationStatus.Active =>
                L10n.L("account/membership/status/active"),
            WindowsMembershipPresentationStatus.Trial =>
                L10n.L("account/membership/status/trial"),
            WindowsMembershipPresentationStatus.Grace =>
                L10n.L("account/membership/status/grace"),
            WindowsMembershipPresentationStatus.PastDue =>
                L10n.L("account/membership/status/past_due"),
            WindowsMembershipPresentationStatus.Cancelled =>
                L10n.L("account/membership/status/cancelled"),
            WindowsMembershipPresentationStatus.Expired =>
                L10n.L("account/membership/status/expired"),
            WindowsMembershipPresentationStatus.Refunded =>
                L10n.L("account/membership/status/refunded"),
            WindowsMembershipPresentationStatus.Revoked =>
                L10n.L("account/membership/status/revoked"),
            _ => L10n.L("account/membership/status/free"),
        };

    /// <summary>
    /// Also wired to the restore button inside the avatar flyout. The default token means closing
    /// the dialog does not cancel the reset.
    /// </summary>
    private async void OnResetAvatarClick(
        object sender,
        RoutedEventArgs e)
    {
        await _viewModel.ResetAccountAvatarAsync(default);
    }

    /// <summary>
    /// Builds a new flyout on each click, with presets laid out seven per row. For example, 16
    /// presets fill rows 0 to 2, and index 15 lands at row 2, column 1.
    /// </summary>
    private async void OnAvatarLibraryClick(
        object sender,
        RoutedEventArgs e)
    {
        // The sending button is needed as the anchor that the flyout attaches to and shows at.
        if (sender is not Button anchor) return;
        try
        {
            // ToList materializes the presets so Count and indexing can be used in the loop.
            var presets = (await _viewModel
                .GetAccountAvatarPresetsAsync(default)).ToList();
            var grid = new Grid { RowSpacing = 10, ColumnSpacing = 10 };
            for (var column = 0; column < 7; column++)
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
            for (var index = 0; index < presets.Count; index++)
            {
                // Row definitions are added lazily, one each time the index crosses a multiple of
                // seven.
                var row = index / 7;
                if (grid.RowDefinitions.Count <= row)
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });
                var preset = presets[index];
                // When TryAvatarUri yields no URI, the image has no source but the button is still
                // added.
                var image = new Image
                {
                    Width = 52,
                    Height = 52,
                    Stretch = Stretch.UniformToFill,
                    Source = Entitlement.AccountProfile
                        .TryAvatarUri(preset.Url) is { } photoUri
                            ? new BitmapImage(photoUri)
                            : null
                };
                var choice = new Button
                {
                    Content = image,
                    Padding = new Thickness(3),
                    CornerRadius = new CornerRadius(30)
                };
                AutomationProperties.SetName(
                    choice,
                    L10n.L(
                        "account/avatar/accessibility",
                        preset.Id));
                Grid.SetRow(choice, row);
                Grid.SetColumn(choice, index % 7);
                grid.Children.Add(choice);
                // preset is declared inside the loop, so each handler selects its own preset; the
                // flyout is hidden before the selection is awaited.
                choice.Click += async (_, _) =>
                {
                    if (anchor.Flyout is Flyout openFlyout)
                        openFlyout.Hide();
                    await _viewModel
                    .SelectAccountAvatarPresetAsync(
                        preset.Id,
                        default);
                };
            }
            var upload = new Button
            {
                Content = L10n.L("account/avatar/upload")
            };
            // The upload and restore actions reuse the dialog's existing click handlers.
            upload.Click += OnChangeAvatarClick;
            var reset = new Button
            {
                Content = L10n.L("account/avatar/restore_provider")
            };
            reset.Click += OnResetAvatarClick;
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            actions.Children.Add(upload);
            actions.Children.Add(reset);
            var content = new StackPanel { Spacing = 10 };
            // The scroll viewer caps the preset grid at 500 by 430, and it scrolls vertically once
            // there are enough rows.
            content.Children.Add(new ScrollViewer
            {
                MaxHeight = 430,
                MaxWidth = 500,
                Content = grid,
                VerticalScrollBarVisibility =
                    ScrollBarVisibility.Auto
            });
            content.Children.Add(actions);
            var flyout = new Flyout { Content = content };
            // Assigning the flyout to the anchor replaces any earlier one, and it is what the
            // preset click handlers find and hide.
            anchor.Flyout = flyout;
            flyout.ShowAt(anchor);
        }
        catch (Exception ex)
        {
            Logger.Log(
                "Account",
                "Load avatar library failed: " + ex.GetType().Name);
            // On failure no flyout is shown; the error appears through the profile's error
            // message.
            _viewModel.AccountProfile.ErrorMessage =
                L10n.L("account/avatar/load_failed");
        }
    }

    /// <summary>
    /// The confirm panel is hidden before the await so it cannot be confirmed twice, and
    /// RenderProfile runs after both success and failure.
    /// </summary>
    private async void OnConfirmLogoutClick(object sender, RoutedEventArgs e)
    {
        LogoutConfirmPanel.Visibility = Visibility.Collapsed;
        Logger.Log("Account", "Logout confirmed");
        try
        {
            await _viewModel.LogoutAccountAsync(
                CancellationToken.None);
            // The region switch runs only after a successful logout.
            SwitchRegion(_viewModel.LoginMarketRegion);
        }
        catch (Exception ex)
        {
            Logger.Log(
                "Account",
                "Fail-closed logout persistence failed: " + ex.GetType().Name);
            // The persistence error is shown only when the account id was cleared anyway, meaning
            // the session ended locally but saving that state failed.
            if (_viewModel.CurrentAccountId is null)
            {
                _viewModel.AccountProfile.ErrorMessage = L10n.L(
                    "account/logout_persistence_failed");
            }
        }
        RenderProfile();
    }
}
