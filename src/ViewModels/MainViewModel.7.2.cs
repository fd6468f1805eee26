using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Sentry;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Models;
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

    private static async Task ObserveManagedAudioTaskCoreAsync(Task task, string operation)
    {
        try { await task.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, $"Managed audio operation failed: {operation}");
        }
    }

    private CaptureSessionSnapshot CaptureActiveSessionSnapshot()
        => new(_captureService.CaptureSessionGeneration,
            _captureService.CurrentDeviceIdentity ?? string.Empty);

    private bool IsCurrentCaptureSession(CaptureSessionSnapshot snapshot, string context)
    {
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

    // Runs the publication on the UI context. The current session and selected device
    // are checked again inside the dispatch; stale disconnect completions must
    // neither hide a newer successful preview nor publish an old device name.
    private async Task PublishDisconnectSurfaceAsync(string? deviceName, string context)
    {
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
            // The status stays hidden for a stale session, for phone or desktop sources, and
            // whenever capture is running or a source is present, so a late disconnect cannot
            // cover a live preview.
            if (!IsCurrentCaptureSession(CaptureActiveSessionSnapshot(), context) ||
                (selected != null && (selected.IsPhoneSource || selected.IsDesktopCapture)) ||
                _captureService.IsCapturing || _captureService.CurrentSource is not null)
            {
                return;
            }
            SharedOverlayPresenter.Instance.ShowDeviceStatus(
                (deviceName ?? L("overlay/disconnected")) + "\n" + L("overlay/disconnected_subtitle"));
        }
    }

    // A fresh capture-session token invalidates managed callbacks already
    // queued behind the old audio pipeline and resets the recovery gates.
    private long BeginManagedAudioSessionInvalidation(CaptureDevice? device, string reason)
    {
        _captureService.InvalidateAudioRecovery($"session-invalidation:{reason}");
        // The claimed invalidation epoch is returned so a later physical reattach with the same
        // epoch is rejected as a duplicate by TryClaim.
        long invalidationEpoch = _captureSessionRecoveryEpochGate.BeginAndClaimInvalidation();
        _nativeAudioReconnectGate.Reset();
        if (device != null)
        {
            // Force a new generation even when the device identity is unchanged.
            AdvanceManagedAudioRecoveryGeneration(device, $"session-invalidation:{reason}", force: true);
            return invalidationEpoch;
        }

        // With no device there is no identity to record, so the gate is reset and the generation
        // bumped directly; queued stall events holding the old generation are then dropped.
        _managedAudioRecoveryGate.Reset();
        long generation = Interlocked.Increment(ref _managedAudioRecoveryGeneration);
        Logger.Log("VM", $"managed audio recovery generation={generation} " +
            $"reason='session-invalidation:{reason}' device='(unbound)'");
        return invalidationEpoch;
    }

    private void AdvanceManagedAudioRecoveryGeneration(
        CaptureDevice device, string reason, bool force = false)
    {
        string identity = GetManagedAudioRecoveryDeviceIdentity(device);
        // Without force, the generation advances only when the device identity differs from the
        // last one, ignoring case, so repeated events for one device keep their retry budget.
        if (!force &&
            string.Equals(identity, _managedAudioRecoveryDeviceIdentity, StringComparison.OrdinalIgnoreCase))
            return;
        _managedAudioRecoveryDeviceIdentity = identity;
        _managedAudioRecoveryGate.Reset();
        _nativeAudioReconnectGate.Reset();
        // Interlocked increment because stall events read this generation from non-UI threads.
        long generation = Interlocked.Increment(ref _managedAudioRecoveryGeneration);
        Logger.Log("VM", $"managed audio recovery generation={generation} reason='{reason}' " +
            $"device='{device.Name}' identity='{identity}'");
    }

    // Reactive WASAPI diagnosis: ephemeral toast naming the silent endpoint.
    private void OnRenderWarningDetected(object? s, RenderWarning warning)
    {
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
                // Warnings without a toast text are ignored.
                return;
        }

        string deviceName = _audioService.RenderDeviceName ?? "(unknown)";
        // Localization or dispatch failures are only logged so a toast problem cannot break the
        // audio warning path.
        try
        {
            string text = L(reasonKey) + " (" + deviceName + ")";
            App.MainWindow?.DispatcherQueue.TryEnqueue(() => ShowToast(text));
            Logger.Log("VM", $"Render warning toast: {warning} — {deviceName}");
        }
        catch (Exception ex)
        {
            Logger.Log("VM", $"Render warning toast dispatch failed: {ex.Message}");
        }
    }

    // Managed WASAPI callbacks can keep FPS alive while the audio feeder stops.
    // Recover through the normal video/audio reconnect path, but bound it so a
    // device that regresses again cannot loop forever and jitter the stream.
    private void OnManagedAudioStalled(object? s, EventArgs e)
    {
        // Snapshot of the recovery, managed-session and capture-audio generations plus device
        // identity; the queued work is dropped if any of them advance before it runs.
        long queuedRecoveryGeneration = Volatile.Read(ref _managedAudioRecoveryGeneration);
        long queuedManagedSessionGeneration = _audioService.ManagedAudioSessionGeneration;
        long queuedCaptureAudioGeneration = _captureService.AudioSessionGeneration;
        string? queuedDeviceIdentity = _captureService.CurrentDeviceIdentity;
        if (_dispatcherQueue == null || !_dispatcherQueue.TryEnqueue(async () =>
        {
            try
            {
                long activeRecoveryGeneration = Volatile.Read(ref _managedAudioRecoveryGeneration);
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
                // A full video+audio reconnect would interrupt the recording, so recovery waits
                // until recording ends.
                if (IsRecording)
                {
                    Logger.Log("VM", "★ Managed audio recovery skipped to protect the active recording; refresh after recording ends");
                    return;
                }
                // The gate bounds reconnects per recovery generation: InFlight means another stall
                // handler is already reconnecting, Exhausted means the retry budget for this
                // generation is spent and reconnects stay off until a new generation resets the
                // gate.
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
                    // Checked a second time after the gate claim and a third time after the
                    // transition gate, because each await lets a device switch or session
                    // invalidation slip in.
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
                        if (SelectedVideoDevice == null || IsDeviceDisconnected)
                        {
                            Logger.Log("VM", "★ Managed audio recovery cancelled — device detached while waiting for transition gate");
                            return;
                        }

                        await ForceReconnectCore();
                    }
                    finally
                    {
                        _captureTransitionGate.Release();
                    }
                }
                finally
                {
                    // Completing the lease in finally keeps the gate from staying InFlight after a
                    // cancelled check, an exception or a failed reconnect.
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

    // The capture card's audio source stayed silent after recovery: show a
    // troubleshooting hint as a toast.
    private void OnNativeAudioSourceSilenceDetected(object? s, EventArgs e)
    {
        // The capture service's device name is preferred; the selected device name is used when it
        // has none.
        string? deviceName = _captureService.CurrentDeviceName ?? SelectedVideoDevice?.Name;
        Logger.Log("VM", $"Capture-card audio source remained silent after recovery: {deviceName ?? "unknown"}");
        string message = L("troubleshoot/audio_title")!
            + ": " + L("troubleshoot/audio/step1");
        try
        {
            App.MainWindow?.DispatcherQueue.TryEnqueue(() => ShowToast(message));
        }
        catch (Exception ex)
        {
            Logger.Error("VM", ex, "source-silence toast dispatch failed");
        }
    }
}
