/*
 * Shows a dialog that offers an update, downloads and installs it through InAppUpdater while
 * showing progress, and exits the app once the installer has started. StartDownload is the single
 * path into the download, whether it comes from the primary button or from auto-start on open. The
 * _downloadStarted flag and the cancellation token are shared by the click and closing handlers to
 * decide when the dialog may close. If the update fails, ShowError can rewire the primary button
 * to open a download link in the browser instead of retrying.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views
{
    /// <summary>
    /// Dialog dạng ProgressDialog: nhận URL + SHA256 + size từ nơi gọi, tự tải và cài đặt bản cập nhật.
    /// </summary>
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
        /// Set true when a download begins and reset when a retry is allowed, so repeated clicks
        /// cannot start parallel downloads.
        /// </summary>
        private bool _downloadStarted;
        private readonly bool _autoStart; // tải luôn không hỏi khi dialog mở

        public UpdateProgressDialog(string downloadUrl, string expectedSha256, long expectedSize, string newVersion, string fallbackUrl, bool isForced = false, string releaseNotes = "", bool autoStart = false)
        {
            InitializeComponent();
            _downloadUrl = downloadUrl;
            _expectedSha256 = expectedSha256;
            _expectedSize = expectedSize;
            _newVersion = newVersion;
            _fallbackUrl = fallbackUrl;
            _isForced = isForced;
            _autoStart = autoStart;

            Title = isForced ? L10n.L("update/force_title") : L10n.L("update/available", newVersion);
            // A size of zero or less means the size is unknown, so the size line stays empty.
            DescriptionText.Text = expectedSize > 0 ? $"{L10n.L("update/download_size")}: {FormatSize(expectedSize)}" : "";

            ReleaseNotesText.Text = releaseNotes;
            ReleaseNotesScroll.Visibility = string.IsNullOrWhiteSpace(releaseNotes)
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;

            ProgressText.Text = L10n.L("update/ready_to_download");

            PrimaryButtonText = L10n.L("update/force_button");
            // A forced update gets no cancel button, and the closing handler also blocks Esc and
            // overlay clicks.
            SecondaryButtonText = isForced ? "" : L10n.L("common/cancel");
            IsSecondaryButtonEnabled = !isForced;

            PrimaryButtonClick += OnPrimaryClick;
            SecondaryButtonClick += OnSecondaryClick;
            Closing += OnClosing;
            // Auto-start waits for Opened so the download only begins once the dialog is actually
            // visible.
            Opened += (_, _) =>
            {
                TelemetryService.ReportUpdatePromptShown(_newVersion);
                if (_autoStart) StartDownload();
            };
        }

        private void OnPrimaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            args.Cancel = true;     // giữ dialog mở cho tới khi download xong hoặc lỗi
            StartDownload();
        }

        /// <summary>
        /// This is async void, so any exception thrown after an await is not returned to a caller.
        /// </summary>
        private async void StartDownload()
        {
            if (_downloadStarted) return;
            _downloadStarted = true;
            IsPrimaryButtonEnabled = false;
            DownloadProgress.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            ProgressText.Text = L10n.L("update/downloading");
            ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

            _cts = new CancellationTokenSource();
            var updater = new InAppUpdater();
            // The updater reports a fraction. For example, 0.42 becomes 42 on the bar and "42%" in
            // the text.
            var progress = new Progress<double>(pct =>
            {
                DispatcherQueue.TryEnqueue(() =>
                {
                    DownloadProgress.Value = pct * 100;
                    ProgressText.Text = $"{L10n.L("update/downloading")} {pct * 100:F0}%";
                });
            });

            await TelemetryService.ReportUpdateEventAsync("update_accepted", AppVersion.Current, _newVersion, "direct");
            var result = await updater.DownloadAndInstallAsync(_downloadUrl, _expectedSha256, _expectedSize, AppVersion.Current, _newVersion, progress, _cts.Token);
            // Only non-started outcomes are reported as failures, and the enum name is sent as the
            // reason.
            if (result != InAppUpdater.UpdaterResult.Started)
            {
                await TelemetryService.ReportUpdateEventAsync("update_failed", AppVersion.Current, _newVersion, "direct", result.ToString());
            }
            switch (result)
            {
                // Maintenance is blocking the update, so no fallback link is shown. ShowError
                // disables the button, and the lines below turn it back on and clear the flag so
                // the same download can be tried again. Cancelling the token also lets the dialog
                // close.
                case InAppUpdater.UpdaterResult.MaintenanceBusy:
                    ShowError(L10n.L("hub_firmware/close_blocked"), showFallback: false);
                    _cts?.Cancel();
                    _downloadStarted = false;
                    IsPrimaryButtonEnabled = true;
                    break;

                case InAppUpdater.UpdaterResult.Started:
                    ProgressText.Text = L10n.L("update/installing");
                    // The short pause lets the installing message show before the app exits to
                    // make way for the installer.
                    await Task.Delay(800);
                    Hide();
                    Microsoft.UI.Xaml.Application.Current.Exit();
                    break;

                case InAppUpdater.UpdaterResult.IntegrityFailed:
                    ShowError(L10n.L("update/error_integrity"), true);
                    break;

                case InAppUpdater.UpdaterResult.UacRefused:
                    ShowError(L10n.L("update/error_uac_refused"));
                    break;

                case InAppUpdater.UpdaterResult.DownloadFailed:
                    ShowError(L10n.L("update/error_download"));
                    break;

                case InAppUpdater.UpdaterResult.UserCancelled:
                    // After a cancel, a fallback link is offered only for forced updates.
                    // Otherwise the primary button stays disabled.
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
            // A cancelled token makes OnClosing allow the close that this click triggers.
            _cts?.Cancel();
        }

        private void OnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            // Không cho đóng (Esc/Cancel/click overlay) khi forced HOẶC đang tải dở
            if (_isForced || (_downloadStarted && !(_cts?.IsCancellationRequested ?? true)))
                args.Cancel = true;
        }

        private void ShowError(string message, bool showFallback = true)
        {
            DownloadProgress.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            ErrorText.Text = message;
            ErrorText.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            if (showFallback)
            {
                PrimaryButtonText = L10n.L("update/download");
                IsPrimaryButtonEnabled = true;
                _downloadStarted = false;
                // The download handler is swapped for a browser-launch handler, so from now on the
                // primary button opens a link and no longer retries the download.
                PrimaryButtonClick -= OnPrimaryClick;
                PrimaryButtonClick += async (s, a) =>
                {
                    a.Cancel = true;
                    // The release URL is opened directly only if it points to an .exe file. Any
                    // other URL, such as a page link, falls back to _fallbackUrl.
                    var useRelease = !string.IsNullOrWhiteSpace(_downloadUrl)
                        && _downloadUrl.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
                    var target = useRelease ? _downloadUrl : _fallbackUrl;
                    if (Uri.TryCreate(target, UriKind.Absolute, out var uri))
                        await Windows.System.Launcher.LaunchUriAsync(uri);
                    // A forced dialog stays open after the link is launched.
                    if (!_isForced) Hide();
                };
            }
            else
            {
                IsPrimaryButtonEnabled = false;
            }
        }

        /// <summary>
        /// Uses 1024-based units with one decimal. For example, 1536 becomes "1.5 KB" and 5242880
        /// becomes "5.0 MB".
        /// </summary>
        private static string FormatSize(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
            return $"{bytes / (1024.0 * 1024.0):F1} MB";
        }
    }
}
