/*
 * Drives the studio's audio mixer panel and decides which phone-control scope applies to the
 * primary picture and to each link. RebuildLinkMixerRows builds one row for each scene layer that
 * has audio, then lays out every row in the order of _audioChannelOrder. UpdateMixerMeters
 * refreshes each entry of _trackMeters from native peak and activity values. When a channel has
 * just become unavailable, it moves that channel to the end of the order and runs a rebuild.
 * UpdatePhoneControlScope gives a workspace scope to the active link only, and
 * ShowPicturePhoneControlAsync selects a link layer, recomputes the scopes and opens the control
 * dialog.
 */
namespace SelvoNor.Studio;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

internal sealed partial class StudioWindow : UserControl
{
    void RebuildLinkMixerRows()
    {
        // The order is synchronized first because the layout loop below walks _audioChannelOrder
        // and adds only the rows it finds there.
        SynchronizeAudioChannelOrder();
        var byGuid = new Dictionary<StudioAudioChannelIdentity, FrameworkElement>();
        // Meter keys 2 to 8 are link rows, keyed by source + 1, so link sources 1 to 7 are dropped
        // here before they are rebuilt. Keys 0 (capture), 1 (microphone) and 9 (system sound)
        // survive the rebuild.
        for (var groupIndex = 2; groupIndex < 9; groupIndex++) _trackMeters.Remove(groupIndex);
        // Draft layers come before applied ones, so DistinctBy keeps the draft version of a layer
        // when both scenes contain the same runtime id.
        foreach (var layer in _scene.Draft.Layers.Concat(_scene.Applied.Layers).Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId))
        {
            // The layer is copied to a local so that the gain/mute callback keeps this layer
            // rather than the loop variable.
            var captured = layer;
            var source = SceneSourceAudio(layer);
            byGuid[AudioIdentity(layer.Source + 1, layer)] = BuildAudioRow(DisplayLinkName(layer.Name) + (layer.Kind == StudioSourceKind.VideoFile ? " · MP4/MOV" : " · " + L10n.L("pririlia_link/title")), layer.Source + 1, (gain, mute) => ConfigureLinkMixer(captured, gain, mute), source.Gain, source.Mute, true, layer);
        }
        _audioMixerRows.Children.Clear();
        foreach (var identity in _audioChannelOrder)
        {
            FrameworkElement row = null;
            // A source identity with no row in byGuid leaves row null, and the null check below
            // skips it.
            if (identity.Role == StudioSceneAudioRole.Source) byGuid.TryGetValue(identity, out row);
            else
            {
                // Capture maps to meter 0, microphone to 1, and every other non-source role to 9,
                // the system sound meter.
                var groupIndex = identity.Role == StudioSceneAudioRole.Capture ? 0 : identity.Role == StudioSceneAudioRole.Microphone ? 1 : 9;
                if (_trackMeters.TryGetValue(groupIndex, out var meter)) row = meter.Card;
            }
            if (row != null) _audioMixerRows.Children.Add(row);
        }
        RefreshAudioOrderButtons();
        UpdateAudioChannelVisibility();
    }

    void UpdateMixerMeters()
    {
        RefreshAudioRestartRequiredState();
        UpdateMonitorRoutes();
        RefreshRuntimeDisplayNames();
        // A new primary name fetch starts only while the window is running, no fetch is pending,
        // and the refresh time has been reached.
        if (!_closed && _started && !_primaryAudioNamePending && Environment.TickCount64 >= _primaryAudioNameRefreshAt)
            RefreshPrimaryAudioNameAsync();
        UpdateAudioChannelVisibility();
        var newlyUnavailable = new List<StudioAudioChannelIdentity>();
        foreach (var (index, view) in _trackMeters)
        {
            if (index == 0)
            {
                view.Heading.Text = _primaryAudioName ?? T("directorChannelPrimaryName");
                ToolTipService.SetToolTip(view.Heading, view.Heading.Text);
            }
            // Only link rows, which have a Source, can be flagged as missing from the applied
            // scene.
            var notInAppliedScene = view.Source != null && !StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, view.Source);
            // Fixed channels count as not started when their device is absent or shared: system
            // sound when _systemSound is null, microphone when it is null or shares the primary
            // input, and capture when the session has an audio error. Link rows count as not
            // started when their runtime epoch is 0.
            var notStarted = view.Source == null ? index switch
            {
                9 => _systemSound == null,
                1 => _microphone == null || _microphoneUsesPrimary,
                0 => _session.AudioError != null,
                _ => false,
            } : RuntimeEpoch(view.Source) == 0;
            // A not-started channel is treated as silent rather than read from native code.
            var peak = notStarted ? 0d : Math.Clamp(StudioNative.cc_studio_audio_input_peak(index), 0f, 1f);
            // This maps dBFS linearly over a 60 dB range, from -60 dB to 0 dB onto 0 to 1. For
            // example, a peak of 0.1 gives -20 dB, and (-20 + 60) / 60 ≈ 0.67.
            var meter = peak > 0.001 ? Math.Clamp((20d * Math.Log10(peak) + 60d) / 60d, 0d, 1d) : 0d;
            for (var i = 0; i < view.Segments.Length; i++)
            {
                // Segment i lights once the meter reaches (i+1)/n. With 10 segments the thresholds
                // 0.8 and 0.9 show yellow, 1.0 shows red, and the rest show green. Unlit segments
                // use a faint gray.
                var threshold = (i + 1d) / view.Segments.Length;
                var color = meter < threshold ? Windows.UI.Color.FromArgb(0x24, 0x80, 0x80, 0x80) : threshold > 0.92 ? Windows.UI.Color.FromArgb(0xff, 0xef, 0x44, 0x44) : threshold > 0.78 ? Windows.UI.Color.FromArgb(0xff, 0xea, 0xb3, 0x08) : Windows.UI.Color.FromArgb(0xff, 0x22, 0xc5, 0x5e);
                // The brush is written only when its color changes, which avoids redundant brush
                // updates on every tick.
                if (view.Segments[i].Background is SolidColorBrush brush && brush.Color != color) brush.Color = color;
            }
            // Peaks at or below 0.001, which is -60 dB and the bottom of the meter scale, are
            // shown as minus infinity.
            view.Level.Text = peak > 0.001 ? $"{(20d * Math.Log10(peak)):F0} dB" : "−∞ dB";
            var activity = StudioNative.cc_studio_audio_activity(index);
            var videoStatus = view.Source is { Kind: StudioSourceKind.VideoFile } layer && _videos.TryGetValue(layer.Source, out var playback) ? playback.Status() : (StudioVideoStatus?)null;
            // A video file counts as unavailable while its state is 1 to 3 and it reports no
            // audio.
            var sourceUnavailable = videoStatus is { State: >= 1 and <= 3, HasAudio: 0 };
            var identity = AudioIdentity(index, view.Source);
            var present = notStarted is false && sourceUnavailable is false;
            // The availability seen on the previous tick (null the first time) and the current
            // value go to the policy. Identities it flags are only collected here, because the
            // rebuild below removes entries from _trackMeters, which this loop is enumerating.
            if (StudioAudioChannelAvailabilityPolicy.ShouldMoveUnavailableToEnd(_audioChannelAvailability.TryGetValue(identity, out var wasPresent) ? wasPresent : (bool?)null, present)) newlyUnavailable.Add(identity);
            _audioChannelAvailability[identity] = present;
            // Listening is disabled for the system sound channel (9) and for any unavailable
            // source.
            view.Listen.IsEnabled = !sourceUnavailable && index != 9;
            if (view.Source != null) view.Include.IsEnabled = view.Gain.IsEnabled = !sourceUnavailable;
            // The first matching condition sets the text, in this priority: stopping, capture
            // failure, missing from the applied scene, not started, unavailable, then video
            // preparing or ended. Native activity codes 1 to 3 come last, and anything else reads
            // as started.
            view.State.Text = !_started ? T("directorStateStopping") : index == 0 && _session.AudioError != null ? T("directorStateFailed")
                : notInAppliedScene ? T("directorStateAppliedVideo")
                : notStarted ? index == 1 && _microphoneUsesPrimary ? T("directorChannelMicrophoneStatusShared") : T("directorStateReady")
                : sourceUnavailable ? T("directorChannelUnplugged")
                : videoStatus is { State: 2 } ? T("directorMediaVideoPreparing")
                : videoStatus is { State: 0 or 3 or 4 } ? T("directorChannelUnplugged")
                : activity switch { 3 => T("directorStateConfigured"), 2 => T("directorStateContinuous"), 1 => T("directorStateSilenceRestored"), _ => T("directorStateStarted") };
            // The warning suffix is shown only on a channel being monitored in Director mode. A
            // pending restart takes priority over a monitor device error.
            if (view.Listen.IsOn && _vm.IsDirectorMode && (_session.MonitorError != null || _session.AudioRestartRequired))
            {
                if (_session.AudioRestartRequired)
                {
                    view.State.Text += T("directorStateRestartRequired");
                    ToolTipService.SetToolTip(view.Listen, AudioRestartRequiredMessage());
                }
                else
                {
                    view.State.Text += T("directorAlertDeviceUnplugged");
                    ToolTipService.SetToolTip(view.Listen, T("directorStateRestartRequired"));
                }
            }
        }
        // Move after enumeration.
        foreach (var identity in newlyUnavailable.Distinct()) MoveUnavailableAudioChannelToEnd(identity);
        // The rows are rebuilt so that the moved channels appear at their new place in the layout.
        if (newlyUnavailable.Count != 0) RebuildLinkMixerRows();
    }

    void UpdateAudioChannelVisibility()
    {
        if (_trackMeters.TryGetValue(1, out var mic))
            mic.Card.Visibility = _microphone != null && !_microphoneUsesPrimary ? Visibility.Visible : Visibility.Collapsed;
        if (_trackMeters.TryGetValue(9, out var system))
            system.Card.Visibility = _systemSound != null ? Visibility.Visible : Visibility.Collapsed;
        // Link rows are always made visible. The capture row (0) is never changed here.
        foreach (var view in _trackMeters.Values.Where(view => view.Source != null)) view.Card.Visibility = Visibility.Visible;
    }

    string PrimaryPhoneControlScope(int selectedSource) =>
        _started && !_closed && !_previewFailed && !_programReviewPending
            ? StudioPhoneControlScope.Resolve(
                _scene.Draft, _sceneLibrary?.SelectedId ?? Guid.Empty, selectedSource, _previewPresented, _showingCurrent,
                _vm.StudioHasConnectedPrimaryLink, _vm.CurrentStudioPrimaryDescriptor().Identity)
            : null;

    /// <summary>
    /// Only a concrete Director/single-view viewport identifies the intended link.
    /// </summary>
    PririliaLinkDirectorTarget? ActiveLinkPhoneControlTarget()
    {
        // An open dialog's target wins outright. If that target no longer resolves, the result is
        // null rather than a fall back to the selection.
        if (_phoneControlDialogTarget is { } dialogTarget)
        {
            if (!TryResolveRetainedLinkTarget(dialogTarget, out _, out _)) return null;
            return dialogTarget;
        }
        if (!_vm.IsDirectorMode)
        {
            if (IsSingleLinkProgramPresented && _singleLinkRoute is { } route)
                return new(route.Source, route.Epoch);
            return null;
        }
        // A selected source of 0 or below, or one with no known epoch, gives no link target.
        if (_selectedSource <= 0 || !_epochs.TryGetValue(_selectedSource, out var epoch)) return null;
        var target = new PririliaLinkDirectorTarget(_selectedSource, epoch);
        return TryResolveLinkDirectorLayer(target, out _) ? target : null;
    }

    /// <summary>
    /// Updates the view model's viewport scope, then the workspace scope of every retained link.
    /// </summary>
    void UpdatePhoneControlScope()
    {
        if (_vm.IsDirectorMode)
            _vm.SetDirectorPhoneControlScope(_phoneControlDialogTarget == null && _selectedSource == 0
                ? PrimaryPhoneControlScope(0)
                : null);
        else _vm.SetSingleViewPhoneControlScope(_phoneControlDialogTarget != null || _singleLinkPresentationPending || _singleLinkPresentationVisible ? null : "single-view");

        // Inactive links stay live without a control scope.
        var activeTarget = ActiveLinkPhoneControlTarget();
        foreach (var pair in _links)
        {
            // Only the active target's link gets a scope. It gets the retained scope in single
            // view or when the dialog targets it, otherwise the picture scope.
            var scope = activeTarget is { } target && pair.Key == target.Source
                ? !_vm.IsDirectorMode || _phoneControlDialogTarget == target
                    ? RetainedLinkPhoneControlScope(pair.Key) : PicturePhoneControlScope(pair.Key)
                : null;
            pair.Value.PhoneControl.SetWorkspaceScope(scope, pair.Value.PhoneSource.AIControlRevision);
        }
    }

    string PicturePhoneControlScope(int source) =>
        source != 0
            ? _started && !_closed && !_previewFailed && !_programReviewPending
                ? StudioPhoneControlScope.ResolveLink(
                    _scene.Draft, _sceneLibrary?.SelectedId ?? Guid.Empty, source, _previewPresented, _showingCurrent,
                    _links.TryGetValue(source, out var link) && link.ControlReady, _runtimes.GetValueOrDefault(source), _epochs.GetValueOrDefault(source))
                : null
            : PrimaryPhoneControlScope(0);

    async Task<bool> ShowPicturePhoneControlAsync(int source)
    {
        // The guard requires a Link layer with this source in the draft. The _pickerOpen check
        // blocks a second dialog while one is open.
        if (_busy || _dragging || _pickerOpen || !_vm.IsDirectorMode || XamlRoot == null ||
            !_scene.Draft.Layers.Any(layer => layer.Source == source && layer.Kind == StudioSourceKind.Link)) return false;
        // The selection is changed and the scopes are recomputed before the check below, so a
        // refused open still leaves this source selected.
        _selectedSource = source;
        RefreshPictureBeautySchedule(false);
        ShowDraft(); DrawHandles(); BuildLayerRows();
        UpdatePhoneControlScope();
        if (PicturePhoneControlScope(source) == null)
            return false;
        _pickerOpen = true;
        var opened = false;
        try
        {
            // Single throws if the draft holds more than one layer with this source. The catch
            // below turns that into a failure status.
            var selectedLayer = _scene.Draft.Layers.Single(layer => layer.Source == source);
            var dialog = source == 0
                ? new PhoneAIControlDialog(XamlRoot, _vm.CaptureService, () => _vm.RefreshMembershipAccessAsync(), _vm.PhoneAIAccessMessage, PhoneControlOwner.None, null)
                : new PhoneAIControlDialog(XamlRoot, _links[source].PhoneSource, _links[source].PhoneControl, () => _vm.RefreshMembershipAccessAsync(), _vm.PhoneAIAccessMessage, PhoneControlOwner.None, null, false);
            dialog.Title = L10n.L("phone_ai_control/control_center") + " · " + DisplayLayerName(selectedLayer);
            await DialogHelper.ShowAsync(dialog, this);
            // The method returns true only after the dialog has been shown and closed without an
            // exception.
            opened = true;
        }
        catch
        {
            _draftStatus.Text = StudioText.Failed;
        }
        finally
        {
            // The flag and the buttons are reset on every path, so a failed dialog does not leave
            // the picker blocked.
            _pickerOpen = false;
            UpdateDraftAction();
            UpdateSourceButtons();
        }
        return opened;
    }

    private static string PictureText(string key) => L10n.L("windows/director/picture/" + key);

    private void ResetAllPictureColors()
    {
        // The reset runs on a trial copy of the draft, so nothing is pushed or committed when no
        // color changed.
        var trial = new StudioSceneEditor();
        trial.Edit(_scene.Draft);
        if (!trial.ResetAllPictureColors()) return;
        // The new draft is pushed before _scene takes it, and then the view and the draft state
        // are refreshed.
        PushScene(trial.Draft, false);
        _scene.Edit(trial.Draft);
        ShowDraft();
        RefreshDraft(true);
    }
}
