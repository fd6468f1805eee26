/*
 * Enumerates the two scaling modes, with Fit as the default value.
 */
namespace SelvoNor.Studio;

internal enum StudioFit
{
    Fit,
    Fill
}
