/*
 * Runs capture-device switches one at a time. Each switch is a queued operation carrying its own
 * cancellation source, switch epoch, device-session generation and key, and selection-publication
 * owner. The operation runs in the background, takes the shared capture transition gate,
 * enumerates and applies the device's formats (possibly claiming a planned launch), starts
 * capture, and then verifies the launch or hands off to watchdogs. Each stage re-checks the epoch,
 * the session and the publication owner, so a newer switch makes older ones stop quietly.
 * Frame-flow sampling and a queued soft reconnect, which takes the same gate, complete the device
 * lifecycle helpers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using System.Text.Json;
using Windows.Media.Audio;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Supersedes the current switch and starts a new one. An explicit selection opens a new lease
    /// on the intent gate before cancelling the previous operation. An automatic one cancels the
    /// previous operation first and then records the gate's current generation, without opening a
    /// lease. The returned operation exposes a CompletionSource that reports whether the switch
    /// ended live on its target.
    /// </summary>
    private DeviceSwitchOperation QueueDeviceSwitchOperation(
        CaptureDevice device,
        bool isExplicitUserSelection)
    {
        var previous = Volatile.Read(ref _currentDeviceSwitchOperation);
        CoreLogic.CaptureSelectionIntentGate.CaptureSelectionIntentLease selectionLease = null;
        CoreLogic.CaptureStartPublicationOwner publicationOwner;
        if (isExplicitUserSelection)
        {
            selectionLease = _captureSelectionIntentGate.BeginExplicitSelection();
            publicationOwner = new CoreLogic.CaptureStartPublicationOwner(
                _captureSelectionIntentGate,
                CoreLogic.CaptureSelectionPublicationIntent.Explicit(selectionLease.Generation));
            previous?.InvalidateAndCancel();
        }
        else
        {
            previous?.InvalidateAndCancel();
            publicationOwner = new CoreLogic.CaptureStartPublicationOwner(
                _captureSelectionIntentGate,
                CoreLogic.CaptureSelectionPublicationIntent.Automatic(_captureSelectionIntentGate.CurrentGeneration));
        }
        // Opening a new device session here makes the previous session's generation and key fail
        // ContinueCurrentDeviceSession checks in any work still running.
        var sessionTransition = BeginDeviceSession(device);
        // Cancelling the old token lets a switch still waiting on the transition gate or
        // enumerating formats abandon its work early.
        _deviceSwitchCts?.Cancel();
        var cancellation = new CancellationTokenSource();
        _deviceSwitchCts = cancellation;
        var operation = new DeviceSwitchOperation(
            device,
            Interlocked.Increment(ref _deviceSwitchEpoch),
            sessionTransition.Generation,
            sessionTransition.DeviceKey,
            cancellation,
            selectionLease,
            publicationOwner);
        // The operation is published before it starts running, so a switch queued right after this
        // sees it as the previous one and can cancel it.
        Volatile.Write(ref _currentDeviceSwitchOperation, operation);
        // This call is not awaited. Callers observe the outcome through
        // operation.CompletionSource.
        _ = RunDeviceSwitchOperationAsync(operation);
        return operation;
    }

    /// <summary>
    /// Awaits the whole selection and turns its outcome into a boolean. The finally block always
    /// releases the selection lease and completes the source, so awaiters never hang, even on
    /// failure.
    /// </summary>
    private async Task RunDeviceSwitchOperationAsync(DeviceSwitchOperation operation)
    {
        var succeeded = false;
        try
        {
            await OnDeviceSelectedAsync(
                operation.Target,
                operation.Cancellation.Token,
                operation.SwitchEpoch,
                operation.SessionGeneration,
                operation.SessionDeviceKey,
                operation.SelectionLease?.Generation,
                operation.PublicationOwner);
            // Finishing without an exception is not enough to succeed. The switch must still be
            // uncancelled, in the current session, still the publication owner, and the capture
            // service must be capturing this exact target.
            succeeded = !operation.Cancellation.IsCancellationRequested
                        && IsCurrentDeviceSession(operation.SessionGeneration, operation.SessionDeviceKey)
                        && operation.PublicationOwner.IsCurrent
                        && _captureService.IsCapturing
                        && IsSameCaptureDevice(_captureService.CurrentDevice, operation.Target);
        }
        catch (Exception ex) when (ex is OperationCanceledException)
        {
            succeeded = false;
        }
        catch (Exception ex)
        {
            // Failures other than cancellation are logged here and not rethrown, and succeeded
            // stays false.
            Logger.Error("VM", ex, $"Device switch operation failed epoch={operation.SwitchEpoch}");
        }
        finally
        {
            operation.SelectionLease?.Dispose();
            operation.CompletionSource.TrySetResult(succeeded);
        }
    }

    /// <summary>
    /// Cancels a primary switch from outside, for example from Studio code, and logs the reason
    /// together with the target and epoch.
    /// </summary>
    private void InvalidateStudioDeviceSwitchOperation(
        DeviceSwitchOperation operation,
        string reason)
    {
        operation.InvalidateAndCancel();
        Helpers.Logger.Log(
            "Studio",
            $"Primary switch invalidated reason={reason} " +
            $"target='{operation.Target.Name}' epoch={operation.SwitchEpoch}");
    }

    /// <summary>
    /// Enumerates the device's modes, stores them on the device, and rebuilds the format pickers.
    /// Session checks run only when sessionGeneration is supplied; without it, enumeration always
    /// applies its results.
    /// </summary>
    private async Task EnumerateAndApplyDeviceFormatsAsync(
        CaptureDevice device,
        bool allowPlannedClaim = false,
        long? sessionGeneration = null,
        string sessionDeviceKey = null)
    {
        Logger.Log("VM", "Enumerating formats...");
        var formats = await CaptureService.EnumerateFormatsAsync(device);
        if (sessionGeneration is { } enumerationGeneration
            && !ContinueCurrentDeviceSession(
                enumerationGeneration,
                sessionDeviceKey,
                "after-format-enumeration"))
        {
            return;
        }

        // Capture cards sometimes report no formats right after source
        // creation. If the first try comes back empty, wait briefly and retry.
        if (formats.Count == 0 && device.IsCaptureCard)
        {
            await Task.Delay(250);
            formats = await CaptureService.EnumerateFormatsAsync(device);
            if (sessionGeneration is { } retryGeneration
                && !ContinueCurrentDeviceSession(
                    retryGeneration,
                    sessionDeviceKey,
                    "after-format-retry"))
            {
                return;
            }
        }

        // When no modes are found, the stale lists and selections are cleared. The suppression
        // flag is reset in finally so that a setter throwing cannot leave restarts blocked.
        if (formats.Count == 0)
        {
            device.SupportedFormats = [];
            _suppressFormatRestart = true;
            try
            {
                AvailableFormats = [];
                AvailableFpsOptions = [];
                AvailablePixelFormats = [];
                SelectedFormat = null;
                SelectedFpsOption = null;
                SelectedPixelFormat = null;
            }
            finally
            {
                _suppressFormatRestart = false;
            }

            Logger.Log("VM", "No formats found, cleared stale capability snapshot and will try default 1920x1080");
            return;
        }

        // The device profile is keyed by the first available identifier: the device path, then the
        // WinRT id, then Id.
        device.SupportedFormats = formats;
        var deviceProfile = Services.DeviceProfile.From(
            device.DevicePath ?? device.WinRTDeviceId ?? device.Id,
            device.Name);
        CoreLogic.PlannedCaptureLaunchClaim plannedClaim = null;
        // A planned launch can be claimed only when the caller allows it and the device is an
        // exact Ms2130s match.
        if (allowPlannedClaim && IsExactMs2130s(device))
        {
            // The in-memory startup request takes precedence over the request waiting in the
            // store.
            var pending = _plannedStartupRequest ?? _plannedCaptureLaunchStore.PeekRequested();
            var claim = _plannedCaptureLaunchStore.Claim(
                ToCaptureDeviceIdentity(device),
                Ms2130sVidPid,
                formats,
                deviceProfile.ChipFamily,
                Environment.ProcessId);
            Logger.Log("PlannedLaunch",
                $"claim status={claim.Status} request={pending?.RequestId ?? "(none)"} " +
                $"device='{device.Name}' path='{device.DevicePath}' caps={formats.Count}");
            // A claim is used only if it is durable and belongs to the same request that was read
            // above, with request ids compared ordinally. Any other status just leaves
            // plannedClaim null and the normal startup format is used.
            if (claim.Status == CoreLogic.PlannedCaptureLaunchClaimStatus.Claimed &&
                claim.Claim is { } consumedClaim &&
                pending is { } request &&
                string.Equals(request.RequestId, consumedClaim.RequestId, StringComparison.Ordinal))
            {
                plannedClaim = consumedClaim;
                // From here the planned launch owns the 4K UI state: the expiry fallback is
                // cancelled, switching is flagged, and the banner gives way to a probing status.
                _activePlannedCaptureLaunch = new PlannedCaptureLaunchContext(
                    request,
                    plannedClaim,
                    device);
                CancelPlannedStartupExpiryFallback("claimed");
                SetSwitchingTo4k(true);
                IsRecommend4kBannerVisible = false;
                FourKFallbackReason = "—";
                FourKVerificationSummary = L10n.L("res4k/status/probing");
                Logger.Log("PlannedLaunch",
                    $"claim durable before start request={request.RequestId} " +
                    $"tier={plannedClaim.TargetTier} cap={plannedClaim.Format.PixelFormat} " +
                    $"{plannedClaim.Format.Width}x{plannedClaim.Format.Height}@{plannedClaim.Format.MaxFrameRate:F1} " +
                    $"hop={request.HopCount}");
            }
        }

        // Log all available resolutions
        var uniqueRes = formats.GroupBy(f => (f.Width, f.Height))
            .OrderByDescending(g => g.Key.Width * g.Key.Height)
            .Select(g => $"{g.Key.Width}x{g.Key.Height}")
            .ToArray();
        // This summarises the frame-rate range for the log. For example, min 29.97 and max 30
        // differ by under 0.5 and log as "30", while min 5 and max 60 log as "5-60".
        var fpsMin = formats.Min(f => f.MinFrameRate);
        var fpsMax = formats.Max(f => f.MaxFrameRate);
        var fpsCombo = Math.Abs(fpsMin - fpsMax) < 0.5 ? $"{fpsMax:F0}" : $"{fpsMin:F0}-{fpsMax:F0}";
        var pixFormats = formats.Select(f => f.PixelFormat).Where(p => !string.IsNullOrEmpty(p)).Distinct().ToArray();
        Logger.Log("Formats", $"{formats.Count} modes — res=[{string.Join(", ", uniqueRes)}] " +
            $"fps={fpsCombo} pix=[{string.Join(", ", pixFormats)}]");

        var genericBaseline = CoreLogic.GenericUvcBaselinePolicy.SelectForDevice(
            formats,
            deviceProfile.VendorId,
            deviceProfile.ProductId);
        // Keeps one entry per display resolution, ordered by pixel area from largest down. Within
        // a group, the claimed format wins, then the generic UVC baseline, then the mode with the
        // highest max frame rate. For example, a 1920x1080 group with 30 and 60 fps modes shows
        // the 60 fps mode unless the baseline is the 30 fps one.
        AvailableFormats = new ObservableCollection<MediaFormat>(
            formats.GroupBy(f => f.DisplayResolution)
                .Select(g =>
                    plannedClaim is not null && g.Any(f => ReferenceEquals(f, plannedClaim.Format))
                        ? plannedClaim.Format
                        : genericBaseline is not null && g.Any(f => ReferenceEquals(f, genericBaseline))
                        ? genericBaseline
                        : g.OrderByDescending(f => f.MaxFrameRate).First())
                .OrderByDescending(f => f.Width * f.Height));

        // Select the startup format without triggering a capture restart
        _suppressFormatRestart = true;
        // The setters below would otherwise restart capture; the flag is set just above this block
        // and reset in finally.
        try
        {
            if (plannedClaim is not null)
            {
                // A planned launch pins the claimed mode and its exact max frame rate, not a
                // resolved default.
                SelectedFormat = plannedClaim.Format;
                SelectedFpsOption = plannedClaim.Format.DisplayFrameRate;
                SelectedFps = plannedClaim.Format.MaxFrameRate;
            }
            else
            {
                SelectedFormat = ResolveStartupFormat(formats, device.DevicePath, device.Name);
                var defaultFormat = SelectedFormat;
                // A device-default format leaves the fps option unchanged.
                if (defaultFormat is not null && !defaultFormat.IsDeviceDefault)
                    SelectedFpsOption = defaultFormat.DisplayFrameRate;
            }
        }
        finally
        {
            _suppressFormatRestart = false;
        }

        Logger.Log("VM", $"Found {formats.Count} formats, {AvailableFormats.Count} unique resolutions");
    }

    /// <summary>
    /// Entry point of a queued switch. It reserves the Studio raw camera, serialises on the capture
    /// transition gate, and drops the request if the session, the explicit intent or the
    /// publication owner went stale while it waited.
    /// </summary>
    private async Task OnDeviceSelectedAsync(
        CaptureDevice device,
        CancellationToken switchToken,
        int switchEpoch,
        long sessionGeneration,
        string sessionDeviceKey,
        long? explicitSelectionGeneration = null,
        CoreLogic.CaptureStartPublicationOwner publicationOwner = null)
    {
        if (!TryReserveStudioRawCamera(device, out var studioCameraOwner))
            return;
        try
        {
            // Admission latency is recorded whether the wait succeeds, is cancelled or fails,
            // tagged through admissionFlags. Negative generations or epochs are clamped to 0 for
            // the record.
            var admissionStartedAt = System.Diagnostics.Stopwatch.GetTimestamp();
            var admissionFlags = CoreLogic.LifecycleLatencyFlags.None;
            try
            {
                await _captureTransitionGate.WaitAsync(switchToken);
            }
            catch (OperationCanceledException)
            {
                admissionFlags = CoreLogic.LifecycleLatencyFlags.Cancelled;
                throw;
            }
            catch
            {
                admissionFlags = CoreLogic.LifecycleLatencyFlags.Failed;
                throw;
            }
            finally
            {
                Services.LifecycleLatencyDiagnostics.Record(
                    CoreLogic.LifecycleLatencyOperation.OwnerSwitchAdmission,
                    new CoreLogic.LifecycleLatencyFence(
                        Math.Max(0L, sessionGeneration),
                        Math.Max(0, switchEpoch),
                        CoreLogic.LifecycleLatencyOwnerKind.DeviceSwitch),
                    admissionStartedAt,
                    admissionFlags);
            }
            // This try is entered only after the gate was acquired, so Release never runs for a
            // wait that threw.
            try
            {
                if (!ContinueCurrentDeviceSession(
                        sessionGeneration,
                        sessionDeviceKey,
                        "selection-transition-gate"))
                {
                    return;
                }
                if (explicitSelectionGeneration is { } requestedGeneration
                    && !_captureSelectionIntentGate.IsCurrentExplicitIntent(requestedGeneration))
                {
                    return;
                }
                if (publicationOwner is { IsCurrent: false })
                {
                    return;
                }
                // The capture session generation from before the start is kept so later validation
                // can compare against it. It is also exposed through
                // _plannedOuterPreviousGeneration only while the core selection runs.
                var previousGeneration = _captureService.CaptureSessionGeneration;
                _plannedOuterValidationResult = null;
                _plannedOuterPreviousGeneration = previousGeneration;
                try
                {
                    await OnDeviceSelectedCoreAsync(
                        device,
                        switchToken,
                        switchEpoch,
                        sessionGeneration,
                        sessionDeviceKey,
                        publicationOwner);
                }
                finally
                {
                    _plannedOuterPreviousGeneration = null;
                }
                if (!ContinueCurrentDeviceSession(
                        sessionGeneration,
                        sessionDeviceKey,
                        "selection-after-start"))
                {
                    return;
                }
                if (publicationOwner is { IsCurrent: false })
                {
                    return;
                }
                // Only capture cards go through post-start validation and publication, and only
                // once the session and publication owner are still current.
                if (device.IsCaptureCard)
                {
                    await ValidateAndPublishActiveCaptureDeviceAsync(
                        device,
                        "capture-device-selection",
                        previousGeneration,
                        explicitSelectionGeneration);
                }
            }
            finally
            {
                _captureTransitionGate.Release();
            }
        }
        finally
        {
            studioCameraOwner?.Dispose();
        }
    }

    /// <summary>
    /// One device selection under its switch token, epoch and device session: the device's
    /// formats are enumerated and applied (claiming a planned launch for an exact device), the
    /// capture starts under the selection's publication owner, and then either the planned
    /// launch is verified or the first-frame watchdog and the remembered 4K tier take over.
    /// Each step stops once a newer switch superseded this one.
    /// </summary>
    private async Task OnDeviceSelectedCoreAsync(
        CaptureDevice device,
        CancellationToken switchToken,
        int switchEpoch,
        long sessionGeneration,
        string sessionDeviceKey,
        CoreLogic.CaptureStartPublicationOwner publicationOwner)
    {
        // The staleness check is repeated after every await because a newer switch may have
        // started while this one was suspended.
        if (IsStaleDeviceSwitch(switchToken, switchEpoch, sessionGeneration, sessionDeviceKey))
            return;
        long previousGeneration = _captureService.CaptureSessionGeneration;
        await EnumerateAndApplyDeviceFormatsAsync(device, allowPlannedClaim: true, sessionGeneration, sessionDeviceKey);
        if (IsStaleDeviceSwitch(switchToken, switchEpoch, sessionGeneration, sessionDeviceKey))
            return;

        var picked = SelectedFormat;
        var planned = _activePlannedCaptureLaunch;
        // A watchdog attempt id is needed only for verifying a planned launch; otherwise it stays
        // Guid.Empty.
        Guid watchdogAttemptId = planned is not null ? _captureService.BeginWatchdogAttempt() : Guid.Empty;
        try
        {
            await StartCaptureWithDeviceAsync(
                device, planned?.Claim.Format, publicationOwner, sessionGeneration, sessionDeviceKey);
        }
        catch (Exception ex) when (planned is not null && ex is not OperationCanceledException)
        {
            await HandleClaimedCaptureStartFailureAsync(device, planned.Claim, previousGeneration, ex);
            return;
        }
        if (IsStaleDeviceSwitch(switchToken, switchEpoch, sessionGeneration, sessionDeviceKey))
            return;

        if (planned is not null)
        {
            await VerifyPlannedCaptureLaunchAsync(device, planned.Claim, watchdogAttemptId, previousGeneration);
            return;
        }
        // The format picked before the start is passed to the first-frame watchdog, which runs
        // without being awaited while the remembered 4K preference is applied.
        _ = RunFirstFrameWatchdogAsync(device, picked);
        await TryApplyRememberedFourKPreferenceAsync(device, switchToken, switchEpoch);
    }

    /// <summary>
    /// Starts a selection outside the queued switch path. It opens its own device session, token
    /// and epoch but creates no DeviceSwitchOperation and does not wait on the capture transition
    /// gate.
    /// </summary>
    private async Task OnDeviceSelectedCoreAsync(CaptureDevice device, CoreLogic.CaptureStartPublicationOwner publicationOwner = null)
    {
        if (!TryReserveStudioRawCamera(device, out var studioCameraOwner))
            return;
        try
        {
            var sessionTransition = BeginDeviceSession(device);
            _deviceSwitchCts?.Cancel();
            _deviceSwitchCts = new CancellationTokenSource();
            await OnDeviceSelectedCoreAsync(
                device,
                _deviceSwitchCts.Token,
                Interlocked.Increment(ref _deviceSwitchEpoch),
                sessionTransition.Generation,
                sessionTransition.DeviceKey,
                publicationOwner);
        }
        finally
        {
            studioCameraOwner?.Dispose();
        }
    }

    /// <summary>
    /// The handlers are detached before the audio service is stopped.
    /// </summary>
    private async Task TeardownAudioPipelineAsync()
    {
        _captureService.MFAudioDataAvailable -= OnMFAudioData;
        _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected;
        await _audioService.StopAsync("pipeline-teardown");
    }

    /// <summary>
    /// Reports whether video frames advanced during the window. For example, a 1 s window at the
    /// default 200 ms interval takes 5 samples; a 30 fps stream adds about 30 advances, well over
    /// the default threshold of 5. At least 2 samples are always taken.
    /// </summary>
    private async Task<bool> DidVideoFramesFlowAsync(
        TimeSpan window,
        int minAdvances = 5,
        TimeSpan? sampleInterval = null)
    {
        var interval = sampleInterval ?? TimeSpan.FromMilliseconds(200);
        var sampleCount = Math.Max(2, (int)(window.TotalMilliseconds / interval.TotalMilliseconds));
        var advances = 0;
        var deliveredSequence = _captureService.DeliveredFrameSequence;
        // Native-only operation can transition from NativeCore to a
        // managed fallback while this proof is running. Frame-ready events
        // can race with that fallback, so prefer the owner-local event
        // sequence whenever it exists (or NativeCore is active) and retain
        // the managed fallback sequence only for a true pre-event
        // managed-only window.
        var useServiceSequence = deliveredSequence > 0 || _captureService.IsNativeCoreActive;
        // The sequence source is chosen once. If neither a delivered frame nor NativeCore exists
        // at the start, the managed frame-ready counter is used for the whole window.
        long lastSequence = useServiceSequence
            ? deliveredSequence
            : Interlocked.Read(ref _frameReadySequence);
        for (var i = 0; i < sampleCount; i++)
        {
            await Task.Delay(interval).ConfigureAwait(false);
            var sampledSequence = useServiceSequence
                ? _captureService.DeliveredFrameSequence
                : Interlocked.Read(ref _frameReadySequence);
            if (sampledSequence > lastSequence)
            {
                var delta = sampledSequence - lastSequence;
                // Advances add up total frames, not sample hits, and the sum saturates at
                // int.MaxValue instead of overflowing.
                advances += (int)Math.Min(delta, int.MaxValue - advances);
                lastSequence = sampledSequence;
            }
        }
        Logger.Log("VM",
            $"DidVideoFramesFlowAsync: frameSequenceAdvances={advances}/{sampleCount} " +
            $"(threshold={minAdvances}) → " +
            (advances >= minAdvances ? "flowing" : "stalled"));
        return advances >= minAdvances;
    }


        /// <summary>
        /// Reconnects the selected device with no forced explicit start and no audio-reboot process
        /// restart.
        /// </summary>
        public async Task<bool> TrySoftReconnectAsync()
        {
            return await TrySoftReconnectAsync(null, forceExplicitStart: false, allowAudioRebootProcessRestart: false);
        }


        /// <summary>
        /// Finds the single capture card that matches the identity of the device currently
        /// capturing. It returns null when there is no active identity or when zero or several
        /// cards match.
        /// </summary>
        private CaptureDevice? FindStreamingReattachedCard(string? streamingName)
        {
            var activeIdentity = _captureService.CurrentDeviceIdentity;
            if (string.IsNullOrWhiteSpace(activeIdentity))
            {
                return null;
            }

            // A same-process reattach restores the full stable identity. The frozen
            // name is only a cross-process restart fallback; matching by name alone
            // would incorrectly merge two cards from the same manufacturer.
            var expectedIdentity = new CaptureDeviceIdentity(
                streamingName,
                true,
                activeIdentity,
                null,
                activeIdentity);
            var candidates = VideoDevices
                .Where(device => device.IsCaptureCard &&
                    CaptureDeviceIdentityPolicy.IsSameCaptureDevice(
                        expectedIdentity,
                        ToCaptureDeviceIdentity(device)))
                .ToList();
            return candidates.Count == 1 ? candidates[0] : null;
        }



        /// <summary>
        /// Force a soft reconnect of the CURRENT device (or the given one). The request
        /// is queued behind the capture transition gate and dropped when the selection
        /// intent or the device session changed while it was waiting.
        /// </summary>
        private async Task<bool> TrySoftReconnectAsync(
            CaptureDevice? explicitDevice,
            bool forceExplicitStart,
            bool allowAudioRebootProcessRestart = false,
            bool deferOverlayClear = false)
        {
            // The device and the session and intent generations are captured before waiting. A
            // selection or session change while queued then drops this reconnect, which returns
            // false.
            var triggerDevice = explicitDevice ?? SelectedVideoDevice;
            var triggerGeneration = _deviceSessionCoordinator.CurrentGeneration;
            var triggerKey = _deviceSessionCoordinator.CurrentDeviceKey;
            var triggerIntent = _captureSelectionIntentGate.CurrentGeneration;
            await _captureTransitionGate.WaitAsync();
            try
            {
                if (triggerIntent != _captureSelectionIntentGate.CurrentGeneration)
                {
                    return false;
                }
                if (!ContinueCurrentDeviceSession(
                    triggerGeneration,
                    triggerKey,
                    "queued-soft-reconnect"))
                {
                    return false;
                }
                return await TrySoftReconnectCoreAsync(
                    triggerDevice,
                    forceExplicitStart,
                    allowAudioRebootProcessRestart,
                    deferOverlayClear);
            }
            finally
            {
                _captureTransitionGate.Release();
            }
        }

}
