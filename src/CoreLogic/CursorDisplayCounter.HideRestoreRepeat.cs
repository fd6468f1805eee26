namespace SelvoNor.CoreLogic;

/// <summary>
/// Wraps the signed cursor display counter. Hide calls Show(false) until the
/// counter becomes negative and reports how many calls it took; Restore issues
/// exactly that many Show(true) calls.
/// </summary>
public static class CursorDisplayCounter
{
    public static int Hide(Func<bool, int> showCursor)
    {
        ArgumentNullException.ThrowIfNull(showCursor);
        var calls = 0;
        int displayCount;
        // The loop stops only once the counter goes negative; if the delegate never returns a
        // negative value it never ends.
        do
        {
            displayCount = showCursor(false);
            calls++;
        }
        while (displayCount >= 0);
        // Callers must keep this count and pass it to Restore, since the counter may have started
        // above zero and needed several calls.
        return calls;
    }

    public static void Restore(Func<bool, int> showCursor, int hideCalls)
    {
        ArgumentNullException.ThrowIfNull(showCursor);
        if (hideCalls < 0)
            throw new ArgumentOutOfRangeException(nameof(hideCalls));
        // Return values are ignored here; restoring the same number of calls brings the counter
        // back to where Hide found it.
        for (var i = 0; i < hideCalls; i++)
            showCursor(true);
    }
}
