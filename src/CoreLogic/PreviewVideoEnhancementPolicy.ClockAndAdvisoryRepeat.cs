/*
 * Policy helpers for an experimental preview video enhancement path. They decide the opt-in from
 * an environment value, range-check every tuning parameter, and decide whether to reapply settings
 * when the renderer epoch changes. They also derive one ranked advisory from source and pacing
 * metrics and map it to a resource key. The helpers are stateless and independent of each other.
 * Only CapturePreviewClock keeps state, between Reset and successive Stabilize calls within one
 * epoch, turning driver timestamps into increasing presentation timestamps and synthesizing them
 * from receive times when the driver clock stalls or jumps.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SelvoNor.CoreLogic;

public static class PreviewVideoEnhancementPolicy
{
    public enum ResetReason
    {
        SourceSwitch = 1,
        Stop = 2,
        ExtentOrFormatChange = 3,
        PauseResume = 4,
        StructureChange = 5,
    }

    /// <summary>
    /// None is zero, so a default value means no advisory; EvaluatePainPointAdvisory returns
    /// exactly one member per call.
    /// </summary>
    public enum PainPointAdvisory
    {
        None = 0,
        HdrBypassed = 1,
        MjpegInput = 2,
        Redundant4kUpscale = 3,
        Cadence30In60 = 4,
        GpuBudgetPressure = 5,
        PacingJitter = 6,
        PtsClockStabilized = 7,
    }

    public const string ExperimentalEnvVar = "PRIRILIA_V21_VIDEO_ENHANCEMENT";

    public const uint ExpectedConfigStructBytes = 192;

    public const uint ExpectedDiagnosticsStructBytes = 128;

    public static bool IsExperimentalOptInValue(string envValue)
    {
        // Only the exact ordinal string "0" opts out; any other value, including null, empty or "
        // 0", counts as opted in.
        return !string.Equals(envValue, "0", StringComparison.Ordinal);
    }

    public static bool CanDispatchEnable(bool experimentalOptIn, bool requestedEnabled)
    {
        // Disabling can always be dispatched while enabling needs the opt-in, so (false, true) is
        // the only refused combination.
        return experimentalOptIn || !requestedEnabled;
    }

    public static bool ValidateParameters(
        int preset,
        int resolutionMode,
        int dualPassMode,
        int hdrInputMode,
        int aaPlacement,
        int compareMode,
        int rotationQuarterTurns,
        float splitPosition,
        float cleanDenoise,
        float cleanDeband,
        float detailSharpness,
        float detailAntiRinging,
        float hudTextProtection,
        float skinProtection,
        float pictureStrengthMix,
        // Stable defaults when callers omit trailing fields.
        int cleanLayerCount = 0,
        int secondPassDetailEnabled = 0,
        float secondPassSharpness = 0.0f,
        float secondPassAntiRinging = 0.75f)
    {
        // Integer mode fields are checked against closed ranges in order; the first out-of-range
        // field rejects the whole set without saying which one failed.
        if (preset is < 0 or > 5) return false;
        if (resolutionMode is < 0 or > 4) return false;
        if (dualPassMode is < 0 or > 2) return false;
        if (hdrInputMode is < 0 or > 1) return false;
        // Valid range 0..3.
        if (aaPlacement is < 0 or > 3) return false;
        // Valid range 0..4.
        if (compareMode is < 0 or > 4) return false;
        // PRIRILIA_V2_1_63 C19: capture 用 90° 回転で 0..3 のみ受ける。
        if (rotationQuarterTurns is < 0 or > 3) return false;
        // PRIRILIA_V2_1_63: clean cascade depth is bounded to [0, 3].
        if (cleanLayerCount is < 0 or > 3) return false;
        // 二段目 sharpen は bool {0, 1} のみ受ける。
        if (secondPassDetailEnabled is not (0 or 1)) return false;
        // IsFinite runs first because NaN fails both relational tests and would otherwise pass the
        // range pattern; splitPosition must lie in [0.1, 0.9], so 0.05 or 0.95 is rejected.
        if (!float.IsFinite(splitPosition) || splitPosition is < 0.1f or > 0.9f) return false;
        if (!InUnitInterval(cleanDenoise) || !InUnitInterval(cleanDeband)) return false;
        if (!InUnitInterval(detailSharpness) || !InUnitInterval(detailAntiRinging)) return false;
        // 二段目 sharpen の sharpness / antiRinging も [0, 1] 範囲で受ける。
        if (!InUnitInterval(secondPassSharpness) || !InUnitInterval(secondPassAntiRinging)) return false;
        if (!InUnitInterval(hudTextProtection) || !InUnitInterval(skinProtection)) return false;
        // PictureStrength master mix is bounded [0, 5].
        if (!float.IsFinite(pictureStrengthMix) || pictureStrengthMix is < 0.0f or > 5.0f) return false;
        // Reached only when every field, including the defaulted trailing ones, is in range.
        return true;
    }

    public static bool ShouldReapplyOnRendererEpoch(
        bool experimentalOptIn,
        bool currentlyEnabled,
        ulong lastAppliedRendererEpoch,
        ulong activeRendererEpoch)
    {
        // Reapply only when opted in, enabled, and a live (non-zero) renderer epoch differs from
        // the last applied one; e.g. last 3 and active 4 gives true, while active 3 or 0 gives
        // false.
        return experimentalOptIn
               && currentlyEnabled
               && activeRendererEpoch != 0
               && activeRendererEpoch != lastAppliedRendererEpoch;
    }

    /// <summary>
    /// PRIRILIA_V2_1_60 honest effect end-of-pipe advisory derivation.
    /// Values align with <see cref="PainPointAdvisory"/>.
    /// Priority: HDR bypass &gt; MJPEG &gt; 4K redundant &gt; GPU pressure &gt; cadence / jitter / stabilized pass.
    /// </summary>
    public static PainPointAdvisory EvaluatePainPointAdvisory(
        bool enhancementEnabled,
        int sourceWidth = 0,
        int sourceHeight = 0,
        bool nativeCleanMode = false,
        bool hdrBypassActive = false,
        bool mjpegInput = false,
        double submittedFps = 0.0,
        double low1PercentFps = 0.0,
        double estimatedContentFps = 0.0,
        double gpuP95Ms = 0.0,
        double frameBudgetMs = 8.0,
        bool ptsClockStabilized = false)
    {
        // Environmental / source-related conditions are reported without gating on enhancement opt-in.
        if (hdrBypassActive) return PainPointAdvisory.HdrBypassed;
        // MJPEG is flagged only at 1080p pixel count or more: 1920x1080 = 2,073,600 pixels
        // qualifies, while 1280x720 = 921,600 falls through to the enabled check.
        if (mjpegInput && sourceWidth * sourceHeight >= 1920 * 1080)
            return PainPointAdvisory.MjpegInput;
        // The remaining advisories describe the enhancement's own output, so a disabled
        // enhancement reports None even if those conditions hold.
        if (!enhancementEnabled) return PainPointAdvisory.None;

        // Both dimensions must reach 3840x2160, and native clean mode suppresses this advisory.
        if (sourceWidth >= 3840 && sourceHeight >= 2160 && !nativeCleanMode)
            return PainPointAdvisory.Redundant4kUpscale;

        // GPU pressure fires when the p95 GPU time exceeds 85% of the frame budget; the default 8
        // ms budget gives a 6.8 ms threshold, and budgets of 0.5 ms or less skip the test.
        if (frameBudgetMs > 0.5 && gpuP95Ms > frameBudgetMs * 0.85)
            return PainPointAdvisory.GpuBudgetPressure;

        // With at least 54 fps submitted, content estimated between 23.5 and 33.5 fps is reported
        // as cadence; e.g. 60 submitted and 29.97 content gives Cadence30In60 before jitter is
        // checked.
        if (submittedFps >= 54.0
            && estimatedContentFps >= 23.5
            && estimatedContentFps <= 33.5)
        {
            return PainPointAdvisory.Cadence30In60;
        }

        // Jitter means the 1%-low rate is under 72% of the submitted rate, so the cutoff at 60 fps
        // is 43.2 fps; a 1%-low of 1.0 or less is treated as no measurement.
        if (submittedFps >= 54.0
            && low1PercentFps > 1.0
            && low1PercentFps < submittedFps * 0.72)
        {
            return PainPointAdvisory.PacingJitter;
        }

        // Lowest priority: a stabilized clock is reported only when no other condition applies.
        if (ptsClockStabilized) return PainPointAdvisory.PtsClockStabilized;
        return PainPointAdvisory.None;
    }

    /// <summary>
    /// None and any undefined numeric value map to null, so there is no key to show.
    /// </summary>
    public static string? AdvisoryResourceKey(PainPointAdvisory advisory) => advisory switch
    {
        PainPointAdvisory.HdrBypassed => "video_enhancement/diag/hdr_bypass",
        PainPointAdvisory.MjpegInput => "video_enhancement/diag/mjpeg_input",
        PainPointAdvisory.Redundant4kUpscale => "video_enhancement/diag/redundant_4k",
        PainPointAdvisory.Cadence30In60 => "video_enhancement/diag/cadence_30_in_60",
        PainPointAdvisory.GpuBudgetPressure => "video_enhancement/diag/gpu_pressure",
        PainPointAdvisory.PacingJitter => "video_enhancement/diag/pacing_jitter",
        PainPointAdvisory.PtsClockStabilized => "video_enhancement/diag/pts_stabilized",
        _ => null,
    };

    private static bool InUnitInterval(float v)
    {
        // IsFinite comes first because NaN would fail both bounds unnoticed; the interval is
        // closed, so 0 and 1 both pass.
        return float.IsFinite(v) && v is >= 0.0f and <= 1.0f;
    }

    /// <summary>
    /// IFrameSource PTS から D3D present pacing 用の有効 PTS。<br/>
    /// ドライバーのタイムスタンプが止まった・<strong>全フレーム縮退</strong>したクロックを、
    /// 純粋な状態機（<see cref="CapturePreviewClock"/>）で吸収した結果。
    /// </summary>
    public readonly record struct PreviewClockSample(
        double EffectivePts,
        bool FallbackActive,
        bool SynthesizedThisFrame);

    /// <summary>
    /// Per-stream clock that keeps emitted timestamps increasing. Stabilize applies a fixed order
    /// per frame: epoch check, input sanity checks, first-frame seeding, arrival averaging, driver
    /// health test, and then a driver-based, synthesized or pass-through output. All calls must
    /// come from one thread.
    /// </summary>
    [SuppressMessage("Style", "IDE0055", Justification = "Single-thread capture clock state machine invariant.")]
    public sealed class CapturePreviewClock
    {
        private ulong _epoch;
        private bool _hasEpoch;
        private ulong? _lastSequence;
        private double? _lastReceivedAt;
        /// <summary>
        /// Last finite driver PTS, used only to compute the next driver delta; synthesized frames
        /// leave it unchanged.
        /// </summary>
        private double? _lastRawDriverPts;
        /// <summary>
        /// Last emitted PTS; driver-based and synthesized outputs are built on it so output stays
        /// monotonic.
        /// </summary>
        private double? _lastEffectivePts;
        /// <summary>
        /// Moving average of steady arrival gaps in seconds; zero means no steady gap has been seen
        /// since the last reset.
        /// </summary>
        private double _emaArrivalDelta;
        /// <summary>
        /// Healthy driver frames counted in a row while in fallback; reaching HealthyRecoveryStreak
        /// clears FallbackActive.
        /// </summary>
        private uint _consecutiveHealthy;

        /// <summary>詰まり・全フレーム縮退（全 PTS が前進せず同一になる）を検知したあと。</summary>
        public bool FallbackActive { get; private set; }

        /// <summary>合成 PTS を発行した通算フレーム数（診断用）。</summary>
        public ulong SynthesizedFrames { get; private set; }

        public void Reset(ulong epoch = 0)
        {
            _epoch = epoch;
            // Epoch 0 leaves the clock without an epoch, so the next Stabilize call resets it and
            // adopts that call's epoch.
            _hasEpoch = epoch != 0;
            _lastSequence = null;
            _lastReceivedAt = null;
            _lastRawDriverPts = null;
            _lastEffectivePts = null;
            _emaArrivalDelta = 0;
            FallbackActive = false;
            _consecutiveHealthy = 0;
            SynthesizedFrames = 0;
        }

        /// <summary>入力 PTS を描画用の有効 PTS に正規化する。単一スレッド専用。</summary>
        public PreviewClockSample Stabilize(ulong epoch, ulong sequence, double driverPts, double receivedAt)
        {
            // A new epoch wipes all history; setting the flag afterwards makes epoch 0 count as
            // seen, so it does not reset on every frame.
            if (!_hasEpoch || epoch != _epoch)
            {
                Reset(epoch);
                _hasEpoch = true;
            }

            // State is left untouched here, so the next valid frame is still measured against the
            // last accepted one.
            if (!double.IsFinite(receivedAt))
            {
                // Receive time不正 → 入力PTSを原則採用（縮退段は保持状態に依存）。
                return new PreviewClockSample(driverPts, FallbackActive, SynthesizedThisFrame: false);
            }

            // 巻き戻った/重複した sequence は入力脱線として原状通す。
            if (_lastSequence.HasValue && sequence <= _lastSequence.Value)
            {
                // History is not advanced, so the next in-order frame is compared with the last
                // accepted sequence and arrival.
                return new PreviewClockSample(driverPts, FallbackActive, SynthesizedThisFrame: false);
            }

            if (_lastReceivedAt.HasValue && receivedAt < _lastReceivedAt.Value)
            {
                // Route/clock 戻り → 原状通す（合成器は静かにする）。
                return new PreviewClockSample(driverPts, FallbackActive, SynthesizedThisFrame: false);
            }

            // The first accepted frame seeds history: a finite driver PTS is adopted as is,
            // otherwise the receive time becomes the first synthesized PTS and fallback starts at
            // once.
            if (!_lastEffectivePts.HasValue || !_lastReceivedAt.HasValue)
            {
                _lastSequence = sequence;
                _lastReceivedAt = receivedAt;
                if (double.IsFinite(driverPts))
                {
                    _lastRawDriverPts = _lastEffectivePts = driverPts;
                    return new PreviewClockSample(driverPts, FallbackActive: false, SynthesizedThisFrame: false);
                }

                _lastEffectivePts = receivedAt;
                FallbackActive = true;
                SynthesizedFrames++;
                return new PreviewClockSample(receivedAt, FallbackActive: true, SynthesizedThisFrame: true);
            }

            // Gap in seconds since the last accepted arrival; driver deltas are compared against
            // multiples of it, so both clocks must use the same unit.
            double arrival = receivedAt - _lastReceivedAt.Value;
            if (arrival >= MinSteadyArrivalSeconds && arrival <= MaxSteadyArrivalSeconds)
            {
                // Only steady gaps update the average, with weight 0.15 on the new gap; e.g. an
                // average of 0.016 s and a 0.020 s arrival give 0.0166 s. The first steady gap
                // seeds it directly.
                _emaArrivalDelta = _emaArrivalDelta > 0
                    ? (0.85 * _emaArrivalDelta) + (0.15 * arrival)
                    : arrival;
            }

            // Expected step: the average if one exists, else this arrival if it is steady, else
            // the nominal 1/60 s.
            double projectedStep = _emaArrivalDelta > 0
                ? _emaArrivalDelta
                : arrival >= MinSteadyArrivalSeconds && arrival <= MaxSteadyArrivalSeconds ? arrival : NominalFallbackStepSeconds;
            bool driverOk = false;
            double driverDelta = 0;
            // A driver frame is healthy only if its PTS advanced by more than 0.5 ms. With a
            // steady arrival the delta must also lie within 0.25 to 3.5 projected steps, e.g. 4.2
            // to 58.3 ms for a 16.7 ms step. Outside the steady range, any forward delta counts.
            if (double.IsFinite(driverPts) && _lastRawDriverPts.HasValue)
            {
                driverDelta = driverPts - _lastRawDriverPts.Value;
                if (driverDelta > 0.0005)
                {
                    driverOk = arrival >= MinSteadyArrivalSeconds && arrival <= MaxSteadyArrivalSeconds
                        ? driverDelta >= projectedStep * MinDriverRatioToArrival && driverDelta <= projectedStep * MaxDriverRatioToArrival
                        : true;
                }
            }

            // History advances before the output branch, so the next frame is measured from this
            // one whatever it emits; a non-finite driver PTS keeps the previous raw value.
            _lastSequence = sequence;
            _lastReceivedAt = receivedAt;
            if (double.IsFinite(driverPts))
            {
                _lastRawDriverPts = driverPts;
            }

            if (driverOk)
            {
                double effective = driverPts;
                // In fallback, the driver delta is added to the synthesized timeline instead of
                // jumping back to raw driver time. Outside fallback, a PTS that does not advance
                // is pushed forward. Either way output rises by at least 0.5 ms.
                if (FallbackActive || effective <= _lastEffectivePts.Value + 1e-6)
                {
                    effective = _lastEffectivePts.Value + Math.Max(0.0005, driverDelta);
                }

                _lastEffectivePts = effective;
                if (FallbackActive)
                {
                    // Leaving fallback needs HealthyRecoveryStreak (default 8) healthy frames in a
                    // row; any synthesized frame resets the count.
                    _consecutiveHealthy++;
                    if (_consecutiveHealthy >= HealthyRecoveryStreak)
                    {
                        FallbackActive = false;
                        _consecutiveHealthy = 0;
                    }
                }

                return new PreviewClockSample(effective, FallbackActive, SynthesizedThisFrame: false);
            }

            // Unhealthy driver with a plausible gap (1 ms up to the steady maximum): emit the last
            // PTS plus the projected step clamped to the steady range, e.g. last + 0.0167 for a
            // 16.7 ms step.
            if (arrival >= 0.001 && arrival <= MaxSteadyArrivalSeconds)
            {
                double step = Math.Clamp(projectedStep, MinSteadyArrivalSeconds, MaxSteadyArrivalSeconds);
                double synthesized = _lastEffectivePts.Value + step;
                _lastEffectivePts = synthesized;
                FallbackActive = true;
                _consecutiveHealthy = 0;
                SynthesizedFrames++;
                return new PreviewClockSample(synthesized, FallbackActive, SynthesizedThisFrame: true);
            }

            // The gap is too short or too long to project from, so the driver PTS passes through
            // and _lastEffectivePts is not moved; the next output still builds on the last emitted
            // value.
            return new PreviewClockSample(driverPts, FallbackActive, SynthesizedThisFrame: false);
        }

        /// <summary>Lower bound of a steady arrival gap (seconds, 240 fps).</summary>
        public double MinSteadyArrivalSeconds { get; init; } = 1.0 / 240.0;

        /// <summary>Upper anti-脱線 clamp on a single steady arrival gap (seconds).</summary>
        public double MaxSteadyArrivalSeconds { get; init; } = 0.25;

        /// <summary>Nominal projected step before EMA/arrival exists (60 fps).</summary>
        public double NominalFallbackStepSeconds { get; init; } = 1.0 / 60.0;

        /// <summary>Driver delta must be at least this fraction of projected step to be "healthy".</summary>
        public double MinDriverRatioToArrival { get; init; } = 0.25;

        /// <summary>Driver delta must not exceed this multiple of projected step to be "healthy".</summary>
        public double MaxDriverRatioToArrival { get; init; } = 3.5;

        /// <summary>Consecutive healthy frames before leaving fallback.</summary>
        public uint HealthyRecoveryStreak { get; init; } = 8;
    }
}
