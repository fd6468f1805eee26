/*
 * Presents the Link hub from the sidebar and carries out whatever the user picks in it.
 * `ShowAndroidPhoneSourceAsync` builds a hub snapshot, shows the hub dialog, and listens to the
 * phone source service while the dialog is open. It then hands the chosen action to the studio
 * window helpers, the main phone-source connection dialog, or the reconnect helper. A single
 * interlocked flag lets only one presentation run at a time. After its main awaits, the code
 * checks that `ViewModel` and `XamlRoot` still equal the values captured at entry, and stops if
 * the control has been rebound. The file also maps the appearance combo box and the HUD density
 * preference to and from their indices.
 */
using System.ComponentModel;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.Studio;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged, IComponentConnector
{
    /// <summary>
    /// Loops between showing the hub and acting on its result. Two cases reopen the hub with a
    /// fresh snapshot: a status change invalidated it while no action was chosen, or the user asked
    /// to refresh entitlements. Every other path dispatches once and returns. Any exception is
    /// logged and shown as a toast. The in-flight flag is cleared in the outer finally, so a
    /// failure never leaves later Link entries blocked.
    /// </summary>
    public async Task ShowAndroidPhoneSourceAsync()
    {
        // Captured once, so later reference comparisons can tell that the control was rebound to
        // another view model or window while an await was pending.
        var viewModel = ViewModel;
        var ownerRoot = XamlRoot;
        if (viewModel is null || ownerRoot is null) return;

        // A second Link intent can arrive while the source presentation is open.
        // Reject the command itself; the user's existing dialog continues intact.
        if (Interlocked.Exchange(ref _androidPhoneSourceDialogInFlight, 1) != 0)
        {
            Logger.Log("PririliaLink", "Ignored duplicate Link entry while the current presentation is active");
            return;
        }
        try
        {
            // Only the `continue` statements for a stale snapshot and for refreshed entitlements
            // come back here; every other branch returns.
            while (true)
            {
                // Rebuilt on each pass, so a reshown hub reflects the latest sources and
                // membership.
                var hubSnapshot = await BuildPririliaLinkHubSnapshotAsync(viewModel);
                if (!ReferenceEquals(ViewModel, viewModel) || !ReferenceEquals(XamlRoot, ownerRoot)) return;

                // The two flags are opposites: outside director mode the hub may offer a way into
                // director controls, and inside it the hub may change director sources.
                var hub = new PririliaLinkHubDialog(
                    ownerRoot,
                    hubSnapshot,
                    canOpenDirectorControls: !viewModel.IsDirectorMode,
                    directorMutationAllowed: viewModel.IsDirectorMode);
                var phoneService = viewModel.CaptureService.PhoneSourceService;
                // Only the first row with an ADB target is watched; status updates are compared
                // against that row alone.
                var watchedAdb = hubSnapshot.Rows.FirstOrDefault(row => row.AdbTarget is not null);
                var hubOpen = false;
                var refreshHub = false;
                void opened(ContentDialog sender, ContentDialogOpenedEventArgs args) => hubOpen = true;
                // Pushes live state to the open hub first. A status that arrives before `Opened`
                // marks the snapshot stale without hiding anything, so a later dismissal with no
                // action rebuilds the hub. Once the hub is open, it is hidden only when the
                // watched ADB row no longer matches the status. With no watched row,
                // `!watchedAdb?.MatchesAdbStatus(status)` is null, `?? false` yields false, and an
                // open hub stays up.
                void refresh(object? sender, AndroidPhoneSourceStatus status)
                {
                    if (hubOpen) PublishLiveState(hub, phoneService);
                    if (!hubOpen || (!watchedAdb?.MatchesAdbStatus(status) ?? false))
                    {
                        refreshHub = true;
                        if (hubOpen) hub.Hide();
                    }
                }
                // USB frame evidence only refreshes the live state of an open hub; it never forces
                // a rebuild.
                void connectionChanged(object? sender, EventArgs args)
                {
                    if (hubOpen) PublishLiveState(hub, phoneService);
                }
                // Handlers are attached before showing and detached in the finally, so a hub from
                // one pass never receives events meant for the next.
                hub.Opened += opened;
                phoneService.StatusChanged += refresh;
                phoneService.UsbFrameEvidenceChanged += connectionChanged;
                try { await DialogHelper.ShowAsync(hub, this); }
                finally
                {
                    // Cleared before unsubscribing, so an event that slips in during teardown does
                    // not publish to the closed hub.
                    hubOpen = false;
                    phoneService.StatusChanged -= refresh;
                    phoneService.UsbFrameEvidenceChanged -= connectionChanged;
                    hub.Opened -= opened;
                }
                if (!ReferenceEquals(ViewModel, viewModel) || !ReferenceEquals(XamlRoot, ownerRoot)) return;
                // A hide caused by a status change returns no action and triggers a rebuild; any
                // action the user picked takes priority over the rebuild.
                if (refreshHub && hub.RequestedAction is PririliaLinkHubAction.None) continue;

                // In director mode this action does nothing and simply ends the presentation.
                if (hub.RequestedAction is PririliaLinkHubAction.OpenUsbSetup)
                {
                    if (!viewModel.IsDirectorMode)
                        await ShowMainPhoneSourceConnectionAsync(
                            viewModel, ownerRoot, selectAdbRole: true);
                    return;
                }
                if (hub.RequestedAction is PririliaLinkHubAction.OpenDesktopShareSetup)
                {
                    await ShowMainPhoneSourceConnectionAsync(
                        viewModel, ownerRoot, selectShareRole: true);
                    return;
                }
                if (hub.RequestedAction is PririliaLinkHubAction.OpenCaptureCardSetup)
                {
                    await ShowMainPhoneSourceConnectionAsync(
                        viewModel, ownerRoot, selectCaptureCardRole: true);
                    return;
                }
                // After membership access is refreshed, the loop rebuilds the snapshot so the
                // reshown hub reflects the new entitlements.
                if (hub.RequestedAction is PririliaLinkHubAction.RefreshEntitlements)
                {
                    await viewModel.RefreshMembershipAccessAsync();
                    if (!ReferenceEquals(ViewModel, viewModel) || !ReferenceEquals(XamlRoot, ownerRoot)) return;
                    continue;
                }

                // A row whose ADB target is no longer the service's current target is rejected
                // before any row action runs.
                var row = hub.RequestedRow;
                if (row?.AdbTarget is { } expectedAdb && !viewModel.CaptureService.PhoneSourceService
                    .IsCurrentAdbHubTarget(expectedAdb))
                {
                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                    return;
                }

                // C# takes the first case whose pattern and `when` guard both hold. Each guarded
                // case therefore has to stay above its unguarded twin: rows with a director target
                // go to the studio window, and the rest use the single-session or main-dialog
                // route.
                if (row is not null)
                {
                    switch (hub.RequestedAction)
                    {
                        // Tries the enhanced view first and falls back to the single view; the
                        // toast appears only when both fail.
                        case PririliaLinkHubAction.ShowSingleSource when row?.DirectorTarget is { } singleTarget:
                            if (await StudioWindow.TryShowLinkSourceEnhancedAsync(viewModel, singleTarget)) return;
                            if (!await StudioWindow.ShowLinkDirectorySourceInSingleViewAsync(viewModel, singleTarget))
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                            return;
                        // Outside director mode, enhanced viewing is stopped before the program is
                        // detached, in that order.
                        case PririliaLinkHubAction.ShowSingleSource:
                            if (viewModel.IsDirectorMode) viewModel.OpenLiveStudio();
                            else
                            {
                                await StudioWindow.StopSingleLinkEnhancedAsync(viewModel);
                                await StudioWindow.DetachSingleLinkProgramAsync(viewModel);
                            }
                            return;
                        // The guard reads the hub's requested director target, not the row's. When
                        // it is null, no case matches, and the post-switch checks end the call
                        // because this action is neither `OpenDirector` nor a connection action.
                        case PririliaLinkHubAction.LocateDirectorSource when hub.RequestedDirectorTarget is { } locateTarget:
                            StudioWindow.OpenLinkDirectorySource(viewModel, locateTarget);
                            return;
                        case PririliaLinkHubAction.AddToDirector when hub.RequestedDirectorTarget is { } addTarget:
                            if (!StudioWindow.AddLinkDirectorySourceToDirector(viewModel, addTarget))
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                            return;
                        // Opens the connection dialog in its ADB role, bound to this target; that
                        // method re-checks the target before each dialog it shows.
                        case PririliaLinkHubAction.OpenStatusConfiguration when row?.AdbTarget is { } statusAdb:
                            await ShowMainPhoneSourceConnectionAsync(
                                viewModel, ownerRoot, trustedReconnectEndpoint: null, adbTarget: statusAdb,
                                selectAdbRole: true);
                            return;
                        // A row without an ADB target must still be the current single Link
                        // session, or the user gets the source-changed toast.
                        case PririliaLinkHubAction.OpenStatusConfiguration:
                            if (!IsCurrentSingleLinkHubSession(viewModel, row!))
                            {
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                return;
                            }
                            await ShowMainPhoneSourceConnectionAsync(
                                viewModel, ownerRoot,
                                trustedReconnectEndpoint: null, adbTarget: null, selectAdbRole: false);
                            return;
                        case PririliaLinkHubAction.OpenAdbSettings when row?.DirectorTarget is { } singleStatusTarget:
                            if (!await StudioWindow.ShowLinkDirectoryControlAsync(
                                viewModel, singleStatusTarget, PhoneControlOwner.Manual))
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                            return;
                        // ADB rows skip the session check. A non-ADB row must be the current
                        // single session and is passed on with a null ADB target, though the ADB
                        // role is still selected.
                        case PririliaLinkHubAction.OpenAdbSettings:
                            if (row?.AdbTarget is null && !IsCurrentSingleLinkHubSession(viewModel, row!))
                            {
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                return;
                            }
                            await ShowMainPhoneSourceConnectionAsync(
                                viewModel, ownerRoot, trustedReconnectEndpoint: null,
                                adbTarget: row!.AdbTarget, selectAdbRole: true);
                            return;
                        // `ConfigureManualControl` maps to manual ownership, and
                        // `ConfigureControl` maps to AI ownership.
                        case PririliaLinkHubAction.ConfigureControl or PririliaLinkHubAction.ConfigureManualControl
                            when row?.DirectorTarget is { } directorControlTarget:
                            var ownership = hub.RequestedAction == PririliaLinkHubAction.ConfigureManualControl
                                ? PhoneControlOwner.Manual
                                : PhoneControlOwner.AI;
                            if (!await StudioWindow.ShowLinkDirectoryControlAsync(
                                viewModel, directorControlTarget, ownership))
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                            return;
                        case PririliaLinkHubAction.ConfigureControl:
                        case PririliaLinkHubAction.ConfigureManualControl:
                            var sourceService = viewModel.CaptureService.PhoneSourceService;
                            // `?:` binds looser than `||`, so the whole non-ADB branch is one
                            // condition. The row must be a running, streaming single session. An
                            // ADB row must also be the current ADB target. Otherwise the transport
                            // must be PririliaLink, the retained generation must match, and the
                            // session must be control eligible.
                            if (!(row!.IsSingleSession && sourceService.IsRunning &&
                                sourceService.CurrentStatus.State ==
                                    AndroidPhoneSourceState.Streaming) ||
                                (row.AdbTarget is not null
                                    ? !sourceService.IsCurrentAdbHubTarget(row.AdbTarget)
                                    : sourceService.CurrentStatus.Transport !=
                                        AndroidPhoneSourceTransport.PririliaLink ||
                                      sourceService.RetainedPririliaLinkSession?.Generation !=
                                        row.SingleSessionGeneration ||
                                      !sourceService.RetainedPririliaLinkSession.ControlEligible))
                            {
                                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                return;
                            }
                            // Uses the same ownership mapping as above; `row.AdbTarget` is null
                            // for a PririliaLink session row.
                            var controlDialog = new PhoneAIControlDialog(
                                ownerRoot,
                                viewModel.CaptureService,
                                () => viewModel.RefreshMembershipAccessAsync(),
                                viewModel.PhoneAIAccessMessage,
                                hub.RequestedAction == PririliaLinkHubAction.ConfigureManualControl
                                    ? PhoneControlOwner.Manual
                                    : PhoneControlOwner.AI,
                                row.AdbTarget);
                            await DialogHelper.ShowAsync(controlDialog, this);
                            // The control dialog can hand off to connection setup. An ADB row goes
                            // straight through, since the target is checked again inside. A
                            // session row must still be current.
                            if (controlDialog.ConnectionSetupRequested)
                            {
                                if (row.AdbTarget is not null || IsCurrentSingleLinkHubSession(viewModel, row))
                                    await ShowMainPhoneSourceConnectionAsync(
                                        viewModel, ownerRoot,
                                        adbTarget: row.AdbTarget, selectAdbRole: true);
                                else viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                            }
                            return;
                        case PririliaLinkHubAction.Disconnect:
                            await DisconnectLinkHubRowAsync(viewModel, row!);
                            return;
                        case PririliaLinkHubAction.ReconnectWithoutScan:
                            await ReconnectLinkHubRowAsync(viewModel, ownerRoot, row!);
                            return;
                        case PririliaLinkHubAction.Remove:
                            await RemoveLinkHubRowAsync(row!, ownerRoot, viewModel);
                            return;
                        // A single session is checked before detaching the program and again
                        // afterwards, because the session may change during the awaited detach.
                        // When the detach reports false, the call stops without a toast.
                        case PririliaLinkHubAction.ReconnectWithScan:
                            if (row!.IsSingleSession)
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
                                await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot,
                                    trustedReconnectEndpoint: null, adbTarget: null, selectAdbRole: false);
                                return;
                            }
                            if (row.DirectorTarget is { } reconnectTarget)
                            {
                                if (!await StudioWindow.ReconnectLinkDirectorySourceWithScanAsync(
                                    viewModel, reconnectTarget))
                                    viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                                return;
                            }
                            // A non-session row without a director target leaves the switch and
                            // falls into the generic connection-setup path below.
                            break;
                    }
                }

                // Reached when no row was requested, or when a row action found no matching case
                // or broke out of the switch.
                if (hub.RequestedAction is PririliaLinkHubAction.OpenDirector)
                {
                    viewModel.ShowDirectorControls();
                    return;
                }
                // Only the two connection actions go on; anything else, including `None` from a
                // plain dismissal, ends the presentation.
                if (hub.RequestedAction is not (PririliaLinkHubAction.OpenConnectionSetup
                    or PririliaLinkHubAction.ReconnectWithScan))
                    return;
                // Director mode, a running phone source, or an existing studio workspace sends the
                // request through the studio. Outside director mode, a successful open is followed
                // by the main dialog in its ADB role. Otherwise the main dialog opens directly,
                // and its default `selectReceiveRole: true` picks the receive role.
                if (viewModel.IsDirectorMode || viewModel.CaptureService.PhoneSourceService.IsRunning ||
                    StudioWindow.HasWorkspace(viewModel))
                {
                    if (await StudioWindow.OpenLinkFromMainAsync(viewModel, trustedReconnectEndpoint: null) &&
                        ReferenceEquals(ViewModel, viewModel) && ReferenceEquals(XamlRoot, ownerRoot) &&
                        !viewModel.IsDirectorMode)
                        await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot,
                            trustedReconnectEndpoint: null, adbTarget: null, selectAdbRole: true);
                    return;
                }
                await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot,
                    trustedReconnectEndpoint: null, adbTarget: null, selectAdbRole: false);
                return;
            }
        }
        catch (Exception ex)
        {
            // The toast is wrapped separately, so a failure while reporting the error is logged
            // instead of escaping the handler.
            Logger.Error("PririliaLink", ex, "Link entry presentation failed");
            try { viewModel.ShowToast(L10n.L("toast/failed", ex.Message)); }
            catch (Exception toastError) { Logger.Error("PririliaLink", toastError, "Link entry error presentation failed"); }
        }
        finally { Volatile.Write(ref _androidPhoneSourceDialogInFlight, 0); }
    }

    /// <summary>
    /// Matches the stable device id against each recent endpoint's directory identity, using
    /// ordinal, case-sensitive comparison. Returns null when credentials are null or nothing
    /// matches. `SingleOrDefault` throws if two endpoints share an identity; called from the hub
    /// flow, that exception reaches the outer catch.
    /// </summary>
    static AndroidPhonePairingEndpoint? FindLinkHubEndpoint(
        AndroidPhonePairingCredentials? credentials,
        string stableDeviceId)
    {
        return credentials?.RecentEndpoints.SingleOrDefault(endpoint =>
            string.Equals(
                AndroidPhonePairingCredentialStore.DirectoryIdentity(endpoint),
                stableDeviceId,
                StringComparison.Ordinal));
    }

    /// <summary>
    /// Alternates between the connection dialog and the AI control dialog until the user stops
    /// asking for one from the other. Role priority is: ADB (a target or `selectAdbRole`), then
    /// share, then capture card, then receive. For example, `selectShareRole: true` with no ADB
    /// target and `selectAdbRole` false selects the share role.
    /// </summary>
    async Task ShowMainPhoneSourceConnectionAsync(
        MainViewModel viewModel,
        XamlRoot ownerRoot,
        AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null,
        PririliaLinkAdbHubTarget? adbTarget = null,
        bool selectAdbRole = false,
        bool selectShareRole = false,
        bool selectCaptureCardRole = false,
        bool selectReceiveRole = true)
    {
        while (ReferenceEquals(ViewModel, viewModel) && ReferenceEquals(XamlRoot, ownerRoot))
        {
            // Checked on every pass, so returning from the control dialog does not reopen setup
            // for an ADB target that has since been replaced.
            if (adbTarget is not null &&
                !viewModel.CaptureService.PhoneSourceService.IsCurrentAdbHubTarget(adbTarget))
            {
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
                return;
            }
            // `using var` disposes each dialog at the end of its pass, before the loop builds the
            // next one.
            using var dialog = new AndroidPhoneSourceDialog(
                ownerRoot,
                viewModel.CaptureService,
                () => viewModel.IsMainSourceReplacementBusy,
                trustedReconnectEndpoint: trustedReconnectEndpoint);
            if (adbTarget is not null || selectAdbRole) dialog.SelectAdbRole();
            else if (selectShareRole) dialog.SelectShareRole();
            else if (selectCaptureCardRole) dialog.SelectCaptureCardRole();
            else if (selectReceiveRole) dialog.SelectReceiveRole();
            await DialogHelper.ShowAsync(dialog, this);
            // The loop goes on only if the user asked for AI control and the control still belongs
            // to the same view model and window.
            if (!dialog.AIControlRequested || !ReferenceEquals(ViewModel, viewModel) ||
                !ReferenceEquals(XamlRoot, ownerRoot))
                break;

            var control = new PhoneAIControlDialog(
                ownerRoot,
                viewModel.CaptureService,
                () => viewModel.RefreshMembershipAccessAsync(),
                viewModel.PhoneAIAccessMessage);
            await DialogHelper.ShowAsync(control, this);
            if (!control.ConnectionSetupRequested) break;
            // The trusted endpoint applies only to the first dialog; every later pass opens plain
            // ADB setup.
            trustedReconnectEndpoint = null;
            selectAdbRole = true;
        }
    }

    /// <summary>
    /// Reconnects a hub row through a saved pairing endpoint instead of scanning. Credentials are
    /// loaded on a worker thread, and the row's stable device id must match one recent endpoint.
    /// After that, routing follows the scan path: single session, director source, studio, then
    /// main dialog, passing the endpoint along.
    /// </summary>
    async Task ReconnectLinkHubRowAsync(
        MainViewModel viewModel,
        XamlRoot ownerRoot,
        PririliaLinkHubRow row)
    {
        // An early check avoids loading credentials for a stale session; the same check runs again
        // after the load because the await gives the session time to change.
        if (row.IsSingleSession && !IsCurrentSingleLinkHubSession(viewModel, row))
        {
            viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
            return;
        }
        var credentials = await Task.Run(() =>
            new AndroidPhonePairingCredentialStore(DistributionChannel.LocalDataRoot).Load());
        var endpoint = FindLinkHubEndpoint(credentials, row.Entry.StableDeviceId);
        // No matching endpoint gives a reconnect-failed toast instead of the source-changed one.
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
            await ShowMainPhoneSourceConnectionAsync(
                viewModel, ownerRoot, endpoint, adbTarget: null, selectAdbRole: false);
            return;
        }
        if (row.DirectorTarget is { } reconnectTarget)
        {
            if (!await StudioWindow.ReconnectLinkDirectorySourceAsync(
                viewModel, reconnectTarget, endpoint))
                viewModel.ShowToast(L10n.L("windows/link_hub/source_changed"));
            return;
        }
        // Uses the same routing as the hub's connection-setup path, but hands the saved endpoint
        // to the studio or to the main dialog.
        if (viewModel.IsDirectorMode || viewModel.CaptureService.PhoneSourceService.IsRunning ||
            StudioWindow.HasWorkspace(viewModel))
        {
            if (await StudioWindow.OpenLinkFromMainAsync(viewModel, endpoint) &&
                ReferenceEquals(ViewModel, viewModel) && ReferenceEquals(XamlRoot, ownerRoot) &&
                !viewModel.IsDirectorMode)
                await ShowMainPhoneSourceConnectionAsync(viewModel, ownerRoot,
                    trustedReconnectEndpoint: null, adbTarget: null, selectAdbRole: true);
            return;
        }
        await ShowMainPhoneSourceConnectionAsync(
            viewModel, ownerRoot, endpoint, adbTarget: null, selectAdbRole: false);
    }
    /// <summary>
    /// Ignores selection events raised while bindings are being updated in code, and ignores a
    /// cleared selection with index -1. The chosen appearance is wrapped in an intent together with
    /// the language state, and the returned task is not awaited.
    /// </summary>
    void OnAppearanceSelectionChanged(
        object sender,
        SelectionChangedEventArgs e)
    {
        if (_isUpdatingBindings) return;

        if (sender is not ComboBox { SelectedIndex: >= 0 } combo) return;

        var intent = UserDataAppearancePreference.Intent(_languageState, AppearanceForIndex(combo.SelectedIndex));
        ViewModel?.ChooseUserDataAppearanceAsync(intent);
    }

    /// <summary>
    /// Index 1 maps to light and 2 to dark; 0 and any other index fall back to system.
    /// </summary>
    internal static string AppearanceForIndex(int index) => index switch
    {
        1 => "light",
        2 => "dark",
        _ => "system"
    };

    /// <summary>
    /// Read-only. The stored preference defaults to "comfortable" and passes through `Displayed`
    /// with the language state. Any result other than "compact" counts as comfortable, so "compact"
    /// gives index 0 and every other value gives 1. This order differs from the appearance combo
    /// box.
    /// </summary>
    public int SelectedHudDensityIndex
    {
        get
        {
            var value = UserDataHudDensityPreference.Displayed(
                _languageState,
                AppSettings.Instance.Get<string>("PreferredHudDensity", "comfortable")) ==
                "compact"
                ? "compact" : "comfortable";
            return value switch
            {
                "compact" => 0,
                _ => 1
            };
        }
    }
}
