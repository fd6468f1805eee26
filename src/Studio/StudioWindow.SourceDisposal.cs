/*
 * Manages the lifetime of studio source slots: registering link transports, freeing a layer slot,
 * and tearing a source down. FreeLayerAsync disposes unused slots through DisposeSourceAsync,
 * whose core invalidates the native source and then releases that slot's capture objects and link
 * bookkeeping. Link sessions held in _links survive disposal unless teardown is explicit.
 */
using System.Net;
using System.Collections.Concurrent;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System.Management;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Microsoft.Win32;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using System.Runtime.InteropServices;
using WinRT;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    private void AddRetainedLinkTransport(int source, string identity, string name)
    {
        // Drops control characters and keeps at most 128 characters, so "Cam\n1" becomes "Cam1".
        name = new string(name.Where(value => !char.IsControl(value)).Take(128).ToArray());
        var descriptor = new StudioSceneLayer
        {
            Id = Guid.NewGuid(),
            Source = source,
            Kind = StudioSourceKind.Link,
            Identity = identity,
            Name = name,
            Layout = StudioLayout.Default(source)
        };
        // Keyed by slot, so a later call for the same slot replaces the earlier descriptor.
        _linkTransportDescriptors[source] = descriptor;
        // Uses the slot's current epoch, or 0 when none is recorded.
        _runtimes[source] = new StudioSourceRuntime(StudioSourceKind.Link, identity,
            _epochs.GetValueOrDefault(source), descriptor.RuntimeId);
    }

    /// <summary>
    /// Any state other than these three shows as connecting.
    /// </summary>
    private static string LinkStateLabel(AndroidPhoneSourceStatus status) => status.State switch
    {
        AndroidPhoneSourceState.Streaming => T("studio.link.connected"),
        AndroidPhoneSourceState.Error => T("studio.link.failed"),
        AndroidPhoneSourceState.Stopped => T("studio.link.disconnected"),
        _ => T("studio.link.connecting")
    };

    private void InvalidateSource(int source)
    {
        // Only slots 1 to 7 are handled; anything else returns with no change.
        if (source is <= 0 or >= 8) return;
        var epoch = NewEpoch(source);
        StudioNative.cc_studio_clear_source(source, epoch);
        // The audio track index is offset by one, so source 3 stops track 4, using the same new
        // epoch as the clear.
        StudioNative.cc_studio_audio_track_stop(source + 1, epoch);
        // With the epoch removed, a later runtime for this slot starts from 0.
        _epochs.TryRemove(source, out _);
        _runtimes.Remove(source);
    }

    private async Task<int> FreeLayerAsync()
    {
        if (!CanAddSceneLayer) return 0;
        var next = NextLayer();
        // A free slot is used directly, and nothing is disposed.
        if (next != 0) return next;
        // Only slots that are not reserved, not link sessions, and not used by the draft or
        // applied scene are freed; ToArray snapshots the set because the loop removes from it.
        foreach (var slot in _occupied.Where(slot => !_reservedLinkSlots.Contains(slot) &&
                     !IsRetainedLinkSession(slot) &&
                     !_scene.Draft.Layers.Any(layer => layer.Source == slot) &&
                     !_scene.Applied.Layers.Any(layer => layer.Source == slot)).ToArray())
        {
            await DisposeSourceAsync(slot);
            _occupied.Remove(slot);
            // The window may close during the await; 0 then means no layer.
            if (_closed) return 0;
        }
        return NextLayer();
    }

    private bool IsRetainedLinkSession(int source) => _links.ContainsKey(source);

    private int[] RetainedLinkSlots() => _links.Keys.ToArray();

    private Task DisposeSourceAsync(int source, bool explicitLinkTeardown = false) =>
        TrackSourceRetirement(DisposeSourceCoreAsync(source, explicitLinkTeardown));

    private async Task DisposeSourceCoreAsync(int source, bool explicitLinkTeardown)
    {
        // Without explicit teardown a live link slot is left untouched.
        if (!explicitLinkTeardown && _links.ContainsKey(source)) return;
        InvalidateSource(source);
        if (_imageSnapshots.Remove(source, out var snapshot)) snapshot.Bitmap.Dispose();
        if (_cameras.Remove(source, out var camera)) await camera.DisposeAsync();
        if (_desktops.Remove(source, out var desktop)) await desktop.DisposeAsync();
        if (_links.Remove(source, out var phone))
        {
            await phone.DisposeAsync();
        }
        RefreshPrimaryIngest();
        if (_videos.Remove(source, out var video)) await video.DisposeAsync();
        _linkOwners.TryRemove(source, out _);
        _reservedLinkSlots.Remove(source);
        _linkEndpoints.Remove(source);
        _linkDirectoryIdentities.Remove(source);
        _linkTransportDescriptors.Remove(source);
        _linkReconnectRequiresScan.Remove(source);
        _linkStatus.Remove(source);
        _desktopNames.Remove(source);
        // Own capture windows are restored only after the last desktop capture is gone.
        if (_desktops.Count == 0) RestoreOwnCaptureWindows();
    }
}
