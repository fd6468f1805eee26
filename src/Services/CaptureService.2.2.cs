using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using SelvoNor.Logging;
using SelvoNor.Constants;
using SelvoNor.CoreLogic;
using SelvoNor.Services.AudioCapture;
using SelvoNor.Services.AudioCapture.NAudio;
using SelvoNor.Interop;
using Microsoft.Win32;
using WinRT;

namespace SelvoNor.Services;

internal readonly record struct DeliveredFrameSessionEvidence(
    long ActiveGeneration,
    long ActivatedAtTimestamp,
    long ActivationSequence,
    long CurrentFrameSequence,
    bool HasCurrentFrame,
    int Width,
    int Height);

internal sealed class CaptureCorePhoneVideoSink : IAndroidVideoSink
{
    private readonly CaptureService _captureService;
    private DecodedFrameWait? _decodedFrameWait;
    private long _captureGeneration;
    private long _captureActivationSequence;
    private int _expectedWidth;
    private int _expectedHeight;

    internal CaptureCorePhoneVideoSink(CaptureService captureService)
    {
        _captureService = captureService;
        _captureService.FirstNativeFramePresentationRequested += OnFirstNativeFramePresentationRequested;
    }

    public async Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken)
    {
        // Any pending wait is failed and the generation cleared before starting, so
        // WaitForDecodedFrameAsync returns false until the new owner is published below.
        Interlocked.Exchange(ref _decodedFrameWait, null)?.Completion.TrySetResult(false);
        Volatile.Write(ref _captureGeneration, 0);
        Volatile.Write(ref _captureActivationSequence, 0);

        await _captureService.StartPhoneSourceAsync(width, height, fps, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        var evidence = _captureService.CurrentDeliveredFrameEvidence;
        long generation = _captureService.DiagnosticCaptureGeneration;
        // Start must leave a positive generation that matches the delivered-frame evidence;
        // otherwise there is no session to bind waits to.
        if (generation <= 0 || evidence.ActiveGeneration != generation)
            throw new InvalidOperationException("Phone decoder owner was not published.");

        // Dimensions and activation sequence are written before the generation. Readers read the
        // generation first, so a positive generation means these values are already visible.
        Volatile.Write(ref _expectedWidth, width);
        Volatile.Write(ref _expectedHeight, height);
        Volatile.Write(ref _captureActivationSequence, evidence.ActivationSequence);
        Volatile.Write(ref _captureGeneration, generation);
    }

    private DecodedFrameWait? BeginDecodedFrameWait()
    {
        var evidence = _captureService.CurrentDeliveredFrameEvidence;
        long generation = Volatile.Read(ref _captureGeneration);
        long activationSequence = Volatile.Read(ref _captureActivationSequence);
        if (generation <= 0 || evidence.ActiveGeneration != generation || evidence.ActivationSequence != activationSequence)
            return null;

        var wait = new DecodedFrameWait(
            generation,
            activationSequence,
            evidence.CurrentFrameSequence,
            Volatile.Read(ref _expectedWidth),
            Volatile.Read(ref _expectedHeight),
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
        // Only one wait is live; a replaced wait completes with false.
        Interlocked.Exchange(ref _decodedFrameWait, wait)?.Completion.TrySetResult(false);
        // Checked at once so a frame that already satisfies the policy completes the wait without
        // needing an event or a poll.
        if (IsSatisfiedByCurrentFrame(wait))
            wait.Completion.TrySetResult(true);
        return wait;
    }

    private void OnFirstNativeFramePresentationRequested(object? sender, CapturePresentationEventArgs<bool> presentation)
    {
        presentation.TryPublish(() =>
        {
            var wait = Volatile.Read(ref _decodedFrameWait);
            if (wait is null || !IsSatisfiedByCurrentFrame(wait))
                return;
            wait.Completion.TrySetResult(true);
        });
    }

    private bool IsSatisfiedByCurrentFrame(DecodedFrameWait wait)
    {
        var evidence = _captureService.CurrentDeliveredFrameEvidence;
        return GenerationBoundDecodedFramePolicy.IsSatisfied(
                wait.CaptureGeneration,
                wait.ActivationSequence,
                wait.BaselineFrameSequence,
                evidence.ActiveGeneration,
                evidence.ActivationSequence,
                evidence.CurrentFrameSequence,
                evidence.HasCurrentFrame) &&
            NativeFrameDimensionPolicy.MatchesExpected(
                wait.ExpectedWidth,
                wait.ExpectedHeight,
                evidence.Width,
                evidence.Height,
                expectedIsValid: true,
                actualIsValid: true);
    }

    public async Task<bool> WaitForDecodedFrameAsync(CancellationToken cancellationToken)
    {
        var wait = BeginDecodedFrameWait();
        if (wait is null)
            return false;
        try
        {
            // Polls every 25 ms alongside the presentation event, so a satisfying frame is noticed
            // even if no event arrives.
            while (!wait.Completion.Task.IsCompleted)
            {
                if (IsSatisfiedByCurrentFrame(wait))
                {
                    wait.Completion.TrySetResult(true);
                    break;
                }
                // WhenAny does not throw when the delay is cancelled, so the explicit check below
                // is what ends the loop on cancellation.
                await Task.WhenAny(wait.Completion.Task, Task.Delay(25, cancellationToken)).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
            }
            if (!await wait.Completion.Task.ConfigureAwait(false))
                return false;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return false;
        }
        // The wait may have been replaced or the session restarted after it completed, so currency
        // and the frame are checked again.
        return ReferenceEquals(wait, Volatile.Read(ref _decodedFrameWait)) && IsSatisfiedByCurrentFrame(wait);
    }

    public unsafe void SetConfiguration(ReadOnlySpan<byte> annexB)
    {
        // An empty span pins to a null pointer, so the native call receives null with length 0.
        fixed (byte* p = &annexB.GetPinnableReference())
        {
            int status = CaptureCore.cc_phone_set_configuration(p, annexB.Length);
            if (status != 0)
                throw new InvalidOperationException($"H.264 configuration rejected: 0x{status:X8}");
        }
    }

    public unsafe void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame)
    {
        fixed (byte* p = &annexB.GetPinnableReference())
        {
            int status = CaptureCore.cc_phone_push_access_unit(
                p,
                annexB.Length,
                presentationTimestampUs,
                keyFrame ? 1 : 0);
            if (status != 0)
                throw new InvalidOperationException($"H.264 access unit decode failed: 0x{status:X8}");
        }
    }

    public void Stop()
    {
        // Fails the pending wait and clears the generation before asking the service to stop, so
        // pending and later waits report false.
        Interlocked.Exchange(ref _decodedFrameWait, null)?.Completion.TrySetResult(false);
        Volatile.Write(ref _captureGeneration, 0);
        Volatile.Write(ref _captureActivationSequence, 0);
        _captureService.RequestPhoneSourceStop();
    }

    private sealed record DecodedFrameWait(
        long CaptureGeneration,
        long ActivationSequence,
        long BaselineFrameSequence,
        int ExpectedWidth,
        int ExpectedHeight,
        TaskCompletionSource<bool> Completion);
}
