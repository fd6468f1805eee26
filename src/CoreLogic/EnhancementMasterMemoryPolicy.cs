namespace SelvoNor.CoreLogic;

/// <summary>
/// The Picture section's title switch remembers the user's effective master
/// state across navigation and app restarts. Startup may restore "on" only when
/// a concrete picture exists and the current account/build still permits AI.
/// </summary>
public static class EnhancementMasterMemoryPolicy
{
    public const string SettingKey = "enhancement.master_remembered_on.v1";

    public static bool ShouldRestore(
        bool pending,
        bool rememberedOn,
        bool hasPicture,
        bool entitled,
        bool experimentalEnabled)
        => pending && rememberedOn && hasPicture && entitled && experimentalEnabled;

    /// <summary>
    /// A pending restore waits. Entitlement or picture validation legitimately
    /// false-closes the newly effective master, and explicit navigation/restart
    /// off becomes the remembered preference. Product restore may still write
    /// on before a built-in filter warms up.
    /// </summary>
    public static bool ShouldPersist(bool pending, bool globalEnabled)
        => !pending || globalEnabled;
}
