/*
 * Badge kinds for a membership: free, pro, trial or grace.
 */
namespace SelvoNor.CoreLogic;

public enum MembershipBadgeKind
{
    Free,
    Pro,
    Trial,
    Grace
}
