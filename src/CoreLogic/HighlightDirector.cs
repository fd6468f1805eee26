/*
 * Three director kinds numbered from zero; a default value is Rule.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightDirector
{
    Rule,
    OnDevice,
    Cloud
}
