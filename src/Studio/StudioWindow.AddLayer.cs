/*
 * Restores a scene layer's live source when the draft still lists it but reports its source
 * unavailable. A link is handed to AddLinkAsync; a camera, image, video file, window or desktop
 * has its old source disposed, gets a new epoch and is started again. The director workspace epoch
 * taken at entry is checked again after each await, so a workspace change during start-up discards
 * the result. Capacity against the view model's creation allowance is checked before and again
 * after starting. The _busy flag is raised for the work and put back to its earlier value, and
 * applying lets a scene apply run while already busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Sentry;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
  private async Task AddLayerAsync(StudioSceneLayer layer, bool applying)
  {
    // Zero means no director workspace is open. Later checks compare this value to tell whether
    // the workspace changed while an await was pending.
    long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
    if (workspaceEpoch == 0 || (_busy && !applying) || _closed
      || !_scene.Draft.Layers.Any(x => x.Source == layer.Source)
      || !SourceUnavailable(layer) || !CanRestoreSceneSource(layer)) return;
    if (!StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance)) { ExplainQuota(_scene.Draft.Layers.Length); return; }
    if (layer.Kind == StudioSourceKind.Link)
    {
      // A link that already has a connection is not added a second time. The message goes to the
      // link connection status instead.
      if (_links.ContainsKey(layer.Source)) { _linkConnection.Text = T("s_166ee176ac"); return; }
      // Busy is raised only around the disposal and is restored before AddLinkAsync runs.
      bool wasBusy = _busy; _busy = true;
      try { await DisposeSourceAsync(layer.Source, false); }
      finally { _busy = wasBusy; }
      if (!IsDirectorWorkspaceCurrent(workspaceEpoch) ||
          !_scene.Draft.Layers.Any(x => x.Source == layer.Source)) return;
      await AddLinkAsync(layer.Source, layer, null, true);
      return;
    }
    // The earlier busy state is saved so that the finally puts it back, including when a scene
    // apply was already busy.
    bool previous = _busy; _busy = true; ulong epoch = 0;
    try
    {
      await DisposeSourceAsync(layer.Source, false);
      if (!IsDirectorWorkspaceCurrent(workspaceEpoch) ||
          !_scene.Draft.Layers.Any(x => x.Source == layer.Source)) return;
      // The catch below invalidates the source only while this epoch is still the one recorded for
      // it.
      epoch = NewEpoch(layer.Source);
      if (layer.Kind == StudioSourceKind.Camera)
      {
        DeviceInformationCollection devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
        DeviceInformation? device = devices.FirstOrDefault(x => x.Id == layer.Identity);
        // Fails when the device is gone, is the primary camera, or is already open as another
        // studio camera. The throw is handled by the outer catch.
        if (!IsDirectorWorkspaceCurrent(workspaceEpoch) ||
            device == null || IsPrimaryCamera(device) ||
            _cameras.Values.Any(x => string.Equals(x.DeviceId, device.Id))) throw new InvalidOperationException("Source unavailable.");
        var source = new StudioCameraSource(layer.Source, device, _session.Fps, epoch,
          () => IsDirectorWorkspaceCurrent(workspaceEpoch));
        try
        {
          await source.StartAsync();
          // The workspace, the primary camera and capacity can all change while the camera starts,
          // so they are checked again before the source is kept.
          if (!IsDirectorWorkspaceCurrent(workspaceEpoch) || IsPrimaryCamera(device) ||
              !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
          {
            await source.DisposeAsync();
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) ExplainQuota(_scene.Draft.Layers.Length);
            return;
          }
          _cameras[layer.Source] = source;
        }
        catch (Exception ex)
        {
          await source.DisposeAsync();
          // The half-started source is disposed first, then the exception is rethrown with its
          // original stack so that the outer catch invalidates the source.
          ExceptionDispatchInfo.Capture(ex).Throw();
        }
      }
      else if (layer.Kind == StudioSourceKind.Image)
      {
        SoftwareBitmap bmp = await LoadImageAsync(await StorageFile.GetFileFromPathAsync(layer.Identity));
        try
        {
          if (!IsDirectorWorkspaceCurrent(workspaceEpoch) ||
              !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
          {
            if (IsDirectorWorkspaceCurrent(workspaceEpoch))
              ExplainQuota(_scene.Draft.Layers.Length);
            return;
          }
          // Each still gets a new empty scratch buffer, which OfferBitmap sizes to width × height
          // × 4 bytes; for example, 1920 × 1080 gives 8,294,400.
          byte[] still = [];
          StudioSession.OfferBitmap(layer.Source, bmp, epoch, () => IsDirectorWorkspaceCurrent(workspaceEpoch), ref still, true);
          _runtimes[layer.Source] = new StudioSourceRuntime(
            layer.Kind, layer.Identity, epoch, layer.RuntimeId);
          KeepImageSnapshot(layer.Source, bmp);
        }
        finally { bmp?.Dispose(); }
      }
      else if (layer.Kind == StudioSourceKind.VideoFile)
      {
        var source = new StudioVideoFileSource();
        try
        {
          await source.StartAsync(layer.Identity, layer.Source, epoch);
          if (!IsDirectorWorkspaceCurrent(workspaceEpoch))
          { await source.DisposeAsync(); return; }
          _videos[layer.Source] = source;
        }
        catch (Exception ex)
        {
          await source.DisposeAsync();
          ExceptionDispatchInfo.Capture(ex).Throw();
        }
      }
      else if (layer.Kind is StudioSourceKind.Window or StudioSourceKind.Desktop)
      {
        GraphicsCaptureItem? item = await PickWindowAsync();
        if (item == null || !IsDirectorWorkspaceCurrent(workspaceEpoch))
        {
          // A cancelled pick invalidates the source only if the workspace is still the same.
          if (IsDirectorWorkspaceCurrent(workspaceEpoch))
            InvalidateSource(layer.Source);
          return;
        }
        // Own windows are protected before capture starts. The outer finally restores them once no
        // desktop source remains.
        ProtectOwnCaptureWindows();
        var source = new StudioDesktopSource();
        try
        {
          await source.StartAsync(item, layer.Source, _session.Fps, epoch);
          if (!IsDirectorWorkspaceCurrent(workspaceEpoch) ||
              !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance))
          {
            await source.DisposeAsync();
            if (IsDirectorWorkspaceCurrent(workspaceEpoch))
              ExplainQuota(_scene.Draft.Layers.Length);
            return;
          }
          _desktops[layer.Source] = source;
          _desktopNames[layer.Source] = item.DisplayName;
        }
        catch (Exception ex)
        {
          await source.DisposeAsync();
          ExceptionDispatchInfo.Capture(ex).Throw();
        }
      }
      else throw new InvalidOperationException("Source adapter unavailable.");
      // Every non-link kind reaches this point; the image branch has already stored the same
      // runtime before keeping its snapshot.
      _runtimes[layer.Source] = new StudioSourceRuntime(
        layer.Kind, layer.Identity, epoch, layer.RuntimeId);
      _occupied.Add(layer.Source);
      if (!applying) { ShowDraft(); RefreshDraft(true); }
    }
    catch
    {
      // A newer attempt on the same source has a different epoch, so it is left alone. Exceptions
      // stop here and do not reach the caller.
      if (_epochs.GetValueOrDefault(layer.Source) == epoch) InvalidateSource(layer.Source);
      if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _draftStatus.Text = T("");
    }
    finally { if (_desktops.Count == 0) RestoreOwnCaptureWindows(); _busy = previous; if (!applying && IsDirectorWorkspaceCurrent(workspaceEpoch)) { UpdateSourceButtons(); BuildLayerRows(); } }
  }
}
