/*
 * Defines the enums and event-argument types the capture service shares with its listeners, plus
 * two sinks that route a phone's H.264 video and PCM audio into that service. The video sink
 * starts the phone source and records the capture generation and activation sequence it saw. It
 * later waits for a decoded frame whose delivered-frame evidence matches those values and the
 * requested size. Three of the argument types carry a tryPublish delegate, so a handler's work
 * runs only if the publisher accepts it. The audio sink runs prepare, start, suspend and stop one
 * at a time behind a single gate, and drops PCM unless it is prepared and not suspended.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
/// <summary>
/// Groups a WriteItem with a byte buffer and a length; LayoutKind.Auto lets the runtime choose the
/// field order.
/// </summary>
[StructLayout(LayoutKind.Auto)]
private struct PendingWrite
{
    public WriteItem item;
    public byte[] data;
    public int length;
}

/// <summary>
/// None is the zero value, so a default CaptureBackend means no backend.
/// </summary>
internal enum CaptureBackend
{
    None,
    MFSourceReader,
    MediaCapture,
    NativeCore,
    PhoneSource,
}

public enum FirstFrameWatchdogResult
{
    Success,
    ActualNot4k,
    Timeout,
    Stale,
    Cancelled,
}

public enum Probe4kResult
{
    Capable,
    NotCapable,
    Timeout,
    Cancelled,
    Error,
}
}

public sealed class CaptureDeviceErrorEventArgs : EventArgs
{
public CaptureDeviceErrorEventArgs(long sessionGeneration, string deviceIdentity)
{
    SessionGeneration = sessionGeneration;
    DeviceIdentity = deviceIdentity;
}

public long SessionGeneration { get; }
public string DeviceIdentity { get; }
}

/// <summary>
/// The caller may hand Bitmap to the UI only through TryPublish, whose result is whatever the
/// service's delegate returns.
/// </summary>
public sealed class CaptureFrameReadyEventArgs : EventArgs
{
private readonly Func<Action, bool> _tryPublish;

internal CaptureFrameReadyEventArgs(SoftwareBitmap bitmap, Func<Action, bool> tryPublish)
{
    // Both arguments are required; a null bitmap or delegate throws at construction.
    Bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
    _tryPublish = tryPublish ?? throw new ArgumentNullException(nameof(tryPublish));
}

public SoftwareBitmap Bitmap { get; }

public bool TryPublish(Action publish) => _tryPublish(publish);
}

internal sealed class CapturePresentationEventArgs<T> : EventArgs
{
private readonly Func<Action, bool> _tryPublish;

internal CapturePresentationEventArgs(T value, Func<Action, bool> tryPublish)
{
    Value = value;
    _tryPublish = tryPublish ?? throw new ArgumentNullException(nameof(tryPublish));
}

internal T Value { get; }

internal bool TryPublish(Action publish) => _tryPublish(publish);
}

public sealed class CapturePublicationToken
{
private readonly Func<Action, bool> _tryPublish;

internal CapturePublicationToken(ulong nativePresentationGeneration, Func<Action, bool> tryPublish)
{
    NativePresentationGeneration = nativePresentationGeneration;
    _tryPublish = tryPublish ?? throw new ArgumentNullException(nameof(tryPublish));
}

internal ulong NativePresentationGeneration { get; }

/// <summary>
/// Passes a no-op action, so this only asks the delegate whether publication would be accepted now,
/// without doing any work.
/// </summary>
internal bool IsCurrent => _tryPublish(static () => { });

internal bool TryPublish(Action publish) => _tryPublish(publish);
}

public sealed class FrameArrivedEventArgs : EventArgs
{
/// <summary>
/// The public constructor uses a default CaptureSessionSnapshot and a detection run generation of
/// 0.
/// </summary>
public FrameArrivedEventArgs(byte[] frameData, int width, int height, long timestampTicks, SoftwareBitmap? bitmap = null)
    : this(frameData, width, height, timestampTicks, bitmap, default)
{
}

internal FrameArrivedEventArgs(
    byte[] frameData,
    int width,
    int height,
    long timestampTicks,
    SoftwareBitmap? bitmap,
    SelvoNor.CoreLogic.CaptureSessionSnapshot captureSession,
    long detectionRunGeneration = 0)
{
    FrameData = frameData;
    Width = width;
    Height = height;
    TimestampTicks = timestampTicks;
    Bitmap = bitmap;
    CaptureSession = captureSession;
    DetectionRunGeneration = detectionRunGeneration;
}

public byte[] FrameData { get; }
public int Width { get; }
public int Height { get; }
public long TimestampTicks { get; }
public SoftwareBitmap? Bitmap { get; }
internal SelvoNor.CoreLogic.CaptureSessionSnapshot CaptureSession { get; }
internal long DetectionRunGeneration { get; }
}

public sealed class CaptureStateChangedEventArgs : EventArgs
{
public CaptureStateChangedEventArgs(bool isCapturing)
{
    IsCapturing = isCapturing;
}

public bool IsCapturing { get; }
}

public sealed class MFAudioDataEventArgs : EventArgs
{
public MFAudioDataEventArgs(byte[] data, int length, long audioSessionGeneration)
{
    Data = data;
    Length = length;
    AudioSessionGeneration = audioSessionGeneration;
}

public byte[] Data { get; }
public int Length { get; }
public long AudioSessionGeneration { get; }
}

/// <summary>
/// A snapshot read from CaptureService.CurrentDeliveredFrameEvidence; the phone video sink compares
/// its generation and activation sequence with the values it stored at start.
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
/// <summary>
/// BaselineFrameSequence is the frame sequence seen at registration, so a frame must come after it
/// to count. Completion is set to true when a frame satisfies the wait, and to false when the wait
/// is replaced or stopped.
/// </summary>
private sealed record DecodedFrameWait(
    long CaptureGeneration,
    long ActivationSequence,
    long BaselineFrameSequence,
    int ExpectedWidth,
    int ExpectedHeight,
    TaskCompletionSource<bool> Completion);

private readonly CaptureService _captureService;
/// <summary>
/// Only one wait is current; registering a new one completes the previous one with false.
/// </summary>
private DecodedFrameWait? _decodedFrameWait;
/// <summary>
/// Zero means no published owner; StartAsync and Stop reset it so waits begun in between get null.
/// </summary>
private long _captureGeneration;
private long _captureActivationSequence;
private int _expectedWidth;
private int _expectedHeight;

internal CaptureCorePhoneVideoSink(CaptureService captureService)
{
    _captureService = captureService;
    // The handler re-checks the current wait each time the service requests first native frame
    // presentation.
    _captureService.FirstNativeFramePresentationRequested += OnFirstNativeFramePresentationRequested;
}

public async Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken)
{
    // Fails any outstanding wait and clears the owner before starting, so a wait begun during
    // startup returns false instead of matching an older session.
    Interlocked.Exchange(ref _decodedFrameWait, null)?.Completion.TrySetResult(false);
    Volatile.Write(ref _captureGeneration, 0);
    Volatile.Write(ref _captureActivationSequence, 0);
    await _captureService.StartPhoneSourceAsync(width, height, fps, cancellationToken);
    cancellationToken.ThrowIfCancellationRequested();
    var frameEvidence = _captureService.CurrentDeliveredFrameEvidence;
    var generation = _captureService.DiagnosticCaptureGeneration;
    // Startup must leave a positive generation whose evidence belongs to it; otherwise the sink
    // stays without an owner and the caller gets an exception.
    if (generation <= 0 || frameEvidence.ActiveGeneration != generation)
    {
        throw new InvalidOperationException("Phone decoder owner was not published.");
    }

    // Publish the dimensions first and the owner last.
    Volatile.Write(ref _expectedWidth, width);
    Volatile.Write(ref _expectedHeight, height);
    Volatile.Write(ref _captureActivationSequence, frameEvidence.ActivationSequence);
    // Because the generation is written last, a reader that sees a non-zero generation also sees
    // the activation sequence and dimensions written before it.
    Volatile.Write(ref _captureGeneration, generation);
}

/// <summary>
/// Returns null when no owner is published or the current evidence comes from a different
/// generation or activation. Otherwise it snapshots the baseline frame sequence and the expected
/// size.
/// </summary>
private DecodedFrameWait? BeginDecodedFrameWait()
{
    var evidence = _captureService.CurrentDeliveredFrameEvidence;
    var generation = Volatile.Read(ref _captureGeneration);
    var activationSequence = Volatile.Read(ref _captureActivationSequence);
    if (generation <= 0 || evidence.ActiveGeneration != generation ||
        evidence.ActivationSequence != activationSequence)
    {
        return null;
    }

    var wait = new DecodedFrameWait(
        generation,
        activationSequence,
        evidence.CurrentFrameSequence,
        Volatile.Read(ref _expectedWidth),
        Volatile.Read(ref _expectedHeight),
        new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously));
    // Replacing the slot completes the older wait with false, so an earlier
    // WaitForDecodedFrameAsync call returns false.
    Interlocked.Exchange(ref _decodedFrameWait, wait)?.Completion.TrySetResult(false);

    // A frame published between capture and wait registration must be accepted even if its
    // frame-ready event happened before the event handler could observe this wait instance.
    if (IsSatisfiedByCurrentFrame(wait))
    {
        wait.Completion.TrySetResult(true);
    }

    return wait;
}

private void OnFirstNativeFramePresentationRequested(
    object? sender,
    CapturePresentationEventArgs<bool> presentation)
{
    _ = sender;
    // The check runs only if the publisher accepts the action; if TryPublish refuses, the wait is
    // left for the polling loop.
    presentation.TryPublish(() =>
    {
        var current = Volatile.Read(ref _decodedFrameWait);
        if (current is null || !IsSatisfiedByCurrentFrame(current))
        {
            return;
        }

        current.Completion.TrySetResult(true);
    });
}

/// <summary>
/// Both checks must pass: the generation-bound frame policy against the wait's baseline, and the
/// dimension policy against the expected width and height.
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
               presenterEligible: true,
               dimensionsCanonical: true);
}

/// <summary>
/// Returns true only if the wait completed with true, is still the current wait, and still matches
/// the current evidence. No owner, replacement, Stop or cancellation all give false.
/// </summary>
public async Task<bool> WaitForDecodedFrameAsync(CancellationToken cancellationToken)
{
    var wait = BeginDecodedFrameWait();
    if (wait is null)
    {
        return false;
    }

    try
    {
        while (!wait.Completion.Task.IsCompleted)
        {
            // Revalidate the generation/sequence join every 25 ms instead of
            // relying only on the frame-ready event.
            if (IsSatisfiedByCurrentFrame(wait))
            {
                wait.Completion.TrySetResult(true);
                break;
            }

            // Wakes on whichever comes first, completion or 25 ms. A cancelled delay does not
            // fault WhenAny, so the next line turns cancellation into the exception caught below.
            await Task.WhenAny(wait.Completion.Task, Task.Delay(25, cancellationToken)).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }

        // A false completion means the wait was replaced or stopped.
        if (!await wait.Completion.Task.ConfigureAwait(false))
        {
            return false;
        }
    }
    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
    {
        return false;
    }

    // Re-checks after completion, because a newer wait or Stop may have changed state since the
    // completion was set.
    return ReferenceEquals(wait, Volatile.Read(ref _decodedFrameWait)) && IsSatisfiedByCurrentFrame(wait);
}

/// <summary>
/// Pins the span for the native call; an empty span is passed as a null pointer with length 0. Any
/// non-zero native result throws, with the code in hexadecimal.
/// </summary>
public unsafe void SetConfiguration(ReadOnlySpan<byte> annexB)
{
    fixed (byte* ptr = annexB)
    {
        int result = CaptureCore.cc_phone_set_configuration(ptr, annexB.Length);
        if (result != 0)
        {
            throw new InvalidOperationException($"H.264 configuration rejected: 0x{result:X8}");
        }
    }
}

public unsafe void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame)
{
    fixed (byte* ptr = annexB)
    {
        // The key-frame flag crosses to native code as an int: 1 or 0.
        int result = CaptureCore.cc_phone_push_access_unit(
            ptr,
            annexB.Length,
            presentationTimestampUs,
            keyFrame ? 1 : 0);
        if (result != 0)
        {
            throw new InvalidOperationException($"H.264 access unit decode failed: 0x{result:X8}");
        }
    }
}

public void Stop()
{
    // Stop fails the current wait and clears the owner before asking the service to stop, so
    // pending waits return false first.
    Interlocked.Exchange(ref _decodedFrameWait, null)?.Completion.TrySetResult(false);
    Volatile.Write(ref _captureGeneration, 0);
    Volatile.Write(ref _captureActivationSequence, 0);
    _captureService.RequestPhoneSourceStop();
}
}

/// <summary>Phone audio source sink. Android mic/media audio is exclusive over standard capture/microphone.</summary>
internal sealed class CaptureCorePhoneAudioSink : IAndroidAudioSink
{
private readonly CaptureService _captureService;
/// <summary>
/// Serializes prepare, start, suspend and stop; PushPcm does not take it and relies only on the
/// flags.
/// </summary>
private readonly SemaphoreSlim _lifecycleGate = new(1, 1);
private AudioService? _audioService;
private int _sampleRate;
private int _bitsPerSample;
private int _channels;
/// <summary>
/// Starts at 1, so PCM is dropped until StartAsync finishes.
/// </summary>
private int _suspended = 1;
/// <summary>
/// Set to 1 once ownership is acquired and reset by StopAsync, so prepare runs its acquisition only
/// once per stop cycle.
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
        // Prepare leaves the sink suspended; if the steps below throw, PCM stays dropped and
        // ownership is kept until StopAsync.
        await PrepareForPhoneSourceCoreAsync(cancellationToken).ConfigureAwait(false);
        Volatile.Write(ref _sampleRate, sampleRate);
        Volatile.Write(ref _bitsPerSample, bitsPerSample);
        Volatile.Write(ref _channels, channels);

        if (_audioService is not null)
        {
            await _audioService.StartFromMFStreamAsync(sampleRate, bitsPerSample, channels, true).ConfigureAwait(false);
            if (!_audioService.IsEnabled || !_audioService.IsPhoneSourceOwner)
            {
                throw new InvalidOperationException("Phone Source audio graph did not become active.");
            }
        }

        // Cancellation after the audio graph starts still leaves the sink suspended.
        cancellationToken.ThrowIfCancellationRequested();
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
    // Empty input, an unprepared sink or a suspended sink drop the data without error.
    if (pcmS16Le.IsEmpty || Volatile.Read(ref _prepared) == 0 || Volatile.Read(ref _suspended) != 0)
    {
        return;
    }

    // Copies because the span cannot outlive this call, while the array is handed on.
    var copy = pcmS16Le.ToArray();
    var service = _audioService;
    // Checked again after the copy, so a suspend that lands meanwhile drops the data.
    if (Volatile.Read(ref _suspended) != 0)
    {
        return;
    }

    if (service is not null)
    {
        service.FeedMFAudioData(copy, 0, copy.Length, true);
        return;
    }

    // With no AudioService attached, falls back to the capture service using the format stored by
    // StartAsync.
    var sampleRate = Volatile.Read(ref _sampleRate);
    var bits = Volatile.Read(ref _bitsPerSample);
    var channels = Volatile.Read(ref _channels);
    // A zero sample rate means no format is stored yet or it was cleared by StopAsync, so the data
    // is dropped.
    if (sampleRate > 0 && Volatile.Read(ref _suspended) == 0)
    {
        _captureService.FeedExternalAudio(copy, copy.Length, sampleRate, bits, channels, 0L, false);
    }
}

public void Suspend()
{
    // Starts the suspension without waiting; failures are logged by ObserveLifecycleTask.
    ObserveLifecycleTask(SuspendAsync(), "suspend");
}

public async Task SuspendAsync()
{
    await _lifecycleGate.WaitAsync().ConfigureAwait(false);
    try
    {
        // Suspends before muting and stopping so concurrent PushPcm calls stop feeding. _prepared
        // stays 1, so a later StartAsync skips reacquiring ownership.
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

        // Clearing _prepared and the format means the next start must acquire ownership again.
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

private async Task PrepareForPhoneSourceCoreAsync(CancellationToken cancellationToken)
{
    // Already prepared: returns without touching the flags or ownership.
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

    // Clears any old format and suspends, so nothing is fed until StartAsync stores a new format.
    Volatile.Write(ref _sampleRate, 0);
    Volatile.Write(ref _bitsPerSample, 0);
    Volatile.Write(ref _channels, 0);
    Volatile.Write(ref _suspended, 1);
    Volatile.Write(ref _prepared, 1);
    Logger.Log("PhoneSource", "Isolated phone audio from standard capture/microphone routes");
}

/// <summary>
/// Tasks already finished successfully need nothing. Others are awaited in the background, so a
/// fault is logged rather than left unobserved.
/// </summary>
private static void ObserveLifecycleTask(Task task, string operation)
{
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
        // Cancellation is ignored; any other exception is logged with the operation name.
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
