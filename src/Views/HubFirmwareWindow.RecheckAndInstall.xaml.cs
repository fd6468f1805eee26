/*
 * Runs the recovery recheck and the firmware install flows for this window. Both flows refuse to
 * start while another interaction or client request is running. Each sets the busy state, records
 * `_activePhase`, sends its worker requests through `_client`, and clears busy in `finally`.
 * Install sends "prepare", shows a confirmation dialog built from the returned plan, then sends
 * "execute" and reloads the history. After a recheck or an execute, `_hasFreshStatus` is set to
 * false, so a further install waits for a status refresh. Small helpers localize keys, sanitize
 * device fields, read release notes and copy JSON arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Devices.Enumeration;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using WinRT.Interop;

namespace SelvoNor.Views;
public sealed partial class HubFirmwareWindow : Window
{
    private void OnConfirmationChanged(object sender, RoutedEventArgs args)
    {
        // Busy state is only re-evaluated once the controls exist. It stays on while the client or
        // an interaction is still working.
        if (RecheckButton is not null) SetBusy(_client.IsBusy || _interaction);
    }
    private async void OnRecheck(object sender, RoutedEventArgs args)
    {
        var operationId = HubFirmwareClient.RecoveryRecheckOperationId(_status);
        // A recheck needs recovery mode, a confirmed observation, a non-blank operation id, no
        // running work and an open window.
        if (!_client.RecoveryRequired || !ObservationConfirmed || string.IsNullOrWhiteSpace(operationId) ||
            _interaction || _client.IsBusy || _closed) return;
        _interaction = true; SetBusy(true); _activePhase = "verify_device";
        try
        {
            // The device id is read from the first entry of the status "devices" array.
            var request = new Dictionary<string, object?>
            {
                ["operation_id"] = operationId, ["device_id"] = HubFirmwareClient.Text(Array(_status, "devices")[0], "device_id"),
                ["product_id"] = SelectedProduct, ["physical_model_confirmed"] = true
            };
            // The name of the risk flag depends on trial mode: "trial_risk_accepted" in trial
            // mode, "risk_accepted" otherwise.
            request[_client.TrialMode ? "trial_risk_accepted" : "risk_accepted"] = true;
            await _client.RequestAsync("verify_device", request);
            // Marks the status as stale, so `InstallAsync` returns early until the status is
            // refreshed.
            _hasFreshStatus = false;
            StatusText.Text = L("phase/version_confirmed");
        }
        catch (HubFirmwareException exception) { ShowError(exception); }
        catch (Exception exception) { Logger.Error("HubFirmware", exception, "Read-only recheck failed"); StatusText.Text = L("error"); }
        finally { _interaction = false; SetBusy(false); }
        // Runs after `finally` has cleared `_interaction`, so the refresh is not blocked. It is
        // skipped while recovery is still required.
        if (!_client.RecoveryRequired) await RefreshAsync();
    }
    private async Task InstallAsync(string deviceId, string releaseId, string action)
    {
        // During recovery only the "recover" action may run. Every action also needs a fresh
        // status and a confirmed selection.
        if (_interaction || _client.IsBusy || _closed || (_client.RecoveryRequired && action != "recover") || !_hasFreshStatus || !SelectionConfirmed) return;
        _interaction = true; SetBusy(true); _activePhase = "prepare";
        JsonElement request = default; JsonElement plan = default;
        try
        {
            // The two payloads differ only in the name of the risk flag.
            request = await _client.RequestAsync("prepare", _client.TrialMode
                ? new { device_id = deviceId, release_id = releaseId, action, product_id = SelectedProduct, physical_model_confirmed = true, trial_risk_accepted = true }
                : new { device_id = deviceId, release_id = releaseId, action, product_id = SelectedProduct, physical_model_confirmed = true, risk_accepted = true });
            plan = request.GetProperty("plan");
            var dialog = new ContentDialog { XamlRoot = Root.XamlRoot, RequestedTheme = Root.ActualTheme, Title = L("confirm_title"), PrimaryButtonText = L("confirm_install"), CloseButtonText = L("cancel"), DefaultButton = ContentDialogButton.Close };
            var content = new ScrollViewer { MaxHeight = 380 };
            // The body holds the confirmation text, the device name, "source → target" versions,
            // the localized release notes and then each warning on its own line.
            content.Content = Text(L("confirm_body") + "\n\n" + HubFirmwareClient.Text(plan, "device_name") + "\n" + HubFirmwareClient.Text(plan, "source_version") + " → " + HubFirmwareClient.Text(plan, "target_version") + "\n\n" + L("release_details") + "\n" + string.Join("\n", Notes(plan, "release_notes")) + "\n\n" + string.Join("\n", Array(plan, "warnings").Select(x => x.GetString())));
            dialog.Content = content;
            // Cancelling returns before execute; `finally` still clears the busy state.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            _activePhase = "execute";
            StatusText.Text = L("working") + "\n" + L("keep_connected");
            // The operation id comes from the plan, while the execute token comes from the top
            // level of the prepare response.
            var result = await _client.RequestAsync("execute", new { operation_id = HubFirmwareClient.Text(plan, "operation_id"), execute_token = HubFirmwareClient.Text(request, "execute_token"), confirmed = true });
            // A result that is not verified shows the recovery-required text instead.
            _activePhase = "verified"; StatusText.Text = HubFirmwareClient.IsVerified(result) ? L("verified") : L("recovery_required");
            _hasFreshStatus = false;
            RenderOperations(await _client.RequestAsync("history"));
        }
        catch (HubFirmwareException exception) { ShowError(exception); }
        catch (Exception exception) { Logger.Error("HubFirmware", exception, "Native interaction failed"); StatusText.Text = L("error"); }
        finally { _interaction = false; SetBusy(false); }
    }
    private static string SafeDeviceField(JsonElement device, string key)
    {
        // Drops control characters, keeps the first 128 characters, then trims. For example, "
        // Hub\n1  " becomes "Hub1".
        var sanitized = new string(HubFirmwareClient.Text(device, key).Where(character => !char.IsControl(character)).Take(128).ToArray()).Trim();
        return string.IsNullOrEmpty(sanitized) ? "—" : sanitized;
    }
    private void ShowError(HubFirmwareException error)
    {
        // The phase becomes "recovery_required" if the client entered recovery, and "failed"
        // otherwise.
        _activePhase = _client.RecoveryRequired ? "recovery_required" : "failed";
        Logger.Log("HubFirmware", "Worker result: " + error.Code);
        StatusText.Text = L(HubFirmwarePresentationPolicy.ErrorKey(error.Code));
    }
    private static string L(string key) => L10n.L("hub_firmware/" + key);
    private static IReadOnlyList<string> Notes(JsonElement root, string key)
    {
        var language = L10n.GetCurrentLanguage();
        // Falls back to "en" when no language is set. A missing property yields an empty list.
        var notes = root.TryGetProperty(key, out var value) ? HubFirmwarePresentationPolicy.ReleaseNotes(value, language ?? "en") : new List<string>();
        // An empty list is replaced by a single localized "notes_missing" line.
        return notes.Count > 0 ? notes : [L("notes_missing")];
    }
    /// <summary>
    /// Elements are cloned so they stay usable apart from their parent document. A non-object root,
    /// a missing key or a non-array value gives an empty list.
    /// </summary>
    private static List<JsonElement> Array(JsonElement root, string key) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Select(x => x.Clone()).ToList() : new();
    private static TextBlock Text(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
}
