/*
 * Collects lifecycle latency timings into a shared distribution and keeps the most recent
 * finished-window summary for each operation and owner-kind pair. Callers time work with Stopwatch
 * timestamps and pass them to Record, which forwards the elapsed time to the distribution. The
 * distribution is built with Publish as its callback; each summary handed to it is stored in a
 * fixed slot and written to the log as one key=value line. Snapshot reads those slots back as a
 * JSON array for diagnostics output.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

internal static class LifecycleLatencyDiagnostics
{
    /// <summary>
    /// One slot per operation and owner-kind pair, nine in all (3 x 3), laid out by Index and
    /// filled only by Publish.
    /// </summary>
    private static readonly LifecycleLatencySummary[] Latest = new LifecycleLatencySummary[9];
    /// <summary>
    /// Publish is passed as the callback, so summaries flow from the distribution back into Latest
    /// and the log.
    /// </summary>
    private static readonly LifecycleLatencyDistribution Distribution = new(Publish);

    public static void Initialize()
    {
        // Touching the field runs the static initializers now, so the distribution exists before
        // the first Record call.
        _ = Distribution;
    }

    public static void Record(
        LifecycleLatencyOperation operation,
        LifecycleLatencyFence fence,
        long startedAt,
        LifecycleLatencyFlags flags = LifecycleLatencyFlags.None)
    {
        // startedAt must come from Stopwatch.GetTimestamp for GetElapsedTime to be meaningful; any
        // exception is swallowed so timing can never fail the operation being measured.
        try { Distribution.Record(operation, fence, Stopwatch.GetElapsedTime(startedAt), flags); }
        catch { }
    }

    private static void Publish(LifecycleLatencySummary summary)
    {
        // Volatile.Write pairs with the Volatile.Read in Snapshot so a reader sees the whole
        // summary; the slot is keyed by the owner kind of the last fence in the window.
        Volatile.Write(ref Latest[Index(summary.Operation, summary.LastFence.OwnerKind)], summary);
        Logger.Log(
            "LatencyDistribution",
            $"schema=1 operation={OperationName(summary.Operation)} " +
            $"owner_kind={OwnerName(summary.LastFence.OwnerKind)} " +
            $"session_generation_first={summary.FirstFence.SessionGeneration} " +
            $"session_generation_last={summary.LastFence.SessionGeneration} " +
            $"operation_generation_first={summary.FirstFence.OperationGeneration} " +
            $"operation_generation_last={summary.LastFence.OperationGeneration} " +
            $"window_reason={summary.WindowReason} window_ms={summary.WindowMilliseconds} " +
            $"count={summary.Count} p50_ms={Number(summary.P50Milliseconds)} " +
            $"p95_ms={Number(summary.P95Milliseconds)} p99_ms={Number(summary.P99Milliseconds)} " +
            $"max_ms={summary.MaximumMilliseconds} timeout_count={summary.TimeoutCount} " +
            $"poison_count={summary.PoisonCount} failure_count={summary.FailureCount} " +
            $"cancelled_count={summary.CancelledCount} stale_rejected={summary.StaleRejectedCount} " +
            $"contended_rejected={summary.ContendedRejectedCount} " +
            "quantile=upper_bucket_bound diagnostic_only=true evidence_pass=false");
    }

    /// <summary>The latest summary of each operation and owner kind that has finished a window.</summary>
    public static JsonArray Snapshot()
    {
        var array = new JsonArray();
        for (var i = 0; i < Latest.Length; i++)
        {
            // Empty slots are skipped, so the array holds only pairs that have published, in slot
            // order.
            if (Volatile.Read(ref Latest[i]) is { } summary) array.Add(ToJson(summary));
        }
        return array;
    }

    private static JsonObject ToJson(LifecycleLatencySummary summary) => new()
    {
        ["schema_version"] = 1,
        ["operation"] = OperationName(summary.Operation),
        ["owner_kind"] = OwnerName(summary.LastFence.OwnerKind),
        ["session_generation_first"] = summary.FirstFence.SessionGeneration,
        ["session_generation_last"] = summary.LastFence.SessionGeneration,
        ["operation_generation_first"] = summary.FirstFence.OperationGeneration,
        ["operation_generation_last"] = summary.LastFence.OperationGeneration,
        ["window_reason"] = summary.WindowReason,
        ["window_ms"] = summary.WindowMilliseconds,
        ["count"] = summary.Count,
        ["p50_ms"] = summary.P50Milliseconds,
        ["p95_ms"] = summary.P95Milliseconds,
        ["p99_ms"] = summary.P99Milliseconds,
        ["max_ms"] = summary.MaximumMilliseconds,
        ["timeout_count"] = summary.TimeoutCount,
        ["poison_count"] = summary.PoisonCount,
        ["failure_count"] = summary.FailureCount,
        ["cancelled_count"] = summary.CancelledCount,
        ["stale_rejected_count"] = summary.StaleRejectedCount,
        ["contended_rejected_count"] = summary.ContendedRejectedCount,
        ["quantile_semantics"] = "upper_bucket_bound",
        ["diagnostic_only"] = true,
        ["evidence_pass"] = false,
    };

    /// <summary>
    /// Quantiles may be absent; the log shows "unknown" while ToJson writes JSON null for the same
    /// value.
    /// </summary>
    private static string Number(long? value) =>
        value?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";

    private static string OperationName(LifecycleLatencyOperation operation) => operation switch
    {
        LifecycleLatencyOperation.ManagedCaptureStop => "managed_capture_stop",
        LifecycleLatencyOperation.DeviceEnumeration => "device_enumeration",
        LifecycleLatencyOperation.OwnerSwitchAdmission => "owner_switch_admission",
        _ => "unknown",
    };

    private static string OwnerName(LifecycleLatencyOwnerKind ownerKind) => ownerKind switch
    {
        LifecycleLatencyOwnerKind.CapturePipeline => "capture_pipeline",
        LifecycleLatencyOwnerKind.DeviceWatcher => "device_watcher",
        LifecycleLatencyOwnerKind.DeviceSwitch => "device_switch",
        _ => "unknown",
    };

    /// <summary>
    /// Assumes both enum values lie in 0..2; operation 1 with owner kind 2 maps to slot 1*3+2 = 5.
    /// </summary>
    private static int Index(LifecycleLatencyOperation operation, LifecycleLatencyOwnerKind ownerKind) =>
        ((int)operation * 3) + (int)ownerKind;
}
