/*
 * Exercises the enhancement panel's static helpers without showing the panel. It covers building a
 * smart-preset state from a plan and the previous state, and refusing presets when the enhancement
 * entitlement is absent. It also edits one exclusion zone through a private method reached by
 * reflection, checks snapping and reset display of signed percent sliders, and round-trips the
 * screenshot-format combo from its XAML items through the view model's command. The preset test
 * changes process-wide settings and restores the two keys it touches.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;
using SelvoNor.ViewModels;
using static SelvoNor.CoreLogic.V21WindowsProPolicy;

namespace ElreRio.Tests.Controls;

public sealed class VideoEnhancementControlsTests
{
    /// <summary>
    /// Key of the persisted smart-preset selection, saved and written back around the preset test.
    /// </summary>
    private const string SmartPresetKey = "enhancement.smart_preset.v1";

    // The exclusion card's shape and feather edits go through the panel's own MutateZone.
    private static EnhancementUserState MutateZone(EnhancementUserState state, int index,
        Func<ExclusionZoneSpec, ExclusionZoneSpec> edit, int? zone0Shape = null, float? zone0Feather = null)
    {
        // Looked up by name on each call, so a rename or parameter change fails here at run time,
        // not at compile time; omitted zone-0 values are passed through as nulls.
        var mutate = typeof(VideoEnhancementControls).GetMethod("MutateZone", BindingFlags.NonPublic | BindingFlags.Static)!;
        return (EnhancementUserState)mutate.Invoke(null, new object?[] { state, index, edit, zone0Shape, zone0Feather })!;
    }

    [Fact]
    public void BuildSmartUserState_TakesThePlanOverThePresetBaseAndKeepsTheCompareView()
    {
        var previous = new EnhancementUserState { GlobalEnabled = false, FrameGen = false, CompareMode = 2 };
        // The plan asks for MaxQuality at 1440p with frame generation, algorithm 0 and multiplier
        // 3. The previous state has enhancement and frame generation off and compare mode 2.
        var plan = new SmartPresetPlan(SmartPresetKind.MaxQuality, Available: true, EnhancementSrTarget.Res1440p,
            OutputHeight: 1440, RtxVsrQuality: 3, FrameGen: true, FrameGenAlgorithm: 0, FrameGenMultiplier: 3,
            SecondPassDetail: true);

        var state = VideoEnhancementControls.BuildSmartUserState(plan, previous);

        // The plan wins over the previous state's switches: GlobalEnabled and FrameGen come back
        // on, and algorithm 0 surfaces as IsOpticalFlow; only CompareMode is carried over from
        // previous.
        Assert.True(state.GlobalEnabled);
        Assert.Equal(1, state.Preset);
        Assert.True(state.SuperResolution);
        Assert.Equal(EnhancementSrTarget.Res1440p, state.SrTarget);
        Assert.Equal(3, state.RtxVsrQuality);
        Assert.True(state.FrameGen);
        Assert.True(state.IsOpticalFlow);
        Assert.Equal(3, state.FrameGenMultiplier);
        Assert.True(state.SecondPassDetailEnabled);
        Assert.Equal(2, state.CompareMode);

        // The reverse case: a plan without frame generation turns it off even though the previous
        // state had it on.
        var noFrameGen = VideoEnhancementControls.BuildSmartUserState(plan with { FrameGen = false }, previous with { FrameGen = true });
        Assert.False(noFrameGen.FrameGen);
    }

    [Fact]
    public void Presets_WithoutTheEnhancementEntitlement_ChangeNoSettings()
    {
        // AppSettings.Instance is shared by the whole process, so both selections are snapshotted
        // for the finally block.
        var smartBefore = AppSettings.Instance.Get(SmartPresetKey, 0);
        var customBefore = AppSettings.Instance.Get<string?>(VideoEnhancementControls.ActiveCustomPresetKey, null);
        try
        {
            // Everything below assumes the run has no enhancement entitlement.
            Assert.False(PreviewVideoEnhancement.IsEntitled);
            var stateBefore = PreviewVideoEnhancement.CurrentUserState;
            VideoEnhancementControls.ActiveSmartPreset = SmartPresetKind.Balanced;
            VideoEnhancementControls.ActiveCustomPresetName = "mine";

            // A refused smart preset keeps the earlier selection.
            VideoEnhancementControls.ApplySmartPreset(SmartPresetKind.MaxQuality, 60);
            Assert.Equal(SmartPresetKind.Balanced, VideoEnhancementControls.ActiveSmartPreset);
            Assert.Equal("mine", VideoEnhancementControls.ActiveCustomPresetName);

            // A refused built-in choice drops both labels but applies nothing.
            VideoEnhancementControls.ApplyPresetChoice(
                new VideoEnhancementControls.PresetChoice(PreviewVideoEnhancement.PresetKind.StreamClean, null));
            // Unlike the refused smart preset, the built-in choice clears both labels, yet the
            // user state stays equal to the snapshot.
            Assert.Equal(SmartPresetKind.None, VideoEnhancementControls.ActiveSmartPreset);
            Assert.Null(VideoEnhancementControls.ActiveCustomPresetName);
            Assert.Equal(stateBefore, PreviewVideoEnhancement.CurrentUserState);
        }
        finally
        {
            AppSettings.Instance.Set(SmartPresetKey, smartBefore);
            AppSettings.Instance.Set(VideoEnhancementControls.ActiveCustomPresetKey, customBefore ?? string.Empty);
        }
    }

    [Fact]
    public void MutateZone_EditsOnlyTheActiveZone()
    {
        // Two extra zones beside the main zone; MutateZone addresses the main zone as index 0 and
        // extra zone k as index k+1.
        var state = new EnhancementUserState().WithExtraZones(new[]
        {
            new ExclusionZoneSpec(0.1f, 0.1f, 0.2f, 0.2f, 0, 0.012f),
            new ExclusionZoneSpec(0.5f, 0.5f, 0.2f, 0.2f, 0, 0.012f),
        });

        // Index 2 edits only the second extra zone: zone0Shape is not applied, so Zone0Shape stays
        // 0, and the first extra zone and the edited zone's position are unchanged.
        var second = MutateZone(state, 2, z => z with { Shape = 1 }, zone0Shape: 1);
        Assert.Equal(0, second.Zone0Shape);
        Assert.Equal(0, second.ExtraZones()[0].Shape);
        Assert.Equal(1, second.ExtraZones()[1].Shape);
        Assert.Equal(0.5f, second.ExtraZones()[1].X);

        // Index 0 goes to the main zone through zone0Feather; the extra-zone list comes back
        // equal.
        var main = MutateZone(state, 0, z => z with { Feather = 0.04f }, zone0Feather: 0.04f);
        Assert.Equal(0.04f, main.Zone0Feather);
        Assert.Equal(state.ExtraZones(), main.ExtraZones());

        // An index past the extra zones (one removed meanwhile) changes nothing.
        Assert.Same(state, MutateZone(state, 3, z => z with { Shape = 1 }, zone0Shape: 1));
    }

    [Fact]
    public void SliderAssist_SignedSlidersSnapAroundZeroAndShowResetPastHalfAStep()
    {
        // The picture sliders run -0.5..0.5 at 0.01 per percent; a drag snaps to 5 % steps.
        Assert.Equal(0.05, PercentSliderPolicy.Snap(0.03, -0.52, 0.5, 0.01, fine: false, anchor: 0));
        // With anchor 0 the grid is multiples of 0.05, so 0.03 rounds to 0.05 and -0.12 to -0.10.
        // Without the anchor the grid is -0.52 + k·0.05, and 0.03 lies exactly on it at k = 11.
        Assert.Equal(-0.10, PercentSliderPolicy.Snap(-0.12, -0.52, 0.5, 0.01, fine: false, anchor: 0));
        // Without the anchor the steps count from the minimum instead.
        Assert.Equal(0.03, PercentSliderPolicy.Snap(0.03, -0.52, 0.5, 0.01, fine: false));

        // Reset shows once the value is more than half a 0.01 step (0.005) from the default 0:
        // 0.004 is within that, 0.006 is past it.
        Assert.False(PercentSliderPolicy.IsOffDefault(0.004, 0, 0.01));
        Assert.True(PercentSliderPolicy.IsOffDefault(0.006, 0, 0.01));
    }

    [Fact]
    public void ScreenshotFormatCombo_StoresTheFormatItNames_AndShowsTheStoredOneBack()
    {
        // The combo's items as VideoEnhancementControls.xaml holds them; OnScreenshotFormatChanged
        // sends the index to UpdateScreenshotFormat, RefreshOutputSection selects ScreenshotFormatIndex.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "src", "Controls", "VideoEnhancementControls.xaml"))) dir = dir.Parent;
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        var combo = XDocument.Load(Path.Combine(dir.FullName, "src", "Controls", "VideoEnhancementControls.xaml")).Descendants()
            .Single(e => (string?)e.Attribute(x + "Name") == "ScreenshotFormatCombo");
        var items = combo.Elements().Select(e => (string)e.Attribute("Content")!).ToArray();
        Assert.Equal(2, items.Length);

        // Built without its constructor, so only the loading flag and Settings set below hold
        // values.
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        typeof(MainViewModel).GetField("_isLoading", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(vm, true);
        typeof(MainViewModel).GetProperty(nameof(MainViewModel.Settings))!.SetValue(vm, new RecordingSettings());
        foreach (var format in new[] { ScreenshotFileFormat.PNG, ScreenshotFileFormat.JPEG })
        {
            // Each enum name must match an item's Content exactly, or IndexOf gives -1 and the
            // round trip fails.
            var index = Array.IndexOf(items, format.ToString());
            vm.UpdateScreenshotFormatCommand.Execute(index);
            Assert.Equal(format, vm.Settings.ScreenshotFormat);
            // Mapping the stored format back must give the same position, so storing and
            // redisplaying agree.
            Assert.Equal(index, VideoEnhancementControls.ScreenshotFormatIndex(vm.Settings.ScreenshotFormat));
        }
    }
}
