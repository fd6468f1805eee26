/*
 * Decides when an update check should run and whether to show an update badge: automatic checks
 * run at most once per six-hour interval, manual checks always run, and a deprecated build never
 * shows the badge.
 */
using System;

namespace SelvoNor.CoreLogic;

public static class UpdateCheckPolicy
{
    public static readonly TimeSpan AutomaticCheckInterval = TimeSpan.FromHours(6);

    public static bool ShouldCheckAutomatically(
        bool automaticChecksEnabled,
        DateTimeOffset? lastAutomaticCheckUtc,
        DateTimeOffset nowUtc)
    {
        if (!automaticChecksEnabled) return false;
        return lastAutomaticCheckUtc is null
            || nowUtc - lastAutomaticCheckUtc.Value >= AutomaticCheckInterval;
    }

    public static bool ShouldCheckManually() => true;

    public static bool ShouldShowUpdateBadge(bool hasUpdate, bool forceUpdate, bool isDeprecated) =>
        !isDeprecated && (hasUpdate || forceUpdate);
}
