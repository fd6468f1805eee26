/*
 * Four display states numbered from zero, so a default value is Off.
 */
namespace SelvoNor.CoreLogic;

public enum EnhancementModuleDisplayState
{
    Off,
    Standby,
    Active,
    Blocked
}
