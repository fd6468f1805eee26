/*
 * Pages of the membership website that can be opened.
 */
namespace SelvoNor.Entitlement;

public enum MembershipWebsiteDestination
{
    ComparePlans,
    Membership,
    Orders,
    Account,
    Checkout,
    Invite
}
