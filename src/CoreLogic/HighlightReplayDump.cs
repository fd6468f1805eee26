/*
 * Turns a highlight moment, the current time and the buffer length into a replay span to save.
 * Plan clamps the highlight start to what the buffer still holds and rounds the lookback up to
 * whole seconds. It then binds the moment's segment index with the local start time.
 */
namespace SelvoNor.CoreLogic;

using System;

/// <summary>
/// 用户要保存的高光回放区间：从缓冲进度算出回看长度和本地起点。
/// </summary>
public sealed record HighlightReplayDump(double LastSec, HighlightSourceBinding Binding)
{
    /// <summary>
    /// 用缓冲的单调进度和绑定时刻的本地钟表示回看区间；
    /// 输入非有限、缓冲为空或高光区间无效时返回 null。
    /// </summary>
    public static HighlightReplayDump? Plan(HighlightMoment moment, double now, double bufferSec)
    {
        if (!double.IsFinite(now)
            || !double.IsFinite(bufferSec)
            || !(bufferSec > 0d)
            || !double.IsFinite(moment.Start)
            || !double.IsFinite(moment.End)
            || !(moment.End > moment.Start)
            || !(moment.Start < now))
        {
            return null;
        }

        var availableStart = Math.Max(Math.Max(moment.Start, now - bufferSec), 0d);
        // Rounding up can start the span before the highlight, never beyond the buffer: start 7.4,
        // now 10, buffer 5 gives ceil(2.6)=3, local start 7.
        var lookback = Math.Min(bufferSec, Math.Ceiling(now - availableStart));
        var localStart = HighlightSessionAnalyzer.Round6(now - lookback);
        var binding = new HighlightSourceBinding(
            HighlightMomentSegments.SegmentIndex(moment),
            localStart,
            lookback);
        return new HighlightReplayDump(lookback, binding);
    }
}
