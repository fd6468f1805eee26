/*
 * Checks the capture policy functions against one shared six-mode table and literal evidence
 * values, so no device or clock is involved. The 4K stage picks and the fallback picks read the
 * table directly, or a copy of it with some rows filtered out. The health, sleep and signal checks
 * build evidence by hand, and the sleep test derives each case from one stalled record with a
 * `with` copy, so each assertion changes exactly one condition.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Models;
using SelvoNor.Services;

namespace ElreRio.Tests.Capture;

// The 4K stage picks (30 fps baseline, 60 fps candidate, health), the 1080p fallback the view
// model installs when 4K does not deliver (GenericUvcBaselinePolicy through DeviceProfile's
// VID/PID), the no-frame sleep gate the signal-sleep detector asks, and the signal health's
// first-frame timeout.
public sealed class CaptureFourKSelectionAndSleepTests
{
    /// <summary>
    /// Sets the minimum and maximum rate to the same value, so each mode falls in exactly one rate
    /// band.
    /// </summary>
    private static MediaFormat Mode(int width, int height, double fps, string pixelFormat = "NV12") =>
        new() { Width = width, Height = height, MinFrameRate = fps, MaxFrameRate = fps, PixelFormat = pixelFormat };

    /// <summary>
    /// Two 4K30 rows differ only in pixel format, and YUY2 comes first, so picking NV12 shows a
    /// real preference and not just the first match. 4K60 exists only as MJPG, and 1080p is offered
    /// at 60, 50 and 30.
    /// </summary>
    private static readonly MediaFormat[] Card =
    [
        Mode(3840, 2160, 30, "YUY2"),
        Mode(3840, 2160, 30, "NV12"),
        Mode(3840, 2160, 60, "MJPG"),
        Mode(1920, 1080, 60, "MJPG"),
        Mode(1920, 1080, 50, "MJPG"),
        Mode(1920, 1080, 30, "YUY2"),
    ];

    [Fact]
    public void FourKStages_PickTheirOwnRateBand_AndPreferNv12AtEqualRate()
    {
        var thirty = FourKDeliveryPolicy.SelectThirtyFpsBaseline(Card);
        // Expects the NV12 4K30 row even though the YUY2 row at the same rate is listed before it.
        Assert.Equal((3840, 2160, 30d, "NV12"), (thirty!.Width, thirty.Height, thirty.MaxFrameRate, thirty.PixelFormat));
        // The only 60 fps 4K row is the MJPG one, so the MS2130S candidate can only be that row.
        var sixty = FourKDeliveryPolicy.SelectSixtyFpsCandidate(Card, ChipFamily.MS2130S);
        Assert.Equal(60d, sixty!.MaxFrameRate);

        // A card without 4K modes has no stage to run.
        Assert.Null(FourKDeliveryPolicy.SelectThirtyFpsBaseline(Card.Where(m => m.Width < 3840).ToList()));
    }

    [Fact]
    public void FourKHealth_NeedsFull4KAndTheTiersThreshold_AndSixtyOnlyAfterVerifiedThirty()
    {
        // 27 fps at full 4K counts as healthy against a 30 fps tier but not against a 60 fps tier.
        // 1080p fails even at 60 fps, and a NaN rate always fails.
        Assert.True(FourKDeliveryPolicy.IsHealthy(3840, 2160, 27, 30));
        Assert.False(FourKDeliveryPolicy.IsHealthy(3840, 2160, 27, 60));
        Assert.False(FourKDeliveryPolicy.IsHealthy(1920, 1080, 60, 30));
        Assert.False(FourKDeliveryPolicy.IsHealthy(3840, 2160, double.NaN, 30));

        // The 60 fps stage needs both a nonzero verified 30 fps rate and an explicit user request;
        // either missing blocks it.
        Assert.True(FourKDeliveryPolicy.CanRunSixtyStage(30, userExplicitlyRequested: true));
        Assert.False(FourKDeliveryPolicy.CanRunSixtyStage(0, userExplicitlyRequested: true));
        Assert.False(FourKDeliveryPolicy.CanRunSixtyStage(30, userExplicitlyRequested: false));
    }

    [Fact]
    public void Fallback_Is1080p60ForAGenericCard_But1080p50MjpegForAnMs2130WithoutSixty()
    {
        var generic = DeviceProfile.From(@"\\?\usb#vid_1234&pid_5678#6&1a2b", "Card");
        // With this VID/PID the generic baseline policy picks the 1080p60 row.
        var fallback = GenericUvcBaselinePolicy.SelectForDevice(Card, generic.VendorId, generic.ProductId);
        Assert.Equal((1920, 1080, 60d), (fallback!.Width, fallback.Height, fallback.MaxFrameRate));

        // DeviceProfile classifies this VID/PID path as MS2130, which changes the fallback.
        var ms2130 = DeviceProfile.From(@"\\?\usb#vid_345f&pid_2130&mi_00#6&1a2b", "Card");
        Assert.Equal(ChipFamily.MS2130, ms2130.ChipFamily);
        // Removing 1080p60 leaves 1080p50 MJPG and 1080p30 YUY2; the expected pick is 50 fps MJPG.
        var no60 = Card.Where(m => !(m.Width == 1920 && m.MaxFrameRate == 60)).ToList();
        var ms2130Fallback = GenericUvcBaselinePolicy.SelectForDevice(no60, ms2130.VendorId, ms2130.ProductId);
        Assert.Equal((1920, 1080, 50d, "MJPG"), (ms2130Fallback!.Width, ms2130Fallback.Height, ms2130Fallback.MaxFrameRate, ms2130Fallback.PixelFormat));
    }

    [Fact]
    public void NoFrameSleep_ReportsOnlyALiveGenerationPastTheTimeout_OutsideReconnectGrace()
    {
        // A live generation 3, 30 s old, whose last frame is 6 s old and with no reconnect grace;
        // this is the base case that must be reported.
        var stalled = new SignalSleepNoFrameEvidence(
            IsCapturing: true, ActiveGeneration: 3, GenerationAgeSeconds: 30,
            HasCurrentFrame: true, LastFrameAgeSeconds: 6, ReconnectGraceActive: false);
        Assert.True(SignalSleepNoFramePolicy.ShouldReportNoFrame(stalled));
        // A 4 s frame age is not reported but 6 s is, so the timeout lies between them. Grace or a
        // stopped capture also suppress the report.
        Assert.False(SignalSleepNoFramePolicy.ShouldReportNoFrame(stalled with { LastFrameAgeSeconds = 4 }));
        Assert.False(SignalSleepNoFramePolicy.ShouldReportNoFrame(stalled with { ReconnectGraceActive = true }));
        Assert.False(SignalSleepNoFramePolicy.ShouldReportNoFrame(stalled with { IsCapturing = false }));
        // Before any frame the wait is counted from the generation's start.
        Assert.True(SignalSleepNoFramePolicy.ShouldReportNoFrame(
            stalled with { HasCurrentFrame = false, LastFrameAgeSeconds = double.PositiveInfinity }));
    }

    [Fact]
    public void SignalHealth_WithoutAnActivationTick_IsStalledBeforeTheFirstFrame()
    {
        // A zero activation tick is passed (the case the test name describes). The age it yields
        // still lets the classifier see a stall before the first frame.
        var age = CaptureSignalHealthPolicy.MeasureGenerationAgeSeconds(0, 1000, 10_000_000);
        var evidence = new CaptureSignalHealthEvidence(true, 3, age, false, double.PositiveInfinity, 0, 60, 0);

        Assert.Equal(CaptureSignalHealthState.Stalled, CaptureSignalHealthPolicy.Classify(evidence));
    }
}
