/*
 * Derives hub connection indicators and admission checks from directory state, connection metrics
 * and tier limits. Project hides every indicator outside the interrupted, connecting and active
 * states. Otherwise it combines security mode and session stage into security and picture states.
 */
using System;

namespace SelvoNor.CoreLogic;

public sealed record PririliaLinkHubHealthSnapshot(
    PririliaLinkHubSecurityState Security,
    PririliaLinkHubPictureState Picture,
    PririliaLinkHubAudioSignal Audio);

public static class PririliaLinkHubStatusPolicy
{
    /// <summary>
    /// A negative used count is treated as zero, and a limit of zero or less blocks every new
    /// device; for example, used 2 with limit 3 allows one more.
    /// </summary>
    public static bool CanConnectNewDevice(int used, int limit, bool admissionPoisoned) =>
        !admissionPoisoned && limit > 0 && Math.Max(0, used) < limit;

    /// <summary>
    /// True only when the signed limit is below the tier's ingress allowance; an equal or larger
    /// signed limit needs no refresh.
    /// </summary>
    public static bool NeedsEntitlementRefresh(WindowsMembershipTier tier, int signedLimit) =>
        signedLimit < WindowsCreationAllowance.LinkIngressLimit(tier);

    public static PririliaLinkHubHealthSnapshot Project(
        PririliaLinkDeviceDirectoryState directoryState,
        PririliaLinkConnectionSnapshot? metrics,
        PririliaLinkHubAudioSignal audio)
    {
        // States other than Interrupted, Connecting or Active hide every indicator.
        if (directoryState is not (PririliaLinkDeviceDirectoryState.Interrupted or PririliaLinkDeviceDirectoryState.Connecting or PririliaLinkDeviceDirectoryState.Active))
            return new(PririliaLinkHubSecurityState.Hidden, PririliaLinkHubPictureState.Hidden, PririliaLinkHubAudioSignal.Unknown);
        // Interrupted shows only the interrupted picture state; the audio argument reaches the
        // result only for Connecting and Active.
        if (directoryState == PririliaLinkDeviceDirectoryState.Interrupted)
            return new(PririliaLinkHubSecurityState.Hidden, PririliaLinkHubPictureState.Interrupted, PririliaLinkHubAudioSignal.Unknown);

        // Pinned TLS 1.3 reports Encrypted from AwaitingMedia onward and Securing before that. Any
        // other mode shows Compatibility while connected and is hidden otherwise.
        PririliaLinkHubSecurityState security = metrics is null ? PririliaLinkHubSecurityState.Hidden :
            metrics.SecurityMode == PririliaLinkSecurityMode.Tls13Pinned
                ? metrics.Stage is PririliaLinkSessionStage.AwaitingMedia or PririliaLinkSessionStage.Streaming
                    ? PririliaLinkHubSecurityState.Encrypted
                    : PririliaLinkHubSecurityState.Securing
                : metrics.Connected ? PririliaLinkHubSecurityState.Compatibility : PririliaLinkHubSecurityState.Hidden;
        // Null metrics or an unlisted stage fall through to Connecting, while Closed and Failed
        // both show Interrupted.
        PririliaLinkHubPictureState picture = metrics?.Stage switch
        {
            PririliaLinkSessionStage.Securing => PririliaLinkHubPictureState.Securing,
            PririliaLinkSessionStage.Authenticating => PririliaLinkHubPictureState.Authenticating,
            PririliaLinkSessionStage.AwaitingMedia => PririliaLinkHubPictureState.WaitingForFirstFrame,
            PririliaLinkSessionStage.Streaming => PririliaLinkHubPictureState.Streaming,
            PririliaLinkSessionStage.Closed or PririliaLinkSessionStage.Failed => PririliaLinkHubPictureState.Interrupted,
            _ => PririliaLinkHubPictureState.Connecting
        };
        return new(security, picture, audio);
    }
}
