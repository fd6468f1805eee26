using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// What portrait beauty is doing now and on how many faces its effect stands; compared by value, so
/// an unchanged status is not raised again.
/// </summary>
public sealed record PortraitBeautyStatus(PortraitBeautyState State, int FaceCount);
