/*
 * Kinds of verified entitlement change on link ingress; Downgrade is the only member.
 */
using System.Text.Json;

namespace SelvoNor.Entitlement;

public enum VerifiedLinkIngressEntitlementChangeKind
{
    Downgrade
}
