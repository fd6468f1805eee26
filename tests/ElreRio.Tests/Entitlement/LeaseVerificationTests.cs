/*
 * Drives LeaseValidator directly with leases signed by the run's throwaway key. It covers
 * signature, parse and encoding refusals, the two time limits, account and region binding, and
 * both rollback checks. Validate supplies the test kid, verifier, fixed clock, global region, test
 * account and a fresh watermark store unless a test passes its own. The rollback tests share one
 * store so the first validation leaves a watermark for the second.
 */
using SelvoNor.Entitlement;

namespace ElreRio.Tests.Entitlement;

public class LeaseVerificationTests
{
    private static readonly DateTimeOffset Now = new(2026, 6, 1, 12, 0, 0, TimeSpan.Zero);
    private readonly TestLeases _keys = new();

    private LeaseValidationResult Validate(string json, string signature, IWatermarkStore? watermarks = null,
        DateTimeOffset? now = null, string region = "global", string account = TestLeases.AccountId) =>
        LeaseValidator.Validate(json, signature, TestLeases.Kid, now ?? Now, watermarks ?? TestLeases.TempWatermarks(),
            _keys.Verifier, region, account);

    [Fact]
    public void A_lease_signed_by_the_pinned_key_is_verified()
    {
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));

        var result = Validate(json, signature);

        Assert.Equal(LeaseStatus.Verified, result.Status);
        Assert.True(result.Granted);
    }

    [Fact]
    public void A_lease_with_a_bad_signature_is_refused()
    {
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));
        // Flipping one bit of the decoded signature keeps the encoding valid, so the refusal is a
        // mismatch, not bad encoding.
        var bytes = SignedLeaseVerifier.DecodeBase64Url(signature);
        bytes[10] ^= 0x01;

        var result = Validate(json, TestLeases.Base64Url(bytes));

        Assert.Equal(LeaseStatus.InvalidSnapshot, result.Status);
        Assert.Equal("signature mismatch", result.Detail);
        Assert.False(result.Granted);
    }

    [Fact]
    public void A_lease_changed_after_signing_is_refused()
    {
        var lease = TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7));
        var (_, signature) = _keys.Sign(lease);
        // The capability is added after signing; re-signing only produces the changed JSON, which
        // is then paired with the old signature.
        lease.Capabilities.Add(new LeaseCapability { Key = "membership.pro", Status = "granted", ValidUntil = "2099-01-01T00:00:00Z" });
        var (changedJson, _) = _keys.Sign(lease);

        var result = Validate(changedJson, signature);

        Assert.Equal("signature mismatch", result.Detail);
        Assert.False(result.Granted);
    }

    [Fact]
    public void A_lease_under_a_key_that_is_not_pinned_or_garbled_is_refused()
    {
        // A second instance makes a new key pair under the same kid, so the verifier finds a key
        // for the kid that does not match.
        var stranger = new TestLeases();
        var (json, signature) = stranger.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));

        Assert.Equal("signature mismatch", Validate(json, signature).Detail);
        Assert.Equal("bad lease json", Validate("{not json", signature).Detail);
        Assert.Equal("bad signature encoding", Validate(json, "*").Detail);
    }

    [Fact]
    public void A_lease_past_its_lease_until_is_expired_and_grants_nothing()
    {
        // Issued ten days ago with a seven-day lease, so Now is three days past LeaseUntil.
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddDays(-10), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));

        var result = Validate(json, signature);

        Assert.Equal(LeaseStatus.Expired, result.Status);
        Assert.False(result.Granted);
    }

    [Fact]
    public void A_lease_past_expires_at_but_inside_lease_until_still_grants_and_asks_for_refresh()
    {
        // Issued two days ago: one day past ExpiresAt but five days before LeaseUntil, so it
        // grants while asking for refresh.
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddDays(-2), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));

        var result = Validate(json, signature);

        Assert.Equal(LeaseStatus.RefreshNeeded, result.Status);
        Assert.True(result.Granted);
    }

    [Fact]
    public void A_lease_for_another_account_or_region_is_refused()
    {
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));

        Assert.Equal("account mismatch", Validate(json, signature, account: "7c9e6679-7425-40de-944b-e07fc1f90ae7").Detail);
        Assert.Equal("region mismatch", Validate(json, signature, region: "cn").Detail);
    }

    [Fact]
    public void An_older_revision_than_the_stored_watermark_is_a_rollback()
    {
        var watermarks = TestLeases.TempWatermarks();
        // Revision 5 is accepted first and recorded in the shared store; revision 4, though
        // validly signed and in date, is then refused.
        var (newer, newerSignature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7), revision: 5));
        var (older, olderSignature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-2), TimeSpan.FromDays(1), TimeSpan.FromDays(7), revision: 4));
        Assert.True(Validate(newer, newerSignature, watermarks).Granted);

        var result = Validate(older, olderSignature, watermarks);

        Assert.Equal(LeaseStatus.RollbackDetected, result.Status);
        Assert.False(result.Granted);
    }

    [Fact]
    public void A_clock_set_back_behind_the_highest_observed_time_is_a_rollback()
    {
        var watermarks = TestLeases.TempWatermarks();
        // Issued two hours back, so an hour back still lies inside the lease and only the clock
        // check can refuse it.
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddHours(-2), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));
        Assert.True(Validate(json, signature, watermarks).Granted);

        // The validation at Now recorded the highest observed time; an hour earlier falls behind
        // it.
        var result = Validate(json, signature, watermarks, now: Now.AddHours(-1));

        Assert.Equal(LeaseStatus.RollbackDetected, result.Status);
    }
}
