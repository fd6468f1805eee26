/*
 * Maps firmware-update status JSON and code strings to localization keys, error codes and display
 * text, and builds a support diagnostics object. Most members are pure switches from one string to
 * a key, and unknown input falls back to a default key. GuidedEmptyReleasesErrorCode explains an
 * empty automatic release list by checking the specification, catalog, device count, offer
 * blockers and device version, in that order. BuildEnrichedDiagnostics reuses it and the other
 * status readers to add a client_diagnostics section to exported diagnostics. Localized text picks
 * a branch by language prefix, testing zh-Hant before zh so traditional Chinese is not caught by
 * the general Chinese branch.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.CoreLogic;

public static class HubFirmwarePresentationPolicy
{
    /// <summary>
    /// Listed phases map to "phase/&lt;phase&gt;", and "executing" shares the "writing" key.
    /// Anything else, including an empty string, gives "phase/unknown"; for example "verifying"
    /// gives "phase/verifying" and "paused" gives "phase/unknown".
    /// </summary>
    public static string PhaseLabelKey(string phase) => phase switch
    {
        "status" or "failed" or "prepare" or "execute" or "writing" or "downloading" or "reconnecting" or "verifying" or "verified" or "prepared" or "recovery_required" or "version_confirmed" or "reconnect_required" or "verify_device" => $"phase/{phase}",
        "executing" => "phase/writing",
        _ => "phase/unknown"
    };

    /// <summary>
    /// Only "reconnect_required" selects the reconnect instruction; every other phase, including
    /// unknown ones, tells the user to keep the device connected.
    /// </summary>
    public static string InstructionKey(string phase) => phase == "reconnect_required" ? "reconnect_instruction" : "keep_connected";

    /// <summary>
    /// A failure needs an object holding probe_error with any value other than JSON null, so an
    /// empty string or false still counts. Non-object elements return false before TryGetProperty,
    /// which would throw on them.
    /// </summary>
    public static bool HasProbeFailure(JsonElement status) => status.ValueKind == JsonValueKind.Object
        && status.TryGetProperty("probe_error", out var value)
        && value.ValueKind != JsonValueKind.Null;

    /// <summary>
    /// Picks the message for an empty device list: probe_failed when the probe reported an error,
    /// otherwise no_devices.
    /// </summary>
    public static string EmptyDevicesKey(JsonElement status) => HasProbeFailure(status) ? "probe_failed" : "no_devices";

    /// <summary>
    /// Returns the notes for the first language key that yields at least one non-blank string. The
    /// language must be non-null, because StartsWith is called on it.
    /// </summary>
    public static IReadOnlyList<string> ReleaseNotes(JsonElement notes, string language)
    {
        if (notes.ValueKind != JsonValueKind.Object) return new List<string>();
        // For "zh-Hant" the order is zh-Hant, zh-Hans, zh, en; for "fr" it is fr, en. With "zh"
        // the requested key is tried twice, which only repeats a failed lookup.
        var languages = language.StartsWith("zh", StringComparison.OrdinalIgnoreCase)
            ? new[] { language, "zh-Hans", "zh", "en" }
            : new[] { language, "en" };
        foreach (var key in languages)
        {
            // A missing key or a value that is not an array skips to the next language instead of
            // failing.
            if (!notes.TryGetProperty(key, out var values) || values.ValueKind != JsonValueKind.Array) continue;
            var result = new List<string>();
            foreach (var item in values.EnumerateArray())
            {
                // Non-string and whitespace-only items are dropped, so a language whose array
                // holds only blanks falls through to the next one.
                if (item.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(item.GetString())) result.Add(item.GetString()!);
            }
            if (result.Count > 0) return result;
        }
        // Non-object notes or no usable language give an empty list, never null.
        return new List<string>();
    }

    /// <summary>
    /// Only the four listed lifecycle states get their own key; any other value maps to
    /// lifecycle/unknown.
    /// </summary>
    public static string LifecycleKey(string lifecycle) => lifecycle is "published" or "withdrawn" or "superseded" or "qa_candidate"
        ? $"lifecycle/{lifecycle}"
        : "lifecycle/unknown";

    /// <summary>
    /// A transitionKind of branch_switch overrides the action. Unrecognized actions, including an
    /// empty one, are labelled as an upgrade.
    /// </summary>
    public static string ActionLabelKey(string action, string transitionKind = "")
    {
        if (transitionKind == "branch_switch") return "branch_switch";
        return action switch
        {
            "downgrade" => "downgrade",
            "brand" => "oem_apply",
            "restore" => "oem_restore",
            "recover" => "recover",
            _ => "upgrade"
        };
    }

    /// <summary>
    /// Pass-through codes keep their own key, while synonyms collapse onto one key:
    /// "intent_invalid" and "device_binding_changed" both become "simple_device_changed", and
    /// "payload_hash" becomes "image_hash". Any unlisted code, including catalog error codes or
    /// blockers returned by GuidedEmptyReleasesErrorCode, becomes "unavailable".
    /// </summary>
    public static string ErrorKey(string code) => code switch
    {
        "device_probe_failed" or "catalog_unavailable" or "transport_unqualified" or "helper_missing" or "recovery_required" or "hardware_binding_missing" or "upgrade_path_unqualified" or "server_intent_required" or "no_op_already_verified" or "release_revoked" => code,
        "source_version_unqualified" => "source_version_blocked",
        "already_installed" => "installed_version",
        "product_not_supported_in_trial" => "trial_unsupported",
        "single_device_required" or "single_sample_required" => "single_device_required",
        "intent_changed" or "intent_invalid" or "device_binding_changed" => "simple_device_changed",
        "confirmation_required" or "trial_confirmation_required" => "complete_confirmation",
        "catalog_expired" or "trial_expired" => "catalog_expired_notice",
        "image_hash" or "payload_hash" or "image_layout" => "image_hash",
        _ => "unavailable"
    };

    /// <summary>
    /// Locates which guided release offers are missing from the resolved written release list.
    /// This is deliberately a pure diagnostic/copy module: it never probes USB, fetches a
    /// catalogue or performs a write. Falling through without a recognised topology
    /// returns the generic upgrade-path code.
    /// </summary>
    public static string? GuidedEmptyReleasesErrorCode(
        JsonElement status,
        bool mappingLabMode = false)
    {
        // Null means there is nothing to explain: either no specification was detected or
        // automatic releases already exist.
        var spec = HubFirmwareClient.DetectedSpecification(status);
        if (string.IsNullOrEmpty(spec)) return null;
        var releases = HubFirmwareClient.AutomaticReleases(status, mappingLabMode);
        if (releases.Count > 0) return null;
        // Checks run in order so the earliest cause wins. A missing catalog comes first, then a
        // catalog that is not ready (its own error_code, or catalog_unavailable when that is
        // empty), then a catalog write_blocker.
        if (!status.TryGetProperty("catalog", out var catalog) || catalog.ValueKind != JsonValueKind.Object)
            return "catalog_unavailable";
        if (HubFirmwareClient.Text(catalog, "state") != "ready")
        {
            var catalogError = HubFirmwareClient.Text(catalog, "error_code");
            return string.IsNullOrEmpty(catalogError) ? "catalog_unavailable" : catalogError;
        }
        var writeBlocker = HubFirmwareClient.Text(catalog, "write_blocker");
        if (!string.IsNullOrEmpty(writeBlocker)) return writeBlocker;
        // Exactly one device is required, because the offer lookup below reads only devices[0].
        // Zero or several devices give the generic code.
        if (!status.TryGetProperty("devices", out var devices)
            || devices.ValueKind != JsonValueKind.Array
            || devices.GetArrayLength() != 1)
            return "upgrade_path_unqualified";

        var device = devices[0];
        var deviceId = HubFirmwareClient.Text(device, "device_id");
        // Only offers whose device_id text equals that of the single device are examined; offers
        // without a blockers array are skipped.
        if (status.TryGetProperty("offers", out var offers) && offers.ValueKind == JsonValueKind.Array)
        {
            // firstBlocker keeps the first non-blank blocker across matching offers in document
            // order. For example, ["helper_missing","release_revoked"] yields "helper_missing",
            // while ["helper_missing","source_version_unqualified"] yields
            // "source_version_unqualified".
            string? firstBlocker = null;
            foreach (var offer in offers.EnumerateArray())
            {
                if (HubFirmwareClient.Text(offer, "device_id") != deviceId) continue;
                if (!offer.TryGetProperty("blockers", out var blockers) || blockers.ValueKind != JsonValueKind.Array)
                    continue;
                foreach (var blocker in blockers.EnumerateArray())
                {
                    // Non-string entries become null, so they are skipped together with blank
                    // strings.
                    var text = blocker.ValueKind == JsonValueKind.String ? blocker.GetString() : null;
                    if (string.IsNullOrWhiteSpace(text)) continue;
                    // Prefer the specific source-version blocker over any other blocker
                    // so support reports the actual reason.
                    if (text == "source_version_unqualified") return "source_version_unqualified";
                    firstBlocker ??= text;
                }
            }
            if (!string.IsNullOrEmpty(firstBlocker)) return firstBlocker;
        }
        // This is reached only when no offer blocker was found. Uppercasing makes the hex
        // comparisons below case-insensitive: "3d801200" with a version_raw starting "04" yields
        // source_version_unqualified, while "3D800000", a 6-character tail, or a version starting
        // "05" yield the generic code.
        var tail = HubFirmwareClient.Text(device, "protocol_tail_hex").ToUpperInvariant();
        var rawVersion = HubFirmwareClient.Text(device, "version_raw").ToUpperInvariant();
        // Only the current released-x04 wire identity is reported as a source-version reason.
        // Other tails fall back to the generic upgrade-path code instead of escalating as blocked.
        if (tail.Length == 8 && tail.StartsWith("3D80", StringComparison.Ordinal)
            && tail.EndsWith("00", StringComparison.Ordinal)
            && tail != "3D800000"
            && rawVersion.StartsWith("04", StringComparison.Ordinal))
            return "source_version_unqualified";
        // Every unmatched topology ends here.
        return "upgrade_path_unqualified";
    }

    /// <summary>
    /// Copies the exported diagnostics into a new mutable JsonObject and attaches a
    /// client_diagnostics section summarizing catalog, matching and offers. The input elements are
    /// not modified, and non-object inputs still produce a section filled with defaults.
    /// </summary>
    public static JsonObject BuildEnrichedDiagnostics(
        JsonElement exportResult,
        JsonElement status,
        string workerMode,
        string appVersion,
        string osVersion,
        string locale,
        string? userDisplayModelNote = null,
        JsonNode? lastProbeSnapshot = null,
        JsonNode? displayEdidDiagnostics = null,
        string? recentLogTail = null,
        bool mappingLabMode = false)
    {
        // If the export wraps its data in a "diagnostics" object, that inner object is used;
        // otherwise the whole export result is used.
        var rawDiagnostics = exportResult.ValueKind == JsonValueKind.Object
            && exportResult.TryGetProperty("diagnostics", out var nested)
            && nested.ValueKind == JsonValueKind.Object
            ? nested
            : exportResult;

        // Parsing the raw text gives a detached, editable copy. Non-object input starts from an
        // empty object.
        var root = rawDiagnostics.ValueKind == JsonValueKind.Object
            ? JsonNode.Parse(rawDiagnostics.GetRawText()) as JsonObject ?? new JsonObject()
            : new JsonObject();

        // Without a catalog object the state stays "unavailable" and both codes stay null. Empty
        // strings read from the catalog also keep these defaults, so they are exported as JSON
        // null rather than "".
        var catalogState = "unavailable";
        string? catalogErrorCode = null;
        string? writeBlocker = null;
        if (status.ValueKind == JsonValueKind.Object
            && status.TryGetProperty("catalog", out var catalog)
            && catalog.ValueKind == JsonValueKind.Object)
        {
            var state = HubFirmwareClient.Text(catalog, "state");
            if (!string.IsNullOrEmpty(state)) catalogState = state;
            var catalogError = HubFirmwareClient.Text(catalog, "error_code");
            if (!string.IsNullOrEmpty(catalogError)) catalogErrorCode = catalogError;
            var blocker = HubFirmwareClient.Text(catalog, "write_blocker");
            if (!string.IsNullOrEmpty(blocker)) writeBlocker = blocker;
        }

        var specCode = HubFirmwareClient.DetectedSpecification(status);
        var specDisplay = HubFirmwareClient.DetectedSpecificationDisplay(status);
        var workerDetectedProductId = status.ValueKind == JsonValueKind.Object
            ? HubFirmwareClient.Text(status, "detected_product_id")
            : "";
        // mappingLabMode forces automatic_matching to true. Otherwise only a literal JSON true
        // counts, not the string "true" or the number 1.
        var automaticMatching = mappingLabMode
            || (status.ValueKind == JsonValueKind.Object
                && status.TryGetProperty("automatic_matching", out var autoMatchFlag)
                && autoMatchFlag.ValueKind == JsonValueKind.True);
        // releases_count is the raw length of status.releases. The automatic count and the guided
        // reason below use the same mappingLabMode, so all three describe the same mode.
        var releasesCount = status.ValueKind == JsonValueKind.Object
            && status.TryGetProperty("releases", out var releasesEl)
            && releasesEl.ValueKind == JsonValueKind.Array
                ? releasesEl.GetArrayLength()
                : 0;
        var automaticCount = status.ValueKind == JsonValueKind.Object
            ? HubFirmwareClient.AutomaticReleases(status, mappingLabMode).Count
            : 0;
        // The object guard matters: GuidedEmptyReleasesErrorCode calls status.TryGetProperty,
        // which throws on non-object elements.
        var guidedEmptyReason = status.ValueKind == JsonValueKind.Object
            ? GuidedEmptyReleasesErrorCode(status, mappingLabMode)
            : null;
        var probeError = status.ValueKind == JsonValueKind.Object
            ? HubFirmwareClient.Text(status, "probe_error")
            : "";

        var offersSummary = new JsonArray();
        if (status.ValueKind == JsonValueKind.Object
            && status.TryGetProperty("offers", out var offers)
            && offers.ValueKind == JsonValueKind.Array)
        {
            // At most 64 offers are summarized. The post-increment counts an offer before the
            // check, so indices 0 through 63 are included and the 65th offer breaks the loop.
            // Blank blocker strings are kept here, unlike in GuidedEmptyReleasesErrorCode.
            const int MaxOfferRows = 64;
            var taken = 0;
            foreach (var offer in offers.EnumerateArray())
            {
                if (taken++ >= MaxOfferRows) break;
                var blockers = new JsonArray();
                if (offer.TryGetProperty("blockers", out var blockersEl) && blockersEl.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in blockersEl.EnumerateArray())
                    {
                        if (item.ValueKind != JsonValueKind.String) continue;
                        var s = item.GetString();
                        if (s is not null) blockers.Add(s);
                    }
                }
                offersSummary.Add(new JsonObject
                {
                    ["release_id"] = HubFirmwareClient.Text(offer, "release_id"),
                    ["product_id"] = HubFirmwareClient.Text(offer, "product_id"),
                    ["action"] = HubFirmwareClient.Text(offer, "action"),
                    ["available"] = offer.TryGetProperty("available", out var availEl) && availEl.ValueKind == JsonValueKind.True,
                    ["blockers"] = blockers
                });
            }
        }

        // The sequence node is cloned because a JsonNode can have only one parent, and it still
        // sits in root. Attaching the original would throw, and a missing sequence is written as
        // 0.
        var catalogSequence = root["catalog_sequence"]?.DeepClone() ?? JsonValue.Create(0);

        // Null-valued entries are still written as explicit JSON null properties, so every key is
        // present in every bundle. The timestamp uses UTC round-trip ("O") format, and a blank
        // workerMode is reported as "production".
        var mergedExtra = new JsonObject
        {
            ["schema_version"] = 2,
            ["exported_at"] = DateTimeOffset.UtcNow.ToString("O"),
            ["platform"] = "windows",
            ["worker_mode"] = string.IsNullOrWhiteSpace(workerMode) ? "production" : workerMode,
            ["app_info"] = new JsonObject
            {
                ["version"] = appVersion,
                ["os_version"] = osVersion,
                ["locale"] = locale
            },
            ["catalog"] = new JsonObject
            {
                ["state"] = catalogState,
                ["error_code"] = catalogErrorCode is null ? null : JsonValue.Create(catalogErrorCode),
                ["write_blocker"] = writeBlocker is null ? null : JsonValue.Create(writeBlocker),
                ["sequence"] = catalogSequence
            },
            ["matching"] = new JsonObject
            {
                ["automatic_matching"] = automaticMatching,
                ["detected_spec_code"] = string.IsNullOrEmpty(specCode) ? null : JsonValue.Create(specCode),
                ["detected_spec_display"] = string.IsNullOrEmpty(specDisplay) ? null : JsonValue.Create(specDisplay),
                ["worker_detected_product_id"] = string.IsNullOrEmpty(workerDetectedProductId) ? null : JsonValue.Create(workerDetectedProductId),
                ["bootloader_recovery_mode"] = HubFirmwareClient.BootloaderRecoveryMode(status),
                ["recovery_required"] = HubFirmwareClient.HasRecoveryJournal(status),
                ["probe_error"] = string.IsNullOrEmpty(probeError) ? null : JsonValue.Create(probeError),
                ["releases_count"] = releasesCount,
                ["automatic_releases_count"] = automaticCount,
                ["guided_empty_reason"] = guidedEmptyReason is null ? null : JsonValue.Create(guidedEmptyReason),
                ["offers_summary"] = offersSummary
            }
        };

        // The note is trimmed and capped at its first 200 characters, so a 250-character note
        // keeps characters 0 through 199. An empty or whitespace-only note is omitted entirely.
        var userNote = (userDisplayModelNote ?? string.Empty).Trim();
        if (!string.IsNullOrEmpty(userNote))
        {
            const int maxNoteChars = 200;
            if (userNote.Length > maxNoteChars) userNote = userNote[..maxNoteChars];
            mergedExtra["user_display_model_note"] = userNote;
        }

        // Caller nodes are deep-cloned so they can be attached even if they already belong to
        // another tree, and later edits on either side do not leak across.
        if (lastProbeSnapshot is not null) mergedExtra["last_probe_snapshot"] = lastProbeSnapshot.DeepClone();
        if (displayEdidDiagnostics is not null) mergedExtra["display_edid_diagnostics"] = displayEdidDiagnostics.DeepClone();
        // The last 32 * 1024 = 32768 characters are kept, so the newest log lines at the end
        // survive. For example, a 40000-character tail loses its first 7232 characters.
        if (!string.IsNullOrWhiteSpace(recentLogTail))
        {
            // Keep support bundles bounded even if an older caller supplies an unexpectedly large tail.
            mergedExtra["recent_app_log_tail"] = recentLogTail.Length <= 32 * 1024
                ? recentLogTail
                : recentLogTail[^(32 * 1024)..];
        }

        // Replaces any client_diagnostics property that the export already carried.
        root["client_diagnostics"] = mergedExtra;
        return root;
    }

    /// <summary>
    /// probe_failed and catalog_unavailable can both appear, in that order, and keep_connected is
    /// added only when neither does. A non-object status yields ["catalog_unavailable"].
    /// </summary>
    public static IReadOnlyList<string> StatusMessageKeys(JsonElement status)
    {
        var keys = new List<string>();
        if (HasProbeFailure(status)) keys.Add("probe_failed");
        if (status.ValueKind != JsonValueKind.Object
            || !status.TryGetProperty("catalog", out var catalog)
            || HubFirmwareClient.Text(catalog, "state") != "ready")
            keys.Add("catalog_unavailable");
        if (keys.Count == 0) keys.Add("keep_connected");
        return keys;
    }

    /// <summary>
    /// Inputs are trimmed and uppercased, so "cs5466" or " 4k144 " match. The first test wins: a
    /// chip containing CS5466 together with spec "4K60" returns the P144 code. An unmatched
    /// non-empty chip gives the generic hub code, and an empty chip with an unmatched spec gives
    /// "".
    /// </summary>
    public static string HardwarePlatformCode(string? chip, string? specification = null)
    {
        var normalizedChip = (chip ?? string.Empty).Trim().ToUpperInvariant();
        var normalizedSpec = (specification ?? string.Empty).Trim().ToUpperInvariant();
        if (normalizedChip.Contains("CS5466", StringComparison.Ordinal) || normalizedSpec == "4K144") return "ZALDANO-P144";
        if (normalizedChip.Contains("CS5366", StringComparison.Ordinal) || normalizedSpec == "4K60") return "ZALDANO-P60";
        return normalizedChip.Length > 0 ? "ZALDANO-HUB" : "";
    }

    /// <summary>
    /// A null language is treated as empty and gets the English label. Matching is a
    /// case-insensitive prefix, so "ZH-HANT-TW" takes the first branch and "zh-CN" the second.
    /// </summary>
    public static string HardwareCodeLabel(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "硬體代號",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "硬件代号",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "ハードウェアコード",
        _ => "Hardware ID"
    };

    /// <summary>
    /// Uses the same prefix order and English fallback as HardwareCodeLabel.
    /// </summary>
    public static string DisclaimerSummary(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "免責聲明：僅限正品 Pririlia 硬體，切勿混刷他牌裝置。",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "免责声明：仅限正品 Pririlia 硬件，切勿混刷其他品牌设备。",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "免責事項：Pririlia 正規品専用。他社製機器への書込は故障の原因となります。",
        _ => "Disclaimer: For genuine Pririlia hardware only; third-party flashing risks damage."
    };

    /// <summary>
    /// Uses the same prefix order and English fallback as HardwareCodeLabel.
    /// </summary>
    public static string DisclaimerAction(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "查看完整免責聲明",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "查看完整免责声明",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "免責事項の全文",
        _ => "Full Disclaimer"
    };

    /// <summary>
    /// Uses the same prefix order and English fallback as HardwareCodeLabel.
    /// </summary>
    public static string FaqButtonTitle(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "常見問題",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "常见问题",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "よくある質問",
        _ => "FAQ"
    };

    /// <summary>
    /// Uses the same prefix order and English fallback as HardwareCodeLabel.
    /// </summary>
    public static string FaqDialogTitle(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "裝置韌體常見問題與排查",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "设备固件常见问题与排查",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "ファームウェア更新 FAQ",
        _ => "Firmware Update FAQ & Troubleshooting"
    };

    /// <summary>
    /// Uses the same prefix order and English fallback as HardwareCodeLabel.
    /// </summary>
    public static string FaqVersionHintLink(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "不知道選哪個？查看對比",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "不知道选哪个？查看对比",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "選び方を見る",
        _ => "Which version to pick?"
    };

    /// <summary>
    /// Uses the same prefix order and English fallback as HardwareCodeLabel.
    /// </summary>
    public static string FaqConnectHintLink(string? language) => (language ?? "") switch
    {
        var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => "辨識不到 / 無法連線？查看排查",
        var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => "识别不到 / 连不上？查看排查",
        var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => "認識されない場合の対処",
        _ => "Not detected? Troubleshooting"
    };

    /// <summary>
    /// Id is the language-independent key; Question and Answer are localized text, and Answer
    /// embeds newlines for line breaks.
    /// </summary>
    public sealed record HubFirmwareFaqItem(string Id, string Question, string Answer);

    /// <summary>
    /// Every language branch of FaqItems returns exactly these five ids in this order. An added or
    /// reordered item must change each branch and this list together.
    /// </summary>
    public static IReadOnlyList<string> ExpectedFaqIds { get; } = new[]
    {
        "version_choice",
        "connect_troubleshoot",
        "edid_builtin",
        "power_loss_recovery",
        "genuine_hardware"
    };

    /// <summary>
    /// Builds a new array on every call and chooses the language with the same prefix rules as the
    /// label methods; unmatched or null languages get English.
    /// </summary>
    public static IReadOnlyList<HubFirmwareFaqItem> FaqItems(string? language)
    {
        return (language ?? "") switch
        {
            var value when value.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) => new[]
            {
                new HubFirmwareFaqItem("version_choice", "這麼多版本，我應該選哪一個？", "• 正常使用 / 首次升級：選第 1 位「4K60 · 穩定版」或「4K144 · 標準版」。\n• 支援 VRR 的電競螢幕 / 旗艦電視：4K144 型號可選第 2 位「VRR 版」。\n• 4K 電視偏色、發灰、閃屏，或有畫面沒聲音 / 聲霸爆音：切換到「通用相容版 (4K60 SDR8 + LPCM 2.0)」。\n• 2014–2018 年老式電視 / 老投影機黑屏、無訊號、花屏：切換到「老電視相容版 (1080p60 HDMI 1.4)」。\n所有版本均支援隨時免費無限次互切；若目前畫面與聲音正常，無須更換。"),
                new HubFirmwareFaqItem("connect_troubleshoot", "插上一直提示「未偵測到裝置」怎麼辦？", "請依序確認以下項目：\n1. 確認插在投屏線側面的「PD / 升級口」，而非 HDMI 口；\n2. 更換確認支援資料傳輸的 USB 線（部分手機快充線僅供電、無資料線芯）；\n3. 拔除多餘 USB 集線器，改插電腦主機原生 USB 口，且每次僅連接一台裝置；\n4. 點擊右上角「重新讀取裝置」。若使用 Mac 遇 4K60 C-to-C 握手卡住，改用「USB-A 轉接頭 + A-to-C 資料線」或直接在 Windows 完成升級即可。"),
                new HubFirmwareFaqItem("edid_builtin", "為什麼 EDID 偵測顯示「RGT 0x5211（內建 EDID）」而不是我家電視型號？", "這是正常現象。為確保與 Switch、遊戲機及電腦穩定握手，投屏線內建一套虛擬 EDID（RGT 0x5211）回應主機，因此透過投屏線本身無法讀取後方電視品牌型號。\n若切換相容版後仍需技術排查：請在 EDID 卡片下方選填您的電視/顯示器型號；若筆電附帶原生 HDMI 口，也可暫時將電視 HDMI 線直插電腦 3 秒後點擊「發送韌體診斷」，並將 Update ID 提供給客服。"),
                new HubFirmwareFaqItem("power_loss_recovery", "升級到一半不小心拔線、休眠或斷電會變磚嗎？", "不會輕易變磚，支援恢復模式自救。韌體升級採用多重校驗機制，且僅更新應用區、絕不改寫底層安全引導區。若中途意外中斷，請重新將裝置插回電腦並點擊「重新讀取裝置」，識別到恢復模式後重新寫入第 1 位穩定版/標準版即可恢復。"),
                new HubFirmwareFaqItem("genuine_hardware", "第三方品牌外觀相似的線材可以用這個工具刷機嗎？", "不支援，請勿嘗試。本工具專為正品 Pririlia 硬體設計與驗證；他牌電路與引導區定義可能不同，混刷可能導致永久損壞，風險需自行承擔。")
            },
            var value when value.StartsWith("zh", StringComparison.OrdinalIgnoreCase) => new[]
            {
                new HubFirmwareFaqItem("version_choice", "这么多版本，我应该选哪一个？", "• 正常使用 / 首次升级：选第 1 位「4K60 · 稳定版」或「4K144 · 标准版」。\n• 支持 VRR 的电竞显示器 / 旗舰电视：4K144 型号可选第 2 位「VRR 版」。\n• 4K 电视偏色、发灰、闪屏，或有画面没声音 / 回音壁爆音：切换到「通用兼容版 (4K60 SDR8 + LPCM 2.0)」。\n• 2014–2018 年老式电视 / 老投影仪黑屏、无信号、花屏：切换到「老电视兼容版 (1080p60 HDMI 1.4)」。\n所有版本均支持随时免费无限次互切；若当前画面与声音正常，无需更换。"),
                new HubFirmwareFaqItem("connect_troubleshoot", "插上一直提示“未检测到设备”怎么办？", "请按以下顺序快速自查：\n1. 确认插在投屏线侧面的「PD / 升级口」，而不是 HDMI 口；\n2. 更换确认支持数据传输的 USB 线（部分手机快充线仅供电、无数据线芯）；\n3. 拔掉多余 USB 扩展设备，直插电脑原生 USB 口，且每次只连接一台待升级设备；\n4. 点击右上角「重新读取设备」。如用 Mac 直连 4K60 线遇 Type-C 充电握手卡住，请改用「USB-A 转接头 + A-to-C 数据线」或在本工具（Windows）中直接完成升级。"),
                new HubFirmwareFaqItem("edid_builtin", "为什么 EDID 检测显示「RGT 0x5211（芯片内置 EDID）」而不是我家电视型号？", "这是正常现象。为保证与 Switch、游戏机及电脑稳定握手，投屏线内置了一套虚拟 EDID（RGT 0x5211）应答主机，因此透过投屏线本身无法读取后方电视品牌型号。\n若切换兼容版后仍需技术排查：请在 EDID 检测卡片下方选填您的电视/显示器型号；若电脑自带原生 HDMI 口，也可临时将电视 HDMI 线直插电脑 3 秒后点击「发送固件诊断」，并把 Update ID 发给客服。"),
                new HubFirmwareFaqItem("power_loss_recovery", "升级到一半不小心拔线、休眠或断电会变砖吗？", "不会轻易变砖，支持恢复模式自救。固件升级采用多重校验机制，且仅更新应用区、绝不改写底层安全引导区。若中途意外中断，请重新将设备插回电脑并点击「重新读取设备」，识别到恢复模式后重新写入第 1 位稳定版/标准版即可恢复。"),
                new HubFirmwareFaqItem("genuine_hardware", "第三方品牌外观相似的投屏线可以用这个工具刷机吗？", "不支持，请勿尝试。本工具专为正品 Pririlia 硬件设计并经过实机验证；不同品牌电路与引导区定义可能不同，混刷可能导致永久损坏，风险需自行承担。")
            },
            var value when value.StartsWith("ja", StringComparison.OrdinalIgnoreCase) => new[]
            {
                new HubFirmwareFaqItem("version_choice", "どのファームウェアを選べばよいですか？", "• 通常利用 / 初回更新：先頭の「4K60 安定版」または「4K144 標準版」を選択してください。\n• VRR 対応ゲーミングモニター / テレビ：4K144 モデルでは 2 番目の「VRR 版」を選択できます。\n• 4K テレビの色味異常・ちらつき・音が出ない場合：「汎用互換版 (4K60 SDR8 + LPCM 2.0)」に切り替えてください。\n• 2014〜2018 年頃の旧型テレビ / プロジェクターで映像が出ない場合：「旧型テレビ互換版 (1080p60 HDMI 1.4)」をお試しください。\nすべてのバージョンは何度でも無料で切り替え可能です。現在の表示・音声に問題がなければ変更不要です。"),
                new HubFirmwareFaqItem("connect_troubleshoot", "「デバイスが見つかりません」と表示される場合は？", "次の手順でご確認ください：\n1. HDMI 側ではなく、本体の「PD / 更新用ポート」に接続していること\n2. 充電専用ではないデータ通信対応の USB ケーブルを使用していること\n3. 不要な USB ハブを外し PC 本体の USB 端子に 1 台だけ接続すること\n4. 右上の「デバイスを再読み込み」をクリックすること（Mac で 4K60 が認識されない場合も本 Windows PC で更新可能です）。"),
                new HubFirmwareFaqItem("edid_builtin", "EDID 検出にテレビの型番ではなく「RGT 0x5211（内蔵 EDID）」と表示されるのはなぜ？", "正常な動作です。安定した映像出力のため、アダプター本体が仮想 EDID（RGT 0x5211）を返しており、背面のテレビ型番は自動読み取りされません。\n互換版でも改善しない場合は、EDID カード下の入力欄にテレビ型番をご記入いただくか、PC に HDMI 端子がある場合は一時的にテレビを直結（約 3 秒）してから「ファームウェア診断を送信」を押し、Update ID をサポートにお知らせください。"),
                new HubFirmwareFaqItem("power_loss_recovery", "更新中にケーブルが抜けたり電源が切れたりすると故障しますか？", "ブートローダー領域は保護されており書き換えられないため、簡単に故障することはありません。中断した場合は再接続し、「デバイスを再読み込み」を押してリカバリーモードから先頭の安定版／標準版を書き込んでください。"),
                new HubFirmwareFaqItem("genuine_hardware", "他社製の似たケーブルにもこのツールで書き込みできますか？", "非対応です。絶対にお試しにならないでください。本ツールは Pririlia 正規品ハードウェア専用です。他社製品への書き込みは永久的な故障の原因となり、保証対象外となります。")
            },
            _ => new[]
            {
                new HubFirmwareFaqItem("version_choice", "Which firmware version should I choose?", "• Everyday use / first update: Pick #1 \"4K60 · Stable\" or \"4K144 · Standard\".\n• VRR gaming monitors / flagship TVs: For 4K144 models, pick #2 \"VRR Edition\".\n• Washed-out color, flicker, or no audio / soundbar pop on 4K TVs: Switch to \"General Compatibility (4K60 SDR8 + LPCM 2.0)\".\n• Black screen / no signal on 2014–2018 legacy TVs or projectors: Switch to \"Legacy TV Compatibility (1080p60 HDMI 1.4)\".\nSwitching between versions is free and unlimited. If video and audio work well, stay on Stable / Standard."),
                new HubFirmwareFaqItem("connect_troubleshoot", "Device not detected — what should I check?", "Check these steps:\n1. Plug into the side PD / Update USB-C port (not HDMI).\n2. Use a data-capable USB cable (charge-only cables lack data wires).\n3. Disconnect extra USB hubs, plug directly into a native PC USB port, and connect only one device.\n4. Click \"Re-read Device\" at the top right. (If a 4K60 cable stalls on Mac USB-C handshake, you can also complete the update right here on Windows.)"),
                new HubFirmwareFaqItem("edid_builtin", "Why does Display EDID show RGT 0x5211 (built-in EDID) instead of my TV model?", "This is completely normal. For stable console and PC handshakes, the cable presents an internal virtual EDID (RGT 0x5211), so the downstream TV brand cannot be read through the cable itself.\nIf compatibility issues persist: type your TV/monitor model into the optional note box below the EDID card, or optionally plug the TV HDMI cable directly into a native laptop HDMI port for 3 seconds, then click \"Send Firmware Diagnostics\" and share the Update ID with support."),
                new HubFirmwareFaqItem("power_loss_recovery", "Will unplugging, sleep, or power loss mid-update brick the device?", "No. Multiple integrity checks protect the low-level Bootloader, which is never overwritten during updates. If interrupted, reconnect the cable, click \"Re-read Device\", and re-flash the #1 Stable / Standard build in Recovery Mode."),
                new HubFirmwareFaqItem("genuine_hardware", "Can this tool flash third-party cables?", "No — do not attempt it. This utility is strictly for genuine Pririlia hardware. Flashing other brands risks permanent hardware damage at your own risk.")
            }
        };
    }
}
