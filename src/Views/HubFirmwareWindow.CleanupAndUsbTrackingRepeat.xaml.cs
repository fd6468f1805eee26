/*
 * Stops the window's debounce timer, client and USB watcher at most once, and keeps a set of
 * supported USB device ids in step with the watcher's add and remove events. Once the watcher is
 * ready, each real change to that set restarts the debounce timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Devices.Enumeration;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using WinRT.Interop;

namespace SelvoNor.Views;
public sealed partial class HubFirmwareWindow : Window
{
    private void CleanupOnce()
    {
        // Only the first caller swaps 0 to 1 and goes on; repeated or concurrent calls return at
        // once.
        if (Interlocked.Exchange(ref _cleanupStarted, 1) != 0) return;
        // Set before anything is stopped so TrackUsb ignores watcher events that arrive during or
        // after shutdown.
        _closed = true;
        _usbDebounce.Stop(); _client.Stop();
        try
        {
            // An InvalidOperationException from Stop is logged, so cleanup still finishes.
            if (_usbWatcher.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
                _usbWatcher.Stop();
        }
        catch (InvalidOperationException exception)
        {
            Logger.Error("HubFirmware", exception, "USB watcher was already stopped during window cleanup");
        }
    }
    private void TrackUsb(string id, bool added)
    {
        if (_closed || string.IsNullOrWhiteSpace(id)) return;
        var supported = id.Contains("VID_343C&PID_0000", StringComparison.OrdinalIgnoreCase) ||
            id.Contains("VID_1F29&PID_0000", StringComparison.OrdinalIgnoreCase);
        // An add counts only for a supported id not already in the set; a removal counts whenever
        // the id was present.
        var changed = added ? supported && _supportedUsbDevices.Add(id) : _supportedUsbDevices.Remove(id);
        if (!_usbWatcherReady || !changed) return;
        // Stop then Start restarts the interval, so a burst of events ends in one tick.
        _usbDebounce.Stop(); _usbDebounce.Start();
    }
}
