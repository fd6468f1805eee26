namespace SelvoNor.CoreLogic;

/// <summary>One perk cell of the account center: unlocked now, the tier that unlocks it, and
/// whether the free tier already includes a baseline of it.</summary>
public readonly record struct AccountPerkCell(bool Unlocked, WindowsMembershipTier RequiredTier, bool BaselineIncluded);

/// <summary>
/// The account center's four perk cells, in the order the dialog reads them: 4K enhancement,
/// colour LUTs, AI highlights, link director.
/// </summary>
public static class AccountPerkCellsPolicy
{
    public static IReadOnlyList<AccountPerkCell> Resolve(
        Func<WindowsMembershipFeature, bool> canUseFeature,
        bool enhancementUnlocked,
        bool highlightUnlocked)
    {
        var enhanceTier = WindowsMembershipPlanComparison.FallbackMinimumTier("image.enhancement");
        var lutTier = WindowsMembershipLabels.RequiredTier(WindowsMembershipFeature.BuiltinLut);
        var highlightTier = WindowsMembershipLabels.RequiredTier(WindowsMembershipFeature.Highlight);
        var linkTier = WindowsMembershipLabels.RequiredTier(WindowsMembershipFeature.LinkBasic);
        return
        [
            new(enhancementUnlocked, enhanceTier, enhanceTier == WindowsMembershipTier.Free),
            // Some built-in looks are free, so the free tier always has a baseline of LUTs.
            new(canUseFeature(WindowsMembershipFeature.BuiltinLut), lutTier, true),
            new(highlightUnlocked, highlightTier, highlightTier == WindowsMembershipTier.Free),
            new(canUseFeature(WindowsMembershipFeature.LinkBasic), linkTier, linkTier == WindowsMembershipTier.Free),
        ];
    }
}
