/*
 * Shows a dialog that sends the user to an update or support link, in either force-update or
 * deprecated mode. Each static entry point builds the dialog and sets its title, button text and
 * body. It then wires the closing and primary-click handlers and awaits DialogHelper.ShowAsync. A
 * primary click opens _updateUrl and cancels itself, so the dialog stays up. The closing handler
 * reads _isDeprecatedMode, which is set in the object initializer before any handler can run.
 */
using System;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Views
{
    public sealed partial class ForceUpdateDialog : ContentDialog
    {
        /// <summary>
        /// Link opened by the primary button; holds url in force mode and supportUrl in deprecated
        /// mode.
        /// </summary>
        private string _updateUrl;
        /// <summary>
        /// Picks the closing rule: true cancels every close, false cancels any close whose result
        /// is not Primary.
        /// </summary>
        private bool _isDeprecatedMode;

        public ForceUpdateDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A null or empty message falls back to the localized force-update text; targetVersion
        /// feeds both the body and the telemetry report.
        /// </summary>
        public static async Task ShowForceUpdate(XamlRoot xamlRoot, string url, string message, string releaseNotes = "", string targetVersion = null)
        {
            var dialog = new ForceUpdateDialog
            {
                XamlRoot = xamlRoot,
                _updateUrl = url,
                _isDeprecatedMode = false,
                PrimaryButtonText = L10n.L("update/force_button"),
                TitleText = { Text = L10n.L("update/force_title") }
            };
            dialog.SetBody(targetVersion,
                string.IsNullOrEmpty(message) ? L10n.L("update/force_message") : message,
                releaseNotes);

            dialog.Closing += dialog.OnDialogClosing;
            dialog.PrimaryButtonClick += dialog.OnPrimaryButtonClick;
            // Reports on every Opened event; ShowDeprecated wires no telemetry.
            dialog.Opened += (_, _) => TelemetryService.ReportUpdatePromptShown(targetVersion);

            await DialogHelper.ShowAsync(dialog, null);
        }

        /// <summary>
        /// The support link goes into _updateUrl, so the shared primary handler opens it.
        /// </summary>
        public static async Task ShowDeprecated(XamlRoot xamlRoot, string message, string supportUrl, string releaseNotes = "")
        {
            var dialog = new ForceUpdateDialog
            {
                XamlRoot = xamlRoot,
                _isDeprecatedMode = true,
                _updateUrl = supportUrl,
                PrimaryButtonText = L10n.L("update/download"),
                TitleText = { Text = L10n.L("update/deprecated_title") }
            };
            dialog.SetBody(null,
                string.IsNullOrEmpty(message) ? L10n.L("update/deprecated_message") : message,
                releaseNotes);

            dialog.Closing += dialog.OnDialogClosing;
            dialog.PrimaryButtonClick += dialog.OnPrimaryButtonClick;

            await DialogHelper.ShowAsync(dialog, null);
        }

        private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // A relative or malformed URL fails TryCreate, and the click only cancels; the launch
            // task is not awaited.
            if (Uri.TryCreate(_updateUrl, UriKind.Absolute, out var uri))
            {
                _ = Windows.System.Launcher.LaunchUriAsync(uri);
            }

            // Keep the dialog open after launching the link
            args.Cancel = true;
        }

        private void OnDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
             // Prevent escape/close button from dismissing the force/deprecated dialog
             if (_isDeprecatedMode)
             {
                 args.Cancel = true;
             }
             else
             {
                 // NEVER let the user close the force update dialog, unless the result is primary
                if (args.Result != ContentDialogResult.Primary)
                {
                    args.Cancel = true;
                }
             }
        }

        /// <summary>
        /// The final argument is always true here; ShowDeprecated passes a null targetVersion.
        /// </summary>
        private void SetBody(string targetVersion, string message, string releaseNotes)
        {
            BodyHost.Content = UpdatePromptView.Build(
                targetVersion,
                AppVersion.Current,
                message,
                releaseNotes,
                true);
        }
    }
}
