/*
 * Holds an entitlement decision as a status, plus an optional blocker and source. Granted is true
 * only for the Granted status.
 */
namespace SelvoNor.Entitlement;

public sealed record FeatureDecision(FeatureDecisionStatus Status, string? Blocker = null, string? Source = null)
{
    public bool Granted => Status == FeatureDecisionStatus.Granted;

    public static FeatureDecision Grant(string source) => new(FeatureDecisionStatus.Granted, null, source);

    public static FeatureDecision Block(FeatureDecisionStatus status, string blocker) => new(status, blocker);
}
