/*
 * Supplies the sidebar's bindable values: list indexes derived from the view model's recording
 * settings, localized labels looked up through L10n, and text and visibility for the update badge
 * and the image-adjustment lock. Hardware encoder support is probed once through CaptureCore and
 * kept in static fields, so every later read of the encoder status string reuses that result. Each
 * getter reads the current ViewModel when called and falls back to a fixed default when it is
 * null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Windows.System;
using Microsoft.UI.Dispatching;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Interop;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace SelvoNor.Controls;

public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
{
    private readonly HashSet<Expander> _bringIntoViewExpanders = new();

    #region Data Bindings

    private static void EnsureHwEncodersProbed()
    {
        // A negative value means the probe has not run yet; any value of zero or more, including
        // the zero written on failure, stops further probing.
        if (s_probedHwEncoders >= 0) return;
        try
        {
            // The native call fills this buffer with the GPU vendor name, limited to the
            // 128-character capacity passed with it.
            var vendorBuf = new System.Text.StringBuilder(128);
            if (CaptureCore.cc_probe_video_encoders(out var hevc, out var av1, vendorBuf, vendorBuf.Capacity) == 0)
            {
                // Packs the result into bit flags, 1 for HEVC and 2 for AV1, so a GPU with both
                // gives 3.
                s_probedHwEncoders = (hevc != 0 ? 1 : 0) | (av1 != 0 ? 2 : 0);
                s_probedGpuVendor = vendorBuf.ToString().Trim();
                return;
            }
        }
        catch { }
        // Reached when the native call returns nonzero or throws; the flags become 0, so only
        // H.264 is listed, and the vendor field is left as it was.
        s_probedHwEncoders = 0;
    }

    /// <summary>
    /// Enum values are cast straight to indexes, so the enum order must match the order of the
    /// bound items; without a ViewModel index 0 is selected.
    /// </summary>
    public int CodecIndex => ViewModel is { } vm ? (int)vm.Settings.Codec : 0;
    public int ContainerIndex => ViewModel is { } vm ? (int)vm.Settings.Container : 0;
    public int RateControlIndex => ViewModel is { } vm ? (int)vm.Settings.RateControl : 0;
    /// <summary>
    /// Unlike the other indexes, bitrate falls back to 1 rather than 0 when there is no ViewModel.
    /// </summary>
    public int BitrateIndex => ViewModel is { } vm ? (int)vm.Settings.Bitrate : 1;
    /// <summary>
    /// A one-frame tolerance maps 59–61 to index 1 and 29–31 to index 2; any other value, or a
    /// missing ViewModel, selects index 0.
    /// </summary>
    public int MaxFpsIndex => ViewModel?.Settings.MaxFps switch
    {
        >= 59 and <= 61 => 1,
        >= 29 and <= 31 => 2,
        _ => 0
    };
    /// <summary>
    /// Values other than 128, 256 and 320 land on index 1, where the 192 default also lands, so 160
    /// is shown in the same slot as 192.
    /// </summary>
    public int AudioBitrateIndex => (ViewModel?.Settings.AudioBitrateKbps ?? 192) switch
    {
        128 => 0,
        256 => 2,
        320 => 3,
        _ => 1
    };

    public string HwEncoderStatusDisplay
    {
        get
        {
            EnsureHwEncodersProbed();
            // H.264 is always listed; with flags 3 and vendor V the result reads "<label>: H.264 /
            // HEVC / AV1 · V", and an empty vendor drops the " · " suffix.
            var codecs = new List<string>(3) { "H.264" };
            if ((s_probedHwEncoders & 1) != 0) codecs.Add("HEVC");
            if ((s_probedHwEncoders & 2) != 0) codecs.Add("AV1");
            var vendor = string.IsNullOrEmpty(s_probedGpuVendor) ? string.Empty : " · " + s_probedGpuVendor;
            return L10n.L("recording/hw_encoder") + ": " + string.Join(" / ", codecs) + vendor;
        }
    }
    public string ContainerHeader => L10n.L("recording/container");
    public string FpsLimitHeader => L10n.L("recording/fps_limit");
    public string FpsLimitFollowLabel => L10n.L("win/recording/fps_follow_source");
    public string RateControlHeader => L10n.L("recording/rate_control");
    public string AudioBitrateHeader => L10n.L("recording/audio_bitrate");

    /// <summary>
    /// Each tuple pairs a slider with its row and its reset value: 0 for brightness, 1 for contrast
    /// and saturation.
    /// </summary>
    internal (Slider Slider, FrameworkElement Row, double ResetValue)[] ClassicBcsRows =>
        [(BrightnessSlider, ClassicBrightnessRow, 0), (ContrastSlider, ClassicContrastRow, 1), (SaturationSlider, ClassicSaturationRow, 1)];
    internal FrameworkElement ClassicBcsLockHost => ClassicBcsLockHostElement;

    public string BasicCorrectionTitle => L10n.L("win/adjust/filter_title");
    public string BasicCorrectionSubtitle => L10n.L("win/adjust/filter_subtitle");
    public string CpuSidebarLabel => L10n.L("sidebar/cpu_label");
    public string MemorySidebarLabel => L10n.L("sidebar/memory_label");
    public string TemperatureSidebarLabel => L10n.L("sidebar/temperature_label");
    public string ManufacturerLabel => L10n.L("sidebar/manufacturer_label");
    public string CopyDiagnosticsLabel => L10n.L("sidebar/copy_diagnostics");
    public string OpenLogDirLabel => L10n.L("sidebar/open_log_dir");
    public string DiagnosticsLabel => L10n.L("sidebar/diagnostics");
    public string LogPanelTitle => L10n.L("sidebar/log_panel_title");
    public string CopyLogLabel => L10n.L("sidebar/copy_log");
    public string TroubleshootLabel => L10n.L("sidebar/troubleshoot_link");
    public string AndroidPhoneSourceLabel => L10n.L("android_source/title");
    public string HubFirmwareLabel => L10n.L("hub_firmware/title");
    public string ShortcutsLabel => L10n.L("sidebar/shortcuts");
    public string AboutLabel => L10n.L("sidebar/about_link");
    public string UpdateCenterLabel => L10n.L("settings/update_center");
    public string TourLabel => L10n.L("firstrun/menu");
    public string HelpCenterLabel => L10n.L("help/center");
    /// <summary>
    /// All four badge properties test HasUpdateBadge, so they switch together; without a badge the
    /// text is empty, and the About name and tooltip fall back to the plain About label.
    /// </summary>
    public Visibility UpdateBadgeVisibility => (ViewModel?.HasUpdateBadge ?? false) ? Visibility.Visible : Visibility.Collapsed;
    public string UpdateBadgeText => (ViewModel?.HasUpdateBadge ?? false) ? L10n.L("update/available", ViewModel.UpdateBadgeVersion) : "";
    public string AboutAutomationName => (ViewModel?.HasUpdateBadge ?? false) ? AboutLabel + ": " + UpdateBadgeText : AboutLabel;
    public string AboutUpdateTooltip => (ViewModel?.HasUpdateBadge ?? false) ? UpdateBadgeText : AboutLabel;
    public string ReviewOnboardingLabel => L10n.L("settings/review_onboarding");
    public string AutomaticUpdateCheckLabel => L10n.L("settings/auto_check_updates");
    public string FeedbackLabel => L10n.L("diagnose/entry/label");
    public string ClearCompatibilityMemoryLabel => L10n.L("sidebar/clear_compatibility_memory");
    public string PrivacyLabel => L10n.L("sidebar/privacy_link");
    public string TermsLabel => L10n.L("sidebar/terms_link");
    public string AppearanceLabel => L10n.L("settings/appearance");
    public string AppearanceSystemLabel => L10n.L("appearance/system");
    public string AppearanceLightLabel => L10n.L("appearance/light");
    public string AppearanceDarkLabel => L10n.L("appearance/dark");

    /// <summary>
    /// These two visibilities are always opposite; a null ViewModel counts as locked and shows the
    /// locked icon.
    /// </summary>
    public Visibility AdjustmentUnlockedIconVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Visible : Visibility.Collapsed;

    public Visibility AdjustmentLockedIconVisibility =>
        ViewModel?.IsImageAdjustmentUnlocked == true ? Visibility.Collapsed : Visibility.Visible;

    public string ProAdjustmentLockedHint => L10n.L("pro/adjustment_locked");
    #endregion
}
