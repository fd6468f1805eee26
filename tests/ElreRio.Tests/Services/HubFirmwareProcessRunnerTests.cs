/*
 * Feeds fixed text to HubFirmwareProcessRunner.ReadLinesAsync through a MemoryStream reader and
 * checks the lines it hands back, then runs the runner with no worker present.
 */
using System.Text;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class HubFirmwareProcessRunnerTests
{
    private static async Task<List<string>> ReadAsync(string output)
    {
        var lines = new List<string>();
        using var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(output)));
        await HubFirmwareProcessRunner.ReadLinesAsync(reader, lines.Add, CancellationToken.None);
        return lines;
    }

    [Fact]
    public async Task WorkerOutput_IsSplitIntoLinesWithoutCarriageReturns()
    {
        // Both CRLF and LF end a line; the carriage return is dropped, and the empty line between
        // them is kept.
        Assert.Equal(new[] { "{\"state\":\"probe\"}", "", "done" }, await ReadAsync("{\"state\":\"probe\"}\r\n\ndone\n"));
    }

    [Fact]
    public async Task UnterminatedOrOversizedLines_AreReportedAsMarkersOnly()
    {
        // Trailing text with no newline is replaced by a marker rather than passed on.
        Assert.Equal(new[] { "ok", "invalid-unterminated-worker-line" }, await ReadAsync("ok\npartial"));

        // One character over the 1048576 cap gives a marker for that line, and reading resumes
        // with the next line.
        var oversized = new string('x', 1048577);
        Assert.Equal(new[] { "invalid-oversized-worker-line", "next" }, await ReadAsync(oversized + "\nnext\n"));
        // A line of exactly the cap is still data.
        var atCap = new string('y', 1048576);
        Assert.Equal(new[] { atCap }, await ReadAsync(atCap + "\n"));
    }

    [Fact]
    public async Task Run_WithoutShippedWorker_FailsWithHelperMissing()
    {
        // With no worker beside the test binaries, RunAsync fails with the helper_missing code.
        var error = await Assert.ThrowsAsync<HubFirmwareException>(
            () => new HubFirmwareProcessRunner().RunAsync("{}", executing: false, _ => { }));
        Assert.Equal("helper_missing", error.Code);
    }
}
