/*
 * Enumerates device slot classes, from None through SenderOrNone to Studio.
 */
namespace SelvoNor.Entitlement;

public enum DeviceSlotClass
{
    None,
    SenderOrNone,
    Studio
}
