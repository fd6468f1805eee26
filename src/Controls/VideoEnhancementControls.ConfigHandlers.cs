/*
 * Turns edits in the video enhancement panel into changes to the shared PreviewVideoEnhancement
 * configuration. Most handlers read CurrentConfig, change it through a ref delegate and pass it to
 * Apply. If Apply returns false, SyncUiFromState is called to refresh the controls from state. The
 * _isSyncingUi flag stops handlers from writing back while controls are being set from code.
 * Quality edits go through MutateCustomizingPreset, which switches the preset to Custom; view
 * edits go through MutatePreservingPreset. Both helpers drop edits while enhancement is disabled.
 */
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
    /// Takes the config by ref so that the lambda's assignments change the caller's local cfg
    /// before that variable is passed to Apply.
    /// </summary>
    private delegate void ConfigMutator(ref VideoEnhancementConfigV21 cfg);
    /// <summary>
    /// Lets the slider helpers supply a single field assignment, which receives the value already
    /// clamped by the helper.
    /// </summary>
    private delegate void FloatSetter(ref VideoEnhancementConfigV21 cfg, float value);

    private DispatcherTimer? _telemetryTimer;
    /// <summary>
    /// While true, the change handlers return early, either directly or through the mutate and
    /// slider helpers. This keeps code that sets control values from being read back as user edits.
    /// </summary>
    private bool _isSyncingUi;
    /// <summary>
    /// Holds whether the last checked Apply returned false. Disabling clears it, because the result
    /// of that Apply is not checked.
    /// </summary>
    private bool _lastApplyRejected;
    private WindowsOverlayModuleInspector.Snapshot _overlaySnapshot = new(WindowsOverlayModuleInspector.InspectionState.Unavailable, []);
    private DateTime _lastOverlayInspectionUtc = DateTime.MinValue;
    /// <summary>
    /// Handlers index this array with ResolutionCombo.SelectedIndex, so its order decides which
    /// mode each combo position selects.
    /// </summary>
    private static readonly PreviewVideoEnhancement.ResolutionKind[] SelectableResolutions =
    [
        PreviewVideoEnhancement.ResolutionKind.AutoViewport,
        PreviewVideoEnhancement.ResolutionKind.Target1440P,
        PreviewVideoEnhancement.ResolutionKind.Target4K,
        PreviewVideoEnhancement.ResolutionKind.Supersample2X,
        PreviewVideoEnhancement.ResolutionKind.NativeClean
    ];
    /// <summary>
    /// Indexed by HdrModeCombo.SelectedIndex; only these two HDR modes can be chosen from the
    /// combo.
    /// </summary>
    private static readonly PreviewVideoEnhancement.HdrInputKind[] SelectableHdrModes =
    [
        PreviewVideoEnhancement.HdrInputKind.Bypass,
        PreviewVideoEnhancement.HdrInputKind.ToneMapProxy
    ];

    /// <summary>
    /// Queues the work on the control's DispatcherQueue instead of running it inline. The bool
    /// returned by TryEnqueue is ignored.
    /// </summary>
    private void OnLanguageChanged()
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            // The control may have been unloaded before the queued callback runs; in that case
            // nothing is touched.
            if (!IsLoaded)
            {
                return;
            }

            ApplyLocalizedStrings();
            // Runs after the strings are reapplied so that control values again match the current
            // config.
            SyncUiFromState();
        });
    }

    /// <summary>
    /// Trims and upper-cases with the invariant culture, then maps aliases. For example, " mjpg "
    /// becomes "MJPG" and then "MJPEG", and "yuyv" becomes "YUY2". Null gives an empty string.
    /// Unknown formats come back upper-cased but otherwise unchanged.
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
    /// Used for quality settings: after the mutation the preset is forced to Custom, so the combo
    /// no longer names a stock preset whose values were changed.
    /// </summary>
    private void MutateCustomizingPreset(ConfigMutator mutate)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var cfg = PreviewVideoEnhancement.CurrentConfig;
        // When enhancement is off, the edit is dropped without an Apply or a resync, so the moved
        // control keeps its new position.
        if (cfg.Enabled == 0)
        {
            return;
        }

        mutate(ref cfg);
        if (cfg.Preset != (int)PreviewVideoEnhancement.PresetKind.Custom)
        {
            cfg.Preset = (int)PreviewVideoEnhancement.PresetKind.Custom;
        }

        // On rejection the UI is resynced from state, so controls fall back to the values Apply
        // did not replace.
        _lastApplyRejected = !PreviewVideoEnhancement.Apply(cfg);
        if (_lastApplyRejected)
        {
            SyncUiFromState();
        }
    }

    /// <summary>
    /// Same flow as MutateCustomizingPreset but leaves Preset alone. It is used for compare mode,
    /// split position and rotation, which do not change the preset.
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
    /// Turning on builds a fresh config from LastNonOffPreset instead of restoring the previous
    /// settings. Only compare mode and split position are carried over, so earlier Custom slider
    /// values are not kept.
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
            // The result of the off Apply is not checked and the UI is not resynced, so the flag
            // is reset here.
            _lastApplyRejected = false;
            var cfg = PreviewVideoEnhancement.CreateDefaultOffConfig();
            PreviewVideoEnhancement.Apply(cfg);
        }
    }

    private void OnPresetChanged(object sender, SelectionChangedEventArgs e)
    {
        // A SelectedIndex of -1 (no selection) or one past SelectablePresets is ignored rather
        // than throwing.
        if (_isSyncingUi || PresetCombo.SelectedIndex < 0 || PresetCombo.SelectedIndex >= SelectablePresets.Length)
        {
            return;
        }

        var preset = SelectablePresets[PresetCombo.SelectedIndex];
        var state = PreviewVideoEnhancement.CurrentConfig;
        // The whole config is replaced with the preset's values. The two lines below keep the
        // current comparison view across preset switches.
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
        // The lambda captures mode, which was read before the call, so the mutation does not
        // depend on the combo's later state.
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

        // Split positions are held between 10% and 90%. For example, a slider value of 0.95
        // becomes 0.90 and shows "90%". The label is written before Apply, so a rejected Apply
        // relies on the resync to correct it.
        var value = Math.Clamp((float)e.NewValue, 0.10f, 0.90f);
        SplitPositionValueText.Text = FormatPercent(value);
        MutatePreservingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.SplitPosition = value);
    }

    private void OnRotateClick(object sender, RoutedEventArgs e)
    {
        // Cycles through four quarter turns. For example, 3 + 1 = 4 and 4 & 3 = 0, so the fourth
        // click returns to no rotation.
        MutatePreservingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.RotationQuarterTurns = (cfg.RotationQuarterTurns + 1) & 3);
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
            // CleanFxaa is set to 1 only for PreSr or Both and is cleared for every other
            // placement, so it follows the chosen placement.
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
            // Enabling the second pass with a sharpness at or below 0.001 sets it to 0.24. A
            // larger existing sharpness is kept, and disabling leaves the sharpness unchanged.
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

    private void OnPictureAutoToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var auto = PictureAutoToggle.IsOn;
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) =>
        {
            // Only switching from automatic to manual adopts values. In that branch
            // PictureAutomatic is not written here, so the flag ends up as
            // AdoptAutomaticPictureValues leaves it. In every other case only the flag is written.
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
        // Adopting the automatic picture values counts as a quality edit, so the preset becomes
        // Custom as with the sliders.
        MutateCustomizingPreset(static (ref VideoEnhancementConfigV21 cfg) => PreviewVideoEnhancement.AdoptAutomaticPictureValues(ref cfg));
    }

    private void OnShadowLiftChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Shadow lift is signed and held to ±0.5; clarity and vibrance below use the same range.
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
        // Hue shift has a narrower signed range of ±0.25.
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
    /// The guard comes before the label update so that code setting slider values does not rewrite
    /// the label. Values are clamped to [0, 1] and shown as a percentage, and the edit switches the
    /// preset to Custom.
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

    /// <summary>
    /// Same as ApplyUnitSlider but with a caller-given range and a signed label; for example, a raw
    /// value of 0.7 with a range of ±0.5 becomes +0.50.
    /// </summary>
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

    /// <summary>
    /// MathF.Round defaults to rounding halves to even. For example, 0.125 × 100 = 12.5 gives
    /// "12%", while 0.375 gives 37.5 and "38%".
    /// </summary>
    private static string FormatPercent(float value) => $"{(int)MathF.Round(value * 100f)}%";
    /// <summary>
    /// Uses three format sections for positive, negative and zero values, so zero shows "+0.00".
    /// For example, 0.3 gives "+0.30" and -0.25 gives "-0.25". The invariant culture keeps '.' as
    /// the decimal separator.
    /// </summary>
    private static string FormatSigned(float value) => value.ToString("+0.00;-0.00;+0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Any mode not listed, including out-of-range casts, gets the automatic-viewport label.
    /// </summary>
    private static string ResolutionLabel(PreviewVideoEnhancement.ResolutionKind mode) => mode switch
    {
        PreviewVideoEnhancement.ResolutionKind.AutoViewport => L10n.L("video_enhancement/resolution/auto"),
        PreviewVideoEnhancement.ResolutionKind.Target1440P => L10n.L("video_enhancement/resolution/1440p"),
        PreviewVideoEnhancement.ResolutionKind.Target4K => L10n.L("video_enhancement/resolution/4k"),
        PreviewVideoEnhancement.ResolutionKind.Supersample2X => L10n.L("video_enhancement/resolution/ssaa2x"),
        PreviewVideoEnhancement.ResolutionKind.NativeClean => L10n.L("video_enhancement/resolution/native_clean"),
        _ => L10n.L("video_enhancement/resolution/auto")
    };

    /// <summary>
    /// Unlisted HDR values fall back to the bypass label.
    /// </summary>
    private static string HdrModeLabel(PreviewVideoEnhancement.HdrInputKind mode) => mode switch
    {
        PreviewVideoEnhancement.HdrInputKind.Bypass => L10n.L("video_enhancement/hdr/bypass"),
        PreviewVideoEnhancement.HdrInputKind.ToneMapProxy => L10n.L("video_enhancement/hdr/tonemap"),
        _ => L10n.L("video_enhancement/hdr/bypass")
    };
}
