namespace SelvoNor.CoreLogic;

/// <summary>
/// Keyboard/pointer input can arrive while a transition, compact width,
/// fullscreen, modal, or startup owns navigation. Retain only the most recent
/// request behind those; it is handed out when navigation is writable and
/// discarded permanently if the window closes first.
/// </summary>
public sealed class DesktopNavigationQueue
{
    private DesktopNavigationDestination? _pending;
    private bool _closed;

    public bool HasPending => _pending is not null;

    /// <summary>
    /// Record a navigation request. Returns false only for a closed queue or
    /// an undefined destination.
    /// </summary>
    public bool Request(DesktopNavigationDestination destination)
    {
        // Enum.IsDefined rejects cast integers outside the declared values, so they are never
        // stored.
        if (_closed || !Enum.IsDefined(destination)) return false;
        // A newer request overwrites the pending one; only the last survives.
        _pending = destination;
        return true;
    }

    public DesktopNavigationDestination? Take(
        bool ownerReady,
        bool transitioning,
        bool fullscreen,
        bool compact,
        bool modal)
    {
        // Any blocking condition leaves the pending request in place for a later Take; nothing is
        // lost while busy.
        if (_closed || !ownerReady || transitioning || fullscreen || compact || modal)
            return null;
        var destination = _pending;
        _pending = null;
        return destination;
    }

    public void Close()
    {
        // Closing is permanent: pending is cleared and later Requests return false.
        _closed = true;
        _pending = null;
    }
}
