using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

// Replay rotation as the timer runs it. The service is made without its constructor; only the
// fields a rotation reads before its first native call are set.
public sealed class InstantReplayServiceTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public async Task Rotation_AfterAFailedBackgroundFinalization_ReturnsWithoutThrowing()
    {
        var replay = (InstantReplayService)RuntimeHelpers.GetUninitializedObject(typeof(InstantReplayService));
        void Set(string field, object value) => typeof(InstantReplayService).GetField(field, Private)!.SetValue(replay, value);
        Set("_lifecycle", new ReplayLifecycleGate());
        Set("_operationFence", new ReplayOperationFence());
        Set("_operationEpochContext", new AsyncLocal<long>());
        Set("_nativeFinalizationTask", Task.FromException<int>(new InvalidOperationException("finalize failed")));

        // The timer handler is async void, so an exception here would end the process.
        var rotate = (Task)typeof(InstantReplayService).GetMethod("RotateNativeCoreBufferAsync", Private)!
            .Invoke(replay, new object[] { 1L })!;
        await rotate;

        Assert.True(replay.HasPendingMediaFinalization);
    }
}
