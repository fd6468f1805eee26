namespace SelvoNor.CoreLogic;

/// <summary>
/// 百分比滑块的吸附 / 语义默认判定 / 输入解析的纯逻辑。
///
/// 吸附以锚点（缺省为最小值）为原点，粗调 5%、细调 1%，
/// 结果保留 6 位小数后 clamp 到 [min, max]。
/// </summary>
public static class PercentSliderPolicy
{
    /// <summary>粗调步长：5%。</summary>
    public const double CoarsePercent = 5;

    /// <summary>细调步长：1%。</summary>
    public const double FinePercent = 1;

    /// <summary>
    /// 将滑块原始值吸附到百分比网格。
    /// <paramref name="unitPerPercent"/> 为 1% 对应的内部单位量；<paramref name="anchor"/> 为吸附原点，缺省为 min。
    /// 粗调 5%、细调 1%；<paramref name="unitPerPercent"/> ≤ 0 时仅 clamp；非有限值返回 min。
    /// </summary>
    public static double Snap(
        double value,
        double min,
        double max,
        double unitPerPercent,
        bool fine,
        double? anchor = null)
    {
        // NaN and infinities return min rather than passing through the clamp.
        if (!double.IsFinite(value))
        {
            return min;
        }

        if (unitPerPercent <= 0)
        {
            // Math.Clamp throws ArgumentException when min > max; that applies to the snapping
            // path as well.
            return Math.Clamp(value, min, max);
        }

        var stepPercent = fine ? 1.0 : CoarsePercent;
        var step = unitPerPercent * stepPercent;
        var origin = anchor ?? min;
        // Example: min 0, unitPerPercent 10, coarse step 50. A value of 73 gives 1.46 steps,
        // rounded to 1, so 50; a value of 75 is the midpoint (1.5 steps) and rounds away from zero
        // to 100.
        var snapped = origin + Math.Round((value - origin) / step, MidpointRounding.AwayFromZero) * step;
        // Rounding to 6 decimals removes floating-point residue such as 0.30000000000000004 before
        // the clamp.
        return Math.Clamp(Math.Round(snapped, 6), min, max);
    }

    /// <summary>
    /// 语义默认判定：当前值是否偏离语义默认超过半个细步。
    /// <paramref name="defaultValue"/> 为语义默认的内部单位量；
    /// <paramref name="unitPerPercent"/> 同 <see cref="Snap"/>。
    /// </summary>
    public static bool IsOffDefault(double value, double defaultValue, double unitPerPercent)
    {
        // Half a fine step: with unitPerPercent 10 the tolerance is 5, so 104.9 against a default
        // of 100 still counts as default.
        var tolerance = unitPerPercent > 0 ? unitPerPercent * FinePercent / 2 : 1e-6;
        return Math.Abs(value - defaultValue) > tolerance;
    }

    /// <summary>
    /// 解析百分比输入文本（如 "42"、"42%"、"−8"、"＋12"、"0.5%"）为内部值：
    /// 输入值除以 <paramref name="displayScale"/>（为 0 时按 1），再 clamp 到 [min, max]。
    /// 解析失败返回 false。
    /// </summary>
    public static bool TryParseInput(string text, double displayScale, double min, double max, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // "%" is trimmed before "ms" is removed, so "12ms" becomes "12"; but in "12%ms" the "%" is
        // not at the end when trimmed, leaving "12%", which fails to parse.
        var normalized = text.Trim()
            .Replace('−', '-')
            .Replace('－', '-')
            .Replace('＋', '+')
            .Replace('％', '%')
            .TrimEnd('%')
            .Replace("ms", string.Empty, StringComparison.OrdinalIgnoreCase)
            .Trim();

        // Invariant culture means only "." is a decimal separator here; "0,5" fails regardless of
        // the user's locale.
        if (!double.TryParse(normalized, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var percent))
        {
            return false;
        }

        // An overflowing input such as "1e400" parses as infinity, as does "Infinity" itself; both
        // are rejected here.
        if (!double.IsFinite(percent))
        {
            return false;
        }

        // Example: displayScale 100 turns "42%" into 0.42 before clamping.
        var scale = displayScale == 0 ? 1 : displayScale;
        value = Math.Clamp(percent / scale, min, max);
        return true;
    }
}
