/*
 * Maps two startup flags to one surface: full onboarding whenever it is required, whatever the
 * guide flag says; otherwise the feature guide until it is seen, then the workspace.
 */
namespace SelvoNor.CoreLogic;

/// <summary>Chooses the first mutually exclusive startup surface.</summary>
public static class StartupExperiencePolicy
{
    public static StartupExperience Select(bool fullOnboardingRequired, bool featureGuideSeen)
    {
        if (fullOnboardingRequired) return StartupExperience.FullOnboarding;
        if (!featureGuideSeen) return StartupExperience.FeatureGuide;
        return StartupExperience.Workspace;
    }

    public static bool CanPresentQueuedNavigation(bool initialExperienceComplete) =>
        initialExperienceComplete;
}
