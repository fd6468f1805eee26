/*
 * Drives the enhancement panel's pipeline strip and its preset selection. The pipeline chips show
 * which stages are on in the current user state. Clicking a chip sets the shared static expansion
 * flags for the matching card, resyncs the UI and scrolls to that card. The footer sums up input,
 * base size, denoise, optical flow and frame-generation output, and it prefers live diagnostics
 * over configured values. The static preset members keep the active custom or smart preset in app
 * settings, apply builtin, custom or smart states after an entitlement check, and raise
 * PresetListChanged so open pickers refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using static SelvoNor.Interop.CaptureCore;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.Storage;
using Windows.UI;

namespace SelvoNor.Controls
{
    public sealed partial class VideoEnhancementControls : UserControl
    {
        /// <summary>
        /// A chip gets the accent border only when its stage is lit and GlobalEnabled is true, so
        /// turning enhancement off greys every chip, Input included. The Color chip lights up when
        /// either the view model's LUT flag or the "picture" module is on. When DataContext is not
        /// a MainViewModel, only the module counts. The default arm covers FrameGen and any other
        /// stage value.
        /// </summary>
        private void RefreshPipelineChipHighlights()
        {
            var state = PreviewVideoEnhancement.CurrentUserState;
            var vm = DataContext as SelvoNor.ViewModels.MainViewModel;
            var lutOn = vm != null && vm.IsLutEnabled;
            foreach (var (stage, button) in _pipelineChipButtons)
            {
                var lit = stage switch
                {
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Input => true,
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Color => lutOn || state.IsModuleOn("picture"),
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.SuperResolution =>
                        state.IsModuleOn("superResolution"),
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.AntiAliasing => state.AaPlacement != 0,
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Denoise => state.IsModuleOn("clean"),
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.ProtectionZone =>
                        state.IsModuleOn("exclusion"),
                    PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Hdr => state.IsModuleOn("hdr"),
                    _ => state.IsModuleOn("frameGen"),
                };
                button.BorderBrush =
                    lit && state.GlobalEnabled ? JDThemeBrushes.Accent : JDThemeBrushes.Stroke;
            }
        }

        /// <summary>
        /// Only senders whose Tag is a stage id are handled. The expansion flags are set before
        /// SyncSectionExpansion so the target card is already open when it is scrolled into view.
        /// Input sets no flag and only scrolls to the status dot.
        /// </summary>
        private void OnPipelineChipClick(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement { Tag: PreviewVideoEnhancementPolicy.Wave2PipelineStageId stage })
                return;
            FrameworkElement? anchor = stage switch
            {
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Input => StatusDot,
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Color => LutCard,
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.SuperResolution => SuperResolutionCard,
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.AntiAliasing => AntiAliasingCard,
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Denoise => CleanCard,
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.ProtectionZone => ExclusionCard,
                PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Hdr => HdrCard,
                _ => FrameGenCard,
            };
            // This only adds expansion keys or sets flags to true, so cards that are already open
            // stay open.
            switch (stage)
            {
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.SuperResolution:
                    s_expanded.Add("superResolution");
                    break;
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.AntiAliasing:
                    s_aaExpanded = true;
                    break;
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Denoise:
                    s_expanded.Add("clean");
                    break;
                // Protection zone and HDR also set s_moreEffectsExpanded alongside their own card
                // key.
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.ProtectionZone:
                    s_moreEffectsExpanded = true;
                    s_expanded.Add("exclusion");
                    break;
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Hdr:
                    s_moreEffectsExpanded = true;
                    s_expanded.Add("hdr");
                    break;
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.FrameGen:
                    s_expanded.Add("frameGen");
                    break;
                case PreviewVideoEnhancementPolicy.Wave2PipelineStageId.Color:
                    // Color is the one stage that also refreshes its card directly, before the
                    // shared sync below runs.
                    s_lutExpanded = true;
                    RefreshLutCard(false);
                    break;
            }

            SyncSectionExpansion();
            SyncUiFromState();
            // A ratio of 0.12 places the anchor about 12% down the viewport, with animation. The
            // null-conditional call skips scrolling when the chosen element is null.
            anchor?.StartBringIntoView(
                new BringIntoViewOptions { AnimationDesired = true, VerticalAlignmentRatio = 0.12 }
            );
        }

        private void OnAaCardHeaderClick(object sender, RoutedEventArgs e)
        {
            // This flips only the anti-aliasing card's body and chevron directly, without going
            // through SyncSectionExpansion. The flag is static, so the state is shared with the
            // chip click above.
            s_aaExpanded = !s_aaExpanded;
            AaCardBody.Visibility = s_aaExpanded ? Visibility.Visible : Visibility.Collapsed;
            AaCardChevron.Glyph = s_aaExpanded ? "\uE70D" : "\uE76C";
        }

        private void OnAaModuleToggled(object sender, RoutedEventArgs e)
        {
            // While the UI is being filled from state, the toggle's Toggled event would otherwise
            // write a value straight back into the state.
            if (_isSyncingPro || _isSyncingUi)
                return;
            var on = AaModuleToggle.IsOn;
            // On maps to placement 2 and off maps to 0, which is the zero/nonzero test the chip
            // highlight uses.
            MutatePro(next => next with { AaPlacement = on ? 2 : 0 });
        }

        private void OnResetPageClick(object sender, RoutedEventArgs e)
        {
            PreviewVideoEnhancement.ResetEnhancementPageToDefaults();
            // Resyncing right after the reset makes the controls show the defaults.
            SyncUiFromState();
        }

        private void RefreshPipelineFooter(WindowsProEnhancementDiagnosticsV1? pd)
        {
            var state = PreviewVideoEnhancement.CurrentUserState;
            var wave2 = PreviewVideoEnhancement.CurrentWave2State;
            // Live diagnostics count only when they were fetched and report a nonzero StructSize;
            // otherwise every field below falls back to configured values.
            var hasLiveWave2 = PreviewVideoEnhancement.TryGetWave2Diagnostics(out var wave2Diag)
                && wave2Diag.StructSize != 0;
            var inputDimensions = _liveFacts.SourceWidth > 0
                ? $"{_liveFacts.SourceWidth}×{_liveFacts.SourceHeight}"
                : "-";
            // A rate of 1 or below shows "-". Otherwise it is rounded to a whole number, so 59.94
            // shows "60fps".
            var inputFps = _liveFacts.SourceFps > 1d ? $"{_liveFacts.SourceFps:F0}fps" : "-";
            // Base size falls back from the live super-resolution size, to the diagnostics output
            // size, to the input size. For example, with no live data, a 1280×720 source and pd
            // reporting 2560×1440, base shows "2560×1440".
            var baseDimensions = hasLiveWave2 && wave2Diag.EffectiveSrWidth > 0
                ? $"{wave2Diag.EffectiveSrWidth}×{wave2Diag.EffectiveSrHeight}"
                : pd is { EffectiveOutputWidth: > 0, EffectiveOutputHeight: > 0 }
                    ? $"{pd.Value.EffectiveOutputWidth}×{pd.Value.EffectiveOutputHeight}"
                    : inputDimensions;
            var nr = state.IsModuleOn("clean") ? L10n.L("enh_panel/wave2/status_on") : L10n.L("enh_panel/off");
            // When frame generation is off this reads off; with optical flow it shows the
            // algorithm name; otherwise it shows the motion-zero label.
            var of = !state.FrameGen
                ? L10n.L("enh_panel/off")
                : state.IsOpticalFlow
                    ? wave2.FgOfAlgorithm.ToString()
                    : L10n.L("enh_panel/wave2/motion_zero");
            // A live multiplier is used only when it is 2 or more. Otherwise the configured
            // multiplier is used if frame gen is on, else 1. For example, a live value of 1 with
            // FrameGen on at 3 yields 3.
            var multiplier = hasLiveWave2 && wave2Diag.EffectiveMultiplier >= 2
                ? wave2Diag.EffectiveMultiplier
                : state.FrameGen
                    ? state.FrameGenMultiplier
                    : 1;
            var outputDimensions = pd is { EffectiveOutputWidth: > 0, EffectiveOutputHeight: > 0 }
                ? $"{pd.Value.EffectiveOutputWidth}×{pd.Value.EffectiveOutputHeight}"
                : baseDimensions;
            // The suffix appears only when a guard has tripped, and it shows the combined count.
            // For example, 2 scene cuts plus 1 whip pan gives ":3".
            var guard = hasLiveWave2
                && (wave2Diag.SceneCutBypassCount > 0 || wave2Diag.WhipPanBypassCount > 0)
                ? $" · {L10n.L("enh_panel/wave2/guard_tripped")}:{wave2Diag.SceneCutBypassCount + wave2Diag.WhipPanBypassCount}"
                : string.Empty;
            // The invariant culture fixes how the multiplier number is formatted, whatever the
            // user's locale.
            PipelineFooterReadoutText.Text = string.Create(CultureInfo.InvariantCulture,
                $"{L10n.L("enh_panel/wave2/stage_input")}: {inputDimensions}@{inputFps} | {L10n.L("enh_panel/wave2/footer_base")}: {baseDimensions} | {L10n.L("enh_panel/wave2/footer_nr")}: {nr} | {L10n.L("enh_panel/wave2/footer_of")}: {of} | {L10n.L("enh_panel/wave2/footer_fg_out")}: {multiplier}× → {outputDimensions}{guard}");
        }
        // ── Preset selector ────────────────────────────────────────────────

        internal static string? ActiveCustomPresetName
        {
            get
            {
                // A blank or whitespace value reads as null. Because the setter stores null as an
                // empty string, clearing the name round-trips to null.
                var name = AppSettings.Instance.Get<string?>(ActiveCustomPresetKey, null);
                return string.IsNullOrWhiteSpace(name) ? null : name;
            }
            set => AppSettings.Instance.Set(ActiveCustomPresetKey, value ?? string.Empty);
        }

        internal static IReadOnlyList<PresetChoice> PresetChoices()
        {
            // Builtin presets come first, then custom records. The store is reloaded on every
            // call.
            var choices = BuiltinPresets
                .Select(p => new PresetChoice(p, null))
                .ToList();
            choices.AddRange(V21CustomPresetStore.Load().Select(r => new PresetChoice(null, r)));
            return choices;
        }

        /// <summary>
        /// Any kind not listed here, custom included, falls back to the generic custom description.
        /// </summary>
        internal static string BuiltinDescription(PreviewVideoEnhancement.PresetKind kind) => kind switch
        {
            PreviewVideoEnhancement.PresetKind.ConsoleCrisp => L10n.L("enh_panel/win/preset/desc/console_crisp"),
            PreviewVideoEnhancement.PresetKind.StreamClean => L10n.L("enh_panel/win/preset/desc/stream_clean"),
            PreviewVideoEnhancement.PresetKind.SupersampleAa => L10n.L("enh_panel/win/preset/desc/supersample_aa"),
            PreviewVideoEnhancement.PresetKind.LowLatency => L10n.L("enh_panel/win/preset/desc/low_latency"),
            _ => L10n.L("sidebar/ia/preset/desc/custom"),
        };

        internal static SmartPresetKind ActiveSmartPreset
        {
            // The setting stores the enum as an int with a default of 0.
            // SmartPresetPolicy.ParseKind turns it back into a kind.
            get => SmartPresetPolicy.ParseKind(AppSettings.Instance.Get("enhancement.smart_preset.v1", 0));
            set => AppSettings.Instance.Set("enhancement.smart_preset.v1", (int)value);
        }

        internal static SmartPresetPlan PlanSmartPreset(SmartPresetKind kind, double sourceFps)
        {
            // The plan combines the GPU capability decision, whether optical-flow compute is
            // available, the source frame rate and the current display refresh rate.
            var decision = PreviewVideoEnhancement.EvaluateGpuCapability();
            return SmartPresetPolicy.Plan(
                kind,
                decision.RecommendedTier,
                decision.RecommendedMaxFrameGenMultiplier,
                decision.RecommendedMaxOutputHeight,
                decision.RecommendedRtxVsrQuality,
                decision.AvailableBackends.HasFlag(GpuBackendSet.OpticalFlowCompute),
                sourceFps,
                DisplayRefreshRate.CurrentHz);
        }

        /// <summary>
        /// Starts from the ConsoleCrisp preset built on the previous state. It then forces
        /// enhancement and super-resolution on with Preset 1 and copies in the planned SR and
        /// frame-gen values. Fields that neither step sets carry over from previous.
        /// </summary>
        internal static EnhancementUserState BuildSmartUserState(SmartPresetPlan plan, EnhancementUserState previous) =>
            PreviewVideoEnhancement.BuildPresetUserState(PreviewVideoEnhancement.PresetKind.ConsoleCrisp, previous) with
            {
                GlobalEnabled = true,
                Preset = 1,
                SuperResolution = true,
                SrTarget = plan.SrTarget,
                RtxVsrQuality = plan.RtxVsrQuality,
                FrameGen = plan.FrameGen,
                FrameGenAlgorithm = plan.FrameGenAlgorithm,
                FrameGenMultiplier = plan.FrameGenMultiplier,
                SecondPassDetailEnabled = plan.SecondPassDetail,
            };

        internal static void ApplySmartPreset(SmartPresetKind kind, double sourceFps)
        {
            // Steps run in this order: entitlement, plan availability, clear the custom name,
            // apply the state, record the smart kind, notify. An unavailable plan returns silently
            // and leaves every setting untouched.
            if (!PreviewVideoEnhancement.IsEntitled)
            {
                PreviewVideoEnhancement.NotifyEntitlementDenied();
                return;
            }
            var plan = PlanSmartPreset(kind, sourceFps);
            if (!plan.Available)
                return;
            ActiveCustomPresetName = null;
            PreviewVideoEnhancement.ApplyUserState(BuildSmartUserState(plan, PreviewVideoEnhancement.CurrentUserState));
            ActiveSmartPreset = kind;
            PresetListChanged?.Invoke();
        }

        internal static string SmartPresetLabel(SmartPresetKind kind) =>
            L10n.L(kind == SmartPresetKind.MaxQuality ? "enh_panel/win/smart/max" : "enh_panel/win/smart/balanced");

        internal static string SmartPresetDescription(SmartPresetPlan plan)
        {
            if (!plan.Available)
                return L10n.L("enh_panel/win/smart/unsupported");
            // A positive height becomes, for example, "1440p". Zero or less uses the window-size
            // label instead.
            var target = plan.OutputHeight > 0
                ? plan.OutputHeight.ToString(CultureInfo.InvariantCulture) + "p"
                : L10n.L("enh_panel/win/smart/target_window");
            var description = plan.FrameGen
                ? L10n.L("enh_panel/win/smart/desc_sr_fg", target, plan.FrameGenMultiplier)
                : L10n.L("enh_panel/win/smart/desc_sr_only", target);
            var suffix = L10n.L(plan.Kind == SmartPresetKind.MaxQuality
                ? "enh_panel/win/smart/max_suffix"
                : "enh_panel/win/smart/balanced_suffix");
            return description + " · " + suffix;
        }

        /// <summary>
        /// Page-1 summary of the detected GPU and its recommended quality tier.
        /// </summary>
        internal static string SmartHardwareSummary()
        {
            var decision = PreviewVideoEnhancement.EvaluateGpuCapability();
            var facts = PreviewVideoEnhancement.LastGpuCapabilityFacts;
            var lines = new List<string>(3);
            // The adapter line is added only when a probe ran and reported a non-blank name.
            // Unsupported and Light tiers add one more line, the note is always last, and the
            // lines are joined with newlines.
            if (facts is { HasProbe: true } && !string.IsNullOrWhiteSpace(facts.AdapterName))
            {
                lines.Add(L10n.L(
                    "enh_panel/win/smart/hardware_line",
                    facts.AdapterName.Trim(),
                    L10n.L(GpuCapabilityPolicy.TierResourceKey(decision.RecommendedTier))));
            }

            if (decision.RecommendedTier == GpuQualityTier.Unsupported)
                lines.Add(L10n.L("enh_panel/win/smart/unsupported"));
            else if (decision.RecommendedTier == GpuQualityTier.Light)
                lines.Add(L10n.L("enh_panel/win/smart/hardware_light"));
            lines.Add(L10n.L("enh_panel/win/smart/hardware_note"));
            return string.Join("\n", lines);
        }

        internal static void ApplyPresetChoice(PresetChoice choice)
        {
            // The smart preset is cleared before any entitlement check, so a denied choice still
            // drops the smart selection.
            ActiveSmartPreset = SmartPresetKind.None;
            if (choice.Custom is { } custom)
            {
                if (!PreviewVideoEnhancement.IsEntitled)
                {
                    PreviewVideoEnhancement.NotifyEntitlementDenied();
                    return;
                }
                ActiveCustomPresetName = custom.Name;
                PreviewVideoEnhancement.ApplyCustomPreset(custom);
            }
            else if (choice.Builtin is { } kind)
            {
                // For builtins the custom name is cleared before the entitlement check, whereas
                // for custom records the name is set only after the check passes. A choice with
                // neither part only clears the smart preset and raises the event.
                ActiveCustomPresetName = null;
                if (!PreviewVideoEnhancement.IsEntitled)
                {
                    PreviewVideoEnhancement.NotifyEntitlementDenied();
                    return;
                }
                var current = PreviewVideoEnhancement.CurrentUserState;
                // Preset records the builtin kind as an int; CurrentPresetStatus casts it back to
                // get the label.
                var applied = PreviewVideoEnhancement.BuildPresetUserState(kind, current) with
                {
                    GlobalEnabled = true,
                    Preset = (int)kind,
                };
                PreviewVideoEnhancement.ApplyUserState(applied);
            }
            PresetListChanged?.Invoke();
        }

        /// <summary>Fires whenever a preset is applied so open pickers stay in sync.</summary>
        internal static event Action? PresetListChanged;

        internal static (string DisplayName, bool Modified, V21CustomPresetRecord? Custom) CurrentPresetStatus()
        {
            // The status is checked in this order: the active custom preset, then the active smart
            // preset, then the builtin preset stored in state.
            var active = ActiveCustomPresetName;
            if (active is not null)
            {
                // Names match case-insensitively. If the stored name no longer matches a record,
                // the method falls through to the smart and builtin checks.
                var record = V21CustomPresetStore.Load().FirstOrDefault(
                    r => string.Equals(r.Name, active, StringComparison.OrdinalIgnoreCase));
                if (record is not null)
                {
                    // The current state is exported under the record's name and then compared with
                    // the saved record, so any difference in settings marks the preset as
                    // modified.
                    var exported = PreviewVideoEnhancement.ExportCustomPreset(record.Name);
                    return (record.Name, !V21CustomPresetStore.SameSettings(exported, record), record);
                }
            }
            var state = PreviewVideoEnhancement.CurrentUserState;
            var smart = ActiveSmartPreset;
            if (smart != SmartPresetKind.None)
            {
                // Recompute the plan for a nominal 60 fps source; the modified
                // comparison then catches user tweaks applied since the preset press.
                var expected = BuildSmartUserState(PlanSmartPreset(smart, sourceFps: 60), state);
                return (
                    SmartPresetLabel(smart),
                    EnhancementUserStateMapper.IsModifiedFrom(state, expected),
                    null);
            }
            // With no custom or smart preset active, the label and modified flag come from the
            // builtin kind stored in state.Preset.
            return (
                PresetLabel((PreviewVideoEnhancement.PresetKind)state.Preset),
                PreviewVideoEnhancement.IsUserStatePresetModified(state),
                null);
        }

        private void BuildPresetPicker()
        {
            // When the combo's parent is not a Grid, the method builds nothing and leaves the
            // combo visible.
            if (PresetCombo.Parent is not Grid parent)
                return;
            _presetPickerText = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 168,
            }.WithStyle("JDCaptionTextStyle");
            _presetPicker = new DropDownButton
            {
                Content = _presetPickerText,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 220,
            };
            AutomationProperties.SetAutomationId(_presetPicker, "V21EnhancementPresetPicker");
            var flyout = new Flyout { Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedRight };
            // The menu is rebuilt each time the flyout opens, so it lists the presets as they are
            // at that moment.
            flyout.Opening += (_, _) => flyout.Content = BuildPresetMenu(flyout);
            _presetPicker.Flyout = flyout;
            // The picker takes the combo's column in the same parent grid.
            Grid.SetColumn(_presetPicker, Grid.GetColumn(PresetCombo));
            parent.Children.Add(_presetPicker);
            // The legacy combo stays in the tree but hidden; the picker above
            // takes its place.
            PresetCombo.Visibility = Visibility.Collapsed;
            PresetModifiedRow.Visibility = Visibility.Collapsed;
        }
    }
}
