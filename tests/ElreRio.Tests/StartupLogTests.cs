/*
 * Checks two startup logging pieces. A milestone line must carry the session id and fold line
 * breaks so it stays on one line. The bounded background writer must drop its oldest queued lines
 * on overflow and report how many it dropped with the batches it delivers.
 */
using SelvoNor;
using SelvoNor.CoreLogic;

namespace ElreRio.Tests;

public sealed class StartupLogTests
{
    [Fact]
    public void StartupMilestone_CarriesSessionAndFlattensDetails()
    {
        var line = Program.StartupMilestone("process-entry", "a\r\nb");
        Assert.StartsWith($"[Startup] session={Program.StartupSessionId} milestone=process-entry elapsedMs=", line);
        // Each of the two break characters becomes its own space, so "a\r\nb" ends up as "a  b"
        // with two spaces.
        Assert.EndsWith(" | a  b", line);
        Assert.DoesNotContain('\n', line);
    }

    [Fact]
    public void LogWriter_OverflowDropsOldestAndReportsTheCount()
    {
        var batches = new List<BoundedBackgroundLogWriter.Batch>();
        var release = new ManualResetEventSlim();
        var writer = new BoundedBackgroundLogWriter(b => { release.Wait(); lock (batches) batches.Add(b); }, 3, 1000, 4);
        writer.Enqueue("first");
        // Blocking the sink on the reset event holds the writer thread inside its first delivery,
        // so the next five lines pile up in the queue.
        Thread.Sleep(100); // the writer thread takes "first" and blocks in the sink
        foreach (var line in new[] { "a", "b", "c", "d", "e" }) writer.Enqueue(line);
        release.Set();
        Assert.True(writer.Drain(TimeSpan.FromSeconds(5), stop: true));

        var lines = batches.SelectMany(b => b.Lines).ToList();
        // "first" comes back cut to "firs", so lines are cut to four characters. Of a to e only
        // the last three fit the queue of three, so a and b are dropped.
        Assert.Equal(new[] { "firs", "c", "d", "e" }, lines);
        Assert.Equal(2, batches.Sum(b => b.DroppedEntries));
    }
}
