namespace SelvoNor.CoreLogic;

/// <summary>
/// Ordered from weakest to strongest; the Smart preset compares tiers. Never and CombinedMax name the ends of that ladder: no enhancement, and the tier that runs SR and frame generation together at full quality.
/// </summary>
public enum GpuQualityTier
{
    Unsupported,
    Light,
    Balanced,
    Quality,
    Ultra,
    Never = Unsupported,
    CombinedMax = Ultra
}
