/*
 * Reports that the managed audio host is poisoned, carrying the reason as its message and
 * optionally the causing exception.
 */
namespace SelvoNor.CoreLogic;

public sealed class ManagedAudioGraphPoisonedException : NativeRestartRequiredException
{
    public ManagedAudioGraphPoisonedException(string reason)
        : base(reason) { }

    public ManagedAudioGraphPoisonedException(
        string reason, Exception innerException)
        : base(reason, innerException) { }
}
