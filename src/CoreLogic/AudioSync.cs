using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// The result of <see cref="AudioSyncEstimator.Compute"/>: the effective offset, the
/// estimated pipeline latency, and the monitor delay, record offset and frame-generation
/// holdback derived from them.
/// </summary>
public sealed record AudioSyncEstimate(
    AudioSyncMode Mode,
    int EffectiveOffsetMs,
    int EstimatedPipelineLatencyMs,
    int MonitorDelayMs,
    int RecordOffsetMs,
    int FrameGenHoldbackMs);

/// <summary>
/// Pure, deterministic audio-offset estimator behind the live reticle. No clock, no I/O,
/// no SDK reference — fully unit-testable.
/// </summary>
public static class AudioSyncEstimator
{
    public const string ModeSettingKey = "audio_sync_mode_v1";
    public const string ManualOffsetSettingKey = "audio_sync_manual_offset_ms_v1";

    public static AudioSyncEstimate Compute(AudioSyncInputs inputs)
    {
        // A non-finite capture latency falls back to 18 ms; a finite one is held to 0–100 ms.
        var baseLatencyMs = double.IsFinite(inputs.BaseCaptureLatencyMs)
            ? Math.Clamp(inputs.BaseCaptureLatencyMs, 0d, 100d)
            : 18d;
        // GPU time only counts while enhancement is on, and is held to 0–120 ms.
        var gpuMs = inputs.EnhancementEnabled && double.IsFinite(inputs.EnhancementGpuP95Ms)
            ? Math.Clamp(inputs.EnhancementGpuP95Ms, 0d, 120d)
            : 0d;
        // A rate of 1 fps or less, or a non-finite one, is treated as 60 fps; otherwise it is held
        // to 15–240.
        var fps = double.IsFinite(inputs.SourceFps) && inputs.SourceFps > 1
            ? Math.Clamp(inputs.SourceFps, 15d, 240d)
            : 60d;
        // Frame generation holds back one frame: at 60 fps that is round(16.67) = 17 ms, at 240
        // fps 4 ms.
        var frameGenHoldbackMs = inputs.EnhancementEnabled && inputs.FrameGenActive
            ? (int)Math.Round(1000d / fps, MidpointRounding.AwayFromZero)
            : 0;

        // Example: 18 base + 6 GPU + 17 holdback = 41 ms estimated latency.
        var estimatedPipelineLatencyMs = (int)Math.Round(
            baseLatencyMs + gpuMs + frameGenHoldbackMs, MidpointRounding.AwayFromZero);

        var manualOffsetMs = Math.Clamp(inputs.ManualOffsetMs, -200, 200);
        // In Auto the manual value trims the estimate (41 + (-10) = 31), and the sum is clamped
        // again to ±200. Any other mode yields 0.
        var effectiveOffsetMs = inputs.Mode switch
        {
            AudioSyncMode.Auto => Math.Clamp(estimatedPipelineLatencyMs + manualOffsetMs, -200, 200),
            AudioSyncMode.Manual => manualOffsetMs,
            _ => 0,
        };

        // The monitor path can only add delay, so a negative offset becomes 0 here, while the
        // record offset keeps its sign.
        var monitorDelayMs = Math.Max(0, effectiveOffsetMs);
        var recordOffsetMs = effectiveOffsetMs;

        return new AudioSyncEstimate(
            inputs.Mode,
            effectiveOffsetMs,
            estimatedPipelineLatencyMs,
            monitorDelayMs,
            recordOffsetMs,
            frameGenHoldbackMs);
    }

    /// <summary>
    /// "+120 ms" / "-55 ms" / "0 ms" — sign always shown for a nonzero value, since
    /// positive vs negative carry distinct meanings in the reticle's copy.
    /// </summary>
    public static string FormatSignedMs(int ms) =>
        ms > 0
            ? FormattableString.Invariant($"+{ms} ms")
            : FormattableString.Invariant($"{ms} ms");

    /// <summary>
    /// "48 kHz · 2 ch · 16-bit" — the mic's negotiated track format, for the live
    /// telemetry strip. Empty when the format isn't known yet.
    /// </summary>
    public static string FormatTrackSummary(int sampleRate, int channels, int bitsPerSample)
    {
        if (sampleRate <= 0 || channels <= 0)
        {
            return string.Empty;
        }

        // Rates on a 100 Hz step show in kHz with one decimal (44100 → "44.1 kHz"); any other rate
        // stays in Hz.
        var rate = sampleRate >= 1000 && sampleRate % 100 == 0
            ? FormattableString.Invariant($"{sampleRate / 1000.0:0.#} kHz")
            : FormattableString.Invariant($"{sampleRate} Hz");
        var layout = channels == 1 ? "1 ch" : $"{channels} ch";
        return bitsPerSample > 0
            ? FormattableString.Invariant($"{rate} · {layout} · {bitsPerSample}-bit")
            : $"{rate} · {layout}";
    }
}
