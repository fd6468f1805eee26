/*
 * Immutable value record holding a welcome gift's grant id, tier, expiry and day count.
 */
using System;

namespace SelvoNor.CoreLogic;

public sealed record WelcomeGift(
    string GrantId,
    WindowsMembershipTier Tier,
    DateTimeOffset ValidUntil,
    int Days);
