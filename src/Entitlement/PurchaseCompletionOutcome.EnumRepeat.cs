/*
 * How a purchase completed: unconfirmed, active now, or scheduled.
 */
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace SelvoNor.Entitlement;

public enum PurchaseCompletionOutcome
{
    Unconfirmed,
    Active,
    Scheduled
}
