namespace SelvoNor.Studio;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

/// <summary>Status refresh, shutdown, director toolbar and mixer for the Studio window.</summary>
internal sealed partial class StudioWindow : UserControl
{

    private async Task CloseWorkspaceCoreAsync()
    {
        _timer.Stop();
        _pictureBeauty.Dispose();
        _key.Password = "";
        _endpoint.Text = "";
        _singleLinkPresentationPending = _singleLinkPresentationVisible = false;
        _singleLinkRoute = null;
        _vm.SetSingleLinkProgramAudioOwned(false);
        ProtectedCursor = null;
        foreach (var cursor in _canvasCursors.Values) cursor.Dispose();
        _canvasCursors.Clear();
        if (_themeSource != null)
        {
            _themeSource.ActualThemeChanged -= MainThemeChanged;
            _themeSource = null;
        }
        if (App.MainWindow != null) App.MainWindow.Closed -= MainClosed;
        if (ReferenceEquals(_current, this)) _current = null;
        foreach (int source in _epochs.Keys.ToArray()) InvalidateSource(source);
        Task microphoneDisposal = _microphone?.DisposeAsync().AsTask() ?? Task.CompletedTask;
        _microphone = null;
        Task systemSoundDisposal = _systemSound?.DisposeAsync().AsTask() ?? Task.CompletedTask;
        _systemSound = null;
        Task sessionDisposal = _session.DisposeAsync().AsTask();
        Task[] sourceDisposals = _occupied.ToArray().Select(source => DisposeSourceAsync(source, true)).ToArray();
        try
        {
            await Task.WhenAll(sourceDisposals.Append(microphoneDisposal).Append(systemSoundDisposal).Append(sessionDisposal));
        }
        finally
        {
            _cameras.Clear();
            _desktops.Clear();
            _links.Clear();
            _linkDirectoryIdentities.Clear();
            _runtimes.Clear();
            RestoreOwnCaptureWindows();
        }
        Logger.Log("Studio", "Studio closed; capture session retained");
    }

    private async Task StopFailedAudioInputsAsync()
    {
        if (_audioBusy || _closed) return;
        _audioBusy = true;
        try
        {
            if (_microphone?.Error != null)
            {
                var microphone = _microphone;
                _microphone = null;
                await microphone.DisposeAsync();
            }
            if (_systemSound?.Error != null)
            {
                var systemSound = _systemSound;
                _systemSound = null;
                await systemSound.DisposeAsync();
            }
            _draftStatus.Text = T("");
        }
        finally
        {
            _audioBusy = false;
            RefreshSystemAudioState();
        }
    }

    private Grid BuildDraftSurface()
    {
        var surface = new Grid { Width = 1920, Height = 1080 };
        surface.Children.Add(_panel);
        surface.Children.Add(_editCanvas);
        return surface;
    }

    private void InitializeDirectorScene()
    {
        InitializeSceneLibrary();
        AdoptCurrentPrimaryLinkInDraft(true);
        foreach (var layer in _scene.Draft.Layers.Where(layer => layer.Source != 0)) _occupied.Add(layer.Source);
        foreach (int track in new[] { 0, 1, 9 })
            if (_started) StudioNative.cc_studio_audio_config(track, _mixerGains[track], _mixerMutes[track] ? 1 : 0);
        ConfirmAppliedReplayRevision(PushScene(_scene.Applied, true));
        RefreshDraft(true);
    }

    private bool AdoptCurrentPrimaryLinkInDraft(bool seedEmptyPrimary = false)
    {
        var (primaryKind, primaryDescriptor) = _vm.CurrentStudioPrimaryDescriptor();
        var draft = _scene.Draft;
        var adopted = draft.AdoptWorkspacePrimary(primaryKind, primaryDescriptor, _vm.RetainsStudioPrimaryLinkDescriptor(primaryKind),
            _vm.StudioPrimaryOwnerHealthy, _vm.StudioPrimaryMirror, seedEmptyPrimary);
        if (ReferenceEquals(adopted, draft)) return false;
        _scene.Update(adopted.Layers.Single(layer => layer.Source == 0));
        return true;
    }
}
