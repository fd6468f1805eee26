/*
 * Platforms, kinds of creation reservation, and the status of a feature decision, where Granted is
 * zero.
 */
using System.Runtime.Versioning;

namespace SelvoNor.Entitlement;

public enum Platform
{
    Macos,
    Ipados,
    Android,
    Windows
}

public enum CreationReservationKind
{
    Workstation,
    LinkSender,
    LinkReceiver
}

public enum FeatureDecisionStatus
{
    Granted,
    PlatformPolicyBlocked,
    Unsupported,
    NotEntitled,
    NotReady
}
