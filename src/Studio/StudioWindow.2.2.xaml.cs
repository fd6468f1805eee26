using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Win32;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.ViewModels;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private (int Track, string Identity)[] FreezeIndependentAudioTrackOrder(uint mask)
    {
        SynchronizeAudioChannelOrder();
        var frozen = _audioChannelOrder.Select(identity => (identity, Track: TrackForAudioIdentity(identity)))
            .Where(value => value.Track is int track && (mask & (1u << track)) != 0)
            .Select(value => (value.Track!.Value, value.identity.Role == StudioSceneAudioRole.Source
                ? "source:" + value.identity.SourceId.ToString("N") : value.identity.Role.ToString().ToLowerInvariant()))
            .ToArray();
        StudioAudioChannelOrder.ValidateTrackSlots(frozen.Select(value => value.Item1), mask);
        if (frozen.Select(value => value.Item2).Distinct(StringComparer.Ordinal).Count() != frozen.Length)
            throw new ArgumentException("Independent audio identities are not unique.");
        return frozen;
    }
    private StudioSceneAudio[] CaptureAppliedAudio()
    {
        SynchronizeAudioChannelOrder();
        var valuesByIdentity = new Dictionary<StudioAudioChannelIdentity, StudioSceneAudio>();
        foreach (var (role, index) in new[] { (StudioSceneAudioRole.Capture, 0), (StudioSceneAudioRole.Microphone, 1), (StudioSceneAudioRole.System, 9) })
        {
            var audio = new StudioSceneAudio { Role = role, Gain = _mixerGains[index], Muted = _mixerMutes[index], Listen = _mixerListens[index] };
            valuesByIdentity[StudioAudioChannelIdentity.From(audio)] = audio;
        }
        foreach (var layer in _scene.Applied.Layers.Where(layer => StudioSceneAudioPolicy.HasAudio(layer)))
        {
            var mix = _sourceMixer.GetValueOrDefault(MixerIdentity(layer), (1f, false));
            var audio = new StudioSceneAudio { Role = StudioSceneAudioRole.Source, SourceId = layer.RuntimeId, Gain = mix.Gain,
                Muted = mix.Mute, Listen = _sourceListens.GetValueOrDefault(layer.RuntimeId) };
            valuesByIdentity[StudioAudioChannelIdentity.From(audio)] = audio;
        }
        return _audioChannelOrder.Where(valuesByIdentity.ContainsKey).Select(identity => valuesByIdentity[identity]).ToArray();
    }
    private StudioSceneAudio[] CaptureSceneAudio()
    {
        SynchronizeAudioChannelOrder();
        var result = new Dictionary<StudioAudioChannelIdentity, StudioSceneAudio>();
        foreach (var (role, index) in new[] { (StudioSceneAudioRole.Capture, 0), (StudioSceneAudioRole.Microphone, 1), (StudioSceneAudioRole.System, 9) })
        {
            var audio = new StudioSceneAudio { Role = role, Gain = _mixerGains[index], Muted = _mixerMutes[index], Listen = _mixerListens[index] };
            result[StudioAudioChannelIdentity.From(audio)] = audio;
        }
        foreach (var layer in _scene.Draft.Layers.Where(layer => StudioSceneAudioPolicy.HasAudio(layer)))
        {
            var mix = SceneSourceAudio(layer);
            var audio = new StudioSceneAudio { Role = StudioSceneAudioRole.Source, SourceId = layer.RuntimeId, Gain = mix.Gain,
                Muted = mix.Mute, Listen = _sourceListens.GetValueOrDefault(layer.RuntimeId) };
            result[StudioAudioChannelIdentity.From(audio)] = audio;
        }
        return _audioChannelOrder.Where(result.ContainsKey).Select(identity =>
            _pendingSceneAudio?.FirstOrDefault(pending => StudioAudioChannelIdentity.From(pending) == identity) ?? result[identity]).ToArray();
    }
    private (float Gain, bool Mute) SceneSourceAudio(StudioSceneLayer layer)
    {
        if ((_sceneLibrary?.SelectedId != _appliedSceneId) && StudioSceneAudioPolicy.IsAppliedLink(_scene.Applied, layer))
            return _sourceMixer.GetValueOrDefault(MixerIdentity(layer), (1f, false));
        var pending = _pendingSceneAudio?.FirstOrDefault(value => value.Role == StudioSceneAudioRole.Source && value.SourceId == layer.RuntimeId);
        return pending is null ? _sourceMixer.GetValueOrDefault(MixerIdentity(layer), (1f, false)) : (pending.Gain, pending.Muted);
    }
    private void RememberPendingAudio(StudioSceneAudioRole role, Guid id, float gain, bool mute, bool draftOnly = false, bool? listen = null)
    {
        if (_applyingSceneAudio || !StudioSceneAudioPolicy.CanEditPending(_sceneLibrary?.SelectedId ?? Guid.Empty, _appliedSceneId, draftOnly)) return;
        if (_pendingSceneAudio is null)
        {
            if (!draftOnly) return;
            _pendingSceneAudio = CaptureSceneAudio();
        }
        var before = _pendingSceneAudio.FirstOrDefault(value => value.Role == role && value.SourceId == id);
        var audio = new StudioSceneAudio { Role = role, SourceId = id, Gain = gain, Muted = mute, Listen = listen ?? before?.Listen ?? role switch
        {
            StudioSceneAudioRole.Capture => _mixerListens[0],
            StudioSceneAudioRole.Microphone => _mixerListens[1],
            StudioSceneAudioRole.System => _mixerListens[9],
            _ => _sourceListens.GetValueOrDefault(id)
        } };
        _pendingSceneAudio = StudioSceneAudioPolicy.ReplacePreservingOrder(_pendingSceneAudio, audio);
    }
    private void ApplySceneAudioPreferences()
    {
        var preferences = _pendingSceneAudio;
        _pendingSceneAudio = null;
        if (preferences is null) return;
        SynchronizeAudioChannelOrder(preferences);
        _applyingSceneAudio = true;
        try
        {
            foreach (var value in preferences)
            {
                if (value.Role == StudioSceneAudioRole.Source)
                {
                    var layer = _scene.Draft.Layers.FirstOrDefault(layer => StudioSceneAudioPolicy.HasAudio(layer) && layer.RuntimeId == value.SourceId);
                    if (layer is null) continue;
                    RememberSourceMixer(MixerIdentity(layer), (value.Gain, value.Muted));
                    RememberSourceListen(layer.RuntimeId, value.Listen);
                    if (RuntimeEpoch(layer) != 0) StudioNative.cc_studio_audio_config(layer.Source + 1, value.Gain, value.Muted ? 1 : 0);
                    continue;
                }
                var index = value.Role == StudioSceneAudioRole.Capture ? 0 : value.Role == StudioSceneAudioRole.Microphone ? 1 : 9;
                _mixerListens[index] = value.Listen;
                ConfigureMixer(index, value.Gain, value.Muted);
            }
        }
        finally
        {
            _applyingSceneAudio = false;
        }
        SynchronizeMixerWidgets();
        RebuildLinkMixerRows();
        UpdateMonitorRoutes();
    }
    private bool RejectUnrestoredDraftInput()
    {
        _draftStatus.Text = T("scene_source_missing");
        return false;
    }
    private async Task<bool> RestoreKnownDraftInputsAsync()
    {
        foreach (var layer in _scene.Draft.Layers.Where(layer => layer.Visible && layer.Kind is StudioSourceKind.Monitor
            or StudioSourceKind.Window or StudioSourceKind.VideoFile && RuntimeEpoch(layer) == 0).ToArray())
        {
            if (_closed || !StudioCapacity.Admits(_scene.Draft, _vm.CreationAllowance)) return false;
            await RestoreSceneSourceAsync(layer, forEdit: true);
            if (_closed) return false;
        }
        return !_scene.Draft.Layers.Any(layer => layer.Source != 0 && layer.Visible && RuntimeEpoch(layer) == 0) || RejectUnrestoredDraftInput();
    }
    private static string ReadSceneSetting(string key, string legacyKey)
    {
        var settings = SelvoNor.Helpers.AppSettings.Instance;
        var stored = new[] { key, key.Replace(".v4", ".v3", StringComparison.Ordinal), key.Replace(".v4", ".v2", StringComparison.Ordinal), legacyKey }.FirstOrDefault(settings.ContainsKey) ?? key;
        if (!settings.ContainsKey(stored))
            return "";
        string? value = settings.Get<string>(stored);
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Invalid saved scene setting.");
        return value;
    }
    private int VisualLimit => StudioCapacity.VisualLimit(_vm.CreationAllowance);
    private bool CanAddSceneLayer => _scene.Draft.Layers.Length + _reservedLinkSlots.Count(source => !_scene.Draft.Layers.Any(layer => layer.Source == source)) < VisualLimit;
    private void BuildSceneControls(StackPanel controls)
    {
        if (_sceneButtons.ColumnDefinitions.Count == 0)
        {
            _sceneButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _sceneButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }
        var bar = new Grid { ColumnSpacing = 8 };
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        title.Children.Add(new FontIcon { Glyph = "\uE8B7", FontSize = 17 });
        title.Children.Add(new TextBlock { Text = T("scenes_header"), FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        bar.Children.Add(title);
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        var create = new Button { Content = new FontIcon { Glyph = "\uE710", FontSize = 16 },
            MinWidth = 30, MinHeight = 30, Padding = new Thickness(4) };
        AutomationProperties.SetAutomationId(create, "StudioSceneCreate");
        var createLabel = T("scene_create_short");
        AutomationProperties.SetName(create, createLabel);
        ToolTipService.SetToolTip(create, createLabel);
        create.Click += async (_, _) => await CreateNamedSceneAsync();
        actions.Children.Add(create);
        Grid.SetColumn(actions, 1);
        bar.Children.Add(actions);
        controls.Children.Add(bar);
        controls.Children.Add(_sceneButtons);
        _sceneName.Header = T("scene_name");
        var sceneEditor = new StackPanel { Spacing = 6 };
        sceneEditor.Children.Add(_sceneName);
        var rename = new Button { Content = T("scene_rename") };
        rename.Click += async (_, _) => await SaveNamedSceneAsync();
        sceneEditor.Children.Add(rename);
        _removeScene = new Button { Content = T("scene_delete") };
        AutomationProperties.SetAutomationId(_removeScene, "StudioSceneDelete");
        _removeScene.Click += async (_, _) => await RemoveNamedSceneAsync();
        sceneEditor.Children.Add(_removeScene);
        var save = new Button { Content = T("scene_save") };
        save.Click += async (_, _) => await SaveNamedSceneAsync();
        sceneEditor.Children.Add(save);
        var manage = new Button { Content = new FontIcon { Glyph = "\uE70D", FontSize = 12 },
            MinWidth = 26, MinHeight = 30, Padding = new Thickness(4),
            Flyout = new Flyout { Content = sceneEditor }};
        var manageLabel = T("scene_manage");
        AutomationProperties.SetAutomationId(manage, "StudioSceneManage");
        AutomationProperties.SetName(manage, manageLabel);
        ToolTipService.SetToolTip(manage, manageLabel);
        actions.Children.Add(manage);
        var collections = new Grid { ColumnSpacing = 6 };
        collections.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        collections.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _undoCollection = new Button { Content = T("scene_collection_undo"), IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Stretch };
        _redoCollection = new Button { Content = T("scene_collection_redo"), IsEnabled = false, HorizontalAlignment = HorizontalAlignment.Stretch };
        AutomationProperties.SetAutomationId(_undoCollection, "StudioSceneUndo");
        AutomationProperties.SetAutomationId(_redoCollection, "StudioSceneRedo");
        _undoCollection.Click += async (_, _) => await RestoreSceneCollectionAsync(forward: false);
        _redoCollection.Click += async (_, _) => await RestoreSceneCollectionAsync(forward: true);
        collections.Children.Add(_undoCollection);
        Grid.SetColumn(_redoCollection, 1);
        collections.Children.Add(_redoCollection);
        sceneEditor.Children.Add(collections);
    }
}
