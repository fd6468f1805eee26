/*
 * Four thermal levels, numbered 0 for Nominal through 3 for Critical.
 */
namespace SelvoNor.CoreLogic;

public enum ThermalLevel
{
    Nominal,
    Fair,
    Serious,
    Critical
}
