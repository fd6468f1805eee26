/*
 * Builds the export plan for saving one highlight moment from a source video. `Plan` checks that
 * the session has a source file on disk and a usable range, then asks `ClipPath` for an unused
 * output name in the same folder. The same existence callback checks both the source and name
 * collisions. `TrimAmounts` is a separate step for once the source duration is known: it turns the
 * planned range into how much to cut from the head and the tail.
 */
using System.Globalization;

namespace SelvoNor.CoreLogic;

public sealed record HighlightV21InboxClipPlan(
    HighlightV21InboxClipStatus Status,
    HighlightV21InboxSourceRange Range,
    string? OutputPath);

/// <summary>
/// ソース動画パスとセッションのイベント(秒)から [HighlightV21InboxSourceRange] を組み、書き出し用トリムを行う「計画」を作る。
/// </summary>
public static class HighlightV21InboxClipPlanner
{
    /// <summary>
    /// 書き出し先の絶対パスを決める。ソースと同じフォルダに、元ファイル名 + マーカー (例: -highlight-120) を使い、
    /// 保存先が重複したら名前が潰れないように -2 などのサフィックスを付ける。
    /// </summary>
    public static string ClipPath(
        string sourcePath,
        double eventStartSec,
        Func<string, bool> exists)
    {
        // A root or bare path gives no directory, so "" makes the clip a relative file name.
        var dir = Path.GetDirectoryName(sourcePath) ?? "";
        var ext = Path.GetExtension(sourcePath);
        // A missing extension, or a name ending in just a dot, falls back to .mp4.
        if (string.IsNullOrEmpty(ext) || ext == ".")
        {
            ext = ".mp4";
        }

        var baseStem = Path.GetFileNameWithoutExtension(sourcePath);
        if (string.IsNullOrWhiteSpace(baseStem))
        {
            baseStem = "JD-Video";
        }

        // 秒はクリップ名にマーカーとして入る。負や有限でない値はゼロ扱い。
        long marker = double.IsFinite(eventStartSec)
            ? (long)Math.Max(0, Math.Min(eventStartSec, int.MaxValue))
            : 0L;
        // Example: "game.mkv" with a start of 120.7 truncates to marker 120 and gives
        // "game-highlight-120.mkv".
        var unique = baseStem + "-highlight-" + marker.ToString(CultureInfo.InvariantCulture);
        var candidate = Path.Combine(dir, unique + ext);
        // If that name exists, the loop tries "-2", then "-3", and so on, checking each name with
        // the caller's callback.
        for (var n = 2; exists(candidate); n++)
        {
            candidate = Path.Combine(dir, unique + "-" + n.ToString(CultureInfo.InvariantCulture) + ext);
        }

        return candidate;
    }

    /// <summary>
    /// 1 件を保存する前処理。セッションにソースパスが無いと <see cref="HighlightV21InboxClipStatus.NoSource"/>、
    /// <paramref name="fileExists"/> が false か <see cref="HighlightV21InboxSession.SourceRange"/> が作れないときは
    /// <see cref="HighlightV21InboxClipStatus.SourceMissing"/>。それ以外は
    /// <see cref="HighlightV21InboxClipStatus.Ready"/> で範囲と書き出し先を返す。
    /// </summary>
    public static HighlightV21InboxClipPlan Plan(
        HighlightV21InboxSession session,
        HighlightMoment item,
        Func<string, bool> fileExists)
    {
        if (!session.HasSourcePath)
        {
            return new HighlightV21InboxClipPlan(
                HighlightV21InboxClipStatus.NoSource, default, null);
        }

        var src = session.SourcePath!;
        // `fileExists` is checked first, so `SourceRange` only runs when the file is present.
        if (!fileExists(src) || session.SourceRange(item) is not { } range)
        {
            return new HighlightV21InboxClipPlan(
                HighlightV21InboxClipStatus.SourceMissing, default, null);
        }

        // Non-Ready plans carry a default range and a null path, so callers must check `Status`
        // before using either.
        return new HighlightV21InboxClipPlan(
            HighlightV21InboxClipStatus.Ready,
            range,
            ClipPath(src, item.Start, fileExists));
    }

    /// <summary>
    /// 元動画の長さに対する先頭・末尾のトリム量を返す。長さが無効か、範囲が 0.5 秒以下のときは null。
    /// </summary>
    public static (TimeSpan TrimStart, TimeSpan TrimEnd)? TrimAmounts(
        HighlightV21InboxSourceRange range,
        TimeSpan originalDuration)
    {
        var totalSec = originalDuration.TotalSeconds;
        if (!(totalSec > 0) || !double.IsFinite(totalSec))
        {
            return null;
        }

        // The range is clamped to [0, duration] before measuring.
        var s = Math.Max(0, range.StartSec);
        var e = Math.Min(range.EndSec, totalSec);
        // Example: with a 60-second source, 10–25 returns a 10 s head trim and a 35 s tail trim,
        // and 10–10.4 returns null. NaN bounds also fail this test.
        if (!(e > s + 0.5))
        {
            return null; // Too small
        }

        var trimStart = TimeSpan.FromSeconds(s);
        var trimEnd = TimeSpan.FromSeconds(Math.Max(0, totalSec - e));
        return (trimStart, trimEnd);
    }
}
