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
    private bool IsSingleLinkLeaseCurrent(SingleLinkProgramLease lease, bool requireStreaming)
    {
        if (_closed || !_started || !_singleLinkOnlyRuntime || _vm.IsDirectorMode ||
            lease.Generation != Volatile.Read(ref _singleLinkRouteGeneration) ||
            !ReferenceEquals(_singleLinkRoute, lease) ||
            _epochs.GetValueOrDefault(lease.Source) != lease.Epoch ||
            !_links.TryGetValue(lease.Source, out var exact) ||
            !ReferenceEquals(exact, lease.Instance) || exact.RouteRevision != lease.InstanceRevision ||
            !exact.RetainsDestination || !_runtimes.TryGetValue(lease.Source, out var runtime) ||
            runtime.Epoch != lease.Epoch || !runtime.Matches(lease.Layer))
        {
            return false;
        }
        return !requireStreaming || _linkStatus.GetValueOrDefault(lease.Source).State ==
               AndroidPhoneSourceState.Streaming;
    }

    private void ConfigureSingleLinkProgramAudio(SingleLinkProgramLease lease)
    {
        _vm.SetSingleLinkProgramAudioOwned(true);
        foreach (var bus in new[] { 0, 1, 9 })
        {
            StudioNative.cc_studio_audio_config(bus, _mixerGains[bus], 1);
            StudioNative.cc_studio_monitor_config(bus, _mixerGains[bus], 0);
        }
        foreach (var layer in _scene.Draft.Layers.Concat(_scene.Applied.Layers)
                     .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId))
        {
            var audio = SceneSourceAudio(layer);
            StudioNative.cc_studio_audio_config(layer.Source + 1, audio.Gain, 1);
            StudioNative.cc_studio_monitor_config(layer.Source + 1, audio.Gain, 0);
        }
        var selectedAudio = SceneSourceAudio(lease.Layer);
        StudioNative.cc_studio_audio_config(lease.Source + 1, selectedAudio.Gain,
            selectedAudio.Mute ? 1 : 0);
        var listen = !selectedAudio.Mute && RouteListen(lease.Source + 1, lease.Layer);
        StudioNative.cc_studio_monitor_config(lease.Source + 1, selectedAudio.Gain, listen ? 1 : 0);
        _session!.SetMonitorRoutesActive(listen, true);
    }

    private void RestoreProgramAudioAfterSingleLink(SingleLinkProgramLease lease)
    {
        foreach (var bus in new[] { 0, 1, 9 })
        {
            StudioNative.cc_studio_audio_config(bus, _mixerGains[bus], _mixerMutes[bus] ? 1 : 0);
        }
        var retainedLayers = new[] { lease.Layer }.Concat(_scene.Draft.Layers).Concat(_scene.Applied.Layers)
            .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId).ToArray();
        foreach (var layer in retainedLayers)
        {
            var audio = SceneSourceAudio(layer);
            if (RuntimeEpoch(layer) != 0)
            {
                StudioNative.cc_studio_audio_config(layer.Source + 1, audio.Gain, audio.Mute ? 1 : 0);
            }
        }
        foreach (var layer in retainedLayers.DistinctBy(layer => layer.Source))
        {
            var audio = SceneSourceAudio(layer);
            StudioNative.cc_studio_monitor_config(layer.Source + 1, audio.Gain, 0);
        }
        _vm.SetSingleLinkProgramAudioOwned(false);
        UpdateMonitorRoutes();
    }

    private void DetachSingleLinkProgramUnderGate()
    {
        var lease = _singleLinkRoute;
        if (lease is null) return;
        // Invalidate the exact lease before restoring or publishing the retained program.
        // A delayed worker, runtime, decoder, encoder or presentation callback cannot pass its
        // generation guard once the same retired epoch is later restored as the owner.
        Interlocked.Increment(ref _singleLinkRouteGeneration);
        _singleLinkPresentationPending = false;
        _singleLinkPresentationVisible = false;
        _singleLinkRoute = null;
        NotifySingleLinkProgramPresentationChanged();
        try
        {
            // Fence the applied graph first, then publish the owner-changing draft.
            ConfirmAppliedReplayRevision(PushScene(_scene.Applied, true));
            PushScene(_scene.Draft, admitEdges: false);
            _showingCurrent = lease.RestoreShowingCurrent;
            StudioNative.cc_studio_preview_current(_showingCurrent ? 1 : 0);
            _vm.IsWatchingStudioProgram = _vm.IsDirectorMode && _showingCurrent;
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", new InvalidOperationException(ex.GetType().Name),
                "Program scene restoration after Single View Link failed");
        }
        finally
        {
            RestoreProgramAudioAfterSingleLink(lease);
            SetFullscreenPresentation(false);
            RefreshPictureBeautySchedule(immediate: true);
            NotifySingleLinkProgramPresentationChanged();
        }
    }

    private void NotifySingleLinkProgramPresentationChanged()
    {
        UpdatePhoneControlScope();
        if (FindMainPage(App.MainWindow?.Content) is MainPage page)
        {
            page.RefreshSingleLinkProgramPresentation();
        }
    }

    private void QueueSingleLinkProgramLeaseReconciliation(StudioLinkSource exactSource)
    {
        // Auth callbacks must not wait on GUI draining or recording finalization. This owns the
        // already-attached lease (never the replaceable draft adapter).
        _ = ReconcileSingleLinkProgramLeaseAsync(exactSource);
    }

    private async Task ReconcileSingleLinkProgramLeaseAsync(StudioLinkSource exactSource)
    {
        try { await ReconcileSingleLinkProgramLeaseCoreAsync(exactSource); }
        catch (Exception ex)
        {
            Logger.Error("Studio", new InvalidOperationException(ex.GetType().Name),
                "Single View Link lease reconciliation failed");
        }
    }

    private async Task ReconcileSingleLinkProgramLeaseCoreAsync(StudioLinkSource exactSource)
    {
        var recordingLease = false;
        await _singleLinkRouteGate.WaitAsync();
        try
        {
            var lease = _singleLinkRoute;
            if (lease is null || !ReferenceEquals(lease.Instance, exactSource) ||
                IsSingleLinkLeaseCurrent(lease, requireStreaming: true)) return;
            _singleLinkPresentationPending = false;
            _singleLinkPresentationVisible = false;
            NotifySingleLinkProgramPresentationChanged();
            recordingLease = _session.HasRecording;
            if (!recordingLease && !HasSingleViewOutputOwner())
            {
                DetachSingleLinkProgramUnderGate();
            }
        }
        finally { _singleLinkRouteGate.Release(); }
        if (!recordingLease) return;

        // StopRecordingAsync drains the recorder, so it runs outside the route gate.
        await StopRecordingAsync(continueSessionProperties: true);
        await _singleLinkRouteGate.WaitAsync();
        try
        {
            var lease = _singleLinkRoute;
            if (lease is not null && ReferenceEquals(lease.Instance, exactSource) &&
                !HasSingleViewOutputOwner())
            {
                DetachSingleLinkProgramUnderGate();
            }
        }
        finally { _singleLinkRouteGate.Release(); }
    }

    private StudioScene ProgramSceneForOutput => _singleLinkRoute?.Scene ?? _scene.Applied;

    private bool SingleLinkProgramOutputIsCurrent()
    {
        var lease = _singleLinkRoute;
        return lease is not null && _singleLinkPresentationVisible &&
               IsSingleLinkLeaseCurrent(lease, requireStreaming: true) &&
               WindowsCreationAllowance.Admits(0, 1, _vm.CreationAllowance.Pictures, 8);
    }

    private void BuildSourceControls(StackPanel controls)
    {
        _addVideo = new Button { Content = T("s_13674210ba") };
        AutomationProperties.SetAutomationId(_addVideo, "StudioAddVideo");
        _addVideo.Click += async (_, _) => await AddVideoAsync();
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

    private void ProtectOwnCaptureWindows()
    {
        foreach (var window in new[] { (Window?)App.MainWindow })
        {
            if (window is null) continue;
            var handle = WindowNative.GetWindowHandle(window);
            if (_captureAffinities.ContainsKey(handle)) continue;
            if (!StudioDesktopNative.GetWindowDisplayAffinity(handle, out var previous) ||
                !StudioDesktopNative.SetWindowDisplayAffinity(handle,
                    StudioDesktopNative.WDA_EXCLUDEFROMCAPTURE))
            {
                RestoreOwnCaptureWindows();
                throw new InvalidOperationException("Could not exclude preview windows from screen capture.");
            }
            _captureAffinities[handle] = previous;
        }
    }

    private void RestoreOwnCaptureWindows()
    {
        // Only restore windows that still carry our exclusion state.
        foreach (var affinity in _captureAffinities)
        {
            if (StudioDesktopNative.GetWindowDisplayAffinity(affinity.Key, out var current) &&
                current == StudioDesktopNative.WDA_EXCLUDEFROMCAPTURE)
            {
                StudioDesktopNative.SetWindowDisplayAffinity(affinity.Key, affinity.Value);
            }
        }
        _captureAffinities.Clear();
    }

    private async Task AddDesktopAsync()
    {
        _addSourceFlyout?.Hide();
        var workspace = CaptureDirectorWorkspaceEpoch();
        if (workspace == 0 || _busy || !_started || _closed) return;
        _busy = true;
        int source = 0;
        StudioDesktopSource? adapter = null;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspace)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            var item = await PickDesktopAsync();
            if (item is null || !IsDirectorWorkspaceCurrent(workspace)) return;
            ProtectOwnCaptureWindows();
            var epoch = NewEpoch(source);
            adapter = new StudioDesktopSource();
            await adapter.StartAsync(item, source, _session!.Fps, epoch);
            if (!IsDirectorWorkspaceCurrent(workspace) || !CanAddSceneLayer ||
                _epochs.GetValueOrDefault(source) != epoch)
            {
                InvalidateSource(source);
                if (IsDirectorWorkspaceCurrent(workspace)) ExplainQuota(_scene.Draft.Layers.Length + 1);
                return;
            }
            _desktops[source] = adapter;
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
            if (_desktops.Count == 0) RestoreOwnCaptureWindows();
            _busy = false;
            if (IsDirectorWorkspaceCurrent(workspace)) UpdateSourceButtons();
        }
    }

    private async Task<bool> AddLinkAsync(int reconnectSource = 0, StudioSceneLayer? expectedRestore = null,
        AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null, bool addToCurrentScene = true)
    {
        _addSourceFlyout?.Hide();
        var workspace = CaptureLinkWorkspaceEpoch(addToCurrentScene);
        if (workspace == 0 || _busy || _pickerOpen || !_started || _closed ||
            !_vm.HasPririliaLinkAccess || XamlRoot is null) return false;
        _pickerOpen = true;
        var source = reconnectSource;
        var owner = Guid.NewGuid();
        ulong epoch = 0;
        var accepted = false;
        try
        {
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
                if (!IsLinkWorkspaceCurrent(workspace, addToCurrentScene) ||
                    duplicate == ContentDialogResult.None) return false;
                if (duplicate == ContentDialogResult.Primary)
                {
                    if (!_vm.StudioHasConnectedPrimaryLink || _vm.CurrentStudioPrimaryDescriptor().Identity !=
                        linked.Identity)
                    {
                        _vm.ShowToast(PictureText("stale"));
                        return false;
                    }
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
            if (!IsLinkWorkspaceCurrent(workspace, addToCurrentScene) ||
                _links.ContainsKey(source)) return false;
            // A missing exact restore identity fails closed before any pairing UI can arm.
            if (reconnectSource != 0 && expectedRestore is null) return false;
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
                trustedReconnectEndpoint, expedited: !addToCurrentScene && reconnectSource == 0 &&
                    expectedRestore is null);
            await DialogHelper.ShowAsync(dialog);
            return dialog.PrimaryUsbSetupRequested;
        }
        finally
        {
            _reservedLinkSlots.Remove(source);
            if (!accepted && source != 0 &&
                _linkOwners.TryRemove(new KeyValuePair<int, Guid>(source, owner)))
            {
                // Dynamic loss may have armed this exact lease before its dialog disposed.
                // No selectable source was committed, so disarm it on every terminal path.
                InvalidateSource(source);
                if (expectedRestore is null) _occupied.Remove(source);
                else NewEpoch(source);
            }
            _pickerOpen = false;
            if (IsLinkWorkspaceCurrent(workspace, addToCurrentScene))
            {
                UpdateSourceButtons();
                if (addToCurrentScene) QueueIdleSynchronization();
            }
        }
    }
}
