namespace SelvoNor.CoreLogic;

/// <summary>
/// Allocates monotonic outbound sequence numbers without ever repeating one inside the same pairing.
/// Exhaustion deliberately fails closed instead of wrapping the sequence number.
/// </summary>
internal sealed class PririliaLinkOutgoingSequence
{
    private readonly object _gate = new();
    private uint _current;

    internal uint Next()
    {
        // The lock makes check and increment one step, so concurrent callers never get the same
        // number.
        lock (_gate)
        {
            // The first value handed out is 1 and the last is uint.MaxValue; after that every call
            // throws instead of wrapping to 0.
            if (_current == uint.MaxValue)
            {
                throw new EndOfStreamException(
                    "Pririlia Link Protocol 2 sequence counter is exhausted.");
            }
            return ++_current;
        }
    }
}
