/*
 * Turns one snapshot of capture, pipeline, GPU and system telemetry (InfoPanelFacts) into sidebar
 * display data. Build returns a compact summary line, one combined warning flag and three row
 * lists (device, runtime, preview); BuildCollapsedBadges returns the short pill and badge strings
 * for the collapsed view. Both first resolve a SourceOutputState from the core facts, and that
 * state decides which rows or badges appear: NoSignal hides signal-dependent details, and only
 * Running adds pipeline details. Every label goes through the caller's callback t, which takes a
 * resource key and format arguments, and numbers use the invariant culture. The class holds only
 * constants and one read-only array, so its methods can be called in any order.
 */
namespace SelvoNor.CoreLogic;

/// <summary>Pure left-column info panel builder — no WinUI / ViewModel refs.</summary>
public static class InfoPanelBuilder
{
    public const string P = "win/sidebar/info/";

    /// <summary>
    /// Memory use counts as over the limit only when strictly above this percentage. Build also
    /// compares GPU temperature in °C against this same value of 85.
    /// </summary>
    public const double MemoryWarnPercent = 85d;

    /// <summary>
    /// Thermal levels at or above this value raise the thermal warning.
    /// </summary>
    public const int ThermalWarnLevel = 2;

    /// <summary>
    /// True only when both timings are meaningful (P95 above 0.01 ms, budget above 0.05 ms) and P95
    /// exceeds the budget. For example, P95 18.0 against a budget of 16.7 gives true. A missing
    /// budget (0) never warns.
    /// </summary>
    public static bool GpuOverBudget(SourceOutputFacts f) =>
        f.GpuP95Ms > 0.01 && f.BudgetMs > 0.05 && f.GpuP95Ms > f.BudgetMs;

    /// <summary>
    /// Builds the full panel from one facts snapshot. Each row's third argument is its warning
    /// flag, and Build ORs most of these flags into the header warning it returns.
    /// </summary>
    public static InfoPanelModel Build(InfoPanelFacts facts, Func<string, object[], string> t)
    {
        string L(string bar, object[] args) => t(bar, args);

        var core = facts.Core;
        // The resolved state gates whole sections. NoSignal shows no resolution, format, runtime or
        // preview-size rows. Running alone shows module, upscale, frame generation, degrade, P95
        // and drop rows.
        var state = SourceOutputSummary.ResolveState(core);
        var text = SourceOutputSummary.Build(core, t);

        var device = new List<InfoPanelRow>(8);
        if (!string.IsNullOrWhiteSpace(facts.DeviceName))
            device.Add(new InfoPanelRow(L("sidebar/ia/info/device", Array.Empty<object>()), facts.DeviceName.Trim(), false));
        if (!string.IsNullOrWhiteSpace(facts.SignalStatus))
            device.Add(new InfoPanelRow(L("sidebar/ia/info/signal", Array.Empty<object>()), facts.SignalStatus.Trim(), facts.SignalWarn));

        if (state != SourceOutputState.NoSignal)
        {
            device.Add(new InfoPanelRow(
                L("sidebar/ia/info/resolution", Array.Empty<object>()),
                SourceOutputSummary.Extent(core.SourceWidth, core.SourceHeight)));
            // FpsValue returns an empty string when neither rate passes Valid, and the frame-rate
            // row is then left out.
            var fpsVal = FpsValue(core, t);
            if (fpsVal.Length > 0)
            {
                // A drop is flagged only when the measured rate falls more than 1.5 below the
                // nominal rate. For example, nominal 60 with measured 58.4 gives 58.4 < 58.5, so
                // the row warns; measured 58.6 does not.
                var drop = Valid(core.NominalFps) && Valid(core.MeasuredFps) && core.MeasuredFps < core.NominalFps - 1.5;
                device.Add(new InfoPanelRow(L("sidebar/ia/info/frame_rate", Array.Empty<object>()), fpsVal, drop));
            }
            var pf = SourceOutputSummary.NormalizePixelFormat(core.PixelFormat);
            // SourceHdr is a nullable bool: null adds nothing, and true or false becomes HDR or
            // SDR.
            var hdr = core.SourceHdr is { } h ? (h ? "HDR" : "SDR") : string.Empty;
            // Empty parts are dropped before joining, so a missing pixel format yields just "HDR"
            // rather than a leading separator.
            var fmt = string.Join(" · ", new[] { pf, hdr }.Where(s => s.Length > 0));
            if (fmt.Length > 0)
                device.Add(new InfoPanelRow(L("sidebar/ia/info/format", Array.Empty<object>()), fmt));
        }

        if (!string.IsNullOrWhiteSpace(facts.AudioDevice))
        {
            var val = facts.AudioDevice.Trim();
            // Muted takes precedence over the level meter, so a muted device never shows a level
            // bar.
            if (facts.AudioMuted)
                val += " · " + L("win/sidebar/info/muted", Array.Empty<object>());
            else if (facts.AudioLevel is double lv)
                val += " · " + LevelBar(lv);

            device.Add(new InfoPanelRow(
                L("sidebar/ia/info/audio", Array.Empty<object>()),
                val,
                AudioLevel: facts.AudioMuted ? 0d : facts.AudioLevel,
                AudioMuted: facts.AudioMuted));
        }
        if (facts.AudioSyncOffsetMs is double sync && double.IsFinite(sync))
        {
            // The offset is rounded to whole milliseconds, and only positive values get an
            // explicit plus sign. For example, 12.4 becomes "+12 ms", -3 becomes "-3 ms" and 0
            // becomes "0 ms".
            var ms = Math.Round(sync);
            var txt = ms > 0 ? "+" + Num0(ms) + " ms" : Num0(ms) + " ms";
            device.Add(new InfoPanelRow(L("sidebar/ia/info/audio_sync", Array.Empty<object>()), txt));
        }

        var runtime = new List<InfoPanelRow>(12);
        var pipelineWarn = GpuOverBudget(core);
        var dropWarn = facts.DroppedFrames > 0;
        // Despite its name, this flag comes from GPU usage percent at or above 90, not from
        // memory.
        var vramWarn = facts.GpuUsagePercent is { } g && double.IsFinite(g) && g >= 90;
        // VRAM warns when used over total reaches 90%. For example, 7400 of 8192 MB is about
        // 0.903, so it warns. A zero total is excluded before dividing.
        var gpuVramWarn = facts.VramUsedMB is { } vu && facts.VramTotalMB is { } vt && vt > 0 && (double)vu / vt >= 0.90;
        // Temperature shares MemoryWarnPercent as its threshold, so any reading of 85 °C or more
        // warns.
        var gpuTempWarn = facts.GpuTempC is { } gt && double.IsFinite(gt) && gt >= MemoryWarnPercent;

        if (state == SourceOutputState.Running)
        {
            runtime.Add(new InfoPanelRow(L("sidebar/ia/info/modules", Array.Empty<object>()), ModuleNames(core, t)));
            if (SourceOutputSummary.IsUpscaled(core))
            {
                // The scale factor compares heights, and Math.Max keeps a zero source height from
                // dividing by zero. For example, 1080 to 2160 gives 2, shown as "2× " followed by
                // the engine name.
                var ratio = (double)core.OutputHeight / Math.Max(1, core.SourceHeight);
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/upscale", Array.Empty<object>()),
                    Num2(ratio) + "× " + SourceOutputSummary.EngineName(core.SrEngine, t)));
            }
            if (core.FrameGen == SourceOutputFrameGen.Active && Valid(core.FrameGenOutputFps))
            {
                // Frame generation prefers the measured source rate over the nominal one. If
                // neither is valid, only the output rate is shown.
                var src = Valid(core.MeasuredFps) ? core.MeasuredFps : core.NominalFps;
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/frame_gen", Array.Empty<object>()),
                    Valid(src) ? Num0(src) + "→" + Num0(core.FrameGenOutputFps) + " fps"
                               : Num0(core.FrameGenOutputFps) + " fps"));
            }
            // The degrade row is always present while running, and it warns for any level above
            // zero.
            runtime.Add(new InfoPanelRow(L("sidebar/ia/info/degrade", Array.Empty<object>()),
                facts.DegradeLevel > 0
                    ? L("win/sidebar/info/degrade_level", new object[] { facts.DegradeLevel })
                    : L("sidebar/ia/info/none", Array.Empty<object>()),
                facts.DegradeLevel > 0));
            if (core.GpuP95Ms > 0.01)
            {
                // The budget is shown only when it is meaningful; otherwise the row shows the P95
                // time alone.
                var p95 = core.BudgetMs > 0.05
                    ? "P95 " + Num1(core.GpuP95Ms) + " / " + Num1(core.BudgetMs) + " ms"
                    : "P95 " + Num1(core.GpuP95Ms) + " ms";
                runtime.Add(new InfoPanelRow("GPU", p95, pipelineWarn));
            }
            if (facts.PresentedFrames > 0 || facts.DroppedFrames > 0)
            {
                // The total is the sum of presented and dropped frames, raised to at least the
                // dropped count.
                var total = Math.Max(facts.PresentedFrames + facts.DroppedFrames, facts.DroppedFrames);
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/dropped", Array.Empty<object>()),
                    facts.DroppedFrames.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/"
                    + total.ToString(System.Globalization.CultureInfo.InvariantCulture), dropWarn));
                if (total > 0)
                {
                    // For example, 3 dropped and 997 presented give a total of 1000, shown as
                    // "3/1000" and "0.30%".
                    var pct = facts.DroppedFrames * 100.0 / total;
                    runtime.Add(new InfoPanelRow(L("sidebar/ia/info/drop_ratio", Array.Empty<object>()),
                        pct.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + "%",
                        dropWarn));
                }
            }
        }
        else if (state != SourceOutputState.NoSignal)
        {
            // States other than Running and NoSignal get a single state row that reuses the
            // summary's primary output text. Only BudgetPaused marks it as a warning.
            runtime.Add(new InfoPanelRow(L("sidebar/ia/info/state", Array.Empty<object>()),
                text.OutputPrimary,
                state == SourceOutputState.BudgetPaused));
        }

        if (state != SourceOutputState.NoSignal)
        {
            if (!string.IsNullOrWhiteSpace(facts.GpuName))
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/gpu_device", Array.Empty<object>()), facts.GpuName.Trim()));
            if (facts.GpuUsagePercent is double gpu && double.IsFinite(gpu))
            {
                // The memory-controller share is appended only above 0.5%, so a zero or absent
                // reading leaves just the load.
                var gpuText = facts.GpuMemControllerPercent is double mc && mc > 0.5
                    ? Num0(gpu) + "% · MC " + Num0(mc) + "%"
                    : Num0(gpu) + "%";
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/gpu_load", Array.Empty<object>()), gpuText, vramWarn));
            }
            if (facts.VramUsedMB is { } vum && facts.VramTotalMB is { } vtm && vtm > 0)
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/gpu_vram", Array.Empty<object>()),
                    FormatVram(vum, vtm), gpuVramWarn));
            // Temperature and encoder rows are skipped for zero readings, but their warning flags
            // are worked out separately above.
            if (facts.GpuTempC is double gt2 && double.IsFinite(gt2) && gt2 > 0)
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/gpu_temp", Array.Empty<object>()),
                    Num0(gt2) + "°C", gpuTempWarn));
            if (facts.GpuEncoderPercent is double enc && double.IsFinite(enc) && enc > 0)
                runtime.Add(new InfoPanelRow(L("sidebar/ia/info/gpu_encoder", Array.Empty<object>()),
                    Num0(enc) + "%", enc >= 90));
        }

        var preview = new List<InfoPanelRow>(8);
        if (state != SourceOutputState.NoSignal)
        {
            // The preview size is the output size when upscaled and the source size otherwise,
            // with the display refresh rate appended when it is valid.
            var previewW = SourceOutputSummary.IsUpscaled(core) ? core.OutputWidth : core.SourceWidth;
            var previewH = SourceOutputSummary.IsUpscaled(core) ? core.OutputHeight : core.SourceHeight;
            var previewText = SourceOutputSummary.Extent(previewW, previewH);
            if (Valid(facts.DisplayHz))
                previewText += " · " + Num0(facts.DisplayHz) + " Hz";
            preview.Add(new InfoPanelRow(L("sidebar/ia/info/preview", Array.Empty<object>()), previewText));
        }
        // An active recording with elapsed time shows the localized elapsed text; in every other
        // case the caller's summary is used, which may be blank, and the row and compact part are
        // then skipped.
        var recordingText = facts.Recording && !string.IsNullOrWhiteSpace(facts.RecordingElapsed)
            ? L("win/sidebar/info/recording_active", new object[] { facts.RecordingElapsed })
            : facts.RecordingSummary;
        if (!string.IsNullOrWhiteSpace(recordingText))
            preview.Add(new InfoPanelRow(L("sidebar/ia/info/recording", Array.Empty<object>()), recordingText, facts.Recording));
        if (!string.IsNullOrWhiteSpace(facts.SnapshotSummary))
            preview.Add(new InfoPanelRow(L("sidebar/ia/info/screenshot", Array.Empty<object>()), facts.SnapshotSummary));
        if (facts.VirtualCameraOn is bool vc)
            preview.Add(new InfoPanelRow(L("sidebar/ia/info/vcam", Array.Empty<object>()),
                L(vc ? "sidebar/ia/on" : "sidebar/ia/off", Array.Empty<object>())));

        bool memoryOverLimit = facts.MemoryPercent is double mp && mp > MemoryWarnPercent;
        bool thermalHeat = facts.ThermalLevel is int th && th >= ThermalWarnLevel;

        // The system row needs both CPU and memory readings, but it warns only on memory.
        if (facts.CpuPercent is double cpu && facts.MemoryPercent is double mem)
            preview.Add(new InfoPanelRow(
                L("sidebar/ia/info/system", Array.Empty<object>()),
                L("win/sidebar/info/system_value", new object[] { Num0(cpu) + "%", Num0(mem) + "%" }),
                memoryOverLimit));
        // The thermal row shows the caller's text, while its warning comes separately from
        // ThermalLevel.
        if (!string.IsNullOrWhiteSpace(facts.ThermalText))
            preview.Add(new InfoPanelRow(
                L("win/sidebar/info/thermal", Array.Empty<object>()),
                facts.ThermalText,
                thermalHeat));
        if (!string.IsNullOrWhiteSpace(facts.SessionTime))
            preview.Add(new InfoPanelRow(L("sidebar/ia/info/time", Array.Empty<object>()), facts.SessionTime));

        string compact;
        // With no signal, the compact line is the summary's own compact text, and pipeline details
        // never appear in it.
        if (state == SourceOutputState.NoSignal)
        {
            compact = text.Compact;
        }
        else
        {
            // The compact line always starts with "source → output". Running adds modules, GPU
            // load and P95 over budget; any state but NoSignal can add recording. Parts are joined
            // with " · ".
            var parts = new List<string>(6) { SourceShort(core) + " → " + OutputShort(core, state, text, t) };
            if (state == SourceOutputState.Running)
            {
                var mods = ModuleNames(core, t);
                if (mods.Length > 0)
                    parts.Add(mods);
                if (facts.GpuUsagePercent is double cg && double.IsFinite(cg))
                    parts.Add("GPU " + Num0(cg) + "%");
                if (core.GpuP95Ms > 0.01 && core.BudgetMs > 0.05)
                    parts.Add("P95 " + Num1(core.GpuP95Ms) + "/" + Num1(core.BudgetMs) + "ms");
            }
            if (!string.IsNullOrWhiteSpace(recordingText))
                parts.Add(L("sidebar/ia/info/recording", Array.Empty<object>()) + " " + recordingText);
            compact = string.Join(" · ", parts);
        }

        // The header warns when any individual check fires. Device warnings such as signal or
        // frame-rate drop are not included.
        var headerWarn = pipelineWarn || dropWarn || memoryOverLimit || thermalHeat || vramWarn || gpuVramWarn || gpuTempWarn
                         || facts.DegradeLevel > 0;
        return new InfoPanelModel(compact, headerWarn, device, runtime, preview);
    }

    /// <summary>
    /// Produces the collapsed-view badges from the same facts, following the same state rules and
    /// warning thresholds as Build, but with shorter text.
    /// </summary>
    public static CollapsedTelemetryBadges BuildCollapsedBadges(InfoPanelFacts facts, Func<string, object[], string> t)
    {
        string L(string key, object[] args) => t(key, args);
        var core = facts.Core;
        var state = SourceOutputSummary.ResolveState(core);
        var text = SourceOutputSummary.Build(core, t);
        // With no signal only the source pill label and compact text are filled; every badge is
        // empty or null, and every flag is false.
        if (state == SourceOutputState.NoSignal)
            return new CollapsedTelemetryBadges(false, L("sidebar/ia/info/pill_source", Array.Empty<object>()), text.Compact, string.Empty, string.Empty, false, false,
                Array.Empty<string>(), null, false, null, false, null, false, false);

        var isRunning = state == SourceOutputState.Running;
        var sourceShort = SourceShort(core);
        var outputShort = OutputShort(core, state, text, t);
        var modules = new List<string>(6);
        if (isRunning)
        {
            // Same fixed order as ModuleNames, but with no "none" fallback, so the list stays
            // empty when nothing is active.
            foreach (var k in ModuleOrder)
                if (core.ActiveModules.Contains(k, StringComparer.Ordinal))
                    modules.Add(t("status_bar/mod/" + k, Array.Empty<object>()));
            if (SourceOutputSummary.IsUpscaled(core))
                modules.Add(L("sidebar/ia/info/upscale", Array.Empty<object>()));
            if (core.FrameGen == SourceOutputFrameGen.Active)
                modules.Add(L("sidebar/ia/info/frame_gen", Array.Empty<object>()));
        }

        string? gpuBadge = null;
        // These two mirror Build's GPU-usage and VRAM-ratio checks, and they feed one combined GPU
        // badge warning.
        var vramBadgeWarn = facts.GpuUsagePercent is double cgb && double.IsFinite(cgb) && cgb >= 90;
        var vramAbsWarn = facts.VramUsedMB is { } vub && facts.VramTotalMB is { } vtb && vtb > 0 && (double)vub / vtb >= 0.90;
        // GPU load wins when present, with VRAM appended if known. VRAM alone gets its own "VRAM"
        // prefix. With neither, the badge stays null.
        if (facts.GpuUsagePercent is double cg && double.IsFinite(cg))
        {
            gpuBadge = "GPU " + Num0(cg) + "%";
            if (facts.VramUsedMB is { } vram && facts.VramTotalMB is { } total && total > 0)
                gpuBadge += " · " + FormatVramShort(vram, total);
        }
        else if (facts.VramUsedMB is { } vuOnly && facts.VramTotalMB is { } vtOnly && vtOnly > 0)
        {
            gpuBadge = "VRAM " + FormatVramShort(vuOnly, vtOnly);
        }

        string? p95Badge = null;
        var pipelineWarn = GpuOverBudget(core);
        // A P95 badge appears only while running. The budget part is added only when the budget is
        // above 0.05 ms.
        if (isRunning && core.GpuP95Ms > 0.01)
            p95Badge = core.BudgetMs > 0.05
                ? "P95 " + Num1(core.GpuP95Ms) + "/" + Num1(core.BudgetMs) + "ms"
                : "P95 " + Num1(core.GpuP95Ms) + "ms";

        string? recordingBadge = null;
        // Unlike Build, a plain recording summary is prefixed here with the recording label.
        if (facts.Recording && !string.IsNullOrWhiteSpace(facts.RecordingElapsed))
            recordingBadge = L("win/sidebar/info/recording_active", new object[] { facts.RecordingElapsed! });
        else if (!string.IsNullOrWhiteSpace(facts.RecordingSummary))
            recordingBadge = L("sidebar/ia/info/recording", Array.Empty<object>()) + " " + facts.RecordingSummary;

        bool memBadgeWarn = facts.MemoryPercent is double mm && mm > MemoryWarnPercent;
        bool thermBadgeWarn = facts.ThermalLevel is int th && th >= ThermalWarnLevel;
        var dropBadgeWarn = facts.DroppedFrames > 0;
        // Combines the same causes as Build's header warning, so the collapsed and expanded views
        // agree.
        var anyWarn = pipelineWarn || dropBadgeWarn || memBadgeWarn || thermBadgeWarn || vramBadgeWarn || vramAbsWarn
                      || facts.DegradeLevel > 0;

        return new CollapsedTelemetryBadges(
            true,
            L("sidebar/ia/info/pill_source", Array.Empty<object>()),
            sourceShort,
            isRunning ? L("sidebar/ia/info/pill_enhanced", Array.Empty<object>()) : L("sidebar/ia/info/pill_passthrough", Array.Empty<object>()),
            isRunning ? outputShort : state == SourceOutputState.Passthrough ? string.Empty : outputShort,
            isRunning,
            !isRunning,
            modules,
            gpuBadge,
            vramBadgeWarn || vramAbsWarn,
            p95Badge,
            pipelineWarn,
            recordingBadge,
            facts.Recording,
            anyWarn);
    }

    /// <summary>
    /// Describes what a recording will contain: a localized label for the chosen source, followed
    /// by the size and rate when they are known. With no valid source size, only the label is
    /// returned.
    /// </summary>
    public static string FormatRecordingSummary(
        RecordingSourceChoice effectiveChoice,
        bool enhancementRunning,
        int srcW, int srcH,
        int outW, int outH,
        double nominalFps,
        double measuredFps,
        SourceOutputFrameGen frameGen,
        double frameGenOutputFps,
        Func<string, object[], string> t)
    {
        // Any choice other than Original or MatchPreview is labelled as enhanced.
        var key = effectiveChoice switch
        {
            RecordingSourceChoice.Original => "sidebar/ia/picture/raw",
            RecordingSourceChoice.MatchPreview => "sidebar/ia/picture/match",
            _ => "sidebar/ia/picture/enhanced",
        };
        var label = t(key, Array.Empty<object>());
        if (srcW <= 0 || srcH <= 0)
            return label;

        // Output dimensions are used only for MatchPreview while enhancement runs with a positive
        // output size; every other case records at source size.
        var useOut = effectiveChoice == RecordingSourceChoice.MatchPreview && enhancementRunning && outW > 0 && outH > 0;
        var w = useOut ? outW : srcW;
        var h = useOut ? outH : srcH;
        var dims = SourceOutputSummary.Extent(w, h);
        // The frame-generation rate applies under the same MatchPreview-and-running condition.
        // Otherwise the nominal rate is preferred, then the measured one. For example,
        // MatchPreview, running, output 3840 by 2160 and frame-gen 120 gives the label, that
        // extent and "@120".
        var fps = effectiveChoice == RecordingSourceChoice.MatchPreview && enhancementRunning
                  && frameGen == SourceOutputFrameGen.Active && Valid(frameGenOutputFps)
            ? frameGenOutputFps
            : Valid(nominalFps) ? nominalFps : measuredFps;

        if (!Valid(fps))
            return label + " " + dims;
        return label + " " + dims + "@" + Num0(fps);
    }

    /// <summary>
    /// Switches to gigabytes from a 1024 MB total, so 6144 of 8192 shows "6.0 / 8.0 GB", while a
    /// 512 MB total shows "300 / 512 MB".
    /// </summary>
    private static string FormatVram(long usedMB, long totalMB)
    {
        if (totalMB >= 1024)
            return (usedMB / 1024.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " / "
                   + (totalMB / 1024.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " GB";
        return $"{usedMB} / {totalMB} MB";
    }

    /// <summary>
    /// Compact form of FormatVram for badges, for example "6.0/8.0G" or "300/512M".
    /// </summary>
    private static string FormatVramShort(long usedMB, long totalMB)
    {
        if (totalMB >= 1024)
            return (usedMB / 1024.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "/"
                   + (totalMB / 1024.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "G";
        return $"{usedMB}/{totalMB}M";
    }

    public static string SourceShort(SourceOutputFacts f)
    {
        var dims = SourceOutputSummary.Extent(f.SourceWidth, f.SourceHeight);
        var rate = Valid(f.NominalFps) ? f.NominalFps : f.MeasuredFps;
        if (Valid(rate))
            dims += "@" + Num0(rate);
        var pf = SourceOutputSummary.NormalizePixelFormat(f.PixelFormat);
        if (pf.Length > 0)
            dims += " " + pf;
        if (f.SourceHdr is { } hdr)
            dims += hdr ? " HDR" : " SDR";
        return dims;
    }

    /// <summary>
    /// Outside Running this returns the summary's primary output text. While running it gives the
    /// output extent when upscaled, with the frame-generation rate taking precedence over the
    /// source rate.
    /// </summary>
    private static string OutputShort(SourceOutputFacts f, SourceOutputState state, SourceOutputText text, Func<string, object[], string> t)
    {
        if (state != SourceOutputState.Running)
            return text.OutputPrimary;
        var w = SourceOutputSummary.IsUpscaled(f) ? f.OutputWidth : f.SourceWidth;
        var h = SourceOutputSummary.IsUpscaled(f) ? f.OutputHeight : f.SourceHeight;
        var dims = SourceOutputSummary.Extent(w, h);
        var rate = f.FrameGen == SourceOutputFrameGen.Active && Valid(f.FrameGenOutputFps)
            ? f.FrameGenOutputFps
            : Valid(f.NominalFps) ? f.NominalFps : f.MeasuredFps;
        if (Valid(rate))
            dims += "@" + Num0(rate);
        return dims;
    }

    /// <summary>
    /// The fixed display order for module names. Keys are matched ordinally, so case must match
    /// exactly.
    /// </summary>
    private static readonly string[] ModuleOrder = { "clean", "detail", "hdr", "picture", "exclusion" };

    private static string ModuleNames(SourceOutputFacts f, Func<string, object[], string> t)
    {
        var parts = new List<string>(6);
        foreach (var k in ModuleOrder)
            if (f.ActiveModules.Contains(k, StringComparer.Ordinal))
                parts.Add(t("status_bar/mod/" + k, Array.Empty<object>()));
        if (SourceOutputSummary.IsUpscaled(f))
            parts.Add(t("sidebar/ia/info/upscale", Array.Empty<object>()));
        if (f.FrameGen == SourceOutputFrameGen.Active)
            parts.Add(t("sidebar/ia/info/frame_gen", Array.Empty<object>()));
        // When nothing is active, a localized "none" text is returned instead of an empty string.
        return parts.Count > 0 ? string.Join(" ", parts) : t("status_bar/mod/none", Array.Empty<object>());
    }

    private static string FpsValue(SourceOutputFacts f, Func<string, object[], string> t)
    {
        var has0 = Valid(f.NominalFps);
        var has1 = Valid(f.MeasuredFps);
        if (has0 && has1)
            return t("win/sidebar/info/fps_both", new object[] { Num0(f.NominalFps), Num1(f.MeasuredFps) });
        if (has0) return Num0(f.NominalFps);
        if (has1) return Num1(f.MeasuredFps);
        return string.Empty;
    }

    public static string LevelBar(double level)
    {
        // The level is clamped to 0..1 and scaled to five dots, with halves rounding up. For
        // example, 0.5 gives 2.5, rounded to 3, shown as "●●●○○".
        int filled = (int)Math.Round(Math.Clamp(level, 0, 1) * 5, MidpointRounding.AwayFromZero);
        return new string('●', filled) + new string('○', 5 - filled);
    }

    /// <summary>
    /// A rate or reading counts only when it is finite and above 0.5, which also rules out zero,
    /// negative values and NaN.
    /// </summary>
    private static bool Valid(double v) => double.IsFinite(v) && v > 0.5;
    /// <summary>
    /// Math.Round uses banker's rounding by default, so 2.5 becomes "2" and 3.5 becomes "4".
    /// </summary>
    private static string Num0(double v) => Math.Round(v).ToString("0", System.Globalization.CultureInfo.InvariantCulture);
    private static string Num1(double v) => v.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Trailing zeros are dropped, so 2.0 prints as "2" and 1.333 as "1.33".
    /// </summary>
    private static string Num2(double v) => v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
}
