/*
 * Maps a sender quality choice to capture limits and gates Ultra, the only quality that needs Pro.
 * Effective falls back to Clear when Ultra is requested without both Pro membership and Ultra
 * support. The exception is when the caller allows the debug override and a debug build has the
 * debug variable set to "pro". Both environment flags are read again on every access, and each
 * needs an exact ordinal match.
 */
using System;

namespace SelvoNor.CoreLogic;

internal sealed record WindowsDesktopSenderQualitySettings(
    int MaximumWidth,
    int MaximumHeight,
    int FramesPerSecond,
    int Bitrate);

internal static class WindowsDesktopSenderQualityPolicy
{
    private const string UltraExperimentEnvironmentVariable =
        "PRIRILIA_WINDOWS_ULTRA_SENDER";

    public static bool IsUltraExperimentEnabled =>
        string.Equals(
            Environment.GetEnvironmentVariable(UltraExperimentEnvironmentVariable),
            "1",
            StringComparison.Ordinal);

    public static bool IsDebugQualityOverrideEnabled =>
        SelvoNor.Entitlements.EntitlementFoundation.IsDebugBuild &&
        Environment.GetEnvironmentVariable(
            SelvoNor.Entitlements.EntitlementFoundation.DebugEnvironmentVariable) == "pro";

    public static bool RequiresPro(WindowsDesktopSenderQuality quality) =>
        quality == WindowsDesktopSenderQuality.Ultra;

    public static WindowsDesktopSenderQuality Effective(
        WindowsDesktopSenderQuality requested,
        bool hasProMembership,
        bool ultraSupported = false,
        bool allowDebugOverride = false) =>
        RequiresPro(requested) &&
        !(hasProMembership && ultraSupported) &&
        !(allowDebugOverride && IsDebugQualityOverrideEnabled)
            ? WindowsDesktopSenderQuality.Clear
            : requested;

    /// <summary>
    /// Smooth gives 720p at 30 fps and 8 Mbps, and Ultra gives 1080p at 60 fps and 16 Mbps. Any
    /// other value, including Clear, gets 1080p at 60 fps and 10 Mbps.
    /// </summary>
    public static WindowsDesktopSenderQualitySettings Settings(
        WindowsDesktopSenderQuality quality) =>
        quality switch
        {
            WindowsDesktopSenderQuality.Smooth => new(
                MaximumWidth: 1280,
                MaximumHeight: 720,
                FramesPerSecond: 30,
                Bitrate: 8_000_000),
            WindowsDesktopSenderQuality.Ultra => new(
                MaximumWidth: 1920,
                MaximumHeight: 1080,
                FramesPerSecond: 60,
                Bitrate: 16_000_000),
            _ => new(
                MaximumWidth: 1920,
                MaximumHeight: 1080,
                FramesPerSecond: 60,
                Bitrate: 10_000_000)
        };
}
