using SelvoNor.CoreLogic;

namespace ElreRio.Tests.Color;

// The Pro Color studio keeps its grading and its named recipes in two settings (the keys the
// control reads on load and writes on every edit) and bakes the curves for the GPU push.
public sealed class ProColorRecipeTests
{
    [Fact]
    public void Recipe_SavedUnderAName_ComesBackFromTheSettingsTextAndOverwritesByName()
    {
        var warm = ProColorGradingState.Default with
        {
            Light = ProColorLightSection.Default with { Exposure = 0.5, Contrast = 20 },
            Color = ProColorColorSection.Default with { Temperature = 15 },
        };
        var list = ProColorPresetStore.SavePreset(Array.Empty<ProColorPreset>(), " Warm ", warm, 1, out var saved);

        var reloaded = ProColorPresetStore.ParseList(ProColorPresetStore.SerializeList(list));
        Assert.Equal("Warm", Assert.Single(reloaded).Name);
        Assert.Equal(warm.Light, reloaded[0].State.Light);
        Assert.Equal(warm.Color, reloaded[0].State.Color);

        // Saving again under the same name (any case) replaces that recipe and keeps its id.
        var cooler = warm with { Color = warm.Color with { Temperature = -10 } };
        var updated = ProColorPresetStore.SavePreset(reloaded, "warm", cooler, 2, out var again);
        Assert.Equal(saved.Id, Assert.Single(updated).Id);
        Assert.Equal(-10, again.State.Color.Temperature);
        Assert.Equal(cooler.Color, ProColorGradingState.FromJson(cooler.ToJson()).Color);
    }

    [Fact]
    public void Load_ClampsStoredValuesAndFallsBackOnBrokenText()
    {
        var wild = ProColorGradingState.Default with { Light = ProColorLightSection.Default with { Exposure = 9, Contrast = -500 } };

        var loaded = ProColorGradingState.FromJson(wild.ToJson());

        Assert.Equal(2, loaded.Light.Exposure);
        Assert.Equal(-100, loaded.Light.Contrast);
        Assert.Same(ProColorGradingState.Default, ProColorGradingState.FromJson("{not json"));
        Assert.Empty(ProColorPresetStore.ParseList("[{\"Id\":\"\",\"Name\":\"x\"}]"));
    }

    [Fact]
    public void Curves_DefaultBakesToIdentityForTheGpu()
    {
        var lut = ProColorCurveSpline.Bake256RgbaLut(ProColorCurvesSection.Default);

        Assert.Equal(256 * 4, lut.Length);
        for (var i = 0; i < 256; i += 51)
            for (var channel = 0; channel < 4; channel++)
                Assert.Equal(i / 255f, lut[i * 4 + channel], 3);
    }
}
