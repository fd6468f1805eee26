/*
 * Drives the Pro page of the video enhancement panel. It relabels every Pro control in the current
 * UI language, refills the custom preset and GPU adapter combos, and routes user edits into the
 * shared enhancement state. User edits go through MutatePro, which does nothing while
 * _isSyncingPro or _isSyncingUi is set, so control values changed by code are not written back as
 * edits. Localizing and the preset reload raise _isSyncingPro around their changes and then
 * restore its previous value, so a nested call keeps the outer suppression in place. MutateZone is
 * a static helper that returns an edited copy of the state for exclusion-zone changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Automation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Controls;

/// <summary>
/// 画质增强面板：Pro 页文案、自定义方案列表与 GPU 适配器列表。
/// </summary>
public sealed partial class VideoEnhancementControls
{
    #region Pro 页的全部逻辑

    /// <summary>同步 UI 期间忽略；否则修改用户态并回写。</summary>
    private void MutatePro(Func<EnhancementUserState, EnhancementUserState> edit)
    {
        // Assigning ItemsSource, SelectedIndex or toggle values raises change events; without this
        // check those events would reach MutateUserState as if the user had edited them.
        if (_isSyncingPro || _isSyncingUi)
        {
            return;
        }

        if (!PreviewVideoEnhancement.MutateUserState(edit))
        {
            // 编辑被拒绝：把 UI 按当前状态重新贴回去。
            SyncUiFromState();
        }
    }

    /// <summary>按下标改 0 号区（形状/羽化）或附加排除区；其余字段原样带回，下标越界时原样返回。</summary>
    private static EnhancementUserState MutateZone(
        EnhancementUserState x, int index,
        Func<V21WindowsProPolicy.ExclusionZoneSpec, V21WindowsProPolicy.ExclusionZoneSpec> edit,
        int? zone0Shape = null, float? zone0Feather = null)
    {
        // Index 0 and any negative index both target the built-in zone, which is stored in the
        // Zone0Shape and Zone0Feather fields, not in the extras list. The edit delegate is not
        // called for it; only the optional shape and feather arguments apply, and passing neither
        // returns an equal copy.
        if (index <= 0)
        {
            return x with { Zone0Shape = zone0Shape ?? x.Zone0Shape, Zone0Feather = zone0Feather ?? x.Zone0Feather };
        }

        // The edit is applied to a new list, so whatever ExtraZones returned is not modified;
        // WithExtraZones builds the resulting state from this copy.
        var extras = new List<V21WindowsProPolicy.ExclusionZoneSpec>(x.ExtraZones());
        // Combo index 1 maps to extras[0] because index 0 is the built-in zone. For example, with
        // two extra zones, index 2 edits extras[1] and index 3 hits the bound check below.
        var i = index - 1;
        if (i >= extras.Count)
        {
            // An index past the last extra zone returns x unchanged instead of throwing
            // ArgumentOutOfRangeException.
            return x;
        }

        extras[i] = edit(extras[i]);
        return x.WithExtraZones(extras);
    }

    /// <summary>把 Pro 页所有可见文案设为当前 UI 语言；底部管线/页重置等公共区文案在此一并覆盖。</summary>
    private void ApplyProLocalizedStrings()
    {
        // The finally block restores the saved value instead of clearing the flag. This lets the
        // method run inside another guarded section without ending that section's suppression
        // early.
        var wasSyncing = _isSyncingPro;
        _isSyncingPro = true;
        try
        {
            PipelineOrderTitleText.Text = L10n.L(P + "wave2/pipeline_order");
            PipelineOrderHintText.Text = L10n.L(P + "wave2/click_to_locate");
            PipelineFooterTitleText.Text = L10n.L(P + "wave2/pipeline_status_title");
            ResetPageButton.Content = L10n.L(P + "wave2/reset_page");
            RefreshPipelineStripTexts();

            AaCardTitleText.Text = L10n.L(P + "wave2/aa_title");
            _aaAlgoCombo.Header = L10n.L(P + "wave2/aa_algo");
            // Replacing ItemsSource can reset a combo's selection. The _isSyncingPro guard keeps
            // the resulting selection events from reaching MutatePro.
            _aaAlgoCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/aa_fxaa"), L10n.L(P + "wave2/aa_smaa"), L10n.L(P + "wave2/aa_mlaa"), L10n.L(P + "wave2/aa_dlaa"),
            };
            _aaQualityCombo.Header = L10n.L(P + "wave2/aa_quality");
            _aaQualityCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/tier_low"), L10n.L(P + "wave2/tier_medium"), L10n.L(P + "wave2/tier_high"), L10n.L(P + "wave2/tier_ultra"),
            };
            _aaTemporalCombo.Header = L10n.L(P + "wave2/aa_temporal");
            // Only the off entry is localized; the other two labels are the same literal text in
            // every language.
            _aaTemporalCombo.ItemsSource = new object[] { L10n.L(P + "wave2/aa_temporal_off"), "T2x", "4x" };

            _fgAlgoCombo.Header = JDInfoTip.Header(
                L10n.L(P + "win/fg/mode_label"),
                L10n.L(P + "win/tip/fg_mode"));
            JDInfoTip.SetItems(_fgAlgoCombo, new[]
            {
                JDInfoTip.Item(L10n.L(P + "win/fg/mode_blend"), L10n.L(P + "win/tip/fg_mode_blend")),
                JDInfoTip.Item(L10n.L(P + "win/fg/mode_of"), L10n.L(P + "win/tip/fg_mode_of")),
            });
            _fgMultCombo.Header = JDInfoTip.Header(L10n.L(P + "frame_gen/multiplier"), L10n.L(P + "win/tip/fg_mult"));
            // Multiplier and frame-rate cap labels are literal strings. Their order in these
            // arrays is what the combo's index follows.
            _fgMultCombo.ItemsSource = new object[] { "2×", "3×", "4×", "6×" };
            JDInfoTip.SetHeader(_fgPerfModeToggle, L10n.L(P + "wave2/fg_perf_mode"), L10n.L(P + "win/tip/fg_perf"));
            JDInfoTip.SetHeader(_fgStrictPacingToggle, L10n.L(P + "wave2/fg_strict_pacing"), L10n.L(P + "win/tip/fg_pacing"));
            JDInfoTip.SetHeader(_fgAutoMultToggle, L10n.L(P + "wave2/fg_auto_mult"), L10n.L(P + "win/tip/fg_auto_mult"));
            JDInfoTip.SetHeader(_fgCadenceRepairToggle, L10n.L(P + "win/fg/cadence_repair"), L10n.L(P + "win/tip/fg_cadence"));
            JDInfoTip.SetHeader(_fgAutoHudLockToggle, L10n.L(P + "win/fg/hud_lock"), L10n.L(P + "win/tip/fg_hud_lock"));
            JDInfoTip.SetHeader(_fgSceneCutGuardToggle, L10n.L(P + "win/fg/scene_cut"), L10n.L(P + "win/tip/fg_scene_cut"));
            _fgOfSubgroupHeader.Text = L10n.L(P + "wave2/of_subgroup_title");
            JDInfoTip.SetHeader(_fgHaloGuardToggle, L10n.L(P + "win/fg/halo_guard"), L10n.L(P + "win/tip/fg_halo"));
            _fgMotionQualityCombo.Header = JDInfoTip.Header(
                L10n.L(P + "wave2/fg_motion_quality"),
                L10n.L(P + "win/tip/fg_motion_quality"));
            _fgMotionQualityCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/motion_q_perf"), L10n.L(P + "wave2/motion_q_balanced"), L10n.L(P + "wave2/motion_q_quality"),
            };
            JDInfoTip.SetHeader(_fgDupEnabledToggle, L10n.L(P + "frame_gen/dup_label"), L10n.L(P + "win/tip/fg_dup"));
            _fgDupCombo.Header = L10n.L(P + "wave2/dup_mode");
            _fgDupCombo.ItemsSource = new object[] { L10n.L(P + "frame_gen/dup_auto"), L10n.L(P + "frame_gen/dup_60to30") };
            JDInfoTip.SetHeader(_fgLowLatencyToggle, L10n.L(P + "wave2/fg_low_latency"), L10n.L(P + "win/tip/fg_low_latency"));
            _fgDupNoteText.Text = L10n.L(P + "frame_gen/dup_blend_note");
            _fgFpsCapCombo.Header = JDInfoTip.Header(L10n.L(P + "frame_gen/fps_cap_label"), L10n.L(P + "win/tip/fg_fps_cap"));
            _fgFpsCapCombo.ItemsSource = new object[]
            {
                L10n.L(P + "frame_gen/fps_unlimited"), "60 fps", "90 fps", "120 fps", "144 fps", "165 fps", "240 fps",
            };
            _fgUseOfButton.Content = L10n.L(P + "win/fg/use_of");
            _pauseFgCompareToggle.Header = L10n.L(P + "frame_gen/pause_compare");
            JDInfoTip.SetHeader(_amdFrcToggle, L10n.L(P + "win/fg/amd_frc"), L10n.L(P + "win/tip/amd_frc"));
            _fgVcamWarnText.Text = L10n.L(P + "frame_gen/vcam_cadence");
            _fgHudNoteText.Text = L10n.L(P + "frame_gen/hud_note");

            _srWinAlgoCombo.Header = L10n.L(P + "wave2/sr_algorithm");
            _srWinAlgoCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/sr_algo_off"), L10n.L(P + "win/sr/algo_linear"),
                    "FSR1-CAS", "Lanczos2",
            };
            _srTargetTierCombo.Header = L10n.L(P + "wave2/sr_target_size");
            _srTargetTierCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/sr_auto"), "2K", "4K", "5K", "6K",
            };
            _srMotionSourceCombo.Header = L10n.L(P + "wave2/sr_motion_source");
            _srMotionSourceCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/motion_zero"), L10n.L(P + "wave2/motion_optical_flow"),
            };
            _srQualityTierCombo.Header = L10n.L(P + "wave2/sr_quality_tier");
            _srQualityTierCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/tier_low"), L10n.L(P + "wave2/tier_medium"),
                    L10n.L(P + "wave2/tier_high"), L10n.L(P + "wave2/tier_ultra"),
            };
            _srDownscaleTargetCombo.Header = L10n.L(P + "wave2/sr_downscale_back");
            _srDownscaleTargetCombo.ItemsSource = new object[]
            {
                L10n.L(P + "wave2/ds_none"), "4K", "1440P", "1080P", L10n.L(P + "wave2/ds_viewport"),
            };
            _srEngineCombo.Header = JDInfoTip.Header(L10n.L(P + "win/sr/engine_label"),
                L10n.L(P + "win/tip/sr_engine"));
            JDInfoTip.SetItems(_srEngineCombo, new[]
            {
                JDInfoTip.Item(L10n.L(P + "sr/engine_auto"), L10n.L(P + "win/tip/sr_engine_auto")),
                JDInfoTip.Item(L10n.L(P + "win/sr/engine_shader"), L10n.L(P + "win/tip/sr_engine_shader")),
                JDInfoTip.Item(L10n.L("NVIDIA RTX"), L10n.L(P + "win/tip/sr_engine_rtx")),
            });
            _aiDetailCombo.Header = JDInfoTip.Header(L10n.L(P + "win/clean/ai_label"),
                L10n.L(P + "win/tip/ai_detail"));
            JDInfoTip.SetItems(_aiDetailCombo, new[]
            {
                JDInfoTip.Item(L10n.L(P + "win/clean/ai_off")),
                JDInfoTip.Item(L10n.L(P + "win/clean/ai_1")),
                JDInfoTip.Item(L10n.L(P + "win/clean/ai_2")),
                JDInfoTip.Item(L10n.L(P + "win/clean/ai_3")),
                JDInfoTip.Item(L10n.L(P + "win/clean/ai_4")),
            });
            _rtxVsrTierCombo.Header = JDInfoTip.Header(L10n.L(P + "sr/vsr_tier_label"), L10n.L(P + "sr/vsr_tier_note"));
            JDInfoTip.SetItems(_rtxVsrTierCombo, new[]
            {
                JDInfoTip.Item(L10n.L(P + "win/sr/detail_1")),
                JDInfoTip.Item("2"),
                JDInfoTip.Item("3"),
                JDInfoTip.Item(L10n.L(P + "win/sr/detail_4")),
            });
            _downscaleBackCombo.Header = JDInfoTip.Header(L10n.L(P + "win/sr/display_label"),
                L10n.L(P + "win/tip/sr_display"));
            JDInfoTip.SetItems(_downscaleBackCombo, new[]
            {
                JDInfoTip.Item(L10n.L(P + "win/sr/display_window"), L10n.L(P + "win/tip/sr_display_window")),
                JDInfoTip.Item(L10n.L(P + "win/sr/display_supersample"), L10n.L(P + "win/tip/sr_display_supersample")),
            });
            _srBackendNoteText.Text = L10n.L(P + "sr/backend_note_windows");

            _hdrInputCombo.Header = JDInfoTip.Header(L10n.L(P + "win/hdr/input_label"),
                L10n.L(P + "win/tip/hdr_input"));
            JDInfoTip.SetItems(_hdrInputCombo, new[]
            {
                JDInfoTip.Item(L10n.L(P + "win/hdr/input_auto"), L10n.L(P + "win/tip/hdr_input_auto")),
                JDInfoTip.Item(L10n.L(P + "win/hdr/input_hdr10"), L10n.L(P + "win/tip/hdr_input_hdr10")),
            });
            _rtxTrueHdrToggle.Header = L10n.L(P + "hdr/truehdr_toggle");
            _trueHdrNoteText.Text = L10n.L(P + "hdr/truehdr_note");
            // The two HDR slider headers are cleared rather than localized, so these sliders show
            // no header text after this runs.
            _hdrNitsSlider.Header = null;
            _hdrExposureSlider.Header = null;

            _ezActiveZoneCombo.Header = L10n.L(P + "exclusion/zone_index");
            _ezAddBtn.Content = L10n.L(P + "exclusion/add_zone");
            _ezRemoveBtn.Content = L10n.L(P + "exclusion/remove_zone");
            _ezShapeCombo.Header = L10n.L(P + "exclusion/shape");
            _ezShapeCombo.ItemsSource = new object[] { L10n.L(P + "exclusion/shape_rect"), L10n.L(P + "exclusion/shape_ellipse") };
            _ezFeatherLabel.Text = L10n.L(P + "exclusion/feather");
            _ezEscHintText.Text = L10n.L(P + "exclusion/drag_hint");
            _ezNoteText.Text = L10n.L(P + "exclusion/note_windows");

            _presetHeader.Text = L10n.L(P + "preset/my_presets");
            _customPresetCombo.PlaceholderText = L10n.L(P + "preset/select_placeholder");
            _customPresetNameBox.PlaceholderText = L10n.L(P + "preset/name_placeholder");
            _customPresetSaveBtn.Content = L10n.L(P + "preset/save");
            _customPresetDeleteBtn.Content = L10n.L(P + "preset/delete");

            _gpuProHeaderText.Text = L10n.L(P + "gpu/expander_header");
            // The button's accessible name is copied from the header text set just above, so
            // assistive tools read the same localized label. It has to come after that assignment.
            AutomationProperties.SetName(_gpuProToggleBtn, _gpuProHeaderText.Text);
            _gpuAdapterCombo.Header = L10n.L(P + "gpu/adapter_label");
            _gpuRestartHintText.Text = L10n.L(P + "gpu/adapter_restart_hint");
            _gpuPriorityCombo.Header = L10n.L(P + "gpu/priority_label");
            _gpuPriorityCombo.ItemsSource = new object[]
            {
                L10n.L(P + "gpu/priority_normal"), L10n.L(P + "gpu/priority_high"), L10n.L(P + "gpu/priority_realtime"),
            };
            _displaySyncCombo.Header = L10n.L(P + "gpu/display_sync_label");
            _displaySyncCombo.ItemsSource = new object[]
            {
                L10n.L(P + "gpu/display_sync_low_latency"), L10n.L(P + "gpu/display_sync_vsync"),
            };

            // 重载自定义方案列表与选择（切换语言后保持当前方案名）
            ReloadCustomPresetList((_customPresetNameBox.Text ?? string.Empty).Trim());
            ReloadGpuAdapterList();
            // Runs after the adapter list is rebuilt, still inside the _isSyncingPro guard.
            ApplyGpuCapabilityLocalizedStrings();
        }
        finally
        {
            _isSyncingPro = wasSyncing;
        }
    }

    /// <summary>
    /// Reloads presets from V21CustomPresetStore into _customPresets and the combo, selecting the
    /// entry whose name equals selectName ignoring case. With an empty name or no match, idx stays
    /// -1 and the combo has no selection. If names repeat, the last match wins because the loop
    /// keeps overwriting idx.
    /// </summary>
    private void ReloadCustomPresetList(string selectName)
    {
        _customPresets = V21CustomPresetStore.Load();
        var items = new List<string>(_customPresets.Count);
        var idx = -1;
        // _customPresets and the combo items share the same order, so combo index i refers to
        // _customPresets[i].
        for (var i = 0; i < _customPresets.Count; i++)
        {
            items.Add(_customPresets[i].Name);
            if (!string.IsNullOrEmpty(selectName) &&
                string.Equals(_customPresets[i].Name, selectName, StringComparison.OrdinalIgnoreCase))
            {
                idx = i;
            }
        }

        // This has its own guard because it is also called outside ApplyProLocalizedStrings;
        // restoring the saved value keeps the outer guard intact when it is nested.
        var wasSyncing = _isSyncingPro;
        _isSyncingPro = true;
        try
        {
            _customPresetCombo.ItemsSource = items;
            _customPresetCombo.SelectedIndex = idx;
        }
        finally
        {
            _isSyncingPro = wasSyncing;
        }
    }

    /// <summary>
    /// Builds the adapter combo with an auto entry at index 0, followed by one entry per enumerated
    /// adapter. Adapter _gpuAdapters[i] therefore sits at combo index i + 1.
    /// </summary>
    private void ReloadGpuAdapterList()
    {
        _gpuAdapters = new List<GpuAdapterItem>(PreviewVideoEnhancement.EnumerateGpuAdapters());
        var (luidLow, luidHigh) = PreviewVideoEnhancement.GetPreferredGpuAdapterLuid();
        // The auto entry's key is a literal path, not built from P.
        var items = new List<string> { L10n.L("video_enhancement/gpu/adapter_auto") };
        var matched = 0;
        for (var i = 0; i < _gpuAdapters.Count; i++)
        {
            var a = _gpuAdapters[i];
            // 专用显存以 MiB 显示
            var vramMb = a.DedicatedVramBytes / (1024UL * 1024);
            // Adapters whose IsCurrent is true get a trailing star after the size.
            items.Add($"{a.Name} ({vramMb} MiB){(a.IsCurrent ? " ★" : string.Empty)}");
            // When both halves of the preferred LUID are zero, matching is skipped and the auto
            // entry stays selected. If several adapters carry the same LUID, the last one wins.
            if ((luidLow != 0u || luidHigh != 0) && a.LuidLow == luidLow && a.LuidHigh == luidHigh)
            {
                matched = i + 1;
            }
        }

        // Unlike the preset reload, this method sets no guard of its own. When it is called from
        // ApplyProLocalizedStrings, the outer _isSyncingPro setting still covers these two
        // assignments.
        _gpuAdapterCombo.ItemsSource = items;
        _gpuAdapterCombo.SelectedIndex = matched;
    }

    #endregion
}
