/*
 * Checks that Start throws InvalidOperationException while OwnerCurrent is unset, and with a
 * message naming the owner while it returns false.
 */
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class PririliaLinkQuickPairReceiverTests
{
    [Fact]
    public void Start_RefusesAnInvitationWithoutACurrentDestinationOwner()
    {
        using var receiver = new PririliaLinkQuickPairReceiver();
        Assert.Throws<InvalidOperationException>(() => receiver.Start());

        receiver.OwnerCurrent = () => false;
        var error = Assert.Throws<InvalidOperationException>(() => receiver.Start());
        Assert.Contains("owner", error.Message);
    }
}
