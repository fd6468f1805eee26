using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Base;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.NativeMethods;
using SelvoNor.Views;
using SelvoNor.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Enumeration;
using Windows.Graphics;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.System;
using MediaElement = Microsoft.UI.Xaml.Controls.MediaPlayerElement;

namespace SelvoNor.Studio;
internal sealed partial class StudioWindow : Microsoft.UI.Xaml.Controls.UserControl
{
    private static FrameworkElement? FindMainPage(DependencyObject? node)
    {
        if (node == null) return null;
        if (node is SelvoNor.Views.MainPage page) return page;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            var found = FindMainPage(VisualTreeHelper.GetChild(node, i));
            if (found != null) return found;
        }
        return null;
    }

    private void MainThemeChanged(FrameworkElement sender, object args) => _root.RequestedTheme = sender.ActualTheme;
    private async void MainClosed(object sender, WindowEventArgs e)
    {
        try { await CloseWorkspaceAsync(); }
        catch (Exception ex) { Logger.Error("Studio", ex, "Director workspace shutdown failed after window close"); }
    }

    private async Task PrepareAsync()
    {
        if (_busy || _started || _closed || _previewFailed || IsApplicationClosing) return;
        if (!_vm.StudioCanPreview) { _status.Text = StudioText.Busy; return; }
        _busy = true; 
        var panel = Marshal.GetIUnknownForObject(_panel);
        try
        {
            _status.Text = T("s_5767d341be"); 
            await _session.StartAsync(panel, SelectedOutputSettings());
            if (_closed) return;
            _started = true;
            InitializeDirectorScene();
            _directorInitialized = true;
            StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
            _start.IsEnabled = _recordStart.IsEnabled = _addImage.IsEnabled = _addCamera.IsEnabled = true;
            UpdateQualityControls();
            UpdateSourceButtons();
            var pendingRestore = _pendingDirectorRestoreEpoch;
            if (pendingRestore != 0) QueueDirectorRuntimeRestore(pendingRestore, null);
            var settings = _session.OutputSettings;
            Logger.Log("Studio", $"Program preview started {settings.Width}x{settings.Height}@{settings.Fps}; independent GPU device");
        }
        catch { _started = false; _previewFailed = true; _status.Text = T("s_0c821f11e6"); }
        finally { Marshal.Release(panel); _busy = false; UpdateSourceButtons(); }
    }

    private bool CanRetryProgram => !_closed && !IsApplicationClosing && !_busy && !_replayBusy && !_audioBusy && !_dragging
        && _vm.StudioCanEnter && !_session.HasEncodedOutputs && _session.CanStartRecording
        && !_session.HasNativeOutputOwnership
        && (_retiringSession?.IsCompletedSuccessfully ?? true);
    private void UpdateRetryProgramButton()
    {
        if (_retryPreview != null) _retryPreview.IsEnabled = CanRetryProgram;
    }
    private async Task RetryProgramAsync()
    {
        if (!CanRetryProgram) return;
        _busy = true; _started = false; _previewFailed = true;
        UpdatePhoneControlScope();
        UpdateSourceButtons(); UpdateRetryProgramButton();
        var panel = Marshal.GetIUnknownForObject(_panel);
        try
        {
            _status.Text = T("s_a3eaeded8f");
            _retiringSession ??= _session.DisposeAsync().AsTask();
            await _retiringSession.WaitAsync(TimeSpan.FromSeconds(8));
            if (_closed || !_vm.StudioCanEnter || StudioSession.HasOutputOwnership || !StudioRecordingLifetime.CanStart)
                throw new InvalidOperationException("Program disposal has not admitted a new owner.");
            _session = new StudioSession(_vm); Interlocked.Increment(ref _sessionOwnerEpoch); _retiringSession = null;
            await _session.StartAsync(panel, SelectedOutputSettings());
            if (_closed) return;
            _started = true;
            StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
            if (!_directorInitialized) { InitializeDirectorScene(); _directorInitialized = true; }
            else
            {
                RestoreProgramAfterQuality();
                RefreshDraft(false);
            }
            _previewFailed = false; UpdatePhoneControlScope(); _reportedError = _reportedRecordError = false;
            _status.Text = T("s_8ac9ac0149");
        }
        catch (Exception ex)
        {
            _started = false; _previewFailed = true;
            Logger.Error("Studio", ex, "Explicit Program retry failed; previous owner not bypassed");
            _status.Text = T("s_9ece30409b");
        }
        finally { Marshal.Release(panel); _busy = false; UpdateSourceButtons(); UpdateQualityControls(); UpdateRetryProgramButton(); }
    }

    private int NextLayer()
    {
        if (!CanAddSceneLayer) return 0;
        return Enumerable.Range(1, 7).FirstOrDefault(i => !_occupied.Contains(i) && !_scene.Draft.Layers.Any(layer => layer.Source == i) && !_scene.Applied.Layers.Any(layer => layer.Source == i));
    }
    private ulong NewEpoch(int source) { var value = ++_epochCounter; _epochs[source] = value; return value; }

    private async Task AddCameraAsync()
    {
        _addSourceFlyout?.Hide();
        long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0 || _busy || !_started || _closed || _cameraPicker.SelectedItem is not DeviceInformation device || IsPrimaryCamera(device)) return;
        var existing = _scene.Draft.Layers.FirstOrDefault(layer =>
            layer.Kind == StudioSourceKind.Camera && string.Equals(layer.Identity, device.Id, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            if (SourceUnavailable(existing)) await RestoreSceneSourceAsync(existing, false);
            return;
        }

        var owned = _cameras.FirstOrDefault(pair => string.Equals(pair.Value.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase));
        if (owned.Value != null)
        {
            if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
            if (_scene.Draft.Layers.Any(layer => layer.Source == owned.Key) ||
                !_runtimes.TryGetValue(owned.Key, out var runtime) ||
                runtime.Kind != StudioSourceKind.Camera || runtime.Epoch == 0 ||
                !_epochs.TryGetValue(owned.Key, out var currentEpoch) || currentEpoch != runtime.Epoch) { _draftStatus.Text = T("s_ab33e96fc7"); return; }
            _busy = true;
            try { AddSceneLayer(owned.Key, StudioSourceKind.Camera, owned.Value.DeviceId, device.Name, CameraMirrorsByDefault(device)); }
            catch (Exception ex) { Logger.Error("Studio", ex, "Camera owner could not rejoin Draft"); _draftStatus.Text = StudioText.Failed; }
            finally { _busy = false; UpdateSourceButtons(); }
            return;
        }
        _busy = true; int source = 0; StudioCameraSource? camera = null;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            var epoch = NewEpoch(source);
            camera = new StudioCameraSource(source, device, _session.Fps, epoch,
                () => IsDirectorWorkspaceCurrent(workspaceEpoch) && _epochs.TryGetValue(source, out var current) && current == epoch);
            await camera.StartAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch) || !CanAddSceneLayer)
            {
                await camera.DisposeAsync(); camera = null; InvalidateSource(source);
                if (IsDirectorWorkspaceCurrent(workspaceEpoch)) ExplainQuota(_scene.Draft.Layers.Length + 1);
                return;
            }
            _cameras[source] = camera; camera = null;
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.Camera, device.Id, device.Name, CameraMirrorsByDefault(device));
        }
        catch { if (camera != null) await camera.DisposeAsync(); if (source != 0) { await DisposeSourceAsync(source, false); _occupied.Remove(source); } if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _status.Text = StudioText.Failed; }
        finally { _busy = false; if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons(); }
    }

    private bool IsPrimaryCamera(DeviceInformation device) => StudioVirtualCamera.IsOwnDevice(device.Name) || new[] { _vm.StudioPrimaryVideoDevice, _vm.SelectedVideoDevice }.Any(primary => string.Equals(device.Id, primary?.WinRTDeviceId, StringComparison.OrdinalIgnoreCase) || string.Equals(device.Id, primary?.Id, StringComparison.OrdinalIgnoreCase) || string.Equals(device.Id, primary?.DevicePath, StringComparison.OrdinalIgnoreCase));
    private bool CameraMirrorsByDefault(DeviceInformation device) => _vm.VideoDevices.FirstOrDefault(candidate =>
        string.Equals(device.Id, candidate.WinRTDeviceId, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(device.Id, candidate.Id, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(device.Id, candidate.DevicePath, StringComparison.OrdinalIgnoreCase)) is { } catalog
        ? catalog.IsBuiltInCamera
        : device.EnclosureLocation?.Panel == Windows.Devices.Enumeration.Panel.Front;

    private async Task GoLiveAsync()
    {
        if (_closed || IsApplicationClosing) return;
        if (_busy || !_started) { ShowLiveFeedback(T("s_ebfd743df3")); return; }
        if (_session.HasRecording && !_vm.StudioConcurrentOutputAllowed)
        {
            _vm.RequireMembershipFeature(SelvoNor.CoreLogic.WindowsMembershipFeature.SimultaneousOutputs, "pro/access_required");
            return;
        }
        if (!_vm.RequireMembershipFeature(SelvoNor.CoreLogic.WindowsMembershipFeature.StudioStreaming,
                "pro/access_required") ||
            !await EnsureAppliedOutputReadyAsync(ShowLiveFeedback) ||
            !AdmitNewOutput()) return;
        _busy = true; _start.IsEnabled = false; _reportedError = false; bool destinationValid = false;
        try
        {
            var destination = StudioDestination.Parse(_endpoint.Text, _key.Password);
            destinationValid = true;
            var session = _session;
            var admission = _vm.CaptureMembershipAdmission(SelvoNor.CoreLogic.WindowsMembershipFeature.StudioStreaming);
            var confirmedEndpoint = _endpoint.Text;
            var confirmedKey = _key.Password;
            var confirmation = new ContentDialog { XamlRoot = XamlRoot, Title = T("s_d31339e37a"),
                Content = new TextBlock { Text = T("s_4293b37a94"), TextWrapping = TextWrapping.Wrap },
                PrimaryButtonText = T("s_a21dc0e48d"), CloseButtonText = T("s_adb4916409"), DefaultButton = ContentDialogButton.Close };
            AutomationProperties.SetAutomationId(confirmation, "StudioLiveConfirmation");
            var confirmed = await SelvoNor.Helpers.DialogHelper.ShowAsync(confirmation);
            if (confirmed != ContentDialogResult.Primary) return;
            if (_closed || IsApplicationClosing) return;
            if (session != _session || !admission() || _endpoint.Text != confirmedEndpoint || _key.Password != confirmedKey)
            {
                ShowLiveFeedback(SelvoNor.Helpers.L10n.L("windows/tiers/admission_changed")); return;
            }
            if (!await EnsureAppliedOutputReadyAsync(ShowLiveFeedback) || !AdmitNewOutput()) return;
            _status.Text = T("s_475bb6173f");
            ShowLiveFeedback(_status.Text);
            _liveStartedAt = 0;
            _stop.IsEnabled = true;
            await _session.StartLiveAsync(destination);
            if (_liveStartedAt == 0) _liveStartedAt = Environment.TickCount64;
            _stop.IsEnabled = true;
            _endpoint.IsEnabled = _key.IsEnabled = false;
            Logger.Log("Studio", "Live started using hardware H.264 + AAC; destination private");
            ShowLiveFeedback(T("s_56a617f940"));
        }
        catch (System.NotSupportedException) when (destinationValid)
        {
            _status.Text = SelvoNor.Helpers.L10n.L("windows/tiers/concurrent_unavailable");
            ShowLiveFeedback(_status.Text);
        }
        catch (UnauthorizedAccessException)
        {
            _status.Text = SelvoNor.Helpers.L10n.L("windows/tiers/admission_changed");
            ShowLiveFeedback(_status.Text);
        }
        catch (OperationCanceledException) when (!_closed)
        {
            _status.Text = SelvoNor.Helpers.L10n.L("windows/tiers/admission_changed");
            ShowLiveFeedback(_status.Text);
        }
        catch (SelvoNor.Entitlement.CreationReservationException qe)
        {
            _status.Text = SelvoNor.Helpers.L10n.L(qe.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY" ? "windows/tiers/quota_busy" : "windows/tiers/quota_unavailable");
            ShowLiveFeedback(_status.Text);
        }
        catch { if (!_closed && !IsApplicationClosing) { SelectOutputSettings(false); RevealDock(); _status.Text = destinationValid ? T("s_aaeae7dcef") : T("s_10cc69214c"); ShowLiveFeedback(_status.Text); _start.IsEnabled = true; } }
        finally { _busy = false; if (!_closed && _session.LiveState == "stopped") { _start.IsEnabled = CanOfferNewOutput && _session.CanStartLive && _vm.StudioCanEnter; _stop.IsEnabled = false; } }
    }

    private async Task RecordProgramAsync()
    {
        if (_busy || _closed || !_started || IsApplicationClosing) return;
        if (_session.LiveState != "stopped" && !_vm.StudioConcurrentOutputAllowed)
        {
            _vm.RequireMembershipFeature(SelvoNor.CoreLogic.WindowsMembershipFeature.SimultaneousOutputs, "pro/access_required");
            return;
        }
        if (!_session.CanStartRecording) return;
        if (!await EnsureAppliedOutputReadyAsync() || !AdmitNewOutput()) return;
        var singleLinkRecording = _singleLinkOnlyRuntime;
        SingleLinkProgramLease? singleLinkRecordingLease = null;
        if (singleLinkRecording)
        {
            singleLinkRecordingLease = await BeginSingleLinkRecordingStartAsync();
            if (singleLinkRecordingLease == null) return;
        }
        _busy = true; _recordStart.IsEnabled = false;
        _reportedRecordError = _reportedError = false;
        try
        {
            var settings = _vm.Settings;
            var directory = MediaFolderStorage.OutputDirectory(settings.OutputDirectory, settings.OrganizeMediaByDate);
            Directory.CreateDirectory(directory);
            var path = StudioRecordingPath.Allocate(directory, DateTime.Now, Guid.NewGuid());
            if (!AdmitNewOutput()) return;
            _recordStatus.Text = T("s_adec312be7");
            _recordStartedAt = 0; _activeRecordingDirectory = directory;
            uint mask = singleLinkRecording || _separateAudioCheck.IsChecked != true ? 0u : 1u;
            if (mask != 0)
            {
                if (_microphone != null) mask |= 1u << 1;
                if (_systemSound != null) mask |= 1u << 9;
                foreach (var layer in ProgramSceneForOutput.Layers.Where(StudioSceneAudioPolicy.HasAudio))
                    if (layer.Source > 0) mask |= 1u << (layer.Source + 1);
            }
            await _session.StartRecordingAsync(path, mask, mask == 0 ? null : FreezeIndependentAudioTrackOrder(mask),
                singleLinkRecording ? SelvoNor.CoreLogic.WindowsMembershipFeature.MultistreamingCompositing :
                    SelvoNor.CoreLogic.WindowsMembershipFeature.SimultaneousOutputs);
            var savedReceipt = _session.RecordingSavedPath;
            if (savedReceipt != null) _ = NotifyRecordingSavedAsync(savedReceipt);
            if (_closed) return;
            _recordStop.IsEnabled = true;
            if (_recordStartedAt == 0) _recordStartedAt = Environment.TickCount64;
            _vm.ShowToast(T("s_ca9562c172"));
            Logger.Log("Studio", "Program recording started; shared hardware H264/AAC, independent MP4 disk owner");
        }
        catch (System.NotSupportedException) { _recordStatus.Text = SelvoNor.Helpers.L10n.L("windows/tiers/concurrent_unavailable"); }
        catch (UnauthorizedAccessException) { _recordStatus.Text = SelvoNor.Helpers.L10n.L("windows/tiers/admission_changed"); }
        catch (OperationCanceledException) { if (!_closed) _recordStatus.Text = SelvoNor.Helpers.L10n.L("windows/tiers/admission_changed"); }
        catch (SelvoNor.Entitlement.CreationReservationException qe)
        {
            _recordStatus.Text = SelvoNor.Helpers.L10n.L(qe.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY" ? "windows/tiers/quota_busy" : "windows/tiers/quota_unavailable");
        }
        catch { _recordStatus.Text = T("s_e4334b3f25"); }
        finally
        {
            var cleanupLease = singleLinkRecordingLease == null
                ? null
                : await CompleteSingleLinkRecordingStartAsync(singleLinkRecordingLease);
            _recordStopInProgress = false;
            _busy = false; _vm.StudioProgramHasRecording = _session.HasRecording; if (!_closed) _recordStart.IsEnabled = CanOfferNewOutput && _session.CanStartRecording;
            if (cleanupLease != null) QueueSingleLinkProgramLeaseReconciliation(cleanupLease);
            else if (_singleLinkRoute is { } staleRecordingLease &&
                !IsSingleLinkLeaseCurrent(staleRecordingLease, true))
                QueueSingleLinkProgramLeaseReconciliation(staleRecordingLease.Instance);
        }
    }

    private async Task StopRecordingAsync(bool failed = false)
    {
        if (_closed) return;
        if (_busy)
        {
            if (_session.HasRecording)
            {
                _recordStopPending = true;
                _session.RequestRecordStop();
            }
            return;
        }
        _recordStopPending = false;
        _recordStopInProgress = true;
        _busy = true; _recordStop.IsEnabled = false; _recordStatus.Text = T("s_7ecd42074f");
        try
        {
            await _session.StopRecordingAsync(failed);
            if (!_closed) _recordStatus.Text = _session.RecordState == "saved" ? T("s_567bfa59bf") : _session.RecordState == "finalizing" ? T("s_e8730496a7") : T("s_8389903b50");
        }
        catch (StudioEncoderRetirementException ex) { ShowEncoderRecoveryRequired(ex, "recording-stop"); }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Program recording stop did not complete cleanly");
            if (_session.EncoderRecoveryRequired) ShowEncoderRecoveryRequired(ex, "recording-finalization");
            else _recordStatus.Text = T("s_4989f5bf5e");
        }
        finally
        {
            _recordStopInProgress = false;
            _busy = false; _vm.StudioProgramHasRecording = _session.HasRecording;
            if (!_closed) _recordStart.IsEnabled = _session.CanStartRecording;
            if (_singleLinkRoute is { } stoppedLease && !IsSingleLinkLeaseCurrent(stoppedLease, true))
                QueueSingleLinkProgramLeaseReconciliation(stoppedLease.Instance);
        }
    }

    private async Task NotifyRecordingSavedAsync(Task<string?> receipt)
    {
        var dispatcher = DispatcherQueue;
        var savedPath = await receipt.ConfigureAwait(false);
        if (savedPath == null) return;
        dispatcher.TryEnqueue(() => { if (!IsApplicationClosing) _vm.ShowToast(T("s_bed83a8ba0") + savedPath, savedPath); });
    }
}
