using SelvoNor.Services;
using SelvoNor.Models;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.Audio;

namespace SelvoNor.ViewModels
{
    public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
    {

        /// <summary>
        /// Public entry point: it reconnects the current selection, never forces an explicit start,
        /// and never allows an audio-reboot process restart.
        /// </summary>
        public async Task<bool> TrySoftReconnectAsync()
        {
            return await TrySoftReconnectAsync(null, forceExplicitStart: false, allowAudioRebootProcessRestart: false);
        }

        /// <summary>
        /// Returns a card only when exactly one enumerated capture card matches the active session
        /// identity. With zero matches or several, it returns null rather than guess.
        /// </summary>
        private CaptureDevice? FindStreamingReattachedCard(string? streamingName)
        {
            var activeIdentity = _captureService.CurrentDeviceIdentity;
            // With no active identity there is nothing stable to match on, and matching by name
            // alone is ruled out below.
            if (string.IsNullOrWhiteSpace(activeIdentity))
            {
                return null;
            }

            // A same-process reattach restores the full stable identity. The frozen
            // name is only a cross-process restart fallback; matching by name alone
            // would incorrectly merge two cards from the same manufacturer.
            var expectedIdentity = new CaptureDeviceIdentity(
                streamingName,
                true,
                activeIdentity,
                null,
                activeIdentity);
            var candidates = VideoDevices
                .Where(device => device.IsCaptureCard &&
                    CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                        expectedIdentity,
                        ToCaptureDeviceIdentity(device)))
                .ToList();
            // More than one match means the identity is ambiguous, so null is returned and the
            // caller does not merge the two cards.
            return candidates.Count == 1 ? candidates[0] : null;
        }


        /// <summary>
        /// Force a soft reconnect of the CURRENT device (or the given one). The request
        /// is queued behind the capture transition gate and dropped when the selection
        /// intent or the device session changed while it was waiting.
        /// </summary>
        private async Task<bool> TrySoftReconnectAsync(
            CaptureDevice? explicitDevice,
            bool forceExplicitStart,
            bool allowAudioRebootProcessRestart = false,
            bool deferOverlayClear = false)
        {
            // The selection, device session and intent generations are captured before waiting on
            // the gate. After the wait they show whether the world changed while this request sat
            // in the queue.
            var triggerDevice = explicitDevice ?? SelectedVideoDevice;
            var triggerGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var triggerKey = _deviceSessionCoordinator.CurrentDeviceKey;
            var triggerIntent = _captureSelectionIntentGate.CurrentGeneration;
            // The transition gate serialises every capture transition; only one reconnect or
            // switch touches the device at a time.
            await _captureTransitionGate.WaitAsync();
            try
            {
                // A newer user selection supersedes this queued request, so it is dropped rather
                // than reconnecting a device the user moved away from.
                if (triggerIntent != _captureSelectionIntentGate.CurrentGeneration)
                {
                    return false;
                }
                if (!ContinueCurrentDeviceSession(
                    triggerGeneration,
                    triggerKey,
                    "queued-soft-reconnect"))
                {
                    return false;
                }
                return await TrySoftReconnectCoreAsync(
                    triggerDevice,
                    forceExplicitStart,
                    allowAudioRebootProcessRestart,
                    deferOverlayClear);
            }
            finally
            {
                // Released in finally, so a throwing reconnect cannot leave every later transition
                // waiting forever.
                _captureTransitionGate.Release();
            }
        }

    }
}
