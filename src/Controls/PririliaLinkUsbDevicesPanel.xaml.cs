/*
 * Shows a list of Android devices as clickable cards, with a guide header and a refresh button,
 * and raises events instead of connecting anything itself. The host pushes a full snapshot through
 * SetState, and each snapshot is rendered by Present. A card click records the focused serial and
 * raises ConnectRequested only when the connect policy allows it. The focused serial lives only in
 * the panel and survives every snapshot, so the guide can follow the user's last pick.
 */
namespace SelvoNor.Controls
{
    using SelvoNor.CoreLogic;
    using SelvoNor.Helpers;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Media;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public sealed partial class PririliaLinkUsbDevicesPanel : UserControl
    {
        /// <summary>
        /// The lists start empty so that the Present call in the constructor can render before any
        /// SetState.
        /// </summary>
        private IReadOnlyList<AdbDeviceInfo> _devices = Array.Empty<AdbDeviceInfo>();
        private IReadOnlyList<UsbDeviceCardPresentation> _rows = Array.Empty<UsbDeviceCardPresentation>();
        private UsbDiscoveryState _discovery;
        /// <summary>
        /// Set only by OnDeviceClick. SetState never clears it, so it is passed to Guide across
        /// snapshots.
        /// </summary>
        private string _focusedSerial;
        private string _activeSerial;
        private string _failedSerial;
        private bool _received;
        private bool _preparing;
        private bool _blocked;

        public PririliaLinkUsbDevicesPanel()
        {
            this.InitializeComponent();
            DevicesTitle.Text = L10n.L("pririlia_link/usb_devices/title");
            DevicesSubtitle.Text = L10n.L("pririlia_link/usb_devices/subtitle");
            RefreshDevicesButton.Content = L10n.L("toolbar/refresh");
            // The first render shows no cards, and the guide stage comes from the default
            // discovery state.
            Present();
        }

        public event EventHandler<string> ConnectRequested;

        public event EventHandler RefreshRequested;

        public void SetState(
            IReadOnlyList<AdbDeviceInfo> devices,
            UsbDiscoveryState discovery,
            string activeSerial,
            bool videoReceived,
            bool preparing,
            bool blocked,
            string failedSerial = null)
        {
            // Every field except _focusedSerial is overwritten. Omitting failedSerial resets it to
            // null, which clears an earlier failure.
            _devices = devices;
            _discovery = discovery;
            _activeSerial = activeSerial;
            _received = videoReceived;
            _preparing = preparing;
            _blocked = blocked;
            _failedSerial = failedSerial;
            Present();
        }

        private void Present()
        {
            // Launch counts as blocked while blocked, while preparing, or while discovery is
            // Preparing or Launching.
            var launchBlocked = _blocked || _preparing || _discovery is UsbDiscoveryState.
                Preparing or UsbDiscoveryState.Launching;
            var rows = _devices.Select((d, i) =>
            {
                var activeDevice = d.Serial == _activeSerial;
                var visible = activeDevice && _received;
                var waiting = activeDevice && _preparing;
                // The active serial with video received gives "visible", and while preparing it
                // gives "waiting". Otherwise the device state name is lowercased, so Ready becomes
                // "ready".
                var stateKey = visible ? "visible" : waiting ? "waiting" : d.State.
                    ToString().ToLowerInvariant();
                var transport = d.Transport switch
                {
                    AdbDeviceTransport.Cable => "cable",
                    AdbDeviceTransport.Wireless => "wireless",
                    _ => "unknown",
                };
                var canConnect = PririliaLinkUsbDevicePolicy.CanConnect(
                    d.Serial,
                    _devices,
                    launchBlocked,
                    _activeSerial);
                return new UsbDeviceCardPresentation(
                    d.Serial,
                    string.IsNullOrWhiteSpace(d.Model) ? d.Serial : d.Model,
                    L10n.L("pririlia_link/usb_devices/" + stateKey) + " · " + L10n.L("pririlia_link/usb_devices/transport/" + transport),
                    visible ? L10n.L("pririlia_link/usb_devices/visible")
                        : waiting ? L10n.L("pririlia_link/usb_devices/waiting")
                        : d.State == AdbDeviceConnectionState.Ready
                            ? L10n.L("android_source/launch")
                            : L10n.L("pririlia_link/usb_devices/help"),
                    !_blocked && ((canConnect || d.State != AdbDeviceConnectionState.Ready
                    ) || visible || waiting),
                    "PririliaLinkUsbDeviceCard" + i);
            })
                .ToArray();
            // ItemsSource is replaced only when SequenceEqual reports a change, so an identical
            // snapshot does not rebind the list.
            if (!rows.SequenceEqual(_rows))
            {
                _rows = rows;
                DeviceItems.ItemsSource = rows;
            }

            // Refresh is disabled while blocked or while a refresh is already running.
            RefreshDevicesButton.IsEnabled = !_blocked && _discovery != UsbDiscoveryState
                .Refreshing;
            var guide = PririliaLinkUsbDevicePolicy.Guide(
                _discovery, _devices, _focusedSerial, _activeSerial, _received,
                _preparing, _failedSerial);
            // The lowercased stage name picks both the title key and the detail key.
            var key = guide.ToString().ToLowerInvariant();
            GuideTitle.Text = L10n.L("pririlia_link/usb_guide/" + key + "/title");
            GuideDetail.Text = L10n.L("pririlia_link/usb_guide/" + key + "/detail");
            GuidePhoneIcon.Glyph = guide == UsbGuideStage.Visible
                ? "\uE73E"
                : guide == UsbGuideStage.Authorize ? "\uE72E" : "\uE8EA";
        }

        private void OnRefreshClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) =>
            RefreshRequested?.Invoke(this, EventArgs.Empty);

        private void OnDeviceClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Only buttons whose Tag holds a serial string are handled. Anything else is ignored.
            if (sender is not Button button || button.Tag is not string serial)
            {
                return;
            }

            // Focus is recorded even when the connection is refused, so the guide describes the
            // clicked device.
            _focusedSerial = serial;
            // This must match the rule in Present, or enabled cards could refuse clicks.
            var launchBlocked = _blocked || _preparing || _discovery is UsbDiscoveryState.
                Preparing or UsbDiscoveryState.Launching;
            if (PririliaLinkUsbDevicePolicy.CanConnect(serial, _devices, launchBlocked,
                _activeSerial))
            {
                ConnectRequested?.Invoke(this, serial);
            }

            // Present re-runs here so the guide reflects the new focus without waiting for
            // SetState.
            Present();
        }
    }
}
