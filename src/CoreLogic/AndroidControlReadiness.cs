using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>Classifies ADB touch-injection readiness across vendors.</summary>
public static class AndroidControlReadiness
{
    /// <summary>Properties probed in the same shell exchange as the injection
    /// check (one tool-spawn per refresh). An ROM identifier may be
    /// legitimately absent; do not invent defaults for missing values.</summary>
    public static readonly System.Collections.Generic.IReadOnlyList<string> ProbedProperties =
    [
        "ro.product.manufacturer",
        "ro.miui.ui.version.name",
        "ro.mi.os.version.name",
        "ro.build.version.oplusrom",
        "ro.build.version.opporom",
        "ro.vivo.os.version",
        "ro.build.version.emui",
        "hw_sc.build.platform.version",
    ];

    /// <summary>Shell command sent over ADB. Key event 0 is harmless even if
    /// injection is allowed.</summary>
    public static string ProbeScript { get; } =
        string.Join("; ", ProbedProperties.Select(prop => $"echo \"{prop}=$(getprop {prop})\"")) +
        "; input keyevent 0 2>&1; echo \"pririlia_input_exit=$?\"";

    /// <summary>
    /// Stable lowercase names for vendors; anything unmapped, including future enum values, falls
    /// back to "other".
    /// </summary>
    public static string VendorWireName(AndroidControlVendor vendor) => vendor switch
    {
        AndroidControlVendor.Xiaomi => "xiaomi",
        AndroidControlVendor.Oppo => "oppo",
        AndroidControlVendor.Vivo => "vivo",
        AndroidControlVendor.Huawei => "huawei",
        _ => "other",
    };

    /// <summary>Detect the vendor. Identifier properties (`ro.miui.*`, etc.)
    /// take precedence over `ro.product.manufacturer`: white-label models
    /// (rebadge brands) often report their parent-brand manufacturer while
    /// keeping the ROM identifier.</summary>
    public static AndroidControlVendor DetectVendor(
        System.Collections.Generic.IReadOnlyDictionary<string, string> props)
    {
        // Missing keys read as empty and are treated the same as a property that reported no
        // value.
        System.ArgumentNullException.ThrowIfNull(props);
        string manufacturer = props.GetValueOrDefault("ro.product.manufacturer", "");
        // Order matters: a device carrying both a Xiaomi and an Oppo identifier is reported as
        // Xiaomi. Manufacturer comparison is exact, so callers must pass lowercased values, as
        // Classify does.
        if (!string.IsNullOrEmpty(props.GetValueOrDefault("ro.miui.ui.version.name", "")) ||
            !string.IsNullOrEmpty(props.GetValueOrDefault("ro.mi.os.version.name", "")) ||
            manufacturer is "xiaomi" or "redmi" or "poco")
            return AndroidControlVendor.Xiaomi;
        if (!string.IsNullOrEmpty(props.GetValueOrDefault("ro.build.version.oplusrom", "")) ||
            !string.IsNullOrEmpty(props.GetValueOrDefault("ro.build.version.opporom", "")) ||
            manufacturer is "oppo" or "oneplus" or "realme")
            return AndroidControlVendor.Oppo;
        if (!string.IsNullOrEmpty(props.GetValueOrDefault("ro.vivo.os.version", "")) ||
            manufacturer is "vivo" or "iqoo")
            return AndroidControlVendor.Vivo;
        if (!string.IsNullOrEmpty(props.GetValueOrDefault("ro.build.version.emui", "")) ||
            !string.IsNullOrEmpty(props.GetValueOrDefault("hw_sc.build.platform.version", "")) ||
            manufacturer is "huawei" or "honor")
            return AndroidControlVendor.Huawei;
        return AndroidControlVendor.Other;
    }

    /// <summary>
    /// Empty output, a missing exit marker, or any "unauthorized" text short-circuit before
    /// properties are parsed. The vendor is reported only for the blocked case.
    /// </summary>
    public static AndroidControlReadinessResult Classify(string output)
    {
        if (string.IsNullOrEmpty(output))
            return new AndroidControlReadinessResult(AndroidControlReadinessKind.Inconclusive);
        string lower = output.ToLowerInvariant();
        // Checked before the exit marker because an unauthorized device never runs the script, so
        // the marker is absent and the result would otherwise read as inconclusive.
        if (lower.Contains("unauthorized", System.StringComparison.Ordinal))
            return new AndroidControlReadinessResult(AndroidControlReadinessKind.Unauthorized);
        // Without the marker the script did not run to completion, and absent error text cannot be
        // taken as proof that injection works.
        if (!lower.Contains("pririlia_input_exit=", System.StringComparison.Ordinal))
            return new AndroidControlReadinessResult(AndroidControlReadinessKind.Inconclusive);

        // Last value per requested property wins.
        var values = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);
        // Splitting on both '\r' and '\n' with empty entries removed handles CRLF shell output; a
        // key must be a probed property, so stray "x=y" lines from the input command are ignored.
        foreach (string line in lower.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            int idx = line.IndexOf('=', System.StringComparison.Ordinal);
            if (idx <= 0)
                continue;
            string key = line[..idx];
            if (ProbedProperties.Contains(key))
                values[key] = line[(idx + 1)..].Trim();
        }

        // Matching is done on the lowercased text, so "INJECT_EVENTS" and "SecurityException" from
        // the input command are found regardless of case. The exit code itself is not parsed.
        bool blocked = lower.Contains("inject_events", System.StringComparison.Ordinal) ||
                       lower.Contains("securityexception", System.StringComparison.Ordinal);
        return blocked
            ? new AndroidControlReadinessResult(AndroidControlReadinessKind.InjectionBlocked, DetectVendor(values))
            : new AndroidControlReadinessResult(AndroidControlReadinessKind.Ready);
    }

    /// <summary>Wording backing the setup-card state; lives here so the UI
    /// mapping stays headlessly testable (no WinUI types).</summary>
    public static string StatusResourceKey(AndroidControlReadinessResult? result, bool isChecking)
    {
        // An in-progress check overrides any earlier result so the card never shows stale state
        // while refreshing.
        if (isChecking)
            return "android_control/input_checking";
        return result?.StatusResourceKey ?? "android_control/input_unchecked";
    }

    /// <summary>Helper line backing the setup-card state; same headless
    /// contract as <see cref="StatusResourceKey"/>.</summary>
    public static string DetailResourceKey(AndroidControlReadinessResult? result, bool adbChannelReady)
    {
        // With no result yet, the help text depends on whether ADB is usable at all.
        if (result == null)
            return adbChannelReady
                ? "android_control/input_unchecked_help"
                : "android_control/input_needs_debug_help";
        return result.Value.DetailResourceKey;
    }
}
