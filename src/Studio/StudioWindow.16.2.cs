using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using System.Collections.Concurrent;
using Windows.Devices.Enumeration;
using WinRT;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    internal static async Task<bool> ReconnectLinkDirectorySourceAsync(
        MainViewModel vm,
        PririliaLinkDirectorTarget target,
        AndroidPhonePairingEndpoint endpoint)
    {
        StudioWindow? workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) || !target.IsValid ||
            workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            !workspace.TryResolveRetainedLinkDescriptor(target,
                out StudioSceneLayer descriptor))
        {
            return false;
        }
        StudioSceneLayer? layer = workspace._scene.Draft.Layers.SingleOrDefault(
            candidate => candidate.Source == target.Source && candidate.Kind ==
                StudioSourceKind.Link && candidate.RuntimeId == descriptor.RuntimeId);
        StudioSceneLayer restore = layer ?? descriptor;
        PririliaLinkDirectorTarget? replacement = await DisconnectLinkDirectorySourceAsync(vm, target);
        if (replacement is null)
        {
            return false;
        }
        await workspace.AddLinkAsync(replacement.Value.Source, restore, endpoint,
            layer is not null);
        return workspace.TryResolveRetainedLinkTarget(
            new PririliaLinkDirectorTarget(target.Source, workspace._epochs.GetValueOrDefault(
                target.Source)), out _, out _);
    }

    internal static async Task<bool> ReconnectLinkDirectorySourceWithScanAsync(
        MainViewModel vm,
        PririliaLinkDirectorTarget target)
    {
        StudioWindow? workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) || !target.IsValid ||
            workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            !workspace.TryResolveRetainedLinkDescriptor(target,
                out StudioSceneLayer descriptor))
        {
            return false;
        }
        StudioSceneLayer? layer = workspace._scene.Draft.Layers.SingleOrDefault(
            candidate => candidate.Source == target.Source && candidate.Kind ==
                StudioSourceKind.Link && candidate.RuntimeId == descriptor.RuntimeId);
        StudioSceneLayer restore = layer ?? descriptor;
        PririliaLinkDirectorTarget? replacement = await DisconnectLinkDirectorySourceAsync(vm, target);
        if (replacement is null)
        {
            return false;
        }
        await workspace.AddLinkAsync(replacement.Value.Source, restore, null,
            layer is not null);
        return workspace._links.ContainsKey(target.Source);
    }

    internal static bool RemoveRetainedLinkDirectorySource(
        MainViewModel vm, PririliaLinkDirectorTarget target)
    {
        StudioWindow? workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) || !target.IsValid ||
            workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            workspace._links.ContainsKey(target.Source))
        {
            return false;
        }
        if (workspace._scene.Draft.Layers.Any(layer => layer.Source == target.Source))
        {
            workspace._scene.Remove(target.Source);
        }
        workspace._epochs.TryRemove(target.Source, out _);
        workspace._runtimes.Remove(target.Source);
        if (workspace._scene.Applied.Layers.Any(layer => layer.Source == target.Source))
        {
            workspace._occupied.Add(target.Source);
        }
        else
        {
            workspace._occupied.Remove(target.Source);
        }
        workspace._linkOwners.TryRemove(target.Source, out _);
        workspace._reservedLinkSlots.Remove(target.Source);
        workspace._linkEndpoints.Remove(target.Source);
        workspace._linkDirectoryIdentities.Remove(target.Source);
        workspace._linkTransportDescriptors.Remove(target.Source);
        workspace._linkReconnectRequiresScan.Remove(target.Source);
        workspace._linkStatus.Remove(target.Source);
        if (vm.IsDirectorMode)
        {
            workspace.ShowDraft();
            workspace.RefreshDraft(updatePhoneControlScope: true);
        }
        workspace.UpdatePhoneControlScope();
        workspace.UpdateSourceButtons();
        return true;
    }

    internal static void OpenLinkDirectorySource(MainViewModel vm, PririliaLinkDirectorTarget target)
    {
        StudioWindow? workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) ||
            !workspace.TryResolveLinkDirectorLayer(target, out _))
        {
            ShowStaleLinkDirectoryTarget(vm);
            return;
        }
        // Reject while the application closes or another mode admission is
        // still pending.
        if (IsApplicationClosing || _modeAdmissionPending)
        {
            vm.ShowToast(StudioText.Busy, null);
            return;
        }
        Open(vm, startDirector: true, linkDirectoryTarget: target);
    }

    internal static bool AddLinkDirectorySourceToDirector(
        MainViewModel vm, PririliaLinkDirectorTarget target)
    {
        StudioWindow? workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) ||
            !workspace.TryResolveRetainedLinkTarget(target, out _, out _))
        {
            return false;
        }
        if (!vm.IsDirectorMode)
        {
            // Outside Director mode the source is added through a fresh
            // admission, which is refused while another one is pending.
            if (IsApplicationClosing || _modeAdmissionPending)
            {
                return false;
            }
            Open(vm, startDirector: true, linkDirectoryTarget: target,
                collectionSelectionOnly: true);
            return true;
        }
        return workspace.TryAddLinkDirectorySourceToDirector(target);
    }

    private bool TryAddLinkDirectorySourceToDirector(PririliaLinkDirectorTarget target)
    {
        long epoch = CaptureDirectorWorkspaceEpoch();
        if (epoch == 0 ||
            !TryResolveRetainedLinkTarget(target, out _, out StudioSceneLayer? canonicalLayer) ||
            canonicalLayer is null)
        {
            return false;
        }

        // The source is already a unique Link layer of the Draft; nothing to add.
        if (TryResolveLinkDirectorLayer(target, out _))
        {
            return true;
        }
        // Check the layer limit before the Draft is changed.
        if (!CanAddSceneLayer)
        {
            ExplainQuota(_scene.Draft.Layers.Length + 1);
            return false;
        }
        // Validate once more immediately before the single add.
        if (!IsDirectorWorkspaceCurrent(epoch) ||
            !TryResolveRetainedLinkTarget(target, out _, out StudioSceneLayer? layer) ||
            layer is null ||
            _scene.Draft.Layers.Any(candidate => candidate.Source == target.Source))
        {
            return false;
        }

        _scene.Add(layer);
        _selectedSource = target.Source;
        ShowDraft();
        RefreshDraft(updatePhoneControlScope: true);
        UpdateSourceButtons();
        return true;
    }

    private bool TryResolveRetainedLinkDescriptor(
        PririliaLinkDirectorTarget target,
        out StudioSceneLayer descriptor)
    {
        descriptor = null!;
        // A retained generation is valid only while this started workspace
        // still holds its directory identity and transport descriptor.
        if (!target.IsValid || _closed || !_started ||
            _epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            !_linkDirectoryIdentities.ContainsKey(target.Source) ||
            !_linkTransportDescriptors.TryGetValue(
                target.Source, out StudioSceneLayer? retainedDescriptor))
        {
            return false;
        }
        descriptor = retainedDescriptor;
        return true;
    }

    private bool TryResolveRetainedLinkTarget(
        PririliaLinkDirectorTarget target,
        out StudioLinkSource link,
        out StudioSceneLayer descriptor)
    {
        link = null!;
        descriptor = null!;
        // Require the matching runtime and a source that retains its
        // destination.
        if (!TryResolveRetainedLinkDescriptor(target, out StudioSceneLayer? retainedDescriptor) ||
            retainedDescriptor is null ||
            !_links.TryGetValue(target.Source, out StudioLinkSource? source) ||
            !source.RetainsDestination ||
            !_runtimes.TryGetValue(target.Source, out StudioSourceRuntime? runtime) ||
            runtime.Epoch != target.Epoch || !runtime.Matches(retainedDescriptor))
        {
            return false;
        }
        link = source;
        descriptor = retainedDescriptor;
        return true;
    }

    private bool TryResolveLinkDirectorLayer(
        PririliaLinkDirectorTarget target, out StudioSceneLayer layer)
    {
        layer = null!;
        if (!TryResolveRetainedLinkTarget(target,
                out _, out StudioSceneLayer? descriptor) ||
            descriptor is null)
        {
            return false;
        }
        StudioSceneLayer? candidate = null;
        foreach (StudioSceneLayer current in _scene.Draft.Layers)
        {
            if (current.Source != target.Source || current.Kind != StudioSourceKind.Link)
            {
                continue;
            }
            if (candidate is not null)
            {
                // A single source with two Link rows has no unique Director
                // target.
                return false;
            }
            candidate = current;
        }
        if (candidate is null || candidate.RuntimeId != descriptor.RuntimeId ||
            RuntimeEpoch(candidate) != target.Epoch)
        {
            return false;
        }
        layer = candidate;
        return true;
    }

    private bool QueueLinkDirectoryTargetFocus(PririliaLinkDirectorTarget target)
    {
        return DispatcherQueue.TryEnqueue(() =>
        {
            // Re-validate after crossing the dispatcher boundary.
            if (!TryResolveLinkDirectorLayer(target, out _))
            {
                ShowStaleLinkDirectoryTarget(_vm);
                return;
            }
            RevealEditingControls();
            if (!TryResolveLinkDirectorLayer(target, out _) ||
                !SelectSourceForEditing(target.Source))
            {
                ShowStaleLinkDirectoryTarget(_vm);
                return;
            }
            UIElement? component = FindAutomationElement(
                _root, "StudioSelectSource" + target.Source);
            if (component is null)
            {
                // The revealed button may not be materialized yet.
                return;
            }
            component.StartBringIntoView();
            component.Focus(FocusState.Programmatic);
        });
    }

    private bool QueueLinkDirectoryControl(PririliaLinkDirectorTarget target)
    {
        return DispatcherQueue.TryEnqueue(async () =>
        {
            if (!TryResolveLinkDirectorLayer(target, out _) ||
                !SelectSourceForEditing(target.Source))
            {
                ShowStaleLinkDirectoryTarget(_vm);
                return;
            }
            RevealEditingControls();
            UpdatePhoneControlScope();
            if (!await ShowPicturePhoneControlAsync(target.Source))
            {
                ShowStaleLinkDirectoryTarget(_vm);
            }
        });
    }

    private static void ShowStaleLinkDirectoryTarget(MainViewModel vm)
    {
        vm.ShowToast(L10n.L("windows/link_hub/source_changed"), null);
    }

    private void UpdateSourceButtons()
    {
        UpdateDraftAction();
        UpdateCollectionActions();
        UpdatePictureTools(_scene.Draft.Layers.FirstOrDefault(
            layer => layer.Source == _selectedSource));
        bool releasedSlot = _occupied.Any(source =>
            !_scene.Draft.Layers.Any(layer => layer.Source == source) &&
            !_scene.Applied.Layers.Any(layer => layer.Source == source));
        bool canAdd = _started && !_closed && !_busy && !_pickerOpen && CanAddSceneLayer &&
            (NextLayer() != 0 || releasedSlot);
        DeviceInformation? device = _cameraPicker.SelectedItem as DeviceInformation;
        bool reusableCamera = device is not null && _cameras.Any(pair =>
            string.Equals(pair.Value.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase) &&
            !_scene.Draft.Layers.Any(layer => layer.Source == pair.Key));
        _addCamera.IsEnabled = canAdd ||
            (_started && !_closed && !_busy && CanAddSceneLayer && reusableCamera);
        _addImage.IsEnabled = canAdd;
        if (_addVideo is not null)
        {
            _addVideo.IsEnabled = canAdd;
        }
        if (_addDesktop is not null)
        {
            _addDesktop.IsEnabled = canAdd;
        }
        if (_addLink is not null)
        {
            _addLink.IsEnabled = canAdd && _vm.HasPririliaLinkAccess;
        }
        if (_applyDraft is not null)
        {
            _applyDraft.IsEnabled = _started && !_closed && !_busy && !_dragging;
        }
        bool canOffer = CanOfferNewOutput;
        _recordStart.IsEnabled = canOffer &&
            (_session.CanStartRecording ||
                (_session.LiveState != "stopped" && StudioRecordingLifetime.CanStart)) &&
            _vm.StudioCanEnter;
        if (_session.LiveState == "stopped")
        {
            _start.IsEnabled = canOffer && _vm.StudioCanEnter &&
                (_session.CanStartLive || _session.HasRecording);
        }
        QueueIdleSynchronization();
    }

    private void ExplainOccupiedSlots()
    {
        if (!CanAddSceneLayer)
        {
            ExplainQuota(_scene.Draft.Layers.Length + 1);
            return;
        }
        _draftStatus.Text = T("");
    }

    private StudioWindow.VideoQualitySnapshot[] CaptureVideosForQuality()
    {
        return [.. _videos.Select(pair =>
        {
            if (!_runtimes.TryGetValue(pair.Key, out StudioSourceRuntime? owner)) return null;
            StudioSceneLayer? candidate = _scene.Applied.Layers.Concat(_scene.Draft.Layers)
                .FirstOrDefault(layer => layer.Source == pair.Key && owner.Matches(layer));
            StudioVideoStatus status = pair.Value.Status();
            if (candidate is null || status.State is < 1 or > 3) return null;
            return new VideoQualitySnapshot(pair.Key, candidate.Identity, owner,
                status, candidate.VideoLoops, pair.Value);
        }).OfType<VideoQualitySnapshot>()];
    }

    private static async Task SuspendVideosForQualityAsync(
        VideoQualitySnapshot[] snapshots)
    {
        foreach (VideoQualitySnapshot snapshot in snapshots)
        {
            await snapshot.Video.StopForQualityAsync();
            snapshot.Stopped = true;
        }
    }

    private async Task RestoreVideosAfterQualityAsync(VideoQualitySnapshot[] snapshots)
    {
        foreach (VideoQualitySnapshot snapshot in snapshots.Where(
            static value => value.Stopped && !value.Restored))
        {
            if (_closed || !_videos.TryGetValue(snapshot.Source, out StudioVideoFileSource? video) ||
                !ReferenceEquals(video, snapshot.Video) ||
                !_runtimes.TryGetValue(snapshot.Source, out StudioSourceRuntime? current) ||
                current != snapshot.Owner)
            {
                continue;
            }
            ulong epoch = NewEpoch(snapshot.Source);
            _runtimes[snapshot.Source] = snapshot.Owner with { Epoch = epoch };
            if (_scene.Applied.Layers.Any(layer =>
                    layer.Source == snapshot.Source && snapshot.Owner.Matches(layer)))
            {
                _appliedEpochs[snapshot.Source] = epoch;
            }
            ConfirmAppliedReplayRevision(PushScene(_scene.Applied, rejectEnqueueFailure: true));
            PushScene(publishDraft: false);
            try
            {
                await video.RestartAtAsync(snapshot.Path, snapshot.Source, epoch,
                    snapshot.Status, snapshot.Loop);
                snapshot.Restored = true;
            }
            catch
            {
                _runtimes[snapshot.Source] = snapshot.Owner;
                if (_scene.Applied.Layers.Any(
                        layer => snapshot.Owner.Matches(layer)))
                {
                    _appliedEpochs[snapshot.Source] = snapshot.Owner.Epoch;
                }
                throw;
            }
        }
        UpdateVideoControls();
    }

    private Button BuildVideoControls()
    {
        StackPanel panel = new StackPanel { Spacing = 8, MaxWidth = 360 };
        StackPanel buttons = new() { Orientation = Orientation.Horizontal, Spacing = 6 };
        _videoPause = new Button();
        _videoReplay = new Button { Content = T("s_0761263da3") };
        AutomationProperties.SetAutomationId(_videoPause, "StudioVideoPause");
        AutomationProperties.SetAutomationId(_videoReplay, "StudioVideoReplay");
        _videoPause.Click += async (_, _) => await ControlVideoAsync(restart: false);
        _videoReplay.Click += async (_, _) => await ControlVideoAsync(restart: true);
        buttons.Children.Add(_videoPause);
        buttons.Children.Add(_videoReplay);
        panel.Children.Add(buttons);
        panel.Children.Add(_videoState);
        Grid seek = new() { ColumnSpacing = 8 };
        seek.ColumnDefinitions.Add(new ColumnDefinition
        {
            Width = new GridLength(1, GridUnitType.Star)
        });
        seek.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _videoSeekPosition = new NumberBox
        {
            Header = T(""), Minimum = 0, Maximum = 86_400,
            SmallChange = 1, Value = 0
        };
        AutomationProperties.SetAutomationId(_videoSeekPosition, "StudioVideoSeekPosition");
        _videoSeekPosition.GotFocus += (_, _) => _videoSeekEditing = true;
        _videoSeekPosition.LostFocus += (_, _) => _videoSeekEditing = false;
        _videoSeekPosition.ValueChanged += (_, _) =>
        {
            if (!_syncingVideo) _videoSeekDirty = true;
        };
        _videoSeekButton = new Button
        {
            Content = T(""), VerticalAlignment = VerticalAlignment.Bottom
        };
        AutomationProperties.SetAutomationId(_videoSeekButton, "StudioVideoSeek");
        _videoSeekButton.Click += async (_, _) => await SeekVideoAsync();
        Grid.SetColumn(_videoSeekButton, 1);
        seek.Children.Add(_videoSeekPosition);
        seek.Children.Add(_videoSeekButton);
        panel.Children.Add(seek);
        _videoLoop = new ToggleSwitch { Header = T("") };
        AutomationProperties.SetAutomationId(_videoLoop, "StudioVideoLoop");
        _videoLoop.Toggled += (_, _) =>
        {
            if (_syncingVideo || _busy || _closed ||
                _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource)
                    is not { Kind: StudioSourceKind.VideoFile, Locked: false } current)
            {
                return;
            }
            ShowDraft();
            _scene.Update(current with { VideoLoops = _videoLoop.IsOn });
            RefreshDraft(updatePhoneControlScope: true);
        };
        panel.Children.Add(_videoLoop);
        panel.Children.Add(new TextBlock
        {
            Text = T(""),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        });
        _videoControls = new Button
        {
            Content = T("s_25edadb487"),
            Flyout = new Flyout { Content = panel },
            Visibility = Visibility.Collapsed
        };
        AutomationProperties.SetAutomationId(_videoControls, "StudioVideoControls");
        return _videoControls;
    }
}
