using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>
/// A single signal observed while probing a device.
/// </summary>
public sealed class CompanionDetection
{
    public CompanionSource Source { get; init; }
    /// <summary>
    /// For <see cref="CompanionSource.BrandString"/>, the raw string. For
    /// <see cref="CompanionSource.VidPid"/>, a "vid:pid" token.
    /// </summary>
    public string Value { get; init; } = "";
}

/// <summary>
/// Inputs to the companion evaluation.
/// </summary>
public sealed class CompanionEvaluationInput
{
    /// <summary>
    /// Evaluation generation. A result whose generation is less than the last
    /// applied generation is stale and must not be applied.
    /// </summary>
    public int Generation { get; init; }
    public IReadOnlyList<CompanionDetection> Detections { get; init; } = Array.Empty<CompanionDetection>();
}

public sealed class CompanionEvaluationResult
{
    public bool IsCompanion { get; init; }
    public int Generation { get; init; }
    /// <summary>
    /// False if the evaluation is stale and must not be applied; the
    /// generation is still carried for log correlation.
    /// </summary>
    public bool Applied { get; init; }
    public bool Stale { get; init; }
    public IReadOnlyList<string> Reasons { get; init; } = Array.Empty<string>();
}

public static class CompanionEvaluator
{
    /// <summary>
    /// Brand strings (lowercase). A single match in any observed
    /// <see cref="CompanionSource.BrandString"/> value makes
    /// <see cref="CompanionEvaluationResult.IsCompanion"/> true.
    /// </summary>
    public static readonly IReadOnlyList<string> BrandTokens = new[] { "pririlia" };

    /// <summary>
    /// VID/PID whitelist; empty, so rule <c>vid_pid</c> matches only entries
    /// supplied by the caller.
    ///
    /// Entries: (vid, pid) as hex strings, with or without a "0x" prefix.
    /// </summary>
    public static readonly IReadOnlyList<(string Vid, string Pid)> VidPidWhitelist =
        Array.Empty<(string, string)>();

    /// <summary>
    /// Pure companion-recognition evaluation with no I/O.
    ///
    /// Rule evaluation is logical OR over all detections:
    ///   * `brand_string`: any detection whose Value contains any
    ///     <see cref="BrandTokens"/> entry, case-insensitively;
    ///   * `vid_pid`: any detection whose Value normalizes exactly to a
    ///     (vid, pid) from <paramref name="whitelist"/>, or from
    ///     <see cref="VidPidWhitelist"/> when none is given.
    ///
    /// Generation guard: if
    /// <paramref name="input"/>.<see cref="CompanionEvaluationInput.Generation"/>
    /// is less than <paramref name="appliedGeneration"/>, the result is
    /// Stale == true, Applied == false.
    /// </summary>
    public static CompanionEvaluationResult Evaluate(
        CompanionEvaluationInput input,
        int appliedGeneration = -1,
        IReadOnlyList<(string Vid, string Pid)>? whitelist = null)
    {
        var reasons = new List<string>();
        var isCompanion = false;

        var effectiveVidPids = whitelist ?? VidPidWhitelist;

        // Detections are not short-circuited: every match is recorded in Reasons even after
        // IsCompanion is already true.
        foreach (var detection in input.Detections)
        {
            if (detection.Source == CompanionSource.BrandString)
            {
                var lower = detection.Value.Trim().ToLowerInvariant();
                if (lower.Length == 0)
                    continue;

                // Matching is substring-based, so any brand string containing the token counts,
                // not only exact equality.
                var brandHit = BrandTokens.Any(token => lower.Contains(token.ToLowerInvariant(), StringComparison.Ordinal));
                if (brandHit)
                {
                    isCompanion = true;
                    reasons.Add($"brand_string:{detection.Value}");
                }
            }
            else if (detection.Source == CompanionSource.VidPid)
            {
                // Only the first two colon-separated fields are used; extra fields after the pid
                // are ignored.
                var parts = detection.Value.Split(':');
                if (parts.Length < 2)
                    continue;

                var rawVid = parts[0].Trim();
                var rawPid = parts[1].Trim();
                if (rawVid.Length == 0 || rawPid.Length == 0)
                    continue;

                // Normalization only trims, lowercases and strips one 0x prefix, so leading zeros
                // still differ: "0x0a" does not match "a".
                var vid = NormalizeHex(rawVid);
                var pid = NormalizeHex(rawPid);

                // Whitelist entries are normalized on every comparison, so callers may supply them
                // in either hex form.
                var match = effectiveVidPids.Any(entry =>
                    NormalizeHex(entry.Vid) == vid && NormalizeHex(entry.Pid) == pid);
                if (match)
                {
                    isCompanion = true;
                    reasons.Add($"vid_pid:{vid}:{pid}");
                }
            }
        }

        // An empty sample list is flagged so a false result with no detections can be told apart
        // from one where nothing matched.
        if (input.Detections.Count == 0)
            reasons.Add("no_detection_samples");

        // Equal generations are not stale, so re-evaluating the current generation can be applied
        // again. With the default of -1 nothing non-negative is stale.
        var isStale = input.Generation < appliedGeneration;

        return new CompanionEvaluationResult
        {
            IsCompanion = isCompanion,
            Generation = input.Generation,
            Applied = !isStale,
            Stale = isStale,
            Reasons = reasons,
        };
    }

    /// <summary>
    /// Generation counter helper: increments the counter and wraps to 0 once
    /// it reaches Int32.MaxValue.
    /// </summary>
    public static int NextGeneration(int current) => current < int.MaxValue ? current + 1 : 0;

    private static string NormalizeHex(string value)
    {
        // Normalize to lowercase hex with no 0x prefix.
        var t = value.Trim().ToLowerInvariant();
        if (t.StartsWith("0x", StringComparison.Ordinal))
            return t[2..];
        return t;
    }
}
