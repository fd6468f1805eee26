/*
 * Result of claiming a planned capture launch: None, Claimed, or one of seven other outcomes.
 */
namespace SelvoNor.CoreLogic;

public enum PlannedCaptureLaunchClaimStatus
{
    None,
    Claimed,
    WrongDevice,
    SameSourceProcess,
    LoopPrevented,
    Expired,
    MissingCapabilities,
    Corrupt,
    PersistenceFailure
}
