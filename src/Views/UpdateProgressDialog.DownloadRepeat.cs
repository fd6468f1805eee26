/*
 * Shows a modal dialog that offers an app update, downloads and installs it through InAppUpdater
 * with a live progress bar, and decides when the dialog may close. The constructor fills the texts
 * and wires the button and closing handlers. The primary click starts one download, reports
 * telemetry and branches on the updater result: exit the app once the installer has started, allow
 * a retry when maintenance is busy, or show an error that can swap the primary button to launch
 * _fallbackUrl instead. The secondary click and OnClosing share _isForced, _downloadStarted and
 * _cts to decide whether closing is allowed.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views;

public sealed partial class UpdateProgressDialog : ContentDialog
{
    private readonly string _downloadUrl;
    private readonly string _expectedSha256;
    private readonly long _expectedSize;
    private readonly string _newVersion;
    private readonly string _fallbackUrl;
    private readonly bool _isForced;
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Blocks a second download from repeated clicks, and with _cts tells OnClosing whether a
    /// download is running.
    /// </summary>
    private bool _downloadStarted = false;

    public UpdateProgressDialog(string downloadUrl, string expectedSha256, long expectedSize, string newVersion, string fallbackUrl, bool isForced = false, string releaseNotes = "")
    {
        InitializeComponent();
        _downloadUrl = downloadUrl;
        _expectedSha256 = expectedSha256;
        _expectedSize = expectedSize;
        _newVersion = newVersion;
        _fallbackUrl = fallbackUrl;
        _isForced = isForced;

        Title = isForced ? L10n.L("update/force_title") : L10n.L("update/available", newVersion);
        TitleText.Text = L10n.L("update/available", newVersion);
        // Sizes of zero or less leave the line empty; 5242880 bytes shows as "5.0 MB".
        DescriptionText.Text = expectedSize > 0 ? $"{L10n.L("update/download_size")}: {FormatSize(expectedSize)}" : "";
        ReleaseNotesText.Text = releaseNotes;
        ReleaseNotesText.Visibility = string.IsNullOrWhiteSpace(releaseNotes) ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        ProgressText.Text = L10n.L("update/ready_to_download");

        PrimaryButtonText = L10n.L("update/force_button");
        // A forced update hides and disables cancel, so the secondary button cannot dismiss the
        // dialog.
        SecondaryButtonText = isForced ? "" : L10n.L("common/cancel");
        IsSecondaryButtonEnabled = !isForced;

        PrimaryButtonClick += OnPrimaryClick;
        SecondaryButtonClick += OnSecondaryClick;
        Closing += OnClosing;
    }

    private async void OnPrimaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling the click keeps the dialog open so progress and results stay visible instead
        // of closing on the primary button.
        args.Cancel = true;
        if (_downloadStarted) return;

        _downloadStarted = true;
        IsPrimaryButtonEnabled = false;
        DownloadProgress.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        ProgressText.Text = L10n.L("update/downloading");
        ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

        _cts = new CancellationTokenSource();
        var updater = new InAppUpdater();

        // The reported value is treated as a fraction, so 0.42 sets the bar to 42 and the text to
        // "42%"; updates are queued onto the dialog's DispatcherQueue.
        var progress = new Progress<double>(pct =>
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                DownloadProgress.Value = pct * 100;
                ProgressText.Text = $"{L10n.L("update/downloading")} {pct * 100:F0}%";
            });
        });

        await TelemetryService.ReportUpdateEventAsync("update_accepted", AppVersion.Current, _newVersion, "direct", null);

        var result = await updater.DownloadAndInstallAsync(
            _downloadUrl,
            _expectedSha256,
            _expectedSize,
            AppVersion.Current,
            _newVersion,
            progress,
            _cts.Token);

        // Every result other than Started is reported as a failure, with the result name as the
        // reason.
        if (result != InAppUpdater.UpdaterResult.Started)
        {
            await TelemetryService.ReportUpdateEventAsync("update_failed", AppVersion.Current, _newVersion, "direct", result.ToString());
        }

        switch (result)
        {
            // Shows the error without a fallback, then re-enables the primary button; cancelling
            // _cts lets OnClosing permit closing while the user waits to retry.
            case InAppUpdater.UpdaterResult.MaintenanceBusy:
                ShowError(L10n.L("hub_firmware/close_blocked"), false);
                _cts?.Cancel();
                _downloadStarted = false;
                IsPrimaryButtonEnabled = true;
                break;

            case InAppUpdater.UpdaterResult.Started:
                ProgressText.Text = L10n.L("update/installing");
                // Leaves the installing message visible for three seconds before the app exits.
                await Task.Delay(3000);
                Hide();
                Microsoft.UI.Xaml.Application.Current.Exit();
                break;

            case InAppUpdater.UpdaterResult.IntegrityFailed:
                ShowError(L10n.L("update/error_integrity"), true);
                break;

            case InAppUpdater.UpdaterResult.UacRefused:
                ShowError(L10n.L("update/error_uac_refused"), true);
                break;

            case InAppUpdater.UpdaterResult.DownloadFailed:
                ShowError(L10n.L("update/error_download"), true);
                break;

            case InAppUpdater.UpdaterResult.UserCancelled:
                // A cancelled download offers the fallback link only when the update is forced.
                ShowError(L10n.L("update/error_cancelled"), _isForced);
                break;
        }
    }

    private void OnSecondaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        if (_isForced)
        {
            args.Cancel = true;
            return;
        }
        // Setting cancellation lets OnClosing allow the close that follows; before any download
        // _cts is null and closing is already allowed.
        _cts?.Cancel();
    }

    private void OnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // Closing is refused for forced updates, or while a started download's token is not yet
        // cancelled.
        if (_isForced || (_downloadStarted && _cts != null && !_cts.IsCancellationRequested))
        {
            args.Cancel = true;
        }
    }

    private void ShowError(string message, bool showFallback)
    {
        DownloadProgress.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        ErrorText.Text = message;
        ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Visible;

        if (showFallback)
        {
            PrimaryButtonText = L10n.L("update/download");
            IsPrimaryButtonEnabled = true;
            _downloadStarted = false;
            // Replaces the download handler, so from now on the primary button launches
            // _fallbackUrl instead of retrying the in-app download.
            PrimaryButtonClick -= OnPrimaryClick;
            PrimaryButtonClick += async (s, a) =>
            {
                a.Cancel = true;
                // A URL that is not absolute is skipped without launching anything; the dialog
                // hides only when the update is not forced.
                if (Uri.TryCreate(_fallbackUrl, UriKind.Absolute, out var uri))
                    await Windows.System.Launcher.LaunchUriAsync(uri);
                if (!_isForced) Hide();
            };
        }
        else
        {
            IsPrimaryButtonEnabled = false;
        }
    }

    /// <summary>
    /// Uses 1024-based units: 1536 gives "1.5 KB", 1023 gives "1023 B".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1048576) return $"{bytes / 1024.0:F1} KB";
        return $"{bytes / 1048576.0:F1} MB";
    }
}
