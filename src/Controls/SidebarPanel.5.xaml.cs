using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Text;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using SelvoNor.Lut;
using SelvoNor.Services;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel
{
    /// <summary>
    /// Arms are checked in order, so conflicts outrank a sync error and an error outranks syncing.
    /// A null ViewModel matches no property pattern and falls through to "synced".
    /// </summary>
    public string UserDataStatus => ViewModel?.UserDataState switch
    {
        { Conflicts.Count: > 0 } => L10n.L("user_data/conflict"),
        { Error: not null } => L10n.L("user_data/paused"),
        { Busy: true } or { InitialPullComplete: false } => L10n.L("user_data/syncing"),
        _ => L10n.L("user_data/synced")
    };

    private void OnUserDataRefreshClick(object sender, RoutedEventArgs e) => ViewModel?.RefreshUserData();

    private async void OnUserDataImportClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not { UserDataState.Context: { } context } || !UserDataImportEnabled) return;
        // Snapshot the ids before awaiting, so the decision covers the favorites the user saw when
        // the dialog opened.
        var ids = DeviceFavoriteLutIds.ToArray();
        var choice = await ShowUserDataChoiceAsync(context, true);
        // Primary passes true (import / use device) and Secondary passes false. The close button
        // leaves everything unchanged.
        if (choice is ContentDialogResult.Primary or ContentDialogResult.Secondary)
            await ViewModel.DecideUserDataFavoritesAsync(context, ids, choice == ContentDialogResult.Primary);
    }

    private async void OnUserDataReviewClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not { UserDataState.Context: { } context, UserDataState.Conflicts.Count: > 0 } vm) return;
        // Copied before the await for the same reason: the conflict list can change while the
        // dialog is open.
        var conflicts = vm.UserDataState.Conflicts.ToArray();
        var choice = await ShowUserDataChoiceAsync(context, false);
        if (choice is ContentDialogResult.Primary or ContentDialogResult.Secondary)
            await vm.ResolveUserDataConflictsAsync(context, conflicts, choice == ContentDialogResult.Primary);
    }

    private async Task<ContentDialogResult?> ShowUserDataChoiceAsync(
        UserDataReplicaContext context,
        bool import)
    {
        // Only one sync dialog at a time. The null result matches neither button, so callers do
        // nothing.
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
        try { return await DialogHelper.ShowAsync(dialog); }
        finally
        {
            // Only clear the fields if they still point at this dialog, so another dialog's state
            // is not wiped.
            if (ReferenceEquals(_userDataDialog, dialog))
            {
                _userDataDialog = null;
                _userDataDialogContext = null;
            }
        }
    }

    private void ToggleFavoriteLut(string id)
    {
        // Account-scoped favorites go only through the view model, fire-and-forget, and never
        // touch local settings. Without a context the toggle is dropped.
        if (ViewModel?.UserDataState.AccountScoped == true)
        {
            if (ViewModel.UserDataState.Context is { } context)
                _ = ViewModel.ToggleUserDataFavoriteAsync(context, id);
            return;
        }
        var favorites = FavoriteLutIds;
        // Add fails when the id is already present, so that case removes it instead.
        if (!favorites.Add(id)) favorites.Remove(id);
        // Sorting with the ordinal comparer keeps the stored string stable for the same set.
        AppSettings.Instance.Set("LutFavoriteIds",
            string.Join(',', favorites.OrderBy(value => value, StringComparer.Ordinal)));
        SafeUpdateBindings();
    }

    private void OnBrowseFavoriteLutsClick(object sender, RoutedEventArgs e)
    {
        _openFavoriteLuts = true;
        OnBrowseAllLutsClick(sender, e);
    }

    private async void OnBuiltinLutClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string id } || ViewModel is null) return;
        if (!ViewModel.CanUseBuiltinLook(id))
        {
            NudgeWorkshopPro(sender as FrameworkElement, id);
            return;
        }
        await ViewModel.SelectBuiltinLutAsync(id);
        // The selection may not take effect, so the dialog comparison follows only a confirmed
        // selection.
        if (ViewModel.SelectedBuiltinLutId == id)
        {
            _selectedLutId = id;
            UpdateLutDialogComparison(id);
        }
        RefreshWorkshopCards();
    }

    private void NudgeWorkshopPro(
        FrameworkElement? target,
        string? lookId = null,
        bool custom = false)
    {
        if (ViewModel is not { } vm) return;
        // Show the notice inside the LUT dialog only while it is open. Otherwise the view model
        // gets null.
        Action<MembershipGateNotice>? uiDialog = _activeLutDialog is null ? null : ShowWorkshopGateNotice;
        if (lookId is not null)
            vm.RequireBuiltinLook(lookId, uiDialog);
        else
            vm.RequireMembershipFeature(
                custom ? WindowsMembershipFeature.CustomLutImages
                       : WindowsMembershipFeature.LutWorkshop,
                custom ? "lut/custom_required" : "lut/pro_required",
                uiDialog);
    }

    private void ShowWorkshopGateNotice(MembershipGateNotice notice)
    {
        if (_lutDialogHint is null || _lutDialogProLink is null)
        {
            ViewModel?.ShowToast(notice.Message);
            return;
        }
        _workshopGateNotice = notice;
        _lutDialogHint.Text = notice.Message;
        _lutDialogProLink.Content = notice.ActionText ?? "";
        _lutDialogProLink.Visibility = notice.LearnTier is null ? Visibility.Collapsed : Visibility.Visible;
        _workshopGateTimer ??= new DispatcherTimer();
        // Restarting gives each new notice the full six seconds.
        _workshopGateTimer.Stop();
        _workshopGateTimer.Interval = TimeSpan.FromSeconds(6);
        // Detach before attaching, so repeated notices never stack handlers.
        _workshopGateTimer.Tick -= OnWorkshopGateTimerTick;
        _workshopGateTimer.Tick += OnWorkshopGateTimerTick;
        _workshopGateTimer.Start();
    }

    private void OnWorkshopGateTimerTick(object sender, object e)
        => ClearWorkshopGateNotice();

    private void ClearWorkshopGateNotice()
    {
        _workshopGateTimer?.Stop();
        _workshopGateNotice = null;
        if (_lutDialogProLink is not null)
            _lutDialogProLink.Visibility = Visibility.Collapsed;
        if (_lutDialogHint is not null)
            _lutDialogHint.Text = LutStatus;
    }

    private void RefreshWorkshopCards(bool resetItems = false)
    {
        foreach (var card in LutAllCards)
            card.SetSelected(card.Id == ViewModel?.SelectedBuiltinLutId, _accentBrush, _transparentBrush);
        // Card highlights always refresh. The grid source is swapped only when resetItems is set.
        if (_lutDialogGrid is null || !resetItems) return;
        // Any unknown category shows all cards.
        _lutDialogGrid.ItemsSource = _lutDialogCategory switch
        {
            "game" => LutGameCards,
            "creative" => LutCreativeCards,
            "live_commerce" => LutLiveCards,
            "ecommerce" => LutEcommerceCards,
            "favorites" => LutFavoriteCards,
            _ => (IReadOnlyList<LutCardItem>)LutAllCards
        };
    }
}
