using System;
using System.Linq;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Levels the Smart preset ladder selects. Mirrors the IPC
    /// <c>smart_preset</c> values: 0 = none, 1 = max quality, 2 = balanced.
    /// </summary>
    public enum SmartPresetKind
    {
        None,
        MaxQuality,
        Balanced,
    }

    /// <summary>
    /// One Smart selection result. Fields left at their neutral IPC defaults
    /// (e.g. 2x frame gen when unselected) mean "do not override that knob".
    /// </summary>
    public readonly record struct SmartPresetPlan(
        SmartPresetKind Kind,
        bool Available,
        EnhancementSrTarget SrTarget,
        int OutputHeight,
        int RtxVsrQuality,
        bool FrameGen,
        int FrameGenAlgorithm,
        int FrameGenMultiplier,
        bool SecondPassDetail);

    /// <summary>
    /// Stable, actionable enhancement degradation causes. These values are
    /// stored in diagnostics events and support bundles; never persist UI text.
    /// </summary>
    public enum EnhancementYieldCause
    {
        None,
        LegacyPreviewFilter,
        HdrStyle,
        Unknown,
    }

    /// <summary>
    /// Pure decision rules for the Smart enhancement preset: the
    /// UI choice + the device ladder -> the concrete frame-gen/SR
    /// levels. Kept pure so every rule (multiplier clamps, optical-flow
    /// fallback, FrameGenMaxSourceFps gate) is unit-testable with no
    /// app context.
    /// </summary>
    public static class SmartPresetPolicy
    {
        /// <summary>Settings key the UI choice persists under.</summary>
        public const string SettingKey = "enhancement.smart_preset.v1";

        /// <summary>
        /// Source fps at or above which Smart frame generation is limited to
        /// what the display refresh can present; sources with a refresh
        /// headroom below 2x get no generation.
        /// </summary>
        public const double FrameGenMaxSourceFps = 45d;

        /// <summary>Parse the persisted IPC value (0 = none, 1 = max quality, 2 = balanced).</summary>
        public static SmartPresetKind ParseKind(int raw) => raw switch
        {
            1 => SmartPresetKind.MaxQuality,
            2 => SmartPresetKind.Balanced,
            _ => SmartPresetKind.None,
        };

        /// <summary>
        /// Plan a Smart preset against the device ladder.
        ///
        /// - SmartPresetKind.None or ladder Never ->
        ///   Available=false; the caller keeps the manual state untouched.
        /// - Max quality: the ladder's own picks — recommended output height
        ///   and RTX VSR quality.
        /// - Balanced: the output height steps DOWN one rung and the SR quality
        ///   steps down one level.
        /// - Frame-gen: max quality uses the recommended multiplier;
        ///   balanced caps at 2x on CombinedMax tiers and 1x below.
        ///   Sources at or above <see cref="FrameGenMaxSourceFps"/> are capped
        ///   by the display refresh headroom. Without optical flow the
        ///   Interpolate algorithm is used at &lt;=2x.
        /// - SecondPassDetail: max quality one tier below CombinedMax and up;
        ///   balanced on CombinedMax tiers only.
        /// </summary>
        public static SmartPresetPlan Plan(
            SmartPresetKind kind,
            GpuQualityTier tier,
            int recommendedMaxFrameGenMultiplier,
            int recommendedMaxOutputHeight,
            int recommendedRtxVsrQuality,
            bool opticalFlowAvailable,
            double sourceFps,
            double displayRefreshHz)
        {
            if (kind == SmartPresetKind.None || tier == GpuQualityTier.Never)
            {
                // These are the neutral IPC defaults, so an unavailable plan carries no override
                // for any knob.
                return new SmartPresetPlan(kind, false,
                    EnhancementSrTarget.FollowWindow, 0, 2, false, 1, 2, false);
            }

            var maxQuality = kind == SmartPresetKind.MaxQuality;

            // --- SR target + RTX VSR quality ---
            var targetHeight = maxQuality
                ? recommendedMaxOutputHeight
                : StepDownHeight(recommendedMaxOutputHeight);
            var targetId = TargetFor(targetHeight);
            // Heights below 1440 map to FollowWindow and report 0, so a recommended 1080 in max
            // quality, or 1440 stepped down to 1080 in balanced, both end up following the window.
            var outputHeight = targetId == EnhancementSrTarget.FollowWindow ? 0 : targetHeight;

            // Clamped to the 1..4 range before the balanced step-down, so balanced never goes
            // below 1.
            var rtxQuality = Math.Clamp(recommendedRtxVsrQuality, 1, 4);
            if (!maxQuality)
            {
                // Default RTX VSR quality one level below the recommendation.
                rtxQuality = Math.Max(1, rtxQuality - 1);
            }

            // --- Frame gen ---
            var multiplier = Math.Clamp(recommendedMaxFrameGenMultiplier, 1, 4);
            if (!maxQuality)
            {
                // Balanced allows 2x only on CombinedMax tiers and above; lower tiers get 1x,
                // which turns frame gen off.
                multiplier = tier >= GpuQualityTier.CombinedMax
                    ? Math.Min(2, multiplier)
                    : 1;
            }
            // Example: a 60 fps source on a 144 Hz display gives floor(144*1.05/60) = 2, so at
            // most 2x; on 60 Hz it gives 1, so no generation. Without optical flow the headroom is
            // forced to 1, so high-fps sources never get frame gen on that path.
            if (sourceFps >= FrameGenMaxSourceFps)
            {
                // A high-fps source is only multiplied as far as the display
                // refresh (with 5% tolerance) can present the generated frames.
                var refreshHeadroom = opticalFlowAvailable && displayRefreshHz > 1.0
                    ? (int)Math.Floor(displayRefreshHz * 1.05 / sourceFps)
                    : 1;
                multiplier = refreshHeadroom < 2 ? 1 : Math.Min(multiplier, refreshHeadroom);
            }
            // Applied after the refresh cap so the no-optical-flow limit of 2x holds whatever the
            // earlier steps chose.
            if (!opticalFlowAvailable)
            {
                multiplier = Math.Min(2, multiplier);
            }
            var frameGen = multiplier >= 2;
            // 0 is used with optical flow and 1 without it; the doc comment names the latter
            // Interpolate.
            var algorithm = opticalFlowAvailable ? 0 : 1;

            // Relies on the enum order of GpuQualityTier; CombinedMax - 1 is the tier just below
            // it.
            var secondPass = maxQuality
                ? tier >= GpuQualityTier.CombinedMax - 1
                : tier >= GpuQualityTier.CombinedMax;

            // When frame gen is off the multiplier is reported as 2, the neutral IPC default, so
            // the plan does not override that knob.
            return new SmartPresetPlan(
                kind, true, targetId, outputHeight, rtxQuality,
                frameGen, algorithm, frameGen ? multiplier : 2, secondPass);
        }

        /// <summary>
        /// Heights below 1440 step to 0, which TargetFor turns into FollowWindow.
        /// </summary>
        private static int StepDownHeight(int height) => height switch
        {
            >= 2160 => 1440,
            >= 1440 => 1080,
            _ => 0,
        };

        private static EnhancementSrTarget TargetFor(int height) => height switch
        {
            >= 2160 => EnhancementSrTarget.Res4K,
            >= 1440 => EnhancementSrTarget.Res1440p,
            _ => EnhancementSrTarget.FollowWindow,
        };
    }

    /// <summary>
    /// Immutable CPU-side Output/Style recipe. <see cref="Create"/> copies the
    /// bytes and clamps strength and smoothing to their valid ranges.
    /// </summary>
    internal sealed record SoftwareOutputRecipe(
        byte[] Bytes,
        float Strength,
        float Smoothing,
        long Revision)
    {
        /// <summary>
        /// The array is copied so later changes by the caller cannot alter the recipe; null bytes
        /// stay null. Non-finite strength or smoothing becomes 0; smoothing is capped at 0.6.
        /// </summary>
        internal static SoftwareOutputRecipe Create(
            byte[] bytes, float strength, float smoothing, long revision)
            => new(
                bytes?.ToArray(),
                float.IsFinite(strength) ? Math.Clamp(strength, 0f, 1f) : 0f,
                float.IsFinite(smoothing) ? Math.Clamp(smoothing, 0f, 0.6f) : 0f,
                revision);

        /// <summary>
        /// Null bytes and zero strength describe a recipe that changes nothing; revision 0 marks
        /// it.
        /// </summary>
        internal static SoftwareOutputRecipe Neutral { get; } = new(null, 0f, 0f, 0L);
    }

    /// <summary>
    /// Generation/owner proof and bounded BGRA arithmetic for the software Output/Style
    /// path. This type deliberately has no D3D11 dependency.
    /// </summary>
    internal static class SoftwareOutputFramePolicy
    {
        /// <summary>
        /// A zero owner never owns, even when the current owner is also zero; the generation must
        /// match exactly.
        /// </summary>
        internal static bool Owns(
            long generation, long currentGeneration, ulong owner, ulong currentOwner)
            => generation == currentGeneration && owner != 0UL && owner == currentOwner;

        internal static byte[] Resize(
            byte[] source,
            int sourceWidth,
            int sourceHeight,
            int width,
            int height,
            byte[] destination = null)
        {
            // The checked products throw OverflowException rather than wrapping when
            // width*height*4 exceeds int range, so a huge layout fails before any buffer is
            // touched.
            if (sourceWidth < 1 || sourceHeight < 1 || width < 1 || height < 1
                || source.Length < checked(sourceWidth * sourceHeight * 4))
            {
                throw new ArgumentException("Invalid BGRA layout");
            }
            if (sourceWidth == width && sourceHeight == height)
            {
                // Same size returns the source array itself, not a copy, and ignores any
                // destination passed in; callers must not assume the result is a separate buffer.
                return source;
            }
            // A caller-supplied destination may be larger than needed; only the first
            // width*height*4 bytes are written.
            var destinationStore = destination ?? new byte[checked(width * height * 4)];
            if (destinationStore.Length < checked(width * height * 4))
            {
                throw new ArgumentException("Short output buffer");
            }
            for (var y = 0; y < height; y++)
            {
                var sourceY = Math.Clamp((y + 0.5) * sourceHeight / height - 0.5,
                    0, sourceHeight - 1);
                var y0 = (int)sourceY;
                var y1 = Math.Min(y0 + 1, sourceHeight - 1);
                var yWeight = sourceY - y0;
                for (var x = 0; x < width; x++)
                {
                    var sourceX = Math.Clamp((x + 0.5) * sourceWidth / width - 0.5,
                        0, sourceWidth - 1);
                    var x0 = (int)sourceX;
                    var x1 = Math.Min(x0 + 1, sourceWidth - 1);
                    var xWeight = sourceX - x0;
                    // Bilinear sample with pixel centres aligned: for 4 source columns to 2
                    // output, x=0 maps to (0.5*4/2)-0.5 = 0.5, blending columns 0 and 1 equally.
                    // Edges clamp, so x1 and y1 never pass the last row or column.
                    var destinationIndex = (y * width + x) * 4;
                    for (var channel = 0; channel < 4; channel++)
                    {
                        var top = source[(y0 * sourceWidth + x0) * 4 + channel] * (1 - xWeight)
                            + source[(y0 * sourceWidth + x1) * 4 + channel] * xWeight;
                        var bottom = source[(y1 * sourceWidth + x0) * 4 + channel] * (1 - xWeight)
                            + source[(y1 * sourceWidth + x1) * 4 + channel] * xWeight;
                        // Rounding a weighted mean of bytes already stays within 0..255; the clamp
                        // only guards the cast.
                        destinationStore[destinationIndex + channel] = (byte)Math.Clamp(
                            (int)Math.Round(top * (1 - yWeight) + bottom * yWeight), 0, 255);
                    }
                }
            }
            return destinationStore;
        }
    }

    public static class EnhancementYieldPolicy
    {
        /// <summary>
        /// Only mode 3 yields a cause. A legacy preview filter takes priority over style, and mode
        /// 3 with neither set reports Unknown rather than None.
        /// </summary>
        public static EnhancementYieldCause Resolve(
            int activeMode, bool legacyPreviewFilterOn, bool styleOn) => activeMode != 3
            ? EnhancementYieldCause.None
            : legacyPreviewFilterOn ? EnhancementYieldCause.LegacyPreviewFilter
            : styleOn ? EnhancementYieldCause.HdrStyle
            : EnhancementYieldCause.Unknown;
    }
}
