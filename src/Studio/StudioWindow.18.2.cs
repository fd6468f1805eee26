using System;
using System.Linq;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private static Microsoft.UI.Xaml.Controls.Grid BuildScopeHeader(string title, string scope,
        V2GuideFeature? feature = null)
    {
        var grid = new Microsoft.UI.Xaml.Controls.Grid();
        var text = new Microsoft.UI.Xaml.Controls.TextBlock
        {
            Text = title,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
            VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center
        };
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(text, scope);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(text, title);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(text, scope);
        grid.Children.Add(text);
        return grid;
    }

    private void UpdateDockLayout(double width, double height)
    {
        if (_fullscreenPresentation is not null)
        {
            if (_sceneRailColumn is not null)
                _sceneRailColumn.Width = new Microsoft.UI.Xaml.GridLength(0);
            return;
        }
        var layout = StudioWorkspaceSizing.Calculate(width, height, _dockHeight);
        if (_sceneRailColumn is not null)
            _sceneRailColumn.Width = new Microsoft.UI.Xaml.GridLength(layout.Item1);
        foreach (var panel in _dockPanels)
        {
            panel.Height = layout.Item2;
        }
        if (_dockSplitter is not null)
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetItemStatus(_dockSplitter,
                L10n.L("windows/studio/dock_height_current", layout.Item2));
    }

    private void ApplyDockHeight(Microsoft.UI.Xaml.Controls.Grid owner, double desiredHeight, bool persist)
    {
        _dockHeight = StudioWorkspaceSizing.ClampDesiredDockHeight(desiredHeight);
        UpdateDockLayout(owner.ActualWidth, owner.ActualHeight);
        if (persist)
            AppSettings.Instance.Set("Studio.Dock.Height.v3", _dockHeight);
    }

    private static void ApplyOutputActionColors(Microsoft.UI.Xaml.Controls.Button button, bool recording)
    {
        string Theme(string key, string background, string foreground) =>
            $"<ResourceDictionary x:Key='{key}'>" +
            string.Concat(new[] { "AccentButtonBackground", "AccentButtonBackgroundPointerOver", "AccentButtonBackgroundPressed" }
                .Select(name => $"<SolidColorBrush x:Key='{name}' Color='{background}'/>")) +
            string.Concat(new[] { "AccentButtonForeground", "AccentButtonForegroundPointerOver", "AccentButtonForegroundPressed" }
                .Select(name => $"<SolidColorBrush x:Key='{name}' Color='{foreground}'/>")) +
            "</ResourceDictionary>";
        var xaml = "<ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<ResourceDictionary.ThemeDictionaries>" +
            Theme("Light", recording ? "#B3261E" : "#A44200", "#FFFFFF") +
            Theme("Dark", recording ? "#FF3B46" : "#FF7900", "#FFFFFF") +
            Theme("HighContrast", "{ThemeResource SystemColorHighlightColor}", "{ThemeResource SystemColorHighlightTextColor}") +
            "</ResourceDictionary.ThemeDictionaries></ResourceDictionary>";
        button.Resources.MergedDictionaries.Add((Microsoft.UI.Xaml.ResourceDictionary)Microsoft.UI.Xaml.Markup.XamlReader.Load(xaml));
    }

    private void SelectOutputSettings(bool quality)
    {
        if (_liveSettings is null || _qualitySettings is null) return;
        _liveSettings.Visibility = _qualitySettings.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
    }

    private void RevealDock()
    {
        if (_fullscreenPresentation is not null) return;
        _dock.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        if (_dockSplitter is not null) _dockSplitter.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        UpdateDockLayout(_root.ActualWidth, _root.ActualHeight);
    }

    internal void RevealEditingControls()
    {
        if (App.MainWindow?.IsCompactPreviewMode == true)
            App.MainWindow.ExitCompactPreview();
        if (_fullscreenPresentation is not null)
        {
            if (_vm.IsGameMode)
                _vm.ToggleGameModeCommand.Execute(null);
            if (_fullscreenPresentation is not null)
                SetFullscreenPresentation(false);
        }
        RevealDock();
        ShowDraft();
    }

    internal async Task<bool> SetCompactPresentationAsync(bool compact)
    {
        if (!compact)
        {
            RestoreCompactPresentation();
            return true;
        }
        if (_compactPresentationRestoreShowingCurrent.HasValue)
            return true;
        if (_fullscreenPresentation is not null || _closed || !_started)
            return false;
        var restoreShowingCurrent = _showingCurrent;
        if (!_showingCurrent)
            await ViewProgramOnMainAsync();
        if (_closed || !_started || !_showingCurrent)
        {
            if (!_closed)
                _vm.ShowToast(T("s_ff55a57bbd"));
            return false;
        }
        _compactPresentationRestoreShowingCurrent = restoreShowingCurrent;
        SetFullscreenPresentation(true);
        return true;
    }

    internal void RestoreCompactPresentation()
    {
        var restoreShowingCurrent = _compactPresentationRestoreShowingCurrent;
        if (restoreShowingCurrent is null) return;
        _compactPresentationRestoreShowingCurrent = null;
        SetFullscreenPresentation(false);
        if (_closed || !_started) return;
        if (restoreShowingCurrent == false) ShowDraft(); else ResumeCurrentView();
    }

    internal void SetFullscreenPresentation(bool fullscreen)
    {
        if (fullscreen)
        {
            if (_fullscreenPresentation is not null) return;
            _fullscreenPresentation = new FullscreenPresentationSnapshot(
                _root.Padding,
                _root.RowSpacing,
                _root.ColumnSpacing,
                _sceneRailColumn?.Width ?? new Microsoft.UI.Xaml.GridLength(0),
                _sceneRail?.Visibility ?? Microsoft.UI.Xaml.Visibility.Collapsed,
                _directorControls?.Visibility ?? Microsoft.UI.Xaml.Visibility.Collapsed,
                _dock.Visibility,
                _dockSplitter?.Visibility ?? Microsoft.UI.Xaml.Visibility.Collapsed,
                _editCanvas.Opacity,
                _editCanvas.IsHitTestVisible,
                _dockPanels.Select(panel => panel.Height).ToArray());
            _root.Padding = new Microsoft.UI.Xaml.Thickness(0);
            _root.RowSpacing = 0;
            _root.ColumnSpacing = 0;
            if (_sceneRailColumn is not null) _sceneRailColumn.Width = new Microsoft.UI.Xaml.GridLength(0);
            if (_sceneRail is not null) _sceneRail.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            if (_directorControls is not null) _directorControls.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _dock.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            if (_dockSplitter is not null) _dockSplitter.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            _editCanvas.Opacity = 0;
            _editCanvas.IsHitTestVisible = false;
            return;
        }
        var snapshot = _fullscreenPresentation;
        if (snapshot is null) return;
        _fullscreenPresentation = null;
        _root.Padding = snapshot.RootPadding;
        _root.RowSpacing = snapshot.RootRowSpacing;
        _root.ColumnSpacing = snapshot.RootColumnSpacing;
        if (_sceneRailColumn is not null) _sceneRailColumn.Width = snapshot.SceneRailWidth;
        if (_sceneRail is not null) _sceneRail.Visibility = snapshot.SceneRailVisibility;
        if (_directorControls is not null) _directorControls.Visibility = snapshot.DirectorControlsVisibility;
        _dock.Visibility = snapshot.DockVisibility;
        if (_dockSplitter is not null) _dockSplitter.Visibility = snapshot.DockSplitterVisibility;
        _editCanvas.Opacity = snapshot.EditCanvasOpacity;
        _editCanvas.IsHitTestVisible = snapshot.EditCanvasIsHitTestVisible;
        _editCanvas.Visibility = _showingCurrent ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        for (var i = 0; i < Math.Min(_dockPanels.Count, snapshot.DockPanelHeights.Length); i++)
            _dockPanels[i].Height = snapshot.DockPanelHeights[i];
        if (_root.ActualWidth > 0 && _root.ActualHeight > 0)
            UpdateDockLayout(_root.ActualWidth, _root.ActualHeight);
    }

    private StudioOutputSettings SelectedOutputSettings(string? bitrate = null)
    {
        var width = StudioOutputSettings.Widths[Math.Clamp(_resolution.SelectedIndex, 0, 2)];
        return new StudioOutputSettings(
            width, width * 9 / 16,
            StudioOutputSettings.FrameRates[Math.Clamp(_fps.SelectedIndex, 0, 4)],
            StudioOutputSettings.ParseKilobits(bitrate ?? _bitrate.SelectedItem as string ?? "6000"));
    }

    private void SetQualityControls(StudioOutputSettings settings)
    {
        _syncingQuality = true;
        try
        {
            _resolution.SelectedIndex = Array.IndexOf(StudioOutputSettings.Widths, settings.Width);
            _fps.SelectedIndex = Array.IndexOf(StudioOutputSettings.FrameRates, settings.Fps);
            var label = (settings.Bitrate / 1000d).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            _bitrate.ItemsSource = BitrateChoices.Append(label).Distinct()
                .OrderBy(StudioOutputSettings.ParseKilobits).ToArray();
            _bitrate.SelectedItem = label;
        }
        finally
        {
            _syncingQuality = false;
        }
    }

    private void UpdateQualityControls()
    {
        var available = StudioWorkspacePolicy.CanChangeQuality(
            HasOutputActivity,
            !_session.CanStartRecording,
            _qualityBusy,
            _busy);
        _resolution.IsEnabled = _fps.IsEnabled = _bitrate.IsEnabled = available;
    }

    private async Task ChangeOutputQualityAsync(string? bitrate = null)
    {
        if (_syncingQuality || !_started || _closed || !_controlsInitialized) return;
        var next = SelectedOutputSettings(bitrate);
        if (next == _session.OutputSettings) return;
        if (!next.IsValid ||
            !StudioWorkspacePolicy.CanChangeQuality(HasOutputActivity, !_session.CanStartRecording, _qualityBusy, _busy))
        {
            SetQualityControls(_session.OutputSettings);
            if (!next.IsValid) _draftStatus.Text = T("s_c0669cdbb1");
            return;
        }
        _qualityBusy = true;
        _busy = true;
        UpdateQualityControls();
        var videos = CaptureVideosForQuality();
        try
        {
            await SuspendVideosForQualityAsync(videos);
            await _session.ReconfigurePreviewAsync(next);
            RestoreProgramAfterQuality();
            await RestoreVideosAfterQualityAsync(videos);
            _reportedError = _reportedRecordError = false;
            AppSettings.Instance.Set("Studio.Output.Width", next.Width);
            AppSettings.Instance.Set("Studio.Output.Height", next.Height);
            AppSettings.Instance.Set("Studio.Output.Fps", next.Fps);
            AppSettings.Instance.Set("Studio.Output.Bitrate", next.Bitrate);
            SetQualityControls(next);
            _draftStatus.Text = T("s_73781bae9d");
        }
        catch (Exception ex)
        {
            SetQualityControls(_session.OutputSettings);
            try
            {
                RestoreProgramAfterQuality();
                await RestoreVideosAfterQualityAsync(videos);
            }
            catch (Exception restoreError)
            {
                Logger.Error("Studio", restoreError,
                    "Program scene restoration failed after quality rollback");
            }
            Logger.Error("Studio", ex, "Program quality transition failed");
            _draftStatus.Text = T("s_72f69bcfdf");
        }
        finally
        {
            _qualityBusy = false;
            _busy = false;
            UpdateQualityControls();
            UpdateSourceButtons();
        }
    }

    private async Task<bool> EnsureAppliedOutputReadyAsync(
        Action<string>? showFailure = null)
    {
        if (_session.EncoderRecoveryRequired)
        {
            ShowEncoderRecoveryRequired(null, "output-admission");
            return false;
        }
        if (_singleLinkOnlyRuntime)
        {
            if (SingleLinkProgramOutputIsCurrent()) return true;
            var failure = T("s_cfae06e129");
            _draftStatus.Text = failure;
            if (showFailure is not null)
                showFailure(failure);
            else
                _vm.ShowToast(failure);
            return false;
        }
        if (!HasOutputActivity && HasDirectorChanges)
        {
            if (!CanSynchronizeIdle || !_started || _closed || _session.HasNativeOutputOwnership)
            {
                var failure = T("s_ca6ba1e9aa");
                _draftStatus.Text = failure;
                if (showFailure is not null)
                    showFailure(failure);
                else
                    _vm.ShowToast(failure);
                return false;
            }
            _autoSyncRequested = false;
            var applied = await ApplyDirectorAsync();
            if (!applied || HasDirectorChanges)
            {
                if (HasDirectorChanges) _autoSyncRequested = true;
                var failure = _lastDirectorApplyFailureMessage ?? T("s_8872d77bca");
                var failureCode = _lastDirectorApplyFailureMessage is null
                    ? (applied ? "changes_remain" : "apply_returned_false")
                    : _lastDirectorApplyFailureCode;
                Logger.Log(
                    "Studio",
                    $"Director output admission rejected code={failureCode} applied={applied} changesRemain={HasDirectorChanges} rollbackFailed={_lastDirectorApplyRollbackFailed}");
                _draftStatus.Text = failure;
                if (showFailure is not null)
                    showFailure(failure);
                else
                    _vm.ShowToast(failure);
                UpdateDraftAction();
                UpdateSourceButtons();
                return false;
            }
        }
        return true;
    }

    private void QueueIdleSynchronization()
    {
        if (!_autoSyncRequested || _autoSyncQueued || !_started || _closed ||
            !CanSynchronizeIdle || _session.HasNativeOutputOwnership)
        {
            return;
        }
        _autoSyncQueued = true;
        if (!DispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                if (_autoSyncRequested && CanSynchronizeIdle && !_closed && !_session.HasNativeOutputOwnership)
                {
                    _autoSyncRequested = false;
                    await ApplyDirectorAsync();
                }
            }
            finally
            {
                _autoSyncQueued = false;
                UpdateDraftAction();
                UpdateSourceButtons();
            }
        }))
        {
            _autoSyncQueued = false;
        }
    }

    private void RefreshOutputState()
    {
        string Time(long started) => TimeSpan.FromMilliseconds(Math.Max(0, Environment.TickCount64 - started)).ToString(@"hh\:mm\:ss");
        if (_session.RecordState == "recording" && _recordStartedAt == 0) _recordStartedAt = Environment.TickCount64;
        if (_session.LiveState == "live" && _liveStartedAt == 0) _liveStartedAt = Environment.TickCount64;

        var recordingText = _session.RecordState switch
        {
            "recording" => "● REC " + Time(_recordStartedAt),
            "starting" => T("s_5526919954"),
            "finalizing" => T("s_e8adcebd0f"),
            "failed" => T("s_ef21f7ec89"),
            _ => ""
        };
        var liveText = _session.LiveState switch
        {
            "live" => "● LIVE " + Time(_liveStartedAt),
            "connecting" => T("s_e606cbc309"),
            "reconnecting" => T("s_379f9fb404"),
            "failed" => T("s_f6bd717600"),
            _ => ""
        };
        var encoderText = _session.HasEncodedOutputs
            ? T("s_60875a7148") + ": " + OutputHealthLabel(_encoderHealth.State)
            : "";
        var outputStatus = string.Join(" · ", new[] { recordingText, liveText, encoderText }.Where(value => value.Length != 0));
        _outputBadge.Text = outputStatus.Length == 0 ? PreviewHealthLabel() : outputStatus;
        _recordStop.Visibility = _session.HasRecording || _session.RecordState == "finalizing"
            ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        _recordStop.IsEnabled = !_closed && !IsApplicationClosing && !_recordStopPending &&
                                !_recordStopInProgress && _session.HasRecording;
        _recordStart.Visibility = _recordStop.Visibility == Microsoft.UI.Xaml.Visibility.Visible
            ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        var recordingLimit = _vm.FeatureAccessBadge(WindowsMembershipFeature.SimultaneousOutputs);
        _recordStart.Content = T("s_0ce6c52978") + (_session.LiveState == "stopped" || _vm.StudioConcurrentOutputAllowed || recordingLimit.Length == 0 ? "" : " · " + recordingLimit);
        _separateAudioCheck.Content = T("s_d48dd7bc9e") + (_vm.SeparateAudioAccessBadge.Length == 0 ? "" : " · " + _vm.SeparateAudioAccessBadge);
        _recordStop.Content = _session.RecordState == "finalizing" ? T("s_b6df9eec4d") : T("s_55ff679521");
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(_recordStart, T("s_8666612b24"));
        _stop.Visibility = _session.LiveState != "stopped" ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        _start.Visibility = _stop.Visibility == Microsoft.UI.Xaml.Visibility.Visible ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        _stop.IsEnabled = StudioWorkspacePolicy.CanRequestLiveStop(
            _session.LiveState,
            _liveStopPending,
            _liveStopInProgress,
            _closed || IsApplicationClosing);
        var liveLimit = _vm.StreamingAccessBadge;
        _start.Content = T("s_096329be89") + (liveLimit.Length == 0 ? "" : " · " + liveLimit);
        _stop.Content = _liveStopPending || _liveStopInProgress
            ? T("s_5d0320af5f")
            : _session.LiveState is "connecting" or "reconnecting" ? T("s_5d0320af5f") : T("s_e88068fb17");
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(_start, T("s_d49841b92a"));
        var recordingIsSeparate = (_session.HasRecording || !_session.CanStartRecording) &&
            _activeRecordingDirectory is not null;
        var recordingDirectory = recordingIsSeparate
            ? _activeRecordingDirectory!
            : _vm.Settings.OutputDirectory;
        var directoryText = (recordingIsSeparate
                ? T("s_5ecc836540")
                : T("s_3ae21290a9")) + recordingDirectory;
        if (!recordingIsSeparate && _vm.Settings.OrganizeMediaByDate)
            directoryText += T("s_eebb67c74a");
        if (_recordDirectoryLabel.Text != directoryText)
        {
            _recordDirectoryLabel.Text = directoryText;
            Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(_recordDirectoryLabel, recordingDirectory);
        }
        var output = _session.OutputSettings;
        var directorLabel = HasDirectorChanges ? T("s_d9fab20334") : T("s_ff544b403f");
        var sourceLabel = L10n.L(_session.AppliedSourceCount == 1
            ? "windows/studio/applied_source_count_one"
            : "windows/studio/applied_source_count_other",
            _session.AppliedSourceCount);
        _vm.StudioProgramPictureStatus = string.Join(" · ", T("s_3556cd0744"), _appliedSceneName, sourceLabel, directorLabel);
        _vm.StudioProgramResolutionText = $"{output.Width}×{output.Height}";
        _vm.StudioProgramFps = output.Fps;
        _vm.StudioProgramReplayStatus = _session.ReplaySaving
            ? T("s_b2a2e48b49")
            : _session.HasReplay
                ? string.Join(" · ", L10n.L("windows/studio/program_replay_seconds", _session.ReplaySeconds),
                    _session.ProgramHighlightsEnabled ? T("s_798a0212f3") : T("s_6005ed2cec"))
                : T("s_cf600547c0");
        var outputHealthState = _session.HasEncodedOutputs
            ? _encoderHealth.State
            : _previewHealth.State;
        _vm.StudioProgramHealthStatus = T("s_72514787e2") + ": " + OutputHealthLabel(outputHealthState);
        _vm.StudioProgramHealthLevel = outputHealthState switch
        {
            StudioOutputHealthState.Flowing => 1,
            StudioOutputHealthState.Warming or StudioOutputHealthState.Degraded => 2,
            StudioOutputHealthState.Stalled or StudioOutputHealthState.Unavailable or
            StudioOutputHealthState.Faulted => 3,
            _ => 0
        };
        _vm.StudioOutputStatus = outputStatus;
        _vm.StudioProgramHasRecording = _session.HasRecording;
        _vm.StudioProgramHasLive = _session.LiveState == "live";
        _vm.CanStopStudioLive = _session.LiveState != "stopped" && !_liveStopPending;
        _separateAudioCheck.IsEnabled = !_session.HasRecording && _session.RecordState != "finalizing";
        _vm.StudioLiveIndicator = _session.LiveState switch
        {
            "live" => T("s_77fe5d28db") + "  " + Time(_liveStartedAt),
            "reconnecting" => T("s_379f9fb404") + "  " + Time(_liveStartedAt),
            "connecting" or "starting" => T("s_e606cbc309"),
            "failed" => T("s_f6bd717600"),
            _ => ""
        };
        RefreshPictureBeautySchedule(true);
    }

    private void ShowLiveFeedback(string message)
    {
        _liveFeedback.Text = message;
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(_liveFeedback, message);
        _liveFeedback.Visibility = string.IsNullOrEmpty(message) ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
    }

    private string RecordingDirectory()
    {
        return MediaFolderStorage.OutputDirectory(
            _vm.Settings.OutputDirectory, _vm.Settings.OrganizeMediaByDate);
    }
}
