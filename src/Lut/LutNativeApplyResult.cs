namespace SelvoNor.Lut;

internal readonly record struct LutNativeApplyResult(
    LutNativeApplyStatus Status,
    int HResult = 0,
    ulong RendererEpoch = 0,
    ulong Generation = 0)
{
    /// <summary>
    /// Cleared counts as success alongside Applied.
    /// </summary>
    internal bool IsSuccess => Status is LutNativeApplyStatus.Applied or LutNativeApplyStatus.Cleared;
}
