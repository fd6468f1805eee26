using System;
using System.Collections.Generic;
using System.Globalization;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using VideoEnhancementConfigV21 = SelvoNor.Interop.CaptureCore.VideoEnhancementConfigV21;
using VideoEnhancementDiagnosticsV21 = SelvoNor.Interop.CaptureCore.VideoEnhancementDiagnosticsV21;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    /// <summary>
    /// Config edits are passed by ref so a lambda can change fields of the struct copy taken from
    /// CurrentConfig before it is applied as a whole.
    /// </summary>
    private delegate void ConfigMutator(ref VideoEnhancementConfigV21 cfg);
    private delegate void FloatSetter(ref VideoEnhancementConfigV21 cfg, float value);

    private DispatcherTimer? _telemetryTimer;
    private bool _isSyncingUi;
    private bool _lastApplyRejected;
    private WindowsOverlayModuleInspector.Snapshot _overlaySnapshot = new(WindowsOverlayModuleInspector.InspectionState.Unavailable, []);
    private DateTime _lastOverlayInspectionUtc = DateTime.MinValue;

    private static readonly PreviewVideoEnhancement.PresetKind[] SelectablePresets =
    [
        PreviewVideoEnhancement.PresetKind.ConsoleCrisp,
        PreviewVideoEnhancement.PresetKind.StreamClean,
        PreviewVideoEnhancement.PresetKind.SupersampleAa,
        PreviewVideoEnhancement.PresetKind.LowLatency,
        PreviewVideoEnhancement.PresetKind.Custom
    ];
    private static readonly PreviewVideoEnhancement.ResolutionKind[] SelectableResolutions =
    [
        PreviewVideoEnhancement.ResolutionKind.AutoViewport,
        PreviewVideoEnhancement.ResolutionKind.Target1440P,
        PreviewVideoEnhancement.ResolutionKind.Target4K,
        PreviewVideoEnhancement.ResolutionKind.Supersample2X,
        PreviewVideoEnhancement.ResolutionKind.NativeClean
    ];
    private static readonly PreviewVideoEnhancement.CompareKind[] SelectableCompares =
    [
        PreviewVideoEnhancement.CompareKind.Off,
        PreviewVideoEnhancement.CompareKind.SplitVertical,
        PreviewVideoEnhancement.CompareKind.SplitHorizontal,
        PreviewVideoEnhancement.CompareKind.ResidualHeat,
        PreviewVideoEnhancement.CompareKind.Original
    ];
    private static readonly PreviewVideoEnhancement.DualPassKind[] SelectableDualPass =
    [
        PreviewVideoEnhancement.DualPassKind.SinglePass,
        PreviewVideoEnhancement.DualPassKind.AutoCascade,
        PreviewVideoEnhancement.DualPassKind.ForcedTwoStage
    ];
    private static readonly PreviewVideoEnhancement.AaPlacementKind[] SelectableAaPlacements =
    [
        PreviewVideoEnhancement.AaPlacementKind.Off,
        PreviewVideoEnhancement.AaPlacementKind.PreSr,
        PreviewVideoEnhancement.AaPlacementKind.PostSr,
        PreviewVideoEnhancement.AaPlacementKind.Both
    ];
    private static readonly PreviewVideoEnhancement.HdrInputKind[] SelectableHdrModes =
    [
        PreviewVideoEnhancement.HdrInputKind.Bypass,
        PreviewVideoEnhancement.HdrInputKind.ToneMapProxy
    ];

    public VideoEnhancementControls()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        RootPanel.Visibility = PreviewVideoEnhancement.IsExperimentalEnabled ? Visibility.Visible : Visibility.Collapsed;
        L10n.LanguageChanged += OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged += OnEnhancementStateChanged;
        EnsureTelemetryTimer();
        ApplyLocalizedStrings();
        SyncUiFromState();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged -= OnLanguageChanged;
        PreviewVideoEnhancement.StateChanged -= OnEnhancementStateChanged;
        StopTelemetryTimer();
    }

    private void OnLanguageChanged()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!IsLoaded)
            {
                return;
            }

            ApplyLocalizedStrings();
            SyncUiFromState();
        });
    }

    private void OnEnhancementStateChanged()
    {
        if (DispatcherQueue.HasThreadAccess)
        {
            if (IsLoaded)
            {
                SyncUiFromState();
            }
        }
        else
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (IsLoaded)
                {
                    SyncUiFromState();
                }
            });
        }
    }

    private void EnsureTelemetryTimer()
    {
        if (_telemetryTimer is not null)
        {
            return;
        }

        _telemetryTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(500)
        };
        _telemetryTimer.Tick += (_, _) => RefreshDiagnosticsOnly();
    }

    private void StopTelemetryTimer()
    {
        _telemetryTimer?.Stop();
        _telemetryTimer = null;
    }

    private void ApplyLocalizedStrings()
    {
        _isSyncingUi = true;
        try
        {
            var title = L10n.L("video_enhancement/title");
            TitleText.Text = title;
            AutomationProperties.SetName(EnableToggle, title);
            ResumeBudgetButton.Content = L10n.L("video_enhancement/reset_budget");

            ScopeText.Text = L10n.L("video_enhancement/scope");
            PresetCombo.Header = L10n.L("video_enhancement/preset_label");
            PresetCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.PresetKind preset in SelectablePresets)
            {
                PresetCombo.Items.Add(PresetLabel(preset));
            }

            ResolutionCombo.Header = L10n.L("video_enhancement/resolution_label");
            ResolutionCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.ResolutionKind mode in SelectableResolutions)
            {
                ResolutionCombo.Items.Add(ResolutionLabel(mode));
            }

            CompareCombo.Header = L10n.L("video_enhancement/compare/mode");
            CompareCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.CompareKind compare in SelectableCompares)
            {
                CompareCombo.Items.Add(CompareLabel(compare));
            }

            SplitPositionLabel.Text = L10n.L("video_enhancement/compare/split_position");
            AutomationProperties.SetName(SplitPositionSlider, L10n.L("video_enhancement/compare/split_position"));
            RotationLabel.Text = L10n.L("video_enhancement/rotation");
            AutomationProperties.SetName(RotationButton, L10n.L("video_enhancement/rotation"));
            MasterStrengthLabel.Text = L10n.L("video_enhancement/strength");
            AutomationProperties.SetName(MasterStrengthSlider, L10n.L("video_enhancement/strength"));

            var advanced = L10n.L("video_enhancement/advanced");
            AdvancedHeaderText.Text = advanced;
            AutomationProperties.SetName(AdvancedExpander, advanced);
            DualSrCombo.Header = L10n.L("video_enhancement/dual_sr_label");
            DualSrCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.DualPassKind mode in SelectableDualPass)
            {
                DualSrCombo.Items.Add(DualPassLabel(mode));
            }

            AaPlacementCombo.Header = L10n.L("video_enhancement/aa_placement");
            AaPlacementCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.AaPlacementKind mode in SelectableAaPlacements)
            {
                AaPlacementCombo.Items.Add(AaPlacementLabel(mode));
            }

            HdrModeCombo.Header = L10n.L("video_enhancement/hdr_mode");
            HdrModeCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.HdrInputKind mode in SelectableHdrModes)
            {
                HdrModeCombo.Items.Add(HdrModeLabel(mode));
            }

            DenoiseLabel.Text = L10n.L("video_enhancement/clean/denoise");
            DebandLabel.Text = L10n.L("video_enhancement/clean/deband");
            CleanStackToggle.Header = L10n.L("video_enhancement/clean/stack_enable");
            CleanLayer2Label.Text = L10n.L("video_enhancement/clean/layer2_weight");
            SharpnessLabel.Text = L10n.L("video_enhancement/detail/sharpness");
            AntiRingingLabel.Text = L10n.L("video_enhancement/detail/anti_ringing");
            SecondPassDetailToggle.Header = L10n.L("video_enhancement/detail/second_pass_enable");
            SecondSharpnessLabel.Text = L10n.L("video_enhancement/detail/second_pass_sharpness");
            SecondAntiRingingLabel.Text = L10n.L("video_enhancement/detail/second_pass_anti_ringing");
            HudProtectLabel.Text = L10n.L("video_enhancement/protect/hud");
            SkinProtectLabel.Text = L10n.L("video_enhancement/protect/skin");
            PictureEnableToggle.Header = L10n.L("video_enhancement/picture/enable");
            PictureAutoToggle.Header = L10n.L("video_enhancement/picture/auto");
            PictureAutoAmountLabel.Text = L10n.L("video_enhancement/picture/auto_amount");
            AdoptAutoPictureButton.Content = L10n.L("video_enhancement/picture/adopt_auto");
            ShadowLiftLabel.Text = L10n.L("video_enhancement/picture/shadow_lift");
            HighlightProtectLabel.Text = L10n.L("video_enhancement/picture/highlight_protect");
            ClarityLabel.Text = L10n.L("video_enhancement/picture/clarity");
            VibranceLabel.Text = L10n.L("video_enhancement/picture/vibrance");
            ChromaKeepLabel.Text = L10n.L("video_enhancement/picture/chroma_keep");
            HueShiftLabel.Text = L10n.L("video_enhancement/picture/hue_shift");
            NeutralBalanceLabel.Text = L10n.L("video_enhancement/picture/neutral_balance");
            LumaKeepLabel.Text = L10n.L("video_enhancement/picture/luma_keep");
            LocalCompressionLabel.Text = L10n.L("video_enhancement/picture/local_compression");
            TemporalStabilityLabel.Text = L10n.L("video_enhancement/picture/temporal_stability");

            var troubleshoot = L10n.L("video_enhancement/troubleshoot/title");
            TroubleshootHeaderText.Text = troubleshoot;
            AutomationProperties.SetName(TroubleshootExpander, troubleshoot);
            TroubleshootBlackScreenText.Text = "• " + L10n.L("video_enhancement/troubleshoot/black_screen");
            TroubleshootAudioText.Text = "• " + L10n.L("video_enhancement/troubleshoot/audio");
            TroubleshootColorHdrText.Text = "• " + L10n.L("video_enhancement/troubleshoot/color_hdr");
            TroubleshootFpsStutterText.Text = "• " + L10n.L("video_enhancement/troubleshoot/fps_stutter");
            TroubleshootLatencyText.Text = "• " + L10n.L("video_enhancement/troubleshoot/latency");
        }
        finally
        {
            _isSyncingUi = false;
        }
    }

    /// <summary>
    /// Pushes the current config into every control. _isSyncingUi is held for the whole write, so
    /// the ValueChanged, Toggled and SelectionChanged handlers that fire return early and do not
    /// apply the values back as user edits. Clearing happens in finally so an exception cannot
    /// leave every handler muted.
    /// </summary>
    private void SyncUiFromState()
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled)
        {
            RootPanel.Visibility = Visibility.Collapsed;
            _telemetryTimer?.Stop();
            return;
        }
        RootPanel.Visibility = Visibility.Visible;

        var config = PreviewVideoEnhancement.CurrentConfig;
        var enabled = config.Enabled != 0;
        _isSyncingUi = true;
        try
        {
            EnableToggle.IsOn = enabled;
            ActiveBodyPanel.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;

            // While the feature is off, Preset holds Off, which is not in SelectablePresets. The
            // last non-off preset is shown instead, so turning the feature back on and the combo
            // agree.
            var displayedPreset = config.Preset == (int)PreviewVideoEnhancement.PresetKind.Off
                ? PreviewVideoEnhancement.LastNonOffPreset
                : (PreviewVideoEnhancement.PresetKind)config.Preset;
            // IndexOf returns -1 for a value not in the selectable list. Math.Max turns that into
            // the first entry rather than leaving the combo with no selection.
            PresetCombo.SelectedIndex = Math.Max(0, Array.IndexOf(SelectablePresets, displayedPreset));
            ResolutionCombo.SelectedIndex = Math.Max(
                0,
                Array.IndexOf(SelectableResolutions, (PreviewVideoEnhancement.ResolutionKind)config.ResolutionMode));
            CompareCombo.SelectedIndex = Math.Max(0, Array.IndexOf(SelectableCompares, (PreviewVideoEnhancement.CompareKind)config.CompareMode));
            SplitPositionPanel.Visibility = config.CompareMode is (int)PreviewVideoEnhancement.CompareKind.SplitVertical
                or (int)PreviewVideoEnhancement.CompareKind.SplitHorizontal
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The slider is clamped to 10–90% so the split line never sits on an edge, but the
            // text shows the raw stored value, so a stored 0.05 shows "5%" with the slider at 10%.
            SplitPositionSlider.Value = Math.Clamp(config.SplitPosition, 0.10f, 0.90f);
            SplitPositionValueText.Text = FormatPercent(config.SplitPosition);
            // Only the low two bits count, so any stored turn count maps to 0, 90, 180 or 270
            // degrees. For example, 5 & 3 = 1 gives "90°".
            RotationButton.Content = $"{((config.RotationQuarterTurns & 3) * 90)}° ↻";

            // Strength goes up to 5, so the label can read up to "500%".
            MasterStrengthSlider.Value = Math.Clamp(config.PictureStrengthMix, 0f, 5f);
            MasterStrengthValueText.Text = FormatPercent(config.PictureStrengthMix);

            DualSrCombo.SelectedIndex = Math.Max(0, Array.IndexOf(SelectableDualPass, (PreviewVideoEnhancement.DualPassKind)config.DualPassMode));
            AaPlacementCombo.SelectedIndex = Math.Max(
                0,
                Array.IndexOf(SelectableAaPlacements, (PreviewVideoEnhancement.AaPlacementKind)config.AaPlacement));
            HdrModeCombo.SelectedIndex = Math.Max(
                0,
                Array.IndexOf(SelectableHdrModes, (PreviewVideoEnhancement.HdrInputKind)config.HdrInputMode));

            DenoiseSlider.Value = Math.Clamp(config.CleanDenoise, 0f, 1f);
            DenoiseValueText.Text = FormatPercent(config.CleanDenoise);
            DebandSlider.Value = Math.Clamp(config.CleanDeband, 0f, 1f);
            DebandValueText.Text = FormatPercent(config.CleanDeband);

            // The layer-2 weight slider is shown only when two or more clean layers are set. The
            // UI writes only 2 or 0.
            var cleanStackEnabled = config.CleanLayerCount >= 2;
            CleanStackToggle.IsOn = cleanStackEnabled;
            CleanLayer2Panel.Visibility = cleanStackEnabled ? Visibility.Visible : Visibility.Collapsed;
            CleanLayer2Slider.Value = Math.Clamp(config.CleanLayer1Weight, 0f, 1f);
            CleanLayer2ValueText.Text = FormatPercent(config.CleanLayer1Weight);

            SharpnessSlider.Value = Math.Clamp(config.DetailSharpness, 0f, 1f);
            SharpnessValueText.Text = FormatPercent(config.DetailSharpness);
            AntiRingingSlider.Value = Math.Clamp(config.DetailAntiRinging, 0f, 1f);
            AntiRingingValueText.Text = FormatPercent(config.DetailAntiRinging);
            var secondPassEnabled = config.SecondPassDetailEnabled != 0;
            SecondPassDetailToggle.IsOn = secondPassEnabled;
            SecondPassDetailPanel.Visibility = secondPassEnabled ? Visibility.Visible : Visibility.Collapsed;
            SecondSharpnessSlider.Value = Math.Clamp(config.SecondPassSharpness, 0f, 1f);
            SecondSharpnessValueText.Text = FormatPercent(config.SecondPassSharpness);
            SecondAntiRingingSlider.Value = Math.Clamp(config.SecondPassAntiRinging, 0f, 1f);
            SecondAntiRingingValueText.Text = FormatPercent(config.SecondPassAntiRinging);
            HudProtectSlider.Value = Math.Clamp(config.HudTextProtection, 0f, 1f);
            HudProtectValueText.Text = FormatPercent(config.HudTextProtection);
            SkinProtectSlider.Value = Math.Clamp(config.SkinProtection, 0f, 1f);
            SkinProtectValueText.Text = FormatPercent(config.SkinProtection);

            var automatic = config.PictureAutomatic != 0;
            var pictureEnabled = config.PictureEnabled != 0;
            PictureEnableToggle.IsOn = pictureEnabled;
            PictureControlsPanel.Visibility = pictureEnabled ? Visibility.Visible : Visibility.Collapsed;
            PictureAutoToggle.IsOn = automatic;
            PictureAutoPanel.Visibility = automatic ? Visibility.Visible : Visibility.Collapsed;
            // The manual and automatic picture panels are mutually exclusive. Exactly one is
            // visible whenever picture controls are shown.
            PictureManualPanel.Visibility = !automatic ? Visibility.Visible : Visibility.Collapsed;
            PictureAutoAmountSlider.Value = Math.Clamp(config.PictureAutoAmount, 0f, 1f);
            PictureAutoAmountValueText.Text = FormatPercent(config.PictureAutoAmount);
            ShadowLiftSlider.Value = Math.Clamp(config.ShadowLift, -0.5f, 0.5f);
            ShadowLiftValueText.Text = FormatSigned(config.ShadowLift);
            HighlightProtectSlider.Value = Math.Clamp(config.HighlightProtect, 0f, 1f);
            HighlightProtectValueText.Text = FormatPercent(config.HighlightProtect);
            ClaritySlider.Value = Math.Clamp(config.Clarity, -0.5f, 0.5f);
            ClarityValueText.Text = FormatSigned(config.Clarity);
            VibranceSlider.Value = Math.Clamp(config.Vibrance, -0.5f, 0.5f);
            VibranceValueText.Text = FormatSigned(config.Vibrance);
            ChromaKeepSlider.Value = Math.Clamp(config.ChromaKeep, 0f, 1f);
            ChromaKeepValueText.Text = FormatPercent(config.ChromaKeep);
            HueShiftSlider.Value = Math.Clamp(config.HueShift, -0.25f, 0.25f);
            HueShiftValueText.Text = FormatSigned(config.HueShift);
            NeutralBalanceSlider.Value = Math.Clamp(config.NeutralBalance, 0f, 1f);
            NeutralBalanceValueText.Text = FormatPercent(config.NeutralBalance);
            LumaKeepSlider.Value = Math.Clamp(config.LumaKeep, 0f, 1f);
            LumaKeepValueText.Text = FormatPercent(config.LumaKeep);
            LocalCompressionSlider.Value = Math.Clamp(config.LocalCompression, 0f, 1f);
            LocalCompressionValueText.Text = FormatPercent(config.LocalCompression);
            TemporalStabilitySlider.Value = Math.Clamp(config.TemporalStability, 0f, 1f);
            TemporalStabilityValueText.Text = FormatPercent(config.TemporalStability);
        }
        finally
        {
            _isSyncingUi = false;
        }

        // Runs after the finally block, so the status refresh below sees the control values
        // already settled. The timer ticks only while enhancement is on.
        if (enabled)
        {
            EnsureTelemetryTimer();
            _telemetryTimer?.Start();
        }
        else
        {
            _telemetryTimer?.Stop();
        }
        RefreshDiagnosticsOnly();
    }

    /// <summary>
    /// Called every 500 ms by the timer and after each sync. It only writes status, telemetry and
    /// advisory text, never the config, so it needs no _isSyncingUi guard.
    /// </summary>
    private void RefreshDiagnosticsOnly()
    {
        // Overlay module inspection is throttled to once every 5 s, while the rest of the figures
        // refresh every tick. The first call always inspects because the last time starts at
        // DateTime.MinValue.
        if (DateTime.UtcNow - _lastOverlayInspectionUtc >= TimeSpan.FromSeconds(5))
        {
            _overlaySnapshot = WindowsOverlayModuleInspector.CaptureCurrentProcess();
            _lastOverlayInspectionUtc = DateTime.UtcNow;
        }

        var config = PreviewVideoEnhancement.CurrentConfig;
        if (config.Enabled == 0)
        {
            StatusText.Text = _lastApplyRejected ? L10n.L("video_enhancement/unsupported") : L10n.L("video_enhancement/off");
            TelemetryText.Visibility = Visibility.Collapsed;
            AdvisoryText.Visibility = Visibility.Collapsed;
            ResumeBudgetButton.Visibility = Visibility.Collapsed;
            return;
        }

        // Until the renderer reports diagnostics, the panel shows "starting" and hides the
        // telemetry, advisory and resume controls, so stale numbers are not shown.
        if (PreviewVideoEnhancement.IsWaitingForRenderer ||
            !PreviewVideoEnhancement.TryGetDiagnostics(out VideoEnhancementDiagnosticsV21 diagnostics))
        {
            StatusText.Text = L10n.L("video_enhancement/starting");
            TelemetryText.Visibility = Visibility.Collapsed;
            AdvisoryText.Visibility = Visibility.Collapsed;
            ResumeBudgetButton.Visibility = Visibility.Collapsed;
            return;
        }

        // The resume button is offered for an explicit budget suspension and also for the Paused
        // and Failed modes.
        var budgetSuspended = diagnostics.BudgetSuspended != 0 ||
            diagnostics.ActiveMode is (int)PreviewVideoEnhancement.RuntimeMode.Paused
                or (int)PreviewVideoEnhancement.RuntimeMode.Failed;
        ResumeBudgetButton.Visibility = budgetSuspended ? Visibility.Visible : Visibility.Collapsed;
        StatusText.Text = diagnostics.ActiveMode switch
        {
            (int)PreviewVideoEnhancement.RuntimeMode.Active => config.CompareMode == (int)PreviewVideoEnhancement.CompareKind.Off
                ? L10n.L("video_enhancement/active")
                : L10n.L("video_enhancement/comparing"),
            (int)PreviewVideoEnhancement.RuntimeMode.PresentHooksUnavailable => L10n.L("video_enhancement/unsupported"),
            (int)PreviewVideoEnhancement.RuntimeMode.StylesOverlay => L10n.L("video_enhancement/styles_active"),
            (int)PreviewVideoEnhancement.RuntimeMode.SdrOnly => L10n.L("video_enhancement/sdr_only"),
            (int)PreviewVideoEnhancement.RuntimeMode.Bypassed => diagnostics.EnhancedPresents == 0 && diagnostics.BypassedFrames == 0
                ? L10n.L("video_enhancement/starting")
                : L10n.L("video_enhancement/original"),
            (int)PreviewVideoEnhancement.RuntimeMode.EnlargeViewport => L10n.L("video_enhancement/enlarge_hint"),
            (int)PreviewVideoEnhancement.RuntimeMode.Paused => L10n.L("video_enhancement/paused"),
            (int)PreviewVideoEnhancement.RuntimeMode.Failed => L10n.L("video_enhancement/failed"),
            _ => L10n.L("video_enhancement/starting")
        };

        // Telemetry shows only once a working size exists. Each figure below is added only when
        // above a small threshold, so zero or not-yet-measured values are left out rather than
        // shown as 0.0.
        if (diagnostics.WorkingWidth > 0 && diagnostics.WorkingHeight > 0)
        {
            var parts = new List<string>(5)
            {
                $"Work {diagnostics.WorkingWidth}×{diagnostics.WorkingHeight} ({diagnostics.SrPassCount}x SR)"
            };
            if (diagnostics.SubmittedFps > 0.05)
            {
                // Invariant culture keeps a dot as the decimal separator in the figures, whatever
                // the UI language. For example, 59.94 shows as "FPS 59.9".
                parts.Add(string.Create(CultureInfo.InvariantCulture, $"FPS {diagnostics.SubmittedFps:F1}"));
            }

            if (diagnostics.Low1PercentFps > 0.05)
            {
                parts.Add(string.Create(CultureInfo.InvariantCulture, $"1%Low {diagnostics.Low1PercentFps:F1}"));
            }

            // P95 GPU time is preferred. The mean is shown only when no P95 is available.
            if (diagnostics.GpuP95Ms > 0.01)
            {
                parts.Add(string.Create(CultureInfo.InvariantCulture, $"P95 {diagnostics.GpuP95Ms:F2}ms"));
            }
            else if (diagnostics.GpuMeanMs > 0.01)
            {
                parts.Add(string.Create(CultureInfo.InvariantCulture, $"GPU {diagnostics.GpuMeanMs:F2}ms"));
            }

            if (diagnostics.EstimatedWorkingMiB > 0.05)
            {
                parts.Add(string.Create(CultureInfo.InvariantCulture, $"{diagnostics.EstimatedWorkingMiB:F1}MB"));
            }

            if (base.DataContext is MainViewModel main)
            {
                var pixelFormat = NormalizePixelFormat(main.CaptureService.PixelFormat);
                if (!string.IsNullOrWhiteSpace(pixelFormat))
                {
                    parts.Add("Input " + pixelFormat);
                }

                if (main.IsAudioEnabled && main.SelectedAudioDevice is not null)
                {
                    // Audio counts as present if either the view-model level or the native
                    // diagnostic level is above the tiny threshold. Otherwise the line reads
                    // "Audio waiting".
                    var hasAudio = main.AudioLevel > 0.0001f || main.CaptureService.NativeDiagnosticAudioLevel > 0.0001f;
                    parts.Add(hasAudio ? "Audio " + main.SelectedAudioDevice.Name : "Audio waiting");
                }
            }

            TelemetryText.Text = string.Join(" · ", parts);
            TelemetryText.Visibility = Visibility.Visible;
        }
        else
        {
            TelemetryText.Visibility = Visibility.Collapsed;
        }

        // The working size is passed to the advisory only for a source at least 3840×2160 with no
        // SR pass. Otherwise zeros are sent, so size-based advice applies only to that case.
        var advisorySourceLarge = diagnostics.SrPassCount == 0 &&
            diagnostics.WorkingWidth >= 3840 &&
            diagnostics.WorkingHeight >= 2160;
        var key = PreviewVideoEnhancementPolicy.AdvisoryResourceKey(
            PreviewVideoEnhancementPolicy.EvaluatePainPointAdvisory(
                config.Enabled != 0,
                advisorySourceLarge ? diagnostics.WorkingWidth : 0,
                advisorySourceLarge ? diagnostics.WorkingHeight : 0,
                config.ResolutionMode == (int)PreviewVideoEnhancement.ResolutionKind.NativeClean,
                diagnostics.ActiveMode == (int)PreviewVideoEnhancement.RuntimeMode.SdrOnly,
                false,
                diagnostics.SubmittedFps,
                diagnostics.Low1PercentFps,
                0.0,
                diagnostics.GpuP95Ms));
        // A detected overlay module takes priority over any policy advisory. The latency hint is
        // reused and the module names are appended.
        if (_overlaySnapshot.HasRisk)
        {
            AdvisoryText.Text = L10n.L("video_enhancement/troubleshoot/latency") + " · " + string.Join(", ", _overlaySnapshot.DetectedModules);
            AdvisoryText.Visibility = Visibility.Visible;
        }
        else if (key is not null)
        {
            AdvisoryText.Text = L10n.L(key);
            AdvisoryText.Visibility = Visibility.Visible;
        }
        else
        {
            AdvisoryText.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Null or blank input becomes an empty string, which the caller skips. MJPG/JPEG and YUYV are
    /// folded to a single name, and anything else passes through upper-cased.
    /// </summary>
    private static string NormalizePixelFormat(string? value)
    {
        var normalized = value?.Trim().ToUpperInvariant() ?? string.Empty;
        return normalized switch
        {
            "MJPG" or "JPEG" => "MJPEG",
            "YUYV" => "YUY2",
            "RGB32" => "RGB32",
            _ => normalized
        };
    }
    /// <summary>
    /// Any edit made through this path turns the preset into Custom, so the preset combo never
    /// keeps showing a named preset whose values no longer match. Edits are dropped while the UI is
    /// being synced or while enhancement is off.
    /// </summary>
    private void MutateCustomizingPreset(ConfigMutator mutate)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var cfg = PreviewVideoEnhancement.CurrentConfig;
        if (cfg.Enabled == 0)
        {
            return;
        }

        mutate(ref cfg);
        // Forcing Custom after the mutator runs means a mutator cannot keep a named preset even if
        // it writes Preset itself.
        if (cfg.Preset != (int)PreviewVideoEnhancement.PresetKind.Custom)
        {
            cfg.Preset = (int)PreviewVideoEnhancement.PresetKind.Custom;
        }

        // A rejected apply leaves the UI showing the user's edit, so the panel is resynced from
        // the state that is really in force. _lastApplyRejected also drives the "unsupported"
        // status while the feature is off.
        _lastApplyRejected = !PreviewVideoEnhancement.Apply(cfg);
        if (_lastApplyRejected)
        {
            SyncUiFromState();
        }
    }

    /// <summary>
    /// Used for viewing aids (compare mode, split position, rotation) that do not count as picture
    /// edits, so the named preset stays selected.
    /// </summary>
    private void MutatePreservingPreset(ConfigMutator mutate)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var cfg = PreviewVideoEnhancement.CurrentConfig;
        if (cfg.Enabled == 0)
        {
            return;
        }

        mutate(ref cfg);
        _lastApplyRejected = !PreviewVideoEnhancement.Apply(cfg);
        if (_lastApplyRejected)
        {
            SyncUiFromState();
        }
    }

    /// <summary>
    /// Turning on rebuilds from the last non-off preset instead of reusing the off config, but
    /// carries over the compare mode and split position so the comparison view survives a toggle.
    /// </summary>
    private void OnEnableToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        if (EnableToggle.IsOn)
        {
            var previous = PreviewVideoEnhancement.CurrentConfig;
            var cfg = PreviewVideoEnhancement.CreatePresetConfig(PreviewVideoEnhancement.LastNonOffPreset);
            cfg.CompareMode = previous.CompareMode;
            cfg.SplitPosition = previous.SplitPosition;
            _lastApplyRejected = !PreviewVideoEnhancement.Apply(cfg);
            if (_lastApplyRejected)
            {
                SyncUiFromState();
            }
        }
        else
        {
            // The rejection flag is cleared before turning off, so the status reads "off" rather
            // than "unsupported" from an earlier failed apply.
            _lastApplyRejected = false;
            var cfg = PreviewVideoEnhancement.CreateDefaultOffConfig();
            PreviewVideoEnhancement.Apply(cfg);
        }
    }

    private void OnResumeBudgetClick(object sender, RoutedEventArgs e)
    {
        // The session boundary is signalled first, then the unchanged config is re-applied so the
        // renderer picks it up again after the reset.
        PreviewVideoEnhancement.NotifySessionBoundary(PreviewVideoEnhancement.ResetReasonKind.PauseResume);
        var cfg = PreviewVideoEnhancement.CurrentConfig;
        if (cfg.Enabled != 0)
        {
            PreviewVideoEnhancement.Apply(cfg);
        }
    }

    private void OnPresetChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || PresetCombo.SelectedIndex < 0 || PresetCombo.SelectedIndex >= SelectablePresets.Length)
        {
            return;
        }

        var preset = SelectablePresets[PresetCombo.SelectedIndex];
        var state = PreviewVideoEnhancement.CurrentConfig;
        // Choosing a preset replaces every setting with that preset's values, keeping only the
        // compare mode and split position.
        var cfg = PreviewVideoEnhancement.CreatePresetConfig(preset);
        cfg.CompareMode = state.CompareMode;
        cfg.SplitPosition = state.SplitPosition;
        _lastApplyRejected = !PreviewVideoEnhancement.Apply(cfg);
        if (_lastApplyRejected)
        {
            SyncUiFromState();
        }
    }

    private void OnResolutionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || ResolutionCombo.SelectedIndex < 0 || ResolutionCombo.SelectedIndex >= SelectableResolutions.Length)
        {
            return;
        }

        var mode = SelectableResolutions[ResolutionCombo.SelectedIndex];
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.ResolutionMode = (int)mode);
    }

    private void OnCompareChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || CompareCombo.SelectedIndex < 0 || CompareCombo.SelectedIndex >= SelectableCompares.Length)
        {
            return;
        }

        var mode = SelectableCompares[CompareCombo.SelectedIndex];
        MutatePreservingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.CompareMode = (int)mode);
    }

    private void OnSplitPositionChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        // Same 10–90% limit as the sync path, so the stored value never leaves that range through
        // this control.
        var value = Math.Clamp((float)e.NewValue, 0.10f, 0.90f);
        SplitPositionValueText.Text = FormatPercent(value);
        MutatePreservingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.SplitPosition = value);
    }

    private void OnRotateClick(object sender, RoutedEventArgs e)
    {
        // Each click adds a quarter turn and wraps 3 to 0.
        MutatePreservingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.RotationQuarterTurns = (cfg.RotationQuarterTurns + 1) & 3);
    }

    private void OnMasterStrengthChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var value = Math.Clamp((float)e.NewValue, 0f, 5f);
        MasterStrengthValueText.Text = FormatPercent(value);
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.PictureStrengthMix = value);
    }

    private void OnDualSrChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || DualSrCombo.SelectedIndex < 0 || DualSrCombo.SelectedIndex >= SelectableDualPass.Length)
        {
            return;
        }

        var mode = SelectableDualPass[DualSrCombo.SelectedIndex];
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.DualPassMode = (int)mode);
    }

    private void OnAaPlacementChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || AaPlacementCombo.SelectedIndex < 0 || AaPlacementCombo.SelectedIndex >= SelectableAaPlacements.Length)
        {
            return;
        }

        var mode = SelectableAaPlacements[AaPlacementCombo.SelectedIndex];
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) =>
        {
            cfg.AaPlacement = (int)mode;
            // CleanFxaa follows the placement: it is set for PreSr and Both, and cleared for Off
            // and PostSr.
            cfg.CleanFxaa = mode is PreviewVideoEnhancement.AaPlacementKind.PreSr or PreviewVideoEnhancement.AaPlacementKind.Both ? 1 : 0;
        });
    }

    private void OnHdrModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || HdrModeCombo.SelectedIndex < 0 || HdrModeCombo.SelectedIndex >= SelectableHdrModes.Length)
        {
            return;
        }

        var mode = SelectableHdrModes[HdrModeCombo.SelectedIndex];
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.HdrInputMode = (int)mode);
    }

    private void OnDenoiseChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, DenoiseValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.CleanDenoise = v);
    }

    private void OnDebandChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, DebandValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.CleanDeband = v);
    }

    private void OnCleanStackToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var on = CleanStackToggle.IsOn;
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) =>
        {
            if (on)
            {
                cfg.CleanLayerCount = 2;
                // Enabling the stack seeds both layers from the single-layer values, with floors
                // so neither layer starts at zero. For example, denoise 0.10 gives layer 0 0.18
                // and layer 1 max(0.065, 0.12) = 0.12.
                cfg.CleanLayer0Denoise = Math.Max(cfg.CleanDenoise, 0.18f);
                cfg.CleanLayer0Deband = Math.Max(cfg.CleanDeband, 0.18f);
                cfg.CleanLayer0Weight = 1f;
                cfg.CleanLayer1Denoise = Math.Max(cfg.CleanDenoise * 0.65f, 0.12f);
                cfg.CleanLayer1Deband = Math.Max(cfg.CleanDeband * 0.80f, 0.20f);
                // An earlier layer-1 weight is kept when nonzero. Otherwise it starts at 0.60.
                cfg.CleanLayer1Weight = cfg.CleanLayer1Weight > 0.01f ? cfg.CleanLayer1Weight : 0.60f;
            }
            else
            {
                // Turning the stack off only sets the count. The layer values are kept for the
                // next time it is enabled.
                cfg.CleanLayerCount = 0;
            }
        });
    }

    private void OnCleanLayer2Changed(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, CleanLayer2ValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.CleanLayer1Weight = v);
    }

    private void OnSharpnessChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, SharpnessValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.DetailSharpness = v);
    }

    private void OnAntiRingingChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, AntiRingingValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.DetailAntiRinging = v);
    }

    private void OnSecondPassDetailToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var on = SecondPassDetailToggle.IsOn;
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) =>
        {
            cfg.SecondPassDetailEnabled = on ? 1 : 0;
            // A near-zero second-pass sharpness would make turning the pass on have no visible
            // effect, so it is seeded to 0.24.
            if (on && cfg.SecondPassSharpness <= 0.001f)
            {
                cfg.SecondPassSharpness = 0.24f;
            }
        });
    }

    private void OnSecondSharpnessChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, SecondSharpnessValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.SecondPassSharpness = v);
    }

    private void OnSecondAntiRingingChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, SecondAntiRingingValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.SecondPassAntiRinging = v);
    }

    private void OnHudProtectChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, HudProtectValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.HudTextProtection = v);
    }

    private void OnSkinProtectChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, SkinProtectValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.SkinProtection = v);
    }

    private void OnPictureEnableToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var on = PictureEnableToggle.IsOn;
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.PictureEnabled = on ? 1 : 0);
    }

    private void OnPictureAutoToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var auto = PictureAutoToggle.IsOn;
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) =>
        {
            // Leaving automatic mode copies the current automatic values into the manual fields
            // via AdoptAutomaticPictureValues and returns without setting PictureAutomatic here.
            if (!auto && cfg.PictureAutomatic != 0)
            {
                // Adopt once at the transition.
                PreviewVideoEnhancement.AdoptAutomaticPictureValues(ref cfg);
                return;
            }

            cfg.PictureAutomatic = auto ? 1 : 0;
        });
    }

    private void OnPictureAutoAmountChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, PictureAutoAmountValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.PictureAutoAmount = v);
    }

    private void OnAdoptAutoPictureClick(object sender, RoutedEventArgs e)
    {
        MutateCustomizingPreset(static (ref VideoEnhancementConfigV21 cfg) => PreviewVideoEnhancement.AdoptAutomaticPictureValues(ref cfg));
    }

    private void OnShadowLiftChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplySignedSlider(e.NewValue, -0.5f, 0.5f, ShadowLiftValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.ShadowLift = v);
    }

    private void OnHighlightProtectChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, HighlightProtectValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.HighlightProtect = v);
    }

    private void OnClarityChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplySignedSlider(e.NewValue, -0.5f, 0.5f, ClarityValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.Clarity = v);
    }

    private void OnVibranceChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplySignedSlider(e.NewValue, -0.5f, 0.5f, VibranceValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.Vibrance = v);
    }

    private void OnChromaKeepChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, ChromaKeepValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.ChromaKeep = v);
    }

    private void OnHueShiftChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplySignedSlider(e.NewValue, -0.25f, 0.25f, HueShiftValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.HueShift = v);
    }

    private void OnNeutralBalanceChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, NeutralBalanceValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.NeutralBalance = v);
    }

    private void OnLumaKeepChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, LumaKeepValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.LumaKeep = v);
    }

    private void OnLocalCompressionChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, LocalCompressionValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.LocalCompression = v);
    }

    private void OnTemporalStabilityChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        ApplyUnitSlider(e.NewValue, TemporalStabilityValueText, static (ref VideoEnhancementConfigV21 c, float v) => c.TemporalStability = v);
    }

    /// <summary>
    /// Shared by every 0–1 slider: it clamps, updates the value text straight away, then applies
    /// through the preset-customizing path.
    /// </summary>
    private void ApplyUnitSlider(double raw, TextBlock valueBlock, FloatSetter setter)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var value = Math.Clamp((float)raw, 0f, 1f);
        valueBlock.Text = FormatPercent(value);
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => setter(ref cfg, value));
    }

    private void ApplySignedSlider(double raw, float min, float max, TextBlock valueBlock, FloatSetter setter)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var value = Math.Clamp((float)raw, min, max);
        valueBlock.Text = FormatSigned(value);
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => setter(ref cfg, value));
    }

    private static string FormatPercent(float value) => $"{(int)MathF.Round(value * 100f)}%";
    /// <summary>
    /// The third section gives zero a plus sign, so 0 shows "+0.00" rather than "-0.00" or "0.00".
    /// </summary>
    private static string FormatSigned(float value) => value.ToString("+0.00;-0.00;+0.00", CultureInfo.InvariantCulture);

    private static string PresetLabel(PreviewVideoEnhancement.PresetKind preset) => preset switch
    {
        PreviewVideoEnhancement.PresetKind.ConsoleCrisp => L10n.L("video_enhancement/preset/console_crisp"),
        PreviewVideoEnhancement.PresetKind.StreamClean => L10n.L("video_enhancement/preset/stream_clean"),
        PreviewVideoEnhancement.PresetKind.SupersampleAa => L10n.L("video_enhancement/preset/supersample_aa"),
        PreviewVideoEnhancement.PresetKind.LowLatency => L10n.L("video_enhancement/preset/low_latency"),
        PreviewVideoEnhancement.PresetKind.Custom => L10n.L("video_enhancement/preset/custom"),
        _ => L10n.L("video_enhancement/off")
    };

    private static string ResolutionLabel(PreviewVideoEnhancement.ResolutionKind mode) => mode switch
    {
        PreviewVideoEnhancement.ResolutionKind.AutoViewport => L10n.L("video_enhancement/resolution/auto"),
        PreviewVideoEnhancement.ResolutionKind.Target1440P => L10n.L("video_enhancement/resolution/1440p"),
        PreviewVideoEnhancement.ResolutionKind.Target4K => L10n.L("video_enhancement/resolution/4k"),
        PreviewVideoEnhancement.ResolutionKind.Supersample2X => L10n.L("video_enhancement/resolution/ssaa2x"),
        PreviewVideoEnhancement.ResolutionKind.NativeClean => L10n.L("video_enhancement/resolution/native_clean"),
        _ => L10n.L("video_enhancement/resolution/auto")
    };

    private static string CompareLabel(PreviewVideoEnhancement.CompareKind mode) => mode switch
    {
        PreviewVideoEnhancement.CompareKind.Off => L10n.L("video_enhancement/compare/enhanced"),
        PreviewVideoEnhancement.CompareKind.SplitVertical => L10n.L("video_enhancement/compare/split"),
        PreviewVideoEnhancement.CompareKind.SplitHorizontal => L10n.L("video_enhancement/compare/split_horizontal"),
        PreviewVideoEnhancement.CompareKind.ResidualHeat => L10n.L("video_enhancement/compare/residual"),
        PreviewVideoEnhancement.CompareKind.Original => L10n.L("video_enhancement/compare/original"),
        _ => L10n.L("video_enhancement/compare/enhanced")
    };

    private static string DualPassLabel(PreviewVideoEnhancement.DualPassKind mode) => mode switch
    {
        PreviewVideoEnhancement.DualPassKind.SinglePass => L10n.L("video_enhancement/dual_sr/single"),
        PreviewVideoEnhancement.DualPassKind.AutoCascade => L10n.L("video_enhancement/dual_sr/auto"),
        PreviewVideoEnhancement.DualPassKind.ForcedTwoStage => L10n.L("video_enhancement/dual_sr/two_stage"),
        _ => L10n.L("video_enhancement/dual_sr/auto")
    };

    private static string AaPlacementLabel(PreviewVideoEnhancement.AaPlacementKind mode) => mode switch
    {
        PreviewVideoEnhancement.AaPlacementKind.Off => L10n.L("video_enhancement/aa/off"),
        PreviewVideoEnhancement.AaPlacementKind.PreSr => L10n.L("video_enhancement/aa/pre"),
        PreviewVideoEnhancement.AaPlacementKind.PostSr => L10n.L("video_enhancement/aa/post"),
        PreviewVideoEnhancement.AaPlacementKind.Both => L10n.L("video_enhancement/aa/both"),
        _ => L10n.L("video_enhancement/aa/off")
    };

    private static string HdrModeLabel(PreviewVideoEnhancement.HdrInputKind mode) => mode switch
    {
        PreviewVideoEnhancement.HdrInputKind.Bypass => L10n.L("video_enhancement/hdr/bypass"),
        PreviewVideoEnhancement.HdrInputKind.ToneMapProxy => L10n.L("video_enhancement/hdr/tonemap"),
        _ => L10n.L("video_enhancement/hdr/bypass")
    };
}
