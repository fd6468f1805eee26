using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Plugins.OptionalTools;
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
    private UIElement BuildProgramReplay()
    {
        var panel = new StackPanel { Spacing = 16, Width = 400, MaxWidth = 480 };
        panel.Children.Add(new TextBlock { Text = T("study_replay"), FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.WrapWholeWords });
        _replayTargetChoice = new RadioButtons { Header = L10n.L("studio/replay/target/label"), MaxColumns = 2 };
        _replayTargetChoice.Items.Add(L10n.L("studio/replay/target/program"));
        _replayTargetChoice.Items.Add(L10n.L("studio/replay/target/main"));
        _replayTargetChoice.SelectedIndex = (int)ReplayTarget;
        AutomationProperties.SetAutomationId(_replayTargetChoice, "StudioReplayTarget");
        AutomationProperties.SetName(_replayTargetChoice, L10n.L("studio/replay/target/label"));
        _replayTargetChoice.SelectionChanged += async (_, _) =>
        {
            int selectedIndex = _replayTargetChoice.SelectedIndex;
            if (selectedIndex == (int)ReplayTarget)
            {
                return;
            }

            // A stale UI event must never move a replay/memory from one captured
            // Scene to another after the Applied Scene changed underneath it.
            if (!CanChangeReplayTarget || _sceneLibrary is null ||
                selectedIndex is < 0 or > 1)
            {
                _replayTargetChoice.SelectedIndex = (int)ReplayTarget;
                return;
            }

            _sceneLibrary = _sceneLibrary with { ReplayTarget = (StudioReplayTarget)selectedIndex };
            UpdateProgramReplay();
            await SaveDraftAutomaticallyAsync();
        };
        panel.Children.Add(_replayTargetChoice);
        _replayScope = new TextBlock { TextWrapping = TextWrapping.WrapWholeWords };
        panel.Children.Add(_replayScope);
        _replayToggle = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        _replaySave = new Button { Content = T("s_3393842db8"), HorizontalAlignment = HorizontalAlignment.Stretch };
        _programHighlight = new Button { Content = T("study_highlight_make"), HorizontalAlignment = HorizontalAlignment.Stretch };
        _replayStatus = new TextBlock { TextWrapping = TextWrapping.WrapWholeWords, FontSize = 12 };
        _replayToggle.Click += async (_, _) => await ToggleProgramReplayAsync();
        _replaySave.Click += async (_, _) => await SaveProgramReplayAsync(false);
        _programHighlight.Click += async (_, _) => await SaveProgramReplayAsync(true);
        _programHighlightToggle = new ToggleSwitch { Header = T("s_beafa1db33"), OnContent = string.Empty, OffContent = string.Empty };
        AutomationProperties.SetAutomationId(_programHighlightToggle, "StudioAutomaticHighlights");
        _programHighlightToggle.Toggled += async (_, _) =>
        {
            // The intent epoch prevents a superseded start from enabling highlights
            // after the user toggled them off again.
            if (!_programHighlightToggle.IsOn)
            {
                _programHighlightIntent++;
                _programHighlightStarting = 0;
                _session.SetProgramHighlights(false);
                return;
            }

            long intent = ++_programHighlightIntent;
            _programHighlightStarting = intent;
            var owner = _session;
            try
            {
                if (!ReplayTargetAvailable)
                {
                    _programHighlightToggle.IsOn = false;
                    return;
                }
                if (!_vm.RequireMembershipFeature(WindowsMembershipFeature.Highlight, "pro/access_required"))
                {
                    _programHighlightToggle.IsOn = false;
                    return;
                }
                if (!owner.HasReplay)
                {
                    await ToggleProgramReplayAsync();
                }
                if (_closed || !_vm.IsDirectorMode || !ReferenceEquals(owner, _session) ||
                    intent != _programHighlightIntent || !_programHighlightToggle.IsOn)
                {
                    return;
                }
                owner.SetProgramHighlights(owner.HasReplay);
                if (owner.ProgramHighlightsEnabled)
                {
                    _vm.NotifyResourcePressureConsumerEnabled(
                        StudioResourcePressureAction.PauseAutomaticHighlights);
                }
                _programHighlightToggle.IsOn = owner.ProgramHighlightsEnabled;
            }
            finally
            {
                if (_programHighlightStarting == intent)
                {
                    _programHighlightStarting = 0;
                }
                if (!_closed) UpdateProgramReplay();
            }
        };
        panel.Children.Add(_programHighlightToggle);
        panel.Children.Add(new TextBlock { Text = T("study_highlight_hint"), TextWrapping = TextWrapping.WrapWholeWords, FontSize = 12, Opacity = .7 });
        var actions = new StackPanel { Spacing = 8 };
        actions.Children.Add(_replayToggle);
        actions.Children.Add(_replaySave);
        actions.Children.Add(_programHighlight);
        panel.Children.Add(actions);
        panel.Children.Add(_replayStatus);
        AutomationProperties.SetAutomationId(_replayToggle, "StudioReplayBufferToggle");
        AutomationProperties.SetAutomationId(_replaySave, "StudioReplaySave");
        AutomationProperties.SetAutomationId(_programHighlight, "StudioHighlightMark");

        var titleBlock = new StackPanel { Spacing = 1, HorizontalAlignment = HorizontalAlignment.Left };
        titleBlock.Children.Add(new TextBlock
        {
            Text = T("study_program"),
            FontWeight = FontWeights.SemiBold,
        });
        titleBlock.Children.Add(new TextBlock
        {
            Text = T("s_382976b708"),
            FontSize = 11,
            Opacity = .72,
            TextTrimming = TextTrimming.CharacterEllipsis,
        });
        var titleContent = new Grid { ColumnSpacing = 8 };
        titleContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        titleContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        titleContent.Children.Add(new SymbolIcon
        {
            Symbol = Symbol.Video,
            VerticalAlignment = VerticalAlignment.Center,
        });
        Grid.SetColumn(titleBlock, 1);
        titleContent.Children.Add(titleBlock);
        _programToolsFlyout = new Flyout { Content = panel };
        _programToolsFlyout.Opened += (_, _) => _replayToggle?.Focus(FocusState.Programmatic);
        var toggle = new Button
        {
            Content = titleContent,
            Flyout = _programToolsFlyout,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(10, 7, 10, 7),
        };
        AutomationProperties.SetAutomationId(toggle, "StudioProgramTools");
        AutomationProperties.SetName(toggle, T("study_program_tools"));
        ToolTipService.SetToolTip(toggle, T("study_program_tools"));
        UpdateProgramReplay();
        return toggle;
    }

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
    private async Task ToggleProgramReplayAsync()
    {
        if (_replayBusy || _closed || _programReplayCleanupFailed) return;
        if (!_session.HasReplay && _session.EncoderRecoveryRequired)
        {
            ShowEncoderRecoveryRequired(operation: "replay-start");
            return;
        }
        if (!_session.HasReplay)
        {
            if (!_vm.RequireMembershipFeature(WindowsMembershipFeature.Replay, "pro/access_required"))
            {
                return;
            }
            if (!await EnsureAppliedOutputReadyAsync() || !AdmitNewOutput()) return;
        }
        var owner = _session;
        var intent = Interlocked.Increment(ref _replayIntentEpoch);
        bool starting = !owner.HasReplay;
        if (starting) Volatile.Write(ref _replayStartingEpoch, intent);
        _replayBusy = true;
        try
        {
            if (owner.HasReplay)
            {
                var stopped = await StopProgramReplayWithBoundedCleanupRetryAsync(owner, "user-toggle");
                _programReplayCleanupFailed = !stopped.IsConfirmed;
                if (!_closed && ReferenceEquals(owner, _session) &&
                    intent == Volatile.Read(ref _replayIntentEpoch))
                {
                    _replayStatus.Text = stopped.IsConfirmed
                        ? T("s_e12fb15727")
                        : L10n.L("toast/studio_smart_degrade_replay_failed");
                }
                return;
            }
            var startupRevision = (ulong)(intent > 0 ? intent : 0);
            var admission = CaptureReplayStartAdmission(owner, ReplayTarget, startupRevision);
            await owner.StartReplayAsync(admission);
            // If the user changed the target or Scene while the replay was
            // preparing, the superseded replay must not survive.
            var admittedMainSelection = admission.Selection;
            if (admittedMainSelection is not null && !IsCurrentMainReplaySelection(owner, admittedMainSelection))
            {
                await owner.StopReplayAsync();
                throw new OperationCanceledException(
                    "Applied main replay source changed during startup.");
            }
            bool current = !_closed &&
                ReferenceEquals(owner, _session) &&
                intent == Volatile.Read(ref _replayIntentEpoch);
            bool requested = owner.HasReplay && current;
            if (requested) _vm.NotifyResourcePressureConsumerEnabled(StudioResourcePressureAction.StopReplayAfterCurrentSave);
            if (current)
            {
                _replayStatus.Text = owner.HasReplay
                    ? T("s_15305085eb")
                    : T("s_74738b9ccc");
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Program replay transition failed");
            if (!_closed && ReferenceEquals(owner, _session) &&
                intent == Volatile.Read(ref _replayIntentEpoch))
            {
                _replayStatus.Text = starting
                    ? T("s_74738b9ccc")
                    : L10n.L("toast/studio_smart_degrade_replay_failed");
            }
        }
        finally
        {
            if (starting) Interlocked.CompareExchange(ref _replayStartingEpoch, 0, intent);
            _replayBusy = false;
            if (!_closed) UpdateProgramReplay();
        }
    }

    private async Task SaveProgramReplayAsync(bool highlight)
    {
        if (_replayBusy || _closed || _session.ReplaySaving ||
            (highlight && !_vm.RequireMembershipFeature(WindowsMembershipFeature.Highlight, "pro/access_required"))) return;
        _replayBusy = true;
        UpdateProgramReplay();
        try
        {
            var settings = _vm.Settings;
            var folder = SelvoNor.CoreLogic.MediaFolderStorage.OutputDirectory(settings.ReplayDirectory, settings.OrganizeMediaByDate);
            Directory.CreateDirectory(folder);
            string initial = Path.GetFullPath(folder);
            string replayKind = ReplayTarget == StudioReplayTarget.MainPicture ? "Main" : "Program";
            string destination = Path.Combine(initial, $"Pririlia-{replayKind}-{(highlight ? "Highlight" : "Replay")}-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.mp4");
            _replayStatus.Text = highlight ? T("study_highlight_starting") : T("study_replay_saving");
            await _session.SaveReplayAsync(destination, highlight);
            _replayStatus.Text = T("study_replay_saved") + destination;
            _vm.ShowToast(_replayStatus.Text, destination);
        }
        catch (Exception ex)
        {
            Logger.Log("Studio", $"Replay export failed target={ReplayTarget} concurrent_allowed={_vm.StudioConcurrentOutputAllowed} diagnostic={RuntimeExceptionDiagnostic.Describe(ex)}");
            _replayStatus.Text = T("study_replay_failed");
        }
        finally
        {
            _replayBusy = false;
            UpdateProgramReplay();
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

    private void UpdateAudioSaveRetry()
    {
        if (_retryAudioSave is null || _closed) return;
        _retryAudioSave.Visibility = _audioSaveFailed ? Visibility.Visible : Visibility.Collapsed;
        _retryAudioSave.IsEnabled = !_audioSaveQueued && !_busy && _automaticScenePersistenceAllowed;
    }

    private static StudioAudioChannelIdentity AudioIdentity(int track, StudioSceneLayer? source = null) =>
        source is null
            ? new StudioAudioChannelIdentity(
                track switch { 0 => StudioSceneAudioRole.Capture, 1 => StudioSceneAudioRole.Microphone, _ => StudioSceneAudioRole.System })
            : new StudioAudioChannelIdentity(StudioSceneAudioRole.Source, source.RuntimeId);

    // Track numbers are never a cross-Scene identity.  One runtime tuple per
    // physical source lets the UI add, remove or reorder strips without making
    // an old, disabled source control the next source in the array.
    private StudioAudioChannelIdentity[] AudioChannelCandidates() => new StudioAudioChannelIdentity[]
        {
            new(StudioSceneAudioRole.Capture),
            new(StudioSceneAudioRole.Microphone),
            new(StudioSceneAudioRole.System),
        }
        .Concat(_scene.Draft.Layers.Concat(_scene.Applied.Layers)
            .Where(StudioSceneAudioPolicy.HasAudio)
            .DistinctBy(layer => layer.RuntimeId)
            .Select(layer => new StudioAudioChannelIdentity(StudioSceneAudioRole.Source, layer.RuntimeId)))
        .ToArray();

    private void SynchronizeAudioChannelOrder(IEnumerable<StudioSceneAudio>? preferred = null)
    {
        var normalized = StudioAudioChannelOrder.Normalize(
            preferred?.Select(StudioAudioChannelIdentity.From) ?? _audioChannelOrder,
            AudioChannelCandidates());
        _audioChannelOrder.Clear();
        _audioChannelOrder.AddRange(normalized);
        var retained = normalized.ToHashSet();
        foreach (var unavailableIdentity in _audioChannelAvailability.Keys
                     .Where(value => !retained.Contains(value)).ToArray())
        {
            _audioChannelAvailability.Remove(unavailableIdentity);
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
