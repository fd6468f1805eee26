namespace SelvoNor.CoreLogic;

/// <summary>
/// Picks the resource-key suffix shown under the AI super-resolution level from the
/// native status value and the build flags.
/// </summary>
public static class AiDetailStatusPolicy
{
    public const ulong FlagCompiled = 0x0000000000000001UL;
    public const ulong FlagNgxReady = 0x0000000000000002UL;
    public const ulong FlagSdkVsr = 0x0000000000000004UL;
    public const ulong FlagAmdAmf = 0x0000000000000020UL;
    public const ulong FlagAmdVqe = 0x0000000000000040UL;

    /// <summary>
    /// Returns the suffix to show under the AI SR level, or <see langword="null"/> when
    /// there is nothing to show.
    /// </summary>
    public static string? StatusKey(
        int level, bool hasDiagnostics, ulong status, ulong sdkFlags, bool isNvidia)
    {
        // Level 0 or below means the feature is off, so no status is shown.
        if (level <= 0)
            return null;
        if (!isNvidia)
            return "ai_needs_rtx";
        if (!hasDiagnostics)
            return null;
        // With neither the compiled flag nor the AMF flag set, no AI path is built into the native
        // side.
        if ((sdkFlags & (FlagCompiled | FlagAmdAmf)) == 0)
            return "ai_not_included";

        // Status 3 with NGX ready but no VSR SDK points to missing GPU support rather than a
        // general failure. Unknown status values show nothing.
        return status switch
        {
            1 => "ai_running",
            2 => "ai_budget",
            3 => (sdkFlags & FlagNgxReady) != 0 && (sdkFlags & FlagSdkVsr) == 0
                ? "ai_needs_rtx"
                : "ai_unavailable",
            _ => null,
        };
    }
}
