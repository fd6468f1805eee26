/*
 * Builds the link setup dialog, whose role tabs cover sharing this desktop, receiving over Wi-Fi
 * and Android USB. The constructor fills labels with localized strings and stores the capture
 * service and optional production callbacks. It subscribes to the phone source service, the
 * Bonjour browser, the credential store and the shared desktop sender, and wires timer ticks to
 * verification, USB refresh and quick-pair refresh. The Loaded handler runs its body once: it
 * starts verification and refreshes quick pair. It then either renders production receiver state
 * or refreshes USB devices and starts USB polling, and finally reconnects a trusted endpoint at
 * most once. Closing the dialog disposes it and queues a help-seen update.
 */
using CommunityToolkit.WinUI.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.Studio;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Ticks every second; the tick handler refreshes source verification and, in production
    /// receiver mode, also reapplies connection metrics, because that mode never subscribes to the
    /// metrics event.
    /// </summary>
    private readonly DispatcherTimer _verificationTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Polls USB devices every two seconds, but it is only started on the non-production path of
    /// the Loaded handler, after the first full refresh.
    /// </summary>
    private readonly DispatcherTimer _usbRefreshTimer = new() { Interval = TimeSpan.FromSeconds(2) };
    /// <summary>
    /// Each tick of this 115-second timer awaits RefreshQuickPairAsync.
    /// </summary>
    private readonly DispatcherTimer _quickPairRefreshTimer = new() { Interval = TimeSpan.FromSeconds(115) };
    /// <summary>
    /// A semaphore with one slot, so at most one holder can be inside the guarded section at a
    /// time.
    /// </summary>
    private readonly SemaphoreSlim _sessionSwitchLock = new(1, 1);
    /// <summary>
    /// Also one slot, separate from the session-switch lock, so a quick-pair refresh does not wait
    /// on a session switch.
    /// </summary>
    private readonly SemaphoreSlim _quickPairRefreshLock = new(1, 1);
    /// <summary>
    /// Created with a null argument; its OwnerCurrent and PrepareRequest callbacks and its Failed
    /// event are wired in the constructor.
    /// </summary>
    private readonly PririliaLinkQuickPairReceiver _quickPair = new(null);
    /// <summary>
    /// Rooted at the distribution channel's local data folder; the dialog listens for its
    /// EndpointRemembered event.
    /// </summary>
    private readonly AndroidPhonePairingCredentialStore _pairingCredentialStore = new(DistributionChannel.LocalDataRoot, null, null);
    /// <summary>
    /// A shared singleton, so its Changed and ReceiverLimitReached subscriptions attach this dialog
    /// to state that outlives it.
    /// </summary>
    private readonly WindowsDesktopSenderService _desktopSender = WindowsDesktopSenderService.Instance;
    private IReadOnlyList<AdbDeviceInfo> _usbCardDevices = [];
    /// <summary>
    /// Starts empty and is reset again in the constructor just before ReloadRecentEndpoints
    /// repopulates it.
    /// </summary>
    private IReadOnlyList<RecentEndpoint> _recentEndpoints = [];
    private readonly PririliaLinkReceiverPresenceBeacon _receiverPresence = new();
    private readonly PririliaLinkBonjourPresencePublisher _bonjourPresence = new();
    private readonly PririliaLinkBonjourReceiverBrowser _bonjourReceivers = new();
    /// <summary>
    /// Nearby receivers are kept in two lists, one per discovery source, and both start empty.
    /// </summary>
    private IReadOnlyList<PririliaLinkNearbyReceiver> _udpNearbyReceivers = [];
    private IReadOnlyList<PririliaLinkNearbyReceiver> _bonjourNearbyReceivers = [];

    /// <summary>
    /// Every delegate parameter defaults to null. Without a productionOwnerCurrent delegate,
    /// OwnerCurrent can return true only outside production receiver mode.
    /// </summary>
    internal AndroidPhoneSourceDialog(
        XamlRoot xamlRoot,
        CaptureService captureService,
        Func<bool>? isRecording = null,
        Func<string, int, string, PririliaLinkPendingProfile?, long, CancellationToken, Task<PririliaLinkQuickPairRouteLease>>? productionReceiver = null,
        Func<PririliaLinkSecureInvitation, PririliaLinkQuickPairResolvedIdentity, long, CancellationToken, Task<PririliaLinkQuickPairRouteLease>>? productionSecureReceiver = null,
        Func<AndroidPhoneSourceStatus>? productionStatus = null, Func<bool>? productionOwnerCurrent = null,
        Func<PririliaLinkConnectionSnapshot>? productionMetrics = null,
        AndroidPhonePairingEndpoint? trustedReconnectEndpoint = null,
        bool allowPrimaryUsbSetup = false)
    {
        // Must run first, because every named control used below is created here.
        InitializeComponent();
        LinkTitleText.Text = L10n.L("pririlia_link/title");
        // Keeps the dialog's dispatcher queue for later use.
        _dialogDispatcher = DispatcherQueue;
        XamlRoot = xamlRoot;
        _ownerRoot = xamlRoot;
        // Subscribes to changes of the owning root; the root is kept separately from the dialog's
        // own XamlRoot property.
        _ownerRoot.Changed += OnOwnerRootChanged;
        _captureService = captureService;
        // The default delegate reads IsSinkWriterRecording on each call, so it reflects the live
        // recording state rather than a snapshot.
        _isRecording = isRecording ?? (() => captureService.IsSinkWriterRecording);
        _productionReceiver = productionReceiver;
        _productionSecureReceiver = productionSecureReceiver;
        _productionStatus = productionStatus;
        _productionOwnerCurrent = productionOwnerCurrent;
        _allowPrimaryUsbSetup = allowPrimaryUsbSetup;
        _productionMetrics = productionMetrics;
        _trustedReconnectEndpoint = trustedReconnectEndpoint;
        // Quick pair counts as current only while the dialog is open; in production receiver mode
        // the production delegate must also return true. For example, an open dialog in production
        // mode with a null delegate gives false, because the null falls back to false.
        _quickPair.OwnerCurrent = () => !_isClosed && (!IsProductionReceiver || (_productionOwnerCurrent?.Invoke() ?? false));
        // Assigned before the subscriptions below, which all go through this service.
        _service = captureService.PhoneSourceService;
        PhoneAIEntryTitleText.Text = L10n.L("phone_ai_control/control_center");
        PhoneManualEntryTitleText.Text = L10n.L("phone_ai_control/manual_mode");
        PhoneAIEntryModeTitleText.Text = L10n.L("phone_ai_control/ai_mode");
        ToolTipService.SetToolTip(PhoneAIButton, L10n.L("phone_ai_control/mode_exclusive_help"));
        // The AI control entry is hidden in production receiver mode and shown otherwise.
        PhoneAIButton.Visibility = IsProductionReceiver ? Visibility.Collapsed : Visibility.Visible;
        _service.StatusChanged += OnStatusChanged;
        _captureService.PhoneAIControl.Changed += OnPhoneControlChanged;
        // Metrics events are handled only outside production mode; production mode instead pulls
        // CurrentConnectionMetrics on each verification tick.
        if (!IsProductionReceiver) _service.ConnectionMetricsChanged += OnConnectionMetricsChanged;
        _service.PririliaLinkDevicesChanged += OnPririliaLinkDevicesChanged;
        _service.PririliaLinkNearbyReceiversChanged += OnPririliaLinkNearbyReceiversChanged;
        _bonjourReceivers.Changed += OnBonjourNearbyReceiversChanged;
        // The Changed handler is attached before Start, so changes the browser raises after it
        // starts reach the dialog.
        _bonjourReceivers.Start();
        _pairingCredentialStore.EndpointRemembered += OnPairingEndpointRemembered;
        // With no visible title, the automation name set next is what still gives the dialog an
        // accessible name.
        Title = null;
        AutomationProperties.SetName(this, L10n.L("android_source/title"));
        CloseButtonText = L10n.L("common/close");
        ConnectionStatisticsHeaderText.Text = L10n.L("link/stats/title");
        AutomationProperties.SetName(ConnectionStatisticsExpander, ConnectionStatisticsHeaderText.Text);
        PreviewBadgeText.Text = L10n.L("pririlia_link/new_badge");
        RoleTitleText.Text = L10n.L("pririlia_link/role_title");
        AutomationProperties.SetName(RoleTabView, RoleTitleText.Text);
        NewFeatureGuideText.Text = L10n.L("pririlia_link/desktop_guide");
        RefreshButton.Content = L10n.L("toolbar/refresh");
        UsbConnectButton.Content = L10n.L("android_source/launch");
        LinkConnectButton.Content = L10n.L("android_source/choose_companion");
        StopButton.Content = L10n.L("android_source/stop");
        // The guide text is two localized strings joined by a newline.
        LinkGuideText.Text = L10n.L("android_source/link_steps") + "\n" + L10n.L("pririlia_link/lan_requirements_hint");
        QuickPairTitleText.Text = L10n.L("pririlia_link/quick_pair_title");
        QuickPairHintText.Text = L10n.L("pririlia_link/quick_pair_receiver_hint");
        QuickPairNetworkHintText.Text = L10n.L("pririlia_link/quick_pair_wifi_required");
        QuickPairRefreshButton.Content = L10n.L("pririlia_link/quick_pair_refresh");
        AutomationProperties.SetName(QuickPairQRCode, L10n.L("pririlia_link/quick_pair_qr_accessibility"));
        QuickPairConnectedTitleText.Text = L10n.L("android_source/discovery_connected");
        QuickPairConnectedDeviceLabelText.Text = L10n.L("settings/device");
        QuickPairConnectedVideoLabelText.Text = L10n.L("android_source/video_label");
        ManualFallbackText.Text = L10n.L("pririlia_link/manual_fallback");
        DiscoveryTitleText.Text = L10n.L("android_source/discovery_found");
        DiscoveryHintText.Text = L10n.L("android_source/discovery_first_pair_hint");
        ShareDesktopTab.Header = L10n.L("pririlia_link/role_share");
        ShareDesktopTab.Visibility = Visibility.Visible;
        WifiTab.Header = L10n.L("pririlia_link/role_receive");
        UsbTab.Header = L10n.L("pririlia_link/role_android_usb");
        ShareDesktopTitleText.Text = L10n.L("pririlia_link/desktop_share_title");
        ShareDesktopIntroText.Text = L10n.L("pririlia_link/role_share_desc") + "\n" + L10n.L("pririlia_link/lan_requirements_hint");
        ShareDesktopStepsTitleText.Text = L10n.L("pririlia_link/desktop_share_steps_title");
        AutomationProperties.SetName(ShareDesktopHelpButton, ShareDesktopStepsTitleText.Text);
        ShareDesktopStepOneText.Text = L10n.L("pririlia_link/desktop_share_step_one");
        ShareDesktopStepTwoText.Text = L10n.L("pririlia_link/desktop_share_step_two");
        ShareDesktopStepThreeText.Text = L10n.L("pririlia_link/desktop_share_step_three");
        ShareDesktopDisplayComboBox.Header = L10n.L("pririlia_link/desktop_source");
        ShareDesktopQualityComboBox.Header = L10n.L("android_source/quality");
        ShareDesktopSecureQrTitleText.Text = L10n.L("pririlia_link/secure_share_qr_title");
        ShareDesktopSecureQrHintText.Text = L10n.L("pririlia_link/secure_share_rotation_hint");
        AutomationProperties.SetName(ShareDesktopSecureQRCode, L10n.L("pririlia_link/secure_share_qr_accessibility"));
        ShareDesktopSmoothQualityItem.Content = L10n.L("pririlia_link/desktop_quality_smooth");
        ShareDesktopClearQualityItem.Content = L10n.L("pririlia_link/desktop_quality_clear");
        // Falls back to an empty badge when there is no main window.
        var ultraAccess = App.MainWindow?.ViewModel.LinkQualityAccessBadge ?? "";
        // An empty badge leaves the plain Ultra label; a badge such as "X" yields the Ultra text
        // followed by " · X".
        ShareDesktopUltraQualityItem.Content = L10n.L("android_source/quality_ultra") + (ultraAccess.Length == 0 ? "" : " · " + ultraAccess);
        // The Ultra item is shown only when the ultra experiment flag is on.
        ShareDesktopUltraQualityItem.Visibility = WindowsDesktopSenderQualityPolicy.IsUltraExperimentEnabled ? Visibility.Visible : Visibility.Collapsed;
        // Desktop sharing starts at the Clear quality level.
        ShareDesktopQualityComboBox.SelectedItem = ShareDesktopClearQualityItem;
        // A display enumeration failure is logged and shown as an error message, so the rest of
        // the constructor still runs.
        try { LoadDesktopDisplays(); }
        catch (Exception exception)
        {
            Logger.Error("PririliaLinkDesktopSender", exception, "Display enumeration failed");
            ShareDesktopErrorText.Text = L10n.L("pririlia_link/desktop_no_display");
        }
        ShareDesktopAddressLabelText.Text = L10n.L("android_source/host");
        ShareDesktopCodeLabelText.Text = L10n.L("android_source/pairing_code");
        ShareDesktopStartButton.Content = L10n.L("pririlia_link/desktop_start_share");
        ShareDesktopStopButton.Content = L10n.L("pririlia_link/stop_share");
        ShareDesktopProText.Text = L10n.L("pro/multi_receiver/locked");
        ShareDesktopProButton.Content = L10n.L("account/buy/pro");
        ShareDesktopProPanel.Visibility = Visibility.Collapsed;
        ShareDesktopBetaNoteText.Text = L10n.L("pririlia_link/desktop_beta_note");
        ShareDesktopSecurityText.Text = L10n.L("pririlia_link/legacy_security_notice");
        CaptureCardPanel.Header = L10n.L("pririlia_link/capture_card_title");
        CaptureCardIntroText.Text = L10n.L("pririlia_link/capture_card_intro");
        CaptureCardStepOneText.Text = L10n.L("pririlia_link/capture_card_step_one");
        CaptureCardStepTwoText.Text = L10n.L("pririlia_link/capture_card_step_two");
        CaptureCardStepThreeText.Text = L10n.L("pririlia_link/capture_card_step_three");
        CaptureCardMainPreviewButton.Content = L10n.L("pririlia_link/capture_card_open_preview");
        CaptureCardStoreButton.Content = L10n.L("pririlia_link/capture_card_store_cta");
        CaptureCardStoreHintText.Text = L10n.L("pririlia_link/capture_card_store_hint");
        // The step numbers are added in code, so the localized strings carry only the step text.
        UsbStepCableText.Text = "1. " + L10n.L("android_source/usb_step_cable");
        UsbStepDebugText.Text = "2. " + L10n.L("android_source/usb_step_debug");
        UsbStepAuthorizeText.Text = "3. " + L10n.L("android_source/usb_step_authorize");
        UsbStepConnectText.Text = "4. " + L10n.L("android_source/usb_step_connect");
        UsbQualityComboBox.Header = L10n.L("android_source/quality");
        ClearQualityItem.Content = L10n.L("android_source/quality_clear");
        SmoothQualityItem.Content = L10n.L("android_source/quality_smooth");
        UltraQualityItem.Content = L10n.L("android_source/quality_ultra");
        // USB capture also defaults to Clear quality.
        UsbQualityComboBox.SelectedItem = ClearQualityItem;
        UsbAudioNoteText.Text = L10n.L("android_source/usb_audio_note");
        UsbAudioStatusText.Text = FormatAudioState(AndroidPhoneAudioState.Waiting);
        UsbSetupExpander.Header = L10n.L("android_source/setup_steps");
        UsbDeviceComboBox.Header = L10n.L("android_source/device_label");
        WifiControlNoteText.Text = L10n.L("android_source/wifi_control_unavailable");
        ManualSecurityText.Text = L10n.L("pririlia_link/legacy_security_notice");
        QuickPairTab.Header = L10n.L("pririlia_link/share_route_quick");
        ManualTab.Header = L10n.L("pririlia_link/share_route_manual");
        HostTextBox.Header = L10n.L("android_source/host");
        PortNumberBox.Header = L10n.L("android_source/port");
        PairingCodeTextBox.Header = L10n.L("android_source/pairing_code");
        WirelessDebugExpander.Header = L10n.L("pririlia_link/tab_wireless_debug");
        WirelessDebugStepsText.Text = L10n.L("android_source/wireless_debug_steps");
        WirelessPairAddressTextBox.Header = L10n.L("android_source/wireless_pair_address");
        WirelessPairCodePasswordBox.Header = L10n.L("android_source/wireless_pair_code");
        WirelessConnectAddressTextBox.Header = L10n.L("android_source/wireless_connect_address");
        WirelessPairButton.Content = L10n.L("android_source/wireless_pair");
        UsbControlsTitleText.Text = L10n.L("android_source/usb_controls");
        ControlLockedText.Text = L10n.L("pro/android_control/locked");
        BackButton.Content = L10n.L("android_source/control_back");
        HomeButton.Content = L10n.L("android_source/control_home");
        RecentButton.Content = L10n.L("android_source/control_recent");
        ControlPreviewHintText.Text = L10n.L("android_source/control_preview_hint");
        ControlTextBox.PlaceholderText = L10n.L("android_source/inject_text");
        SendTextButton.Content = L10n.L("android_source/inject_text");
        PasteClipboardButton.Content = L10n.L("android_source/paste_clipboard");
        SendFilesButton.Content = L10n.L("android_source/send_files");
        InstallApkButton.Content = L10n.L("android_source/install_apk");
        SessionSwitchConfirmationText.Text = L10n.L("pririlia_link/confirm_switch_session");
        ConfirmSessionSwitchButton.Content = L10n.L("pririlia_link/confirm_interrupt_action");
        CancelSessionSwitchButton.Content = L10n.L("common/cancel");
        StepsText.Text = L10n.L("android_source/setup_steps");
        CompatibilityGuideExpander.IsExpanded = false;
        CaptureCardPanel.IsExpanded = false;
        // The pairing code always starts blank.
        PairingCodeTextBox.Password = "";
        _recentEndpoints = [];
        // Recent endpoints are reloaded into the just-cleared list.
        ReloadRecentEndpoints();
        WirelessPairAddressTextBox.Text = "";
        WirelessConnectAddressTextBox.Text = "";
        // Pair availability is recomputed after both address fields are cleared, so the pair
        // control reflects empty input.
        UpdateWirelessPairAvailability();
        BeginPersistedSettingsLoad();
        // Shows the folder of the adb path; Path.GetDirectoryName returns null for a root or null
        // path, which becomes an empty string.
        ResourcePathText.Text = Path.GetDirectoryName(_service.AdbPath) ?? "";
        SourceVerificationTitleText.Text = L10n.L("android_source/input_verification_title");
        SourceVerificationSubtitleText.Text = L10n.L("android_source/input_verification_subtitle");
        VerificationDeviceLabelText.Text = L10n.L("settings/device");
        VerificationVideoLabelText.Text = L10n.L("android_source/video_label");
        VerificationAudioLabelText.Text = L10n.L("sidebar/audio_section");
        VerificationLinkLabelText.Text = L10n.L("android_source/link_label");
        CompatibilityGuideExpander.Header = L10n.L("pririlia_link/compatibility_title");
        CompatibilityGuideSubtitleText.Text = L10n.L("pririlia_link/compatibility_subtitle");
        CompatibilityWirelessTitleText.Text = L10n.L("pririlia_link/compatibility_wireless_title");
        CompatibilityWirelessText.Text = L10n.L("pririlia_link/compatibility_mobile_wireless");
        CompatibilityDesktopTitleText.Text = L10n.L("pririlia_link/compatibility_desktop_title");
        CompatibilityDesktopText.Text = L10n.L("pririlia_link/compatibility_desktop_send");
        CompatibilityAndroidTitleText.Text = L10n.L("pririlia_link/compatibility_android_usb_title");
        CompatibilityAndroidText.Text = L10n.L("pririlia_link/compatibility_android_usb");
        CompatibilityAppleTitleText.Text = L10n.L("pririlia_link/compatibility_apple_wired_title");
        CompatibilityAppleText.Text = L10n.L("pririlia_link/compatibility_apple_wired");
        CompatibilityControlTitleText.Text = L10n.L("pririlia_link/compatibility_control_title");
        CompatibilityControlText.Text = L10n.L("pririlia_link/compatibility_control_note");
        CompatibilityMatrixNoteText.Text = L10n.L("pririlia_link/compatibility_matrix_note");
        // Runs every second once Loaded starts the timer.
        _verificationTimer.Tick += (_, _) =>
        {
            UpdateSourceVerification();
            if (IsProductionReceiver) ApplyConnectionMetrics(CurrentConnectionMetrics);
        };
        // Both the timer and the panel's manual refresh request call the same refresh with both
        // flags false.
        _usbRefreshTimer.Tick += async (_, _) => await RefreshUsbDevicesAsync(false, false);
        UsbDevicesPanel.RefreshRequested += async (_, _) => await RefreshUsbDevicesAsync(false, false);
        // Connects the USB device whose serial the panel supplies.
        UsbDevicesPanel.ConnectRequested += async (_, serial) => await ConnectUsbCardAsync(serial);
        _quickPairRefreshTimer.Tick += async (_, _) => await RefreshQuickPairAsync();
        _quickPair.PrepareRequest = OnQuickPairRequested;
        _quickPair.Failed += OnQuickPairFailed;
        _desktopSender.Changed += OnDesktopSenderChanged;
        _desktopSender.ReceiverLimitReached += OnDesktopReceiverLimitReached;
        // Resizes after close are ignored; otherwise both layouts are recomputed from the new
        // viewport width.
        LinkContentScrollViewer.SizeChanged += (_, args) =>
        {
            if (_isClosed) return;
            UpdateQuickPairLayout(args.NewSize.Width);
            UpdateShareDesktopLayout(args.NewSize.Width);
        };
        // Dispose runs first; the help-seen update is started and its task discarded, so closing
        // does not wait for it.
        Closed += (_, _) => { Dispose(); _ = QueueHelpSeenUpdateAsync(); };
        Loaded += async (_, _) =>
        {
            try
            {
                // Guards against a second Loaded event and against loading after close, so the
                // setup below runs at most once.
                if (_isClosed || _hasLoaded) return;
                _hasLoaded = true;
                // Marks the link feature as seen on the main window's view model when a window
                // exists.
                App.MainWindow?.ViewModel.MarkPririliaLinkSeen();
                _verificationTimer.Start();
                UpdateDialogPresentationBounds();
                UpdateRolePresentation();
                ReportSelectedRole("opened");
                // Scrolls the capture card into view when the dialog was opened focused on it.
                if (_focusedCaptureCard) CaptureCardPanel.StartBringIntoView();
                await RefreshQuickPairAsync();
                // Checked again because the dialog can close while the quick-pair refresh is
                // awaited.
                if (_isClosed) return;
                if (IsProductionReceiver)
                {
                    // Production mode renders destination status and discovered devices, then
                    // returns without running RefreshAsync or starting USB polling.
                    ApplyStatus(DestinationStatus);
                    RenderDiscoveredDevices(_service.DiscoveredPririliaLinkDevices);
                    if (_trustedReconnectEndpoint is { } trustedProductionEndpoint)
                    {
                        // Cleared before the await, so the trusted endpoint is used for at most
                        // one reconnect.
                        _trustedReconnectEndpoint = null;
                        await ReconnectTrustedLegacyEndpointAsync(trustedProductionEndpoint);
                    }
                    return;
                }
                await RefreshAsync();
                // Rechecked after RefreshAsync, so USB polling never starts on a closed dialog.
                if (_isClosed) return;
                RenderDiscoveredDevices(_service.DiscoveredPririliaLinkDevices);
                _usbRefreshTimer.Start();
                if (_trustedReconnectEndpoint is { } trustedEndpoint)
                {
                    _trustedReconnectEndpoint = null;
                    await ReconnectTrustedLegacyEndpointAsync(trustedEndpoint);
                }
            }
            catch (Exception exception) { ReportUiBoundaryFailure("Link dialog load", exception, true); }
        };
        // Production receiver mode opens on the Wi-Fi tab and hides the capture card and wireless
        // debug panels.
        if (IsProductionReceiver)
        {
            RoleTabView.SelectedItem = WifiTab;
            // The USB tab stays disabled unless primary USB setup was explicitly allowed.
            UsbTab.IsEnabled = _allowPrimaryUsbSetup;
            ToolTipService.SetToolTip(UsbTab, StudioText.Key("s_52b9161fec"));
            CaptureCardPanel.Visibility = WirelessDebugExpander.Visibility = Visibility.Collapsed;
        }
        // Set only after all controls and tabs are configured, just before the calls that bind
        // segments and render state.
        _presentationReady = true;
        ConfigureAutomationNames();
        BindSegments();
        // Renders the shared sender's current snapshot, so existing sharing state shows without
        // waiting for a Changed event.
        ApplyDesktopSenderSnapshot(_desktopSender.Snapshot);
        UpdateRolePresentation();
        UpdatePhoneControlEntry();
    }
}
