/*
 * Builds the playback flyout for a selected video-file layer and the virtual camera output row,
 * and exposes static Director camera state to the shell. Pause, replay and seek clicks go through
 * ControlVideoAsync or SeekVideoAsync. Each one sets _busy, takes a new epoch from NewEpoch, and
 * awaits the video source. It then stores that epoch on the draft runtime only if the same source
 * and runtime are still current. UpdateVideoControls re-reads the selected layer and its status
 * and rewrites the flyout, raising _syncingVideo so its own writes are not taken as user edits.
 * The camera members read _current and wait in 100 ms polls for busy flags to clear before
 * toggling the camera.
 */
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using MF = Vortice.MediaFoundation.MediaFactory;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Creates the flyout controls once and keeps them in fields. UpdateVideoControls returns early
    /// until these fields exist. The returned button starts collapsed and is shown only while the
    /// selected draft layer is a video file.
    /// </summary>
    private Button BuildVideoControls()
    {
        StackPanel controls = new() { Spacing = 8, MaxWidth = 360 };
        StackPanel buttons = new() { Orientation = Orientation.Horizontal, Spacing = 6 };
        _videoPause = new Button();
        _videoReplay = new Button { Content = T("s_0761263da3") };
        AutomationProperties.SetAutomationId(_videoPause, "StudioVideoPause");
        AutomationProperties.SetAutomationId(_videoReplay, "StudioVideoReplay");
        // Pause and replay share one handler, and the flag only changes which command code
        // ControlVideoAsync sends.
        _videoPause.Click += async (_, _) => await ControlVideoAsync(false);
        _videoReplay.Click += async (_, _) => await ControlVideoAsync(true);
        buttons.Children.Add(_videoPause);
        buttons.Children.Add(_videoReplay);
        controls.Children.Add(buttons);
        controls.Children.Add(_videoState);
        Grid seekRow = new() { ColumnSpacing = 8 };
        seekRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        seekRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The 24-hour bound (86,400 seconds) holds only until UpdateVideoControls replaces Maximum
        // with the current duration in seconds.
        _videoSeekPosition = new NumberBox
        {
            Header = T(""),
            Minimum = 0,
            Maximum = 24 * 60 * 60,
            SmallChange = 1,
            Value = 0
        };
        AutomationProperties.SetAutomationId(_videoSeekPosition, "StudioVideoSeekPosition");
        // Tracking focus lets UpdateVideoControls leave a value the user is typing untouched
        // instead of overwriting it with the playback position.
        _videoSeekPosition.GotFocus += (_, _) => _videoSeekEditing = true;
        _videoSeekPosition.LostFocus += (_, _) => _videoSeekEditing = false;
        // Only user edits mark the seek as dirty, because writes made by UpdateVideoControls run
        // with _syncingVideo set. The flag is cleared by a completed seek or by a change of
        // selected runtime.
        _videoSeekPosition.ValueChanged += (_, _) =>
        {
            if (!_syncingVideo)
            {
                _videoSeekDirty = true;
            }
        };
        _videoSeekButton = new Button { Content = T(""), VerticalAlignment = VerticalAlignment.Bottom };
        AutomationProperties.SetAutomationId(_videoSeekButton, "StudioVideoSeek");
        _videoSeekButton.Click += async (_, _) => await SeekVideoAsync();
        Grid.SetColumn(_videoSeekButton, 1);
        seekRow.Children.Add(_videoSeekPosition);
        seekRow.Children.Add(_videoSeekButton);
        controls.Children.Add(seekRow);
        _videoLoop = new ToggleSwitch { Header = T("") };
        AutomationProperties.SetAutomationId(_videoLoop, "StudioVideoLoop");
        // The handler records VideoLoops in the draft scene only and sends nothing to the player.
        // ApplyVideoLoops is what pushes the flag to each video source.
        _videoLoop.Toggled += (_, _) =>
        {
            if (_syncingVideo || _busy || _closed)
            {
                return;
            }

            // Layers are matched by Source, so if several draft layers share the selected source,
            // the first one wins.
            StudioSceneLayer layer = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
            if (layer is null || layer.Kind != StudioSourceKind.VideoFile || layer.Locked)
            {
                return;
            }

            ShowDraft();
            _scene.Update(layer with { VideoLoops = _videoLoop.IsOn });
            RefreshDraft(true);
        };
        controls.Children.Add(_videoLoop);
        controls.Children.Add(new TextBlock
        {
            Text = T(""),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12
        });
        _videoControls = new Button
        {
            Content = T("s_25edadb487"),
            Flyout = new Flyout { Content = controls },
            Visibility = Visibility.Collapsed
        };
        AutomationProperties.SetAutomationId(_videoControls, "StudioVideoControls");
        return _videoControls;
    }

    /// <summary>
    /// Sends a play-state command to the selected unlocked video layer when its status is 1, 2 or
    /// 3. Replay, or state 3, sends 2; state 2 without replay sends 1; state 1 sends 0. For
    /// example, pressing pause in state 2 sends 1, while replay in any of the three states sends 2.
    /// </summary>
    private async Task ControlVideoAsync(bool replay)
    {
        if (_busy || _closed)
        {
            return;
        }

        StudioSceneLayer layer = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
        if (layer is null || layer.Kind != StudioSourceKind.VideoFile || layer.Locked ||
            !_videos.TryGetValue(layer.Source, out StudioVideoFileSource video))
        {
            return;
        }

        StudioVideoStatus status = video.Status();
        if (status.State is not (1 or 2 or 3))
        {
            return;
        }

        // _busy disables the other controls during the await and makes further clicks return at
        // once. The finally block always clears it.
        _busy = true;
        ulong epoch = NewEpoch(layer.Source);
        try
        {
            await video.ControlAsync(replay || status.State == 3
                ? 2
                : status.State == 2
                    ? 1
                    : 0, epoch, false);
            // The window may close, the source may be replaced or the layer's runtime may change
            // during the await. The epoch is stored only if the same video object is still
            // registered and the draft runtime still Matches the layer, so a late completion
            // cannot stamp a newer runtime.
            if (_closed || !_videos.TryGetValue(layer.Source, out StudioVideoFileSource current) || !ReferenceEquals(video, current) ||
                !_runtimes.TryGetValue(layer.Source, out StudioSourceRuntime draftRuntime) || !draftRuntime.Matches(layer))
            {
                return;
            }

            _runtimes[layer.Source] = draftRuntime with { Epoch = epoch };
            // The applied epoch is updated only when this layer's RuntimeId is also present in the
            // applied scene.
            if (_scene.Applied.Layers.Any(actual => actual.RuntimeId == layer.RuntimeId))
            {
                _appliedEpochs[layer.Source] = epoch;
            }
        }
        catch
        {
            // A failure from the source becomes draft status text and is not rethrown. The finally
            // block still clears _busy and refreshes both control sets.
            _draftStatus.Text = T("");
        }
        finally
        {
            _busy = false;
            UpdateVideoControls();
            UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Syncs the flyout to the selected draft layer. It does nothing before BuildVideoControls has
    /// run. A layer whose source is not in _videos is treated as state 4, which disables playback
    /// and seek.
    /// </summary>
    private void UpdateVideoControls()
    {
        if (_videoControls is null ||
            _videoPause is null ||
            _videoReplay is null ||
            _videoLoop is null ||
            _videoSeekPosition is null ||
            _videoSeekButton is null)
        {
            return;
        }

        StudioSceneLayer layer = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
        bool video = layer?.Kind == StudioSourceKind.VideoFile;
        _videoControls.Visibility = video ? Visibility.Visible : Visibility.Collapsed;
        if (!video)
        {
            return;
        }

        StudioVideoStatus status = _videos.TryGetValue(layer.Source, out StudioVideoFileSource source)
            ? source.Status()
            : new StudioVideoStatus { State = 4 };
        // States 2 and 3 share one pause label, and every other state gets the other label.
        _videoPause.Content = status.State is 2 or 3
            ? T("")
            : T("");
        _videoPause.IsEnabled = _videoReplay.IsEnabled = !layer.Locked && !_busy &&
            status.State is 1 or 2 or 3;
        _videoState.Text = status.State switch
        {
            1 => T(""),
            2 => T(""),
            3 => T("s_ddefc9d59c"),
            _ => T("")
        };
        // Status times are in 100 ns ticks. For example, a position of 900,000,000 ticks reads as
        // 01:30. With no positive duration, no time suffix is added.
        if (status.Duration100ns > 0)
        {
            _videoState.Text += $" · {TimeSpan.FromTicks(status.Position100ns):mm\\:ss} / {TimeSpan.FromTicks(status.Duration100ns):mm\\:ss}";
        }

        // While this flag is raised, the ValueChanged and Toggled handlers ignore these writes.
        _syncingVideo = true;
        try
        {
            // Ticks are converted to seconds here. A duration of 1,200,000,000 ticks sets Maximum
            // to 120, and a zero or negative duration sets it to 0.
            _videoSeekPosition.Maximum = Math.Max(0, status.Duration100ns / (double)TimeSpan.TicksPerSecond);
            // A new runtime always resets the box and drops any pending edit. For the same
            // runtime, the live position is shown only while the user is neither typing nor
            // holding an unsent value.
            if (_videoSeekRuntimeId != layer.RuntimeId || (!_videoSeekEditing && !_videoSeekDirty))
            {
                _videoSeekRuntimeId = layer.RuntimeId;
                _videoSeekDirty = false;
                // The clamp keeps a position past the reported duration within the box's range.
                _videoSeekPosition.Value = Math.Clamp(status.Position100ns / (double)TimeSpan.TicksPerSecond, 0, _videoSeekPosition.Maximum);
            }

            // Seeking also needs a positive duration, since the target is checked against it.
            _videoSeekPosition.IsEnabled = _videoSeekButton.IsEnabled = !layer.Locked && !_busy &&
                status.State is 1 or 2 or 3 &&
                status.Duration100ns > 0;
        }
        finally
        {
            _syncingVideo = false;
        }

        // The loop switch is set in its own guarded block, so its Toggled handler does not write
        // the value back into the scene.
        _syncingVideo = true;
        try
        {
            _videoLoop.IsOn = layer.VideoLoops;
            _videoLoop.IsEnabled = !layer.Locked && !_busy;
        }
        finally
        {
            _syncingVideo = false;
        }
    }

    /// <summary>
    /// Seeks the selected unlocked video layer to the box value in seconds. The value must be
    /// finite and between 0 and the duration; otherwise the call returns without marking busy. For
    /// example, 12.5 seconds is rounded to 125,000,000 ticks.
    /// </summary>
    private async Task SeekVideoAsync()
    {
        if (_busy || _closed || _videoSeekPosition is null)
        {
            return;
        }

        StudioSceneLayer layer = _scene.Draft.Layers.FirstOrDefault(layer => layer.Source == _selectedSource);
        if (layer is null || layer.Kind != StudioSourceKind.VideoFile || layer.Locked ||
            !_videos.TryGetValue(layer.Source, out StudioVideoFileSource video))
        {
            return;
        }

        StudioVideoStatus status = video.Status();
        double seconds = _videoSeekPosition.Value;
        if (status.State is not (1 or 2 or 3) ||
            !double.IsFinite(seconds) || seconds < 0 || seconds > status.Duration100ns / (double)TimeSpan.TicksPerSecond)
        {
            return;
        }

        _busy = true;
        ulong epoch = NewEpoch(layer.Source);
        try
        {
            await video.SeekAsync(checked((long)Math.Round(seconds * TimeSpan.TicksPerSecond)), epoch);
            if (_closed || !_videos.TryGetValue(layer.Source, out StudioVideoFileSource current) || !ReferenceEquals(video, current) ||
                !_runtimes.TryGetValue(layer.Source, out StudioSourceRuntime draftRuntime) || !draftRuntime.Matches(layer))
            {
                return;
            }

            // The same staleness check as in ControlVideoAsync guards this epoch update.
            _runtimes[layer.Source] = draftRuntime with { Epoch = epoch };
            if (_scene.Applied.Layers.Any(actual => actual.RuntimeId == layer.RuntimeId))
            {
                _appliedEpochs[layer.Source] = epoch;
            }

            // Clearing the dirty flag lets the next UpdateVideoControls show the live position
            // again. If the check above returns early, the flag stays set.
            _videoSeekDirty = false;
        }
        catch
        {
            _draftStatus.Text = T("");
        }
        finally
        {
            _busy = false;
            UpdateVideoControls();
            UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Sends each video layer's VideoLoops value to its source without awaiting the result. Layers
    /// whose source is not in _videos are skipped. Failures are logged inside SetVideoLoopAsync, so
    /// the discarded tasks do not surface exceptions.
    /// </summary>
    private void ApplyVideoLoops(StudioScene scene)
    {
        foreach (StudioSceneLayer layer in scene.Layers.Where(layer => layer.Kind == StudioSourceKind.VideoFile))
        {
            if (_videos.TryGetValue(layer.Source, out StudioVideoFileSource video))
            {
                _ = SetVideoLoopAsync(video, layer.VideoLoops);
            }
        }
    }

    private static async Task SetVideoLoopAsync(StudioVideoFileSource video, bool loop)
    {
        try
        {
            // Code 3 is sent with epoch 0 and the loop flag. Unlike the play and seek commands, no
            // epoch is taken and no runtime is updated.
            await video.ControlAsync(3, 0, loop);
        }
        catch
        {
            Logger.Log("Studio", "Video loop command did not complete");
        }
    }
    //
    // Director camera state for the shell. A missing or closed Director
    // window reads as off, and toggling it then does nothing.
    //
    internal static bool IsDirectorCurrent
    {
        get
        {
            // _current is read once into a local, so all the checks run against the same window
            // even if the field changes.
            StudioWindow studio = _current;
            return studio is not null && !studio._closed && studio._vm.IsDirectorMode;
        }
    }

    internal static bool IsDirectorCameraOn
    {
        get
        {
            StudioWindow studio = _current;
            return studio is not null && !studio._closed && studio._session.HasVirtualCamera;
        }
    }

    internal static bool IsDirectorCameraBusy
    {
        get
        {
            StudioWindow studio = _current;
            return studio is not null && !studio._closed && studio._cameraBusy;
        }
    }

    internal static Task ToggleDirectorCameraAsync()
    {
        StudioWindow studio = _current;
        return studio is null || studio._closed ? Task.CompletedTask : studio.ToggleVirtualCameraAsync();
    }

    /// <summary>
    /// True only while the virtual camera is the single active output of this view model's open
    /// window. The camera must be on and not toggling. There must be no single-link recording
    /// lease, encoded output, replay save, program highlights (enabled or starting), replay start
    /// or recording in "finalizing".
    /// </summary>
    internal static bool CameraIsOnlyOutputOwner(MainViewModel vm)
    {
        StudioWindow studio = _current;
        return studio is not null && !studio._closed && studio._vm == vm && studio._session.HasVirtualCamera && !studio._cameraBusy &&
            Volatile.Read(in studio._singleLinkRecordingStartLease) is null && !studio._session.HasEncodedOutputs && !studio._session.ReplaySaving &&
            !studio._session.ProgramHighlightsEnabled && studio._programHighlightStarting == 0 &&
            Volatile.Read(in studio._replayStartingEpoch) == 0 && studio._session.RecordState != "finalizing";
    }

    /// <summary>
    /// Restores the camera for the matching view model after a failed mode switch. It polls up to
    /// 50 times at 100 ms, about 5 seconds, while the window is busy. Reaching that limit does not
    /// stop the toggle: the camera is turned on if the window is open, in Director mode and has no
    /// camera.
    /// </summary>
    internal static async Task RestoreCameraAfterFailedSwitchAsync(MainViewModel vm)
    {
        StudioWindow workspace = _current;
        if (workspace is null || workspace._closed || workspace._vm != vm)
        {
            return;
        }
        for (int wait = 0; wait < 50 && !workspace._closed && vm.IsDirectorMode && (workspace._busy || workspace._cameraBusy); wait++)
        {
            await Task.Delay(100);
        }
        if (!workspace._closed && vm.IsDirectorMode && !workspace._session.HasVirtualCamera)
        {
            await workspace.ToggleVirtualCameraAsync();
        }
    }

    /// <summary>
    /// Asks VirtualCameraRoutePolicy what to do on entering Director, based on whether the single
    /// feed is active and whether membership allows the camera. Proceed leaves everything as it is.
    /// Otherwise the single feed is stopped, and if it is still active the method quietly gives up.
    /// StopWithNotice ends with a toast. The other path waits up to 80 × 100 ms, about 8 seconds,
    /// for the window to be started and idle. It then turns the camera on and shows a toast if it
    /// did not come up.
    /// </summary>
    private async Task HandOverSingleCameraToProgramAsync()
    {
        try
        {
            VirtualCameraModeSwitchAction action = VirtualCameraRoutePolicy.OnEnterDirector(
                SinglePreviewVirtualCameraController.IsSingleFeedActive,
                _vm.CanUseMembershipFeature(WindowsMembershipFeature.VirtualCamera));
            if (action == VirtualCameraModeSwitchAction.Proceed)
            {
                return;
            }
            await SinglePreviewVirtualCameraController.StopSingleFeedAsync();
            if (SinglePreviewVirtualCameraController.IsSingleFeedActive)
            {
                return;
            }
            if (action == VirtualCameraModeSwitchAction.StopWithNotice)
            {
                ShowCameraHandoverToast("v21_hub/vcam/switch_stopped_needs_access");
                return;
            }
            for (int wait = 0; wait < 80 && !_closed && _vm.IsDirectorMode && (!_started || _busy || _cameraBusy); wait++)
            {
                await Task.Delay(100);
            }
            if (_closed || !_vm.IsDirectorMode || !_started || _session.HasVirtualCamera)
            {
                return;
            }
            await ToggleVirtualCameraAsync();
            if (!_session.HasVirtualCamera)
            {
                ShowCameraHandoverToast("v21_hub/vcam/switch_handover_failed");
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Virtual camera handover to Program did not complete");
        }
    }

    private void ShowCameraHandoverToast(string key)
    {
        // A lookup that returns an empty string, or the key itself, shows no toast.
        string text = L10n.L(key);
        if (text.Length != 0 && text != key)
        {
            _vm.ShowToast(text, null);
        }
    }

    /// <summary>
    /// Lays out the row as icon, label and status stack, tier text and button. The label, status,
    /// tier and button fields are assigned before RefreshVirtualCamera runs, so that call can fill
    /// them in.
    /// </summary>
    private UIElement BuildVirtualCameraButton()
    {
        var row = new Border
        {
            Padding = new Thickness(12, 9, 12, 9),
            MinHeight = 54,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            CornerRadius = new CornerRadius(8)
        };
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Children.Add(new FontIcon
        {
            Glyph = "\uE714", FontSize = 18,
            Foreground = new SolidColorBrush(Colors.DarkOrange),
            VerticalAlignment = VerticalAlignment.Center
        });
        var labels = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        _cameraOutputLabel = new TextBlock
        {
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        _cameraOutputStatus = new TextBlock
        {
            FontSize = 11,
            Opacity = 0.68,
            TextWrapping = TextWrapping.Wrap
        };
        labels.Children.Add(_cameraOutputLabel);
        labels.Children.Add(_cameraOutputStatus);
        Grid.SetColumn(labels, 1);
        grid.Children.Add(labels);
        _cameraOutputTier = new TextBlock
        {
            FontSize = 10,
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(_cameraOutputTier, 2);
        grid.Children.Add(_cameraOutputTier);
        var button = new Button { MinWidth = 72, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(button, 3);
        grid.Children.Add(button);
        row.Child = grid;
        AutomationProperties.SetAutomationId(row, "StudioVirtualCameraRow");
        AutomationProperties.SetAutomationId(button, "StudioVirtualCamera");
        button.Click += async (_, _) => await ToggleVirtualCameraAsync();
        _cameraOutputButton = button;
        RefreshVirtualCamera();
        return row;
    }
}
