/*
 * Loads the user's capture-referral summary and shows one of three panels: loading, a ready panel
 * with the invite link and progress, or a message. Every load, whether from Loaded or from the
 * retry button, first cancels the previous one and shares _loadCts. It ends in exactly one call to
 * Show or ShowMessage. Copy and share act only on _link, which a successful load sets. Unloaded
 * cancels any load in flight and stops the timer that restores the copy label.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using WinRT.Interop;

namespace SelvoNor.Controls;

/// <summary>Sidebar invite panel. A closed/unknown campaign shows a plain
/// message; network failure or an enabled campaign without a usable link
/// shows a retryable message.</summary>
public sealed partial class InviteFriendsPanel : UserControl
{
    private readonly MainViewModel _vm;
    /// <summary>
    /// Null until a load returns a usable link. Copy and share do nothing while it is null.
    /// </summary>
    private string? _link;
    private CancellationTokenSource? _loadCts;
    private DispatcherTimer? _copiedTimer;

    public InviteFriendsPanel(MainViewModel vm)
    {
        _vm = vm;
        InitializeComponent();

        LinkLabelText.Text = L10n.L("referral/client/link_label");
        CopyButton.Content = L10n.L("referral/client/copy");
        ShareButton.Content = L10n.L("referral/client/share");
        StepsText.Text = L10n.L("referral/client/steps");
        AtCapText.Text = L10n.L("referral/client/at_cap");
        RetryButton.Content = L10n.L("trial/retry");
        RecordsLink.Content = L10n.L("referral/client/records");
        LoadingText.Text = string.Empty;

        // Runs on every Loaded, so the summary is fetched again each time the panel is shown.
        Loaded += async (_, _) => await LoadAsync();
        Unloaded += (_, _) =>
        {
            _loadCts?.Cancel();
            _copiedTimer?.Stop();
        };
    }

    private async Task LoadAsync()
    {
        _loadCts?.Cancel();
        // The 15-second timeout cancels the same token that Unloaded and a newer load cancel, so
        // all three cases end in the OperationCanceledException handler.
        _loadCts = new CancellationTokenSource(TimeSpan.FromSeconds(15));

        Show(loading: true);
        try
        {
            var summary = await _vm.LoadMyCaptureReferralAsync(_loadCts.Token);
            if (summary is null)
            {
                ShowMessage(L10n.L("referral/client/load_failed"), retry: true);
                return;
            }
            // A disabled campaign is checked only after a non-null summary. A null summary means
            // the load failed and is retryable.
            if (!summary.CampaignEnabled)
            {
                // The closed/unknown default: not an error, so no retry.
                ShowMessage(L10n.L("referral/client/closed"), retry: false);
                return;
            }

            // The client never composes the URL. No usable invite
            // link means the link stays hidden rather than falling back to a
            // default.
            _link = _vm.CaptureReferralShareLink(summary);
            if (_link is null)
            {
                ShowMessage(L10n.L("referral/client/load_failed"), retry: true);
                return;
            }

            LinkTextBox.Text = _link;
            // The format arguments are passed in the order earned months, cap months, invited
            // count.
            ProgressText.Text = L10n.L("referral/client/progress",
                summary.EarnedMonths, summary.CapMonths, summary.Invited);
            AtCapText.Visibility = summary.AtCap ? Visibility.Visible : Visibility.Collapsed;
            Show(loading: false, ready: true);
        }
        catch (OperationCanceledException)
        {
            ShowMessage(L10n.L("referral/client/load_failed"), retry: true);
        }
        catch (Exception ex)
        {
            // Only the exception type name is logged, not its message.
            Logger.Log("Referral", "me/capture-referral failed: " + ex.GetType().Name);
            ShowMessage(L10n.L("referral/client/load_failed"), retry: true);
        }
    }

    /// <summary>
    /// Loading and ready are independent flags. The message panel is always hidden here.
    /// </summary>
    private void Show(bool loading, bool ready = false)
    {
        LoadingPanel.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
        ReadyPanel.Visibility = ready ? Visibility.Visible : Visibility.Collapsed;
        MessagePanel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Hides both other panels, so only the message is visible. The retry button is shown only for
    /// retryable failures.
    /// </summary>
    private void ShowMessage(string text, bool retry)
    {
        MessageText.Text = text;
        RetryButton.Visibility = retry ? Visibility.Visible : Visibility.Collapsed;
        LoadingPanel.Visibility = ReadyPanel.Visibility = Visibility.Collapsed;
        MessagePanel.Visibility = Visibility.Visible;
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        if (_link is null) return;
        var package = new DataPackage();
        package.SetText(_link);
        Clipboard.SetContent(package);

        CopyButton.Content = L10n.L("referral/client/copied");
        _copiedTimer ??= new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        // Removing the handler before adding it keeps exactly one Tick subscription, however many
        // times the button is clicked.
        _copiedTimer.Tick -= OnCopiedTick;
        _copiedTimer.Tick += OnCopiedTick;
        // Stop then Start restarts the countdown. For example, clicks at 0 s and 1.5 s restore the
        // label at 3.5 s, not at 2 s.
        _copiedTimer.Stop();
        _copiedTimer.Start();
    }

    private void OnCopiedTick(object sender, object e)
    {
        // Stopping on the first tick makes the restore happen once rather than every 2 seconds.
        _copiedTimer?.Stop();
        CopyButton.Content = L10n.L("referral/client/copy");
    }

    private void OnShareClick(object sender, RoutedEventArgs e)
    {
        if (_link is null) return;
        try
        {
            var windowHandle = WindowNative.GetWindowHandle(App.MainWindow);
            var manager = Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.GetForWindow(windowHandle);
            // The remove-then-add keeps repeated share clicks from stacking handlers on the
            // window's manager.
            manager.DataRequested -= OnShareDataRequested;
            manager.DataRequested += OnShareDataRequested;
            Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.ShowShareUIForWindow(windowHandle);
        }
        catch (Exception ex)
        {
            Logger.Log("Referral", "Share failed: " + ex.GetType().Name);
            // Fall back to clipboard so the user is never stuck.
            OnCopyClick(sender, e);
        }
    }

    private void OnShareDataRequested(
        DataTransferManager sender,
        DataRequestedEventArgs args)
    {
        // The handler detaches itself, so each subscription answers exactly one share request.
        sender.DataRequested -= OnShareDataRequested;
        if (_link is null) return;

        args.Request.Data.Properties.Title = L10n.L("account/referral/invite");
        args.Request.Data.SetText(L10n.L("referral/client/share_text", _link));
        // The text share is always set. A web link is added only when _link parses as an absolute
        // URI.
        if (Uri.TryCreate(_link, UriKind.Absolute, out var uri))
        {
            args.Request.Data.SetWebLink(uri);
        }
    }

    private async void OnRetryClick(object sender, RoutedEventArgs e)
        => await LoadAsync();

    private async void OnRecordsClick(object sender, RoutedEventArgs e)
    {
        await _vm.OpenMembershipWebsiteAsync(MembershipWebsiteDestination.Invite);
    }
}
