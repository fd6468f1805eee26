/*
 * Shows the hub firmware product catalog and operation history from a JSON status element, and
 * runs a guided read-only recheck while recovery is required. The render methods, the product
 * selection handler and the recheck share window state: `_status`, `_productsJson`,
 * `_deviceBinding`, `_interaction` and `_hasFreshStatus`. Both confirmation checkboxes are cleared
 * whenever the device list, the catalog or the selected product changes. A recheck marks the held
 * status as stale, so a product switch does not re-render it until new status arrives.
 */
namespace SelvoNor.Views;

using System;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using WinRT.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SelvoNor.CoreLogic;
public sealed partial class HubFirmwareWindow : Window
{
    private async Task OnGuidedRecheckAsync(string operationId, string deviceId, string productId)
    {
        // Returns unless the client reports that recovery is required, no other interaction or
        // client work is running, and the window is still open.
        if (!_client.RecoveryRequired || _interaction || _client.IsBusy || _closed) return;
        // `_interaction` is set before the first await, so a second click returns at the guard
        // until `finally` clears it.
        _interaction = true; SetBusy(true); _activePhase = "verify_device";
        try
        {
            var payload = new Dictionary<string, object?> { ["operation_id"] = operationId, ["device_id"] = deviceId, ["product_id"] = productId };
            // The acceptance key depends on trial mode; in trial mode the payload carries
            // `trial_risk_accepted = true` instead of `risk_accepted`.
            payload[_client.TrialMode ? "trial_risk_accepted" : "risk_accepted"] = true;
            var response = await _client.RequestAsync("verify_device", payload);
            // Marks `_status` as stale, so `OnProductChanged` skips re-rendering it until new
            // status arrives.
            _hasFreshStatus = false;
            // Counts as reached only when `resolution.target_reached` is the JSON literal true; a
            // missing property or the string "true" counts as unchanged.
            var reached = response.TryGetProperty("resolution", out var resolution) &&
                resolution.TryGetProperty("target_reached", out var reachedValue) && reachedValue.ValueKind == JsonValueKind.True;
            // A null version string is stored as empty.
            if (reached && resolution.TryGetProperty("version", out var resolvedVersion))
                _completedVersion = resolvedVersion.GetString() ?? "";
            StatusText.Text = L(reached ? "recovery_target_reached" : "recovery_source_unchanged");
        }
        catch (HubFirmwareException ex) { ShowError(ex); }
        catch (Exception ex) { SelvoNor.Helpers.Logger.Error("HubFirmware", ex, "Guided read-only recheck failed"); StatusText.Text = L("error"); }
        finally { _interaction = false; SetBusy(false); }
        // Runs after `finally`, even when the request threw, and refreshes only once the client no
        // longer reports recovery as required.
        if (!_client.RecoveryRequired) await RefreshAsync();
    }
    private void RenderProducts(JsonElement status)
    {
        var products = Array(status, "products");
        ProductPanel.Visibility = products.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Device ids are joined in order, so devices A and B give "A|B"; any change in the set or
        // its order clears both confirmations.
        string deviceBinding = string.Join("|", Array(status, "devices").Select(d => HubFirmwareClient.Text(d, "device_id")));
        if (_deviceBinding != deviceBinding)
        {
            _deviceBinding = deviceBinding;
            PhysicalConfirmation.IsChecked = false;
            RiskConfirmation.IsChecked = false;
        }
        // Products are compared by their raw JSON text, so a whitespace or property-order
        // difference also counts as a new catalog.
        string json = string.Join("\n", products.Select(p => p.GetRawText()));
        // Preserve the operator's observation when a fresh status refresh returns
        // an identical product catalog. Unrelated ready/progress frames must not
        // erase a partially entered recovery choice.
        if (_productsJson != json)
        {
            _productsJson = json;
            ProductPicker.Items.Clear();
            foreach (var product in products)
                ProductPicker.Items.Add(new ComboBoxItem { Content = HubFirmwareClient.Text(product, "name"),
                    Tag = HubFirmwareClient.Text(product, "product_id") });
            if (products.Count == 1) ProductPicker.SelectedIndex = 0;
            PhysicalConfirmation.IsChecked = false;
            RiskConfirmation.IsChecked = false;
        }
        // Updated on every render, whether or not the catalog changed.
        RecheckButton.Visibility = _client.RecoveryRequired ? Visibility.Visible : Visibility.Collapsed;
    }
    private void RenderOperations(JsonElement status)
    {
        // Cards are rebuilt from scratch on each render.
        OperationsPanel.Children.Clear();
        foreach (var operation in Array(status, "operations"))
        {
            var card = Card();
            card.Children.Add(Text(HubFirmwareClient.Text(operation, "started_at") + " · " + HubFirmwareClient.Text(operation, "device_name")));
            card.Children.Add(Text(HubFirmwareClient.Text(operation, "source_version") + " → " + HubFirmwareClient.Text(operation, "target_version")));
            card.Children.Add(Text(L(HubFirmwarePresentationPolicy.PhaseLabelKey(HubFirmwareClient.Text(operation, "phase")))));
            OperationsPanel.Children.Add(card);
        }
        // Shows a dash when the status has no operations.
        if (OperationsPanel.Children.Count == 0) OperationsPanel.Children.Add(Text("—"));
    }
    private void OnProductChanged(object sender, SelectionChangedEventArgs args)
    {
        // Returns early while the confirmation controls are still null.
        if (PhysicalConfirmation == null || RiskConfirmation == null) return;
        PhysicalConfirmation.IsChecked = false; RiskConfirmation.IsChecked = false;
        var selected = Array(_status, "products")
            .FirstOrDefault(p => HubFirmwareClient.Text(p, "product_id") == SelectedProduct);
        ProductDetail.Text = L("check_label") + (SelectedProductSupported ? "" : "\n" + L("trial_unsupported"));
        // Cleared first, so a rejected URL leaves no image from the previous product.
        ProductImage.Source = null;
        string imageUrl = HubFirmwareClient.Text(selected, "image_url");
        // An image is loaded only from an absolute https URL on this exact host, with no user info
        // and the default port; any other value leaves the image empty.
        if (Uri.TryCreate(imageUrl, UriKind.Absolute, out var imageUri) &&
            imageUri.Scheme == "https" && imageUri.Host == "support-media.product.example" &&
            string.IsNullOrEmpty(imageUri.UserInfo) && imageUri.IsDefaultPort)
            ProductImage.Source = new BitmapImage(imageUri);
        SetBusy(_client.IsBusy || _interaction);
        // A product-option switch can happen after the status frame arrived.  Re-render
        // the retained authority so invalid guidance is removed immediately instead of
        // waiting for an unrelated firmware/device refresh.
        if (_hasFreshStatus) Render(_status);
    }
    /// <summary>
    /// Makes the main window the owner of the hub firmware window so that both stay grouped.
    /// </summary>
    private void AttachToMainWindowOwner()
    {
        try
        {
            // Without a main window there is no owner, so the window stays unowned.
            if (App.MainWindow == null) return;
            var owner = WindowNative.GetWindowHandle(App.MainWindow);
            var child = WindowNative.GetWindowHandle(this);
            // Ownership is set only when both handles are non-zero and differ, so the window is
            // never made its own owner.
            if (owner != IntPtr.Zero && child != IntPtr.Zero && owner != child) SetWindowLongPtr64(child, -8, owner);
        }
        catch { /* keep the window usable if framework HWND plumbing changes */ }
    }
}
