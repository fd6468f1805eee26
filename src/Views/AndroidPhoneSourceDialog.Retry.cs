/*
 * Connects a chosen USB capture card, runs the transfer actions (installing an APK, pasting the PC
 * clipboard text, pushing files) and keeps a selector bar in step with the top tab view. The USB
 * path refreshes the device list and checks the connection policy again before switching the
 * session. The _usbCardLaunchInFlight flag marks the refresh as busy. Tab and segment sync share
 * the _segmentSyncing guard, so changes made by the sync don't feed back through the bar's own
 * handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog
{
    async Task UsbCardCardClick(string serial)
    {
        if (_isClosed || IsProductionReceiver || IsEffectiveBusy ||
            !PririliaLinkUsbDevicePolicy.CanConnect(
                serial, _usbCardDevices, false, CurrentUsbCardSerial))
            return;
        // If no item is selected or its tag doesn't parse as a quality, the enum's default value
        // is used.
        var quality = Enum.TryParse<PhoneSourceUsbQuality>(
            (UsbQualityComboBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
            out var selectedQuality)
            ? selectedQuality
            : default;
        // The flag covers only the device refresh. It is cleared before SwitchSessionAsync, and
        // the finally block clears it again on early returns or failures.
        _usbCardLaunchInFlight = true;
        UpdateBusyState();
        try
        {
            var devices = await _service.GetAdbDevicesAsync();
            // The dialog may close during the await, so the method stops here without touching
            // state or UI.
            if (_isClosed)
                return;
            _usbCardDevices = devices;
            // The policy is checked again against the fresh list, because the card may have gone
            // or changed since the click.
            if (!PririliaLinkUsbDevicePolicy.CanConnect(
                    serial, devices, false, CurrentUsbCardSerial))
                return;
            _requestedUsbCardSerial = serial;
            _usbCardLaunchInFlight = false;
            await SwitchSessionAsync(
                ct => StartUsbWithRetryAsync(serial, quality, ct));
        }
        catch (Exception ex)
        {
            // Failures from the refresh or the session switch both mark discovery as failed.
            _usbDiscoveryState = UsbDiscoveryState.Failed;
            ReportUiBoundaryFailure("USB card connection", ex, false);
        }
        finally
        {
            _usbCardLaunchInFlight = false;
            if (!_isClosed)
                UpdateBusyState();
        }
    }

    async void UsbBuyCardClick(object? sender, RoutedEventArgs e) =>
        await Windows.System.Launcher.LaunchUriAsync(new Uri(
            "https://store.capturegear.example/en/store/product-category?tag=capture-card"));

    async void TransferPickFileClick(object? sender, RoutedEventArgs e)
    {
        var picker = CreateFilePicker(".apk");
        var file = await picker.PickSingleFileAsync();
        // A cancelled picker gives null and nothing is installed.
        if (file == null)
            return;
        await RunControlAsync(() => _service.InstallApkAsync(file.Path));
        TransferStatusText.Text = $"✓ {file.Name}";
    }

    async void TransferPasteClick(object? sender, RoutedEventArgs e)
    {
        var content = Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
        // Clipboard content that has no text, such as a copied image, is ignored.
        if (!content.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.Text))
            return;
        var text = await content.GetTextAsync();
        await RunControlAsync(() => _service.SetClipboardAsync(text, true));
    }

    async void TransferSendFilesClick(object? sender, RoutedEventArgs e)
    {
        var picker = CreateFilePicker("*");
        var files = await picker.PickMultipleFilesAsync();
        if (files.Count == 0)
            return;
        // All selected paths go to the device's Download folder in one call. The status text then
        // shows how many files were picked.
        await RunControlAsync(() =>
            _service.PushFilesAsync(files.Select(file => file.Path), "/sdcard/Download/"));
        TransferStatusText.Text = $"✓ {files.Count}";
    }

    void SynchronizeSegments()
    {
        // The flag is raised so that assigning FocusedSurfaceBar.SelectedItem below is ignored by
        // HandleFocusedSurfaceChanged. The finally block lowers it even if an assignment throws.
        _segmentSyncing = true;
        try
        {
            (SelectorBarItem Segment, TabViewItem Tab)[] pairs =
            {
                (WhatSegment, WhatTab),
                (WhenSegment, WhenTab),
                (DiagnosticsSegment, DiagnosticsTab)
            };
            var visibleCount = 0;
            string? focused = null;
            foreach (var (segment, tab) in pairs)
            {
                var label = tab.Header?.ToString() ?? "";
                segment.Text = label;
                segment.Visibility = tab.Visibility;
                segment.IsEnabled = tab.IsEnabled;
                if (tab.Visibility == Visibility.Visible)
                    visibleCount++;
                if (ReferenceEquals(TopTabView.SelectedItem, tab))
                {
                    focused = label;
                    // The selection is assigned only when it differs, which avoids raising a
                    // selection change that isn't needed.
                    if (!ReferenceEquals(FocusedSurfaceBar.SelectedItem, segment))
                        FocusedSurfaceBar.SelectedItem = segment;
                }
            }
            // With only one visible tab (for example just What), the bar collapses and the title
            // text shows that tab's label instead.
            FocusedSurfaceBar.Visibility = visibleCount > 1 ? Visibility.Visible : Visibility.Collapsed;
            if (FocusedSurfaceTitleText != null)
            {
                FocusedSurfaceTitleText.Text = focused ?? "";
                FocusedSurfaceTitleText.Visibility = visibleCount > 1 || string.IsNullOrEmpty(focused)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }
        finally
        {
            _segmentSyncing = false;
        }
    }

    void HandleSegmentVisibilityChanged(DependencyObject sender, DependencyProperty dp) => SynchronizeSegments();

    void HandleSegmentEnabledChanged(DependencyObject sender, DependencyProperty dp) => SynchronizeSegments();

    void HandleSegmentHeaderChanged(DependencyObject sender, DependencyProperty dp) => SynchronizeSegments();

    void HandleTopSelectionChanged(object sender, SelectionChangedEventArgs e) => SynchronizeSegments();

    void HandleFocusedSurfaceChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs e)
    {
        if (_segmentSyncing)
            return;
        (SelectorBarItem Segment, TabViewItem Tab)[] pairs =
        {
            (WhatSegment, WhatTab),
            (WhenSegment, WhenTab),
            (DiagnosticsSegment, DiagnosticsTab)
        };
        // When no segment matches, FirstOrDefault returns a default tuple whose Tab is null.
        var tab = pairs.FirstOrDefault(pair => ReferenceEquals(pair.Segment, FocusedSurfaceBar.SelectedItem)).Tab;
        if (tab != null && !ReferenceEquals(TopTabView.SelectedItem, tab))
        {
            // Changing the tab raises HandleTopSelectionChanged, which resyncs, so this handler
            // returns here.
            TopTabView.SelectedItem = tab;
            return;
        }
        // Otherwise the segments are resynced, which puts the bar back in line with the tab that
        // is actually selected.
        SynchronizeSegments();
    }
}
