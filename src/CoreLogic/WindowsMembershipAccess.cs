/*
 * Decides whether a Windows membership feature is available, and computes per-tier creation
 * limits. Availability is checked in two ways. AllowsV2 first tries a caller-supplied check
 * against a feature's capture key. It then falls back to AllowsCommercial, which checks three
 * things in order: baseline features, numeric quotas and V2 keys. Allows is an older check that
 * works only from capability strings. Every member is a pure static lookup with no shared state,
 * and WindowsCreationAllowance adds admission checks on top of these per-tier tables.
 */
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

public static class WindowsMembershipAccess
{
    /// <summary>
    /// Grants the feature if the caller's check passes for its capture key, otherwise uses the
    /// commercial rules. The delegate is called only for the seven features with a key in
    /// OriginalHardwareCapability, so LinkQuality, for example, is decided by AllowsCommercial
    /// alone.
    /// </summary>
    public static bool AllowsV2(
        WindowsMembershipFeature feature,
        CommercialMembershipV2 membership,
        DateTimeOffset now,
        Func<string, bool> originalHardwareCapability)
    {
        // Both null checks run before any lookup, so a null membership throws even for a baseline
        // feature that would never read it.
        ArgumentNullException.ThrowIfNull(membership);
        ArgumentNullException.ThrowIfNull(originalHardwareCapability);
        var hardware = OriginalHardwareCapability(feature);
        return (hardware is not null && originalHardwareCapability(hardware))
            || AllowsCommercial(feature, membership, now);
    }

    public static bool AllowsCommercial(
        WindowsMembershipFeature feature,
        CommercialMembershipV2 membership,
        DateTimeOffset now)
    {
        // Order matters here. StudioPictures is both baseline and quota-mapped, so it is granted
        // here without reading its quota. A feature in both the quota table and the V2 key table,
        // such as LinkSending, is decided by its quota alone.
        if (IsBaselineFeature(feature))
            return true;

        if (NumericalQuota(feature) is string quota)
        {
            // A null count or a count of zero or less denies the feature, and any positive count
            // grants it.
            var count = membership.Quota(quota, now);
            return count.HasValue && count.Value > 0;
        }

        // A feature with no V2 key, including any value outside the table, is denied without
        // calling membership.
        return V2Key(feature) is string key && membership.Allows(key, now);
    }

    public static bool IsBaselineFeature(WindowsMembershipFeature feature) =>
        feature is WindowsMembershipFeature.LinkBasic
            or WindowsMembershipFeature.StudioPictures
            or WindowsMembershipFeature.StudioRecording
            or WindowsMembershipFeature.RecordingSingle;

    /// <summary>
    /// Base and extra variants share one quota, so StudioPictures and StudioExtraPictures both read
    /// "studio_inputs", and unmapped features return null.
    /// </summary>
    public static string? NumericalQuota(WindowsMembershipFeature feature) => feature switch
    {
        WindowsMembershipFeature.StudioPictures or WindowsMembershipFeature.StudioExtraPictures => "studio_inputs",
        WindowsMembershipFeature.LinkReceivers or WindowsMembershipFeature.LinkExtraReceivers => "link_receivers",
        WindowsMembershipFeature.LinkIngressSources => "link_ingress_sources",
        WindowsMembershipFeature.LinkSending => "link_senders",
        _ => null,
    };

    /// <summary>
    /// These strings match the ones Allows passes for the same seven features. For Adjustment,
    /// V2Key returns a different name, so the hardware path and the commercial path check different
    /// keys.
    /// </summary>
    public static string? OriginalHardwareCapability(WindowsMembershipFeature feature) => feature switch
    {
        WindowsMembershipFeature.Replay => "capture.instant_replay",
        WindowsMembershipFeature.SilentReplay => "capture.silent_replay_mode",
        WindowsMembershipFeature.Highlight => "capture.highlight_detection",
        WindowsMembershipFeature.Gif => "capture.gif_export",
        WindowsMembershipFeature.Filter => "capture.filter_presets",
        WindowsMembershipFeature.Adjustment => "capture.image_adjustment",
        WindowsMembershipFeature.ConsolePreset => "capture.console_presets",
        _ => null,
    };

    public static bool RequiresCommercialReservation(bool usesV2, WindowsMembershipFeature feature) =>
        usesV2;

    /// <summary>
    /// Each key is read by AllowsCommercial through membership.Allows, and features outside the
    /// table give null.
    /// </summary>
    public static string? V2Key(WindowsMembershipFeature feature) => feature switch
    {
        WindowsMembershipFeature.Replay => "capture.instant_replay",
        WindowsMembershipFeature.SilentReplay => "capture.silent_replay_mode",
        WindowsMembershipFeature.Highlight => "capture.highlight_detection",
        WindowsMembershipFeature.Gif => "capture.gif_export",
        WindowsMembershipFeature.Filter => "capture.filter_presets",
        WindowsMembershipFeature.Adjustment => "image.basic_adjustment",
        WindowsMembershipFeature.ConsolePreset => "capture.console_presets",
        WindowsMembershipFeature.BuiltinLut => "image.builtin_luts",
        WindowsMembershipFeature.CustomLut => "image.custom_lut",
        WindowsMembershipFeature.Composition => "monitor.composition",
        WindowsMembershipFeature.ExposureMonitor => "monitor.exposure_color",
        WindowsMembershipFeature.Beauty => "image.enhancement",
        WindowsMembershipFeature.LinkQuality => "link.ultra_1080p60",
        WindowsMembershipFeature.AndroidControl => "link.android_usb_control",
        WindowsMembershipFeature.AndroidWirelessControl => "link.android_wireless_control",
        WindowsMembershipFeature.IosControl => "link.apple_control",
        WindowsMembershipFeature.LinkBasic => "link.local_cast_basic",
        WindowsMembershipFeature.LinkSending => "link.sender_quota",
        WindowsMembershipFeature.LinkReceivers or WindowsMembershipFeature.LinkExtraReceivers => "link.receiver_quota",
        WindowsMembershipFeature.LinkIngressSources => "link.ingress_source_quota",
        WindowsMembershipFeature.StudioPictures or WindowsMembershipFeature.StudioExtraPictures => "studio.input_quota",
        WindowsMembershipFeature.StudioRecording => "studio.program_recording",
        WindowsMembershipFeature.StudioStreaming => "studio.rtmps_single_destination",
        WindowsMembershipFeature.RecordingSingle => "capture.recording",
        WindowsMembershipFeature.SimultaneousOutputs => "studio.concurrent_outputs",
        WindowsMembershipFeature.SeparateAudioTracks => "studio.independent_audio_tracks",
        WindowsMembershipFeature.VirtualCamera => "studio.virtual_camera",
        _ => null,
    };

    /// <summary>
    /// With an always-true capability, Allows returns true for every feature it names, and false
    /// only in its default case. The extra list then adds the ingress, output, audio-track and
    /// camera features. IosControl appears in neither, so it gives false.
    /// </summary>
    public static bool IsDelivered(WindowsMembershipFeature feature) =>
        Allows(feature, capability => true)
            || feature is WindowsMembershipFeature.LinkIngressSources
                or WindowsMembershipFeature.StudioStreaming
                or WindowsMembershipFeature.SimultaneousOutputs
                or WindowsMembershipFeature.SeparateAudioTracks
                or WindowsMembershipFeature.VirtualCamera;

    /// <summary>
    /// Returns the key unchanged when it is one of eight known capture keys, otherwise null.
    /// "capture.watermark_removal" passes here even though no feature in this class maps to it.
    /// </summary>
    public static string? V2Capability(string key) => key switch
    {
        "capture.watermark_removal" => "capture.watermark_removal",
        "capture.instant_replay" => "capture.instant_replay",
        "capture.silent_replay_mode" => "capture.silent_replay_mode",
        "capture.highlight_detection" => "capture.highlight_detection",
        "capture.gif_export" => "capture.gif_export",
        "capture.filter_presets" => "capture.filter_presets",
        "capture.image_adjustment" => "capture.image_adjustment",
        "capture.console_presets" => "capture.console_presets",
        _ => null,
    };

    /// <summary>
    /// Seven capture features ask for their own key, and the premium group all ask for
    /// "membership.pro". The listed free features are always granted. Anything else, for example
    /// IosControl or VirtualCamera, is denied without calling capability.
    /// </summary>
    public static bool Allows(WindowsMembershipFeature feature, Func<string, bool> capability)
    {
        ArgumentNullException.ThrowIfNull(capability);
        return feature switch
        {
            WindowsMembershipFeature.Replay => capability("capture.instant_replay"),
            WindowsMembershipFeature.SilentReplay => capability("capture.silent_replay_mode"),
            WindowsMembershipFeature.Highlight => capability("capture.highlight_detection"),
            WindowsMembershipFeature.Gif => capability("capture.gif_export"),
            WindowsMembershipFeature.Filter => capability("capture.filter_presets"),
            WindowsMembershipFeature.Adjustment => capability("capture.image_adjustment"),
            WindowsMembershipFeature.ConsolePreset => capability("capture.console_presets"),
            WindowsMembershipFeature.BuiltinLut or WindowsMembershipFeature.CustomLut or
            WindowsMembershipFeature.Composition or WindowsMembershipFeature.ExposureMonitor or
            WindowsMembershipFeature.Beauty or WindowsMembershipFeature.LinkQuality or
            WindowsMembershipFeature.LinkExtraReceivers or WindowsMembershipFeature.AndroidControl or
            WindowsMembershipFeature.AndroidWirelessControl or
            WindowsMembershipFeature.StudioExtraPictures => capability("membership.pro"),
            WindowsMembershipFeature.LinkBasic or WindowsMembershipFeature.LinkSending or
            WindowsMembershipFeature.LinkReceivers or WindowsMembershipFeature.StudioPictures or
            WindowsMembershipFeature.StudioRecording or WindowsMembershipFeature.StudioStreaming or
            WindowsMembershipFeature.RecordingSingle => true,
            _ => false,
        };
    }

    /// <summary>
    /// A serial containing ':' (host:port form) is treated as wireless. So is one containing the
    /// ADB TLS service name, which is matched case-insensitively. A null serial or any other serial
    /// gives USB control.
    /// </summary>
    public static WindowsMembershipFeature AndroidControlFeature(string? serial) =>
        serial is not null && (serial.Contains(':') || serial.Contains("_adb-tls-connect._tcp", StringComparison.OrdinalIgnoreCase))
            ? WindowsMembershipFeature.AndroidWirelessControl
            : WindowsMembershipFeature.AndroidControl;

    /// <summary>
    /// Maps a locked-feature message key to the feature behind it, and unmatched keys give null.
    /// Note that "pro/access_required" resolves to StudioExtraPictures.
    /// </summary>
    public static WindowsMembershipFeature? Requested(string messageKey) => messageKey switch
    {
        "pro/filter_locked" => WindowsMembershipFeature.Filter,
        "pro/highlight_locked" => WindowsMembershipFeature.Highlight,
        "pro/replay_locked" => WindowsMembershipFeature.Replay,
        "pro/gif_locked" => WindowsMembershipFeature.Gif,
        "pro/mode_locked" => WindowsMembershipFeature.SilentReplay,
        "pro/android_control/locked" => WindowsMembershipFeature.AndroidControl,
        "pro/link_ultra_quality/locked" => WindowsMembershipFeature.LinkQuality,
        "pro/composition_locked" => WindowsMembershipFeature.Composition,
        "pro/exposure_locked" => WindowsMembershipFeature.ExposureMonitor,
        "pro/beauty_locked" => WindowsMembershipFeature.Beauty,
        "lut/custom_required" => WindowsMembershipFeature.CustomLut,
        "lut/pro_required" => WindowsMembershipFeature.BuiltinLut,
        "pro/multi_receiver/locked" => WindowsMembershipFeature.LinkExtraReceivers,
        "pro/access_required" => WindowsMembershipFeature.StudioExtraPictures,
        _ => null,
    };
}

/// <summary>
/// Creation limits for one membership, with Policy naming their origin. Scenes and
/// LinkIngressSources default to 1 when omitted.
/// </summary>
public sealed record WindowsCreationAllowance(
    int Pictures,
    int LinkReceivers,
    int LinkSenders,
    int? ActiveWorkstations,
    string Policy,
    int Scenes = 1,
    int LinkIngressSources = 1)
{
    /// <summary>
    /// One bound shared by RuntimeLinkReceiverLimit, VerifiedLinkIngressLimit and AdmitsScene.
    /// </summary>
    public const int MaximumLinkIngressSources = 8;

    /// <summary>
    /// For the lease model, fullPro gives 4 pictures, 2 receivers, 1 sender, 4 scenes and 4 ingress
    /// sources. Otherwise the figures are 2, 1, 1, 2 and 2, and workstations stay null in both
    /// cases.
    /// </summary>
    public static WindowsCreationAllowance Legacy(bool fullPro) =>
        fullPro
            ? new WindowsCreationAllowance(TierFallback(WindowsMembershipTier.Pro, "studio_inputs"), TierFallback(WindowsMembershipTier.Pro, "link_receivers"), 1, null, "lease-v1-compatibility", SceneLimit(WindowsMembershipTier.Pro), LinkIngressLimit(WindowsMembershipTier.Pro))
            : new WindowsCreationAllowance(TierFallback(WindowsMembershipTier.Free, "studio_inputs"), TierFallback(WindowsMembershipTier.Free, "link_receivers"), 1, null, "lease-v1-compatibility", SceneLimit(WindowsMembershipTier.Free), LinkIngressLimit(WindowsMembershipTier.Free));

    /// <summary>
    /// Any other tier and key pair gives 0, including a key such as "link_senders" that is not in
    /// the table.
    /// </summary>
    public static int TierFallback(WindowsMembershipTier tier, string key) => (tier, key) switch
    {
        (WindowsMembershipTier.Free, "studio_inputs") => 2,
        (WindowsMembershipTier.Pro, "studio_inputs") => 4,
        (WindowsMembershipTier.Ultra, "studio_inputs") => 8,
        (WindowsMembershipTier.Free, "link_receivers") => 1,
        (WindowsMembershipTier.Pro, "link_receivers") => 2,
        (WindowsMembershipTier.Ultra, "link_receivers") => 4,
        _ => 0
    };

    /// <summary>
    /// The quota is not clamped: 9 gives 0 rather than 8, and so do 0 and any negative value.
    /// </summary>
    public static int RuntimeLinkReceiverLimit(int quota) =>
        quota is >= 1 and <= MaximumLinkIngressSources ? quota : 0;

    /// <summary>
    /// Follows the picture fallback, so Free gets 2, Pro 4 and Ultra 8. The floor of 1 covers tiers
    /// with no entry, which TierFallback would give 0.
    /// </summary>
    public static int LinkIngressLimit(WindowsMembershipTier tier) =>
        Math.Max(1, TierFallback(tier, "studio_inputs"));

    /// <summary>
    /// A separate, smaller table of 1, 2 and 4, with 1 for unknown tiers, and it does not consult
    /// TierFallback.
    /// </summary>
    public static int R10LinkIngressLimit(WindowsMembershipTier tier) =>
        tier switch
        {
            WindowsMembershipTier.Free => 1,
            WindowsMembershipTier.Pro => 2,
            WindowsMembershipTier.Ultra => 4,
            _ => 1
        };

    /// <summary>
    /// Without the capability the limit is 1. With it, a pictures count in 1..8 wins, so pictures 3
    /// gives 3 even for Ultra. A null or out-of-range count, such as 12, falls back to
    /// LinkIngressLimit, which is 8 for Ultra.
    /// </summary>
    public static int VerifiedLinkIngressLimit(
        WindowsMembershipTier effectiveTier,
        int? signedQuota,
        bool capabilityGranted,
        int? pictures = null) =>
        !capabilityGranted
            ? 1
            : pictures is >= 1 and <= MaximumLinkIngressSources
                ? pictures.Value
                : LinkIngressLimit(effectiveTier);

    /// <summary>
    /// The limit is 2, 4 or 8 by tier, and 0 for an unknown tier.
    /// </summary>
    public static int SceneLimit(WindowsMembershipTier tier, bool legacyFullPro = false) =>
        tier switch
        {
            WindowsMembershipTier.Free => 2,
            WindowsMembershipTier.Pro => 4,
            WindowsMembershipTier.Ultra => 8,
            _ => 0
        };

    /// <summary>
    /// Zero pictures, senders and scenes, with one receiver and one ingress source. With Scenes 0,
    /// AdmitsScene accepts only the current scene.
    /// </summary>
    public static WindowsCreationAllowance UnavailableV2 { get; } =
        new(0, 1, 0, null, "unavailable-v2", 0, 1);

    /// <summary>
    /// The current scene is always admitted, even past the limit. Other indices must lie in [0,
    /// min(Scenes, 8)), so Scenes 4 admits 0..3 and Scenes 12 admits 0..7.
    /// </summary>
    public bool AdmitsScene(int index, bool isCurrent) =>
        isCurrent || (index >= 0 && index < Math.Min(Scenes, MaximumLinkIngressSources));

    /// <summary>
    /// The cap is the smaller of limit and runtimeCapacity; with limit 4, runtime 3 and current 2,
    /// adding 1 passes and adding 2 fails. Checking current against the cap first keeps the
    /// subtraction non-negative, which avoids the overflow that current + additional could hit. A
    /// null or non-positive limit, or any negative input, refuses.
    /// </summary>
    public static bool Admits(int current, int additional, int? limit, int runtimeCapacity) =>
        current >= 0 && additional >= 0 && limit is > 0 && runtimeCapacity > 0 &&
        current <= Math.Min(limit.Value, runtimeCapacity) &&
        additional <= Math.Min(limit.Value, runtimeCapacity) - current;
}

public sealed record WindowsMembershipGrant(
    string GrantId,
    string Source,
    DateTimeOffset ValidUntil);

/// <summary>
/// Per-tier figures that the allowance record does not read. Pictures and Receivers repeat the
/// TierFallback numbers for studio inputs and link receivers.
/// </summary>
public static class WindowsMembershipDraft
{
    public const int ServerRevision = 3;
    public const string SelectionSha256 =
        "5c9976bddf8333e10ef17eef06cdaf63e2dbfa054766523eaf827aa3fb5c8c0e";
    public const bool ConsumerPolicyPublished = true;

    public static int Pictures(WindowsMembershipTier tier) => tier switch
    {
        WindowsMembershipTier.Free => 2,
        WindowsMembershipTier.Pro => 4,
        WindowsMembershipTier.Ultra => 8,
        _ => 0
    };

    /// <summary>
    /// Looks are 10, 30 and 62 by tier, and as in every table in this class, an unknown tier gets
    /// 0.
    /// </summary>
    public static int Looks(WindowsMembershipTier tier) => tier switch
    {
        WindowsMembershipTier.Free => 10,
        WindowsMembershipTier.Pro => 30,
        WindowsMembershipTier.Ultra => 62,
        _ => 0
    };

    public static int Receivers(WindowsMembershipTier tier) => tier switch
    {
        WindowsMembershipTier.Free => 1,
        WindowsMembershipTier.Pro => 2,
        WindowsMembershipTier.Ultra => 4,
        _ => 0
    };

    /// <summary>
    /// Free and Pro share a single workstation, while Ultra allows 3.
    /// </summary>
    public static int Workstations(WindowsMembershipTier tier) => tier switch
    {
        WindowsMembershipTier.Free or WindowsMembershipTier.Pro => 1,
        WindowsMembershipTier.Ultra => 3,
        _ => 0
    };
}
