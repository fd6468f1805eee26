/*
 * Turns timestamped audio levels and 32×18 luma grids into one feature record per whole second and
 * segment. Each FeedAudio or FeedFrame call first validates the sample. It then closes out the
 * previous segment if the segment id changed, and lets Open flush every second at least two behind
 * the newest one. Only then is the sample added to its bucket, and the call returns whatever was
 * flushed. Frame motion is measured against the one stored previous grid, and cut frames reuse the
 * last steady frame's motion, area and centroid. Finish flushes every remaining bucket and clears
 * the cross-frame state so a new stream can start.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// 将按时间戳投递的音频响度与亮度网格帧聚合为按秒的特征记录。
    /// 只保留上一帧的 32×18 亮度网格用于计算运动、区域与切镜。
    /// </summary>
    public sealed class HighlightFeatureAccumulator
    {
        public const int GridWidth = 32;
        public const int GridHeight = 18;
        public const int GridCount = GridWidth * GridHeight;
        /// <summary>
        /// Timestamps above this many seconds are dropped, which also keeps the floored second far
        /// inside int range.
        /// </summary>
        public const double MaxMediaTime = 1_000_000;

        /// <summary>
        /// One shared empty result, returned whenever a call emits nothing.
        /// </summary>
        private static readonly IReadOnlyList<HighlightSecondRecord> Empty = Array.Empty<HighlightSecondRecord>();
        /// <summary>
        /// Counts samples rejected for bad input or for arriving after their second was already
        /// emitted; Finish does not reset it.
        /// </summary>
        public int DroppedSamples { get; private set; }

        /// <summary>The motion (mean grid change, 0-1) of the last steady frame pair; 0 after Finish.</summary>
        public double LastSteadyMotion => _lastSteadyMotion;

        /// <summary>
        /// Open buckets keyed by whole second; Flush removes each entry as it emits it.
        /// </summary>
        private readonly Dictionary<int, Bucket> _buckets = new();
        private readonly double _cutThreshold;
        /// <summary>
        /// Per-cell change threshold in raw 0–255 byte units, derived in the constructor.
        /// </summary>
        private readonly int _areaCellDelta;
        /// <summary>
        /// Segment id stamped on every emitted record; starts at 0, matching the default seg
        /// argument.
        /// </summary>
        private int _seg;
        /// <summary>
        /// Largest second accepted since the last Finish; it drives the two-second flush lag.
        /// </summary>
        private int? _maxSecond;
        /// <summary>
        /// Highest second already emitted; samples at or below it are treated as late and dropped.
        /// </summary>
        private int? _emittedThrough;
        /// <summary>
        /// Grid of the last accepted frame, allocated once and then overwritten in place.
        /// </summary>
        private byte[] _previousGrid;
        private double? _previousFrameTime;
        // 切镜帧复用其前一个非切镜帧的 feature triple（Python _bucket_skip）。
        private double _lastSteadyMotion;
        private double _lastSteadyArea;
        private double? _lastSteadyCx;

        public HighlightFeatureAccumulator(HighlightPolicy policy = null)
        {
            var p = policy ?? HighlightPolicy.Default;
            _cutThreshold = p.CutThreshold;
            // Converts the 0–1 policy delta to a byte difference, rounded up and at least 1: 0.1
            // gives ceil(25.5) = 26, and 0 still gives 1, so an unchanged cell never counts.
            _areaCellDelta = Math.Max(1, (int)Math.Ceiling(p.AreaCellDelta * 255d));
        }

        public IReadOnlyList<HighlightSecondRecord> FeedAudio(double t, double rms, int seg = 0)
        {
            // Rejection happens before any state changes, so a bad sample cannot switch segments
            // or advance the flush window.
            if (!double.IsFinite(t) || t < 0 || t > MaxMediaTime || !double.IsFinite(rms) || rms < 0 || !TryWholeSecond(t, out var second))
            {
                DroppedSamples++;
                return Empty;
            }
            // The segment switch runs before Open, so the old buckets carry the old seg id and the
            // new second is judged against a cleared window.
            var emitted = SwitchSegmentIfNeeded(seg);
            if (!Open(second, emitted))
            {
                return emitted;
            }

            // Converts rms to decibels with a floor: rms 0.1 gives -20, and rms 0 or anything
            // below 1e-5 gives -100.
            var db = 20 * Math.Log10(Math.Max(rms, 1e-5));
            var bkt = GetBucket(second);
            // Keeps the loudest and quietest level within the second; both stay null if the second
            // had no audio sample.
            bkt.LoudDb = Math.Max(bkt.LoudDb ?? double.NegativeInfinity, db);
            bkt.LoudMinDb = Math.Min(bkt.LoudMinDb ?? double.PositiveInfinity, db);
            return emitted;
        }

        /// <summary>
        /// 接受一个固定网格、压缩自然分辨率的 Y 帧。正好 576 个样本时只保存这个网格，
        /// 其余大小视为旧/畸形调用，丢弃并计数。
        /// </summary>
        public IReadOnlyList<HighlightSecondRecord> FeedFrame(double t, ReadOnlySpan<byte> luma, int seg = 0)
        {
            // A grid of any length other than 576 bytes counts as dropped, just like a bad
            // timestamp.
            if (!double.IsFinite(t) || t < 0 || t > MaxMediaTime || luma.Length != GridCount || !TryWholeSecond(t, out var second))
            {
                DroppedSamples++;
                return Empty;
            }
            var emitted = SwitchSegmentIfNeeded(seg);
            if (!Open(second, emitted))
            {
                return emitted;
            }

            // luma_mean / luma_std：均匀 18×32 网格的总体均值 / 标准差（ddof=0）。
            int lumaSum = 0;
            // lumaSum cannot overflow int: its maximum is 576 × 255 = 146,880.
            for (var i = 0; i < GridCount; i++)
            {
                lumaSum += luma[i];
            }
            // Mean brightness on a 0–1 scale; an all-128 grid gives about 0.502 with a std of 0.
            var mean = lumaSum / (double)GridCount / 255d;
            var sumsq = 0d;
            for (var i = 0; i < GridCount; i++)
            {
                var d = luma[i] / 255d - mean;
                sumsq += d * d;
            }
            var std = Math.Sqrt(sumsq / GridCount);

            var bkt = GetBucket(second);
            // Per-frame mean and std are summed here and divided by FrameCount at flush.
            bkt.LumaSum += mean;
            bkt.ContrastSum += std;
            bkt.FrameCount++;

            // 切镜格：复用前一个非切镜格的 motion/area/cx，与 Python _bucket_skip 一致。
            if (_previousGrid is { } prev && _previousFrameTime is { } prevT && t > prevT && t - prevT <= 2d)
            {
                // This block runs only when a previous grid exists and is strictly earlier by at
                // most 2 s; otherwise the frame adds luma and contrast but no motion.
                int absSum = 0, exceed = 0, weighted = 0;
                for (var i = 0; i < GridCount; i++)
                {
                    var d = Math.Abs(luma[i] - prev[i]);
                    absSum += d;
                    if (d >= _areaCellDelta)
                    {
                        exceed++;
                    }
                    // Weights each cell's change by its column index (0–31) so the horizontal
                    // centroid of change can be found.
                    weighted += d * (i % GridWidth);
                }
                // Mean absolute change on a 0–1 scale; every cell changing by 51 gives 0.2.
                var diffTotal = absSum / (double)GridCount / 255d;
                // A frame over the cut threshold sets the second's Cut flag and adds the stored
                // steady values instead of its own, so a scene change does not inflate motion or
                // area.
                if (diffTotal > _cutThreshold)
                {
                    bkt.Cut = true;
                    bkt.MotionSum += _lastSteadyMotion;
                    bkt.AreaSum += _lastSteadyArea;
                    // When no steady centroid is stored, a cut frame adds nothing to Cx but is
                    // still counted in MotionCount.
                    if (_lastSteadyCx is { } scx)
                    {
                        bkt.CxSum += scx;
                        bkt.CxCount += 1;
                    }
                }
                else
                {
                    var area = exceed / (double)GridCount;
                    // Centroid column shifted to the cell centre and normalised: all change in
                    // column 0 gives 0.5/32 ≈ 0.016, in column 31 gives ≈ 0.984; a frame with no
                    // change has no centroid.
                    double? cx = absSum > 0 ? ((weighted / (double)absSum) + 0.5) / GridWidth : null;
                    bkt.MotionSum += diffTotal;
                    bkt.AreaSum += area;
                    if (cx is { } cxv)
                    {
                        bkt.CxSum += cxv;
                        bkt.CxCount += 1;
                    }
                    // These are the values later cut frames reuse; a null cx is stored as well.
                    _lastSteadyMotion = diffTotal;
                    _lastSteadyArea = area;
                    _lastSteadyCx = cx;
                }
                // Counts both cut and steady frames, so the Motion and Area averages include
                // reused values, while Cx keeps its own count.
                bkt.MotionCount++;
            }

            // The reference grid is replaced even when no motion was measured, as after a gap over
            // 2 s or a non-increasing time.
            _previousGrid ??= new byte[GridCount];
            luma.CopyTo(_previousGrid);
            _previousFrameTime = t;
            return emitted;
        }

        public IReadOnlyList<HighlightSecondRecord> Finish()
        {
            // Flush(null) ignores the lag and emits every bucket; the resets below reopen the
            // window, while _seg and DroppedSamples are kept.
            var emitted = Flush(null);
            _maxSecond = null;
            _emittedThrough = null;
            _previousGrid = null;
            _previousFrameTime = null;
            _lastSteadyMotion = 0;
            _lastSteadyArea = 0;
            _lastSteadyCx = null;
            return emitted;
        }

        private static bool TryWholeSecond(double t, out int second)
        {
            var whole = Math.Floor(t);
            // Guards the int cast; a floored value above int.MaxValue fails instead.
            if (whole > int.MaxValue)
            {
                second = 0;
                return false;
            }
            second = (int)whole;
            return true;
        }

        private List<HighlightSecondRecord> SwitchSegmentIfNeeded(int newSeg)
        {
            if (newSeg == _seg)
            {
                // Returns a fresh list rather than a shared one because Open may append flushed
                // records to it.
                return [];
            }
            var switched = Finish();
            _seg = newSeg;
            // Finish may return the read-only Empty array, so its records are copied into a list
            // Open can append to.
            return new List<HighlightSecondRecord>(switched);
        }

        /// <summary>
        /// 记录已最终发出的上界并刷新已经越过滞后边界的旧秒。返回 <c>false</c> 表示延迟到达，
        /// 调用方不得再创建对应的桶。
        /// </summary>
        private bool Open(int second, List<HighlightSecondRecord> emitted)
        {
            // After seconds up to 5 are emitted, a sample at 5.9 is dropped while one at 6.0 is
            // accepted.
            if (_emittedThrough is { } through && second <= through)
            {
                DroppedSamples++;
                return false;
            }
            if (_maxSecond is { } maxSecond)
            {
                // Only a new maximum advances the window: with max 5, a sample at 7 flushes
                // buckets ≤ 5 and leaves 6 and 7 open. A sample below the maximum but above the
                // emitted bound simply joins its bucket.
                if (second > maxSecond)
                {
                    _maxSecond = second;
                    // 发出落后当前最大秒两秒及以上的所有桶。
                    emitted.AddRange(Flush(second - 2));
                }
            }
            else
            {
                // The first sample after construction or Finish only sets the maximum and flushes
                // nothing.
                _maxSecond = second;
            }
            return true;
        }

        private Bucket GetBucket(int second)
        {
            if (!_buckets.TryGetValue(second, out var bkt))
            {
                bkt = new Bucket();
                _buckets[second] = bkt;
            }
            return bkt;
        }

        private IReadOnlyList<HighlightSecondRecord> Flush(int? limit)
        {
            // Keys are collected first because the dictionary cannot change while it is
            // enumerated, then sorted so records come out in ascending second order.
            var keys = new List<int>();
            foreach (var second in _buckets.Keys)
            {
                if (limit is null || second <= limit)
                {
                    keys.Add(second);
                }
            }
            keys.Sort();
            if (keys.Count == 0)
            {
                // With nothing to emit, the bound still moves up to the limit, so seconds that
                // never got samples are closed too.
                if (limit is { } y)
                {
                    _emittedThrough = Math.Max(_emittedThrough ?? y, y);
                }
                return Empty;
            }
            var emitted = new List<HighlightSecondRecord>(keys.Count);
            foreach (var second in keys)
            {
                if (_buckets.Remove(second, out var b))
                {
                    // Each average is null when its count is zero: a second with audio only has
                    // null Motion, Luma, Contrast, Area and Cx.
                    emitted.Add(new HighlightSecondRecord(
                        T: second,
                        Seg: _seg,
                        LoudDb: b.LoudDb,
                        Motion: b.MotionCount > 0 ? b.MotionSum / b.MotionCount : null,
                        Cut: b.Cut,
                        Luma: b.FrameCount > 0 ? b.LumaSum / b.FrameCount : null,
                        Contrast: b.FrameCount > 0 ? b.ContrastSum / b.FrameCount : null,
                        LoudMinDb: b.LoudMinDb,
                        Area: b.MotionCount > 0 ? b.AreaSum / b.MotionCount : null,
                        Cx: b.CxCount > 0 ? b.CxSum / b.CxCount : null));
                }
            }
            {
                // With no limit the bound becomes the highest emitted second; Math.Max keeps the
                // bound from ever moving backwards.
                var y = limit ?? keys[^1];
                _emittedThrough = Math.Max(_emittedThrough ?? y, y);
            }
            return emitted;
        }

        /// <summary>
        /// Running sums and counts for one second, divided into averages at flush.
        /// </summary>
        private sealed class Bucket
        {
            /// <summary>
            /// Null until the first audio sample of the second arrives.
            /// </summary>
            public double? LoudDb;
            public double? LoudMinDb;
            // area / cx：变化超过阈值的格子比例（区域）与变化重心的横向位置（归一化到 0–1）。
            public double AreaSum;
            public double CxSum;
            public int CxCount;
            public double MotionSum;
            public int MotionCount;
            public bool Cut;
            public double LumaSum;
            public double ContrastSum;
            public int FrameCount;
        }
    }
}
