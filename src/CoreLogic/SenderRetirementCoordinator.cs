/*
 * Guards one retirement task with a lock. Begin rejects a second registration, and
 * TryConsumeCompletedAsync is polled to learn whether the slot is free; true means no retirement
 * is pending.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Owns one stop-and-drain operation at a time. The registered operation is
/// cleared only after it has completed without faulting.
/// </summary>
public sealed class SenderRetirementCoordinator
{
    private readonly object _gate = new();
    private Task? _retirement;

    public void Begin(Task retirement)
    {
        ArgumentNullException.ThrowIfNull(retirement);
        lock (_gate)
        {
            if (_retirement is not null)
            {
                throw new InvalidOperationException("A sender retirement is already registered.");
            }

            _retirement = retirement;
        }
    }

    public async Task<bool> TryConsumeCompletedAsync()
    {
        Task? retirement;
        lock (_gate)
        {
            retirement = _retirement;
        }

        if (retirement is null)
        {
            return true;
        }

        // A running task leaves the slot untouched, and the caller is expected to poll again
        // later.
        if (!retirement.IsCompleted)
        {
            return false;
        }

        await retirement.ConfigureAwait(false);
        lock (_gate)
        {
            // Another consumer may have cleared the slot and a new task been begun since the read
            // above; the reference check leaves that new task in place.
            if (ReferenceEquals(_retirement, retirement))
            {
                _retirement = null;
            }
        }

        return true;
    }
}
