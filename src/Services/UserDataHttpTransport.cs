/*
 * Sends one authenticated JSON request to the user data API host picked by the binding's home
 * region, and returns the status, the body and any Retry-After delay. The credential comes from
 * the injected prepare callback once per call. A 401 on the first attempt triggers a single
 * refresh and resend. The session is rechecked before sending, after the headers arrive and after
 * the body is read, and the body is capped at 128 KiB.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

public sealed record UserDataHttpReply(int Status, byte[] Data, int? RetryAfter = null);
public sealed record UserDataCredential(string Token, Func<bool> IsCurrent, Func<string, CancellationToken, Task<string>> Refresh);

public sealed class UserDataHttpTransport : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<UserDataBinding, CancellationToken, Task<UserDataCredential>> _prepare;

    public UserDataHttpTransport(Func<UserDataBinding, CancellationToken, Task<UserDataCredential>> prepare, HttpMessageHandler? testHandler = null)
    {
        _prepare = prepare;
        // No redirect is followed and no cookie is sent or stored; each request times out after 30
        // seconds.
        _http = new HttpClient(testHandler ?? new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
    }

    public async Task<UserDataHttpReply> SendAsync(UserDataBinding binding, string method, string path, byte[]? body, CancellationToken ct)
    {
        binding.Validate();
        string host = binding.HomeRegion == "cn" ? "users-api-cn.example" : "users-api.example";
        var uri = new Uri("https://" + host + "/api/user/v1/" + path);
        // The path is appended raw, so dot segments can normalize out of the prefix: "../v2/x"
        // becomes "/api/user/v2/x" and is rejected here.
        if (uri.Host != host || uri.Scheme != "https" || uri.UserInfo.Length != 0 || !uri.AbsolutePath.StartsWith("/api/user/v1/", StringComparison.Ordinal))
            throw new UserDataSyncException("INVALID_ROUTE");
        var credential = await _prepare(binding, ct).ConfigureAwait(false);
        string token = credential.Token;
        // The first pass uses the prepared token and the second runs only after a 401 refresh; a
        // second 401 is returned as a normal reply with status 401.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            // Checked on each pass, so an empty refreshed token also stops with STALE_SESSION.
            if (!credential.IsCurrent() || string.IsNullOrEmpty(token)) throw new UserDataSyncException("STALE_SESSION");
            using var request = new HttpRequestMessage(new HttpMethod(method), uri);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (body is not null) { request.Content = new ByteArrayContent(body); request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json"); }
            // Headers-only completion streams the body, so the loop below can cap it instead of
            // buffering it all.
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            // The session may have ended while the request was in flight.
            if (!credential.IsCurrent()) throw new UserDataSyncException("STALE_SESSION");
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && attempt == 0)
            {
                // Rotate at most once, strictly against the token already attached
                // to this request. No access-token cookie or ambient session fallback.
                token = await credential.Refresh(token, ct).ConfigureAwait(false);
                continue;
            }
            // A declared length over 131,072 bytes fails before any read; a missing length is
            // caught by the loop.
            if (response.Content.Headers.ContentLength is > 128 * 1024)
                throw new UserDataSyncException("OVERSIZED_RESPONSE");
            await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            using var output = new System.IO.MemoryStream();
            var buffer = new byte[8192];
            int parseBytes;
            while ((parseBytes = await stream.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                // With 130,000 bytes held, an 8,192-byte chunk makes 138,192 and throws; exactly
                // 131,072 is allowed.
                if (output.Length + parseBytes > 128 * 1024) throw new UserDataSyncException("OVERSIZED_RESPONSE");
                output.Write(buffer, 0, parseBytes);
            }
            // ApplyPull mutates the whole parsed-data object before the service
            // layer checks its account epoch. Recheck after the body completes
            // so sign-out/account switch cannot parse or return old optional
            // field data into the next replica snapshot.
            if (!credential.IsCurrent()) throw new UserDataSyncException("STALE_SESSION");
            // Only the delta form is used, clamped to 0 to 86,400 seconds; a date form gives null.
            int? retry = response.Headers.RetryAfter?.Delta is { } delta
                ? Math.Clamp((int)delta.TotalSeconds, 0, 86_400)
                : null;
            // Error statuses are returned, not thrown, so the caller interprets them.
            return new UserDataHttpReply((int)response.StatusCode, output.ToArray(), retry);
        }
        throw new UserDataSyncException("REAUTHENTICATE");
    }

    public void Dispose() => _http.Dispose();
}
