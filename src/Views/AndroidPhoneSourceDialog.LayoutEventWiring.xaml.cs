/*
 * Connects the dialog's named layout controls to their handlers, one handler per control event,
 * with the two wireless address boxes sharing one text-changed handler.
 */
using System;
using SelvoNor.Controls;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views;

public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
{

    /// <summary>
    /// Call this once per dialog instance: it only adds subscriptions with +=, so a repeat call
    /// would make every handler run once per call.
    /// </summary>
    private void WireLayoutEvents()
    {
        // Every control named here must already exist when this runs, or the first += on a null
        // reference throws. Each control is wired exactly once, so the order of these lines does
        // not change behaviour.
        RoleTabView.SelectionChanged += OnRoleTabSelectionChanged;
        StopButton.Click += OnStopClick;
        CaptureCardMainPreviewButton.Click += OnCaptureCardMainPreviewClick;
        CaptureCardStoreButton.Click += OnCaptureCardStoreClick;
        PasteClipboardButton.Click += OnPasteClipboardClick;
        SendFilesButton.Click += OnSendFilesClick;
        InstallApkButton.Click += OnInstallApkClick;
        SendTextButton.Click += OnSendTextClick;
        BackButton.Click += OnBackClick;
        HomeButton.Click += OnHomeClick;
        RecentButton.Click += OnRecentClick;
        // This shares its handler with the pair-address box below, so edits to either address box
        // take the same path.
        WirelessConnectAddressTextBox.TextChanged += OnWirelessPairInputChanged;
        WirelessPairButton.Click += OnWirelessPairClick;
        WirelessPairAddressTextBox.TextChanged += OnWirelessPairInputChanged;
        // Password boxes raise PasswordChanged rather than TextChanged, so the pairing code gets
        // its own handler.
        WirelessPairCodePasswordBox.PasswordChanged += OnWirelessPairCodeChanged;
        UsbConnectButton.Click += OnUsbConnectClick;
        RefreshButton.Click += OnRefreshClick;
        UsbDeviceComboBox.SelectionChanged += OnUsbDeviceSelectionChanged;
        RecentEndpointsComboBox.SelectionChanged += OnRecentEndpointSelectionChanged;
        LinkConnectButton.Click += OnLinkConnectClick;
        HostTextBox.TextChanged += OnHostTextChanged;
        PortNumberBox.ValueChanged += OnPortValueChanged;
        // This is subscribed through PasswordChanged, like the wireless pairing code box, but its
        // handler is separate.
        PairingCodeTextBox.PasswordChanged += OnPairingCodeChanged;
        QuickPairRefreshButton.Click += OnQuickPairRefreshClick;
        ShareDesktopProButton.Click += OnShareDesktopProClick;
        ShareDesktopStartButton.Click += OnShareDesktopStartClick;
        ShareDesktopStopButton.Click += OnShareDesktopStopClick;
        ConfirmSessionSwitchButton.Click += OnConfirmSessionSwitchClick;
        CancelSessionSwitchButton.Click += OnCancelSessionSwitchClick;
        PhoneAIButton.Click += OnPhoneAI;
        MembershipGateInfoBarAction.Click += OnMembershipGateActionClick;
    }
}
