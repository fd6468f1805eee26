/*
 * Pure math helpers for a portrait beauty filter: clamping the effect amount, fading and
 * validating detected faces by age and matching counters, shrinking frames to a small analysis
 * sample, turning face boxes into 0..1 coordinates, and building face and skin masks plus a
 * weighted neighbor blend. A separate gate lets only one analysis run at a time, handing out
 * leases that release it only while their owner and generation still match.
 */
namespace SelvoNor.CoreLogic;

public static class PortraitBeautyPolicy
{
    public const int MaxSampleWidth = 256;
    public const int MaxSampleHeight = 144;
    public const int MaxFaces = 4;
    /// <summary>
    /// A face is held at full strength for 350 ms and then fades linearly over the last 150 ms to
    /// nothing at 500 ms.
    /// </summary>
    public const long SampleIntervalMs = 250; public const long FaceHoldMs = 350; public const long FaceTtlMs = 500;
    public static float Amount(float amount) => float.IsFinite(amount) ? Math.Clamp(amount, 0, 0.6f) : 0;
    /// <summary>
    /// Example: age 425 gives (500-425)/150 = 0.5; an age of 500 or more, or a sample time after
    /// now, gives 0.
    /// </summary>
    public static float FaceFade(long sampleTime, long now)
    { if (now < sampleTime || now - sampleTime >= FaceTtlMs) return 0; long age = now - sampleTime; return age <= FaceHoldMs ? 1 : Math.Clamp((FaceTtlMs - age) / 150f, 0, 1); }
    /// <summary>
    /// Age may equal 500 here, while FaceFade already returns 0 at 500; every epoch, generation and
    /// session must also equal its current value.
    /// </summary>
    public static bool IsCurrent(long sampleTime, long now, long epoch, long currentEpoch, long generation, long currentGeneration, ulong session, ulong currentSession, ulong rendererEpoch, ulong currentRendererEpoch) =>
        now >= sampleTime && now - sampleTime <= FaceTtlMs && epoch == currentEpoch && generation == currentGeneration && session == currentSession && rendererEpoch == currentRendererEpoch;
    public static (int Width, int Height) SampleSize(int width, int height)
    {
        // Returns (0, 0) for empty or negative sizes.
        if (width < 1 || height < 1) return default;
        // The ratio is capped at 1 so small frames are never upscaled; 1920x1080 gives 256x144 and
        // 1000x1000 gives 0.144, so 144x144.
        double ratio = Math.Min(1, Math.Min(256d / width, 144d / height));
        return (Math.Max(1, (int)(width * ratio)), Math.Max(1, (int)(height * ratio)));
    }
    public static PortraitFaceRect? Normalize(float x, float y, float width, float height, int sampleWidth, int sampleHeight)
    {
        // Boxes under 8 sample pixels on a side or reaching outside the sample are rejected, not
        // clipped.
        if (sampleWidth < 1 || sampleHeight < 1 || !float.IsFinite(x) || !float.IsFinite(y) || !float.IsFinite(width) || !float.IsFinite(height) || width < 8 || height < 8 || x < 0 || y < 0 || x + width > sampleWidth || y + height > sampleHeight) return null;
        return new PortraitFaceRect(x / sampleWidth, y / sampleHeight, width / sampleWidth, height / sampleHeight);
    }
    /// <summary>
    /// Smoothstep: 0 at or below a, 1 at or above b, and 3t²-2t³ in between.
    /// </summary>
    static float Smooth(float a, float b, float value) { float t = Math.Clamp((value - a) / (b - a), 0, 1); return t * t * (3 - 2 * t); }
    public static float FaceMask(float x, float y, PortraitFaceRect face)
    {
        // Squared elliptical distance, which is 1 on the ellipse edge and below 1 inside it.
        static float Distance(float x, float y, float cx, float cy, float rx, float ry) => MathF.Pow((x - cx) / rx, 2) + MathF.Pow((y - cy) / ry, 2);
        if (face.Width <= 0 || face.Height <= 0) return 0;
        // Maps the point into box space, where 0..1 spans the face box.
        float fx = (x - face.X) / face.Width, fy = (y - face.Y) / face.Height;
        // Full weight inside 0.72 of the face ellipse, centred slightly below the box middle,
        // falling to 0 at its edge.
        float face2 = 1 - Smooth(0.72f, 1, Distance(fx, fy, .5f, .52f, .47f, .48f));
        // Both eye ellipses cut the mask to 0 within distance 0.7; Min keeps the stronger cut.
        float eyes = Math.Min(Smooth(.7f, 1.5f, Distance(fx, fy, .32f, .40f, .22f, .12f)), Smooth(.7f, 1.5f, Distance(fx, fy, .68f, .40f, .22f, .12f)));
        // The mouth ellipse is cut out the same way.
        return face2 * eyes * Smooth(.7f, 1.5f, Distance(fx, fy, .5f, .76f, .27f, .14f));
    }
    public static float SkinMask(float r, float g, float b)
    {
        // Full-range BT.601 Cb and Cr with a 0.5 offset, for channels in 0..1.
        float cb = -.168736f*r - .331264f*g + .5f*b + .5f, cr = .5f*r - .418688f*g - .081312f*b + .5f;
        // Full weight for Cb in .30-.46 and Cr in .56-.70, ramping to 0 at .25/.50 and .52/.76.
        return Smooth(.25f,.30f,cb) * (1-Smooth(.46f,.50f,cb)) * Smooth(.52f,.56f,cr) * (1-Smooth(.70f,.76f,cr));
    }
    public static float SmoothChannel(float center, ReadOnlySpan<float> neighbors, ReadOnlySpan<float> weights, float amount)
    {
        if (neighbors.Length != weights.Length) throw new ArgumentException("Weights must match neighbors");
        // The center has weight 1, so with no neighbors the result is the center unchanged.
        float total = center, denominator = 1;
        for (int i = 0; i < neighbors.Length; i++) { total += neighbors[i] * weights[i]; denominator += weights[i]; }
        // Example: center .5, one neighbor .8 with weight 1, amount .6: mean .65, result .5 +
        // .15*.6 = .59.
        return center + (total / denominator - center) * Amount(amount);
    }
}

internal sealed class PortraitBeautyAnalysisFlight
{
    /// <summary>
    /// _busy is the 0/1 claim flag, _owner and _ownerGeneration name the holder, and
    /// _nextGeneration grows by one for each acquire.
    /// </summary>
    int _busy; int _owner; long _nextGeneration; long _ownerGeneration;
    internal static PortraitBeautyAnalysisFlight Shared { get; } = new();
    internal bool TryAcquire(PortraitBeautyAnalysisOwner owner, out Lease? lease)
    {
        // Only the caller that moves _busy from 0 to 1 continues; every other caller gets false
        // and a null lease.
        lease = null; if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0) return false;
        // Owner and generation are written after the claim so that Release can compare them.
        long generation = Interlocked.Increment(ref _nextGeneration); Volatile.Write(ref _owner, (int)owner); Volatile.Write(ref _ownerGeneration, generation);
        lease = new Lease(this, owner, generation); return true;
    }
    void Release(PortraitBeautyAnalysisOwner owner, long generation)
    {
        // A lease whose generation or owner no longer matches cannot clear the flag.
        if (Volatile.Read(ref _ownerGeneration) != generation || Volatile.Read(ref _owner) != (int)owner) return;
        Interlocked.CompareExchange(ref _busy, 0, 1);
    }
    internal sealed class Lease : IDisposable
    {
        PortraitBeautyAnalysisFlight? _gate;
        internal PortraitBeautyAnalysisOwner Owner { get; }
        internal long Generation { get; }
        internal Lease(PortraitBeautyAnalysisFlight gate, PortraitBeautyAnalysisOwner owner, long generation)
        { _gate = gate; Owner = owner; Generation = generation; }
        public void Dispose()
        {
            // Exchange makes Dispose idempotent: only the first call reaches Release.
            var gate = Interlocked.Exchange(ref _gate, null); gate?.Release(Owner, Generation);
        }
    }
}

internal static class PortraitBeautyOwnerPolicy
{
    /// <summary>
    /// Single-view analysis runs only when preferred and unlocked and director mode is off.
    /// </summary>
    internal static bool RunSingleView(bool preferred, bool unlocked, bool directorMode) => preferred && unlocked && !directorMode;
}
