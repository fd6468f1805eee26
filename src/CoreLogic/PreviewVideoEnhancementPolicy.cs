/*
 * Decides and validates settings for real-time preview enhancement: exclusion-rect resolution and
 * clamping, opt-in and reapply gates, parameter range checks, frame budget and advisory choice,
 * frame-generation multiplier and cadence smoothing, and super-resolution sizing. Apart from
 * CapturePreviewClock, every member is static and keeps no state, so calls can come in any order.
 * CapturePreviewClock keeps history for one stream and starts afresh whenever the epoch passed to
 * Stabilize changes. The exclusion helpers all read presets from PresetExclusionRect, and a custom
 * rect wins whenever its width and height are finite and positive. ClampInPlace resets
 * out-of-range settings enums to the same defaults the property initializers use.
 */
using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure policy / validation helpers for V2.1 preview real-time video enhancement.
/// No GPU, WinUI, or native COM dependencies — unit-testable on any host.
/// </summary>
public static class PreviewVideoEnhancementPolicy
{
    public const string ExperimentalEnvVar = "PRIRILIA_V21_VIDEO_ENHANCEMENT";

    public const uint ExpectedConfigStructBytes = 208;
    public const uint ExpectedDiagnosticsStructBytes = 128;
    public const uint ExpectedGpuProbeStructBytes = 192;

    public enum ResetReason
    {
        SourceSwitch = 1,
        Stop = 2,
        ExtentOrFormatChange = 3,
        PauseResume = 4,
        StructureChange = 5,
    }

    /// <summary>Device-agnostic preset exclusion rect (fractions of preview viewport).</summary>
    public readonly record struct NormalizedExclusionRect(float X, float Y, float W, float H)
    {
        /// <summary>
        /// A zone with zero or negative width or height is inactive, so the all-zero rect that
        /// unknown presets and rejected drags return means no exclusion.
        /// </summary>
        public bool Active => W > 0f && H > 0f;
    }

    /// <summary>
    /// Mirrors shader exclusion rect presets for composer UI alignment.
    /// Preset coordinates assume the unmirrored shader-space viewport.
    /// </summary>
    public static NormalizedExclusionRect PresetExclusionRect(int preset) => preset switch
    {
        1 => new NormalizedExclusionRect(0.015f, 0.70f, 0.215f, 0.275f),
        2 => new NormalizedExclusionRect(0.015f, 0.025f, 0.215f, 0.275f),
        3 => new NormalizedExclusionRect(0.770f, 0.025f, 0.215f, 0.275f),
        4 => new NormalizedExclusionRect(0.120f, 0.820f, 0.760f, 0.150f),
        _ => new NormalizedExclusionRect(0f, 0f, 0f, 0f),
    };

    public static NormalizedExclusionRect ResolveEffectiveExclusionRect(
        int preset,
        float customX,
        float customY,
        float customW,
        float customH)
    {
        // A custom rect wins whenever its size is finite and positive, even if X or Y is not
        // finite. In that case ClampDraggedExclusionRect returns the inactive zero rect, and the
        // preset is not used as a fallback.
        if (float.IsFinite(customW) && float.IsFinite(customH) && customW > 0f && customH > 0f)
            return ClampDraggedExclusionRect(customX, customY, customW, customH);

        return PresetExclusionRect(preset);
    }

    /// <summary>
    /// Maps preset zones into shader space when the preview viewport is mirrored.
    /// Custom drag rects stay in display coordinates (user-drawn on screen).
    /// </summary>
    public static (float X, float Y, float W, float H) PresetForDisplayMirror(
        int preset,
        float customX,
        float customY,
        float customW,
        float customH,
        bool mirrored)
    {
        // Without mirroring, the custom values pass through unchanged, even when they are zero and
        // a preset is selected. Callers get display-space values as given.
        if (!mirrored)
            return (customX, customY, customW, customH);
        // A real custom rect was drawn on the mirrored display, so it is already in the
        // coordinates the user sees and is not reflected.
        if (float.IsFinite(customW) && float.IsFinite(customH) && customW > 0f && customH > 0f)
            return (customX, customY, customW, customH);

        var r = PresetExclusionRect(preset);
        // With no active preset (preset 0 or unknown), the custom values pass through unchanged.
        if (!r.Active)
            return (customX, customY, customW, customH);

        // Preset center reflects about viewport center (right_edge <-> 1 - left_edge).
        return (1f - r.X - r.W, r.Y, r.W, r.H);
    }

    /// <summary>Clamps a dragged normalized rect to the unit square.</summary>
    public static NormalizedExclusionRect ClampDraggedExclusionRect(float x, float y, float w, float h)
    {
        // Any non-finite component, or a non-positive size, gives the inactive zero rect instead
        // of a clamped one.
        if (!float.IsFinite(x) || !float.IsFinite(y) || !float.IsFinite(w) || !float.IsFinite(h) ||
            w <= 0f || h <= 0f)
        {
            return new NormalizedExclusionRect(0f, 0f, 0f, 0f);
        }

        // Each edge is kept between 0.02 and 1 of the viewport, so a tiny drag still gives a
        // visible zone.
        var cw = Math.Clamp(w, 0.02f, 1f);
        var ch = Math.Clamp(h, 0.02f, 1f);
        // The origin is clamped so the rect stays inside the unit square. For example, x 0.9 with
        // width 0.2 becomes x 0.8. A width of 1.5 becomes 1, and x is then forced to 0.
        var cx = Math.Clamp(x, 0f, Math.Max(0f, 1f - cw));
        var cy = Math.Clamp(y, 0f, Math.Max(0f, 1f - ch));
        return new NormalizedExclusionRect(cx, cy, cw, ch);
    }

    /// <summary>
    /// Null, empty, or any string other than exactly "0" counts as opted in. Only the literal "0"
    /// opts out.
    /// </summary>
    public static bool IsExperimentalOptInValue(string? envValue) =>
        !string.Equals(envValue, "0", StringComparison.Ordinal);

    /// <summary>
    /// Disabling is always allowed. Enabling is allowed only when opted in.
    /// </summary>
    public static bool CanDispatchEnable(bool experimentalOptIn, bool requestedEnabled) =>
        !requestedEnabled || experimentalOptIn;

    /// <summary>
    /// EffectivePts is the timestamp to present. FallbackActive shows the clock is currently on its
    /// synthetic timeline. SynthesizedThisFrame is true only when this frame's PTS came from
    /// arrival cadence rather than from the driver.
    /// </summary>
    public readonly record struct PreviewClockSample(
        double EffectivePts,
        bool FallbackActive,
        bool SynthesizedThisFrame);

    public enum PainPointAdvisory
    {
        None = 0,
        HdrBypassed,
        MjpegInput,
        Redundant4kUpscale,
        Cadence30In60,
        GpuBudgetPressure,
        PacingJitter,
        PtsClockStabilized,
        MicSelectedAsGameAudio,
    }

    /// <summary>
    /// Turns possibly repeating, jumping or missing driver timestamps into a strictly advancing
    /// presentation timeline. It uses wall-clock arrival times as the cadence reference. It changes
    /// state on each call, so one instance should serve a single frame stream, with frames fed in
    /// arrival order.
    /// </summary>
    public sealed class CapturePreviewClock
    {
        /// <summary>
        /// Arrival gaps inside [1/240 s, 0.25 s] count as steady cadence. Gaps outside this window
        /// are not folded into the average and do not validate the driver clock.
        /// </summary>
        public double MinSteadyArrivalSeconds { get; init; } = 1.0 / 240.0;

        public double MaxSteadyArrivalSeconds { get; init; } = 0.25;

        /// <summary>
        /// This step is used only when no average exists yet and the current arrival gap is outside
        /// the steady window.
        /// </summary>
        public double NominalFallbackStepSeconds { get; init; } = 1.0 / 60.0;

        /// <summary>
        /// The driver step must lie between 0.25× and 3.5× the steady step to be trusted. At 60 fps
        /// (step about 16.67 ms), that is about 4.17 ms to 58.3 ms.
        /// </summary>
        public double MinDriverRatioToArrival { get; init; } = 0.25;

        public double MaxDriverRatioToArrival { get; init; } = 3.5;

        /// <summary>
        /// Number of consecutive trusted driver frames needed before leaving fallback.
        /// </summary>
        public uint HealthyRecoveryStreak { get; init; } = 8;

        public bool FallbackActive { get; private set; }

        public ulong SynthesizedFrames { get; private set; }

        /// <summary>
        /// Stream generation. When an incoming epoch differs from this value, all history is
        /// dropped.
        /// </summary>
        private ulong _epoch;
        private bool _hasEpoch;
        private ulong? _lastSequence;
        private double? _lastReceivedAt;
        private double? _lastRawDriverPts;
        /// <summary>
        /// The last PTS handed out. New effective PTS values are built on top of it while in
        /// fallback.
        /// </summary>
        private double? _lastEffectivePts;
        /// <summary>
        /// Exponential average of steady arrival gaps. Zero means no average yet.
        /// </summary>
        private double _emaArrivalDelta;
        private uint _consecutiveHealthy;

        /// <summary>
        /// An epoch of 0 leaves _hasEpoch false, so the next Stabilize call always resets again and
        /// then marks the epoch as known.
        /// </summary>
        public void Reset(ulong epoch = 0)
        {
            _epoch = epoch;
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

        /// <summary>
        /// Stabilizes one frame's presentation clock.
        /// </summary>
        public PreviewClockSample Stabilize(
            ulong epoch,
            ulong sequence,
            double driverPts,
            double receivedAt)
        {
            // A new or first epoch wipes all history, so the frame below is treated as the first
            // of its stream.
            if (!_hasEpoch || epoch != _epoch)
            {
                Reset(epoch);
                _hasEpoch = true;
            }

            // Frames with a non-finite arrival time, a repeated or older sequence number, or an
            // arrival time earlier than the previous one pass the driver PTS straight through.
            // They do not update any history, so stale frames cannot move the timeline.
            if (!double.IsFinite(receivedAt))
                return new PreviewClockSample(driverPts, FallbackActive, false);

            if (_lastSequence.HasValue && sequence <= _lastSequence.Value)
                return new PreviewClockSample(driverPts, FallbackActive, false);

            if (_lastReceivedAt.HasValue && receivedAt < _lastReceivedAt.Value)
                return new PreviewClockSample(driverPts, FallbackActive, false);

            // First frame since reset. A finite driver PTS seeds both timelines. Otherwise the
            // synthetic timeline starts at the arrival time and fallback begins at once. In that
            // case no raw driver PTS is stored, so the next frame cannot validate the driver.
            if (!_lastEffectivePts.HasValue || !_lastReceivedAt.HasValue)
            {
                _lastSequence = sequence;
                _lastReceivedAt = receivedAt;
                if (double.IsFinite(driverPts))
                {
                    _lastRawDriverPts = driverPts;
                    _lastEffectivePts = driverPts;
                    return new PreviewClockSample(driverPts, false, false);
                }

                // Initial frame lacks a usable driver clock: start the synthetic timeline at arrival.
                _lastEffectivePts = receivedAt;
                FallbackActive = true;
                SynthesizedFrames++;
                return new PreviewClockSample(receivedAt, true, true);
            }

            var arrivalDelta = receivedAt - _lastReceivedAt.Value;
            // The average uses weight 0.15 for new gaps. For example, an average of 16.667 ms and
            // a new gap of 20 ms give 0.85 × 16.667 + 0.15 × 20 ≈ 17.17 ms.
            if (arrivalDelta >= MinSteadyArrivalSeconds && arrivalDelta <= MaxSteadyArrivalSeconds)
            {
                _emaArrivalDelta = _emaArrivalDelta <= 0
                    ? arrivalDelta
                    : 0.85 * _emaArrivalDelta + 0.15 * arrivalDelta;
            }

            // Order of preference for the step: the running average, then this frame's gap if it
            // is steady, then the nominal 1/60 s.
            var steadyStep = _emaArrivalDelta > 0
                ? _emaArrivalDelta
                : arrivalDelta >= MinSteadyArrivalSeconds && arrivalDelta <= MaxSteadyArrivalSeconds
                    ? arrivalDelta
                    : NominalFallbackStepSeconds;

            var driverValid = false;
            var driverDelta = 0.0;
            if (double.IsFinite(driverPts) && _lastRawDriverPts.HasValue)
            {
                driverDelta = driverPts - _lastRawDriverPts.Value;
                // A driver step of 0.5 ms or less counts as a repeated or stalled timestamp and is
                // never trusted.
                if (driverDelta > 0.0005)
                {
                    if (arrivalDelta >= MinSteadyArrivalSeconds && arrivalDelta <= MaxSteadyArrivalSeconds)
                    {
                        driverValid = driverDelta >= steadyStep * MinDriverRatioToArrival &&
                            driverDelta <= steadyStep * MaxDriverRatioToArrival;
                    }
                    else
                    {
                        // Startup / stall rescue: arrival dt is not trustworthy yet, but the driver
                        // advanced monotonically → treat as genuine cadence (avoids storm on healthy start).
                        driverValid = true;
                    }
                }
            }

            // History is committed here, before the branches below. Every path from this point,
            // including the gap path, has already advanced sequence, arrival and raw-driver state.
            _lastSequence = sequence;
            _lastReceivedAt = receivedAt;
            if (double.IsFinite(driverPts))
                _lastRawDriverPts = driverPts;

            if (driverValid)
            {
                var effectivePts = driverPts;
                // In fallback, or when the driver would not move forward, the driver step is added
                // to the last output instead. This keeps the synthetic offset and strict
                // monotonicity, with a minimum advance of 0.5 ms.
                if (FallbackActive || effectivePts <= _lastEffectivePts.Value + 1e-6)
                {
                    effectivePts = _lastEffectivePts.Value + Math.Max(0.0005, driverDelta);
                }

                _lastEffectivePts = effectivePts;
                // Fallback ends only after HealthyRecoveryStreak trusted frames in a row. The
                // frame that reaches the streak is still emitted on the offset timeline, and
                // direct driver values resume on the next trusted frame.
                if (FallbackActive)
                {
                    _consecutiveHealthy++;
                    if (_consecutiveHealthy >= HealthyRecoveryStreak)
                    {
                        FallbackActive = false;
                        _consecutiveHealthy = 0;
                    }
                }

                return new PreviewClockSample(effectivePts, FallbackActive, false);
            }

            // When the driver is untrusted but the frame came 1 ms to 0.25 s after the last one,
            // the PTS is advanced by the clamped steady step. This enters fallback and breaks any
            // recovery streak.
            if (arrivalDelta >= 0.001 && arrivalDelta <= MaxSteadyArrivalSeconds)
            {
                // Cadence-derived shared timeline: driver PTS may repeat while frames arrive.
                var step = Math.Clamp(
                    steadyStep,
                    MinSteadyArrivalSeconds,
                    MaxSteadyArrivalSeconds);
                var effectivePts = _lastEffectivePts.Value + step;
                _lastEffectivePts = effectivePts;
                FallbackActive = true;
                _consecutiveHealthy = 0;
                SynthesizedFrames++;
                return new PreviewClockSample(effectivePts, true, true);
            }

            // Gap/pause: preserve driver PTS, do not count as cadence storm by itself.
            return new PreviewClockSample(driverPts, FallbackActive, false);
        }
    }

    /// <summary>
    /// Returns a GPU time budget in milliseconds. Preset 4 is a fixed 4 ms. Otherwise the base is 8
    /// ms (or 10 ms for preset 3) plus feature costs, capped at 14 ms. For example, preset 3 with
    /// dual pass, picture, HDR mode 1, three clean layers and frame generation adds up to 10 + 2 +
    /// 1 + 0.8 + 1.2 + 0.9 = 15.9, which is returned as 14.
    /// </summary>
    public static double ComputeFrameBudgetMs(
        int preset,
        int dualPassMode,
        int hdrInputMode,
        int pictureEnabled,
        int cleanLayerCount = 0,
        int frameGenMode = 0)
    {
        if (preset == 4)
            return 4.0;

        var budget = preset == 3 ? 10.0 : 8.0;
        if (dualPassMode != 0)
            budget += 2.0;
        if (pictureEnabled != 0)
            budget += 1.0;
        if (hdrInputMode == 1)
            budget += 0.8;
        if (cleanLayerCount > 1)
            budget += 0.6 * (cleanLayerCount - 1);
        if (frameGenMode != 0)
            budget += 0.9;
        return Math.Min(budget, 14.0);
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
        int cleanLayerCount = 0,
        int secondPassDetailEnabled = 0,
        float secondPassSharpness = 0,
        float secondPassAntiRinging = 0.75f,
        int frameGenMode = 0,
        int exclusionZonePreset = 0,
        int showExclusionOutline = 0,
        float customExclusionX = 0,
        float customExclusionY = 0,
        float customExclusionW = 0,
        float customExclusionH = 0)
    {
        // Every check runs, and any single failure makes the result false. No early exit is taken
        // and no value is corrected here.
        var invalid = false;

        if (preset is < 0 or > 5)
            invalid = true;
        if (resolutionMode is < 0 or > 4)
            invalid = true;
        if (dualPassMode is < 0 or > 2)
            invalid = true;
        if (hdrInputMode is < 0 or > 1)
            invalid = true;
        if (aaPlacement is < 0 or > 3)
            invalid = true;
        if (compareMode is < 0 or > 4)
            invalid = true;
        if (rotationQuarterTurns is < 0 or > 3)
            invalid = true;
        if (cleanLayerCount is < 0 or > 3)
            invalid = true;
        if (secondPassDetailEnabled is not (0 or 1))
            invalid = true;
        if (frameGenMode is < 0 or > 1)
            invalid = true;
        if (exclusionZonePreset is < 0 or > 4)
            invalid = true;
        if (showExclusionOutline is not (0 or 1))
            invalid = true;
        // A custom rect is active when either size is nonzero. It must then have positive sizes no
        // larger than 1 and fit inside the unit square, with 0.001 of slack for float rounding.
        // Width 0 with a nonzero height is therefore rejected.
        if (!float.IsFinite(customExclusionX) || !float.IsFinite(customExclusionY) ||
            !float.IsFinite(customExclusionW) || !float.IsFinite(customExclusionH))
            invalid = true;
        else if (customExclusionW != 0 || customExclusionH != 0)
        {
            if (customExclusionX < 0 || customExclusionY < 0 || customExclusionW <= 0 || customExclusionH <= 0 ||
                customExclusionW > 1 || customExclusionH > 1 ||
                customExclusionX + customExclusionW > 1.001f || customExclusionY + customExclusionH > 1.001f)
                invalid = true;
        }
        else if (customExclusionX < 0f || customExclusionX > 1f || customExclusionY < 0f || customExclusionY > 1f)
        {
            invalid = true;
        }
        if (!float.IsFinite(splitPosition) || splitPosition is < 0.1f or > 0.9f)
            invalid = true;
        if (!InUnitInterval(cleanDenoise) || !InUnitInterval(cleanDeband))
            invalid = true;
        if (!InUnitInterval(detailSharpness) || !InUnitInterval(detailAntiRinging))
            invalid = true;
        if (!InUnitInterval(secondPassSharpness) || !InUnitInterval(secondPassAntiRinging))
            invalid = true;
        if (!InUnitInterval(hudTextProtection) || !InUnitInterval(skinProtection))
            invalid = true;
        // Picture strength may go up to 2, unlike the other strengths, which must stay in [0, 1].
        if (!float.IsFinite(pictureStrengthMix) || pictureStrengthMix is < 0 or > 2)
            invalid = true;

        return !invalid;
    }

    public static bool IsLikelyMicrophoneDeviceName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return false;

        // Hints are lower-case and matched ordinally after ToLowerInvariant, so matching ignores
        // case for these hints. The CJK hints are unaffected by lowering.
        var lower = name.Trim().ToLowerInvariant();
        // Capture-device hints are checked first and veto the mic hints. A name containing both
        // "hdmi" and "microphone" returns false.
        foreach (var captureHint in new[]
                 {
                     "capture", "pririlia", "hdmi", "ms21", "uvc", "game", "elgato", "avermedia", "ezcap",
                     "shadowcast", "digital audio interface", "usb3", "采集", "数字音频",
                 })
        {
            if (lower.Contains(captureHint, StringComparison.Ordinal))
                return false;
        }

        foreach (var micHint in new[]
                 {
                     "microphone", "mic array", "built-in mic", "headset mic", "airpods", "webcam", "realtek",
                     "麦克风", "阵列麦克风", "内建麦克风", "耳机麦克风",
                 })
        {
            if (lower.Contains(micHint, StringComparison.Ordinal))
                return true;
        }

        // Names matching neither list are not treated as microphones.
        return false;
    }

    /// <summary>
    /// Renderer epoch 0 never triggers a reapply, and the same epoch never triggers one twice.
    /// </summary>
    public static bool ShouldReapplyOnRendererEpoch(
        bool experimentalOptIn,
        bool currentlyEnabled,
        ulong lastAppliedRendererEpoch,
        ulong activeRendererEpoch) =>
        experimentalOptIn &&
        currentlyEnabled &&
        activeRendererEpoch != 0 &&
        activeRendererEpoch != lastAppliedRendererEpoch;

    /// <summary>
    /// Maps an advisory to a resource key suffix (e.g. video_enhancement/diag/hdr_bypass).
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
        PainPointAdvisory.MicSelectedAsGameAudio => "video_enhancement/diag/mic_as_game_audio",
        _ => null,
    };

    /// <summary>
    /// Resolves advisory priority (earlier checks win when several conditions hold).
    /// </summary>
    public static PainPointAdvisory EvaluatePainPointAdvisory(
        bool enhancementEnabled,
        int sourceWidth = 0,
        int sourceHeight = 0,
        bool nativeCleanMode = false,
        bool hdrBypassActive = false,
        bool mjpegInput = false,
        double submittedFps = 0,
        double low1PercentFps = 0,
        double estimatedContentFps = 0,
        double gpuP95Ms = 0,
        double frameBudgetMs = 8,
        bool ptsClockStabilized = false,
        bool micSelectedAsGameAudio = false,
        bool frameGenActive = false)
    {
        // HDR bypass, MJPEG input and the microphone check are tested before the
        // enhancement-enabled gate, so they can be reported while enhancement is off. A width of 0
        // treats the source size as unknown and still flags MJPEG. Otherwise, MJPEG is flagged
        // only at 2,073,600 pixels (1920 × 1080) or more.
        if (hdrBypassActive)
            return PainPointAdvisory.HdrBypassed;

        if (mjpegInput && (sourceWidth == 0 || sourceWidth * sourceHeight >= 2073600))
            return PainPointAdvisory.MjpegInput;

        if (micSelectedAsGameAudio)
            return PainPointAdvisory.MicSelectedAsGameAudio;

        if (!enhancementEnabled)
            return PainPointAdvisory.None;

        // A source of 3840 × 2160 or larger is flagged unless native clean mode is on.
        if (sourceWidth >= 3840 && sourceHeight >= 2160 && !nativeCleanMode)
            return PainPointAdvisory.Redundant4kUpscale;

        // Pressure means the 95th-percentile GPU time exceeds 85% of the budget. With an 8 ms
        // budget, that is anything above 6.8 ms. Budgets of 0.5 ms or less disable this check.
        if (frameBudgetMs > 0.5 && gpuP95Ms > frameBudgetMs * 0.85)
            return PainPointAdvisory.GpuBudgetPressure;

        // A 50+ fps submission carrying content estimated at 20–44 fps suggests repeated frames.
        // This is skipped while frame generation is active.
        if (!frameGenActive &&
            submittedFps >= 50 && estimatedContentFps >= 20 && estimatedContentFps <= 44)
            return PainPointAdvisory.Cadence30In60;

        // Jitter means the 1% low falls below 72% of the submitted rate. At 60 fps, that is a 1%
        // low under 43.2 fps. A 1% low of 1 or less counts as unmeasured.
        if (submittedFps >= 54 && low1PercentFps > 1 && low1PercentFps < submittedFps * 0.72)
            return PainPointAdvisory.PacingJitter;

        if (ptsClockStabilized)
            return PainPointAdvisory.PtsClockStabilized;

        return PainPointAdvisory.None;
    }

    public static int ResolveTargetMultiplier(int manualMultiplier, bool autoMultiplier, int displayRefreshHz, double sourceFps)
    {
        // Auto picks the multiplier from the refresh rate: 165 Hz or more gives 6, 110 Hz or more
        // gives 4, 80 Hz or more gives 3, and anything lower gives 2. A manual value other than 2,
        // 3, 4 or 6 falls back to 2.
        var multiplier = autoMultiplier
            ? displayRefreshHz >= 165 ? 6 : displayRefreshHz >= 110 ? 4 : displayRefreshHz >= 80 ? 3 : 2
            : manualMultiplier switch { 2 => 2, 3 => 3, 4 => 4, 6 => 6, _ => 2 };
        // Sources below 45 fps, or with NaN fps, keep the chosen multiplier without a display cap.
        if (!(sourceFps >= 45)) return multiplier;
        // The cap is how many source frames fit in the refresh, with 5% slack. For example, 144 Hz
        // and 60 fps give floor(151.2 / 60) = 2, so an auto 4 becomes 2. At 60 Hz and 60 fps, the
        // cap is 1 and the result is 1, meaning no generation.
        var supported = Math.Clamp((int)Math.Floor(displayRefreshHz * 1.05 / sourceFps), 1, 6);
        return supported < 2 ? 1 : Math.Min(multiplier, supported);
    }

    public static double RepairConsoleCadenceMs(double currentIntervalMs, double previousIntervalMs, bool repairEnabled)
    {
        const double OutlierMs = 12.0;
        // Both intervals are clamped to 2–250 ms before comparison. With repair off, only this
        // clamp is applied.
        var current = Math.Clamp(currentIntervalMs, 2, 250);
        if (!repairEnabled) return current;
        var previous = Math.Clamp(previousIntervalMs, 2, 250);
        // Only jumps larger than 12 ms are averaged. For example, 33.3 ms after 16.7 ms differ by
        // 16.6 ms, so the result is 25.0 ms.
        if (!(Math.Abs(current - previous) > OutlierMs)) return current;
        // Single-boundary average: blend with the actual previous cadence delta rather than a fixed 60Hz step.
        return 0.5 * (current + previous);
    }

    /// <summary>Maps a quality-first SR tier to concrete output dimensions clamped to GPU texture limits.</summary>
    public static (int Width, int Height) ResolveSrTargetDimensions(
        int sourceWidth,
        int sourceHeight,
        Wave2SrTargetTier tier,
        int gpuMaxTextureExtent = 8192)
    {
        // Invalid sizes or the Auto tier return the source unchanged, with negative values raised
        // to 0.
        if (sourceWidth <= 0 || sourceHeight <= 0 || tier == Wave2SrTargetTier.Auto)
            return (Math.Max(0, sourceWidth), Math.Max(0, sourceHeight));

        // The texture limit is first clamped, so a reported 1024 is treated as 2048.
        var extent = Math.Clamp(gpuMaxTextureExtent, 2048, 16384);
        var (targetW, targetH) = tier switch
        {
            Wave2SrTargetTier.Target2K => (2560, 1440),
            Wave2SrTargetTier.Target4K => (3840, 2160),
            Wave2SrTargetTier.Target5K => (5120, 2880),
            Wave2SrTargetTier.Target6K => (6144, 3456),
            _ => (sourceWidth, sourceHeight),
        };

        // The tier box is turned to match source orientation. A portrait 1080 × 1920 source at
        // Target4K is fitted into a 2160-wide, 3840-tall box, which gives 2160 × 3840.
        var sourceLandscape = sourceWidth >= sourceHeight;
        var tierLongEdge = sourceLandscape ? targetW : targetH;
        var tierShortEdge = sourceLandscape ? targetH : targetW;
        var cappedLong = Math.Min(extent, tierLongEdge);
        var cappedShort = Math.Min(extent, tierShortEdge);
        // Uniform scale fits both edges inside the box. A 1440 × 1080 source at Target4K gets
        // min(2.667, 2) = 2, which gives 2880 × 2160. The Max(1.0) means a source already larger
        // than the tier is never scaled down by this step.
        var scaleFit = Math.Min(
            (double)cappedLong / sourceWidth,
            (double)cappedShort / sourceHeight);
        scaleFit = Math.Max(1.0, scaleFit);

        // Each edge stays between the source size and the texture limit; the limit is first
        // clamped to 2048 to 16384. A source edge above the limit is reduced to the limit.
        var outW = Math.Clamp(
            (int)Math.Round(sourceWidth * scaleFit),
            Math.Min(sourceWidth, extent),
            extent);
        var outH = Math.Clamp(
            (int)Math.Round(sourceHeight * scaleFit),
            Math.Min(sourceHeight, extent),
            extent);
        return (outW, outH);
    }

    /// <summary>Resolves SR downscale-back target intent into concrete pixel dimensions.</summary>
    public static (int Width, int Height) ResolveDownscaleBackDimensions(
        int srWidth,
        int srHeight,
        int viewportWidth,
        int viewportHeight,
        Wave2DownscaleBackTarget target)
    {
        if (srWidth <= 0 || srHeight <= 0 || target == Wave2DownscaleBackTarget.None)
            return (srWidth, srHeight);

        // The Viewport box puts the larger viewport edge first, so it is orientation-free like the
        // fixed boxes. A zero viewport edge makes the box invalid, and the source is then returned
        // unchanged.
        var (boxW, boxH) = target switch
        {
            Wave2DownscaleBackTarget.Target4K => (3840, 2160),
            Wave2DownscaleBackTarget.Target1440P => (2560, 1440),
            Wave2DownscaleBackTarget.Target1080P => (1920, 1080),
            Wave2DownscaleBackTarget.Viewport => (Math.Max(viewportWidth, viewportHeight), Math.Min(viewportWidth, viewportHeight)),
            _ => (srWidth, srHeight),
        };
        if (boxW <= 0 || boxH <= 0)
            return (srWidth, srHeight);

        var sourceLandscape = srWidth >= srHeight;
        var boxLong = sourceLandscape ? boxW : boxH;
        var boxShort = sourceLandscape ? boxH : boxW;
        // The scale is capped at 1, so this only ever shrinks. For example, 5120 × 2880 to the
        // 1080P box gives 0.375, which yields 1920 × 1080.
        var scale = Math.Min(
            1.0,
            Math.Min((double)boxLong / srWidth, (double)boxShort / srHeight));
        // Scales within 0.1% of 1 keep the exact source size, which avoids a resize of a pixel or
        // two.
        if (scale >= 0.999)
            return (srWidth, srHeight);

        // Each output edge is at least 16 pixels, however small the box.
        return (
            Math.Max(16, (int)Math.Round(srWidth * scale)),
            Math.Max(16, (int)Math.Round(srHeight * scale)));
    }

    public enum Wave2PipelineStageId
    {
        Input = 0,
        Color = 1,
        SuperResolution = 2,
        AntiAliasing = 3,
        Denoise = 4,
        ProtectionZone = 5,
        Hdr = 6,
        FrameGen = 7,
    }

    public enum Wave2AaAlgorithm
    {
        Fxaa = 0,
        Smaa = 1,
        Mlaa = 2,
        DlaaTemporal = 3,
    }

    public enum Wave2AaTemporalMode
    {
        Off = 0,
        T2x = 1,
        T4x = 2,
    }

    public enum Wave2SrAlgorithmWin
    {
        RtxVsrStandard = 0,
        RtxVsrHighQuality = 1,
        Fsr1Cas = 2,
        Lanczos2 = 3,
    }

    /// <summary>Quality-first SR output target (fixed tier, not source-relative scale factors).</summary>
    public enum Wave2SrTargetTier
    {
        Auto = 0,
        Target2K = 1,
        Target4K = 2,
        Target5K = 3,
        Target6K = 4,
    }

    public enum Wave2MotionSource
    {
        ZeroMotion = 0,
        OpticalFlow = 1,
    }

    public enum Wave2OfAlgorithm
    {
        Nvof = 0,
        /// <summary>GPU optical flow (default).</summary>
        GpuOpticalFlow = 1,
        Pyramid = 2,
    }

    public enum Wave2MotionQuality
    {
        Performance = 0,
        Balanced = 1,
        Quality = 2,
    }

    /// <summary>
    /// There is no 0 member, so a default or zeroed value is undefined. ClampInPlace turns it into
    /// Auto.
    /// </summary>
    public enum Wave2DupRemovalMode
    {
        Auto = 1,
        Lock60To30 = 2,
    }

    public enum Wave2DownscaleBackTarget
    {
        None = 0,
        Target4K = 1,
        Target1440P = 2,
        Target1080P = 3,
        Viewport = 4,
    }

    public enum Wave2QualityTier
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Ultra = 3,
    }

    /// <summary>
    /// Wave 2 enhancement settings and their defaults.
    /// </summary>
    public sealed class Wave2EnhancementState
    {
        public Wave2AaAlgorithm AaAlgorithm { get; set; } = Wave2AaAlgorithm.Fxaa;

        public Wave2QualityTier AaQuality { get; set; } = Wave2QualityTier.Medium;

        public Wave2AaTemporalMode AaTemporalMode { get; set; } = Wave2AaTemporalMode.Off;

        public Wave2SrAlgorithmWin SrAlgorithm { get; set; } = Wave2SrAlgorithmWin.RtxVsrStandard;

        /// <summary>Quality-first default target tier (Auto = source dimensions unchanged).</summary>
        public Wave2SrTargetTier SrTargetTier { get; set; } = Wave2SrTargetTier.Auto;

        public Wave2MotionSource SrMotionSource { get; set; } = Wave2MotionSource.ZeroMotion;

        public Wave2QualityTier SrQualityTier { get; set; } = Wave2QualityTier.High;

        public Wave2DownscaleBackTarget SrDownscaleBackTarget { get; set; } = Wave2DownscaleBackTarget.None;

        public bool FgPerfMode { get; set; }

        public bool FgAutoMultiplier { get; set; }

        public bool FgStrictPacing { get; set; } = true;

        public bool FgCadenceRepair { get; set; } = true;

        public bool FgAutoHudLock { get; set; } = true;

        public bool FgLowLatency { get; set; }

        public Wave2OfAlgorithm FgOfAlgorithm { get; set; } = Wave2OfAlgorithm.GpuOpticalFlow;

        public bool FgHaloGuard { get; set; } = true;

        public Wave2MotionQuality FgMotionQuality { get; set; } = Wave2MotionQuality.Balanced;

        public bool FgSceneCutGuard { get; set; } = true;

        public Wave2DupRemovalMode FgDupRemovalMode { get; set; } = Wave2DupRemovalMode.Auto;

        /// <summary>
        /// Every property is an enum or a bool, so this memberwise copy shares nothing with the
        /// original.
        /// </summary>
        public Wave2EnhancementState Clone() => (Wave2EnhancementState)MemberwiseClone();

        /// <summary>
        /// Only enum properties are checked. Values that are not named members, such as integers
        /// cast from stored settings, are reset to the same defaults as the initializers. Bool
        /// properties are left as they are.
        /// </summary>
        public void ClampInPlace()
        {
            if (!Enum.IsDefined(AaAlgorithm))
                AaAlgorithm = Wave2AaAlgorithm.Fxaa;
            if (!Enum.IsDefined(AaQuality))
                AaQuality = Wave2QualityTier.Medium;
            if (!Enum.IsDefined(AaTemporalMode))
                AaTemporalMode = Wave2AaTemporalMode.Off;
            if (!Enum.IsDefined(SrAlgorithm))
                SrAlgorithm = Wave2SrAlgorithmWin.RtxVsrStandard;
            if (!Enum.IsDefined(SrTargetTier))
                SrTargetTier = Wave2SrTargetTier.Auto;
            if (!Enum.IsDefined(SrMotionSource))
                SrMotionSource = Wave2MotionSource.ZeroMotion;
            if (!Enum.IsDefined(SrQualityTier))
                SrQualityTier = Wave2QualityTier.High;
            if (!Enum.IsDefined(SrDownscaleBackTarget))
                SrDownscaleBackTarget = Wave2DownscaleBackTarget.None;
            if (!Enum.IsDefined(FgOfAlgorithm))
                FgOfAlgorithm = Wave2OfAlgorithm.GpuOpticalFlow;
            if (!Enum.IsDefined(FgMotionQuality))
                FgMotionQuality = Wave2MotionQuality.Balanced;
            if (!Enum.IsDefined(FgDupRemovalMode))
                FgDupRemovalMode = Wave2DupRemovalMode.Auto;
        }
    }

    /// <summary>
    /// NaN and infinities fail this check, as do values outside [0, 1].
    /// </summary>
    private static bool InUnitInterval(float v) => float.IsFinite(v) && v >= 0f && v <= 1f;
}
