using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

// Recording stop admission. The service is made without its constructor; only the gates a stop
// takes are set.
public sealed class RecordingServiceTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public async Task Stop_AfterAStopTimedOutOnASlowStart_RunsAgain()
    {
        var recording = (RecordingService)RuntimeHelpers.GetUninitializedObject(typeof(RecordingService));
        var lifecycle = new SemaphoreSlim(0, 1); // held by a start that has not finished
        typeof(RecordingService).GetField("_lifecycle", Private)!.SetValue(recording, lifecycle);
        typeof(RecordingService).GetField("_stopGate", Private)!.SetValue(recording, new object());

        await Assert.ThrowsAsync<TimeoutException>(() => recording.StopAsync());
        lifecycle.Release();

        Assert.Null(await recording.StopAsync());
    }
}
