namespace SelvoNor.CoreLogic;

/// <summary>
/// One exclusion-zone rectangle stored with a custom preset, in the preview's normalised
/// coordinates, with its shape and edge feather.
/// </summary>
public sealed record V21PresetExclusionZone(float X, float Y, float W, float H, int Shape, float Feather);
