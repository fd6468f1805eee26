using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Logic;

/// <summary>
/// The title bar's Account and Pro items reach the account center and membership flow through
/// MainWindow.RequestDesktopNavigation, which queues the destination until the window can open a
/// dialog (DesktopNavigationQueue, then MainPage.PresentDesktopNavigationAsync).
/// </summary>
public sealed class AccountNavigationQueueTests
{
    [Fact]
    public void ProRequestedBehindADialog_OpensOnceTheWindowIsFree_AndOnlyOnce()
    {
        Assert.True(TitleBarMenuCommands.TryResolve("Account", out var account));
        Assert.Equal(AppCommandId.ShowAccount, account);
        var queue = new DesktopNavigationQueue();

        Assert.True(queue.Request(DesktopNavigationDestination.Account));
        Assert.True(queue.Request(DesktopNavigationDestination.Pro)); // the latest request wins
        Assert.Null(queue.Take(ownerReady: true, transitioning: false, fullscreen: false, compact: false, modal: true));

        Assert.Equal(DesktopNavigationDestination.Pro,
            queue.Take(ownerReady: true, transitioning: false, fullscreen: false, compact: false, modal: false));
        Assert.False(queue.HasPending);

        queue.Close();
        Assert.False(queue.Request(DesktopNavigationDestination.Account));
    }
}
