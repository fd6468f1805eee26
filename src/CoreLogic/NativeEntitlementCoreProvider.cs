/*
 * Classifies an entitlement change on link ingress, the action taken for each downgrade, and the
 * state of the downgrade plan.
 */
namespace SelvoNor.CoreLogic;

internal enum PririliaLinkIngressEntitlementChangeKind
{
    None,
    Downgrade,
    Expiry
}

internal enum PririliaLinkIngressDowngradeAction
{
    Keep,
    Retire,
    Pending
}

internal enum PririliaLinkIngressDowngradePlanState
{
    NotRequired,
    IgnoredUntrustedSignal,
    BlockedPoisoned,
    Ready,
    PendingRuntimeSafety
}
