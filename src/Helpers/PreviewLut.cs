using SelvoNor.Interop;

namespace SelvoNor.Helpers;

/// <summary>
/// Preview contrast-adaptive sharpening strength (0.0–1.0), persisted in
/// <see cref="AppSettings"/>. Mutually exclusive with FXAA.
/// </summary>
internal static class PreviewCAS
{
    internal const string Key = "preview.cas.v1";

    /// <summary>Persisted strength; out-of-range values clamp, non-finite reads as 0.</summary>
    internal static float Amount
    {
        get
        {
            float v = AppSettings.Instance.Get<float>(Key, 0f);
            // NaN or infinity stored in settings would otherwise pass through Clamp unchanged, so
            // it is read as off.
            if (!float.IsFinite(v)) return 0f;
            return Math.Clamp(v, 0f, 1f);
        }
    }

    /// <summary>Applies the strength to the native renderer and optionally persists it.</summary>
    internal static bool Set(float amount, bool persist = true)
    {
        // Unlike the getter, bad input is rejected rather than clamped, and nothing is sent to the
        // renderer.
        if (!float.IsFinite(amount) || amount < 0f || amount > 1f)
            return false;
        try
        {
            // The renderer epoch is passed back with the setting; a negative result is treated as
            // failure and nothing is persisted.
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (CaptureCore.cc_set_preview_cas(amount, epoch) < 0) return false;
            if (persist)
                AppSettings.Instance.Set<float>(Key, amount);
            // CAS on → FXAA off.
            if (amount > 0f)
                AppSettings.Instance.Set<bool>(PreviewFXAA.Key, false);
            return true;
        }
        catch (DllNotFoundException) { return false; }
        catch (EntryPointNotFoundException) { return false; }
    }
}

/// <summary>
/// Preview FXAA toggle, persisted in <see cref="AppSettings"/>. Mutually
/// exclusive with CAS.
/// </summary>
internal static class PreviewFXAA
{
    internal const string Key = "preview.fxaa.v1";

    internal static bool Enabled => AppSettings.Instance.Get<bool>(Key, false);

    /// <summary>True when the native renderer reports hardware support.</summary>
    internal static bool Supported
    {
        get
        {
            try
            {
                // Only an exact 1 counts as supported; any other return value reads as
                // unsupported.
                return CaptureCore.cc_is_lut_hardware_supported() == 1;
            }
            catch (DllNotFoundException) { return false; }
            catch (EntryPointNotFoundException) { return false; }
        }
    }

    /// <summary>Applies the toggle to the native renderer and optionally persists it.</summary>
    internal static bool Set(bool enabled, bool persist = true)
    {
        try
        {
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (CaptureCore.cc_set_preview_fxaa(enabled ? 1 : 0, epoch) < 0) return false;
            if (persist)
                AppSettings.Instance.Set<bool>(Key, enabled);
            // FXAA on → CAS off.
            if (enabled)
                AppSettings.Instance.Set<float>(PreviewCAS.Key, 0f);
            return true;
        }
        catch (DllNotFoundException) { return false; }
        catch (EntryPointNotFoundException) { return false; }
    }
}
