/*
 * Forwards a link stream's video configuration, access units and PCM to at most one attached video
 * sink and an optional audio sink. The latest video format, audio format and configuration are
 * remembered even with no sink attached, so a later AttachAsync can start the sink at once. All
 * shared fields change under one lock, while sink calls run outside it. A size change restarts the
 * attached video sink on a background task, and configuration and access units are held back until
 * it finishes. A failing video sink ends the attachment through End, which raises Ended.
 */
using System;

namespace SelvoNor.Services;

// Gates the link stream into the mirror sinks: wait for a key frame after
// attach or format change, configuration before access units, single attached owner.
internal sealed class LinkMirrorTee
{
    internal enum EndReason { Requested, SourceEnded, Failed }

    private readonly object _gate = new();
    private IAndroidVideoSink? _video;
    private IAndroidAudioSink? _audio;
    private bool _waitKeyFrame;
    private bool _restarting;
    private (int width, int height, double fps) _videoFormat;
    private (int sampleRate, int bits, int channels) _audioFormat;
    private byte[]? _lastConfiguration;

    internal Action<string>? Log { get; set; }
    internal event Action<EndReason>? Ended;

    internal bool IsActive { get { lock (_gate) return _video != null; } }

    /// <summary>
    /// Same test AttachAsync makes before starting sinks.
    /// </summary>
    internal bool CanAttach { get { lock (_gate) return _videoFormat.width > 0 && _videoFormat.height > 0 && _lastConfiguration is { Length: > 0 }; } }

    internal async Task AttachAsync(IAndroidVideoSink video, IAndroidAudioSink? audio, CancellationToken cancellationToken)
    {
        (int width, int height, double fps) format;
        byte[]? config;
        (int, int, int) audioFormat;
        // Only a snapshot is taken here; the sinks are started outside the lock so stream
        // callbacks are not blocked behind StartAsync.
        lock (_gate)
        {
            if (_video != null) throw new InvalidOperationException("Link mirror already attached.");
            format = _videoFormat;
            config = _lastConfiguration;
            audioFormat = _audioFormat;
        }
        // OnVideoFormat clears the stored configuration, so a configuration must have arrived
        // after the latest format.
        if (format.width <= 0 || config == null || config.Length == 0) throw new InvalidOperationException("Link stream format is not known yet.");
        await video.StartAsync(format.width, format.height, format.fps, cancellationToken);
        video.SetConfiguration(config);
        if (audio != null && audioFormat.Item1 > 0)
        {
            try { await audio.StartAsync(audioFormat.Item1, audioFormat.Item2, audioFormat.Item3, cancellationToken); }
            catch (Exception ex)
            {
                // Video was already accepted; a refused audio sink must not fail the attach.
                Log?.Invoke("audio start failed: " + ex.GetType().Name);
                audio = null;
            }
        }
        lock (_gate)
        {
            _video = video;
            _audio = audio;
            // Access units are dropped until the next key frame, since the decoder cannot start
            // mid-group.
            _waitKeyFrame = true;
        }
        Log?.Invoke($"attached {format.width}x{format.height}@{format.fps:F1} audio={audio != null}");
    }

    internal void End(EndReason reason)
    {
        lock (_gate)
        {
            // A second call finds no sink and returns, so Ended fires once per attachment.
            if (_video == null) return;
            _video = null;
            _audio = null;
        }
        Log?.Invoke($"ended reason={reason}");
        // A throwing handler is logged rather than propagated into the stream callback that
        // triggered the end.
        try { Ended?.Invoke(reason); } catch (Exception ex) { Log?.Invoke("Ended handler failed: " + ex.Message); }
    }

    internal void OnVideoFormat(int width, int height, double fps)
    {
        IAndroidVideoSink? restart;
        lock (_gate)
        {
            // A change of fps alone does not restart the sink, but it still discards the
            // configuration and waits for a key frame.
            var changed = _videoFormat.width != width || _videoFormat.height != height;
            _videoFormat = (width, height, fps);
            _lastConfiguration = null;
            // Restart the sink off this thread without waiting on the sender.
            restart = changed && _video != null && !_restarting ? _video : null;
            if (_video != null) _waitKeyFrame = true;
            if (restart != null) _restarting = true;
        }
        if (restart == null) return;
        // Example: a restart begins at 1280x720 and the format moves to 1920x1080 during
        // StartAsync; the inner loop sees the new size, breaks out, and the sink starts again at
        // 1920x1080. The loop stops once the sink is detached or replaced.
        _ = Task.Run(async () =>
        {
            var format = (width, height, fps);
            try
            {
                while (true)
                {
                    await restart.StartAsync(format.width, format.height, format.fps, CancellationToken.None);
                    // After each start, push the stored configuration and start again if the size moved on.
                    byte[]? pushed = null;
                    while (true)
                    {
                        byte[]? config;
                        lock (_gate)
                        {
                            if (_video != restart) { _restarting = false; return; }
                            if (_videoFormat.width != format.width || _videoFormat.height != format.height) { format = _videoFormat; break; }
                            // Reference comparison: when the latest configuration array is the one
                            // just pushed, or none has arrived and pushed is still null, nothing
                            // is left to deliver and the restart ends.
                            if (_lastConfiguration == pushed) { _restarting = false; return; }
                            config = _lastConfiguration;
                        }
                        if (config != null) restart.SetConfiguration(config);
                        pushed = config;
                    }
                }
            }
            catch (Exception ex) { Log?.Invoke("restart failed: " + ex.GetType().Name); lock (_gate) _restarting = false; End(EndReason.Failed); }
        });
    }

    internal void OnConfiguration(ReadOnlySpan<byte> annexB)
    {
        IAndroidVideoSink? video;
        lock (_gate)
        {
            _lastConfiguration = annexB.ToArray();
            // During a restart the configuration is only stored; the restart loop pushes it once
            // the sink is up.
            video = _restarting ? null : _video;
        }
        if (video == null) return;
        try { video.SetConfiguration(annexB); }
        catch (Exception ex) { Log?.Invoke("config rejected: " + ex.Message); End(EndReason.Failed); }
    }

    internal void OnAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame)
    {
        IAndroidVideoSink? video;
        lock (_gate)
        {
            if (_video == null || _restarting) return;
            // The flag stays set until a key frame gets through, after which every later unit
            // passes.
            if (_waitKeyFrame && !keyFrame) return;
            _waitKeyFrame = false;
            video = _video;
        }
        try { video.PushAccessUnit(annexB, presentationTimestampUs, keyFrame); }
        catch (Exception ex) { Log?.Invoke("access unit rejected: " + ex.Message); End(EndReason.Failed); }
    }

    internal void OnAudioFormat(int sampleRate, int bitsPerSample, int channels)
    {
        IAndroidAudioSink? audio;
        lock (_gate)
        {
            _audioFormat = (sampleRate, bitsPerSample, channels);
            audio = _audio;
        }
        if (audio == null) return;
        // The audio sink is restarted on every audio format report, even an unchanged one, without
        // waiting on the caller.
        _ = Task.Run(async () =>
        {
            try { await audio.StartAsync(sampleRate, bitsPerSample, channels, CancellationToken.None); }
            catch (Exception ex) { Log?.Invoke("audio restart failed: " + ex.GetType().Name); }
        });
    }

    internal void OnPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs)
    {
        IAndroidAudioSink? audio;
        lock (_gate) audio = _audio;
        if (audio == null) return;
        try { audio.PushPcm(pcmS16Le, presentationTimestampUs); }
        catch (Exception ex)
        {
            Log?.Invoke("pcm rejected: " + ex.Message);
            // Only audio is dropped; video keeps flowing and Ended is not raised.
            lock (_gate) _audio = null; // stop paying for a dead sink
        }
    }
}
