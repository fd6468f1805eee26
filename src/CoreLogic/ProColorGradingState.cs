/*
 * Holds color-grading settings as an immutable record of seven sections, stores them and a
 * named-preset list as camel-case JSON, and bakes tone curves into lookup tables. FromJson and
 * ParseList both fall back to defaults on blank or unparsable text, then run Sanitize on what they
 * read. The preset helpers return a new list instead of changing the one passed in, except that
 * RenamePreset returns its input when the new name is blank. Curve baking first sanitizes control
 * points, then fits monotone Hermite tangents, then samples 256 points per channel into a buffer
 * with four floats per texel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Pro Color Grading + Film &amp; FX. Single immutable state; every section is sanitized on load
/// and the whole state round-trips through JSON.
/// </summary>
public sealed record ProColorGradingState
{
    /// <summary>Pref key. Absent key resolves to <see cref="Default"/>.</summary>
    public const string SettingsKey = "pro_color_grading_v1";

    /// <summary>Pref key for the named-preset library.</summary>
    public const string PresetsSettingsKey = "pro_color_presets_v1";

    /// <summary>
    /// A single shared instance built from the property initializers; records are immutable, so
    /// handing it out everywhere is fine.
    /// </summary>
    public static ProColorGradingState Default { get; } = new();

    public bool MasterEnabled { get; init; } = true;
    public ProColorLightSection Light { get; init; } = ProColorLightSection.Default;
    public ProColorColorSection Color { get; init; } = ProColorColorSection.Default;
    public ProColorCurvesSection Curves { get; init; } = ProColorCurvesSection.Default;
    public ProColorMixerSection Mixer { get; init; } = ProColorMixerSection.Default;
    public ProColorWheelSection ColorGrading { get; init; } = ProColorWheelSection.Default;
    public ProColorCalibrationSection Calibration { get; init; } = ProColorCalibrationSection.Default;
    public ProColorEffectsSection Effects { get; init; } = ProColorEffectsSection.Default;

    /// <summary>
    /// JSON that holds an explicit null for a section leaves that property null, so each null is
    /// replaced with the section default before sanitizing. MasterEnabled is copied unchanged.
    /// </summary>
    public ProColorGradingState Sanitize() => this with
    {
        Light = (Light ?? ProColorLightSection.Default).Sanitize(),
        Color = (Color ?? ProColorColorSection.Default).Sanitize(),
        Curves = (Curves ?? ProColorCurvesSection.Default).Sanitize(),
        Mixer = (Mixer ?? ProColorMixerSection.Default).Sanitize(),
        ColorGrading = (ColorGrading ?? ProColorWheelSection.Default).Sanitize(),
        Calibration = (Calibration ?? ProColorCalibrationSection.Default).Sanitize(),
        Effects = (Effects ?? ProColorEffectsSection.Default).Sanitize(),
    };

    /// <summary>True when grading is off or every section is at identity.</summary>
    [JsonIgnore]
    public bool IsIdentity =>
        !MasterEnabled ||
        (Light.IsIdentity && Color.IsIdentity && Curves.IsIdentity && Mixer.IsIdentity &&
         ColorGrading.IsIdentity && Calibration.IsIdentity && Effects.IsIdentity);

    /// <summary>
    /// IsIdentity carries JsonIgnore, so only the enable flag and the seven sections are written.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, ProColorJson.Options);

    public static ProColorGradingState FromJson(string? json)
    {
        // Blank input returns Default directly, without a Sanitize pass.
        if (string.IsNullOrWhiteSpace(json)) return Default;
        try
        {
            var parsed = JsonSerializer.Deserialize<ProColorGradingState>(json, ProColorJson.Options);
            // The literal JSON "null" deserializes to null and also ends up as Default.
            return (parsed ?? Default).Sanitize();
        }
        catch
        {
            // Any exception, such as malformed text or a type mismatch, resets to Default rather
            // than propagating to the caller.
            return Default;
        }
    }
}

public sealed record ProColorPreset(string Id, string Name, ProColorGradingState State, long UpdatedUnixMs);

public static class ProColorPresetStore
{
    /// <summary>
    /// Enforced both when parsing a stored list and when appending a new preset.
    /// </summary>
    public const int MaxPresets = 64;

    public static IReadOnlyList<ProColorPreset> ParseList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return Array.Empty<ProColorPreset>();
        try
        {
            var list = JsonSerializer.Deserialize<List<ProColorPreset>>(json, ProColorJson.Options);
            if (list == null) return Array.Empty<ProColorPreset>();
            // Drops null entries and entries with a blank Id or Name, trims names and sanitizes
            // each state. Take runs after the filter, so the cap keeps the first 64 valid entries.
            // Duplicate names or ids are not removed here.
            return list
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.Id) && !string.IsNullOrWhiteSpace(p.Name))
                .Select(p => p with
                {
                    Name = p.Name.Trim(),
                    State = (p.State ?? ProColorGradingState.Default).Sanitize(),
                })
                .Take(MaxPresets)
                .ToArray();
        }
        catch
        {
            return Array.Empty<ProColorPreset>();
        }
    }

    public static string SerializeList(IReadOnlyList<ProColorPreset> presets) =>
        JsonSerializer.Serialize(presets ?? Array.Empty<ProColorPreset>(), ProColorJson.Options);

    public static IReadOnlyList<ProColorPreset> SavePreset(
        IReadOnlyList<ProColorPreset> existing,
        string name,
        ProColorGradingState state,
        long nowUnixMs,
        out ProColorPreset saved)
    {
        // A blank name is stored as "Preset", so repeated blank saves overwrite the same entry.
        var trimmed = string.IsNullOrWhiteSpace(name) ? "Preset" : name.Trim();
        var stored = (state ?? ProColorGradingState.Default).Sanitize();
        var list = (existing ?? Array.Empty<ProColorPreset>()).ToList();
        // Matching ignores case, so saving "warm" when "Warm" exists overwrites that preset, keeps
        // its Id and stores the new spelling.
        var index = list.FindIndex(p => string.Equals(p.Name, trimmed, StringComparison.OrdinalIgnoreCase));
        if (index >= 0)
        {
            saved = list[index] with { Name = trimmed, State = stored, UpdatedUnixMs = nowUnixMs };
            list[index] = saved;
        }
        else
        {
            saved = new ProColorPreset(Guid.NewGuid().ToString("N"), trimmed, stored, nowUnixMs);
            // New presets are appended, so index 0 is the oldest by position and is evicted when
            // the list already holds 64.
            if (list.Count >= MaxPresets) list.RemoveAt(0);
            list.Add(saved);
        }
        return list;
    }

    public static IReadOnlyList<ProColorPreset> RenamePreset(
        IReadOnlyList<ProColorPreset> existing,
        string id,
        string? newName,
        long nowUnixMs)
    {
        // A null or whitespace name returns the input list itself, including a null input.
        var trimmed = newName?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(trimmed)) return existing;
        // No check for name collisions; an unknown id yields a copy with the same contents.
        return (existing ?? Array.Empty<ProColorPreset>())
            .Select(p => string.Equals(p.Id, id, StringComparison.Ordinal)
                ? p with { Name = trimmed, UpdatedUnixMs = nowUnixMs }
                : p)
            .ToArray();
    }

    /// <summary>
    /// Ordinal id comparison; every entry carrying that id is removed.
    /// </summary>
    public static IReadOnlyList<ProColorPreset> DeletePreset(IReadOnlyList<ProColorPreset> existing, string id) =>
        (existing ?? Array.Empty<ProColorPreset>())
            .Where(p => !string.Equals(p.Id, id, StringComparison.Ordinal))
            .ToArray();
}

/// <summary>
/// Monotone cubic Hermite (Fritsch–Carlson) tone curves plus an optional parametric offset,
/// baked into 256-entry lookup tables.
/// </summary>
public static class ProColorCurveSpline
{
    /// <summary>LUT resolution of the applied curve (0..255 inclusive).</summary>
    public const int LutSize = 256;

    public static IReadOnlyList<CurveControlPoint> SanitizeControlPoints(IReadOnlyList<CurveControlPoint>? points)
    {
        // Fewer than two points cannot define a curve, so the default curve points are used.
        if (points == null || points.Count < 2) return ProColorCurvesSection.DefaultCurvePoints();
        var list = new List<CurveControlPoint>(Math.Min(points.Count, 8));
        foreach (var p in points)
        {
            // Only the first eight points in input order are kept, and this cut happens before
            // sorting.
            if (list.Count >= 8) break;
            var x = ProColorMath.ClampFinite(p.X, 0, 1, 0);
            // A non-finite X becomes 0, and a non-finite Y falls back to the point's own X, which
            // places it on the identity line.
            var y = ProColorMath.ClampFinite(p.Y, 0, 1, x);
            list.Add(new CurveControlPoint(x, y));
        }
        list.Sort((a, b) => a.X.CompareTo(b.X));
        var dedup = new List<CurveControlPoint>(list.Count);
        foreach (var cp in list)
        {
            if (dedup.Count > 0 && Math.Abs(cp.X - dedup[^1].X) < 1e-4)
            {
                // keep the LAST point's Y (drag semantics: most recent edit wins)
                dedup[^1] = new CurveControlPoint(dedup[^1].X, cp.Y);
            }
            else
            {
                dedup.Add(cp);
            }
        }
        // Merging can collapse the input to one point, for example two points both at x = 0.5, and
        // that case also returns the default curve.
        if (dedup.Count < 2) return ProColorCurvesSection.DefaultCurvePoints();
        return dedup;
    }

    /// <summary>Monotone cubic Hermite (Fritsch–Carlson) over the sorted control points, baked at
    /// 256 samples.</summary>
    public static float[] BakeChannel256(IReadOnlyList<CurveControlPoint> points)
    {
        var pts = SanitizeControlPoints(points);
        var n = pts.Count;
        var outSamples = new float[LutSize];
        var xs = new double[n];
        var ys = new double[n];
        for (var i = 0; i < n; i++) { xs[i] = pts[i].X; ys[i] = pts[i].Y; }

        // With points (0,0), (0.5,0.8), (1,1) the secants are 1.6 and 0.4.
        var secant = new double[n - 1];
        for (var k = 0; k < n - 1; k++)
        {
            var h = Math.Max(1e-6, xs[k + 1] - xs[k]);
            secant[k] = (ys[k + 1] - ys[k]) / h;
        }

        var tangents = new double[n];
        tangents[0] = secant[0];
        tangents[n - 1] = secant[n - 2];
        for (var i = 1; i < n - 1; i++)
        {
            // The tangent is zero at a local peak or valley, where neighbouring secants differ in
            // sign, and is their average otherwise. In the example the middle tangent is 1.0, and
            // the end tangents are 1.6 and 0.4.
            tangents[i] = secant[i - 1] * secant[i] <= 0 ? 0 : 0.5 * (secant[i - 1] + secant[i]);
        }

        // Fritsch–Carlson monotone clamp (alpha^2 + beta^2 <= 9 per interval).
        for (var k = 0; k < n - 1; k++)
        {
            // A flat segment forces both end tangents to zero so it stays flat. This can overwrite
            // a tangent already clamped by the previous interval.
            if (Math.Abs(secant[k]) < 1e-9)
            {
                tangents[k] = 0;
                tangents[k + 1] = 0;
                continue;
            }
            // Segment 0 of the example gives a = 1, b = 0.625 and lenSq ≈ 1.39, so no scaling is
            // needed. Above 9, both ratios are scaled back onto the radius-3 circle, which keeps
            // the interpolant monotone.
            var a = tangents[k] / secant[k];
            var b = tangents[k + 1] / secant[k];
            var lenSq = a * a + b * b;
            if (lenSq > 9)
            {
                var t = 3 / Math.Sqrt(lenSq);
                tangents[k] = t * a * secant[k];
                tangents[k + 1] = t * b * secant[k];
            }
        }

        // Sample x only increases, so the segment index only walks forward and is never reset.
        var segment = 0;
        for (var s = 0; s < LutSize; s++)
        {
            var x = s / 255.0;
            // Outside the control-point range, the output holds the end point's y flat.
            if (x <= xs[0]) { outSamples[s] = (float)Math.Clamp(ys[0], 0, 1); continue; }
            if (x >= xs[n - 1]) { outSamples[s] = (float)Math.Clamp(ys[n - 1], 0, 1); continue; }
            while (segment < n - 2 && x > xs[segment + 1]) segment++;
            var span = Math.Max(1e-6, xs[segment + 1] - xs[segment]);
            var t = Math.Clamp((x - xs[segment]) / span, 0, 1);
            var t2 = t * t;
            var t3 = t2 * t;
            // Cubic Hermite basis functions. The tangents are multiplied by span because t is
            // normalized to 0..1 within the segment.
            var h00 = 2 * t3 - 3 * t2 + 1;
            var h10 = t3 - 2 * t2 + t;
            var h01 = -2 * t3 + 3 * t2;
            var h11 = t3 - t2;
            var y = h00 * ys[segment] + h10 * span * tangents[segment]
                  + h01 * ys[segment + 1] + h11 * span * tangents[segment + 1];
            outSamples[s] = (float)Math.Clamp(y, 0, 1);
        }
        return outSamples;
    }

    /// <summary>Four-region parametric tone-curve offset (normalized x; shadows/darks/
    /// lights/highlights centers 0.14/0.38/0.62/0.86). Half-sine weighted so endpoints stay pinned.</summary>
    public static float EvaluateParametricOffset(double x, ProColorCurvesSection curves)
    {
        // Raised-cosine window that is 1 at the center and falls to 0 at a distance of radius.
        double Bell(double t, double center, double radius)
        {
            var c = (t - center) / radius;
            if (Math.Abs(c) >= 1) return 0;
            return 0.5 * (1 + Math.Cos(Math.PI * c));
        }

        // Each slider is divided by 100 and scaled by 0.22, so a value of 100 shifts the output by
        // 0.22 at its region center. For example, ParamShadows = 50 alone at x = 0.14 gives 0.11.
        var parametric =
            (curves.ParamShadows / 100.0) * 0.22 * Bell(x, 0.14, 0.28) +
            (curves.ParamDarks / 100.0) * 0.22 * Bell(x, 0.38, 0.30) +
            (curves.ParamLights / 100.0) * 0.22 * Bell(x, 0.62, 0.30) +
            (curves.ParamHighlights / 100.0) * 0.22 * Bell(x, 0.86, 0.28);
        // sin(πx) is zero at 0 and 1, which pins the endpoints, and the 0.35 power keeps the
        // interior near full strength. At x = 0.14 the weight is about 0.74, so the example's
        // output is about 0.14 + 0.081 ≈ 0.221.
        var weight = Math.Sin(Math.PI * Math.Clamp(x, 0, 1));
        return (float)Math.Clamp(x + parametric * Math.Pow(weight, 0.35), 0, 1);
    }

    /// <summary>RGBA float LUT, 4 floats per texel: per-channel curves in R/G/B, master curve
    /// (with optional parametric offset) in A.</summary>
    public static float[] Bake256RgbaLut(ProColorCurvesSection section)
    {
        var output = new float[LutSize * 4];
        var s = (section ?? ProColorCurvesSection.Default).Sanitize();
        // A disabled section bakes an identity ramp into all four channels.
        if (!s.Enabled)
        {
            for (var i = 0; i < LutSize; i++)
            {
                var v = i / 255.0f;
                var o = i * 4;
                output[o + 0] = v;
                output[o + 1] = v;
                output[o + 2] = v;
                output[o + 3] = v;
            }
            return output;
        }

        var rgb = BakeChannel256(s.RgbPoints);
        var red = BakeChannel256(s.RedPoints);
        var green = BakeChannel256(s.GreenPoints);
        var blue = BakeChannel256(s.BluePoints);
        // The parametric pass is skipped when every slider is effectively zero.
        var param = Math.Abs(s.ParamShadows) >= 1e-3 || Math.Abs(s.ParamDarks) >= 1e-3 ||
                    Math.Abs(s.ParamLights) >= 1e-3 || Math.Abs(s.ParamHighlights) >= 1e-3;
        for (var i = 0; i < LutSize; i++)
        {
            var masterSample = rgb[i];
            // The offset is applied to the master curve's output, so it acts after the RGB curve.
            if (param) masterSample = EvaluateParametricOffset(masterSample, s);
            var o = i * 4;
            output[o + 0] = red[i];
            output[o + 1] = green[i];
            output[o + 2] = blue[i];
            output[o + 3] = masterSample;
        }
        return output;
    }
}

internal static class ProColorMath
{
    public static double ClampFinite(double v, double min, double max, double fallback)
    {
        // Non-finite input returns the fallback as given, without clamping it.
        if (!double.IsFinite(v)) return fallback;
        return Math.Clamp(v, min, max);
    }

    public static double WrapHue360(double hue)
    {
        if (!double.IsFinite(hue)) return 0;
        // C#'s % keeps the dividend's sign, so -30 stays -30 and is shifted to 330, while 720
        // becomes 0.
        var wrapped = hue % 360.0;
        if (wrapped < 0) wrapped += 360.0;
        return wrapped;
    }
}

internal static class ProColorJson
{
    /// <summary>
    /// A single options instance is shared, so saved state and presets use the same camel-case
    /// property names.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
    };
}
