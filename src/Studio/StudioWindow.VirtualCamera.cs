/*
 * Keeps the Studio window's virtual camera controls in step with the session. RefreshVirtualCamera
 * reads three session flags and resolves them through VirtualCameraPresentationPolicy into one
 * presentation state. From that state it sets the button label, tier badge, status text, tooltip
 * and accessibility text, and the view model's camera indicator. StopCameraFromMainAsync lets the
 * main view model act on the currently open Studio instance through the same toggle the button
 * uses.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl {

    private void RefreshVirtualCamera() {
        // The null-forgiving operator assumes a session exists whenever this runs.
        bool supported = _session!.HasVirtualCamera, publishing = _session.IsVirtualCameraPublishing, failed = _session.VirtualCameraFailed;
        VirtualCameraPresentationState state = VirtualCameraPresentationPolicy.Resolve(supported, publishing, failed);
        if (_cameraOutputLabel is not null) _cameraOutputLabel.Text = T("");
        string status = state switch {
            VirtualCameraPresentationState.Off => T("s_a02252b77a"),
            VirtualCameraPresentationState.Failed => T("s_3258072dfb"),
            _ => T("s_51479610ff")
        };
        // Off shows a separate hint, while every other state appends the fixed resolution and
        // frame rate to the status text.
        string tooltip = state == VirtualCameraPresentationState.Off ? T("s_93b27393da") : $"{status} · 720p / 30 FPS";
        // Off, and any state not listed, shows the view model's access badge for the virtual
        // camera feature instead of a symbol.
        if (_cameraOutputTier is not null) _cameraOutputTier.Text = state switch {
            VirtualCameraPresentationState.Failed => "!",
            VirtualCameraPresentationState.Ready => "✓",
            VirtualCameraPresentationState.Transitioning => "…",
            _ => _vm.FeatureAccessBadge(WindowsMembershipFeature.VirtualCamera)
        };
        if (_cameraOutputStatus is not null) _cameraOutputStatus.Text = state switch {
            VirtualCameraPresentationState.Failed => T("s_86ea610a36"), VirtualCameraPresentationState.Ready => T("s_cac916beee"),
            VirtualCameraPresentationState.Transitioning => T("s_4f09aee244"), _ => T("s_197d63843a")
        };
        if (_cameraOutputButton is not null) {
            _cameraOutputButton.Content = status;
            // Enabled only when no general or camera operation is running and the window is
            // started and not closed. The session must also already have a virtual camera, or a
            // new output must be offerable.
            _cameraOutputButton.IsEnabled = !_busy && !_cameraBusy && !_closed && _started && (supported || CanOfferNewOutput);
            ToolTipService.SetToolTip(_cameraOutputButton, tooltip); AutomationProperties.SetName(_cameraOutputButton, $"{status} {T("s_14caa798e2")}");
        }
        // Off leaves the indicator empty, which the help text below relies on.
        _vm.StudioCameraIndicator = state switch {
            VirtualCameraPresentationState.Failed => T("s_51479610ff"),
            VirtualCameraPresentationState.Ready => T("s_f3ec7e874e"),
            VirtualCameraPresentationState.Transitioning => T("s_c33a4a1ac6"),
            _ => ""
        };
        // When the indicator is empty, as in Off, the tooltip is used as help text.
        if (_cameraOutputButton is not null) AutomationProperties.SetHelpText(_cameraOutputButton, _vm.StudioCameraIndicator.Length == 0 ? tooltip : _vm.StudioCameraIndicator);
    }

    internal static async Task StopCameraFromMainAsync(MainViewModel vm) {
        StudioWindow? instance = _current;
        // Does nothing unless the current instance is open, belongs to this same view model and
        // has a virtual camera.
        if (instance is null || instance._closed || !ReferenceEquals(instance._vm, vm) || !instance._session!.HasVirtualCamera) return;
        await instance.ToggleVirtualCameraAsync();
    }
    // A pending idle Studio snapshot is not encoded output. It must remain
    // cancellable, otherwise one failed synchronization can strand the app.
    private bool CanOfferNewOutput => StudioWorkspacePolicy.CanOfferOutputStart(_started, _closed, _busy, HasDirectorChanges, HasOutputActivity, CanSynchronizeIdle,
        _session!.EncoderRecoveryRequired);
}
