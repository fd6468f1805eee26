/*
 * Amount reads the stored preview CAS strength, treating non-finite values as 0 and clamping the
 * rest to 0..1. Set rejects values outside 0..1, sends the amount to the native renderer with the
 * current LUT renderer epoch, and on success optionally persists it. A non-zero amount also stores
 * FXAA as off.
 */
using SelvoNor.Interop;

namespace SelvoNor.Helpers;

/// <summary>
/// Preview CAS strength. Amount 0..1, persists to AppSettings. A non-zero amount turns the
/// preview FXAA setting off.
/// </summary>
internal static class PreviewCAS
{
    internal const string Key = "preview.cas.v1";

    internal static float Amount
    {
        get
        {
            var raw = AppSettings.Instance.Get<float>(Key, 0.0f);
            return float.IsFinite(raw) ? Math.Clamp(raw, 0.0f, 1.0f) : 0.0f;
        }
    }

    internal static bool Set(float amount, bool persist = true)
    {
        if (!float.IsFinite(amount) || amount is < 0.0f or > 1.0f)
        {
            return false;
        }
        try
        {
            // The epoch is read immediately before the call and passed with it.
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            if (CaptureCore.cc_set_preview_cas(amount, epoch) < 0)
            {
                return false;
            }
            if (persist)
            {
                AppSettings.Instance.Set(Key, amount);
            }
            if (amount > 0.0f)
            {
                // Only the stored FXAA setting changes here.
                AppSettings.Instance.Set(PreviewFXAA.Key, false);
            }
            return true;
        }
        catch (DllNotFoundException)
        {
            return false;
        }
        catch (EntryPointNotFoundException)
        {
            return false;
        }
    }
}
