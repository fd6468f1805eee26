/*
 * Names the two modes a highlight session runs in: record or replay.
 */
namespace SelvoNor.CoreLogic
{
    public enum HighlightSessionMode
    {
        Record,
        Replay
    }
}
