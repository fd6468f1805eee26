/*
 * Fixes the string values reported in telemetry for device class, update-check outcome and audio
 * state, and picks which value applies from device and audio flags. UpdateCheckResults holds the
 * three update-check strings for ordinal, case-sensitive membership tests.
 */
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

internal static class TelemetryWireContract
{
    internal const string DeviceClassCaptureCard = "capture_card";
    internal const string DeviceClassCamera = "camera";
    internal const string DeviceClassVirtualCamera = "virtual_camera";
    internal const string UpdateCheckUpToDate = "up_to_date";
    internal const string UpdateCheckAvailable = "available";
    internal const string UpdateCheckFailed = "check_failed";
    internal const string AudioReady = "ready";
    internal const string AudioSilentInput = "silent_input";
    internal const string AudioMutedByUser = "muted_by_user";
    internal const string AudioStartFailed = "start_failed";
    internal const string AudioUnknown = "unknown";
    internal const int AudioStateCheckDelayMs = 10_000;
    internal const float AudioLevelThreshold = 0.001f;

    /// <summary>
    /// A device flagged as both a capture card and a virtual camera reports capture_card.
    /// </summary>
    internal static string DeviceClass(bool isCaptureCard, bool isVirtualCamera) =>
        isCaptureCard ? DeviceClassCaptureCard :
        isVirtualCamera ? DeviceClassVirtualCamera :
        DeviceClassCamera;

    internal static string ResolveAudioState(
        bool audioReady,
        bool passthroughEnabled,
        bool muted,
        bool rebootRequired,
        bool levelAvailable)
    {
        // Checked in priority order: a user mute or disabled passthrough wins even when audio is
        // ready, then readiness, then a required reboot as a start failure; otherwise an available
        // level means silent input and no level means unknown.
        if (!passthroughEnabled || muted) return AudioMutedByUser;
        if (audioReady) return AudioReady;
        if (rebootRequired) return AudioStartFailed;
        return levelAvailable ? AudioSilentInput : AudioUnknown;
    }

    internal static readonly IReadOnlySet<string> UpdateCheckResults =
        new HashSet<string>(StringComparer.Ordinal)
        {
            UpdateCheckUpToDate,
            UpdateCheckAvailable,
            UpdateCheckFailed,
        };
}
