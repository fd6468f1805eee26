namespace SelvoNor.CoreLogic;

/// <summary>Private non-lossy availability identity shared by one renderer generation and finite buffer references.</summary>
public sealed record DeliveredFrameSessionEpoch(
    long Generation,
    long ActivatedAtTimestamp,
    long ActivationSequence);
