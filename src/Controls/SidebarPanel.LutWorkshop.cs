/*
 * Drives the sidebar's user-data sync controls and the built-in look picker of the LUT workshop.
 * The enabled and status properties read ViewModel.UserDataState. The import and review handlers
 * snapshot their input, show one choice dialog through ShowUserDataChoiceAsync, and pass the
 * Primary or Secondary answer to the ViewModel as a boolean. A built-in look click that the
 * membership check refuses goes to NudgeWorkshopPro. When the LUT dialog is open, its gate notice
 * appears in that dialog's hint and clears after six seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel
{

    /// <summary>
    /// Parsed again on every read from a comma-separated setting, so " a, ,b,a" yields {a, b}:
    /// entries are trimmed, blanks dropped, duplicates collapsed and compared ordinally, and a null
    /// setting counts as empty.
    /// </summary>
    private HashSet<string> DeviceFavoriteLutIds =>
        new(
            (AppSettings.Instance.Get<string>("LutFavoriteIds", "") ?? "")
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries),
            StringComparer.Ordinal);

    public bool UserDataRetryEnabled
    {
        get
        {
            var state = ViewModel?.UserDataState;
            // A null ViewModel or state fails the property pattern, so retry is then disabled.
            return state is { Busy: false, Conflicts.Count: 0 };
        }
    }

    public bool UserDataImportEnabled
    {
        get
        {
            var state = ViewModel?.UserDataState;
            // Import needs an idle, fully pulled state still awaiting a "pending" choice with no
            // conflicts, and at least one device favorite to offer.
            return state is
            {
                Busy: false,
                InitialPullComplete: true,
                ImportChoice: "pending",
                Conflicts.Count: 0
            } && DeviceFavoriteLutIds.Count > 0;
        }
    }

    public string UserDataStatus
    {
        get
        {
            var state = ViewModel?.UserDataState;
            // Arm order sets priority: conflicts outrank an error, and an error outranks syncing.
            // A null state matches no property pattern and falls through to "synced".
            var key = state switch
            {
                { Conflicts.Count: > 0 } => "user_data/conflict",
                { Error: not null } => "user_data/paused",
                { Busy: true } or { InitialPullComplete: false } => "user_data/syncing",
                _ => "user_data/synced"
            };
            return L10n.L(key);
        }
    }

    private async void OnUserDataImportClick(object sender, RoutedEventArgs e)
    {
        // Rechecked here because the state may have changed since the button was enabled; the
        // context is captured for the later ViewModel call.
        if (ViewModel is not { UserDataState.Context: { } context }
            || !UserDataImportEnabled)
        {
            return;
        }

        // Snapshotted before the dialog awaits, so the decision uses the favorites seen at click
        // time.
        var deviceFavorites = DeviceFavoriteLutIds.ToArray();
        var choice = await ShowUserDataChoiceAsync(context, true);
        // Close, or null when another dialog is already open, makes no decision; Primary
        // ("import_confirm") is passed as true.
        if (choice is ContentDialogResult.Primary or ContentDialogResult.Secondary)
        {
            await ViewModel.DecideUserDataFavoritesAsync(
                context,
                deviceFavorites,
                choice == ContentDialogResult.Primary);
        }
    }

    private async void OnUserDataReviewClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not { UserDataState.Context: { } context }
            || ViewModel.UserDataState.Conflicts.Count == 0)
        {
            return;
        }

        // Copied before awaiting so the resolution covers exactly the conflicts the user reviewed.
        var conflicts = ViewModel.UserDataState.Conflicts.ToArray();
        var choice = await ShowUserDataChoiceAsync(context, import: false);
        if (choice is ContentDialogResult.Primary or ContentDialogResult.Secondary)
        {
            // Primary is "use_device", passed as true; Secondary is "use_cloud".
            await ViewModel.ResolveUserDataConflictsAsync(
                context,
                conflicts,
                choice == ContentDialogResult.Primary);
        }
    }

    private async System.Threading.Tasks.Task<ContentDialogResult?> ShowUserDataChoiceAsync(
        UserDataReplicaContext context,
        bool import)
    {
        // Only one choice dialog at a time; the null result is ignored by both callers.
        if (_userDataDialog is not null) return null;
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = L10n.L(import ? "user_data/import" : "user_data/review"),
            Content = new TextBlock
            {
                Text = L10n.L(import ? "user_data/import_message" : "user_data/conflict_message"),
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = L10n.L(import ? "user_data/import_confirm" : "user_data/use_device"),
            SecondaryButtonText = L10n.L(import ? "user_data/keep_device" : "user_data/use_cloud"),
            CloseButtonText = L10n.L("adjustment/done")
        };
        _userDataDialog = dialog;
        _userDataDialogContext = context;
        try
        {
            return await DialogHelper.ShowAsync(dialog);
        }
        finally
        {
            // Clears the shared fields only while they still point at this dialog.
            if (ReferenceEquals(_userDataDialog, dialog))
            {
                _userDataDialog = null;
                _userDataDialogContext = null;
            }
        }
    }

    private async void OnBuiltinLutClick(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is string id && ViewModel is not null)
        {
            var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(
                candidate => candidate.Id == id);
            if (!ViewModel.CanUseBuiltinLook(id))
            {
                NudgeWorkshopPro(sender as FrameworkElement, id);
                return;
            }

            await ViewModel.SelectBuiltinLutAsync(id);
            // Checked after the await because the selection may not have been applied; local
            // selection and comparison update only on success, while cards refresh either way.
            if (ViewModel.SelectedBuiltinLutId == id)
            {
                _selectedLutId = id;
                UpdateLutDialogComparison(id);
            }
            RefreshWorkshopCards();
        }
    }

    private void NudgeWorkshopPro(
        FrameworkElement target,
        string lookId = null,
        bool custom = false)
    {
        if (ViewModel is null) return;
        // With the LUT dialog open, notices go to its hint through this callback; otherwise null
        // is passed to the ViewModel.
        var presentInsideDialog = _activeLutDialog is not null;
        Action<MembershipGateNotice> notify = presentInsideDialog
            ? ShowWorkshopGateNotice
            : null;
        // A look id takes precedence over the custom flag.
        if (lookId is not null)
        {
            ViewModel.RequireBuiltinLook(lookId, notify);
            return;
        }

        ViewModel.RequireMembershipFeature(
            custom
                ? WindowsMembershipFeature.CustomLut
                : WindowsMembershipFeature.BuiltinLut,
            custom ? "lut/custom_required" : "lut/pro_required",
            notify);
    }

    private void ShowWorkshopGateNotice(MembershipGateNotice notice)
    {
        // Without the dialog's hint controls, the message falls back to a toast.
        if (_lutDialogHint is null || _lutDialogProLink is null)
        {
            ViewModel?.ShowToast(notice.Message);
            return;
        }

        _workshopGateNotice = notice;
        _lutDialogHint.Text = notice.Message;
        _lutDialogProLink.Content = notice.ActionText ?? "";
        _lutDialogProLink.Visibility = notice.LearnTier.HasValue
            ? Visibility.Visible
            : Visibility.Collapsed;
        // Created lazily. Stopping first restarts the six-second countdown on each new notice, and
        // the -=/+= pair keeps exactly one Tick handler.
        _workshopGateTimer ??= new DispatcherTimer();
        _workshopGateTimer.Stop();
        _workshopGateTimer.Interval = TimeSpan.FromSeconds(6);
        _workshopGateTimer.Tick -= OnWorkshopGateTimerTick;
        _workshopGateTimer.Tick += OnWorkshopGateTimerTick;
        _workshopGateTimer.Start();
    }

    private void OnWorkshopGateTimerTick(object sender, object e)
    {
        ClearWorkshopGateNotice();
    }

    private void ClearWorkshopGateNotice()
    {
        _workshopGateTimer?.Stop();
        _workshopGateNotice = null;
        if (_lutDialogProLink is not null)
        {
            _lutDialogProLink.Visibility = Visibility.Collapsed;
        }
        // Restores the hint to the regular LUT status text.
        if (_lutDialogHint is not null) _lutDialogHint.Text = LutStatus;
    }
}
