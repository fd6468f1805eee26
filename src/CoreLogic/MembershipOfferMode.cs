/*
 * Which membership offer to present: choose a plan, upgrade to Ultra, or manage the current plan.
 */
namespace SelvoNor.CoreLogic;

public enum MembershipOfferMode
{
    ChoosePlan,
    UpgradeToUltra,
    ManageCurrent
}
