namespace SelvoNor.Studio;

/// <summary>
/// Plain stand-in for the Virtual Camera: the camera itself is a Windows 11 media source inside
/// the native capture_core.dll that the installer registers, and neither that source nor its
/// registration is available here. The stand-in reports the source unregistered and owns no
/// device, so every caller takes its "not registered" path; starting it fails.
/// </summary>
internal sealed class StudioVirtualCamera
{
    /// <summary>Reads one frame from the native producer into the buffer; returns its length or an error below zero.</summary>
    internal delegate int FrameReader(byte[] buffer, out long time);

    private readonly Func<bool> _admission;
    private readonly Func<string, int> _start;
    private readonly Func<int> _stop;
    private readonly FrameReader _read;

    /// <summary>Media sources of the virtual-camera kind exist from Windows 11 (build 22000).</summary>
    internal static bool IsSupported => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000);

    /// <summary>Whether this installation's media source is registered: never, in the stand-in.</summary>
    internal static bool IsRegisteredForCurrentInstallation => false;

    /// <summary>Whether a camera device is this app's own virtual camera: with nothing registered, none is.</summary>
    internal static bool IsOwnDevice(string? name) => false;

    internal StudioVirtualCamera(Func<bool> admission, Func<string, int> start, Func<int> stop, FrameReader read)
    {
        _admission = admission;
        _start = start;
        _stop = stop;
        _read = read;
    }

    internal bool IsPublishing => false;

    internal Task StartAsync() =>
        Task.FromException(new InvalidOperationException("The Virtual Camera media source is not registered."));

    internal Task StopAsync() => Task.CompletedTask;
}
