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
        if (_closed || !_started || _programToolsFlyout is null) return;
        UpdateProgramReplay();
        _programToolsFlyout.ShowAt(anchor);
    }

    private void UpdateProgramReplay()
    {
        // Resource Pressure can change without a new draft frame.
        _session.RefreshProgramHighlightConfiguration();
        if (_replayToggle is null) return;
        if (_resourcePressureReplayStop.IsActive &&
            !_resourcePressureReplayStop.RequiresRestart &&
            !_replayBusy && !_session.ReplaySaving)
        {
            ApplyPendingResourcePressureAsync();
            return;
        }
        _replayToggle.Content = _session.HasReplay
            ? T("s_14966ec531")
            : T("study_replay_start");
        bool resourcePressure = _resourcePressureReplayStop.IsActive;
        if (_replayTargetChoice is not null)
        {
            _replayTargetChoice.IsEnabled = CanChangeReplayTarget;
            _replayTargetChoice.SelectedIndex = (int)ReplayTarget;
        }
        if (_replayScope is not null)
        {
            _replayScope.Text = L10n.L(ReplayTarget == StudioReplayTarget.ProgramPicture
                ? "studio/replay/scope/program"
                : "studio/replay/scope/main");
        }
        _replayToggle.IsEnabled = (_session.HasReplay || ReplayTargetAvailable) &&
            !resourcePressure && !_programReplayCleanupFailed && !_replayBusy &&
            !_session.ReplaySaving && !_busy && _started && !_closed &&
            (_session.HasReplay || CanOfferNewOutput);
        _replaySave.IsEnabled = _programHighlight.IsEnabled =
            ReplayTargetAvailable &&
            !resourcePressure && !_replayBusy && !_session.ReplaySaving &&
            _session.HasReplay && _session.ReplayAdmitted &&
            _session.ReplaySeconds >= 1;
        if (_session.HasReplay && !_session.ReplayAdmitted && !_replayBusy)
        {
            _ = ToggleProgramReplayAsync();
        }
        if (_programHighlightToggle is not null)
        {
            _programHighlightToggle.IsEnabled = ReplayTargetAvailable && !resourcePressure &&
                !_replayBusy && !_closed && _started &&
                !_session.EncoderRecoveryRequired;
            if (_programHighlightStarting == 0 && !_replayBusy &&
                !_session.ProgramHighlightsEnabled && _programHighlightToggle.IsOn)
            {
                // Only a fully started automatic preference is presented.  A
                // stop/cancel/failure cannot be mistaken for accepted enablement.
                _programHighlightToggle.IsOn = false;
            }
        }
        if (!_replayBusy && !_session.ReplaySaving)
        {
            if (_session.TryBeginProgramHighlight(
                    out var accepted, out var pending, out var mediaLease))
            {
                _ = SaveAutomaticProgramHighlightAsync(accepted, pending, mediaLease);
            }
        }
    }

    private async Task SaveAutomaticProgramHighlightAsync(
        StudioProgramHighlightAcceptedEvent accepted,
        StudioProgramHighlightPendingToken pending,
        StudioReplayMediaLease mediaLease)
    {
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
        if (_syncingMixerControls || _applyingSceneAudio || _closed || _appliedSceneId == Guid.Empty ||
            _sceneLibrary?.Scenes.Any(entry => entry.Id == _appliedSceneId) != true)
        {
            return;
        }

        _scenePersistence.DiscardDeletedAudio(_sceneLibrary.Scenes.Select(entry => entry.Id));
        _scenePersistence.RememberAudio(_appliedSceneId, CaptureAppliedAudio());
        _audioSaveAfter = Environment.TickCount64 + 500;
        _audioSaveFailed = false;
        UpdateAudioSaveRetry();
    }

    private async void QueueAudioPersistence()
    {
        if (_closed || _audioSaveQueued || _audioSaveFailed || _busy || !_automaticScenePersistenceAllowed ||
            !_scenePersistence.HasPendingAudio ||
            Environment.TickCount64 < _audioSaveAfter)
        {
            return;
        }

        _audioSaveQueued = true;
        var batch = _scenePersistence.SnapshotAudio();
        try
        {
            // Revisions can be added while the metadata write is in flight.  Keep
            // every byte the write covered, preserve newer additions, and retry.
            await _scenePersistence.RunAsync(async () =>
            {
                if (batch.Entries.Count > 0)
                {
                    await _sceneLibrary.RejournalAudioPayloadsAsync(batch.Entries);
                }
                _sceneLibrary = await SelvoNor.CoreLogic.StudioSceneLibrary.SaveOwnerMetadataAudioUpdateAsync(
                    _sceneLibrary with { ReplayTarget = ReplayTarget },
                    _scenePersistence.AudioStore,
                    batch.Entries,
                    batch.RetainedPayloadKeys);
                _scenePersistence.ClearAudio(batch);
                if (!_closed) _draftStatus.Text = T("studio_sound_saved");
            });
        }
        catch (Exception ex)
        {
            _audioSaveFailed = true;
            Logger.Error("Studio", ex, "Sound-only metadata save failed; previous scene bytes retained");
            if (!_closed) _draftStatus.Text = T("s_16273a59cd");
        }
        finally
        {
            _audioSaveQueued = false;
            UpdateAudioSaveRetry();
        }
    }

    private int? TrackForAudioIdentity(StudioAudioChannelIdentity identity)
    {
        if (identity.Role == StudioSceneAudioRole.Capture) return 0;
        if (identity.Role == StudioSceneAudioRole.Microphone) return 1;
        if (identity.Role == StudioSceneAudioRole.System) return 9;
        var layer = _scene.Applied.Layers.FirstOrDefault(layer =>
            StudioSceneAudioPolicy.HasAudio(layer) && layer.RuntimeId == identity.SourceId);
        return layer is null ? null : (int)layer.Source + 1;
    }
}
