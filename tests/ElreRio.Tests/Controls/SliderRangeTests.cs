using System.Globalization;
using System.Xml.Linq;
using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Controls;

// The sliders' ranges in the XAML the controls load, against the ranges the code they feed keeps.
public sealed class SliderRangeTests
{
    private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    // The XAML as the app ships it (Controls/ beside the assembly); the source copy when the run has no content.
    private static (double Min, double Max) Range(string file, string slider)
    {
        var path = Path.Combine(AppContext.BaseDirectory, "Controls", file);
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(path) && dir != null; dir = dir.Parent)
            path = Path.Combine(dir.FullName, "src", "Controls", file);
        var element = XDocument.Load(path).Descendants()
            .Single(e => e.Name.LocalName == "Slider" && (string?)e.Attribute(Xaml + "Name") == slider);
        return (double.Parse((string)element.Attribute("Minimum")!, CultureInfo.InvariantCulture),
            double.Parse((string)element.Attribute("Maximum")!, CultureInfo.InvariantCulture));
    }

    private static readonly (string Slider, Func<EnhancementUserState, float, EnhancementUserState> Set, Func<EnhancementUserState, float> Get)[] EnhancementSliders =
    {
        ("DenoiseSlider", (s, v) => s with { CleanDenoise = v }, s => s.CleanDenoise),
        ("DebandSlider", (s, v) => s with { CleanDeband = v }, s => s.CleanDeband),
        ("CleanLayer1Slider", (s, v) => s with { CleanLayer0Weight = v }, s => s.CleanLayer0Weight),
        ("CleanLayer2Slider", (s, v) => s with { CleanLayer1Weight = v }, s => s.CleanLayer1Weight),
        ("CleanLayer3Slider", (s, v) => s with { CleanLayer2Weight = v }, s => s.CleanLayer2Weight),
        ("SharpnessSlider", (s, v) => s with { DetailSharpness = v }, s => s.DetailSharpness),
        ("AntiRingingSlider", (s, v) => s with { DetailAntiRinging = v }, s => s.DetailAntiRinging),
        ("SecondSharpnessSlider", (s, v) => s with { SecondPassSharpness = v }, s => s.SecondPassSharpness),
        ("SecondAntiRingingSlider", (s, v) => s with { SecondPassAntiRinging = v }, s => s.SecondPassAntiRinging),
        ("HudProtectSlider", (s, v) => s with { HudTextProtection = v }, s => s.HudTextProtection),
        ("SkinProtectSlider", (s, v) => s with { SkinProtection = v }, s => s.SkinProtection),
        ("PictureAutoAmountSlider", (s, v) => s with { PictureAutoAmount = v }, s => s.PictureAutoAmount),
        ("ShadowLiftSlider", (s, v) => s with { ShadowLift = v }, s => s.ShadowLift),
        ("HighlightProtectSlider", (s, v) => s with { HighlightProtect = v }, s => s.HighlightProtect),
        ("ClaritySlider", (s, v) => s with { Clarity = v }, s => s.Clarity),
        ("VibranceSlider", (s, v) => s with { Vibrance = v }, s => s.Vibrance),
        ("ChromaKeepSlider", (s, v) => s with { ChromaKeep = v }, s => s.ChromaKeep),
        ("HueShiftSlider", (s, v) => s with { HueShift = v }, s => s.HueShift),
        ("NeutralBalanceSlider", (s, v) => s with { NeutralBalance = v }, s => s.NeutralBalance),
        ("LumaKeepSlider", (s, v) => s with { LumaKeep = v }, s => s.LumaKeep),
        ("LocalCompressionSlider", (s, v) => s with { LocalCompression = v }, s => s.LocalCompression),
        ("TemporalStabilitySlider", (s, v) => s with { TemporalStability = v }, s => s.TemporalStability),
        ("MasterStrengthSlider", (s, v) => s with { StrengthMix = v }, s => s.StrengthMix),
    };

    [Fact]
    public void Sliders_RunOnTheScaleTheirHandlersAndStateRead()
    {
        // Each handler clamps to the range the state keeps (Sanitized), so both ends of the slider
        // must be values the state holds as they are: an end past it would be a stretch of dead travel.
        foreach (var (slider, set, get) in EnhancementSliders)
        {
            var (min, max) = Range("VideoEnhancementControls.xaml", slider);
            foreach (var end in new[] { (float)min, (float)max })
                Assert.True(end == get(set(new EnhancementUserState(), end).Sanitized()), $"{slider} ends at {end}");
        }

        // The split handler holds the divider to 10–90% of a 0–1 slider.
        Assert.Equal((0d, 1d), Range("VideoEnhancementControls.xaml", "SplitPositionSlider"));

        // The look strength is a percent, 0–100.
        var look = Range("VideoEnhancementControls.xaml", "LutStrengthSlider");
        Assert.Equal((int)look.Min, LutQuickPickPolicy.StrengthPercent(look.Min));
        Assert.Equal((int)look.Max, LutQuickPickPolicy.StrengthPercent(look.Max));

        // Exposure is kept in EV, -2..+2.
        var exposure = Range("ProColorStudioControl.xaml", "ExposureSlider");
        foreach (var end in new[] { exposure.Min, exposure.Max })
            Assert.Equal(end, new ProColorLightSection { Exposure = end }.Sanitize().Exposure);
    }
}
