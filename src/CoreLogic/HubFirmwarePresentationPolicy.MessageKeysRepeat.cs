/*
 * Maps firmware phase, lifecycle, error and status values to fixed message keys and picks
 * localized release notes. Unknown values fall back to generic keys instead of passing through as
 * raw text.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public static class HubFirmwarePresentationPolicy
{
    /// <summary>
    /// Listed phases map to phase/ plus the phase name. Executing shares the writing label, and
    /// anything else becomes phase/unknown.
    /// </summary>
    public static string PhaseLabelKey(string phase) => phase switch
    {
        "status" or "failed" or "prepare" or "execute" or "writing" or "downloading" or "reconnecting" or "verifying" or "verified" or "prepared" or "recovery_required" or "version_confirmed" or "reconnect_required" or "verify_device" => "phase/" + phase,
        "executing" => "phase/writing",
        _ => "phase/unknown"
    };

    public static string InstructionKey(string phase) => phase == "reconnect_required" ? "reconnect_instruction" : "keep_connected";

    /// <summary>
    /// Any probe_error value other than null counts as a failure, even an empty string or false.
    /// </summary>
    public static bool HasProbeFailure(JsonElement status) =>
        status.ValueKind == JsonValueKind.Object && status.TryGetProperty("probe_error", out JsonElement error) && error.ValueKind != JsonValueKind.Null;

    public static string EmptyDevicesKey(JsonElement status) => HasProbeFailure(status) ? "probe_failed" : "no_devices";

    public static IReadOnlyList<string> ReleaseNotes(JsonElement notes, string language)
    {
        if (notes.ValueKind != JsonValueKind.Object) return new List<string>();
        // Tries the requested language first, then zh-Hans and zh for any zh tag, then en; for
        // example, zh-TW tries zh-TW, zh-Hans, zh, en. The first key holding at least one
        // non-blank string wins, so an empty array falls through to the next key.
        string[] ordered = language.StartsWith("zh", System.StringComparison.OrdinalIgnoreCase) ? new[] { language, "zh-Hans", "zh", "en" } : new[] { language, "en" };
        foreach (string key in ordered)
        {
            if (notes.TryGetProperty(key, out JsonElement values) && values.ValueKind == JsonValueKind.Array)
            {
                var result = new List<string>();
                foreach (JsonElement item in values.EnumerateArray()) if (item.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(item.GetString())) result.Add(item.GetString()!);
                if (result.Count > 0) return result;
            }
        }
        return new List<string>();
    }

    public static string LifecycleKey(string lifecycle) => lifecycle is "published" or "withdrawn" or "superseded" or "qa_candidate" ? "lifecycle/" + lifecycle : "lifecycle/unknown";

    /// <summary>
    /// Listed codes keep their own key and two are renamed; every other code, including an empty
    /// one, becomes unavailable.
    /// </summary>
    public static string ErrorKey(string code) => code switch
    {
        "device_probe_failed" or "catalog_unavailable" or "transport_unqualified" or "helper_missing" or "recovery_required" or "hardware_binding_missing" => code,
        "already_installed" => "installed_version",
        "product_not_supported_in_trial" => "trial_unsupported",
        _ => "unavailable"
    };

    public static IReadOnlyList<string> StatusMessageKeys(JsonElement status)
    {
        var keys = new List<string>();
        // A probe failure and an unavailable catalog can both be reported; keep_connected is added
        // only when neither applies.
        if (HasProbeFailure(status)) keys.Add("probe_failed");
        if (status.ValueKind != JsonValueKind.Object || !status.TryGetProperty("catalog", out JsonElement catalog) ||
            HubFirmwareClient.Text(catalog, "state") != "ready") keys.Add("catalog_unavailable");
        if (keys.Count == 0) keys.Add("keep_connected");
        return keys;
    }
}
