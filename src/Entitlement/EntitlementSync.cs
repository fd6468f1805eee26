/*
 * Fetches a signed entitlement lease for one platform over HTTP and, when it passes checks,
 * applies it to an EntitlementStore inside an account-session commit guard. RefreshAsync snapshots
 * the endpoint, region and a configuration generation under _commitGate, then sends a
 * bearer-authenticated request. It may fall back to older request shapes, then validates the
 * response. It commits only if the configuration, cancellation state and session owner are
 * unchanged. Reconfigure swaps the endpoint and bumps the generation so in-flight refreshes
 * discard their results. A per-session link-ingress baseline detects quota downgrades, which are
 * raised as events after the refresh ends; failed refreshes run a lease-expiry pass instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Entitlement
{
    /// <summary>
    /// Endpoint, region, generation and baseline are mutable and read or written under _commitGate,
    /// because Reconfigure may run while a refresh is in flight; each refresh works from a snapshot
    /// of them taken at its start.
    /// </summary>
    public sealed class EntitlementSync
    {
        private const string DefaultBaseUrl = "https://store.example";
        private const string UserAgent = "PririliaCapture/Windows";
        /// <summary>
        /// Used both as HttpClient.Timeout for sending and as the separate limit for reading the
        /// body in ReadLeaseBodyAsync, so headers and body each get their own 10 second budget.
        /// </summary>
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);
        private readonly IAccessTokenProvider _tokenProvider;
        private readonly EntitlementStore _store;
        private readonly IWatermarkStore _watermarkStore;
        private readonly ILeaseVerifier? _verifier;
        /// <summary>
        /// Called only for "windows" refreshes against endpoints that require artifact evidence; a
        /// null result leaves the refresh in compatibility mode rather than strict artifact-bound
        /// mode.
        /// </summary>
        private readonly Func<ArtifactBoundLeaseEvidence?>
            _artifactEvidenceProvider;
        private string _entitlementsBaseUrl;
        private readonly HttpMessageHandler? _handler;
        private string _expectedRegion;
        /// <summary>
        /// Bumped by Reconfigure; a refresh compares its starting snapshot against it before each
        /// commit to notice that the endpoint changed underneath it.
        /// </summary>
        private int _configurationGeneration;
        /// <summary>
        /// Last verified link-ingress snapshot plus the continuity it was captured under; null
        /// after construction or Reconfigure, so the first granted refresh only records it and
        /// raises no downgrade event.
        /// </summary>
        private LinkIngressBaseline? _linkIngressBaseline;
        private readonly EntitlementReconciliationService? _reconciliation;
        public event EventHandler<VerifiedLinkIngressEntitlementChange>? LinkIngressEntitlementChanged;
        /// <summary>
        /// "verified" after a granted refresh, otherwise the failure code the refresh ended with,
        /// such as "http_503", "timeout" or "lease_" plus the store's status.
        /// </summary>
        public string LastRefreshStatus { get; private set; } = "not_started";
        /// <summary>
        /// Set only inside the commit callback when a lease is granted; a later failed refresh
        /// leaves the previous proof in place.
        /// </summary>
        public OfflineLeaseProof? LastVerifiedProof
        { get; private set; }
        /// <summary>
        /// Guards the endpoint fields, the generation, the baseline and the whole commit step, so a
        /// commit never interleaves with Reconfigure.
        /// </summary>
        private readonly object _commitGate = new();

        public EntitlementSync(IAccessTokenProvider tokenProvider,
            EntitlementStore store,
            IWatermarkStore? watermarkStore = null,
            ILeaseVerifier? verifier = null,
            string baseUrl = DefaultBaseUrl,
            HttpMessageHandler? handler = null,
            EntitlementReconciliationService? reconciliation = null,
            string expectedRegion = "global",
            AccountEndpoint? accountEndpoint = null,
            Func<ArtifactBoundLeaseEvidence?>?
                artifactEvidenceProvider = null)
        {
            _tokenProvider = tokenProvider ?? throw new ArgumentNullException(
                nameof(tokenProvider));
            _store = store ?? throw new ArgumentNullException(nameof(store));
            // Without an injected store, watermarks go to a FileWatermarkStore; the same instance
            // is handed to every lease apply and legacy check.
            _watermarkStore = watermarkStore ?? new FileWatermarkStore();
            _verifier = verifier;
            _artifactEvidenceProvider = artifactEvidenceProvider ??
                ArtifactBoundLeaseEvidence.TryLoadDefault;
            // The + binds tighter than ??, so the path suffix is appended only to baseUrl; an
            // account endpoint's ApiBaseUri is used as is. Trailing slashes are trimmed so later
            // "/me/entitlements" joins never produce a double slash.
            _entitlementsBaseUrl = accountEndpoint?.ApiBaseUri
                .ToString().TrimEnd('/') ?? baseUrl.TrimEnd('/') +
                "/wp-json/pririlia/v1";
            _handler = handler;
            _reconciliation = reconciliation;
            // An account endpoint's region wins over the expectedRegion argument, matching how the
            // base URL is chosen.
            _expectedRegion = accountEndpoint?.ExpectedLeaseRegion ?? expectedRegion;
        }
        public void Reconfigure(AccountEndpoint accountEndpoint)
        {
            // Endpoint, region, generation and baseline change together under the lock, so a
            // refresh never snapshots a new URL with an old region.
            ArgumentNullException.ThrowIfNull(accountEndpoint);
            lock (_commitGate)
            {
                _entitlementsBaseUrl = accountEndpoint.ApiBaseUri.ToString().TrimEnd('/');
                _expectedRegion = accountEndpoint.ExpectedLeaseRegion;
                // unchecked lets the counter wrap from int.MaxValue to int.MinValue; refreshes
                // test only for inequality, so a wrapped value still reads as changed.
                _configurationGeneration = unchecked(
                    _configurationGeneration + 1);
                // Dropping the baseline keeps downgrade comparisons from spanning two endpoints.
                _linkIngressBaseline = null;
            }
        }
        public async Task<bool> RefreshAsync(string platform,
            CancellationToken cancellationToken = default)
        {
            bool granted = false;
            // Stays as-is when the token provider is not a commit guard or has neither a token nor
            // refresh ability, since no request is sent then.
            string? status = "no_authenticated_session";
            VerifiedLinkIngressEntitlementChange? committedLinkIngressChange = null;
            try
            {
                string? expectedRegion;
                string entitlementsBaseUrl;
                int configurationGeneration;
                // One snapshot per refresh; every later generation check compares against this
                // copy, and the URL and region used for the commit are the ones the request went
                // to.
                lock (_commitGate)
                {
                    entitlementsBaseUrl = _entitlementsBaseUrl;
                    expectedRegion = _expectedRegion;
                    configurationGeneration = _configurationGeneration;
                }
                // Strict mode is chosen only when the endpoint requires artifact evidence, the
                // platform is exactly "windows" and the provider returns evidence; in every other
                // case the evidence is null.
                var artifactEvidence = ArtifactBoundLeaseEvidence
                    .RequiresForEndpoint(entitlementsBaseUrl) &&
                    platform == "windows"
                    ? _artifactEvidenceProvider()
                    : null;
                bool strictArtifactLease = artifactEvidence is not null;
                // The provider must also implement IAtomicAccountSessionCommitGuard, because every
                // commit and fallback goes through TryCommitForSession; a refreshing provider is
                // allowed through even with an empty token.
                if (_tokenProvider is IAtomicAccountSessionCommitGuard atomicGuard &&
                    (!string.IsNullOrEmpty(_tokenProvider.AccessToken) ||
                    _tokenProvider is IRefreshingAccessTokenProvider))
                {
                    using HttpClient http = _handler is null
                        ? new HttpClient(new HttpClientHandler
                        {
                            AllowAutoRedirect = false
                        })
                        : new HttpClient(_handler, disposeHandler: false);
                    // With no injected handler, a new handler with redirects turned off is created
                    // and disposed with the client. An injected handler is created with
                    // disposeHandler false, so disposing the client leaves it open for later
                    // refreshes.
                    http.Timeout = RequestTimeout;
                    http.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
                    http.DefaultRequestHeaders.Accept
                        .ParseAdd("application/json");
                    // RFC 3986 escaping is required; a label with `+`
                    // would otherwise decode as a space.
                    string compatibilityUrl = entitlementsBaseUrl +
                        "/me/entitlements?platform=" +
                        Uri.EscapeDataString(platform) +
                        "&schema_version=2";
                    // Strict requests carry only the evidence's query; compatibility requests ask
                    // for the link-ingress membership contract on top of schema 2.
                    // compatibilityUrl is reused as is if the server lacks that contract.
                    string url = strictArtifactLease
                        ? entitlementsBaseUrl +
                            "/me/entitlements?" +
                            artifactEvidence!.PublicQuery
                        : compatibilityUrl +
                            "&membership_contract=" +
                            Uri.EscapeDataString(
                                "link-ingress-v1");
                    // Only this first request goes through the retrying authenticator and the
                    // token provider. The fallbacks below reuse the session read back from this
                    // response, so every request in one refresh belongs to the same session.
                    var schemaResponse =
                        await
                            BearerRequestAuthenticator
                            .SendWithSingleRetryAsync(
                            http, () => new HttpRequestMessage(
                                HttpMethod.Get, url), _tokenProvider,
                            cancellationToken).ConfigureAwait(false);
                    using (schemaResponse)
                    {
                        // Holds whichever fallback response is current; it is disposed before
                        // being replaced and again in finally, while schemaResponse is released by
                        // its own using.
                        HttpResponseMessage? fallbackResponse = null;
                        try
                        {
                            var httpResponse = schemaResponse;
                            string json = await ReadLeaseBodyAsync(httpResponse,
                                cancellationToken).ConfigureAwait(false);
                            // First fallback: a 409 whose body code is
                            // MEMBERSHIP_CONTRACT_UNAVAILABLE, outside strict mode, retries the
                            // plain schema-2 URL, provided the response carries an authenticated
                            // session owner.
                            if (!strictArtifactLease &&

                                httpResponse.StatusCode ==
                                    HttpStatusCode.Conflict &&
                                IsMembershipContractUnavailable(json) &&
                                BearerRequestAuthenticator
                                .TryGetAuthenticatedSessionOwner(
                                    httpResponse, out var expectedSession))
                            {
                                bool configurationChanged;
                                lock (_commitGate)
                                {
                                    configurationChanged =
                                        _configurationGeneration !=
                                            configurationGeneration;
                                }
                                // The () => true callback commits nothing; the call only tests
                                // that the session that answered is still the current one before
                                // another request is sent with its token.
                                if (configurationChanged ||
                                    !atomicGuard.TryCommitForSession(
                                        expectedSession, () => true))
                                {
                                    status = configurationChanged
                                        ? "configuration_changed"
                                        : "session_mismatch";
                                    // The catch for OperationCanceledException keeps
                                    // "configuration_changed" or "session_mismatch" set just above
                                    // instead of turning them into "cancelled" or "timeout".
                                    throw new OperationCanceledException(
                                        "Compatibility request owner changed");
                                }
                                using var compatibilityRequest =
                                    new HttpRequestMessage(
                                        HttpMethod.Get, compatibilityUrl);
                                // The bearer comes from the captured session, not from the token
                                // provider, so a token refresh in between cannot mix sessions
                                // within one refresh.
                                compatibilityRequest.Headers.Authorization =
                                    new AuthenticationHeaderValue(
                                        "Bearer",
                                        expectedSession.AccessToken);
                                BearerRequestAuthenticator
                                    .AttachAuthenticatedSessionOwner(
                                        compatibilityRequest,
                                        expectedSession);
                                // Sent directly, without the authenticator's retry, and read only
                                // to headers; the body goes through ReadLeaseBodyAsync with its
                                // own size and time limits.
                                fallbackResponse = await http.SendAsync(
                                    compatibilityRequest,
                                    HttpCompletionOption.ResponseHeadersRead,
                                    cancellationToken).ConfigureAwait(false);
                                // Links the response to the owner-tagged request built here before
                                // the later owner checks read httpResponse.
                                fallbackResponse.RequestMessage =
                                    compatibilityRequest;
                                httpResponse = fallbackResponse;
                                json = await ReadLeaseBodyAsync(
                                    httpResponse, cancellationToken).ConfigureAwait(
                                    false);
                            }

                            // Second fallback: a 503 with code MEMBERSHIP_POLICY_NOT_PUBLISHED
                            // drops to schema 1, but only if the store allows legacy membership
                            // for that account. It also runs after the first fallback, since
                            // httpResponse may already be the fallback response.
                            if (!strictArtifactLease &&

                                httpResponse.StatusCode ==
                                    HttpStatusCode.ServiceUnavailable &&
                                IsPolicyUnpublished(json) &&
                                BearerRequestAuthenticator
                                .TryGetAuthenticatedSessionOwner(
                                    httpResponse, out var fallbackSession) &&
                                _store.CanReadLegacyMembership(
                                    fallbackSession.AccountId,
                                    _watermarkStore))
                            {
                                bool configurationChanged;
                                lock (_commitGate)
                                {
                                    configurationChanged =
                                        _configurationGeneration !=
                                            configurationGeneration;
                                }
                                if (configurationChanged ||
                                    !atomicGuard.TryCommitForSession(
                                        fallbackSession, () => true))
                                {
                                    status = configurationChanged
                                        ? "configuration_changed"
                                        : "session_mismatch";
                                    throw new OperationCanceledException(
                                        "Legacy request owner changed");
                                }
                                string legacyUrl = entitlementsBaseUrl +
                                    "/me/entitlements?platform=" +
                                    Uri.EscapeDataString(platform) +
                                    "&schema_version=1";
                                using var compatibilityRequest =
                                    new HttpRequestMessage(
                                        HttpMethod.Get, legacyUrl);
                                compatibilityRequest.Headers.Authorization =
                                    new AuthenticationHeaderValue(
                                        "Bearer",
                                        fallbackSession.AccessToken);
                                BearerRequestAuthenticator
                                    .AttachAuthenticatedSessionOwner(
                                        compatibilityRequest,
                                        fallbackSession);
                                // The first fallback's response is released before the schema-1
                                // response replaces it, so at most one fallback response is held
                                // at a time.
                                fallbackResponse?.Dispose();
                                fallbackResponse = await http.SendAsync(
                                    compatibilityRequest,
                                    HttpCompletionOption.ResponseHeadersRead,
                                    cancellationToken).ConfigureAwait(false);
                                fallbackResponse.RequestMessage =
                                    compatibilityRequest;
                                httpResponse = fallbackResponse;
                                json = await ReadLeaseBodyAsync(
                                    httpResponse, cancellationToken).ConfigureAwait(
                                    false);
                            }

                            // Set before EnsureSuccessStatusCode so a non-2xx ends as, for
                            // example, "http_503"; the HttpRequestException catch keeps any status
                            // starting with "http_".
                            status = "http_" + ((int)httpResponse.StatusCode).ToString(
                                CultureInfo.InvariantCulture);
                            httpResponse.EnsureSuccessStatusCode();
                            // Stays as the result when the body parses but has ok false or lacks
                            // lease, signature, kid or a valid account id.
                            status = "invalid_response";
                            var document = JsonSerializer.Deserialize<
                                EntitlementsResponse>(json);
                            if (document?.Ok == true)
                            {
                                // A missing "lease" leaves the JsonElement at its default
                                // Undefined kind, which fails the Object test.
                                if (document.Lease.ValueKind ==
                                        JsonValueKind.Object &&
                                    !string.IsNullOrEmpty(document.Signature) &&
                                    !string.IsNullOrEmpty(document.Kid) &&
                                    CanonicalAccountId.IsValid(
                                        document.AccountId))
                                {
                                    // Default outcome from here on; it is replaced only by an
                                    // artifact failure or by the code chosen inside the commit
                                    // lock.
                                    status = "session_mismatch";
                                    SignedLease? parsedLease = null;
                                    // Strict mode needs a schema-3 lease whose client binding
                                    // matches the evidence; compatibility mode rejects any
                                    // schema-3 lease. The final condition below repeats these
                                    // tests, so a failure blocks the commit and keeps the specific
                                    // status.
                                    if (strictArtifactLease)
                                    {
                                        parsedLease = JsonSerializer.Deserialize<
                                            SignedLease>(
                                            document.Lease.GetRawText());
                                        if (parsedLease?.SchemaVersion != 3 ||
                                            !artifactEvidence!.Matches(
                                                parsedLease.ClientBinding))
                                        {
                                            status =
                                                "artifact_binding_mismatch";
                                        }
                                    }
                                    else if (JsonSerializer.Deserialize<
                                        SignedLease>(
                                        document.Lease.GetRawText())
                                        ?.SchemaVersion == 3)
                                    {
                                        status =
                                            "unexpected_artifact_bound_lease";
                                    }
                                    // Final response-matches-session and
                                    // local-matches-session checks.
                                    if ((strictArtifactLease
                                        ? parsedLease?.SchemaVersion == 3 &&
                                            artifactEvidence!.Matches(
                                                parsedLease.ClientBinding)
                                        : status !=
                                            "unexpected_artifact_bound_lease") &&
                                        BearerRequestAuthenticator
                                        .TryGetAuthenticatedSessionOwner(
                                            httpResponse, out var session) &&
                                        string.Equals(
                                            session.AccountId,
                                            document.AccountId,
                                            StringComparison.Ordinal))
                                    {
                                        // Continuity defaults to the session generation; the
                                        // UsesLoginEpoch flag keeps a baseline taken under one
                                        // numbering from being compared with a value from the
                                        // other.
                                        long capturedContinuity =
                                            session.Generation;
                                        bool capturedUsesLoginEpoch = false;
                                        // The login epoch replaces the generation only when it can
                                        // be captured and belongs to the same account as the
                                        // responding session.
                                        if (_tokenProvider
                                                is IAccountLoginEpochGuard
                                                epochGuard &&
                                            epochGuard.TryCaptureLoginEpoch(
                                                out var loginEpoch) &&
                                            string.Equals(
                                                loginEpoch.AccountId,
                                                session.AccountId,
                                                StringComparison.Ordinal))
                                        {
                                            capturedContinuity =
                                                loginEpoch.Epoch;
                                            capturedUsesLoginEpoch = true;
                                        }
                                        // Status is set before the commit attempt so that, if the
                                        // attempt is refused, the status already names why; a
                                        // callback that runs overwrites it with "lease_…".
                                        bool commitOwnerUnchanged;
                                        lock (_commitGate)
                                        {
                                            // Account identity is not enough:
                                            // sign-out/sign-in can return the
                                            // same account to a new generation.
                                            // Apply only the session whose bearer
                                            // was used for this request.
                                            status = cancellationToken
                                                .IsCancellationRequested
                                                ? "cancelled"
                                                : _configurationGeneration !=
                                                    configurationGeneration
                                                  ? "configuration_changed"
                                                  : "session_mismatch";
                                            // All three conditions must hold: the generation is
                                            // unchanged, no cancellation is requested and the
                                            // guard accepts this session. The lambda's return
                                            // value, applied.Granted, is what it hands back to the
                                            // guard.
                                            commitOwnerUnchanged =
                                                    _configurationGeneration ==
                                                        configurationGeneration &&
                                                    !cancellationToken
                                                        .IsCancellationRequested &&
                                                    atomicGuard
                                                    .TryCommitForSession(
                                                    session, () =>
                                                {
                                                    // A cancellation that arrives after the lock's check
                                                    // but before the store is touched aborts here, so a
                                                    // cancelled refresh never applies a lease.
                                                    cancellationToken
                                                        .ThrowIfCancellationRequested();
                                            // Receives the raw lease text, signature, kid, the
                                            // current UTC time, the region snapshot and the
                                            // session's account, so the store checks the lease
                                            // against the endpoint this request used.
                                            var applied =
                                                _store.ApplyVerifiedLease(
                                                    document.Lease.GetRawText(),
                                                    document.Signature,
                                                    document.Kid,
                                                    DateTimeOffset.UtcNow,
                                                    _watermarkStore, _verifier,
                                                    expectedRegion, session.AccountId);
                                            status = "lease_" +
                                                applied.Status.ToString();
                                            if (applied.Granted)
                                            {
                                                // The proof records the region and base URL snapshot
                                                // with the exact lease text and signature that were
                                                // granted.
                                                LastVerifiedProof =
                                                new OfflineLeaseProof(
                                                    session.AccountId,
                                                    expectedRegion!,
                                                    entitlementsBaseUrl,
                                                    document.Lease.GetRawText(),
                                                    document.Signature!,
                                                    document.Kid!);
                                            }
                                            // Logging reads membership back from the store after
                                            // the apply, so it reports what the store now holds;
                                            // it runs only on a grant with a v2 membership.
                                            if (applied.Granted &&
                                                _store.TryGetMembershipV2(
                                                    out var membership,
                                                    out var instant))
                                            {
                                                bool virtualCamera =
                                                    membership.Allows(
                                                        WindowsMembershipAccess.V2Key(
                                                            WindowsMembershipFeature
                                                            .VirtualCamera), instant);
                                                bool separateAudio =
                                                    membership.Allows(
                                                        WindowsMembershipAccess.V2Key(
                                                            WindowsMembershipFeature
                                                            .SeparateAudioTracks), instant);
                                                Logger.Log("Membership",
                                                    "Verified lease applied: "
                                                    + $"schema="
                                                    + $"{applied.Lease?.SchemaVersion.ToString(
                                                        CultureInfo.InvariantCulture) ?? "unknown"} "
                                                    + $"tier="
                                                    + $"{membership.EffectiveTier(
                                                        instant).ToString().ToLowerInvariant()} "
                                                    + $"virtual_camera="
                                                    + $"{virtualCamera.ToString().ToLowerInvariant()} "
                                                    + $"independent_audio_tracks="
                                                    + $"{separateAudio.ToString().ToLowerInvariant()} "
                                                    + $"commercial_enforcement="
                                                    + $"{_store.CommercialEnforcementEnabled.ToString().ToLowerInvariant()}");
                                            }
                                            // Runs only on a grant for which a verified
                                            // link-ingress limit can be read; otherwise the
                                            // baseline is left untouched.
                                            if (applied.Granted &&
                                                TryReadVerifiedLinkIngress(
                                                    session.AccountId,
                                                    out var linkIngress))
                                            {
                                                var captured =
                                                    _linkIngressBaseline;
                                                // A downgrade needs a baseline from the same
                                                // continuity value and kind, the same generation and
                                                // the same account, and a strictly lower limit. For
                                                // example, a baseline of 4 and a new limit of 2
                                                // raises a 4 to 2 change; a new limit of 6 raises
                                                // nothing.
                                                if (captured is not null &&
                                                    captured.Continuity ==
                                                    capturedContinuity &&
                                                    captured.UsesLoginEpoch ==
                                                    capturedUsesLoginEpoch &&
                                                    captured.ConfigurationGeneration ==
                                                    configurationGeneration &&
                                                    string.Equals(
                                                        captured.AccountId,
                                                        session.AccountId,
                                                        StringComparison.Ordinal) &&
                                                    linkIngress.Limit < captured.Snapshot.Limit)
                                                {
                                                    // Only recorded here; it is published after the
                                                    // refresh ends, outside the lock and the commit
                                                    // callback.
                                                    committedLinkIngressChange =
                                                        new VerifiedLinkIngressEntitlementChange(
                                                        VerifiedLinkIngressEntitlementChangeKind.Downgrade,
                                                        session.Generation,
                                                        configurationGeneration,
                                                        session.AccountId,
                                                        expectedRegion!,
                                                        linkIngress.LeaseRevision,
                                                        linkIngress.PolicyRevision,
                                                        linkIngress.PolicySha256,
                                                        captured.Snapshot.Limit,
                                                        linkIngress.Limit);
                                                }
                                                // Replaced on every readable grant, upgrades
                                                // included, so the next comparison is against the
                                                // latest verified limit.
                                                _linkIngressBaseline = new LinkIngressBaseline(
                                                    capturedContinuity,
                                                    capturedUsesLoginEpoch,
                                                    configurationGeneration,
                                                    session.AccountId,
                                                    linkIngress);
                                            }
                                            return applied.Granted;
                                        });
                                        }
                                        // True only when the commit went through and the guard's
                                        // result was true.
                                        granted = commitOwnerUnchanged;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // A fallback may already have received a successful response. It
                            // must be released without changing the schema-2 status/grant.
                            fallbackResponse?.Dispose();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // HttpClient timeouts and the body-read timeout surface as
                // OperationCanceledException without the caller's token set, which is how
                // "timeout" is told apart from "cancelled".
                status = status is "session_mismatch" or "configuration_changed"
                    ? status
                    : cancellationToken.IsCancellationRequested
                        ? "cancelled"
                        : "timeout";
            }
            catch (HttpRequestException)
            {
                // Transport errors thrown before any status code is known become
                // "transport_failed"; errors from EnsureSuccessStatusCode keep their "http_NNN"
                // code.
                if (!status.StartsWith("http_", StringComparison.Ordinal))
                {
                    status = "transport_failed";
                }
            }
            catch (JsonException)
            {
                // Also reached when ReadLeaseBodyAsync rejects an oversized body, since it throws
                // JsonException for that.
                status = "invalid_json";
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                // The HResult is cast to uint for unsigned hex; for example, -2147467259 becomes
                // "interop_80004005".
                status = "interop_" + ((uint)exception.HResult).ToString("X8",
                    CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                status = "internal_failure";
            }
            // Set before subscribers run, so a handler reading LastRefreshStatus sees this
            // refresh's result.
            LastRefreshStatus = granted ? "verified" : status;
            // A downgrade is raised only when this refresh was granted.
            if (granted &&
                committedLinkIngressChange is not null)
            {
                PublishLinkIngressEntitlementChange(
                    committedLinkIngressChange);
            }
            if (!granted)
            {
                // Only failed refreshes run the expiry pass; a granted refresh has just written a
                // current lease.
                EvaluateLeaseExpiry();
            }
            return granted;
        }
        /// <summary>
        /// Verified link-ingress limit together with the lease and policy revisions and policy hash
        /// it was read from.
        /// </summary>
        private readonly record struct VerifiedLinkIngressSnapshot(
            int Limit, int LeaseRevision, int PolicyRevision,
            string PolicySha256);
        /// <summary>
        /// Baseline identity: a later snapshot is compared to it only when all four identity fields
        /// match.
        /// </summary>
        private sealed record LinkIngressBaseline(
            long Continuity, bool UsesLoginEpoch,
            int ConfigurationGeneration, string AccountId,
            VerifiedLinkIngressSnapshot Snapshot);
        /// <summary>
        /// Returns false, leaving snapshot at its default, when the account has no current verified
        /// lease, no v2 membership exists, or the derived limit falls outside 1 to 8.
        /// </summary>
        private bool TryReadVerifiedLinkIngress(string accountId,
            out VerifiedLinkIngressSnapshot snapshot)
        {
            snapshot = default;
            if (!_store.HasCurrentVerifiedAccountLease(accountId,
                    out DateTimeOffset expires) ||
                !_store.TryGetMembershipV2(out var membership,
                    out var instant))
            {
                return false;
            }
            // Tier, quota grant and the quota permission are all read at the same membership
            // instant, so the limit reflects one point in time.
            var tier = membership.EffectiveTier(instant);
            var grant = membership.Quota("link_ingress_sources", instant);
            int limit = WindowsCreationAllowance.VerifiedLinkIngressLimit(
                tier, grant, membership.Allows(
                    "link.ingress_source_quota", instant));
            // Limits outside 1 to 8 are treated as unreadable; for example, a limit of 0 neither
            // updates the baseline nor raises a change.
            if (limit is < 1 or > 8)
            {
                return false;
            }
            snapshot = new VerifiedLinkIngressSnapshot(limit,
                _store.SnapshotRevision, membership.PolicyRevision,
                membership.PolicySha256);
            return true;
        }
        private void PublishLinkIngressEntitlementChange(
            VerifiedLinkIngressEntitlementChange change)
        {
            // Copying the delegate first means a concurrent unsubscribe cannot turn it null
            // between the check and the loop.
            var subscribers = LinkIngressEntitlementChanged;
            if (subscribers is null)
            {
                return;
            }
            // Each handler is called separately and its exceptions are discarded, so one failing
            // subscriber neither stops the others nor fails the refresh.
            foreach (var subscriber in subscribers.GetInvocationList())
            {
                try
                {
                    ((EventHandler<VerifiedLinkIngressEntitlementChange>)
                        subscriber)(this, change);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// True only for a JSON object whose string "code" equals MEMBERSHIP_POLICY_NOT_PUBLISHED;
        /// an empty or non-JSON body throws JsonException and yields false.
        /// </summary>
        private static bool IsPolicyUnpublished(string json)
        {
            try
            {
                using var document = JsonDocument.Parse(json);
                return document.RootElement.ValueKind ==
                        JsonValueKind.Object &&
                    document.RootElement.TryGetProperty(
                        "code", out var code) &&
                    code.ValueKind == JsonValueKind.String &&
                    code.GetString() ==
                        "MEMBERSHIP_POLICY_NOT_PUBLISHED";
            }
            catch (JsonException)
            {
                return false;
            }
        }
        /// <summary>
        /// Same shape as IsPolicyUnpublished but for MEMBERSHIP_CONTRACT_UNAVAILABLE, which
        /// triggers the schema-2 fallback.
        /// </summary>
        private static bool IsMembershipContractUnavailable(string json)
        {
            try
            {
                using var document = JsonDocument.Parse(json);
                return document.RootElement.ValueKind ==
                        JsonValueKind.Object &&
                    document.RootElement.TryGetProperty(
                        "code", out var code) &&
                    code.ValueKind == JsonValueKind.String &&
                    code.GetString() ==
                        "MEMBERSHIP_CONTRACT_UNAVAILABLE";
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static async Task<string> ReadLeaseBodyAsync(
            HttpResponseMessage response, CancellationToken cancellationToken)
        {
            // Timeout on the full body read, not just headers. A slow/stuck
            // server must not hang the refresh indefinitely.
            using var timeout = CancellationTokenSource
                .CreateLinkedTokenSource(cancellationToken);
            // The linked source still observes the caller's token; only its own timer expiry looks
            // like a timeout to RefreshAsync.
            timeout.CancelAfter(RequestTimeout);
            using var stream = await response.Content.ReadAsStreamAsync(
                timeout.Token).ConfigureAwait(false);
            using var body = new MemoryStream();
            var buffer = new byte[8192];
            int read;
            // Each read asks for at most one byte beyond the 524288-byte limit. At 524280 bytes
            // the next read asks for min(8192, 9) = 9 bytes, so an overlong body crosses the limit
            // by at most one byte and throws. A body of exactly 524288 bytes ends on a 1-byte read
            // that returns 0.
            while ((read = await stream.ReadAsync(buffer.AsMemory(
                0, Math.Min(buffer.Length, 524289 - (int)body.Length)),
                timeout.Token).ConfigureAwait(false)) > 0)
            {
                body.Write(buffer, 0, read);
                if (body.Length > 524288)
                {
                    // Bound memory against a peer that never finishes.
                    throw new JsonException("Lease response exceeds limit");
                }
            }
            // The whole body is decoded as UTF-8 only after the size check has passed.
            return Encoding.UTF8.GetString(body.ToArray());
        }
        /// <summary>
        /// Errors are swallowed so the expiry pass cannot change the status or result of the
        /// refresh that triggered it.
        /// </summary>
        private void EvaluateLeaseExpiry()
        {
            try
            {
                // When the store does not accept the clock, expiry is skipped rather than run
                // against an untrusted time.
                if (!_store.EnforceTrustedClock())
                {
                    return;
                }
                _reconciliation?.RunLeaseExpiry(DateTimeOffset.UtcNow);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deserialized from the response body; any of these fields may be absent, and the checks
        /// in RefreshAsync reject the response when the required ones are missing.
        /// </summary>
        private sealed class EntitlementsResponse
        {
            [JsonPropertyName("ok")]
            public bool Ok { get; set; }
            [JsonPropertyName("account_id")]
            public string? AccountId { get; set; }
            /// <summary>
            /// Kept as a JsonElement so GetRawText can pass the lease's original JSON text to the
            /// store and the proof, rather than a re-serialized form.
            /// </summary>
            [JsonPropertyName("lease")]
            public JsonElement Lease { get; set; }
            [JsonPropertyName("signature")]
            public string? Signature { get; set; }
            [JsonPropertyName("kid")]
            public string? Kid { get; set; }
        }
    }
}
