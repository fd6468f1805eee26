/*
 * Collects lifecycle latency samples into one shared distribution. Each summary the distribution
 * hands back is stored per operation and owner kind and written as a single log line. Summaries
 * flow from Record into Distribution, which calls Publish, and Publish fills Latest and the
 * logger. Record turns a Stopwatch timestamp into elapsed time and swallows any failure, so
 * measuring can never throw into the caller. Initialize only reads the static field, so the
 * distribution is built before the first sample.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

internal static class LifecycleLatencyDiagnostics
{
    /// <summary>
    /// Holds the newest summary for each operation and owner-kind pair at slot operation*3 + owner
    /// kind. For example, operation 1 with owner kind 2 lands in slot 5. The 9 slots cover values 0
    /// to 2 of each enum.
    /// </summary>
    private static readonly LifecycleLatencySummary?[] Latest = new LifecycleLatencySummary?[9];
    /// <summary>
    /// Publish is passed in as the callback, so every summary the distribution produces comes back
    /// through Publish.
    /// </summary>
    private static readonly LifecycleLatencyDistribution Distribution = new(Publish);

    /// <summary>
    /// Discarding a read of the static field forces the type's static initializer to run, which
    /// builds Distribution early.
    /// </summary>
    public static void Initialize() => _ = Distribution;

    /// <summary>
    /// startedAt must be a Stopwatch.GetTimestamp value, because GetElapsedTime subtracts it from
    /// the current timestamp. Any exception is discarded so diagnostics cannot break the measured
    /// operation.
    /// </summary>
    public static void Record(
        LifecycleLatencyOperation operation,
        LifecycleLatencyFence fence,
        long startedAt,
        LifecycleLatencyFlags flags = LifecycleLatencyFlags.None)
    {
        try { Distribution.Record(operation, fence, Stopwatch.GetElapsedTime(startedAt), flags); }
        catch (Exception) { }
    }

    private static void Publish(LifecycleLatencySummary summary)
    {
        // The slot is chosen by the owner kind of the last fence in the window. A later summary
        // for the same pair replaces the earlier one. Volatile.Write lets other threads reading
        // the slot see the finished summary reference.
        Volatile.Write(ref Latest[Index(summary.Operation, summary.LastFence.OwnerKind)], summary);
        // Percentiles that are null print as "unknown" through Number. The trailing fixed fields
        // mark the quantiles as upper bucket bounds and the line as diagnostic only.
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

    /// <summary>
    /// Maps the same fields into a JsonObject. Here null percentiles become JSON null rather than
    /// "unknown", and the rejected counters carry a _count suffix.
    /// </summary>
    private static JsonObject ToJson(LifecycleLatencySummary summary) =>
        new()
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
            ["evidence_pass"] = false
        };

    /// <summary>
    /// Uses the invariant culture so numbers never pick up local separators. A null value becomes
    /// "unknown".
    /// </summary>
    private static string Number(long? value) => value?.ToString(CultureInfo.InvariantCulture) ?? "unknown";

    /// <summary>
    /// Any enum value not listed here maps to "unknown" rather than throwing.
    /// </summary>
    private static string OperationName(LifecycleLatencyOperation operation) => operation switch
    {
        LifecycleLatencyOperation.ManagedCaptureStop => "managed_capture_stop",
        LifecycleLatencyOperation.DeviceEnumeration => "device_enumeration",
        LifecycleLatencyOperation.OwnerSwitchAdmission => "owner_switch_admission",
        _ => "unknown"
    };

    private static string OwnerName(LifecycleLatencyOwnerKind ownerKind) => ownerKind switch
    {
        LifecycleLatencyOwnerKind.CapturePipeline => "capture_pipeline",
        LifecycleLatencyOwnerKind.DeviceWatcher => "device_watcher",
        LifecycleLatencyOwnerKind.DeviceSwitch => "device_switch",
        _ => "unknown"
    };

    /// <summary>
    /// Gives slot 0 to 8 only while both enum values stay between 0 and 2. For example, operation 2
    /// with owner kind 0 gives 6.
    /// </summary>
    private static int Index(LifecycleLatencyOperation operation, LifecycleLatencyOwnerKind ownerKind) =>
        (int)operation * 3 + (int)ownerKind;
}
