/*
 * Runs periodic face detection for up to eight studio sources and hands the resulting face
 * rectangles to native code. A 50 ms timer runs only while the service is enabled, the admission
 * callback allows it and the scheduler has pending work. A busy flag and a shared analysis lease
 * let at most one detection run at a time. A detection takes a due source, copies a grayscale
 * sample of at most 256×144 from native code, runs the shared landmark host and publishes up to
 * four faces. Each settings or schedule change advances a work epoch, and results from an older
 * epoch are discarded at every lock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal sealed class StudioPortraitBeautyService : IDisposable
{
    const int SchedulePollMs = 50;
    const int MaxStudioSources = 8;

    readonly object _gate = new();
    readonly Timer _timer;
    /// <summary>
    /// For each source, the sample token and time whose faces were last published; an identical
    /// sample is skipped, and the pair is needed to clear those faces.
    /// </summary>
    readonly (ulong Token, ulong Time)[] _last =
        new (ulong, ulong)[MaxStudioSources];
    readonly PortraitBeautyState[] _states =
        new PortraitBeautyState[MaxStudioSources];
    /// <summary>
    /// One reused 36,864-byte buffer for the copied sample; sharing it works because _busy lets
    /// only one detection run at a time.
    /// </summary>
    readonly byte[] _gray = new byte[256 * 144];
    bool _enabled;
    bool _admitted;
    bool _disposed;
    int _busy;
    /// <summary>
    /// Defaults to refusing, so nothing is admitted until SetEnabled supplies a callback.
    /// </summary>
    Func<bool> _admission = static () => false;
    /// <summary>
    /// Version counter: in-flight work records the version it started under and applies its results
    /// only while that version is still current.
    /// </summary>
    readonly StudioBeautyWorkEpoch _work = new();
    readonly StudioBeautyScheduler _scheduler = new();
    readonly StudioBeautyDiagnostics _diagnostics =
        new(Environment.TickCount64);

    internal StudioPortraitBeautyService()
    {
        // Created stopped; it is started with a due time of 0 and a 50 ms period only while
        // admitted work is pending.
        _timer = new Timer(_ => Tick(), null, Timeout.Infinite,
            Timeout.Infinite);
    }

    internal void SetEnabled(bool enabled, Func<bool> admission)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            _admission = admission;
            // Advances even when the flag is unchanged, so passing a new admission callback also
            // invalidates in-flight detections.
            _work.Advance();
            var changed = _enabled != enabled;
            _enabled = enabled;
            ReconcileAdmissionLocked();
            if (!changed)
            {
                return;
            }
            // On a real toggle, all per-source history and the schedule start over, and the timer
            // follows whether admitted work remains.
            Array.Clear(_last);
            Array.Clear(_states);
            _scheduler.Reset();
            var active = _admitted && _scheduler.HasPending;
            _timer.Change(active ? 0 : Timeout.Infinite,
                active ? SchedulePollMs : Timeout.Infinite);
        }
    }

    internal void UpdateSchedule(
        StudioScene draft,
        StudioScene program,
        int selectedSource,
        bool draftVisible = true,
        bool programActive = true)
    {
        // Built before taking the lock; only the scheduler update and its effects run under it.
        var sources = StudioBeautyScheduler.Build(
            draft, program, selectedSource, draftVisible, programActive);
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            var hadPending = _scheduler.HasPending;
            // Each source the update returns loses its published faces, reverts to Disabled and
            // advances the epoch, so any detection already running for it is discarded.
            foreach (var source in _scheduler.Update(sources))
            {
                _work.Advance();
                ClearPublishedFaceLocked(source);
                _states[source] = PortraitBeautyState.Disabled;
            }
            // The timer is touched only when pending work appears or disappears, not on every
            // schedule update.
            if (hadPending != _scheduler.HasPending)
            {
                var active = _admitted && _scheduler.HasPending;
                _timer.Change(active ? 0 : Timeout.Infinite,
                    active ? SchedulePollMs : Timeout.Infinite);
            }
        }
    }

    internal void ReconcileAdmission()
    {
        lock (_gate)
        {
            if (!_disposed)
            {
                ReconcileAdmissionLocked();
            }
        }
    }

    /// <summary>
    /// Evaluates admission and applies the result to the epoch, the scheduler, native code and the
    /// timer, returning whether work may run now. The callback is invoked only while enabled, and
    /// always under the lock.
    /// </summary>
    bool ReconcileAdmissionLocked()
    {
        var admissionOpen = _enabled && _admission();
        _work.ObservePermission(admissionOpen);
        var changed = admissionOpen != _admitted;
        // Reopening admission resets the schedule so that work starts fresh.
        if (admissionOpen && !_admitted)
        {
            _scheduler.Reset();
        }
        _admitted = admissionOpen;
        StudioNative.cc_studio_beauty_allowed(admissionOpen ? 1 : 0);
        // A closed admission forgets sample history and per-source states.
        if (!admissionOpen)
        {
            Array.Clear(_last);
            Array.Clear(_states);
        }
        // The timer changes only on a transition, so repeated calls while the state holds leave it
        // as it is.
        if (changed)
        {
            var active = admissionOpen && _scheduler.HasPending;
            _timer.Change(active ? 0 : Timeout.Infinite,
                active ? SchedulePollMs : Timeout.Infinite);
        }
        return admissionOpen;
    }

    internal PortraitBeautyState State(int source)
    {
        lock (_gate)
        {
            // Out-of-range sources report NoSource instead of throwing.
            return source >= 0 && source < _states.Length
                ? _states[source]
                : PortraitBeautyState.NoSource;
        }
    }

    /// <summary>
    /// Timer callback that returns early unless a source is due. The first check runs under the
    /// lock, while claiming _busy and the shared lease happens outside it. A tick that finds
    /// another detection running, or the lease taken, only records a coalesced tick.
    /// </summary>
    void Tick()
    {
        lock (_gate)
        {
            if (_disposed || !_enabled || !_admitted ||
                !_scheduler.HasDue(Environment.TickCount64))
            {
                return;
            }
        }
        if (Interlocked.CompareExchange(ref _busy, 1, 0) != 0)
        {
            _diagnostics.RecordBusyCoalesced();
            TryLogDiagnostics(Environment.TickCount64);
            return;
        }
        if (!PortraitBeautyAnalysisFlight.Shared.TryAcquire(
                PortraitBeautyAnalysisOwner.Director,
                out var analysis))
        {
            _diagnostics.RecordFlightCoalesced();
            // Releases the busy flag claimed above, since no detection will start and release it.
            Interlocked.Exchange(ref _busy, 0);
            TryLogDiagnostics(Environment.TickCount64);
            return;
        }
        // Started without awaiting; DetectAsync catches its own failures and releases the lease
        // and the busy flag in its finally block.
        _ = DetectAsync(analysis);
    }

    async Task DetectAsync(PortraitBeautyAnalysisFlight.Lease analysis)
    {
        // A value of -1 tells the catch block that no source was taken yet, so a failure at that
        // point marks every source as Error.
        var generation = -1L;
        var currentSource = -1;
        try
        {
            StudioBeautySourceSchedule scheduled;
            lock (_gate)
            {
                var now = Environment.TickCount64;
                // Admission is checked again here because it may have closed since Tick ran.
                if (_disposed || !_enabled || !ReconcileAdmissionLocked() ||
                    !_scheduler.TryTake(now, out scheduled,
                        out var queueAge))
                {
                    return;
                }
                _diagnostics.RecordScheduled(queueAge);
                generation = _work.Version;
                currentSource = scheduled.Source;
            }
            lock (_gate)
            {
                if (!Current(generation) || !_scheduler.IsCurrent(scheduled))
                {
                    return;
                }
            }
            // Copies outside the lock; a failed copy or an out-of-range size leaves the source
            // waiting for a face without running analysis.
            if (!Copy(currentSource, _gray, out var width, out var height,
                    out var token, out var time))
            {
                lock (_gate)
                {
                    if (Current(generation) &&
                        _scheduler.IsCurrent(scheduled))
                    {
                        _states[currentSource] =
                            PortraitBeautyState.WaitingForFace;
                    }
                }
                return;
            }
            lock (_gate)
            {
                if (!Current(generation) ||
                    !_scheduler.IsCurrent(scheduled))
                {
                    return;
                }
                // A sample with the same token and time as the last published one completes its
                // schedule entry without running analysis again.
                var last = _last[currentSource];
                if (last.Token == token && last.Time == time)
                {
                    CompleteScheduledLocked(scheduled);
                    return;
                }
            }
            var identity = new PortraitLandmarkSampleIdentity(
                PortraitBeautyAnalysisOwner.Director,
                currentSource,
                scheduled.Owner,
                generation,
                generation,
                token,
                time);
            // Stride equals width, so the memory slice covers exactly width × height bytes; a
            // 256×144 sample uses all 36,864 bytes of the buffer.
            var request = new PortraitLandmarkRequest(
                1,
                identity,
                _gray.AsMemory(0, width * height),
                width,
                height,
                width);
            var run = await PortraitLandmarkRuntimeHost.Shared
                .AnalyzeAsync(
                    request);
            // Inference time is recorded only for statuses in which analysis actually ran.
            if (run.Status is PortraitLandmarkRunStatus.Success or
                PortraitLandmarkRunStatus.InvalidResult or
                PortraitLandmarkRunStatus.Failed)
            {
                _diagnostics.RecordInference(run.ElapsedMs);
            }
            if (run.Status == PortraitLandmarkRunStatus.Unavailable)
            {
                lock (_gate)
                {
                    if (Current(generation) &&
                        _scheduler.IsCurrent(scheduled))
                    {
                        ClearPublishedFaceLocked(currentSource);
                        _states[currentSource] = PortraitBeautyState.Unsupported;
                    }
                }
                return;
            }
            // Busy or cancelled runs return without completing the schedule entry or changing
            // state.
            if (run.Status is PortraitLandmarkRunStatus.Busy or
                PortraitLandmarkRunStatus.Cancelled)
            {
                return;
            }
            // Any other non-success becomes an exception, so the catch block marks the source as
            // Error.
            if (!run.Succeeded)
            {
                throw run.Error ??
                    new InvalidOperationException(
                        $"Landmark provider rejected {run.Status}");
            }
            var faces = run.Faces;
            lock (_gate)
            {
                // Admission is checked a third time before faces reach native code.
                if (!Current(generation) ||
                    !_scheduler.IsCurrent(scheduled) ||
                    !ReconcileAdmissionLocked())
                {
                    return;
                }
                var published = Publish(currentSource, faces, token, time);
                // Only a successful publish records the sample and completes the entry; otherwise
                // the entry stays pending.
                if (published)
                {
                    _last[currentSource] = (token, time);
                    CompleteScheduledLocked(scheduled);
                }
                // Active needs both a successful publish and at least one face; an empty result
                // gives WaitingForFace.
                _states[currentSource] = published && faces.Length > 0
                    ? PortraitBeautyState.Active
                    : PortraitBeautyState.WaitingForFace;
            }
        }
        catch (Exception exception)
        {
            lock (_gate)
            {
                // Errors from a superseded epoch are logged but change no state.
                if (Current(generation))
                {
                    if (currentSource >= 0)
                    {
                        ClearPublishedFaceLocked(currentSource);
                        _states[currentSource] = PortraitBeautyState.Error;
                    }
                    else
                    {
                        ClearPublishedFacesLocked();
                        Array.Fill(
                            _states,
                            PortraitBeautyState.Error);
                    }
                }
            }
            Logger.Error("StudioBeauty", exception,
                "Per-picture detection failed; original picture retained");
        }
        finally
        {
            // Runs on every exit, including the early returns, so that a later tick can start a
            // detection.
            analysis.Dispose();
            Interlocked.Exchange(ref _busy, 0);
            TryLogDiagnostics(Environment.TickCount64);
            PortraitLandmarkRuntimeHost.TryLogDiagnostics("StudioBeauty");
        }
    }

    void TryLogDiagnostics(long now)
    {
        // Logs only when draining the diagnostics yields a snapshot that saw activity.
        if (_diagnostics.TryDrain(now, out var snapshot) &&
            snapshot.HasActivity)
        {
            Logger.Log(
                "StudioBeauty",
                $"analysis window_ms={snapshot.WindowMs} scheduled={snapshot.Scheduled} " +
                $"inference={snapshot.Inferences} " +
                $"queue_age_max_ms={snapshot.QueueAgeMaxMs} " +
                $"inference_elapsed_max_ms={snapshot.InferenceElapsedMaxMs} " +
                $"busy_coalesced={snapshot.BusyCoalesced} " +
                $"flight_coalesced={snapshot.FlightCoalesced}");
        }
    }

    /// <summary>
    /// True only while the service is not disposed, is still enabled, and the epoch has not moved
    /// past the given generation.
    /// </summary>
    bool Current(long generation)
    {
        return !_disposed && _enabled && _work.IsCurrent(generation);
    }

    void CompleteScheduledLocked(StudioBeautySourceSchedule scheduled)
    {
        var hadPending = _scheduler.HasPending;
        _scheduler.Complete(scheduled);
        // Stops the timer once the last pending entry completes; later schedule or admission
        // changes restart it.
        if (hadPending && !_scheduler.HasPending)
        {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }

    static unsafe bool Copy(
        int source,
        byte[] gray,
        out int width,
        out int height,
        out ulong token,
        out ulong time)
    {
        fixed (byte* destination = gray)
        {
            // Accepts the sample only when native code returns 0 and the size lies within 1..256
            // by 1..144, so width × height never exceeds the buffer.
            return StudioNative.cc_studio_copy_face_sample(
                       source, destination, gray.Length,
                       out width, out height, out token, out time) == 0 &&
                   width > 0 &&
                   width <= 256 &&
                   height > 0 &&
                   height <= 144;
        }
    }

    static unsafe bool Publish(
        int source,
        PortraitFaceRect[] faces,
        ulong token,
        ulong time)
    {
        // Flattens up to four faces into X, Y, Width and Height floats on the stack. With six
        // faces only the first four are sent, and an empty array sends a count of 0, which is how
        // faces get cleared.
        const int MaxFaces = 4;
        var native = stackalloc float[MaxFaces * 4];
        var count = Math.Min(faces.Length, MaxFaces);
        for (var index = 0; index < count; index++)
        {
            native[index * 4] = faces[index].X;
            native[index * 4 + 1] = faces[index].Y;
            native[index * 4 + 2] = faces[index].Width;
            native[index * 4 + 3] = faces[index].Height;
        }
        return StudioNative.cc_studio_set_faces(
                   source, native, count, token, time) == 0;
    }

    bool ClearPublishedFaceLocked(int source)
    {
        // Passes the source's history entry by reference; the callback sends an empty face list
        // tagged with that entry's token and time.
        return StudioPublishedFaceOwnership.TryClear(
            ref _last[source],
            (token, time) => Publish(source, [], token, time));
    }

    void ClearPublishedFacesLocked()
    {
        for (var source = 0; source < _last.Length; source++)
        {
            ClearPublishedFaceLocked(source);
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            // Marks the service disposed and advances the epoch, so a detection still running
            // discards its results; that detection is not waited for.
            _disposed = true;
            _enabled = false;
            _work.Advance();
            _timer.Dispose();
            StudioNative.cc_studio_beauty_allowed(0);
        }
    }
}
