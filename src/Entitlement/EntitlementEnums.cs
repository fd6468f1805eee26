/*
 * Three enums for account errors, regions and commercial tiers. Their first members
 * (RegionMismatch, Global, Free) are each the zero default.
 */
namespace SelvoNor.Entitlement;

public enum AccountErrorKind
{
    RegionMismatch,
    ReauthRequired,
    InvalidClient,
    InvalidRequest,
    TrialNotEligible,
    TrialAlreadyClaimed,
    TokenReused,
    ServerError,
    Network,
    Cancelled,
    Unknown
}

public enum AccountRegion
{
    Global,
    Cn
}

public enum CommercialTier
{
    Free,
    Pro
}
