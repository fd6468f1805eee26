using System.Net;
using System.Collections.Concurrent;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Constants;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Windows;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System.Management;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices;
using WinRT;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task<PririliaLinkQuickPairRouteLease?> AddProductionReceiverAsync(
        string host,
        int port,
        string code,
        PririliaLinkPendingProfile? profile,
        long destinationGeneration,
        int source,
        Guid owner,
        ulong epoch,
        long workspaceEpoch,
        StudioSceneLayer? expectedRestore,
        CancellationToken cancellationToken,
        PririliaLinkSecureInvitation? secureInvitation = null,
        PririliaLinkQuickPairResolvedIdentity? secureIdentity = null,
        bool addToCurrentScene = true)
    {
        if (_busy || !_started || !IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene) || !_vm.HasPririliaLinkAccess ||
            _linkOwners.GetValueOrDefault(source) != owner || _epochs.GetValueOrDefault(source) != epoch ||
            _links.ContainsKey(source) || cancellationToken.IsCancellationRequested)
            return null;
        var restoreSceneLayer = expectedRestore != null && _scene.Draft.Layers.Any(layer =>
            layer.Source == source && layer.Kind == StudioSourceKind.Link && layer.RuntimeId == expectedRestore.RuntimeId);
        if (restoreSceneLayer &&
            (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance) || !_scene.Draft.Layers.Contains(expectedRestore!)))
            return null;
        var valid = !IPAddress.TryParse(host, out var parsed) ||
                    !PririliaLinkNetworkPolicy.IsUsablePrivateIPv4(parsed) ||
                    port < 1 || port > 65535;
        var paired = secureInvitation != null || AndroidPhoneSourceService.IsValidPairingCode(code);
        if (valid || !paired)
        {
            _linkConnection.Text = T("s_a4cfc81234");
            return null;
        }

        if (secureInvitation != null)
        {
            try { secureInvitation.Validate(); }
            catch { return null; }
            if (!string.Equals(secureInvitation.Host, parsed.ToString(), StringComparison.Ordinal) ||
                secureInvitation.Port != port ||
                profile is not null || secureIdentity is null)
                return null;
            secureIdentity = PririliaLinkQuickPairSecureBootstrap.NormalizeResolvedIdentity(
                secureInvitation.ToUriString(includeDebugRoute: false),
                secureIdentity);
        }
        else if (profile is null || secureIdentity is not null)
            return null;
        var availablePhone = _vm.CaptureService.PhoneSourceService;
        var sameRuntimeRoute = availablePhone.IsRunning &&
                               string.Equals(availablePhone.PririliaLinkHost, parsed.ToString(),
                                   StringComparison.OrdinalIgnoreCase) &&
                               availablePhone.PririliaLinkPort == port;
        if (sameRuntimeRoute)
        {
            _linkConnection.Text = T("s_329924c522");
            return null;
        }

        if (_linkEndpoints.Any(pair => pair.Key != source &&
                                       pair.Value.Host == parsed.ToString() && pair.Value.Port == port))
            return null;
        _busy = true;
        StudioLinkSource? adapter = null;
        try
        {
            var restore = restoreSceneLayer ? expectedRestore : null;
            var identity = expectedRestore?.Identity ?? Guid.NewGuid().ToString("N");
            var initialAudio = restore == null
                ? _sourceMixer.GetValueOrDefault(identity, (1f, false))
                : SceneSourceAudio(restore);
            StudioNative.cc_studio_audio_config(source + 1, initialAudio.Volume, initialAudio.Muted ? 1 : 0);
            adapter = new StudioLinkSource(
                source,
                epoch,
                () => !_closed && _vm.HasPririliaLinkAccess && _epochs.GetValueOrDefault(source) == epoch,
                _vm.CaptureService.LinkIngressRegistry,
                () => _vm.CreationAllowance.LinkIngressSources);
            // AndroidPhoneSourceService is per physical Link device. The existing
            // capability contract therefore supplies exact physical-device authority.
            adapter.PhoneSource.ControlAdmissionProvider = serial =>
                () => _vm.CaptureMembershipAdmission(
                    WindowsMembershipAccess.AndroidControlFeature(serial));
            adapter.PhoneControl.IOSAdmissionProvider = () =>
                () => _vm.CaptureMembershipAdmission(WindowsMembershipFeature.IosControl);
            var attached = adapter;
            adapter.StatusChanged += (_, status) => DispatcherQueue.TryEnqueue(() =>
            {
                if (_closed || !_links.TryGetValue(source, out var current) || !ReferenceEquals(current, attached)) return;
                _linkStatus[source] = status;
                _linkConnection.Text = LinkStateLabel(status);
                if (!_dragging)
                {
                    RefreshRuntimeDisplayNames();
                    BuildLayerRows();
                }
                UpdatePhoneControlScope();
                QueueSingleLinkProgramLeaseReconciliation(attached);
            });
            cancellationToken.ThrowIfCancellationRequested();
            _linkStatus[source] = new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Connecting, null, null);
            if (secureInvitation is null)
                await adapter.StartAsync(parsed.ToString(), port, code, profile!);
            else
                await adapter.StartSecureAsync(secureInvitation, secureIdentity!);
            var sceneFull = addToCurrentScene && (restoreSceneLayer
                ? !_scene.Draft.Layers.Contains(expectedRestore)
                : !CanAddSceneLayer);
            if (!IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene) ||
                cancellationToken.IsCancellationRequested ||
                _linkOwners.GetValueOrDefault(source) != owner ||
                _epochs.GetValueOrDefault(source) != epoch || sceneFull)
            {
                InvalidateSource(source);
                if (sceneFull && IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene))
                    ExplainQuota(_scene.Draft.Layers.Length +
                                 (restoreSceneLayer ? 0 : 1));
                return null;
            }
            _links[source] = adapter;
            StudioSession.SetPrimaryIngest(true);
            _linkStatus[source] = adapter.CurrentStatus;
            _occupied.Add(source);
            _linkEndpoints[source] = (parsed.ToString(), port);
            _linkDirectoryIdentities[source] = secureIdentity is not null
                ? (secureIdentity.DeviceId, secureIdentity.DeviceName)
                : profile is null
                    ? (string.Empty, "PRIRILIA Link")
                    : (profile.DeviceId,
                       string.IsNullOrWhiteSpace(profile.DeviceName) ? "PRIRILIA Link" : profile.DeviceName.Trim());
            _linkReconnectRequiresScan[source] = secureInvitation is not null;
            _reservedLinkSlots.Remove(source);
            if (expectedRestore is null)
            {
                var deviceName = secureIdentity?.DeviceName
                                 ?? profile?.DeviceName
                                 ?? "PRIRILIA Link";
                if (addToCurrentScene)
                {
                    AddSceneLayer(source, StudioSourceKind.Link, identity, deviceName, false);
                    _linkTransportDescriptors[source] = _scene.Draft.Layers.Single(layer =>
                        layer.Source == source && layer.Kind == StudioSourceKind.Link);
                }
                else AddRetainedLinkTransport(source, identity, deviceName);
                RefreshRuntimeDisplayNames();
            }
            else
            {
                _linkTransportDescriptors[source] = expectedRestore;
                _runtimes[source] = new StudioSourceRuntime(expectedRestore.Kind,
                    expectedRestore.Identity, epoch, expectedRestore.RuntimeId);
                if (restoreSceneLayer && _vm.IsDirectorMode)
                {
                    ShowDraft();
                    RefreshDraft(select: true);
                }
            }
            _linkConnection.Text = _linkStatus.TryGetValue(source, out var status)
                ? LinkStateLabel(status) : T("studio.link.connecting");
            var lease = new PririliaLinkQuickPairRouteLease(destinationGeneration,
                () => _linkOwners.GetValueOrDefault(source) == owner &&
                      _epochs.GetValueOrDefault(source) == epoch && attached.RetainsDestination,
                () => RollbackProductionReceiverAsync(
                    source, owner, epoch, attached, expectedRestore, addToCurrentScene));
            adapter = null;
            return lease;
        }
        catch
        {
            _links.Remove(source);
            _linkStatus.Remove(source);
            if (source != 0)
            {
                InvalidateSource(source);
                if (expectedRestore is null) _occupied.Remove(source);
            }
            if (IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene)) _linkConnection.Text = T("studio.link.invalid");
            return null;
        }
        finally
        {
            if (adapter is not null) await adapter.DisposeAsync();
            _busy = false;
            if (IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene)) UpdateSourceButtons();
        }
    }

    private void AddRetainedLinkTransport(int source, string identity, string name)
    {
        name = new string(name.Where(value => !char.IsControl(value)).Take(128).ToArray());
        var descriptor = new StudioSceneLayer
        {
            Id = Guid.NewGuid(),
            Source = source,
            Kind = StudioSourceKind.Link,
            Identity = identity,
            Name = name,
            Layout = StudioLayout.Default(source)
        };
        _linkTransportDescriptors[source] = descriptor;
        _runtimes[source] = new StudioSourceRuntime(StudioSourceKind.Link, identity,
            _epochs.GetValueOrDefault(source), descriptor.RuntimeId);
    }

    private ValueTask RollbackProductionReceiverAsync(
        int source,
        Guid owner,
        ulong epoch,
        StudioLinkSource exactSource,
        StudioSceneLayer? expectedRestore,
        bool addToCurrentScene)
    {
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(async () =>
            {
                try
                {
                    if (_closed || !_links.TryGetValue(source, out var current) ||
                        !ReferenceEquals(current, exactSource) ||
                        _linkOwners.GetValueOrDefault(source) != owner || _epochs.GetValueOrDefault(source) != epoch)
                        return;
                    _links.Remove(source);
                    InvalidateSource(source);
                    _linkStatus.Remove(source);
                    if (expectedRestore is null)
                    {
                        if (addToCurrentScene)
                            _scene.Remove(layer => layer.Kind == StudioSourceKind.Link && layer.Source == source);
                        // A failed activation of a new directory entry never enters that
                        // directory. Retain only explicit cleanup metadata for its exact live
                        // receiver and never steal an unrelated current-runtime Link entry.
                        else AddRetainedLinkTransport(source, exactSource.Identity,
                            _linkDirectoryIdentities.GetValueOrDefault(source).DeviceName
                            is { Length: > 0 } retainedName ? retainedName : "PRIRILIA Link");
                        if (source != 0) _occupied.Remove(source);
                    }
                    else if (addToCurrentScene && _scene.Draft.Layers.Contains(expectedRestore))
                        _scene.RemoveLayers(layers => layers.Contains(expectedRestore));
                    else _linkTransportDescriptors[source] = expectedRestore;
                    if (addToCurrentScene && IsLinkWorkspaceCurrent(_currentWorkspaceEpoch))
                    {
                        if (_vm.IsDirectorMode)
                        {
                            ShowDraft();
                            RefreshDraft(select: true);
                        }
                        else RefreshPrimaryIngest();
                    }
                    await exactSource.DisposeAsync();
                    completion.TrySetResult();
                }
                catch (Exception exception)
                {
                    completion.TrySetException(exception);
                }
            }))
            completion.TrySetResult();
        return new ValueTask(completion.Task);
    }

    private static string LinkStateLabel(AndroidPhoneSourceStatus status) => status.State switch
    {
        AndroidPhoneSourceState.Streaming => T("studio.link.connected"),
        AndroidPhoneSourceState.Error => T("studio.link.failed"),
        AndroidPhoneSourceState.Stopped => T("studio.link.disconnected"),
        _ => T("studio.link.connecting")
    };

    private void InvalidateSource(int source)
    {
        if (source is <= 0 or >= 8) return;
        var epoch = NewEpoch(source);
        StudioNative.cc_studio_clear_source(source, epoch);
        StudioNative.cc_studio_audio_track_stop(source + 1, epoch);
        _epochs.TryRemove(source, out _);
        _runtimes.Remove(source);
    }

    private async Task<int> FreeLayerAsync()
    {
        if (!CanAddSceneLayer) return 0;
        var next = NextLayer();
        if (next != 0) return next;
        foreach (var slot in _occupied.Where(slot => !_reservedLinkSlots.Contains(slot) &&
                     !IsRetainedLinkSession(slot) &&
                     !_scene.Draft.Layers.Any(layer => layer.Source == slot) &&
                     !_scene.Applied.Layers.Any(layer => layer.Source == slot)).ToArray())
        {
            await DisposeSourceAsync(slot);
            _occupied.Remove(slot);
            if (_closed) return 0;
        }
        return NextLayer();
    }

    private async Task<int> FreeRetainedLinkSlotAsync()
    {
        var empty = NextLinkSlot();
        if (empty != 0) return empty;
        foreach (var slot in _occupied.Where(slot => !_reservedLinkSlots.Contains(slot) &&
                     !IsRetainedLinkSession(slot) &&
                     !_scene.Draft.Layers.Any(layer => layer.Source == slot) &&
                     !_scene.Applied.Layers.Any(layer => layer.Source == slot)).ToArray())
        {
            await DisposeSourceAsync(slot);
            _occupied.Remove(slot);
            if (_closed) return 0;
        }
        return NextLinkSlot();
    }

    private void ExplainRetainedLinkSlotsFull()
    {
        var message = T("s_ab103fd440");
        _linkConnection.Text = message;
        _vm.ShowToast(message);
    }

    private bool IsRetainedLinkSession(int source) => _links.ContainsKey(source);

    private int[] RetainedLinkSlots() => _links.Keys.ToArray();

    private Task DisposeSourceAsync(int source, bool explicitLinkTeardown = false) =>
        TrackSourceRetirement(DisposeSourceCoreAsync(source, explicitLinkTeardown));

    private async Task DisposeSourceCoreAsync(int source, bool explicitLinkTeardown)
    {
        if (!explicitLinkTeardown && _links.ContainsKey(source)) return;
        InvalidateSource(source);
        if (_imageSnapshots.Remove(source, out var snapshot)) snapshot.Bitmap.Dispose();
        if (_cameras.Remove(source, out var camera)) await camera.DisposeAsync();
        if (_desktops.Remove(source, out var desktop)) await desktop.DisposeAsync();
        if (_links.Remove(source, out var phone))
        {
            await phone.DisposeAsync();
        }
        RefreshPrimaryIngest();
        if (_videos.Remove(source, out var video)) await video.DisposeAsync();
        _linkOwners.TryRemove(source, out _);
        _reservedLinkSlots.Remove(source);
        _linkEndpoints.Remove(source);
        _linkDirectoryIdentities.Remove(source);
        _linkTransportDescriptors.Remove(source);
        _linkReconnectRequiresScan.Remove(source);
        _linkStatus.Remove(source);
        _desktopNames.Remove(source);
        if (_desktops.Count == 0) RestoreOwnCaptureWindows();
    }

    internal static IReadOnlyList<PririliaLinkStudioDirectorySession> GetLinkDirectorySessions(
        MainViewModel vm)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm))
            return Array.Empty<PririliaLinkStudioDirectorySession>();
        var result = new List<PririliaLinkStudioDirectorySession>();
        foreach (var pair in workspace._linkDirectoryIdentities.OrderBy(pair => pair.Key))
        {
            var source = pair.Key;
            if (!workspace._epochs.TryGetValue(source, out var epoch) ||
                !workspace._linkEndpoints.TryGetValue(source, out var endpoint) ||
                !workspace._linkDirectoryIdentities.TryGetValue(source, out var identity))
                continue;
            var target = new PririliaLinkDirectorTarget(source, epoch);
            PririliaLinkConnectionSnapshot? metrics = null;
            if (workspace._links.TryGetValue(source, out var adapter))
                metrics = adapter.PhoneSource.CurrentConnectionMetrics;
            var status = workspace._linkStatus.GetValueOrDefault(source, new(
                AndroidPhoneSourceState.Error, null, null));
            result.Add(new PririliaLinkStudioDirectorySession(
                source, epoch, identity.DeviceId, identity.DeviceName,
                endpoint.Host, endpoint.Port, status,
                status.State == AndroidPhoneSourceState.Streaming &&
                workspace.TryResolveLinkDirectorLayer(target, out _),
                status.State == AndroidPhoneSourceState.Streaming &&
                workspace.TryResolveRetainedLinkTarget(target, out _, out _) &&
                !workspace.TryResolveLinkDirectorLayer(target, out _),
                status.State == AndroidPhoneSourceState.Streaming &&
                adapter?.ControlReady == true &&
                workspace.TryResolveRetainedLinkTarget(target, out _, out _),
                adapter is null ? null :
                    PririliaLinkControlHealthSnapshot.Capture(adapter.PhoneControl),
                workspace._linkReconnectRequiresScan.GetValueOrDefault(source),
                metrics));
        }
        return result;
    }

    internal static async Task<bool> ShowLinkDirectoryControlAsync(
        MainViewModel vm,
        PririliaLinkDirectorTarget target,
        PhoneControlOwner initialMode = PhoneControlOwner.None)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm) ||
            !target.IsValid || workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            !workspace.TryResolveRetainedLinkTarget(target, out var adapter, out _) || !adapter.ControlReady ||
            workspace._linkStatus.GetValueOrDefault(target.Source)?.State !=
                AndroidPhoneSourceState.Streaming)
        {
            return false;
        }
        return await workspace.ShowRetainedLinkPhoneControlAsync(target, initialMode);
    }

    internal static async Task<PririliaLinkDirectorTarget?>
        DisconnectLinkDirectorySourceAsync(MainViewModel vm, PririliaLinkDirectorTarget target)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm) ||
            !target.IsValid || workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            !workspace._linkDirectoryIdentities.ContainsKey(target.Source))
            return null;

        await workspace._singleLinkRouteGate.WaitAsync();
        try
        {
            if (workspace._closed ||
                workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
                !workspace._linkDirectoryIdentities.ContainsKey(target.Source))
                return null;
            // Explicit device removal is a fresh handle on a still-current backend instance,
            // including a Link source that has not yet admitted its first image. Only that
            // confirmed identity may tear down the live receiver; a never-attached pending session
            // and every exact/current handle mismatch still fails closed.
            workspace._links.TryGetValue(target.Source, out var observedAdapter);
            var singleRoute = workspace._singleLinkRoute;
            if (singleRoute is not null && singleRoute.Source == target.Source && singleRoute.Epoch == target.Epoch)
            {
                // A refused presentation exchange leaves ownership with the authenticated controller.
                // Retain its command and adapter so Disconnect can require the normal handoff again.
                if (workspace.HasSingleViewOutputOwner()) return null;
                workspace.DetachSingleLinkProgramUnderGate();
            }
            if (observedAdapter is not null)
            {
                if (!workspace._links.TryGetValue(target.Source, out var adapterAfterDetachment) ||
                    !ReferenceEquals(adapterAfterDetachment, observedAdapter) ||
                    workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch)
                    return null;
                workspace._links.Remove(target.Source);
                workspace.InvalidateSource(target.Source);
                try { await observedAdapter.DisposeAsync(); }
                catch (Exception exception)
                {
                    SelvoNor.Helpers.Logger.Log("Studio",
                        "Explicit Link disconnect cleanup reported a failure exceptionType=" +
                        exception.GetType().Name);
                }
            }
            workspace._linkOwners.TryRemove(target.Source, out _);
            workspace._reservedLinkSlots.Remove(target.Source);
            workspace._linkStatus[target.Source] = new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Error, null, "pririlia_link.disconnected_by_user");
            var epoch = workspace.NewEpoch(target.Source);
            if (vm.IsDirectorMode)
            {
                workspace.ShowDraft();
                workspace.RefreshDraft(select: true);
            }
            workspace.UpdatePhoneControlScope();
            workspace.UpdateSourceButtons();
            return new PririliaLinkDirectorTarget(target.Source, epoch);
        }
        finally
        {
            workspace._singleLinkRouteGate.Release();
        }
    }
}
