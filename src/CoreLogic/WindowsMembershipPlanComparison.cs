/*
 * Builds the Windows membership plan chart, made of quota rows and feature chips grouped under the
 * tier that first grants them, and works out which tier a feature is gated behind. Project
 * combines published feature rows, per-tier quotas and an optional delivered predicate into a
 * WindowsPlanComparison. Fallback is a fixed chart built from literal values. MinimumTier reads
 * tier bitmasks where bit 0 is Free, bit 1 is Pro and bit 2 is Ultra. GateTier prefers a loaded
 * policy's bits over the FallbackTierBits table, and small helpers supply labels, ids and the tier
 * to preselect.
 */
namespace SelvoNor.CoreLogic;

public static class WindowsMembershipPlanComparison {
    /// <summary>
    /// Passed to each feature's Status call in the policy overload of Project, so only the Windows
    /// status of a feature decides whether it counts as implemented.
    /// </summary>
    public const string Platform = "windows";
    public const int AutoDismissSeconds = 6;

    /// <summary>
    /// Supplies the values of the "scenes" row, whose QuotaKey is null, from the client-side
    /// allowance with legacyFullPro fixed to false rather than from policy quotas.
    /// </summary>
    public static int ClientSceneLimit(WindowsMembershipTier tier) =>
        WindowsCreationAllowance.SceneLimit(tier, legacyFullPro: false);

    /// <summary>
    /// Every per-tier quota array and the first-granting-tier search in Project follow this Free,
    /// Pro, Ultra order.
    /// </summary>
    private static readonly WindowsMembershipTier[] Tiers = [
        WindowsMembershipTier.Free,
        WindowsMembershipTier.Pro,
        WindowsMembershipTier.Ultra,
    ];

    /// <summary>
    /// Feature must count as implemented for the row to appear, and a null QuotaKey routes the row
    /// to ClientSceneLimit.
    /// </summary>
    private sealed record QuotaDefinition(
        string Id,
        string Feature,
        string? QuotaKey,
        bool DesktopOnly,
        bool HasHint);

    /// <summary>
    /// A chip needs every listed feature, and Unless names an earlier chip whose presence
    /// suppresses this one.
    /// </summary>
    private sealed record ChipDefinition(
        string Id,
        string[] Features,
        string? Unless = null);

    /// <summary>
    /// Output rows keep this order, minus any row that is dropped.
    /// </summary>
    private static readonly QuotaDefinition[] QuotaRows = [
        new("studio_inputs", "studio.input_quota", "studio_inputs", false, true),
        new("scenes", "studio.fixed_template_preview", null, false, false),
        new("active_workstations", "account.workstation_quota", "active_workstations", true, true),
        new("link_receivers", "link.receiver_quota", "link_receivers", false, true),
        new("builtin_luts", "image.builtin_luts", "builtin_luts", false, false),
    ];

    /// <summary>
    /// Checks only the static definitions, so it reports true even for a row that Project dropped.
    /// </summary>
    public static bool HasQuotaHint(string id) =>
        QuotaRows.Any(row => row.Id == id && row.HasHint);

    /// <summary>
    /// Order matters, because androidControl is checked after phoneControl and is skipped whenever
    /// phoneControl was already shown.
    /// </summary>
    private static readonly ChipDefinition[] ChipRows = [
        new("record", ["capture.recording", "capture.screenshot"]),
        new("live", ["studio.rtmps_single_destination", "studio.program_recording"]),
        new("clean", ["capture.watermark_removal"]),
        new("replay", [
            "capture.instant_replay",
            "capture.highlight_detection",
            "capture.gif_export",
        ]),
        new("tracks", ["studio.independent_audio_tracks"]),
        new("virtualCamera", ["studio.virtual_camera"]),
        new("consolePresets", ["capture.console_presets"]),
        new("adjust", ["image.basic_adjustment", "monitor.composition"]),
        new("filters", ["capture.filter_presets"]),
        new("hdCast", ["link.ultra_1080p60"]),
        new("customLut", ["image.custom_lut"]),
        new("enhance", ["image.enhancement", "monitor.exposure_color"]),
        new("phoneControl", [
            "link.android_usb_control",
            "link.android_wireless_control",
            "link.apple_control",
        ]),
        new("androidControl", [
            "link.android_usb_control",
            "link.android_wireless_control",
        ], Unless: "phoneControl"),
    ];

    /// Resolve a published policy into a plan chart.
    public static WindowsPlanComparison Project(
        WindowsPublishedMembershipPolicy policy,
        Func<string, bool>? delivered = null) =>
        Project(
            policy.Revision,
            policy.Features.Select(feature => (feature.Id, feature.TierBits, feature.Status(Platform))),
            policy.Quotas,
            delivered);

    /// Resolve tier bitmasks into a plan chart and the quota cells rendered
    /// for every tier.
    public static WindowsPlanComparison Project(
        int revision,
        IEnumerable<(string Id, int TierBits, string Status)> features,
        IReadOnlyDictionary<
            WindowsMembershipTier,
            IReadOnlyDictionary<string, int>>? quotas,
        Func<string, bool>? delivered = null)
    {
        // If a feature id repeats, the last entry wins, and ids match case-sensitively.
        var rows = new Dictionary<string, (int TierBits, string Status)>(StringComparer.Ordinal);
        foreach (var (id, tierBits, status) in features) rows[id] = (tierBits, status);

        // A feature counts only if it is present, its status is exactly "implemented" and the
        // delivered predicate accepts it, and a null predicate accepts every feature.
        bool Implemented(string id) =>
            rows.TryGetValue(id, out var row)
            && row.Status == "implemented"
            && (delivered?.Invoke(id) ?? true);

        var rowList = new List<WindowsPlanQuotaRow>();
        foreach (var quota in QuotaRows) {
            // Rows whose feature is not implemented are left out entirely, not shown as zero.
            if (!Implemented(quota.Feature)) continue;
            int[] values;
            if (quota.QuotaKey is null) {
                values = Tiers.Select(ClientSceneLimit).ToArray();
            } else {
                values = new int[Tiers.Length];
                var allResolved = true;
                for (var i = 0; i < Tiers.Length; i++) {
                    // A missing quotas map, a missing tier entry or a missing key each leave that
                    // tier unresolved.
                    if (quotas?.GetValueOrDefault(Tiers[i])?.TryGetValue(quota.QuotaKey, out var value) == true) {
                        values[i] = value;
                    } else {
                        allResolved = false;
                    }
                }
                // A row with any unresolved tier is dropped, so partial rows with zero
                // placeholders never appear.
                if (!allResolved) continue;
            }
            rowList.Add(new WindowsPlanQuotaRow(quota.Id, values, quota.HasHint));
        }

        // Every tier gets a list, even if it stays empty, so the result always has all three keys.
        var grouped = Tiers.ToDictionary(tier => tier, _ => new List<string>());
        var shown = new HashSet<string>(StringComparer.Ordinal);
        foreach (var chip in ChipRows) {
            // shown holds only chips processed earlier in ChipRows, so Unless can only refer back
            // to an earlier chip.
            if (chip.Unless is not null && shown.Contains(chip.Unless)) continue;
            // Requiring every feature to be implemented also guarantees rows[id] exists for the
            // indexer in the grants lookup.
            if (!chip.Features.All(Implemented)) continue;
            // A chip is presented once, at the first tier that delivers ALL of it.
            var grants = Tiers.Select(
                tier => chip.Features.All(id => (rows[id].TierBits & (1 << (int)tier)) != 0)).ToArray();
            var first = Array.IndexOf(grants, true);
            // For example, grants of [false, true, true] place the chip under Pro. Grants of
            // [true, false, true] skip it, because a higher tier lacks it. All false gives first =
            // -1 and also skips it.
            if (first < 0 || grants.Skip(first).Any(value => !value)) continue;
            grouped[Tiers[first]].Add(chip.Id);
            shown.Add(chip.Id);
        }

        // Lists are exposed as IReadOnlyList per tier, together with the revision passed in.
        return new WindowsPlanComparison(revision, rowList, grouped
            .ToDictionary(pair => pair.Key, pair => (IReadOnlyList<string>)pair.Value));
    }

    // MARK: - Fallback

    public static readonly WindowsPlanComparison Fallback = new(
        FallbackPolicyRevision,
        [
            new("studio_inputs", [2, 4, 8], true),
            new("link_receivers", [1, 2, 4], true),
            new("builtin_luts", [10, 30, 62], false),
        ],
        new Dictionary<WindowsMembershipTier, IReadOnlyList<string>> {
            [WindowsMembershipTier.Free] = ["record", "live"],
            [WindowsMembershipTier.Pro] = ["clean", "replay", "adjust"],
            [WindowsMembershipTier.Ultra] = [
                "tracks", "virtualCamera", "consolePresets", "filters", "hdCast",
                "customLut", "enhance", "androidControl",
            ],
        });

    /// <summary>
    /// The revision stamped on the Fallback chart.
    /// </summary>
    public const int FallbackPolicyRevision = 14;

    /// The tier at which a feature becomes available, taken from the lowest
    /// bit set in the public tier bitmask.
    public static WindowsMembershipTier MinimumTier(int tierBits) {
        // The lowest set bit wins, so 6 (Pro and Ultra) gives Pro and 4 gives Ultra. A value of 0,
        // or one with only higher bits set, falls through to Free.
        if ((tierBits & (1 << 0)) != 0) return WindowsMembershipTier.Free;
        if ((tierBits & (1 << 1)) != 0) return WindowsMembershipTier.Pro;
        if ((tierBits & (1 << 2)) != 0) return WindowsMembershipTier.Ultra;
        return WindowsMembershipTier.Free;
    }

    /// Tier bitmasks used when no policy is loaded. Unknown keys fall back
    /// to all tiers (7).
    private static readonly IReadOnlyDictionary<string, int> FallbackTierBits
        = new Dictionary<string, int>(StringComparer.Ordinal) {
            ["capture.watermark_removal"] = 6,
            ["capture.instant_replay"] = 6,
            ["capture.silent_replay_mode"] = 6,
            ["capture.highlight_detection"] = 6,
            ["capture.gif_export"] = 6,
            ["image.basic_adjustment"] = 6,
            ["capture.image_adjustment"] = 4,
            ["capture.filter_presets"] = 4,
            ["capture.console_presets"] = 4,
            ["image.custom_lut"] = 4,
            ["image.enhancement"] = 4,
            ["monitor.composition"] = 6,
            ["monitor.exposure_color"] = 4,
            ["studio.concurrent_outputs"] = 6,
            ["studio.independent_audio_tracks"] = 4,
            ["studio.virtual_camera"] = 4,
            ["link.ultra_1080p60"] = 4,
            ["link.android_usb_control"] = 4,
            ["link.android_wireless_control"] = 4,
            ["link.apple_control"] = 4,
            ["link.relay"] = 4,
            ["link.internet_control"] = 4,
            ["link.account_invitation"] = 4,
            ["account.creation_sync"] = 4,
            ["support.extended_diagnostics"] = 4,
            ["support.priority_queue"] = 4,
            ["support.remote_appointment"] = 0,
            ["account.team_audit"] = 0,
        };

    /// <summary>
    /// Unknown keys default to 7, which resolves to Free, while "capture.instant_replay" with 6
    /// resolves to Pro.
    /// </summary>
    public static WindowsMembershipTier FallbackMinimumTier(string featureKey) =>
        MinimumTier(FallbackTierBits.GetValueOrDefault(featureKey, 7));

    /// The tier a blocked feature is gated behind: the live policy's
    /// `TierBits` when a policy is loaded, else the `FallbackTierBits`
    /// mapping. Null (free-accessible) means no upgrade offer is shown.
    public static WindowsMembershipTier? GateTier(WindowsPublishedMembershipPolicy? policy, string featureKey) {
        // The policy's bits are used only when the key exists there; otherwise the fallback table
        // applies even when a policy is loaded.
        var tier = policy is not null && policy.TierBits.TryGetValue(featureKey, out var bits)
            ? MinimumTier(bits)
            : FallbackMinimumTier(featureKey);
        // Free maps to null, so features with bits 0, 7 or an unknown key produce no upgrade tier.
        return tier == WindowsMembershipTier.Free ? null : tier;
    }

    /// <summary>
    /// Any value that is neither Pro nor Ultra, Free included, is labelled "FREE".
    /// </summary>
    public static string TierLabel(WindowsMembershipTier tier) => tier switch {
        WindowsMembershipTier.Pro => "PRO",
        WindowsMembershipTier.Ultra => "ULTRA",
        _ => "FREE",
    };

    /// <summary>
    /// The lowercased enum name, so Ultra becomes "ultra".
    /// </summary>
    public static string TierId(WindowsMembershipTier tier) => tier.ToString().ToLowerInvariant();

    /// <summary>
    /// An explicit focus wins. Otherwise the next enum value above current is chosen, and Ultra
    /// stays Ultra so the choice never runs past the top tier.
    /// </summary>
    public static WindowsMembershipTier SelectedTier(WindowsMembershipTier? focus, WindowsMembershipTier current) =>
        focus ?? (current == WindowsMembershipTier.Ultra ? WindowsMembershipTier.Ultra : current + 1);

    /// Whether Windows can currently actuate a feature after a successful
    /// purchase/restore.
    public static bool DeliveredByThisBuild(string featureId) =>
        Enum.GetValues<WindowsMembershipFeature>()
            .Where(feature => WindowsMembershipAccess.V2Key(feature) == featureId)
            .All(WindowsMembershipAccess.IsDelivered);
}
