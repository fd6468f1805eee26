/*
 * Opens a membership web page in the system browser and reports the outcome on the dialog's
 * membership status line. A missing uri, a declined launch and a thrown exception each show their
 * own localized message.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using Windows.System;
using SelvoNor.Helpers;

namespace SelvoNor.Views
{
    public partial class AccountCenterDialog : ContentDialog, IDisposable
    {
        private async Task OpenMembershipPageAsync(Uri? uri, string pageName)
        {
            if (uri == null)
            {
                ShowMembershipStatus(L10n.L("account/membership/portal_unavailable"));
                return;
            }

            try
            {
                // LaunchUriAsync returns false when the system declines the uri rather than
                // throwing, so the result picks the opened or rejected message.
                bool launched = await Launcher.LaunchUriAsync(uri);
                ShowMembershipStatus(launched
                    ? L10n.L("account/membership/browser_opened", pageName)
                    : L10n.L("account/membership/browser_rejected", pageName));
            }
            catch (Exception ex)
            {
                // Only the exception type name is logged, not its message.
                Logger.Log("Account", "Open membership page failed: " + ex.GetType().Name);
                ShowMembershipStatus(L10n.L("account/membership/browser_failed", pageName));
            }
        }

        private enum PendingMembershipAction
        {
            /// <summary>
            /// As the zero value, None is what an unset field of this enum holds.
            /// </summary>
            None,
            TrialEligibility,
            Trial,
            Purchase,
            WebStore
        }
    }
}
