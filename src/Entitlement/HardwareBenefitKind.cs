/*
 * Enumerates hardware benefit kinds; None is last, so the default value is FreeBaseline.
 */
namespace SelvoNor.Entitlement;

public enum HardwareBenefitKind
{
    FreeBaseline,
    Permanent,
    TempLicense,
    None
}
