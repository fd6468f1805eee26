/*
 * Opens a membership web page in the system browser and reports the outcome as a localized status
 * message. A null URI, a declined launch and a thrown exception each produce their own message,
 * and failures log only the exception type name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SelvoNor.Views
{
    public partial class AccountCenterDialog : ContentDialog, IDisposable
    {
        /// <summary>
        /// None is zero, so a default-initialized value means no membership action is pending.
        /// </summary>
        private enum PendingMembershipAction
        {
            None = 0,
            TrialEligibility,
            Trial,
            Purchase,
            WebStore
        }

        private async Task OpenMembershipPageAsync(Uri? uri, string pageName)
        {
            if (uri == null)
            {
                ShowMembershipStatus(L10n.L("account/membership/portal_unavailable"));
                return;
            }

            try
            {
                // A false result means the launch was declined without an exception, which leads
                // to the rejected message below.
                var opened = await global::Windows.System.Launcher.LaunchUriAsync(uri);
                ShowMembershipStatus(opened
                    ? L10n.L("account/membership/browser_opened", pageName)
                    : L10n.L("account/membership/browser_rejected", pageName));
            }
            catch (Exception ex)
            {
                Logger.Log("Account", "Open membership page failed: " + ex.GetType().Name);
                ShowMembershipStatus(L10n.L("account/membership/browser_failed", pageName));
            }
        }
    }
}
