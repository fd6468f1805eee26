/*
 * Enumerates the three creation reservation kinds: workstation, link sender and link receiver.
 */
namespace SelvoNor.Entitlement;

public enum CreationReservationKind
{
    Workstation,
    LinkSender,
    LinkReceiver
}
