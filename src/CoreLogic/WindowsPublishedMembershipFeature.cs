/*
 * Holds one published membership feature, with tier inclusion packed into a bit mask and
 * availability looked up by platform key.
 */
namespace SelvoNor.CoreLogic;

public sealed record WindowsPublishedMembershipFeature(
    string Id,
    string RowId,
    string NameZh,
    int TierBits,
    IReadOnlyList<int> Quota,
    IReadOnlyDictionary<string, string> Availability)
{
    public bool Included(WindowsMembershipTier tier)
    {
        // Bit n marks the tier with value n: TierBits 5 (binary 101) includes tiers 0 and 2 but
        // not 1.
        return (TierBits & (1 << (int)tier)) != 0;
    }

    public string Status(string platform)
    {
        return Availability.GetValueOrDefault(platform, "integration_required");
    }
}
