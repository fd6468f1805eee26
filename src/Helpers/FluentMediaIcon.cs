/*
 * Icons for media actions such as flip, rotate, crop, picture adjustments and beauty.
 */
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
