/*
 * Wraps an HTTP JSON API for support tickets tied to an install id: listing tickets, reading one
 * thread, posting replies (JSON or multipart with files), and recovering tickets by e-mail through
 * a two-step claim (request a code, then submit it). Every public call checks its ids with the
 * regexes before anything goes on the wire. Reads and claim calls go through SendAsync, which maps
 * status codes to the MyTicketsException subtypes. All requests share one HttpClient and an
 * optional access-token provider. A per-install-id list cache, guarded by one lock, gives a 5 s
 * debounce and is cleared by detail reads, successful writes and a provider change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;

namespace SelvoNor.Services
{
    // MARK: - Response Models

    public sealed record ClaimResponse(
        [property: System.Text.Json.Serialization.JsonPropertyName("merged_ticket_count")]
        int MergedTicketCount,
        [property: System.Text.Json.Serialization.JsonPropertyName("install_ids_now_owned")]
        int InstallIdsNowOwned);

    // MARK: - Error Types

    /// <summary>
    /// Typed diagnose-endpoint error. Each subtype corresponds to a specific
    /// API failure.
    /// </summary>
    public abstract class MyTicketsException : Exception
    {
        /// <summary>
        /// The message is a short code string such as "not_found" rather than prose, so callers can
        /// branch on type or message.
        /// </summary>
        protected MyTicketsException(string message) : base(message) { }
    }

    public sealed class InvalidInstallIdException : MyTicketsException
    {
        public InvalidInstallIdException() : base("invalid_install_id") { }
    }

    public sealed class InvalidTicketIdException : MyTicketsException
    {
        public InvalidTicketIdException() : base("invalid_ticket_id") { }
    }

    public sealed class InvalidEmailException : MyTicketsException
    {
        public InvalidEmailException() : base("invalid_email") { }
    }

    public sealed class ForbiddenException : MyTicketsException
    {
        public ForbiddenException() : base("forbidden") { }
    }

    public sealed class NotFoundException : MyTicketsException
    {
        public NotFoundException() : base("not_found") { }
    }

    public sealed class CodeWrongException : MyTicketsException
    {
        public int AttemptsLeft { get; }
        /// <summary>
        /// Filled from the integer attempts_left field of a 401 response body in SendAsync.
        /// </summary>
        public CodeWrongException(int n) : base("code_wrong") { AttemptsLeft = n; }
    }

    public sealed class CodeExpiredException : MyTicketsException
    {
        public CodeExpiredException() : base("code_expired") { }
    }

    public sealed class RateLimitedException : MyTicketsException
    {
        public int? RetryAfter { get; }
        /// <summary>
        /// Null when the response had no Retry-After header or none of its values parsed as a whole
        /// number of seconds.
        /// </summary>
        public RateLimitedException(int? n) : base("rate_limited") { RetryAfter = n; }
    }

    public sealed class ServerException : MyTicketsException
    {
        public int StatusCode { get; }
        public string Body { get; }
        /// <summary>
        /// The message embeds the status, so a 503 gives "server_503"; locally raised validation
        /// errors also use this type with code 400.
        /// </summary>
        public ServerException(int code, string body) : base($"server_{code}")
        {
            StatusCode = code;
            Body = body;
        }
    }

    public sealed class NetworkErrorException : MyTicketsException
    {
        /// <summary>
        /// Only the caught exception's message is kept as this exception's message.
        /// </summary>
        public NetworkErrorException(Exception inner) : base(inner.Message) { }
    }

    // MARK: - MyTicketsClient

    /// <summary>
    /// Diagnose "My Tickets" API consumer: ticket list, thread, reply and the
    /// claim-request / claim flow for recovering tickets by e-mail.
    /// Reads without an access token keep normal 5 s list de-dup; signed-in
    /// reads bypass the in-memory list cache because access tokens can change.
    /// </summary>
    public sealed class MyTicketsClient
    {
        /// <summary>
        /// Lazy in its default mode runs the private constructor once even when several threads
        /// touch Instance first.
        /// </summary>
        public static MyTicketsClient Instance => _instance.Value;
        private static readonly Lazy<MyTicketsClient> _instance =
            new Lazy<MyTicketsClient>(() => new MyTicketsClient());

        private const string DefaultBase = "https://studiodiag.example";
        private static readonly Regex InstallIdRe = new Regex("^[A-HJ-NP-Z2-9]{16}$", RegexOptions.Compiled);
        /// <summary>
        /// Accepts "T-" with six digits, a dash and four uppercase letters or digits, or "JD-" with
        /// eight uppercase letters or digits.
        /// </summary>
        private static readonly Regex TicketIdRe = new Regex("^(T-\\d{6}-[A-Z0-9]{4}|JD-[A-Z0-9]{8})$", RegexOptions.Compiled);
        /// <summary>
        /// Loose shape check: one @, no whitespace, and a final dot segment of at least two
        /// characters.
        /// </summary>
        private static readonly Regex EmailRe = new Regex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]{2,}$", RegexOptions.Compiled);
        private static readonly TimeSpan DebounceWindow = TimeSpan.FromSeconds(5);

        private readonly HttpClient _http;
        private readonly Uri _baseUri;
        /// <summary>
        /// Not readonly because it is set after construction; while null, or while its token is
        /// blank, reads count as unsigned and may use the list cache.
        /// </summary>
        private IAccessTokenProvider? _accessTokenProvider;

        // In-memory list cache + debounce
        private readonly Dictionary<string, (MyTicketListResponse resp, DateTime fetchedAt)> _listCache = new Dictionary<string, (MyTicketListResponse, DateTime)>();
        private readonly object _cacheLock = new object();

        /// <summary>
        /// Case-insensitive matching lets response models bind to the API's snake_case names only
        /// where their own attributes or names line up.
        /// </summary>
        private readonly JsonSerializerOptions _json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };

        private MyTicketsClient()
        {
            // CCDP_API_BASE overrides the default base; a blank value falls back, and a malformed
            // one makes the Uri constructor throw here.
            var env = Environment.GetEnvironmentVariable("CCDP_API_BASE");
            _baseUri = new Uri(string.IsNullOrWhiteSpace(env) ? DefaultBase : env!);
            // Requests taking longer than 30 s fail, which SendAsync reports as
            // NetworkErrorException.
            _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            _http.DefaultRequestHeaders.UserAgent.ParseAdd($"ElreRio-Win/{AppVersion.Current}");
            _http.DefaultRequestHeaders.AcceptLanguage.ParseAdd(CultureInfo.CurrentUICulture.Name);
        }

        public void ConfigureAccessTokenProvider(IAccessTokenProvider accessTokenProvider)
        {
            SetAccessTokenProvider(accessTokenProvider);
        }

        /// <summary>
        /// Cached lists fetched under the old provider are dropped so they are not served under the
        /// new identity.
        /// </summary>
        private void SetAccessTokenProvider(IAccessTokenProvider accessTokenProvider)
        {
            _accessTokenProvider = accessTokenProvider;
            lock (_cacheLock)
            {
                _listCache.Clear();
            }
        }

        // MARK: - Validation

        public bool IsValidInstallId(string? s) =>
            InstallIdRe.IsMatch(s ?? string.Empty);

        /// <summary>
        /// Null is matched as an empty string, so it always fails.
        /// </summary>
        public bool IsValidTicketId(string? s) =>
            TicketIdRe.IsMatch(s ?? string.Empty);

        /// <summary>
        /// Surrounding whitespace is ignored here; the claim methods also trim and lowercase before
        /// sending.
        /// </summary>
        public bool IsValidEmail(string? s) =>
            EmailRe.IsMatch((s ?? string.Empty).Trim());

        // MARK: - Read endpoints (crisis/maintenance: 503 surfaces as ServerException)

        public async Task<MyTicketListResponse> ListTicketsAsync(string? installId, bool force = false, CancellationToken ct = default)
        {
            if (!IsValidInstallId(installId))
                throw new InvalidInstallIdException();

            // De-dup: skip if last fetch was < 5 seconds ago (unless forced)
            bool hasBearer = !string.IsNullOrWhiteSpace(_accessTokenProvider?.AccessToken);
            // The cache is consulted only when unforced and unsigned; a forced call still writes
            // its fresh result back below.
            if (!force && !hasBearer)
            {
                lock (_cacheLock)
                {
                    // With a fetch at t=0, a call at t=3 s gets the cached response; at t=5 s the
                    // difference is not under 5 s, so it refetches.
                    if (_listCache.TryGetValue(installId!, out var cached) &&
                        DateTime.UtcNow - cached.fetchedAt < DebounceWindow)
                    {
                        return cached.resp;
                    }
                }
            }

            var uri = new Uri(_baseUri, "/api/diagnose/my-tickets?install_id=" + Uri.EscapeDataString(installId!));
            var result = await SendAsync<MyTicketListResponse>(HttpMethod.Get, uri, null, ct).ConfigureAwait(false);

            // Signed-in results are never stored, so later signed-in reads always hit the network.
            if (!hasBearer)
            {
                lock (_cacheLock)
                {
                    _listCache[installId!] = (result, DateTime.UtcNow);
                }
            }
            return result;
        }

        public async Task<TicketDetail> GetThreadAsync(string? ticketId, string? installId, CancellationToken ct = default)
        {
            // The install id is checked first, so when both ids are bad the caller sees
            // InvalidInstallIdException.
            if (!IsValidInstallId(installId)) throw new InvalidInstallIdException();
            if (!IsValidTicketId(ticketId)) throw new InvalidTicketIdException();

            // Reading detail counts as "user-side activity" → bust the cached
            // unread badge so the next list fetch refreshes them.
            lock (_cacheLock)
            {
                // Removed before the request is sent, so the cache is cleared even if this read
                // then fails.
                _listCache.Remove(installId!);
            }

            var uri = new Uri(_baseUri, "/api/diagnose/my-tickets/" + Uri.EscapeDataString(ticketId!) + "?install_id=" + Uri.EscapeDataString(installId!));
            return await SendAsync<TicketDetail>(HttpMethod.Get, uri, null, ct).ConfigureAwait(false);
        }

        // MARK: - Reply

        public async Task PostReplyAsync(string? ticketId, string? installId, string? body, CancellationToken ct = default)
        {
            // Passing null attachments makes the reply go out as a JSON body.
            await PostReplyAsync(ticketId, installId, body, null, ct).ConfigureAwait(false);
        }

        public async Task PostReplyAsync(string? ticketId, string? installId, string? body,
                                         IReadOnlyList<AttachmentUpload>? attachments, CancellationToken ct = default)
        {
            if (!IsValidInstallId(installId)) throw new InvalidInstallIdException();
            if (!IsValidTicketId(ticketId)) throw new InvalidTicketIdException();
            // Surrounding whitespace is dropped before the length checks and before sending.
            var trimmed = (body ?? string.Empty).Trim();
            bool hasFiles = attachments != null && attachments.Count > 0;
            // A blank body passes only with at least one file; more than 50000 characters after
            // trimming is rejected locally with a 400 ServerException and nothing is sent.
            if ((trimmed.Length == 0 && !hasFiles) || trimmed.Length > 50000)
                throw new ServerException(400, "empty or too long");

            var uri = new Uri(_baseUri, "/api/diagnose/my-tickets/" + Uri.EscapeDataString(ticketId!));
            // Builds new content on every call, so each request the factory creates gets its own
            // content; HttpClient will not send one request message twice.
            HttpContent BuildReplyContent()
            {
                if (!hasFiles)
                {
                    var jsonBuilt = JsonSerializer.Serialize(new { install_id = installId, body = trimmed });
                    return new StringContent(jsonBuilt, Encoding.UTF8, "application/json");
                }

                // A fresh Guid makes a new boundary for each multipart body.
                var mp = new MultipartFormDataContent("----CCDPBoundary" + Guid.NewGuid().ToString("N"));
                mp.Add(new StringContent(installId!), "install_id");
                mp.Add(new StringContent(trimmed), "body");
                foreach (var file in attachments!)
                {
                    var fileContent = new ByteArrayContent(file.Bytes);
                    fileContent.Headers.ContentType = new MediaTypeHeaderValue(file.MimeType);
                    // Every file uses the same "attachments" field name, with its own file name
                    // and MIME type.
                    mp.Add(fileContent, "attachments", file.FileName);
                }
                return mp;
            }

            // This path reads the response itself instead of using SendAsync, so any non-success
            // status, including 403, 404 and 429, surfaces as a ServerException carrying the raw
            // body.
            using var resp = await BearerRequestAuthenticator.SendWithSingleRetryAsync(
                _http,
                () => new HttpRequestMessage(HttpMethod.Post, uri) { Content = BuildReplyContent() },
                _accessTokenProvider, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                var errBody = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                throw new ServerException((int)resp.StatusCode, errBody);
            }

            // Successful write → bust list cache so user's own bubble
            // doesn't wait for unread-badge polling to refresh.
            lock (_cacheLock)
            {
                // Runs only after a success status; a thrown error leaves the cache as it was.
                _listCache.Remove(installId!);
            }
        }

        // MARK: - Claim Request

        public async Task<ClaimRequestResponse> RequestClaimCodeAsync(string? email, string? installId, CancellationToken ct = default)
        {
            if (!IsValidInstallId(installId)) throw new InvalidInstallIdException();
            if (!IsValidEmail(email)) throw new InvalidEmailException();

            // The e-mail is lowercased and trimmed; the install id is sent exactly as validated.
            var json = JsonSerializer.Serialize(new
            {
                email = email!.ToLowerInvariant().Trim(),
                install_id = installId,
            });
            var uri = new Uri(_baseUri, "/api/diagnose/claim-request");
            return await SendAsync<ClaimRequestResponse>(HttpMethod.Post, uri, json, ct).ConfigureAwait(false);
        }

        // MARK: - Claim (code → merge)

        public async Task<ClaimResponse> SubmitClaimAsync(string? email, string? code, string? installId, CancellationToken ct = default)
        {
            if (!IsValidInstallId(installId)) throw new InvalidInstallIdException();
            if (!IsValidEmail(email)) throw new InvalidEmailException();

            var codeStr = (code ?? string.Empty);
            // \d in .NET also matches non-ASCII decimal digits, so this accepts exactly six
            // characters of any script's digits.
            if (!Regex.IsMatch(codeStr, "^\\d{6}$"))
                throw new ServerException(400, "code must be 6 digits");

            var json = JsonSerializer.Serialize(new
            {
                email = email!.ToLowerInvariant().Trim(),
                code = codeStr,
                install_id = installId,
            });
            var uri = new Uri(_baseUri, "/api/diagnose/claim");
            var result = await SendAsync<ClaimResponse>(HttpMethod.Post, uri, json, ct).ConfigureAwait(false);

            // Successful claim merged tickets → bust list cache so the
            // newly-recovered tickets show up on the next list call.
            lock (_cacheLock)
            {
                // Reached only when SendAsync returned, so failed claims keep the cached list.
                _listCache.Remove(installId!);
            }
            return result;
        }

        // MARK: - Core sender + HTTP mapping

        private async Task<T> SendAsync<T>(HttpMethod method, Uri uri, string? jsonBody, CancellationToken ct)
        {
            HttpResponseMessage resp;
            try
            {
                // Any exception from sending, cancellation included, is rethrown as
                // NetworkErrorException.
                resp = await BearerRequestAuthenticator.SendWithSingleRetryAsync(
                    _http,
                    () => new HttpRequestMessage(method, uri)
                    {
                        Content = jsonBody == null ? null : new StringContent(jsonBody, Encoding.UTF8, "application/json"),
                    },
                    _accessTokenProvider, ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new NetworkErrorException(ex);
            }

            using (resp)
            {
                // The body is read once up front because both the success path and several error
                // paths use it.
                var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                switch ((int)resp.StatusCode)
                {
                    case 200:
                    case 201:
                        // A 200 or 201 with an empty body returns default, which is null for
                        // reference types.
                        if (string.IsNullOrEmpty(body)) return default!;
                        return JsonSerializer.Deserialize<T>(body, _json)!;
                    case 401:
                        // CodeWrongException carries `attempts_left`; any other
                        // 401 falls back to ServerException.
                        try
                        {
                            // A body that is not JSON, or whose attempts_left is not an Int32,
                            // throws here and ends in the generic catch.
                            var doc = JsonDocument.Parse(body ?? string.Empty);
                            if (doc.RootElement.TryGetProperty("attempts_left", out var attempts))
                            {
                                throw new CodeWrongException(attempts.GetInt32());
                            }
                        }
                        catch (CodeWrongException) { throw; }
                        catch { /* fallback below */ }
                        throw new ServerException(401, body ?? string.Empty);
                    case 403:
                        throw new ForbiddenException();
                    case 404:
                        throw new NotFoundException();
                    case 410:
                        throw new CodeExpiredException();
                    case 429:
                        int? retry = null;
                        // The first value that parses as an integer wins: "120" gives 120, while
                        // an HTTP-date value leaves retry null.
                        if (resp.Headers.TryGetValues("Retry-After", out var values))
                        {
                            foreach (var v in values)
                            {
                                if (int.TryParse(v, out var n)) { retry = n; break; }
                            }
                        }
                        throw new RateLimitedException(retry);
                    default:
                        // Every other status lands here, including 503 during maintenance and 2xx
                        // codes besides 200 and 201, such as 204.
                        throw new ServerException((int)resp.StatusCode, body ?? string.Empty);
                }
            }
        }

        // MARK: - Attachment upload

        public sealed record AttachmentUpload(string FileName, string MimeType, byte[] Bytes);
    }
}
