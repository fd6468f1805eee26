/*
 * Four console scenarios numbered from zero; a default value reads as HandheldClarity.
 */
namespace SelvoNor.CoreLogic;

public enum ConsoleScenario
{
    HandheldClarity,
    ConsoleSmooth60,
    EsportsZeroLatency,
    CinemaHdr
}
