/*
 * Pushes the current video-enhancement user state into every control of the panel, and reads the
 * native capture's frame size. SyncUiFromState collapses the root panel and stops the telemetry
 * timer when the experimental module is off. Otherwise it reads CurrentUserState once and, while
 * _isSyncingUi is raised, sets toggles, combo indices, clamped slider values, formatted value
 * texts and card expansion from that one state object. After the flag is cleared it starts the
 * telemetry timer and runs the pro, diagnostics, slider-assist and flat-layout refreshes with the
 * same state. TryReadNativeSourceExtent returns (0, 0) whenever capture is idle, a dimension is
 * non-positive, or a native call throws.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using System.Globalization;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;

namespace SelvoNor.Controls;

#pragma warning disable CS8618, CS8625

/// <summary>视频增强面板（骨架 + 区块2-3 真实分块渲染）。</summary>
public sealed partial class VideoEnhancementControls : UserControl
{
    // ── D3 渲染分块 ───────────────────────────────────────────────────────

    private void SyncUiFromState()
    {
        var module = PreviewVideoEnhancement.IsExperimentalEnabled;
        RootPanel.Visibility = module
            ? Microsoft.UI.Xaml.Visibility.Visible
            : Microsoft.UI.Xaml.Visibility.Collapsed;
        // With the module off, the timer is stopped and the early return skips every control
        // assignment and every refresh call below.
        if (!module)
        {
            _telemetryTimer?.Stop();
            return;
        }

        // The same state object feeds every control here and is passed to the later refresh calls,
        // so all of them read the same settings.
        var s = PreviewVideoEnhancement.CurrentUserState;
        // The flag stays raised only for the assignments; the finally block clears it even if one
        // of them throws.
        _isSyncingUi = true;
        try
        {
            // ── 总开关 + 预设 → 面板头部（顶部不再有"视频增强 · X"标题）
            EnableToggle.IsOn = s.GlobalEnabled;
            MasterHintText.Visibility = s.GlobalEnabled
                ? Microsoft.UI.Xaml.Visibility.Collapsed
                : Microsoft.UI.Xaml.Visibility.Visible;
            // 关闭态 = 分区用"总开关开启时的样子"只读展示；开启态恢复用户
            // 选择（保留各分区挂起的展开态——易用性只是视觉/隐藏层，绝不改用户状态）
            if (FlatSections && s.GlobalEnabled)
                ApplyMasterGate(s, restoreControls: true);
            // Array.IndexOf returns -1 for a preset not in SelectablePresets, and Math.Max turns
            // that into index 0; the other combos below use the same fallback.
            PresetCombo.SelectedIndex = Math.Max(
                0, Array.IndexOf(SelectablePresets, (PreviewVideoEnhancement.PresetKind)s.Preset));
            var userModified = PreviewVideoEnhancement.IsUserStatePresetModified(s);
            PresetModifiedRow.Visibility = userModified
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;
            // The revert button's text comes from a localized template, filled with the label of
            // the current preset.
            PresetRevertButton.Content = L10n.L("enh_panel/preset/revert",
                PresetLabel((PreviewVideoEnhancement.PresetKind)s.Preset));

            // ── 前后对比（M1）──
            CompareCombo.SelectedIndex = Math.Max(
                0, Array.IndexOf(SelectableCompares, (PreviewVideoEnhancement.CompareKind)s.CompareMode));
            // Only compare modes 2 and 3 show the split-position row; other modes collapse it
            // without changing the stored position.
            var isSplit = s.CompareMode is 2 or 3;
            SplitPositionPanel.Visibility = isSplit
                ? Microsoft.UI.Xaml.Visibility.Visible
                : Microsoft.UI.Xaml.Visibility.Collapsed;
            // The slider is clamped to 0.1–0.9, but the text on the next line formats the raw
            // value, so an out-of-range position shows a number past the slider's end.
            SplitPositionSlider.Value = Math.Clamp(s.SplitPosition, 0.1f, 0.9f);
            SplitPositionValueText.Text = FormatPercent(s.SplitPosition);
            // Hold-to-compare stays usable with the master switch off if the MainViewModel has LUT
            // or beauty on; if DataContext is another type, only GlobalEnabled counts.
            HoldCompareButton.IsEnabled = s.GlobalEnabled
                || (DataContext is ViewModels.MainViewModel vmHold
                    && (vmHold.IsLutEnabled || vmHold.IsBeautyEnabled));

            // ── 超分 §01（M1）──
            RebuildSrScaleItems(s.SrTarget);
            // The index search runs over _srScaleOptions after RebuildSrScaleItems has run for the
            // same target; a target with no matching option falls back to index 0.
            ResolutionCombo.SelectedIndex = Math.Max(0,
                Array.FindIndex(_srScaleOptions, o => o.Target == s.SrTarget));
            DualSrCombo.SelectedIndex = Math.Max(
                0, Array.IndexOf(SelectableDualPass, (PreviewVideoEnhancement.DualPassKind)s.DualPassMode));

            // ── 清晰细节 §02（M2）──
            DenoiseSlider.Value = Math.Clamp(s.CleanDenoise, 0f, 1f);
            DenoiseValueText.Text = FormatPercent(s.CleanDenoise);
            DebandSlider.Value = Math.Clamp(s.CleanDeband, 0f, 1f);
            DebandValueText.Text = FormatPercent(s.CleanDeband);
            CleanLayersCombo.SelectedIndex = Math.Max(
                0, Array.IndexOf(SelectableCleanLayers, s.CleanLayerCount));
            // A count of 2 shows layer rows 1 and 2 and the note, 3 adds row 3, and 0 or 1
            // collapses all of them.
            var layerRowsVisible = s.CleanLayerCount >= 2;
            CleanLayer1Panel.Visibility = layerRowsVisible
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            CleanLayer2Panel.Visibility = layerRowsVisible
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            CleanLayer3Panel.Visibility = s.CleanLayerCount >= 3
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            CleanLayersNoteText.Visibility = layerRowsVisible
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            // The weight sliders are filled even when their rows are collapsed, so showing a row
            // later shows the stored weight.
            CleanLayer1Slider.Value = Math.Clamp(s.CleanLayer0Weight, 0f, 1f);
            CleanLayer1ValueText.Text = FormatPercent(s.CleanLayer0Weight);
            CleanLayer2Slider.Value = Math.Clamp(s.CleanLayer1Weight, 0f, 1f);
            CleanLayer2ValueText.Text = FormatPercent(s.CleanLayer1Weight);
            CleanLayer3Slider.Value = Math.Clamp(s.CleanLayer2Weight, 0f, 1f);
            CleanLayer3ValueText.Text = FormatPercent(s.CleanLayer2Weight);

            // ── 清晰细节 §02 第二卡（抗锯齿，M2）──
            AaPlacementCombo.SelectedIndex = Math.Max(
                0, Array.IndexOf(SelectableAaPlacements,
                    (PreviewVideoEnhancement.AaPlacementKind)s.AaPlacement));
            SharpnessSlider.Value = Math.Clamp(s.DetailSharpness, 0f, 1f);
            SharpnessValueText.Text = FormatPercent(s.DetailSharpness);
            AntiRingingSlider.Value = Math.Clamp(s.DetailAntiRinging, 0f, 1f);
            AntiRingingValueText.Text = FormatPercent(s.DetailAntiRinging);
            // The second-pass sliders below are set whether or not their panel is visible.
            SecondPassDetailToggle.IsOn = s.SecondPassDetailEnabled;
            SecondPassDetailPanel.Visibility = s.SecondPassDetailEnabled
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            SecondSharpnessSlider.Value = Math.Clamp(s.SecondPassSharpness, 0f, 1f);
            SecondSharpnessValueText.Text = FormatPercent(s.SecondPassSharpness);
            SecondAntiRingingSlider.Value = Math.Clamp(s.SecondPassAntiRinging, 0f, 1f);
            SecondAntiRingingValueText.Text = FormatPercent(s.SecondPassAntiRinging);
            HudProtectSlider.Value = Math.Clamp(s.HudTextProtection, 0f, 1f);
            HudProtectValueText.Text = FormatPercent(s.HudTextProtection);
            SkinProtectSlider.Value = Math.Clamp(s.SkinProtection, 0f, 1f);
            SkinProtectValueText.Text = FormatPercent(s.SkinProtection);

            // ── HDR §HDR（M3）──
            var hdrAvailable = PreviewVideoEnhancement.SourceHdrSignalAvailable;
            // Without an HDR signal the combo is forced to index 0 and disabled; s.HdrInputMode
            // itself is not changed, so a non-zero mode shows again as index 1 once a signal
            // appears.
            HdrModeCombo.SelectedIndex = hdrAvailable && s.HdrInputMode != 0 ? 1 : 0;
            HdrModeCombo.IsEnabled = hdrAvailable;
            HdrUnavailableText.Visibility = hdrAvailable
                ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;

            // ── 画面优化 §颜色（M4）──
            PictureAutoToggle.IsOn = s.PictureAutomatic;
            // With automatic on, the auto panel and the manual hint show and the manual panel
            // collapses; turning it off swaps all three.
            PictureAutoPanel.Visibility = s.PictureAutomatic
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            PictureManualHintText.Visibility = s.PictureAutomatic
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            PictureManualPanel.Visibility = s.PictureAutomatic
                ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
            PictureAutoAmountSlider.Value = Math.Clamp(s.PictureAutoAmount, 0f, 1f);
            PictureAutoAmountValueText.Text = FormatPercent(s.PictureAutoAmount);
            // Signed controls clamp to ±0.5 (hue to ±0.25) and use FormatSigned, while the 0–1
            // controls use FormatPercent.
            ShadowLiftSlider.Value = Math.Clamp(s.ShadowLift, -0.5f, 0.5f);
            ShadowLiftValueText.Text = FormatSigned(s.ShadowLift);
            HighlightProtectSlider.Value = Math.Clamp(s.HighlightProtect, 0f, 1f);
            HighlightProtectValueText.Text = FormatPercent(s.HighlightProtect);
            ClaritySlider.Value = Math.Clamp(s.Clarity, -0.5f, 0.5f);
            ClarityValueText.Text = FormatSigned(s.Clarity);
            VibranceSlider.Value = Math.Clamp(s.Vibrance, -0.5f, 0.5f);
            VibranceValueText.Text = FormatSigned(s.Vibrance);
            ChromaKeepSlider.Value = Math.Clamp(s.ChromaKeep, 0f, 1f);
            ChromaKeepValueText.Text = FormatPercent(s.ChromaKeep);
            HueShiftSlider.Value = Math.Clamp(s.HueShift, -0.25f, 0.25f);
            HueShiftValueText.Text = FormatSigned(s.HueShift);
            NeutralBalanceSlider.Value = Math.Clamp(s.NeutralBalance, 0f, 1f);
            NeutralBalanceValueText.Text = FormatPercent(s.NeutralBalance);
            LumaKeepSlider.Value = Math.Clamp(s.LumaKeep, 0f, 1f);
            LumaKeepValueText.Text = FormatPercent(s.LumaKeep);
            LocalCompressionSlider.Value = Math.Clamp(s.LocalCompression, 0f, 1f);
            LocalCompressionValueText.Text = FormatPercent(s.LocalCompression);
            TemporalStabilitySlider.Value = Math.Clamp(s.TemporalStability, 0f, 1f);
            TemporalStabilityValueText.Text = FormatPercent(s.TemporalStability);

            // ── 高级（M4，保护/强度挪到高级）──
            ExclusionZoneCombo.SelectedIndex = s.HasCustomZone0
                ? 4
                : Math.Max(0, Array.IndexOf(SelectableExclusionPresets, s.ExclusionPreset));
            // Just above, a custom zone 0 forces index 4 whatever ExclusionPreset holds.
            ExclusionOutlineToggle.IsOn = s.ShowExclusionOutline;
            // Strength is clamped to 0–2, the only slider here whose range goes past 1.
            MasterStrengthSlider.Value = Math.Clamp(s.StrengthMix, 0f, 2f);
            MasterStrengthValueText.Text = FormatPercent(s.StrengthMix);
            RefreshStrengthAvailability(s);

            // ── §015 旋转（挪到高级区）──
            RotationButton.Content = $"{(s.RotationQuarterTurns & 3) * 90}° ↻";
            RotationHintText.Visibility = s.GlobalEnabled
                ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;

            // ── 虚拟摄像头"输出增强后画面"（与视频增强卡顶部 1:1 镜像）──
            VcamEnhancedToggle.IsOn = PreviewVideoEnhancement.VirtualCameraEnhancementEnabled;

            // ── 区段/卡片折叠 + 对号（读持久化态；设计 §5）──
            foreach (var cp in _cards.Values)
            {
                // Expansion comes from the static sets s_expanded and s_moreExpanded, keyed by
                // module, so every instance of this control shows the same open cards.
                var open = s_expanded.Contains(cp.Module);
                cp.Body.Visibility = open
                    ? Microsoft.UI.Xaml.Visibility.Visible
                    : Microsoft.UI.Xaml.Visibility.Collapsed;
                // Each body and its glyph are set from the same test, so the glyph cannot disagree
                // with the body's visibility.
                cp.Chevron.Glyph = open ? "\uE70D" : "\uE76C";
                var moreOpen = s_moreExpanded.Contains(cp.Module);
                cp.MoreHost.Visibility = moreOpen
                    ? Microsoft.UI.Xaml.Visibility.Visible
                    : Microsoft.UI.Xaml.Visibility.Collapsed;
                cp.MoreChevron.Glyph = moreOpen ? "\uE70D" : "\uE76C";
            }
            SyncSectionExpansion();

            SyncExtraCards();

            // When a signal is present, the more-host's visibility is left as it was; it is only
            // forced closed when the signal is missing.
            HdrMoreButton.Visibility = hdrAvailable
                ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
            if (!hdrAvailable)
                HdrMoreHost.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }
        finally
        {
            _isSyncingUi = false;
        }
        // The timer is created before Start; the null-conditional call lets Start be skipped if
        // EnsureTelemetryTimer leaves the field null.
        EnsureTelemetryTimer();
        _telemetryTimer?.Start();
        // These refreshes run after the flag is cleared, with the state read at the top.
        SyncProUiFromState(s);
        RefreshDiagnosticsOnly();
        RefreshSliderAssists();
        RefreshFlatLayout(s);  // 使用预估行 + 启用门控 + 隔离/可用标注
    }

    internal static (int Width, int Height) TryReadNativeSourceExtent()
    {
        try
        {
            // Frame size is only read while capture is running; idle returns (0, 0).
            if (CaptureCore.cc_is_capturing() == 0)
                return (0, 0);
            int w = CaptureCore.cc_get_frame_width();
            int h = CaptureCore.cc_get_frame_height();
            // One bad dimension zeroes both, so 1920 by 0 gives (0, 0) rather than a half-valid
            // size.
            return w > 0 && h > 0 ? (w, h) : (0, 0);
        }
        catch (System.DllNotFoundException)
        {
            // A missing native library or entry point gives the same (0, 0) as idle capture, and
            // the general catch below does the same for any other exception, so callers cannot
            // tell these cases apart.
            return (0, 0);
        }
        catch (System.EntryPointNotFoundException)
        {
            return (0, 0);
        }
        catch
        {
            return (0, 0);
        }
    }

    /// <summary>
    /// Invariant culture keeps '.' as the decimal separator whatever the UI language: 3.14159 gives
    /// "3.1" here and "3.14" from Num2.
    /// </summary>
    private static string Num1(double v) => v.ToString("F1", CultureInfo.InvariantCulture);
    private static string Num2(double v) => v.ToString("F2", CultureInfo.InvariantCulture);
    /// <summary>
    /// Width and height are joined by the multiplication sign, with no spaces: 1920 and 1080 give
    /// "1920×1080".
    /// </summary>
    private static string Extent(int w, int h) => $"{w}×{h}";
}
