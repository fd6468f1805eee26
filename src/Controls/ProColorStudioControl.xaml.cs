/*
 * Hosts the Pro Color grading panel. It loads one ProColorGradingState and the preset list from
 * AppSettings when the control loads, shows the state in sliders and labels, and turns each user
 * edit into a new `with` copy of `_state`. Each edit is then saved as JSON and passed to
 * ColorGradingBridge. Every write the code makes to controls runs with `_syncing` set, and the
 * slider and combo handlers return early while it is true, so the UI's own updates are not fed
 * back into the state. The LUT section is different: its on/off flag, strength and selection live
 * on the MainViewModel in DataContext, not in `_state`. Curve editing maps pointer positions on a
 * 192-unit canvas to normalized 0..1 control points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using SelvoNor.Lut;
using SelvoNor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;

#pragma warning disable CA1416

namespace SelvoNor.Controls;

public sealed partial class ProColorStudioControl : UserControl
{
    /// <summary>
    /// Font-icon glyphs that ApplySectionState writes into the header FontIcons. The eye pair shows
    /// a section's Enabled flag and the chevron pair shows whether it is expanded.
    /// </summary>
    private const string EyeVisibleGlyph = "\uE7B3";
    private const string EyeHiddenGlyph = "\uED1A";
    private const string ChevronRightGlyph = "\uE76C";
    private const string ChevronDownGlyph = "\uE70D";
    /// <summary>
    /// Side length of the curve canvas in its own units. Drawing multiplies normalized 0..1 values
    /// by this, and hit-testing divides pointer positions by it, so both assume the canvas spans
    /// 0..192 on each axis.
    /// </summary>
    private const double CurveCanvasSize = 192;

    /// <summary>
    /// Current grading settings. Every handler here replaces this field with a `with` copy and then
    /// saves and applies the new value.
    /// </summary>
    private ProColorGradingState _state = ProColorGradingState.Default;
    private IReadOnlyList<ProColorPreset> _presets = Array.Empty<ProColorPreset>();
    /// <summary>
    /// UI-only selections that decide what the shared sliders and the curve canvas show. These are
    /// the active curve channel, mixer band and grading zone. They are never written to settings.
    /// </summary>
    private ProColorCurveChannel _activeCurveChannel = ProColorCurveChannel.Rgb;
    private ProColorHueBand _activeMixerBand = ProColorHueBand.Red;
    /// <summary>
    /// Grading zone index read as 0 = shadows, 1 = midtones, anything else = highlights.
    /// OnGradingZoneClick clamps it to 0..2.
    /// </summary>
    private int _activeGradingZone;
    /// <summary>
    /// Index in the active channel's point list of the point being dragged, or -1 when no drag is
    /// active. A pointer press sets it and release resets it.
    /// </summary>
    private int _dragPointIndex = -1;
    /// <summary>
    /// Re-entrancy guard. It is true while code writes control values, so ValueChanged and
    /// SelectionChanged handlers ignore those writes.
    /// </summary>
    private bool _syncing;

    /// <summary>
    /// Expanded flag per section key, held only for the life of this control instance. The keys are
    /// the same strings the toggle, eye and reset handlers read from the sender's Tag. A key that
    /// is missing counts as collapsed.
    /// </summary>
    private readonly Dictionary<string, bool> _expanded = new(StringComparer.Ordinal)
    {
        ["light"] = true,
        ["color"] = true,
        ["curves"] = true,
        ["mixer"] = false,
        ["grading"] = false,
        ["calibration"] = false,
        ["lut"] = false,
        ["effects"] = false
    };

    public ProColorStudioControl()
    {
        InitializeComponent();
        // Subscribing to Loaded and Unloaded here lets each load re-subscribe the language handler
        // that OnUnloaded removes.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        // The LUT section reads from the view model, so it is rebuilt when DataContext changes.
        // Before load this is skipped, because OnLoaded does a full sync anyway.
        DataContextChanged += (_, _) =>
        {
            if (IsLoaded)
                RefreshLutSection();
        };
    }

    /// <summary>
    /// Order matters here. Settings must load first, because ApplyLocalizedStrings rebuilds the
    /// preset combo from `_presets`. The control sync comes next, and the GPU push comes last so
    /// the pipeline gets the loaded state even if no slider ever changes.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        L10n.LanguageChanged += OnLanguageChanged;
        LoadFromSettings();
        ApplyLocalizedStrings();
        SyncAllControlsFromState();
        PushToGpuPipeline();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Removing the handler means an unloaded control stops reacting to language changes; a
        // later load subscribes it again.
        L10n.LanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        // The UI work is posted to this control's DispatcherQueue so it runs on the control's
        // thread whatever thread raised the event. The IsLoaded check covers an unload that
        // happens before the queued callback runs.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!IsLoaded) return;
            ApplyLocalizedStrings();
            SyncAllControlsFromState();
        });
    }

    // MARK: - Settings

    private void LoadFromSettings()
    {
        // One try covers both reads. If reading or parsing either value throws, both the grading
        // state and the preset list fall back to defaults together.
        try
        {
            var raw = AppSettings.Instance.Get<string>("pro_color_grading_v1");
            _state = ProColorGradingState.FromJson(raw);
            var presetsRaw = AppSettings.Instance.Get<string>("pro_color_presets_v1");
            _presets = ProColorPresetStore.ParseList(presetsRaw);
        }
        catch (Exception ex)
        {
            Logger.Error("ProColor", ex, "Failed to load Pro Color settings");
            _state = ProColorGradingState.Default;
            _presets = Array.Empty<ProColorPreset>();
        }
    }

    /// <summary>
    /// A failure to save is logged and not rethrown. The state is still pushed to the GPU, so the
    /// preview keeps matching the controls even when storage fails.
    /// </summary>
    private void PersistStateAndApply()
    {
        try
        {
            AppSettings.Instance.Set("pro_color_grading_v1", _state.ToJson());
        }
        catch (Exception ex)
        {
            Logger.Error("ProColor", ex, "Failed to persist Pro Color state");
        }
        PushToGpuPipeline();
    }

    private void PushToGpuPipeline()
    {
        // Sends the whole current state on every call; nothing here compares it with what was sent
        // before.
        ColorGradingBridge.ApplyProColorGrading(_state);
    }

    // MARK: - Localization

    private void ApplyLocalizedStrings()
    {
        // Relabels every static text from the localization table. It runs on load and after each
        // language change, and a full control sync follows both times.
        PresetHeaderText.Text = L10n.L("pro_color/preset_label");
        NewPresetNameBox.PlaceholderText = L10n.L("pro_color/preset_new_placeholder");
        SavePresetButton.Content = L10n.L("pro_color/preset_save");
        ManagePresetsButton.Content = L10n.L("pro_color/preset_manage");
        LightTitleText.Text = L10n.L("pro_color/section_light");
        ExposureLabelText.Text = L10n.L("pro_color/light_exposure");
        ContrastLabelText.Text = L10n.L("pro_color/light_contrast");
        HighlightsLabelText.Text = L10n.L("pro_color/light_highlights");
        ShadowsLabelText.Text = L10n.L("pro_color/light_shadows");
        WhitesLabelText.Text = L10n.L("pro_color/light_whites");
        BlacksLabelText.Text = L10n.L("pro_color/light_blacks");
        ColorTitleText.Text = L10n.L("pro_color/section_color");
        TempLabelText.Text = L10n.L("pro_color/color_temp");
        TintLabelText.Text = L10n.L("pro_color/color_tint");
        VibranceLabelText.Text = L10n.L("pro_color/color_vibrance");
        SaturationLabelText.Text = L10n.L("pro_color/color_saturation");
        ColorTempNoteText.Text = L10n.L("pro_color/color_temp_note");
        CurvesTitleText.Text = L10n.L("pro_color/section_curves");
        CurveModePointBtn.Content = L10n.L("pro_color/curves_point");
        CurveModeParamBtn.Content = L10n.L("pro_color/curves_parametric");
        CurveChanRgbBtn.Content = L10n.L("pro_color/curves_channel_rgb");
        CurveChanRedBtn.Content = L10n.L("pro_color/curves_channel_red");
        CurveChanGreenBtn.Content = L10n.L("pro_color/curves_channel_green");
        CurveChanBlueBtn.Content = L10n.L("pro_color/curves_channel_blue");
        CurveResetChannelBtn.Content = L10n.L("pro_color/curves_reset_channel");
        CurveHintText.Text = L10n.L("pro_color/curves_hint");
        ParamHighlightsLabelText.Text = L10n.L("pro_color/curves_param_highlights");
        ParamLightsLabelText.Text = L10n.L("pro_color/curves_param_lights");
        ParamDarksLabelText.Text = L10n.L("pro_color/curves_param_darks");
        ParamShadowsLabelText.Text = L10n.L("pro_color/curves_param_shadows");
        MixerTitleText.Text = L10n.L("pro_color/section_mixer");
        MixerHueLabelText.Text = L10n.L("pro_color/hsl_hue");
        MixerSatLabelText.Text = L10n.L("pro_color/hsl_saturation");
        MixerLumLabelText.Text = L10n.L("pro_color/hsl_luminance");
        GradingTitleText.Text = L10n.L("pro_color/section_grading");
        GradingZoneShadowsBtn.Content = L10n.L("pro_color/grading_shadows");
        GradingZoneMidtonesBtn.Content = L10n.L("pro_color/grading_midtones");
        GradingZoneHighlightsBtn.Content = L10n.L("pro_color/grading_highlights");
        GradingHueLabelText.Text = L10n.L("pro_color/hsl_hue");
        GradingSatLabelText.Text = L10n.L("pro_color/hsl_saturation");
        GradingLumLabelText.Text = L10n.L("pro_color/hsl_luminance");
        GradingBalanceLabelText.Text = L10n.L("pro_color/grading_balance");
        CalTitleText.Text = L10n.L("pro_color/section_calibration");
        CalRedHueLabelText.Text = L10n.L("pro_color/cal_red_hue");
        CalRedSatLabelText.Text = L10n.L("pro_color/cal_red_sat");
        CalGreenHueLabelText.Text = L10n.L("pro_color/cal_green_hue");
        CalGreenSatLabelText.Text = L10n.L("pro_color/cal_green_sat");
        CalBlueHueLabelText.Text = L10n.L("pro_color/cal_blue_hue");
        CalBlueSatLabelText.Text = L10n.L("pro_color/cal_blue_sat");
        LutTitleText.Text = L10n.L("pro_color/section_lut");
        LutQuickPickLabelText.Text = L10n.L("pro_color/lut_quick_pick");
        LutIntensityLabelText.Text = L10n.L("pro_color/lut_intensity");
        EffectsTitleText.Text = L10n.L("pro_color/section_effects");
        DehazeLabelText.Text = L10n.L("pro_color/effects_dehaze");
        VignetteLabelText.Text = L10n.L("pro_color/effects_vignette");
        GrainLabelText.Text = L10n.L("pro_color/effects_grain");

        // Icon-only header buttons get accessible names. All eight eye buttons share one name and
        // all eight reset buttons share another.
        foreach (var btn in new[] { LightEyeBtn, ColorEyeBtn, CurvesEyeBtn, MixerEyeBtn, GradingEyeBtn, CalEyeBtn, LutEyeBtn, EffectsEyeBtn })
            AutomationProperties.SetName(btn, L10n.L("pro_color/toggle_visibility"));
        foreach (var btn in new[] { LightResetBtn, ColorResetBtn, CurvesResetBtn, MixerResetBtn, GradingResetBtn, CalResetBtn, LutResetBtn, EffectsResetBtn })
            AutomationProperties.SetName(btn, L10n.L("pro_color/reset_section"));

        // The combo's default entry and the band buttons' tooltips are localized too, so both are
        // rebuilt here rather than left with old text.
        RebuildPresetCombo();
        RebuildMixerBandButtons();
    }

    /// <summary>
    /// Item 0 is always the localized default, and preset i of `_presets` sits at combo index i +
    /// 1. OnPresetSelectionChanged and OnSavePresetClick depend on that offset. The guard keeps any
    /// SelectionChanged raised by Clear or by the index write from reapplying a preset.
    /// </summary>
    private void RebuildPresetCombo()
    {
        _syncing = true;
        try
        {
            PresetCombo.Items.Clear();
            PresetCombo.Items.Add(L10n.L("pro_color/preset_default"));
            foreach (var preset in _presets)
                PresetCombo.Items.Add(preset.Name);
            // If nothing is selected after the rebuild, the default entry is shown. A preset that
            // was selected before is not reselected here.
            if (PresetCombo.SelectedIndex < 0)
                PresetCombo.SelectedIndex = 0;
        }
        finally
        {
            _syncing = false;
        }
    }

    /// <summary>
    /// Writes every value in `_state` to its slider and value label. Section handlers read all of a
    /// section's sliders at once, so a slider event during this loop would write half-updated
    /// values back into `_state`; `_syncing` prevents that. The mixer and grading sliders are
    /// shared, so only the active band and zone are shown.
    /// </summary>
    private void SyncAllControlsFromState()
    {
        _syncing = true;
        try
        {
            ExposureSlider.Value = _state.Light.Exposure;
            // Exposure uses a format with positive, negative and zero parts: 0.5 shows "+0.50 EV",
            // -1.25 shows "-1.25 EV" and 0 shows "0.00 EV". Invariant culture keeps the decimal
            // point fixed in every language.
            ExposureValText.Text = string.Create(CultureInfo.InvariantCulture, $"{_state.Light.Exposure:+0.00;-0.00;0.00} EV");
            ContrastSlider.Value = _state.Light.Contrast;
            ContrastValText.Text = FormatSigned(_state.Light.Contrast);
            HighlightsSlider.Value = _state.Light.Highlights;
            HighlightsValText.Text = FormatSigned(_state.Light.Highlights);
            ShadowsSlider.Value = _state.Light.Shadows;
            ShadowsValText.Text = FormatSigned(_state.Light.Shadows);
            WhitesSlider.Value = _state.Light.Whites;
            WhitesValText.Text = FormatSigned(_state.Light.Whites);
            BlacksSlider.Value = _state.Light.Blacks;
            BlacksValText.Text = FormatSigned(_state.Light.Blacks);

            TempSlider.Value = _state.Color.Temperature;
            TempValText.Text = FormatSigned(_state.Color.Temperature);
            TintSlider.Value = _state.Color.Tint;
            TintValText.Text = FormatSigned(_state.Color.Tint);
            VibranceSlider.Value = _state.Color.Vibrance;
            VibranceValText.Text = FormatSigned(_state.Color.Vibrance);
            SaturationSlider.Value = _state.Color.Saturation;
            SaturationValText.Text = FormatSigned(_state.Color.Saturation);

            // Only one of the point editor and the parametric sliders is visible. The parametric
            // values are still refreshed, so switching mode shows current numbers.
            var paramMode = _state.Curves.Mode == ProColorCurveMode.Parametric;
            CurvePointPanel.Visibility = paramMode ? Visibility.Collapsed : Visibility.Visible;
            CurveParamPanel.Visibility = paramMode ? Visibility.Visible : Visibility.Collapsed;
            ParamHighlightsSlider.Value = _state.Curves.ParamHighlights;
            ParamHighlightsValText.Text = FormatSigned(_state.Curves.ParamHighlights);
            ParamLightsSlider.Value = _state.Curves.ParamLights;
            ParamLightsValText.Text = FormatSigned(_state.Curves.ParamLights);
            ParamDarksSlider.Value = _state.Curves.ParamDarks;
            ParamDarksValText.Text = FormatSigned(_state.Curves.ParamDarks);
            ParamShadowsSlider.Value = _state.Curves.ParamShadows;
            ParamShadowsValText.Text = FormatSigned(_state.Curves.ParamShadows);
            UpdateCurveModeAndChannelStyles();
            RenderCurveCanvas();

            var band = _state.Mixer.GetBand(_activeMixerBand);
            MixerHueSlider.Value = band.Hue;
            MixerHueValText.Text = FormatSigned(band.Hue);
            MixerSatSlider.Value = band.Saturation;
            MixerSatValText.Text = FormatSigned(band.Saturation);
            MixerLumSlider.Value = band.Luminance;
            MixerLumValText.Text = FormatSigned(band.Luminance);

            // Picks which zone's values fill the shared sliders. Any index other than 0 or 1 maps
            // to highlights.
            var zone = _activeGradingZone switch
            {
                0 => _state.ColorGrading.Shadows,
                1 => _state.ColorGrading.Midtones,
                _ => _state.ColorGrading.Highlights
            };
            GradingHueSlider.Value = zone.Hue;
            // Hue shows as rounded degrees and saturation as a plain rounded number with no sign.
            // Luminance uses the signed format.
            GradingHueValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(zone.Hue)}°");
            GradingSatSlider.Value = zone.Saturation;
            GradingSatValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(zone.Saturation)}");
            GradingLumSlider.Value = zone.Luminance;
            GradingLumValText.Text = FormatSigned(zone.Luminance);
            GradingBalanceSlider.Value = _state.ColorGrading.Balance;
            GradingBalanceValText.Text = FormatSigned(_state.ColorGrading.Balance);
            // The swatch previews the zone's tint at a fixed lightness of 0.55, with saturation
            // read as a 0..100 percentage and clamped to 0..1. For example, hue 30 and saturation
            // 50 give HslToColor(30, 0.5, 0.55).
            GradingWheelSwatch.Fill = new SolidColorBrush(HslToColor(zone.Hue, Math.Clamp(zone.Saturation / 100.0, 0, 1), 0.55));
            UpdateGradingZoneButtons();

            CalRedHueSlider.Value = _state.Calibration.RedHue;
            CalRedHueValText.Text = FormatSigned(_state.Calibration.RedHue);
            CalRedSatSlider.Value = _state.Calibration.RedSaturation;
            CalRedSatValText.Text = FormatSigned(_state.Calibration.RedSaturation);
            CalGreenHueSlider.Value = _state.Calibration.GreenHue;
            CalGreenHueValText.Text = FormatSigned(_state.Calibration.GreenHue);
            CalGreenSatSlider.Value = _state.Calibration.GreenSaturation;
            CalGreenSatValText.Text = FormatSigned(_state.Calibration.GreenSaturation);
            CalBlueHueSlider.Value = _state.Calibration.BlueHue;
            CalBlueHueValText.Text = FormatSigned(_state.Calibration.BlueHue);
            CalBlueSatSlider.Value = _state.Calibration.BlueSaturation;
            CalBlueSatValText.Text = FormatSigned(_state.Calibration.BlueSaturation);

            DehazeSlider.Value = _state.Effects.Dehaze;
            DehazeValText.Text = FormatSigned(_state.Effects.Dehaze);
            VignetteSlider.Value = _state.Effects.Vignette;
            VignetteValText.Text = FormatSigned(_state.Effects.Vignette);
            GrainSlider.Value = _state.Effects.Grain;
            GrainValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(_state.Effects.Grain)}");

            // Header state comes from `_expanded` and each section's Enabled flag. The LUT values
            // come last because they are read from the view model, not from `_state`.
            SyncSectionHeadersAndEyes();
            // RefreshLutSection saves and restores `_syncing` itself, so calling it inside this
            // guarded block leaves the guard on until the finally below.
            RefreshLutSection();
        }
        finally
        {
            _syncing = false;
        }
    }

    private void SyncSectionHeadersAndEyes()
    {
        // Each call pairs a section key with that section's body, chevron and eye controls and its
        // Enabled flag.
        ApplySectionState("light", LightBody, LightChevron, LightEyeIcon, _state.Light.Enabled);
        ApplySectionState("color", ColorBody, ColorChevron, ColorEyeIcon, _state.Color.Enabled);
        ApplySectionState("curves", CurvesBody, CurvesChevron, CurvesEyeIcon, _state.Curves.Enabled);
        ApplySectionState("mixer", MixerBody, MixerChevron, MixerEyeIcon, _state.Mixer.Enabled);
        ApplySectionState("grading", GradingBody, GradingChevron, GradingEyeIcon, _state.ColorGrading.Enabled);
        ApplySectionState("calibration", CalBody, CalChevron, CalEyeIcon, _state.Calibration.Enabled);
        // The LUT eye follows the view model's IsLutEnabled. With no MainViewModel in DataContext
        // it is drawn as enabled.
        ApplySectionState("lut", LutBody, LutChevron, LutEyeIcon, (DataContext as MainViewModel)?.IsLutEnabled ?? true);
        ApplySectionState("effects", EffectsBody, EffectsChevron, EffectsEyeIcon, _state.Effects.Enabled);
    }

    private void ApplySectionState(string key, StackPanel body, FontIcon chevron, FontIcon eyeIcon, bool enabled)
    {
        // Expansion controls visibility and the chevron. Enabled controls the eye glyph and fades
        // the icon to 0.45 and the body to 0.5. A disabled section is only faded: it can still be
        // expanded and edited.
        var expanded = _expanded.TryGetValue(key, out var exp) && exp;
        body.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
        chevron.Glyph = expanded ? ChevronDownGlyph : ChevronRightGlyph;
        eyeIcon.Glyph = enabled ? EyeVisibleGlyph : EyeHiddenGlyph;
        eyeIcon.Opacity = enabled ? 1 : 0.45;
        body.Opacity = enabled ? 1 : 0.5;
    }

    // MARK: - Section toggles

    private void OnSectionToggleClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.Tag is not string key) return;
        // A missing key counts as collapsed, so the first click on it expands it. Only layout
        // changes; nothing is saved or sent to the GPU.
        _expanded[key] = !(_expanded.TryGetValue(key, out var cur) && cur);
        SyncSectionHeadersAndEyes();
    }

    private void OnEyeClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.Tag is not string key) return;

        // The LUT section's on/off state lives in the view model, so it is toggled there and
        // `_state` is neither changed nor saved. With no MainViewModel the click does nothing.
        if (key == "lut")
        {
            if (DataContext is MainViewModel vm)
            {
                vm.SetLutEnabled(!vm.IsLutEnabled);
                RefreshLutSection();
                SyncSectionHeadersAndEyes();
            }
            return;
        }

        // Flips the Enabled flag of one section in a copy of the state. An unknown key keeps the
        // state as it is but still saves and reapplies it. Only the headers need resyncing,
        // because no slider value changes.
        _state = key switch
        {
            "light" => _state with { Light = _state.Light with { Enabled = !_state.Light.Enabled } },
            "color" => _state with { Color = _state.Color with { Enabled = !_state.Color.Enabled } },
            "curves" => _state with { Curves = _state.Curves with { Enabled = !_state.Curves.Enabled } },
            "mixer" => _state with { Mixer = _state.Mixer with { Enabled = !_state.Mixer.Enabled } },
            "grading" => _state with { ColorGrading = _state.ColorGrading with { Enabled = !_state.ColorGrading.Enabled } },
            "calibration" => _state with { Calibration = _state.Calibration with { Enabled = !_state.Calibration.Enabled } },
            "effects" => _state with { Effects = _state.Effects with { Enabled = !_state.Effects.Enabled } },
            _ => _state
        };
        SyncSectionHeadersAndEyes();
        PersistStateAndApply();
    }

    private void OnResetSectionClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.Tag is not string key) return;

        if (key == "lut")
        {
            if (DataContext is MainViewModel vm)
            {
                // For the LUT, reset here only calls SetLutEnabled(false) on the view model; this
                // code does not touch strength or the chosen look.
                vm.SetLutEnabled(false);
                RefreshLutSection();
                SyncSectionHeadersAndEyes();
            }
            return;
        }

        // Replaces one section with its Default. A full sync follows because many slider values
        // change. Other sections and the active channel, band and zone are kept.
        _state = key switch
        {
            "light" => _state with { Light = ProColorLightSection.Default },
            "color" => _state with { Color = ProColorColorSection.Default },
            "curves" => _state with { Curves = ProColorCurvesSection.Default },
            "mixer" => _state with { Mixer = ProColorMixerSection.Default },
            "grading" => _state with { ColorGrading = ProColorWheelSection.Default },
            "calibration" => _state with { Calibration = ProColorCalibrationSection.Default },
            "effects" => _state with { Effects = ProColorEffectsSection.Default },
            _ => _state
        };
        SyncAllControlsFromState();
        PersistStateAndApply();
    }

    // MARK: - Preset

    private void OnPresetSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignored while the combo is being rebuilt or reselected by code.
        if (_syncing) return;
        var index = PresetCombo.SelectedIndex;
        // Index 0, or -1 for no selection, loads the built-in default, and index n loads
        // `_presets[n - 1]`. An index past the list leaves the state unchanged but still resyncs
        // and saves it. Choosing a preset replaces the current grading and saves it at once.
        if (index <= 0)
        {
            _state = ProColorGradingState.Default;
        }
        else if (index - 1 < _presets.Count)
        {
            _state = _presets[index - 1].State;
        }
        SyncAllControlsFromState();
        PersistStateAndApply();
    }

    private void OnSavePresetClick(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace-only name becomes "Preset N", where N is one more than the current
        // count; two existing presets give "Preset 3". SavePreset returns the new list and,
        // through `saved`, the stored entry, stamped with the current Unix time in milliseconds.
        var name = NewPresetNameBox.Text?.Trim();
        if (string.IsNullOrWhiteSpace(name))
            name = $"Preset {_presets.Count + 1}";

        var updated = ProColorPresetStore.SavePreset(_presets, name, _state, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), out var saved);
        _presets = updated;
        // The list is saved before the combo is rebuilt, so the settings and the combo items come
        // from the same list.
        AppSettings.Instance.Set("pro_color_presets_v1", ProColorPresetStore.SerializeList(_presets));
        NewPresetNameBox.Text = string.Empty;
        RebuildPresetCombo();
        // The new entry is selected under the guard so the selection change does not load the
        // preset over `_state`, which already holds the same values.
        _syncing = true;
        try
        {
            // Searched by Id rather than by name or end position, because the store decides where
            // the saved entry goes. Adding 1 skips the default item.
            var idx = _presets.ToList().FindIndex(p => p.Id == saved.Id);
            if (idx >= 0)
                PresetCombo.SelectedIndex = idx + 1;
        }
        finally { _syncing = false; }
    }

    /// <summary>
    /// Builds a dialog with one row per preset: an editable name box, a rename button and a delete
    /// button. Each click takes effect at once, saving the whole list and rebuilding the combo;
    /// nothing waits for the dialog to close.
    /// </summary>
    private async void OnManagePresetsClick(object sender, RoutedEventArgs e)
    {
        var panel = new StackPanel { Spacing = 8, MinWidth = 300 };
        if (_presets.Count == 0)
        {
            // With no presets the dialog shows only a localized empty-state line.
            panel.Children.Add(new TextBlock { Text = L10n.L("pro_color/preset_empty") }
                .WithStyle("JDHelperTextStyle"));
        }
        else
        {
            foreach (var preset in _presets)
            {
                var row = new Grid { ColumnSpacing = 6 };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var nameBox = new TextBox { Text = preset.Name };
                var renameBtn = new Button { Content = L10n.L("pro_color/preset_rename"), Padding = new Thickness(8, 3, 8, 3) };
                var deleteBtn = new Button { Content = L10n.L("pro_color/preset_delete"), Padding = new Thickness(8, 3, 8, 3) };
                // Each iteration's closures capture that iteration's preset and row. Rename and
                // delete therefore act on the right Id even after `_presets` has been replaced.
                // Rename reads the name box as it is at click time.
                renameBtn.Click += (_, _) =>
                {
                    _presets = ProColorPresetStore.RenamePreset(_presets, preset.Id, nameBox.Text, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                    AppSettings.Instance.Set("pro_color_presets_v1", ProColorPresetStore.SerializeList(_presets));
                    RebuildPresetCombo();
                };
                deleteBtn.Click += (_, _) =>
                {
                    _presets = ProColorPresetStore.DeletePreset(_presets, preset.Id);
                    AppSettings.Instance.Set("pro_color_presets_v1", ProColorPresetStore.SerializeList(_presets));
                    // The deleted preset's row is hidden, not removed from the panel, and the
                    // preset is already gone from `_presets` and settings.
                    row.Visibility = Visibility.Collapsed;
                    RebuildPresetCombo();
                };
                Grid.SetColumn(renameBtn, 1);
                Grid.SetColumn(deleteBtn, 2);
                row.Children.Add(nameBox);
                row.Children.Add(renameBtn);
                row.Children.Add(deleteBtn);
                panel.Children.Add(row);
            }
        }

        // A ContentDialog needs a XamlRoot to show, so it takes the one from this control.
        var dialog = new ContentDialog
        {
            Title = L10n.L("pro_color/preset_manage"),
            Content = panel,
            CloseButtonText = L10n.L("common/close"),
            XamlRoot = XamlRoot
        };
        await dialog.ShowAsync();
    }

    // MARK: - Slider handlers

    private void OnLightSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // All six light sliders share this handler and are read together, so moving any one of
        // them rebuilds the whole section. Sanitize runs before the section is stored, and the
        // labels are formatted from the stored values, not the raw slider values.
        if (_syncing) return;
        _state = _state with
        {
            Light = (_state.Light with
            {
                Exposure = ExposureSlider.Value,
                Contrast = ContrastSlider.Value,
                Highlights = HighlightsSlider.Value,
                Shadows = ShadowsSlider.Value,
                Whites = WhitesSlider.Value,
                Blacks = BlacksSlider.Value
            }).Sanitize()
        };
        ExposureValText.Text = string.Create(CultureInfo.InvariantCulture, $"{_state.Light.Exposure:+0.00;-0.00;0.00} EV");
        ContrastValText.Text = FormatSigned(_state.Light.Contrast);
        HighlightsValText.Text = FormatSigned(_state.Light.Highlights);
        ShadowsValText.Text = FormatSigned(_state.Light.Shadows);
        WhitesValText.Text = FormatSigned(_state.Light.Whites);
        BlacksValText.Text = FormatSigned(_state.Light.Blacks);
        PersistStateAndApply();
    }

    private void OnColorSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Same pattern as the light handler for the four color sliders; labels show the values
        // after Sanitize.
        if (_syncing) return;
        _state = _state with
        {
            Color = (_state.Color with
            {
                Temperature = TempSlider.Value,
                Tint = TintSlider.Value,
                Vibrance = VibranceSlider.Value,
                Saturation = SaturationSlider.Value
            }).Sanitize()
        };
        TempValText.Text = FormatSigned(_state.Color.Temperature);
        TintValText.Text = FormatSigned(_state.Color.Tint);
        VibranceValText.Text = FormatSigned(_state.Color.Vibrance);
        SaturationValText.Text = FormatSigned(_state.Color.Saturation);
        PersistStateAndApply();
    }

    // MARK: - Curves

    private void OnCurveModeClick(object sender, RoutedEventArgs e)
    {
        // The tag "parametric" selects parametric mode, and any other tag selects point mode. A
        // full resync swaps the visible panel and restyles the mode buttons.
        if (sender is not FrameworkElement fe || fe.Tag is not string tag) return;
        _state = _state with
        {
            Curves = _state.Curves with
            {
                Mode = tag == "parametric" ? ProColorCurveMode.Parametric : ProColorCurveMode.Point
            }
        };
        SyncAllControlsFromState();
        PersistStateAndApply();
    }

    private void OnCurveChannelClick(object sender, RoutedEventArgs e)
    {
        // The tag is parsed as an integer and clamped to 0..3 before the cast to
        // ProColorCurveChannel, so "7" becomes 3. Only the view changes; nothing is saved.
        if (sender is not FrameworkElement fe || fe.Tag is not string tag || !int.TryParse(tag, out var idx)) return;
        _activeCurveChannel = (ProColorCurveChannel)Math.Clamp(idx, 0, 3);
        UpdateCurveModeAndChannelStyles();
        RenderCurveCanvas();
    }

    private void OnResetCurveChannelClick(object sender, RoutedEventArgs e)
    {
        // Resets only the active channel. The canvas is redrawn directly, because no slider shows
        // point data.
        _state = _state with { Curves = _state.Curves.ResetChannel(_activeCurveChannel) };
        RenderCurveCanvas();
        PersistStateAndApply();
    }

    private void OnParamCurveSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Same pattern as the other slider handlers for the four parametric region sliders.
        if (_syncing) return;
        _state = _state with
        {
            Curves = (_state.Curves with
            {
                ParamHighlights = ParamHighlightsSlider.Value,
                ParamLights = ParamLightsSlider.Value,
                ParamDarks = ParamDarksSlider.Value,
                ParamShadows = ParamShadowsSlider.Value
            }).Sanitize()
        };
        ParamHighlightsValText.Text = FormatSigned(_state.Curves.ParamHighlights);
        ParamLightsValText.Text = FormatSigned(_state.Curves.ParamLights);
        ParamDarksValText.Text = FormatSigned(_state.Curves.ParamDarks);
        ParamShadowsValText.Text = FormatSigned(_state.Curves.ParamShadows);
        PersistStateAndApply();
    }

    private void UpdateCurveModeAndChannelStyles()
    {
        // The current mode and channel get the accent border; the others get the normal stroke.
        var isPoint = _state.Curves.Mode == ProColorCurveMode.Point;
        CurveModePointBtn.BorderBrush = isPoint ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        CurveModeParamBtn.BorderBrush = isPoint ? JDThemeBrushes.Stroke : JDThemeBrushes.Accent;
        CurveChanRgbBtn.BorderBrush = _activeCurveChannel == ProColorCurveChannel.Rgb ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        CurveChanRedBtn.BorderBrush = _activeCurveChannel == ProColorCurveChannel.Red ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        CurveChanGreenBtn.BorderBrush = _activeCurveChannel == ProColorCurveChannel.Green ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        CurveChanBlueBtn.BorderBrush = _activeCurveChannel == ProColorCurveChannel.Blue ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
    }

    /// <summary>
    /// Redraws everything from scratch: a 4x4 grid, a dashed diagonal from bottom-left to
    /// top-right, the baked curve, then the control points on top. Y is flipped because canvas Y
    /// grows downward, so an output of 1 sits at the top.
    /// </summary>
    private void RenderCurveCanvas()
    {
        CurveCanvas.Children.Clear();
        var gridBrush = JDThemeBrushes.Stroke;
        for (int i = 1; i < 4; i++)
        {
            // For i = 1..3 this puts grid lines at 48, 96 and 144 on the 192 canvas.
            var p = CurveCanvasSize * i / 4.0;
            CurveCanvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line { X1 = p, Y1 = 0, X2 = p, Y2 = CurveCanvasSize, Stroke = gridBrush, StrokeThickness = 1, Opacity = 0.5 });
            CurveCanvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line { X1 = 0, Y1 = p, X2 = CurveCanvasSize, Y2 = p, Stroke = gridBrush, StrokeThickness = 1, Opacity = 0.5 });
        }
        CurveCanvas.Children.Add(new Microsoft.UI.Xaml.Shapes.Line
        {
            X1 = 0,
            Y1 = CurveCanvasSize,
            X2 = CurveCanvasSize,
            Y2 = 0,
            Stroke = JDThemeBrushes.TextSecondary,
            StrokeThickness = 1,
            Opacity = 0.45,
            StrokeDashArray = new DoubleCollection { 3, 3 }
        });

        var points = _state.Curves.GetChannelPoints(_activeCurveChannel);
        // The spline is baked into a table in which entry i is plotted as the output for input i /
        // 255.
        var lut = ProColorCurveSpline.BakeChannel256(points);
        var lineBrush = _activeCurveChannel switch
        {
            ProColorCurveChannel.Red => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 239, 68, 68)),
            ProColorCurveChannel.Green => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 34, 197, 94)),
            ProColorCurveChannel.Blue => new SolidColorBrush(Windows.UI.Color.FromArgb(255, 59, 130, 246)),
            _ => JDThemeBrushes.TextPrimary
        };
        var polyline = new Microsoft.UI.Xaml.Shapes.Polyline { Stroke = lineBrush, StrokeThickness = 2 };
        // Plots every second entry, which halves the polyline's point count. For a 256-entry table
        // that means inputs 0, 2, ..., 254, so the last x is 254/255 × 192 ≈ 191.2.
        for (int i = 0; i < lut.Length; i += 2)
        {
            var x = (i / 255.0) * CurveCanvasSize;
            var y = (1 - lut[i]) * CurveCanvasSize;
            polyline.Points.Add(new Windows.Foundation.Point(x, y));
        }
        CurveCanvas.Children.Add(polyline);

        foreach (var pt in points)
        {
            var dot = new Microsoft.UI.Xaml.Shapes.Ellipse
            {
                Width = 10,
                Height = 10,
                Fill = lineBrush,
                Stroke = JDThemeBrushes.SurfaceCard,
                StrokeThickness = 1.5
            };
            // Dots are 10 units wide, so subtracting 5 centers each one on its point.
            Canvas.SetLeft(dot, pt.X * CurveCanvasSize - 5);
            Canvas.SetTop(dot, (1 - pt.Y) * CurveCanvasSize - 5);
            CurveCanvas.Children.Add(dot);
        }
    }

    /// <summary>
    /// A press either grabs an existing point or adds a new one. The hit test picks the closest
    /// point within 14 canvas units, which is 14/192 ≈ 0.073 in normalized units, using
    /// straight-line distance.
    /// </summary>
    private void OnCurveCanvasPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var pos = e.GetCurrentPoint(CurveCanvas).Position;
        var nx = Math.Clamp(pos.X / CurveCanvasSize, 0, 1);
        var ny = Math.Clamp(1 - pos.Y / CurveCanvasSize, 0, 1);
        var pts = _state.Curves.GetChannelPoints(_activeCurveChannel).ToList();

        var nearest = -1;
        var nearestDist = 14.0 / CurveCanvasSize;
        for (int i = 0; i < pts.Count; i++)
        {
            var dx = pts[i].X - nx;
            var dy = pts[i].Y - ny;
            var d = Math.Sqrt(dx * dx + dy * dy);
            if (d < nearestDist)
            {
                nearestDist = d;
                nearest = i;
            }
        }

        if (nearest >= 0)
        {
            _dragPointIndex = nearest;
        }
        else if (pts.Count < 8)
        {
            pts.Add(new CurveControlPoint(nx, ny));
            // The new point was appended at the end, so the list is sanitized again. The drag
            // index is then looked up by an x within 0.02 of the press; if no point is that close
            // it stays -1 and moves are ignored.
            var sanitized = ProColorCurveSpline.SanitizeControlPoints(pts);
            _state = _state with
            {
                Curves = _state.Curves.WithChannelPoints(_activeCurveChannel, sanitized)
            };
            _dragPointIndex = sanitized.ToList().FindIndex(p => Math.Abs(p.X - nx) < 0.02);
            RenderCurveCanvas();
            PersistStateAndApply();
        }
        // Capturing keeps move and release events coming to the canvas while the pointer is
        // dragged outside it.
        CurveCanvas.CapturePointer(e.Pointer);
    }

    private void OnCurveCanvasPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_dragPointIndex < 0) return;
        var pos = e.GetCurrentPoint(CurveCanvas).Position;
        var nx = Math.Clamp(pos.X / CurveCanvasSize, 0, 1);
        var ny = Math.Clamp(1 - pos.Y / CurveCanvasSize, 0, 1);
        var pts = _state.Curves.GetChannelPoints(_activeCurveChannel).ToList();
        // Does nothing if the stored index is past the end of the current list.
        if (_dragPointIndex >= pts.Count) return;

        // Keeps x at least 0.015 from each neighbour so points stay in order; end points are
        // bounded only by 0 and 1. With neighbours at 0.25 and 0.50, x is limited to 0.265..0.485.
        // Y is only clamped to 0..1.
        var minX = _dragPointIndex == 0 ? 0.0 : pts[_dragPointIndex - 1].X + 0.015;
        var maxX = _dragPointIndex == pts.Count - 1 ? 1.0 : pts[_dragPointIndex + 1].X - 0.015;
        pts[_dragPointIndex] = new CurveControlPoint(Math.Clamp(nx, minX, maxX), ny);
        _state = _state with
        {
            Curves = _state.Curves.WithChannelPoints(_activeCurveChannel, pts)
        };
        RenderCurveCanvas();
        // Every move event saves settings and pushes to the GPU, not just the release.
        PersistStateAndApply();
    }

    private void OnCurveCanvasPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        _dragPointIndex = -1;
        CurveCanvas.ReleasePointerCapture(e.Pointer);
    }

    /// <summary>
    /// Right-click deletes the interior point closest to the click within 16 units (16/192 ≈
    /// 0.083). The loop skips the first and last points, and channels with two or fewer points are
    /// left unchanged.
    /// </summary>
    private void OnCurveCanvasRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        var pos = e.GetPosition(CurveCanvas);
        var nx = Math.Clamp(pos.X / CurveCanvasSize, 0, 1);
        var ny = Math.Clamp(1 - pos.Y / CurveCanvasSize, 0, 1);
        var pts = _state.Curves.GetChannelPoints(_activeCurveChannel).ToList();
        if (pts.Count <= 2) return;

        var nearest = -1;
        var nearestDist = 16.0 / CurveCanvasSize;
        for (int i = 1; i < pts.Count - 1; i++)
        {
            var dx = pts[i].X - nx;
            var dy = pts[i].Y - ny;
            var d = Math.Sqrt(dx * dx + dy * dy);
            if (d < nearestDist)
            {
                nearestDist = d;
                nearest = i;
            }
        }
        // Returns when no interior point was close enough.
        if (nearest <= 0 || nearest >= pts.Count - 1) return;

        pts.RemoveAt(nearest);
        _state = _state with
        {
            Curves = _state.Curves.WithChannelPoints(_activeCurveChannel, pts)
        };
        RenderCurveCanvas();
        PersistStateAndApply();
    }

    // MARK: - Mixer

    private void RebuildMixerBandButtons()
    {
        // Recreates all eight band buttons so the accent border follows `_activeMixerBand`.
        // Clicking a band rebuilds the buttons and resyncs every control to show that band's
        // values; nothing is saved.
        MixerBandsPanel.Children.Clear();
        // Each entry pairs a band with the localization key used for its tooltip and accessible
        // name, and the color of its dot.
        var bands = new[]
        {
            (ProColorHueBand.Red, "pro_color/band_red", Windows.UI.Color.FromArgb(255, 239, 68, 68)),
            (ProColorHueBand.Orange, "pro_color/band_orange", Windows.UI.Color.FromArgb(255, 249, 115, 22)),
            (ProColorHueBand.Yellow, "pro_color/band_yellow", Windows.UI.Color.FromArgb(255, 234, 179, 8)),
            (ProColorHueBand.Green, "pro_color/band_green", Windows.UI.Color.FromArgb(255, 34, 197, 94)),
            (ProColorHueBand.Aqua, "pro_color/band_aqua", Windows.UI.Color.FromArgb(255, 6, 182, 212)),
            (ProColorHueBand.Blue, "pro_color/band_blue", Windows.UI.Color.FromArgb(255, 59, 130, 246)),
            (ProColorHueBand.Purple, "pro_color/band_purple", Windows.UI.Color.FromArgb(255, 168, 85, 247)),
            (ProColorHueBand.Magenta, "pro_color/band_magenta", Windows.UI.Color.FromArgb(255, 236, 72, 153))
        };

        foreach (var (band, key, dotColor) in bands)
        {
            var isActive = band == _activeMixerBand;
            var btn = new Button
            {
                Padding = new Thickness(4, 3, 4, 3),
                MinWidth = 0,
                MinHeight = 0,
                BorderBrush = isActive ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke,
                Content = new Microsoft.UI.Xaml.Shapes.Ellipse
                {
                    Width = 12,
                    Height = 12,
                    Fill = new SolidColorBrush(dotColor)
                }
            };
            AutomationProperties.SetName(btn, L10n.L(key));
            ToolTipService.SetToolTip(btn, L10n.L(key));
            btn.Click += (_, _) =>
            {
                _activeMixerBand = band;
                RebuildMixerBandButtons();
                SyncAllControlsFromState();
            };
            MixerBandsPanel.Children.Add(btn);
        }
    }

    private void OnMixerSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_syncing) return;
        // The three shared sliders hold the active band's values from the last sync, so only that
        // band is rewritten. The labels show the sanitized values.
        var updated = new HueBandHsl(MixerHueSlider.Value, MixerSatSlider.Value, MixerLumSlider.Value).Sanitize();
        _state = _state with
        {
            Mixer = _state.Mixer.WithBand(_activeMixerBand, updated)
        };
        MixerHueValText.Text = FormatSigned(updated.Hue);
        MixerSatValText.Text = FormatSigned(updated.Saturation);
        MixerLumValText.Text = FormatSigned(updated.Luminance);
        PersistStateAndApply();
    }

    // MARK: - Color grading

    private void OnGradingZoneClick(object sender, RoutedEventArgs e)
    {
        // The tag is parsed as a zone index and clamped to 0..2. A full sync then loads that zone
        // into the shared sliders.
        if (sender is not FrameworkElement fe || fe.Tag is not string tag || !int.TryParse(tag, out var zone)) return;
        _activeGradingZone = Math.Clamp(zone, 0, 2);
        SyncAllControlsFromState();
    }

    private void UpdateGradingZoneButtons()
    {
        GradingZoneShadowsBtn.BorderBrush = _activeGradingZone == 0 ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        GradingZoneMidtonesBtn.BorderBrush = _activeGradingZone == 1 ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
        GradingZoneHighlightsBtn.BorderBrush = _activeGradingZone == 2 ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
    }

    private void OnGradingSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_syncing) return;
        // The sliders are shared by all zones, so the new grade goes into whichever zone is
        // active. Balance applies to the whole section but is written along with each zone edit,
        // and the section is sanitized after the grade is placed.
        var grade = new ColorWheelGrade(GradingHueSlider.Value, GradingSatSlider.Value, GradingLumSlider.Value).Sanitize();
        var section = _activeGradingZone switch
        {
            0 => _state.ColorGrading with { Shadows = grade, Balance = GradingBalanceSlider.Value },
            1 => _state.ColorGrading with { Midtones = grade, Balance = GradingBalanceSlider.Value },
            _ => _state.ColorGrading with { Highlights = grade, Balance = GradingBalanceSlider.Value }
        };
        _state = _state with { ColorGrading = section.Sanitize() };
        // Hue, saturation and luminance labels use the sanitized grade. The balance label uses the
        // stored section after its own Sanitize.
        GradingHueValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(grade.Hue)}°");
        GradingSatValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(grade.Saturation)}");
        GradingLumValText.Text = FormatSigned(grade.Luminance);
        GradingBalanceValText.Text = FormatSigned(_state.ColorGrading.Balance);
        GradingWheelSwatch.Fill = new SolidColorBrush(HslToColor(grade.Hue, Math.Clamp(grade.Saturation / 100.0, 0, 1), 0.55));
        PersistStateAndApply();
    }

    // MARK: - Calibration

    private void OnCalibrationSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_syncing) return;
        // Same pattern as the other slider handlers: all six calibration sliders are read together
        // and sanitized as one section.
        _state = _state with
        {
            Calibration = (_state.Calibration with
            {
                RedHue = CalRedHueSlider.Value,
                RedSaturation = CalRedSatSlider.Value,
                GreenHue = CalGreenHueSlider.Value,
                GreenSaturation = CalGreenSatSlider.Value,
                BlueHue = CalBlueHueSlider.Value,
                BlueSaturation = CalBlueSatSlider.Value
            }).Sanitize()
        };
        CalRedHueValText.Text = FormatSigned(_state.Calibration.RedHue);
        CalRedSatValText.Text = FormatSigned(_state.Calibration.RedSaturation);
        CalGreenHueValText.Text = FormatSigned(_state.Calibration.GreenHue);
        CalGreenSatValText.Text = FormatSigned(_state.Calibration.GreenSaturation);
        CalBlueHueValText.Text = FormatSigned(_state.Calibration.BlueHue);
        CalBlueSatValText.Text = FormatSigned(_state.Calibration.BlueSaturation);
        PersistStateAndApply();
    }

    private void RefreshLutSection()
    {
        // Saves and restores the previous `_syncing` value instead of clearing it. This method
        // runs both on its own and from inside SyncAllControlsFromState, whose guard must stay on.
        var vm = DataContext as MainViewModel;
        var prevSyncing = _syncing;
        _syncing = true;
        try
        {
            // The slider is enabled only when the view model allows LUT editing and the LUT is on.
            // Without a view model it shows 100 and is disabled. Strength is clamped to 0..100 for
            // display, so 130 shows "100%".
            LutIntensitySlider.IsEnabled = vm?.CanEditLut == true && vm.IsLutEnabled;
            LutIntensitySlider.Value = vm != null ? Math.Clamp(vm.LutStrength, 0, 100) : 100;
            LutIntensityValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(LutIntensitySlider.Value)}%");

            LutQuickChipsPanel.Children.Clear();
            // Builds quick-pick catalog entries from the built-in looks. BuildChips gets the
            // recent and favorite ids (empty without a view model), the catalog and a limit of 6.
            // Only the first four chips are shown.
            var catalog = LutContractGenerated.BuiltinLooks
                .Select(l => new LutCatalogEntry(l.Id, l.Category, l.PreviewHexes))
                .ToArray();
            foreach (var chip in LutQuickPickPolicy.BuildChips(
                         vm?.RecentLutIds ?? Array.Empty<string>(),
                         vm?.FavoriteLutIds ?? Array.Empty<string>(),
                         catalog,
                         6).Take(4))
            {
                // Look display-name keys use dots and L10n keys use slashes, so "a.b" is looked up
                // as "a/b". An id with no matching built-in look is shown as the raw id.
                var look = LutContractGenerated.BuiltinLooks.FirstOrDefault(l => l.Id == chip.Id);
                var label = look != null
                    ? L10n.L(look.DisplayNameKey.Replace('.', '/'))
                    : chip.Id;
                // A chip is highlighted only when the LUT is on and that chip is the selected
                // built-in look.
                var active = vm?.IsLutEnabled == true && vm.SelectedBuiltinLutId == chip.Id;
                var btn = new Button
                {
                    Content = label,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Padding = new Thickness(8, 4, 8, 4),
                    BorderBrush = active ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke
                };
                // DataContext is read again at click time. After the async selection finishes, the
                // section is rebuilt so the highlight moves to the new chip.
                btn.Click += async (_, _) =>
                {
                    if (DataContext is MainViewModel viewModel)
                    {
                        await viewModel.SelectBuiltinLutAsync(chip.Id);
                        RefreshLutSection();
                    }
                };
                LutQuickChipsPanel.Children.Add(btn);
            }
        }
        finally
        {
            _syncing = prevSyncing;
        }
    }

    private void OnLutIntensityChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Strength goes straight to the view model. It is not part of `_state`, so nothing is
        // saved or pushed to the GPU here.
        if (_syncing) return;
        LutIntensityValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(LutIntensitySlider.Value)}%");
        if (DataContext is MainViewModel vm)
            vm.LutStrength = LutIntensitySlider.Value;
    }

    private void OnEffectsSliderChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Same pattern as the other slider handlers. Grain's label is unsigned, while dehaze and
        // vignette use the signed format.
        if (_syncing) return;
        _state = _state with
        {
            Effects = (_state.Effects with
            {
                Dehaze = DehazeSlider.Value,
                Vignette = VignetteSlider.Value,
                Grain = GrainSlider.Value
            }).Sanitize()
        };
        DehazeValText.Text = FormatSigned(_state.Effects.Dehaze);
        VignetteValText.Text = FormatSigned(_state.Effects.Vignette);
        GrainValText.Text = string.Create(CultureInfo.InvariantCulture, $"{Math.Round(_state.Effects.Grain)}");
        PersistStateAndApply();
    }

    // MARK: - Helpers

    private static string FormatSigned(double val)
    {
        // Rounds to an integer and adds "+" only for positive values: 12.4 gives "+12", -3.6 gives
        // "-4" and 0.3 gives "0". Math.Round rounds halves to even by default, so 2.5 gives "+2".
        var i = (int)Math.Round(val);
        return i <= 0
            ? string.Create(CultureInfo.InvariantCulture, $"{i}")
            : string.Create(CultureInfo.InvariantCulture, $"+{i}");
    }

    /// <summary>
    /// HSL to RGB conversion with s and l in 0..1 and hue in degrees of any sign. Red and blue are
    /// taken at hue offsets of +1/3 and -1/3 of a turn.
    /// </summary>
    private static Windows.UI.Color HslToColor(double hueDeg, double s, double l)
    {
        double Channel(double p, double q, double t)
        {
            // One wrap is enough, because the hue is already in 0..1 and the offsets are at most
            // ±1/3, so t stays within -1/3..4/3.
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6.0) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3.0) return p + (q - p) * (2.0 / 3.0 - t) * 6;
            return p;
        }
        // Wraps negative and large hues into 0..1: -30 becomes 330/360 and 390 becomes 30/360.
        var hue = ((hueDeg % 360) + 360) % 360 / 360.0;
        // Example with l = 0.55 and s = 0.5: q = 0.55 + 0.5 − 0.275 = 0.775 and p = 0.325. At hue
        // 30°, red t ≈ 0.417 gives q, so 198; green t ≈ 0.083 gives 0.55, so 140; blue t wraps to
        // 0.75 and gives p, so 83.
        var q = l < 0.5 ? l * (1 + s) : l + s - l * s;
        var p = 2 * l - q;
        var r = Math.Round(Channel(p, q, hue + 1.0 / 3.0) * 255);
        var g = Math.Round(Channel(p, q, hue) * 255);
        var b = Math.Round(Channel(p, q, hue - 1.0 / 3.0) * 255);
        // Values are clamped to 0..255 before the byte cast so an out-of-range result cannot wrap
        // around.
        return Windows.UI.Color.FromArgb(255, (byte)Math.Clamp(r, 0, 255), (byte)Math.Clamp(g, 0, 255), (byte)Math.Clamp(b, 0, 255));
    }
}
