using System.Runtime.CompilerServices;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Immutable proof of one current UI render subscription: its generation, the
/// activation timestamp and the delivery sequence at activation.
/// </summary>
public sealed record DeliveredFrameSessionEpoch(
    long Generation,
    long ActivatedAtTimestamp,
    long ActivationSequence);

/// <summary>
/// Atomic publication of the current epoch. Activation stores a new immutable
/// epoch; stop/reset exchanges it to null. An epoch snapshot is current only
/// while it is the very instance that is published.
/// </summary>
public static class DeliveredFrameSessionEpochPublication
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static DeliveredFrameSessionEpoch Read(ref DeliveredFrameSessionEpoch location)
        => Volatile.Read(ref location);

    public static DeliveredFrameSessionEpoch Activate(
        ref DeliveredFrameSessionEpoch location,
        long generation,
        long activatedAtTimestamp,
        long activationSequence)
    {
        var epoch = new DeliveredFrameSessionEpoch(
            generation,
            activatedAtTimestamp,
            activationSequence);
        // Volatile.Write publishes a fully constructed epoch, so readers on other threads never
        // see a partly initialized record.
        Volatile.Write(ref location, epoch);
        return epoch;
    }

    /// <summary>
    /// Exchange returns whatever epoch was published, letting the caller know which session it
    /// ended; a second call returns null.
    /// </summary>
    public static DeliveredFrameSessionEpoch? Invalidate(ref DeliveredFrameSessionEpoch location)
        => Interlocked.Exchange(ref location, null!);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsCurrent(
        ref DeliveredFrameSessionEpoch location,
        DeliveredFrameSessionEpoch? snapshot)
        => ReferenceEquals(snapshot, Volatile.Read(ref location));
}
