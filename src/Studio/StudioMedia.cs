/*
 * Wraps one native local-video decoder handle behind async start, restart, seek, control, stop and
 * dispose calls, and also supplies localized studio window strings. Each of those calls holds one
 * semaphore, so native decoder commands never overlap. A running decoder must be stopped before
 * another start, and disposal marks the source closed before it retires the decoder.
 */
using SelvoNor.Helpers;

namespace SelvoNor.Studio;

internal static class StudioText
{
    /// <summary>
    /// Prefixes the id with the studio window's localization path before lookup; Cancel and Remove
    /// use shared common keys instead.
    /// </summary>
    internal static string Key(string id) =>
        L10n.L($"windows/studio/{id}");
    internal static string Title => Key("s_1c764ac539");
    internal static string Busy => Key("s_84cfbdb318");
    internal static string Failed => Key("s_025d1e2b8a");
    internal static string Cancel => L10n.L("common/cancel");
    internal static string Remove => L10n.L("common/delete");
    internal static string RemoveCollection => Key("remove_collection");
}
sealed class StudioVideoFileSource : IAsyncDisposable
{
    /// <summary>
    /// Held across each native call, including the awaited Task.Run, so only one decoder command
    /// runs at a time.
    /// </summary>
    readonly SemaphoreSlim _commands = new(1, 1);
    /// <summary>
    /// Zero means no decoder is owned; the native start call sets it through its out parameter, and
    /// it is cleared only after a successful stop.
    /// </summary>
    ulong _handle;
    bool _disposed;
    internal bool Closed => Volatile.Read(ref _disposed);
    internal Task StartAsync(string path, int source, ulong epoch) => StartAtAsync(
        path, source, epoch, new StudioVideoStatus { State = 1 }, false);
    internal Task RestartAtAsync(string path, int source, ulong epoch, StudioVideoStatus saved, bool loop) =>
        StartAtAsync(path, source, epoch, saved, loop);
    async Task StartAtAsync(string path, int source, ulong epoch, StudioVideoStatus saved, bool loop)
    {
        await _commands.WaitAsync();
        try
        {
            // Refuses to start over a live handle, so callers must await StopForQualityAsync
            // before RestartAtAsync; after disposal every start fails.
            if (_disposed || _handle != 0) throw new InvalidOperationException("Previous local video still owns its decoder.");
            var result = await Task.Run(() => StudioNative.cc_studio_video_start_at(
                path, source, epoch, saved.Position100ns, saved.State,
                loop ? 1 : 0, out _handle));
            if (result < 0) throw new InvalidOperationException("Local video could not restore its position.");
        }
        finally { _commands.Release(); }
    }
    /// <summary>
    /// Reads the handle without taking the semaphore; a zero handle or a failed native query yields
    /// a fallback status with State 4.
    /// </summary>
    internal StudioVideoStatus Status() => _handle != 0 &&
        StudioNative.cc_studio_video_status(_handle, out var status) >= 0
        ? status
        : new StudioVideoStatus { State = 4 };
    internal async Task StopForQualityAsync()
    {
        await _commands.WaitAsync();
        try
        {
            var handle = _handle;
            if (handle == 0) return;
            var result = await Task.Run(() => StudioNative.cc_studio_video_stop(handle));
            // On failure the handle is kept, so the source still owns the decoder and a later
            // start throws.
            if (result < 0) throw new InvalidOperationException("Local video decoder did not retire in time.");
            _handle = 0;
        }
        finally { _commands.Release(); }
    }
    internal async Task ControlAsync(int command, ulong epoch = 0, bool loop = false)
    {
        await _commands.WaitAsync();
        try
        {
            if (_disposed) return;
            var handle = _handle;
            var result = await Task.Run(() => StudioNative.cc_studio_video_control(
                handle, command, epoch, loop ? 1 : 0));
            if (result < 0) throw new InvalidOperationException("Local video command did not complete.");
        }
        finally { _commands.Release(); }
    }
    internal async Task SeekAsync(long position, ulong epoch)
    {
        // Checked before taking the lock: a negative position or a zero epoch is rejected.
        if (position < 0 || epoch == 0) throw new ArgumentOutOfRangeException(nameof(position));
        await _commands.WaitAsync();
        try
        {
            if (_disposed || _handle == 0) throw new ObjectDisposedException(nameof(StudioVideoFileSource));
            var handle = _handle;
            var result = await Task.Run(() => StudioNative.cc_studio_video_seek(
                handle, position, epoch));
            if (result < 0) throw new InvalidOperationException("Local video seek did not complete.");
        }
        finally { _commands.Release(); }
    }
    public async ValueTask DisposeAsync()
    {
        await _commands.WaitAsync();
        try
        {
            // Set first, so any command queued behind this one sees the source as closed even if
            // the stop below fails.
            _disposed = true;
            var handle = _handle;
            if (handle != 0)
            {
                var result = await Task.Run(() => StudioNative.cc_studio_video_stop(handle));
                // A failed stop leaves the handle nonzero, so the decoder stays owned and is not
                // released.
                if (result < 0)
                {
                    Logger.Log("Studio", "Local video retirement did not complete; decoder remains quarantined.");
                    return;
                }
                _handle = 0;
            }
        }
        finally { _commands.Release(); }
    }
}
