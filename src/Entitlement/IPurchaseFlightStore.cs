/*
 * Declares the store that saves, loads and clears a purchase flight and its creation attempt;
 * ClearMatchingIntentId defaults to Clear(intentId).
 */
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

public interface IPurchaseFlightStore
{
    bool Save(PurchaseFlight flight);
    bool SaveCreationAttempt(PurchaseCreationAttempt attempt);
    PurchaseFlightRead ReadForCheckout();
    PurchaseFlight Load();
    PurchaseCreationAttempt LoadCreationAttempt();
    bool Clear(string intentId);
    bool Clear();
    bool ClearMatchingIntentId(string intentId) => Clear(intentId);
}
