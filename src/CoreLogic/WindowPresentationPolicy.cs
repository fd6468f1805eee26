/*
 * Sizes and places desktop windows and picks how much text the toolbar shows, using only plain
 * numbers with no UI calls. Callers measure the toolbar row at each content tier and pass those
 * widths to SelectToolbarContent, which steps down through the five fixed tiers and returns the
 * fullest one that fits. GetInitialSize builds on GetMinimumSize. FitWithinWorkArea and
 * ClampRestore both keep a window inside a work area, but ClampRestore holds the normal minimum
 * size while FitWithinWorkArea only requires a size of at least 1.
 */
using System;

namespace SelvoNor.CoreLogic;

public readonly record struct ToolbarContentPolicy(
    bool ShowPrimaryActionText,
    bool ShowSecondaryActionText,
    bool ShowStatusDetails,
    bool ShowWindowActionText);

public readonly record struct WindowBounds(int X, int Y, int Width, int Height);

public static class WindowPresentationPolicy
{
    public static readonly ToolbarContentPolicy FullToolbarContent = new(
        ShowPrimaryActionText: true,
        ShowSecondaryActionText: true,
        ShowStatusDetails: true,
        ShowWindowActionText: true);

    public static readonly ToolbarContentPolicy ToolbarWithoutStatus = new(
        ShowPrimaryActionText: true,
        ShowSecondaryActionText: true,
        ShowStatusDetails: false,
        ShowWindowActionText: true);

    public static readonly ToolbarContentPolicy ToolbarWithoutSecondaryText = new(
        ShowPrimaryActionText: true,
        ShowSecondaryActionText: false,
        ShowStatusDetails: false,
        ShowWindowActionText: true);

    public static readonly ToolbarContentPolicy ToolbarWithPrimaryTextOnly = new(
        ShowPrimaryActionText: true,
        ShowSecondaryActionText: false,
        ShowStatusDetails: false,
        ShowWindowActionText: false);

    public static readonly ToolbarContentPolicy IconOnlyToolbarContent = new(
        ShowPrimaryActionText: false,
        ShowSecondaryActionText: false,
        ShowStatusDetails: false,
        ShowWindowActionText: false);

    /// <summary>
    /// Compact window size and its margin from the work area's bottom-right corner, in pixels.
    /// </summary>
    public const int CompactWidth = 384;
    public const int CompactHeight = 216;
    public const int EdgeMargin = 20;
    /// <summary>
    /// Base minimum window sizes at scale 1.0. GetMinimumSize multiplies them by DPI scale and caps
    /// the result at 1280x720.
    /// </summary>
    public const int NormalMinWidth = 1024;
    public const int NormalMinHeight = 640;
    public const int DirectorMinHeight = 760;
    public const int ToolbarCompactMinWidth = 1200;
    public const int ToolbarWideMinWidth = 1600;
    public const int ToolbarTextHysteresis = 24;

    /// <summary>
    /// logicalWidth = physicalWidth / (dpi / 96). Maps to
    /// Narrow &lt;1200, Compact 1200–1599, Wide 1600+.
    /// </summary>
    public static ToolbarLayoutMode GetToolbarLayout(double logicalWidth)
        => logicalWidth < ToolbarCompactMinWidth ? ToolbarLayoutMode.Narrow
        : logicalWidth < ToolbarWideMinWidth ? ToolbarLayoutMode.Compact
        : ToolbarLayoutMode.Wide;

    /// <summary>
    /// Every named layout mode maps to full content, so icon-only is returned only for an enum
    /// value outside the three named modes.
    /// </summary>
    public static ToolbarContentPolicy GetToolbarContent(ToolbarLayoutMode mode)
        => mode is ToolbarLayoutMode.Narrow or ToolbarLayoutMode.Compact or ToolbarLayoutMode.Wide
            ? FullToolbarContent
            : IconOnlyToolbarContent;

    /// <summary>
    /// Chooses toolbar content from the actual measured row width, not only a
    /// window breakpoint. Returning to less compact tiers uses a hysteresis band so the
    /// toolbar never oscillates around a measurement boundary.
    /// </summary>
    public static ToolbarContentPolicy SelectToolbarContent(
        double availableWidth,
        double fullWidth,
        double withoutStatusWidth,
        double withoutSecondaryWidth,
        double primaryOnlyWidth,
        double iconOnlyWidth,
        ToolbarContentPolicy current,
        double hysteresis = ToolbarTextHysteresis)
    {
        // The two arrays run in parallel, from fullest content (index 0) to icon-only (index 4).
        // Index order means "more compact".
        var candidates = new[]
        {
            FullToolbarContent,
            ToolbarWithoutStatus,
            ToolbarWithoutSecondaryText,
            ToolbarWithPrimaryTextOnly,
            IconOnlyToolbarContent
        };
        var widths = new[]
        {
            fullWidth,
            withoutStatusWidth,
            withoutSecondaryWidth,
            primaryOnlyWidth,
            iconOnlyWidth
        };

        // Non-finite or negative input becomes 0, so an invalid available width fits only tiers
        // measured at 0.
        availableWidth = double.IsFinite(availableWidth) ? Math.Max(0, availableWidth) : 0;
        hysteresis = double.IsFinite(hysteresis) ? Math.Max(0, hysteresis) : 0;
        for (var index = 0; index < widths.Length; index++)
        {
            // A non-finite measurement becomes double.MaxValue and is then replaced by the
            // previous tier's width. The Min pass makes the widths non-increasing, so the first
            // width that fits marks the fullest tier that fits. Example: widths 900, NaN, 700
            // become 900, 900, 700.
            widths[index] = double.IsFinite(widths[index])
                ? Math.Max(0, widths[index])
                : double.MaxValue;
            if (index > 0)
                widths[index] = Math.Min(widths[index - 1], widths[index]);
        }

        // If no tier fits, icon-only is used anyway.
        var desired = Array.FindIndex(widths, width => width <= availableWidth);
        if (desired < 0) desired = candidates.Length - 1;
        // Record struct equality compares fields, so any value equal to one of the five tiers is
        // found. Any other value counts as full content.
        var currentIndex = Array.IndexOf(candidates, current);
        if (currentIndex < 0) currentIndex = 0;

        // A move to the same or a more compact tier happens at once. A move back to a fuller tier
        // needs the extra hysteresis margin. Example: current index 2, widths[1] is 1000 and
        // hysteresis is 24. At 1010 the toolbar stays at index 2, and at 1024 it switches to index
        // 1.
        if (desired >= currentIndex) return candidates[desired];
        if (availableWidth >= widths[desired] + hysteresis) return candidates[desired];
        return candidates[currentIndex];
    }

    /// <summary>
    /// One merged row: logo · recording state · status/quality · actions when
    /// width allows.
    /// </summary>
    public static int ToolbarRowCount(ToolbarLayoutMode mode) => 1;

    /// <summary>
    /// Quality rail width: 280 below 1200 logical px,
    /// 320 in Director mode or Compact band (1200–1599), 360 otherwise.
    /// </summary>
    public static int GetSidebarWidth(double logicalWidth, bool director)
    {
        const int Compact = 280;
        const int Standard = 320;
        const int Wide = 360;

        // A non-finite width falls to the narrowest rail. Director mode caps a wide window at the
        // standard width.
        if (!double.IsFinite(logicalWidth) || logicalWidth < ToolbarCompactMinWidth) return Compact;
        if (director || logicalWidth < ToolbarWideMinWidth) return Standard;
        return Wide;
    }

    public static (int Width, int Height) GetInitialSize(
        int workWidthPixels,
        int workHeightPixels,
        double dpiScale)
    {
        // Work sizes are at least 1 and a bad scale becomes 1.0. The minimum never exceeds the
        // work area, so each target is at least its minimum and the Clamp bounds stay ordered.
        // Example: a 2560x1400 work area at scale 1.5 gives a minimum of 1280x720 and a target of
        // 2400x1400. 82 percent of the work area is 2099x1148, which lies inside both, so that is
        // the result.
        var workWidth = Math.Max(1, workWidthPixels);
        var workHeight = Math.Max(1, workHeightPixels);
        var scale = double.IsFinite(dpiScale) && dpiScale > 0 ? dpiScale : 1.0;
        var (minimumWidth, minimumHeight) = GetMinimumSize(workWidth, workHeight, scale);
        var targetWidth = (int)Math.Min(workWidth, Math.Max(minimumWidth, Math.Round(1600 * scale)));
        var targetHeight = (int)Math.Min(workHeight, Math.Max(minimumHeight, Math.Round(960 * scale)));
        return (
            Math.Clamp((int)Math.Round(workWidth * 0.82), minimumWidth, targetWidth),
            Math.Clamp((int)Math.Round(workHeight * 0.82), minimumHeight, targetHeight));
    }

    public static (int Width, int Height) GetMinimumSize(
        int workWidth,
        int workHeight,
        double dpiScale,
        bool director = false)
    {
        // The scaled minimum is capped at 1280x720 and then at the work area. Example: at scale
        // 2.0, 2048 becomes 1280. Director mode raises the base height from 640 to 760.
        var scale = double.IsFinite(dpiScale) && dpiScale > 0 ? dpiScale : 1.0;
        var width = (int)Math.Min(
            Math.Max(1, workWidth),
            Math.Min(1280, Math.Ceiling(NormalMinWidth * scale)));
        var height = (int)Math.Min(
            Math.Max(1, workHeight),
            Math.Min(720, Math.Ceiling((director ? DirectorMinHeight : NormalMinHeight) * scale)));
        return (width, height);
    }

    public static WindowBounds CompactAtBottomRight(WindowBounds workArea)
    {
        // The window is anchored bottom-right with the margin. If the work area is too small, it
        // pins to the work area's left or top edge, and its size stays fixed at 384x216.
        var x = workArea.X + Math.Max(0, workArea.Width - CompactWidth - EdgeMargin);
        var y = workArea.Y + Math.Max(0, workArea.Height - CompactHeight - EdgeMargin);
        return new WindowBounds(x, y, CompactWidth, CompactHeight);
    }

    public static WindowBounds FitWithinWorkArea(WindowBounds requested, WindowBounds workArea)
    {
        // Size is clamped into 1 up to the work area size first, so the largest origin that keeps
        // the window inside is never left of or above the work area origin.
        var width = Math.Clamp(requested.Width, 1, Math.Max(1, workArea.Width));
        var height = Math.Clamp(requested.Height, 1, Math.Max(1, workArea.Height));
        var maximumX = workArea.X + Math.Max(0, workArea.Width - width);
        var maximumY = workArea.Y + Math.Max(0, workArea.Height - height);
        return new WindowBounds(
            Math.Clamp(requested.X, workArea.X, maximumX),
            Math.Clamp(requested.Y, workArea.Y, maximumY),
            width,
            height);
    }

    /// <summary>
    /// Restore bounds preserve the restorable-size contract while keeping the
    /// window inside the current work area. If the screen is smaller than the
    /// contract, the work area wins to avoid intentional off-screen placement.
    /// </summary>
    public static WindowBounds ClampRestore(WindowBounds saved, WindowBounds workArea)
    {
        // Width and height stay at least 1024x640 even when the work area is smaller. In that case
        // Math.Max(0, ...) makes the largest origin equal the work area origin, so the window pins
        // to the top-left corner.
        var width = Math.Clamp(saved.Width, NormalMinWidth, Math.Max(NormalMinWidth, workArea.Width));
        var height = Math.Clamp(saved.Height, NormalMinHeight, Math.Max(NormalMinHeight, workArea.Height));
        var maximumX = workArea.X + Math.Max(0, workArea.Width - width);
        var maximumY = workArea.Y + Math.Max(0, workArea.Height - height);
        return new WindowBounds(
            Math.Clamp(saved.X, workArea.X, maximumX),
            Math.Clamp(saved.Y, workArea.Y, maximumY),
            width,
            height);
    }
}
