namespace SelvoNor.CoreLogic;

/// <summary>One detected face: its bounds, the detection confidence and its landmark points.</summary>
internal sealed record PortraitLandmarkFace(
    PortraitFaceRect Bounds,
    float Confidence,
    IReadOnlyList<PortraitLandmarkPoint> Points);
