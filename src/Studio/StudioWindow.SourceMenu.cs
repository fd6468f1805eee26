/*
 * Replaces the source behind one draft layer with a newly chosen camera, image, desktop window or
 * video file, started in a free slot between 1 and 7. SourceMenuOpeningAsync reserves a slot, asks
 * the user for an input of the layer's kind, starts it, and polls for up to three seconds for a
 * first frame. Only then does it swap in a new layer pointing at that slot. Per-slot epochs act as
 * cancellation: the predicate handed to each source turns true once the window closes or the slot
 * gets a newer epoch. Failures before commit restore the draft if it was already edited and
 * release the reserved slot.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task SourceMenuOpeningAsync(int source)
    {
        // Ignored while closed, not started, dragging, or while another operation or picker holds
        // _busy.
        if (_closed || _busy || _dragging || !_started) return;
        var original = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == source);
        // Slot 0 is never replaced, and a layer must currently use the requested source.
        if (original == null || source == 0) return;
        if (HasOutputActivity)
        {
            _draftStatus.Text = T("s_ceef4d7747"); return;
        }
        // Takes the lowest slot that is unoccupied and has no live camera, desktop or video. For
        // example, with 1 and 2 occupied and a closed camera in 3, slot 3 is chosen.
        // FirstOrDefault yields 0 when none qualify.
        var slot = Enumerable.Range(1, 7).FirstOrDefault(candidate =>
            !_occupied.Contains(candidate) && (!_cameras.TryGetValue(candidate, out var c) || c.Closed) && (!_desktops.TryGetValue(candidate, out var d) || d.Closed) && (!_videos.TryGetValue(candidate, out var v) || v.Closed));
        if (slot == 0) { _draftStatus.Text = T(""); return; }
        // Both flags stay set until the finally block, so re-entry is refused for the whole
        // pick-and-start sequence.
        _busy = true; _pickerOpen = true;
        StudioCameraSource? camera = null;
        StudioDesktopSource? desktop = null;
        StudioVideoFileSource? videoFile = null;
        SoftwareBitmap? imageSnapshot = null;
        bool replaced = false, sceneChanged = false;
        // Snapshot used by the catch block to roll the scene back.
        var draftBackup = _scene.Draft.Copy();
        var identity = original.Identity;
        var name = original.Name;
        try
        {
            if (original.Kind == StudioSourceKind.Camera)
            {
                var devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                // Devices whose Id equals the empty Guid string are left out of the picker.
                var choices = devices.Where(device => device.Id != Guid.Empty.ToString()).ToArray();
                var picker = new ComboBox { ItemsSource = choices, DisplayMemberPath = nameof(DeviceInformation.Name), SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
                // Cancel, no selection or a close during the dialog returns early, and finally
                // then releases the reserved slot.
                if (await DialogHelper.ShowAsync(new ContentDialog { XamlRoot = XamlRoot, Title = T(""), Content = picker, PrimaryButtonText = T(""), CloseButtonText = T("") }, null) != ContentDialogResult.Primary || picker.SelectedItem is not DeviceInformation device || _closed) return;
                if (string.Equals(device.Id, original.Identity, StringComparison.OrdinalIgnoreCase)) return;
                // A device already running in any slot cannot be opened twice.
                if (_cameras.Values.Any(existing => existing.DeviceId == device.Id)) { _draftStatus.Text = T("s_bf79136637"); return; }
                var epoch = NewEpoch(slot);
                // The predicate reports this camera as stale once the window closes or
                // NewEpoch(slot) is called again.
                camera = new StudioCameraSource(slot, device, _session!.Fps, epoch, () => _closed || _epochs.GetValueOrDefault(slot) != epoch);
                await camera.StartAsync();
                // Polls every 50 ms, giving up after 3000 ms without a frame.
                long deadline = Environment.TickCount64 + 3000;
                while (!_closed && camera.LastFrame == 0 && Environment.TickCount64 < deadline)
                    await Task.Delay(50);
                // Throwing leaves camera non-null, so finally disposes it. Using the primary
                // camera device is also treated as failure.
                if (_closed || camera.LastFrame == 0 || IsPrimaryCamera(device))
                    throw new InvalidOperationException("Replacement camera did not produce an independent frame.");
                // Ownership moves to _cameras; clearing the local stops finally from disposing the
                // running camera.
                identity = device.Id; name = device.Name; _cameras[slot] = camera; camera = null;
            }
            else if (original.Kind == StudioSourceKind.Image)
            {
                var picker = new FileOpenPicker();
                foreach (var extension in new[] { ".png", ".jpg", ".jpeg", ".bmp" }) picker.FileTypeFilter.Add(extension);
                InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow!));
                var file = await picker.PickSingleFileAsync();
                if (file == null || _closed) return;
                using var loaded = await LoadImageAsync(file);
                if (_closed) return;
                // The loaded bitmap is disposed at the end of this block, so a copy is kept for
                // TakeImageSnapshot after commit.
                imageSnapshot = SoftwareBitmap.Copy(loaded);
                var epoch = NewEpoch(slot);
                var snapshotBytes = Array.Empty<byte>();
                // Hands the image to the session tagged with the slot's epoch, using the same
                // staleness predicate as the other sources.
                StudioSession.OfferBitmap(slot, loaded, epoch, () => _closed || _epochs.GetValueOrDefault(slot) != epoch, ref snapshotBytes, true);
                identity = file.Path; name = file.Name;
            }
            else if (original.Kind is StudioSourceKind.Desktop)
            {
                var selected = await PickWindowAsync();
                if (selected == null || _closed) return;
                ProtectOwnCaptureWindows();
                var epoch = NewEpoch(slot);
                desktop = new StudioDesktopSource();
                await desktop.StartAsync(selected, slot, _session!.Fps, epoch);
                if (_closed) return;
                long deadline = Environment.TickCount64 + 3000;
                // Waiting also ends early once the state leaves 0 or 1. Success below requires a
                // frame and a state of exactly 1.
                while (!_closed && desktop.Status().Offered == 0 && desktop.Status().State is 0 or 1 && Environment.TickCount64 < deadline)
                    await Task.Delay(50);
                if (_closed || desktop.Status().Offered == 0 || desktop.Status().State != 1)
                    throw new InvalidOperationException("Replacement desktop did not produce a frame.");
                _desktops[slot] = desktop; desktop = null;
                _desktopNames[slot] = selected.DisplayName;
                // The desktop layer gets a new random identity rather than one taken from the
                // window.
                identity = Guid.NewGuid().ToString("N"); name = selected.DisplayName;
            }
            else if (original.Kind == StudioSourceKind.VideoFile)
            {
                var picker = new FileOpenPicker { FileTypeFilter = { ".mp4", ".mov" } };
                InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(App.MainWindow!));
                var file = await picker.PickSingleFileAsync();
                if (file == null || _closed) return;
                var epoch = NewEpoch(slot);
                videoFile = new StudioVideoFileSource();
                await videoFile.StartAsync(file.Path, slot, epoch);
                long deadline = Environment.TickCount64 + 3000;
                // Waits only while the state is 1; any frame, a state change or the 3000 ms
                // deadline ends the loop.
                while (!_closed && videoFile.Status().VideoFrames == 0 && videoFile.Status().State == 1 && Environment.TickCount64 < deadline)
                    await Task.Delay(50);
                if (_closed || videoFile.Status().VideoFrames == 0 || videoFile.Status().State == 4)
                    throw new InvalidOperationException("Replacement video did not produce a frame.");
                _videos[slot] = videoFile; videoFile = null;
                identity = file.Path; name = file.Name;
            }
            else return;
            // Everything may have changed during the awaits, so closing, output activity or
            // removal of the layer aborts before the scene is touched.
            if (_closed || HasOutputActivity || !_scene.Draft.Layers.Any(layer => layer.Source == source)) return;
            // The record copy keeps all other layer settings. Control characters are stripped and
            // the name is capped at 128 characters, so "Cam\tA" becomes "CamA".
            var replacement = original with
            {
                Id = Guid.NewGuid(),
                Source = slot,
                Identity = identity,
                Name = new string(name.Where(value => !char.IsControl(value)).Take(128).ToArray())
            };
            // Every layer bound to the old source is pointed at the replacement.
            _scene.Edit(_scene.Draft with { Layers = _scene.Draft.Layers.Select(layer => layer.Source == source ? replacement : layer).ToArray() });
            sceneChanged = true;
            // The runtime records the epoch the started source was given, so it matches that
            // source's frames.
            var runtimeEpoch = _epochs.GetValueOrDefault(slot);
            _runtimes[slot] = new StudioSourceRuntime(replacement.Kind, replacement.Identity, runtimeEpoch, replacement.RuntimeId);
            if (imageSnapshot != null)
            {
                TakeImageSnapshot(slot, imageSnapshot);
                imageSnapshot = null;
            }
            // The slot counts as occupied only after commit; before that, finally can still
            // release it.
            _occupied.Add(slot);
            replaced = true;
            _selectedSource = slot;
            ShowDraft();
            RefreshDraft(true);
        }
        catch (Exception ex)
        {
            // Rollback applies only when the scene was edited but the commit did not finish.
            // Errors from PushScene are swallowed so the original exception is the one logged.
            if (sceneChanged && !replaced)
            {
                _scene.Edit(draftBackup);
                try { PushScene(false); } catch { }
            }
            Logger.Error("Studio", ex, "Replacement source failed before commit");
            _draftStatus.Text = T("");
        }
        finally
        {
            if (camera != null) await camera.DisposeAsync();
            if (desktop != null) await desktop.DisposeAsync();
            if (videoFile != null) await videoFile.DisposeAsync();
            imageSnapshot?.Dispose();
            // On any path that did not commit, whatever now sits in the reserved slot is disposed
            // and the slot is freed.
            if (!replaced && slot != source) { await DisposeSourceAsync(slot, false); _occupied.Remove(slot); }
            _pickerOpen = false; _busy = false; UpdateSourceButtons();
        }
    }
}
