/*
 * Handles the studio window's system-audio toggle, the primary audio endpoint name, the phone
 * control dialog for a retained link, and how picture looks are named and their LUT bytes loaded.
 * The audio methods read shared fields such as `_systemSound`, `_closed` and the endpoint name
 * map, and only write UI or cached state. The phone control scope string and the dialog gate check
 * the same link, layer and streaming conditions. The dialog also uses `_pickerOpen` to block
 * reentry. LUT payloads are kept in `_pictureLutPayloads` after the first successful load, so each
 * look is read and checked at most once.
 */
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

    private void RefreshSystemAudioState()
    {
        // Does nothing until both controls exist, so it is safe to call before the UI is built.
        if (_systemStart is null || _systemPlayback is null) return;
        _systemStart.IsChecked = _systemSound is not null;
        _systemStart.Content = _systemSound is not null ? L10n.L("scene_system_audio/stop") : L10n.L("scene_system_audio/start");
        // The playback device cannot be changed while system sound is active.
        _systemPlayback.IsEnabled = _systemSound is null;
        UpdateAudioChannelVisibility();
    }

    private async Task RefreshPrimaryAudioNameAsync()
    {
        _primaryAudioNamePending = true;
        // The next refresh time is set five seconds ahead before the query starts, so a failed or
        // slow probe is not retried on every tick.
        _primaryAudioNameRefreshAt = Environment.TickCount64 + 5_000;
        try
        {
            // A default/COM probe can block a UI-owned STA for multiple seconds. Timed-out workers remain single-instance.
            if (_primaryIdentityQuery is null || _primaryIdentityQuery.IsCompleted)
                _primaryIdentityQuery = Task.Run(ReadActualPrimaryEndpoint);
            // If the probe takes longer than one second, `WaitAsync` throws and the catch clears
            // the name, but the worker keeps running and is reused later.
            var id = await _primaryIdentityQuery.WaitAsync(TimeSpan.FromSeconds(1));
            // The `_closed` check stops writes after teardown, and an id that is not in the name
            // map gives null.
            if (!_closed) _primaryAudioName = id is not null && _audioEndpointNames.TryGetValue(id, out var name) ? name : null;
        }
        catch { if (!_closed) _primaryAudioName = null; }
        finally { _primaryAudioNamePending = false; }
    }

    /// <summary>
    /// Returns a key only when every gate passes. The key includes epoch, layer runtime id and
    /// route revision, so any route change gives a different string, for example
    /// `retained-link:3:7:&lt;id&gt;:&lt;revision&gt;` for source 3 at epoch 7.
    /// </summary>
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
        // Refuses while another interaction is active or the control is not attached to a XAML
        // tree.
        if (_busy || _dragging || _pickerOpen || XamlRoot is null
            || !TryResolveRetainedLinkTarget(target, out var link, out var layer) || link?.ControlReady != true
            || layer is null
            || _linkStatus.GetValueOrDefault(target.Source).State != Services.AndroidPhoneSourceState.Streaming)
            return false;
        // `_pickerOpen` is set before any await so a second call returns false, and it is always
        // reset in finally.
        _pickerOpen = true;
        _phoneControlDialogTarget = target;
        var opened = false;
        try
        {
            // The scope is rebuilt with the dialog target set and then checked again, because
            // state may have changed since the first check.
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
            // Becomes true only if the dialog finished without throwing.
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

    /// <summary>
    /// Falls back in order: neutral when there is no look, a localized built-in name (dots in the
    /// key become slashes), the custom display name, then a generic title.
    /// </summary>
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
        // The cache is checked first, then the user look store, then the built-in files.
        if (_pictureLutPayloads.TryGetValue(look.Id, out var bytes)) return bytes;
        if (StudioLookStore.IsStored(look.Id)) return _pictureLutPayloads[look.Id] = StudioLookStore.Default.Read(look.Id);
        var builtin = LutContractGenerated.BuiltinLooks.SingleOrDefault(item => item.Id == look.Id)
            ?? throw new InvalidDataException("Unknown scene look.");
        var path = Path.Combine(AppContext.BaseDirectory, "LUTPreviews", builtin.CanonicalFileName);
        var length = new FileInfo(path).Length;
        // The size bounds are checked before reading, so oversized files are never loaded into
        // memory.
        if (length < 36 || length > 3_145_764) throw new InvalidDataException("Invalid scene look length.");
        var payload = File.ReadAllBytes(path);
        // The hex SHA-256 of the payload is compared without regard to case, and the payload is
        // cached only if it matches.
        if (!Convert.ToHexString(SHA256.HashData(payload)).Equals(builtin.CanonicalSHA256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Scene look content changed.");
        return _pictureLutPayloads[look.Id] = payload;
    }
}
