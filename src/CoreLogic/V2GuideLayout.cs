namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure guide layout metrics: side-by-side navigation from 560 wide, stacked
/// navigation otherwise.
/// </summary>
public readonly record struct V2GuideLayout(
    bool SideBySide,
    double NavigationWidth,
    double NavigationHeight)
{
    public static V2GuideLayout ForContent(double width, double height)
    {
        // Non-finite or sub-1 sizes clamp to 1 so the metrics never go to zero, negative or NaN.
        width = double.IsFinite(width) ? Math.Max(1.0, width) : 1.0;
        height = double.IsFinite(height) ? Math.Max(1.0, height) : 1.0;
        // Side by side, navigation takes 30% of width up to 220, e.g. 600 wide gives 180. Stacked,
        // it takes 35% of height up to 112.
        var side = width >= 560.0;
        return new(
            side,
            side ? Math.Min(220.0, width * 0.30) : width,
            side ? height : Math.Min(112.0, height * 0.35));
    }
}
