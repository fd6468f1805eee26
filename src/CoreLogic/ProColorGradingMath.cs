/*
 * Immutable settings records for the light, color and curves grading sections, each built with
 * init-only properties and changed only by copying through `with`. Each section's Sanitize returns
 * a copy whose numeric values pass through ProColorMath.ClampFinite with the section's range, and
 * the curves section also runs every point list through ProColorCurveSpline.SanitizeControlPoints.
 * IsIdentity reports whether a section is disabled or all its values sit within a small tolerance
 * of neutral.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// The default curves use 0..1 on both axes, from (0,0) to (1,1).
/// </summary>
public sealed record CurveControlPoint(double X, double Y);

public sealed record ProColorLightSection
{
    public bool Enabled { get; init; } = true;

    /// <summary>EV, -2.0 .. +2.0.</summary>
    public double Exposure { get; init; } = 0;

    /// <summary>-100 .. 100.</summary>
    public double Contrast { get; init; } = 0;

    public double Highlights { get; init; } = 0;
    public double Shadows { get; init; } = 0;
    public double Whites { get; init; } = 0;
    public double Blacks { get; init; } = 0;

    /// <summary>
    /// Enabled is carried over unchanged. Exposure is clamped to ±2 and every other slider to ±100,
    /// each with 0 passed as the last argument.
    /// </summary>
    public ProColorLightSection Sanitize() => this with
    {
        Exposure = ProColorMath.ClampFinite(Exposure, -2d, 2d, 0),
        Contrast = ProColorMath.ClampFinite(Contrast, -100d, 100d, 0),
        Highlights = ProColorMath.ClampFinite(Highlights, -100d, 100d, 0),
        Shadows = ProColorMath.ClampFinite(Shadows, -100d, 100d, 0),
        Whites = ProColorMath.ClampFinite(Whites, -100d, 100d, 0),
        Blacks = ProColorMath.ClampFinite(Blacks, -100d, 100d, 0),
    };

    /// <summary>
    /// A disabled section counts as identity whatever its values. Exposure uses a tighter tolerance
    /// than the rest: Exposure 0.0005 is not identity, while Contrast 0.0005 is.
    /// </summary>
    public bool IsIdentity =>
        !Enabled
        || (Math.Abs(Exposure) < 0.0001
            && Math.Abs(Contrast) < 0.001
            && Math.Abs(Highlights) < 0.001
            && Math.Abs(Shadows) < 0.001
            && Math.Abs(Whites) < 0.001
            && Math.Abs(Blacks) < 0.001);

    /// <summary>
    /// The shared instance has init-only properties, so callers derive changed copies with `with`
    /// instead of altering it.
    /// </summary>
    public static ProColorLightSection Default { get; } = new();
}

public sealed record ProColorColorSection
{
    public bool Enabled { get; init; } = true;

    public double Temperature { get; init; } = 0;
    public double Tint { get; init; } = 0;

    public double Vibrance { get; init; } = 0;
    public double Saturation { get; init; } = 0;

    public ProColorColorSection Sanitize() => this with
    {
        Temperature = ProColorMath.ClampFinite(Temperature, -100d, 100d, 0),
        Tint = ProColorMath.ClampFinite(Tint, -100d, 100d, 0),
        Vibrance = ProColorMath.ClampFinite(Vibrance, -100d, 100d, 0),
        Saturation = ProColorMath.ClampFinite(Saturation, -100d, 100d, 0),
    };

    public bool IsIdentity =>
        !Enabled
        || (Math.Abs(Temperature) < 0.001
            && Math.Abs(Tint) < 0.001
            && Math.Abs(Vibrance) < 0.001
            && Math.Abs(Saturation) < 0.001);

    public static ProColorColorSection Default { get; } = new();
}

public sealed record ProColorCurvesSection
{
    public const int MaxControlPoints = 8;

    public bool Enabled { get; init; } = true;

    public ProColorCurveMode Mode { get; init; } = ProColorCurveMode.Parametric;

    // Parametric (4-zone): -100 .. +100
    public double ParamHighlights { get; init; } = 0;
    public double ParamLights { get; init; } = 0;
    public double ParamDarks { get; init; } = 0;
    public double ParamShadows { get; init; } = 0;

    // Point curve channels.
    public IReadOnlyList<CurveControlPoint> RgbPoints { get; init; } = DefaultCurvePoints();
    public IReadOnlyList<CurveControlPoint> RedPoints { get; init; } = DefaultCurvePoints();
    public IReadOnlyList<CurveControlPoint> GreenPoints { get; init; } = DefaultCurvePoints();
    public IReadOnlyList<CurveControlPoint> BluePoints { get; init; } = DefaultCurvePoints();

    /// <summary>
    /// Each call builds a new two-point diagonal list, so channels never share one list instance.
    /// </summary>
    public static IReadOnlyList<CurveControlPoint> DefaultCurvePoints() =>
    [
        new(0, 0),
        new(1, 1),
    ];

    /// <summary>
    /// Any channel other than Red, Green or Blue falls through to RgbPoints.
    /// </summary>
    public IReadOnlyList<CurveControlPoint> GetChannelPoints(ProColorCurveChannel channel) =>
        channel switch
        {
            ProColorCurveChannel.Red => RedPoints,
            ProColorCurveChannel.Green => GreenPoints,
            ProColorCurveChannel.Blue => BluePoints,
            _ => RgbPoints,
        };

    public ProColorCurvesSection WithChannelPoints(
        ProColorCurveChannel channel,
        IReadOnlyList<CurveControlPoint> points)
    {
        // Points set through this method are sanitized before storing. The init setters do no
        // checking, so lists given in an object initializer stay raw until Sanitize runs.
        var sanitized = ProColorCurveSpline.SanitizeControlPoints(points);
        return channel switch
        {
            ProColorCurveChannel.Red => this with { RedPoints = sanitized },
            ProColorCurveChannel.Green => this with { GreenPoints = sanitized },
            ProColorCurveChannel.Blue => this with { BluePoints = sanitized },
            _ => this with { RgbPoints = sanitized },
        };
    }

    /// <summary>
    /// The reset goes through the same sanitizing path as any other edit.
    /// </summary>
    public ProColorCurvesSection ResetChannel(ProColorCurveChannel channel) =>
        WithChannelPoints(channel, DefaultCurvePoints());

    /// <summary>
    /// Mode and Enabled are copied unchanged. Only the sliders and point lists are sanitized.
    /// </summary>
    public ProColorCurvesSection Sanitize() => this with
    {
        ParamHighlights = ProColorMath.ClampFinite(ParamHighlights, -100d, 100d, 0),
        ParamLights = ProColorMath.ClampFinite(ParamLights, -100d, 100d, 0),
        ParamDarks = ProColorMath.ClampFinite(ParamDarks, -100d, 100d, 0),
        ParamShadows = ProColorMath.ClampFinite(ParamShadows, -100d, 100d, 0),
        RgbPoints = ProColorCurveSpline.SanitizeControlPoints(RgbPoints),
        RedPoints = ProColorCurveSpline.SanitizeControlPoints(RedPoints),
        GreenPoints = ProColorCurveSpline.SanitizeControlPoints(GreenPoints),
        BluePoints = ProColorCurveSpline.SanitizeControlPoints(BluePoints),
    };

    public bool IsIdentity
    {
        get
        {
            if (!Enabled)
            {
                return true;
            }

            // The parametric sliders are checked whatever Mode is set, so a nonzero ParamDarks
            // makes the section non-identity even in point mode.
            if (Math.Abs(ParamHighlights) >= 0.001
                || Math.Abs(ParamLights) >= 0.001
                || Math.Abs(ParamDarks) >= 0.001
                || Math.Abs(ParamShadows) >= 0.001)
            {
                return false;
            }

            return IsLinearCurve(RgbPoints)
                && IsLinearCurve(RedPoints)
                && IsLinearCurve(GreenPoints)
                && IsLinearCurve(BluePoints);
        }
    }

    /// <summary>
    /// Null or empty lists count as linear. Otherwise every point must lie on the diagonal within
    /// 0.001. For example, [(0,0),(0.5,0.5),(1,1)] passes, while (0.5,0.6) or a raised endpoint
    /// (0,0.2) fails.
    /// </summary>
    private static bool IsLinearCurve(IReadOnlyList<CurveControlPoint>? pts)
    {
        if (pts is null || pts.Count == 0)
        {
            return true;
        }

        foreach (var p in pts)
        {
            if (Math.Abs(p.X - p.Y) > 0.001)
            {
                return false;
            }
        }

        return true;
    }

    public static ProColorCurvesSection Default { get; } = new();
}
