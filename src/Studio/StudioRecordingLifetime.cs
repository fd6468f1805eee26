/*
 * Tracks one process-wide recording owner, with an optional companion task, so a new recording
 * cannot start while the previous one or its companion is still running. The slot is claimed by
 * compare-and-swap. It is cleared lazily, once both tasks finish, by CanStart, TryReserve or
 * WaitForCompletionAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;

namespace SelvoNor.Studio;

internal static class StudioRecordingLifetime
{
    private static StudioRecordOutput? _owner;
    private static Task? _companion;

    internal static bool HasOwner
    {
        get
        {
            var owner = Volatile.Read(ref _owner);
            // The owner still counts while its companion runs, even after its own completion; a
            // null companion counts as finished.
            return owner is not null &&
                   (!owner.Completion.IsCompleted ||
                    Volatile.Read(ref _companion)?.IsCompleted == false);
        }
    }

    internal static bool CanStart
    {
        get
        {
            ReleaseCompleted();
            return Volatile.Read(ref _owner) is null;
        }
    }

    internal static bool TryReserve(
        StudioRecordOutput owner,
        Task? companion = null)
    {
        ReleaseCompleted();
        // Only one caller can move the slot from null to its owner; the companion is stored
        // afterwards.
        if (Interlocked.CompareExchange(ref _owner, owner, null) is not null)
        {
            return false;
        }
        Volatile.Write(ref _companion, companion);
        return true;
    }

    private static void ReleaseCompleted()
    {
        var owner = Volatile.Read(ref _owner);
        if (owner?.Completion.IsCompleted == true &&
            (Volatile.Read(ref _companion)?.IsCompleted ?? true))
        {
            // Clears the slot only if it still holds the owner that was checked, so an owner
            // reserved in the meantime is not released.
            Interlocked.CompareExchange(ref _owner, null, owner);
        }
    }

    internal static async Task<bool> WaitForCompletionAsync(
        TimeSpan deadline)
    {
        var owner = Volatile.Read(ref _owner);
        if (owner is null)
        {
            return true;
        }
        try
        {
            await Task.WhenAll(
                    owner.Completion,
                    Volatile.Read(ref _companion) ?? Task.CompletedTask)
                .WaitAsync(deadline)
                .ConfigureAwait(false);
            return true;
        }
        catch
        {
            // A timeout from WaitAsync and a fault in either task both report false.
            return false;
        }
        finally
        {
            if (owner.Completion.IsCompleted &&
                (Volatile.Read(ref _companion)?.IsCompleted ?? true))
            {
                Interlocked.CompareExchange(ref _owner, null, owner);
            }
        }
    }
}
