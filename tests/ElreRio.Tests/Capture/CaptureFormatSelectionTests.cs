using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Capture;

// The rules the capture start uses to accept a device mode and to fall back when a 4K attempt
// does not deliver: exact format matching, the MediaFrameReader output retry, the first-frame
// wait and the 4K classification of delivered frames.
public sealed class CaptureFormatSelectionTests
{
    [Fact]
    public void ExactRequest_AcceptsTheRequestedModeOnly()
    {
        Assert.True(ManagedCaptureFormatPolicy.MatchesExactRequest(3840, 2160, 29.97, "NV12", 3840, 2160, 30, "nv12"));
        Assert.True(ManagedCaptureFormatPolicy.MatchesExactRequest(1920, 1080, 60, "MJPEG", 1920, 1080, 60, "MJPG"));
        // A 4K request is never satisfied by a 1080p mode, by 29 fps for 30, or by another subtype.
        Assert.False(ManagedCaptureFormatPolicy.MatchesExactRequest(1920, 1080, 30, "NV12", 3840, 2160, 30, "NV12"));
        Assert.False(ManagedCaptureFormatPolicy.MatchesExactRequest(3840, 2160, 29, "NV12", 3840, 2160, 30, "NV12"));
        Assert.False(ManagedCaptureFormatPolicy.MatchesExactRequest(3840, 2160, 30, "YUY2", 3840, 2160, 30, "NV12"));
        Assert.False(ManagedCaptureFormatPolicy.MatchesExactRequest(3840, 2160, 30, "", 3840, 2160, 30, ""));
    }

    [Fact]
    public void ReaderOutputNotSupported_RetriesNativeOnceThenStops()
    {
        Assert.Equal(
            ManagedFrameReaderOutputMode.Native,
            MediaFrameReaderRecoveryPolicy.SelectRetryOutput(
                ManagedFrameReaderOutputMode.Bgra8, ManagedFrameReaderStartFailure.OutputFormatNotSupported));
        Assert.Null(MediaFrameReaderRecoveryPolicy.SelectRetryOutput(
            ManagedFrameReaderOutputMode.Native, ManagedFrameReaderStartFailure.OutputFormatNotSupported));
        Assert.Null(MediaFrameReaderRecoveryPolicy.SelectRetryOutput(
            ManagedFrameReaderOutputMode.Bgra8, ManagedFrameReaderStartFailure.Other));
    }

    [Fact]
    public void FirstFrameWait_IsLongerOnlyForUhd()
    {
        Assert.Equal(80, MediaFrameReaderRecoveryPolicy.FirstFramePollCount(3840, 2160));
        Assert.Equal(10, MediaFrameReaderRecoveryPolicy.FirstFramePollCount(1920, 1080));
        Assert.Equal(10, MediaFrameReaderRecoveryPolicy.FirstFramePollCount(2560, 1080));
    }

    [Fact]
    public void FourKWatchdog_CountsOnlyFramesOfTheActivatedGenerationAfterTheBaseline()
    {
        var baseline = new DeliveredFrameAttemptBaseline(Sequence: 10, CaptureGeneration: 4, 0, 0);
        var fresh4k = new DeliveredFrameObservation(11, 5, 3840, 2160, 0);

        // Before the new generation is prepared and activated no frame belongs to the attempt.
        Assert.Equal(DeliveredFrameAttemptClassification.NotForAttempt,
            FourKDeliveredFrameClassifier.ClassifyForAttempt(fresh4k, baseline));

        // Activation only takes the generation that was prepared.
        Assert.Equal(baseline, FourKDeliveredFrameClassifier.ActivateCaptureGeneration(baseline, 5));
        var active = FourKDeliveredFrameClassifier.ActivateCaptureGeneration(
            FourKDeliveredFrameClassifier.PrepareCaptureGeneration(baseline, 5), 5);

        Assert.Equal(DeliveredFrameAttemptClassification.Fresh4k,
            FourKDeliveredFrameClassifier.ClassifyForAttempt(fresh4k, active));
        // The device fell back to 1080p: the attempt sees a fresh frame that is not 4K.
        Assert.Equal(DeliveredFrameAttemptClassification.FreshNot4k,
            FourKDeliveredFrameClassifier.ClassifyForAttempt(fresh4k with { Width = 1920, Height = 1080 }, active));
        // A replayed frame (not after the baseline) or one of the old generation does not count.
        Assert.Equal(DeliveredFrameAttemptClassification.NotForAttempt,
            FourKDeliveredFrameClassifier.ClassifyForAttempt(fresh4k with { Sequence = 10 }, active));
        Assert.Equal(DeliveredFrameAttemptClassification.NotForAttempt,
            FourKDeliveredFrameClassifier.ClassifyForAttempt(fresh4k with { CaptureGeneration = 4 }, active));
    }
}
