/*
 * Image formats a screenshot can be saved as: PNG or JPEG.
 */
namespace SelvoNor.Models;

public enum ScreenshotFileFormat
{
    PNG,
    JPEG
}
