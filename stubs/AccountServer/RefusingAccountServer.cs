// Stand-in for the product's account and licence server, which cannot be had here. It answers
// every request the way the server refuses one: HTTP 403 with a JSON error code. Token requests
// are refused as needing re-authentication, trial and gift claims as not eligible, everything
// else (profile, plans, quotes, purchases, hardware claims, referral ...) as forbidden. It never
// issues a token, a lease, a trial, a grant or a key. Each request is recorded (method, path,
// query, bearer and body) so a caller can see what was asked.
using System.Net;
using System.Net.Http;
using System.Text;

namespace Stubs.AccountServer;

public sealed class RefusingAccountServer : HttpMessageHandler
{
    /// <summary>One request as it arrived: its body is the raw text (JSON or multipart), empty when none.</summary>
    public sealed record Request(string Method, string Path, string Query, string? Bearer, string Body);

    private readonly List<Request> _requests = new();

    public IReadOnlyList<Request> Requests
    {
        get { lock (_requests) return _requests.ToArray(); }
    }

    public IReadOnlyList<string> RequestedPaths => Requests.Select(request => request.Path).ToArray();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var path = request.RequestUri?.AbsolutePath ?? "";
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        lock (_requests)
            _requests.Add(new Request(request.Method.Method, path, request.RequestUri?.Query ?? "",
                request.Headers.Authorization?.Parameter, body));
        var code = path.EndsWith("/oauth/token", StringComparison.Ordinal) ? "AUTH_REAUTH_REQUIRED"
            : path.EndsWith("/trial/claim", StringComparison.Ordinal) || path.EndsWith("/gift/claim", StringComparison.Ordinal)
                ? "TRIAL_NOT_ELIGIBLE"
            : "FORBIDDEN";
        return new HttpResponseMessage(HttpStatusCode.Forbidden)
        {
            RequestMessage = request,
            Content = new StringContent("{\"code\":\"" + code + "\"}", Encoding.UTF8, "application/json")
        };
    }
}
