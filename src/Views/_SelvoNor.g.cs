#pragma warning disable 1591

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : global::Microsoft.UI.Xaml.Controls.ContentDialog, 
        global::System.IDisposable,
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {

        /// <summary>
        /// Connect()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                {
                    this.LinkContentScrollViewer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                }
                break;
            case 3:
                {
                    this.LinkSurfaceRoot = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 4:
                {
                    this.MembershipGateInfoBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                }
                break;
            case 5:
                {
                    this.SessionSwitchConfirmationPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 6:
                {
                    this.RoleTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 7:
                {
                    this.RoleSelectorBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBar>(target);
                }
                break;
            case 8:
                {
                    this.FocusedRoleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 9:
                {
                    this.RoleTabView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                    ((global::Microsoft.UI.Xaml.Controls.TabView)this.RoleTabView).SelectionChanged += this.OnRoleTabSelectionChanged;
                }
                break;
            case 10:
                {
                    this.LinkStatusCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 11:
                {
                    this.StopButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.StopButton).Click += this.OnStopClick;
                }
                break;
            case 12:
                {
                    this.SourceVerificationCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 13:
                {
                    this.CompatibilityGuideExpander = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                }
                break;
            case 14:
                {
                    this.CaptureCardPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                }
                break;
            case 15:
                {
                    this.NewFeatureGuideText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 16:
                {
                    this.StepsText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 17:
                {
                    this.CompatibilityGuideSubtitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 18:
                {
                    this.CompatibilityWirelessTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 19:
                {
                    this.CompatibilityWirelessText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 20:
                {
                    this.CompatibilityDesktopTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 21:
                {
                    this.CompatibilityDesktopText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 22:
                {
                    this.CompatibilityAndroidTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 23:
                {
                    this.CompatibilityAndroidText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 24:
                {
                    this.CompatibilityAppleTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 25:
                {
                    this.CompatibilityAppleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 26:
                {
                    this.CompatibilityControlTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 27:
                {
                    this.CompatibilityControlText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 28:
                {
                    this.CompatibilityMatrixNoteText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 29:
                {
                    this.CaptureCardIntroText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 30:
                {
                    this.CaptureCardStoreHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 31:
                {
                    this.CaptureCardMainPreviewButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CaptureCardMainPreviewButton).Click += this.OnCaptureCardMainPreviewClick;
                }
                break;
            case 32:
                {
                    this.CaptureCardStoreButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CaptureCardStoreButton).Click += this.OnCaptureCardStoreClick;
                }
                break;
            case 33:
                {
                    this.CaptureCardStepOneText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 34:
                {
                    this.CaptureCardStepTwoText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 35:
                {
                    this.CaptureCardStepThreeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 36:
                {
                    this.SourceVerificationTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 37:
                {
                    this.SourceVerificationSubtitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 38:
                {
                    this.VerificationDeviceLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 39:
                {
                    this.VerificationDeviceText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 40:
                {
                    this.VerificationVideoLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 41:
                {
                    this.VerificationVideoText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 42:
                {
                    this.VerificationAudioLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 43:
                {
                    this.VerificationAudioText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 44:
                {
                    this.VerificationLinkLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 45:
                {
                    this.VerificationLinkText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 46:
                {
                    this.ConnectionStatisticsExpander = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                }
                break;
            case 47:
                {
                    this.ConnectionStatisticsHeaderText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 48:
                {
                    this.DialogPririliaLinkStatistics = global::WinRT.CastExtensions.As<global::SelvoNor.Views.PririliaLinkConnectionStatistics>(target);
                }
                break;
            case 49:
                {
                    this.StatusProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 50:
                {
                    this.StatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 51:
                {
                    this.ResourcePathText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 52:
                {
                    this.StatusGlyph = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 53:
                {
                    this.ShareDesktopTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 54:
                {
                    this.WifiTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 55:
                {
                    this.UsbTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 56:
                {
                    this.UsbSetupExpander = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                }
                break;
            case 57:
                {
                    this.WirelessDebugExpander = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Expander>(target);
                }
                break;
            case 58:
                {
                    this.UsbControlsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 59:
                {
                    this.UsbControlsTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 60:
                {
                    this.ControlLockedPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 61:
                {
                    this.ControlActionsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 62:
                {
                    this.ControlPreviewHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 63:
                {
                    this.TransferStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 64:
                {
                    this.PasteClipboardButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PasteClipboardButton).Click += this.OnPasteClipboardClick;
                }
                break;
            case 65:
                {
                    this.SendFilesButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SendFilesButton).Click += this.OnSendFilesClick;
                }
                break;
            case 66:
                {
                    this.InstallApkButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.InstallApkButton).Click += this.OnInstallApkClick;
                }
                break;
            case 67:
                {
                    this.ControlTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 68:
                {
                    this.SendTextButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SendTextButton).Click += this.OnSendTextClick;
                }
                break;
            case 69:
                {
                    this.BackButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.BackButton).Click += this.OnBackClick;
                }
                break;
            case 70:
                {
                    this.HomeButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HomeButton).Click += this.OnHomeClick;
                }
                break;
            case 71:
                {
                    this.RecentButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RecentButton).Click += this.OnRecentClick;
                }
                break;
            case 72:
                {
                    this.ControlLockedText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 73:
                {
                    this.ControlTierBadge = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 74:
                {
                    this.ControlTierBadgeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 75:
                {
                    this.WirelessDebugStepsText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 76:
                {
                    this.WirelessConnectAddressTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.TextBox)this.WirelessConnectAddressTextBox).TextChanged += this.OnWirelessPairInputChanged;
                }
                break;
            case 77:
                {
                    this.WirelessPairButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.WirelessPairButton).Click += this.OnWirelessPairClick;
                }
                break;
            case 78:
                {
                    this.WirelessPairStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 79:
                {
                    this.WirelessPairAddressTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.TextBox)this.WirelessPairAddressTextBox).TextChanged += this.OnWirelessPairInputChanged;
                }
                break;
            case 80:
                {
                    this.WirelessPairCodePasswordBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.PasswordBox)this.WirelessPairCodePasswordBox).PasswordChanged += this.OnWirelessPairCodeChanged;
                }
                break;
            case 81:
                {
                    this.UsbStepCableText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 82:
                {
                    this.UsbStepDebugText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 83:
                {
                    this.UsbStepAuthorizeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 84:
                {
                    this.UsbStepConnectText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 85:
                {
                    this.UsbAudioStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 86:
                {
                    this.UsbAudioNoteText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 87:
                {
                    this.UsbConnectButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.UsbConnectButton).Click += this.OnUsbConnectClick;
                }
                break;
            case 88:
                {
                    this.RefreshButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshButton).Click += this.OnRefreshClick;
                }
                break;
            case 89:
                {
                    this.UsbDevicesPanel = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.PririliaLinkUsbDevicesPanel>(target);
                }
                break;
            case 90:
                {
                    this.UsbDeviceComboBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.UsbDeviceComboBox).SelectionChanged += this.OnUsbDeviceSelectionChanged;
                }
                break;
            case 91:
                {
                    this.UsbQualityComboBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 92:
                {
                    this.ClearQualityItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                }
                break;
            case 93:
                {
                    this.SmoothQualityItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                }
                break;
            case 94:
                {
                    this.UltraQualityItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                }
                break;
            case 95:
                {
                    this.ReceiveRouteSelectorBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBar>(target);
                }
                break;
            case 96:
                {
                    this.ReceiveRouteTabView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                }
                break;
            case 97:
                {
                    this.QuickPairTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 98:
                {
                    this.ManualTab = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabViewItem>(target);
                }
                break;
            case 99:
                {
                    this.ManualFlowGuide = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.PririliaLinkConnectionGuide>(target);
                }
                break;
            case 100:
                {
                    this.ManualFallbackText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 101:
                {
                    this.RecentEndpointsComboBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.RecentEndpointsComboBox).SelectionChanged += this.OnRecentEndpointSelectionChanged;
                }
                break;
            case 102:
                {
                    this.LinkConnectButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.LinkConnectButton).Click += this.OnLinkConnectClick;
                }
                break;
            case 103:
                {
                    this.ManualSecurityText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 104:
                {
                    this.WifiControlNoteText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 105:
                {
                    this.HostTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.TextBox)this.HostTextBox).TextChanged += this.OnHostTextChanged;
                }
                break;
            case 106:
                {
                    this.PortNumberBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.NumberBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.NumberBox)this.PortNumberBox).ValueChanged += this.OnPortValueChanged;
                }
                break;
            case 107:
                {
                    this.PairingCodeTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.PasswordBox)this.PairingCodeTextBox).PasswordChanged += this.OnPairingCodeChanged;
                }
                break;
            case 108:
                {
                    this.DiscoveryTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 109:
                {
                    this.DiscoveredDevicesPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 110:
                {
                    this.DiscoveryHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 111:
                {
                    this.LinkGuideText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 112:
                {
                    this.QuickPairLayout = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 113:
                {
                    this.QuickPairHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 114:
                {
                    this.QuickPairRefreshButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.QuickPairRefreshButton).Click += this.OnQuickPairRefreshClick;
                }
                break;
            case 115:
                {
                    this.QuickPairConnectedPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 116:
                {
                    this.QuickPairConnectedTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 117:
                {
                    this.QuickPairConnectedSecurityText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 118:
                {
                    this.QuickPairConnectedDeviceLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 119:
                {
                    this.QuickPairConnectedDeviceText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 120:
                {
                    this.QuickPairConnectedVideoLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 121:
                {
                    this.QuickPairConnectedVideoText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 122:
                {
                    this.QuickPairQrColumn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 123:
                {
                    this.QuickPairCopyColumn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 124:
                {
                    this.ReceiveFlowGuide = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.PririliaLinkConnectionGuide>(target);
                }
                break;
            case 125:
                {
                    this.QuickPairNetworkHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 126:
                {
                    this.QuickPairErrorText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 127:
                {
                    this.QuickPairProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 128:
                {
                    this.QuickPairQrPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 129:
                {
                    this.QuickPairQRCode = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 130:
                {
                    this.QuickPairTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 131:
                {
                    this.QuickPairSegment = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                }
                break;
            case 132:
                {
                    this.ManualSegment = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                }
                break;
            case 133:
                {
                    this.ShareFlowGuide = global::WinRT.CastExtensions.As<global::SelvoNor.Controls.PririliaLinkConnectionGuide>(target);
                }
                break;
            case 134:
                {
                    this.ShareDesktopProPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 135:
                {
                    this.ShareDesktopBetaNoteText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 136:
                {
                    this.ShareDesktopProText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 137:
                {
                    this.ShareDesktopProButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ShareDesktopProButton).Click += this.OnShareDesktopProClick;
                }
                break;
            case 138:
                {
                    this.ShareDesktopSettingsGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 139:
                {
                    this.ShareDesktopConnectionPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                }
                break;
            case 140:
                {
                    this.ShareDesktopReceiverCountText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 141:
                {
                    this.ShareDesktopNearbyReceiversText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 142:
                {
                    this.ShareDesktopLimitText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 143:
                {
                    this.ShareDesktopSecurityText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 144:
                {
                    this.ShareDesktopSecureQrPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 145:
                {
                    this.ShareDesktopErrorText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 146:
                {
                    this.ShareDesktopStartButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ShareDesktopStartButton).Click += this.OnShareDesktopStartClicked;
                }
                break;
            case 147:
                {
                    this.ShareDesktopStopButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ShareDesktopStopButton).Click += this.OnShareDesktopStopClick;
                }
                break;
            case 148:
                {
                    this.ShareDesktopProgress = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                }
                break;
            case 149:
                {
                    this.ShareDesktopSecureQrTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 150:
                {
                    this.ShareDesktopSecureQRCode = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
                }
                break;
            case 151:
                {
                    this.ShareDesktopSecureQrHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 152:
                {
                    this.ShareDesktopCodeLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 153:
                {
                    this.ShareDesktopCodeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 154:
                {
                    this.ShareDesktopAddressLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 155:
                {
                    this.ShareDesktopAddressText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 156:
                {
                    this.ShareDesktopDisplayComboBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 157:
                {
                    this.ShareDesktopQualityComboBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                }
                break;
            case 158:
                {
                    this.ShareDesktopSmoothQualityItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                }
                break;
            case 159:
                {
                    this.ShareDesktopClearQualityItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                }
                break;
            case 160:
                {
                    this.ShareDesktopUltraQualityItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
                }
                break;
            case 161:
                {
                    this.ShareDesktopHelpButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                }
                break;
            case 162:
                {
                    this.ShareDesktopStepsTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 163:
                {
                    this.ShareDesktopStepOneText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 164:
                {
                    this.ShareDesktopStepTwoText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 165:
                {
                    this.ShareDesktopStepThreeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 166:
                {
                    this.ShareDesktopTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 167:
                {
                    this.ShareDesktopIntroText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 168:
                {
                    this.ShareRoleSegment = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                }
                break;
            case 169:
                {
                    this.WifiRoleSegment = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                }
                break;
            case 170:
                {
                    this.UsbRoleSegment = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
                }
                break;
            case 171:
                {
                    this.SessionSwitchConfirmationText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 172:
                {
                    this.ConfirmSessionSwitchButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ConfirmSessionSwitchButton).Click += this.OnConfirmSessionSwitchClick;
                }
                break;
            case 173:
                {
                    this.CancelSessionSwitchButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CancelSessionSwitchButton).Click += this.OnCancelSessionSwitchClick;
                }
                break;
            case 174:
                {
                    this.SubtitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 175:
                {
                    this.PhoneAIButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhoneAIButton).Click += this.OnPhoneAI;
                }
                break;
            case 176:
                {
                    this.PhoneAIEntryTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 177:
                {
                    this.PhoneAIEntryIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 178:
                {
                    this.PhoneAIEntryModeTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 179:
                {
                    this.PhoneAIEntryStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 180:
                {
                    this.PhoneManualEntryIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 181:
                {
                    this.PhoneManualEntryTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 182:
                {
                    this.PhoneManualEntryStatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 183:
                {
                    this.LinkTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 184:
                {
                    this.PreviewBadgeText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 185:
                {
                    this.MembershipGateInfoBarAction = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.MembershipGateInfoBarAction).Click += this.OnMembershipGateActionClick;
                }
                break;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
