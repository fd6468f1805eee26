/*
 * Models one purchase intent as an immutable record, and derives from its status, provider and
 * transaction id whether a signed entitlement refresh or a purchase confirmation is allowed and
 * whether the intent is terminal. Static helpers classify status pairs for reversals and turn
 * lowercase status strings into the nested State enum.
 */
using System;

namespace SelvoNor.Entitlement;

public sealed record PurchaseIntentStatus(
    string IntentId,
    string AccountId,
    string Region,
    string PlanId,
    string Platform,
    string Environment,
    PurchaseIntentStatus.State Status,
    string TransactionId,
    string TransactionStatus,
    DateTimeOffset? ExpiresAt = null,
    int? PollAfterMilliseconds = null,
    string RequestTraceId = null,
    string IntentTraceId = null,
    string Provider = null,
    SignedPurchaseEntitlementReceipt EntitlementReceipt = null)
{
    /// <summary>
    /// These aliases return the same positional values under other names and hold no state of their
    /// own.
    /// </summary>
    public string IntentID => IntentId;
    public string AccountID => AccountId;
    public string PlanID => PlanId;
    public string TransactionID => TransactionId;
    public int? PollAfterMs => PollAfterMilliseconds;
    public State CurrentState => Status;
    public State Phase => Status;
    /// <summary>
    /// For woo-backed intents this narrows to Fulfilled only, because the refresh check admits Paid
    /// and Projected only for other providers.
    /// </summary>
    public bool CanConfirmPurchase => AllowsSignedEntitlementRefresh && Status is State.Paid or State.Projected or State.Fulfilled;
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a woo provider or woo transaction id passes only
    /// when Fulfilled, Refunded or Revoked, while any other provider, including a null Provider,
    /// passes in all five listed states.
    /// </summary>
    public bool AllowsSignedEntitlementRefresh =>
        (Provider != "woo_fixed_term" && !PurchaseFlight.IsWooTransactionId(TransactionId)
         || Status is State.Fulfilled or State.Refunded or State.Revoked)
        && Status is State.Paid or State.Projected or State.Fulfilled or State.Refunded or State.Revoked;
    public bool IsTerminalWithoutEntitlementRefresh => Status is State.Failed or State.Abandoned or State.Expired;
    public bool IsProvisionalExpiry => Status == State.Expired && TransactionId is null;
    public bool IsTerminal => IsTerminalWithoutEntitlementRefresh || Status is State.Refunded or State.Revoked;

    public static bool IsReversal(State state) => state is State.Refunded or State.Revoked;
    public static bool HasObservedReversal(State before, State after) => IsReversal(before) || IsReversal(after);
    /// <summary>
    /// True only when entering a reversal: Paid to Refunded gives true, but Refunded to Revoked
    /// gives false.
    /// </summary>
    public static bool RequiresSecondEntitlementRefresh(State before, State after) => !IsReversal(before) && IsReversal(after);

    public static bool TryParseState(string value, out State state)
    {
        // Unknown or null input yields Created with a false return, so the out value alone can't
        // tell a real Created from a failure; " PAID " parses to Paid.
        state = value?.Trim().ToLowerInvariant() switch
        {
            "created" => State.Created,
            "checkout_opened" => State.CheckoutOpened,
            "provider_pending" => State.ProviderPending,
            "paid" => State.Paid,
            "projected" => State.Projected,
            "fulfilled" => State.Fulfilled,
            "expired" => State.Expired,
            "abandoned" => State.Abandoned,
            "failed" => State.Failed,
            "refunded" => State.Refunded,
            "revoked" => State.Revoked,
            _ => State.Created,
        };
        return value?.Trim().ToLowerInvariant() is "created" or "expired" or "revoked"
                                                or "checkout_opened" or "provider_pending" or "paid"
                                                or "projected" or "fulfilled" or "abandoned"
                                                or "failed" or "refunded";
    }

    public enum State
    {
        Created, CheckoutOpened, ProviderPending, Paid, Projected,
        Fulfilled, Expired, Abandoned, Failed, Refunded, Revoked,
    }
}
