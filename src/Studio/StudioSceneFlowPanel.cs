/*
 * Places children left to right and wraps to a new row when the next child would pass the panel
 * width, with a 4-unit gap between items and rows. Measure gives each child the full width and
 * unlimited height, and both passes share Layout.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using Windows.Foundation;

namespace SelvoNor.Studio;

internal sealed class StudioSceneFlowPanel : Panel
{
    private const double Gap = 4;

    protected override Size MeasureOverride(Size availableSize)
    {
        var width = double.IsFinite(availableSize.Width)
            ? Math.Max(1, availableSize.Width)
            : 244;
        foreach (var child in Children)
            child.Measure(new Size(width, double.PositiveInfinity));
        return Layout(width, false);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Layout(Math.Max(1, finalSize.Width), true);
        return finalSize;
    }

    private Size Layout(double width, bool arrange)
    {
        double x = 0, y = 0, rowHeight = 0, measuredWidth = 0;
        foreach (var child in Children)
        {
            // A child wider than the panel is clamped to the panel width.
            var childWidth = Math.Clamp(child.DesiredSize.Width, 0, width);
            var childHeight = child.DesiredSize.Height;
            // With width 100 and children 60 and 50 wide, the first ends at x 64, and 64 + 50 >
            // 100 wraps the second to the next row.
            if (x > 0 && x + childWidth > width)
            {
                x = 0;
                y += rowHeight + Gap;
                rowHeight = 0;
            }

            if (arrange) child.Arrange(new Rect(x, y, childWidth, childHeight));
            // Uses the child's right edge, so a trailing gap never widens the result.
            measuredWidth = Math.Max(measuredWidth, x + childWidth);
            rowHeight = Math.Max(rowHeight, childHeight);
            x += childWidth + Gap;
        }

        return new Size(measuredWidth, y + rowHeight);
    }
}
