/*
 * Runs portrait landmark analysis through a provider that is created lazily, once, and shared. An
 * atomic busy flag admits one run at a time, and overlapping calls return Busy at once instead of
 * queuing. Each run validates the request, obtains the provider, checks its descriptor and size
 * limit, calls it, and passes the result through the contract before reporting success. Every
 * outcome bumps a counter and records peak input size and elapsed time with lock-free updates.
 * TryDrainDiagnostics swaps all counters out as a snapshot at most once per 30-second window.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

internal sealed record PortraitLandmarkRun(
    PortraitLandmarkRunStatus Status,
    PortraitLandmarkResult? Result,
    PortraitFaceRect[] Faces,
    long ElapsedMs,
    Exception? Error = null)
{
    internal bool Succeeded => Status == PortraitLandmarkRunStatus.Success;
}

internal readonly record struct PortraitLandmarkRuntimeDiagnosticSnapshot(
    long WindowMs,
    long Runs,
    long Successes,
    long Busy,
    long Unavailable,
    long Invalid,
    long Cancelled,
    long Failed,
    long InputPixelsMax,
    long ElapsedMaxMs)
{
    /// <summary>
    /// Busy drops count as activity even though they are never added to Runs.
    /// </summary>
    internal bool HasActivity => Runs != 0 || Busy != 0;
}

internal sealed class PortraitLandmarkRuntime
{
    /// <summary>
    /// The factory runs once with CancellationToken.None, so one caller's cancellation cannot abort
    /// shared creation. Its task, including a null provider or a fault, is kept for every later
    /// run.
    /// </summary>
    private readonly Lazy<Task<IPortraitLandmarkProvider?>> _provider;
    /// <summary>
    /// 0 means idle and 1 means a run holds the gate.
    /// </summary>
    private int _busy;
    private long _windowStarted;
    private long _runs;
    private long _successes;
    private long _busyDrops;
    private long _unavailable;
    private long _invalid;
    private long _cancelled;
    private long _failed;
    private long _inputPixelsMax;
    private long _elapsedMaxMs;

    internal PortraitLandmarkRuntime(
        Func<CancellationToken, ValueTask<IPortraitLandmarkProvider?>> providerFactory,
        long diagnosticNow = 0)
    {
        ArgumentNullException.ThrowIfNull(providerFactory);
        _provider = new Lazy<Task<IPortraitLandmarkProvider?>>(
            () => providerFactory(CancellationToken.None).AsTask(),
            LazyThreadSafetyMode.ExecutionAndPublication);
        // Start of the first diagnostic window, in the same millisecond clock the caller later
        // passes to TryDrainDiagnostics.
        _windowStarted = diagnosticNow;
    }

    internal async ValueTask<PortraitLandmarkRun> AnalyzeAsync(
        PortraitLandmarkRequest request,
        CancellationToken cancellationToken = default)
    {
        // Invalid requests count as runs but never take the busy gate and report 0 ms elapsed.
        if (!PortraitLandmarkContract.IsValid(request))
        {
            Interlocked.Increment(ref _runs);
            Interlocked.Increment(ref _invalid);
            return new PortraitLandmarkRun(
                PortraitLandmarkRunStatus.InvalidRequest, null, [], 0);
        }
        // Only one run may pass. A rejected overlapping call counts only as a busy drop, not as a
        // run.
        if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
        {
            Interlocked.Increment(ref _busyDrops);
            return new PortraitLandmarkRun(
                PortraitLandmarkRunStatus.Busy, null, [], 0);
        }
        Interlocked.Increment(ref _runs);
        // Peak pixel count, e.g. 76800 for a 320×240 request.
        ObserveMax(ref _inputPixelsMax, (long)request.Width * request.Height);
        long started = Stopwatch.GetTimestamp();
        try
        {
            // WaitAsync only stops this caller waiting; provider creation keeps running for later
            // calls.
            IPortraitLandmarkProvider? provider = await _provider.Value
                .WaitAsync(cancellationToken)
                .ConfigureAwait(false);
            if (provider is null)
            {
                Interlocked.Increment(ref _unavailable);
                return Completed(
                    PortraitLandmarkRunStatus.Unavailable, null, [], started);
            }
            PortraitLandmarkProviderDescriptor descriptor = provider.Descriptor;
            // The descriptor is rechecked on every run, and a request larger than the provider's
            // own limit is reported as an invalid result rather than an invalid request.
            if (!PortraitLandmarkContract.IsValid(descriptor) ||
                request.Width > descriptor.MaxInputDimension ||
                request.Height > descriptor.MaxInputDimension)
            {
                Interlocked.Increment(ref _invalid);
                return Completed(
                    PortraitLandmarkRunStatus.InvalidResult, null, [], started);
            }
            PortraitLandmarkResult result = await provider
                .AnalyzeAsync(request, cancellationToken)
                .ConfigureAwait(false);
            // A null or rejected result is still returned in the run for inspection, with no
            // faces.
            if (!PortraitLandmarkContract.TryAccept(
                    request, descriptor, result, out PortraitFaceRect[] faces))
            {
                Interlocked.Increment(ref _invalid);
                return Completed(
                    PortraitLandmarkRunStatus.InvalidResult, result, [], started);
            }
            Interlocked.Increment(ref _successes);
            return Completed(
                PortraitLandmarkRunStatus.Success, result, faces, started);
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            Interlocked.Increment(ref _cancelled);
            return Completed(
                PortraitLandmarkRunStatus.Cancelled, null, [], started, ex);
        }
        catch (Exception ex)
        {
            Interlocked.Increment(ref _failed);
            return Completed(
                PortraitLandmarkRunStatus.Failed, null, [], started, ex);
        }
        finally
        {
            // Releasing in finally reopens the gate on every exit path, including exceptions.
            Interlocked.Exchange(ref _busy, 0);
        }
    }

    internal bool TryDrainDiagnostics(
        long now,
        out PortraitLandmarkRuntimeDiagnosticSnapshot snapshot)
    {
        snapshot = default;
        const long intervalMs = 30_000;
        long started = Volatile.Read(ref _windowStarted);
        // Fails if the clock went backwards or under 30 seconds have passed. The compare-exchange
        // lets only one concurrent drainer claim the window.
        if (now < started || now - started < intervalMs ||
            Interlocked.CompareExchange(ref _windowStarted, now, started) != started)
        {
            return false;
        }
        // Counters are swapped to zero one at a time, so a run finishing mid-drain may have its
        // counts split between this snapshot and the next.
        snapshot = new PortraitLandmarkRuntimeDiagnosticSnapshot(
            now - started,
            Interlocked.Exchange(ref _runs, 0),
            Interlocked.Exchange(ref _successes, 0),
            Interlocked.Exchange(ref _busyDrops, 0),
            Interlocked.Exchange(ref _unavailable, 0),
            Interlocked.Exchange(ref _invalid, 0),
            Interlocked.Exchange(ref _cancelled, 0),
            Interlocked.Exchange(ref _failed, 0),
            Interlocked.Exchange(ref _inputPixelsMax, 0),
            Interlocked.Exchange(ref _elapsedMaxMs, 0));
        return true;
    }

    private PortraitLandmarkRun Completed(
        PortraitLandmarkRunStatus status,
        PortraitLandmarkResult? result,
        PortraitFaceRect[] faces,
        long started,
        Exception? error = null)
    {
        // Rounded up, so a 0.2 ms run reports 1 ms.
        long elapsed = (long)Math.Ceiling(Stopwatch.GetElapsedTime(started).TotalMilliseconds);
        ObserveMax(ref _elapsedMaxMs, elapsed);
        return new PortraitLandmarkRun(status, result, faces, elapsed, error);
    }

    /// <summary>
    /// Lock-free maximum: the loop retries only while value still exceeds what is stored. If target
    /// holds 100, value is 150 and another thread writes 200 first, the exchange returns 200 and
    /// the loop ends without writing.
    /// </summary>
    private static void ObserveMax(ref long target, long value)
    {
        long observed = Volatile.Read(ref target);
        while (value > observed)
        {
            long current = Interlocked.CompareExchange(ref target, value, observed);
            if (current == observed)
            {
                return;
            }
            observed = current;
        }
    }
}
