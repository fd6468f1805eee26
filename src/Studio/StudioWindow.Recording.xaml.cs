/*
 * Starts the Studio program preview, records the program to disk and stops that recording, with
 * the shared flags _busy, _started and _closed deciding which of these may run. PrepareAsync must
 * publish _started before RecordProgramAsync does anything; each operation holds _busy while it
 * awaits the session and clears it in finally. A stop requested while _busy is set is latched
 * through _recordStopPending and the session rather than run at once. Recording start and stop
 * both end by reconciling the single-link lease when it is no longer current, and encoder failures
 * lead to ShowEncoderRecoveryRequired, which disables the start buttons and toasts once.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Dispatching;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using System.IO;
using System.Runtime.InteropServices;
using SWin = Microsoft.UI.Xaml.Window;
using CoreSize = Windows.Foundation.Size;
using WithD = Windows.Devices.Enumeration;
using WithM = Windows.Media.Capture;
using WithV = Windows.Media.MediaProperties.VideoEncodingProperties;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    private async Task PrepareAsync()
    {
        // _previewFailed is set only by a failed start and never cleared here, so after one
        // failure this method refuses every later call.
        if (_busy || _started || _closed || _previewFailed
            || IsApplicationClosing) return;
        if (!_vm.StudioCanPreview) { _status.Text = StudioText.Busy; return; }
        _busy = true;
        // The IUnknown reference taken here is released in finally, which also covers the early
        // return when the window closes during the start.
        nint panel = System.Runtime.InteropServices.Marshal
            .GetIUnknownForObject(_panel);
        try
        {
            _status.Text = L10n.L("studio/status_starting");
            await _session.StartAsync(panel, SelectedOutputSettings());
            // If the window closed while the session started, _started stays false; finally still
            // releases the panel and clears _busy.
            if (_closed) return;
            // Publication is the handoff from lazy entry to the preview
            // owner. A failed/interrupted start leaves no Studio device.
            _started = true;
            InitializeDirectorScene();
            _directorInitialized = true;
            // The native preview flag is passed as 1 or 0.
            StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
            _start.IsEnabled = _recordStart.IsEnabled = true;
            _addImage.IsEnabled = _addCamera.IsEnabled = true;
            UpdateQualityControls(); UpdateSourceButtons();
            // An epoch of 0 means no director restore is pending.
            long restoreEpoch = _pendingDirectorRestoreEpoch;
            if (restoreEpoch != 0)
                QueueDirectorRuntimeRestore(restoreEpoch);
            var settings = _session.OutputSettings;
            Logger.Log("Studio", $"Program preview started {settings.Width}x{settings.Height}@{settings.Fps}; independent GPU device");
        }
        catch
        {
            // Any start failure leaves _started false and marks the preview failed, so the source
            // buttons refreshed in finally see no running preview.
            _started = false;
            _previewFailed = true;
            _status.Text = L10n.L("studio/status_start_fail");
        }
        finally
        {
            Marshal.Release(panel);
            _busy = false;
            UpdateSourceButtons();
        }
    }

    /// <summary>
    /// Retry is offered only while nothing is busy, no encoded output or native output ownership
    /// exists, recording can start, and any retiring session has completed successfully; a
    /// retirement still pending or faulted blocks it.
    /// </summary>
    private bool CanRetryProgram => !_closed && !IsApplicationClosing
        && !_busy && !_replayBusy && !_audioBusy && !_dragging
        && _vm.StudioCanEnter && !_session.HasEncodedOutputs
        && _session.CanStartRecording
        && !_session.HasNativeOutputOwnership
        && (_retiringSession is null || _retiringSession.IsCompletedSuccessfully);

    private void UpdateRetryProgramButton()
    {
        if (_retryPreview is not null) _retryPreview.IsEnabled = CanRetryProgram;
    }

    /// <summary>
    /// The counter is incremented before use, so the first epoch is 1; values rise across all
    /// sources and each source's slot keeps only its newest one.
    /// </summary>
    private ulong NewEpoch(int source)
    {
        var value = ++_epochCounter;
        _epochs[source] = value;
        return value;
    }

    /// <summary>
    /// True for the app's own virtual camera, or when the device id matches, ignoring case, the
    /// WinRT id, id or device path of the primary or selected video device; null entries are
    /// skipped.
    /// </summary>
    private bool IsPrimaryCamera(WithD.DeviceInformation device)
        => StudioVirtualCamera.IsOwnDevice(device.Name)
            || (new[] { _vm.StudioPrimaryVideoDevice, _vm.SelectedVideoDevice }
                    .Where(static primary => primary is not null).Any(primary =>
                    string.Equals(device.Id, primary!.WinRTDeviceId,
                        StringComparison.OrdinalIgnoreCase)
                        || string.Equals(device.Id, primary.Id,
                            StringComparison.OrdinalIgnoreCase)
                        || string.Equals(device.Id, primary.DevicePath,
                            StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// A known device decides by its built-in flag; for an unknown device a front panel gives true,
    /// and a null enclosure location compares null to Front and gives false.
    /// </summary>
    private bool CameraMirrorsByDefault(WithD.DeviceInformation device)
    {
        var matching = _vm.VideoDevices.FirstOrDefault(candidate =>
            string.Equals(device.Id, candidate.WinRTDeviceId,
                StringComparison.OrdinalIgnoreCase)
            || string.Equals(device.Id, candidate.Id,
                StringComparison.OrdinalIgnoreCase)
            || string.Equals(device.Id, candidate.DevicePath,
                StringComparison.OrdinalIgnoreCase));
        // Without a known device, the enclosure panel decides; devices with
        // no known panel do not mirror.
        return matching?.IsBuiltInCamera
            ?? device.EnclosureLocation?.Panel
                == WithD.Panel.Front;
    }

    private async Task RecordProgramAsync()
    {
        if (_busy || _closed || !_started || IsApplicationClosing) return;
        // A second output while the program is live needs the concurrent-output entitlement;
        // without it the membership prompt is shown and nothing starts.
        if (_session.LiveState != "stopped"
            && !_vm.StudioConcurrentOutputAllowed)
        {
            _vm.RequireMembershipFeature(
                WindowsMembershipFeature.SimultaneousOutputs,
                "pro/access_required");
            return;
        }
        if (!_session.CanStartRecording) return;
        if (!await EnsureAppliedOutputReadyAsync()) return;
        if (!AdmitNewOutput()) return;
        SingleLinkProgramLease? singleLinkRecordingLease = null;
        bool singleLinkRecording = _singleLinkOnlyRuntime;
        if (singleLinkRecording)
        {
            // A null lease means the single-link start was refused; _busy is not yet set, so
            // returning needs no cleanup.
            singleLinkRecordingLease = await BeginSingleLinkRecordingStartAsync();
            if (singleLinkRecordingLease is null) return;
        }
        // _busy is set only after every early return above, so those exits leave no flag to undo.
        _busy = true; _recordStart.IsEnabled = false;
        _reportedRecordError = false; _reportedError = false;
        try
        {
            var recordingSettings = _vm.Settings;
            string directory = MediaFolderStorage.OutputDirectory(
                recordingSettings.OutputDirectory,
                recordingSettings.OrganizeMediaByDate);
            Directory.CreateDirectory(directory);
            // The file name comes from the current time and a fresh Guid.
            string path = StudioRecordingPath.Allocate(
                directory, DateTime.Now, Guid.NewGuid());
            // Admission is checked again after the folder and path are prepared; a refusal returns
            // through finally, which clears _busy.
            if (!AdmitNewOutput()) return;
            _recordStatus.Text = L10n.L("studio/status_record_starting");
            // Zero marks the start time as unset, so it is recorded after the start only if
            // nothing set it meanwhile.
            _recordStartedAt = 0;
            _activeRecordingDirectory = directory;
            // Separate audio tracks: microphone, system sound and each
            // audible scene layer get their own bit.
            uint separateAudio = _singleLinkOnlyRuntime
                ? 0u : _separateAudioCheck.IsChecked == true ? 1u : 0u;
            // Bit 1 turns separation on, 2 adds the microphone, 512 adds system sound, and a scene
            // layer with source n sets bit n+1; for example, source 3 sets 1 << 4 = 16.
            if (separateAudio != 0)
            {
                if (_microphone is not null) separateAudio |= 2;
                if (_systemSound is not null) separateAudio |= 512;
                foreach (var layer in
                    ProgramSceneForOutput.Layers
                        .Where(StudioSceneAudioPolicy.HasAudio))
                    if (layer.Source > 0)
                        separateAudio |= 1u << (layer.Source + 1);
            }
            // The track order is frozen only when separation is on, and the membership feature
            // charged depends on the single-link runtime.
            await _session.StartRecordingAsync(path, separateAudio,
                separateAudio == 0 ? null
                    : FreezeIndependentAudioTrackOrder(separateAudio),
                singleLinkRecording
                    ? WindowsMembershipFeature.RecordingSingle
                    : WindowsMembershipFeature.StudioRecording);
            var receipt = _session.RecordingSavedPath;
            // The save notification is started without awaiting it, so it runs on its own after
            // this method returns.
            if (receipt is not null) _ = NotifyRecordingSavedAsync(receipt);
            if (_closed) return;
            _recordStop.IsEnabled = true;
            if (_recordStartedAt == 0) _recordStartedAt = Environment.TickCount64;
            _vm.ShowToast(L10n.L("studio/toast_record_started"));
            Logger.Log("Studio", "Program recording started; shared hardware H264/AAC, independent MP4 disk owner");
        }
        catch (NotSupportedException)
        {
            _recordStatus.Text = L10n.L("windows/tiers/concurrent_unavailable");
        }
        catch (UnauthorizedAccessException)
        {
            _recordStatus.Text = L10n.L("windows/tiers/admission_changed");
        }
        catch (OperationCanceledException)
        {
            if (!_closed)
                _recordStatus.Text = L10n.L("windows/tiers/admission_changed");
        }
        catch (CreationReservationException ex)
        {
            // A reached limit or busy quota gets the quota-busy text; any other reservation code
            // gets quota-unavailable.
            _recordStatus.Text = ex.Code == "CREATION_LIMIT_REACHED"
                || ex.Code == "QUOTA_BUSY"
                ? L10n.L("windows/tiers/quota_busy")
                : L10n.L("windows/tiers/quota_unavailable");
        }
        catch { _recordStatus.Text = L10n.L("studio/error_record"); }
        finally
        {
            // The lease start is completed in finally even when recording failed, so it is
            // released however the start ends.
            var releasedSingleLink = singleLinkRecordingLease is null
                ? null : await CompleteSingleLinkRecordingStartAsync(
                    singleLinkRecordingLease);
            _recordStopInProgress = false;
            _busy = false;
            _vm.StudioProgramHasRecording = _session.HasRecording;
            if (!_closed)
                _recordStart.IsEnabled = CanOfferNewOutput && _session.CanStartRecording;
            // A released lease is reconciled; otherwise the current route is reconciled only if it
            // is no longer current.
            if (releasedSingleLink is not null)
                QueueSingleLinkProgramLeaseReconciliation(releasedSingleLink);
            else if (_singleLinkRoute is { } reconcileLease
                     && !IsSingleLinkLeaseCurrent(reconcileLease, true))
                QueueSingleLinkProgramLeaseReconciliation(reconcileLease.Instance);
        }
    }

    private async Task StopRecordingAsync(bool failed = false)
    {
        if (_closed) return;
        // A stop requested while another operation is running is latched
        // and left to that operation's owner.
        if (_busy)
        {
            // Only an existing recording is latched for stopping; with none, the request is
            // dropped.
            if (_session.HasRecording)
            {
                _recordStopPending = true;
                _session.RequestRecordStop();
            }
            return;
        }
        // This call performs the stop itself, so any latched request is cleared first.
        _recordStopPending = false;
        _recordStopInProgress = true;
        _busy = true; _recordStop.IsEnabled = false;
        _recordStatus.Text = L10n.L("studio/status_record_stopping");
        try
        {
            await _session.StopRecordingAsync(failed);
            // The status reflects the record state after the stop: saved, finalizing, or still
            // stopping for any other state.
            if (!_closed) _recordStatus.Text = _session.RecordState == "saved" ? L10n.L("studio/toast_recording_saved")
                : _session.RecordState == "finalizing" ? L10n.L("studio/recording_finalizing")
                : L10n.L("studio/status_record_stopping");
        }
        catch (StudioEncoderRetirementException ex)
        {
            ShowEncoderRecoveryRequired(ex, "recording-stop");
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Program recording stop did not complete cleanly");
            // A general failure still shows encoder recovery when the session reports that
            // recovery is required.
            if (_session.EncoderRecoveryRequired)
                ShowEncoderRecoveryRequired(ex, "recording-finalization");
            else
                _recordStatus.Text = L10n.L("studio/error_record");
        }
        finally
        {
            _recordStopInProgress = false;
            _busy = false; _vm.StudioProgramHasRecording = _session.HasRecording;
            // Unlike the start path, re-enabling here checks only whether the session can start
            // recording.
            if (!_closed) _recordStart.IsEnabled = _session.CanStartRecording;
            if (_singleLinkRoute is { } reconcileLease
                && !IsSingleLinkLeaseCurrent(reconcileLease, true))
                QueueSingleLinkProgramLeaseReconciliation(
                    reconcileLease.Instance);
        }
    }

    /// <summary>
    /// Waits for the saved recording path and shows it on the UI thread,
    /// unless the application is closing.
    /// </summary>
    private async Task NotifyRecordingSavedAsync(Task<string?> receipt)
    {
        // The dispatcher is read before the await because ConfigureAwait(false) may resume off the
        // UI thread, and the toast is posted back through it.
        var dispatcher = DispatcherQueue;
        string? savedPath = await receipt.ConfigureAwait(false);
        // A null path means nothing was saved, so no toast is shown.
        if (savedPath is null) return;
        dispatcher.TryEnqueue(() =>
        {
            if (!IsApplicationClosing)
                _vm.ShowToast(L10n.L("studio/toast_recording_saved") + savedPath,
                    savedPath);
        });
    }

    private void ShowEncoderRecoveryRequired(Exception? error, string operation)
    {
        if (error is not null)
            Logger.Error("Studio", error,
                "Program encoder recovery required after " + operation);
        // The error is logged even after closing; only the UI updates are skipped.
        if (_closed) return;
        string message = L10n.L("toast/studio_encoder_recovery_required");
        _status.Text = message;
        _recordStatus.Text = message;
        _start.IsEnabled = false;
        _recordStart.IsEnabled = false;
        _stop.IsEnabled = false;
        // Stop recording stays enabled while a recording exists so it can still be ended, and the
        // endpoint and key stay editable.
        _recordStop.IsEnabled = _session.HasRecording;
        _endpoint.IsEnabled = _key.IsEnabled = true;
        ShowLiveFeedback(message);
        // The toast is shown only once, since the flag is not cleared here.
        if (!_encoderRecoveryReported)
        {
            _encoderRecoveryReported = true;
            _vm.ShowToast(message);
        }
    }
}
