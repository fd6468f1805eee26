/*
 * Drives the studio window's output controls: it gives the live and record buttons their own
 * accent brushes, enters and leaves a program-only compact presentation, keeps the quality pickers
 * in step with the session's output settings, and refreshes badges, buttons and view-model status
 * text from the session's record and live states. ChangeOutputQualityAsync reads the pickers,
 * suspends the captured videos, reconfigures the preview, and restores the program and videos.
 * Only then does it persist width, height, fps and bitrate, which SavedOutputSettings reads back.
 * SetQualityControls raises _syncingQuality while it writes the pickers, and
 * ChangeOutputQualityAsync returns at once while that flag is set.
 */
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow
{

    /// <summary>
    /// Builds a XAML resource dictionary with Light, Dark and HighContrast theme dictionaries and
    /// merges it into this button's own resources, so the accent keys resolve on the button before
    /// the shared theme. recording selects the red colours in Light and Dark; HighContrast uses the
    /// system highlight colours whatever recording is. Each call adds one more merged dictionary to
    /// the button.
    /// </summary>
    private static void ApplyOutputActionColors(Button button, bool recording)
    {
        // WinUI AccentButton is shared by every control using the theme style.
        // Scope its state brushes per action. Live uses orange
        // (#A44200 light / #FF7900 dark); record uses red.
        static string Theme(string key, string background, string foreground)
            => "<ResourceDictionary x:Key='" + key + "'>"
                + string.Concat(new[] { "AccentButtonBackground", "AccentButtonBackgroundPointerOver", "AccentButtonBackgroundPressed" }
                    .Select(name => $"<SolidColorBrush x:Key='{name}' Color='{background}'/>"))
                + string.Concat(new[] { "AccentButtonForeground", "AccentButtonForegroundPointerOver", "AccentButtonForegroundPressed" }
                    .Select(name => $"<SolidColorBrush x:Key='{name}' Color='{foreground}'/>"))
                + "</ResourceDictionary>";
        // Only the outer dictionary declares the namespaces; the nested theme dictionaries from
        // Theme use the x: prefix they inherit. Each theme sets six keys, covering the normal,
        // pointer-over and pressed states, so hover and press also keep the per-action colours.
        var xaml = "<ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'><ResourceDictionary.ThemeDictionaries>"
            + Theme("Light", recording ? "#B3261E" : "#A44200", "#FFFFFF")
            + Theme("Dark", recording ? "#FF3B46" : "#FF7900", "#FFFFFF")
            + Theme("HighContrast", "{ThemeResource SystemColorHighlightColor}", "{ThemeResource SystemColorHighlightTextColor}")
            + "</ResourceDictionary.ThemeDictionaries></ResourceDictionary>";
        // The markup is parsed at runtime, so a malformed colour or key string surfaces as an
        // exception from this Load call.
        button.Resources.MergedDictionaries.Add((ResourceDictionary)Microsoft.UI.Xaml.Markup.XamlReader.Load(xaml));
    }

    /// <summary>
    /// Switches to the program-only presentation for compact preview and
    /// remembers which view was showing so it can be restored afterward.
    /// </summary>
    internal async Task<bool> SetCompactPresentationAsync(bool compact)
    {
        if (!compact)
        {
            // Leaving compact presentation always reports success once the restore has run.
            RestoreCompactPresentation();
            return true;
        }
        // A stored restore value marks compact presentation as already active, so a repeated
        // request succeeds without doing anything.
        if (_compactPresentationRestoreShowingCurrent.HasValue) return true;
        if (_fullscreenPresentation is not null || _closed || !_started) return false;
        // Captured before any switch so the view that was showing can be restored later.
        var restoreShowingCurrent = _showingCurrent;
        if (!_showingCurrent)
        {
            await ViewProgramOnMainAsync();
        }
        // Checked again after the await, because the window may have closed or stopped meanwhile,
        // or the switch to the program may not have taken effect; the toast is shown only while
        // the window is still open.
        if (_closed || !_started || !_showingCurrent)
        {
            if (!_closed)
            {
                _vm.ShowToast(T("app/libraries/errors/studio"), null);
            }
            return false;
        }
        // Stored only after the switch succeeded, which is what makes the check at the top of this
        // method a reliable marker of an active compact presentation.
        _compactPresentationRestoreShowingCurrent = restoreShowingCurrent;
        SetFullscreenPresentation(true);
        return true;
    }

    private void SetQualityControls(StudioOutputSettings settings)
    {
        _syncingQuality = true;
        try
        {
            // IndexOf returns -1 for a width or frame rate missing from the lists, which leaves
            // that picker with no selection.
            _resolution.SelectedIndex = Array.IndexOf(StudioOutputSettings.Widths, settings.Width);
            _fps.SelectedIndex = Array.IndexOf(StudioOutputSettings.FrameRates, settings.Fps);
            // The bitrate is divided by 1000 and printed with up to three decimals in invariant
            // culture, e.g. 6000 gives "6" and 2500 gives "2.5", always with a dot separator.
            var bitrateLabel = (settings.Bitrate / 1000.0)
                .ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            // The current value is appended so a non-standard bitrate still appears, Distinct
            // drops it when it matches a preset, and sorting by parsed value places it among the
            // presets.
            _bitrate.ItemsSource = BitrateChoices
                .Append(bitrateLabel)
                .Distinct()
                .OrderBy(StudioOutputSettings.ParseKilobits)
                .ToArray();
            _bitrate.SelectedItem = bitrateLabel;
        }
        finally
        {
            // Cleared in finally so a throwing picker update cannot leave quality changes blocked
            // for good.
            _syncingQuality = false;
        }
    }

    /// <summary>The output quality ChangeOutputQualityAsync saved, where it forms a valid setting.</summary>
    internal static StudioOutputSettings? SavedOutputSettings()
    {
        var settings = AppSettings.Instance;
        // Keys never written read as 0, and IsValid then decides whether these values are returned
        // or null.
        var saved = new StudioOutputSettings(settings.Get("Studio.Output.Width", 0), settings.Get("Studio.Output.Height", 0),
            settings.Get("Studio.Output.Fps", 0), settings.Get("Studio.Output.Bitrate", 0));
        return saved.IsValid ? saved : null;
    }

    private async Task ChangeOutputQualityAsync(string? bitrate = null)
    {
        // Ignores picker changes made while SetQualityControls is syncing, as well as changes
        // before start, after close, or before the controls exist.
        if (_syncingQuality || !_started || _closed || !_controlsInitialized) return;
        var next = SelectedOutputSettings(bitrate);
        if (next == _session.OutputSettings) return;
        if (!next.IsValid || !StudioWorkspacePolicy.CanChangeQuality(
                HasOutputActivity, !_session.CanStartRecording, _qualityBusy, _busy))
        {
            // A rejected change puts the pickers back on the session's current settings; only an
            // invalid selection also shows a status message.
            SetQualityControls(_session.OutputSettings);
            if (!next.IsValid) _draftStatus.Text = T("studio_program_quality_invalid");
            return;
        }
        // Both busy flags are raised before UpdateQualityControls so the controls reflect the busy
        // state during the transition; finally lowers them on every path.
        _qualityBusy = true;
        _busy = true;
        UpdateQualityControls();
        // Taken before the try so that success and rollback restore the same set of videos.
        var videos = CaptureVideosForQuality();
        try
        {
            // Order matters: videos are suspended before reconfiguring, the program is restored
            // before the videos, and settings are saved only after every step has succeeded.
            await SuspendVideosForQualityAsync(videos);
            await _session.ReconfigurePreviewAsync(next);
            RestoreProgramAfterQuality();
            await RestoreVideosAfterQualityAsync(videos);
            // Resetting both flags lets errors under the new settings be reported again.
            _reportedError = _reportedRecordError = false;
            AppSettings.Instance.Set("Studio.Output.Width", next.Width);
            AppSettings.Instance.Set("Studio.Output.Height", next.Height);
            AppSettings.Instance.Set("Studio.Output.Fps", next.Fps);
            AppSettings.Instance.Set("Studio.Output.Bitrate", next.Bitrate);
            SetQualityControls(next);
            _draftStatus.Text = T("s_73781bae9d");
        }
        catch (Exception error)
        {
            SetQualityControls(_session.OutputSettings);
            // Restoration has its own try, so a failure there is logged without replacing the
            // original error or skipping its log and status message.
            try
            {
                RestoreProgramAfterQuality();
                await RestoreVideosAfterQualityAsync(videos);
            }
            catch (Exception restoreFailure)
            {
                Logger.Error("Studio", restoreFailure, "Program scene restoration failed after quality rollback");
            }
            Logger.Error("Studio", error, "Program quality transition failed");
            _draftStatus.Text = T("studio_program_quality_failed");
        }
        finally
        {
            _qualityBusy = false;
            _busy = false;
            UpdateQualityControls();
            UpdateSourceButtons();
        }
    }

    private void RefreshOutputState()
    {
        // Elapsed time since a TickCount64 stamp, clamped at zero and formatted as hours, minutes
        // and seconds; e.g. 3,725,000 ms shows 01:02:05.
        string Time(long started) => TimeSpan.FromMilliseconds(
            Math.Max(0, Environment.TickCount64 - started)).ToString(@"hh\:mm\:ss");
        // A stamp of 0 means not yet started, so each timer is stamped on the first refresh that
        // sees the recording or live state.
        if (_session.RecordState == "recording" && _recordStartedAt == 0) _recordStartedAt = Environment.TickCount64;
        if (_session.LiveState == "live" && _liveStartedAt == 0) _liveStartedAt = Environment.TickCount64;
        var recordLabel = _session.RecordState switch
        {
            "recording" => "● REC " + Time(_recordStartedAt),
            "starting" => T("studio_program_status_starting"),
            "finalizing" => T("s_e8adcebd0f"),
            "failed" => T("studio_program_status_failed"),
            _ => ""
        };
        var liveLabel = _session.LiveState switch
        {
            "live" => "● LIVE " + Time(_liveStartedAt),
            "connecting" => T("s_e606cbc309"),
            "reconnecting" => T("studio_program_status_reconnecting"),
            "failed" => T("studio_program_status_failed"),
            _ => ""
        };
        var health = _session.HasEncodedOutputs
            ? T("s_60875a7148") + ": " + OutputHealthLabel(_encoderHealth.State)
            : "";
        // Empty parts are dropped before joining, e.g. recording and live give "● REC 00:01:10 · ●
        // LIVE 00:00:30" plus health; when every part is empty the badge falls back to the preview
        // health label.
        var outputLabel = string.Join(" · ", new[] { recordLabel, liveLabel, health }
            .Where(value => value.Length > 0));
        _outputBadge.Text = outputLabel.Length == 0 ? PreviewHealthLabel() : outputLabel;
        RefreshProgramEnhancementNotice();
        // Stop stays visible while finalizing so the saving label can show, but it is enabled only
        // during an actual recording; start is visible exactly when stop is hidden.
        _recordStop.Visibility = _session.HasRecording || _session.RecordState == "finalizing"
            ? Visibility.Visible : Visibility.Collapsed;
        _recordStop.IsEnabled = !_closed && !IsApplicationClosing
            && !_recordStopPending && !_recordStopInProgress && _session.HasRecording;
        _recordStart.Visibility = _recordStop.Visibility == Visibility.Visible
            ? Visibility.Collapsed : Visibility.Visible;
        var accessBadge = _vm.FeatureAccessBadge(
            CoreLogic.WindowsMembershipFeature.SimultaneousOutputs);
        // The access badge is appended only when live is not stopped, concurrent outputs are not
        // allowed and the badge text is non-empty.
        _recordStart.Content = T("studio_program_record")
            + (_session.LiveState != "stopped" && !_vm.StudioConcurrentOutputAllowed
                && accessBadge.Length > 0 ? " · " + accessBadge : "");
        _separateAudioCheck.Content = T("studio_program_missing_link_record_video_only")
            + (_vm.SeparateAudioAccessBadge.Length == 0 ? "" : " · " + _vm.SeparateAudioAccessBadge);
        _recordStop.Content = _session.RecordState == "finalizing"
            ? T("studio_program_saving_video") : T("studio_program_stop_record");
        ToolTipService.SetToolTip(_recordStart, T("s_8666612b24"));
        _stop.Visibility = _session.LiveState != "stopped" ? Visibility.Visible : Visibility.Collapsed;
        _start.Visibility = _stop.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        _stop.IsEnabled = StudioWorkspacePolicy.CanRequestLiveStop(
            _session.LiveState, _liveStopPending, _liveStopInProgress, _closed || IsApplicationClosing);
        _start.Content = T("studio_program_live")
            + (_vm.StreamingAccessBadge.Length == 0 ? "" : " · " + _vm.StreamingAccessBadge);
        // Label priority: a pending or running stop wins, then connecting or reconnecting,
        // otherwise the plain stop label.
        _stop.Content = _liveStopPending || _liveStopInProgress
            ? T("studio_program_saving_stop_live")
            : _session.LiveState is "connecting" or "reconnecting"
                ? T("studio_program_discard_cancel") : T("studio_program_stop_live");
        ToolTipService.SetToolTip(_start, T("s_d49841b92a"));
        // The active recording directory is shown only when one is known and a recording is
        // running or cannot start; otherwise the configured directory is shown, with the
        // dated-folder suffix when media is organized by date.
        var explicitOutputDirectory = (_session.HasRecording || !_session.CanStartRecording)
            && _activeRecordingDirectory is not null;
        var directory = explicitOutputDirectory ? _activeRecordingDirectory : _vm.Settings.OutputDirectory;
        var directoryText = (explicitOutputDirectory
            ? T("s_5ecc836540")
            : T("studio_program_save_to"))
            + directory;
        if (!explicitOutputDirectory && _vm.Settings.OrganizeMediaByDate)
        {
            directoryText += T("studio_program_folder_today");
        }
        // Updating only on change avoids resetting the label and its tooltip on every refresh.
        if (_recordDirectoryLabel.Text != directoryText) { _recordDirectoryLabel.Text = directoryText; ToolTipService.SetToolTip(_recordDirectoryLabel, directory); }
        var settings = _session.OutputSettings;
        var directorChanges = HasDirectorChanges ? T("s_d9fab20334") : T("s_ff544b403f");
        // The singular key is used only for exactly one source; zero and larger counts use the
        // other form.
        var appliedSources = Helpers.L10n.L(
            _session.AppliedSourceCount == 1
                ? "windows/studio/applied_source_count_one"
                : "windows/studio/applied_source_count_other",
            _session.AppliedSourceCount);
        _vm.StudioProgramPictureStatus = string.Join(" · ", new[] { T("s_3556cd0744"), _appliedSceneName, appliedSources, directorChanges });
        _vm.StudioProgramResolutionText = $"{settings.Width}×{settings.Height}";
        _vm.StudioProgramFps = settings.Fps;
        _vm.StudioProgramReplayStatus = _session.ReplaySaving ? T("studio_program_saving_replay") : _session.HasReplay
            ? string.Join(" · ", Helpers.L10n.L("windows/studio/program_replay_seconds", _session.ReplaySeconds),
                _session.ProgramHighlightsEnabled ? T("studio_program_highlights_on") : T("studio_program_highlights_off"))
            : T("s_cf600547c0");
        // Encoder health is used while encoded outputs exist, otherwise preview health.
        var activeHealth = _session.HasEncodedOutputs ? _encoderHealth.State : _previewHealth.State;
        _vm.StudioProgramHealthStatus = T("s_72514787e2") + ": " + OutputHealthLabel(activeHealth);
        // Levels: Flowing is 1, Warming or Degraded is 2, Stalled, Unavailable or Faulted is 3,
        // and any other state is 0.
        _vm.StudioProgramHealthLevel = activeHealth is CoreLogic.StudioOutputHealthState.Warming or CoreLogic.StudioOutputHealthState.Degraded ? 2
            : activeHealth is CoreLogic.StudioOutputHealthState.Stalled or CoreLogic.StudioOutputHealthState.Unavailable or CoreLogic.StudioOutputHealthState.Faulted ? 3
            : activeHealth == CoreLogic.StudioOutputHealthState.Flowing ? 1 : 0;
        _vm.StudioOutputStatus = outputLabel;
        _vm.StudioProgramHasRecording = _session.HasRecording;
        _vm.StudioProgramHasLive = _session.LiveState == "live";
        _vm.CanStopStudioLive = _session.LiveState != "stopped" && !_liveStopPending;
        _separateAudioCheck.IsEnabled = !_session.HasRecording && _session.RecordState != "finalizing";
        // Reconnecting keeps counting from the original live stamp, and "starting" is treated like
        // "connecting" here although the badge label above has no case for it.
        _vm.StudioLiveIndicator = _session.LiveState switch
        {
            "live" => T("studio_program_live_on") + "  " + Time(_liveStartedAt),
            "reconnecting" => T("studio_program_reconnecting") + "  " + Time(_liveStartedAt),
            "connecting" or "starting" => T("studio_program_connecting"),
            "failed" => T("s_f6bd717600"),
            _ => ""
        };
        RefreshPictureBeautySchedule(true);
    }

    /// <summary>
    /// Resolves the save folder from the configured directory and the date-organizing option,
    /// passing null as the third argument.
    /// </summary>
    private string RecordingDirectory() => CoreLogic.MediaFolderStorage.OutputDirectory(
        _vm.Settings.OutputDirectory,
        _vm.Settings.OrganizeMediaByDate,
        null);
}
