/*
 * Chooses the step list for a first-run guide and checks whether the current guide revision was
 * already seen. It also turns an external launch into a success flag or a failure kind instead of
 * an exception, and defines records for FAQ sections and their items. The guide logic keeps no
 * state, so changing Revision makes every stored value compare as unseen.
 */
namespace SelvoNor.CoreLogic
{

    public static class FirstRunGuideFlow
    {
        public const string Revision = "firstrun-20261115";
        public const string SeenKey = "firstrun.guide.revision";

        /// <summary>
        /// Any audience other than Upgrade, New included, gets the full six-step list.
        /// </summary>
        public static IReadOnlyList<FirstRunStep> Steps(FirstRunAudience audience) =>
            audience == FirstRunAudience.Upgrade ? UpgradeSteps : Full;

        public static FirstRunAudience AudienceAfterConsent(bool legacyCompleted) =>
            legacyCompleted ? FirstRunAudience.Upgrade : FirstRunAudience.New;

        /// <summary>
        /// Null or any older revision string returns false.
        /// </summary>
        public static bool IsSeen(string? seenRevision) => seenRevision == Revision;

        private static readonly FirstRunStep[] Full =
        [
            FirstRunStep.welcome,
            FirstRunStep.connect,
            FirstRunStep.device,
            FirstRunStep.entries,
            FirstRunStep.membership,
            FirstRunStep.finish
        ];

        /// <summary>
        /// Leaves out connect and device, giving four steps.
        /// </summary>
        private static readonly FirstRunStep[] UpgradeSteps =
        [
            FirstRunStep.welcome,
            FirstRunStep.entries,
            FirstRunStep.membership,
            FirstRunStep.finish
        ];
    }

    public sealed record ExternalLaunchOutcome(bool Succeeded, string? FailureKind)
    {
        /// <summary>
        /// A false result maps to Declined. Cancellation is caught before the general catch and
        /// maps to Cancelled. Any other exception reports its type name, e.g.
        /// InvalidOperationException.
        /// </summary>
        public static async Task<ExternalLaunchOutcome> RunAsync(Func<Task<bool>> launch)
        {
            try
            {
                return await launch()
                    ? new ExternalLaunchOutcome(true, null)
                    : new ExternalLaunchOutcome(false, "Declined");
            }
            catch (OperationCanceledException)
            {
                return new ExternalLaunchOutcome(false, "Cancelled");
            }
            catch (Exception exception)
            {
                return new ExternalLaunchOutcome(false, exception.GetType().Name);
            }
        }
    }

    internal sealed record FaqSection(
        string Id,
        string TitleKey,
        string Glyph,
        IReadOnlyList<FaqItem> Items);

    internal sealed record FaqItem(
        string Id,
        string QuestionKey,
        string SymptomKey,
        string CheckKey,
        IReadOnlyList<string> StepKeys,
        string? LinkPath);
}
