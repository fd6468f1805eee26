/*
 * Holds the preview FXAA flag in settings. Supported reports whether the native LUT hardware check
 * returns 1, and is false when the library or entry point is missing. Set sends the flag to the
 * native renderer with the current LUT renderer epoch. Only when that call succeeds does it
 * optionally persist the flag, and enabling FXAA also stores a CAS amount of zero.
 */
using SelvoNor.Interop;

namespace SelvoNor.Helpers;

/// <summary>
/// Single source of truth for the preview-only FXAA setting. Enabling it resets the preview
/// CAS amount to zero.
/// </summary>
internal static class PreviewFXAA
{
    internal const string Key = "preview.fxaa.v1";

    internal static bool Enabled => AppSettings.Instance.Get(Key, false);

    internal static bool Supported
    {
        get
        {
            try
            {
                // Only exactly 1 counts as supported.
                return CaptureCore.cc_is_lut_hardware_supported() == 1;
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

    internal static bool Set(bool enabled, bool persist = true)
    {
        try
        {
            var epoch = CaptureCore.cc_get_lut_renderer_epoch();
            // A negative native result leaves all settings untouched.
            if (CaptureCore.cc_set_preview_fxaa(enabled ? 1 : 0, epoch) < 0)
            {
                return false;
            }
            if (persist)
            {
                AppSettings.Instance.Set(Key, enabled);
            }
            if (enabled)
            {
                // Only the stored CAS amount is reset. Nothing is sent to the renderer's CAS here.
                AppSettings.Instance.Set(PreviewCAS.Key, 0.0f);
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
