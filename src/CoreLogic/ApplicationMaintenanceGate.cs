using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Single process-wide lease for all resources that an in-process app
/// restart would replace. Firmware and update must acquire it before
/// mutating their global resource path. A queued restart also closes the
/// gate: no new updater or firmware job starts after relaunch is requested,
/// and the helper waits for an in-flight job to release this owner.
/// </summary>
public sealed class ApplicationMaintenanceGate
{
    public static ApplicationMaintenanceGate Shared { get; } = new();
    private readonly object _sync = new();
    private MaintenanceLease? _owner;
    private TaskCompletionSource<MaintenanceLease>? _restart;

    public MaintenanceLease? TryAcquireFirmware() => TryAcquire();
    public MaintenanceLease? TryAcquireUpdate() => TryAcquire();

    private MaintenanceLease? TryAcquire()
    {
        lock (_sync)
        {
            // A pending restart refuses new leases even when idle, so no job can slip in between
            // the request and the relaunch.
            if (_owner != null || _restart != null)
                return null;
            return _owner = new MaintenanceLease(this);
        }
    }

    /// <summary>
    /// Queues one helper after the current owner finishes, or immediately
    /// when idle. Duplicate calls share the same completion. The awaited
    /// lease stays owned until it is disposed.
    /// </summary>
    public Task<MaintenanceLease> QueueRestart()
    {
        lock (_sync)
        {
            // Every caller after the first awaits the same task, so only one helper lease is ever
            // handed out.
            if (_restart != null)
                return _restart.Task;
            _restart = new TaskCompletionSource<MaintenanceLease>(
                TaskCreationOptions.RunContinuationsAsynchronously);
            // When idle, the restart takes ownership at once; otherwise Release hands ownership
            // over when the current job finishes.
            if (_owner == null)
            {
                _owner = new MaintenanceLease(this);
                _restart.SetResult(_owner);
            }
            return _restart.Task;
        }
    }

    private void Release(MaintenanceLease lease)
    {
        lock (_sync)
        {
            // A stale or foreign lease cannot clear the current owner, so a late Dispose from an
            // earlier holder is harmless.
            if (!ReferenceEquals(_owner, lease)) return;
            _owner = null;
            // Ownership passes straight to the queued restart inside the lock, leaving no window
            // where TryAcquire could win the gate.
            if (_restart is { Task.IsCompleted: false })
            {
                _owner = new MaintenanceLease(this);
                _restart.SetResult(_owner);
            }
        }
    }

    public sealed class MaintenanceLease : IDisposable
    {
        private ApplicationMaintenanceGate? _gate;
        private bool _retained;

        internal MaintenanceLease(ApplicationMaintenanceGate gate)
        {
            _gate = gate;
        }

        /// <summary>
        /// Transfers release responsibility to the process. Reserved for a
        /// restart helper that accepted the process to exit.
        /// </summary>
        public void RetainUntilExit()
        {
            _retained = true;
        }

        public void Dispose()
        {
            // A retained lease keeps the gate closed until the process exits.
            if (_retained) return;
            // Exchange makes Dispose idempotent: only the first call reaches Release.
            Interlocked.Exchange(ref _gate, null)?.Release(this);
        }
    }
}
