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

    void UpdateAudioChannelVisibility()
    {
        if (_trackMeters.TryGetValue(1, out var mic))
            mic.Card.Visibility = _microphone != null && !_microphoneUsesPrimary ? Visibility.Visible : Visibility.Collapsed;
        if (_trackMeters.TryGetValue(9, out var system))
            system.Card.Visibility = _systemSound != null ? Visibility.Visible : Visibility.Collapsed;
        foreach (var view in _trackMeters.Values.Where(view => view.Source != null)) view.Card.Visibility = Visibility.Visible;
    }

    string PrimaryPhoneControlScope(int selectedSource) =>
        _started && !_closed && !_previewFailed && !_programReviewPending
            ? StudioPhoneControlScope.Resolve(
                _scene.Draft, _sceneLibrary?.SelectedId ?? Guid.Empty, selectedSource, _previewPresented, _showingCurrent,
                _vm.StudioHasConnectedPrimaryLink, _vm.CurrentStudioPrimaryDescriptor().Kind)
            : null;

    /// <summary>
    /// Only a concrete Director/single-view viewport identifies the intended link.
    /// </summary>
    PririliaLinkDirectorTarget? ActiveLinkPhoneControlTarget()
    {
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
        if (_busy || _dragging || _pickerOpen || !_vm.IsDirectorMode || XamlRoot == null ||
            !_scene.Draft.Layers.Any(layer => layer.Source == source && layer.Kind == StudioSourceKind.Link)) return false;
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
            var selectedLayer = _scene.Draft.Layers.Single(layer => layer.Source == source);
            var dialog = source == 0
                ? new PhoneAIControlDialog(XamlRoot, _vm.CaptureService, () => _vm.RefreshMembershipAccessAsync(), _vm.PhoneAIAccessMessage, PhoneControlOwner.None, null)
                : new PhoneAIControlDialog(XamlRoot, _links[source].PhoneSource, _links[source].PhoneControl, () => _vm.RefreshMembershipAccessAsync(), _vm.PhoneAIAccessMessage, PhoneControlOwner.None, null, false);
            dialog.Title = L10n.L("phone_ai_control/control_center") + " · " + DisplayLayerName(selectedLayer);
            await DialogHelper.ShowAsync(dialog, this);
            opened = true;
        }
        catch
        {
            _draftStatus.Text = StudioText.Failed;
        }
        finally
        {
            _pickerOpen = false;
            UpdateDraftAction();
            UpdateSourceButtons();
        }
        return opened;
    }

    private static string PictureText(string key) => L10n.L("windows/director/picture/" + key);
}
