/*
 * Builds the picture-layer toolbar for the studio window and enables its buttons from the selected
 * layer's state. It also exposes static hooks that let the main view model read or set the camera
 * layer's adjustments and mirror through the current window. It handles resource pressure in two
 * phases. ApplyResourcePressure turns Program highlights off and either stops there or queues a
 * replay stop, recording the owner session and three epochs. ApplyPendingResourcePressureAsync
 * later checks that those epochs and the owner still match before stopping the replay and settling
 * the stop state.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using WinRT;
using Microsoft.Web.WebView2.Core;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Windows.Storage.Pickers;
using Windows.Storage;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.ViewModels;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using UiColor = Windows.UI.Color;
using UiPoint = Windows.Foundation.Point;
using UiRect = Windows.Foundation.Rect;
using UiSize = Windows.Foundation.Size;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{

    private StackPanel BuildPictureTools()
    {
        var tools = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
        AutomationProperties.SetAutomationId(tools, "StudioPictureTools");
        // Creates a button through AddPictureTool, then overwrites the last _pictureTools entry
        // with this button's requiresDraft and destructive flags. That entry must belong to the
        // button just added, since UpdatePictureTools reads these flags to decide enabling.
        Button Add(string id, IconElement icon, string tip, Action<Button> action,
            bool requiresDraft, bool destructive = false)
        {
            var button = AddPictureTool(tools, id, icon, tip, action, true, destructive);
            _pictureTools[^1] = (button, requiresDraft, destructive);
            return button;
        }

        Add("StudioPictureFill",
            Icons.CreateFluent(FluentMediaIcon.StretchToCanvas, 20),
            T("studio/picture_fill_tip"), button => StretchSelectedPicture(button),
            true);
        Add("StudioPictureFit", Icons.CreateFluent(FluentMediaIcon.FitCanvas, 20),
            T("studio/picture_fit_tip"), button => FitSelectedPicture(button),
            true);
        Add("StudioPictureMirror",
            Icons.CreateFluent(FluentMediaIcon.FlipHorizontal, 20),
            T("s_b7dec07dab"), button => MirrorSelectedPicture(button),
            true);
        Add("StudioPictureFlipVertical",
            Icons.CreateFluent(FluentMediaIcon.FlipVertical, 20), T("studio/flip_vertical_tip"),
            button => FlipSelectedPicture(button), true);
        Add("StudioPictureRotate",
            Icons.CreateFluent(FluentMediaIcon.RotateClockwise, 20),
            T("studio/picture_rotate_tip"), button => RotateSelectedPicture(button),
            true);
        _cropPictureButton = Add("StudioCropPictureButton",
            Icons.CreateFluent(FluentMediaIcon.Crop, 20), T("studio/crop_picture_tip"),
            button => ShowSelectedPictureDetails(button), true);
        // Adjustments, look and beauty pass requiresDraft false, so they stay enabled on a locked
        // layer, unlike the transform tools above.
        Add("StudioPictureAdjustmentsButton",
            Icons.CreateFluent(FluentMediaIcon.PictureAdjustments, 20),
            PictureText("title"), button => _ = ShowPictureAdjustmentsAsync(_selectedSource), false);
        Add("StudioPictureLookButton",
            Icons.CreateFluent(FluentMediaIcon.PictureLook, 20), L10n.L("lut/entry_title"),
            button => _ = ShowPictureLookDialogAsync(_selectedSource), false);
        Add("StudioPictureBeautyButton",
            Icons.CreateFluent(FluentMediaIcon.Beauty, 20), L10n.L("beauty/title"),
            button => _ = ShowPictureAdjustmentsAsync(_selectedSource, beautyOnly: true), false);
        // Front targets the last index, the top of the stack: with three layers that is index 2.
        // Back targets index 0. The draft is only refreshed when MoveLayerTo reports a move.
        Add("StudioPictureFront", Icons.CreateSegoe("\uE7FD", 17), T("studio/picture_bring_tip"),
            button => { if (MoveLayerTo(_selectedSource, _scene.Draft.Layers.Length - 1)) RefreshDraft(true); }, true);
        Add("StudioPictureBack", Icons.CreateSegoe("\uE7FE", 17), T("s_ddec18e299"),
            button => { if (MoveLayerTo(_selectedSource, 0)) RefreshDraft(true); }, true);
        Add("StudioPictureReset", Icons.CreateSegoe("\uE777", 17), T("studio/picture_reset_tip"),
            button => ResetPictureTransform(button), true);
        // Delete is the only tool marked destructive, so it is disabled for the camera layer.
        // Because requiresDraft is false, a locked non-camera layer can still be deleted.
        Add("StudioPictureDelete", Icons.CreateSegoe("\uE74D", 17), T("s_9847db460a"),
            button => RemoveAuxiliary(_selectedSource), false, true);
        // Video controls share this panel and come after the picture tools.
        tools.Children.Add(BuildVideoControls());
        return tools;
    }

    private void UpdatePictureTools(StudioSceneLayer? layer)
    {
        // All tools are disabled when no layer is selected, while busy or while dragging.
        // Otherwise, a locked non-camera layer leaves Fill through Reset disabled, while
        // Adjustments, Look, Beauty and Delete stay enabled.
        foreach (var (button, requiresDraft, destructive) in _pictureTools)
            button.IsEnabled = layer is not null && !_busy && !_dragging &&
                (!requiresDraft || !layer.Locked) && (!destructive || layer.Source != StudioSceneSource.Camera);
        UpdateVideoControls();
    }

    private void SynchronizePrimaryControls()
    {
        // Single throws unless the draft holds exactly one camera layer. A camera layer without
        // adjustments is synchronized with the defaults 0, 1, 1.
        var primary = _scene.Draft.Layers.Single(layer => layer.Source == StudioSceneSource.Camera);
        _vm.SynchronizeStudioCalibration(primary.PrimaryAdjustments ?? new StudioPrimaryAdjustments(
            0f, 1f, 1f));
    }

    /// <summary>
    /// Returns false and changes nothing if there is no open, started, idle window for this view
    /// model, the value is invalid, or the capture picture cannot be edited. Otherwise the camera
    /// layer is replaced by a copy with only PrimaryAdjustments changed, and the draft is redrawn.
    /// </summary>
    internal static bool TrySetPrimaryAdjustments(MainViewModel vm,
        StudioPrimaryAdjustments value)
    {
        var window = _current;
        if (window is null || window._closed || !window._started || window._busy ||
            window._vm != vm || !value.IsValid || !vm.CanEditCapturePicture) return false;
        var draft = window._scene.Draft.Layers.Single(layer => layer.Source ==
            StudioSceneSource.Camera);
        window.ShowDraft();
        window._scene.Update(draft with { PrimaryAdjustments = value });
        window.RefreshDraft(true);
        return true;
    }

    /// <summary>
    /// Same guards as TrySetPrimaryAdjustments, minus value validation. MirrorOverrideSet is set
    /// together with Mirrored, so every call through here marks the mirror as explicitly chosen,
    /// even when setting it to false.
    /// </summary>
    internal static bool TrySetPrimaryMirror(MainViewModel vm, bool mirrored)
    {
        var window = _current;
        if (window is null || window._closed || !window._started || window._busy ||
            window._vm != vm || !vm.CanEditCapturePicture) return false;
        var draft = window._scene.Draft.Layers.Single(layer => layer.Source ==
            StudioSceneSource.Camera);
        window.ShowDraft();
        window._scene.Update(draft with { Mirrored = mirrored, MirrorOverrideSet = true });
        window.RefreshDraft(true);
        return true;
    }

    /// <summary>
    /// Returns null when no window is open for this view model. Unlike the setters, it answers
    /// while the window is busy or not yet started.
    /// </summary>
    internal static bool? PrimaryMirror(MainViewModel vm)
    {
        var window = _current;
        return window is null || window._closed || window._vm != vm ? null
            : window._scene.Draft.Layers.Single(layer => layer.Source ==
                StudioSceneSource.Camera).Mirrored;
    }

    /// <summary>
    /// SelectActiveSource returns a pair. When Item2 is true, the selection of Item1 is committed.
    /// Otherwise the existing layer for this source is restarted, and Single throws if no such
    /// layer exists. Tool states are refreshed on both paths.
    /// </summary>
    private async Task ReplaceSourceAsync(int source)
    {
        var target = _vm.SelectActiveSource(source);
        if (target.Item2) await CommitSourceSelectionAsync(target.Item1);
        else await RestartCurrentSourceAsync(this, _scene.Draft.Layers.Single(layer =>
            layer.Source == source), 1f, 0f, false);
        UpdateCreativeToolStates();
    }

    /// <summary>
    /// A queued stop stays valid only while the window is open and in director mode, all three
    /// epochs still equal the values captured when the stop was queued, and owner is still the
    /// active session. Any change of mode, window or session makes it stale.
    /// </summary>
    private bool ResourcePressureOwnerIsCurrent(StudioSession owner) =>
        !_closed && _vm.IsDirectorMode &&
        _vm.StudioModeEpoch == _resourcePressureModeEpoch &&
        _windowOwnerEpoch == _resourcePressureWindowEpoch &&
        _sessionOwnerEpoch == _resourcePressureSessionEpoch &&
        ReferenceEquals(owner, _session);

    /// <summary>
    /// Returns true when it acted. Any action other than None turns highlights off on the session
    /// and the toggle, including actions that go on to queue a replay stop.
    /// </summary>
    private bool ApplyResourcePressure(StudioResourcePressureAction action, StudioSession owner,
        long modeEpoch)
    {
        if (action == StudioResourcePressureAction.None) return false;
        _programHighlightIntent++;
        _programHighlightStarting = 0;
        owner.SetProgramHighlights(false);
        if (_programHighlightToggle is not null) _programHighlightToggle.IsOn = false;
        if (action == StudioResourcePressureAction.PauseAutomaticHighlights)
        {
            var toast = L10n.L("toast/studio_smart_degrade_highlight");
            if (_replayStatus is not null) _replayStatus.Text = toast;
            _vm.ShowToast(toast);
            Logger.Log("SmartDegrade", "Paused Program automatic audio highlights; replay and active outputs continue");
            UpdateProgramReplay();
            return true;
        }
        // When RequestStop declines, the method returns false even though highlights were already
        // turned off. When it accepts, the owner and epochs captured here are what
        // ResourcePressureOwnerIsCurrent later compares against. The pending toast is shown only
        // while a replay save is running.
        if (_resourcePressureReplayStop.RequestStop())
        {
            _resourcePressureReplayOwner = owner;
            _resourcePressureWindowEpoch = _windowOwnerEpoch;
            _resourcePressureSessionEpoch = _sessionOwnerEpoch;
            _resourcePressureModeEpoch = modeEpoch;
            if (owner.ReplaySaving)
            {
                var toast = L10n.L("toast/studio_smart_degrade_replay_pending");
                if (_replayStatus is not null) _replayStatus.Text = toast;
                _vm.ShowToast(toast);
            }
            Logger.Log("SmartDegrade", $"Queued Program replay stop saving={owner.ReplaySaving}; starting={Interlocked.Read(ref _replayStartingEpoch) != 0}; busy={_replayBusy}; recording={owner.HasRecording}; live={owner.LiveState}");
            UpdateProgramReplay();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A missing or stale owner completes the queued stop without touching the replay, and drops
    /// the owner.
    /// </summary>
    private async Task ApplyPendingResourcePressureAsync()
    {
        var owner = _resourcePressureReplayOwner;
        if (owner is null || !ResourcePressureOwnerIsCurrent(owner))
        {
            _resourcePressureReplayStop.CompleteStop();
            _resourcePressureReplayOwner = null;
            return;
        }
        var starting = Interlocked.Read(ref _replayStartingEpoch) != 0;
        // When TryBeginStop declines, the owner is kept only while the stop is still active, so a
        // later call can retry with the same owner.
        if (!_resourcePressureReplayStop.TryBeginStop(owner.HasReplay, starting,
                owner.ReplaySaving, _replayBusy))
        {
            if (!_resourcePressureReplayStop.IsActive) _resourcePressureReplayOwner = null;
            return;
        }
        // _replayBusy stays set for the whole stop and is cleared in finally, whichever path is
        // taken.
        _replayBusy = true;
        var stopConfirmed = false;
        try
        {
            var stopResult = await StopProgramReplayWithBoundedCleanupRetryAsync(
                owner, "resource-pressure");
            stopConfirmed = stopResult.IsConfirmed;
            // The cleanup-failure flag follows the result: any unconfirmed stop sets it, and a
            // confirmed one clears it.
            _programReplayCleanupFailed = !stopConfirmed;
            // The owner is checked again after the await because mode, window or session may have
            // changed during the stop. Only UI feedback is skipped; finally still settles the stop
            // state.
            if (!ResourcePressureOwnerIsCurrent(owner))
            {
                Logger.Log("SmartDegrade",
                    "Program replay pressure stop completed for a retired owner; stale UI feedback suppressed");
                return;
            }
            var toast = L10n.L(stopResult.IsConfirmed
                ? "toast/studio_smart_degrade_replay_stopped"
                : "toast/studio_smart_degrade_replay_failed");
            if (_replayStatus is not null) _replayStatus.Text = toast;
            _vm.ShowToast(toast);
            Logger.Log("SmartDegrade", $"Program replay pressure stop detached={stopResult.BufferDetached}; active={stopResult.BufferWasActive}; encoder={stopResult.Encoder}; recording={owner.HasRecording}; live={owner.LiveState}; virtualCamera={owner.HasVirtualCamera}");
            if (stopResult.Failure is { } cleanupFailure)
                Logger.Error("SmartDegrade", cleanupFailure,
                    "Program replay pressure cleanup was not confirmed");
        }
        catch (Exception failure)
        {
            // An exception always sets the cleanup-failure flag and is always logged. The toast is
            // shown only if the owner is still current.
            _programReplayCleanupFailed = true;
            if (ResourcePressureOwnerIsCurrent(owner))
            {
                var toast = L10n.L("toast/studio_smart_degrade_replay_failed");
                if (_replayStatus is not null) _replayStatus.Text = toast;
                _vm.ShowToast(toast);
            }
            Logger.Error("SmartDegrade", failure,
                "Program replay pressure stop did not reach a confirmed terminal state");
        }
        finally
        {
            // Only a confirmed stop completes. An unconfirmed result or an exception goes through
            // FailStop.
            if (stopConfirmed) _resourcePressureReplayStop.CompleteStop();
            else _resourcePressureReplayStop.FailStop();
            // The owner is cleared only if it is unchanged, so an owner queued by another
            // ApplyResourcePressure during the await is kept. The replay UI is not updated once
            // the window is closed.
            if (ReferenceEquals(_resourcePressureReplayOwner, owner))
                _resourcePressureReplayOwner = null;
            _replayBusy = false;
            if (!_closed) UpdateProgramReplay();
        }
    }
}
