/*
 * How a purchase completed: unconfirmed, active now, or scheduled.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using SelvoNor.Helpers;

namespace SelvoNor.Entitlement;

public enum PurchaseCompletionOutcome
{
    Unconfirmed,
    Active,
    Scheduled
}
