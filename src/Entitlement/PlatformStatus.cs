/*
 * Release status of a platform, including a platform policy block.
 */
namespace SelvoNor.Entitlement;

public enum PlatformStatus
{
    Released,
    Beta,
    Deprecated,
    Unsupported,
    PlatformPolicyBlocked
}
