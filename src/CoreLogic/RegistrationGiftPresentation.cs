using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Product presentation for a cloud-authorized registration gift. UI must not decide
/// eligibility, duration, or fallback behavior.
/// </summary>
public static class RegistrationGiftPresentation
{
    /// <summary>The copy value is present only for an enabled registration policy payload.</summary>
    public static int? NoteDays(RegistrationTrialPolicy? policy)
    {
        // A disabled policy, or one whose start event is not "registration", shows no note.
        if (policy is not { Enabled: true, StartEvent: "registration" })
        {
            return null;
        }

        return policy.Days;
    }

    /// <summary>UI copy is withheld when signed out or the status is unknown.</summary>
    public static int? NoteDays(RegistrationTrialPolicy? policy, bool signedIn, bool statusKnown)
    {
        // Withholding is checked before the policy, so a valid policy still gives null when signed
        // out.
        if (!signedIn || !statusKnown)
        {
            return null;
        }

        return NoteDays(policy);
    }
}
