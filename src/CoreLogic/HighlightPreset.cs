namespace SelvoNor.CoreLogic;

/// <summary>
/// Declared from least to most aggressive, as HighlightPresetNames.All lists them.
/// </summary>
public enum HighlightPreset
{
    Few,
    Balanced,
    Many
}
