/*
 * Handles the sidebar's legal-link buttons, a folder-opening helper and the reaction to view-model
 * property changes. The link buttons pass their URL to the system launcher and log any exception.
 * The property-change handler drops some names at once, moves the rest onto the UI thread, and
 * maps each name to display-property notifications, workshop-card rebuilds or a sidebar refresh.
 * It keeps the last seen favorites and LUT id between calls so repeated values cause no rework.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.ViewModels;
using SelvoNor.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.System;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private async void OnPrivacyButtonClick(object sender, RoutedEventArgs e)
    {
        // A null or malformed URL makes the Uri constructor throw; the catch logs it so the async
        // void handler never lets the exception escape.
        try { await Launcher.LaunchUriAsync(new Uri(PrivacyUrl)); }
        catch (Exception ex) { Logger.Error("SidebarPanel", ex, "Failed to open privacy URL"); }
    }

    private async void OnTermsButtonClick(object sender, RoutedEventArgs e)
    {
        try { await Launcher.LaunchUriAsync(new Uri(TermsUrl)); }
        catch (Exception ex) { Logger.Error("SidebarPanel", ex, "Failed to open terms URL"); }
    }

    /// <summary>
    /// Creating the directory first matters because GetFolderFromPathAsync needs an existing
    /// folder; CreateDirectory does nothing if it already exists. Exceptions reach the caller, and
    /// the result is the launcher's success flag.
    /// </summary>
    private static async Task<bool> EnsureFolderAsync(string path)
    {
        Directory.CreateDirectory(path);
        var folder = await StorageFolder.GetFolderFromPathAsync(path);
        return await Launcher.LaunchFolderAsync(folder);
    }

    private void OnViewModelPropertyChangedHandler(object? sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            // These names cause no sidebar work at all, not even the refresh at the end.
            case "RecordingFileSize":
            case nameof(MainViewModel.StreamResolutionDiagnosticText):
            case nameof(MainViewModel.HlExtendCountdown):
                return;
        }
        // The captured instance lets a queued callback notice that ViewModel was replaced before
        // it ran.
        var observedViewModel = ViewModel;
        if (DispatcherQueue.HasThreadAccess) NotifyObservedViewModelPropertyChanged();
        else DispatcherQueue.TryEnqueue(NotifyObservedViewModelPropertyChanged);
        void NotifyObservedViewModelPropertyChanged()
        {
            // Drops the notification if the control has unloaded or the view model changed after
            // capture.
            if (!IsLoaded || !ReferenceEquals(ViewModel, observedViewModel)) return;
            switch (args.PropertyName)
            {
                // These cases return before the full refresh; AudioLevel schedules only a plain
                // refresh.
                case "MeasuredFps": NotifyDisplayProperties(nameof(FpsText), nameof(FpsColor)); return;
                case "LatencyMs": NotifyDisplayProperties(nameof(LatencyText), nameof(LatencyColor), nameof(LatencyVisibility)); return;
                case "AudioLevel": ScheduleSidebarRefresh(); return;
                case "RecordingDuration": NotifyDisplayProperties(nameof(RecordingStatusText)); return;
                case nameof(MainViewModel.GameTimerDisplay): NotifyDisplayProperties(nameof(HasGameStats), nameof(HasSessionTime), nameof(CumulativeTimeText), nameof(SystemTimeText)); return;
                case "HighlightCount": NotifyDisplayProperties(nameof(HighlightStatusText)); return;
            }
            if (args.PropertyName is "UserDataState")
            {
                var context = ViewModel?.UserDataState.Context;
                // An open user-data dialog is closed once its context no longer matches the
                // current state.
                if (!ReferenceEquals(_userDataDialogContext, context)) _userDataDialog?.Hide();
                var favorites = FavoriteLutIds;
                // On the first notification the cache is null, so cards always rebuild; an equal
                // set skips the rebuild.
                if (_lastUserDataFavorites is null || !_lastUserDataFavorites.SetEquals(favorites))
                {
                    _lastUserDataFavorites = favorites;
                    RefreshWorkshopCards(resetItems: true);
                }
            }
            if (args.PropertyName == "SelectedBuiltinLutId")
            {
                var selectedLutId = ViewModel!.SelectedBuiltinLutId;
                // A null selection is still recorded below, so picking the same id again after
                // null counts as a change.
                if (selectedLutId != _lastAppliedLutId && selectedLutId != null)
                {
                    _selectedLutId = selectedLutId;
                    UpdateLutDialogComparison(selectedLutId);
                }
                _lastAppliedLutId = selectedLutId;
                RefreshWorkshopCards();
            }
            if (args.PropertyName is nameof(MainViewModel.LutStrength) or nameof(MainViewModel.CanEditLut) or nameof(MainViewModel.CanApplyLutDraft) or nameof(MainViewModel.CanCancelLutDraft) or nameof(MainViewModel.LutStatus) or nameof(MainViewModel.HasLutDraft)) _refreshWorkshopControls?.Invoke();
            if (args.PropertyName is nameof(MainViewModel.HasProMembership) or nameof(MainViewModel.IsProUnlocked) or nameof(MainViewModel.MembershipSources) or nameof(MainViewModel.CreationAllowance))
            {
                // Cached card groups are cleared so they are rebuilt for the new membership state.
                _lutCardGroups.Clear();
                RefreshWorkshopCards(resetItems: true);
            }
            // Every change that gets past the early returns ends in a full sidebar refresh.
            ScheduleSidebarRefresh(fullBindings: true);
        }
    }
}
