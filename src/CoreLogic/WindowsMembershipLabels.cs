/*
 * Maps membership features and look ids to the minimum plan label, "PRO", "ULTRA" or an empty
 * string, and turns a feature's label into a tier value. Feature labels come from a fixed table
 * keyed by the string that WindowsMembershipAccess.V2Key returns. RequiredTier is built on
 * Feature, so a change to that table changes both. Look labels come from checking a free set, then
 * a pro set, then the built-in look list, in that order. Two records carry plan comparison data:
 * quota rows and chip lists for each tier.
 */
namespace SelvoNor.CoreLogic;

public static class WindowsMembershipLabels
{
    /// <summary>
    /// Keys are compared ordinally, so they must match V2Key output exactly, including case. A
    /// feature whose key is absent here gets an empty label.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Minimum =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["capture.watermark_removal"] = "PRO",
            ["capture.instant_replay"] = "PRO",
            ["capture.silent_replay_mode"] = "PRO",
            ["capture.highlight_detection"] = "PRO",
            ["capture.gif_export"] = "PRO",
            ["image.basic_adjustment"] = "PRO",
            ["capture.image_adjustment"] = "ULTRA",
            ["capture.filter_presets"] = "PRO",
            ["image.custom_lut"] = "ULTRA",
            ["image.enhancement"] = "ULTRA",
            ["monitor.composition"] = "PRO",
            ["monitor.exposure_color"] = "ULTRA",
            ["studio.concurrent_outputs"] = "PRO",
            ["studio.independent_audio_tracks"] = "ULTRA",
            ["studio.virtual_camera"] = "ULTRA",
            ["link.ultra_1080p60"] = "PRO",
            ["link.android_usb_control"] = "ULTRA",
            ["link.android_wireless_control"] = "ULTRA",
            ["link.apple_control"] = "ULTRA",
            ["link.relay"] = "ULTRA",
            ["link.internet_control"] = "ULTRA",
            ["link.account_invitation"] = "ULTRA",
            ["account.creation_sync"] = "ULTRA",
            ["support.extended_diagnostics"] = "ULTRA",
            ["support.priority_queue"] = "ULTRA"
        };

    /// <summary>
    /// Every id here is also in ProLooks. Look checks this set first, so these ids get an empty
    /// label rather than "PRO".
    /// </summary>
    private static readonly IReadOnlySet<string> FreeLooks = new HashSet<string>(StringComparer.Ordinal)
    {
        "starter.game-clear", "game.dark-detail", "game.color-pop", "starter.live-clear",
        "live.skin-natural", "live.clean-bright", "commerce.beauty-glow", "commerce.skincare-clean",
        "commerce.apparel-true-color", "starter.natural"
    };

    private static readonly IReadOnlySet<string> ProLooks = new HashSet<string>(StringComparer.Ordinal)
    {
        "starter.game-clear", "game.dark-detail", "game.color-pop", "starter.live-clear",
        "live.skin-natural", "live.clean-bright", "commerce.beauty-glow", "commerce.skincare-clean",
        "commerce.apparel-true-color", "starter.natural", "creative.warm-cinema",
        "creative.rose-meadow", "creative.cyber-violet", "game.competitive",
        "game.neon-action", "game.open-world", "game.tactical-clarity",
        "game.racing-vivid", "game.sports-turf", "game.retro-crisp",
        "game.horror-visibility", "game.ice-arena", "game.desert-combat",
        "game.anime-fantasy", "game.platform-pop", "game.strategy-command",
        "live.dehaze", "live.beauty-soft", "live.product-white", "live.food-warm"
    };

    /// <summary>
    /// Returns an empty string when V2Key yields null or when its key is not in the table.
    /// </summary>
    public static string Feature(
        WindowsMembershipFeature feature,
        bool alreadyAllowed) =>
        WindowsMembershipAccess.V2Key(feature) is { } key ? Minimum.GetValueOrDefault(key, "") : "";

    /// <summary>
    /// Any label other than "ULTRA" or "PRO", including the empty one, maps to Free. For example,
    /// "capture.gif_export" has the label "PRO", so it maps to Pro.
    /// </summary>
    public static WindowsMembershipTier RequiredTier(WindowsMembershipFeature feature) =>
        Feature(feature, alreadyAllowed: false) switch
        {
            "ULTRA" => WindowsMembershipTier.Ultra,
            "PRO" => WindowsMembershipTier.Pro,
            _ => WindowsMembershipTier.Free
        };

    /// <summary>
    /// A null id or a free id gives an empty label. A pro id gives "PRO", and any other id that
    /// matches a built-in look's Id gives "ULTRA". An unknown id gives an empty label. For example,
    /// "live.dehaze" gives "PRO", and "starter.natural" gives an empty label.
    /// </summary>
    public static string Look(string? id, bool alreadyAllowed) =>
        id == null || FreeLooks.Contains(id) ? "" :
            ProLooks.Contains(id) ? "PRO" :
                Lut.LutContractGenerated.BuiltinLooks.Any(look => look.Id == id) ? "ULTRA" : "";
}

public sealed record WindowsPlanQuotaRow(
    string Id,
    IReadOnlyList<int> Values,
    bool HasHint);

public sealed record WindowsPlanComparison(
    int PolicyRevision,
    IReadOnlyList<WindowsPlanQuotaRow> Quotas,
    IReadOnlyDictionary<WindowsMembershipTier, IReadOnlyList<string>> Chips)
{
    /// <summary>
    /// A tier missing from Chips yields an empty list instead of null, so callers can enumerate the
    /// result directly.
    /// </summary>
    public IReadOnlyList<string> ChipsFor(WindowsMembershipTier tier) =>
        Chips.GetValueOrDefault(tier) ?? Array.Empty<string>();
}
