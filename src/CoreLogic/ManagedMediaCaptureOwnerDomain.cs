/*
 * Coordinates a single MediaCapture owner through one lock, a generation counter, two lease
 * counters and one shared teardown task. Start paths call CaptureGeneration and AcquireOwnerLease,
 * then publish through TryPublish, which runs only while that generation is still current and no
 * teardown is running. A leading StopAsync bumps the generation and waits for temporary leases to
 * drain before it calls the teardown delegate, and waits for primary leases alongside it;
 * concurrent stops join the same teardown task. A teardown failure, a disposal failure or a missed
 * deadline calls Poison, which never clears and wakes every waiter through one completion source.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Models;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Generation-scoped owner domain shared by normal managed start, UHD start and idle enumeration.
    ///
    /// One MediaCapture owner/preview pair may exist at a time. A failed native teardown poisons the
    /// whole domain until process restart; neither UHD nor normal start may create a second owner.
    /// </summary>
    public sealed class ManagedMediaCaptureOwnerDomain
    {
        /// <summary>
        /// Deadline used by the two-argument StopAsync; a teardown that is still running when it
        /// passes poisons the domain.
        /// </summary>
        public static readonly TimeSpan DefaultTeardownDeadline = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Deadline used by the two-argument RunTemporaryOwnerOperationAsync; an operation still
        /// running when it passes poisons the domain.
        /// </summary>
        public static readonly TimeSpan DefaultTemporaryOwnerDeadline = TimeSpan.FromSeconds(8);

        /// <summary>
        /// Shared process-wide instance; other instances can be built with an injected delay.
        /// </summary>
        public static ManagedMediaCaptureOwnerDomain Process { get; } = new();

        /// <summary>
        /// Every read and write of the mutable fields below happens under this lock, and no await
        /// runs while it is held.
        /// </summary>
        private readonly object _gate = new();
        /// <summary>
        /// Completed once by the first Poison and never reset, so any later WhenAny that includes
        /// it finishes at once; asynchronous continuations keep awaiters from running inline inside
        /// Poison's lock.
        /// </summary>
        private readonly TaskCompletionSource _poisonedCompletion =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Supplies both the teardown and the temporary-operation deadline timers; defaults to
        /// Task.Delay.
        /// </summary>
        private readonly Func<TimeSpan, Task> _delay;
        /// <summary>
        /// The current teardown; a completed task means none is running, so the initial value lets
        /// the first StopAsync lead.
        /// </summary>
        private Task _teardownFlight = Task.CompletedTask;
        /// <summary>
        /// Replaced when the primary count rises from zero and completed when it falls back to
        /// zero, so each StopAsync waits on the source for the current batch of leases.
        /// </summary>
        private TaskCompletionSource? _primaryLeasesDrained;
        private TaskCompletionSource? _temporaryLeasesDrained;
        private int _activePrimaryLeases;
        private int _activeTemporaryLeases;
        /// <summary>
        /// Starts at 1 and rises on each leading StopAsync and on the first Poison; a start that
        /// captured 1 cannot publish after a stop moves it to 2.
        /// </summary>
        private long _generation = 1;
        private bool _poisoned;
        private string? _poisonReason;

        public ManagedMediaCaptureOwnerDomain(Func<TimeSpan, Task>? delay = null)
        {
            _delay = delay ?? Task.Delay;
        }

        public bool IsPoisoned
        {
            get
            {
                lock (_gate) return _poisoned;
            }
        }

        public bool RequiresProcessRestart => IsPoisoned;

        public string? PoisonReason
        {
            get
            {
                lock (_gate) return _poisonReason;
            }
        }

        /// <summary>
        /// Throws NativeRestartRequiredException when poisoned and InvalidOperationException while
        /// a teardown is running, so no start gets a generation in the middle of a teardown.
        /// </summary>
        public long CaptureGeneration()
        {
            lock (_gate)
            {
                ThrowIfPoisonedLocked();
                ThrowIfTeardownInProgressLocked();
                return _generation;
            }
        }

        public bool IsCurrent(long generation)
        {
            lock (_gate)
            {
                // The poison check makes even the post-poison generation value not current.
                return !_poisoned && generation == _generation;
            }
        }

        /// <summary>
        /// Runs publication only while the generation that started this work is still current.
        /// Callers must own their COM-reference lifetime with try/finally around continuation code.
        /// </summary>
        public bool TryPublish(long generation, Action publication)
        {
            ArgumentNullException.ThrowIfNull(publication);
            lock (_gate)
            {
                // The teardown check rejects publication during the window after the generation
                // bump, before cleanup finishes.
                if (_poisoned || !_teardownFlight.IsCompleted || generation != _generation)
                    return false;
                // Runs while holding the gate, so a StopAsync or Poison on another thread waits
                // until the publication returns.
                publication();
                return true;
            }
        }

        public void ThrowIfPoisoned()
        {
            lock (_gate) ThrowIfPoisonedLocked();
        }

        public ManagedMediaCaptureOwnerLease AcquireOwnerLease(
            ManagedMediaCaptureOwnerLeaseKind kind,
            string reason)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);
            lock (_gate)
            {
                ThrowIfPoisonedLocked();
                ThrowIfTeardownInProgressLocked();
                switch (kind)
                {
                    case ManagedMediaCaptureOwnerLeaseKind.PrimaryInitialize:
                        // A fresh drain source is created each time the count leaves zero, so a
                        // later StopAsync never waits on a source that an earlier batch already
                        // completed.
                        if (_activePrimaryLeases == 0)
                            _primaryLeasesDrained = new TaskCompletionSource(
                                TaskCreationOptions.RunContinuationsAsynchronously);
                        _activePrimaryLeases++;
                        break;
                    case ManagedMediaCaptureOwnerLeaseKind.TemporaryEnumeration:
                        if (_activeTemporaryLeases == 0)
                            _temporaryLeasesDrained = new TaskCompletionSource(
                                TaskCreationOptions.RunContinuationsAsynchronously);
                        _activeTemporaryLeases++;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
                }
                // The lease keeps a reference to this domain, and its Dispose decrements the
                // matching counter.
                return new ManagedMediaCaptureOwnerLease(this, kind, reason);
            }
        }

        public Task StopAsync(string reason, Func<Task> teardown)
        {
            return StopAsync(reason, teardown, DefaultTeardownDeadline);
        }

        /// <summary>
        /// Runs a short-lived MediaCapture operation that is not the published primary owner.
        /// If the operation does not return inside its own deadline, only the result wait is
        /// abandoned: failure poisons the process, success must still observe poison and may own
        /// a safe disposable result for the delayed path.
        /// </summary>
        public Task<T> RunTemporaryOwnerOperationAsync<T>(string reason, Func<Task<T>> operation)
        {
            return RunTemporaryOwnerOperationAsync(
                reason,
                operation,
                DefaultTemporaryOwnerDeadline);
        }

        public async Task<T> RunTemporaryOwnerOperationAsync<T>(
            string reason,
            Func<Task<T>> operation,
            TimeSpan deadline)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);
            ArgumentNullException.ThrowIfNull(operation);
            // A zero or negative deadline is rejected before any lease is taken.
            if (deadline <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(deadline));

            // Temporary enumeration is never the published primary owner. Separate drain
            // accounting keeps Stop refusal specific and avoids counting poisoned foreground
            // work as primary work forever.
            var ownerLease = AcquireOwnerLease(
                ManagedMediaCaptureOwnerLeaseKind.TemporaryEnumeration,
                reason);
            Task<T> operationTask;
            try
            {
                // Task.Run keeps an operation that blocks synchronously from delaying the deadline
                // race; the lease is disposed only when the operation itself ends, even after the
                // caller has given up, so StopAsync keeps waiting for it.
                operationTask = Task.Run(async () =>
                {
                    using (ownerLease)
                    {
                        return await operation().ConfigureAwait(false);
                    }
                });
            }
            catch
            {
                // If scheduling fails, the lease is released here; otherwise the temporary count
                // would stay raised and every later StopAsync would wait on it.
                ownerLease.Dispose();
                throw;
            }

            var timeline = _delay(deadline);
            // Three-way race between the operation, poison and the deadline; whichever finishes
            // first decides the outcome.
            var completed = await Task.WhenAny(operationTask, _poisonedCompletion.Task, timeline)
                .ConfigureAwait(false);
            if (completed == operationTask)
            {
                // Awaiting rethrows any exception from the operation; the poison check after it
                // keeps a result that was produced after poisoning from being returned.
                var result = await operationTask.ConfigureAwait(false);
                ThrowIfPoisoned();
                return result;
            }

            // The abandoned task keeps being awaited so that a late exception is observed.
            ObserveLateTeardownAsync(operationTask);
            if (completed == _poisonedCompletion.Task)
            {
                // Poison never clears, so this throws with the stored reason.
                ThrowIfPoisoned();
                throw new NativeRestartRequiredException(
                    "managed MediaCapture owner domain is poisoned");
            }

            // With the default 8-second deadline the reason reads "exceeded 8s"; F0 rounds
            // fractional seconds.
            var timeoutReason = $"temporary MediaCapture operation exceeded {deadline.TotalSeconds:F0}s ({reason})";
            // If the domain was already poisoned, Poison returns false and the first reason is
            // kept.
            Poison(timeoutReason);
            throw new NativeRestartRequiredException(reason, deadline);
        }

        /// <summary>
        /// Called from IDisposable paths that cannot await. Failed Dispose is not an implicit success.
        /// </summary>
        public NativeRestartRequiredException PoisonOwnerDisposalFailure(
            string operation,
            Exception error)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(operation);
            ArgumentNullException.ThrowIfNull(error);
            var reason = "MediaCapture owner dispose failed (" + operation + "): " + error.Message;
            Poison(reason);
            // The exception is returned rather than thrown, so a Dispose path can decide whether
            // to throw or to log it.
            return new NativeRestartRequiredException(reason, error);
        }

        /// <summary>
        /// Returns after a leader-owned teardown source has completed. Callers in component
        /// destructors or WinRT Closed delegates must not speculatively close the owner themselves.
        /// If awaiting cleanup exceeds the deadline, the domain is poisoned permanently.
        /// </summary>
        public Task StopAsync(string reason, Func<Task> teardown, TimeSpan deadline)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);
            ArgumentNullException.ThrowIfNull(teardown);
            if (deadline <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(deadline));

            // The owner stays null when this call joins a teardown already in flight; the drain
            // tasks default to completed for the case with no leases.
            TaskCompletionSource? owner = null;
            Task cleanup;
            Task primaryDrained = Task.CompletedTask;
            Task temporaryDrained = Task.CompletedTask;
            lock (_gate)
            {
                // A poisoned domain refuses every stop, including one that would join a teardown.
                ThrowIfPoisonedLocked();
                if (!_teardownFlight.IsCompleted)
                {
                    // A joining caller shares the leader's task, and its own teardown delegate is
                    // never invoked.
                    cleanup = _teardownFlight;
                }
                else
                {
                    // Retire the old generation before async cleanup releases the gate. A manual
                    // PropertyChanged from the dying owner can no longer redispatch into it.
                    owner = new TaskCompletionSource(
                        TaskCreationOptions.RunContinuationsAsynchronously);
                    cleanup = owner.Task;
                    _teardownFlight = cleanup;
                    // For example, a generation of 3 becomes 4 here, so a pending TryPublish(3,
                    // ...) returns false.
                    _generation++;
                    // The drain tasks are read under the lock; AcquireOwnerLease throws while this
                    // teardown runs, so no new lease can join after the snapshot.
                    primaryDrained = _activePrimaryLeases == 0
                        ? Task.CompletedTask
                        : _primaryLeasesDrained!.Task;
                    temporaryDrained = _activeTemporaryLeases == 0
                        ? Task.CompletedTask
                        : _temporaryLeasesDrained!.Task;
                }
            }

            if (owner != null)
            {
                // The teardown runs off the caller's thread, and the task is discarded because its
                // result reaches waiters through the owner completion source.
                _ = Task.Run(() => CompleteTeardownAsync(
                    reason,
                    async () =>
                    {
                        // Temporary enumeration must finish before the teardown delegate is
                        // called.
                        await temporaryDrained.ConfigureAwait(false);
                        var close = teardown();
                        // Keep the normal-start lease outstanding until CloseAsync has quiesced.
                        await Task.WhenAll(close, primaryDrained).ConfigureAwait(false);
                    },
                    owner));
            }

            // Each caller, leader or joiner, applies its own deadline to the shared cleanup task.
            return WaitForTeardownAsync(reason, cleanup, deadline);
        }

        /// <summary>
        /// Permanent poison is deactivation, not teardown success. All waiters observe it.
        /// </summary>
        public bool Poison(string reason)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);
            lock (_gate)
            {
                // A repeat call returns false and keeps the first reason and generation.
                if (_poisoned) return false;
                _poisoned = true;
                _poisonReason = reason;
                // Retire queued continuations from the old generation even if their owner leaked.
                _generation++;
                // Wakes every pending temporary operation and teardown wait.
                _poisonedCompletion.TrySetResult();
                return true;
            }
        }

        private async Task CompleteTeardownAsync(
            string reason,
            Func<Task> teardown,
            TaskCompletionSource completion)
        {
            try
            {
                await teardown().ConfigureAwait(false);
                completion.TrySetResult();
            }
            catch (Exception e)
            {
                var poisonReason = "managed MediaCapture teardown failed (" + reason + "): " + e.Message;
                // The domain is poisoned before the completion faults, so waiters that resume on
                // the fault already see it poisoned.
                Poison(poisonReason);
                completion.TrySetException(new NativeRestartRequiredException(poisonReason, e));
            }
        }

        private async Task WaitForTeardownAsync(string reason, Task teardown, TimeSpan deadline)
        {
            var timeline = _delay(deadline);
            var completed = await Task.WhenAny(teardown, _poisonedCompletion.Task, timeline).ConfigureAwait(false);
            if (completed == teardown)
            {
                // Rethrows the NativeRestartRequiredException that a failed teardown stored; a
                // successful teardown then still gets a poison check.
                await teardown.ConfigureAwait(false);
                ThrowIfPoisoned();
                return;
            }
            if (completed == _poisonedCompletion.Task)
            {
                ThrowIfPoisoned();
                throw new NativeRestartRequiredException("managed MediaCapture owner domain is poisoned");
            }

            var timeoutReason = $"managed MediaCapture teardown exceeded {deadline.TotalSeconds:F0}s ({reason})";
            Poison(timeoutReason);
            // Awaits the late teardown only to observe its exception.
            ObserveLateTeardownAsync(teardown);
            throw new NativeRestartRequiredException(reason, deadline);
        }

        private static async Task ObserveLateTeardownAsync(Task teardown)
        {
            try
            {
                await teardown.ConfigureAwait(false);
            }
            catch
            {
                // The user is already awaiting a restart-required poison result.
            }
        }

        private void ThrowIfPoisonedLocked()
        {
            if (_poisoned)
            {
                throw new NativeRestartRequiredException(
                    _poisonReason ?? "managed MediaCapture owner domain is poisoned");
            }
        }

        internal void ReleaseOwnerLease(ManagedMediaCaptureOwnerLeaseKind kind)
        {
            TaskCompletionSource? drained = null;
            lock (_gate)
            {
                switch (kind)
                {
                    case ManagedMediaCaptureOwnerLeaseKind.PrimaryInitialize:
                        // Lease.Dispose releases at most once, so this guard catches any other
                        // internal caller that would drive the count below zero.
                        if (_activePrimaryLeases <= 0)
                            throw new InvalidOperationException(
                                "primary MediaCapture owner lease released more than once");
                        if (--_activePrimaryLeases == 0)
                            drained = _primaryLeasesDrained;
                        break;
                    case ManagedMediaCaptureOwnerLeaseKind.TemporaryEnumeration:
                        if (_activeTemporaryLeases <= 0)
                            throw new InvalidOperationException(
                                "temporary MediaCapture owner lease released more than once");
                        if (--_activeTemporaryLeases == 0)
                            drained = _temporaryLeasesDrained;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
                }
            }
            // Completed outside the lock; the source's asynchronous continuations would not run
            // inline anyway.
            drained?.TrySetResult();
        }

        private void ThrowIfTeardownInProgressLocked()
        {
            if (!_teardownFlight.IsCompleted)
                throw new InvalidOperationException("managed MediaCapture teardown is still in progress");
        }
    }

    /// <summary>
    /// Disposable token that counts one active owner use for the domain's drain accounting.
    /// </summary>
    public sealed class ManagedMediaCaptureOwnerLease : IDisposable
    {
        private ManagedMediaCaptureOwnerDomain? _domain;

        internal ManagedMediaCaptureOwnerLease(
            ManagedMediaCaptureOwnerDomain domain,
            ManagedMediaCaptureOwnerLeaseKind kind,
            string reason)
        {
            _domain = domain;
            Kind = kind;
            Reason = reason;
        }

        public ManagedMediaCaptureOwnerLeaseKind Kind { get; }
        public string Reason { get; }

        public void Dispose()
        {
            // Exchange clears the domain reference atomically, so concurrent or repeated Dispose
            // calls release the lease only once.
            Interlocked.Exchange(ref _domain, null)?.ReleaseOwnerLease(Kind);
        }
    }

    /// <summary>
    /// Final start-ownership check before any idempotent stop cleanup. Operation flags cover
    /// the synchronous submit and selection window before the async native/managed work owns a
    /// generation.
    /// </summary>
    public static class ManagedMediaCaptureStopAdmission
    {
        /// <summary>
        /// Returns true only when all six flags are false, so any capture, backend, in-flight start
        /// or published owner means stop cleanup must run.
        /// </summary>
        public static bool CanReturnEarly(
            bool isCapturing,
            bool hasActiveBackend,
            bool nativeStartInFlight,
            bool nativeStartOperationInFlight,
            bool managedStartInFlight,
            bool hasPublishedManagedOwner)
        {
            return !isCapturing
                && !hasActiveBackend
                && !nativeStartInFlight
                && !nativeStartOperationInFlight
                && !managedStartInFlight
                && !hasPublishedManagedOwner;
        }
    }
}
