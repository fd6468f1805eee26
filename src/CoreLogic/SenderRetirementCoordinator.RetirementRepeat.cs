/*
 * Tracks a single pending sender retirement. Begin registers its task and refuses a second one.
 * TryConsumeCompletedAsync returns false while the task runs; once it has finished, it awaits the
 * task, clears the slot and returns true.
 */
namespace SelvoNor.CoreLogic;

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
                throw new InvalidOperationException("A sender retirement is already registered.");
            _retirement = retirement;
        }
    }

    public async Task<bool> TryConsumeCompletedAsync()
    {
        Task? retirement;
        lock (_gate) retirement = _retirement;
        if (retirement is null) return true;
        if (!retirement.IsCompleted) return false;
        // Awaiting a finished task rethrows its failure or cancellation, so the slot is then left
        // registered.
        await retirement.ConfigureAwait(false);
        lock (_gate)
        {
            if (ReferenceEquals(_retirement, retirement)) _retirement = null;
        }
        return true;
    }
}
