/*
 * Handles the Program tools flyout, saves automatic highlights of the Program or Main picture, and
 * schedules saving of scene audio settings. The highlight save sets _replayBusy before its first
 * await and clears it in finally, calling UpdateProgramReplay on each change so the replay
 * controls show the busy state. Audio persistence stores the applied scene's captured audio and
 * sets a deadline that UpdateAudioSaveRetry works from. TrackForAudioIdentity maps an audio
 * channel to a track number.
 */
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.FileProperties;
using ManagedPoint = System.Drawing.Point;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{

    internal void ShowProgramTools(FrameworkElement anchor)
    {
        // Returns without showing anything if the window is closed, not started, or has no flyout.
        if (_closed || !_started || _programToolsFlyout is null) return;
        UpdateProgramReplay();
        _programToolsFlyout.ShowAt(anchor);
    }

    private async Task SaveAutomaticProgramHighlightAsync(
        StudioProgramHighlightAcceptedEvent accepted,
        StudioProgramHighlightPendingToken pending,
        StudioReplayMediaLease mediaLease)
    {
        // When a save is already running or the window is closed, the pending highlight is
        // cancelled rather than left open.
        if (_replayBusy || _closed || _session.ReplaySaving)
        {
            _session.CancelProgramHighlight(pending);
            return;
        }
        _replayBusy = true;
        UpdateProgramReplay();
        try
        {
            var settings = _vm.Settings;
            var folder = SelvoNor.CoreLogic.MediaFolderStorage.OutputDirectory(
                settings.ReplayDirectory, settings.OrganizeMediaByDate);
            Directory.CreateDirectory(folder);
            string initial = Path.GetFullPath(folder);
            string replayKind = ReplayTarget == StudioReplayTarget.MainPicture ? "Main" : "Program";
            // A GUID after the timestamp, which is only to the second, keeps names apart when two
            // highlights start in the same second.
            string destination = Path.Combine(
                initial,
                $"Pririlia-{replayKind}-Highlight-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.mp4");
            _replayStatus.Text = T("study_highlight_starting");
            await _session.SaveAutomaticHighlightAsync(destination, accepted, mediaLease, pending);
            _replayStatus.Text = T("study_replay_saved") + destination;
            _vm.ShowToast(_replayStatus.Text, destination);
        }
        catch (Exception ex)
        {
            // The exception is logged with the highlight's reason and sequence and then only
            // reported in the status text, not rethrown.
            Logger.Error("Studio", ex,
                $"Automatic Program highlight failed reason={accepted.Reason} sequence={accepted.Sequence}");
            _replayStatus.Text = T("s_a79722e84c");
        }
        finally
        {
            _replayBusy = false;
            UpdateProgramReplay();
        }
    }

    private void ScheduleAudioPersistence()
    {
        // Skips changes made while mixer controls are syncing or scene audio is being applied, and
        // skips when the applied scene is no longer in the library.
        if (_syncingMixerControls || _applyingSceneAudio || _closed || _appliedSceneId == Guid.Empty ||
            _sceneLibrary?.Scenes.Any(entry => entry.Id == _appliedSceneId) != true)
        {
            return;
        }

        _scenePersistence.DiscardDeletedAudio(_sceneLibrary.Scenes.Select(entry => entry.Id));
        _scenePersistence.RememberAudio(_appliedSceneId, CaptureAppliedAudio());
        // Each call moves the save deadline to 500 ms after the latest change.
        _audioSaveAfter = Environment.TickCount64 + 500;
        _audioSaveFailed = false;
        UpdateAudioSaveRetry();
    }

    private int? TrackForAudioIdentity(StudioAudioChannelIdentity identity)
    {
        // Capture, microphone and system audio use fixed tracks 0, 1 and 9. Other sources use the
        // matching audio layer's Source plus one, so Source 2 gives track 3, and null when no
        // layer matches.
        if (identity.Role == StudioSceneAudioRole.Capture) return 0;
        if (identity.Role == StudioSceneAudioRole.Microphone) return 1;
        if (identity.Role == StudioSceneAudioRole.System) return 9;
        var layer = _scene.Applied.Layers.FirstOrDefault(layer =>
            StudioSceneAudioPolicy.HasAudio(layer) && layer.RuntimeId == identity.SourceId);
        return layer is null ? null : layer.Source + 1;
    }
}
