using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Controls;

// The sidebar's settings controls, followed from the items, Tags and labels SidebarPanel.Tree gives
// them (its item lists and chip rows), through the mapping their handlers apply, to the view
// model's stored setting, and back through the index the bindings select. The panel and the view
// model are made without their WinUI constructors; the recording view model is loading, so
// SaveSettings writes nothing to the shared settings file.
public sealed class SidebarSettingsTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    private static void Set(object target, string field, object? value) =>
        target.GetType().GetField(field, Private)!.SetValue(target, value);

    private static (SidebarPanel Panel, MainViewModel Vm) Sidebar(bool loading)
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        Set(vm, "_isLoading", loading);
        typeof(MainViewModel).GetProperty(nameof(MainViewModel.Settings))!.SetValue(vm, new RecordingSettings());
        Set(vm, "_instantReplay", RuntimeHelpers.GetUninitializedObject(typeof(InstantReplayService)));
        Set(vm, "_highlightDetection", RuntimeHelpers.GetUninitializedObject(typeof(HighlightDetectionService)));
        Set(vm, "_userDataState", new UserDataUiState());
        var panel = (SidebarPanel)RuntimeHelpers.GetUninitializedObject(typeof(SidebarPanel));
        panel.ViewModel = vm;
        LanguageState(panel) = new UserDataUiState();
        return (panel, vm);
    }

    // Reflection on SidebarPanel's fields would run its static constructor (WinUI brushes).
    [UnsafeAccessor(UnsafeAccessorKind.Field, Name = "_languageState")]
    private static extern ref UserDataUiState LanguageState(SidebarPanel panel);

    // Choosing each item in turn (the index its handler sends) stores the value its label names,
    // and the stored value selects that item again.
    private static void EachItem<T>(object[] items, Dictionary<object, T> names, Action<int> choose, Func<T> stored, Func<int> shown)
    {
        Assert.Equal(names.Count, items.Length);
        for (var i = items.Length - 1; i >= 0; i--)
        {
            choose(i);
            Assert.Equal(names[items[i]], stored());
            Assert.Equal(i, shown());
        }
    }

    [Fact]
    public void RecordingCombos_StoreTheSettingTheirItemNames_AndShowItBack()
    {
        var (panel, vm) = Sidebar(loading: true);
        var s = vm.Settings;

        EachItem(panel.CodecItems, new() { ["H.264"] = VideoCodec.H264, ["HEVC"] = VideoCodec.HEVC, ["AV1"] = VideoCodec.AV1 },
            i => vm.UpdateCodecCommand.Execute(i), () => s.Codec, () => panel.CodecIndex);
        EachItem(panel.ContainerItems, new() { ["MP4"] = ContainerFormat.MP4, ["MOV"] = ContainerFormat.MOV },
            i => vm.UpdateContainerCommand.Execute(i), () => s.Container, () => panel.ContainerIndex);
        EachItem(panel.RecordingResolutionItems,
            new() { [panel.RecordingResolutionNative] = 0, [panel.RecordingResolution1080P] = 1, [panel.RecordingResolution720P] = 2 },
            i => vm.UpdateRecordingResolutionCommand.Execute(i), () => s.ResolutionLimit, () => vm.RecordingResolutionIndex);
        EachItem(panel.MaxFpsItems, new() { [panel.FpsLimitFollowLabel] = 0d, ["COMBO_ITEM_LIMIT_60"] = 60d, ["COMBO_ITEM_LIMIT_30"] = 30d },
            i => vm.UpdateMaxRecordingFpsCommand.Execute(SidebarPanel.MaxFpsForIndex(i)), () => s.MaxFps, () => panel.MaxFpsIndex);
        EachItem(panel.RateControlItems,
            new() { ["COMBO_ITEM_VBR"] = VideoRateControl.VBR, ["COMBO_ITEM_CBR"] = VideoRateControl.CBR, ["COMBO_ITEM_QVBR"] = VideoRateControl.Quality },
            i => vm.UpdateRateControlCommand.Execute(i), () => s.RateControl, () => panel.RateControlIndex);
        EachItem(panel.BitrateItems,
            new() { [panel.QualityLow] = BitrateLevel.Low, [panel.QualityMid] = BitrateLevel.Medium, [panel.QualityHigh] = BitrateLevel.High },
            i => vm.UpdateBitrateCommand.Execute(i), () => s.Bitrate, () => panel.BitrateIndex);
        EachItem(panel.AudioBitrateItems,
            new() { ["COMBO_ITEM_128KBPS"] = 128, ["COMBO_ITEM_192KBPS"] = 192, ["COMBO_ITEM_256KBPS"] = 256, ["COMBO_ITEM_320KBPS"] = 320 },
            i => vm.UpdateAudioBitrateCommand.Execute(SidebarPanel.AudioBitrateForIndex(i)), () => s.AudioBitrateKbps, () => panel.AudioBitrateIndex);
    }

    [Fact]
    public void ReplayLengthAndHighlightChips_StoreWhatTheyName()
    {
        var (panel, vm) = Sidebar(loading: true);
        var replay = (InstantReplayService)typeof(MainViewModel).GetField("_instantReplay", Private)!.GetValue(vm)!;
        EachItem(panel.ReplayDurationItems,
            new() { [panel.Seconds15] = ReplayDuration.Seconds15, [panel.Seconds30] = ReplayDuration.Seconds30, [panel.Seconds60] = ReplayDuration.Seconds60 },
            i => vm.UpdateReplayDurationCommand.Execute(i), () => replay.Duration, () => vm.ReplayDurationIndex);

        // The chip handlers parse the Tag as a number and set it; each chip's Tag is the value of
        // the chip-colour property that lights it (ExtendChipBackground0 ...), and its label shows it.
        static int Parse((object Label, string Tag) chip) => int.Parse(chip.Tag, CultureInfo.InvariantCulture);
        Assert.Equal(new[] { 5, 10, 20, 30, 50 }, panel.HourlyLimitChips.Select(Parse));
        foreach (var chip in panel.HourlyLimitChips)
        {
            vm.HlHourlyLimitCount = Parse(chip);
            Assert.Equal(chip.Tag, chip.Label);
            Assert.Equal(Parse(chip), vm.HighlightDetection.HlHourlyLimitCount);
        }
        Assert.Equal(new[] { 0, 3, 5, 8, 10 }, panel.ExtendChips.Select(Parse));
        Assert.Equal(panel.ExtendOffText, panel.ExtendChips[0].Label);
        for (var i = panel.ExtendChips.Length - 1; i >= 0; i--)
        {
            vm.HlExtendSeconds = Parse(panel.ExtendChips[i]);
            Assert.Equal(i, vm.HlExtendSecondsIndex);
        }
        Assert.Equal(new[] { 30, 60, 120, 300 }, panel.CooldownChips.Select(Parse));
        foreach (var chip in panel.CooldownChips)
        {
            vm.HlCooldownSeconds = Parse(chip);
            Assert.Equal(Parse(chip), vm.HighlightDetection.CooldownSeconds);
        }

        // The slice presets carry the names HlAnalysisPreset takes.
        var before = HighlightDetectionService.CurrentAnalysisPreset;
        try
        {
            Assert.Equal(new object[] { panel.SlicePresetFewLabel, panel.SlicePresetBalancedLabel, panel.SlicePresetManyLabel },
                panel.SlicePresetChips.Select(chip => chip.Label));
            foreach (var chip in panel.SlicePresetChips)
            {
                vm.HlAnalysisPreset = chip.Tag;
                Assert.Equal(chip.Tag, vm.HlAnalysisPreset);
            }
        }
        finally { HighlightDetectionService.CurrentAnalysisPreset = before; }
    }

    [Fact]
    public void PictureChipsAndLutPresets_CarryWhatTheirHandlersRead()
    {
        var (panel, _) = Sidebar(loading: true);

        // OnFilterPresetClick hands the Tag to SelectFilterCommand as the preset's index.
        for (var i = 0; i < panel.FilterChips.Length; i++)
            Assert.Equal(FilterPreset.Presets[int.Parse(panel.FilterChips[i].Tag, CultureInfo.InvariantCulture)].DisplayName, panel.FilterChips[i].Label);

        // OnLutStrengthPresetChanged reads the Tag as a percentage with the invariant culture;
        // the presets rise from soft to bold within the strength's 0-100 range.
        var strengths = panel.LutStrengthPresets.Select(p => double.Parse(p.Tag, NumberStyles.Number, CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(new object[] { panel.LutStrengthSoftLabel, panel.LutStrengthBalancedLabel, panel.LutStrengthBoldLabel },
            panel.LutStrengthPresets.Select(p => p.Label));
        Assert.Equal(strengths.Order(), strengths);
        Assert.All(strengths, s => Assert.InRange(s, 0, 100));
        Assert.Equal(LutContractGenerated.BuiltinLooks[0].DefaultStrength * 100, strengths[1], 3);
    }

    [Fact]
    public void Preferences_StoreTheChoiceTheirItemNames_AndShowItBack()
    {
        var (panel, vm) = Sidebar(loading: false);
        var settings = AppSettings.Instance;
        var state = new UserDataUiState();
        KeepingSettings(["PreferredAppearance", "PreferredHudDensity", "PreferredTimeFormat", "media.organizeByDate.v1", "update.autoCheck"], () =>
        {
            EachItem(panel.AppearanceItems,
                new() { [panel.AppearanceSystemLabel] = "system", [panel.AppearanceLightLabel] = "light", [panel.AppearanceDarkLabel] = "dark" },
                i => vm.ChooseUserDataAppearanceAsync(UserDataAppearancePreference.Intent(state, SidebarPanel.AppearanceForIndex(i))!),
                () => settings.Get("PreferredAppearance", ""), () => panel.SelectedAppearanceIndex);
            EachItem(panel.HudDensityItems,
                new() { [panel.HudDensityCompactLabel] = "compact", [panel.HudDensityComfortableLabel] = "comfortable" },
                i => vm.ChooseUserDataHudDensityAsync(UserDataHudDensityPreference.Intent(state, SidebarPanel.HudDensityForIndex(i))!),
                () => settings.Get("PreferredHudDensity", ""), () => panel.SelectedHudDensityIndex);
            EachItem(panel.TimeFormatItems,
                new() { [panel.TimeFormat12Label] = "12h", [panel.TimeFormat24Label] = "24h", [panel.FollowSystemLanguageLabel] = "system" },
                i => vm.ChooseUserDataTimeFormatAsync(UserDataTimeFormatPreference.Intent(state, SidebarPanel.TimeFormatForIndex(i))!),
                () => settings.Get("PreferredTimeFormat", ""), () => panel.SelectedTimeFormatIndex);

            // The language handler indexes UserDataLanguagePreference.Codes; the view model shows a
            // stored code at its PickerIndex. "Follow system" is the item at the "system" code.
            var languages = panel.LanguageItems;
            Assert.Equal(UserDataLanguagePreference.Codes.Count, languages.Length);
            for (var i = 0; i < languages.Length; i++)
            {
                var code = UserDataLanguagePreference.Codes[i];
                Assert.Equal(code == "system" ? panel.FollowSystemLanguageLabel : new CultureInfo(code).NativeName, languages[i]);
                Assert.Equal(new UserDataLanguageIntent.Device(code), UserDataLanguagePreference.Intent(state, code));
                Assert.Equal(i, UserDataLanguagePreference.PickerIndex(code));
            }

            // The two switches the x:Bind slots 51 and 26 fill write the view model's settings.
            vm.OrganizeMediaByDate = true;
            Assert.True(vm.Settings.OrganizeMediaByDate);
            Assert.True(settings.Get("media.organizeByDate.v1", false));
            vm.IsAutomaticUpdateCheckEnabled = true;
            Assert.True(settings.Get("update.autoCheck", false));
        });
    }

    // Runs a test that writes the shared settings, and puts the keys back as they were.
    private static void KeepingSettings(string[] keys, Action body)
    {
        var settings = AppSettings.Instance;
        var before = keys.ToDictionary(k => k, k => settings.Get<System.Text.Json.Nodes.JsonNode?>(k, null)?.ToJsonString());
        try { body(); }
        finally
        {
            foreach (var (k, v) in before)
            {
                if (v is null) settings.Remove(k);
                else settings.Set(k, System.Text.Json.Nodes.JsonNode.Parse(v));
            }
        }
    }

    [Fact]
    public void SensitivitySliders_StoreTheValueTheyShow_AndShowTheStoredOne()
    {
        // Their handlers store the slider's value as a float, which the detector keeps within 0..1;
        // slots 107 and 110 show VisualSensitivityValue and AudioSensitivityValue. Each end and the
        // first step of the range SidebarPanel.Tree gives the slider comes back as it was moved to.
        var (panel, vm) = Sidebar(loading: true);
        var detection = vm.HighlightDetection;
        foreach (var ((min, max, step), store, shown) in new ((double, double, double), Action<float>, Func<double>)[]
        {
            (panel.VisualSensitivityRange, v => detection.VisualSensitivity = v, () => panel.VisualSensitivityValue),
            (panel.AudioSensitivityRange, v => detection.AudioSensitivity = v, () => panel.AudioSensitivityValue),
        })
        {
            foreach (var value in new[] { min, min + step, max })
            {
                store((float)value);
                Assert.Equal(value, shown(), 1e-6);
            }
        }
    }

    [Fact]
    public void SavedPreset_IsARowWhoseLoadAppliesIt_AndWhoseDeleteRemovesIt()
    {
        var (panel, vm) = Sidebar(loading: true);
        var detection = vm.HighlightDetection;
        typeof(HighlightDetectionService).GetField("<SavedPresets>k__BackingField", Private)!.SetValue(detection, new List<SensitivityPreset>());
        KeepingSettings(["SensitivityPresets"], () =>
        {
            Assert.Equal(Microsoft.UI.Xaml.Visibility.Visible, panel.HasNoPresets);
            detection.VisualSensitivity = 0.05f;
            detection.SavePreset("night");

            // Slot 85 hands the repeater PresetList: one row, whose Load and Delete carry its name.
            var row = Assert.Single(panel.PresetList);
            Assert.Equal(Microsoft.UI.Xaml.Visibility.Collapsed, panel.HasNoPresets);

            // OnLoadPresetClick applies the preset its Tag names.
            detection.VisualSensitivity = 0.12f;
            detection.LoadPreset(detection.SavedPresets.First(p => p.Name == row));
            Assert.Equal(0.05, panel.VisualSensitivityValue, 1e-6);

            // OnDeletePresetClick removes it; a second Delete of the name finds nothing and changes nothing.
            detection.DeletePreset(row);
            detection.DeletePreset(row);
            Assert.Empty(panel.PresetList);
            Assert.Equal(Microsoft.UI.Xaml.Visibility.Visible, panel.HasNoPresets);
        });
    }

    [Fact]
    public void DetectionAndBeautySwitches_AndFilePrefix_StoreTheirSetting_AndShowIt()
    {
        var (_, vm) = Sidebar(loading: true);
        Set(vm, "_captureService", RuntimeHelpers.GetUninitializedObject(typeof(CaptureService)));
        Set(vm, "_beautyRecipe", new PortraitBeautyRecipeV2());
        Set(vm, "_entitlementStore", new SelvoNor.Entitlement.EntitlementStore(
            SelvoNor.Entitlement.CommercialEntitlementConfiguration.FromAssembly(typeof(MainViewModel).Assembly)));
        var detection = vm.HighlightDetection;

        // The two-way writers of slots 113-116 and 81 set these; the detector takes each, and the
        // slot's IsOn shows the view model's value.
        foreach (var (write, shown, detector) in new (Action<bool>, Func<bool>, Func<bool>)[]
        {
            (v => vm.HlAutoSave = v, () => vm.HlAutoSave, () => detection.HlAutoSave),
            (v => vm.HlOcrEnabled = v, () => vm.HlOcrEnabled, () => detection.HlOcrEnabled),
            (v => vm.HlAudioEnabled = v, () => vm.HlAudioEnabled, () => detection.AudioDetectionEnabled),
            (v => vm.HlVisualEnabled = v, () => vm.HlVisualEnabled, () => detection.VisualDetectionEnabled),
            (v => vm.IsHlHourlyLimitEnabled = v, () => vm.IsHlHourlyLimitEnabled, () => detection.HlHourlyLimitEnabled),
        })
        {
            foreach (var value in new[] { true, false })
            {
                write(value);
                Assert.Equal(value, shown());
                Assert.Equal(value, detector());
            }
        }

        // Slot 263 writes the prefix into the recording settings the file names are made from.
        vm.Settings.FilePrefix = "clip";
        Assert.StartsWith("clip-Capture-", FileNamingHelper.GenerateRecordingFileName("Capture", vm.Settings));

        KeepingSettings(["portraitBeauty.recipe.v2", "portraitBeauty.preset.v2", "portraitBeauty.strength.v1", "portraitBeauty.enabled.v1"], () =>
        {
            // The beauty sliders' writers (235-243) store the recipe, and 212-220 show it back,
            // warmth and contrast down to -100.
            vm.BeautyWarmth = -100;
            vm.BeautyContrast = -40;
            vm.BeautyStrength = 50;
            Assert.Equal(-1f, AppSettings.Instance.Get<PortraitBeautyRecipeV2>("portraitBeauty.recipe.v2", null)!.Warmth);
            Assert.Equal((-100d, -40d, 50d), (vm.BeautyWarmth, vm.BeautyContrast, Math.Round(vm.BeautyStrength, 3)));

            // OnBeautyToggled asks for beauty; without the membership the switch stays off.
            vm.SetBeautyEnabled(true);
            Assert.False(vm.IsBeautyEnabled);
        });
    }

    [Fact]
    public void CumulativeTime_CountsDaysIntoTheHours()
    {
        var (panel, vm) = Sidebar(loading: true);
        var timer = RuntimeHelpers.GetUninitializedObject(typeof(GameTimerService));
        Set(timer, "_session", new System.Diagnostics.Stopwatch());
        Set(timer, "_cumulative", new TimeSpan(1, 1, 3, 7));
        Set(vm, "_gameTimer", timer);
        Assert.Equal("25:03:07", panel.CumulativeTimeText);
    }
}
