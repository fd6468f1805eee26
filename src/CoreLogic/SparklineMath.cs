/*
 * Holds a fixed-size ring of recent samples and turns a list of samples into sparkline geometry,
 * statistics and cursor readouts. RollingSeries stores values oldest-first through a moving start
 * index, and Values copies them out in time order. The SparklineMath functions take that list
 * together with the same capacity. Segments and InspectAtRatio both right-align samples so the
 * newest sits in the last slot, which keeps drawing and hit testing consistent. Non-finite entries
 * mark gaps: they break lines, are skipped by the statistics and are reported as missing by the
 * cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// 活躍媒體滾動時間序列（ADR-0060 追加修訂 2026-07-23）。
/// 固定容量、先進先出的數值容器，僅供 UI 訂閱者持有、永不參與擷取資料通路。
/// 缺值請記錄為 NaN：寫入時會保留時間位置，繪製時會以路徑中斷表示，絕不捏造線段。
/// </summary>
public sealed class RollingSeries
{
    /// <summary>
    /// The ring buffer; the logical element i lives at (_start + i) modulo capacity.
    /// </summary>
    private readonly double[] _values;
    /// <summary>
    /// Index of the oldest sample, which moves only once the buffer is full.
    /// </summary>
    private int _start;

    public RollingSeries(int capacity = 120)
    {
        // A capacity of at least two guarantees a nonzero last-slot span for the x layout.
        if (capacity < 2) throw new ArgumentOutOfRangeException(nameof(capacity));
        _values = new double[capacity];
    }

    /// <summary>固定容量，預設為 120 筆（60 秒，半秒一筆，ADR-0060 追加修訂）。</summary>
    public int Capacity => _values.Length;

    public int Count { get; private set; }

    /// <summary>追加一筆樣本；容量滿時淘汰最舊值。</summary>
    public void Add(double value)
    {
        // Zero is kept, but negative, NaN and infinite inputs are all stored as NaN, so they
        // occupy a time slot and show as a gap.
        double stored = double.IsFinite(value) && value >= 0 ? value : double.NaN;
        if (Count < _values.Length)
        {
            // While the ring is still filling, each write goes just past the newest element.
            _values[(_start + Count) % _values.Length] = stored;
            Count++;
            return;
        }

        // When the ring is full, the oldest slot is overwritten and the start advances, so the
        // overwritten value becomes the newest.
        _values[_start] = stored;
        _start = (_start + 1) % _values.Length;
    }

    public void Clear()
    {
        // The array is not cleared, but old contents become unreachable because Count is zero.
        _start = 0;
        Count = 0;
    }

    /// <summary>依時間順序（舊值在前、新值在後）回傳目前的快照。複製成本為 O(容量)，固定且有界。</summary>
    public IReadOnlyList<double> Values
    {
        get
        {
            // A new array is built on every get, so callers receive a snapshot that later Add
            // calls do not alter.
            var ordered = new double[Count];
            for (var index = 0; index < Count; index++)
                ordered[index] = _values[(_start + index) % _values.Length];
            return ordered;
        }
    }

    /// <summary>有限值的最大值；無有限值或 Count == 0 時為 0。</summary>
    public double Max => Values.Where(double.IsFinite).DefaultIfEmpty(0).Max();
}

/// <summary>
/// 目前畫布規則下的最新值、統計與折線段（ADR-0060 追加修訂 2026-07-23）。
/// 純函式、沒有 XAML 或 WinUI 依賴，可從 Tests/SparklineMathTests.cs 單獨驗證。
/// </summary>
public static class SparklineMath
{
    /// <summary>
    /// 視覺天花板為目前可見視窗最大值與常態基線兩者較大者加上 15% 餘裕，且不得低於下限。
    /// 只影響<em>顯示比例</em>；門檻與告警一律讀取原始數值，絕不經過此函式。
    /// </summary>
    public static double Ceiling(
        IReadOnlyList<double> values,
        double reference,
        double floor = 1)
    {
        // NaN entries are excluded and an empty list counts as 0. For a max of 40 with reference
        // 50, the result is max(floor, 57.5) = 57.5.
        var observedMax = values.Where(double.IsFinite).DefaultIfEmpty(0).Max();
        return Math.Max(floor, Math.Max(observedMax, reference) * 1.15);
    }

    /// <summary>
    /// 由有限值樣本建立折線段。樣本固定佔據右對齊的容量位置，使半秒取樣時間在重新整理期間保持平移一致；
    /// 遺失的時間位置以新的段落中斷繪製，絕不內插。
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<(double X, double Y)>> Segments(
        IReadOnlyList<double> values,
        int capacity,
        double width,
        double height,
        double ceiling)
    {
        var segments = new List<IReadOnlyList<(double, double)>>();
        // An empty list, a non-positive size or a non-positive ceiling produce no segments, which
        // avoids dividing by zero.
        if (values.Count == 0 || width <= 0 || height <= 0 || ceiling <= 0) return segments;

        // Slot positions run from 0 to lastSlot, so the newest sample lands at x = width.
        var lastSlot = Math.Max(2, capacity) - 1;
        // Missing early history is left blank on the left. With capacity 120 and 30 values, the
        // first value sits in slot 90, at x = 90 * width / 119.
        var leadingGap = Math.Max(0, capacity - values.Count);
        List<(double X, double Y)>? current = null;
        for (var index = 0; index < values.Count; index++)
        {
            var value = values[index];
            if (!double.IsFinite(value))
            {
                // A gap ends the current run and starts a new segment; single-point runs are kept.
                if (current?.Count > 0) segments.Add(current);
                current = null;
                continue;
            }

            current ??= [];
            var x = (leadingGap + index) * width / lastSlot;
            var normalized = Math.Clamp(value / ceiling, 0, 1);
            // Screen y grows downward, so the value is inverted, and anything above the ceiling is
            // pinned to the top.
            var y = height - normalized * height;
            current.Add((x, y));
        }
        if (current?.Count > 0) segments.Add(current);
        return segments;
    }

    /// <summary>常態基線的 y 座標。影響觀賞上的顯示比例，不影響任何門檻判斷。</summary>
    public static double ReferenceY(double reference, double height, double ceiling) =>
        ceiling <= 0 ? height : height - Math.Clamp(reference / ceiling, 0, 1) * height;

    /// <summary>
    /// 計算有限值樣本的最新值、平均值、最小值、最大值與第 95 百分位（以升冪排列樣本，向上取整位置）。
    /// 任何原始毫秒值都直接顯示，不做四捨五入或單位轉換。
    /// </summary>
    public static SparklineStats ComputeStats(IReadOnlyList<double> values)
    {
        var finite = new List<double>(values.Count);
        for (var i = 0; i < values.Count; i++)
            if (double.IsFinite(values[i])) finite.Add(values[i]);
        // When no finite sample exists, HasData is false and every figure is 0.
        if (finite.Count == 0) return new(false, 0, 0, 0, 0, 0);

        var latest = finite[finite.Count - 1];
        var sum = 0.0;
        var min = double.MaxValue;
        var max = double.MinValue;
        foreach (var v in finite)
        {
            sum += v;
            if (v < min) min = v;
            if (v > max) max = v;
        }
        finite.Sort();
        // The nearest-rank index: 20 samples give ceil(19) - 1 = 18, the 19th smallest, and a
        // single sample gives index 0.
        var p95Index = (int)Math.Clamp(Math.Ceiling(finite.Count * 0.95) - 1, 0, finite.Count - 1);
        return new(true, latest, sum / finite.Count, min, max, finite[p95Index]);
    }

    /// <summary>
    /// 游標解析（ADR-0060）：把游標的水平比例換算成樣本槽位，並同時給出
    /// 時間位置（以「最新取樣為零」的相對秒數表示，負值＝過去）。
    /// 純函式：沒有 XAML、計時器或任何靜態狀態依賴。
    ///
    /// 右對齊慣例與 <see cref="Segments"/> 相同：最新樣本固定佔據最後一個槽位，
    /// 因此序列持續左移時，倒數第 N 筆值的時間與槽位保持恆定。
    /// </summary>
    /// <param name="values">由舊到新的有限或非有限取樣值。</param>
    /// <param name="capacity">模型容量；滾動序列預設為 120。</param>
    /// <param name="ratio">
    /// 游標水平比例，超出 [0,1] 時夾限；這在數學層級保證游標不可能離開圖表。
    /// </param>
    /// <param name="sampleIntervalSeconds">取樣間隔秒數；預設半秒（ADR-0060 追加修訂）。</param>
    public static SparklineInspection? InspectAtRatio(
        IReadOnlyList<double> values,
        int capacity,
        double ratio,
        double sampleIntervalSeconds = 0.5)
    {
        if (values.Count == 0 || capacity < 2) return null;
        var clamped = Math.Clamp(ratio, 0, 1);
        // This uses the same lastSlot rule as Segments, so the cursor lines up with the plotted
        // points.
        var lastSlot = Math.Max(2, capacity) - 1;
        // 四捨五入（遠離零）而非截尾：避免 n/(容量-1) 這類比例因浮點誤差低落一格。
        var slot = (int)Math.Round(clamped * lastSlot, MidpointRounding.AwayFromZero);
        // This leading gap matches Segments, so a slot maps to the sample drawn there.
        var leadingGap = Math.Max(0, capacity - values.Count);
        // With capacity 120, 30 values and a ratio of 0.5, the slot is 60 and the index is -30,
        // which reads as no value at -29.5 seconds.
        var sampleIndex = slot - leadingGap;
        // 相對秒數永遠是 < 0（過去）或恰為 0（現在）——游標不可能指向未來。
        var secondsAbsolute = -((lastSlot - slot) * sampleIntervalSeconds);
        // 左側空白（尚未累積滿容量）落在取樣開始之前：視為無值。
        if (sampleIndex < 0 || sampleIndex >= values.Count)
            return new SparklineInspection(-1, secondsAbsolute, double.NaN, false);
        // A NaN gap sample still returns its index and time, but is flagged as having no value.
        var value = values[sampleIndex];
        return new SparklineInspection(sampleIndex, secondsAbsolute, value, double.IsFinite(value));
    }
}
