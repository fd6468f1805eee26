#pragma warning disable CS1591

#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0649
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Views {
    /// <summary>
    /// HubFirmwareWindow
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.Markup.IComponentConnector")]
    public sealed partial class HubFirmwareWindow : 
        global::Microsoft.UI.Xaml.Window, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector {
        private readonly global::Windows.Devices.Enumeration.DeviceWatcher _usbWatcher;
        private readonly global::Microsoft.UI.Dispatching.DispatcherQueueTimer _usbDebounce;
        private int _cleanupStarted;
        private bool _closed;
        private bool _initialRefreshStarted;
        private bool _interaction;
        private bool _hasFreshStatus;
        private bool _usbWatcherReady;
        private global::System.Text.Json.JsonElement _status;
        private string? _lastOperationId;
        private global::System.Text.Json.Nodes.JsonNode? _cachedDisplayEdidDiag;
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        // Fields

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Grid Root; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border StatusBanner; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SendFeedbackButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ExportButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock FooterDisclaimerText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.HyperlinkButton FooterDisclaimerLink; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel GuidedPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ConnectionSummary; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DevicesHeading; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel DevicesPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ProductPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ReleaseHeading; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ReleasesPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Expander GuideExpander; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Expander OperationsExpander; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel OperationsPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel GuidePanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductNotice; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox ProductPicker; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Image ProductImage; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ProductDetail; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox PhysicalConfirmation; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.CheckBox RiskConfirmation; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RecheckButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock StatusText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ProgressBar Progress; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button FaqButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button RefreshButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Heading; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock Subtitle;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;
        

        #region Properties
        private bool IsGuidedMode => !_client.OemMode;

        private string SelectedProduct => (ProductPicker.SelectedItem as ComboBoxItem)?.Tag as string ?? "";

        private bool SelectedProductSupported => Array(_status, "products").Any(product =>
            HubFirmwareClient.Text(product, "product_id") == SelectedProduct &&
            product.TryGetProperty(_client.TrialMode ? "trial_supported" : "install_supported", out var supported) &&
            supported.ValueKind == global::System.Text.Json.JsonValueKind.True);

        private bool SelectionConfirmed => HubFirmwareClient.SelectionAllowsInstall(
            _client.TrialMode,
            SelectedProduct,
            PhysicalConfirmation.IsChecked == true,
            RiskConfirmation.IsChecked == true,
            Array(_status, "devices").Count,
            SelectedProductSupported);

        private bool ObservationConfirmed
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(SelectedProduct) &&
                    Array(_status, "products").Any(product =>
                        HubFirmwareClient.Text(product, "product_id") == SelectedProduct) &&
                    PhysicalConfirmation.IsChecked == true && RiskConfirmation.IsChecked == true &&
                    Array(_status, "devices").Count == 1)
                {
                    return Array(_status, "operations").Any(operation =>
                        HubFirmwareClient.Text(operation, "operation_id") == HubFirmwareClient.RecoveryRecheckOperationId(_status) &&
                        (string.IsNullOrEmpty(HubFirmwareClient.Text(operation, "product_id")) ||
                         HubFirmwareClient.Text(operation, "product_id") == SelectedProduct));
                }
                return false;
            }
        }
        #endregion

        #region Properties
        public bool PreventAppClose => _interaction || _client.IsBusy;

        public static string MenuLabel => L("title");
        #endregion

        [global::System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(nint hwnd);

        [global::System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern uint SetThreadExecutionState(uint esFlags);

        [global::System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
        private static extern nint SetWindowLongPtr64(nint hWnd, int nIndex, nint dwNewLong);


        /// <summary>
        /// Resize window based on display scaling
        /// </summary>
        private void ResizeForDisplay()
        {
            try
            {
                var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
                uint dpi = GetDpiForWindow(hwnd);
                double scaleFactor = dpi > 0 ? dpi / 96.0 : 1.0;
                int width = (int)System.Math.Round(900 * scaleFactor);
                int height = (int)System.Math.Round(800 * scaleFactor);
                var display = Microsoft.UI.Windowing.DisplayArea.GetFromWindowId(AppWindow.Id, Microsoft.UI.Windowing.DisplayAreaFallback.Nearest);
                var area = display?.WorkArea;
                if (area is { Width: > 0, Height: > 0 })
                {
                    width = System.Math.Min(width, (int)(area.Value.Width * 0.95));
                    height = System.Math.Min(height, (int)(area.Value.Height * 0.90));
                }
                AppWindow.Resize(new Windows.Graphics.SizeInt32(width, height));
            }
            catch (Exception ex) { Helpers.Logger.Log("HubFirmware", $"Resize failed: {ex.Message}"); }
        }

        private readonly HubFirmwareClient _client = new(new Services.HubFirmwareProcessRunner());
        private readonly HashSet<string> _supportedUsbDevices = new(StringComparer.OrdinalIgnoreCase);
        private bool _visible = true;
        private string _activePhase = "";
        private string _productsJson = "";
        private string _deviceBinding = "";
        private string _completedVersion = "";
        private string _userDisplayModelNote = string.Empty;
        private readonly HashSet<string> _expandedNotes = new();

        // Constructor
        public HubFirmwareWindow(Microsoft.UI.Xaml.ElementTheme theme)
        {
            InitializeComponent();
            Helpers.WindowIconHelper.Apply(this);
            Root.RequestedTheme = theme;
            Title = L("simple_title");
            Heading.Text = Title;
            Subtitle.Text = L("simple_subtitle");
            FaqButton.Content = CoreLogic.HubFirmwarePresentationPolicy.FaqButtonTitle(Helpers.L10n.GetCurrentLanguage());
            RefreshButton.Content = L("simple_refresh");
            ExportButton.Content = L("export_diagnostics");
            SendFeedbackButton.Content = L("send_feedback");
            UpdateFooterDisclaimer();
            GuidedPanel.Children.Add(BuildGuidedStepper(0, false));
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
            ResizeForDisplay();
            AttachToMainWindowOwner();
            AppWindow.Closing += OnClosing;
            AppWindow.Changed += (_, _) => _visible = AppWindow.IsVisible && (AppWindow.Presenter as Microsoft.UI.Windowing.OverlappedPresenter)?.State != Microsoft.UI.Windowing.OverlappedPresenterState.Minimized;
            _client.Progress += progress => DispatcherQueue.TryEnqueue(() =>
            {
                if (_closed || !_client.IsBusy ||
                    (HubFirmwareClient.Text(progress, "phase") == "reconnect_required" && !_client.IsExecuting))
                    return;
                _activePhase = HubFirmwareClient.Text(progress, "phase");
                var message = HubFirmwareClient.Text(progress, "message");
                var percent = "";
                if (progress.TryGetProperty("progress", out var value) &&
                    value.ValueKind == global::System.Text.Json.JsonValueKind.Number)
                {
                    var p = global::System.Math.Clamp(value.GetDouble(), 0, 1);
                    Progress.IsIndeterminate = false;
                    Progress.Value = p * 100;
                    percent = $" ({((int)global::System.Math.Round(p * 100))}%)";
                }
                else
                {
                    Progress.IsIndeterminate = true;
                }
                var instruction = _activePhase == "verifying"
                    ? L("verifying_replug_hint")
                    : L(CoreLogic.HubFirmwarePresentationPolicy.InstructionKey(_activePhase));
                StatusText.Text = L(CoreLogic.HubFirmwarePresentationPolicy.PhaseLabelKey(_activePhase)) +
                    percent + (string.IsNullOrWhiteSpace(message) ? "" : " · " + message) + "\n" + instruction;
            });
            _usbDebounce = DispatcherQueue.CreateTimer();
            _usbDebounce.Interval = TimeSpan.FromMilliseconds(650);
            _usbDebounce.IsRepeating = false;
            _usbDebounce.Tick += async (_, _) =>
            {
                if (!_visible || _interaction || _client.IsBusy) return;
                StatusText.Text = L("usb_change_checking");
                await RefreshAsync();
            };
            _usbWatcher = global::Windows.Devices.Enumeration.DeviceInformation.CreateWatcher();
            _usbWatcher.Added += (_, device) => DispatcherQueue.TryEnqueue(() =>
                TrackUsb(device.Id, true));
            _usbWatcher.Removed += (_, update) => DispatcherQueue.TryEnqueue(() =>
                TrackUsb(update.Id, false));
            _usbWatcher.EnumerationCompleted += (_, _) => DispatcherQueue.TryEnqueue(() =>
                _usbWatcherReady = true);
            _usbWatcher.Start();
            Closed += (_, _) => CleanupOnce();
            L10n.LanguageChanged += OnLanguageChanged;
            Activated += async (_, _) =>
            {
                if (_initialRefreshStarted || !AppWindow.IsVisible) return;
                _initialRefreshStarted = true;
                StatusText.Text = L("initial_check");
                await RefreshAsync();
            };
        }

        public void ShowCloseGuard()
        {
            Activate();
            StatusText.Text = L("close_blocked") + "\n" + L(CoreLogic.HubFirmwarePresentationPolicy.InstructionKey(_activePhase));
        }

        private void OnClosing(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowClosingEventArgs args)
        {
            if (PreventAppClose)
            {
                args.Cancel = true;
                ShowCloseGuard();
            }
            else CleanupOnce();
        }

        private void OnLanguageChanged() =>
            DispatcherQueue.TryEnqueue(() =>
            {
                Title = L("title");
                Heading.Text = Title;
                Subtitle.Text = L("subtitle");
                FaqButton.Content = CoreLogic.HubFirmwarePresentationPolicy.FaqButtonTitle(Helpers.L10n.GetCurrentLanguage());
                RefreshButton.Content = L("refresh");
                ExportButton.Content = L("export_diagnostics");
                SendFeedbackButton.Content = L("send_feedback");
                UpdateFooterDisclaimer();
                ConnectionSummary.Text = L("connection_short");
                OperationsExpander.Header = L("operation_history");
                GuideExpander.Header = L("guide_title");
                ProductNotice.Text = L("trial_notice");
                ProductPicker.PlaceholderText = L("select_product");
                PhysicalConfirmation.Content = Text(L("model_confirmation"));
                RiskConfirmation.Content = Text(L("trial_risk"));
                RecheckButton.Content = L("recheck_device");
                GuidePanel.Children.Clear();
                GuidePanel.Children.Add(Text(L("scope")));
                GuidePanel.Children.Add(Text(L("guide_connection")));
                GuidePanel.Children.Add(Text(L("guide_steps")));
                GuidePanel.Children.Add(Text(L("guide_warning")));
                GuidePanel.Children.Add(new HyperlinkButton { Content = L("guide_article"), NavigateUri = new Uri("https://support.vendor.example/en/support/firmware_update_dock_20251112") });
                GuidePanel.Children.Add(new HyperlinkButton { Content = L("guide_video"), NavigateUri = new Uri("https://support.vendor.example/en/firmware-upgrade-video-20251112") });
                GuidePanel.Children.Add(Text(L("guide_video_note")));
                GuidedPanel.Children.Clear();
                if (IsGuidedMode)
                    GuidedPanel.Children.Add(BuildGuidedStepper(0, false));
            });

        private void CleanupOnce()
        {
            if (Interlocked.Exchange(ref _cleanupStarted, 1) != 0) return;
            _closed = true;
            L10n.LanguageChanged -= OnLanguageChanged;
            _usbDebounce.Stop();
            _client.Stop();
            try { if (_usbWatcher.Status is Windows.Devices.Enumeration.DeviceWatcherStatus.Started or Windows.Devices.Enumeration.DeviceWatcherStatus.EnumerationCompleted) _usbWatcher.Stop(); }
            catch (InvalidOperationException ex) { Helpers.Logger.Error("HubFirmware", ex, "USB watcher was already stopped during window cleanup"); }
        }

        /// <summary>Footer warning line plus its localized action.</summary>
        private void UpdateFooterDisclaimer()
        {
            var language = Helpers.L10n.GetCurrentLanguage();
            FooterDisclaimerText.Text = "\u26A0 " + CoreLogic.HubFirmwarePresentationPolicy.DisclaimerSummary(language);
            FooterDisclaimerLink.Content = CoreLogic.HubFirmwarePresentationPolicy.DisclaimerAction(language);
        }

        private async void OnShowFaq(object sender, Microsoft.UI.Xaml.RoutedEventArgs args) =>
            await ShowFaqAsync(null);

        private async void OnRefresh(object sender, Microsoft.UI.Xaml.RoutedEventArgs args) => await RefreshAsync();

        private async Task RefreshAsync()
        {
            if (_closed || _interaction || _client.IsBusy) return;
            _activePhase = "status";
            _hasFreshStatus = false;
            SetBusy(true);
            try
            {
                // EDID file I/O is independent of the helper probe; read it in parallel.
                var edidTask = Task.Run<global::System.Text.Json.Nodes.JsonNode?>(() =>
                {
                    try { return Services.DiagnoseUploader.CollectDisplayEdidDiagnostics(); }
                    catch { return null; }
                });
                var status = await _client.RequestAsync("status", null);
                if (_closed) return;
                _cachedDisplayEdidDiag = await edidTask;
                Render(status);
                _hasFreshStatus = !CoreLogic.HubFirmwarePresentationPolicy.HasProbeFailure(status);
            }
            catch (CoreLogic.HubFirmwareException ex)
            {
                ShowError(ex);
            }
            catch (Exception ex)
            {
                Helpers.Logger.Error("HubFirmware", ex, "Invalid status response");
                StatusText.Text = L("error");
            }
            finally { SetBusy(false); }
        }

        private void TrackUsb(string id, bool added)
        {
            if (_closed || string.IsNullOrWhiteSpace(id)) return;
            var mayAffectState = HubFirmwareClient.IsSupportedHubUsbDeviceId(id);
            var changed = added ? mayAffectState && _supportedUsbDevices.Add(id) : _supportedUsbDevices.Remove(id);
            if (!_usbWatcherReady || !changed) return;
            _usbDebounce.Stop();
            _usbDebounce.Start();
        }
    }
}
