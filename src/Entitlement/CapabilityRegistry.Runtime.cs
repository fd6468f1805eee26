/*
 * Holds a fixed table of capability definitions for each platform and decides whether a capability
 * may be used. Static initialization first builds the V1 table from a key list; V2 then copies V1
 * and adds watermark-removal, membership and Link keys, and Decide reads only V2. Decide runs its
 * gates in a fixed order, so the first failing gate supplies the block reason. A request that
 * passes every gate gets a grant source derived from the definition's flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.Entitlement;

/// <summary>
/// Decide indexes PlatformSupport directly, so every definition built here carries an entry for all
/// four platforms in AllPlatforms.
/// </summary>
public sealed record CapabilityDef(
    string Key,
    RegistryStatus Status,
    string SinceVersion,
    IReadOnlyDictionary<Platform, PlatformStatus> PlatformSupport,
    bool RequiresRuntimeGate,
    bool RequiresHardware,
    bool RequiresCommercialGrant,
    DeviceSlotClass DeviceSlotClass,
    CommercialTier CommercialTier,
    HardwareBenefitKind HardwareBenefit,
    bool CommerciallySellable);

public static class CapabilityRegistry
{
    /// <summary>
    /// Every platform map is built from this array, so a Platform value missing here makes Decide's
    /// lookup throw KeyNotFoundException.
    /// </summary>
    private static readonly Platform[] AllPlatforms =
    [
        Platform.Macos,
        Platform.Ipados,
        Platform.Android,
        Platform.Windows,
    ];

    /// <summary>
    /// BuildRegistryV1 derives each key's status from its position in this list, so reordering or
    /// inserting keys changes their status.
    /// </summary>
    public static readonly string[] CapabilityKeysV1 =
    [
        CaptureInstantReplay,
        CaptureHighlightDetection,
        CaptureGifExport,
        CaptureImageAdjustment,
        CaptureFilterPresets,
        CaptureConsolePresets,
        CaptureSilentReplayMode,
        StudioFixedTemplatePreview,
        StudioProgramRecording,
        StudioAuxCameraTransform,
        StudioDesktopSource,
        StudioSystemAudio,
        StudioRtmpsSingleDestination,
    ];

    /// <summary>
    /// Static fields initialize in textual order, so RegistryV1 must stay above RegistryV2, which
    /// copies it. The const keys used above are compile-time constants and need no ordering.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, CapabilityDef> RegistryV1 = BuildRegistryV1();
    public static readonly IReadOnlyDictionary<string, CapabilityDef> RegistryV2 = BuildRegistryV2();

    public const string WatermarkFree = "capture.watermark_free";
    public const string CaptureWatermarkRemoval = "capture.watermark_removal";
    public const string ProMembership = "membership.pro";
    public const string HardwareBenefitsMembership = "membership.hardware_benefits";
    public const string CaptureInstantReplay = "capture.instant_replay";
    public const string CaptureHighlightDetection = "capture.highlight_detection";
    public const string CaptureGifExport = "capture.gif_export";
    public const string CaptureImageAdjustment = "capture.image_adjustment";
    public const string CaptureFilterPresets = "capture.filter_presets";
    public const string CaptureConsolePresets = "capture.console_presets";
    public const string CaptureSilentReplayMode = "capture.silent_replay_mode";
    public const string StudioFixedTemplatePreview = "studio.fixed_template_preview";
    public const string StudioProgramRecording = "studio.program_recording";
    public const string StudioAuxCameraTransform = "studio.aux_camera_transform";
    public const string StudioDesktopSource = "studio.desktop_source";
    public const string StudioSystemAudio = "studio.system_audio";
    public const string StudioRtmpsSingleDestination = "studio.rtmps_single_destination";
    public const string LinkLocalCastBasic = "link.local_cast_basic";
    public const string LinkUltra1080p60 = "link.ultra_1080p60";

    /// <summary>
    /// Companion-only keys can be supplied by the local Link Server instead of
    /// the Studio's own entitlement token. Unknown account/capability values
    /// remain outside the registry and fail closed.
    /// </summary>
    public static bool IsCompanionCapability(string key)
        => !RegistryV2.ContainsKey(key);

    public static FeatureDecision Decide(
        string key,
        Platform platform,
        bool hardwareReady,
        bool runtimeReady,
        bool commercialGranted,
        string? grantSource = null,
        bool? deviceSlotGranted = null)
    {
        // This check comes before the lookup because WatermarkFree is not a registry key. It is
        // granted with source "compat" whatever the platform or readiness.
        if (key == WatermarkFree) return FeatureDecision.Grant("compat");
        // Only a registry status of Unsupported blocks here; Beta and Deprecated keys continue to
        // the platform checks.
        if (!RegistryV2.TryGetValue(key, out CapabilityDef? definition) ||
            definition.Status == RegistryStatus.Unsupported)
        {
            return FeatureDecision.Block(FeatureDecisionStatus.Unsupported, "unknown capability key");
        }

        PlatformStatus platformStatus = definition.PlatformSupport[platform];
        // The policy block is tested before Unsupported. On iPadOS every V1 key stops here, even
        // one whose status is Beta.
        if (platformStatus == PlatformStatus.PlatformPolicyBlocked)
        {
            return FeatureDecision.Block(
                FeatureDecisionStatus.PlatformPolicyBlocked,
                "store policy blocks this key on platform");
        }

        if (platformStatus == PlatformStatus.Unsupported)
        {
            return FeatureDecision.Block(
                FeatureDecisionStatus.Unsupported,
                "capability is not implemented on platform");
        }

        // Hardware, runtime and commercial are checked in that order, and the earliest unmet one
        // gives the reason. Example: studio.program_recording on Windows with runtimeReady false
        // and no grant reports "runtime gate not passed", not "no valid entitlement".
        if (definition.RequiresHardware && !hardwareReady)
        {
            return FeatureDecision.Block(FeatureDecisionStatus.NotReady, "hardware capability missing");
        }

        if (definition.RequiresRuntimeGate && !runtimeReady)
        {
            return FeatureDecision.Block(FeatureDecisionStatus.NotReady, "runtime gate not passed");
        }

        if (definition.RequiresCommercialGrant && !commercialGranted)
        {
            return FeatureDecision.Block(FeatureDecisionStatus.NotEntitled, "no valid entitlement");
        }

        // Only an explicit false blocks. A null value, meaning the slot state is unknown, lets a
        // Studio-slot key through.
        if (definition.DeviceSlotClass == DeviceSlotClass.Studio &&
            deviceSlotGranted is false)
        {
            return FeatureDecision.Block(
                FeatureDecisionStatus.NotEntitled,
                "studio device slot unavailable");
        }

        // Example: link.local_cast_basic needs neither a grant nor hardware, so it resolves to
        // "free". capture.gif_export with a null grantSource resolves to "entitlement".
        string resolvedGrantSource = definition.RequiresCommercialGrant
            ? grantSource ?? "entitlement"
            : definition.RequiresHardware
                ? "companion"
                : "free";
        return FeatureDecision.Grant(resolvedGrantSource);
    }

    private static IReadOnlyDictionary<string, CapabilityDef> BuildRegistryV1()
    {
        var map = new Dictionary<string, CapabilityDef>();
        for (int index = 0; index < CapabilityKeysV1.Length; index++)
        {
            string key = CapabilityKeysV1[index];
            // The seven capture keys come first, so they get Released with a Permanent hardware
            // benefit. The six studio keys after them get Beta with TempLicense.
            bool released = index < 7;
            map.Add(
                key,
                Def(
                    key,
                    released ? RegistryStatus.Released : RegistryStatus.Beta,
                    "1.0.0",
                    released ? HardwareBenefitKind.Permanent : HardwareBenefitKind.TempLicense));
        }

        return map;
    }

    private static IReadOnlyDictionary<string, CapabilityDef> BuildRegistryV2()
    {
        // The entries are copied into a new dictionary, so RegistryV1 stays unchanged. Add throws
        // on a key that is already present, so a duplicate key fails type initialization.
        var map = RegistryV1.ToDictionary(pair => pair.Key, pair => pair.Value);
        map.Add(
            CaptureWatermarkRemoval,
            new CapabilityDef(
                CaptureWatermarkRemoval,
                RegistryStatus.Released,
                "1.1.0",
                AllPlatforms.ToDictionary(platform => platform, _ => PlatformStatus.Released),
                false,
                false,
                true,
                DeviceSlotClass.Studio,
                CommercialTier.Pro,
                HardwareBenefitKind.Permanent,
                false));
        // Unlike watermark removal, both membership keys use SenderOrNone, so Decide's studio-slot
        // check never blocks them.
        map.Add(
            ProMembership,
            new CapabilityDef(
                ProMembership,
                RegistryStatus.Released,
                "1.2.0",
                AllPlatforms.ToDictionary(platform => platform, _ => PlatformStatus.Released),
                false,
                false,
                true,
                DeviceSlotClass.SenderOrNone,
                CommercialTier.Pro,
                HardwareBenefitKind.None,
                false));
        map.Add(
            HardwareBenefitsMembership,
            new CapabilityDef(
                HardwareBenefitsMembership,
                RegistryStatus.Released,
                "1.2.0",
                AllPlatforms.ToDictionary(platform => platform, _ => PlatformStatus.Released),
                false,
                false,
                true,
                DeviceSlotClass.SenderOrNone,
                CommercialTier.Pro,
                HardwareBenefitKind.Permanent,
                false));
        map.Add(
            LinkLocalCastBasic,
            LinkDef(LinkLocalCastBasic, RegistryStatus.Released, false, false, DeviceSlotClass.SenderOrNone));
        // Ultra is commercial, so LinkDef blocks it on iPadOS and gives it Pro tier and
        // TempLicense. The basic key is free and sellable.
        map.Add(
            LinkUltra1080p60,
            LinkDef(LinkUltra1080p60, RegistryStatus.Beta, true, true, DeviceSlotClass.Studio));
        return map;
    }

    private static CapabilityDef Def(
        string key,
        RegistryStatus status,
        string sinceVersion,
        HardwareBenefitKind hardwareBenefit)
    {
        var support = new Dictionary<Platform, PlatformStatus>();
        foreach (Platform platform in AllPlatforms)
        {
            // iPadOS is policy-blocked for every V1 key, and Android reports studio.* keys as
            // unsupported. On other platforms the platform status mirrors the registry status.
            support[platform] = platform == Platform.Ipados
                ? PlatformStatus.PlatformPolicyBlocked
                : platform == Platform.Android && key.StartsWith("studio.", StringComparison.Ordinal)
                    ? PlatformStatus.Unsupported
                    : ToPlatformStatus(status);
        }

        // Studio keys require the runtime gate. Every V1 key requires a commercial grant and a
        // Studio device slot and is not sellable.
        return new CapabilityDef(
            key,
            status,
            sinceVersion,
            support,
            key.StartsWith("studio.", StringComparison.Ordinal),
            false,
            true,
            DeviceSlotClass.Studio,
            CommercialTier.Pro,
            hardwareBenefit,
            false);
    }

    private static CapabilityDef LinkDef(
        string key,
        RegistryStatus status,
        bool runtime,
        bool commercial,
        DeviceSlotClass slot)
    {
        // iPadOS is blocked only for commercial Link keys, so link.local_cast_basic stays
        // available there.
        var support = AllPlatforms.ToDictionary(
            platform => platform,
            platform => platform == Platform.Ipados && commercial
                ? PlatformStatus.PlatformPolicyBlocked
                : ToPlatformStatus(status));
        // Tier, hardware benefit and sellability all follow from the commercial flag, and a
        // non-commercial key is the only sellable kind.
        return new CapabilityDef(
            key,
            status,
            "1.2.0",
            support,
            runtime,
            false,
            commercial,
            slot,
            commercial ? CommercialTier.Pro : CommercialTier.Free,
            commercial ? HardwareBenefitKind.TempLicense : HardwareBenefitKind.None,
            !commercial);
    }

    /// <summary>
    /// Any status other than Released, Beta or Deprecated maps to Unsupported, which Decide then
    /// blocks as not implemented.
    /// </summary>
    private static PlatformStatus ToPlatformStatus(RegistryStatus status)
        => status switch
        {
            RegistryStatus.Released => PlatformStatus.Released,
            RegistryStatus.Beta => PlatformStatus.Beta,
            RegistryStatus.Deprecated => PlatformStatus.Deprecated,
            _ => PlatformStatus.Unsupported,
        };
}
