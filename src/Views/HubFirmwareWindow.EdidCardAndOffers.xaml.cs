/*
 * Builds the hub firmware window's detected-displays EDID card from cached display diagnostics,
 * keeps the window's controls in step with a busy flag, and screens an offer tile's click before
 * starting an install. The card reads the `edid_blocks` array of `_cachedDisplayEdidDiag`, sorts
 * each block by its connection role, and renders one row per block. The card also edits
 * `_userDisplayModelNote`, which persists across rebuilds because the text box starts from it.
 * `SetBusy` and the two recursive button walkers share the same enable rules for offer buttons
 * (tagged `OfferAction`) and guided buttons (tagged `GuidedOfferAction`). `LF` and `ActionKey`
 * turn keys and actions into localized text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.UI;
using Microsoft.Win32;

namespace SelvoNor.Views
{
public sealed partial class HubFirmwareWindow : Window {
/// <summary>
/// Splits the cached EDID blocks into live external, live built-in and cached groups. It shows at
/// most 4, 2 and 8 rows of them, with the cached rows in a collapsed expander. It then adds a
/// model-note box with quick-fill buttons and returns everything inside a themed card border.
/// </summary>
private UIElement BuildDetectedDisplaysEdidCard() {
    // Renders one EDID block as a three-row panel; each field falls back to a default only when
    // its key is absent or null.
    UIElement BuildEdidRow(JsonObject obj, string roleBadge, Color roleBg, Color roleFg) {
        string pnp = (obj["pnp_manufacturer"]?.ToString()) ?? "???";
        string mfrName = (obj["manufacturer_name"]?.ToString()) ?? ("Unknown (" + pnp + ")");
        // Without an explicit `pnp_db_matched` flag, the match is inferred from the name. A
        // missing `manufacturer_name` becomes "Unknown (ABC)" for PnP "ABC", which starts with
        // "Unknown" and so counts as unmatched.
        bool dbMatched = (obj["pnp_db_matched"]?.GetValue<bool>())
                         ?? !mfrName.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase);
        string productCodeHex = (obj["product_code_hex"]?.ToString()) ?? "—";
        int byteLength = (obj["byte_length"]?.GetValue<int>()) ?? 0;
        string monitorName = (obj["monitor_name"]?.ToString()) ?? "";
        int mfgYear = (obj["manufacture_year"]?.GetValue<int>()) ?? 0;
        string preferredTiming = (obj["preferred_timing"]?.ToString()) ?? "";
        string outputTech = (obj["output_technology"]?.ToString()) ?? "";
        // Defaulting to "standard" means a block with no preset gets the standard badge unless it
        // is flagged as chip default.
        string recommendedPreset = (obj["recommended_preset"]?.ToString()) ?? "standard";
        int tmds14 = (obj["hdmi14_max_tmds_mhz"]?.GetValue<int>()) ?? 0;
        int tmds20 = (obj["hdmi20_max_tmds_mhz"]?.GetValue<int>()) ?? 0;
        bool hdr = (obj["cea_has_hdr_static_metadata"]?.GetValue<bool>()) ?? false;
        bool audio = (obj["cea_has_audio_block"]?.GetValue<bool>()) ?? false;

        StackPanel inner = new StackPanel { Spacing = 5 };

        // 行 1：角色徽章 + 厂商/型号 + 预设徽章
        Grid rowBadge = new Grid { ColumnSpacing = 6 };
        // Three columns: auto-sized role badge, a star column so the header text wraps, and an
        // auto-sized preset badge on the right.
        rowBadge.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        rowBadge.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        rowBadge.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        Border roleBadgeElem = PillBadge(roleBadge, roleBg, roleFg);
        rowBadge.Children.Add(roleBadgeElem);

        // For example, manufacturer "M", no monitor name, PnP "ABC", year 2019 and tech "LCD"
        // gives "M (ABC) · 2019 [LCD]".
        string headerText = string.IsNullOrEmpty(monitorName)
            ? (mfrName + " (" + pnp + ")")
            : (mfrName + " · " + monitorName);
        // Years of 1990 or earlier, including the 0 default, are left off the header.
        if (mfgYear > 1990) {
            headerText += $" · {mfgYear}";
        }
        // Output technology strings starting with "Historical" are kept out of the header.
        if (!string.IsNullOrEmpty(outputTech) && !outputTech.StartsWith("Historical", StringComparison.OrdinalIgnoreCase)) {
            headerText += " [" + outputTech + "]";
        }
        TextBlock tbMfr = new TextBlock {
            Text = headerText,
            FontSize = 12.5,
            FontWeight = FontWeights.Medium,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(tbMfr, 1);
        rowBadge.Children.Add(tbMfr);

        // Chip default is chosen when any one of three things holds: the explicit flag, the preset
        // "chip_default_fallback", or PnP "RGT" with product code "5211". The last two checks
        // ignore case.
        bool chipDefault = (obj["is_chip_default_edid"]?.GetValue<bool>()) == true
                           || string.Equals(recommendedPreset, "chip_default_fallback", StringComparison.Ordinal)
                           || (string.Equals(pnp, "RGT", StringComparison.OrdinalIgnoreCase)
                               && string.Equals(productCodeHex, "5211", StringComparison.OrdinalIgnoreCase));

        // Badge precedence is chip default first, then "safe_sdr8", and any other preset shows as
        // standard.
        Border presetBadge = chipDefault
            ? PillBadge(L("edid_preset_chip_default"),
                Color.FromArgb(0x2C, 0x14, 0xB8, 0xA6),
                Color.FromArgb(0xFF, 0x5E, 0xEA, 0xD4))
            : (recommendedPreset == "safe_sdr8"
                ? PillBadge(L("edid_preset_safe"),
                    Color.FromArgb(0x2C, 0xF5, 0x9E, 0x0B),
                    Color.FromArgb(0xFF, 0xFD, 0xE0, 0x47))
                : PillBadge(L("edid_preset_standard"),
                    Color.FromArgb(0x28, 0x22, 0xC5, 0x5E),
                    Color.FromArgb(0xFF, 0x86, 0xEF, 0xAC)));
        Grid.SetColumn(presetBadge, 2);
        rowBadge.Children.Add(presetBadge);
        inner.Children.Add(rowBadge);

        // 行 2：关键技术数据（小字）
        List<string> keyDataItems = new List<string> { "PnP " + pnp, "0x" + productCodeHex, $"{byteLength}B" };
        if (!string.IsNullOrEmpty(monitorName)) {
            keyDataItems.Add(monitorName);
        }
        if (!string.IsNullOrEmpty(preferredTiming)) {
            keyDataItems.Add(preferredTiming);
        }
        // Only one TMDS limit is shown: HDMI 2.0 when it is non-zero, otherwise HDMI 1.4 when that
        // is non-zero, otherwise neither.
        if (tmds20 > 0) {
            keyDataItems.Add($"HDMI 2.0 {tmds20}MHz");
        } else if (tmds14 > 0) {
            keyDataItems.Add($"HDMI 1.4 {tmds14}MHz");
        }
        if (hdr) { keyDataItems.Add("HDR10"); }
        if (audio) { keyDataItems.Add("Audio"); }

        StackPanel techPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        techPanel.Children.Add(PillBadge(L("edid_tag_raw"),
            Color.FromArgb(0x2A, 0xA8, 0x55, 0xF7),
            Color.FromArgb(0xFF, 0xD8, 0xB4, 0xFE)));
        techPanel.Children.Add(new TextBlock {
            Text = string.Join(" · ", keyDataItems),
            FontSize = 11,

            Opacity = 0.78,
                VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        });
        inner.Children.Add(techPanel);

        // 行 3：数据库匹配状态
        StackPanel dbPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        dbPanel.Children.Add(PillBadge(L("edid_tag_db"),
            Color.FromArgb(0x2A, 0x3B, 0x82, 0xF6),
            Color.FromArgb(0xFF, 0x93, 0xC5, 0xFD)));
        // The matched text gets both the PnP code and the manufacturer name; the unmatched text
        // gets only the PnP code.
        string dbLine = dbMatched
            ? LF("edid_db_matched", pnp, mfrName)
            : LF("edid_db_unmatched", pnp);
        dbPanel.Children.Add(new TextBlock {
            Text = dbLine,
            FontSize = 11,

            Opacity = 0.72,
                VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        });
        inner.Children.Add(dbPanel);

        // The chip-default notice appears only on rows that received the chip-default badge.
        if (chipDefault) {
            inner.Children.Add(new TextBlock {
                Text = L("edid_chip_default_notice"),
                FontSize = 11,

                Foreground = BrushArgb(255, 94, 234, 212),
                TextWrapping = TextWrapping.Wrap
            });
        }

        return new Border {
            Padding = new Thickness(10, 8, 10, 8),
            CornerRadius = new CornerRadius(8),
            Background = BrushArgb(18, 255, 255, 255),
            Child = inner
        };
    }

    StackPanel outer = new StackPanel { Spacing = 8 };

    // 标题：title + badge
    Grid titleRow = new Grid { ColumnSpacing = 8 };
    titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
    titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    titleRow.Children.Add(new TextBlock {
        Text = "🖥 " + L("edid_card_title"),
        FontSize = 13.5,
        FontWeight = FontWeights.SemiBold
    });
    Border badge = PillBadge(L("edid_card_badge"),
        Color.FromArgb(0x28, 0x3B, 0x82, 0xF6),
        Color.FromArgb(0xFF, 0x93, 0xC5, 0xFD));
    Grid.SetColumn(badge, 1);
    titleRow.Children.Add(badge);
    outer.Children.Add(titleRow);

    // 拆分数据：live external / builtin / cached
    List<JsonObject> liveExternal = new List<JsonObject>();
    List<JsonObject> liveBuiltin = new List<JsonObject>();
    List<JsonObject> cached = new List<JsonObject>();
    try {
        // A null diagnostic, a missing array, or a parse failure caught below leaves all three
        // lists empty. The card then shows a zero count and the empty-state text.
        JsonNode? diag = _cachedDisplayEdidDiag;
        if (diag != null) {
            if (diag["edid_blocks"] is JsonArray blocks) {
                foreach (JsonNode? b in blocks) {
                    if (b is not JsonObject o) { continue; }
                    string role = (o["connection_role"]?.ToString()) ?? "historical_cached";
                    if (role == "active_external") { liveExternal.Add(o); }
                    else if (role == "active_builtin") { liveBuiltin.Add(o); }
                    else { cached.Add(o); }
                }
            }
        }
    } catch {
        // ignore parse failures
    }

    // The header count is the full number of live external blocks, even though only four are
    // rendered; six blocks show "6" above four rows.
    outer.Children.Add(new TextBlock {
        Text = "🟢 " + LF("edid_live_external_header", liveExternal.Count),
        FontSize = 12,
        FontWeight = FontWeights.SemiBold
    });
    if (liveExternal.Count == 0) {
        outer.Children.Add(new TextBlock {
            Text = L("edid_live_external_empty"),
            FontSize = 11.5,

            Opacity = 0.68,
                TextWrapping = TextWrapping.Wrap
        });
    } else {
        // 限制展示 4 项
        foreach (JsonObject row in liveExternal.Take(4)) {
            outer.Children.Add(BuildEdidRow(row, L("edid_role_live"),
                Color.FromArgb(0x28, 0x22, 0xC5, 0x5E),
                Color.FromArgb(0xFF, 0x86, 0xEF, 0xAC)));
        }
    }

    if (liveBuiltin.Count > 0) {
        outer.Children.Add(new TextBlock {
            Text = "💻 " + L("edid_builtin_header"),
            FontSize = 12,

            Opacity = 0.75,
                FontWeight = FontWeights.SemiBold
        });
        // Built-in displays get a header only when present and are capped at two rows.
        foreach (JsonObject row in liveBuiltin.Take(2)) {
            outer.Children.Add(BuildEdidRow(row, L("edid_role_builtin"),
                Color.FromArgb(0x23, 0x94, 0xA3, 0xB8),
                Color.FromArgb(0xFF, 0xCB, 0xD5, 0xE1)));
        }
    }

    // The expander header shows the full cached count while rendering at most eight rows, and it
    // starts collapsed.
    if (cached.Count > 0) {
        StackPanel cachedInner = new StackPanel { Spacing = 6 };
        foreach (JsonObject row in cached.Take(8)) {
            cachedInner.Children.Add(BuildEdidRow(row, L("edid_role_cached"),
                Color.FromArgb(0x1E, 0x94, 0xA3, 0xB8),
                Color.FromArgb(0xFF, 0x94, 0xA3, 0xB8)));
        }

        Expander cachedExpander = new Expander {
            Header = "🕒 " + LF("edid_cached_header", cached.Count),
            IsExpanded = false,

            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Content = cachedInner
        };
        outer.Children.Add(cachedExpander);
    }

    // 用户确认输入框
    TextBox confirmBox = new TextBox {
        Header = L("edid_confirm_label"),
        PlaceholderText = L("edid_confirm_placeholder"),
        Text = _userDisplayModelNote,
        FontSize = 12
    };
    // Every edit writes back to `_userDisplayModelNote`, so a rebuilt card reopens with the same
    // note.
    confirmBox.TextChanged += (_, _) => { _userDisplayModelNote = confirmBox.Text ?? string.Empty; };
    outer.Children.Add(confirmBox);

    // 快速填写：live external 的前几条
    if (liveExternal.Count > 0) {
        // Offers up to three one-click fills built from the live external blocks.
        StackPanel quick = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        quick.Children.Add(new TextBlock {
            Text = L("edid_quick_fill"),
            FontSize = 11.5,

            Opacity = 0.7,
                VerticalAlignment = VerticalAlignment.Center
        });
        foreach (JsonObject row in liveExternal.Take(3)) {
            string mfr = (row["manufacturer_name"]?.ToString()) ?? "";
            string mn = (row["monitor_name"]?.ToString()) ?? "";
            string pnp = (row["pnp_manufacturer"]?.ToString()) ?? "";
            // The label uses a plain space instead of "·" and omits year and technology. For
            // example, "M" with monitor "X1" becomes "M X1".
            string label = string.IsNullOrEmpty(mn) ? (mfr + " (" + pnp + ")") : (mfr + " " + mn);
            Button fillButton = new Button {
                Content = label,
                FontSize = 11.5,
                Padding = new Thickness(8, 3, 8, 3)
            };
            // Setting the box text also raises TextChanged, which writes the same label to the
            // field again.
            fillButton.Click += (_, _) => {
                _userDisplayModelNote = label;
                confirmBox.Text = label;
            };
            quick.Children.Add(fillButton);
        }
        outer.Children.Add(quick);
    }

    outer.Children.Add(new TextBlock {
        Text = L("edid_footer_note"),
        FontSize = 11.5,

        Opacity = 0.68,
            TextWrapping = TextWrapping.Wrap
    });

    // Card stroke and background come from application theme resources looked up by key.
    return new Border {
        Padding = new Thickness(14, 12, 14, 12),
        CornerRadius = new CornerRadius(12),
        BorderThickness = new Thickness(1),
        BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
        Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
        Child = outer
    };
}
/// <summary>
/// Does nothing once the window is closed. Otherwise it toggles every interactive control and the
/// progress display for the busy state.
/// </summary>
private void SetBusy(bool busy) {
        if (_closed) { return; }
    RefreshButton.IsEnabled = !busy;
    ExportButton.IsEnabled = !busy;
    SendFeedbackButton.IsEnabled = !busy;
    DevicesPanel.IsHitTestVisible = !busy;
    GuidedPanel.IsHitTestVisible = !busy;
    SetThreadExecutionState(busy ? unchecked((uint)-2147483647) : unchecked((uint)-2147483648));
        ProductPicker.IsEnabled = !busy;
    PhysicalConfirmation.IsEnabled = !busy;
    RiskConfirmation.IsEnabled = !busy;
        // Recheck needs all four: not busy, recovery required, observation confirmed, and a
        // non-blank recheck operation id in the current status.
        RecheckButton.IsEnabled = !busy
            && _client.RecoveryRequired
            && ObservationConfirmed
            && !string.IsNullOrWhiteSpace(HubFirmwareClient.RecoveryRecheckOperationId(_status));
    // Only direct StackPanel children of `DevicesPanel` are walked; inside each one, the search
    // recurses through the whole visual subtree.
    foreach (StackPanel item in DevicesPanel.Children.OfType<StackPanel>())
        SetOfferButtons(item, !busy, _client.RecoveryRequired);
    // Guided buttons are blocked when recovery applies to the currently detected product, not just
    // when recovery is required anywhere.
    bool detectedBlocked = RecoveryBlocksCurrentDevice(_status, HubFirmwareClient.DetectedProductId(_status));
    SetGuidedButtons(GuidedPanel, !busy, detectedBlocked);
    Progress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
    Progress.IsIndeterminate = busy;
    // The banner stays visible when idle if a status message is still set.
    StatusBanner.Visibility = busy || !string.IsNullOrWhiteSpace(StatusText.Text) ? Visibility.Visible : Visibility.Collapsed;
}

/// <summary>
/// Clicks are ignored during another interaction, while the client is busy, after close, or during
/// recovery for any action other than "recover".
/// </summary>
private async Task OnOfferSelectedAsync(OfferAction offer) {
        if (_interaction || _client.IsBusy || _closed || (_client.RecoveryRequired && offer.Action != "recover")) { return; }
        // Each blocker code is mapped to its localized message, and duplicates are removed after
        // mapping, so two codes with the same text show it once. With no blockers, a generic
        // unavailable message is shown.
        if (!offer.Available) {
            StatusText.Text = offer.Blockers.Length > 0
                ? string.Join("\n", offer.Blockers.Select(
                    code => L(HubFirmwarePresentationPolicy.ErrorKey(code))).Distinct())
                : L("unavailable");
        return;
    }
        // Recheck the current product catalog, not the catalog seen
        // when the tile was first rendered.
        if (!SelectionConfirmed || !Array(_status, "releases").Any(release =>
            HubFirmwareClient.Text(release, "release_id") == offer.ReleaseId
                && HubFirmwareClient.Text(release, "product_id") == SelectedProduct)) {
            // Reached when the selection is unconfirmed or no current release matches both the
            // offer's release id and the selected product.
            StatusText.Text = L("select_supported_model"); return;
        }
        // Installs with the device, release and action carried by the tile.
        await InstallAsync(offer.DeviceId, offer.ReleaseId, offer.Action);
}

/// <summary>
/// Depth-first walk of the visual tree that enables or disables each button tagged with an
/// `OfferAction`. During recovery only "recover" buttons can be enabled; buttons with other tags
/// are left untouched.
/// </summary>
private static void SetOfferButtons(DependencyObject root, bool enabled, bool recoveryRequired) {
    if (root is Button button && button.Tag is OfferAction offer) {
        button.IsEnabled = enabled && (!recoveryRequired || offer.Action == "recover");
    }
    int count = VisualTreeHelper.GetChildrenCount(root);
    for (int index = 0; index < count; index++)
        SetOfferButtons(VisualTreeHelper.GetChild(root, index), enabled, recoveryRequired);
}

/// <summary>
/// Same walk for buttons tagged with `GuidedOfferAction`, which are disabled outright while
/// recovery blocks the device.
/// </summary>
private static void SetGuidedButtons(DependencyObject root, bool enabled, bool recoveryRequired) {
    if (root is Button button && button.Tag is GuidedOfferAction) {
        button.IsEnabled = enabled && !recoveryRequired;
    }
    int count = VisualTreeHelper.GetChildrenCount(root);
    for (int index = 0; index < count; index++)
        SetGuidedButtons(VisualTreeHelper.GetChild(root, index), enabled, recoveryRequired);
}

/// <summary>
/// Any action not listed, including "upgrade" itself, falls through to the "upgrade" key.
/// </summary>
private static string ActionKey(string action) => action switch {
    "downgrade" => "downgrade",
    "brand" => "oem_apply",
    "restore" => "oem_restore",
    "recover" => "recover",
    _ => "upgrade"
};
/// <summary>
/// Fills the localized template with the current culture. If formatting throws, the raw template is
/// returned; for example, "{0} of {1}" with one argument comes back unformatted.
/// </summary>
private static string LF(string key, params object[] args) {
    string template = L(key);
    try { return string.Format(CultureInfo.CurrentCulture, template, args); }
    catch { return template; }
}
/// <summary>
/// Returns a new, empty StackPanel styled with the card style from the window root's resources.
/// </summary>
private StackPanel Card() => new() {
    Style = (Style)Root.Resources["HubFirmwareCardStyle"]
};
}
}
