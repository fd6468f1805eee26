/*
 * Dials a Link receiver from either a pairing code with a profile or a secure invitation with a
 * resolved identity. After the dial it records the receiver in the per-source tables only if the
 * caller's owner, epoch and workspace snapshots still hold, and then returns a lease whose
 * callback undoes that install. `_links`, `_linkStatus`, `_occupied`, `_linkEndpoints`,
 * `_linkOwners` and `_epochs` are shared with other studio code, and `_busy` keeps a second add
 * from starting while a dial is pending. `FreeRetainedLinkSlotAsync` returns a free auxiliary
 * slot, disposing idle occupied slots that no scene uses if none is free.
 */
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
using SelvoNor.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    /// <summary>
    /// Returns null for every refused precondition, lost race or exception, and returns a lease
    /// only after commit. Once the lease exists it owns the adapter; on every other path the
    /// finally block disposes it.
    /// </summary>
    private async Task<PririliaLinkQuickPairRouteLease> AddProductionReceiverAsync(
        string host, int port, string code, PririliaLinkPendingProfile profile,
        long destinationGeneration, int source, Guid owner, ulong epoch, long workspaceEpoch,
        StudioSceneLayer expectedRestore, CancellationToken cancellationToken,
        PririliaLinkSecureInvitation secureInvitation = null,
        PririliaLinkQuickPairResolvedIdentity secureIdentity = null,
        bool addToCurrentScene = true)
    {
        // The owner and epoch must still equal the caller's snapshot, and a source that already
        // has an adapter in `_links` is refused rather than replaced.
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
        // A restore also needs capacity admission and that exact layer instance, not just an
        // equal-id layer, still in the draft.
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
        // The two modes exclude each other: the code path needs a profile and no resolved
        // identity, and the secure path needs the reverse.
        if (secureInvitation is null)
        {
            if (profile is null || secureIdentity is not null) return null;
        }
        else
        {
            // Revalidate the secure invitation and its resolved identity.
            try
            {
                // Any exception from validation, whatever its type, becomes a plain null result.
                secureInvitation.Validate();
            }
            catch { return null; }
            // The invitation's host must match the parsed address's canonical text exactly
            // (ordinal), and its port must equal the requested port.
            if (!string.Equals(secureInvitation.Host, address.ToString(), StringComparison.Ordinal) ||
                secureInvitation.Port != port || profile is not null || secureIdentity is null)
                return null;
            // Normalize the resolved identity against the invitation before dialing.
            secureIdentity = PririliaLinkQuickPairSecureBootstrap.NormalizeResolvedIdentity(
                secureInvitation.ToUriString(), secureIdentity);
        }
        var service = _vm.CaptureService.PhoneSourceService;
        // Refuses an endpoint the phone source service is already running against; the host
        // comparison here ignores case.
        if (service.IsRunning && string.Equals(service.PririliaLinkHost,
                address.ToString(), StringComparison.OrdinalIgnoreCase) &&
            service.PririliaLinkPort == port)
        { _linkConnection.Text = T("s_329924c522"); return null; }
        // Another slot already holding the same address and port blocks this one, while the slot's
        // own earlier endpoint does not.
        if (_linkEndpoints.Any(pair => pair.Key != source &&
                pair.Value.Item1 == address.ToString() && pair.Value.Item2 == port))
            return null;
        // Set before the first await so a concurrent add sees `_busy` and returns at the top
        // guard; the finally block always clears it.
        _busy = true;
        StudioLinkSource adapter = null;
        try
        {
            // A restore reuses the saved identity; a new link gets a 32-hex-digit GUID string
            // without hyphens.
            var identity = expectedRestore?.Identity ?? Guid.NewGuid().ToString("N");
            // A restored layer keeps its audio settings; new links use the
            // mixer entry or the default.
            (float volume, bool muted) audio = restoreSceneLayer ? SceneSourceAudio(expectedRestore) :
                _sourceMixer.GetValueOrDefault(identity, (1, false));
            // The native audio config is addressed one above the slot number, so source 0 uses 1
            // and source 3 uses 4.
            StudioNative.cc_studio_audio_config(source + 1, audio.volume, audio.muted ? 1 : 0);
            // The adapter polls this predicate, which turns false once the window closes, access
            // is lost, or the slot's epoch moves past this call's epoch.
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
            // Keeps the real instance for the status handler and the lease, because `adapter` is
            // set to null once the lease takes ownership.
            var attached = adapter;
            // Status events are marshalled to the dispatcher and ignored unless this adapter is
            // still the one in `_links`, so a superseded adapter cannot overwrite the slot's
            // status.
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
            // Cancellation raised here goes to the catch block, which removes the placeholder
            // status set next.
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
            // The draft may change during the await, so quota is checked again: a restore needs
            // its layer still present, and a new layer needs room.
            bool quotaExceeded = addToCurrentScene &&
                (restoreSceneLayer ? !_scene.Draft.Layers.Contains(expectedRestore) :
                    !CanAddSceneLayer);
            // Every snapshot is checked again after the dial, because the owner, epoch or
            // workspace can change while it runs.
            bool committed = IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene) &&
                !cancellationToken.IsCancellationRequested &&
                _linkOwners.GetValueOrDefault(source) == owner &&
                _epochs.GetValueOrDefault(source) == epoch &&
                !quotaExceeded;
            if (!committed)
            {
                InvalidateSource(source);
                // Passes the count the scene would reach: with 4 layers a new link reports 5,
                // while a restore reports 4.
                if (quotaExceeded && IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene))
                    ExplainQuota(_scene.Draft.Layers.Length + (!restoreSceneLayer ? 1 : 0));
                return null;
            }
            // Recorded in `_links` first so the status handler, which checks `_links`, accepts
            // events from this adapter.
            _links[source] = adapter;
            // Publish that this process owns an Android INGEST only after the
            // receiver has committed.
            StudioSession.SetPrimaryIngest(true);
            _linkStatus[source] = adapter.CurrentStatus; _occupied.Add(source);
            _linkEndpoints[source] = (address.ToString(), port);
            // The display identity comes from the secure identity first, then the profile with its
            // name trimmed, then a fixed label with an empty device id.
            _linkDirectoryIdentities[source] = secureIdentity is not null
                ? (secureIdentity.DeviceId, secureIdentity.DeviceName)
                : profile is null
                    ? (string.Empty, "PRIRILIA Link")
                    : (profile.DeviceId, string.IsNullOrWhiteSpace(profile.DeviceName) ? "PRIRILIA Link" : profile.DeviceName.Trim());
            // Only links opened from a secure invitation are flagged here.
            _linkReconnectRequiresScan[source] = secureInvitation is not null;
            // The slot is now occupied for real, so its reservation is released.
            _reservedLinkSlots.Remove(source);
            if (expectedRestore is null)
            {
                var name = secureIdentity?.DeviceName ?? profile?.DeviceName ?? "PRIRILIA Link";
                if (addToCurrentScene)
                {
                    AddSceneLayer(source, StudioSourceKind.Link, identity, name);
                    // `Single` throws unless exactly one Link layer uses this source; that
                    // exception runs the catch cleanup.
                    _linkTransportDescriptors[source] = _scene.Draft.Layers.Single(layer =>
                        layer.Source == source && layer.Kind == StudioSourceKind.Link);
                }
                else AddRetainedLinkTransport(source, identity, name);
                RefreshRuntimeDisplayNames();
            }
            else
            {
                _linkTransportDescriptors[source] = expectedRestore;
                // A restore rebuilds the runtime with the saved runtime id but this call's epoch.
                _runtimes[source] = new StudioSourceRuntime(
                    expectedRestore.Kind, expectedRestore.Identity, epoch,
                    expectedRestore.RuntimeId);
                // Only a restore into the scene while in director mode reopens and refreshes the
                // draft.
                if (restoreSceneLayer && _vm.IsDirectorMode) { ShowDraft(); RefreshDraft(true); }
            }
            _linkConnection.Text = _linkStatus.TryGetValue(source, out var linkStatus)
                ? LinkStateLabel(linkStatus) : T("");
            // The lease stays valid while owner and epoch match and the adapter still retains its
            // destination; its rollback targets this exact adapter.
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
            // Also cleans up after failures that occurred after commit; for nonzero slots it
            // advances the epoch, and only when not restoring does it release occupancy.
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
            // Non-null here only when the lease was never created.
            if (adapter is not null) await adapter.DisposeAsync();
            _busy = false; if (IsLinkWorkspaceCurrent(workspaceEpoch, addToCurrentScene)) UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Runs the undo on the dispatcher and completes only after disposal finishes. If the
    /// dispatcher refuses the work, it completes at once without undoing anything.
    /// </summary>
    private ValueTask RollbackProductionReceiverAsync(
        int source, Guid owner, ulong epoch, StudioLinkSource exactSource,
        StudioSceneLayer expectedRestore, bool addToCurrentScene)
    {
        // Asynchronous continuations keep awaiters from running inline inside the dispatcher
        // callback.
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!DispatcherQueue.TryEnqueue(() =>
        {
            // Tears down only if this caller still owns the slot at the same epoch and `_links`
            // holds the very adapter from the lease.
            bool ownsDestination =
                _linkOwners.GetValueOrDefault(source) == owner &&
                _epochs.GetValueOrDefault(source) == epoch &&
                exactSource is not null && _links.TryGetValue(source, out var current) &&
                ReferenceEquals(current, exactSource);
            bool restoreMissing = expectedRestore is not null &&
                !_scene.Draft.Layers.Contains(expectedRestore);
            // Recorded before disposal so the branches below can tell a newly added scene layer
            // from a retained transport.
            bool installedLayer = expectedRestore is null &&
                _scene.Draft.Layers.Any(layer => layer.Source == source && layer.Kind == StudioSourceKind.Link);
            var removed = ownsDestination && exactSource is not null
                ? DisposeSourceCoreAsync(source, true) : Task.CompletedTask;
            if (ownsDestination)
            {
                // A new epoch makes the adapter's liveness predicate and any older lease checks
                // fail.
                NewEpoch(source);
                // Removes the owner entry only while it still maps to this owner, using the
                // key-value form of `TryRemove`.
                _linkOwners.TryRemove(new(source, owner));
                // Three outcomes: a newly added scene layer is removed; a retained transport has
                // its tables cleared; a restore whose layer vanished is put back hidden.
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
            // Completes the returned task on the thread pool once disposal ends, whether disposal
            // succeeded or failed.
            _ = removed.ContinueWith(_ => completion.TrySetResult(),
                CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        })) completion.TrySetResult();
        return new(completion.Task);
    }

    /// <summary>
    /// Returns a usable auxiliary slot number, or 0 when none can be freed or the window closed.
    /// </summary>
    private async Task<int> FreeRetainedLinkSlotAsync()
    {
        int free = NextAuxiliarySlot();
        if (free != 0) return free;
        // Frees only slots that are unreserved, not retained, and unused by both the draft and the
        // applied scene. The array snapshot is needed because the loop removes entries from
        // `_occupied`.
        foreach (var occupied in _occupied.Where(slot => !_reservedLinkSlots.Contains(slot) &&
            !IsRetainedLinkSession(slot) &&
            !_scene.Draft.Layers.Any(layer => layer.Source == slot) &&
            !_scene.Applied.Layers.Any(layer => layer.Source == slot)).ToArray())
        {
            await DisposeSourceAsync(occupied);
            _occupied.Remove(occupied);
            // Disposal awaits, so the window may close between slots; it then stops and returns 0.
            if (_closed) return 0;
        }
        return NextAuxiliarySlot();
    }

    private void ExplainRetainedLinkSlotsFull()
    {
        // The same message goes to the connection label and to a toast.
        var message = T("s_ab103fd440");
        _linkConnection.Text = message;
        _vm.ShowToast(message, null);
    }
}
