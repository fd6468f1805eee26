/*
 * Six live triggers numbered from zero; a default value reads as Manual.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightLiveTrigger
{
    Manual,
    Audio,
    Visual,
    Text,
    Fusion,
    Timed
}
