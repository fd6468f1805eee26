/*
 * Sends lines through a named pipe to a running PurchaseActivationBridge and checks that only a
 * well-formed purchase link reaches its callback. It also checks that TryForwardAsync returns
 * false for malformed links.
 */
using System.IO.Pipes;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class PurchaseActivationBridgeTests
{
    private const string Valid =
        "jemdocapture://commerce/complete?intent_id=pi_0123456789abcdef0123456789abcdef&return_nonce=abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQ";

    /// <summary>
    /// Opens a client for one line: connecting gives up after five seconds, and disposal closes the
    /// pipe after the flushed write.
    /// </summary>
    private static async Task SendAsync(string pipe, string line)
    {
        using var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out, PipeOptions.Asynchronous);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        await client.ConnectAsync(timeout.Token);
        await using var writer = new StreamWriter(client) { AutoFlush = true };
        await writer.WriteLineAsync(line);
    }

    [Fact]
    public async Task Server_HandsOnOnlyWellFormedPurchaseLinks()
    {
        var pipe = "ElreRioTests." + Guid.NewGuid().ToString("N");
        // Continuations run asynchronously, so completing this from the bridge callback does not
        // run the test inline on the server's thread.
        var received = new TaskCompletionSource<Uri>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var bridge = new PurchaseActivationBridge(uri => received.TrySetResult(uri), pipe);
        bridge.Start();

        // This link is sent first and must be dropped; if it were handed on, received would hold
        // this URI and the comparison with Valid would fail.
        await SendAsync(pipe, "jemdocapture://commerce/complete?intent_id=pi_1&return_nonce=x");
        // The server takes one client at a time; a send that races its restart is repeated.
        for (var attempt = 0; attempt < 25 && !received.Task.IsCompleted; attempt++)
        {
            try { await SendAsync(pipe, Valid); }
            catch (IOException) { } // connected to the instance that was closing
            await Task.WhenAny(received.Task, Task.Delay(100));
        }

        var uri = await received.Task.WaitAsync(TimeSpan.FromSeconds(1));
        Assert.Equal(Valid, uri.AbsoluteUri);
    }

    [Fact]
    public async Task Forward_RefusesMalformedLinksWithoutTouchingThePipe()
    {
        Assert.False(await PurchaseActivationBridge.TryForwardAsync(new Uri("jemdocapture://commerce/complete?intent_id=bad")));
        Assert.False(await PurchaseActivationBridge.TryForwardAsync(new Uri("https://example.invalid/complete")));
    }
}
