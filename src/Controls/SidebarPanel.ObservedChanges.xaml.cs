/*
 * Turns view-model and system-monitor property changes into sidebar display notifications and
 * workshop updates. ObservedVmPropertyChanged drops a few frequently changing properties and moves
 * the rest onto the UI thread. HandleObservedVmProperty ignores events once the panel is unloaded
 * or the view model is no longer _prevVm. Display-only metrics notify their bound properties and
 * return early. Workshop, favorite and membership changes refresh cards or controls and then fall
 * through to a full sidebar refresh.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO.Pipes;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Media.Playback;
using Windows.Media.Core;
using Windows.UI;
using Windows.UI.Text;
using SelvoNor;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Lut;
using SelvoNor.Views;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private void ObservedVmPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // These three properties are never handled here, so they are dropped before any dispatch.
        if (args.PropertyName
            is nameof(MainViewModel.RecordingFileSize)
            or nameof(MainViewModel.StreamResolutionDiagnosticText)
            or nameof(MainViewModel.HlExtendCountdown))
            return;

        // Events already on the UI thread are handled inline; others are queued. If TryEnqueue
        // fails, the event is dropped.
        if (DispatcherQueue.HasThreadAccess)
            HandleObservedVmProperty(sender, args);
        else
            DispatcherQueue.TryEnqueue(() => HandleObservedVmProperty(sender, args));
    }

    private void HandleObservedVmProperty(object? sender, PropertyChangedEventArgs args)
    {
        // Events from an earlier view model, or arriving after unload, are ignored.
        if (!IsLoaded || !ReferenceEquals(ViewModel, _prevVm)) return;
        switch (args.PropertyName)
        {
            // These metric cases return without the full refresh at the end. AudioLevel schedules
            // a refresh with false instead.
            case nameof(MainViewModel.MeasuredFps):
                NotifyDisplayProperties(nameof(FpsText), nameof(FpsColor));
                return;
            case nameof(MainViewModel.LatencyMs):
                NotifyDisplayProperties(nameof(LatencyText), nameof(LatencyColor), nameof(LatencyVisibility));
                return;
            case nameof(MainViewModel.AudioLevel):
                ScheduleSidebarRefresh(false);
                return;
            case nameof(MainViewModel.RecordingDuration):
                NotifyDisplayProperties(nameof(RecordingStatusText));
                return;
            case nameof(MainViewModel.GameTimerDisplay):
                NotifyDisplayProperties(nameof(HasGameStats),
                                        nameof(HasSessionTime),
                                        nameof(CumulativeTimeText),
                                        nameof(SystemTimeText));
                return;
            case nameof(MainViewModel.HighlightCount):
                NotifyDisplayProperties(nameof(HighlightStatusText));
                return;
            case nameof(MainViewModel.UserDataState):
                // Hides the user-data dialog when the view model's context object is no longer the
                // one the dialog holds.
                var dialogContext = _userDataDialogContext;
                if (!ReferenceEquals(dialogContext, ViewModel?.UserDataState.Context))
                    _userDataDialog?.Hide();
                var favorites2 = FavoriteLutIds;
                // Rebuilds the cards only when the favorite set differs from the last one seen,
                // and always on the first event.
                if (_lastUserDataFavorites is null || !_lastUserDataFavorites.SetEquals(favorites2))
                {
                    _lastUserDataFavorites = favorites2;
                    RefreshWorkshopCards(resetItems: true);
                }
                break;
            case nameof(MainViewModel.SelectedBuiltinLutId):
                var appliedLutId = ViewModel.SelectedBuiltinLutId;
                // A newly applied LUT also becomes the dialog's selection. A null id leaves the
                // selection alone but is still recorded, so a later re-apply of the same id counts
                // as new.
                if (appliedLutId != _lastAppliedLutId && appliedLutId is not null)
                {
                    _selectedLutId = appliedLutId;
                    UpdateLutDialogComparison(appliedLutId);
                }
                _lastAppliedLutId = appliedLutId;
                RefreshWorkshopCards(resetItems: false);
                break;
            case nameof(MainViewModel.LutStrength):
            case nameof(MainViewModel.CanEditLut):
            case nameof(MainViewModel.CanApplyLutDraft):
            case nameof(MainViewModel.CanCancelLutDraft):
            case nameof(MainViewModel.LutStatus):
            case nameof(MainViewModel.HasLutDraft):
                // These control-state changes go through the workshop's refresh callback. Nothing
                // happens when no callback is set.
                _refreshWorkshopControls?.Invoke();
                break;
            case nameof(MainViewModel.HasProMembership):
            case nameof(MainViewModel.IsProUnlocked):
            case nameof(MainViewModel.MembershipSources):
            case nameof(MainViewModel.CreationAllowance):
                // Membership changes clear the cached card groups before the cards are fully
                // rebuilt.
                _lutCardGroups.Clear();
                RefreshWorkshopCards(resetItems: true);
                break;
        }
        // Reached by the workshop and membership cases and by any property without a case.
        ScheduleSidebarRefresh(true);
    }

    private void OnSystemMonitorChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Ignores events from a monitor that is no longer observed, or that arrive after unload.
        if (!IsLoaded || !ReferenceEquals(sender, _observedSystemMonitor))
            return;
        NotifyDisplayProperties(
            nameof(HealthGradeText),
            nameof(SysHealthDisplay),
            nameof(SysChipName),
            nameof(SysCpuDisplay),
            nameof(SysMemoryDisplay),
            nameof(SysThermalDisplay),
            nameof(SysHealthAdvice),
            nameof(SysIsWarning),
            nameof(HealthGradeColor),
            nameof(SystemTimeText));
    }
}
