/*
 * Six adapter selection reasons numbered from zero; a default value is SystemDefault.
 */
namespace SelvoNor.CoreLogic;

public enum GpuAdapterSelectionReason
{
    SystemDefault,
    UserSelected,
    AutoHighPerformance,
    WindowsPowerSavingPreference,
    SavedAdapterMissing,
    NoAdapters
}
