/*
 * These handlers run three user actions in the studio window: rebuilding the Program session after
 * a failure, adding a camera as a scene layer, and going live. They share state. `_busy` blocks
 * actions from overlapping, `_started` marks a running session, and `_closed` stops work that
 * resumes after the window has gone. Each handler checks its conditions again after every await,
 * because the session, the workspace or the inputs can change while it is suspended. Epoch values
 * (the session owner epoch, per-slot epochs and a workspace epoch) tie asynchronous work to the
 * state it started under.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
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
    private async Task RetryProgramAsync()
    {
        if (!CanRetryProgram) return;
        _busy = true; _started = false; _previewFailed = true;
        UpdatePhoneControlScope();
        UpdateSourceButtons(); UpdateRetryProgramButton();
        // GetIUnknownForObject adds a COM reference. The finally block releases it on every path,
        // including the early return when the window closes mid-start.
        var panel = Marshal.GetIUnknownForObject(_panel);
        try
        {
            _status.Text = T("s_a3eaeded8f");
            // `??=` reuses a disposal that is already running, so repeated retries wait on one
            // task instead of disposing twice. If the 8-second wait times out it throws into the
            // catch, and `_retiringSession` stays set for the next retry to await.
            _retiringSession ??= _session.DisposeAsync().AsTask();
            await _retiringSession.WaitAsync(TimeSpan.FromSeconds(8));
            // A new session is created only if the window is open, entry is allowed, no output
            // owner remains and recording can start. Anything else is routed to the failure
            // branch.
            if (_closed || !_vm.StudioCanEnter || StudioSession.HasOutputOwnership || !StudioRecordingLifetime.CanStart)
                throw new InvalidOperationException("Program disposal has not admitted a new owner.");
            // `_retiringSession` is cleared only after the replacement exists, and the owner epoch
            // is bumped once per new session.
            _session = new StudioSession(_vm); Interlocked.Increment(ref _sessionOwnerEpoch); _retiringSession = null;
            await _session.StartAsync(panel, SelectedOutputSettings());
            if (_closed) return;
            _started = true;
            StudioNative.cc_studio_preview_visible(_previewPresented ? 1 : 0);
            // The first successful start builds the director scene. Later retries restore the
            // Program and refresh the Draft instead.
            if (!_directorInitialized) { InitializeDirectorScene(); _directorInitialized = true; }
            else
            {
                RestoreProgramAfterQuality();
                RefreshDraft(false);
            }
            // The failure state and the error-reported flags are cleared only after a start that
            // fully succeeded.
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

    /// <summary>
    /// Returns the lowest slot from 1 to 7 that is unoccupied and unused by Draft and Applied
    /// layers, or 0 if there is none or the quota forbids another layer. For example, with 1 and 2
    /// occupied and 3 in Draft, it returns 4.
    /// </summary>
    private int NextLayer()
    {
        if (!CanAddSceneLayer) return 0;
        return Enumerable.Range(1, 7).FirstOrDefault(i => !_occupied.Contains(i) && !_scene.Draft.Layers.Any(layer => layer.Source == i) && !_scene.Applied.Layers.Any(layer => layer.Source == i));
    }

    private async Task AddCameraAsync()
    {
        _addSourceFlyout?.Hide();
        // The workspace epoch is captured before any await. A zero value aborts, and later checks
        // compare against this value to detect a workspace change.
        long workspaceEpoch = CaptureDirectorWorkspaceEpoch();
        if (workspaceEpoch == 0 || _busy || !_started || _closed || _cameraPicker.SelectedItem is not DeviceInformation device || IsPrimaryCamera(device)) return;
        // Draft layers are matched to the device by Id, ignoring case. An existing layer is only
        // restored if unavailable, never duplicated.
        var existing = _scene.Draft.Layers.FirstOrDefault(layer =>
            layer.Kind == StudioSourceKind.Camera && string.Equals(layer.Identity, device.Id, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
            if (SourceUnavailable(existing)) await RestoreSceneSourceAsync(existing, false);
            return;
        }

        // A camera already running in a slot but absent from Draft rejoins without opening a
        // second capture.
        var owned = _cameras.FirstOrDefault(pair => string.Equals(pair.Value.DeviceId, device.Id, StringComparison.OrdinalIgnoreCase));
        if (owned.Value != null)
        {
            // The quota is explained for the count after adding. For example, 3 Draft layers
            // reports 4.
            if (!CanAddSceneLayer) { ExplainQuota(_scene.Draft.Layers.Length + 1); return; }
            // Rejoining requires that the slot is not in Draft and that its runtime is a camera
            // with a nonzero epoch equal to the slot's current epoch.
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
        // `source` and `camera` are declared outside the try so the catch can release whatever was
        // acquired.
        _busy = true; int source = 0; StudioCameraSource? camera = null;
        try
        {
            source = await FreeLayerAsync();
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch)) return;
            if (source == 0) { ExplainOccupiedSlots(); return; }
            // The predicate handed to the camera holds only while this workspace and this slot
            // epoch remain current.
            var epoch = NewEpoch(source);
            camera = new StudioCameraSource(source, device, _session.Fps, epoch,
                () => IsDirectorWorkspaceCurrent(workspaceEpoch) && _epochs.TryGetValue(source, out var current) && current == epoch);
            await camera.StartAsync();
            // The camera starts asynchronously, so the workspace and quota are checked again. On
            // failure the capture is disposed and the slot invalidated.
            if (!IsDirectorWorkspaceCurrent(workspaceEpoch) || !CanAddSceneLayer)
            {
                await camera.DisposeAsync(); camera = null; InvalidateSource(source);
                if (IsDirectorWorkspaceCurrent(workspaceEpoch)) ExplainQuota(_scene.Draft.Layers.Length + 1);
                return;
            }
            // Ownership moves to `_cameras`, and nulling `camera` stops the catch from disposing a
            // camera that is now registered.
            _cameras[source] = camera; camera = null;
            _occupied.Add(source);
            AddSceneLayer(source, StudioSourceKind.Camera, device.Id, device.Name, CameraMirrorsByDefault(device));
        }
        catch { if (camera != null) await camera.DisposeAsync(); if (source != 0) { await DisposeSourceAsync(source, false); _occupied.Remove(source); } if (IsDirectorWorkspaceCurrent(workspaceEpoch)) _status.Text = StudioText.Failed; }
        finally { _busy = false; if (IsDirectorWorkspaceCurrent(workspaceEpoch)) UpdateSourceButtons(); }
    }

    private async Task GoLiveAsync()
    {
        if (_closed || IsApplicationClosing) return;
        if (_busy || !_started) { ShowLiveFeedback(T("s_ebfd743df3")); return; }
        // While recording without concurrent-output rights, the feature prompt is shown and the
        // action ends whatever it returns.
        if (_session.HasRecording && !_vm.StudioConcurrentOutputAllowed)
        {
            _vm.RequireMembershipFeature(SelvoNor.CoreLogic.WindowsMembershipFeature.SimultaneousOutputs, "pro/access_required");
            return;
        }
        // Short-circuit order: membership, then applied output readiness, then output admission. A
        // failure in any one stops the action.
        if (!_vm.RequireMembershipFeature(SelvoNor.CoreLogic.WindowsMembershipFeature.StudioStreaming,
                "pro/access_required") ||
            !await EnsureAppliedOutputReadyAsync(ShowLiveFeedback) ||
            !AdmitNewOutput()) return;
        // `destinationValid` turns true only after parsing succeeds. The catch filters and
        // messages use it to tell bad input from failed output.
        _busy = true; _start.IsEnabled = false; _reportedError = false; bool destinationValid = false;
        try
        {
            var destination = StudioDestination.Parse(_endpoint.Text, _key.Password);
            destinationValid = true;
            // The session, admission, endpoint and key are captured before the dialog so that
            // changes made while it is open are detected afterwards.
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
            // Readiness and admission are checked again because the dialog wait can outlast them.
            if (!await EnsureAppliedOutputReadyAsync(ShowLiveFeedback) || !AdmitNewOutput()) return;
            _status.Text = T("s_475bb6173f");
            ShowLiveFeedback(_status.Text);
            // Zeroing first means the tick count is written only if nothing set a start time
            // during StartLiveAsync.
            _liveStartedAt = 0;
            // Stop is enabled before the start completes, so it is available while StartLiveAsync
            // is pending.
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
            // NotSupportedException maps to concurrency-unavailable only after a valid parse.
            // Otherwise it falls through to the general handler.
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
            // Limit-reached and busy codes show the busy message. Every other reservation code
            // shows the unavailable message.
            _status.Text = SelvoNor.Helpers.L10n.L(qe.Code is "CREATION_LIMIT_REACHED" or "QUOTA_BUSY" ? "windows/tiers/quota_busy" : "windows/tiers/quota_unavailable");
            ShowLiveFeedback(_status.Text);
        }
        catch { if (!_closed && !IsApplicationClosing) { SelectOutputSettings(false); RevealDock(); _status.Text = destinationValid ? T("s_aaeae7dcef") : T("s_10cc69214c"); ShowLiveFeedback(_status.Text); _start.IsEnabled = true; } }
        finally { _busy = false; if (!_closed && _session.LiveState == "stopped") { _start.IsEnabled = CanOfferNewOutput && _session.CanStartLive && _vm.StudioCanEnter; _stop.IsEnabled = false; } }
    }
}
