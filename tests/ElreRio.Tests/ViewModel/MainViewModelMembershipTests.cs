/*
 * Checks MainViewModel's Pro gate against a real EntitlementStore with commercial enforcement on
 * and its clock fixed at Now. ViewModelOver makes each view model without running a constructor
 * and sets only the private _entitlementStore field, so the gate methods read that store and
 * nothing else. With no lease, only the baseline features open. A lease signed with the TestLeases
 * keys and applied through ApplyVerifiedLease opens Pro features. Setting a different session
 * account on the same store afterwards closes them again.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.ViewModels;
using ElreRio.Tests.Entitlement;

namespace ElreRio.Tests.ViewModel;

// The view model's membership gate (CanUseMembershipFeature, RequirePro) over a real entitlement
// store. MainViewModel's constructor needs the WinUI dispatcher, so the instance is made without
// it and given only the store the gate reads.
public sealed class MainViewModelMembershipTests
{
    /// <summary>
    /// One fixed instant drives both the store's clock and the lease's times, so the validity
    /// checks give the same result whenever the test runs.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 6, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Holds the signing keys whose Verifier the store checks lease signatures with. xUnit makes a
    /// new class instance for each test, so no test reuses another's keys.
    /// </summary>
    private readonly TestLeases _keys = new();

    private static MainViewModel ViewModelOver(EntitlementStore store)
    {
        // GetUninitializedObject skips the constructor and leaves every field at its default. The
        // field name must match the private field exactly: after a rename, GetField returns null
        // and the ! turns that into a NullReferenceException.
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        typeof(MainViewModel)
            .GetField("_entitlementStore", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(vm, store);
        return vm;
    }

    [Fact]
    public void Unpaid_ProFeaturesStayClosed_BaselineFeaturesStayOpen()
    {
        var vm = ViewModelOver(new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now));

        // With no lease applied, the two baseline features stay open and the three Pro features
        // below stay closed.
        Assert.True(vm.CanUseMembershipFeature(WindowsMembershipFeature.RecordingSingle));
        Assert.True(vm.CanUseMembershipFeature(WindowsMembershipFeature.LinkBasic));
        Assert.False(vm.CanUseMembershipFeature(WindowsMembershipFeature.CustomLut));
        Assert.False(vm.CanUseMembershipFeature(WindowsMembershipFeature.Replay));
        Assert.False(vm.CanUseMembershipFeature(WindowsMembershipFeature.Gif));
    }

    [Fact]
    public void RequirePro_RefusesAnUnpaidAccount_WithAnUpgradeNotice()
    {
        var vm = ViewModelOver(new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now));
        MembershipGateNotice? notice = null;

        // The callback receives the notice the gate raises, so the test can inspect the upgrade
        // offer after the refusal.
        Assert.False(vm.RequirePro("pro/gif_locked", n => notice = n));

        Assert.NotNull(notice);
        Assert.NotNull(notice!.LearnTier);
        // The notice must point at a tier above Free, since an upgrade to Free would offer
        // nothing.
        Assert.NotEqual(WindowsMembershipTier.Free, notice.LearnTier);
    }

    [Fact]
    public void AVerifiedProLease_OpensProFeatures_ButAnotherAccountsLeaseDoesNot()
    {
        var store = new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now);
        // This grant is valid until 30 days past Now.
        var pro = new LeaseCapability { Key = "membership.pro", Status = "granted", Source = "order", GrantId = "g1", ValidUntil = TestLeases.Stamp(Now.AddDays(30)) };
        var (json, signature) = _keys.Sign(TestLeases.Lease(Now.AddMinutes(-1), TimeSpan.FromDays(1), TimeSpan.FromDays(7), 1, pro));
        // Granted must be true before the view model is built; otherwise the asserts that follow
        // would be testing an unpaid store.
        Assert.True(store.ApplyVerifiedLease(json, signature, TestLeases.Kid, Now, TestLeases.TempWatermarks(),
            _keys.Verifier, "global", TestLeases.AccountId).Granted);
        var vm = ViewModelOver(store);

        Assert.True(vm.CanUseMembershipFeature(WindowsMembershipFeature.CustomLut));
        Assert.True(vm.RequirePro("lut/custom_required", _ => { }));

        // Only the session account changes here; the store and its lease stay the same, yet the
        // feature now closes.
        store.SetCurrentSessionAccountId("7c9e6679-7425-40de-944b-e07fc1f90ae7");
        Assert.False(vm.CanUseMembershipFeature(WindowsMembershipFeature.CustomLut));
    }

    [Fact]
    public void RequirePro_RefusesAKeyThatNamesNoFeature_WithoutAPurchaseNotice()
    {
        var vm = ViewModelOver(new EntitlementStore(commercialEnforcementEnabled: true, utcNow: () => Now));
        MembershipGateNotice? notice = null;

        // An unknown operation is refused by toast; no upgrade is offered for it.
        Assert.False(vm.RequirePro("no/such_feature", n => notice = n));
        Assert.Null(notice);
    }
}
