namespace SelvoNor.CoreLogic
{
    /// A first-run never-seen flag enters the complete privacy screen first; only an already-onboarded
    /// user is able to meet feature orientation.
    public enum StartupExperience
    {
        FullOnboarding,
        FeatureGuide,
        Workspace
    }

    public static class StartupExperiencePolicy
    {
        public static StartupExperience Select(bool fullOnboardingRequired, bool featureGuideSeen)
        {
            // Full onboarding wins regardless of the guide flag, so a first-run user never goes
            // straight to the feature guide.
            if (fullOnboardingRequired) return StartupExperience.FullOnboarding;
            return featureGuideSeen ? StartupExperience.Workspace : StartupExperience.FeatureGuide;
        }

        /// <summary>
        /// Queued navigation waits until the initial experience finishes so it cannot cover
        /// onboarding.
        /// </summary>
        public static bool CanPresentQueuedNavigation(bool initialExperienceComplete)
            => initialExperienceComplete;
    }
}
