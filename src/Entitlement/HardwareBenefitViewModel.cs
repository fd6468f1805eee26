/*
 * Kinds of hardware benefit and the result shown for a hardware claim.
 */
namespace SelvoNor.Entitlement;

public enum HardwareBenefitKind
{
    FreeBaseline,
    Permanent,
    None
}

public enum HardwareClaimDisplayResult
{
    Pending,
    VerifiedActiveSource,
    AlreadyRecorded
}
