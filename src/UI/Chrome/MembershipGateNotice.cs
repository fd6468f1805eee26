namespace SelvoNor.CoreLogic;

/// A compact inline notice for a feature that requires membership.
public sealed record MembershipGateNotice(
    string FeatureKey,
    string Message,
    WindowsMembershipTier? LearnTier = null,
    string? ActionText = null
);
