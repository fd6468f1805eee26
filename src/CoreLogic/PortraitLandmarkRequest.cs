namespace SelvoNor.CoreLogic;

/// <summary>One immutable detection request: the grayscale pixels of one frame with its size, stride
/// and sample identity.</summary>
internal sealed record PortraitLandmarkRequest(
    int Version,
    PortraitLandmarkSampleIdentity Identity,
    ReadOnlyMemory<byte> Gray8,
    int Width,
    int Height,
    int Stride);
