using System.Collections.Concurrent;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics.Capture;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using static SelvoNor.Localization.Loc;
using SelvoNor.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task AddDesktopAsync()
    {
        _addSourceFlyout?.Hide();
        var workspace = CaptureDirectorWorkspaceEpoch();
        if (workspace == 0 || _busy || !_started || _closed) return;
        _busy = true; int source = 0; StudioDesktopSource adapter = null;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspace)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            var item = await PickDesktopAsync();
            if (item is null || !IsDirectorWorkspaceCurrent(workspace)) return;
            ProtectOwnCaptureWindows();
            ulong epoch = NewEpoch(source);
            adapter = new StudioDesktopSource();
            await adapter.StartAsync(item, source, _session.Fps, epoch);
            if (!IsDirectorWorkspaceCurrent(workspace) || !CanAddSceneLayer || _epochs.GetValueOrDefault(source) != epoch)
            {
                InvalidateSource(source);
                if (IsDirectorWorkspaceCurrent(workspace))
                    ExplainQuota(_scene.Draft.Layers.Length + 1);
                return;
            }
            _desktops[source] = adapter; adapter = null; _occupied.Add(source);
            _desktopNames[source] = item.DisplayName;
            AddSceneLayer(source, StudioSourceKind.Desktop, Guid.NewGuid().ToString("N"), item.DisplayName);
        }
        catch
        {
            if (source != 0) { await DisposeSourceAsync(source); _occupied.Remove(source); }
            if (IsDirectorWorkspaceCurrent(workspace)) _draftStatus.Text = T("s_ebdb595a62");
        }
        finally
        {
            if (adapter is not null) await adapter.DisposeAsync();
            if (_desktops.Count == 0) RestoreOwnCaptureWindows();
            _busy = false;
            if (IsDirectorWorkspaceCurrent(workspace)) UpdateSourceButtons();
        }
    }

    private async Task<bool> AddLinkAsync(int reconnectSource = 0,
        StudioSceneLayer expectedRestore = null,
        AndroidPhonePairingEndpoint trustedReconnectEndpoint = null,
        bool addToCurrentScene = true)
    {
        _addSourceFlyout?.Hide();
        var workspace = CaptureLinkWorkspaceEpoch(addToCurrentScene);
        if (workspace == 0 || _busy || _pickerOpen || !_started || _closed ||
            !_vm.HasPririliaLinkAccess || XamlRoot is null)
            return false;
        _pickerOpen = true; int source = reconnectSource;
        var owner = Guid.NewGuid(); ulong epoch = 0; bool accepted = false;
        try
        {
            if (addToCurrentScene && reconnectSource == 0 && _vm.StudioHasConnectedPrimaryLink)
            {
                var linked = _vm.CurrentStudioPrimaryDescriptor();
                var choice = await DialogHelper.ShowAsync(new ContentDialog
                {
                    XamlRoot = XamlRoot,
                    Title = T("s_2382aa1563"),
                    Content = new TextBlock
                    {
                        Text = DisplayLinkName(linked.Name) + "\n" + T(""),
                        TextWrapping = TextWrapping.Wrap
                    },
                    PrimaryButtonText = T(""),
                    SecondaryButtonText = T("s_3332cbc948"),
                    CloseButtonText = T("")
                });
                if (!IsLinkWorkspaceCurrent(workspace, addToCurrentScene) ||
                    choice == ContentDialogResult.None) return false;
                if (choice == ContentDialogResult.Primary)
                {
                    // Revalidate after the modal; the primary Link may have
                    // been removed or replaced while it was open.
                    if (!_vm.StudioHasConnectedPrimaryLink ||
                        _vm.CurrentStudioPrimaryDescriptor().Identity != linked.Identity)
                    {
                        _vm.ShowToast(PictureText("stale"), null);
                        return false;
                    }
                    var layer = _scene.Draft.Layers.Single(static layer => layer.Source == 0);
                    _selectedSource = 0; ShowDraft();
                    _scene.Update(layer with { Identity = linked.Identity,
                        Name = linked.Name, Visible = true });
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
            if (!IsLinkWorkspaceCurrent(workspace, addToCurrentScene) ||
                _links.ContainsKey(source)) return false;
            if (reconnectSource != 0 && expectedRestore is null) return false;
            epoch = NewEpoch(source);
            _linkOwners[source] = owner;
            _reservedLinkSlots.Add(source);
            _occupied.Add(source);
            using var dialog = new SelvoNor.Views.AndroidPhoneSourceDialog(
                XamlRoot, _vm.CaptureService, null,
                async (host, port, code, profile, destinationGeneration, cancellationToken) =>
                {
                    var lease = await AddProductionReceiverAsync(
                        host, port, code, profile, destinationGeneration, source, owner,
                        epoch, workspace, expectedRestore, cancellationToken,
                        addToCurrentScene: addToCurrentScene);
                    accepted |= lease is not null;
                    return lease;
                },
                async (invitation, secureIdentity, destinationGeneration, cancellationToken) =>
                {
                    var lease = await AddProductionReceiverAsync(
                        invitation.Host, invitation.Port, string.Empty, null,
                        destinationGeneration, source, owner, epoch, workspace,
                        expectedRestore, cancellationToken, invitation, secureIdentity,
                        addToCurrentScene);
                    accepted |= lease is not null;
                    return lease;
                },
                () => _linkStatus.GetValueOrDefault(source),
                () => IsLinkWorkspaceCurrent(workspace, addToCurrentScene) && _vm.HasPririliaLinkAccess &&
                    _linkOwners.GetValueOrDefault(source) == owner &&
                    _epochs.GetValueOrDefault(source) == epoch,
                () => _links.TryGetValue(source, out var linkSource) ?
                    linkSource.PhoneSource.CurrentConnectionMetrics : null,
                trustedReconnectEndpoint,
                !addToCurrentScene && reconnectSource == 0 && expectedRestore is null);
            await DialogHelper.ShowAsync(dialog);
            return dialog.PrimaryUsbSetupRequested;
        }
        finally
        {
            _reservedLinkSlots.Remove(source);
            if (!accepted && source != 0 &&
                _linkOwners.TryRemove(new(source, owner)))
            {
                InvalidateSource(source);
                if (expectedRestore is null) _occupied.Remove(source);
                else NewEpoch(source);
            }
            _pickerOpen = false;
            if (IsLinkWorkspaceCurrent(workspace, addToCurrentScene)) { UpdateSourceButtons(); if (addToCurrentScene) QueueIdleSynchronization(); }
        }
    }

    private async Task<PririliaLinkQuickPairRouteLease> AddProductionReceiverAsync(
        string host, int port, string code, PririliaLinkPendingProfile profile,
        long destinationGeneration, int source, Guid owner, ulong epoch, long workspaceEpoch,
        StudioSceneLayer expectedRestore, CancellationToken cancellationToken,
        PririliaLinkSecureInvitation secureInvitation = null,
        PririliaLinkQuickPairResolvedIdentity secureIdentity = null,
        bool addToCurrentScene = true)
    {
        if (_busy || !_started || !IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene) ||
            !_vm.HasPririliaLinkAccess ||
            _linkOwners.GetValueOrDefault(source) != owner ||
            _epochs.GetValueOrDefault(source) != epoch ||
            _links.ContainsKey(source) || cancellationToken.IsCancellationRequested)
            return null;
        // A restore may target only the still-present Link entry with the
        // same runtime id.
        bool restoreSceneLayer = expectedRestore is not null &&
            _scene.Draft.Layers.Any(layer => layer.Source == source &&
                layer.Kind == StudioSourceKind.Link &&
                layer.RuntimeId == expectedRestore.RuntimeId);
        if (restoreSceneLayer && (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance) ||
            !_scene.Draft.Layers.Contains(expectedRestore)))
            return null;
        // Validate the destination before changing any live state.
        if (!IPAddress.TryParse(host, out var address) ||
            !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(address) ||
            port is < 1 or > 65535 ||
            secureInvitation is null &&
            !AndroidPhoneSourceService.IsValidPairingCode(code))
        { _linkConnection.Text = T("s_a4cfc81234"); return null; }
        if (secureInvitation is null)
        {
            if (profile is null || secureIdentity is not null) return null;
        }
        else
        {
            // Revalidate the secure invitation and its resolved identity.
            try
            {
                secureInvitation.Validate(capabilityAvailable: false);
            }
            catch { return null; }
            if (!string.Equals(secureInvitation.Host, address.ToString(), StringComparison.Ordinal) ||
                secureInvitation.Port != port || profile is not null || secureIdentity is null)
                return null;
            // Normalize the resolved identity against the invitation before dialing.
            secureIdentity = PririliaLinkQuickPairSecureBootstrap.NormalizeResolvedIdentity(
                secureInvitation.ToUriString(), secureIdentity);
        }
        var service = _vm.CaptureService.PhoneSourceService;
        if (service.IsRunning && string.Equals(service.PririliaLinkHost,
                address.ToString(), StringComparison.OrdinalIgnoreCase) &&
            service.PririliaLinkPort == port)
        { _linkConnection.Text = T("s_329924c522"); return null; }
        if (_linkEndpoints.Any(pair => pair.Key != source &&
                pair.Value.Item1 == address.ToString() && pair.Value.Item2 == port))
            return null;
        _busy = true;
        StudioLinkSource adapter = null;
        try
        {
            var identity = expectedRestore?.Identity ?? Guid.NewGuid().ToString("N");
            // A restored layer keeps its audio settings; new links use the
            // mixer entry or the default.
            (float volume, bool muted) audio = restoreSceneLayer ? SceneSourceAudio(expectedRestore) :
                _sourceMixer.GetValueOrDefault(identity, (1, false));
            StudioNative.cc_studio_audio_config(source + 1, audio.volume, audio.muted ? 1 : 0);
            adapter = new StudioLinkSource(source, epoch,
                () => !_closed && _vm.HasPririliaLinkAccess &&
                    _epochs.GetValueOrDefault(source) == epoch,
                _vm.CaptureService.LinkIngressRegistry,
                () => _vm.CreationAllowance.LinkIngressSources);
            adapter.PhoneSource.ControlAdmissionProvider = serial =>
                _vm.CaptureMembershipAdmission(
                    WindowsMembershipAccess.AndroidControlFeature(serial));
            adapter.PhoneControl.IOSAdmissionProvider = () =>
                _vm.CaptureMembershipAdmission(WindowsMembershipFeature.IosControl);
            var attached = adapter;
            adapter.StatusChanged += (_, status) => DispatcherQueue.TryEnqueue(() =>
            {
                if (_closed || !_links.TryGetValue(source, out var current) ||
                    current != attached) return;
                _linkStatus[source] = status;
                _linkConnection.Text = LinkStateLabel(status);
                if (!_dragging) { RefreshRuntimeDisplayNames(); BuildLayerRows(); }
                UpdatePhoneControlScope();
                QueueSingleLinkProgramLeaseReconciliation(attached);
            });
            cancellationToken.ThrowIfCancellationRequested();
            _linkStatus[source] = new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Connecting, null, null,
                AndroidPhoneSourceTransport.PririliaLink, AndroidPhoneAudioState.Unknown, false);
            if (secureInvitation is null)
            {
                await adapter.StartAsync(address.ToString(), port, code, profile);
            }
            else {
                await adapter.StartSecureAsync(
                    secureInvitation, secureIdentity);
            }
            bool quotaExceeded = addToCurrentScene &&
                (restoreSceneLayer ? !_scene.Draft.Layers.Contains(expectedRestore) :
                    !CanAddSceneLayer);
            bool committed = IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene) &&
                !cancellationToken.IsCancellationRequested &&
                _linkOwners.GetValueOrDefault(source) == owner &&
                _epochs.GetValueOrDefault(source) == epoch &&
                !quotaExceeded;
            if (!committed)
            {
                InvalidateSource(source);
                if (quotaExceeded && IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene))
                    ExplainQuota(_scene.Draft.Layers.Length + (!restoreSceneLayer ? 1 : 0));
                return null;
            }
            _links[source] = adapter;
            // Publish that this process owns an Android INGEST only after the
            // receiver has committed.
            StudioSession.SetPrimaryIngest(true);
            _linkStatus[source] = adapter.CurrentStatus; _occupied.Add(source);
            _linkEndpoints[source] = (address.ToString(), port);
            _linkDirectoryIdentities[source] = secureIdentity is not null
                ? (secureIdentity.DeviceId, secureIdentity.DeviceName)
                : profile is null
                    ? (string.Empty, "PRIRILIA Link")
                    : (profile.DeviceId, string.IsNullOrWhiteSpace(profile.DeviceName) ? "PRIRILIA Link" : profile.DeviceName.Trim());
            _linkReconnectRequiresScan[source] = secureInvitation is not null;
            _reservedLinkSlots.Remove(source);
            if (expectedRestore is null)
            {
                var name = secureIdentity?.DeviceName ?? profile?.DeviceName ?? "PRIRILIA Link";
                if (addToCurrentScene)
                {
                    AddSceneLayer(source, StudioSourceKind.Link, identity, name);
                    _linkTransportDescriptors[source] = _scene.Draft.Layers.Single(layer =>
                        layer.Source == source && layer.Kind == StudioSourceKind.Link);
                }
                else AddRetainedLinkTransport(source, identity, name);
                RefreshRuntimeDisplayNames();
            }
            else
            {
                _linkTransportDescriptors[source] = expectedRestore;
                _runtimes[source] = new StudioSourceRuntime(
                    expectedRestore.Kind, expectedRestore.Identity, epoch,
                    expectedRestore.RuntimeId);
                if (restoreSceneLayer && _vm.IsDirectorMode) { ShowDraft(); RefreshDraft(true); }
            }
            _linkConnection.Text = _linkStatus.TryGetValue(source, out var linkStatus)
                ? LinkStateLabel(linkStatus) : T("");
            var lease = new PririliaLinkQuickPairRouteLease(
                destinationGeneration,
                () => _linkOwners.GetValueOrDefault(source) == owner &&
                    _epochs.GetValueOrDefault(source) == epoch &&
                    attached.RetainsDestination,
                () => RollbackProductionReceiverAsync(
                    source, owner, epoch, attached, expectedRestore, addToCurrentScene));
            // The lease, not the dialog session, now owns this adapter.
            adapter = null;
            return lease;
        }
        catch
        {
            _links.Remove(source); _linkStatus.Remove(source);
            if (source != 0)
            {
                InvalidateSource(source);
                if (expectedRestore is null) _occupied.Remove(source);
            }
            if (IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene)) _linkConnection.Text = T("");
            return null;
        }
        finally
        {
            if (adapter is not null) await adapter.DisposeAsync();
            _busy = false; if (IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene)) UpdateSourceButtons();
        }
    }

    private void AddRetainedLinkTransport(int source, string identity, string name)
    {
        name = new string(name.Where(value => !char.IsControl(value)).Take(128).ToArray());
        var layer = new StudioSceneLayer
        {
            Id = Guid.NewGuid(), Source = source, Kind = StudioSourceKind.Link,
            Identity = identity, Name = name, Layout = StudioLayout.Default(source)
        };
        _linkTransportDescriptors[source] = layer;
        _runtimes[source] = new StudioSourceRuntime(
            StudioSourceKind.Link, identity, _epochs.GetValueOrDefault(source), layer.RuntimeId);
    }

    private ValueTask RollbackProductionReceiverAsync(
        int source, Guid owner, ulong epoch, StudioLinkSource exactSource,
        StudioSceneLayer expectedRestore, bool addToCurrentScene)
    {
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(() =>
        {
            bool ownsDestination =
                _linkOwners.GetValueOrDefault(source) == owner &&
                _epochs.GetValueOrDefault(source) == epoch &&
                exactSource is not null && _links.TryGetValue(source, out var current) &&
                ReferenceEquals(current, exactSource);
            bool restoreMissing = expectedRestore is not null &&
                !_scene.Draft.Layers.Contains(expectedRestore);
            bool installedLayer = expectedRestore is null &&
                _scene.Draft.Layers.Any(layer => layer.Source == source && layer.Kind == StudioSourceKind.Link);
            var removed = ownsDestination && exactSource is not null
                ? DisposeSourceCoreAsync(source) : Task.CompletedTask;
            if (ownsDestination)
            {
                NewEpoch(source);
                _linkOwners.TryRemove(new(source, owner));
                if (installedLayer && addToCurrentScene)
                    _scene.RemoveUnselectedSource(source, _selectedSource);
                else if (expectedRestore is null)
                {
                    _linkTransportDescriptors.Remove(source);
                    _linkDirectoryIdentities.Remove(source);
                    _occupied.Remove(source);
                }
                else if (addToCurrentScene && restoreMissing)
                {
                    _selectedSource = source; ShowDraft();
                    _scene.Update(expectedRestore with { Visible = false });
                    RefreshDraft(true);
                }
            }
            if (IsDirectorWorkspaceCurrent(CaptureDirectorWorkspaceEpoch()))
            {
                _draftStatus.Text = installedLayer && !restoreMissing && addToCurrentScene ? T("s_eb127ee55d") : T("");
                RefreshDraft(); UpdateSourceButtons(); QueueIdleSynchronization();
            }
            _ = removed.ContinueWith(_ => completion.TrySetResult(),
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        })) completion.TrySetResult();
        return new(completion.Task);
    }

    private static string LinkStateLabel(AndroidPhoneSourceStatus status) => status.State switch
    {
        AndroidPhoneSourceState.Streaming => T(""),
        AndroidPhoneSourceState.Error => T(""),
        AndroidPhoneSourceState.Stopped => T(""),
        _ => T("")
    };

    private void InvalidateSource(int source)
    {
        if (source is < 1 or >= 8) return;
        var epoch = NewEpoch(source);
        StudioNative.cc_studio_clear_source(source, epoch);
        StudioNative.cc_studio_audio_track_stop(source + 1, epoch);
        _epochs.TryRemove(source, out _);
        _runtimes.Remove(source);
    }

    private async Task<int> FreeLayerAsync()
    {
        if (!CanAddSceneLayer) return 0;
        int free = NextLayer();
        if (free != 0) return free;
        foreach (var occupied in _occupied.Where(slot => !_reservedLinkSlots.Contains(slot) &&
            !IsRetainedLinkSession(slot) &&
            !_scene.Draft.Layers.Any(layer => layer.Source == slot) &&
            !_scene.Applied.Layers.Any(layer => layer.Source == slot)).ToArray())
        {
            await DisposeSourceAsync(occupied); _occupied.Remove(occupied);
            if (_closed) return 0;
        }
        return NextLayer();
    }

    private async Task<int> FreeRetainedLinkSlotAsync()
    {
        int free = FirstFreeRetainedLinkSlot();
        if (free != 0) return free;
        foreach (var occupied in _occupied.Where(slot => !_reservedLinkSlots.Contains(slot) &&
            !IsRetainedLinkSession(slot) &&
            !_scene.Draft.Layers.Any(layer => layer.Source == slot) &&
            !_scene.Applied.Layers.Any(layer => layer.Source == slot)).ToArray())
        {
            await DisposeSourceAsync(occupied);
            _occupied.Remove(occupied);
            if (_closed) return 0;
        }
        return FirstFreeRetainedLinkSlot();
    }

    private void ExplainRetainedLinkSlotsFull()
    {
        var message = T("s_ab103fd440");
        _linkConnection.Text = message;
        _vm.ShowToast(message, null);
    }
    private bool IsRetainedLinkSession(int source) => _links.ContainsKey(source);
    private int[] RetainedLinkSlots() => _links.Keys.ToArray();
    private Task DisposeSourceAsync(int source, bool explicitLinkTeardown = false) =>
        TrackSourceRetirement(DisposeSourceCoreAsync(source, explicitLinkTeardown));
}
