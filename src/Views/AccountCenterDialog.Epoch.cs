using SelvoNor.Entitlement;

namespace SelvoNor.Views;

public partial class AccountCenterDialog
{
    /// <summary>
    /// True while the sign-in that <paramref name="epoch"/> was captured under is still the current one;
    /// false when the token provider cannot tell.
    /// </summary>
    private bool IsCurrentEpoch(AccountLoginEpoch epoch) =>
        _viewModel.AccessTokenProvider is IAccountLoginEpochGuard guard && guard.IsCurrentLoginEpoch(epoch);
}
