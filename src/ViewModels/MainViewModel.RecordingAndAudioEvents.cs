/*
 * Keeps the main view model's recording, Instant Replay, audio-level and audio-capture state in
 * step with service events, and routes audio data between the capture and audio services. Service
 * events may arrive off the UI thread, so most handlers either run directly when they already have
 * dispatcher access or queue their work onto the dispatcher. Before queuing, handlers capture
 * audio session generations, device identity or a session snapshot so the queued work can tell
 * that the session has moved on and stop. Stopping a recording releases any single-recording
 * reservation and reconciles LUT entitlement against the pending media finalization. When WASAPI
 * delivers only zero samples, a one-shot handler runs a fallback chain under the capture
 * transition gate: the MF audio stream, then MF audio-only, then WaveIn.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Entitlement;
using SelvoNor.Models;
using SelvoNor.Services;
using System.Threading;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private void OnRecordingStateChanged(object? s, RecordingStateChangedEventArgs e)
    {
        // Paused still counts as recording here, so IsRecording stays true during a pause and only
        // IsRecordingPaused tells the two apart.
        IsRecording = e.State == RecordingState.Recording || e.State == RecordingState.Paused;
        IsRecordingPaused = e.State == RecordingState.Paused;
        // Sent once more at the end of the handler, after the stop work and highlight
        // reconciliation have had a chance to change state.
        NotifyLutStateChanged();

        // 鉄則: 録画中はInstant Replayを完全停止(タイムベースずれるため)
        if (e.State == RecordingState.Recording)
        {
            // Any move into Recording pauses replay. Resuming is the separate Stopped branch
            // below, so a Paused state leaves replay paused.
            _instantReplay.PauseForRecording();
        }
        else if (e.State == RecordingState.Stopped && !_recordingService.HasPendingMediaFinalization)
        {
            // Replay resumes only on Stopped and only when no media finalization is pending. A Paused
            // state leaves replay paused.
            _instantReplay.ResumeAfterRecording();
        }
        // Runs on every Stopped event, whether or not replay resumed above.
        if (e.State == RecordingState.Stopped)
        {
            // Read once and handed to both boundary tasks, so they see the same finalization
            // completion.
            var finalizationCompletion = _recordingService.MediaFinalizationCompletion;
            // Read with Volatile.Read so the handler sees a reservation written on another thread.
            var reservation = Volatile.Read(ref _singleRecordingReservation);
            if (reservation != null)
            {
                // Started without being awaited, so this handler returns before the release
                // finishes. The same is true of the entitlement reconciliation below.
                ReleaseSingleRecordingReservationAsync(reservation, finalizationCompletion);
            }
            ReconcileLutEntitlementAtBoundaryAsync(finalizationCompletion);
        }
        ReconcileHighlightDetectionState();
        NotifyLutStateChanged();
    }

    /// <summary>Instant Replayの実行状態が変わった時にUIを同期する</summary>
    private void OnReplayStateChanged(object? s, ReplayStateChangedEventArgs e)
    {
        // All of the work is queued on the dispatcher. With no dispatcher queue, nothing runs and
        // the UI is not updated.
        _dispatcherQueue?.TryEnqueue(() =>
        {
            IsInstantReplayRunning = e.IsRunning;
            ReconcileHighlightDetectionState();
            if (!e.IsRunning)
            {
                // Runs only when replay has stopped, not when it starts.
                NotifyHighlightWave2ReplayStopped();
            }
            NotifyLutStateChanged();
            // Started without being awaited inside the queued callback.
            ReconcileLutPreviewAfterOutputAsync();
        });
    }

    /// <summary>オーディオレベル変更時にUIを更新</summary>
    private void OnAudioLevelChanged(object? s, AudioLevelChangedEventArgs e)
    {
        // On the UI thread the level is set at once, which avoids a queue hop for this frequent
        // event. From other threads it is queued. With no dispatcher, the level is dropped.
        if (_dispatcherQueue?.HasThreadAccess == true)
        {
            AudioLevel = e.Level;
            return;
        }
        _dispatcherQueue?.TryEnqueue(() => AudioLevel = e.Level);
    }

    private void OnAudioRebootRequiredDetected(object? s, EventArgs e)
    {
        // Captured at notification time, so the queued handler can compare it with whatever
        // session is active when it actually runs.
        var notificationGeneration = _captureService.AudioRebootRequiredGeneration;
        Logger.Log(
            "VM",
            $"Windows audio recovery requires a system restart; stopping managed audio and suppressing automatic reconnects " +
            $"generation={notificationGeneration}");

        _dispatcherQueue?.TryEnqueue(() =>
        {
            ObserveManagedAudioTask(HandleAudioRebootRequiredAsync(notificationGeneration), "audio-reboot-required");
        });
    }

    private async Task HandleAudioRebootRequiredAsync(long notificationGeneration)
    {
        // All three checks must still hold. For example, a notification taken at generation 5 is
        // skipped if a new session has moved AudioSessionGeneration to 6 by the time the queued
        // work runs, or if the reboot flag has since cleared.
        if (!_captureService.AudioRebootRequired ||
            _captureService.AudioRebootRequiredGeneration != notificationGeneration ||
            _captureService.AudioSessionGeneration != notificationGeneration)
        {
            Logger.Log(
                "VM",
                $"Windows audio reboot notification became stale; teardown skipped " +
                $"generation={notificationGeneration} active={_captureService.AudioSessionGeneration}");
            return;
        }

        // The pipeline is torn down before the toast, so the message appears only after managed
        // audio has stopped.
        await TeardownAudioPipelineAsync();
        ShowToast("Windows audio requires a system restart before capture audio can recover.");
    }

    private static void ObserveManagedAudioTask(Task task, string operation)
    {
        // A task that already completed successfully needs no observer. Any other task goes to the
        // core observer, and the task it returns is discarded.
        if (task.IsCompletedSuccessfully)
        {
            return;
        }

        _ = ObserveManagedAudioTaskCoreAsync(task, operation);
    }

    private static string GetManagedAudioRecoveryDeviceIdentity(CaptureDevice device)
    {
        // Takes the first non-null value in this order: DevicePath, WinRTDeviceId, Id, Name. An
        // empty string is not null, so an empty DevicePath still wins.
        return device.DevicePath ?? device.WinRTDeviceId ?? device.Id ?? device.Name;
    }

    private bool SessionTargetsDevice(CaptureSessionSnapshot snapshot, CaptureDevice device)
    {
        // The session must be current, and its identity must match the device's recovery identity
        // ignoring case.
        return IsCurrentCaptureSession(snapshot, "capture-session") &&
               string.Equals(
                   snapshot.DeviceIdentity,
                   GetManagedAudioRecoveryDeviceIdentity(device),
                   StringComparison.OrdinalIgnoreCase);
    }

    private async Task<bool> PublishValidatedCaptureSessionAsync(
        CaptureSessionSnapshot snapshot,
        string context,
        CaptureSelectionPublicationIntent publicationIntent)
    {
        // The disconnected flag is changed only on the UI thread and only after the snapshot is
        // confirmed current.
        bool ValidateAndPublish()
        {
            if (!IsCurrentCaptureSession(snapshot, context))
            {
                return false;
            }

            // The disconnected flag (and with it the page's disconnected overlay) is cleared only
            // once the session is confirmed current.
            IsDeviceDisconnected = false;
            return true;
        }

        // Already on the UI thread, so it validates inline with no queuing or timeout.
        if (_dispatcherQueue?.HasThreadAccess == true)
        {
            return ValidateAndPublish();
        }

        if (_dispatcherQueue == null)
        {
            return false;
        }

        // RunContinuationsAsynchronously keeps the awaiting continuation from running inline
        // inside TrySetResult on the UI thread.
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_dispatcherQueue.TryEnqueue(() => completion.TrySetResult(ValidateAndPublish())))
        {
            return false;
        }

        try
        {
            // WaitAsync throws TimeoutException after 2 seconds. The queued callback can still run
            // afterwards and clear the flag, even though false has already been returned.
            return await completion.Task.WaitAsync(TimeSpan.FromSeconds(2));
        }
        catch (TimeoutException)
        {
            Logger.Log("VM", $"Validated overlay publication timed out context='{context}'");
            return false;
        }
    }

    private void AdvanceManagedAudioRecoveryForPhysicalReattach(CaptureDevice device, string path, long observedEpoch)
    {
        // A zero or negative epoch means no epoch was observed, so the generation advances without
        // force and without claiming the gate.
        if (observedEpoch <= 0)
        {
            AdvanceManagedAudioRecoveryGeneration(device, "physical-reattach:" + path, force: false);
            return;
        }

        // A positive epoch is claimed through the gate. A duplicate or stale epoch is logged and
        // ignored, so each claimed epoch forces at most one advance.
        if (!_captureSessionRecoveryEpochGate.TryClaim(observedEpoch))
        {
            Logger.Log("VM", $"managed audio physical reattach duplicate/stale ignored: " +
                              $"epoch={observedEpoch} path='{path}' device='{device.Name}'");
            return;
        }

        AdvanceManagedAudioRecoveryGeneration(device, "physical-reattach:" + path, force: true);
    }

    private void RearmManagedAudioFallback(bool isCaptureCard)
    {
        // Unsubscribing first means repeated rearming never attaches the handler twice. It is
        // attached again only for a capture card with audio enabled.
        _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected;
        if (isCaptureCard && _audioService.IsEnabled)
        {
            _audioService.AudioAllZeroDetected += OnAudioAllZeroDetected;
        }
    }

    /// <summary>WASAPI音声データ → CaptureServiceへ転送</summary>
    private void OnAudioCaptured(object? sender, AudioCapturedEventArgs e)
    {
        // Forwards the WASAPI buffer and its format and timestamp unchanged.
        _captureService.FeedExternalAudio(
            e.Buffer,
            e.BytesRecorded,
            e.SampleRate,
            e.BitsPerSample,
            e.Channels,
            e.CaptureTimestamp,
            e.IsIeeeFloat);
    }

    /// <summary>
    /// MF 音声ストリームの PCM データを AudioService に転送。
    /// 古い音声セッションのコールバックは破棄する。
    /// </summary>
    private void OnMFAudioData(object? s, MFAudioDataEventArgs e)
    {
        // Callbacks tagged with an older audio session generation are dropped, so a torn-down MF
        // stream cannot feed the current session.
        if (e.AudioSessionGeneration != _captureService.AudioSessionGeneration)
        {
            PnpTrace.Event(
                "VM",
                "audio-recovery.stale-mf-callback-dropped",
                $"callbackGeneration={e.AudioSessionGeneration} " +
                $"currentGeneration={_captureService.AudioSessionGeneration}");
            return;
        }

        // Only non-empty buffers record the observed generation and advance the sequence. Empty
        // buffers are still forwarded below.
        if (e.Length > 0)
        {
            Volatile.Write(ref _mfAudioObservedSessionGeneration, e.AudioSessionGeneration);
            Interlocked.Increment(ref _mfAudioSequence);
        }
        _audioService.FeedMFAudioData(e.Data, 0, e.Length);
    }

    /// <summary>
    /// WASAPI可用だがサンプルがすべてゼロの場合のフォールバック。
    /// MF音声ストリーム → MF音声のみ → WaveIn の順に試す。
    /// </summary>
    private void OnAudioAllZeroDetected(object? s, EventArgs e)
    {
        // One-shot — fallback chain takes over from here
        _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected;

        // These four values are captured on the event thread before queuing. The queued work
        // compares them against live state to detect a session or device change.
        var queuedCaptureSession = CaptureActiveSessionSnapshot();
        var queuedAudioSessionGeneration = _captureService.AudioSessionGeneration;
        var queuedManagedSessionGeneration = _audioService.ManagedAudioSessionGeneration;
        var queuedDeviceIdentity = _captureService.CurrentDeviceIdentity;

        // TryEnqueue returning false, or a null dispatcher, counts as failure and is logged. The
        // fallback is then lost, because the handler was already detached.
        if (!(_dispatcherQueue?.TryEnqueue(async () =>
        {
            // Phone Source が音声を所有している間はフォールバックしない
            if (IsPhoneSourceActive || _audioService.IsPhoneSourceOwner)
            {
                Logger.Log("VM", "Managed audio fallback skipped — Phone Source owns audio");
                return;
            }

            var transitionAcquired = false;
            try
            {
                // A cheap staleness check before waiting on the gate, so stale work does not queue
                // behind other transitions.
                if (Volatile.Read(ref _disposeStarted) != 0 ||
                    !IsCurrentCaptureSession(queuedCaptureSession, "audio-all-zero-before-gate") ||
                    queuedAudioSessionGeneration != _captureService.AudioSessionGeneration ||
                    queuedManagedSessionGeneration != _audioService.ManagedAudioSessionGeneration)
                {
                    return;
                }

                // ConfigureAwait(true) keeps the rest of the fallback on the UI thread after the
                // gate is acquired.
                await _captureTransitionGate.WaitAsync().ConfigureAwait(true);
                transitionAcquired = true;

                var device = SelectedVideoDevice;
                // Everything is checked again after the wait, since a device switch, recovery,
                // streaming loss or reboot flag may have appeared while this work was queued.
                if (Volatile.Read(ref _disposeStarted) != 0 ||
                    !IsCurrentCaptureSession(queuedCaptureSession, "audio-all-zero-after-gate") ||
                    queuedAudioSessionGeneration != _captureService.AudioSessionGeneration ||
                    queuedManagedSessionGeneration != _audioService.ManagedAudioSessionGeneration ||
                    !string.Equals(queuedDeviceIdentity, _captureService.CurrentDeviceIdentity, StringComparison.OrdinalIgnoreCase) ||
                    device == null || !device.IsCaptureCard || !_captureService.IsCapturing ||
                    !_audioService.IsEnabled ||
                    !string.Equals(queuedDeviceIdentity,
                        GetManagedAudioRecoveryDeviceIdentity(device),
                        StringComparison.OrdinalIgnoreCase) ||
                    _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress ||
                    _captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ WASAPI fallback cancelled — capture/audio owner changed while waiting for transition gate");
                    return;
                }

                Logger.Log("VM", $"★ WASAPI failed for '{device.Name}' — starting 4-step audio fallback chain");

                // Step 1: MF audio stream
                if (_captureService.HasMFAudioStream)
                {
                    var (sampleRate, bits, channels) = _captureService.MFAudioFormat;
                    Logger.Log("VM", $"★ Step 1: MF audio stream: {sampleRate}Hz, {bits}bit, {channels}ch");
                    await _audioService.StartFromMFStreamAsync(sampleRate, bits, channels);
                    _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
                    // Removing the handler before adding it keeps exactly one OnMFAudioData
                    // subscription across repeated fallbacks.
                    _captureService.MFAudioDataAvailable -= OnMFAudioData;
                    _captureService.MFAudioDataAvailable += OnMFAudioData;
                    return;
                }

                // Step 2: MF audio-only fallback
                var mfAudioOnly = await _captureService.TryStartMFAudioOnlyAsync(device);
                if (Volatile.Read(ref _disposeStarted) != 0 ||
                    !IsCurrentCaptureSession(queuedCaptureSession, "audio-all-zero-mf-result") ||
                    !string.Equals(queuedDeviceIdentity, _captureService.CurrentDeviceIdentity, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Log("VM", "★ WASAPI fallback cancelled — session changed during MF audio probe");
                    return;
                }
                var stillSelected = SelectedVideoDevice;
                if (stillSelected is null || !stillSelected.IsCaptureCard || !_captureService.IsCapturing ||
                    !_audioService.IsEnabled || _captureService.AudioRebootRequired ||
                    _isDeviceSwitching || _recoveryInProgress || _streamingLostInProgress)
                {
                    Logger.Log("VM", "★ WASAPI fallback cancelled — session changed during MF audio probe");
                    return;
                }

                if (mfAudioOnly)
                {
                    var (sampleRate, bits, channels) = _captureService.MFAudioFormat;
                    Logger.Log("VM", $"★ Step 2: MF audio-only: {sampleRate}Hz, {bits}bit, {channels}ch");
                    await _audioService.StartFromMFStreamAsync(sampleRate, bits, channels);
                    _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
                    _captureService.MFAudioDataAvailable -= OnMFAudioData;
                    _captureService.MFAudioDataAvailable += OnMFAudioData;
                    return;
                }

                if (_captureService.AudioRebootRequired)
                {
                    Logger.Log("VM", "★ MF audio-only fallback stopped — Windows audio requires a system restart");
                    return;
                }

                Logger.Log("VM", "★ Step 4: Trying WaveIn API fallback...");
                // WaveIn is opened by device name rather than by the recovery identity.
                var waveInStarted = await _audioService.TryStartWithWaveInAsync(device.Name);
                if (waveInStarted)
                {
                    _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
                    Logger.Log("VM", "★ WaveIn audio fallback succeeded!");
                    return;
                }

                Logger.Log("VM", "⚠ All 4 audio fallback paths failed — no audio available for this device");
            }
            catch (Exception ex)
            {
                Logger.Error("VM", ex, "WASAPI all-zero fallback");
            }
            finally
            {
                // Released only if WaitAsync completed. Early returns before the gate must not
                // release a slot they never took.
                if (transitionAcquired)
                {
                    _captureTransitionGate.Release();
                }
            }
        }) ?? false))
        {
            Logger.Log("VM", "★ WASAPI fallback could not enqueue on UI dispatcher");
        }
    }

    private bool IsManagedAudioStallSessionCurrent(
        long queuedRecoveryGeneration,
        long queuedManagedSessionGeneration,
        long queuedCaptureAudioGeneration,
        string? queuedDeviceIdentity)
    {
        // All five values must still match. A change in any generation or in the device identity
        // marks the queued stall handling as stale.
        return _audioService.IsEnabled &&
               queuedManagedSessionGeneration == _audioService.ManagedAudioSessionGeneration &&
               queuedCaptureAudioGeneration == _captureService.AudioSessionGeneration &&
               queuedRecoveryGeneration == Volatile.Read(ref _managedAudioRecoveryGeneration) &&
               string.Equals(queuedDeviceIdentity, _captureService.CurrentDeviceIdentity, StringComparison.OrdinalIgnoreCase);
    }

}
