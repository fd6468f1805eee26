/*
 * Rebuilds the guided firmware panel from one status JSON snapshot, and clears it first so
 * repeated calls replace the old content. It derives the detected specification, product, identity
 * key and recovery state through HubFirmwareClient and HubFirmwarePresentationPolicy, then writes
 * the status banner. It then picks one body: a completion card when _completedVersion is set, a
 * device card with release choices when exactly one device and a specification are present, or a
 * connection guide otherwise. A recheck card and a lab notice may follow. It reads window state
 * (_completedVersion, _hasFreshStatus, _client flags and the Progress visibility), so that state
 * should be current before each render.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Windows.Foundation;
using Microsoft.UI.Dispatching;
using Windows.Storage.Pickers;
using Windows.UI;

namespace SelvoNor.Views;

public sealed partial class HubFirmwareWindow : Window
{
    private void RenderGuided(JsonElement status)
    {
        // Every render starts from an empty panel; without this clear, each status refresh would
        // append a second stepper, device card and release list under the old ones.
        GuidedPanel.Children.Clear();
        var devices = Array(status, "devices");
        var spec = HubFirmwareClient.DetectedSpecification(status);
        var specDisplay = HubFirmwareClient.DetectedSpecificationDisplay(status);
        var detectedProduct = HubFirmwareClient.DetectedProductId(status);
        var identityKey = HubFirmwareClient.HardwareIdentityKey(status);
        // When true, this replaces the whole status text with the recovery message, suppresses the
        // catalog error code, hides the informational recovery note and adds the recheck card at
        // the end.
        var blocksCurrent = RecoveryBlocksCurrentDevice(status, detectedProduct);

        // Both conditions are required: a specification with two connected devices, or one device
        // with no specification, falls through to the connection guide instead of the device card.
        var hasDetectedCard = !string.IsNullOrEmpty(spec) && devices.Count == 1;
        // Left null when there is no detected card, so the key filter below can never match and
        // every status message is kept.
        var guidedEmptyCode = hasDetectedCard
            ? HubFirmwarePresentationPolicy.GuidedEmptyReleasesErrorCode(status, _client.MappingLabMode)
            : null;
        // The first Where ignores the key itself: when a detected card will be shown and the
        // empty-releases code is catalog_unavailable, every status message is dropped at once.
        // Keys that localize to blank text are removed after lookup.
        var statusMessages = HubFirmwarePresentationPolicy.StatusMessageKeys(status)
            .Where(key => !(hasDetectedCard && guidedEmptyCode == "catalog_unavailable"))
            .Select(key => L(key))
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();

        // The ValueKind check must come first because JsonElement.TryGetProperty throws on
        // anything but an object. A catalog whose state is anything other than "ready" adds its
        // error code, unless recovery blocks this device.
        if (!blocksCurrent && status.ValueKind == JsonValueKind.Object
            && status.TryGetProperty("catalog", out var guidedCat)
            && HubFirmwareClient.Text(guidedCat, "state") != "ready")
        {
            // Uses the same catalog_unavailable suppression as the message filter, so that code is
            // not shown in the banner when a detected card is shown. For example, an error_code of
            // "timeout" is appended as the line "[timeout]".
            if (!hasDetectedCard || guidedEmptyCode != "catalog_unavailable")
            {
                var catErr = HubFirmwareClient.Text(guidedCat, "error_code");
                if (!string.IsNullOrWhiteSpace(catErr)) statusMessages.Add("[" + catErr + "]");
            }
        }

        // Recovery wins outright: collected messages are discarded and only the recovery text is
        // shown.
        StatusText.Text = blocksCurrent ? L("recovery_required") : string.Join("\n", statusMessages);
        // The banner stays visible with empty text while Progress is visible, so a running
        // operation keeps its progress area on screen.
        StatusBanner.Visibility = !string.IsNullOrWhiteSpace(StatusText.Text) || Progress.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

        // Step 4 means completed and takes precedence over detection; otherwise step 1 with a
        // detected card and step 0 while waiting for a connection. The second argument repeats the
        // completion flag for the stepper.
        var step = !string.IsNullOrEmpty(_completedVersion) ? 4 : hasDetectedCard ? 1 : 0;
        GuidedPanel.Children.Add(BuildGuidedStepper(step, !string.IsNullOrEmpty(_completedVersion)));

        // Checked before detection, so a device that is still plugged in after a finished upgrade
        // shows this summary instead of the release list.
        if (!string.IsNullOrEmpty(_completedVersion))
        {
            var done = new StackPanel { Spacing = 10 };
            done.Children.Add(new TextBlock
            {
                Text = "✓ " + L("simple_complete"),
                FontSize = 20,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = BrushArgb(255, 0x4A, 0xDE, 0x80)
            });
            done.Children.Add(Text(_completedVersion));
            done.Children.Add(Text(L("simple_complete_body")));
            var back = new Button { Content = L("simple_back_versions"), CornerRadius = new CornerRadius(8) };
            // The returned task is discarded, so the click handler does not wait for the return to
            // version choice.
            back.Click += (_, _) => _ = BackToVersionChoice();
            done.Children.Add(back);
            GuidedPanel.Children.Add(new Border
            {
                Padding = new Thickness(18),
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1),
                BorderBrush = BrushArgb(110, 0x22, 0xC5, 0x5E),
                Background = BrushArgb(28, 0x22, 0xC5, 0x5E),
                Child = done
            });
        }
        else if (hasDetectedCard)
        {
            // Indexing is in range because hasDetectedCard already required exactly one device.
            var device = devices[0];
            var deviceId = HubFirmwareClient.Text(device, "device_id");
            var currentVersion = HubFirmwareClient.Text(device, "firmware_version");
            var versionRaw = HubFirmwareClient.Text(device, "version_raw");
            var vid = SafeDeviceField(device, "vid");
            var pid = SafeDeviceField(device, "pid");
            var chip = HubFirmwareClient.Text(device, "chip");
            var protocolTail = HubFirmwareClient.Text(device, "protocol_tail_hex");

            var card = new StackPanel { Spacing = 10 };

            // Star column holds the detected indicator and takes the spare width; the Auto column
            // pushes the verified pill to the right edge.
            var topRow = new Grid();
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            topRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var detectedStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center
            };
            detectedStack.Children.Add(new Border
            {
                Width = 9,
                Height = 9,
                CornerRadius = new CornerRadius(5),
                Background = BrushArgb(255, 0x22, 0xC5, 0x5E)
            });
            detectedStack.Children.Add(new TextBlock
            {
                Text = L("simple_detected"),
                FontSize = 13.5,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                Foreground = BrushArgb(255, 0x4A, 0xDE, 0x80)
            });
            topRow.Children.Add(detectedStack);

            // Passes null as the last color, where the current-version pill below passes one.
            var verifiedPill = PillBadge(
                "✓ " + L("chip_verified_badge"),
                Windows.UI.Color.FromArgb(40, 0x94, 0xA3, 0xB8),
                Windows.UI.Color.FromArgb(230, 0xE2, 0xE8, 0xF0),
                null);
            Grid.SetColumn(verifiedPill, 1);
            topRow.Children.Add(verifiedPill);
            card.Children.Add(topRow);

            // 型号 + 当前版本胶囊（蓝）
            var specRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            specRow.Children.Add(new TextBlock
            {
                Text = GuidedSpecTitle(spec, specDisplay),
                FontSize = 20,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            });
            // The raw version is appended in parentheses only when present; for example "1.2" with
            // raw "A1" shows "1.2 (A1)", and an empty raw shows just "1.2".
            var versionDisplay = string.IsNullOrEmpty(versionRaw)
                ? currentVersion
                : $"{currentVersion} ({versionRaw})";
            specRow.Children.Add(PillBadge(
                L("simple_current") + " " + versionDisplay,
                Windows.UI.Color.FromArgb(55, 0x3B, 0x82, 0xF6),
                Windows.UI.Color.FromArgb(255, 0xBF, 0xDB, 0xFE),
                Windows.UI.Color.FromArgb(95, 0x3B, 0x82, 0xF6)));
            card.Children.Add(specRow);

            var hwLang = L10n.GetCurrentLanguage();
            // An empty platform code falls back to the localized unknown-chip label instead of
            // leaving a gap after the label.
            var chipValueWin = HubFirmwarePresentationPolicy.HardwarePlatformCode(chip, spec);
            var chipShownWin = string.IsNullOrEmpty(chipValueWin) ? L("detail_unknown_chip") : chipValueWin;
            // Vendor and product ids are joined with a colon, as in "1234:ABCD"; the protocol tail
            // segment and its separator are added only when the tail is non-empty.
            var idLine = $"{L("detail_usb_id")}: {vid}:{pid}  ·  {HubFirmwarePresentationPolicy.HardwareCodeLabel(hwLang)}: {chipShownWin}" +
                (string.IsNullOrEmpty(protocolTail) ? "" : "  ·  " + L("detail_tail") + ": " + protocolTail);
            card.Children.Add(new TextBlock
            {
                Text = idLine,
                FontSize = 12.5,
                Opacity = 0.78,
                TextWrapping = TextWrapping.Wrap
            });

            card.Children.Add(new TextBlock
            {
                Text = L("simple_spec_notice"),
                FontSize = 12,
                Opacity = 0.65,
                TextWrapping = TextWrapping.Wrap
            });

            GuidedPanel.Children.Add(new Border
            {
                Padding = new Thickness(18, 16, 18, 16),
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1),
                BorderBrush = BrushArgb(95, 0x22, 0xC5, 0x5E),
                Background = BrushArgb(26, 0x22, 0xC5, 0x5E),
                Child = card
            });

            // The bootloader notice takes precedence; the recovery note below is shown only when
            // not in that mode, the client requires recovery and recovery does not block this
            // device.
            if (HubFirmwareClient.BootloaderRecoveryMode(status))
            {
                GuidedPanel.Children.Add(new Border
                {
                    Padding = new Thickness(14, 10, 14, 10),
                    CornerRadius = new CornerRadius(10),
                    BorderThickness = new Thickness(1),
                    BorderBrush = BrushArgb(120, 0xF5, 0x9E, 0x0B),
                    Background = BrushArgb(32, 0xF5, 0x9E, 0x0B),
                    Child = new TextBlock
                    {
                        Text = "🔧 " + L("bootloader_rescue_notice"),
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = BrushArgb(255, 0xFD, 0xE0, 0x47),
                        FontSize = 12.5
                    }
                });
            }
            else if (_client.RecoveryRequired && !blocksCurrent)
            {
                GuidedPanel.Children.Add(new Border
                {
                    Padding = new Thickness(12, 9, 12, 9),
                    CornerRadius = new CornerRadius(8),
                    BorderThickness = new Thickness(1),
                    BorderBrush = BrushArgb(85, 0x3B, 0x82, 0xF6),
                    Background = BrushArgb(24, 0x3B, 0x82, 0xF6),
                    Child = new TextBlock
                    {
                        Text = "ℹ " + L("recovery_other_product_note"),
                        TextWrapping = TextWrapping.Wrap,
                        Foreground = BrushArgb(255, 0x93, 0xC5, 0xFD),
                        FontSize = 12.5
                    }
                });
            }

            // Same two-column layout as the top row: title stretches on the left, order hint and
            // FAQ link sit at the right.
            var verHeader = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            verHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            verHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            verHeader.Children.Add(new TextBlock
            {
                Text = L("simple_versions"),
                FontSize = 16,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
            });
            var verHint = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                VerticalAlignment = VerticalAlignment.Center
            };
            verHint.Children.Add(new TextBlock
            {
                Text = L("simple_version_order"),
                FontSize = 12,
                Opacity = 0.65,
                VerticalAlignment = VerticalAlignment.Center
            });
            var versionHintLink = new HyperlinkButton
            {
                Content = HubFirmwarePresentationPolicy.FaqVersionHintLink(Helpers.L10n.GetCurrentLanguage()),
                Padding = new Thickness(2, 0, 2, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Opens the FAQ at the version_choice topic, using the link text built for the current
            // language.
            versionHintLink.Click += async (_, _) => await ShowFaqAsync("version_choice");
            verHint.Children.Add(versionHintLink);
            Grid.SetColumn(verHint, 1);
            verHeader.Children.Add(verHint);
            GuidedPanel.Children.Add(verHeader);

            // Lab mode is passed through, so the offered releases can differ between normal and
            // lab mode.
            var releases = HubFirmwareClient.AutomaticReleases(status, _client.MappingLabMode);
            if (releases.Count == 0)
            {
                // Recomputed here rather than reusing guidedEmptyCode; when the policy returns
                // null the generic upgrade_path_unqualified code is used, so an empty list always
                // gets a warning.
                var emptyCode = HubFirmwarePresentationPolicy.GuidedEmptyReleasesErrorCode(
                    status,
                    _client.MappingLabMode) ?? "upgrade_path_unqualified";
                GuidedPanel.Children.Add(new Border
                {
                    Padding = new Thickness(14, 12, 14, 12),
                    CornerRadius = new CornerRadius(10),
                    BorderThickness = new Thickness(1),
                    BorderBrush = BrushArgb(110, 0xF5, 0x9E, 0x0B),
                    Background = BrushArgb(28, 0xF5, 0x9E, 0x0B),
                    Child = Text("⚠ " + L(HubFirmwarePresentationPolicy.ErrorKey(emptyCode)))
                });
            }

            // Splits releases into two lists while keeping catalog order within each: current ones
            // are shown directly, historical ones go into a collapsed section.
            var guidedCurrents = new List<JsonElement>();
            var guidedHistoricals = new List<JsonElement>();
            foreach (var release in releases)
            {
                // A release that matches the connected device counts as current even if it would
                // otherwise meet a historical condition.
                var isCurrent = HubFirmwareClient.ReleaseIsCurrent(release, device);
                var lifecycle = HubFirmwareClient.Text(release, "lifecycle");
                var releaseIdLower = HubFirmwareClient.Text(release, "release_id").ToLowerInvariant();
                var nameLower = LocalizedProductName(release).ToLowerInvariant();
                // Historical means not current and at least one of: lifecycle "superseded", a
                // release id containing either listed marker, or a localized name containing
                // either listed marker. Both texts are lowercased first, so "Historical" in a name
                // also matches.
                var isHistorical = !isCurrent && (
                    lifecycle == "superseded"
                    || releaseIdLower.Contains("007e01")
                    || releaseIdLower.Contains("407001")
                    || nameLower.Contains("历史")
                    || nameLower.Contains("historical"));
                if (isHistorical)
                    guidedHistoricals.Add(release);
                else
                    guidedCurrents.Add(release);
            }

            foreach (var current in guidedCurrents)
            {
                // The device is passed by reference, so any value the card builder assigns is seen
                // by later cards, including those in the historical section.
                GuidedPanel.Children.Add(GuidedReleaseCard(current, ref device));
            }

            // The expander is added only when there is at least one historical release; its header
            // is formatted with that count.
            if (guidedHistoricals.Count > 0)
            {
                var histBody = new StackPanel { Spacing = 10 };
                histBody.Children.Add(new TextBlock
                {
                    Text = L("historical_section_hint"),
                    FontSize = 12,
                    Opacity = 0.72,
                    TextWrapping = TextWrapping.Wrap
                });
                foreach (var historical in guidedHistoricals)
                {
                    histBody.Children.Add(GuidedReleaseCard(historical, ref device));
                }
                GuidedPanel.Children.Add(new Expander
                {
                    Header = LF("historical_section_title", guidedHistoricals.Count),
                    IsExpanded = false,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Content = histBody
                });
            }

            // The display EDID card follows both the device card and the connection guide, but not
            // the completion summary.
            GuidedPanel.Children.Add(BuildDetectedDisplaysEdidCard());

            // Only the first operation is shown. On an empty list FirstOrDefault yields a default
            // JsonElement whose ValueKind is Undefined, so the object check skips it.
            var op = Array(status, "operations").FirstOrDefault();
            if (op.ValueKind == JsonValueKind.Object)
            {
                var opId = HubFirmwareClient.Text(op, "operation_id");
                if (!string.IsNullOrEmpty(opId))
                {
                    // Shows the first eight characters in upper case, so "3f2a9c10-77" becomes
                    // "3F2A9C10"; ids of eight characters or fewer are uppercased whole.
                    var shortId = opId.Length > 8 ? opId.Substring(0, 8).ToUpperInvariant() : opId.ToUpperInvariant();
                    GuidedPanel.Children.Add(new TextBlock
                    {
                        Text = L("update_id_label") + ": " + shortId,
                        FontSize = 12,
                        Opacity = 0.72,
                        IsTextSelectionEnabled = true
                    });
                }
            }
        }
        else
        {
            var connectStack = new StackPanel { Spacing = 14 };

            // Captures connectStack and appends the row itself, so tips appear in the order AddTip
            // is called, after everything added before the first call.
            void AddTip(string glyph, Windows.UI.Color accent, string titleKey, string bodyKey)
            {
                var tipRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 10
                };
                var icon = new FontIcon
                {
                    Glyph = glyph,
                    FontSize = 14,
                    Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(accent),
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 2, 0, 0)
                };
                tipRow.Children.Add(icon);
                var texts = new StackPanel { Spacing = 2 };
                texts.Children.Add(new TextBlock
                {
                    Text = L(titleKey),
                    FontSize = 13,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
                });
                texts.Children.Add(new TextBlock
                {
                    Text = L(bodyKey),
                    FontSize = 12,
                    Opacity = 0.72,
                    TextWrapping = TextWrapping.Wrap
                });
                tipRow.Children.Add(texts);
                connectStack.Children.Add(tipRow);
            }

            // Only builds the warning border; the caller decides where it is added.
            Border ConnectWarning(string message)
            {
                return new Border
                {
                    Padding = new Thickness(12, 9, 12, 9),
                    CornerRadius = new CornerRadius(8),
                    BorderThickness = new Thickness(1),
                    BorderBrush = BrushArgb(110, 0xF5, 0x9E, 0x0B),
                    Background = BrushArgb(28, 0xF5, 0x9E, 0x0B),
                    Child = new TextBlock
                    {
                        Text = "⚠ " + message,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12.5,
                        Foreground = BrushArgb(255, 0xFD, 0xE0, 0x47)
                    }
                };
            }

            var connectHeader = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12
            };
            connectHeader.Children.Add(new Border
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(10),
                Background = BrushArgb(38, 0x3B, 0x82, 0xF6),
                BorderBrush = BrushArgb(90, 0x3B, 0x82, 0xF6),
                BorderThickness = new Thickness(1),
                Child = new FontIcon
                {
                    Glyph = "\uECF0",
                    FontSize = 18,
                    Foreground = BrushArgb(255, 0x60, 0xA5, 0xFA)
                }
            });
            var connectTexts = new StackPanel
            {
                Spacing = 3,
                VerticalAlignment = VerticalAlignment.Center
            };
            connectTexts.Children.Add(new TextBlock
            {
                Text = L("simple_connect"),
                FontSize = 16,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
            });
            connectTexts.Children.Add(new TextBlock
            {
                Text = L("simple_connect_body_win"),
                FontSize = 12.5,
                Opacity = 0.72,
                TextWrapping = TextWrapping.Wrap
            });
            connectHeader.Children.Add(connectTexts);
            connectStack.Children.Add(connectHeader);

            // The no-device warning waits for _hasFreshStatus, so an empty device list from a
            // status that is not fresh shows only the guide.
            if (devices.Count == 0 && _hasFreshStatus)
            {
                connectStack.Children.Add(ConnectWarning(L("no_device_found")));
            }

            // More than one device always gets the single-device warning. Exactly one device here
            // means the specification was empty, since hasDetectedCard was false.
            if (devices.Count > 1)
            {
                connectStack.Children.Add(ConnectWarning(L("single_device_required")));
            }
            else if (devices.Count == 1)
            {
                var unknownDevice = devices[0];
                var unknownLang = L10n.GetCurrentLanguage();
                // The spec passed here is empty in this branch, so only the device's chip text can
                // produce a platform code.
                var unknownChipCode = HubFirmwarePresentationPolicy.HardwarePlatformCode(HubFirmwareClient.Text(unknownDevice, "chip"), spec);
                var unknownChipShown = string.IsNullOrEmpty(unknownChipCode) ? L("detail_unknown_chip") : unknownChipCode;
                var unknownTail = HubFirmwareClient.Text(unknownDevice, "protocol_tail_hex");
                var unknownVersion = HubFirmwareClient.Text(unknownDevice, "firmware_version");
                var unknownVersionRaw = HubFirmwareClient.Text(unknownDevice, "version_raw");
                var unknownVersionDisplay = string.IsNullOrEmpty(unknownVersionRaw)
                    ? unknownVersion
                    : $"{unknownVersion} ({unknownVersionRaw})";
                // Builds one line from the USB ids, platform code, protocol tail and current
                // version, so the unrecognized device can be reported; an empty tail is shown as
                // "—".
                var unrecognizedLine = $"{L("usb_detected_unrecognized")} {L("detail_usb_id")} {SafeDeviceField(unknownDevice, "vid")}:{SafeDeviceField(unknownDevice, "pid")} · {HubFirmwarePresentationPolicy.HardwareCodeLabel(unknownLang)} {unknownChipShown} · {L("detail_tail")} {(string.IsNullOrEmpty(unknownTail) ? "—" : unknownTail)} · {L("simple_current")} {unknownVersionDisplay}";
                connectStack.Children.Add(ConnectWarning(unrecognizedLine));
            }

            // 横幅式教学图：主机 → 线缆 → 设备数据口，下方三条要点
            var diagramRow = new Grid { ColumnSpacing = 12 };
            diagramRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            diagramRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            diagramRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var hostColumn = new StackPanel
            {
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            hostColumn.Children.Add(new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(12),
                Background = BrushArgb(35, 0x3B, 0x82, 0xF6),
                BorderBrush = BrushArgb(85, 0x3B, 0x82, 0xF6),
                BorderThickness = new Thickness(1),
                Child = new FontIcon
                {
                    Glyph = "\uE7F8",
                    FontSize = 22,
                    Foreground = BrushArgb(255, 0x60, 0xA5, 0xFA)
                }
            });
            hostColumn.Children.Add(new TextBlock
            {
                Text = L("diagram_host_win"),
                FontSize = 12,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center
            });
            Grid.SetColumn(hostColumn, 0);
            diagramRow.Children.Add(hostColumn);

            var cableColumn = new StackPanel
            {
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            // A two-pixel rounded bar drawn as the cable line, with its label pill stacked under
            // it in the same column.
            cableColumn.Children.Add(new Border
            {
                Height = 2,
                CornerRadius = new CornerRadius(1),
                Background = BrushArgb(90, 0x94, 0xA3, 0xB8),
                Margin = new Thickness(8, 0, 8, 0)
            });
            cableColumn.Children.Add(new Border
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(12, 4, 12, 4),
                CornerRadius = new CornerRadius(12),
                Background = BrushArgb(36, 0x3B, 0x82, 0xF6),
                BorderBrush = BrushArgb(85, 0x3B, 0x82, 0xF6),
                BorderThickness = new Thickness(1),
                Child = new TextBlock
                {
                    Text = L("diagram_cable"),
                    FontSize = 11.5,
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    Foreground = BrushArgb(255, 0x93, 0xC5, 0xFD)
                }
            });
            Grid.SetColumn(cableColumn, 1);
            diagramRow.Children.Add(cableColumn);

            var deviceColumn = new StackPanel
            {
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            deviceColumn.Children.Add(new Border
            {
                Width = 48,
                Height = 48,
                CornerRadius = new CornerRadius(12),
                Background = BrushArgb(35, 0x22, 0xC5, 0x5E),
                BorderBrush = BrushArgb(85, 0x22, 0xC5, 0x5E),
                BorderThickness = new Thickness(1),
                Child = new FontIcon
                {
                    Glyph = "\uE88E",
                    FontSize = 22,
                    Foreground = BrushArgb(255, 0x4A, 0xDE, 0x80)
                }
            });
            deviceColumn.Children.Add(new TextBlock
            {
                Text = L("diagram_device_port"),
                FontSize = 12,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center
            });
            Grid.SetColumn(deviceColumn, 2);
            diagramRow.Children.Add(deviceColumn);

            var diagramPanel = new StackPanel { Spacing = 10 };
            diagramPanel.Children.Add(diagramRow);
            diagramPanel.Children.Add(new TextBlock
            {
                Text = "ℹ " + L("diagram_caption"),
                FontSize = 11.5,
                Opacity = 0.68,
                TextWrapping = TextWrapping.Wrap
            });
            // Brushes come from application theme resources by key, so this card follows the
            // active theme instead of fixed ARGB values.
            connectStack.Children.Add(new Border
            {
                Padding = new Thickness(18, 14, 18, 14),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                Background = (Brush)Application.Current.Resources["SubtleFillColorSecondaryBrush"],
                Child = diagramPanel
            });

            // Three tips are added in this order: cable, single device, power.
            AddTip("\uECF0", Windows.UI.Color.FromArgb(255, 0x60, 0xA5, 0xFA),
                "guide_tip_cable_title", "guide_tip_cable_body");
            AddTip("\uE946", Windows.UI.Color.FromArgb(255, 0xC0, 0x84, 0xFC),
                "guide_tip_single_title", "guide_tip_single_body");
            AddTip("\uE945", Windows.UI.Color.FromArgb(255, 0xFB, 0x92, 0x3C),
                "guide_tip_power_title", "guide_tip_power_body");

            var connectHintLink = new HyperlinkButton
            {
                Content = HubFirmwarePresentationPolicy.FaqConnectHintLink(Helpers.L10n.GetCurrentLanguage()),
                Padding = new Thickness(0, 2, 0, 2),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // Opens the FAQ at the connect_troubleshoot topic.
            connectHintLink.Click += async (_, _) => await ShowFaqAsync("connect_troubleshoot");
            connectStack.Children.Add(connectHintLink);

            // The connection guide and the EDID card make up the whole body when no device card is
            // shown.
            GuidedPanel.Children.Add(new Border
            {
                Padding = new Thickness(18, 16, 18, 16),
                CornerRadius = new CornerRadius(12),
                BorderThickness = new Thickness(1),
                BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
                Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
                Child = connectStack
            });
            GuidedPanel.Children.Add(BuildDetectedDisplaysEdidCard());
        }

        // Added after whichever body was rendered, including the completion summary, whenever
        // recovery blocks this device.
        if (blocksCurrent)
        {
            var recheckCard = Card();
            recheckCard.Children.Add(new TextBlock
            {
                Text = L("recheck_device"),
                FontSize = 16,
                FontWeight = Microsoft.UI.Text.FontWeights.SemiBold
            });
            recheckCard.Children.Add(Text(L("recovery_replug_guide")));
            var recheckOpId = HubFirmwareClient.RecoveryRecheckOperationId(status);
            // The button needs a recheck operation id, a detected product and exactly one device.
            // The click reads the device id from devices[0] and uses the operation id and product
            // captured in this render, not those of a later status.
            if (!string.IsNullOrWhiteSpace(recheckOpId)
                && !string.IsNullOrEmpty(detectedProduct)
                && devices.Count == 1)
            {
                var recheck = new Button { Content = L("recheck_device") };
                // The guided recheck reports its own failures in the status text.
                recheck.Click += async (_, _) =>
                    await OnGuidedRecheckAsync(recheckOpId, HubFirmwareClient.Text(devices[0], "device_id"), detectedProduct);
                recheckCard.Children.Add(recheck);
            }
            GuidedPanel.Children.Add(recheckCard);
        }

        // Appended last, so in lab mode it follows every other section.
        if (_client.MappingLabMode)
        {
            GuidedPanel.Children.Add(Text(L("simple_lab_notice")));
        }
    }
}
