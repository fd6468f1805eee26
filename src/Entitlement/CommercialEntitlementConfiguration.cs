/*
 * Turns an assembly metadata entry into a boolean enforcement switch.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SelvoNor.Entitlement;

public static class CommercialEntitlementConfiguration
{
    public static bool FromAssembly(Assembly assembly)
    {
        // The first attribute with this key wins; an absent key or a null value yields "false".
        string? value = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(item => item.Key == "PririliaCommercialEnforcement")?.Value ?? "false";
        if (!bool.TryParse(value, out bool enabled))
            throw new InvalidOperationException("PririliaCommercialEnforcement must be true or false");
        return enabled;
    }
}
