/*
 * Decides whether a USB/ADB hub target is current and, if so, projects it into a display name, a
 * directory state and a picture state.
 */
namespace SelvoNor.CoreLogic;

public sealed record PririliaLinkAdbHubTarget(long Revision, string Serial);

public sealed record PririliaLinkAdbHubProjection(
    PririliaLinkAdbHubTarget Target,
    string DisplayName,
    PririliaLinkDeviceDirectoryState State,
    PririliaLinkHubPictureState Picture);

public static class PririliaLinkPrimaryHubPolicy
{
    /// <summary>
    /// A retained primary may only be used while nothing runs or the running transport is
    /// PririliaLink.
    /// </summary>
    public static bool MayUseRetainedPrimary(bool running, string transport) =>
        !running || string.Equals(transport, "PririliaLink", StringComparison.Ordinal);

    /// <summary>
    /// All conditions must hold: running, a positive revision equal to the expected one, transport
    /// exactly "Usb", and a non-blank serial that ordinally equals the current one.
    /// </summary>
    public static bool IsCurrentAdb(PririliaLinkAdbHubTarget target, bool running, string transport, long revision, string? serial) =>
        running &&
        target.Revision > 0 &&
        target.Revision == revision &&
        string.Equals(transport, "Usb", StringComparison.Ordinal) &&
        !string.IsNullOrWhiteSpace(target.Serial) &&
        string.Equals(target.Serial, serial, StringComparison.Ordinal);

    public static PririliaLinkAdbHubProjection? ProjectAdb(
        bool running,
        string transport,
        long revision,
        string? serial,
        string? displayName,
        bool streaming,
        bool hasDecodedFrame)
    {
        if (string.IsNullOrWhiteSpace(serial)) return null;
        var target = new PririliaLinkAdbHubTarget(revision, serial);
        // The target is built from the same revision and serial, so this check comes down to
        // running, a revision above 0 and the "Usb" transport.
        if (!IsCurrentAdb(target, running, transport, revision, serial)) return null;
        // Streaming alone is not enough. Until a frame has been decoded, the hub shows Connecting
        // with a local preview.
        var live = streaming && hasDecodedFrame;
        // A blank display name falls back to the untrimmed serial.
        return new PririliaLinkAdbHubProjection(
            target,
            string.IsNullOrWhiteSpace(displayName) ? serial : displayName.Trim(),
            live ? PririliaLinkDeviceDirectoryState.Active : PririliaLinkDeviceDirectoryState.Connecting,
            live ? PririliaLinkHubPictureState.LivePririliaLinkAdb : PririliaLinkHubPictureState.LocalPreview);
    }
}
