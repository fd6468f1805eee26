/*
 * Switches the studio's microphone input and records changes to the audio channel order. A
 * selection first checks that the window is running and idle, then may read which endpoint the
 * primary capture uses. It then releases the old source and either reuses primary capture-card
 * audio, starts a new microphone source, or leaves no microphone. After each await it rechecks a
 * captured workspace epoch, so results from a replaced workspace are dropped.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Studio;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.Graphics;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    private async Task SelectMicrophoneAsync(MicrophoneChoice choice)
    {
        var workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        // An epoch of zero means there is no workspace, and _audioBusy stops overlapping
        // selections from running.
        if (workspaceEpoch == 0L || !_started || _closed || _audioBusy) return;
        _audioBusy = true;
        StudioMicrophoneSource? pending = null;
        // unchecked lets the counter wrap at its maximum instead of throwing.
        _microphoneCheckRevision = unchecked(_microphoneCheckRevision + 1);
        try
        {
            // An empty Id means no microphone, so the restart requirement only blocks choosing an
            // actual device.
            if (choice.Id.Length != 0 && _session!.AudioRestartRequired)
            {
                _microphoneState.Text = AudioRestartRequiredMessage();
                ShowAudioRestartRequired();
                return;
            }
            string? actual = null;
            if (choice.Id.Length != 0)
            {
                // A query that is still running is reused, so repeated selections do not start
                // parallel reads.
                if (_primaryIdentityQuery == null || _primaryIdentityQuery.IsCompleted)
                    _primaryIdentityQuery = Task.Run(ReadActualPrimaryEndpoint);
                // The wait is capped at one second, and a timeout or failure leaves actual null.
                try { actual = await _primaryIdentityQuery.WaitAsync(TimeSpan.FromSeconds(1)).ConfigureAwait(true); }
                catch { }
                if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
                var integrated = _vm.SelectedVideoDevice?.IsCaptureCard != true && _vm.IsAudioEnabled;
                if (StudioAudioInputPolicy.RejectUnknownDefault(choice.IsDefault, actual, integrated))
                {
                    _microphoneState.Text = T("Microphone unchanged: current input was not verified. Choose a named microphone.");
                    return;
                }
            }
            // The fields are cleared before the disposal is awaited, so nothing reaches the old
            // source while it is being released.
            var old = _microphone;
            _microphone = null;
            _microphoneUsesPrimary = false;
            if (old != null) await old.DisposeAsync().ConfigureAwait(true);
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            var usesPrimary = StudioAudioInputPolicy.ReusesPrimary(choice.Id, actual);
            if (usesPrimary)
            {
                _microphoneState.Text = T("Primary capture card audio");
            }
            else if (choice.Id.Length != 0)
            {
                // The new source stays in pending until it is committed, so the finally block
                // disposes it if an epoch check returns early.
                pending = new StudioMicrophoneSource(1, false);
                await pending.StartAsync(choice.Id).ConfigureAwait(true);
                if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
                _microphone = pending;
                pending = null;
                _microphoneState.Text = choice.Name;
            }
            else
            {
                _microphoneState.Text = T("s_689477f368");
            }
            _microphoneUsesPrimary = usesPrimary;
            // The mixer controls for channel 1 are disabled while primary audio is being reused.
            if (_mixerControls.TryGetValue(1, out var microphone))
                microphone.Item1.IsEnabled = microphone.Item2.IsEnabled = !_microphoneUsesPrimary;
        }
        catch
        {
            // Only the committed source is disposed here, because an uncommitted source is still
            // held in pending.
            var failed = _microphone;
            _microphone = null;
            _microphoneUsesPrimary = false;
            if (failed != null) await failed.DisposeAsync().ConfigureAwait(true);
            if (IsDirectorWorkspaceCurrent(workspaceEpoch))
                _microphoneState.Text = T("Selected microphone could not start");
        }
        finally
        {
            if (pending != null) await pending.DisposeAsync().ConfigureAwait(true);
            _audioBusy = false;
            if (IsDirectorWorkspaceCurrent(workspaceEpoch) &&
                _trackMeters.TryGetValue(1, out var view))
            {
                // The heading shows the chosen name even after a failure or an early return,
                // provided the workspace is still current.
                view.Heading.Text = choice.Name;
                ToolTipService.SetToolTip(view.Heading, choice.Name);
            }
            UpdateAudioChannelVisibility();
        }
    }
    private void RememberAudioChannelOrderChange()
    {
        // While a different scene is selected than the one applied, the audio is stashed for that
        // scene instead of being persisted.
        if (_sceneLibrary?.SelectedId != _appliedSceneId)
        {
            _pendingSceneAudio = CaptureSceneAudio();
            return;
        }
        ScheduleAudioPersistence();
    }
}
