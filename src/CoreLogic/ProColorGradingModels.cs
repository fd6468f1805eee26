/*
 * Immutable records hold the settings for four color-grading sections: a per-hue-band HSL mixer,
 * shadow/midtone/highlight color wheels, red/green/blue calibration and effects. Each record has a
 * Default instance and a Sanitize method that returns a copy with each numeric value passed to
 * ProColorMath with its allowed range and a fallback of 0. Each also has an IsIdentity check that
 * treats values within 0.001 of zero as unset. A section whose Enabled flag is false counts as
 * identity whatever its values.
 */
namespace SelvoNor.CoreLogic;

public sealed record HueBandHsl(double Hue, double Saturation, double Luminance)
{
    public static HueBandHsl Zero { get; } = new(0, 0, 0);
    public HueBandHsl Sanitize() => new(
        ProColorMath.ClampFinite(Hue, -100, 100, 0),
        ProColorMath.ClampFinite(Saturation, -100, 100, 0),
        ProColorMath.ClampFinite(Luminance, -100, 100, 0));
    /// <summary>
    /// The 0.001 tolerance lets tiny floating-point leftovers, such as 0.0004, still count as no
    /// adjustment.
    /// </summary>
    public bool IsIdentity => Math.Abs(Hue) < .001 && Math.Abs(Saturation) < .001 && Math.Abs(Luminance) < .001;
}

public sealed record ProColorMixerSection
{
    public const int BandCount = 8;
    public static ProColorMixerSection Default { get; } = new();
    public bool Enabled { get; init; } = true;
    /// <summary>
    /// The init accessor accepts any list, including null or one shorter than BandCount, so every
    /// reader below guards against both.
    /// </summary>
    public IReadOnlyList<HueBandHsl> Bands { get; init; } = CreateDefaultBands();
    public static IReadOnlyList<HueBandHsl> CreateDefaultBands() => Enumerable.Repeat(HueBandHsl.Zero, BandCount).ToArray();
    public HueBandHsl GetBand(ProColorHueBand band)
    {
        // The cast value is clamped, so an out-of-range band such as (ProColorHueBand)12 reads
        // index 7 and -1 reads index 0. A missing entry reads as Zero.
        int index = Math.Clamp((int)band, 0, 7);
        return Bands is not null && index < Bands.Count ? Bands[index] : HueBandHsl.Zero;
    }
    public ProColorMixerSection WithBand(ProColorHueBand band, HueBandHsl value)
    {
        var arr = new HueBandHsl[BandCount];
        // The result always has exactly BandCount entries: existing bands are sanitized, and
        // missing ones are filled with Zero before the chosen slot is replaced.
        for (int i = 0; i < BandCount; i++) arr[i] = Bands is not null && i < Bands.Count ? Bands[i].Sanitize() : HueBandHsl.Zero;
        arr[Math.Clamp((int)band, 0, 7)] = value.Sanitize();
        return this with { Bands = arr };
    }
    public ProColorMixerSection Sanitize()
    {
        var arr = new HueBandHsl[BandCount];
        for (int i = 0; i < BandCount; i++) arr[i] = Bands is not null && i < Bands.Count ? Bands[i].Sanitize() : HueBandHsl.Zero;
        return this with { Bands = arr };
    }
    /// <summary>
    /// With null Bands the ?. yields null, which is not false, so a null list counts as identity,
    /// like an all-zero list.
    /// </summary>
    public bool IsIdentity => !Enabled || Bands?.All(b => b.IsIdentity) != false;
}

public sealed record ColorWheelGrade(double Hue, double Saturation, double Luminance)
{
    public static ColorWheelGrade Default { get; } = new(0, 0, 0);
    /// <summary>
    /// Hue is wrapped onto the circle rather than clamped, while saturation allows only 0 to 100.
    /// </summary>
    public ColorWheelGrade Sanitize() => new(
        ProColorMath.WrapHue360(Hue),
        ProColorMath.ClampFinite(Saturation, 0, 100, 0),
        ProColorMath.ClampFinite(Luminance, -100, 100, 0));
    /// <summary>
    /// Hue is not checked, so a wheel with only a hue set still counts as identity.
    /// </summary>
    public bool IsIdentity => Math.Abs(Saturation) < .001 && Math.Abs(Luminance) < .001;
}

public sealed record ProColorWheelSection
{
    public static ProColorWheelSection Default { get; } = new();
    public bool Enabled { get; init; } = true;
    public ColorWheelGrade Shadows { get; init; } = ColorWheelGrade.Default;
    public ColorWheelGrade Midtones { get; init; } = ColorWheelGrade.Default;
    public ColorWheelGrade Highlights { get; init; } = ColorWheelGrade.Default;
    public double Balance { get; init; }
    /// <summary>
    /// Balance is range-checked here, but it is not part of any single wheel.
    /// </summary>
    public ProColorWheelSection Sanitize() => this with { Shadows = Shadows.Sanitize(), Midtones = Midtones.Sanitize(), Highlights = Highlights.Sanitize(), Balance = ProColorMath.ClampFinite(Balance, -100, 100, 0) };
    public bool IsIdentity => !Enabled || (Shadows.IsIdentity && Midtones.IsIdentity && Highlights.IsIdentity && Math.Abs(Balance) < .001);
}

public sealed record ProColorCalibrationSection
{
    public static ProColorCalibrationSection Default { get; } = new();
    public bool Enabled { get; init; } = true;
    public double RedHue { get; init; }
    public double RedSaturation { get; init; }
    public double GreenHue { get; init; }
    public double GreenSaturation { get; init; }
    public double BlueHue { get; init; }
    public double BlueSaturation { get; init; }
    public ProColorCalibrationSection Sanitize() => this with { RedHue = ProColorMath.ClampFinite(RedHue, -100, 100, 0), RedSaturation = ProColorMath.ClampFinite(RedSaturation, -100, 100, 0), GreenHue = ProColorMath.ClampFinite(GreenHue, -100, 100, 0), GreenSaturation = ProColorMath.ClampFinite(GreenSaturation, -100, 100, 0), BlueHue = ProColorMath.ClampFinite(BlueHue, -100, 100, 0), BlueSaturation = ProColorMath.ClampFinite(BlueSaturation, -100, 100, 0) };
    public bool IsIdentity => !Enabled || (Math.Abs(RedHue) < .001 && Math.Abs(RedSaturation) < .001 && Math.Abs(GreenHue) < .001 && Math.Abs(GreenSaturation) < .001 && Math.Abs(BlueHue) < .001 && Math.Abs(BlueSaturation) < .001);
}

public sealed record ProColorEffectsSection
{
    public static ProColorEffectsSection Default { get; } = new();
    public bool Enabled { get; init; } = true;
    public double Dehaze { get; init; }
    public double Vignette { get; init; }
    public double Grain { get; init; }
    /// <summary>
    /// Grain is limited to 0 to 100, while Dehaze and Vignette also allow negative values down to
    /// -100.
    /// </summary>
    public ProColorEffectsSection Sanitize() => this with { Dehaze = ProColorMath.ClampFinite(Dehaze, -100, 100, 0), Vignette = ProColorMath.ClampFinite(Vignette, -100, 100, 0), Grain = ProColorMath.ClampFinite(Grain, 0, 100, 0) };
    public bool IsIdentity => !Enabled || (Math.Abs(Dehaze) < .001 && Math.Abs(Vignette) < .001 && Math.Abs(Grain) < .001);
}
