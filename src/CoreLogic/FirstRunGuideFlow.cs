/*
 * Chooses the first-run guide's step sequence and whether it counts as seen. When legacyCompleted
 * is true, the audience is Upgrade, which gets a shorter sequence. A stored revision counts as
 * seen only if it equals Revision exactly.
 */
namespace SelvoNor.CoreLogic;

using System.Collections.Generic;

public enum FirstRunStep { welcome, connect, device, entries, membership, finish }

public static class FirstRunGuideFlow
{
    public const string Revision = "firstrun-20261115";
    public const string SeenKey = "firstrun.guide.revision";
    static readonly FirstRunStep[] Full = [FirstRunStep.welcome, FirstRunStep.connect, FirstRunStep.device, FirstRunStep.entries, FirstRunStep.membership, FirstRunStep.finish];
    /// <summary>
    /// Skips connect and device; any audience other than Upgrade gets Full.
    /// </summary>
    static readonly FirstRunStep[] UpgradeSteps = [FirstRunStep.welcome, FirstRunStep.entries, FirstRunStep.membership, FirstRunStep.finish];
    public static IReadOnlyList<FirstRunStep> Steps(FirstRunAudience audience) => audience == FirstRunAudience.Upgrade ? UpgradeSteps : Full;
    public static FirstRunAudience AudienceAfterConsent(bool legacyCompleted) => legacyCompleted ? FirstRunAudience.Upgrade : FirstRunAudience.New;
    /// <summary>
    /// Null or any other stored revision reads as unseen, so changing Revision shows the guide
    /// again.
    /// </summary>
    public static bool IsSeen(string? seenRevision) => seenRevision == Revision;
}
