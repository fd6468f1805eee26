using SelvoNor.Models;
using SelvoNor.Services;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Maps live phone-source status to the panel a new tab opens on.
/// </summary>
public static class PhoneSourceEntryPolicy
{
    public static PhoneSourceEntryState Resolve(AndroidPhoneSourceStatus status, bool directorMode)
    {
        // Director mode wins before state and transport are read. Even a streaming or errored
        // phone shows AddSource.
        if (directorMode) return PhoneSourceEntryState.AddSource;
        // This is checked before transport, so an Error with transport None still shows the error
        // banner rather than Idle.
        if (status.State == AndroidPhoneSourceState.Error) return PhoneSourceEntryState.Error;
        if (status.Transport == AndroidPhoneSourceTransport.None) return PhoneSourceEntryState.Idle;

        // Offline, Configured, Pausing, Stopping, Paused and any later-added state land on Idle.
        return status.State switch
        {
            AndroidPhoneSourceState.Streaming => PhoneSourceEntryState.Connected,
            AndroidPhoneSourceState.Connecting or AndroidPhoneSourceState.Bootstrapping => PhoneSourceEntryState.Connecting,
            AndroidPhoneSourceState.WaitingForVideo => PhoneSourceEntryState.WaitingForVideo,
            _ => PhoneSourceEntryState.Idle
        };
    }
}

/// <summary>
/// Decides whether an asynchronous "stop the phone path" request still owns the
/// current generation and is allowed to touch the published Android source.
/// A missing (non-positive) or stale owner generation is rejected.
/// </summary>
public static class PhoneSourceStopOwnership
{
    public static PhoneSourceStopDisposition Decide(
        long expectedOwnerGeneration,
        long currentOwnerGeneration,
        bool isPhoneSourceBackend)
    {
        // A non-positive expected generation is refused even if the current generation is also
        // non-positive. So 0 against 0 is StaleOwner, not a match.
        if (expectedOwnerGeneration <= 0 || expectedOwnerGeneration != currentOwnerGeneration)
        {
            return PhoneSourceStopDisposition.StaleOwner;
        }

        // This is reached only when the generations match exactly and are positive.
        return isPhoneSourceBackend
            ? PhoneSourceStopDisposition.StopPublishedPhoneSource
            : PhoneSourceStopDisposition.RetireOwnerOnly;
    }

    /// <summary>
    /// Returns the larger of the two generations, so a newer request is never replaced by an older
    /// or ownerless one (0). Equal values return the existing one.
    /// </summary>
    public static long PreferNewestDeferredOwner(long existingOwnerGeneration, long requestedOwnerGeneration)
    {
        return requestedOwnerGeneration > existingOwnerGeneration
            ? requestedOwnerGeneration
            : existingOwnerGeneration;
    }
}

/// <summary>
/// Pure claim-ownership record for a planner-asked capture launch.
/// </summary>
public sealed record PlannedCaptureLaunchClaim(
    string RequestId,
    int TargetTier,
    MediaFormat Format);

/// <summary>
/// Outcome of publishing a planner-asked capture launch claim.
/// </summary>
public readonly record struct PlannedCaptureLaunchClaimResult(
    PlannedCaptureLaunchClaimStatus Status,
    PlannedCaptureLaunchClaim? Claim = null);

/// <summary>
/// Bundles the fields that describe a planner-asked capture launch: the request id,
/// the device, the target tier and the selected format.
/// </summary>
public sealed record PlannedCaptureLaunchRequest(
    string RequestId,
    CaptureDeviceIdentity DeviceIdentity,
    string VidPid,
    int TargetTier,
    int SourceProcessId,
    int HopCount,
    int SelectedWidth,
    int SelectedHeight,
    double SelectedFps,
    string SelectedPixelFormat);
