namespace SelvoNor.CoreLogic;

/// <summary>Typed Phone AI media identity. Receivers cannot consume facts
/// from null, empty, host-only, serial-only, wrong-port, or wrong-transport
/// bindings. Host is optional only for USB, whose endpoint identity is the
/// exact device serial; WiFi retains its existing socket-host requirement.
/// WorkspaceRevision is treated as one opaque authority: a fresh token for a
/// fresh bound workspace. A disconnect may clear it to zero so a later attach
/// cannot be rejected only because it restarted from a lower number. Receivers
/// use its equality/token semantics, not a proprietary liveness clock.</summary>
public sealed record PhoneAIMediaBinding(
    long Revision, string? Transport, string? Host,
    int Port, string? Serial, string? Name,
    long WorkspaceRevision = 0);

/// <summary>
/// Tracks which side, manual or AI, may drive the current binding. Revision rises on every change
/// so observers can spot stale decisions.
/// </summary>
public sealed class PhoneControlOwnershipPolicy
{
    private readonly object _gate = new();
    private string? _binding;
    private PhoneControlOwner _owner;
    private long _revision;

    public PhoneControlOwner Owner { get { lock(_gate) return _owner; } }
    public long Revision { get { lock(_gate) return _revision; } }

    public void Bind(string binding)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(binding);
        lock (_gate)
        {
            // Rebinding the same value keeps the current owner and revision, so a repeated Bind
            // does not drop control.
            if (_binding == binding) return;
            // A new binding always starts with no owner; control must be selected again.
            _binding = binding; _owner = PhoneControlOwner.None; _revision++;
        }
    }

    public bool SelectManual(string binding)
        => Select(binding, PhoneControlOwner.Manual);
    public bool SelectAI(string binding)
        => Select(binding, PhoneControlOwner.AI);

    public bool AllowsManual(string binding)
        => Allows(binding, PhoneControlOwner.Manual);
    public bool AllowsAI(string binding)
        => Allows(binding, PhoneControlOwner.AI);

    public void Invalidate()
    {
        lock (_gate)
        {
            _binding = null; _owner = PhoneControlOwner.None; _revision++;
        }
    }

    private bool Select(string binding, PhoneControlOwner owner)
    {
        lock (_gate)
        {
            // Selecting needs an exact match with the live binding; after Invalidate every
            // selection fails until Bind.
            if (_binding is null || binding != _binding) return false;
            // Revision changes only on a real owner change, so repeating a selection is
            // idempotent.
            if (_owner != owner) { _owner = owner; _revision++; }
            return true;
        }
    }

    private bool Allows(string binding, PhoneControlOwner owner)
    {
        lock (_gate)
            return _binding is not null && binding == _binding && _owner == owner;
    }
}
