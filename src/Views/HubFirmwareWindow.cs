/*
 * Sets every visible heading, button and label to the current language, choosing guided or
 * standard text keys by IsGuidedMode. It then re-renders the retained status so status-driven text
 * follows the switch. The two private records hold per-device offer actions, one of them with the
 * extra version and identity details used in guided mode.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;

namespace SelvoNor.Views
{
    public sealed partial class HubFirmwareWindow : Window
    {
        private sealed record OfferAction(
            string DeviceId,
            string ReleaseId,
            string Action,
            bool Available,
            string[] Blockers);

        private sealed record GuidedOfferAction(
            string DeviceId,
            string ReleaseId,
            string ProductId,
            string Action,
            string TransitionKind,
            string ReleaseName,
            string TargetVersion,
            string SourceVersion,
            string IdentityKey);

        private void ApplyLocalizedText()
        {
            // Once the window is closed, controls are left untouched.
            if (_closed)
            {
                return;
            }

            // Read once so the title, subtitle and refresh keys all come from the same mode in
            // this pass.
            bool guided = IsGuidedMode;
            Title = L(guided ? "simple_title" : "title");
            // Heading mirrors the window title, so both change together.
            Heading.Text = Title;
            Subtitle.Text = L(guided ? "simple_subtitle" : "subtitle");
            // Comes from the presentation policy for the current language rather than from L.
            FaqButton.Content = HubFirmwarePresentationPolicy.FaqButtonTitle(L10n.GetCurrentLanguage());
            RefreshButton.Content = L(
                guided ? "simple_refresh" : "refresh");
            ExportButton.Content = L("export_diagnostics");
            SendFeedbackButton.Content = L("send_feedback");
            UpdateFooterDisclaimer();
            DevicesHeading.Text = L("devices");
            ReleaseHeading.Text = L("release_history");
            OperationsExpander.Header = L("operation_history");
            GuideExpander.Header = L("guide_title");
            ConnectionSummary.Text = L("connection_short");
            ProductNotice.Text = L("trial_notice");
            ProductPicker.PlaceholderText = L("select_product");
            RecheckButton.Content = L("recheck_device");
            // Re-render the retained status in the new language so language
            // switching alone cannot leave mixed-language page text behind.
            if (_status.ValueKind == JsonValueKind.Object)
            {
                // Skipped when _status is not a JSON object, so a missing or non-object status
                // renders nothing.
                Render(_status);
            }
        }
    }
}
