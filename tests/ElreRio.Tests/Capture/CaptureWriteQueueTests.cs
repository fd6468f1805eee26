/*
 * Builds a CaptureService without running its constructor and sets only the private fields that
 * FeedExternalAudio needs, using reflection. Another thread then holds the writer-admission lock
 * while audio arrives, and the test shows the call waits and queues the audio instead of dropping
 * it.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.Services;

namespace ElreRio.Tests.Capture;

// Admission of recorded audio and video into the capture service's write queue.
public sealed class CaptureWriteQueueTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    [Fact]
    public void ExternalAudio_WaitsForABusyWriterAdmissionInsteadOfBeingDropped()
    {
        // No constructor runs, so every field not set below keeps its default value.
        var capture = (CaptureService)RuntimeHelpers.GetUninitializedObject(typeof(CaptureService));
        var admission = new object();
        var itemType = typeof(CaptureService).GetNestedType("WriteItem", BindingFlags.NonPublic)!;
        // Builds the queue from the private WriteItem type, since the test cannot name that type
        // directly.
        var queue = Activator.CreateInstance(typeof(BlockingCollection<>).MakeGenericType(itemType))!;
        Set(capture, "_writerAdmissionLock", admission);
        Set(capture, "_captureSessionGate",
            Activator.CreateInstance(typeof(CaptureService).GetNestedType("CaptureSessionGate", BindingFlags.NonPublic)!, true)!);
        Set(capture, "_sinkRecorder", RuntimeHelpers.GetUninitializedObject(typeof(SinkWriterRecorder)));
        Set(capture, "_writeQueue", queue);

        // A writer change holds admission for a moment while the audio arrives.
        using var held = new ManualResetEventSlim();
        // held is set inside the lock, so FeedExternalAudio starts while the lock is held for
        // about 200 ms.
        var writerChange = Task.Run(() => { lock (admission) { held.Set(); Thread.Sleep(200); } });
        held.Wait();
        capture.FeedExternalAudio(new byte[] { 1, 2, 3, 4 }, 4, 0, 16, 2);
        writerChange.Wait();

        // Exactly one item must be queued once the lock is released.
        Assert.Equal(1, (int)queue.GetType().GetProperty("Count")!.GetValue(queue)!);
    }

    /// <summary>
    /// Looks up the field by name; if the field is renamed, the null-forgiving `!` makes this
    /// throw.
    /// </summary>
    private static void Set(object target, string field, object value) =>
        typeof(CaptureService).GetField(field, Private)!.SetValue(target, value);
}
