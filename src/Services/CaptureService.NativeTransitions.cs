/*
 * Prepares and runs stops of native capture. Before a stop, it waits within one shared deadline
 * for pending native start work and the start fence to go idle, then takes the audio transition
 * gate and returns a lease on it. The synchronous stop helper then halts native audio before
 * video. A record carries the outcome of a 4K probe.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Graphics.Imaging;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Models;

namespace SelvoNor.Services
{
    public sealed partial class CaptureService : IDisposable
    {
        public sealed record Probe4kOutcome(
            Probe4kResult Result,
            int ProbedWidth,
            int ProbedHeight,
            double MeasuredFps,
            long ElapsedMs,
            string? FailureReason);

        /// <summary>
        /// With a failed start lease, the fence is awaited while excluding that lease; without one,
        /// it must become fully idle.
        /// </summary>
        private Task<bool> WaitForNativeBackendIdleAsync(NativeStartLease? ownedFailedStart, TimeSpan timeout)
            => ownedFailedStart is { } owned
                ? _nativeStartFence.WaitForIdleExceptAsync(owned, timeout)
                : _nativeStartFence.WaitForIdleAsync(timeout);

        private async Task<NativeAudioTransitionLease> BeginNativeAudioTransition(
            string reason,
            long startedAt,
            NativeStartLease? ownedFailedStart)
        {
            // Every wait, including recursive retries, draws on one budget measured from
            // startedAt. The budget is clamped to zero, so with a 5 s deadline and 6 s elapsed the
            // result is zero, not negative.
            TimeSpan remaining()
            {
                TimeSpan left = NativeStartQuiesceDeadline - Stopwatch.GetElapsedTime(startedAt);
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }

            if (!await WaitForNativeStartOperationsAsync(remaining(), reason).ConfigureAwait(false))
                throw new NativeRestartRequiredException($"native start worker did not quiesce before stop ({reason})");
            if (!await WaitForNativeBackendIdleAsync(ownedFailedStart, remaining()).ConfigureAwait(false))
                throw new NativeRestartRequiredException($"native transition did not quiesce before stop ({reason})");
            if (!await _nativeAudioTransitionGate.WaitAsync(remaining()).ConfigureAwait(false))
                throw new NativeRestartRequiredException($"native audio transition did not quiesce before stop ({reason})");
            var audioLease = new NativeAudioTransitionLease(_nativeAudioTransitionGate);
            try
            {
                // Both conditions are rechecked with zero timeout once the gate is held, because
                // start work may have begun while waiting for it.
                if (!await WaitForNativeStartOperationsAsync(TimeSpan.Zero, $"{reason} (after audio gate)").ConfigureAwait(false)
                    || !await WaitForNativeBackendIdleAsync(ownedFailedStart, TimeSpan.Zero).ConfigureAwait(false))
                {
                    // The gate is released before retrying so the recursive call can take it
                    // again. Retries stop and throw once the budget reaches zero.
                    audioLease.Release();
                    if (remaining() == TimeSpan.Zero)
                        throw new NativeRestartRequiredException(
                            $"native transition did not quiesce before stop ({reason}, after audio gate)");
                    return await BeginNativeAudioTransition(reason, startedAt, ownedFailedStart).ConfigureAwait(false);
                }
                return audioLease;
            }
            catch
            {
                // Any failure releases the gate before rethrowing, so the semaphore is not left
                // taken.
                audioLease.Release();
                throw;
            }
        }

        private void StopNativeCaptureSynchronously(string reason, string deviceName)
        {
            SelvoNor.Helpers.Logger.Log(
                "NativeCore",
                $"[NativeStop] generation={_nativeStopCoordinator.CurrentGeneration} " +
                $"native-enter device='{deviceName}' reason={reason}");
            // An audio stop failure is logged and swallowed so the video stop still runs.
            try { SelvoNor.Interop.CaptureCore.cc_stop_audio(); }
            catch (Exception ex)
            {
                Logger.Error("NativeCore", ex,
                    $"[NativeStop] generation={_nativeStopCoordinator.CurrentGeneration} audio-stop failed; continuing video stop");
            }
            PreviewVideoEnhancement.NotifySessionBoundary(PreviewVideoEnhancement.ResetReasonKind.Stop);
            SelvoNor.Interop.CaptureCore.cc_stop_capture();
            // Checked only after the native stop returns.
            ThrowIfNativeCaptureBlocked();
        }
    }
}
