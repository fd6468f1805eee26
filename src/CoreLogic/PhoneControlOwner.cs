/*
 * Who holds control of the phone: nobody, manual control, or AI.
 */
namespace SelvoNor.CoreLogic;

public enum PhoneControlOwner
{
    None,
    Manual,
    AI
}
