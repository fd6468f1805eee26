/*
 * Feeds picture colour and beauty settings to the native studio renderer and decides what the
 * program output's primary picture shows. PushPictureColors checks colour admission and pins the
 * LUT bytes and per-layer arrays for one native call. It then reschedules the beauty processor,
 * unpins everything, and drops LUT payloads that no scene still uses. The primary-picture chooser
 * stores the user's choice in AppSettings. RefreshProgramEnhancementNotice combines that request,
 * the preview enhancement state and the native state through DirectorEnhancementFusionPolicy. It
 * sends the resulting native request only when it changes, and updates the chooser and notice
 * text. Static entry points act only on the open window whose view model matches the caller.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Graphics;
using Windows.Graphics.Capture;
using WinRT.Interop;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Windows.System;
using System.Threading.Channels;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Media.Capture.Frames;

namespace SelvoNor.Studio
{
    internal sealed partial class StudioWindow : UserControl
    {
        /// <summary>
        /// The layers array is parallel to scene.Layers by index, and luts, recipes and skin
        /// amounts use the same indices. A layer without a Look leaves its LUT entry at the
        /// default, with a zero pointer and zero length.
        /// </summary>
        private void PushPictureColors(StudioScene scene, StudioNativeSceneLayer[] layers, bool apply)
        {
            var luts = new StudioNativeSceneLut[layers.Length];
            var native = scene.Layers.Select(layer =>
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
            // The skin smoothing amount comes from the built-in look id and is computed even when
            // a layer has no look.
            var skinAmounts = scene.Layers.Select(layer => (float)SkinSmoothingPolicy.AmountForBuiltin(layer.Look?.Id)).ToArray();
            var handles = new List<GCHandle>();
            // Admission is captured as a delegate: it is checked now, and when applying it is
            // handed to the session so later work can recheck it.
            var admission = _vm.CaptureDirectorColorAdmission(scene);
            if (!admission())
            {
                // Throws before any handle is pinned or native state is touched.
                throw new UnauthorizedAccessException("Scene color permission changed.");
            }
            var draftScene = scene;
            // When not applying, the program side keeps the currently applied scene while the
            // draft gets the new recipes.
            var programScene = apply ? scene : _scene.Applied;
            var draftVisible = _vm.IsDirectorMode && _previewPresented;
            // Draft beauty runs only while the preview shows the draft; program beauty runs while
            // outputs are active or the preview shows the program.
            _pictureBeautyDraftVisible = draftVisible && !_showingCurrent;
            _pictureBeautyProgramActive = HasOutputActivity || (draftVisible && _showingCurrent);
            try
            {
                for (var index = 0; index < layers.Length; index++)
                {
                    var look = scene.Layers[index].Look;
                    if (look is null) continue;
                    var bytes = PictureLutBytes(look);
                    // Pinned because the native call receives the raw address; the finally block
                    // frees every handle after the call, so the pointer is valid only during this
                    // method.
                    var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    handles.Add(handle);
                    luts[index] = new StudioNativeSceneLut
                    {
                        Bytes = handle.AddrOfPinnedObject(),
                        Length = bytes.Length,
                        Strength = look.Strength,
                    };
                }
                // The fixed statements pin the four managed arrays only for the duration of the
                // native call.
                unsafe
                {
                    fixed (StudioNativeSceneLayer* layersPointer = layers)
                    fixed (StudioNativeSceneLut* lutsPointer = luts)
                    fixed (StudioNativeBeautyRecipeV2* recipesPointer = native)
                    fixed (float* skinSmoothingPointer = skinAmounts)
                    {
                        // A negative native result rejects the whole snapshot; the throw still
                        // reaches the finally block, which unpins the LUTs.
                        if (StudioNative.cc_studio_scene_recipe_v2(
                            layersPointer,
                            lutsPointer,
                            recipesPointer,
                            skinSmoothingPointer,
                            layers.Length,
                            apply ? 1 : 0) < 0)
                        {
                            throw new System.InvalidOperationException("Invalid native picture color snapshot.");
                        }
                    }
                }
                // The beauty schedule changes only after the native layer accepted the recipes.
                _pictureBeauty.UpdateSchedule(
                    draftScene, programScene, _selectedSource,
                    _pictureBeautyDraftVisible, _pictureBeautyProgramActive);
                // Beauty stays enabled if any draft or program layer is visible, has opacity above
                // zero and has an enabled recipe; membership admission is passed alongside.
                _pictureBeauty.SetEnabled(
                    scene.Layers.Concat(programScene.Layers).Any(layer => layer.Visible
                        && layer.Layout.Opacity > 0f && layer.EffectiveBeautyRecipe.Enabled),
                    _vm.CaptureMembershipAdmission(WindowsMembershipFeature.Beauty));
                if (apply) _session.SetPictureColorAdmission(admission);
            }
            finally
            {
                foreach (var handle in handles) handle.Free();
                // Keeps cached LUT payloads only for look ids used by the draft, the applied scene
                // or the pushed scene, compared ordinally.
                var retained = _scene.Draft.Layers.Concat(_scene.Applied.Layers).Concat(scene.Layers)
                    .Where(layer => layer.Look is not null).Select(layer => layer.Look!.Id)
                    .ToHashSet(StringComparer.Ordinal);
                foreach (var id in _pictureLutPayloads.Keys.Where(id => !retained.Contains(id)).ToArray())
                    _pictureLutPayloads.Remove(id);
            }
        }

        /// <summary>
        /// Recomputes the same two flags as PushPictureColors, but a presented single-link program
        /// also counts as visible. With activityOnly, nothing is rescheduled unless a flag changed.
        /// </summary>
        private void RefreshPictureBeautySchedule(bool activityOnly = false)
        {
            var draftVisible = (_vm.IsDirectorMode || IsSingleLinkProgramPresented) && _previewPresented;
            var nextDraftVisible = draftVisible && !_showingCurrent;
            var nextProgramActive = HasOutputActivity || (draftVisible && _showingCurrent);
            if (activityOnly && nextDraftVisible == _pictureBeautyDraftVisible
                && nextProgramActive == _pictureBeautyProgramActive) return;
            _pictureBeautyDraftVisible = nextDraftVisible;
            _pictureBeautyProgramActive = nextProgramActive;
            _pictureBeauty.UpdateSchedule(
                _scene.Draft, ProgramSceneForOutput, _selectedSource,
                nextDraftVisible, nextProgramActive);
        }

        /// <summary>
        /// Mode 1 fills and crops, mode 2 stretches, and any other value letterboxes.
        /// </summary>
        private static Stretch PreviewStretchFor(int mode) => mode switch
        {
            1 => Stretch.UniformToFill,
            2 => Stretch.Fill,
            _ => Stretch.Uniform,
        };

        internal static void UpdatePreviewScale(MainViewModel vm, int mode)
        {
            var current = _current;
            if (current is null || current._closed) return;

            var programView = current._programView;
            if (programView is not null && ReferenceEquals(current._vm, vm))
                programView.Stretch = PreviewStretchFor(mode);
        }

        internal static void SynchronizePrimaryControls(MainViewModel vm)
        {
            var current = _current;
            if (current is null || current._closed || !current._directorInitialized
                || !ReferenceEquals(current._vm, vm)) return;
            current.SynchronizePrimaryControls();
        }

        /// <summary>
        /// The chooser is populated only when all three keys translate; a lookup that returns its
        /// own key counts as untranslated. Without items, RefreshProgramEnhancementNotice treats
        /// the chooser as not installed and requests Original.
        /// </summary>
        private UIElement BuildProgramEnhancementNotice()
        {
            AutomationProperties.SetAutomationId(_programEnhancementNotice, "StudioProgramEnhancementNotice");
            AutomationProperties.SetAutomationId(_primaryPictureChoice, "StudioPrimaryPictureChoice");
            var label = L10n.L(KeyPrimaryPictureLabel);
            var original = L10n.L(KeyPrimaryPictureOriginal);
            var enhanced = L10n.L(KeyPrimaryPictureEnhanced);
            if (label != KeyPrimaryPictureLabel && original != KeyPrimaryPictureOriginal && enhanced != KeyPrimaryPictureEnhanced)
            {
                _primaryPictureChoice.Header = label;
                _primaryPictureChoice.Items.Add(new ComboBoxItem { Content = original, Tag = ProgramPrimaryPictureChoice.Original });
                _primaryPictureChoice.Items.Add(new ComboBoxItem { Content = enhanced, Tag = ProgramPrimaryPictureChoice.Enhanced });
                _primaryPictureChoice.SelectionChanged += OnPrimaryPictureChoiceChanged;
            }
            var panel = new StackPanel { Spacing = 6 };
            panel.Children.Add(_primaryPictureChoice);
            panel.Children.Add(_programEnhancementNotice);
            RefreshProgramEnhancementNotice();
            return panel;
        }

        private void OnPrimaryPictureChoiceChanged(object sender, SelectionChangedEventArgs args)
        {
            // Ignores selection changes made by RefreshProgramEnhancementNotice itself, and any
            // item without a choice tag.
            if (_primaryPictureUpdating || _primaryPictureChoice.SelectedItem is not ComboBoxItem item
                || item.Tag is not ProgramPrimaryPictureChoice choice) return;
            AppSettings.Instance.Set("studio.primary_picture.v1", (int)choice);
            RefreshProgramEnhancementNotice();
        }

        private static ProgramPrimaryPictureChoice RequestedPrimaryPicture()
        {
            // -1 is the default when nothing is stored; any value other than the two enum values
            // maps to null, leaving the decision to the recording-source setting.
            var raw = AppSettings.Instance.Get<int>(
                "studio.primary_picture.v1",
                -1);
            var choice = raw switch
            {
                (int)ProgramPrimaryPictureChoice.Original => (ProgramPrimaryPictureChoice?)ProgramPrimaryPictureChoice.Original,
                (int)ProgramPrimaryPictureChoice.Enhanced => ProgramPrimaryPictureChoice.Enhanced,
                _ => null,
            };
            var original = RecordingSourcePolicy.Parse(AppSettings.Instance.Get<int>(
                "recording.source.v1",
                2)) == RecordingSourceChoice.Original;
            return DirectorEnhancementFusionPolicy.ResolveRequested(choice, original);
        }

        private ProgramPrimaryPictureNativeState ReadPrimaryPictureState()
        {
            // Once the native entry point proved missing, the state reads as Original without
            // calling it again.
            if (_primaryPictureNativeSupported == false)
                return ProgramPrimaryPictureNativeState.Original;
            try
            {
                // Native 1 means enhanced and 2 means it fell back to original; every other value
                // reads as Original.
                var raw = StudioNative.cc_studio_primary_picture_state();
                _primaryPictureNativeSupported = true;
                return raw switch
                {
                    1 => ProgramPrimaryPictureNativeState.Enhanced,
                    2 => ProgramPrimaryPictureNativeState.FellBackToOriginal,
                    _ => ProgramPrimaryPictureNativeState.Original,
                };
            }
            catch (EntryPointNotFoundException) { _primaryPictureNativeSupported = false; }
            catch (DllNotFoundException) { _primaryPictureNativeSupported = false; }
            return ProgramPrimaryPictureNativeState.Original;
        }

        private void SendPrimaryPictureRequest(int request)
        {
            // Sends only once support is confirmed and the request differs from the last one sent,
            // so repeated refreshes do not resend or relog.
            if (_primaryPictureNativeSupported != true || request == _primaryPictureNativeSent)
                return;
            try
            {
                StudioNative.cc_studio_set_primary_picture(request);
                _primaryPictureNativeSent = request;
                Logger.Log("Studio", request == 1
                    ? "Program primary picture: enhanced (matches preview)"
                    : "Program primary picture: original");
            }
            catch (EntryPointNotFoundException)
            {
                _primaryPictureNativeSupported = false;
            }
            catch (DllNotFoundException)
            {
                _primaryPictureNativeSupported = false;
            }
        }

        private void RefreshProgramEnhancementNotice()
        {
            var state = Helpers.PreviewVideoEnhancement.CurrentUserState;
            var primaryVisible = state.FrameGen || state.SuperResolution
                || state.Clean || state.Detail || state.Hdr || state.Picture;
            // Read before deciding, because this call also settles _primaryPictureNativeSupported,
            // which the decision and SendPrimaryPictureRequest use.
            var nativeState = ReadPrimaryPictureState();
            // Two items exist only when BuildProgramEnhancementNotice found all three
            // translations.
            var choiceInstalled = _primaryPictureChoice.Items.Count == 2;
            var requested = RequestedPrimaryPicture();
            var decision = DirectorEnhancementFusionPolicy.Decide(new ProgramEnhancementInput(
                _vm.IsDirectorMode,
                state.GlobalEnabled && primaryVisible && _vm.CaptureService.IsNativeCoreActive
                    && !Helpers.PreviewVideoEnhancement.IsWaitingForRenderer,
                state.FrameGen,
                state.SuperResolution,
                _scene.Applied.Layers.Any(layer => layer.Source == StudioSceneSource.Camera
                    && layer.Visible),
                choiceInstalled ? requested : ProgramPrimaryPictureChoice.Original,
                _primaryPictureNativeSupported == true,
                nativeState));
            // Outside director mode, or after the window closed, request 0 is sent.
            SendPrimaryPictureRequest(_vm.IsDirectorMode && !_closed
                ? decision.NativeRequest : 0);
            if (choiceInstalled)
            {
                _primaryPictureUpdating = true;
                try
                {
                    _primaryPictureChoice.Visibility = _vm.IsDirectorMode
                        ? Visibility.Visible : Visibility.Collapsed;
                    _primaryPictureChoice.IsEnabled = decision.EnhancedSelectable && !_closed;
                    // Index 1 (Enhanced) is shown only when enhanced is selectable and requested;
                    // otherwise index 0.
                    var selected = decision.EnhancedSelectable
                        && requested == ProgramPrimaryPictureChoice.Enhanced ? 1 : 0;
                    if (_primaryPictureChoice.SelectedIndex != selected)
                        _primaryPictureChoice.SelectedIndex = selected;
                }
                finally { _primaryPictureUpdating = false; }
            }
            // Returns early when neither the notice key nor the warning flag changed, so the text
            // and style are not reapplied.
            if (decision.NoticeKey == _programEnhancementNoticeKey
                && decision.NoticeIsWarning == _programEnhancementNoticeWarning)
                return;
            _programEnhancementNoticeKey = decision.NoticeKey;
            _programEnhancementNoticeWarning = decision.NoticeIsWarning;
            var text = decision.NoticeKey.Length == 0 ? ""
                : L10n.L(decision.NoticeKey);
            // An empty key or a missing translation hides the notice rather than showing a raw
            // key.
            if (text.Length == 0 || text == decision.NoticeKey)
            {
                _programEnhancementNotice.Visibility = Visibility.Collapsed;
            }
            else
            {
                _programEnhancementNotice.WithStyle(decision.NoticeIsWarning
                    ? "JDWarningTextStyle" : "JDHelperTextStyle");
                _programEnhancementNotice.Text = text;
                _programEnhancementNotice.Visibility = Visibility.Visible;
            }
        }

        internal static SingleViewTransitionBlock GetSingleViewTransitionBlock(MainViewModel vm)
        {
            var current = _current;
            if (current is null || current._closed || !ReferenceEquals(current._vm, vm)
                || !vm.IsDirectorMode) return SingleViewTransitionBlock.None;
            // Auto-highlight is checked before replay, so a window with both reports
            // ProgramAutoHighlight.
            if (current._session.ProgramHighlightsEnabled || current._programHighlightStarting != 0L)
                return SingleViewTransitionBlock.ProgramAutoHighlight;
            if (current._replayBusy || current._session.HasReplay || current._session.ReplaySaving)
                return SingleViewTransitionBlock.ProgramReplay;
            return SingleViewTransitionBlock.None;
        }

        internal static void UpdateProgramHighlightConfiguration(MainViewModel vm)
        {
            var current = _current;
            if (current is null || current._closed || !ReferenceEquals(current._vm, vm)) return;
            current._session.RefreshProgramHighlightConfiguration();
        }

        internal static async Task SaveProgramClipFromMainAsync(MainViewModel vm, bool highlight)
        {
            var current = _current;
            if (current is null || current._closed || !ReferenceEquals(current._vm, vm)) return;
            // Without a running replay, the first request starts replay and reports whether it
            // came up, and saves nothing; a later request saves a clip.
            if (!current._session.HasReplay)
            {
                await current.ToggleProgramReplayAsync();
                vm.ShowToast(T(current._session.HasReplay ? "s_15305085eb" : "s_74738b9ccc"), null);
                return;
            }
            await current.SaveProgramReplayAsync(highlight);
        }

        internal static bool ApplyResourcePressure(MainViewModel vm, StudioResourcePressureAction signal)
        {
            var current = _current;
            if (current is null || current._closed || !ReferenceEquals(current._vm, vm)
                || !vm.IsDirectorMode) return false;
            var session = current._session;
            var epoch = vm.StudioModeEpoch;
            // Replay counts as active while it is still starting (nonzero starting epoch). The
            // mode epoch is read before resolving, so ApplyResourcePressure gets the epoch from
            // when the signal arrived.
            var action = StudioResourcePressurePolicy.Resolve(
                signal,
                true,
                session.HasReplay || Volatile.Read(ref current._replayStartingEpoch) != 0L,
                session.ProgramHighlightsEnabled);
            return current.ApplyResourcePressure(action, session, epoch);
        }

        private StudioReplayTarget ReplayTarget =>
            _sceneLibrary?.ReplayTarget ?? StudioReplayTarget.Program;

        /// <summary>
        /// Program is always available; any other target requires a capturable main replay
        /// selection.
        /// </summary>
        private bool ReplayTargetAvailable =>
            ReplayTarget == StudioReplayTarget.Program
            || TryCaptureMainReplaySelection(_session, 1ul, out _);

        private bool CanChangeReplayTarget =>
            StudioReplayTargetPolicy.CanChange(
                _started,
                _busy || _replayBusy,
                _session.HasReplay,
                _session.ReplaySaving,
                _session.ProgramHighlightsEnabled);
    }
}
