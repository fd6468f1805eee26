/*
 * Checks three capture lifecycle rules: a fence that accepts only the current session generation
 * and device, a budget that stops restart loops, and identity matching between one card's device
 * path and its instance id.
 */
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

public sealed class CaptureLifecycleTests
{
    [Fact]
    public void SessionFence_AcceptsOnlyTheCurrentGenerationAndDevice()
    {
        var session = new CaptureSessionSnapshot(7, "USB#VID_345F");

        // The device id matches regardless of case, but the generation must be equal.
        Assert.True(CaptureSessionFence.IsCurrent(session, 7, "usb#vid_345f"));
        Assert.False(CaptureSessionFence.IsCurrent(session, 8, "USB#VID_345F"));
        Assert.False(CaptureSessionFence.IsCurrent(session, 7, "other"));
        // A default snapshot checked against generation 0 and a null device is still not current.
        Assert.False(CaptureSessionFence.IsCurrent(default, 0, null));
    }

    [Fact]
    public void RestartBudget_SuppressesTheFourthRestartInTheWindow()
    {
        const long now = 10_000;
        // The returned history keeps only one of the two now-500 stamps, then holds now-100 and
        // the new stamp, now.
        var history = RestartLoopBudget.Record([now - 500, now - 500, now - 100], now);

        Assert.Equal(new long[] { now - 500, now - 100, now }, history);
        // Three restarts already inside the window make a fourth, at now+1, a loop to suppress.
        Assert.Equal(RestartAdmission.SuppressLoop, RestartLoopBudget.Evaluate(history, now + 1));
        // A restart exactly ten minutes old no longer counts, and future stamps never do.
        Assert.Equal(RestartAdmission.Allow, RestartLoopBudget.Evaluate([now - 600, now - 1, now + 50], now));
        Assert.Throws<ArgumentOutOfRangeException>(() => RestartLoopBudget.Evaluate([], now, 0));
    }

    [Fact]
    public void DeviceIdentity_PathAndInstanceIdOfOneCard_AreOneVidPid()
    {
        var card = new CaptureDeviceIdentity("Cam Link 4K", true,
            @"\\?\usb#vid_345f&pid_2130#6&1b2c3d&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global",
            null, @"USB\VID_345F&PID_2130\6&1B2C3D&0&0000");

        // The vendor and product ids read from the lowercase device path and from the uppercase
        // instance id agree, so the card neither conflicts with itself nor counts as a different
        // device.
        Assert.False(CaptureDeviceIdentityPolicy.HasKnownVidPidConflict(card, card));
        Assert.True(CaptureDeviceIdentityPolicy.IsSameCaptureDevice(card, card));
    }
}
