/*
 * Runs the tickets client against a local HttpListener that answers each request with the next
 * queued reply. It then checks that bad identifiers fail with typed exceptions and that claim
 * error statuses map to their own exception types. The listener and the client are made once,
 * lazily, and both tests share them. A static queue carries the replies: Reply fills it and the
 * listener loop drains it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

/// <summary>
/// The tickets API is pointed at a loopback listener through CCDP_API_BASE, the setting the client
/// reads when its instance is first made.
/// </summary>
[Collection("CCDP_API_BASE")]
public sealed class MyTicketsClientTests
{
    private const string InstallId = "ABCDEFGHJKLMNPQR";
    private static readonly Queue<(int Status, string Body, string? RetryAfter)> Replies = new();
    private static readonly Lazy<MyTicketsClient> Client = new(() =>
    {
        // Port 0 lets the OS pick a free port; the TcpListener is stopped only so that
        // HttpListener can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        _ = Task.Run(async () =>
        {
            while (http.IsListening)
            {
                var context = await http.GetContextAsync();
                (int Status, string Body, string? RetryAfter) reply;
                // The lock is needed because Reply enqueues on the test thread while this loop
                // dequeues on its own task; with nothing queued, the request gets 500 with the
                // body "empty".
                lock (Replies) reply = Replies.Count > 0 ? Replies.Dequeue() : (500, "empty", null);
                context.Response.StatusCode = reply.Status;
                if (reply.RetryAfter is not null) context.Response.AddHeader("Retry-After", reply.RetryAfter);
                var bytes = Encoding.UTF8.GetBytes(reply.Body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        // This is set before Instance is first read on the next line, since the client takes its
        // base address when that instance is made.
        Environment.SetEnvironmentVariable("CCDP_API_BASE", $"http://127.0.0.1:{port}/");
        return MyTicketsClient.Instance;
    });

    private static void Reply(int status, string body, string? retryAfter = null)
    {
        lock (Replies) Replies.Enqueue((status, body, retryAfter));
    }

    [Fact]
    public async Task BadIdentifiers_AreRefusedBeforeAnyRequest()
    {
        var client = Client.Value;
        await Assert.ThrowsAsync<InvalidInstallIdException>(() => client.ListTicketsAsync("abc"));
        await Assert.ThrowsAsync<InvalidTicketIdException>(() => client.GetThreadAsync("T-12-AB", InstallId));
        await Assert.ThrowsAsync<InvalidEmailException>(() => client.RequestClaimCodeAsync("no-at-sign", InstallId));
        // The listener would answer 500 from its empty queue, so the 400 expected here cannot come
        // from a request.
        var code = await Assert.ThrowsAsync<ServerException>(() => client.SubmitClaimAsync("a@b.cd", "12345", InstallId));
        Assert.Equal(400, code.StatusCode);
    }

    [Fact]
    public async Task ClaimErrors_MapToTheirTypedExceptions()
    {
        var client = Client.Value;
        Reply(401, "{\"attempts_left\":2}");
        var wrong = await Assert.ThrowsAsync<CodeWrongException>(() => client.SubmitClaimAsync("a@b.cd", "123456", InstallId));
        Assert.Equal(2, wrong.AttemptsLeft);

        Reply(401, "not json");
        var server = await Assert.ThrowsAsync<ServerException>(() => client.SubmitClaimAsync("a@b.cd", "123456", InstallId));
        Assert.Equal(401, server.StatusCode);

        Reply(429, "", "7");
        var limited = await Assert.ThrowsAsync<RateLimitedException>(() => client.SubmitClaimAsync("a@b.cd", "123456", InstallId));
        Assert.Equal(7, limited.RetryAfter);

        Reply(410, "");
        await Assert.ThrowsAsync<CodeExpiredException>(() => client.SubmitClaimAsync("a@b.cd", "123456", InstallId));
    }
}
