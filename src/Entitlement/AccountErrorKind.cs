/*
 * Account error kinds, from region and auth problems to network, cancellation and unknown.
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
