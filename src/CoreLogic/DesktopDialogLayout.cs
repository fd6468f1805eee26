namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure metrics for dialogs. Width/Height are the viewport that will contain
/// the dialog; the content size is capped by the given maximums.
/// </summary>
public readonly record struct DesktopDialogLayout(
    double ContentWidth,
    double ContentHeight,
    double DialogWidth)
{
    /// <summary>
    /// At least 712 wide is needed to show the detail column beside the main content.
    /// </summary>
    public bool WorkshopHasDetailColumn => ContentWidth >= 712.0;

    public static DesktopDialogLayout ForViewport(
        double width,
        double height,
        double maximumWidth,
        double maximumHeight)
    {
        static double Available(double value, double reserve)
        {
            // A viewport no larger than its reserve, or non-finite, gives 1 rather than zero or a
            // negative size. Example: width 1000 gives 920, capped by the maximum.
            return double.IsFinite(value) && value > reserve
                ? value - reserve
                : 1.0;
        }
        var contentWidth = Math.Min(
            maximumWidth,
            Available(width, 80.0));
        var contentHeight = Math.Min(
            maximumHeight,
            Available(height, 150.0));
        // The dialog is 48 wider than its content, so content 600 gives a dialog of 648.
        return new(
            contentWidth,
            contentHeight,
            contentWidth + 48.0);
    }
}
