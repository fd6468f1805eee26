/*
 * Game timer modes: count up as a stopwatch or count down.
 */
namespace SelvoNor.Services;

public enum GameTimerMode
{
    Stopwatch,
    Countdown
}
