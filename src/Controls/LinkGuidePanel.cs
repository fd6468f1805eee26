/*
 * Two plain enums: a five-value phase list and a three-value route choice.
 */
namespace SelvoNor.Controls;

public enum LinkGuidePhase
{
    Prepare,
    Action,
    Waiting,
    Connected,
    Interrupted
}

public enum LinkGuideRoute
{
    Receive,
    Manual,
    Share
}
