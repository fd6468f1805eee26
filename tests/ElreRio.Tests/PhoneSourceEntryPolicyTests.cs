/*
 * These xUnit tests pin two pure static policies. One maps an Android phone source status plus a
 * director flag to the entry state the new tab shows. The other decides, from owner generations,
 * whether a deferred stop may touch the published phone source. Each case calls the method
 * directly with literal inputs, so the tests share no state and can run in any order.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace TestPririlia;

/// <summary>
/// The rows check precedence as well as mappings. Director mode wins even over Streaming. Error
/// wins even with a live transport. Transport None gives Idle unless the state is Error. Only then
/// does the state switch apply.
/// </summary>
public sealed class PhoneSourceEntryPolicyTests
{
    // New-tab entry-state contract:
    //   Director     -> AddSource     (pick a source when mode picker is on)
    //   Error        -> Error         (recoverable-error banner)
    //   no transport -> Idle          (resting cards)
    //   Streaming    -> Connected
    //   Connecting /
    //   Bootstrapping-> Connecting
    //   WaitingForVideo -> WaitingForVideo
    // Anything else (Offline, Configured, Pausing, Stopping, Paused) falls through to
    // Idle so the cards render and the operator can start the visible path.
    [Theory]
    // Transport=None resolves to Idle for every non-Error state
    [InlineData(AndroidPhoneSourceState.Idle,     AndroidPhoneSourceTransport.None,     false, PhoneSourceEntryState.Idle)]
    [InlineData(AndroidPhoneSourceState.Error,    AndroidPhoneSourceTransport.None,     false, PhoneSourceEntryState.Error)]
    [InlineData(AndroidPhoneSourceState.Pausing,  AndroidPhoneSourceTransport.None,     false, PhoneSourceEntryState.Idle)]
    // Director skips the state check entirely
    [InlineData(AndroidPhoneSourceState.Streaming, AndroidPhoneSourceTransport.Usb,        true,  PhoneSourceEntryState.AddSource)]
    [InlineData(AndroidPhoneSourceState.Connecting,AndroidPhoneSourceTransport.Adb,        true,  PhoneSourceEntryState.AddSource)]
    // Error has its own banner, so Error precedes every non-Director state
    [InlineData(AndroidPhoneSourceState.Error,     AndroidPhoneSourceTransport.Wifi,      false, PhoneSourceEntryState.Error)]
    [InlineData(AndroidPhoneSourceState.Error,     AndroidPhoneSourceTransport.Usb,       false, PhoneSourceEntryState.Error)]
    // Live transport states resolve to their respective state
    [InlineData(AndroidPhoneSourceState.Streaming,        AndroidPhoneSourceTransport.Usb,  false, PhoneSourceEntryState.Connected)]
    [InlineData(AndroidPhoneSourceState.Connecting,       AndroidPhoneSourceTransport.Adb,  false, PhoneSourceEntryState.Connecting)]
    [InlineData(AndroidPhoneSourceState.Bootstrapping,    AndroidPhoneSourceTransport.Usb,  false, PhoneSourceEntryState.Connecting)]
    [InlineData(AndroidPhoneSourceState.WaitingForVideo,  AndroidPhoneSourceTransport.Usb,  false, PhoneSourceEntryState.WaitingForVideo)]
    // Transient / non-deterministic states fall through to Idle (cards-first).
    [InlineData(AndroidPhoneSourceState.Offline,    AndroidPhoneSourceTransport.Usb, false, PhoneSourceEntryState.Idle)]
    [InlineData(AndroidPhoneSourceState.Configured, AndroidPhoneSourceTransport.Usb, false, PhoneSourceEntryState.Idle)]
    [InlineData(AndroidPhoneSourceState.Pausing,    AndroidPhoneSourceTransport.Usb, false, PhoneSourceEntryState.Idle)]
    [InlineData(AndroidPhoneSourceState.Stopping,   AndroidPhoneSourceTransport.Adb, false, PhoneSourceEntryState.Idle)]
    [InlineData(AndroidPhoneSourceState.Paused,     AndroidPhoneSourceTransport.Usb, false, PhoneSourceEntryState.Idle)]
    public void Resolve_ReturnsExpectedEntryState(
        AndroidPhoneSourceState state,
        AndroidPhoneSourceTransport transport,
        bool directorMode,
        PhoneSourceEntryState expected)
    {
        // The status is built from the row's state and transport alone, so each row varies just
        // those two inputs and the director flag.
        var got = PhoneSourceEntryPolicy.Resolve(new AndroidPhoneSourceStatus(state, Transport: transport), directorMode);
        Assert.Equal(expected, got);
    }
}

public sealed class PhoneSourceStopOwnershipTests
{
    [Fact]
    public void Decide_RejectsMissingOrStaleOwnerBeforeTouchingPublishedPhoneSource()
    {
        // Generation 0 counts as a missing owner, so the non-positive check returns StaleOwner
        // before the two generations are compared.
        Assert.Equal(
            PhoneSourceStopDisposition.StaleOwner,
            PhoneSourceStopOwnership.Decide(
                expectedOwnerGeneration: 0,
                currentOwnerGeneration: 12,
                isPhoneSourceBackend: false));
        // Owner 11 against current 12 is stale. The phone backend flag is true, but it is never
        // reached, because the ownership check comes first.
        Assert.Equal(
            PhoneSourceStopDisposition.StaleOwner,
            PhoneSourceStopOwnership.Decide(
                expectedOwnerGeneration: 11,
                currentOwnerGeneration: 12,
                isPhoneSourceBackend: true));
    }

    [Fact]
    public void Decide_NonPhoneBackendOwnerCannotStopPhone()
    {
        // The generations match (12 and 12), but the backend is not the phone source. The caller
        // may only retire its owner and must leave the published phone source alone.
        Assert.Equal(
            PhoneSourceStopDisposition.RetireOwnerOnly,
            PhoneSourceStopOwnership.Decide(
                expectedOwnerGeneration: 12,
                currentOwnerGeneration: 12,
                isPhoneSourceBackend: false));
    }

    [Fact]
    public void Decide_MatchingPhoneOwnerMayStopPublishedPhoneSource()
    {
        // Both checks pass: 12 equals 12 and the backend is the phone source. This is the only way
        // to get permission to stop the published source.
        Assert.Equal(
            PhoneSourceStopDisposition.StopPublishedPhoneSource,
            PhoneSourceStopOwnership.Decide(
                expectedOwnerGeneration: 12,
                currentOwnerGeneration: 12,
                isPhoneSourceBackend: true));
    }

    [Fact]
    public void PreferNewestDeferredOwner_WaitsForLatestNonjumpingPhoneExit()
    {
        // 47 is greater than 42, so the newer requested owner replaces the existing one.
        Assert.Equal(47, PhoneSourceStopOwnership.PreferNewestDeferredOwner(42, 47));
        // 12 is not greater than 47, so the existing owner stays. An older request cannot roll the
        // deferred owner back.
        Assert.Equal(47, PhoneSourceStopOwnership.PreferNewestDeferredOwner(47, 12));
    }

    [Fact]
    public void PreferNewestDeferredOwner_OwnerlessRequestKeepsExistingOwner()
    {
        // 0 is not greater than 42, so a request with no owner leaves the existing owner in place.
        Assert.Equal(42, PhoneSourceStopOwnership.PreferNewestDeferredOwner(42, 0));
        // On a tie the comparison fails and the existing value is returned. Here both values are
        // 0, so the result is 0.
        Assert.Equal(0, PhoneSourceStopOwnership.PreferNewestDeferredOwner(0, 0));
    }
}
