/*
 * Checks that the account profile client turns each call into the expected method, path, query,
 * body field and bearer. It also checks that the server's FORBIDDEN refusal surfaces as an
 * AccountException with nothing granted. Two tests go through the main view model, filled by
 * reflection with the session, endpoint, client and a purchase-flight store; the rest call the
 * client directly. The server records every request, so assertions read order and contents from
 * its Requests list.
 */
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.ViewModels;
using Stubs.AccountServer;

namespace ElreRio.Tests.Entitlement;

/// <summary>
/// The account profile client (membership, purchase, claim, referral, avatar) against the refusing
/// account server stand-in. The view model is made without its WinUI constructor and given the
/// signed-in session, the endpoint and the client its construction would make (over the stand-in).
/// </summary>
public sealed class AccountProfileClientTests
{
    /// <summary>
    /// Recorded paths start with this route prefix; the listing test strips it to compare the
    /// remainder.
    /// </summary>
    private const string Prefix = "/wp-json/pririlia/v1";
    private static readonly AccountEndpoint Global =
        new(AccountRegion.Global, new Uri("https://store.capture-vendor.example/wp-json/store/v1"));

    /// <summary>
    /// xUnit makes a new instance per test, so each test starts with an empty request log and a
    /// freshly signed-in session.
    /// </summary>
    private readonly RefusingAccountServer _server = new();
    private readonly SessionAccessTokenProvider _session = new();

    /// <summary>
    /// Bearer "bearer-1" for 3600 seconds under the shared test account; every /me/ route is
    /// expected to carry it.
    /// </summary>
    public AccountProfileClientTests() =>
        _session.SetAuthenticatedSession("bearer-1", 3600, TestLeases.AccountId);

    private MainViewModel SignedInViewModel()
    {
        // Only the four members set below are populated; anything else the tested methods read
        // stays at its default.
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        void Set(string field, object value) =>
            typeof(MainViewModel).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(vm, value);
        Set("_accessTokenProvider", _session);
        Set("<AccountEndpoint>k__BackingField", Global);
        Set("_accountProfileClient", new AccountProfileClient(Global, _server));
        // A new temp directory per view model keeps purchase-flight records of one test away from
        // another.
        Set("_purchaseFlightStore", new DpapiPurchaseFlightStore(Path.Combine(Path.GetTempPath(), $"elrerio-flight-{Guid.NewGuid():N}")));
        return vm;
    }

    /// <summary>
    /// Reads a string property from the recorded JSON body; a missing or non-string field throws
    /// and fails the test.
    /// </summary>
    private static string Field(RefusingAccountServer.Request request, string name) =>
        JsonNode.Parse(request.Body)![name]!.GetValue<string>();

    [Fact]
    public async Task HardwareClaim_SendsTheEnteredCode_AndTheServersRefusalComesBack_WithNothingGranted()
    {
        var vm = SignedInViewModel();
        // The claim consent carries the login epoch captured from the signed-in session.
        Assert.True(_session.TryCaptureLoginEpoch(out var epoch));

        var error = await Assert.ThrowsAsync<AccountException>(() =>
            vm.ClaimHardwareMembershipAsync("PRL-7Q4K-2M9X", new WindowsHardwareClaimConsent(epoch!, AccountRegion.Global)));

        // The refusal comes back as a server error with the server's code, after exactly one POST
        // to the claim route, and no Pro end date is recorded.
        Assert.Equal(AccountErrorKind.ServerError, error.Kind);
        Assert.Equal("FORBIDDEN", error.ErrorCode);
        var request = Assert.Single(_server.Requests);
        Assert.Equal(("POST", Prefix + "/me/hardware/claim", "bearer-1"), (request.Method, request.Path, request.Bearer));
        Assert.Equal("PRL-7Q4K-2M9X", Field(request, "code"));
        Assert.Null(vm.LastHardwareClaimProUntil);
    }

    [Fact]
    public async Task PurchaseQuote_SendsThePlanId_AndTheServersRefusalComesBack()
    {
        var vm = SignedInViewModel();
        var plan = new ProPlanOption("pro.annual.global.v2", "year", "USD 59.00", "USD 79.00", 25, null, true,
            CheckoutAvailable: true, MembershipSchema: 2);

        var error = await Assert.ThrowsAsync<AccountException>(() => vm.GetMembershipPurchaseQuoteAsync(plan, default));

        Assert.Equal("FORBIDDEN", error.ErrorCode);
        var request = Assert.Single(_server.Requests);
        Assert.Equal(("POST", Prefix + "/me/membership/quote", "bearer-1"), (request.Method, request.Path, request.Bearer));
        Assert.Equal("pro.annual.global.v2", Field(request, "plan_id"));
    }

    [Fact]
    public async Task EveryAccountRequest_IsFormedFromItsArguments_AndRefusedByTheServer()
    {
        var client = new AccountProfileClient(Global, _server);
        // Eleven calls, each expected to throw FORBIDDEN; their requests must be recorded in this
        // order.
        var calls = new Func<Task>[]
        {
            () => client.GetProfileAsync(_session, default),
            () => client.SelectAvatarPresetAsync("fox", _session, default),
            () => client.ResetAvatarAsync(_session, default),
            () => client.GetAvatarPresetsAsync(default),
            () => client.GetMembershipSummaryAsync(_session, default, verifiedLease: true),
            () => client.GetMembershipPlansAsync(AccountRegion.Global, default, windowsOnly: true),
            () => client.GetPublishedMembershipPolicyAsync(default),
            () => client.GetTrialPolicyAsync(default),
            () => client.GetTrialStatusAsync(_session, default),
            () => client.GetPurchaseIntentStatusAsync("pi_42", _session, default),
            () => client.GetMyCaptureReferralAsync(_session, default),
        };
        foreach (var call in calls)
            Assert.Equal("FORBIDDEN", (await Assert.ThrowsAsync<AccountException>(call)).ErrorCode);
        // An unreadable campaign config keeps the referral entry closed.
        Assert.Null(await client.GetCaptureReferralConfigAsync(default));

        // Each entry is the method, the path without Prefix, and the query, in send order; the
        // avatar preset id travels in the body.
        Assert.Equal(new[]
        {
            "GET /me/profile", "POST /me/avatar/preset", "DELETE /me/avatar", "GET /avatar/presets",
            "GET /me/membership?verified_lease=true", "GET /membership/plans?region=global&platform=windows",
            "GET /membership/policy?platform=windows", "GET /membership/trial-policy", "GET /me/gift",
            "GET /me/purchase-intents/pi_42", "GET /me/referral", "GET /referral/config"
        }, _server.Requests.Select(r => r.Method + " " + r.Path[Prefix.Length..] + r.Query));
        Assert.Equal("fox", Field(_server.Requests[1], "preset_id"));
        // The signed-in routes carry the session's bearer; the public ones go without.
        Assert.All(_server.Requests.Where(r => r.Path.Contains("/me/")), r => Assert.Equal("bearer-1", r.Bearer));
        Assert.All(_server.Requests.Where(r => !r.Path.Contains("/me/")), r => Assert.Null(r.Bearer));
    }

    [Fact]
    public async Task PurchaseIntent_IsReservedBeforeItIsSent_AndAFailedReservationSendsNothing()
    {
        var client = new AccountProfileClient(Global, _server);
        // -1 means the reservation callback never ran; 0 afterwards shows it ran before any
        // request was recorded.
        var requestsAtReservation = -1;

        var refused = await Assert.ThrowsAsync<AccountException>(() => client.CreatePurchaseIntentAsync(
            "pro.annual.global.v2", _session, "nonce-1", "key-1", "windows", default, "uq_1",
            () => requestsAtReservation = _server.Requests.Count));

        Assert.Equal("FORBIDDEN", refused.ErrorCode);
        Assert.Equal(0, requestsAtReservation);
        var request = Assert.Single(_server.Requests);
        Assert.Equal(Prefix + "/me/purchase-intents", request.Path);
        Assert.Equal(("pro.annual.global.v2", "key-1", "uq_1"),
            (Field(request, "plan_id"), Field(request, "idempotency_key"), Field(request, "quote_id")));

        // When the reservation callback throws, its exception propagates and nothing is sent, so
        // the log still holds one request.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.CreatePurchaseIntentAsync(
            "pro.annual.global.v2", _session, "nonce-2", "key-2", "windows", default, "uq_2",
            () => throw new InvalidOperationException("not persisted")));
        Assert.Single(_server.Requests);
    }

    [Fact]
    public async Task ANonImageAvatar_IsRefusedBeforeSending_AndAnUnreachableServerFailsAsNetwork()
    {
        // Client-side validation refuses this payload, so no request reaches the server.
        await Assert.ThrowsAsync<AvatarValidationException>(() =>
            new AccountProfileClient(Global, _server).UpdateAvatarAsync("GIF89a"u8.ToArray(), _session, default));
        Assert.Empty(_server.Requests);

        // A handler that throws HttpRequestException is reported as a Network error rather than a
        // server error.
        var unreachable = new AccountProfileClient(Global, new UnreachableServer());
        var error = await Assert.ThrowsAsync<AccountException>(() => unreachable.GetProfileAsync(_session, default));
        Assert.Equal(AccountErrorKind.Network, error.Kind);
    }

    private sealed class UnreachableServer : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            throw new HttpRequestException("connection refused");
    }
}
