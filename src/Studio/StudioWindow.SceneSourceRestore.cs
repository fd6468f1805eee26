/*
 * Reopens one scene layer whose live source has become unavailable, by the layer's kind: link,
 * camera, image file, video file, or desktop/window capture. Links are disposed and handed to
 * AddLinkAsync. Other kinds dispose the old source, take a fresh per-source epoch and build a
 * `current` closure that compares it, so each await that opens something is followed by a check
 * that drops the result if the epoch or workspace moved on. Success stores the source in its
 * per-kind dictionary and `_runtimes` and marks it occupied; failures invalidate the source and
 * show a status.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Windows.Devices.Enumeration;
using Windows.Storage;

namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        /// <summary>
        /// When `applying` is true, the busy guard is bypassed and the draft and button refresh is
        /// left to the caller.
        /// </summary>
        private async Task RestoreSceneSourceAsync(StudioSceneLayer layer, bool applying)
        {
            var workspaceEpoch = CaptureDirectorWorkspaceEpoch();
            // Returns silently on a zero workspace epoch, on a closed window, when busy outside an
            // apply, when the layer has left the draft, or when the source is not flagged
            // unavailable or not restorable.
            if (workspaceEpoch == 0 || (_busy && !applying) || _closed || !_scene.Draft.Layers.Any(x => x.Id == layer.Id) ||
                !SourceUnavailable(layer) || !CanRestoreSceneSource(layer)) return;
            if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
                { ExplainQuota(_scene.Draft.Layers.Length); return; }
            if (layer.Kind == StudioSourceKind.Link)
            {
                // An existing link for this source is reported instead of being added a second
                // time.
                if (_links.ContainsKey(layer.Source)) { _linkConnection.Text = T("s_166ee176ac"); return; }
                _busy = true;
                try { await DisposeSourceAsync(layer.Source, false); }
                finally { _busy = false; }
                // Rechecked after the await because disposal can outlast a workspace change or the
                // layer's removal.
                if (IsDirectorWorkspaceCurrent(workspaceEpoch) && _scene.Draft.Layers.Any(x => x.Id == layer.Id))
                    await AddLinkAsync(layer.Source, layer, null, true);
                return;
            }
            // The caller's busy state is saved so a nested apply keeps it. `epoch` stays 0 until
            // NewEpoch, which the catch below relies on.
            var oldBusy = _busy; _busy = true; ulong epoch = 0;
            try
            {
                try
                {
                    await DisposeSourceAsync(layer.Source, false);
                    if (!IsDirectorWorkspaceCurrent(workspaceEpoch) || !_scene.Draft.Layers.Any(x => x.Id == layer.Id))
                        return;
                    epoch = NewEpoch(layer.Source);
                    // The closure captures `epoch`, so the sources and later checks all test
                    // against the epoch assigned just above.
                    Func<bool> current = () => IsCurrentSource(layer.Source, epoch);
                    if (layer.Kind == StudioSourceKind.Camera)
                    {
                        var cameras = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                        var device = cameras.FirstOrDefault(x => x.Id == layer.Identity);
                        // Throwing here, for a missing device, the primary camera or a device
                        // already held by another camera source, sends control to the catch, which
                        // invalidates the source.
                        if (!current() || device == null || IsPrimaryCamera(device) || _cameras.Values.Any(x => x.DeviceId == device.Id))
                            throw new InvalidOperationException("Source unavailable.");
                        var cameraSource = new StudioCameraSource(layer.Source, device, _session.Fps, epoch, current);
                        try
                        {
                            await cameraSource.StartAsync();
                            // Capacity is checked again because the draft can change while the
                            // camera starts.
                            if (!current() || IsPrimaryCamera(device) || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
                                { await cameraSource.DisposeAsync(); if (current()) ExplainQuota(_scene.Draft.Layers.Length); return; }
                            _cameras[layer.Source] = cameraSource;
                        }
                        catch { await cameraSource.DisposeAsync(); throw; }
                    }
                    else if (layer.Kind == StudioSourceKind.Image)
                    {
                        var bitmap = await LoadImageAsync(
                            await StorageFile.GetFileFromPathAsync(layer.Identity));
                        try
                        {
                            if (!current() || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
                                { if (current()) ExplainQuota(_scene.Draft.Layers.Length); return; }
                            // `pixels` starts empty and is passed by reference to OfferBitmap.
                            var pixels = Array.Empty<byte>(); StudioSession.OfferBitmap(layer.Source, bitmap, epoch, current, ref pixels, true);
                            _runtimes[layer.Source] = new StudioSourceRuntime(layer.Kind, layer.Identity, epoch, layer.RuntimeId);
                            KeepImageSnapshot(layer.Source, bitmap);
                        }
                        finally { bitmap?.Dispose(); }
                    }
                    else if (layer.Kind == StudioSourceKind.VideoFile)
                    {
                        var video = new StudioVideoFileSource();
                        try
                        {
                            await video.StartAsync(layer.Identity, layer.Source, epoch);
                            if (!current()) { await video.DisposeAsync(); return; }
                            _videos[layer.Source] = video;
                        }
                        catch { await video.DisposeAsync(); throw; }
                    }
                    else if (layer.Kind is StudioSourceKind.Desktop or StudioSourceKind.Window)
                    {
                        var item = await PickWindowAsync();
                        // A cancelled picker invalidates the source without throwing, so no "Drop
                        // unavailable" status appears.
                        if (item == null || !current())
                            { if (current()) InvalidateSource(layer.Source); return; }
                        // Own windows are protected before capture starts; the finally block
                        // restores them only once no desktop source remains.
                        ProtectOwnCaptureWindows();
                        var desktop = new StudioDesktopSource();
                        try
                        {
                            await desktop.StartAsync(item, layer.Source, _session.Fps, epoch);
                            if (!current() || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
                                { await desktop.DisposeAsync(); if (current()) ExplainQuota(_scene.Draft.Layers.Length); return; }
                            _desktops[layer.Source] = desktop;
                            _desktopNames[layer.Source] = item.DisplayName;
                        }
                        catch { await desktop.DisposeAsync(); throw; }
                    }
                    else throw new InvalidOperationException("Source adapter unavailable.");
                    // Only reached when a branch completed; every early return skips the runtime
                    // record and occupancy.
                    _runtimes[layer.Source] = new StudioSourceRuntime(layer.Kind, layer.Identity, epoch, layer.RuntimeId);
                    _occupied.Add(layer.Source);
                    if (!applying) { ShowDraft(); RefreshDraft(true); }
                }
                catch
                {
                    // Invalidates only while the stored epoch still matches this attempt, so a
                    // newer restore of the same source is left intact.
                    if (_epochs.GetValueOrDefault(layer.Source) == epoch) InvalidateSource(layer.Source);
                    if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _draftStatus.Text = T("Drop unavailable");
                }
            }
            finally
            {
                // Runs on every path, including early returns, so the busy flag and protected
                // windows never stay set by this call.
                if (_desktops.Count == 0) RestoreOwnCaptureWindows();
                _busy = oldBusy;
                if (!applying && IsDirectorWorkspaceCurrent(workspaceEpoch)) { UpdateSourceButtons(); BuildLayerRows(); }
            }
        }
    }
}
