namespace SelvoNor.CoreLogic;

/// <summary>
/// A face box in sample coordinates normalised to 0..1.
/// </summary>
public readonly record struct PortraitFaceRect(float X, float Y, float Width, float Height);
