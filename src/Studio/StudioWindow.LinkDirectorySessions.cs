/*
 * Static entry points act on the Pririlia Link directory rows of the single current studio
 * workspace (`_current`). Each one first checks that the workspace is open, belongs to the
 * caller's view model and, where a target is passed, that the target's epoch still matches the
 * source's current epoch. Row state is spread across per-source dictionaries keyed by the source
 * definition (epochs, endpoints, identities, statuses, live links, owners), so every action reads
 * or clears several of them together. Disconnect runs under `_singleLinkRouteGate` and issues a
 * fresh epoch, which makes older targets stale; Remove then accepts only a source with no live
 * link. Instance helpers add a retained Link source to the draft scene, recompute button
 * enablement and restart videos that were stopped for a quality change.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Devices.Enumeration;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using static SelvoNor.Helpers.L10n;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    /// <summary>
    /// Returns an empty list when there is no current workspace, it is closed or it belongs to
    /// another view model. A definition gets a row only when it has an identity, an epoch and an
    /// endpoint; any missing piece skips it silently.
    /// </summary>
    internal static IReadOnlyList<PririliaLinkStudioDirectorySession> GetLinkDirectorySessions(
        MainViewModel vm)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm))
            return [];
        // Ordering by key keeps the row order stable between calls, and the array copy fixes the
        // set of definitions walked below.
        var ordered = workspace._linkDirectoryIdentities.OrderBy(pair => pair.Key).ToArray();
        var sessions = new List<PririliaLinkStudioDirectorySession>();
        foreach (var pair in ordered)
        {
            var definition = pair.Key;
            if (workspace._epochs.TryGetValue(definition, out var epoch) &&
                workspace._linkEndpoints.TryGetValue(definition, out var endpoint) &&
                workspace._linkDirectoryIdentities.TryGetValue(definition, out var identity))
            {
                var target = new PririliaLinkDirectorTarget(definition, epoch);
                // Metrics and the control health snapshot come only from a live link in `_links`,
                // so a row for a disconnected source reports null for both.
                var metrics = workspace._links.TryGetValue(
                    definition,
                    out var metricSource)
                    ? metricSource.PhoneSource.CurrentConnectionMetrics
                    : null;
                // A source with no recorded status is shown as Error, which makes all three
                // Streaming-gated flags below false.
                var status = workspace._linkStatus.GetValueOrDefault(definition) ??
                    new AndroidPhoneSourceStatus(
                        AndroidPhoneSourceState.Error,
                        null,
                        null,
                        AndroidPhoneSourceTransport.PririliaLink,
                        AndroidPhoneAudioState.Unknown,
                        false);
                // The three flags mean: the source is streaming and already placed as a director
                // layer; it is streaming with a retained target but not yet on a layer, so it can
                // be added; and it is streaming with its control channel ready, so control can be
                // shown. The first two can never both be true.
                sessions.Add(new PririliaLinkStudioDirectorySession(
                    definition,
                    epoch,
                    identity.Id,
                    identity.Name,
                    endpoint.Host,
                    endpoint.Port,
                    status,
                    status.State == AndroidPhoneSourceState.Streaming &&
                        workspace.TryResolveLinkDirectorLayer(target, out _),
                    status.State == AndroidPhoneSourceState.Streaming &&
                        workspace.TryResolveRetainedLinkTarget(
                            target,
                            out _,
                            out _) &&
                        !workspace.TryResolveLinkDirectorLayer(target, out _),
                    status.State == AndroidPhoneSourceState.Streaming &&
                        metricSource?.ControlReady == true &&
                        workspace.TryResolveRetainedLinkTarget(
                            target,
                            out _,
                            out _),
                    metricSource is null
                        ? null
                        : PririliaLinkControlHealthSnapshot.Capture(
                            metricSource.PhoneControl),
                    workspace._linkReconnectRequiresScan.GetValueOrDefault(definition),
                    metrics));
            }
        }
        return sessions;
    }

    /// <summary>
    /// Returns false for a stale or foreign target. A source with no epoch entry compares as the
    /// default value, so a target for a removed source fails unless its epoch equals that default.
    /// </summary>
    internal static async Task<bool> ShowLinkDirectoryControlAsync(
        MainViewModel vm,
        PririliaLinkDirectorTarget target,
        PhoneControlOwner initialMode = PhoneControlOwner.None)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) ||
            !target.IsValid ||
            workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch)
        {
            return false;
        }

        // These are the same conditions as the row's control flag, checked again because the row
        // snapshot the caller holds may be out of date.
        if (!workspace.TryResolveRetainedLinkTarget(
                target,
                out var link,
                out _) ||
            !link.ControlReady ||
            workspace._linkStatus.GetValueOrDefault(target.Source).State !=
                AndroidPhoneSourceState.Streaming)
            return false;
        return await workspace.ShowRetainedLinkPhoneControlAsync(
            target,
            initialMode);
    }

    /// <summary>
    /// On success, returns the same source with a new epoch, which the caller needs for a later
    /// Remove. Returns null on any stale or refused state and leaves the row unchanged.
    /// </summary>
    internal static async Task<PririliaLinkDirectorTarget?> DisconnectLinkDirectorySourceAsync(
        MainViewModel vm,
        PririliaLinkDirectorTarget target)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) ||
            !target.IsValid ||
            workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            !workspace._linkDirectoryIdentities.ContainsKey(target.Source))
        {
            return null;
        }

        // Serializes this work with other single-link route changes. The gate is released in the
        // `finally` block on every path.
        await workspace._singleLinkRouteGate.WaitAsync();
        try
        {
            // State may have changed while waiting for the gate, so the pre-checks are repeated
            // before anything is mutated.
            if (workspace._closed ||
                workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
                !workspace._linkDirectoryIdentities.ContainsKey(target.Source))
            {
                return null;
            }

            // The live link may already be gone, for example after an earlier disconnect. In that
            // case only ownership, status and the epoch are reset below.
            workspace._links.TryGetValue(target.Source, out var link);

            // WHY: Exit Program detaches before enforcing its return shortcut.
            // The administrative disconnect can proceed only after every
            // process-wide Program owner has released ownership; failing closed
            // never leaves a stale row connected beside a live Program decoder.
            if (workspace._singleLinkRoute is { } program &&
                program.Source == target.Source && program.Epoch == target.Epoch)
            {
                // An active single-view output owner refuses the whole disconnect and returns null
                // before anything is detached.
                if (workspace.HasSingleViewOutputOwner()) return null;
                workspace.DetachSingleLinkProgramUnderGate();
            }

            if (link is not null)
            {
                // Detaching the Program route may have swapped or removed the link or advanced the
                // epoch; any such change aborts the disconnect instead of disposing a different
                // link.
                if (!workspace._links.TryGetValue(target.Source, out var currentLink) ||
                    !ReferenceEquals(currentLink, link) ||
                    workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch)
                {
                    return null;
                }

                // WHY: Administrative disconnect removes only the live source.
                // It keeps the Director or Link hub open and leaves the exact
                // row definition available until its descriptively named
                // Remove action is invoked. The source invalidation precedes
                // disposal so admitted receiver callbacks cannot republish
                // after control has been surrendered.
                workspace._links.Remove(target.Source);
                workspace.InvalidateSource(target.Source);
                // A disposal failure is logged by exception type only, and the disconnect still
                // completes.
                try { await link.DisposeAsync(); }
                catch (Exception exception)
                {
                    Logger.Log(
                        "Studio",
                        "Explicit Link disconnect cleanup reported a failure " +
                        $"exceptionType={exception.GetType().Name}");
                }
            }
            // Ownership and the reserved slot are released whether or not a live link existed.
            workspace._linkOwners.TryRemove(target.Source, out _);
            workspace._reservedLinkSlots.Remove(target.Source);
            // WHY: Keep the reviewed identity but record a stopped status with
            // no endpoint or receiver diagnostics. A miss can then touch only
            // the currently trusted address and still cannot mint authority.
            workspace._linkStatus[target.Source] = new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Error,
                null,
                "pririlia_link.disconnected_by_user",
                AndroidPhoneSourceTransport.PririliaLink,
                AndroidPhoneAudioState.Unknown,
                false);
            // The new epoch invalidates every target handed out before, including the one passed
            // in.
            var epoch = workspace.NewEpoch(target.Source);
            // In Director mode the draft is redrawn so the row's layer reflects the stopped
            // source.
            if (vm.IsDirectorMode)
            {
                workspace.ShowDraft();
                workspace.RefreshDraft(true);
            }
            workspace.UpdatePhoneControlScope();
            workspace.UpdateSourceButtons();
            return new PririliaLinkDirectorTarget(target.Source, epoch);
        }
        finally { workspace._singleLinkRouteGate.Release(); }
    }

    /// <summary>
    /// Forgets the inert reviewed identity and all retained status for
    /// one exact administratively stopped Link row. This is reached only
    /// through the separate explicit Remove action; it never removes a
    /// layer that already has live or retained routing authority.
    /// </summary>
    internal static bool RemoveRetainedLinkDirectorySource(
        MainViewModel vm,
        PririliaLinkDirectorTarget target)
    {
        // Refuses while a live link is still registered, so a row must be disconnected first; the
        // target must carry the epoch that disconnect returned.
        var workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) ||
            !target.IsValid ||
            workspace._epochs.GetValueOrDefault(target.Source) != target.Epoch ||
            workspace._links.ContainsKey(target.Source))
            return false;
        // Only the draft scene layer is removed here; the applied scene is left as it is.
        if (workspace._scene.Draft.Layers.Any(layer =>
                layer.Source == target.Source))
        {
            workspace._scene.Remove(target.Source);
        }
        workspace._epochs.TryRemove(target.Source, out _);
        workspace._runtimes.Remove(target.Source);
        // A source still shown in the applied scene keeps its slot marked occupied until the next
        // apply; otherwise the slot is freed.
        if (workspace._scene.Applied.Layers.Any(layer => layer.Source == target.Source))
        {
            workspace._occupied.Add(target.Source);
        }
        else workspace._occupied.Remove(target.Source);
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
            workspace.RefreshDraft(true);
        }
        workspace.UpdatePhoneControlScope();
        workspace.UpdateSourceButtons();
        return true;
    }

    /// <summary>
    /// The target must resolve to an existing director layer. Otherwise the stale-target notice is
    /// shown; while the app is closing or a mode change is pending, a busy toast is shown instead
    /// and `Open` is not called.
    /// </summary>
    internal static void OpenLinkDirectorySource(
        MainViewModel vm,
        PririliaLinkDirectorTarget target)
    {
        var workspace = _current;
        if (workspace is null || workspace._closed ||
            !ReferenceEquals(workspace._vm, vm) ||
            !workspace.TryResolveLinkDirectorLayer(target, out _))
        {
            ShowStaleLinkDirectoryTarget(vm);
            return;
        }
        if (IsApplicationClosing || _modeAdmissionPending)
        {
            vm.ShowToast(StudioText.Busy);
            return;
        }
        Open(vm, true, target);
    }

    private bool TryAddLinkDirectorySourceToDirector(
        PririliaLinkDirectorTarget target)
    {
        // An epoch of 0 means there is no Director workspace to add to.
        var epoch = CaptureDirectorWorkspaceEpoch();
        if (epoch == 0L ||
            !TryResolveRetainedLinkTarget(target, out _, out var descriptor) ||
            descriptor is null) return false;
        // A source that is already a director layer counts as success without adding a second
        // layer.
        if (TryResolveLinkDirectorLayer(target, out _)) return true;
        if (!CanAddSceneLayer)
        {
            ExplainQuota(_scene.Draft.Layers.Length + 1);
            return false;
        }
        // The workspace epoch and the target are checked again, and an existing draft layer for
        // the source blocks the add, so a source never gets two draft layers.
        if (!IsDirectorWorkspaceCurrent(epoch) ||
            !TryResolveRetainedLinkTarget(target, out _, out descriptor) ||
            descriptor is null ||
            _scene.Draft.Layers.Any(layer => layer.Source == target.Source)) return false;
        _scene.Add(descriptor);
        // The new layer becomes the selection, so the picture tools refreshed below act on it.
        _selectedSource = target.Source;
        ShowDraft();
        RefreshDraft(true);
        UpdateSourceButtons();
        return true;
    }

    private void UpdateSourceButtons()
    {
        UpdateDraftAction();
        UpdateCollectionActions();
        UpdatePictureTools(_scene.Draft.Layers.FirstOrDefault(
            layer => layer.Source == _selectedSource));
        // An occupied slot can be reused only when its source is in neither the draft nor the
        // applied scene.
        var canAddOccupiedPicture = _occupied.Any(source =>
            !_scene.Draft.Layers.Any(layer => layer.Source == source) &&
            !_scene.Applied.Layers.Any(layer => layer.Source == source));
        // Adding a picture needs scene quota and either a free layer slot from `NextLayer`
        // (nonzero) or a reusable occupied slot.
        var canUsePicture = _started && !_closed && !_busy && !_pickerOpen &&
            CanAddSceneLayer && (NextLayer() != 0 || canAddOccupiedPicture);
        var selectedCamera = (_cameraPicker.SelectedItem as DeviceInformation)?.Id;
        // The camera device id is matched case-insensitively against known camera sources that are
        // absent from the draft. Such a camera reuses its own source, so it stays addable even
        // when `canUsePicture` is false, for example while the picker is open.
        var selectedCameraUnused = selectedCamera is not null &&
            _cameras.Any(pair =>
                string.Equals(pair.Value.DeviceId, selectedCamera,
                    StringComparison.OrdinalIgnoreCase) &&
                !_scene.Draft.Layers.Any(layer => layer.Source == pair.Key));
        _addCamera.IsEnabled = canUsePicture ||
            (_started && !_closed && !_busy && CanAddSceneLayer && selectedCameraUnused);
        _addImage.IsEnabled = canUsePicture;
        if (_addVideo is not null) _addVideo.IsEnabled = canUsePicture;
        if (_addDesktop is not null) _addDesktop.IsEnabled = canUsePicture;
        if (_addLink is not null) _addLink.IsEnabled = canUsePicture &&
            _vm.HasPririliaLinkAccess;
        if (_applyDraft is not null)
        {
            _applyDraft.IsEnabled = _started && !_closed && !_busy && !_dragging;
        }
        var canCreate = CanOfferNewOutput;
        // Recording can start when the session allows it directly, or when live output is running
        // and the recording lifetime allows a start.
        _recordStart.IsEnabled = canCreate &&
            (_session.CanStartRecording ||
             (_session.LiveState != "stopped" && StudioRecordingLifetime.CanStart)) &&
            _vm.StudioCanEnter;
        // Start is recomputed only while live is stopped; otherwise its current enabled state is
        // left untouched.
        if (_session.LiveState == "stopped")
        {
            _start.IsEnabled = canCreate && _vm.StudioCanEnter &&
                (_session.CanStartLive || _session.HasRecording);
        }
        QueueIdleSynchronization();
    }

    private void ExplainOccupiedSlots()
    {
        // Without quota, the quota explanation replaces the fit hint.
        if (!CanAddSceneLayer)
        {
            ExplainQuota(_scene.Draft.Layers.Length + 1);
            return;
        }
        _draftStatus.Text = T("mode/add/fit");
    }

    private async Task RestoreVideosAfterQualityAsync(
        StudioWindow.VideoQualitySnapshot[] snapshots)
    {
        // Only snapshots that were stopped and are not yet restored are processed, so a later call
        // can finish a partly completed batch.
        foreach (var snapshot in snapshots.Where(item => item.Stopped && !item.Restored))
        {
            // A snapshot is skipped when the workspace has closed or the video player or runtime
            // owner changed after the snapshot was taken.
            if (_closed || !_videos.TryGetValue(snapshot.Source, out var video) ||
                !ReferenceEquals(video, snapshot.Video) ||
                !_runtimes.TryGetValue(snapshot.Source, out var owner) ||
                owner != snapshot.Owner)
            {
                continue;
            }
            // The restarted video gets a fresh epoch, which is recorded in the runtime owner and,
            // when an applied layer matches that owner, in `_appliedEpochs` before both scenes are
            // pushed.
            var epoch = NewEpoch(snapshot.Source);
            _runtimes[snapshot.Source] = snapshot.Owner with { Epoch = epoch };
            if (_scene.Applied.Layers.Any(layer => layer.Source == snapshot.Source &&
                    snapshot.Owner.Matches(layer)))
            {
                _appliedEpochs[snapshot.Source] = epoch;
            }
            ConfirmAppliedReplayRevision(PushScene(_scene.Applied, true));
            PushScene(false);
            try
            {
                await video.RestartAtAsync(snapshot.Path, snapshot.Source, epoch,
                    snapshot.Status, snapshot.Loop);
                snapshot.Restored = true;
            }
            catch
            {
                // On a failed restart the previous owner and applied epoch are put back and the
                // exception propagates, so later snapshots stay unrestored.
                _runtimes[snapshot.Source] = snapshot.Owner;
                if (_scene.Applied.Layers.Any(layer => snapshot.Owner.Matches(layer)))
                    _appliedEpochs[snapshot.Source] = snapshot.Owner.Epoch;
                throw;
            }
        }
        // This is reached only when every restart succeeded, because an exception skips it.
        UpdateVideoControls();
    }
}
