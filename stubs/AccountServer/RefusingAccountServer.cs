// Stand-in for the product's account and licence server, which cannot be had here. It answers
// every request the way the server refuses one: HTTP 403 with a JSON error code. Token requests
// are refused as needing re-authentication, trial and gift claims as not eligible, everything
// else as forbidden. It never issues a token, a lease or a trial. Requests are recorded so a
// caller can see which routes were asked.
using System.Net;
using System.Net.Http;
using System.Text;

namespace Stubs.AccountServer;

public sealed class RefusingAccountServer : HttpMessageHandler
{
    private readonly List<string> _paths = new();

    public IReadOnlyList<string> RequestedPaths
    {
        get { lock (_paths) return _paths.ToArray(); }
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var path = request.RequestUri?.AbsolutePath ?? "";
        lock (_paths) _paths.Add(path);
        var code = path.EndsWith("/oauth/token", StringComparison.Ordinal) ? "AUTH_REAUTH_REQUIRED"
            : path.EndsWith("/claim", StringComparison.Ordinal) ? "TRIAL_NOT_ELIGIBLE"
            : "FORBIDDEN";
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Forbidden)
        {
            RequestMessage = request,
            Content = new StringContent("{\"code\":\"" + code + "\"}", Encoding.UTF8, "application/json")
        });
    }
}
