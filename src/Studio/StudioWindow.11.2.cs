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
using SelvoNor.Meeting;
using SelvoNor.Resources;
using SelvoNor.Time;
using SelvoNor.ViewModels;
using SelvoNor.Windows.Core.Platform;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using UiColor = Microsoft.UI.Color;
using UiPoint = Windows.Foundation.Point;
using UiRect = Windows.Foundation.Rect;
using UiSize = Windows.Foundation.Size;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private unsafe void PushPictureColors(StudioScene scene, StudioNativeSceneLayer[] layers, bool apply)
    {
        var luts = new StudioNativeSceneLut[layers.Length];
        var beauty = scene.Layers.Select(layer =>
        {
            var recipe = layer.EffectiveBeautyRecipe;
            return new StudioNativeBeautyRecipeV2
            {
                Version = 2,
                Smoothing = recipe.Smoothing,
                Lift = recipe.Lift,
                Warmth = recipe.Warmth,
                Contrast = recipe.Contrast,
                Rosiness = recipe.Rosiness,
                SlimFace = recipe.SlimFace,
                Jaw = recipe.Jaw,
                EyeSize = recipe.EyeSize,
            };
        }).ToArray();
        var localSkinFactors = scene.Layers.Select(layer =>
            SkinSmoothingPolicy.AmountForBuiltin(layer.Look?.Id)).ToArray();
        var pins = new List<GCHandle>();
        var beforeNative = _vm.CaptureDirectorColorAdmission(scene);
        if (!beforeNative()) throw new UnauthorizedAccessException("Scene color permission changed.");
        var requestedApplied = apply ? scene : _scene.Applied;
        var pictureDraftVisible = _vm.IsDirectorMode && _previewPresented && !_showingCurrent;
        _pictureBeautyDraftVisible = pictureDraftVisible;
        var pictureProgramActive = HasOutputActivity ||
            (_vm.IsDirectorMode && _previewPresented && _showingCurrent);
        _pictureBeautyProgramActive = pictureProgramActive;
        try
        {
            for (var index = 0; index < layers.Length; index++)
            {
                var look = scene.Layers[index].Look;
                if (look is null) continue;
                var bytes = PictureLutBytes(look);
                var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                pins.Add(pin);
                luts[index] = new StudioNativeSceneLut
                {
                    Bytes = pin.AddrOfPinnedObject(),
                    Length = bytes.Length,
                    Strength = look.Strength,
                };
            }
            fixed (StudioNativeSceneLayer* layerPointer = layers)
            fixed (StudioNativeSceneLut* lutPointer = luts)
            fixed (StudioNativeBeautyRecipeV2* beautyPointer = beauty)
            fixed (float* localSkinPointer = localSkinFactors)
            {
                if (StudioNative.cc_studio_scene_recipe_v2(layerPointer, lutPointer,
                    beautyPointer, localSkinPointer, layers.Length, apply ? 1 : 0) < 0)
                    throw new InvalidOperationException("Invalid native picture color snapshot.");
            }
            _pictureBeauty.UpdateSchedule(scene, requestedApplied, _selectedSource,
                pictureDraftVisible, pictureProgramActive);
            _pictureBeauty.SetEnabled(
                requestedApplied.Layers.Concat(scene.Layers).Any(layer =>
                    layer.Visible && layer.Layout.Opacity > 0f &&
                    layer.EffectiveBeautyRecipe.Enabled) &&
                _vm.CaptureMembershipAdmission(WindowsMembershipFeature.Beauty));
            // Only a committed native snapshot may enter background color/routing
            // publication.
            if (apply) _session.SetPictureColorAdmission(beforeNative);
        }
        finally
        {
            foreach (var pin in pins) pin.Free();
            var retained = _scene.Draft.Layers.Concat(_scene.Applied.Layers).Concat(scene.Layers)
                .Where(layer => layer.Look is not null).Select(layer => layer.Look!.Id)
                .ToHashSet(StringComparer.Ordinal);
            foreach (var id in _pictureLutPayloads.Keys.Where(id => !retained.Contains(id)).ToArray())
                _pictureLutPayloads.Remove(id);
        }
    }

    private void RefreshPictureBeautySchedule(bool activityOnly = false)
    {
        var directorDraft = (_vm.IsDirectorMode || IsSingleLinkProgramPresented) &&
            _previewPresented;
        var pictureDraftVisible = directorDraft && !_showingCurrent;
        var pictureProgramActive = HasOutputActivity ||
            (directorDraft && _showingCurrent);
        if (activityOnly && pictureDraftVisible == _pictureBeautyDraftVisible &&
            pictureProgramActive == _pictureBeautyProgramActive) return;
        _pictureBeautyDraftVisible = pictureDraftVisible;
        _pictureBeautyProgramActive = pictureProgramActive;
        _pictureBeauty.UpdateSchedule(_scene.Draft, ProgramSceneForOutput, _selectedSource,
            pictureDraftVisible, pictureProgramActive);
    }

    private StackPanel BuildPictureTools()
    {
        var tools = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3 };
        AutomationProperties.SetAutomationId(tools, "StudioPictureTools");
        StudioButton Add(string id, FrameworkElement icon, string tip, Action<Button> action,
            bool requiresDraft, bool destructive = false)
        {
            var style = destructive ? "DangerIconButtonStyle" : "IconButtonStyle";
            var color = destructive ? ReadResource<UiColor>("DangerTextBrush")
                : ReadResource<UiColor>("SecondaryTextBrush");
            var button = CreatePictureToolButton(id, icon, tip, action, color, style);
            tools.Children.Add(button);
            _pictureTools.Add((button, requiresDraft, destructive));
            return button;
        }

        Add("StudioPictureFill",
            Icons.CreateFluent(FluentMediaIcon.StretchToCanvas, 20),
            T("studio/picture_fill_tip"), button => OpenPictureFillFlyout(button),
            true);
        Add("StudioPictureFit", Icons.CreateFluent(FluentMediaIcon.FitCanvas, 20),
            T("studio/picture_fit_tip"), button => OpenPictureFitFlyout(button),
            true);
        Add("StudioPictureMirror",
            Icons.CreateFluent(FluentMediaIcon.FlipHorizontal, 20),
            T("s_b7dec07dab"), button => TransformPicture("mirror", button),
            true);
        Add("StudioPictureFlipVertical",
            Icons.CreateFluent(FluentMediaIcon.FlipVertical, 20), T("studio/flip_vertical_tip"),
            button => TransformPicture("flip", button), true);
        Add("StudioPictureRotate",
            Icons.CreateFluent(FluentMediaIcon.RotateClockwise, 20),
            T("studio/picture_rotate_tip"), button => TransformPicture("rotate", button),
            true);
        _cropPictureButton = Add("StudioCropPictureButton",
            Icons.CreateFluent(FluentMediaIcon.Crop, 20), T("studio/crop_picture_tip"),
            button => _ = OpenPictureCropDialogAsync(), true);
        Add("StudioPictureAdjustmentsButton",
            Icons.CreateFluent(FluentMediaIcon.PictureAdjustments, 20),
            PictureText("title"), button => OpenPictureCorrectionFlyout(button), false);
        Add("StudioPictureLookButton",
            Icons.CreateFluent(FluentMediaIcon.PictureLook, 20), L10n.L("lut/entry_title"),
            button => OpenPictureLookFlyout(button), false);
        Add("StudioPictureBeautyButton",
            Icons.CreateFluent(FluentMediaIcon.Beauty, 20), L10n.L("beauty/title"),
            button => OpenBeautyFlyout(button), false);
        Add("StudioPictureFront", Icons.CreateSegoe("\uE7FD", 17), T("studio/picture_bring_tip"),
            button => MovePictureOrder("front", button), true);
        Add("StudioPictureBack", Icons.CreateSegoe("\uE7FE", 17), T("s_ddec18e299"),
            button => MovePictureOrder("back", button), true);
        Add("StudioPictureReset", Icons.CreateSegoe("\uE777", 17), T("studio/picture_reset_tip"),
            button => ResetPictureTransform(button), true);
        Add("StudioPictureDelete", Icons.CreateSegoe("\uE74D", 17), T("s_9847db460a"),
            button => _ = DeleteSelectedPictureAsync(button), false, true);
        tools.Children.Add(BuildVideoControls());
        return tools;
    }

    private void UpdatePictureTools(StudioSceneLayer? layer)
    {
        foreach (var (button, requiresDraft, destructive) in _pictureTools)
            button.IsEnabled = layer is not null && !_busy && !_dragging &&
                (!requiresDraft || !layer.Locked) && (!destructive || layer.Source != StudioSceneSource.Camera);
        UpdateVideoControls();
    }

    private static Stretch PreviewStretchFor(int mode) => mode switch
    {
        1 => Stretch.UniformToFill,
        2 => Stretch.Fill,
        _ => Stretch.Uniform,
    };
    internal static void UpdatePreviewScale(MainViewModel vm, int mode)
    {
        var window = _current;
        if (window is not null && !window._closed)
        {
            var view = window._programView;
            if (view is not null && window._vm == vm)
                view.Stretch = PreviewStretchFor(mode);
        }
    }

    internal static void SynchronizePrimaryControls(MainViewModel vm)
    {
        var window = _current;
        if (window is not null && !window._closed && window._directorInitialized &&
            window._vm == vm) window.SynchronizePrimaryControls();
    }

    private void SynchronizePrimaryControls()
    {
        var primary = _scene.Draft.Layers.Single(layer => layer.Source == StudioSceneSource.Camera);
        _vm.SynchronizeStudioCalibration(primary.PrimaryAdjustments ?? new StudioPrimaryAdjustments(
            0f, 1f, 1f));
    }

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

    internal static bool? PrimaryMirror(MainViewModel vm)
    {
        var window = _current;
        return window is null || window._closed || window._vm != vm ? null
            : window._scene.Draft.Layers.Single(layer => layer.Source ==
                StudioSceneSource.Camera).Mirrored;
    }

    private async Task ReplaceSourceAsync(int source)
    {
        var target = _vm.SelectActiveSource(source);
        if (target.Item2) await CommitSourceSelectionAsync(target.Item1);
        else await RestartCurrentSourceAsync(this, _scene.Draft.Layers.Single(layer =>
            layer.Source == source), 1f, 0f, false);
        UpdateCreativeToolStates();
    }
    internal static SingleViewTransitionBlock GetSingleViewTransitionBlock(MainViewModel vm)
    {
        var window = _current;
        if (window is null || window._closed || window._vm != vm || !vm.IsDirectorMode)
            return SingleViewTransitionBlock.None;
        if (window._session.ProgramHighlightsEnabled ||
            window._programHighlightStarting != 0) return SingleViewTransitionBlock.ProgramAutoHighlight;
        if (window._replayBusy || window._session.HasReplay || window._session.ReplaySaving)
            return SingleViewTransitionBlock.ProgramReplay;
        return SingleViewTransitionBlock.None;
    }
    internal static void UpdateProgramHighlightConfiguration(MainViewModel vm)
    {
        var window = _current;
        if (window is null || window._closed || window._vm != vm) return;
        window._session.RefreshProgramHighlightConfiguration();
    }

    internal static async Task SaveProgramClipFromMainAsync(MainViewModel vm, bool highlight)
    {
        var window = _current;
        if (window is null || window._closed || window._vm != vm) return;
        if (!window._session.HasReplay) { await window.ToggleProgramReplayAsync(); vm.ShowToast(T("toast/studio_replay_started")); return; }
        await window.SaveProgramReplayAsync(highlight);
    }

    internal static bool ApplyResourcePressure(MainViewModel vm,
        StudioResourcePressureAction signal)
    {
        var window = _current;
        if (window is null || window._closed || window._vm != vm || !vm.IsDirectorMode) return false;
        var session = window._session;
        var modeEpoch = vm.StudioModeEpoch;
        var action = StudioResourcePressurePolicy.Resolve(signal, true,
            session.HasReplay || Interlocked.Read(ref window._replayStartingEpoch) != 0,
            session.ProgramHighlightsEnabled);
        return window.ApplyResourcePressure(action, session, modeEpoch);
    }
    private StudioReplayTarget ReplayTarget =>
        _sceneLibrary?.ReplayTarget ?? StudioReplayTarget.Program;
    private bool ReplayTargetAvailable => ReplayTarget is StudioReplayTarget.Program ||
        TryCaptureMainReplaySelection(_session, 1, out _);
    private bool CanChangeReplayTarget => StudioReplayTargetPolicy.CanChange(_started,
        _busy || _replayBusy, _session.HasReplay, _session.ReplaySaving,
        _session.ProgramHighlightsEnabled);

    private long BeginAppliedReplayRevision()
    {
        Volatile.Write(ref _appliedReplayRevisionReady, 0);
        var current = Volatile.Read(ref _appliedReplayRevision);
        if (current < 0) return 0;
        var next = current == long.MaxValue ? long.MinValue : current + 1;
        Volatile.Write(ref _appliedReplayRevision, next);
        return next > 0 ? next : 0;
    }

    private void ConfirmAppliedReplayRevision(long revision)
    {
        if (revision <= 0 || !_started || _closed ||
            Volatile.Read(ref _appliedReplayRevision) != revision) return;
        Volatile.Write(ref _appliedReplayRevisionReady, 1);
    }

    private StudioReplayStartAdmission CaptureReplayStartAdmission(StudioSession session,
        StudioReplayTarget target, ulong replayGeneration)
    {
        if (target == StudioReplayTarget.Program) return StudioReplayStartAdmission.Program;
        return target == StudioReplayTarget.MainPicture &&
            TryCaptureMainReplaySelection(session, replayGeneration, out var selection)
            ? new StudioReplayStartAdmission(target, selection)
            // A stale admitted persisted value must not silently become a
            // different recording destination after its main owner left.
            : new StudioReplayStartAdmission(target, null);
    }

    private bool TryCaptureMainReplaySelection(StudioSession session, ulong replayGeneration,
        out StudioReplayTargetSelection selection)
    {
        selection = null!;
        if (_closed || !_started || _busy || replayGeneration == 0 || !ReferenceEquals(session, _session) ||
            !session.TryCaptureReplaySessionGeneration(out var sessionGeneration)) return false;
        var appliedRevision = Volatile.Read(ref _appliedReplayRevision);
        if (Volatile.Read(ref _appliedReplayRevisionReady) == 0 || appliedRevision <= 0) return false;
        var scene = _scene.Applied.Copy();
        if (!StudioReplayTargetPolicy.TrySelectMainPicture(scene, out var applied) ||
            !TryCaptureAppliedReplaySourceOwner(session, applied, out var sourceOwner)) return false;
        var generation = new StudioReplayTargetGeneration(sessionGeneration, replayGeneration,
            appliedRevision);
        if (!StudioReplayTargetPolicy.TryResolveMainPicture(scene, generation,
            new(sourceOwner), out var resolved) ||
            !IsCurrentMainReplaySelection(session, resolved)) return false;
        selection = resolved;
        return true;
    }

    private bool TryCaptureAppliedReplaySourceOwner(StudioSession session,
        StudioSceneLayer layer, out StudioReplaySourceOwner owner)
    {
        if (layer.Source == StudioSceneSource.Camera)
        {
            var descriptor = _vm.CurrentStudioPrimaryDescriptor();
            if (!string.Equals(layer.Identity, descriptor.Identity, StringComparison.Ordinal))
            {
                owner = default;
                return false;
            }
            return session.TryCapturePrimaryReplaySourceOwner(layer, out owner);
        }
        owner = default;
        if (!_runtimes.TryGetValue(layer.Source, out var runtime) || !runtime.Matches(layer) ||
            _epochs.GetValueOrDefault(layer.Source) != runtime.Epoch ||
            _appliedEpochs.GetValueOrDefault(layer.Source) != runtime.Epoch) return false;
        var candidate = new StudioReplaySourceOwner(layer.Source, layer.Kind,
            layer.Identity, layer.RuntimeId, runtime.Epoch);
        if (!candidate.IsValid) return false;
        owner = candidate;
        return true;
    }

    private bool IsCurrentMainReplaySelection(StudioSession session,
        StudioReplayTargetSelection selection)
    {
        if (_closed || !_started || !ReferenceEquals(session, _session) ||
            !session.TryCaptureReplaySessionGeneration(out var sessionGeneration)) return false;
        var appliedRevision = Volatile.Read(ref _appliedReplayRevision);
        if (Volatile.Read(ref _appliedReplayRevisionReady) == 0 || appliedRevision <= 0 ||
            !StudioReplayTargetPolicy.TrySelectMainPicture(_scene.Applied, out var applied) ||
            applied != selection.AppliedLayer ||
            !TryCaptureAppliedReplaySourceOwner(session, applied, out var sourceOwner)) return false;
        var generation = new StudioReplayTargetGeneration(sessionGeneration,
            selection.Owner.Replay, appliedRevision);
        return selection.Owner.IsCurrent(generation, sourceOwner) &&
            Volatile.Read(ref _appliedReplayRevisionReady) != 0 &&
            Volatile.Read(ref _appliedReplayRevision) == appliedRevision &&
            session.TryCaptureReplaySessionGeneration(out var postGeneration) &&
            postGeneration == sessionGeneration;
    }

    private bool ResourcePressureOwnerIsCurrent(StudioSession owner) =>
        !_closed && _vm.IsDirectorMode &&
        _vm.StudioModeEpoch == _resourcePressureModeEpoch &&
        _windowOwnerEpoch == _resourcePressureWindowEpoch &&
        _sessionOwnerEpoch == _resourcePressureSessionEpoch &&
        ReferenceEquals(owner, _session);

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
        if (!_resourcePressureReplayStop.TryBeginStop(owner.HasReplay, starting,
                owner.ReplaySaving, _replayBusy))
        {
            if (!_resourcePressureReplayStop.IsActive) _resourcePressureReplayOwner = null;
            return;
        }
        _replayBusy = true;
        var stopConfirmed = false;
        try
        {
            var stopResult = await StopProgramReplayWithBoundedCleanupRetryAsync(
                owner, "resource-pressure");
            stopConfirmed = stopResult.IsConfirmed;
            _programReplayCleanupFailed = !stopConfirmed;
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
            if (stopConfirmed) _resourcePressureReplayStop.CompleteStop();
            else _resourcePressureReplayStop.FailStop();
            if (ReferenceEquals(_resourcePressureReplayOwner, owner))
                _resourcePressureReplayOwner = null;
            _replayBusy = false;
            if (!_closed) UpdateProgramReplay();
        }
    }

    private Task<StudioReplayStopResult> StopProgramReplayWithBoundedCleanupRetryAsync(
        StudioSession owner, string reason) =>
        ReleasePolicyReplayStop.RunAsync(
            attempt => owner.StopReplayAsync(),
            delay => Task.Delay(delay, _lifetimeCancellation.Token),
            (reference, delay) => ReleasePolicyReplayCleanup.Delay(
                _resourcePressureReplayStop.IsCancellationRequested || _closed, reference, delay),
            failure => Logger.Error("UI", failure,
                $"Program replay {reason} cleanup attempt failed before confirmation"),
            value => StudioReplayStopResult.From(value),
            StudioReplayStopResult.SkippedForPolicyLease);
}
