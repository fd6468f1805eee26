/*
 * A ContentDialog that moves the user through three panels: entering an email, typing a six-digit
 * code, and a success summary. Sending calls RequestClaimCodeAsync with the install id, switches
 * to the code panel and starts a countdown until resend is allowed. Verifying calls
 * SubmitClaimAsync and shows the merged counts. _resendAt and _tickCts are shared by sending,
 * resending and the countdown loop, which runs off the UI thread and posts its updates through the
 * captured dispatcher.
 */
using CommunityToolkit.WinUI.Controls;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views
{
    public sealed partial class ClaimDialog : ContentDialog
    {
        /// <summary>
        /// Read once at construction and sent with every code request and claim submission.
        /// </summary>
        private readonly string _installId;
        /// <summary>
        /// When null, the countdown computes zero seconds remaining, so the resend button appears
        /// at once, as on the manual-next path before any send.
        /// </summary>
        private DateTimeOffset? _resendAt;
        /// <summary>
        /// Each call to StartResendTimer cancels the previous source, so only one countdown loop
        /// updates the resend controls.
        /// </summary>
        private CancellationTokenSource? _tickCts;
        /// <summary>
        /// The queue belongs to the thread that creates the dialog, so work passed to TryEnqueue
        /// from background code runs back on that thread.
        /// </summary>
        private readonly DispatcherQueue _dispatcher = DispatcherQueue.GetForCurrentThread();

        public ClaimDialog(XamlRoot xamlRoot)
        {
            InitializeComponent();
            // In WinUI a ContentDialog needs a XamlRoot before it can be shown.
            XamlRoot   = xamlRoot;
            _installId = AppSettings.Instance.GetOrCreateInstallId();
        }

        // ---- Step 1 events ----

        private void OnEmailChanged(object sender, TextChangedEventArgs _)
        {
            // This checks the raw text, but the click handler checks again after trimming and
            // lowercasing.
            bool ok = MyTicketsClient.Instance.IsValidEmail(EmailBox.Text);
            SendCodeButton.IsEnabled = ok;
            EmailError.Visibility    = Visibility.Collapsed;
            // Any edit hides the manual-next link, which ShowEmailError shows again only after a
            // failure.
            ManualNextButton.Visibility = Visibility.Collapsed;
        }

        // ---- Step 2 events ----

        private void OnCodeChanged(object sender, TextChangedEventArgs _)
        {
            // Keeps the first six digits, e.g. "12a34 5678" becomes "123456". Writing Text back
            // raises this handler again, but the second pass finds nothing to change, so it does
            // not loop.
            string digits = new string((CodeBox.Text ?? "").Where(char.IsDigit).Take(6).ToArray());
            if (digits != CodeBox.Text)
            {
                CodeBox.Text = digits;
                // Rewriting Text would otherwise move the caret, so it is placed after the last
                // digit.
                CodeBox.SelectionStart = digits.Length;
            }
            VerifyButton.IsEnabled = digits.Length == 6;
            // An emptied box leaves the last error visible; typing a digit hides it.
            if (digits.Length > 0)
                CodeError.Visibility = Visibility.Collapsed;
        }

        private async void OnSendCodeClick(object sender, RoutedEventArgs _)
        {
            // The same trim and lowercase are repeated in ResendAsync and OnVerifyClick, so all
            // requests carry the same address.
            var email = EmailBox.Text.Trim().ToLowerInvariant();
            if (!MyTicketsClient.Instance.IsValidEmail(email))
            {
                ShowEmailError(L.Get("my_tickets.error.invalid_email"));
                return;
            }

            // Stays disabled after a successful send and is turned back on only in the catch.
            SendCodeButton.IsEnabled = false;

            try
            {
                var resp = await MyTicketsClient.Instance.RequestClaimCodeAsync(email, _installId);

                _dispatcher.TryEnqueue(() =>
                {
                    EmailStep.Visibility = Visibility.Collapsed;
                    CodeStep.Visibility  = Visibility.Visible;
                    CodeSubtitle.Text    = string.Format(L.Get("claim.code.subtitle_fmt"), email);
                    // NextRequestAfter is in Unix seconds; if the server sends none, resend
                    // unlocks 60 seconds from now.
                    _resendAt            = resp.NextRequestAfter is { } t
                        ? DateTimeOffset.FromUnixTimeSeconds(t)
                        : DateTimeOffset.UtcNow.AddSeconds(60);
                    StartResendTimer();
                });
            }
            catch (Exception ex)
            {
                // ShowEmailError also offers the manual-next link here, because the address
                // already passed validation.
                ShowEmailError(ex.Message);
                SendCodeButton.IsEnabled = true;
            }
        }

        private async void OnResendClick(object sender, RoutedEventArgs _)
        {
            await ResendAsync();
        }

        private async Task ResendAsync()
        {
            // The email panel is hidden by now, but its text box still holds the address.
            var email = EmailBox.Text.Trim().ToLowerInvariant();
            ResendButton.IsEnabled = false;
            try
            {
                var resp = await MyTicketsClient.Instance.RequestClaimCodeAsync(email, _installId);
                _resendAt = resp.NextRequestAfter is { } t
                    ? DateTimeOffset.FromUnixTimeSeconds(t)
                    : DateTimeOffset.UtcNow.AddSeconds(60);
                StartResendTimer();
            }
            catch (Exception ex)
            {
                CodeError.Text       = ex.Message;
                CodeError.Visibility = Visibility.Visible;
                // Re-enabled only on failure; on success the restarted timer enables it once the
                // wait ends.
                ResendButton.IsEnabled = true;
            }
        }

        private async void OnVerifyClick(object sender, RoutedEventArgs _)
        {
            var email = EmailBox.Text.Trim().ToLowerInvariant();
            // OnCodeChanged has already limited this to digits, and the button is enabled only at
            // exactly six.
            var code  = CodeBox.Text;
            VerifyButton.IsEnabled = false;

            try
            {
                var resp = await MyTicketsClient.Instance.SubmitClaimAsync(email, code, _installId);

                _dispatcher.TryEnqueue(() =>
                {
                    CodeStep.Visibility    = Visibility.Collapsed;
                    SuccessStep.Visibility = Visibility.Visible;
                    SuccessDetail.Text     = string.Format(L.Get("claim.success.detail_fmt"), resp.MergedTicketCount, resp.InstallIdsNowOwned);
                });
            }
            catch (CodeWrongException wex)
            {
                CodeError.Text       = string.Format(L.Get("my_tickets.error.code_wrong_left_fmt"), wex.AttemptsLeft);
                CodeError.Visibility = Visibility.Visible;
                // Clearing the box runs OnCodeChanged, which keeps Verify disabled and leaves this
                // error visible.
                CodeBox.Text         = "";
                VerifyButton.IsEnabled = false;
            }
            catch (CodeExpiredException)
            {
                // An expired code sends the user back to the email panel, and the send button's
                // state is recomputed from the current text.
                CodeError.Text       = L.Get("my_tickets.error.code_expired");
                CodeError.Visibility = Visibility.Visible;
                CodeBox.Text         = "";
                CodeStep.Visibility  = Visibility.Collapsed;
                EmailStep.Visibility = Visibility.Visible;
                SendCodeButton.IsEnabled = MyTicketsClient.Instance.IsValidEmail(EmailBox.Text);
            }
            catch (Exception ex)
            {
                CodeError.Text       = ex.Message;
                CodeError.Visibility = Visibility.Visible;
                // Other failures keep the typed code so the user can retry without typing it
                // again.
                VerifyButton.IsEnabled = true;
            }
        }

        private void OnDismissClick(object sender, RoutedEventArgs _) => Hide();

        private void ShowEmailError(string msg)
        {
            EmailError.Text       = msg;
            EmailError.Visibility = Visibility.Visible;

            // Only show the manual-next link when the email is well-formed,
            // i.e. the failure is server-side rather than an invalid address.
            var raw = EmailBox.Text?.Trim() ?? "";
            if (MyTicketsClient.Instance.IsValidEmail(raw))
            {
                ManualNextButton.Visibility = Visibility.Visible;
            }
        }

        private void StartResendTimer()
        {
            // Stops any running countdown before a new one starts, so two loops never race on the
            // same controls.
            _tickCts?.Cancel();
            _tickCts = new CancellationTokenSource();
            var token = _tickCts.Token;

            // The loop runs on the thread pool and touches controls only through the dispatcher.
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    // Truncated to whole seconds, e.g. 2.7 seconds left shows 2; each pass
                    // captures its own remain for the queued update.
                    int remain = (int)Math.Max(0, ((_resendAt ?? DateTimeOffset.UtcNow) - DateTimeOffset.UtcNow).TotalSeconds);
                    _dispatcher.TryEnqueue(() =>
                    {
                        if (remain > 0)
                        {
                            ResendStatus.Text       = string.Format(L.Get("claim.code.resend_in_fmt"), remain);
                            ResendStatus.Visibility = Visibility.Visible;
                            ResendButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ResendStatus.Visibility = Visibility.Collapsed;
                            ResendButton.Visibility = Visibility.Visible;
                            ResendButton.IsEnabled  = true;
                        }
                    });
                    // After posting the zero state that shows the button, the loop ends on its
                    // own.
                    if (remain == 0) break;
                    // Cancelling the token makes Task.Delay throw, which ends this loop.
                    try { await Task.Delay(1000, token); } catch { break; }
                }
            }, token);
        }

        // Escape hatch when sending the code fails server-side: the user can
        // go straight to Step 2 and type a code they already have.
        private void OnManualNextClick(object sender, RoutedEventArgs _)
        {
            // Only trimmed here; later requests normalize the address again from EmailBox.
            var email = EmailBox.Text?.Trim() ?? "";
            if (!MyTicketsClient.Instance.IsValidEmail(email)) return;

            EmailError.Visibility       = Visibility.Collapsed;
            ManualNextButton.Visibility = Visibility.Collapsed;

            EmailStep.Visibility = Visibility.Collapsed;
            CodeStep.Visibility  = Visibility.Visible;
            // No code was requested on this path, so _resendAt keeps whatever value it had before
            // and the timer uses that.
            CodeSubtitle.Text    = string.Format(L.Get("claim.code.subtitle_fmt"), email);

            // Show the resend UI right away.
            StartResendTimer();
        }
    }
}
