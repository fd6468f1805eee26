using System;

namespace SelvoNor.Studio;

/// <summary>
/// Single owner identity for the live cleaned-source preview. The caller
/// retains ownership unless clearing both buffers is known to succeed.
/// </summary>
internal static class StudioPublishedFaceOwnership
{
    internal static bool TryClear(
        ref (ulong Faces, ulong Preview) owner,
        Func<ulong, ulong, bool> publishEmpty)
    {
        // A zero id in either slot means no full owner, so nothing is published and false is
        // returned.
        if (owner.Faces == 0 || owner.Preview == 0)
        {
            return false;
        }

        // The callback is given a snapshot of both ids.
        var current = owner;
        try
        {
            if (!publishEmpty(current.Faces, current.Preview))
            {
                return false;
            }
        }
        catch (Exception)
        {
            // Retain the owner for a later retirement attempt.
            return false;
        }

        // The owner is reset only after publishEmpty has reported success for both buffers.
        owner = default;
        return true;
    }
}
