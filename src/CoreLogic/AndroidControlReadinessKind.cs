/*
 * Four readiness outcomes; Inconclusive is zero, so an unset value reads as Inconclusive.
 */
namespace SelvoNor.CoreLogic;

public enum AndroidControlReadinessKind
{
    Inconclusive,
    Ready,
    Unauthorized,
    InjectionBlocked
}
