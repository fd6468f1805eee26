/*
 * Bit flags for scene adjustments; All is 7, the union of Brightness 1, Contrast 2 and Saturation
 * 4.
 */
namespace SelvoNor.Studio;

[Flags]
internal enum StudioAdjustmentFields
{
    None = 0,
    Brightness = 1,
    Contrast = 2,
    Saturation = 4,
    All = 7
}
