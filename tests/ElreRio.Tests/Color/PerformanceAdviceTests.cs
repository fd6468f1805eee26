using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Color;

// The performance advisor's one-second tick feeds PerformanceAdviceTracker.Step: sustained drops
// raise the banner with a lower upscale tier to offer; a live take shows the chip instead; a
// setting the user kept shows nothing.
public sealed class PerformanceAdviceTests
{
    // 1080p60 source upscaled to 2160p, GPU p95 20 ms (over the 14.2 ms line), 10 % busy skips.
    private static PerfSample Second(int t, bool recording = false) => new(
        Seconds: t, Running: true, Recording: recording, GpuFailure: false, SourceFps: 60, FrameGenMultiplier: 1,
        BusySkips: (ulong)(6 * t), EnhancedPresents: (ulong)(54 * t), GpuP95Ms: 20, SourceHeight: 1080,
        WorkingHeight: 2160, BudgetDegradeLevel: 0);

    private static PerfAdviceView Run(PerformanceAdviceTracker tracker, int seconds, bool recording = false,
        bool suppressed = false)
    {
        var view = PerfAdviceView.Empty;
        for (var t = 0; t <= seconds; t++)
            view = tracker.Step(Second(t, recording), PerfAdviceMode.Remind, suppressed);
        return view;
    }

    [Fact]
    public void SustainedDrops_RaiseTheBannerWithTheNextTierThatFits()
    {
        var tracker = new PerformanceAdviceTracker();

        Assert.Equal(PerfAdviceKind.None, Run(tracker, 2).Kind);
        var view = tracker.Step(Second(4), PerfAdviceMode.Remind, false);

        Assert.Equal(PerfAdviceKind.Banner, view.Kind);
        Assert.Equal(PerfVerdict.Strained, view.Verdict);
        Assert.Equal(10, view.DropPercent, 3);
        Assert.Equal(1440, view.RecommendedHeight);
        Assert.True(view.HasLowerOption);
    }

    [Fact]
    public void DuringATakeOrForAKeptSetting_NoBanner()
    {
        Assert.Equal(PerfAdviceKind.Chip, Run(new PerformanceAdviceTracker(), 5, recording: true).Kind);
        Assert.Equal(PerfAdviceKind.None, Run(new PerformanceAdviceTracker(), 5, suppressed: true).Kind);
    }
}
