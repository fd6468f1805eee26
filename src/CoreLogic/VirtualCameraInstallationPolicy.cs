using System;
using System.IO;

namespace SelvoNor.CoreLogic;

internal static class VirtualCameraInstallationPolicy
{
    /// <summary>
    /// True only when HKLM points at the exact DLL owned by this installation.
    /// Callers pass the existing installed DLL as an internal seam; production
    /// callers use <see cref="File.Exists(string)"/>.
    /// </summary>
    internal static bool IsCurrentInstallationModule(
        string? registeredModule,
        string expectedModule,
        Func<string, bool>? fileExists = null)
    {
        // A blank registration or expectation never counts as a match.
        if (string.IsNullOrWhiteSpace(registeredModule)
            || string.IsNullOrWhiteSpace(expectedModule))
        {
            return false;
        }
        try
        {
            // Registry values may be quoted or contain variables such as %ProgramFiles%, so both
            // are normalized before comparison.
            var registered = Environment.ExpandEnvironmentVariables(
                registeredModule.Trim().Trim('"'));
            var expected = Path.GetFullPath(expectedModule);
            // Windows paths are case-insensitive, so "C:\App\Cam.dll" and "c:\app\cam.dll" match.
            if (!string.Equals(
                    Path.GetFullPath(registered),
                    expected,
                    StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // A matching path still fails when the DLL itself is gone from disk.
            return (fileExists ?? File.Exists)(expected);
        }
        catch (Exception)
        {
            // Any path or expansion error means the registration is not this install's.
            return false;
        }
    }
}

internal static class VirtualCameraPresentationPolicy
{
    /// <summary>
    /// Resolve user-facing virtual-camera presentation in one place.
    /// Failure must survive a reinstall until its explicit recovery action
    /// succeeds, and an in-flight reconnect remains active rather than Off.
    /// </summary>
    internal static VirtualCameraPresentationState Resolve(
        bool active,
        bool nativeOwnerReady,
        bool failed) =>
        failed ? VirtualCameraPresentationState.Failed
        : !active ? VirtualCameraPresentationState.Off
        : nativeOwnerReady ? VirtualCameraPresentationState.Ready
        : VirtualCameraPresentationState.Transitioning;
}
