namespace SelvoNor.CoreLogic;

/// <summary>One completed detection: the sample identity it belongs to, the reporting provider, the
/// capabilities reported by the result and the detected faces.</summary>
internal sealed record PortraitLandmarkResult(
    int Version,
    PortraitLandmarkSampleIdentity Identity,
    string ProviderId,
    PortraitLandmarkCapabilities Capabilities,
    IReadOnlyList<PortraitLandmarkFace> Faces);
