using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI;
using Microsoft.UI.Input;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {
        private const string HudDensitySettingKey = "PreferredHudDensity";
        private const int AppearanceModeLight = 1;
        internal const int AppearanceModeDark = 2;

        public async Task ShowAndroidPhoneSourceAsync()
        {
            var viewModel = ViewModel;
            if (viewModel is null || XamlRoot is not { } ownerRoot) return;
            // Only one presentation runs at a time; a second click while the flag is 1 is logged
            // and dropped instead of stacking dialogs.
            if (Interlocked.Exchange(ref _androidPhoneSourceDialogInFlight, 1) != 0)
            {
                Logger.Log("PririliaLink", "Ignored duplicate Link entry while the current presentation is active");
                return;
            }
            try
            {
                while (ViewModel == viewModel && XamlRoot == ownerRoot)
                {
                    // The hub is rebuilt from a fresh snapshot on every pass, so rows reflect
                    // state changed by the previous action or by a refresh request.
                    var hubSnapshot = await BuildPririliaLinkHubSnapshotAsync(viewModel);
                    // Every await can outlive this control's binding; when the view model or XAML
                    // root has changed the flow stops rather than opening dialogs against a stale
                    // owner.
                    if (ViewModel != viewModel || XamlRoot != ownerRoot) return;
                    var hub = new PririliaLinkHubDialog(
                        ownerRoot,
                        hubSnapshot,
                        !viewModel.IsDirectorMode,
                        viewModel.IsDirectorMode);
                    var phoneService = viewModel.CaptureService.PhoneSourceService;
                    // Only the first row with an ADB target is watched for live status changes;
                    // other rows are not tracked while the hub is open.
                    var watchedAdb = hubSnapshot.Rows.FirstOrDefault(row => row.AdbTarget is not null);
                    bool hubOpen = false, refreshHub = false;
                    // Events that arrive before the dialog has opened are ignored, so Hide is
                    // never called on a dialog that is not yet shown.
                    TypedEventHandler<ContentDialog, ContentDialogOpenedEventArgs> hubOpened = (_, _) => hubOpen = true;
                    EventHandler<AndroidPhoneSourceStatus> statusChanged = (_, status) =>
                    {
                        // A lost display hides the hub without setting refreshHub, so the loop
                        // ends instead of reopening.
                        if (!hubOpen || watchedAdb is null) return;
                        if (status.Target?.Equals(watchedAdb.AdbTarget) == true &&
                            CapturePhoneAIControl.HubDisplayIsLost(watchedAdb.Status, watchedAdb.IsSingleSession))
                        {
                            hub.Hide();
                        }
                        else if (status.Target?.Equals(watchedAdb.AdbTarget) == true &&
                                 status.State == AndroidPhoneSourceState.Failed)
                        {
                            // A failure of the watched target closes the hub and marks it for a
                            // rebuild so the row shows the new state.
                            hub.Hide(); refreshHub = true;
                        }
                    };
                    hub.Opened += hubOpened;
                    phoneService.StatusChanged += statusChanged;
                    EventHandler usbEvidenceChanged = (_, _) =>
                    {
                        if (!hubOpen || watchedAdb is null) return;
                        hub.Hide();
                        refreshHub = true;
                    };
                    phoneService.UsbFrameEvidenceChanged += usbEvidenceChanged;
                    // The handlers are detached in finally so a failed show leaves no subscription
                    // pointing at this hub instance.
                    try { await DialogHelper.ShowAsync(hub, this); }
                    finally
                    {
                        // Cleared first so a late event during teardown cannot hide or flag the
                        // closed hub.
                        hubOpen = false;
                        phoneService.StatusChanged -= statusChanged;
                        phoneService.UsbFrameEvidenceChanged -= usbEvidenceChanged;
                        hub.Opened -= hubOpened;
                    }
                    if (ViewModel != viewModel || XamlRoot != ownerRoot) return;
                    // A hub closed by a status or USB event, with no user action chosen, loops to
                    // reopen with a fresh snapshot; a user action takes priority over the refresh.
                    if (refreshHub && hub.RequestedAction == PririliaLinkHubAction.None) continue;

                    if (hub.RequestedAction == PririliaLinkHubAction.OpenUsbSetup)
                    {
                        // USB setup is not offered in director mode, so the request is dropped
                        // there.
                        if (viewModel.IsDirectorMode) return;
                        await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot, selectAdbRole: true);
                        return;
                    }
                    if (hub.RequestedAction == PririliaLinkHubAction.OpenDesktopShareSetup)
                    {
                        await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot, selectShareRole: true);
                        return;
                    }
                    if (hub.RequestedAction == PririliaLinkHubAction.OpenCaptureCardSetup)
                    {
                        await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot, selectCaptureCardRole: true);
                        return;
                    }
                    if (hub.RequestedAction == PririliaLinkHubAction.RefreshEntitlements)
                    {
                        await viewModel.RefreshMembershipAccessAsync();
                        if (ViewModel != viewModel || XamlRoot != ownerRoot) return;
                        // After entitlements refresh the hub is reopened so gated rows reflect the
                        // new access.
                        continue;
                    }
                    var requestedRow = hub.RequestedRow;
                    // The ADB target may have changed while the hub was open; acting on it would
                    // hit a different device, so the user is told the source changed.
                    if (requestedRow is not null &&
                        requestedRow.AdbTarget is { } requestedAdb &&
                        !viewModel.CaptureService.PhoneSourceService.IsCurrentAdbHubTarget(requestedAdb))
                    {
                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                        return;
                    }
                    if (requestedRow is not null)
                    {
                        switch (hub.RequestedAction)
                        {
                            case PririliaLinkHubAction.ShowSingleSource:
                                if (requestedRow.DirectorTarget is { } singleDirectorTarget)
                                {
                                    if (!await StudioWindow.ShowLinkDirectorySourceInSingleViewAsync(
                                            viewModel,
                                            singleDirectorTarget))
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                }
                                else if (viewModel.IsDirectorMode)
                                {
                                    viewModel.OpenLiveStudio();
                                }
                                else await StudioWindow.DetachSingleLinkProgramAsync(viewModel);
                                return;
                            case PririliaLinkHubAction.LocateDirectorSource:
                                if (hub.RequestedDirectorTarget is { } locateTarget)
                                {
                                    StudioWindow.OpenLinkDirectorySource(viewModel, locateTarget);
                                    return;
                                }
                                // Without a director target these cases fall through to the
                                // generic actions after the switch.
                                break;
                            case PririliaLinkHubAction.AddToDirector:
                                if (hub.RequestedDirectorTarget is { } addTarget)
                                {
                                    if (!StudioWindow.AddLinkDirectorySourceToDirector(viewModel, addTarget))
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                    return;
                                }
                                break;
                            case PririliaLinkHubAction.OpenStatusConfiguration:
                                // requestedRow is already non-null here; the null checks below are
                                // redundant but harmless.
                                if (requestedRow?.AdbTarget is { } configuredAdbTarget)
                                {
                                    await ShowMainPhoneSourceConnectionAsync(
                                        viewModel,
                                        ownerRoot,
                                        trustedReconnectEndpoint: null,
                                        adbTarget: configuredAdbTarget,
                                        selectAdbRole: true);
                                    return;
                                }
                                // Without an ADB target the row must still be the current single
                                // session, matched by generation, before setup opens.
                                if (requestedRow is null ||
                                    !IsCurrentSingleLinkHubSession(viewModel, requestedRow))
                                {
                                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                    return;
                                }
                                await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot);
                                return;
                            case PririliaLinkHubAction.OpenAdbSettings:
                                if (requestedRow.DirectorTarget is { } adbDirectorTarget)
                                {
                                    if (!await StudioWindow.ShowLinkDirectoryControlAsync(
                                            viewModel,
                                            adbDirectorTarget,
                                            PhoneControlOwner.Manual))
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                }
                                else if (requestedRow?.AdbTarget is null &&
                                         (requestedRow is null ||
                                          !IsCurrentSingleLinkHubSession(viewModel, requestedRow)))
                                {
                                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                }
                                else
                                    await ShowMainPhoneSourceConnectionAsync(
                                        viewModel,
                                        ownerRoot,
                                        adbTarget: requestedRow!.AdbTarget,
                                        selectAdbRole: true);
                                return;
                            case PririliaLinkHubAction.ConfigureControl:
                            case PririliaLinkHubAction.ConfigureManualControl:
                                if (requestedRow.DirectorTarget is { } directorTarget)
                                {
                                    var owner = hub.RequestedAction == PririliaLinkHubAction.ConfigureManualControl
                                        ? PhoneControlOwner.Manual
                                        : PhoneControlOwner.PhoneAI;
                                    if (!await StudioWindow.ShowLinkDirectoryControlAsync(
                                            viewModel,
                                            directorTarget,
                                            owner))
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                    return;
                                }
                                var currentPhoneService = viewModel.CaptureService.PhoneSourceService;
                                // Control is offered only for a streaming single session that
                                // still matches the row: by ADB target, or by the retained link
                                // session's generation and control eligibility.
                                bool singleSessionIsCurrent = requestedRow?.IsSingleSession == true &&
                                    currentPhoneService.IsRunning &&
                                    currentPhoneService.CurrentStatus.State == AndroidPhoneSourceState.Streaming &&
                                    (requestedRow.AdbTarget is { } singleAdbTarget
                                        ? currentPhoneService.IsCurrentAdbHubTarget(singleAdbTarget)
                                        : currentPhoneService.CurrentStatus.Transport == AndroidPhoneSourceTransport.PririliaLink &&
                                          currentPhoneService.RetainedPririliaLinkSession is { } retainedPririliaLinkSession &&
                                          retainedPririliaLinkSession.Generation == requestedRow.SingleSessionGeneration &&
                                          retainedPririliaLinkSession.ControlEligible);
                                if (!singleSessionIsCurrent)
                                {
                                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                    return;
                                }
                                var controlDialog = new PhoneAIControlDialog(ownerRoot, viewModel.CaptureService,
                                    () => viewModel.RefreshMembershipAccessAsync(),
                                    viewModel.PhoneAIAccessMessage,
                                    hub.RequestedAction == PririliaLinkHubAction.ConfigureManualControl
                                        ? PhoneControlOwner.Manual
                                        : PhoneControlOwner.PhoneAI,
                                    requestedRow!.AdbTarget);
                                await DialogHelper.ShowAsync(controlDialog, this);
                                if (controlDialog.ConnectionSetupRequested)
                                {
                                    // The session is rechecked after the control dialog, since it
                                    // may have changed while that dialog was open.
                                    if (requestedRow.AdbTarget is not null ||
                                        IsCurrentSingleLinkHubSession(viewModel, requestedRow))
                                    {
                                        await ShowMainPhoneSourceConnectionAsync(
                                            viewModel,
                                            ownerRoot,
                                            adbTarget: requestedRow.AdbTarget,
                                            selectAdbRole: true);
                                    }
                                    else
                                        viewModel.ShowToast(
                                            L10n.L("windows/link_hub/source_changed"));
                                }
                                return;
                            case PririliaLinkHubAction.Disconnect:
                                await DisconnectLinkHubRowAsync(viewModel, requestedRow!);
                                return;
                            case PririliaLinkHubAction.ReconnectWithoutScan:
                                await ReconnectLinkHubRowAsync(viewModel, ownerRoot, requestedRow!);
                                return;
                            case PririliaLinkHubAction.Remove:
                                await RemoveLinkHubRowAsync(viewModel, ownerRoot, requestedRow!);
                                return;
                            case PririliaLinkHubAction.ReconnectWithScan:
                                if (requestedRow?.IsSingleSession == true)
                                {
                                    if (!IsCurrentSingleLinkHubSession(viewModel, requestedRow))
                                    {
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                        return;
                                    }
                                    // The single program is detached before scanning; a refused
                                    // detach ends the flow, and the session is checked again
                                    // because detaching awaits.
                                    if (!await StudioWindow.DetachSingleLinkProgramAsync(viewModel)) return;
                                    if (!IsCurrentSingleLinkHubSession(viewModel, requestedRow))
                                    {
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                        return;
                                    }
                                    await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot);
                                    return;
                                }
                                if (requestedRow.DirectorTarget is { } scanDirectorTarget)
                                {
                                    if (!await StudioWindow.ReconnectLinkDirectorySourceWithScanAsync(
                                            viewModel,
                                            scanDirectorTarget))
                                        viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                    return;
                                }
                                // A row without a single session or director target falls through
                                // to the generic reconnect-with-scan handling below.
                                break;
                        }
                    }
                    if (hub.RequestedAction == PririliaLinkHubAction.OpenDirector)
                    {
                        viewModel.ShowDirectorControls();
                    }
                    else if (hub.RequestedAction == PririliaLinkHubAction.OpenConnectionSetup ||
                        hub.RequestedAction == PririliaLinkHubAction.ReconnectWithScan)
                    {
                        // When a phone source or workspace is already active, the link is opened
                        // through the studio window first; connection setup follows only if that
                        // succeeded, this control is still bound and director mode is off.
                        if (viewModel.IsDirectorMode ||
                            viewModel.CaptureService.PhoneSourceService.IsRunning ||
                            StudioWindow.HasWorkspace(viewModel))
                        {
                            if (await StudioWindow.OpenLinkFromMainAsync(viewModel) &&
                                ViewModel == viewModel && XamlRoot == ownerRoot &&
                                !viewModel.IsDirectorMode)
                            {
                                await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot,
                                    selectAdbRole: true);
                            }
                        }
                        else await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("PririliaLink", ex, "Link entry presentation failed");
                // Showing the toast can itself throw while the UI is torn down, so it is guarded
                // separately to keep the flag reset in finally.
                try { viewModel.ShowToast(L10n.L("toast/failed", ex.Message)); }
                catch (Exception uiEx) { Logger.Error("PririliaLink", uiEx, "Link entry error presentation failed"); }
            }
            finally { Volatile.Write(ref _androidPhoneSourceDialogInFlight, 0); }
        }

        /// <summary>
        /// SingleOrDefault throws when two stored endpoints share a directory identity; that error
        /// reaches the caller's catch.
        /// </summary>
        private static AndroidPhonePairingEndpoint? FindLinkHubEndpoint(
            AndroidPhonePairingCredentials? credentials, string stableDeviceId) =>
            credentials?.RecentEndpoints.SingleOrDefault(endpoint =>
                string.Equals(AndroidPhonePairingCredentialStore.DirectoryIdentity(endpoint),
                    stableDeviceId, StringComparison.Ordinal));

        /// <summary>
        /// Matches only a non-ADB single session whose generation is positive and equals the
        /// retained session's; generation 0 never matches.
        /// </summary>
        private static bool IsCurrentSingleLinkHubSession(
            MainViewModel viewModel, PririliaLinkHubRow row) =>
            row.AdbTarget is null && row.IsSingleSession &&
            PririliaLinkPrimaryHubPolicy.MayUseRetainedPrimary(
                viewModel.CaptureService.PhoneSourceService.IsRunning,
                viewModel.CaptureService.PhoneSourceService.CurrentStatus.Transport.ToString()) &&
            row.SingleSessionGeneration > 0 &&
            viewModel.CaptureService.PhoneSourceService.RetainedPririliaLinkSession?.Generation ==
                row.SingleSessionGeneration;

        private async Task ShowMainPhoneSourceConnectionAsync(
            MainViewModel viewModel, XamlRoot ownerRoot,
            AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null,
            PririliaLinkAdbHubTarget? adbTarget = null, bool selectAdbRole = false,
            bool selectShareRole = false,
            bool selectCaptureCardRole = false, bool selectReceiveRole = true)
        {
            // The loop lets the control dialog hand back to connection setup repeatedly while this
            // control stays bound.
            while (ViewModel == viewModel && XamlRoot == ownerRoot)
            {
                if (adbTarget is not null &&
                    !viewModel.CaptureService.PhoneSourceService.IsCurrentAdbHubTarget(adbTarget))
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                    return;
                }
                using var dialog = new AndroidPhoneSourceDialog(
                    ownerRoot,
                    viewModel.CaptureService,
                    () => viewModel.IsMainSourceReplacementBusy,
                    trustedReconnectEndpoint: trustedReconnectEndpoint);
                // Role precedence: ADB, then share, then capture card, then receive; receive is
                // the default.
                if (adbTarget is not null || selectAdbRole) dialog.SelectAdbRole();
                else if (selectShareRole) dialog.SelectShareRole();
                else if (selectCaptureCardRole) dialog.SelectCaptureCardRole();
                else if (selectReceiveRole) dialog.SelectReceiveRole();
                await DialogHelper.ShowAsync(dialog, this);
                if (!dialog.AIControlRequested || ViewModel != viewModel || XamlRoot != ownerRoot) break;
                var control = new PhoneAIControlDialog(ownerRoot,
                    viewModel.CaptureService, () => viewModel.RefreshMembershipAccessAsync(),
                    viewModel.PhoneAIAccessMessage, PhoneControlOwner.None, null);
                await DialogHelper.ShowAsync(control, this);
                if (!control.ConnectionSetupRequested) break;
                // The trusted endpoint is used only on the first pass; later passes open plain ADB
                // setup.
                trustedReconnectEndpoint = null; selectAdbRole = true;
            }
        }

        private async Task ReconnectLinkHubRowAsync(MainViewModel viewModel, XamlRoot ownerRoot, PririliaLinkHubRow row)
        {
            // The session is checked before and after the credential load, since that load awaits
            // and the session may change meanwhile.
            if (row.IsSingleSession && !IsCurrentSingleLinkHubSession(viewModel, row))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            // Credentials are loaded off the UI thread.
            var credentials = await Task.Run(() => new AndroidPhonePairingCredentialStore(DistributionChannel.LocalDataRoot).Load());
            var endpoint = FindLinkHubEndpoint(credentials, row.Entry.StableDeviceId);
            if (endpoint is null)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/reconnect_failed"));
                return;
            }
            if (row.IsSingleSession)
            {
                if (!IsCurrentSingleLinkHubSession(viewModel, row))
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                    return;
                }
                if (!await StudioWindow.DetachSingleLinkProgramAsync(viewModel)) return;
                if (!IsCurrentSingleLinkHubSession(viewModel, row))
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                    return;
                }
                await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot, endpoint);
            }
            else if (row.DirectorTarget is { } directorTarget)
            {
                if (!await StudioWindow.ReconnectLinkDirectorySourceAsync(
                        viewModel,
                        directorTarget,
                        endpoint))
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
            }
            else if (viewModel.IsDirectorMode ||
                viewModel.CaptureService.PhoneSourceService.IsRunning ||
                StudioWindow.HasWorkspace(viewModel))
            {
                if (await StudioWindow.OpenLinkFromMainAsync(viewModel, endpoint) &&
                    ViewModel == viewModel && XamlRoot == ownerRoot &&
                    !viewModel.IsDirectorMode)
                {
                    await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot,
                        selectAdbRole: true);
                }
            }
            else await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot, endpoint);
        }

        private async Task DisconnectLinkHubRowAsync(MainViewModel viewModel, PririliaLinkHubRow row)
        {
            if (row.DirectorTarget is { } directorTarget)
            {
                var removedNames = await StudioWindow.DisconnectLinkDirectorySourceAsync(
                    viewModel,
                    directorTarget);
                if (removedNames is null)
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                else
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/disconnected"));
                }
                return;
            }
            var phoneService = viewModel.CaptureService.PhoneSourceService;
            if (row.AdbTarget is { } adbTarget)
            {
                // The toast reports stopped only when the service confirms the expected ADB target
                // was stopped.
                var stopped = await phoneService.StopExpectedAdbAsync(adbTarget);
                viewModel.ShowToast(L10n.L(stopped
                    ? "windows/link_hub/disconnected"
                    : "windows/link_hub/source_changed"));
                return;
            }
            if (!IsCurrentSingleLinkHubSession(viewModel, row) || !phoneService.IsRunning)
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
            else
            {
                await phoneService.StopAsync();
                viewModel.ShowToast(L10n.L("windows/link_hub/disconnected"));
            }
        }

        private async Task RemoveLinkHubRowAsync(MainViewModel viewModel, XamlRoot ownerRoot, PririliaLinkHubRow row)
        {
            if (row.AdbTarget is { } adbTarget)
            {
                // A false result means confirmation timed out; success still shows "source
                // changed" because the row no longer matches.
                if (!await StudioWindow.DeactivateConfirmedAdbDirectoryEntryAsync(
                        viewModel,
                        adbTarget))
                    viewModel.ShowToast(L10n.L("windows/link_hub/delete_timeout"));
                else viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            if (row.DirectorTarget is { } directorTarget)
            {
                var removed = await StudioWindow.RemoveLinkDirectorySourceAsync(
                    viewModel,
                    directorTarget);
                if (removed is null)
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                else
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/forgotten"));
                }
                return;
            }
            var phoneService = viewModel.CaptureService.PhoneSourceService;
            // This branch is reached only when AdbTarget is null, so only the single-session check
            // can fail.
            if ((row.AdbTarget is not null &&
                 !phoneService.IsCurrentAdbHubTarget(
                     row.AdbTarget)) ||
                !IsCurrentSingleLinkHubSession(viewModel, row))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            var retainedPririliaLinkSession = phoneService.RetainedPririliaLinkSession;
            string? directorySessionId = retainedPririliaLinkSession?.AttachmentSessionId;
            if (string.IsNullOrWhiteSpace(directorySessionId))
            {
                viewModel.ShowToast(L10n.L(
                    "windows/link_hub/delete_identity_unavailable"));
                return;
            }
            // Order matters: the phone's trusted entry is deleted first, then the retained session
            // is stopped, then the local signal source is removed; any failure stops later steps.
            if (await phoneService.DeleteTrustedDirectoryEntryAsync(
                    retainedPririliaLinkSession!) is not AndroidPhoneCommandResult.Succeeded)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/delete_request_failed"));
                return;
            }
            if (await phoneService.StopRetainedPririliaLinkSessionAcceptedAsync(
                    retainedPririliaLinkSession!) !=
                AndroidPhoneRetainedStopResult.Accepted)
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/delete_stop_failed"));
                return;
            }
            // The signal source id is checked only after the remote delete and stop; a missing id
            // then leaves the local record in place.
            if (string.IsNullOrWhiteSpace(row.Entry.SignalSourceId))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/delete_identity_unavailable"));
                return;
            }
            try
            {
                await Task.Run(() => new PririliaLinkDirectorySignalSourceStore()
                    .Remove(row.Entry.SignalSourceId));
                viewModel.ShowToast(L10n.L("windows/link_hub/forgotten"));
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged, not its message.
                Logger.Warning(
                    "PririliaLink",
                    ex.GetType().Name,
                    "OPCTRL-119 confirmed single source enforcement failed; Windows removal remains secure");
                viewModel.ShowToast(L10n.L(
                    "windows/link_hub/delete_enforcement_failed"));
            }
        }

        private async void OnAndroidPhoneSourceClick(object sender, RoutedEventArgs e) => await ShowAndroidPhoneSourceAsync();

        private void OnAppearanceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingBindings) return;
            // An index of -1 means no selection, which would otherwise map to "system".
            if (sender is not ComboBox combo || combo.SelectedIndex < 0) return;
            // Index 1 is light, 2 is dark; any other index, including 0, selects system.
            var mode = combo.SelectedIndex switch
            {
                AppearanceModeLight => "light", AppearanceModeDark => "dark", _ => "system",
            };
            // The returned task is not awaited, so failures are not observed here.
            ViewModel?.ChooseUserDataAppearanceAsync(UserDataAppearancePreference.Intent(_languageState, mode));
        }

        public string HudDensityLabel => L10n.L("settings/hud_density");
        public string HudDensityCompactLabel => L10n.L("settings/hud_density_compact");
        public string HudDensityComfortableLabel => L10n.L("settings/hud_density_comfortable");
        /// <summary>
        /// Index 0 is compact; any other stored value, including the default "comfortable", shows
        /// index 1.
        /// </summary>
        public int SelectedHudDensityIndex => UserDataHudDensityPreference.Displayed(
            _languageState, AppSettings.Instance.Get(HudDensitySettingKey, "comfortable")) == "compact" ? 0 : 1;
    }
}
