using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SelvoNor.Entitlement;

/// <summary>
/// Runs the sign-in page with a loopback redirect: listens on a free 127.0.0.1 port, opens the
/// authorize URL built for <c>http://127.0.0.1:PORT/callback</c> (in the app through
/// <see cref="ShowInApp"/> when it accepts, otherwise in the system browser) and waits for the
/// redirect. A callback whose state differs from the expected one is refused; one carrying an error
/// or no code comes back as null (the user cancelled).
/// </summary>
public sealed class LoopbackHttpBrowser : IAccountBrowser
{
    private const int MaxRequestBytes = 16_384;

    /// <summary>
    /// Presents the authorize page inside the app; returning false falls back to the system browser.
    /// </summary>
    public Func<Uri, Task<bool>>? ShowInApp { get; init; }

    public async Task<BrowserCallback> AuthorizeAsync(
        Func<string, Uri> authorizeUrlFactory,
        string expectedState,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(authorizeUrlFactory);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            var redirectUri = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/callback";
            var authorizeUrl = authorizeUrlFactory(redirectUri);
            if (ShowInApp is null || !await ShowInApp(authorizeUrl).ConfigureAwait(false))
            {
                Process.Start(new ProcessStartInfo(authorizeUrl.AbsoluteUri) { UseShellExecute = true })?.Dispose();
            }

            while (true)
            {
                using var client = await listener.AcceptTcpClientAsync(cancellationToken).ConfigureAwait(false);
                var stream = client.GetStream();
                var target = await ReadRequestTargetAsync(stream, cancellationToken).ConfigureAwait(false);
                // Requests for anything but the callback path (favicon and the like) are answered
                // and the wait goes on.
                if (target is null || !target.StartsWith("/callback", StringComparison.Ordinal))
                {
                    await RespondAsync(stream, "404 Not Found", "", cancellationToken).ConfigureAwait(false);
                    continue;
                }

                var query = ParseQuery(target);
                if (!string.Equals(query.GetValueOrDefault("state"), expectedState, StringComparison.Ordinal))
                {
                    await RespondAsync(stream, "400 Bad Request", "Sign-in could not be verified.", cancellationToken).ConfigureAwait(false);
                    throw new AccountException(AccountErrorKind.InvalidRequest, "STATE_MISMATCH", "state mismatch");
                }

                await RespondAsync(stream, "200 OK", "You can close this window and return to the app.", cancellationToken).ConfigureAwait(false);
                var code = query.GetValueOrDefault("code");
                if (query.ContainsKey("error") || string.IsNullOrEmpty(code))
                {
                    return null!;
                }
                return new BrowserCallback(
                    code,
                    redirectUri,
                    query.GetValueOrDefault("home_region"),
                    query.GetValueOrDefault("account_id"));
            }
        }
        finally
        {
            listener.Stop();
        }
    }

    private static async Task<string?> ReadRequestTargetAsync(NetworkStream stream, CancellationToken cancellationToken)
    {
        var buffer = new byte[MaxRequestBytes];
        var length = 0;
        while (length < buffer.Length)
        {
            var read = await stream.ReadAsync(buffer.AsMemory(length), cancellationToken).ConfigureAwait(false);
            if (read == 0) break;
            length += read;
            var end = Encoding.ASCII.GetString(buffer, 0, length).IndexOf("\r\n", StringComparison.Ordinal);
            if (end >= 0)
            {
                // Request line: METHOD SP request-target SP HTTP-version
                var parts = Encoding.ASCII.GetString(buffer, 0, end).Split(' ');
                return parts.Length == 3 && parts[0] == "GET" ? parts[1] : null;
            }
        }
        return null;
    }

    private static async Task RespondAsync(NetworkStream stream, string status, string text, CancellationToken cancellationToken)
    {
        var body = Encoding.UTF8.GetBytes($"<!doctype html><meta charset=\"utf-8\"><p>{WebUtility.HtmlEncode(text)}</p>");
        var head = Encoding.ASCII.GetBytes(
            $"HTTP/1.1 {status}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
        await stream.WriteAsync(head, cancellationToken).ConfigureAwait(false);
        await stream.WriteAsync(body, cancellationToken).ConfigureAwait(false);
    }

    private static Dictionary<string, string> ParseQuery(string target)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        var mark = target.IndexOf('?');
        if (mark < 0) return result;
        foreach (var pair in target[(mark + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = pair.IndexOf('=');
            var key = Uri.UnescapeDataString((equals < 0 ? pair : pair[..equals]).Replace('+', ' '));
            var value = equals < 0 ? "" : Uri.UnescapeDataString(pair[(equals + 1)..].Replace('+', ' '));
            // The first occurrence of a parameter wins.
            result.TryAdd(key, value);
        }
        return result;
    }
}
