/*
 * Limits automatic update checks to one per six hours, always allows manual checks, and hides the
 * update badge for deprecated builds.
 */
namespace SelvoNor.CoreLogic;

public static class UpdateCheckPolicy
{
    public static readonly TimeSpan AutomaticCheckInterval = TimeSpan.FromHours(6);

    public static bool ShouldCheckAutomatically(bool automaticChecksEnabled, DateTimeOffset? lastAutomaticCheckUtc, DateTimeOffset nowUtc)
    {
        if (!automaticChecksEnabled)
        {
            return false;
        }
        // With no earlier automatic check the answer is true; the bound is inclusive, so exactly
        // six hours later qualifies.
        return !lastAutomaticCheckUtc.HasValue || nowUtc - lastAutomaticCheckUtc.Value >= AutomaticCheckInterval;
    }

    public static bool ShouldCheckManually() => true;

    public static bool ShouldShowUpdateBadge(bool hasUpdate, bool forceUpdate, bool isDeprecated) =>
        !isDeprecated && (hasUpdate || forceUpdate);
}
