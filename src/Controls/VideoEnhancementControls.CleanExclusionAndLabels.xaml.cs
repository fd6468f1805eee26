/*
 * Handles the clean-layer, exclusion-zone and outline controls of the enhancement panel, with
 * shared slider helpers, the super-resolution scale dropdown builder and the localized labels for
 * the panel's enums. Each handler returns early while _isSyncingUi is set, reads the control
 * value, and passes Mutate a transform that returns a `with` copy of EnhancementUserState.
 * RebuildSrScaleItems gets its options from SrScalePolicy using the live source size and the GPU's
 * recommended output height. It caches them under a key and refills the combo with the syncing
 * flag raised, so the refill does not change state. The label helpers map enum values to
 * localization keys and use a fallback key for unlisted values.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.UI;
using WinRT;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{

    private void OnCleanLayersChanged(object sender, SelectionChangedEventArgs e)
    {
        // A SelectedIndex of -1 (no selection) or one past the end of SelectableCleanLayers is
        // ignored, because combo positions map one-to-one onto that array.
        if (_isSyncingUi || CleanLayersCombo.SelectedIndex < 0 || CleanLayersCombo.SelectedIndex >= SelectableCleanLayers.Length) return;
        var id = SelectableCleanLayers[CleanLayersCombo.SelectedIndex];
        Mutate(x => x with { CleanLayerCount = id });
    }

    /// <summary>
    /// Slider numbering is one higher than the state field: slider 1 writes CleanLayer0Weight,
    /// slider 2 writes CleanLayer1Weight, and so on.
    /// </summary>
    private void OnCleanLayer1WeightChanged(object sender, RangeBaseValueChangedEventArgs e) =>
        ApplyUnitSlider(e.NewValue, CleanLayer1ValueText, (x, v) => x with { CleanLayer0Weight = v });

    private void OnCleanLayer2WeightChanged(object sender, RangeBaseValueChangedEventArgs e) =>
        ApplyUnitSlider(e.NewValue, CleanLayer2ValueText, (x, v) => x with { CleanLayer1Weight = v });

    private void OnCleanLayer3WeightChanged(object sender, RangeBaseValueChangedEventArgs e) =>
        ApplyUnitSlider(e.NewValue, CleanLayer3ValueText, (x, v) => x with { CleanLayer2Weight = v });

    private void OnExclusionZoneChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingUi || ExclusionZoneCombo.SelectedIndex < 0) return;
        // An index past the preset array is the custom-zone entry. Without a stored custom zone,
        // state is not changed and SyncUiFromState puts the combo back to match the state.
        if (ExclusionZoneCombo.SelectedIndex >= SelectableExclusionPresets.Length)
        {
            if (!PreviewVideoEnhancement.CurrentUserState.HasCustomZone0) SyncUiFromState();
            return;
        }
        var preset = SelectableExclusionPresets[ExclusionZoneCombo.SelectedIndex];
        // Picking a preset zeroes all four custom rectangle fields, so no stale custom rectangle
        // stays in state beside the preset.
        Mutate(x => x with
        {
            ExclusionPreset = preset,
            CustomExclusionX = 0f,
            CustomExclusionY = 0f,
            CustomExclusionW = 0f,
            CustomExclusionH = 0f,
        });
    }

    private void OnExclusionOutlineToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi) return;
        // IsOn is read here, so the lambda captures the value as it was when the event fired.
        var on = ExclusionOutlineToggle.IsOn;
        Mutate(x => x with { ShowExclusionOutline = on });
    }

    /// <summary>Snapshot the automatic picture chain into the manual values and hand control
    /// over, so the user can keep turning those knobs.</summary>
    private static EnhancementUserState AdoptAutomaticPicture(EnhancementUserState x)
    {
        // Starts from the default-off config and copies in only Preset and PictureAutoAmount, so
        // the adopted values depend on those two inputs alone.
        var config = PreviewVideoEnhancement.CreateDefaultOffConfig();
        config.Preset = x.Preset;
        config.PictureAutoAmount = x.PictureAutoAmount;
        // Fills the config's picture fields in place through the ref parameter. The return below
        // copies them into the manual fields.
        PreviewVideoEnhancement.AdoptAutomaticPictureValues(ref config);
        // PictureAutomatic is cleared in the same copy, so the snapshot values and the switch to
        // manual control land in one state change.
        return x with
        {
            PictureAutomatic = false,
            ShadowLift = config.ShadowLift,
            HighlightProtect = config.HighlightProtect,
            Clarity = config.Clarity,
            Vibrance = config.Vibrance,
            ChromaKeep = config.ChromaKeep,
            HueShift = config.HueShift,
            NeutralBalance = config.NeutralBalance,
            LumaKeep = config.LumaKeep,
            LocalCompression = config.LocalCompression,
            TemporalStability = config.TemporalStability,
        };
    }

    /// <summary>
    /// Clamps the raw slider value to 0..1 (for example 1.2 becomes 1 and -0.1 becomes 0). It
    /// updates the value text at once, then hands the clamped value to the caller's setter through
    /// Mutate.
    /// </summary>
    private void ApplyUnitSlider(double raw, TextBlock valueBlock, Func<EnhancementUserState, float, EnhancementUserState> setter)
    {
        if (_isSyncingUi) return;
        var v = Math.Clamp((float)raw, 0f, 1f);
        valueBlock.Text = FormatPercent(v);
        Mutate(x => setter(x, v));
    }

    /// <summary>
    /// Same pattern as ApplyUnitSlider, but with a caller-given range and signed formatting for the
    /// value text.
    /// </summary>
    private void ApplySignedSlider(double raw, float min, float max, TextBlock valueBlock, Func<EnhancementUserState, float, EnhancementUserState> setter)
    {
        if (_isSyncingUi) return;
        var v = Math.Clamp((float)raw, min, max);
        valueBlock.Text = FormatSigned(v);
        Mutate(x => setter(x, v));
    }

    /// <summary>
    /// Any PresetKind value not listed, including an off value, falls back to the "off" label.
    /// </summary>
    private static string PresetLabel(PreviewVideoEnhancement.PresetKind preset) => preset switch
    {
        PreviewVideoEnhancement.PresetKind.ConsoleCrisp => L10n.L("enh_panel/win/preset/name/console_crisp"),
        PreviewVideoEnhancement.PresetKind.StreamClean => L10n.L("enh_panel/win/preset/name/stream_clean"),
        PreviewVideoEnhancement.PresetKind.SupersampleAa => L10n.L("enh_panel/win/preset/name/supersample_aa"),
        PreviewVideoEnhancement.PresetKind.LowLatency => L10n.L("enh_panel/win/preset/name/low_latency"),
        PreviewVideoEnhancement.PresetKind.Custom => L10n.L("video_enhancement/preset/custom"),
        _ => L10n.L("video_enhancement/off"),
    };

    // ---- option builders ----
    private void RebuildSrScaleItems(EnhancementSrTarget current)
    {
        var srcW = _liveFacts.SourceWidth;
        var srcH = _liveFacts.SourceHeight;
        int deviceLimit;
        // If the capability query throws, the limit is 0 and that value is passed to
        // SrScalePolicy.Options unchanged.
        try { deviceLimit = PreviewVideoEnhancement.EvaluateGpuCapability(false).RecommendedMaxOutputHeight; }
        catch { deviceLimit = 0; }
        // The key joins source size, device limit and the current target, for example
        // "1920x1080|2160|Scale2x". A change in any of them forces a rebuild.
        var key = $"{srcW}x{srcH}|{deviceLimit}|{current}";
        // The rebuild is skipped only when the key matches and the combo still holds as many items
        // as the cached options.
        if (key == _srScaleKey && ResolutionCombo.Items.Count == _srScaleOptions.Length) return;
        if (ResolutionCombo.IsDropDownOpen && _srScaleKey.Length > 0) return;   // never rebuild under an open dropdown
        // The key is stored only when a rebuild goes ahead, so a rebuild skipped under an open
        // dropdown is retried on a later call. The very first build, with an empty key, runs even
        // if the dropdown is open.
        _srScaleKey = key;

        var options = SrScalePolicy.Options(srcW, srcH, deviceLimit, current);
        _srScaleOptions = options.ToArray();
        var items = _srScaleOptions.Select(o =>
        {
            string engLabel;
            // The label is chosen in this order: follow-window, legacy fixed target, scale with a
            // known output size, then plain scale. The heavy suffix is added to any of them that
            // exceeds the device limit.
            if (o.Target == EnhancementSrTarget.FollowWindow) engLabel = L10n.L("enh_panel/win/sr/scale_auto");
            else if (o.Legacy) engLabel = L10n.L("enh_panel/win/sr/scale_fixed_format", SrTargetLabel(o.Target));
            else if (o.OutputWidth > 0) engLabel = L10n.L("enh_panel/win/sr/scale_format", ScaleText(o.Scale), $"{o.OutputWidth}×{o.OutputHeight}");
            else engLabel = L10n.L("enh_panel/win/sr/scale_plain_format", ScaleText(o.Scale));
            if (o.AboveDeviceLimit) engLabel += L10n.L("enh_panel/win/sr/scale_heavy_suffix");

            // Only follow-window, 1.5x and 2x get their own tips. Every other target shares the
            // fixed-target tip.
            string engTip = o.Target switch
            {
                EnhancementSrTarget.FollowWindow => L10n.L("enh_panel/win/tip/sr_scale_auto"),
                EnhancementSrTarget.Scale1_5x => L10n.L("enh_panel/win/tip/sr_scale_1_5x"),
                EnhancementSrTarget.Scale2x => L10n.L("enh_panel/win/tip/sr_scale_2x"),
                _ => L10n.L("enh_panel/win/tip/sr_scale_fixed"),
            };
            return JDInfoTip.Item(engLabel, engTip, true);
        }).ToArray();

        // Guarded: refilling the items must not retarget live SR capture.
        var prev = _isSyncingUi;
        // The previous flag value is restored in finally, so a call made during an outer sync
        // leaves the flag still set.
        _isSyncingUi = true;
        try
        {
            JDInfoTip.SetItems(ResolutionCombo, items);
            // If the current target is not among the options, FindIndex returns -1 and Math.Max
            // selects the first item instead.
            ResolutionCombo.SelectedIndex = Math.Max(0, Array.FindIndex(_srScaleOptions, o => o.Target == current));
        }
        finally { _isSyncingUi = prev; }

        _srScaleNoteText.Text = L10n.L("enh_panel/win/sr/source_already_4k");
        // The note text is set on every rebuild, but it is shown only when SrScalePolicy reports
        // that the source height is already at its maximum.
        _srScaleNoteText.Visibility = SrScalePolicy.SourceAlreadyMax(srcH) ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// One optional decimal with an invariant point: 1.5 gives "1.5" and 2.0 gives "2", whatever
    /// the user's culture.
    /// </summary>
    private static string ScaleText(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>
    /// Targets not listed, including follow-window, fall back to the short automatic label.
    /// </summary>
    private static string SrTargetLabel(EnhancementSrTarget target) => target switch
    {
        EnhancementSrTarget.Res1080p => L10n.L("enh_panel/sr/target_1080p"),
        EnhancementSrTarget.Res1440p => L10n.L("enh_panel/sr/target_1440p"),
        EnhancementSrTarget.Res4K => L10n.L("enh_panel/sr/target_4k"),
        EnhancementSrTarget.Scale1_5x => L10n.L("enh_panel/win/sr/scale_plain_format", "1.5"),
        EnhancementSrTarget.Scale2x => L10n.L("enh_panel/win/sr/scale_plain_format", "2"),
        _ => L10n.L("enh_panel/win/sr/scale_auto_short"),
    };

    // ---- label helpers ----
    private static string CompareLabel(PreviewVideoEnhancement.CompareKind mode) => mode switch
    {
        PreviewVideoEnhancement.CompareKind.Off => L10n.L("video_enhancement/compare/enhanced"),
        PreviewVideoEnhancement.CompareKind.SplitVertical => L10n.L("enh_panel/win/compare/split_vertical"),
        PreviewVideoEnhancement.CompareKind.SplitHorizontal => L10n.L("enh_panel/win/compare/split_horizontal"),
        PreviewVideoEnhancement.CompareKind.ResidualHeat => L10n.L("video_enhancement/compare/residual"),
        PreviewVideoEnhancement.CompareKind.Original => L10n.L("video_enhancement/compare/original"),
        _ => L10n.L("video_enhancement/compare/enhanced"),
    };

    /// <summary>
    /// Unlisted values share the AutoCascade label.
    /// </summary>
    private static string DualPassLabel(PreviewVideoEnhancement.DualPassKind mode) => mode switch
    {
        PreviewVideoEnhancement.DualPassKind.SinglePass => L10n.L("video_enhancement/dual_sr/single"),
        PreviewVideoEnhancement.DualPassKind.AutoCascade => L10n.L("video_enhancement/dual_sr/auto"),
        PreviewVideoEnhancement.DualPassKind.ForcedTwoStage => L10n.L("video_enhancement/dual_sr/two_stage"),
        _ => L10n.L("video_enhancement/dual_sr/auto"),
    };

    /// <summary>
    /// Unlisted values share the Off label.
    /// </summary>
    private static string AaPlacementLabel(PreviewVideoEnhancement.AaPlacementKind mode) => mode switch
    {
        PreviewVideoEnhancement.AaPlacementKind.Off => L10n.L("video_enhancement/aa/off"),
        PreviewVideoEnhancement.AaPlacementKind.PreSr => L10n.L("video_enhancement/aa/pre"),
        PreviewVideoEnhancement.AaPlacementKind.PostSr => L10n.L("video_enhancement/aa/post"),
        PreviewVideoEnhancement.AaPlacementKind.Both => L10n.L("video_enhancement/aa/both"),
        _ => L10n.L("video_enhancement/aa/off"),
    };

    /// <summary>
    /// Only presets 2, 3 and 4 have their own labels. Any other integer, including 0 and 1, gets
    /// the bottom-left label.
    /// </summary>
    private static string ExclusionPresetShortLabel(int preset) => preset switch
    {
        2 => L10n.L("enh_panel/zone/top_left"),
        3 => L10n.L("enh_panel/zone/top_right"),
        4 => L10n.L("enh_panel/zone/subtitle_bar"),
        _ => L10n.L("enh_panel/zone/bottom_left"),
    };
}
