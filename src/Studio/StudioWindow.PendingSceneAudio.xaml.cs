/*
 * Records per-source audio edits for a pending scene, reads saved scene settings through a chain
 * of fallback keys, and exposes a capacity limit for visuals. RememberPendingAudio updates the
 * single pending entry that matches a role and source id. It starts a pending list, seeded from
 * the captured current audio, only for draft edits. ReadSceneSetting returns an empty string when
 * no candidate key is stored, and throws when a stored value is blank.
 */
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
    private void RememberPendingAudio(StudioSceneAudioRole role, Guid id, float gain, bool mute, bool draftOnly = false, bool? listen = null)
    {
        // Edits made while scene audio is being applied are ignored, so applying a scene never
        // records itself as a pending change.
        if (_applyingSceneAudio || !StudioSceneAudioPolicy.CanEditPending(_sceneLibrary?.SelectedId ?? Guid.Empty, _appliedSceneId, draftOnly)) return;
        if (_pendingSceneAudio is null)
        {
            if (!draftOnly) return;
            _pendingSceneAudio = CaptureSceneAudio();
        }
        var before = _pendingSceneAudio.FirstOrDefault(value => value.Role == role && value.SourceId == id);
        // Listen comes from the explicit argument, then the previous entry, then the role's mixer
        // flag, or the per-source map (false if absent).
        var audio = new StudioSceneAudio { Role = role, SourceId = id, Gain = gain, Muted = mute, Listen = listen ?? before?.Listen ?? role switch
        {
            StudioSceneAudioRole.Capture => _mixerListens[0],
            StudioSceneAudioRole.Microphone => _mixerListens[1],
            StudioSceneAudioRole.System => _mixerListens[9],
            _ => _sourceListens.GetValueOrDefault(id)
        } };
        _pendingSceneAudio = StudioSceneAudioPolicy.ReplacePreservingOrder(_pendingSceneAudio, audio);
    }
    private bool RejectUnrestoredDraftInput()
    {
        // Always returns false, so callers can return this directly to reject input while showing
        // the message.
        _draftStatus.Text = T("scene_source_missing");
        return false;
    }
    private static string ReadSceneSetting(string key, string legacyKey)
    {
        var settings = SelvoNor.Helpers.AppSettings.Instance;
        // Example: "a.v4" tries "a.v4", "a.v3", "a.v2", then legacyKey. If none is stored, it
        // falls back to key, which the check below then finds missing.
        var stored = new[] { key, key.Replace(".v4", ".v3", StringComparison.Ordinal), key.Replace(".v4", ".v2", StringComparison.Ordinal), legacyKey }.FirstOrDefault(settings.ContainsKey) ?? key;
        if (!settings.ContainsKey(stored))
            return "";
        string? value = settings.Get<string>(stored);
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Invalid saved scene setting.");
        return value;
    }
    private int VisualLimit => StudioCapacity.VisualLimit(_vm.CreationAllowance);
}
