/*
 * Defines the event-argument and token types that carry capture results: raw frame bytes with size
 * and timestamp, device errors tagged with a session generation, capture on/off state, and audio
 * buffers. Three of the types (frame-ready args, presentation args and the publication token) do
 * not publish anything themselves. They forward an action to a delegate given at construction and
 * return its bool result, so the code that raised them decides whether the publication is still
 * accepted.
 */
using System;
using Windows.Graphics.Imaging;

namespace SelvoNor.Services;

/// <summary>
/// Event args for new frame arrived.
/// </summary>
public sealed class FrameArrivedEventArgs : EventArgs
{
    /// <summary>
    /// The public constructor leaves the capture session at its default value and the detection
    /// generation at 0; only code inside the assembly can set them, through the internal
    /// constructor.
    /// </summary>
    public FrameArrivedEventArgs(byte[] frameData, int width, int height, long timestampTicks, SoftwareBitmap? bitmap = null)
        : this(frameData, width, height, timestampTicks, bitmap, default, 0)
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
        // The array reference is stored as passed, so later writes to that array by the caller
        // show through FrameData.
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

/// <summary>
/// Carries the session generation and device identity of a failed device; neither value is checked
/// here.
/// </summary>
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
/// Event args for capture state changed.
/// </summary>
public sealed class CaptureStateChangedEventArgs : EventArgs
{
    public CaptureStateChangedEventArgs(bool isCapturing)
    {
        IsCapturing = isCapturing;
    }

    public bool IsCapturing { get; }
}

public sealed class CaptureFrameReadyEventArgs : EventArgs
{
    private readonly Func<Action, bool> _tryPublish;

    internal CaptureFrameReadyEventArgs(SoftwareBitmap bitmap, Func<Action, bool> tryPublish)
    {
        // Both arguments are required, so a null fails when the args are built rather than when a
        // handler publishes.
        Bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
        _tryPublish = tryPublish ?? throw new ArgumentNullException(nameof(tryPublish));
    }

    public SoftwareBitmap Bitmap { get; }

    /// <summary>
    /// The result is whatever the supplied delegate returns; these args keep no record of whether
    /// publishing happened.
    /// </summary>
    public bool TryPublish(Action publish) => _tryPublish(publish);
}

internal sealed class CapturePresentationEventArgs<T> : EventArgs
{
    private readonly Func<Action, bool> _tryPublish;

    /// <summary>
    /// Value may be null or default for T; only the delegate is checked.
    /// </summary>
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
    /// Asks the delegate with an empty action, so the answer shows whether a publication would be
    /// accepted now without publishing anything.
    /// </summary>
    internal bool IsCurrent => _tryPublish(static () => { });
    internal bool TryPublish(Action publish) => _tryPublish(publish);
}

/// <summary>
/// Audio data event args for Media Foundation audio capture.
/// </summary>
public sealed class MFAudioDataEventArgs : EventArgs
{
    /// <summary>
    /// Length is kept separately from Data and is not checked against the array size here.
    /// </summary>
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
