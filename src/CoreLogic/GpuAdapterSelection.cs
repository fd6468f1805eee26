/*
 * Holds a chosen adapter's LUID and reason; an all-zero LUID means system default.
 */
namespace SelvoNor.CoreLogic;

public readonly record struct GpuAdapterSelection(
    uint LuidLow,
    int LuidHigh,
    GpuAdapterSelectionReason Reason)
{
    public bool IsSystemDefault => LuidLow == 0 && LuidHigh == 0;
}
