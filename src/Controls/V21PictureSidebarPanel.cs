/*
 * Builds the picture-workspace sidebar in code and keeps its capture-signal and enhancement
 * feedback current while the panel is loaded. The constructor builds the control tree once. Loaded
 * subscribes to language changes and to the static OpenLightStudioRequested event of
 * VideoEnhancementControls, then starts a 750 ms timer. Unloaded removes those subscriptions and
 * stops the timer. Each tick, RefreshFeedback combines the enhancement config and diagnostics, the
 * native source size and the view model's capture state to set pill text, tones and visibility and
 * to compose the status text. It also calls RefreshGpuProbeSummary, which runs the GPU hardware
 * probe at most once every five seconds.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Helpers;
using static SelvoNor.Interop.CaptureCore;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

/// <summary>Picture workspace sidebar (welcome, signals, video enhance, composition, output, audio).</summary>
public sealed class V21PictureSidebarPanel : UserControl
{
    private readonly TextBlock _welcomeTitle = new() { FontSize = JDTypography.Body, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _welcomeBody = new() { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap };
    private readonly Button _welcomeGuideBtn = new() { Padding = new Thickness(8, 3, 8, 3), FontSize = JDTypography.Caption };
    private readonly TextBlock _signalStripTitle = new() { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle") };
    private readonly TextBlock _signalGpuPerfText = new() { FontSize = JDTypography.Caption, Visibility = Visibility.Collapsed };
    /// <summary>
    /// These borders are readonly but get their values in the constructor, because they are built
    /// by the CreateSignalPill local function rather than by field initializers.
    /// </summary>
    private readonly Border _signalStripBorder;
    private readonly Border _pillDeviceBorder;
    private readonly Border _pillResFpsBorder;
    private readonly Border _pillFormatBorder;
    private readonly Border _pillUsbBorder;
    private readonly Border _pillHdrBorder;
    private readonly TextBlock _pillDeviceText = new() { FontSize = JDTypography.Caption };
    private readonly TextBlock _pillResFpsText = new() { FontSize = JDTypography.Caption };
    private readonly TextBlock _pillFormatText = new() { FontSize = JDTypography.Caption };
    private readonly TextBlock _pillUsbText = new() { FontSize = JDTypography.Caption };
    private readonly TextBlock _pillHdrText = new() { FontSize = JDTypography.Caption };
    private readonly TextBlock _usb2WarnText = new() { FontSize = JDTypography.Caption, Foreground = JDThemeBrushes.Warning, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    private readonly TextBlock _gpuAdapterText = new() { FontSize = JDTypography.Caption, Style = JDTypography.Style("JDCaptionSecondaryTextStyle"), TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    private readonly TextBlock _hybridGpuWarnText = new() { FontSize = JDTypography.Caption, Foreground = JDThemeBrushes.Warning, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    /// <summary>
    /// Cache of the last GPU probe. _lastGpuProbeUtc starts at DateTime.MinValue so that the first
    /// RefreshGpuProbeSummary call probes at once instead of waiting five seconds.
    /// </summary>
    private SelvoNor.Interop.CaptureCore.GpuHardwareProbeV21 _cachedGpuProbe;
    private bool _hasGpuProbe;
    private DateTime _lastGpuProbeUtc = DateTime.MinValue;
    private readonly VideoEnhancementControls _enhancementControls = new();
    private readonly Border _enhanceScopeBanner;
    private readonly TextBlock _enhanceScopeText = new()
    {
        FontSize = JDTypography.Caption,
        Style = JDTypography.Style("JDCaptionSecondaryTextStyle"),
        TextWrapping = TextWrapping.Wrap,
    };
    private MainViewModel? _observedVm;
    /// <summary>
    /// Created lazily on the first Loaded and reused by later load cycles; Unloaded only stops it
    /// and detaches the tick handler.
    /// </summary>
    private DispatcherTimer? _feedbackTimer;
    internal JDFlatInfoCard CaptureSourceCard { get; } = new("SidebarCaptureSourceCard", "\uE960", true);
    internal JDSidebarSection EnhanceSection { get; } = new("picture.enhance", "\uE7F4", "SidebarSectionPictureEnhance");
    internal JDSidebarSection CompositionSection { get; } = new("picture.composition", "\uE80A", "SidebarSectionPictureComposition");
    internal JDSidebarSection OutputSection { get; } = new("picture.output", "\uE714", "SidebarSectionPictureOutput");
    internal JDSidebarSection AudioSection { get; } = new("picture.audio", "\uE767", "SidebarSectionPictureAudio");

    /// <summary>
    /// Raised only while the panel is loaded. It forwards the static VideoEnhancementControls
    /// event, so listeners subscribe per panel instance rather than to the static event.
    /// </summary>
    public event Action? OpenLightStudioRequested;
    internal VideoEnhancementControls EnhancementControls => _enhancementControls;

    public V21PictureSidebarPanel()
    {
        Loaded += (_, _) => JDTypography.RelaxParagraphs(this);
        // Each pill is a rounded border whose background comes from a tone. RefreshFeedback later
        // overrides the tone for the format, USB and HDR pills; the device and resolution pills
        // keep the tone set here.
        Border CreateSignalPill(TextBlock tb, JDThemeBrushes.Tone tone) => new()
        {
            Padding = new Thickness(6, 2, 6, 2),
            CornerRadius = new CornerRadius(5),
            Background = JDThemeBrushes.Bg(tone),
            Child = tb,
        };

        var stack = new StackPanel { Spacing = 10 };
        _welcomeGuideBtn.Visibility = Visibility.Collapsed;
        var welcomeHead = new Grid();
        welcomeHead.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_welcomeTitle, 0);
        welcomeHead.Children.Add(_welcomeTitle);
        var welcomeTextStack = new StackPanel { Spacing = 8, Children = { welcomeHead } };

        _pillDeviceBorder = CreateSignalPill(_pillDeviceText, JDThemeBrushes.Tone.Info);
        _pillResFpsBorder = CreateSignalPill(_pillResFpsText, JDThemeBrushes.Tone.Neutral);
        _pillFormatBorder = CreateSignalPill(_pillFormatText, JDThemeBrushes.Tone.Neutral);
        _pillUsbBorder = CreateSignalPill(_pillUsbText, JDThemeBrushes.Tone.Success);
        _pillHdrBorder = CreateSignalPill(_pillHdrText, JDThemeBrushes.Tone.Neutral);
        // The star column gives the title the remaining width, and the auto column keeps the GPU
        // timing text right-aligned beside it.
        var signalTitleGrid = new Grid();
        signalTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        signalTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_signalStripTitle, 0);
        Grid.SetColumn(_signalGpuPerfText, 1);
        signalTitleGrid.Children.Add(_signalStripTitle);
        signalTitleGrid.Children.Add(_signalGpuPerfText);
        var signalRow1 = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        signalRow1.Children.Add(_pillDeviceBorder);
        signalRow1.Children.Add(_pillResFpsBorder);
        var signalRow2 = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        signalRow2.Children.Add(_pillFormatBorder);
        signalRow2.Children.Add(_pillUsbBorder);
        signalRow2.Children.Add(_pillHdrBorder);
        var signalStack = new StackPanel { Spacing = 6 };
        signalStack.Children.Add(signalTitleGrid);
        signalStack.Children.Add(signalRow1);
        signalStack.Children.Add(signalRow2);
        signalStack.Children.Add(_gpuAdapterText);

        // Starts collapsed; RefreshFeedback shows it only once capture is running or a frame width
        // is known.
        _signalStripBorder = new Border
        {
            Padding = new Thickness(8, 8, 8, 8),
            CornerRadius = new CornerRadius(7),
            Background = V21HubCoordinator.SubtleBrush(),
            Visibility = Visibility.Collapsed,
            Child = signalStack,
        };
        AutomationProperties.SetAutomationId(_signalStripBorder, "V21LiveSignalCapabilityStrip");

        welcomeTextStack.Children.Add(_signalStripBorder);
        welcomeTextStack.Children.Add(_welcomeBody);

        // Holds the USB 2.0 and hybrid-GPU warnings. It is placed below the enhancement controls
        // in the enhance section.
        var welcomeSupplementStack = new StackPanel
        {
            Spacing = 6,
            Children = { _usb2WarnText, _hybridGpuWarnText },
        };

        // The auto column holds the warning icon and the star column lets the scope text wrap in
        // the remaining width.
        var scopeGrid = new Grid { ColumnSpacing = 6 };
        scopeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        scopeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var scopeIcon = new FontIcon
        {
            Glyph = "\uE946",
            FontFamily = Icons.IconFontFamily,
            FontSize = 12,
            Foreground = JDThemeBrushes.Warning,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0),
        };
        Grid.SetColumn(_enhanceScopeText, 1);
        scopeGrid.Children.Add(scopeIcon);
        scopeGrid.Children.Add(_enhanceScopeText);
        _enhanceScopeBanner = new Border
        {
            Padding = new Thickness(9, 6, 9, 6),
            CornerRadius = new CornerRadius(7),
            Background = JDThemeBrushes.WarningSubtle,
            Child = scopeGrid,
        };
        stack.Spacing = 8;

        // The enhance section shows, in order, the scope banner, the enhancement controls and the
        // warning stack.
        EnhanceSection.Body.Children.Add(_enhanceScopeBanner);
        EnhanceSection.Body.Children.Add(_enhancementControls);
        EnhanceSection.Body.Children.Add(welcomeSupplementStack);

        stack.Children.Add(CaptureSourceCard);
        stack.Children.Add(EnhanceSection);
        stack.Children.Add(CompositionSection);
        stack.Children.Add(OutputSection);
        stack.Children.Add(AudioSection);

        Content = stack;
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }
    /// <summary>
    /// Passes the new DataContext to the enhancement controls and refreshes immediately, so the
    /// feedback does not wait for the next 750 ms tick.
    /// </summary>
    private void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        _enhancementControls.DataContext = DataContext;
        _observedVm = DataContext as MainViewModel;
        RefreshFeedback();
    }

    /// <summary>
    /// Removing each handler before adding it keeps a single subscription if Loaded fires again
    /// without a matching Unloaded. RefreshLabels runs before RefreshFeedback because
    /// RefreshFeedback may replace the welcome texts that RefreshLabels sets.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _enhancementControls.DataContext = DataContext;
        _observedVm = DataContext as MainViewModel;
        L10n.LanguageChanged += OnLanguageChanged;
        VideoEnhancementControls.OpenLightStudioRequested -= OnPanelOpenLightStudio;
        VideoEnhancementControls.OpenLightStudioRequested += OnPanelOpenLightStudio;
        RefreshLabels();
        RefreshFeedback();
        _feedbackTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(750) };
        _feedbackTimer.Tick -= OnFeedbackTick;
        _feedbackTimer.Tick += OnFeedbackTick;
        _feedbackTimer.Start();
    }

    /// <summary>
    /// The static event would otherwise keep a delegate to this panel alive after unload. The timer
    /// is stopped and its tick handler detached, but the timer object is kept for reuse.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        VideoEnhancementControls.OpenLightStudioRequested -= OnPanelOpenLightStudio;
        _feedbackTimer?.Stop();
        if (_feedbackTimer is not null)
            _feedbackTimer.Tick -= OnFeedbackTick;
    }

    private void OnFeedbackTick(object? sender, object e) => RefreshFeedback();

    /// <summary>
    /// The work is queued onto this element's dispatcher queue. The IsLoaded check skips it if the
    /// panel was unloaded before the queued work ran.
    /// </summary>
    private void OnLanguageChanged() =>
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!IsLoaded) return;
            RefreshLabels();
            RefreshFeedback();
        });

    private void OnPanelOpenLightStudio() => OpenLightStudioRequested?.Invoke();

    /// <summary>
    /// Sets text that depends only on the current language. The welcome title and body set here are
    /// defaults that RefreshFeedback replaces while enhancement is enabled.
    /// </summary>
    private void RefreshLabels()
    {
        _welcomeTitle.Text = L10n.L("v21_hub/banner/welcome_title");
        _welcomeBody.Text = L10n.L("v21_hub/banner/welcome_body");
        _welcomeGuideBtn.Content = L10n.L("v21_hub/top_guide_btn");
        _signalStripTitle.Text = L10n.L("v21_hub/signal/title");
        _usb2WarnText.Text = L10n.L("v21_hub/signal/badge_usb2_warn");
        CaptureSourceCard.Title = L10n.L("sidebar/ia/card/capture_source_hw");
        CaptureSourceCard.Subtitle = L10n.L("sidebar/ia/note/capture_source_hw");
        CaptureSourceCard.SetBadge(L10n.L("sidebar/ia/badge/hardware"), JDThemeBrushes.InfoSubtle, JDThemeBrushes.Info);
        EnhanceSection.SetBadge(L10n.L("sidebar/ia/badge/software_enhance"), JDThemeBrushes.WarningSubtle, JDThemeBrushes.Warning);
        _enhanceScopeText.Text = L10n.L("sidebar/ia/note/software_enhance_scope");
    }

    private void RefreshFeedback()
    {
        var cfg = PreviewVideoEnhancement.CurrentConfig;
        var vm = DataContext as MainViewModel;
        var diagOk = PreviewVideoEnhancement.TryGetDiagnostics(out var diag);
        // The native source size wins when it is positive. Otherwise the view model's frame size
        // is used, and the value is 0 when there is no MainViewModel.
        var (nativeW, nativeH) = VideoEnhancementControls.TryReadNativeSourceExtent();
        var w = nativeW > 0 ? nativeW : vm?.ActualFrameWidth ?? 0;
        var h = nativeH > 0 ? nativeH : vm?.ActualFrameHeight ?? 0;
        // Frame rate is the highest of three sources. For example, diagnostics at 59.9, a measured
        // rate of 0 and a current rate of 60 give 60. Failed diagnostics count as 0.
        var measured = Math.Max(
            diagOk ? diag.SubmittedFps : 0,
            Math.Max(vm?.CaptureService.MeasuredFps ?? 0, vm?.CaptureService.CurrentFps ?? 0));
        // Normalizes format names, so " mjpg " and "JPEG" both become "MJPEG" and "YUYV" becomes
        // "YUY2". A missing view model gives an empty string.
        var fmt = (vm?.CaptureService.PixelFormat ?? string.Empty).Trim().ToUpperInvariant();
        var canonicalFormat = fmt switch
        {
            "MJPG" or "JPEG" => "MJPEG",
            "YUYV" => "YUY2",
            _ => fmt,
        };
        var isMjpeg = string.Equals(canonicalFormat, "MJPEG", StringComparison.Ordinal);
        // Warns for MJPEG when the width is unknown or the frame has at least 1920×1080 pixels.
        // For example, 1920×1080 is 2,073,600 pixels, which triggers the warning, while 1280×720
        // does not.
        var usb2Warn = isMjpeg && (w == 0 || w * h >= 1920 * 1080);
        var isHdr = cfg.ColorEncoding == 1;

        // A known width is enough to show the strip even when capture is not reported as running.
        // Otherwise the strip and the USB warning are both hidden, and the GPU probe is skipped.
        if (vm?.CaptureService.IsCapturing == true || w > 0)
        {
            // Pill row (device / res+fps / format / USB / HDR)
            _signalStripBorder.Visibility = Visibility.Visible;
            // Falls back from the selected device to the USB details and then to "UVC". Names
            // longer than 24 characters are cut to 23 characters plus an ellipsis, so the result
            // is 24 characters.
            var deviceName = vm?.SelectedVideoDevice?.Name ?? vm?.UsbDeviceDetails?.DeviceName ?? "UVC";
            if (deviceName.Length > 24)
                deviceName = deviceName[..23] + "…";
            _pillDeviceText.Text = deviceName;

            if (w > 0 && h > 0)
            {
                // The frame-rate suffix appears only above 1 fps and is rounded, so 1920×1080 at
                // 59.94 fps reads "1920×1080@60".
                var fpsLabel = measured > 1 ? $"@{Math.Round(measured)}" : string.Empty;
                _pillResFpsText.Text = $"{w}×{h}{fpsLabel}";
                _pillResFpsBorder.Visibility = Visibility.Visible;
            }
            else
            {
                _pillResFpsBorder.Visibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(canonicalFormat))
            {
                _pillFormatText.Text = canonicalFormat;
                // Only MJPEG gets the warning tone and its matching foreground; every other format
                // uses the neutral background with primary text.
                var formatTone = isMjpeg ? JDThemeBrushes.Tone.Warning : JDThemeBrushes.Tone.Neutral;
                _pillFormatBorder.Background = JDThemeBrushes.Bg(formatTone);
                _pillFormatText.Foreground = isMjpeg ? JDThemeBrushes.Fg(formatTone) : JDThemeBrushes.TextPrimary;
                _pillFormatBorder.Visibility = Visibility.Visible;
            }
            else
            {
                _pillFormatBorder.Visibility = Visibility.Collapsed;
            }

            // The USB pill appears in two cases. The MJPEG bandwidth warning shows as "USB 2.0" in
            // the warning tone. YUY2 or NV12 at a width of at least 1280 shows as "USB 3.0" in the
            // success tone. For example, YUY2 1280×720 shows USB 3.0, while MJPEG 1280×720 shows
            // no pill.
            var isHighBandwidthUncompressed = !isMjpeg && (canonicalFormat == "YUY2" || canonicalFormat == "NV12");
            var showUsbPill = usb2Warn || (isHighBandwidthUncompressed && w >= 1280);
            if (showUsbPill)
            {
                var usbTone = usb2Warn ? JDThemeBrushes.Tone.Warning : JDThemeBrushes.Tone.Success;
                var usbLabel = usb2Warn ? "USB 2.0" : "USB 3.0";
                _pillUsbText.Text = usbLabel;
                _pillUsbText.Foreground = JDThemeBrushes.Fg(usbTone);
                _pillUsbBorder.Background = JDThemeBrushes.Bg(usbTone);
                _pillUsbBorder.Visibility = Visibility.Visible;
            }
            else
            {
                _pillUsbBorder.Visibility = Visibility.Collapsed;
            }

            // The HDR pill is never collapsed here; it shows either HDR in the info tone or SDR in
            // the neutral tone.
            var hdrTone = isHdr ? JDThemeBrushes.Tone.Info : JDThemeBrushes.Tone.Neutral;
            _pillHdrText.Text = isHdr ? "HDR" : "SDR";
            _pillHdrText.Foreground = JDThemeBrushes.Fg(hdrTone);
            _pillHdrBorder.Background = JDThemeBrushes.Bg(hdrTone);

            _usb2WarnText.Visibility = usb2Warn ? Visibility.Visible : Visibility.Collapsed;

            // GPU perf (only when enhancement is active and GPU timing data exists)
            if (cfg.Enabled != 0 && diagOk && diag.GpuMeanMs > 0.01)
            {
                // P95 falls back to the mean when it is not above 0.01 ms. The tone is success up
                // to 2.5 ms, warning up to 6.0 ms and danger above that. For example, a mean of
                // 1.8 and a P95 of 3.1 read "GPU 1.8ms (P95 3.1)" in the warning tone. Invariant
                // culture keeps the decimal point regardless of locale.
                var gpuP95 = diag.GpuP95Ms > 0.01 ? diag.GpuP95Ms : diag.GpuMeanMs;
                _signalGpuPerfText.Text = string.Create(
                    System.Globalization.CultureInfo.InvariantCulture,
                    $"GPU {diag.GpuMeanMs:F1}ms (P95 {gpuP95:F1})");
                var gpuTone = gpuP95 <= 2.5 ? JDThemeBrushes.Tone.Success
                    : gpuP95 <= 6.0 ? JDThemeBrushes.Tone.Warning
                    : JDThemeBrushes.Tone.Danger;
                _signalGpuPerfText.Foreground = JDThemeBrushes.Fg(gpuTone);
                _signalGpuPerfText.Visibility = Visibility.Visible;
            }
            else
            {
                _signalGpuPerfText.Visibility = Visibility.Collapsed;
            }

            RefreshGpuProbeSummary();
        }
        else
        {
            _signalStripBorder.Visibility = Visibility.Collapsed;
            _usb2WarnText.Visibility = Visibility.Collapsed;
        }

        // With enhancement off, the welcome texts are restored and no status text is built.
        if (cfg.Enabled == 0)
        {
            _welcomeTitle.Text = L10n.L("v21_hub/banner/welcome_title");
            _welcomeBody.Text = L10n.L("v21_hub/banner/welcome_body");
            return;
        }

        _welcomeTitle.Text = L10n.L("video_enhancement/title");
        // The extra lines are added only when diagnostics succeed, the renderer is not being
        // waited on, ActiveMode is 1 and a working width is known.
        var feedback = L10n.L(PreviewVideoEnhancement.CurrentStatusResourceKey());
        if (!PreviewVideoEnhancement.IsWaitingForRenderer && diagOk && diag.ActiveMode == 1 && diag.WorkingWidth > 0)
        {
            if (w > 0 && h > 0)
            {
                // Shows the source size next to the working size, and adds the native-size note
                // when the two match exactly.
                feedback += "\n" + L10n.L("v21_hub/feedback/input", $"{w}×{h}", $"{diag.WorkingWidth}×{diag.WorkingHeight}");
                if (w == diag.WorkingWidth && h == diag.WorkingHeight)
                    feedback += "\n" + L10n.L("v21_hub/feedback/native_size");
            }

            // The frame-generation note needs FrameGenMode 1 and at least 45 fps. The SDR note
            // appears when HDR input mode is 1 but the color encoding is not HDR.
            if (cfg.FrameGenMode == 1 && measured >= 45.0)
                feedback += "\n" + L10n.L("v21_hub/feedback/native_fps");
            if (cfg.HdrInputMode == 1 && !isHdr)
                feedback += "\n" + L10n.L("v21_hub/feedback/sdr");
        }

        _welcomeBody.Text = feedback;
    }

    /// <summary>
    /// Probes at most once every five seconds and reuses the cached result between probes. A failed
    /// probe is cached for the same interval, so the adapter text stays hidden until the next
    /// attempt.
    /// </summary>
    private void RefreshGpuProbeSummary()
    {
        if (DateTime.UtcNow - _lastGpuProbeUtc >= TimeSpan.FromSeconds(5))
        {
            _hasGpuProbe = PreviewVideoEnhancement.TryGetGpuHardwareProbe(out _cachedGpuProbe);
            _lastGpuProbeUtc = DateTime.UtcNow;
        }

        if (!_hasGpuProbe)
        {
            _gpuAdapterText.Visibility = Visibility.Collapsed;
            _hybridGpuWarnText.Visibility = Visibility.Collapsed;
            return;
        }

        var adapterName = _cachedGpuProbe.GetAdapterName();
        // When the probe returns a blank name, the label falls back to a generic hardware-GPU or
        // WARP name, depending on IsHardwareAdapter.
        if (string.IsNullOrWhiteSpace(adapterName))
            adapterName = _cachedGpuProbe.IsHardwareAdapter != 0 ? "D3D11 Hardware GPU" : "WARP Software";

        var gpuKind = _cachedGpuProbe.IsIntegratedAdapter != 0 ? "iGPU" : "dGPU";
        // The list always starts with two fixed entries and adds RTX VSR and VRR support only when
        // the probe reports them. For example, this can produce "Name (dGPU) · SM5.0+CAS / Shader
        // optical flow / RTX VSR".
        var capabilityBits = new List<string> { "SM5.0+CAS", "Shader optical flow" };
        if (_cachedGpuProbe.NvidiaRtxVsrProbeReady != 0)
            capabilityBits.Add("RTX VSR");
        if (_cachedGpuProbe.AllowTearingSupported != 0)
            capabilityBits.Add("VRR-capable present");

        _gpuAdapterText.Text = $"{adapterName} ({gpuKind}) · {string.Join(" / ", capabilityBits)}";
        _gpuAdapterText.Visibility = Visibility.Visible;

        // The hybrid warning is shown only when the probe reports running on an integrated adapter
        // while a discrete one is present, and it is hidden on every other successful probe.
        if (_cachedGpuProbe.RunningOnIntegratedWithDiscrete != 0)
        {
            _hybridGpuWarnText.Text = L10n.L("v21_hub/signal/hybrid_gpu_warn");
            _hybridGpuWarnText.Visibility = Visibility.Visible;
        }
        else
        {
            _hybridGpuWarnText.Visibility = Visibility.Collapsed;
        }
    }
}
