/*
 * Game event kinds such as kills, goals and menus, with Unknown last.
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
