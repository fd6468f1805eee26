using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Services;

/// <summary>
/// Receives the phone's PCM audio (signed 16-bit little-endian): started with the stream's format,
/// fed access by access, suspended between streams and stopped at the end.
/// </summary>
public interface IAndroidAudioSink
{
    Task StartAsync(int sampleRate, int bitsPerSample, int channels, CancellationToken cancellationToken);
    void PushPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs);
    void Suspend();

    /// <summary>Suspends the sink; the default runs Suspend, for sinks with nothing to wait on.</summary>
    Task SuspendAsync()
    {
        Suspend();
        return Task.CompletedTask;
    }
    void Stop();
}
