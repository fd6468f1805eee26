/*
 * Adds desktop-window and phone-link sources to the studio scene and builds the buttons that start
 * those flows. Each add captures a workspace epoch first and checks it again after every await,
 * dropping its result if the workspace changed meanwhile. A slot is reserved in _occupied and
 * stamped with NewEpoch before its source starts; the source is committed only if that epoch is
 * still current. Failure paths dispose the adapter, invalidate the slot and free it. _busy and
 * _pickerOpen stop a second add from starting while one is running.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Capture;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    /// <summary>
    /// Updates the local phone control scope first, then asks the main page to refresh; with no
    /// main window or no MainPage found, only the local update happens.
    /// </summary>
    private void NotifySingleLinkProgramPresentationChanged()
    {
        UpdatePhoneControlScope();
        if (FindMainPage(App.MainWindow?.Content) is MainPage page)
        {
            page.RefreshSingleLinkProgramPresentation();
        }
    }

    /// <summary>
    /// The caller does not wait for the reconciliation task to finish.
    /// </summary>
    private void QueueSingleLinkProgramLeaseReconciliation(StudioLinkSource exactSource)
    {
        // Auth callbacks must not wait on GUI draining or recording finalization. This owns the
        // already-attached lease (never the replaceable draft adapter).
        _ = ReconcileSingleLinkProgramLeaseAsync(exactSource);
    }

    private bool SingleLinkProgramOutputIsCurrent()
    {
        // Reads the field once, so every check below applies to the same lease even if the route
        // is replaced.
        var lease = _singleLinkRoute;
        return lease is not null && _singleLinkPresentationVisible &&
               IsSingleLinkLeaseCurrent(lease, requireStreaming: true) &&
               WindowsCreationAllowance.Admits(0, 1, _vm.CreationAllowance.Pictures, 8);
    }

    /// <summary>
    /// Adds controls to the panel in this order: video, display, the per-slot display hint, the
    /// new-link button, then the shared _linkConnection element.
    /// </summary>
    private void BuildSourceControls(StackPanel controls)
    {
        _addVideo = new Button { Content = T("s_13674210ba") };
        AutomationProperties.SetAutomationId(_addVideo, "StudioAddVideo");
        _addVideo.Click += async (_, _) => await AddVideoLayerAsync();
        controls.Children.Add(_addVideo);
        _addDesktop = new Button { Content = T("windows/studio/add_display") };
        _addDesktop.Click += async (_, _) => await AddDesktopAsync();
        controls.Children.Add(_addDesktop);
        controls.Children.Add(new TextBlock { Text = T("windows/studio/display_per_slot"), TextWrapping = TextWrapping.Wrap, FontSize = 12 });
        _addLink = new Button { Content = L10n.L("windows/link_hub/new_connection") };
        _addLink.Click += async (_, _) => await AddLinkAsync();
        controls.Children.Add(_addLink);
        controls.Children.Add(_linkConnection);
    }

    /// <summary>
    /// _captureAffinities maps each protected window to the display affinity it had before
    /// protection.
    /// </summary>
    private void RestoreOwnCaptureWindows()
    {
        // Only restore windows that still carry our exclusion state.
        foreach (var affinity in _captureAffinities)
        {
            // A window whose affinity has changed since it was protected is left alone rather than
            // overwritten.
            if (StudioDesktopNative.GetWindowDisplayAffinity(affinity.Key, out var current) &&
                current == StudioDesktopNative.WdaExcludeFromCapture)
            {
                StudioDesktopNative.SetWindowDisplayAffinity(affinity.Key, affinity.Value);
            }
        }
        // Emptied even for windows that were skipped, so the next protection records fresh prior
        // values.
        _captureAffinities.Clear();
    }

    private async Task AddDesktopAsync()
    {
        _addSourceFlyout?.Hide();
        var workspace = CaptureDirectorWorkspaceEpoch();
        // A zero workspace means there is none to add into; _busy stops two adds from overlapping.
        if (workspace == 0 || _busy || !_started || _closed) return;
        _busy = true;
        // Declared outside the try so the catch can release a slot that was already taken.
        int source = 0;
        StudioDesktopSource? adapter = null;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspace)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            var item = await PickWindowAsync();
            if (item is null || !IsDirectorWorkspaceCurrent(workspace)) return;
            // Must run before capture starts; the finally block undoes it through
            // RestoreOwnCaptureWindows once no desktop adapters remain.
            ProtectOwnCaptureWindows();
            // The epoch stamps this slot; if another NewEpoch or invalidation replaces it during
            // StartAsync, the comparison below fails and the adapter is discarded.
            var epoch = NewEpoch(source);
            adapter = new StudioDesktopSource();
            await adapter.StartAsync(item, source, _session!.Fps, epoch);
            if (!IsDirectorWorkspaceCurrent(workspace) || !CanAddSceneLayer ||
                _epochs.GetValueOrDefault(source) != epoch)
            {
                InvalidateSource(source);
                // Reports the quota for the layer count the add would have produced, e.g. 3 draft
                // layers gives 4.
                if (IsDirectorWorkspaceCurrent(workspace)) ExplainQuota(_scene.Draft.Layers.Length + 1);
                return;
            }
            _desktops[source] = adapter;
            // Ownership passes to _desktops, so the finally block must not dispose a committed
            // adapter.
            adapter = null;
            _occupied.Add(source);
            _desktopNames[source] = item.DisplayName;
            AddSceneLayer(source, StudioSourceKind.Desktop, Guid.NewGuid().ToString("N"), item.DisplayName, false);
        }
        catch
        {
            if (source != 0)
            {
                await DisposeSourceAsync(source, false);
                _occupied.Remove(source);
            }
            if (IsDirectorWorkspaceCurrent(workspace)) _draftStatus.Text = T("s_ebdb595a62");
        }
        finally
        {
            if (adapter is not null)
                await adapter.DisposeAsync();
            // Also runs after a failed first add, so own windows are not left excluded from
            // capture.
            if (_desktops.Count == 0) RestoreOwnCaptureWindows();
            _busy = false;
            if (IsDirectorWorkspaceCurrent(workspace)) UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Returns true only when the pairing dialog asked for primary USB setup; every early exit
    /// returns false. A nonzero reconnectSource reuses that slot and needs expectedRestore;
    /// addToCurrentScene chooses between scene layers and retained link slots.
    /// </summary>
    private async Task<bool> AddLinkAsync(int reconnectSource = 0, StudioSceneLayer? expectedRestore = null,
        AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null, bool addToCurrentScene = true)
    {
        _addSourceFlyout?.Hide();
        var workspace = CaptureLinkWorkspaceEpoch(addToCurrentScene);
        // These guards return before the try, so _pickerOpen is only reset by a call that set it.
        if (workspace == 0 || _busy || _pickerOpen || !_started || _closed ||
            !_vm.HasPririliaLinkAccess || XamlRoot is null) return false;
        _pickerOpen = true;
        var source = reconnectSource;
        // Identifies this attempt in _linkOwners, so cleanup touches only a reservation it still
        // owns.
        var owner = Guid.NewGuid();
        ulong epoch = 0;
        var accepted = false;
        try
        {
            // Only a fresh add into the current scene, with a primary link connected, asks whether
            // to reuse that link.
            if (addToCurrentScene && reconnectSource == 0 && _vm.StudioHasConnectedPrimaryLink)
            {
                var linked = _vm.CurrentStudioPrimaryDescriptor();
                var duplicate = await DialogHelper.ShowAsync(new ContentDialog
                {
                    XamlRoot = XamlRoot,
                    Title = T("s_2382aa1563"),
                    Content = new TextBlock
                    {
                        Text = DisplayLinkName(linked.Name) + "\n" + T("windows/studio/replaces_source"),
                        TextWrapping = TextWrapping.Wrap
                    },
                    PrimaryButtonText = T("windows/link_hub/open_selected_source"),
                    SecondaryButtonText = T("s_3332cbc948"),
                    CloseButtonText = T("actions/back")
                });
                // None is the Back button, Primary reuses the connected link, and Secondary falls
                // through to add a new one.
                if (!IsLinkWorkspaceCurrent(workspace, addToCurrentScene) ||
                    duplicate == ContentDialogResult.None) return false;
                if (duplicate == ContentDialogResult.Primary)
                {
                    // Checked again after the dialog, because the primary link may have changed or
                    // dropped while it was open.
                    if (!_vm.StudioHasConnectedPrimaryLink || _vm.CurrentStudioPrimaryDescriptor().Identity !=
                        linked.Identity)
                    {
                        _vm.ShowToast(PictureText("stale"));
                        return false;
                    }
                    // The primary link is the draft layer with source 0; Single requires exactly
                    // one such layer.
                    var existing = _scene.Draft.Layers.Single(layer => layer.Source == 0);
                    _selectedSource = 0;
                    ShowDraft();
                    _scene.Update(existing with { Identity = linked.Identity, Name = linked.Name, Visible = true });
                    RefreshDraft(true);
                    return false;
                }
            }
            if (source == 0)
                source = addToCurrentScene ? await FreeLayerAsync() : await FreeRetainedLinkSlotAsync();
            if (source == 0)
            {
                if (addToCurrentScene) ExplainOccupiedSlots();
                else ExplainRetainedLinkSlotsFull();
                return false;
            }
            // A slot that already holds a live link, such as a reconnect slot still connected, is
            // not paired again.
            if (!IsLinkWorkspaceCurrent(workspace, addToCurrentScene) ||
                _links.ContainsKey(source)) return false;
            // A missing exact restore identity fails closed before any pairing UI can arm.
            if (reconnectSource != 0 && expectedRestore is null) return false;
            // The epoch, owner, reservation and occupancy are set before the dialog exists, so its
            // callbacks and validity check can test them.
            epoch = NewEpoch(source);
            _linkOwners[source] = owner;
            _reservedLinkSlots.Add(source);
            _occupied.Add(source);
            using var dialog = new AndroidPhoneSourceDialog(XamlRoot, _vm.CaptureService, null,
                async (host, port, code, profile, destinationGeneration, cancellation) =>
                {
                    var lease = await AddProductionReceiverAsync(host, port, code, profile,
                        destinationGeneration, source, owner, epoch, workspace, expectedRestore,
                        cancellation, addToCurrentScene: addToCurrentScene);
                    // Any accepted lease from either callback marks the attempt committed, so the
                    // finally block keeps the slot.
                    accepted |= lease is not null;
                    return lease;
                }, async (invitation, identity, destinationGeneration, cancellation) =>
                {
                    var lease = await AddProductionReceiverAsync(invitation.Host, invitation.Port, "", null,
                        destinationGeneration, source, owner, epoch, workspace, expectedRestore,
                        cancellation, invitation, identity, addToCurrentScene);
                    accepted |= lease is not null;
                    return lease;
                }, () => _linkStatus.GetValueOrDefault(source), () =>
                    IsLinkWorkspaceCurrent(workspace, addToCurrentScene) &&
                    _vm.HasPririliaLinkAccess && _linkOwners.GetValueOrDefault(source) == owner &&
                    _epochs.GetValueOrDefault(source) == epoch,
                () => _links.TryGetValue(source, out var link)
                    ? link.PhoneSource.CurrentConnectionMetrics : null,
                trustedReconnectEndpoint, allowPrimaryUsbSetup: !addToCurrentScene && reconnectSource == 0 &&
                    expectedRestore is null);
            await DialogHelper.ShowAsync(dialog);
            return dialog.PrimaryUsbSetupRequested;
        }
        finally
        {
            _reservedLinkSlots.Remove(source);
            // Removes the owner only when the slot still maps to this attempt. Exits taken before
            // the owner was registered fail this removal and leave the slot untouched.
            if (!accepted && source != 0 &&
                _linkOwners.TryRemove(new KeyValuePair<int, Guid>(source, owner)))
            {
                // Dynamic loss may have armed this exact lease before its dialog disposed.
                // No selectable source was committed, so disarm it on every terminal path.
                InvalidateSource(source);
                // A fresh add frees the slot. A restore keeps it occupied but advances its epoch,
                // so callbacks holding the old epoch fail their checks.
                if (expectedRestore is null) _occupied.Remove(source);
                else NewEpoch(source);
            }
            _pickerOpen = false;
            // UI refresh and idle synchronization are skipped when the workspace changed during
            // the dialog.
            if (IsLinkWorkspaceCurrent(workspace, addToCurrentScene))
            {
                UpdateSourceButtons();
                if (addToCurrentScene) QueueIdleSynchronization();
            }
        }
    }
}
