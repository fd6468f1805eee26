using System;

namespace SelvoNor.CoreLogic;

/// <summary>Pure operating-system display-cursor counter management with bounded hide and exact restore.</summary>
public static class CursorDisplayCounter
{
    /// <summary>Drive the operating-system display counter below its visible threshold before capture work.</summary>
    /// <param name="showCursor">Native display-counter command whose negative return means no longer visible.</param>
    /// <returns>Exact number of positive hide compensations to restore.</returns>
    /// <exception cref="ArgumentNullException">Display-counter command is missing.</exception>
    public static int Hide(Func<bool, int> showCursor)
    {
        ArgumentNullException.ThrowIfNull(showCursor);
        // Counts every call, including the final one that drove the counter negative, so Restore
        // can undo each decrement.
        var hideCalls = 0;
        int remainingVisibleClaims;
        // Hides repeatedly because one call only lowers the counter by one; the loop stops once
        // the returned counter is negative.
        do
        {
            remainingVisibleClaims = showCursor(false);
            hideCalls++;
        } while (remainingVisibleClaims >= 0);
        return hideCalls;
    }

    /// <summary>Restore exactly those positive counter compensations.</summary>
    /// <param name="showCursor">Native display-counter command.</param>
    /// <param name="hideCalls">Number returned by <see cref="Hide"/> and not restored yet.</param>
    /// <exception cref="ArgumentNullException">Display-counter command is missing.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Restore count is negative.</exception>
    public static void Restore(Func<bool, int> showCursor, int hideCalls)
    {
        ArgumentNullException.ThrowIfNull(showCursor);
        if (hideCalls < 0)
            throw new ArgumentOutOfRangeException(nameof(hideCalls));
        // Shows exactly hideCalls times, bringing the counter back to its value before Hide. Zero
        // does nothing.
        for (var attempt = 0; attempt < hideCalls; attempt++)
            showCursor(true);
    }
}
