/*
 * Connects phone-sourced video and audio to the capture service. The video sink starts the
 * service's phone source and records the generation and activation sequence it published. Later it
 * waits for a decoded frame past a baseline sequence that matches that generation and the expected
 * size, completing through a presentation event or 25 ms polling. H.264 configuration and access
 * units go straight to the native core, and any nonzero status throws. The audio sink runs
 * prepare, start, suspend and stop one at a time through a one-slot semaphore, takes phone-source
 * ownership in an attached audio service, and drops PCM while unprepared or suspended.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Helpers;
using Microsoft.Win32;
using WinRT;

namespace SelvoNor.Services;

/// <summary>
/// A snapshot of the service's current frame state; the video sink compares its generation and
/// activation sequence with the values saved at start, and its frame sequence with a wait's
/// baseline.
/// </summary>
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

    /// <summary>
    /// Subscribing here lets a presentation request complete a pending wait as soon as the service
    /// raises it, before polling would notice.
    /// </summary>
    internal CaptureCorePhoneVideoSink(CaptureService captureService)
    {
        _captureService = captureService;
        _captureService.FirstNativeFramePresentationRequested += OnFirstNativeFramePresentationRequested;
    }

    public async Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken)
    {
        // Ends any wait left from an earlier run with false and zeroes the generation first, so a
        // wait begun during startup gets null from BeginDecodedFrameWait.
        Interlocked.Exchange(ref _decodedFrameWait, null)?.Completion.TrySetResult(false);
        Volatile.Write(ref _captureGeneration, 0);
        Volatile.Write(ref _captureActivationSequence, 0);

        await _captureService.StartPhoneSourceAsync(width, height, fps, cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        var evidence = _captureService.CurrentDeliveredFrameEvidence;
        long generation = _captureService.DiagnosticCaptureGeneration;
        // The generation must be positive and equal to the one the evidence reports as active;
        // otherwise startup counts as failed even though the source call returned.
        if (generation <= 0 || evidence.ActiveGeneration != generation)
            throw new InvalidOperationException("Phone decoder owner was not published.");

        Volatile.Write(ref _expectedWidth, width);
        Volatile.Write(ref _expectedHeight, height);
        Volatile.Write(ref _captureActivationSequence, evidence.ActivationSequence);
        // The generation is written last and read first in BeginDecodedFrameWait, so a reader that
        // sees the new nonzero generation also sees the size and activation sequence written
        // before it.
        Volatile.Write(ref _captureGeneration, generation);
    }

    /// <summary>
    /// Returns null when the sink is not started or the service has moved to another generation or
    /// activation. The current frame sequence becomes the wait's baseline for the policy check.
    /// </summary>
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
        // Only one wait is live at a time; a newer call replaces the older one and completes it
        // with false.
        Interlocked.Exchange(ref _decodedFrameWait, wait)?.Completion.TrySetResult(false);
        // Checked at once in case a matching frame arrived before the wait was stored.
        if (IsSatisfiedByCurrentFrame(wait))
            wait.Completion.TrySetResult(true);
        return wait;
    }

    private void OnFirstNativeFramePresentationRequested(object? sender, CapturePresentationEventArgs<bool> presentation)
    {
        // The check and completion run inside the publication delegate, so they happen only if the
        // service accepts this publication.
        presentation.TryPublish(() =>
        {
            var wait = Volatile.Read(ref _decodedFrameWait);
            if (wait is null || !IsSatisfiedByCurrentFrame(wait))
                return;
            wait.Completion.TrySetResult(true);
        });
    }

    /// <summary>
    /// Both policies must pass: generation, activation and frame sequence against the wait's
    /// baseline, and the delivered size against the expected one, with codec padding and
    /// reconfiguration allowed.
    /// </summary>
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
                allowCodecPadding: true,
                allowCodecReconfiguration: true);
    }

    public async Task<bool> WaitForDecodedFrameAsync(CancellationToken cancellationToken)
    {
        var wait = BeginDecodedFrameWait();
        if (wait is null)
            return false;
        try
        {
            // Polling covers frames that arrive without a presentation request completing the
            // wait.
            while (!wait.Completion.Task.IsCompleted)
            {
                if (IsSatisfiedByCurrentFrame(wait))
                {
                    wait.Completion.TrySetResult(true);
                    break;
                }
                await Task.WhenAny(wait.Completion.Task, Task.Delay(25, cancellationToken)).ConfigureAwait(false);
                // Task.WhenAny does not throw when the delay is cancelled, so this line raises the
                // cancellation, which the catch below turns into false.
                cancellationToken.ThrowIfCancellationRequested();
            }
            // False means the wait was replaced, or Stop or StartAsync ended it.
            if (!await wait.Completion.Task.ConfigureAwait(false))
                return false;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return false;
        }
        // Checked again because a newer wait or Stop may have replaced this one, or the frame may
        // have changed, after completion.
        return ReferenceEquals(wait, Volatile.Read(ref _decodedFrameWait)) && IsSatisfiedByCurrentFrame(wait);
    }

    public unsafe void SetConfiguration(ReadOnlySpan<byte> annexB)
    {
        // An empty span pins to a null pointer, which is passed with length 0 to the native call.
        fixed (byte* p = &annexB.GetPinnableReference())
        {
            int status = CaptureCore.cc_phone_set_configuration(p, annexB.Length);
            // The native status is shown as eight hex digits.
            if (status != 0)
                throw new InvalidOperationException($"H.264 configuration rejected: 0x{status:X8}");
        }
    }

    public unsafe void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame)
    {
        fixed (byte* p = &annexB.GetPinnableReference())
        {
            // The key-frame flag is sent as 1 or 0, and the timestamp is passed on in microseconds
            // unchanged.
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
        // Local state is cleared before asking the service to stop, so pending and new waits
        // return false at once instead of waiting on a stopping source.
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

/// <summary>Phone audio source sink. Android mic/media audio is exclusive over standard capture/microphone.</summary>
internal sealed class CaptureCorePhoneAudioSink : IAndroidAudioSink
{
private readonly CaptureService _captureService;
/// <summary>
/// Serializes prepare, start, suspend and stop; PushPcm never takes this gate and relies on the
/// flags instead.
/// </summary>
private readonly SemaphoreSlim _lifecycleGate = new(1, 1);
private AudioService? _audioService;
private int _sampleRate;
private int _bitsPerSample;
private int _channels;
/// <summary>
/// Starts at 1, so PCM is dropped until StartAsync succeeds.
/// </summary>
private int _suspended = 1;
/// <summary>
/// Set to 1 once ownership is taken and set back to 0 only by StopAsync.
/// </summary>
private int _prepared;

public CaptureCorePhoneAudioSink(CaptureService captureService)
{
    _captureService = captureService;
}

public void Attach(AudioService audioService)
{
    _audioService = audioService;
}

/// <summary>
/// Once prepared, a second call returns without taking ownership again.
/// </summary>
public async Task PrepareForPhoneSourceAsync(CancellationToken cancellationToken = default)
{
    await _lifecycleGate.WaitAsync(cancellationToken).ConfigureAwait(false);
    try
    {
        await PrepareForPhoneSourceCoreAsync(cancellationToken).ConfigureAwait(false);
    }
    finally
    {
        _lifecycleGate.Release();
    }
}

public async Task StartAsync(int sampleRate, int bitsPerSample, int channels, CancellationToken cancellationToken)
{
    await _lifecycleGate.WaitAsync(cancellationToken).ConfigureAwait(false);
    try
    {
        // Start prepares itself, so it takes ownership even without an earlier prepare call.
        await PrepareForPhoneSourceCoreAsync(cancellationToken).ConfigureAwait(false);
        Volatile.Write(ref _sampleRate, sampleRate);
        Volatile.Write(ref _bitsPerSample, bitsPerSample);
        Volatile.Write(ref _channels, channels);

        if (_audioService is not null)
        {
            await _audioService.StartFromMFStreamAsync(sampleRate, bitsPerSample, channels, true).ConfigureAwait(false);
            // If the audio service is not enabled and owning the phone source, this throws while
            // _suspended is still 1, so PCM stays dropped.
            if (!_audioService.IsEnabled || !_audioService.IsPhoneSourceOwner)
            {
                throw new InvalidOperationException("Phone Source audio graph did not become active.");
            }
        }

        cancellationToken.ThrowIfCancellationRequested();
        // Unsuspending happens only after the cancellation check, so a start cancelled late still
        // drops PCM.
        Volatile.Write(ref _suspended, 0);
        Logger.Log(
            "PhoneSource",
            $"Phone audio ready: {sampleRate}Hz/{bitsPerSample}bit/{channels}ch PCM");
    }
    finally
    {
        _lifecycleGate.Release();
    }
}

public void PushPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs)
{
    // Drops empty buffers and any PCM that arrives before prepare or while suspended.
    if (pcmS16Le.IsEmpty || Volatile.Read(ref _prepared) == 0 || Volatile.Read(ref _suspended) != 0)
    {
        return;
    }

    // The span is copied because it is only valid during this call, while the copy is handed on.
    var copy = pcmS16Le.ToArray();
    var service = _audioService;
    // Checked again after the copy because Suspend and Stop run without the gate PushPcm would
    // need.
    if (Volatile.Read(ref _suspended) != 0)
    {
        return;
    }

    // An attached audio service takes precedence; the external feed is used only without one.
    if (service is not null)
    {
        service.FeedMFAudioData(copy, 0, copy.Length, true);
        return;
    }

    var sampleRate = Volatile.Read(ref _sampleRate);
    var bits = Volatile.Read(ref _bitsPerSample);
    var channels = Volatile.Read(ref _channels);
    // Needs a format set by StartAsync (sample rate above 0) and checks suspension once more
    // before feeding.
    if (sampleRate > 0 && Volatile.Read(ref _suspended) == 0)
    {
        _captureService.FeedExternalAudio(copy, copy.Length, sampleRate, bits, channels, 0L, false);
    }
}

/// <summary>
/// Runs without waiting; failures are logged by ObserveLifecycleTask.
/// </summary>
public void Suspend()
{
    ObserveLifecycleTask(SuspendAsync(), "suspend");
}

public async Task SuspendAsync()
{
    await _lifecycleGate.WaitAsync().ConfigureAwait(false);
    try
    {
        // The flag is set before muting and stopping so PushPcm stops feeding first; ownership and
        // _prepared are kept, so a later StartAsync resumes without taking ownership again.
        Volatile.Write(ref _suspended, 1);
        _audioService?.Mute(TimeSpan.FromMilliseconds(350));
        if (_audioService is not null)
        {
            await _audioService.StopAsync("phone-source-suspend").ConfigureAwait(false);
        }

        Logger.Log("PhoneSource", "Phone PCM suspended while exclusive ownership remains active");
    }
    finally
    {
        _lifecycleGate.Release();
    }
}

public void Stop()
{
    ObserveLifecycleTask(StopAsync(), "stop");
}

public async Task StopAsync()
{
    await _lifecycleGate.WaitAsync().ConfigureAwait(false);
    try
    {
        // The flag must be closed before ownership release so an already running physical
        // Source callback cannot enqueue phone PCM after the audio graph/header are gone.
        Volatile.Write(ref _suspended, 1);
        if (_audioService is not null)
        {
            await _audioService.ReleasePhoneSourceOwnershipAsync().ConfigureAwait(false);
        }

        // Cleared only after ownership is released, so the next prepare takes ownership again.
        Volatile.Write(ref _prepared, 0);
        Volatile.Write(ref _sampleRate, 0);
        Volatile.Write(ref _bitsPerSample, 0);
        Volatile.Write(ref _channels, 0);
    }
    finally
    {
        _lifecycleGate.Release();
    }
}

/// <summary>
/// Callers hold the lifecycle gate.
/// </summary>
private async Task PrepareForPhoneSourceCoreAsync(CancellationToken cancellationToken)
{
    if (Volatile.Read(ref _prepared) != 0)
    {
        return;
    }

    cancellationToken.ThrowIfCancellationRequested();
    if (_audioService is not null)
    {
        // Ownership acquired here is not released by prepare; StopAsync releases it.
        await _audioService.AcquirePhoneSourceOwnershipAsync().ConfigureAwait(false);
    }
    cancellationToken.ThrowIfCancellationRequested();

    // Clears the format and suspends so no PCM passes until StartAsync writes a format and
    // unsuspends.
    Volatile.Write(ref _sampleRate, 0);
    Volatile.Write(ref _bitsPerSample, 0);
    Volatile.Write(ref _channels, 0);
    Volatile.Write(ref _suspended, 1);
    Volatile.Write(ref _prepared, 1);
    Logger.Log("PhoneSource", "Isolated phone audio from standard capture/microphone routes");
}

private static void ObserveLifecycleTask(Task task, string operation)
{
    // Tasks that already succeeded need nothing; faulted or still-running ones get a discarded
    // observer that logs failures and ignores cancellation.
    if (task.IsCompletedSuccessfully)
    {
        return;
    }
    _ = ObserveLifecycleTaskCoreAsync(task, operation);
}

private static async Task ObserveLifecycleTaskCoreAsync(Task task, string operation)
{
    try
    {
        await task.ConfigureAwait(false);
    }
    catch (OperationCanceledException)
    {
    }
    catch (Exception ex)
    {
        Logger.Error("PhoneSource", ex, "Phone audio lifecycle failed: " + operation);
    }
}
}
