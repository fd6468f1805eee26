/*
 * Copies the saved enhancement settings and the current wave-2 snapshot into the pro-panel
 * controls, then refreshes the status text derived from live GPU and pipeline diagnostics.
 * SyncProUiFromState writes every control while _isSyncingPro is raised and finishes by calling
 * RefreshProTelemetry. That method polls the GPU probe, HDR output status and pro diagnostics,
 * then drives the capability card, the pipeline footer and the chip highlights.
 * RefreshFrameGenAdvice and RefreshSrChain turn live source facts into advice and a
 * resolution-chain line. BuildPipelineOrderStrip fills _pipelineChipButtons, and
 * RefreshPipelineStripTexts labels those chips, so the strip must be built before its texts are
 * refreshed.
 */
using SelvoNor.CoreLogic;
using static SelvoNor.CoreLogic.PreviewVideoEnhancementPolicy;
using static SelvoNor.Interop.CaptureCore;
using static SelvoNor.CoreLogic.V21WindowsProPolicy;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using SelvoNor.Helpers;

namespace SelvoNor.Controls
{
    public sealed partial class VideoEnhancementControls : UserControl
    {
        /// <summary>
        /// Reads the user state s for stored choices and PreviewVideoEnhancement.CurrentWave2State
        /// for the wave-2 ones, so a control can reflect either source.
        /// </summary>
        private void SyncProUiFromState(EnhancementUserState s)
        {
            var zones = s.ExtraZones();
            // Zone 0 is the built-in zone and the extra zones follow it. With two extras,
            // totalZones is 3 and the active index is clamped to 0..2, so an index left over from
            // a removed zone drops to the last one that still exists.
            int totalZones = 1 + zones.Count;
            _activeZoneIndex = Math.Clamp(_activeZoneIndex, 0, totalZones - 1);

            var v2 = PreviewVideoEnhancement.CurrentWave2State;
            // The flag stays true across all control writes, and the finally block clears it even
            // if one of them throws.
            _isSyncingPro = true;
            try
            {
                // An AaPlacement of 0 turns the module off, and the summary then shows the
                // localized "off" text instead of the algorithm.
                var aaOn = s.AaPlacement != 0;
                AaModuleToggle.IsOn = aaOn;
                AaCardBody.Visibility = s_aaExpanded ? Visibility.Visible : Visibility.Collapsed;
                AaCardChevron.Glyph = s_aaExpanded ? "\uE70D" : "\uE76C";
                // Any algorithm not matched here is labelled FXAA.
                string aaSummary = v2.AaAlgorithm switch
                {
                    Wave2AaAlgorithm.Smaa => "SMAA",
                    Wave2AaAlgorithm.Mlaa => "MLAA",
                    Wave2AaAlgorithm.DlaaTemporal => "DLAA",
                    _ => "FXAA",
                };
                // Only T2x and T4x add a suffix. For example, SMAA with T2x reads "SMAA · T2x".
                string aaTemporalSuffix = v2.AaTemporalMode switch
                {
                    Wave2AaTemporalMode.T2x => " · T2x",
                    Wave2AaTemporalMode.T4x => " · 4x",
                    _ => string.Empty,
                };
                AaCardSummaryText.Text = aaOn ? aaSummary + aaTemporalSuffix : L10n.L("enh_panel/off");
                // A placement of 1 shows the pre note and 3 shows the both note. Every other
                // value, including 0, shows the post note.
                AaPlacementNoteText.Text = s.AaPlacement switch
                {
                    1 => L10n.L("enh_panel/wave2/aa_place_pre"),
                    3 => L10n.L("enh_panel/wave2/aa_place_both"),
                    _ => L10n.L("enh_panel/wave2/aa_place_post"),
                };
                // The enum is cast to int and clamped, so an out-of-range stored value still
                // selects a valid combo item.
                _aaAlgoCombo.SelectedIndex = Math.Clamp((int)v2.AaAlgorithm, 0, 3);
                _aaQualityCombo.SelectedIndex = Math.Clamp((int)v2.AaQuality, 0, 3);
                _aaTemporalCombo.SelectedIndex = Math.Clamp((int)v2.AaTemporalMode, 0, 2);

                _fgAlgoCombo.SelectedIndex = s.IsOpticalFlow ? 1 : 0;
                // IndexOf returns -1 when the multiplier is not in FgMultiplierValues, which falls
                // back to item 0. Blend mode always shows item 0.
                var fgMultIndex = Array.IndexOf(FgMultiplierValues, s.FrameGenMultiplier);
                _fgMultCombo.SelectedIndex = s.IsOpticalFlow ? (fgMultIndex >= 0 ? fgMultIndex : 0) : 0;
                // The multiplier can be picked by hand only in optical-flow mode while the auto
                // multiplier is off.
                _fgMultCombo.IsEnabled = s.IsOpticalFlow && !v2.FgAutoMultiplier;
                _fgAutoMultToggle.IsOn = v2.FgAutoMultiplier;
                _fgPerfModeToggle.IsOn = v2.FgPerfMode;
                _fgStrictPacingToggle.IsOn = v2.FgStrictPacing;
                _fgCadenceRepairToggle.IsOn = v2.FgCadenceRepair;
                _fgAutoHudLockToggle.IsOn = v2.FgAutoHudLock;
                _fgSceneCutGuardToggle.IsOn = v2.FgSceneCutGuard;
                _fgOfAlgoCombo.SelectedIndex = Math.Clamp((int)v2.FgOfAlgorithm, 0, 2);
                _fgOfAlgoCombo.IsEnabled = s.IsOpticalFlow;
                _fgHaloGuardToggle.IsOn = v2.FgHaloGuard;
                _fgHaloGuardToggle.IsEnabled = s.IsOpticalFlow;
                _fgMotionQualityCombo.SelectedIndex = Math.Clamp((int)v2.FgMotionQuality, 0, 2);
                _fgMotionQualityCombo.IsEnabled = s.IsOpticalFlow;
                _fgAlgoNoteText.Text = s.IsOpticalFlow
                    ? L10n.L("enh_panel/frame_gen/of_note")
                    : L10n.L("enh_panel/frame_gen/blend_note");

                // The toggle shows on only when optical flow is active and removal is nonzero. The
                // stored DuplicateFrameRemoval is left unchanged.
                _fgDupEnabledToggle.IsOn = s.IsOpticalFlow && s.DuplicateFrameRemoval != 0;
                _fgDupEnabledToggle.IsEnabled = s.IsOpticalFlow;
                // Lock60To30 maps to item 1, and every other mode maps to item 0.
                _fgDupCombo.SelectedIndex = v2.FgDupRemovalMode == Wave2DupRemovalMode.Lock60To30 ? 1 : 0;
                _fgDupCombo.IsEnabled = s.IsOpticalFlow && s.DuplicateFrameRemoval != 0;
                _fgLowLatencyToggle.IsOn = v2.FgLowLatency;
                _fgLowLatencyToggle.IsEnabled = s.IsOpticalFlow;
                _fgDupNoteText.Visibility = s.IsOpticalFlow ? Visibility.Collapsed : Visibility.Visible;
                // This uses the same lookup-and-fallback as the multiplier: a cap missing from
                // ProFpsCapValues selects item 0.
                var fpsIdx = Array.IndexOf(ProFpsCapValues, s.OutputFpsCap);
                _fgFpsCapCombo.SelectedIndex = fpsIdx >= 0 ? fpsIdx : 0;
                _fgFpsCapCombo.IsEnabled = s.IsOpticalFlow;
                _pauseFgCompareToggle.IsOn = s.PauseFrameGenDuringCompare;
                _amdFrcToggle.IsOn = s.AmdFrameGen;

                _srWinAlgoCombo.SelectedIndex = Math.Clamp((int)v2.SrAlgorithm, 0, 3);
                _srTargetTierCombo.SelectedIndex = Math.Clamp((int)v2.SrTargetTier, 0, 4);
                _srMotionSourceCombo.SelectedIndex = Math.Clamp((int)v2.SrMotionSource, 0, 1);
                _srQualityTierCombo.SelectedIndex = Math.Clamp((int)v2.SrQualityTier, 0, 3);
                _srDownscaleTargetCombo.SelectedIndex = Math.Clamp((int)v2.SrDownscaleBackTarget, 0, 4);
                _srEngineCombo.SelectedIndex = Math.Clamp(s.SrEngineMode, 0, 2);
                // RtxVsrQuality is stored one-based, so 1 maps to item 0 and 4 maps to item 3.
                // Values of 0 or below clamp to item 0.
                _rtxVsrTierCombo.SelectedIndex = Math.Clamp(s.RtxVsrQuality - 1, 0, 3);
                _aiDetailCombo.SelectedIndex = Math.Clamp(s.AiDetailLevel, 0, 4);
                // The VSR tier combo is hidden only when the engine mode is 1.
                _rtxVsrTierCombo.Visibility = s.SrEngineMode == 1
                    ? Visibility.Collapsed : Visibility.Visible;
                // Only mode 2 selects item 1. All other modes show item 0.
                _downscaleBackCombo.SelectedIndex =
                    s.DownscaleBackMode == 2 ? 1 : 0;
                _hdrInputCombo.SelectedIndex = PreviewVideoEnhancement.HdrInputForced ? 1 : 0;
                // The toggle shows on only when the setting is enabled and either driver TrueHDR
                // support or SDR-to-HDR output is available.
                _rtxTrueHdrToggle.IsOn = s.RtxTrueHdrEnabled
                    && (PreviewVideoEnhancement.TrueHdrDriverSupported
                        || PreviewVideoEnhancement.SdrToHdrOutputAvailable);
                // The slider is clamped to 200–4000 while the label rounds the stored value
                // itself. For example, 999.6 nits reads 1000.
                _hdrNitsSlider.Value = Math.Clamp(s.HdrPeakNits, 200f, 4000f);
                _hdrNitsValText.Text = L10n.L("enh_panel/hdr/peak_nits_format", (int)MathF.Round(s.HdrPeakNits));
                _hdrExposureSlider.Value = Math.Clamp(s.HdrExposure, -1f, 1f);
                _hdrExposureValText.Text = L10n.L("enh_panel/hdr/exposure_format", FormatSigned(s.HdrExposure));

                // Zone labels are one-based, so three zones are listed as items 1, 2 and 3.
                var zoneItems = new List<string>(totalZones);
                for (int i = 0; i < totalZones; i++)
                    zoneItems.Add(L10n.L("enh_panel/exclusion/zone_item", i + 1));
                _ezActiveZoneCombo.ItemsSource = zoneItems;
                _ezActiveZoneCombo.SelectedIndex = _activeZoneIndex;
                // Adding is allowed only below four zones in total, and zone 0 can never be
                // removed.
                _ezAddBtn.IsEnabled = totalZones < 4;
                _ezRemoveBtn.IsEnabled = _activeZoneIndex >= 1;

                int shape;
                float feather;
                // Zone 0 keeps its shape and feather on the state itself. Extra zones sit in the
                // list shifted by one, so active index 2 reads zones[1].
                if (_activeZoneIndex == 0)
                {
                    shape = s.Zone0Shape;
                    feather = s.Zone0Feather;
                }
                else
                {
                    var z = zones[_activeZoneIndex - 1];
                    shape = z.Shape;
                    feather = z.Feather;
                }
                // A shape of 1 selects item 1, and any other shape selects item 0.
                _ezShapeCombo.SelectedIndex = shape == 1 ? 1 : 0;
                _ezFeatherSlider.Value = Math.Clamp(feather, 0.002f, 0.05f);
                // The text shows the unclamped feather with three decimals in invariant culture,
                // so 0.01 reads "0.010" with a dot in every locale.
                _ezFeatherValText.Text = feather.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture);

                _gpuPriorityCombo.SelectedIndex = Math.Clamp(s.GpuPriorityLevel, 0, 2);
                _displaySyncCombo.SelectedIndex = Math.Clamp(s.DisplaySyncMode, 0, 1);
            }
            finally
            {
                _isSyncingPro = false;
            }

            // Telemetry is refreshed after the flag is cleared, using the control values just
            // written.
            RefreshProTelemetry();
        }

        /// <summary>
        /// FrameGenAdvisor.Evaluate receives the live source FPS and refresh rate together with the
        /// chosen mode, multiplier and cap. Its result drives the advice and warning texts.
        /// </summary>
        private void RefreshFrameGenAdvice(EnhancementUserState s)
        {
            var src = _liveFacts.SourceFps;
            var refresh = _liveFacts.RefreshHz;
            var advice = FrameGenAdvisor.Evaluate(
                src, refresh, s.IsOpticalFlow, s.FrameGenMultiplier, s.OutputFpsCap);

            if (advice.RecommendedMultiplier > 0)
            {
                // A refresh rate of 1.0 Hz or less is treated as unknown, and a format without the
                // refresh rate is used.
                _fgAdviceText.Text = refresh > 1.0
                    ? L10n.L("enh_panel/frame_gen/recommend_format", Num1(src), Num1(refresh), advice.RecommendedMultiplier)
                    : L10n.L("enh_panel/frame_gen/recommend_no_refresh_format", Num1(src), advice.RecommendedMultiplier);
                _fgAdviceText.Visibility = Visibility.Visible;
            }
            else
            {
                _fgAdviceText.Visibility = Visibility.Collapsed;
            }

            // The warning compares the advisor's output FPS against the display refresh rate.
            if (advice.ExceedsRefresh)
            {
                _fgRefreshWarnText.Text = L10n.L("enh_panel/frame_gen/exceeds_refresh_format",
                    Num1(advice.OutputFps), Num1(refresh));
                _fgRefreshWarnText.Visibility = Visibility.Visible;
            }
            else
            {
                _fgRefreshWarnText.Visibility = Visibility.Collapsed;
            }

            // The button shows only for frame generation in blend mode at 45 source FPS or more.
            // For example, a 60 FPS blend source shows it and a 30 FPS source does not.
            _fgUseOfButton.Visibility = s.FrameGen && !s.IsOpticalFlow && src >= 45.0
                ? Visibility.Visible : Visibility.Collapsed;

            // The warning appears only when optical-flow frame generation runs while the
            // single-preview virtual camera is active.
            _fgVcamWarnText.Visibility = s.FrameGen && s.IsOpticalFlow
                && SinglePreviewVirtualCameraController.IsActive
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// diag supplies the working resolution and pass count, and pd can override the output
        /// size.
        /// </summary>
        private void RefreshSrChain(
            EnhancementUserState s,
            VideoEnhancementDiagnosticsV21? diag,
            WindowsProEnhancementDiagnosticsV1? pd)
        {
            // The scale items are rebuilt before the early return, so they track SrTarget even
            // when the chain text is hidden.
            RebuildSrScaleItems(s.SrTarget);

            // The chain is hidden when there are no diagnostics, the working width is unknown, the
            // source width is unknown, or super resolution is off.
            if (diag is not { } d || d.WorkingWidth <= 0 || _liveFacts.SourceWidth <= 0 || !s.SuperResolution)
            {
                _srChainText.Visibility = Visibility.Collapsed;
                return;
            }

            // A positive effective size from the pro diagnostics wins. A null pd makes the
            // comparison false, so the working size is used.
            int outW = pd?.EffectiveOutputWidth > 0 ? pd.Value.EffectiveOutputWidth : d.WorkingWidth;
            int outH = pd?.EffectiveOutputHeight > 0 ? pd.Value.EffectiveOutputHeight : d.WorkingHeight;
            // The pass count maps to a stage label: 0 or less is none, 1 is one, and 2 or more is
            // two.
            var stages = d.SrPassCount switch
            {
                <= 0 => L10n.L("enh_panel/sr/stages_none"),
                1 => L10n.L("enh_panel/sr/stages_one"),
                _ => L10n.L("enh_panel/sr/stages_two"),
            };
            // The chain reads source, then working, then output extent, followed by the stage
            // label.
            _srChainText.Text =
                L10n.L("enh_panel/sr/chain_format",
                    Extent(_liveFacts.SourceWidth, _liveFacts.SourceHeight),
                    Extent(d.WorkingWidth, d.WorkingHeight),
                    Extent(outW, outH))
                + " · " + stages;
            _srChainText.Visibility = Visibility.Visible;
        }

        private void RefreshProTelemetry()
        {
            var now = DateTime.UtcNow;
            // The hardware probe is reused for five seconds. Because a failed probe leaves the
            // cache flag false, it is retried on the next call.
            if (!_hasCachedProGpuProbe || (now - _lastProGpuProbeUtc).TotalSeconds >= 5.0)
            {
                _hasCachedProGpuProbe = PreviewVideoEnhancement.TryGetGpuHardwareProbe(out _cachedProGpuProbe);
                _lastProGpuProbeUtc = now;
            }
            var gp = (_hasCachedProGpuProbe, _cachedProGpuProbe);
            // VRR counts as supported only when the probe succeeded and AllowTearingSupported is
            // nonzero.
            var vrrOn = gp.Item1 && gp.Item2.AllowTearingSupported != 0;
            _vrrBadgeText.Text = vrrOn
                ? "✓ " + L10n.L("enh_panel/gpu/vrr_supported")
                : "○ " + L10n.L("enh_panel/gpu/vrr_unsupported");

            var supported = PreviewVideoEnhancement.TrueHdrDriverSupported
                || PreviewVideoEnhancement.SdrToHdrOutputAvailable;
            var hasDiag = PreviewVideoEnhancement.TryGetHdrOutputStatus(out var hdrDiag);
            // HdrOutputStatusPolicy returns a key suffix that is appended to "enh_panel/hdr/" and
            // an ok flag that picks the check mark or the circle.
            var (hdrBadgeKey, hdrBadgeOk) = HdrOutputStatusPolicy.BadgeKey(
                supported, _rtxTrueHdrToggle.IsOn,
                hasDiag, hdrDiag.InactiveReason,
                hdrDiag.TrueHdrPresenting != 0, hdrDiag.ExpansionEngine);
            _rtxTrueHdrBadge.Text = (hdrBadgeOk ? "✓" : "○") + " " + L10n.L("enh_panel/hdr/" + hdrBadgeKey);
            // The toggle stays usable only while some TrueHDR or SDR-to-HDR path is available.
            _rtxTrueHdrToggle.IsEnabled = supported;

            // Telemetry counts only when the call succeeds and StructSize is nonzero. Otherwise d
            // keeps whatever the out parameter holds.
            var hasTelemetry = PreviewVideoEnhancement.TryGetProDiagnostics(out var d)
                && d.StructSize != 0u;
            var cap = PreviewVideoEnhancement.LastGpuCapabilityDecision;
            // A null capability decision counts as not AMD, so the AMD frame-rate toggle is
            // hidden.
            var isAmdGpu = cap?.Vendor == GpuVendorKind.Amd;

            _amdFrcToggle.Visibility = isAmdGpu ? Visibility.Visible : Visibility.Collapsed;

            // This is true when no capability decision exists, for an NVIDIA RTX family, or for an
            // AMD GPU.
            bool isNvidiaGpu = cap == null || GpuCapabilityPolicy.IsNvidiaRtx(cap.Family) || isAmdGpu;
            var aiKey = AiDetailStatusPolicy.StatusKey(
                _aiDetailCombo.SelectedIndex, hasTelemetry, d.AiDetailStatus, d.RtxVideoSdkFlags, isNvidiaGpu);
            // This step only makes the combo visible; it never hides it.
            if (hasTelemetry && (d.RtxVideoSdkFlags & 65ul) != 0)
                _aiDetailCombo.Visibility = Visibility.Visible;
            // A null status key gives empty text, and the status stays hidden unless the detail
            // combo is visible.
            _aiDetailStatusText.Text = aiKey == null ? string.Empty : L10n.L("enh_panel/win/clean/" + aiKey);
            _aiDetailStatusText.Visibility = aiKey != null && _aiDetailCombo.Visibility == Visibility.Visible
                ? Visibility.Visible : Visibility.Collapsed;

            if (hasTelemetry)
            {
                // Numeric engine codes become display names, and unknown codes show "-".
                var srName = d.ActiveSrEngine switch
                {
                    2 => "RTX VSR",
                    3 => "AMD VideoSR",
                    4 => "Intel VSR",
                    1 => "Lanczos2",
                    _ => "-",
                };
                var fgAlgo = d.ActiveFrameGenAlgorithm switch
                {
                    1 => "OpticalFlow",
                    2 => "Blend",
                    _ => "Off",
                };
                // In blend mode any multiplier above 1 is reported as 2. For example, blend with 4
                // shows "FG=2x(Blend)".
                var fgMult = d.ActiveFrameGenAlgorithm == 2
                    && d.ActiveFrameGenMultiplier > 1
                    ? 2
                    : d.ActiveFrameGenMultiplier;
                // Invariant culture keeps the GPU timings in dot-decimal form with two places,
                // such as "1.25ms".
                _proTelemetryText.Text =
                    L10n.L("enh_panel/gpu/telemetry_label") + ": "
                    + string.Create(System.Globalization.CultureInfo.InvariantCulture,
                        $"SR={srName} | TrueHDR={d.RtxTrueHdrActive} | FG={fgMult}x({fgAlgo})"
                        + $" | Synth={d.SyntheticFramesPresented} | Dup={d.DuplicateFramesRemoved}"
                        + $" | OF={d.OpticalFlowGpuMs:F2}ms | VSR={d.RtxVsrGpuMs:F2}ms"
                        + $" | Out={d.EffectiveOutputWidth}x{d.EffectiveOutputHeight}"
                        + $" | Zones={d.ActiveExclusionZoneCount}");
                _proTelemetryText.Visibility = Visibility.Visible;
            }
            else
            {
                _proTelemetryText.Visibility = Visibility.Collapsed;
            }

            // These three steps run whether or not telemetry is available, and the footer receives
            // d in either case.
            RefreshGpuCapabilityCard();
            RefreshPipelineFooter(d);
            RefreshPipelineChipHighlights();
        }

        private void BuildPipelineOrderStrip()
        {
            // Both the panel and the dictionary are cleared first, so a rebuild does not duplicate
            // chips.
            PipelineOrderWrapPanel.Children.Clear();
            _pipelineChipButtons.Clear();
            // Enum.GetValues returns stages sorted by underlying value, which sets the
            // left-to-right chip order.
            var stages = Enum.GetValues<Wave2PipelineStageId>();
            for (var i = 0; i < stages.Length; i++)
            {
                var stage = stages[i];
                var btn = new Button
                {
                    Tag = stage,
                    Padding = new Thickness(8, 3, 8, 3),
                    FontSize = JDTypography.Caption,
                    CornerRadius = new CornerRadius(6),
                };
                // The automation ID embeds the stage name, giving each chip a distinct ID.
                AutomationProperties.SetAutomationId(btn, $"V24PipelineChip_{stage}");
                btn.Click += OnPipelineChipClick;
                // The dictionary is keyed by stage and is later used by RefreshPipelineStripTexts
                // to set labels.
                _pipelineChipButtons[stage] = btn;
                PipelineOrderWrapPanel.Children.Add(btn);
                // An arrow goes between chips but not after the last one, so n stages give n-1
                // arrows.
                if (i < stages.Length - 1)
                    PipelineOrderWrapPanel.Children.Add(new TextBlock
                    {
                        Text = "→",
                        VerticalAlignment = VerticalAlignment.Center,
                        Foreground = JDThemeBrushes.TextSecondary,
                        FontSize = JDTypography.Caption,
                    });
            }
        }

        /// <summary>
        /// Labels are set separately from building, so they can be refreshed without recreating the
        /// chips.
        /// </summary>
        private void RefreshPipelineStripTexts()
        {
            foreach (var (stage, btn) in _pipelineChipButtons)
            {
                // Any stage not listed gets the frame-generation label, and HDR uses a fixed
                // literal instead of a localized string.
                btn.Content = stage switch
                {
                    Wave2PipelineStageId.Input => L10n.L("enh_panel/wave2/stage_input"),
                    Wave2PipelineStageId.Color => L10n.L("enh_panel/wave2/stage_color"),
                    Wave2PipelineStageId.SuperResolution => L10n.L("enh_panel/wave2/stage_sr"),
                    Wave2PipelineStageId.AntiAliasing => L10n.L("enh_panel/wave2/stage_aa"),
                    Wave2PipelineStageId.Denoise => L10n.L("enh_panel/wave2/stage_nr"),
                    Wave2PipelineStageId.ProtectionZone => L10n.L("enh_panel/wave2/stage_zone"),
                    Wave2PipelineStageId.Hdr => "HDR",
                    _ => L10n.L("enh_panel/wave2/stage_fg"),
                };
            }
        }
    }
}
