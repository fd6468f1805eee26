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
    /// <summary>
    /// This is the data attached to each offer button's Tag. SetOfferButtons uses it to find offer
    /// buttons and their actions.
    /// </summary>
    private sealed record OfferAction(string DeviceId, string ReleaseId, string Action, bool Available, string[] Blockers);
    private readonly HubFirmwareClient _client = new(new HubFirmwareProcessRunner());
    private readonly DeviceWatcher _usbWatcher;
    private readonly DispatcherQueueTimer _usbDebounce;
    private readonly HashSet<string> _supportedUsbDevices = new(StringComparer.OrdinalIgnoreCase);
    private int _cleanupStarted;
    private bool _closed;
    private bool _visible = true;
    private bool _initialRefreshStarted;
    private bool _interaction;
    private bool _hasFreshStatus;
    private bool _usbWatcherReady;
    private string _activePhase = "";
    private JsonElement _status;
    private string _productsJson = "";
    private string _deviceBinding = "";
    private readonly HashSet<string> _expandedNotes = new();
    private string SelectedProduct => (ProductPicker.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
    /// <summary>
    /// The flag checked depends on the mode: trial_supported in trial mode, install_supported
    /// otherwise. Only a JSON true counts.
    /// </summary>
    private bool SelectedProductSupported => Array(_status, "products").Any(product =>
        HubFirmwareClient.Text(product, "product_id") == SelectedProduct &&
        product.TryGetProperty(_client.TrialMode ? "trial_supported" : "install_supported", out var supported) &&
        supported.ValueKind == JsonValueKind.True);
    private bool SelectionConfirmed => HubFirmwareClient.SelectionAllowsInstall(
        _client.TrialMode,
        SelectedProduct,
        PhysicalConfirmation.IsChecked == true,
        RiskConfirmation.IsChecked == true,
        Array(_status, "devices").Count,
        SelectedProductSupported);
    /// <summary>
    /// A recheck needs exactly one connected device and both confirmations. It also needs a
    /// recorded operation with the recovery recheck id whose product_id is empty or equals the
    /// selected product.
    /// </summary>
    private bool ObservationConfirmed => !string.IsNullOrWhiteSpace(SelectedProduct) &&
        Array(_status, "products").Any(product => HubFirmwareClient.Text(product, "product_id") == SelectedProduct) &&
        PhysicalConfirmation.IsChecked == true &&
        RiskConfirmation.IsChecked == true &&
        Array(_status, "devices").Count == 1 &&
        Array(_status, "operations").Any(operation =>
            HubFirmwareClient.Text(operation, "operation_id") == HubFirmwareClient.RecoveryRecheckOperationId(_status) &&
            (string.IsNullOrEmpty(HubFirmwareClient.Text(operation, "product_id")) ||
             HubFirmwareClient.Text(operation, "product_id") == SelectedProduct));
    /// <summary>
    /// The app should not close while a user interaction or client work is running.
    /// </summary>
    public bool PreventAppClose => _interaction || _client.IsBusy;
    public static string MenuLabel => L("title");
    public HubFirmwareWindow(ElementTheme theme)
    {
        InitializeComponent();
        Root.RequestedTheme = theme;
        Title = L("title");
        Heading.Text = Title;
        Subtitle.Text = L("subtitle");
        RefreshButton.Content = L("refresh");
        ExportButton.Content = L("export_diagnostics");
        DevicesHeading.Text = L("devices");
        ReleaseHeading.Text = L("release_history");
        OperationsExpander.Header = L("operation_history");
        GuideExpander.Header = L("guide_title");
        ConnectionSummary.Text = L("connection_short");
        GuidePanel.Children.Add(Text(L("scope")));
        GuidePanel.Children.Add(Text(L("guide_connection")));
        GuidePanel.Children.Add(Text(L("guide_steps")));
        GuidePanel.Children.Add(Text(L("guide_warning")));
        GuidePanel.Children.Add(new HyperlinkButton { Content = L("guide_article"), NavigateUri = new Uri("https://support.vendor.example/en/support/firmware_update_dock_20251112") });
        GuidePanel.Children.Add(new HyperlinkButton { Content = L("guide_video"), NavigateUri = new Uri("https://support.vendor.example/en/firmware-upgrade-video-20251112") });
        GuidePanel.Children.Add(Text(L("guide_video_note")));
        ProductNotice.Text = L("trial_notice");
        ProductPicker.PlaceholderText = L("select_product");
        PhysicalConfirmation.Content = Text(L("model_confirmation"));
        RiskConfirmation.Content = Text(L("trial_risk"));
        RecheckButton.Content = L("recheck_device");
        AppWindow.Resize(new SizeInt32(900, 800));
        AppWindow.Closing += OnClosing;
        // _visible is false when the window is hidden or minimized. USB-triggered refreshes are
        // suppressed then.
        AppWindow.Changed += (_, _) => _visible = AppWindow.IsVisible && AppWindow.Presenter is not OverlappedPresenter { State: OverlappedPresenterState.Minimized };
        _client.Progress += progress => DispatcherQueue.TryEnqueue(() =>
        {
            // Progress updates are dropped once the window has closed or the client is idle. A
            // "reconnect_required" phase is also ignored unless the client is executing. Because
            // && binds tighter than ||, that phase check applies only to the last two conditions.
            if (_closed || !_client.IsBusy || HubFirmwareClient.Text(progress, "phase") == "reconnect_required" && !_client.IsExecuting) return;
            _activePhase = HubFirmwareClient.Text(progress, "phase");
            StatusText.Text = L(HubFirmwarePresentationPolicy.PhaseLabelKey(_activePhase)) + "\n" + L(HubFirmwarePresentationPolicy.InstructionKey(_activePhase));
            if (progress.TryGetProperty("progress", out var value) && value.ValueKind == JsonValueKind.Number)
            {
                Progress.IsIndeterminate = false;
                Progress.Value = value.GetDouble();
            }
            else Progress.IsIndeterminate = true;
        });
        _usbDebounce = DispatcherQueue.CreateTimer();
        _usbDebounce.Interval = TimeSpan.FromMilliseconds(650);
        _usbDebounce.IsRepeating = false;
        _usbDebounce.Tick += async (_, _) =>
        {
            // A tick is dropped, not deferred, while the window is hidden or minimized or while
            // work is running. That USB change is then picked up only by a later refresh.
            if (!_visible || _interaction || _client.IsBusy) return;
            StatusText.Text = L("usb_change_checking");
            await RefreshAsync();
        };
        _usbWatcher = DeviceInformation.CreateWatcher();
        _usbWatcher.Added += (_, device) => DispatcherQueue.TryEnqueue(() => TrackUsb(device.Id, true));
        _usbWatcher.Removed += (_, update) => DispatcherQueue.TryEnqueue(() => TrackUsb(update.Id, false));
        // Set on the UI thread so TrackUsb reads the flag without a race.
        _usbWatcher.EnumerationCompleted += (_, _) => DispatcherQueue.TryEnqueue(() => _usbWatcherReady = true);
        _usbWatcher.Start();
        Closed += (_, _) => CleanupOnce();
        Activated += async (_, _) =>
        {
            // Only the first activation while visible starts the initial check. Later activations
            // do nothing.
            if (_initialRefreshStarted || !AppWindow.IsVisible) return;
            _initialRefreshStarted = true;
            StatusText.Text = L("initial_check");
            await RefreshAsync();
        };
    }
    public void ShowCloseGuard()
    {
        Activate();
        StatusText.Text = L("close_blocked") + "\n" + L(HubFirmwarePresentationPolicy.InstructionKey(_activePhase));
    }
    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        // Closing is cancelled while an interaction or client work is running, and the window is
        // brought forward with the current phase instruction.
        if (PreventAppClose) { args.Cancel = true; ShowCloseGuard(); return; }
        CleanupOnce();
    }
    private void CleanupOnce()
    {
        // Both AppWindow.Closing and Window.Closed call this. The atomic exchange makes the body
        // run only once, even if both events fire.
        if (Interlocked.Exchange(ref _cleanupStarted, 1) != 0) return;
        _closed = true;
        _usbDebounce.Stop(); _client.Stop();
        try
        {
            // Stop is called only in the states where the watcher is running. Any other state
            // leaves it alone.
            if (_usbWatcher.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
                _usbWatcher.Stop();
        }
        catch (InvalidOperationException exception)
        {
            Logger.Error("HubFirmware", exception, "USB watcher was already stopped during window cleanup");
        }
    }
    private async void OnRefresh(object sender, RoutedEventArgs args) => await RefreshAsync();
    private async Task RefreshAsync()
    {
        if (_closed || _interaction || _client.IsBusy) return;
        // The status counts as fresh only after a response arrives without a probe failure. An
        // exception leaves it false, which blocks installs.
        _activePhase = "status"; _hasFreshStatus = false; SetBusy(true);
        try
        {
            var status = await _client.RequestAsync("status");
            // The window can close while the request is awaited. Rendering after that point is
            // skipped.
            if (_closed) return;
            Render(status);
            _hasFreshStatus = !HubFirmwarePresentationPolicy.HasProbeFailure(status);
        }
        catch (HubFirmwareException exception) { ShowError(exception); }
        catch (Exception exception) { Logger.Error("HubFirmware", exception, "Invalid status response"); StatusText.Text = L("error"); }
        finally { SetBusy(false); }
    }
    private void TrackUsb(string id, bool added)
    {
        if (_closed || string.IsNullOrWhiteSpace(id)) return;
        var supported = id.Contains("VID_343C&PID_0000", StringComparison.OrdinalIgnoreCase) ||
            id.Contains("VID_1F29&PID_0000", StringComparison.OrdinalIgnoreCase);
        // Only ids matching the two VID/PID patterns are added. Removal counts for any tracked id.
        // The set ignores repeated Added events for the same id, so these events do not count as a
        // change.
        var changed = added ? supported && _supportedUsbDevices.Add(id) : _supportedUsbDevices.Remove(id);
        // The watcher reports every existing device before EnumerationCompleted. Those early
        // events fill the set but do not start a refresh. Only later real plug and unplug changes
        // do.
        if (!_usbWatcherReady || !changed) return;
        // Restarting the one-shot timer merges bursts into a single refresh. For example, three
        // events 200 ms apart lead to one refresh 650 ms after the last event.
        _usbDebounce.Stop(); _usbDebounce.Start();
    }
    private void Render(JsonElement status)
    {
        // The status is cloned because it is kept and read again after the response that produced
        // it is gone.
        _status = status.Clone();
        RenderProducts(status);
        DevicesPanel.Children.Clear(); ReleasesPanel.Children.Clear(); OperationsPanel.Children.Clear();
        // A status with no catalog is treated as "unavailable".
        var catalog = status.TryGetProperty("catalog", out var value) ? HubFirmwareClient.Text(value, "state") : "unavailable";
        StatusText.Text = string.Join("\n", HubFirmwarePresentationPolicy.StatusMessageKeys(status).Select(L));
        // Recovery overrides every other status message.
        if (_client.RecoveryRequired)
            StatusText.Text = L("recovery_required");
        // Releases are filtered by the selected product. While no product is chosen,
        // SelectedProduct is "" and only releases with an empty or missing product_id match.
        var releases = Array(status, "releases").Where(release => HubFirmwareClient.Text(release, "product_id") == SelectedProduct).ToList();
        var offers = Array(status, "offers");
        foreach (var device in Array(status, "devices"))
        {
            var card = Card();
            var displayName = HubFirmwareClient.Text(device, "display_name");
            card.Children.Add(Text(displayName + " · " + HubFirmwareClient.Text(device, "firmware_version")));
            card.Children.Add(Text(L(_client.TrialMode ? "trial_identity" : HubFirmwareClient.Text(device, "identity_level") is "verified" or "exact" ? "identity_verified" : "unknown_identity")));
            if (!string.IsNullOrEmpty(HubFirmwareClient.Text(device, "error_code")))
                card.Children.Add(Text(L(HubFirmwarePresentationPolicy.ErrorKey(HubFirmwareClient.Text(device, "error_code")))));
            var details = new StackPanel { Spacing = 6 };
            details.Children.Add(Text($"USB VID:PID · {SafeDeviceField(device, "vid")}:{SafeDeviceField(device, "pid")}"));
            details.Children.Add(Text($"{L("manufacturer")} · {SafeDeviceField(device, "manufacturer")}"));
            details.Children.Add(Text($"{L("product")} · {SafeDeviceField(device, "product")}"));
            details.Children.Add(Text($"{L("bcd_device")} · {SafeDeviceField(device, "bcd_device")}"));
            var transportSupported = device.TryGetProperty("transport_supported", out var transport) && transport.ValueKind == JsonValueKind.True;
            details.Children.Add(Text(L("transport") + " · " + L(transportSupported ? "transport_supported" : "transport_unverified")));
            details.Children.Add(Text(L("device_details_disclaimer")));
            card.Children.Add(new Expander { Header = L("device_details"), Content = details, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch });
            var deviceId = HubFirmwareClient.Text(device, "device_id");
            // Offers whose release is not in the filtered list are hidden, so device offers also
            // follow the selected product.
            var deviceOffers = offers.Where(offer => HubFirmwareClient.Text(offer, "device_id") == deviceId && releases.Any(release => HubFirmwareClient.Text(release, "release_id") == HubFirmwareClient.Text(offer, "release_id"))).ToList();
            if (deviceOffers.Count == 0) card.Children.Add(Text(L("unavailable")));
            var downgrades = new StackPanel { Spacing = 8 };
            foreach (var item in deviceOffers)
            {
                var releaseId = HubFirmwareClient.Text(item, "release_id");
                var action = HubFirmwareClient.Text(item, "action");
                var release = releases.FirstOrDefault(r => HubFirmwareClient.Text(r, "release_id") == releaseId);
                // An offer is available only when it is installable and is the only installable
                // offer for this release on this device. If two installable offers share a release
                // id, both are disabled.
                var available = HubFirmwareClient.IsInstallableOffer(item, release, deviceId, catalog, _client.TrialMode) && deviceOffers.Count(o => HubFirmwareClient.Text(o, "release_id") == releaseId && HubFirmwareClient.IsInstallableOffer(o, release, deviceId, catalog, _client.TrialMode)) == 1;
                var blockers = Array(item, "blockers").Select(x => x.GetString() ?? "").ToArray();
                var context = new OfferAction(deviceId, releaseId, action, available, blockers);
                var button = new Button
                {
                    Content = L(ActionKey(action)) + " · " + HubFirmwareClient.Text(release, "version"),
                    Tag = context
                };
                button.Click += async (_, _) => await OnOfferSelectedAsync(context);
                // Downgrade and restore buttons go inside a collapsed expander that shows a
                // warning. Other actions sit directly on the card.
                var target = action is "downgrade" or "restore" ? downgrades : card;
                target.Children.Add(button);
                // Blocker codes that map to the same text are shown once.
                if (!available) target.Children.Add(Text(blockers.Length == 0 ? L("unavailable") : string.Join("\n", blockers.Select(code => L(HubFirmwarePresentationPolicy.ErrorKey(code))).Distinct())));
            }
            if (downgrades.Children.Count > 0)
            {
                var advanced = new StackPanel { Spacing = 10 };
                advanced.Children.Add(Text(L("downgrade_warning")));
                advanced.Children.Add(downgrades);
                card.Children.Add(new Expander { Header = L("downgrade_entry"), Content = advanced, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Stretch });
            }
            DevicesPanel.Children.Add(card);
        }
        if (DevicesPanel.Children.Count == 0)
            DevicesPanel.Children.Add(Text(L(HubFirmwarePresentationPolicy.EmptyDevicesKey(status))));
        foreach (var release in releases)
        {
            var card = Card();
            card.Children.Add(Text(HubFirmwareClient.Text(release, "product_name") + " · " + HubFirmwareClient.Text(release, "version") + " · " + HubFirmwareClient.Text(release, "published_at")));
            card.Children.Add(Text(L(HubFirmwarePresentationPolicy.LifecycleKey(HubFirmwareClient.Text(release, "lifecycle")))));
            var releaseId = HubFirmwareClient.Text(release, "release_id");
            var noteStack = new StackPanel { Spacing = 8 };
            foreach (var note in Notes(release, "notes")) noteStack.Children.Add(Text("• " + note));
            var details = new Expander
            {
                Header = L("release_details"),
                Content = noteStack,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                IsExpanded = _expandedNotes.Contains(releaseId)
            };
            details.Expanding += (_, _) => _expandedNotes.Add(releaseId);
            details.Collapsed += (_, _) => _expandedNotes.Remove(releaseId);
            card.Children.Add(details);
            ReleasesPanel.Children.Add(card);
        }
        // An empty list is explained by catalog state. Any state other than "ready" reads as
        // unavailable.
        if (releases.Count == 0) ReleasesPanel.Children.Add(Text(L(catalog == "ready" ? "no_releases" : "catalog_unavailable")));
        RenderOperations(status);
    }
    private void RenderProducts(JsonElement status)
    {
        var products = Array(status, "products"); ProductPanel.Visibility = products.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        var devices = string.Join("|", Array(status, "devices").Select(d => HubFirmwareClient.Text(d, "device_id")));
        // The key is the joined device ids, for example "a|b". Any change to the connected set
        // clears both confirmations, so they cannot carry over to a different device.
        if (_deviceBinding != devices)
        {
            _deviceBinding = devices;
            PhysicalConfirmation.IsChecked = false;
            RiskConfirmation.IsChecked = false;
        }
        var json = string.Join("\n", products.Select(p => p.GetRawText()));
        // The picker is rebuilt only when the product list text changes. This keeps the user's
        // selection across refreshes that return the same products.
        if (_productsJson != json)
        {
            _productsJson = json; ProductPicker.Items.Clear();
            foreach (var product in products)
                ProductPicker.Items.Add(new ComboBoxItem { Content = HubFirmwareClient.Text(product, "name"), Tag = HubFirmwareClient.Text(product, "product_id") });
            // A single product is selected automatically. Any rebuild clears the confirmations
            // again after the selection change has run.
            if (products.Count == 1) ProductPicker.SelectedIndex = 0;
            PhysicalConfirmation.IsChecked = false;
            RiskConfirmation.IsChecked = false;
        }
        RecheckButton.Visibility = _client.RecoveryRequired ? Visibility.Visible : Visibility.Collapsed;
    }
    private void OnProductChanged(object sender, SelectionChangedEventArgs args)
    {
        // SelectionChanged can fire during InitializeComponent, before the checkboxes exist.
        if (PhysicalConfirmation is null || RiskConfirmation is null) return;
        PhysicalConfirmation.IsChecked = false;
        RiskConfirmation.IsChecked = false;
        var product = Array(_status, "products").FirstOrDefault(p => HubFirmwareClient.Text(p, "product_id") == SelectedProduct);
        ProductDetail.Text = L("check_label") + (SelectedProductSupported ? "" : "\n" + L("trial_unsupported"));
        ProductImage.Source = null;
        // The image loads only from https on one fixed host, with the default port and no user
        // info. Any other value leaves the image empty.
        if (Uri.TryCreate(HubFirmwareClient.Text(product, "image_url"), UriKind.Absolute, out var image) && image.Scheme == "https" && image.Host == "support-media.vendor.example" && string.IsNullOrEmpty(image.UserInfo) && image.IsDefaultPort)
            ProductImage.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(image);
        SetBusy(_client.IsBusy || _interaction);
        // A re-render is done only from fresh status, so release and offer lists follow the new
        // product. After a failed probe, the old cards stay as they are.
        if (_hasFreshStatus) Render(_status);
    }
    private void OnConfirmationChanged(object sender, RoutedEventArgs args)
    {
        // Checked and Unchecked can fire during InitializeComponent, before RecheckButton is
        // created.
        if (RecheckButton is not null) SetBusy(_client.IsBusy || _interaction);
    }
    private async void OnRecheck(object sender, RoutedEventArgs args)
    {
        var operationId = HubFirmwareClient.RecoveryRecheckOperationId(_status);
        if (!_client.RecoveryRequired || !ObservationConfirmed || string.IsNullOrWhiteSpace(operationId) ||
            _interaction || _client.IsBusy || _closed) return;
        // _interaction blocks refresh, export and install while the recheck runs.
        _interaction = true; SetBusy(true); _activePhase = "verify_device";
        try
        {
            var request = new Dictionary<string, object?>
            {
                ["operation_id"] = operationId, ["device_id"] = HubFirmwareClient.Text(Array(_status, "devices")[0], "device_id"),
                ["product_id"] = SelectedProduct, ["physical_model_confirmed"] = true
            };
            // The risk field name depends on trial mode, matching the prepare request.
            request[_client.TrialMode ? "trial_risk_accepted" : "risk_accepted"] = true;
            await _client.RequestAsync("verify_device", request);
            // The status is marked stale so no install can start until the next refresh.
            _hasFreshStatus = false;
            StatusText.Text = L("phase/version_confirmed");
        }
        catch (HubFirmwareException exception) { ShowError(exception); }
        catch (Exception exception) { Logger.Error("HubFirmware", exception, "Read-only recheck failed"); StatusText.Text = L("error"); }
        finally { _interaction = false; SetBusy(false); }
        // This runs after the finally block has cleared _interaction. Otherwise RefreshAsync would
        // return at once. It runs only when the recheck has cleared recovery.
        if (!_client.RecoveryRequired) await RefreshAsync();
    }
    private void RenderOperations(JsonElement status)
    {
        OperationsPanel.Children.Clear();
        foreach (var operation in Array(status, "operations"))
        {
            var card = Card(); card.Children.Add(Text(HubFirmwareClient.Text(operation, "started_at") + " · " + HubFirmwareClient.Text(operation, "device_name")));
            card.Children.Add(Text(HubFirmwareClient.Text(operation, "source_version") + " → " + HubFirmwareClient.Text(operation, "target_version")));
            card.Children.Add(Text(L(HubFirmwarePresentationPolicy.PhaseLabelKey(HubFirmwareClient.Text(operation, "phase")))));
            OperationsPanel.Children.Add(card);
        }
        // An empty history shows a single dash.
        if (OperationsPanel.Children.Count == 0) OperationsPanel.Children.Add(Text("—"));
    }
    private async Task InstallAsync(string deviceId, string releaseId, string action)
    {
        // State is checked again here because it can change between the click and this call.
        // During recovery only "recover" may run, and a stale or failed status blocks installs.
        if (_interaction || _client.IsBusy || _closed || (_client.RecoveryRequired && action != "recover") || !_hasFreshStatus || !SelectionConfirmed) return;
        _interaction = true; SetBusy(true); _activePhase = "prepare";
        JsonElement request = default; JsonElement plan = default;
        try
        {
            request = await _client.RequestAsync("prepare", _client.TrialMode
                ? new { device_id = deviceId, release_id = releaseId, action, product_id = SelectedProduct, physical_model_confirmed = true, trial_risk_accepted = true }
                : new { device_id = deviceId, release_id = releaseId, action, product_id = SelectedProduct, physical_model_confirmed = true, risk_accepted = true });
            plan = request.GetProperty("plan");
            var dialog = new ContentDialog { XamlRoot = Root.XamlRoot, RequestedTheme = Root.ActualTheme, Title = L("confirm_title"), PrimaryButtonText = L("confirm_install"), CloseButtonText = L("cancel"), DefaultButton = ContentDialogButton.Close };
            var content = new ScrollViewer { MaxHeight = 380 };
            content.Content = Text(L("confirm_body") + "\n\n" + HubFirmwareClient.Text(plan, "device_name") + "\n" + HubFirmwareClient.Text(plan, "source_version") + " → " + HubFirmwareClient.Text(plan, "target_version") + "\n\n" + L("release_details") + "\n" + string.Join("\n", Notes(plan, "release_notes")) + "\n\n" + string.Join("\n", Array(plan, "warnings").Select(x => x.GetString())));
            dialog.Content = content;
            // Cancelling returns early. The finally block still clears _interaction and the busy
            // state.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            _activePhase = "execute";
            StatusText.Text = L("working") + "\n" + L("keep_connected");
            // Execute sends the operation id from the prepared plan and the token from the prepare
            // response. Both come from the same prepare call.
            var result = await _client.RequestAsync("execute", new { operation_id = HubFirmwareClient.Text(plan, "operation_id"), execute_token = HubFirmwareClient.Text(request, "execute_token"), confirmed = true });
            _activePhase = "verified"; StatusText.Text = HubFirmwareClient.IsVerified(result) ? L("verified") : L("recovery_required");
            // Only the history list is refreshed here. Device and release cards keep the
            // pre-install status until the next refresh.
            RenderOperations(await _client.RequestAsync("history"));
        }
        catch (HubFirmwareException exception) { ShowError(exception); }
        catch (Exception exception) { Logger.Error("HubFirmware", exception, "Native interaction failed"); StatusText.Text = L("error"); }
        finally { _interaction = false; SetBusy(false); }
    }
    private async void OnExport(object sender, RoutedEventArgs args)
    {
        if (_interaction || _client.IsBusy || _closed) return;
        // Export holds the interaction lock while the save picker is open, so nothing else starts.
        _interaction = true; SetBusy(true); _activePhase = "export_diagnostics";
        try
        {
            var diagnostics = await _client.RequestAsync("export_diagnostics");
            var picker = new FileSavePicker { SuggestedFileName = "pririlia-hub-diagnostics" };
            picker.FileTypeChoices.Add("JSON", [".json"]);
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));
            var file = await picker.PickSaveFileAsync();
            // A cancelled picker returns null, and nothing is written.
            if (file is not null)
            {
                await FileIO.WriteTextAsync(file, JsonSerializer.Serialize(diagnostics, new JsonSerializerOptions { WriteIndented = true }));
                StatusText.Text = L("diagnostics_saved");
            }
        }
        catch (HubFirmwareException exception) { ShowError(exception); }
        catch (Exception exception) { Logger.Error("HubFirmware", exception, "Diagnostics export failed"); StatusText.Text = L("error"); }
        finally { _interaction = false; SetBusy(false); }
    }
    private void SetBusy(bool busy)
    {
        if (_closed) return;
        RefreshButton.IsEnabled = !busy; ExportButton.IsEnabled = !busy; DevicesPanel.IsHitTestVisible = !busy;
        ProductPicker.IsEnabled = !busy;
        PhysicalConfirmation.IsEnabled = !busy;
        RiskConfirmation.IsEnabled = !busy;
        // Recheck is enabled only when idle, in recovery, with a confirmed observation and a known
        // recheck operation id.
        RecheckButton.IsEnabled = !busy && _client.RecoveryRequired && ObservationConfirmed && !string.IsNullOrWhiteSpace(HubFirmwareClient.RecoveryRecheckOperationId(_status));
        foreach (var card in DevicesPanel.Children.OfType<StackPanel>()) SetOfferButtons(card, !busy, _client.RecoveryRequired);
        Progress.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
        // Indeterminate is the default. Numeric progress events switch it to a determinate value.
        Progress.IsIndeterminate = busy;
    }
    private async Task OnOfferSelectedAsync(OfferAction offer)
    {
        if (_interaction || _client.IsBusy || _closed || _client.RecoveryRequired && offer.Action != "recover") return;
        if (!offer.Available)
        {
            StatusText.Text = offer.Blockers.Length == 0
                ? L("unavailable")
                : string.Join("\n", offer.Blockers.Select(code => L(HubFirmwarePresentationPolicy.ErrorKey(code))).Distinct());
            return;
        }
        if (!SelectionConfirmed || !Array(_status, "releases").Any(release =>
                HubFirmwareClient.Text(release, "release_id") == offer.ReleaseId &&
                HubFirmwareClient.Text(release, "product_id") == SelectedProduct))
        {
            StatusText.Text = L("select_supported_model");
            return;
        }
        await InstallAsync(offer.DeviceId, offer.ReleaseId, offer.Action);
    }
    private static void SetOfferButtons(DependencyObject root, bool enabled, bool recoveryRequired)
    {
        if (root is Button button && button.Tag is OfferAction offer)
            button.IsEnabled = enabled && (!recoveryRequired || offer.Action == "recover");
        for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
            SetOfferButtons(VisualTreeHelper.GetChild(root, index), enabled, recoveryRequired);
    }
    private static string ActionKey(string action) => action switch { "downgrade" => "downgrade", "brand" => "oem_apply", "restore" => "oem_restore", "recover" => "recover", _ => "upgrade" };
    private static string SafeDeviceField(JsonElement device, string key)
    {
        // Control characters are removed and the text is capped at 128 characters, then trimmed.
        // An empty result shows as a dash.
        var sanitized = new string(HubFirmwareClient.Text(device, key).Where(character => !char.IsControl(character)).Take(128).ToArray()).Trim();
        return string.IsNullOrEmpty(sanitized) ? "—" : sanitized;
    }
    private void ShowError(HubFirmwareException error)
    {
        _activePhase = _client.RecoveryRequired ? "recovery_required" : "failed";
        Logger.Log("HubFirmware", "Worker result: " + error.Code);
        StatusText.Text = L(HubFirmwarePresentationPolicy.ErrorKey(error.Code));
    }
    private static string L(string key) => L10n.L("hub_firmware/" + key);
    private static IReadOnlyList<string> Notes(JsonElement root, string key)
    {
        var language = L10n.GetCurrentLanguage();
        // "en" is used when no current language is set.
        var notes = root.TryGetProperty(key, out var value) ? HubFirmwarePresentationPolicy.ReleaseNotes(value, language ?? "en") : new List<string>();
        // An empty note list becomes one placeholder line, so cards and dialogs never show a blank
        // section.
        return notes.Count > 0 ? notes : [L("notes_missing")];
    }
    /// <summary>
    /// A non-object root, such as the default _status before the first render, gives an empty list.
    /// Elements are cloned so they outlive their source document.
    /// </summary>
    private static List<JsonElement> Array(JsonElement root, string key) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Select(x => x.Clone()).ToList() : new();
    private static TextBlock Text(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap, IsTextSelectionEnabled = true };
    private StackPanel Card() => new() { Style = (Style)Root.Resources["HubFirmwareCardStyle"] };
}
