/*
 * Enumerates game event types; Unknown is last, so Kill is the default value.
 */
namespace SelvoNor.Models;

public enum GameEventType
{
    Kill,
    Death,
    Goal,
    Victory,
    Defeat,
    Menu,
    Loading,
    Gameplay,
    Unknown
}
