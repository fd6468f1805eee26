/*
 * Release status in a registry: released, beta, deprecated or unsupported.
 */
namespace SelvoNor.Entitlement;

public enum RegistryStatus
{
    Released,
    Beta,
    Deprecated,
    Unsupported
}
