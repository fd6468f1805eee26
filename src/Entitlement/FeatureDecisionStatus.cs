/*
 * Enumerates feature decision outcomes: Granted, or one of four reasons it is not.
 */
namespace SelvoNor.Entitlement;

public enum FeatureDecisionStatus
{
    Granted,
    PlatformPolicyBlocked,
    Unsupported,
    NotEntitled,
    NotReady
}
