/*
 * What opens at startup: full onboarding, a feature guide, or the workspace.
 */
namespace SelvoNor.CoreLogic;

public enum StartupExperience
{
    FullOnboarding,
    FeatureGuide,
    Workspace
}
