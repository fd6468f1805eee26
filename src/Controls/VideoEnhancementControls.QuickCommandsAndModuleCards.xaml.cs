/*
 * Handles the enhancement panel's quick commands, module status text and collapsible module cards.
 * The static commands first check the experimental flag and then change the shared user state
 * through `PreviewVideoEnhancement`. The instance handlers do nothing while `_isSyncingUi` is set.
 * When a change is rejected they call `SyncUiFromState`, so the controls snap back to the stored
 * state. Card open/closed state is kept in the static sets `s_expanded` and `s_moreExpanded` and
 * saved per module on each toggle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    /// <summary>
    /// Maps a reason code and module key to localized text, and any unknown code falls back to the
    /// "off" string. The tier label falls back to "PRO" when the membership label is null or empty.
    /// For an optical-flow frame generator with refresh 59.94 and source 30 fps, the message gets
    /// "60" and "30", formatted with the invariant culture.
    /// </summary>
    private string ReasonText(string reason, string module, EnhancementUserState s) => reason switch
    {
        "tier_required" => L10n.L("enh_panel/reason/tier_required", CoreLogic.WindowsMembershipLabels.Feature(WindowsMembershipFeature.Beauty, alreadyAllowed: false) is { Length: > 0 } label ? label : "PRO"),
        "device_unsupported" => L10n.L("enh_panel/reason/device_unsupported"),
        "source_unsupported" => module == "hdr" ? L10n.L("enh_panel/reason/source_unsupported/hdr") : L10n.L("enh_panel/reason/source_unsupported_label"),
        "filter_conflict" => _yieldCause switch
        {
            EnhancementYieldCause.LegacyPreviewFilter => L10n.L("enh_panel/reason/filter_conflict_legacy"),
            EnhancementYieldCause.HdrStyle => L10n.L("enh_panel/reason/filter_conflict_hdr_style"),
            _ => L10n.L("enh_panel/reason/filter_conflict"),
        },
        "paused_for_compare" => L10n.L("enh_panel/reason/paused_for_compare"),
        "over_budget_paused" => L10n.L(P + (EnhancementModuleStatusPolicy.BudgetReasonKey(module, _liveFacts.BudgetDegradeLevel, _liveFacts.BudgetPaused) ?? "reason/over_budget_paused")),
        "requires_other_module" => module == "hdr" ? L10n.L("enh_panel/reason/requires_other_module/truehdr") : L10n.L("enh_panel/reason/requires_other_module_label"),
        "not_needed" => module switch
        {
            "frameGen" when s.IsOpticalFlow && _liveFacts.RefreshHz > 1 && _liveFacts.SourceFps > 1 =>
                L10n.L("enh_panel/win/reason/fg_refresh_low", Math.Round(_liveFacts.RefreshHz).ToString(CultureInfo.InvariantCulture), Math.Round(_liveFacts.SourceFps).ToString(CultureInfo.InvariantCulture)),
            "frameGen" when !s.IsOpticalFlow && _liveFacts.SourceFps >= 45 =>
                L10n.L("enh_panel/win/reason/fg_blend_high_fps"),
            "frameGen" => L10n.L("enh_panel/reason/not_needed/frame_gen"),
            "superResolution" when s.SrTarget is EnhancementSrTarget.TimesHalf or EnhancementSrTarget.TimesOne or EnhancementSrTarget.TimesTwo =>
                L10n.L("enh_panel/reason/not_needed/target_met"),
            "superResolution" => L10n.L("enh_panel/reason/not_needed/window"),
            "hdr" => L10n.L("enh_panel/reason/not_needed/hdr_signal"),
            _ => L10n.L("enh_panel/reason/not_needed_label"),
        },
        _ => L10n.L("enh_panel/off"),
    };

    private void RefreshSecondPassAvailability(EnhancementUserState s, CaptureCore.VideoEnhancementDiagnosticsV21? diag)
    {
        // Live diagnostics win when present: with `SrPassCount` 1 the second pass counts as
        // stopped even if the state asks for dual pass. Without diagnostics, the state is trusted:
        // dual pass is nonzero and super resolution is on.
        bool running = diag is { } count ? count.SrPassCount >= 2 : s.DualPassMode != 0 && s.SuperResolution;
        SecondPassInactiveText.Visibility = running ? Visibility.Collapsed : Visibility.Visible;

        bool editable = running;
        // The toggle is written only when its value differs, while the two sliders are set on
        // every call.
        if (SecondPassDetailToggle.IsEnabled != editable) SecondPassDetailToggle.IsEnabled = editable;
        SecondSharpnessSlider.IsEnabled = editable;
        SecondAntiRingingSlider.IsEnabled = editable;
    }

    /// <summary>
    /// Scales a 0..1 fraction to a whole percent, e.g. 0.456 becomes 45.6, which rounds to 46.
    /// `MathF.Round` rounds halves to even, so 0.125 gives 12.
    /// </summary>
    private static int Percent(float value) => (int)MathF.Round(value * 100f);

    /// <summary>Master enable, gated by the experimental setting.</summary>
    public static void SetMasterEnabled(bool enabled)
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled) return;
        PreviewVideoEnhancement.SetGlobalEnabled(enabled);
    }

    /// <summary>Applies a quick scenario on top of the current user state.
    /// No-op when the experimental feature is off; users without the
    /// entitlement get the entitlement notice instead.</summary>
    public static void ApplyQuickScenario(int scenarioIndex)
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled) return;
        if (!PreviewVideoEnhancement.IsEntitled) { PreviewVideoEnhancement.NotifyEntitlementDenied(); return; }
        CaptureCore.VideoEnhancementConfigV21 scenario;
        // Index 0 is ConsoleCrisp with dual pass and a centered split compare. Index 1 is
        // ConsoleCrisp with frame generation and compare off. Index 2 is ConsoleCrisp with
        // exclusion preset 1 and its outline shown. Every other index, negatives included, gives
        // StreamClean with HDR input, two clean layers, manual picture tuning and a centered
        // split.
        switch (scenarioIndex)
        {
            case 0:
                scenario = PreviewVideoEnhancement.CreatePresetConfig(PreviewVideoEnhancement.PresetKind.ConsoleCrisp);
                scenario.ResolutionMode = 0;
                scenario.DualPassMode = 1;
                scenario.CompareMode = 2;
                scenario.SplitPosition = 0.5f;
                break;
            case 1:
                scenario = PreviewVideoEnhancement.CreatePresetConfig(PreviewVideoEnhancement.PresetKind.ConsoleCrisp);
                scenario.FrameGenMode = 1;
                scenario.CompareMode = 0;
                break;
            case 2:
                scenario = PreviewVideoEnhancement.CreatePresetConfig(PreviewVideoEnhancement.PresetKind.ConsoleCrisp);
                scenario.ExclusionZonePreset = 1;
                scenario.ShowExclusionOutline = 1;
                scenario.CompareMode = 0;
                break;
            default:
                scenario = PreviewVideoEnhancement.CreatePresetConfig(PreviewVideoEnhancement.PresetKind.StreamClean);
                scenario.HdrInputMode = 1;
                scenario.CleanDenoise = 0.30f;
                scenario.CleanDeband = 0.48f;
                scenario.CleanLayerCount = 2;
                scenario.CleanLayer0Denoise = 0.30f; scenario.CleanLayer0Deband = 0.48f; scenario.CleanLayer0Weight = 1.00f;
                scenario.CleanLayer1Denoise = 0.18f; scenario.CleanLayer1Deband = 0.38f; scenario.CleanLayer1Weight = 0.65f;
                scenario.PictureEnabled = 1;
                scenario.PictureAutomatic = 0;
                scenario.ShadowLift = 0.14f;
                scenario.HighlightProtect = 0.60f;
                scenario.CompareMode = 2;
                scenario.SplitPosition = 0.5f;
                break;
        }
        // Set after the switch, so each scenario is stored with the module on whatever its preset
        // default was.
        scenario.Enabled = 1;

        // Clear the pro engine's extra legs before merging the scenario in.
        var current = PreviewVideoEnhancement.CurrentUserState;
        // Gating a copy with the global switch forced on yields the engine config of the current
        // state. That holds even when enhancement is currently off.
        var (_, engine) = EnhancementUserStateMapper.Gate(current with { GlobalEnabled = true });
        // These engine legs are zeroed so frame multiplier, output override, extra exclusions and
        // RTX HDR from the current state do not carry into the scenario.
        engine.FrameGenMultiplier = 1;
        engine.OutputResolutionOverride = 0;
        engine.ExtraExclusionCount = 0;
        engine.RtxTrueHdrEnabled = 0;
        var baseEngine = PreviewVideoEnhancement.ToEngineBase(scenario);
        // The scenario's base engine and the cleared engine are merged over the current state with
        // the global switch off. The global switch is turned on only in the final apply.
        var scenarioState = EnhancementUserStateMapper.FromEngine(
            baseEngine, engine, current with { GlobalEnabled = false }, new EnhancementGateContext(false, true, true));
        // Only the frame-generation scenario forces the Blend algorithm, after the merge, so the
        // mapper's choice does not override it.
        if (scenarioIndex == 1)
            scenarioState = scenarioState with { FrameGenAlgorithm = EnhancementFrameGenAlgorithm.Blend };
        PreviewVideoEnhancement.ApplyUserState(scenarioState with { GlobalEnabled = true });
    }

    public static void ToggleSplitCompare()
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled) return;
        if (!PreviewVideoEnhancement.CurrentUserState.GlobalEnabled)
        {
            // When enhancement is off it is enabled first; if that fails, nothing else changes. On
            // success the compare opens as a split at the center.
            if (!PreviewVideoEnhancement.SetGlobalEnabled(true)) return;
            PreviewVideoEnhancement.MutateUserState(x => x with { CompareMode = 2, SplitPosition = 0.5f });
        }
        else
        {
            // Compare mode 0 turns into split mode 2, and any nonzero mode, not just 2, turns off.
            PreviewVideoEnhancement.MutateUserState(x => x with { CompareMode = x.CompareMode == 0 ? 2 : 0 });
        }
    }

    public static void ToggleSmooth60()
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled) return;
        var state = PreviewVideoEnhancement.CurrentUserState;
        // Counts as active only for blend frame generation with enhancement on. If optical-flow
        // frame generation is running, the command switches it to Blend instead of turning it off.
        bool active = state.GlobalEnabled && state.FrameGen && !state.IsOpticalFlow;
        if (active)
        {
            PreviewVideoEnhancement.SetModuleEnabled("frameGen", false);
        }
        else
        {
            PreviewVideoEnhancement.MutateUserState(x => x with { FrameGenAlgorithm = EnhancementFrameGenAlgorithm.Blend });
            PreviewVideoEnhancement.SetModuleEnabled("frameGen", true);
        }
    }

    public static void ToggleMinimapGuard()
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled) return;
        var state = PreviewVideoEnhancement.CurrentUserState;
        // With enhancement on and the exclusion module on, the command just turns exclusion off.
        if (state.GlobalEnabled && state.Exclusion)
        {
            PreviewVideoEnhancement.SetModuleEnabled("exclusion", false);
            return;
        }
        // The default zone (preset 1, cleared custom rectangle, outline shown) is written only
        // when exclusion is off. If exclusion is on but enhancement is globally off, the existing
        // zone is kept and only the module is enabled.
        if (!state.Exclusion)
        {
            PreviewVideoEnhancement.MutateUserState(x => x with
            {
                ExclusionPreset = 1,
                CustomExclusionX = 0, CustomExclusionY = 0, CustomExclusionW = 0, CustomExclusionH = 0,
                ShowExclusionOutline = true,
            });
        }
        PreviewVideoEnhancement.SetModuleEnabled("exclusion", true);
    }

    public static void SetRotationQuarterTurns(int turns)
    {
        if (!PreviewVideoEnhancement.IsExperimentalEnabled) return;
        // Folds any integer into 0..3, negatives included: -1 gives ((-1 % 4) + 4) % 4 = 3, and 5
        // gives 1.
        int normalized = ((turns % 4) + 4) % 4;
        PreviewVideoEnhancement.MutateUserState(x => x with { RotationQuarterTurns = normalized });
    }

    private void Mutate(Func<EnhancementUserState, EnhancementUserState> edit)
    {
        // Edits made while the UI is being filled from state are ignored, so syncing does not
        // write values back.
        if (_isSyncingUi) return;
        // A rejected edit resyncs the controls so they match the unchanged state.
        if (!PreviewVideoEnhancement.MutateUserState(edit)) SyncUiFromState();
    }

    private void OnModuleToggled(object sender, RoutedEventArgs e)
    {
        // The toggle's `Tag` holds the module key passed to `SetModuleEnabled`.
        if (_isSyncingUi || sender is not ToggleSwitch { Tag: string module } toggle) return;
        if (!PreviewVideoEnhancement.SetModuleEnabled(module, toggle.IsOn)) SyncUiFromState();
    }

    /// <summary>"立即开启" on a module status row: turns that module on.</summary>
    private void OnModuleTurnOnClick(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { Tag: string module })
            PreviewVideoEnhancement.SetModuleEnabled(module, true);
    }

    /// <summary>Card header tap: toggles the card body and persists the
    /// user's choice.</summary>
    private void OnModuleHeaderClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: string module }) return;
        // `Remove` returns false when the module was absent, so this line flips membership in one
        // step.
        if (!s_expanded.Remove(module)) s_expanded.Add(module);
        // The choice is saved before the card is updated. If no card is registered for the module,
        // only the set and the saved value change.
        PersistModuleExpansion(module);
        if (_cards.TryGetValue(module, out var card))
        {
            bool open = s_expanded.Contains(module);
            card.Body.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            // The chevron glyph swaps with the open state.
            card.Chevron.Glyph = open ? "\uE70D" : "\uE76C";
        }
    }

    private void OnModuleMoreClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: string module }) return;
        // The "more" section has its own set, so it opens and closes independently of the card
        // body.
        if (!s_moreExpanded.Remove(module)) s_moreExpanded.Add(module);
        PersistModuleExpansion(module);
        if (_cards.TryGetValue(module, out var card))
        {
            bool open = s_moreExpanded.Contains(module);
            card.MoreHost.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            card.MoreChevron.Glyph = open ? "\uE70D" : "\uE76C";
        }
    }

    private async void OnCameraEnhancementPathClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ViewModels.MainViewModel vm) return;
        // A button tagged "pro" means the path is locked, so the membership prompt is shown
        // instead.
        if (Equals(CameraEnhancementPathButton.Tag, "pro"))
        {
            vm.RequireMembershipFeature(WindowsMembershipFeature.Beauty, "win/pro/enhancement_locked");
            return;
        }
        // Capture is restarted below, so the opt-in is ignored while recording.
        if (vm.IsRecording) return;

        // The setting is saved before the restart so the restarted capture can read it.
        AppSettings.Instance.Set("capture.camera_enhancement_path.v1", true);
        Logger.Log("Enhancement", "camera enhancement path opted in; restarting capture");
        CameraEnhancementPathButton.IsEnabled = false;
        // The button stays disabled while capture restarts and is re-enabled in `finally` even if
        // the command throws.
        try { await vm.StartCaptureCommand.ExecuteAsync(null); }
        finally { CameraEnhancementPathButton.IsEnabled = true; }
    }

    private void OnPerfAdviceModeChanged(object sender, SelectionChangedEventArgs e)
    {
        // An index of -1 means no selection and is skipped; any other index is cast straight to
        // `PerfAdviceMode`.
        if (_isSyncingUi || PerfAdviceModeCombo.SelectedIndex < 0) return;
        PerformanceAdvisor.Mode = (PerfAdviceMode)PerfAdviceModeCombo.SelectedIndex;
    }

    private void OnPerfAdviceResetNeverClick(object sender, RoutedEventArgs e)
    {
        PerformanceAdvisor.ResetNeverReminders();
        // The button is hidden once the "never remind" choices are cleared.
        PerfAdviceResetNeverButton.Visibility = Visibility.Collapsed;
    }

    private void OnResumeBudgetClick(object sender, RoutedEventArgs e)
    {
        // An explicit resume: mark a session boundary, then reapply the current
        // config when enhancement is on.
        PreviewVideoEnhancement.NotifySessionBoundary(PreviewVideoEnhancement.ResetReasonKind.PauseResume);
        // The config is reapplied only when enhancement is globally on; otherwise only the session
        // boundary is recorded.
        if (PreviewVideoEnhancement.CurrentUserState.GlobalEnabled)
        {
            var config = PreviewVideoEnhancement.CurrentConfig;
            PreviewVideoEnhancement.Apply(in config);
        }
    }

    private void OnPresetRevertClick(object sender, RoutedEventArgs e)
    {
        var state = PreviewVideoEnhancement.CurrentUserState;
        // Revert rebuilds the stored preset number on top of the current state, undoing hand edits
        // made since.
        SelectPreset((PreviewVideoEnhancement.PresetKind)state.Preset);
    }

    private void SelectPreset(PreviewVideoEnhancement.PresetKind chosen)
    {
        // Users without the entitlement get the notice, and the controls resync so the preset
        // picker shows the stored preset again.
        if (!PreviewVideoEnhancement.IsEntitled)
        {
            PreviewVideoEnhancement.NotifyEntitlementDenied();
            SyncUiFromState();
            return;
        }
        // Picking a preset by hand leaves smart-preset control.
        ActiveSmartPreset = SmartPresetKind.None;
        var current = PreviewVideoEnhancement.CurrentUserState;
        // The preset is built on top of the current state. Then the global switch is forced on and
        // the chosen preset number is recorded.
        var next = PreviewVideoEnhancement.BuildPresetUserState(chosen, current) with
        {
            GlobalEnabled = true,
            Preset = (int)chosen,
        };
        if (!PreviewVideoEnhancement.ApplyUserState(next)) SyncUiFromState();
    }

    private void OnHoldComparePressed(object sender, PointerRoutedEventArgs e)
    {
        // The flag drops repeated press events. Capturing the pointer lets the release arrive even
        // if the pointer leaves the button.
        if (_holdingOriginal) return;
        _holdingOriginal = true;
        HoldCompareButton.CapturePointer(e.Pointer);
        PreviewVideoEnhancement.SetHoldOriginal(true);
    }

    private void OnHoldCompareReleased(object sender, PointerRoutedEventArgs e)
    {
        // A release without a matching press is ignored, so the original view is never cleared
        // twice.
        if (!_holdingOriginal) return;
        _holdingOriginal = false;
        HoldCompareButton.ReleasePointerCaptures();
        PreviewVideoEnhancement.SetHoldOriginal(false);
    }

    private void OnVcamEnhancedToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi) return;
        PreviewVideoEnhancement.VirtualCameraEnhancementEnabled = VcamEnhancedToggle.IsOn;
    }

    private void OnMasterStrengthChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_isSyncingUi) return;
        // The slider value is clamped to 0..2, e.g. 2.5 becomes 2. The same clamped value feeds
        // both the percent label and the stored mix.
        float value = Math.Clamp((float)e.NewValue, 0f, 2f);
        MasterStrengthValueText.Text = FormatPercent(value);
        Mutate(x => x with { StrengthMix = value });
    }
}
