/*
 * Builds the firmware window's content from a status JSON snapshot. Render keeps a clone of the
 * snapshot and picks between a guided layout and a detailed one. In the detailed layout it
 * rebuilds device cards with offer buttons, release cards with notes expanders, and then the
 * operations list. Offers are tied to a device by device_id and to the selected product's releases
 * by release_id. Each offer button calls OnOfferSelectedAsync with its own OfferAction, and
 * buttons are never disabled here. Helpers pick a display name by language, decide whether a
 * pending recovery blocks the device, and draw badges and the guided four-step strip.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views
{
    public sealed partial class HubFirmwareWindow : Window
    {
        /// <summary>
        /// Each detailed-mode call clears and recreates the device, release and operation children,
        /// so it can run again whenever fresh status arrives. The guided branch returns early and
        /// leaves those panels collapsed rather than rebuilt.
        /// </summary>
        private void Render(JsonElement status)
        {
            // Clone detaches the element from its JsonDocument, so _status stays readable after
            // the caller's document is disposed.
            _status = status.Clone();
            // _completedVersion survives only while exactly one device is listed and that device
            // reports this firmware_version. Two devices, or one device now reporting another
            // version, resets it to "".
            if (!string.IsNullOrEmpty(_completedVersion))
            {
                var selected = Array(status, "devices");
                if (selected.Count != 1 || HubFirmwareClient.Text(selected[0], "firmware_version") != _completedVersion) _completedVersion = "";
            }
            // The mode is read once so every visibility toggle below agrees within this pass.
            var guided = IsGuidedMode;
            Heading.Text = L(guided ? "simple_title" : "title");
            Subtitle.Text = L(guided ? "simple_subtitle" : "subtitle");
            RefreshButton.Content = L(guided ? "simple_refresh" : "refresh");
            GuidedPanel.Visibility = guided ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            ConnectionSummary.Visibility = guided ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            DevicesHeading.Visibility = guided ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            DevicesPanel.Visibility = guided ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            ReleaseHeading.Visibility = guided ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            ReleasesPanel.Visibility = guided ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            if (guided)
            {
                // In detailed mode the product panel is left to RenderProducts.
                ProductPanel.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                RenderGuided(status);
                RenderOperations(status);
                return;
            }
            RenderProducts(status);
            // OperationsPanel is emptied here before RenderOperations refills it at the end; the
            // guided path does not clear it at this point.
            DevicesPanel.Children.Clear(); ReleasesPanel.Children.Clear(); OperationsPanel.Children.Clear();
            // A missing catalog property counts as "unavailable". This state feeds
            // IsInstallableOffer and the empty-release message.
            string catalog = status.TryGetProperty("catalog", out var c) ? HubFirmwareClient.Text(c, "state") : "unavailable";
            StatusText.Text = string.Join("\n", HubFirmwarePresentationPolicy.StatusMessageKeys(status).Select(key => L(key)));
            // The recovery message replaces the policy status lines instead of adding to them.
            if (_client.RecoveryRequired) StatusText.Text = L("recovery_required");
            // Only releases of SelectedProduct are kept, which also hides every offer whose
            // release belongs to another product.
            var releases = Array(status, "releases").Where(release => HubFirmwareClient.Text(release, "product_id") == SelectedProduct).ToList();
            var offers = Array(status, "offers");
            foreach (var device in Array(status, "devices"))
            {
                var card = Card();
                string name = HubFirmwareClient.Text(device, "display_name");
                card.Children.Add(Text(name + " · " + HubFirmwareClient.Text(device, "firmware_version")));
                // Trial mode overrides identity. Otherwise both "verified" and "exact" count as
                // verified, and any other or missing level shows unknown.
                card.Children.Add(Text(L(_client.TrialMode ? "trial_identity" : (HubFirmwareClient.Text(device, "identity_level") is "verified" or "exact" ? "identity_verified" : "unknown_identity"))));
                if (!string.IsNullOrEmpty(HubFirmwareClient.Text(device, "error_code"))) card.Children.Add(Text(L(HubFirmwarePresentationPolicy.ErrorKey(HubFirmwareClient.Text(device, "error_code")))));
                // Hardware details section (collapsible, per-device; homonymous caveat surfaced explicitly).
                var detailsPanel = new StackPanel { Spacing = 6 };
                // Raw USB descriptor fields go through SafeDeviceField rather than
                // HubFirmwareClient.Text.
                detailsPanel.Children.Add(Text("USB VID:PID · " + SafeDeviceField(device, "vid") + ":" + SafeDeviceField(device, "pid")));
                detailsPanel.Children.Add(Text(L("manufacturer") + " · " + SafeDeviceField(device, "manufacturer")));
                detailsPanel.Children.Add(Text(L("product") + " · " + SafeDeviceField(device, "product")));
                detailsPanel.Children.Add(Text(L("bcd_device") + " · " + SafeDeviceField(device, "bcd_device")));
                // Only a JSON true counts as supported. false, a string "true" or a missing
                // property all show unverified.
                bool transportSupported = device.TryGetProperty("transport_supported", out var tv) && tv.ValueKind == JsonValueKind.True;
                detailsPanel.Children.Add(Text(L("transport") + " · " + L(transportSupported ? "transport_supported" : "transport_unverified")));
                detailsPanel.Children.Add(Text(L("device_details_disclaimer")));
                card.Children.Add(new Expander { Header = L("device_details"), Content = detailsPanel, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch });
                string deviceId = HubFirmwareClient.Text(device, "device_id");
                // An offer is shown for this device only if its device_id matches and its
                // release_id is among the selected product's releases.
                var available = offers.Where(offer => HubFirmwareClient.Text(offer, "device_id") == deviceId && releases.Any(release => HubFirmwareClient.Text(release, "release_id") == HubFirmwareClient.Text(offer, "release_id"))).ToList();
                if (available.Count == 0) card.Children.Add(Text(L("unavailable")));
                var otherActions = new StackPanel { Spacing = 8 };
                foreach (var offer in available)
                {
                    string releaseId = HubFirmwareClient.Text(offer, "release_id"), action = HubFirmwareClient.Text(offer, "action");
                    var release = releases.FirstOrDefault(r => HubFirmwareClient.Text(r, "release_id") == releaseId);
                    // Enabled needs the offer to be installable and to be the only installable
                    // offer for this device with that release_id. With two installable offers for
                    // one release the count is 2, so both show as not enabled.
                    bool enabled = HubFirmwareClient.IsInstallableOffer(offer, release, deviceId, catalog, _client.TrialMode) && available.Count(o => HubFirmwareClient.Text(o, "release_id") == releaseId && HubFirmwareClient.IsInstallableOffer(o, release, deviceId, catalog, _client.TrialMode)) == 1;
                    // JSON null entries become empty strings.
                    var blockers = Array(offer, "blockers").Select(x => x.GetString() ?? "").ToArray();
                    // A fresh OfferAction per offer keeps each button's Tag and click handler
                    // bound to that offer's values.
                    var captured = new OfferAction(deviceId, releaseId, action, enabled, blockers);
                    // release is always found here, because available only holds offers whose
                    // release_id matches an entry in releases.
                    string actionText = L(ActionKey(action)) + " · " + HubFirmwareClient.Text(release, "version");
                    var button = new Button { Content = actionText, Tag = captured };
                    button.Click += async (_, _) => await OnOfferSelectedAsync(captured);
                    // Downgrade and restore buttons go behind a warning expander; every other
                    // action sits directly on the card.
                    var targetPanel = action is "downgrade" or "restore" ? otherActions : card;
                    targetPanel.Children.Add(button);
                    // For an offer that is not enabled, blocker codes are mapped to messages and
                    // duplicate messages are dropped. With no blockers, the generic unavailable
                    // text is shown.
                    if (!enabled) targetPanel.Children.Add(Text(blockers.Length == 0 ? L("unavailable") : string.Join("\n", blockers.Select(code => L(HubFirmwarePresentationPolicy.ErrorKey(code))).Distinct())));
                }
                // The downgrade expander is added only when at least one downgrade or restore
                // offer exists.
                if (otherActions.Children.Count > 0)
                {
                    var otherPanel = new StackPanel { Spacing = 10 };
                    otherPanel.Children.Add(Text(L("downgrade_warning")));
                    otherPanel.Children.Add(otherActions);
                    card.Children.Add(new Expander { Header = L("downgrade_entry"), Content = otherPanel, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch });
                }
                DevicesPanel.Children.Add(card);
            }
            // With no devices listed, the policy chooses the message from the status.
            if (DevicesPanel.Children.Count == 0) DevicesPanel.Children.Add(Text(L(HubFirmwarePresentationPolicy.EmptyDevicesKey(status))));
            foreach (var release in releases)
            {
                var card = Card();
                card.Children.Add(Text(HubFirmwareClient.Text(release, "product_name") + " · " + HubFirmwareClient.Text(release, "version") + " · " + HubFirmwareClient.Text(release, "published_at")));
                card.Children.Add(Text(L(HubFirmwarePresentationPolicy.LifecycleKey(HubFirmwareClient.Text(release, "lifecycle")))));
                string releaseId = HubFirmwareClient.Text(release, "release_id");
                var notesPanel = new StackPanel { Spacing = 8 };
                foreach (string note in Notes(release, "notes")) notesPanel.Children.Add(Text("• " + note));
                // Expansion is keyed by release_id in _expandedNotes, so an opened notes section
                // stays open across re-renders.
                var expander = new Expander { Header = L("release_details"), Content = notesPanel, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch, IsExpanded = _expandedNotes.Contains(releaseId) };
                expander.Expanding += (_, _) => _expandedNotes.Add(releaseId);
                expander.Collapsed += (_, _) => _expandedNotes.Remove(releaseId);
                card.Children.Add(expander);
                ReleasesPanel.Children.Add(card);
            }
            // An empty list reads as "no releases" only when the catalog state is "ready"; any
            // other state shows catalog_unavailable.
            if (releases.Count == 0) ReleasesPanel.Children.Add(Text(L(catalog == "ready" ? "no_releases" : "catalog_unavailable")));
            // Operations are rendered in both modes, as the guided branch also calls this.
            RenderOperations(status);
        }
        /// <summary>
        /// Two known spec codes map to fixed keys. Any other spec uses the prefix plus display, or
        /// the raw spec when display is empty: spec "8K30" with display "" gives the prefix
        /// followed by "8K30".
        /// </summary>
        private string GuidedSpecTitle(string spec, string display)
            => spec switch { "4K144" => L("simple_spec_144"), "4K60" => L("simple_spec_60"), _ => L("simple_spec_prefix") + (string.IsNullOrEmpty(display) ? spec : display) };
        /// <summary>
        /// Lookup order is the exact current language key, then "zh-Hans" for any language starting
        /// with "zh" (so "zh-TW" uses it), then "en", then product_name. Non-string entries are
        /// skipped, and a missing or non-object product_names goes straight to product_name.
        /// </summary>
        private static string LocalizedProductName(JsonElement release)
        {
            var fallback = HubFirmwareClient.Text(release, "product_name");
            if (release.ValueKind != JsonValueKind.Object || !release.TryGetProperty("product_names", out var names) || names.ValueKind != JsonValueKind.Object) return fallback;
            var current = Helpers.L10n.GetCurrentLanguage();
            if (!string.IsNullOrEmpty(current) && names.TryGetProperty(current, out var exact) && exact.ValueKind == JsonValueKind.String) return exact.GetString() ?? fallback;
            if (!string.IsNullOrEmpty(current) && current.StartsWith("zh", StringComparison.OrdinalIgnoreCase) && names.TryGetProperty("zh-Hans", out var zh) && zh.ValueKind == JsonValueKind.String) return zh.GetString() ?? fallback;
            return names.TryGetProperty("en", out var en) && en.ValueKind == JsonValueKind.String ? (en.GetString() ?? fallback) : fallback;
        }
        /// <summary>
        /// Blocks only outside bootloader recovery and when the client requires recovery. In
        /// mapping-lab mode it skips the block if the recheck operation names a different product:
        /// detected "A" with recheck product_id "B" returns false. If no matching operation exists,
        /// FirstOrDefault yields an Undefined element, platformProduct stays "", and the result is
        /// true.
        /// </summary>
        private bool RecoveryBlocksCurrentDevice(JsonElement status, string detectedProduct)
        {
            if (HubFirmwareClient.BootloaderRecoveryMode(status)) return false;
            if (!_client.RecoveryRequired) return false;
            if (_client.MappingLabMode && !string.IsNullOrEmpty(detectedProduct))
            {
                string recheckOpId = HubFirmwareClient.RecoveryRecheckOperationId(status);
                var recheck = Array(status, "operations").FirstOrDefault(op => HubFirmwareClient.Text(op, "operation_id") == recheckOpId);
                string platformProduct = recheck.ValueKind == JsonValueKind.Object ? HubFirmwareClient.Text(recheck, "product_id") : "";
                if (!string.IsNullOrEmpty(platformProduct) && platformProduct != detectedProduct) return false;
            }
            return true;
        }
        /// <summary>
        /// Arguments are alpha first, then red, green and blue.
        /// </summary>
        private static Microsoft.UI.Xaml.Media.SolidColorBrush BrushArgb(byte a, byte r, byte g, byte b)
            => new(Windows.UI.Color.FromArgb(a, r, g, b));
        /// <summary>
        /// A border brush and a 1-pixel thickness are set only when a border color is passed;
        /// otherwise thickness is 0.
        /// </summary>
        private static Border PillBadge(string text, Windows.UI.Color bg, Windows.UI.Color fg, Windows.UI.Color? border = null)
            => new Border
            {
                Padding = new Microsoft.UI.Xaml.Thickness(9, 3, 9, 3),
                CornerRadius = new Microsoft.UI.Xaml.CornerRadius(12),
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(bg),
                BorderBrush = border.HasValue ? new Microsoft.UI.Xaml.Media.SolidColorBrush(border.Value) : null,
                BorderThickness = border.HasValue ? new Microsoft.UI.Xaml.Thickness(1) : new Microsoft.UI.Xaml.Thickness(0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = text, FontSize = 11.5, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(fg) }
            };
        // Four numbered milestones; completed steps turn green, the active one highlighted,
        // the rest muted — gives the Hub GUI an obvious progression layout.
        private Border BuildGuidedStepper(int activeStep, bool completed)
        {
            // The Grid gets four Auto columns interleaved with three Star columns, seven in all.
            // Step cells land on even columns and connector lines on odd ones, which the running
            // col counter below relies on.
            string[] keys = { "step_connect", "step_choose", "step_write", "step_verify" };
            var strip = new Grid { ColumnSpacing = 8 };
            for (int i = 0; i < keys.Length; i++)
            {
                strip.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = Microsoft.UI.Xaml.GridLength.Auto });
                if (i < keys.Length - 1) strip.ColumnDefinitions.Add(new Microsoft.UI.Xaml.Controls.ColumnDefinition { Width = new Microsoft.UI.Xaml.GridLength(1, Microsoft.UI.Xaml.GridUnitType.Star) });
            }
            int col = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                // completed marks all four done. Otherwise steps before activeStep are done and
                // activeStep itself is active: activeStep 2 gives steps 0 and 1 done, 2 active, 3
                // muted. A value of 4 or more marks all done with none active.
                bool done = completed || i < activeStep;
                bool active = !completed && i == activeStep;
                var badgeBg = done ? BrushArgb(255, 0x22, 0xC5, 0x5E) : active ? BrushArgb(255, 0x3B, 0x82, 0xF6) : BrushArgb(45, 0xA0, 0xA0, 0xA0);
                // Steps that are neither done nor active take the theme's secondary text brush.
                Microsoft.UI.Xaml.Media.Brush badgeFg = done || active ? BrushArgb(255, 255, 255, 255) : (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["TextFillColorSecondaryBrush"];
                var cell = new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
                cell.Children.Add(new Border
                {
                    Width = 24, Height = 24, CornerRadius = new Microsoft.UI.Xaml.CornerRadius(12),
                    Background = badgeBg,
                    Child = new TextBlock { Text = done ? "✓" : $"{i + 1}", FontSize = 12, FontWeight = Microsoft.UI.Text.FontWeights.Bold, Foreground = badgeFg, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
                });
                cell.Children.Add(new TextBlock { Text = L(keys[i]), FontSize = 13, FontWeight = active || done ? Microsoft.UI.Text.FontWeights.SemiBold : Microsoft.UI.Text.FontWeights.Normal, Foreground = done ? BrushArgb(255, 0x4A, 0xDE, 0x80) : (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources[active ? "TextFillColorPrimaryBrush" : "TextFillColorSecondaryBrush"], VerticalAlignment = VerticalAlignment.Center });
                Microsoft.UI.Xaml.Controls.Grid.SetColumn(cell, col++);
                strip.Children.Add(cell);
                if (i < keys.Length - 1)
                {
                    // Each connector follows the done state of the step to its left, so it is
                    // highlighted once that step is passed.
                    var line = new Border { Height = 2, CornerRadius = new Microsoft.UI.Xaml.CornerRadius(1), VerticalAlignment = VerticalAlignment.Center, Background = done ? BrushArgb(210, 0x22, 0xC5, 0x5E) : BrushArgb(40, 0xA0, 0xA0, 0xA0) };
                    Microsoft.UI.Xaml.Controls.Grid.SetColumn(line, col++);
                    strip.Children.Add(line);
                }
            }
            // The strip is wrapped in a Border using the theme's card stroke and background
            // brushes.
            return new Border
            {
                Padding = new Microsoft.UI.Xaml.Thickness(16, 12, 16, 12),
                CornerRadius = new Microsoft.UI.Xaml.CornerRadius(12),
                BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
                BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CardStrokeColorDefaultBrush"],
                Background = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
                Child = strip
            };
        }
    }
}
