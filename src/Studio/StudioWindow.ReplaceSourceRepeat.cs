/*
 * Swaps one scene layer's source for a freshly picked camera, image, desktop capture or video
 * file. The replacement is placed in a free slot, and the draft layer is then rewritten to point
 * at that slot. The method first checks the guard flags and finds a free slot. It then opens a
 * picker for the layer's kind, starts the new source and waits for its first frame. After
 * rechecking state it commits the edited draft, the runtime record and slot occupancy. The finally
 * block releases whatever was not committed and clears the _busy and _pickerOpen flags.
 */
#nullable enable
using System;
using System.Buffers;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Storage.Pickers;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.UI;
using SelvoNor.Helpers;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task ReplaceSourceAsync(int source)
    {
        // Bails out when the window is closed, already busy, dragging or not started; _busy set
        // below keeps a second replacement from overlapping this one.
        if (_closed || _busy || _dragging || !_started) return;
        StudioSceneLayer? original = _scene.Draft.Layers.FirstOrDefault(x => x.Source == source);
        if (original is null || source is 0) return;
        if (HasOutputActivity)
        {
            _draftStatus.Text = T("s_ceef4d7747");
            return;
        }
        // Takes the first slot from 1 to 7 that no layer, occupancy entry or source dictionary
        // uses; for example, with slots 1 and 2 used by layers and 3 by a camera, slot becomes 4.
        int slot = Enumerable.Range(1, 7).FirstOrDefault(value =>
            _scene.Draft.Layers.All(layer => layer.Source != value) &&
            !_occupied.Contains(value) &&
            !_cameras.ContainsKey(value) &&
            !_desktops.ContainsKey(value) &&
            !_videos.ContainsKey(value) &&
            !_steadycams.ContainsKey(value) &&
            !_meetings.ContainsKey(value) &&
            !_documents.ContainsKey(value) &&
            !_localStreams.ContainsKey(value));
        // FirstOrDefault yields 0 when every candidate is taken, so 0 means no free slot.
        if (slot == 0)
        {
            _draftStatus.Text = T("s_f40d0d3312");
            return;
        }
        _busy=true;
        _pickerOpen=true;
        StudioCameraSource? camera = null;
        StudioDesktopSource? desktop = null;
        StudioVideoFileSource? video = null;
        SoftwareBitmap? replacementImage = null;
        bool published=false, replacedOutput=false;
        // Copy of the draft kept so the catch block can roll back if the layer edit succeeds but a
        // later step throws.
        StudioScene originalScene = _scene.Draft.Copy();
        // Start as the original layer's values; each branch overwrites them only after its source
        // is running.
        string identity = original.Identity, name = original.Name;
        try
        {
            try
            {
                if (original.Kind is StudioSourceKind.Camera)
                {
                    // The primary camera is filtered out, so it never appears in the list.
                    var devices = (await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture)).Where(device => !IsPrimaryCamera(device)).ToArray();
                    ComboBox combo = new() { ItemsSource = devices, DisplayMemberPath = "Name", SelectedIndex = 0, HorizontalAlignment = HorizontalAlignment.Stretch };
                    if (await DialogHelper.ShowAsync(new ContentDialog { XamlRoot=XamlRoot, Title=T("s_0adf2ef3f3"), Content=combo, PrimaryButtonText=T("s_01103fd9f8"), CloseButtonText=T("s_d972bc18db") }) is not ContentDialogResult.Primary ||
                        combo.SelectedItem is not DeviceInformation device || _closed)
                        return;
                    // Choosing the device the layer already uses is treated as a no-op.
                    if (string.Equals(device.Id, original.Identity,StringComparison.OrdinalIgnoreCase)) return;
                    // A device already open in another camera slot is rejected rather than opened
                    // twice.
                    if (_cameras.Values.Any(source => source.Identifier.Equals(device.Id,StringComparison.OrdinalIgnoreCase)))
                    {
                        _draftStatus.Text=T("s_bf79136637");
                        return;
                    }
                    ulong epoch=NewEpoch(slot);
                    camera = new StudioCameraSource(slot, device,_session.Fps,epoch,()=>AiCommitAllowed(slot));
                    await camera.StartAsync();
                    // Polls every 50 ms for up to 3000 ms (about 60 checks) until the camera
                    // reports a frame.
                    long deadline=Environment.TickCount64+3000;
                    while (!_closed && camera.LastFrame==0 && Environment.TickCount64<deadline) await Task.Delay(50);
                    if (_closed || camera.LastFrame==0 || IsPrimaryCamera(device)) throw new InvalidOperationException("Replacement camera did not produce an independent frame.");
                    identity=device.Id; name=device.Name;
                    // Ownership passes to _cameras; nulling the local keeps the finally block from
                    // disposing a registered source.
                    _cameras[slot]=camera; camera=null;
                }
                else if (original.Kind is StudioSourceKind.Image)
                {
                    FileOpenPicker picker = new();
                    foreach (string type in new[]{".png",".jpg",".jpeg",".bmp"}) picker.FileTypeFilter.Add(type);
                    WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
                    var file = await picker.PickSingleFileAsync();
                    if (file is null || _closed) return;
                    var bitmap = await LoadStudioImageAsync(file);
                    try
                    {
                        if (_closed) return;
                        // Copied before the loaded bitmap is disposed below, so the snapshot taken
                        // after commit still has pixels.
                        replacementImage = SoftwareBitmap.Copy(bitmap);
                        ulong epoch=NewEpoch(slot);
                        var replacementJpeg=Array.Empty<byte>();
                        // Feeds the still image into the session for the new slot under the epoch
                        // just created.
                        StudioSession.OfferBitmap(slot,bitmap,epoch,()=>AiCommitAllowed(slot),ref replacementJpeg,true);
                        identity=file.Path; name=file.Name;
                    }
                    finally
                    {
                        // Only the loaded bitmap is released here; the copy lives on in
                        // replacementImage.
                        bitmap?.Dispose();
                    }
                }
                else if (original.Kind is StudioSourceKind.ScreenshotRegion or StudioSourceKind.Window)
                {
                    var item = await PickDesktopAsync();
                    if (item is null || _closed) return;
                    ProtectOwnCaptureWindows();
                    ulong epoch=NewEpoch(slot);
                    desktop = new StudioDesktopSource();
                    await desktop.StartAsync(item,slot,_session.Fps,epoch);
                    if (_closed) return;
                    long deadline=Environment.TickCount64+3000;
                    while (!_closed && desktop.Status().Offered==0 && desktop.Status().State is 0 or 1 && Environment.TickCount64<deadline) await Task.Delay(50);
                    if (_closed || desktop.Status().Offered==0 || desktop.Status().State!=1)
                        throw new InvalidOperationException("Replacement desktop did not produce a frame.");
                    _desktops[slot]=desktop; desktop=null;
                    _desktopNames[slot]=item.DisplayName;
                    // The layer identity is a fresh GUID rather than anything taken from the
                    // capture item.
                    identity=Guid.NewGuid().ToString("N"); name=item.DisplayName;
                }
                else if (original.Kind is StudioSourceKind.VideoFile)
                {
                    FileOpenPicker picker = new() { FileTypeFilter = { ".mp4",".mov" } };
                    WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow));
                    var file = await picker.PickSingleFileAsync();
                    if (file is null || _closed) return;
                    ulong epoch=NewEpoch(slot);
                    video = new StudioVideoFileSource();
                    await video.StartAsync(file.Path,slot,epoch);
                    long deadline=Environment.TickCount64+3000;
                    while (!_closed && video.Status().VideoFrames==0 && video.Status().State==1 && Environment.TickCount64<deadline) await Task.Delay(50);
                    if (_closed || video.Status().VideoFrames==0 || video.Status().State==4)
                        throw new InvalidOperationException("Replacement video did not produce a frame.");
                    _videos[slot]=video; video=null;
                    identity=file.Path; name=file.Name;
                }
                else
                {
                    return;
                }
                // Rechecked after the awaits, since the original layer may have been removed or
                // output started while a picker was open; returning here leaves the finally block
                // to release the slot.
                if (_closed || HasOutputActivity || !_scene.Draft.Layers.Any(layer => layer.Source == source)) return;
                // Keeps every other layer setting from the original but gives it a new Id and the
                // new slot. The name has control characters stripped and is capped at 128
                // characters, so "Cam\n1" becomes "Cam1".
                StudioSceneLayer replacement=original with { Id=Guid.NewGuid(), Source=slot, Identity=identity, Name=new((name.Where(value=>!char.IsControl(value)).Take(128)).ToArray()) };
                // Swaps the matching layer in place, so layer order and z-position stay the same.
                _scene.Edit(_scene.Draft with { Layers=_scene.Draft.Layers.Select(layer=>layer==original?replacement:layer).ToArray() });
                published=true;
                // Uses the slot's entry in _epochs, or 0 when there is none.
                _runtimes[slot]=new StudioSourceRuntime(replacement.Kind,replacement.Identity,_epochs.GetValueOrDefault(slot),replacement.RuntimeId);
                if (replacementImage is not null)
                {
                    TakeImageSnapshot(slot,replacementImage);
                    // TakeImageSnapshot now holds the copy; clearing the local stops the finally
                    // block from disposing it.
                    replacementImage=null;
                }
                _occupied.Add(slot);
                replacedOutput=true;
                _selectedSource=slot;
                ShowDraft(); RefreshDraft(true);
            }
            catch(Exception error)
            {
                // The draft was edited but a later step threw, so the saved scene is restored. Any
                // failure while pushing it is swallowed so that logging still runs.
                if (published && !replacedOutput)
                {
                    _scene.Edit(originalScene);
                    try { PushScene(false); } catch { }
                }
                Logger.Error("Studio", error, "Replacement source failed before commit");
                _draftStatus.Text=T("");
            }
        }
        finally
        {
            // These locals are non-null only for sources started but not yet moved into a
            // dictionary.
            if (camera is not null) await camera.DisposeAsync();
            if (desktop is not null) await desktop.DisposeAsync();
            if (video is not null) await video.DisposeAsync();
            replacementImage?.Dispose();
            // Anything already registered under the uncommitted slot is handed to
            // DisposeSourceAsync and the slot is freed for later use.
            if (!replacedOutput && slot!=source)
            {
                await DisposeSourceAsync(slot,false);
                _occupied.Remove(slot);
            }
            _pickerOpen=false;
            _busy=false;
            UpdateSourceButtons();
        }
    }
}
