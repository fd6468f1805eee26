/*
 * Decides whether a registered virtual-camera module is the current installation's module, and
 * maps status flags onto a presentation state.
 */
using System;
using System.IO;

namespace SelvoNor.CoreLogic;

internal static class VirtualCameraInstallationPolicy
{
    internal static bool IsCurrentInstallationModule(string? registeredModule, string? expectedModule, Func<string, bool>? fileExists = null)
    {
        if (string.IsNullOrWhiteSpace(registeredModule) || string.IsNullOrWhiteSpace(expectedModule))
            return false;
        try
        {
            // Quotes and spaces are stripped and environment variables expanded, then both paths
            // are normalized and compared case-insensitively. The fileExists parameter lets
            // callers replace the disk check.
            string registered = Environment.ExpandEnvironmentVariables(registeredModule.Trim().Trim('"'));
            string expected = Path.GetFullPath(expectedModule);
            if (!string.Equals(Path.GetFullPath(registered), expected, StringComparison.OrdinalIgnoreCase))
                return false;
            Func<string, bool> exists = fileExists ?? File.Exists;
            return exists(expected);
        }
        catch (Exception)
        {
            // Path errors such as invalid characters count as no match.
            return false;
        }
    }
}

internal static class VirtualCameraPresentationPolicy
{
    internal static VirtualCameraPresentationState Resolve(bool active, bool nativeOwnerReady, bool failed)
    {
        // Failure takes precedence over an inactive state, and readiness matters only while
        // active.
        if (failed)
            return VirtualCameraPresentationState.Failed;
        if (!active)
            return VirtualCameraPresentationState.Off;
        if (nativeOwnerReady)
            return VirtualCameraPresentationState.Ready;
        return VirtualCameraPresentationState.Transitioning;
    }
}
