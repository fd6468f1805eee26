/*
 * Declares a video sink that takes frame size and rate on start, Annex B configuration, and
 * timestamped access units flagged as key frames or not.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Services;

public interface IAndroidVideoSink
{
    Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken);
    void SetConfiguration(ReadOnlySpan<byte> annexB);
    void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame);
    void Stop();

    /// <summary>
    /// By default this completes at once with false, without waiting.
    /// </summary>
    Task<bool> WaitForDecodedFrameAsync(CancellationToken cancellationToken)
        => Task.FromResult(false);
}
