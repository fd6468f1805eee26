using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Windows.Media.Capture.Frames;

namespace SelvoNor.Services;

// Ownership helpers of the MediaCapture path: a reader that is disposed unless handed on, the
// gate that binds the frame reader to its capture session, and the commit of a started session.
public sealed partial class CaptureService
{
    private readonly object _phoneSourceDisposeGate = new();

    /// <summary>Marks the started MediaCapture session as the active backend.</summary>
    private void CommitMediaCaptureStart(CaptureSessionSnapshot captureSession)
    {
        _activeBackend = CaptureBackend.MediaCapture;
        CaptureStartedAt = DateTime.UtcNow;
        Logger.Log("Capture", $"MC: start committed generation={captureSession.Generation}");
    }

    /// <summary>Finalizes the DirectShow recording and replay owners that a stop took over.</summary>
    private static void FinalizeDirectShowTransferOwners(
        Func<string?>? recordingFinalization,
        Func<string?>? replayFinalization)
    {
        try { recordingFinalization?.Invoke(); }
        catch (Exception ex) { Logger.Error("Capture", ex, "DirectShow recording finalization failed"); }
        try { replayFinalization?.Invoke(); }
        catch (Exception ex) { Logger.Error("Capture", ex, "DirectShow replay finalization failed"); }
    }

    /// <summary>
    /// Holds a resource until <see cref="Transfer"/> hands it on; disposing the holder before
    /// that releases the resource.
    /// </summary>
    private sealed class PendingCaptureResource<T> : IDisposable where T : class
    {
        private readonly Action<T> _release;
        private T? _resource;

        public PendingCaptureResource(T resource, Action<T> release)
        {
            _resource = resource ?? throw new ArgumentNullException(nameof(resource));
            _release = release ?? throw new ArgumentNullException(nameof(release));
            Resource = resource;
        }

        public T Resource { get; }

        public T Transfer()
            => Interlocked.Exchange(ref _resource, null)
               ?? throw new InvalidOperationException("The resource was already handed on or released.");

        public void Dispose()
        {
            var resource = Interlocked.Exchange(ref _resource, null);
            if (resource is not null) _release(resource);
        }
    }
}

/// <summary>
/// Binds one frame source (a frame reader) to the capture session that started it. Frames of a
/// source publish only while it is the bound one for that session; unbinding stops them.
/// </summary>
internal sealed class CaptureFramePublicationGate<TSource> where TSource : class
{
    private readonly object _sync = new();
    private TSource? _source;
    private CaptureSessionSnapshot _captureSession;

    /// <summary>Binds the source and runs <paramref name="attach"/>; refused for a session older than the bound one.</summary>
    public bool TryBind(CaptureSessionSnapshot captureSession, TSource source, Action attach)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(attach);
        lock (_sync)
        {
            if (captureSession.Generation <= 0 ||
                (_source is not null && captureSession.Generation < _captureSession.Generation))
            {
                return false;
            }
            _source = source;
            _captureSession = captureSession;
            attach();
            return true;
        }
    }

    public bool TryPublish(TSource source, CaptureSessionSnapshot captureSession, Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        lock (_sync)
        {
            if (!ReferenceEquals(_source, source) || !_captureSession.Equals(captureSession))
            {
                return false;
            }
            publish();
            return true;
        }
    }

    /// <summary>Unbinds the source (when it is the bound one) and runs <paramref name="detach"/>.</summary>
    public void Unbind(TSource source, Action detach)
    {
        ArgumentNullException.ThrowIfNull(detach);
        lock (_sync)
        {
            if (ReferenceEquals(_source, source))
            {
                _source = null;
                _captureSession = default;
            }
            detach();
        }
    }
}

public sealed partial class CaptureService
{
    // IMFAttributes::SetUnknown: the 28th entry of the IMFAttributes vtable.
    private const int AttributesSetUnknownSlot = 27;

    /// <summary>
    /// Sets an IUnknown attribute (the DXGI device manager) on a native IMFAttributes store. A
    /// store without a native object (no Media Foundation here) is left as it is.
    /// </summary>
    private static unsafe void SetAttributeUnknown(nint attributes, Guid key, nint unknown)
    {
        if (attributes == 0 || unknown == 0) return;
        var setUnknown = (delegate* unmanaged[Stdcall]<nint, Guid*, nint, int>)
            (*(nint**)attributes)[AttributesSetUnknownSlot];
        int hr = setUnknown(attributes, &key, unknown);
        System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
    }

    /// <summary>The MF read thread must have exited before its reader is reused.</summary>
    private static class MFReadThreadQuiescenceGate
    {
        public static void RequireJoined(bool joined)
        {
            if (!joined)
            {
                throw new NativeRestartRequiredException("MF read thread did not exit within its join deadline");
            }
        }
    }
}

/// <summary>
/// Writes the state of the running native preview to a small JSON file, replacing the previous
/// one whole so that a reader never sees half a file.
/// </summary>
internal static class AtomicStateWriter
{
    private static readonly object Sync = new();

    internal static string NativePreviewStatePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SelvoNor",
        "native_preview_state.json");

    public static void WriteNativePreviewState(
        string deviceName,
        string devicePath,
        string deviceId,
        DateTime startedAtUtc,
        DateTime? firstFrameAtUtc)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(new
        {
            DeviceName = deviceName,
            DevicePath = devicePath,
            DeviceId = deviceId,
            StartedAtUtc = startedAtUtc,
            FirstFrameAtUtc = firstFrameAtUtc,
        });
        try
        {
            lock (Sync)
            {
                var path = NativePreviewStatePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                var temp = path + ".tmp";
                File.WriteAllText(temp, json);
                File.Move(temp, path, overwrite: true);
            }
        }
        catch (Exception ex)
        {
            Logger.Log("NativeCore", $"native preview state not written: {ex.Message}");
        }
    }
}

public sealed partial class CaptureService
{
    /// <summary>
    /// Subscribes the frame handler of a bound reader and records both, so that stop releases
    /// this reader and detaches this handler.
    /// </summary>
    private void AttachMCFrameReader(
        MediaFrameReader frameReader,
        Windows.Foundation.TypedEventHandler<MediaFrameReader, MediaFrameArrivedEventArgs> handler,
        CaptureSessionSnapshot captureSession)
    {
        frameReader.FrameArrived += handler;
        _mediaFrameArrivedHandler = handler;
        Volatile.Write(ref _frameReader, frameReader);
        Logger.Log("Capture", $"MC: reader attached generation={captureSession.Generation}");
    }
}
