/*
 * Checks that Pro features open only through a granted Pro capability in a verified lease for the
 * current session account. Each test builds an entitlement store with commercial enforcement on
 * and a fixed clock. It signs leases with the run's throwaway key and applies them through
 * ApplyVerifiedLease before asking the store for decisions.
 */
using SelvoNor.Entitlement;

namespace ElreRio.Tests.Entitlement;

public class FreeAccountFeatureTests
{
    /// <summary>
    /// One fixed instant for both the store's clock and the lease times, so validity windows are
    /// exact.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 6, 1, 12, 0, 0, TimeSpan.Zero);
    private readonly TestLeases _keys = new();

    [Fact]
    public void A_free_account_with_a_verified_lease_keeps_pro_features_closed()
    {
        var store = new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now);
        // Issued a minute before Now, expiring after a day, leased for seven, with no
        // capabilities: verified yet granting nothing.
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7)));
        Assert.True(store.ApplyVerifiedLease(json, signature, TestLeases.Kid, Now, TestLeases.TempWatermarks(),
            _keys.Verifier, "global", TestLeases.AccountId).Granted);

        // Hardware and runtime are both reported ready, so NotEntitled can only come from the
        // entitlement.
        var pro = store.Decide(CapabilityRegistry.ProMembership, hardwareReady: true, runtimeReady: true);
        var watermarkRemoval = store.Decide(CapabilityRegistry.CaptureWatermarkRemoval, true, true);

        Assert.Equal(FeatureDecisionStatus.NotEntitled, pro.Status);
        Assert.Equal(FeatureDecisionStatus.NotEntitled, watermarkRemoval.Status);
        // A lease without a Pro grant leaves no commercial end date and no membership sources.
        Assert.Null(store.CommercialValidUntil(CapabilityRegistry.ProMembership));
        Assert.Empty(store.MembershipSources);
    }

    [Fact]
    public void Without_any_lease_pro_features_stay_closed()
    {
        var store = new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now);

        Assert.False(store.IsFeatureUnlocked(CapabilityRegistry.ProMembership, true, true));
        Assert.False(store.CommercialGranted(CapabilityRegistry.ProMembership));
    }

    [Fact]
    public void A_pro_grant_in_a_lease_for_another_session_account_does_not_open_pro()
    {
        var store = new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now);
        // Pro granted until thirty days after Now, inside a lease at revision 1.
        var pro = new LeaseCapability { Key = "membership.pro", Status = "granted", Source = "order", GrantId = "g1", ValidUntil = TestLeases.Stamp(Now.AddDays(30)) };
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7), 1, pro));
        Assert.True(store.ApplyVerifiedLease(json, signature, TestLeases.Kid, Now, TestLeases.TempWatermarks(),
            _keys.Verifier, "global", TestLeases.AccountId).Granted);
        Assert.True(store.IsFeatureUnlocked(CapabilityRegistry.ProMembership, true, true));

        // Switching the session to a different account closes Pro, although the lease still names
        // the original one.
        store.SetCurrentSessionAccountId("7c9e6679-7425-40de-944b-e07fc1f90ae7");

        Assert.False(store.IsFeatureUnlocked(CapabilityRegistry.ProMembership, true, true));
    }

    [Fact]
    public void A_refused_lease_after_a_pro_lease_closes_pro_again()
    {
        var store = new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now);
        var watermarks = TestLeases.TempWatermarks();
        var pro = new LeaseCapability { Key = "membership.pro", Status = "granted", Source = "order", GrantId = "g1", ValidUntil = TestLeases.Stamp(Now.AddDays(30)) };
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7), 1, pro));
        Assert.True(store.ApplyVerifiedLease(json, signature, TestLeases.Kid, Now, watermarks,
            _keys.Verifier, "global", TestLeases.AccountId).Granted);
        // Revision 2 is signed but its signature is discarded; the earlier lease's signature is
        // sent with it, so verification fails.
        var (next, _) = _keys.Sign(TestLeases.Lease(Now, TimeSpan.FromDays(1), TimeSpan.FromDays(7), 2, pro));

        var refused = store.ApplyVerifiedLease(next, signature, TestLeases.Kid, Now, watermarks,
            _keys.Verifier, "global", TestLeases.AccountId);

        // The failed apply clears the earlier verified state instead of keeping the revision 1
        // grant.
        Assert.False(refused.Granted);
        Assert.False(store.Verified);
        Assert.False(store.IsFeatureUnlocked(CapabilityRegistry.ProMembership, true, true));
    }
}
