/*
 * Sources a Windows membership can come from: paid, hardware, trial, referral, original or other.
 */
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

public enum WindowsMembershipSourceKind
{
    Paid,
    Hardware,
    Trial,
    Referral,
    Original,
    Other
}
