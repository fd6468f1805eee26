/*
 * Keeps a web store return pending until sync succeeds with Pro present; if Pro already existed,
 * the after timestamp must be strictly later.
 */
using System;

namespace SelvoNor.CoreLogic;

public static class WebStoreReturnPolicy
{
    public static bool ShouldKeepPending(bool synced, bool hadPro, DateTimeOffset? before, bool hasPro, DateTimeOffset? after)
    {
        if (!synced || !hasPro)
            return true;
        if (!hadPro)
            return false;
        if (after is not { } afterValue)
            return true;
        if (before is not { } beforeValue)
            return false;
        return !(afterValue > beforeValue);
    }
}
