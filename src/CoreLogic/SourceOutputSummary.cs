/*
 * Turns one snapshot of capture and enhancement facts into enhancement-bar text: a state, a source
 * line, an output line, a setting line and a compact state line. ResolveState first picks a single
 * state by fixed priority. Build then asks the caller's lookup t for each localized piece by
 * resource key and joins the pieces with " · ". Numbers are formatted with the invariant culture,
 * so separators do not vary by locale. No state is kept between calls.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure facts → (状态, 说明, 输出) for the enhancement bar. Kept App‑agnostic: no WinUI/Win32/capture references.
/// <para>
/// The caller supplies a lookup that resolves a resource key and its arguments to text. This type picks
/// the keys and arguments and joins the resolved parts.
/// </para>
/// </summary>
public static class SourceOutputSummary
{
    /// <summary>Top resource key prefix owned by this bar. Engine names reuse <c>enh_panel/sr/*</c>.</summary>
    public const string P = "enh_bar/";

    /// <summary>Priority order of the states is fixed here.</summary>
    public static SourceOutputState ResolveState(SourceOutputFacts f)
    {
        // A missing signal or a non-positive source size outranks every other fact, so the later
        // text is never built from an empty source extent.
        if (!f.HasSignal || f.SourceWidth <= 0 || f.SourceHeight <= 0) return SourceOutputState.NoSignal;
        if (!f.EnhancementOn) return SourceOutputState.Passthrough;
        // Tests run in order, so the first true fact wins: with enhancement on and both
        // HoldOriginal and BudgetPaused set, the state is HoldOriginal.
        if (f.HoldOriginal) return SourceOutputState.HoldOriginal;
        if (f.YieldToStyle) return SourceOutputState.YieldToStyle;
        if (f.BudgetPaused) return SourceOutputState.BudgetPaused;
        // Running is checked only after every pause and yield reason, so Starting means that no
        // other reason applies.
        if (!f.Running) return SourceOutputState.Starting;
        return SourceOutputState.Running;
    }

    public static SourceOutputText Build(SourceOutputFacts f, Func<string, object[], string> t)
    {
        var state = ResolveState(f);
        // With no signal, the waiting text fills both the source and the state line, and the
        // output and setting are empty; no other helper runs.
        if (state == SourceOutputState.NoSignal)
        {
            var w = t(P + "waiting", Array.Empty<object>());
            return new SourceOutputText(state, w, string.Empty, string.Empty, w);
        }

        var source = BuildSource(f, t);
        // The save line is built once. It is the whole setting for each non-running state and the
        // last setting part when running, where it is dropped if empty.
        var saveLine = SaveLine(f, t);

        string outputValue, settingValue, stateLine;
        switch (state)
        {
            case SourceOutputState.Passthrough:
                // In every non-running state, the output line and the state line share one text.
                outputValue = t("status_bar/passthrough", Array.Empty<object>());  settingValue = saveLine; stateLine = outputValue; break;
            case SourceOutputState.HoldOriginal:
                outputValue = t(P + "hold_original", Array.Empty<object>());       settingValue = saveLine; stateLine = outputValue; break;
            case SourceOutputState.YieldToStyle:
                // Only the HDR style cause picks its own key; any other yield cause uses the
                // generic one.
                outputValue = t(f.YieldCause == EnhancementYieldCause.HdrStyle ? P + "yield_style_hdr" : P + "yield_style", Array.Empty<object>());
                settingValue = saveLine;                                  stateLine = outputValue; break;
            case SourceOutputState.BudgetPaused:
                outputValue = t(P + "paused_budget", Array.Empty<object>());       settingValue = saveLine; stateLine = outputValue; break;
            case SourceOutputState.Starting:
                outputValue = t(P + "starting", Array.Empty<object>());            settingValue = saveLine; stateLine = outputValue; break;
            default:
                var size = SizePart(f, t); var fg = FrameGenPart(f, t);
                outputValue = string.IsNullOrEmpty(fg) ? size : size + " · " + fg;
                var settingParts = new List<string>(3) { ModulesPart(f, t) };
                // The budget shows only above 0.05 ms; a measured p95 above 0.01 ms adds the cost,
                // e.g. GpuP95Ms 4.26 and BudgetMs 8 pass "4.3" and "8.0".
                if (f.BudgetMs > 0.05)
                    settingParts.Add(f.GpuP95Ms > 0.01 ? t(P + "cost", new object[] { Num1(f.GpuP95Ms), Num1(f.BudgetMs) })
                                                       : t(P + "budget_only", new object[] { Num1(f.BudgetMs) }));
                if (!string.IsNullOrEmpty(saveLine)) settingParts.Add(saveLine);
                settingValue = string.Join(" · ", settingParts);
                // The running state line uses the compact output, not the full output value.
                stateLine = CompactOutput(f, t);
                break;
        }
        // For example, a 720-line source at 30 fps with native output reads "720p30 → " followed
        // by the native-short text.
        var stateText = CompactSource(f) + " → " + stateLine;
        return new SourceOutputText(state, source, outputValue, settingValue, stateText);
    }

    private static string BuildSource(SourceOutputFacts f, Func<string, object[], string> t)
    {
        var parts = new List<string>(4) { Extent(f.SourceWidth, f.SourceHeight) };
        var fps = FpsPart(f, t);
        if (!string.IsNullOrEmpty(fps)) parts.Add(fps);
        var pf = NormalizePixelFormat(f.PixelFormat);
        if (!string.IsNullOrEmpty(pf)) parts.Add(pf);
        // A null SourceHdr adds nothing; true or false appends HDR or SDR.
        if (f.SourceHdr is { } hdr) parts.Add(hdr ? "HDR" : "SDR");
        return string.Join(" · ", parts);
    }

    private static string FpsPart(SourceOutputFacts f, Func<string, object[], string> t)
    {
        var nominal = Valid(f.NominalFps); var measured = Valid(f.MeasuredFps);
        // Both rates show only when they differ by at least 0.5: nominal 60 with measured 59.4
        // passes "60" and "59.4", while 59.6 shows just "60".
        if (nominal && measured && Math.Abs(f.NominalFps - f.MeasuredFps) >= 0.5)
            return t(P + "fps_nominal_measured", new object[] { Num0(f.NominalFps), Num1(f.MeasuredFps) });
        if (nominal) return t(P + "fps", new object[] { Num0(f.NominalFps) });
        if (measured) return t(P + "fps", new object[] { Num1(f.MeasuredFps) });
        return string.Empty;
    }

    private static string CompactSource(SourceOutputFacts f)
    {
        // Nominal fps is preferred here; if neither rate is valid, only the height and "p" remain.
        var fps = Valid(f.NominalFps) ? f.NominalFps : f.MeasuredFps;
        var source = f.SourceHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "p";
        return Valid(fps) ? source + Num0(fps) : source;
    }

    /// <summary>
    /// Output counts as upscaled only with at least one SR pass and a positive output larger in
    /// either dimension; an equal or smaller output reads as native.
    /// </summary>
    public static bool IsUpscaled(SourceOutputFacts f)
        => f.SrPassCount > 0 && f.OutputWidth > 0 && f.OutputHeight > 0
           && (f.OutputWidth > f.SourceWidth || f.OutputHeight > f.SourceHeight);

    private static string SizePart(SourceOutputFacts f, Func<string, object[], string> t)
    {
        if (IsUpscaled(f))
        {
            // The scale comes from heights alone, e.g. 1080 → 1620 gives "1.5"; Max keeps the
            // divisor at least 1.
            var scale = f.OutputHeight / (double)Math.Max(1, f.SourceHeight);
            return t(P + "size_upscaled", new object[] { Extent(f.OutputWidth, f.OutputHeight), Num2(scale), EngineName(f.SrEngine, t) });
        }
        return t(P + "size_native", new object[] { Extent(f.SourceWidth, f.SourceHeight) });
    }

    private static string CompactOutput(SourceOutputFacts f, Func<string, object[], string> t)
    {
        // Output fps is appended only while frame generation is active and its output rate is
        // valid.
        var size = IsUpscaled(f) ? Extent(f.OutputWidth, f.OutputHeight) : t("status_bar/out/native_short", Array.Empty<object>());
        return f.FrameGen == SourceOutputFrameGen.Active && Valid(f.FrameGenOutputFps)
            ? size + " · " + Num0(f.FrameGenOutputFps) + " fps"
            : size;
    }

    /// <summary>Short display name of the super-resolution engine.</summary>
    public static string EngineName(int engine, Func<string, object[], string> t) => engine switch
    {
        (int)EnhancementSrEngine.Rtx => t("enh_panel/sr/engine_short_rtx", Array.Empty<object>()),
        (int)EnhancementSrEngine.Amd => t("enh_panel/sr/engine_short_amd", Array.Empty<object>()),
        (int)EnhancementSrEngine.Intel => t("enh_panel/sr/engine_short_intel", Array.Empty<object>()),
        _ => t("enh_panel/sr/engine_short_lanczos", Array.Empty<object>())
    };

    private static string FrameGenPart(SourceOutputFacts f, Func<string, object[], string> t)
    {
        switch (f.FrameGen)
        {
            case SourceOutputFrameGen.Active:
                var algo = AlgoName(f, t);
                // Unlike the source line, the frame-generation input prefers the measured rate
                // over the nominal one.
                var input = Valid(f.MeasuredFps) ? f.MeasuredFps : f.NominalFps;
                return Valid(input) && Valid(f.FrameGenOutputFps)
                    ? t(P + "fg_on", new object[] { Num0(input), Num0(f.FrameGenOutputFps), algo })
                    : t(P + "fg_on_no_fps", new object[] { algo });
            case SourceOutputFrameGen.NotNeeded:
                return t(P + "fg_not_needed", Array.Empty<object>());
            case SourceOutputFrameGen.PausedForCompare:
                return t(P + "fg_paused", Array.Empty<object>());
            default:
                return t("status_bar/fg/unused", Array.Empty<object>());
        }
    }

    /// <summary>
    /// The optical-flow multiplier is clamped to 2–4, so 6 shows 4 and 1 shows 2.
    /// </summary>
    private static string AlgoName(SourceOutputFacts f, Func<string, object[], string> t)
        => f.FrameGenOpticalFlow
            ? t(P + "algo_of", new object[] { Math.Clamp(f.FrameGenMultiplier, 2, 4) })
            : t(P + "algo_blend", Array.Empty<object>());

    /// <summary>
    /// Modules always show in this order, whatever order ActiveModules uses; names not listed here
    /// are ignored.
    /// </summary>
    private static readonly string[] ModuleOrder = { "clean", "detail", "hdr", "picture", "exclusion" };

    private static string ModulesPart(SourceOutputFacts f, Func<string, object[], string> t)
    {
        var list = new List<string>(ModuleOrder.Length);
        // The break adds each key at most once with an ordinal, case-sensitive match, so
        // {"hdr","clean","hdr"} yields clean/hdr.
        foreach (var key in ModuleOrder) foreach (var active in f.ActiveModules)
            if (string.Equals(active, key, StringComparison.Ordinal)) { list.Add(t("status_bar/mod/" + key, Array.Empty<object>())); break; }
        return list.Count > 0 ? t(P + "modules", new object[] { string.Join("/", list) }) : t("status_bar/mod/none", Array.Empty<object>());
    }

    private static string SaveLine(SourceOutputFacts f, Func<string, object[], string> t)
    {
        // Each dimension falls back to the source on its own: SaveWidth 0 and SaveHeight 720 with
        // a 1920×1080 source give 1920×720.
        var w = f.SaveWidth > 0 ? f.SaveWidth : f.SourceWidth;
        var h = f.SaveHeight > 0 ? f.SaveHeight : f.SourceHeight;
        if (w <= 0 || h <= 0) return string.Empty;
        return t(f.SaveIncludesStyle ? P + "save_styled" : P + "save_raw", new object[] { Extent(w, h) });
    }

    /// <summary>
    /// Zero, NaN, infinities and rates up to 0.5 count as absent.
    /// </summary>
    private static bool Valid(double v) => double.IsFinite(v) && v > 0.5;
    public static string Extent(int w, int h) => w.ToString(System.Globalization.CultureInfo.InvariantCulture) + "×" + h.ToString(System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Math.Round rounds halves to even, so 60.5 shows "60" and 59.5 shows "60".
    /// </summary>
    private static string Num0(double v) => Math.Round(v).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
    private static string Num1(double v) => v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Trailing zeros are dropped: 2.0 gives "2" and 1.333 gives "1.33".
    /// </summary>
    private static string Num2(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The value is trimmed and upper-cased, e.g. " nv12 " becomes "NV12". Null becomes empty,
    /// which BuildSource leaves out, and the known aliases are folded into one name.
    /// </summary>
    public static string NormalizePixelFormat(string? value) => (value?.Trim().ToUpperInvariant() ?? string.Empty) switch
    {
        "MJPG" or "JPEG" => "MJPEG",
        "YUYV" => "YUY2",
        var x => x
    };
}
