/*
 * Handles part of a phone-source dialog: connecting to a USB device picked by serial, keeping a
 * segment bar in step with a tab view, and buttons that install an APK, send clipboard text and
 * push files. The USB path checks the device policy, refreshes the ADB device list, checks again,
 * then hands a retrying USB start to SwitchSessionAsync. _usbCardLaunchInFlight is set during the
 * refresh so UpdateBusyState can reflect it. The segment bar and tab view share the
 * _segmentSyncing flag, so changes that Sync makes are not treated as user selections.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    private async Task ConnectUsbCardAsync(string serial)
    {
        // This first check uses the cached device list, so a request that cannot pass is rejected
        // without an ADB call.
        if (_isClosed || IsProductionReceiver || IsEffectiveBusy
            || !PririliaLinkUsbDevicePolicy.CanConnect(serial, _usbCardDevices, false, CurrentUsbCardSerial))
            return;

        // Quality comes from the Tag of the selected combo item; a missing item, a missing Tag or
        // unparsable text falls back to the enum default.
        var quality = Enum.TryParse<PhoneSourceUsbQuality>(
            (UsbQualityComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(), out var parsed)
                ? parsed
                : default;
        _usbCardLaunchInFlight = true;
        UpdateBusyState();
        try
        {
            var devices = await _service.GetAdbDevicesAsync(default);
            // The dialog may have closed during the await, so dialog state is left alone.
            if (_isClosed) return;
            _usbCardDevices = devices;
            // Checked again against the fresh list, because the device may have gone away since
            // the cached check.
            if (!PririliaLinkUsbDevicePolicy.CanConnect(serial, devices, false, CurrentUsbCardSerial))
                return;

            _requestedUsbCardSerial = serial;
            // The in-flight flag covers only the device refresh and is cleared before the session
            // switch starts.
            _usbCardLaunchInFlight = false;
            await SwitchSessionAsync(
                token => StartUsbWithRetryAsync(serial, quality, token), default, null);
        }
        catch (Exception ex)
        {
            // Failures mark USB discovery as failed and are reported instead of rethrown.
            _usbDiscoveryState = UsbDiscoveryState.Failed;
            ReportUiBoundaryFailure("USB card connection", ex, false);
        }
        finally
        {
            _usbCardLaunchInFlight = false;
            // Runs on every path, early returns included; busy state is refreshed only while the
            // dialog is open.
            if (!_isClosed) UpdateBusyState();
        }
    }

    private void WireSegmentBar(
        TabView tabs,
        SelectorBar bar,
        TextBlock focusedTitle,
        (SelectorBarItem Segment, TabViewItem Tab)[] pairs)
    {
        // For example, if only an "Audio" tab is visible and selected, the bar collapses and
        // focusedTitle shows "Audio"; with two visible tabs, the bar shows and the title hides.
        void Sync()
        {
            _segmentSyncing = true;
            try
            {
                var visibleCount = 0;
                string selectedTitle = null;
                foreach (var (segment, tab) in pairs)
                {
                    var title = tab.Header?.ToString() ?? "";
                    segment.Text = title;
                    segment.Visibility = tab.Visibility;
                    segment.IsEnabled = tab.IsEnabled;
                    if (tab.Visibility == Visibility.Visible)
                        visibleCount++;
                    if (ReferenceEquals(tabs.SelectedItem, tab))
                    {
                        selectedTitle = title;
                        // Assigned only when it differs, which avoids raising a redundant bar
                        // SelectionChanged.
                        if (!ReferenceEquals(bar.SelectedItem, segment))
                            bar.SelectedItem = segment;
                    }
                }

                bar.Visibility = visibleCount > 1 ? Visibility.Visible : Visibility.Collapsed;
                if (focusedTitle != null)
                {
                    focusedTitle.Text = selectedTitle ?? "";
                    focusedTitle.Visibility = visibleCount > 1 || string.IsNullOrEmpty(selectedTitle)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                }
            }
            finally
            {
                _segmentSyncing = false;
            }
        }

        foreach (var (_, tab) in pairs)
        {
            // Re-syncs whenever a tab's header, visibility or enabled state changes.
            tab.RegisterPropertyChangedCallback(TabViewItem.HeaderProperty, (_, _) => Sync());
            tab.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, (_, _) => Sync());
            tab.RegisterPropertyChangedCallback(Control.IsEnabledProperty, (_, _) => Sync());
        }

        tabs.SelectionChanged += (_, _) => Sync();
        bar.SelectionChanged += (_, _) =>
        {
            // Ignores selection changes that Sync itself caused.
            if (_segmentSyncing) return;
            var match = pairs.FirstOrDefault(p => ReferenceEquals(p.Segment, bar.SelectedItem));
            if (match.Tab != null && !ReferenceEquals(tabs.SelectedItem, match.Tab))
            {
                // Selecting the tab raises tabs.SelectionChanged, which runs Sync, so no second
                // Sync is needed here.
                tabs.SelectedItem = match.Tab;
                return;
            }
            // With no matching tab, or one already selected, Sync puts the bar back in line with
            // the tabs.
            Sync();
        };
        // Initial pass so the bar matches the tabs before any event fires.
        Sync();
    }

    private async void OnCaptureCardStoreClick(object sender, RoutedEventArgs e)
    {
        await Windows.System.Launcher.LaunchUriAsync(
            new Uri("https://store.example/en/store/product-category?tag=capture-card"));
    }

    private async void InstallApkButton_Click(object sender, RoutedEventArgs e)
    {
        var file = await CreateFilePicker(".apk").PickSingleFileAsync();
        // Null when the picker is cancelled.
        if (file == null) return;
        await RunControlAsync(() => _service.InstallApkAsync(file.Path, default));
        TransferStatusText.Text = "✓ " + file.Name;
    }

    private async void PasteClipboardButton_Click(object sender, RoutedEventArgs e)
    {
        var content = Clipboard.GetContent();
        // Clipboard content without text is ignored.
        if (!content.Contains(StandardDataFormats.Text)) return;
        var text = await content.GetTextAsync();
        await RunControlAsync(() => _service.SetClipboardAsync(text, true, default));
    }

    private async void PushFilesButton_Click(object sender, RoutedEventArgs e)
    {
        var files = await CreateFilePicker("*").PickMultipleFilesAsync();
        // Empty when the picker is cancelled.
        if (files.Count == 0) return;
        await RunControlAsync(() => _service.PushFilesAsync(
            files.Select(file => file.Path), "/sdcard/Download/", default));
        TransferStatusText.Text = $"✓ {files.Count}";
    }
}
