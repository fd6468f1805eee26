/*
 * Routes one streaming Link source into the studio program output for Single View, and separately
 * runs an "enhanced" mode that mirrors a Link directly into the capture service's mirror sinks.
 * The static entry points act only when the current workspace is open and bound to the caller's
 * view model. They then hand off to instance methods that take `_singleLinkRouteGate` before
 * reading or replacing `_singleLinkRoute`. A route is held as a `SingleLinkProgramLease`, and
 * `_singleLinkRouteGeneration` is bumped on every show and detach so that older leases fail
 * `IsSingleLinkLeaseCurrent`. Detaching restores the applied and draft scenes, the audio routing,
 * the saved preview choice and windowed presentation.
 */
#pragma warning disable SYSLIB1054, CS1591
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.Display;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI.Core;
using WinRT;

namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        internal static bool HasSingleLinkProgramSelection(MainViewModel vm)
        {
            // Reads the static `_current` once into a local, so every check below runs against the
            // same workspace instance.
            var workspace = _current;
            return workspace is not null && !workspace._closed &&
                   workspace._singleLinkOnlyRuntime && workspace._singleLinkRoute is not null &&
                   ReferenceEquals(workspace._vm, vm);
        }

        internal static async Task<bool> ShowLinkDirectorySourceInSingleViewAsync(
            MainViewModel vm, PririliaLinkDirectorTarget target)
        {
            var workspace = _current;
            if (workspace is null || workspace._closed || !ReferenceEquals(workspace._vm, vm)) return false;
            return await workspace.ShowLinkDirectorySourceInSingleViewCoreAsync(target);
        }

        private async Task<bool> ShowLinkDirectorySourceInSingleViewCoreAsync(PririliaLinkDirectorTarget target)
        {
            await _singleLinkRouteGate.WaitAsync();
            try
            {
                // Refuses while any other studio operation is in progress or another owner holds
                // Single View output. The Link must also resolve to a retained target whose status
                // is Streaming.
                if (_closed || !_started || !_singleLinkOnlyRuntime || _vm.IsDirectorMode ||
                    _workspacePreparationPending || _singleLinkTransitionPending || _busy ||
                    _audioBusy || _pickerOpen || _vm.IsMainSourceReplacementBusy ||
                    HasSingleViewOutputOwner() ||
                    !TryResolveRetainedLinkTarget(target, out var link, out var layer) || link is null ||
                    layer is null ||
                    _linkStatus.GetValueOrDefault(target.Source).State !=
                        AndroidPhoneSourceState.Streaming)
                {
                    return false;
                }
                // If the same source, epoch, link instance and route revision are already on
                // screen, nothing is rebuilt.
                var existing = _singleLinkRoute;
                if (existing is not null && existing.Source == target.Source &&
                    existing.Epoch == target.Epoch && ReferenceEquals(existing.Instance, link) &&
                    existing.InstanceRevision == link.RouteRevision && _singleLinkPresentationVisible)
                {
                    return true;
                }
                // An older route is detached before the new one is built. Detaching pushes scenes
                // and touches audio, so the target is resolved again afterwards rather than
                // reusing `link` and `layer`.
                if (_singleLinkRoute is not null) DetachSingleLinkProgramUnderGate();
                if (!TryResolveRetainedLinkTarget(target, out link, out layer) || link is null ||
                    layer is null ||
                    _linkStatus.GetValueOrDefault(target.Source).State !=
                        AndroidPhoneSourceState.Streaming)
                {
                    return false;
                }
                // The program scene holds the applied scene's Source 0 layer plus the Link layer.
                // `Single` throws if the applied scene lacks exactly one Source 0 layer, and that
                // exception is not caught here.
                var draft = StudioSingleLinkProgramScene.Create(
                    _scene.Applied.Layers.Single(candidate => candidate.Source == 0), layer);
                var phoneLayer = draft.Layers.Single(candidate => candidate.Source == target.Source);
                // Taking a new generation here makes any lease built by an earlier call stale at
                // once.
                var generation = Interlocked.Increment(ref _singleLinkRouteGeneration);
                // The display name falls back from the directory identity, to the layer name, to a
                // fixed label. Any of these is skipped when it is null or whitespace.
                var directoryName = _linkDirectoryIdentities
                    .GetValueOrDefault(target.Source).Item2;
                if (string.IsNullOrWhiteSpace(directoryName)) directoryName = layer.Name;
                if (string.IsNullOrWhiteSpace(directoryName)) directoryName = "PRIRILIA Link";
                // The lease saves `_showingCurrent` so that detaching can put the preview back to
                // what it showed before.
                var lease = new SingleLinkProgramLease(
                    target.Source, target.Epoch, link, link.RouteRevision, generation,
                    phoneLayer, draft, directoryName, _showingCurrent);
                _singleLinkRoute = lease;
                // The pending flag is set before the awaits below, so observers notified during
                // the transition see it as in progress rather than visible.
                _singleLinkPresentationPending = true;
                _singleLinkPresentationVisible = false;
                try
                {
                    SetFullscreenPresentation(true);
                    NotifySingleLinkProgramPresentationChanged();
                    ConfirmAppliedReplayRevision(PushScene(draft, true));
                    ConfigureSingleLinkProgramAudio(lease);
                    // A false result means the native program preview never became ready within
                    // its deadline, or the lease went stale first. Both cases are turned into the
                    // exception path.
                    if (!await WaitForSingleLinkProgramPresentAsync(lease))
                    {
                        throw new InvalidOperationException(
                            "Single View Link first presentation did not complete.");
                    }
                    _singleLinkPresentationPending = false;
                    _singleLinkPresentationVisible = true;
                    _showingCurrent = true;
                    _editCanvas.Visibility = Visibility.Collapsed;
                    StudioNative.cc_studio_preview_current(1);
                    RefreshPictureBeautySchedule(true);
                    NotifySingleLinkProgramPresentationChanged();
                    return true;
                }
                catch (Exception ex)
                {
                    // Only the exception type name is logged.
                    Logger.Error("Studio", new InvalidOperationException(ex.GetType().Name),
                        "Single View auxiliary Link presentation failed");
                    // The route is detached only if it is still this lease. A newer lease that
                    // replaced it during the await is left in place.
                    if (ReferenceEquals(_singleLinkRoute, lease)) DetachSingleLinkProgramUnderGate();
                    return false;
                }
            }
            finally
            {
                _singleLinkRouteGate.Release();
            }
        }

        private async Task<bool> WaitForSingleLinkProgramPresentAsync(SingleLinkProgramLease lease)
        {
            // Gives up at once if the main page is missing or unloaded, or the lease is already
            // stale. No native request is made in those cases.
            if (FindMainPage(App.MainWindow?.Content) is not MainPage page || !page.IsLoaded ||
                !IsSingleLinkLeaseCurrent(lease, requireStreaming: true))
            {
                return false;
            }
            // A zero request handle is treated as a failure to start the request.
            var request = StudioNative.cc_studio_request_program_preview();
            if (request == 0) return false;
            var deadline = Stopwatch.StartNew();
            // Polls every 16 ms for up to 2 seconds. The page and lease are checked on each pass,
            // so a detach during the wait ends it with false.
            while (StudioNative.cc_studio_program_preview_ready(request) != 1)
            {
                if (!page.IsLoaded || !IsSingleLinkLeaseCurrent(lease, requireStreaming: true))
                    return false;
                if (deadline.Elapsed > TimeSpan.FromSeconds(2))
                {
                    return false;
                }
                await Task.Delay(16);
            }
            // The lease and readiness are checked once more after the loop, because either could
            // change between the last poll and the return.
            return IsSingleLinkLeaseCurrent(lease, requireStreaming: true) &&
                StudioNative.cc_studio_program_preview_ready(request) == 1;
        }

        private async Task<SingleLinkProgramLease> BeginSingleLinkRecordingStartAsync()
        {
            await _singleLinkRouteGate.WaitAsync();
            try
            {
                // Only one recording start may be pending at a time. It needs a visible route
                // whose lease is still current and streaming.
                if (_singleLinkRecordingStartLease is not null ||
                    _singleLinkRoute is not { } lease ||
                    !_singleLinkPresentationVisible ||
                    !IsSingleLinkLeaseCurrent(lease, requireStreaming: true))
                {
                    return null;
                }
                // The lease is published as the pending recording start until
                // `CompleteSingleLinkRecordingStartAsync` clears it.
                Volatile.Write(ref _singleLinkRecordingStartLease, lease);
                return lease;
            }
            finally
            {
                _singleLinkRouteGate.Release();
            }
        }

        private async Task<StudioLinkSource> CompleteSingleLinkRecordingStartAsync(
            SingleLinkProgramLease lease)
        {
            await _singleLinkRouteGate.WaitAsync();
            try
            {
                // The pending marker is cleared only when it still names this lease, so a
                // different pending start is left untouched.
                if (ReferenceEquals(Volatile.Read(ref _singleLinkRecordingStartLease), lease))
                {
                    Volatile.Write(ref _singleLinkRecordingStartLease, null);
                }
                // Returns the Link instance only when the route still holds this same lease and
                // that lease fails the current-and-streaming check. Otherwise it returns null.
                return _singleLinkRoute is { } current &&
                    ReferenceEquals(current, lease) && !IsSingleLinkLeaseCurrent(current, requireStreaming: true)
                    ? current.Instance
                    : null;
            }
            finally
            {
                _singleLinkRouteGate.Release();
            }
        }
        private bool IsSingleLinkLeaseCurrent(SingleLinkProgramLease lease, bool requireStreaming)
        {
            // A lease stays current only while every piece of state it captured still matches.
            // That covers the workspace mode, the generation, the route reference, the source
            // epoch, the link instance and its route revision, the retained destination, and the
            // runtime epoch and layer.
            if (_closed || !_started || !_singleLinkOnlyRuntime || _vm.IsDirectorMode ||
                lease.Generation != Volatile.Read(ref _singleLinkRouteGeneration) ||
                !ReferenceEquals(_singleLinkRoute, lease) ||
                _epochs.GetValueOrDefault(lease.Source) != lease.Epoch ||
                !_links.TryGetValue(lease.Source, out var link) ||
                !ReferenceEquals(link, lease.Instance) ||
                link.RouteRevision != lease.InstanceRevision || !link.RetainsDestination ||
                !_runtimes.TryGetValue(lease.Source, out var runtime) ||
                runtime.Epoch != lease.Epoch || !runtime.Matches(lease.Layer)) return false;
            // With `requireStreaming` false the Link status is ignored. With true it must be
            // Streaming.
            return !requireStreaming ||
                _linkStatus.GetValueOrDefault(lease.Source).State == AndroidPhoneSourceState.Streaming;
        }

        private void ConfigureSingleLinkProgramAudio(SingleLinkProgramLease lease)
        {
            // Marks program audio as owned by the Single View Link route while the settings below
            // are in force.
            _vm.SetSingleLinkProgramAudioOwned(true);
            // Native channels 0, 1 and 9 keep their mixer gains but are sent to program with the
            // mute argument set, and their monitor is switched off.
            foreach (var source in new[] { 0, 1, 9 })
            {
                StudioNative.cc_studio_audio_config(source, _mixerGains[source], 1);
                StudioNative.cc_studio_monitor_config(source, _mixerGains[source], 0);
            }
            // Every scene layer with audio is muted in program and left off the monitor. Layers
            // are deduplicated by runtime id, and native channels are layer source plus one.
            foreach (var layer in _scene.Draft.Layers.Concat(_scene.Applied.Layers)
                .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId))
            {
                var (gain, mute) = SceneSourceAudio(layer);
                StudioNative.cc_studio_audio_config(layer.Source + 1, gain, 1);
                StudioNative.cc_studio_monitor_config(layer.Source + 1, gain, 0);
            }
            // The routed layer is then set again with its own gain and mute, overriding the
            // blanket mute above. For a Link on source 3 this writes native channel 4.
            var (activeGain, activeMute) = SceneSourceAudio(lease.Layer);
            StudioNative.cc_studio_audio_config(
                lease.Source + 1, activeGain, activeMute ? 1 : 0);
            // The routed layer is monitored only when it is unmuted and `RouteListen` allows it.
            // That same result switches the session's monitor routes.
            var activeListen = !activeMute && RouteListen(lease.Source + 1, lease.Layer);
            StudioNative.cc_studio_monitor_config(
                lease.Source + 1, activeGain, activeListen ? 1 : 0);
            _session.SetMonitorRoutesActive(activeListen, requireDirector: true);
        }

        private void RestoreProgramAudioAfterSingleLink(SingleLinkProgramLease lease)
        {
            // Undoes `ConfigureSingleLinkProgramAudio`: the fixed channels get their saved mixer
            // mutes back.
            foreach (var source in new[] { 0, 1, 9 })
            {
                StudioNative.cc_studio_audio_config(
                    source, _mixerGains[source], _mixerMutes[source] ? 1 : 0);
            }
            // The lease layer is listed first, so its audio is restored even if neither scene
            // still contains it.
            var layers = new[] { lease.Layer }
                .Concat(_scene.Draft.Layers)
                .Concat(_scene.Applied.Layers)
                .Where(StudioSceneAudioPolicy.HasAudio)
                .DistinctBy(layer => layer.RuntimeId)
                .ToArray();
            foreach (var layer in layers)
            {
                var (gain, mute) = SceneSourceAudio(layer);
                // Program audio is written back only for layers whose runtime epoch is non-zero.
                if (RuntimeEpoch(layer) != 0)
                    StudioNative.cc_studio_audio_config(layer.Source + 1, gain, mute ? 1 : 0);
            }
            // Monitor output is turned off for each source once, and `UpdateMonitorRoutes` then
            // rebuilds the monitor routing from current state.
            foreach (var layer in layers.DistinctBy(layer => layer.Source))
            {
                var (gain, _) = SceneSourceAudio(layer);
                StudioNative.cc_studio_monitor_config(layer.Source + 1, gain, 0);
            }
            _vm.SetSingleLinkProgramAudioOwned(false);
            UpdateMonitorRoutes();
        }

        /// <summary>
        /// Every caller here holds `_singleLinkRouteGate` when calling this.
        /// </summary>
        private void DetachSingleLinkProgramUnderGate()
        {
            var lease = _singleLinkRoute;
            if (lease is null) return;
            // Bumping the generation first makes any pending
            // `WaitForSingleLinkProgramPresentAsync` for this lease give up on its next check.
            Interlocked.Increment(ref _singleLinkRouteGeneration);
            _singleLinkPresentationPending = false;
            _singleLinkPresentationVisible = false;
            _singleLinkRoute = null;
            NotifySingleLinkProgramPresentationChanged();
            try
            {
                // The applied scene is pushed back with the same flag used for the Link draft, and
                // its revision is confirmed. The draft scene is then pushed with false.
                ConfirmAppliedReplayRevision(PushScene(_scene.Applied, true));
                PushScene(_scene.Draft, false);
                _showingCurrent = lease.RestoreShowingCurrent;
                StudioNative.cc_studio_preview_current(_showingCurrent ? 1 : 0);
                // Watching the studio program is shown only in director mode while the current
                // view is on.
                _vm.IsWatchingStudioProgram = _vm.IsDirectorMode && _showingCurrent;
            }
            catch (Exception ex)
            {
                Logger.Error("Studio", new InvalidOperationException(ex.GetType().Name),
                    "Program scene restoration after Single View Link failed");
            }
            finally
            {
                // This runs even when scene restoration throws, so audio, fullscreen state and the
                // beauty schedule are always put back once a route existed.
                RestoreProgramAudioAfterSingleLink(lease);
                SetFullscreenPresentation(false);
                RefreshPictureBeautySchedule(true);
                NotifySingleLinkProgramPresentationChanged();
            }
        }

        private async Task ReconcileSingleLinkProgramLeaseAsync(
            StudioLinkSource exactSource)
        {
            // Wraps the core so that failures are logged by type name rather than escaping the
            // returned task.
            try
            {
                await ReconcileSingleLinkProgramLeaseCoreAsync(exactSource);
            }
            catch (Exception e)
            {
                Logger.Error("Studio", new InvalidOperationException(e.GetType().Name),
                    "Single View Link lease reconciliation failed");
            }
        }

        private async Task ReconcileSingleLinkProgramLeaseCoreAsync(
            StudioLinkSource exactSource)
        {
            var stopRecording = false;
            await _singleLinkRouteGate.WaitAsync();
            try
            {
                // Acts only when the route belongs to exactly this Link instance and that lease
                // has stopped being current or streaming.
                if (_singleLinkRoute is not { } lease ||
                    !ReferenceEquals(lease.Instance, exactSource) ||
                    IsSingleLinkLeaseCurrent(lease, requireStreaming: true)) return;
                // The presentation is hidden at once, even when the route itself has to stay for a
                // while longer.
                _singleLinkPresentationPending = false;
                _singleLinkPresentationVisible = false;
                NotifySingleLinkProgramPresentationChanged();
                stopRecording = _session.HasRecording;
                // With an active recording, detaching waits until the recording is stopped. While
                // another owner holds Single View output, the route is not detached here.
                if (!stopRecording && !HasSingleViewOutputOwner())
                    DetachSingleLinkProgramUnderGate();
            }
            finally
            {
                _singleLinkRouteGate.Release();
            }
            // The recording is stopped outside the gate. The route is then checked again under the
            // gate, because it may have changed during the await.
            if (stopRecording)
            {
                await StopRecordingAsync();
                await _singleLinkRouteGate.WaitAsync();
                try
                {
                    if (_singleLinkRoute is { } lease &&
                        ReferenceEquals(lease.Instance, exactSource) && !HasSingleViewOutputOwner())
                        DetachSingleLinkProgramUnderGate();
                }
                finally
                {
                    _singleLinkRouteGate.Release();
                }
            }
        }

        /// <summary>
        /// Output uses the Link scene while a route is held, and the applied scene otherwise.
        /// </summary>
        private StudioScene ProgramSceneForOutput =>
            _singleLinkRoute?.Scene ?? _scene.Applied;

        internal static bool IsSingleLinkEnhanced(MainViewModel vm)
        {
            var workspace = _current;
            // Enhanced means the workspace's enhanced Link exists and is currently mirroring.
            return workspace is not null && !workspace._closed &&
                ReferenceEquals(workspace._vm, vm) && workspace._enhancedLink is { } link &&
                link.IsMirroring;
        }

        internal static async Task<bool> TryShowLinkSourceEnhancedAsync(
            MainViewModel vm, PririliaLinkDirectorTarget target)
        {
            var workspace = _current;
            if (workspace is null || workspace._closed ||
                !ReferenceEquals(workspace._vm, vm)) return false;
            return await workspace.TryShowLinkSourceEnhancedCoreAsync(target);
        }

        internal static async Task StopSingleLinkEnhancedAsync(MainViewModel vm)
        {
            var workspace = _current;
            if (workspace is null || workspace._closed ||
                !ReferenceEquals(workspace._vm, vm)) return;
            await workspace.StopEnhancedLinkAsync(restoreCapture: true);
        }

        private async Task<bool> TryShowLinkSourceEnhancedCoreAsync(PririliaLinkDirectorTarget target)
        {
            // Enhanced mirroring requires non-director mode, the global enhancement setting on,
            // entitlement, no recording of any kind, and the phone source service not running.
            var userState = PreviewVideoEnhancement.CurrentUserState;
            var capture = _vm.CaptureService;
            if (_vm.IsDirectorMode || !userState.GlobalEnabled ||
                !PreviewVideoEnhancement.IsEntitled) return false;
            if (_vm.IsRecording || capture.IsPhoneSourceRecordingActive) return false;
            if (capture.PhoneSourceService.IsRunning) return false;
            if (!TryResolveRetainedLinkTarget(target, out var link, out _) ||
                link is null ||
                _linkStatus.GetValueOrDefault(target.Source).State !=
                    AndroidPhoneSourceState.Streaming ||
                !link.CanMirror) return false;
            // Asking again for a Link that is already mirroring succeeds without reattaching.
            if (ReferenceEquals(_enhancedLink, link) && link.IsMirroring) return true;
            // A previous mirror is stopped without restoring capture, since a new mirror is about
            // to take over the sinks.
            await StopEnhancedLinkAsync(restoreCapture: false);
            // The Single View program route and the enhanced mirror are never kept together. The
            // route is checked again inside the gate before it is detached.
            if (_singleLinkRoute is not null)
            {
                await _singleLinkRouteGate.WaitAsync();
                try
                {
                    if (_singleLinkRoute is not null) DetachSingleLinkProgramUnderGate();
                }
                finally
                {
                    _singleLinkRouteGate.Release();
                }
            }
            try
            {
                // The attach is cancelled after 8 seconds. Any failure, including that timeout,
                // returns false so the caller can fall back to the program view.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(8));
                await link.AttachMirrorAsync(
                    capture.LinkMirrorVideoSink, capture.LinkMirrorAudioSink,
                    timeout.Token);
            }
            catch (Exception ex)
            {
                Logger.Log("LinkMirror", "attach failed, falling back to program view: " +
                    ex.GetType().Name + " " + ex.Message);
                return false;
            }
            _enhancedLink = link;
            // The capture generation is stored so that a later stop only touches sinks belonging
            // to the same capture session.
            _enhancedLinkGeneration = capture.DiagnosticCaptureGeneration;
            link.MirrorEnded += OnEnhancedLinkEnded;
            _vm.ShowToast(L10n.L("win/link/enhanced_single_on"), null);
            return true;
        }

        private void OnEnhancedLinkEnded(
            StudioLinkSource link, StudioLinkSource.MirrorEndReason reason)
        {
            // Unsubscribing first means the handler runs at most once per attach.
            link.MirrorEnded -= OnEnhancedLinkEnded;
            _ = DispatcherQueue.TryEnqueue(async () =>
            {
                // This runs on the dispatcher queue. If another Link became enhanced in the
                // meantime, the event is ignored.
                if (!ReferenceEquals(_enhancedLink, link)) return;
                await StopEnhancedLinkAsync(restoreCapture: true);
                // The ended toast is shown only when the source itself ended the mirror.
                if (reason == StudioLinkSource.MirrorEndReason.SourceEnded)
                    _vm.ShowToast(L10n.L("win/link/enhanced_single_ended"), null);
            });
        }

        private async Task StopEnhancedLinkAsync(bool restoreCapture)
        {
            var link = _enhancedLink;
            if (link is null) return;
            // Clearing the field and the handler before `EndMirror` keeps the Requested end from
            // re-entering `OnEnhancedLinkEnded`, and makes repeat calls return early.
            _enhancedLink = null;
            link.MirrorEnded -= OnEnhancedLinkEnded;
            link.EndMirror(StudioLinkSource.MirrorEndReason.Requested);
            var capture = _vm.CaptureService;
            // The sinks are left alone once the capture session has changed, stopped, or been
            // handed to the phone source service.
            if (!capture.IsPhoneSourceActive ||
                capture.PhoneSourceService.IsRunning ||
                capture.DiagnosticCaptureGeneration != _enhancedLinkGeneration) return;
            try { capture.LinkMirrorVideoSink.Stop(); }
            catch (Exception ex) { Logger.Log("LinkMirror", "stop failed: " + ex.Message); }
            // A failure to stop the audio sink is swallowed without logging.
            try { capture.LinkMirrorAudioSink.Stop(); } catch { }
            // Capture is restarted only when asked for and a video device is selected.
            if (!restoreCapture || _vm.SelectedVideoDevice is null) return;
            // Bounded wait for the RAW capture to unwind before restarting it.
            for (var i = 0; i < 40 && capture.IsPhoneSourceActive; i++)
                await Task.Delay(100);
            // Restart failures are logged, not rethrown.
            try { await _vm.StartCaptureCommand.ExecuteAsync(null); }
            catch (Exception ex) { Logger.Log("LinkMirror", "capture restore failed: " + ex.Message); }
        }
        private void ProtectOwnCaptureWindows()
        {
            // The window list currently holds only the main window. Null entries are skipped.
            foreach (var window in new[] { App.MainWindow })
            {
                if (window == null) continue;
                var handle = WinRT.Interop.WindowNative.GetWindowHandle(window);
                // A handle already recorded keeps its first saved affinity, so that the original
                // value is what gets restored.
                if (_captureAffinities.ContainsKey(handle)) continue;
                // If reading or setting the affinity fails, windows already changed are restored
                // before the exception is thrown. The list is then either fully protected or left
                // as it was.
                if (!StudioDesktopNative.GetWindowDisplayAffinity(handle, out var previous) ||
                    !StudioDesktopNative.SetWindowDisplayAffinity(handle, StudioDesktopNative.WdaExcludeFromCapture))
                {
                    RestoreOwnCaptureWindows();
                    throw new InvalidOperationException("Could not exclude preview windows from screen capture.");
                }
                // The previous affinity is kept per handle for `RestoreOwnCaptureWindows`.
                _captureAffinities[handle] = previous;
            }
        }
    }
}
#pragma warning restore SYSLIB1054, CS1591
