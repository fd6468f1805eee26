using SelvoNor.CoreLogic;

namespace SelvoNor.Views;

/// <summary>
/// The tier comparison table's values. The quota rows read the same plan comparison the tier
/// overview shows (one source of the numbers); a quota the comparison does not carry shows "—".
/// </summary>
public partial class AccountCenterDialog
{
    private int TierLooks(WindowsMembershipTier tier) => ComparisonQuota("builtin_luts", tier);

    private int TierPictures(WindowsMembershipTier tier) => ComparisonQuota("studio_inputs", tier);

    private int TierScenes(WindowsMembershipTier tier) => ComparisonQuota("scenes", tier);

    private int TierReceivers(WindowsMembershipTier tier) => ComparisonQuota("link_receivers", tier);

    private int TierWorkstations(WindowsMembershipTier tier) => ComparisonQuota("active_workstations", tier);

    private int TierIngressSources(WindowsMembershipTier tier) => ComparisonQuota("link_ingress_sources", tier);

    /// <summary>The row's value for the tier, or -1 when the comparison has no such row.</summary>
    private int ComparisonQuota(string id, WindowsMembershipTier tier)
    {
        var quota = _viewModel.MembershipPlanComparison.Quotas.FirstOrDefault(row => row.Id == id);
        var index = (int)tier;
        return quota is not null && index < quota.Values.Count ? quota.Values[index] : -1;
    }

    /// <summary>The Free, Pro and Ultra cells of a quota row.</summary>
    private static string[] Quotas(Func<WindowsMembershipTier, int> value) =>
        new[] { WindowsMembershipTier.Free, WindowsMembershipTier.Pro, WindowsMembershipTier.Ultra }
            .Select(tier => value(tier) is var count and >= 0 ? count.ToString(System.Globalization.CultureInfo.InvariantCulture) : "—")
            .ToArray();

    /// <summary>A published feature's cell: included or not for the tier.</summary>
    private static string StatusText(WindowsPublishedMembershipFeature feature, WindowsMembershipTier tier, string yes, string no) =>
        feature.Included(tier) ? yes : no;
}
