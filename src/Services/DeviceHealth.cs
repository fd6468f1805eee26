/*
 * Enumerates four-step health grades and thermal states, each ordered from best to worst.
 */
namespace SelvoNor.Services;

public enum HealthGrade
{
    Excellent,
    Good,
    Fair,
    Poor
}

public enum ThermalState
{
    Normal,
    Fair,
    Serious,
    Critical
}
