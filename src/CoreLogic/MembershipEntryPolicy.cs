/*
 * Pure functions pick which membership entry points the client shows. OfferFor maps a tier to an
 * offer mode, and CanOfferPlan and WebsitePlanTiers then agree on that mode: UpgradeToUltra allows
 * only "ultra", ManageCurrent allows none, and any other mode allows "pro" and "ultra".
 */
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

public static class MembershipEntryPolicy
{
    public static RegistrationTrialEntry? TrialEntry(bool hasProMembership, bool signedIn)
    {
        // A Pro member gets no trial entry (null); otherwise signed-in users get Claim and
        // signed-out users get SignIn.
        return hasProMembership ? null : signedIn ? RegistrationTrialEntry.Claim : RegistrationTrialEntry.SignIn;
    }

    public static bool CanPurchase(bool catalogReady, bool checkoutAvailable, bool busy)
    {
        return catalogReady && checkoutAvailable && !busy;
    }

    public static MembershipOfferMode OfferFor(WindowsMembershipTier tier)
    {
        return tier switch
        {
            WindowsMembershipTier.Pro => MembershipOfferMode.UpgradeToUltra,
            WindowsMembershipTier.Ultra => MembershipOfferMode.ManageCurrent,
            _ => MembershipOfferMode.ChoosePlan
        };
    }

    public static bool CanOfferPlan(MembershipOfferMode mode, string tier)
    {
        // Tier matching is case-sensitive, so "Ultra" or a null tier gives false.
        return mode switch
        {
            MembershipOfferMode.UpgradeToUltra => string.Equals(tier, "ultra", System.StringComparison.Ordinal),
            MembershipOfferMode.ManageCurrent => false,
            _ => tier == "pro" || tier == "ultra"
        };
    }

    public static IReadOnlyList<string> WebsitePlanTiers(MembershipOfferMode mode)
    {
        return mode switch
        {
            MembershipOfferMode.UpgradeToUltra => ["ultra"],
            MembershipOfferMode.ManageCurrent => [],
            _ => ["pro", "ultra"]
        };
    }
}
