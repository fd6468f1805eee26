// Stand-in for CommunityToolkit.WinUI.Controls.WrapPanel (package CommunityToolkit.WinUI.Controls.Primitives),
// which is not served here. Written from this project's callers: only the members they use.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace CommunityToolkit.WinUI.Controls;

/// <summary>Lays its children out left to right, wrapping to a new row when the width runs out.</summary>
public partial class WrapPanel : Panel
{
    public static readonly DependencyProperty HorizontalSpacingProperty = DependencyProperty.Register(
        nameof(HorizontalSpacing), typeof(double), typeof(WrapPanel), new PropertyMetadata(0d, OnLayoutPropertyChanged));

    public static readonly DependencyProperty VerticalSpacingProperty = DependencyProperty.Register(
        nameof(VerticalSpacing), typeof(double), typeof(WrapPanel), new PropertyMetadata(0d, OnLayoutPropertyChanged));

    public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
        nameof(Orientation), typeof(Orientation), typeof(WrapPanel), new PropertyMetadata(Orientation.Horizontal, OnLayoutPropertyChanged));

    /// <summary>Horizontal fills rows left to right; Vertical fills columns top to bottom.</summary>
    public Orientation Orientation
    {
        get => (Orientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public double HorizontalSpacing
    {
        get => (double)GetValue(HorizontalSpacingProperty);
        set => SetValue(HorizontalSpacingProperty, value);
    }

    public double VerticalSpacing
    {
        get => (double)GetValue(VerticalSpacingProperty);
        set => SetValue(VerticalSpacingProperty, value);
    }

    private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((WrapPanel)d).InvalidateMeasure();

    /// <summary>
    /// Unlike the toolkit's WrapPanel, this stub has no Padding or StretchChild, so children always
    /// get the whole available size.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        foreach (var child in Children)
            child.Measure(availableSize);
        return Layout(availableSize, arrange: false);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Layout(finalSize, arrange: true);
        return finalSize;
    }

    private Size Layout(Size available, bool arrange)
    {
        // Lays out along the "u" axis (the orientation) and wraps along "v".
        bool horizontal = Orientation == Orientation.Horizontal;
        double maxU = horizontal ? available.Width : available.Height;
        double spacingU = horizontal ? HorizontalSpacing : VerticalSpacing;
        double spacingV = horizontal ? VerticalSpacing : HorizontalSpacing;
        double u = 0, v = 0, lineV = 0, extentU = 0;
        foreach (var child in Children)
        {
            var size = child.DesiredSize;
            double childU = horizontal ? size.Width : size.Height;
            double childV = horizontal ? size.Height : size.Width;
            if (u > 0 && u + childU > maxU)
            {
                v += lineV + spacingV;
                u = 0;
                lineV = 0;
            }
            if (arrange)
                child.Arrange(horizontal ? new Rect(u, v, size.Width, size.Height) : new Rect(v, u, size.Width, size.Height));
            u += childU;
            extentU = Math.Max(extentU, u);
            u += spacingU;
            lineV = Math.Max(lineV, childV);
        }
        return horizontal ? new Size(extentU, v + lineV) : new Size(v + lineV, extentU);
    }
}
