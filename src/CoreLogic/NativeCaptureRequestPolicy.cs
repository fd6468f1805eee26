using System;

namespace SelvoNor.CoreLogic;

public static class NativeCaptureRequestPolicy
{
    public const string MediaCaptureBackend = "MEDIACAPTURE";

    /// <summary>
    /// Built-in cameras and non-capture devices use the existing managed Camera pipeline;
    /// known capture products and devices named like capture hardware do not.
    /// </summary>
    public static bool UseManagedCameraPipeline(
        CaptureUsbIdentity identity,
        bool isCaptureCard,
        bool? isBuiltInBySystem,
        string deviceName)
    {
        // A system built-in flag wins even when the device is marked as a capture card.
        if (isBuiltInBySystem == true || !isCaptureCard)
        {
            return true;
        }

        // && binds tighter than ||, so each line is one vendor/product pair; the first pair
        // matches either product ID.
        bool knownProblemDevice =
            identity.VendorId == 0x345F && identity.ProductId is 0x2130 or 0x2132 ||
            identity.VendorId == 0x3188 && identity.ProductId == 0x1000 ||
            identity.VendorId == 0x048D && identity.ProductId == 0x9339 ||
            identity.VendorId == 0x07CA && identity.ProductId == 0x1553;

        if (knownProblemDevice)
        {
            return false;
        }

        // Name matching is a fallback for capture hardware not listed by USB ID; a null name
        // counts as empty and keeps the managed pipeline.
        string name = deviceName ?? string.Empty;
        return !(name.Contains("capture", StringComparison.OrdinalIgnoreCase) ||
                 name.Contains("hdmi", StringComparison.OrdinalIgnoreCase) ||
                 name.Contains("game", StringComparison.OrdinalIgnoreCase) ||
                 name.Contains("Pririlia Video", StringComparison.OrdinalIgnoreCase) ||
                 name.Contains("采集", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Keeps MediaCapture on its declared USBVideo path rather than opening duplicate legacy MF readers.</summary>
    public static bool AllowLegacyMfSourceReader(bool managedCameraPipeline) => !managedCameraPipeline;

    /// <summary>
    /// Unrecognised or null formats become AUTO, which callers treat as "no explicit subtype".
    /// </summary>
    public static string NormalizeSubtype(string? pixelFormat)
    {
        if (string.Equals(pixelFormat, "YUY2", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(pixelFormat, "YUYV", StringComparison.OrdinalIgnoreCase))
        {
            return "YUY2";
        }
        if (string.Equals(pixelFormat, "NV12", StringComparison.OrdinalIgnoreCase))
        {
            return "NV12";
        }
        if (string.Equals(pixelFormat, "MJPG", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(pixelFormat, "MJPEG", StringComparison.OrdinalIgnoreCase))
        {
            return "MJPG";
        }
        return "AUTO";
    }

    public static bool PreferDirectShow(
        CaptureUsbIdentity identity,
        bool isCaptureCard,
        bool hasDevicePath,
        string? requestedOutputSubtype,
        bool strictNativeAb,
        bool isExplicitFourKValidation)
    {
        // An explicit subtype, a 4K validation run or no device path always keeps the native path,
        // even for the special-cased product below.
        if (!hasDevicePath || isExplicitFourKValidation || NormalizeSubtype(requestedOutputSubtype) != "AUTO")
        {
            return false;
        }

        // Only this product ID of the vendor follows the strict A/B switch; its sibling 0x2132
        // falls through to the capture-card rule.
        if (identity.VendorId == 0x345F && identity.ProductId == 0x2130)
        {
            return !strictNativeAb;
        }

        return !isCaptureCard;
    }

    /// <summary>Only the known UVC audio devices need a detached post-menu audio retry.</summary>
    public static int AudioAttachDelayMs(CaptureUsbIdentity identity)
    {
        return identity.VendorId == 0x3188 && identity.ProductId == 0x1000 ||
               identity.VendorId == 0x048D && identity.ProductId == 0x9339
            ? 1500
            : 0;
    }

    /// <summary>
    /// Product-scoped subtype selection: for the known products a lab override other than AUTO
    /// wins; every other case keeps the normalized selected pixel format.
    /// </summary>
    public static string ResolveSubtype(
        CaptureUsbIdentity identity,
        string? selectedPixelFormat,
        string? labOverride)
    {
        string fallback = NormalizeSubtype(selectedPixelFormat);
        string lab = NormalizeSubtype(labOverride);
        // The lab override applies only to these two products and only when it names a known
        // subtype.
        return identity is { VendorId: 0x3188, ProductId: 0x1000 } or { VendorId: 0x048D, ProductId: 0x9339 } &&
               lab != "AUTO"
            ? lab
            : fallback;
    }

    /// <summary>Lab-only MediaCapture bisection for one known product; never a customer toggle.</summary>
    public static string? ResolveBackend(CaptureUsbIdentity identity, string? labOverride) =>
        identity is { VendorId: 0x3188, ProductId: 0x1000 } &&
        string.Equals(labOverride, MediaCaptureBackend, StringComparison.OrdinalIgnoreCase)
            ? MediaCaptureBackend
            : null;

    /// <summary>Keeps MF AUTO for the known product unless a lab override requests NV12.</summary>
    public static string ResolveOutputSubtype(
        CaptureUsbIdentity identity,
        string? labOverride) =>
        identity is { VendorId: 0x3188, ProductId: 0x1000 } &&
        NormalizeSubtype(labOverride) == "NV12"
            ? "NV12"
            : "AUTO";

    /// <summary>
    /// Lab-only rational frame-rate bisection for one known product. No profile is requested
    /// unless a hardware laboratory deliberately supplies one rational value.
    /// </summary>
    public static (int Numerator, int Denominator) ResolveFrameRateRatio(
        CaptureUsbIdentity identity,
        string? labOverride)
    {
        // (0, 0) means no frame-rate profile is requested; any override string other than the two
        // exact ratios also yields it.
        if (identity is not { VendorId: 0x3188, ProductId: 0x1000 })
        {
            return (0, 0);
        }
        if (string.Equals(labOverride, "60000/1001", StringComparison.OrdinalIgnoreCase))
        {
            return (60000, 1001);
        }
        if (string.Equals(labOverride, "60/1", StringComparison.OrdinalIgnoreCase))
        {
            return (60, 1);
        }
        return (0, 0);
    }
}
