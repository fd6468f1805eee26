/*
 * Smart preset choices: none, maximum quality or balanced.
 */
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public enum SmartPresetKind
{
    None,
    MaxQuality,
    Balanced
}
