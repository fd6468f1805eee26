/*
 * Declares an entitlement change kind whose only member is Downgrade, and a log contract that
 * exposes applied event IDs and appends downgrade events.
 */
using System.Security.Cryptography;

namespace SelvoNor.Entitlement;

public enum VerifiedLinkIngressEntitlementChangeKind
{
    Downgrade
}

public interface IDowngradeEventLog
{
    IReadOnlyCollection<string> AppliedEventIds { get; }

    void Append(IReadOnlyList<SelvoNor.CoreLogic.DowngradeEvent> events);
}
