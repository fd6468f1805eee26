using Concentus;
using Concentus.Enums;
using Concentus.Structs;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using NAudio.Wave;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;

namespace SelvoNor.Studio;

// The live studio. Multi-source capture: one or more camera sources and one or
// more audio sources, each with its own preview, device pickers and property
// knobs. If more than one audio source is active they are mixed (mixer_amix)
// into a single soundtrack together with the live Pririlia voiceover chain; the
// preview uses the amix output, recording uses the graph plus concat for
// segment-aware timing. The first camera is scaled to the canvas and
// letterboxed; extra cameras are scaled to a small
// overlay that can be dragged on the preview (each overlay's position is encoded
// into the recording).
internal sealed partial class StudioWindow : UserControl
{

    private async Task ToggleVirtualCameraAsync()
    {
        if (_busy || _cameraBusy || _closed || !_started || IsApplicationClosing) return;
        if (!_session!.HasVirtualCamera)
        {
            // Never present while transient publishing or terminal native status
            // requires an encoder restart; the explicit restart affordance is
            // already bound to the normal Studio object.
            if (_session.EncoderRecoveryRequired) { ShowEncoderRecoveryRequired(null, "virtual-camera-start"); return; }
            if (!StudioVirtualCamera.IsSupported)
            {
                _vm.ShowToast(T("toast.virtual_camera_windows"), null);
                return;
            }
            if (!StudioVirtualCamera.IsRegisteredForCurrentInstallation)
            {
                _vm.ShowToast(T("toast.virtual_camera_registration"), null);
                return;
            }
            // Check capability, then run the existing finalization and reserve
            // one output tuple before the async device materialization begins.
            if (!_vm.RequireMembershipFeature(
                    WindowsMembershipFeature.VirtualCamera,
                    "pro/access_required", null)) return;
            if (!await EnsureAppliedOutputReadyAsync(null) || !AdmitNewOutput()) return;
        }
        _cameraBusy = true;
        try
        {
            if (_session.HasVirtualCamera)
                await _session.StopVirtualCameraAsync();
            else
            {
                await _session.StartVirtualCameraAsync();
                _vm.ShowToast(T("s_bca78517a2"), null);
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Virtual camera transition did not complete");
            _vm.ShowToast(_session.HasVirtualCamera
                ? T("s_1024459159")
                : T("toast.screen_broadcast_start_failed"), null);
        }
        finally
        {
            _cameraBusy = false;
            RefreshVirtualCamera();
            UpdateSourceButtons();
        }
    }

    /// <summary>Activity owner used by start availability checks.</summary>
    private bool HasOutputActivity =>
        _session!.HasEncodedOutputs || !_session.CanStartRecording || _session.HasNativeOutputOwnership;

    /// <summary>Whether the idle workspace may be synchronized.</summary>
    private bool CanSynchronizeIdle => StudioWorkspacePolicy.CanSynchronizeIdle(
        _session!.HasRecording || _session.HasVirtualCamera,
        _session.LiveState != "stopped",
        !_session.CanStartRecording,
        _qualityBusy, _dragging,
        _busy || _audioBusy || _pickerOpen || _reservedLinkSlots.Count != 0);
}
