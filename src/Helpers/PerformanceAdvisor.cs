/*
 * Samples preview enhancement load on every Tick and hands each sample to a shared tracker. The
 * tracker returns the advice view, which is published through Current and the Changed event.
 * Alongside this, TryCalibrate lowers the upscale tier at most once per calibration key when a
 * smart preset's GPU p95 time exceeds its budget line. The user actions (accept, keep, never
 * remind, restore) change the enhancement user state, tell the tracker, and publish an empty or
 * hidden view. All state lives in static fields shared by these calls, and the remaining members
 * turn a view into localized banner and chip text.
 */
using SelvoNor.Controls;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.ViewModels;

namespace SelvoNor.Helpers;

/// <summary>
/// Watches preview enhancement load and advises (or automatically applies) a lower upscale
/// tier or turning frame generation off, and offers to restore the previous settings.
/// </summary>
internal static class PerformanceAdvisor
{
    private const string LogTag = "PerfAdvice";
    /// <summary>
    /// Settings keys for the stored mode integer, the persisted never-remind signatures and the
    /// persisted calibration keys.
    /// </summary>
    private const string ModeKey = "perf_advice.mode";
    private const string NeverKey = "perf_advice.never";
    private const string CalibratedKey = "perf_advice.calibrated";
    /// <summary>
    /// Tick clears a notice at the first tick at or after this deadline. For example, a notice
    /// shown at 100.0 s is cleared at the first tick at 108.0 s or later.
    /// </summary>
    private const double NoticeSeconds = 8.0;

    /// <summary>
    /// Turns each sample into an advice view. Its session is reset whenever Mode changes.
    /// </summary>
    private static readonly PerformanceAdviceTracker s_tracker = new();
    /// <summary>
    /// Signatures the user kept for this process only. Unlike Never, this set is not persisted.
    /// </summary>
    private static readonly HashSet<string> s_keptThisRun = new(StringComparer.Ordinal);

    private static HashSet<string> s_never;
    private static HashSet<string> s_calibrated;
    /// <summary>
    /// Super-resolution settings from before the first user-accepted lowering. The ??= in
    /// ApplyHeight keeps the earliest value, so Restore returns to the original settings after
    /// several lowerings.
    /// </summary>
    private static (EnhancementSrTarget SrTarget, bool SuperResolution)? s_beforeLower;
    /// <summary>
    /// Set only when the user accepts turning frame generation off, so Restore re-enables it only
    /// in that case.
    /// </summary>
    private static bool s_frameGenTurnedOff;
    /// <summary>
    /// Null until the first Tick, which makes both keep actions no-ops until then.
    /// </summary>
    private static string s_signature;
    /// <summary>
    /// In-memory guard for the last key acted on, alongside the persisted Calibrated set.
    /// </summary>
    private static string s_calibrationSignature;
    private static string s_calibrationContext;
    /// <summary>
    /// -1 while not running. Otherwise it holds the time at which the current calibration context
    /// started.
    /// </summary>
    private static double s_runningSince = -1.0;
    /// <summary>
    /// Preset and super-resolution values applied by calibration, so SmartPresetModified does not
    /// count calibration's own change as a user edit.
    /// </summary>
    private static (SmartPresetKind Preset, EnhancementSrTarget SrTarget, bool SuperResolution)? s_calibratedBaseline;
    private static string s_notice;
    private static double s_noticeUntil;
    /// <summary>
    /// Last logged kind, verdict and auto level, compared by LogTransitions.
    /// </summary>
    private static PerfAdviceKind s_lastKind;
    private static PerfVerdict s_lastVerdict;
    private static int s_lastAutoLevel;
    private static MainViewModel s_lastVm;

    internal static event Action Changed;

    internal static PerfAdviceView Current { get; private set; } = PerfAdviceView.Empty;

    internal static string CurrentSettingText { get; private set; } = string.Empty;

    internal static string Notice => s_notice;

    internal static PerfAdviceMode Mode
    {
        // A missing stored value reads as 0, and out-of-range values are clamped, so a stored 5
        // reads as 2.
        get => (PerfAdviceMode)Math.Clamp(AppSettings.Instance.Get<int>(ModeKey, 0), 0, 2);
        set
        {
            // Returning early avoids resetting the tracker session and republishing when the mode
            // does not change.
            if (value == Mode)
            {
                return;
            }
            AppSettings.Instance.Set<int>(ModeKey, (int)value);
            Logger.Log(LogTag, $"mode -> {value}");
            // After the new mode is stored, the session restarts, the native budget policy is
            // refreshed and an empty view clears any banner.
            s_tracker.ResetSession();
            PreviewVideoEnhancement.RefreshNativeBudgetPolicy();
            Publish(PerfAdviceView.Empty);
        }
    }

    /// <summary>
    /// AutoLower maps to 2, Ignore maps to 3, and every other mode maps to 1.
    /// </summary>
    internal static int NativeBudgetPolicy => Mode switch
    {
        PerfAdviceMode.AutoLower => 2,
        PerfAdviceMode.Ignore => 3,
        _ => 1,
    };

    private static HashSet<string> Never =>
        s_never ??= ToSet(AppSettings.Instance.Get<string[]>(NeverKey, null));

    private static HashSet<string> Calibrated =>
        s_calibrated ??= ToSet(AppSettings.Instance.Get<string[]>(CalibratedKey, null));

    /// <summary>
    /// A null array gives an empty set. Blank entries are dropped and comparison is ordinal.
    /// </summary>
    private static HashSet<string> ToSet(string[] values) =>
        new((values ?? Array.Empty<string>()).Where(s => !string.IsNullOrWhiteSpace(s)), StringComparer.Ordinal);

    internal static bool HasNeverEntries => Never.Count > 0;

    internal static void ResetNeverReminders()
    {
        // Clears the session-only keeps too, then persists an empty array.
        Never.Clear();
        s_keptThisRun.Clear();
        AppSettings.Instance.Set<string[]>(NeverKey, Array.Empty<string>());
        Logger.Log(LogTag, "never-remind list cleared");
    }

    internal static void Tick(MainViewModel vm)
    {
        // Converts milliseconds since system start to seconds, so 123456 ms becomes 123.456.
        var now = Environment.TickCount64 / 1000.0;
        var state = PreviewVideoEnhancement.CurrentUserState;
        var config = PreviewVideoEnhancement.CurrentConfig;
        var diag = default(CaptureCore.VideoEnhancementDiagnosticsV21);
        // TryGetDiagnostics is evaluated last, so diag is filled only when every earlier check
        // passes. Otherwise it stays default.
        var running = state.GlobalEnabled
            && config.Enabled != 0
            && PreviewVideoEnhancement.IsEntitled
            && !PreviewVideoEnhancement.IsWaitingForRenderer
            && PreviewVideoEnhancement.TryGetDiagnostics(out diag);
        var hasPro = PreviewVideoEnhancement.TryGetProDiagnostics(out var pro) && pro.StructSize != 0u;
        // Frame generation counts as active only when the mode is 8. Running is then narrowed to
        // modes 1, 7 or 8.
        var frameGenActive = running && diag.ActiveMode == 8;
        running = running && (diag.ActiveMode is 1 or 7 || frameGenActive);

        var sourceWidth = vm?.CaptureService.CurrentWidth ?? 0;
        var sourceHeight = vm?.CaptureService.CurrentHeight ?? 0;
        // Prefers the pro unique source rate when it is above 0.5. Otherwise it falls back to the
        // capture's measured rate, or 0 without a view model.
        var sourceFps = hasPro && pro.SourceUniqueFps > 0.5
            ? pro.SourceUniqueFps
            : (vm?.CaptureService.MeasuredFps ?? 0.0);
        var recording = vm != null && (vm.IsRecording || vm.IsInstantReplayRunning);

        // Counters are zero while not running, and the frame-generation multiplier is at least 1.
        var sample = new PerfSample(
            now,
            running,
            recording,
            frameGenActive,
            sourceFps,
            hasPro ? Math.Max(1, pro.ActiveFrameGenMultiplier) : 1,
            running ? diag.BusySkips : 0UL,
            running ? diag.EnhancedPresents : 0UL,
            running ? diag.GpuP95Ms : 0.0,
            sourceHeight,
            running ? diag.WorkingHeight : 0,
            hasPro ? pro.BudgetDegradeLevel : 0);

        // For example, SR on at Res1440p with frame generation on and AI level 2 gives
        // "Res1440p-fg1-ai2", while SR off gives "nosr-fg0-ai2".
        var settings = $"{(state.SuperResolution ? state.SrTarget.ToString() : "nosr")}-fg{(state.FrameGen ? 1 : 0)}-ai{state.AiDetailLevel}";
        s_signature = PerformanceAdvicePolicy.Signature(vm?.SystemMonitor.GpuName, sourceWidth, sourceHeight, sourceFps, settings);
        // Advice is suppressed when this exact signature was kept for this run or marked never
        // remind.
        var suppressed = s_keptThisRun.Contains(s_signature) || Never.Contains(s_signature);
        var view = s_tracker.Step(in sample, Mode, suppressed);
        CurrentSettingText = SettingText(sample.WorkingHeight, sourceHeight);

        // The summary is a nullable dropped-frame fraction. A notice is shown only when the
        // tracker returns one.
        if (s_tracker.TakeRecordingSummary() is { } dropped)
        {
            ShowNotice(L10n.L("perf_advice/recording_summary", new object[] { Percent(dropped) }), now);
            Logger.Log(LogTag, $"recording finished with {dropped:P1} dropped frames");
        }

        TryCalibrate(in sample, state, running, now, vm?.SystemMonitor.GpuName, sourceWidth);

        if (s_notice != null && now >= s_noticeUntil)
        {
            s_notice = null;
        }

        // Logged before Publish, and only when the kind, verdict or auto level changes.
        LogTransitions(in view, in sample);
        Publish(view);
    }

    private static void TryCalibrate(in PerfSample s, EnhancementUserState state, bool running, double now, string gpuName, int sourceWidth)
    {
        var smart = VideoEnhancementControls.ActiveSmartPreset;
        var context = $"{s_signature}|{smart}";
        // Any change of signature or smart preset, or any tick while not running, restarts the
        // clock. Calibration therefore needs 3 seconds of continuous running in one context.
        if (!running || context != s_calibrationContext)
        {
            s_calibrationContext = running ? context : null;
            s_runningSince = running ? now : -1.0;
            return;
        }
        // Waits while no smart preset is active, during the first 3 seconds, or when there is no
        // GPU timing.
        if (smart == default(SmartPresetKind) || now - s_runningSince < 3.0 || s.GpuP95Ms <= 0.0)
        {
            return;
        }

        var key = PerformanceAdvicePolicy.CalibrationKey(gpuName, sourceWidth, s.SourceHeight, s.SourceFps, smart);
        if (key == s_calibrationSignature || Calibrated.Contains(key))
        {
            return;
        }
        if (!PerformanceAdvicePolicy.CalibrationEligible(
                Mode, smart, SmartPresetModified(state, smart), state.SuperResolution, s.Recording,
                s.BudgetDegradeLevel, now - s_runningSince, s.GpuP95Ms, sourceWidth, s.SourceHeight))
        {
            return;
        }

        // The key is recorded and persisted before anything is applied, so each key is calibrated
        // at most once, even when no target results.
        s_calibrationSignature = key;
        Calibrated.Add(key);
        AppSettings.Instance.Set<string[]>(CalibratedKey, Calibrated.ToArray());

        var lineMs = PerformanceAdvicePolicy.GpuLineMs(s.SourceFps, s.FrameGenMultiplier);
        // A null target means the measured time fits the line, so calibration only logs.
        if (PerformanceAdvicePolicy.CalibrationTarget(s.GpuP95Ms, s.WorkingHeight, s.SourceHeight, lineMs) is not { } target)
        {
            Logger.Log(LogTag, $"calibration ok: p95 {s.GpuP95Ms:F1} ms line {lineMs:F1} ms at {s.WorkingHeight}p key={key}");
            return;
        }

        Logger.Log(LogTag, $"calibration: p95 {s.GpuP95Ms:F1} ms > line {lineMs:F1} ms at {s.WorkingHeight}p -> {(target == 0 ? "no upscale" : target + "p")} key={key}");
        // Does not remember the previous settings, so Restore's lowering branch does not undo a
        // calibration.
        ApplyHeight(target, false);
        var applied = PreviewVideoEnhancement.CurrentUserState;
        // Captures the state after ApplyHeight, so the baseline holds the values calibration
        // actually applied.
        s_calibratedBaseline = (smart, applied.SrTarget, applied.SuperResolution);
        ShowNotice(L10n.L("perf_advice/calibrated", new object[] { TierText(target) }), now);
    }

    private static bool SmartPresetModified(EnhancementUserState state, SmartPresetKind smart)
    {
        // Having no smart preset, or having a custom preset active, counts as modified, which
        // feeds the eligibility check.
        if (smart == default(SmartPresetKind))
        {
            return true;
        }
        if (VideoEnhancementControls.ActiveCustomPresetName != null)
        {
            return true;
        }
        // The expected state comes from the preset planned at 60.0. Its super-resolution fields
        // are then replaced by the calibrated baseline for the same preset.
        var expected = VideoEnhancementControls.BuildSmartUserState(VideoEnhancementControls.PlanSmartPreset(smart, 60.0), state);
        if (s_calibratedBaseline is { } baseline && baseline.Preset == smart)
        {
            expected = expected with { SrTarget = baseline.SrTarget, SuperResolution = baseline.SuperResolution };
        }
        return EnhancementUserStateMapper.IsModifiedFrom(state, expected);
    }

    internal static void AcceptRecommendation()
    {
        // Turning frame generation off takes precedence over any recommended height.
        if (Current.RecommendFrameGenOff)
        {
            Logger.Log(LogTag, $"user turned frame generation off (drop {Current.DropPercent:F1}%, p95 {Current.GpuP95Ms:F1} ms)");
            PreviewVideoEnhancement.MutateUserState(st => st with { FrameGen = false });
            s_frameGenTurnedOff = true;
            s_tracker.NoteFrameGenOff();
            Publish(PerfAdviceView.Empty);
            return;
        }

        var height = Current.RecommendedHeight;
        // A negative height means there is no tier to apply.
        if (height < 0)
        {
            return;
        }
        Logger.Log(LogTag, $"user lowered to {(height == 0 ? "no upscale" : height + "p")} (drop {Current.DropPercent:F1}%, p95 {Current.GpuP95Ms:F1} ms)");
        // Read before ApplyHeight so the tracker receives the height that was in effect before
        // lowering, or 0 when no diagnostics are available.
        var previousHeight = CurrentWorkingHeight();
        ApplyHeight(height, true);
        s_tracker.NoteLowered(previousHeight);
        Publish(PerfAdviceView.Empty);
    }

    internal static void KeepForThisRun()
    {
        if (s_signature == null)
        {
            return;
        }
        s_keptThisRun.Add(s_signature);
        Logger.Log(LogTag, "keep current settings this run: " + s_signature);
        // The banner is hidden at once. From the next Tick on, the signature makes the tracker
        // step as suppressed.
        var view = Current with { Kind = PerfAdviceKind.None };
        Publish(view);
    }

    internal static void KeepAndNeverRemind()
    {
        if (s_signature == null)
        {
            return;
        }
        Never.Add(s_signature);
        // Persisted immediately, so the suppression survives restarts until ResetNeverReminders
        // runs.
        AppSettings.Instance.Set<string[]>(NeverKey, Never.ToArray());
        Logger.Log(LogTag, "never remind: " + s_signature);
        var view = Current with { Kind = PerfAdviceKind.None };
        Publish(view);
    }

    internal static void ExpandBanner()
    {
        s_tracker.ExpandBanner(Environment.TickCount64 / 1000.0);
        // Ticks at once so the expanded view is published without waiting for the next scheduled
        // tick.
        Tick(s_lastVm);
    }

    internal static void Restore()
    {
        var kind = Current.Kind;
        Logger.Log(LogTag, $"restore from {kind}");

        // Frame generation is re-enabled only when the offer concerns it and this class turned it
        // off.
        if (kind == PerfAdviceKind.RestoreOffer && Current.RestoreFrameGen && s_frameGenTurnedOff)
        {
            PreviewVideoEnhancement.MutateUserState(st => st with { FrameGen = true });
            s_frameGenTurnedOff = false;
        }
        else if (kind == PerfAdviceKind.RestoreOffer && s_beforeLower is { } before)
        {
            PreviewVideoEnhancement.MutateUserState(st => st with { SrTarget = before.SrTarget, SuperResolution = before.SuperResolution });
            s_beforeLower = null;
        }
        else
        {
            // With nothing remembered to restore, this signals a pause/resume boundary and
            // reapplies the current config while enhancement is globally enabled.
            PreviewVideoEnhancement.NotifySessionBoundary(PreviewVideoEnhancement.ResetReasonKind.PauseResume);
            if (PreviewVideoEnhancement.CurrentUserState.GlobalEnabled)
            {
                var config = PreviewVideoEnhancement.CurrentConfig;
                PreviewVideoEnhancement.Apply(in config);
            }
        }

        // The tracker is told about the restore in every branch.
        s_tracker.NoteRestored();
        Publish(PerfAdviceView.Empty);
    }

    internal static void Attach(MainViewModel vm)
    {
        s_lastVm = vm;
    }

    private static int CurrentWorkingHeight() =>
        PreviewVideoEnhancement.TryGetDiagnostics(out var diag) ? diag.WorkingHeight : 0;

    /// <summary>
    /// Maps a height to a tier: 2160 and above gives 4K, 1440 and above gives 1440p, 0 turns super
    /// resolution off and leaves the target unchanged, and anything else gives 1080p. For example,
    /// 1800 gives 1440p.
    /// </summary>
    private static void ApplyHeight(int height, bool rememberForRestore)
    {
        var state = PreviewVideoEnhancement.CurrentUserState;
        if (rememberForRestore)
        {
            s_beforeLower ??= (state.SrTarget, state.SuperResolution);
        }
        PreviewVideoEnhancement.MutateUserState(s =>
        {
            if (height >= 2160)
            {
                return s with { SrTarget = EnhancementSrTarget.Res4K };
            }
            if (height >= 1440)
            {
                return s with { SrTarget = EnhancementSrTarget.Res1440p };
            }
            if (height == 0)
            {
                return s with { SuperResolution = false };
            }
            return s with { SrTarget = EnhancementSrTarget.Res1080p };
        });
    }

    private static void ShowNotice(string text, double now)
    {
        s_notice = text;
        s_noticeUntil = now + NoticeSeconds;
    }

    private static void LogTransitions(in PerfAdviceView v, in PerfSample s)
    {
        // Only state changes are logged, not every tick.
        if (v.Kind == s_lastKind && v.Verdict == s_lastVerdict && v.AutoLevel == s_lastAutoLevel)
        {
            return;
        }
        Logger.Log(LogTag,
            $"{s_lastKind}/{s_lastVerdict} -> {v.Kind}/{v.Verdict} mode={Mode} drop={v.DropPercent:F1}% p95={s.GpuP95Ms:F1}ms line={v.GpuLineMs:F1}ms "
            + $"src={s.SourceHeight}p@{s.SourceFps:F0} work={s.WorkingHeight}p level={s.BudgetDegradeLevel} rec={(s.Recording ? 1 : 0)} rec4={v.RecommendedHeight}");
        s_lastKind = v.Kind;
        s_lastVerdict = v.Verdict;
        s_lastAutoLevel = v.AutoLevel;
    }

    private static void Publish(PerfAdviceView view)
    {
        // Current is set before the event fires, so handlers read the new view.
        Current = view;
        Changed?.Invoke();
    }

    /// <summary>
    /// Below 10% one decimal place is kept, otherwise none, so 0.034 gives "3.4%" and 0.256 gives
    /// "26%".
    /// </summary>
    internal static string Percent(double fraction) =>
        $"{Math.Round(fraction * 100.0, fraction < 0.1 ? 1 : 0)}%";

    internal static string HeightLabel(int height) => height >= 2160 ? "4K" : $"{height}p";

    internal static string LowerButtonText(in PerfAdviceView v) =>
        v.RecommendFrameGenOff
            ? L10n.L("perf_advice/action/frame_gen_off")
            : L10n.L("perf_advice/action/lower", new object[] { TierText(v.RecommendedHeight) });

    internal static string TierText(int height) =>
        height > 0
            ? L10n.L("perf_advice/tier/upscale", new object[] { HeightLabel(height) })
            : L10n.L("perf_advice/tier/native");

    /// <summary>
    /// A working height above the source height reads as an upscale. For example, working 2160 over
    /// source 1080 gives the 4K upscale text, working 720 gives "720p", and working 0 gives an
    /// empty string.
    /// </summary>
    private static string SettingText(int workingHeight, int sourceHeight)
    {
        if (workingHeight > 0 && sourceHeight > 0 && workingHeight > sourceHeight)
        {
            return L10n.L("perf_advice/tier/upscale", new object[] { HeightLabel(workingHeight) });
        }
        return workingHeight <= 0 ? string.Empty : HeightLabel(workingHeight);
    }

    internal static string BannerTitle(in PerfAdviceView v) =>
        L10n.L(v.Verdict == PerfVerdict.CannotKeepUp ? "perf_advice/cannot_keep_up/title" : "perf_advice/strained/title");

    internal static string BannerDetail(in PerfAdviceView v)
    {
        // DropPercent is in percent. Under 5 with GPU timing, the detail shows time against
        // GpuLineMs / 0.85, so a line of 13.6 ms shows 16.0.
        if (v.DropPercent < 5.0 && v.GpuP95Ms > 0.0)
        {
            return L10n.L("perf_advice/detail_gpu", new object[] { CurrentSettingText, v.GpuP95Ms.ToString("F1"), (v.GpuLineMs / 0.85).ToString("F1") });
        }
        return L10n.L("perf_advice/detail", new object[] { CurrentSettingText, Percent(v.DropPercent / 100.0) });
    }

    internal static string ChipText(in PerfAdviceView v)
    {
        var restore = " · " + L10n.L("perf_advice/action/restore");
        switch (v.Kind)
        {
            case PerfAdviceKind.Chip:
                return L10n.L("perf_advice/chip/strained");
            case PerfAdviceKind.AutoLowered:
                // A ready recovery takes priority, then an auto level of 4 or more shows as
                // paused, and otherwise the chip shows the current height.
                if (v.RecoverReady)
                {
                    return L10n.L("perf_advice/recover/ready_short") + restore;
                }
                if (v.AutoLevel >= 4)
                {
                    return L10n.L("perf_advice/chip/auto_paused") + restore;
                }
                return L10n.L("perf_advice/chip/auto_lowered", new object[] { AutoLoweredLabel(in v) }) + restore;
            case PerfAdviceKind.RestoreOffer:
                return L10n.L("perf_advice/recover/title", new object[] { v.RestoreFrameGen ? L10n.L("perf_advice/tier/frame_gen") : TierText(v.RestoreHeight) }) + restore;
            case PerfAdviceKind.GpuError:
                return L10n.L("perf_advice/hard/gpu_error") + restore;
            default:
                // Every other kind shows the pending notice, which is null once it has expired.
                return s_notice;
        }
    }

    private static string AutoLoweredLabel(in PerfAdviceView v)
    {
        // Reads the live working height rather than a value stored in the view.
        var height = CurrentWorkingHeight();
        return height <= 0 ? L10n.L("perf_advice/tier/native") : HeightLabel(height);
    }
}
