/*
 * Keeps a lazily created 500 ms diagnostics timer for the enhancement settings panel and pushes
 * every localized caption, combo item list and accessibility name into its controls.
 * ApplyLocalizedStrings raises the _isSyncingUi guard before touching any control and clears it in
 * a finally block. It rebuilds several combo lists from the Selectable* collections and hands the
 * card, output, LUT and pro sections to their own Apply*LocalizedStrings methods inside the same
 * guarded pass.
 */
using System;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;

namespace SelvoNor.Controls;

/// <summary>
/// 视频增强设置面板。
/// </summary>
public sealed partial class VideoEnhancementControls : UserControl
{
    #region 实时性能遥测

    /// <summary>按需创建诊断遥测定时器（500 ms），每次触发只刷新诊断信息。</summary>
    private void EnsureTelemetryTimer()
    {
        // The early return makes repeated calls harmless: while a timer exists, no second timer or
        // second Tick subscription is created. This method only builds and wires the timer; it
        // never calls Start.
        if (_telemetryTimer is not null)
        {
            return;
        }
        _telemetryTimer = new Microsoft.UI.Xaml.DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(500) };
        // The handler ignores sender and arguments. Each tick refreshes only the diagnostics
        // readout through RefreshDiagnosticsOnly, roughly twice per second once the timer runs.
        _telemetryTimer.Tick += (_, _) => RefreshDiagnosticsOnly();
    }

    /// <summary>停止并释放遥测定时器。</summary>
    private void StopTelemetryTimer()
    {
        // The null-conditional call lets this run safely when no timer was ever created. Clearing
        // the field means the next EnsureTelemetryTimer call builds a fresh timer with its own
        // Tick subscription.
        _telemetryTimer?.Stop();
        _telemetryTimer = null;
    }

    #endregion
    #region 本地化与无障碍

    /// <summary>
    /// Turns a module id into its localization key. Any id not listed, including null (which
    /// matches no constant), falls through to the exclusion key. For example, "hdr" yields
    /// "enh_panel/module/hdr", while "foo" yields "enh_panel/module/exclusion".
    /// </summary>
    private static string ModuleTitleKey(string module)
    {
        return module switch
        {
            "frameGen" => "enh_panel/module/frame_gen",
            "superResolution" => "enh_panel/module/super_resolution",
            "clean" => "enh_panel/module/clean",
            "detail" => "enh_panel/module/detail",
            "hdr" => "enh_panel/module/hdr",
            "picture" => "enh_panel/module/picture",
            _ => "enh_panel/module/exclusion",
        };
    }

    /// <summary>
    /// 一次性套用所有 UI 文案；期间置同步守卫。
    /// </summary>
    private void ApplyLocalizedStrings()
    {
        // The guard is set before the first control is changed, so every item, selection and text
        // change below happens while the flag is true.
        _isSyncingUi = true;
        try
        {
            // ── 卡片① 主区 ──
            TitleText.Text = L10n.L("enh_panel/master");
            // The same master string becomes the toggle's automation name, so screen readers
            // announce the same text that is shown as the title.
            AutomationProperties.SetName(EnableToggle, L10n.L("enh_panel/master"));
            // ── ② 更多特效折叠段 ──
            MoreEffectsTitleText.Text = L10n.L("enh_panel/more_effects");
            AutomationProperties.SetName(MoreEffectsHeaderButton, L10n.L("enh_panel/more_effects"));
            // ── ③ 性能与诊断折叠段 ──
            PerformanceTitleText.Text = L10n.L("enh_panel/performance");
            AutomationProperties.SetName(PerformanceHeaderButton, L10n.L("enh_panel/performance"));
            ResumeBudgetButton.Content = L10n.L("video_enhancement/reset_budget");
            PerfAdviceModeCombo.Header = L10n.L("perf_advice/setting/title");
            // A new array replaces the items on every call. The order of these three entries must
            // follow the numeric values of PerformanceAdvisor.Mode, because the next step casts
            // the mode to int and uses it as the index. A mode whose value is 1 selects the "auto"
            // entry.
            PerfAdviceModeCombo.ItemsSource = new[]
            {
                L10n.L("perf_advice/setting/remind"),
                L10n.L("perf_advice/setting/auto"),
                L10n.L("perf_advice/setting/ignore"),
            };
            PerfAdviceModeCombo.SelectedIndex = (int)PerformanceAdvisor.Mode;
            PerfAdviceHintText.Text = L10n.L("perf_advice/setting/hint");
            PerfAdviceResetNeverButton.Content = L10n.L("perf_advice/setting/reset_never");
            // The reset-never button is shown only while PerformanceAdvisor reports stored never
            // entries; otherwise it is collapsed and takes no layout space.
            PerfAdviceResetNeverButton.Visibility = PerformanceAdvisor.HasNeverEntries
                ? Visibility.Visible
                : Visibility.Collapsed;
            ScopeText.Text = L10n.L("enh_panel/scope/windows");
            MasterHintText.Text = L10n.L("enh_panel/master_off_hint");

            // 连接引导
            string guideTitle = FlatSections ? L10n.L("win/sidebar/card/signal_check") : L10n.L("capture/verify_signal_title");
            ConnectionGuideTitleText.Text = guideTitle;
            AutomationProperties.SetName(ConnectionGuideCard, guideTitle);

            // 增强预设下拉
            AutomationProperties.SetName(PresetCombo, L10n.L("video_enhancement/preset_label"));
            // The combo is cleared before refilling so that repeated calls do not stack
            // duplicates. Item positions follow the order of SelectablePresets.
            PresetCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.PresetKind kind in SelectablePresets)
            {
                PresetCombo.Items.Add(PresetLabel(kind));
            }

            // 预设已修改标记
            PresetModifiedText.Text = L10n.L("enh_panel/preset/modified");

            // ── 对比模式 ──
            CompareCombo.Header = L10n.L("video_enhancement/compare/mode");
            // Cleared and refilled in the order of SelectableCompares, so each item index lines up
            // with its position in that collection.
            CompareCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.CompareKind cKind in SelectableCompares)
            {
                CompareCombo.Items.Add(CompareLabel(cKind));
            }
            HoldCompareButton.Content = L10n.L("enh_panel/hold_compare");
            AutomationProperties.SetName(HoldCompareButton, L10n.L("enh_panel/hold_compare"));
            SplitPositionLabel.Text = L10n.L("video_enhancement/compare/split_position");
            AutomationProperties.SetName(SplitPositionSlider, L10n.L("video_enhancement/compare/split_position"));

            // ── 模块卡片 ──
            foreach (CardParts card in _cards.Values)
            {
                // One lookup per card gives both the title text and the toggle's automation name.
                // The remaining hint and button strings are identical for every card.
                string title = L10n.L(ModuleTitleKey(card.Module));
                card.Title.Text = title;
                AutomationProperties.SetName(card.Toggle, title);
                card.OffText.Text = L10n.L("enh_panel/off_hint");
                card.TurnOn.Content = L10n.L("enh_panel/turn_on");
                card.MoreText.Text = L10n.L("enh_panel/more_settings");
            }

            // ── 超分辨率 ──
            ResolutionCombo.Header = JDInfoTip.Header(L10n.L("enh_panel/win/sr/scale_label"), L10n.L("enh_panel/win/tip/sr_scale"));
            // Emptying _srScaleKey just before RebuildSrScaleItems means the rebuild starts with
            // no prior key while it fills the list for the current SrTarget.
            _srScaleKey = string.Empty;
            RebuildSrScaleItems(PreviewVideoEnhancement.CurrentUserState.SrTarget);
            DualSrCombo.Header = JDInfoTip.Header(L10n.L("enh_panel/win/sr/dual_label"), L10n.L("enh_panel/win/tip/sr_dual"));
            JDInfoTip.SetItems(DualSrCombo, new ComboBoxItem[]
            {
                JDInfoTip.Item(L10n.L("enh_panel/win/sr/dual_single"), L10n.L("enh_panel/win/tip/sr_dual_single"), true),
                JDInfoTip.Item(L10n.L("enh_panel/win/sr/dual_auto"), L10n.L("enh_panel/win/tip/sr_dual_auto"), true),
                JDInfoTip.Item(L10n.L("enh_panel/win/sr/dual_two"), L10n.L("enh_panel/win/tip/sr_dual_two"), true),
            });
            DenoiseLabel.Text = L10n.L("video_enhancement/clean/denoise");
            DebandLabel.Text = L10n.L("video_enhancement/clean/deband");

            // ── 清理层数 ──
            CleanLayersCombo.Header = L10n.L("enh_panel/clean/layers");
            CleanLayersCombo.Items.Clear();
            foreach (int l in SelectableCleanLayers)
            {
                // The label depends only on the layer count. 2 maps to the "two" text and 3 to the
                // "three" text; any other value, such as 1 or 0, gets the single-layer text.
                CleanLayersCombo.Items.Add(l switch
                {
                    2 => L10n.L("enh_panel/clean/layers_two"),
                    3 => L10n.L("enh_panel/clean/layers_three"),
                    _ => L10n.L("enh_panel/clean/layers_single"),
                });
            }
            // The same format key is filled with the layer number, so the three labels differ only
            // in the argument passed (1, 2 or 3).
            CleanLayer1Label.Text = L10n.L("enh_panel/clean/layer_weight_format", 1);
            CleanLayer2Label.Text = L10n.L("enh_panel/clean/layer_weight_format", 2);
            CleanLayer3Label.Text = L10n.L("enh_panel/clean/layer_weight_format", 3);
            CleanLayersNoteText.Text = L10n.L("enh_panel/clean/layers_note");
            // 抗锯齿位置
            AaPlacementCombo.Header = L10n.L("video_enhancement/aa_placement");
            AaPlacementCombo.Items.Clear();
            foreach (PreviewVideoEnhancement.AaPlacementKind aKind in SelectableAaPlacements)
            {
                AaPlacementCombo.Items.Add(AaPlacementLabel(aKind));
            }
            // ── 细节 ──
            SharpnessLabel.Text = L10n.L("video_enhancement/detail/sharpness");
            AntiRingingLabel.Text = L10n.L("video_enhancement/detail/anti_ringing");
            SecondPassDetailToggle.Header = L10n.L("video_enhancement/detail/second_pass_enable");
            SecondPassInactiveText.Text = L10n.L("enh_panel/detail/second_pass_inactive");
            SecondSharpnessLabel.Text = L10n.L("video_enhancement/detail/second_pass_sharpness");
            SecondAntiRingingLabel.Text = L10n.L("video_enhancement/detail/second_pass_anti_ringing");
            HudProtectLabel.Text = L10n.L("video_enhancement/protect/hud");
            SkinProtectLabel.Text = L10n.L("video_enhancement/protect/skin");
            DetailSharedNoteText.Text = L10n.L("enh_panel/detail/shared_note");

            // ── HDR 输出映射 ──
            HdrModeCombo.Header = JDInfoTip.Header(L10n.L("video_enhancement/hdr_mode"), L10n.L("enh_panel/win/tip/hdr"));
            // The HDR items are fixed in order: index 0 is bypass and index 1 is tone mapping.
            // Code that reads or sets the selection by index depends on this order.
            HdrModeCombo.Items.Clear();
            HdrModeCombo.Items.Add(L10n.L("video_enhancement/hdr/bypass"));
            HdrModeCombo.Items.Add(L10n.L("video_enhancement/hdr/tonemap"));
            HdrUnavailableText.Text = L10n.L("enh_panel/hdr/unavailable");

            // ── 画面调节 ──
            PictureAutoToggle.Header = L10n.L("video_enhancement/picture/auto");
            PictureAutoAmountLabel.Text = L10n.L("video_enhancement/picture/auto_amount");
            PictureAutoNoteText.Text = L10n.L("enh_panel/picture/auto_note");
            AdoptAutoPictureButton.Content = L10n.L("video_enhancement/picture/adopt_auto");
            PictureManualHintText.Text = L10n.L("enh_panel/picture/manual_hint");
            PictureGroupToneText.Text = L10n.L("enh_panel/picture/group/tone");
            PictureGroupColorText.Text = L10n.L("enh_panel/picture/group/color");
            PictureGroupStabilityText.Text = L10n.L("enh_panel/picture/group/stability");
            ShadowLiftLabel.Text = L10n.L("video_enhancement/picture/shadow_lift");
            HighlightProtectLabel.Text = L10n.L("video_enhancement/picture/highlight_protect");
            ClarityLabel.Text = L10n.L("video_enhancement/picture/clarity");
            VibranceLabel.Text = L10n.L("video_enhancement/picture/vibrance");
            ChromaKeepLabel.Text = L10n.L("video_enhancement/picture/chroma_keep");
            HueShiftLabel.Text = L10n.L("video_enhancement/picture/hue_shift");
            NeutralBalanceLabel.Text = L10n.L("video_enhancement/picture/neutral_balance");
            LumaKeepLabel.Text = L10n.L("video_enhancement/picture/luma_keep");
            LocalCompressionLabel.Text = L10n.L("video_enhancement/picture/local_compression");
            TemporalStabilityLabel.Text = L10n.L("enh_panel/picture/flicker");
            TemporalStabilityNoteText.Text = L10n.L("enh_panel/picture/note_flicker");

            // ── 排除区域 ──
            ExclusionZoneCombo.Header = L10n.L("enh_panel/exclusion/position");
            // There are five zones in a fixed order, with custom last at index 4. Reordering these
            // additions would shift the meaning of every selected index.
            ExclusionZoneCombo.Items.Clear();
            ExclusionZoneCombo.Items.Add(L10n.L("enh_panel/zone/bottom_left"));
            ExclusionZoneCombo.Items.Add(L10n.L("enh_panel/zone/top_left"));
            ExclusionZoneCombo.Items.Add(L10n.L("enh_panel/zone/top_right"));
            ExclusionZoneCombo.Items.Add(L10n.L("enh_panel/zone/subtitle_bar"));
            ExclusionZoneCombo.Items.Add(L10n.L("enh_panel/zone/custom"));
            ExclusionOutlineToggle.Header = L10n.L("video_enhancement/exclusion/show_outline");

            // ── 强度 ──
            MasterStrengthLabel.Text = L10n.L("video_enhancement/strength");
            AutomationProperties.SetName(MasterStrengthSlider, L10n.L("video_enhancement/strength"));
            MasterStrengthNoteText.Text = L10n.L("enh_panel/strength/note");

            // These helpers run inside the same try block, so their control updates also happen
            // while _isSyncingUi is set, and the finally block still runs if one of them throws.
            ApplyCardLocalizedStrings();
            ApplyOutputLocalizedStrings();
            ApplyLutLocalizedStrings();

            // ── 旋转与输出 ──
            RotationLabel.Text = L10n.L("video_enhancement/rotation");
            AutomationProperties.SetName(RotationButton, L10n.L("video_enhancement/rotation"));
            RotationHintText.Text = L10n.L("enh_panel/rotation_hint");
            VcamEnhancedToggle.Header = L10n.L("enh_panel/output/vcam");
            OutputNoteText.Text = L10n.L("enh_panel/output/note_windows");

            // ── 疑难排查 ──
            string troubleshootTitle = L10n.L("video_enhancement/troubleshoot/title");
            TroubleshootTitleText.Text = troubleshootTitle;
            AutomationProperties.SetName(TroubleshootCard, troubleshootTitle);
            // The bullet is added here rather than in the localized text, so every troubleshooting
            // line starts with "• " whatever the translation.
            TroubleshootBlackScreenText.Text = "• " + L10n.L("video_enhancement/troubleshoot/black_screen");
            TroubleshootAudioText.Text = "• " + L10n.L("video_enhancement/troubleshoot/audio");
            TroubleshootColorHdrText.Text = "• " + L10n.L("video_enhancement/troubleshoot/color_hdr");
            TroubleshootFpsStutterText.Text = "• " + L10n.L("video_enhancement/troubleshoot/fps_stutter");
            TroubleshootLatencyText.Text = "• " + L10n.L("video_enhancement/troubleshoot/latency");
            TroubleshootObsVrrText.Text = "• " + L10n.L("video_enhancement/troubleshoot/obs_vrr");

            // ── 专业模式 ──
            ApplyProLocalizedStrings();
        }
        finally
        {
            // Because this runs in finally, the guard is cleared even when a lookup or one of the
            // helper methods throws, so the flag never stays set after the method exits.
            _isSyncingUi = false;
        }
    }

    #endregion
}
