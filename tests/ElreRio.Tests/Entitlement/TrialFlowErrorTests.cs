/*
 * Tests how TrialFlow reports failures during browser sign-in, the code exchange, token restore
 * and the trial claim. Each test builds a flow from the shared in-memory token store and session
 * provider, a scripted browser and an HTTP handler that either refuses requests or throws. The
 * browser answers the authorize step with a callback, with null, or with an exception. Each test
 * then checks the flow's phase and failure code, what the flow left in the store and the session,
 * and which paths reached the server.
 */
using System.Net.Http;
using SelvoNor.Entitlement;
using Stubs.AccountServer;

namespace ElreRio.Tests.Entitlement;

public class TrialFlowErrorTests
{
    private const string AccountId = TestLeases.AccountId;
    /// <summary>
    /// Every flow in this class is built against this endpoint, so a credential saved for any other
    /// endpoint counts as foreign.
    /// </summary>
    private static readonly AccountEndpoint Global =
        new(AccountRegion.Global, new Uri("https://store.capture-vendor.example/wp-json/store/v1"));

    /// <summary>
    /// xUnit creates a new class instance for each test, so every test starts with an empty token
    /// store and no session.
    /// </summary>
    private readonly InMemoryTokenStore _tokens = new();
    private readonly SessionAccessTokenProvider _session = new();

    /// <summary>
    /// Only the browser and the HTTP handler vary between tests; the install id and the endpoint
    /// stay fixed.
    /// </summary>
    private TrialFlow Flow(IAccountBrowser browser, HttpMessageHandler server) =>
        new(_tokens, _session, "install-1", browser, handler: server, accountEndpoint: Global);

    [Fact]
    public async Task A_browser_that_returns_no_code_cancels_without_asking_the_server()
    {
        var server = new RefusingAccountServer();
        // The browser returns null instead of a callback, which the flow treats as a cancelled
        // sign-in rather than a failure.
        var flow = Flow(new ScriptedBrowser(_ => null!), server);

        await flow.RunAsync();

        Assert.Equal(TrialFlow.Phase.Cancelled, flow.CurrentPhase);
        // No recorded path means the flow stopped before sending the code exchange.
        Assert.Empty(server.RequestedPaths);
    }

    [Fact]
    public async Task A_browser_that_cannot_open_fails_the_flow()
    {
        // ScriptedBrowser runs the script inside AuthorizeAsync, so this exception comes from the
        // call itself; RunAsync must catch it and finish as Failed rather than throw.
        var flow = Flow(new ScriptedBrowser(_ => throw new InvalidOperationException("no browser")), new RefusingAccountServer());

        await flow.RunAsync();

        Assert.Equal(TrialFlow.Phase.Failed, flow.CurrentPhase);
        Assert.Equal("BROWSER_LAUNCH", flow.FailureCode);
    }

    [Fact]
    public async Task A_refused_code_exchange_fails_and_signs_nobody_in()
    {
        var server = new RefusingAccountServer();
        // The callback returns the code "code-1" with the redirect the flow was given, so the flow
        // goes on to the code exchange.
        var flow = Flow(new ScriptedBrowser(redirect => new BrowserCallback("code-1", redirect)), server);

        // The trial claim is requested so the test can prove it is skipped once the exchange is
        // refused.
        await flow.RunAsync(claimTrial: true);

        Assert.Equal(TrialFlow.Phase.Failed, flow.CurrentPhase);
        Assert.Equal("AUTH_REAUTH_REQUIRED", flow.FailureCode);
        // After a refused exchange, no refresh credential is stored, no access token is set and no
        // claim result is recorded.
        Assert.Null(_tokens.Load());
        Assert.Null(_session.AccessToken);
        Assert.Null(flow.LastClaimResult);
        Assert.DoesNotContain(server.RequestedPaths, path => path.EndsWith("/claim"));
    }

    [Fact]
    public async Task An_unreachable_account_server_fails_as_network()
    {
        // Every send throws HttpRequestException, which the flow reports as NETWORK rather than as
        // an auth failure.
        var flow = Flow(new ScriptedBrowser(redirect => new BrowserCallback("code-1", redirect)), new UnreachableServer());

        await flow.RunAsync();

        Assert.Equal(TrialFlow.Phase.Failed, flow.CurrentPhase);
        Assert.Equal("NETWORK", flow.FailureCode);
    }

    [Fact]
    public async Task A_refused_trial_claim_for_the_signed_in_account_grants_nothing()
    {
        var server = new RefusingAccountServer();
        var flow = Flow(new ScriptedBrowser(_ => null!), server);
        // Setting the session directly with a lifetime of 3600 skips browser sign-in, so the claim
        // goes straight to the server.
        _session.SetAuthenticatedSession("access-1", 3600, AccountId);

        var claimed = await flow.ClaimCurrentAccountTrialAsync();

        Assert.False(claimed);
        Assert.Equal(TrialFlow.Phase.Failed, flow.CurrentPhase);
        Assert.Equal("TRIAL_NOT_ELIGIBLE", flow.FailureCode);
        Assert.Null(flow.LastClaimResult);
        // The last recorded path is the claim request, so the claim was sent and it was the
        // server's refusal that gave TRIAL_NOT_ELIGIBLE.
        Assert.EndsWith("/me/trial/claim", server.RequestedPaths[^1]);
    }

    [Fact]
    public async Task A_trial_claim_without_a_signed_in_account_is_not_attempted()
    {
        var server = new RefusingAccountServer();
        var flow = Flow(new ScriptedBrowser(_ => null!), server);

        // Without a session the claim returns false before any request is made.
        Assert.False(await flow.ClaimCurrentAccountTrialAsync());
        Assert.Empty(server.RequestedPaths);
    }

    [Fact]
    public async Task Phone_sign_in_outside_the_cn_region_is_refused()
    {
        var flow = Flow(new ScriptedBrowser(_ => null!), new RefusingAccountServer());

        // Unlike RunAsync, the phone-code path throws AccountException rather than setting a
        // failure code, because this flow's endpoint is Global.
        var error = await Assert.ThrowsAsync<AccountException>(() => flow.RunWithPhoneCodeAsync("+8613800000000", "123456"));

        Assert.Equal(AccountErrorKind.RegionMismatch, error.Kind);
    }

    [Fact]
    public async Task A_stored_credential_for_another_endpoint_stops_sign_in_before_the_browser_opens()
    {
        var other = new AccountEndpoint(AccountRegion.Global, new Uri("https://accounts.elsewhere.example/api"));
        // The stored endpoint has the same Global region but a different base URI, so the mismatch
        // is found by endpoint, not by region.
        _tokens.Save("refresh-1", AccountId, other);
        var opened = false;
        var flow = Flow(new ScriptedBrowser(_ => { opened = true; return null!; }), new RefusingAccountServer());

        await flow.RunAsync();

        Assert.Equal("AUTH_REGION_MISMATCH", flow.FailureCode);
        // The flag stays false, so the stored credential was checked before the browser was asked.
        Assert.False(opened);
    }

    [Fact]
    public async Task A_refused_refresh_on_restore_drops_the_stored_credential()
    {
        // The credential matches the flow's endpoint, so restore goes on to a refresh, which the
        // refusing server rejects.
        _tokens.Save("refresh-1", AccountId, Global);
        var flow = Flow(new ScriptedBrowser(_ => null!), new RefusingAccountServer());

        var restored = await flow.RestoreAsync();

        Assert.False(restored);
        Assert.Equal("AUTH_REAUTH_REQUIRED", flow.FailureCode);
        Assert.Null(_tokens.Load());
        // The refused refresh clears the store, and HasStoredCredential follows it.
        Assert.False(flow.HasStoredCredential);
    }

    /// <summary>
    /// Ignores the expected state and the cancellation token. It builds the authorize URL for a
    /// fixed loopback redirect, discards that URL, and returns the script's answer for the
    /// redirect.
    /// </summary>
    private sealed class ScriptedBrowser(Func<string, BrowserCallback> answer) : IAccountBrowser
    {
        public Task<BrowserCallback> AuthorizeAsync(Func<string, Uri> authorizeUrlFactory, string expectedState, CancellationToken cancellationToken)
        {
            const string redirect = "http://127.0.0.1:50123/callback";
            authorizeUrlFactory(redirect);
            return Task.FromResult(answer(redirect));
        }
    }

    private sealed class UnreachableServer : HttpMessageHandler
    {
        /// <summary>
        /// Throws on every send, so each request fails as if the connection had been refused.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            throw new HttpRequestException("connection refused");
    }
}
