using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.UI;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private void RebuildLinkMixerRows()
    {
        SynchronizeAudioChannelOrder();
        foreach (var source in _trackMeters.Keys.Where(index => index >= 2 && index < 9).ToArray())
            _trackMeters.Remove(source);
        var linkRows = new Dictionary<StudioAudioChannelIdentity, FrameworkElement>();
        foreach (var link in _scene.Draft.Layers.Concat(_scene.Applied.Layers)
            .Where(StudioSceneAudioPolicy.HasAudio).DistinctBy(layer => layer.RuntimeId))
        {
            var selected = link;
            var audio = SceneSourceAudio(link); var kindSuffix = link.Kind == StudioSourceKind.VideoFile ? " · MP4/MOV" : " · " + L10n.L("pririlia_link/title");
            linkRows[AudioIdentity(link.Source + 1, link)] = BuildAudioRow(DisplayLinkName(link.Name) + kindSuffix, link.Source + 1, (gain, mute) =>
                ConfigureLinkMixer(selected, gain, mute), audio.Gain, audio.Muted, applyImmediately: true, source: link);
        }
        _audioMixerRows.Children.Clear();
        foreach (var identity in _audioChannelOrder)
        {
            FrameworkElement? row = null;
            if (identity.Role == StudioSceneAudioRole.Source)
                linkRows.TryGetValue(identity, out row);
            else
            {
                var source = identity.Role switch
                {
                    StudioSceneAudioRole.PrimaryCapture => 0,
                    StudioSceneAudioRole.Microphone => 1,
                    _ => 9
                };
                if (_trackMeters.TryGetValue(source, out var view)) row = view.Card;
            }
            if (row is not null) _audioMixerRows.Children.Add(row);
        }
        RefreshAudioOrderButtons();
        UpdateAudioChannelVisibility();
    }

    private void UpdateMixerMeters()
    {
        RefreshAudioRestartRequiredState();
        UpdateMonitorRoutes();
        RefreshRuntimeDisplayNames();
        if (!_closed && _started && !_primaryAudioNamePending && Environment.TickCount64 >= _primaryAudioNameRefreshAt) _ = RefreshPrimaryAudioNameAsync();
        UpdateAudioChannelVisibility();
        var unavailableIdentities = new List<StudioAudioChannelIdentity>();
        foreach (var (source, view) in _trackMeters)
        {
            if (source == 0) { view.Heading.Text = _primaryAudioName ?? string.Empty; ToolTipService.SetToolTip(view.Heading, view.Heading.Text); }
            var appliedLink = view.Source is { } sourceLayer && !StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, sourceLayer);
            var notRendering = view.Source is not null
                ? RuntimeEpoch(view.Source) == 0
                : source switch { 9 => _systemSound is null, 1 => _microphone is null || _microphoneUsesPrimary, 0 => _session.AudioError is not null, _ => false };
            var rawPeak = notRendering ? 0f : Math.Clamp(StudioNative.cc_studio_audio_input_peak(source), 0f, 1f);
            var level = rawPeak > .001 ? Math.Clamp((20 * Math.Log10(rawPeak) + 60) / 60, 0, 1) : 0;
            foreach (var (index, segment) in view.Segments.Select((segment, index) => (index, segment)))
            {
                var threshold = (index + 1d) / view.Segments.Length;
                var color = level < threshold ? Color.FromArgb(0x24, 0x80, 0x80, 0x80) :
                    threshold > 0.92 ? Color.FromArgb(0xFF, 0xEF, 0x44, 0x44) :
                    threshold > 0.78 ? Color.FromArgb(0xFF, 0xEA, 0xB3, 0x08) : Color.FromArgb(0xFF, 0x22, 0xC5, 0x5E);
                if (segment.Background is SolidColorBrush brush && brush.Color != color) brush.Color = color;
            }
            view.Level.Text = rawPeak > .001 ? $"{20 * Math.Log10(rawPeak):F0} dB" : "−∞ dB";
            var activity = StudioNative.cc_studio_audio_activity(source);
            var decodedLink = view.Source?.Kind == StudioSourceKind.VideoFile && _videos.TryGetValue(view.Source.Source, out var media) ? media.Status() : default(StudioVideoStatus?);
            var audioRouteActive = !notRendering;
            var noAudioRoute = view.Source?.Kind == StudioSourceKind.VideoFile && decodedLink is { State: StudioVideoState.Ready or StudioVideoState.Buffering or StudioVideoState.Error, HasAudio: 0 };
            var identity = AudioIdentity(source, view.Source);
            var availableNow = audioRouteActive && !noAudioRoute;
            if (StudioAudioChannelAvailabilityPolicy.ShouldMoveUnavailableToEnd(
                _audioChannelAvailability.TryGetValue(identity, out var wasAvailable) ? wasAvailable : (bool?)null, availableNow))
                unavailableIdentities.Add(identity);
            _audioChannelAvailability[identity] = availableNow;
            view.Listen.IsEnabled = !noAudioRoute && source != 9;
            if (view.Source is not null) { var lockedRoute = noAudioRoute; view.Gain.IsEnabled = view.Include.IsEnabled = !lockedRoute; }
            view.State.Text = !_started ? L10n.L("scene_audio/not_started")
                : source == 0 && _session.AudioError is not null ? StudioText.Failed
                : appliedLink ? L10n.L("scene_audio/applied_on_agree")
                : notRendering ? (source == 1 && _microphoneUsesPrimary ? L10n.L("scene_audio/microphone_uses_primary") : L10n.L("scene_audio/unavailable"))
                : noAudioRoute ? L10n.L("scene_mp4_mov/no_audio_route")
                : decodedLink?.State == StudioVideoState.Buffering ? L10n.L("scene_mp4_mov/waiting")
                : decodedLink?.State == StudioVideoState.Error ? L10n.L("scene_mp4_mov/error")
                : decodedLink?.State is StudioVideoState.Closed or StudioVideoState.Closing ? L10n.L("scene_mp4_mov/stopped")
                : activity == 3 ? L10n.L("scene_audio/monitor_active") : activity == 2 ? L10n.L("pririlia_link/speaking") : activity == 1 ? L10n.L("pririlia_link/listening") : L10n.L("scene_audio/program_ready");
            if (view.Listen.IsOn && _vm.IsDirectorMode && (_session.MonitorError is not null || _session.AudioRestartRequired))
            {
                if (_session.AudioRestartRequired) { view.State.Text += " · " + L10n.L("scene_audio/restart_required"); ToolTipService.SetToolTip(view.Listen, AudioRestartRequiredMessage()); }
                else { view.State.Text += " · " + L10n.L("monitor/unavailable"); ToolTipService.SetToolTip(view.Listen, L10n.L("scene_audio/monitor_failed")); }
            }
        }
        foreach (var identity in unavailableIdentities.Distinct())
            MoveUnavailableAudioChannelToEnd(identity);
        if (unavailableIdentities.Count > 0) RebuildLinkMixerRows();
    }

    private void RefreshSystemAudioState()
    {
        if (_systemStart is null || _systemPlayback is null) return;
        _systemStart.IsChecked = _systemSound is not null;
        _systemStart.Content = _systemSound is not null ? L10n.L("scene_system_audio/stop") : L10n.L("scene_system_audio/start");
        _systemPlayback.IsEnabled = _systemSound is null;
        UpdateAudioChannelVisibility();
    }

    private async Task RefreshPrimaryAudioNameAsync()
    {
        _primaryAudioNamePending = true;
        _primaryAudioNameRefreshAt = Environment.TickCount64 + 5_000;
        try
        {
            // A default/COM probe can block a UI-owned STA for multiple seconds. Timed-out workers remain single-instance.
            if (_primaryIdentityQuery is null || _primaryIdentityQuery.IsCompleted)
                _primaryIdentityQuery = Task.Run(ReadActualPrimaryEndpoint);
            var id = await _primaryIdentityQuery.WaitAsync(TimeSpan.FromSeconds(1));
            if (!_closed) _primaryAudioName = id is not null && _audioEndpointNames.TryGetValue(id, out var name) ? name : null;
        }
        catch { if (!_closed) _primaryAudioName = null; }
        finally { _primaryAudioNamePending = false; }
    }

    private string? RetainedLinkPhoneControlScope(int source)
        => _started && !_closed && !_previewFailed && !_programReviewPending && _epochs.TryGetValue(source, out var epoch)
            && TryResolveRetainedLinkTarget(new PririliaLinkDirectorTarget(source, epoch), out var link, out var layer)
            && link?.ControlReady == true && layer is not null
            && _linkStatus.GetValueOrDefault(source).State == Services.AndroidPhoneSourceState.Streaming
            ? FormattableString.Invariant($"retained-link:{source}:{epoch}:{layer.RuntimeId:N}:{link.RouteRevision}")
            : null;

    private async Task<bool> ShowRetainedLinkPhoneControlAsync(
        PririliaLinkDirectorTarget target, PhoneControlOwner initialMode = PhoneControlOwner.None)
    {
        if (_busy || _dragging || _pickerOpen || XamlRoot is null
            || !TryResolveRetainedLinkTarget(target, out var link, out var layer) || link?.ControlReady != true
            || layer is null
            || _linkStatus.GetValueOrDefault(target.Source).State != Services.AndroidPhoneSourceState.Streaming)
            return false;
        _pickerOpen = true;
        _phoneControlDialogTarget = target;
        var opened = false;
        try
        {
            UpdatePhoneControlScope();
            if (RetainedLinkPhoneControlScope(target.Source) is null) return false;
            // Exact route identity is also revalidated here.
            if (!TryResolveRetainedLinkTarget(target, out var current, out var currentLayer) || current != link
                || currentLayer?.RuntimeId != layer.RuntimeId)
                return false;
            await DialogHelper.ShowAsync(new Views.PhoneAIControlDialog(
                XamlRoot, link.PhoneSource, link.PhoneControl, () => _vm.RefreshMembershipAccessAsync(), _vm.PhoneAIAccessMessage, initialMode)
            {
                Title = L10n.L(initialMode == PhoneControlOwner.Manual ? "phone_ai_control/manual_mode" : "phone_ai_control/control_center")
                    + " · " + DisplayLinkName(string.IsNullOrWhiteSpace(layer.Name) ? "PRIRILIA Link" : layer.Name)
            }, this);
            opened = true;
        }
        catch { _draftStatus.Text = StudioText.Failed; }
        finally
        {
            _phoneControlDialogTarget = null;
            _pickerOpen = false;
            UpdatePhoneControlScope();
            UpdateDraftAction();
            UpdateSourceButtons();
        }
        return opened;
    }

    private void ResetAllPictureColors()
    {
        var editor = new StudioSceneEditor(); editor.Edit(_scene.Draft);
        if (!editor.ResetAllPictureColors()) return;
        PushScene(editor.Draft, replace: false);
        _scene.Edit(editor.Draft);
        ShowDraft();
        RefreshDraft(true);
    }

    private static string PictureLookName(StudioSceneLayer layer)
    {
        var look = layer.Look;
        if (look is null) return L10n.L("lut/neutral");
        var builtin = LutContractGenerated.BuiltinLooks.FirstOrDefault(item => item.Id == look.Id);
        if (builtin is not null) return L10n.L(builtin.DisplayNameKey.Replace('.', '/'));
        if (!string.IsNullOrWhiteSpace(look.DisplayName)) return look.DisplayName;
        return L10n.L("lut/entry_title");
    }

    private byte[] PictureLutBytes(StudioPictureLook look)
    {
        if (_pictureLutPayloads.TryGetValue(look.Id, out var bytes)) return bytes;
        if (StudioLookStore.IsStored(look.Id)) return _pictureLutPayloads[look.Id] = StudioLookStore.Default.Read(look.Id);
        var builtin = LutContractGenerated.BuiltinLooks.SingleOrDefault(item => item.Id == look.Id)
            ?? throw new InvalidDataException("Unknown scene look.");
        var path = Path.Combine(AppContext.BaseDirectory, "LUTPreviews", builtin.CanonicalFileName);
        var length = new FileInfo(path).Length;
        if (length < 36 || length > 3_145_764) throw new InvalidDataException("Invalid scene look length.");
        var payload = File.ReadAllBytes(path);
        if (!Convert.ToHexString(SHA256.HashData(payload)).Equals(builtin.CanonicalSHA256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Scene look content changed.");
        return _pictureLutPayloads[look.Id] = payload;
    }
}
