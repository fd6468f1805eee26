/*
 * Picks a capture device's formats, admits device switches through a shared gate, builds the audio
 * path for the device and checks whether video and audio are really flowing. Format enumeration
 * fills AvailableFormats and the selected format, and may take over a planned capture-launch
 * claim. Device selection waits on _captureTransitionGate, checks that the session, the explicit
 * intent and the publication owner are still current both before and after the core start, and
 * then validates capture cards. Audio setup tries native, WASAPI and MF sources in turn. The
 * readiness checks compare live counters against a baseline taken beforehand.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Models;
using SelvoNor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Logger = SelvoNor.Helpers.Logger;

namespace SelvoNor.ViewModels;

public partial class MainViewModel : ObservableObject, IDisposable, IAsyncDisposable
{
    private async Task EnumerateAndApplyDeviceFormatsAsync(
        CaptureDevice device,
        bool allowPlannedClaim = false,
        long? sessionGeneration = null,
        string? sessionDeviceKey = null)
    {
        Logger.Log("VM", "Enumerating formats...");
        // Every await is followed by a session check, so a device switch made during enumeration
        // drops this stale result before it touches any view-model state.
        var formats = await CaptureService.EnumerateFormatsAsync(device);
        if (sessionGeneration.HasValue &&
            !ContinueCurrentDeviceSession(sessionGeneration.Value, sessionDeviceKey, "after-format-enumeration"))
            return;
        // Capture cards get one retry after 250 ms when the first enumeration is empty; other
        // devices do not get a retry.
        if (formats.Count == 0 && device.IsCaptureCard)
        {
            await Task.Delay(250);
            formats = await CaptureService.EnumerateFormatsAsync(device);
            if (sessionGeneration.HasValue &&
                !ContinueCurrentDeviceSession(sessionGeneration.Value, sessionDeviceKey, "after-format-retry"))
                return;
        }
        if (formats.Count == 0)
        {
            // The device's snapshot and the bound lists are both emptied, so formats from an
            // earlier enumeration cannot be reused; the selection then falls through to a device
            // default.
            device.SupportedFormats = new List<MediaFormat>();
            // The flag is true only while these four properties are assigned, and the finally
            // block clears it even if a setter throws.
            _suppressFormatRestart = true;
            try
            {
                AvailableFormats = new();
                AvailableFpsOptions = new();
                SelectedFormat = null;
                SelectedFpsOption = null;
            }
            finally
            {
                _suppressFormatRestart = false;
            }
            Logger.Log("VM", "No formats found, cleared stale capability snapshot and will try default 1920x1080");
            return;
        }
        device.SupportedFormats = formats;
        // The profile key falls back from DevicePath to WinRTDeviceId to Id, so a device without a
        // path still yields a chip family and VID/PID.
        var deviceProfile = DeviceProfile.From(device.DevicePath ?? device.WinRTDeviceId ?? device.Id, device.Name);
        PlannedCaptureLaunchClaim? plannedClaim = null;
        if (allowPlannedClaim && IsExactMs2130s(device))
        {
            // An in-memory startup request takes precedence over the one peeked from the store;
            // the claim itself is always made against the store.
            var request = _plannedStartupRequest ?? _plannedCaptureLaunchStore.PeekRequested();
            var result = _plannedCaptureLaunchStore.Claim(
                ToCaptureDeviceIdentity(device),
                Ms2130sVidPid,
                formats,
                deviceProfile.ChipFamily,
                Environment.ProcessId);
            const string plannedLog = "PlannedLaunch";
            Logger.Log(plannedLog,
                $"claim status={result.Status} request={request?.RequestId ?? "(none)"} " +
                $"device='{device.Name}' path='{device.DevicePath}' caps={formats.Count}");
            // The claim is adopted only when the store reports Claimed, returns a claim, a request
            // exists and the two RequestIds match ordinally; otherwise plannedClaim stays null and
            // normal selection runs.
            if (result.Status == PlannedCaptureLaunchClaimStatus.Claimed &&
                result.Claim is not null &&
                request is not null &&
                string.Equals(request.RequestId, result.Claim.RequestId, StringComparison.Ordinal))
            {
                plannedClaim = result.Claim;
                // Recording the active launch context here, before the capture starts, ties the
                // probe that follows to this exact claim, request and device.
                _activePlannedCaptureLaunch = new PlannedCaptureLaunchContext(request, plannedClaim, device);
                CancelPlannedStartupExpiryFallback("claimed");
                SetSwitchingTo4k(true);
                IsRecommend4kBannerVisible = false;
                FourKFallbackReason = "—";
                FourKVerificationSummary = L10n.L("res4k/status/probing");
                Logger.Log(plannedLog,
                    $"claim durable before start request={request.RequestId} " +
                    $"tier={plannedClaim.TargetTier} cap={plannedClaim.Format.PixelFormat} " +
                    $"{plannedClaim.Format.Width}x{plannedClaim.Format.Height}@{plannedClaim.Format.MaxFrameRate:F1} " +
                    $"hop={request.HopCount}");
            }
        }

        // Group by unique resolutions
        var uniqueResolutions = formats.GroupBy(f => (f.Width, f.Height))
            .OrderByDescending(g => g.Key.Item1 * g.Key.Item2)
            .Select(g => $"{g.Key.Item1}x{g.Key.Item2}")
            .ToArray();

        // Log unique FPS range and pixel formats (not every mode individually)
        double fpsMin = formats.Min(f => f.MinFrameRate);
        double fpsMax = formats.Max(f => f.MaxFrameRate);
        // A spread under half a frame is shown as one rate, for example 29.97 to 30 prints "30",
        // while 5 to 60 prints "5-60".
        string fpsStr = Math.Abs(fpsMin - fpsMax) < 0.5 ? $"{fpsMax:F0}" : $"{fpsMin:F0}-{fpsMax:F0}";
        var uniquePixelFormats = formats.Select(f => f.PixelFormat)
            .Where(p => !string.IsNullOrEmpty(p)).Distinct().ToArray();
        Logger.Log("Formats", $"{formats.Count} modes — res=[{string.Join(", ", uniqueResolutions)}] " +
            $"fps={fpsStr} pix=[{string.Join(", ", uniquePixelFormats)}]");

        // The baseline is computed once and then used below to choose which mode represents its
        // resolution.
        var genericBaseline = GenericUvcBaselinePolicy.SelectForDevice(
            formats, deviceProfile.VendorId, deviceProfile.ProductId);
        // Each DisplayResolution contributes one entry, preferring the claimed format, then the
        // generic baseline, then the mode with the highest MaxFrameRate. Matching is by reference,
        // so only the exact objects from this enumeration qualify. Entries are ordered by area,
        // largest first.
        AvailableFormats = new ObservableCollection<MediaFormat>(
            formats.GroupBy(f => f.DisplayResolution)
                .Select(g => plannedClaim is not null && g.Any(f => ReferenceEquals(f, plannedClaim.Format))
                    ? plannedClaim.Format
                    : genericBaseline is not null && g.Any(f => ReferenceEquals(f, genericBaseline))
                        ? genericBaseline
                        : g.OrderByDescending(f => f.MaxFrameRate).First())
                .OrderByDescending(f => f.Width * f.Height));
        _suppressFormatRestart = true;
        try
        {
            if (plannedClaim is not null)
            {
                // With a claim, the format, the FPS option and the numeric FPS are all taken from
                // the claimed mode, so the start uses exactly the claimed capability.
                SelectedFormat = plannedClaim.Format;
                SelectedFpsOption = plannedClaim.Format.DisplayFrameRate;
                SelectedFps = plannedClaim.Format.MaxFrameRate;
            }
            else
            {
                // Without a claim the startup resolver chooses; an FPS option is set only for a
                // real, non-default format, which leaves the previous option in place otherwise.
                SelectedFormat = ResolveStartupFormat(formats, device.DevicePath!, device.Name);
                if (SelectedFormat is { IsDeviceDefault: false })
                {
                    SelectedFpsOption = SelectedFormat.DisplayFrameRate;
                }
            }
        }
        finally
        {
            _suppressFormatRestart = false;
        }
        Logger.Log("VM", $"Found {formats.Count} formats, {AvailableFormats.Count} unique resolutions");
    }

    private async Task OnDeviceSelectedAsync(
        CaptureDevice device,
        CancellationToken switchToken,
        int switchEpoch,
        long sessionGeneration,
        string sessionDeviceKey,
        long? explicitSelectionGeneration = null,
        CaptureStartPublicationOwner? publicationOwner = null)
    {
        // The studio camera reservation is held for the whole selection and released when the
        // using block exits, including on early returns.
        if (!TryReserveStudioRawCamera(device, out var studioCameraOwner))
            return;
        using (studioCameraOwner)
        {
            var admissionStartedAt = Stopwatch.GetTimestamp();
            var admissionFlags = LifecycleLatencyFlags.None;
            try
            {
                // The wait is cancellable by the switch token, so a newer switch can abandon a
                // queued one before it takes the gate.
                await _captureTransitionGate.WaitAsync(switchToken);
            }
            catch (OperationCanceledException)
            {
                admissionFlags = LifecycleLatencyFlags.Cancelled;
                throw;
            }
            catch
            {
                admissionFlags = LifecycleLatencyFlags.Failed;
                throw;
            }
            finally
            {
                // Admission latency is recorded on success, cancellation and failure alike.
                // Generation and epoch are clamped to zero so that negative inputs still form a
                // valid fence.
                LifecycleLatencyDiagnostics.Record(
                    LifecycleLatencyOperation.OwnerSwitchAdmission,
                    new LifecycleLatencyFence(
                        Math.Max(0, sessionGeneration),
                        Math.Max(0, switchEpoch),
                        LifecycleLatencyOwnerKind.DeviceSwitch),
                    admissionStartedAt,
                    admissionFlags);
            }
            // This try starts only after the wait has succeeded, so Release in its finally runs
            // only when the gate is actually held.
            try
            {
                // These three checks drop the selection if a newer session, a newer explicit
                // choice or a superseding publication owner appeared while it waited for the gate.
                if (!ContinueCurrentDeviceSession(sessionGeneration, sessionDeviceKey, "selection-transition-gate"))
                    return;
                if (explicitSelectionGeneration is { } selectionGeneration &&
                    !_captureSelectionIntentGate.IsCurrentExplicitIntent(selectionGeneration))
                    return;
                if (publicationOwner is { IsCurrent: false })
                    return;
                // The generation is captured before the start so that validation can later tell
                // the new session apart from the one it replaced.
                var previousGeneration = _captureService.CaptureSessionGeneration;
                _plannedOuterValidationResult = null;
                _plannedOuterPreviousGeneration = previousGeneration;
                try
                {
                    await OnDeviceSelectedCoreAsync(
                        device, switchToken, switchEpoch, sessionGeneration, sessionDeviceKey, publicationOwner);
                }
                finally
                {
                    // The outer previous-generation marker exists only for the duration of the
                    // core start and is cleared even when that start throws.
                    _plannedOuterPreviousGeneration = null;
                }
                // The start may take a long time, so currency is checked again before any result
                // is published.
                if (!ContinueCurrentDeviceSession(sessionGeneration, sessionDeviceKey, "selection-after-start"))
                    return;
                if (publicationOwner is { IsCurrent: false })
                    return;
                // Only capture cards go through validation and publication; other devices end
                // here.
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
    }

    private async Task OnDeviceSelectedCoreAsync(
        CaptureDevice device,
        CaptureStartPublicationOwner? publicationOwner = null)
    {
        if (!TryReserveStudioRawCamera(device, out var studioCameraOwner))
            return;
        using (studioCameraOwner)
        {
            // A new device session and a new switch token are created for every call, and the
            // previous switch's token is cancelled so its in-flight work stops. The epoch
            // increment is atomic, so each call gets a distinct value.
            var transition = BeginDeviceSession(device);
            _deviceSwitchCts?.Cancel();
            _deviceSwitchCts = new CancellationTokenSource();
            await OnDeviceSelectedCoreAsync(device, _deviceSwitchCts.Token,
                Interlocked.Increment(ref _deviceSwitchEpoch), transition.Generation, transition.DeviceKey,
                publicationOwner);
        }
    }

    private async Task TeardownAudioPipelineAsync()
    {
        // Handlers are detached before the stop, so MF audio packets and all-zero notices raised
        // during the stop no longer reach this view model.
        _captureService.MFAudioDataAvailable -= OnMFAudioData;
        _audioService.AudioAllZeroDetected -= OnAudioAllZeroDetected;
        await _audioService.StopAsync("pipeline-teardown");
    }

    private async Task SetupCaptureCardAudioPipelineAsync(
        CaptureDevice device,
        string context,
        bool forceManagedAudio = false)
    {
        // Phone Source owns audio — never let the generic capture card path
        // restart the audio pipeline while the phone is active.
        if (IsPhoneSourceActive || _audioService.IsPhoneSourceOwner)
        {
            Logger.Log("VM", $"{context}: standard audio setup skipped — Phone Source owns audio");
            return;
        }
        if (!IsAudioEnabled)
            return;

        // Order matters here: NativeCore audio first, then native UAC audio, and only after both
        // the managed chain. forceManagedAudio bypasses both native paths.
        if (_captureService.IsNativeCoreActive && device.IsCaptureCard && !forceManagedAudio)
        {
            Logger.Log("VM", $"★ {context}: NativeCore audio active — skipping C# WASAPI/MF/DShow chain (capture_core.dll owns audio)");
            // Still set SelectedAudioDevice so mute button works
            UpdateSelectedAudioDeviceAsync(device);
            return;
        }

        if (!forceManagedAudio && device.IsCaptureCard &&
            _captureService.TryStartNativeCaptureCardAudio(device, context))
        {
            Logger.Log("VM", $"★ {context}: native UAC audio active with non-native video backend — skipping C# fallback chain");
            UpdateSelectedAudioDeviceAsync(device);
            return;
        }

        if (forceManagedAudio && device.IsCaptureCard)
            Logger.Log("VM", $"★ {context}: forcing managed audio compatibility chain while NativeCore video remains active");

        if (!device.IsCaptureCard) // General camera
        {
            // A general camera is started only when an audio device has already been selected;
            // otherwise nothing starts.
            if (SelectedAudioDevice != null)
            {
                await _audioService.StartAsync(
                    SelectedAudioDevice.Name,
                    null,
                    false,
                    false);
                _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
            }
            return;
        }

        Logger.Log("VM", $"{context}: capture card audio (MF backend) — starting audio fallback chain");
        // The card's WinRT id is preferred over its path as the identifier passed to the audio
        // service.
        var captureCardStartId = device.WinRTDeviceId ?? device.DevicePath;

        // Exact WASAPI endpoint paired with the capture card
        var endpointSelection = AudioEndpointResolver.Resolve(device);
        // Only an exactly resolved endpoint is started; no nearby endpoint is guessed when
        // resolution fails.
        if (endpointSelection.IsUsable)
        {
            await _audioService.StartAsync(
                endpointSelection.EndpointId,
                captureCardStartId,
                true,
                true);
            _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);
        }
        else
        {
            Logger.Log("VM", $"{context}: exact capture-card audio unresolved " +
                             $"({endpointSelection.Reason}); WASAPI fallback skipped");
        }

        // MF native audio stream when the WASAPI endpoint did not start
        if (!_audioService.IsEnabled && _captureService.HasMFAudioStream)
        {
            var (sampleRate, bitsPerSample, channels) = _captureService.MFAudioFormat;
            Logger.Log("VM", $"★ {context}: WASAPI failed, MF audio fallback ({sampleRate}Hz/{bitsPerSample}bit/{channels}ch)");
            await _audioService.StartFromMFStreamAsync(
                sampleRate,
                bitsPerSample,
                channels,
                false);
            _audioService.SetPassthroughEnabled(IsAudioPassthroughEnabled);

            _captureService.MFAudioDataAvailable += OnMFAudioData;
        }
        else
        {
            // This branch also runs when WASAPI did start, so the managed fallback is rearmed in
            // both cases.
            RearmManagedAudioFallback(true);
        }

        UpdateSelectedAudioDeviceAsync(device);
    }

    private async Task<bool> DidVideoFramesFlowAsync(TimeSpan window, int minAdvances = 5, TimeSpan? sampleInterval = null)
    {
        var interval = sampleInterval ?? TimeSpan.FromMilliseconds(200);
        // The number of polls is the window divided by the interval, with at least two: a 2 s
        // window at 200 ms gives 10 polls, and a 300 ms window gives 2.
        var sampleCount = Math.Max(2, (int)(window.TotalMilliseconds / interval.TotalMilliseconds));
        var advances = 0;

        // Prefer the capture service's delivered-frame sequence; fall back to the
        // frame-ready callback sequence only when the service has not delivered any
        // frames yet and NativeCore is inactive.
        var serviceSequence = _captureService.DeliveredFrameSequence;
        // The source is fixed once per call, so a service that starts delivering frames midway is
        // not switched to during that call.
        bool useServiceSequence = serviceSequence > 0 || _captureService.IsNativeCoreActive;
        var lastSequence = useServiceSequence ? serviceSequence : Interlocked.Read(ref _frameReadySequence);
        for (var i = 0; i < sampleCount; i++)
        {
            await Task.Delay(interval).ConfigureAwait(false);
            var currentSequence = useServiceSequence ? _captureService.DeliveredFrameSequence : Interlocked.Read(ref _frameReadySequence);
            if (currentSequence > lastSequence)
            {
                var delta = currentSequence - lastSequence;
                // Advances add up frame deltas, not polls, and are capped at int.MaxValue. For
                // example, deltas of 3 and 4 give 7, which meets the default threshold of 5 even
                // though only two polls saw progress.
                advances += (int)Math.Min(delta, int.MaxValue - advances);
                lastSequence = currentSequence;
            }
        }

        Logger.Log("VM",
            $"DidVideoFramesFlowAsync: frameSequenceAdvances={advances}/{sampleCount} " +
            $"(threshold={minAdvances}) → {(advances >= minAdvances ? "flowing" : "stalled")}");
        return advances >= minAdvances;
    }

    private AudioReadinessBaseline CaptureAudioReadinessBaseline()
    {
        var nativeWrites = 0L;
        var nativeTelemetryAvailable = true;
        try
        {
            // A missing native library or export only marks native telemetry as unavailable; any
            // other failure is also logged.
            nativeWrites = CaptureCore.cc_get_audio_render_write_count();
        }
        catch (EntryPointNotFoundException)
        {
            nativeTelemetryAvailable = false;
        }
        catch (DllNotFoundException)
        {
            nativeTelemetryAvailable = false;
        }
        catch (Exception ex)
        {
            nativeTelemetryAvailable = false;
            Logger.Log("VM", "Audio readiness native counter unavailable: " + ex.Message);
        }

        // The snapshot holds each counter together with the session generation it belongs to, so
        // later polls can ignore counts from a restarted session.
        return new AudioReadinessBaseline(
            nativeWrites,
            _audioService.DataCallbackTotalCount,
            _audioService.ManagedAudioSessionGeneration,
            Interlocked.Read(ref _mfAudioSequence),
            _captureService.AudioSessionGeneration,
            nativeTelemetryAvailable);
    }

    private async Task<bool> DidAudioPipelineBecomeReadyAsync(
        AudioReadinessBaseline baseline,
        string context,
        TimeSpan window)
    {
        // When audio is disabled, passthrough is off or audio is muted, no output is expected, so
        // readiness counts as met without any polling.
        if (!IsAudioEnabled || !IsAudioPassthroughEnabled || IsAudioMuted || _audioService.IsMuted)
        {
            PnpTrace.Event("VM", "audio-recovery.verified", "context='" + context + "' reason=disabled-or-muted");
            return true;
        }

        // Polling runs every 200 ms; a 3 s window gives 15 polls, and a window shorter than 400 ms
        // still gets 2.
        var sampleCount = Math.Max(2, (int)(window.TotalMilliseconds / TimeSpan.FromMilliseconds(200).TotalMilliseconds));
        for (var i = 0; i < sampleCount; i++)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
            // Once disposal has begun, the check stops and reports not ready.
            if (Volatile.Read(ref _disposeStarted) != 0) return false;

            var nativeWrites = baseline.NativeRenderWrites;
            var nativeFlowing = false;
            if (baseline.NativeTelemetryAvailable)
            {
                try
                {
                    nativeWrites = CaptureCore.cc_get_audio_render_write_count();
                    // Native render writes count as flowing when the count is positive and differs
                    // from the baseline in either direction, so a counter that restarted and is
                    // writing again still counts.
                    nativeFlowing = nativeWrites > 0 &&
                                    (nativeWrites > baseline.NativeRenderWrites ||
                                     nativeWrites < baseline.NativeRenderWrites);
                }
                catch (EntryPointNotFoundException) { }
                catch (DllNotFoundException) { }
                catch (Exception ex)
                {
                    Logger.Log("VM", "Audio readiness native counter poll failed: " + ex.Message);
                }
            }

            var managedCallbacks = _audioService.DataCallbackTotalCount - baseline.ManagedCallbacks;
            var managedGeneration = _audioService.ManagedAudioSessionGeneration;
            // Managed callbacks count only when the session generation is unchanged since the
            // baseline and the last callback came from that same session.
            var managedFlowing = managedCallbacks > 0 &&
                                 managedGeneration == baseline.ManagedSessionGeneration &&
                                 _audioService.LastDataCallbackSessionGeneration == managedGeneration;
            var mfGeneration = _captureService.AudioSessionGeneration;
            var mfCallbacks = Interlocked.Read(ref _mfAudioSequence) - baseline.MfCallbacks;
            // MF callbacks have the same rule: the MF session must be unchanged and the observed
            // packet generation must match it.
            var mfFlowing = mfCallbacks > 0 &&
                            mfGeneration == baseline.MfSessionGeneration &&
                            Volatile.Read(ref _mfAudioObservedSessionGeneration) == mfGeneration;

            // Source-truthful readiness: a silent-but-alive source must satisfy
            // readiness — advancing render writes or ticking callbacks prove the
            // route, not the peak sample. The source level is only logged.
            if (nativeFlowing || managedFlowing || mfFlowing)
            {
                Logger.Log("VM", $"Audio readiness verified context='{context}' " +
                    $"nativeWritesDelta={nativeWrites - baseline.NativeRenderWrites} " +
                    $"managedCallbacksDelta={managedCallbacks} mfCallbacksDelta={mfCallbacks} " +
                    $"sourceLevel={_audioService.AudioLevel:F4} (source silence allowed)");
                PnpTrace.Event("VM", "audio-recovery.verified",
                    $"context='{context}' nativeWrites={nativeWrites} " +
                    $"managedCallbacks={managedCallbacks} mfCallbacks={mfCallbacks} " +
                    $"sourceSilenceAllowed={_audioService.AudioLevel <= 0.001f}");
                return true;
            }
        }

        // The failure log recomputes the callback deltas at the end of the window, so it shows the
        // final counts rather than those from the last poll.
        Logger.Log("VM", $"Audio readiness failed context='{context}' " +
            $"nativeTelemetry={baseline.NativeTelemetryAvailable} " +
            $"managedCallbacksDelta={_audioService.DataCallbackTotalCount - baseline.ManagedCallbacks} " +
            $"mfCallbacksDelta={Interlocked.Read(ref _mfAudioSequence) - baseline.MfCallbacks}");
        PnpTrace.Event("VM", "audio-recovery.failed", "context='" + context + "' reason=no-render-write-or-callback");
        return false;
    }
}
