/*
 * Pairs an intent id with a return nonce as one immutable value record.
 */
namespace SelvoNor.CoreLogic;

public sealed record PurchaseCompletionCallback(string IntentId, string ReturnNonce);
