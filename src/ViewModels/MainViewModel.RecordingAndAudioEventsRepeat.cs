/*
 * Turns events from the recording, replay, capture and audio services into view-model state,
 * toasts, overlay publication and audio recovery. Handlers raised off the UI thread first snapshot
 * generation counters and the device identity, then enqueue work on the dispatcher queue. The
 * queued work compares the snapshot with live values and drops anything left over from an older
 * capture or audio session. Recovery that changes capture runs under _captureTransitionGate. The
 * managed audio recovery generation, its gates and the device identity are advanced or reset
 * together, so callbacks queued under an older generation are ignored.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Sentry;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.Rendering;
using SelvoNor.Services;
using SelvoNor.CoreLogic;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Windows.Graphics;
using WinRT.Interop;
using static SelvoNor.Helpers.L10n;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    // ─── Event Handlers ─────────────────────────────────────────────────
    private void OnRecordingStateChanged(object? s, RecordingStateChangedEventArgs e)
    {
        // Paused still counts as recording, so IsRecording stays true across a pause and only a
        // state other than Recording or Paused clears it.
        IsRecording = e.State == RecordingState.Recording || e.State == RecordingState.Paused;
        IsRecordingPaused = e.State == RecordingState.Paused;
        // LUT state is notified here, right after the flags change, and again at the end, after
        // highlight detection has been reconciled.
        NotifyLutStateChanged();

        // Pause replay while recording for smooth performance
        if (e.State == RecordingState.Recording)
        {
            // This also runs when resuming from Paused, because that transition reports Recording
            // again.
            _instantReplay.PauseForRecording();
        }
        else if (e.State == RecordingState.Stopped && !_recordingService.HasPendingMediaFinalization)
        {
            // Resume replay when not recording and replay is enabled
            _instantReplay.ResumeAfterRecording();
        }

        // When Stopped arrives while media finalization is still pending, replay is not resumed
        // above. The finalization completion is read once here and handed to both follow-up calls.
        if (e.State == RecordingState.Stopped)
        {
            var completion = _recordingService.MediaFinalizationCompletion;
            // Volatile.Read returns the latest reservation reference, which another thread may
            // have published; with no reservation there is nothing to release.
            var reservation = Volatile.Read(ref _singleRecordingReservation);
            if (reservation is not null)
            {
                // The same completion object is passed here and to the entitlement reconciliation
                // below, so both see the same finalization.
                ReleaseSingleRecordingReservationAsync(reservation, completion);
            }
            ReconcileLutEntitlementAtBoundaryAsync(completion);
        }

        ReconcileHighlightDetectionState();
        NotifyLutStateChanged();
    }

    private void OnReplayStateChanged(object? s, ReplayStateChangedEventArgs e)
    {
        // The event may arrive on any thread, so bound properties are only changed inside the
        // enqueued delegate; with a null queue the update is dropped.
        _dispatcherQueue?.TryEnqueue(() =>
        {
            IsInstantReplayRunning = e.IsRunning;
            ReconcileHighlightDetectionState();
            NotifyLutStateChanged();
            ReconcileLutPreviewAfterOutputAsync();
        });
    }

    /// <summary>
    /// With no dispatcher queue at all, neither branch updates AudioLevel.
    /// </summary>
    private void OnAudioLevelChanged(object? s, AudioLevelChangedEventArgs e)
    {
        // Set directly when already on the dispatcher thread; otherwise enqueue.
        if (_dispatcherQueue?.HasThreadAccess == true)
            AudioLevel = e.Level;
        else
            _dispatcherQueue?.TryEnqueue(() => AudioLevel = e.Level);
    }

    private void OnAudioRebootRequiredDetected(object? s, EventArgs e)
    {
        // The generation is read when the event fires, so the queued handler can tell whether a
        // newer notification or audio session replaced this one before it tears anything down.
        long notificationGeneration = _captureService.AudioRebootRequiredGeneration;
        Logger.Log("VM", "Windows audio recovery requires a system restart; " +
            $"stopping managed audio and suppressing automatic reconnects generation={notificationGeneration}");
        // Wrapping the task in ObserveManagedAudioTask makes sure a failure of this
        // fire-and-forget work is logged rather than left unobserved.
        _dispatcherQueue?.TryEnqueue(() =>
            ObserveManagedAudioTask(
                HandleAudioRebootRequiredAsync(notificationGeneration), "audio-reboot-required"));
    }

    private async Task HandleAudioRebootRequiredAsync(long notificationGeneration)
    {
        // Teardown goes ahead only if the reboot flag is still set and both the reboot generation
        // and the active audio session generation still equal the captured value. For example,
        // captured 7 with the session now at 8 is treated as stale and skipped.
        if (!_captureService.AudioRebootRequired ||
            _captureService.AudioRebootRequiredGeneration != notificationGeneration ||
            _captureService.AudioSessionGeneration != notificationGeneration)
        {
            Logger.Log("VM", "Windows audio reboot notification became stale; teardown skipped " +
                $"generation={notificationGeneration} active={_captureService.AudioSessionGeneration}");
            return;
        }

        // The toast is shown only after the pipeline teardown has finished.
        await TeardownAudioPipelineAsync();
        ShowToast("Windows audio requires a system restart before capture audio can recover.");
    }

    private static void ObserveManagedAudioTask(Task task, string operation)
    {
        // A task that already succeeded needs no observer; pending, faulted and canceled tasks go
        // to the core method, which awaits them.
        if (task.IsCompletedSuccessfully) return;
        _ = ObserveManagedAudioTaskCoreAsync(task, operation);
    }

    private static async Task ObserveManagedAudioTaskCoreAsync(Task task, string operation)
    {
        // ConfigureAwait(false) is used because logging needs no UI context. Cancellation is
        // swallowed silently, and any other exception is logged with the operation label.
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, $"Managed audio operation failed: {operation}");
        }
    }

    /// <summary>
    /// Picks the first non-null of DevicePath, WinRTDeviceId, Id and Name. Callers compare this
    /// value with CurrentDeviceIdentity ignoring case.
    /// </summary>
    private static string GetManagedAudioRecoveryDeviceIdentity(CaptureDevice device)
        => device.DevicePath ?? device.WinRTDeviceId ?? device.Id ?? device.Name;

    /// <summary>
    /// Pairs the capture session generation with the current device identity; a null identity is
    /// stored as an empty string.
    /// </summary>
    private CaptureSessionSnapshot CaptureActiveSessionSnapshot()
        => new(_captureService.CaptureSessionGeneration,
            _captureService.CurrentDeviceIdentity ?? string.Empty);

    private bool IsCurrentCaptureSession(CaptureSessionSnapshot snapshot, string context)
    {
        // When the fence reports the snapshot as stale, a "<context>.stale" trace records the
        // observed and current generation and identity for diagnosis.
        bool current = CaptureSessionFence.IsCurrent(
            snapshot, _captureService.CaptureSessionGeneration, _captureService.CurrentDeviceIdentity);
        if (!current)
        {
            PnpTrace.Event("VM", context + ".stale",
                $"observed={snapshot.Generation}/'{snapshot.DeviceIdentity}' " +
                $"current={_captureService.CaptureSessionGeneration}/" +
                $"'{_captureService.CurrentDeviceIdentity ?? "(none)"}'");
        }
        return current;
    }

    /// <summary>
    /// True only when the session is still current and the snapshot's identity matches the device's
    /// identity, ignoring case.
    /// </summary>
    private bool SessionTargetsDevice(CaptureSessionSnapshot snapshot, CaptureDevice device)
        => IsCurrentCaptureSession(snapshot, "capture-session") &&
           string.Equals(snapshot.DeviceIdentity, GetManagedAudioRecoveryDeviceIdentity(device),
               StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns whether the overlay was published. On the UI thread it runs synchronously. With no
    /// queue, or when enqueueing fails, it returns false. Otherwise it waits up to two seconds; a
    /// timeout returns false, but that only stops the wait and does not withdraw the queued
    /// delegate.
    /// </summary>
    private async Task<bool> PublishValidatedCaptureSessionAsync(
        CaptureSessionSnapshot snapshot, string context,
        CaptureSelectionPublicationIntent publicationIntent)
    {
        TaskCompletionSource<bool>? completion = null;
        if (_dispatcherQueue?.HasThreadAccess == true)
            return PublishValidated();

        if (_dispatcherQueue == null)
            return false;

        // RunContinuationsAsynchronously keeps the awaiting caller from resuming inline on the UI
        // thread inside TrySetResult.
        completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_dispatcherQueue.TryEnqueue(() => completion.TrySetResult(PublishValidated())))
            return false;
        try
        {
            return await completion.Task.WaitAsync(TimeSpan.FromSeconds(2));
        }
        catch (TimeoutException)
        {
            Logger.Log("VM", $"Validated overlay publication timed out context='{context}'");
            return false;
        }

        // Runs on the UI thread. For selection-publisher and camera-status sources, a lease is
        // claimed first. Every failure after that claim retires the lease, and only a successful
        // publication commits it.
        bool PublishValidated()
        {
            CaptureService capture = _captureService;
            DeviceDisplayProfileService display = DeviceDisplayProfileService.Instance;
            DeviceDisplayProfileService.DisplayApplyResult displayResult = DeviceDisplayProfileService.DisplayApplyResult.NotApplicable;
            CaptureSelectionPublicationIntent intent = publicationIntent;
            CaptureSelectionPublicationLease? claimedLease = null;
            if (intent.Source is CaptureSelectionPublicationSource.SelectionPublisher
                or CaptureSelectionPublicationSource.WindowsCameraStatus)
            {
                // An expected lease passed in by the caller takes priority; otherwise a new lease
                // is started only if the selection generation is still fresh. A null result means
                // the selection drifted, so nothing needs retiring.
                claimedLease = intent.ExpectedLease
                    ?? capture.BeginCaptureSelectionPublicationIfFresh(intent.SelectionGeneration);
                if (claimedLease is not { } selectionLease)
                {
                    Logger.Log("VM", $"Bounded overlay publication ignored; selection/session drifted context='{context}'");
                    return false;
                }
                if (!IsCurrentCaptureSession(snapshot, context))
                {
                    capture.RetireCaptureSelectionPublication(selectionLease);
                    return false;
                }
                // The revalidation callback lets the display service check ownership evidence
                // against the claimed lease while it applies the pending profile.
                if (intent.RequiresQualifiedDisplayRetarget)
                {
                    // When the selection does not target the distinct owner, its pending
                    // external-display notification is retired before the profile attempt.
                    if (!intent.SelectionTargetsDistinctMarkVideoOwner)
                        RetireDistinctMarkVideoExternalDisplayNotification();
                    displayResult = display.AttemptApplyPendingDistinctMarkVideoProfile(
                        snapshot, revalidatedIden: captureIden => DistinctMarkVideoOwnershipEvidence(
                            capture, intent, claimedLease, captureIden));
                    // Only StaleSession aborts; any other result lets publication continue.
                    if (displayResult == DeviceDisplayProfileService.DisplayApplyResult.StaleSession)
                    {
                        capture.RetireCaptureSelectionPublication(selectionLease);
                        return false;
                    }
                }
            }
            // The brightness step runs only when no profile result was set above, the display kind
            // is DistinctMark, output is HDR10, nothing is recording and the session is still
            // current. It can run for any intent source, which is why the lease is retired only if
            // one was claimed.
            if (displayResult == DeviceDisplayProfileService.DisplayApplyResult.NotApplicable
                && snapshot.DisplayDeviceKind is DisplayDeviceKind.DistinctMark
                && _recordingService.CurrentOutputColorSpace is OutputColorSpace.Hdr10
                && !IsRecording && IsCurrentCaptureSession(snapshot, context))
            {
                displayResult = display.AttemptApplyPendingDistinctMarkBrightness(snapshot);
                if (displayResult == DeviceDisplayProfileService.DisplayApplyResult.StaleSession)
                {
                    if (claimedLease is { } retiredLease)
                        capture.RetireCaptureSelectionPublication(retiredLease);
                    return false;
                }
            }
            // The session is checked once more after the display steps, so nothing is bound for a
            // session that changed in the meantime.
            if (!IsCurrentCaptureSession(snapshot, context))
            {
                if (claimedLease is { } revokedLease)
                    capture.RetireCaptureSelectionPublication(revokedLease);
                return false;
            }

            // Order: bind the shader context, set the overlay host store, publish the session, and
            // commit the lease last, only after publication has succeeded.
            SharedOverlayPresenter.Instance.BindCameraNativeBooleanShaderContext(snapshot,
                intent.ExpectedLease);
            _captureService.SetOverlayHost(SharedOverlayPresenter.Instance.Store);
            SharedOverlayPresenter.Instance.PublishValidatedCaptureSession(snapshot);
            if (claimedLease is { } publishedLease)
                capture.CommitCaptureSelectionPublication(publishedLease);
            return true;
        }
    }

    // Runs the publication on the UI context. The current session and selected device
    // are checked again inside the dispatch; stale disconnect completions must
    // neither hide a newer successful preview nor publish an old device name.
    private async Task PublishDisconnectSurfaceAsync(string? deviceName, string context)
    {
        // Follows the same dispatch pattern as validated publication, but returns no result; a
        // timeout is only logged.
        TaskCompletionSource<bool>? completion = null;
        if (_dispatcherQueue?.HasThreadAccess == true)
        {
            Publish();
            return;
        }

        if (_dispatcherQueue == null)
            return;

        completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_dispatcherQueue.TryEnqueue(() =>
        {
            Publish();
            // The result is set after Publish returns, so the awaiting caller resumes only once
            // the surface has been shown or skipped.
            completion.TrySetResult(true);
        }))
        {
            return;
        }

        try
        {
            await completion.Task.WaitAsync(TimeSpan.FromSeconds(2));
        }
        catch (TimeoutException)
        {
            Logger.Log("VM", $"Disconnect overlay publication timed out context='{context}'");
        }

        void Publish()
        {
            CaptureDevice? selected = SelectedVideoDevice;
            // Skipped if the session is stale, the selected device is a phone source or desktop
            // capture, or capture is running or has a source. In those cases the disconnect text
            // must not cover a live preview.
            if (!IsCurrentCaptureSession(CaptureActiveSessionSnapshot(), context) ||
                (selected != null && (selected.IsPhoneSource || selected.IsDesktopCapture)) ||
                _captureService.IsCapturing || _captureService.CurrentSource is not null)
            {
                return;
            }
            // A null name falls back to the localized "disconnected" text, with the subtitle on a
            // second line.
            SharedOverlayPresenter.Instance.ShowDeviceStatus(
                (deviceName ?? L("overlay/disconnected")) + "\n" + L("overlay/disconnected_subtitle"));
        }
    }

    // A fresh capture-session token invalidates managed callbacks already
    // queued behind the old audio pipeline and resets the recovery gates.
    private long BeginManagedAudioSessionInvalidation(CaptureDevice? device, string reason)
    {
        // Recovery is invalidated and the epoch claimed before the gates are reset and the
        // generation advanced. Both paths return the same epoch.
        _captureService.InvalidateAudioRecovery($"session-invalidation:{reason}");
        long invalidationEpoch = _captureSessionRecoveryEpochGate.BeginAndClaimInvalidation();
        _nativeAudioReconnectGate.Reset();
        if (device != null)
        {
            // Force a new generation even when the device identity is unchanged.
            AdvanceManagedAudioRecoveryGeneration(device, $"session-invalidation:{reason}", force: true);
            return invalidationEpoch;
        }

        // With no device, the stored recovery identity is left unchanged; only the gate is reset
        // and the generation incremented.
        _managedAudioRecoveryGate.Reset();
        // Interlocked.Increment pairs with the Volatile.Read calls elsewhere, so readers on other
        // threads see each increment whole.
        long generation = Interlocked.Increment(ref _managedAudioRecoveryGeneration);
        Logger.Log("VM", $"managed audio recovery generation={generation} " +
            $"reason='session-invalidation:{reason}' device='(unbound)'");
        return invalidationEpoch;
    }

    private void AdvanceManagedAudioRecoveryForPhysicalReattach(
        CaptureDevice device, string path, long observedEpoch)
    {
        // Zero or a negative value is treated as "no epoch".
        if (observedEpoch <= 0)
        {
            // Without an epoch, advance only when the device identity changed.
            AdvanceManagedAudioRecoveryGeneration(device, $"physical-reattach:{path}");
            return;
        }

        // The epoch gate accepts each epoch once; a repeated or older epoch leaves the generation
        // unchanged.
        if (!_captureSessionRecoveryEpochGate.TryClaim(observedEpoch))
        {
            Logger.Log("VM",
                "managed audio physical reattach duplicate/stale ignored: " +
                $"epoch={observedEpoch} path='{path}' device='{device.Name}'");
            return;
        }
        AdvanceManagedAudioRecoveryGeneration(device, $"physical-reattach:{path}", force: true);
    }

    private void AdvanceManagedAudioRecoveryGeneration(
        CaptureDevice device, string reason, bool force = false)
    {
        string identity = GetManagedAudioRecoveryDeviceIdentity(device);
        // Without force, the same identity (case-insensitive) is a no-op: for example, the same
        // DevicePath in different letter case does not start a new generation.
        if (!force &&
            string.Equals(identity, _managedAudioRecoveryDeviceIdentity, StringComparison.OrdinalIgnoreCase))
            return;
        // The new identity is stored, and both gates are reset so the new generation starts with a
        // fresh recovery budget before the counter moves.
        _managedAudioRecoveryDeviceIdentity = identity;
        _managedAudioRecoveryGate.Reset();
        _nativeAudioReconnectGate.Reset();
        long generation = Interlocked.Increment(ref _managedAudioRecoveryGeneration);
        Logger.Log("VM", $"managed audio recovery generation={generation} reason='{reason}' " +
            $"device='{device.Name}' identity='{identity}'");
    }

    private void RearmManagedAudioFallback(bool isCaptureCard)
    {
        // Removing the handler first means repeated calls never stack subscriptions; it is added
        // back only for a capture card with managed audio enabled.
        _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected;
        if (isCaptureCard && _audioService.IsEnabled)
            _audioService.AudioAllZeroDetected += OnAudioAllZeroDetected;
    }

    // Reactive WASAPI diagnosis: ephemeral toast naming the silent endpoint.
    private void OnRenderWarningDetected(object? s, RenderWarning warning)
    {
        // Only these four warnings produce a toast; any other value returns without logging.
        string reasonKey;
        switch (warning)
        {
            case RenderWarning.NotPresent:
                reasonKey = "toast/audio_render_not_present";
                break;
            case RenderWarning.Muted:
                reasonKey = "toast/audio_render_muted";
                break;
            case RenderWarning.BluetoothOffline:
                reasonKey = "toast/audio_render_bluetooth_offline";
                break;
            case RenderWarning.LowVolume:
                reasonKey = "toast/audio_render_low_volume";
                break;
            default:
                return;
        }

        string deviceName = _audioService.RenderDeviceName ?? "(unknown)";
        try
        {
            string text = L(reasonKey) + " (" + deviceName + ")";
            // With no main window, no toast is queued, but the log line is still written. Errors
            // from the lookup or the dispatch are caught below.
            App.MainWindow?.DispatcherQueue.TryEnqueue(() => ShowToast(text));
            Logger.Log("VM", $"Render warning toast: {warning} — {deviceName}");
        }
        catch (Exception ex)
        {
            Logger.Log("VM", $"Render warning toast dispatch failed: {ex.Message}");
        }
    }

    private void OnAudioCaptured(object? sender, AudioCapturedEventArgs e)
    {
        // Forwards the managed capture buffer unchanged, with its format and capture timestamp.
        _captureService.FeedExternalAudio(
            e.Buffer, e.BytesRecorded, e.SampleRate, e.BitsPerSample, e.Channels, e.CaptureTimestamp, e.IsIeeeFloat);
    }

    private void OnMFAudioData(object? s, MFAudioDataEventArgs e)
    {
        // Callbacks from an older audio session generation are dropped before they can touch the
        // counters or feed audio.
        if (e.AudioSessionGeneration != _captureService.AudioSessionGeneration)
        {
            PnpTrace.Event("VM", "audio-recovery.stale-mf-callback-dropped",
                $"callbackGeneration={e.AudioSessionGeneration} currentGeneration={_captureService.AudioSessionGeneration}");
            return;
        }

        // Only callbacks that carry audio bytes count as observed audio.
        if (e.Length > 0)
        {
            // The observed generation and sequence only move for non-empty callbacks; empty ones
            // are still fed below.
            Volatile.Write(ref _mfAudioObservedSessionGeneration, e.AudioSessionGeneration);
            Interlocked.Increment(ref _mfAudioSequence);
        }
        // The buffer is always fed from offset zero for e.Length bytes.
        _audioService.FeedMFAudioData(e.Data, 0, e.Length);
    }

    // Last-resort fallback: If WASAPI fails, try multiple paths to recover audio.
    //   1. Existing MF audio stream (reuse its format)
    //   2. MF audio-only
    //   4. WaveIn API via MME (last resort)
    private void OnAudioAllZeroDetected(object? s, EventArgs e)
    {
        // The handler unsubscribes itself so repeated all-zero detections cannot start overlapping
        // fallback runs; RearmManagedAudioFallback subscribes it again.
        _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected;
        // Session, audio generations and device identity are captured on the raising thread for
        // the staleness checks inside the queued delegate.
        var queuedCaptureSession = CaptureActiveSessionSnapshot();
        long queuedAudioSessionGeneration = _captureService.AudioSessionGeneration;
        long queuedManagedSessionGeneration = _audioService.ManagedAudioSessionGeneration;
        string queuedDeviceIdentity = _captureService.CurrentDeviceIdentity;
        // The `?? false` makes a missing dispatcher queue count the same as a failed enqueue.
        if (!(_dispatcherQueue?.TryEnqueue(async () =>
        {
            // While a phone source owns audio, no fallback is attempted.
            if (IsPhoneSourceActive || _audioService.IsPhoneSourceOwner)
            {
                Logger.Log("VM", "Managed audio fallback skipped — Phone Source owns audio");
                return;
            }

            bool transitionAcquired = false;
            try
            {
                // Re-check the queued session before and after waiting for the transition gate.
                CaptureDevice? device = SelectedVideoDevice;
                // A cheap staleness check runs before waiting on the gate, so obviously stale work
                // does not queue behind other transitions.
                if (Volatile.Read(ref _disposeStarted) != 0 ||
                    !IsCurrentCaptureSession(queuedCaptureSession, "audio-all-zero-before-gate") ||
                    queuedAudioSessionGeneration != _captureService.AudioSessionGeneration ||
                    queuedManagedSessionGeneration != _audioService.ManagedAudioSessionGeneration)
                    return;
                // Waiting on the transition gate serializes the fallback with other capture
                // transitions. The flag ensures the finally block releases the gate only if it was
                // actually acquired.
                await _captureTransitionGate.WaitAsync();
                transitionAcquired = true;
                device = SelectedVideoDevice;
                // The full check repeats after the wait, because a device switch, recovery,
                // disposal or reboot requirement may have arisen while waiting.
                if (Volatile.Read(ref _disposeStarted) != 0 ||
                    !IsCurrentCaptureSession(queuedCaptureSession, "audio-all-zero-after-gate") ||
                    queuedAudioSessionGeneration != _captureService.AudioSessionGeneration ||
                    queuedManagedSessionGeneration != _audioService.ManagedAudioSessionGeneration ||
                    !string.Equals(queuedDeviceIdentity, _captureService.CurrentDeviceIdentity,
                        StringComparison.OrdinalIgnoreCase) ||
                    device == null || !device.IsCaptureCard || !_captureService.IsCapturing ||
                    !_audioService.IsEnabled ||
                    !string.Equals(queuedDeviceIdentity, GetManagedAudioRecoveryDeviceIdentity(device),
                        StringComparison.OrdinalIgnoreCase) ||
                    _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress ||
                    _captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ WASAPI fallback cancelled — capture/audio owner changed while waiting for transition gate");
                    return;
                }

                var dev = device;
                Logger.Log("VM", $"★ WASAPI failed for '{dev.Name}' — starting 4-step audio fallback chain");

                // Step 1: Use MF's existing audio stream and format if available
                if (_captureService.HasMFAudioStream)
                {
                    // Managed audio starts with the sample rate, bit depth and channel count the
                    // MF stream already reports.
                    var (sr, bits, ch) = _captureService.MFAudioFormat;
                    Logger.Log("VM", $"★ Step 1: MF audio stream: {sr}Hz, {bits}bit, {ch}ch");

                // The passthrough setting is applied after starting, so the new managed source
                // follows the current toggle.
                await _audioService.StartFromMFStreamAsync(sr, bits, ch);
                    _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);

                    // Re-subscribe to MF audio data now that we know the format works
                    _captureService.MFAudioDataAvailable -= OnMFAudioData;
                    // Removing the handler before adding it keeps exactly one OnMFAudioData
                    // subscription, however many times a fallback runs.
                    _captureService.MFAudioDataAvailable += OnMFAudioData;
                    return;
                }

                // Step 2: Try MF audio-only (builds MF graph with audio enabled)
                bool mfStartupSucceeded = await _captureService.TryStartMFAudioOnlyAsync(dev);
                // The MF probe is awaited, so the session is checked again before its result is
                // used.
                if (Volatile.Read(ref _disposeStarted) != 0 ||
                    !IsCurrentCaptureSession(queuedCaptureSession, "audio-all-zero-mf-result") ||
                    !string.Equals(queuedDeviceIdentity, _captureService.CurrentDeviceIdentity,
                        StringComparison.OrdinalIgnoreCase) ||
                    SelectedVideoDevice is not { IsCaptureCard: true } ||
                    !_captureService.IsCapturing || !_audioService.IsEnabled ||
                    _captureService.AudioRebootRequired ||
                    _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM", "★ WASAPI fallback cancelled — session changed during MF audio probe");
                    return;
                }
                if (mfStartupSucceeded)
                {
                    var (sr, bits, ch) = _captureService.MFAudioFormat;
                    Logger.Log("VM", $"★ Step 2: MF audio-only: {sr}Hz, {bits}bit, {ch}ch");

                await _audioService.StartFromMFStreamAsync(sr, bits, ch);
                    _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);

                    _captureService.MFAudioDataAvailable -= OnMFAudioData;
                    _captureService.MFAudioDataAvailable += OnMFAudioData;
                    return;
                }

                // Stop when Windows audio needs a system restart.
                if (_captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ MF audio-only fallback stopped — Windows audio requires a system restart");
                    return;
                }

                // Step 4: Last resort — WaveIn API via MME shared mode.
                Logger.Log("VM", "★ Step 4: Trying WaveIn API fallback...");
                // WaveIn is looked up by the device's display name; passthrough is applied only if
                // it started.
                if (await _audioService.TryStartWithWaveInAsync(dev.Name))
                {
                    _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
                    Logger.Log("VM", "★ WaveIn audio fallback succeeded!");
                    return;
                }

                // The handler is not resubscribed here, so no further all-zero fallback runs until
                // it is rearmed.
                Logger.Log("VM", "⚠ All 4 audio fallback paths failed — no audio available for this device");
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "WASAPI all-zero fallback");
            }
            finally
            {
                // Early returns before the wait skip the release, since the gate was never taken.
                if (transitionAcquired)
                    _captureTransitionGate.Release();
            }
        }) ?? false))
        {
            Logger.Log("VM", "★ WASAPI fallback could not enqueue on UI dispatcher");
        }
    }

    // Managed WASAPI callbacks can keep FPS alive while the audio feeder stops.
    // Recover through the normal video/audio reconnect path, but bound it so a
    // device that regresses again cannot loop forever and jitter the stream.
    private void OnManagedAudioStalled(object? s, EventArgs e)
    {
        // The recovery generation, managed session generation, capture audio generation and
        // identity are all captured at event time for the staleness checks below.
        long queuedRecoveryGeneration = Volatile.Read(ref _managedAudioRecoveryGeneration);
        long queuedManagedSessionGeneration = _audioService.ManagedAudioSessionGeneration;
        long queuedCaptureAudioGeneration = _captureService.AudioSessionGeneration;
        string? queuedDeviceIdentity = _captureService.CurrentDeviceIdentity;
        if (_dispatcherQueue == null || !_dispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                long activeRecoveryGeneration = Volatile.Read(ref _managedAudioRecoveryGeneration);
                // If the generation moved since queuing, for example queued 3 with 4 now active,
                // this stall belongs to an older device or session.
                if (queuedRecoveryGeneration != activeRecoveryGeneration)
                {
                    Logger.Log("VM",
                        $"★ Managed audio recovery skipped — stale queued event generation={queuedRecoveryGeneration}, active={activeRecoveryGeneration}");
                    return;
                }

                if (!IsManagedAudioStallSessionCurrent(
                    queuedRecoveryGeneration, queuedManagedSessionGeneration,
                    queuedCaptureAudioGeneration, queuedDeviceIdentity))
                {
                    Logger.Log("VM",
                        $"★ Managed audio recovery skipped — stale backend/session " +
                        $"managed={queuedManagedSessionGeneration}/{_audioService.ManagedAudioSessionGeneration} " +
                        $"capture={queuedCaptureAudioGeneration}/{_captureService.AudioSessionGeneration} " +
                        $"identity='{queuedDeviceIdentity ?? "(none)"}' " +
                        $"current='{_captureService.CurrentDeviceIdentity ?? "(none)"}' " +
                        $"managedActive={_audioService.IsEnabled}");
                    return;
                }

                // Reconnecting cannot help while Windows needs a restart, so recovery is skipped.
                if (_captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped — Windows audio requires a system restart");
                    return;
                }

                CaptureDevice? device = SelectedVideoDevice;
                if (device == null || !device.IsCaptureCard || !_captureService.IsCapturing ||
                    _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped — capture session or device switch changed");
                    return;
                }
                // A reconnect would interrupt the recording, so none is attempted while recording.
                if (IsRecording)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped to protect the active recording; refresh after recording ends");
                    return;
                }
                // InFlight means another recovery holds the gate and this one returns quietly.
                // Exhausted means this generation has used its bounded attempts; advancing the
                // generation resets the gate. Any other result carries a lease that must be
                // completed.
                var recoveryStart = _managedAudioRecoveryGate.TryBegin();
                if (recoveryStart.Result == RecoveryStartResult.InFlight)
                    return;
                if (recoveryStart.Result == RecoveryStartResult.Exhausted)
                {
                    Logger.Log("VM",
                        $"★ Managed audio runtime stall persists for generation={Volatile.Read(ref _managedAudioRecoveryGeneration)} after bounded recovery — " +
                        "automatic reconnect suppressed");
                    return;
                }

                try
                {
                    // The session is checked before the gate wait and again after it, because
                    // ownership can change at either point.
                    if (!IsManagedAudioStallSessionCurrent(
                        queuedRecoveryGeneration, queuedManagedSessionGeneration,
                        queuedCaptureAudioGeneration, queuedDeviceIdentity))
                    {
                        Logger.Log("VM", "★ Managed audio recovery cancelled — audio owner changed before reconnect");
                        return;
                    }
                    Logger.Log("VM", $"★ Managed audio callbacks stalled for '{device.Name}' — running one full video+audio reconnect");
                    await _captureTransitionGate.WaitAsync();
                    try
                    {
                        if (!IsManagedAudioStallSessionCurrent(
                            queuedRecoveryGeneration, queuedManagedSessionGeneration,
                            queuedCaptureAudioGeneration, queuedDeviceIdentity))
                        {
                            Logger.Log("VM", "★ Managed audio recovery cancelled — audio owner changed while waiting for transition gate");
                            return;
                        }
                        // A device detached while waiting needs a different path than a reconnect.
                        if (SelectedVideoDevice == null || IsDeviceDisconnected)
                        {
                            Logger.Log("VM", "★ Managed audio recovery cancelled — device detached while waiting for transition gate");
                            return;
                        }

                        // The reconnect runs while holding the transition gate, which is released
                        // in the inner finally.
                        await ForceReconnectCore();
                    }
                    finally
                    {
                        _captureTransitionGate.Release();
                    }
                }
                finally
                {
                    // The lease is completed on every path, including early returns and
                    // exceptions, so the gate never stays InFlight.
                    _managedAudioRecoveryGate.Complete(recoveryStart.Lease);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "Managed audio runtime stall recovery");
            }
        }))
        {
            Logger.Log("VM", "★ Managed audio recovery could not enqueue on UI dispatcher");
        }
    }

    /// <summary>
    /// Current only if managed audio is enabled and all three generations and the identity
    /// (case-insensitive) still match; any single change marks the stall as stale.
    /// </summary>
    private bool IsManagedAudioStallSessionCurrent(
        long queuedRecoveryGeneration, long queuedManagedSessionGeneration,
        long queuedCaptureAudioGeneration, string? queuedDeviceIdentity)
        => _audioService.IsEnabled &&
           queuedManagedSessionGeneration == _audioService.ManagedAudioSessionGeneration &&
           queuedCaptureAudioGeneration == _captureService.AudioSessionGeneration &&
           queuedRecoveryGeneration == Volatile.Read(ref _managedAudioRecoveryGeneration) &&
           string.Equals(queuedDeviceIdentity, _captureService.CurrentDeviceIdentity,
               StringComparison.OrdinalIgnoreCase);

    // The capture card's audio source stayed silent after recovery: show a
    // troubleshooting hint as a toast.
    private void OnNativeAudioSourceSilenceDetected(object? s, EventArgs e)
    {
        // The name comes from the capture service first and falls back to the selected device.
        string? deviceName = _captureService.CurrentDeviceName ?? SelectedVideoDevice?.Name;
        Logger.Log("VM", $"Capture-card audio source remained silent after recovery: {deviceName ?? "unknown"}");
        string message = L("troubleshoot/audio_title")!
            + ": " + L("troubleshoot/audio/step1");
        try
        {
            // With no main window, no toast is shown, but the silence is already logged above.
            App.MainWindow?.DispatcherQueue.TryEnqueue(() => ShowToast(message));
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "source-silence toast dispatch failed");
        }
    }
}
