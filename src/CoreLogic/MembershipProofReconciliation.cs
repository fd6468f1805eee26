/*
 * Names what triggers a membership reconciliation and the three results it can end with.
 */
namespace SelvoNor.CoreLogic;

public enum ReconciliationTriggerType
{
    LeaseExpired,
    CompanionLost,
    Logout,
    AccountSwitch
}

public enum MembershipReconciliationResult
{
    Verified,
    Pending,
    Interrupted
}
