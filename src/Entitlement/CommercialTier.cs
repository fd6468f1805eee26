/*
 * The two commercial tiers, with Free as the zero default.
 */
namespace SelvoNor.Entitlement;

public enum CommercialTier
{
    Free,
    Pro
}
