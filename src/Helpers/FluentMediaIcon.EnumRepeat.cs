/*
 * Enumerates the media icons for preview, canvas fitting, flipping, rotation, cropping and picture
 * adjustments.
 */
using System.Runtime.CompilerServices;

namespace SelvoNor.Helpers;

public enum FluentMediaIcon
{
    CompactPreview,
    StretchToCanvas,
    FitCanvas,
    FlipHorizontal,
    FlipVertical,
    RotateClockwise,
    Crop,
    PictureAdjustments,
    PictureLook,
    Beauty
}
