using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// Names a capture device's brand from what is known of it (USB vendor and product names, the
/// device name, its path): Pririlia when any of them holds one of the companion brand tokens,
/// otherwise generic.
/// </summary>
public static class DeviceBrandResolver
{
    public static DeviceBrand Identify(params string?[] observed)
    {
        foreach (var value in observed)
        {
            if (string.IsNullOrEmpty(value)) continue;
            foreach (var token in CompanionEvaluator.BrandTokens)
            {
                if (value.Contains(token, StringComparison.OrdinalIgnoreCase)) return DeviceBrand.Pririlia;
            }
        }
        return DeviceBrand.Generic;
    }
}
