/*
 * Runs three user actions for the firmware window: a confirmed guided update, a help report, and
 * the legal disclaimer. The guided update shows a risk dialog and checks the hardware identity key
 * before and after it. It then sends "prepare", checks the returned plan against what the user
 * confirmed, sends "execute" with the plan's operation id and token, and reloads "history". The
 * shared _interaction flag and SetBusy bracket the work, so other handlers that check _interaction
 * or _client.IsBusy return early. The operation id saved here is reused by the feedback report.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Views;

public sealed partial class HubFirmwareWindow
{
    private async Task StartGuidedUpdateAsync(GuidedOfferAction action, string spec, string specDisplay)
    {
        // Returns without any message when another interaction or client request is running, the
        // window is closed, recovery blocks this product, or no fresh status has been loaded.
        if (_interaction || _client.IsBusy || _closed || RecoveryBlocksCurrentDevice(_status, action.ProductId) || !_hasFreshStatus) return;
        // An empty key is refused as well, so the later identity check can compare directly
        // without a null test.
        if (string.IsNullOrEmpty(action.IdentityKey) || action.IdentityKey != HubFirmwareClient.HardwareIdentityKey(_status))
        {
            StatusText.Text = L("simple_device_changed");
            return;
        }
        // The checkbox is the only control that enables the Start button; the dialog opens with
        // Close as default and Primary disabled.
        var risk = new CheckBox { Content = Text(L("simple_risk_accept")) };
        var risks = new StackPanel { Spacing = 10 };
        risks.Children.Add(Text(GuidedSpecTitle(spec, specDisplay)));
        risks.Children.Add(Text($"{action.SourceVersion} → {action.TargetVersion}"));
        risks.Children.Add(Text(action.ReleaseName));
        risks.Children.Add(Text(L("simple_recheck_notice")));
        risks.Children.Add(Text(L("simple_keep_connected")));
        if (_client.MappingLabMode) risks.Children.Add(Text(L("simple_lab_notice")));
        risks.Children.Add(risk);
        var dialog = new ContentDialog
        {
            XamlRoot = Root.XamlRoot,
            RequestedTheme = Root.ActualTheme,
            Title = L("simple_confirm_title"),
            PrimaryButtonText = L("simple_start"),
            CloseButtonText = L("cancel"),
            DefaultButton = ContentDialogButton.Close,
            IsPrimaryButtonEnabled = false,
            Content = new ScrollViewer { MaxHeight = 400, Content = risks },
        };
        risk.Checked += (_, _) => dialog.IsPrimaryButtonEnabled = true;
        risk.Unchecked += (_, _) => dialog.IsPrimaryButtonEnabled = false;
        // P-HUB17: cap the dialog to the host window's height so a large localized
        // body cannot overflow the XamlRoot and hide the primary action button
        // on small logical screens.
        DialogSizer.FitContentToViewport(dialog);
        // The result is checked as well as the checkbox, so Start counts only while the box is
        // ticked.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary || risk.IsChecked != true) return;
        // Compared again after the dialog's await, against whatever _status holds now, so a device
        // swap seen while the dialog was open stops the update.
        if (action.IdentityKey != HubFirmwareClient.HardwareIdentityKey(_status))
        {
            StatusText.Text = L("simple_device_changed");
            return;
        }
        // Set only after confirmation; from here the finally block is what clears it, including on
        // the early return below.
        _interaction = true;
        SetBusy(true);
        _activePhase = "prepare";
        try
        {
            var prepareArgs = HubFirmwareClient.BuildAutomaticPrepareRequest(
                action.DeviceId, action.ReleaseId, action.ProductId, action.Action, _client.TrialMode, action.IdentityKey);
            // ConfigureAwait(true) resumes on the UI thread, which the StatusText writes that
            // follow require.
            var prepared = await _client.RequestAsync("prepare", prepareArgs).ConfigureAwait(true);
            var plan = prepared.GetProperty("plan");
            // A plan for a different product, version pair or action is abandoned before execute.
            // Returning here also skips the refresh at the end of the method.
            if (!HubFirmwareClient.PlanMatchesConfirmation(plan, action.ProductId, action.SourceVersion, action.TargetVersion, action.Action))
            {
                StatusText.Text = L("simple_device_changed");
                return;
            }
            _activePhase = "execute";
            // Kept so OnSendFeedback can report this operation rather than the first one in the
            // status snapshot.
            _lastOperationId = HubFirmwareClient.Text(plan, "operation_id");
            StatusText.Text = L("working") + "\n" + L("keep_connected");
            // The execute call pairs the plan's operation_id with the execute_token from the
            // prepare response.
            var executed = await _client.RequestAsync("execute", new { operation_id = HubFirmwareClient.Text(plan, "operation_id"), execute_token = HubFirmwareClient.Text(prepared, "execute_token"), confirm = true }).ConfigureAwait(true);
            _activePhase = "verified";
            // Any result that IsVerified rejects is shown as requiring recovery; _completedVersion
            // changes only on success.
            if (HubFirmwareClient.IsVerified(executed))
            {
                _completedVersion = action.TargetVersion;
                StatusText.Text = L("verified");
            }
            else StatusText.Text = L("recovery_required");
            // History is reloaded after both outcomes, so the operations list shows the result
            // just produced.
            var history = await _client.RequestAsync("history", null).ConfigureAwait(true);
            RenderOperations(history);
        }
        catch (HubFirmwareException ex)
        {
            ShowError(ex);
        }
        catch (Exception ex)
        {
            Logger.Error("HubFirmware", ex, "Guided firmware update failed");
            StatusText.Text = L("error");
        }
        finally
        {
            _interaction = false;
            SetBusy(false);
        }
        // Runs after success or a caught exception, but not when the client reports that recovery
        // is required.
        if (!_client.RecoveryRequired) await RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Builds a plain-text report from the cached status and client modes, with no new request, and
    /// passes it to the help dialog.
    /// </summary>
    private async void OnSendFeedback(object sender, RoutedEventArgs e)
    {
        if (_interaction || _client.IsBusy || _closed || Content?.XamlRoot is null) return;
        var report = new StringBuilder();
        // Prefer the operation this window last started; otherwise fall back to the
        // first operation listed in the current status snapshot.
        var operationId = _lastOperationId;
        if (string.IsNullOrEmpty(operationId))
        {
            // On an empty array FirstOrDefault gives a default JsonElement whose ValueKind is
            // Undefined, so the object check covers that case.
            var first = Array(_status, "operations").FirstOrDefault();
            if (first.ValueKind == JsonValueKind.Object)
                operationId = HubFirmwareClient.Text(first, "operation_id");
        }
        if (!string.IsNullOrEmpty(operationId))
        {
            // Only the first 8 characters are shown, upper-cased; for example, "a1b2c3d4e5f6"
            // becomes "A1B2C3D4".
            var shortId = operationId.Length > 8
                ? operationId[..8].ToUpperInvariant()
                : operationId.ToUpperInvariant();
            report.AppendLine($"Update ID: {shortId}");
        }
        var device = Array(_status, "devices").FirstOrDefault();
        if (device.ValueKind == JsonValueKind.Object)
        {
            // Surface the hardware platform as a troubleshooting aid, derived from the
            // reported chip with the detected specification as a fallback.
            var protocolTail = HubFirmwareClient.Text(device, "protocol_tail_hex");
            // The tail part is left out entirely when the device reports no protocol_tail_hex.
            var protocolSuffix = string.IsNullOrEmpty(protocolTail) ? "" : $" tail={protocolTail}";
            var platform = HubFirmwarePresentationPolicy.HardwarePlatformCode(
                HubFirmwareClient.Text(device, "chip"), HubFirmwareClient.DetectedSpecification(_status));
            var platformText = string.IsNullOrEmpty(platform) ? "Unknown" : platform;
            report.AppendLine($"Device: {SafeDeviceField(device, "vid")}:{SafeDeviceField(device, "pid")} {platformText} {HubFirmwareClient.Text(device, "firmware_version")} ({HubFirmwareClient.Text(device, "version_raw")}){protocolSuffix}");
        }
        // The first true flag wins, so a client in both OEM and trial mode is reported as "oem".
        var mode = _client.MappingLabMode ? "mapping_lab" : _client.OemMode ? "oem" : _client.TrialMode ? "trial" : "production";
        // A status that is not an object, or has no catalog, gives "unavailable" with an empty
        // error and blocker. An empty state is also shown as "unavailable" below.
        var catalog = _status.ValueKind == JsonValueKind.Object && _status.TryGetProperty("catalog", out var catalogElement)
            ? HubFirmwareClient.Text(catalogElement, "state")
            : "unavailable";
        var catalogError = _status.ValueKind == JsonValueKind.Object && _status.TryGetProperty("catalog", out var catalogErrorElement)
            ? HubFirmwareClient.Text(catalogErrorElement, "error_code")
            : "";
        var catalogBlocker = _status.ValueKind == JsonValueKind.Object && _status.TryGetProperty("catalog", out var catalogWriteElement)
            ? HubFirmwareClient.Text(catalogWriteElement, "write_blocker")
            : "";
        // For example, state "stale" with error_code "timeout" and no blocker gives "Catalog:
        // stale (timeout)".
        report.AppendLine($"Mode: {mode} | Catalog: {(string.IsNullOrEmpty(catalog) ? "unavailable" : catalog)}{(string.IsNullOrEmpty(catalogError) ? "" : $" ({catalogError})")}{(string.IsNullOrEmpty(catalogBlocker) ? "" : $" blocker={catalogBlocker}")}");
        var userDisplay = (_userDisplayModelNote ?? string.Empty).Trim();
        if (!string.IsNullOrEmpty(userDisplay))
            report.AppendLine($"Target Display (user confirmed): {userDisplay}");
        _ = await new GetHelpDialog(null, Content.XamlRoot, "firmware-update", report.ToString()).ShowAsync();
    }

    /// <summary>
    /// The language is read once so the title follows the current language; the body text comes
    /// from the window's own L lookup.
    /// </summary>
    private async void Disclaimer_Click(object sender, RoutedEventArgs e)
    {
        if (_closed || Root.XamlRoot is null) return;
        var lang = L10n.GetCurrentLanguage();
        var dialog = new ContentDialog
        {
            XamlRoot = Root.XamlRoot,
            RequestedTheme = Root.ActualTheme,
            Title = HubFirmwarePresentationPolicy.DisclaimerAction(lang),
            CloseButtonText = L10n.L("common/close"),
            DefaultButton = ContentDialogButton.Close,
            Content = new ScrollViewer
            {
                MaxHeight = 320,
                Content = Text(L("legal_disclaimer")),
            },
        };
        // Beyond the fixed 320 height cap, the dialog is also shrunk to fit the host window.
        DialogSizer.FitContentToViewport(dialog);
        _ = await dialog.ShowAsync();
    }
}
