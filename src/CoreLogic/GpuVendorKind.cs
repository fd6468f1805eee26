/*
 * Seven GPU vendor kinds numbered from zero; a default value is Unknown.
 */
namespace SelvoNor.CoreLogic;

public enum GpuVendorKind
{
    Unknown,
    Nvidia,
    Amd,
    Intel,
    Qualcomm,
    Software,
    Other
}
