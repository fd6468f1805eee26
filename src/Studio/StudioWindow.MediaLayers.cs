/*
 * Adds an image or video file as a scene layer. Each handler captures a workspace epoch at the
 * start and rechecks it after every await, so it drops its work if the workspace changed
 * meanwhile. It claims a free source slot, mints a per-source epoch, and hands the media to the
 * session or to a video source. Only then does it mark the slot occupied and add the layer, and it
 * releases the slot if an exception occurs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task AddImageLayerAsync()
    {
        _addSourceFlyout?.Hide();
        long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        // An epoch of zero means no workspace was captured. The busy flag blocks a second add from
        // starting while one is in flight.
        if (workspaceEpoch == 0 || _busy || !_started || _closed) return;
        int source = 0;
        _busy = true;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            // A slot of zero means every slot is occupied.
            if (source == 0) { ExplainOccupiedSlots(); return; }
            var picker = new FileOpenPicker();
            foreach (var extension in new[] { ".png", ".jpg", ".jpeg", ".bmp" }) picker.FileTypeFilter.Add(extension);
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
            var file = await picker.PickSingleFileAsync();
            if (file is null || !IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            using var bitmap = await LoadImageAsync(file);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            // For images, the quota is checked only after the file is chosen and decoded.
            if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
            ulong epoch = NewEpoch(source);
            var ignored = Array.Empty<byte>();
            // The callback lets the session confirm that the slot still belongs to this workspace
            // before it accepts the bitmap.
            StudioSession.OfferBitmap(source, bitmap, epoch, () => CanAcceptSource(source, workspaceEpoch), ref ignored, true);
            // If the workspace changed during the offer, the slot's content is invalidated rather
            // than left behind.
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) { InvalidateSource(source); return; }
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.Image, file.Path, file.Name, false);
            KeepImageSnapshot(source, bitmap);
        }
        catch
        {
            // If no slot was claimed, there is nothing to undo.
            if (source != 0)
            {
                InvalidateSource(source);
                _occupied.Remove(source);
            }
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _status.Text = StudioText.Failed;
        }
        finally
        {
            _busy = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons();
        }
    }

    private async Task AddVideoLayerAsync()
    {
        _addSourceFlyout?.Hide();
        long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        // This handler also tracks _pickerOpen, and it checks the quota before showing the picker.
        if (workspaceEpoch == 0 || _busy || _pickerOpen || !_started || _closed) return;
        if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
        _busy = true;
        _pickerOpen = true;
        int source = 0;
        StudioVideoFileSource? video = null;
        try
        {
            var picker = new FileOpenPicker { FileTypeFilter = { ".mp4", ".mov" } };
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow));
            var file = await picker.PickSingleFileAsync();
            if (file is null || !IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            ulong epoch = NewEpoch(source);
            video = new StudioVideoFileSource();
            await video.StartAsync(file.Path, source, epoch);
            // A changed epoch means the slot was reassigned while the video started. Returning
            // leaves video set, so finally disposes it.
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch) || !CanAddSceneLayer || !_epochs.GetValueOrDefault(source).Equals(epoch)) return;
            _videos[source] = video;
            // Clearing the local hands ownership to _videos, so finally does not dispose it.
            video = null;
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.VideoFile, file.Path, file.Name, false);
        }
        catch
        {
            if (source != 0)
            {
                await DisposeSourceAsync(source, false);
                _occupied.Remove(source);
            }
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _draftStatus.Text = StudioText.Failed;
        }
        finally
        {
            if (video is not null) await video.DisposeAsync();
            _busy = false;
            _pickerOpen = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons();
        }
    }

}
