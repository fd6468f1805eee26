/*
 * Decides whether two capture-device records describe the same card by reading the VID/PID pairs,
 * raw ids, physical USB instance keys and names that come from DirectShow paths, WinRT ids and
 * fallback ids. Each comparison follows the same order of evidence. Disagreeing VID/PIDs within
 * one device, or on opposite sides, reject a match. Evidence on only one side also rejects a
 * match. After that, an exact shared id, a fuzzy name or an exact name decides. One set of
 * overloads takes CaptureDeviceIdentity records and finds pairs by substring. The other takes raw
 * strings and finds pairs through TryParse, which needs four hex digits after each marker. Resolve
 * and the 4K methods classify a single device from its ids and its advertised MediaFormat list.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Normalizes UVC vendor/product identifiers across Windows enumerators and
/// decides whether a live capture card is actually the same remembered device.
/// </summary>
public static class CaptureDeviceIdentityPolicy
{
    /// <summary>
    /// Words that many capture adapters share, so FuzzyNameMatches never accepts them as the word
    /// that links two names. Only words of four or more characters are checked against this set, so
    /// "usb" is already excluded by its length.
    /// </summary>
    private static readonly HashSet<string> GenericDeviceWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "video", "audio", "capture", "device", "input", "output",
        "card", "usb", "digital", "interface", "controller", "adapter",
        "converter", "hub", "port", "stream", "media", "source"
    };

    /// <summary>
    /// The ids are tried in a fixed priority: device path, then WinRT id, then fallback id. The
    /// first id that TryParse accepts wins, and any later ids are ignored even if they carry a
    /// different VID/PID. When nothing parses, the result is VID 0, PID 0 with source "unresolved"
    /// and no raw value.
    /// </summary>
    public static CaptureUsbIdentity Resolve(string? devicePath, string? winRtDeviceId, string? fallbackId)
    {
        if (TryParse(devicePath, out var fromDevicePath))
        {
            // TryParse always sets the source to "unknown"; this copy replaces it with the name of
            // the enumerator that supplied the id.
            fromDevicePath = fromDevicePath with { Source = "dshow" };
            return fromDevicePath;
        }
        if (TryParse(winRtDeviceId, out var fromWinRt))
        {
            fromWinRt = fromWinRt with { Source = "winrt" };
            return fromWinRt;
        }
        if (TryParse(fallbackId, out var fromFallback))
        {
            fromFallback = fromFallback with { Source = "id" };
            return fromFallback;
        }
        return new CaptureUsbIdentity(0, 0, "unresolved", null);
    }

    /// <summary>True when the DirectShow id is the preferred native device id.</summary>
    public static bool ShouldPreferDirectShow(string? devicePath)
        => !string.IsNullOrWhiteSpace(devicePath);

    /// <summary>
    /// Normalizes each device's best VID/PID across DirectShow, WinRT and WMI ids.
    /// A different VID or PID is a different card, while identical VID/PID may be
    /// the SAME adapter exposed by different enumerators.
    /// </summary>
    public static bool IsSameCaptureDevice(CaptureDeviceIdentity first, CaptureDeviceIdentity second)
    {
        // ExtractVidPids collects the distinct VID/PID substrings across DevicePath, WinRTDeviceId
        // and Id. More than one distinct pair means the record contradicts itself, so no match is
        // claimed.
        var firstVidPids = ExtractVidPids(first);
        var secondVidPids = ExtractVidPids(second);
        if (firstVidPids.Count > 1 || secondVidPids.Count > 1)
            return false;

        var firstVidPid = firstVidPids.SingleOrDefault();
        var secondVidPid = secondVidPids.SingleOrDefault();
        if (firstVidPid is not null && secondVidPid is not null &&
            !firstVidPid.Equals(secondVidPid, StringComparison.OrdinalIgnoreCase))
            return false;

        // Known VID/PID on one side only is treated as missing evidence, never as agreement, so
        // the devices do not match.
        if ((firstVidPid is null) != (secondVidPid is null))
            return false;

        // USB2/USB3 video aliases share VID/PID; only the same physical USB
        // instance proves they are one card.
        if (first.IsCaptureCard &&
            second.IsCaptureCard &&
            IsGenericUsbVideoAliasPair(first.Name, second.Name))
        {
            // This returns before HasExactIdentity is consulted. For a USB2/USB3 name pair,
            // therefore, only equal physical keys from TryGetUsbPhysicalKey can produce a match.
            return HasSameUsbPhysicalInstance(first, second);
        }

        // Compares every id against every id, so a DevicePath on one side that equals the Id on
        // the other side also counts.
        if (HasExactIdentity(first, second))
            return true;

        // Both VID/PIDs are known and already equal at this point, so the name only needs a fuzzy
        // match.
        if (firstVidPid is not null && secondVidPid is not null)
            return FuzzyNameMatches(first.Name, second.Name);

        // Without VID/PID evidence only capture cards with the same name match.
        return first.IsCaptureCard &&
               second.IsCaptureCard &&
               string.Equals(first.Name, second.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Stricter than IsSameCaptureDevice: both sides must be capture cards from the start. With
    /// equal VID/PIDs the names must also fuzzy-match before any exact-id shortcut applies.
    /// </summary>
    public static bool MatchesRememberedCaptureCard(CaptureDeviceIdentity remembered, CaptureDeviceIdentity current)
    {
        if (!remembered.IsCaptureCard || !current.IsCaptureCard)
            return false;

        // When both sides provide stable VID/PID evidence, that hardware identity
        // must match before treating a changed adapter name as the same card.
        var rememberedVidPids = ExtractVidPids(remembered);
        var currentVidPids = ExtractVidPids(current);
        if (rememberedVidPids.Count > 1 || currentVidPids.Count > 1)
            return false;

        var rememberedVidPid = rememberedVidPids.SingleOrDefault();
        var currentVidPid = currentVidPids.SingleOrDefault();
        if (rememberedVidPid is not null && currentVidPid is not null)
        {
            if (!rememberedVidPid.Equals(currentVidPid, StringComparison.OrdinalIgnoreCase))
                return false;

            if (IsGenericUsbVideoAliasPair(remembered.Name, current.Name))
                return HasSameUsbPhysicalInstance(remembered, current);

            if (!FuzzyNameMatches(remembered.Name, current.Name))
                return false;
        }
        else if (rememberedVidPid is not null || currentVidPid is not null)
        {
            return false;
        }

        if (HasExactIdentity(remembered, current))
            return true;

        // Reaching this line with both pairs known means they were equal and the names passed the
        // fuzzy check, so the result is true. HasExactIdentity above only changes the outcome when
        // neither side has a VID/PID.
        if (rememberedVidPid is not null && currentVidPid is not null)
            return true;

        // Neither side has a VID/PID and no id is shared, so only an exact case-insensitive name
        // match is accepted.
        return string.Equals(remembered.Name, current.Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Detects a *positive* conflict — both identities expose stable VID/PID evidence
    /// and the VID or PID differ. An identity whose VID/PID cannot be resolved is not a
    /// conflict.
    /// </summary>
    public static bool HasKnownVidPidConflict(CaptureDeviceIdentity first, CaptureDeviceIdentity second)
    {
        var firstVidPids = ExtractVidPids(first);
        var secondVidPids = ExtractVidPids(second);
        // A record with several distinct VID/PIDs counts as a conflict here. IsSameCaptureDevice
        // returns false for the same input, so the two methods agree that such devices are not the
        // same.
        if (firstVidPids.Count > 1 || secondVidPids.Count > 1)
            return true;

        var firstVidPid = firstVidPids.SingleOrDefault();
        var secondVidPid = secondVidPids.SingleOrDefault();
        return firstVidPid is not null &&
               secondVidPid is not null &&
               !firstVidPid.Equals(secondVidPid, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns one extracted pair, or null when no id carries "VID_" followed later by "PID_".
    /// </summary>
    public static string? ExtractVidPid(CaptureDeviceIdentity device)
    {
        return ExtractVidPids(device).FirstOrDefault();
    }

    /// <summary>
    /// Works on substrings and does not validate hex. It finds "VID_", then the first "PID_" after
    /// it, and ends at the '&amp;' after the PID digits or after at most four characters. For
    /// example, "USB\VID_1234&amp;PID_ABCD&amp;MI_00\7&amp;1" gives "VID_1234&amp;PID_ABCD". A
    /// distant later '&amp;' is ignored because the end is capped at pidIndex+8. The result keeps
    /// the input's casing.
    /// </summary>
    public static string? ExtractVidPid(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        var vidIndex = value.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
        if (vidIndex < 0)
            return null;
        var pidIndex = value.IndexOf("PID_", vidIndex, StringComparison.OrdinalIgnoreCase);
        if (pidIndex < 0)
            return null;

        var end = value.IndexOf('&', pidIndex + 4);
        if (end < 0 || end > pidIndex + 8)
            end = Math.Min(value.Length, pidIndex + 8);
        return value[vidIndex..end];
    }

    /// <summary>
    /// Merges the distinct native-ID families. A normal UVC device exposes the same
    /// VID/PID through DirectShow, WinRT and WMI; identical values are one card, while
    /// a different VID/PID remains a different card and is not silently merged by name.
    /// </summary>
    public static bool IsSameCaptureDevice(
        string firstName, bool firstIsCaptureCard, string? firstDevicePath, string? firstWinRtDeviceId, string? firstFallbackId,
        string secondName, bool secondIsCaptureCard, string? secondDevicePath, string? secondWinRtDeviceId, string? secondFallbackId)
    {
        // Unlike the record overload, each id goes through TryParse, so an id whose four
        // characters after "VID_" or "PID_" are not hex contributes nothing. This overload has no
        // USB2/USB3 alias check.
        var firstVidPids = ResolveKnownVidPids(firstDevicePath, firstWinRtDeviceId, firstFallbackId);
        var secondVidPids = ResolveKnownVidPids(secondDevicePath, secondWinRtDeviceId, secondFallbackId);
        if (firstVidPids.Count > 1 || secondVidPids.Count > 1)
            return false;

        var firstVidPid = firstVidPids.SingleOrDefault();
        var secondVidPid = secondVidPids.SingleOrDefault();
        if (firstVidPid is not null && secondVidPid is not null && !firstVidPid.Equals(secondVidPid, StringComparison.OrdinalIgnoreCase))
            return false;

        if ((firstVidPid is null) != (secondVidPid is null))
            return false;

        // Any raw id equal on both sides, in any field position, proves identity once the VID/PID
        // checks above have passed.
        if (HasExactIdentity(firstDevicePath, firstWinRtDeviceId, firstFallbackId, secondDevicePath, secondWinRtDeviceId, secondFallbackId))
            return true;

        if (firstVidPid is not null && secondVidPid is not null)
            return FuzzyNameMatches(firstName, secondName);

        return firstIsCaptureCard && secondIsCaptureCard &&
               string.Equals(firstName, secondName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Detects a positive VID/PID conflict. Missing VID/PID evidence deliberately counts
    /// as "unknown", never as "same device".
    /// </summary>
    public static bool HasKnownVidPidConflict(
        string? firstDevicePath, string? firstWinRtDeviceId, string? firstFallbackId,
        string? secondDevicePath, string? secondWinRtDeviceId, string? secondFallbackId)
    {
        var firstVidPids = ResolveKnownVidPids(firstDevicePath, firstWinRtDeviceId, firstFallbackId);
        var secondVidPids = ResolveKnownVidPids(secondDevicePath, secondWinRtDeviceId, secondFallbackId);
        if (firstVidPids.Count > 1 || secondVidPids.Count > 1)
            return true;

        var firstVidPid = firstVidPids.SingleOrDefault();
        var secondVidPid = secondVidPids.SingleOrDefault();
        return firstVidPid is not null && secondVidPid is not null &&
               !firstVidPid.Equals(secondVidPid, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Tries, in order, an exact match, then either name containing the other, then any word of the
    /// first name found inside the second. A word qualifies only if it has four or more letters and
    /// is not generic. The check is one-directional: "Zeta Capture" against "ZETA HDMI" matches on
    /// "zeta". "USB Video" against "Video Capture" does not, because "usb" is too short and "video"
    /// is generic. Null or empty on either side gives false.
    /// </summary>
    public static bool FuzzyNameMatches(string? first, string? second)
    {
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
            return false;
        if (string.Equals(first, second, StringComparison.OrdinalIgnoreCase))
            return true;
        if (first.Contains(second, StringComparison.OrdinalIgnoreCase) ||
            second.Contains(first, StringComparison.OrdinalIgnoreCase))
            return true;

        // The separators cover spaces, hyphens, underscores, parentheses and '#'. A '.' stays
        // inside the word.
        var words = first.ToLowerInvariant().Split([' ', '-', '_', '(', ')', '#'], StringSplitOptions.RemoveEmptyEntries);
        return words.Any(word => word.Length >= 4 &&
                                 !GenericDeviceWords.Contains(word) &&
                                 second.Contains(word, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Decides whether a candidate exposes a 4K UVC descriptor, with dedicated
    /// outcomes for the known MS2130 and MS2130S identities. The decision is read-only.
    /// </summary>
    public static FourKDiscoveryDecision DecideFourK(
        string? devicePath,
        string? winRtDeviceId,
        string? fallbackId,
        IReadOnlyList<MediaFormat> formats)
    {
        // The identity comes from Resolve, so only the first parsable id is classified. The
        // branches are checked in order. An identity flagged IsExactWindowsMs2130 that does
        // advertise 4K skips its dedicated branch and lands on the generic hasFourK branch. The
        // third argument is true in every branch except the final fallback.
        var identity = Resolve(devicePath, winRtDeviceId, fallbackId);
        bool hasFourK = HasFourKUvcDescriptor(formats);
        if (identity.IsExactWindowsMs2130 && !hasFourK)
        {
            return new FourKDiscoveryDecision(
                identity,
                false,
                true,
                "known_no_4k_uvc_ms2130",
                "1920×1080 @ 50 FPS");
        }
        if (identity.IsExactWindowsMs2130S && hasFourK)
        {
            return new FourKDiscoveryDecision(
                identity,
                true,
                true,
                "ms2130s_4k_descriptor_read_only",
                "3840x2160 descriptor (DEV/CAP only)");
        }
        if (identity.IsExactWindowsMs2130S)
        {
            return new FourKDiscoveryDecision(
                identity,
                false,
                true,
                "ms2130s_missing_4k_cap_check_usb3",
                "No 4K CAP on the current link; check USB 3.x direct connection");
        }
        if (hasFourK)
        {
            return new FourKDiscoveryDecision(
                identity,
                true,
                true,
                "4k_uvc_descriptor_read_only",
                "3840x2160 descriptor (DEV/CAP only)");
        }
        return new FourKDiscoveryDecision(identity, hasFourK, false, "v1_unchanged", null);
    }

    /// <summary>
    /// Both dimensions must reach 4K UHD: 4096x2160 counts, 3840x1600 does not, and an empty list
    /// gives false.
    /// </summary>
    public static bool HasFourKUvcDescriptor(IReadOnlyList<MediaFormat> formats)
    {
        foreach (var format in formats)
        {
            if (format.Width >= 3840 && format.Height >= 2160)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Reports which 4K frame-rate windows (about 30 FPS and about 60 FPS) the
    /// advertised formats cover.
    /// </summary>
    public static FourKControlAvailability GetFourKControlAvailability(
        IReadOnlyList<MediaFormat> formats)
    {
        // Only formats at or above 3840x2160 are considered, and their MaxFrameRate is tested
        // against two inclusive windows. For example, 59.94 sets has56, 29.97 sets has29, 25 sets
        // neither, and a 1080p format at 60 is skipped. The first result argument is true when
        // either window is hit.
        var has29 = false;
        var has56 = false;
        foreach (var format in formats)
        {
            if (format.Width < 3840 || format.Height < 2160)
                continue;
            if (format.MaxFrameRate is >= 27.0 and <= 30.5)
                has29 = true;
            if (format.MaxFrameRate is >= 52.0 and <= 60.5)
                has56 = true;
        }
        return new FourKControlAvailability(has29 || has56, has29, has56);
    }

    /// <summary>
    /// Extracts the physical USB node (VID/PID plus instance) from Windows device ids.
    /// For composite interfaces (MI_xx) the trailing interface suffix is removed from
    /// the instance so all interfaces map to one node.
    /// Returns null unless exactly one physical key is found.
    /// </summary>
    public static string? TryGetUsbPhysicalKey(CaptureDeviceIdentity device)
    {
        var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in IdentityValues(device))
        {
            if (ExtractVidPid(value)?.ToUpperInvariant() is not { } vidPid)
                continue;
            var normalized = NormalizeUsbIdentity(value);
            var segments = normalized.Split('\\', StringSplitOptions.RemoveEmptyEntries);
            var typeIndex = Array.FindIndex(segments,
                static segment => segment.Contains("VID_", StringComparison.OrdinalIgnoreCase) &&
                                  segment.Contains("PID_", StringComparison.OrdinalIgnoreCase));
            if (typeIndex < 0 || typeIndex + 1 >= segments.Length)
                continue;

            var hardware = segments[typeIndex];
            var instance = segments[typeIndex + 1];
            if (hardware.Contains("&MI_", StringComparison.OrdinalIgnoreCase))
                instance = RemoveCompositeInterfaceSuffix(instance);
            if (!string.IsNullOrWhiteSpace(instance))
                keys.Add("USB:" + vidPid + "|INSTANCE:" + instance);
        }

        // Zero keys, or two different nodes, yield null. HasSameUsbPhysicalInstance then reports
        // false.
        return keys.Count == 1 ? keys.Single() : null;
    }

    /// <summary>
    /// Both keys must be found and equal. An unresolvable key on either side gives false.
    /// </summary>
    private static bool HasSameUsbPhysicalInstance(CaptureDeviceIdentity first, CaptureDeviceIdentity second)
    {
        var firstKey = TryGetUsbPhysicalKey(first);
        var secondKey = TryGetUsbPhysicalKey(second);
        return firstKey is not null &&
               secondKey is not null &&
               firstKey.Equals(secondKey, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only a mixed USB2/USB3 pair qualifies; two USB3 names are not aliases. Because CompactName
    /// keeps digits, "USB 3.0 Video" becomes "USB30VIDEO" and does not contain "USB3VIDEO".
    /// </summary>
    private static bool IsGenericUsbVideoAliasPair(string? first, string? second)
    {
        // Compact names ignore separators and case; a "USB2 Video" / "USB3 Video"
        // pair is treated as aliases of one adapter.
        var compactFirst = CompactName(first);
        var compactSecond = CompactName(second);
        return compactFirst.Contains("USB2VIDEO", StringComparison.Ordinal) &&
               compactSecond.Contains("USB3VIDEO", StringComparison.Ordinal) ||
               compactFirst.Contains("USB3VIDEO", StringComparison.Ordinal) &&
               compactSecond.Contains("USB2VIDEO", StringComparison.Ordinal);
    }

    /// <summary>
    /// Keeps only letters and digits, in upper case. Null becomes an empty string.
    /// </summary>
    private static string CompactName(string? value)
        => new(value?.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray() ?? []);

    /// <summary>
    /// Maps the '#' and '/' separators of interface paths to '\', so they split the same way as
    /// instance ids.
    /// </summary>
    private static string NormalizeUsbIdentity(string value)
        => value.Trim().Replace('#', '\\').Replace('/', '\\').ToUpperInvariant();

    /// <summary>
    /// Strips the last '&amp;' segment only when it is exactly four hex digits.
    /// "7&amp;1A2B&amp;0&amp;0000" becomes "7&amp;1A2B&amp;0", while "7&amp;1A2B&amp;0&amp;00" and
    /// ids without '&amp;' are returned unchanged.
    /// </summary>
    private static string RemoveCompositeInterfaceSuffix(string instance)
    {
        var suffixIndex = instance.LastIndexOf('&');
        if (suffixIndex < 0 || instance.Length - suffixIndex - 1 != 4)
            return instance;
        var suffix = instance[(suffixIndex + 1)..];
        return suffix.All(Uri.IsHexDigit) ? instance[..suffixIndex] : instance;
    }

    private static bool HasExactIdentity(CaptureDeviceIdentity first, CaptureDeviceIdentity second)
    {
        // The second side is materialized once so the inner Any does not restart the iterator for
        // each value on the first side.
        var secondValues = IdentityValues(second).ToArray();
        return IdentityValues(first).Any(firstValue =>
            secondValues.Any(secondValue => firstValue.Equals(secondValue, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// The set is case-insensitive, so "vid_1234&amp;pid_abcd" and "VID_1234&amp;PID_ABCD" from
    /// different enumerators count as one pair.
    /// </summary>
    private static HashSet<string> ExtractVidPids(CaptureDeviceIdentity device)
    {
        var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in IdentityValues(device))
        {
            var vidPid = ExtractVidPid(value);
            if (vidPid is not null)
                result.Add(vidPid);
        }
        return result;
    }

    /// <summary>
    /// Lazily yields the non-blank ids in the order DevicePath, WinRTDeviceId, Id.
    /// </summary>
    private static IEnumerable<string> IdentityValues(CaptureDeviceIdentity device)
    {
        if (!string.IsNullOrWhiteSpace(device.DevicePath))
            yield return device.DevicePath;
        if (!string.IsNullOrWhiteSpace(device.WinRTDeviceId))
            yield return device.WinRTDeviceId;
        if (!string.IsNullOrWhiteSpace(device.Id))
            yield return device.Id;
    }

    /// <summary>
    /// "PID_" is searched from the start of the value, not after "VID_". Four hex characters must
    /// follow each marker. The regex step only fills the optional USB fields; a value without a
    /// "USB#" or "USB\" hardware-and-instance segment still parses, with those fields left null.
    /// </summary>
    private static bool TryParse(string? value, out CaptureUsbIdentity identity)
    {
        identity = default!;
        if (string.IsNullOrWhiteSpace(value))
            return false;

        var vidIndex = value.IndexOf("VID_", StringComparison.OrdinalIgnoreCase);
        var pidIndex = value.IndexOf("PID_", StringComparison.OrdinalIgnoreCase);
        if (vidIndex < 0 || pidIndex < 0)
            return false;

        var vidStart = vidIndex + 4;
        var pidStart = pidIndex + 4;
        // Rejects values that end fewer than four characters after either marker, for example
        // "...VID_12".
        if (value.Length < vidStart + 4 || value.Length < pidStart + 4)
            return false;

        if (!int.TryParse(value.AsSpan(vidStart, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var vid) ||
            !int.TryParse(value.AsSpan(pidStart, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var pid))
        {
            return false;
        }

        string? interfaceNumber = null;
        string? instanceId = null;
        string? instanceStem = null;
        // Group 1 is the hardware id, group 2 the optional interface number and group 3 the
        // instance segment, which stops at '#', '\', '{' or '}'.
        var usbMatch = Regex.Match(
            value,
            @"(?:\\\\\?\\)?USB[#\\](VID_[0-9A-F]{4}&PID_[0-9A-F]{4}(?:&MI_([0-9A-F]{2}))?)[#\\]([^#\\{}]+)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (usbMatch.Success)
        {
            interfaceNumber = usbMatch.Groups[2].Success
                ? usbMatch.Groups[2].Value.ToUpperInvariant()
                : null;
            var hardwareId = usbMatch.Groups[1].Value.ToUpperInvariant();
            var windowsInstanceId = usbMatch.Groups[3].Value.ToUpperInvariant();
            // Rebuilds the id in backslash form and upper case, so '#'-separated paths and
            // backslash ids produce the same InstanceId.
            instanceId = @"USB\" + hardwareId + @"\" + windowsInstanceId;
            // The stem keeps everything up to and including the last '&' before four trailing hex
            // digits. For example, "7&1A2B&0&0000" gives the stem "7&1A2B&0&". Other instance
            // shapes leave it null.
            var stemMatch = Regex.Match(
                windowsInstanceId,
                @"^(.*&)[0-9A-F]{4}$",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (stemMatch.Success)
                instanceStem = stemMatch.Groups[1].Value;
        }

        identity = new CaptureUsbIdentity(vid, pid, "unknown", value)
        {
            InterfaceNumber = interfaceNumber,
            InstanceId = instanceId,
            UsbInstanceStem = instanceStem
        };
        return true;
    }

    /// <summary>
    /// Each id is resolved on its own instead of through one three-argument Resolve call. Ids that
    /// disagree therefore show up as more than one entry rather than being hidden by Resolve's
    /// first-match rule.
    /// </summary>
    private static HashSet<string> ResolveKnownVidPids(string? devicePath, string? winRtDeviceId, string? fallbackId)
    {
        var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var value in IdentityValues(devicePath, winRtDeviceId, fallbackId))
        {
            var identity = Resolve(value, null, null);
            if (identity.IsResolved)
                result.Add(identity.VidPid);
        }
        return result;
    }

    /// <summary>
    /// String-based twin of the record HasExactIdentity, with the same any-to-any, case-insensitive
    /// comparison.
    /// </summary>
    private static bool HasExactIdentity(
        string? firstDevicePath,
        string? firstWinRtDeviceId,
        string? firstFallbackId,
        string? secondDevicePath,
        string? secondWinRtDeviceId,
        string? secondFallbackId)
    {
        var firstValues = IdentityValues(firstDevicePath, firstWinRtDeviceId, firstFallbackId);
        var secondValues = IdentityValues(secondDevicePath, secondWinRtDeviceId, secondFallbackId).ToArray();
        return firstValues.Any(firstValue =>
            secondValues.Any(secondValue => firstValue.Equals(secondValue, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Yields the non-blank ids in the same priority order as Resolve.
    /// </summary>
    private static IEnumerable<string> IdentityValues(string? devicePath, string? winRtDeviceId, string? fallbackId)
    {
        if (!string.IsNullOrWhiteSpace(devicePath))
            yield return devicePath;
        if (!string.IsNullOrWhiteSpace(winRtDeviceId))
            yield return winRtDeviceId;
        if (!string.IsNullOrWhiteSpace(fallbackId))
            yield return fallbackId;
    }
}
