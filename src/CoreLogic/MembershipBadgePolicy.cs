namespace SelvoNor.CoreLogic;

/// <summary>
/// Separates business entitlement from the temporary Store/account conditions that determine
/// whether the client can present an Ultra member as Ultra, Pro, Trial, or Grace.
/// </summary>
public static class MembershipBadgePolicy
{
    /// <summary>
    /// Grace outranks Trial, so a granted member in grace never shows Trial even when the verified
    /// status says Trial; a null presentation yields Pro.
    /// </summary>
    public static MembershipBadgeKind Resolve(
        bool proGranted,
        WindowsMembershipPresentationStatus? verifiedPresentation,
        bool inGrace)
    {
        if (!proGranted)
        {
            return MembershipBadgeKind.Free;
        }
        if (inGrace)
        {
            return MembershipBadgeKind.Grace;
        }
        return verifiedPresentation == WindowsMembershipPresentationStatus.Trial
            ? MembershipBadgeKind.Trial
            : MembershipBadgeKind.Pro;
    }
}
