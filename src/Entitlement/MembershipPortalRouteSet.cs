/*
 * Immutable value record holding three Uri addresses, compared by value.
 */
using System;

namespace SelvoNor.Entitlement;

public sealed record MembershipPortalRouteSet(Uri Membership, Uri Pro, Uri Activate);
