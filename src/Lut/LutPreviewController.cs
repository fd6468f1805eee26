/*
 * Sends LUT apply, clear and strength requests to the native CaptureCore library, either through a
 * software session or through the hardware renderer, and turns each returned HRESULT into a
 * LutNativeApplyResult status. Apply and Clear take a new generation from one shared gate, keyed
 * by the session id or the renderer epoch, before each native call, so that each request carries
 * its own generation. On the hardware path, an EAbort result leads to one more attempt with a
 * freshly read epoch, and any other failure ends the call at once. A missing DLL or entry point is
 * logged and reported as NativeUnavailable rather than thrown.
 */
using SelvoNor.Helpers;
using SelvoNor.Interop;

namespace SelvoNor.Lut;

internal sealed class LutPreviewController
{
    /// <summary>
    /// These three codes are the ones IsSuperseded treats as "replaced by a newer request"; EAbort
    /// alone also triggers the hardware retry.
    /// </summary>
    private const int EAbort = unchecked((int)0x80004004);
    private const int ErrorCancelled = unchecked((int)0x800704c7);
    private const int ErrorRevisionMismatch = unchecked((int)0x8007051a);
    /// <summary>
    /// One gate is shared by Apply and Clear, so their requests draw generations from the same
    /// source.
    /// </summary>
    private readonly LutApplyGenerationGate _generationGate = new();

    /// <summary>
    /// Only a native result of exactly 1 counts as supported, and a missing library or export reads
    /// as unsupported instead of throwing.
    /// </summary>
    internal bool IsHardwareSupported()
    {
        try { return CaptureCore.cc_is_lut_hardware_supported() == 1; }
        catch (DllNotFoundException) { return false; }
        catch (EntryPointNotFoundException) { return false; }
    }

    internal unsafe LutNativeApplyResult Apply(
        byte[] canonicalBytes,
        float strength,
        float skinSmoothingAmount = 0f,
        ulong softwareSession = 0)
    {
        ArgumentNullException.ThrowIfNull(canonicalBytes);
        if (canonicalBytes.Length == 0) throw new ArgumentException("lut_empty", nameof(canonicalBytes));
        // The finite check must come before the clamp, because Math.Clamp returns NaN unchanged;
        // finite values are then clamped, so 1.7 becomes 1 and -0.2 becomes 0.
        if (!float.IsFinite(strength)) throw new ArgumentOutOfRangeException(nameof(strength));
        if (!SkinSmoothingPolicy.IsValidAmount(skinSmoothingAmount)) throw new ArgumentOutOfRangeException(nameof(skinSmoothingAmount));
        strength = Math.Clamp(strength, 0f, 1f);
        try
        {
            // A nonzero session selects the software path, which skips the hardware-support check
            // and the retry loop.
            if (softwareSession != 0)
            {
                var soft = _generationGate.Next(softwareSession);
                // Pinning keeps the array from moving while the native call reads through the
                // pointer.
                fixed (byte* data = canonicalBytes)
                {
                    return SoftwareResult(CaptureCore.cc_software_style_set(
                        data, canonicalBytes.Length, strength, skinSmoothingAmount, soft.Generation, softwareSession),
                        softwareSession, soft.Generation);
                }
            }
            if (CaptureCore.cc_is_lut_hardware_supported() != 1)
            {
                return new LutNativeApplyResult(LutNativeApplyStatus.HardwareUnsupported, 0, 0, 0);
            }
            // There are at most two attempts, and the epoch is read again on each one so a retry
            // after EAbort targets the current renderer.
            for (var attempt = 0; attempt < 2; attempt++)
            {
                var epoch = CaptureCore.cc_get_lut_renderer_epoch();
                // An epoch of 0 means there is no renderer, so the call returns without taking a
                // lease.
                if (epoch == 0) return new LutNativeApplyResult(LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
                var lease = _generationGate.Next(epoch);
                int hr;
                fixed (byte* data = canonicalBytes)
                {
                    // The portrait variant is used only when skin smoothing is above zero; at zero
                    // the plain call is made and the amount is not passed.
                    hr = skinSmoothingAmount > 0f
                        ? CaptureCore.cc_set_lut_portrait_canonical(data, canonicalBytes.Length, strength,
                            skinSmoothingAmount, lease.Generation, lease.RendererEpoch)
                        : CaptureCore.cc_set_lut_canonical(data, canonicalBytes.Length, strength, lease.Generation, lease.RendererEpoch);
                }
                if (hr >= 0) return new LutNativeApplyResult(LutNativeApplyStatus.Applied, hr, lease.RendererEpoch, lease.Generation);
                // Only EAbort falls through to the next attempt; every other negative code returns
                // at once as Superseded or Failed.
                if (hr != EAbort)
                {
                    return new LutNativeApplyResult(
                        IsSuperseded(hr) ? LutNativeApplyStatus.Superseded : LutNativeApplyStatus.Failed,
                        hr, lease.RendererEpoch, lease.Generation);
                }
            }
            // Reached only when both attempts returned EAbort, so the result carries no epoch or
            // generation.
            return new LutNativeApplyResult(LutNativeApplyStatus.Superseded, EAbort, 0, 0);
        }
        catch (DllNotFoundException ex)
        {
            Logger.Error("LUT", ex, "native LUT DLL unavailable");
            return new LutNativeApplyResult(LutNativeApplyStatus.NativeUnavailable, ex.HResult, 0, 0);
        }
        catch (EntryPointNotFoundException ex)
        {
            Logger.Error("LUT", ex, "native LUT API unavailable");
            return new LutNativeApplyResult(LutNativeApplyStatus.NativeUnavailable, ex.HResult, 0, 0);
        }
    }

    /// <summary>
    /// Follows the same software and hardware split and two-attempt retry as Apply, but there is no
    /// hardware-support check before reading the epoch.
    /// </summary>
    internal LutNativeApplyResult Clear(ulong softwareSession = 0)
    {
        try
        {
            if (softwareSession != 0)
            {
                var soft = _generationGate.Next(softwareSession);
                // Passing clearing: true makes a successful result report Cleared instead of
                // Applied.
                return SoftwareResult(CaptureCore.cc_software_style_clear(soft.Generation, softwareSession), softwareSession, soft.Generation, clearing: true);
            }
            for (var attempt = 0; attempt < 2; attempt++)
            {
                var epoch = CaptureCore.cc_get_lut_renderer_epoch();
                if (epoch == 0) return new LutNativeApplyResult(LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
                var lease = _generationGate.Next(epoch);
                int hr = CaptureCore.cc_clear_lut(
                    lease.Generation,
                    lease.RendererEpoch);
                if (hr >= 0) return new LutNativeApplyResult(LutNativeApplyStatus.Cleared, hr, lease.RendererEpoch, lease.Generation);
                if (hr != EAbort)
                {
                    return new LutNativeApplyResult(
                        IsSuperseded(hr) ? LutNativeApplyStatus.Superseded : LutNativeApplyStatus.Failed,
                        hr, lease.RendererEpoch, lease.Generation);
                }
            }
            return new LutNativeApplyResult(LutNativeApplyStatus.Superseded, EAbort, 0, 0);
        }
        catch (DllNotFoundException ex)
        {
            Logger.Error("LUT", ex, "native LUT DLL unavailable while clearing");
            return new LutNativeApplyResult(LutNativeApplyStatus.NativeUnavailable, ex.HResult, 0, 0);
        }
        catch (EntryPointNotFoundException ex)
        {
            Logger.Error("LUT", ex, "native LUT API unavailable while clearing");
            return new LutNativeApplyResult(LutNativeApplyStatus.NativeUnavailable, ex.HResult, 0, 0);
        }
    }

    /// <summary>
    /// Takes no generation lease and does not retry, so its results always report generation 0.
    /// </summary>
    internal LutNativeApplyResult SetStrength(float strength, ulong softwareSession = 0)
    {
        if (!float.IsFinite(strength)) throw new ArgumentOutOfRangeException(nameof(strength));
        try
        {
            if (softwareSession != 0)
            {
                return SoftwareResult(CaptureCore.cc_software_style_strength(Math.Clamp(strength, 0f, 1f), softwareSession), softwareSession);
            }
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (epoch == 0) return new LutNativeApplyResult(LutNativeApplyStatus.RendererUnavailable, 0, 0, 0);
            var hr = CaptureCore.cc_set_lut_strength(
                Math.Clamp(strength, 0f, 1f),
                epoch);
            if (hr >= 0) return new LutNativeApplyResult(LutNativeApplyStatus.Applied, hr, epoch, 0);
            return new LutNativeApplyResult(
                IsSuperseded(hr) ? LutNativeApplyStatus.Superseded : LutNativeApplyStatus.Failed,
                hr, epoch, 0);
        }
        catch (DllNotFoundException ex)
        {
            Logger.Error("LUT", ex, "native LUT DLL unavailable while setting strength");
            return new LutNativeApplyResult(LutNativeApplyStatus.NativeUnavailable, ex.HResult, 0, 0);
        }
        catch (EntryPointNotFoundException ex)
        {
            Logger.Error("LUT", ex, "native LUT API unavailable while setting strength");
            return new LutNativeApplyResult(LutNativeApplyStatus.NativeUnavailable, ex.HResult, 0, 0);
        }
    }

    /// <summary>
    /// Puts the software session id in the result slot that hardware results use for the renderer
    /// epoch. Status checks run in order: success, then the superseded codes, then the one code
    /// mapped to HardwareUnsupported, and Failed otherwise.
    /// </summary>
    private static LutNativeApplyResult SoftwareResult(
        int hr,
        ulong session,
        ulong generation = 0UL,
        bool clearing = false)
    {
        return new LutNativeApplyResult(
            hr >= 0 ? (clearing ? LutNativeApplyStatus.Cleared : LutNativeApplyStatus.Applied)
                : IsSuperseded(hr) ? LutNativeApplyStatus.Superseded
                : hr == unchecked((int)0x887a0004) ? LutNativeApplyStatus.HardwareUnsupported
                : LutNativeApplyStatus.Failed,
            hr,
            session,
            generation);
    }

    private static bool IsSuperseded(int hresult) =>
        hresult is EAbort or ErrorCancelled or ErrorRevisionMismatch;
}
