/*
 * Declares membership website destinations and a browser contract whose authorize call builds its
 * URL through a caller-supplied factory and checks an expected state.
 */
using System.Security.Cryptography;

namespace SelvoNor.Entitlement;

public enum MembershipWebsiteDestination
{
    ComparePlans,
    Membership,
    Orders,
    Account,
    Checkout
}

public interface IAccountBrowser
{
    Task<BrowserCallback> AuthorizeAsync(Func<string, Uri> authorizeUrlFactory, string expectedState, CancellationToken cancellationToken);
}
