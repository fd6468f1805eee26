/*
 * Immutable records describe a plan option and its optional registration trial, with ProPlanOption
 * nesting a RegistrationTrialPolicy that stays null unless supplied.
 */
using System;

namespace SelvoNor.Entitlement;

/// <summary>
/// StartEvent falls back to "registration" when a caller passes only the first three values.
/// </summary>
public sealed record RegistrationTrialPolicy(
    bool Enabled,
    int Days,
    string Revision,
    string StartEvent = "registration");

/// <summary>
/// Only the first seven values are required; both checkout flags default to false, Tier to "pro",
/// MembershipSchema to 1, and the remaining fields to null.
/// </summary>
public sealed record ProPlanOption(
    string Id,
    string Period,
    string DisplayPrice,
    string RegularPrice,
    int LimitedDiscountPercent,
    int? CycleSavingsPercent,
    bool Recommended,
    bool CheckoutAvailable = false,
    bool StoreCheckoutAvailable = false,
    RegistrationTrialPolicy? RegistrationTrialPolicy = null,
    DateTimeOffset? PromotionEndsAt = null,
    string Tier = "pro",
    int MembershipSchema = 1,
    string? PolicySha256 = null,
    int? PolicyRevision = null,
    string? CheckoutUnavailableReason = null,
    string? Currency = null,
    int? AmountMinor = null,
    string? PriceSource = null,
    int? PriceRevision = null,
    string? PriceSha256 = null,
    int? PricebookRevision = null,
    string? PricebookSha256 = null);
