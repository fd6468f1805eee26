/*
 * Portrait beauty states, and which view owns its analysis; that owner enum has no zero member.
 */
namespace SelvoNor.CoreLogic;

public enum PortraitBeautyState
{
    Disabled,
    NoSource,
    Unsupported,
    WaitingForFace,
    Active,
    Error
}

internal enum PortraitBeautyAnalysisOwner
{
    SingleView = 1,
    Director = 2
}
