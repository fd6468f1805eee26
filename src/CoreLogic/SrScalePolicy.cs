using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>One user-visible texture-upscale choice, already resolved to the active source.</summary>
public readonly record struct SrScaleOption(
    EnhancementSrTarget Target,
    double Scale,
    int OutputWidth,
    int OutputHeight,
    bool AboveDeviceLimit,
    bool Legacy);

/// <summary>
/// The one pure authority for the Enhancement scale choices.
/// UI code displays these options, mode switching persists them, and downstream code never
/// re-derives texture extents from only the selected target.
/// </summary>
public static class SrScalePolicy
{
    /// <summary>Tallest output any offered choice produces.</summary>
    public const int MaxOutputHeight = 2160;

    /// <summary>True when the output is taller than a device limited to 1080p or below.</summary>
    private static bool Heavy(int outH, int deviceMaxHeight)
        => deviceMaxHeight > 0 && deviceMaxHeight <= 1080 && outH > deviceMaxHeight;

    /// <summary>
    /// Options in menu order: Window → 1.5x → 2x → 4K.
    /// A legacy persisted target absent from the offered choices is appended so the shell can report
    /// what will actually run instead of silently substituting another chip.
    /// </summary>
    public static IReadOnlyList<SrScaleOption> Options(int sourceWidth, int sourceHeight, int deviceMaxHeight, EnhancementSrTarget current)
    {
        var list = new List<SrScaleOption>
        {
            new(EnhancementSrTarget.FollowWindow, 0, 0, 0, false, false),
        };
        // With unknown source size the scale choices carry no extents, and no 4K choice is
        // offered.
        if (sourceWidth <= 0 || sourceHeight <= 0)
        {
            list.Add(new(EnhancementSrTarget.Scale1_5x, 1.5, 0, 0, false, false));
            list.Add(new(EnhancementSrTarget.Scale2x, 2, 0, 0, false, false));
        }
        else
        {
            Add(list, EnhancementSrTarget.Scale1_5x, 1.5, sourceWidth, sourceHeight, deviceMaxHeight);
            Add(list, EnhancementSrTarget.Scale2x, 2, sourceWidth, sourceHeight, deviceMaxHeight);
            // 4K is offered only below 1080p. k fits within 3840 wide and 2160 tall; e.g. 1280×720
            // gives k=3 and 3840×2160, reported as 3.0.
            if (sourceHeight < 1080)
            {
                var k = System.Math.Min(3840d / sourceWidth, (double)MaxOutputHeight / sourceHeight);
                var w = Even(sourceWidth * k);
                var h = Even(sourceHeight * k);
                list.Add(new(EnhancementSrTarget.Res4K, System.Math.Round(k, 1), w, h, Heavy(h, deviceMaxHeight), false));
            }
        }
        // A persisted target missing from the list is appended, marked legacy, with only its fixed
        // height.
        if (!list.Exists(o => o.Target == current))
            list.Add(new(current, 0, 0, FixedHeight(current), false, true));
        return list;
    }

    /// <summary>A Scale factor has no distinct pipeline state at 2160p; disable it instead of teaching a second 4K meaning.</summary>
    public static bool SourceAlreadyMax(int sourceHeight) => sourceHeight >= MaxOutputHeight;

    public static int FixedHeight(EnhancementSrTarget target) => target switch
    {
        EnhancementSrTarget.Res1080p => 1080,
        EnhancementSrTarget.Res1440p => 1440,
        EnhancementSrTarget.Res4K => MaxOutputHeight,
        _ => 0,
    };

    private static void Add(List<SrScaleOption> list, EnhancementSrTarget target, double scale, int w, int h, int deviceMaxHeight)
    {
        var ow = Even(w * scale);
        var oh = Even(h * scale);
        // Factors whose output exceeds 2160 are dropped; e.g. 2x of 1440p is not offered.
        if (oh > MaxOutputHeight)
            return;
        list.Add(new(target, scale, ow, oh, Heavy(oh, deviceMaxHeight), false));
    }

    /// <summary>
    /// Floors then clears the low bit so extents are even; e.g. 1620.7 becomes 1620 and 1081
    /// becomes 1080.
    /// </summary>
    private static int Even(double v) => (int)System.Math.Floor(v) & ~1;
}
