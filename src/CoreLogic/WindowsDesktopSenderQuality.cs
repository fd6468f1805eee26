namespace SelvoNor.CoreLogic;

/// <summary>
/// Upper bounds for one tier; Bitrate is in bits per second, so 8_000_000 is 8 Mbps.
/// </summary>
internal sealed record WindowsDesktopSenderQualitySettings(
    int MaximumWidth,
    int MaximumHeight,
    int FramesPerSecond,
    int Bitrate);

/// <summary>
/// Pure policy with no state; it only reads the process environment through
/// IsUltraExperimentEnabled.
/// </summary>
internal static class WindowsDesktopSenderQualityPolicy
{
    private const string UltraExperimentEnvironmentVariable = "PRIRILIA_WINDOWS_ULTRA_SENDER";

    /// <summary>
    /// Ultra is an opt-in experiment: it is enabled only when the environment
    /// variable is set to "1".
    /// </summary>
    public static bool IsUltraExperimentEnabled =>
        string.Equals(
            Environment.GetEnvironmentVariable(UltraExperimentEnvironmentVariable),
            "1",
            StringComparison.Ordinal);

    /// <summary>
    /// Hidden debug quality override: the only way to request Ultra unentitled is an
    /// allowDebugOverride=true call into Effective() while this is enabled. It is always false.
    /// </summary>
    public static bool IsDebugQualityOverrideEnabled => false;

    /// <summary>
    /// Only the Ultra tier requires Pro.
    /// </summary>
    public static bool RequiresPro(WindowsDesktopSenderQuality quality) =>
        quality == WindowsDesktopSenderQuality.Ultra;

    /// <summary>
    /// Returns the quality that may actually be encoded for this session:
    /// <paramref name="requested"/> itself when it does not require Pro, or when Pro membership
    /// and <paramref name="ultraSupported"/> are both true. Otherwise clamps to
    /// <see cref="WindowsDesktopSenderQuality.Clear"/>, unless the explicit hidden debug override
    /// is requested and enabled (see <see cref="IsDebugQualityOverrideEnabled"/>).
    /// </summary>
    public static WindowsDesktopSenderQuality Effective(
        WindowsDesktopSenderQuality requested,
        bool hasProMembership,
        bool ultraSupported = false,
        bool allowDebugOverride = false)
    {
        // All three must hold to clamp: Ultra without both Pro and device support, and no active
        // debug override. Because the override flag is always false, Ultra here needs Pro and
        // ultraSupported.
        if (RequiresPro(requested)
            && (!hasProMembership || !ultraSupported)
            && !(allowDebugOverride && IsDebugQualityOverrideEnabled))
        {
            // Clear is the fallback tier, so an unentitled Ultra request still streams at 1080p60
            // and 10 Mbps rather than failing.
            return WindowsDesktopSenderQuality.Clear;
        }

        // Non-Pro tiers pass through unchanged, whatever the membership.
        return requested;
    }

    /// <summary>
    /// Any value other than Smooth or Ultra, including Clear or an undefined enum value, gets the
    /// 10 Mbps default. Ultra matches it in size and rate and differs only in bitrate.
    /// </summary>
    public static WindowsDesktopSenderQualitySettings Settings(WindowsDesktopSenderQuality quality) =>
        quality switch
        {
            WindowsDesktopSenderQuality.Smooth => new WindowsDesktopSenderQualitySettings(
                MaximumWidth: 1280,
                MaximumHeight: 720,
                FramesPerSecond: 30,
                Bitrate: 8_000_000),
            WindowsDesktopSenderQuality.Ultra => new WindowsDesktopSenderQualitySettings(
                MaximumWidth: 1920,
                MaximumHeight: 1080,
                FramesPerSecond: 60,
                Bitrate: 16_000_000),
            _ => new WindowsDesktopSenderQualitySettings(
                MaximumWidth: 1920,
                MaximumHeight: 1080,
                FramesPerSecond: 60,
                Bitrate: 10_000_000)
        };
}
