/*
 * Checks the pixels that MonitorAnalysisOverlay's private static Plot draws for its scope graphs.
 * Plot is called through reflection with a MonitorAnalysis built from zero-filled 64×64 arrays
 * plus a few chosen counts. The histogram case checks that each bar's height is scaled by its
 * count over the largest bin. The parade case checks that the three channels sit side by side in
 * 64-wide panels, each in its own colour, with brightness scaled by count.
 */
using System.Reflection;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Controls;

public sealed class MonitorAnalysisOverlayTests
{
    private const uint Background = 0xFF101018U;
    private const uint Bar = 0xFFD8E6EEU;

    // The scope graphs are drawn by the overlay's own Plot (pixels of a 64-high bitmap).
    private static uint[] Plot(MonitorAnalysis analysis, int scope, out int width)
    {
        var plot = typeof(MonitorAnalysisOverlay).GetMethod("Plot", BindingFlags.NonPublic | BindingFlags.Static)!;
        // The third slot stands in for Plot's out width parameter; Invoke writes the result back
        // into args[2].
        var args = new object?[] { analysis, scope, 0 };
        var pixels = (uint[])plot.Invoke(null, args)!;
        width = (int)args[2]!;
        return pixels;
    }

    private static MonitorAnalysis Analysis(int[]? histogram = null, int[]? parade = null) => new(
        64, 64, histogram ?? new int[64], new int[4096], parade ?? new int[3 * 4096], new int[4096], Array.Empty<uint>());

    [Fact]
    public void Histogram_BarHeightIsCountOverTheLargestBin()
    {
        var bins = new int[64];
        bins[0] = 10;
        bins[1] = 5;

        var pixels = Plot(Analysis(histogram: bins), 1, out var width);

        Assert.Equal(64, width);
        Assert.All(Enumerable.Range(0, 64), y => Assert.Equal(Bar, pixels[y * 64]));
        Assert.All(Enumerable.Range(0, 32), y => Assert.Equal(Background, pixels[y * 64 + 1]));
        // Bin 1 holds 5, half of the largest bin's 10, so its column fills only the bottom 32 of
        // the 64 rows.
        Assert.All(Enumerable.Range(32, 32), y => Assert.Equal(Bar, pixels[y * 64 + 1]));
        Assert.All(Enumerable.Range(0, 64), y => Assert.Equal(Background, pixels[y * 64 + 2]));
    }

    [Fact]
    public void Parade_DrawsEachChannelInItsOwnPanelAndColour()
    {
        var parade = new int[3 * 4096];
        parade[0 * 4096 + 65] = 8;   // red, row 1 column 1
        parade[1 * 4096 + 0] = 8;    // green, row 0 column 0
        parade[2 * 4096 + 4095] = 4; // blue, last cell, half the largest count

        var pixels = Plot(Analysis(parade: parade), 3, out var width);

        Assert.Equal(192, width);
        Assert.Equal(0xFFFF0000U, pixels[1 * 192 + 1]);
        Assert.Equal(0xFF00FF00U, pixels[64]);
        // Blue's count of 4 over the largest count of 8 gives 64 + 4 × 191 / 8 = 159 in the blue
        // byte.
        Assert.Equal(0xFF000000U | (uint)(64 + 4 * 191 / 8), pixels[63 * 192 + 128 + 63]);
        Assert.Equal(Background, pixels[0]);
    }
}
