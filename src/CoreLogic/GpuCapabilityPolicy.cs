/*
 * Turns probed GPU facts (PCI vendor ID, adapter name, packed driver version, dedicated VRAM,
 * Direct3D feature level, adapter LUIDs) and a user request into a video-enhancement decision. The
 * decision covers which super-resolution, frame-generation and HDR backends run, a quality tier,
 * and a list of reasons. Evaluate is the main entry: it classifies vendor, integration and family,
 * formats the driver, recommends a tier, then resolves each backend. SelectRenderAdapter and
 * ParseWindowsGpuPreference run earlier to pick the adapter, and their outcome comes back as
 * facts.AdapterSelectionReason. The class holds no mutable state; the static regexes are shared
 * read-only, and the key methods map enum values to localization keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace SelvoNor.CoreLogic;

public static class GpuCapabilityPolicy
{
    #region Constants
    /// <summary>
    /// ClassifyVendor compares these against an adapter's VendorId; both AMD IDs map to the same
    /// vendor kind.
    /// </summary>
    public const uint VendorNvidia = 0x10de;
    public const uint VendorAmd = 0x1002;
    public const uint VendorAmdAlt = 0x1022;
    public const uint VendorIntel = 0x8086;
    public const uint VendorMicrosoft = 0x1414;
    public const uint VendorQualcomm = 0x5143;

    /// <summary>
    /// Evaluate allows compute optical flow at or above this level, and also when the level is zero
    /// or negative.
    /// </summary>
    public const int FeatureLevel11_0 = 0xb000;

    /// Minimum NVIDIA driver (531.18) for RTX Video Super Resolution.
    public const int MinNvidiaVsrDriver = 53_118;

    /// <summary>
    /// Binary gigabyte used for every VRAM threshold and by FormatVram.
    /// </summary>
    private const ulong GiB = 1UL << 30;

    /// Auto mode keeps RTX VSR only with at least 3 GB dedicated VRAM; below that
    /// the recommended tier is capped at Light.
    public const ulong RtxVsrAutoMinVramBytes = 3 * GiB;

    /// <summary>
    /// Shared by every localized-resource key below, so changing it renames all of them at once.
    /// </summary>
    private const string KeyPrefix = "video_enhancement/gpu/";
    #endregion

    #region Vendor and family classification

    /// <summary>
    /// A true native flag always wins. Otherwise, an AMD adapter counts as integrated only when its
    /// name matches the APU pattern and has no "RX nnn" model, and Qualcomm always counts. Example:
    /// "AMD Radeon(TM) 780M Graphics" matches "780M Graphics" with no RX number, so the result is
    /// true. An AMD adapter with a null or empty name falls through to the Qualcomm test and
    /// returns false.
    /// </summary>
    public static bool EffectiveIsIntegrated(uint vendorId, string? adapterName, bool nativeIsIntegrated)
    {
        if (nativeIsIntegrated) return true;

        var vendor = ClassifyVendor(vendorId);
        if (vendor == GpuVendorKind.Amd && !string.IsNullOrEmpty(adapterName))
            return AmdApuGraphics.IsMatch(adapterName) && !AmdRxNumber.IsMatch(adapterName);
        return vendor == GpuVendorKind.Qualcomm;
    }

    /// <summary>
    /// Zero maps to Unknown, the Microsoft ID maps to Software, and any unlisted nonzero ID maps to
    /// Other.
    /// </summary>
    public static GpuVendorKind ClassifyVendor(uint vendorId) =>
        vendorId switch
        {
            0 => GpuVendorKind.Unknown,
            VendorNvidia => GpuVendorKind.Nvidia,
            VendorAmd or VendorAmdAlt => GpuVendorKind.Amd,
            VendorIntel => GpuVendorKind.Intel,
            VendorQualcomm => GpuVendorKind.Qualcomm,
            VendorMicrosoft => GpuVendorKind.Software,
            _ => GpuVendorKind.Other,
        };

    /// <summary>
    /// A non-hardware device or the software vendor returns Software before the name is read. A
    /// null name becomes empty so the regexes can run. For AMD and Intel, the integrated flag
    /// overrides name parsing. An Unknown vendor stays Unknown even when isIntegrated is true.
    /// </summary>
    public static GpuFamilyKind ClassifyFamily(uint vendorId, string? adapterName, bool isIntegrated, bool isHardware)
    {
        var vendor = ClassifyVendor(vendorId);
        if (!isHardware || vendor == GpuVendorKind.Software) return GpuFamilyKind.Software;

        var name = adapterName ?? string.Empty;
        switch (vendor)
        {
            case GpuVendorKind.Nvidia:
                return ClassifyNvidia(name);
            case GpuVendorKind.Amd:
                if (isIntegrated) return GpuFamilyKind.AmdIntegrated;
                return ClassifyAmd(name);
            case GpuVendorKind.Intel:
                if (isIntegrated) return GpuFamilyKind.IntelIntegrated;
                // Group 1 is the series letter: "Intel(R) Arc(TM) A770 Graphics" gives Alchemist
                // and "Arc B580" gives Battlemage. Non-Arc discrete Intel names become IntelOther.
                var arc = IntelArcSeries.Match(name);
                if (arc.Success)
                    return char.ToUpperInvariant(arc.Groups[1].Value[0]) == 'B'
                        ? GpuFamilyKind.IntelArcBattlemage
                        : GpuFamilyKind.IntelArcAlchemist;
                return GpuFamilyKind.IntelOther;
            case GpuVendorKind.Unknown:
                return GpuFamilyKind.Unknown;
            default:
                return isIntegrated ? GpuFamilyKind.OtherIntegrated : GpuFamilyKind.OtherDiscrete;
        }
    }

    /// <summary>
    /// The check order matters because the numeric parse maps any leading digit other than 2, 3 or
    /// 4 to RTX 50. "NVIDIA RTX 6000 Ada Generation" is caught by the Ada word as RTX 40, but the
    /// number alone would give digit 6 and RTX 50. Likewise "Quadro RTX 5000" is RTX 20 only
    /// because the text check runs first. "GeForce RTX 4090" yields "4" and RTX 40, and a name with
    /// no RTX model, such as "GeForce GTX 1080", is PreRtx.
    /// </summary>
    private static GpuFamilyKind ClassifyNvidia(string name)
    {
        if (Contains(name, "Blackwell")) return GpuFamilyKind.NvidiaRtx50;
        if (Contains(name, "RTX") && NvidiaAdaWord.IsMatch(name)) return GpuFamilyKind.NvidiaRtx40;
        if (Contains(name, "Quadro RTX") || Contains(name, "TITAN RTX")) return GpuFamilyKind.NvidiaRtx20;
        if (NvidiaRtxWorkstationAmpere.IsMatch(name)) return GpuFamilyKind.NvidiaRtx30;

        var rtx = NvidiaRtxNumber.Match(name);
        if (rtx.Success)
        {
            return rtx.Groups[1].Value switch
            {
                "2" => GpuFamilyKind.NvidiaRtx20,
                "3" => GpuFamilyKind.NvidiaRtx30,
                "4" => GpuFamilyKind.NvidiaRtx40,
                _ => GpuFamilyKind.NvidiaRtx50,
            };
        }
        return GpuFamilyKind.NvidiaPreRtx;
    }

    /// <summary>
    /// Captures the first digit of a four-digit model after "RTX" or "RTX PRO"; the lookahead
    /// rejects five-digit runs.
    /// </summary>
    private static readonly Regex NvidiaRtxNumber = new(@"\bRTX\s*(?:PRO\s*)?(\d)\d{3}(?!\d)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex NvidiaRtxWorkstationAmpere = new(@"\bRTX\s*A\d{3,4}(?!\d)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex NvidiaAdaWord = new(@"\bAda\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Captures a three- or four-digit RX model. EffectiveIsIntegrated uses it to exclude discrete
    /// cards, and ClassifyAmd uses it for the series.
    /// </summary>
    private static readonly Regex AmdRxNumber = new(@"\bRX\s*(\d{3,4})(?!\d)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    private static readonly Regex IntelArcSeries = new(@"\bArc(?:\s*\(TM\))?\s*([AB])\d{3}(?!\d)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Matches APU-style names where "Graphics" follows "Radeon" directly, after an optional "Vega
    /// n" count, or after a model ending in M or S.
    /// </summary>
    private static readonly Regex AmdApuGraphics = new(@"\bRadeon(?:\s*\(TM\))?\s*(?:Vega\s*\d+\s+|\d{3,4}[MS]\s+)?Graphics\b",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Only four-digit RX numbers are split by their leading digit: "RX 7900 XTX" gives '7' and
    /// Rx7000. A three-digit model like "RX 580", an unlisted leading digit, or no RX number at all
    /// gives AmdLegacy.
    /// </summary>
    private static GpuFamilyKind ClassifyAmd(string name)
    {
        var rx = AmdRxNumber.Match(name);
        if (rx.Success)
        {
            var number = rx.Groups[1].Value;
            if (number.Length == 4)
            {
                return number[0] switch
                {
                    '9' => GpuFamilyKind.AmdRx9000,
                    '7' => GpuFamilyKind.AmdRx7000,
                    '6' => GpuFamilyKind.AmdRx6000,
                    '5' => GpuFamilyKind.AmdRx5000,
                    _ => GpuFamilyKind.AmdLegacy,
                };
            }
            return GpuFamilyKind.AmdLegacy;
        }
        return GpuFamilyKind.AmdLegacy;
    }

    /// <summary>
    /// Evaluate also requires the Nvidia vendor before treating one of these four families as RTX.
    /// </summary>
    public static bool IsNvidiaRtx(GpuFamilyKind family) =>
        family is GpuFamilyKind.NvidiaRtx20 or GpuFamilyKind.NvidiaRtx30
            or GpuFamilyKind.NvidiaRtx40 or GpuFamilyKind.NvidiaRtx50;

    /// <summary>
    /// Ordinal, case-insensitive substring test, so results do not depend on the current culture.
    /// </summary>
    private static bool Contains(string haystack, string needle) =>
        haystack.Contains(needle, StringComparison.OrdinalIgnoreCase);
    #endregion

    #region Driver version

    /// <summary>
    /// Splits the 64-bit user-mode driver version into four 16-bit parts, most significant first.
    /// </summary>
    public static (int, int, int, int) UnpackUmdVersion(ulong umd) =>
        ((int)((umd >> 48) & 0xFFFF), (int)((umd >> 32) & 0xFFFF), (int)((umd >> 16) & 0xFFFF), (int)(umd & 0xFFFF));

    /// NVIDIA's public driver number: last digit of the third UMD part followed by the fourth part.
    public static int NvidiaDriverVersion(ulong umd)
    {
        // Zero means the version is unknown. Callers read 0 as "no NVIDIA number", which
        // FormatDriverVersion and Evaluate rely on.
        if (umd == 0) return 0;
        var (_, _, build, revision) = UnpackUmdVersion(umd);
        // A revision above four digits would overflow into the digit taken from the build part, so
        // it is rejected as 0.
        if (revision > 9999) return 0;
        // Example: build 15 and revision 3118 give 5 * 10000 + 3118 = 53118, which equals
        // MinNvidiaVsrDriver and formats as "531.18".
        return build % 10 * 10000 + revision;
    }

    public static string FormatDriverVersion(GpuVendorKind vendor, ulong umd)
    {
        if (umd == 0) return string.Empty;

        // NVIDIA uses the public "531.18" form. When NvidiaDriverVersion returns 0 (revision too
        // large), the dotted four-part form is used instead.
        if (vendor == GpuVendorKind.Nvidia)
        {
            var nvidia = NvidiaDriverVersion(umd);
            if (nvidia > 0)
                return string.Create(CultureInfo.InvariantCulture, $"{nvidia / 100}.{nvidia % 100:00}");
        }

        var (major, minor, build, revision) = UnpackUmdVersion(umd);
        return string.Create(CultureInfo.InvariantCulture, $"{major}.{minor}.{build}.{revision}");
    }
    #endregion

    #region Decision model

    /// <summary>
    /// Returns Unsupported for software, Light for any integrated adapter (by flag or family), and
    /// otherwise applies per-family VRAM thresholds. Example: RTX 40 with 8 GiB gives Quality, and
    /// with 12 GiB gives Ultra.
    /// </summary>
    public static GpuQualityTier RecommendTier(GpuFamilyKind family, ulong dedicatedVramBytes, bool isIntegrated, bool isHardware)
    {
        if (!isHardware || family == GpuFamilyKind.Software) return GpuQualityTier.Unsupported;
        if (isIntegrated || family is GpuFamilyKind.AmdIntegrated or GpuFamilyKind.IntelIntegrated or GpuFamilyKind.OtherIntegrated)
            return GpuQualityTier.Light;

        var vram = dedicatedVramBytes;
        var tier = family switch
        {
            GpuFamilyKind.NvidiaRtx50 => vram >= 12 * GiB ? GpuQualityTier.Ultra : GpuQualityTier.Quality,
            GpuFamilyKind.NvidiaRtx40 => vram >= 12 * GiB ? GpuQualityTier.Ultra
                : vram >= 8 * GiB ? GpuQualityTier.Quality : GpuQualityTier.Balanced,
            GpuFamilyKind.NvidiaRtx30 => vram >= 10 * GiB ? GpuQualityTier.Quality
                : vram >= 6 * GiB ? GpuQualityTier.Balanced : GpuQualityTier.Light,
            GpuFamilyKind.NvidiaRtx20 => vram >= 8 * GiB ? GpuQualityTier.Balanced : GpuQualityTier.Light,
            GpuFamilyKind.NvidiaPreRtx => vram >= 6 * GiB ? GpuQualityTier.Balanced : GpuQualityTier.Light,
            GpuFamilyKind.AmdRx9000 => GpuQualityTier.Quality,
            GpuFamilyKind.AmdRx7000 => vram >= 12 * GiB ? GpuQualityTier.Quality : GpuQualityTier.Balanced,
            GpuFamilyKind.AmdRx6000 => vram >= 12 * GiB ? GpuQualityTier.Quality : GpuQualityTier.Balanced,
            GpuFamilyKind.AmdRx5000 => GpuQualityTier.Balanced,
            GpuFamilyKind.IntelArcBattlemage => vram >= 10 * GiB ? GpuQualityTier.Quality : GpuQualityTier.Balanced,
            GpuFamilyKind.IntelArcAlchemist => GpuQualityTier.Balanced,
            GpuFamilyKind.OtherDiscrete => vram >= 8 * GiB ? GpuQualityTier.Balanced : GpuQualityTier.Light,
            _ => GpuQualityTier.Light,
        };

        // Below 3 GiB, every tier ordered above Light drops to Light, even for fixed-tier
        // families. Unknown VRAM (0) is also capped, so an RX 9000 reporting 0 bytes becomes
        // Light, and an RTX 40 with 2 GiB goes from Balanced to Light.
        if (vram < RtxVsrAutoMinVramBytes && tier > GpuQualityTier.Light) tier = GpuQualityTier.Light;
        return tier;
    }

    /// <summary>
    /// Light and Unsupported allow 1, meaning no generated frames are recommended. Evaluate
    /// compares the requested multiplier against this value.
    /// </summary>
    public static int MaxFrameGenMultiplierFor(GpuQualityTier tier) => tier switch
    {
        GpuQualityTier.Ultra => 4,
        GpuQualityTier.Quality => 3,
        GpuQualityTier.Balanced => 2,
        _ => 1,
    };

    /// <summary>
    /// Unsupported maps to 0, and Evaluate reports that value as the maximum output height.
    /// </summary>
    public static int MaxOutputHeightFor(GpuQualityTier tier) => tier switch
    {
        GpuQualityTier.Quality or GpuQualityTier.Ultra => 2160,
        GpuQualityTier.Balanced => 1440,
        GpuQualityTier.Light => 1080,
        _ => 0,
    };

    /// <summary>
    /// A zero LUID with a fallback reason means no specific adapter is forced. The order is: a
    /// saved user LUID found in the list, then keep the default when it is discrete, then honor
    /// Windows preference 1, and only with preferHighPerformance look for a discrete adapter. A
    /// null or empty list returns NoAdapters.
    /// </summary>
    public static GpuAdapterSelection SelectRenderAdapter(
        IReadOnlyList<GpuAdapterFacts> adapters,
        uint userLuidLow, int userLuidHigh,
        uint highPerformanceLuidLow, int highPerformanceLuidHigh,
        int windowsGpuPreference = 0, bool preferHighPerformance = false)
    {
        if (adapters is null || adapters.Count == 0)
            return new GpuAdapterSelection(0, 0, GpuAdapterSelectionReason.NoAdapters);

        // An all-zero LUID means no saved user choice.
        bool hasUserChoice = userLuidLow != 0 || userLuidHigh != 0;
        if (hasUserChoice)
        {
            foreach (var adapter in adapters)
            {
                if (adapter.LuidLow == userLuidLow && adapter.LuidHigh == userLuidHigh)
                    return new GpuAdapterSelection(adapter.LuidLow, adapter.LuidHigh, GpuAdapterSelectionReason.UserSelected);
            }
        }

        // Once a saved choice exists but is absent from the list, every default-keeping outcome
        // reports SavedAdapterMissing instead of SystemDefault.
        var fallback = hasUserChoice
            ? GpuAdapterSelectionReason.SavedAdapterMissing
            : GpuAdapterSelectionReason.SystemDefault;

        // The first entry is treated as the system default; when it is discrete there is nothing
        // to improve.
        if (!adapters[0].IsIntegrated)
            return new GpuAdapterSelection(0, 0, fallback);

        // Preference 1 keeps the default. It reports the power-saving reason only when no saved
        // choice exists, so the missing-adapter reason takes priority.
        if (windowsGpuPreference == 1)
            return new GpuAdapterSelection(0, 0, hasUserChoice ? fallback : GpuAdapterSelectionReason.WindowsPowerSavingPreference);

        if (!preferHighPerformance)
            return new GpuAdapterSelection(0, 0, fallback);

        // Integrated and Microsoft-vendor adapters are skipped. A nonzero high-performance LUID
        // that matches wins at once. Otherwise the adapter with the most dedicated VRAM wins, and
        // because the comparison is strict, ties keep the earlier one.
        GpuAdapterFacts? best = null;
        foreach (var adapter in adapters)
        {
            if (adapter.IsIntegrated || ClassifyVendor(adapter.VendorId) == GpuVendorKind.Software) continue;

            if ((highPerformanceLuidLow != 0 || highPerformanceLuidHigh != 0)
                && adapter.LuidLow == highPerformanceLuidLow && adapter.LuidHigh == highPerformanceLuidHigh)
            {
                best = adapter;
                break;
            }

            if (best is null || adapter.DedicatedVramBytes > best.Value.DedicatedVramBytes)
                best = adapter;
        }

        // With no discrete hardware adapter in the list, the default stays and the fallback reason
        // is kept.
        if (best is null)
            return new GpuAdapterSelection(0, 0, fallback);
        return new GpuAdapterSelection(best.Value.LuidLow, best.Value.LuidHigh, GpuAdapterSelectionReason.AutoHighPerformance);
    }

    /// Reads "GpuPreference=n;" from the per-app Windows graphics preference value (0–2).
    public static int ParseWindowsGpuPreference(string? registryValue)
    {
        // Example: "SwapEffectUpgradeEnable=1;GpuPreference=2;" splits into two trimmed entries,
        // and the second yields 2. The first valid entry wins. Entries with an empty key, a
        // non-numeric value, or a value outside 0–2 are skipped, and 0 is returned when nothing
        // matches.
        if (string.IsNullOrWhiteSpace(registryValue)) return 0;

        foreach (var part in registryValue.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var separator = part.IndexOf('=');
            if (separator > 0
                && part.AsSpan(0, separator).Trim().Equals("GpuPreference", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(part.AsSpan(separator + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                && value >= 0 && value <= 2)
            {
                return value;
            }
        }
        return 0;
    }

    public static GpuCapabilityDecision Evaluate(GpuCapabilityFacts facts, GpuUserRequest request)
    {
        // Null facts throws. Every later step reads facts without further null checks.
        ArgumentNullException.ThrowIfNull(facts);
        // Reasons are appended in check order. Several branches below add at most one reason each,
        // and later steps may remove one.
        var reasons = new List<GpuDecisionReason>(4);

        // A probe that ran on a non-hardware device goes to the software branch, not the unprobed
        // one.
        bool probed = facts.HasProbe && facts.IsHardwareDevice;

        var vendor = ClassifyVendor(facts.VendorId);
        var integrated = EffectiveIsIntegrated(facts.VendorId, facts.AdapterName, facts.IsIntegrated);
        // Without a probe, the family is Unknown and the tier is Unsupported, while vendor and
        // driver are still derived from whatever facts exist.
        var family = facts.HasProbe
            ? ClassifyFamily(facts.VendorId, facts.AdapterName, integrated, probed)
            : GpuFamilyKind.Unknown;
        var driver = FormatDriverVersion(vendor, facts.DriverUmdVersion);

        var tier = facts.HasProbe
            ? RecommendTier(family, facts.DedicatedVramBytes, integrated, probed)
            : GpuQualityTier.Unsupported;

        // The unprobed result reports no backends and an empty reason list. The positional values
        // 2, 1 and 0 fill the slots that the final return fills with the clamped tier, the
        // frame-gen maximum and the output height.
        if (!facts.HasProbe)
        {
            return new GpuCapabilityDecision(
                vendor, family, driver, facts.DedicatedVramBytes,
                GpuBackendSet.None,
                GpuSrBackend.None, GpuFrameGenBackend.Off, GpuHdrBackend.Sdr,
                GpuQualityTier.Unsupported, 2, 1, 0, false, reasons);
        }

        // The software result overrides the family with Software and uses 1 in the clamped-tier
        // slot.
        if (!probed)
        {
            reasons.Add(GpuDecisionReason.SoftwareRenderer);
            return new GpuCapabilityDecision(
                vendor, GpuFamilyKind.Software, driver, facts.DedicatedVramBytes,
                GpuBackendSet.None,
                GpuSrBackend.None, GpuFrameGenBackend.Off, GpuHdrBackend.Sdr,
                GpuQualityTier.Unsupported, 1, 1, 0, false, reasons);
        }

        // Two cases give the same reason, and else-if prevents it being added twice. One case is a
        // nonzero requested LUID while the actual render device has a different LUID. The other is
        // the selector having already reported the saved adapter as missing.
        if ((facts.RequestedLuidLow != 0 || facts.RequestedLuidHigh != 0)
            && facts.HasRenderDevice && (facts.RenderLuidLow != facts.RequestedLuidLow || facts.RenderLuidHigh != facts.RequestedLuidHigh))
        {
            reasons.Add(GpuDecisionReason.PreferredAdapterUnavailable);
        }
        else if (facts.AdapterSelectionReason == GpuAdapterSelectionReason.SavedAdapterMissing)
        {
            reasons.Add(GpuDecisionReason.PreferredAdapterUnavailable);
        }

        // At most one adapter-situation reason is added. Power saving is named only when the
        // selector chose the integrated adapter for that reason.
        if (integrated && facts.HasDiscreteAdapterOnSystem)
        {
            reasons.Add(facts.AdapterSelectionReason == GpuAdapterSelectionReason.WindowsPowerSavingPreference
                ? GpuDecisionReason.WindowsPowerSavingPreference
                : GpuDecisionReason.RunningOnIntegratedWhileDiscreteExists);
        }
        else if (integrated)
        {
            reasons.Add(GpuDecisionReason.IntegratedGpu);
        }
        else if (facts.AdapterSelectionReason == GpuAdapterSelectionReason.AutoHighPerformance)
        {
            reasons.Add(GpuDecisionReason.AutoHighPerformanceAdapter);
        }

        if (facts.CrossAdapterPresentLikely)
            reasons.Add(GpuDecisionReason.CrossAdapterPresentation);
        // LowVram applies only to discrete adapters with known, nonzero VRAM under 3 GiB. It is
        // removed again at the end when the more specific RTX VSR reason is present.
        if (!integrated && facts.DedicatedVramBytes > 0 && facts.DedicatedVramBytes < RtxVsrAutoMinVramBytes)
            reasons.Add(GpuDecisionReason.LowVram);

        // Shader upscaling and blend frame generation are listed for every probed hardware device;
        // compute optical flow depends on the feature level.
        var backends = GpuBackendSet.D3D11Shader | GpuBackendSet.SmoothBlend;
        bool flSupportsCompute = facts.FeatureLevel <= 0 || facts.FeatureLevel >= FeatureLevel11_0;
        if (flSupportsCompute) backends |= GpuBackendSet.OpticalFlowCompute;

        bool isNvidia = vendor == GpuVendorKind.Nvidia;
        bool isRtx = isNvidia && IsNvidiaRtx(family);
        // A known driver answer, true or false, overrides probe readiness; only a null driver
        // answer falls back to RtxVsrProbeReady.
        bool vsrUseCase = isRtx && (facts.RtxVsrDriverSupported ?? facts.RtxVsrProbeReady);
        if (vsrUseCase) backends |= GpuBackendSet.NvidiaRtxVsr;
        // TrueHDR needs an explicit true from the driver; null counts as unsupported.
        bool rtxTrueHdrSupported = isRtx && (facts.RtxTrueHdrDriverSupported ?? false);
        if (rtxTrueHdrSupported) backends |= GpuBackendSet.NvidiaRtxTrueHdr;

        // Out-of-range modes are clamped, so 5 acts as 2. Mode 1 always uses the shader, mode 0
        // lets low VRAM veto RTX VSR, and mode 2 keeps RTX VSR whenever it is available.
        int engineMode = Math.Clamp(request.SrEngineMode, 0, 2);
        // Unknown VRAM (0) is not treated as a risk, matching the LowVram rule.
        bool vsrLowVramRisk = vsrUseCase && facts.DedicatedVramBytes > 0 && facts.DedicatedVramBytes < RtxVsrAutoMinVramBytes;
        GpuSrBackend sr;
        if (engineMode == 1)
        {
            sr = GpuSrBackend.D3D11Shader;
            if (vsrUseCase) reasons.Add(GpuDecisionReason.UserForcedShader);
        }
        else if (vsrUseCase)
        {
            if (engineMode == 0 && vsrLowVramRisk)
            {
                sr = GpuSrBackend.D3D11Shader;
                reasons.Add(GpuDecisionReason.RtxVsrLowVram);
            }
            else sr = GpuSrBackend.NvidiaRtxVsr;
        }
        else
        {
            // When RTX VSR is unavailable, the reason explains why. A non-RTX NVIDIA card gets
            // RtxVsrNeedsRtxGpu. An RTX card with a parsable driver under 53118 (e.g. 528.49 gives
            // 52849) gets NvidiaDriverTooOld, otherwise RtxVsrDriverUnavailable. Every other
            // vendor gets NonNvidiaUsesShader.
            sr = GpuSrBackend.D3D11Shader;
            if (isNvidia && !isRtx) reasons.Add(GpuDecisionReason.RtxVsrNeedsRtxGpu);
            else if (isRtx)
            {
                var nvidiaDriver = NvidiaDriverVersion(facts.DriverUmdVersion);
                reasons.Add(nvidiaDriver > 0 && nvidiaDriver < MinNvidiaVsrDriver
                    ? GpuDecisionReason.NvidiaDriverTooOld
                    : GpuDecisionReason.RtxVsrDriverUnavailable);
            }
            else reasons.Add(GpuDecisionReason.NonNvidiaUsesShader);
        }

        // When the reported active engine is 1 while RTX VSR was chosen, the decision follows the
        // shader and records a runtime fallback.
        if (sr == GpuSrBackend.NvidiaRtxVsr && request.EnhancementEnabled && facts.ActiveSrEngine == 1)
        {
            sr = GpuSrBackend.D3D11Shader;
            reasons.Add(GpuDecisionReason.RtxVsrRuntimeFallback);
        }

        // SR is cleared only after its reasons are recorded, so the reasons still describe what
        // would run when enhancement is enabled.
        if (!request.EnhancementEnabled) sr = GpuSrBackend.None;

        var recommendedFgMax = MaxFrameGenMultiplierFor(tier);
        bool smoothManual = request.FrameGenAlgorithm == 1;
        GpuFrameGenBackend fg = GpuFrameGenBackend.Off;
        // A multiplier below 2 means frame generation is off. Algorithm 1 uses blend, which needs
        // no compute.
        if (request.EnhancementEnabled && request.FrameGenMultiplier >= 2)
        {
            if (smoothManual) fg = GpuFrameGenBackend.SmoothBlend;
            else
            {
                // Optical flow is refused when the feature level lacks compute, or when the facts
                // report frame generation already active at multiplier 2 or more with algorithm 0.
                var ofHistoryBusy = facts.ActiveFrameGenMultiplier >= 2 && facts.ActiveFrameGenAlgorithm == 0;
                if (!flSupportsCompute || ofHistoryBusy)
                {
                    fg = GpuFrameGenBackend.Off;
                    reasons.Add(GpuDecisionReason.OpticalFlowUnavailable);
                }
                else fg = GpuFrameGenBackend.OpticalFlowCompute;
            }

            // Example: a Balanced tier allows 2, so a requested multiplier of 3 still runs but
            // adds FrameGenAboveRecommendation.
            if (fg != GpuFrameGenBackend.Off && request.FrameGenMultiplier > recommendedFgMax)
                reasons.Add(GpuDecisionReason.FrameGenAboveRecommendation);
        }

        // HDR input gets shader tone mapping by default. A TrueHDR request upgrades it only when
        // supported. TrueHdrUnavailable is recorded only for non-RTX cards or an explicit driver
        // false, so an RTX card with unknown driver support keeps the default silently.
        var hdr = request.HdrInputActive ? GpuHdrBackend.ShaderToneMap : GpuHdrBackend.Sdr;
        if (request.TrueHdrRequested)
        {
            if (rtxTrueHdrSupported)
                hdr = GpuHdrBackend.NvidiaRtxTrueHdr;
            else if (!isRtx || facts.RtxTrueHdrDriverSupported == false)
                reasons.Add(GpuDecisionReason.TrueHdrUnavailable);
        }

        // Disabling enhancement forces frame generation off and SDR, but the reasons gathered
        // above are kept.
        if (!request.EnhancementEnabled)
        {
            fg = GpuFrameGenBackend.Off;
            hdr = GpuHdrBackend.Sdr;
        }

        // Only one LowVram can have been added, so a single Remove drops the generic reason in
        // favor of the specific one.
        if (reasons.Contains(GpuDecisionReason.RtxVsrLowVram)) reasons.Remove(GpuDecisionReason.LowVram);

        // The tier is reported both as the enum and as an integer clamped to 1–4; the frame-gen
        // maximum and output height follow from the tier.
        return new GpuCapabilityDecision(
            vendor, family, driver, facts.DedicatedVramBytes,
            backends, sr, fg, hdr, tier,
            Math.Clamp((int)tier, 1, 4),
            recommendedFgMax,
            MaxOutputHeightFor(tier),
            vsrLowVramRisk,
            reasons);
    }

    /// <summary>
    /// Auto mode (0) becomes 1 when the decision says auto prefers the shader. A null decision or
    /// any other mode returns the clamped user mode unchanged.
    /// </summary>
    public static int ResolveEffectiveSrEngineMode(int userSrEngineMode, GpuCapabilityDecision? decision)
    {
        var mode = Math.Clamp(userSrEngineMode, 0, 2);
        if (mode == 0 && decision?.AutoModePrefersShader == true) return 1;
        return mode;
    }
    #endregion

    #region Localized-resource keys
    /// <summary>
    /// Families with no brand (Software, Unknown, IntelOther and the Other kinds) return an empty
    /// string.
    /// </summary>
    public static string FamilyBrand(GpuFamilyKind family) => family switch
    {
        GpuFamilyKind.NvidiaPreRtx => "NVIDIA GeForce GTX / MX",
        GpuFamilyKind.NvidiaRtx20 => "NVIDIA RTX 20",
        GpuFamilyKind.NvidiaRtx30 => "NVIDIA RTX 30",
        GpuFamilyKind.NvidiaRtx40 => "NVIDIA RTX 40",
        GpuFamilyKind.NvidiaRtx50 => "NVIDIA RTX 50",
        GpuFamilyKind.AmdLegacy => "AMD Radeon RX 500 / Vega",
        GpuFamilyKind.AmdRx5000 => "AMD Radeon RX 5000",
        GpuFamilyKind.AmdRx6000 => "AMD Radeon RX 6000",
        GpuFamilyKind.AmdRx7000 => "AMD Radeon RX 7000",
        GpuFamilyKind.AmdRx9000 => "AMD Radeon RX 9000",
        GpuFamilyKind.AmdIntegrated => "AMD Radeon",
        GpuFamilyKind.IntelArcAlchemist => "Intel Arc A",
        GpuFamilyKind.IntelArcBattlemage => "Intel Arc B",
        GpuFamilyKind.IntelIntegrated => "Intel",
        _ => string.Empty,
    };

    /// <summary>
    /// Each family that FamilyBrand names lands on one of the two _format keys. The generic and
    /// unknown keys cover families without a brand.
    /// </summary>
    public static string FamilyResourceKey(GpuFamilyKind family) => family switch
    {
        GpuFamilyKind.Software => $"{KeyPrefix}family/software",
        GpuFamilyKind.Unknown => $"{KeyPrefix}family/unknown",
        GpuFamilyKind.AmdIntegrated or GpuFamilyKind.IntelIntegrated => $"{KeyPrefix}family/integrated_format",
        GpuFamilyKind.OtherIntegrated => $"{KeyPrefix}family/integrated_generic",
        GpuFamilyKind.IntelOther or GpuFamilyKind.OtherDiscrete => $"{KeyPrefix}family/discrete_generic",
        _ => $"{KeyPrefix}family/series_format",
    };

    /// <summary>
    /// Any tier not listed, including Unsupported, maps to the unsupported key.
    /// </summary>
    public static string TierResourceKey(GpuQualityTier tier) => tier switch
    {
        GpuQualityTier.Light => $"{KeyPrefix}tier/light",
        GpuQualityTier.Balanced => $"{KeyPrefix}tier/balanced",
        GpuQualityTier.Quality => $"{KeyPrefix}tier/quality",
        GpuQualityTier.Ultra => $"{KeyPrefix}tier/ultra",
        _ => $"{KeyPrefix}tier/unsupported",
    };

    /// <summary>
    /// Any backend not listed, including None, maps to the none key.
    /// </summary>
    public static string SrBackendResourceKey(GpuSrBackend backend) => backend switch
    {
        GpuSrBackend.D3D11Shader => $"{KeyPrefix}sr/shader",
        GpuSrBackend.NvidiaRtxVsr => $"{KeyPrefix}sr/rtx_vsr",
        _ => $"{KeyPrefix}sr/none",
    };

    /// <summary>
    /// Any backend not listed, including Off, maps to the off key.
    /// </summary>
    public static string FrameGenBackendResourceKey(GpuFrameGenBackend backend) => backend switch
    {
        GpuFrameGenBackend.OpticalFlowCompute => $"{KeyPrefix}fg/optical_flow",
        GpuFrameGenBackend.SmoothBlend => $"{KeyPrefix}fg/blend",
        _ => $"{KeyPrefix}fg/off",
    };

    /// <summary>
    /// Any backend not listed, including Sdr, maps to the sdr key.
    /// </summary>
    public static string HdrBackendResourceKey(GpuHdrBackend backend) => backend switch
    {
        GpuHdrBackend.ShaderToneMap => $"{KeyPrefix}hdr/shader",
        GpuHdrBackend.NvidiaRtxTrueHdr => $"{KeyPrefix}hdr/truehdr",
        _ => $"{KeyPrefix}hdr/sdr",
    };

    /// <summary>
    /// Unlisted reasons throw, so every new GpuDecisionReason member needs a key here before
    /// Evaluate can emit it for display.
    /// </summary>
    public static string ReasonResourceKey(GpuDecisionReason reason) => reason switch
    {
        GpuDecisionReason.SoftwareRenderer => $"{KeyPrefix}reason/software_renderer",
        GpuDecisionReason.RtxVsrNeedsRtxGpu => $"{KeyPrefix}reason/rtx_vsr_needs_rtx",
        GpuDecisionReason.RtxVsrDriverUnavailable => $"{KeyPrefix}reason/rtx_vsr_driver_unavailable",
        GpuDecisionReason.NonNvidiaUsesShader => $"{KeyPrefix}reason/non_nvidia_shader",
        GpuDecisionReason.UserForcedShader => $"{KeyPrefix}reason/user_forced_shader",
        GpuDecisionReason.TrueHdrUnavailable => $"{KeyPrefix}reason/truehdr_unavailable",
        GpuDecisionReason.OpticalFlowUnavailable => $"{KeyPrefix}reason/optical_flow_unavailable",
        GpuDecisionReason.FrameGenAboveRecommendation => $"{KeyPrefix}reason/frame_gen_heavy",
        GpuDecisionReason.IntegratedGpu => $"{KeyPrefix}reason/integrated_gpu",
        GpuDecisionReason.RunningOnIntegratedWhileDiscreteExists => $"{KeyPrefix}reason/running_on_integrated",
        GpuDecisionReason.CrossAdapterPresentation => $"{KeyPrefix}reason/cross_adapter",
        GpuDecisionReason.NvidiaDriverTooOld => $"{KeyPrefix}reason/nvidia_driver_old",
        GpuDecisionReason.LowVram => $"{KeyPrefix}reason/low_vram",
        GpuDecisionReason.RtxVsrLowVram => $"{KeyPrefix}reason/rtx_vsr_low_vram",
        GpuDecisionReason.RtxVsrRuntimeFallback => $"{KeyPrefix}reason/rtx_vsr_runtime_fallback",
        GpuDecisionReason.PreferredAdapterUnavailable => $"{KeyPrefix}reason/preferred_adapter_unavailable",
        GpuDecisionReason.AutoHighPerformanceAdapter => $"{KeyPrefix}reason/auto_high_performance",
        GpuDecisionReason.WindowsPowerSavingPreference => $"{KeyPrefix}reason/windows_power_saving",
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, null),
    };

    /// Reasons that *downgrade* the request — drive the settings notice badge
    /// and the stage label; the non-NVIDIA shader path, a user-forced shader,
    /// AutoHighPerformance and Windows power saving are informational.
    public static bool IsDowngrade(GpuDecisionReason reason) => reason
        is not GpuDecisionReason.NonNvidiaUsesShader
        and not GpuDecisionReason.UserForcedShader
        and not GpuDecisionReason.AutoHighPerformanceAdapter
        and not GpuDecisionReason.WindowsPowerSavingPreference;

    /// <summary>
    /// Zero gives an empty string. From 1 GiB up, values below 10 show one decimal and larger
    /// values are whole numbers, with "0.#" dropping a trailing zero: 1.5 GiB gives "1.5 GB", 8 GiB
    /// gives "8 GB", and 12.6 GiB gives "13 GB". Smaller sizes are whole mebibytes, truncated, e.g.
    /// "512 MB".
    /// </summary>
    public static string FormatVram(ulong bytes)
    {
        if (bytes == 0) return string.Empty;
        if (bytes >= GiB)
        {
            var gb = bytes / (double)GiB;
            return FormattableString.Invariant($"{Math.Round(gb, gb >= 10 ? 0 : 1):0.#} GB");
        }
        return FormattableString.Invariant($"{bytes / (1UL << 20)} MB");
    }
    #endregion
}
