/*
 * Runs the Pro membership dialog together with a separate modal sign-in step and resumes the Pro
 * dialog afterwards. ShowFlowAsync shows the Pro dialog and reads its AuthenticationRequest. If a
 * request was made, it shows a login AccountCenterDialog, then reopens the Pro dialog with that
 * request as its continuation. The loop ends when no request is made, when sign-in does not finish
 * with an account and a Done trial phase, or when no login epoch can be captured.
 */
using SelvoNor.ViewModels;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using static SelvoNor.Helpers.L10n;

namespace SelvoNor.Views;

/// <summary>
/// Describes what the Pro dialog needs in order to resume after sign-in. LoginEpoch stays null
/// until ShowFlowAsync fills it in.
/// </summary>
public sealed record ProAuthenticationRequest(
  bool Trial, string PlanId, AccountRegion Region,
  RegistrationTrialPolicy TrialPolicy,
  AccountLoginEpoch? LoginEpoch = null, bool WebStore = false,
  bool CheckTrialEligibility = false);

/// <summary>Account Center with an explicit modal sign-in/register handoff.</summary>
public sealed class ProMembershipDialog : AccountCenterDialog
{
  public ProMembershipDialog(XamlRoot root, MainViewModel viewModel, bool reconcilePurchaseOnLoad = false,
    PurchaseCompletionCallback? purchaseCompletionCallback = null,
    string? featureMessage = null, ProAuthenticationRequest? continuation = null, bool openWebsite = false,
    WindowsMembershipTier? planFocus = null)
    : base(root, viewModel, reconcilePurchaseOnLoad, purchaseCompletionCallback, true, featureMessage, false,
      continuation, planFocus)
  {
    if (openWebsite) ShowWebsiteSection();
  }

  public static async System.Threading.Tasks.Task ShowFlowAsync(XamlRoot root, MainViewModel viewModel,
    bool reconcilePurchaseOnLoad = false, PurchaseCompletionCallback? purchaseCompletionCallback = null,
    string? featureMessage = null, bool openWebsite = false, WindowsMembershipTier? planFocus = null)
  {
    // The first pass opens the Pro dialog with no continuation.
    ProAuthenticationRequest? continuation = null;
    while (true)
    {
      var pro = new ProMembershipDialog(root, viewModel, reconcilePurchaseOnLoad, purchaseCompletionCallback,
        featureMessage, continuation, openWebsite, planFocus);
      await DialogHelper.ShowAsync(pro);
      var request = pro.AuthenticationRequest;
      if (request is null) return;

      var login = new AccountCenterDialog(root, viewModel, false, null, false, null, true, null, null);
      await DialogHelper.ShowAsync(login);
      if (!login.AuthenticationCompleted || viewModel.CurrentAccountId is null ||
          viewModel.TrialFlow.CurrentPhase != TrialFlow.Phase.Done) return;
      // If the signed-in region differs from the requested one, the request is dropped and the Pro
      // dialog reopens fresh. Otherwise it resumes only when an epoch can be captured.
      if (viewModel.AccountEndpoint.Region != request.Region) continuation = null;
      else if (viewModel.AccessTokenProvider is IAccountLoginEpochGuard guard &&
               guard.TryCaptureLoginEpoch(out var epoch))
        continuation = request with { LoginEpoch = epoch };
      else return;
    }
  }
}
