/*
 * Finds the first active trial membership grant not yet shown to an account and returns it as a
 * welcome gift. It also checks whether any hardware grant came from a source other than
 * store-promo or hw-convert. The key from ShownKey ties one account to one grant, and the caller's
 * alreadyShown lookup uses it to decide whether a gift repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public static class WelcomeGiftPolicy
{
    public static string ShownKey(string accountId, string grantId)
        => "WelcomeGift.v1." + accountId + "." + grantId;

    public static WelcomeGift? Pending(
        IEnumerable<WindowsMembershipSourceDetail> sources,
        string accountId,
        Func<string, bool> alreadyShown)
    {
        if (string.IsNullOrWhiteSpace(accountId)) return null;

        foreach (var source in sources)
        {
            if (source.Kind != WindowsMembershipSourceKind.Trial ||
                !source.IsActive ||
                source.ValidUntil is not { } expiry) continue;
            if (string.IsNullOrWhiteSpace(source.GrantId)) continue;
            if (alreadyShown(ShownKey(accountId, source.GrantId))) continue;

            // Days are rounded to the nearest whole day, and a missing start gives 0. Math.Max
            // below keeps an expiry earlier than the start at 0 rather than negative.
            var days = source.ValidFrom is { } start
                ? (int)Math.Round((expiry - start).TotalDays)
                : 0;
            return new WelcomeGift(source.GrantId, source.Tier, expiry, Math.Max(days, 0));
        }

        return null;
    }

    public static bool HasClaimedHardwareGift(
        IEnumerable<WindowsMembershipSourceDetail> sources) =>
        sources.Any(source =>
            source.Kind == WindowsMembershipSourceKind.Hardware &&
            !source.SourceId.StartsWith("store-promo:", StringComparison.Ordinal) &&
            !source.SourceId.StartsWith("hw-convert:", StringComparison.Ordinal));
}
