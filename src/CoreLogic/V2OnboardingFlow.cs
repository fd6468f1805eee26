/*
 * A one-step flow that completes on the final step once terms are accepted; the second-step
 * feature is link only when link is selected, otherwise deviceSetup.
 */
namespace SelvoNor.CoreLogic;

public static class V2OnboardingFlow
{
    public const int FirstStep = 1;
    public const int TotalSteps = 1;
    public const int FinalStep = 1;

    public static V2GuideFeature SecondStepFeature(V2GuideFeature? selected)
    {
        return selected == V2GuideFeature.link ? V2GuideFeature.link : V2GuideFeature.deviceSetup;
    }

    public static bool CanComplete(int step, bool termsAccepted)
    {
        return step == FinalStep && termsAccepted;
    }
}
