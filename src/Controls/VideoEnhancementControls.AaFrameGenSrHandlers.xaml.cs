/*
 * Turns the anti-aliasing, frame-generation and super-resolution controls of the video enhancement
 * panel into writes on shared preview enhancement state, and holds the static option tables and
 * expander sets the panel uses. Changes take one of two paths: UpdateWave2State applies an
 * in-place assignment to the wave-2 state, while MutatePro replaces a record through a `with`
 * expression. Each handler except the algorithm reset returns early while _isSyncingPro is set, so
 * filling the controls from state does not write the same values back. Combo handlers read
 * SelectedIndex and map it to a value through a clamp, a lookup table or a fixed remap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SelvoNor.Views;
using static SelvoNor.Helpers.PreviewVideoEnhancement;

namespace SelvoNor.Controls;

public sealed partial class VideoEnhancementControls : UserControl
{
    /// <summary>
    /// Built once per process from the generated builtin looks, keeping only id, category and
    /// preview hexes; ToArray fixes the snapshot, so looks added later are not picked up.
    /// </summary>
    private static IReadOnlyList<LutCatalogEntry> LutCatalog { get; } = LutContractGenerated.BuiltinLooks
        .Select(look => new LutCatalogEntry(look.Id, look.Category, look.PreviewHexes))
        .ToArray();
    /// <summary>
    /// The FPS cap combo's SelectedIndex indexes this table directly, so the item order of that
    /// combo must match; for example index 4 gives a cap of 144.
    /// </summary>
    private static readonly int[] ProFpsCapValues = { 0, 60, 90, 120, 144, 165, 240 };
    /// <summary>
    /// Indexed by the multiplier combo's SelectedIndex: index 0 gives 2 and index 3 gives 6.
    /// </summary>
    private static readonly int[] FgMultiplierValues = { 2, 3, 4, 6 };

    /// <summary>
    /// Static, so every instance of this control reads and writes the same flag; it starts as true.
    /// </summary>
    private static bool s_aaExpanded = true;
    private static readonly string[] ModuleIds = { "frameGen", "superResolution", "clean", "detail", "hdr", "picture", "exclusion" };
    /// <summary>
    /// These sets are static and use the ordinal comparer, so module keys match case-sensitively
    /// and the expanded state is shared by all instances and outlives any one of them.
    /// </summary>
    private static readonly HashSet<string> s_expanded = new(StringComparer.Ordinal);
    private static readonly HashSet<string> s_moreExpanded = new(StringComparer.Ordinal);
    private static readonly HashSet<string> s_extraExpanded = new(StringComparer.Ordinal);
    private static readonly PreviewVideoEnhancement.PresetKind[] BuiltinPresets = new[]
    {
        PreviewVideoEnhancement.PresetKind.ConsoleCrisp,
        PreviewVideoEnhancement.PresetKind.StreamClean,
        PreviewVideoEnhancement.PresetKind.SupersampleAa,
        PreviewVideoEnhancement.PresetKind.LowLatency
    };
    private static readonly string[] MoreEffectModules = { "hdr", "picture", "exclusion" };
    /// <summary>
    /// The same four builtin presets as BuiltinPresets in the same order, with Custom added last.
    /// </summary>
    private static readonly PreviewVideoEnhancement.PresetKind[] SelectablePresets = new[]
    {
        PreviewVideoEnhancement.PresetKind.ConsoleCrisp,
        PreviewVideoEnhancement.PresetKind.StreamClean,
        PreviewVideoEnhancement.PresetKind.SupersampleAa,
        PreviewVideoEnhancement.PresetKind.LowLatency,
        PreviewVideoEnhancement.PresetKind.Custom,
    };
    /// <summary>
    /// The order of each Selectable array is the order of its options; reordering an array changes
    /// which value a given position refers to.
    /// </summary>
    private static readonly PreviewVideoEnhancement.CompareKind[] SelectableCompares = new[]
    {
        PreviewVideoEnhancement.CompareKind.Off,
        PreviewVideoEnhancement.CompareKind.SplitVertical,
        PreviewVideoEnhancement.CompareKind.SplitHorizontal,
        PreviewVideoEnhancement.CompareKind.ResidualHeat,
        PreviewVideoEnhancement.CompareKind.Original,
    };
    private static readonly PreviewVideoEnhancement.DualPassKind[] SelectableDualPass = new[]
    {
        PreviewVideoEnhancement.DualPassKind.SinglePass,
        PreviewVideoEnhancement.DualPassKind.AutoCascade,
        PreviewVideoEnhancement.DualPassKind.ForcedTwoStage,
    };
    private static readonly PreviewVideoEnhancement.AaPlacementKind[] SelectableAaPlacements = new[]
    {
        PreviewVideoEnhancement.AaPlacementKind.Off,
        PreviewVideoEnhancement.AaPlacementKind.PreSr,
        PreviewVideoEnhancement.AaPlacementKind.PostSr,
        PreviewVideoEnhancement.AaPlacementKind.Both,
    };
    /// <summary>
    /// Fixed integer choices for the exclusion and clean-layer options; the clean-layer set skips
    /// 1.
    /// </summary>
    private static readonly int[] SelectableExclusionPresets = new[] { 1, 2, 3, 4 };
    private static readonly int[] SelectableCleanLayers = new[] { 0, 2, 3 };

    /// <summary>
    /// The getter runs against CurrentUserState each time it is called rather than capturing a
    /// value once, so the slider follows later state changes; the assist is kept in _sliderAssists.
    /// </summary>
    private void AttachPercentSlider(Slider slider, TextBlock value, Func<EnhancementUserState, float> pick)
    {
        _sliderAssists.Add(JDSliderAssist.AttachPercent(slider, value, () => pick(PreviewVideoEnhancement.CurrentUserState), 0.01, 100d, null, null, this));
    }

    /// <summary>
    /// Unlike AttachPercentSlider this passes 1d and 0d and a formatter that prints two decimals,
    /// so 0.5 is shown as "0.50".
    /// </summary>
    private void AttachUnitSlider(Slider slider, TextBlock value, Func<EnhancementUserState, float> pick)
    {
        _sliderAssists.Add(JDSliderAssist.AttachPercent(slider, value, () => pick(PreviewVideoEnhancement.CurrentUserState), 0.01, 1d, 0d, static v => v.ToString("0.00"), this));
    }

    private void QueueRecordingSourceRefresh()
    {
        // Posts RefreshRecordingSource to this control's dispatcher queue instead of calling it
        // now, so the refresh runs after the current handler returns.
        DispatcherQueue.TryEnqueue(RefreshRecordingSource);
    }

    private void OnAaAlgoChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectedIndex is -1 when nothing is selected; that case and programmatic syncing both
        // leave the state unchanged.
        if (_isSyncingPro || _aaAlgoCombo.SelectedIndex < 0)
        {
            return;
        }
        // The index is clamped before the cast, so an index of 5 would be stored as algorithm 3
        // rather than an undefined enum value.
        var algo = (PreviewVideoEnhancementPolicy.Wave2AaAlgorithm)Math.Clamp(_aaAlgoCombo.SelectedIndex, 0, 3);
        PreviewVideoEnhancement.UpdateWave2State(w => w.AaAlgorithm = algo);
    }

    private void OnAaQualityChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _aaQualityCombo.SelectedIndex < 0)
        {
            return;
        }
        var qual = (PreviewVideoEnhancementPolicy.Wave2QualityTier)Math.Clamp(_aaQualityCombo.SelectedIndex, 0, 3);
        PreviewVideoEnhancement.UpdateWave2State(w => w.AaQuality = qual);
    }

    private void OnAaTemporalChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _aaTemporalCombo.SelectedIndex < 0)
        {
            return;
        }
        var tm = (PreviewVideoEnhancementPolicy.Wave2AaTemporalMode)Math.Clamp(_aaTemporalCombo.SelectedIndex, 0, 2);
        PreviewVideoEnhancement.UpdateWave2State(w => w.AaTemporalMode = tm);
    }

    private void OnFgAlgoChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _fgAlgoCombo.SelectedIndex < 0)
        {
            return;
        }
        // The mapping is inverted: combo index 1 stores algorithm 0 and any other index (0, 2, and
        // so on) stores algorithm 1.
        int algo = _fgAlgoCombo.SelectedIndex == 1 ? 0 : 1;
        MutatePro(x => x with { FrameGenAlgorithm = algo });
    }

    private void OnFgMultiplierChanged(object sender, SelectionChangedEventArgs e)
    {
        // Indices past the end of FgMultiplierValues are ignored instead of throwing.
        if (_isSyncingPro || _fgMultCombo.SelectedIndex < 0 || _fgMultCombo.SelectedIndex >= FgMultiplierValues.Length)
        {
            return;
        }
        int mult = FgMultiplierValues[_fgMultCombo.SelectedIndex];
        // Choosing an explicit multiplier first turns the automatic multiplier off in the wave-2
        // state and then writes the value to the pro record; OnFgAutoMultToggled can turn the
        // automatic mode back on.
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgAutoMultiplier = false);
        MutatePro(x => x with { FrameGenMultiplier = mult });
    }

    private void OnFgPerfModeToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgPerfModeToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgPerfMode = on);
    }

    private void OnFgStrictPacingToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgStrictPacingToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgStrictPacing = on);
    }

    private void OnFgAutoMultToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgAutoMultToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgAutoMultiplier = on);
    }

    private void OnFgCadenceRepairToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgCadenceRepairToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgCadenceRepair = on);
    }

    private void OnFgAutoHudLockToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgAutoHudLockToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgAutoHudLock = on);
    }

    private void OnFgSceneCutGuardToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgSceneCutGuardToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgSceneCutGuard = on);
    }

    private void OnFgOfAlgoChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _fgOfAlgoCombo.SelectedIndex < 0)
        {
            return;
        }
        // Clamped to 0..2, so this combo is expected to offer three optical-flow choices.
        var alg = (PreviewVideoEnhancementPolicy.Wave2OfAlgorithm)Math.Clamp(_fgOfAlgoCombo.SelectedIndex, 0, 2);
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgOfAlgorithm = alg);
    }

    private void OnFgHaloGuardToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgHaloGuardToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgHaloGuard = on);
    }

    private void OnFgMotionQualityChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _fgMotionQualityCombo.SelectedIndex < 0)
        {
            return;
        }
        // Clamped to 0..2, matching three motion-quality levels.
        var q = (PreviewVideoEnhancementPolicy.Wave2MotionQuality)Math.Clamp(_fgMotionQualityCombo.SelectedIndex, 0, 2);
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgMotionQuality = q);
    }

    private void OnFgDupEnabledToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgDupEnabledToggle.IsOn;
        // The chosen removal mode is kept in the wave-2 state, so switching off stores 0 in the
        // pro record while the mode itself is kept and is written back when switching on again.
        var mode = PreviewVideoEnhancement.CurrentWave2State.FgDupRemovalMode;
        MutatePro(x => x with { DuplicateFrameRemoval = on ? (int)mode : 0 });
    }

    private void OnFgDupModeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _fgDupCombo.SelectedIndex < 0)
        {
            return;
        }
        // Index 1 selects mode 2 and any other index selects mode 1, so the mode written is never
        // 0.
        var mode = (PreviewVideoEnhancementPolicy.Wave2DupRemovalMode)(_fgDupCombo.SelectedIndex == 1 ? 2 : 1);
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgDupRemovalMode = mode);
        // The mode is written both to the wave-2 state, for OnFgDupEnabledToggled to reuse, and to
        // the pro record, so choosing a mode also makes DuplicateFrameRemoval nonzero.
        MutatePro(x => x with { DuplicateFrameRemoval = (int)mode });
    }

    private void OnFgLowLatencyToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _fgLowLatencyToggle.IsOn;
        PreviewVideoEnhancement.UpdateWave2State(w => w.FgLowLatency = on);
    }

    private void OnFgFpsCapChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _fgFpsCapCombo.SelectedIndex < 0 || _fgFpsCapCombo.SelectedIndex >= ProFpsCapValues.Length)
        {
            return;
        }
        // For example index 0 stores a cap of 0 and index 6 stores 240.
        int cap = ProFpsCapValues[_fgFpsCapCombo.SelectedIndex];
        MutatePro(x => x with { OutputFpsCap = cap });
    }

    private void OnAmdFrcToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _amdFrcToggle.IsOn;
        MutatePro(x => x with { AmdFrameGen = on });
    }

    private void OnPauseFgCompareToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingPro)
        {
            return;
        }
        bool on = _pauseFgCompareToggle.IsOn;
        MutatePro(x => x with { PauseFrameGenDuringCompare = on });
    }

    private void OnFgAlgoResetClick(object sender, RoutedEventArgs e)
    {
        // Has no _isSyncingPro guard and always stores algorithm 0, which under the remap in
        // OnFgAlgoChanged is the value behind combo index 1.
        MutatePro(x => x with { FrameGenAlgorithm = 0 });
    }

    private void OnSrWinAlgoChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _srWinAlgoCombo.SelectedIndex < 0)
        {
            return;
        }
        var algo = (PreviewVideoEnhancementPolicy.Wave2SrAlgorithmWin)Math.Clamp(_srWinAlgoCombo.SelectedIndex, 0, 3);
        PreviewVideoEnhancement.UpdateWave2State(w => w.SrAlgorithm = algo);
    }

    private void OnSrTargetTierChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _srTargetTierCombo.SelectedIndex < 0)
        {
            return;
        }
        // Clamped to 0..4, the only tier clamp in this handler group that allows five values.
        var tier = (PreviewVideoEnhancementPolicy.Wave2SrTargetTier)Math.Clamp(_srTargetTierCombo.SelectedIndex, 0, 4);
        PreviewVideoEnhancement.UpdateWave2State(w => w.SrTargetTier = tier);
    }

    private void OnSrMotionSourceChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _srMotionSourceCombo.SelectedIndex < 0)
        {
            return;
        }
        // Clamped to 0..1, so only two motion sources can be stored.
        var ms = (PreviewVideoEnhancementPolicy.Wave2MotionSource)Math.Clamp(_srMotionSourceCombo.SelectedIndex, 0, 1);
        PreviewVideoEnhancement.UpdateWave2State(w => w.SrMotionSource = ms);
    }

    private void OnSrQualityTierChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isSyncingPro || _srQualityTierCombo.SelectedIndex < 0)
        {
            return;
        }
        // Uses the same quality-tier enum and 0..3 range as the anti-aliasing quality combo, but
        // writes the super-resolution field.
        var q = (PreviewVideoEnhancementPolicy.Wave2QualityTier)Math.Clamp(_srQualityTierCombo.SelectedIndex, 0, 3);
        PreviewVideoEnhancement.UpdateWave2State(w => w.SrQualityTier = q);
    }
}
