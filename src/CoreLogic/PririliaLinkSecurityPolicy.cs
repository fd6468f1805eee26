/*
 * Picks the Pririlia Link protocol from two explicit caller flags. It also decides whether a
 * failed attempt may be retried as Protocol 1, so no secure attempt is silently downgraded.
 */
namespace SelvoNor.CoreLogic;

public static class PririliaLinkSecurityNegotiationPolicy
{
    public static PririliaLinkProtocolVersion Select(bool hasSecureInvitation, bool explicitLegacyAction)
    {
        // If both flags are true or both are false, this throws, so exactly one mode must be
        // requested.
        if (hasSecureInvitation == explicitLegacyAction)
        {
            throw new InvalidOperationException("Choose exactly one explicit Pririlia Link security mode; automatic downgrade is forbidden.");
        }

        return hasSecureInvitation
            ? PririliaLinkProtocolVersion.SecureV2
            : PririliaLinkProtocolVersion.LegacyV1;
    }

    /// <summary>
    /// A failed SecureV2 attempt never allows a legacy retry.
    /// </summary>
    public static bool MayRetryAsLegacyAfterFailure(
        PririliaLinkProtocolVersion failedProtocol,
        bool newExplicitLegacyAction) =>
        failedProtocol == PririliaLinkProtocolVersion.SecureV2
            ? false
            : failedProtocol == PririliaLinkProtocolVersion.LegacyV1 && newExplicitLegacyAction;
}
