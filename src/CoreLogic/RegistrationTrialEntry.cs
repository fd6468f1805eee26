/*
 * How a trial registration begins: by signing in or by claiming.
 */
using SelvoNor.Entitlement;
using WinRT.Interop;

namespace SelvoNor.CoreLogic;

public enum RegistrationTrialEntry
{
    SignIn,
    Claim
}
