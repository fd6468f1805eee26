using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Decides when the studio is sustaining too few real frames for the selected stream target and
/// what to tell the user. Feed it one snapshot per second from the one-second tick. Window is
/// ~5 s.
/// </summary>
public sealed class PerformanceAdviceTracker
{
    // Drop-rate window: ~5 one-second samples of (busy skips, enhanced presents).
    private readonly Queue<(ulong Skips, ulong Presents)> _window = new();
    /// <summary>
    /// Null until the first running sample, so that sample only seeds the totals and adds nothing
    /// to the window.
    /// </summary>
    private ulong? _lastSkips, _lastPresents;        // previous cumulative totals (session-scoped)

    private PerfVerdict _verdict = PerfVerdict.Ok;
    /// <summary>
    /// -1 means "not currently holding"; otherwise each holds the Seconds value when that condition
    /// started.
    /// </summary>
    private double _strainedSince = -1, _cannotSince = -1, _okSince = -1, _goodSince = -1;
    private double _bannerShownAt = -1;
    private bool _bannerCollapsed;
    private PerfVerdict _bannerVerdict = PerfVerdict.Ok;

    // Per-take totals for the post-stop notice.
    private ulong _recSkips, _recPresents;
    /// <summary>
    /// Edge detection for the take: the summary is produced on the true-to-false transition of
    /// Recording.
    /// </summary>
    private bool _wasRecording;
    private double? _pendingRecordingSummary;

    /// <summary>Output height the adaptive size has lowered to (1080/900/720), or null at full size.</summary>
    public int? LoweredFromHeight { get; private set; }
    /// <summary>True while adaptive Frame generation is off.</summary>
    public bool LoweredFrameGen { get; private set; }
    /// <summary>Current verdict on the five-second sustained-frame window.</summary>
    public PerfVerdict Verdict => _verdict;

    /// <summary>
    /// Drop fraction of the five-second window (busy skips / all skips+presents). Already
    /// computed by Step on every running sample (the window queue is enqueued only when the
    /// counters advanced, and cleared otherwise) — cheap render read for the persistent
    /// monitor's drop-rate line.
    /// </summary>
    public double LastDropFraction { get; private set; }

    /// <summary>Poll once after stop. Non-null only if the take dropped ≥ 1 %.</summary>
    public double? TakeRecordingSummary()
    {
        // Read-and-clear, so each take's summary is delivered at most once.
        var r = _pendingRecordingSummary;
        _pendingRecordingSummary = null;
        return r;
    }

    /// <summary>Run/project boundary. Clears history and hysteresis but not the card's remembered
    /// size — only the user or a new display change starts fresh (spec).</summary>
    public void ResetSession()
    {
        // ResetSession runs on every non-running sample, so stopping also clears the whole window
        // and verdict.
        _window.Clear();
        _lastSkips = null;
        _lastPresents = null;
        _verdict = PerfVerdict.Ok;
        _strainedSince = _cannotSince = _okSince = _goodSince = -1;
        _bannerShownAt = -1;
        _bannerCollapsed = false;
        _bannerVerdict = PerfVerdict.Ok;
        LastDropFraction = 0;
        // LoweredFromHeight / LoweredFrameGen intentionally survive.
    }

    /// <summary>The "What to reduce" expansion resets the 15 s timer but not the current decision.</summary>
    public void ExpandBanner(double now)
    {
        if (_verdict == PerfVerdict.Ok) return;
        _bannerShownAt = now;
        _bannerCollapsed = false;
    }

    // ---- Adaptation bookkeeping (driven from MainWindow after the studio applies it) ----------

    public void NoteLowered(int fromHeight)
    {
        // ??= keeps the first height lowered from; a second step down does not overwrite it, so a
        // restore returns to the original size.
        LoweredFromHeight ??= Math.Max(0, fromHeight);
        _goodSince = -1;                 // re-qualification restarts for the next step
        ResetVerdictOnly();
    }

    /// <summary>
    /// Clearing the window and verdict here stops the first seconds after the change from counting
    /// as drops.
    /// </summary>
    public void NoteFrameGenOff()
    {
        LoweredFrameGen = true;
        _goodSince = -1;
        ResetVerdictOnly();
    }

    public void NoteRestored()
    {
        // Restores both size and frame generation at once, and re-qualification starts over.
        LoweredFromHeight = null;
        LoweredFrameGen = false;
        _goodSince = -1;
        ResetVerdictOnly();
    }

    /// <summary>Drop the stale 5 s window at the moment we changed what's delivered, so the next
    /// second's counters don't look like drops and fire the banner again immediately.</summary>
    private void ResetVerdictOnly() { _window.Clear(); _verdict = PerfVerdict.Ok; _strainedSince = _cannotSince = _okSince = -1;
                                      _bannerShownAt = -1; _bannerCollapsed = false; }

    /// <summary>Step once per second. The banner collapses after 15 s without the driving verdict escalating.</summary>
    public PerfAdviceView Step(in PerfSample s, PerfAdviceMode mode, bool suppressed)
    {
        // GPU failure returns before any state changes, so window, verdict and take totals stay as
        // they were.
        if (s.GpuFailure)
        {
            return PerfAdviceView.Empty with { Kind = PerfAdviceKind.GpuError };
        }
        // A stopped pipeline closes the take first, so its summary is kept before the session is
        // cleared.
        if (!s.Running) { FinishRecordingIfNeeded(false); ResetSession(); return PerfAdviceView.Empty; }

        // ---- drop-rate window ----
        ulong dSkips = 0, dPresents = 0;
        // Needs a previous pair and both counters non-decreasing; a drop in either one means the
        // counters were reset.
        if (_lastSkips is { } ls && _lastPresents is { } lp && s.BusySkips >= ls && s.EnhancedPresents >= lp)
        {
            // Deltas for this second, e.g. skips 120 to 126 and presents 3000 to 3054 give (6,
            // 54).
            dSkips = s.BusySkips - ls; dPresents = s.EnhancedPresents - lp;
            _window.Enqueue((dSkips, dPresents));
            while (_window.Count > 5) _window.Dequeue();
        }
        else
        {
            // Clearing here means the verdict reads Ok and confidence is false until the next
            // advancing sample.
            _window.Clear();  // first sample, or counters went backwards (new session reset)
        }
        _lastSkips = s.BusySkips; _lastPresents = s.EnhancedPresents;

        // Take totals include only seconds where the deltas were valid; a reset second adds zero.
        if (s.Recording) { _recSkips += dSkips; _recPresents += dPresents; }
        FinishRecordingIfNeeded(s.Recording);

        ulong windowSkips = 0, windowTotal = 0;
        // Sum over up to 5 seconds, e.g. (6,54)x5 gives 30 skips of 300 frames, a drop of 0.10.
        foreach (var (sk, pr) in _window) { windowSkips += sk; windowTotal += sk + pr; }
        double drop = windowTotal > 0 ? (double)windowSkips / windowTotal : 0d;
        LastDropFraction = drop;
        double gpuLine = PerformanceAdvicePolicy.GpuLineMs(s.SourceFps, s.FrameGenMultiplier);
        var raw = _window.Count >= 1
            ? PerformanceAdvicePolicy.Classify(drop, s.GpuP95Ms, gpuLine)
            : PerfVerdict.Ok;
        UpdateVerdict(raw, s.Seconds);

        // "Confident" = the window holds at least one sample with a near-zero drop rate AND effort
        // within the working line. Restore offers only fire once this has held for 30 s; an empty
        // window is never confident. Zero effort counts as within line.
        bool confident = _window.Count >= 1 && drop < 0.02 && (s.GpuP95Ms <= 0 || s.GpuP95Ms < gpuLine);
        // Any non-confident second restarts the 30 s qualification from zero.
        _goodSince = confident ? (_goodSince < 0 ? s.Seconds : _goodSince) : -1;
        bool goodSustained = _goodSince >= 0 && (s.Seconds - _goodSince) >= 30;

        var view = new PerfAdviceView(PerfAdviceKind.None, _verdict, drop * 100d, s.GpuP95Ms, gpuLine,
                                      -1, 0, s.BudgetDegradeLevel, false, false, false);

        // Ignore mode still updates verdict and window, so switching modes does not restart
        // history.
        if (mode == PerfAdviceMode.Ignore) return view;

        // While the budget has already degraded on its own, only a recovery readiness flag is
        // shown instead of the banner.
        if (mode == PerfAdviceMode.AutoLower && s.BudgetDegradeLevel > 0)
        {
            return view with { Kind = PerfAdviceKind.AutoLowered, RecoverReady = goodSustained };
        }
        // Frame generation is offered back only when current effort is at most 70 % of the 2x
        // line, so re-enabling has headroom; zero effort never qualifies here.
        if (LoweredFrameGen && goodSustained && !s.Recording
            && s.GpuP95Ms > 0 && s.GpuP95Ms <= 0.7 * PerformanceAdvicePolicy.GpuLineMs(s.SourceFps, 2))
        {
            return view with { Kind = PerfAdviceKind.RestoreOffer, RestoreFrameGen = true };
        }
        // A stored height of 0 skips the fit check and offers the restore directly.
        if (LoweredFromHeight is { } lowered && goodSustained && !s.Recording
            && (lowered == 0 || PerformanceAdvicePolicy.FitsAt(s.GpuP95Ms, s.WorkingHeight, lowered, gpuLine)))
        {
            return view with { Kind = PerfAdviceKind.RestoreOffer, RestoreHeight = lowered };
        }

        // Resetting the banner timer here means the next miss gets a full 15 s banner again.
        if (_verdict == PerfVerdict.Ok || suppressed)
        {
            _bannerShownAt = -1; _bannerCollapsed = false;   // let it re-fire fresh on the next miss
            return view;
        }

        // A negative recommendation means no height fits; then frame generation off is suggested
        // when it is in use.
        int rec = PerformanceAdvicePolicy.RecommendHeight(s.GpuP95Ms, s.WorkingHeight, s.SourceHeight, gpuLine);
        view = view with { RecommendedHeight = rec,
                           RecommendFrameGenOff = rec < 0 && s.FrameGenMultiplier > 1 };

        if (s.Recording)
        {
            // No banner during a live take (spec §9) — the chip carries it.
            return view with { Kind = PerfAdviceKind.Chip };
        }

        // Arm the 15 s full banner when it is fresh, or re-arm it when the verdict escalates after collapsing.
        if (_bannerShownAt < 0 || (_verdict > _bannerVerdict && _bannerCollapsed))
        {
            // Escalating while still expanded does not restart the timer; only a collapsed banner
            // re-arms.
            _bannerShownAt = s.Seconds; _bannerCollapsed = false;
        }
        _bannerVerdict = _verdict;
        // Banner collapses once 15 s have passed since arming, e.g. armed at 100 collapses at 115.
        if (!_bannerCollapsed && s.Seconds - _bannerShownAt >= 15) _bannerCollapsed = true;

        return view with { Kind = _bannerCollapsed ? PerfAdviceKind.Chip : PerfAdviceKind.Banner };
    }

    /// <summary>Promote the raw verdict only after it has held for the window (3 s to Strained, 5 s to Cannot).
    /// Single below-realtime seconds never escalate (spec §4/§10).</summary>
    private void UpdateVerdict(PerfVerdict raw, double now)
    {
        // Strained start also covers CannotKeepUp, so a Cannot run first shows Strained after 3 s,
        // then Cannot after 5 s.
        _strainedSince = raw >= PerfVerdict.Strained ? (_strainedSince < 0 ? now : _strainedSince) : -1;
        _cannotSince = raw == PerfVerdict.CannotKeepUp ? (_cannotSince < 0 ? now : _cannotSince) : -1;
        _okSince = raw == PerfVerdict.Ok ? (_okSince < 0 ? now : _okSince) : -1;

        // Cannot wins immediately once held 5 s, regardless of the current verdict.
        if (_cannotSince >= 0 && now - _cannotSince >= 5.0) { _verdict = PerfVerdict.CannotKeepUp; return; }
        // Strained is applied only from Ok, so it never demotes CannotKeepUp; demotion needs 5 s
        // of raw Ok.
        if (_strainedSince >= 0 && now - _strainedSince >= 3.0 && _verdict == PerfVerdict.Ok)
            _verdict = PerfVerdict.Strained;
        else if (_okSince >= 0 && now - _okSince >= 5.0)
            _verdict = PerfVerdict.Ok;
    }

    private void FinishRecordingIfNeeded(bool recordingNow)
    {
        if (_wasRecording && !recordingNow)
        {
            // A take with no counted frames leaves any earlier summary untouched.
            ulong total = _recSkips + _recPresents;
            if (total > 0)
            {
                double frac = (double)_recSkips / total;
                // Below 1 % the pending summary is cleared, so a clean take hides an older unread
                // one.
                _pendingRecordingSummary = frac >= 0.01 ? frac : null;
            }
            _recSkips = _recPresents = 0;
        }
        // Starting a take zeroes totals so an earlier take cannot leak in.
        if (!_wasRecording && recordingNow) { _recSkips = _recPresents = 0; }
        _wasRecording = recordingNow;
    }
}
