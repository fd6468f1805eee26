/*
 * Reconnects Link sources in the studio workspace, adds them to the Director, queues UI focus or
 * phone-control actions for them, and captures and stops playing videos for a quality change. Each
 * static entry point works on the current workspace (_current) and refuses when it is closed,
 * owned by another view model, or when the target's epoch no longer matches _epochs for its
 * source. The private resolvers stack their checks: descriptor first, then link and runtime, then
 * a single draft layer. Reconnection records the layer to restore before disconnecting, then
 * re-adds the source under the replacement target. Dispatcher-queued actions resolve the target
 * again when they run, because workspace state can change before then.
 */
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
    /// <summary>
    /// Result is true only if the source resolves again afterwards; a stale or outdated target
    /// returns false without disconnecting anything.
    /// </summary>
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
        // SingleOrDefault throws if two draft Link rows for this source share the descriptor's
        // runtime id; a missing row yields null.
        StudioSceneLayer? layer = workspace._scene.Draft.Layers.SingleOrDefault(
            candidate => candidate.Source == target.Source && candidate.Kind ==
                StudioSourceKind.Link && candidate.RuntimeId == descriptor.RuntimeId);
        // The live draft layer is captured before disconnecting so its current settings are the
        // ones restored; the retained descriptor is used only when the layer is absent from the
        // draft.
        StudioSceneLayer restore = layer ?? descriptor;
        PririliaLinkDirectorTarget? replacement = await DisconnectLinkDirectorySourceAsync(vm, target);
        if (replacement is null)
        {
            return false;
        }
        // The last argument tells AddLinkAsync whether the restored layer came from the draft
        // rather than from the retained descriptor.
        await workspace.AddLinkAsync(replacement.Value.Source, restore, endpoint,
            layer is not null);
        // The check uses the epoch now in _epochs, not target.Epoch, because reconnection can
        // advance the source's generation, e.g. a target at epoch 3 must resolve at the stored
        // epoch 4.
        return workspace.TryResolveRetainedLinkTarget(
            new PririliaLinkDirectorTarget(target.Source, workspace._epochs.GetValueOrDefault(
                target.Source)), out _, out _);
    }

    /// <summary>
    /// Same flow as the endpoint variant but passes no endpoint to AddLinkAsync.
    /// </summary>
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
        // Success here only requires that a link exists for the source again; the runtime and
        // epoch are not re-checked.
        return workspace._links.ContainsKey(target.Source);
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
        // In Director mode the source is added directly; otherwise the workspace is reopened with
        // the target.
        if (!vm.IsDirectorMode)
        {
            // Outside Director mode the source is added through a fresh
            // admission, which is refused while another one is pending.
            if (IsApplicationClosing || _modeAdmissionPending)
            {
                return false;
            }
            // True means only that Open was called; the add itself happens later, during that
            // admission.
            Open(vm, directorTarget: target,
                addLinkToDirector: true);
            return true;
        }
        return workspace.TryAddLinkDirectorySourceToDirector(target);
    }

    private bool TryResolveRetainedLinkDescriptor(
        PririliaLinkDirectorTarget target,
        out StudioSceneLayer descriptor)
    {
        // Out values are assigned on every path so false returns compile; callers must ignore them
        // when the result is false.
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

    /// <summary>
    /// Stricter than the descriptor check: the source must also have a link that retains its
    /// destination and a runtime at the target's epoch that matches the retained descriptor.
    /// </summary>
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

    /// <summary>
    /// Finds the single draft Link row that a Director action can act on for this target.
    /// </summary>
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
        // The one Link row must carry the descriptor's runtime id and a runtime epoch equal to the
        // target's; a row with the right id but epoch 2 against a target at epoch 3 is rejected.
        if (candidate is null || candidate.RuntimeId != descriptor.RuntimeId ||
            RuntimeEpoch(candidate) != target.Epoch)
        {
            return false;
        }
        layer = candidate;
        return true;
    }

    /// <summary>
    /// The returned value reports only whether the work was enqueued, not whether focus was moved.
    /// </summary>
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
            // Resolution is repeated after RevealEditingControls and before the source is selected
            // for editing.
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
        // As with focus, the returned bool covers only enqueueing; failures inside the async
        // callback are reported with a toast.
        return DispatcherQueue.TryEnqueue(async () =>
        {
            if (!TryResolveLinkDirectorLayer(target, out _) ||
                !SelectSourceForEditing(target.Source))
            {
                ShowStaleLinkDirectoryTarget(_vm);
                return;
            }
            RevealEditingControls();
            // The phone-control scope is updated after selection and reveal, before the picture
            // phone control is shown for the source.
            UpdatePhoneControlScope();
            if (!await ShowPicturePhoneControlAsync(target.Source))
            {
                ShowStaleLinkDirectoryTarget(_vm);
            }
        });
    }

    /// <summary>
    /// The same localized "source changed" toast is shown for every stale or failed target action.
    /// </summary>
    private static void ShowStaleLinkDirectoryTarget(MainViewModel vm)
    {
        vm.ShowToast(L10n.L("windows/link_hub/source_changed"), null);
    }

    /// <summary>
    /// A snapshot is built only for a video whose source has a runtime and a matching layer, with
    /// applied layers searched before draft ones, and whose status state is 1 to 3; videos in
    /// states outside that range, such as 0 or 4, are dropped by OfType.
    /// </summary>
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

    /// <summary>
    /// Videos are stopped one at a time in snapshot order.
    /// </summary>
    private static async Task SuspendVideosForQualityAsync(
        VideoQualitySnapshot[] snapshots)
    {
        foreach (VideoQualitySnapshot snapshot in snapshots)
        {
            await snapshot.Video.StopForQualityAsync();
            // Stopped is set only after the stop completes, so if a stop throws, that snapshot and
            // every later one keep Stopped false.
            snapshot.Stopped = true;
        }
    }
}
