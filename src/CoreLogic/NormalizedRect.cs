namespace SelvoNor.CoreLogic;

/// <summary>A rectangle in normalized (0..1) coordinates.</summary>
public readonly record struct NormalizedRect(float X, float Y, float W, float H);
