/*
 * Fills an About dialog with localized text: app version, OS version, process architecture, brand
 * copy, install date, launch count and update status. The constructor sets the title and button,
 * then LoadInfo reads assembly metadata, AppSettings values and the main window's view model.
 * Update state lives on that view model. On open the dialog shows its last known HasUpdate and
 * LatestVersion. The check button runs the view model's update routine and re-reads the same two
 * properties, building the badge and status text the same way.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SelvoNor.Helpers;

namespace SelvoNor.Views
{
    public sealed partial class AboutDialog : ContentDialog
    {
        /// <summary>
        /// LoadInfo must run after InitializeComponent because it writes to named elements that
        /// initialization creates.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
            Title = L10n.L("dialog/about_title");
            PrimaryButtonText = L10n.L("common/ok");
            LoadInfo();
        }

        private async void OnVersionTextTapped(object sender, TappedRoutedEventArgs e)
        {
            await System.Threading.Tasks.Task.CompletedTask;
        }

        private void LoadInfo()
        {
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            VersionText.Text = L10n.L("about/version", $"{ver?.Major}.{ver?.Minor}.{ver?.Build ?? 0}");
            BuildText.Text = "";
            OsVersionText.Text = L10n.L("about/os", $"Windows {Environment.OSVersion.Version}");
            ArchText.Text = L10n.L("about/arch", $"{System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}");
            SloganText.Text = L10n.L("brand/slogan");
            DescriptionText.Text = L10n.L("about/description");
            BrandDescriptionText.Text = L10n.L("brand/description");
            PrivacyTaglineText.Text = L10n.L("brand/privacy_tagline");
            var settings = AppSettings.Instance;
            // If InstallDate is missing or null, the current UTC time in round-trip "O" format is
            // used instead. Parse always receives a string in that case, and only the yyyy-MM-dd
            // part is shown.
            var installDate = settings.Get<string>("InstallDate", DateTime.UtcNow.ToString("O")) ?? DateTime.UtcNow.ToString("O");
            InstallDateText.Text = L10n.L("about/install_date", $"{DateTime.Parse(installDate):yyyy-MM-dd}");
            var launchCount = settings.Get<int>("LaunchCount", 0);
            LaunchCountText.Text = L10n.L("about/launch_count", $"{launchCount}");
            // Store installs get a different label for the update button.
            CheckForUpdatesText.Text = CoreLogic.DistributionChannel.IsStore
                ? L10n.L("update/store_check")
                : L10n.L("settings/check_for_updates");
            ReleaseNotesLink.Content = L10n.L("update/release_notes");
            // The badge starts hidden and the status blank, and both stay that way when there is
            // no main window or view model.
            UpdateBadge.Visibility = Visibility.Collapsed;
            UpdateStatusText.Text = "";

            var mw = App.MainWindow;
            // This reads the cached update result and does not start a new check.
            if (mw?.ViewModel is { } vm)
            {
                if (vm.HasUpdate && !string.IsNullOrEmpty(vm.LatestVersion))
                {
                    UpdateBadgeText.Text = L10n.L("update/new_badge") + " " + vm.LatestVersion;
                    UpdateBadge.Visibility = Visibility.Visible;
                    UpdateStatusText.Text = L10n.L("update/available", vm.LatestVersion);
                }
                else
                {
                    UpdateStatusText.Text = L10n.L("update/up_to_date");
                }
            }
        }

        private async void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
        {
            var mw = App.MainWindow;
            // Without a view model the click does nothing and the status is left unchanged.
            if (mw?.ViewModel is not { } vm) return;

            UpdateStatusText.Text = L10n.L("update/checking");
            // The button is disabled while the check runs so checks cannot overlap. The finally
            // block re-enables it on success or failure.
            CheckForUpdatesButton.IsEnabled = false;
            try
            {
                await vm.TriggerInAppUpdateAsync(showUpToDateMessage: false);
                if (vm.HasUpdate && !string.IsNullOrEmpty(vm.LatestVersion))
                {
                    UpdateBadgeText.Text = L10n.L("update/new_badge") + " " + vm.LatestVersion;
                    UpdateBadge.Visibility = Visibility.Visible;
                    UpdateStatusText.Text = L10n.L("update/available", vm.LatestVersion);
                }
                else
                {
                    // The badge is collapsed explicitly because an earlier result may have made it
                    // visible.
                    UpdateBadge.Visibility = Visibility.Collapsed;
                    UpdateStatusText.Text = L10n.L("update/up_to_date");
                }
            }
            catch (Exception ex)
            {
                // Any failure shows the download-error text and logs only the exception message.
                UpdateStatusText.Text = L10n.L("update/error_download");
                Logger.Log("AboutDialog", "Check update failed: " + ex.Message);
            }
            finally
            {
                CheckForUpdatesButton.IsEnabled = true;
            }
        }
    }
}
