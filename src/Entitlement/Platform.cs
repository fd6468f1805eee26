/*
 * Enumerates target platforms and two status scales; PlatformStatus adds PlatformPolicyBlocked to
 * the four RegistryStatus values.
 */
namespace SelvoNor.Entitlement;

public enum Platform
{
    Macos,
    Ipados,
    Android,
    Windows
}

public enum PlatformStatus
{
    Released,
    Beta,
    Deprecated,
    Unsupported,
    PlatformPolicyBlocked
}

public enum RegistryStatus
{
    Released,
    Beta,
    Deprecated,
    Unsupported
}
