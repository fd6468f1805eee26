/*
 * Runs account sign-in, session restore, logout and trial or gift claims as a single-slot state
 * machine whose progress is published through CurrentPhase and StateChanged. Browser, email,
 * password and phone logins each generate PKCE, state and nonce values, obtain an authorization
 * code, route to the endpoint that owns the account, exchange the code, and then go through
 * CompleteTokenAsync, which validates the token response and persists and publishes it via
 * TryCommitTokenSession. Login and restore flows capture a session checkpoint from the token sink
 * before any work, and claims capture the authenticated session. All of them re-check it with
 * TryCommitForSession between steps and stop without setting a phase when a check returns false.
 * The semaphore _gate admits one flow at a time, and ReleaseFlowGate turns any phase still busy at
 * release into Cancelled. RefreshAccessTokenAsync shares the same store and sink but is registered
 * as the sink's refresh callback and runs without taking the gate.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using SelvoNor.Helpers;

namespace SelvoNor.Entitlement;

public sealed class TrialFlow
{
    /// <summary>
    /// OpeningBrowser, Exchanging, Claiming and Syncing form the busy set that every entry point
    /// and ReleaseFlowGate test. Idle, Done, Failed and Cancelled are the states a flow can rest
    /// in.
    /// </summary>
    public enum Phase { Idle, OpeningBrowser, Exchanging, Claiming, Syncing, Done, Failed, Cancelled }

    private readonly ITokenStore _tokenStore;
    /// <summary>
    /// Runtime session holder. Checkpoints and authenticated sessions captured from it bind each
    /// flow to one session, and its commit methods return false once that binding no longer holds.
    /// </summary>
    private readonly SessionAccessTokenProvider _tokenSink;
    /// <summary>
    /// Optional post-login synchronization callback. Its boolean result is only inspected by the
    /// gift claim, where false becomes SYNC_PENDING.
    /// </summary>
    private readonly Func<System.Threading.Tasks.Task<bool>> _sync;
    private readonly string _installId;
    /// <summary>
    /// Mutable: replaced by TrySetBrowser when no flow is busy.
    /// </summary>
    private IAccountBrowser _browser;
    /// <summary>
    /// Mutable: replaced by Reconfigure and by ApplyResolvedAuthorityAsync when a login resolves a
    /// different owning endpoint. BuildClient reads it at call time.
    /// </summary>
    private AccountEndpoint _accountEndpoint;
    private readonly string _clientId, _platform;
    private readonly HttpMessageHandler _handler;
    private readonly AccountEndpointResolver _endpointResolver;
    private readonly Func<AccountEndpoint, System.Threading.Tasks.Task> _onAccountAuthorityChanged;
    private readonly EntitlementReconciliationService _reconciliation;
    /// <summary>
    /// One permit. The run and restore methods wait for it, while the two claim methods try it with
    /// a zero timeout and return false if it is taken.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Changed only through SetPhase, so every change raises StateChanged.
    /// </summary>
    public Phase CurrentPhase { get; private set; }
    public string FailureCode { get; private set; }
    public string FailureMessage { get; private set; }
    public TrialClaimResult LastClaimResult { get; private set; }

    /// <summary>
    /// Init-only device label sent with every authorize, verify and sign-in request.
    /// </summary>
    public string DeviceName { get; init; } = "ElreRio (Windows)";
    public AccountRegion Region => _accountEndpoint.Region;
    /// <summary>
    /// Reads the store on every access. A credential carrying a pending-logout tombstone counts as
    /// absent.
    /// </summary>
    public bool HasStoredCredential
    {
        get
        {
            var stored = _tokenStore.Load();
            return stored is not null && !_tokenStore.IsLogoutPending(stored);
        }
    }

    /// <summary>
    /// Raised synchronously by SetPhase. After a ConfigureAwait(false) await, handlers can
    /// therefore run on a thread-pool thread rather than the caller's thread.
    /// </summary>
    public event EventHandler StateChanged;

    /// <summary>
    /// Checks only the phase and does not take _gate. It refuses to swap the browser while a flow
    /// is in a busy phase, so a running browser authorization keeps its instance.
    /// </summary>
    public bool TrySetBrowser(IAccountBrowser browser)
    {
        ArgumentNullException.ThrowIfNull(browser);
        if (CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
        {
            return false;
        }

        _browser = browser;
        return true;
    }

    /// <summary>
    /// Token store, token sink and a non-blank install id are required. Every other dependency is
    /// optional, and a null browser falls back to a loopback implementation.
    /// </summary>
    public TrialFlow(
        ITokenStore tokenStore,
        SessionAccessTokenProvider tokenSink,
        string installId,
        IAccountBrowser browser = null,
        Func<System.Threading.Tasks.Task<bool>> sync = null,
        string baseUrl = "https://store.example",
        string clientId = "capture-windows-v1",
        string platform = "windows",
        HttpMessageHandler handler = null,
        EntitlementReconciliationService reconciliation = null,
        AccountEndpoint accountEndpoint = null,
        AccountEndpointResolver endpointResolver = null,
        Func<AccountEndpoint, System.Threading.Tasks.Task> onAccountAuthorityChanged = null)
    {
        _tokenStore = tokenStore ?? throw new ArgumentNullException(nameof(tokenStore));
        _tokenSink = tokenSink ?? throw new ArgumentNullException(nameof(tokenSink));
        _installId = !string.IsNullOrWhiteSpace(installId) ? installId : throw new ArgumentException("installId required", nameof(installId));
        _browser = browser ?? new LoopbackHttpBrowser();
        _sync = sync;
        // When no endpoint is supplied, a Global-region endpoint is derived from baseUrl. Trailing
        // slashes are trimmed first, so the fixed path suffix is joined with exactly one slash.
        _accountEndpoint = accountEndpoint ?? new AccountEndpoint(AccountRegion.Global, new Uri(baseUrl.TrimEnd('/') + "/wp-json/pririlia/v1"));
        _clientId = clientId;
        _platform = platform;
        _handler = handler;
        _endpointResolver = endpointResolver;
        _onAccountAuthorityChanged = onAccountAuthorityChanged;
        _reconciliation = reconciliation;
        // Hands the sink this instance's refresh routine. From then on, refreshes requested by the
        // sink use the current _accountEndpoint and the shared token store.
        _tokenSink.ConfigureRefresh(RefreshAccessTokenAsync);
    }

    /// <summary>
    /// Takes no gate. It refuses while an active credential is stored, because that credential is
    /// bound to the current endpoint, and while a flow is busy. On success it clears failure state
    /// back to Idle.
    /// </summary>
    public bool Reconfigure(AccountEndpoint accountEndpoint)
    {
        ArgumentNullException.ThrowIfNull(accountEndpoint);
        var stored = _tokenStore.Load();
        if (stored is not null && !_tokenStore.IsLogoutPending(stored) ||
            CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
        {
            return false;
        }

        _accountEndpoint = accountEndpoint;
        ResetCore();
        return true;
    }

    /// <summary>
    /// Browser-based login. Busy callers return immediately instead of queueing, and the phase is
    /// checked again after acquiring the gate because it may have changed while waiting.
    /// </summary>
    public async System.Threading.Tasks.Task RunAsync(
        CancellationToken cancellationToken = default,
        bool claimTrial = false,
        string provider = null,
        bool useWebLogin = false)
    {
        if (CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
        {
            return;
        }

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
            {
                return;
            }

            // The checkpoint is captured before ResetCore and before any network work. Every later
            // commit in StartCoreAsync is judged against this snapshot of the stored credential.
            var session = _tokenSink.CaptureCheckpoint(_tokenStore.Load);
            ResetCore();
            await StartCoreAsync(session, cancellationToken, claimTrial, provider, useWebLogin).ConfigureAwait(false);
        }
        finally
        {
            ReleaseFlowGate();
        }
    }

    /// <summary>
    /// Sends no callback, opens no listener, takes no gate and changes no phase. The portless
    /// loopback redirect URI only satisfies the client constructor.
    /// </summary>
    public async System.Threading.Tasks.Task RequestEmailCodeAsync(string email, string locale, CancellationToken cancellationToken = default)
    {
        var client = BuildClient("http://127.0.0.1/callback");
        await client.RequestEmailCodeAsync(email, locale, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Region mismatch is thrown to the caller rather than recorded as a Failed phase.
    /// </summary>
    public async System.Threading.Tasks.Task RequestPhoneCodeAsync(string phone, CancellationToken cancellationToken = default)
    {
        if (_accountEndpoint.Region != AccountRegion.Cn)
        {
            throw new AccountException(AccountErrorKind.RegionMismatch, "ACCOUNT_REGION_MISMATCH", "phone login is CN only");
        }

        var client = BuildClient("http://127.0.0.1/callback");
        await client.RequestPhoneCodeAsync(phone, cancellationToken).ConfigureAwait(false);
    }

    public System.Threading.Tasks.Task RunWithEmailCodeAsync(string email, string code, CancellationToken cancellationToken = default, bool claimTrial = false)
        => RunInlineAuthorizationAsync(
            (client, pkce, state, nonce, ct) => client.VerifyEmailCodeAsync(email, code, pkce, state, nonce, _installId, DeviceName, ct),
            failureDetail: "email login failed",
            cancellationToken,
            claimTrial);

    public System.Threading.Tasks.Task RunWithPasswordAsync(string email, string password, CancellationToken cancellationToken = default, bool claimTrial = false)
        => RunInlineAuthorizationAsync(
            (client, pkce, state, nonce, ct) => client.SignInWithPasswordAsync(email, password, pkce, state, nonce, _installId, DeviceName, ct),
            failureDetail: "password login failed",
            cancellationToken,
            claimTrial);

    /// <summary>
    /// Shared body for email-code and password logins. The delegate returns an authorization
    /// carrying a code, echoed state and optional owner hints, and the rest matches the phone flow.
    /// </summary>
    private async System.Threading.Tasks.Task RunInlineAuthorizationAsync(
        Func<OAuthClient, PkcePair, string, string, CancellationToken, System.Threading.Tasks.Task<NativeOAuthAuthorization>> authorize,
        string failureDetail,
        CancellationToken cancellationToken,
        bool claimTrial)
    {
        if (CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
        {
            return;
        }

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var session = _tokenSink.CaptureCheckpoint(_tokenStore.Load);
            ResetCore();
            var pkce = PkcePair.Generate();
            var state = SecureRandomSource.Token();
            var nonce = SecureRandomSource.Token();
            // Port 0 lets the OS choose a free loopback port. The listener stays bound until the
            // method returns, so the redirect URI sent in the request names a port this process
            // holds for the whole exchange.
            using var callbackReservation = new TcpListener(IPAddress.Loopback, 0);
            callbackReservation.Start();
            var redirectUri = $"http://127.0.0.1:{((IPEndPoint)callbackReservation.LocalEndpoint).Port}/callback";
            var client = BuildClient(redirectUri);
            // Set before the try block, so every exit maps to a phase. Cancellation becomes
            // Cancelled, an AccountException becomes Failed with its own code, and anything else
            // becomes a NETWORK failure carrying failureDetail.
            SetPhase(Phase.Exchanging);
            try
            {
                var authorization = await authorize(client, pkce, state, nonce, cancellationToken).ConfigureAwait(false);
                // Ordinal comparison against the locally generated state. A response echoing any
                // other value is rejected before the code is exchanged.
                if (!string.Equals(authorization.State, state, StringComparison.Ordinal))
                    throw new AccountException(AccountErrorKind.InvalidRequest, "STATE_MISMATCH", "state mismatch");
                // The authorization may name a different owning endpoint. A rerouted client is
                // built only when it differs, otherwise the original client is reused.
                var ownerEndpoint = authorization.ResolveEndpoint(client.AccountEndpoint, _endpointResolver);
                var ownerClient = ownerEndpoint == client.AccountEndpoint ? client : client.RoutedTo(ownerEndpoint);
                var token = await ownerClient.ExchangeAsync(authorization.Code, pkce.Verifier, cancellationToken).ConfigureAwait(false);
                // Passing ownerEndpoint as the resolved authority lets CompleteTokenAsync switch
                // _accountEndpoint. Passing the authorization's account id makes a token for
                // another account fail.
                await CompleteTokenAsync(ownerClient, token, session, cancellationToken, claimTrial, ownerEndpoint, authorization.AccountId).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                SetPhase(Phase.Cancelled);
            }
            catch (AccountException ex)
            {
                SetFailure(ex);
            }
            catch (Exception)
            {
                SetFailure(new AccountException(AccountErrorKind.Network, "NETWORK", failureDetail));
            }
        }
        finally
        {
            ReleaseFlowGate();
        }
    }

    /// <summary>
    /// The region check runs before the busy check, so a non-CN endpoint throws even while another
    /// flow is running. The remaining steps mirror RunInlineAuthorizationAsync.
    /// </summary>
    public async System.Threading.Tasks.Task RunWithPhoneCodeAsync(string phone, string code, CancellationToken cancellationToken = default, bool claimTrial = false)
    {
        if (_accountEndpoint.Region != AccountRegion.Cn)
        {
            throw new AccountException(AccountErrorKind.RegionMismatch, "ACCOUNT_REGION_MISMATCH", "phone login is CN only");
        }

        if (CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
        {
            return;
        }

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var session = _tokenSink.CaptureCheckpoint(_tokenStore.Load);
            ResetCore();
            var pkce = PkcePair.Generate();
            var state = SecureRandomSource.Token();
            var nonce = SecureRandomSource.Token();
            using var callbackReservation = new TcpListener(IPAddress.Loopback, 0);
            callbackReservation.Start();
            var redirectUri = $"http://127.0.0.1:{((IPEndPoint)callbackReservation.LocalEndpoint).Port}/callback";
            var client = BuildClient(redirectUri);
            SetPhase(Phase.Exchanging);
            try
            {
                var authorization = await client.VerifyPhoneCodeAsync(phone, code, pkce, state, nonce, _installId, DeviceName, cancellationToken).ConfigureAwait(false);
                if (!string.Equals(authorization.State, state, StringComparison.Ordinal))
                    throw new AccountException(AccountErrorKind.InvalidRequest, "STATE_MISMATCH", "state mismatch");
                var ownerEndpoint = authorization.ResolveEndpoint(client.AccountEndpoint, _endpointResolver);
                var ownerClient = ownerEndpoint == client.AccountEndpoint ? client : client.RoutedTo(ownerEndpoint);
                var token = await ownerClient.ExchangeAsync(authorization.Code, pkce.Verifier, cancellationToken).ConfigureAwait(false);
                await CompleteTokenAsync(ownerClient, token, session, cancellationToken, claimTrial, ownerEndpoint, authorization.AccountId).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                SetPhase(Phase.Cancelled);
            }
            catch (AccountException ex)
            {
                SetFailure(ex);
            }
            catch (Exception)
            {
                SetFailure(new AccountException(AccountErrorKind.Network, "NETWORK", "phone login failed"));
            }
        }
        finally
        {
            ReleaseFlowGate();
        }
    }

    /// <summary>
    /// Waits for the gate instead of giving up, and never calls ResetCore. Early false returns
    /// therefore leave earlier failure fields in place, and any return after Exchanging that sets
    /// no phase ends as Cancelled through ReleaseFlowGate.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> RestoreAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var session = _tokenSink.CaptureCheckpoint(_tokenStore.Load);
            var stored = session.Credential;
            // A pending-logout tombstone means the stored credential must not be revived. The
            // checkpointed runtime session is invalidated with no extra store work, and restore
            // reports false.
            if (_tokenStore.IsLogoutPending(stored))
            {
                _tokenSink.TryInvalidateSession(session, () => true);
                return false;
            }
            // An absent credential or a non-canonical account id returns false before any phase
            // change.
            if (stored is null || !CanonicalAccountId.IsValid(stored.AccountId)) return false;
            SetPhase(Phase.Exchanging);
            try
            {
                AccountEndpointConfiguration.ValidateStoredEndpoint(stored, _accountEndpoint);
            }
            catch (AccountException ex)
            {
                // When the invalidation no longer matches the checkpoint, it returns without
                // recording a failure, leaving the newer session's state untouched.
                if (!_tokenSink.TryInvalidateSession(session, () => true).Matched) return false;
                SetFailure(ex);
                return false;
            }
            OAuthTokenResponse token;
            try
            {
                (stored, token) = await RefreshRotationRetry.RunAsync(
                    stored,
                    LoadActiveCredential,
                    credential => BuildClient("http://127.0.0.1/callback").RefreshAsync(credential.RefreshToken, cancellationToken),
                    cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            catch (AccountException ex)
            {
                // These two kinds mean the refresh token itself was rejected. The credential is
                // tombstoned and deleted, but only while the store still holds the same
                // credential, and projections are then cleaned up as for a logout.
                if (ex.Kind is AccountErrorKind.ReauthRequired or AccountErrorKind.TokenReused)
                {
                    var invalidation = _tokenSink.TryInvalidateSession(
                        session,
                        () => _tokenStore.Load() == stored && InvalidateRejectedCredential(stored));
                    if (!invalidation.Matched) return false;
                    RunLogoutReconciliation();
                }
                else if (!_tokenSink.TryInvalidateSession(session, () => true).Matched)
                {
                    return false;
                }
                SetFailure(ex);
                return false;
            }
            catch (Exception)
            {
                if (!_tokenSink.TryInvalidateSession(session, () => true).Matched) return false;
                SetFailure(new AccountException(AccountErrorKind.Network, "NETWORK", "token refresh failed"));
                return false;
            }
            // The refreshed token must carry a canonical account id equal, by ordinal comparison,
            // to the stored one.
            if (!CanonicalAccountId.IsValid(token.AccountId) ||
                !string.Equals(token.AccountId, stored.AccountId, StringComparison.Ordinal))
            {
                var invalidation = _tokenSink.TryInvalidateSession(
                    session,
                    () => _tokenStore.Load() == stored && InvalidateRejectedCredential(stored));
                if (!invalidation.Matched) return false;
                RunLogoutReconciliation();
                // Remote revocation runs after local invalidation. If a different account has
                // meanwhile become authenticated, restore returns false without touching that
                // account's failure state.
                var remoteRevoked = await TryRevokeCredentialAsync(stored, cancellationToken).ConfigureAwait(false);
                if (_tokenSink.TryCaptureAuthenticatedSession(out var postInvalidationSession) &&
                    !string.Equals(postInvalidationSession.AccountId, stored.AccountId, StringComparison.Ordinal))
                {
                    return false;
                }

                // CREDENTIAL_INVALIDATION_FAILED is reported only when neither the local tombstone
                // or delete nor the remote revoke took effect. Otherwise a valid but different id
                // gives AUTH_ACCOUNT_MISMATCH and a missing or invalid id gives
                // INVALID_ACCOUNT_ID.
                if (!invalidation.LocallyDurable && !remoteRevoked)
                    SetCredentialInvalidationFailure();
                else
                    SetFailure(new AccountException(
                        AccountErrorKind.InvalidRequest,
                        CanonicalAccountId.IsValid(token.AccountId) ? "AUTH_ACCOUNT_MISMATCH" : "INVALID_ACCOUNT_ID",
                        "refresh response account_id is missing, invalid, or belongs to another account"));
                return false;
            }

            // The stored refresh token is the fallback, so a refresh response without a rotated
            // refresh token keeps the existing one. The stored account id is the expected account.
            if (!TryCommitTokenSession(session, token, stored.RefreshToken, stored.AccountId)) return false;
            // Confirms the sink now publishes exactly the access token and account just committed
            // before continuing.
            if (!TryCaptureCommittedSession(token.AccessToken, stored.AccountId, out var committedSession)) return false;
            SetPhase(Phase.Syncing);
            if (_sync is not null)
            { try { await _sync().ConfigureAwait(false); } catch (Exception) { } }
            // Re-checks after sync that the committed session is still current before reporting
            // Done.
            if (!_tokenSink.TryCommitForSession(committedSession, () => true)) return false;
            SetPhase(Phase.Done);
            return true;
        }
        finally
        {
            ReleaseFlowGate();
        }
    }

    /// <summary>
    /// Takes no gate and can run during another flow. Local closing happens inside the sink's
    /// InvalidateSession callback, then projection cleanup and a best-effort remote revoke follow.
    /// </summary>
    public async System.Threading.Tasks.Task LogoutAsync(CancellationToken cancellationToken = default)
    {
        StoredAccountCredential stored = null;
        var tombstoneWritten = false;
        var localCredentialDeleted = false;
        Exception tombstoneFailure = null;
        Exception deleteFailure = null;
        _tokenSink.InvalidateSession(() =>
        {
            stored = _tokenStore.Load();
            try
            {
                // The tombstone is written before deletion, so a failed delete still leaves the
                // credential marked logout-pending. After a successful delete the tombstone is
                // removed again.
                _tokenStore.WriteLogoutTombstone(stored);
                tombstoneWritten = true;
            }
            catch (Exception ex)
            {
                tombstoneFailure = ex;
                Logger.Log("Account", $"Logout tombstone write failed: {ex.GetType().Name}");
            }

            try
            {
                _tokenStore.Clear();
                localCredentialDeleted = true;
                if (tombstoneWritten) _tokenStore.ClearLogoutTombstone(stored);
            }
            catch (Exception ex)
            {
                deleteFailure = ex;
                Logger.Log("Account", $"Local credential deletion failed: {ex.GetType().Name}");
            }
        });
        // Runs even when local steps failed, so account projections are cleared regardless.
        RunLogoutReconciliation();
        ResetCore();
        var remoteFamilyRevoked = false;
        // Remote revocation is attempted only when a credential was loaded, and only after its
        // stored endpoint validates against the current endpoint.
        if (stored is not null)
        {
            try
            {
                AccountEndpointConfiguration.ValidateStoredEndpoint(stored, _accountEndpoint);
                var logoutClient = BuildClient("http://127.0.0.1/callback");
                await logoutClient.RevokeAsync(stored.RefreshToken, cancellationToken).ConfigureAwait(false);
                remoteFamilyRevoked = true;
            }
            catch (Exception)
            {
                // Best-effort remote revocation; the session is already closed locally.
            }
        }

        // A tombstone that outlived a failed delete is removed once the server has revoked the
        // refresh-token family.
        if (remoteFamilyRevoked && tombstoneWritten)
        {
            try { _tokenStore.ClearLogoutTombstone(stored); }
            catch (Exception ex) { Logger.Log("Account", $"Logout tombstone cleanup failed: {ex.GetType().Name}"); }
        }

        // Throws only when deletion, remote revocation and tombstoning all failed. A new
        // IOException stands in for either captured exception that is missing.
        if (!localCredentialDeleted && !remoteFamilyRevoked && !tombstoneWritten)
        {
            throw new InvalidOperationException(
                "Logout could not persist a fail-closed session boundary",
                new AggregateException(tombstoneFailure ?? new IOException("logout tombstone was not written"),
                    deleteFailure ?? new IOException("credential was not deleted")));
        }
    }

    /// <summary>
    /// Optional reconciliation whose exceptions are swallowed, so it never blocks the invalidation
    /// path that called it.
    /// </summary>
    private void RunLogoutReconciliation()
    {
        try
        {
            _reconciliation?.RunLogout(DateTimeOffset.UtcNow);
        }
        catch (Exception)
        {
            // Logout remains closed-fail even when projection cleanup cannot run.
        }
    }

    /// <summary>
    /// Public reset that takes no gate. It clears failure data and the claim result and raises
    /// StateChanged with Idle.
    /// </summary>
    public void Reset() => ResetCore();

    /// <summary>
    /// Runs under the gate held by RunAsync. An active stored credential must match the configured
    /// endpoint before a new browser login may start.
    /// </summary>
    private async System.Threading.Tasks.Task StartCoreAsync(
        AccountSessionCheckpoint session, CancellationToken cancellationToken, bool claimTrial, string provider, bool useWebLogin)
    {
        var stored = _tokenStore.Load();
        if (stored is not null && !_tokenStore.IsLogoutPending(stored))
        {
            try { AccountEndpointConfiguration.ValidateStoredEndpoint(stored, _accountEndpoint); }
            catch (AccountException ex) { SetFailure(ex); return; }
        }

        var pkce = PkcePair.Generate();
        var state = SecureRandomSource.Token();
        var nonce = SecureRandomSource.Token();
        SetPhase(Phase.OpeningBrowser);

        BrowserCallback callback;
        try
        {
            // Browser authorization must use the exact endpoint configured by the user.
            Uri NativeAuthorizeUrl(string redirectUri)
            {
                var client = BuildClient(redirectUri);
                var authorizeUrl = client.BuildAuthorizeUrl(
                    pkce,
                    state,
                    nonce,
                    _installId,
                    DeviceName,
                    provider: useWebLogin ? null : _accountEndpoint.Region == AccountRegion.Cn ? "wechat" : provider,
                    prompt: false);
                // For web login the native authorize URL is wrapped by the policy into the browser
                // entry URL for the current endpoint.
                return useWebLogin
                    ? CoreLogic.AccountLoginProviderPolicy.BrowserEntry(_accountEndpoint, authorizeUrl)
                    : authorizeUrl;
            }

            // The browser receives a URL builder rather than a URL, so the authorize URL is built
            // from whichever redirect URI the browser implementation supplies.
            callback = await _browser.AuthorizeAsync(
                NativeAuthorizeUrl,
                state, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            SetPhase(Phase.Cancelled);
            return;
        }
        catch (Exception)
        {
            // Any non-cancellation browser error is reported as BROWSER_LAUNCH with the Unknown
            // kind.
            SetFailure(new AccountException(AccountErrorKind.Unknown, "BROWSER_LAUNCH", "browser launch failed"));
            return;
        }

        // A missing callback or empty code is treated as a user cancellation, not a failure.
        if (callback is null || string.IsNullOrEmpty(callback.Code))
        {
            SetPhase(Phase.Cancelled);
            return;
        }

        SetPhase(Phase.Exchanging);
        try
        {
            // Wraps the callback in the same authorization type the inline flows use, so one
            // ResolveEndpoint rule picks the owning endpoint for both.
            var authorization = new NativeOAuthAuthorization(
                callback.Code,
                state,
                null,
                callback.HomeRegion,
                callback.AccountId);
            var ownerEndpoint = authorization.ResolveEndpoint(_accountEndpoint, _endpointResolver);
            // The exchange client is built with the redirect URI the browser reported, not a new
            // one.
            var initialClient = BuildClient(callback.RedirectUri);
            var ownerClient = ownerEndpoint == initialClient.AccountEndpoint
                ? initialClient : initialClient.RoutedTo(ownerEndpoint);
            var token = await ownerClient.ExchangeAsync(callback.Code, pkce.Verifier, cancellationToken).ConfigureAwait(false);
            await CompleteTokenAsync(
                ownerClient,
                token,
                session,
                cancellationToken,
                claimTrial,
                (callback.HomeRegion is not null || callback.AccountId is not null) ? ownerEndpoint : null,
                callback.AccountId).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            SetPhase(Phase.Cancelled);
        }
        catch (AccountException ex)
        {
            SetFailure(ex);
        }
        catch (Exception)
        {
            SetFailure(new AccountException(AccountErrorKind.Network, "NETWORK", "token exchange failed"));
        }
    }

    /// <summary>
    /// The bool result is ignored by the login callers shown here. The outcome is visible only
    /// through CurrentPhase, FailureCode and FailureMessage.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> CompleteTokenAsync(
        OAuthClient client, OAuthTokenResponse token, AccountSessionCheckpoint session,
        CancellationToken cancellationToken, bool claimTrial, AccountEndpoint resolvedAuthority = null,
        string expectedAccountId = null)
    {
        if (!ThrowIfCancelled(cancellationToken)) return false;
        // Example: expected "A" but the token says "B". The freshly issued refresh token is
        // revoked best-effort, and AUTH_ACCOUNT_MISMATCH is recorded before anything is saved.
        if (expectedAccountId is not null && !string.Equals(expectedAccountId, token.AccountId, StringComparison.Ordinal))
        {
            if (!string.IsNullOrWhiteSpace(token.RefreshToken))
            {
                try { await client.RevokeAsync(token.RefreshToken, cancellationToken).ConfigureAwait(false); } catch { }
            }
            SetFailure(new AccountException(
                AccountErrorKind.InvalidRequest,
                "AUTH_ACCOUNT_MISMATCH",
                "token response does not match the canonical account owner"));
            return false;
        }
        // When an authority is being applied, an incomplete token is rejected before the endpoint
        // switches. With a blank access token, invalid id or missing refresh token and no
        // fallback, TryCommitTokenSession always fails and records the matching code.
        if (resolvedAuthority is not null &&
            (string.IsNullOrWhiteSpace(token.AccessToken) ||
             !CanonicalAccountId.IsValid(token.AccountId) ||
             string.IsNullOrWhiteSpace(token.RefreshToken)) &&
            !TryCommitTokenSession(session, token, null, expectedAccountId))
        {
            return false;
        }
        // The hook runs before _accountEndpoint is replaced. Any exception from it leaves the old
        // endpoint and reports AUTH_REGION_MISMATCH.
        if (resolvedAuthority is not null && resolvedAuthority != _accountEndpoint)
        {
            try
            {
                await ApplyResolvedAuthorityAsync(resolvedAuthority).ConfigureAwait(false);
            }
            catch (Exception)
            {
                SetFailure(new AccountException(
                    AccountErrorKind.RegionMismatch,
                    "AUTH_REGION_MISMATCH",
                    "canonical account authority could not be applied"));
                return false;
            }
        }
        // No fallback refresh token: a new login must return its own refresh token to be saved.
        if (!TryCommitTokenSession(session, token, null, expectedAccountId)) return false;
        var accountId = token.AccountId;
        if (!TryCaptureCommittedSession(token.AccessToken, accountId, out var committedSession))
            return false;
        // The trial claim runs against the freshly committed session. ClaimTrialForSessionAsync
        // records its own phase or failure, so this method only returns.
        if (claimTrial && !await ClaimTrialForSessionAsync(client, committedSession, cancellationToken).ConfigureAwait(false))
            return false;
        // ThrowIfCancelled never throws. It sets Cancelled and returns false.
        if (!ThrowIfCancelled(cancellationToken) ||
            !_tokenSink.TryCommitForSession(committedSession, () => true))
        {
            return false;
        }

        SetPhase(Phase.Syncing);
        if (_sync is not null)
        {
            // WaitAsync lets cancellation stop the wait without cancelling the sync itself. Only
            // cancellation of this flow's token becomes Cancelled, and any other exception from
            // sync is ignored.
            try { await _sync().WaitAsync(cancellationToken).ConfigureAwait(false); }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                SetPhase(Phase.Cancelled);
                return false;
            }
            catch (Exception) { }
        }

        // The session is re-checked after sync, because another flow such as logout may have
        // replaced it while sync was awaited.
        if (!ThrowIfCancelled(cancellationToken) ||
            !_tokenSink.TryCommitForSession(committedSession, () => true))
        {
            return false;
        }
        SetPhase(Phase.Done);
        return true;
    }

    /// <summary>
    /// Claims the server-derived one-time Pro window for the current signed account
    /// without initiating or committing a credential change. The operation is bound
    /// to a captured session and validated twice: before the network claim and again
    /// immediately before publishing UI/projection changes.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ClaimCurrentAccountGiftAsync(
        RegistrationTrialPolicy policy,
        CancellationToken cancellationToken = default)
    {
        // The policy is validated before the gate is touched. Days must be between 1 and 365
        // inclusive, so for example Days = 0 or 366 returns false with no phase change.
        if (!policy.Enabled ||
            policy.Days is < 1 or > 365 ||
            policy.StartEvent is not ("registration" or "first_activation" or "explicit_claim"))
        {
            return false;
        }

        // A zero timeout means a concurrent flow causes an immediate false instead of waiting.
        if (!await _gate.WaitAsync(0, cancellationToken).ConfigureAwait(false)) return false;
        try
        {
            if (!_tokenSink.TryCaptureAuthenticatedSession(out var session)) return false;
            ResetCore();
            // Only explicit_claim contacts the server. The registration and first_activation
            // events go straight to synchronization.
            if (policy.StartEvent == "explicit_claim")
            {
                SetPhase(Phase.Claiming);
                var client = BuildClient("http://127.0.0.1/callback");
                await client.ClaimProGiftAsync(session.AccessToken, _installId, cancellationToken)
                    .ConfigureAwait(false);
            }

            if (!_tokenSink.TryCommitForSession(session, () => true)) return false;
            SetPhase(Phase.Syncing);
            var synced = _sync is null ||
                await _sync().WaitAsync(TimeSpan.FromSeconds(15), cancellationToken).ConfigureAwait(false);
            // The session is checked before the sync result is used, so a replaced session returns
            // false without recording SYNC_PENDING.
            if (!_tokenSink.TryCommitForSession(session, () => true)) return false;
            if (!synced)
            {
                SetFailure(new AccountException(
                    AccountErrorKind.Network, "SYNC_PENDING", "gift synchronization pending"));
                return false;
            }

            SetPhase(Phase.Done);
            return true;
        }
        catch (AccountException ex)
        {
            SetFailure(ex);
            return false;
        }
        catch (TimeoutException)
        {
            SetFailure(new AccountException(
                AccountErrorKind.Network, "SYNC_PENDING", "gift synchronization timed out"));
            return false;
        }
        catch (OperationCanceledException)
        {
            SetPhase(Phase.Cancelled);
            return false;
        }
        catch (Exception)
        {
            SetFailure(new AccountException(AccountErrorKind.Network, "GIFT_FAILED", "gift synchronization failed"));
            return false;
        }
        finally
        {
            // Early false returns leave Claiming or Syncing. They are shown as Cancelled before
            // the gate is released.
            if (CurrentPhase is Phase.Claiming or Phase.Syncing)
                SetPhase(Phase.Cancelled);
            ReleaseFlowGate();
        }
    }

    /// <summary>
    /// Unlike the gift claim, sync is awaited without a timeout and without the cancellation token.
    /// A sync exception falls to the outer catch as a NETWORK failure.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> ClaimCurrentAccountTrialAsync(CancellationToken cancellationToken = default)
    {
        if (!await _gate.WaitAsync(0, cancellationToken).ConfigureAwait(false)) return false;
        try
        {
            if (!_tokenSink.TryCaptureAuthenticatedSession(out var session)) return false;
            ResetCore();
            var client = BuildClient("http://127.0.0.1/callback");
            if (!await ClaimTrialForSessionAsync(client, session, cancellationToken).ConfigureAwait(false))
                return false;
            if (!_tokenSink.TryCommitForSession(session, () => true)) return false;
            SetPhase(Phase.Syncing);
            if (_sync is not null) await _sync().ConfigureAwait(false);
            if (!_tokenSink.TryCommitForSession(session, () => true)) return false;
            SetPhase(Phase.Done);
            return true;
        }
        catch (OperationCanceledException)
        {
            SetPhase(Phase.Cancelled);
            return false;
        }
        catch (Exception)
        {
            SetFailure(new AccountException(AccountErrorKind.Network, "NETWORK", "trial synchronization failed"));
            return false;
        }
        finally
        {
            if (CurrentPhase is Phase.Claiming or Phase.Syncing)
                SetPhase(Phase.Cancelled);
            ReleaseFlowGate();
        }
    }

    private async System.Threading.Tasks.Task<bool> ClaimTrialForSessionAsync(
        OAuthClient client,
        AuthenticatedAccountSession session,
        CancellationToken cancellationToken)
    {
        // Claiming is set unconditionally. The catch blocks below overwrite it only while the
        // session still matches.
        SetPhase(Phase.Claiming);
        try
        {
            try
            {
                // Cancellation is rethrown so the outer handler can decide, using the session
                // check, whether to report Cancelled.
                await client.MarkFirstFrameAsync(session.AccessToken, _installId, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AccountException)
            {
                // First-frame evidence is server-owned and idempotent. A transient
                // or validation failure here must not erase a legitimately minted
                // token; the claim route independently verifies the activation.
            }
            if (!_tokenSink.TryCommitForSession(session, () => true)) return false;

            // A fresh GUID in "N" format (32 hex digits, no hyphens) is generated for every claim
            // call.
            var claimResult = await client.ClaimTrialAsync(
                session.AccessToken,
                _installId,
                Guid.NewGuid().ToString("N"),
                cancellationToken).ConfigureAwait(false);
            // LastClaimResult is assigned inside the commit action, so it is published only if the
            // session is still current.
            if (!_tokenSink.TryCommitForSession(session, () => { LastClaimResult = claimResult; return true; }))
                return false;
        }
        catch (OperationCanceledException)
        {
            if (_tokenSink.TryCommitForSession(session, () => true)) SetPhase(Phase.Cancelled);
            return false;
        }
        catch (AccountException ex)
        {
            if (_tokenSink.TryCommitForSession(session, () => true)) SetFailure(ex);
            return false;
        }
        catch (Exception)
        {
            if (_tokenSink.TryCommitForSession(session, () => true))
                SetFailure(new AccountException(AccountErrorKind.Network, "NETWORK", "trial claim failed"));
            return false;
        }
        // A last session check, so success is reported only for a session that is still current.
        return _tokenSink.TryCommitForSession(session, () => true);
    }

    /// <summary>
    /// Validation order: access token, canonical account id, expected account, then refresh token
    /// with fallback. The first failing check sets its own code and nothing is persisted.
    /// </summary>
    private bool TryCommitTokenSession(
        AccountSessionCheckpoint session, OAuthTokenResponse token, string fallbackRefreshToken, string expectedAccountId)
    {
        if (string.IsNullOrWhiteSpace(token.AccessToken))
        {
            SetFailure(new AccountException(AccountErrorKind.InvalidRequest, "INVALID_ACCESS_TOKEN",
                "token response did not contain an access token"));
            return false;
        }
        // Access tokens may be structured product tokens rather than WordPress JWTs.
        // Do not attempt to derive account identity from either representation.
        if (!CanonicalAccountId.IsValid(token.AccountId))
        {
            SetFailure(new AccountException(AccountErrorKind.InvalidRequest, "INVALID_ACCOUNT_ID",
                "token response did not contain a canonical account_id"));
            return false;
        }
        var committedAccountId = token.AccountId;
        if (expectedAccountId is not null &&
            !string.Equals(committedAccountId, expectedAccountId, StringComparison.Ordinal))
        {
            SetFailure(new AccountException(
                AccountErrorKind.InvalidRequest,
                "AUTH_ACCOUNT_MISMATCH",
                "token response account_id does not match the stored account"));
            return false;
        }
        var refreshToken = token.RefreshToken ?? fallbackRefreshToken;
        if (string.IsNullOrWhiteSpace(refreshToken))
        {
            SetFailure(new AccountException(AccountErrorKind.InvalidRequest, "REFRESH_TOKEN_REQUIRED",
                "token response did not contain a refresh token"));
            return false;
        }
        // Credential persistence, runtime session publication, and account-switch
        // projection cleanup form one completion boundary. If any link fails, do
        // not let the caller activate the returned account or continue sync.
        var credentialCommitAttempted = false;
        string switchedFromAccountId = null;
        // The store action runs inside the sink's commit. Credential persistence and runtime
        // publication therefore succeed or fail together for this checkpoint.
        if (!_tokenSink.TryCommitAuthenticatedSession(session, token.AccessToken, token.ExpiresIn, committedAccountId, () =>
            {
                credentialCommitAttempted = true;
                var previous = _tokenStore.Load();
                // If the store no longer holds the checkpointed credential, for example after a
                // logout or another login, the action refuses the commit. That refusal is reported
                // as CREDENTIAL_PERSIST_FAILED.
                if (previous != session.Credential) return false;
                try
                {
                    // The previous credential is tombstoned before the new one is saved, so it
                    // stays marked logout-pending if Save throws.
                    if (previous is not null) _tokenStore.WriteLogoutTombstone(previous);
                    _tokenStore.Save(refreshToken, committedAccountId, _accountEndpoint);
                }
                catch (Exception ex)
                {
                    Logger.Log("Account", $"Credential commit failed: {ex.GetType().Name}");
                    return false;
                }
                // Example: previous account "A" and new account "B" record a switch from "A".
                // Re-committing "A" records none.
                if (previous is not null &&
                    !string.Equals(previous.AccountId, committedAccountId, StringComparison.Ordinal))
                    switchedFromAccountId = previous.AccountId;
                return true;
            }))
        {
            // A failure is recorded only when the store action actually ran. If the sink rejected
            // the commit before running it, this method returns false silently.
            if (credentialCommitAttempted)
            {
                SetFailure(new AccountException(AccountErrorKind.Unknown,
                    "CREDENTIAL_PERSIST_FAILED", "secure credential persistence failed"));
                RunLogoutReconciliation();
            }
            return false;
        }
        // Account-switch reconciliation runs only after a successful commit.
        if (switchedFromAccountId is not null)
            RunAccountSwitchReconciliation(switchedFromAccountId, committedAccountId);
        return true;
    }

    /// <summary>
    /// Ordinal comparison of both the access token and the account id ensures the captured session
    /// is the one just committed, not a newer one.
    /// </summary>
    private bool TryCaptureCommittedSession(
        string accessToken,
        string accountId,
        out AuthenticatedAccountSession session)
    {
        return _tokenSink.TryCaptureAuthenticatedSession(out session) &&
               string.Equals(session.AccessToken, accessToken, StringComparison.Ordinal) &&
               string.Equals(session.AccountId, accountId, StringComparison.Ordinal);
    }

    private void RunAccountSwitchReconciliation(string fromAccountId, string toAccountId)
    {
        try
        {
            // The new identity is always passed as unverified, and any exception is swallowed so a
            // committed login is not undone.
            _reconciliation?.RunAccountSwitch(
                fromAccountId,
                toAccountId,
                toIdentityVerified: false,
                now: DateTimeOffset.UtcNow);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Reloader for the rotation retry. It returns null for an absent or logout-pending credential.
    /// </summary>
    private StoredAccountCredential LoadActiveCredential()
    {
        var credential = _tokenStore.Load();
        return credential is null || _tokenStore.IsLogoutPending(credential) ? null : credential;
    }

    /// <summary>
    /// Called by the sink without the gate, so its SetFailure calls can change CurrentPhase during
    /// another flow. Null tells the sink no refreshed token is available.
    /// </summary>
    private async System.Threading.Tasks.Task<AccessTokenRefreshResult> RefreshAccessTokenAsync(
        CancellationToken cancellationToken)
    {
        // Never initialize a process-wide API/OAuth URL from the persisted hint;
        // the current session endpoint remains the only request authority.
        var stored = _tokenStore.Load();
        if (stored is null || _tokenStore.IsLogoutPending(stored))
            return null;

        try
        {
            (stored, var token) = await RefreshRotationRetry.RunAsync(
                stored,
                LoadActiveCredential,
                credential => BuildClient("http://127.0.0.1/callback")
                    .RefreshAsync(credential.RefreshToken, cancellationToken),
                cancellationToken: cancellationToken).ConfigureAwait(false);
            // This path also rejects a blank access token here, because it commits directly
            // through the store rather than through TryCommitTokenSession.
            if (!CanonicalAccountId.IsValid(token.AccountId) ||
                !string.Equals(token.AccountId, stored.AccountId, StringComparison.Ordinal) ||
                string.IsNullOrWhiteSpace(token.AccessToken))
            {
                var remoteRevoked = await TryRevokeCredentialAsync(stored, cancellationToken).ConfigureAwait(false);
                InvalidateRejectedCredentialIfCurrent(stored, remoteRevoked);
                SetFailure(new AccountException(
                    AccountErrorKind.InvalidRequest,
                    CanonicalAccountId.IsValid(token.AccountId)
                        ? "AUTH_ACCOUNT_MISMATCH"
                        : "INVALID_ACCOUNT_ID",
                    "refresh response account_id is missing, invalid, or belongs to another account"));
                return null;
            }
            // The action re-checks, inside the store's commit, that the credential was not
            // replaced during the network call. It then tombstones the old credential and saves
            // the possibly rotated refresh token.
            if (!_tokenStore.TryCommitIfCurrent(stored, () =>
                {
                    if (_tokenStore.Load() != stored) return false;
                    try
                    {
                        _tokenStore.WriteLogoutTombstone(stored);
                        _tokenStore.Save(
                            token.RefreshToken ?? stored.RefreshToken,
                            token.AccountId,
                            _accountEndpoint);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Account", $"Refresh credential commit failed: {ex.GetType().Name}");
                        return false;
                    }
                }))
            {
                SetFailure(new AccountException(
                    AccountErrorKind.Unknown,
                    "CREDENTIAL_PERSIST_FAILED",
                    "secure credential persistence failed"));
                return null;
            }
            // The new access token is returned only after the credential was persisted.
            return new AccessTokenRefreshResult(
                token.AccessToken,
                token.ExpiresIn,
                token.AccountId);
        }
        catch (AccountException ex) when (ex.Kind is AccountErrorKind.ReauthRequired or AccountErrorKind.TokenReused)
        {
            // A rejected refresh token is counted as remotely invalidated, so only local cleanup
            // is attempted.
            InvalidateRejectedCredentialIfCurrent(stored, true);
            SetFailure(ex);
            return null;
        }
        catch (Exception)
        {
            // Other errors such as network failures return null and record nothing, leaving the
            // stored credential intact for a later retry.
            return null;
        }
    }

    /// <summary>
    /// Does nothing when the store holds a different credential. Otherwise it returns true if local
    /// invalidation persisted anything or the server already invalidated the token.
    /// </summary>
    private bool InvalidateRejectedCredentialIfCurrent(StoredAccountCredential stored, bool remoteInvalidated)
    {
        if (_tokenStore.Load() != stored) return false;
        return InvalidateRejectedCredential(stored) || remoteInvalidated;
    }

    /// <summary>
    /// Mirrors the logout steps: tombstone, delete, then drop the tombstone once deletion
    /// succeeded. Example: the tombstone write throws but Clear succeeds, which still returns true.
    /// </summary>
    private bool InvalidateRejectedCredential(StoredAccountCredential stored)
    {
        var tombstonePersisted = false;
        var credentialDeleted = false;
        try
        {
            _tokenStore.WriteLogoutTombstone(stored);
            tombstonePersisted = true;
        }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Rejected credential tombstone failed: {ex.GetType().Name}");
        }

        try
        {
            _tokenStore.Clear();
            credentialDeleted = true;
            if (tombstonePersisted) _tokenStore.ClearLogoutTombstone(stored);
        }
        catch (Exception ex)
        {
            Logger.Log("Account", $"Rejected credential deletion failed: {ex.GetType().Name}");
        }

        return tombstonePersisted || credentialDeleted;
    }

    /// <summary>
    /// The refresh token is sent only after the stored endpoint validates against the current
    /// endpoint. Any exception, including a validation failure, yields false.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> TryRevokeCredentialAsync(
        StoredAccountCredential stored,
        CancellationToken cancellationToken)
    {
        try
        {
            AccountEndpointConfiguration.ValidateStoredEndpoint(stored, _accountEndpoint);
            await BuildClient("http://127.0.0.1/callback")
                .RevokeAsync(stored.RefreshToken, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void SetCredentialInvalidationFailure()
        => SetFailure(new AccountException(
            AccountErrorKind.Unknown,
            "CREDENTIAL_INVALIDATION_FAILED",
            "credential could not be durably invalidated"));

    /// <summary>
    /// Each call creates a new client bound to whatever _accountEndpoint holds at that moment.
    /// </summary>
    private OAuthClient BuildClient(string redirectUri)
    {
        // The user-selected/provisioned narrow endpoint is the only login authority.
        // Never apply an environment override or resolve a different owner at this layer.
        return new OAuthClient(redirectUri, "https://store.example", _clientId, _platform, _handler,
            _accountEndpoint);
    }

    /// <summary>
    /// The hook runs first. If it throws, _accountEndpoint keeps its old value and the exception
    /// propagates to CompleteTokenAsync.
    /// </summary>
    private async System.Threading.Tasks.Task ApplyResolvedAuthorityAsync(AccountEndpoint endpoint)
    {
        if (endpoint == _accountEndpoint) return;
        if (_onAccountAuthorityChanged is not null)
            await _onAccountAuthorityChanged(endpoint).ConfigureAwait(false);
        _accountEndpoint = endpoint;
    }

    /// <summary>
    /// Busy phases left at exit become Cancelled, and the release sits in finally so a throwing
    /// StateChanged handler cannot keep the gate held.
    /// </summary>
    private void ReleaseFlowGate()
    {
        try
        {
            if (CurrentPhase is Phase.OpeningBrowser or Phase.Exchanging or Phase.Claiming or Phase.Syncing)
                SetPhase(Phase.Cancelled);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Raises StateChanged even when the phase was already Idle.
    /// </summary>
    private void ResetCore()
    {
        FailureCode = null;
        FailureMessage = null;
        LastClaimResult = null;
        SetPhase(Phase.Idle);
    }

    private void SetFailure(AccountException ex)
    {
        // Only a sanitized form of the code is logged, while the raw ErrorCode and Message are
        // exposed through the public properties.
        Logger.Log("Account",
            $"Authentication failed phase={CurrentPhase} kind={ex.Kind} " +
            $"code={CoreLogic.AccountFailureCodePolicy.Safe(ex.ErrorCode)}");
        FailureCode = ex.ErrorCode;
        FailureMessage = ex.Message;
        SetPhase(Phase.Failed);
    }

    /// <summary>
    /// No equality check, so repeated calls with the same phase each raise StateChanged.
    /// </summary>
    private void SetPhase(Phase phase)
    {
        CurrentPhase = phase;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Returns true to continue. On cancellation it sets Cancelled and returns false instead of
    /// throwing.
    /// </summary>
    private bool ThrowIfCancelled(CancellationToken cancellationToken)
    {
        if (!cancellationToken.IsCancellationRequested) return true;
        SetPhase(Phase.Cancelled);
        return false;
    }
}
