/*
 * Decision when selecting a primary: reuse the live owner, reject an output owner, or request a
 * switch.
 */
namespace SelvoNor.CoreLogic;

internal enum StudioPrimarySelectionDecision
{
    ReuseLiveOwner,
    RejectOutputOwner,
    RequestSwitch
}
