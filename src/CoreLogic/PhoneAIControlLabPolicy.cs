namespace SelvoNor.CoreLogic;

/// <summary>
/// Lab-only Phone AI slice. Before a controlled baseline exists, there is no
/// authenticated Android worker, Ultra output route, permission evidence, or
/// Android turn path. Therefore this store never reports active, even in a Lab
/// configuration called Ultra.
/// </summary>
public static class PhoneAIControlLabPolicy
{
    /// <summary>
    /// Ordinal match, so "Ultra" or "ULTRA" is refused; a null tier is refused too.
    /// </summary>
    public static bool AllowsAndroidControl(bool labBuild, string requestedTier)
        => labBuild && string.Equals(requestedTier, "ultra", StringComparison.Ordinal);

    /// <summary>
    /// Fixed false regardless of AllowsAndroidControl, so the two answer different questions.
    /// </summary>
    public static bool IsActive => false;
}
